/*
 * Runs one interactive check window that drives generator output 1 and shows the measured output
 * voltage and two discrete inputs, all through mediator messages. onStart toggles a run. On start
 * it records the jumper states from inD1/inD2, resets counters and flags, starts output 1 at Fкч
 * with Uout, turns on discrete-input reporting, prompts the operator, and only then raises
 * boStartCheck. While a run is active and iStep is not 0, ReceiveMsg turns 180/35 readings into
 * Uizm/UizmdB and 190/44 input bytes into the D1/D2 checkboxes. The scroll bars and text boxes set
 * Uout and the step, and DoCheck polls the volatile flags it shares with the UI thread.
 */
#pragma warning disable
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using proc_func_const;

namespace R64_UPKC_PRM
{
	public partial class check_12 : CheckMain, System.Windows.Markup.IComponentConnector
	{
		#region Свойства и константы

		#region Константы

		/// <summary>
		/// Максимальное число шагов
		/// </summary>
		private const byte StepMax = 8;

		#endregion

		#region Выдаем_Измеряем

		// uout измерено в дБ
		private double _UizmdB;

		/// <summary>
		/// Each setter in this region stores the value and then refreshes its bound element through
		/// proc.UpdateDataFrameworkElement, so assigning the property, not the field, is what
		/// updates the screen.
		/// </summary>
		public double UizmdB
		{
			get { return this._UizmdB; }

			set
			{
				this._UizmdB = value;
				proc.UpdateDataFrameworkElement(this.tbUizm_dB);
			}
		}

		// uout измерено в В
		private double _Uizm;

		public double Uizm
		{
			get { return this._Uizm; }

			set
			{
				this._Uizm = value;
				proc.UpdateDataFrameworkElement(this.tbUizm);
			}
		}

		// Выдаем uout
		private double _Uout;

		/// <summary>
		/// на выходе прибора напряжение
		/// uout
		/// </summary>
		public double Uout
		{
			get { return _Uout; }

			set { _Uout = value; proc.UpdateDataFrameworkElement(this.tbUout); }
		}

		//  Выдаем скомандированный шаг uout
		private double _ustepout;

		/// <summary>
		/// на выходе прибора шаг
		/// ustep
		/// </summary>
		public double Ustepout
		{
			get { return _ustepout; }

			set
			{
				_ustepout = value;
				proc.UpdateDataFrameworkElement(this.tbUstepOut);
				// Also raises a change notice under the name scrollUstep, so anything bound to
				// that name re-reads the step.
				this.NotifyPropertyChanged("scrollUstep");
			}
		}

		private double UstepH = 0.01;
		private double UstepL = 0.001;
		private double Umin = Constants.MIN_U_GEN_1;
		private double Umax = Constants.MAX_U_GEN_1;
		private double Ustep = 0.001;

		/// <summary>
		/// While this is false, DoCheck forces a send after 10 s without one. onStart clears it
		/// only after the operator closes the start prompt and sets it again on stop.
		/// </summary>
		private volatile bool StopAutoVGen = true;
		/// <summary>
		/// Holds which of the three state radio buttons was chosen last: 1, 2 or 3.
		/// </summary>
		private int bSost = 1;

		private double _scUstepout;

		public double scUstepout
		{
			get { return _scUstepout; }
			set { _scUstepout = value; }
		}

		private bool _boD1;

		public bool boD1
		{
			get { return this._boD1; }

			set
			{
				_boD1 = value;
				proc.UpdateDataFrameworkElement(inD1);
			}
		}

		private bool _boD2;

		public bool boD2
		{
			get { return this._boD2; }

			set
			{
				_boD2 = value;
				proc.UpdateDataFrameworkElement(inD2);
			}
		}

		//  Выдаем скомандированный шаг fout
		private double _Fout;

		public double Fout
		{
			get { return _Fout; }

			set { _Fout = value; proc.UpdateDataFrameworkElement(this.tbFout); }
		}

		#endregion

		#region Начальные условия

		/// <summary>
		/// Коэффициент гармоник
		/// </summary>
		public string Kоэф
		{
			get { return this._kоэф; }

			set
			{
				this._kоэф = value;
				proc.UpdateDataFrameworkElement(this.tbK);
			}
		}

		private string _kоэф;

		#endregion

		#endregion

		#region Переменные

		/// <summary>
		/// Частота текущая
		/// </summary>
		private double dFtek;

