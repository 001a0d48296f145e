/*
 * Runs an interactive WPF test sequence that steps a generator output voltage, watches two digital
 * inputs D1 and D2, and times alarm responses, writing the results into Param2 through Param6.
 * onStart toggles the run: on start it launches DoCheck on a worker thread, sets up the output and
 * input monitoring, and sets iStep to 1; on stop it tears all of this down. DoCheck polls shared
 * volatile flags. Whenever a step is due, it runs one stage of the state machine synchronously on
 * the UI dispatcher. ReceiveMsg feeds that machine from the message bus with measured voltage,
 * input bits and timer results, and it also handles the command that adds a voltage increment and
 * re-sends the output. Stage state (iStep, iCount, Uout, the ready flags and startTime_) is shared
 * between the worker and message threads, and most stage transitions depend on a later message or
 * pass.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

using common_proc;
using proc_func_const;
using DrvRetHF64;
using common_sp;

using System.Globalization;

namespace R64_UPKC_PRM
{
    /// <summary>
    /// Interaction logic for check_11.xaml
    /// </summary>
    public partial class check_11 : CheckMain
    {
        /// <summary>
        /// Upper bound for iStep. Once iStep reaches 10 the sequence ends, both in DoCheck and in
        /// the voltage-step handler in ReceiveMsg, which tests the literal 10.
        /// </summary>
        private const Byte StepMax = 10;
        /// <summary>
        /// Last measured voltage in dB. Double.MinValue means there is no current reading. The
        /// setter refreshes tbUizm_dB.
        /// </summary>
        private double _UizmdB;
        public double UizmdB
        {
            get { return _UizmdB; }
            set { _UizmdB = value;
                proc.UpdateDataFrameworkElement(tbUizm_dB);
            }
        }

        /// <summary>
        /// Last measured voltage, stored as ReceiveMsg(180, 35) delivers it. Double.MinValue means
        /// there is no reading. Stage 3 copies it into Param3 as the alarm threshold.
        /// </summary>
        private double _Uizm;
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }

        /// <summary>
        /// Frequency used for every generator output in this check. The constructors and onStart
        /// set it to Fкч.
        /// </summary>
        private double dFtek = 0;
        /// <summary>
        /// Generator output level. Stages change it through ReceiveMsg(100000, 24, delta), which
        /// adds the delta, checks the result against Umin and Umax, and sends it. The setter
        /// refreshes tbUout.
        /// </summary>
        private double _Uout = 0.0;
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        /// <summary>
        /// Displayed output frequency, always assigned together with dFtek.
        /// </summary>
        private double _Fout = 0;
        public double Fout
        {
            get { return _Fout; }
            set
            {
                _Fout = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }

        private volatile Byte D1_;
        private volatile Byte D2_;
        /// <summary>
        /// Latest states of inputs D1 and D2 as 0 or 1. ReceiveMsg(190, 44) writes them on the
        /// message thread and DoCheck's stages read them on the UI thread, so they are volatile.
        /// </summary>
        private volatile Byte D1;
        private volatile Byte D2;
        private bool boCalcData;
        /// <summary>
        /// Loads the XAML and sets starting display values: both measurements start at
        /// Double.MinValue to show no reading, and the output starts at 0.5.
        /// </summary>
        public check_11()
        {
            // Parameter storage with 300 slots, allocated before InitializeComponent so that
            // bindings created during loading find it.
            this._Param = new string[300];
            boD1 = boD2 = false;
            InitializeComponent();
            // Must follow InitializeComponent, because spButton is a XAML-created element and is
            // null until then.
            sbRetomHFConnect = spButton;
            boD1 = boD2 = false;
            UizmdB = Uizm = Double.MinValue;
            Fout = dFtek = Fкч;
            Uout = 0.5;
            Ustepout = Constants.MIN_U_STEP_GEN_1;
        }
        /// <summary>
        /// Applies loaded parameters through the base class, then enables the Start button only
        /// when CheckFreqs accepts the frequencies. The null check skips enabling while the button
        /// field is unset.
        /// </summary>
        override public void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (btnStartStop != null)
            {
                btnStartStop.IsEnabled = CheckFreqs();
            }
        }
        /// <summary>
        /// Initial Ustep used by onStart, and the offset used by the reset in ReceiveMsg(100000,
        /// 80).
        /// </summary>
        private double UstepH = 0.01;
        private double UstepL = 0.001;
        /// <summary>
        /// Allowed output range. After a step, any Uout outside [Umin, Umax] ends the run.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        /// <summary>
        /// Increment applied at each step of stages 2 to 4: +0.1 while rising in stage 2, -0.01
        /// while lowering in stage 3, +0.5 in stage 4, and 0 once stage 5 begins.
        /// </summary>
        private double Ustep = 0.001;
        /// <summary>
        /// Default number of seconds between forced steps in DoCheck. Stages 4 and 8 raise the
        /// interval to 25 and 15 seconds as timeouts for the alarm timer.
        /// </summary>
        private const double dTt = 1.0;
        private double UstepK;
        private double UstepM;
        /// <summary>
        /// Initial D1 and D2 states captured by onStart from the checkboxes. The _b fields hold 1
        /// when the box is checked; the _e fields hold the opposite value.
        /// </summary>
        private Byte D1_b;
        private Byte D1_e;
        private Byte D2_b;
        private Byte D2_e;
        /// <summary>
        /// Cleared by onStart and ShotOscilADC1, and set each time a new output level is sent.
        /// </summary>
        private volatile bool boReady;
        /// <summary>
        /// Time of the last step or output. DoCheck compares it with dTime to decide when a step is
        /// forced and when stages 5 and 9 time out.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// While false, DoCheck forces a step whenever more than dTime seconds have passed since
        /// startTime_, even with no ready message. onStart clears it only after the worker is
        /// running and sets it again when stopping.
        /// </summary>
        private volatile bool StopAutoVGen = true;
        /// <summary>
        /// Runs the default constructor first, then attaches the mediator and resets run state.
        /// iCountDiv is static, so the value set here is shared by every instance.
        /// </summary>
        public check_11(GroupMediator Mediator) :this()
        {
            base.SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
            iCountDiv = 250;
            boD1 = boD2 = false;
            UizmdB = Uizm = Double.MinValue;
            Fout = dFtek = Fкч;
            Uout = 0.5;
            Ustepout = Constants.MIN_U_STEP_GEN_1;
        }

        /// <summary>
        /// True while a run is active. Only onStart toggles it, so handlers check it before calling
        /// onStart, to make sure the call switches a running check off rather than on.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// Send counters. onStart zeroes them, and DoCheck increments two of them after each pass
        /// that reaches its common tail.
        /// </summary>
        private volatile UInt32 ui32_GenSend, ui32_MultGet, ui32_MultSendGet;
        private double КГ, КНИ, Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7;
        private Byte bCount;
        /// <summary>
        /// Static divider. It is 250 here and in StartOscilADC1, where it is sent cast to a byte,
        /// which fits because 250 is below 256.
        /// </summary>
        static public int iCountDiv { get; set; }
        /// <summary>
        /// Set when a 160/114 notice has triggered a time request. A 160/115 reply is processed
        /// only while the flag is set, and the flag is cleared before use, so each request is
        /// handled once.
        /// </summary>
        private bool boGetTime;
        private string _kоэф;
        /// <summary>
        /// Pass counter. Stages 1, 2, 3, 4 and 7 count it from 0 up to 5 before reading D1 or D2,
        /// so each decision is made on the sixth due pass. A voltage step through ReceiveMsg with a
        /// Double increment resets it to 0.
        /// </summary>
        protected Byte iCount;
        /// <summary>
        /// Sends a fixed sequence of configuration messages to receiver 20: a 32-bit value of 1024,
        /// iCountDiv as a byte, a smoothing coefficient of 2 and a start bit of 0. Two
        /// parameterless commands follow, and the method always returns true.
        /// </summary>
        private bool StartOscilADC1()
        {
            bool retVal = true;

            SendMsg(20, 903, (UInt32)1024, null, null, null, null, null);
            iCountDiv = 250;
            SendMsg(20, 53, (Byte)iCountDiv, null, null, null, null, null);
            Byte KOEF_SMOOTH = 2;
            SendMsg(20, 15, (Byte)KOEF_SMOOTH, null, null, null, null, null);
            Byte pbda_bit_start = 0;
            SendMsg(20, 21, (Byte)pbda_bit_start, null, null, null, null, null);
            SendMsg(20, 60, null, null, null, null, null, null);
            SendMsg(20, 1, null, null, null, null, null, null);
            return retVal;
        }
        /// <summary>
        /// Set true once an output has been sent, and false when a new step becomes due.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// Gate for DoCheck. When true, the next loop pass runs one stage on the UI thread and
        /// clears the flag first. The dTime timeout, ReceiveMsg(111, 77) and several stage
        /// transitions set it.
        /// </summary>
        private volatile bool boReadySend_Gen;

        /// <summary>
        /// Posts a log message asynchronously on the calling thread's dispatcher, clears boReady,
        /// and sends a one-shot request 20/48 with the value 1.
        /// </summary>
        private void ShotOscilADC1()
        {
            var taskUI = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            taskUI.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно");
            }), new object[0]);
            boReady = false;
            SendMsg(20, 48, (UInt32)1);
        }
        /// <summary>
        /// Sends command 2 to receiver 20 with this page as its parameter.
        /// </summary>
        private void StopOscilADC1()
        {
            SendMsg(20, 2, this, null, null, null, null, null);
        }
        /// <summary>
        /// When set, DoCheck's loop exits at its next check. onStart clears it before creating the
        /// worker.
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// While false, DoCheck idles and keeps resetting startTime_, so no timeout accumulates.
        /// Stages clear it around operator prompts so that time spent in a message box does not
        /// count.
        /// </summary>
        private volatile bool boStartCheck;
        /// <summary>
        /// Passes every message to the base class first, then ignores the rest when the page is
        /// hidden. The message number selects the source and the command selects the action. Cases
        /// that touch controls or stage state run through Dispatcher.Invoke, which blocks the
        /// calling thread until the lambda finishes on the UI thread.
        /// </summary>
        override public void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null,
            object oParam5 = null, object oParam6 = null)
        {
            var mu = this;
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) return;

            // TypeCode.Empty stands for a null payload, so every type test below fails for null
            // and no cast is attempted.
            TypeCode typeCode_oParam1 = (oParam1 != null) ? (Type.GetTypeCode(oParam1.GetType())) : TypeCode.Empty;
            
            switch (message)
            {
                case 100000:
                    switch (command)
                    {
                        // Applies a voltage increment. A Double payload is added to Uout and
                        // resets both pass counters; any other payload adds 0 and just re-sends
                        // the current level, which is how stage 9 uses it. Example: Uout 0.50 with
                        // -0.01 gives 0.49.
                        case 24:
                            mu.Dispatcher.Invoke(new System.Action(() =>
                            {
                                Double par = 0;
                                if (typeCode_oParam1 == TypeCode.Double)
                                {
                                    par = (Double)oParam1;
                                    iCount = bCount = 0;
                                }
                                mu.Uout += par;
                                // Going out of range or past the last stage ends the run: the
                                // output goes to 0 and the worker loop is told to stop. In stage 3
                                // this means the downward search left the range before D1
                                // switched, so the warning alarm is recorded as not triggered.
                                if (mu.Uout > mu.Umax || mu.Uout < mu.Umin || mu.iStep >= 10)
                                {
                                    mu.Uout = 0;
                                    mu.boStopCheck = true;
                                    if (mu.iStep == 3)
                                    {
                                        mu.Param2 = "не сработала";
                                        boStartCheck = false;
                                        MessageBox.Show("Предупредительная сигнализация не сработала. Проверьте схему подключения",
                                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                                    }
                                    // onStart toggles the run, so it is called only while a run is
                                    // active, to switch it off.
                                    if (mu.boStart_Stop) mu.onStart(null, null);

                                }
                                else
                                {
                                    // The level is in range, so the page is marked ready, the
                                    // timer restarts and the new level is sent on output 1 at
                                    // dFtek. Clearing boReadySend_Gen makes DoCheck wait until the
                                    // next message or the dTime timeout.
                                    boReady = true;
                                    boReadySend_Gen = false;
                                    startTime_ = DateTime.Now;
                                    mu.Out_U_F1_Out1(dFtek, Uout, 0);
                                }
                            }));
                            break;
                        // An Int32 payload of 3 resets the search. Uout is set to 0.5 + 0.01 and
                        // then stepped by -0.01 through case 24, so the output returns to 0.5 with
                        // a downward step pending. The displayed reading and coefficient are
                        // cleared.
                        case 80:
                            {
                                int iTmp = 0;
                                if (typeCode_oParam1 == TypeCode.Int32) iTmp = (Int32)oParam1;
                                if (iTmp == 3)
                                {
                                    Uizm = Double.MinValue;
                                    Kоэф = " ";
                                    Ustep = -UstepH;
                                    Uout = 0.5 + UstepH;
                                    ReceiveMsg(100000, 24, Ustep);
                                    boStartCheck = true;
                                }
                            }
                            break;
                       default:
                            break;
                    }
                    break;
                case 111:
                    switch (command)
                    {
                        // Makes the next step due at once and restarts the timer, then pauses
                        // through proc.ThreadSleep while still on the UI thread.
                        case 77:
                            mu.Dispatcher.Invoke(new System.Action(() =>
                            {
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                startTime_ = DateTime.Now;
                                proc.ThreadSleep(50, 25, false);
                            }));
                            break;
                        default:
                            break;
                    }
                    break;
                case 180:
                    switch (command)
                    {
                        // The measurement is used only during stages 1 to 4 of a running check. At
                        // any other time the displayed readings are reset to Double.MinValue.
                        case 35:
                            if (!IsVisible || !boStart_Stop || iStep == 0 || (iStep > 4))
                            {
                                mu.Dispatcher.Invoke(new System.Action(() => { UizmdB = Uizm = Double.MinValue; }));
                                break;
                            }
                            Double _dU_ = Double.MinValue;
                            if (oParam1 != null)
                            {
                                if (typeCode_oParam1 == TypeCode.UInt64) 
                                {
                                    UInt64 ui = (UInt64)oParam1;
                                    // A UInt64 payload is divided by a constant and square-rooted
                                    // to give an RMS voltage. Inside this case message is always
                                    // 180, so the condition selects DIV_RMS_ADC2.
                                    _dU_ = Math.Sqrt(ui / (((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2)));
                                }

                                else if (typeCode_oParam1 == TypeCode.Double)
                                {
                                    _dU_ = (Double)oParam1;
                                }
                                // A non-null payload of any other type leaves _dU_ at
                                // Double.MinValue, and that value is written as "no reading".
                                mu.Dispatcher.Invoke(new System.Action(() => {Uizm = _dU_;  UizmdB = proc.ConvertVTodB(Uizm, 4, 75, 1, 400); }));                                
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 190:
                    // Only a command 44 during a running check with an active stage is used. Bit
                    // 0x01 of the byte gives D1 and bit 0x02 gives D2.
                    if (!IsVisible || !boStart_Stop || iStep == 0 || command != 44 || oParam1 == null) break;
                    TypeCode typeCode = Type.GetTypeCode(oParam1.GetType());
                    Byte bAA = 0;
                    // Any payload that is not a Byte leaves bAA at 0.
                    if (typeCode == TypeCode.Byte)
                        bAA = (Byte)oParam1;
                    D1 = (Byte)proc.GetBit(bAA, 0x01);
                    D2 = (Byte)proc.GetBit(bAA, 0x02);
                    if (boStart_Stop)
                    {
                        // Mirrors the inputs onto the checkboxes on the UI thread, checking
                        // boStart_Stop again there because the run may have stopped in the
                        // meantime.
                        mu.Dispatcher.Invoke(new System.Action(() => { if (mu.boStart_Stop) mu.inD1.IsChecked = (D1 == 0x01) ? true : false; }));
                        mu.Dispatcher.Invoke(new System.Action(() => { if (mu.boStart_Stop) mu.inD2.IsChecked = (D2 == 0x01) ? true : false; }));
                    }
                    break;
                case 160:
                    switch (command) {
                        // The timer reports that a time was measured. The page sets boGetTime and
                        // requests the value with 60/115; the reply arrives as 160/115.
                        case 114: //измерилось время
                            mu.Dispatcher.Invoke(new System.Action(() =>
                            {
                                SendMsg(10001, 1, "измерилось время, запрашиваем");
                                boGetTime = true;
                                SendMsg(60, 115);
                            }));
                             break;
                        case 115:
                            // proc.GetTimeMS converts the raw UInt64 count using the factor 0.004.
                            // The payload type is tested before the cast.
                            if (typeCode_oParam1 == TypeCode.UInt64 && oParam1 != null)
                            {
                                if (boGetTime)
                                {
                                    boGetTime = false;
                                    UInt64 uiTime = (UInt64)oParam1;
                                    mu.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        double mstime = proc.GetTimeMS(uiTime, 0.004);
                                        SendMsg(10001, 1, String.Format("check 11  время {0}", mstime, iStep + 1));
                                        boStartCheck = true;
                                       // In stage 5 a measured time means the emergency alarm
                                       // fired. The time is stored in Param5, Uout is set to 1.2
                                       // times the stage-3 threshold (for example 0.40 gives 0.48)
                                       // and sent, and stage 7 follows. In stage 9 it means the
                                       // power-off alarm fired, so the run ends with that alarm
                                       // recorded as triggered.
                                       switch (iStep) {
                                           case 5:
                                               iStep = 7;
                                               Param5 = "сработала за " + mstime.ToString("0.00 c");
                                               Uout = proc.FullConvertFrom(Param3) * 1.2;
                                               boReadyRead_Ampl = true;
                                               startTime_ = DateTime.Now;
                                               Out_U_F1_Out1(dFtek, Uout, 0);
                                               break;
                                           case 9:
                                               Param6 = "сработала";
                                               boStartCheck = false;
                                               mu.boStopCheck = true;
                                               if (mu.boStart_Stop) mu.onStart(null, null);
                                               break;
                                           default:
                                               break; }
                                    }));

                                }
                            }
                            break;
                        // During step 5, a timeout signal from the timer sends the sequence to
                        // step 6, which records the alarm as failed.
                        case 902:
                            mu.Dispatcher.Invoke(new System.Action(() =>
                            {
                                // Ignored outside stage 5, so a late timeout cannot change another
                                // stage.
                                if (iStep != 5) return;
                                iStep = 6;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                startTime_ = DateTime.Now;
                            }));
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Text shown in tbK; command 80 sets it to a blank.
        /// </summary>
        public string Kоэф
        {
            get { return _kоэф; }
            set { _kоэф = value; proc.UpdateDataFrameworkElement(tbK); }
        }

        /// <summary>
        /// Sets boStopCheck so the loop exits at its next check, waits up to 100 ms for the worker,
        /// calls Abort on it and drops the reference.
        /// </summary>
        override public void RequestStopAllThread()
        {
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
            return;
        }
        
        private  bool _Start_Stop;
        /// <summary>
        /// Bound run state for the start button. onStart writes the backing field directly, so this
        /// setter's refresh does not run there.
        /// </summary>
        public  bool Start_Stop
        {
            get { return _Start_Stop; }
            set { _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        /// <summary>
        /// Worker thread running DoCheck; onStart creates a new one on each start.
        /// </summary>
        Thread ThreadCheck;

        private int _iStep;
        /// <summary>
        /// Current stage: 0 when idle, 1 to 9 while running, and 10 after stage 9 times out. The
        /// setter refreshes the backgrounds of tb2 to tb6 so the stage indicators follow it.
        /// </summary>
        public int iStep
        {
            get { return _iStep; }
            set { _iStep = value;
                proc.UpdateBGDataFrameworkElement(tb2); proc.UpdateBGDataFrameworkElement(tb3); proc.UpdateBGDataFrameworkElement(tb4); proc.UpdateBGDataFrameworkElement(tb5); proc.UpdateBGDataFrameworkElement(tb6); }
        }
        void SetBackground()
        {

        }
        /// <summary>
        /// Worker loop for a run. Each pass either idles while boStartCheck is clear, or decides
        /// whether a step is due and runs one stage synchronously on the UI thread. A step is due
        /// when boReadySend_Gen is set by a message or transition, or when the dTime timeout forces
        /// it. Stages that break out of the switch reach a common tail that applies Ustep and
        /// restarts the timer; stages that return skip that tail.
        /// </summary>
        public void DoCheck()
        {
            var mu = this;
            // One-shot flags, so that stages 5 and 9 set up their output and timer only on their
            // first pass.
            Boolean boFirstStart5 = true;
            Boolean boFirstStart9 = true;
            // Seconds allowed before a step is forced or a stage times out; starts at dTt.
            double dTime=dTt;
            startTime_ = DateTime.Now;
            while (! boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20,50,false);
                    startTime_ = DateTime.Now;
                }
                else
                {
                    // Stage 7 always uses the 1 s interval, dropping the 25 s timeout left over
                    // from stage 5.
                    if (iStep == 7) dTime = dTt;
                    TimeSpan runTime = DateTime.Now - startTime_;
                    // Forced step. With dTime at 1 and startTime_ 1.2 s ago, the next pass runs a
                    // stage even though no message arrived.
                    if (!StopAutoVGen && ((runTime.TotalMilliseconds / 1000.0) > dTime))
                    { boReadySend_Gen = true; boReadyRead_Ampl = false; }                   
                    if (! boReadySend_Gen)
                        proc.ThreadSleep(40,50,false);
                    else
                    {
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Cleared before the stage runs, so a stage runs again only when
                            // something sets the flag back.
                            boReadySend_Gen = false;
                            switch (iStep)
                            {
                                case 0:
                                    return;
                                // Stage 1 waits for D1 to read 1, asking the operator to press
                                // Пуск on the front panel while it reads 0. Cancel stops the run
                                // and OK keeps waiting. Once D1 reads 1, stage 2 begins.
                                case 1:
                                    if (iCount < 5) { iCount++; return; }
                                    else
                                    {
                                        iCount = 0;
                                        if (D1 == 0x00)
                                        {
                                            boStartCheck = false;
                                            if (MessageBoxResult.Cancel == MessageBox.Show("нажмите 'Пуск' на передней лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK))
                                            {
                                                boReadySend_Gen = false;
                                                boReadyRead_Ampl = false;
                                                onStart(null, null);
                                                return;
                                            }
                                            iCount = 0;
                                            boStartCheck = true;
                                            iCount = 0;
                                        }
                                        else
                                        {
                                            iCount = 0;
                                            iStep = 2;
                                        }
                                    }
                                    startTime_ = DateTime.Now;
                                    return;
                                // Stage 2 raises the voltage by 0.1 per step while D1 reads 1.
                                // When D1 reads 0, stage 3 begins and lowers the voltage by 0.01
                                // per step.
                                case 2:
                                    if (iCount < 5) { iCount++; return; }
                                    else
                                    {
                                        iCount = 0;
                                        if (D1 == 0x01)
                                        {
                                            Ustep = 0.1;
                                        }
                                        else
                                        {
                                            iStep++; Ustep = -0.01;
                                        }
                                    }
                                    break;
                                // Stage 3 keeps lowering while D1 reads 0. When D1 reads 1, the
                                // warning alarm is recorded as fired, its threshold is saved in
                                // Param3 and Param4, and stage 4 raises the voltage by 0.5 per
                                // step.
                                case 3:
                                    if (iCount < 5) { iCount++; return; }
                                    else
                                    {
                                        iCount = 0;
                                        if (D1 == 0x00)
                                        {
                                            Ustep = -0.01;
                                        }
                                        else
                                        {
                                            Param2 = "сработала"; Param3 = Uizm.ToString();  Param4 = UizmdB.ToString();
                                            Ustep = 0.5;
                                            iStep++;
                                        }
                                    }
                                    break;
                                // Stage 4 keeps raising while D1 reads 1. When D1 drops to 0, it
                                // moves to stage 5 with a 25 s timeout and Ustep 0, configures the
                                // timer's start and stop conditions with 60/113 and 60/114, starts
                                // the timer with 60/901, and makes the next step due.
                                case 4:
                                    if (iCount < 5) { iCount++; return; }
                                    else
                                    {
                                        iCount = 0;
                                        if (D1 == 0x01)
                                        {
                                            Ustep = 0.5;
                                        }
                                        else
                                        {
                                            dTime = 25;
                                            iStep++;
                                            boFirstStart5 = true;
                                            Ustep = 0.0;
                                            boGetTime = false;
                                            MSec_Param mSec_Param = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
                                            Byte byNumFunc = 6;
                                            // byNumFunc is fixed at 6, so only case 6 runs: the
                                            // start condition gets bType 2 and keeps bNumKontakt 2
                                            // and bSost 3 from the initializer.
                                            switch (byNumFunc)
                                            {
                                                case 0: mSec_Param.bSost = 3; mSec_Param.bNumKontakt = 1; mSec_Param.bType = 0; break;
                                                case 1: mSec_Param.bSost = 3; mSec_Param.bNumKontakt = 2; mSec_Param.bType = 0; break;
                                                case 2: mSec_Param.bSost = 3; mSec_Param.bNumKontakt = 1; mSec_Param.bType = 1; break;
                                                case 3: mSec_Param.bSost = 3; mSec_Param.bNumKontakt = 2; mSec_Param.bType = 1; break;
                                                case 4: mSec_Param.bType = 3; break;
                                                case 5: mSec_Param.bType = 4; break;
                                                case 6: mSec_Param.bType = 2; break;
                                            }
                                            SendMsg(60, 113, mSec_Param);
                                            Byte byNumFunc2 = 1;
                                            MSec_Param mSec_Param2 = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
                                            // byNumFunc2 is 1, so the stop condition keeps the
                                            // same bSost 3, bNumKontakt 2 and bType 0 as its
                                            // initializer.
                                            switch (byNumFunc2)
                                            {
                                                case 0: mSec_Param2.bSost = 3; mSec_Param2.bNumKontakt = 1; mSec_Param2.bType = 0; break;
                                                case 1: mSec_Param2.bSost = 3; mSec_Param2.bNumKontakt = 2; mSec_Param2.bType = 0; break;
                                            }

                                            SendMsg(60, 114, mSec_Param2);

                                            SendMsg(60, 901);
                                            boStartCheck = true;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }
                                    }
                                    break;
                                // On its first pass stage 5 sets the output to 0 and sends it.
                                // Later passes wait up to dTime (25 s) for a measured time, which
                                // ReceiveMsg turns into stage 7. If no time arrives before the
                                // timeout, stage 6 follows.
                                case 5:
                                    if (boFirstStart5)
                                    {
                                        boFirstStart5 = false;
                                        
                                        boReady = true;
                                        boReadySend_Gen = false; startTime_ = DateTime.Now;
                                        Uout = 0.0;
                                        boReadyRead_Ampl = true; startTime_ = DateTime.Now;
                                        Out_U_F1_Out1(dFtek, Uout, 0);
                                    }
                                    else
                                    {
                                        if ((runTime.TotalMilliseconds / 1000.0) > dTime)
                                        {
                                            boFirstStart5 = true;
                                            dTime = dTt;
                                            iStep = 6;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            startTime_ = DateTime.Now;
                                            return; 
                                        }
                                        else { boReadySend_Gen = false; boReadyRead_Ampl = true; }
                                    }
                                    return;
                                // Stage 6 handles an alarm that did not fire: the output goes to
                                // 0, the loop stops, the failure is recorded and reported, and the
                                // run is switched off.
                                case 6:
                                    dTime = dTt;
                                    Uout = 0.0;
                                    mu.boStopCheck = true;
                                    boStartCheck = false;
                                    Param5 = "не сработала";
                                    boStartCheck = false;
                                    MessageBox.Show("Аварийная сигнализация, пропадание КС не сработала. Проверьте схему подключения",
                                    "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                                    if (mu.boStart_Stop) mu.onStart(null, null);
                                    return;
                                // Stage 7 runs with the output at 1.2 times the threshold. It
                                // waits for D2 to read 0, asking for Пуск while it reads 1; Cancel
                                // stops the run. Once D2 reads 0, stage 8 begins.
                                case 7:
                                    if (iCount < 5) { iCount++; return; }
                                    else
                                    {
                                        iCount = 0;
                                        if (D2 == 0x01)
                                        {
                                            boStartCheck = false;
                                            if (MessageBoxResult.Cancel == MessageBox.Show("нажмите 'Пуск' на передней лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK))
                                            {
                                                boReadySend_Gen = false;
                                                boReadyRead_Ampl = false;
                                                onStart(null, null);
                                                
                                                return; 
                                            }
                                            iCount = 0;
                                            boStartCheck = true;
                                            iCount = 0;
                                        }
                                        else
                                        {
                                            iCount = 0;
                                            iStep = 8;
                                        }
                                    }
                                     startTime_ = DateTime.Now;
                                   
                                    return;
                                // Stage 8 asks the operator to switch the unit's power off; Cancel
                                // stops the run. On OK it moves to stage 9 with a 15 s timeout and
                                // sets up the timer as stage 4 does, except that the stop
                                // condition's bSost is 0.
                                case 8:
                                    boStartCheck = false;
                                    dTime = dTt;
                                    if (MessageBoxResult.Cancel == MessageBox.Show("Выключите УПК-Ц переключателем ПИТАНИЕ и нажмите ОК", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK))
                                    {
                                        boReadySend_Gen = false;
                                        boReadyRead_Ampl = false;
                                        onStart(null, null);
                                        return;
                                    }
                                    iStep++;
                                    dTime = 15;
                                    boFirstStart9 = true;
                                    iCount = 0; boStartCheck = true; iCount = 0;
                                    Ustep = 0.0;
                                    boGetTime = false;
                                    MSec_Param mSec_Param9 = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
                                    Byte byNumFunc9 = 6;
                                    switch (byNumFunc9)
                                    {
                                        case 0: mSec_Param9.bSost = 3; mSec_Param9.bNumKontakt = 1; mSec_Param9.bType = 0; break;
                                        case 1: mSec_Param9.bSost = 3; mSec_Param9.bNumKontakt = 2; mSec_Param9.bType = 0; break;
                                        case 2: mSec_Param9.bSost = 3; mSec_Param9.bNumKontakt = 1; mSec_Param9.bType = 1; break;
                                        case 3: mSec_Param9.bSost = 3; mSec_Param9.bNumKontakt = 2; mSec_Param9.bType = 1; break;
                                        case 4: mSec_Param9.bType = 3; break;
                                        case 5: mSec_Param9.bType = 4; break;
                                        case 6: mSec_Param9.bType = 2; break;
                                    }
                                    SendMsg(60, 113, mSec_Param9);
                                    Byte byNumFunc10 = 1;
                                    MSec_Param mSec_Param10 = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
                                    // byNumFunc10 is 1, so the stop condition becomes bSost 0,
                                    // bNumKontakt 2, bType 0.
                                    switch (byNumFunc10)
                                    {
                                        case 0: mSec_Param10.bSost = 3; mSec_Param10.bNumKontakt = 1; mSec_Param10.bType = 0; break;
                                        case 1: mSec_Param10.bSost = 0; mSec_Param10.bNumKontakt = 2; mSec_Param10.bType = 0; break;
                                    }

                                    SendMsg(60, 114, mSec_Param10);

                                    SendMsg(60, 901);
                                    boStartCheck = true;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    break;
                                // On its first pass stage 9 re-sends the current output through
                                // ReceiveMsg with no increment. Later passes wait up to 15 s. A
                                // measured time ends the run from ReceiveMsg with the alarm
                                // recorded as triggered. On timeout, iStep becomes 10 and the
                                // result comes from D2: 0 means the alarm failed, 1 means it
                                // fired.
                                case 9:

                                    if (boFirstStart9)
                                    {
                                        dTime = 15;
                                        boFirstStart9 = false;
                                        boReady = true;
                                        boReadySend_Gen = false; startTime_ = DateTime.Now;
                                        boReadyRead_Ampl = true; startTime_ = DateTime.Now;
                                        ReceiveMsg(100000, 24);
                                    }
                                    else
                                    {
                                        if ((runTime.TotalMilliseconds / 1000.0) > dTime)
                                        {
                                            boFirstStart9 = true;
                                            dTime = dTt;
                                            mu.boStopCheck = true;
                                            boStartCheck = false;
                                            iStep++;
                                            if (D2 == 0x00)
                                            {
                                                Param6 = "не сработала";
                                                MessageBox.Show("Аварийная сигнализация, выключение питания не сработала. Проверьте схему подключения", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                                            }
                                            else
                                                Param6 = "сработала";
                                            if (mu.boStart_Stop) mu.onStart(null, null);
                                            return;
                                        }
                                        boReadySend_Gen = false;
                                        boReadyRead_Ampl = true;
                                    }
                                    return;
                                default:
                                    break;
                            }
                            // Reached after stages 2, 3, 4 and 8, and for any stage value without
                            // a case. At 10 or more the run is switched off.
                            if (iStep >= StepMax) { 
                                onStart(null, null);mu.boStopCheck = true; return; }

                            // Stages up to 4 apply Ustep through the voltage-step handler, which
                            // sends the new level or ends the run when it leaves the range.
                            if (iStep <= 4)
                            {
                                ReceiveMsg(100000, 24, Ustep);
                                if (Uout > Umax || Uout < Umin || iStep >= StepMax) 
                                {
                                    onStart(null, null);
                                    mu.boStopCheck = true;
                                    return; 
                                }
                            }
                            // Counts the send and restarts the timer, so the next forced step
                            // comes dTime seconds from now.
                            ++ui32_GenSend;
                            ++ui32_MultSendGet;
                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the run. Starting validates the frequencies, captures the initial D1 and D2
        /// states, launches DoCheck and waits up to 5 s for the thread to be alive. It then resets
        /// the results, starts output 1 at dFtek, enables input reporting and sets stage 1.
        /// Stopping clears the flags, stops the worker, inputs and output, and resets the displays.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // Controls that change the setup are disabled for the whole run and enabled again when
            // it stops.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = нач_условия1.IsEnabled = нач_условия.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            tbUout.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            ___Label___КНОПКА_ПУСК.Visibility = System.Windows.Visibility.Hidden;
            iCount = 0;
            
            bCount = 0;
            if (boStart_Stop)
            { if (!CheckFreqs()) { onStart(null, null); return; }
                SetParamRetom(null);
                boReady = false;

                D1_b = (Byte)((inD1.IsChecked == true) ? 1 : 0);
                D1_e = (Byte)((inD1.IsChecked == true) ? 0 : 1);
                D2_b = (Byte)((inD2.IsChecked == true) ? 1 : 0);
                D2_e = (Byte)((inD2.IsChecked == true) ? 0 : 1);
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();

                // The wait spins without sleeping, writing a console line on each pass, until the
                // thread is alive or 5 s have passed.
                double dWait = 5;//секунд
                DateTime start = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan runTime = DateTime.Now - start;
                    if (runTime.TotalMilliseconds / 1000.0 > dWait)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    else
                        Console.WriteLine(@"CDrvRetom: Ждём запуска thread циклич check11...");
                }
                // Setup runs only if the worker actually started. Otherwise the run flag stays set
                // with no stage active.
                if (ThreadCheck.IsAlive)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;
                    Param2 = Param3 = Param4 = Param5 = Double.MinValue.ToString(CultureInfo.InvariantCulture);
                    // Every result shows "не изм." until its stage writes it.
                    Param2 = Param3 = Param4 = Param5 = Param6 = "не изм.";
                    Ustep = UstepH;
                    Fout = dFtek = Fкч;
                    StartOut1(dFtek, Uout, 1, 0, 0);
                    Digital_IN_AutoSendDataToComputer(true);
                    StartIn2(1, 3, 0, 0, (Byte)(3), true); //запускаем анализ состояния входов
                    SendMsg(80, 901);
                    // iStep, boStartCheck and StopAutoVGen are set last, so the already-running
                    // worker starts stage 1 only once outputs and input monitoring are configured.
                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
            }
            else
            {
                // Stop branch. Flags are cleared before RequestStopAllThread, so the worker's loop
                // exits at its next check.
                boD2 = boD1 = false;
                btnSave.IsEnabled = false;
                ___Label___КНОПКА_ПУСК.Visibility = System.Windows.Visibility.Hidden;
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                StopOut1();
                UizmdB = Uizm = Double.MinValue;
                Uout = 0.5;
                StopAutoVGen = true;
            }
        }
        private bool _boD1;
        /// <summary>
        /// Bound state of inD1. The initial-state handlers set it only while the checkbox object
        /// does not yet exist.
        /// </summary>
        public bool boD1
        {
            get { return _boD1; }
            set { _boD1 = value; proc.UpdateDataFrameworkElement(inD1); }
        }
        private bool _boD2;
        public bool boD2
        {
            get { return _boD2; }
            set { _boD2 = value; proc.UpdateDataFrameworkElement(inD2); }
        }
        /// <summary>
        /// Initial state 1 expects both inputs on. While inD1 or inD2 is still null, the bound
        /// property is set instead of the checkbox.
        /// </summary>
        private new void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null) { inD1.IsChecked = true; }
            else { boD1 = true; }
            if (inD2 != null) { inD2.IsChecked = true; }
            else { boD2 = true; }
        }

        /// <summary>
        /// Initial state 2 sets the same checkbox states as state 1 and differs only in bSost.
        /// </summary>
        private new void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) { inD1.IsChecked = true; }
            else { boD1 = true; }
            if (inD2 != null) { inD2.IsChecked = true; }
            else { boD2 = true; }
        }
        /// <summary>
        /// Initial state 3 expects D1 off and D2 on.
        /// </summary>
        private new void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) { inD1.IsChecked = false; }
            else { boD1 = false; }
            if (inD2 != null) { inD2.IsChecked = true; }
            else { boD2 = true; }
        }
        int bSost = 1;

        private void scrollU_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void scrollU_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void scrollU_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
        }

        private void scrollU_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
        }

        private void scrollU_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        /// <summary>
        /// Normalises a typed voltage when the box loses focus. The text is parsed back through the
        /// binding's converter, clamped to [0, MAX_U_GEN_1], and reformatted into the box. Any
        /// missing piece (source, binding, converter, or a non-double result) leaves the text as
        /// typed. Example: a value above the maximum is replaced by the maximum.
        /// </summary>
        private void tbUout_LostFocus(object sender, RoutedEventArgs e)
        {
            if (e == null || e.Source == null) return;
            var tbout = (TextBox)e.Source;
            var ss = ((TextBox)e.Source).Text;
            Binding b = BindingOperations.GetBinding(tbout, TextBox.TextProperty);
            if (b == null) return;
            System.Windows.Data.IValueConverter converter = b.Converter;
            if (converter == null) return;
            var convertedBack = converter.ConvertBack(ss, null, b.ConverterParameter, b.ConverterCulture);
            var cb = convertedBack as double?;
            if (!cb.HasValue) return;
            double dVal = CheckMinMaxU(cb.Value);
            var str = converter.Convert(dVal, null, b.ConverterParameter, b.ConverterCulture) as string;
            if (str == null) return;
            tbout.Text = str;
            e.Source = tbout;
        }
        /// <summary>
        /// Clamps to [min, MAX_U_GEN_1]. The upper bound is applied first, so if min exceeds the
        /// maximum, min wins. Example: -0.2 with the default min becomes 0.
        /// </summary>
        private double CheckMinMaxU(double aa, double min = 0.0)
        {
            if (aa > Constants.MAX_U_GEN_1) aa = Constants.MAX_U_GEN_1;
            if (aa < min) aa = min;
            return aa;
        }

        private void tbUout_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        private void tbUout_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        private void tbUout_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private double _ustepout;
        /// <summary>
        /// The setter raises the change notification under the name "scrollUstep", not under this
        /// property's own name.
        /// </summary>
        public double Ustepout
        {
            get { return _ustepout; }
            set { _ustepout = value;
                NotifyPropertyChanged("scrollUstep");
            }
        }
        private double _scUstepout;
        /// <summary>
        /// Stores the value without raising any change notification.
        /// </summary>
        public double scUstepout
        {
            get { return _scUstepout; }
            set { _scUstepout = value; 
            }
        }

        /// <summary>
        /// Saving overwrites the warning threshold (Param3 in V, Param4 in dB) with the current
        /// live reading, replacing the step-3 threshold result.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Both values are formatted with the current culture, the same way stage 3 stores the
            // threshold.
            Param3 = Uizm.ToString();
            Param4 = UizmdB.ToString();
        }


    }
}
