/*
 * Measures the response time of each ticked command row in lstw, whose DataContext is an
 * UPKC_PRM_Param_Check_17_R. onStart starts the DoCheck thread, outputs Fкч on output 1, prompts
 * the operator and selects the first ticked row. Each 111/77 message arms a step: it asks for D1
 * to be wired, starts the time measurement and outputs the command frequencies. Message 160/114
 * then requests the time, 160/115 delivers it, and the value is stored with SetStr before
 * GoNextStep moves on. DoCheck advances after 10 s with no answer, and GetParam copies the row
 * columns into the result slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using proc_func_const;

namespace R64_UPKC_PRM
{
	/// <summary>
	/// Логика взаимодействия для check_17.xaml
	/// </summary>
	public partial class check_17 : CheckMain
	{
		#region PROPERTIES_and_FIELDS
		//
		//
		public const byte sD1 = 0;
		public const byte  eD1 = 1;
		public const byte avary_D2 = 1;
		public const byte avary_no_D2 = 0;
		//
		//
		#region automatic_properties_and_fields
		public double Uizm { get { return _Uizm; } set { _Uizm = value; } }
		//
		public double Fout { get { return _Fizm; } set { _Fizm = value; proc.UpdateDataFrameworkElement(tbFout); } }
		//
		public double Fout2 { get { return _Fizm2; } set { _Fizm2 = value; proc.UpdateDataFrameworkElement(tbFout2); } }
		//
		public double Iizm { get { return _Iizm; } set { _Iizm = value; } }
		//
		public double Uout { get { return _Uout; } set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); } }
		//
		//
		private double  Umin = Constants.MIN_U_GEN_1, Umax = Constants.MAX_U_GEN_1, Ustep = 0.02;
		private SolidColorBrush BG_Active_Step = Brushes.Red;
		private SolidColorBrush BGlv = Brushes.AliceBlue;
		//
		private const byte iStepMax = 32;
		//
		private double _Uizm;
		private double _Fizm;
		private double _Fizm2;
		private double _Iizm;	
		double dFtek = 0;
		private double _Uout;
		private volatile byte D1, D2;
		//
		//
		private bool _Start_Stop;
		private volatile bool boStart_Stop;
		private volatile uint ui32_GenSend;
		private volatile uint ui32_MultGet;
		private volatile uint ui32_MultSendGet;
		private volatile bool boReadyRead_Ampl;
		private volatile bool boReadySend_Gen;
		private Thread ThreadCheck;
		private volatile bool boStopCheck;
		private volatile bool boStartCheck;
		/// <summary>
		/// Shared between the DoCheck thread, which reads it, and UI-thread delegates, which reset
		/// it.
		/// </summary>
		DateTime startTime_;
		/// <summary>
		/// Set once the command frequencies for the current row are output. Cleared when a time
		/// arrives, on GoNextStep and on toggle. While set, repeated 111/77 messages do not prompt
		/// again.
		/// </summary>
		private volatile bool bMsecGo;
		
		/// <summary>
		/// Set only when 114 asks for the time, and cleared when 115 is accepted, so each request
		/// takes exactly one reading.
		/// </summary>
		private bool boGetTime = false;  
		#endregion
		//
		#endregion FIELDS_and_PROPERTIES
		//
		//		
		#region CheckMain_override
		public check_17()
		{
			// DataContext is set before InitializeComponent so the bindings created there resolve
			// against this window.
			this.DataContext = this;
			_Param = new string[300];
			Uout = 2d;

			InitializeComponent();

			sbRetomHFConnect = spButton;
			//
			lstw.ItemContainerGenerator.StatusChanged +=
				new EventHandler(StatusChangedEventHandler);

			// double.MinValue marks "no reading yet", and bStep -1 means no row is active.
			Fout2 = Iizm = Fout = Uizm = double.MinValue; Uout = 2;
			bStep = -1;
			//
			SetEnableDisableButton(); 
			//
		}
		//
		void StatusChangedEventHandler(object sender, EventArgs e)
		{
			if (lstw != null)
			{
				if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
					lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
				{
					BindConv();
				}
			}
		}
		//
		public check_17(proc_func_const.GroupMediator Mediator)
			: this()
		{
			SetMediator(Mediator);
			Start_Stop = boStart_Stop = false;
			//			
		}
		//
		public override void onOk(object sender, RoutedEventArgs e)
		{
			DialogResult = Result = true;
			Close();
		}

		//
		public override void ReceiveMsg(Int64 message, Int64 command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			//
			if (!IsVisible) { return; }
			//
			TypeCode typecode;
			//
			typecode = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

			switch (message)
			{//
			 //
				case (Constants.MSG_DIGITAL_IN_AUTO):		// 111 //
					// Only processed for command 77, while running, with a row selected.
					if (command != 77) { break; }
					if (IsVisible == false) { break; }
					if (boStart_Stop == false) break;
					if (bStep < 0) break;
					//
					if (D2 == 1)
					{
						Dispatcher.Invoke(new Action(delegate()
						{
							bool bS = boStartCheck;
							boStartCheck = false;
							MessageBoxResult dr = MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK, (UInt32)Int32.MaxValue, false);
							if (dr == MessageBoxResult.Cancel)
							{
								onStart(null, null);
								lstw.SelectedIndex = -1; bStep = -1; boStopCheck = true; // перестаем выполнять проверку
								return;
							}
							else
							{
								boStartCheck = bS;
								Fout = Fкч;
								Out_U_F1_Out1(Fкч, Uout, Fкч);
								proc.ThreadSleep(500/*ms*/, 50, false);
								SendMsg(10001, 1,
										"Выдаем Fкч Выход 1 " + Fкч + "Гц " + Uout + "В",
										null, null, null, null, null);
							}

						}));
					}
					else
					{
						Dispatcher.Invoke(new Action(delegate()
						{
							// Does not re-arm while a measurement for this row is pending.
							if (bMsecGo == true) { return; }
							//
							bool b = boStartCheck;
							boStartCheck = false; //если было включено то выключаем
							// bStep+1 shows the row number counting from 1.
							string s = "Подключите D1 к выходу команды " + (bStep + 1) + " и нажмите кнопку 'OK'";
							//
							boGetTime = false;
							MessageBoxEx.Show(s, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, (UInt32)Int32.MaxValue, false);
							boStartCheck = b; 
							//______________________________________________________________________________________
							SendMsg(90, 42, 50u, null, null, null, null, null);
							//
							MSec_Param dd = new MSec_Param() { bType = 3, bNumKontakt = 1, bSost = 3 };
							SendMsg(60, 113, dd);
							//
							MSec_Param ddout = new MSec_Param() { bType = 0, bNumKontakt = 1, bSost = 3 };
							SendMsg(60, 114, ddout);
							//
							SendMsg(60, 901, null);
							// Raising boStartCheck only here starts DoCheck's 10-second timeout
							// from the moment the step is armed, because the idle loop kept
							// resetting startTime_ until now.
							boStartCheck = true;
							//
							if ((CommandFreq != null) && (CommandFreq.Length > bStep) && (CommandFreq2.Length > bStep))
							{
								bMsecGo = true;
								//
								Fout = Fнес + byPlusMinus * CommandFreq[bStep];
								Fout2 = Fнес + byPlusMinus * CommandFreq2[bStep];
								//
								if ((TypePost == 0) || (TypePost == 1) 
									|| (TypePost == 2) || (TypePost == 3) )
								{
									// Post types 0–3 output two frequencies at twice Uout. The log
									// still shows Uout. Other types repeat one frequency at Uout.
									Out_U_F1_Out1(Fout, 2 * Uout, Fout2);
									SendMsg(10001, 1,
									"Выдаем команду Выход 1 " + Fout + "Гц/" + Fout2 + "Гц " + Uout + "В",
									null, null, null, null, null);
								}
								else 
								{
									Out_U_F1_Out1(Fout, Uout, Fout); 
									SendMsg(10001, 1,
									"Выдаем команду Выход 1 " + Fout + "Гц " + Uout + "В",
									null, null, null, null, null);
								}
							}
						}));
					}
					break;
				//
				case (Constants.MSG_INFO_FOR_END_USER_CONTROL):	// 121 // //
				switch (command)
				{
					case (Constants.DSP_TO_COMPUTER_IZMERENO_PARAMETRU_INPUT_U):		// 0x23 // Данные U входа 1 в RMS32 
						// Ignored while bStep is 0, even though 0 is the first row's index.
						if ((IsVisible == false) || (boStart_Stop == false) || (bStep == 0)) break;
						//
						double _dU__ = double.MinValue; //неверн знач на случай некорректн данных приборв
						if (oParam1 == null) break;
						//
						if (typecode == TypeCode.UInt64) // RMS измеренное
						{
							UInt64 rms32 = (UInt64)oParam1;
							// Inside this case the message is always 121, so the divisor is
							// DIV_RMS_ADC1, and the square root of the quotient gives volts.
							_dU__ = Math.Sqrt((double)rms32 / ((message == Constants.MSG_INFO_FOR_END_USER_CONTROL) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
						}
						if (typecode == TypeCode.Double) // обработанное U к примеру после процедуры подгонки
						{
							_dU__ = (double)oParam1;
						}
						Dispatcher.Invoke(new Action(delegate() { Uizm = _dU__; }));
						break;
						//
					case (Constants.CMD_MC_INFO_REQUESTED_INFORMATION): // 72
						if ((IsVisible == false) || (boStart_Stop == false) || (bStep == 0)) break;
						//
						if (oParam1 != null)
						{
							// A byte[] reports TypeCode.Object. At least 7 bytes are needed. Bytes
							// 4/3 and 6/5 form two 16-bit words, which proc.MakeUInt32 joins into
							// the displayed frequency.
							if (typecode == TypeCode.Object)
							{
								byte[] data = (byte[])oParam1;
								if (data.Length > 6)
								{
									ushort dPlus = proc.MakeUInt16(data[4], data[3]);
									ushort dMinus = proc.MakeUInt16(data[6], data[5]);
									UInt32 n = proc.MakeUInt32(dMinus, dPlus);
									Dispatcher.Invoke(new Action(delegate() { Fout = n; }));
								}
							}
							//
							else if (typecode == TypeCode.Double)
							{
								double data = (double)oParam1;
								Dispatcher.Invoke(new Action(delegate() { Fout = data; }));
							}
						}
						break;
					//
				}// switch (command)
				break;
				//
				case (Constants.MSG_DSP_TO_COMPUTER):	        // 160 // прием данных //
					switch (command)
				{			//
					// Marks that a time is expected before requesting it, so an unrequested 115 is
					// ignored.
					case (114): // время измерено - запрашиваем его
						Dispatcher.Invoke(new Action(delegate()
						{
							SendMsg(10001, 1, "измерилось время, запрашиваем", null, null, null, null, null);
							boGetTime = true;
							SendMsg(60, 115, null);
						}));
						break;
						//
					case (115): // получено измеренное время
						if ((typecode != TypeCode.UInt64) || (oParam1 == null) || (boGetTime == false)) break;
						//
						boGetTime = false;
						UInt64 uiTime = (UInt64)oParam1;
						Dispatcher.Invoke(new Action(delegate()
						{
							double dTime = proc.GetTimeMS(uiTime, 0.004);
							SendMsg(10001, 1, "вход " + (bStep + 1) + ", время " + dTime, null, null, null, null, null);
							// Stores the time in slot 2+2·bStep (row index 3 goes to slot 8).
							// UpdateLV copies it into Col_3. boStartCheck is cleared so the
							// timeout cannot also advance this row.
							SetStr(bStep, dTime.ToString());
							UpdateLV();
							boStartCheck = false;
							bMsecGo = false;
							GoNextStep();
						}));
						break;
				} // switch (command)
				break;
				//
				case (190):	// состояние дискретных входов
					if (command == 44)
					{ // входы // 
						if (oParam1 != null)
						{
							TypeCode tc = Type.GetTypeCode(oParam1.GetType());
							byte InNew = 0;
							if (tc == TypeCode.Byte) { InNew = (byte)oParam1; }
							// Bits 1 and 2 of the input byte as proc.GetBit numbers them. A
							// non-byte parameter gives 0 for both.
							D1 = (byte)proc.GetBit(InNew, 1);
							D2 = (byte)proc.GetBit(InNew, 2);
							if (boStart_Stop == true)
							{
								Dispatcher.Invoke(new Action(delegate () {
									if (boStart_Stop == true)
									{
										inD1.IsChecked = (D1 == 1);
										inD2.IsChecked = (D2 == 1);
									}
								}));
							}
						}
					}
					break;
					//
			}
			//
		}
		//
		public override void RequestStopAllThread()
		{
			// Sets the stop flag, waits up to 100 ms, then aborts the thread anyway and drops the
			// reference.
			boStopCheck = true; // завершение чтения из файла и измерений данных
			if (ThreadCheck != null)
			{
				ThreadCheck.Join(100); ThreadCheck.Abort();
			}
			ThreadCheck = null;
		}
		//
		public bool Start_Stop
		{
			get { return _Start_Stop; }
			set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); }
		}
		//
		public void DoCheck()
		{
			// Timeout in seconds. A row with no time after 10 s is skipped, and its text stays at
			// what ClearLV set.
			double tek_time = 10;
			startTime_ = DateTime.Now; // синхронизироваться надо
			while (!boStopCheck)
			{
				if (!boStartCheck)
				{ proc.ThreadSleep(20/*ms*/, 50, false); startTime_ = DateTime.Now; }
				else
				{
					//
					if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > tek_time)
					{
						boReadySend_Gen = true;
						boReadyRead_Ampl = false;
					}
					//
					if (boReadySend_Gen)
					{
						// The step change runs on the UI thread because GoNextStep touches lstw
						// and the outputs.
						Dispatcher.Invoke(new Action(delegate()
						{
							boReadySend_Gen = false;
							GoNextStep();
							ui32_MultSendGet++;
							boReadyRead_Ampl = true;
							startTime_ = DateTime.Now;
							SendMsg(10001, 1, "время ожидания прошло переход на след.шаг проверка " + (bStep + 1), null, null, null, null, null);
						}));
					}
					//
					else { proc.ThreadSleep(40/*ms*/, 50, false); }
					//
				}
			}
		}
		//
		private void GoNextStep()
		{
			// Ends the running time measurement, clears the step flags, then moves to the next
			// ticked row. No row left (-1), or an index past iStepMax, ends the run by toggling
			// onStart. Otherwise Fкч is output and the UI thread blocks for 500 ms.
			SendMsg(60, 902, null);
			boStartCheck = false;
			SendMsg(90, 42, 200u);
			bMsecGo = false;
			//
			bStep = SetNextStep(bStep);
			if (bStep < 0 || bStep > iStepMax)
			{
				onStart(null, null);
				lstw.SelectedIndex = -1; bStep = -1;
				boStopCheck = true; // завершение чтения из файла и измерений данных
				return;
			}
			Fout = Fкч;
			Out_U_F1_Out1(Fкч, Uout, Fкч);
			SendMsg(10001, 1,
							"Выдаем Fкч Выход 1 " + Fкч + "Гц " + Uout + "В",
							null, null, null, null, null);
			proc.ThreadSleep(500/*ms*/, 50, false);
		}
		//
		private int SetNextStep(int b)
		{
			// Returns the first row index above b whose cbC is ticked, or -1. For b=2 with rows 3
			// and 4 unticked and row 5 ticked, it returns 5. It also sets bStep, selects the row
			// and scrolls to it.
			int nextIndex = -1; //Результат функции. 
			if (lstw != null)
			{
				for (int i = 0; i < lstw.Items.Count; i++)
				{
					ListParamProverka_Check_17 obj = lstw.Items[i] as ListParamProverka_Check_17;
					if (nextIndex < 0) //этот пункт не выполнялся
					{
						if ((i > b) &&
							(obj != null) && (obj.cbC == true))
						{
							nextIndex = i; //запссать индекс на следующий пункт
						}
					}
					//
				}
				bStep = nextIndex;
				lstw.SelectedIndex = nextIndex;
				lstw.ScrollIntoView(lstw.SelectedItem);
			}
			return nextIndex;
		}
		//
		private void onStart(object sender, RoutedEventArgs e)
		{
			// A single handler toggles the run. The list, the reverse button and the voltage box
			// are locked while running.
			boStart_Stop = !boStart_Stop;
			this.btnCancel.IsEnabled = this.btnOk.IsEnabled = !boStart_Stop;
			_Start_Stop = boStart_Stop;
			btnStartStop.IsChecked = boStart_Stop;
			tbUout.IsReadOnly = boStart_Stop;
			lstw.IsEnabled = !boStart_Stop;
			ReverseCheck.IsEnabled = !boStart_Stop;
			bMsecGo = false;
			//
			if (boStart_Stop == true)
			{
				SetParamRetom(null);
				//
				lstw.SelectedIndex = -1; bStep = -1;
				boStopCheck = false;
				//
				ThreadCheck = new Thread(new ThreadStart(DoCheck));
				//
				ThreadCheck.Start();
				// Busy-waits up to 5 s for the thread to report alive, writing a console line on
				// each pass.
				double s = 5; DateTime Start = System.DateTime.Now;
				while (!(ThreadCheck.IsAlive))
				{
					if ((System.DateTime.Now - Start).TotalMilliseconds / 1000 > s)
					{
						MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
						break;
					}
					Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				if (ThreadCheck.IsAlive)
				{
					// Resets every ticked row's time to the "not measured" placeholder before any
					// step runs.
					ClearLV();
					boStartCheck = false;
					//
					Fout = Fкч;
					//
					Digital_IN_AutoSendDataToComputer(true);
					proc.ThreadSleep(500/*ms*/, 50, false);
					StartOut1(Fout, Uout, 1, Fout, 1);
					SendMsg(10001, 1,
									"Start Выход 1 " + Fout + "Гц " + Uout + "В",
									null, null, null, null, null);
					//
					bool bS = boStartCheck;
					boStartCheck = false; //если было включено или выключеното выключаем
					//
					MessageBoxResult dr = MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK, (UInt32)Int32.MaxValue, false);
					if (dr == MessageBoxResult.Cancel)
					{
						// Cancel at the start prompt stops the worker and toggles back to the
						// stopped state.
						RequestStopAllThread();
						onStart(null, null);
						lstw.SelectedIndex = -1; bStep = -1; boStopCheck = true; // перестаем выполнять проверку
						return;
					}
					else
					{
						boStartCheck = bS;
					}
					//
					bStep = SetNextStep(-1); // первый пункт программы 
					//
					Fout = Fкч;
					Out_U_F1_Out1(Fкч, Uout, Fкч);
					SendMsg(10001, 1,
									"Выдаем Fкч Выход 1 " + Fкч + "Гц " + Uout + "В",
									null, null, null, null, null);
					proc.ThreadSleep(500/*ms*/, 50, false);
					SetEnableDisableButton();
					// DoCheck stays idle until the first 111/77 message arms a row.
					boStartCheck = false;
				}
				else
				{
					boStartCheck = false;
					boStopCheck = true; // завершение чтения из файла и измерений данных
					// The failed-start log line and the toggle back to stopped are queued, so they
					// run after this handler returns.
					System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate () {
						SendMsg(10001, 1, "проверка не запустилась", null, null, null, null, null); }));
					RequestStopAllThread(); 
					System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate() { onStart(null, null); bStep = -1; lstw.SelectedIndex = -1; })); 
				}
			}
			else
			{
				// ЗАКОНЧИЛИ
				SendMsg(60, 902, null);

				// Stop path: the time measurement was ended just above. Now the row selection and
				// flags are cleared, the thread is stopped, and inputs and outputs are switched
				// off.
				bMsecGo = false;
				lstw.SelectedIndex = -1; bStep = -1;
				SetEnableDisableButton();
				boStartCheck = false;
				boStopCheck = true; // завершение чтения из файла и измерений данных
				RequestStopAllThread();
				//
				Digital_IN_AutoSendDataToComputer(false);
				//
				StopOut1();
				//
				inD1.IsChecked = false; inD2.IsChecked = false;
				//
				Fout = Fout2 = Uizm = double.MinValue;
				//
				UpdateListView();
				//
			}
		}
		//
		public override void SetParam(UPKC_PRM_Param_and_Result Data_)
		{
			base.SetParam(Data_);
			if (lstw == null)
				return;

			// Start is allowed only when Fкч holds a real value. The double.MinValue marker fails
			// this test.
			btnStartStop.IsEnabled = Fкч >= double.MinValue / 2;

			#region заполнение listview
			UPKC_PRM_Param_Check_17_R list = (UPKC_PRM_Param_Check_17_R)(lstw.DataContext);
			if (list != null)
			{

				list.AddElements(CommandFreq, CommandFreq2, TypePost, CountCommands);
				foreach (var item in list.Where(pp => pp != null))
				{
					{
						// bNum counts from 1, so row 1 reads slot 2 and row 2 reads slot 4.
						item.Col_3 = GetParam((uint)(2 + (item.bNum - 1) * 2));
					}
				} 
			}
			#endregion
		}
		//
		public void UpdateLV()
		{
			if (lstw != null)
			{
				UPKC_PRM_Param_Check_17_R list = (UPKC_PRM_Param_Check_17_R)(lstw.DataContext);
				if (list != null)
				{
					#region заполнение listview
					foreach (var item in list.Where(pp => pp != null))
					{
						{
							item.Col_3 = GetParam((uint)(2 + (item.bNum - 1) * 2));
						}
					} 
					#endregion
				}
				UpdateListView();
			}
		}
		//
		public void ClearLV()
		{
			if (lstw == null) return;
			//
			UPKC_PRM_Param_Check_17_R listSNow = ((UPKC_PRM_Param_Check_17_R)(lstw.DataContext));
			if (listSNow == null) return;
			for (int i = 0; i < listSNow.Count; i++)
			{
				ListParamProverka_Check_17 p = listSNow[i];
				//
				if (p != null)
					if (p.cbC == true)
						SetStr(i, "не изм.");
			}
			//
			UpdateLV();
		}
		//
		private void SetStr(int index, string str, int twoindex = -1)
		{
			// With the default -1, the row's time goes to slot 2+2·index. twoindex 0 and 1 use
			// slots 1+3·index and 2+3·index. Any other twoindex writes nothing.
			if (twoindex == -1)
				SetParam((uint)(2 + index * 2), str); // времена команд
			else
				switch (twoindex)
				{
					case 0:
						SetParam((uint)(1 + index * 3), str);
						break;
					case 1:
						SetParam((uint)(2 + index * 3), str);
						break;
				}
		}
		//
		public override UPKC_PRM_Param_and_Result GetParam()
		{
			if (lstw != null)
			{
				UPKC_PRM_Param_Check_17_R list = (UPKC_PRM_Param_Check_17_R)(lstw.DataContext);
				if (list != null)
				{
					#region заполнение listview
					foreach (var item in list.Where(pp => pp != null))
					{

						{
							// Row n's command text goes to odd slot 2n-1 and its time to even slot
							// 2n, matching where SetParam and UpdateLV read them.
							SetParam((uint)(1 + (item.bNum - 1) * 2), item.Col_2); // группы команд
							SetParam((uint)(2 + (item.bNum - 1) * 2), item.Col_3); // времена команд
						}
					} 
					#endregion
				}
			}
			return base.GetParam();
		}
		#endregion CheckMain_override
		//
		//
		private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
		{
			// Depth-first search with an explicit stack. Children are pushed in order, so later
			// children are visited first. bSkip skips that many earlier matches, and the method
			// returns null if there are not enough matches.
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);
			//
			while (tree.Count > 0)
			{
				FrameworkElement node = tree.Pop();
				//
				// LV -> GridView -> textbox
				if (node.Name == name)
				{
					if (bSkip == 0)
					{
						return node;
					}
					else
						bSkip--;
				}
				//
				int childrenCount = VisualTreeHelper.GetChildrenCount(node);
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject dChild = VisualTreeHelper.GetChild(node, i);
					//
					if (dChild is FrameworkElement)
						tree.Push((FrameworkElement)dChild);
				}
			}
			return null;
		}
		//
		private FrameworkElement FindByName_(string name, FrameworkElement root)
		{
			// The same traversal, returning the first match.
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);

			while (tree.Count > 0)
			{
				FrameworkElement node = tree.Pop();

				if (node.Name == name)
					return node;

				int childrenCount = VisualTreeHelper.GetChildrenCount(node);
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject dChild = VisualTreeHelper.GetChild(node, i);

					if (dChild is FrameworkElement)
						tree.Push((FrameworkElement)dChild);
				}
			}

			return null;
		}
		//
		private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
		{
			// Matching TextBoxes before the _bStep_-th one are made transparent. Once the count
			// reaches 0 it stays 0, so every later match is painted green too, and El ends as the
			// last match visited.
			FrameworkElement El = null;
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);

			while (tree.Count > 0)
			{
				FrameworkElement node = tree.Pop();

				if (node.Name == name)
				{
					TextBox NodeT = node as TextBox;
					if (NodeT != null)
					{
						if (_bStep_ == 0)
						{
							El = node; NodeT.Background = Brushes.LightGreen;
						}
						else { NodeT.Background = Brushes.Transparent; _bStep_--; }
					}
				}

				int childrenCount = VisualTreeHelper.GetChildrenCount(node);
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject dChild = VisualTreeHelper.GetChild(node, i);

					if (dChild is FrameworkElement)
						tree.Push((FrameworkElement)dChild);
				}
			}
			return El;
		}
		//
		private void BindConv()
		{
		}
		//
		private void SetBindConvTB(TextBox tb, string convParam)
		{
			if (tb == null)
				return;
			Binding binding = BindingOperations.GetBinding(tb, TextBox.TextProperty);
			if (binding != null)
			{
				// Copies path, converter, element name, mode, trigger and fallback, and replaces
				// only ConverterParameter. Settings not listed here are not carried into the new
				// binding.
				var newBinding = new Binding()
				{
					Path = binding.Path,
					Converter = binding.Converter,
					ConverterParameter = convParam,
					ElementName = binding.ElementName,
					Mode = binding.Mode,
					UpdateSourceTrigger = binding.UpdateSourceTrigger,
					FallbackValue = binding.FallbackValue
				};
				BindingOperations.SetBinding(tb, TextBox.TextProperty, newBinding);
			}
		}
		//
		private void UpdateListView()
		{
			if (lstw != null)
			{
				for (int i = 0; i < lstw.Items.Count; i++)
				{
					// Rows without a generated container are skipped. The three "tb" boxes are
					// picked by skip count 2, 1 and 0.
					ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

					if (item != null)
					{
						TextBox tb = null;
						tb = FindByName("tb", item, 2) as TextBox;
						if (tb != null) proc.UpdateDataFrameworkElement(tb);

						tb = FindByName("tb", item, 1) as TextBox;
						if (tb != null) proc.UpdateDataFrameworkElement(tb);

						tb = FindByName("tb", item, 0) as TextBox;
						if (tb != null) proc.UpdateDataFrameworkElement(tb);
					}
				}
			}
		}
		//
		private void SetEnableDisableButton()
		{
			bool b = true, c = true;
			// OK/Cancel are disabled whenever a run is active or a row is selected.
			if ((bStep >= 0) || (boStart_Stop == true))
			{ b = false; c = false; }
			btnOk.IsEnabled = b;
			btnCancel.IsEnabled = c;
		}
		//
		public override void onBack(object sender, RoutedEventArgs e)
		{
			// Keeps bStep within 0..3.
			if (bStep > 0) bStep--;
			SetEnableDisableButton();
		}
		//
		public override void onNext(object sender, RoutedEventArgs e)
		{
			if (bStep < 3) bStep++;
			SetEnableDisableButton();
		}
		//
		public override void onSave(object sender, RoutedEventArgs e)
		{
			double Iompsq = double.MinValue;
			double dP1 = double.MinValue;
			// Iompsq = Uizm²/75 and dP1 = 10·log10(1000·Iompsq), with proc.CheckZero guarding the
			// logarithm. For Uizm 0.775: 0.6006/75 = 0.00801, and 10·log10(8.01) ≈ 9.04.
			Iompsq = Uizm * Uizm / 75; dP1 = 10 * Math.Log10(1000 * proc.CheckZero(Iompsq));
			switch (bStep)
			{
				// Step 0 writes nothing and skips UpdateLV. Steps 1–3 fill the parameter groups
				// 1/4/5/6, 7/10/11/12 and 13/16/17/18. Any other step only refreshes the list.
				case 0:
					return;
				case 1:
					Param1 = Fout.ToString();
					Param4 = Uizm.ToString();
					Param5 = Iompsq.ToString();
					Param6 = dP1.ToString();
					break;
				case 2:
					Param7 = Fout.ToString();
					Param10 = Uizm.ToString();
					Param11 = Iompsq.ToString();
					Param12 = dP1.ToString();
					break;
				case 3:
					Param13 = Fout.ToString();
					Param16 = Uizm.ToString();
					Param17 = Iompsq.ToString();
					Param18 = dP1.ToString();
					break;
			}
			UpdateLV();
		}
		//
		public int bStep
		{
			get;
			set;
		}
		//
		#region insettings_code
		private void rb_Click(object sender, RoutedEventArgs e)
		{
		}
		//
		private void rb_Set()
		{
			bool b0 = false, b1 = false, b2 = false, b3 = false;
			// Ticks the radio button matching bStep 0–3. Any other value ticks rb0.
			switch (bStep)
			{
				case 0: b0 = true; break;
				case 1: b1 = true; break;
				case 2: b2 = true; break;
				case 3: b3 = true; break;
				default: b0 = true; break;
			}

			rb0.IsChecked = b0; rb1.IsChecked = b1;
			rb2.IsChecked = b2; rb3.IsChecked = b3;
			SetEnableDisableButton();
		}
		#endregion //insettings_code
		//
		private void win_Check_17_Loaded(object sender, RoutedEventArgs e)
		{
		}
		//
		private void tc7_Loaded(object sender, RoutedEventArgs e)
		{
			BindConv();
		}

		private void ReverseCheck_Click(object sender, RoutedEventArgs e)
		{
			if (lstw != null)
			{
				// Inverts cbC on every item, then refreshes only the checkboxes whose row
				// container exists.
				for (int i = 0; i < lstw.Items.Count; i++)
				{
					ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
					ListParamProverka_Check_17 obj = lstw.Items[i] as ListParamProverka_Check_17;

					if (obj != null) obj.cbC = !obj.cbC;

					if (item != null)
					{
						CheckBox cb = FindByName("cb", item) as CheckBox;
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
