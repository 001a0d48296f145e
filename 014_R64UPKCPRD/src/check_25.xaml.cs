/*
 * Runs a timed check over the ticked rows of a command list in a WPF window. For each row it
 * applies a control voltage, arms a timer with start and stop conditions, then reads back a time
 * and writes three results: the time, its offset from 5 ms, and a verdict. onStart toggles a run:
 * it starts DoCheck on a background thread, sends the start-up messages and picks the first ticked
 * row, or on stop tears these down. ReceiveMsg reacts to incoming replies and moves the work onto
 * the UI thread with Dispatcher.Invoke. Volatile flags shared by both threads (boStartCheck,
 * boStopCheck, boStart_Stop, bMsecGo) gate the steps. bStep holds the active row, and results live
 * in parameter slots 1 + row*3 to 3 + row*3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using proc_func_const;
using DrvRetHF64;
namespace R64_UPKC_PRD
{
    /// <summary>
    /// Логика взаимодействия для win_Check_25.xaml
    /// </summary>
    public partial class check_25 : CheckMain
    {
        /// <summary>
        /// Upper bound on bStep: GoNextStep and onStart treat a row index above 32 the same as a
        /// negative one, that is, as no further row.
        /// </summary>
        private const byte iStepMax = 32;

        /// <summary>
        /// Limits and step sizes; in this class only Fmin and Fmax are written again, reset to the
        /// generator constants by onStart and GoNextStep.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;
        private double Fmin = Constants.MIN_FREQ_GEN_1;
        private double Fmax = Constants.MAX_FREQ_GEN_1;
        private double Fstep = 1;

        private double _Uizm;
        /// <summary>
        /// Filled from the 121/35 reply and used by onSave to derive the two power values.
        /// </summary>
        public double Uizm { get { return _Uizm; } set { _Uizm = value; } } // измеренное значение

        private double _Fizm;
        /// <summary>
        /// The setter refreshes tbFout so the display follows each frequency reply and the reset to
        /// Fкч at every step.
        /// </summary>
        public double Fout { get { return _Fizm; } set { _Fizm = value; proc.UpdateDataFrameworkElement(tbFout); } }

        private double _Iizm;
        public double Iizm { get { return _Iizm; } set { _Iizm = value; } }

        private double dFtek;
        private double _Uout;
        /// <summary>
        /// The 171/76 handler compares this with half of Uупр to choose between switching on
        /// directly and prompting first. GoNextStep sets it to 0 and a stop sets double.MinValue.
        /// </summary>
        public double Uout { get { return _Uout; } set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); } } // Заданное значение

        /// <summary>
        /// Only reset to 0 after each connection prompt.
        /// </summary>
        protected byte iCount = 0; 
        public double Uout_tek = 0;

        // состояния контактов
        private volatile byte D1, D2;

        // на что идем
        private volatile bool boFirstD = true;
        /// <summary>
        /// onStart resets lStep to 0 and the four frequency fields to double.MinValue on every
        /// start and stop.
        /// </summary>
        private int lStep;
        private double Fверх;
        private double Fниз;
        private double Fср;
        private double Fширина;

        private volatile bool boReady; //готовность к обработке записанного значения
        // количество пришедших значений
        byte bCount;
        /// <summary>
        /// Set when a 190/44 state byte has been decoded; cleared before each command and at the
        /// start of a run.
        /// </summary>
        private bool boSetD; //сообщили состояние DX

        private bool _Start_Stop;
        /// <summary>
        /// Bound mirror of boStart_Stop. onStart writes the backing field directly and sets
        /// btnStartStop.IsChecked itself, so this setter's refresh is bypassed there.
        /// </summary>
        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }
        /// <summary>
        /// The run flag that the message handlers and the timeout path test; it is volatile because
        /// ReceiveMsg may be entered off the UI thread.
        /// </summary>
        private volatile bool boStart_Stop;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// DoCheck sets both of these flags on every timeout, and its UI callback then clears
        /// boReadySend_Gen and sets boReadyRead_Ampl.
        /// </summary>
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// Runs DoCheck. It is created in onStart and waited for and aborted in
        /// RequestStopAllThread.
        /// </summary>
        private Thread ThreadCheck;
        /// <summary>
        /// When set, ends the DoCheck loop.
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// Gate for the DoCheck timeout. While it is false the worker keeps restarting its 15 s
        /// window, so clearing it for 50 ms around each transition restarts the timeout.
        /// </summary>
        private volatile bool boStartCheck;

        /// <summary>
        /// SetParam fixes this at 3120. It is shown as Fout at the start of a run and again at
        /// every step.
        /// </summary>
        private double Fкч;
        /// <summary>
        /// True while the timer is armed for the current row; cleared on every transition.
        /// </summary>
        private volatile bool bMsecGo;
        /// <summary>
        /// True between the 114 notice and the 115 reply. A 115 reply is used only while it is set,
        /// and a new 171/76 start is refused meanwhile.
        /// </summary>
        private bool boGetTime;
        private int iCountD;
        private int _bStep;
        private int _iStep2;
        /// <summary>
        /// True while the connection prompt is open, so a repeated 171/76 message cannot open a
        /// second prompt.
        /// </summary>
        private bool boMess;

        /// <summary>
        /// BG_tb and FG_tb mark the active column of the active row; BG_tb_ and FG_tb_ colour the
        /// rest of that row.
        /// </summary>
        private SolidColorBrush BG_Active_Step = Brushes.Red;
        private SolidColorBrush BG_tb = Brushes.PowderBlue;
        private SolidColorBrush BG_tb_ = Brushes.Blue;
        private SolidColorBrush FG_tb = Brushes.Red;
        private SolidColorBrush FG_tb_ = Brushes.Blue;
        private double dUmin = 225;

        public check_25()
        {
            // Makes the window the binding source, so XAML paths such as Uout and Fout resolve
            // against the properties below.
            base.DataContext = this;
            // Flat result store; each row uses three consecutive slots starting at 1 + row*3.
            _Param = new string[300];
            Uout = double.MinValue;

            InitializeComponent();

            sbRetomHFConnect = spButton;

            // Rows get their containers lazily. This hook calls BindConv while and after the
            // containers are generated.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
            // double.MinValue serves as the "no value" marker in the fields of this class.
            Fout = Iizm = Uizm = Uout = double.MinValue;
            // -1 means no active row; the bStep setter also sets iStep2 to -1, which repaints the
            // table.
            bStep = -1;
            iStep2 = -1;

            // With bStep at -1 and no run active, this leaves Ok and Cancel enabled.
            SetEnableDisableButton();
        }

        /// <summary>
        /// Called on every generator status change; it acts only while containers are being
        /// generated or after they are done.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null)
            {
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated || lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor for the UI set-up, then registers the mediator
        /// and clears both run flags.
        /// </summary>
        public check_25(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }


        /// <summary>
        /// Start of the current 15 s timeout window. DoCheck and its UI callback both rewrite it.
        /// </summary>
        DateTime startTime_;

        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handler runs first in every case; the window's own handling is skipped
            // while it is hidden.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (IsVisible == false) return;

            // Type codes are taken once for the casts below. A boxed byte[] reports
            // TypeCode.Object, which is how the frequency frame is told apart from a double.
            TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode typeCode2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode typeCode3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                // внутренние сообщения окна
                case 100000:
                    // ReceiveMsg posts this internal message to itself after a time result, so the
                    // step change runs in the same UI-thread callback.
                    if (command == 80) GoNextStep(); // переход на следующую команду
                    break;
                // запуск проверки команды
                case 171:
                    {
                        // A start is accepted only while a run is active with a row selected, no
                        // prompt open and no time read pending.
                        if (command == 76 && IsVisible == true && boStart_Stop && bStep >= 0 && !boMess && !boGetTime)
                        {
                            // Example with Uупр = 24: the threshold is 12. After the first pass
                            // Uout is 24, so a repeat start only switches on; after GoNextStep
                            // Uout is 0, so the prompt branch runs.
                            if (Uout > Uупр / 2)
                            {
                                // The gate is closed for 50 ms so that DoCheck restarts its
                                // timeout window; it is reopened after the switch-on.
                                boStartCheck = false;
                                proc.ThreadSleep(50, 50);
                                Dispatcher.Invoke(new Action(() => { SendMsg(90, 39, (byte)1); inD2.IsChecked = true; }));//обр вкл DSвкл общ DS1  
                                boStartCheck = true;
                            }
                            else
                            {
                                // Prompt branch: switch off and untick inD2, then show a modal
                                // prompt through Invoke. The calling thread waits until the user
                                // confirms.
                                boStartCheck = false;
                                proc.ThreadSleep(50, 50);
                                Dispatcher.Invoke(new Action(() => { WarОпасноеНапряжение.Visibility = Visibility.Hidden; SendMsg(90, 39, (byte)0); inD2.IsChecked = false; }));
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    string s2 = string.Format("Команда {0}. Подключитесь к соответствующему входу управления и нажмите кнопку 'Ок'", (bStep + 1));
                                    boMess = true;
                                    MessageBoxEx.Show(s2, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, Int32.MaxValue, false);
                                }));
                                // Cleared only after Invoke returns, that is, once the prompt has
                                // been closed.
                                boMess = false;
                                iCount = 0;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    iCountD = 0;
                                    boSetD = false;
                                    boGetTime = false;
                                    // A 50 ms poll period while the timer runs; GoNextStep sets
                                    // 200 between rows.
                                    SendMsg(90, 42, 50u); // установим период опроса

                                    // The modes are fixed at 2 and 0, so only those switch
                                    // branches run. Start becomes bSost 3, contact 1, type 1; stop
                                    // becomes bSost 3, contact 1, type 0.
                                    int iStartMode = 2;
                                    int iStopMode = 0;

                                    MSec_Param pStart = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
                                    switch (iStartMode)
                                    {
                                        case 0: pStart.bSost = 3; pStart.bNumKontakt = 1; pStart.bType = 0; break;
                                        case 1: pStart.bSost = 3; pStart.bNumKontakt = 2; pStart.bType = 0; break;
                                        case 2: pStart.bSost = 3; pStart.bNumKontakt = 1; pStart.bType = 1; break;
                                        case 3: pStart.bSost = 3; pStart.bNumKontakt = 2; pStart.bType = 1; break;
                                        case 4: pStart.bType = 3; break;
                                        case 5: pStart.bType = 4; break;
                                    }
                                    // The start condition, then the stop condition, then 60/901
                                    // are sent in this order on the UI thread.
                                    SendMsg(60, 113, pStart);

                                    MSec_Param pStop = new MSec_Param() { bType = 0, bNumKontakt = 2, bSost = 3 };
                                    switch (iStopMode)
                                    {
                                        case 0: pStop.bSost = 3; pStop.bNumKontakt = 1; pStop.bType = 0; break;
                                        case 1: pStop.bSost = 3; pStop.bNumKontakt = 2; pStop.bType = 0; break;
                                    }
                                    SendMsg(60, 114, pStop);
                                    SendMsg(60, 901);

                                    WarОпасноеНапряжение.Visibility = Visibility.Visible;
                                    // An unset Uупр (below double.MinValue / 2) falls back to 24.
                                    Uout = Uупр > double.MinValue / 2 ? Uупр : 24;
                                    // The driver receives 1.1 times the set value; for example, 24
                                    // is sent as 26.4.
                                    SendMsg(70, 34, Uout * 1.1);
                                    bMsecGo = true;
                                    boStartCheck = true;
                                }));
                            }
                        }
                    }
                    break;
                // ответы миллисекундомера
                case 160:
                    // Timer replies are ignored unless a run is active and a row is selected.
                    if (IsVisible == true && boStart_Stop && bStep >= 0)
                    {
                        switch (command)
                        {
                            // The completion notice triggers a time request. boGetTime makes sure
                            // only a requested 115 reply is recorded.
                            case 114:
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, "измерилось время, запрашиваем");
                                    boGetTime = true;
                                    SendMsg(60, 115);
                                }));
                                break;
                            case 115:
                                // Only a UInt64 payload is accepted. The flag is cleared first so
                                // that a duplicate reply is dropped.
                                if (typeCode1 == TypeCode.UInt64 && oParam1 != null && boGetTime)
                                {
                                    boGetTime = false;
                                    ulong uiTime = (ulong)oParam1;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        double dTime = proc.GetTimeMS(uiTime, 0.004);
                                        // A non-positive result is clamped to 0 before it is
                                        // scaled by 1000 for display in ms.
                                        dTime = dTime > 0 ? dTime * 1000 : 0;
                                        SendMsg(10001, 1, string.Format("команда {1}, время задержки на {2} {0} мс", dTime, bStep + 1, iStep2 == 0 ? "сраб" : "возв"));
                                        // The three slots of row bStep get the time, its offset
                                        // from 5, and a verdict. Example: 12 ms gives "7" and "не
                                        // в допуске"; only exactly 5 gives "в допуске".
                                        SetStr(bStep, dTime.ToString(), 0);
                                        SetStr(bStep, (dTime - 5).ToString(), 1);
                                        SetStr(bStep, Math.Abs(dTime - 5) > 0 ? "не в допуске" : "в допуске", 2);
                                        UpdateLV();
                                        // The gate is paused so the timeout restarts, the timer
                                        // flag is cleared, and the internal 100000/80 message
                                        // moves to the next ticked row.
                                        boStartCheck = false;
                                        proc.ThreadSleep(50, 50);
                                        bMsecGo = false;
                                        ReceiveMsg(100000, 80, bStep);
                                    }));
                                }
                                break;
                        }
                    }
                    break;
                // Принимает записанное значение
                case 121:
                    if (command == 35)
                    {
                        // Accepted only while a run is active and bStep is not 0.
                        if (IsVisible == true && boStart_Stop && bStep != 0)
                        {
                            double dU__ = double.MinValue;
                            if (oParam1 != null)
                            {
                                // A raw UInt64 sum is turned into a value by sqrt(N /
                                // DIV_RMS_ADC1); a double payload is taken as it is.
                                if (typeCode1 == TypeCode.UInt64)
                                {
                                    ulong N = (ulong)oParam1;
                                    dU__ = Math.Sqrt((double)N / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }

                                if (typeCode1 == TypeCode.Double) dU__ = (double)oParam1;

                                // Uizm is written on the UI thread, like the other properties
                                // bound to the window.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Uizm = dU__;
                                }));

                            }
                        }
                    }
                    else if (command == 72 && IsVisible == true && boStart_Stop && bStep != 0 && oParam1 != null)
                    {
                        // A double is shown as it is; a byte[] frame is decoded into a 32-bit
                        // count.
                        if (typeCode1 == TypeCode.Double)
                        {
                            double dFout = (double)oParam1;

                            Dispatcher.Invoke(new Action(() =>
                            {
                                Fout = dFout;
                            }));
                        }
                        else if (typeCode1 == TypeCode.Object)
                        {
                            // Any TypeCode.Object payload is expected to be a byte[]; the cast
                            // throws for other reference types.
                            byte[] Bytes = (byte[])oParam1;
                            // Indexes up to 6 are read, so at least 7 bytes are required.
                            if (Bytes.Length > 6)
                            {
                                // Bytes 3–4 and 5–6 are paired through proc.MakeUInt16 and then
                                // joined by proc.MakeUInt32.
                                UInt16 a = proc.MakeUInt16(Bytes[4], Bytes[3]);
                                UInt16 b = proc.MakeUInt16(Bytes[6], Bytes[5]);
                                UInt32 N = proc.MakeUInt32(b, a);
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Fout = N;
                                }));
                            }
                        }
                    }
                    break;
                // ответы на запросы из меню
                case 190:
                    {
                        if (command == 44)// состояние DX-ов
                        {
                            if (oParam1 == null)
                                break;
                            {
                                // A payload that is not a byte leaves bCode at 0, so both inputs
                                // read as off.
                                TypeCode type = Type.GetTypeCode(oParam1.GetType());
                                byte bCode = 0;
                                if (type == TypeCode.Byte)
                                {
                                    bCode = (byte)oParam1;
                                }

                                // D1 and D2 take the bits that proc.GetBit numbers 1 and 2; boSetD
                                // records that a state has arrived.
                                D1 = (byte)proc_func_const.proc.GetBit((uint)bCode, 1);
                                D2 = (byte)proc_func_const.proc.GetBit((uint)bCode, 2);
                                boSetD = true;

                                // The check is repeated inside the callback because the run may
                                // stop before the dispatcher executes it.
                                if (boStart_Stop)
                                    Dispatcher.Invoke(new Action(delegate ()
                                    {
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = D1 == 1 ? true : false;
                                            inD2.IsChecked = D2 == 1 ? true : false;
                                        }
                                    }));
                            }
                        }
                    }
                    break;// конец запросы из меню
            }
        }

        public override void RequestStopAllThread()
        {
            // The stop flag goes first so that DoCheck leaves its loop. The join is capped at 100
            // ms and Abort follows whether or not the thread has ended. This includes the case
            // where the worker is itself blocked in Dispatcher.Invoke on this UI thread.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        public void DoCheck()
        {
            // If the gate stays open for 15 s without being closed, the step is treated as timed
            // out.
            double dTimeout = 15;
            startTime_ = DateTime.Now;

            while (!boStopCheck)
            {
                // A closed gate keeps restarting the window, so the timeout counts only
                // uninterrupted open time.
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50);
                    startTime_ = DateTime.Now;
                    continue;
                }

                TimeSpan dif11 = DateTime.Now - startTime_;
                // Elapsed time in seconds, compared with the 15 s limit.
                double dTimeDif11 = dif11.TotalMilliseconds / 1000.0;

                if (dTimeDif11 > dTimeout)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false; // Ожидание чтения с Amplifier

                    if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40, 50);
                        continue;
                    }

                    // The timeout work runs on the UI thread. Depending on Uout it either advances
                    // with GoNextStep or re-sends the 171/76 start.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;
                        bMsecGo = false;

                        if (Uout > Uout / 2)
                        {
                            GoNextStep();
                        }
                        else
                        {
                            SendMsg(171, 76, 100000L);
                        }
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        // Restarts the window so the next timeout is measured from this point.
                        startTime_ = DateTime.Now;
                        SendMsg(10001, 1, String.Format("время ожидания прошло переход на след.шаг проверка команды {0}", bStep + 1));
                    }));

                }
            }
        }

        private void GoNextStep()
        {
            // Ends the timer, pauses the DoCheck timeout, slows polling to 200 and picks the next
            // ticked row.
            SendMsg(60, 902);
            boStartCheck = false;
            proc.ThreadSleep(50, 50);
            SendMsg(90, 42, 200u); // установим период опроса
            bMsecGo = false;
            bStep = SetNextStep(bStep);
            // There is no further row. Because boStart_Stop is still true, onStart takes its stop
            // branch, and with a null sender StopOut2 is also called.
            if (bStep < 0 || bStep > iStepMax)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                WarОпасноеНапряжение.Visibility = Visibility.Hidden;
                Uout = 0;
                return;
            }

            // For the new row the frequency limits are reset, Fout shows Fкч, and 0 V is sent. The
            // following 171/76 therefore finds Uout at 0 and prompts first.
            Fmin = Constants.MIN_FREQ_GEN_1;
            Fmax = Constants.MAX_FREQ_GEN_1;
            Fout = Fкч;
            Uout = 0;
            SendMsg(70, 34, Uout); // 0 отправляем в драйвер
            boMess = bMsecGo = false;
            boStartCheck = true;
            proc.ThreadSleep(20, 50);
        }

        // номер нумерации с 0
        private int SetNextStep(int _bStep_)
        {
            iStep2 = 0;
            iCountD = 0;

            int iNextStep = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lv = (lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);

                    ListViewItem lv2 = (lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i])) as ListViewItem;

                    // находим следующий отмеченный элемент
                    ListParamProverka_Check_25 p = lstw.Items[i] as ListParamProverka_Check_25;
                    if (iNextStep < 0 && i > _bStep_ && p != null && p.cbC == true) iNextStep = i;
                }

                // bStep is assigned here as well as by the callers; its setter resets iStep2 and
                // repaints.
                bStep = iNextStep;
                lstw.SelectedIndex = iNextStep;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }


            if (iNextStep >= 0)
            {
                // The gate is cleared and restored with 50 ms pauses, which restarts DoCheck's
                // timeout for the new row.
                bool boSt = boStartCheck;
                boStartCheck = false;
                proc.ThreadSleep(50, 50);
                string s = string.Format("Подключите D2 к выходу команды {0} и нажмите кнопку 'OK'", bStep + 1);
                boStartCheck = boSt;
                proc.ThreadSleep(50, 50);
            }
            else
            {
                // With no next row, iStep2 -1 marks the idle state and the list selection is
                // cleared.
                iStep2 = -1;
                if (lstw != null)
                {
                    lstw.SelectedIndex = 1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.SelectedIndex = -1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.UnselectAll();
                }
            }

            return iNextStep;
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            // One handler serves both start and stop; each call flips the run flag and takes the
            // matching branch.
            boStart_Stop = !boStart_Stop;

            // Ok, Cancel, the list, the row checkboxes and ReverseCheck are locked for as long as
            // the run lasts.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;

            lstw.IsEnabled = !boStart_Stop;

            Check_Enable(!boStart_Stop);

            ReverseCheck.IsEnabled = !boStart_Stop;

            boMess = false;
            bMsecGo = false;
            lStep = 0; Fверх = Fниз = Fср = Fширина = double.MinValue;

            // The flag is switched off and inD2 is unticked on both start and stop.
            SendMsg(90, 39, (byte)0);
            inD2.IsChecked = false;

            if (boStart_Stop)
            {
                SetParamRetom(null);
                // An unset Uупр defaults to 24 before the first row is probed.
                if (Uупр < double.MinValue / 2) Uупр = 24;

                // Probe only: with no ticked row the user is told, and calling onStart with this
                // as sender flips back to stopped without StopOut2.
                bStep = SetNextStep(-1);
                if (bStep < 0 || bStep > iStepMax)
                {
                    System.Windows.MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }

                // The probe result is discarded; bStep goes back to -1 and the real first row is
                // chosen at 570, once the driver is initialised.
                boStartCheck = false;
                proc.ThreadSleep(50, 50);

                Fmin = Constants.MIN_FREQ_GEN_1; Fmax = Constants.MAX_FREQ_GEN_1;
                lstw.SelectedIndex = -1;
                bStep = -1;
                iStep2 = 0;

                boStopCheck = false;
                // The worker is started, then polled in a busy loop for up to 5 s until IsAlive
                // turns true.
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                double dTimeout = 5 * 1; // 5 сек
                DateTime dt = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan dif11 = DateTime.Now - dt;
                    double dTimeDif11 = dif11.TotalMilliseconds / 1000;

                    if (dTimeDif11 > dTimeout)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется",
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");

                }

                if (ThreadCheck.IsAlive)
                {
                    // Ticked rows are marked "не изм.", then the generator initialisation messages
                    // are sent around a 5 s wait dialog.
                    ClearLV();
                    Uout = 0;

                    SendMsg(70, 32);
                    MessageBoxEx.Show("Подождите 5 сек. инициализация генератора", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, 5000, true);

                    SendMsg(70, 31); // Обратно закрываем все выходы - отправим 0

                    SendMsg(70, 30, (byte)0); // digital_in_autosenddatatocomputer

                    SendMsg(70, 22, 250d);// инициализация

                    SendMsg(70, 1);
                    SendMsg(70, 22, 250d);// инициализация


                    Fout = Fкч;

                    Digital_IN_AutoSendDataToComputer(true);


                    // Choosing the row now also disables Ok and Cancel, since bStep becomes
                    // non-negative.
                    bStep = SetNextStep(-1);

                    SetEnableDisableButton();

                    // The 500 ms pause leaves time for the replies; the D state flags are then
                    // reset and 0 V is sent.
                    proc.ThreadSleep(500, 50); // ответы пришли

                    boSetD = false; boFirstD = true; Uout = 0;
                    SendMsg(70, 34, Uout);

                    // With the gate open, progress depends on a 171/76 message or on DoCheck's 15
                    // s timeout.
                    boStartCheck = true;
                }
                else
                {
                    // The worker never became alive. The log line and the flip back to stopped are
                    // queued with BeginInvoke, so they run after this handler returns.
                    boStartCheck = false;
                    boStopCheck = true;

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "проверка не запустилась");
                    }));

                    RequestStopAllThread();


                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(this, null);
                        bStep = -1; iStep2 = -1;
                        lstw.SelectedIndex = -1;
                    }));



                }
            }
            else
            {
                // Stop branch: ends the timer, clears the row state, stops the worker and switches
                // automatic input sending off.
                SendMsg(60, 902); // 902

                bMsecGo = false;

                lstw.SelectedIndex = -1;
                bStep = -1;
                iStep2 = -1;

                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;

                RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);

                // Skipped when the window flips itself back to stopped after a failed start.
                if (!Equals(sender, this))
                    StopOut2(1, 15);

                Uout = double.MinValue;
                WarОпасноеНапряжение.Visibility = Visibility.Hidden;
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Fout = Uizm = double.MinValue;
                UpdateListView();

                // Setting the container style to null and back makes every row restyle and drops
                // leftover step colours.
                var s = lstw.ItemContainerStyle;
                lstw.ItemContainerStyle = null;
                lstw.ItemContainerStyle = s;
                NotifyPropertyChanged("bStep");
            }
        }

        /// <summary>
        /// Besides the base work, this fixes Fкч, builds the rows from CommandFreq and
        /// CountCommands, and loads each row's three columns from its slots.
        /// </summary>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (lstw == null) return;

            Fкч = 3120;

            UPKC_PRD_Param_Check_25_R pp = (UPKC_PRD_Param_Check_25_R)lstw.DataContext;

            if (pp != null)
            {
                pp.AddElements(CommandFreq, CountCommands);

                foreach (ListParamProverka_Check_25 p1 in pp.Where(pp1 => pp1 != null))
                {
                    // The slots come from the 1-based bNum: bNum 1 uses 1..3 and bNum 4 uses
                    // 10..12. SetStr's row index maps to the same slots only while bNum equals the
                    // list index plus one.
                    p1.Col_3 = GetParam((uint)(1 + (p1.bNum - 1) * 3));
                    p1.Col_4 = GetParam((uint)(2 + (p1.bNum - 1) * 3));
                    p1.Col_5 = GetParam((uint)(3 + (p1.bNum - 1) * 3));
                }
            }
        }

        /// <summary>
        /// Reloads every row's three columns from the slots and then repaints; call it after any
        /// SetStr.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                UPKC_PRD_Param_Check_25_R pp = (UPKC_PRD_Param_Check_25_R)lstw.DataContext;

                if (pp != null)
                {
                    foreach (ListParamProverka_Check_25 p1 in pp.Where(pp1 => pp1 != null))
                    {
                        p1.Col_3 = GetParam((uint)(1 + (p1.bNum - 1) * 3));
                        p1.Col_4 = GetParam((uint)(2 + (p1.bNum - 1) * 3));
                        p1.Col_5 = GetParam((uint)(3 + (p1.bNum - 1) * 3));
                    }
                }
                UpdateListView();
            }
        }

        /// <summary>
        /// Marks all three slots of each ticked row as "не изм.". Rows are addressed by their
        /// position in the collection, which is the index SetStr expects.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null) return;

            UPKC_PRD_Param_Check_25_R pp = (UPKC_PRD_Param_Check_25_R)lstw.DataContext;

            if (pp == null) return;


            for (int i = 0; i < pp.Count; i++)
            {
                ListParamProverka_Check_25 p1 = pp[i];
                if (p1 == null || p1.cbC == false) continue;

                SetStr(i, "не изм.", -1);
            }
            UpdateLV();
        }

        /// <summary>
        /// Slot for row index and column twoindex is 1 + index*3 + twoindex; for example, index 2
        /// with column 1 gives slot 8. A value of -1 writes all three, and any value outside -1..2
        /// writes nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            // индекс один для всех элементов списка List
            // индекс ноль для всех элементов строки str

            if (twoindex == -1) { SetParam((uint)(1 + index * 3), str); SetParam((uint)(2 + index * 3), str); SetParam((uint)(3 + index * 3), str); }
            else
            {
                switch (twoindex)
                {
                    case 0: SetParam((uint)(1 + index * 3), str); break;
                    case 1: SetParam((uint)(2 + index * 3), str); break;
                    case 2: SetParam((uint)(3 + index * 3), str); break;
                }
            }
        }

        /// <summary>
        /// Copies each row's edited columns back into the slots before the base result is built, so
        /// that changes in the table reach the result.
        /// </summary>
        public override UPKC_PRD_Param_and_Result GetParam()
        {
            if (lstw != null)
            {
                UPKC_PRD_Param_Check_25_R pp = (UPKC_PRD_Param_Check_25_R)lstw.DataContext;

                if (pp != null)
                {
                    foreach (ListParamProverka_Check_25 p1 in pp.Where(pp1 => pp1 != null))
                    {
                        SetParam((uint)(1 + (p1.bNum - 1) * 3), p1.Col_3);
                        SetParam((uint)(2 + (p1.bNum - 1) * 3), p1.Col_4);
                        SetParam((uint)(3 + (p1.bNum - 1) * 3), p1.Col_5);
                    }
                }
            }
            return base.GetParam();
        }


        // поиск дерева элементов Name - имя Root корень
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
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
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }
            return null;
        }

        // поиск дерева элементов Name - имя Root корень
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                    return current;
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }
            return null;
        }
        // поиск дерева элементов Name - имя Root корень
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement f2 = null;
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        { f2 = current; tb.Background = Brushes.LightGreen; }
                        else
                        { tb.Background = Brushes.Transparent; _bStep_--; }
                    }
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }
            return f2;
        }

        private void BindConv()
        {
        }

        /// <summary>
        /// A binding already in use cannot be changed, so a copy with the new ConverterParameter
        /// replaces it. Path, converter, element name, mode, trigger and fallback are carried over.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;

            Binding bind = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (bind == null) return;

            Binding b = new Binding() { Path = bind.Path, Converter = bind.Converter, ConverterParameter = convParam, ElementName = bind.ElementName, Mode = bind.Mode, UpdateSourceTrigger = bind.UpdateSourceTrigger, FallbackValue = bind.FallbackValue };

            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
        }

        // обновление состояния таблицы
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lv = (lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);
                    if (lv == null) continue;

                    Object tlv = lv.Content;


                    TextBox tb0 = FindByName("tb", lv, 4) as TextBox;
                    TextBox tb1 = FindByName("tb", lv, 3) as TextBox;
                    TextBox tb2 = FindByName("tb", lv, 2) as TextBox;
                    TextBox tb3 = FindByName("tb", lv, 1) as TextBox;
                    TextBox tb4 = FindByName("tb", lv, 0) as TextBox;

                    Brush bc0 = Brushes.White;
                    Brush bc1 = Brushes.White;
                    Brush bc2 = Brushes.White;
                    Brush bc3 = Brushes.White;
                    Brush bc4 = Brushes.White;

                    Brush fc0 = Brushes.Black;
                    Brush fc1 = Brushes.Black;
                    Brush fc2 = Brushes.Black;
                    Brush fc3 = Brushes.Black;
                    Brush fc4 = Brushes.Black;

                    FontWeight fw0 = FontWeights.Normal;
                    FontWeight fw1 = FontWeights.Normal;
                    FontWeight fw2 = FontWeights.Normal;
                    FontWeight fw3 = FontWeights.Normal;
                    FontWeight fw4 = FontWeights.Normal;

                    // The active row gets the row colours, and its column iStep2 is shown in bold
                    // with the highlight colours. Only iStep2 values 0–4 highlight a column.
                    if (i == bStep)
                    {
                        bc0 = BG_tb_; fc0 = FG_tb_;
                        bc1 = BG_tb_; fc1 = FG_tb_;
                        bc2 = BG_tb_; fc2 = FG_tb_;
                        bc3 = BG_tb_; fc3 = FG_tb_;
                        bc4 = BG_tb_; fc4 = FG_tb_;
                        switch (iStep2)
                        {
                            case 0: fw0 = FontWeights.Bold; bc0 = BG_tb; fc0 = FG_tb; break;
                            case 1: fw1 = FontWeights.Bold; bc1 = BG_tb; fc1 = FG_tb; break;
                            case 2: fw2 = FontWeights.Bold; bc2 = BG_tb; fc2 = FG_tb; break;
                            case 3: fw3 = FontWeights.Bold; bc3 = BG_tb; fc3 = FG_tb; break;
                            case 4: fw4 = FontWeights.Bold; bc4 = BG_tb; fc4 = FG_tb; break;
                        }
                    }

                    SetParamElement(tb0, bc0, fc0, fw0);
                    SetParamElement(tb1, bc1, fc1, fw1);
                    SetParamElement(tb2, bc2, fc2, fw2);
                    SetParamElement(tb3, bc3, fc3, fw3);
                    SetParamElement(tb4, bc4, fc4, fw4);

                }
            }
        }

        private void SetParamElement(TextBox tb, Brush tb_bg, Brush tb_fg, FontWeight tb_fw)
        {
            // A null box is skipped, because a row may lack one of the five matches.
            if (tb != null)
            {
                tb.FontWeight = tb_fw;
                tb.Background = tb_bg;
                tb.Foreground = tb_fg;

                proc.UpdateDataFrameworkElement(tb);
            }
        }

        private void SetEnableDisableButton()
        {
            bool b1 = true;
            bool e1 = true;
            // Ok and Cancel are enabled only when no row is active and no run is in progress.
            if (bStep >= 0 || boStart_Stop == true) { b1 = false; e1 = false; }
            else { b1 = true; e1 = true; }

            btnOk.IsEnabled = b1;
            btnCancel.IsEnabled = e1;
        }


        public override void onBack(object sender, RoutedEventArgs e)
        {
            // onBack and onNext move bStep within 0..3. Each change resets iStep2 through the
            // setter and repaints.
            if (bStep > 0) bStep--;
            SetEnableDisableButton();
            return;
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            if (bStep < 3) bStep++;
            SetEnableDisableButton();

            return;
        }
        public override void onSave(object sender, RoutedEventArgs e)
        {

            double PWmA = double.MinValue;
            double PWDbm = double.MinValue;
            // Example: Uizm = 1 gives PWmA = 1/75 ≈ 0.01333 and PWDbm = 10·log10(13.33) ≈ 11.25.
            PWmA = Uizm * Uizm / 75;
            PWDbm = 10 * Math.Log10(1000 * proc.CheckZero(PWmA));

            
            // Steps 1–3 each write four fields. Step 0 returns without a refresh, and any other
            // value only refreshes.
            switch (bStep)
            {
                case 0:
                    return;
                case 1:
                    Param1 = Fout.ToString(); Param4 = Uizm.ToString(); Param5 = PWmA.ToString(); Param6 = PWDbm.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString(); Param10 = Uizm.ToString(); Param11 = PWmA.ToString(); Param12 = PWDbm.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString(); Param16 = Uizm.ToString(); Param17 = PWmA.ToString(); Param18 = PWDbm.ToString();
                    break;
            }

            UpdateLV();

        }

        public int iStep2
        {
            get { return _iStep2; }
            // Every assignment repaints the table, including assignments made through the bStep
            // setter.
            set { _iStep2 = value; UpdateListView(); }
        }

        public int bStep
        {
            get { return _bStep; }
            // Each assignment to bStep also sets iStep2 (0 for a row, -1 for none) and so repaints
            // the table.
            set { _bStep = value; iStep2 = _bStep >= 0 ? 0 : -1; }
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
            
            
        }

        /// <summary>
        /// Checks the radio button that matches bStep 0–3; any other value checks rb0.
        /// </summary>
        private void rb_Set()
        {
            bool value_rb0 = false;
            bool value_rb1 = false;
            bool value_rb2 = false;
            bool value_rb3 = false;

            switch (bStep)
            {
                case 0: value_rb0 = true; break;
                case 1: value_rb1 = true; break;
                case 2: value_rb2 = true; break;
                case 3: value_rb3 = true; break;
                default: value_rb0 = true; break;
            }
            rb0.IsChecked = value_rb0;
            rb1.IsChecked = value_rb1;
            rb2.IsChecked = value_rb2;
            rb3.IsChecked = value_rb3;

            SetEnableDisableButton();
        }

        private void win_Check_25_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
            
        }

        /// <summary>
        /// Enables or disables the "cb" checkbox in each row that has a container; onStart uses
        /// this to lock row choice during a run.
        /// </summary>
        private void Check_Enable(bool Enable = true)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lv = (lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);
                    ListParamProverka_Check_25 lst = lstw.Items[i] as ListParamProverka_Check_25;
                    if (lv == null) continue;

                    CheckBox cb = FindByName("cb", lv) as CheckBox;
                    if (cb != null)
                    {
                        cb.IsEnabled = Enable;
                        proc.UpdateDataFrameworkElement(cb);
                    }
                }

                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        /// <summary>
        /// Inverts cbC in the model for every row, including rows without a container, and then
        /// refreshes only the visible checkboxes.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lv = (lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);
                    ListParamProverka_Check_25 lst = lstw.Items[i] as ListParamProverka_Check_25;
                    if (lst != null)
                    {
                        lst.cbC = !lst.cbC;
                    }
                    if (lv == null) continue;

                    CheckBox cb = FindByName("cb", lv) as CheckBox;
                    if (cb != null)
                    {
                        proc.UpdateDataFrameworkElement(cb);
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