		/// <summary>
		/// Reset to 0, together with bCount, every time the run is toggled in either direction.
		/// </summary>
		protected byte iCount;
		private bool _Start_Stop;

		private volatile bool boStart_Stop;

		// Для скорости измерения команд 
		private volatile uint ui32_GenSend, ui32_MultGet, ui32_MultSendGet;

		// Готовность чтения из модуля измерения напряжения
		private volatile bool boReadyRead_Ampl;

		// Готовность отправки в модуль генерации напряжения
		private volatile bool boReadySend_Gen;

		// Потоки
		private System.Threading.Thread ThreadCheck;
		/// <summary>
		/// boStopCheck ends the DoCheck loop. boStartCheck decides whether the loop works or idles.
		/// </summary>
		private volatile bool boStopCheck, boStartCheck;

		/// <summary>
		/// Выбор части участка проверки в зависимости от перемычек
		/// </summary>
		private int _iStep;

		/// <summary>
		/// ReceiveMsg ignores readings while this is 0. onStart sets it to 0 before configuring the
		/// hardware and to 1 afterwards, so readings that arrive during setup are dropped. The
		/// setter repaints the backgrounds of tb2 and tb3.
		/// </summary>
		public int iStep
		{
			get { return _iStep; }

			set
			{
				_iStep = value;
				// Перерисовываем участок задания Uout
				proc.UpdateBGDataFrameworkElement(this.tb2);

				// перерисовываем вывод Uout
				proc.UpdateBGDataFrameworkElement(this.tb3);
			}
		}

		private double UstepK;
		private double UstepM;

		// Состояние перемычек проверки
		private byte D1_b, D1_e;
		private byte D2_b, D2_e;

		// Состояние измерений
		private volatile byte D1, D2;

		// Готовность перерисовки
		private volatile bool boReady;

		#endregion

		#region Методы

		/// <summary>
		/// Static, so every instance shares it. StartOscilADC1 and the mediator constructor both
		/// set it to 250.
		/// </summary>
		public static int iCountDiv { get; set; }

		private bool boCalcData;

		private double КГ, КНИ;
		private double Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7;
		private byte bCount;

		/// <summary>
		/// Запуск осциллографа (АЦП-1) для входного сигнала
		/// </summary>
		private bool StartOscilADC1()
		{
			// Returns true in every case, since no send result is checked. The configuration
			// messages to target 20 go out before the final 60 and 1 commands.
			bool boRet = true;
			this.SendMsg(20, 903, 1024u);
			iCountDiv = 250;
			this.SendMsg(20, 53, (byte)iCountDiv);

			byte scan_param = 2; //RMS
			this.SendMsg(20, 15, scan_param);

			byte trigger_type = 0; //по фронту, по умолчанию
			this.SendMsg(20, 21, trigger_type);

			this.SendMsg(20, 60);
			this.SendMsg(20, 1);
			return boRet;
		}

		/// <summary>
		/// Запрос данных осциллограммы однократно
		/// </summary>
		private void ShotOscilADC1()
		{
			// The log line is queued on the calling thread's dispatcher, so it runs after this
			// method returns. boReady is cleared before the one-shot request is sent.
			Dispatcher.CurrentDispatcher.BeginInvoke(
				new Action(delegate { this.SendMsg(10001, 0x01, "АЦП 1 запрос на данные осцилл однократно"); }));

			this.boReady = false;

			this.SendMsg(20, 48, 0x1u);
			// однократно				
		}

		/// <summary>
		/// Остановка осциллографа (АЦП-1) для входного сигнала
		/// </summary>
		private void StopOscilADC1()
		{
			// Passes the window itself as the message parameter.
			this.SendMsg(20, 2, this);
		}

		/// <summary>
		/// Прием сообщения
		/// </summary>
		public override void ReceiveMsg(long message, long command = 0L, object oParam1 = null,
			object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null,
			object oParam6 = null)
		{
			#region Текущая обработка
			// The base class handles every message first. A hidden window then ignores the rest.
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			if (!this.IsVisible)
				return;

			// A null parameter maps to TypeCode.Empty, so the type tests below can run without a
			// null check.
			TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

