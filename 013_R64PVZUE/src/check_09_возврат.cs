/*
 * Runs one timed check as a dialog: it starts generator output 2 at 5, raises Uout by 0.2 each
 * time the device confirms the last output, and once Uout reaches 10 it arms contact timing and
 * releases K1. ReceiveMsg drives this ramp from device messages on the caller's thread and
 * marshals UI work onto the dispatcher. The background DoCheck loop stops the check if no progress
 * is seen for 20 seconds. Once a measured time arrives, it is converted using the K1 rise or fall
 * time, stored in Param2, and onStart is called again to stop the check.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using proc_func_const;
using System.Threading;
using DrvRetHF64;

namespace R64_PVZU_E
{
    /// <summary>
    /// Interaction logic for check_09_возврат.xaml
    /// </summary>
    public partial class check_09_возврат : CheckMain
    {
        private const byte iStepMax = 5;
        private double _Uizm;
        /// <summary>
        /// The setter refreshes tbUizm every time, so the bound text follows each assignment.
        /// </summary>
        public double Uizm
        {
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
            get { return _Uizm; }
        }
        private double dFtek = 0d;

        private double _Uout;
        /// <summary>
        /// Holds the present output level; every write updates tbUout, including the intermediate
        /// values set while the check starts.
        /// </summary>
        public double Uout
        {
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
            get { return _Uout; }
        }

        /// <summary>
        /// The latest states of inputs D1 and D2, written from device messages on another thread
        /// and therefore volatile.
        /// </summary>
        private volatile byte D1 = 0;
        private volatile byte D2 = 0;

        private double Umin = Constants.MIN_U_GEN_2_DC;
        private double Umax = 15d;
        private double Ustep = 1d;

        private int iCountIzm = 2;
        /// <summary>
        /// Timeout reference for DoCheck, reset after every ramp step and every command, so the 20
        /// s limit counts from the last activity.
        /// </summary>
        DateTime startTime_ = DateTime.Now;

        private volatile bool StopAutoVGen = true;
        /// <summary>
        /// NaN means no time has been measured yet; the stop branch relies on this to decide
        /// whether to report a failure.
        /// </summary>
        private double dTimeIzm = double.NaN;

        public check_09_возврат()
        {
            _Param = new string[300];
            InitializeComponent();
            // double.MinValue marks both values as not measured; the stop branch restores this
            // marker.
            Uizm = Uout = double.MinValue;
        }

        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
        }

        public check_09_возврат(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            // Both flags start false, so the first call to onStart takes the start branch.
            Start_Stop = boStart_Stop = false;
        }

        private bool _Start_Stop = false;
        // Состояние: запущен или нет проверка
        private volatile bool boStart_Stop = false;
        // Номер запроса / режима
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;

        private Thread ThreadCheck = null;
        private volatile bool boStopCheck = true;
        private volatile bool boStartCheck = false;

        private volatile byte iStep = 0;

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Result set to true is what makes the list control take GetParam() after ShowDialog.
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE) return;
            // Type codes are worked out first so that each payload is checked before it is
            // unboxed; a null payload maps to Empty.
            TypeCode t1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode t2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode t3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            switch (message)
            {
                case MessageType.MS_06_ANSVER_ON_SEND_PARAM:
                    switch (command)
                    {
                        case Command.MS_SendToRetomFrequencyKey_Return:
                        case Command.MS_SendToRetomAmplitudeKey_Return:
                        case Command.MS_Send_09:
                            break;
                        // измеренное время
                        case Command.MS_GetParam_09:
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(message: MessageType.MS_20_DEBUG_SHOW_MESSAGE, command: MessageType.MS_20_DEBUG_SHOW_MESSAGE_SHOW, oParam1: "измерилось время, запрашиваем");
                                boGetTime = true;
                                // Ends the DoCheck loop so that the timeout cannot stop the check
                                // while the time is being fetched.
                                boStopCheck = true;
                                SendMsg(message: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP, command: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP_GET_IZM, oParam1: null);
                            }));
                            break;
                        // Измеренное время вернулось
                        case Command.MS_Return_09:
                            try
                            {
                                // Accepted only after MS_GetParam_09 has set boGetTime; clearing
                                // it first means a repeated reply is ignored.
                                if ((t1 == TypeCode.UInt64) && oParam1 != null && boGetTime)
                                {
                                    boGetTime = false;
                                    UInt64 uiTime = (UInt64)oParam1;
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Default K1 switching time, used when the driver has no
                                        // contact state or reading the time throws.
                                        double JT = 0.004d;

                                        RetomHF64_Parameters p = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                        if (p != null && p.DIGITAL.Param_Out.bSostK != null)
                                        {
                                            byte bSost = p.DIGITAL.Param_Out.bSostK.Value;
                                            try
                                            {
                                                // Bit 1 of bSostK picks the time: 0 selects the K1
                                                // fall time, and any other value selects the rise
                                                // time.
                                                double time_ = proc.GetBit(bSost, 1) == 0 ? p.DIGITAL.Param_Out.K1_Fall : p.DIGITAL.Param_Out.K1_Rise;
                                                JT = (double)time_;
                                            }
                                            catch (Exception) { }
                                            JT = proc.Check_Correct_TimeK(JT, isRezerv: false);
                                        }
                                        // The raw counter value is converted to milliseconds with
                                        // the corrected K1 time taken into account.
                                        dTimeIzm = proc.GetTimeMS(uiTime, JT);

                                        Param2 = dTimeIzm.ToString();
                                        SendMsg(message: MessageType.MS_20_DEBUG_SHOW_MESSAGE, command: MessageType.MS_20_DEBUG_SHOW_MESSAGE_SHOW, oParam1: $"Check09 изм время {dTimeIzm}");
                                        boStartCheck = false;
                                        // The check is still running, so this call takes the stop
                                        // branch; because dTimeIzm is now set, no failure message
                                        // is shown.
                                        onStart(null, null);
                                        boStopCheck = true;
                                    }));
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                            }
                            break;
                    }
                    break;
                case MessageType.MS_24_RET64_УСТАНОВЛЕНО_ОКОНЧАНИЕ_ВЫПОЛНЕНИЯ_КОМАНДЫ:
                    switch (command)
                    {
                        case Command.MS_SetFreqAndSendOneFreq_Started:
                            // At 10 or above the ramp ends and timing is armed; between 2 and 10
                            // each confirmation adds one more step, so starting from 5 it takes 25
                            // confirmations to reach 10.
                            if (Uout >= 10d)
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Commands 113 and 114 both configure contact 1 and differ
                                    // only in bType; command 901 follows, and K1 is released after
                                    // a 500 ms wait.
                                    MSec_Param secParam1 = new MSec_Param() { bType = 1, bNumKontakt = 1, bSost = 3 };
                                    SendMsg(message: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP, command: 113, oParam1: secParam1);
                                    startTime_ = DateTime.Now;
                                    MSec_Param secParam2 = new MSec_Param() { bType = 0, bNumKontakt = 1, bSost = 3 };
                                    SendMsg(message: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP, command: 114, oParam1: secParam2);
                                    startTime_ = DateTime.Now;
                                    SendMsg(message: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP, command: 901, oParam1: null);
                                    proc.ThreadSleep(500d, ConstantsCH.ZAPAS_MSEC_IDLE_WAIT_ANSVER, isHand: false);
                                    Digital_OUT_K1(false);
                                }));
                            else if (Uout > 2d)
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Adds one 0.2 step, sends the new level with message 70,
                                    // command 34, and restarts the timeout clock.
                                    Uout += 0.2;
                                    SendMsg(message: 70, command: 34, oParam1: Uout);
                                    proc.ThreadSleep(50d, ConstantsCH.ZAPAS_MSEC_IDLE_WAIT_ANSVER, isHand: false);
                                    startTime_ = DateTime.Now;
                                }));
                            break;
                    }
                    break;
                case MessageType.MS_24_RET64:
                    switch (command)
                    {
                        // Изменились показания в полях ввода
                        case MessageType.MS_24_RET64_IN:
                            break;
                        // Изменились показания в полях ввода
                        case MessageType.MS_24_RET64_IN2:
                            if (oParam1 != null)
                            {
                                // A payload that is not a byte counts as 0, so D1 and D2 both read
                                // as open.
                                byte bbyte = (t1 == TypeCode.Byte) ? (byte)oParam1 : (byte)0;
                                D1 = (byte)proc.GetBit(bbyte, 1);
                                D2 = (byte)proc.GetBit(bbyte, 2);
                                // The running state is checked both before and inside the
                                // dispatched action, so a stop in between leaves inD1 alone.
                                if (boStart_Stop)
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (boStart_Stop)
                                            inD1.IsChecked = (D1 == 1) ? true : false;
                                    }));
                            }
                            break;
                    }
                    break;
            }
        }

        public override void RequestStopAllThread()
        {
            // Setting the flag first lets DoCheck leave on its own during the 100 ms join; Abort
            // runs after the join whether or not the thread has ended.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        public bool Start_Stop
        {
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
            get { return _Start_Stop; }
        }

        public void DoCheck()
        {
            // The elapsed time is divided by 1000 before the comparison, so the limit is 20
            // seconds.
            double TIME_WAIT_MILLISEC = 20d;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                // Until the start sequence sets boStartCheck, the loop sleeps 20 ms on each pass.
                if (!boStartCheck)
                    proc.ThreadSleep(20d, ConstantsCH.ZAPAS_MSEC_IDLE_WAIT_ANSVER, isHand: false);
                else
                {
                    // On timeout, onStart runs on the UI thread with a null sender, stops the
                    // check, and shows the failure message if no time was measured.
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000d > TIME_WAIT_MILLISEC)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            boGetTime = false;
                            onStart(null, null);
                            boStopCheck = true;
                        }));
                    }
                }
            }
        }

        private bool boGetTime = false;

        /// <summary>
        /// Each call flips between running and stopped; the start branch and the stop branch below
        /// undo each other's device settings.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            SendMsg(message: MessageType.MS_09_BYTE_TO_BYTE, command: boStart_Stop ? Communications.Driver.Command.MS_INIT_START_CYCLE_COMMUNICATION : Communications.Driver.Command.MS_INIT_STOP_CYCLE_COMMUNICATION, oParam1: NumProverka);
            // Ok and Cancel stay disabled while the check runs, so the dialog cannot close halfway
            // through.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            boGetTime = false;
            if (boStart_Stop)
            {
                SetParamRetom(null);

                dTimeIzm = double.NaN;
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                ThreadCheck = new Thread(new ThreadStart(DoCheck));
                Param2 = Param3 = "не изм.";
                ThreadCheck.Start();

                //Ждем запуска
                double TIME_ = 5d; DateTime dtST = DateTime.Now;
                // Spins for up to 5 seconds until the worker reports alive; if it never does, a
                // warning is shown and the check is undone below.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan t_ = DateTime.Now - dtST;
                    if (t_.TotalMilliseconds / 1000d > TIME_)
                    {
                        System.Windows.MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    System.Console.WriteLine($"Check9 ПВЗУ-Е: Ждём запуска thread ...");
                }
                if (ThreadCheck.IsAlive)
                {
                    boStartCheck = false;

                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = ui32_MultSendGet = 0;
                    startTime_ = DateTime.Now;
                    
                    Uout = Umin;
                    // The argument expression resets Uout to 0, so output 2 starts at zero and the
                    // value from Umin is overwritten.
                    StartOut2(250d, Uout = 0d, 0);
                    Digital_OUT_K1(true);

                    // The 200 ms pause after closing K1 comes before automatic input reporting is
                    // switched on.
                    proc.ThreadSleep(200, ConstantsCH.ZAPAS_MSEC_IDLE_WAIT_ANSVER, true);
                    startTime_ = DateTime.Now;
                    Digital_IN_AutoSendDataToComputer(true);

                    SendMsg(message: 90, command: 42, oParam1: 50u);
                    Uout = 8;
                    // Only the last assignment matters for the ramp, which starts at 5; both
                    // assignments refresh tbUout.
                    Uout = 5;
                    SendMsg(message: 70, command: 34, oParam1: Uout);
                    startTime_ = DateTime.Now;
                    iStep = 1;
                    // From this point DoCheck enforces the timeout, and the device confirmations
                    // handled in ReceiveMsg drive the voltage ramp.
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(message: MessageType.MS_20_DEBUG_SHOW_MESSAGE, command: MessageType.MS_20_DEBUG_SHOW_MESSAGE_SHOW, oParam1: "проверка не запустилась")));
                    // The flag is still set to running, so this nested call takes the stop branch
                    // and resets the outputs.
                    onStart(null, null);
                }
            }
            else
            {
                // The stop steps run in this order: release K1, send the change-default-check
                // command, stop the worker, stop automatic input reporting, then stop input 2 and
                // output 2.
                Digital_OUT_K1(false);
                SendMsg(message: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP, command: MessageType.MS_60_SEND_NEW_COMMAND_TO_SP_CHANGE_DEFAULT_PROVERKA, oParam1: null);
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                StopOut2(1, 2d);
                inD1.IsChecked = false;
                // A null sender means the stop came from code (a timeout or a failed start), not
                // from the button, so a manual stop never shows this message.
                if (double.IsNaN(dTimeIzm) && sender == null)
                {
                    string ss = "Проверка прошла не удачно >>> ", ss1 = "Контакт D1 не изменил своего состояния";
                    MessageBox.Show($"{ss}{ss1}", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }

    }
}
