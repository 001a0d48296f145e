/*
 * Runs a stepwise check over the checked rows of a list. For each row it takes two delay readings
 * from the device, then sweeps the output frequency up and then down from the row's command
 * frequency until input D2 drops, and stores the results in five parameter slots per row.
 * ReceiveMsg reacts to comparator, digital-input, measurement and delay messages, and often calls
 * itself with a msg_Check command to take the next step. The DoCheck thread is a watchdog that
 * forces the next phase when nothing arrives for ten seconds. bStep is the active row and iStep2
 * the phase within it, and assigning bStep resets iStep2, so the order of assignments matters.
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
using Microsoft.Win32;
using FontWeights = System.Windows.FontWeights;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Interaction logic for check_25.xaml
    /// </summary>
    public partial class check_25 : CheckMain
    {
        private const byte iStepMax = 14;

        /// <summary>
        /// Message codes that ReceiveMsg switches on and that SendMsg sends out. A message is
        /// handled only when its code equals one of these values exactly, so changing a value
        /// changes which incoming messages this window reacts to.
        /// </summary>
        private const long msg_Check = 100000;
        private const long msg_AmpComparator = 111;
        private const long msg_Measuring = 121;
        private const long msg_RelayDelay = 160;
        private const long msg_DigitalInput = 190;
        private const long msg_Device = 60;
        private const long msg_SetDelay = 90;
        private const long msg_Print = 10001;

        /// <summary>
        /// Command codes paired with a message code. The same command can travel under different
        /// messages: cmd_writeAmp is sent under msg_Device and handled under msg_RelayDelay. For
        /// that reason each handler below tests the message and the command together.
        /// </summary>
        private const long cmd_FrequencyComparator = 22;
        private const long cmd_VoltageStep = 24;
        private const long cmd_CheckOneSetStep = 80;
        private const long cmd_AmpComparator = 77;
        private const long cmd_MeasureU = 35;
        private const long cmd_ReadFreq = 72;
        private const long cmd_DigitalInput = 44;
        private const long cmd_writeAC = 113;
        private const long cmd_writeAmp = 114;
        private const long cmd_readRelayAmp_del = 115;
        private const long cmd_GenSend = 901;
        private const long cmd_GenStop = 902;
        private const long cmd_SetDelay = 42;
        private const long cmd_Print = 1;

        /// <summary>
        /// Last measured voltage. double.MinValue marks "no reading"; the constructor and the stop
        /// path both reset it to that value.
        /// </summary>
        private double _Uizm = 0;
        public double Uizm { get { return this._Uizm; } set { this._Uizm = value; } }
        private double _Fizm = 0;
        /// <summary>
        /// Frequency currently sent to the generator, or last read back through cmd_ReadFreq. The
        /// setter refreshes tbFout so the shown value follows every step of the sweep.
        /// </summary>
        public double Fout
        {
            get { return this._Fizm; }
            set
            {
                this._Fizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbFout);
            }
        }
        private double _Iizm = 0;
        public double Iizm { get { return this._Iizm; } set { this._Iizm = value; } }
        /// <summary>
        /// Copy of Fout taken just before a frequency step is sent to the generator.
        /// </summary>
        private double dFtek;
        private double _Uout = 1.0;
        /// <summary>
        /// Output voltage. The setter refreshes tbUout and reruns CheckErrorsParam, so any change,
        /// including one made by cmd_VoltageStep, re-enables or disables the start button at once.
        /// </summary>
        public double Uout
        {
            get
            {
                return this._Uout;
            }
            set
            {
                this._Uout = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbUout);
                this.CheckErrorsParam();
            }
        }

        /// <summary>
        /// Counts the repeat passes at the current frequency during a sweep. D2 is judged only
        /// after five repeats, and the counter then returns to 0.
        /// </summary>
        protected byte iCount;
        /// <summary>
        /// Bits taken from the latest digital-input message. They are written in ReceiveMsg and
        /// read inside Dispatcher callbacks, which is why they are volatile.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;
        /// <summary>
        /// Sweep direction within a row. 0 means the upward half (+1 per step) and 1 the downward
        /// half (-1 per step); only its parity is tested when a step is taken.
        /// </summary>
        private int lStep;
        /// <summary>
        /// Edge frequencies found at the end of the upward half (Fверх) and of the downward half
        /// (Fниз), plus Fср and Fширина derived from them. All four hold double.MinValue until
        /// found.
        /// </summary>
        private double Fверх;
        private double Fниз;
        private double Fср;
        private double Fширина;
        private volatile bool boReady;
        private byte bCount;
        /// <summary>
        /// Marks a digital-input reading newer than the last one used. msg_DigitalInput sets it and
        /// the consumers clear it, so each decision on D1 or D2 waits for a fresh reading.
        /// </summary>
        private bool boSetD;

        /// <summary>   
        /// Проверка ошибок по параметрам и возврат их состояния.   
        /// </summary>   
        /// <returns>При возникновении ошибок возвращает False</returns>   
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            bool boErr = true;
            // The result is true only while Uout lies within dU1min..dU1max inclusive. For
            // example, with limits 0.5 and 5 a Uout of 6 returns false and disables the start
            // button.
            if ((this.Uout < this.dU1min) || (this.Uout > this.dU1max))
            {
                boErr = false;
            }
            // The Uout setter runs this method from the constructor before InitializeComponent has
            // created btnStartStop, so the button may still be null here.
            if (this.btnStartStop != null)
            {
                this.btnStartStop.IsEnabled = boErr;
            }
            return boErr;
        }

        #region Изменяемые параметры

        /// <summary>
        /// Bounds for cmd_VoltageStep. If a voltage step lands outside them, the run is stopped.
        /// </summary>
        private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
        private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
        private double Ustep = 0.020;

        /// <summary>
        /// Frequency bounds for the sweep. They start at the generator limits, are narrowed to ±100
        /// around the start frequency of each phase, and a step past them stops the run.
        /// </summary>
        private double Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1;
        private double Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1;
        /// <summary>
        /// Sweep increment. A value near 0 (tested as |Fstep| &lt; 0.1) means the current
        /// half-sweep has not started yet, and the comparator handler then restarts it from the
        /// row's command frequency.
        /// </summary>
        private double Fstep = 1.0;

        /// <summary>
        /// Stays true until D2 has read nonzero in the current half-sweep. If D2 is still 0 after
        /// five passes while this is true, the run stops with a wiring message. Once D2 has read
        /// nonzero, a later 0 marks the edge.
        /// </summary>
        private volatile bool boFirstD = true;

        #endregion Изменяемые параметры

        private System.Windows.Media.SolidColorBrush BG_Active_Step = System.Windows.Media.Brushes.Red;
        /// <summary>
        /// BG_tb and FG_tb colour the single cell of the active phase; BG_tb_ and FG_tb_ colour the
        /// rest of the active row (see UpdateListView).
        /// </summary>
        private System.Windows.Media.SolidColorBrush BG_tb = System.Windows.Media.Brushes.PowderBlue;
        private System.Windows.Media.SolidColorBrush BG_tb_ = System.Windows.Media.Brushes.Blue;
        private System.Windows.Media.SolidColorBrush FG_tb = System.Windows.Media.Brushes.Red;
        private System.Windows.Media.SolidColorBrush FG_tb_ = System.Windows.Media.Brushes.Blue;

        public check_25()
        {
            // Bindings with no explicit source resolve against this window, which lets them reach
            // properties such as Fout and Uout.
            this.DataContext = this;
            // Parameter store filled five slots per row: row index i uses slots 1+5i to 5+5i
            // through SetStr.
            this._Param = new string[300];
            // Uout is set here before the controls exist and set again after InitializeComponent,
            // so that its refresh and validation reach the created textbox and button.
            this.Uout = 1.0;

            InitializeComponent();
            this.sbRetomHFConnect = this.spButton;
            // Runs the status handler whenever the list starts or finishes generating row
            // containers.
            this.lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);

            // Chained assignment that puts double.MinValue, the "no reading" marker, into all
            // three measured values.
            this.Fout = this.Iizm = this.Uizm = double.MinValue;
            this.Uout = 1.0;
            // bStep must be set before iStep2, because the bStep setter writes iStep2 itself.
            this.bStep = -1;
            this.iStep2 = -1;
            this.SetEnableDisableButton();

        }

        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (this.lstw != null)
            {
                if ((this.lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) ||
                    (this.lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
            }
        }

        public check_25(proc_func_const.GroupMediator Mediator)
            : this()
        {
            // The default constructor has already run. This registers the mediator and marks the
            // window as stopped, through both the refreshing Start_Stop property and the raw
            // boStart_Stop flag.
            this.SetMediator(Mediator);
            this.Start_Stop = this.boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both DialogResult and the base Result flag to true before closing, so callers
            // see a confirmed dialog.
            this.DialogResult = this.Result = true;
            this.Close();
        }

        /// <summary>
        /// Dispatches one message by code. Work that touches the UI is marshalled through
        /// Dispatcher.Invoke, and several branches call ReceiveMsg again with a msg_Check command
        /// to take the next step. A single comparator message can therefore run a chain of steps
        /// before the call returns.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            if (this.IsVisible == false) 
            {
                return;
            }
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // Visibility is checked again after the base handler, so a window that stopped being
            // visible during that call does nothing further.
            if (this.IsVisible == false)
            {
                return;
            }

            // Type code that later branches use to decide how to read oParam1; it stays Empty when
            // oParam1 is null. A boxed double gives TypeCode.Double and a byte[] gives
            // TypeCode.Object.
            TypeCode oDataType1 = TypeCode.Empty;
            if (oParam1 != null)
            {
                oDataType1 = Type.GetTypeCode(oParam1.GetType());
            }

            switch (message)
            {
                #region ---------- case msg_AmpComparator ----------
                case check_25.msg_AmpComparator:
                    // Comparator messages are acted on only while the window is visible, a run is
                    // active and a row is selected.
                    if ((command == check_25.cmd_AmpComparator) && this.IsVisible && this.boStart_Stop && this.bStep >= 0)
                    {
                        // bMsecGo is true from the moment a delay measurement starts until its
                        // result has been read. Comparator messages arriving in that window are
                        // dropped so they cannot restart the measurement.
                        if (this.bMsecGo)
                        {
                            return;//сработало реле 
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                switch (this.iStep2)
                                {
                                    case 0:
                                    case 1:
                                        {
                                            // No fresh digital input yet: pause, then replay
                                            // cmd_VoltageStep with no step value. That handler
                                            // adds 0 to Uout and re-sends the same voltage and
                                            // frequency, so this loop only waits for an input
                                            // message.
                                            if (!this.boSetD)
                                            {
                                                proc_func_const.proc.ThreadSleep(10.0d, 50, false);
                                                this.ReceiveMsg(check_25.msg_Check, check_25.cmd_VoltageStep);
                                                return;
                                            }
                                            // D1 value that must not be present when the
                                            // measurement starts: 1 in phase 0 and 0 in phase 1.
                                            // While D1 still equals it, the code keeps waiting.
                                            byte bSOST = (byte)((this.iStep2 == 0) ? (1) : (0));
                                            if (this.D1 == bSOST)
                                            {
                                                // Allows up to 50 retries, each with a pause and a
                                                // re-sent output. iCountD is cleared on success here
                                                // and for each new row in SetNextStep.
                                                if (this.iCountD < 50)
                                                {
                                                    this.iCountD++;
                                                    proc_func_const.proc.ThreadSleep(100.0d, 50, false);
                                                    this.ReceiveMsg(check_25.msg_Check, check_25.cmd_VoltageStep);
                                                    return;
                                                }
                                                // After 50 retries the operator is warned. onStart
                                                // toggles the running flag, so calling it during a
                                                // run stops that run.
                                                MessageBox.Show(string.Format("D1 {0}, проверьте схему соединения", (this.iStep2 == 0) ? ("замкнут") : ("разомкнут")), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                                                this.boStartCheck = false;
                                                this.boStopCheck = true;
                                                this.onStart(null, null);
                                                return;
                                            }
                                            this.iCountD = 0;
                                            this.boSetD = false;

                                            // Clearing boGetTime means any delay reply that
                                            // arrives before the new cmd_writeAmp notice is
                                            // ignored by the cmd_readRelayAmp_del handler.
                                            this.boGetTime = false;
                                            this.SendMsg(check_25.msg_SetDelay, check_25.cmd_SetDelay, (uint)50/*задержка на стабилизацию уровней регистров*/);
                                            #region ----------Настройка реле для измерения задержек----------
                                            // iKom5 is the constant 4, so only case 4 of the
                                            // switch runs: t_ goes out with bType 0x03,
                                            // bNumKontakt 2 and bSost 3.
                                            proc_func_const.MSec_Param t_ = new proc_func_const.MSec_Param { bType = 00, bNumKontakt = 2, bSost = 3, };
                                            const int iKom5 = 4;
                                            #region--- настройка команд в зависимости от шага
                                            switch (iKom5)
                                            {
                                                case 0: //for K1
                                                    t_.bSost = 03;//D0, D1
                                                    t_.bNumKontakt = 01;//K1
                                                    t_.bType = 0x00;
                                                    break;
                                                case 1: //for K2
                                                    t_.bSost = 03;//D0, D1
                                                    t_.bNumKontakt = 02;//K2
                                                    t_.bType = 0x00;
                                                    break;
                                                case 2:
                                                    t_.bSost = 03;//D0, D1
                                                    t_.bNumKontakt = 01;//K1
                                                    t_.bType = 0x01;
                                                    break;
                                                case 3:
                                                    t_.bSost = 03;//D0, D1
                                                    t_.bNumKontakt = 02;//K2
                                                    t_.bType = 0x01;
                                                    break;
                                                case 4:
                                                    t_.bType = 0x03;//D0, D1
                                                    break;
                                                case 5:
                                                    t_.bType = 0x04;//D0, D1
                                                    break;
                                            }
                                            #endregion--- настройка команд в зависимости от шага

                                            this.SendMsg(check_25.msg_Device, check_25.cmd_writeAC, t_);
                                            // iK_2 is the constant 1, so case 1 applies: t_M keeps
                                            // bSost 3, bNumKontakt 2 and bType 0, the same values
                                            // as its initializer.
                                            proc_func_const.MSec_Param t_M = new proc_func_const.MSec_Param { bType = 00, bNumKontakt = 2, bSost = 3, };
                                            const int iK_2 = 1;

                                            #region--- настройка команд в зависимости от шага
                                            switch (iK_2)
                                            {
                                                case 0: //for K1
                                                    t_M.bSost = 03;//D0, D1
                                                    t_M.bNumKontakt = 01;//K1
                                                    t_M.bType = 0x00;
                                                    break;
                                                case 1: //for K2
                                                    t_M.bSost = 03;//D0, D1
                                                    t_M.bNumKontakt = 02;//K2
                                                    t_M.bType = 0x00;
                                                    break;
                                            }
                                            #endregion--- настройка команд в зависимости от шага

                                            this.SendMsg(check_25.msg_Device, check_25.cmd_writeAmp, t_M);
                                            #endregion ---------- Настройка реле для измерения задержек ----------
                                            this.SendMsg(check_25.msg_Device, check_25.cmd_GenSend);
                                            #region ----------Выдача генератором сигнала----------
                                            // Arming boStartCheck starts the DoCheck timer. If no
                                            // delay reply arrives within ten seconds, the watchdog
                                            // moves iStep2 on by itself.
                                            this.boStartCheck = true;
                                            // Output happens only when CommandFreq has an entry
                                            // for this row. Otherwise bMsecGo stays false and only
                                            // the watchdog can advance the phase.
                                            if ((CommandFreq != null) && (CommandFreq.Length > this.bStep))
                                            {
                                                // Phase 0 outputs the row's command frequency and
                                                // phase 1 outputs Fкч, with a ±100 window around it.
                                                // For example, a command frequency of 1000 gives
                                                // Fmin 900 and Fmax 1100.
                                                this.Fout = (this.iStep2 == 0) ? (00 + CommandFreq[this.bStep]) : this.Fкч;
                                                this.Fmax = this.Fout + 100;
                                                this.Fmin = this.Fout - 100;
                                                this.bMsecGo = true;
                                                //Старт вывода с частотой и напряжением
                                                base.Out_U_F1_Out1(Fout, this.Uout, 00.00);
                                            }
                                            #endregion ---------- Выдача генератором сигнала ----------
                                            break;
                                        }
                                    case 2:
                                    case 3:
                                        {
                                            // A near-zero Fstep means this half-sweep has not
                                            // started. The sweep restarts at CommandFreq[bStep],
                                            // and Fstep (0.0) is passed as a double so the
                                            // frequency handler takes a real step whose direction
                                            // comes from lStep.
                                            if (Math.Abs(this.Fstep) < 0.1)
                                            {
                                                // Dispatcher.Invoke called on the dispatcher's own
                                                // thread runs the delegate at once, so the nested
                                                // calls here run inline and in order.
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    this.boStartCheck = true;

                                                    if ((CommandFreq != null) && (CommandFreq.Length > this.bStep))
                                                    {
                                                        int ibStep = this.bStep;
                                                        this.Fout = CommandFreq[ibStep];
                                                        this.Fmax = this.Fout + 100;
                                                        this.Fmin = this.Fout - 100;

                                                        this.iCount = 0;
                                                        this.ReceiveMsg(check_25.msg_Check, check_25.cmd_FrequencyComparator, this.Fstep);
                                                    }
                                                }));
                                            }
                                            else
                                            {
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    proc_func_const.proc.ThreadSleep(50.0d, 50, false);
                                                }));
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    #region ---Выдаем компаратором амплитуды------
                                                    // During a sweep, once D2 has been seen nonzero and
                                                    // the reading is fresh, the current frequency is
                                                    // written to slot lStep+2. Through SetStr, lStep 0
                                                    // maps to slot 5 and lStep 1 maps to slot 3 of the
                                                    // row.
                                                    if ((Math.Abs(this.Fstep) > 0.1) && (!this.boFirstD) && this.boSetD)
                                                    {
                                                        this.SetStr(this.bStep, this.Fout.ToString(), this.lStep + 2);
                                                    }
                                                    this.UpdateLV();
                                                    // For the first five passes, ReceiveMsg is called
                                                    // with no parameter, so dFStep is 0 and the same
                                                    // frequency is re-sent. Only the sixth pass judges
                                                    // D2.
                                                    if (this.iCount < 5)
                                                    {
                                                        this.iCount++;
                                                        proc_func_const.proc.ThreadSleep(100.0d, 50, false);
                                                        this.ReceiveMsg(check_25.msg_Check, check_25.cmd_FrequencyComparator);
                                                    }
                                                    else
                                                    {
                                                        this.iCount = 0;
                                                        if (this.boSetD)
                                                        {
                                                            // D2 at 0 after it was nonzero earlier in this half
                                                            // marks the edge, and cmd_CheckOneSetStep records
                                                            // it; both lStep cases do the same thing. D2 at 0
                                                            // before it was ever nonzero stops the run.
                                                            if (this.D2 == 0)
                                                            {
                                                                if (this.boFirstD == false)
                                                                {
                                                                    switch (this.lStep)
                                                                    {
                                                                        case 0:
                                                                            this.ReceiveMsg(check_25.msg_Check, check_25.cmd_CheckOneSetStep, this.bStep);
                                                                            return;
                                                                        case 1:
                                                                            this.ReceiveMsg(check_25.msg_Check, check_25.cmd_CheckOneSetStep, this.bStep);
                                                                            return;

                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    this.boStopCheck = true;
                                                                    proc_func_const.MessageBoxEx.Show("Контакт D2 разомкнут.\nПроверьте схему подключения", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000, false);
                                                                    if (this.boStart_Stop)
                                                                    {
                                                                        this.onStart(null, null);
                                                                        return;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The first nonzero D2 of a half-sweep clears
                                                                // boFirstD, so from now on a 0 counts as the edge.
                                                                this.boFirstD = false;
                                                            }
                                                        }
                                                        //продолжаем
                                                        this.boSetD = false;
                                                        // The reading is consumed and the frequency is
                                                        // stepped by ±1: passing Fstep as a double makes the
                                                        // handler take a step.
                                                        this.ReceiveMsg(check_25.msg_Check, check_25.cmd_FrequencyComparator, this.Fstep);
                                                    }
                                                    #endregion ---Выдаем компаратором амплитуды------
                                                }));
                                            }
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }));
                    }
                    break;
                #endregion ---------- case msg_AmpComparator ----------
                #region ---------- case msg_Check ----------
                case check_25.msg_Check:
                    {
                        switch (command)
                        {
                            #region ---------- case cmd_FrequencyComparator ----------
                            case check_25.cmd_FrequencyComparator:
                                {
                                    // Clearing boStartCheck makes DoCheck restart its timer during
                                    // the pause below, so a long sweep does not trip the
                                    // ten-second watchdog.
                                    this.boStartCheck = false;
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        proc_func_const.proc.ThreadSleep(50.0d, 50, false);
                                    }));
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        #region------ Выдаем компаратором частоты-----------
                                        double dFStep = 0.0;
                                        // A double parameter means "step now". The counters are
                                        // reset, and the step becomes +1 for even lStep or -1 for
                                        // odd lStep, whatever value was passed. Without a double
                                        // the step is 0 and the same frequency is re-sent.
                                        if (oDataType1 == TypeCode.Double)
                                        {
                                            dFStep = (double)oParam1;
                                            this.iCount = this.bCount = 0;
                                            if (this.lStep % 2 == 0)
                                            {
                                                dFStep = this.Fstep = 1;
                                            }
                                            else
                                            {
                                                dFStep = this.Fstep = -1;
                                            }
                                        }
                                        // For example, Fout 1000 with lStep 0 becomes 1001.
                                        // Leaving Fmin..Fmax, or a row index of 14 or more, stops
                                        // the run instead of sending.
                                        this.Fout += dFStep;
                                        if ((this.Fout > this.Fmax) ||
                                            (this.Fout < this.Fmin) ||
                                            (this.bStep >= 14))
                                        {
                                            this.boStopCheck = true;
                                            if (this.boStart_Stop)
                                            {
                                                this.onStart(null, null);
                                            }
                                        }
                                        else
                                        {
                                            // The value is kept in dFtek, the watchdog is
                                            // re-armed, and the stepped frequency goes out with
                                            // the current Uout.
                                            this.dFtek = this.Fout;
                                            this.boReady = true;
                                            this.boReadySend_Gen = false;
                                            this.boStartCheck = true;
                                            base.Out_U_F1_Out1(this.dFtek, this.Uout, 00.00);
                                        }
                                        #endregion ------Выдаем компаратором частоты-----------
                                    }));
                                    break;
                                }
                            #endregion ---------- case cmd_FrequencyComparator ----------
                            #region ---------- case cmd_VoltageStep ----------
                            // A double parameter moves Uout by that amount, and the setter
                            // re-validates it. Callers in this class pass none, so the handler
                            // only re-sends the present voltage and frequency. A voltage outside
                            // Umin..Umax, or a row index of 14 or more, stops the run.
                            case check_25.cmd_VoltageStep:
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        double dUStep = 0.0;
                                        if (oDataType1 == TypeCode.Double)
                                        {
                                            dUStep = (double)oParam1;
                                        }
                                        this.Uout += dUStep;
                                        if ((this.Uout > this.Umax) ||
                                            (this.Uout < this.Umin) ||
                                            (this.bStep >= 14))
                                        {
                                            this.boStopCheck = true;
                                            if (this.boStart_Stop)
                                            {
                                                this.onStart(null, null);
                                            }
                                            return;
                                        }
                                        this.boReady = true;
                                        this.boReadySend_Gen = false;
                                        base.Out_U_F1_Out1(this.Fout, this.Uout, 00.00);
                                    }));
                                    break;
                                }
                            #endregion ---------- case cmd_VoltageStep ----------
                            #region ---------- case cmd_CheckOneSetStep ----------
                            case check_25.cmd_CheckOneSetStep:
                                {
                                    // Only the sweep phases (iStep2 2 and above) record an edge;
                                    // in the delay phases this command is ignored.
                                    if (this.iStep2 >= 2)
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            // boFirstD is set again so that the next half, or the
                                            // next row, must again see D2 nonzero before a 0
                                            // counts as an edge.
                                            this.boFirstD = true;
                                            // Odd lStep means the downward half has just ended.
                                            // Fниз goes to slot 3 and the mean goes to slot 4,
                                            // then the run moves to the next checked row.
                                            if (this.lStep % 2 != 0)
                                            {
                                                this.Fниз = this.Fout;
                                                this.SetStr(this.bStep, this.Fниз.ToString(), 3);
                                                // Fields still at double.MinValue fail this test, so
                                                // Fширина and Fср are computed only when both edges
                                                // exist. For example, Fверх 1010 and Fниз 990 give
                                                // Fширина 20 and Fср 1000.
                                                if ((this.Fниз >= double.MinValue / 2.0) && (this.Fверх >= double.MinValue / 2.0))
                                                {
                                                    this.Fширина = this.Fверх - this.Fниз;
                                                    this.Fср = (this.Fверх + this.Fниз) / 2.0;
                                                }
                                                this.SetStr(this.bStep, this.Fср.ToString(), 4);
                                                this.UpdateLV();
                                                // If no further checked row exists, GoNextStep has
                                                // already stopped the run and set bStep to -1.
                                                this.GoNextStep();
                                                if (this.bStep < 0)
                                                {
                                                    return;
                                                }
                                                // Clears the sweep state for the new row.
                                                // SetNextStep has already reset that row's phase to
                                                // 0, so the next comparator message starts its delay
                                                // readings.
                                                this.Fверх = this.Fниз = this.Fср = this.Fширина = double.MinValue;
                                                this.Fout = this.Fкч;
                                                this.Fmax = this.Fout + 100;
                                                this.Fmin = this.Fout - 100;
                                                this.lStep = 0;
                                                this.Fstep = 0.0;
                                                base.Out_U_F1_Out1(this.Fout, this.Uout, 00.00);
                                                return;
                                            }
                                            // Even lStep means the upward half has just ended.
                                            // lStep becomes 1, Fверх takes the edge and Fout
                                            // returns to Fкч. Because Fstep is 0, the next
                                            // comparator message restarts the sweep at
                                            // CommandFreq[bStep], this time going down.
                                            this.lStep++;
                                            this.Fверх = this.Fout;
                                            this.Fout = this.Fкч;
                                            this.Fmax = this.Fout + 100;
                                            this.Fmin = this.Fout - 100;
                                            this.Fstep = 0.0;
                                            this.ReceiveMsg(check_25.msg_Check, check_25.cmd_FrequencyComparator);
                                        }));
                                    }
                                    break;
                                }
                            #endregion ---------- case cmd_CheckOneSetStep ----------
                            default:
                                break;
                        }
                        break;
                    }
                #endregion ---------- case msg_Check ----------
                #region ---------- case msg_Measuring ----------
                case check_25.msg_Measuring:
                    {
                        switch (command)
                        {
                            case check_25.cmd_MeasureU:
                                {
                                    // Voltage readings are taken only during a run and not while
                                    // bStep is 0.
                                    if ((this.IsVisible) && (this.boStart_Stop) && (this.bStep != 0))
                                    {
                                        // Stays double.MinValue, the "no reading" marker, when the
                                        // parameter type is neither UInt64 nor double.
                                        double perem_double = double.MinValue;
                                        if (oParam1 != null)
                                        {
                                            switch (oDataType1)
                                            {
                                                case TypeCode.UInt64:
                                                    {
                                                        UInt64 uiUizm = (UInt64)oParam1;
                                                        // A UInt64 raw value becomes sqrt(raw / divisor).
                                                        // Inside this case the message is always
                                                        // msg_Measuring, so the DIV_RMS_ADC1 divisor is
                                                        // used. For example, raw 400 with a divisor of 4
                                                        // would give 10.
                                                        perem_double = Math.Sqrt(uiUizm / ((message == check_25.msg_Measuring) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                                        break;
                                                    }
                                                case TypeCode.Double:
                                                    {
                                                        perem_double = (double)oParam1;
                                                        break;
                                                    }
                                                default:
                                                    break;
                                            }
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                this.Uizm = perem_double;
                                            }));
                                        }
                                    }
                                    break;
                                }
                            case check_25.cmd_ReadFreq:
                                {
                                    // A byte[] reply has TypeCode.Object. Replies of seven bytes
                                    // or more are decoded by combining bytes 3 to 6 into one
                                    // 32-bit value through MakeUInt16 and MakeUInt32. A double
                                    // reply is taken as the frequency directly.
                                    if (this.IsVisible && this.boStart_Stop && this.bStep != 0 && oParam1 != null)
                                    {
                                        switch (oDataType1)
                                        {
                                            case TypeCode.Object:
                                                {
                                                    byte[] bDatReg18n = (byte[])oParam1;
                                                    if (bDatReg18n.Length > 06)
                                                    {
                                                        UInt16 utU16 = proc_func_const.proc.MakeUInt16(bDatReg18n[4], bDatReg18n[3]);
                                                        UInt16 utU32 = proc_func_const.proc.MakeUInt16(bDatReg18n[6], bDatReg18n[5]);
                                                        UInt32 _utU32 = proc_func_const.proc.MakeUInt32(utU32, utU16);
                                                        this.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            this.Fout = _utU32;
                                                        }));
                                                    }
                                                    break;
                                                }
                                            case TypeCode.Double:
                                                {
                                                    double dFreq = (double)oParam1;
                                                    this.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        this.Fout = dFreq;
                                                    }));
                                                    break;
                                                }
                                            default:
                                                {
                                                    break;
                                                }
                                        }
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                        break;
                    }
                #endregion ---------- case msg_Measuring ----------
                #region ---------- case msg_DigitalInput ----------
                case check_25.msg_DigitalInput:
                    {
                        if ((command == check_25.cmd_DigitalInput) && (oParam1 != null))
                        {
                            // A parameter that is not a byte leaves bInput at 0, so both bits then
                            // read from 0.
                            TypeCode oDataType = Type.GetTypeCode(oParam1.GetType());
                            byte bInput = 0;
                            if (oDataType == TypeCode.Byte)
                            {
                                bInput = (byte)oParam1;
                            }
                            // D1 and D2 are taken from bits 1 and 2 through GetBit. boSetD marks
                            // the reading as fresh for the comparator logic, which may be waiting
                            // on it.
                            this.D1 = (byte)proc_func_const.proc.GetBit((uint)bInput, 1);
                            this.D2 = (byte)proc_func_const.proc.GetBit((uint)bInput, 2);
                            this.boSetD = true;

                            if (this.boStart_Stop)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // The run may have stopped before this callback runs, so the
                                    // flag is checked again before the indicator boxes are
                                    // updated.
                                    if (this.boStart_Stop)
                                    {
                                        this.inD1.IsChecked = (this.D1 == 1);
                                        this.inD2.IsChecked = (this.D2 == 1);
                                    }
                                }));
                            }
                        }
                        break;
                    }
                #endregion ---------- case msg_DigitalInput ----------
                #region ---------- case msg_RelayDelay ----------
                case check_25.msg_RelayDelay:
                    {
                        switch (command)
                        {
                            case check_25.cmd_writeAmp:
                                {
                                    // The device reports that a time has been measured. boGetTime
                                    // opens the gate for exactly one reply, and the value is
                                    // requested.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.SendMsg(check_25.msg_Print, check_25.cmd_Print, (object)"измерилось время, запрашиваем");
                                        this.boGetTime = true;
                                        this.SendMsg(check_25.msg_Device, check_25.cmd_readRelayAmp_del);
                                    }));
                                    break;
                                }
                            case check_25.cmd_readRelayAmp_del:
                                {
                                    // Only a UInt64 reply is accepted, and only while the gate is
                                    // open. Closing the gate at once means a duplicate reply is
                                    // ignored.
                                    if (oDataType1 == TypeCode.UInt64 && oParam1 != null && this.boGetTime == true)
                                    {
                                        this.boGetTime = false;
                                        UInt64 uiTime = (UInt64)oParam1;
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            // The raw count is converted to milliseconds by
                                            // GetTimeMS using the factor 0.004, then printed and
                                            // stored in slot 1 (phase 0) or slot 2 (phase 1) of
                                            // the row.
                                            double dTimeMSec = proc_func_const.proc.GetTimeMS(uiTime, 0.004);
                                            this.SendMsg(check_25.msg_Print, check_25.cmd_Print, (object)string.Format("команда {1}, время задержки на {2} {0}", dTimeMSec, this.bStep + 1, (this.iStep2 == 0) ? ("сраб") : ("возв")));
                                            this.SetStr(this.bStep, dTimeMSec.ToString(), (this.iStep2 == 0) ? 0 : 1);
                                            this.UpdateLV();
                                            this.boStartCheck = false;
                                            this.bMsecGo = false;
                                            // Phase 0 moves to phase 1 and re-enters the
                                            // comparator path through SendMsg. Phase 1 moves to
                                            // phase 2, resets the sweep fields and outputs Fкч.
                                            // With Fstep at 0, the next comparator message starts
                                            // the sweep at the row's command frequency.
                                            if (this.iStep2 == 0)
                                            {
                                                this.iStep2 = 1;
                                                this.SendMsg(check_25.msg_AmpComparator, check_25.cmd_AmpComparator, (object)check_25.msg_Check);
                                            }
                                            else
                                            {
                                                this.iStep2 = 2;
                                                this.lStep = 0;
                                                this.Fверх = this.Fниз = this.Fср = this.Fширина = double.MinValue;
                                                this.Fout = this.Fкч;
                                                this.Fmax = this.Fout + 100;
                                                this.Fmin = this.Fout - 100;
                                                this.iCount = 0;
                                                this.lStep = 0;
                                                this.Fstep = 0.0;
                                                base.Out_U_F1_Out1(this.Fout, this.Uout, 00.00);
                                            }
                                        }));
                                    }
                                    break;
                                }
                            default:
                                break;
                        }

                        break;
                    }
                #endregion ---------- case msg_RelayDelay ----------

                default:
                    break;
            }
        }

        public override void RequestStopAllThread()
        {
            // Setting boStopCheck lets DoCheck leave its loop at its next check. The thread then
            // gets up to 100 ms to finish before Abort is called and the reference is dropped.
            this.boStopCheck = true;
            if (this.ThreadCheck != null)
            {
                this.ThreadCheck.Join(100);
                this.ThreadCheck.Abort();
            }
            this.ThreadCheck = null;
        }
        private bool _Start_Stop = false;
        /// <summary>
        /// Property form of the running flag, whose setter refreshes the start button. onStart
        /// writes _Start_Stop directly and sets the button's IsChecked itself.
        /// </summary>
        public bool Start_Stop
        {
            get { return this._Start_Stop; }
            set
            {
                this._Start_Stop = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.btnStartStop as FrameworkElement);
            }
        }

        /// <summary>
        /// The actual running flag. onStart flips it, and the handlers read it from other threads,
        /// hence volatile.
        /// </summary>
        private volatile bool boStart_Stop = false;
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;
        private Thread ThreadCheck = null;
        /// <summary>
        /// boStopCheck ends the DoCheck loop. boStartCheck arms the watchdog timer, which counts
        /// only while this flag is true.
        /// </summary>
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;
        /// <summary>
        /// Time from which the watchdog measures its ten seconds; it is reset whenever the watchdog
        /// is disarmed or fires.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;

        /// <summary>
        /// Frequency output between phases and at the start of each row. SetParam sets it each time
        /// it runs.
        /// </summary>
        private double Fкч;
        private volatile bool bMsecGo;
        private bool boGetTime;
        private int iCountD;

        public void DoCheck()
        {
            // Loops until boStopCheck is set. While disarmed it only polls and keeps restarting
            // the timer. While armed and silent for more than ten seconds, it performs the next
            // phase transition on the UI thread itself, as if the awaited reply had come.
            double diff_sec_limit = 10.00;
            this.startTime_ = DateTime.Now;
            while (!this.boStopCheck)
            {
                if (!this.boStartCheck)
                {
                    proc_func_const.proc.ThreadSleep(20, 50, false);
                    // While disarmed the timer is pinned to now, so the ten seconds count only
                    // from the moment boStartCheck becomes true.
                    this.startTime_ = DateTime.Now;
                }
                else
                {
                    // For example, armed at time T with no reset, the first poll after T + 10 s
                    // sets boReadySend_Gen and triggers the forced transition below.
                    if ((DateTime.Now - this.startTime_).TotalMilliseconds / 1000.00 > diff_sec_limit)
                    {
                        this.boReadySend_Gen = true;
                        this.boReadyRead_Ampl = false;
                    }
                    if (!this.boReadySend_Gen)
                    {
                        proc_func_const.proc.ThreadSleep(40.0d, 50, false);
                    }
                    else
                    {
                        //У нас каждый шаг состоит : измеряем срабатывание реле на задержку и на амплитуду, так что сложная схема
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.boReadySend_Gen = false;
                                this.bMsecGo = false;

                                // The transitions mirror the message handlers. Phase 0 goes to 1
                                // and re-enters the comparator path. Phase 1 goes to 2 and starts
                                // the sweep from Fкч. Phases 2 and 3 re-send the current frequency
                                // through FrequencyComparator. Any other value moves on to the
                                // next row.
                                switch (this.iStep2)
                                {
                                    case 0:
                                        {
                                            this.iStep2 = 1;
                                            this.SendMsg(check_25.msg_AmpComparator, check_25.cmd_AmpComparator, (object)check_25.msg_Check);
                                            break;
                                        }
                                    case 1:
                                        {
                                            this.iStep2 = 2;
                                            this.lStep = 0;
                                            this.Fверх = this.Fниз = this.Fср = this.Fширина = double.MinValue;
                                            this.Fout = this.Fкч;
                                            this.iCount = 0;
                                            this.lStep = 0;
                                            this.Fstep = 0.0;
                                            base.Out_U_F1_Out1(this.Fout, this.Uout, 00.00);
                                            break;
                                        }
                                    case 2:
                                    case 3:
                                        {
                                            this.ReceiveMsg(check_25.msg_Check, check_25.cmd_FrequencyComparator);
                                            break;
                                        }
                                    default:
                                        {
                                            this.GoNextStep();
                                            break;
                                        }
                                }
                                // The timer is restarted so another forced transition needs a
                                // further ten seconds of silence.
                                this.ui32_MultSendGet++;
                                this.boReadyRead_Ampl = true;
                                this.startTime_ = DateTime.Now;
                                this.SendMsg(check_25.msg_Print, check_25.cmd_Print, string.Format("время ожидания прошло переход на след.шаг проверка команды {0}", this.bStep + 1));
                            }));
                    }
                }
            }
        }

        /// <summary>
        /// make all changes for 1 sent step +1
        /// </summary>
        private void GoNextStep()
        {
            // Stops the generator and disarms the watchdog before the next row is looked up, so no
            // timeout can fire during the change or the modal prompt.
            this.SendMsg(check_25.msg_Device, check_25.cmd_GenStop);
            this.boStartCheck = false;
            this.SendMsg(check_25.msg_SetDelay, check_25.cmd_SetDelay, (uint)200); 
            this.bMsecGo = false;
            // SetNextStep finds the next checked row after the current one. A result below 0 or
            // above 14 is treated as the end of the run, which stops it and clears the selection.
            this.bStep = this.SetNextStep(this.bStep);
            if ((this.bStep < 0) || (this.bStep > 14))
            {
                this.onStart(null, null);
                this.lstw.SelectedIndex = -1;
                this.bStep = -1;
                this.boStopCheck = true;
                return;
            }

            // Bounds widen back to the generator limits, and the new row starts at Fкч.
            this.Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1;
            this.Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1;

            this.Fout = this.Fкч;

            base.Out_U_F1_Out1(this.Fкч, this.Uout, 00.00);
            proc_func_const.proc.ThreadSleep(20.0, 50, false);
        }

        private int SetNextStep(int b)
        {
            // Each new row starts at phase 0 with a fresh D1 retry counter.
            this.iStep2 = 0;//старт с абсолютного нуля
            this.iCountD = 0;

            int iB = -1;
            if (this.lstw != null)
            {
                // Picks the first checked row with an index greater than b. For example, with b =
                // 1 and rows 0, 3 and 5 checked, the result is 3. With b = -1 the first checked
                // row is returned.
                for (int i = 0; i < this.lstw.Items.Count; i++)
                {
                    ListParamProverka_Check_25 _lpp = this.lstw.Items[i] as ListParamProverka_Check_25;
                    if ((iB < 0) && (i > b) && (_lpp != null) && (_lpp.cbC == true))
                    {
                        iB = i;
                    }
                }
                // bStep is assigned here as well as by the callers; its setter sets iStep2 to 0
                // when a row is found or -1 when none is.
                this.bStep = iB;
                this.lstw.SelectedIndex = iB;
                this.lstw.ScrollIntoView(this.lstw.SelectedItem);
            }
            if (iB >= 0)
            {
                // boStartCheck is cleared during the modal prompt so DoCheck keeps resetting its
                // timer and the wait cannot trigger a timeout. The previous value is restored
                // afterwards.
                bool bStartC = this.boStartCheck;
                this.boStartCheck = false;

                string str = string.Format("Подключите D2 к выходу команды {0} и нажмите кнопку 'OK'", this.bStep + 1);
                if (this.iStep2 == 0)
                {
                    MessageBox.Show(str, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
                this.boStartCheck = bStartC;
            }
            else
            {
                // With no row left, the phase becomes -1 and the list selection is cleared; index
                // 1 is selected briefly first and scrolled into view.
                this.iStep2 = -1;
                if (this.lstw != null)
                {
                    this.lstw.SelectedIndex = 1;
                    this.lstw.ScrollIntoView(this.lstw.SelectedItem);
                    this.lstw.SelectedIndex = -1;
                    this.lstw.ScrollIntoView(this.lstw.SelectedItem);
                    this.lstw.UnselectAll();
                }
            }

            return iB;
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            // Toggles between running and stopped. The same call both starts and stops, so the
            // recursive calls below undo a start that failed.
            this.boStart_Stop = !this.boStart_Stop;
            this.btnCancel.IsEnabled = this.btnOk.IsEnabled = !this.boStart_Stop;
            this._Start_Stop = this.boStart_Stop;
            this.btnStartStop.IsChecked = this.boStart_Stop;
            this.tbUout.IsReadOnly = this.boStart_Stop;
            this.lstw.IsEnabled = !this.boStart_Stop;
            this.Check_Enable(!this.boStart_Stop);
            this.ReverseCheck.IsEnabled = !this.boStart_Stop;

            this.bMsecGo = false;
            this.lStep = 0;
            this.Fверх = this.Fниз = this.Fср = this.Fширина = double.MinValue;

            if (this.boStart_Stop)
            {
                // This first lookup only checks that some row is checked. With none, the recursive
                // call onStart(this, …) flips back to stopped; passing this as sender skips
                // StopOut2 in the stop branch.
                this.bStep = this.SetNextStep(-1);
                if ((this.bStep < 0) || (this.bStep > 14))
                {
                    MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.onStart(this, null);
                    this.lstw.SelectedIndex = -1;
                    return;
                }
                this.SetParamRetom(null);
                this.Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1;
                this.Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1;

                // Selection is cleared and bStep set to -1 before iStep2 becomes 0, because
                // assigning bStep afterwards would reset iStep2 again.
                this.lstw.SelectedIndex = -1;
                this.bStep = -1;
                this.iStep2 = 0;

                this.boStopCheck = false;
                // The watchdog thread is started, and the code waits up to five seconds for it to
                // report IsAlive.
                this.ThreadCheck = new Thread(new ThreadStart(this.DoCheck));
                this.ThreadCheck.Start();
                double wait_timer = 5.00d;
                DateTime dtStart = DateTime.Now;
                while (!this.ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - dtStart).TotalMilliseconds / 1000.00 > wait_timer)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    System.Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (this.ThreadCheck.IsAlive)
                {
                    // Checked rows are filled with placeholder text, digital inputs are set to
                    // send automatically, and the second lookup selects the first checked row and
                    // prompts the operator.
                    this.ClearLV();
                    this.boStartCheck = false;
                    this.Fout = this.Fкч;
                    base.Digital_IN_AutoSendDataToComputer(true);
                    this.bStep = this.SetNextStep(-1);
                    if (this.bStep == -1)
                    {
                        this.boStartCheck = false;
                        this.boStopCheck = true;
                        // BeginInvoke queues the toggle back so it runs after this call has
                        // returned rather than inside it.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                this.SendMsg(check_25.msg_Print, check_25.cmd_Print, "ch25 проверка не запустилась. Нет пунктов для проверки ");
                            }));
                        this.RequestStopAllThread();
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            this.onStart(null, null);
                            this.bStep = -1;
                            this.iStep2 = -1;
                            this.lstw.SelectedIndex = -1;
                        }));
                        return;
                    }
                    this.SetEnableDisableButton();
                    // After a pause, the input flags are cleared and output starts at Fкч and
                    // Uout. The watchdog stays disarmed until the comparator path arms it.
                    proc_func_const.proc.ThreadSleep(500.0d, 50, false);
                    this.boSetD = false;
                    this.boFirstD = true;
                    base.StartOut1(Fout, Uout, 1, 0.00, 0);
                    this.boStartCheck = false;
                }
                else
                {
                    this.boStartCheck = false;
                    this.boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            this.SendMsg(check_25.msg_Print, check_25.cmd_Print, "проверка не запустилась");
                        }));
                    this.RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.onStart(null, null);
                        this.bStep = -1;
                        this.iStep2 = -1;
                        this.lstw.SelectedIndex = -1;
                    }));
                }
            }
            else
            {
                // Stop path: stops the generator, clears the measurement flags and, unless onStart
                // called itself with this as sender, calls StopOut2. It then ends the watchdog
                // thread, turns off automatic input sending and stops output.
                this.SendMsg(check_25.msg_Device, check_25.cmd_GenStop);
                this.bMsecGo = false;
                this.lstw.SelectedIndex = -1;
                //Если не отжималии кнопку ОК или сбросить (проверка не завершилась), то выключаем релюшки и сигнал
                if (!object.Equals(sender, this))
                {
                    base.StopOut2(1, 15.0d);
                }

                this.bStep = -1;
                this.iStep2 = -1;
                this.SetEnableDisableButton();
                this.boStartCheck = false;
                this.boStopCheck = true;
                this.RequestStopAllThread();
                base.Digital_IN_AutoSendDataToComputer(false);
                base.StopOut1();
                this.inD1.IsChecked = this.inD2.IsChecked = false;

                this.Fout = this.Uizm = double.MinValue;
                this.UpdateListView();
                // Setting ItemContainerStyle to null and back makes the list re-apply the style to
                // its rows, so the highlight of the finished run is cleared.
                var tmpItemTemplate = this.lstw.ItemContainerStyle;
                this.lstw.ItemContainerStyle = null;
                this.lstw.ItemContainerStyle = tmpItemTemplate;
                this.NotifyPropertyChanged("bStep");
            }
        }

        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (this.lstw == null)
            {
                return;
            }

            // Fкч is set to 3120.0 each time parameters are loaded.
            this.Fкч = 3120.0;
            
            ANKA_AVPA_PRM_Param_Check_25_R tmp_DataContext = (ANKA_AVPA_PRM_Param_Check_25_R)this.lstw.DataContext;
            if(tmp_DataContext !=null)
            {
                // Rows are created from CommandFreq and CountCommands, then Col_3 to Col_7 of each
                // row are loaded from slots 1 to 5 of block bNum-1. For example, bNum 3 reads
                // slots 11 to 15.
                tmp_DataContext.AddElements(this.CommandFreq, this.CountCommands);
                foreach (ListParamProverka_Check_25 i_element in tmp_DataContext.Where(pp => pp != null))
                {
                    i_element.Col_3 = base.GetParam((uint)(1 + (i_element.bNum - 1) * 5));
                    i_element.Col_4 = base.GetParam((uint)(2 + (i_element.bNum - 1) * 5));
                    i_element.Col_5 = base.GetParam((uint)(3 + (i_element.bNum - 1) * 5));
                    i_element.Col_6 = base.GetParam((uint)(4 + (i_element.bNum - 1) * 5));
                    i_element.Col_7 = base.GetParam((uint)(5 + (i_element.bNum - 1) * 5));
                }
            }
        }

        public void UpdateLV()
        {
            if (this.lstw != null)
            {
                // Copies the stored slots back into the row columns so the list shows values
                // written through SetStr, then repaints the highlight.
                ANKA_AVPA_PRM_Param_Check_25_R tmp_DataContext = (ANKA_AVPA_PRM_Param_Check_25_R)this.lstw.DataContext;
                if(tmp_DataContext !=null)
                {
                    foreach (ListParamProverka_Check_25 i_element in tmp_DataContext.Where(pp => pp != null))
                    {
                        i_element.Col_3 = base.GetParam((uint)(1 + (i_element.bNum - 1) * 5));
                        i_element.Col_4 = base.GetParam((uint)(2 + (i_element.bNum - 1) * 5));
                        i_element.Col_5 = base.GetParam((uint)(3 + (i_element.bNum - 1) * 5));
                        i_element.Col_6 = base.GetParam((uint)(4 + (i_element.bNum - 1) * 5));
                        i_element.Col_7 = base.GetParam((uint)(5 + (i_element.bNum - 1) * 5));
                    }
                }
                this.UpdateListView();
            }
        }
        public void ClearLV()
        {
            if (this.lstw == null)
            {
                return;
            }
            ANKA_AVPA_PRM_Param_Check_25_R tmp_DataContext = (ANKA_AVPA_PRM_Param_Check_25_R)this.lstw.DataContext;
            if(tmp_DataContext == null)
            {
                return;
            }
            // Every checked row gets placeholder text in all five slots; unchecked rows keep their
            // old results.
            for (int i = 0; i < tmp_DataContext.Count; i++)
            {
                ListParamProverka_Check_25 lst_elem = tmp_DataContext[i];
                if (lst_elem != null && lst_elem.cbC == true)
                {
                    this.SetStr(i, "не изм.");
                }
            }
            this.UpdateLV();
        }


        private void SetStr(int index, string str, int twoindex = -1)
        {
            // With no column given, all five slots of the row get the string. Otherwise the column
            // maps as 0 to slot 1, 1 to slot 2, 2 to slot 5, 3 to slot 3 and 4 to slot 4, and any
            // other value writes nothing. For example, index 2 with column 3 writes slot 13.
            if (twoindex == -1)
            {
                this.SetParam((uint)(1 + index * 5), str);
                this.SetParam((uint)(2 + index * 5), str);
                this.SetParam((uint)(3 + index * 5), str);
                this.SetParam((uint)(4 + index * 5), str);
                this.SetParam((uint)(5 + index * 5), str);
            }
            else
            {
                switch (twoindex)
                {
                    case 0:
                        {
                            this.SetParam((uint)(1 + index * 5), str);
                            break;
                        }
                    case 1:
                        {
                            this.SetParam((uint)(2 + index * 5), str);
                            break;
                        }
                    case 3:
                        {
                            this.SetParam((uint)(3 + index * 5), str);
                            break;
                        }
                    case 4:
                        {
                            this.SetParam((uint)(4 + index * 5), str);
                            break;
                        }
                    case 2:
                        {
                            this.SetParam((uint)(5 + index * 5), str);
                            break;
                        }
                    default:
                        break;
                }
            }
        }


        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            if (this.lstw != null)
            {
                ANKA_AVPA_PRM_Param_Check_25_R tmp_DataContext = (ANKA_AVPA_PRM_Param_Check_25_R)this.lstw.DataContext;
                if (tmp_DataContext != null)
                {
                    // The reverse of SetParam: the current column texts are written into their
                    // slots by bNum before the base class returns its data. SetStr uses a
                    // zero-based list index instead, and both reach the same block only when bNum
                    // equals index + 1.
                    foreach (ListParamProverka_Check_25 i_element in tmp_DataContext.Where(pp => pp != null))
                    {
                        this.SetParam((uint)(1 + (i_element.bNum - 1) * 5), i_element.Col_3);
                        this.SetParam((uint)(2 + (i_element.bNum - 1) * 5), i_element.Col_4);
                        this.SetParam((uint)(3 + (i_element.bNum - 1) * 5), i_element.Col_5);
                        this.SetParam((uint)(4 + (i_element.bNum - 1) * 5), i_element.Col_6);
                        this.SetParam((uint)(5 + (i_element.bNum - 1) * 5), i_element.Col_7);
                    }
                }
            }
            return base.GetParam();
        }



        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            // Depth-first search over the visual tree using a stack. Children are pushed in order
            // and popped last first, so siblings are visited from last to first. bSkip matches are
            // passed over before one is returned, and null is returned when there is no match.
            System.Collections.Generic.Stack<FrameworkElement> tree = new System.Collections.Generic.Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                    {
                        return current;
                    }
                    bSkip--;
                }

                int count = VisualTreeHelper.GetChildrenCount(current);

                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            System.Collections.Generic.Stack<FrameworkElement> tree = new System.Collections.Generic.Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    return current;
                }

                int count = VisualTreeHelper.GetChildrenCount(current);

                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }


        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement fw_return = null;
            System.Collections.Generic.Stack<FrameworkElement> tree = new System.Collections.Generic.Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    System.Windows.Controls.TextBox tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            fw_return = current;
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

                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return fw_return;
        }



        private void BindConv()
        {
        }

        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
                return;
            Binding _binding = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (_binding == null)
                return;

            Binding binding = new Binding()
            {
                Path = _binding.Path,
                Converter = _binding.Converter,
                ConverterParameter = convParam,
                ElementName = _binding.ElementName,
                Mode = _binding.Mode,
                UpdateSourceTrigger = _binding.UpdateSourceTrigger,
                FallbackValue = _binding.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, binding);
        }



        private void UpdateListView()
        {
            if (this.lstw != null)
            {
                for (int i = 0; i < this.lstw.Items.Count; i++)
                {
                    ListViewItem _lstItem = this.lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (_lstItem != null)
                    {
                        // Because siblings are searched last first, skip 0 finds the box that
                        // comes last in visual order and skip 4 the fifth from last. If a row
                        // holds five boxes named tb in column order, skip 4 gives Col_3 and skip 0
                        // gives Col_7.
                        TextBox tbCol3 = this.FindByName("tb", _lstItem, 4) as TextBox;
                        TextBox tbCol4 = this.FindByName("tb", _lstItem, 3) as TextBox;
                        TextBox tbCol5 = this.FindByName("tb", _lstItem, 2) as TextBox;
                        TextBox tbCol6 = this.FindByName("tb", _lstItem, 1) as TextBox;
                        TextBox tbCol7 = this.FindByName("tb", _lstItem, 0) as TextBox;

                        Brush brColor3 = System.Windows.Media.Brushes.White;
                        Brush brColor4 = System.Windows.Media.Brushes.White;
                        Brush brColor5 = System.Windows.Media.Brushes.White;
                        Brush brColor6 = System.Windows.Media.Brushes.White;
                        Brush brColor7 = System.Windows.Media.Brushes.White;

                        Brush brFG3 = System.Windows.Media.Brushes.Black;
                        Brush brFG4 = System.Windows.Media.Brushes.Black;
                        Brush brFG5 = System.Windows.Media.Brushes.Black;
                        Brush brFG6 = System.Windows.Media.Brushes.Black;
                        Brush brFG7 = System.Windows.Media.Brushes.Black;

                        FontWeight fw3 = FontWeights.Normal;
                        FontWeight fw4 = FontWeights.Normal;
                        FontWeight fw5 = FontWeights.Normal;
                        FontWeight fw6 = FontWeights.Normal;
                        FontWeight fw7 = FontWeights.Normal;
                        // Only the active row is coloured. Its five cells take the row brushes,
                        // and the cell for the current phase (iStep2 0 to 4 maps to Col_3 to
                        // Col_7) is bold with the cell brushes. Every other row returns to white,
                        // black and normal weight.
                        if (i == this.bStep)
                        {
                            brColor3 = BG_tb_;
                            brColor4 = BG_tb_;
                            brColor5 = BG_tb_;
                            brColor6 = BG_tb_;
                            brColor7 = BG_tb_;

                            brFG3 = FG_tb_;
                            brFG4 = FG_tb_;
                            brFG5 = FG_tb_;
                            brFG6 = FG_tb_;
                            brFG7 = FG_tb_;
                            switch (this.iStep2)
                            {
                                case 0:
                                    fw3 = FontWeights.Bold;
                                    brColor3 = BG_tb;
                                    brFG3 = FG_tb;
                                    break;
                                case 1:
                                    fw4 = FontWeights.Bold;
                                    brColor4 = BG_tb;
                                    brFG4 = FG_tb;
                                    break;
                                case 2:
                                    fw5 = FontWeights.Bold;
                                    brColor5 = BG_tb;
                                    brFG5 = FG_tb;
                                    break;
                                case 3:
                                    fw6 = FontWeights.Bold;
                                    brColor6 = BG_tb;
                                    brFG6 = FG_tb;
                                    break;
                                case 4:
                                    fw7 = FontWeights.Bold;
                                    brColor7 = BG_tb;
                                    brFG7 = FG_tb;
                                    break;
                                default:
                                    break;
                            }
                        }

                        this.SetParamElement(tbCol3, brColor3, brFG3, fw3);
                        this.SetParamElement(tbCol4, brColor4, brFG4, fw4);
                        this.SetParamElement(tbCol5, brColor5, brFG5, fw5);
                        this.SetParamElement(tbCol6, brColor6, brFG6, fw6);
                        this.SetParamElement(tbCol7, brColor7, brFG7, fw7);
                    }
                }
            }
        }

        private void SetParamElement(System.Windows.Controls.TextBox tb, System.Windows.Media.Brush tb_bg, System.Windows.Media.Brush tb_fg, FontWeight tb_fw)
        {
            // A box that was not found is passed as null and skipped, so rows with missing boxes
            // are left alone.
            if (tb == null)
            {
                return;
            }
            tb.FontWeight = tb_fw;
            tb.Background = tb_bg;
            tb.Foreground = tb_fg;
            proc_func_const.proc.UpdateDataFrameworkElement(tb);
        }

        private void SetEnableDisableButton()
        {
            bool bbtnOk = true;
            bool bbtnCancel = true;
            // OK and Cancel stay disabled while a row is active or a run is going, so the dialog
            // cannot close in the middle of a check.
            if ((this.bStep >= 0) || (this.boStart_Stop == true))
            {
                bbtnOk = bbtnCancel = false;
            }
            this.btnOk.IsEnabled = bbtnOk;
            this.btnCancel.IsEnabled = bbtnCancel;
        }

        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Moves bStep down, stopping at 0; a value of -1 stays where it is. Assigning bStep
            // also resets iStep2 to phase 0.
            if (this.bStep > 0)
            {
                this.bStep--;
            }
            this.SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Moves bStep up by one while it is below 3, so it tops out at 3.
            if (this.bStep < 3)
            {
                this.bStep++;
            }
            this.SetEnableDisableButton();
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            double Rrab = double.MinValue;
            double Rdb = double.MinValue;
            // Rrab = Uizm² / 75 and Rdb = 10·log10(1000·Rrab), with CheckZero applied to Rrab
            // using 1e-06. For example, Uizm 15 gives Rrab 3 and Rdb about 34.77.
            Rrab = this.Uizm * this.Uizm / 75.00d;
            Rdb = 10.00d * Math.Log10(1000.00d * proc_func_const.proc.CheckZero(Rrab, 1e-06));

            // Rows 1 to 3 each store frequency, voltage, Rrab and Rdb in their own group of Param
            // fields. Row 0 returns without refreshing; other values store nothing but still
            // refresh the list.
            switch (this.bStep)
            {
                case 0:
                    return;
                case 1:
                    {
                        this.Param1 = this.Fout.ToString();
                        this.Param4 = this.Uizm.ToString();
                        this.Param5 = Rrab.ToString();
                        this.Param6 = Rdb.ToString();
                        break;
                    }
                case 2:
                    {
                        this.Param7 = this.Fout.ToString();
                        this.Param10 = this.Uizm.ToString();
                        this.Param11 = Rrab.ToString();
                        this.Param12 = Rdb.ToString();
                        break;
                    }
                case 3:
                    {
                        this.Param13 = this.Fout.ToString();
                        this.Param16 = this.Uizm.ToString();
                        this.Param17 = Rrab.ToString();
                        this.Param18 = Rdb.ToString();
                        break;
                    }
                default:
                    break;
            }
            this.UpdateLV();
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {

        }

        private int _iStep2 = -1;
        public int iStep2
        {
            // Every phase change repaints the list so the highlighted cell follows iStep2.
            set
            {
                this._iStep2 = value;
                this.UpdateListView();
            }
            get { return this._iStep2; }
        }
        private int _bStep = -1;
        public int bStep
        {
            // Setting a row resets the phase: 0 for a real row, -1 for none. Callers that need
            // another phase must set iStep2 after bStep.
            set
            {
                this._bStep = value;
                this.iStep2 = ((this._bStep >= 0) ? (0) : (-1));
            }
            get { return this._bStep; }
        }

        private void rb_Set()
        {
            bool bb0 = false;
            bool bb1 = false;
            bool bb2 = false;
            bool bb3 = false;
            switch (this.bStep)
            {
                case 0:
                    bb0 = true;
                    break;
                case 1:
                    bb1 = true;
                    break;
                case 2:
                    bb2 = true;
                    break;
                case 3:
                    bb3 = true;
                    break;
                default:
                    bb0 = true;
                    break;
            }
            this.rb0.IsChecked = bb0;
            this.rb1.IsChecked = bb1;
            this.rb2.IsChecked = bb2;
            this.rb3.IsChecked = bb3;
            this.SetEnableDisableButton();
        }

        private void win_Check_25_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            this.BindConv();
        }
        private void Check_Enable(bool Enable = true)
        {
            // Enables or disables the checkbox named cb in each row. Rows without a generated
            // container return null and are skipped.
            if (this.lstw != null)
            {
                for (int i = 0; i < this.lstw.Items.Count; i++)
                {
                    ListViewItem _lstItem = this.lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (_lstItem != null)
                    {
                        CheckBox cb = this.FindByName("cb", _lstItem, 0) as CheckBox;
                        if (cb != null)
                        {
                            cb.IsEnabled = Enable;
                            proc_func_const.proc.UpdateDataFrameworkElement(cb);
                        }
                    }
                }
                proc_func_const.proc.UpdateBGDataFrameworkElement(this.lstw);
            }
        }
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstw != null)
            {
                // Flips cbC on every item, including rows without a generated container. Only the
                // checkboxes of generated rows are refreshed on screen.
                for (int i = 0; i < this.lstw.Items.Count; i++)
                {
                    ListViewItem _lstItem = this.lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_25 _lpp = this.lstw.Items[i] as ListParamProverka_Check_25;
                    if (_lpp != null)
                    {
                        _lpp.cbC = !_lpp.cbC;
                    }
                    if (_lstItem != null)
                    {
                        CheckBox cb = this.FindByName("cb", _lstItem, 0) as CheckBox;
                        if (cb != null)
                        {
                            proc_func_const.proc.UpdateDataFrameworkElement(cb);
                        }
                    }
                }
                proc_func_const.proc.UpdateBGDataFrameworkElement(this.lstw);
            }
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