			switch (message)
			{
				case 180:
					// Only handled while a run is active and iStep has moved past 0.
					if (command == 35 && this.IsVisible && boStart_Stop && iStep != 0)
					{
						// Stays double.MinValue when oParam1 is neither UInt64 nor Double, and
						// that value is still shown as Uizm.
						double dU_ = double.MinValue;
						if (oParam1 != null)
						{
							if (typeCode1 == TypeCode.UInt64)
							{
								ulong uU = (ulong)oParam1;
								// Inside case 180 the message is never 121, so the divisor is
								// always DIV_RMS_ADC2. The square root of the quotient gives
								// volts: if uU equals 400 times the divisor, dU_ is 20.
								dU_ = Math.Sqrt(uU / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
							}
							if (typeCode1 == TypeCode.Double)
								dU_ = (double)oParam1;

							// Invoke runs synchronously on the UI thread because the setters touch
							// controls. Uizm must be assigned first, since UizmdB is derived from
							// the new Uizm.
							this.Dispatcher.Invoke(
								new Action(delegate
								{
									this.Uizm = dU_;
									this.UizmdB = proc.ConvertVTodB(this.Uizm, 4, 75, 1, 400);
								}));
						}
					}
					break;
				case 190:
					if (this.IsVisible && boStart_Stop
						&& iStep != 0 && command == 44 && oParam1 != null)
					{
						TypeCode typeCode = Type.GetTypeCode(oParam1.GetType());
						// Stays 0 if the parameter is not a byte, so both D1 and D2 then read as
						// 0.
						byte buf = 0;
						if (typeCode == TypeCode.Byte)
							buf = (byte)oParam1;

						this.D1 = (byte)proc.GetBit(buf, 1);
						this.D2 = (byte)proc.GetBit(buf, 2);

						if (boStart_Stop)
							this.Dispatcher.Invoke(
								new Action(
									delegate
									{
										// boStart_Stop is checked again inside the delegate
										// because the run can be stopped between queuing this work
										// and its execution on the UI thread.
										if (boStart_Stop)
											this.inD1.IsChecked = (this.D1 == 1) ? true : false;
										if (boStart_Stop)
											this.inD2.IsChecked = (this.D2 == 1) ? true : false;
										// The Save button and the label follow D2 in opposite
										// directions: D2 ticked shows the label and disables Save.
										this.btnSave.IsEnabled = !this.inD2.IsChecked.Value;
										this.___Label___КНОПКА_ПУСК.Visibility = (this.inD2.IsChecked.Value) ? Visibility.Visible : Visibility.Hidden;
									}));
					}
					break;
			}

			#endregion
		}

		public override void RequestStopAllThread()
		{
			// Sets the stop flag so DoCheck can leave its loop, waits at most 100 ms, then calls
			// Abort whether or not the thread has finished, and drops the reference.
			this.boStopCheck = true;
			if (this.ThreadCheck != null)
			{
				this.ThreadCheck.Join(100);
				this.ThreadCheck.Abort();
			}
			this.ThreadCheck = null;
		}

		/// <summary>
		/// onStart writes _Start_Stop directly, which skips this refresh, and sets
		/// btnStartStop.IsChecked itself instead.
		/// </summary>
		public bool Start_Stop
		{
			get { return _Start_Stop; }

			set { _Start_Stop = value; proc.UpdateDataFrameworkElement(this.btnStartStop); }
		}
		#endregion

		private void SetBackground()
		{

		}

		public void DoCheck()
		{
			// Polling loop for a worker thread. While boStartCheck is false it sleeps and keeps
			// resetting the timer. While true, a send is forced once more than TimeBoostMax
			// seconds have passed with StopAutoVGen false. Each send runs on the UI thread: it
			// clears the ready flag, passes Ustep to this window's own ReceiveMsg as message
			// 100000/24, counts the send, and restarts the timer. With no other source of
			// readiness, a send happens about every 10 s.
			const double TimeBoostMax = 10;

			DateTime startTime_ = DateTime.Now;
			while (!this.boStopCheck)
			{
				if (this.boStartCheck)
				{
					TimeSpan twait = DateTime.Now - startTime_;
					if ((!StopAutoVGen) && (twait.TotalMilliseconds / 1000) > TimeBoostMax)
					{
						this.boReadySend_Gen = true;
						this.boReadyRead_Ampl = false;
					}
					if (!this.boReadySend_Gen)
					{
						proc.ThreadSleep(40, 50);
						continue;
					}

					this.Dispatcher.Invoke(
						new Action(
							delegate
							{
								boReadySend_Gen = false;
								ReceiveMsg(100000, 24, Ustep);
								this.ui32_GenSend++;
								this.ui32_MultSendGet++;
								boReadyRead_Ampl = true;
								startTime_ = DateTime.Now;
							}));
				}
				else
				{
					proc.ThreadSleep(20, 50);
					startTime_ = DateTime.Now;
				}
			}
		}

