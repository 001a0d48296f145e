/*
 * Runs a stepped measurement window. A worker thread raises a set value from dU1 toward dU2 in
 * deltaU steps, sends it with a fixed 50.0 amplitude through the mediator, waits, and then asks
 * for a reading. ReceiveMsg decodes each reply into a current or a phase and plots it against the
 * value that was sent. The two sides hand off through the volatile flags boReadySend_Gen and
 * boReadyRead_Ampl, and iStep decides how a reading is used and how deltaU changes next. onStart
 * must run first: it resets the state, starts the Do thread and arms the flags, and running it
 * again (or passing dU2) stops the thread and the generator. Graph settings, generator values and
 * the curve are saved to and loaded from XML, and GetParam returns the derived values to the base
 * as strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DrvRetHF64;
using proc_func_const;

using System.Threading;

namespace R64_UPKC_PRD
{
    /// <summary>
    /// Логика взаимодействия для check_15_2.xaml
    /// </summary>
    public partial class check_15_2 : CheckMain
    {
        #region <<<~~~~~~~~CONST~~~~~~>>>

        #endregion

        #region <<<~~~~~~~~VALUES~~~~~~>>>
        bool bo1111 = false;

        int icountprov = 0;

        /// <summary>
        /// Выбранный прибор
        /// </summary>
        byte iCheckPribor;

        /// <summary>
        /// Счётчик замеров тока покоя
        /// </summary>
        byte byCount;

        double[] arr2;

        /// <summary>
        /// Шаг алгоритма измерения
        /// </summary>
        int iStep;

        /// <summary>
        /// These fields are shared between the dispatcher thread and the Do worker, which is why
        /// they are volatile. boStart_Stop mirrors the start button. The three ui32 counters record
        /// sends, receipts and requests. boReadySend_Gen lets Do send the next step, and
        /// boReadyRead_Ampl tells ReceiveMsg that the next reply is the reading for that step.
        /// </summary>
        volatile bool boStart_Stop;
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        volatile bool boReadyRead_Ampl;
        volatile bool boReadySend_Gen;

        /// <summary>
        /// Поток циклического опроса
        /// </summary>
        System.Threading.Thread Thread;
        /// <summary>
        /// Ends the loop in Do. It is set by the stop branch of onStart, by RequestStopThread, and
        /// when dUtek passes dU2.
        /// </summary>
        volatile bool boStop;

        double dStep;
        /// <summary>
        /// Raised only while onSetIzmeritel runs during a graph file load.
        /// </summary>
        bool boLoad;

        /// <summary>
        /// startTime_GetRMS_Tek is renewed after each plotted reading; startTime_GetRMS is renewed
        /// when a run starts or the graphs are cleared.
        /// </summary>
        DateTime startTime_GetRMS_Tek = DateTime.Now;
        DateTime startTime_GetRMS = DateTime.Now;

        int countBase = 65536;
        int countMaxEl_1 = 2097152;
        int countMaxEl_2 = 4194304;
        int iCount20 = 48;
        bool bo3db = true;

        /// <summary>
        /// Invariant culture for the XML file, so numbers are written and parsed with a '.'
        /// separator on any locale and a saved file reads back the same.
        /// </summary>
        private readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

        #endregion

        #region <<<~~~~~~~~FIELDS~~~~~~>>>
        /// <summary>
        /// Максимальная цифровая область графика
        /// </summary>
        private static double _dXmin = 0, _dXmax = 120, _dYmin = 0, _dYmax = 120;
        #endregion

        #region <<<~~~~~~~~PROPERTYES~~~~~>>>
        /// <summary>
        /// Начальное напряжение
        /// </summary>
        public double dU1
        {
            get { return _dU1_; }
            // Every change refreshes tbF1 and re-runs CheckErrorsParam, so the constructor's
            // assignments and a file load re-validate the inputs each time.
            set
            {
                _dU1_ = value;

                proc.UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }
        private double _dU1_;

        /// <summary>
        /// Конечное напряжение
        /// </summary>
        public double dU2
        {
            get { return _dU2_; }
            // Same pattern as dU1: refresh tbF2, then validate.
            set
            {
                _dU2_ = value;

                proc.UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
        }
        private double _dU2_;

        /// <summary>
        /// Шаг по напряжению
        /// </summary>
        public double deltaU
        {
            get { return _deltaU_; }
            // Changed by ReceiveMsg on each step as well as by the user. Do reads it both as the
            // increment of dUtek and to size its settling wait. Unlike dU1, this setter refreshes
            // its box without re-validating.
            set
            {
                _deltaU_ = value;

                proc.UpdateDataFrameworkElement(tbdeltaU);
            }
        }
        private double _deltaU_;

        /// <summary>
        /// Напряжение
        /// </summary>
        public double dU
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;

                proc.UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
        }
        private double _dU_;

        /// <summary>
        /// Угол, °
        /// </summary>
        public double dR
        {
            get { return _dR_; }
            // Holds the last plotted Y value: the phase decoded from a UInt16 pair, or the angle
            // computed at steps 3 and beyond.
            set
            {
                _dR_ = value;

              proc.UpdateDataFrameworkElement(tbR);
            }
        }
        private double _dR_;

        /// <summary>
        /// Текущее напряжение
        /// </summary>
        public double dUtek
        {
            get { return _dUtek_; }
            // Current set value. Do adds deltaU to it on the dispatcher thread and sends it;
            // ReceiveMsg uses it as the X of each point.
            set
            {
                _dUtek_ = value;

                proc.UpdateDataFrameworkElement(tbFtek);
            }
        }
        private double _dUtek_;

        /// <summary>
        /// Измеренный ток
        /// </summary>
        public double dAtek
        {
            get { return _dAtek_; }
            // Last decoded reading from ReceiveMsg, written even when the reply is not plotted.
            set
            {
                _dAtek_ = value;
                proc.UpdateDataFrameworkElement(tbAtek);
            }
        }
        private double _dAtek_;

        /// <summary>
        /// Амперметр ток
        /// </summary>
        public double dAout
        {
            get { return _dAout_; }
            set
            {
                _dAout_ = value;
                proc.UpdateDataFrameworkElement(tbAout);
            }
        }
        private double _dAout_;

        /// <summary>
        /// Значимость цетральной полосы
        /// </summary>
        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set { _dFpolosa_Central = value; }
        }
        private double _dFpolosa_Central;

        /// <summary>
        /// Значимость левой полосы
        /// </summary>
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set { _dFpolosa_Left = value; }
        }
        private double _dFpolosa_Left;

        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set { _dFpolosa_Right = value; }
        }
        private double _dFpolosa_Right;

        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }
        private double _dFpolosa_;

        private double Ampl;

        /// <summary>
        /// Предел измрителя
        /// </summary>
        public byte iPredelU
        {
            get { return _iPredelU; }
            // The setter calls onPredelU, which has no body here. The value is saved under
            // Izmeritel/Predel and restored from there.
            set
            {
                _iPredelU = value;
                onPredelU();
            }
        }
        private byte _iPredelU;

        /// <summary>
        /// Пауза между тестами сек
        /// </summary>
        public static double dTpause { get; set; }

        /// <summary>
        /// 3 графика на разных параметрах
        /// </summary>
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            // When true, a new run clears and relabels only graph 1 and leaves the other curves in
            // place for overlay; when false, every graph is cleared. Saved as Graph_Nalogenie.
            set
            {
                _cb3Graph = value;
                proc.UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }
        private bool _cb3Graph = false;

        /// <summary>
        /// Минимум координаты x
        /// </summary>
        public double dXmin
        {
            // _dXmin and the other three bounds are static, so every check_15_2 instance reads and
            // writes the same four values. The mediator constructor resets them to 0 and 120.
            get { return _dXmin; }
            set
            {
                _dXmin = value;
            proc.UpdateDataFrameworkElement(minX);
            }
        }

        /// <summary>
        /// Максимум координаты x
        /// </summary>
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                proc.UpdateDataFrameworkElement(maxX);
            }
        }

        /// <summary>
        /// Минимум координаты Y
        /// </summary>
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                proc.UpdateDataFrameworkElement(minY);
            }
        }
        /// <summary>
        /// Максимум координаты Y
        /// </summary>
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                proc.UpdateDataFrameworkElement(maxY);
            }
        }

        /// <summary>
        /// Минимум координаты x
        /// </summary>
        public bool cbXmin
        {
            get { return _cbXmin; }
            // Each of the four cb* flags marks a manual axis bound. While any of them is true,
            // ReceiveMsg and the file loader skip ResetAllAxes so the manual bounds stay in force.
            set
            {
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
            }
        }
        private bool _cbXmin = false;

        /// <summary>
        /// Максимум координаты x
        /// </summary>
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
            }
        }
        private bool _cbXmax = false;

        /// <summary>
        /// Минимум координаты Y
        /// </summary>
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
            }
        }
        private bool _cbYmin = false;
        /// <summary>
        /// Максимум координаты Y
        /// </summary>
        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                proc.UpdateDataFrameworkElement(cb_maxY);
            }
        }
        private bool _cbYmax;

        #endregion

        #region <<<~~~~~~~~CONSTRUCTORS~~~~~>>>

        /// <summary>
        /// Parameterless path, also run first by the mediator constructor: sizes _Param to 300
        /// entries and _ParamGraph to 5, builds the controls, then hands spButton to the base as
        /// sbRetomHFConnect.
        /// </summary>
        public check_15_2()
            : base()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];

            InitializeComponent();
            sbRetomHFConnect = spButton;
        }
        /// <summary>
        /// Sets up the window for device 3 and record type 3, then gives the generator and graph
        /// fields their starting values. Each assignment goes through its property setter, and
        /// later assignments override earlier ones, so a run starts with dU1 = 0, dU2 = 120, deltaU
        /// = 1 and dU = 1.
        /// </summary>
        public check_15_2(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            iCheckPribor = 3;
            oxypGraph_Manipul.ReesterTypeRecord = 3;
            // Повторяем присвоения предельных значений изменяемых параметров,
            // на случай если окно вызывается второй раз.

            iPredelU = 2;
            cb3Graph=true;
            double _a_, _b_;
            // All four band values start at Double.MinValue; _a_ and _b_ only take part in this
            // chained assignment.
            _a_ = _b_ = _dFpolosa_ = dFpolosa_Right = _dFpolosa_Left = _dFpolosa_Central = Double.MinValue;

            dU1 = 0;
            dU2 = 120;
            deltaU = 1;
            dU = 0.5;

            dU1 = 0;
            dU2 = 120;
            deltaU = 1;
            dU = 1;

            dU1 = 210000;
            dU2 = 10000;
            deltaU = 1000;
            dU = 5;

            dU1 = 0;
            dU2 = 120;
            deltaU = 1;
            dU = 0;

            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;
            dTpause = 15;

            dU1 = 0;
            dU2 = 120;
            deltaU = 1;
            dU = 1;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // начальные параметры частот и напряжения для их контроля

            dU1 = 0;
            dU2 = 120;
            deltaU = 1;
            dU = 1;

            // Applied only when the model has axes. The first axis is titled ° with range 0..270;
            // the second is titled B with range 0..150. Setting AbsoluteMaximum and FilterMaxValue
            // to that maximum stops panning past it and leaves values above it unplotted.
            if (oxypGraph_Manipul.AssertAxes())
            {
                OxyPlot.Axes.Axis ax;
                ax = oxypGraph_Manipul.mm.Model.Axes[0];
                ax.Title = "°";
                ax.Maximum = 270;
                ax.Minimum = 0;
                ax.AbsoluteMaximum = ax.FilterMaxValue = ax.Maximum;

                ax = oxypGraph_Manipul.mm.Model.Axes[1];
                ax.Title = "B";
                ax.Maximum = 150;
                ax.Minimum = 0;
                ax.AbsoluteMaximum = ax.FilterMaxValue = ax.Maximum;
            }
            oxypGraph_Manipul.mm.PolosasChanged += OnPolosa;


        }


        /// <summary>
        /// Кнопка Да
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Stores a PNG snapshot of the graph as the result before closing. Up to ten GUID
            // names in the temp folder are tried until one does not exist; the bitmap is written
            // there, read back, and kept in ParamGraph1 as base64.
            try
            {
                ParamGraph1 = String.Empty;


                // The path is built from the temp environment variable with backslash separators.
                string tempFile = Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\";

                proc.CheckCreateDirectory(tempFile);
                for (int i = 0; i < 10; i++)
                {
                    string sX = System.IO.Path.ChangeExtension(tempFile + Guid.NewGuid().ToString(), "png");
                    if (!System.IO.File.Exists(sX))
                    {
                        if (oxypGraph_Manipul != null)
                        {
                            if (oxypGraph_Manipul.oxypGraph != null)
                            {
                                oxypGraph_Manipul.oxypGraph.SaveBitmap(sX);
                            }
                        }


                        // If no bitmap was written (for example, no graph control), the loop ends
                        // and ParamGraph1 stays empty.
                        if (!System.IO.File.Exists(sX))
                        {
                            break;
                        }

                        byte[] imageArray;
                        try
                        {
                            System.IO.FileStream FS1 = new System.IO.FileStream(sX, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            imageArray = new byte[FS1.Length];
                            FS1.Read(imageArray, 0, (int)FS1.Length);
                            FS1.Close();
                        }
                        catch (Exception ex)
                        {
                            // A read failure returns here before DialogResult is set, so the
                            // window stays open. Any other exception in the try block is swallowed
                            // by the outer catch, and the window still closes.
                            Console.WriteLine("{0}", ex.Message);
                            return;
                        }
                        if (imageArray.Length == 0) break;
                        string base64ImageRepresentationGraph1 = string.Empty;

                        try
                        {

                            base64ImageRepresentationGraph1 = Convert.ToBase64String(imageArray, 0, imageArray.Length);
                            ParamGraph1 = base64ImageRepresentationGraph1;
                            break;
                        }
                        catch (ArgumentNullException)
                        {
                            Console.WriteLine("Binary data array is null.");
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }


            // Both the window's DialogResult and the base Result are set to true.
            DialogResult = Result = true;
            Close();
        }


        #endregion


        private void OnPolosa(object sender, EventArgs e)
        {


        }
        private void OnAnnotation(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Основная функция обработки входного сообщения
        /// </summary>
        /// <param name="message"> сообщение</param>
        /// <param name="command"> код команды</param>
        /// <param name="oParam1"> параметр 1</param>
        /// <param name="oParam2">параметр 2</param>
        public override void ReceiveMsg(Int64 message, Int64 command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handler always runs first; the rest runs only while the window is visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) { return; }
            // The TypeCodes of the first parameters choose the decoding below; a null parameter
            // maps to TypeCode.Empty.
            TypeCode code1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
            TypeCode code2 = (oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType()));
            TypeCode code3 = (oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType()));
        
            // Only signal replies carrying the ADC1 RMS or MKO command are handled.
            if ((message == Messages2.msgSignal || message == Messages2.msgIn2Signal) && (command == Signal.msgADC1_RMS || command == Signal.msgADCs_MKO))
            {

                if (IsVisible)
                {
                    // Defaults when no branch below matches: the current keeps this initial value
                    // and the phase stays Double.MinValue.
                    double _dI__ = -101234;
                    double _dF__ = Double.MinValue;


                    if (oParam1 != null)
                    {
                        if (code1 == TypeCode.UInt64 && oParam2 == null)
                        {
                            UInt64 udI = (UInt64)oParam1;
                            // A UInt64 is divided by the ADC1 or ADC2 divisor, chosen by message,
                            // and square-rooted. For example, a raw value equal to four times the
                            // divisor gives 2.0.
                            _dI__ = Math.Sqrt((double)udI / (message == Messages2.msgSignal ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                        }
                        else
                        if (code1 == TypeCode.Double)
                        {
                            _dI__ = (double)oParam1;

                        }
                        else
                        if (oParam2 != null && code1 == TypeCode.UInt16 && code2 == TypeCode.UInt16)
                        {
                            // Two UInt16 values give a phase: the second divided by the first,
                            // scaled to 360, so 250 and 1000 give 90°. The current is then forced
                            // to 0.
                            UInt16 u16_0 = (UInt16)oParam1;
                            UInt16 u16_1 = (UInt16)oParam2;
                            /// сдвиг фаз полная фаза 360°
                            _dF__ = 360.0 * u16_1 / proc.CheckZero(u16_0,1.0E-6);
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(Messages2.msgProcessJournal, 1, String.Format("U = {1}, Манипуляция y= {0}, a0 = {2} a1 = {3}", _dF__, dUtek, u16_0, u16_1));
                            }));
                            _dI__ = 0.0;
                        }
                        else
                        if (oParam2 != null && code1 == TypeCode.UInt32 && code2 == TypeCode.UInt32)
                        {
                            UInt32 u32_0 = (UInt32)oParam1;
                            UInt32 u32_1 = (UInt32)oParam2;

                            // Two UInt32 values are turned into both ratios, each scaled by 360,
                            // and only logged; the phase stays Double.MinValue and the current
                            // becomes 0.
                            double _1_cosF2 = (double)u32_0 / proc.CheckZero((double)u32_1, 1.0E-6);
                            double _2_cosF2 = (double)u32_1 / proc.CheckZero((double)u32_0, 1.0E-6);

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(Messages2.msgProcessJournal, 1, String.Format("U = {2}, Манипуляция 2 y= {0} {1}, a0 = {3} a1 = {4}", _1_cosF2 * 360, _2_cosF2 * 360, dUtek, u32_0, u32_1));
                            }));
                            _dI__ = 0.0;
                        }
                    }


                    // These setters touch controls, so they run through the dispatcher; Invoke
                    // waits until they finish.
                    Dispatcher.Invoke(new Action(() => { dAtek = _dI__; dR = _dF__; }));

                    // Only a reply that Do has asked for is plotted. Below, the flag is cleared
                    // and boReadySend_Gen is set, which lets Do send the next step.
                    if (boReadyRead_Ampl )
                    {
                        // Copied before the Invoke so the point keeps the X of this reading.
                        double _dUTek = dUtek;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // The baseline MinusI is subtracted and a negative result is clamped
                            // to 0; for example, 0.12 − 0.15 gives 0.
                            double _dI_ = _dI__ -  MinusI;
                            if (_dI_ < 0)
                            {
                                _dI_ = 0;
                            }
                            // A return inside this lambda leaves only the lambda. The code after
                            // Invoke still clears the flag, bumps ui32_MultGet and sets
                            // boReadySend_Gen, so steps 1 and 2 raise the counter twice.
                            switch (iStep)
                            {
                                case 0:
                                    return;

                                // Step 1 takes five readings. The first two are stored as MinusI,
                                // and the second one wins. The third sets K1 true and restarts
                                // input 2, and the fourth is only counted. At the fifth, I_pok
                                // becomes that reading minus MinusI, K1 is set false, and the step
                                // advances with deltaU 0.25.
                                case 1:
                                    I_pok = _dI__;
                                    if (byCount < 2)
                                    {
                                        byCount++;
                                        MinusI = _dI__;
                                    }
                                    else
                                    {
                                        if (byCount == 2)
                                        {
                                            base.Digital_OUT_K1(true);
                                            
                                            StartIn2(2, 1, 1, 1, 4);

                                        }
                                        if (byCount < 4)
                                        {
                                            byCount++;
                                        }
                                        else
                                        {
                                            double dd = I_pok - MinusI;
                                            I_pok = dd;
                                            base.Digital_OUT_K1(false);

                                            // Half-second pause after K1 is set false; it runs on
                                            // the dispatcher thread.
                                            proc.ThreadSleep(500, 50);
                                            iStep++;
                                            deltaU = 0.25;
                                        }
                                    }
                                    boReadyRead_Ampl = false;
                                    ui32_MultGet++;
                                    return;

                                // Step 2 plots the phase from this reply against the value that
                                // was sent, with no division by I_pok.
                                case 2://Оп 3д

                                    oxypGraph_Manipul.AddPointToGraph(bNumberActiveGraph, _dUTek, _dF__);
                                    // Next increment: 10 while dUtek is below 100, otherwise 1.
                                    // For example, at dUtek 40 the next value sent is 50, and Do
                                    // then waits 20 s before requesting the reading.
                                    deltaU = 1;
                                    if (dUtek < 100)
                                    {
                                        deltaU = 10;
                                    }
                                    else if (dUtek < 25)
                                    {
                                        deltaU = 5;
                                    }
                                    else if (dUtek < 15)
                                    {
                                        deltaU = 1;
                                    }
                                    else if (dUtek < 5)
                                    {
                                        deltaU = 0.5;
                                    }
                                    boReadyRead_Ampl = false;
                                    ui32_MultGet++;
                                    return;


                                // Steps 3 to 7 each move to the next step once dUtek passes a
                                // threshold, and set the step size for it; step 8 keeps 12.5.
                                // Because iStep is raised before the iStep == 7 test below, the
                                // reading that enters step 7 is already checked against 100.
                                case 3:
                                    if (dUtek > 15)
                                    {
                                        iStep++;
                                        deltaU = 6.25;
                                    }
                                    break;

                                case 4:
                                    if (dUtek > 21.25)
                                    {
                                        iStep++;
                                        deltaU = 12.5;
                                    }
                                    break;

                                case 5:
                                    if (dUtek > 96.25)
                                    {
                                        iStep++;
                                        deltaU = 1.25;
                                    }
                                    break;

                                case 6:
                                    if (dUtek > 97.5)
                                    {
                                        iStep++;
                                        deltaU = 0.625;
                                    }
                                    break;

                                case 7:
                                    if (dUtek > 102.5)
                                    {
                                        iStep++;
                                        deltaU = 12.5;
                                    }
                                    break;
                                case 8:
                                    deltaU = 12.5;

                                    break;
                            }

                            // The angle is the cleaned current as a fraction of I_pok, times 360;
                            // for example, 0.05 over 0.2 gives 90.
                            double _dA = 360 * _dI_ / proc.CheckZero(I_pok);
                            // Within half a step of 100 (±0.3125 at step 0.625), the angle and
                            // current are kept as y100 and I100. The active curve is then searched
                            // for the first point with Y up to 270 that rises above y100 − 15, and
                            // Upm is the X where the line from the previous point crosses that
                            // level. If the first such point already qualifies, it is paired with
                            // itself.
                            if (iStep == 7)
                            {
                                if (Math.Abs(dUtek - 100) < deltaU / 2)
                                {
                                    y100 = _dA;
                                    I100 = _dI_;

                                    if (oxypGraph_Manipul.AssertGraph(bNumberActiveGraph))
                                    {
                                        // The series index is the active graph's 1-based number
                                        // minus one.
                                        var ls = (OxyPlot.Series.LineSeries)oxypGraph_Manipul.mm.Model.Series[bNumberActiveGraph - 1];
                                        double prY = -1, prX = -1;
                                        foreach (var p in ls.Points)
                                        {
                                            if (p.Y <= 270)
                                            {
                                                if (prY < 0)
                                                {
                                                    prY = p.Y;
                                                    prX = p.X;
                                                }
                                                if (p.Y  > y100 - 15)
                                                {
                                                    Upm = proc.GetPointCrossZeroLineY(p.X, p.Y, prX, prY, y100 - 15);
                                                    break;
                                                }
                                                else
                                                {
                                                    prY = p.Y;
                                                    prX = p.X;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            dR = _dA;
                            oxypGraph_Manipul.AddPointToGraph(bNumberActiveGraph, _dUTek, _dA);
                            string sM = String.Format("на график y = {1}°, _dI__ = {2} А, Uвых {3} В, I_pok = {0}, шаг {4}, I_чист = {5}", I_pok, _dA, _dI__, dUtek, iStep, _dI_);
                            SendMsg(Messages2.msgProcessJournal, 1, sM);
                        }));
                        boReadyRead_Ampl = false;
                        ui32_MultGet++;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            startTime_GetRMS_Tek = DateTime.Now;
                            // Axes are rescaled automatically only while no manual bound is
                            // ticked.
                            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                            {
                                oxypGraph_Manipul.oxypGraph.ResetAllAxes();
                            }
                            oxypGraph_Manipul.oxypGraph.RefreshPlot(true);

                        }));
                        // Last step of the handshake: Do may now send the next value.
                        boReadySend_Gen = true;
                    }

                }
            }// msgSignal...

        }

        /// <summary>
        /// Активный номер графика
        /// </summary>
        byte bNumberActiveGraph = 1;

        /// <summary>
        /// Формируем заголовок активного графика
        /// </summary>
        /// <param name="iNumGraph">Номер графика</param>
        /// <param name="stTitle">Заголовок</param>
        /// <returns></returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // Graph numbers are 1-based. The title goes on series iNumGraph − 1 and every other
            // series gets an empty title, so only the active curve is named. An empty title
            // becomes Z текущий. Returns 0 on success, or -1 when that graph does not exist.
            if (oxypGraph_Manipul.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == String.Empty || stTitle == "")
                {
                    stTitle = "Z текущий";
                }
                if (oxypGraph_Manipul.AssertGraphSeries())
                {
                    for (int i = 0; i < oxypGraph_Manipul.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_Manipul.AssertGraph(i))
                        {
                            ((OxyPlot.Series.LineSeries)oxypGraph_Manipul.GetSeries(i)).Title = (iNumGraph - 1 == i ? stTitle : String.Empty);
                        }
                    }
                }

                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Очистка графиков
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Clears every curve, restarts the run timer, then rescales the axes.
            startTime_GetRMS = DateTime.Now;
            oxypGraph_Manipul.ClearPointsAllGraph();
            oxypGraph_Manipul.oxypGraph.ResetAllAxes();
            oxypGraph_Manipul.oxypGraph.RefreshPlot(false);
        }


        /// <summary>
        /// Автомашатб
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_Manipul.oxypGraph.ResetAllAxes();
            oxypGraph_Manipul.oxypGraph.RefreshPlot(false);
        }
        public double y100
        {
            get { return _y100; }
            set
            {
                _y100 = value;

                proc.UpdateDataFrameworkElement(tby100);
            }
        }
        private double _y100;

        public double I100
        {
            get { return _I100; }
            set
            {
                _I100 = value;

                proc.UpdateDataFrameworkElement(tbI100);
            }
        }
        private double _I100;

        /// <summary>
        /// Baseline-corrected current from step 1; it is the divisor of the angle formula in
        /// ReceiveMsg.
        /// </summary>
        public double I_pok
        {
            get { return _IPok; }
            set
            {
                _IPok = value;

                proc.UpdateDataFrameworkElement(tbI_pok);
            }
        }
        private double _IPok;

        public double Unm
        {
            get { return _unm; }
            set
            {
                _unm = value;

                proc.UpdateDataFrameworkElement(tbU_нач_ман);
            }
        }
        private double _unm;

        /// <summary>
        /// Set by the crossing search at step 7.
        /// </summary>
        public double Upm
        {
            get { return _upm; }
            set
            {
                _upm = value;

                proc.UpdateDataFrameworkElement(tbU_полн_ман);
            }
        }
        private double _upm;

        /// <summary>
        /// Запуск или остановка измерения + изменение выделения кнопки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // Toggles the run state; while running, OK, Cancel and file load/save are disabled.
            boStart_Stop = !boStart_Stop;


            btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = (!boStart_Stop);
            this.btnStartStop.IsChecked = this.boStart_Stop;
            if (boStart_Stop)
            {
                // On start, the hardware parameters are set, K1 is set false and the graphs are
                // prepared before the worker thread starts.
                SetParamRetom(null);

                ___Button___Старт_.Content = "Стоп";
                base.Digital_OUT_K1(false);

                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_Manipul.ClearPointsGraph(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_Manipul.ClearPointsAllGraph();
                    SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
                }
                oxypGraph_Manipul.oxypGraph.RefreshPlot(true);



                // Fresh run state: dUtek starts at dU1, the results are set to Double.MinValue so
                // GetParam reports that value if nothing gets measured, and MinusI is cleared.
                dUtek = dU1;
                deltaU = dStep = 0;
                I_pok = I100 = y100 = Unm = Upm = Double.MinValue;
                MinusI = 0;

                boStop = false;
                iStep = 0;
                byCount = 0;
                // iStep is 0 and boStart is cleared just below, so Do sends nothing until the
                // setup finishes.
                Thread = new Thread(Do);
                Thread.Start();
                double Timeout = 5; // 5 сек.
                DateTime dtWithout = DateTime.Now;
                // Waits up to 5 s for the thread to report alive. On timeout, a warning is shown
                // and the failure branch below runs.
                while (!Thread.IsAlive)
                {
                    if (((TimeSpan)(DateTime.Now - dtWithout)).TotalMilliseconds / 1000.0 > Timeout)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (Thread.IsAlive)
                {
                    boStart = false;

                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    // Output and input 2 are started, followed by a 2 s pause before the handshake
                    // is armed.
                    StartOut2(50, 0, 1);         // по умолчанию 50 Гц и 0 В


                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Messages2.msgProcessJournal, 1, "Манипуляция  СТАРТ ");
                    }));




                    StartIn2(2, 1,0, 0, 4);

                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                    proc.ThreadSleep(2000, 50);
                    // Arming: boReadyRead_Ampl = true makes the first reply count as the reading
                    // for dU1. Do keeps waiting for boReadySend_Gen, which ReceiveMsg sets after
                    // plotting that reply, or which Do's own 10 s watchdog forces.
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    boReadyRead_Ampl = true;
                    boStart = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Messages2.msgProcessJournal, 1, "Manupul  начинаем ");
                    }));
                    // iStep ends at 2, so readings are plotted as phase from the start.
                    iStep = 1;
                    iStep = 2;
                }
                else
                {
                    // The thread did not start. The stop flags are set, and onStart calls itself;
                    // since boStart_Stop is still true, that call runs the stop branch and
                    // restores the button.
                    boStart = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Messages2.msgProcessJournal, 1, "Manupul  опрос не запустился");
                    }));
                    // Событие КНОПКИ ОБРАТНО
                    onStart(null, null);
                }
            }
            else
            {
                // On stop, the worker is ended first. The generator is then set to frequency 0.0
                // and amplitude 50.0, a 15 s notice is shown, and the dgen_out,
                // DigitalOUT_K2_close and dc232 commands are sent.
                ___Button___Старт_.Content = "Старт";
                iStep = 0;
                boStop = true;
                RequestStopThread();

                base.SendMsg(Messages2.msgSet, Set.dgen_f, 0.0);
                base.SendMsg(Messages2.msgSet, Set.dgen_A, 50.0);

                proc_func_const.MessageBoxEx.Show(this, "Подождите 15 сек. происходит выключение генератора", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 15000, true);
                base.SendMsg(Messages2.msgSet, Set.dgen_out);
                base.SendMsg(Messages2.msgSet, Set.DigitalOUT_K2_close);
                base.SendMsg(Messages2.msgGetIn2Signal, Set.dc232);
                boReadyRead_Ampl = false;
                boStart = false;
                boStop = true;
                // This second call only sets boStop again, because the first call cleared Thread.
                RequestStopThread();

                ___AutoMashtab__Click(null, null);


            }
        }

        /// <summary>
        /// Выбор предел 3 В или 300
        /// </summary>
        private void onPredelU()
        {
        }

        /// <summary>
        /// Выбор предел 3 В или 300
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        private void onRin(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// ThreadFunc- этот тот код, который будет выполняться в потоке
        /// </summary>
        public void Do()
        {
            // Worker loop. All the work of one step runs inside a Dispatcher.Invoke, so the worker
            // blocks until the dispatcher thread has sent the value, waited, and requested the
            // reading.
            double dTimeout = 10;
            DateTime dt = DateTime.Now;

            while (!boStop)
            {
                if (!boStart)
                {
                    proc.ThreadSleep(20, 50);
                    continue;
                }

                // Watchdog: if no request has gone out for 10 s (dt is reset after each request),
                // the handshake is forced so the next step is sent even without a reading.
                if (((TimeSpan)(DateTime.Now - dt)).TotalMilliseconds / 1000.0 > dTimeout)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40, 50);
                    continue;
                }
                // Waiting for ReceiveMsg; this check loops without sleeping.
                if (boReadyRead_Ampl)
                {
                    continue;
                }
                // iStep 0 means idle or stopped, so nothing is sent.
                if (iStep == 0)
                {
                    continue;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    // Cleared first so the loop cannot send twice before the reply arrives.
                    boReadySend_Gen = false;              
                    dUtek += deltaU;
                    // Past dU2 the run ends; boStart_Stop is still true, so onStart takes its stop
                    // branch.
                    if (dUtek > dU2)
                    {
                        onStart(null,null);
                        boStop = true;
                        return;
                    }
                    // The swept value goes out as dgen_f, with dgen_A fixed at 50.0.
                    base.SendMsg(Messages2.msgSetF, Set.dgen_f, dUtek);
                    base.SendMsg(Messages2.msgSetF, Set.dgen_A, 50.0);
                    ui32_GenSend++;
                    // The settling wait grows with the step at 2000 per unit: 0.25 gives 500 and
                    // 12.5 gives 25000.
                    proc.ThreadSleep((int)(deltaU*1000.0*2.0), 50);

                    // Then waits 1.25 times the ADC2 measurement time from the driver, or 1.25 ×
                    // 2000 = 2500 when that time is not available.
                    double dd = 2000.0;
                    if (drv != null)
                    {
                        var parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                        if (parameters != null)
                        {
                            if (parameters.ADC2.ParamADC.dTimeIzmer != null)
                            {
                                dd = (double)parameters.ADC2.ParamADC.dTimeIzmer;
                            }
                        }
                    }
                    proc.ThreadSleep((int)(dd * 1.25), 50);
                    // Below step 2 the ADC2 RMS is requested; from step 2 on, the MKO reading that
                    // ReceiveMsg plots.
                    if (iStep < 2)
                    {
                        base.SendMsg(Messages2.msgGetIn2Signal, Signal.msgADC2_RMS);
                    }
                    else
                    {
                        base.SendMsg(Messages2.msgGetIn2Signal, Signal.msgADCs_MKO);
                    }
                    ui32_MultSendGet++;

                    // Armed last, so ReceiveMsg plots only a reply that follows this request; dt
                    // restarts the 10 s watchdog.
                    boReadyRead_Ampl = true;
                    dt = DateTime.Now;
                }));
                continue;
            }
        }
        /// <summary>
        /// Реализация закрытия потока циклического опроса
        /// </summary>
        protected void RequestStopThread()
        {
            // Gives Do 100 ms to leave its loop on boStop, then aborts it. Clearing Thread makes a
            // repeat call do nothing beyond setting boStop.
            boStop = true;
            if (Thread != null)
            {
                Thread.Join(100);
                Thread.Abort();
            }
            Thread = null;
        }

        /// <summary>
        /// Реализация закрытия потока циклического опроса
        /// </summary>
        public override void RequestStopAllThread()
        {
            // The base's stop-all entry point; this window owns only the Do thread.
            RequestStopThread();

        }


        #region Графики
        /// <summary>
        /// Запуск интефеса установка минимального и максимального значений координат графика
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_Manipul.Set_AXES_MinMax();
        }
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is the user's documents plus MainDir, with doubled backslashes
            // collapsed. The last used path, kept under key 2, supplies the file name and folder
            // when present.
            string strInitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            strInitialDirectory = strInitialDirectory.Replace(@"\\", @"\");
            string strfilename = "RETOM_HF64_graph." + R64_UPKC_PRD.Properties.Resources.strFilter_Ext_Graph;

            string st = (string)proc.GetReesterData(2, "");
            if (!String.IsNullOrEmpty(st))
            {
                string temp = proc.GetFileName(st);
                if (!String.IsNullOrEmpty(temp))
                {
                    strfilename = temp;
                }

                temp = proc.GetDirectoryName(st);
                if (!String.IsNullOrEmpty(temp))
                {
                    strInitialDirectory = temp;
                }
            }

            var dlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = R64_UPKC_PRD.Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(R64_UPKC_PRD.Properties.Resources.strFilter_Graph, R64_UPKC_PRD.Properties.Resources.strFilter_Ext_Graph),
                FileName = strfilename,
                InitialDirectory = strInitialDirectory
            };

            // Show open file dialog box
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    proc.SetReesterData(2, dlg.FileName, "");
                    // Order matters. LoadXmlFileGraph sets the fields and curves, then the device
                    // labels are refreshed with boLoad raised, then the axes are rescaled unless
                    // the file turned on a manual bound.
                    LoadXmlFileGraph(dlg.FileName);
                    OnAnnotation(null, null);
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    {
                        oxypGraph_Manipul.oxypGraph.ResetAllAxes();
                    }

                    oxypGraph_Manipul.oxypGraph.RefreshPlot(true);
                }
            }
        }
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string strInitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            strInitialDirectory = strInitialDirectory.Replace(@"\\", @"\");


            string st = (string)proc.GetReesterData(2, "");
            if (!String.IsNullOrEmpty(st))
            {
                string temp = proc.GetDirectoryName(st);
                if (!String.IsNullOrEmpty(temp))
                {
                    strInitialDirectory = temp;
                }
            }

            proc.CheckCreateDirectory(strInitialDirectory);
            DateTime dtNow = DateTime.Now;

            // dd holds the year and yy the day, so the suggested name reads day.month.year,
            // unpadded, before the extension.
            int dd = (int)dtNow.Year;
            int mm = (int)dtNow.Month;
            int yy = (int)dtNow.Day;

            var dlg = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = R64_UPKC_PRD.Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(R64_UPKC_PRD.Properties.Resources.strFilter_Graph, R64_UPKC_PRD.Properties.Resources.strFilter_Ext_Graph),
                FileName = "RETOM_HF64_graph_" + yy.ToString() + "." + mm.ToString() + "." + dd.ToString() + "." + R64_UPKC_PRD.Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = strInitialDirectory
            };

            // Show open file dialog box
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    // The chosen path is remembered under key 2, which the load dialog also reads.
                    proc.SetReesterData(2, dlg.FileName, "");
                    SaveXmlFileGraph(dlg.FileName);
                }
            }

        }


        /// <summary>
        /// Сохранение графика
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Writes the format LoadXmlFileGraph reads: Info (time and assembly version), the base
            // RETOM parameters, then Parametrs holding the axis bounds, device, generator values,
            // range and the graph control's Data_Graph_ block. Returns false for an empty path or
            // any write error; a write error is also shown to the user.
            if (String.IsNullOrEmpty(xmlfile))
            {
                return false;
            }

            bool boResult = true;
            
            try
            {
                // The writer opens the file itself; the graph control writes its curve into Data_Graph_.
                System.Xml.XmlTextWriter AXE_FTWriter
                    = new System.Xml.XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);

                // Параметры записи файла
                AXE_FTWriter.Formatting = System.Xml.Formatting.Indented;

                AXE_FTWriter.WriteStartDocument();

                AXE_FTWriter.WriteStartElement("RETOM-HF64"); // Начало

                // Информация о файле
                AXE_FTWriter.WriteStartElement("Info");
                // The time is written with round-trip kind, so the offset or UTC marker is kept.
                AXE_FTWriter.WriteAttributeString("DateTime", System.Xml.XmlConvert.ToString(
                                 DateTime.Now,
                                 System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
                // Compared on load; a mismatch asks before the file is loaded.
                AXE_FTWriter.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                AXE_FTWriter.WriteEndElement();

                WriteParametrs_RETOM(AXE_FTWriter);

                AXE_FTWriter.WriteStartElement("Parametrs");
                // bool.ToString gives True or False, which bool.TryParse accepts on load.
                AXE_FTWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci)); 
                //
                AXE_FTWriter.WriteStartElement("Window_Graph_MinX");
                AXE_FTWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                AXE_FTWriter.WriteStartElement("Window_Graph_MinY");
                AXE_FTWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                AXE_FTWriter.WriteStartElement("Window_Graph_MaxX");
                AXE_FTWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                AXE_FTWriter.WriteStartElement("Window_Graph_MaxY");
                AXE_FTWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                AXE_FTWriter.WriteComment("Пара приборов");
                AXE_FTWriter.WriteStartElement("Pribors");
                AXE_FTWriter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                // Данные генератора
                AXE_FTWriter.WriteComment("Данные генератора");
                AXE_FTWriter.WriteStartElement("Generator");
                AXE_FTWriter.WriteAttributeString("F1", dU1.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("F2", dU2.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("Fstep", deltaU.ToString(Ci));
                AXE_FTWriter.WriteAttributeString("U", dU.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                // Данные измерителя
                AXE_FTWriter.WriteComment("Данные измерителя");
                AXE_FTWriter.WriteStartElement("Izmeritel");
                AXE_FTWriter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                AXE_FTWriter.WriteEndElement();
                //
                AXE_FTWriter.WriteComment("Данные графиков");
                // Данные графиков
                AXE_FTWriter.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_Manipul.SaveXmlFileGraph(AXE_FTWriter);
                AXE_FTWriter.WriteEndElement(); ///Data_Graph_
                AXE_FTWriter.WriteEndElement();///Parametrs

                // Конец, закрывает RETOM-HF64
                AXE_FTWriter.WriteEndDocument();
                AXE_FTWriter.Flush();
                AXE_FTWriter.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                boResult = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return boResult;
        }

        /// <summary>
        /// Чтение графика
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <returns></returns>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Reads the file in one forward pass and applies each known element through its
            // property setter, so the bound controls refresh and the inputs re-validate. It then
            // closes the reader and lets the graph control load the curves from the same file;
            // that call's result is returned. Unknown elements are passed over.
            if (String.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            if (!System.IO.File.Exists(xmlfile))
            {
                return false;
            }

            bool boResult = true;

            try
            {

                System.Xml.XmlTextReader AXE_FTReader
                    = new System.Xml.XmlTextReader(xmlfile);
                // With no resolver, external resources referenced by the file are not fetched.
                AXE_FTReader.XmlResolver = null;

                double dd;
                int ii;
                bool bb = false;

                while (!AXE_FTReader.EOF)
                {
                    AXE_FTReader.Read();
                    if (AXE_FTReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (AXE_FTReader.Name)
                        {
                            case "Info":
                                // A missing version attribute also counts as a mismatch. The
                                // prompt defaults to Yes after 10 s; No closes the reader and
                                // returns false.
                                string sV = AXE_FTReader.GetAttribute("SoftwareVersion");
                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != sV)
                                {
                                    if (MessageBoxEx.Show(
                                    "Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                    "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000) == MessageBoxResult.No)
                                    {
                                        AXE_FTReader.Close();
                                        return false;
                                    }
                                }
                                break;

                            case "Parametrs":
                                bool boXmin = false;
                                bb = false;
                                bool.TryParse(AXE_FTReader.GetAttribute("Type_Graph"), out bb);
                                boXmin = false;
                                if (bool.TryParse(AXE_FTReader.GetAttribute("Graph_Nalogenie"), out boXmin))
                                {
                                    cb3Graph = boXmin;
                                }
                                break;

                            case "Window_Graph_MinX":
                                // Each bound and its Used flag are parsed separately; a value that
                                // fails to parse leaves the current one in place.
                                if (double.TryParse(AXE_FTReader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dXmin = dd;
                                }
                                bb = false;
                                if (bool.TryParse(AXE_FTReader.GetAttribute("Used"), out bb))
                                {
                                    cbXmin = bb;
                                }
                                break;
                            
                            case "Window_Graph_MinY":
                                if (double.TryParse(AXE_FTReader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dYmin = dd;
                                }
                                bb = false;
                                if (bool.TryParse(AXE_FTReader.GetAttribute("Used"), out bb))
                                {
                                    cbYmin = bb;
                                }
                                break;
                            
                            case "Window_Graph_MaxX":
                                if (double.TryParse(AXE_FTReader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dXmax = dd;
                                }
                                bb = false;
                                if (bool.TryParse(AXE_FTReader.GetAttribute("Used"), out bb))
                                {
                                    cbXmax = bb;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(AXE_FTReader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dYmax = dd;
                                }
                                bb = false;
                                if (bool.TryParse(AXE_FTReader.GetAttribute("Used"), out bb))
                                {
                                    cbYmax = bb;
                                }
                                break;
                            //
                            case "Generator":
                                // These values go through their setters, so dU1, dU2 and dU each
                                // re-run CheckErrorsParam.
                                if (double.TryParse(AXE_FTReader.GetAttribute("F1"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dU1 = dd;
                                }
                                if (double.TryParse(AXE_FTReader.GetAttribute("F2"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dU2 = dd;
                                }
                                if (double.TryParse(AXE_FTReader.GetAttribute("Fstep"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    deltaU = dd;
                                }
                                if (double.TryParse(AXE_FTReader.GetAttribute("U"), System.Globalization.NumberStyles.Number, Ci, out dd))
                                {
                                    dU = dd;
                                }
                                break;
                            //
                            case "Izmeritel":
                                if (int.TryParse(AXE_FTReader.GetAttribute("Predel"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                {
                                    iPredelU = (byte)ii;
                                }
                                break;

                            case "Pribors":
                                if (int.TryParse(AXE_FTReader.GetAttribute("In"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                {
                                    iCheckPribor = (byte)ii;
                                }
                                break;
                            case "Data_Graph_":
                                {
                                    // With a count, reading stops at the first end tag, at a child
                                    // not named Data_Graph, or after the first Data_Graph, whose N
                                    // attribute is parsed.
                                    int iCount = 0;
                                    double.TryParse(AXE_FTReader.GetAttribute("Marker_Horizontal_1"), System.Globalization.NumberStyles.Number, Ci, out dd);
                                    if (int.TryParse(AXE_FTReader.GetAttribute("Count_Graph"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                    {
                                        iCount = ii;
                                    }
                                    // With no count, or a count below one, no curve data is read here: the
                                    // element holds the graph control's own copy, which the control reads after this loop.
                                    if (iCount < 1) { AXE_FTReader.Skip(); break; }

                                    while (AXE_FTReader.Read())
                                    {
                                        if (AXE_FTReader.NodeType == System.Xml.XmlNodeType.EndElement)
                                        {
                                            break;
                                        }
                                        if (AXE_FTReader.NodeType != System.Xml.XmlNodeType.Element)
                                        {
                                            continue;
                                        }
                                       
                                        if (AXE_FTReader.Name != "Data_Graph")
                                        {
                                            break;
                                        }
                                        int i = 0;

                                        if (int.TryParse(AXE_FTReader.GetAttribute("N"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                        {
                                            i = ii;
                                        }
                                        break;
                                    }

                                }
                                break;
                        }
                    }
                }// AXE_FTReader.EOF
                AXE_FTReader.Close();
                // The graph control reopens the file for the curves only after this reader is
                // closed.
                boResult = oxypGraph_Manipul.LoadXmlFileGraph(xmlfile);
            } // попытка
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                boResult = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            
            return boResult;
        }

        #endregion

         /// <summary>
         /// Baseline subtracted from each reading in ReceiveMsg; reset to 0 by onStart and taken
         /// from the first readings of step 1.
         /// </summary>
         double MinusI = 0.0;
        /// <summary>
        /// Labels the two range buttons by device number: 0 shows 3 В/300 В, 2 shows 100 мА/1 А and
        /// 4 shows 1 В/100 В. Devices 1 and 3 get the same texts as 2 and 4 but with both buttons
        /// hidden and disabled, and other numbers leave the buttons as they are. spRizm is shown
        /// only for device 4.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:

                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;

                case 2:/// Ptek
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;

                case 1:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;

                case 4://  Ptek
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;

                case 3:///Utek
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
            }
            spRizm.Visibility = iPribor == 4 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Выбор предел 3 В или 300
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            // Both handlers reapply the labels for the current iPredelU and iCheckPribor.
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        /// <summary>
        /// Выбор предел 3 В или 300
        /// </summary>
        private void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Сохранить графику файл PNG
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null result skips saving; otherwise the graph is saved as PNG and its folder is
            // opened.
            string sX = proc.GetFilename(3 ,
                ".png files|*.png", "png",true);
            if (sX != null)
            {
                oxypGraph_Manipul.oxypGraph.SaveBitmap(sX);
                proc.OpenContainingFolder(sX);
            }
        }
        private void oxypGraph_Manipul_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Нет данных для таблицы");
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }

        private void win_Check_15_2_Loaded(object sender, RoutedEventArgs e)
        {
        }


        public override UPKC_PRD_Param_and_Result GetParam()
        {
            // Results go out as current-culture strings in slots 1, 2, 3, 5 and 9. Values not
            // measured since onStart read as Double.MinValue, and base.GetParam builds the
            // returned object.
            Param1 = I_pok.ToString();
            Param2 = I100.ToString();
            Param3 = Unm.ToString();
            Param5 = Upm.ToString();
            Param9 = y100.ToString();
            return base.GetParam();
        }
    }
}
