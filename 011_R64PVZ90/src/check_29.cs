/*
 * Sweeps a generator through a band around dFprm, reads two ADC inputs at each step, plots
 * attenuation in dB against frequency and, after the top of the band, finds the band edges at 3 dB
 * below the curve's peak. onStart prepares the hardware and starts Do on a worker thread. Do steps
 * dFtek, sets the output and requests readings, and ReceiveMsg stores the readings and computes
 * each point. The two sides hand over through the volatile flags boReadySend_Gen and
 * boReadyRead_Ampl, with a 10-second watchdog in Do. GetParam, SetParam and the XML save and load
 * carry results and settings in and out.
 */
#pragma warning disable 1591

namespace R64_PVZ_90
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Globalization;
    using System.Xml;
    using System.Text;
    using System.IO;
    using System.Linq;
    using OxyPlot;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Collections.ObjectModel;
    using DrvRetHF64;
    using common_proc;
    using proc_func_const;

    public partial class check_29 : CheckMain
    {
        #region Свойства
        private bool bo1111;

        private int icountprov;

        private double _dFprm_;
        /// <summary>
        /// Точное значения частоты
        /// </summary>
        public double dFprm
        {
            get { return _dFprm_; }
            set
            {
                // Setting the frequency reruns SetNorma, which picks dR1 and the norm texts, and
                // Set_F(false), which recentres dF1 and dF2 at ±30000 without touching Param5.
                // E.g. 285000 gives dR1 = 22.3 and a band of 255000 to 315000.
                _dFprm_ = value;
                tbFprm.UpdateDataFrameworkElement();
                SetNorma();
                CheckErrorsParam();
                Set_F(false);
            }
        }

        /// <summary>
        /// Divisor in the resistance term 10·log10(dR2/dR1) of the attenuation formula in
        /// ReceiveMsg. SetNorma overwrites it whenever dFprm changes.
        /// </summary>
        private double _dR1_;
        /// <summary>
        /// Сопротивление для правильной работы
        /// </summary>
        public double dR1
        {
            get { return _dR1_; }
            set
            {
                _dR1_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbR1);
            }
        }

        /// <summary>
        /// Numerator of that resistance term. The constructor sets it to 75.
        /// </summary>
        private double _dR2_;
        /// <summary>
        /// Сопротивление для тестирования
        /// </summary>
        public double dR2
        {
            get { return _dR2_; }
            set
            {
                _dR2_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbR2);
            }
        }

        /// <summary>
        /// Lower sweep bound. onStart starts at Math.Min(dF1, dF2), so dF1 may lie above dF2. Set_F
        /// overwrites it with dFprm - 30000.
        /// </summary>
        private double _dF1_;
        /// <summary>
        /// Минимальная частота сигнала для тестирования
        /// </summary>
        public double dF1
        {
            get { return _dF1_; }
            set
            {
                _dF1_ = value;
                tbF1.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Upper sweep bound. Do stops once dFtek passes Math.Max(dF1, dF2) by more than half of
        /// dStepF.
        /// </summary>
        private double _dF2_;
        /// <summary>
        /// Максимальная частота сигнала для тестирования
        /// </summary>
        public double dF2
        {
            get { return _dF2_; }
            set
            {
                _dF2_ = value;
                tbF2.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Frequency added to dFtek at each sweep step. onStart sets it from dStepF, and IzmAction
        /// also uses it for the width of the window in which a point counts as the attenuation at
        /// dFprm.
        /// </summary>
        private double _deltaF_;
        /// <summary>
        /// Шаг
        /// </summary>
        public double deltaF
        {
            get { return _deltaF_; }
            set
            {
                _deltaF_ = value;
                tbdeltaU.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// Напряжение сигнала для тестирования
        /// </summary>
        private double _dU_;
        /// <summary>
        /// Generator voltage passed to StartOut1 at the start and to Out_U_F1_Out1 at each step. Do
        /// also copies it into dAout.
        /// </summary>
        public double dU
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                tbU.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }

        #region Измеренные параметры

        /// <summary>
        /// Input-side reading from ADC1: an RMS derived from a raw UInt64, or a Double taken as is.
        /// onStart sets it to double.MinValue on start and on stop.
        /// </summary>
        private double _dIzm_In_;
        /// <summary>
        /// Измеренное напряжение Uвх
        /// </summary>
        public double dIzm_In
        {
            get { return _dIzm_In_; }
            set
            {
                _dIzm_In_ = value;
                tbIzm_In.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// Output-side reading from ADC2, decoded the same way. It is the numerator of the voltage
        /// ratio in the attenuation formula.
        /// </summary>
        private double _dIzm_Out_;
        /// <summary>
        /// измеренное напряжение Uвых
        /// </summary>
        public double dIzm_Out
        {
            get { return _dIzm_Out_; }
            set
            {
                _dIzm_Out_ = value;
                tbIzm_Out.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// Last computed attenuation. IzmAction sets it for each point, and OnAnnotation sets it to
        /// the curve value at the first point at or above dFprm.
        /// </summary>
        private double _dIzm_Zatuch_;

        /// <summary>
        /// рассчитанное затухание в дБ
        /// </summary>
        public double dIzm_Zatuch
        {
            get { return _dIzm_Zatuch_; }
            set
            {
                _dIzm_Zatuch_ = value;
                tbIzm_Zatuch.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// Frequency of the current generator step. Do adds deltaF before each output, and
        /// IzmAction copies it before plotting so that each point keeps the frequency of its
        /// readings.
        /// </summary>
        private double _dFtek_;
        /// <summary>
        /// Текущее значения частоты генератора
        /// </summary>
        public double dFtek
        {
            get { return _dFtek_; }
            set
            {
                _dFtek_ = value;
                tbFtek.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// Set to dU after each output step and shown with each point in the status line.
        /// </summary>
        private double _dAout_;
        /// <summary>
        /// Текущее значения напряжения генератора
        /// </summary>
        public double dAout
        {
            get { return _dAout_; }
            set
            {
                _dAout_ = value;
                tbAout.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// OnAnnotation computes the four band values from the crossings of the curve with the
        /// level line. double.MinValue marks them as not measured.
        /// </summary>
        private double _dFpolosa_Central;
        /// <summary>
        /// Центр полосы пропускания
        /// </summary>
        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set { _dFpolosa_Central = value; }
        }

        private double _dFpolosa_Left;
        /// <summary>
        /// Левый край полосы пропускания
        /// </summary>
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set { _dFpolosa_Left = value; }
        }

        private double _dFpolosa_Right;
        /// <summary>
        /// Правый край полосы пропускания
        /// </summary>
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set { _dFpolosa_Right = value; }
        }
        

        /// <summary>
        /// Right crossing minus left crossing. E.g. crossings at 270000 and 300000 give 30000, with
        /// a centre of 285000.
        /// </summary>
        private double _dFpolosa_;
        /// <summary>
        /// Измеренное значение ширины полосы пропускания на -3 дБ
        /// </summary>
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }
        #endregion

        private double Ampl;

        /// <summary>
        /// Meter range. The setter calls onPredelU, and the value is saved as the Predel attribute
        /// and read back as a byte.
        /// </summary>
        private byte _iPredelU;
        /// <summary>
        /// Предел измерения мощности
        /// </summary>
        public byte iPredelU
        {
            get { return _iPredelU; }
            set
            {
                _iPredelU = value;
                onPredelU();
            }
        }

        /// <summary>
        /// Выдержка на частоте
        /// </summary>
        public static double dTpause { get; set; }

        /// <summary>
        /// When true, onStart clears only graph 1 and titles it ЧХ. When false, it clears every
        /// graph and titles graph 1 y=f(U). The value is saved as Graph_Nalogenie.
        /// </summary>
        private bool _cb3Graph;
        /// <summary>
        /// Тип графика
        /// </summary>
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set { _cb3Graph = value; cb_Nalogenie.UpdateDataFrameworkElement(); }
        }

        /// <summary>
        /// The four window limits are static fields behind instance properties, so every check_29
        /// window shares their values. Each setter copies the value to oxypGraph_AFC when the
        /// control exists and refreshes its text box.
        /// </summary>
        private static double _dXmin;
        /// <summary>
        /// Координата окна графика Xmin
        /// </summary>
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dXmin = value;
                }
                minX.UpdateDataFrameworkElement();
            }
        }

        private static double _dXmax;
        /// <summary>
        /// Координата окна графика Xmax
        /// </summary>
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dXmax = value;
                }
                maxX.UpdateDataFrameworkElement();
            }
        }

        private static double _dYmin;
        /// <summary>
        /// Координата окна графика Ymin
        /// </summary>
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dYmin = value;
                }
                minY.UpdateDataFrameworkElement();
            }
        }

        private static double _dYmax;
        /// <summary>
        /// Координата окна графика Ymax
        /// </summary>
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dYmax = value;
                }
                maxY.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// When none of the four Used flags is set, AutoMashtab__ReDraw and the file loader let the
        /// graph autoscale. Otherwise the fixed limits are applied through Set_AXES_MinMax.
        /// </summary>
        private bool _cbXmin;
        /// <summary>
        /// Используется ли координата окна графика Xmin
        /// </summary>
        public bool cbXmin
        {
            get { return _cbXmin; }
            set { _cbXmin = value; cb_minX.UpdateDataFrameworkElement(); }
        }

        private bool _cbXmax;
        /// <summary>
        /// Используется ли координата окна графика Xmax
        /// </summary>
        public bool cbXmax
        {
            get { return _cbXmax; }
            set { _cbXmax = value; cb_maxX.UpdateDataFrameworkElement();}
        }

        private bool _cbYmin;
        /// <summary>
        /// Используется ли координата окна графика Ymin
        /// </summary>
        public bool cbYmin
        {
            get { return _cbYmin; }
            set { _cbYmin = value; cb_minY.UpdateDataFrameworkElement();}
        }

        private bool _cbYmax;
        /// <summary>
        /// Используется ли координата окна графика Ymax
        /// </summary>
        public bool cbYmax
        {
            get { return _cbYmax; }
            set { _cbYmax = value; cb_maxY.UpdateDataFrameworkElement();  }

        }
        #endregion //Свойства

        /// <summary>
        /// Device-pair code passed as iPribor to SetTextForPredel. The constructor sets 3, which
        /// hides the range buttons, and the XML In attribute can replace it.
        /// </summary>
        private byte iCheckPribor;
        private byte byCount;
        
        double[] arr2;
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        /// <summary>
        /// Both timestamps are reset at the start of a sweep. The graph reset button also resets
        /// startTime_GetRMS.
        /// </summary>
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// Номер активного графика
        /// 1(0x0001) - первый график
        /// 2(0x0002) - второй график
        /// 3(0x0004) - оба графика
        /// </summary>
        byte bNumberActiveGraph = 1;

        int countBase = 1 << 16;
        int countMaxEl_1 = 1 << 21;
        int countMaxEl_2 = 1 << 22;
        int iCount20 = 48;

        /// <summary>
        /// True while a sweep runs. onStart toggles it and, while it is true, disables tbFprm,
        /// btnCancel, btnOk, SaveGraphToFile and LoadGraphFromFile.
        /// </summary>
        volatile bool boStart_Stop = false;
        /// <summary>
        /// Counters shared between the worker and dispatcher threads. ui32_GenSend counts outputs,
        /// ui32_MultSendGet counts measurement requests, and ui32_MultGet counts passes through
        /// IzmAction.
        /// </summary>
        volatile uint ui32_GenSend = 0;
        volatile uint ui32_MultGet = 0;
        volatile uint ui32_MultSendGet = 0;

        /// <summary>
        /// Do sets this after it requests readings, and IzmAction clears it when it takes them.
        /// IzmAction ignores readings while it is false, so readings that arrive between steps are
        /// not plotted.
        /// </summary>
        volatile bool boReadyRead_Ampl = false;
        /// <summary>
        /// IzmAction sets this after each point, and the watchdog in Do can also set it. Do waits
        /// while it is false and clears it when it starts the next step.
        /// </summary>
        volatile bool boReadySend_Gen = false;
        Thread Thread;
        /// <summary>
        /// Ends the Do loop. It is set on stop, on a failed start and at the end of the sweep.
        /// </summary>
        volatile bool boStop = false;

        /// <summary>
        /// The invariant culture keeps numbers in the XML file readable on any machine, whatever
        /// its decimal separator; e.g. 0.5 is always written with a dot.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Do idles in proc.ThreadSleep(20, ...) calls while this is false. onStart sets it only
        /// after the hardware start and the 2000 settling sleep.
        /// </summary>
        private volatile bool _boStart_;

        /// <summary>
        /// Level choice for _3dB_Click, toggled on every call. True selects 3 dB below the maximum,
        /// false 3 dB above the minimum.
        /// </summary>
        bool bo3db;
        /// <summary>
        /// Sweep stage. onStart sets 1 once running, and 0 on stop or on a failed start. Do steps
        /// only while it is non-zero, and IzmAction plots only when it is neither 0 nor 2.
        /// </summary>
        int iStep;

        /// <summary>
        /// Each flag is set when the latest reading from its ADC is above zero. Both must be true
        /// before ReceiveMsg triggers IzmAction, and every step of Do clears them.
        /// </summary>
        bool boIzmIn1;
        bool boIzmIn2;
        /// <summary>
        /// True only while onSetIzmeritel runs during a file load.
        /// </summary>
        bool boLoad;
        /// <summary>
        /// Attenuation at the sweep point nearest dFprm, passed to _3dB_Click at the end of the
        /// sweep. It stays double.MinValue until such a point is measured.
        /// </summary>
        double zatFpr;
        /// <summary>
        /// Sweep step. SetNorma sets it to 1000, onStart copies it into deltaF, and Do uses half of
        /// it as the margin past the top frequency.
        /// </summary>
        double dStepF = 1000;

        private double dFmax;
        private double dFmin;

        /// <summary>
        /// Assigned to dTpause in the constructor.
        /// </summary>
        private const double iCountPoints = 15;

        /// <summary>
        /// Watchdog base for Do. It is reset when Do starts, when Do sends a measurement request
        /// and when ReceiveMsg changes an input range; Do forces the next step 10 seconds after it.
        /// </summary>
        DateTime startTime_ = DateTime.Now;

        /// <summary>
        /// Allocates 300 parameter strings and 5 graph strings, builds the XAML controls and hands
        /// spButton to sbRetomHFConnect.
        /// </summary>
        public check_29()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Hooks up the mediator and fixes the device pair, range and graph mode. Before the
        /// defaults below are applied, every measured value gets the double.MinValue not-measured
        /// mark.
        /// </summary>
        public check_29(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            iCheckPribor = 3;
            oxypGraph_AFC.ReesterTypeRecord = 3;
            iPredelU = 2;
            cb3Graph = true;

            dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dIzm_Zatuch = double.MinValue;

            // Each assignment runs its setter, which refreshes a control and, for dF1, dF2 and dU,
            // reruns CheckErrorsParam. Only the last value of each property stays.
            dR1 = 75.0;
            dR2 = 75.0;
            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dU = 0.5;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dU = 1;

            dF1 = 210000;
            dF2 = 10000;
            deltaF = 1000;
            dU = 2;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dU = 0;


            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;
            // dTpause is static, so this sets it for every window.
            dTpause = iCountPoints;
            
            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dU = 2;

            // Setting dFprm reruns SetNorma and Set_F(false). dR1 becomes 22.3, and dF1 and dF2
            // become 255000 and 315000, replacing the 0 and 120 just set.
            dFprm = 285000;
            InitializeComponent();

            dFprm = 285000;
            SetNorma();

            Set_F(false);
            // After construction deltaF is 1000 and dU is 2. onStart later resets deltaF from
            // dStepF.
            deltaF = 1000;
            dU = 2;
                // Axis 0 is titled dB and left to autoscale through NaN limits. Axis 1 is titled
                // Hz and fixed to 0 to 1.2 MHz (1.2 × 1000 × 1000); onStart later narrows it to
                // the sweep band.
                if (oxypGraph_AFC.AssertAxes())
                {
                    var xax = oxypGraph_AFC.mm.Model.Axes[0];
                    xax.Title = "дБ";
                    xax.Maximum = double.NaN;
                    xax.Minimum = double.NaN;
                    var yax = oxypGraph_AFC.mm.Model.Axes[1];
                    yax.Title = "Гц";
                    yax.Maximum = 1.2*1000 * 1000; yax.Minimum = 0;

                }

            oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
        }

        /// <summary>
        /// Recentres the sweep band on dFprm, 30000 either side; e.g. 100000 gives 70000 to 130000.
        /// With bo set, it first stores dFprm in Param5. Returns true when dFprm is NaN, which
        /// onStart treats as missing parameters; a NaN also makes both bounds NaN.
        /// </summary>
        private bool Set_F(bool bo = true)
        {
            if (bo)
            {
                Param5 = dFprm.ToString();
            }
            dF1 = dFprm - 30000;
            dF2 = dFprm + 30000;
            return proc.isNAN(dFprm);
        }

        /// <summary>
        /// Запись Bitmap в строку в формате Base64
        /// </summary>
        public void SavePicture()
        {
            try
            {
                // Cleared first, so ParamGraph1 stays empty whenever no image gets saved and read.
                ParamGraph1 = string.Empty;
                // Images go to dynamics\retomhf64\temp under the directory named by the temp
                // environment variable. The path is passed to proc.CheckCreateDirectory first.
                string strpath = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";

                proc.CheckCreateDirectory(strpath);

                // Up to ten random GUID names are tried. Only a name that already exists moves the
                // loop on to the next try; every other outcome ends the loop.
                for (int i = 0; i < 10; i++)
                {
                    string str = Path.ChangeExtension(strpath + Guid.NewGuid().ToString(), "png");
                    if (!File.Exists(str))
                    {
                        // Renders the graph to a 735 by 377 PNG. If no file appears, the loop ends
                        // with ParamGraph1 empty.
                        oxypGraph_AFC.oxypGraph.SaveBitmap(str, 735, 377, null);
                        if (!File.Exists(str))
                            break;

                        FileStream fs;
                        byte[] imageBytes;
                        string bmpstring = string.Empty;
                        try
                        {
                            fs = new FileStream(str, FileMode.Open, FileAccess.Read);
                            imageBytes = new byte[fs.Length];
                            fs.Read(imageBytes, 0, (int)fs.Length);
                            fs.Close();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("{0}", e.Message);
                            return;
                        }
                        if (imageBytes.Length == 0)
                            break;
                        try
                        {
                            // The whole PNG goes into ParamGraph1 as one Base64 string; e.g. a
                            // 3000-byte file gives 4000 characters.
                            bmpstring = Convert.ToBase64String(imageBytes, 0, imageBytes.Length);
                            ParamGraph1 = bmpstring;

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
            catch (Exception ex)
            {
                Console.WriteLine("Ошибка записи picture в Data {0}", ex.ToString());
            }
        }

        /// <summary>
        /// The image is saved first, so ParamGraph1 already holds it when the dialog closes with a
        /// true result.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();
            DialogResult = Result = true;
            Close();
            return;
        }

        void OnPolosa(object sender, EventArgs e)
        {
        }

        #region Events OnAnnotation
        /// <summary>
        /// Called by _3dB_Click after it moves the level line. Finds where the curve crosses that
        /// horizontal annotation and turns the first and last crossings into the band's left edge,
        /// right edge, width and centre.
        /// </summary>
        void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraph_AFC.AssertAxes())
            {

                try
                {
                    // Picks the first series with points and a non-empty title, which
                    // SetTitleActiveGraph gives only to the active graph. If none matches, ls ends
                    // as the last series checked.
                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (var item in oxypGraph_AFC.mm.Model.Series)
                    {
                        ls = (LineSeries)item;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                        {
                            break;
                        }
                    }

                    if (ls.Points.Count > 0)
                    {
                        if (oxypGraph_AFC.AssertAxes())
                        {
                            ScreenPoint curPoint = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);

                            if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                            {
                                // The level is modelled as a segment at the annotation's Y,
                                // running from the actual minimum to the actual maximum of axis 1.
                                ScreenPoint p0 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                                ScreenPoint p1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);

                                List<ScreenPoint> intersectpoints = new List<ScreenPoint>();

                                // double.MinValue marks zatuch as not yet found. Any real value
                                // exceeds double.MinValue / 2, so the test below is true only
                                // until the first point at or above dFprm sets it. The scan starts
                                // at point 1, so point 0 is never taken.
                                zatuch = double.MinValue;
                                double tek;
                                for (int i = 1; i < ls.Points.Count; i++)
                                {
                                    ScreenPoint scp = new ScreenPoint(ls.Points[i].X, ls.Points[i].Y);

                                    if (zatuch < double.MinValue / 2 && ls.Points[i].X >= dFprm)
                                    {
                                        zatuch = tek = ls.Points[i].Y;
                                        dIzm_Zatuch = tek;
                                    }

                                    // Each segment from the previous point to this one is passed
                                    // to proc.Crossing with p0 and p1. Crossings are collected in
                                    // curve order.
                                    if (proc.Crossing(curPoint, scp, p0, p1, out ScreenPoint intersectpoint))
                                    {
                                        intersectpoints.Add(intersectpoint);
                                    }

                                    curPoint = scp;
                                }

                                // A band needs two crossings. E.g. crossings at 270000, 284000 and
                                // 300000 give left 270000, right 300000, width 30000 and centre
                                // 285000; middle crossings play no part.
                                if (intersectpoints.Count > 1)
                                {
                                    Param1 = (dFpolosa_Left = intersectpoints[0].X).ToString();

                                    Param3 = (dFpolosa_Right = intersectpoints[intersectpoints.Count - 1].X).ToString();

                                    Param2 = (dFpolosa = intersectpoints[intersectpoints.Count - 1].X - intersectpoints[0].X).ToString();

                                    Param4 = (dFpolosa_Central = dFpolosa_Left + dFpolosa / 2).ToString();

                                    // Param8 is written only in this branch. With fewer than two
                                    // crossings it keeps its previous text.
                                    Param8 = ((double)zatuch).ToString();
                                }
                                else
                                {
                                    // Fewer than two crossings clear the band texts and mark the
                                    // band values as not measured.
                                    Param1 = Param2 = Param3 = Param4 = "";
                                    dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
                                }
                            }
                        }
                    }
                }

                catch (Exception)
                {
                }

            }
        }
        #endregion

        /// <summary>
        /// Attenuation at dFprm found by OnAnnotation. GetParam writes it to Param8, and SetParam
        /// reads it back.
        /// </summary>
        protected double zatuch { get; set; }

        /// <summary>
        /// Builds a register byte with proc.SetBit(vReg, 1) only when boOn is true, and sends it as
        /// message 90, command 39. With boOn false, the byte is 0.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            byte vReg = 0;
            if (boOn)
                vReg = (byte)proc.SetBit(vReg, 1);//Выход 6
            SendMsg(90, 39, vReg);
        }

        /// <summary>
        /// Handles driver messages after the base handler, and only while boE is true. Replies from
        /// ADC1 and ADC2 fill dIzm_In and dIzm_Out on the dispatcher and may change the input
        /// range. Once both inputs hold a positive reading, the method calls itself with IzmAction,
        /// which computes and plots the point and releases Do for the next step.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null,
                                object oParam2 = null, object oParam3 = null,
            object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!boE)
                return;
            // The type of oParam1 decides how a reading is decoded: a UInt64 is a raw value, a
            // Double is used as is, and anything else leaves the sentinel.
            TypeCode typeCodep1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            switch (message)
            {
                case (long)CPublicStructAndEnum.EMessage.EDrvMsgInc_Pribor1_ADC:
                    #region R64_мессэдж1
                    if (command == (long)DrvMsgConstants.Data_PribXX_XCode.CodeXX62_Data1_FrqTr1N)
                    {
                        #region R64_кодDrvMsgConstants.Data_PribXX_XCode.Code62_Data1_FrqTr1N
                        if (!boE)
                            break;
                        // -101234 stays when oParam1 is null or of another type. Being negative,
                        // it leaves boIzmIn1 false, so no point is computed.
                        double tek = -101234;
                        if (oParam1 != null)
                        {
                            if (typeCodep1 == TypeCode.UInt64)
                            {
                                UInt64 tempadc = (UInt64)oParam1;
                                // The raw value becomes an RMS as sqrt(value / divisor); e.g. a
                                // value four times the divisor gives 2. In this branch message is
                                // always Pribor1, so DIV_RMS_ADC1 is used.
                                tek = Math.Sqrt((double)tempadc / ((message == (long)CPublicStructAndEnum.EMessage.EDrvMsgInc_Pribor1_ADC) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));

                            }
                            if (typeCodep1 == TypeCode.Double)
                            {
                                tek = (double)oParam1;
                            }

                        }

                        // Invoke is synchronous, so boIzmIn1 is set before the check below reads
                        // it.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            dIzm_In = tek;

                            RetomHF64_Parameters RetomHF64 = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (RetomHF64 != null && RetomHF64.ADC1.ParamADC.bPredel != null)
                            {
                                byte bpredel = (byte)RetomHF64.ADC1.ParamADC.bPredel;
                                // When CalcPredelAuto picks another range, the new range is sent,
                                // the input is restarted and a new reading is requested. The
                                // return leaves boIzmIn1 as cleared by the last step, so the
                                // reading taken on the old range is not used. startTime_ is reset
                                // so that the watchdog in Do restarts.
                                if (CorrectParam.CalcPredelAuto(20, tek, ref bpredel, 26, drv))
                                {
                                    startTime_ = DateTime.Now;
                                    base.SendMsg(20, 15, bpredel);
                                    proc.ThreadSleep(500, 50, true);
                                    base.SendMsg(20, 56, 48u);
                                    base.SendMsg(20, 45);
                                    return;
                                }
                            }

                            boIzmIn1 = tek > 0;
                        }
                        ), new object[0]);
                        // Either input's handler can complete the pair, so whichever reading
                        // arrives second triggers IzmAction.
                        if (boIzmIn1 && boIzmIn2)
                            ReceiveMsg((long)CPublicStructAndEnum.EMessage.EDrvMsgInc_IzmFunc, (long)CPublicStructAndEnum.EIzmFunc.IzmAction);
                        #endregion
                    }
                    break;
                #endregion
                case (long)CPublicStructAndEnum.EMessage.EDrvMsgInc_Pribor2_ADC:
                    #region R64_мессэдж2
                    if (command == (long)DrvMsgConstants.Data_PribXX_XCode.CodeXX62_Data1_FrqTr1N)
                    {
                        #region R64_кодDrvMsgConstants.Data_PribXX_XCode.Code62_Data1_FrqTr1N
                        if (!boE)
                            break;
                        double tek = -101234;
                        if (oParam1 != null)
                        {
                            if (typeCodep1 == TypeCode.UInt64)
                            {
                                UInt64 tempadc = (UInt64)oParam1;
                                // Here message is always Pribor2, so DIV_RMS_ADC2 is used.
                                tek = Math.Sqrt((double)tempadc / ((message == (long)CPublicStructAndEnum.EMessage.EDrvMsgInc_Pribor1_ADC) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));

                            }
                            if (typeCodep1 == TypeCode.Double)
                            {
                                tek = (double)oParam1;
                            }

                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            dIzm_Out = tek;

                            RetomHF64_Parameters RetomHF64 = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (RetomHF64 != null && RetomHF64.ADC2.ParamADC.bPredel != null)
                            {
                                byte bpredel = (byte)RetomHF64.ADC2.ParamADC.bPredel;
                                // Same range handling for ADC2, except that the new range goes
                                // through base.StartIn2 and only message 80, 45 is sent again.
                                if (CorrectParam.CalcPredelAuto(80, dIzm_Out, ref bpredel, 3, drv))
                                {
                                    startTime_ = DateTime.Now;
                                    base.StartIn2(bpredel);
                                    proc.ThreadSleep(500, 50, true);
                                    base.SendMsg(80, 45);
                                    return;
                                }
                            }

                            boIzmIn2 = dIzm_Out > 0;
                        }
                        ), new object[0]);

                        if (boIzmIn1 && boIzmIn2)
                            ReceiveMsg((long)CPublicStructAndEnum.EMessage.EDrvMsgInc_IzmFunc, (long)CPublicStructAndEnum.EIzmFunc.IzmAction);
                        #endregion
                    }
                    break;
                #endregion
                case (long)CPublicStructAndEnum.EMessage.EDrvMsgInc_IzmFunc:
                    #region R64_мессэдж44
                    // Runs only when Do has requested readings and both inputs hold positive
                    // values. dFtek is copied before the dispatcher call, so the point is plotted
                    // at the frequency its readings belong to.
                    if (command == (long)CPublicStructAndEnum.EIzmFunc.IzmAction)
                    {
                        if (!boReadyRead_Ampl || !boIzmIn1 || !boIzmIn2) break;
                        double dF_ = dFtek;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // For iStep 0 and 2, the return leaves only the lambda. The readings
                            // are not plotted, but the hand-back to Do after the Invoke still
                            // runs.
                            switch (iStep)
                            {
                                case 0:
                                    boIzmIn1 = boIzmIn2 = false;
                                    return;
                                case 1:
                                    boIzmIn1 = boIzmIn2 = false;
                                    break;
                                case 2:
                                    boIzmIn1 = boIzmIn2 = false;
                                    return;
                            }

                            // Attenuation = 20·log10(Uout / (2·Uin)) + 10·log10(R2 / R1), with
                            // each divisor passed through proc.CheckZero with 1e-6. E.g. Uin 1,
                            // Uout 0.5, R1 22.3, R2 75 give -12.04 + 5.27 = -6.77 dB.
                            dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(2 * dIzm_In, 1e-6))
                                + 10 * Math.Log10(proc.CheckZero(dR2 / proc.CheckZero(dR1, 1e-6), 1e-6));
                            oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, dF_, dIzm_Zatuch);
                            // With deltaF 1000 the window is (1000 − 100) / 2 = 450 either side of
                            // dFprm, so among points 1000 apart only one can match. A deltaF of
                            // 100 or less leaves the window empty.
                            if (Math.Abs(dF_ - dFprm) < (deltaF - 100) / 2)
                                zatFpr = dIzm_Zatuch;

                            // The axes follow the new point unless a fixed window is set.
                            AutoMashtab__ReDraw();

                            string str = string.Format("на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, шаг {4}",
                                dIzm_Zatuch, dFtek / 1000, dIzm_In, dAout, iStep, dIzm_Out);
                            SendMsg((long)CPublicStructAndEnum.EMessage.EStatusMsgOut_Command,
                                (long)CPublicStructAndEnum.EStatusMsg_Command.StatusMsg_Command_StringFormat, str);
                        }
                        ), new object[0]);
                        // Hands control back to Do. The reading flags are cleared so the next step
                        // needs fresh readings, and boReadySend_Gen lets Do move to the next
                        // frequency.
                        boReadyRead_Ampl = false;
                        ui32_MultGet++;
                        boIzmIn1 = boIzmIn2 = false;
                        boReadySend_Gen = true;
                    }
                    #endregion
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Назначить нужный график как активный
        /// </summary>
        /// <param name="iNumGraph">Номер графика</param>
        /// <param name="stTitle">Заголовок графика</param>
        /// <returns></returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "Z текущий";
                {
                    if (oxypGraph_AFC.AssertGraphSeries())
                    {
                        for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                        {
                            if (oxypGraph_AFC.AssertGraph(i))
                            {
                                ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (iNumGraph - 1 == i) ? stTitle : string.Empty;
                            }
                        }
                    }
                }

                return 0;
            }
            return -1;
        }

        #region работа с кнопками

        #region Reset графиков
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            // Clears every curve and resets the axes.
            oxypGraph_AFC.ClearPointsAllGraph();
            oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
        }
        #endregion

        #region AutoMashtab
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.onAutoScale(sender, e);
        }
        #endregion

        #region Start_Stop_Click

        /// <summary>
        /// Toggles between start and stop. In the failure paths, the recursive onStart(null, null)
        /// calls flip boStart_Stop back and run the stop branch.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // The start or stop command is sent with NumProverka before any check, so a failed
            // start below is followed by a matching stop from the recursive call.
            SendMsg((long)CPublicStructAndEnum.EMessage.EDrvMsgOut_Common, boStart_Stop ? (long)CPublicStructAndEnum.EMessage_OutStart.EMessage_OutCommon_Start : (long)CPublicStructAndEnum.EMessage_OutStart.EMessage_OutCommon_Stop, NumProverka);
            tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
            
            btnStartStop.IsChecked = boStart_Stop;
            if (boStart_Stop)
            {

                // Fresh run: results are marked not measured, and SetNorma and Set_F(true) refresh
                // the resistance, the norm texts, Param5 and the sweep band from dFprm.
                SetParamRetom();

                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dIzm_Zatuch = double.MinValue;
                zatuch = zatFpr = double.MinValue;

                SetNorma();
                // Set_F returns true for a NaN dFprm. The start is then abandoned after a warning.
                if(Set_F(true))
                {
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((long)CPublicStructAndEnum.EMessage.EStatusMsgOut_Command,
                        (long)CPublicStructAndEnum.EStatusMsg_Command.StatusMsg_Command_StringFormat,
                        "АЧХ ЛФ не заданы данные для проверки");
                        return;
                    }
                    ), new object[0]);
                    onStart(null, null);
                    return;
                }
                ___Button___Старт_.Content = "Стоп";
                #region переменная выбора графика
                // Both branches make graph 1 active; cb3Graph only decides whether the other
                // curves are kept.
                if (cb3Graph)
                {
                    bNumberActiveGraph = 0x01;
                    oxypGraph_AFC.ClearPointsGraph(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "ЧХ");

                }
                else
                {
                    bNumberActiveGraph = 0x01;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
                }
                // Before autoscale runs, axis 0 is set to 0..1 and axis 1 to the sweep band, e.g.
                // 255000..315000.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = Math.Min(dF1, dF2);
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = Math.Max(dF1, dF2);

                }

                #endregion
                ___AutoMashtab__Click(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                dFtek = Math.Min(dF1, dF2);
                deltaF = Math.Abs(dF2 - dF1) / 20;
                deltaF = 1000;
                Param1 = Param2 = Param3 = Param4 = Param8 = "не изм.";
                dIzm_Zatuch = dIzm_Out = dIzm_In = dAout = double.MinValue;

                // deltaF ends equal to dStepF, which SetNorma set to 1000.
                deltaF = dStepF;
                boStop = false;

                // Do runs on a new thread but idles until _boStart_ is set further down.
                byCount = 0;
                Thread = new Thread(() => Do());
                Thread.Start();
                double dStart_Timeout = 5.0;
                DateTime dt_alive = DateTime.Now;
                // Polls for up to 5 seconds until the thread reports alive. On timeout a warning
                // is shown, and if the thread is still not alive, the else branch below stops the
                // run.
                while (Thread.IsAlive == false)
                {
                    if ((DateTime.Now - dt_alive).TotalMilliseconds / 1000 > dStart_Timeout)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\n" + "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                
                if (Thread.IsAlive)
                {
                    // While the hardware is being started, _boStart_ stays false and both
                    // handshake flags are cleared, so Do neither steps nor accepts readings.
                    _boStart_ = false;

                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;


                    /*остальные параметры*/
                    StartOut1(dFtek, dU);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((long)CPublicStructAndEnum.EMessage.EStatusMsgOut_Command,
                        (long)CPublicStructAndEnum.EStatusMsg_Command.StatusMsg_Command_StringFormat,
                        "29 ЧХ  СТАРТ ");
                        return;
                    }
                    ), new object[0]);

                    boIzmIn1 = boIzmIn2 = false;
                    // Starts both inputs, then lets the 2000 settling sleep pass before the sweep
                    // begins.
                    StartIn1_U();
                    StartIn2(1);

                        
                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                    proc.ThreadSleep(2000, 50, false);

                    // Steps back once because Do adds deltaF before each output. With dF1 255000
                    // and step 1000, dFtek becomes 254000 and the first point is 255000.
                    dFtek -= deltaF;
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;

                    // The read flag is set while boReadySend_Gen is still false. Do therefore
                    // moves on only after an IzmAction pass or its watchdog sets that flag.
                    boReadyRead_Ampl = true;

                    _boStart_ = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((long)CPublicStructAndEnum.EMessage.EStatusMsgOut_Command,
                        (long)CPublicStructAndEnum.EStatusMsg_Command.StatusMsg_Command_StringFormat,
                        "29 ЧХ  начинаем ");
                        return;
                    }
                    ), new object[0]);

                    // iStep is 0 from the last stop until this line, so until here IzmAction plots
                    // nothing and Do does not step.
                    iStep = 1;
                }
                else
                {
                    // The worker did not start. The run is marked stopped, and onStart is called
                    // again to run the stop branch.
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((long)CPublicStructAndEnum.EMessage.EStatusMsgOut_Command,
                        (long)CPublicStructAndEnum.EStatusMsg_Command.StatusMsg_Command_StringFormat,
                        "29 ЧХ  опрос не запустился");
                        return;
                    }
                    ), new object[0]);
                    onStart(null, null);
                    return;
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg((long)CPublicStructAndEnum.EMessage.EStatusMsgOut_Command,
                    (long)CPublicStructAndEnum.EStatusMsg_Command.StatusMsg_Command_StringFormat,
                    "29 ЧХ  стоп");
                    return;
                }
                ), new object[0]);
                // Stop branch: displayed values go back to not measured, the worker is stopped,
                // the inputs and output are switched off, and the axes are redrawn around the
                // collected curve.
                dFtek = dAout = dIzm_Zatuch = dIzm_Out = dIzm_In = double.MinValue;

                ___Button___Старт_.Content = "Старт";

                iStep = 0;
                boStop = true;
                // RequestStopThread waits up to 100 ms for the worker before aborting it.
                RequestStopThread();
                StopIn1();
                StopIn2();
                StopOut1();
                boReadyRead_Ampl = false;
                _boStart_ = false;
                boStop = true;
                RequestStopThread();
                AutoMashtab__ReDraw();
            }
        }

        /// <summary>
        /// Autoscales only when none of the four window limits is enabled; otherwise the fixed
        /// limits are applied.
        /// </summary>
        private void AutoMashtab__ReDraw()
        {
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraph_AFC.onAutoScale(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
            }
            else
                oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void onPredelU()
        {
        }

        private void onPredelU(object sender, RoutedEventArgs e)
        {
            onPredelU();
        }

        private void onRin(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Цикличный опрос двигателя тока
        /// </summary>
        public void Do()
        {
            #region Do
            // Worker loop. It idles until _boStart_, waits for boReadySend_Gen, then runs one step
            // per pass on the dispatcher thread until boStop is set.
            double dStart_Timeout = 10.0;
            startTime_ = DateTime.Now;
            while (!boStop)
            {
                #region while ...
                #region не старт
                if (!_boStart_)
                {
                    proc.ThreadSleep(20, 50, false);
                    continue;
                }
                #endregion
                // Watchdog: 10 seconds after startTime_ without a reset, the next step is forced
                // and any pending read is dropped. It fires on each pass until a step resets
                // startTime_.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > dStart_Timeout)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                if (boReadySend_Gen == false)
                {
                    proc.ThreadSleep(40, 50, false);
                    continue;
                }
                // Steps only when no read is pending and the sweep is running.
                if (boReadyRead_Ampl == false && iStep != 0)
                {
                    // Invoke is synchronous, so this thread waits until the whole step, sleeps
                    // included, has run on the dispatcher thread.
                    Dispatcher.Invoke(new Action(() =>
                    {

                        boReadySend_Gen = false;
                        boIzmIn1 = boIzmIn2 = false;
                        //Учитываем шаг
                        dFtek += deltaF;

                        //дошли до максимума
                        if (dFtek > Math.Max(dF2, dF1) + dStepF / 2)
                        {
                            // With a maximum of 315000 and dStepF 1000, the test fails up to
                            // 315000 and passes at 316000, so 315000 is the last point. Before the
                            // sweep stops, the -3 dB level and the band are computed from the
                            // curve.
                            bo3db = false;
                            _3dB_Click(zatFpr);
                            onStart(null, null);
                            boStop = true;
                            return;
                        }

                        //2. Задать на выходах
                        Out_U_F1_Out1(dFtek, dU, 0); // выход тока
                        ui32_GenSend++;

                        dAout = dU;

                        //3. Выдержать время (TStab) для завершения переходных процессов. TStab = Ti + 3 с, где Ti – инерционность стрелочного прибора тока и напряжения, которая косвенно определяется по скорости вращения стрелок более грубого из двух приборов. TStab выбирается из условия измерения мощности на частоте f останавливающегося при первом же съёме значения отсчета прибором.
                        proc.ThreadSleep(1000, 50, false);

                        // Waits 1000, then 1.25 times the ADC1 measuring time, or 1.25 × 1000 if
                        // the driver gives none; e.g. a dTimeIzmer of 800 gives 1000.
                        double delayTime = 1000;
                        if (drv != null)
                        {
                            RetomHF64_Parameters RetomHF64 = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if ((RetomHF64 != null) && (RetomHF64.ADC1.ParamADC.dTimeIzmer != null))
                            {
                                delayTime = (double)RetomHF64.ADC1.ParamADC.dTimeIzmer;
                            }
                        }
                        proc.ThreadSleep((int)(delayTime * 1.25), 50, false);


                        // Requests a reading from each input. The replies arrive through
                        // ReceiveMsg.
                        SendMsg(20, 45);
                        SendMsg(80, 45);
                     
                        
                        ui32_MultSendGet++;
                        // Marks readings as awaited and restarts the watchdog.
                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }
                    ), new object[0]);
                }
                #endregion
            }
            #endregion
        }

        #region Requests...
        /// <summary>
        /// Установка запроса остановки циклического опроса
        /// </summary>
        protected void RequestStopThread()
        {
            // boStop is set first so the loop can end by itself within the 100 ms Join. Abort
            // follows either way, and the field is cleared so a second call does nothing.
            boStop = true;
            if (Thread != null)
            {
                Thread.Join(100);
                Thread.Abort();
            }
            Thread = null;
        }

        /// <summary>
        /// Остановка всех потоков
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }
        #endregion
        #region Нажатие кнопки "Установка осей координат"

        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }
        #endregion

        #region Нажатие кнопки "Отчет"

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The default location is the Personal folder plus MainDir, with doubled backslashes
            // collapsed. When proc.GetReesterData(2) holds a path, its file name and folder
            // replace the defaults.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            folder = folder.Replace("\\\\", "\\");
            string filename = "RETOM_HF64_graph" + ".";
            filename += Properties.Resources.strFilter_Ext_Graph;

            string strreester = (string)proc.GetReesterData(2);
            if (!string.IsNullOrEmpty(strreester))
            {
                string strrfile = proc.GetFileName(strreester);
                if (!string.IsNullOrEmpty(strrfile)) filename = strrfile;
                string strrdir = proc.GetDirectoryName(strreester);
                if (!string.IsNullOrEmpty(strrdir)) folder = strrdir;
            }

            var dlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = filename,
                InitialDirectory = folder
            }; // Default file name
            // On OK the path is stored back under entry 2, the file is loaded and the range
            // buttons are refreshed with boLoad set. The axes are reset only if no fixed window
            // limit is enabled.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    proc.SetReesterData(2, dlg.FileName);
                    this.LoadXmlFileGraph(dlg.FileName);
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    {
                        oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    }
                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
            }
        }

        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            #region ...
            // Configure save file dialog box
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Same default folder rule as loading, but only the folder is taken from entry 2. The
            // suggested name carries day, month and year, separated by dots and not zero-padded.
            folder = folder.Replace("\\\\", "\\");

            string strreester = (string)proc.GetReesterData(2);
            if (!string.IsNullOrEmpty(strreester))
            {
                string strrdir = proc.GetDirectoryName(strreester);
                if (!string.IsNullOrEmpty(strrdir)) folder = strrdir;
            }
            proc.CheckCreateDirectory(folder);
            DateTime dt = DateTime.Now;
            int iy = dt.Year, im = dt.Month, id = dt.Day;
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = "RETOM_HF64_graph_" + id.ToString() +
                     "." + im.ToString() +
                     "." + iy.ToString() +
                     "." + Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = folder
            }; // Default file name
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    proc.SetReesterData(2, dlg.FileName);
                    this.SaveXmlFileGraph(dlg.FileName);
                }
            }
            #endregion
        }

        /// <summary>
        /// Writes an indented UTF-8 XML file: Info with the time and assembly version, the base
        /// class's RETOM parameters, then the graph mode, window limits, device pair, generator,
        /// meter and graph data. Returns false for an empty name, or for any exception after
        /// showing the error.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            bool boret = true;
            try
            {
                XmlTextWriter xmlTextWriter = new XmlTextWriter(xmlfile, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;

                xmlTextWriter.WriteStartDocument();
                xmlTextWriter.WriteStartElement("RETOM-HF64");
                xmlTextWriter.WriteStartElement("Info");
                // Round-trip kind keeps the time-zone mark of DateTime.Now in the text.
                xmlTextWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                xmlTextWriter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xmlTextWriter.WriteEndElement();
                base.WriteParametrs_RETOM(xmlTextWriter);

                xmlTextWriter.WriteStartElement("Parametrs");
                xmlTextWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                xmlTextWriter.WriteStartElement("Window_Graph_MinX");
                xmlTextWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                xmlTextWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteStartElement("Window_Graph_MinY");
                xmlTextWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                xmlTextWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteStartElement("Window_Graph_MaxX");
                xmlTextWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                xmlTextWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteStartElement("Window_Graph_MaxY");
                xmlTextWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                xmlTextWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteComment("Пара приборов");
                xmlTextWriter.WriteStartElement("Pribors");
                xmlTextWriter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteComment("Данные генератора");
                xmlTextWriter.WriteStartElement("Generator");
                xmlTextWriter.WriteAttributeString("F1", dF1.ToString(Ci));
                xmlTextWriter.WriteAttributeString("F2", dF2.ToString(Ci));
                xmlTextWriter.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                xmlTextWriter.WriteAttributeString("U", dU.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteComment("Данные измерителя");
                xmlTextWriter.WriteStartElement("Izmeritel");
                xmlTextWriter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                xmlTextWriter.WriteEndElement();

                xmlTextWriter.WriteComment("Данные графиков");
                xmlTextWriter.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(xmlTextWriter);
                xmlTextWriter.WriteEndElement();

                // The window, Pribors, Generator, Izmeritel and Data_Graph_ elements sit inside
                // Parametrs, and WriteEndDocument closes whatever element is still open. The
                // loader matches elements by name at any depth.
                xmlTextWriter.WriteEndElement(); //RETOM-HF64
                xmlTextWriter.WriteEndDocument();
                xmlTextWriter.Flush();// запись в файл...
                xmlTextWriter.Close(); //закрываем файл

            }
            catch (Exception e)
            {
                Console.WriteLine("запись графика ЧХ  " + e.ToString());
                boret = false;
                MessageBox.Show("Не удалось произвести запись графика ЧХ РетомВЧ64." + e.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boret;
        }

        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Reads settings element by element in document order, applying each through its
            // property setter, then lets the graph control read the curves from the same file. The
            // control's result is returned.
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
            {
                return false;
            }

            bool boret = true;
            try
            {
                double tryvalue;
                int tryivalue;
                bool tryboelue = false;
                XmlTextReader xmlr = new XmlTextReader(xmlfile);
                // A null XmlResolver stops the reader from fetching external resources such as
                // DTDs.
                xmlr.XmlResolver = null;
                while (!xmlr.EOF)
                {
                    xmlr.Read();
                    if (xmlr.NodeType == XmlNodeType.Element)
                    {
                        string elementxml = xmlr.Name;
                        switch (elementxml)
                        {
                            case "Info":
                                {
                                    string softvers = xmlr.GetAttribute("SoftwareVersion");
                                    // A version mismatch asks whether to go on. SaveXmlFileGraph
                                    // writes Info first, so for its own files answering No leaves
                                    // every setting unchanged.
                                    if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != softvers)
                                    {
                                        if (MessageBoxEx.Show("Версия файла графика ЧХ не соответствует версии программы. " +
                                                            "Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                                            "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
                                                                        MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                        {
                                            xmlr.Close();
                                            return false;
                                        }
                                    }

                                }
                                break;
                            case "Parametrs":
                                {
                                    bool.TryParse(xmlr.GetAttribute("Type_Graph"), out tryboelue);
                                    tryboelue = false;
                                    if (bool.TryParse(xmlr.GetAttribute("Graph_Nalogenie"), out tryboelue))
                                    {
                                        cb3Graph = tryboelue;
                                    }
                                }
                                break;
                            case "Window_Graph_MinX":
                                {
                                    // Each attribute is applied only if it parses with the
                                    // invariant culture; a missing or malformed attribute leaves
                                    // the current value.
                                    if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out tryvalue)) { dXmin = tryvalue; }
                                    tryboelue = false;
                                    if (bool.TryParse(xmlr.GetAttribute("Used"), out tryboelue)) { cbXmin = tryboelue; }
                                }
                                break;
                            case "Window_Graph_MinY":
                                {
                                    if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out tryvalue)) { dYmin = tryvalue; }
                                    tryboelue = false;
                                    if (bool.TryParse(xmlr.GetAttribute("Used"), out tryboelue)) { cbYmin = tryboelue; }
                                }
                                break;
                            case "Window_Graph_MaxX":
                                {
                                    if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out tryvalue)) { dXmax = tryvalue; }
                                    tryboelue = false;
                                    if (bool.TryParse(xmlr.GetAttribute("Used"), out tryboelue)) { cbXmax = tryboelue; }
                                }
                                break;
                            case "Window_Graph_MaxY":
                                {
                                    if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out tryvalue)) { dYmax = tryvalue; }
                                    tryboelue = false;
                                    if (bool.TryParse(xmlr.GetAttribute("Used"), out tryboelue)) { cbYmax = tryboelue; }
                                }
                                break;

                            case "Generator":
                                {
                                    // dF1 and dF2 are loaded as stored. dFprm is not in the file,
                                    // so the band need not be centred on the current dFprm.
                                    if (double.TryParse(xmlr.GetAttribute("F1"), NumberStyles.Number, Ci, out tryvalue)) { dF1 = tryvalue; }
                                    if (double.TryParse(xmlr.GetAttribute("F2"), NumberStyles.Number, Ci, out tryvalue)) { dF2 = tryvalue; }
                                    if (double.TryParse(xmlr.GetAttribute("Fstep"), NumberStyles.Number, Ci, out tryvalue)) { deltaF = tryvalue; }
                                    if (double.TryParse(xmlr.GetAttribute("U"), NumberStyles.Number, Ci, out tryvalue)) { dU = tryvalue; }
                                }
                                break;
                            case "Izmeritel":
                                {
                                    // The integer is cast to byte without a range test, so in an
                                    // unchecked context 258 becomes 2.
                                    if (int.TryParse(xmlr.GetAttribute("Predel"), NumberStyles.Integer, Ci, out tryivalue)) { iPredelU = (byte)tryivalue; }
                                }
                                break;
                            case "Pribors":
                                {
                                    if (int.TryParse(xmlr.GetAttribute("In"), NumberStyles.Integer, Ci, out tryivalue)) { iCheckPribor = (byte)tryivalue; }
                                }
                                break;
                            case "Data_Graph_":
                                {
                                    int count = 0;

                                    if (int.TryParse(xmlr.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out tryivalue)) { count = tryivalue; }
                                    // Graph data is skipped unless Count_Graph is at least 1. Even
                                    // then the reader only advances to the next element or end
                                    // tag. No points are loaded here: the element holds the graph control's own
                                    // copy, which the control reads after this loop.
                                    if (count < 1)
                                    {
                                        xmlr.Skip();
                                        break;
                                    }
                                    while (xmlr.Read())
                                    {
                                        if (xmlr.NodeType == XmlNodeType.EndElement || xmlr.NodeType == XmlNodeType.Element)
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;
                            default: break;

                        }// switch (elementxml)
                    } //NodeType == XmlNodeType.Element
                }//while (!xmlr.EOF)
                // The reader is closed before the graph control opens the same file.
                xmlr.Close();
                boret = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception e)
            {
                Console.WriteLine("загрузка графика ЧХ  " + e.ToString());
                boret = false;
                MessageBox.Show("Не удалось произвести загрузку графика ЧХ РетомВЧ64." + e.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return boret;
        }

        /// <summary>
        /// Shows or hides the LoPredel and HiPredel range buttons and labels them by device pair.
        /// Codes 0 and 4 show voltage ranges, 2 shows current ranges, 1 and 3 hide the buttons, and
        /// any other code leaves them untouched.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;
                case 2:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                default:
                    break;
            }
        }
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU, iCheckPribor);

        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null name from proc.GetFilename skips saving. Otherwise the graph is saved as PNG
            // and proc.OpenContainingFolder is called with the name.
            string filename = proc.GetFilename(3, ".png files|*.png", "png", true);
            if (filename != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 0, 0, null);
                proc.OpenContainingFolder(filename);
            }

        }

        #endregion

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Always reports that there is no table data.
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information,
        MessageBoxResult.OK, 10000, false);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Расчет точек -3dB и вычисление ширины полосы
        /// </summary>
        private void _3dB_Click(double M)
        {
            // The flag is toggled before use. Do() sets it to false just before calling, so the
            // level ends up as Maximum - 3, 3 dB under the peak of the curve.
            bo3db = !bo3db;
            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    #region Проверяем оси
                    // Same selection as in OnAnnotation: the first series with points and a
                    // non-empty title.
                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (var item in oxypGraph_AFC.mm.Model.Series)
                    {
                        ls = (LineSeries)item;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    #endregion

                    if (ls.Points.Count > 0)
                    {
                        if (oxypGraph_AFC.AssertAxes())
                        {
                            ScreenPoint curPoint = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                            #region Ищем максима и минимум кривой АЧХ


                            // Scans every point for the extreme Y values, e.g. a curve that peaks
                            // at -6 dB with a floor of -40 dB.
                            double Maximum = 0, Minimum = 0;
                            Minimum = Maximum = ls.Points[0].Y;
                            for (int i = 1; i < ls.Points.Count; i++)
                            {
                                if (ls.Points[i].Y >= Maximum) { Maximum = ls.Points[i].Y; }
                                if (ls.Points[i].Y <= Minimum) { Minimum = ls.Points[i].Y; }
                            }
                            #endregion
                            #region Рассчитываем новый уровень 3дБ
                            double CalculationAmplitude = 0;

                            // With that example, the level is -9 dB when bo3db is true and -37 dB
                            // when it is false.
                            CalculationAmplitude = (bo3db) ? (Maximum - 3) : (Minimum + 3);
                            #endregion

                            #region Добавляем горизонтальную полосу

                            ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = CalculationAmplitude;


                            // Annotation 0 must exist; otherwise the cast above throws and the
                            // empty catch ends the method. The label shows the level with two
                            // decimals and the axis 0 title, e.g. -9.00 дБ.
                            oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString("0.00 " + oxypGraph_AFC.mm.Model.Axes[0].Title);

                            // OnAnnotation then recomputes the band edges from the moved line.
                            OnAnnotation(null, null);
                            #endregion


                            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            // The base call fills the Param strings. Param1 to Param4 are parsed back into the
            // band values, and any text that does not parse is skipped.
            base.SetParam(Data_);

            double dret;
            if (Param1 != null && proc.DoubleTryParse(Param1, out dret, NumberStyles.Number))
                dFpolosa_Left = dret;
            if (Param2 != null && proc.DoubleTryParse(Param2, out dret, NumberStyles.Number))
                dFpolosa = dret;
            if (Param3 != null && proc.DoubleTryParse(Param3, out dret, NumberStyles.Number))
                dFpolosa_Right = dret;
            if (Param4 != null && proc.DoubleTryParse(Param4, out dret, NumberStyles.Number))
                dFpolosa_Central = dret;

            // A valid, non-NaN Param5 becomes dFprm; otherwise Fprm is used. Either way the setter
            // recentres the band.
            if (Param5 != null && proc.DoubleTryParse(Param5, out dret, NumberStyles.Number) && !double.IsNaN(dret))
            {
                dFprm = dret;
            }
            else
            {
                dFprm = Fprm;
            }
            SetNorma();

            Set_F(false);
            // Param8 restores both the stored and the displayed attenuation.
            if (Param8 != null && proc.DoubleTryParse(Param8, out dret, NumberStyles.Number))
                dIzm_Zatuch = zatuch = dret;

            bNumberActiveGraph = 0x01;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "ЧХ");

            // The stored curve of the check whose byNumberProv equals NumProverka is redrawn as
            // graph 1. With no match, the graph stays empty.
            if (Data != null)
            {
                common_sp.ListParamProverka Graph = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (Graph != null)
                {
                    if (Graph.CollectionPoints != null)
                        foreach (var item in Graph.CollectionPoints)
                        {
                            oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, item.X, item.Y);
                        }
                }
            }

            // NaN limits let both axes autoscale to the loaded points.
            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
            {
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;

            }
            if (oxypGraph_AFC.oxypGraph.ActualModel != null)
                oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);

        }

        /// <summary>
        /// Picks the load resistance dR1 and the two norm texts from the band dFprm falls in: below
        /// 60000, 120000, 300000 or 400000, or above. E.g. 285000 gives 22.3 and 120,5...300 кГц. A
        /// NaN dFprm fails every test and lands in the last branch.
        /// </summary>
        private void SetNorma()
        {
            // The sweep step is 1000 for every band.
            dStepF = 1000;
            if (dFprm < 60000)
            {
                dR1 = 112.3;
                Param6 = "4,5...5,5 кГц";
                Param7 = "36...60 кГц";
            }
            else if (dFprm < 120000)
            {
                dR1 = 56.0;
                Param6 = "4,5...5,5 кГц";
                Param7 = "60,5...120 кГц";
            }
            else if (dFprm < 300000)
            {
                dR1 = 22.3;
                Param6 = "9...11 кГц";
                Param7 = "120,5...300 кГц";
            }
            else if (dFprm < 400000)
            {
                dR1 = 9.0;
                Param6 = "18...22 кГц";
                Param7 = "300,5...400 кГц";
            }
            else
            {
                dR1 = 11.1;
                Param6 = "22,5...27,5 кГц";
                Param7 = "401...600 кГц";
            }

        }

        public override PVZ_90_Param_and_Result GetParam()
        {

            
            // Band values, dFprm and zatuch are written as text in the current culture. Unmeasured
            // values go out as the text of double.MinValue.
            Param1 = dFpolosa_Left.ToString();
            Param3 = dFpolosa_Right.ToString();
            Param2 = dFpolosa.ToString();
            Param4 = dFpolosa_Central.ToString();
            Param5 = dFprm.ToString();
            Param8 = zatuch.ToString();

            // From here on ParamPoints is not null. If no titled curve with points exists, it
            // stays empty.
            if (ParamPoints != null)
            {
                ParamPoints.Clear();
            }
            else
            {
                ParamPoints = new ObservableCollection<Point>();
            }


            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    #region Проверяем оси
                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (var item in oxypGraph_AFC.mm.Model.Series)
                    {
                        ls = (LineSeries)item;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    #endregion

                    if (ls.Points.Count > 0)
                    {
                        if (oxypGraph_AFC.AssertAxes())
                        {
                            // A new collection replaces the one cleared above and receives every
                            // point of the active curve, with X as frequency and Y as attenuation.
                            ParamPoints = new ObservableCollection<Point>();

                            foreach (var item in ls.Points)
                            {
                                ParamPoints.Add(new Point(item.X, item.Y));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
            // The returned result comes from base.GetParam once these fields are updated.
            return base.GetParam();
        }
    }
}
