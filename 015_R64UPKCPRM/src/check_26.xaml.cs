/*
 * Runs a WPF window that steps through the rows of a command list. For each ticked row it outputs
 * a frequency pair through Out_U_F1_Out1, which is inherited from CheckMain, and then records
 * either a measured time or a status string for that row. onStart toggles a run: it starts the
 * DoCheck worker, asks the operator to press 'Пуск', and selects the first ticked row through
 * SetNextStep. ReceiveMsg drives each row. Timer ticks (0x6F/0x4d) move the row through its
 * sub-states, kept in iStep2, iCountD1, bMsecGo and the digital inputs D1/D2. Replies offset from
 * 113 under 0xA0 deliver the time and call GoNextStep. DoCheck runs alongside as a watchdog that
 * skips a row once the armed wait runs out, and results are stored at parameter index 2 + row*2
 * and mirrored into each row's Col_3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DrvRetHF64;
using proc_func_const;

namespace R64_UPKC_PRM
{
    /// <summary>
    /// Логика взаимодействия для check_26.xaml
    /// </summary>
    public partial class check_26 : CheckMain
    {
        /// <summary>
        /// Plain backing property; unlike Fout, Fout2 and Uout its setter refreshes no text box.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set { _Uizm = value; }
        }
        /// <summary>
        /// The setter refreshes tbFout, so values arriving in ReceiveMsg are assigned inside
        /// Dispatcher.Invoke callbacks.
        /// </summary>
        public double Fout
        {
            get { return _Fizm; }
            set { _Fizm = value; proc_func_const.proc.UpdateDataFrameworkElement(tbFout); }
        }
        public double Fout2
        {
            get { return _Fizm2; }
            set { _Fizm2 = value; proc_func_const.proc.UpdateDataFrameworkElement(tbFout2); }
        }
        public double Iizm
        {
            get { return _Iizm; }
            set { _Iizm = value; }
        }
        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; proc_func_const.proc.UpdateDataFrameworkElement(tbUout); }
        }
        private double _Uizm;
        private double _Fizm;
        private double _Fizm2;
        private double _Iizm;
        private double dFtek = 0;
        private double _Uout;

        private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
        private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

        /// <summary>
        /// Bit taken from the digital-input byte in ReceiveMsg and read inside Dispatcher
        /// callbacks, hence volatile.
        /// </summary>
        private volatile byte D1 = 0;
        public const byte sD1 = 0;
        /// <summary>
        /// The value of D1 that ticks the inD1 checkbox.
        /// </summary>
        public const byte eD1 = 1;

        /// <summary>
        /// When D2 equals avary_D2, the timer branch stops stepping and prompts for 'Пуск' again
        /// until the bit clears.
        /// </summary>
        private volatile byte D2 = 0;
        public const byte avary_D2 = 1;
        public const byte avary_no_D2 = 0;


        System.Windows.Media.SolidColorBrush BG_Active_Step = System.Windows.Media.Brushes.Red;
        System.Windows.Media.SolidColorBrush BGlv = System.Windows.Media.Brushes.AliceBlue;

        /// <summary>
        /// Backing field for the bound Start_Stop property; onStart keeps it equal to boStart_Stop,
        /// which is the flag the other code tests.
        /// </summary>
        private bool _Start_Stop = false;
        private volatile bool boStart_Stop = false;

        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        /// <summary>
        /// Raised by DoCheck's timeout test and cleared inside the UI callback that handles the
        /// timeout.
        /// </summary>
        private volatile bool boReadySend_Gen = false;

        /// <summary>
        /// Worker running DoCheck; created in onStart and torn down by RequestStopAllThread.
        /// </summary>
        private System.Threading.Thread ThreadCheck = null;
        /// <summary>
        /// Loop condition of DoCheck; setting it true ends the loop on the next pass.
        /// </summary>
        private volatile bool boStopCheck = false;

        /// <summary>
        /// While true, DoCheck counts its timeout. It is set true only after the time measurement
        /// is armed in ReceiveMsg, and it is suspended around modal prompts so operator time is not
        /// counted.
        /// </summary>
        private volatile bool boStartCheck = false;

        /// <summary>
        /// Timeout reference for DoCheck; it is reset on every idle pass, so the window starts when
        /// measuring is armed.
        /// </summary>
        System.DateTime startTime_;
        /// <summary>
        /// True once the current row's timer measurement is armed; this keeps the timer branch from
        /// re-arming until a result, a timeout or a stop clears it.
        /// </summary>
        private volatile bool bMsecGo = false;
        /// <summary>
        /// Set when the measured time is requested, so only a requested UInt64 reply is taken as
        /// the row's result.
        /// </summary>
        private bool boGetTime;
        private const byte iStepMax = 32;

        public check_26()
            : base()
        {
            // The window is its own DataContext, so XAML bindings reach these properties.
            this.DataContext = this;
            this._Param = new string[300];

            Uout = 2;

            InitializeComponent();

            // Hands the start/stop button to the base class through sbRetomHFConnect.
            this.sbRetomHFConnect = spButton;

            // BindConv is re-run whenever the list generates item containers.
            lstw.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;

            // double.MinValue marks a value as not measured; SetParam tests Fкч against the same
            // sentinel.
            Fout2 = Fout = Uizm = Iizm = double.MinValue;
            Uout = 2;

            // bStep -1 means no row is active; with no run on, SetEnableDisableButton then enables
            // OK and Cancel.
            bStep = -1;
            iCountD1 = iStep2 = 0;
            SetEnableDisableButton();
        }
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null)
            {
                // Both GeneratingContainers and ContainersGenerated trigger BindConv, so it can
                // run more than once per generation pass.
                if ((lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) ||
                    (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, then registers the mediator and starts in the
        /// stopped state.
        /// </summary>
        public check_26(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both DialogResult and the base Result before closing, so callers see success
            // through either.
            DialogResult = Result = true;
            this.Close();
        }

        public override void ReceiveMsg(long message, long command = 0, Object oParam1 = null, Object oParam2 = null, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // Base handling always runs; everything after it is skipped while the window is
            // hidden.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) return;
            // tc1 defaults to Empty, so a null oParam1 fails every type test below.
            TypeCode tc1 = TypeCode.Empty, tc2, tc3;
            if (oParam1 != null)
                tc1 = Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null)
                tc2 = Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null)
                tc3 = Type.GetTypeCode(oParam3.GetType());
            switch (message) //внешнее событие
            {
                case 0x6F://все таймеры
                    // Timer tick: acts only during a run with a row selected (bStep >= 0).
                    if ((command == 0x4d) && (this.IsVisible) && (boStart_Stop) && (bStep >= 0))
                    {
                        if (D2 == avary_D2)
                        {
                            // Returns the output to Fкч with K1 on, and leaves the row's sub-state
                            // as it was so stepping resumes once D2 clears.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // boStartCheck is suspended during the modal box so DoCheck's
                                // timeout does not run while the operator answers, then it is
                                // restored.
                                bool bSt_Check = boStartCheck;
                                boStartCheck = false;
                                if (proc_func_const.MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!",
                                    MessageBoxButton.OKCancel, MessageBoxImage.Information,MessageBoxResult.OK) == MessageBoxResult.Cancel)
                                {
                                    // Cancel ends the run: onStart toggles it off and the row
                                    // selection is cleared.
                                    onStart(null, null);
                                    lstw.SelectedIndex = -1;
                                    bStep = -1;
                                    boStopCheck = true;
                                    return;
                                }
                                boStartCheck = bSt_Check;
                                Fout = Fкч;
                                this.Out_U_F1_Out1(Fкч, Uout, Fкч);
                                Digital_OUT_K1(true);
                                proc_func_const.proc.ThreadSleep(500);
                                SendMsg(10001, 1, string.Format("Выдаем Fкч Выход 1 {0}Гц {1}В", Fкч, Uout));
                            }));
                        }
                        else if (!bMsecGo)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                string strLog;
                                // iStep2 == 0 is the first tick for a new row: prompt to connect
                                // D1, then output the row's command frequencies.
                                if (iStep2 == 0)
                                {
                                    bool bSt_Check = boStartCheck;
                                    boStartCheck = false;
                                    // bStep + 1 makes the row number in the prompt 1-based.
                                    string strMsg = string.Format("Подключите D1 к выходу команды {0} и нажмите кнопку 'OK'", bStep + 1);
                                    boGetTime = false;
                                    proc_func_const.MessageBoxEx.Show(strMsg, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 5000, false);
                                    boStartCheck = bSt_Check;
                                    iStep2 = 1;
                                    iCountD1 = 0;
                                    // Needs CommandFreq to exist and both arrays to be longer than
                                    // bStep; otherwise the row is marked 'error' and skipped.
                                    if ((CommandFreq != null) && (CommandFreq.Length > bStep) && (CommandFreq2.Length > bStep))
                                    {   // загрузили последовательность для выдачи
                                        // Each output frequency is Fнес offset by the row's
                                        // command value scaled by byPlusMinus; e.g. Fнес 1000,
                                        // byPlusMinus -1 and CommandFreq 120 give 880.
                                        Fout = (Fнес + byPlusMinus * CommandFreq[bStep]);
                                        Fout2 = (Fнес + byPlusMinus * CommandFreq2[bStep]);
                                        // TypePost 0 to 3 send a two-frequency output at twice
                                        // Uout; other types send Fout alone at Uout. The log line
                                        // shows Uout, not the doubled value.
                                        if ((TypePost == 0) || (TypePost == 1) ||
                                            (TypePost == 2) || (TypePost == 3))
                                        {
                                            this.Out_U_F1_Out1(Fout, 2 * Uout, Fout2);
                                            strLog = string.Format("Выдаем команду Выход 1 {0}Гц/{2}Гц {1}В", Fout, Uout, Fout2);
                                        }
                                        else
                                        {
                                            this.Out_U_F1_Out1(Fout, Uout, Fout);
                                            strLog = string.Format("Выдаем команду Выход 1 {0}Гц {1}В", Fout, Uout);
                                        }
                                        SendMsg(10001, 1, strLog);
                                    }
                                    else
                                    {
                                        SetStr(bStep, "error");
                                        UpdateLV();
                                        boStartCheck = false;
                                        bMsecGo = false;
                                        GoNextStep();
                                    }
                                }
                               else if (!bMsecGo)
                                {
                                    // Retry branch: with D1 set and iCountD1 above 3, the counter
                                    // is bumped. Above 10 the row is recorded as 'не прошла' and
                                    // skipped; otherwise the counter resets and the row's
                                    // frequencies are sent again.
                                    if ((D1 == 1) && (iCountD1 > 3))
                                    {
                                        iCountD1++;
                                        if (iCountD1 > 10)
                                        {
                                            SetStr(bStep, "не прошла");
                                            UpdateLV();
                                            boStartCheck = false;
                                            bMsecGo = false;
                                            GoNextStep();
                                        }
                                        else
                                        {
                                            iCountD1 = 0;
                                            if ((CommandFreq != null) && (CommandFreq.Length > bStep) && (CommandFreq2.Length > bStep))
                                            {   // загрузили последовательность для выдачи
                                                Fout = (Fнес + byPlusMinus * CommandFreq[bStep]);
                                                Fout2 = (Fнес + byPlusMinus * CommandFreq2[bStep]);
                                                if ((TypePost == 0) || (TypePost == 1) ||
                                                    (TypePost == 2) || (TypePost == 3))
                                                {
                                                    this.Out_U_F1_Out1(Fout, 2 * Uout, Fout2);
                                                    strLog = string.Format("Выдаем команду Выход 1 {0}Гц/{2}Гц {1}В", Fout, Uout, Fout2);
                                                }
                                                else
                                                {
                                                    this.Out_U_F1_Out1(Fout, Uout, Fout);
                                                    strLog = string.Format("Выдаем команду Выход 1 {0}Гц {1}В", Fout, Uout);
                                                }
                                                SendMsg(10001, 1, strLog);
                                            }
                                            else
                                            {
                                                SetStr(bStep, "error");
                                                UpdateLV();
                                                boStartCheck = false;
                                                bMsecGo = false;
                                                GoNextStep();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Arms the time measurement: after a 500 ms pause it sets
                                        // bMsecGo so later ticks skip this block, sends the timer
                                        // setup messages, and only then releases DoCheck's
                                        // timeout.
                                        iCountD1 = 0;
                                        proc_func_const.proc.ThreadSleep(500);
                                        bMsecGo = true;
                                        // Same message shape as GoNextStep's SendMsg(90, 42, 200),
                                        // since 0x5A is 90, here with 50.
                                        SendMsg(0x5A, 42, (uint)50);
                                        // Starting values that the switch below overwrites.
                                        proc_func_const.MSec_Param mSec_Param = new proc_func_const.MSec_Param() { bType = 0, bNumKontakt = 1, bSost = 3 };

                                        // _NumInMSec is fixed at 2, so only case 2 runs, giving
                                        // bSost 3, bNumKontakt 1 and bType 1.
                                        int _NumInMSec = 2;
                                        switch (_NumInMSec)
                                        {
                                            case 0:
                                                mSec_Param.bSost = 3;
                                                mSec_Param.bNumKontakt = 1;
                                                mSec_Param.bType = 0;
                                                break;
                                            case 1:
                                                mSec_Param.bSost = 3;
                                                mSec_Param.bNumKontakt = 2;
                                                mSec_Param.bType = 0;
                                                break;
                                            case 2:
                                                mSec_Param.bSost = 3;
                                                mSec_Param.bNumKontakt = 1;
                                                mSec_Param.bType = 1;
                                                break;
                                            case 3:
                                                mSec_Param.bSost = 3;
                                                mSec_Param.bNumKontakt = 2;
                                                mSec_Param.bType = 1;
                                                break;
                                            case 4:
                                                mSec_Param.bType = 3;
                                                break;
                                            case 5:
                                                mSec_Param.bType = 4;
                                                break;
                                        }
                                        // Input settings go with command 113 and output settings
                                        // with 114, followed by 0x385; GoNextStep and stopping
                                        // send 0x386.
                                        SendMsg(0x3C, 113, mSec_Param);
                                        
                                        // _NumOutMSec is 0, so the output settings stay at bType
                                        // 0, bNumKontakt 1 and bSost 3.
                                        int _NumOutMSec = 0;
                                        proc_func_const.MSec_Param mSec_ParamOut = new proc_func_const.MSec_Param() { bType = 0, bNumKontakt = 1, bSost = 3 };
                                        switch (_NumOutMSec)
                                        {
                                            case 0:
                                                mSec_ParamOut.bSost = 3;
                                                mSec_ParamOut.bNumKontakt = 1;
                                                mSec_ParamOut.bType = 0;
                                                break;
                                            case 1:
                                                mSec_ParamOut.bSost = 3;
                                                mSec_ParamOut.bNumKontakt = 2;
                                                mSec_ParamOut.bType = 0;
                                                break;
                                        }
                                        SendMsg(0x3C, 114, mSec_ParamOut);
                                        SendMsg(0x3C, 0x385);

                                        // From here DoCheck's 10 s timeout counts for this row.
                                        boStartCheck = true;
                                        // K1 is switched off after the timers are armed;
                                        // GoNextStep switches it on again for the next row.
                                        this.Digital_OUT_K1(false);
                                    }
                                }
                            }));
                        }
                    }
                    break;
                case 0xA0: //GroupSost
                    // Commands are taken relative to 113, so case 0 is 113, case 1 is 114 and case
                    // 2 is 115.
                    switch (command - 113)
                    {
                        case 0://comms/MSec/2308/-
                            break;
                        case 1://выдана задержка - все ок
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Requests the measured value with command 115 and sets boGetTime
                                // so the matching reply is accepted.
                                SendMsg(10001, 1, "измерилось время, запрашиваем");
                                boGetTime = true;
                                SendMsg(0x3C, 115);
                            }));
                            break;
                        case 2:
                            // The reply counts only if it is a UInt64 and was requested; boGetTime
                            // is cleared at once so a repeated reply is ignored.
                            if ((tc1 == TypeCode.UInt64) && (oParam1 != null) && (boGetTime))
                            {
                                boGetTime = false;
                                ulong uiTime = (ulong)oParam1;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // GetTimeMS converts the raw count; the result is stored as
                                    // the row's text at index 2 + bStep*2, and the run then
                                    // advances.
                                    double _dTimeMS = proc_func_const.proc.GetTimeMS(uiTime);
                                    SendMsg(10001, 1, "вход " + (bStep + 1).ToString() + ", время " + _dTimeMS.ToString());
                                    SetStr(bStep, _dTimeMS.ToString());
                                    UpdateLV();
                                    boStartCheck = false;
                                    bMsecGo = false;
                                    GoNextStep();
                                }));
                            }
                            break;
                        default:
                            break;
                    }

                    break;
                case 0x79://ADC
                    switch (command)
                    {
                        case 0x23://RMS
                            // Readings are taken only during a run and for any bStep except 0,
                            // including -1.
                            if ((this.IsVisible) && (boStart_Stop) && (bStep != 0))
                            {
                                double _dU__ = double.MinValue;
                                if (oParam1 != null)
                                {
                                    if (tc1 == TypeCode.UInt64)
                                    {
                                        // Within this case message is 0x79, so the ADC1 divisor is
                                        // used; the payload is divided and square-rooted, e.g. 400
                                        // with a divisor of 4 gives sqrt(100) = 10.
                                        ulong _dU_ = (ulong)oParam1;
                                        _dU__ = Math.Sqrt(_dU_ / ((message == 0x79) ? (proc_func_const.Constants.DIV_RMS_ADC1) : (proc_func_const.Constants.DIV_RMS_ADC2)));
                                    }
                                    // A Double payload is used as the value itself.
                                    if (tc1 == TypeCode.Double)
                                        _dU__ = (double)oParam1;
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.Uizm = _dU__;
                                    }));
                                }
                            }
                            break;
                        case 0x48:// ВВ/НС
                            if ((this.IsVisible) && (boStart_Stop) && (bStep != 0) && (oParam1 != null))
                            {
                                // A byte array reports TypeCode.Object, which is why that code
                                // selects the frame path.
                                if (tc1 == TypeCode.Object)
                                {
                                    byte[] frame = (byte[])oParam1;
                                    // The frame must reach frame[6]. Bytes 3-4 form the low word and
                                    // bytes 5-6 the high word, each stored low byte first.
                                    if (frame.Length > 6)
                                    {
                                        // MakeUInt16 gets the higher-address byte first, and
                                        // MakeUInt32 joins the high and low words; e.g. bytes 3..6
                                        // of 0x10, 0x27, 0x00, 0x00 give l 0x2710 and h 0, so Fout
                                        // becomes 10000.
                                        ushort l = proc_func_const.proc.MakeUInt16(frame[3 + 1], frame[3 + 0]);
                                        ushort h = proc_func_const.proc.MakeUInt16(frame[3 + 3], frame[3 + 2]);
                                        uint ui32 = proc_func_const.proc.MakeUInt32(h, l);
                                        this.Dispatcher.Invoke(new Action(() => { this.Fout = (double)ui32; }));
                                    }
                                }
                                else
                                {
                                    if (tc1 == TypeCode.Double)
                                    {
                                        double data = (double)oParam1;
                                        this.Dispatcher.Invoke(new Action(() => { this.Fout = data; }));
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 0xBE://Data
                    switch (command)
                    {
                        case 0x2C:// цифровые входы
                            if (oParam1 != null)
                            {
                                System.TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                                // b stays 0 for a non-byte payload, so D1 and D2 both read as
                                // cleared.
                                byte b = 0;
                                if (tc == TypeCode.Byte)
                                    b = (byte)oParam1;
                                // D1 is bit 1 and D2 is bit 2 of the input byte, as returned by
                                // GetBit.
                                D1 = (byte)proc_func_const.proc.GetBit(b, 1);
                                D2 = (byte)proc_func_const.proc.GetBit(b, 2);
                                if (boStart_Stop)
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // The flag is tested again inside the callback because the
                                        // run may have stopped before the dispatcher ran it;
                                        // stopping clears the checkboxes itself.
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = (D1 == eD1 ? true : false);
                                            inD2.IsChecked = (D2 == avary_D2 ? true : false);
                                        }
                                    }));
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        public override void RequestStopAllThread()
        {
            // Signals DoCheck to exit, waits up to 100 ms for it, then aborts the thread;
            // ThreadCheck is null afterwards, so a later call does nothing to any thread.
            this.boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            this.ThreadCheck = null;
        }
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            // The setter refreshes btnStartStop; onStart writes the backing field directly and
            // sets IsChecked itself.
            set { _Start_Stop = value; proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop); }
        }
        /// <summary>
        /// Watchdog loop on the worker thread. While boStartCheck is true it polls every 40 ms, and
        /// after Timeout seconds without a result it marks the current row 'ошибка' on the UI
        /// thread and advances. While boStartCheck is false it keeps moving startTime_ forward, so
        /// only armed time counts.
        /// </summary>
        public void DoCheck()
        {
            double Timeout = 10;

            startTime_ = DateTime.Now;
            while (!this.boStopCheck)
            {
                if (boStartCheck)
                {
                    // Milliseconds over 1000 give seconds; e.g. 10500 ms gives 10.5, which is past
                    // the 10 s Timeout.
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > Timeout)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }
                    if (!boReadySend_Gen)
                    {
                        proc_func_const.proc.ThreadSleep(40);
                    }
                    else
                    {
                        // Invoke blocks until the UI work finishes; GoNextStep clears
                        // boStartCheck, so the next pass takes the idle branch.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            boReadySend_Gen = false;
                            SetStr(bStep, "ошибка");
                            UpdateLV();
                            boStartCheck = false;
                            bMsecGo = false;
                            GoNextStep();
                        ui32_MultSendGet += 1;
                            boReadyRead_Ampl = true;
                            // Restarting startTime_ gives the next row a fresh window.
                            startTime_ = DateTime.Now;
                            SendMsg(10001, 1, "время ожидания прошло переход на след.шаг проверка " + (bStep + 1).ToString());
                        }));
                    }
                }
                else
                {
                    proc_func_const.proc.ThreadSleep(20);
                    startTime_ = DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Stops the timers with 0x386 and moves to the next ticked row. If there is one, it
        /// returns the output to Fкч with K1 on and resets the row counters; if not, it calls
        /// onStart to toggle the run off.
        /// </summary>
        private void GoNextStep()
        {
            SendMsg(0x3C, 0x386);
            boStartCheck = false;// ожидание входа
            SendMsg(90, 42, (uint)200);
            bMsecGo = false;
            bStep = SetNextStep(bStep);
            // SetNextStep returns -1 when no later row is ticked, which ends the run; indices
            // above 32 end it as well.
            if ((bStep < 0) || (bStep > 32))
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
            }
            else
            {
                Fout = Fкч;
                iCountD1 = iStep2 = 0;
                this.Out_U_F1_Out1(Fкч, Uout, Fкч);
                Digital_OUT_K1(true);
                SendMsg(10001, 1, string.Format("Выдаем Fкч Выход 1 {0}Гц {1}В", Fкч, Uout));
                // In every shown call this pause runs on the UI thread, inside a Dispatcher
                // callback.
                proc_func_const.proc.ThreadSleep(500);
            }
        }
        /// <summary>
        /// Returns the first row after index b whose cbC is ticked, or -1 if none is; e.g. b = 2
        /// with rows 3 and 5 ticked gives 3, and b = -1 gives the first ticked row. It also sets
        /// bStep, selects and scrolls to the row, and resets the per-row counters.
        /// </summary>
        private int SetNextStep(int b)
        {
            int next_step = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListParamProverka_Check_26 Tp = lstw.Items[i] as ListParamProverka_Check_26;
                    // The next_step < 0 test keeps the first match even though the loop runs to
                    // the end.
                    if ((next_step < 0) && (i > b) && (Tp != null) && (Tp.cbC))
                        next_step = i;
                }
                bStep = next_step;
                lstw.SelectedIndex = next_step;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            iCountD1 = iStep2 = 0;                
            return next_step;
        }
        /// <summary>
        /// Click handler that toggles the run; code also calls it with null arguments to stop a
        /// run.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !(boStart_Stop);
            // OK, Cancel, tbUout, the list and ReverseCheck are locked while running, so the row
            // selection and Uout cannot change mid-run.
            this.btnCancel.IsEnabled = this.btnOk.IsEnabled = (!boStart_Stop);
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            tbUout.IsReadOnly = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            ReverseCheck.IsEnabled = !boStart_Stop;
            bMsecGo = false;

            if (boStart_Stop)
            {
                SetParamRetom(null);
                lstw.SelectedIndex = -1;
                bStep = -1;

                this.boStopCheck = false;
                // Starts the watchdog, then loops for up to 5 s until the thread reports IsAlive.
                this.ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                int WaitingTime_cyc = 5;
                DateTime LastTime5 = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - LastTime5).TotalMilliseconds / 1000 > WaitingTime_cyc)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется",
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCheck.IsAlive)
                {
                    // Previous results of ticked rows are reset to 'не изм.' before the new run.
                    ClearLV();
                    boStartCheck = false;
                    Fout = Fкч;
                    this.Digital_IN_AutoSendDataToComputer(true);
                    // Output starts at Fкч, and K1 is switched on after a 500 ms pause.
                    this.StartOut1(Fout, Uout, 1, Fout, 1);
                    proc_func_const.proc.ThreadSleep(500);
                    this.Digital_OUT_K1(true);
                    SendMsg(10001, 1, string.Format("Start Выход 1 КЧ {0}Гц {1}В", Fout, Uout));
                    bool bSt_Check = boStartCheck;
                    boStartCheck = false;
                    if (proc_func_const.MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Information,MessageBoxResult.OK) == MessageBoxResult.Cancel)
                    {
						// Cancel stops the worker first, then toggles the run off through a nested
						// onStart call.
						RequestStopAllThread();
                        onStart(null, null);
                        lstw.SelectedIndex = -1;
                        bStep = -1;
                        boStopCheck = true;
                        return;
                    }
                    boStartCheck = bSt_Check;
                    // The first ticked row becomes current; because iStep2 is 0, the next timer
                    // tick prompts for D1.
                    bStep = SetNextStep(-1);
                    iCountD1 = iStep2 = 0;
                    Fout = Fкч;
                    this.Out_U_F1_Out1(Fкч, Uout, Fкч);
                    Digital_OUT_K1(true);
                    SendMsg(10001, 1, string.Format("Выдаем Fкч Выход 1 {0}Гц {1}В", Fкч, Uout));
                    proc_func_const.proc.ThreadSleep(500);
                    SetEnableDisableButton();
                    // Measurement stays unarmed until the timer branch of ReceiveMsg arms it.
                    boStartCheck = false;
                }
                else
                {
                    this.boStartCheck = false;
                    this.boStopCheck = true;
                    // When the worker never came alive, the log message and the toggle back are
                    // queued with BeginInvoke, so they run after this handler returns.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "проверка не запустилась"); }));
					RequestStopAllThread();
					System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);
                        bStep = -1;
                        lstw.SelectedIndex = -1;
                    }));
                }
            }
            else
            {
                // Stopping: K1 off, timers stopped with 0x386, step state reset, worker stopped,
                // outputs and digital reporting off, and measured values returned to the
                // double.MinValue sentinel.
                Digital_OUT_K1(false);
                SendMsg(0x3c, 0x386);// таймеры

                bMsecGo = false;
                lstw.SelectedIndex = -1;
                bStep = -1;
                iCountD1 = iStep2 = 0;

                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;

				RequestStopAllThread();

				this.Digital_IN_AutoSendDataToComputer(false);
                this.StopOut1();
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Fout2 = Fout = Uizm = double.MinValue;

                this.UpdateListView();
                Digital_OUT_K1(false);
            }
        }
        public override void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            // After the base stores the data, rebuilds the list rows from the command arrays and
            // loads each row's Col_3 from the stored results.
            base.SetParam(Data_);
            if (this.lstw == null)
                return;
            
            // Start is allowed only when Fкч holds a real value rather than the double.MinValue
            // sentinel.
            btnStartStop.IsEnabled = (Fкч >= double.MinValue / 2);
            UPKC_PRM_Param_Check_26_R lppch = (UPKC_PRM_Param_Check_26_R)lstw.DataContext;
            if (lppch != null)
            {
                lppch.AddElements(CommandFreq, CommandFreq2, TypePost, CountCommands);
                foreach (ListParamProverka_Check_26 lstData in lppch.Where(pp => (pp != null)))
                {
                    // bNum is 1-based, so row bNum 1 reads index 2 and bNum 3 reads index 6,
                    // matching SetStr's 2 + (bNum-1)*2.
                    lstData.Col_3 = base.GetParam((uint)(2 + (lstData.bNum - 1) * 2));
                }
            }
        }
        /// <summary>
        /// Copies stored results back into each row's Col_3 and refreshes the text boxes, so text
        /// written by SetStr becomes visible.
        /// </summary>
        public void UpdateLV()
        {
            if (this.lstw != null)
            {
                UPKC_PRM_Param_Check_26_R lppch = (UPKC_PRM_Param_Check_26_R)lstw.DataContext;
                if (lppch != null)
                {
                    foreach (ListParamProverka_Check_26 lstData in lppch.Where(pp => (pp != null)))
                    {
                        lstData.Col_3 = base.GetParam((uint)(2 + (lstData.bNum - 1) * 2));
                    }
                }
                this.UpdateListView();
            }
        }
        public void ClearLV()
        {
            if (lstw == null)
                return;
            UPKC_PRM_Param_Check_26_R lppch = (UPKC_PRM_Param_Check_26_R)lstw.DataContext;
            if (lppch == null)
                return;
            // Only ticked rows are reset, using the list position i as SetStr's row index.
            for (int i = 0; i < lppch.Count; i++)
            {
                ListParamProverka_Check_26 ppch = lppch[i];
                if ((ppch != null) && (ppch.cbC))
                    SetStr(i, "не изм.");
            }
            UpdateLV();
        }
        /// <summary>
        /// Without twoindex, the row's text goes to 2 + index*2 (row 0 to 2, row 4 to 10). With
        /// twoindex 0 or 1 a three-slot layout is used, 1 + index*3 or 2 + index*3, and any other
        /// twoindex writes nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if(twoindex == -1)
                base.SetParam((uint)(2 + index * 2), str);
            else
                switch(twoindex)
            {
                case 0:
                        base.SetParam((uint)(1 + index * 3), str);
                    break;
                case 1:
                        base.SetParam((uint)(2 + index * 3), str);
                    break;
            }
        }
        /// <summary>
        /// Writes each row's Col_2 to the odd slot 1 + (bNum-1)*2 and Col_3 to the even slot before
        /// returning the base data, so edits made in the list are kept.
        /// </summary>
        public override UPKC_PRM_Param_and_Result GetParam()
        {
            if (lstw != null)
            {
                UPKC_PRM_Param_Check_26_R lppch = (UPKC_PRM_Param_Check_26_R)lstw.DataContext;
                if (lppch != null)
                {
                    foreach (ListParamProverka_Check_26 lstData in lppch.Where(pp => (pp != null)))
                    {
                        base.SetParam((uint)(1 + (lstData.bNum - 1) * 2), lstData.Col_2);
                        base.SetParam((uint)(2 + (lstData.bNum - 1) * 2), lstData.Col_3);
                    }
                }
            }
            return base.GetParam();
        }
        #region
        /// <summary>
        /// Depth-first walk of the visual tree with an explicit stack; bSkip makes it return the
        /// (bSkip+1)-th match in visit order. Children are pushed in order and popped last first,
        /// so later children are visited first.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);
            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                        return current;
                    else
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
        /// <summary>
        /// The same walk as FindByName, returning the first match in visit order.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);
            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                    return current;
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
        /// <summary>
        /// Every TextBox named name is painted. Matches before position _bStep_ become Transparent;
        /// the match at that position and every later one become LightGreen, and the last of those
        /// is returned.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement fO_ = null;
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);
            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    TextBox Tb = current as TextBox;
                    if (Tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            fO_ = current;
                            Tb.Background = System.Windows.Media.Brushes.LightGreen;
                        }
                        else
                        {
                            Tb.Background = System.Windows.Media.Brushes.Transparent;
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
            return fO_;
        }
        private void BindConv()
        {
        }
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
                return;
            // Without an existing Text binding there is nothing to copy, so the box is left as is.
            System.Windows.Data.Binding binding = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (binding == null)
                return;
            // A binding in use cannot be changed, so a copy that differs only in
            // ConverterParameter replaces it. Only the listed properties are carried over.
            System.Windows.Data.Binding cloneBinding = new System.Windows.Data.Binding()
            {
                Path = binding.Path,
                Converter = binding.Converter,
                ConverterParameter = convParam,
                ElementName = binding.ElementName,
                Mode = binding.Mode,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                FallbackValue = binding.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, cloneBinding);
        }
        /// <summary>
        /// For each generated row container, refreshes the 'tb' text boxes at match positions 2, 1
        /// and 0. Rows without a generated container are skipped, because ContainerFromIndex
        /// returns null for them.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem itm = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (itm != null)
                    {
                        TextBox tbB;
                        tbB = FindByName("tb", itm, 2) as TextBox;
                        if (tbB != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tbB);
                        tbB = FindByName("tb", itm, 1) as TextBox;
                        if (tbB != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tbB);
                        tbB = FindByName("tb", itm, 0) as TextBox;
                        if (tbB != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(tbB);
                    }
                }
            }
        }
        /// <summary>
        /// OK and Cancel are enabled only when no row is active and no run is on.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool EnableOk = true;
            bool EnableCancel = true;

            if ((bStep >= 0) || (boStart_Stop))
            {
                EnableOk = false;
                EnableCancel = false;
            }

            btnOk.IsEnabled = EnableOk;
            btnCancel.IsEnabled = EnableCancel;
        }
        #endregion

        public override void onBack(object sender, RoutedEventArgs e)
        {
            // bStep never drops below 0 here, and a value of -1 is left unchanged.
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }
        public override void onNext(object sender, RoutedEventArgs e)
        {
            // bStep rises to at most 3; from -1 it goes to 0.
            if (bStep < 3)
                bStep++;
            SetEnableDisableButton();
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Power is Uizm squared over 75, and its decibel form is 10·log10(1000·P) after
            // CheckZero; e.g. Uizm 7.5 gives 0.75 and 10·log10(750) ≈ 28.75.
            double _dPc_s = double.MinValue, _dPc_ds = double.MinValue;
            _dPc_s = (Uizm * Uizm) / 75;
            _dPc_ds = 10 * Math.Log10(1000 * proc_func_const.proc.CheckZero(_dPc_s));

            // bStep 1 to 3 picks the parameter group to fill; bStep 0 saves nothing, and other
            // values only refresh the list.
            switch (bStep)
            {
                case 0:
                    return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = _dPc_s.ToString();
                    Param6 = _dPc_ds.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = _dPc_s.ToString();
                    Param12 = _dPc_ds.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString();
                    Param16 = Uizm.ToString();
                    Param17 = _dPc_s.ToString();
                    Param18 = _dPc_ds.ToString();
                    break;
            }
            UpdateLV();
        }
        /// <summary>
        /// Index of the current row, or -1 when none; shared by the step logic, SetStr and the
        /// navigation handlers.
        /// </summary>
        public int bStep { get; set; }
        /// <summary>
        /// 0 until the current row's command has been sent, then 1.
        /// </summary>
        public int iStep2 { get; set; }

        /// <summary>
        /// Counter for the D1 retry branch in ReceiveMsg; reset with iStep2 whenever a row starts.
        /// </summary>
        public int iCountD1 { get; set; }
        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Checks exactly one of rb0..rb3 for bStep 0..3; any other value checks rb0.
        /// </summary>
        private void rb_Set()
        {
            bool rb0__ = false, rb1__ = false, rb2__ = false, rb3__ = false;
            switch (bStep)
            {
                case 0:
                    rb0__ = true;
                    break;
                case 1:
                    rb1__ = true;
                    break;
                case 2:
                    rb2__ = true;
                    break;
                case 3:
                    rb3__ = true;
                    break;
                default:
                    rb0__ = true;
                    break;
            }
            rb0.IsChecked = rb0__;
            rb1.IsChecked = rb1__;
            rb2.IsChecked = rb2__;
            rb3.IsChecked = rb3__;
            SetEnableDisableButton();
        }
        private void win_Check_26_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs BindConv once the element has loaded.
            BindConv();
        }

        /// <summary>
        /// Inverts every row's cbC, then refreshes the 'cb' checkbox at match position 0 in each
        /// generated container; rows without a container still have their data flipped.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem itm = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_26 ppch = lstw.Items[i] as ListParamProverka_Check_26;
                    if (ppch != null)
                    {
                    ppch.cbC = !ppch.cbC;
                    }
                    if (itm != null)
                    {
                        CheckBox cb;
                        cb = FindByName("cb", itm, 0) as CheckBox;
                        if (cb != null)
                            proc_func_const.proc.UpdateDataFrameworkElement(cb);
                    }
                }
                proc_func_const.proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
