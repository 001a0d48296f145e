/*
 * Runs an automatic frequency sweep for each ticked row of the list lstw. For each row it drives
 * the generator through Out_U_F1_Out1, stepping Fout by 1 upward and then downward, and records
 * where the device inputs D1/D2 change as upper and lower edges, plus their centre and width.
 * Control is message-driven: ReceiveMsg holds each frequency over several data-ready reports
 * (111/77), advances it through the internal command 100000/22 and records an edge through
 * 100000/80, while device reports (190/44) refresh D1 and D2. A worker thread running DoCheck
 * forces an edge after 10 seconds without progress, and onStart toggles the run on and off.
 * Results move between list rows and the numbered _Param slots through SetStr, UpdateLV and
 * GetParam.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using OxyPlot;

using proc_func_const;
using System.Resources;
using OxyPlot.Wpf;



namespace R64_UPKC_PRD
{
	/// <summary>
	/// Логика взаимодействия для check_18.xaml
	/// </summary>
	public partial class check_18 : CheckMain
	{
		/// <summary>
		/// Highest row index the sweep may reach; command 22 stops once iStep is at or above it,
		/// GoNextStep only once it is above it.
		/// </summary>
		private const byte iStepMax = 34;
		public check_18()
		{
			this.DataContext = this;

			// String slots for the results; SetStr and the row code use slots 1 + 3i, 2 + 3i, 3 +
			// 3i and 103 + i for row index i.
			this._Param = new string[300];

			this.Uout = 5;

			this.InitializeComponent();
            sbRetomHFConnect = spButton;

			lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
			// double.MinValue marks a value as not measured; checks elsewhere treat anything at or
			// above double.MinValue / 2 as a real value.
			Uizm = Fout = Iizm = double.MinValue;
			Uout = 5;
			// -1 means no row is active, so SetEnableDisableButton disables Back, Next and Save.
			iStep = -1;
			SetEnableDisableButton();
		}
		private void StatusChangedEventHandler(object sender, EventArgs e)
		{
			if (lstw != null)
			{
				if ((lstw.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) || (lstw.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers))
				{
					BindConv();
				}
			}
		}
		public check_18(GroupMediator Mediator)
			: this()
		{
			// Registers with the message mediator, then clears both running flags so the window
			// opens stopped.
			SetMediator(Mediator);

			Start_Stop = boStart_Stop = false;

		}


		//================
		#region Обработка внешних воздействий

		public override void onOk(object sender, RoutedEventArgs e)
		{
			try
			{
				// Marks the check as passed before closing; exceptions are only reported when the
				// build is not a product release.
				DialogResult = Result = true;
				fBadCheck = false;
				Close();
			}
			catch (SystemException E)
			{
				if (!proc_func_const.Constants.boProductRelease)
					proc.ExceptionProc(E);
			}
			catch (Exception E)
			{
				if (!proc_func_const.Constants.boProductRelease)
					proc.ExceptionProcInvoke(E);
			}
		}

		public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

			// Base handling runs even when hidden; everything below is skipped for an invisible
			// window.
			if (!this.IsVisible) return;

			// The first argument's type steers the branches: in command 22 a double starts a new
			// direction and null keeps the current step, and in report 190 only a Byte is read.
			TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

			switch (message)
			{
				case Constants.THREAD_FROM_UPPER_LEVEL_HARD_Q_CHANNEL_DATA_REDY: // 111
					{
						if ((command == 77)
							&& this.IsVisible)
						{
							// Only while running with an active row.
							if (boStart_Stop
								&& (iStep >= 0))
							{
								// Fstep of 0 marks the start of a half-sweep; onStart and command
								// 80 set it so.
								if (Math.Abs(Fstep) < 0.1)
								{
									Dispatcher.Invoke(new Action(() =>
									{
										boStartCheck = false;

										MessageBoxEx.Show("Нажмите 'Пуск' на передней панели поста", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 1000000, false);
										boStartCheck = true;

										boStartCheck = true;

										if ((CommandFreq != null) && (CommandFreq.Length > iStep))
										{
											// Rows past CountCommands map to entries from 32: with
											// CountCommands 20, iStep 21 reads CommandFreq[33].
											int index_F = iStep;

											if (CountCommands <= iStep)
											{
												index_F = 32 + ((iStep - CountCommands));
											}
											// Each half-sweep starts at the row's command
											// frequency above Fн; passing Fstep as a double makes
											// command 22 choose +1 or -1 by lStep parity and reset
											// the repeat counters.
											Fout = Fн + CommandFreq[index_F];
											iCount = 0;

										    ReceiveMsg(100000, 22, Fstep);
										}
									}));
									break;
								}

								Dispatcher.Invoke(new Action(() =>
								{
									proc.ThreadSleep(50.0, 50,false);
								}));

								Dispatcher.Invoke(new Action(() =>
								{
									if (Math.Abs(Fstep) > 0.1)
									{
										// Column lStep shows the live offset Fout - Fн: column 0
										// during the upward half, column 1 during the downward
										// half.
										SetStr(iStep, (Fout - Fн).ToString(), lStep);
									}
									UpdateLV();

									// Each frequency is held for six data-ready reports: five
									// increment iCount and resend it unchanged (command 22 without
									// an argument adds 0), and the sixth tests the inputs.
									if (iCount < 5)
									{
										iCount++;

										proc.ThreadSleep(100.0, 50,false);

										ReceiveMsg(100000, 22);
									}
									else
									{
										iCount = 0;

										// Edge test: rows below CountCommands wait for D1 to fall
										// to 0 and later rows for D2 to rise to 1; when met,
										// command 80 records the edge, otherwise the frequency
										// moves one step.
										if (((CountCommands <= iStep) && (D2 == 1)) || ((CountCommands > iStep) && (D1 == 0)))
										{
											ReceiveMsg(100000, 80, iStep);
										}
										else
										{
											ReceiveMsg(100000, 22, Fstep);
										}
									}
								}));
							}
						}
						break;
					}
				case 100000:
					{
						// Applies the step to Fout and retunes the generator, or ends the run when
						// limits are passed.
						if (command == 22) //Task_VIP_Update_D
						{
							boStartCheck = false;

							Dispatcher.Invoke(new Action(() =>
							{
								proc.ThreadSleep(50.0, 50,false);
							}));

							Dispatcher.Invoke(new Action(() =>
							{
								double T = 0;

								// A double argument only signals a new direction; its value is
								// replaced, with even lStep giving +1 and odd lStep giving -1.
								if (typeCode1 == TypeCode.Double)
								{
									T = (double)oParam1;
									bCount = iCount = 0;
									if (lStep % 2 == 0)
									{
										T = Fstep = 1.0;
									}
									else
									{
										T = Fstep = -1.0;
									}
								}
								Fout += T;

								// Leaving the generator range or reaching iStepMax ends the run;
								// onStart is only called while running, so it toggles to stopped.
								if ((Fout > Fmax) || (Fout < Fmin)
									|| (iStep >= iStepMax))
								{
									boStopCheck = true;
									if (boStart_Stop)
									{
										onStart(null, null);
									}
								}
								else
								{
									dFtek = Fout;
									boReady = true;
									// Clearing boReadySend_Gen keeps DoCheck waiting, and setting
									// boStartCheck lets its timeout count.
									boReadySend_Gen = false;
									boStartCheck = true;

                                    Out_U_F1_Out1(dFtek, Uout, 0);
								}
							}));
						}
						else if (command == 80)
						{
							// Records an edge at the current frequency: lStep 0 ends the upward
							// half, lStep 1 ends the downward half.
							Dispatcher.Invoke(new Action(() =>
							{
								if (lStep % 2 != 0)
								{
									// Odd lStep completes the pair; for example Fверх 120 and Fниз
									// -80 (offsets from Fн) give width 200 and centre 20.
									Fниз = Fout - Fн;
									SetStr(iStep, Fниз.ToString(), 1);
									// Centre and width are computed only when both edges are real;
									// otherwise the sentinel values already held are written.
									if ((Fниз >= double.MinValue / 2) && (Fверх >= double.MinValue / 2))
									{
										Fширина = Fверх - Fниз;
										Fср = (Fверх + Fниз) / 2;
									}
									SetStr(iStep, Fср.ToString(), 2);
									SetStr(iStep, Fширина.ToString(), 3);
									UpdateLV();
									// Moves to the next ticked row and retunes to Fкч; the edges
									// are then reset for that row.
									GoNextStep();
									Fверх = Fниз = Fср = Fширина = double.MinValue;
									Fout = Fкч;
									lStep = 0;
									Fstep = 0;
									Out_U_F1_Out1(Fout, Uout, 0);
								}
								else
								{
									// Even lStep: store the upper edge and switch to the downward
									// half at Fкч; with Fstep 0, the next data-ready report
									// restarts from the command frequency.
									lStep++;
									Fверх = Fout - Fн;
									Fout = Fкч;
									Fstep = 0;
									ReceiveMsg(100000, 22);
								}
							}));
						}
						break;
					}
				case Constants.Command_THREAD_FROM_DEVICE_REPORT: // 190
					{
						// Bit 1 of the report byte becomes D1 and bit 2 becomes D2; a non-Byte
						// argument reads as 0 for both.
						if (command == Constants.CMD_REPORT) // 44
						{
							if (oParam1 != null)
							{
								byte cByte = 0;
								if (typeCode1 == TypeCode.Byte)
									cByte = (Byte)oParam1;
								D1 = (byte)proc.GetBit(cByte, 1);
								D2 = (byte)proc.GetBit(cByte, 2);
								if (boStart_Stop)
								{
									Dispatcher.Invoke(new Action(() =>
									{
										// Checked again on the UI thread, since the run may have
										// stopped before the invoke executes.
										if (boStart_Stop)
										{
											inD1.IsChecked = (D1 == 1) ? true : false;
											inD2.IsChecked = (D2 == 1) ? true : false;
										}
									}));
								} //if (boStart_Stop)
							} // if (oParam1 != null)
						} // if (command == Constants.CMD_REPORT)
						break;
					}
			} // switch (message)
		}
		/// <summary>
		/// Signals DoCheck to leave its loop, waits at most 100 ms, then aborts the thread whether
		/// or not it has finished.
		/// </summary>
		public override void RequestStopAllThread()
		{
			boStopCheck = true;
			if (ThreadCheck != null)
			{
				ThreadCheck.Join(100);
				ThreadCheck.Abort();
			}
			ThreadCheck = null;
		}

		#endregion

		public double Uizm
		{
			get { return _Uizm; }
			set { _Uizm = value; }
		}

		/// <summary>
		/// The setter also refreshes tbFout, so each frequency change is shown.
		/// </summary>
		public double Fout
		{
			get { return _Fizm; }
			set { _Fizm = value;

				proc.UpdateDataFrameworkElement(tbFout);
			}
		}
		public double Iizm
		{
			get { return _Iizm; }
			set { _Iizm = value; }
		}

		public double Uout
		{
			get { return _Uout; }
			set { _Uout = value;
			proc.UpdateDataFrameworkElement(tbUout);
			}
		}

		public bool Start_Stop
		{
			get { return _Start_Stop; }
			set
			{
				_Start_Stop = value;

				proc.UpdateDataFrameworkElement(btnStartStop);
			}
		}

		double _Uizm;
		double _Fizm;
		double _Iizm;
		double dFtek;
		double _Uout;
		volatile byte D1, D2;
		protected byte iCount; // число запросов посылки с ожиданием ответа
		byte bCount;

		/// <summary>
		/// Sweep bounds; command 22 ends the run once Fout leaves them.
		/// </summary>
		double Fmin = Constants.MIN_FREQ_GEN_1;
		double Fmax = Constants.MAX_FREQ_GEN_1;
		/// <summary>
		/// Signed frequency step; 0 means the current half-sweep has not started yet.
		/// </summary>
		double Fstep = 1;

		volatile bool boReady, boStart_Stop;
		bool _Start_Stop;
		bool fBadCheck;
		volatile uint ui32_GenSend, ui32_MultGet, ui32_MultSendGet;
		volatile bool boReadyRead_Ampl;
		volatile bool boReadySend_Gen;
		System.Windows.Media.SolidColorBrush
			BG_Active_Step = System.Windows.Media.Brushes.Red,
			BGlv = System.Windows.Media.Brushes.AliceBlue;

		Thread ThreadCheck;
		/// <summary>
		/// boStopCheck ends DoCheck's loop; boStartCheck gates its timeout, which only counts while
		/// it is true.
		/// </summary>
		volatile bool boStopCheck;
		volatile bool boStartCheck;
		DateTime startTime_;
		int _bStep;
		bool bMsecGo;
		int _iStep;
		/// <summary>
		/// 0 while sweeping upward toward Fверх, 1 while sweeping downward toward Fниз.
		/// </summary>
		int lStep;
		/// <summary>
		/// Edges are offsets from Fн; double.MinValue means not measured.
		/// </summary>
		double Fверх;
		double Fниз;
		double Fср;
		double Fширина;


		//===========================
		#region Логика

		public void DoCheck()
		{
			// Worker loop; timeout in seconds after which the current frequency is taken as the
			// edge.
			double dSecondEther = 10.0;
			startTime_ = DateTime.Now;
			while (!boStopCheck)
			{
				// While paused the timer restarts, so only active time counts toward the timeout.
				if (!boStartCheck)
				{
					proc.ThreadSleep(20.0, 50,false);
					startTime_ = DateTime.Now;
					continue;
				}

				if ((DateTime.Now - startTime_).TotalMilliseconds / Constants.MS_IN_SECOND > dSecondEther)
				{
					boReadySend_Gen = true;
					boReadyRead_Ampl = false;
				}

				// boReadySend_Gen is only set by the timeout above, so otherwise the loop just
				// polls every 40 ms.
				if (!boReadySend_Gen)
				{
					proc.ThreadSleep(40.0, 50,false);
					continue;
				}

				// On timeout the UI thread records the current frequency through command 80,
				// restarts the timer and sends a log message with the 1-based row number.
				Dispatcher.Invoke(new Action(() =>
				{
					boReadySend_Gen = false;

					ReceiveMsg(100000, 80, iStep);
					ui32_MultSendGet++;
					boReadyRead_Ampl = true;
					startTime_ = DateTime.Now;
					SendMsg(10001, 1, String.Format("время ожидания прошло переход на след.шаг проверка ПА{0}", iStep + 1));
				}));
			}
		}

		void GoNextStep()
		{
			// Pauses the timeout while switching rows.
			boStartCheck = false;
			iStep = SetNextStep(iStep);
			// No further ticked row (-1) ends the run through onStart, which toggles to stopped.
			if ((iStep < 0) || (iStep > iStepMax))
			{
				onStart(null, null);

				boStopCheck = true;
				return;
			}

			// Each row begins at Fкч.
			Fout = Fкч;
           
            Out_U_F1_Out1(Fкч, Uout, 0);
            proc.ThreadSleep(20.0, 50,false);
		}

		/// <summary>
		/// Returns the first row after i whose cbC is ticked, or -1 if none; with rows 1 and 3
		/// ticked and i = 1 it gives 3. It also selects and scrolls to that row and sets iStep.
		/// </summary>
		int SetNextStep(int i)
		{
			int istep = -1;
			if (lstw != null)
			{
				for (int l = 0; l < lstw.Items.Count; ++l)
				{
					ListParamProverka_Check_18 lpp = lstw.Items[l] as ListParamProverka_Check_18;
					if ((istep < 0) && (l > i) && (lpp != null) && lpp.cbC)
					{
						istep = l;
					}
				}
				lstw.SelectedIndex = iStep = istep;
				lstw.ScrollIntoView(lstw.SelectedItem);
			}
			return istep;
		}

		private void onStart(object sender, RoutedEventArgs e)
		{
			// Toggles between start and stop; inputs are locked while running.
			boStart_Stop = !boStart_Stop;

			btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

			// Writes the field and IsChecked directly rather than going through Start_Stop.
			_Start_Stop = boStart_Stop;
			btnStartStop.IsChecked = boStart_Stop;
			tbUout.IsReadOnly = boStart_Stop;
			lstw.IsEnabled = !boStart_Stop;
			ReverseCheck.IsEnabled = !boStart_Stop;

			// Both directions reset the half-sweep and the edges.
			lStep = 0;
			Fверх = Fниз = Fср = Fширина = double.MinValue;

			#region Обработка Пуск/Стоп
			if (boStart_Stop)// true - start
			{
				SetParamRetom(null);

				lstw.SelectedIndex = iStep = -1;

				boStopCheck = false;
				// Waits up to 5 seconds for the worker to become alive; the local startTime_ hides
				// the field of the same name.
				ThreadCheck = new Thread(DoCheck);
				ThreadCheck.Start();
				double dSecondEther = 5.0;
				DateTime startTime_ = DateTime.Now;
				while (!ThreadCheck.IsAlive)
				{
					if ((DateTime.Now - startTime_).TotalMilliseconds / Constants.MS_IN_SECOND > dSecondEther)
					{
						System.Windows.MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется",
							"Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
						break;
					}
					Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				// Started: mark ticked rows as not measured, reset to Fкч with Fstep 0 and Uout 5,
				// select the first ticked row and start the output. boStartCheck stays false until
				// command 22 runs.
				if (ThreadCheck.IsAlive)
				{
					ClearLV();
					proc.ThreadSleep(100.0, 50,false);

					boStartCheck = false;
					Fout = Fкч;
					Fstep = 0;
					Uout = 5;


					iStep = SetNextStep(-1);

					SetEnableDisableButton();

                    Digital_IN_AutoSendDataToComputer(true);
                    
                    SendMsg(90, 42, 50u);

                    proc.ThreadSleep(500.0, 50,false);

                    StartOut1(Fout, Uout, 1);
					boStartCheck = false;
				}
				else
				{
					// Failed start: stop the worker and queue a second onStart, which toggles the
					// window back to stopped after this call returns.
					boStartCheck = false;

					boStopCheck = true;

					Dispatcher.BeginInvoke(new Action(() =>
					{
						SendMsg(10001
							, 1
							, "проверка не запустилась"
							);
					}));

					RequestStopAllThread();
					
					Dispatcher.BeginInvoke(new Action(() =>
					{
						onStart(null, null);
					}));
				}
			}
			else// false - stop
			{
				// Stop: switch off input reporting and the generator output, clear the input
				// indicators, and reset Fout and Uizm to the not-measured sentinel.
				SendMsg(60, 902);

				lstw.SelectedIndex = iStep = -1;

				SetEnableDisableButton();

				boStartCheck = false;
				boStopCheck = true;
				RequestStopAllThread();
                
                Digital_IN_AutoSendDataToComputer(false);

                StopOut1();

				inD1.IsChecked = false;
				inD2.IsChecked = false;

				Fout = Uizm = double.MinValue;

				UpdateListView();
				iStep = -1;
			}
			#endregion // Обработка Пуск/Стоп
		}

		#endregion

		public override void SetParam(UPKC_PRD_Param_and_Result Data_)
		{
			base.SetParam(Data_);

			if (lstw == null) return;

			// Start is only allowed once Fн holds a real value; Fкч, where each row starts and
			// restarts, is Fн + 3060.
			btnStartStop.IsEnabled = Fн >= double.MinValue / 2;
			Fкч = Fн + 3060;

			UPKC_PRD_Param_Check_18_R data = (UPKC_PRD_Param_Check_18_R)lstw.DataContext;
			if (data != null)
			{
				// Rows are built from the command frequencies, then filled from the result slots.
				data.AddElements(this.CommandFreq, this.CountCommands);

				foreach (ListParamProverka_Check_18 pp in data.Where(pp => pp != null))
                {
					// Row bNum uses slots 3(bNum-1)+1 to +3 and 103+(bNum-1), so bNum 1 uses 1, 2,
					// 3 and 103. For SetStr's results to show in a row, bNum - 1 has to equal
					// SetStr's mapped index.
					pp.Col_3 = GetParam((uint)(1 + (pp.bNum - 1) * 3));
					pp.Col_4 = GetParam((uint)(2 + (pp.bNum - 1) * 3));
					pp.Col_5 = GetParam((uint)(3 + (pp.bNum - 1) * 3));
					pp.Col_6 = GetParam((uint)(103 + (pp.bNum - 1))); // Вариация выходного сигнала
				}
			}
		}
		/// <summary>
		/// Copies result slots into the rows using the same layout as SetParam, then refreshes the
		/// visible TextBoxes.
		/// </summary>
		public void UpdateLV()
		{
			if (lstw != null)
			{
				UPKC_PRD_Param_Check_18_R data = (UPKC_PRD_Param_Check_18_R)lstw.DataContext;
				if (data != null)
				{
					foreach (ListParamProverka_Check_18 pp in data.Where(pp => pp != null))
                    {
                        pp.Col_3 = GetParam((uint)(1 + (pp.bNum - 1) * 3));
						pp.Col_4 = GetParam((uint)(2 + (pp.bNum - 1) * 3));
						pp.Col_5 = GetParam((uint)(3 + (pp.bNum - 1) * 3));
						pp.Col_6 = GetParam((uint)(103 + (pp.bNum - 1))); // Вариация выходного сигнала
					}
				}
				UpdateListView();
			}
		}

		/// <summary>
		/// Marks all four slots of each ticked row as not measured; unticked rows keep earlier
		/// results.
		/// </summary>
		public void ClearLV()
		{
			if (lstw == null) return;
			UPKC_PRD_Param_Check_18_R data = (UPKC_PRD_Param_Check_18_R)lstw.DataContext;
			if (data == null) return;
			for (int i = 0; i < data.Count; ++i)
			{
				ListParamProverka_Check_18 pp = data[i];
				if ((pp != null) && pp.cbC)
				{
					SetStr(i, "не изм.", -1);
				}
			}
			UpdateLV();
			UpdateListView();
		}

		/// <summary>
		/// Writes str into a row's result slots; an index at or past CountCommands maps to 32 +
		/// (index - CountCommands). twoindex -1 writes all four slots; 0 writes slot 3+3i (upper
		/// edge), 1 writes 1+3i (lower edge), 2 writes 2+3i (centre) and 3 writes 103+i (width).
		/// Any other value writes nothing; for example, index 2 with twoindex 3 writes slot 105.
		/// </summary>
		void SetStr(int index, String str, int twoindex = -1)
		{
			if (CountCommands <= index)
			{
				index = 32 + ((index - CountCommands));
			}
			if (twoindex == -1)
			{
				SetParam((uint)(1 + (index) * 3), str);
				SetParam((uint)(2 + (index) * 3), str);
				SetParam((uint)(3 + (index) * 3), str);
				SetParam((uint)(103 + (index)), str);
			}
			else
			{
				switch (twoindex)
				{
					default: return;
					case 0:
						SetParam((uint)(3 + (index) * 3), str);
						break;
					case 1:
						SetParam((uint)(1 + (index) * 3), str);
						break;
					case 2:
						SetParam((uint)(2 + (index) * 3), str);
						break;
					case 3:
						SetParam((uint)(103 + (index)), str);
						break;
				}
			}
		}

		/// <summary>
		/// Pushes row values back into the slots before the base builds the result, the reverse of
		/// UpdateLV.
		/// </summary>
		public override UPKC_PRD_Param_and_Result GetParam()
		{
			// содержимое ListView
			if (lstw != null)
			{
				UPKC_PRD_Param_Check_18_R data = (UPKC_PRD_Param_Check_18_R)lstw.DataContext;
				if (data != null)
				{
					foreach (ListParamProverka_Check_18 pp in data.Where(pp => pp != null))
                    {
                        SetParam((uint)(1 + (pp.bNum - 1) * 3), pp.Col_3);
						SetParam((uint)(2 + (pp.bNum - 1) * 3), pp.Col_4);
						SetParam((uint)(3 + (pp.bNum - 1) * 3), pp.Col_5);
						SetParam((uint)(103 + (pp.bNum - 1)), pp.Col_6); // Вариация выходного сигнала
					}
				}
			}
			return base.GetParam();
		}

		/// <summary>
		/// Depth-first search of the visual tree with a stack, returning the match that follows
		/// bSkip earlier matches, or null. Children are pushed in index order and popped in
		/// reverse, so "earlier" follows that order, not the visual order.
		/// </summary>
		FrameworkElement  FindByName(string name, FrameworkElement  root, byte bSkip = 0)
		{
			Stack<FrameworkElement > stack
				= new Stack<FrameworkElement >();
			stack.Push(root);
			while (stack.Count > 0)
			{
				FrameworkElement  current = stack.Pop();
				if (current.Name == name)
				{
				    if (bSkip == 0)
				        return current;

				    bSkip -= 1;
				}
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					DependencyObject child
						= VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement )
						stack.Push((FrameworkElement )child);
				}
			}
			return null;
		}

		/// <summary>
		/// Same search without skipping: the first match in stack order.
		/// </summary>
		FrameworkElement  FindByName_(string name, FrameworkElement  root)
		{
			Stack<FrameworkElement > stack
				= new Stack<FrameworkElement >();
			stack.Push(root);
			while (stack.Count > 0)
			{
				FrameworkElement  current = stack.Pop();
				if (current.Name == name)
					return current;
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					DependencyObject child
						= VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement )
						stack.Push((FrameworkElement )child);
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the whole tree. The _bStep-th TextBox with this name (in stack order) turns light
		/// green and is returned, earlier ones turn transparent and later ones are left as they
		/// are. The parameter hides the field _bStep.
		/// </summary>
		FrameworkElement  FindByNameAndSetBackground(string name, FrameworkElement  root, byte _bStep = 0)
		{
			FrameworkElement  retFE = null;
			Stack<FrameworkElement > stack
				= new Stack<FrameworkElement >();
			stack.Push(root);
			while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
				if (current.Name == name)
				{
					if (current is TextBox)
					{
						if (_bStep == 0)
						{
							retFE = current;
							(current as TextBox).Background = Brushes.LightGreen;
						}
						else
						{
							(current as TextBox).Background = Brushes.Transparent;
							_bStep--;
						}
					}
				}
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					DependencyObject child
						= VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement )
                        stack.Push((FrameworkElement)child);
				}
			}
			return retFE;
		}

		void BindConv()
		{
		}
		/// <summary>
		/// A WPF binding cannot be changed once in use, so a copy with the new ConverterParameter
		/// replaces it; only the listed properties carry over.
		/// </summary>
		void SetBindConvTB(TextBox tb, string convParam)
		{
			if (tb == null) return;

			Binding old = BindingOperations.GetBinding(tb, TextBox.TextProperty);
			if (old == null) return;
			Binding nb = new Binding
			{
				Path = old.Path,
				Converter = old.Converter,
				ConverterParameter = convParam,
				ElementName = old.ElementName,
				Mode = old.Mode,
				UpdateSourceTrigger = old.UpdateSourceTrigger,
				FallbackValue = old.FallbackValue,
			};
			BindingOperations.SetBinding(tb, TextBox.TextProperty, nb);
		}
		/// <summary>
		/// Refreshes the six "tb" TextBoxes in each realised row container; rows without a
		/// container are skipped.
		/// </summary>
		void UpdateListView()
		{
			if (lstw != null)
			{
				for (int l = 0; l < lstw.Items.Count; ++l)
				{
					ListViewItem olvi = lstw.ItemContainerGenerator.ContainerFromIndex(l) as ListViewItem;
					if (olvi != null)
					{
						TextBox _tbВизNum = FindByName("tb", olvi, 5) as TextBox;
						if (_tbВизNum != null)
						{
							proc.UpdateDataFrameworkElement(_tbВизNum);
						}

						TextBox _tbВнNum = FindByName("tb", olvi, 4) as TextBox;
						if (_tbВнNum != null)
						{
							proc.UpdateDataFrameworkElement(_tbВнNum);
						}

						TextBox _tbИзмNum = FindByName("tb", olvi, 3) as TextBox;
						if (_tbИзмNum != null)
						{
							proc.UpdateDataFrameworkElement(_tbИзмNum);
						}

						TextBox tb333 = FindByName("tb", olvi, 2) as TextBox;
						if (tb333 != null)
						{
							proc.UpdateDataFrameworkElement(tb333);
						}
						TextBox tb222 = FindByName("tb", olvi, 1) as TextBox;
						if (tb222 != null)
						{
							proc.UpdateDataFrameworkElement(tb222);
						}

						TextBox tb111 = FindByName("tb", olvi, 0) as TextBox;
						if (tb111 != null)
						{
							proc.UpdateDataFrameworkElement(tb111);
						}
					}
				}
			}
		}

		/// <summary>
		/// iStep 0 disables Back, Next and Save; 1 disables Back; 2 enables all three; 3 disables
		/// Next; -1 or above 3 disables all three. Ok and Cancel are disabled while a row is active
		/// or the run is on.
		/// </summary>
		void SetEnableDisableButton()
		{
			bool _btnBackIsEnabled = true
				, _btnNextIsEnabled = true
				, _btnSaveIsEnabled = true
				, _btnOkIsEnabled = true
				, _btnCancelIsEnabled = true
				;
			switch (iStep)
			{
				case 0:
					_btnSaveIsEnabled =
						_btnNextIsEnabled =
						_btnBackIsEnabled = false;
					break;

				case 1:
					_btnBackIsEnabled = false;
					break;

				case 2:
					break;

				case 3:
					_btnNextIsEnabled = false;
					break;

				default:
					_btnSaveIsEnabled =
						_btnNextIsEnabled =
						_btnBackIsEnabled = false;
					break;
			}
			btnBack.IsEnabled = _btnBackIsEnabled;
			btnNext.IsEnabled = _btnNextIsEnabled;
			btnSave.IsEnabled = _btnSaveIsEnabled;
			if (iStep >= 0)
			{
				_btnOkIsEnabled =
				_btnCancelIsEnabled = false;
			}
			if (boStart_Stop)
			{
				_btnOkIsEnabled =
				_btnCancelIsEnabled = false;
			}
			btnOk.IsEnabled = _btnOkIsEnabled;
			btnCancel.IsEnabled = _btnCancelIsEnabled;
		}

		#region Обработка внешних воздействий (основных форм)
		public override void onBack(object sender, RoutedEventArgs e)
		{
			// Manual stepping stays within 0 to 3.
			if (iStep > 0)
				iStep--;
			SetEnableDisableButton();
		}

		public override void onNext(object sender, RoutedEventArgs e)
		{
			if (iStep < 3)
				iStep++;
			SetEnableDisableButton();
		}

		public override void onSave(object sender, RoutedEventArgs e)
		{
			double dPr = Double.MinValue;
			double dPr_dbm = Double.MinValue;
			// dPr = Uizm²/75 and dPr_dbm = 10·log10(1000·dPr); Uizm 1 gives 0.01333 and about
			// 11.25. Step 0 saves nothing, and steps 1 to 3 fill Param1/4/5/6, Param7/10/11/12 and
			// Param13/16/17/18.
			dPr = Uizm * Uizm / 75;
			dPr_dbm = 10 * Math.Log10(1000 * proc.CheckZero(dPr));
			switch (iStep)
			{
				case 0:
					return;

				case 1:
					Param1 = Fout.ToString();
					Param4 = Uizm.ToString();
					Param5 = dPr.ToString();
					Param6 = dPr_dbm.ToString();

					break;

				case 2:
					Param7 = Fout.ToString();
					Param10 = Uizm.ToString();
					Param11 = dPr.ToString();
					Param12 = dPr_dbm.ToString();

					break;

				case 3:
					Param13 = Fout.ToString();
					Param16 = Uizm.ToString();
					Param17 = dPr.ToString();
					Param18 = dPr_dbm.ToString();

					break;
			}
			UpdateLV();
		}
		#endregion

		#region [step up step down]
		public int iStep
		{
			get { return _iStep; }
			set { _iStep = value; }
		}
		/// <summary>
		/// Maps the checked radio button to iStep; with none checked, iStep is unchanged.
		/// </summary>
		private void rb_Click(object sender, RoutedEventArgs e)
		{
			if (rb0.IsChecked.Value)
			{
				iStep = 0;
			}
			else if (rb1.IsChecked.Value)
			{
				iStep = 1;
			}
			else if (rb2.IsChecked.Value)
			{
				iStep = 2;
			}
			else if (rb3.IsChecked.Value)
			{
				iStep = 3;
			}
			SetEnableDisableButton();
		}
		/// <summary>
		/// Reverse mapping; any iStep outside 0 to 3 checks rb0.
		/// </summary>
		private void rb_Set()
		{
			bool b0 = false;
			bool b1 = false;
			bool b2 = false;
			bool b3 = false;
			switch (iStep)
			{
				case 0:
					b0 = true;
					break;
				case 1:
					b1 = true;
					break;
				case 2:
					b2 = true;
					break;
				case 3:
					b3 = true;
					break;
				default:
					b0 = true;
					break;
			}
			rb0.IsChecked = b0;
			rb1.IsChecked = b1;
			rb2.IsChecked = b2;
			rb3.IsChecked = b3;
			SetEnableDisableButton();
		}
		#endregion //[]

		private void win_Check_18_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void tc7_Loaded(object sender, RoutedEventArgs e)
		{
			BindConv();
		}

		/// <summary>
		/// Inverts cbC for every row, including rows without a container, then refreshes the
		/// realised checkboxes and the list background.
		/// </summary>
		private void ReverseCheck_Click(object sender, RoutedEventArgs e)
		{
			if (lstw != null)
			{
				for (int l = 0; l < lstw.Items.Count; ++l)
				{
					ListViewItem olvi = lstw.ItemContainerGenerator.ContainerFromIndex(l) as ListViewItem;
					ListParamProverka_Check_18 lpp = lstw.Items[l] as ListParamProverka_Check_18;
					if (lpp != null)
					{
						lpp.cbC = !lpp.cbC;
					}
					if (olvi != null)
					{
						CheckBox cb = FindByName("cb", olvi, 0) as CheckBox;
						if (cb != null)
						{
							proc.UpdateDataFrameworkElement(cb);
						}
					}
				}
				proc.UpdateBGDataFrameworkElement(lstw);
			}
		}

		private void lstw_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
