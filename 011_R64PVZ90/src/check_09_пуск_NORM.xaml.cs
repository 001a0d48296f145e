/*
 * Runs a dialog that drives a generator voltage up and down in steps while watching discrete input
 * D1, to find the voltages at which D1 closes and opens. onStart toggles a run: it starts a worker
 * thread on DoCheck, sets up outputs and inputs, and sets iStep to 1. DoCheck sends the current
 * Uout whenever boReadySend_Gen is set. ReceiveMsg stores D1 and D2 from input messages, and on
 * each voltage reading it moves Uout or iStep and sets boReadySend_Gen again. The run ends through
 * onStart once Uout leaves [Umin, Umax] or iStep reaches iStepMax, with Param2 and Param3 holding
 * the two recorded readings.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace R64_PVZ_90
{
    #region check_09_пуск_NORM

    public partial class check_09_пуск_NORM : CheckMain
    {
        #region Переменные
        double Umin = proc_func_const.Constants.MIN_U_GEN_2_DC;// Минимально допустимое выходное напряжение генератора
        double Umax = 15;                                      // Максимально допустимое выходное напряжение генератора
        /// <summary>
        /// Overwritten per step in ReceiveMsg: +0.5 in step 1, -0.1 in steps 2 and 4, +0.1 in step
        /// 3.
        /// </summary>
        double Ustep = 1.0;                                    // Шаг изменения выходного напряжения генератора

        int iCountIzm = 2;
        /// <summary>
        /// DoCheck ends the run once iStep reaches this value, which step 4 sets after D1 opens.
        /// </summary>
        const byte iStepMax = 5;

        double _Uizm;
        double dFtek;
        double _Uout;
        /// <summary>
        /// Written in ReceiveMsg and read inside dispatcher delegates; the step logic tests it
        /// against 1 and 0.
        /// </summary>
        volatile byte D1;                                       // Состояние дискретного входа 1
        volatile byte D2;                                       // Состояние дискретного входа 2
        /// <summary>
        /// When false, DoCheck re-sends the current Uout after 10 s without a reading. onStart
        /// clears it once setup succeeds and sets it on stop; step 4 keeps it false only while D1
        /// is still 1.
        /// </summary>
        volatile bool StopAutoVGen = true;

        /// <summary>
        /// _Start_Stop backs the Start_Stop property, which refreshes btnStartStop; boStart_Stop is
        /// the flag that ReceiveMsg and the delegates test.
        /// </summary>
        bool _Start_Stop;                                       // Состояние _ЗАПУСКА / СТОПА_ в данный момент. true - в данный момент происходит процедура измерения
        volatile bool boStart_Stop;                             // Состояние _ЗАПУСКА / СТОПА_ в данный момент. true - в данный момент происходит процедура измерения

        /// <summary>
        /// Incremented together with ui32_MultSendGet on every send in DoCheck, and zeroed by
        /// onStart on each successful start.
        /// </summary>
        volatile uint ui32_GenSend;                             // Количество сформированных (!) пакетов для отправки в ПВ U_GENERATOR 
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake pair: DoCheck sends only when boReadySend_Gen is true and then sets
        /// boReadyRead_Ampl; each reading handled in ReceiveMsg clears boReadyRead_Ampl and sets
        /// boReadySend_Gen.
        /// </summary>
        volatile bool boReadyRead_Ampl;
        volatile bool boReadySend_Gen;
        System.Threading.Thread ThreadCheck;                    // Поток, в котором происходит проверка
        volatile bool boStopCheck;                              // true - Поток, в котором происходит проверка должен завершиться 
        volatile bool boStartCheck;                             // true - Поток, в котором происходит проверка запущен
        /// <summary>
        /// 0 while idle, 1 to 4 for the search phases handled in ReceiveMsg, 5 once the search is
        /// done.
        /// </summary>
        volatile byte iStep;                                    // Шаг, на котором находится процедура проверки

        #endregion Переменные

        #region constructor

        public check_09_пуск_NORM()
        {
            _Param = new string[300];
            InitializeComponent();
            // Assigned after InitializeComponent because the setters refresh tbUizm and tbUout.
            // double.MinValue is the value held while nothing is measured or sent, and the stop
            // branch of onStart restores it.
            Uizm = Uout = double.MinValue;
        }

        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before the mediator is set
        /// and the run flags are cleared.
        /// </summary>
        public check_09_пуск_NORM(proc_func_const.GroupMediator Mediator)
            : this()
        {
            base.SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        #endregion constructor

        #region Основные интерфейсные процедуры

        /// <summary>
        /// Every set refreshes tbUizm through UpdateDataFrameworkElement. In this class all
        /// assignments happen in onStart or in delegates passed to Dispatcher.Invoke.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        /// <summary>
        /// Marks the check as passed and closes the window.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = (Result = true);
            Close();
        }

        /// <summary>
        /// Depth-first search of the visual tree using an explicit stack. It returns the first
        /// element whose Name matches, or null when root is null or nothing matches. Children that
        /// are not FrameworkElement are skipped together with their subtrees.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root)
        {
            var stack = new System.Collections.Generic.Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current == null)
                    return null;

                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Handles mediator messages after the base handler: it forwards one reply, turns voltage
        /// readings into state-machine steps, and decodes discrete inputs into D1 and D2.
        /// </summary>
        public override void ReceiveMsg(
                                        long message, long command,
                                        object oParam1, object oParam2,
                                        object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null
                                       )
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // Nothing below runs unless boE is true after the base handler.
            if (!boE) return;

            // The type code of oParam1, or Empty for null, decides how a voltage reading is
            // decoded.
            TypeCode tp1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case 171:
                    switch (command)
                    {
                        case 76:
                            // The reply is sent on the dispatcher thread.
                            Dispatcher.Invoke(new Action(delegate
                            {
                                base.SendMsg(80, 45, null, null, null, null, null, null);
                            }));
                            break;
                    }
                    break;
                case 180:
                    {
                        // Only command 35 carries a voltage reading. It is ignored while no run is
                        // active or iStep is still 0, which holds until onStart has finished
                        // setup.
                        if (command != 35) break;

                        if (!boE || !boStart_Stop || iStep == 0)
                            break;

                        // Stays at double.MinValue when oParam1 is neither UInt64 nor Double.
                        double _dU__ = double.MinValue;
                        if (oParam1 == null)
                            break;

                        if (tp1 == TypeCode.UInt64)
                        {
                            // The raw value is divided by an RMS divisor constant and
                            // square-rooted to give a voltage.
                            UInt64 ui64__ = (UInt64)oParam1;
                            _dU__ = Math.Sqrt((ui64__) / (message == 121 ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                        }

                        if (tp1 == TypeCode.Double)
                            _dU__ = (double)oParam1;

                        // On the dispatcher thread, each reading stores Uizm and then either moves
                        // Uout by the current step or advances iStep. Every branch re-arms DoCheck
                        // to send again.
                        Dispatcher.Invoke(new Action(delegate
                        {
                            Uizm = _dU__;
                            switch (iStep)
                            {
                                // Example: from Uout 3.0, step 1 sends 3.5 and 4.0. When D1 reads
                                // 1, step 2 lowers Uout by 0.1 until D1 reads 0. Step 3 then
                                // raises it by 0.1 until D1 reads 1 again and stores that reading
                                // in Param2.
                                case 1:
                                    if (D1 != 1)
                                    {
                                        Ustep = 0.5;
                                        Uout += Ustep;
                                    }
                                    else iStep = 2;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    break;
                                case 2:
                                    if (D1 != 0)
                                    {
                                        Ustep = -0.1;
                                        Uout += Ustep;
                                    }
                                    else iStep = 3;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    break;
                                case 3:
                                    if (D1 != 1)
                                    {
                                        Ustep = 0.1;
                                        Uout += Ustep;
                                    }
                                    else
                                    {
                                        iStep = 4;
                                        Param2 = Uizm.ToString();
                                    }
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    break;
                                // Step 4 lowers Uout by 0.1 until D1 reads 0 and stores that
                                // reading in Param3. iStep 5 then makes DoCheck stop the run on
                                // its next pass. StopAutoVGen stays false only while still
                                // searching, so the timed resend applies only then.
                                case 4:
                                    StopAutoVGen = true;
                                    if (D1 != 0)
                                    {
                                        StopAutoVGen = false;
                                        Ustep = -0.1;
                                        Uout += Ustep;
                                    }
                                    else
                                    {
                                        iStep = 5;
                                        Param3 = Uizm.ToString();
                                    }
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    break;
                            }
                        }));
                    }
                    break;

                case 190:
                    {
                        switch (command)
                        {
                            // Discrete-input state. A payload that is not a byte is decoded as 0,
                            // and bits 1 and 2 are read through proc.GetBit.
                            case 44:
                                if (oParam1 != null)
                                {
                                    TypeCode tp = Type.GetTypeCode(oParam1.GetType());

                                    byte val = 0;
                                    if (tp == TypeCode.Byte)
                                        val = (byte)oParam1;

                                    D1 = (byte)proc_func_const.proc.GetBit((uint)val, 1);
                                    D2 = (byte)proc_func_const.proc.GetBit((uint)val, 2);

                                    // boStart_Stop is tested again inside the delegate because the
                                    // run may stop before the dispatcher runs it, and the stop
                                    // branch clears inD1.
                                    if (boStart_Stop)
                                        Dispatcher.Invoke(new Action(delegate
                                        {
                                            if (boStart_Stop)
                                                inD1.IsChecked = D1 == 1;
                                        }));
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the stop flag so DoCheck leaves its loop, waits at most 100 ms, then aborts the
        /// thread and drops the reference. With no thread it only sets the flag.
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
        #endregion Основные интерфейсные процедуры

        #region Доп. интерфейсные процедуры

        /// <summary>
        /// onStart writes _Start_Stop directly and sets btnStartStop.IsChecked itself instead of
        /// using this setter.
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
                proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        #region procedure DoCheck
        /// <summary>
        /// Worker loop. It idles in short sleeps until boStartCheck is set, then sends one voltage
        /// per readiness signal until boStopCheck is set.
        /// </summary>
        public void DoCheck()
        {
            const double TimeOut = 10;            // TimeOut (сек.)
            DateTime startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc_func_const.proc.ThreadSleep(20, 50, false);
                    continue;
                }

                // If no reading has re-armed sending within 10 s of the last send while
                // StopAutoVGen is false, the same Uout is sent again.
                TimeSpan ts = DateTime.Now - startTime_;
                if (!StopAutoVGen && ts.TotalMilliseconds / 1000 > TimeOut)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (!boReadySend_Gen)
                {
                    proc_func_const.proc.ThreadSleep(40, 50, false);
                    continue;
                }

                // Sends on the dispatcher thread, where Uout, iStep and onStart are handled.
                // startTime_ is a captured local, so resetting it here restarts the timeout seen
                // by the loop.
                Dispatcher.Invoke(new Action(delegate
                {
                    boReadySend_Gen = false;
                    // An out-of-range voltage or a finished step sequence ends the run. onStart
                    // toggles to its stop branch, and boStopCheck ends this loop.
                    if (Uout > Umax || Uout < Umin || iStep >= iStepMax)
                    {
                        onStart(null, null);
                        boStopCheck = true;
                        return;
                    }
                    iCountIzm = 2;
                    base.SendMsg(70, 34, (object)Uout, (object)null, (object)null, null, null, null);
                    ui32_GenSend++;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;

                }));
            }
        }
        #endregion procedure DoCheck

        #region Обработчики событий
        /// <summary>
        /// Toggles the run. Start launches the worker and sets up the hardware; stop reverses that
        /// and reports a voltage-range failure.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            base.SendMsg(10009, boStart_Stop ? 901 : 902, NumProverka, null, null, null, null, null);

            // Ok and Cancel stay disabled while a run is active.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            if (boStart_Stop)
            {
                SetParamRetom(null);
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                // boStartCheck is still false here, so DoCheck only idles until the setup below
                // finishes.
                ThreadCheck = new System.Threading.Thread(DoCheck);
                Param2 = Param3 = "не изм.";
                ThreadCheck.Start();

                double TimeOut = 5;              // TimeOut (сек.)
                DateTime startTime_ = DateTime.Now;
                // Busy-waits up to 5 s for the thread to become alive, logging each pass.
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > TimeOut)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!",
        MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread ...");
                }

                // Counters and handshake flags are reset and Uout starts at Umin before iStep = 1
                // and boStartCheck let DoCheck send.
                if (ThreadCheck.IsAlive)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    // dFtek is parsed from the Param1 text through FullConvertFrom.
                    dFtek = proc_func_const.proc.FullConvertFrom((string)Param1);
                    Uout = Umin;
                    base.Digital_OUT_K1(true);

                    base.StartOut2(250, 0, 0);
                    base.Digital_IN_AutoSendDataToComputer(true);
                    base.StartIn2((byte)2, (byte)0, (byte)1, (byte)0, 4, true);
                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    // If the thread never started, the failure is posted asynchronously, and
                    // onStart is called again so the toggle runs the stop branch.
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.BeginInvoke(new Action(delegate
                    {
                        base.SendMsg(10001, 1, (object)"проверка не запустилась", null, null, null, null, null);
                    }));
                    onStart(null, null);
                }
            }
            else
            {
                // Reverses setup: K1 off, iStep back to 0, worker stopped, input auto-send off,
                // then inputs and outputs stopped.
                base.Digital_OUT_K1(false);
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                base.Digital_IN_AutoSendDataToComputer(false);


                base.StopIn2();
                base.StopOut2((byte)1, 15);
                inD1.IsChecked = false;
                // A run that ended by leaving the voltage range reports which bound was crossed,
                // for example Uout 15.5 above Umax 15.
                if (Uout > Umax || Uout < Umin)
                {
                    string msg1 = "Проверка прошла не удачно >>> ";
                    string msg2 = string.Empty;
                    if (Uout < Umin)
                        msg2 = String.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                    else if (Uout > Umax)
                        msg2 = String.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);

                    MessageBox.Show(msg1 + msg2, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Displays return to the MinValue marker and timed resend is turned off until the
                // next start.
                Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }

        #endregion Обработчики событий

        #endregion Доп. интерфейсные процедуры

    }
    #endregion check_09_пуск_NORM
}
