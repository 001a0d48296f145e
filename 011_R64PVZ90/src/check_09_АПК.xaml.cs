/*
 * Runs check 9 as a WPF dialog. A start/stop toggle sets up the controller's two contact outputs
 * and a timer, then waits for the controller to report a measured time. onStart flips between two
 * branches. The start branch launches the DoCheck worker thread and sends configuration messages;
 * the stop branch halts the worker and shows a failure message if no time was measured. ReceiveMsg
 * records the timer start, requests the timer counter, converts the returned count to milliseconds
 * and stops the check; it also mirrors input bits 1 and 2 into the D1/D2 check boxes. The volatile
 * flags boStartCheck, boStopCheck and boStart_Stop are shared between the UI thread, the worker
 * and ReceiveMsg, which moves UI work onto the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading;
using DrvRetHF64;
using proc_func_const;
namespace R64_PVZ_90
{
    /// <summary>
    /// проверка №9 проверка АПК
    /// </summary>
    public partial class check_09_АПК : CheckMain
    {
        /// <summary>
        /// Measured voltage. The setter refreshes tbUizm through proc.UpdateDataFrameworkElement,
        /// so the display updates only when the property is assigned, not the _Uizm field.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); }
        } double _Uizm;
        double dFtek;
        /// <summary>
        /// Output voltage; like Uizm, the setter refreshes tbUout. onStart sets it to Umin and then
        /// to 8.0 while starting, and back to double.MinValue on stop.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); }
        } double _Uout;
        double Umin = Constants.MIN_U_GEN_2_DC;
        double Umax = 15.0;
        double Ustep = 1;
        int iCountIzm = 2;
        /// <summary>
        /// startTime_ is the base of DoCheck's 20-second timeout and is reset at each configuration
        /// step in onStart; startTime is set when the controller reports timer event Timer0_0.
        /// </summary>
        DateTime startTime_ = DateTime.Now, startTime = DateTime.Now;
        const byte iStepMax = 5;
        public check_09_АПК()
        {
            _Param = new string[300];
            InitializeComponent();
            // Both voltages start at double.MinValue, the same value that the stop branch of
            // onStart restores.
            Uizm = Uout = double.MinValue;
        }
        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
        }
        public check_09_АПК(GroupMediator Mediator)
            : this()
        {
            // Chains to the parameterless constructor, registers with the mediator and starts
            // stopped; assigning Start_Stop also refreshes btnStartStop.
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // OK closes the dialog with a positive result; onStart disables btnOk while the check
            // runs, so it can only be used when stopped.
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// D1 and D2 hold bits 1 and 2 of the last CONTROLLER_PRINT_MSG byte. They are volatile
        /// because ReceiveMsg writes them and a dispatcher lambda reads them.
        /// </summary>
        volatile byte D1 = 0, D2 = 0;
        public override void ReceiveMsg(
              long message  // what - основная команда
            , long command  // id_what - номер команды
            , Object oParam1 // параметр 1
            , Object oParam2 // параметр 2
            , Object oParam3 = null // параметр 3
            , Object oParam4 = null // параметр 4
            , Object oParam5 = null // параметр 5
            , Object oParam6 = null // параметр 6
            )
        {
            // The base class handles every message first; the base flag boE then gates all
            // processing below.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE)
                return;

            TypeCode tcParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tcParam2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode tcParam3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                case SPConstants.SP_QUERY_FROM_DRIVER:
                    switch (command)
                    {
                        case SPConstants.QUERY_DRIVER_FROM_CONTROLLER:
                            break;
                    }
                    break;
                // Message 160 carries the timer events Timer0_0, Timer0_1 and Timer0_2, which
                // arrive in that order during one measurement.
                case 160:
                    switch (command)
                    {
                        case 902:
                            break;
                        case SPConstants.QUERY_TMR_Timer0_0:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // Timer0_0 marks the start of the timed interval; startTime is
                                // written on the UI thread.
                                startTime = DateTime.Now;
                            }));
                            break;
                        case SPConstants.QUERY_TMR_Timer0_1:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // Timer0_1 means timing has finished. boGetTime arms the Timer0_2
                                // handler, boStopCheck ends the DoCheck loop, and the counter
                                // value is requested from the controller.
                                SendMsg((long)SPConstants.SP_QUERY_TO_COMPUTER, 1, "измерилось время, запрашиваем");
                                boGetTime = true;
                                boStopCheck = true;
                                SendMsg((long)SPConstants.SP_Event, SPConstants.CONTROLLER_DRIVER_REQUEST_TMR_COUNTER);
                            }));
                            break;
                        case SPConstants.QUERY_TMR_Timer0_2:
                            // Only a UInt64 counter is accepted, and only while boGetTime is set.
                            // Clearing the flag first means a repeated Timer0_2 reply is ignored.
                            if (tcParam1 == TypeCode.UInt64 && oParam1 != null && boGetTime)
                            {
                                boGetTime = false;
                                UInt64 uiTime = (UInt64)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    boStopCheck = true;
                                    // The raw count is turned into milliseconds by proc.GetTimeMS
                                    // with the factor 0.004; the result is shown through Param2
                                    // and logged.
                                    dTimeIzm = proc.GetTimeMS(uiTime, 0.004);
                                    Param2 = dTimeIzm.ToString();

                                    SendMsg((long)SPConstants.SP_QUERY_TO_COMPUTER, 1, String.Format("Check09 изм время {0}", dTimeIzm));
                                    boStartCheck = false;
                                    // boStart_Stop is still true here, so onStart runs its stop
                                    // branch. dTimeIzm is no longer NaN, so no failure message is
                                    // shown.
                                    onStart(null, null);
                                    boStopCheck = true;
                                }));
                            }
                            break;
                    }
                    break;
                // Message 190 with CONTROLLER_PRINT_MSG carries a byte whose bits 1 and 2 become
                // D1 and D2; a non-byte parameter leaves bb at 0.
                case 190:
                    if (command == (long)SPConstants.CONTROLLER_PRINT_MSG)
                    {
                        if (oParam1 != null)
                        {
                            TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                            byte bb = 0;
                            if (tc == TypeCode.Byte)
                                bb = (byte)oParam1;
                            D1 = (byte)proc.GetBit(bb, 1); D2 = (byte)proc.GetBit(bb, 2);
                            if (boStart_Stop)
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // boStart_Stop is checked again inside the lambda because the
                                    // check may stop before the dispatcher runs it. This keeps
                                    // boxes cleared by the stop branch from being set again.
                                    if(boStart_Stop)
                                    {
                                        inD1_.IsChecked = D1 == 1;
                                        inD2_.IsChecked = D2 == 1;
                                    }
                                }));
                        }
                    }
                    break;
            }

            if (oParam1 != null)
            {
                TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                switch (tc)
                {
                    case TypeCode.Int64:
                        long l = (long)oParam1;
                        break;
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Double:
                        double d = (double)oParam1;
                        break;
                }
            }
        }
        public override void RequestStopAllThread()
        {
            // Setting boStopCheck lets DoCheck leave its loop. The thread gets up to 100 ms to
            // finish before Abort, and the reference is cleared so the next start creates a fresh
            // thread.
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
            get { return _Start_Stop; }
            set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); }
        } bool _Start_Stop;
        volatile bool boStart_Stop;
        volatile uint ui32_GenSend, ui32_MultGet, ui32_MultSendGet;
        volatile bool boReadyRead_Ampl, boReadySend_Gen, StopAutoVGen = true;
        Thread ThreadCheck; volatile bool boStopCheck, boStartCheck;
        volatile byte iStep;
        double dTimeIzm = double.NaN;
        bool boGetTime;
        /// <summary>
        /// Worker body run on ThreadCheck until boStopCheck is set; its only job is the timeout.
        /// </summary>
        public void DoCheck()
        {
            double dpause = 20.0;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                // Idles while onStart is still sending configuration, so the timeout cannot fire
                // during setup.
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20.0, 50, false);
                    continue;
                }
                // Elapsed seconds since startTime_ are compared with dpause. Example: startTime_
                // is set at the last step of onStart; with no timer result, this branch stops the
                // check about 20 s later. onStart then takes the stop branch with dTimeIzm NaN and
                // a null sender, so the failure message appears.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > dpause)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        boGetTime = false;
                        onStart(null, null);
                        boStopCheck = true;
                    }));
                }
                TimeSpan ts = DateTime.Now - startTime;
            }
        }
        private void onStart(object sender, RoutedEventArgs e)
        {
            // Each call flips the running state, so onStart serves as both start and stop;
            // internal calls pass a null sender.
            boStart_Stop = !boStart_Stop;
            SendMsg(10009L, boStart_Stop ? SPConstants.CONTROLLER_Event_START : SPConstants.CONTROLLER_Event_STOP, NumProverka);
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // Writes the backing field directly, bypassing the Start_Stop setter, and sets the
            // toggle button itself.
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            boGetTime = false;
            //Функция начала подготовки данных к проверке и осуществления проверки
            if (boStart_Stop)
            {
                SetParamRetom(null);

                // NaN means no time has been measured; the stop branch tests it to decide whether
                // to report failure.
                dTimeIzm = double.NaN;
                StopAutoVGen = true;
                iStep = 0;
                // boStopCheck must be cleared before the thread starts, or DoCheck would exit at
                // once.
                boStopCheck = false;
                ThreadCheck = new Thread(this.DoCheck);
                Param2 = Param3 = "не изм.";
                ThreadCheck.Start();

                // if thread DoCheck() be alive
                double dt = 5;//время ожидания
                DateTime dtEnd = DateTime.Now;
                // Polls IsAlive for up to dt = 5 seconds. On timeout it shows a warning and falls
                // through to the failed-start path below.
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - dtEnd).TotalMilliseconds / 1000.0 > dt)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\n" +
                            "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("Check9 ПВЗ-90М: Ждём запуска thread ...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // boStartCheck stays false through configuration, so DoCheck keeps waiting;
                    // the transfer counters and ready flags are zeroed.
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    startTime_ = DateTime.Now;
                    Uout = Umin;

                    startTime_ = DateTime.Now;
                    // Turns on digital-input auto-send, which the stop branch turns off again, and
                    // sets the timer clock period to 50.
                    Digital_IN_AutoSendDataToComputer(true);
                    SendMsg(90L, SPConstants.CONTROLLER_TMR_Timer0_setClockPeriod, 50u);
                    MSec_Param msec = new MSec_Param()
                    {
                        bType = Constants.msec_atten
                        ,
                        bNumKontakt = 1//1..3
                        ,
                        bSost = 3
                    };
                    // iVarParam is fixed at 0, so only case 0 runs. The settings sent with the f34
                    // configuration event end up as bSost 3, contact 1 and type msec_atten.
                    int iVarParam = 0;
                    switch (iVarParam)
                    {
                        case 0:// тычки двух контактов друг относительно друга               
                            {
                                msec.bSost = (byte)(inD1.IsChecked == true ? 0 : 1);//Замыкать контакты - 0, размыкать - 1
                                msec.bSost = 3;
                                msec.bNumKontakt = 1;//1..3
                                msec.bType = Constants.msec_atten;
                            }
                            break;
                        case 1:// тычки двух контактов относительно друг друга
                            {
                                msec.bSost = 3;
                                msec.bNumKontakt = 2;//1..3
                                msec.bType = Constants.msec_atten;
                            }
                            break;
                        case 2:// Реальный сигнал
                            {
                                msec.bSost = 3;
                                msec.bNumKontakt = 1;//1..3
                                msec.bType = Constants.msec_real;
                            }
                            break;
                        case 3:// Реальный сигнал
                            {
                                msec.bSost = 3;
                                msec.bNumKontakt = 2;//1..3
                                msec.bType = Constants.msec_real;
                            }
                            break;
                        case 4:// Одновременный сигнал
                            {
                                msec.bType = Constants.msec_oldelay;
                            }
                            break;
                        case 5:// Одновременный сигнал
                            {
                                msec.bType = Constants.msec_med;
                            }
                            break;
                    }
                    SendMsg((long)SPConstants.SP_Event, SPConstants.CONTROLLER_Event_f34_setConfigMSec, msec);//тычки двух контактов друг относительно друга

                    startTime_ = DateTime.Now;
                    MSec_Param msec2 = new MSec_Param()
                    {
                        bType = Constants.msec_atten
                        ,
                        bNumKontakt = 2//1..3
                        ,
                        bSost = 3
                    };
                    // iVarParam2 is fixed at 1, so case 1 runs. The settings sent with the f35
                    // event are bSost 3, contact 2 and type msec_atten.
                    int iVarParam2 = 1;
                    switch (iVarParam2)
                    {
                        case 0:
                            {
                                msec2.bSost = 3;
                                msec2.bNumKontakt = 1;//1..3
                                msec2.bType = Constants.msec_atten;
                            }
                            break;
                        case 1:
                            {
                                msec2.bSost = (byte)(inD2.IsChecked == true ? 0 : 1);//Замыкать контакты - 0, размыкать - 1
                                msec2.bSost = 3;
                                msec2.bNumKontakt = 2;//1..3
                                msec2.bType = Constants.msec_atten;
                            }
                            break;
                    }
                    SendMsg((long)SPConstants.SP_Event, SPConstants.CONTROLLER_Event_f35_setConfigMSec, msec2);

                    startTime_ = DateTime.Now;
                    SendMsg((long)SPConstants.SP_Event, SPConstants.CONTROLLER_Event_INDIVIDUAL_PLIS, null);
                    Uout = 8.0;

                    startTime_ = DateTime.Now;
                    // boStartCheck is set last, just after startTime_ was reset, so DoCheck's
                    // 20-second timeout counts from this moment.
                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                    return;
                }
                // Failed start: the worker flags are set to stopped and a text message is queued
                // on the dispatcher. Calling onStart again flips to the stop branch; dTimeIzm is
                // NaN and sender null there, so the failure box is shown.
                boStartCheck = false;
                boStopCheck = true;
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((long)SPConstants.SP_QUERY_TO_COMPUTER, 1, "проверка не запустилась");
                    }));

                onStart(null, null);
            }
            else
            {
                // Stop branch: tells the controller to stop, ends the worker, disables input
                // auto-send and clears the D1/D2 boxes.
                SendMsg((long)SPConstants.SP_Event, SPConstants.CONTROLLER_Event_STOP_PVER, null);
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                inD1_.IsChecked = false;
                inD2_.IsChecked = false;

                // The failure message appears only for internal calls with a null sender, such as
                // the DoCheck timeout or a failed start. A user click passes a sender and stops
                // silently.
                if (double.IsNaN(dTimeIzm))
                {
                    if (sender == null)
                    {
                        String s = "Проверка прошла не удачно >>> ",
                            sErr = "Контакт D1 или D2 не изменил(и) своего состояния";
                        MessageBox.Show(s + sErr, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                    // Resets both voltages to double.MinValue, the value set by the constructor,
                    // and stops automatic voltage generation.
                    Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }
    }
}