		private void onStart(object sender, RoutedEventArgs e)
		{
			// A single handler toggles the run, and the rest of the method branches on the new
			// state.
			boStart_Stop = !(boStart_Stop);

			// While running, OK/Cancel and the initial-condition and jumper panels are locked so
			// the setup captured below cannot change.
			this.btnOk.IsEnabled = this.btnCancel.IsEnabled = (!boStart_Stop);
			this.нач_условия.IsEnabled = this.нач_условия1.IsEnabled = !boStart_Stop;
			this.sp_нач_состояние_D1_D2.IsEnabled = this.sp_перемычки.IsEnabled = !boStart_Stop;
			this._Start_Stop = this.boStart_Stop;
			this.btnStartStop.IsChecked = boStart_Stop;
			this.___Label___КНОПКА_ПУСК.Visibility = Visibility.Hidden;

			iCount = bCount = 0;

			if (this.boStart_Stop)
			{
				SetParamRetom(null);
				this.boReady = false;
				this.D1_b = (byte)((this.inD1.IsChecked == true) ? 1 : 0);
				this.D1_e = (byte)((this.inD1.IsChecked == true) ? 0 : 1);
				this.D2_b = (byte)((this.inD2.IsChecked == true) ? 1 : 0);
				this.D2_e = (byte)((this.inD2.IsChecked == true) ? 0 : 1);
				this.StopAutoVGen = true;
				this.iStep = 0;
				this.boStopCheck = false;
				this.boStartCheck = false;
				this.boReadyRead_Ampl = false;
				this.boReadySend_Gen = false;
				this.ui32_GenSend = 0;
				this.ui32_MultGet = 0;
				this.ui32_MultSendGet = 0;
				// Param4 and Param5 keep the invariant-culture text of double.MinValue. Param2 and
				// Param3 are overwritten with the "not measured" placeholder on the next line.
				this.Param2 = Param3 = Param4 = Param5 = double.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
				this.Uout = Umin;
				this.Param3 = this.Param2 = "не изм.";
				this.Uout = 0;
				// Starts with the coarse step UstepH (0.01).
				this.Ustep = this.UstepH;
				double df = Fкч;
				this.Fout = dFtek = df;
				// Output 1 starts at Fкч with Uout already set to 0.
				this.StartOut1(dFtek, Uout);
				this.Digital_IN_AutoSendDataToComputer(true);
				this.StartIn2((byte)1, (byte)3, (byte)0, (byte)0, 3, true);
				this.SendMsg(80, 901);
				// iStep becomes 1 before the modal prompt, so readings are accepted while it is
				// open. DoCheck only becomes active after the operator closes it.
				this.iStep = 1;
				// стартуем без настойки блока измерения АЦП-1
				MessageBox.Show("нажмите 'Пуск' на передней лицевой панели поста", "Внимание !!!",
					MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
				this.boStartCheck = true;
				this.StopAutoVGen = false;
			}
			else
			{
				// Stops in the reverse order: flags first, then the worker thread, then input
				// reporting and outputs. Readings are reset to the double.MinValue marker.
				boD2 = boD1 = false;
				this.btnSave.IsEnabled = false;
				this.___Label___КНОПКА_ПУСК.Visibility = Visibility.Hidden;
				this.iStep = 0;
				this.boReadyRead_Ampl = false;
				this.boStartCheck = false;
				this.boStopCheck = true;
				RequestStopAllThread();
				this.Digital_IN_AutoSendDataToComputer(false);
				this.StopIn2();
				this.StopOut1();
				this.Uizm = double.MinValue;
				this.UizmdB = double.MinValue;
				this.Uout = 0;
				this.StopAutoVGen = true;
			}
		}

		/// <summary>
		/// During InitializeComponent the checkboxes may not exist yet, so the backing property is
		/// set instead. States 1 and 2 tick both inputs.
		/// </summary>
		private void rb_сост1_Checked(object sender, RoutedEventArgs e)
		{
			this.bSost = 1;
			if (inD1 != null)
				inD1.IsChecked = true;
			else
				boD1 = true;
			if (inD2 != null)
				inD2.IsChecked = true;
			else
				boD2 = true;
		}

		private void rb_сост2_Checked(object sender, RoutedEventArgs e)
		{
			this.bSost = 2;
			if (inD1 != null)
				inD1.IsChecked = true;
			else
				boD1 = true;
			if (inD2 != null)
				inD2.IsChecked = true;
			else
				boD2 = true;
		}

		/// <summary>
		/// State 3 clears D1 and ticks D2.
		/// </summary>
		private void rb_сост3_Checked(object sender, RoutedEventArgs e)
		{
			this.bSost = 3;
			if (inD1 != null)
				inD1.IsChecked = false;
			else
				boD1 = false;
			if (inD2 != null)
				inD2.IsChecked = true;
			else
				boD2 = true;
		}

		private void scrollU_KeyUp(object sender, KeyEventArgs e)
		{
		}

		private void scrollU_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void scrollU_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
		}

