/*
 * Runs an operator-guided measurement check in a WPF window. Pressing start (onStart) resets the
 * parameters, records the expected D1/D2 states and starts ADC1 and the first output; onNext then
 * walks iStep through prompts that unlock or lock the operator's entry fields. Readings arrive
 * through ReceiveMsg from two ADC boards: each is shown as Uizm or Iвч, may trigger an automatic
 * range change on its ADC, and then re-enters ReceiveMsg with message 100000/105 so that step 4 or
 * 7 recomputes power and level values into the Param fields. DoCheck is a loop that shares
 * volatile flags and startTime_ with these handlers: it sends a generator value and requests an
 * ADC2 measurement whenever boReadySend_Gen is set, and it stops the check once Uout leaves
 * Umin..Umax or iStep reaches StepMax. Pressing start again, or reaching a final step, stops the
 * loop and turns the outputs off.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using proc_func_const;

namespace R64_PVZL
{
    public partial class check_34_2 : CheckMain
    {
        /// <summary>The wait step of proc.ThreadSleep in this check (ms; other checks pass 50 there).</summary>
        private const int ThreadCm = 50;

        #region Значения для проверки

        // Шаг изменения уровня
        private const byte StepMax = 8;
        /// <summary>
        /// Значение из поля вредного сигнала
        /// </summary>
        public double Iвч { get { return _Iвч; } set { _Iвч = value; proc.UpdateDataFrameworkElement(tbIвч); } }
        private double _Iвч;

        /// <summary>
        /// Измеренное значение выходного
        /// </summary>
        public double Uizm { get { return _Uizm; } set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } }
        private double _Uizm;

        /// <summary>
        /// Output level that DoCheck passes to Out_U_F1_Out1 and checks against Umin..Umax before
        /// every send; unlike Iвч and Uizm, its setter refreshes no control.
        /// </summary>
        public double Uout { get { return _Uout; } set { _Uout = value; } }
        private double _Uout;

        /// <summary>
        /// Parsed from Param1 when the check starts, before Param1 is reset to "не изм.", and
        /// passed as the first argument of every Out_U_F1_Out1 call in DoCheck.
        /// </summary>
        private double dFtek;

        /// <summary>
        /// Диапазоны для значения из поля равномерной помехи
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        /// <summary>
        /// DoCheck ends the check as soon as Uout lies outside Umin..Umax; onStart begins each run
        /// at Uout = Umin.
        /// </summary>
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

        /// <summary>
        /// Time of the last generator send or automatic range change. DoCheck forces a new send
        /// only after more than 10 s have passed since this moment, so each range change postpones
        /// the next send.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;

        /// <summary>
        /// While this is true, DoCheck never forces a send by timeout; onStart keeps it true during
        /// the reset and clears it only after iStep is 1 and boStartCheck is set.
        /// </summary>
        private volatile bool StopAutoVGen = true;

        // Текущее состояние входов D1 и D2
        private volatile byte D1;
        /// <summary>
        /// CheckInputState mirrors D1 and D2 into inD1/inD2 while the check runs and compares them
        /// with D1_e/D2_e at step 1.
        /// </summary>
        private volatile byte D2;

        // Флаги смены предела измерения
        private bool boChangePredelU;
        private bool boChangePredelI;

        #endregion

        #region Конструкторы

        /// <summary>
        /// The measured values are assigned only after InitializeComponent, because the Uizm and
        /// Iвч setters refresh tbUizm and tbIвч, which InitializeComponent creates. double.MinValue
        /// is what these values hold whenever nothing has been measured, here and again on start
        /// and stop.
        /// </summary>
        public check_34_2()
        {
            // Создадим стринги для входов и выходов
            // Заданные протоколом
            _Param = new string[300];
            boD1 = boD2 = false;

            InitializeComponent();
            Uizm = Uout = Iвч = double.MinValue;
        }

        void Check(string value) { }

        /// <summary>
        /// Every call runs Check on Param1, and reading Param1 runs Check once more through its
        /// getter.
        /// </summary>
        public override void SetParam(PVZL_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (Param1 != null)
                Check(Param1);
        }

        /// <summary>
        /// Maps to slot 1 of the parameter array. It is read once at start into dFtek and
        /// overwritten with Iвч at step 4.
        /// </summary>
        public override string Param1
        {
            get
            {
                var sOut = GetParam(1);
                Check(sOut);
                return sOut;
            }
            set
            {
                SetParam(1, value);
                Check(value);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before SetMediator runs,
        /// then marks the check as stopped; assigning Start_Stop also refreshes btnStartStop.
        /// </summary>
        public check_34_2(GroupMediator Mediator)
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

        #endregion

        #region Обработка сообщений

        /// <summary>
        /// Runs the base handling first. ADC1 readings (C_PLATA_21) become Uizm, ADC2 readings
        /// (C_PLATA_42) become Iвч, and message 100000 with command 105 recomputes the current
        /// step's results. All UI work is done through Dispatcher.Invoke, which is synchronous, so
        /// the caller waits until it finishes.
        /// </summary>
        public override void ReceiveMsg(
            long message, long command = 0,
            Object oParam1 = null, Object oParam2 = null, Object oParam3 = null,
            Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Дополнительную обработку входящих сообщений делаем только при полностью созданом окне
            if (!boE)
                return;

            // Computed once for the whole switch; a null first parameter gives TypeCode.Empty,
            // which leaves the reading at -101234 below.
            var _tp1_ = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case proc_func_const.Constants.C_PLATA_21:
                    // Пришли данные со входа АЦП1/АЦП2 
                    if (command == Constants.C_paramADC_GMP)
                    {
                        // The reading is dropped before start, after stop (iStep is 0 then) and
                        // while an ADC1 range change is in progress.
                        if (!boE || !boStart_Stop || iStep == 0 || boChangePredelU) return;
                        
                        // Получили сообщение об окончании работы команды
                        double _dU__ = -101234;
                        if (oParam1 != null)
                        {
                            if (_tp1_ == TypeCode.UInt64)
                            {
                                var d = (UInt64)oParam1;
                                // A UInt64 payload becomes an RMS value as the square root of the
                                // payload divided by a board divisor; message is C_PLATA_21 in
                                // this branch, so DIV_RMS_ADC1 is always used. For example, a
                                // quotient of 4.0 gives Uizm = 2.0. A Double payload is taken as
                                // is, and any other type keeps -101234.
                                _dU__ = Math.Sqrt(d / (message == Constants.C_PLATA_21 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }

                            if (_tp1_ == TypeCode.Double)
                                _dU__ = (Double)oParam1;
                        }
                        // Поставим работу в поток -> эта команда нас раздуплит только по окончании
                        Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    // Передаем в поле
                                    Uizm = _dU__;
                                    // Пробегаем по предельному напряжению
                                    DrvRetHF64.RetomHF64_Parameters par = ((DrvRetHF64.CDrvRetom) drv)._RetomHF64_Parameters_;
                                    if (par != null)
                                    {
                                        if (par.ADC1.ParamADC.bPredel.HasValue)
                                        {
                                            byte _bU__ = par.ADC1.ParamADC.bPredel.Value;
                                            // CalcPredelAuto receives the current ADC1 range and
                                            // the new reading; the range is changed only when it
                                            // returns true with the range to apply in _bU__.
                                            if (DrvRetHF64.CorrectParam.CalcPredelAuto(
                                                proc_func_const.Constants.C_paramADC,
                                                Uizm,
                                                ref _bU__, proc_func_const.Constants.UPR_COMMON, drv))
                                            {
                                                // Resetting the timer postpones DoCheck's timed
                                                // generator send by another 10 s.
                                                startTime_ = DateTime.Now;
                                                // While this flag is set, ADC1 readings return early
                                                // at the top of this branch; it is cleared after
                                                // ADC1 has been restarted.
                                                boChangePredelU = true;
                                                SendMsg(proc_func_const.Constants.C_paramADC, proc_func_const.Constants.C_setPredel, _bU__);
                                                // Waits IntervalCorrectionADC1 in steps of ThreadCm
                                                // after setting the new range and before restarting
                                                // ADC1.
                                                proc.ThreadSleep(
                                                    (int)proc_func_const.Constants.IntervalCorrectionADC1,
                                                    ThreadCm, true);
                                                // Перезапустим АЦП -> обновление напряжения, после выставления предела
                                                SendMsg(
                                                    Constants.C_paramADC,
                                                    proc_func_const.Constants.C_ReStart_one,
                                                    (uint)proc_func_const.TargetBit.ADC1);
                                                boChangePredelU = false;
                                            }
                                        }
                                        else
                                        {
                                            // There is no stored range or there are no driver
                                            // parameters, so nothing is changed and the flag stays
                                            // clear.
                                            boChangePredelU = false;
                                        }
                                    }
                                    else
                                    {
                                        boChangePredelU = false;
                                    }
                                }
                                )
                            );
                        // Passes the new reading straight to the recalculation case below, so the
                        // results at step 4 or 7 follow every reading.
                        ReceiveMsg(100000, 105);
                        break;
                    }
                    break;
                    // Пришли данные со входа АЦП2
                case proc_func_const.Constants.C_PLATA_42:
                    // Пришли данные со входа АЦП1/АЦП2 
                    if (command == Constants.C_paramADC_GMP)
                    {
                        // Unlike the ADC1 branch, this one has no range-change flag; readings are
                        // dropped only before start and after stop.
                        if (boE && boStart_Stop && iStep > 0)
                        {
                            // Получили сообщение об окончании работы команды
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                if (_tp1_ == TypeCode.UInt64)
                                {
                                    var d = (UInt64)oParam1;
                                    // message is C_PLATA_42 here, so the ternary always picks
                                    // DIV_RMS_ADC2.
                                    _dU__ = Math.Sqrt(d / (message == Constants.C_PLATA_21 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }

                                if (_tp1_ == TypeCode.Double)
                                    _dU__ = (Double)oParam1;
                            }
                            // Поставим работу в поток -> эта команда нас раздуплит только по окончании
                            Dispatcher.Invoke(
                                new Action(
                                    delegate
                                    {
                                        // Передаем в поле
                                        Iвч = _dU__;
                                        // Пробегаем по предельному напряжению
                                        DrvRetHF64.RetomHF64_Parameters par = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                        if (par != null &&
                                            par.ADC2.ParamADC.bPredel.HasValue)
                                        {
                                            byte _bU__ = par.ADC2.ParamADC.bPredel.Value;
                                            // Uses the same automatic range selection as ADC1, but
                                            // on ADC2 with UPR_ADC2. The new range is applied
                                            // through StartIn2 instead of a set-range message, and
                                            // ADC2 is restarted with C_START after the wait.
                                            if (DrvRetHF64.CorrectParam.CalcPredelAuto(
                                                proc_func_const.Constants.C_paramADC_2,
                                                Iвч,
                                                ref _bU__, proc_func_const.Constants.UPR_ADC2, drv))
                                            {
                                                // Postpones DoCheck's timed send by 10 s, as in the
                                                // ADC1 branch.
                                                startTime_ = DateTime.Now;
                                                StartIn2(
                                                    _bU__,
                                                    (byte)proc_func_const.Constants.UPR_ADC2, 0, 0, 3, true);
                                                proc.ThreadSleep(
                                                    (int)proc_func_const.Constants.IntervalCorrectionADC1,
                                                    ThreadCm, true);
                                                // Перезапустим второй АЦП -> обновление напряжения, после выставления предела
                                                SendMsg(
                                                    proc_func_const.Constants.C_paramADC_2,
                                                    proc_func_const.Constants.C_START);
                                            }
                                        }
                                    }
                                    )
                                );
                            ReceiveMsg(100000, 105);
                            break;
                        }
                    }
                    break;
                // Internal message posted by both ADC branches; only command 105 is handled, and
                // only iStep 4 and 7 produce results.
                case 100000:
                    // Пересчёт расчётных значений по измеренным
                    if (command != 105)
                        break;
                    try
                    {
                        Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    switch (iStep)
                                    {
                                        case 4:
                                        {
                                            // Param1 and Param2 are reused here for the measured
                                            // Iвч and Uizm.
                                            Param2 = Uizm.ToString();
                                            Param1 = Iвч.ToString();
                                            // Step 4 multiplies the operator's entries Param6 and
                                            // Param7 into p and divides Uizm squared by Param8 to
                                            // get pZ; the level is a = 10·log10(p / pZ), with the
                                            // divisors and the log argument passed through
                                            // proc.CheckZero. Example: Param6 = 10 and Param7 =
                                            // 0.5 give p = 5; Uizm = 5 and Param8 = 75 give pZ ≈
                                            // 0.333; a = 10·log10(15) ≈ 11.76.
                                            double u = proc.FullConvertFrom(Param6);
                                            double i = proc.FullConvertFrom(Param7);
                                            double p = u * i;
                                            Param3 = p.ToString();
                                            double z = proc.FullConvertFrom(Param8);
                                            double pZ = Uizm * Uizm / proc.CheckZero(z, 1e-06);
                                            Param4 = pZ.ToString();
                                            double a = 10 * Math.Log10(proc.CheckZero(p / proc.CheckZero(pZ, 1e-06), 1e-06));
                                            Param5 = a.ToString();
                                            break;
                                        }
                                        case 7:
                                        {
                                            Param9 = Uizm.ToString();
                                            // Param8 holds the step-4 entry used for pZ; at step 7
                                            // it is overwritten with Iвч.
                                            Param8 = Iвч.ToString();
                                            // Step 7 takes p directly from the two measurements
                                            // and compares it with pN = uN²/rN, built from Param13
                                            // and Param14. Example: Uizm = 4 and Iвч = 0.5 give p
                                            // = 2; uN = 2 and rN = 4 give pN = 1; a = 10·log10(2)
                                            // ≈ 3.01.
                                            double p = Uizm * Iвч;
                                            Param10 = p.ToString();
                                            double uN = proc.FullConvertFrom(Param13);
                                            double rN = proc.FullConvertFrom(Param14);
                                            double pN = uN * uN / proc.CheckZero(rN, 1e-06);
                                            Param11 = pN.ToString();
                                            double a = 10 * Math.Log10(proc.CheckZero(p / proc.CheckZero(pN, 1e-06), 1e-06));
                                            Param12 = a.ToString();
                                            break;
                                        }
                                    }
                                }
                                )
                            );
                    }
                    catch (Exception ex)
                    {
                        // An exception raised in the delegate comes back through Dispatcher.Invoke
                        // and is only written to the console; the check keeps running.
                        Console.WriteLine(ex);
                    }
                    break;
            }
        }

        #endregion

        #region Для компиляции 

        /// <summary>
        /// Sets the stop flag first so that DoCheck can leave its loop by itself, waits up to 100
        /// ms for the thread, then aborts it and drops the reference. If no thread is stored, only
        /// the flag changes.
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

        #endregion

        #region Доп. методы, св-ва

        /// <summary>
        /// The setter also refreshes btnStartStop; onStart writes _Start_Stop directly and sets
        /// btnStartStop.IsChecked itself.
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
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        private bool _Start_Stop;
        /// <summary>
        /// Флаг проверка начата, только для окна
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// Counts CheckInputState calls at step 1 before the D1/D2 comparison; onStart resets it to
        /// 0 on every toggle.
        /// </summary>
        protected byte iCount;

        /// <summary>
        /// Поток управления
        /// </summary>
        private Thread ThreadCheck;
        /// <summary>
        /// Флаг остановки потока, если нет флага, то при запуске команды меняем параметр у
        /// уже запущеного потока
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// Флаг запуска потока
        /// </summary>
        private volatile bool boStartCheck;
        /// <summary>
        /// Количество посланных команд установки значения
        /// </summary>
        private volatile uint ui32_GenSend;
        /// <summary>
        /// Количество полученые команд измерения после установки значения из g2
        /// </summary>
        private volatile UInt32 ui32_MultGet;
        /// <summary>
        /// Количество ответов измерений на одно установку значения
        /// </summary>
        private volatile UInt32 ui32_MultSendGet;
        /// <summary>
        /// Флаг готовности и возможности считывания с входа напряжения
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// Флаг готовности установки нового значения у задатчика
        /// </summary>
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// Step of the check: 0 when stopped, 1 after start, and then advanced by onNext and
        /// CheckInputState. ReceiveMsg uses it to accept or drop readings and to choose the result
        /// formulas; DoCheck stops at StepMax.
        /// </summary>
        private volatile byte iStep;
        private Double UstepK;
        private Double UstepM;
        // Начальное состояние входов#D1 и #D2
        private byte D1_b, D1_e;
        /// <summary>
        /// Expected (_b) and opposite (_e) levels of D1 and D2, taken from inD1/inD2 when the check
        /// starts; CheckInputState treats a reading equal to the _e value as a mismatch.
        /// </summary>
        private byte D2_b, D2_e;

        /// <summary>
        /// Loops until boStopCheck is set. It idles in 20 ms sleeps until boStartCheck is set, then
        /// in 40 ms sleeps until boReadySend_Gen is set, and performs each send inside
        /// Dispatcher.Invoke on the UI thread.
        /// </summary>
        public void DoCheck()  // Основное задание проверки
        {
            // time in seconds
            Double timeForGeneratorStep = 10;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    // Надо подождать
                    proc.ThreadSleep(20, ThreadCm, false);
                    continue;
                }

                TimeSpan t = DateTime.Now - startTime_;
                // After more than timeForGeneratorStep seconds without a send or range change, a
                // send is forced and any pending read is cancelled. Example: with startTime_ 10.5
                // s ago, 10500 / 1000.0 = 10.5 > 10, so the flag is set.
                if (!StopAutoVGen && t.TotalMilliseconds / 1000.0 > timeForGeneratorStep)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                // Задаем значения или ждем
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40, ThreadCm, false);
                    continue;
                }
                
                // Общая задача одна -> выдам значение, получаем ответ, 
                // в потоке окна обработки изменили Uadc -> исправляем положение, 
                // изменился предел -> перезапустили -> установим флаг Uadc измерено
                Dispatcher.Invoke(new Action(delegate
                    {
                        // Cleared first so that each ready signal produces at most one send.
                        boReadySend_Gen = false;
                        // Leaving Umin..Umax or reaching StepMax (8) ends the check. onStart
                        // toggles the running state off, and boStopCheck ends this loop once the
                        // delegate returns.
                        if (Uout > Umax || Uout < Umin || iStep >= StepMax)
                        {
                            onStart(null, null);
                            boStopCheck = true;
                            return;
                        }

                        // Надо установить значения
                        Out_U_F1_Out1(dFtek, Uout, 0);
                        // ui32_GenSend counts generator sends, and ui32_MultSendGet counts the
                        // command-45 requests sent to C_paramADC_2 right after each send; onStart
                        // resets both.
                        ui32_GenSend++;
                        SendMsg(
                            proc_func_const.Constants.C_paramADC_2, 45);
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        // Restarts the 10 s timeout from this send.
                        startTime_ = DateTime.Now;
                    }));
            }
        }

        /// <summary>
        /// Состояние входа D1 - устройства 
        /// </summary>
        public bool boD1 { get; set; }

        /// <summary>
        /// Состояние входа D2 - устройства
        /// </summary>
        public bool boD2 { get; set; }

        /// <summary>
        /// Toggles between running and stopped. Besides the button, it is called by onNext at steps
        /// 4 and 7, by DoCheck at the end of the range and by CheckInputState on a D1/D2 mismatch.
        /// Buttons and the setup panels are locked while the check runs.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            // Reports the new state together with NumProverka to C_PLATA_3: C_START when starting,
            // C_STOP when stopping.
            SendMsg(
                proc_func_const.Constants.C_PLATA_3, boStart_Stop ? proc_func_const.Constants.C_START : proc_func_const.Constants.C_STOP,
                NumProverka);

            // Режим проверки - нельзя закрывать и выходить по Ok
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop; btnNext.IsEnabled = boStart_Stop;

            // Перемычка устройства
            sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = нач_условия1.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;


            btnStartStop.IsChecked = boStart_Stop;

            iCount = 0;

            // Модификация полей
            tb6.IsReadOnly = true; tb7.IsReadOnly = true; tb8.IsReadOnly = true;
            tb13.IsReadOnly = true; tb14.IsReadOnly = true;


            lbStep.Visibility = boStart_Stop ? Visibility.Visible : Visibility.Hidden;

            // Проверку запускаем или останавливаем
            if (boStart_Stop)
            {
                SetParamRetom(null);

                Iвч = Uizm = double.MinValue;

                // Начальное состояние входов
                D1_b = inD1.IsChecked == true ? (byte)1 : (byte)0;
                // The _e value is the opposite of the expected one; for example, a checked inD1
                // gives D1_b = 1 and D1_e = 0.
                D1_e = inD1.IsChecked == true ? (byte)0 : (byte)1;
                D2_b = inD2.IsChecked == true ? (byte)1 : (byte)0;
                D2_e = inD2.IsChecked == true ? (byte)0 : (byte)1;

                // Timed sends stay disabled until the reset below is complete; StopAutoVGen is
                // cleared only at the end of the start sequence.
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                boStartCheck = false;
                boReadyRead_Ampl = false;
                boReadySend_Gen = false;

                ui32_GenSend = 0;
                ui32_MultGet = 0;
                ui32_MultSendGet = 0;

                // Must run before the parameters are reset below, because Param1 is overwritten
                // with "не изм.".
                dFtek = proc.FullConvertFrom(Param1);
                Param1 = Param2 = Param3 = Param4 = Param5 =
                    Param6 = Param7 = Param8 = Param9 = Param10 = "не изм.";
                Param11 = Param12 = Param13 = Param14 = Param15
                    = Param16 = Param17 = Param18 = Param19 = "не изм.";
                // The fields the operator fills in (Param6–8, Param13 and Param14) are marked "не
                // задано" instead.
                Param13 = Param14 = Param6 = Param7 = Param8 = "не задано";
                Uout = Umin;

                UstepK = 0.1;
                UstepM = UstepK / 10;

                // Включить ФКИП на значении = 1
                StartIn1_U((byte)1, (byte)0, 3);

                SendMsg(proc_func_const.Constants.C_paramADC, proc_func_const.Constants.C_START);

                // The check goes live only here, after every reset, and the onNext call that
                // follows shows the step-1 prompt.
                iStep = 1;
                boStartCheck = true;
                StopAutoVGen = false;

                // Нажмем далее
                onNext(null, null);
            }
            else
            {
                // Принудительно остановим работий поток
                iStep = 0;
                // With iStep at 0, ReceiveMsg drops any ADC reading that arrives after stopping.
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();

                // Выключить задатчик
                StopIn2(); StopIn1(); // Выключить задатчик

                tb6.IsReadOnly = true; tb8.IsReadOnly = true; tb7.IsReadOnly = true;
                tb13.IsReadOnly = true; tb14.IsReadOnly = true;
                Iвч = Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }

        /// <summary>
        /// Initial-state option from 1 to 3, set by the three radio handlers.
        /// </summary>
        int bSost = 1;

        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            // If inD1 or inD2 is still null, for example while the XAML is being loaded, the state
            // is stored in boD1 or boD2 instead.
            if (inD1 != null) inD1.IsChecked = true; else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true; else boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) inD1.IsChecked = true; else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true; else boD2 = true;
        }

        /// <summary>
        /// Option 3 expects D1 off and D2 on; options 1 and 2 expect both inputs on.
        /// </summary>
        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) inD1.IsChecked = false; else boD1 = false;
            if (inD2 != null) inD2.IsChecked = true; else boD2 = true;
        }

        /// <summary>
        /// Advances the operator prompts by iStep. Case 1 increments twice, so the next press runs
        /// case 3. Steps 4 and 7 hide the prompt and call onStart, which stops the check because a
        /// non-zero iStep is set only while it runs.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            switch (iStep)
            {
                case 1:
                    lbStep.Content =
                        "Измерьте и внесите в соответствующие поля Uпрд, Iпрд и Zк.";
                    MessageBoxEx.Show(
                        this,
                        "Измерьте и внесите в соответствующие поля Uпрд, Iпрд и Zк." +
                        "\nЗапустите передатчик и нажмите Далее",
                        "Внимание !!!", MessageBoxButton.OK,
                        MessageBoxImage.Error, MessageBoxResult.OK, 500000, false);
                    iStep++;

                    // Fields 6–8 become editable so the operator can enter the values the prompt
                    // asks for.
                    tb6.IsReadOnly = false; tb7.IsReadOnly = false; tb8.IsReadOnly = false;
                    iStep++;
                    break;
                case 2:
                    lbStep.Content =
                        "Измерьте и внесите в соответствующие поля Uпрд, Iпрд и Zк.";
                    tb6.IsReadOnly = false; tb7.IsReadOnly = false; tb8.IsReadOnly = false;
                    iStep++;
                    break;
                case 3:
                    lbStep.Content =
                       "Расчёт P и А.";
                    // Locks the entries; with iStep now 4, every ADC reading recomputes P and A
                    // from them through message 100000.
                    tb6.IsReadOnly = true; tb7.IsReadOnly = true; tb8.IsReadOnly = true;
                    iStep++;
                    break;
                case 4:
                    lbStep.Content =
                        ""; lbStep.Visibility = Visibility.Hidden;
                    onStart(null, null);
                    break;
                case 5:
                    lbStep.Content =
                        "Измерьте и внесите в соответствующие поля Uн и Rн.";
                    // Fields 13 and 14 become editable for the Uн and Rн entries used by the
                    // step-7 formulas.
                    tb13.IsReadOnly = false;tb14.IsReadOnly = false;
                    iStep++;
                    break;
                case 6:
                    lbStep.Content =
                       "Расчёт P и А.";
                    // With iStep now 7, every reading recomputes the step-7 results.
                    tb13.IsReadOnly = true;tb14.IsReadOnly = true;
                    iStep++;
                    break;
                case 7:
                    lbStep.Content =
                        ""; lbStep.Visibility = Visibility.Hidden;
                    onStart(null, null);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// While the check runs, mirrors D1/D2 into inD1/inD2. At step 1 it also validates the
        /// initial input state: the first five calls only count up iCount, and the sixth compares
        /// D1 and D2 with their opposite levels D1_e and D2_e. A match stops the check with a
        /// message; otherwise iStep becomes 2.
        /// </summary>
        private void CheckInputState()
        {
            // Состояние входов контролируем всегда при проверке
            if (boStart_Stop)
                inD1.IsChecked = D1 == 1 ? true : false;

            if (boStart_Stop)
                inD2.IsChecked = D2 == 1 ? true : false;

            if (iStep == 1)
            {
                // Етап первый
                // Установить и контролировать начальное состояние D1 и D2 -> не изменилось
                if (iCount < 5)
                {
                    // нужно сделать небольшую задержку
                    iCount++;
                    return;
                }
                else
                {
                    // если за время не успело установится
                    if (D1 == D1_e || D2 == D2_e)
                    {
                        // Начальное состояние D1 и(или) D2 отличается от заданного
                        MessageBoxEx.Show(
                            "Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error, MessageBoxResult.OK, 10000, false);
                        boReadySend_Gen = false;
                        boReadyRead_Ampl = false;
                        onStart(null, null);
                        return;
                    }
                }
                // Reached only when neither input equals its _e value, so both are in the expected
                // state.
                iStep = 2;
            }
        }
    }
}
