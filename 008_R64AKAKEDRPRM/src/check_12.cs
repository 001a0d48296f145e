/*
 * Runs a stepwise distortion and threshold check as a WPF control. onStart starts generator output
 * 1, digital-input reporting, input 2 and ADC1 oscillograph capture, then ReceiveMsg drives an
 * iStep state machine from incoming device messages. In steps 1 and 2 each captured waveform is
 * analysed with Goertzel filters at 3060 Hz and its next six multiples, and Uout is stepped until
 * the fundamental and third harmonic exceed thresholds repeatedly, first coarsely and then finely.
 * Steps 3 and 4 reset Uout to 2.5 and lower it until input D1 reads 1, and Param2 and Param3 take
 * the MSG_ADC2 voltage readings that follow steps 2 and 4. The DoCheck background thread issues a
 * voltage step after 10 s without one, sharing state with the dispatcher-invoked handlers through
 * volatile flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Globalization;

using System.Threading;
using System.Windows.Threading;
using proc = proc_func_const.proc;

namespace R64_AKA_KEDR_PRM
{
  /// <summary>
  /// Логика взаимодействия для check_12.xaml
  /// </summary>
  public partial class check_12 : CheckMain
	{
	  /// <summary>
	  /// Отладочный параметр
	  /// </summary>
	  const byte StepMax = 8;

	  // Адресаты сообщений
	  const long DEV_ADC1 = 20;
	  const long DEV_RF_CALDRV = 80;
	  const long DEV_TO_LOG = 10001;
	  // Источники входящих сообщений
	  const long MSG_ADC1_INFO = 111;
	  const long MSG_ADC1 = 121;
	  const long MSG_ADC2 = 180;
	  const long MSG_RF_CLDRV_DIGITAL = 190;
	  const long MSG_CALDRV = 100000;
	  // Команды
	  const long CMD_START = 1;
	  const long CMD_INFO_MSG = 1;
	  const long CMD_STOP = 2;
	  const long CMD_SS_OSSCIL = 15;
	  const long CMD_LEVEL_OSSCIL = 21;
	  const long CMD_SET_U_OUT_OUTP = 24;
	  const long CMD_INFO_OSSCIL = 35;
	  const long CMD_READ_BITS = 44;
	  const long CMD_U_OUT_OUTP = 45;
	  const long CMD_READDATA_OSSCIL = 48;
	  const long CMD_RESP_GET_OSSCIL = 49;
	  const long CMD_GET_OSSCIL = 50;
	  const long CMD_DIV_OSSCIL = 53;
	  const long CMD_START_ADC = 60;
	  const long CMD_READINFO_FINITA = 77;
	  const long CMD_SET_STEP = 80;
	  const long CMD_DELETE_OSSCIL = 903;
	  const long CMD_OSSCIL_DATA = 905;

		/// <summary>
		/// Setting any of these measurement properties also refreshes its bound text block;
		/// double.MinValue serves as the not-measured marker.
		/// </summary>
		public double Uizm
		{ set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); }
		  get { return _Uizm; } }
		double _Uizm;
		public double Uout
		{ set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); }
		  get { return _Uout; } }
		public double Fout
		{ set { _Fout = value; proc.UpdateDataFrameworkElement(tbFout); }
		  get { return _Fout; } }
		/// <summary>
		/// Frequency passed to the generator on every voltage change; taken from Fкч at start.
		/// </summary>
		double dFtek;
		double _Uout ;
		double _Fout ;
		//Params
		/// <summary>
		/// признак данные получены d
		/// </summary>
		volatile byte D1 ;
		/// <summary>
		/// признак данные получены d
		/// </summary>
		volatile byte D2 ;
		bool boCalcData;
		/// <summary>
		/// Harmonic ratio and derived coefficient, recomputed from Garm1..Garm7 for every
		/// oscillogram.
		/// </summary>
		double КГ;
		double КНИ;
		double Garm1;
		double Garm2;
		double Garm3;
		double Garm4;
		double Garm5;
		double Garm6;
		double Garm7;
	  /// <summary>
	  /// Counts consecutive captures over the harmonic thresholds; once it reaches 4, the next
	  /// capture ends the current step.
	  /// </summary>
	  Byte bCount;

		double UstepK;
		double UstepM;
		/// <summary>
		/// Initial (_b) and inverted (_e) D1/D2 values, latched from the checkboxes when the check
		/// starts.
		/// </summary>
		byte D1_b;
		byte D1_e;
		byte D2_b;
		byte D2_e;
		/// <summary>
		/// Cleared before each oscillogram request and at start, set when a new voltage is applied.
		/// </summary>
		private volatile bool boReady;

	  public check_12()
		{
		  // The displayed measurements start at double.MinValue so they read as not measured.
		  _Param = new string[300];
		  boD1 = boD2 = false;
		  InitializeComponent();
		  sbRetomHFConnect = spButton;
		  Uout = Fout = Uizm = double.MinValue;

		}
		/// <summary>
		/// The check starts stopped and the oscillograph divider is preset to 250.
		/// </summary>
		public check_12(proc_func_const.GroupMediator Mediator)
			: this()
		{
		  SetMediator(Mediator);
		  Start_Stop = boStart_Stop = false;
		  iCountDiv = 250;
		}

	  /// <summary>
	  /// Shared divider; the analysis uses 50 MHz divided by this value as its sample rate.
	  /// </summary>
	  public static int iCountDiv { get; set; }

	  /// <summary>
	  /// Configures ADC1 in order: discard stored data, divider 250, sync source 2, level 0, then
	  /// enable and start. Always returns true.
	  /// </summary>
	  bool StartOscilADC1()
		{
		  bool boReturn = true;
		  SendMsg(DEV_ADC1, CMD_DELETE_OSSCIL, (uint)1024); //удалить накопленные может быть код
		  iCountDiv = 250;
		  SendMsg(DEV_ADC1, CMD_DIV_OSSCIL, (byte)iCountDiv); //делитель
		  byte bWord = 2; //источник синхронизации
		  SendMsg(DEV_ADC1, CMD_SS_OSSCIL, bWord);
		  byte bLevel = 0; //уровень синхронизации
		  SendMsg(DEV_ADC1, CMD_LEVEL_OSSCIL, bLevel);
		  SendMsg(DEV_ADC1, CMD_START_ADC, null); //разрешение
		  SendMsg(DEV_ADC1, CMD_START, null); // Старт ПЛИС
		  return boReturn;
		}

		/// <summary>
		/// Requests a single oscillogram readout; boReady stays false until the next voltage is
		/// applied.
		/// </summary>
		void ShotOscilADC1()
		{
		  Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
		  { SendMsg(DEV_TO_LOG, CMD_INFO_MSG, "АЦП 1 запрос на данные осцилл однократно"); }));
		  boReady = false;
		  SendMsg(DEV_ADC1, CMD_READDATA_OSSCIL,
			(UInt32)1);
		}

		void StopOscilADC1()
		{
		  SendMsg(DEV_ADC1, CMD_STOP, this);
		}

	  /// <summary>
	  /// The base handler always sees the message; everything else is skipped while the control is
	  /// hidden.
	  /// </summary>
	  public override void ReceiveMsg(Int64 message,
		 Int64 command = 0, Object oParam1 = null, Object oParam2 = null,
		 Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
		{
		  base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
		  if (!IsVisible) return;
		  TypeCode typeCodeParam1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
		  switch (message)
		  {
			case MSG_ADC1_INFO:
			  switch (command)
			  {
				case CMD_READINFO_FINITA:
				  switch (iStep)
				  {
					// Steps 1 and 2 pause, log Uout and request one oscillogram, which arrives as
					// MSG_ADC1 with CMD_OSSCIL_DATA.
					case 1:
					case 2:
					  Dispatcher.Invoke(new Action(() =>
					  {
						proc.ThreadSleep(200, 50);
					  }));
					  Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					  { SendMsg(DEV_TO_LOG, CMD_INFO_MSG, string.Format("запрос на накопление данных оссцил {0}", Uout)); }));
					  Dispatcher.Invoke(new Action(() =>
					  {
						ShotOscilADC1();
					  }));
					  break;
					// Step 3 clears boStartCheck so DoCheck cannot step during the modal prompt,
					// then enters step 4 and reapplies Uout with a zero step.
					case 3:
					  Dispatcher.Invoke(new Action(() =>
					  {
						boStartCheck = false;
						MessageBox.Show(@"нажмите 'Пуск' на передней панели поста",
						  "Внимание !!!", MessageBoxButton.OK,
						  MessageBoxImage.Asterisk, MessageBoxResult.OK);
						iStep = 4;
						boStartCheck = true;
						ReceiveMsg(MSG_CALDRV,
						  CMD_SET_U_OUT_OUTP,
						  0d);
					  }));
					  break;
					// Step 4 changes Uout by Ustep, negative here, on each notice until D1 reads
					// 1, then stops stepping and sends CMD_U_OUT_OUTP to DEV_RF_CALDRV.
					case 4:
					  Dispatcher.Invoke(new Action(() =>
					  {
						proc.ThreadSleep(200, 50);
					  }));
					  if (D1 == 1)
					  {
						Dispatcher.Invoke(new Action(() =>
						{
						  boStartCheck = false;
						  SendMsg(DEV_RF_CALDRV,
							CMD_U_OUT_OUTP);
						}));
					  }
					  else
					  {
						Dispatcher.Invoke(new Action(() =>
						{
						  ReceiveMsg(MSG_CALDRV,
						  CMD_SET_U_OUT_OUTP,
						  Ustep);
						}));
					  }
					  break;
				  }
				  break;
			  }
			  break;
			case MSG_ADC1:
			  switch (command)
			  {
				// ADC1 announces data and is answered with CMD_RESP_GET_OSSCIL.
				case CMD_GET_OSSCIL:
				  if (!IsVisible) return;
				  Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
				  {
					SendMsg(DEV_TO_LOG, CMD_INFO_MSG, "КЕДР ПРМ запрос данных с оссцил");
				  }));
				  Dispatcher.Invoke(new Action(() =>
				  { SendMsg(DEV_ADC1, CMD_RESP_GET_OSSCIL); }));
				  break;
				// Data is analysed only while a check runs; a non-Object payload is ignored, and
				// an object other than Double[] makes the cast throw.
				case CMD_OSSCIL_DATA:
				  if (!IsVisible) return;
				  if (boStartCheck == false)
					return;
				  if (oParam1 == null) return;
				  Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
				  {
					SendMsg(DEV_TO_LOG, CMD_INFO_MSG, "КЕДР ПРМ данные с оссцил получены");
				  }));
				  if (Type.GetTypeCode(oParam1.GetType()) != TypeCode.Object)
					return;
				  Double[] Arr = (Double[])oParam1;
				  Dispatcher.Invoke(new Action(() =>
				  {
					// i stops at the first sample with magnitude above 5000, or Arr.Length if
					// none, and goes to every goertzel call with the array.
					int i = 0;
					for (i = 0; i < Arr.Length; i++)
					  if (Math.Abs(Arr[i]) > 5000)
						break;
					// With the divider of 250, Fd = 50 000 000 / 250 = 200 000 Hz, so the seventh
					// harmonic at 21 420 Hz stays below the 100 kHz Nyquist limit.
					Double Fd = 50000000.0 / iCountDiv;
					Garm1 = common_proc.signal.goertzel(Fd, 3060, Arr, i);
					Garm2 = common_proc.signal.goertzel(Fd, 6120, Arr, i);
					Garm3 = common_proc.signal.goertzel(Fd, (3060 * 3), Arr, i);
					Garm4 = common_proc.signal.goertzel(Fd, (3060 * 4), Arr, i);
					Garm5 = common_proc.signal.goertzel(Fd, (3060 * 5), Arr, i);
					Garm6 = common_proc.signal.goertzel(Fd, (3060 * 6), Arr, i);
					Garm7 = common_proc.signal.goertzel(Fd, (3060 * 7), Arr, i);
					// Root-sum-square of harmonics 2 to 7 over the fundamental; Garm1 = 2 and
					// Garm3 = 0.2 alone give КГ = 0.1 and КНИ = 0.1 / sqrt(1.01) ≈ 0.0995.
					КГ = Math.Sqrt(Garm2 * Garm2 + Garm3 * Garm3 + Garm4 * Garm4 +
					 Garm5 * Garm5 + Garm6 * Garm6 + Garm7 * Garm7) / (Garm1);
					КНИ = КГ / (Math.Sqrt(1 + КГ * КГ));
				  Kоэф = string.Format("КГ {0:P2}  КНИ {1:P2}", КГ, КНИ);
				  string Title = string.Format("Uout {9}\nКГ {7}\nКНИ {8}\n1 гармоника {0}\n2 гармоника {1}\n3 гармоника {2}\n4 гармоника {3}\n5 гармоника {4}\n6 гармоника {5}\n7 гармоника {6}\n",
					Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7, КГ, КНИ, Uout);
					Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					{ SendMsg(DEV_TO_LOG, CMD_INFO_MSG, Title); }));
					iCount = 0;
					// The capture after four over-threshold hits ends the step whatever it shows.
					// Step 1 backs off one coarse step and applies one fine step, so Uout 1.000
					// becomes 0.975, then 0.9775, and step 2 begins. Step 2 instead stops stepping
					// and sends CMD_U_OUT_OUTP.
					if (bCount > 3)
					{
					  bCount = 0;
					  if (iStep == 1)
					  {
						iStep++;
						Uout = Uout - Ustep;
						Ustep = UstepL;
						ReceiveMsg(MSG_CALDRV,
						  CMD_SET_U_OUT_OUTP,
						  Ustep);
					  }
					  else
					  {
						boStartCheck = false;
						SendMsg(DEV_RF_CALDRV,
						  CMD_U_OUT_OUTP);
					  }
					  return;
					}
					// A fundamental above 1.3 with a third harmonic above 0.03 counts as a hit and
					// triggers another capture at the same voltage. Otherwise the count resets and
					// Uout rises by the positive Ustep.
					if (Garm1 > 1.3 && Garm3 > 0.03)
					{
					  Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					  { SendMsg(DEV_TO_LOG, CMD_INFO_MSG,
					$"Ограничение {bCount} из 3"); }));
					  bCount++;
					  ReceiveMsg(MSG_ADC1_INFO,
						CMD_READINFO_FINITA, null);
					  return;
					}
					bCount = 0;
					ReceiveMsg(MSG_CALDRV,
					  CMD_SET_U_OUT_OUTP,
					  Ustep);
				  }));
				  break;
			  }
			  break;
			case MSG_ADC2:
			  switch (command)
			  {
				case CMD_INFO_OSSCIL:
				  {
					// Readings count only while running and past step 0. A UInt64 is divided by
					// the RMS constant and square-rooted; a Double is used directly. Here message
					// is MSG_ADC2, so the ADC2 divisor is selected.
					if (!IsVisible || !boStart_Stop || iStep == 0) break;
					double dU = double.MinValue;
					if (oParam1 == null) break;
					if (typeCodeParam1 == TypeCode.UInt64)
					{
					  UInt64 ui64 = (UInt64)oParam1;
					  dU = Math.Sqrt(ui64 / ((message == MSG_ADC1 ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2)));
					}
					if (typeCodeParam1 == TypeCode.Double)
					  dU = (double)oParam1;
					Dispatcher.Invoke(new Action(() =>
					{
					  Uizm = dU;
					  // With iCount starting at 0, readings one to four only re-request the
					  // voltage and the fifth is recorded.
					  if (iCount <= 3)
					  {
						iCount++;
						SendMsg(DEV_RF_CALDRV, CMD_U_OUT_OUTP);
						return;
					  }
					  iCount = 0;
					  // Step 2 stores Param2 and moves to step 3, and step 3 readings are ignored.
					  // Any other step, step 4 after storing Param3, ends the check.
					  switch (iStep)
					  {
						case 2:
						  Param2 = Uizm.ToString();
						  iStep = 3;
						  ReceiveMsg(MSG_CALDRV, CMD_SET_STEP, iStep);
						  return;
						case 3:
						  return;
						case 4:
						  Param3 = Uizm.ToString();
						  break;
					  }
					  boStopCheck = true;
					  if (boStart_Stop)
						onStart(null, null);
					}));
					break;
				  }
			  }
			  break;
			case MSG_CALDRV:
			  switch (command)
			  {
				// A Double payload is added to Uout and clears both counters; other payloads add
				// 0. Leaving [Umin, Umax] or reaching StepMax ends the check, else output 1 gets
				// the new voltage.
				case CMD_SET_U_OUT_OUTP:
				  Dispatcher.Invoke(new Action(() =>
				  {
					double dT15U_1 = 0;
					if (typeCodeParam1 == TypeCode.Double)
					{
					  dT15U_1 = (double)oParam1;
					  bCount = iCount = 0;
					}
					Uout = Uout + dT15U_1;
					if (Uout > Umax || Uout < Umin || iStep >= StepMax)
					{
					  boStopCheck = true;
					  if (boStart_Stop)
						onStart(null, null);
					  return;
					}
					boReady = true;
					// Cleared here, so DoCheck sends again only after its own 10 s timeout.
					boReadySend_Gen = false;
					Out_U_F1_Out1(dFtek, Uout);
				  }));
				  break;
				// Entering step 3 sets a negative coarse step and Uout = 2.5 + 0.025, so the step
				// sent next applies 2.5.
				case CMD_SET_STEP:
				  {
					int iNewStep = 0;
					if (typeCodeParam1 == TypeCode.Int32)
					  iNewStep = (int)oParam1;
					if (iNewStep == 3)
					{
					  Uizm = double.MinValue;
					  Kоэф = " ";
					  Ustep = -UstepH;
					  Uout = 2.5 + UstepH;
					  ReceiveMsg(MSG_CALDRV, CMD_SET_U_OUT_OUTP, Ustep);
					  boStartCheck = true;
					}
					break;
				  }
			  }
			  break;
			case MSG_RF_CLDRV_DIGITAL:
			  switch (command)
			  {
				// D1 and D2 come from bits 1 and 2 of a Byte payload as numbered by proc.GetBit;
				// any other payload reads both as 0. The checkboxes mirror them only while
				// running.
				case CMD_READ_BITS:
				  if (oParam1 != null)
				  {
					TypeCode typeCodeBits = Type.GetTypeCode(oParam1.GetType());
					byte Byte0 = 0;
					if (typeCodeBits == TypeCode.Byte)
					  Byte0 = (byte)oParam1;
					D1 = (byte)proc.GetBit(Byte0, 1);
					D2 = (byte)proc.GetBit(Byte0, 2);
					if (boStart_Stop)
					  Dispatcher.Invoke(new Action(() =>
					  {
						if (boStart_Stop)
						  inD1.IsChecked = (Boolean)(D1 == 1 ? true : false);
						if (boStart_Stop)
						  inD2.IsChecked = (Boolean)(D2 == 1 ? true : false);
					  }));
				  }
				  break;
			  }
			  break;
		  }
		}

	  public string Kоэф
	  {
		get { return _kоэф; }
		set { _kоэф = value; proc.UpdateDataFrameworkElement(tbK); }
	  }
		string _kоэф;
		/// <summary>
		/// Signals DoCheck to exit, waits up to 100 ms, then aborts it and drops the reference.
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
		/// <summary>
		/// Counts voltage readings since the last voltage change or capture.
		/// </summary>
		protected byte iCount;
		public Boolean Start_Stop
		{
		  set
			{
			_Start_Stop = value;
			proc.UpdateDataFrameworkElement(btnStartStop);
		  }
		  get{	return _Start_Stop;	}
		 }
	  Boolean _Start_Stop;

		private volatile bool boStart_Stop;
		private volatile UInt32 ui32_GenSend;
		private volatile UInt32 ui32_MultGet;
		private volatile UInt32 ui32_MultSendGet;
		private volatile bool boReadyRead_Ampl;
		private volatile bool boReadySend_Gen;

		private Thread ThreadCheck; //Поток - список операций измерения
		private volatile bool boStopCheck;
		private volatile bool boStartCheck;

		int _iStep;
		/// <summary>
		/// Step 0 is idle, 1 coarse, 2 fine, 3 the prompt, and 4 the D1 search; setting it
		/// refreshes tb2 and tb3.
		/// </summary>
		public int iStep
		{
		  set
			{
			  _iStep = value;
			  proc.UpdateBGDataFrameworkElement(tb2);
			  proc.UpdateBGDataFrameworkElement(tb3);
			}
		  get
			{
				return _iStep;
			}
		 }

		/// <summary>
		/// Coarse and fine increments; Ustep holds the active one, negated from step 3 on.
		/// </summary>
		private double UstepH = 0.025;
		private double UstepL = 0.0025;

		private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
		private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
		double Ustep = 0.001;

		private volatile bool StopAutoVGen = true;
		private void SetBackground()
		{
		}
		/// <summary>
		/// Applies Ustep through ReceiveMsg when 10 s pass without a step. While boStartCheck is
		/// false the timer keeps restarting, so prompts and setup do not count.
		/// </summary>
		public void DoCheck()
		{
		  double dWaitTime = 10; //Сек 
		  DateTime startTime_ = DateTime.Now;
		  while (!boStopCheck)
		  {
			if (!boStartCheck)
			{
				proc.ThreadSleep(20, 50);
				startTime_ = DateTime.Now;
				continue;
			  }

			TimeSpan ts= DateTime.Now - startTime_;
			// StopAutoVGen stays true until startup completes, so the timeout cannot fire during
			// setup.
			if (!StopAutoVGen && (((Double)(ts.TotalMilliseconds)) / 1000.0) > dWaitTime)
			{
			  boReadySend_Gen = true;
			  boReadyRead_Ampl = false;
			}
			if (!boReadySend_Gen)
			{
				proc.ThreadSleep(40,50);
				continue;
			  }
			// Runs through the dispatcher like the handlers' state changes, and restarts the
			// timeout.
			Dispatcher.Invoke(new Action(() =>
			{
			  boReadySend_Gen = false;
			  ReceiveMsg(MSG_CALDRV,
				CMD_SET_U_OUT_OUTP, Ustep);
			  ui32_GenSend++;
			  ui32_MultSendGet++;
			  boReadyRead_Ampl = true;
			  startTime_ = DateTime.Now;
			}));

		  }
		}

		/// <summary>
		/// Each call flips boStart_Stop; the handlers call it only when boStart_Stop is true, so
		/// their calls always stop the check.
		/// </summary>
		private void onStart(object sender, RoutedEventArgs e)
		{
		  bool boOnSet;
		  boStart_Stop = !boStart_Stop;
		  btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
		  {
			boOnSet = нач_условия1.IsEnabled =
			нач_условия.IsEnabled = !boStart_Stop;
			sp_перемычки.IsEnabled =
			sp_нач_состояние_D1_D2.IsEnabled = boOnSet;
			_Start_Stop = boStart_Stop;
			btnStartStop.IsChecked = boStart_Stop;
			iCount = 0;
			bCount = 0;
			if (boStart_Stop)
			{
			  SetParamRetom();
			  boReady = false;
			  D1_b = (Byte)(inD1.IsChecked == true ? 1 : 0);
			  D1_e = (Byte)(inD1.IsChecked == true ? 0 : 1);
			  D2_b = (Byte)(inD2.IsChecked == true ? 1 : 0);
			  D2_e = (Byte)(inD2.IsChecked == true ? 0 : 1);

			  StopAutoVGen = true;
			  iStep = 0;
			  boStopCheck = false;
			  // DoCheck starts before the hardware, and the UI thread spins for up to 5 s until it
			  // is alive; on timeout a warning is shown.
			  ThreadCheck = new Thread(new ThreadStart(DoCheck));
			  ThreadCheck.Start();
			  double dWaitTime = 5; //Сек 
			  DateTime startTime_ = DateTime.Now;
			  while (!ThreadCheck.IsAlive)
			  {
				TimeSpan delta = DateTime.Now - startTime_;
				if (((Double)(delta.TotalMilliseconds)) / 1000.0 > dWaitTime)
				{
					MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется",
					  "Внимание !!!", MessageBoxButton.OK,
					  MessageBoxImage.Hand);
				  break;
				}
				Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
			  }
			  if (ThreadCheck.IsAlive)
			  {
				boStartCheck = false;
				boReadyRead_Ampl = false;
				boReadySend_Gen = false;
				ui32_GenSend = 0;
				ui32_MultGet = 0;
				ui32_MultSendGet = 0;
				Param2 =
				Param3 =
				Param4 =
				Param5 = (Double.MinValue).ToString(CultureInfo.InvariantCulture);
				// Uout is overwritten with 0 before output 1 starts at frequency Fкч.
				Uout = Umin;
				Param2 = Param3 = "не изм.";
				Uout = 0;
				Ustep = UstepH;
				Fout = dFtek = Fкч;
				StartOut1(dFtek, Uout, 2);

				
				Digital_IN_AutoSendDataToComputer(true);
				StartIn2(1, 3, 0, 0, 3);

				StartOscilADC1();

				iStep = 1;
				boStartCheck = true;
				StopAutoVGen = false;
			  }
			  else //ошибка запуска потока исключаем запуск процедуры и необходимость stop
			  {
					boStartCheck = false;
					boStopCheck = true;
				  Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					{ SendMsg(DEV_TO_LOG, CMD_INFO_MSG, "проверка не запустилась"); }));
				 onStart(null, null);
			   }
			}
			else
			{
			  // Restores the D1/D2 checkboxes from the chosen initial state; an unknown bSost
			  // falls back to state 1.
			  switch (bSost)
			  {
				case 1:
				rb_сост1_Checked(null, null);
				break;
				case 2:
				rb_сост2_Checked(null, null);
				break;
				case 3:
				rb_сост3_Checked(null, null);
				break;
				default:
				rb_сост1_Checked(null, null);
				break;
			  }
			  iStep = 0;
			  boReadyRead_Ampl = false;
			  boStartCheck = false;
			  boStopCheck = true;
			  RequestStopAllThread();
			  Digital_IN_AutoSendDataToComputer(false); //Выдача состояния дискретных входов
			  StopIn2();
			  StopOut1(); //Откл. выдачи п.п.U_Fn
			  StopOscilADC1();
			  // Uout still holds the out-of-range value that ended the check, so the reason is
			  // reported before the display is reset.
			  if (Uout > Umax || Uout < Umin)
			  {
				string Title = "Проверка прошла не удачно >>> ";
				string TitleSecond = string.Empty;
				if (Uout < Umin)
				  TitleSecond = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
				if (Uout > Umax)
				  TitleSecond = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
				MessageBox.Show(Title + TitleSecond,
				  "Внимание !!!", MessageBoxButton.OK,
				  MessageBoxImage.Hand);
			  }
			  Uout = Fout = Uizm = Double.MinValue;
			  StopAutoVGen = true;
			}
		  }
		}
		public bool boD1 { get; set; }
		public bool boD2 { get; set; }

	  /// <summary>
	  /// Initial-state option 1 to 3: states 1 and 2 set both D1 and D2, and state 3 clears D1 and
	  /// sets D2.
	  /// </summary>
	  int bSost = 1;
	  /// <summary>
	  /// If a checkbox field is still null, the value is kept in boD1 or boD2 instead.
	  /// </summary>
	  private void rb_сост1_Checked(object sender, RoutedEventArgs e)
		{
		  bSost = 1;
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
		  bSost = 2;
		  if (inD1 != null)
			inD1.IsChecked = true;
		  else
			boD1 = true;
		  if (inD2 != null)
			inD2.IsChecked = true;
		  else
			boD2 = true;
		}
		private void rb_сост3_Checked(object sender, RoutedEventArgs e)
		{
		  bSost = 3;
		  if (inD1 != null)
			inD1.IsChecked = false;
		  else
			boD1 = false;
		  if (inD2 != null)
			inD2.IsChecked = true;
		  else
			boD2 = true;
		}

	}
}
