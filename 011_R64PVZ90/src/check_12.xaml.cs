/*
 * Runs a test that sweeps the voltage of generator output 1 at a fixed frequency and records the
 * measured voltages at which the digital inputs D1 and D2 change state. onStart toggles the run.
 * On start it reads the expected initial states and step sizes from the controls, launches the
 * DoCheck thread and starts the generator, input reporting and ADC polling; on stop it shuts all
 * of these down. ReceiveMsg takes input-state messages (190/44) and measurement messages (180/35),
 * and in the measurement case it moves the state machine in iStep forward, changing Uout and
 * raising boReadySend_Gen. DoCheck waits for that flag, or for a 10 s timeout, then applies Uout
 * to the generator on the UI thread. It ends the run once iStep reaches StepMax or Uout leaves
 * [Umin, Umax].
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DrvRetHF64;


using System.Windows.Threading;

using System.Windows.Controls.Primitives;

using System.Threading;
using proc_func_const;




namespace R64_PVZ_90
{
    /// <summary>
    /// Логика взаимодействия для check_12.xaml
    /// </summary>
	public partial class check_12: CheckMain
	{
        #region Параметры
        /// <summary>
        /// DoCheck ends the run when iStep reaches this value. Step 7 sets iStep to 8 after storing
        /// the last results, so the next send stops the check.
        /// </summary>
        const byte StepMax = 8;
        
        /// <summary>
        /// Measured voltage shown in tbUizm. double.MinValue is the "no value" marker set by the
        /// constructor and on stop.
        /// </summary>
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
        /// Voltage requested from generator output 1. ReceiveMsg changes it by Ustep and DoCheck
        /// sends it; the setter refreshes tbUout through proc.UpdateDataFrameworkElement.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        private double _Uizm, dFtek, _Uout;     //измеренное напряжение, текущая частота, задаваемое напряжение
        /// <summary>
        /// Sweep limits. DoCheck stops the run once Uout goes outside [Umin, Umax], and the stop
        /// branch of onStart then reports which limit was crossed.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        /// <summary>
        /// Each use in ReceiveMsg assigns UstepK, UstepM or -UstepM just before adding it to Uout,
        /// so this initial value is not what gets added.
        /// </summary>
        private double Ustep = 0.02;            
        /// <summary>
        /// While false, DoCheck forces a new generator send after 10 s without one. onStart keeps
        /// it true until setup is finished and sets it back to true on stop.
        /// </summary>
        private volatile bool StopAutoVGen = true;

        // биты D1 и D2
        private volatile byte D1, D2;

        /// <summary>
        /// Counts incoming messages during step 1. Both message handlers increment it, so the
        /// initial-state test waits for five messages of either kind and is made on the sixth;
        /// onStart resets it.
        /// </summary>
        protected byte iCount;  //счетчик

        #endregion

        /// <summary>
        /// boD1 and boD2 are cleared before InitializeComponent because the state radio handlers
        /// write to them whenever the check boxes are still null. Uizm and Uout start at the
        /// double.MinValue "no value" marker.
        /// </summary>
        public check_12()
        {
            _Param = new string[300];

            boD1 = boD2 = false;

            InitializeComponent();
            sbRetomHFConnect = spButton;

            Uizm = Uout = double.MinValue;
            

        }

       

        /// <summary>
        /// Shows the start button only when the value converts to a frequency within
        /// [MIN_FREQ_GEN_1, MAX_FREQ_GEN_1]. If proc.FullConvertFrom throws, the exception is
        /// swallowed and the visibility stays as it was; the null test covers calls made before the
        /// button exists.
        /// </summary>
        private void Check(string value)
        {
            try
            {
                double tmp = proc.FullConvertFrom(value);
                if (btnStartStop != null)
                    btnStartStop.Visibility =
                        (tmp <= Constants.MAX_FREQ_GEN_1 &&
                         tmp >= Constants.MIN_FREQ_GEN_1)
                            ? Visibility.Visible
                            : Visibility.Hidden;

            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// After the base stores the data, the start button is re-evaluated against the frequency
        /// now in Param1.
        /// </summary>
        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (this.Param1 != null)
            {
                Check(this.Param1);
            }
        }
        /// <summary>
        /// Param1 holds the test frequency, which onStart converts into dFtek. Both reading and
        /// writing it re-run Check, so the start button follows every access.
        /// </summary>
        public override string Param1
        {
            get
            {
                string res = base.GetParam(1);
                Check(res);
                return res;
            }
            set
            {
                base.SetParam(1, value);
                Check(value);
            }
        }


        /// <summary>
        /// Runs the default constructor, registers the mediator and starts stopped. It sets the
        /// volatile flag and the property, and the property also refreshes btnStartStop.
        /// </summary>
        public check_12(proc_func_const.GroupMediator Mediator)
        : this()
        {

            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;

        }

        /// <summary>
        /// Closing through OK sets both DialogResult and the base Result to true.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// Handles the two hardware messages this check depends on, and ignores everything while
        /// the window is hidden. D1, D2 and the measured value are taken first; control and
        /// state-machine updates then run through Dispatcher.Invoke, which waits until they finish.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!IsVisible) return;

            // Type code is taken once for the measurement case; Empty stands for a null parameter.
            TypeCode type_oParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case 190://входной контакт
                    {
                        if (command == 44 && oParam1 != null)
                        {
                            TypeCode type = Type.GetTypeCode(oParam1.GetType());
                            // If the parameter is not a byte, both input bits read as 0.
                            byte _byte_D1_D2_ = 0;
                            if (type == TypeCode.Byte)
                                _byte_D1_D2_ = (byte)oParam1;

                            // D1 and D2 are updated even when no run is active and are read by the
                            // step logic of both message cases.
                            D1 = (byte)proc.GetBit(_byte_D1_D2_, 1);//1-й бит
                            D2 = (byte)proc.GetBit(_byte_D1_D2_, 2);//2-й бит
                            
                            // boStart_Stop is tested again inside the delegate because onStart can
                            // stop the run before the delegate runs. During a run the check boxes
                            // show the live input states, which is why the stop branch of onStart
                            // restores them.
                            if (boStart_Stop)
                                Dispatcher.Invoke(new Action(delegate
                                    {
                                        if (boStart_Stop)
                                            inD1.IsChecked = (D1 == 1);

                                        if (boStart_Stop)
                                            inD2.IsChecked = (D2 == 1);



                                        // Same initial-state test as step 1 of the measurement
                                        // case. After five counted messages, an input already at
                                        // its end state (D1_e or D2_e) does not match the chosen
                                        // initial state, so the run is stopped through onStart.
                                        // Either handler may move iStep to 2.
                                        if (iStep == 1)//анализ начальных состояний
                                        {
                                            if (iCount < 5)
                                                iCount++;
                                            else
                                            {
                                                if (D1 == D1_e || D2 == D2_e)
                                                {
                                                    
                                                    MessageBoxEx.Show("Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000);


                                                    // Clearing both flags keeps DoCheck from sending
                                                    // while onStart tears the run down.
                                                    boReadySend_Gen = false;
                                                    boReadyRead_Ampl = false;
                                                    onStart(null, null);
                                                    return;
                                                }
                                                else
                                                    iStep = 2;
                                            }
                                        }
                                    }));
                        }
                    }
                    break;
                case 180: //обработка принятых данных с входа РЕТОМ-51
                    {
                        // Measurements are processed only during a run and once onStart has set
                        // iStep to 1. iStep is 0 during setup and after stop, so measurements
                        // arriving then are dropped.
                        if (command == 35 && IsVisible && boStart_Stop && iStep != 0)
                        {
                            // If the parameter is neither UInt64 nor Double, double.MinValue is
                            // what gets written to Uizm.
                            double _dU_ = double.MinValue;
                            if (oParam1 != null)
                            {
                                if (type_oParam1 == TypeCode.UInt64)
                                {
                                    ulong ul = (ulong)oParam1;
                                    // A raw UInt64 becomes a voltage as the square root of the
                                    // value over a divisor; for example, 400 over a divisor of 4
                                    // gives 10. Inside this case message is 180, so the divisor
                                    // taken is DIV_RMS_ADC2.
                                    _dU_ = Math.Sqrt((double)(ul) / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (type_oParam1 == TypeCode.Double)
                                {
                                    _dU_ = (double)oParam1;
                                }
                                Dispatcher.Invoke(new Action(delegate
                                {
                                    Uizm = _dU_;//измеренное напряжение

                                    // Steps 2–7 find, first for D1 and then for D2, the voltage at
                                    // which the input reaches its end state. Each search makes a
                                    // coarse rise by UstepK until the input switches, a fine fall
                                    // by UstepM until it switches back, then a fine rise until it
                                    // switches again, and Uizm is recorded at that last point. A
                                    // detected switch raises boReadySend_Gen at once. Each message
                                    // without a switch changes Uout again, and DoCheck applies the
                                    // accumulated value after its 10 s timeout.
                                    switch (iStep)
                                    {
                                        case 1:
                                            {
                                                if (iCount < 5)
                                                    iCount++;
                                                else
                                                {
                                                    if (D1 == D1_e || D2 == D2_e)
                                                    {
                                                        MessageBoxEx.Show("Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000);

                                                        boReadySend_Gen = false;
                                                        boReadyRead_Ampl = false;
                                                        onStart(null, null);
                                                    }
                                                    else
                                                        iStep = 2;
                                                }
                                                break;
                                            }

                                        case 2:
                                            {
                                                // Coarse search. For example, with UstepK 0.35 from
                                                // Umin, Uout becomes Umin+0.35, then Umin+0.7, and
                                                // so on until D1 equals D1_e.
                                                if (D1 == D1_e)
                                                {
                                                    iStep++;
                                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                                    
                                                }
                                                else
                                                {
                                                    Ustep = UstepK; Uout += Ustep;
                                                }
                                                break;
                                            }

                                        case 3:
                                            {
                                                // Fine fall by UstepM, a tenth of UstepK, until D1
                                                // is back at its initial state D1_b.
                                                if (D1 == D1_b)
                                                {
                                                    iStep++;
                                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                                    
                                                }
                                                else
                                                {
                                                    Ustep = -UstepM; Uout += Ustep;
                                                }
                                                break;
                                            }

                                        case 4:
                                            {
                                                // Fine rise. The measured voltage at which D1
                                                // switches again is stored in Param2 as the D1
                                                // result.
                                                if (D1 == D1_e)
                                                {
                                                    iStep++;
                                                    Param2 = Uizm.ToString();
                                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                                    
                                                }
                                                else
                                                {
                                                    Ustep = UstepM; Uout += Ustep;
                                                }
                                                break;
                                            }


                                        //------------

                                        case 5:
                                            {
                                                // The D2 search starts from the Uout reached for D1,
                                                // with the same coarse rise as step 2.
                                                if (D2 == D2_e)
                                                {
                                                    iStep++;
                                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                                    
                                                }
                                                else
                                                {
                                                    Ustep = UstepK; Uout += Ustep;
                                                }
                                                break;
                                            }

                                        case 6:
                                            {
                                                // Fine fall until D2 is back at D2_b.
                                                if (D2 == D2_b)
                                                {
                                                    iStep++;
                                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                                    
                                                }
                                                else
                                                {
                                                    Ustep = -UstepM; Uout += Ustep;
                                                }
                                                break;
                                            }

                                        case 7:
                                            {
                                                // Stores the D2 switching voltage in Param3. It also
                                                // stores the ratio of that voltage to the D1 voltage
                                                // from Param2 in Param4, and that ratio converted by
                                                // proc.ConvertVTodB in Param5. iStep becomes 8, so
                                                // DoCheck ends the run on its next send.
                                                if (D2 == D2_e)
                                                {                                                    
                                                    iStep++;
                                                    Param3 = Uizm.ToString();
                                                    double uout = proc.FullConvertFrom(Param2);
                                                    // Example: Param2 of 2.0 and Uizm of 3.0 give a
                                                    // ratio of 1.5. The divisor is passed through
                                                    // proc.CheckZero with 1e-6 first.
                                                    double vizm = Uizm / proc.CheckZero(uout, 1e-6);
                                                    Param4 = vizm.ToString();
                                                    vizm = proc.ConvertVTodB(vizm, 2, 75, 1, 400);
                                                    Param5 = vizm.ToString();
                                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                                }
                                                else
                                                {
                                                    Ustep = UstepM; Uout += Ustep;
                                                }
                                                break;
                                            }
                                    }
                                }));
                            }
                        }
                    }
                    break;
            }//switch

        }//ReceiveMsg


        /// <summary>
        /// закрытие окна
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Setting boStopCheck lets DoCheck leave its loop. The thread gets up to 100 ms before
            // Abort, and the reference is cleared so the next start creates a new thread.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        /// <summary>
        /// включение/выключение проверки
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                // Writing the property refreshes btnStartStop. onStart writes _Start_Stop directly
                // and sets btnStartStop.IsChecked itself.
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        private bool _Start_Stop;
        /// <summary>
        /// Running flag read by the message handlers and toggled by onStart.
        /// </summary>
        private volatile bool boStart_Stop;

        /// <summary>
        /// Counts generator updates made by DoCheck; reset on each start.
        /// </summary>
        private volatile uint ui32_GenSend;         //кол во запросов на выдачу сигналов
        private volatile uint ui32_MultGet;         //умножитель ответов на чтение данных с АЦП
        private volatile uint ui32_MultSendGet;
        
        /// <summary>
        /// Handshake between ReceiveMsg and DoCheck. ReceiveMsg sets boReadySend_Gen when a step
        /// completes; DoCheck clears it, sends Uout and sets boReadyRead_Ampl.
        /// </summary>
        private volatile bool boReadyRead_Ampl, boReadySend_Gen;

        //-----------------
        private Thread ThreadCheck;
        /// <summary>
        /// boStopCheck ends the DoCheck loop.
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// boStartCheck keeps DoCheck idle until onStart finishes setup.
        /// </summary>
        private volatile bool boStartCheck;
        /// <summary>
        /// State machine position: 0 idle, 1 initial-state test, 2–7 search steps, 8 (StepMax)
        /// done.
        /// </summary>
        private volatile byte iStep;
        /// <summary>
        /// Coarse step chosen from the jumper radio buttons in onStart.
        /// </summary>
        private double UstepK;
        /// <summary>
        /// Fine step, always a tenth of UstepK.
        /// </summary>
        private double UstepM;

        /// <summary>
        /// Expected initial (_b) and end (_e) states of D1 and D2, read from the check boxes at
        /// start. Each end state is the opposite of its initial state.
        /// </summary>
        private byte D1_b, D1_e, D2_b, D2_e;

        #region регулировка / проверка контроля фиксированных перемычек D1, D2


        //проверка фиксир пермычек----------------------------------------
        public void DoCheck()
        {
            // Runs on ThreadCheck. It waits for boStartCheck, then for boReadySend_Gen, which is
            // also forced after WaitTimeSec seconds without a send while StopAutoVGen is false.
            // The timer restarts at each send.
            double WaitTimeSec = 10;
            DateTime startTime_ = DateTime.Now;
            TimeSpan time_delay;
                     
            while (!boStopCheck)
            {
                if (!boStartCheck)//запуск проверки
                {
                    proc.ThreadSleep(20, 50);
                    continue;
                }

                // Elapsed milliseconds are turned into seconds; for example, 12000 ms gives 12,
                // which is over the 10 s limit.
                time_delay = (DateTime.Now - startTime_);
                if (!this.StopAutoVGen && 
                    ((time_delay.TotalMilliseconds / 1000) > WaitTimeSec)
                   )
                {
                    this.boReadySend_Gen = true; boReadyRead_Ampl = false;
                }
                
                
                if (!this.boReadySend_Gen)
                {
                    proc.ThreadSleep(40, 50); 
                    continue;
                }

                
                // The send runs on the UI thread, and the flag is cleared first so that one
                // request produces one send.
                Dispatcher.Invoke(new Action(delegate
                {
                    boReadySend_Gen = false;
                    // Leaving the voltage range or reaching StepMax ends the run, because onStart
                    // called while running switches to its stop branch.
                    if (Uout > Umax || Uout < Umin || iStep >= StepMax)
                    {
                        onStart(null, null);
                        boStopCheck = true;
                        return;
                    }
                    
                    Out_U_F1_Out1(
                        dFtek,
                        Uout,
                        0
                        );

                    ui32_GenSend++;
                    
                    // Each output change is followed by SendMsg(80, 45) and counted in
                    // ui32_MultSendGet.
                    SendMsg(80, 45);

                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    // Restarts the 10 s timeout.
                    startTime_ = DateTime.Now;
                }));
            }
        }
        #endregion

        //------------------------------------------------------
        /// <summary>
        /// запуск/остановка основного потока проверки
        /// </summary>
        //------------------------------------------------------
        private void onStart(object sender, RoutedEventArgs e)
        {
           
            // Toggles the run. The button handler and the internal stop calls (from ReceiveMsg,
            // DoCheck and a failed start) all come through here, so a call while running stops the
            // run and a call while stopped starts it.
            boStart_Stop = !boStart_Stop;

            // Dialog buttons and setup panels are locked while running, so the settings read below
            // can't change mid-run.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            нач_условия1.IsEnabled = нач_условия.IsEnabled = sp_перемычки.IsEnabled=sp_нач_состояние_D1_D2.IsEnabled= !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop; 

            // Restarts the step-1 message count.
            iCount = 0;

            const double DOUBLE_TIMEOUT = 5;                //время таймаута от запуска процедуры измерения до проверки работоспособности процедуры измерения(сек)
            

            

            //===============================================================
            //===============================================================
            if (boStart_Stop == true)                       //запуск процедуры измерения
            //===============================================================
            //===============================================================
            {              
              SetParamRetom(null);
              // Initial states come from the check boxes. Checked means the input is expected at 1
              // at the start and at 0 once it switches.
              D1_b = (byte)(inD1.IsChecked == true ? 1 : 0);
              D1_e = (byte)(inD1.IsChecked == true ? 0 : 1);

              D2_b = (byte)(inD2.IsChecked == true ? 1 : 0);
              D2_e = (byte)(inD2.IsChecked == true ? 0 : 1);

              // Keeps DoCheck from forcing sends before setup is done.
              this.StopAutoVGen = true;                        

                // iStep 0 makes ReceiveMsg ignore measurements during setup.
                iStep = 0;

                boStopCheck = false;

                //проверка фиксир пермычек
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                
                double doubletimeout_ = DOUBLE_TIMEOUT;
                DateTime startTime_ = DateTime.Now;

                // Busy-waits up to DOUBLE_TIMEOUT seconds for the new thread to report alive,
                // writing a console line on each pass. On timeout it warns and falls through to
                // the test below.
                while (!ThreadCheck.IsAlive)//ожидание запуска потока проверки
                {
                    TimeSpan time_delay = (DateTime.Now - startTime_);
                    if ((time_delay.TotalMilliseconds / 1000) > doubletimeout_)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\n" +
                                        "Работоспособность программы не гарантируется",
                                        "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;//выход - предусмотреть контроль после выдачи сообщения
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCheck.IsAlive)//запустился
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;

                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    // Test frequency taken from Param1; Check shows the start button only when
                    // this value is within the generator range.
                    dFtek = proc.FullConvertFrom(Param1);

                    // Results are preset to the text of double.MinValue, so unfinished
                    // measurements stay marked.
                    Param2 = Param3 = Param4 = Param5 = Double.MinValue.ToString();
                    
                    // The sweep starts at the lower voltage limit.
                    Uout = Umin;

                    UstepK = 0.1;

                    // Coarse step from the selected jumper button: пер5 gives 1, пер4 0.65, пер3
                    // 0.35, пер2 0.17, anything else 0.1.
                    if (rb_пер5.IsChecked == true)
                    {
                        UstepK = 1;
                    }
                    else
                        if (rb_пер4.IsChecked == true)
                        {
                            UstepK = 0.65;
                        }
                        else
                            if (rb_пер3.IsChecked == true)
                            {
                                UstepK = 0.35;
                            }
                            else
                                if (rb_пер2.IsChecked == true)
                                {
                                    UstepK = 0.17;
                                }
                                else
                                    UstepK = 0.1;

                    // For example, 0.35 gives a fine step of 0.035.
                    UstepM = UstepK / 10;
                    
                    //стартовые команды--------------------------
                    StartOut1(
                       dFtek,
                      Uout,
                      1,
                      0,
                      (byte)0);//кол во гармонических неравномерностей

                    //управление сбором данных входов
                    Digital_IN_AutoSendDataToComputer(true);

                    //загрузка работа циклического опроса АЦП
                    this.StartIn2(
                        (byte)1,
                        (byte)3,
                        (byte)0,
                        (byte)0);

                    // iStep is set to 1 only after the generator, input reporting and ADC polling
                    // have started. After that, boStartCheck releases DoCheck and StopAutoVGen
                    // enables the timed sends.
                    iStep = 1;

                    boStartCheck = true;//запуск проверки
                    this.StopAutoVGen = false;//запуск генератора авторегулировки

                }
                else//поток остановился
                {
                    // The thread did not start. The flags stop DoCheck, the notice is posted
                    // asynchronously, and the recursive onStart call toggles into the stop branch
                    // to undo the start.
                    boStartCheck = false;
                    boStopCheck = true;                    

                    Dispatcher.BeginInvoke(new Action(delegate
                        {
                            SendMsg(10001, 1, "проверка не запустилась", null);
                        })
                    );
                    onStart(null, null);
                }
            }
            //===============================================================
            //===============================================================
            else                                            //стоп процедуры измерения
            //===============================================================
            //===============================================================
            {
                // During a run the check boxes showed live input states, so the saved bSost is
                // replayed through its radio handler to restore the chosen initial states.
                switch (bSost)
                {
                    case 1: rb_сост1_Checked(null, null); break;
                    case 2: rb_сост2_Checked(null, null); break;
                    case 3: rb_сост3_Checked(null, null); break;
                    default: rb_сост1_Checked(null, null); break;
                }
               
                iStep = 0; boReadyRead_Ampl = false;

                //остановка Рётома---------------------------
                boStartCheck = false;
                boStopCheck = true;

                // DoCheck is stopped before the hardware outputs and inputs are shut down.
                this.RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                StopOut1();



                // Reports which voltage limit ended the run. A run that ends through StepMax or a
                // manual stop within the range shows nothing.
                if (Uout > Umax || Uout < Umin)
                {
                    string tb = "Проверка прошла не удачно >>> ";
                    string _tb = String.Empty;
                    if (Uout < Umin) 
                        _tb = String.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}",Umin);
                    else
                        if (Uout > Umax) 
                            _tb = String.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
                    MessageBox.Show(tb + _tb, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // Displayed values go back to the "no value" marker.
                Uizm = Uout = double.MinValue;

                this.StopAutoVGen = true;

                //-------------------------------------------------------------
                
            }//стоп процедуры измерения



        }//onStart
 
        
        /// <summary>
        /// Holds the initial D1/D2 states when the check boxes are still null.
        /// </summary>
        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        /// <summary>
        /// Last selected initial-state option (1–3), used by onStart to restore the check boxes on
        /// stop.
        /// </summary>
        private int bSost = 1;

        /// <summary>
        /// Options 1 and 2 both expect D1 and D2 at 1; option 3 expects D1 at 0 and D2 at 1.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;

            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;            
        }

        /// <summary>
        /// Sets the same check-box states as option 1; only bSost differs.
        /// </summary>
        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;      
        }

        /// <summary>
        /// Only this option starts D1 unchecked, so D1_b becomes 0 and D1_e becomes 1 at the next
        /// start.
        /// </summary>
        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) inD1.IsChecked = false;
            else boD1 = false;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;      
        }
    }//class check_12

}//namespace R64_PVZ_90
