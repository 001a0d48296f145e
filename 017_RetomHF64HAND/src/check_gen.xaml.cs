/*
 * Drives a step-by-step generator check in a WPF dialog. Each checked row of lstw gives a
 * frequency (dCol_1) and a voltage (dCol_2), which are sent to the generator with Out_U_F1_Out1 or
 * StartOut1. Measured voltage, frequency and input states arrive through ReceiveMsg, and the
 * window applies them on the UI thread with Dispatcher.Invoke. A background thread running DoCheck
 * times each step, and timing replies store a result per row through SetStr and then advance with
 * GoNextStep. The UI thread, the message handler and the worker share state through volatile flags
 * (boStart_Stop, boStartCheck, boStopCheck, boReadySend_Gen) and through bStep. onStart must run
 * first: it creates the thread, picks the first checked row and starts the output, and a second
 * call tears the session down.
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


using proc_func_const;
using common_proc;
using common_sp;
using DrvRetHF64;
using System.Windows.Threading;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для check_gen.xaml
    /// </summary>
    public partial class check_gen : WinProv, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// 32 is the number of step indexes that SetStr maps to result slots (0 to 31).
        /// </summary>
        private const byte iStepMax = 32;
        #region Напряжение измеренное
        /// <summary>
        /// Напряжение измеренное
        /// </summary>
        private double _Uizm;
        /// <summary>
        /// A plain property with no UI refresh, unlike Fout and Uout; the setter only stores the
        /// value.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set { _Uizm = value; }
        }
        #endregion

        #region Частота генератора
        /// <summary>
        /// Частота генератора
        /// </summary>
        private double _Fizm;
        /// <summary>
        /// Backed by _Fizm; the setter calls proc.UpdateDataFrameworkElement(tbFout) so the bound
        /// text box picks up the new value.
        /// </summary>
        public double Fout
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }
        #endregion

        #region Ток измеренный
        /// <summary>
        /// Ток измеренный
        /// </summary>
        private double _Iizm;
        public double Iizm
        {
            get { return _Iizm; }
            set { _Iizm = value; }
        }
        #endregion

        #region Частота текущая (используется только в проверке!!!)
        /// <summary>
        /// Частота текущая (используется только в проверке!!!)
        /// </summary>
        private double dFtek;
        #endregion

        #region Уровень выдачи
        /// <summary>
        /// Уровень выдачи
        /// </summary>
        private double _Uout;
        /// <summary>
        /// Derived level shown in tbdBm0; Uout's setter recomputes it on every change.
        /// </summary>
        public double dBm0
        {
            get { return _dBm0_; }
            set
            {
                _dBm0_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbdBm0);
            }
        }

        private double _dBm0_;

        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                // Power into 75 Ω in milliwatts, in dB: 10·log10(U²·1000/75). For 3 V this is
                // 9·1000/75 = 120, giving ≈20.8 dBm; for 0.06 V it gives ≈−13.2 dBm. These match
                // the row labels built in SetParam. The squared value passes through
                // proc.CheckZero with a 1e-12 threshold before Log10.
                dBm0 = 10.0 * Math.Log10(proc.CheckZero(_Uout * _Uout, 1e-12) * 1000.0 / 75.0);
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }
        #endregion

        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

        private SolidColorBrush BG_Active_Step = Brushes.Red;
        private SolidColorBrush BGlv = Brushes.AliceBlue;
        /// <summary>
        /// Default constructor; the Mediator overload chains to it.
        /// </summary>
        public check_gen()
        {
            DataContext = this;
            // _Param gets its 300 entries before InitializeComponent builds the XAML and its
            // bindings.
            _Param = new string[300];
            InitializeComponent();

            sbRetomHFConnect = spButton;

            // Each time the list's item containers change state, StatusChangedEventHandler gets a
            // chance to call BindConv.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(this.StatusChangedEventHandler);

            // double.MinValue marks "no reading yet"; onStart writes the same marker back when a
            // session stops.
            Fout = Iizm = double.MinValue;
            Uizm = double.MinValue;
            Uout = double.MinValue;
            dBm0 = double.MinValue;
            // −1 means no row selected. With it, SetEnableDisableButton enables Ok and Cancel and
            // disables Back and Next.
            bStep = -1;
            SetEnableDisableButton();
        }

        /// <summary>
        /// Calls BindConv only while containers are being generated or have been generated, since
        /// the row controls do not exist before that.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null && (
                 lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated
                 || lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers
                 ))
            {
                BindConv();
            }
        }

        /// <summary>
        /// Registers the mediator and starts in the stopped state; the Start_Stop setter also
        /// refreshes btnStartStop.
        /// </summary>
        public check_gen(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        /// <summary>
        /// Sets both DialogResult and Result to true before closing.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Lets the base class process the message first, then ignores everything while the window
        /// is hidden.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) return;

            // Computed once for all branches. A byte[] payload gives TypeCode.Object and a null
            // payload gives Empty.
            TypeCode tipPara1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());


            switch (message)
            {
                // Message 0x79 runs two separate switches on the same command: the first handles
                // U1_RMS and the second handles SR_FOUT.
                case 0x79:
                    switch (command)
                    {
                        case (long)proc.CD1.U1_RMS:
                            // Readings are taken only while a session runs and the current step is
                            // not index 0.
                            if (IsVisible && boStart_Stop && bStep != 0)
                            {
                                double _dU__ = double.MinValue;
                                if (oParam1 != null)
                                {
                                    // A raw UInt64 becomes an RMS value as sqrt(raw / divisor).
                                    // Inside case 0x79 the ternary always picks DIV_RMS_ADC1.
                                    if (tipPara1 == TypeCode.UInt64)
                                    {
                                        UInt64 iData = Convert.ToUInt64(oParam1);
                                        double U1_RMS = Math.Sqrt(iData / (message == 0x79 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                        _dU__ = U1_RMS;

                                    }
                                    if (tipPara1 == TypeCode.Double)
                                    {
                                        _dU__ = Convert.ToDouble(oParam1);
                                    }
                                    // Any payload type other than UInt64 or Double still reaches
                                    // here, and Uizm then receives double.MinValue.
                                    Dispatcher.Invoke(new Action(delegate ()
                                    {
                                        Uizm = _dU__;
                                    }));
                                }
                            }
                            break;
                    }
                    switch (command)
                    {
                        case (long)proc.CD1.SR_FOUT:
                            if (IsVisible && boStart_Stop && bStep != 0)
                            {
                                if (oParam1 != null)
                                {
                                    if (tipPara1 == TypeCode.Object)
                                    {
                                        byte[] data = (byte[])oParam1;
                                        // Needs at least 7 bytes. Bytes 3–4 and 5–6 form two
                                        // 16-bit values, which proc.MakeUInt32 combines into the
                                        // frequency. A TypeCode.Object payload that is not a
                                        // byte[] makes the cast throw InvalidCastException.
                                        if (data.Length > 6)
                                        {
                                            UInt16 m3 = proc.MakeUInt16(data[4], data[3]);
                                            UInt16 m2 = proc.MakeUInt16(data[6], data[5]);
                                            UInt32 m1 = proc.MakeUInt32(m2, m3);

                                            Dispatcher.Invoke(new Action(delegate ()
                                            {
                                                Fout = m1;
                                            }));
                                        }
                                    }
                                    if (tipPara1 == TypeCode.Double)
                                    {
                                        double data1 = Convert.ToDouble(oParam1);

                                        Dispatcher.Invoke(new Action(delegate ()
                                        {
                                            Fout = data1;
                                        }));
                                    }

                                }
                            }
                            break;
                    }

                    break;
                case 0xa0:
                    switch (command)
                    {
                        // Answer to the START_2 request sent by um. It logs, arms boGetTime and
                        // asks the driver for the measured time.
                        case (long)proc.CD1.USO_AUTO_BIT_FOR_TIME_START_2:
                            Dispatcher.Invoke(new Action(delegate ()
                            {
                                SendMsg((long)wMessage.MESSAGE_RECEIVE_LOG_ADD_STRING, 1, "измерилось время, запрашиваем", null);
                                boGetTime = true;
                                SendMsg((long)wMessage.MESSAGE_TO_DRVRETHF64, (long)proc.CD1.USO_AUTO_SEND_TIME, null, null);
                            }));
                            break;
                        case (long)proc.CD1.USO_AUTO_SEND_TIME:
                            // boGetTime is checked and then cleared before use, so a reply that
                            // was not asked for, or a duplicate, is dropped.
                            if (tipPara1 == TypeCode.UInt64 && oParam1 != null && boGetTime)
                            {
                                boGetTime = false;
                                UInt64 uiTime = (UInt64)oParam1;
                                Dispatcher.Invoke(new Action(delegate ()
                                {
                                    // The time from proc.GetTimeMS is stored in the current row's
                                    // result slot. Timing stops and GoNextStep moves on to the
                                    // next checked row.
                                    double dTime = proc.GetTimeMS(uiTime, 0);
                                    SendMsg((long)wMessage.MESSAGE_RECEIVE_LOG_ADD_STRING, 1, String.Format("вход ПА{1}, время {0}", dTime, bStep + 1), null);
                                    SetStr(bStep, dTime.ToString());
                                    UpdateLV();
                                    boStartCheck = false;
                                    bMsecGo = false;
                                    GoNextStep();
                                }));
                            }
                            break;
                        // Runs on the UI thread and sleeps 1000 ms there before setting Fout = Fн
                        // + CommandFreq[bStep]. It then sets bMsecGo, which makes later um calls
                        // return early, and resends the output.
                        case (long)proc.CD1.SINTEZATOR:
                            Dispatcher.Invoke(new Action(delegate ()
                            {
                                if (CommandFreq != null && CommandFreq.Length > bStep)
                                {
                                    proc.ThreadSleep(1000);
                                    Fout = Fн + CommandFreq[bStep];
                                    bMsecGo = true;
                                    Out_U_F1_Out1(Fout, Uout);
                                }
                            }));
                            break;
                    }
                    break;
                case 0xbe:
                    switch (command)
                    {
                        // Bits 1 and 2 of a byte payload become D1 and D2. Any other payload type
                        // leaves b1 at 0, so both inputs read 0.
                        case (long)proc.CD1.USO_INDIKATOR:
                            if (oParam1 != null)
                            {
                                TypeCode tipPara = Type.GetTypeCode(oParam1.GetType());
                                byte b1 = 0;

                                if (tipPara == TypeCode.Byte) b1 = (byte)oParam1;
                                D1 = (byte)proc.GetBit(b1, 1);
                                D2 = (byte)proc.GetBit(b1, 2);

                                if (boStart_Stop)
                                {
                                    Dispatcher.Invoke(new Action(delegate ()
                                    {
                                        // Checked again inside the delegate, because the session
                                        // can stop between queuing and running, and the indicators
                                        // must stay cleared.
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = (D1 == 1) ? true : false;
                                            inD2.IsChecked = (D2 == 1) ? true : false;
                                        }
                                    }));
                                }

                            }
                        break;
                    }
                        break;
            }

        }

        /// <summary>
        /// Setting boStopCheck lets the DoCheck loop exit by itself. Join gives it up to 100 ms
        /// before Abort is called. The field is nulled so that the next onStart creates a fresh
        /// thread.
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
        /// Index into lstw.Items of the current row, or −1. It also serves as the SetStr slot index
        /// and the CommandFreq index.
        /// </summary>
        public int bStep { get; set; }

        /// <summary>
        /// Written by ReceiveMsg on the calling thread and read inside the dispatcher delegate,
        /// hence volatile.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;

        private Thread ThreadCheck;
        /// <summary>
        /// Ends the DoCheck loop once it is set.
        /// </summary>
        private volatile bool boStopCheck = false;
        /// <summary>
        /// Gates the step timer in DoCheck: while it is false the worker idles and keeps resetting
        /// startTime_.
        /// </summary>
        private volatile bool boStartCheck = false;
        /// <summary>
        /// Start of the current 30 s output window. Only DoCheck writes it.
        /// </summary>
        private DateTime startTime_;
        /// <summary>
        /// Set when a synthesizer step has been sent; um returns immediately while it is true.
        /// </summary>
        private volatile bool bMsecGo;


        /// <summary>
        /// Bound toggle state for btnStartStop. onStart writes _Start_Stop and
        /// btnStartStop.IsChecked directly instead of going through this property.
        /// </summary>
        public bool Start_Stop
        {
            get { return (_Start_Stop); }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        private bool _Start_Stop = false;
        /// <summary>
        /// The running flag read by the worker thread and by ReceiveMsg. It is toggled only in
        /// onStart.
        /// </summary>
        private volatile bool boStart_Stop;
        #region согласование
        /// <summary>
        /// Handshake counters and flags. DoCheck increments ui32_MultSendGet on each timeout, sets
        /// boReadySend_Gen when 30 s have passed, and sets boReadyRead_Ampl after zeroing the
        /// output.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        #endregion
        /// <summary>
        /// Worker loop: it polls every 20 ms while timing is off, and every 40 ms while a step is
        /// running. startTime_ keeps being reset until boStartCheck rises, so the 30 s window
        /// counts from the moment the step is armed. When the window runs out, the UI thread zeroes
        /// Uout, outputs 0 V at the current Fout, enables Repeat and stops timing. The loop then
        /// idles until onRepeat or GoNextStep arms it again.
        /// </summary>
        public void DoCheck()
        {
            double maxTime = 30.0;
            startTime_ = DateTime.Now;

            while (!boStopCheck)
            {

                TimeSpan runTime;
                #region timeout
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20);
                    startTime_ = DateTime.Now;
                    continue;
                }
                runTime = DateTime.Now - startTime_;
                Dispatcher.Invoke(new Action(delegate ()
                {
                    pbTime.Value = runTime.TotalSeconds;
                }));

                // Example: if armed at t0, the first pass after t0 + 30 s sets boReadySend_Gen and
                // falls through to the reset block below.
                if (((runTime.TotalMilliseconds) / 1000.0) > maxTime)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                #endregion

                if (boReadySend_Gen == false)
                {
                    proc.ThreadSleep(40);
                    continue;
                }
                // Invoke blocks the worker until the UI thread has run the reset, so the next loop
                // pass sees boStartCheck already false.
                Dispatcher.Invoke(new Action(delegate ()
                {
                    //Задержка в 50мс устанавливается драйвером (при прямой связи)
                    //Поэтому подумать, где гасить переходные процессы
                    boReadySend_Gen = false;
                    btnRepeat.IsEnabled = true;
                    Uout = 0.0;
                    Out_U_F1_Out1(Fout, 0);
                    pbTime.Value = 0.0;
                    boStartCheck = false;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                    SendMsg((long)wMessage.MESSAGE_RECEIVE_LOG_ADD_STRING, 1, String.Format("время выдачи прошло переход сброс напруги в 0; {0}", bStep + 1), null);
                }));



            }
        }

        /// <summary>
        /// Armed when a time reading has been requested and cleared once it is consumed. um also
        /// clears it.
        /// </summary>
        private bool boGetTime = false;
        /// <summary>
        /// Base frequency added to CommandFreq[bStep] for synthesizer steps. With its default of 0,
        /// the check in SetParam enables Start.
        /// </summary>
        private double Fн;
        private double Fкч;
        /// <summary>
        /// Called from the timing-reply handler and from onNext, both on the UI thread.
        /// </summary>
        private void GoNextStep()
        {
            boStartCheck = false;
            bMsecGo = false;

            double Fl = Fout;
            double Ul = Uout;
            // F and U are changed only if a later checked row exists; otherwise the current values
            // stay as they are.
            bStep = SetNextStep(bStep, ref Fl, ref Ul);
            // When no checked row follows, onStart toggles the session off (stopping the thread
            // and the output) and the step is reset.
            if (bStep < 0 || bStep > lstw.Items.Count)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                return;
            }
            Fout = Fl;
            Uout = Ul;
            Out_U_F1_Out1(Fl, Ul);
            btnRepeat.IsEnabled = false;
            pbTime.Value = 0;
            // Blocks the UI thread for 500 ms after the new output. Only then is boStartCheck
            // raised, so the 30 s window starts after this pause.
            proc.ThreadSleep(500);

            boStartCheck = true;
        }

        /// <param name="b"> Текущий шаг </param>
        /// <returns> в случае удачи следующий шаг или -1 в случае конца или ошибки</returns>
        private int SetNextStep(int b, ref double F, ref double U)
        {
            // Scans every row and keeps the first index greater than b whose item is a
            // ListParamProverka_Check_gen with cbC set. Example: b = −1, row 0 unchecked and row 1
            // checked gives 1, with F and U taken from row 1. If lstw is null, −1 is returned and
            // bStep is left untouched.
            int buf = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var Item1 = lstw.Items[i] as ListParamProverka_Check_gen;
                    if (buf < 0)
                        if (i > b && Item1 != null && Item1.cbC)
                        {
                            buf = i;
                            F = Item1.dCol_1;
                            U = Item1.dCol_2;
                        }

                }
                // Also writes bStep and selects and scrolls to the row itself. −1 clears the
                // selection.
                bStep = buf;
                lstw.SelectedIndex = buf;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            return buf;
        }
        /// <summary>
        /// Toggles the session: the same handler starts the check when stopped and stops it when
        /// running. It also calls itself to back out of a failed start.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            btnRepeat.IsEnabled = false;
            pbTime.Value = 0;
            pbTime.Visibility = boStart_Stop ? Visibility.Visible : Visibility.Hidden;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            tbUout.IsReadOnly = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            ReverseCheck.IsEnabled = !boStart_Stop;
            bMsecGo = false;

            if (boStart_Stop)
            {
                #region проверка вэдэ
                // Sends the device parameters before the worker thread is created.
                SetParamRetom(null);
                #endregion

                lstw.SelectedIndex = -1;
                bStep = -1;

                boStopCheck = false;
                ThreadCheck = new Thread(new ThreadStart(this.DoCheck));
                ThreadCheck.Start();
                var wait = 5.0;
                var start = DateTime.Now;
                // Busy-waits up to 5 s for the new thread to report IsAlive, writing a console
                // line on each pass.
                while (!ThreadCheck.IsAlive)
                {
                    if (((DateTime.Now - start).TotalMilliseconds) / 1000.0 > wait)
                    {
                        System.Windows.MessageBox.Show("Запуск процедуры не удался\nРаботоспособность программы не гарантируется",
                                                            "Внимание !!!",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread метрология...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // ClearLV writes "не изм." into the result slot of each checked row before any
                    // new times arrive.
                    ClearLV();
                    boStartCheck = false;
                    Fout = Fкч;
                    double Fl = Fout;
                    double Ul = Uout;
                    // −1 makes SetNextStep start from the first row. If no row is checked, the
                    // recursive onStart call stops the session again at once.
                    bStep = SetNextStep(-1, ref Fl, ref Ul);
                    if (bStep < 0 || bStep > lstw.Items.Count)
                    {
                        onStart(null, null);
                        lstw.SelectedIndex = -1;
                        bStep = -1;
                        boStopCheck = true;
                        return;
                    }
                    Fout = Fl;
                    Uout = Ul;

                    // The first step uses StartOut1; later steps use Out_U_F1_Out1. Input
                    // auto-send is enabled so USO_INDIKATOR messages start to arrive.
                    StartOut1(Fl, Ul, 1, 0, 0);
                    Digital_IN_AutoSendDataToComputer(true);
                    SetEnableDisableButton();
                    boStartCheck = true;
                }
                else
                {
                    // If the thread never came alive, the log line and the toggle back to stopped
                    // are queued with BeginInvoke and run after this handler returns.
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate ()
                    {
                        SendMsg((int)wMessage.MESSAGE_RECEIVE_LOG_ADD_STRING, 1, "проверка не запустилась", null);
                    }));
                    RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate ()
                    {
                        onStart(null, null);
                        bStep = -1;
                        lstw.SelectedIndex = -1;
                    }));
                }
            }
            else
            {
                // Stop branch. After sending USO_SINTEZ to the driver, it stops the worker,
                // disables input auto-send, stops the output and restores the "no reading"
                // markers.
                SendMsg((long)wMessage.MESSAGE_TO_DRVRETHF64, (long)proc.CD1.USO_SINTEZ, null, null);

                bMsecGo = false;
                lstw.SelectedIndex = -1;
                bStep = -1;
                SetEnableDisableButton();
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);

                StopOut1();
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Fout = Uizm = double.MinValue;
                Uout = double.MinValue;
                dBm0 = double.MinValue;
                UpdateListView();
            }

        }
        /// <summary>
        /// Enables Start only when Fн is above double.MinValue/2, i.e. not left at the MinValue
        /// marker.
        /// </summary>
        public override void SetParam()
        {
            base.SetParam();
            if (lstw == null) return;
            btnStartStop.IsEnabled = Fн >= double.MinValue / 2;
            var Item1 = (Param_Check_gen_R)lstw.DataContext;
            if (Item1 != null)
            {

                // Adds 17 rows: six levels at 200 Hz, the same six at 1.2 MHz, then 3 V at five
                // frequencies. The dBm in each label follows the Uout formula; for example, 0.5 V
                // gives 0.25·1000/75 ≈ 3.33 mW, about 5.2 dBm.
                Item1.AddElement(-1, "200.0 Гц  0.06 В / -13 дБм", "", 200, 0.06);
                Item1.AddElement(-1, "200.0 Гц  0.5 В  /   5 дБм", "", 200, 0.5);
                Item1.AddElement(-1, "200.0 Гц  1.5 В  /  15 дБм", "", 200, 1.5);
                Item1.AddElement(-1, "200.0 Гц  3.0 В  /  21 дБм", "", 200, 3);
                Item1.AddElement(-1, "200.0 Гц  4.5 В  /  24 дБм", "", 200, 4.5);
                Item1.AddElement(-1, "200.0 Гц  6.0 В  /  27 дБм", "", 200, 6);



                Item1.AddElement(-1, "1200.0 кГц  0.06 В / -13 дБм", "", 1200000, 0.06);
                Item1.AddElement(-1, "1200.0 кГц  0.5 В  /   5 дБм", "", 1200000, 0.5);
                Item1.AddElement(-1, "1200.0 кГц  1.5 В  /  15 дБм", "", 1200000, 1.5);
                Item1.AddElement(-1, "1200.0 кГц  3.0 В  /  21 дБм", "", 1200000, 3);
                Item1.AddElement(-1, "1200.0 кГц  4.5 В  /  24 дБм", "", 1200000, 4.5);
                Item1.AddElement(-1, "1200.0 кГц  6.0 В  /  27 дБм", "", 1200000, 6);


                Item1.AddElement(-1, "200.0 Гц   3.0 В", "", 200, 3);
                Item1.AddElement(-1, "500.0 Гц   3.0 В", "", 500, 3);
                Item1.AddElement(-1, "24.0 кГц   3.0 В", "", 24e3, 3);
                Item1.AddElement(-1, "600.0 кГц  3.0 В", "", 600e3, 3);
                Item1.AddElement(-1, "1200.0 кГц 3.0 В", "", 1.2e6, 3);
            }
        }

        public void UpdateLV()
        {
            if (lstw != null)
            {
                var Item1 = (Param_Check_gen_R)lstw.DataContext;
                if (Item1 != null)
                {
                    foreach (ListParamProverka_Check_gen list in Item1.Where(pp => pp != null))
                    {
                        // A row with bNum = n reads parameter 2 + (n−1)·3, i.e. 2, 5, 8, …. This
                        // is the same numbering SetStr uses for step index n−1.
                        list.Col_3 = GetParam((uint)(2 + (list.bNum - 1) * 3));
                    }
                }

                UpdateListView();
            }

        }

        public void ClearLV()
        {
            if (lstw == null) return;
            var Item1 = (Param_Check_gen_R)lstw.DataContext;
            if (Item1 == null) return;

            for (int i = 0; i < Item1.Count; i++)
            {
                var list = Item1[i];
                // The row index is used directly as the SetStr index, so only the first 32 rows
                // get a slot.
                if (list != null && list.cbC)
                {
                    SetStr(i, "не изм.");
                }

            }

            UpdateLV();
        }


        /// <summary>
        /// Maps step index i to Param(3i+2), e.g. index 4 to Param14. Indexes outside 0–31,
        /// including −1, are ignored.
        /// </summary>
        private void SetStr(int index, string str)
        {
            switch (index)
            {
                default: break;
                case 0: Param2 = str; break;
                case 1: Param5 = str; break;
                case 2: Param8 = str; break;
                case 3: Param11 = str; break;
                case 4: Param14 = str; break;
                case 5: Param17 = str; break;
                case 6: Param20 = str; break;
                case 7: Param23 = str; break;
                case 8: Param26 = str; break;
                case 9: Param29 = str; break;
                case 10: Param32 = str; break;
                case 11: Param35 = str; break;
                case 12: Param38 = str; break;
                case 13: Param41 = str; break;
                case 14: Param44 = str; break;
                case 15: Param47 = str; break;
                case 16: Param50 = str; break;
                case 17: Param53 = str; break;
                case 18: Param56 = str; break;
                case 19: Param59 = str; break;
                case 20: Param62 = str; break;
                case 21: Param65 = str; break;
                case 22: Param68 = str; break;
                case 23: Param71 = str; break;
                case 24: Param74 = str; break;
                case 25: Param77 = str; break;
                case 26: Param80 = str; break;
                case 27: Param83 = str; break;
                case 28: Param86 = str; break;
                case 29: Param89 = str; break;
                case 30: Param92 = str; break;
                case 31: Param95 = str; break;
            }

        }

        /// <summary>
        /// Depth-first search of the visual tree using an explicit stack. It returns the
        /// (bSkip+1)-th element named name, or null if there are fewer matches. Example: bSkip = 2
        /// returns the third match.
        /// </summary>
        private FrameworkElement FindByName(String name, FrameworkElement root, byte bSkip = 0)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                // The root itself is tested too. Children are pushed in order and popped in
                // reverse, so later children are visited first.
                var current = stack.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                        return current;
                    else bSkip--;
                }

                var itemCount = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < itemCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i) as FrameworkElement;
                    if (child != null)
                        stack.Push(child); // добавляем в стэк
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk as FindByName, but it returns the first match.
        /// </summary>
        private FrameworkElement FindByName_(String name, FrameworkElement root)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    // действия при совпадении по имени
                    return current;
                }

                var itemCount = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < itemCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i) as FrameworkElement;
                    if (child != null)
                        stack.Push(child); // добавляем в стэк
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the tree the same way. The first _bStep_ TextBoxes named name get a transparent
        /// background, while each later one turns LightGreen and replaces obj. The result is
        /// therefore the last match visited, or null if no match.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(String name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement obj = null;
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;
                    if (tb != null)
                        if (_bStep_ == 0)
                        {
                            obj = current;
                            tb.Background = System.Windows.Media.Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = System.Windows.Media.Brushes.Transparent;
                            _bStep_--;
                        }
                }

                var itemCount = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < itemCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i) as FrameworkElement;
                    if (child != null)
                        stack.Push(child); // добавляем в стэк
                }
            }
            return obj;
        }

        private void BindConv()
        {
        }

        /// <summary>
        /// A binding cannot be changed once it is in use, so a copy carrying the new
        /// ConverterParameter replaces it. Properties not listed in the initializer take their
        /// defaults, and a TextBox without a Text binding is left alone.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;
            var oldBind = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (oldBind == null) return;
            Binding newBind = new Binding()
            {
                Path = oldBind.Path,
                Converter = oldBind.Converter,
                ConverterParameter = convParam,
                ElementName = oldBind.ElementName,
                Mode = oldBind.Mode,
                UpdateSourceTrigger = oldBind.UpdateSourceTrigger,
                FallbackValue = oldBind.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, newBind);
        }

        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var conteinerItem = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (conteinerItem != null)
                    {
                        // Refreshes the third, second and first TextBox named "tb" in each row.
                        // ContainerFromIndex gives null for rows without a generated container,
                        // and those rows are skipped.
                        var tb3 = FindByName("tb", conteinerItem, 2) as TextBox;
                        if (tb3 != null)
                            proc.UpdateDataFrameworkElement(tb3);
                        var tb2 = FindByName("tb", conteinerItem, 1) as TextBox;
                        if (tb2 != null)
                            proc.UpdateDataFrameworkElement(tb2);
                        var tb1 = FindByName("tb", conteinerItem, 0) as TextBox;
                        if (tb1 != null)
                            proc.UpdateDataFrameworkElement(tb1);
                    }
                }
            }
        }

        private void SetEnableDisableButton()
        {
            bool b1 = false;
            bool b2 = false;
            bool b3 = true;
            bool b4 = true;
            if (lstw != null)
            {
                // Next needs a row after the current one, and Back needs one before it. For 17
                // rows, bStep = 16 enables Back only.
                if (bStep >= 0 && bStep < lstw.Items.Count - 1)
                {
                    b2 = true;
                }
                if (bStep >= 1 && bStep < (lstw.Items.Count))
                {
                    b1 = true;
                }
            }
            // Ok and Cancel stay disabled while a row is selected or a session runs.
            if (bStep >= 0 || boStart_Stop)
            {
                b3 = false;
                b4 = false;
            }
            btnOk.IsEnabled = b3;
            btnCancel.IsEnabled = b4;
            btnBack.IsEnabled = b1;
            btnNext.IsEnabled = b2;
            UpdateListView();
        }

        /// <summary>
        /// Only moves the selection index, never below 0. It sends nothing to the generator.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            GoNextStep();
        }

        /// <summary>
        /// Reloads the current row's frequency and voltage, resends them, and re-arms the 30 s
        /// timer after a timeout has zeroed the output.
        /// </summary>
        private void onRepeat(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
                if (lstw.Items.Count > bStep)
                {
                    ListParamProverka_Check_gen lpp = lstw.Items[bStep] as ListParamProverka_Check_gen;
                    Fout = lpp.dCol_1;
                    Uout = lpp.dCol_2;
                }
            Out_U_F1_Out1(Fout, Uout);
            btnRepeat.IsEnabled = false;
            pbTime.Value = 0;
            boStartCheck = true;
            proc.ThreadSleep(20);
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            double Psi_izm = double.MinValue;
            double P = double.MinValue;
            // Power into 75 Ω in watts, then converted to dBm. Uizm = 3 V gives 0.12 W, about 20.8
            // dBm. proc.CheckZero is applied with a 1e-6 threshold before Log10.
            Psi_izm = (Uizm * Uizm) / 75;
            P = 10.0 * Math.Log10(1000.0 * proc.CheckZero(Psi_izm, 1e-6));

            switch (bStep)
            {
                // Step 0 stores nothing. Steps 1–3 write the groups 1/4/5/6, 7/10/11/12 and
                // 13/16/17/18, and any other step only refreshes the list. Param5, Param11 and
                // Param17 are also the slots SetStr fills for step indexes 1, 3 and 5.
                case 0: return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = Psi_izm.ToString();
                    Param6 = P.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = Psi_izm.ToString();
                    Param12 = P.ToString();
                    break;
                case 3:
                    Param13 = (Fout).ToString();
                    Param16 = (Uizm).ToString();
                    Param17 = (Psi_izm).ToString();
                    Param18 = (P).ToString();
                    break;
            }

            UpdateLV();
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks the one radio button matching bStep 0–3. Any other value, including −1, checks
        /// rb0.
        /// </summary>
        private void rb_Set()
        {
            bool rbb0 = false;
            bool rbb1 = false;
            bool rbb2 = false;
            bool rbb3 = false;
            switch (bStep)
            {
                case 0: rbb0 = true; break;
                case 1: rbb1 = true; break;
                case 2: rbb2 = true; break;
                case 3: rbb3 = true; break;
                default: rbb0 = true; break;
            }
            rb0.IsChecked = rbb0;
            rb1.IsChecked = rbb1;
            rb2.IsChecked = rbb2;
            rb3.IsChecked = rbb3;
            SetEnableDisableButton();
        }

        private void win_Check_gen_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Another trigger for BindConv, alongside the container-status handler.
        /// </summary>
        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        /// <summary>
        /// Inverts the cbC flag on every row. Only rows with a generated container get their
        /// CheckBox refreshed, and then the list background is updated. onStart disables this
        /// button while a session runs.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var conteinerItem = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    var Item1 = lstw.Items[i] as ListParamProverka_Check_gen;
                    if (Item1 != null)
                    {
                        Item1.cbC = !Item1.cbC;
                    }
                    if (conteinerItem != null)
                    {
                        var cb = FindByName("cb", conteinerItem, 0) as CheckBox;
                        if (cb != null)
                            proc.UpdateDataFrameworkElement(cb);
                    }

                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region bMsec
        /// <summary>
        /// Skipped while a synthesizer step is in progress. It clears boGetTime so a stale time
        /// reply is dropped, then restores boStartCheck.
        /// </summary>
        private void um()
        {
            if (bMsecGo) return;
            var b = boStartCheck;
            boStartCheck = false;
            boGetTime = false;
            boStartCheck = b;

            // Both selectors are fixed, so pram_1 ends as type 0, contact 1, state 3 and pram_2 as
            // type 0, contact 2, state 3.
            int iTypeStart1 = 0;
            int iTypeStart2 = 1;

            MSec_Param pram_1 = new MSec_Param() { bType = 0, bNumKontakt = 1, bSost = 3 };
            switch (iTypeStart1)
            {
                case 0: pram_1.bSost = 3; pram_1.bNumKontakt = 1; pram_1.bType = 0; break;
                case 1: pram_1.bSost = 3; pram_1.bNumKontakt = 2; pram_1.bType = 0; break;
                case 2: pram_1.bSost = 3; pram_1.bNumKontakt = 1; pram_1.bType = 1; break;
                case 3: pram_1.bSost = 3; pram_1.bNumKontakt = 2; pram_1.bType = 1; break;
                case 4: pram_1.bType = 3; break;
                case 5: pram_1.bType = 4; break;
            }
            // Sends START_1, START_2 and SINTEZATOR in that order. ReceiveMsg handles the START_2
            // and SINTEZATOR commands under message 0xa0.
            SendMsg((long)wMessage.MESSAGE_TO_DRVRETHF64, (long)proc.CD1.USO_AUTO_BIT_FOR_TIME_START_1, pram_1, null);

            MSec_Param pram_2 = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
            switch (iTypeStart2)
            {
                case 0: pram_2.bSost = 3; pram_2.bNumKontakt = 1; pram_2.bType = 0; break;
                case 1: pram_2.bSost = 3; pram_2.bNumKontakt = 2; pram_2.bType = 0; break;
                default: break;
            }
            SendMsg((long)wMessage.MESSAGE_TO_DRVRETHF64, (long)proc.CD1.USO_AUTO_BIT_FOR_TIME_START_2, pram_2, null);

            SendMsg((long)wMessage.MESSAGE_TO_DRVRETHF64, (long)proc.CD1.SINTEZATOR, null, null);

            boStartCheck = true;
        }
        #endregion

    }
}
