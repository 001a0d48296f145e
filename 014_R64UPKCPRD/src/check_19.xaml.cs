/*
 * Runs a measurement check window in which a background loop thread, started from onStart, asks
 * for a new pair of readings by sending messages 20/45 and 80/45 whenever boReadySend_Gen is set,
 * or after 5 seconds without an answer. ReceiveMsg takes the replies for messages 121 and 180 and
 * stores them in Uizm and Iвч, or re-ranges and asks again. Once both replies are positive, it
 * posts 100000/105 to itself, computes the product and its logarithmic value, and sets
 * boReadySend_Gen again, so the cycle repeats. The volatile flags are shared between the loop
 * thread and the UI dispatcher. onNext moves the operator through the steps, and onSave copies the
 * results into the protocol parameters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;
using DrvRetHF64;
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows.Media.Effects;
using proc_func_const;

namespace R64_UPKC_PRD
{
    /// <summary>
    /// Логика взаимодействия для check_19
    /// </summary>
    public partial class check_19 : CheckMain
    {
        #region свойства для биндинга
        #region Свойства: BindingProperty -- Iвч, Uout, Uizm,
        private double _Iвч;
        /// <summary>
        /// Setter stores the value and refreshes tbIвч; double.MinValue is written here whenever
        /// the check is reset.
        /// </summary>
        public double Iвч
        {
            get { return _Iвч; }
            set { _Iвч = value; proc.UpdateDataFrameworkElement(tbIвч); }
        }
        private double _Uizm = 0;
        public double Uizm
        {
            get { return _Uizm; }
            set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); }
        }
        private double _Uout = 0;
        /// <summary>
        /// Unlike Iвч and Uizm, this setter refreshes no bound element.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; }
        }
        #endregion
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Ustep = 0.020;
        double dFtek;
        #endregion

        #region Конструкторы, ПЕРЕДАЧА ПАРАМЕТРОВ И РЕЗУЛЬТАТОВ
        /// <summary>
        /// конструктор без параметров
        /// </summary>
        public check_19()
        {
            // The parameter array is created before the base class or bindings can touch any
            // ParamN slot.
            _Param = new string[300];
            boD1 = boD2 = false;
            InitializeComponent();
            // Readings start at double.MinValue, which fails the "> 0" tests in ReceiveMsg, so no
            // stale value counts as a received measurement.
            Iвч = Uizm = Uout = double.MinValue;
        }

        void Check(string value)
        {
        }
        /// <summary>
        /// Calls the base first so Param1 is filled before it is checked; the result fields
        /// Param15/Param16 are then reset to "---".
        /// </summary>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (Param1 != null) Check(Param1);
            Param15 = Param16 = "---";
        }

        /// <summary>
        /// конструктор без параметров c указанием медиатора
        /// </summary>
        /// <param name="Mediator">указатель на линк к интерфейсу INotificationRequest который является медиатором</param>
        public check_19(GroupMediator Mediator)
            :this()
        {
            // Chains to the parameterless constructor, so components exist before the mediator is
            // attached; measurement starts out stopped.
            this.SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }
        /// <summary>
        /// кнопка Ok
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both the WPF dialog result and the Result field before closing.
            DialogResult = Result = true;
            Close();
        }
        #endregion

        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class handles the message first; nothing below runs while the window is
            // hidden or while boE is false.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6); if (!IsVisible) return;
            if (!boE) return;

            // Type code of the payload, with TypeCode.Empty for null, so the branches below can
            // tell a raw UInt64 from an already converted Double.
            TypeCode code1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            switch (message)
            {
                #region получили результаты измерений от ADC1, ADC2
                case 121://ADC1
                    if (command != 35)
                        break;
                    {
                        // Ignored before start, at step 0, or while a range change is in progress,
                        // so a reading taken on the old range is never stored.
                        if (!boE || !boStart_Stop || iStep == 0 || boChangePredelU) break;
                        // Sentinel kept when the payload is null or of another type; being
                        // negative, it leaves boIzmIn1 false.
                        double _dU__ = -101234;
                        if (oParam1 != null)
                        {
                            // A raw UInt64 is divided by Constants.DIV_RMS_ADC1 and square-rooted;
                            // a Double is taken as is.
                            if (code1 == TypeCode.UInt64)
                                _dU__ = Math.Sqrt((UInt64)oParam1 / Constants.DIV_RMS_ADC1);
                            if (code1 == TypeCode.Double)
                                _dU__ = (Double)oParam1;

                        }
                        // Invoke is synchronous, so boIzmIn1 is already updated when the check
                        // after this call reads it.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            Uizm = _dU__;
                            RetomHF64_Parameters rh = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (rh != null) 
                            { 
                                if (rh.ADC1.ParamADC.bPredel != null) 
                                { 
                                    byte pred = (byte)rh.ADC1.ParamADC.bPredel; 
                                    // CalcPredelAuto may change pred; when it returns true, the
                                    // new range is sent, the UI thread pauses, a further command
                                    // is sent, and a fresh reading is requested. The return skips
                                    // setting boIzmIn1, so this reading is discarded.
                                    if (CorrectParam.CalcPredelAuto(20, Uizm, ref pred, 26, drv)) 
                                    { 
                                        startTime_ = DateTime.Now; 
                                        // boChangePredelU blocks this branch and the 100000
                                        // handler while the range is being switched.
                                        boChangePredelU = true; 
                                        SendMsg(20, 15, pred); 
                                        proc.ThreadSleep(500, 50); 
                                        SendMsg(20, 56, 48u, null, null, null, null, null);
                                        boChangePredelU = false; 
                                        SendMsg(20, 45); 
                                        return; 
                                    } 
                                } 
                                else
                                {
                                    boChangePredelU = false;
                                }
                            } 
                            else
                            {
                                boChangePredelU = false;
                            }
                            // Only a positive reading marks this input as done; the -101234
                            // sentinel and double.MinValue both give false.
                            boIzmIn1 = _dU__ > 0;
                        }));

                        // When both inputs hold fresh readings, completion is handled directly by
                        // calling this window's own ReceiveMsg with 100000/105.
                        if (boIzmIn1 && boIzmIn2)
                            ((WindowPribor)this).ReceiveMsg(100000, 105);
                    }

                    break;

                case 180://ADC2
                    if (command != 35)
                        break;
                    {
                        // Same guards as the 121 branch, except that a range change does not block
                        // this one.
                        if (boE && boStart_Stop && iStep != 0)
                        {
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                if (code1 == TypeCode.UInt64)
                                    _dU__ = Math.Sqrt((UInt64)oParam1 / Constants.DIV_RMS_ADC2);
                                if (code1 == TypeCode.Double)
                                    _dU__ = (Double)oParam1;
                            }
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Iвч = _dU__;

                                RetomHF64_Parameters rh = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                if (rh != null && rh.ADC2.ParamADC.bPredel != null)
                                {
                                    byte pred = (byte)rh.ADC2.ParamADC.bPredel;
                                    // On a range change, StartIn2 restarts the input with the new
                                    // pred, and after the pause a new reading is requested with
                                    // 80/45. The return leaves boIzmIn2 false.
                                    if (CorrectParam.CalcPredelAuto(80, Iвч, ref pred, 2, drv))
                                    {
                                        startTime_ = DateTime.Now;
                                        StartIn2(pred, 2);
                                        proc.ThreadSleep(500, 50);
                                        SendMsg(80, 45);
                                        return;
                                    }
                                }
                                boIzmIn2 = _dU__ > 0;
                            })); if (boIzmIn1 && boIzmIn2)
                                ((WindowPribor)this).ReceiveMsg(100000, 105);
                            break;

                        }
                        else break;
                    }
                #endregion

                #region ОКОНЧАНИЕ ИЗМЕРЕНИЯ В ADC1 + ADC2
                case 100000://ОКОНЧАНИЕ ИЗМЕРЕНИЯ В ADC2
                    // Runs only for command 105 while started, past step 0, and not during a range
                    // change.
                    if (command != 105 || !boStart_Stop || iStep == 0 || boChangePredelU)
                        break;
                    try
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Both flags are cleared first, so the next completion needs two new
                            // readings.
                            boIzmIn1 = boIzmIn2 = false;
                            double p = Uizm * Iвч;
                            Param15 = p.ToString();
                            // Power-like value p = Uizm·Iвч, with p passed through proc.CheckZero
                            // before the logarithm; e.g. p = 0.5 gives 10·log10(500) ≈ 26.99.
                            Param16 = (10 * Math.Log10(1000 * proc.CheckZero(p))).ToString();
                            startTime_ = DateTime.Now;
                            // Setting boReadySend_Gen and resetting startTime_ lets DoCheck send
                            // the next request on its following pass.
                            boReadySend_Gen = true;
                            boReadyRead_Ampl = false;
                        }));
                    }
                    catch (Exception ex) { Console.WriteLine(ex); }
                    break;

                #endregion
                default:
                    if (oParam1 != null)
                    {
                        TypeCode code = Type.GetTypeCode(oParam1.GetType());
                        switch (code)
                        {
                            case TypeCode.Boolean:
                                break;
                            case TypeCode.Int64:
                                break;
                            case TypeCode.Double:
                                break;
                            default:
                                break;
                        }
                    }
                    break;


            }
        }

        public override void RequestStopAllThread()
        {
            // Setting boStopCheck ends the DoCheck loop; the thread gets 100 ms to leave on its
            // own before Abort is called.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        bool _Start_Stop = false;
        /// <summary>
        /// Setter refreshes btnStartStop; onStart writes the backing field directly and sets
        /// IsChecked itself.
        /// </summary>
        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }

        /// <summary>
        /// Actual running state read by ReceiveMsg and the loop; volatile because the loop thread
        /// and the dispatcher both use these flags.
        /// </summary>
        volatile bool boStart_Stop = false;

        /// <summary>
        /// Counters of requests sent; they are reset on start and incremented in DoCheck.
        /// </summary>
        volatile UInt32 ui32_GenSend = 0;
        volatile UInt32 ui32_MultGet = 0;
        volatile UInt32 ui32_MultSendGet = 0;

        volatile bool boReadyRead_Ampl = false;
        /// <summary>
        /// Set by the completion handler and cleared by DoCheck before each new request; it is the
        /// handshake between the two threads.
        /// </summary>
        volatile bool boReadySend_Gen = false;

        Thread ThreadCheck = null;
        volatile bool boStopCheck = false;
        volatile bool boStartCheck = false;
        /// <summary>
        /// Time of the last request, result or range change; DoCheck measures its 5-second timeout
        /// from here.
        /// </summary>
        DateTime startTime_ = DateTime.Now;


        /// <summary>
        /// While true, the timeout resend in DoCheck is off; onStart enables it only after the
        /// operator prompts have been confirmed.
        /// </summary>
        volatile bool StopAutoVGen = true;
        #region Процедуры

        public void DoCheck()
        {
            // Timeout in seconds; e.g. 5200 ms elapsed gives 5.2 > 5, so a new request is forced
            // even though no result arrived.
            double MAX_TIME_Y_IS = 5;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                // Idles in 20 ms sleeps until onStart sets boStartCheck, and exits once
                // boStopCheck is set.
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50, false);
                    continue;
                }

                TimeSpan sp = DateTime.Now - startTime_;
                if (!StopAutoVGen)
                    if (sp.TotalMilliseconds / 1000 > MAX_TIME_Y_IS)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40, 50, false);
                    continue;
                }

                // The requests go out on the UI thread, and the flag is cleared there first, so
                // one readiness signal produces one pair of 20/45 and 80/45 requests.
                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;
                    ui32_GenSend++;
                    boIzmIn1 = boIzmIn2 = false;
                    SendMsg(20, 45);
                    SendMsg(80, 45);
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                }));
            }
        }
        #endregion
        /// <summary>
        /// Chosen initial state (1–3), set by the radio button handlers.
        /// </summary>
        int bSost = 1;

        private void onStart(object sender, RoutedEventArgs e)
        {
            // Toggles between start and stop; the cancel paths below call this method again so
            // that it runs the stop branch.
            boStart_Stop = !boStart_Stop;
            SendMsg(10003, boStart_Stop ? 901 : 902, NumProverka);
            // перкрасить кнопку
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            btnNext.IsEnabled = boStart_Stop;

            btnSave.IsEnabled = boStart_Stop;
            sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = нач_условия1.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            iCount = 0;
            tb6.IsReadOnly = tb8.IsReadOnly = tb13.IsReadOnly = tb14.IsReadOnly = true;
            lbStep.Visibility = boStart_Stop ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

            if (boStart_Stop)
            {
                SetParamRetom();
                boIzmIn1 = boIzmIn2 = false;
                Iвч = Uizm = double.MinValue;
                // D1_b is the expected input state and D1_e its opposite; e.g. inD1 checked gives
                // D1_b = 1 and D1_e = 0, and cq rejects D1 == 0.
                D1_b = (byte)(inD1.IsChecked == true ? 1 : 0);
                D1_e = (byte)(inD1.IsChecked == true ? 0 : 1);

                D2_b = (byte)(inD2.IsChecked == true ? 1 : 0);
                D2_e = (byte)(inD2.IsChecked == true ? 0 : 1);

                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                // Запуск метода в отдельном потоке
                ThreadCheck = new Thread(this.DoCheck);
                // The thread is started before the operator prompts, but it stays idle until
                // boStartCheck is set true below.
                ThreadCheck.Start();
                // заждём 5 секунд
                double MAX_TIME_Start = 5;
                DateTime p = DateTime.Now;
                // Busy-waits for up to 5 seconds for the thread to report IsAlive, and warns the
                // operator if it never does.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan sp = DateTime.Now - p;
                    if (sp.TotalMilliseconds / 1000 > MAX_TIME_Start)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    // красивые строки
                    dFtek = proc.FullConvertFrom(Param1);
                    Param8 = Param9 = Param10 = Param7 = Param6 = Param5 = Param4 = Param3 = Param2 = Param1 = "не изм.";
                    Param19 = Param18 = Param17 = Param16 = Param15 = Param14 = Param13 = Param12 = Param11 = "не изм.";
                    // Overrides some of the values just assigned: these fields show "не задано",
                    // and the results show "---".
                    Param8 = Param7 = Param6 = Param14 = Param13 = "не задано";
                    Param15 = Param16 = "---";
                    Uout = Umin;
                    UstepK = 0.1;
                    // Cancelling either prompt sets the stop flags, posts a notice on message
                    // 10001, and re-enters onStart to undo the start.
                    if (MessageBoxEx.Show("Нагрузите ПРД на линию, для этого снимите перемычку 'ВН.НАГРУЗКА - ВЧ-ВЫХОД'", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK, 2147483647u) == MessageBoxResult.Cancel)
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ch19 1 проверка прервана пользователем")));
                        onStart(null, null);
                        return;
                    }
                    if (MessageBoxEx.Show("Отключите тестовый сигнал, для этого снимите в цифровом ВЧ блоке перемычку Хупр.2(PF5)", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK, 2147483647u) == MessageBoxResult.Cancel)
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ch19 2 проверка прервана пользователем")));
                        onStart(null, null);
                        return;
                    }
                    // With UstepK = 0.1, UstepM becomes 0.01.
                    UstepM = UstepK / 10.0;
                    StartIn2(1, 2);
                    StartIn1_U(1);
                    iStep = 1;
                    // Step 1 and the loop flags are set last, so measurements begin only after
                    // both inputs have been started.
                    boStartCheck = true;
                    StopAutoVGen = false;
                    
                    
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "проверка не запустилась")));
                    onStart(null, null);
                    return;
                }
            }
            else
            {
                // Step 0 and the stop flags are set first, so ReceiveMsg ignores late readings
                // while the thread and inputs are being shut down.
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn2();
                StopIn1();
                tb6.IsReadOnly = tb8.IsReadOnly = tb13.IsReadOnly = tb14.IsReadOnly = true;
                Param15 = Param16 = "---";
                Iвч = Uout = Uizm = double.MinValue;

                StopAutoVGen = true;
            }
        }
        /// <summary>
        /// While running, mirrors D1/D2 into the checkboxes. At step 1 it lets five calls pass,
        /// then compares D1 and D2 with the rejected values: a mismatch stops the check with a
        /// warning, and a match of the expected states advances to step 2.
        /// </summary>
        void cq()
        {
            if (boStart_Stop)
            {
                inD1.IsChecked = D1 == 1;
            }
            if (boStart_Stop)
            {
                inD2.IsChecked = D2 == 1;
            }
            if (iStep == 1)
            {
                // iCount is reset to 0 in onStart, so the comparison first happens on the sixth
                // call after a start.
                if (iCount < 5) {
                    iCount++;
                    return;
                }
                if (D1 == D1_e || D2 == D2_e)
                {
                    MessageBoxEx.Show("Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, 10000);
                    boReadySend_Gen = false;
                    boReadyRead_Ampl = false;
                    onStart(null, null);
                }
                else iStep = 2;
            }
        }
        public bool boD1 { get; set; }
        public bool boD2 { get; set; }
        volatile byte D1 = 0;
        volatile byte D2 = 0;
        byte D1_b = 0;
        byte D1_e = 0;
        byte D2_b = 0;
        byte D2_e = 0;
        bool boIzmIn1 = false;
        bool boIzmIn2 = false;
        bool boChangePredelU = false;
        bool boChangePredelI = false;
        /// <summary>
        /// Each state handler sets bSost and the expected D1/D2 checkboxes; if a checkbox does not
        /// exist yet, the value goes to boD1/boD2 instead.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null)
                inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null)
                inD2.IsChecked = true;
            else boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null)
                inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null)
                inD2.IsChecked = true;
            else boD2 = true;

        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null)
                inD1.IsChecked = false;
            else boD1 = false;
            if (inD2 != null)
                inD2.IsChecked = true;
            else boD2 = true;

        }
        /// <summary>
        /// Delay counter used by cq before it checks the initial state.
        /// </summary>
        protected byte iCount = 0;
        const byte StepMax = 8;
        /// <summary>
        /// Current step of the procedure: 0 is stopped, 1 is set on start, and onNext and cq
        /// advance it.
        /// </summary>
        private volatile byte iStep = 0;
        private double UstepK = 0;
        private double UstepM = 0;

        /// <summary>
        /// Step transitions run on the dispatcher. Step 1 increments twice, jumping to 3 with
        /// tb6/tb8 unlocked; step 3 locks them again; steps 4 and 7 end the check by calling
        /// onStart. Steps 5–6 do the same for tb13/tb14.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                switch (iStep)
                {
                    default: break;
                    case 1:
                        lbStep.Content = "Измерьте и внесите в соответствующие поля Uпрм и Zк.";
                        MessageBoxEx.Show("Измерьте и внесите в соответствующие поля Uпрм и Zк.\nЗапустите передатчик и нажмите Далее", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, 500000);
                        iStep++;
                        iStep++;
                        tb6.IsReadOnly = false;
                        tb8.IsReadOnly = false;
                        break;

                    case 2:
                        lbStep.Content = "Измерьте и внесите в соответствующие поля Uпрм и Zк.";
                        tb6.IsReadOnly = false;
                        tb8.IsReadOnly = false;
                        iStep++;
                        break;

                    case 3:
                        lbStep.Content = "Расчёт P и А.";
                        tb6.IsReadOnly = true;
                        tb8.IsReadOnly = true;
                        iStep++;
                        break;

                    case 4:
                        lbStep.Content = "";
                        lbStep.Visibility = System.Windows.Visibility.Hidden;
                        onStart(null, null);
                        break;

                    case 5:
                        lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
                        tb13.IsReadOnly = false;
                        tb14.IsReadOnly = false;
                        iStep++;
                        break;

                    case 6:
                        lbStep.Content = "Расчёт P и А.";
                        tb13.IsReadOnly = true;
                        tb14.IsReadOnly = true;
                        iStep++;
                        break;

                    case 7:
                        lbStep.Content = "";
                        lbStep.Visibility = System.Windows.Visibility.Hidden;
                        onStart(null, null);
                        break;
                }

            }));

        }
        #region Сохранение результатов проверки в протокол
        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Copies the computed results and the latest readings into the protocol fields as
            // text; the readings may still be double.MinValue if nothing was measured.
            Param3 = Param15;
            Param4 = Param16;
            Param1 = Iвч.ToString();
            Param2 = Uizm.ToString();
        }
        #endregion
    }
    /// <summary>
    /// Gives a white brush, or blue when value[2] (the step, a byte) equals value[0]+1 and the
    /// integer parameter equals value[1]; e.g. max 3, step 4, current 2 and parameter "2" give
    /// blue.
    /// </summary>
    [ValueConversion(typeof(byte), typeof(Brush))]
    public class StepsToBrushConverter_TB : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush b = System.Windows.Media.Brushes.White;

            try
            {
                // A failed unbox, such as a byte passed where int is expected, or a short array
                // throws here and is caught, leaving the brush white.
                int MaxSteps = (int)value[0];
                int NowSteps = (int)value[1];
                byte iStep = (byte)value[2];

                if (MaxSteps >= 0 && NowSteps >= 0)
                {
                    if (iStep == MaxSteps + 1)
                    {
                        int p;
                        // If the parameter fails to parse, p stays 0, so it matches when NowSteps
                        // is 0.
                        int.TryParse((string)parameter, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out p);
                        if (p == NowSteps) b = System.Windows.Media.Brushes.Blue;
                    }

                }
            }
            catch (Exception ex) { }
            return b;
        }

        /// <summary>
        /// Conversion back is not supported; both overloads return null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
