/*
 * Runs a per-command check from a WPF window: a list view holds one row per command frequency, the
 * operator ticks rows, and a start toggle walks through the ticked rows one by one. Device replies
 * arrive through ReceiveMsg, which drives a small state machine held in bStep (the current row)
 * and iStep2 (the sub-step). It marshals its UI changes through Dispatcher.Invoke and records
 * results with SetStr into the shared parameter table that the row cells mirror. A background
 * thread running DoCheck only watches a timeout clock that counts while boStartCheck is set, and
 * fails the row when no result arrives in time. A second set of members (ReceiveMsg37, DoCheck37,
 * onStart37, SetNextStep37) ramps the output voltage against input D1, sweeps frequency around the
 * command frequency, plots the response and reads band edges from where the curve crosses a level
 * line. Starting needs onStart to find a ticked row, start the thread and get the operator's
 * confirmation before the first command is sent.
 */
using common_proc;
using common_sp;
using OxyPlot.Wpf;
using proc_func_const;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using OxyPlot;
using FontWeights = System.Windows.FontWeights;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Логика взаимодействия для check_37.xaml
    /// </summary>
    public partial class check_37 : CheckMain
    {
        #region ===== 1. ОБЪЯВЛЕНИЯ =====
        
        #region 1.1 Константы и диапазоны
        
        #region 1.1.1 Константы модуля
        public const byte sD2 = 0;
        public const byte eD2 = 1;

        public const byte avary_D1 = 1;
        public const byte avary_no_D1 = 0;

        /// <summary>
        /// Highest row index treated as a normal command row: in the ramp logic the expected D1
        /// level flips at bStep &gt;= iStepMax, that row sweeps ±200 Hz in 10 Hz steps instead of
        /// ±70 Hz in 5 Hz, and onStart rejects a first row above it.
        /// </summary>
        private const byte iStepMax = 14;
        #endregion
        
        #region 1.1.2 Диапазоны частот/напряжений
        /// <summary>
        /// Coarse and fine increments of the ReceiveMsg37 voltage ramp: it climbs by UstepH until
        /// the D1 condition has held more than three times in a row, backs off one coarse step and
        /// continues with UstepL, e.g. 0.500 V drops to 0.475 V and the next rises are 0.005 V
        /// each.
        /// </summary>
        double UstepH = 0.025;
        double UstepL = 0.005;
        /// <summary>
        /// Output-voltage limits checked in ReceiveMsg37 (100000/24): once Uout leaves [Umin, Umax]
        /// the check is stopped instead of sending the level. Ustep holds the current signed
        /// increment.
        /// </summary>
        double Umin = proc_func_const.Constants.MIN_U_GEN_1,
               Umax = proc_func_const.Constants.MAX_U_GEN_1,
               Ustep = 0.02;
        /// <summary>
        /// Frequency range from the shared constants; Fstep is overwritten by SetFout and by the
        /// 180/35 handler with 5 Hz or 10 Hz depending on the row.
        /// </summary>
        double Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1,
               Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1,
               Fstep = 1.0;
        #endregion
        
        #region 1.1.3 Таймеры и задержки
        /// <summary>
        /// Set just before Fкч is re-sent after message 111/93, so the log line can report how long
        /// the resend plus its 500 ms pause took.
        /// </summary>
        DateTime startTime_Imp = DateTime.Now; // время начала Imp
        /// <summary>
        /// Seconds DoCheck lets pass with boStartCheck set before it treats the step as timed out;
        /// with 10.0 a row with no measured time fails a little after ten seconds.
        /// </summary>
        private double dTime_Ожид = 10.0;
        double dTime_Ожид_ = 10.0;
        #endregion
        
        #region 1.1.4 Цвета для UI
        SolidColorBrush BG_Active_Step = Brushes.Red;

        /// <summary>
        /// PowderBlue background with red text marks, inside the active row, the cells that belong
        /// to the current iStep2 sub-step.
        /// </summary>
        SolidColorBrush BG_tb = Brushes.PowderBlue;
        /// <summary>
        /// Blue background and foreground applied by UpdateListView to every cell of the row at
        /// index bStep.
        /// </summary>
        SolidColorBrush BG_tb_ = Brushes.Blue;

        SolidColorBrush FG_tb = Brushes.Red;
        SolidColorBrush FG_tb_ = Brushes.Blue;
        #endregion
        
        #endregion
        
        #region 1.2 Поля состояния

        // Внутреннее состояние процессов
        private int _bStep;                         // Текущий шаг проверки
        private int _iStep2;                       // Состояние внутреннего автомата (iStep2)
        /// <summary>
        /// Command count read from the base class at construction and passed to AddElements in
        /// SetParam to size the row list.
        /// </summary>
        private int TekCountCommands;
        
        // Внутреннее состояние реле и датчиков
        private volatile byte D1;                 // Текущее состояние входа D1
        /// <summary>
        /// D1 and D2 are written on the message thread from message 190/44 and read from UI-thread
        /// lambdas, hence volatile.
        /// </summary>
        private volatile byte D2;                 // Текущее состояние входа D2
        
        // Внутреннее состояние синхронизации (volatile для thread-safe)
        private volatile bool boReady;
        /// <summary>
        /// boReadySend_Gen is raised by the watchdog loop when the timeout expires and cleared by
        /// the UI-thread code that reacts to it; boReadyRead_Ampl is set after each such reaction.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        
        // Внутреннее состояние процессов (volatile для thread-safe)
        private volatile bool boStart_Stop;
        /// <summary>
        /// boStartCheck arms the watchdog: while it is false DoCheck keeps resetting its start
        /// time, so code clears it around modal dialogs and restores the saved value afterwards to
        /// keep the operator's wait out of the timeout.
        /// </summary>
        private volatile bool boStartCheck;
        /// <summary>
        /// boStopCheck ends the DoCheck loop; RequestStopAllThread and every stop path set it.
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// bMsecGo is set once a command impulse has been sent for the current row and makes later
        /// 111/77 messages return early until the row is finished and the flag is cleared.
        /// </summary>
        private volatile bool bMsecGo;
        /// <summary>
        /// boGetTime admits a 160/115 time reply only after 160/114 has opened it; the handler
        /// closes it again so a repeated reply is ignored.
        /// </summary>
        private bool boGetTime;
        
        // Внутреннее состояние счетчиков
        private volatile uint ui32_GenSend;
        /// <summary>
        /// Counters bumped by the watchdog each time it acts on a timeout.
        /// </summary>
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// bCount counts consecutive D1 samples meeting the retry condition in ReceiveMsg37; it is
        /// reset whenever the condition fails or the branch acts on it.
        /// </summary>
        private byte bCount;
        
        // Внутреннее состояние таймеров
        private DateTime startTime_;               // время начала
        
        // Внутреннее состояние потоков
        private System.Threading.Thread ThreadCheck; // Поток проверки
        
        // Прочие внутренние поля
        private int lStep;
        private double Fверх;
        private double Fниз;
        private double Fср;
        private double Fширина;
        
        private volatile bool boFirst;
        /// <summary>
        /// boSetD marks that a fresh D1/D2 sample arrived through ReceiveMsg37 (190/44); the ramp
        /// branches consume it by clearing it, and sub-step 0 resends the output instead of judging
        /// a stale sample.
        /// </summary>
        private bool boSetD;
        /// <summary>
        /// boFirstD is true right after the switch to the fine step; if the D1 condition again
        /// holds more than three times before any miss, the ramp steps down by UstepL instead of
        /// finishing.
        /// </summary>
        private bool boFirstD;
        
        double dUped;
        /// <summary>
        /// Fн1 and Fв1 bound the frequency sweep around the row's command frequency; Uф_вых_сраб
        /// holds the voltage recorded at sub-step 3 and divides the peak at the end of the sweep,
        /// with MinValue meaning not measured yet.
        /// </summary>
        double Fн1, Fв1, Uф_вых_сраб;
        
        /// <summary>
        /// Band edges, width and centre computed by OnAnnotation from the level-line crossings; all
        /// stay double.MinValue when fewer than two crossings are found.
        /// </summary>
        public double dFpolosa_Central;
        public double dFpolosa_Left;
        public double dFpolosa_Right;
        public double dFpolosa;
        
        private bool _Start_Stop;
        #endregion

        #region 1.3 Публичные свойства
        /// <summary>
        /// iCountD2 counts qualifying D2 samples in the 111/77 path; it is reset whenever a row
        /// starts or a sample does not qualify.
        /// </summary>
        public int iCountD2 { get; set; }          // Счетчик D2
        /// <summary>
        /// Every assignment repaints the list highlighting through UpdateListView, so sub-step
        /// changes show at once in the active row.
        /// </summary>
        public int iStep2 { get { return _iStep2; } set { _iStep2 = value; UpdateListView(); } }
        /// <summary>
        /// Setting the row also resets the sub-step: an index of 0 or more gives iStep2 0, a
        /// negative one gives -1, so iStep2 must be assigned after bStep when both change.
        /// </summary>
        public int bStep { get { return _bStep; } set { _bStep = value; iStep2 = _bStep >= 0 ? 0 : -1; } }
        public double Uizm2 { get { return _Uizm2; } set { _Uizm2 = value; } }
        /// <summary>
        /// These setters refresh the bound text box through proc.UpdateDataFrameworkElement; Uizm2
        /// and Iizm have no element to refresh.
        /// </summary>
        public double Uizm { get { return _Uizm; } set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } }
        /// <summary>
        /// double.MinValue in these fields means no value yet; later code tests value &gt;
        /// double.MinValue / 2 to tell a real reading from that marker.
        /// </summary>
        double _Uizm2, _Uizm, _dTime, _Fizm, _Iizm, dFtek;
        public double dTime { get { return _dTime; } set { _dTime = value; proc.UpdateDataFrameworkElement(tbdTime); } }
        public double Fout { get { return _Fizm; } set { _Fizm = value; proc.UpdateDataFrameworkElement(tbFout); } }
        public double Iizm { get { return _Iizm; } set { _Iizm = value; } }
        public double Uout { get { return _Uout; } set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); } }
        double _Uout;

        /// <summary>
        /// iCount counts repeated amplitude readings in ReceiveMsg37 180/35; a reading is used only
        /// after more than three repeats.
        /// </summary>
        protected byte iCount;
        /// <summary>
        /// Mirrors boStart_Stop for the Start/Stop toggle binding and refreshes that button.
        /// </summary>
        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }
        #endregion

        #endregion

        /// <summary>
        /// Builds the window in idle state: the instance is its own binding source, a 1700-entry
        /// parameter table is allocated, the list hooks container generation, readings get the
        /// MinValue marker and bStep -1 puts iStep2 at -1 before the buttons are set for idle.
        /// </summary>
        public check_37()
        {
            // Captures the base-class command count before any parameter load.
            TekCountCommands = CountCommands;
            this.DataContext = this;
            _Param = new string[1700];
            Uout = 1.0;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Hooks generator status so BindConv runs once row containers exist.
            lstw.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;
            Fout = Iizm = double.MinValue;
            Uizm = double.MinValue;
            Uout = 1.0;
            bStep = -1;
            iStep2 = -1;
            // With bStep -1 and not running, OK and Cancel end up enabled.
            SetEnableDisableButton();
        }

        void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null)
            {
                // BindConv runs while the list is generating or has generated its row containers,
                // since the cells exist only then.
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated || lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }

        /// <summary>
        /// Mediator constructor: registers with the group mediator, starts stopped and labels the
        /// plot axes, axis 0 in volts up to 10 and axis 1 in hertz up to 1.2 MHz.
        /// </summary>
        public check_37(proc_func_const.GroupMediator Mediator)
            : this()
        {
            base.SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
            oxypGraphAFC_check24.ReesterTypeRecord = 3;
            // Axes are only touched when AssertAxes reports that they exist.
            if (oxypGraphAFC_check24.AssertAxes())
            {
                OxyPlot.Axes.Axis x = oxypGraphAFC_check24.mm.Model.Axes[0];
                x.Title = "В";
                x.Maximum = 10.0;
                x.Minimum = 0.0;
                OxyPlot.Axes.Axis x1 = oxypGraphAFC_check24.mm.Model.Axes[1];
                x1.Title = "Гц";
                x1.Maximum = 1.2e6;
                x1.Minimum = 0.0;
            }
            // Default impulse length of 13 ms used by SetImpulseRegim; SetParam later replaces it
            // from Param70.
            dTime = 0.013;
        }

        #region ===== 2. ПУБЛИЧНЫЙ ИНТЕРФЕЙС =====
        
        #region 2.1 Методы
        #endregion

        #region 2.2 События
        /// <summary>
        /// Обработчик кнопки OK
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Marks the dialog accepted both for WPF and for the base-class Result before closing.
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Основной обработчик сообщений от устройства
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message first, even while this window is hidden; only a
            // visible window goes on to the switch below.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible)
                return;

            // The type code of the first payload decides how it is read; a null payload gives
            // TypeCode.Empty, so no branch casts it.
            TypeCode tCod1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case 111:
                    if (command == 93)
                    {
                        // Handled only while running with a current row; the work runs on the UI
                        // thread because it touches bound properties.
                        if (IsVisible && boStart_Stop && bStep >= 0)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Fout = Fкч;
                                // Impulse mode is reset before Fкч is sent at Uout; the elapsed
                                // time in the log includes the 500 ms pause.
                                ReSetImpulseRegim();
                                startTime_Imp = DateTime.Now;
                                Out_U_F1_Out1(Fкч, Uout, Fкч);

                                proc.ThreadSleep(500.0);
                                TimeSpan ts = DateTime.Now - startTime_Imp;

                                SendMsg(10001, 1, string.Format("Выдаем Fкч после импульса Выход 1 {0}Гц {1}В {2} {3}", Fкч, Uout, DateTime.Now, ts.TotalMilliseconds));
                            }));
                        }
                    }
                    else if (command == 77)
                    {
                        // Command 77 splits on D1: with D1 at 1 the operator is asked to press the
                        // start button on the post and Fкч is sent; with D1 at 0 the row's command
                        // impulse is prepared and sent.
                        if (IsVisible && boStart_Stop && bStep >= 0)
                        {
                            if (D1 == 1)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // The watchdog is disarmed while the modal box is open and
                                    // restored afterwards, so the operator's wait does not count
                                    // toward the timeout.
                                    bool i = boStartCheck;
                                    boStartCheck = false;
                                    if (MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK, (uint)Int32.MaxValue, false) == MessageBoxResult.Cancel)
                                    {
                                        // Cancel toggles the check off through onStart and clears
                                        // the row; boStartCheck is not restored on this path.
                                        onStart(null, null);
                                        lstw.SelectedIndex = -1;
                                        bStep = -1;
                                        boStopCheck = true;
                                        return;
                                    }
                                    boStartCheck = i;
                            
                                    Fout = Fкч;
                                    ReSetImpulseRegim();
                                    Out_U_F1_Out1(Fкч, Uout, Fкч);

                                    proc.ThreadSleep(500.0);
                                    SendMsg(10001, 1, string.Format("Выдаем Fкч Выход 1 {0}Гц {1}В", Fкч, Uout));
                                }));
                            }
                            else
                            {
                                // Once the impulse for this row is out, further 77 messages are
                                // dropped until the row ends.
                                if (bMsecGo)
                                    return;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Sub-step 0 asks the operator to wire D2 to the current
                                    // command (row index + 1), then moves to sub-step 1 and posts
                                    // 111/77 again to continue.
                                    if (iStep2 == 0)
                                    {
                                        bool o = boStartCheck;
                                        boStartCheck = false;
                                        string s = string.Format("Подключите D2 к выходу команды {0} и нажмите кнопку 'OK'", bStep + 1);

                                        // разрешаем получать время по входу М1.1(2)
                                        boGetTime = false;
                                        MessageBoxEx.Show(s, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, (uint)Int32.MaxValue, false);
                                        boStartCheck = o;

                                        iStep2 = 1;
                                        iCountD2 = 0;
                                        SendMsg(111, 77, this);
                                        return;
                                    }
                            
                                    if (bMsecGo)
                                        return;
                            
                                    // The D2 counter advances only when it already exceeds 3 and
                                    // D2 is 1; past 10 the row is marked failed and the next row
                                    // starts, otherwise the counter is cleared and the message
                                    // dropped. Any other case clears the counter and goes on to
                                    // send.
                                    if (D2 == 1 && iCountD2 > 3)
                                    {
                                        iCountD2++;
                                        if (iCountD2 > 10)
                                        {
                                            SetStr(bStep, "не прошла");
                                            UpdateLV();
                                            boStartCheck = false;
                                            bMsecGo = false;
                                            GoNextStep();
                                            return;
                                        }
                                        else
                                        {
                                            iCountD2 = 0;
                                            return;
                                        }
                                    }
                                    iCountD2 = 0;
                            
                                    proc.ThreadSleep(500.0);
                                    // bMsecGo is set before the device is configured, so 77
                                    // messages arriving meanwhile return at once.
                                    bMsecGo = true;

                                    SendMsg(90, 42, (uint)50);

                                    MSec_Param MSparam_1 = new MSec_Param { bType = 0, bNumKontakt = 1, bSost = 3 };
                                    // N and T are fixed at 4 and 1, so MSparam_1 keeps contact 1
                                    // and state 3 from its initializer with bType 3, and MSparam_2
                                    // becomes contact 2, state 0, bType 0.
                                    int N = 4, T = 1;
                                    switch (N)
                                    {
                                        case 0: MSparam_1.bSost = 3; MSparam_1.bNumKontakt = 1; MSparam_1.bType = 0; break; // ------ ТВ-1 имя:1
                                        case 1: MSparam_1.bSost = 3; MSparam_1.bNumKontakt = 2; MSparam_1.bType = 0; break; // ------ ТВ-2 имя:2
                                        case 2: MSparam_1.bSost = 3; MSparam_1.bNumKontakt = 1; MSparam_1.bType = 1; break; // ------ ТвЫ-1 имя:3
                                        case 3: MSparam_1.bSost = 3; MSparam_1.bNumKontakt = 2; MSparam_1.bType = 1; break; // ------ ТвЫ-2 имя:4
                                        case 4: MSparam_1.bType = 3; break; // MS_РАСС_ИiА  имя:19
                                        case 5: MSparam_1.bType = 4; break; // MS_Пр_ИiА  имя:20
                                    }
                                    // The two parameter sets go out as 60/113 and 60/114 before
                                    // the impulse.
                                    SendMsg(60, 113, MSparam_1);

                                    MSec_Param MSparam_2 = new MSec_Param { bType = 0, bNumKontakt = 1, bSost = 3 };
                                    switch (T)
                                    {
                                        case 0: MSparam_2.bSost = 3; MSparam_2.bNumKontakt = 1; MSparam_2.bType = 0; break; // ------ ТВ-1 имя:1
                                        case 1: MSparam_2.bSost = 0; MSparam_2.bNumKontakt = 2; MSparam_2.bType = 0; break; // ------ ТВ-2 имя:2
                                    }
                                    SendMsg(60, 114, MSparam_2);
                                    // A row needs an entry in CommandFreq; without one it is
                                    // marked 'error 0' and the next row starts.
                                    if (CommandFreq != null && CommandFreq.Length > bStep)
                                    {
                                            SendMsg(60, 901);
                                            // Arming the watchdog here starts the timeout: if no
                                            // measured time arrives through 160/114 and 160/115
                                            // within dTime_Ожид, DoCheck fails the row.
                                            boStartCheck = true;
                                            Digital_OUT_K1(false);
                                            Fout = CommandFreq[bStep];
                                            // The command goes out in impulse mode 7 lasting dTime
                                            // at 1.10 × Uout; with Uout 2.0 and dTime 0.013 that
                                            // is 2.2 V for 13 ms, while the log line reports Uout
                                            // itself.
                                            SetImpulseRegim(7, dTime);
                                            Out_U_F1_Out1(Fout, 1.10d * Uout, 0.00d);
                                            SendMsg(10001, 1, string.Format("iStep2 == 0 Выдаем команду Выход 1 {0}Гц {1}В на {2} мс", Fout, Uout, dTime * 1e3));
                                    }
                                    else
                                    {
                                        SetStr(bStep, "error 0");
                                        UpdateLV();
                                        boStartCheck = false;
                                        bMsecGo = false;
                                        GoNextStep();
                                    }
                                }));
                            }
                        }
                    }
                    break;
                // Message 160 is the time reply chain: 114 reports that a time was measured and
                // triggers the 60/115 request, 115 carries the value.
                case 160:
                    switch (command)
                    {
                        case 114:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(10001, 1, string.Format("измерилось время, запрашиваем"));
                                // Opening the gate before the request makes the following 115
                                // reply acceptable.
                                boGetTime = true;
                                SendMsg(60, 115);
                            }));
                            break;
                        case 115:
                            // Only a UInt64 payload while the gate is open is accepted; the gate
                            // closes at once so a repeated reply cannot pass the row twice.
                            if (tCod1 == TypeCode.UInt64 && oParam1 != null && boGetTime) // прошло время
                            {
                                boGetTime = false;
                                ulong uiTime = (ulong)oParam1;

                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // The raw count is converted with proc.GetTimeMS; a received
                                    // time marks the row passed and GoNextStep starts the next
                                    // one.
                                    double tt = proc.GetTimeMS(uiTime);
                                    SendMsg(10001, 1, string.Format("вход {1}, время {0}", tt, bStep + 1));
                                    SetStr(bStep, "прошла");
                                    UpdateLV();
                                    boStartCheck = false;
                                    bMsecGo = false;
                                    GoNextStep();
                                }));
                            }
                            break;
                    }
                    break;
                case 121:

                    if (command == 35)
                    {
                        // Readings from message 121 are shown only while running and with bStep
                        // other than 0.
                        if (IsVisible && boStart_Stop && bStep != 0)
                        {
                            double U__ = double.MinValue;

                            if (oParam1 == null)
                                break;
                            
                            // A UInt64 is a raw accumulated value turned into RMS as sqrt(raw /
                            // divisor); in this branch message is 121, so DIV_RMS_ADC1 applies,
                            // and a raw value four times the divisor gives 2.0. A Double is taken
                            // as is; any other type leaves the MinValue marker.
                            if (tCod1 == TypeCode.UInt64)
                            {
                                ulong i = (ulong)oParam1;
                                U__ = Math.Sqrt((double)i / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }

                            if (tCod1 == TypeCode.Double)
                                U__ = (double)oParam1;
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Uizm = U__;
                            }));
                        }
                    }
                    else if (command == 72)
                    {
                        // Command 72 updates the shown frequency from either a byte frame or a
                        // Double.
                        if (IsVisible && boStart_Stop && bStep != 0 && oParam1 != null)
                        {
                            if (tCod1 == TypeCode.Object)
                            {
                                byte[] bData = (byte[])oParam1;
                                // Frames shorter than 7 bytes are ignored; bytes 3 to 6 are paired
                                // by proc.MakeUInt16 and joined by proc.MakeUInt32 into the count
                                // shown as Fout.
                                if (bData.Length > 6)
                                {
                                    ushort w34 = proc.MakeUInt16(bData[4], bData[3]);
                                    ushort w56 = proc.MakeUInt16(bData[6], bData[5]);
                                    uint N = proc.MakeUInt32(w56, w34);
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        Fout = N;
                                    }));
                                }
                            }
                            else if (tCod1 == TypeCode.Double)
                            {
                                double data = (double)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Fout = data;
                                }));
                            }
                        }
                    }
                    break;
                case 190:
                    // Message 190/44 carries the digital input byte; a non-byte payload leaves 0,
                    // so both inputs read 0.
                    if (command == 44 && oParam1 != null)
                    {
                        byte bB = 0;
                        switch (tCod1)
                        {
                            case TypeCode.Byte:
                                bB = (byte)oParam1;
                                break;
                        }
                        // D1 and D2 are bits 1 and 2 as proc.GetBit numbers them.
                        D1 = (byte)proc.GetBit((UInt32)bB, 1);
                        D2 = (byte)proc.GetBit((UInt32)bB, 2);
                        
                        if (boStart_Stop)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // Running state is checked again inside the lambda because the
                                // check may have stopped before the UI thread runs it.
                                if (boStart_Stop)
                                    inD1.IsChecked = D1 == 1;
                                if (boStart_Stop)
                                    inD2.IsChecked = D2 == 1;
                            }));
                        }
                    }
                    break;
            }
        }

        public void ReceiveMsg37(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // Handles the voltage-ramp and frequency-sweep variant; unlike ReceiveMsg it does not
            // forward to the base class and ignores everything while hidden.
            if (!IsVisible)
                return;

            TypeCode tCod1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case 100000:
                    // 100000/24 sets the output: a Double payload is added to Uout and clears both
                    // retry counters, no payload resends the current level.
                    if (command == 24)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            double dU = 0.0;
                            if (tCod1 == TypeCode.Double)
                            {
                                dU = (double)oParam1;
                                iCount = bCount = 0;
                            }
                            Uout += dU;
                            // Leaving the voltage range, or a row at or past iStepMax, ends the
                            // check through onStart instead of sending.
                            if (Uout > Umax || Uout < Umin || bStep >= iStepMax)
                            {
                                boStopCheck = true;
                                if (boStart_Stop)
                                    onStart(null, null);
                                return;
                            }
                            // boReady is set and the watchdog's pending flag cleared before Fout
                            // goes out at the new Uout with third argument 0.
                            boReady = true;
                            boReadySend_Gen = false;
                            Out_U_F1_Out1(Fout, Uout, 0.0);
                        }));
                    }
                    else if (command == 80)
                    {
                        int iMode = 0;
                        if (tCod1 == TypeCode.Int32)
                            iMode = (int)oParam1;
                        // Mode 3 restarts a downward ramp: readings are cleared, Ustep becomes
                        // -UstepH, Uout 0.525 V, and the step is forwarded to ReceiveMsg as
                        // 100000/24.
                        if (iMode == 3)
                        {
                            Uizm2 = Uizm = double.MinValue;
                            Ustep = -UstepH;
                            Uout = 0.5 + UstepH;
                            ReceiveMsg(100000, 24, Ustep);
                            boStartCheck = true;
                        }
                    }
                    break;
                case 111:
                    if (IsVisible && boStart_Stop && bStep >= 0)
                    {
                        // 111/77 advances the sub-step machine of the current row; each branch
                        // runs on the UI thread.
                        if (command == 77)
                        {
                            switch (iStep2)
                            {
                                case 0:
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Without a fresh D sample the current level is resent and
                                        // the row waits for the next 190/44.
                                        if (!boSetD)
                                        {
                                            ReceiveMsg(100000, 24);
                                            return;
                                        }
                                        // For rows below iStepMax D1 must be 0 to proceed, from
                                        // iStepMax on it must be 1; a wrong level is retried after
                                        // 200 ms, and the fifth consecutive wrong sample (bCount
                                        // already 4) shows a wiring warning and stops the check.
                                        if ((D1 == 1 && bStep < iStepMax) || (D1 == 0 && bStep >= iStepMax))
                                        {
                                            if (bCount > 3)
                                            {
                                                bCount = 0;
                                                boStopCheck = true;
                                                MessageBox.Show(string.Format("D1 {0}, проверьте схему соединения", D1 == 0 ? "разомкнут" : "замкнут"), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                                                onStart(null, null);
                                                return;
                                            }
                                            bCount++;
                                            proc.ThreadSleep(200.0);
                                            ReceiveMsg(100000, 24);
                                            boSetD = false;
                                            return;
                                        }
                                        else
                                        {
                                            // With the expected level the ramp starts: sub-step 1,
                                            // coarse step, Uout from 0 and the row's command
                                            // frequency.
                                            iStep2 = 1;
                                            bCount = 0;

                                            Ustep = UstepH;
                                            Uout = 0.0;
                                            if (CommandFreq != null && CommandFreq.Length > bStep)
                                                Fout = CommandFreq[bStep];

                                            ReceiveMsg(100000, 24, 0.0);
                                        }
                                    }));
                                    // The sample is consumed after the UI-thread work, so the next
                                    // 111/77 waits for a new one.
                                    boSetD = false;
                                    break;
                                case 1:
                                case 2:
                                    // The 200 ms pause is its own UI-thread call, run before the
                                    // D1 test below.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        proc.ThreadSleep(200.0);
                                    }));
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Here the same D1 condition counts as a hit: four hits
                                        // are absorbed by re-posting 111/77 through ReceiveMsg,
                                        // the fifth (bCount already 4) acts on the sub-step; any
                                        // miss clears the counters and steps the voltage by Ustep.
                                        if ((D1 == 1 && bStep < iStepMax) || (D1 == 0 && bStep >= iStepMax))
                                        {
                                            if (bCount > 3)
                                            {
                                                bCount = 0;
                                                switch (iStep2)
                                                {
                                                    case 1:
                                                        // Coarse phase done: step back one coarse step,
                                                        // switch to UstepL and enter sub-step 2; e.g. 0.500
                                                        // V becomes 0.475 V and each later rise is 0.005 V.
                                                        iStep2++;
                                                        Uout -= Ustep;
                                                        Ustep = UstepL;
                                                        ReceiveMsg(100000, 24, Ustep);
                                                        boFirstD = true;
                                                        break;
                                                    case 2:
                                                        {
                                                            // In the fine phase, hits right after the switch
                                                            // (boFirstD still set) lower the level by one fine
                                                            // step; hits after a miss end the ramp, request
                                                            // 80/45 and move to sub-step 3.
                                                            if (boFirstD)
                                                            {
                                                                ReceiveMsg(100000, 24, -Ustep);
                                                            }
                                                            else
                                                            {
                                                                boStartCheck = false;
                                                                SendMsg(80, 45);
                                                                iStep2++;
                                                            }
                                                        }
                                                        break;
                                                }
                                                boSetD = false;
                                                return;
                                            }
                                            else
                                            {
                                                bCount++;
                                                boSetD = false;
                                                ReceiveMsg(111, 77);
                                                return;
                                            }
                                        }
                                        bCount = 0;
                                        boFirstD = false;
                                        ReceiveMsg(100000, 24, Ustep);
                                    }));
                                    boSetD = false;
                                    break;
                                case 4:
                                    // Sub-step 4 sets the fixed 1.44 V level with the fine step
                                    // and moves to sub-step 5; the watchdog is disarmed while
                                    // these change.
                                    Dispatcher.Invoke(new Action(() =>
                                       {
                                           boStartCheck = false;
                                           Uout = 1.440d;
                                           Ustep = UstepL;
                                           iStep2++;
                                           ReceiveMsg(100000, 24, 0.0);
                                           boStartCheck = true;
                                       }));
                                    break;
                                case 3:
                                case 5:
                                    // Sub-steps 3 and 5 clear the reading and request 80/45, whose
                                    // reply arrives as 180/35.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        boStartCheck = false;
                                        Uizm = double.MinValue;
                                        SendMsg(80, 45);
                                        boStartCheck = true;
                                    }));
                                    break;
                                case 7:
                                    // Sub-step 7 means the sweep frequency is set: it becomes 8
                                    // and a reading is requested.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        boStartCheck = false;
                                        iStep2 = 8;
                                        SendMsg(80, 45);
                                        boStartCheck = true;
                                    }));
                                    break;
                            }
                        }
                    }
                    break;
                case 180:
                    // 180/35 carries the amplitude reading that closes sub-steps 3, 5 and 8.
                    if (command == 35)
                    {
                        if (IsVisible && boStart_Stop && bStep >= 0)
                        {
                            double U__ = double.MinValue;

                            if (oParam1 == null)
                                break;

                            // Same conversion as 121/35, but message here is 180, so the
                            // DIV_RMS_ADC2 divisor applies.
                            if (tCod1 == TypeCode.UInt64)
                            {
                                ulong i = (ulong)oParam1;
                                U__ = Math.Sqrt((double)i / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }

                            if (tCod1 == TypeCode.Double)
                                U__ = (double)oParam1;

                            Dispatcher.Invoke(new Action(() =>
                                {
                                    Uizm = U__;
                                    // Outside the sweep a reading is used only after four
                                    // re-requests: with iCount 0 to 3 each reply asks again, and
                                    // the fifth reply (iCount 4) is processed; sweep points in
                                    // sub-steps 7 and 8 use the first reply.
                                    if (iStep2 != 7 && iStep2 != 8 && iCount <= 3)
                                    {
                                        iCount++;
                                        SendMsg(80, 45);
                                        return;
                                    }
                                    iCount = 0;
                                    switch (iStep2)
                                    {
                                        case 3:
                                            // Sub-step 3 keeps the reading as Uф_вых_сраб, passes
                                            // it in millivolts to SetStr and moves to sub-step 4.
                                            Uф_вых_сраб = Uizm;
                                            SetStr(bStep, (Uizm * 1000.0).ToString(), iStep2);
                                            iStep2 = 4;
                                            UpdateLV();
                                            ReceiveMsg(100000, 24, 0.0);
                                            break;
                                        case 5:
                                            SetStr(bStep, (Uizm * 1000.0).ToString(), iStep2);
                                            iStep2++;
                                            UpdateLV();

                                            boStartCheck = false;
                                            boStartCheck = false;
                                            // Sub-step 5 prepares the sweep: rows at or past
                                            // iStepMax span ±200 Hz in 10 Hz steps, others ±70 Hz
                                            // in 5 Hz; e.g. 3120 Hz gives 3050 to 3190 Hz.
                                            if (bStep >= iStepMax)
                                            {
                                                Fн1 = Fout - 200.0;
                                                Fв1 = Fout + 200.0;
                                                Fstep = 10;
                                            }
                                            else
                                            {
                                                Fн1 = Fout - 70.0;
                                                Fв1 = Fout + 70.0;
                                                Fstep = 5;
                                            }

                                            // The plot shows 0 to 0.2 on axis 0 and the sweep
                                            // range padded by 10 Hz each side on axis 1, with
                                            // earlier points cleared.
                                            if (oxypGraphAFC_check24 != null && oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Axes != null)
                                            {
                                                oxypGraphAFC_check24.mm.Model.Axes[0].Maximum = 0.2;
                                                oxypGraphAFC_check24.mm.Model.Axes[0].Minimum = 0.0;
                                                oxypGraphAFC_check24.mm.Model.Axes[1].Maximum = Fв1 + 10.0;
                                                oxypGraphAFC_check24.mm.Model.Axes[1].Minimum = Fн1 - 10.0;

                                                oxypGraphAFC_check24.ClearPointsAllGraph();
                                                oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
                                            }

                                            // The sweep starts at Fн1 with 1.44 V; sub-step 7 then
                                            // requests the first reading.
                                            iStep2 = 7;
                                            Fout = Fн1;
                                            Out_U_F1_Out1(Fout, 1.440d, 0.00d);

                                            break;
                                        case 8:
                                            // The half-step margin ends the sweep after Fв1 itself
                                            // was measured: with Fв1 3190 and step 5, at 3185 the
                                            // test 3190 > 3192.5 fails so 3190 is measured next,
                                            // and at 3190 the test 3195 > 3192.5 ends it.
                                            if (Fout + Fstep > Fв1 + Fstep / 2.0)
                                            {
                                                double ft, fn, dV;
                                                // CalcParam hands back the peak as dV and the left
                                                // and right level-line crossings as ft and fn; each
                                                // stays MinValue when not found.
                                                CalcParam(out dV, out ft, out fn);
                                                SetStr(bStep, (dV * 1000.0).ToString(), 4);
                                                if (ft > double.MinValue / 2.0)
                                                    SetStr(bStep, ft.ToString(), 0);
                                                if (fn > double.MinValue / 2.0)
                                                    SetStr(bStep, fn.ToString(), 8);

                                                // The centre is computed only when both edges exist,
                                                // e.g. 3080 and 3160 give 3120; the peak to
                                                // Uф_вых_сраб ratio needs both values, with
                                                // proc.CheckZero applied to the divisor.
                                                if (fn > double.MinValue / 2.0 && ft > double.MinValue / 2.0)
                                                    SetStr(bStep, ((fn + ft) / 2.0).ToString(), 1);
                                                if (Uф_вых_сраб > double.MinValue / 2.0 && dV > double.MinValue / 2.0)
                                                    SetStr(bStep, (dV / proc.CheckZero(Uф_вых_сраб)).ToString(), 6);

                                                UpdateLV();
                                                GoNextStep();
                                            }
                                            else
                                            {
                                                if (oxypGraphAFC_check24 != null && oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null)
                                                {
                                                    // Each point is added as (Fout, Uizm) and axis 0
                                                    // gets a NaN maximum so OxyPlot scales it
                                                    // automatically; the sweep then moves up one step
                                                    // and returns to sub-step 7.
                                                    oxypGraphAFC_check24.AddPointToGraph(1, Fout, Uizm);
                                                    oxypGraphAFC_check24.mm.Model.Axes[0].Maximum = double.NaN;
                                                    oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
                                                }

                                                iStep2 = 7;
                                                Fout += Fstep;
                                                Out_U_F1_Out1(Fout, 1.440d, 0.00d);
                                            }
                                            break;
                                    }
                                }));
                        }
                    }
                    else if (command == 50)
                    {
                        // 180/50 logs a line and sends 80/49.
                        if (IsVisible)
                        {
                            // The log line is queued on the current thread's dispatcher, while the
                            // request goes through the window's dispatcher synchronously.
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, string.Format("запрос данных с оссцил 2"));
                            }));
                            Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(80, 49);
                            }));
                        }
                    }
                    break;
                case 190:
                    if (command == 44 && oParam1 != null)
                    {
                        byte bB = 0;
                        switch (tCod1)
                        {
                            case TypeCode.Byte:
                                bB = (byte)oParam1;
                                break;
                        }
                        D1 = (byte)proc.GetBit((UInt32)bB, 1);
                        D2 = (byte)proc.GetBit((UInt32)bB, 2);
                        // Unlike ReceiveMsg, this path marks the sample fresh for the ramp
                        // branches of 111/77.
                        boSetD = true;
                        if (boStart_Stop)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                if (boStart_Stop)
                                    inD1.IsChecked = D1 == 1;
                                if (boStart_Stop)
                                    inD2.IsChecked = D2 == 1;
                            }));
                        }
                    }
                    break;
            }
        }
        #endregion

        #region 2.3 Методы работы с графиком
        public bool AssertGraph(int iSeries)
        {
            // True when series iSeries exists in the plot model and is not null; guards the casts
            // in the graph helpers.
            return (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Series != null && oxypGraphAFC_check24.mm.Model.Series.Count > iSeries && oxypGraphAFC_check24.mm.Model.Series[iSeries] != null);
        }

        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // iNumGraph is 1-based: the chosen series gets the title and every other series an
            // empty one, which decides the curve OnAnnotation and CalcParam analyse, since they
            // take the first series with points and a non-empty title. Returns 0, or -1 when the
            // series does not exist.
            if (AssertGraph(iNumGraph - 1))
            {
                // An empty title becomes 'текущий' so the series still counts as titled.
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "текущий";

                if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Series != null)
                for (int i = 0; i < oxypGraphAFC_check24.mm.Model.Series.Count; i++)
                    {
                        if (AssertGraph(i))
                        {
                            ((OxyPlot.Series.LineSeries)oxypGraphAFC_check24.mm.Model.Series[i]).Title = iNumGraph - 1 == i ? stTitle : string.Empty;
                        }
                    }
                return (0);
            }
            return (-1);
        }

        private void OnAnnotation()
        {
            // Results start as the MinValue marker so any early exit leaves them meaning not
            // found.
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

            // Data
            if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Series != null && oxypGraphAFC_check24.mm.Model.Series.Count > 0)
            {
                // Cast failures or a missing annotation are swallowed by the empty catch, leaving
                // the results at MinValue.
                try
                {
                    OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)oxypGraphAFC_check24.mm.Model.Series[0];
                    // Picks the first series with points and a non-empty title; if none qualifies,
                    // ls ends up as the last series.
                    foreach (OxyPlot.Series.Series lsx in oxypGraphAFC_check24.mm.Model.Series)
                    {
                        ls = (OxyPlot.Series.LineSeries)lsx;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }

                    if (ls.Points.Count > 0 && oxypGraphAFC_check24.mm.Model.Axes.Count > 1)
                    {
                        var sp = new OxyPlot.ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        if (oxypGraphAFC_check24.mm.Model.Annotations != null && oxypGraphAFC_check24.mm.Model.Annotations.Count > 0)
                        {
                            // The level line runs from Axes[1]'s actual minimum to its actual
                            // maximum at annotation 0's Y, and each segment between consecutive
                            // points is tested against it with proc.Crossing.
                            var sp0 = new OxyPlot.ScreenPoint(oxypGraphAFC_check24.mm.Model.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y);
                            var sp1 = new OxyPlot.ScreenPoint(oxypGraphAFC_check24.mm.Model.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y);
                            List<OxyPlot.ScreenPoint> lb = new List<OxyPlot.ScreenPoint>();
                            for (int i = 1; i < ls.Points.Count; i++)
                            {
                                var sp2 = new OxyPlot.ScreenPoint(ls.Points[i].X, ls.Points[i].Y);

                                OxyPlot.ScreenPoint cp;
                                if (proc.Crossing(sp, sp2, sp0, sp1, out cp))
                                {
                                    lb.Add(cp);
                                }
                                sp = sp2;
                            }

                            // At least two crossings are needed and only the first and last are
                            // used: crossings at 3080, 3100 and 3160 give left 3080, right 3160,
                            // width 80 and centre 3120.
                            if (lb.Count > 1)
                            {
                                dFpolosa_Left = lb[0].X;
                                dFpolosa_Right = lb[lb.Count - 1].X;
                                dFpolosa = lb[lb.Count - 1].X - lb[0].X;
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2.0;
                            }
                            else
                            {
                                dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        void CalcParam(out double U, out double dFн, out double dFв)
        {
            // Measures the chosen curve: U is its peak Y, the level line is placed from that peak,
            // and the band edges come from OnAnnotation; all outputs stay MinValue on any failure.
            dFв = dFн = U = double.MinValue;

            if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Series != null && oxypGraphAFC_check24.mm.Model.Series.Count > 0)
            {
                try
                {
                    // Data
                    double min, max;
                    max = min = 0.0;
                    OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)oxypGraphAFC_check24.mm.Model.Series[0];
                    foreach (OxyPlot.Series.Series lsx in oxypGraphAFC_check24.mm.Model.Series)
                    {
                        ls = (OxyPlot.Series.LineSeries)lsx;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }

                    // Peak and minimum Y are scanned over every point of the selected series.
                    if (ls.Points.Count > 0 && oxypGraphAFC_check24.mm.Model.Axes.Count > 1)
                    {
                        min = max = ls.Points[0].Y;

                        for (int i = 1; i < ls.Points.Count; i++)
                        {
                            if (ls.Points[i].Y >= max)
                                max = ls.Points[i].Y;

                            if (ls.Points[i].Y <= min)
                                min = ls.Points[i].Y;
                        }

                        // Расчет
                        double aD = 0.0;
                        // iType 1 and bType true are fixed here, so the level is the peak passed
                        // through proc.ConvertVTodB with 6, lowered by 3 and passed through it
                        // again with 106; the iType == 0 block below is not entered.
                        int iType = 1;
                        bool bType = true;
                        U = max;

                        // iType = 0 амплитуда осцил 
                        // iType = 1 АЧХ

                        // bType = true dB
                        // bType = false V
                        switch (iType)
                        {
                            case 0:// амплитуда осцил
                                aD = U;
                                break;
                            case 1: // АЧХ
                                if (bType)
                                    aD = proc.ConvertVTodB(proc.ConvertVTodB(max, 6) - 3, 106);
                                else
                                    aD = max - 3;
                                break;
                        }

                        if (iType == 0)
                        {
                            if (bType)
                                aD = proc.ConvertVTodB(proc.ConvertVTodB(min, 6) + 3, 106);
                            else
                                aD = min + 3;
                        }

                        ((OxyPlot.Annotations.LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y = aD;
                        // The annotation text is the level with two decimals followed by axis 0's
                        // title as unit, e.g. 0.71 В.
                        oxypGraphAFC_check24.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraphAFC_check24.mm.Model.Axes[0].Title));
                        // OnAnnotation has to run after the level is set because it reads
                        // annotation 0's Y.
                        OnAnnotation();

                        // Edges are copied from the fields OnAnnotation has just filled.
                        dFв = dFpolosa_Right;
                        dFн = dFpolosa_Left;

                        oxypGraphAFC_check24.mm.Model.RefreshPlot(false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
        
        #endregion
        
        #region ===== 3. ПРИВАТНЫЙ ИНТЕРФЕЙС =====
        #region 3.1 Методы
        #endregion
        #endregion
        #region ===== 4. ПРИВАТНЫЕ МЕТОДЫ ДЛЯ СТАТУСНЫХ СООБЩЕНИЙ =====
        #region 4.1 Методы otchet
        #endregion
        #region 4.1 Методы очистки данных
        /// <summary>
        /// Останавливает поток проверки
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Raising the stop flag lets DoCheck leave its loop; the thread then gets up to 100 ms
            // to finish before Thread.Abort is called, and the reference is dropped so a later
            // start creates a new thread.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }
        #endregion
        #endregion

        #region ===== 5. ЛОГИКА ПРОВЕРОК =====
        #region 5.1 Методы проверок
        #endregion
        #region 5.2 Рабочие циклы проверок
        public void DoCheck()
        {
            // Watchdog loop for the impulse check: it sends no commands itself and only fails the
            // current row when boStartCheck has stayed set longer than dTime_Ожид.
            startTime_ = DateTime.Now; // время начала
            while (!boStopCheck)
            {
                // Disarmed: wait 20 ms and keep moving the start point, so time spent disarmed
                // never counts.
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20);
                    startTime_ = DateTime.Now; // время начала
                    continue;
                }

                TimeSpan TS;
                TS = DateTime.Now - startTime_; // время начала
                // Timeout: with dTime_Ожид 10 and arming at t = 0, the first poll after 10 s
                // raises boReadySend_Gen.
                if (TS.TotalMilliseconds / 1000.0 > dTime_Ожид)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                // Armed but not timed out: poll every 40 ms.
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40);
                    continue;
                }

                // On the UI thread the row is marked failed and GoNextStep starts the next one;
                // GoNextStep disarms the watchdog, so the clock waits for the next arming.
                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;
                    SetStr(bStep, "не прошла");
                    UpdateLV();
                    boStartCheck = false;
                    bMsecGo = false;
                    GoNextStep();
                    ui32_MultSendGet++;

                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now; // время начала

                    SendMsg(10001, 1, string.Format("время ожидания прошло переход на след.шаг проверка {0}", bStep+1));
                }));

            }
        }

        public void DoCheck37()
        {
            // Same timing as DoCheck, but on timeout it repeats the action of the current sub-step
            // instead of failing the row, so a lost reply does not stall the ramp or sweep.
            startTime_ = DateTime.Now; // время начала
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20);
                    startTime_ = DateTime.Now; // время начала
                    continue;
                }

                TimeSpan TS;
                TS = DateTime.Now - startTime_; // время начала
                if (TS.TotalMilliseconds / 1000.0 > dTime_Ожид)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40);
                    continue;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;

                    // Sub-steps 0 to 2 resend or step the voltage, 3 and 5 request a reading, 4
                    // and 8 reset the output to 1.44 V, 7 moves to 8 and requests a reading, 6
                    // does nothing, any other value resends and requests.
                    switch (iStep2)
                    {
                        case 0: ReceiveMsg(100000, 24); break;
                        case 1:
                        case 2: ReceiveMsg(100000, 24, Ustep); break;
                        case 3:
                        case 5: SendMsg(80, 45); break;
                        case 4: Uout = 1.4400; ReceiveMsg(100000, 24, 0.0); break;
                        case 7: iStep2 = 8; SendMsg(80, 45); break;
                        case 8: iStep2 = 7; Uout = 1.4400; ReceiveMsg(100000, 24, 0.0); break;
                        case 6: break;
                        default:
                            ReceiveMsg(100000, 24, 0.0);
                            SendMsg(80, 45);
                            break;
                    }

                    ui32_GenSend++;
                    ui32_MultSendGet++;

                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now; // время начала
                }));

            }
        }
        #endregion
        #region 5.3 Управление шагами проверки
        /// <summary>
        /// Переход к следующему шагу проверки
        /// </summary>
        private void GoNextStep()
        {
            boStartCheck = false; // ждем следующий шаг
            SendMsg(90, 42, (UInt32)(200)); // пауза перед контролем УВХ ( 10 * 10 мс временная диаграмма получения РМС 121 канала )

            // Moves to the next ticked row after the current one; when none is left, or the index
            // passes 14, the check is toggled off through onStart and the selection cleared.
            bStep = SetNextStep(bStep);
            if (bStep < 0 || bStep > 14)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1; bStep = -1;
                boStopCheck = true;
                return;
            }
            // The new row starts at sub-step 0 with Uout 2.0, its sweep window from SetFout,
            // Uф_вых_сраб reset and Fкч on the output.
            bCount = 0;
            iStep2 = 0;
            Uout = 2.0;
            SetFout();
            Uф_вых_сраб = double.MinValue;
            Out_U_F1_Out1(Fкч, Uout, 0.0);
            proc.ThreadSleep(20);
        }

        private int SetNextStep(int b)
        {
            // Returns the index of the first row after b whose cbC tick is set, or -1, and selects
            // and scrolls to it; with rows 2 and 5 ticked, b -1 gives 2, b 2 gives 5 and b 5 gives
            // -1.
            int bsID = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListViewItem lvi1 = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i]) as ListViewItem;
                    ListParamProverka_Check_37 lpp = lstw.Items[i] as ListParamProverka_Check_37;
                    if (bsID < 0 && i > b && lpp != null && lpp.cbC)
                        bsID = i;
                }
                bStep = bsID;
                lstw.SelectedIndex = bsID;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            // Runs after the bStep assignment, so iStep2 ends at 0 even when no row was found.
            iCountD2 = iStep2 = 0;
            return bsID;
        }

        private int SetNextStep37(int b)
        {
            // Variant of SetNextStep that also marks series 1 as the analysed curve and tells the
            // operator how to wire the next row, with separate instructions for row 14, even rows
            // and odd rows; with no row left it ends at sub-step -1 and clears the selection.
            iStep2 = 0;
            iCountD2 = 0;
            int bsID = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListViewItem lvi1 = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i]) as ListViewItem;
                    ListParamProverka_Check_37 lpp = lstw.Items[i] as ListParamProverka_Check_37;
                    if (bsID < 0 && i > b && lpp != null && lpp.cbC)
                        bsID = i;
                }
                bStep = bsID;
                lstw.SelectedIndex = bsID;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            if (bsID >= 0)
            {
                SetTitleActiveGraph(1, "  ");
                // The watchdog is disarmed during the modal prompt and restored afterwards.
                bool bo = boStartCheck;
                boStartCheck = false;
                string so = bsID == 14 ? "Подключите Uнч к Ф3.12(1-3), D1 к УС.ОГР(1-3)" :
                    bsID % 2 == 0 ? "Подключите Uнч к Ф.ВЫХ(1-5), D1 к УВ(1-3)" : "Подключите Uнч к Ф.ВЫХ(1-4), D1 к УВ(1-6)";
                // iStep2 is 0 here because assigning a valid bStep resets it, so the prompt
                // appears for every found row.
                if (iStep2 == 0)
                    MessageBoxEx.Show(so, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, (uint)Int32.MaxValue - 1000, false);
                boStartCheck = bo;
            }
            else
            {
                iStep2 = -1;
                if (lstw != null)
                {
                    // Briefly selects row 1 and scrolls to it, then clears the selection.
                    lstw.SelectedIndex = 1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.SelectedIndex = -1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.UnselectAll();
                }
            }
            return bsID;
        }
        #endregion

        #region 5.3 Управление потоками
        private void onStart(object sender, RoutedEventArgs e)
        {
            // Each call toggles the check: starting locks the controls, finds a ticked row, starts
            // the DoCheck thread, sends Fкч and waits for the operator's confirmation; stopping
            // switches the outputs off and resets the state. Stop paths elsewhere call it to
            // toggle off.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop; // недоступны !!!
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            tbdTime.IsReadOnly = tbUout.IsReadOnly = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            ReverseCheck.IsEnabled = !boStart_Stop;

            // A run or a stop always begins with no impulse pending.
            bMsecGo = false;

            if (boStart_Stop)
            {
                // Both lookups use -1, so a failure here means no row is ticked, and nothing is
                // sent to the device.
                bStep = SetNextStep(-1);
                if (bStep < 0 || bStep > iStepMax)
                {
                    bStep = SetNextStep(-1);
                }
                if (bStep < 0 || bStep > iStepMax)
                {
                    MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);

                    // Calling onStart again toggles back to stopped and unlocks the controls.
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }
                // Запись параметров контроллер - Диапазон_005_18_000_МГц
                SetParamRetom(null);
                // The row is cleared while the thread starts; the first row is chosen again after
                // confirmation.
                lstw.SelectedIndex = -1; bStep = -1;
                boStopCheck = false;
                ThreadCheck = new System.Threading.Thread(DoCheck);
                ThreadCheck.Start();
                double dTime_Wait_Max_0 = 5.0; // запуск цикличного измерения за максимальное время 5 [сек]
                DateTime startTime = DateTime.Now;
                // Busy-waits up to 5 s for the thread to report alive, writing a console line on
                // each pass.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan TS = DateTime.Now - startTime;
                    if (TS.TotalMilliseconds / 1000.0 > dTime_Wait_Max_0)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCheck.IsAlive)
                {
                    // Results of ticked rows are reset to 'не изм.' before the run.
                    ClearLV();

                    boStartCheck = false;
                    Fout = Fкч;
                    // Turns on automatic input reporting before output 1 is started at Fкч and 2.0
                    // V through StartOut1.
                    Digital_IN_AutoSendDataToComputer(true);
                    Uout = 2.0;
                    boStartCheck = false;

                    StartOut1(Fout, Uout, 1, Fout, 0);
                    proc.ThreadSleep(500.0);
                    SendMsg(10001, 1, string.Format("Start Выход 1 КЧ {0}Гц {1}В", Fout, Uout));

                    // Watchdog disarmed during the prompt; Cancel stops the thread and toggles the
                    // check off.
                    bool bo = boStartCheck;
                    boStartCheck = false;
                    if (MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK, (uint)Int32.MaxValue, false) == MessageBoxResult.Cancel)
                    {
                        RequestStopAllThread();
                        onStart(null, null);
                        lstw.SelectedIndex = -1; bStep = -1;
                        boStopCheck = true;
                        boStartCheck = false;
                        return;
                    }

                    boStartCheck = bo;

                    // The first ticked row is now selected for real, with sub-step and D2 counter
                    // at 0.
                    bStep = SetNextStep(-1);

                    iCountD2 = iStep2 = 0;

                    Fout = Fкч;
                    // Fкч is sent at Uout again with impulse mode reset; the row's command goes
                    // out later from the 111/77 handler.
                    ReSetImpulseRegim();
                    Out_U_F1_Out1(Fкч, Uout, Fкч);
                    SendMsg(10001, 1, string.Format("Выдаем Fкч Выход 1 {0}Гц {1}В", Fкч, Uout));

                    proc.ThreadSleep(500.0);

                    SetEnableDisableButton();

                }
                else
                {
                    // The thread did not start: stop flags are set, the thread is stopped, and the
                    // toggle-off with row reset is queued on the dispatcher to run after this call
                    // returns.
                    boStartCheck = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("проверка не запустилась"));
                        }));
                    RequestStopAllThread();
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);
                        bStep = -1;
                        lstw.SelectedIndex = -1;
                    }));
                    return;
                }
            }
            else
            {
                // Stopping: Digital_OUT_K1(false), 60/902 sent, state reset, thread stopped, input
                // reporting and output 1 off, indicators cleared; K1 is switched off again at the
                // end.
                Digital_OUT_K1(false);

                SendMsg(60, 902);

                bMsecGo = false;

                lstw.SelectedIndex = -1; bStep = -1;
                iCountD2 = iStep2 = 0;
                SetEnableDisableButton();
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopOut1();
                inD1.IsChecked = inD2.IsChecked = false;
                UpdateListView();
                Digital_OUT_K1(false);
            }
        }

        private void onStart37(object sender, RoutedEventArgs e)
        {
            // Start/stop for the ramp-and-sweep variant: besides the common control locking it
            // toggles the row checkboxes, resets band results and counters, and shows the plot
            // only while running.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop; // недоступны !!!
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            tbdTime.IsReadOnly = boStart_Stop;
            Check_Enable(!boStart_Stop);
            ReverseCheck.IsEnabled = !boStart_Stop;

            lStep = 0;
            Fверх = Fниз = Fср = Fширина = double.MinValue;
            iCount = bCount = 0;

            if (oxypGraphAFC_check24 != null)
            {
                oxypGraphAFC_check24.Visibility = boStart_Stop ? Visibility.Visible : Visibility.Hidden;
                
                // Plot points and the level annotation text are cleared on both start and stop.
                oxypGraphAFC_check24.ClearPointsAllGraph();
                if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null)
                {
                    if (oxypGraphAFC_check24.mm.Model.Annotations != null && oxypGraphAFC_check24.mm.Model.Annotations.Count > 0)
                    {
                        oxypGraphAFC_check24.mm.Model.Annotations[0].Text = "";
                    }
                    oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
                }
            }

            if (boStart_Stop)
            {
                // Запись параметров контроллер - Диапазон_005_18_000_МГц
                SetParamRetom(null);

                // The thread starts with no row and sub-step 0; the row is chosen after inputs and
                // outputs are set up.
                lstw.SelectedIndex = -1; bStep = -1;
                iStep2 = 0;
                boStopCheck = false;
                ThreadCheck = new System.Threading.Thread(DoCheck);
                ThreadCheck.Start();
                double dTime_Wait_Max_0 = 5.0; // запуск цикличного измерения за максимальное время 5 [сек]
                DateTime startTime = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan TS = DateTime.Now - startTime;
                    if (TS.TotalMilliseconds / 1000.0 > dTime_Wait_Max_0)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCheck.IsAlive)
                {
                    ClearLV();

                    boStartCheck = false;
                    Digital_IN_AutoSendDataToComputer(true);
                    // Calls StartIn2 and enables input reporting before the ramp state is set:
                    // coarse step, Fкч, Uout 0 and no fresh D sample.
                    StartIn2(1, 0, 0, 0, 3, true);

                    boSetD = false;
                    boFirst = true;
                    Ustep = UstepH;
                    Fout = Fкч;
                    Uout = 0.00;
                    bCount = 0;

                    bStep = SetNextStep(-1);
                    // No ticked row: the run is abandoned and the toggle-off is queued on the
                    // dispatcher.
                    if (bStep == -1)
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("ch24 проверка не запустилась. Нет пунктов для проверки "));
                        }));
                        RequestStopAllThread();
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            onStart(null, null);
                            bStep = -1; iStep2 = -1;
                            lstw.SelectedIndex = -1;
                        }));
                        return;
                    }
                    // SetFout needs the valid row chosen above; output 1 starts 500 ms later at
                    // Uout 0 and the watchdog is armed after that.
                    SetFout();
                    SetEnableDisableButton();

                    proc.ThreadSleep(500.0);
                    StartOut1(Fout, Uout, 1, 0.0, 0);

                    boStartCheck = true;

                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, string.Format("проверка не запустилась"));
                    }));
                    RequestStopAllThread();
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);
                        bStep = -1; iStep2 = -1;
                        lstw.SelectedIndex = -1;
                    }));
                    return;
                }
            }
            else
            {
                lstw.SelectedIndex = -1; 
                // StopOut2 is skipped when the call comes from this instance.
                if (!object.Equals(sender, this))
                    StopOut2(1, 15.0);
                bStep = -1; iStep2 = -1;
                SetEnableDisableButton();
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn2();
                Digital_IN_AutoSendDataToComputer(false);
                StopOut1();
                inD1.IsChecked = inD2.IsChecked = false;
                // Values return to the MinValue marker so the display shows no reading.
                Uizm = Uф_вых_сраб = Uout = Fout = double.MinValue;
                UpdateListView();
                // Re-assigning the container style makes the list re-apply it to every row, and
                // the bStep notification refreshes its bindings.
                Style s = lstw.ItemContainerStyle;
                lstw.ItemContainerStyle = null; lstw.ItemContainerStyle = s;
                NotifyPropertyChanged("bStep");
            }
        }

        private void SetFout()
        {
            // Sets Fout to the row's command frequency, or Fкч when the list has no entry, and
            // derives the sweep bounds, step and plot range; the shown callers run it only after
            // bStep holds a valid row. E.g. 3120 Hz gives Fн1 3050, Fв1 3190, step 5 and axis 1
            // from 3060 to 3180.
            if (CommandFreq != null && CommandFreq.Length > bStep)
                Fout = CommandFreq[bStep];
            else
                Fout = Fкч;
            if (bStep >= iStepMax)
            {
                Fн1 = Fout - 200.0;
                Fв1 = Fout + 200.0;
                Fstep = 10;
            }
            else
            {
                Fн1 = Fout - 70.0;
                Fв1 = Fout + 70.0;
                Fstep = 5;
            }
            if (oxypGraphAFC_check24 != null && oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Axes != null)
            {
                oxypGraphAFC_check24.mm.Model.Axes[0].Maximum = 0.2;
                oxypGraphAFC_check24.mm.Model.Axes[0].Minimum = 0.0;
                oxypGraphAFC_check24.mm.Model.Axes[1].Maximum = Fв1 - 10.0;
                oxypGraphAFC_check24.mm.Model.Axes[1].Minimum = Fн1 + 10.0;

                oxypGraphAFC_check24.ClearPointsAllGraph();
                if (oxypGraphAFC_check24.mm.Model.Annotations != null && oxypGraphAFC_check24.mm.Model.Annotations.Count > 0)
                {
                    oxypGraphAFC_check24.mm.Model.Annotations[0].Text = "";
                }
                oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
            }
        }
        #endregion
        #endregion


        #region ===== 6. РАБОТА С ДАННЫМИ И КОНФИГУРАЦИЕЙ =====
        #region 6.1 Методы
        /// <summary>
        /// Обработка SetParam
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            // After the base loads the parameters, Fкч is fixed at 3120 Hz, rows are built from
            // CommandFreq, each row's Col_3 is read from parameter 1 + (bNum − 1) × 5 (bNum 3
            // reads parameter 11), and dTime comes from Param70 or falls back to 13 ms.
            base.SetParam(Data_);
            if (lstw == null)
                return;
            Fкч = 3.120e3;
            ANKA_AVPA_PRM_Param_Check_37_R lp = (ANKA_AVPA_PRM_Param_Check_37_R)lstw.DataContext;
            if (lp != null)
            {
                lp.AddElements(CommandFreq, TekCountCommands);

                foreach (ListParamProverka_Check_37 lpp in lp.Where(pp => pp != null))
                    lpp.Col_3 = base.GetParam((UInt32)(1 + (lpp.bNum - 1) * 5));
            }
            double dTime_;
            if (Param70 != null && proc.DoubleTryParse(Param70, out dTime_, NumberStyles.Number))
                dTime = dTime_;
            else
                dTime = 13e-3;
        }
        #endregion

        #region 6.2 Методы сброса
        /// <summary>
        /// Обработка UpdateLV
        /// </summary>
        public void UpdateLV()
        {
            // Pulls each row's Col_3 back from the parameter table after SetStr changes, then
            // repaints the highlighting.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_Check_37_R lp = (ANKA_AVPA_PRM_Param_Check_37_R)lstw.DataContext;
                if (lp != null)
                {
                    foreach (ListParamProverka_Check_37 lpp in lp.Where(pp => pp != null))
                        lpp.Col_3 = base.GetParam((UInt32)(1 + (lpp.bNum - 1) * 5));
                }
                UpdateListView();
            }
        }

        /// <summary>
        /// Обработка ClearLV
        /// </summary>
        public void ClearLV()
        {
            // Marks every ticked row 'не изм.' in the parameter table and refreshes the cells.
            if (lstw == null)
                return;
            ANKA_AVPA_PRM_Param_Check_37_R lp = (ANKA_AVPA_PRM_Param_Check_37_R)lstw.DataContext;
            if (lp == null)
                return;
            for (int i = 0; i < lp.Count; i++)
            {
                ListParamProverka_Check_37 lpp = lp[i];
                if(lpp != null && lpp.cbC)
                    SetStr(i, "не изм.");
            }
            UpdateLV();
        }
        private void SetStr(int index, string str, int twoindex = -1)
        {
            // Stores a row result at parameter 1 + index × 5, the slot the row with bNum index + 1
            // shows; it writes only when twoindex is -1, and calls passing a column index change
            // nothing.
            if (twoindex == -1)
                base.SetParam((UInt32)(1 + (index * 5)), str);
        }
        #endregion
        
        #endregion
        #region ===== 6. РАБОТА С ДАННЫМИ И КОНФИГУРАЦИЕЙ =====
        #endregion

        #region ===== 8. ПРИВАТНЫЙ ИНТЕРФЕЙС =====
        #region 8.1 Методы
        #endregion
        #endregion

        #region ===== 9. СОБЫТИЯ И ОБРАБОТЧИКИ =====
        #region 9.1 Методы

        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            // Writes each row's Col_3 back to its parameter slot and stores dTime in Param70
            // before the base builds the result, the reverse of SetParam.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_Check_37_R lp = (ANKA_AVPA_PRM_Param_Check_37_R)lstw.DataContext;
                if (lp != null)
                {
                    foreach (ListParamProverka_Check_37 lpp in lp.Where(pp => pp != null))
                        base.SetParam((UInt32)(1 + (lpp.bNum - 1) * 5), lpp.Col_3);
                }
            }
            Param70 = dTime.ToString();
            return base.GetParam();
        }

        /// <summary>
        /// Рекурсивно ищет потомка по имени, используя VisualTreeHelper.
        /// </summary>
        /// <param name="name">Имя искомого элемента.</param>
        /// <param name="root">Контейнер, в котором осуществляется поиск.</param>
        /// <returns>Найденный объект или null, если объект не найден.</returns>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            // Инициализируем стэк элементами, с которых будет идти обход.
            Stack<FrameworkElement> remaining = new Stack<FrameworkElement>();

            // Добавим в стэк элемент, соответствующих контейнеру.
            remaining.Push(root);

            // Пока имеются элементы в стэке поиск должен продолжатся.
            while (remaining.Count > 0)
            {
                // Извлекаем следующий элемент из стека для поиска среди его потомков и проверки его имени.
                FrameworkElement current = remaining.Pop();

                if (current.Name == name)
                {
                    // bSkip skips that many matches; children are pushed in order and popped
                    // last-first, so matches are counted in that visit order and bSkip 2 returns
                    // the third match visited, not necessarily the third on screen.
                    if (bSkip == 0)
                        return current; // если нашли, на возвращаем.
                    else
                        bSkip--;
                }


                // Если не нашли, то перебираем элементы следующего уровня.
                int count = VisualTreeHelper.GetChildrenCount(current);

                for (int i = 0; i < count; i++)
                {
                    // получаем очередной элемент
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);

                    // если он является FrameworkElement, то добавляем его в стэк для поиска в нём, иначе пропускаем его.
                    if (child is FrameworkElement)
                        remaining.Push(child as FrameworkElement);
                }
            }

            // сдаёмся, если не нашли.
            return null;
        }

        /// <summary>
        /// Рекурсивно ищет потомка по имени, используя VisualTreeHelper.
        /// </summary>
        /// <param name="name">Имя искомого элемента.</param>
        /// <param name="root">Контейнер, в котором осуществляется поиск.</param>
        /// <returns>Найденный объект или null, если объект не найден.</returns>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            // Инициализируем стэк элементами, с которых будет идти обход.
            Stack<FrameworkElement> remaining = new Stack<FrameworkElement>();

            // Добавим в стэк элемент, соответствующих контейнеру.
            remaining.Push(root);

            // Пока имеются элементы в стэке поиск должен продолжатся.
            while (remaining.Count > 0)
            {
                // Извлекаем следующий элемент из стека для поиска среди его потомков и проверки его имени.
                FrameworkElement current = remaining.Pop();

                // Returns the first match in the same last-child-first visit order as FindByName.
                if (current.Name == name)
                    return current; // если нашли, на возвращаем.


                // Если не нашли, то перебираем элементы следующего уровня.
                int count = VisualTreeHelper.GetChildrenCount(current);

                for (int i = 0; i < count; i++)
                {
                    // получаем очередной элемент
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);

                    // если он является FrameworkElement, то добавляем его в стэк для поиска в нём, иначе пропускаем его.
                    if (child is FrameworkElement)
                        remaining.Push(child as FrameworkElement);
                }
            }

            // сдаёмся, если не нашли.
            return null;
        }

        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            // Walks the whole tree: the first _bStep_ matching TextBoxes get a transparent
            // background and every later match turns LightGreen, the last of them being returned;
            // with _bStep_ 1 and three matches, the first goes transparent and the second and
            // third green. Non-TextBox matches are not counted.
            FrameworkElement ret_val = null;
            Stack<FrameworkElement> remaining = new Stack<FrameworkElement>();

            remaining.Push(root);

            while (remaining.Count > 0)
            {
                FrameworkElement current = remaining.Pop();

                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            ret_val = current;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }

                // The walk continues after a match, so nested and later elements are still
                // visited.
                int count = VisualTreeHelper.GetChildrenCount(current);

                for (int i = 0; i < count; i++)
                {

                    DependencyObject child = VisualTreeHelper.GetChild(current, i);

                    if (child is FrameworkElement)
                        remaining.Push(child as FrameworkElement);
                }
            }

            // сдаёмся, если не нашли.
            return ret_val;
        }
        #endregion
        #region 9.2 Обработка событий (Binding/Converters)
        private void BindConv()
        {
        }

        private void SetBindConvTB(TextBox tb, string convParam)
        {
            // Replaces the TextBox's Text binding with a copy carrying convParam as converter
            // parameter, built from the old path, converter, element name, mode, trigger and
            // fallback, since WPF does not allow a binding in use to be changed; does nothing
            // without an existing binding.
            if (tb == null)
                return;

            Binding bGetFT = BindingOperations.GetBinding(tb, TextBox.TextProperty);

            if (bGetFT == null)
                return;

            Binding b = new Binding
                            {
                                Path = bGetFT.Path,
                                Converter = bGetFT.Converter,
                                ConverterParameter = convParam,
                                ElementName = bGetFT.ElementName,
                                Mode = bGetFT.Mode,
                                UpdateSourceTrigger = bGetFT.UpdateSourceTrigger,
                                FallbackValue = bGetFT.FallbackValue
                            };

            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
        }

        /// <summary>
        /// Обработка UpdateListView
        /// </summary>
        private void UpdateListView()
        {
            // Only rows with a realized container are styled; ContainerFromIndex returns null for
            // rows not yet generated.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (lvi != null)
                    {
                        // The eight cells are the 'tb' TextBoxes found by match ordinal 0 to 7 in
                        // FindByName's visit order.
                        TextBox tb7 = FindByName("tb", lvi, 7) as TextBox;
                        TextBox tb6 = FindByName("tb", lvi, 6) as TextBox;
                        TextBox tb5 = FindByName("tb", lvi, 5) as TextBox;
                        TextBox tb4 = FindByName("tb", lvi, 4) as TextBox;
                        TextBox tb3 = FindByName("tb", lvi, 3) as TextBox;
                        TextBox tb2 = FindByName("tb", lvi, 2) as TextBox;
                        TextBox tb1 = FindByName("tb", lvi, 1) as TextBox;
                        TextBox tb0 = FindByName("tb", lvi, 0) as TextBox;

                        // All cells start white, black and normal, so rows that are not active are
                        // reset on each call.
                        Brush tb7_bg = Brushes.White;
                        Brush tb6_bg = Brushes.White;
                        Brush tb5_bg = Brushes.White;
                        Brush tb4_bg = Brushes.White;
                        Brush tb3_bg = Brushes.White;
                        Brush tb2_bg = Brushes.White;
                        Brush tb1_bg = Brushes.White;
                        Brush tb0_bg = Brushes.White;
                        Brush tb7_fg = Brushes.Black;
                        Brush tb6_fg = Brushes.Black;
                        Brush tb5_fg = Brushes.Black;
                        Brush tb4_fg = Brushes.Black;
                        Brush tb3_fg = Brushes.Black;
                        Brush tb2_fg = Brushes.Black;
                        Brush tb1_fg = Brushes.Black;
                        Brush tb0_fg = Brushes.Black;
                        FontWeight tb7_fw = FontWeights.Normal;
                        FontWeight tb6_fw = FontWeights.Normal;
                        FontWeight tb5_fw = FontWeights.Normal;
                        FontWeight tb4_fw = FontWeights.Normal;
                        FontWeight tb3_fw = FontWeights.Normal;
                        FontWeight tb2_fw = FontWeights.Normal;
                        FontWeight tb1_fw = FontWeights.Normal;
                        FontWeight tb0_fw = FontWeights.Normal;

                        // The active row gets the blue scheme; the switch then picks the cells of
                        // the current sub-step: tb2 for 1 to 3, tb4 for 4 and 5, tb0 for 6, and
                        // tb1, tb3, tb5, tb6, tb7 during the sweep (7 and 8).
                        if (i == bStep)
                        {
                            tb7_bg = BG_tb_;
                            tb7_fg = FG_tb_;
                            tb6_bg = BG_tb_;
                            tb6_fg = FG_tb_;
                            tb5_bg = BG_tb_;
                            tb5_fg = FG_tb_;
                            tb4_bg = BG_tb_;
                            tb4_fg = FG_tb_;
                            tb3_bg = BG_tb_;
                            tb3_fg = FG_tb_;
                            tb2_bg = BG_tb_;
                            tb2_fg = FG_tb_;
                            tb1_bg = BG_tb_;
                            tb1_fg = FG_tb_;
                            tb0_bg = BG_tb_;
                            tb0_fg = FG_tb_;

                            switch (iStep2)
                            {
                                case 4:
                                case 5:
                                    tb4_fw = FontWeights.Bold;
                                    tb4_bg = BG_tb;
                                    tb4_fg = FG_tb;

                                    break;
                                case 1:
                                case 2:
                                case 3:
                                    tb2_fw = FontWeights.Bold;
                                    tb2_bg = BG_tb;
                                    tb2_fg = FG_tb;
                                    break;
                                case 6:
                                    tb0_fw = FontWeights.Bold;
                                    tb0_bg = BG_tb;
                                    tb0_fg = FG_tb;
                                    break;
                                case 7:
                                case 8:
                                    tb7_fw = FontWeights.Bold;
                                    tb7_bg = BG_tb;
                                    tb7_fg = FG_tb;
                                    tb6_fw = FontWeights.Bold;
                                    tb6_bg = BG_tb;
                                    tb6_fg = FG_tb;
                                    tb5_fw = FontWeights.Bold;
                                    tb5_bg = BG_tb;
                                    tb5_fg = FG_tb;
                                    tb3_fw = FontWeights.Bold;
                                    tb3_bg = BG_tb;
                                    tb3_fg = FG_tb;
                                    tb1_fw = FontWeights.Bold;
                                    tb1_bg = BG_tb;
                                    tb1_fg = FG_tb;
                                    break;
                            }
                        }
                        SetParamElement(tb7, tb7_bg, tb7_fg, tb7_fw);
                        SetParamElement(tb6, tb6_bg, tb6_fg, tb6_fw);
                        SetParamElement(tb5, tb5_bg, tb5_fg, tb5_fw);
                        SetParamElement(tb4, tb4_bg, tb4_fg, tb4_fw);
                        SetParamElement(tb3, tb3_bg, tb3_fg, tb3_fw);
                        SetParamElement(tb2, tb2_bg, tb2_fg, tb2_fw);
                        SetParamElement(tb1, tb1_bg, tb1_fg, tb1_fw);
                        SetParamElement(tb0, tb0_bg, tb0_fg, tb0_fw);
                    }
                }
            }
        }

        private void SetParamElement(TextBox tb, Brush tb_bg, Brush tb_fg, FontWeight tb_fw)
        {
            // Applies weight and colours to one cell, skipping a missing one, and refreshes it.
            if (tb == null)
                return;
            tb.FontWeight = tb_fw;
            tb.Background = tb_bg;
            tb.Foreground = tb_fg;
            proc.UpdateDataFrameworkElement(tb);
        }

        private void SetEnableDisableButton()
        {
            // OK and Cancel are enabled only when no row is current and the check is not running.
            bool b = true, e = true;
            if (bStep >= 0 || boStart_Stop)
            {
                b = false;
                e = false;
            }
            btnOk.IsEnabled = b;
            btnCancel.IsEnabled = e;
        }

        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Steps back a row, never below 0; through the bStep setter the sub-step returns to 0.
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Steps forward only up to row 3, the four rows onSave and rb_Set handle.
            if (bStep < 3)
                bStep++;
            SetEnableDisableButton();
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            double Uф_вых_рабос = double.MinValue;
            double dA_порог = double.MinValue;
            // Derives Uizm² / 75 and its level 10 × log10(1000 × value): Uizm 0.866 gives 0.75 /
            // 75 = 0.01, then 10 × log10(10) = 10; proc.CheckZero is applied before the logarithm.
            Uф_вых_рабос = Uizm * Uizm / 75d;
            dA_порог = 10 * Math.Log10(1000.0 * proc.CheckZero(Uф_вых_рабос));
            // Rows 1 to 3 store frequency, reading and both derived values in their own Param
            // fields; row 0 returns without refreshing, and any other row only refreshes.
            switch (bStep)
            {
                case 0: return;
                case 1:
                    Param1 = Fout.ToString(); Param4 = Uizm.ToString(); Param5 = Uф_вых_рабос.ToString(); Param6 = dA_порог.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString(); Param10 = Uizm.ToString(); Param11 = Uф_вых_рабос.ToString(); Param12 = dA_порог.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString(); Param16 = Uizm.ToString(); Param17 = Uф_вых_рабос.ToString(); Param18 = dA_порог.ToString();
                    break;
            }
            UpdateLV();
        }
        #endregion
        #endregion

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }

        private void rb_Set()
        {
            // Checks exactly one of four radio buttons for rows 0 to 3; any other row checks rb0.
            bool b0 = false, b1 = false, b2 = false, b3 = false;
            switch (bStep)
            {
                case 0: b0 = true; break;
                case 1: b1 = true; break;
                case 2: b2 = true; break;
                case 3: b3 = true; break;
                default: b0 = true; break;
            }
            rb0.IsChecked = b0; rb1.IsChecked = b1; rb2.IsChecked = b2; rb3.IsChecked = b3;
            SetEnableDisableButton();
        }

        private void win_Check_37_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs BindConv once the tab content has loaded.
            BindConv();
        }

        private void Check_Enable(bool Enable = true)
        {
            // Enables or disables the first 'cb' CheckBox of each realized row, then refreshes the
            // list background.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    var v = lstw.Items[i];
                    if (lvi != null)
                    {
                        CheckBox cb = FindByName("cb", lvi, 0) as CheckBox;
                        if (cb != null)
                        {
                            cb.IsEnabled = Enable;
                            proc.UpdateDataFrameworkElement(cb);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            // Inverts the tick of every row in the data, rows without a container included, and
            // refreshes the checkboxes that exist.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    var v = lstw.Items[i] as ListParamProverka_Check_37;
                    if (v != null)
                        v.cbC = !v.cbC;
                    if (lvi != null)
                    {
                        CheckBox cb = FindByName("cb", lvi, 0) as CheckBox;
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