		private void scrollU_Scroll(object sender, ScrollEventArgs e)
		{
		}

		private void scrollU_TargetUpdated(object sender, DataTransferEventArgs e)
		{
		}

		/// <summary>
		/// Logs and sends the bound Uout rather than e.NewValue. The output only changes while a
		/// run is active.
		/// </summary>
		private void scrollU_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(
				new Action(delegate { this.SendMsg(10001, 0x01, string.Format("Выдаем Uout={0}", this.Uout)); }));

			if (this.boStart_Stop)
				Out_U_F1_Out1(this.Fout, this.Uout);
		}

		private void scrollUstep_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// SmallChange is the larger of Ustepout and the minimum step. LargeChange is ten times
			// that, capped at MAX_U_GEN_1: a step of 0.05 gives 0.05 and 0.5 when 0.5 is under the
			// cap.
			this.scrollU.SmallChange = (this.Ustepout > Constants.MIN_U_STEP_GEN_1)
				? this.Ustepout
				: Constants.MIN_U_STEP_GEN_1;
			this.scrollU.LargeChange = (((this.scrollU.SmallChange) * 10) < Constants.MAX_U_GEN_1)
				? ((this.scrollU.SmallChange) * 10)
				: Constants.MAX_U_GEN_1;
		}

		/// <summary>
		/// Sets up both scroll bars. Ustepout starts at ten times the minimum step and is assigned
		/// before scrollUstep.Value, so the bar picks it up. The direct ValueChanged call syncs
		/// scrollU's change sizes.
		/// </summary>
		private void scrollUstep_Loaded(object sender, RoutedEventArgs e)
		{
			this.scrollU.Maximum = Constants.MAX_U_GEN_1;
			this.scrollU.Minimum = Constants.MIN_U_GEN_1;
			this.scrollU.SmallChange = Constants.MIN_U_STEP_GEN_1;
			this.scrollU.LargeChange = this.scrollU.SmallChange * 10;
			this.Ustepout = this.scrollU.LargeChange;
			scrollUstep_ValueChanged(null, null);
			this.scrollUstep.Maximum = Constants.MAX_U_GEN_1;
			this.scrollUstep.Minimum = Constants.MIN_U_STEP_GEN_1;
			this.scrollUstep.SmallChange = Constants.MIN_U_STEP_GEN_1;
			this.scrollUstep.LargeChange = this.scrollUstep.SmallChange * 10;
			this.scrollUstep.Value = this.Ustepout;
			this.scrollU.Value = this.Uout;
			this.Fout = dFtek = Fкч;
			boD1 = boD2 = false;
		}

		private void tbUstepOut_Loaded(object sender, RoutedEventArgs e)
		{
			this.scrollUstep.Value = Ustepout;
		}

		private void tbUout_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void scrollU_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void tbUout_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void tbUstepOut_TextChanged(object sender, TextChangedEventArgs e)
		{
			// TextChanged can fire before scrollUstep is created, hence the null test.
			if (this.scrollUstep != null)
				this.scrollUstep.Value = Ustepout;
		}

