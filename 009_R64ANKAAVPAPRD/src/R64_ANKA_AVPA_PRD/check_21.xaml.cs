/*
 * Runs a stepped output-power measurement in a WPF check window. For each ticked list row it sets
 * a generator frequency from CommandFreq, reads the voltage from ADC1 messages and turns it into
 * watts (U²/75) and dBm. onStart configures the inputs and generator and starts DoCheck on a
 * worker thread, which re-sends the output or the frequency request whenever 5 seconds pass
 * without progress. ReceiveMsg drives each step: the acknowledgement of command 0x4D opens the
 * measuring phase, the fourth voltage reading goes to onSave, and onSave plots the point, stores
 * the three results and calls onNext. Volatile flags such as boStartCheck, boStopCheck and
 * boPodStep are shared between the UI thread and the worker thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;
using System.IO;

using proc_func_const;
using DrvRetHF64;
using common_sp;

using OxyPlot;

using System.Diagnostics;
using System.Collections.ObjectModel;

namespace R64_ANKA_AVPA_PRD
{
	/// <summary>
	/// Логика взаимодействия для check_21.xaml
	/// </summary>
	public partial class check_21 : CheckMain
	{
		#region Variable
		/// <summary>
		/// Upper bound on bStep; onNext and GoNextStep end the run once the step index passes it.
		/// </summary>
		private const byte iStepMax = 32;

		private double _Uizm;
		private double _Pizm;
		private double _PizmD;
		private double _Iizm;
		private double dFtek = 0;
		private double _Uout;
		private double _Fout;

		/// <summary>
		/// Bits 1 and 2 of the last input byte received with command 0x2C, each 0 or 1.
		/// </summary>
		private volatile byte D1 = 0;
		private volatile byte D2 = 0;

		/// <summary>
		/// Backing field of Start_Stop; the logic reads boStart_Stop, and onStart keeps both equal.
		/// </summary>
		private bool _Start_Stop;
		private volatile bool boStart_Stop = false;
		private volatile uint ui32_GenSend = 0;
		private volatile uint ui32_MultGet = 0;
		private volatile uint ui32_MultSendGet = 0;
		private volatile bool boReadyRead_Ampl = false;
		private volatile bool boReadySend_Gen = false;


		/// <summary>
		/// Worker thread running DoCheck; created in onStart and ended by RequestStopAllThread.
		/// </summary>
		private Thread ThreadCheck;
		/// <summary>
		/// True ends the DoCheck loop; it starts true so nothing runs before onStart clears it.
		/// </summary>
		private volatile bool boStopCheck = true;
		/// <summary>
		/// Enables the 5-second watchdog in DoCheck; the message handlers lower it while they
		/// update a reading.
		/// </summary>
		private volatile bool boStartCheck = false;
		/// <summary>
		/// Moment of the last progress; DoCheck measures the timeout from it and resets it after
		/// every resend and while the watchdog is disabled.
		/// </summary>
		private DateTime startTime_;
		private double Fкч = 0;

		private volatile bool bMsecGo = false;
		/// <summary>
		/// Counts consecutive input messages with D1 set and a voltage within 5 % of Upred; the
		/// message after five counted ones closes the step.
		/// </summary>
		private int iCount = 0;
		private bool boMess = false;

		private double Umin = Constants.MIN_U_GEN_2_DC;
		private double Umax = Constants.MAX_U_GEN_2_DC;
		/// <summary>
		/// Ustep * 5 = 10 is the Uout level above which a set D1 input counts toward closing a
		/// step.
		/// </summary>
		private double Ustep = 2.0;
		private double dUmin = 110;
		private SolidColorBrush BG_Active_Step = Brushes.Red;
		private SolidColorBrush BGlv = Brushes.AliceBlue;

		private double StepU = 1; // шаг по регулировке выходного напряжения
		/// <summary>
		/// Voltage of the last saved reading; -1 means the step has none yet.
		/// </summary>
		private double Upred = -1;
		/// <summary>
		/// ADC readings handled in the current step; reset by the 0x4D acknowledgement and after
		/// each save.
		/// </summary>
		private int iCountU = 0;
		/// <summary>
		/// 0 while the generator output for the step is not confirmed, 1 while measuring; ADC
		/// readings are ignored at 0.
		/// </summary>
		private volatile byte boPodStep = 0;
		#endregion

		#region Property
		/// <summary>
		/// The setters below store the value and push it to the bound element through
		/// proc.UpdateDataFrameworkElement, so the display follows values assigned from code.
		/// </summary>
		public double Uizm
		{
			get { return _Uizm; }
			set
			{
				_Uizm = value;
				proc.UpdateDataFrameworkElement(tbUizm);
			}
		}
		public double Pizm
		{
			get { return _Pizm; }
			set
			{
				// Setting Pizm also overwrites PizmD with the same raw value, so code that wants
				// dBm in PizmD must assign it after Pizm, as the ADC handler does.
				_Pizm = PizmD = value;
				proc.UpdateDataFrameworkElement(tbPizm);
			}
		}
		public double PizmD
		{
			get { return _PizmD; }
			set
			{
				_PizmD = value;
				proc.UpdateDataFrameworkElement(tbPizmD);
			}
		}
		/// <summary>
		/// Iizm has no display element to refresh.
		/// </summary>
		public double Iizm
		{
			get { return _Iizm; }
			set
			{
				_Iizm = value;
			}
		}
		public double Uout
		{
			get { return _Uout; }
			set
			{
				_Uout = value;
				proc.UpdateDataFrameworkElement(tbUout);
			}
		}
		public double Fout
		{
			get { return _Fout; }
			set
			{
				_Fout = value;
				proc.UpdateDataFrameworkElement(tbFout);
			}
		}
		#endregion

		#region Init
		// Конструктор
		public check_21()
		{
			// The window is its own DataContext so XAML bindings resolve against these properties.
			this.DataContext = this;
			_Param = new string[300];
			_ParamGraph = new string[5];
			Uout = Fout = double.MinValue;
			InitializeComponent();
			sbRetomHFConnect = spButton;
			// BindConv is called whenever the list generates item containers.
			lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
			Uizm = Iizm = double.MinValue;
			Pizm = PizmD = double.MinValue;
			Upred = -1;
			Uout = Fout = double.MinValue;
			// -1 marks no active step; SetEnableDisableButton then disables Back, Next and Save.
			bStep = -1;
			SetEnableDisableButton();

		}

		private void StatusChangedEventHandler(object sender, EventArgs e)
		{
			if (lstw != null)
			{
				if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
					lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers
					)
				{
					BindConv();
				}
			}
		}

		public check_21(GroupMediator Mediator)
			:this()
		{
			SetMediator(Mediator);
			Start_Stop = boStart_Stop = false;
			// Конфигурация графика
			oxypGraphAFC_check21.ReesterTypeRecord = (byte)Rezym.ДСП;
			// The Y axes are set up only when AssertAxes passes: watts from 0 to 1 and hertz from
			// 0 to 4000. SetParam later replaces these bounds with NaN.
			if (oxypGraphAFC_check21.AssertAxes())
			{
				Axis a;
				a = oxypGraphAFC_check21.mm.Model.Axes[(int)proc_func_const.Constants.GRAPH_WITH_Y_AXES_TYPE.__VOLTAGE_];
				a.Title = "Вт";
				a.Maximum = 1.0;
				a.Minimum = 0;

				a = oxypGraphAFC_check21.mm.Model.Axes[(int)proc_func_const.Constants.GRAPH_WITH_Y_AXES_TYPE.__FREQUENCY_];
				a.Title = "Гц";
				a.Maximum = 4000;
				a.Minimum = 0;
			}
			if (oxypGraphAFC_check21.mm.Model.Annotations != null && oxypGraphAFC_check21.mm.Model.Annotations.Count > 0)
				oxypGraphAFC_check21.mm.Model.Annotations[0].Text = "";

			// Конец: Конфигурация графика

			if (AssertGraph((int)proc_func_const.Constants.SERIES_WITH_NUMBER.__CURRENT_VOLTAGE_))
				((LineSeries)oxypGraphAFC_check21.mm.Model.Series[(int)proc_func_const.Constants.SERIES_WITH_NUMBER.__CURRENT_VOLTAGE_]).MarkerType = MarkerType.Circle;
		}



		// Метод для вызова события OnOk.
		public override void onOk(object sender, RoutedEventArgs e)
		{
			// A failure while saving the graph picture is only logged; the window still closes
			// with a true result.
			try
			{
				SavePicture();
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Exception in check_21 method onOk {0} {1}", ex.ToString(), ex.StackTrace);
			}
			this.DialogResult = Result = true;
			this.Close();
		}

		// Базовый метод для приема сообщений от checkmainwrapper class
		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			// Базовый метод выполнить ОБЯЗАТЕЛЬНО
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

			// если форма не отображена то уходим
			if (!this.IsVisible)
				return;


			// A null payload gives TypeCode.Empty, so the branches can test the type without a
			// null check.
			TypeCode tO1 = (oParam1 == null) ? TypeCode.Empty : System.Type.GetTypeCode(oParam1.GetType());
			TypeCode tO2 = (oParam2 == null) ? TypeCode.Empty : System.Type.GetTypeCode(oParam2.GetType());
			TypeCode tO3 = (oParam3 == null) ? TypeCode.Empty : System.Type.GetTypeCode(oParam3.GetType());

			switch (message)
			{
				case (long)General.WM_ADD_MSG_TO_STACK:       // получен ответ на команду добавления команды в стэк
					{
						// An acknowledgement of command 0x4D during a run with an active step
						// moves the step into the measuring phase unless it is already there. It
						// also resets the reading counter and asks the AFC for its frequency,
						// lowering boStartCheck during the update and raising it after.
						if (command == 0x4D && // подача 220В в ДСП
							this.IsVisible &&
							boStart_Stop &&
							bStep >= 0 &&
							boPodStep != 1)
						{
							boStartCheck = false;
							boPodStep = 1;
							iCountU = 0;
							SendMsg((long)General.AFC, (long)General.GET_FREQUENCY, null);
							boStartCheck = true;
						}
						break;
					}
				case (long)General.WM_ADC1:                 // получены данные от АЦП1
					{
						// Only voltage readings (command 0x23) count, and only after the output is
						// confirmed (boPodStep non-zero).
						if (command == 0x23 && // Напряжение
							this.IsVisible &&
							boStart_Stop &&
							bStep >= 0 &&
							boPodStep != 0)
						{
							double _dU__ = double.MinValue;
							if (oParam1 != null)
							{
								// A UInt64 payload becomes an RMS voltage as the square root of
								// the value divided by the divisor. message is always WM_ADC1 in
								// this branch, so DIV_RMS_ADC1 is used. A double payload is taken
								// as the voltage; any other type leaves double.MinValue.
								if (tO1 == TypeCode.UInt64)
								{
									UInt64 ui = (UInt64)oParam1;
									_dU__ = Math.Sqrt(ui / (message == (long)General.WM_ADC1 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
								}

								if (tO1 == TypeCode.Double)
								{
									_dU__ = (double)oParam1;
								}
								// Runs on the UI thread because it sets bound properties and may
								// call onSave. Readings 1 to 3 of a step only refresh the display
								// and request the frequency again. The fourth, when iCountU is
								// already 3, goes into Uizm and Upred and then to onSave, which
								// records the step and moves to the next one.
								this.Dispatcher.Invoke(new Action(delegate
								{
									boStartCheck = false;
									if (iCountU > 2)
									{
										Uizm = _dU__;
										Upred = Uizm;
										iCountU = 0;
										onSave(null, null);
									}
									else
									{
										iCountU++;
										Uizm = _dU__;

										// For example, U = 7.5 gives 56.25 / 75 = 0.75 W and
										// 10·log10(1000·0.75) ≈ 28.75 dBm.
										Pizm = Uizm * Uizm / 75.0;
										PizmD = 10 * Math.Log10(1000 * proc.CheckZero(Pizm));
										SendMsg((long)General.AFC, (long)General.GET_FREQUENCY, null);
										boStartCheck = true;
									}
								}));
							}
						}
						break;
					}
				case (long)General.WM_IN_D_1:
					{
						///////////////////////////
						// получены входные данные от устройства
						///////////////////////////
						if (command == 0x2C && oParam1 != null)
						{
							// A payload that is not a byte leaves bb at 0, which reads as both
							// inputs off.
							TypeCode tc = System.Type.GetTypeCode(oParam1.GetType());
							byte bb = 0;
							if (tc == TypeCode.Byte)
							{
								bb = (byte)oParam1;
							}
							// proc.GetBit extracts bits 1 and 2 of the input byte.
							D1 = (byte)proc.GetBit(bb, 1);
							D2 = (byte)proc.GetBit(bb, 2);

							if (boStart_Stop)
								this.Dispatcher.Invoke(new Action(delegate
								{
									// The run flag is checked again on the UI thread because the
									// run may stop before the action executes.
									if (boStart_Stop)
									{
										inD1.IsChecked = (D1 == 1);
										inD2.IsChecked = (D2 == 1);
									}

								}));

							if (this.IsVisible &&
								boStart_Stop &&
								bStep >= 0)
							{
								this.Dispatcher.Invoke(new Action(delegate // действия в потоке создания формы
								{
									// With D1 set and Uout above 10, each message whose Uizm/Upred
									// ratio lies in 0.95..1.05 increments iCount, and a ratio
									// outside returns without counting. For example, Uizm 10.3
									// with Upred 10 gives 1.03 and counts, while 10.8 gives 1.08
									// and does not. The message after five counted ones writes
									// Uizm into all three slots of row bStep, sets Uout to 0 and
									// advances with GoNextStep.
									if (D1 == 1 && Uout > Ustep * 5.0)
									{
										if (iCount < 5)
										{
											boStartCheck = false;
											double dRatio = Uizm / proc.CheckZero(Upred);
											if (dRatio > 1.05 || dRatio < 0.95)
												return;
											iCount++;
										}
										else
										{
											iCount = 0;
											Uout = 0;
											SetStr(bStep, Uizm.ToString());
											UpdateLV();
											GoNextStep();
											SendMsg(70, 34, 0.0);
											if (boStart_Stop)
												boStartCheck = true;
										}


									}
									else
									{
										// Any message without the D1 condition resets the count,
										// so the counted readings must be consecutive.
										boStartCheck = true;
										iCount = 0;
									}
								}));
							}
						}
						break;
					}
			}


			{
				// если обработчик сообщений не обрабатывает сообщение то его нужно отправить в CheckMain
				// для выполнения принятия Param1,Param2,Param3 
				if (oParam1 != null)
				{
					TypeCode tc = System.Type.GetTypeCode(oParam1.GetType());
					switch (tc)
					{
						case TypeCode.Boolean:
							{
								bool bb = (bool)oParam1;
								break;
							}
						case TypeCode.Int64:
							{
								long bb = (long)oParam1;
								break;
							}
						case TypeCode.Double:
							{
								double bb = (double)oParam1;
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Метод завершения процеесса проверки.
		/// </summary>
		public override void RequestStopAllThread()
		{
			// Setting boStopCheck ends the DoCheck loop; the thread gets up to 100 ms to leave it
			// before Abort is called.
			boStopCheck = true;
			if (ThreadCheck != null)
			{
				ThreadCheck.Join(100);
				ThreadCheck.Abort();
			}
			ThreadCheck = null;
		}
		/// <summary>
		/// The setter refreshes btnStartStop; onStart writes _Start_Stop directly and sets
		/// IsChecked itself.
		/// </summary>
		public bool Start_Stop
		{
			get
			{
				return _Start_Stop;
			}
			set
			{
				_Start_Stop = value;
				proc.UpdateDataFrameworkElement(btnStartStop);
			}
		}



		/// <summary>
		/// Watchdog loop on the worker thread that runs until boStopCheck is set. While
		/// boStartCheck is false it sleeps and keeps startTime_ current, so only enabled time
		/// counts toward the timeout. After 5 enabled seconds it acts on the UI thread: in the
		/// output phase it switches to measuring and re-sends the generator output at Fout and
		/// Uout, otherwise it asks the AFC for the frequency again. It then restarts the timer.
		/// </summary>
		public void DoCheck() // метод групповой проверки параметров
		{
			
			double TimeOut = 5.0; // Таймаут 5 секунд
			startTime_ = DateTime.Now;
			while (!boStopCheck)
			{
                if (boStartCheck == false) // Проверка прервана
                {
                    proc.ThreadSleep(20.0, 50, false); // ждем
                    startTime_ = DateTime.Now;
                }
				else
				{
					if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > TimeOut)
					{
                      
						{
							boReadySend_Gen = true;
							boReadyRead_Ampl = false;                            
							if (boReadySend_Gen == false) // Проверка прервана
							{
								proc.ThreadSleep(40.0, 50, false); // ждем
							}
							else
							{
								this.Dispatcher.Invoke(new Action(delegate
								{
									boReadySend_Gen = false;

                                    if (boPodStep == 0)
                                    {
                                        boPodStep = 1;
                                        // инициализация перед измерениями для шага
                                        Out_U_F1_Out1(Fout, Uout, 0);
                                    }
                                    else
                                    {
                                        // инициализация перед измерениями для шага
                                        SendMsg((long)General.AFC, (long)General.GET_FREQUENCY, null);
                                    }
                                    
									ui32_MultSendGet++;
									
									boReadyRead_Ampl = true;
									startTime_ = DateTime.Now;
								}));
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Only lowers bStep and refreshes the buttons; nothing is sent to the devices.
		/// </summary>
		public override void onBack(object sender, RoutedEventArgs e)
		{
			if (bStep > 0)
				bStep--;
			SetEnableDisableButton();
		}

		/// <summary>
		/// Moves to the next ticked row after bStep. When none remains, or the index passes
		/// iStepMax or the end of CommandFreq, it calls onStart, which toggles the run and so stops
		/// a running one, and resets the step state. Otherwise the row's frequency goes to the
		/// generator with the current Uout, the step goes back to the output phase without a
		/// previous reading, and the watchdog is enabled.
		/// </summary>
		public override void onNext(object sender, RoutedEventArgs e)
		{
			bStep = SetNextStep(bStep);
			SetEnableDisableButton();
			if (bStep < 0 || bStep > iStepMax ||
				CommandFreq.Length <= bStep)
			{
				onStart(null, null);
				lstw.SelectedIndex = -1;
				bStep = -1;
				boStopCheck = true;
				PizmD = Uizm = double.MinValue;
				Pizm = double.MinValue;
				return;
			}
			///////////////////////////////////////////////////
			Fout = CommandFreq[this.bStep];
			boPodStep = 0;
			Upred = -1;
			Out_U_F1_Out1(Fout, Uout, 0);
			boStartCheck = true;
			///////////////////////////
		}
		/// <summary>
		/// Handles the end of the run like onNext, but for a further row it only zeroes the
		/// readings and pauses; it neither sets Fout nor starts the generator output.
		/// </summary>
		private void GoNextStep()
		{
			bStep = SetNextStep(bStep);
			if (bStep < 0 || bStep > iStepMax)
			{
				onStart(null, null);
				lstw.SelectedIndex = -1;
				bStep = -1;
				boStopCheck = true;
				PizmD = Uizm = double.MinValue;
				Pizm = double.MinValue;
				return;
			}
			PizmD = Uizm = 0;
			Pizm = 0;
			Upred = -1;
			proc.ThreadSleep(20.0, 50, false);
		}
		#region SetStep
		// Установка шага
		private int SetNextStep(int b)
		{
			// Returns the index of the first ticked item after b, or -1. For example, b = 2 with
			// rows 1, 4 and 6 ticked gives 4, and b = -1 gives 1. It also writes bStep, selects
			// and scrolls to the row, and shows or hides the current-step text.
			int inext = -1;
			if (lstw != null)
			{
				for (byte i1 = 0; i1 < lstw.Items.Count; i1++)
				{
					ListViewItem objItem = lstw.ItemContainerGenerator.ContainerFromIndex(i1) as ListViewItem;
					Object obj = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i1]);
					ListParamProverka_Check_21 BBB = lstw.Items[i1] as ListParamProverka_Check_21;
					// Only the first match is taken, since inext is no longer negative after it.
					if (inext < 0 && i1 > b)
						if (BBB != null && BBB.cbC == true)
						{
							inext = (byte)i1;
							string stTek = string.Format("Текущий шаг: Измерение выходной мощности - {0}", BBB.Col_1);

							this.Dispatcher.Invoke(new Action(delegate
							{
								CurrentComm.Text = stTek;
								proc.UpdateDataFrameworkElement(CurrentComm);
								CurrentComm.Visibility = System.Windows.Visibility.Visible;
								proc.UpdateVisibleDataFrameworkElement(CurrentComm);
							}));
						}
				}

				bStep = inext;
				if (bStep < 0)
				{
					this.Dispatcher.Invoke(new Action(delegate
					{
						CurrentComm.Visibility = System.Windows.Visibility.Hidden;
					}));
				}
				lstw.SelectedIndex = inext;
				lstw.ScrollIntoView(lstw.SelectedItem);
			}
			return inext;
		}
		#endregion

		#region Start
		// метод OnStart
		private void onStart(object sender, RoutedEventArgs e)
		{
			// The same handler starts and stops: each call toggles the run, and the controls that
			// change the setup stay disabled while it runs.
			boStart_Stop = !boStart_Stop;
			btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
			_Start_Stop = boStart_Stop;
			btnStartStop.IsChecked = boStart_Stop;

			lstw.IsEnabled = !boStart_Stop;
			ReverseCheck.IsEnabled = !boStart_Stop;
			gb_Уровень.IsEnabled = !boStart_Stop;

			iCount = 0;
			boMess = false;
			bMsecGo = false;


			if (boStart_Stop)
			{
				SetParamRetom(null);

				if (oxypGraphAFC_check21 != null)
				{
					oxypGraphAFC_check21.Visibility = (boStart_Stop) ? Visibility.Visible : Visibility.Hidden;
					
					oxypGraphAFC_check21.ClearPointsAllGraph();
                    // удаляем текстовый комментарий
                    if (oxypGraphAFC_check21.mm != null &&
                        oxypGraphAFC_check21.mm.Model != null)
                    {
                        if (oxypGraphAFC_check21.mm.Model.Annotations != null &&
                            oxypGraphAFC_check21.mm.Model.Annotations.Count > 0)
                            oxypGraphAFC_check21.mm.Model.Annotations[0].Text = "";
                        oxypGraphAFC_check21.mm.Model.RefreshPlot(true);
                    }
                    }
                // Выключается кнопка перехода к следующему шагу
                lstw.SelectedIndex = -1;
				bStep = -1;
				boStopCheck = false;

				// The worker starts before the hardware setup, and the loop waits up to 5 seconds
				// for IsAlive, showing an error box on timeout.
				ThreadCheck = new Thread(new ThreadStart(this.DoCheck));
				ThreadCheck.Start();
				double TimeOut = 5.0; // Таймаут 5 секунд
				DateTime ttt = DateTime.Now;
				while (!ThreadCheck.IsAlive)
				{
					TimeSpan ts = (DateTime.Now - ttt);
					if ((ts).TotalMilliseconds / 1000.0 > TimeOut) // overtime
					{
						MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется",
							"Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
						break;
					}
					System.Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				if (ThreadCheck.IsAlive)
				{
					// Every ticked row is marked "не изм." before new readings arrive, and the
					// watchdog stays off during the setup.
					ClearLV();
                    boStartCheck = false;
					
					PizmD = Uizm = double.MinValue;
					Pizm = double.MinValue;
					Upred = -1;
					proc.ThreadSleep(500.0, 50, false);
                    boPodStep = 0;
					StartIn1_U((byte)Command_AC_DC_24V.__220V__AC_,
						(byte)Command_U_IN.НА_РЕЗИСТОР_ДЕЛИТЕЛЬ,
						3);

					///////////////// Обнуль ДСП
					SendMsg((long)General.AFC, (long)General.SOFF_AFC, null);
					SendMsg((long)General.AFC, 902, null);
					// Selects the first ticked row as the starting step.
					bStep = SetNextStep(-1);
					SetEnableDisableButton();
					boStartCheck = true;

					// Generator output level used when the first step starts.
					Uout = 0.775;

                    // When no row is ticked, bStep is -1, and the else branch stops the run, as it
                    // also does when bStep is past the end of CommandFreq.
                    if (bStep >= 0 && CommandFreq.Length > bStep)
                    {
                        Fout = CommandFreq[this.bStep];
                        StartOut1(Fout, Uout, (byte)Command_Generator.ON_Generator);
                    }
                    else
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        // This nested call toggles the run back off and so runs the stop branch.
                        onStart(null, null);
                    }

				}
			}
			else
			{
                // Stop branch: resets the step state, stops the worker thread, turns off automatic
                // digital-input reports and input 1, and clears the shown readings.
                boPodStep = 0;
                // Выключаемся
                bStep = -1;
				CurrentComm.Visibility = System.Windows.Visibility.Hidden;
				Fout = Uout = double.MinValue;
				bMsecGo = false;
				// Выключается кнопка перехода к следующему шагу
				lstw.SelectedIndex = -1;
				bStep = -1;

				SetEnableDisableButton();

				boStartCheck = false;
				boStopCheck = true;
				RequestStopAllThread();
				///////////////////////////
				Digital_IN_AutoSendDataToComputer(false);
				///////////////////////////
				StopIn1();
				inD1.IsChecked = false;
				inD2.IsChecked = false;
				PizmD = Uizm = double.MinValue;
				Pizm = double.MinValue;
				Upred = -1;
				UpdateListView();
			}
		}
		#endregion

		#endregion

		#region SetParam
		// Метод присвоения параметров из Data для данного окна
		public override void SetParam(ANKA_AVPA_PRD_Param_and_Result Data_)
		{
			base.SetParam(Data_);
			if (lstw == null) return;

			Fкч = 3.120 * 1000;
			ANKA_AVPA_PRD_Param_Check_21_R ll = (ANKA_AVPA_PRD_Param_Check_21_R)lstw.DataContext;
			// загрузка команд для управления в список
			if (ll != null)
			{
				ll.AddElements(CommandFreq, CountCommands + 4);
				for (int ii = 0; ii < ll.Count; ii++)
				{
					ListParamProverka_Check_21 lp = ll[ii];
					if (lp == null) continue;
					// Row bNum (1-based) uses slots 1..3 of its triple; bNum 3 reads slots 7, 8
					// and 9.
					lp.Col_2 = GetParam((uint)(1 + (lp.bNum - 1) * 3)); // название
					lp.Col_3 = GetParam((uint)(2 + (lp.bNum - 1) * 3)); // 3
					lp.Col_4 = GetParam((uint)(3 + (lp.bNum - 1) * 3)); // 3
				}
			}
			rb_Set();

			// Установка параметров графика
			int iNumber = (int)proc_func_const.Constants.SERIES_WITH_NUMBER.__CURRENT_PRESET__0V5_50__; // Номер серии
			// The graph is rebuilt from saved data: points of the record whose byNumberProv equals
			// NumProverka go into the preset series.
			oxypGraphAFC_check21.ClearPointsAllGraph();
			SetTitleActiveGraph(iNumber, " ");
			/////////////////////
			if (Data != null)
			{
				// поиск сохраненных результатов в графике
				ListParamProverka B = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
				// если нашли то данные отдаем на форму                        
				if (B != null && B.CollectionPoints != null)
				{
					foreach (var pp in B.CollectionPoints)
					{
						oxypGraphAFC_check21.AddPointToGraph(iNumber, pp.X, pp.Y);
					}
				}
			}

			// установка осей
			if (oxypGraphAFC_check21.mm.Model.Axes != null && oxypGraphAFC_check21.mm.Model.Axes.Count > 1)
			{
				// NaN bounds give the axes automatic range again, and ResetAllAxes then drops any
				// zoom.
				oxypGraphAFC_check21.mm.Model.Axes[(int)Constants.GRAPH_WITH_Y_AXES_TYPE.__VOLTAGE_].Maximum = double.NaN;
				oxypGraphAFC_check21.mm.Model.Axes[(int)Constants.GRAPH_WITH_Y_AXES_TYPE.__VOLTAGE_].Minimum = double.NaN;

				oxypGraphAFC_check21.mm.Model.Axes[(int)Constants.GRAPH_WITH_Y_AXES_TYPE.__FREQUENCY_].Maximum = double.NaN;
				oxypGraphAFC_check21.mm.Model.Axes[(int)Constants.GRAPH_WITH_Y_AXES_TYPE.__FREQUENCY_].Minimum = double.NaN;
			}
			// сброс масштабирования
			if (oxypGraphAFC_check21.oxypGraph.ActualModel != null)
			{
				oxypGraphAFC_check21.oxypGraph.ResetAllAxes();
			}

			// обновить графики
			oxypGraphAFC_check21.oxypGraph.RefreshPlot(true);
		}


		/// <summary>
		/// Copies the three slot values into every row and then refreshes the row text boxes.
		/// </summary>
		public void UpdateLV()
		{
			if (lstw != null)
			{
				ANKA_AVPA_PRD_Param_Check_21_R ll = (ANKA_AVPA_PRD_Param_Check_21_R)lstw.DataContext;
				if (ll != null)
				{
					foreach (var QQ in ll.Where(pp => pp != null))
					{
						QQ.Col_2 = GetParam((uint)(1 + (QQ.bNum - 1) * 3)); // название
						QQ.Col_3 = GetParam((uint)(2 + (QQ.bNum - 1) * 3)); // 3
						QQ.Col_4 = GetParam((uint)(3 + (QQ.bNum - 1) * 3)); // 3
					}
				}
				UpdateListView();
			}
		}
		public void ClearLV()
		{
			if (lstw == null) return;
			ANKA_AVPA_PRD_Param_Check_21_R ll = (ANKA_AVPA_PRD_Param_Check_21_R)lstw.DataContext;
			if (ll != null)
			{
				foreach (var QQ in ll.Where(pp => pp != null).Where(pp => pp.cbC == true))
				{
					// SetStr takes the zero-based row, hence bNum - 1.
					SetStr(QQ.bNum - 1, "не изм.");
				}
			}
			UpdateLV();
		}
		/// <summary>
		/// index is the zero-based row. With twoindex -1 all three slots get str; otherwise only
		/// slot twoindex + 1 of the triple does, so index 2 with twoindex 1 writes slot 8. Other
		/// twoindex values write nothing.
		/// </summary>
		private void SetStr(int index, string str, int twoindex = -1)
		{
			if (twoindex == -1)
			{
				SetParam((uint)(1 + index * 3), str);
				SetParam((uint)(2 + index * 3), str);
				SetParam((uint)(3 + index * 3), str);
			}
			else
			{
				switch (twoindex)
				{
					case 0:
						SetParam((uint)(1 + index * 3), str);
						break;
					case 1:
						SetParam((uint)(2 + index * 3), str);
						break;
					case 2:
						SetParam((uint)(3 + index * 3), str);
						break;
				}
			}
		}
		#endregion

		#region GetParam
		// Переопределяемый Метод
		// Для окна №21 Возвращает Параметры и Результат в виде класса
		public override ANKA_AVPA_PRD_Param_and_Result GetParam()
		{
			// сохранить списки
			if (lstw != null)
			{
				ANKA_AVPA_PRD_Param_Check_21_R ll = (ANKA_AVPA_PRD_Param_Check_21_R)lstw.DataContext;
				if (ll != null)
				{
					// сохранение параметров в параметры класса Base для последующего вызова Base.GetParam() по окончании переопределения
					for (int ii = 0; ii < ll.Count; ii++)
					{
						ListParamProverka_Check_21 lp = ll[ii];
						if (lp == null) continue;
						// Only Col_3 is written back to the slots (the middle one of each triple).
						SetParam((uint)(2 + (lp.bNum - 1) * 3), lp.Col_3); // 3
					}
				}

			}
			// ParamPoints is emptied on each call and refilled from the first series that has
			// points and a non-empty title; when none qualifies, the loop leaves ls on the last
			// series. An exception while reading the graph is swallowed.
			if (ParamPoints != null)
				ParamPoints.Clear();
			else
				ParamPoints = new ObservableCollection<Point>();

			if (oxypGraphAFC_check21 != null && oxypGraphAFC_check21.AssertGraph((int)proc_func_const.Constants.SERIES_WITH_NUMBER.__CURRENT_VOLTAGE_))
			{
				try
				{
					LineSeries ls = (LineSeries)oxypGraphAFC_check21.GetSeries((int)proc_func_const.Constants.GRAPH_WITH_Y_AXES_TYPE.__VOLTAGE_);
					foreach (var d in oxypGraphAFC_check21.mm.Model.Series)
					{
						ls = (LineSeries)d;
						if (ls.Points.Count > 0 && ls.Title != string.Empty)
							break;
					}
					// сохраняем данные графика
					if (ls.Points.Count > 0 && oxypGraphAFC_check21.AssertAxes())
					{
						ParamPoints = new ObservableCollection<Point>();
						foreach (var pp in ls.Points)
							ParamPoints.Add(new Point(pp.X, pp.Y));

					}
				}
				catch (Exception)
				{

				}
			}
			// сохранение параметров в параметры класса Base для последующего вызова Base.GetParam() по окончании переопределения
			return base.GetParam();
		}

		#endregion

		#region  FindByName()
		/// <summary>
		/// Depth-first walk of the visual tree with an explicit stack. It skips bSkip earlier
		/// matches and returns the next one, or null; bSkip 2 gives the third element named name in
		/// walk order. Siblings are pushed in order and popped in reverse, so the last child is
		/// visited first.
		/// </summary>
		private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
		{
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);

			while (tree.Count > 0)
			{
				FrameworkElement current = tree.Pop();
				if (current.Name == name)
				{
					if (bSkip == 0)
						return current;
					else
						bSkip--;
				}
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; ++i)
				{
					DependencyObject child = VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement)
						tree.Push((FrameworkElement)child);
				}
			}
			return null;
		}
		/// <summary>
		/// Same walk as FindByName, returning the first match.
		/// </summary>
		private FrameworkElement FindByName_(string name, FrameworkElement root)
		{
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);

			while (tree.Count > 0)
			{
				FrameworkElement current = tree.Pop();
				if (current.Name == name)
					return current;

				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; ++i)
				{
					DependencyObject child = VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement)
						tree.Push((FrameworkElement)child);
				}
			}
			return null;
		}
		/// <summary>
		/// Among TextBoxes with the given name, the first _bStep_ in walk order turn transparent
		/// and every later one light green, and the last green one is returned. For example,
		/// _bStep_ 1 with three matches leaves the first transparent and the other two green, and
		/// returns the third. Named elements that are not TextBoxes are not counted.
		/// </summary>
		private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
		{
			FrameworkElement rr2 = null;
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);

			while (tree.Count > 0)
			{
				FrameworkElement current = tree.Pop();
				if (current.Name == name)
				{
					TextBox tb = current as TextBox;
					if (tb != null)
					{
						if (_bStep_ == 0)
						{
							rr2 = current;
							tb.Background = Brushes.LightGreen;
						}
						else
						{
							tb.Background = Brushes.Transparent;
							_bStep_--;
						}
					}

				}
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; ++i)
				{
					DependencyObject child = VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement)
						tree.Push((FrameworkElement)child);
				}
			}
			return rr2;
		}
		#endregion

		#region BindConv
		private void BindConv()
		{
		}
		/// <summary>
		/// A binding in use cannot be modified, so a copy carrying the new ConverterParameter
		/// replaces it. Only Path, Converter, ElementName, Mode, UpdateSourceTrigger and
		/// FallbackValue are carried over, and a TextBox without a Text binding is left as is.
		/// </summary>
		private void SetBindConvTB(TextBox tb, string convParam)
		{
			if (tb == null) return;
			Binding bind = BindingOperations.GetBinding(tb, TextBox.TextProperty);
			if (bind == null) return;
			var binding = new Binding
			{
				Path = bind.Path,
				Converter = bind.Converter,
				ConverterParameter = convParam,
				ElementName = bind.ElementName,
				Mode = bind.Mode,
				UpdateSourceTrigger = bind.UpdateSourceTrigger,
				FallbackValue = bind.FallbackValue
			};
			BindingOperations.SetBinding(tb, TextBox.TextProperty, binding);
		}


		/// <summary>
		/// For every row whose container exists, refreshes the first three TextBoxes named "tb" in
		/// FindByName order; rows without a generated container are skipped.
		/// </summary>
		private void UpdateListView()
		{
			if (lstw != null)
			{
				for (byte i1 = 0; i1 < lstw.Items.Count; i1++)
				{
					ListViewItem objItem = lstw.ItemContainerGenerator.ContainerFromIndex(i1) as ListViewItem;

					if (objItem != null)
					{
						FrameworkElement rr2 = FindByName("tb", objItem, 2);
						if (rr2 is TextBox)
						{
							proc.UpdateDataFrameworkElement((FrameworkElement)rr2);
						}

						rr2 = FindByName("tb", objItem, 1);
						if (rr2 is TextBox)
						{
							proc.UpdateDataFrameworkElement((FrameworkElement)rr2);
						}
						rr2 = FindByName("tb", objItem, 0);
						if (rr2 is TextBox)
						{
							proc.UpdateDataFrameworkElement((FrameworkElement)rr2);
						}
					}
				}


			}
		}
		#endregion

		/// <summary>
		/// With no active step, Back, Next and Save are disabled and the step text is hidden. Back
		/// is disabled on step 0, and Next only when bStep equals the item count. Ok and Cancel are
		/// enabled only when no step is active and no run is going.
		/// </summary>
		private void SetEnableDisableButton()
		{
			bool btnBackEnabled = true;
			bool btnNextEnabled = true;
			bool btnSaveEnabled = true;
			bool btnOkEnabled = true;
			bool btnCancelEnabled = true;
			if (bStep < 0)
			{
				CurrentComm.Visibility = System.Windows.Visibility.Hidden;
				btnBackEnabled =
				btnNextEnabled =
				btnSaveEnabled = false;
			}
			else
			{
				if (bStep == 0)
					btnBackEnabled = false;
				else if (lstw != null && lstw.Items != null)
				{
					int kk = lstw.Items.Count;
					if (bStep == kk)
						btnNextEnabled = false;
				}
			}

			btnBack.IsEnabled = btnBackEnabled;
			btnNext.IsEnabled = btnNextEnabled;
			btnSave.IsEnabled = btnSaveEnabled;

			// Доступен если процедура проверки не запущена
			if (bStep >= 0 || boStart_Stop)
			{
				btnOkEnabled = false;
				btnCancelEnabled = false;
			}
			btnOk.IsEnabled = btnOkEnabled;
			btnCancel.IsEnabled = btnCancelEnabled;
		}

		/// <summary>
		/// True only when series iSeries exists in the model and is not null.
		/// </summary>
		public bool AssertGraph(int iSeries)
		{
			return oxypGraphAFC_check21.mm != null &&
				oxypGraphAFC_check21.mm.Model != null &&
				oxypGraphAFC_check21.mm.Model.Series != null &&
				oxypGraphAFC_check21.mm.Model.Series.Count > iSeries &&
				(oxypGraphAFC_check21.mm.Model.Series[iSeries] != null);
		}
		/// <summary>
		/// iNumGraph is one-based: series iNumGraph - 1 gets the title and every other series an
		/// empty one, and an empty stTitle becomes "текущий". Returns 0, or -1 when that series is
		/// missing.
		/// </summary>
		public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
		{
			if (AssertGraph(iNumGraph - 1))
			{
				if (stTitle == string.Empty || stTitle == "")
					stTitle = "текущий";
				if (oxypGraphAFC_check21.mm != null &&
					oxypGraphAFC_check21.mm.Model != null &&
					oxypGraphAFC_check21.mm.Model.Series != null)
				{
					for (int ii = 0; ii < oxypGraphAFC_check21.mm.Model.Series.Count; ii++)
					{
						if (AssertGraph(ii))
							((LineSeries)oxypGraphAFC_check21.mm.Model.Series[ii]).Title
							= ((iNumGraph - 1) == ii) ? stTitle : string.Empty;
					}
				}
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Records the current step. It computes P1in = Uizm²/75 and its dBm value, adds the point
		/// (Fout, P1in) to the preset series and lets the voltage axis maximum go automatic. It
		/// then writes Uizm, P1in and Pdbm into slots 1, 2 and 3 of the row's triple and calls
		/// onNext, so every save advances the run. The row is looked up by bStep, but its slots
		/// come from its bNum.
		/// </summary>
		public override void onSave(object sender, RoutedEventArgs e)
		{
			double P1in = double.MinValue;
			double Pdbm = double.MinValue;
			P1in = Uizm * Uizm / 75.0;
			Pdbm = 10 * Math.Log10(1000 * proc.CheckZero(P1in));
			/////////////////////
			if (oxypGraphAFC_check21 != null && oxypGraphAFC_check21.mm != null && oxypGraphAFC_check21.mm.Model != null)
			{
				oxypGraphAFC_check21.AddPointToGraph(
					(int)Constants.SERIES_WITH_NUMBER.__CURRENT_PRESET__0V5_50__,
					Fout,
					P1in);
				// сброс масштабирования
				oxypGraphAFC_check21.mm.Model.Axes[(int)Constants.GRAPH_WITH_Y_AXES_TYPE.__VOLTAGE_].Maximum = double.NaN;
				oxypGraphAFC_check21.mm.Model.RefreshPlot(true);
			}

			if (lstw == null)
				return;
			ANKA_AVPA_PRD_Param_Check_21_R ll = (ANKA_AVPA_PRD_Param_Check_21_R)lstw.DataContext;
			if (ll != null && ll.Count > bStep)
			{
				ListParamProverka_Check_21 p = ll[bStep];
				if (p != null)
				{

					SetStr(p.bNum - 1, Uizm.ToString(), 0);
					SetStr(p.bNum - 1, P1in.ToString(), 1);
					SetStr(p.bNum - 1, Pdbm.ToString(), 2);
				}
			}
			UpdateLV();
			onNext(null, null);
		}


		/// <summary>
		/// Index of the active list row; -1 when no step is active.
		/// </summary>
		public int bStep { get; set; }

		private void rb_Click(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Picks the radio button from Param33: text containing "220" selects rb0, else "110"
		/// selects rb1, else "24" selects rb2. A null Param33 or no match selects rb0.
		/// </summary>
		private void rb_Set()
		{
			bool rb0_ = false,
				rb1_ = false,
				rb2_ = false,
				rb3_ = false;
			int vBand = 0;
			if (Param33 != null)
			{
				if (Param33.IndexOf("220") != -1)
					vBand = 0;
				else if (Param33.IndexOf("110") != -1)
					vBand = 1;
				else if (Param33.IndexOf("24") != -1)
					vBand = 2;
			}
			switch (vBand)
			{
				case 0:
					rb0_ = true;
					break;
				case 1:
					rb1_ = true;
					break;
				case 2:
					rb2_ = true;
					break;
				case 3:
					rb3_ = true;
					break;
				default:
					rb0_ = true;
					break;

			}
			rb0.IsChecked = rb0_;
			rb1.IsChecked = rb1_;
			rb2.IsChecked = rb2_;
			rb3.IsChecked = rb3_;


			rb_Click(null, null);
		}

		private void win_Check_21_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void tc7_Loaded(object sender, RoutedEventArgs e)
		{
			BindConv();
		}

		/// <summary>
		/// Inverts the tick of every row and refreshes the first "cb" check box of each generated
		/// row container.
		/// </summary>
		private void ReverseCheck_Click(object sender, RoutedEventArgs e)
		{
			if (lstw != null)
			{
				for (byte i1 = 0; i1 < lstw.Items.Count; i1++)
				{
					ListViewItem objItem = lstw.ItemContainerGenerator.ContainerFromIndex(i1) as ListViewItem;
					ListParamProverka_Check_21 BBB = lstw.Items[i1] as ListParamProverka_Check_21;
					if (BBB != null)
						BBB.cbC = !BBB.cbC;

					if (objItem != null)
					{
						FrameworkElement rr2 = FindByName("cb", objItem, 0);
						if (rr2 is CheckBox)
						{
							CheckBox tb = (CheckBox)rr2;
							proc.UpdateDataFrameworkElement(tb);
						}
					}
				}
				proc.UpdateBGDataFrameworkElement(lstw);
			}
		}

		private void lstw_Loaded(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Renders the graph to a 735×377 PNG in a folder under the temp directory, reads it back
		/// and stores it as Base64 in both ParamGraph1 and ParamGraph2. Up to 10 fresh GUID names
		/// are tried, and the loop ends after the first one that does not exist yet. If the file is
		/// not created, is empty or cannot be read, ParamGraph1 stays empty.
		/// </summary>
		public void SavePicture()
		{
			try
			{
				this.ParamGraph1 = string.Empty;

				string tempFolderPath = System.Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\";
				proc.CheckCreateDirectory(tempFolderPath);
				for (int k = 0; k < 10; k++)
				{
					string tmp = System.IO.Path.ChangeExtension(tempFolderPath + Guid.NewGuid().ToString(), "png");
					if (File.Exists(tmp) == false)
					{
						oxypGraphAFC_check21.oxypGraph.SaveBitmap(tmp, 735, 377, null);
						if (File.Exists(tmp) == false)
							break;

						FileStream fs;
						byte[] bytes;
						string base64 = string.Empty;
						try
						{
							fs = new FileStream(tmp, FileMode.Open, FileAccess.Read);
							bytes = new byte[fs.Length];
							fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
							fs.Close();
						}
						catch (Exception e1)
						{
							// Error readig the file
							System.Console.WriteLine("{0}", e1.Message);
							return;
						}
						if (bytes.Length == 0)
							break;
						try
						{
							base64 = Convert.ToBase64String(bytes, 0, bytes.Length);
							this.ParamGraph1 = base64;
							this.ParamGraph2 = base64;
						}
						catch (ArgumentNullException)
						{
							System.Console.WriteLine("Binary data array is null.");
							return;
						}

						break;
					}
				}
			}
			catch (Exception e2)
			{
				System.Console.WriteLine("Ошибка записи picture в Data {0}", e2.ToString());
			}
		}
	}
}
