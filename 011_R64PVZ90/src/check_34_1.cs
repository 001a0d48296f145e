/*
 * Runs an operator-guided measurement check in a window, step by step. onStart turns the check on
 * or off. On start it resets the flags, counters, readings and result fields, starts both input
 * channels and enters step 1 through onNext; after that, each press of Next moves iStep on.
 * ReceiveMsg stores ADC1 readings in Uizm and ADC2 readings in Iвч on the UI thread, and changes
 * an ADC range when CorrectParam.CalcPredelAuto asks for it. It then calls itself with message
 * 100000, which recomputes power and attenuation at steps 4 and 7. DoCheck is a polling loop that,
 * every 10 s, sends Uout to the generator through the dispatcher, and stops the check when Uout or
 * iStep goes out of range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using proc_func_const;
using DrvRetHF64;

namespace R64_PVZ_90
{
    /// <summary>
    /// Логика взаимодействия для check_34_1.xaml
    /// </summary>
    public partial class check_34_1 : CheckMain
    {
        #region New10
        /// <summary>
        /// Double.MinValue is the reset value, written here, in the constructor, and on both start
        /// and stop in onStart. The setter refreshes tbIвч through proc.UpdateDataFrameworkElement,
        /// which is why the ADC handlers assign it inside Dispatcher.Invoke.
        /// </summary>
        private double _Iвч = Double.MinValue;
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
        /// Latest ADC1 reading. Besides being shown in tbUizm, it is the value CalcPredelAuto uses
        /// to pick the ADC1 range, and it feeds both result formulas in the message 100000 handler.
        /// </summary>
        private double _Uizm = Double.MinValue;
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
        /// Parsed from Param1 in onStart before Param1 is overwritten with placeholder text. It is
        /// then passed as the first argument of Out_U_F1_Out1 on every generator send in DoCheck.
        /// </summary>
        private double dFtek;

        /// <summary>
        /// Generator output level; unlike Iвч and Uizm, its setter refreshes no control. onStart
        /// sets it to Umin when a check starts and to Double.MinValue when it stops.
        /// </summary>
        private double _Uout = Double.MinValue;
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
            }
        }

        /// <summary>
        /// Bounds that DoCheck tests before every generator send; a Uout outside Umin..Umax ends
        /// the check instead of being sent.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;//B

        /// <summary>
        /// Current input states. While a check runs, CheckD1D2State shows them on inD1/inD2, where
        /// 1 means checked, and at step 1 it compares them with D1_e/D2_e.
        /// </summary>
        private volatile byte D1, D2;
        /// <summary>
        /// boChangePredelU is true only while the ADC1 handler is switching range, and an ADC1
        /// reading that arrives in that window is skipped.
        /// </summary>
        private bool boChangePredelU, boChangePredelI;
        //------------

        protected byte iCount;

        /// <summary>
        /// Режим работы
        /// </summary>
        private bool _Start_Stop = false;
        /// <summary>
        /// True while a check runs. Only onStart toggles it, and both ADC handlers ignore readings
        /// while it is false. onStart copies it into _Start_Stop and btnStartStop.IsChecked.
        /// </summary>
        private volatile bool boStart_Stop = false;
        /// <summary>
        /// Send and request counters. DoCheck adds one to ui32_GenSend and ui32_MultSendGet on each
        /// send, and onStart zeroes all three when a check starts.
        /// </summary>
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        /// <summary>
        /// Handshake with DoCheck. The 10 s timeout raises boReadySend_Gen, which the UI-thread
        /// send clears before sending; boReadyRead_Ampl is then raised. onStart and the D1/D2 check
        /// clear both.
        /// </summary>
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;

        /// <summary>
        /// Time base of the DoCheck timeout. Every generator send and every ADC range change resets
        /// it, so a range change pushes the next send back by the full interval.
        /// </summary>
        private System.DateTime startTime_ = System.DateTime.Now;

        /// <summary>
        /// Worker thread handle; RequestStopAllThread joins it, aborts it and sets it to null.
        /// </summary>
        private System.Threading.Thread ThreadCheck = null;
        /// <summary>
        /// boStopCheck ends the DoCheck loop, boStartCheck lets the loop leave its idle wait, and
        /// StopAutoVGen (while true) keeps the timeout from raising boReadySend_Gen. onStart sets
        /// all three on both start and stop.
        /// </summary>
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;
        private volatile bool StopAutoVGen = true;

        /// <summary>
        /// DoCheck ends the check once iStep reaches StepMax; onNext moves iStep within 0..7.
        /// </summary>
        private const byte StepMax = 8;
        private volatile byte iStep = 0;
        /// <summary>
        /// Set to 1, 2 or 3 by the three radio-button handlers.
        /// </summary>
        private int bSost = 1;

        /// <summary>
        /// onStart sets UstepK to 0.1 and UstepM to a tenth of it, 0.01.
        /// </summary>
        private double UstepK, UstepM;

        /// <summary>
        /// Captured from inD1/inD2 when a check starts. The _b value is the requested state (1 when
        /// checked) and the _e value is its complement, so the step-1 test fails when an input
        /// reads the opposite of what was requested.
        /// </summary>
        private byte D1_b, D1_e, D2_b, D2_e;
        #endregion 

        #region Check
        /// <summary>
        /// Проверка значения
        /// </summary>
        /// <param name="value">Строка для проверки</param>
        private void Check(string value)
        {
        }
        #endregion

        #region Обработка сообщений
        /// <summary>
        /// After the base class stores the data, Param1 is passed to Check when it is not null.
        /// </summary>
        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (Param1 != null)
            {
                Check(Param1);
            }
        }
        #endregion

        #region Событие Закрытие окна

        /// <summary>
        /// boD1/boD2 are cleared before InitializeComponent, so a radio button checked while the
        /// XAML loads can still set them afterwards. The three readings are then reset through
        /// their setters.
        /// </summary>
        public check_34_1()// : base()
        {
            _Param = new string[300]; //остальные объявлены в PVZ_90_Param_and_Result
            boD1 = boD2 = false;
            InitializeComponent();
            Iвч = Uizm = Uout = double.MinValue;
        }

        /// <summary>
        /// Chains to the parameterless constructor, attaches the mediator and clears both start
        /// flags; the Start_Stop setter also refreshes btnStartStop.
        /// </summary>
        public check_34_1(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        /// <summary>
        /// Sets both DialogResult and Result to true before closing; onStart disables btnOk while a
        /// check runs.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }
        #endregion

        #region Обработка символьных команд
        /// <summary>
        /// The base class sees every message first; nothing further happens while boE is false.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (boE == false) return; //ошибочное состояние - нет обработки сообщения

            // retV picks how oParam1 is converted; a null parameter maps to TypeCode.Empty, which
            // matches no conversion case.
            TypeCode retV = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode retV2 = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode retV3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                case 121://Данные от АЦП1
                    if (command == 35)
                    {
                        // A reading is taken only while a check runs, after step 0, and not during
                        // an ADC1 range change.
                        if (boE && boStart_Stop && iStep > 0 && boChangePredelU == false)
                        {
                            // This sentinel stays in place when oParam1 is null or is neither
                            // UInt64 nor Double.
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                switch (retV)
                                {
                                    case TypeCode.UInt64:
                                        {
                                            // In this case message is always 121, so the raw
                                            // UInt64 is divided by DIV_RMS_ADC1 before the square
                                            // root is taken.
                                            _dU__ = Math.Sqrt(Convert.ToUInt64(oParam1) / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                        }
                                        break;
                                    case TypeCode.Double:
                                        {
                                            _dU__ = (double)oParam1;
                                        }
                                        break;
                                }
                            }
                            // Dispatcher.Invoke blocks the caller until the delegate has run on
                            // the UI thread, so any range change finishes before the recompute
                            // call below.
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                Uizm = _dU__;
                                // prm is null when drv is not a CDrvRetom; the range flag is then
                                // just cleared.
                                RetomHF64_Parameters prm = (drv as CDrvRetom == null) ? null : (drv as CDrvRetom)._RetomHF64_Parameters_;
                                if (prm != null)
                                {
                                    if (prm.ADC1.ParamADC.bPredel != null)
                                    {
                                        byte pr = prm.ADC1.ParamADC.bPredel.Value;
                                        // CalcPredelAuto gets the current ADC1 range by ref. Only
                                        // when it returns true is the possibly changed pr sent
                                        // with SendMsg(20, 15, pr), followed by a pause and
                                        // SendMsg(20, 56, 48).
                                        if (CorrectParam.CalcPredelAuto(20, Uizm, ref pr, 26, drv))
                                        {
                                            // Resetting startTime_ delays DoCheck's next generator
                                            // send. boChangePredelU makes ADC1 readings that
                                            // arrive during the switch skip processing until the
                                            // flag is cleared a few lines below.
                                            startTime_ = DateTime.Now;
                                            boChangePredelU = true;
                                            SendMsg(20, 15, pr);
                                            proc.ThreadSleep(500, 50, true);
                                            SendMsg(20, 56, (uint)(48));//48 - передача
                                            boChangePredelU = false;
                                        }
                                    }
                                    else boChangePredelU = false;
                                }
                                else boChangePredelU = false;
                            }));
                            // Recomputes the results with the new reading; the 100000 handler acts
                            // only at iStep 4 or 7.
                            ReceiveMsg(100000, 105);
                        }
                    }
                    break;
                case 180://Данные от АЦП2
                    if (command == 35)
                    {
                        // Same guards as for ADC1, except that no range-change flag is checked.
                        if (boE && boStart_Stop && iStep != 0)
                        {
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                switch (retV)
                                {
                                    case TypeCode.UInt64:
                                        {
                                            // Here message is 180, so the comparison with 121
                                            // fails and DIV_RMS_ADC2 is used.
                                            _dU__ = Math.Sqrt(Convert.ToUInt64(oParam1) / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                        }
                                        break;
                                    case TypeCode.Double:
                                        {
                                            _dU__ = (double)oParam1;
                                        }
                                        break;
                                }
                            }
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                Iвч = _dU__;
                                RetomHF64_Parameters prm = (drv as CDrvRetom == null) ? null : (drv as CDrvRetom)._RetomHF64_Parameters_;
                                if (prm != null)
                                {
                                    if (prm.ADC2.ParamADC.bPredel != null)
                                    {
                                        byte pr = prm.ADC2.ParamADC.bPredel.Value;
                                        // When the ADC2 range must change, StartIn2 restarts the
                                        // channel with the new pr and the other arguments onStart
                                        // uses, and after the pause SendMsg(80, 901) is sent.
                                        if (CorrectParam.CalcPredelAuto(80, Iвч, ref pr, 2, drv))
                                        {
                                            startTime_ = DateTime.Now;
                                            StartIn2(pr, 2, 0x00, 0x00, 3, true);
                                            proc.ThreadSleep(500, 50, true);
                                            SendMsg(80, 901);
                                        }
                                    }
                                }
                            }));
                            ReceiveMsg(100000, 105);
                        }
                    }
                    break;
                case 100000://Расчёт результатов
                    if (command == 105)
                    {
                        // An exception thrown by the calculation on the UI thread is printed to
                        // the console instead of reaching the sender of the message.
                        try
                        {
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                switch (iStep)
                                {
                                    // Step 4: Uizm goes to Param2 and Iвч to Param1. The code then
                                    // computes P = Uizm·Iвч, Pпрм = Uпрм²/Zк from the entered
                                    // Param6 and Param8, and A = 10·log10(P/Pпрм). Example: Uizm 2
                                    // and Iвч 0.5 give P 1; Uпрм 10 and Zк 1000 give Pпрм 0.1; the
                                    // ratio is 10, so A is 10.
                                    case 4:
                                        {
                                            Param2 = Uizm.ToString();
                                            Param1 = Iвч.ToString();
                                            double P = Uizm * Iвч;
                                            Param3 = P.ToString();
                                            double Uпрм = proc.FullConvertFrom(Param6);
                                            double Zк = proc.FullConvertFrom(Param8);
                                            // Both divisors and the argument of the logarithm are
                                            // routed through proc.CheckZero with 1e-6.
                                            double Pпрм = Uпрм * Uпрм / proc.CheckZero(Zк, 1e-6);
                                            Param4 = Pпрм.ToString();
                                            double A = 10.0 * Math.Log10(proc.CheckZero(P / proc.CheckZero(Pпрм, 1e-6), 1e-6));
                                            Param5 = A.ToString();
                                        }
                                        break;
                                    // Step 7 repeats the calculation with Uн and Rн taken from
                                    // Param13 and Param14, and writes the results to Param8
                                    // through Param12.
                                    case 7:
                                        {
                                            Param9 = Uizm.ToString();
                                            Param8 = Iвч.ToString();
                                            double P = Uizm * Iвч;
                                            Param10 = P.ToString();
                                            double Uн = proc.FullConvertFrom(Param13);
                                            double Rн = proc.FullConvertFrom(Param14);
                                            double Pн = Uн * Uн / proc.CheckZero(Rн, 1e-6);
                                            Param11 = Pн.ToString();
                                            double A = 10.0 * Math.Log10(proc.CheckZero(P / proc.CheckZero(Pн, 1e-6), 1e-6));
                                            Param12 = A.ToString();
                                        }
                                        break;
                                }
                            }));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                    break;
            }
        }
        #endregion //Обработка символьных команд

        /// <summary>
        /// Установка запроса о потоков
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Sets the stop flag first so that DoCheck can leave its loop, waits at most 100 ms
            // for the thread, then aborts it and drops the reference.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        /// <summary>
        /// Запуск/Останов проверки
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set 
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        /// <summary>
        /// Основная задача
        /// </summary>
        public void DoCheck()
        {
            // Seconds between generator sends, measured from startTime_.
            double Tmeas = 10.0;//s!!!!!!!!
            startTime_ = DateTime.Now;
            while (boStopCheck == false)
            {
                // Idles in 20 ms waits until onStart sets boStartCheck.
                if (!boStartCheck) proc.ThreadSleep(20, 50);//движения не было на старте
                else
                {
                    TimeSpan span = DateTime.Now - startTime_;
                    // Once StopAutoVGen is false and more than Tmeas seconds have passed, a send
                    // is requested and reading is disabled until the send happens.
                    if (StopAutoVGen == false && span.TotalMilliseconds / 1000.0 > Tmeas)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }
                    if (boReadySend_Gen == false) proc.ThreadSleep(40, 50);
                    else
                    {
                        // The send runs on the UI thread, and this loop is blocked until it
                        // finishes.
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Cleared first, and startTime_ is reset after the send, so each
                            // timeout produces exactly one send.
                            boReadySend_Gen = false;

                            // An out-of-range Uout, or iStep at StepMax, ends the check: onStart
                            // toggles the running state off and boStopCheck ends this loop.
                            if (Uout > Umax || Uout < Umin || iStep >= StepMax)
                            {
                                onStart(null, null);
                                boStopCheck = true;
                            }
                            else
                            {
                                // Sends Uout at dFtek and counts the send, issues SendMsg(80, 45),
                                // then marks a reading as expected and restarts the timeout.
                                Out_U_F1_Out1(dFtek, Uout, 0);
                                ui32_GenSend++;
                                SendMsg(80, 45);
                                ui32_MultSendGet++;
                                
                                boReadyRead_Ampl = true;
                                startTime_ = DateTime.Now;
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Start/Stop toggle used by the button, DoCheck, onNext and the D1/D2 check. It flips
        /// boStart_Stop and reports 901 (start) or 902 (stop) with NumProverka via message 10003.
        /// While a check runs it locks OK, Cancel and the setup panels; it then either prepares and
        /// starts the check or stops it.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)

        {
            boStart_Stop = !boStart_Stop;
            SendMsg(10003, (boStart_Stop) ? 901 : 902, NumProverka);
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            btnNext.IsEnabled = boStart_Stop;
            sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = нач_условия1.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            // Restarts the step-1 settling count in CheckD1D2State.
            iCount = 0;
            // The four entry boxes are locked on both start and stop; onNext unlocks them only at
            // the steps that need them.
            tb6.IsReadOnly = true;//Uпрм
            tb8.IsReadOnly = true;//Zк
            tb13.IsReadOnly = true;//Uн
            tb14.IsReadOnly = true;//Rн
            lbStep.Visibility = (boStart_Stop) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (boStart_Stop)
            {
                // Start path. iStep stays 0 and boStartCheck false until all the resets are done,
                // so the ADC handlers and DoCheck stay idle in the meantime.
                SetParamRetom();
                Iвч = Uizm = Double.MinValue;
                // With inD1 checked, D1_b is 1 and D1_e is 0, so at step 1 a D1 of 0 counts as a
                // mismatch.
                D1_b = (byte)((inD1.IsChecked == true) ? 1 : 0);
                D1_e = (byte)((inD1.IsChecked == true) ? 0 : 1);
                D2_b = (byte)((inD2.IsChecked == true) ? 1 : 0);
                D2_e = (byte)((inD2.IsChecked == true) ? 0 : 1);
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                boStartCheck = false;
                boReadyRead_Ampl = false;
                boReadySend_Gen = false;
                ui32_GenSend = 0;
                ui32_MultGet = 0;
                ui32_MultSendGet = 0;

                // Param1 must be parsed into dFtek here, because the next line overwrites it.
                dFtek = proc.FullConvertFrom(Param1);

                Param8 = Param10 = Param7 = Param9 = Param6 = Param2 = Param3 = Param4 = Param5 = Param11 = Param13 = Param12 = Param18 = Param19 = Param17 = Param16 = Param14 = Param15 = Param1 = "не изм.";
                // Overrides the line above for the operator-entry fields Param6, 7, 8, 13 and 14,
                // which get a different placeholder.
                Param13 = Param14 = Param6 = Param7 = Param8 = "не задано";

                // The generator starts at Umin, the lowest level DoCheck accepts.
                Uout = Umin;
                UstepK = 0.1;
                UstepM = UstepK / 10.0;
                // Starts both input channels at range 1 and sends 901 to messages 80 and 20 before
                // the first step.
                StartIn2(1, 2, 0x00, 0x00, 3, true);
                StartIn1_U(1,0,3);
                
                SendMsg(80, 901);
                SendMsg(20, 901);

                iStep=1; //первый шаг

                boStartCheck = true;
                StopAutoVGen = false;

                // At iStep 1, onNext shows the instructions, unlocks tb6/tb8 and moves iStep to 3.
                onNext(null, null);
            }
            else
            {
                // Stop path: clears iStep and the flags, stops the worker through
                // RequestStopAllThread, stops both channels and resets the three readings to
                // Double.MinValue.
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true; //запрос потока на останов

                RequestStopAllThread();
                StopIn2();
                StopIn1();

                tb6.IsReadOnly = true;//Uпрм
                tb8.IsReadOnly = true;//Zк
                tb13.IsReadOnly = true;//Uн
                tb14.IsReadOnly = true;//Rн

                Iвч = Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }

        /// <summary>
        /// Receive the requested D1/D2 states from the radio-button handlers when inD1/inD2 are not
        /// yet set.
        /// </summary>
        public bool boD1 { get; set; }
        public bool boD2 { get; set; }
        /// <summary>
        /// States 1 and 2 both request D1 and D2 set; the checkbox is written when it exists,
        /// otherwise boD1/boD2 is.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null) inD1.IsChecked = true; else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true; else boD2 = true;
        }
        //---------------------
        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) inD1.IsChecked = true; else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true; else boD2 = true;
        }

        /// <summary>
        /// State 3 requests D1 clear and D2 set.
        /// </summary>
        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) inD1.IsChecked = false; else boD1 = false;
            if (inD2 != null) inD2.IsChecked = true; else boD2 = true;
        }

        /// <summary>
        /// While a check runs, copies D1/D2 into inD1/inD2. At step 1, the first five calls only
        /// count iCount up from 0. On the sixth call, if either input equals its _e value, a
        /// warning is shown and the check is stopped; otherwise iStep becomes 2.
        /// </summary>
        private void CheckD1D2State()
        {
            {
                if (boStart_Stop) inD1.IsChecked = (D1 == 1) ? true : false;//!!!
            }
            {
                if (boStart_Stop) inD2.IsChecked = (D2 == 1) ? true : false;//!!!
            }
            if (iStep == 1)
            {
                if (iCount < 5)
                {
                    iCount++;
                }
                else
                {
                    if (D1 == D1_e || D2 == D2_e)
                    {
                        MessageBoxEx.Show("Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000);
                        boReadySend_Gen = false;
                        boReadyRead_Ampl = false;
                        onStart(null, null); //стоп
                    }
                    else
                    {
                        iStep = 2;
                    }
                }
            }
        }

        #region CheckMain
        /// <summary>
        /// Moves iStep on when Next is pressed, wrapped in Dispatcher.Invoke so that it can be
        /// called from any thread. Steps 4 and 7 end by calling onStart, which stops the check and
        /// sets iStep to 0.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new System.Action(() =>
            {
                switch (iStep)
                {
                    case 0:
                        break;
                    // Step 1 adds 2, so from a start the steps run 1, 3, 4. Step 3 locks tb6/tb8
                    // so that the entered Uпрм and Zк stay fixed for the step-4 calculation.
                    case 1:
                        lbStep.Content = "Измерьте и внесите в соответствующие поля Uпрм и Zк.";
                        MessageBoxEx.Show("Измерьте и внесите в соответствующие поля Uпрм и Zк.\nЗапустите передатчик и нажмите Далее", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 500000);
                        iStep += 2;
                        tb6.IsReadOnly = false;
                        tb8.IsReadOnly = false;
                        break; 
                    case 2:
                        lbStep.Content = "Измерьте и внесите в соответствующие поля Uпрм и Zк.";
                        tb6.IsReadOnly = false;//Uпрм
                        tb8.IsReadOnly = false;//Zк
                        iStep++;
                        break;
                    case 3:
                        lbStep.Content = "Расчёт P и А.";
                        tb6.IsReadOnly = true;//Uпрм
                        tb8.IsReadOnly = true;//Zк
                        iStep++;
                        break;
                    case 4:
                        lbStep.Content = "";
                        lbStep.Visibility = System.Windows.Visibility.Hidden;
                        onStart(null, null);
                        break;
                    // Steps 5 and 6 do the same with Uн and Rн in tb13/tb14, ahead of the step-7
                    // calculation.
                    case 5:
                        lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
                        tb13.IsReadOnly = false;//Uн
                        tb14.IsReadOnly = false;//Rн
                        iStep++;
                        break; 
                    case 6:
                        lbStep.Content = "Расчёт P и А.";
                        tb13.IsReadOnly = true;//Uн
                        tb14.IsReadOnly = true;//Rн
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
        #endregion
    }
}
