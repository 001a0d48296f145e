/*
 * Runs sensitivity check 1.2 as a WPF window that steps a generator voltage up and down until
 * digital input D1 switches, and records the voltage measured at that switching point. onStart
 * starts or stops a check. It starts a DoCheck worker thread, which sends each new Uout at
 * frequency dFtek and asks for an amplitude reading whenever boReadySend_Gen is set. ReceiveMsg
 * handles the Irms replies and the digital-input packets on the UI thread. It moves a step machine
 * (iStep 1–7) forward and sets boReadySend_Gen again, so the worker and the replies take turns.
 * The flags shared between the two threads are volatile, and every change to Uout or to controls
 * goes through the Dispatcher.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using proc_func_const;
using DrvRetHF64;
using System.Threading;
using System.Windows.Controls.Primitives;

namespace R64_PVZU_E
{
    /// <summary>
    /// Interaction logic for check_12.xaml
    /// </summary>
    public partial class check_12 : CheckMain
    {
        private const byte iStepMax = 7;

        /// <summary>
        /// Измеренное напряжение (Проверка 1.2)
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }

            set
            {
                _Uizm = value;
                // Each assignment refreshes tbUizm; double.MinValue is assigned here at
                // construction and again after a stop.
                proc_func_const.proc.UpdateDataFrameworkElement(tbUizm);
            }
        }

        /// <summary>
        /// Выдаётся напряжение (В) (Проверка 1.2)
        /// </summary>

        public double Uout
        {
            get { return _Uout; }

            set
            {
                _Uout = value;
                // Refreshes tbUout; DoCheck reads this value on the UI thread and sends it to the
                // generator.
                proc_func_const.proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        /// <summary>
        /// DoCheck ends the check and onStart reports a failure once Uout leaves the range
        /// Umin..Umax; each run starts at Umin.
        /// </summary>
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        /// <summary>
        /// Each step of the state machine in ReceiveMsg sets its own increment before adding it to
        /// Uout.
        /// </summary>
        double Ustep = 0.02;
        public check_12()
        {
            // The parameter array is created before InitializeComponent, so bindings that read
            // Param1 while loading find storage.
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Both readings are set to double.MinValue until a check runs.
            Uizm = Uout = double.MinValue;
        }
        /// <summary>
        /// Shows the start button only while the frequency string parses into the range
        /// MIN_FREQ_GEN_1..MAX_FREQ_GEN_1; if the parse throws, the visibility stays as it was.
        /// </summary>
        void Check(string value)
        {
            try
            {
                double dvalue = proc.FullConvertFrom(value);
                if (btnStartStop != null)
                {
                    btnStartStop.Visibility = dvalue <= Constants.MAX_FREQ_GEN_1 && dvalue >= Constants.MIN_FREQ_GEN_1 ? Visibility.Visible : System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// установка частоты / U из _PVZU_E_._Param...
        /// </summary>
        /// <param name="Data_"></param>
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            // Takes Param1 as the frequency when it parses and is not NaN, otherwise Fprm, then
            // writes it back as text. Param7 equal to "0" selects the second radio button; any
            // other value selects the first.
            base.SetParam(Data_);
            double o1;
            if (Param1 != null && proc.DoubleTryParse(Param1, out o1, NumberStyles.Number) && !double.IsNaN(o1))
            {
                dFtek = o1;
            }
            else
            {
                dFtek = Fprm;
            }
            // Writing the frequency back turns Param1 into dFtek's own string form; the Param1
            // setter also calls Check.
            Param1 = dFtek.ToString();
            if (Param1 != null)
            {
                Check(Param1);
            }
            int o2;
            bool boRb1_Default = true;
            // Only a Param7 that parses as integer 0 clears the default; a null or unparsable
            // value keeps the first radio button selected.
            if (Param7 != null && proc.Int32TryParse(Param7, out o2, NumberStyles.Integer) && o2 == 0)
            {
                boRb1_Default = false;
            }
            if (rb_pvzue_ch12_1 != null)
            {
                rb_pvzue_ch12_1.IsChecked = boRb1_Default;
            }
            if (rb_pvzue_ch12_2 != null)
            {
                rb_pvzue_ch12_2.IsChecked = !boRb1_Default;
            }
        }

        /// <summary>
        /// установка частоты
        /// </summary>
        public override string Param1
        {
            get
            {
                // The getter also calls Check, so every read of the frequency updates the start
                // button's visibility.
                string value = base.GetParam(1);
                Check(value);
                return value;
            }
            set { base.SetParam(1, value); Check(value); }
        }
        /// <summary>
        /// Проверка 1.2 параметров чувствительности
        /// </summary>
        /// <param name="Mediator"></param>
        public check_12(GroupMediator Mediator) : this()
        {
            // The window starts in the stopped state: no check thread is running and the start
            // button is released.
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both DialogResult and Result to true before closing; the window is expected to
            // be shown as a dialog.
            DialogResult = Result = true;
            this.Close();
        }
        /// <summary>
        /// получение принимаемых данных
        /// message//command//oParam1//oParam2//oParam3
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class handles the message first; this override acts only while the window
            // is visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible)
                return;
            // TypeCode.Empty stands for a null payload, so later type checks never dereference
            // null.
            TypeCode firstTypeCode = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            switch (message)
            {
                #region Ampl
                case DrvRetomConstants.patternAmpl1:
                case DrvRetomConstants.patternAmpl2:
                    {
                        // Amplitude replies are ignored unless a check is running and the step
                        // machine has started (iStep is set to 1 only after the thread is up).
                        if (!IsVisible || !boStart_Stop || iStep == 0)
                            break;
                        switch (command)
                        {
                            #region Irms
                            case DrvRetomConstants.Irms:
                                // A payload that is neither UInt64 nor double leaves the value at
                                // double.MinValue, and that value is still passed on as Uizm.
                                double _dU__ = double.MinValue;
                                if (oParam1 == null)
                                    break;
                                if (firstTypeCode == TypeCode.UInt64)
                                {
                                    UInt64 Sum = (UInt64)oParam1;
                                    // A UInt64 payload is a raw sum; it is divided by the
                                    // ADC-specific divisor and square-rooted to get the RMS
                                    // voltage.
                                    _dU__ = Math.Sqrt(Sum / (message == DrvRetomConstants.patternAmpl1 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (firstTypeCode == TypeCode.Double)
                                {
                                    _dU__ = (double)oParam1;
                                }
                                // Invoke runs on the UI thread, so Uizm, Uout, iStep and the
                                // message boxes are changed there, in the same order as the
                                // replies arrive.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Uizm = _dU__;
                                    SendMsg(message: DrvRetomConstants.patternPrintDebug, command: 1, oParam1: string.Format("Ch12 шаг {2}, Uizm {3}мВ, Fout {0}Гц, Uout {1}В", dFtek, Uout, iStep, Uizm * 1000));
                                    RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                    if (_RetomHF64_Parameters_ != null)
                                    {
                                        long _ctrlWord = 80;
                                        byte predel = 2;
                                        switch (message)
                                        {
                                            case DrvRetomConstants.patternAmpl1:
                                                _ctrlWord = 20;// Ua1
                                                if (_RetomHF64_Parameters_.ADC1.ParamADC.bPredel.HasValue)
                                                {
                                                    predel = _RetomHF64_Parameters_.ADC1.ParamADC.bPredel.Value;
                                                    // If CalcPredelAuto changes the range, the new range
                                                    // is sent and the data is requested again. The
                                                    // return skips the step logic, so a reading taken on
                                                    // the old range is never judged.
                                                    if (CorrectParam.CalcPredelAuto(_ctrlWord, Uizm, ref predel, 26, drv))
                                                    {
                                                        SendMsg(message: _ctrlWord, command: 15, oParam1: predel);
                                                        // Resetting startTime_ makes DoCheck's 10-second
                                                        // resend timeout count from this new request.
                                                        startTime_ = DateTime.Now;
                                                        proc.ThreadSleep(250, 50, true);
                                                        SendMsg(message: _ctrlWord, command: 56, oParam1: 48u);
                                                        SendMsg(message: _ctrlWord, command: RetomCommandID.c_REQUEST_DATA);
                                                        return;
                                                    }
                                                }
                                                break;
                                            case DrvRetomConstants.patternAmpl2:
                                                _ctrlWord = 80;// Ua+
                                                if (_RetomHF64_Parameters_.ADC2.ParamADC.bPredel.HasValue)
                                                {
                                                    predel = _RetomHF64_Parameters_.ADC2.ParamADC.bPredel.Value;
                                                    // ADC2 uses the same re-range-and-retry path with
                                                    // its own control word and limit value, and a longer
                                                    // settle delay of 500 ms.
                                                    if (CorrectParam.CalcPredelAuto(_ctrlWord, Uizm, ref predel, 3, drv))
                                                    {
                                                        SendMsg(message: _ctrlWord, command: 1, oParam1: Pribor_ADC.ADC2, oParam2: predel, oParam3: Pribor_ADC2_AC_DC.DC);
                                                        startTime_ = DateTime.Now;
                                                        proc.ThreadSleep(500, 50, true);
                                                        SendMsg(message: _ctrlWord, command: RetomCommandID.c_REQUEST_DATA);
                                                        return;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    #region Step 3/4
                                    // The steps narrow in on the D1 switching point by alternating
                                    // direction with smaller increments: +0.1 until D1 is on,
                                    // −0.01 until it is off, +0.02 until on, −0.0025 until off,
                                    // then +0.001 until on. Each branch sets boReadySend_Gen so
                                    // DoCheck sends the next Uout.
                                    switch (iStep)
                                    {
                                        // Example: starting at Umin, if D1 first reads 1 at
                                        // Umin+0.3, step 2 lowers Uout by 0.01 at a time from
                                        // there.
                                        case 1:
                                            if (D1 == 1)
                                            {
                                                iStep = 2;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            else
                                            {
                                                Ustep = 0.1;
                                                Uout += Ustep;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            break;
                                        case 2:
                                            if (D1 == 0)
                                            {
                                                iStep = 3;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            else
                                            {
                                                Ustep = -0.01;
                                                Uout += Ustep;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            break;
                                        case 3:
                                            if (D1 == 1)
                                            {
                                                iStep = 4;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            else
                                            {
                                                Ustep = 0.02;
                                                Uout += Ustep;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            break;
                                        case 4:
                                            if (D1 == 0)
                                            {
                                                iStep = 5;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            else
                                            {
                                                Ustep = -0.0025;
                                                Uout += Ustep;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            break;
                                        // Step 5 has the finest increment, so the Uizm read when
                                        // D1 switches on is stored in Param2 as the main
                                        // threshold.
                                        case 5:
                                            if (D1 == 1)
                                            {
                                                iStep = 6;
                                                Param2 = Uizm.ToString();
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            else
                                            {
                                                Ustep = 0.001;
                                                Uout += Ustep;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            break;
                                        case 6:
                                            // Stopping the automatic resend keeps DoCheck's
                                            // 10-second timeout from driving the generator while
                                            // the modal question is open.
                                            StopAutoVGen = true;
                                            // A No answer turns the resend back on and raises Uout
                                            // by 0.04, and the same question is asked on the next
                                            // reading.
                                            if (MessageBox.Show("Светодиод ГРУБ загорелся?", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                            {
                                                // Reaching step 7 makes DoCheck's next pass see
                                                // iStep ≥ 7 and stop the check through onStart.
                                                iStep = 7;
                                                Param3 = Uizm.ToString();
                                                double Uch12_Осн = proc.FullConvertFrom(Param2);
                                                // Param4 is the ratio of the current reading to the
                                                // Param2 threshold; for example, 0.1 over 0.05 gives
                                                // 2. Param5 is that ratio passed through
                                                // ConvertVTodB.
                                                double k = Uizm / Uch12_Осн;
                                                Param4 = k.ToString();
                                                k = proc.ConvertVTodB(k);
                                                Param5 = k.ToString();
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            else
                                            {
                                                StopAutoVGen = false;
                                                Ustep = 0.04;
                                                Uout += Ustep;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                            break;
                                        default: break;
                                    }
                                    #endregion
                                }));
                                break;
                            #endregion
                            default: break;
                        }
                    }
                    break;
                #endregion
                #region Digital_IN
                case DrvRetomConstants.patternDigital_IN:
                    switch (command)
                    {
                        #region ReceiveData
                        case DrvRetomConstants.c_RECEIVE_DATA:
                            {
                                if (oParam1 == null)
                                    break;
                                // Any payload type other than byte leaves usIN at 0, so D1 and D2
                                // both read as 0.
                                TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                                byte usIN = 0;
                                if (tc == TypeCode.Byte)
                                {
                                    usIN = (byte)oParam1;
                                }
                                // D1 and D2 are the input bits at positions 1 and 2 as GetBit
                                // counts them. The step machine tests only D1.
                                D1 = (byte)proc.GetBit((UInt32)usIN, 1);
                                D2 = (byte)proc.GetBit((UInt32)usIN, 2);
                                if (boStart_Stop == true)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // The running flag is checked again inside the UI call,
                                        // because the check may have been stopped between queueing
                                        // and running.
                                        if (boStart_Stop == true)
                                        {
                                            inD1.IsChecked = D1 == 1;
                                        }
                                    }));
                                }
                            }
                            break;
                        #endregion
                        default: break;
                    }
                    break;
                #endregion
                default: break;
            }
        }
        public override void RequestStopAllThread()
        {
            // Setting the stop flag first lets DoCheck leave its loop by itself; the thread gets
            // 100 ms to finish before it is aborted.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        public bool Start_Stop
        { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }
        private bool _Start_Stop;
        private volatile bool boStart_Stop;
        /// <summary>
        /// Counters of generator sends and data requests, reset to zero at each start.
        /// </summary>
        private volatile UInt32 ui32_GenSend;
        private volatile UInt32 ui32_MultGet;
        private volatile UInt32 ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;

        Thread ThreadCheck;
        volatile bool boStopCheck;
        volatile bool boStartCheck;

        /// <summary>
        /// Time of the last send or request; DoCheck compares it with the 10-second limit.
        /// </summary>
        DateTime startTime_ = DateTime.Now;
        volatile byte iStep;
        /// <summary>
        /// While false, DoCheck resends the current Uout if no reply has moved the check on within
        /// 10 seconds.
        /// </summary>
        volatile bool StopAutoVGen = true;
        /// <summary>
        /// Worker loop: it idles in 20 ms sleeps until boStartCheck is set, and in 40 ms sleeps
        /// until boReadySend_Gen is set. It then sends Uout and requests a reading on the UI
        /// thread. It exits when boStopCheck is set.
        /// </summary>
        public void DoCheck()
        {
            double twTimeSec1 = 10;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    // 20ms
                    proc.ThreadSleep(20, 50, false);
                    // While idle, the timer is reset, so the 10-second timeout starts counting
                    // only when the check has really begun.
                    startTime_ = DateTime.Now;
                    continue;
                }
                TimeSpan tsSpan = DateTime.Now - startTime_;
                // Forces a resend after 10 s without progress, in case a reading or reply was
                // lost.
                if (!StopAutoVGen && tsSpan.TotalMilliseconds / 1000d > twTimeSec1)
                {
                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                }
                if (!boReadySend_Gen)
                {
                    // 40ms
                    proc.ThreadSleep(40, 50, false);
                    continue;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    // The ready flag is cleared before anything else, so the loop does not send
                    // the same value twice before ReceiveMsg sets it again.
                    boReadySend_Gen = false;
                    // Leaving Umin..Umax or reaching step 7 ends the check: onStart toggles it to
                    // stopped and reports an out-of-range Uout.
                    if (Uout > Umax || Uout < Umin || iStep >= 7)
                    {
                        onStart(null, null);
                        boStopCheck = true;
                        return;
                    }
                    Out_U_F1_Out1(dFtek, Uout);
                    ui32_GenSend++;
                    // Requests an amplitude reading with control word 20; the reply arrives in
                    // ReceiveMsg as an Irms command.
                    SendMsg(message: 20, command: RetomCommandID.c_REQUEST_DATA);
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                    return;
                }));
            }
        }

        volatile byte D1, D2;
        private double _Uizm;
        private double dFtek;
        private double _Uout;

        /// <summary>
        /// Toggles between running and stopped. Starting locks the inputs, starts the worker, and
        /// sends the first voltage. Stopping stops the worker, the generator and the inputs, and
        /// reports a failure if Uout ended outside Umin..Umax.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // OK, Cancel, the editable fields and the settings panel are disabled while running,
            // so parameters cannot change mid-check.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            tb1.IsReadOnly = tb6.IsReadOnly = boStart_Stop;

            sp_установка_.IsEnabled = !boStart_Stop;

            if (boStart_Stop)
            {
                SetParamRetom(null);
                // The selected radio button is saved to Param7, so SetParam restores the same
                // choice next time.
                Param7 = rb_pvzue_ch12_1.IsChecked.Value ? "1" : "0";
                StopAutoVGen = true;
                // Results are reset to "не изм." until each one is measured in steps 5 and 6.
                Param2 = Param3 = Param4 = Param5 = "не изм.";
                iStep = 0;

                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                // Ждём запуска thread 5 c
                double bwTimeSec = 5;// 5 с
                DateTime now = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - now).TotalMilliseconds / 1000d > bwTimeSec)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive == true)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;
                    // The frequency is read again from Param1, because the user may have edited it
                    // before pressing start.
                    dFtek = proc.FullConvertFrom(Param1);
                    Uout = Umin;
                    StartOut1(dFtek, Uout);
                    Digital_IN_AutoSendDataToComputer(true);
                    // Input 1 is configured from the radio choice before iStep and boStartCheck
                    // let the loop and the replies act.
                    StartIn1_U(1, rb_pvzue_ch12_1.IsChecked.Value ? (byte)1 : (byte)0, 3);
                    iStep = 1;
                    // This flag is set last, so DoCheck begins sending only after the generator
                    // and inputs are configured.
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    // If the thread never started, a debug message is queued, and calling onStart
                    // again flips the state back through the stop branch.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(message: DrvRetomConstants.patternPrintDebug, command: 1, oParam1: "проверка не запустилась");
                    }));
                    onStart(null, null);
                }
            }
            else
            {
                // Clearing iStep and the flags before stopping the thread makes late replies and
                // loop passes do nothing.
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                       RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn1(); StopIn2(); StopOut1(); inD1.IsChecked = false;

                // An Uout outside Umin..Umax here means D1 never switched within the generator
                // range.
                if (Uout > Umax || Uout < Umin)
                {
                    string Text__ = "Проверка прошла не удачно >>> ";
                    string Text2__ = string.Empty;
                    if (Uout < Umin)
                    {
                        Text2__ = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                    }
                    else if (Uout > Umax)
                    {
                        Text2__ = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
                    }
                    MessageBox.Show(Text__ + Text2__, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // The readings are reset to double.MinValue, and the resend stays disabled until
                // the next start.
                Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }
    }
}
