/*
 * Runs a stepwise check of a generator output against a measuring input in a WPF window. The
 * operator ticks rows of frequency/voltage points in a ListView. A run sets the generator to each
 * ticked point, collects the voltage readings that arrive through ReceiveMsg, and writes measured
 * value, deviation, relative error and an error mark into five parameter slots per row. onStart
 * starts or stops a run and launches DoCheck on a worker thread as a watchdog that moves to the
 * next point if no reply arrives within 30 s. The worker thread and the message callbacks share
 * volatile flags and touch the UI only through Dispatcher.Invoke.
 */
using System;
using System.Threading;
//
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
//
using proc = proc_func_const.proc;
using Constants = proc_func_const.Constants;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для check_test_gen1_in2_Uвч.xaml
    /// </summary>
    public partial class check_test_gen1_in2_Uвч : common_sp.WinProv
    {
        private const byte iStepMax = 32;
        /// <summary>
        /// Backing value for Uizm; the setter also refreshes tbUizm, so it must run on the UI
        /// thread, which is why ReceiveMsg assigns it inside Dispatcher.Invoke.
        /// </summary>
        private double _Uizm;
        /// <summary>
        /// Измеренное_напряжение(В)
        /// </summary>
        public double Uizm { set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } get { return _Uizm; } }

        /// <summary>
        /// Backing value for Fout; the setter refreshes tbFout in the same way as Uizm.
        /// </summary>
        private double _Fizm;           // F
        /// <summary>
        /// Выходная_частота(Гц)
        /// </summary>
        public double Fout { set { _Fizm = value; proc.UpdateDataFrameworkElement(tbFout); } get { return _Fizm; } }
        private double _Iizm;
        /// <summary>
        /// Измеренное_значение_тока_на_девиаторе (мА)
        /// </summary>
        public double Iizm { set => _Iizm = value; get => _Iizm; }

        double dFtek;                      // текущая частота

        /// <summary>
        /// Backing value for Uout; writing Uout through its setter also recomputes dBm0, so _Uout
        /// and _dBm0_ stay in step only when the property is used.
        /// </summary>
        private double _Uout;           // U
        private double _dBm0_;             // dBm0

        /// <summary>
        /// Input bits decoded from message 190; volatile because they are written on the thread
        /// that calls ReceiveMsg and read inside a Dispatcher callback.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;

        /// <summary>
        /// Выходное_напряжение(В)
        /// </summary>
        public double Uout
        {
            get
            {
                return _Uout;
            }
            set
            {
                _Uout = value;
                // Power into 75 Ω expressed in dBm: 10·log10(U²·1000/75). Example: U = 3.0 V gives
                // 9·1000/75 = 120, and 10·log10(120) ≈ 20.8, matching the "3.0 В / 21 дБм" row
                // labels; U = 0.06 V gives 0.048 and about −13.2 dBm. The product passes through
                // proc.CheckZero with 1e-12 before the logarithm.
                this.dBm0 = (10.0 * Math.Log10(proc.CheckZero(_Uout * _Uout, 1e-12) * 1000.0 / 75.0));
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        /// <summary>
        /// Выходное_напряжение(dBm0)
        /// </summary>
        public double dBm0
        {
            get
            {
                return _dBm0_;
            }
            set
            {
                _dBm0_ = value;
                DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(tbdBm0);
            }
        }
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Ustep = 0.02;

        SolidColorBrush BG_Active_Step = Brushes.Red;
        SolidColorBrush BGlv = Brushes.AliceBlue;

        /// <summary>
        /// Конструктор
        /// </summary>
        public check_test_gen1_in2_Uвч()
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window's properties as soon as they are created.
            DataContext = this; // Регистрируем элементы

            // Parameter storage for the result table; SetStr writes five slots per row starting at
            // slot 1 (row r uses slots 1+5r to 5+5r), and UpdateLV reads them back.
            _Param = new string[300]; // Инициализируем массив

            InitializeComponent();

            sbRetomHFConnect = spButton;

            // Row TextBoxes exist only after the ListView has generated its item containers, so
            // BindConv is tied to the generator status.
            lstw.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;

            // Double.MinValue is the "no value" sentinel for the displays. The chained assignment
            // runs right to left, and Iizm has no UI refresh.
            Fout = Iizm = Uizm = Double.MinValue;
            Uout = Double.MinValue;
            // Set after Uout because the Uout setter overwrites dBm0 with a value derived from the
            // sentinel; this line puts the sentinel itself into dBm0.
            dBm0 = Double.MinValue;
            // bStep = -1 means no active row, so SetEnableDisableButton leaves Back and Next
            // disabled and Ok/Cancel enabled.
            this.bStep = -1;
            SetEnableDisableButton();
        }
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            // The handler can fire during window setup, so lstw is checked before its generator is
            // read.
            if (lstw != null)
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
                    lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
        }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="Mediator">Передать ссылку где найти объекты в классе Mediator</param>
        public check_test_gen1_in2_Uвч(proc_func_const.GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);
            // Start_Stop goes through its setter to refresh btnStartStop, and boStart_Stop is the
            // volatile copy the threads read; both start as "not running".
            Start_Stop = boStart_Stop = false;
        }
        /// <summary>
        /// Обработчик Ok
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Обработка событий
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            long _message = message;
            // The base class handles the message first; nothing below runs unless boE is true
            // after that call.
            base.ReceiveMsg(_message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (boE == false) return;
            // Type codes pick how to read each payload. A byte[] reports TypeCode.Object, which is
            // why the raw-frame branch below is the Object case.
            TypeCode TC1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode TC2 = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode TC3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            // Скопировать из полученых данных
            switch (_message)
            {
                #region 111
                // Command 77 on message 111 triggers a new amplitude request (80/45, the same
                // request used for repeat readings), but only during a run with an active row, and
                // restarts the reply timer.
                case 111:
                    if (boE)
                        if (command == 77 && boStart_Stop == true && bStep >= 0)
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                startTime_ = DateTime.Now;
                                SendMsg(80, 45);
                                ui32_MultSendGet++;
                                boReadyRead_Ampl = true;
                            }));
                    break;
                #endregion
                #region 121, 180
                case 121:
                case 180:
                    if (boE)
                    {
                        switch (command)
                        {
                            #region F
                            case 72:
                                // Frequency report, taken only while running and while bStep is
                                // not 0.
                                if (boStart_Stop == true && bStep != 0 && oParam1 != null){
                                        switch (TC1)
                                        {
                                            #region byte[]
                                            case TypeCode.Object:
                                                byte[] bb = oParam1 as byte[];
                                                // At least seven bytes are required, because the
                                                // frequency is assembled from bytes 3 to 6 of the
                                                // frame.
                                                if (bb.Length > 6)
                                                {
                                                    uint ui32 = 0;
                                                    // Two 16-bit halves are built from byte pairs 4/3
                                                    // and 6/5 and combined into one 32-bit frequency
                                                    // value.
                                                    UInt16 ui16_0 = proc.MakeUInt16(bb[4], bb[3]);
                                                    UInt16 ui16_1 = proc.MakeUInt16(bb[6], bb[5]);
                                                    ui32 = proc.MakeUInt32(ui16_1, ui16_0);
                                                    // The Fout setter touches tbFout, so the assignment
                                                    // is marshalled to the UI thread.
                                                    this.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        Fout = ui32;
                                                    }));
                                                }
                                                break;
                                            #endregion
                                            #region Double
                                            case TypeCode.Double:
                                                double d0 = (double)oParam1;
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    this.Fout = d0;
                                                }));
                                                break;
                                                #endregion
                                        }
                                }
                                break;
                            #endregion
                            #region U
                            case 35:
                                // Voltage reading, accepted only during a run with an active row;
                                // this drives recording and advancing.
                                if (boStart_Stop==true && bStep >= 0){
                                    // Starts at the sentinel, so a payload of any type other than
                                    // UInt64 or Double is reported as "no value".
                                    double dU = double.MinValue;
                                    if (oParam1 != null)
                                    {
                                        switch (TC1)
                                        {
                                            #region UInt64
                                            case TypeCode.UInt64:
                                                UInt64 ui64 = (UInt64)oParam1;
                                                // Square root of the raw value divided by the ADC's
                                                // divisor gives the RMS voltage; message 121 uses
                                                // DIV_RMS_ADC1 and message 180 uses DIV_RMS_ADC2.
                                                dU = Math.Sqrt((Double)ui64 / (_message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));  //Корень из среднего!
                                                break;
                                            #endregion
                                            #region Double
                                            case TypeCode.Double:
                                                dU = (double)oParam1;
                                                break;
                                            #endregion
                                        }
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.Uizm = dU;
                                            #region Подбор предела
                                            // Automatic range selection. If CalcPredelAuto reports
                                            // a change through the ref bPredel, the new range is
                                            // sent, a fresh reading is requested and the method
                                            // returns. The reading that prompted the change is
                                            // therefore neither counted nor recorded; the next
                                            // reply comes back through this same path.
                                            if (this.drv != null)
                                            {
                                                DrvRetHF64.RetomHF64_Parameters R64TP = ((DrvRetHF64.CDrvRetom)this.drv)._RetomHF64_Parameters_;
                                                if (R64TP != null)
                                                    switch (_message)
                                                    {
                                                        case 121:
                                                            if (R64TP.ADC1.ParamADC.bPredel.HasValue)
                                                            {
                                                                byte bPredel = R64TP.ADC1.ParamADC.bPredel.Value;
                                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto(20, Uizm, ref bPredel, 26, drv))
                                                                {
                                                                    SendMsg(20, 15, bPredel);
                                                                    startTime_ = DateTime.Now;
                                                                    proc.ThreadSleep(250, 50, true);
                                                                    SendMsg(20, 56, (uint)48);
                                                                    SendMsg(20, 45);
                                                                    return;
                                                                }
                                                            }
                                                            break;
                                                        case 180:
                                                            if (R64TP.ADC2.ParamADC.bPredel.HasValue)
                                                            {
                                                                byte bPredel = R64TP.ADC2.ParamADC.bPredel.Value;
                                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto(80, Uizm, ref bPredel, 3, drv))
                                                                {
                                                                    // The ADC2 range change resends its whole
                                                                    // configuration with the new bPredel, then requests
                                                                    // a reading after the pause.
                                                                    SendMsg(80, 01, DrvRetHF64.Pribor_ADC._750mV, bPredel, DrvRetHF64.Pribor_ADC2_AC_DC.AC);
                                                                    startTime_ = DateTime.Now;
                                                                    proc.ThreadSleep(500, 50, true);
                                                                    SendMsg(80, 45);
                                                                    return;
                                                                }
                                                            }
                                                            break;
                                                    }
                                            }
                                            #endregion
                                            #region Повтор измерения
                                            // Repeat readings: while iCount is 0, 1 or 2, each
                                            // reply only increments it and requests another
                                            // reading, so the fourth reply at a point is the one
                                            // recorded. boStartCheck is dropped around the send
                                            // and startTime_ is reset, so the DoCheck watchdog
                                            // counts 30 s from this new request.
                                            if (iCount < 3)
                                            {
                                                iCount++;
                                                boStartCheck = false;
                                                SendMsg(80, 45);
                                                boStartCheck = true;
                                                startTime_ = DateTime.Now;
                                                return;
                                            }
                                            #endregion
                                            #region Запись результата
                                            // Recording resets iCount for the next point and
                                            // pauses the watchdog until GoNextStep has set up the
                                            // generator.
                                            iCount = 0;
                                            boStartCheck = false;
                                            SetStr(bStep, Uizm.ToString(), 0);
                                            // Column 1 holds the signed deviation Uout − Uizm, and
                                            // column 2 the relative error as a fraction.
                                            SetStr(bStep, (Uout - Uizm).ToString(), 1);
                                            // Example: Uout = 3.0 V and Uizm = 3.2 V give
                                            // |0.2/3.0| ≈ 0.0667, i.e. 6.67 %, which exceeds the 5
                                            // % limit below, so the row is marked "ошибка" and
                                            // ErrorCount increases.
                                            double dError = Math.Abs((Uizm - Uout) / proc.CheckZero(Uout, 1e-06));
                                            SetStr(bStep, dError.ToString(), 2);
                                            bool boError = dError * 100.0 > 5.0;
                                            SetStr(bStep, boError ? "ошибка" : "", 3);
                                            if (boError)
                                            {
                                                ErrorCount++;
                                                ___Label___Измерено_Вход_2_Error.Content = string.Format("Ошибок - {0}", ErrorCount);
                                                ___Label___Измерено_Вход_2_Error.Visibility = Visibility.Visible;
                                            }
                                            UpdateLV();
                                            // Reset to the sentinel so the next point's display
                                            // does not show the previous reading.
                                            Uizm = double.MinValue;
                                            GoNextStep();
                                            // Re-armed only after GoNextStep has sent the new
                                            // point, so the 30 s timeout runs from the new
                                            // request.
                                            boStartCheck = true;
                                            startTime_ = DateTime.Now;
                                            #endregion
                                        }));
                                    }
                                }
                                break;
                                #endregion
                        }
                    }
                    break;
                #endregion
                #region 190
                case 190:
                    // Message 190, command 44 carries a status byte whose bits 1 and 2 become the
                    // D1 and D2 indicators.
                    if (command == 44 && oParam1 != null)
                    {
                        TypeCode TC_Val = Type.GetTypeCode(oParam1.GetType());
                        byte b0 = 0x00;
                        // Any payload that is not a byte leaves b0 at 0, so both indicators read
                        // as off.
                        if (TC_Val == TypeCode.Byte) b0 = (byte)oParam1;
                        D1 = (byte)proc.GetBit(b0, 1);
                        D2 = (byte)proc.GetBit(b0, 2);

                        if (boStart_Stop == true)
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Checked again because the run may have been stopped between the
                                // outer test and the moment the dispatcher runs this callback.
                                if (boStart_Stop == true)
                                {
                                    inD1.IsChecked = (D1 == 1) ? true : false;
                                    inD2.IsChecked = (D2 == 1) ? true : false;
                                }
                            }));
                    }
                    break;
                #endregion
                #region default:
                default:
                    if (oParam1 != null)
                        switch (TC1)
                        {
                            case TypeCode.Boolean:
                                break;
                            case TypeCode.Int64:
                                long lValue = (long)oParam1;
                                break;
                            case TypeCode.Double:
                                double dValue = (double)oParam1;
                                break;
                        }
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Остановить поток проверки
        /// </summary>
        public override void RequestStopAllThread()
        {
            // The flag ends DoCheck's loop normally; the thread is then given up to 100 ms before
            // Abort is called, and the reference is dropped so a new run creates a fresh thread.
            boStopCheck = true;
            if (ThreadCheck != null)
            { ThreadCheck.Join(100); ThreadCheck.Abort(); }
            ThreadCheck = null;
        }


        /// <summary>
        /// Признак выполнения поверки
        /// </summary>
        public bool Start_Stop
        {
            get
            {
                return _Start_Stop;
            }
            set
            {
                // Start_Stop is the bindable view of the run state, and boStart_Stop is the
                // volatile field the threads read; onStart keeps both in step by writing
                // _Start_Stop directly.
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        private bool _Start_Stop = false;
        private volatile bool boStart_Stop = false;         // Признак нажатия кнопки 'START/STOP'

        #region Переменные синхронизации пересылки данных с генератором
        /// <summary>
        /// Посылок
        /// </summary>
        private volatile UInt32 ui32_GenSend = 0;
        /// <summary>
        /// Ответов
        /// </summary>
        private volatile UInt32 ui32_MultGet = 0;
        /// <summary>
        /// ui32_MultSendGet == 0 - первый запрос
        /// </summary>
        private volatile UInt32 ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        /// <summary>
        /// In this file it is set true only by DoCheck's timeout and cleared when DoCheck advances
        /// the step.
        /// </summary>
        private volatile bool boReadySend_Gen = false;
        #endregion

        /// <summary>
        /// Thread метрология
        /// </summary>
        private System.Threading.Thread ThreadCheck;
        /// <summary>
        /// Set true to make DoCheck leave its loop; onStart clears it before starting the thread.
        /// </summary>
        private volatile bool boStopCheck = false;          // !допроверку ? true : false;
        /// <summary>
        /// While false, DoCheck keeps resetting startTime_, so the timeout counts only while a
        /// reply is awaited.
        /// </summary>
        private volatile bool boStartCheck = false;         // идет пересылка результата проверки
        /// <summary>
        /// Time of the last request or step change; both ReceiveMsg and DoCheck reset it, and
        /// DoCheck compares against it.
        /// </summary>
        private DateTime startTime_;                        // Время пересылки
        /// <summary>
        /// Moves the run to the next ticked row: it pauses the watchdog, picks the row, then sets
        /// the output to that row's frequency and voltage.
        /// </summary>
        private void GoNextStep()
        {
            // Поставить признак ожидания выдачи команды на девиаторе
            boStartCheck = false;

            // Включить на индикаторе
            bMsecGo = false;

            // Starting from the current values means F and U stay unchanged if SetNextStep finds
            // no further ticked row.
            double dF = this.Fout;
            double dU = this.Uout;

            bStep = SetNextStep(bStep, ref dF, ref dU);

            // No ticked row remains, so the run ends: onStart toggles boStart_Stop off and
            // performs the full shutdown, then the row selection and bStep are cleared.
            if (bStep < 0 || bStep > lstw.Items.Count)   // Закончить работу
            {
                onStart(null, null);  //  Нажать т.е. выключить
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;     // Требование остановить Thread
                return;
            }
            // Fout and Uout are assigned before the output is programmed, so the displayed target
            // and its dBm value match what is sent.
            Fout = dF; Uout = dU;
            StartIn1_U(2, 0, 3);                                  // Старт выдачи команды
            Out_U_F1_Out1(dF, dU, 0);                               // П е р е д а т ч и к
            proc.ThreadSleep(20, 50);
        }

        /// <summary>
        /// Найти следующий отмеченный шаг после текущего
        /// </summary>
        private int SetNextStep(int bStepTek, ref double F, ref double U)
        {
            // Returns the index of the first ticked row after bStepTek and loads that row's
            // frequency (dCol_1) and voltage (dCol_2) into F and U. Example: with rows 1, 4 and 7
            // ticked and bStepTek = 2, it returns 4; with nothing ticked after bStepTek it returns
            // -1 and leaves F and U as passed.
            int iNext = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListParamProverka_Check_test_gen1_in1_Uвч lpp = lstw.Items[i] as ListParamProverka_Check_test_gen1_in1_Uвч;
                    // The loop runs over every item, but the iNext < 0 test keeps only the first
                    // match.
                    if (iNext < 0 && i > bStepTek && lpp != null && lpp.cbC)
                    {
                        iNext = i;
                        F = lpp.dCol_1;
                        U = lpp.dCol_2;
                    }
                }
                // bStep and the ListView selection are written here as well as returned, so
                // callers that assign the return value to bStep get the same number.
                bStep = iNext;
                lstw.SelectedIndex = iNext;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            return iNext;
        }

        /// <summary>
        /// Thread метрология
        /// </summary>
        public void DoCheck()
        {
            // Watchdog loop on the worker thread: when a reply has been awaited for more than 30
            // s, it advances to the next point on the UI thread.
            double dTimeForAnswer = 30;             // Время ожидания ответа, сек
            startTime_ = DateTime.Now;

            while (boStopCheck == false)
            {
                // Idle state: a short sleep, then the timer is reset so the time spent idle never
                // counts toward the timeout.
                if (boStartCheck == false)
                {
                    proc.ThreadSleep(20, 50);
                    startTime_ = DateTime.Now;
                }
                else
                {
                    // Elapsed time in seconds since the last request; past 30 s the loop allows
                    // moving on to the next point.
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > dTimeForAnswer)
                    {
                        boReadySend_Gen = true;         // Разрешить переход на след.шаг выдачи 
                        boReadyRead_Ampl = false;
                    }

                    // Polls every few tens of milliseconds until either the timeout or another
                    // setter allows the next point.
                    if (boReadySend_Gen == false)
                    {
                        proc.ThreadSleep(40, 50);
                        continue;
                    }

                    // GoNextStep touches controls, so the advance runs on the UI thread; this
                    // worker thread blocks until that callback is done.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;
                        GoNextStep();
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        boStartCheck = true;
                        startTime_ = DateTime.Now;
                        // Reports the skipped step as a 1-based number (bStep + 1).
                        SendMsg(10001, 1, string.Format("время ожидания прошло переход на след.шаг выдачи {0}", bStep + 1));
                    }));
                }
            }
        }

        /// <summary>
        /// Количество ошибок
        /// </summary>
        int ErrorCount = 0;

        #region Переменные и функции для отсчёта наносекундных интервалов
        private volatile bool bMsecGo = false;
        private bool boGetTime = false;
        #endregion

        /// <summary>
        /// Fн gates the Start button in SetParam; Fкч is loaded into Fout when a run starts.
        /// </summary>
        private double Fн;
        private double Fкч;
        /// <summary>
        /// Number of repeat readings taken at the current point; 3 means the next reply will be
        /// recorded.
        /// </summary>
        private int iCount;

        /// <summary>
        /// Обработчик нажатия на кнопку запука, остановки поверки
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // One handler both starts and stops a run: it flips the flag and then branches on the
            // new value. GoNextStep and the failure path also call it to end a run.
            boStart_Stop = !boStart_Stop;
            SendMsg(10005, boStart_Stop ? 901 : 902, NumProverka);

            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            tbUout.IsReadOnly = boStart_Stop;
            // Row ticks and the reverse button are locked during a run, so the set of points
            // cannot change under SetNextStep.
            lstw.IsEnabled = !boStart_Stop;     // Какие шаги провеоять ... 
            ReverseCheck.IsEnabled = !boStart_Stop; // !S инвертировать выбор шагов начиная сначала

            bMsecGo = false;
            ErrorCount = 0;

            if (boStart_Stop == true)
            {
                // Если включить проверку - то отключается ... для нормальной корректной работы
                this.SetParamRetom(null);

                ___Label___Измерено_Вход_2_Error.Visibility = Visibility.Hidden;

                // Each run starts from scratch: no repeats counted, no row selected, and the stop
                // flag cleared before the thread starts.
                iCount = 0;
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();

                double dTimeForAnsweControl = 5;             // Время ожидания запуска потока, сек
                DateTime dTSaveThreadCheck = DateTime.Now;
                // Busy-waits up to 5 s for the worker thread to report IsAlive, logging to the
                // console on each pass, and shows a warning if it never does.
                while (ThreadCheck.IsAlive == false)
                {
                    if ((DateTime.Now - dTSaveThreadCheck).TotalMilliseconds / 1000.0 > dTimeForAnsweControl)
                    {
                        MessageBox.Show("Запуск процедуры не удался\nРаботоспособность программы не гарантируется",
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    else
                        Console.WriteLine("CDrvRetom: Ждём запуска thread метрология...");
                }

                if (ThreadCheck.IsAlive == true)
                {
                    // Ticked rows are reset to "не изм." so rows that are never reached are
                    // visibly unmeasured.
                    ClearLV(); // Очистить все результаты измерений на регуляторе
                    boStartCheck = false;
                    Fout = Fкч;
                    this.StartIn2(1, 3, 0, 0, 3, true);
                    double F1 = Fout, U1 = Uout;
                    // Finds the first ticked row from the start of the list (-1). If none is
                    // ticked, the nested onStart call flips the run back off.
                    bStep = SetNextStep(-1, ref F1, ref U1);
                    if (bStep < 0 || bStep > lstw.Items.Count)   // Закончить работу
                    {
                        onStart(null, null);  //  Нажать т.е. выключить
                        lstw.SelectedIndex = -1;
                        bStep = -1;
                        boStopCheck = true;     // Требование остановить Thread
                        return;
                    }
                    Fout = F1; Uout = U1;
                    // The first point is programmed with StartOut1, and later points go through
                    // Out_U_F1_Out1 in GoNextStep.
                    StartOut1(F1, U1, 1, 0, 0);                               // П е р е д а т ч и к
                    Digital_IN_AutoSendDataToComputer(true);
                    SetEnableDisableButton();
                    // The watchdog stays idle until the first reply is processed in ReceiveMsg,
                    // which re-arms boStartCheck.
                    boStartCheck = false;
                    return;
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    // BeginInvoke queues the notice and the toggle-back to run after this handler
                    // returns, instead of nesting them inside it.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => 
                    {
                        SendMsg(10001, 1, "проверка не запустилась"); 
                    }));
                    RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        // boStart_Stop is still true at this point, so calling onStart again flips
                        // it off and runs the stop branch.
                        this.onStart(null, null);
                        this.bStep = -1;
                        this.lstw.SelectedIndex = -1;
                    }));
                    return;
                }
            }
            else
                SendMsg(60, 902);
            // Stop branch: the thread is halted, digital-input auto-send and both channels are
            // stopped, then the indicators and values are reset to their sentinels.
            bMsecGo = false;
            lstw.SelectedIndex = -1;
            bStep = -1;
            SetEnableDisableButton();
            boStartCheck = false;
            boStopCheck = true;     // Требование остановить Thread
            RequestStopAllThread();

            Digital_IN_AutoSendDataToComputer(false);

            StopIn2();
            StopOut1();

            inD1.IsChecked = false;
            inD2.IsChecked = false;

            Fout = Uizm = double.MinValue;
            Uout = double.MinValue;
            dBm0 = double.MinValue;
            UpdateListView();
        }
        /// <summary>
        /// Устанавливает параметры проверки
        /// </summary>
        public override void SetParam()
        {
            // Fills the table with the check points after the base setup. With lstw missing it
            // returns early and leaves the Start button state unchanged.
            base.SetParam();

            if (lstw == null) return;

            // Start is enabled unless Fн sits near the Double.MinValue sentinel.
            btnStartStop.IsEnabled = this.Fн >= Double.MinValue / 2;

            Param_Check_test_gen1_in2_Uвч_R PpR64 = (Param_Check_test_gen1_in2_Uвч_R)lstw.DataContext;
            if (PpR64 != null)
            {
                // The 8, 10 and 12 V rows are added only when the connected device reports support
                // through CheckGen12V, so the table has 17 rows without them and 23 with them.
                bool b12V = false;
                if (drv != null)
                {
                    proc_func_const.RetomInformation rt = ((DrvRetHF64.CDrvRetom)(this.drv)).GetRI();
                    DrvRetHF64.RetomHF64_Parameters _RetomHF64_Parameters_ = ((DrvRetHF64.CDrvRetom)(this.drv))._RetomHF64_Parameters_;
                    if (_RetomHF64_Parameters_ != null)
                        b12V = _RetomHF64_Parameters_.CheckGen12V(rt);
                }

                // Each label's dBm value follows the 75 Ω formula used in the Uout setter, e.g.
                // 0.5 V gives 10·log10(0.25·1000/75) ≈ 5.2 dBm.
                PpR64.AddElement(-1, "200.0 Гц   0.06 В / -13 дБм", "", 200, 0.06);
                PpR64.AddElement(-1, "200.0 Гц   0.5 В  /   5 дБм", "", 200, 0.5);
                PpR64.AddElement(-1, "200.0 Гц   1.5 В  /  15 дБм", "", 200, 1.5);
                PpR64.AddElement(-1, "200.0 Гц   3.0 В  /  21 дБм", "", 200, 3.0);
                PpR64.AddElement(-1, "200.0 Гц   4.5 В  /  24 дБм", "", 200, 4.5);
                PpR64.AddElement(-1, "200.0 Гц   6.0 В  /  27 дБм", "", 200, 6.0);
                if (b12V)
                {
                    PpR64.AddElement(-1, "200.0 Гц   8.0 В  /  29 дБм", "", 200, 8);
                    PpR64.AddElement(-1, "200.0 Гц  10.0 В  /  31 дБм", "", 200, 10);
                    PpR64.AddElement(-1, "200.0 Гц  12.0 В  /  33 дБм", "", 200, 12);
                }
                PpR64.AddElement(-1, "1200.0 кГц   0.06 В / -13 дБм", "", 1.2E6, 0.06);
                PpR64.AddElement(-1, "1200.0 кГц   0.5 В  /   5 дБм", "", 1.2E6, 0.5);
                PpR64.AddElement(-1, "1200.0 кГц   1.5 В  /  15 дБм", "", 1.2E6, 1.5);
                PpR64.AddElement(-1, "1200.0 кГц   3.0 В  /  21 дБм", "", 1.2E6, 3.0);
                PpR64.AddElement(-1, "1200.0 кГц   4.5 В  /  24 дБм", "", 1.2E6, 4.5);
                PpR64.AddElement(-1, "1200.0 кГц   6.0 В  /  27 дБм", "", 1.2E6, 6.0);
                if (b12V)
                {
                    PpR64.AddElement(-1, "1200.0 кГц   8.0 В  /  29 дБм", "", 1.2E6, 8);
                    PpR64.AddElement(-1, "1200.0 кГц  10.0 В  /  31 дБм", "", 1.2E6, 10);
                    PpR64.AddElement(-1, "1200.0 кГц  12.0 В  /  33 дБм", "", 1.2E6, 12);
                }
                // Frequency-response rows: five frequencies from 200 Hz to 1.2 MHz, all at 3.0 V.
                PpR64.AddElement(-1, "200.0 Гц   3.0 В", "", 200.0, 3.0);
                PpR64.AddElement(-1, "500.0 Гц   3.0 В", "", 500.0, 3.0);
                PpR64.AddElement(-1, "24.0 кГц   3.0 В", "", 24000.0, 3.0);
                PpR64.AddElement(-1, "600.0 кГц  3.0 В", "", 600000.0, 3.0);
                PpR64.AddElement(-1, "1200.0 кГц 3.0 В", "", 1200000.0, 3.0);
            }
        }
        /// <summary>
        /// Обновить список результатов на D1
        /// </summary>
        public void UpdateLV()
        {
            // Copies the stored result slots back into the row objects. Row bNum (1-based) reads
            // slots 1+5(bNum−1) to 4+5(bNum−1) into Col_2 to Col_5; e.g. bNum = 3 reads slots 11
            // to 14.
            if (lstw == null) return;
            Param_Check_test_gen1_in2_Uвч_R PpR64 = (Param_Check_test_gen1_in2_Uвч_R)lstw.DataContext;
            if (PpR64 != null)
            {
                var _sortRI = from pp in PpR64 where pp != null select pp;
                foreach (var pp in _sortRI)
                {
                    pp.Col_2 = GetParam((uint)(1 + (pp.bNum - 1) * 5));
                    pp.Col_3 = GetParam((uint)(2 + (pp.bNum - 1) * 5));
                    pp.Col_4 = GetParam((uint)(3 + (pp.bNum - 1) * 5));
                    pp.Col_5 = GetParam((uint)(4 + (pp.bNum - 1) * 5));
                }
            }
            UpdateListView();
        }

        /// <summary>
        /// Очистить таблицу результатов
        /// </summary>
        public void ClearLV()
        {
            // Only ticked rows are reset, and all five slots of each such row receive "не изм."
            // (SetStr with -1), using the 0-based index bNum − 1.
            if (lstw == null) return;
            Param_Check_test_gen1_in2_Uвч_R PpR64 = (Param_Check_test_gen1_in2_Uвч_R)lstw.DataContext;
            if (PpR64 == null) return;
            for(int iList=0; iList<PpR64.Count; iList++)
            {
                ListParamProverka_Check_test_gen1_in1_Uвч lpp = PpR64[iList];
                if (lpp != null)
                    if (lpp.cbC == true)
                    SetStr(lpp.bNum - 1,"не изм.", -1);
            }
            UpdateLV();
        }

        /// <summary>
        /// Writes str into one slot of row index, or into all five when twoindex is -1. Example:
        /// index 2 with twoindex 1 writes slot 2 + 2·5 = 12; values of twoindex outside -1 to 4
        /// write nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 5), str);
                SetParam((uint)(2 + index * 5), str);
                SetParam((uint)(3 + index * 5), str);
                SetParam((uint)(4 + index * 5), str);
                SetParam((uint)(5 + index * 5), str);
                return;
            }
            switch (twoindex)
            {
                case 0:
                    SetParam((uint)(1 + index * 5), str);
                    break;
                case 1:
                    SetParam((uint)(2 + index * 5), str);
                    break;
                case 2:
                    SetParam((uint)(3 + index * 5), str);
                    break;
                case 3:
                    SetParam((uint)(4 + index * 5), str);
                    break;
                case 4:
                    SetParam((uint)(5 + index * 5), str);
                    break;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree with an explicit stack; it returns the match found
        /// after skipping bSkip earlier matches, or null.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip=0)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement element = stack.Pop();
                if (element.Name == name)
                    if(bSkip==0)
                        return element;
                    else
                        bSkip--;

                // Children are pushed in order and popped last-first, so later children are
                // visited first; this order decides which match counts as the first, second and so
                // on.
                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement) stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        /// <summary>
        /// Same traversal as FindByName, returning the first match in that order.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement element = stack.Pop();
                if (element.Name == name)
                    return element;

                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement) stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        /// <summary>
        /// Walks every TextBox named name. The first _bStep_ matches get a transparent background;
        /// after that, every further match is painted LightGreen and rval ends as the last one
        /// painted.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement rval = null;
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement element = stack.Pop();
                if (element.Name == name)
                {
                    TextBox tb = element as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            rval = element;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }
                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement) stack.Push((FrameworkElement)child);
                }
            }
            return rval;
        }
        /// <summary>
        /// Запустить конвертеры BindConv для ListView
        /// </summary>
        private void BindConv()
        {
        }
        /// <summary>
        /// Корректируем отображение
        /// </summary>
        /// <param name="tb">Изменяемый TextBox</param>
        /// <param name="convParam">Параметр конвертера</param>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;
            Binding b0 = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (b0 == null) return;
            // A Binding already in use cannot be changed, so a new one is built that copies the
            // old settings with only ConverterParameter replaced, then set on the TextBox.
            Binding bind = new Binding()
            {
                Path = b0.Path,
                Converter = b0.Converter,
                ConverterParameter = convParam,
                ElementName = b0.ElementName,
                Mode = b0.Mode,
                UpdateSourceTrigger = b0.UpdateSourceTrigger,
                FallbackValue = b0.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, bind);
        }
        /// <summary>
        /// Изменяет цвет поля вода если не отсутствуют данные для записи (red), либо серый - в противном случае
        /// </summary>
        private void UpdateListView()
        {
            // Re-evaluates the value and background of the five "tb" TextBoxes in each row.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    // ContainerFromIndex returns null for rows whose container has not been
                    // generated, so those rows are skipped.
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        // Skip counts 4 down to 0 pick the fifth, fourth, third, second and first
                        // "tb" match in the traversal order of FindByName.
                        TextBox tb = FindByName("tb", item, 4) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                            proc.UpdateBGDataFrameworkElement(tb);
                        }
                        tb = FindByName("tb", item, 3) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                            proc.UpdateBGDataFrameworkElement(tb);
                        }
                        tb = FindByName("tb", item, 2) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                            proc.UpdateBGDataFrameworkElement(tb);
                        }
                        tb = FindByName("tb", item, 1) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                            proc.UpdateBGDataFrameworkElement(tb);
                        }
                        tb = FindByName("tb", item, 0) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                            proc.UpdateBGDataFrameworkElement(tb);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Устанавливает состояние кнопок вперед / назад /сохранить/поверить/ок/отмена
        /// </summary>
        private void SetEnableDisableButton()
        {
            // Derives the four button states from bStep, the row count and the run flag.
            bool b0 = false;    // кнопка возврат
            bool b1 = false;    // кнопка прогресса
            bool b2 = true;     // кнопки на доступность Ok      "Ok"     - проверку завершить
            bool b3 = true;     // кнопки на доступность Cancel  "Отмена" - проверки заного ...

            if(lstw!=null)
            {
                // Example with 17 rows: Next is enabled for bStep 0 to 15, and Back for bStep 1 to
                // 16.
                if (bStep >= 0 && bStep < (lstw.Items.Count - 1)) b1 = true;
                if (bStep >= 1 && bStep < lstw.Items.Count) b0 = true;
            }

            // During a run, or whenever a row is active, Ok and Cancel stay disabled.
            if (bStep >= 0 || boStart_Stop)
            {
                b2 = false; b3 = false;  //"Ok" "Отмена" ... остаются неактивными чтобы случайно не включить
            }

            btnOk.IsEnabled = b2;
            btnCancel.IsEnabled = b3;
            btnBack.IsEnabled = b0;
            btnNext.IsEnabled = b1;

            UpdateListView();
        }
        /// <summary>
        /// Обработчик кнопки возврата
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Moves back one row but never below 0.
            if (bStep > 0) bStep--;
            SetEnableDisableButton();
        }
        /// <summary>
        /// Обработчик кнопки продвижения
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Same advance as after a recorded reading, including ending the run when no ticked
            // row remains.
            GoNextStep();
        }
        /// <summary>
        /// Обработчик кнопки сохранения
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Converts the measured voltage into power into 75 Ω and into dBm. Example: Uizm = 3.0
            // V gives dU = 9/75 = 0.12 W and dP = 10·log10(120) ≈ 20.8.
            double dU = Double.MinValue;
            double dP = Double.MinValue;
            dU = Uizm * Uizm / 75.0;
            dP = 10.0 * Math.Log10(1000.0 * proc.CheckZero(dU, 1e-06));

            // Only bStep 1, 2 and 3 map to stored parameter groups. Step 0 returns without
            // refreshing the table, and other values store nothing but still refresh.
            switch (bStep)
            {
                case 0:
                    return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = dU.ToString();
                    Param6 = dP.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = dU.ToString();
                    Param12 = dP.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString();
                    Param16 = Uizm.ToString();
                    Param17 = dU.ToString();
                    Param18 = dP.ToString();
                    break;
            }
            UpdateLV();
        }

        /// <summary>
        /// Index of the active row; -1 means none, and GoNextStep treats a value outside the list
        /// as the end of the run.
        /// </summary>
        public int bStep { get; set; }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Mirrors bStep onto four radio buttons; any value other than 1, 2 or 3 checks rb0.
        /// </summary>
        private void rb_Set()
        {
            bool b0 = false, b1 = false, b2 = false, b3 = false;
            switch (bStep)
            {
                case 0: b0 = true; break;
                case 1:
                    b1 = true;
                    break;
                case 2:
                    b2 = true;
                    break;
                case 3:
                    b3 = true;
                    break;
                default:
                    b0 = true;
                    break;
            }
            rb0.IsChecked = b0;
            rb1.IsChecked = b1;
            rb2.IsChecked = b2;
            rb3.IsChecked = b3;

            SetEnableDisableButton();
        }

        private void win_Check_test_gen1_in1_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            // The row TextBoxes exist once this element is loaded, so BindConv runs here as well
            // as on generator status changes.
            BindConv();
        }

        #region Обработчик нажатия кнопки 'Реверс выбора шагов'
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            // Займемся ListView
            if (lstw != null)
            {
                // Flips the tick of every row, including rows without a generated container, then
                // refreshes the checkboxes that do exist.
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_test_gen1_in1_Uвч lpp = lstw.Items[i] as ListParamProverka_Check_test_gen1_in1_Uвч;
                    if (lpp != null) lpp.cbC = !lpp.cbC;
                    if (item != null)
                    {
                        CheckBox cb = FindByName("cb", item, 0) as CheckBox;
                        if (cb != null)
                        {
                            proc.UpdateDataFrameworkElement(cb);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }
        #endregion

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
