/*
 * Runs a WPF measurement window that reacts to messages delivered to ReceiveMsg. RMS voltage and
 * frequency readings from the ADC slot update Uizm and Fizm. Digital-input messages from the
 * client slot update the D1/D2 indicators, and once D1 is set and the voltage has held steady, the
 * reading is recorded as the current step's parameter. onStart toggles the run, resets readings
 * and sends start-up messages. bStep (-1 idle, 0..iStepMax active) gates both the handlers and the
 * button states. UI-bound values are changed through Dispatcher.Invoke, while volatile flags such
 * as boStart_Stop, boStartCheck and boStopCheck are shared with the DoCheck polling loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using DrvRetHF64;
using proc_func_const;


namespace R64_PVZU_E
{
    /// <summary>
    /// Interaction logic for check_08_NO_SEL.xaml
    /// </summary>
    public partial class check_08_NO_SEL : CheckMain
    {
        /// <summary>
        /// Command code matched under the ADC slot in ReceiveMsg to take a frequency reading
        /// instead of an RMS one.
        /// </summary>
        private const long CMD_MEASURE_FREQ = 72;

        /// <summary>
        /// Highest valid step index; GoNextStep and onNext stop the test when bStep goes outside
        /// 0..iStepMax.
        /// </summary>
        private const byte iStepMax = 2;
        private double _Uizm;
        /// <summary>
        /// double.MinValue marks "no reading yet" (constructor, start, stop and every step change).
        /// The setter refreshes tbUizm so the bound text follows the value.
        /// </summary>
        public double Uizm
        {
            get
            {
                return _Uizm;
            }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        private double _Uост;
        /// <summary>
        /// Stored only, with no control refresh; it is reset together with Uizm.
        /// </summary>
        public double Uост
        {
            get
            {
                return _Uост;
            }
            set
            {
                _Uост = value;
            }
        }
        private double _Fizm;
        /// <summary>
        /// The setter refreshes tbFizm. The value starts from the base Fprd in the constructor and
        /// in SetParam, until a frequency message replaces it.
        /// </summary>
        public double Fizm
        {
            get
            {
                return _Fizm;
            }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm);
            }
        }

        private double _Iizm;
        public double Iizm
        {
            get
            {
                return _Iizm;
            }
            set
            {
                _Iizm = value; 

            }
        }
        double dFtek;
        private double _Uout;
        /// <summary>
        /// Output level used by the D1 handler: a step is recorded only while Uout exceeds 5 *
        /// Ustep (10 with Ustep = 2). It is then reset to 0 and sent with CMD_AMPL_SET_UROV, and
        /// double.MinValue means stopped.
        /// </summary>
        public double Uout
        {
            get
            {
                return _Uout;
            }
            set
            {
                _Uout = value;
            }
        }
        /// <summary>
        /// Bits taken from the digital-input byte in ReceiveMsg and read again inside Dispatcher
        /// callbacks, hence volatile.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;

        private double Umin = proc_func_const.Constants.MIN_U_GEN_2_DC;
        private double Umax = proc_func_const.Constants.MAX_U_GEN_2_DC;
        private double Ustep = 2;
        double dUmin = 110;

        private System.Windows.Media.SolidColorBrush BG_Active_Step = System.Windows.Media.Brushes.Red;
        private System.Windows.Media.SolidColorBrush BGlv = System.Windows.Media.Brushes.AliceBlue;

        private bool _Start_Stop;
        /// <summary>
        /// Running flag tested by every message handler; _Start_Stop mirrors it for the Start_Stop
        /// binding.
        /// </summary>
        private volatile bool boStart_Stop;
        //================================================================================

        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake pair for DoCheck: boReadySend_Gen is raised by the timeout and consumed on the
        /// UI thread, which then raises boReadyRead_Ampl.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        private double StepU = 1;
        private Thread ThreadCheck;
        /// <summary>
        /// boStopCheck ends the DoCheck loop. boStartCheck pauses it without ending it and is
        /// cleared while the D1 handler is confirming a stable voltage.
        /// </summary>
        private volatile bool boStopCheck;
        private volatile bool boStartCheck;
        /// <summary>
        /// Time base for the DoCheck timeout; it is restamped while paused so the wait counts only
        /// armed time.
        /// </summary>
        private DateTime startTime_;

        private double Fкч;
        private volatile bool bMsecGo;
        /// <summary>
        /// Reference voltage for the stability ratio; a negative value means none yet, and the next
        /// RMS reading then captures one.
        /// </summary>
        private double Upred = -1;

        /// <summary>
        /// The Uizm and Fizm setters touch tbUizm and tbFizm, so they are assigned only after
        /// InitializeComponent has created those controls. Uout has no such setter and can be set
        /// earlier. bStep = -1 leaves the window idle with Back, Next and Save disabled.
        /// </summary>
        public check_08_NO_SEL()
        {
            this.DataContext = this;
            _Param = new string[300];
            Uout = double.MinValue;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Uizm = Iizm = double.MinValue;
            Fizm = Fprd;
            Upred = -1;
            Uout = double.MinValue;
            this.bStep = -1;             
            SetEnableDisableButton();
        }


        /// <summary>
        /// Chains to the default constructor first so the controls exist before the mediator can
        /// deliver messages, then marks the window as not running.
        /// </summary>
        public check_08_NO_SEL(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;              
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = this.Result = true;
            Close();
        }

        /// <summary>
        /// The base class sees every message. This window acts only while visible, and the
        /// per-command checks below also require a run in progress and an active step.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2,
            object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible)
            {
                return;
            }
            TypeCode Type1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode Type2 = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode Type3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                // Приём данных АЦП
                case proc_func_const.Constants.SLOT_ADC_1:
                    {
                        // An RMS reading arrives either as a UInt64 raw value, converted as the
                        // square root of value divided by the ADC divisor, or as a ready double.
                        // Any other type leaves double.MinValue. Inside this case the message is
                        // always SLOT_ADC_1, so the ADC1 divisor applies.
                        if (command == proc_func_const.Constants.CMD_MEASURE_ADC_RMS)
                        {
                            if (IsVisible && boStart_Stop && bStep >= 0 && oParam1 != null)
                            {
                                double _dU = double.MinValue;
                                if (oParam1 != null)
                                {
                                    if (Type1 == TypeCode.UInt64)
                                    {
                                        ulong _ui64 = (ulong)oParam1;
                                        _dU = message == proc_func_const.Constants.SLOT_ADC_1 ?
                                            Math.Sqrt(_ui64 / proc_func_const.Constants.DIV_RMS_ADC1) :
                                            Math.Sqrt(_ui64 / proc_func_const.Constants.DIV_RMS_ADC2);
                                    }
                                    if (Type1 == TypeCode.Double)
                                    {
                                        _dU = (double)oParam1;
                                    }
                                }

                                // Upred takes the previous Uizm when unset or after six further
                                // readings, so it is refreshed every seventh reading and lags the
                                // newest value. If the previous Uizm was still double.MinValue,
                                // Upred stays negative and the next reading refreshes it again.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (iCountU > 5 || Upred < 0)
                                    {
                                        Upred = Uizm;
                                        iCountU = 0;
                                    }
                                    else
                                        iCountU++;
                                    Uizm = _dU;
                                }));
                            }
                        }
                        else if (command == CMD_MEASURE_FREQ)
                        {
                            // A byte array has TypeCode.Object. Indices 3 to 6 are read, hence the
                            // length check; bytes 3–4 and 5–6 are paired into two 16-bit words and
                            // joined by proc.MakeUInt32 into the count shown as Fizm. A double is
                            // shown as is.
                            if (IsVisible && boStart_Stop && bStep >= 0 && oParam1 != null)
                            {
                                if (Type1 == TypeCode.Object)
                                {
                                    byte[] _bData = (byte[])oParam1;
                                    if (_bData.Length > 6)
                                    {
                                        ushort _w1 = proc.MakeUInt16(_bData[4], _bData[3]);
                                        ushort _w2 = proc.MakeUInt16(_bData[6], _bData[5]);
                                        uint N = proc.MakeUInt32(_w2, _w1);
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            Fizm = N;
                                        }));
                                    }
                                }
                                else if (Type1 == TypeCode.Double)
                                {
                                    double _dF = (double)oParam1;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        Fizm = _dF;
                                    }));
                                }
                            }
                        }

                        break;
                    }
                // A non-byte payload leaves _bIn at 0, so D1 and D2 both read 0. D1 and D2 are
                // taken from bit positions 1 and 2 via proc.GetBit.
                case proc_func_const.Constants.SLOT_CLIENT_1:
                    {
                        if (command == proc_func_const.Constants.CMD_IN_DIGIT)
                        {
                            if (oParam1 != null)
                            {
                                TypeCode TypeIn = Type.GetTypeCode(oParam1.GetType());
                                byte _bIn = 0;
                                if (TypeIn == TypeCode.Byte)
                                {
                                    _bIn = (byte)oParam1;
                                }

                                D1 = (byte)(proc.GetBit(_bIn, 1));
                                D2 = (byte)(proc.GetBit(_bIn, 2));

                                if (boStart_Stop)
                                {
                                    // boStart_Stop is checked again inside the callback because a
                                    // stop can run on the UI thread between the outer check and
                                    // this invoke.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = (D1 == 1) ? true : false;
                                            inD2.IsChecked = (D2 == 1) ? true : false;
                                        }
                                    }));
                                }

                                if (IsVisible && boStart_Stop && this.bStep >= 0)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // With D1 set and Uout above 5 * Ustep, five events must
                                        // first pass the stability test while DoCheck is paused.
                                        // The test accepts Uizm / Upred within 0.95..1.05: with
                                        // Upred 100, Uizm 103 counts, but 106 returns without
                                        // counting and without resetting iCount. The sixth event
                                        // records Uizm into parameter position bStep + 1, advances
                                        // the step, sends the zeroed level and resumes DoCheck.
                                        if ((D1 == 1) && Uout > 5 * Ustep)
                                        {
                                            if (iCount < 5)
                                            {
                                                boStartCheck = false;
                                                double dd = Uizm / proc.CheckZero(Upred, 1e-6);
                                                if (dd > 1.05 || dd < 0.95) { return; }

                                                iCount++;
                                                return;
                                            }
                                            iCount = 0;
                                            Uout = 0;

                                            SetStr(this.bStep, Uizm.ToString(), -1);

                                            UpdateLV();
                                            GoNextStep();
                                            SendMsg(proc_func_const.Constants.SLOT_SP, proc_func_const.Constants.CMD_AMPL_SET_UROV, Uout);
                                            boStartCheck = true;
                                        }
                                        else
                                        {
                                            // D1 clear or level too low: resume DoCheck and
                                            // restart the five-event count.
                                            boStartCheck = true;
                                            iCount = 0;
                                        }
                                    }));
                                }
                            }
                        }
                        break;
                    }
            }  // switch (message)


        }
        /// <summary>
        /// Sets the stop flag so DoCheck leaves its loop, allows 100 ms for it to finish, then
        /// aborts it. The reference is cleared, so a second call only sets the flag.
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
        /// onStart writes _Start_Stop and btnStartStop.IsChecked directly; this setter is the path
        /// that also refreshes the button's binding.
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
        /// Polls every few tens of milliseconds until boStopCheck is set. While armed, each 10 s
        /// without a send raises boReadySend_Gen. The UI-thread callback then clears it, counts the
        /// send in ui32_MultSendGet, raises boReadyRead_Ampl and restamps the timer, so about one
        /// cycle runs per 10 s of armed time.
        /// </summary>
        public void DoCheck()
        {
            double dTimeWait = 10.0;    // 10c
            startTime_ = DateTime.Now;

            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50, false);
                    startTime_ = DateTime.Now;
                    continue;
                }
                // Ждем готовности полученя параметров ПРД
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > dTimeWait)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                if (boReadySend_Gen == false)
                {
                    proc.ThreadSleep(40, 50, false);
                    continue;
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                }
                ));
            }
        }
        
        /// <summary>
        /// Called from the D1 handler on the UI thread. A step outside 0..iStepMax calls onStart,
        /// which flips a running test to stopped (it would start an idle one). Otherwise the
        /// readings are cleared and Upred is set to -1, so stability checking starts fresh for the
        /// new step.
        /// </summary>
        private void GoNextStep()
        {
            bStep = this.SetNextStep(this.bStep);     // setting next test step
            if ((this.bStep < 0) || (this.bStep > iStepMax))
            {
                // Прекращение теста
                onStart(null, null);              // onStart stop work
                this.bStep = -1;
                boStopCheck = true;
                Uост = Uizm = double.MinValue;
                return;
            }
            Uост = Uizm = double.MinValue;
            Upred = -1;
            proc.ThreadSleep(20, 50, false);
        }

        // Задание следующего шага измерения
        private int SetNextStep(int b)
        {
            // The incoming step is ignored: the result is 0, so onStart, GoNextStep and onNext all
            // land on step 0.
            b = 0;
            return b;
        }

        /// <summary>
        /// iCount counts stable D1 events toward the five needed; iCountU counts RMS readings since
        /// Upred was last refreshed.
        /// </summary>
        private int iCount = 0;
        private int iCountU = 0;
        private bool boMess = false;
        /// <summary>
        /// Toggles the run. Starting locks Ok, Cancel and the level group, clears readings and
        /// Upred, applies the input setting via StartIn1_U and sends the two ORION_PRO commands.
        /// Only after the step is set to 0 and the buttons are updated does it arm DoCheck, so
        /// handlers never see a half-reset state. Stopping unwinds the same state, ends the DoCheck
        /// loop, switches off digital-input auto-send and the input, and clears the indicators.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = (boStart_Stop);

            // Блокировать панель переключения уровней
            gb_Уровень.IsEnabled = !boStart_Stop;

            iCount = 0;
            boMess = false;

            bMsecGo = false;
            if (boStart_Stop)
            {
                Param1 = "не изм.";
                this.bStep = -1;
                boStopCheck = false;
                ClearLV();
                boStartCheck = false;
                Uост = Uizm = double.MinValue;
                Upred = -1;
                Uout = 0;
                // Установить 220
                StartIn1_U(1, 0, 3);

                SendMsg(proc_func_const.Constants.SLOT_ORION_PRO, proc_func_const.Constants.CMD_BATCH_ASK2);
                SendMsg(proc_func_const.Constants.SLOT_ORION_PRO, proc_func_const.Constants.WM_BLOCK);

                bStep = SetNextStep(-1);
                SetEnableDisableButton();
                boStartCheck = true;
            }
            else
            {
                bStep = -1;
                Uout = double.MinValue;

                bMsecGo = false;

                bStep = -1;
                SetEnableDisableButton();
                boStartCheck = false;
                boStopCheck = true;
                ((WindowPribor)this).RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Uост = Uizm = double.MinValue;
                Upred = -1;
                UpdateListView();
            }
        }
        
        /// <summary>
        /// After the base stores the data, Fizm is reset from the base Fprd.
        /// </summary>
        public override void SetParam (PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            Fizm = Fprd;
        }
        
        public void UpdateLV()
        {
        }
        public void ClearLV()
        {
        }
        /// <summary>
        /// A twoindex of -1 or 1 writes str to parameter position index + 1 (step 0 goes to
        /// position 1); other values write nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            uint _bIdxPos;
            if (twoindex == -1)
            {
                _bIdxPos = (uint)(1 + index);
                SetParam(_bIdxPos, str);
            }
            else if (twoindex == 0)
            {

            }
            else if (twoindex == 1)
            {
                _bIdxPos = (uint)(1 + index);
                SetParam(_bIdxPos, str);
            }
        }
        public override PVZU_E_Param_and_Result GetParam()
        {
            return base.GetParam();
        }

        /// <summary>
        /// Depth-first search of the visual tree using an explicit stack; the last child is pushed
        /// last and so visited first. Each match found while bSkip is above zero is passed over and
        /// decrements it, so bSkip = 1 returns the second match in that order. Returns null if
        /// there are too few matches.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root as FrameworkElement);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                    {
                        return current;
                    }
                    bSkip--;
                }
                int childrenCount = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push(child as FrameworkElement);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same traversal as FindByName, returning the first match.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root as FrameworkElement);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    return current;
                }
                int childrenCount = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push(child as FrameworkElement);
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Visits the whole tree. Among TextBoxes with the given name, the first _bStep_ matches in
        /// traversal order turn transparent, and every later one turns light green. The last green
        /// one is returned: with _bStep_ = 1 and matches A, B, C, A becomes transparent, B and C
        /// become green, and C is returned.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement elem = null;
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root as FrameworkElement);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    if (current is TextBox)
                    {
                        if (_bStep_ == 0)
                        {
                            elem = current;
                            (current as TextBox).Background = Brushes.LightGreen;
                        }
                        else
                        {
                            (current as TextBox).Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }
                int childrenCount = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push(child as FrameworkElement);
                    }
                }
            }
            return elem;
        }
        private void BindConv()
        {
        }
        /// <summary>
        /// A Binding cannot be changed once in use, so a new one is built from the existing Text
        /// binding with the new ConverterParameter and set in its place. Only the properties listed
        /// are carried over. Nothing happens if the box or its binding is missing.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) { return; }

            System.Windows.Data.Binding bnd = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (bnd == null) { return; }
            System.Windows.Data.Binding b = new System.Windows.Data.Binding()
            {
                Path = bnd.Path,
                Converter = bnd.Converter,
                ConverterParameter = convParam,
                ElementName = bnd.ElementName,
                Mode = bnd.Mode,
                UpdateSourceTrigger = bnd.UpdateSourceTrigger,
                FallbackValue = bnd.FallbackValue
            };

            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
        }
        private void UpdateListView()
        {
        }

        /// <summary>
        /// bStep &lt; 0 disables Back, Next and Save; bStep 0 disables only Back. Ok and Cancel are
        /// disabled whenever a step is active or a run is in progress, so the dialog can close only
        /// when idle.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool _btnBack, _btnNext, _btnSave, _btnOk, _btnCancel;

            _btnBack = _btnNext = _btnSave = _btnOk = _btnCancel = true;
            if (bStep < 0)
            {
                _btnSave = _btnNext = _btnBack = false;
            }
            else if (bStep == 0)
            {
                _btnBack = false;
            }

            btnBack.IsEnabled = _btnBack;
            btnNext.IsEnabled = _btnNext;
            btnSave.IsEnabled = _btnSave;
            if (bStep >= 0 || boStart_Stop)
            {
                _btnOk = false;
                _btnCancel = false;
            }
            btnOk.IsEnabled = _btnOk;
            btnCancel.IsEnabled = _btnCancel;
        }
        /// <summary>
        /// Steps back but never below 0, and only refreshes the buttons.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (this.bStep > 0) { this.bStep--; }

            SetEnableDisableButton();
        }
        /// <summary>
        /// Like GoNextStep, but the buttons are refreshed before the range test, and the readings
        /// are not cleared when the step stays valid.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            this.bStep = this.SetNextStep(this.bStep);     // setting next test step
            SetEnableDisableButton();

            if ((this.bStep < 0) || (this.bStep > iStepMax))
            {
                // Прекращение теста
                onStart(null, null);              // onStart stop work
                this.bStep = -1;
                boStopCheck = true;
                Uост = Uizm = double.MinValue;
                return;
            }
        }
        /// <summary>
        /// Stores the current reading as text; with no reading this is double.MinValue formatted as
        /// a string.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            Param1 = Uizm.ToString();
        }

        /// <summary>
        /// -1 means idle; 0..iStepMax is the active step.
        /// </summary>
        public int bStep { get; set; }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Picks one of four radio buttons from Param33 by substring. "220" is tested before "110"
        /// and "24", so "~220 V" selects rb0 and "24 V" selects rb2. A null Param33 falls to n = 0
        /// and selects rb0.
        /// </summary>
        private void rb_Set()
        {
            bool check1 = false;
            bool check2 = false;
            bool check3 = false;
            bool check4 = false;
            int n = 0;
            if (Param33 != null)
            {

                if (Param33.IndexOf("220") != -1)
                {
                    n = 0;
                }
                else if (Param33.IndexOf("110") != -1)
                {
                    n = 1;
                }
                else if (Param33.IndexOf("24") != -1)
                {
                    n = 2;
                }
            }
            switch (n)
            {
                case 0: check1 = true; break;
                case 1: check2 = true; break;
                case 2: check3 = true; break;
                case 3: check4 = true; break;
                default: check1 = true; break;
            }
            rb0.IsChecked = check1;
            rb1.IsChecked = check2;
            rb2.IsChecked = check3;
            rb3.IsChecked = check4;
            rb_Click(null, null);
        }

        private void win_Check_08_NO_SEL_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
        }
        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Row list for this check; Isbinding starts false.
    /// </summary>
    public class PVZU_E_Param_Check_08_NO_SEL_R : List<ListParamProverka_Check_08_NO_SEL>
    {
        public bool Isbinding { get; set; }
        public PVZU_E_Param_Check_08_NO_SEL_R()
            : base()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Adds three rows numbered 1–3, each with cbC set to true and the remaining cells filled
        /// with spaces.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 2)
        {

            Add(new ListParamProverka_Check_08_NO_SEL(1, "НЕС", true, " ", " ", " "));
            Add(new ListParamProverka_Check_08_NO_SEL(2, "Г1", true, " ", " ", " "));
            Add(new ListParamProverka_Check_08_NO_SEL(3, "Г2", true, " ", " ", " "));
        }
    }

    /// <summary>
    /// One row of the check table. Columns 1–3 are read-only by default, and bg is true for even
    /// row numbers.
    /// </summary>
    public class ListParamProverka_Check_08_NO_SEL    
    {
        public bool Isbinding { get; set; }
        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        public ListParamProverka_Check_08_NO_SEL(
            byte _bNum, 
            string _Col_1, bool _cbC = false, 
            string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;

            bNum = _bNum;
            // Row 2 gets bg = true; rows 1 and 3 get false.
            bg = (bNum % 2) == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
