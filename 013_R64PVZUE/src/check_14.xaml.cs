/*
 * Runs a stepped check that drives generator output 1 at frequency Fout and voltage Uout and
 * watches digital input bit D1. Two paths feed the check: ReceiveMsg takes amplitude readings
 * (messages 121 and 180, command 35) and digital input bytes (message 190, command 44), and
 * advances iStep. The background DoCheck loop pushes each new Uout/Fout to the generator whenever
 * boReadySend_Gen is raised. Steps 1 to 6 bracket the voltage at which D1 switches on (Uch). Steps
 * 7 and 8 find the lower and upper frequencies where D1 switches, at 1.4·Uch. onStart toggles the
 * whole run and must start the generator and inputs before boStartCheck releases the loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using proc_func_const;
using DrvRetHF64;
using System.Threading;

namespace R64_PVZU_E
{
    /// <summary>
    /// Логика взаимодействия для check_14.xaml
    /// </summary>
    public partial class check_14 : CheckMain
    {
        /// <summary>
        /// This is the last step number. DoCheck stops the run instead of sending once iStep goes
        /// past it.
        /// </summary>
        const byte iStepMax = 8;

        /// <summary>
        /// These members hide the base members so that each set also refreshes its bound text
        /// block. double.MinValue serves as the "no value" marker.
        /// </summary>
        public new double Uizm { set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } get { return _Uizm; } }
        double _Uizm;

        public new double Uout { set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); } get { return _Uout; } }
        double _Uout;

        public new double Fout { set { _Fout = value; proc.UpdateDataFrameworkElement(tbFout); } get { return _Fout; } }
        double _Fout;

        /// <summary>
        /// Holds bit 1 of the latest digital input byte. It is volatile because ReceiveMsg writes
        /// it and the step logic reads it inside dispatcher delegates.
        /// </summary>
        volatile byte D1;
        volatile byte D2;

        /// <summary>
        /// The frequency search steps are 1000, 100 and 10 Hz. Each refinement divides dStepF by
        /// d_StepF3, so one search goes 1000 → 100 → 10 Hz.
        /// </summary>
        const double d_StepF1 = 1000.0;
        const double d_StepF2 = 100;
        const double d_StepF3 = 10;

        public check_14()
        {
            // The base parameter store gets room for 300 entries. Param1…Param17 read and write it
            // through SetParam/GetParam.
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Uizm = Fout = Uout = double.MinValue;
        }

        /// <summary>
        /// These are the generator voltage limits for output 1. Leaving them stops DoCheck, and
        /// onStart then reports which limit was crossed.
        /// </summary>
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Ustep = 0.02;

        /// <summary>
        /// Param1 takes the parsed frequency when it holds a valid number and falls back to Fprm
        /// otherwise. Param6 is replaced by the stored Uч only when it does not parse and Uч has a
        /// value (Uч &gt; MinValue/2 rules out the MinValue marker). Both setters revalidate
        /// through Check.
        /// </summary>
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            double t;
            double f = Fprm;
            if (this.Param1 != null && proc.DoubleTryParse(this.Param1, out t) && !double.IsNaN(t))
            {
                f = t;
            }
            Param1 = f.ToString();
            if (this.Param6 != null && !proc.DoubleTryParse(this.Param6, out t) && Uч > double.MinValue / 2)
            {
                Param6 = Uч.ToString();
            }
            if (this.Param1 != null && this.Param6 != null)
            {
                Check(this.Param1, this.Param6);
            }
            Dispatcher.Invoke(new Action(delegate
            {
                SendMsg(10001, 1, string.Format("Ch14 Uч {0} {1}", Uч, this.Param6));
            }));
        }

        /// <summary>
        /// Enables Start only when the frequency and the voltage both parse and lie within the
        /// generator limits. A conversion error lands in the catch block and disables the button.
        /// </summary>
        void Check(string param1, string param6)
        {
            try
            {
                if (param1 != null && param6 != null)
                {
                    double Fpr = proc.FullConvertFrom(param1);
                    double U = proc.FullConvertFrom(param6);
                    if (btnStartStop != null)
                    {
                        if (Fpr >= Constants.MIN_FREQ_GEN_1 && Fpr <= Constants.MAX_FREQ_GEN_1 && U >= Constants.MIN_U_GEN_1 && U <= Constants.MAX_U_GEN_1)
                            btnStartStop.IsEnabled = true;
                        else
                            btnStartStop.IsEnabled = false;
                    }
                }
                else
                {
                    btnStartStop.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                if (btnStartStop != null) btnStartStop.IsEnabled = false;
            }
        }

        /// <summary>
        /// Every assignment to Param1 or Param6 rechecks the pair, so the Start button follows what
        /// the operator types.
        /// </summary>
        public override string Param1 { set { SetParam(1, value); Check(value, this.Param6); } get { return GetParam(1); } }

        public override string Param6 { set { SetParam(6, value); Check(this.Param1, value); } get { return GetParam(6); } }

        public check_14(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            // The dialog opens idle. With boStart_Stop false, ReceiveMsg also ignores amplitude
            // readings.
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (IsVisible)
            {
                // The payload type is taken once here because an amplitude can arrive either as a
                // raw UInt64 or as a ready Double.
                var type1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

                switch (message)
                {
                    case 121:
                    case 180:
                        if (command == 35)
                        {
                            // Readings are used only while a run is active and a step is set.
                            // iStep is 0 between runs.
                            if (!IsVisible) break;
                            if (boStart_Stop == false) break;
                            if (iStep == 0) break;
                            double _dU__ = double.MinValue;
                            if (oParam1 == null) break;
                            // A raw value is divided by the constant for its ADC (121 → first, 180
                            // → second) and square-rooted. Any other payload type leaves MinValue.
                            if (type1 == TypeCode.UInt64)
                            {
                                ulong _u = (ulong)oParam1;
                                _dU__ = Math.Sqrt(_u / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }

                            if (type1 == TypeCode.Double)
                            {
                                _dU__ = (double)oParam1;
                            }
                            Dispatcher.Invoke(new Action(delegate
                            {
                                Uizm = _dU__;

                                SendMsg(10001, 1, string.Format("Ch14 шаг {2}, Uizm {3}мВ, Fout {0}Гц, Uout {1}В", Fout, Uout, iStep, Uizm * 1000));

                                // This uses the driver's current ADC state to decide whether the
                                // reading calls for a range change before the reading is acted on.
                                RetomHF64_Parameters retomHF64_Parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                if (retomHF64_Parameters != null)
                                {
                                    long newCommand;
                                    byte newRange;
                                    bool readyAutorangeADC = false;
                                    switch (message)
                                    {
                                        case 121:
                                            newCommand = 20;
                                            if (((CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.ParamADC.bPredel != null)
                                            {
                                                newRange = (byte)((CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.ParamADC.bPredel;
                                                // If CalcPredelAuto returns true, newRange is sent
                                                // as the new range. The reading is dropped, the
                                                // range is settled, and a fresh reading is requested
                                                // with command 45. The return only leaves this
                                                // delegate, so the step does not advance on this
                                                // reading.
                                                if (CorrectParam.CalcPredelAuto(newCommand, Uizm, ref newRange, 26, drv) == true)
                                                {
                                                    SendMsg(newCommand, 15, newRange);
                                                    startTime_ = DateTime.Now;
                                                    // После переключения через задержку. В течении задержки могут прийти всякие артефакты. 
                                                    proc.ThreadSleep(250, 50, true);
                                                    SendMsg(newCommand, 56, 48u);

                                                    readyAutorangeADC = true;
                                                    SendMsg(newCommand, 45);
                                                    return;
                                                }
                                            }
                                            break;
                                        case 180:
                                            newCommand = 80;
                                            if (((CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.ParamADC.bPredel != null)
                                            {
                                                newRange = (byte)((CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.ParamADC.bPredel;
                                                if (CorrectParam.CalcPredelAuto(newCommand, Uizm, ref newRange, 3, drv) == true)
                                                {
                                                    // The second ADC is switched through command 1 with
                                                    // mode 3 and AC/DC value 0. It then waits 500 ms
                                                    // instead of 250 ms before asking for a new reading.
                                                    SendMsg(newCommand, 1, (Pribor_ADC)3, newRange, (Pribor_ADC2_AC_DC)0);
                                                    startTime_ = DateTime.Now;
                                                    // После переключения через задержку. В течении задержки могут прийти всякие артефакты. 
                                                    proc.ThreadSleep(500, 50, true);

                                                    readyAutorangeADC = true;
                                                    SendMsg(newCommand, 45);
                                                    return;
                                                }
                                            }
                                            break;
                                    }

                                    if (readyAutorangeADC == true)
                                    {
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        return;
                                    }
                                }

                                // From step 7 on, the measured level must stay within ±5% of
                                // 1.4·Uch. For example, Uch = 0.2 V gives a window of 0.266 to
                                // 0.294 V and dStepU = 0.2. Uout then moves by 0.2/15 ≈ 0.0133 V
                                // toward the window, and this reading is not used for the
                                // frequency search.
                                if (iStep > 6)
                                {
                                    double min = Uch * 1.4 * 0.95;
                                    Param15 = min.ToString();
                                    double max = Uch * 1.4 * 1.05;
                                    Param17 = max.ToString();

                                    if (min > Uizm || max < Uizm)
                                    {
                                        double _Uout = Uout;
                                        Uout += dStepU / 15 * (min > Uizm ? 1 : -1);
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;

                                        SendMsg(10001, 1, string.Format("Ch14 шаг {2} подстройка 1.4, было  {0}В, Uout {1}В, min{3} max {4}, шаг {5}В", _Uout, Uout, iStep, min, max, dStepU));
                                        return;
                                    }
                                }
                                Param16 = iStep.ToString();
                                // Steps 1 to 6 close in on the D1 switch voltage from alternating
                                // sides with shrinking steps. The steps are +0.1 V until on, −0.01
                                // V until off, +0.02 V until on, −0.0025 V until off, then +0.001
                                // V until on. Each step change only moves to the next step and
                                // asks for a resend at the same Uout.
                                switch (iStep)
                                {
                                    case 1:
                                        if (D1 == 1)
                                        {
                                            iStep = 2;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            break;
                                        }
                                        Ustep = 0.1;
                                        Uout += Ustep;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                    case 2:
                                        if (D1 == 0)
                                        {
                                            iStep = 3;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            break;
                                        }
                                        Ustep = -0.01;
                                        Uout += Ustep;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                    case 3:
                                        if (D1 == 1)
                                        {
                                            iStep = 4;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            break;
                                        }
                                        Ustep = 0.02;
                                        Uout += Ustep;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                    case 4:
                                        if (D1 == 0)
                                        {
                                            iStep = 5;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            break;
                                        }
                                        Ustep = -0.0025;
                                        Uout += Ustep;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                    case 5:
                                    case 6:
                                        // Step 6 is entered directly when the operator accepts the
                                        // stored Uч. Then the first reading ends voltage search
                                        // and Uizm is overwritten with Uч.
                                        if (D1 == 1 || boNoNeedUч)
                                        {

                                            iStep = 7;
                                            if (boNoNeedUч)
                                            {
                                                Uizm = Uч;
                                            }
                                            Param6 = Uizm.ToString();
                                            Uch = Uizm;
                                            // The Uout correction step has a floor of 0.1 V, so a
                                            // very small Uch still yields a usable window
                                            // correction.
                                            dStepU = Uch < 0.1 ? 0.1 : Uch;
                                            SendMsg(10001, 1, string.Format("Ch14 шаг {2} Uч {0}В, шаг {3}В", Uch, Uout, iStep, dStepU));

                                            // The frequency search starts with triple the
                                            // threshold voltage and 5 kHz below the current
                                            // frequency. That frequency is the one from Param1 at
                                            // the start, since steps 1 to 6 never change Fout.
                                            Uout = Uizm * 3;
                                            Fout -= 5000;
                                            dStepF = d_StepF1;
                                            boFirst = true;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            break;
                                        }
                                        Ustep = 0.001;
                                        Uout += Ustep;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                    // Step 7 looks for the lower edge. While D1 is on right after
                                    // a restart (boFirst), it steps down. Once D1 goes off, it
                                    // steps back up. When D1 turns on again, it backs off half a
                                    // step and divides the step by 10. For example: −1000 until
                                    // off, +1000 until on, −500 with step 100, and so on down to
                                    // 10 Hz.
                                    case 7:
                                        if (D1 == 1)
                                        {
                                            if (boFirst)
                                            {
                                                Fout -= dStepF;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                break;
                                            }
                                            if ((dStepF / 2) > d_StepF3)
                                            {
                                                Fout -= dStepF / 2;
                                                boFirst = true;
                                                dStepF /= d_StepF3;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                break;
                                            }
                                            if ((dStepF / 2) > d_StepF2)
                                            {
                                                Fout -= dStepF / 2;
                                                boFirst = true;
                                                dStepF /= d_StepF3;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                break;
                                            }
                                            // At a 10 Hz step, half a step (5 Hz) no longer
                                            // exceeds either limit. The current Fout is then taken
                                            // as the lower edge, and the upper search starts 5 kHz
                                            // above the entered frequency.
                                            iStep = 8;

                                            Param3 = Fout.ToString();
                                            Fout = proc.FullConvertFrom(this.Param1) + 5000;
                                            boFirst = true;
                                            dStepF = d_StepF1;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            break;
                                        }
                                        boFirst = false;
                                        Fout += dStepF;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                    // Step 8 mirrors step 7 from above. It steps up while D1 stays
                                    // on after a restart, steps down while D1 is off, and refines
                                    // on re-entry until the step is 10 Hz.
                                    case 8:
                                        if (D1 == 1)
                                        {
                                            if (boFirst)
                                            {
                                                Fout += dStepF;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                break;
                                            }
                                            if ((dStepF / 2) > d_StepF2)
                                            {
                                                Fout += dStepF / 2;
                                                boFirst = true;
                                                dStepF /= d_StepF3;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                break;
                                            }

                                            if ((dStepF / 2) > d_StepF3)
                                            {
                                                Fout += dStepF / 2;
                                                boFirst = true;
                                                dStepF /= d_StepF3;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                break;
                                            }
                                            // ok - 14

                                            Param5 = Fout.ToString();
                                            // Param4 is the bandwidth and Param7 is the centre.
                                            // For example, an upper edge of 50300 and a lower edge
                                            // of 49800 give Param4 = 500 and Param7 = 50300 − 250
                                            // = 50050.
                                            double t = Fout - proc.FullConvertFrom(Param3);
                                            Param4 = t.ToString();
                                            t = Fout - t / 2;
                                            Param7 = t.ToString();
                                            // The run ends here by the same toggle as the
                                            // Start/Stop button, which stops the thread, the
                                            // inputs and the generator.
                                            boStopCheck = true;
                                            onStart(null, null);
                                            break;
                                        }
                                        boFirst = false;
                                        Fout -= dStepF;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                        break;
                                }
                            }));
                        }
                        break;
                    case 190:
                        if (command == 44)
                        {
                            if (oParam1 != null)
                            {
                                var type = Type.GetTypeCode(oParam1.GetType());
                                // A payload that is not a Byte is read as 0, so both bits then
                                // come out of a zero byte.
                                byte _byteADC = 0;
                                if (type == TypeCode.Byte)
                                {
                                    _byteADC = (byte)oParam1;
                                }
                                D1 = (byte)proc.GetBit(_byteADC, 1);
                                D2 = (byte)proc.GetBit(_byteADC, 2);

                                if (boStart_Stop == true)
                                    Dispatcher.Invoke(new Action(delegate
                                    {
                                        // This is checked again inside the dispatcher call because
                                        // the run may have been stopped before the delegate runs.
                                        if (boStart_Stop == true)
                                        {
                                            inD1.IsChecked = (D1 == 1);
                                        }
                                    }));
                                break;
                            }
                        }
                        break;
                    default: break;
                }
            }
        }

        public override void RequestStopAllThread()
        {
            // The flag lets DoCheck leave its loop on its own. After a 100 ms join, the thread is
            // aborted anyway and the reference is cleared.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
            return;
        }

        public bool Start_Stop
        { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }
        bool _Start_Stop;
        volatile bool boStart_Stop;
        /// <summary>
        /// These count generator sends. All three are zeroed at each start.
        /// </summary>
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// These form the handshake with DoCheck. The step logic raises boReadySend_Gen to ask for
        /// the new Uout/Fout to be sent, and DoCheck clears it and sets boReadyRead_Ampl after
        /// sending.
        /// </summary>
        volatile bool boReadyRead_Ampl = false;
        volatile bool boReadySend_Gen = false;

        Thread ThreadCheck;
        volatile bool boStopCheck;
        volatile bool boStartCheck;

        DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// While this is false, DoCheck resends the generator settings whenever no send has
        /// happened for more than 10 seconds.
        /// </summary>
        volatile bool StopAutoVGen = true;

        /// <summary>
        /// A value of 0 means idle. The setter refreshes the step label shown while running.
        /// </summary>
        public byte iStep { get { return _iStep; } set { _iStep = value; proc.UpdateDataFrameworkElement(___Label___Шаг_NAME); } }
        byte _iStep = 0;

        double Uch;
        /// <summary>
        /// This is true right after a frequency search restarts or refines, and false once the
        /// search has stepped back across the edge.
        /// </summary>
        bool boFirst;

        double dStepU = 0.1;
        double dStepF = d_StepF1;
        bool boNoNeedUч;

        public void DoCheck()
        {
            // d_StepF3 (10) is used here as a time limit in seconds, not as a frequency.
            double dStepFastFreq = d_StepF3;

            while (boStopCheck == false)
            {
                // The thread is started before the generator and inputs are set up, and it idles
                // here until onStart releases it.
                if (boStartCheck == false)
                {
                    proc.ThreadSleep(20);
                    continue;
                }
                var timeSpan = DateTime.Now - startTime_;

                // The watchdog forces a resend if the last send or range switch is more than
                // dStepFastFreq seconds old.
                if (StopAutoVGen == false && timeSpan.TotalMilliseconds / 1000.0 > dStepFastFreq)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (boReadySend_Gen == false)
                {
                    proc.ThreadSleep(40);
                    continue;
                }
                // Generator calls run on the UI thread. A send happens only while Uout is within
                // the limits and iStep ≤ 8. Otherwise the run is toggled off, and onStart reports
                // a crossed voltage limit.
                Dispatcher.Invoke(new Action(delegate
                {
                    boReadySend_Gen = false;
                    if (Uout <= Umax && Uout >= Umin && iStep <= iStepMax)
                    {
                        Out_U_F1_Out1(Fout, Uout);
                        ui32_GenSend++;
                        SendMsg(80, 45);
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }
                    else
                    {
                        onStart(null, null);
                        boStopCheck = true;
                    }
                }));
            }
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            // The same method both starts and stops the run, depending on the toggled flag. Dialog
            // buttons and the two input boxes are locked while running.
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            spШаг.Visibility = boStart_Stop == false ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            _Start_Stop = boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;

            tb1.IsReadOnly = tb6.IsReadOnly = boStart_Stop;

            if (boStart_Stop == true)
            {
                SetParamRetom(null);

                StopAutoVGen = true;
                iStep = 0;

                boStopCheck = false;
                // boStopCheck is cleared first so the new thread does not exit at once. The loop
                // below spins, with no sleep, for up to 5 s until the thread reports alive.
                ThreadCheck = new Thread(new ThreadStart(DoCheck));
                ThreadCheck.Start();
                double timeoutSec = 5;
                DateTime startTime = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds / 1000.0 > timeoutSec)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                // All handshake flags and counters are reset before any reading can arrive, and
                // Uout starts from the operator's voltage.
                if (ThreadCheck.IsAlive)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;

                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    Uout = proc.FullConvertFrom(Param6);

                    boNoNeedUч = false;
                    // If a Uч is stored, the operator may reuse it. Yes skips the voltage search
                    // by starting at step 6 with Uout = Uч, and No starts at step 1.
                    if (Uч > double.MinValue / 2)
                    {
                        if (MessageBoxEx.Show(string.Format("Использовать в проверке Uч = {0:0.000} В", Uч), "Внимание !!!",
        MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, 100000, false) == MessageBoxResult.Yes)
                        {
                            iStep = 6;
                            boNoNeedUч = true;
                            Uout = Uч;
                        }
                        else
                            iStep = 1;
                    }
                    else
                    {
                        iStep = 1;
                    }

                    Fout = proc.FullConvertFrom(Param1);
                    // Result fields are marked "не изм." until the search fills them in.
                    Param2 =
                    Param3 =
                    Param4 =
                    Param5 =
                    Param7 = "не изм.";

                    // The generator and both input channels are started before boStartCheck and
                    // StopAutoVGen release the DoCheck loop.
                    StartOut1(Fout, Uout, 1, 0);
                    Digital_IN_AutoSendDataToComputer(true);
                    StartIn2(1, 3, 0, 0, 3, true);
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    // When the thread did not start, the run is marked stopped and onStart is
                    // called again. That flips boStart_Stop back and runs the stop branch.
                    boStartCheck = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
                    {
                        SendMsg(10001, 1, "проверка не запустилась");
                    }));
                    onStart(null, null);
                }
            }
            else
            {
                // iStep is set to 0 first so that readings arriving during shutdown are ignored by
                // ReceiveMsg.
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;

                RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                StopOut1();
                inD1.IsChecked = false;
                // A stop caused by Uout leaving the limits is reported with the limit that was
                // crossed. A normal stop shows no message.
                if (Uout > Umax || Uout < Umin)
                {
                    string message = "Проверка прошла не удачно >>> ";
                    string add = string.Empty;
                    if (Uout < Umin)
                    {
                        add = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                    }
                    else
                    if (Uout > Umax)
                    {
                        add = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
                    }

                    MessageBox.Show(message + add, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // The displayed values go back to the no-value marker, and the 10-second resend
                // stays disabled until the next start.
                Uizm = Fout = Uout = double.MinValue;
                StopAutoVGen = true;
            }
        }
    }
}