		/// <summary>
		/// Parses the typed text back through the binding's own converter, clamps it to
		/// 0..MAX_U_GEN_1, moves the scroll bar, then rewrites the text in the converter's format.
		/// It returns quietly if there is no binding, no converter, or the text does not convert to
		/// a double. A value above the maximum shows up as the maximum.
		/// </summary>
		private void tbUout_LostFocus(object sender, RoutedEventArgs e)
		{
			if (e == null || e.Source == null)
				return;

			TextBox tbox = (TextBox)e.Source;
			string text = ((TextBox)e.Source).Text;
			Binding binding = BindingOperations.GetBinding(tbox, TextBox.TextProperty);
			if (binding == null)
				return;
			var converter = binding.Converter;
			if (converter == null)
				return;

			var resultback = converter.ConvertBack(text, null, binding.ConverterParameter, binding.ConverterCulture) as double?;
			if (this.scrollU == null || !resultback.HasValue)
				return;

			double d = CheckMinMaxU(resultback.Value);
			this.scrollU.Value = d;
			string display = converter.Convert(d, null, binding.ConverterParameter, binding.ConverterCulture) as string;
			if (display == null)
				return;
			tbox.Text = display;
			e.Source = tbox;
		}

		private void tbUstepOut_LostFocus(object sender, RoutedEventArgs e)
		{
			if (e == null || e.Source == null)
				return;

			TextBox tbox = (TextBox)e.Source;
			string text = tbox.Text;
			Binding binding = BindingOperations.GetBinding(tbox, TextBox.TextProperty);
			if (binding == null)
				return;
			var converter = binding.Converter;
			if (converter == null)
				return;

			var resultback = converter.ConvertBack(text, null, binding.ConverterParameter, binding.ConverterCulture) as double?;
			if (this.scrollUstep == null || !resultback.HasValue)
				return;

			// The same as for Uout, except the lower bound is the minimum generator step instead
			// of 0.
			double d = CheckMinMaxU(resultback.Value, Constants.MIN_U_STEP_GEN_1);
			this.scrollUstep.Value = d;
			string display = converter.Convert(d, null, binding.ConverterParameter, binding.ConverterCulture) as string;
			if (display == null)
				return;
			tbox.Text = display;
			e.Source = tbox;
		}

		/// <summary>
		/// Clamps the value to min..MAX_U_GEN_1. The maximum is checked first, so the minimum wins
		/// if it is the larger. For example, -1 with min 0 gives 0.
		/// </summary>
		private double CheckMinMaxU(double aa, double min = 0)
		{
			if (aa > Constants.MAX_U_GEN_1)
				aa = Constants.MAX_U_GEN_1;
			if (aa < min)
				aa = min;
			return aa;
		}

		private void tbUout_TargetUpdated(object sender, DataTransferEventArgs e)
		{
		}

		private void tbUout_SourceUpdated(object sender, DataTransferEventArgs e)
		{
		}

		private void tbUout_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		public check_12()
		{
			// The parameter array is sized before InitializeComponent. sbRetomHFConnect can only
			// take spButton after InitializeComponent has created it.
			this._Param = new string[300];
			this.boD1 = this.boD2 = false;
			InitializeComponent();
			this.sbRetomHFConnect = this.spButton;
			this.boD1 = this.boD2 = false;
			this.UizmdB = this.Uizm = double.MinValue;
			this.Fout = dFtek = Fкч;
			this.Uout = 0.0f;
			this.Ustepout = Constants.MIN_U_STEP_GEN_1;
		}

		/// <summary>
		/// Chains to the default constructor, then attaches the mediator and repeats the initial
		/// values, including the shared iCountDiv of 250.
		/// </summary>
		public check_12(GroupMediator Mediator) : this()
		{
			this.SetMediator(Mediator);
			this.Start_Stop = this.boStart_Stop = false;
			check_12.iCountDiv = 250;
			this.boD1 = this.boD2 = false;
			this.UizmdB = this.Uizm = double.MinValue;
			this.Fout = dFtek = Fкч;
			this.Uout = 0.0f;
			this.Ustepout = Constants.MIN_U_STEP_GEN_1;
		}

		/// <summary>
		/// Stores the current readings as text in Param2 and Param3 using current-culture
		/// formatting.
		/// </summary>
		public override void onSave(object sender, RoutedEventArgs e)
		{
			// на выходе прибора напряжение в вольтах
			this.Param2 = this.Uizm.ToString();

			// на выходе прибора напряжение в дБ
			this.Param3 = this.UizmdB.ToString();
		}
	}
}
