/*
 * Runs one interactive measurement check in a WPF dialog. The start button (onStart) sets up the
 * instrument inputs and resets the result fields. It then starts both ADCs and sets iStep to 1.
 * Incoming ADC readings arrive through ReceiveMsg, which stores voltage (ADC1) and current (ADC2),
 * auto-adjusts each input's range, and then posts itself a calculation message that writes the
 * power, level, resistance and tolerance strings into Param1–Param7. The operator advances through
 * steps 1–7 with onNext; the last step calls onStart again to stop. DoCheck is a polling loop that
 * pushes generator output on a timeout, sharing the volatile flags below with the UI thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using DrvRetHF64;
using System.Windows.Threading;

using System.Xml.Schema;
using System.Resources;
using System.Windows.Media.TextFormatting;
using System.Runtime.CompilerServices;
using proc_func_const;

namespace R64_PVZ_90
{
    /// <summary>
    /// Логика взаимодействия для check_33.xaml
    /// </summary>
    /// ------------------------------------------- СТАНДАРТНЫЙ ТЕКст для ВСЕХ ПОВЕРОК

    public partial class check_33 : CheckMain
    {
        /// <summary>
        /// DoCheck stops the check once iStep reaches this value; onNext itself only handles steps
        /// 1 to 7.
        /// </summary>
        private const Byte StepMax = 8;

        /// <summary>
        /// Message and command codes used with ReceiveMsg and SendMsg. MSG_CALC_RESULT with
        /// CMD_CALC_RESULT is a message this class sends to itself after every accepted ADC
        /// reading, to recompute the results.
        /// </summary>
        private const long MSG_ADC1_VALUE = 121;
        private const long MSG_ADC2_VALUE = 180;
        private const long MSG_CALC_RESULT = 100000;
        private const long CMD_CALC_RESULT = 105;
        private const long ADC_START_MODE_ID = 56;
        private const long GEN_SEND_ID = 45;

        /// <summary>
        /// Current taken from ADC2 readings. double.MinValue means "not measured yet"; the setter
        /// refreshes tbIвч so the binding shows each new value.
        /// </summary>
        private double _Iвч = double.MinValue;
        public double Iвч
        {
            get { return _Iвч; }
            set
            {
                _Iвч = value;
                proc.UpdateDataFrameworkElement(tbIвч);
            }
        }

        /// <summary>
        /// Voltage taken from ADC1 readings; the setter refreshes tbUizm in the same way as Iвч.
        /// </summary>
        private double _Uizm = double.MinValue;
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
        /// Generator amplitude passed to Out_U_F1_Out1 by DoCheck, which also stops the check once
        /// it leaves [Umin, Umax]; unlike Iвч and Uizm, the setter refreshes no control.
        /// </summary>
        private double _Uout = double.MinValue;
        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; }
        }

        /// <summary>
        /// Parsed from Param1 when the check starts, before Param1 is overwritten with "не изм.",
        /// and sent with Uout to the generator.
        /// </summary>
        private double dFtek;

        /// <summary>
        /// Bounds for Uout; onStart starts at Umin.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

        private volatile byte D1 = 0;
        private volatile byte D2 = 0;

        /// <summary>
        /// Set while ADC1 is switching range so that ADC1 readings arriving during the switch are
        /// ignored instead of triggering another switch.
        /// </summary>
        private bool boChangePredelU = false;
        private bool boChangePredelI = false;
        /// <summary>
        /// Counts CheckStateD1D2 calls at step 1, so the D1/D2 state is judged only after five
        /// calls have passed; onStart resets it.
        /// </summary>
        protected byte iCount = 0;

        /// <summary>
        /// _Start_Stop backs the bound Start_Stop property; boStart_Stop is the flag the handlers
        /// actually test to know whether a check is running.
        /// </summary>
        private bool _Start_Stop = false;
        private volatile bool boStart_Stop = false;

        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;

        /// <summary>
        /// Handshake between DoCheck and the UI thread: boReadySend_Gen asks DoCheck to send the
        /// next generator output, and boReadyRead_Ampl marks that a reading is expected after a
        /// send.
        /// </summary>
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;
        /// <summary>
        /// Time of the last generator send or range change; DoCheck measures its 10 s timeout from
        /// here, so each range change also postpones the next send.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        private Thread ThreadCheck;

        /// <summary>
        /// boStopCheck ends the DoCheck loop for good, while boStartCheck only lets it idle (false)
        /// or work (true).
        /// </summary>
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;

        /// <summary>
        /// While true, DoCheck never triggers a send by timeout; onStart clears it only after all
        /// setup is done.
        /// </summary>
        private volatile bool StopAutoVGen = true;

        /// <summary>
        /// Current procedure step: 0 means stopped, 1–7 are the onNext stages, and StepMax ends the
        /// DoCheck loop. ADC readings are ignored at step 0.
        /// </summary>
        private volatile byte iStep = 0;
        /// <summary>
        /// Set on start to 0.1 and 0.1/10 = 0.01.
        /// </summary>
        private double UstepK = 0.0;
        private double UstepM = 0.0;

        /// <summary>
        /// Expected (_b) and opposite (_e) states of D1 and D2, taken from inD1/inD2 at start. For
        /// example, inD1 checked gives D1_b = 1 and D1_e = 0, so a D1 reading of 0 counts as wrong.
        /// </summary>
        private byte D1_b;
        private byte D1_e;
        private byte D2_b;
        private byte D2_e;

        /// <summary>
        /// The parameter array is allocated before InitializeComponent. The measured values start
        /// at double.MinValue, which the calculation step later clamps to 0.
        /// </summary>
        public check_33()
        {
            _Param = new string[300];
            boD1 = boD2 = false;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Uizm = Uout = Iвч = Double.MinValue;
        }
        private void Check(String value)
        {
        }
        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (Param1 != null) Check(Param1);
        }
        public override String Param1
        {
            get
            {
                String b = base.GetParam(1);
                Check(b);
                return b;
            }

            set
            {
                base.SetParam(1, value);
                Check(value);
            }
        }

        /// <summary>
        /// Initial-state choice (1–3) set by the rb_сост radio buttons.
        /// </summary>
        private int bSost = 1;
        //----------------------------------- КОНСТРУКТОР С ПАРАМЕТРАМИ
        public check_33(proc_func_const.GroupMediator Mediator)
            : this()
        {
            // Runs after the parameterless constructor through this(), so controls already exist
            // when the mediator is attached and Start_Stop refreshes btnStartStop.
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }
        //--------------------------------- ОБРАБОТКА КОМАНД КНОПОК OK И CANCEL
        public override void onOk(Object sender, RoutedEventArgs e)
        {
            // Marks the dialog as accepted both for WPF (DialogResult) and for the base class
            // (Result) before closing.
            DialogResult = Result = true; //Завершить диалот по кнопке ОК
            Close();
        }
        //------------------------------------------ ОТПРАВКА ЗАПРОСОВ
        /***********************************************************/
        public override void ReceiveMsg(Int64 message, Int64 command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message, but this class handles them only while the window
            // is visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) return;
            // Type codes let each handler accept either a raw UInt64 sum or a ready Double in
            // oParam1; a null parameter maps to TypeCode.Empty.
            TypeCode nom1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode nom2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode nom3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            switch (message)
            {
                case MSG_ADC1_VALUE:
                    {
                        // Only RMS results from ADC1 are used; other ADC1 commands fall through to
                        // the end of the method.
                        if (command != proc_func_const.Constants.ADC_RMS_ID) break;

                        // Readings are taken only while running, past step 0, and not during an
                        // ADC1 range switch.
                        if (boE && boStart_Stop && (iStep != 0) && !boChangePredelU)
                        {
                            // Stays at -101234 if oParam1 is null or of another type; being
                            // negative, it is then clamped to 0 by the calculation step.
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                // A UInt64 value is a raw sum that is divided by DIV_RMS_ADC1 and
                                // then square-rooted to give the RMS value.
                                if (nom1 == TypeCode.UInt64) _dU__ = Math.Sqrt((UInt64)oParam1 / proc_func_const.Constants.DIV_RMS_ADC1);
                                if (nom1 == TypeCode.Double) _dU__ = (Double)oParam1;
                            }
                            // Dispatcher.Invoke runs synchronously on the UI thread, so the bound
                            // property, the range switch and the sleep all finish before the
                            // recalculation below is posted.
                            Dispatcher.Invoke(new Action(() =>
                            {

                                Uizm = _dU__;

                                var _Par = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                if (_Par != null && _Par.ADC1.ParamADC.bPredel != null)
                                {
                                    Byte pr;
                                    pr = _Par.ADC1.ParamADC.bPredel.Value;
                                    // CalcPredelAuto decides from the new value whether to switch
                                    // range and returns the new range in pr; the range is switched
                                    // only when it returns true.
                                    if (DrvRetHF64.CorrectParam.CalcPredelAuto(proc_func_const.Constants.ADC1, Uizm, ref pr, proc_func_const.Constants.ADC2_SET_PREDEL, drv)
                                    )
                                    {
                                        startTime_ = DateTime.Now;
                                        // Held true across setting the range, a 500 ms pause and
                                        // restarting ADC1 in mode RETOM_UCH_IN11, so readings
                                        // taken during this window are rejected by the check
                                        // above.
                                        boChangePredelU = true;
                                        SendMsg(proc_func_const.Constants.ADC1, proc_func_const.Constants.ADC_SET_PREDEL_ID, pr, null, null);
                                        proc.ThreadSleep(500, 50);
                                        SendMsg(proc_func_const.Constants.ADC1, ADC_START_MODE_ID, (UInt32)CDrvRetom.Id_Start_Mode.RETOM_UCH_IN11, null, null);
                                        boChangePredelU = false;

                                    }
                                }
                                else
                                {
                                    // With no driver parameters there is no range to adjust. The
                                    // return only leaves the lambda, so the recalculation below
                                    // still runs.
                                    boChangePredelU = false;
                                    return;
                                }
                            }));
                            // Recomputes the results after every accepted voltage reading, passing
                            // through this same method again.
                            ReceiveMsg(MSG_CALC_RESULT, CMD_CALC_RESULT);
                        }
                    }
                    break;
                case MSG_ADC2_VALUE:
                    {
                        if (command != proc_func_const.Constants.ADC_RMS_ID) break;
                        // Unlike ADC1, current readings have no range-switch guard.
                        if (boE && boStart_Stop && (iStep != 0))
                        {
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                if (nom1 == TypeCode.UInt64) _dU__ = Math.Sqrt((UInt64)oParam1 / proc_func_const.Constants.DIV_RMS_ADC2);
                                if (nom1 == TypeCode.Double) _dU__ = (Double)oParam1;
                            }
                            Dispatcher.Invoke(new Action(() =>
                            {

                                Iвч = _dU__;

                                var _Par = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                if (_Par != null && _Par.ADC2.ParamADC.bPredel != null)
                                {
                                    byte pr;
                                    pr = _Par.ADC2.ParamADC.bPredel.Value;
                                    // On a range change, input 2 is restarted through StartIn2
                                    // with the new range pr, followed by a pause and a new ADC2
                                    // start.
                                    if (DrvRetHF64.CorrectParam.CalcPredelAuto(proc_func_const.Constants.ADC2, Iвч, ref pr, proc_func_const.Constants.ADC1_SET_PREDEL, drv)
                                             )
                                    {
                                        startTime_ = DateTime.Now;
                                        StartIn2(pr, (Byte)CDrvRetom.Id_Input2.RETOM_IN2_IWCH, 0, 0, proc_func_const.Constants.CoeffD1D2, true);
                                        proc.ThreadSleep(500, 50);
                                        SendMsg(proc_func_const.Constants.ADC2, proc_func_const.Constants.ADC_START_ID, null, null, null);
                                    }
                                }

                            }));
                            // Recomputes the results after every accepted current reading.
                            ReceiveMsg(MSG_CALC_RESULT, CMD_CALC_RESULT);
                        }
                    }
                    break;
                case MSG_CALC_RESULT:
                    {
                        // Only the self-posted calculation request is handled here.
                        if (command != CMD_CALC_RESULT) break;
                        try
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // NaN, negative and the "not measured" double.MinValue all become
                                // 0, so the strings below never show the sentinel. Because the
                                // setters fire, the text boxes also show 0.
                                if (proc.isNAN(Uizm) || Uizm < 0) Uizm = 0;
                                if (proc.isNAN(Iвч) || Iвч < 0) Iвч = 0;
                                Param2 = Uizm.ToString();
                                Param1 = Iвч.ToString();
                                // Power is U·I. For example, with U = 7.5 and I = 0.1, dP = 0.75,
                                // which is not above 2, so Param5 reads "не в допуске".
                                double dP = Uizm * Iвч;
                                Param3 = dP.ToString();
                                // The level is 10·log10(1000·P), with P passed through
                                // proc.CheckZero at 1e-6 first. For example, dP = 2 gives
                                // 10·log10(2000) ≈ 33.01.
                                double dA = 10 * Math.Log10(1000 * proc.CheckZero(dP, 1e-6));
                                Param4 = dA.ToString();
                                Param5 = dP > 2 ? "в допуске" : "не в допуске";
                                double dR = Uizm / proc.CheckZero(Iвч, 1e-6);
                                Param6 = dR.ToString();
                                // The clamp comes after Param6 is written, so Param6 shows the raw
                                // quotient while the tolerance test uses the clamped value.
                                if (proc.isNAN(dR) || dR < 0) dR = 0;
                                Param7 = (dR >= 50 && dR <= 100) ? "в допуске" : "не в допуске";
                            }));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                    break;
            }

            switch (nom1)
            {
                case TypeCode.Empty: break;
                case TypeCode.Boolean: { }; break;
                case TypeCode.Int64: { Int64 I64_1 = (Int64)oParam1; }; break;
                case TypeCode.Double: { Double D_1 = (Double)oParam1; }; break;
            }
        }

        /*******************************************************/
        //------------------------------------- ПРЕРЫВАНИЕ ДОПОЛНИТЕЛЬНЫХ ПОТОКОВ
        public override void RequestStopAllThread()
        {
            // Setting boStopCheck ends the DoCheck loop. The thread gets up to 100 ms to leave on
            // its own before Abort, and the field is cleared afterwards.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }


        // ------------------------------------------------ СПЕЦИАЛЬНЫЙ ТЕКСТ ДЛЯ КАЖДОЙ ПОВЕРКИ -- ПОЧТИ
        //---------------------------------------- СВОЙСТВО Start_Stop
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                // Writing the field before the update lets btnStartStop read the new value.
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        //--------------------------------------- ЗАПУСК ВСЕЙ ПОВЕРКИ
        public void DoCheck()
        {
            // Seconds without a generator send after which DoCheck forces the next send.
            double _TimeOut = 10.0;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                // Idles in 20 ms sleeps until onStart sets boStartCheck, so the loop can exist
                // before a check is started.
                if (!boStartCheck) proc.ThreadSleep(20, 50, false);
                else
                {

                    // Если ПРОШЛО ВРЕМЯ отсылки --- ОТОСЛАТЬ
                    TimeSpan TMP = DateTime.Now - startTime_;
                    // For example, 10.5 s since startTime_ with StopAutoVGen false requests a send
                    // and drops any pending read.
                    if (!StopAutoVGen && (TMP.TotalMilliseconds / 1000.0) > _TimeOut)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }

                    if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40, 50, false);
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Cleared first so that one request gives exactly one send, even
                            // though the loop keeps polling.
                            boReadySend_Gen = false;

                            // Leaving the voltage range or reaching StepMax stops the check:
                            // onStart toggles back to stopped, and boStopCheck ends this loop.
                            if (Uout > Umax || Uout < Umin || iStep >= StepMax)
                            {
                                onStart(null, null);
                                boStopCheck = true;
                                return;
                            }


                            // Output, notification of ADC2 and the timestamp all happen together
                            // on the UI thread, so the timeout restarts from this send.
                            Out_U_F1_Out1(dFtek, Uout);

                            ui32_GenSend++;
                            SendMsg(proc_func_const.Constants.ADC2, GEN_SEND_ID, null, null, null);
                            ui32_MultSendGet++;
                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }));

                    }
                }
            }
        }
        //-------------------------------------- ОБРАБОТЧИК КНОПКИ ПУСК-СТОП
        private void onStart(Object sender, RoutedEventArgs e)
        {
            // Toggles between start and stop. The button, onNext step 7, DoCheck and
            // CheckStateD1D2 all call it to stop.
            boStart_Stop = !boStart_Stop;
            // Закрыть кнопки Ok и Cancel
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // Ok/Cancel and the setup panels are locked while running; Next is available only
            // while running.
            btnNext.IsEnabled = boStart_Stop;
            sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = нач_условия1.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            iCount = 0;
            tb6.IsReadOnly = true;
            tb7.IsReadOnly = true;
            tb13.IsReadOnly = true;
            tb14.IsReadOnly = true;
            lbStep.Visibility = boStart_Stop ? Visibility.Visible : Visibility.Hidden;

            // The start path resets every flag and counter before enabling anything, so stale
            // state from a previous run cannot trigger a send.
            if (boStart_Stop)
            {
                SetParamRetom(null);
                Iвч = Uizm = double.MinValue;
                // The expected D1/D2 states are fixed from the checkboxes at start time and then
                // compared by CheckStateD1D2.
                D1_b = (Byte)(inD1.IsChecked == true ? 1 : 0);
                D1_e = (Byte)(inD1.IsChecked == true ? 0 : 1);
                D2_b = (Byte)(inD2.IsChecked == true ? 1 : 0);
                D2_e = (Byte)(inD2.IsChecked == true ? 0 : 1);

                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                boStartCheck = false;
                boReadyRead_Ampl = false;
                boReadySend_Gen = false;
                ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;
                // Must run before the parameter reset below, which overwrites Param1 with "не
                // изм.".
                dFtek = proc.FullConvertFrom(Param1);
                Param19 = Param18 = Param17 = Param16 = Param15 = Param14 = Param13 = Param12 = Param11 =
                    Param9 = Param10 = Param8 = Param7 = Param6 = Param5 = Param4 = Param3 = Param2 = Param1 = "не изм.";

                // The generator starts from the lower voltage bound.
                Uout = Umin;

                UstepK = 0.1;
                UstepM = UstepK / 10;
                lbStep.Content = "Запустите передатчик";
                // Both inputs start on range 1 and both ADCs are started before iStep becomes 1,
                // because readings are ignored at step 0.
                StartIn2(1, (byte)CDrvRetom.Id_Input2.RETOM_IN2_IWCH, 0, 0, proc_func_const.Constants.CoeffD1D2, true);
                StartIn1_U(1);
                SendMsg(proc_func_const.Constants.ADC2, proc_func_const.Constants.ADC_START_ID);
                SendMsg(proc_func_const.Constants.ADC1, proc_func_const.Constants.ADC_START_ID);
                // boStartCheck and StopAutoVGen change last, so DoCheck begins timing only once
                // setup is complete.
                iStep = 1;
                boStartCheck = true;
                StopAutoVGen = false;
            }
            else
            {
                // Step 0 and a cleared boStartCheck make ReceiveMsg and DoCheck ignore everything
                // before the inputs are stopped.
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn2();
                StopIn1();
                tb6.IsReadOnly = true;
                tb7.IsReadOnly = true;
                tb13.IsReadOnly = true;
                tb14.IsReadOnly = true;

                // Returns all values to "not measured"; Iвч and Uizm refresh their text boxes.
                Iвч = Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }
        // ------------------------------------------------ ДО СЮДА
        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        /// <summary>
        /// inD1/inD2 can still be null while XAML is loading, so in that case the wanted state is
        /// kept in boD1/boD2. States 1 and 2 set the same D1/D2 values and differ only in bSost.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }

        /// <summary>
        /// State 3 expects D1 open and D2 closed.
        /// </summary>
        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) inD1.IsChecked = false;
            else boD1 = false;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }


        public override void onNext(Object sender, RoutedEventArgs e)
        {
            // Each press moves one stage ahead. Even steps 2 and 5 unlock the manual-entry boxes
            // and steps 3 and 6 lock them again; step 7 does not advance but stops the check.
            switch (iStep)
            {
                case 1://Соберите схему без ФП. 
                    lbStep.Content = "Соберите схему без ФП.";
                    proc_func_const.MessageBoxEx.Show(this, "Соберите схему без ФП.\nЗатем измерьте и внесите в соответствующие поля Uн и Rн.\nЗапустите передатчик и нажмите Далее", "Внимание !!!",
                     MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, proc_func_const.Constants.DEL_MSG_BOX, false);
                    iStep++;
                    break;
                case 2:
                    lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
                    tb6.IsReadOnly = false; tb7.IsReadOnly = false;
                    iStep++;
                    break;
                case 3:
                    lbStep.Content = "Расчёт P и А.";
                    tb6.IsReadOnly = true; tb7.IsReadOnly = true;
                    iStep++;
                    break;
                case 4:
                    // iStep is advanced before the message box, unlike step 1.
                    iStep++;
                    lbStep.Content = "Соберите схему с ФП.";
                    proc_func_const.MessageBoxEx.Show(this, "Соберите схему c ФП.\nЗатем измерьте и внесите в соответствующие поля Uн и Rн.\nЗапустите передатчик и нажмите Далее", "Внимание !!!",
                     MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, proc_func_const.Constants.DEL_MSG_BOX, false);
                    break;
                case 5:
                    lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
                    tb13.IsReadOnly = false; tb14.IsReadOnly = false;
                    iStep++;
                    break;
                case 6:
                    lbStep.Content = "Расчёт P и А.";
                    tb13.IsReadOnly = true; tb14.IsReadOnly = true;
                    iStep++;
                    break;
                case 7:
                    lbStep.Content = "";
                    lbStep.Visibility = Visibility.Hidden;
                    // Ends the procedure through the same stop path as the button.
                    onStart(null, null);
                    break;

            }
        }
        private void CheckStateD1D2()
        {
            // While running, the checkboxes mirror the measured D1/D2 states.
            if (boStart_Stop) inD1.IsChecked = D1 == 1;
            if (boStart_Stop) inD2.IsChecked = D2 == 1;

            if (iStep == 1)
            {
                // The first five calls at step 1 only count; the sixth call (iCount = 5) performs
                // the comparison.
                if (iCount < 5)
                {
                    iCount++;
                    return;
                }
                // D1_e/D2_e are the opposite of the expected states, so either input matching its
                // opposite value means the start state is wrong.
                if ((D1 == D1_e) || (D2 == D2_e))
                {
                    proc_func_const.MessageBoxEx.Show("Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!",
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000, false);
                    // Pending send and read requests are cleared before stopping, so DoCheck does
                    // not act on them.
                    boReadySend_Gen = boReadyRead_Ampl = false;
                    onStart(null, null);
                    return;
                }
                // A correct initial state moves the procedure to step 2 without pressing Next.
                iStep = 2;
            }
        }
    }
}
