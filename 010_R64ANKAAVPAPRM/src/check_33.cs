/*
 * Runs a stepped frequency-response check in a WPF window. It sets the generator to one frequency
 * at a time, reads back the input level, plots each point and stores it in the numbered Param
 * fields. onStart arms a run and starts the Do thread. Do and ReceiveMsg then pass control back
 * and forth through boReadySend_Gen and boReadyRead_Ampl, with startTime_ as a shared watchdog
 * stamp. Steps 1–7 take their frequencies from Param10–Param16 and write Param20–Param26; steps
 * 8–14 reuse those frequencies and write Param30–Param36. SetParam and GetParam move settings and
 * curve points in and out, and the XML methods save and reload the graph with its settings.
 */
namespace R64_ANKA_AVPA_PRM
{
    using DrvRetHF64;
    using OxyPlot;
    using proc_func_const;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Schema;
    using common_proc;
    using common_sp;

    /*

     Проверк 33 "Общие парам"

    */

    public partial class check_33 : CheckMain
    {

        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;

        /// <summary>
        /// One-based number of the graph that receives the curve. SetTitleActiveGraph subtracts one
        /// from it to get the series index. Every run start sets it back to 1, whether or not
        /// three-graph overlay is on.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        private double Ustep = 0.02;

        #region Переменные


        private bool bo1111;
        private int icountprov = 0;

        #region Поля защищенные для привязки

        /// <summary>
        /// Hz
        /// </summary>
        private double _dFprm_;
        /// <summary>
        /// Om
        /// </summary>
        private double _dR1_;
        /// <summary>
        /// Om
        /// </summary>
        private double _dR2_;
        /// <summary>
        /// Hz
        /// </summary>
        private double _dF1_;
        /// <summary>
        /// Hz
        /// </summary>
        private double _dF2_;
        /// <summary>
        /// Hz
        /// </summary>
        private double _deltaF_;
        /// <summary>
        /// V
        /// </summary>
        private double _dU_;
        /// <summary>
        /// V
        /// </summary>
        private double _dUчувст_;
        /// <summary>
        /// V
        /// </summary>
        private double _dUувч_;
        /// <summary>
        /// V
        /// </summary>
        private double _dUпч_;
        /// <summary>
        /// V
        /// </summary>
        private double _dUвых_;

        /// <summary>
        /// V
        /// </summary>
        private double _dIzm_In_;
        /// <summary>
        /// dB
        /// </summary>
        private double _dIzm_Out_;
        /// <summary>
        /// dB
        /// </summary>
        private double _dIzm_Zatuch_;


        /// <summary>
        /// Frequency of the current step in Hz. Double.MinValue means no step is running. The value
        /// feeds both the oscilloscope divisor in StartOscilADC1 and the Goertzel target frequency
        /// in ReceiveMsg.
        /// </summary>
        private double _dFtek_;

        /// <summary>
        /// Полоса центральная
        /// </summary>
        private double _dFpolosa_Central;
        /// <summary>
        /// Полоса левая часть
        /// </summary>
        private double _dFpolosa_Left;
        /// <summary>
        /// Полоса правая часть
        /// </summary>
        private double _dFpolosa_Right;
        /// <summary>
        /// Полоса общая
        /// </summary>
        private double _dFpolosa_;

        #endregion

        #region Поля открытые для привязок

        /// <summary>
        /// Hz
        /// </summary>
        public double dFprm
        {
            get
            {
                return _dFprm_;
            }
            set
            {
                // Storing the carrier frequency also re-derives the sweep window. Set_F(false)
                // places dF1 and dF2 30000 Hz either side of it, so 285000 gives 255000 and
                // 315000. Param5 is left untouched on this path.
                _dFprm_ = value;
                proc.UpdateDataFrameworkElement(tbFprm);
                // CheckErrorsParam runs here with the new carrier but the old limits. Set_F then
                // assigns through the dF1 and dF2 properties, so CheckErrorsParam runs once more
                // after each limit changes.
                CheckErrorsParam();
                Set_F(false);
            }
        }
        /// <summary>
        /// Om
        /// </summary>
        public double dR1
        {
            get
            {
                return _dR1_;
            }
            set
            {
                _dR1_ = value;
                // The resistances refresh their text boxes through WindowPribor and, unlike the
                // frequency setters, trigger no CheckErrorsParam.
                WindowPribor.UpdateDataFrameworkElement(tbR1);
            }
        }
        /// <summary>
        /// Om
        /// </summary>
        public double dR2
        {
            get
            {
                return _dR2_;
            }
            set
            {
                _dR2_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbR2);
            }
        }
        /// <summary>
        /// Hz
        /// </summary>
        public double dF1
        {
            get
            {
                return _dF1_;
            }
            set
            {
                // Every change to a sweep limit re-runs CheckErrorsParam. When LoadXmlFileGraph
                // applies the Generator element, validation therefore happens as each attribute is
                // applied.
                _dF1_ = value;
                proc.UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }
        /// <summary>
        /// Hz
        /// </summary>
        public double dF2
        {
            get
            {
                return _dF2_;
            }
            set
            {
                _dF2_ = value;
                proc.UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
        }
        /// <summary>
        /// Hz
        /// </summary>
        public double deltaF
        {
            get
            {
                return _deltaF_;
            }
            set
            {
                // The step size is shown in the control named tbdeltaU, so that is the element
                // refreshed here.
                _deltaF_ = value;
                proc.UpdateDataFrameworkElement(tbdeltaU);
            }
        }
        /// <summary>
        /// V
        /// </summary>
        public double dUout
        {
            get
            {
                return _dU_;
            }
            set
            {
                // Generator output level. onStart sets it to 1.4 before every run. ReceiveMsg uses
                // it as the numerator of the attenuation in dB, and the stop branch of onStart
                // resets it to the Double.MinValue sentinel.
                _dU_ = value;
                proc.UpdateDataFrameworkElement(tbUout);
                CheckErrorsParam();
            }
        }


        /// <summary>
        /// V
        /// </summary>
        public double dUчувст
        {
            get
            {
                return _dUчувст_;
            }
            set
            {
                // These four levels refresh no control. In this class they are only ever assigned
                // Double.MinValue, the not-measured mark, by the constructor and by onStart.
                _dUчувст_ = value;
            }
        }
        /// <summary>
        /// V
        /// </summary>
        public double dUувч
        {
            get
            {
                return _dUувч_;
            }
            set
            {
                _dUувч_ = value;
            }
        }
        /// <summary>
        /// V
        /// </summary>
        public double dUпч
        {
            get
            {
                return _dUпч_;
            }
            set
            {
                _dUпч_ = value;
            }
        }
        /// <summary>
        /// V
        /// </summary>
        public double dUвых
        {
            get
            {
                return _dUвых_;
            }
            set
            {
                _dUвых_ = value;
            }
        }

        /// <summary>
        /// V
        /// </summary>
        public double dIzm_In
        {
            get
            {
                return _dIzm_In_;
            }
            set
            {
                // Latest measured input level. Both reading handlers write it before they decide
                // whether to change range, so it can briefly show a reading that is then discarded
                // and measured again.
                _dIzm_In_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_In);
            }
        }
        /// <summary>
        /// dB
        /// </summary>
        public double dIzm_Out
        {
            get
            {
                return _dIzm_Out_;
            }
            set
            {
                _dIzm_Out_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Out);
            }
        }
        /// <summary>
        /// dB
        /// </summary>
        public double dIzm_Zatuch
        {
            get
            {
                return _dIzm_Zatuch_;
            }
            set
            {
                // Written in two places: the live attenuation formula in the oscilloscope handler,
                // and the curve value at dFprm found by OnAnnotation. Whichever ran last is what
                // the bound control shows.
                _dIzm_Zatuch_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Zatuch);
            }
        }

        /// <summary>
        /// Hz
        /// </summary>
        public double dFtek
        {
            get
            {
                return _dFtek_;
            }
            set
            {
                // Each step in Do sets it from the parsed Param frequency. onStart seeds it from
                // Param10 before the thread starts, and the stop branch returns it to
                // Double.MinValue.
                _dFtek_ = value;
                proc.UpdateDataFrameworkElement(tbFtek);
            }
        }

        /// <summary>
        /// Полоса центральная
        /// </summary>
        public double dFpolosa_Central
        {
            get
            {
                return _dFpolosa_Central;
            }
            set
            {
                // The four band values have no control refresh. OnAnnotation fills them from the
                // annotation crossings, and onStart resets them to Double.MinValue.
                _dFpolosa_Central = value;
            }
        }
        /// <summary>
        /// Полоса левая часть
        /// </summary>
        public double dFpolosa_Left
        {
            get
            {
                return _dFpolosa_Left;
            }
            set
            {
                _dFpolosa_Left = value;
            }
        }
        /// <summary>
        /// Полоса правая часть
        /// </summary>
        public double dFpolosa_Right
        {
            get
            {
                return _dFpolosa_Right;
            }
            set
            {
                _dFpolosa_Right = value;
            }
        }
        /// <summary>
        /// Полоса общая
        /// </summary>
        public double dFpolosa
        {
            get
            {
                return _dFpolosa_;
            }
            set
            {
                _dFpolosa_ = value;
            }
        }

        public byte iPredelU
        {
            get { return _iPredelU; }
            set
            {
                // Setting the range also calls onPredelU(). LoadXmlFileGraph sets it from the
                // Izmeritel element through this setter.
                _iPredelU = value;
                onPredelU();
            }
        }
        /// <summary>
        /// Static, so every check_33 shares one value. The constructor seeds it with iCountPoints,
        /// which is 15.
        /// </summary>
        public static double dTpause { get; set; }
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set
            {
                // When true, onStart clears only graphs 1 and 2 and keeps any others, so earlier
                // curves can stay overlaid. When false, onStart clears every graph.
                _cb3Graph = value;
                proc.UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }

        public double dXmin
        {
            get { return check_33._dXmin; }
            // The backing fields are static, so axis bounds carry over between instances of this
            // window. A value is pushed into the graph control only once that control exists, and
            // Set_AXES_MinMax is what applies it to the plot.
            set { check_33._dXmin = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dXmin = value; proc.UpdateDataFrameworkElement(minX); }
        }
        public double dXmax
        {
            get { return check_33._dXmax; }
            set { check_33._dXmax = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dXmax = value; proc.UpdateDataFrameworkElement(maxX); }
        }
        public double dYmin
        {
            get { return check_33._dYmin; }
            set { check_33._dYmin = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dYmin = value; proc.UpdateDataFrameworkElement(minY); }
        }
        public double dYmax
        {
            get { return check_33._dYmax; }
            set { check_33._dYmax = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dYmax = value; proc.UpdateDataFrameworkElement(maxY); }
        }
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                // The four cb flags mark which axis bounds are fixed. When all four are false, new
                // points and loaded files trigger auto-scaling; otherwise Set_AXES_MinMax
                // reapplies the fixed bounds.
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
            }
        }
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
            }
        }
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
            }
        }
        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                proc.UpdateDataFrameworkElement(cb_maxY);
            }
        }
        #endregion

        /// <summary>
        /// Instrument selector. SaveXmlFileGraph writes it to the Pribors element and
        /// LoadXmlFileGraph reads it back, and SetTextForPredel switches on it. The constructor
        /// sets 0, which shows both range buttons labelled 3 V and 300 V.
        /// </summary>
        private byte iCheckPribor;

        private byte byCount;

        /// <summary>
        /// Latest discrete-input bits. ReceiveMsg writes them on the thread that delivers messages
        /// and reads them again inside the dispatcher callback it starts, which is why they are
        /// volatile.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;

        /// <summary>
        /// Counts input-state notifications during step 1. onStart resets it to 0. The check
        /// increments it through the first five notifications and compares D1 only from the sixth
        /// one on.
        /// </summary>
        protected byte iCount;
        protected byte iCount1;
        protected byte iCountN;
        private double Garm1;
        /// <summary>
        /// Number of readings already taken at the current step. Do resets it to 0 before each
        /// step. The RMS handler re-requests while it is below 2, so the third reading is the one
        /// stored.
        /// </summary>
        private byte bCount;
        private double[] arr2;
        private double UstepK;
        private double UstepM;
        private byte D1_b;
        private byte D1_e;
        private byte D2_b;
        private byte D2_e;

        #endregion

        #region Методы

        #region Конструкторы
        /// <summary>
        /// Parameterless constructor. It reserves 300 result strings and 5 graph strings and then
        /// builds the XAML tree. The mediator constructor chains here first.
        /// </summary>
        public check_33()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];

            this.InitializeComponent();
            this.sbRetomHFConnect = spButton;
        }
        /// <summary>
        /// Registers the mediator and seeds defaults through the property setters, so later
        /// assignments overwrite earlier ones. The values left in force are deltaF 1000, dUout and
        /// dFtek at Double.MinValue, and dF1 255000 and dF2 315000, which Set_F derives from dFprm
        /// 285000. Axis bounds start at 0..120 on both axes.
        /// </summary>
        public check_33(GroupMediator Mediator)
            : this()
        {
            this.SetMediator(Mediator);

            #region Инициализация графика
            iCheckPribor = 0;

            oxypGraph_AFC.ReesterTypeRecord = 3;

            iPredelU = 2;
            cb3Graph = true;
            iCountDiv = 8;

            // Double.MinValue is the no-value sentinel throughout the class. Tests such as value <
            // double.MinValue / 2 check for it without an exact floating-point comparison.
            dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = dIzm_Out = dIzm_In = Double.MinValue;

            dR1 = 75.0; dR2 = 75.0; dF1 = 0.0; dF2 = 120.0; deltaF = 1.0; dUout = 0.5;
            dF1 = 0.0; dF2 = 120.0; deltaF = 1.0; dUout = 1.0;
            dF1 = 210000.0; dF2 = 10000.0; deltaF = 1000.0; dUout = dIzm_Out = dIzm_In = Double.MinValue;
            dF1 = 0.0; dF2 = 120.0; deltaF = 1.0; dUout = 0.0;

            dXmin = 0;
            dXmax = 120.0;
            dYmin = 0;
            dYmax = 120.0;

            dTpause = check_33.iCountPoints;

            dF1 = 0.0; dF2 = 120.0; deltaF = 1.0; dUout = Double.MinValue;

            dFtek = Double.MinValue;

            dFprm = 285000;
            InitializeComponent();
            // Starts in state 1: both D1 and D2 indicators checked and bSost set to 1.
            rb_сост1_Checked(null, null);

            dFprm = 285000;
            // dFprm must be set before SetNorma, because SetNorma picks the norm texts from it.
            // With 285000 the texts are "9...11 кГц" and "120,5...300 кГц".
            SetNorma();

            Set_F(false);

            deltaF = 1000.0; dUout = Double.MinValue;

            dFtek = dIzm_Out = dIzm_In = Double.MinValue;


            // Axis 0 carries volts and axis 1 hertz: points are added as (frequency, level), and
            // OnAnnotation reads axis 1 for the horizontal extent. NaN limits leave both axes to
            // auto-range.
            if (oxypGraph_AFC.AssertAxes())
            {
                this.SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Ф3.12");

                Axis ax0 = oxypGraph_AFC.mm.Model.Axes[0];

                ax0.Title = "В";
                ax0.Maximum = Double.NaN;
                ax0.Minimum = Double.NaN;

                Axis ax1 = oxypGraph_AFC.mm.Model.Axes[1];

                ax1.Title = "Гц";
                ax1.Maximum = Double.NaN;
                ax1.Minimum = Double.NaN;
            }

            oxypGraph_AFC.mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);

            #endregion
        }
        #endregion

        /// <summary>
        /// Derives the sweep window from the carrier as dFprm ± 30000 Hz; 285000 gives
        /// 255000..315000. With bo true it also writes dFprm into Param5, which onStart does just
        /// before a run. Every call in this class passes bo explicitly.
        /// </summary>
        void Set_F(bool bo = true)
        {
            if (bo) this.Param5 = dFprm.ToString();

            dF1 = dFprm - 30000;
            dF2 = dFprm + 30000;
        }

        #region Сохраняем скриншот
        /// <summary>
        /// Записываем график в ParamGraph1 в виде строки Base64
        /// </summary>
        public void SavePicture()
        {
            // Renders the AFC graph to a 735×377 PNG with a fresh GUID name in a temp folder,
            // reads the bytes back and stores them Base64-encoded in ParamGraph1. Up to ten names
            // are tried. An existing name is skipped, and the loop ends at the first successful
            // encode. If the bitmap file is not created or is empty, the loop stops and
            // ParamGraph1 stays empty.
            try
            {
                // Cleared first, so any failure below leaves no picture from an earlier save in
                // the result.
                this.ParamGraph1 = string.Empty;
                //Save Graph to File
                string dir = Environment.GetEnvironmentVariable("temp") + "\\nordvale\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(dir);
                for (int i = 0; i < 10; i++)
                {
                    string file = System.IO.Path.ChangeExtension(dir + Guid.NewGuid(), "png");
                    if (System.IO.File.Exists(file))
                        continue;
                    oxypGraph_AFC.oxypGraph.SaveBitmap(file, 735, 377);
                    if (!System.IO.File.Exists(file))
                        break;
                    FileStream fs;
                    byte[] dt;
                    string BaseStr = string.Empty;
                    try
                    {
                        fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                        dt = new byte[fs.Length];
                        fs.Read(dt, 0, (int)fs.Length);
                        fs.Close();
                    }
                    catch (System.Exception ex)
                    {
                        // A read failure returns at once; no other file name is tried.
                        Console.WriteLine("{0}", ex.Message);
                        return;
                    }
                    if (dt.Length == 0)
                        break;
                    try
                    {
                        // Encoding success breaks out of the retry loop, so exactly one picture is
                        // stored.
                        BaseStr = Convert.ToBase64String(dt, 0, dt.Length);
                        this.ParamGraph1 = BaseStr;
                        break;
                    }
                    catch (ArgumentNullException)
                    {
                        Console.WriteLine("Binary data array is null.");
                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(@"Ошибка записи picture в Data %s", ex.ToString());
            }
        }
        #endregion

        #region onOk
        /// <summary>
        /// Captures the graph into ParamGraph1 while the window is still open and rendered. It then
        /// marks both DialogResult and Result true and closes.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();

            DialogResult = Result = true;
            Close();
        }
        #endregion

        #region Переменные специфические
        private double Ampl;


        byte _iPredelU;
        bool _cb3Graph;
        /// <summary>
        /// Static: every instance of check_33 shares these, so bounds entered in one window appear
        /// in the next one opened.
        /// </summary>
        static double _dXmin, _dXmax, _dYmin, _dYmax;
        bool _cbXmin;
        bool _cbXmax;
        bool _cbYmin;
        bool _cbYmax;
        #endregion
        #region Changed Event Handler OnPolosa
        void OnPolosa(object sender, EventArgs e)
        {
        }
        #endregion

        #region Changed Event Handler OnAnnotation
        /// <summary>
        /// Measures the band where the curve crosses the horizontal annotation line. The curve used
        /// is the first series that has points and a non-empty title; SetTitleActiveGraph gives a
        /// title only to the active graph. If no series qualifies, the last series in the model is
        /// used. Any exception, such as a first annotation that is not a LineAnnotation, is caught,
        /// and the previous results remain.
        /// </summary>
        void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    //find loaded data
                    LineSeries s = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series series in oxypGraph_AFC.mm.Model.Series)
                    {
                        s = (LineSeries)series;
                        if (s.Points.Count > 0 && s.Title != string.Empty)
                            break;
                    }
                    if (s != null && s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ScreenPoint p1 = new ScreenPoint(s.Points[0].X, s.Points[0].Y);

                        if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                        {
                            // The test segment runs across the whole actual range of axis 1 at the
                            // annotation's Y, so every crossing inside the visible frequency span
                            // is found.
                            ScreenPoint p3 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            ScreenPoint p4 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> crossPoints = new List<ScreenPoint>();
                            // zatuch starts at the sentinel so the test below fires only once, at
                            // the first point whose frequency is at or above dFprm. That point's
                            // level becomes the attenuation reading.
                            zatuch = double.MinValue;
                            for (int i = 1; i < s.Points.Count; i++)
                            {
                                ScreenPoint p2 = new ScreenPoint(s.Points[i].X, s.Points[i].Y);

                                if ((zatuch < double.MinValue / 2.0) && (s.Points[i].X >= this.dFprm))
                                {
                                    this.dIzm_Zatuch =
                                        zatuch = s.Points[i].Y;
                                }

                                ScreenPoint cp;
                                // Each pair of neighbouring points forms one segment.
                                // proc.Crossing reports whether that segment meets the annotation
                                // line and where, and the crossings are collected in curve order.
                                if (proc.Crossing(p1, p2, p3, p4, out cp))
                                {
                                    crossPoints.Add(cp);
                                }
                                p1 = p2;
                            }

                            // With two or more crossings, the outermost pair bounds the band. For
                            // example, crossings at 3010 and 3230 Hz give left 3010, right 3230,
                            // width 220 and centre 3010 + 110 = 3120. Param1–Param4 receive these
                            // values and Param8 the level at dFprm, which may still be the
                            // sentinel.
                            if (crossPoints.Count > 1)
                            {
                                this.Param1 = (dFpolosa_Left = crossPoints[0].X).ToString();
                                this.Param3 = (dFpolosa_Right = crossPoints[crossPoints.Count - 1].X).ToString();
                                this.Param2 = (dFpolosa = crossPoints[crossPoints.Count - 1].X - crossPoints[0].X).ToString();
                                this.Param4 = (dFpolosa_Central = dFpolosa_Left + dFpolosa / 2.0).ToString();
                                this.Param8 = zatuch.ToString();
                            }
                            else
                            {
                                // Fewer than two crossings means no closed band. The values return
                                // to the sentinel and Param1–Param4 are emptied, while Param8
                                // keeps its previous text.
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
                                this.Param1 =
                                this.Param2 =
                                this.Param3 = this.Param4 = string.Empty;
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
        protected double zatuch { get; set; }
        #region Отправка ком кнопка Канал
        /// <summary>
        /// Кнопка Канал
        /// </summary>
        /// <param name="boOn"></param>
        void btnOnOff_K(bool boOn = true)
        {
            // Builds a one-byte flag: bit 1 is set through proc.SetBit when switching on, and the
            // byte stays 0 when switching off. It is then sent with SendMsg(90, 39, data).
            byte data = 0;
            if (boOn)
            {
                data = (byte)proc.SetBit(data, 1);
            }
            this.SendMsg(90, 39, data);
        }
        #endregion

        /// <summary>
        /// Размер дискретизации
        /// default = 8
        /// </summary>
        public static int iCountDiv { get; set; }

        #region Запустить оссцил АЦП1
        /// <summary>
        /// Запустить оссцил АЦП1
        /// </summary>
        /// <returns></returns>
        bool StartOscilADC1()
        {
            // Configures and starts the ADC1 oscilloscope in a fixed order: divisor, samples per
            // point, measurement enable, pulse counter cleared, input buffer cleared, then start.
            // It always returns true.
            bool boRet = true;
            // Forced to 8 here. The 905 handler computes the sampling rate as 50000000 /
            // iCountDiv, so both places must use the same value.
            iCountDiv = 8;
            // The divisor is n = 50000000 / (iCountDiv × dFtek), truncated and clamped to
            // 10232..524288. At 3000 Hz: 50000000 / 24000 ≈ 2083, raised to 10232. At 10 Hz:
            // 625000, cut to 524288.
            UInt32 n = (UInt32)(50000000.0 / (iCountDiv * proc.CheckZero(dFtek)));
            if (n < 10232)
                n = 10232;

            if (n > 524288)
                n = 524288;
            // Делитель MakeFreq
            this.SendMsg(20, 903, n);

            // Количество считей в точке оссцил.Размер дискретизации
            this.SendMsg(20, 53, (byte)iCountDiv);

            // АЦП1 Измерение - включаем/отключаем - Включить измерение напряжения
            byte data = 0x01/*enable*/;
            this.SendMsg(20, 15, data);


            // Установка значения счётчика прямоугольных импульсов
            data = 0x00;
            this.SendMsg(20, 21, data);

            // Обнуление входного буфера 
            this.SendMsg(20, 60);

            // Запуск оссцил
            this.SendMsg(20, 1);

            return boRet;
        }
        #endregion

        /// <summary>
        /// Queues a log line on the dispatcher, then sends the one-shot data request directly. The
        /// ADC1 handler calls it after changing range so the level is captured again.
        /// </summary>
        void ShotOscilADC1()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно");
                        }));
            this.SendMsg(20, 48, (UInt32)1);
        }

        #region Остановить оссцил АЦП1
        /// <summary>
        /// Остановить оссцил АЦП1
        /// </summary>
        void StopOscilADC1()
        {
            // The window itself is passed as the parameter of the stop message.
            this.SendMsg(20, 2, this);
        }
        #endregion

        #region Socket-команда
        /// <summary>
        /// Socket-команда
        /// </summary>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="oParam1"></param>
        /// <param name="oParam2"></param>
        /// <param name="oParam3"></param>
        /// <param name="oParam4"></param>
        /// <param name="oParam5"></param>
        /// <param name="oParam6"></param>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message first. Everything below runs only while boE is
            // set.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE)
                return;
            // The type codes of the first three parameters are worked out once, so the branches
            // can dispatch on payload type. A null parameter maps to TypeCode.Empty.
            TypeCode oP1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode oP2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode oP3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            #region Switch
            switch (message)
            {
                #region Фильтр 905  прилетели данные о Amoitude Rectangle
                // Message 121 is the ADC1 oscilloscope flow. Command 50 announces that capture has
                // ended and asks for the data; command 905 delivers the samples.
                case 121:
                    switch (command)
                    {
                        case 50:
                            {
                                // Ignored while the window is hidden. The data request is sent
                                // synchronously through Dispatcher.Invoke.
                                if (!this.IsVisible) break;
                                //окончание сбора данных осцилл - будут отправлены значения
                                Dispatcher.CurrentDispatcher.BeginInvoke(
                                    new Action(() =>
                                    {
                                        this.SendMsg(10001, 1, "АНКА 33  запрос данных с оссцил");
                                    }));
                                //Запрашиваем данные осцил amplitude rectangule
                                Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        this.SendMsg(20, 49);
                                    }));
                                break;
                            }
                        case 905:
                            {
                                // Data is dropped while the window is hidden. The whole handler
                                // returns while _boStart_ is false, for example during onStart's
                                // setup or while Do shows a connection prompt.
                                if (!this.IsVisible) break;
                                if (!_boStart_) return;
                                if (oParam1 == null) break;

                                Dispatcher.CurrentDispatcher.BeginInvoke(
                                    new Action(() =>
                                    {
                                        this.SendMsg(10001, 1, "АНКА 33  данные с оссцил получены");
                                    }));

                                #region GET-АЦП1 Oscilloscope (массив double[])
                                if (oP1 == TypeCode.Object)
                                {
                                    double[] Arr = (double[])oParam1;
                                    Dispatcher.Invoke(
                                        new Action(() =>
                                        {
                                            int i;
                                            // i stops at the first sample whose magnitude exceeds
                                            // 5000, or at the array length if none does. That
                                            // count is passed as the last argument to
                                            // signal.goertzel.
                                            for (i = 0; i < Arr.Length; i++)
                                            {
                                                if (Math.Abs(Arr[i]) > 5000)
                                                    break;
                                            }

                                            // With the default divisor the sampling rate is
                                            // 50000000 / 8 = 6250000 Hz. The Goertzel target is
                                            // the current step frequency.
                                            double dSamplingFreq = 50000000.0 / iCountDiv;
                                            double dStepFreq = dFtek;

                                            // The Goertzel result is divided by √2, the sine
                                            // peak-to-RMS ratio, and stored both as the displayed
                                            // input level and in Garm1.
                                            dIzm_In =
                                                Garm1 =
                                                signal.goertzel(dSamplingFreq, dStepFreq, Arr, i) / Math.Sqrt(2);

                                            //сменка предела
                                            RetomHF64_Parameters Param = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            // CalcPredelAuto may choose a new ADC1 range for the
                                            // measured level. When it does, the range is sent, the
                                            // handler pauses via proc.ThreadSleep, level
                                            // measurement is restarted and a fresh shot is
                                            // requested; this reading is then discarded without
                                            // being plotted.
                                            bool boNextStep = false;
                                            if (Param != null)
                                            {
                                                if (Param.ADC1.ParamADC.bPredel != null)
                                                {
                                                    boNextStep = false;
                                                    byte bPredel = Param.ADC1.ParamADC.bPredel.Value;
                                                    if (CorrectParam.CalcPredelAuto(20, dIzm_In, ref bPredel, 26, drv))
                                                    {
                                                        this.SendMsg(20, 15, bPredel);
                                                        proc.ThreadSleep(500, 50, true);
                                                        //перезапускаем оссцил на измерение уровня сигнала
                                                        this.SendMsg(20, 56, (UInt32)48);
                                                        boNextStep = true;
                                                    }
                                                }
                                            }
                                            #region Время последней посылки данных оссцил
                                            // startTime_ is refreshed on every reading, including
                                            // discarded ones, which keeps Do's 10-second watchdog
                                            // from abandoning the step.
                                            startTime_ = DateTime.Now;
                                            #endregion
                                            if (boNextStep)
                                            {
                                                this.SendMsg(10001, 1, string.Format("АНКА 33 смена предела F= {0} Гц", dFtek));

                                                //Переменные состояния
                                                boReadySend_Gen =
                                                    false;
                                                boReadyRead_Ampl =
                                                    true;

                                                ShotOscilADC1();
                                                return;
                                            }

                                            // Attenuation in dB is 20 × log10(dUout / dIzm_In).
                                            // For example, dUout 1.4 V and dIzm_In 0.14 V give 20
                                            // × log10(10) = 20 dB.
                                            dIzm_Zatuch = 20.0 * Math.Log10(dUout / proc.CheckZero(dIzm_In));
                                            oxypGraph_AFC.AddPointToGraph(1, dFtek, dIzm_In);
                                            // Steps 1–7 are written to Param20–Param26 and steps
                                            // 8–14 to Param30–Param36. Any other step value stores
                                            // nothing, though the point is still plotted.
                                            switch (iStep)
                                            {
                                                case 1: Param20 = dIzm_In.ToString(); break;
                                                case 2: Param21 = dIzm_In.ToString(); break;
                                                case 3: Param22 = dIzm_In.ToString(); break;
                                                case 4: Param23 = dIzm_In.ToString(); break;
                                                case 5: Param24 = dIzm_In.ToString(); break;
                                                case 6: Param25 = dIzm_In.ToString(); break;
                                                case 7: Param26 = dIzm_In.ToString(); break;
                                                case 8: Param30 = dIzm_In.ToString(); break;
                                                case 9: Param31 = dIzm_In.ToString(); break;
                                                case 10: Param32 = dIzm_In.ToString(); break;
                                                case 11: Param33 = dIzm_In.ToString(); break;
                                                case 12: Param34 = dIzm_In.ToString(); break;
                                                case 13: Param35 = dIzm_In.ToString(); break;
                                                case 14: Param36 = dIzm_In.ToString(); break;
                                            }

                                            // Auto-scale only when no bound is fixed; otherwise
                                            // the fixed bounds are reapplied so the new point does
                                            // not move them.
                                            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                            {
                                                oxypGraph_AFC.onAutoScale(null, null);
                                                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                            }
                                            else
                                                oxypGraph_AFC.Set_AXES_MinMax();

                                            #region Время последней посылки данных оссцил
                                            this.SendMsg(10001, 1, string.Format("АНКА 33 ПЕРЕХОД НА СЛЕД ШАГ {0}", iStep + 1));
                                            startTime_ = DateTime.Now;
                                            #endregion

                                            // Hand back to Do: boReadySend_Gen true with
                                            // boReadyRead_Ampl false tells Do's loop to advance to
                                            // the next step on its next pass.
                                            boReadySend_Gen =
                                                true;
                                            boReadyRead_Ampl =
                                                false;
                                        }
                                    ));
                                }
                                #endregion
                                break;
                            }
                    }
                    break;
                #endregion

                #region Фильтр 180  прилетели данные о Amoitude RMS
                // Message 180, command 35 delivers an RMS reading. This is the path Do uses: it
                // requests accumulation with SendMsg(80, 45) and waits for this branch to hand
                // control back.
                case 180:
                    switch (command)
                    {
                        case 35:
                                {
                                if (!boE) break;
                                // -101234 stays as the reading when the payload is null or is
                                // neither UInt64 nor Double.
                                double _dU__ = -101234;
                                #region GET-АЦП1: ulong
                                if (oParam1 != null)
                                {
                                    if (oP1 == TypeCode.UInt64)
                                    {
                                        UInt64 _x_ = (UInt64)oParam1;
                                        // A UInt64 payload is scaled as the square root of x
                                        // divided by a constant. Inside this branch message is
                                        // always 180, so Constants.DIV_RMS_ADC2 is the divisor
                                        // that applies.
                                        _dU__ = Math.Sqrt(_x_ / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (oP1 == TypeCode.Double)
                                    {
                                        _dU__ = (Double)oParam1;
                                    }
                                }
                                #endregion
                                // The rest runs on the UI thread through Dispatcher.Invoke, so the
                                // delivering thread waits until the reading has been processed.
                                Action fn = new Action(() =>
                                {
                                    dIzm_In = _dU__;
                                    //сменка предела
                                    RetomHF64_Parameters Param = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                    bool boNextStep = false;
                                    if (Param != null)
                                    {
                                        if (Param.ADC2.ParamADC.bPredel != null)
                                        {
                                            byte bPredel = Param.ADC2.ParamADC.bPredel.Value;
                                            // If CalcPredelAuto picks another ADC2 range, input 2
                                            // is restarted at that range, in mode 0 for steps 1–7
                                            // and 1 for steps 8–14. After a pause, accumulation is
                                            // requested again. The reading is discarded and does
                                            // not count toward bCount.
                                            if (CorrectParam.CalcPredelAuto(80, dIzm_In, ref bPredel, 0, drv))
                                            {
                                                this.SendMsg(10001, 1, string.Format("АНКА 33 смена предела F= {0} Гц", dFtek));

                                                //Переменные состояния
                                                boReadySend_Gen =
                                                    false;
                                                boReadyRead_Ampl =
                                                    true;
                                                #region Время последней посылки данных оссцил
                                                this.startTime_ = DateTime.Now;
                                                #endregion
                                                this.StartIn2(bPredel, 0x00, (byte)(iStep < 8 ? 0x00 : 0x01), 0x00, 3);
                                                proc.ThreadSleep(500, 50, true);
                                                //Начинаем накапливать по 4096 точек
                                                this.SendMsg(80, 45);
                                                return;
                                            }
                                        }
                                    }

                                    #region Время последней посылки данных оссцил
                                    startTime_ = DateTime.Now;
                                    #endregion
                                    #region Уточнение значений
                                    if (boNextStep)
                                        return;

                                    // Three readings are taken per step: the first two only
                                    // trigger a fresh accumulation, and the third is stored.
                                    // bCount is reset here after the stored reading and by Do
                                    // before each step.
                                    if (bCount < 2)
                                    {
                                        bCount++;
                                        //Переменные состояния
                                        boReadySend_Gen =
                                            false;
                                        boReadyRead_Ampl =
                                            true;

                                        #region Время последней посылки данных оссцил
                                        startTime_ = DateTime.Now;
                                        #endregion
                                        //Начинаем накапливать по 4096 точек
                                        this.SendMsg(80, 45);
                                        return;
                                    }
                                    else
                                        bCount = 0;
                                    #endregion
                                    // The stored reading goes to the same Param slots the
                                    // oscilloscope path uses, keyed by step number.
                                    switch (iStep)
                                    {
                                        case 1: Param20 = dIzm_In.ToString(); break;
                                        case 2: Param21 = dIzm_In.ToString(); break;
                                        case 3: Param22 = dIzm_In.ToString(); break;
                                        case 4: Param23 = dIzm_In.ToString(); break;
                                        case 5: Param24 = dIzm_In.ToString(); break;
                                        case 6: Param25 = dIzm_In.ToString(); break;
                                        case 7: Param26 = dIzm_In.ToString(); break;
                                        case 8: Param30 = dIzm_In.ToString(); break;
                                        case 9: Param31 = dIzm_In.ToString(); break;
                                        case 10: Param32 = dIzm_In.ToString(); break;
                                        case 11: Param33 = dIzm_In.ToString(); break;
                                        case 12: Param34 = dIzm_In.ToString(); break;
                                        case 13: Param35 = dIzm_In.ToString(); break;
                                        case 14: Param36 = dIzm_In.ToString(); break;
                                    }
                                    #region Время последней посылки данных оссцил
                                    this.SendMsg(10001, 1, string.Format("АНКА 33 ПЕРЕХОД НА СЛЕД ШАГ {0}", iStep + 1));
                                    startTime_ = DateTime.Now;
                                    #endregion
                                    //Переменные состояния
                                    boReadySend_Gen =
                                        true;
                                    boReadyRead_Ampl =
                                        false;
                                });
                                Dispatcher.Invoke(fn);
                                break;
                            }
                    }
                    break;
                #endregion

                #region Фильтр 190  прилетели данные о состояния входа D1 D2
                // Message 190, command 44 reports the discrete input states. It is ignored once
                // iStep reaches 7; the check block inside acts only at step 1.
                case 190:
                    switch (command)
                    {
                        case 44:
                            if (oParam1 == null) break;
                            if (iStep >= 7) break;
                            // If the payload is not a byte, data stays 0. The block below runs
                            // anyway, so D1 and D2 then both read 0.
                            byte data = 0;
                            if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                data = (byte)oParam1;
                            {
                                //Выводим в интерфейс, состояния D1 и D2, если включен режим проверка входов и опрос не был выключен
                                D1 = (byte)proc.GetBit(data, 1);
                                D2 = (byte)proc.GetBit(data, 2);
                            }
                            // The indicators are updated only while a run is active. boStart_Stop
                            // is tested again inside the callback because onStart may stop the run
                            // before the callback executes.
                            if (boStart_Stop)
                            {
                                Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        #region Вывод в окошки полученных состояний входов
                                        if (boStart_Stop)
                                            inD1.IsChecked = (D1 == 1);
                                        if (boStart_Stop)
                                            inD2.IsChecked = (D2 == 1);
                                        #endregion
                                        #region Проверка входов
                                        // The input check runs on step 1 only. It waits through
                                        // five notifications before comparing D1, then may stop
                                        // the run. It leaves the step to Do, as step 1 is still
                                        // measuring its frequency.
                                        if (iStep == 1)
                                        {
                                            if (iCount < 5)
                                                iCount++;
                                            else
                                            {
                                                // If D1 equals the stored D1_e, the run is stopped
                                                // with a warning.
                                                if (D1 == D1_e)
                                                {
                                                    MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000);
                                                    boReadySend_Gen =
                                                        false;
                                                    boReadyRead_Ampl =
                                                        false;
                                                    onStart(null, null);
                                                }
                                            }
                                        }
                                        #endregion
                                    }));
                            }
                            break;
                    }
                    break;
                    #endregion
            }
            #endregion
        }
        #endregion

        #region Установка заголовков и статусов на графиках

        /// <summary>
        /// Gives the title to the series at iNumGraph - 1 and clears the titles of the other
        /// existing series, then returns 0. If that graph does not exist, it returns -1 and changes
        /// nothing. An empty title becomes "Z текущий". OnAnnotation and _3dB_Click find the curve
        /// by its non-empty title, so they rely on this rule.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "Z текущий";

                int i;
                if (oxypGraph_AFC.AssertGraphSeries())
                    for (i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_AFC.AssertGraph(i))
                            ((OxyPlot.Series.LineSeries)oxypGraph_AFC.GetSeries(i)).Title = ((iNumGraph - 1) == i) ? stTitle : string.Empty;
                    }
                return 0;
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Clears every curve, resets the axes and redraws without updating data. It also stamps
        /// startTime_GetRMS.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            oxypGraph_AFC.ClearPointsAllGraph();
            oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
        }
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.onAutoScale(sender, e);
        }

        /// <summary>
        /// True while a run is on. onStart flips it, and the controls that must not change during a
        /// run take their IsEnabled from its inverse.
        /// </summary>
        private volatile bool boStart_Stop;

        private volatile bool StopAutoVGen = true;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// The two flags form the handshake between Do and the reading handlers. Read true means a
        /// reading is awaited. Send true with read false means Do should advance. Send false makes
        /// Do sleep in 40 ms slices.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        private System.Threading.Thread Thread;
        /// <summary>
        /// boStop ends Do's loop; _boStart_ only pauses it, with Do idling in 20 ms sleeps.
        /// </summary>
        private volatile bool boStop;
        private volatile bool _boStart_;
        /// <summary>
        /// Do stops the run when a step frequency falls outside Fmin..Fmax.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Fmin = Constants.MIN_FREQ_GEN_1;
        private double Fmax = Constants.MAX_FREQ_GEN_1;
        private int iCount20 = 48;
        #region Start-Stop
        /// <summary>
        /// Toggles between starting and stopping a run. Every early exit in the start branch calls
        /// onStart again, which lands in the stop branch, so a failed start always ends with the
        /// stop branch's cleanup and the controls re-enabled.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            нач_условия1.IsEnabled =
            tbFprm.IsEnabled =
            btnCancel.IsEnabled =
            btnOk.IsEnabled =
            SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            cbfнес.IsEnabled = !boStart_Stop;
            cb_U16.IsEnabled = cb_U12.IsEnabled = !boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(null);

                // A run needs at least one of the two step groups selected; with neither, the
                // start is undone at once.
                if (!cbU16 && !cbU12)
                {
                    onStart(null, null);
                    return;
                }

                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = Double.MinValue;

                StopAutoVGen = true;
                // The output level is fixed at 1.4 for every run, whatever was loaded or typed
                // before.
                dUout = 1.4;
                iCount = 0;

                zatFpr
                    =
                zatuch = Double.MinValue;
                SetNorma();
                Set_F(true);


                ___Button___Старт_.Content = "Стоп";

                // Whichever way this rotates, both branches below set graph 1 active, so each run
                // draws into graph 1.
                if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
                    bNumberActiveGraph = 1;
                else
                    bNumberActiveGraph++;

                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsGraph(1);
                    oxypGraph_AFC.ClearPointsGraph(2);
                    SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Ф3.12");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(1, "ЧХ Ф3.12");
                }
                // The axis limits are first pinned to 0..1 and then handed to auto-scale, so no
                // range from an earlier run carries over.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1.0;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0.0;

                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0.0;
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1.0;
                }
                ___AutoMashtab__Click(null, null);

                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                double Ftek;
                // The first frequency comes from Param10. A missing or unparsable value stops the
                // run before the thread is created.
                if (Param10 != null && proc.DoubleTryParse(Param10, out Ftek, NumberStyles.Number))
                {
                    dFtek = Ftek;
                }
                else
                {

                    onStart(null, null);
                    return;
                }
                // The slots each selected group will fill are set to "не изм.", so a step the run
                // never reaches stays visibly unmeasured.
                if (cbU16)
                {
                    Param28 =
                        Param29 =
                        Param27 =
                        Param26 =
                        Param25 =
                        Param24 =
                        Param23 =
                        Param22 =
                        Param21 =
                        Param20 = "не изм.";
                }
                if (cbU12)
                {
                    Param36 =
                    Param37 =

                        Param35 =
                        Param34 =
                        Param33 =
                        Param32 =
                        Param31 =
                        Param30 =
                        Param38 =
                        Param39 = "не изм.";
                }

                dIzm_Zatuch = dIzm_Out = dIzm_In = Double.MinValue;

                boStop = false;
                byCount = 0;

                //поток циклического опроса
                Thread = new Thread(Do);

                // Do starts while _boStart_ is still false, so it idles until the setup below has
                // finished.
                Thread.Start();

                double dTimeStart = 5.0;
                DateTime dtStart = DateTime.Now;

                // Busy-waits up to 5 s for the thread to report itself alive, then warns and falls
                // through to the check below.
                while (!Thread.IsAlive)
                {
                    if ((DateTime.Now - dtStart).TotalMilliseconds / 1000.0 > dTimeStart)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  " + dTimeStart + " сек.\n" + "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (Thread.IsAlive)
                {
                    // _boStart_ stays false while the generator and oscilloscope are configured,
                    // so both Do and the 905 handler ignore this phase.
                    _boStart_ = false;

                    boReadyRead_Ampl =
                        false;
                    boReadySend_Gen =
                        false;

                    ui32_GenSend =
                        ui32_MultGet =
                        ui32_MultSendGet = 0;

                    // StartOut1 sets the generator to the first frequency and the fixed level, and
                    // the ADC1 oscilloscope is then started for that frequency.
                    StartOut1(dFtek, dUout);
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.SendMsg(10001, 1, "ЧХ  СТАРТ ");
                        }));
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;

                    boReadyRead_Ampl =
                    true;
                    StartOscilADC1();
                    StopAutoVGen = false;

                    _boStart_ = true;
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.SendMsg(10001, 1, "АНКА 33 ЧХ  начинаем ");
                        }));

                    // iStep is set last. Do's first-point branch fires 1.5 s after the thread
                    // started, prompts for the connection, and moves to step 8 when only the
                    // second group is selected.
                    iStep = 1;
                }
                else
                {
                    // The thread did not come alive: the run is marked stopped and undone through
                    // the stop branch.
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.SendMsg(10001, 1, "АНКА 33 ЧХ  опрос не запустился");
                        }));
                    onStart(null, null);
                }

            }
            else //стоп
            {
                // Stop branch: measured values return to the sentinel, the thread is asked to
                // stop, and the discrete inputs' automatic reporting, both inputs, the generator
                // and the oscilloscope are stopped. The D1/D2 indicators are then restored from
                // the remembered state.
                Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.SendMsg(10001, 1, "ЧХ  стоп");
                        }));

                dIzm_Zatuch =
                dIzm_Out =
                dIzm_In =
                dUout =
                dFtek = Double.MinValue;

                ___Button___Старт_.Content = "Старт";
                iStep = 0;
                boStop = true;
                RequestStopThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();
                StopIn2();
                StopOut1();
                StopOscilADC1();

                boReadyRead_Ampl = false;
                _boStart_ = false;

                boStop = true;
                RequestStopThread();
                // bSost selects which state handler re-marks the indicators; an unknown value
                // falls back to state 1.
                switch (bSost)
                {
                    case 1: rb_сост1_Checked(null, null); break;
                    case 2: rb_сост2_Checked(null, null); break;
                    case 3: rb_сост3_Checked(null, null); break;
                    default: rb_сост1_Checked(null, null); break;
                }
                ___AutoMashtab__Click(null, null);
            }
        }
        #endregion

        private int countBase = 0x00010000; //65536
        private int countMaxEl_1 = 1024 * 1024 * 2; //2097152
        private int countMaxEl_2 = 1024 * 1024 * 4; //4 194 304
        private int bSost = 1;

        void onPredelU()
        {
        }

        void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        void onRin(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Current step: 0 when stopped, 1–7 for the first group and 8–14 for the second. Do
        /// increments it, and the run stops at the first value that has no frequency case.
        /// </summary>
        int iStep;

        bool boIzmIn1 = false;
        bool boIzmIn2 = false;
        bool boFirstPoint = false;
        bool boLoad = false;

        #region Do
        /*Дополнительный поток Do*/
        /// <summary>
        /// Опрос АЦП1 и АЦП2 По завершении потока сохраненные в Global настройка надо сбросить в памяти 
        /// </summary>
        public void Do()
        {

            // Background loop that drives the sweep. While _boStart_ is false it idles. Otherwise
            // it runs the first-point prompt once, 1.5 s after starting, then waits for a handler
            // to hand control back and advances one step each time. Device and UI work goes
            // through Dispatcher.Invoke, so the loop itself only decides when each step happens.
            // It ends when boStop is set.
            const double dTimeOut = 10.0;
            startTime_ = DateTime.Now;

            const double dTimeOut2 = 1.5;
            boFirstPoint = true;
            while (!boStop)
            {
                if (!_boStart_)
                {
                    proc.ThreadSleep(20, 50);
                    proc.DoEvents(true);
                }
                else
                {
                    double dTime = (DateTime.Now - startTime_).TotalMilliseconds / 1000.0;
                    // After the first point, ten seconds without a reading forces the handoff: the
                    // step is abandoned and the next one starts.
                    if (dTime > dTimeOut && !boFirstPoint)
                    {
                        boReadySend_Gen =
                            true;
                        boReadyRead_Ampl =
                            false;
                    }
                    // Runs once per thread: boFirstPoint is cleared both inside the callback and
                    // after it.
                    if (boFirstPoint && (dTime > dTimeOut2))
                    {
                        boFirstPoint = false;
                        Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // With the first group not selected, the run goes straight to step 8.
                            if ((iStep == 1) && !cbU16)
                                iStep = 8;
                            boReadySend_Gen =
                            false;
                            string message = iStep == 1 ? "Подключитесь к гнездам 1-6 дискриминатора" : "Подключитесь к гнездам 1-2 дискриминатора";


                            // _boStart_ is dropped around the modal prompt, so the 905 handler
                            // ignores data while the operator reconnects.
                            _boStart_ = false;
                            MessageBoxEx.Show(message, "Внимание", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 4294966295u);
                            _boStart_ = true;

                            bCount = 0;

                            // Input 2 starts on range 1, in mode 0 at step 1 and 1 at step 8, and
                            // accumulation is requested. The counters record one more generator
                            // send.
                            this.StartIn2(1, 0x00, (byte)(iStep == 1 ? 0x00 : 0x01), 0x00, 3);
                            //Начинаем накапливать по 4096 точек
                            this.SendMsg(80, 45);

                            ui32_GenSend++;
                            ui32_MultSendGet++;
                            boReadyRead_Ampl =
                                true;

                            #region Время последней посылки данных оссцил
                            startTime_ = DateTime.Now;
                            #endregion
                        }
                        ));
                        boFirstPoint = false;
                    }
                    else
                        if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40, 50);
                }
                        else
                            if (!boReadyRead_Ampl)
                            {
                                Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // iStep advances only within a started run.
                            if (iStep > 0)
                                iStep++;
                            if ((iStep == 1) && !cbU16)
                                iStep = 8;
                            #region Определяем частоту
                            bool boGetFreq = false;
                            double dFreq = Double.NaN;
                            // Steps 1 and 8 read Param10, 2 and 9 read Param11, and so on up to 7
                            // and 14, which read Param16. Step 8 gets a frequency only when the
                            // second group is selected, after a prompt for the 1-2 connection;
                            // step 15 has no case. In both of those cases boGetFreq stays false
                            // and the run stops.
                            switch (iStep)
                            {
                                case 1: boGetFreq = GetFreq(Param10, out dFreq); break;
                                case 8: if (cbU12)
                                    {
                                        dUout = 1.4;
                                        _boStart_ = false;
                                        MessageBoxEx.Show("Подключитесь к гнездам 1-2 дискриминатора", "Внимание", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 4294966295u);
                                        _boStart_ = true;
                                        // At this point iStep is 8, so the mode argument is always
                                        // 1 here.
                                        this.StartIn2(1, 0x00, (byte)(iStep == 1 ? 0x00 : 0x01), 0x00, 3);
                                        boGetFreq = GetFreq(Param10, out dFreq);
                                    }
                                    break;
                                case 2:
                                case 9: boGetFreq = GetFreq(Param11, out dFreq); break;
                                case 3:
                                case 10: boGetFreq = GetFreq(Param12, out dFreq); break;
                                case 4:
                                case 11: boGetFreq = GetFreq(Param13, out dFreq); break;
                                case 5:
                                case 12: boGetFreq = GetFreq(Param14, out dFreq); break;
                                case 6:
                                case 13: boGetFreq = GetFreq(Param15, out dFreq); break;
                                case 7:
                                case 14: boGetFreq = GetFreq(Param16, out dFreq); break;

                            }
                            #endregion
                            if (boGetFreq)
                                dFtek = dFreq;
                            else
                            {
                                onStart(null, null);
                                boStop = true;
                                return;
                            }

                            boReadySend_Gen =
                                false;

                            // A frequency outside the generator limits, or a step past iStepMax,
                            // ends the run before anything is sent.
                            if ((dFtek > Fmax) || (dFtek < Fmin) || (iStep > iStepMax))
                            {
                                onStart(null, null);
                                boStop = true;
                                return;
                            }
                            //отсылка данных АЦП генератор
                            Out_U_F1_Out1(dFtek, dUout, 0.0);

                            bCount = 0;
                            boReadySend_Gen =
                            false;

                            this.SendMsg(10001, 1, string.Format("запрос на накопление данных оссцил F={0} Гц ", dFtek));
                            //Начинаем накапливать по 4096 точек
                            this.SendMsg(80, 45);

                            ui32_GenSend++;
                            ui32_MultSendGet++;

                            boReadyRead_Ampl =
                            true;
                            #region Время последней посылки данных оссцил
                            startTime_ = DateTime.Now;
                            #endregion
                        }));
                            }
                }
            }
        }
        #endregion
        bool bo3db = false;
        /// <summary>
        /// Parses with NumberStyles.Number through proc.DoubleTryParse. Null or unparsable text
        /// gives false and NaN.
        /// </summary>
        private bool GetFreq(string param, out double freq)
        {
            double dFreq;
            if ((param != null) && proc.DoubleTryParse(param, out dFreq, NumberStyles.Number))
            {
                freq = dFreq;
                return true;
            }
            freq = Double.NaN;
            return false;
        }
        #region StopThread и RequestStopAllThread
        /// <summary>
        /// Остановка процесса поток Thread Метод говориться боStop = true и дожидается этого потока 100 мс. 
        /// Eсли поток не закончил свою работу в установленное время , то используется метод запрещающий
        /// использование данного потока и задачи. 
        /// </summary>
        protected void RequestStopThread()
        {
            // boStop is set first so Do can leave its loop within the 100 ms Join. The reference
            // is cleared afterwards, so a second call finds no thread.
            boStop = true;
            if (Thread != null)
            {
                Thread.Join(100);
                Thread.Abort();             // КРАЙНЕ НЕ рекомендуется
            }
            Thread = null;
        }
        /// <summary>
        /// В главном изменении принудительно изменяем boStop = true так же всех созданные дополнительные потоки
        /// Thread, если он не равен null и методом Abort() отменяется.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        #endregion

        #region ___Button__Set_Graph_Mashtab__Click___
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }
        #endregion

        // The bounds typed in minX..maxY and the overlay box; Set_AXES_MinMax applies the bounds.
        private void onChangeX_min(object sender, RoutedEventArgs e) { double d = proc.FullConvertFrom(minX.Text); if (d > double.MinValue / 2) dXmin = d; }
        /// <summary>
        /// A converted value at or below double.MinValue / 2 is ignored, which leaves the bound
        /// unchanged.
        /// </summary>
        private void onChangeX_max(object sender, RoutedEventArgs e) { double d = proc.FullConvertFrom(maxX.Text); if (d > double.MinValue / 2) dXmax = d; }
        private void onChangeY_min(object sender, RoutedEventArgs e) { double d = proc.FullConvertFrom(minY.Text); if (d > double.MinValue / 2) dYmin = d; }
        private void onChangeY_max(object sender, RoutedEventArgs e) { double d = proc.FullConvertFrom(maxY.Text); if (d > double.MinValue / 2) dYmax = d; }
        /// <summary>
        /// A checkbox state of null counts as false.
        /// </summary>
        private void onCb3Graph(object sender, RoutedEventArgs e) { cb3Graph = cb_Nalogenie.IsChecked == true; }

        // The D1/D2 buttons switch the device's discrete outputs K1/K2.
        private void btnOnOff_DO_D1(object sender, RoutedEventArgs e) { Digital_OUT_K1((sender as System.Windows.Controls.Primitives.ToggleButton)?.IsChecked == true); }
        private void btnOnOff_DO_D2(object sender, RoutedEventArgs e) { Digital_OUT_K2((sender as System.Windows.Controls.Primitives.ToggleButton)?.IsChecked == true); }

        #region ___Button___Report_Click
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region LoadGraphFromFile_Click
        /// <summary>
        /// Opens the file dialog at the path remembered by proc under key 0x02. Without one, it
        /// falls back to the documents folder plus MainDir and a default name. It remembers the
        /// chosen path, then loads the file and refreshes the range buttons.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string s_1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Collapses doubled backslashes left where the two path parts are joined.
            s_1 = s_1.Replace("\\\\", "\\");

            string file1 = @"RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;

            string oReestr = (string)proc.GetReesterData(0x02);

            if (!string.IsNullOrEmpty(oReestr))
            {
                string strFileName = proc.GetFileName(oReestr);
                if (!string.IsNullOrEmpty(strFileName))
                    file1 = strFileName;
                string sss = proc.GetDirectoryName(oReestr);
                if (!string.IsNullOrEmpty(sss))
                    s_1 = sss;
            }

            System.Windows.Forms.OpenFileDialog op = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = file1,
                InitialDirectory = s_1
            };
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (op.FileName != "")
                {
                    proc.SetReesterData(0x02, op.FileName);
                    LoadXmlFileGraph(op.FileName);
                    // boLoad is true only while the range buttons are refreshed from the loaded
                    // settings.
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    // The axes are reset only when no bound is fixed; otherwise the loaded bounds
                    // stay in force.
                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                        oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
            }
        }
        #endregion

        #region SaveGraphToFile_Click
        /// <summary>
        /// Suggests a file name built from the day, month and year without zero padding, in the
        /// remembered directory, which is created if needed. The chosen path is remembered under
        /// key 0x02 before saving.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string s_1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            s_1 = s_1.Replace("\\\\", "\\");

            string oReestr = (string)proc.GetReesterData(0x02);
            if (!string.IsNullOrEmpty(oReestr))
            {
                string sss = proc.GetDirectoryName(oReestr);
                if (!string.IsNullOrEmpty(sss))
                    s_1 = sss;
            }
            proc.CheckCreateDirectory(s_1);
            DateTime d = DateTime.Now;
            int year = d.Year;
            int month = d.Month;
            int day = d.Day;
            System.Windows.Forms.SaveFileDialog op = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = @"RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = s_1
            };
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (op.FileName != "")
                {
                    proc.SetReesterData(0x02, op.FileName);
                    SaveXmlFileGraph(op.FileName);
                }
            }
        }
        #endregion

        #region SaveXmlFileGraph
        /// <summary>
        /// Writes an indented UTF-8 XML document: an Info element with the time and assembly
        /// version, the RETOM parameters, then a Parametrs element holding axis bounds, instrument,
        /// generator, range and graph data. Numbers and flags use the invariant culture, so
        /// LoadXmlFileGraph parses them on any locale. Any exception is logged and shown, and the
        /// method returns false.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
                return false;
            bool boRet = true;
            try
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;

                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("RETOM-HF64");

                xmlWriter.WriteStartElement("Info");
                xmlWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // LoadXmlFileGraph compares this version with the running assembly and asks before
                // loading a mismatch.
                xmlWriter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xmlWriter.WriteEndElement();

                WriteParametrs_RETOM(xmlWriter);


                xmlWriter.WriteStartElement("Parametrs");
                xmlWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(CultureInfo.InvariantCulture));
                #region Границы Min и Max графика
                xmlWriter.WriteStartElement("Window_Graph_MinX");
                xmlWriter.WriteAttributeString("Value", dXmin.ToString(CultureInfo.InvariantCulture)); xmlWriter.WriteAttributeString("Used", cbXmin.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Window_Graph_MinY");
                xmlWriter.WriteAttributeString("Value", dYmin.ToString(CultureInfo.InvariantCulture)); xmlWriter.WriteAttributeString("Used", cbYmin.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Window_Graph_MaxX");
                xmlWriter.WriteAttributeString("Value", dXmax.ToString(CultureInfo.InvariantCulture)); xmlWriter.WriteAttributeString("Used", cbXmax.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Window_Graph_MaxY");
                xmlWriter.WriteAttributeString("Value", dYmax.ToString(CultureInfo.InvariantCulture)); xmlWriter.WriteAttributeString("Used", cbYmax.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();
                #endregion

                xmlWriter.WriteComment("Пара приборов");
                xmlWriter.WriteStartElement("Pribors");

                xmlWriter.WriteAttributeString("In", iCheckPribor.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteComment("Данные генератора");
                xmlWriter.WriteStartElement("Generator");
                xmlWriter.WriteAttributeString("F1", dF1.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("F2", dF2.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("Fstep", deltaF.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("U", dUout.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteComment("Данные измерителя");
                xmlWriter.WriteStartElement("Izmeritel");
                xmlWriter.WriteAttributeString("Predel", iPredelU.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();


                #region Данные
                xmlWriter.WriteComment("Данные графиков");
                xmlWriter.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(xmlWriter);
                #endregion
                //Конец данных
                xmlWriter.WriteEndElement();
                // This closes Parametrs, so every element from Window_Graph_MinX to Data_Graph_
                // sits inside it. WriteEndDocument closes the root.
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"запись графика АЧХ  " + ex.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRet;
        }
        #endregion
        #region LoadXmlFileGraph
        /// <summary>
        /// Reads the file as a forward-only stream and applies each known element's attributes as
        /// it meets them. A value that fails to parse leaves the current setting, and unknown
        /// elements are passed over. After the pass the file is handed to the graph control, whose
        /// result becomes the return value. A missing file or a refused version returns false at
        /// once.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !System.IO.File.Exists(xmlfile))
                return false;
            bool boRet = true;
            try
            {
                double value;
                int ivalue;
                XmlTextReader xmlReader = new XmlTextReader(xmlfile);
                // With DTDs prohibited, a document that contains one throws, and the catch below
                // reports the failure.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                bool boOk = false;
                while (!xmlReader.EOF)
                {
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        string xmlareas = xmlReader.Name;
                        switch (xmlareas)
                        {
                            #region Информация о файле настроек и ПО, которым он сохранен
                            case "Info":
                                {
                                    string version = xmlReader.GetAttribute("SoftwareVersion");
                                    // A version that differs from the running assembly triggers a
                                    // prompt. Any answer except No continues; No closes the reader
                                    // and returns false.
                                    if (Assembly.GetExecutingAssembly().GetName().Version.ToString() == version ||
                                        MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                        "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) != MessageBoxResult.No)
                                    {
                                    }
                                    else
                                    {
                                        xmlReader.Close();
                                        return false;
                                    }
                                }
                                break;
                            #endregion
                            #region Параметры
                            case "Parametrs":
                                {
                                    boOk = false;
                                    bool b;
                                    boOk = Boolean.TryParse(xmlReader.GetAttribute("Type_Graph"), out b) ? true : false;
                                    b = false;
                                    if (Boolean.TryParse(xmlReader.GetAttribute("Graph_Nalogenie"), out b))
                                        cb3Graph = b;
                                    break;
                                }
                            #endregion
                            #region Границы Min и Max графика
                            case "Window_Graph_MinX":
                                {
                                    bool b;
                                    // The bounds go through the dX/dY properties, which also
                                    // update the graph control and the text boxes.
                                    if (Double.TryParse(xmlReader.GetAttribute("Value"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dXmin = value;

                                    b = false;
                                    if (Boolean.TryParse(xmlReader.GetAttribute("Used"), out b))
                                        cbXmin = b;
                                    break;
                                }
                            case "Window_Graph_MinY":
                                {
                                    bool b;
                                    if (Double.TryParse(xmlReader.GetAttribute("Value"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dYmin = value;
                                    b = false;
                                    if (Boolean.TryParse(xmlReader.GetAttribute("Used"), out b))
                                        cbYmin = b;
                                    break;
                                }
                            case "Window_Graph_MaxX":
                                {
                                    bool b;
                                    if (Double.TryParse(xmlReader.GetAttribute("Value"),
                                    NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dXmax = value;
                                    b = false;
                                    if (Boolean.TryParse(xmlReader.GetAttribute("Used"), out b))
                                        cbXmax = b;
                                    break;
                                }
                            case "Window_Graph_MaxY":
                                {
                                    bool b;
                                    if (Double.TryParse(xmlReader.GetAttribute("Value"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dYmax = value;
                                    b = false;
                                    if (Boolean.TryParse(xmlReader.GetAttribute("Used"), out b))
                                        cbYmax = b;
                                    break;
                                }
                            #endregion
                            #region Данные генератор
                            case "Generator": // Данные генератора
                                {
                                    // These go through the property setters, so dF1 and dF2 each
                                    // trigger CheckErrorsParam as they are applied.
                                    if (Double.TryParse(xmlReader.GetAttribute("F1"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dF1 = value;
                                    if (Double.TryParse(xmlReader.GetAttribute("F2"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dF2 = value;
                                    if (Double.TryParse(xmlReader.GetAttribute("Fstep"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        deltaF = value;
                                    if (Double.TryParse(xmlReader.GetAttribute("U"),
                                        NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                        dUout = value;
                                    break;
                                }
                            #endregion
                            #region Данные измерителя
                            // The parsed int is cast to byte without a range check, so only its
                            // low byte is kept: 258 becomes 2.
                            case "Izmeritel": // Данные измерителя
                                {
                                    // определяет предел измерения напряжения
                                    if (Int32.TryParse(xmlReader.GetAttribute("Predel"),
                                        NumberStyles.Integer, CultureInfo.InvariantCulture, out ivalue))
                                        iPredelU = (byte)ivalue;

                                    break;
                                }
                            #endregion
                            #region Пара приборов
                            case "Pribors": // Пара приборов
                                {
                                    // Same byte cast as the range, so a value above 255 wraps.
                                    if (Int32.TryParse(xmlReader.GetAttribute("In"),
                                        NumberStyles.Integer, CultureInfo.InvariantCulture, out ivalue))
                                        iCheckPribor = (byte)ivalue;
                                    break;
                                }
                            #endregion
                            //Окончание данных
                            case "Data_Graph_":
                                {
                                    int n = 0;
                                    Double.TryParse(xmlReader.GetAttribute("Marker_Horizontal_1"),
                                NumberStyles.Number, CultureInfo.InvariantCulture, out value);

                                    if (Int32.TryParse(xmlReader.GetAttribute("Count_Graph"),
                                        NumberStyles.Integer, CultureInfo.InvariantCulture, out ivalue))
                                        n = ivalue;
                                    // A Data_Graph_ section with Count_Graph below 1 is skipped: it holds the
                                    // graph control's own copy, which the control reads after this loop.
                                    if (n < 1) { xmlReader.Skip(); break; }
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (xmlReader.NodeType == XmlNodeType.Element)
                                            break;
                                    }
                                    break;
                                }


                            default: break;
                        }
                    }
                }
                xmlReader.Close();
                // The graph control re-reads the same file for its curves after this pass has
                // closed it.
                boRet = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"загрузка графика АЧХ  " + ex.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRet;
        }

        #endregion

        /// <summary>
        /// Switches on iPribor. 0 shows the range buttons as 3 В / 300 В, 2 as 100 мА / 1 А, and 4
        /// as 1 В / 100 В. Values 1 and 3 hide and disable the buttons while still setting the
        /// matching labels. Any other value leaves the buttons as they are.
        /// </summary>
        void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility =
                        HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;

                case 2:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility =
                        LoPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    HiPredel.Visibility =
                        LoPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";

                    break;

                case 4:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility =
                        LoPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    HiPredel.Visibility =
                        LoPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
            }
        }
        void onIzmeritel(object sender, RoutedEventArgs e)
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // If proc.GetFilename returns null, nothing is saved. Otherwise the bitmap is written
            // with 0 for width and height, and the containing folder is opened.
            string fileName = proc.GetFilename(3, ".png files|*.png", "png");
            if (fileName != null) 
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(fileName, 0, 0);
                proc.OpenContainingFolder(fileName);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }



        private void onViewTable(object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles bo3db and moves the first annotation line relative to the curve's extremes: 3
        /// below the maximum when bo3db becomes true, 3 above the minimum when it becomes false.
        /// With Y values from 0.5 to 10, the line goes to 7.0 or to 3.5. The label shows Y with two
        /// decimals followed by axis 0's title. OnAnnotation then recomputes the band for the new
        /// line. Exceptions are caught.
        /// </summary>
        private void _3dB_Click(double M)
        {
            bo3db = !bo3db;

            if (oxypGraph_AFC != null)
                if (oxypGraph_AFC.AssertGraph(0))
                {
                    try
                    {
                        double dYmax = 0;
                        double dYmin = 0;
                        //find loaded data
                        LineSeries s = (LineSeries)oxypGraph_AFC.GetSeries(0);
                        foreach (Series series in oxypGraph_AFC.mm.Model.Series)
                        {
                            s = (LineSeries)series;
                            if (s.Points.Count > 0 && s.Title != string.Empty)
                                break;
                        }
                        if (s != null && s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            // The >= and <= comparisons track both extremes in one pass, starting
                            // from the first point.
                            dYmax = dYmin = s.Points[0].Y;
                            for (int i = 1; i < s.Points.Count; i++)
                            {
                                if (s.Points[i].Y >= dYmax) dYmax = s.Points[i].Y;
                                if (s.Points[i].Y <= dYmin) dYmin = s.Points[i].Y;
                            }
                            double Y = 0;
                            Y = bo3db ? dYmax - 3.0 : dYmin + 3.0;

                            ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = Y;
                            oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                            OnAnnotation(null, null);
                            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
        }
        public short _fнес { get; set; }
        /// <summary>
        /// Normalises to one of two values: 88 stays 88, and anything else, including 0, becomes
        /// 108.
        /// </summary>
        private short Checkfнес(short fнес_)
        {
            return (short)(fнес_ == 88 ? 88 : 108);
        }

        /// <summary>
        /// Loads a stored check. Both step groups are selected. The carrier setting is read from
        /// Param5, with 108 when it is missing or unparsable and any value other than 88 forced to
        /// 108, and shown in the combo box. The seven step frequencies are reset to fixed values.
        /// Stored curves for this check number are replotted into graphs 1 and 2, and the axes are
        /// released to auto-range.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            cbU16 =
            cbU12 = true;

            //по умолчанию 108 кГц
            short s;
            _fнес = short.TryParse(Param5, NumberStyles.Integer, CultureInfo.InvariantCulture, out s) ? (short)s : (short)108;
            _fнес = Checkfнес(_fнес);
            cbfнес.SelectedIndex = _fнес == 88 ? 0 : 1;
            fнес_SelectionChanged(null, null);

            // These overwrite whatever the stored check held, so every load measures the same
            // seven frequencies, 3000 to 3240 Hz.
            Param10 =
            "3000";
            Param11 =
            "3030";
            Param12 =
            "3060";
            Param13 =
            "3120";
            Param14 =
            "3180";
            Param15 =
            "3220";
            Param16 =
            "3240";

            SetNorma();
            Set_F(false);

            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Ф3.12");
            if (Data != null)
            {
                // FirstOrDefault yields null when no entry has this check number, and then no
                // points are loaded.
                ListParamProverka ListData = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);

                if (ListData != null)
                    if (ListData.CollectionPoints != null)
                        foreach (Point pt in ListData.CollectionPoints)
                        {
                            oxypGraph_AFC.AddPointToGraph(1, pt.X, pt.Y);
                        }
                if (ListData != null)
                    if (ListData.CollectionPoints2 != null)
                        foreach (Point pt in ListData.CollectionPoints2)
                        {
                            oxypGraph_AFC.AddPointToGraph(2, pt.X, pt.Y);
                        }
            }
            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
            {
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = Double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = Double.NaN;

                oxypGraph_AFC.mm.Model.Axes[1].Maximum = Double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = Double.NaN;
            }
            if (oxypGraph_AFC.oxypGraph.ActualModel != null)
                oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }
        /// <summary>
        /// Chooses the two norm texts from the dFprm band: below 60000, below 120000, below 300000,
        /// below 400000, or above. For example, 285000 falls in the third band. dStepF is reset to
        /// 1000 on every call.
        /// </summary>
        void SetNorma()
        {
            dStepF = 1000.0;
            if (dFprm < 60000.0)
            {
                Param6 = "4,5...5,5 кГц";
                Param7 = "36...60 кГц";
            }
            else
                if (dFprm < 120000.0)
                {
                    Param6 = "4,5...5,5 кГц";
                    Param7 = "60,5...120 кГц";
                }
                else
                    if (dFprm < 300000.0)
                    {
                        Param6 = "9...11 кГц";
                        Param7 = "120,5...300 кГц";
                    }
                    else
                        if (dFprm < 400000.0)
                        {
                            Param6 = "18...22 кГц";
                            Param7 = "300,5...400 кГц";
                        }
                        else
                        {
                            Param6 = "22,5...27,5 кГц";
                            Param7 = "401...600 кГц";
                        }
        }

        /// <summary>
        /// Writes the normalised carrier setting into Param5, replacing any frequency Set_F(true)
        /// put there. It then copies graph series 0 and 1 into ParamPoints and ParamPoints2 before
        /// the base class packs the result. A series without points leaves its collection empty,
        /// and an exception leaves whatever had been built so far.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            _fнес = Checkfнес(_fнес);
            Param5 = _fнес.ToString();
            if (ParamPoints != null)
                ParamPoints.Clear();
            else
                ParamPoints = new ObservableCollection<Point>();

            if (oxypGraph_AFC != null)
                if (oxypGraph_AFC.AssertGraph(0))
                {
                    try
                    {
                        LineSeries s = (LineSeries)oxypGraph_AFC.GetSeries(0);

                        if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            ParamPoints = new ObservableCollection<Point>();
                            foreach (var pt in s.Points)
                            {
                                ParamPoints.Add(new Point(pt.X, pt.Y));
                            }
                        }
                        s = (LineSeries)oxypGraph_AFC.GetSeries(1);
                        if (ParamPoints2 != null)
                            ParamPoints2.Clear();
                        else
                            ParamPoints2 = new ObservableCollection<Point>();

                        if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            ParamPoints2 = new ObservableCollection<Point>();
                            foreach (var pt in s.Points)
                            {
                                ParamPoints2.Add(new Point(pt.X, pt.Y));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            return base.GetParam();
        }

        /// <summary>
        /// States 1 and 2 both mark D1 and D2 as set; state 3 clears D1. Before the controls exist,
        /// boD1 and boD2 take the values instead. bSost remembers the state so the stop branch of
        /// onStart can restore it.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null)
                inD1.IsChecked = true;
            else
                boD1 = true;
            if (inD2 != null)
                inD2.IsChecked = true;
            else
                boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null)
                inD1.IsChecked = true;
            else
                boD1 = true;
            if (inD2 != null)
                inD2.IsChecked = true;
            else
                boD2 = true;
        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null)
                inD1.IsChecked = false;
            else
                boD1 = false;
            if (inD2 != null)
                inD2.IsChecked = true;
            else
                boD2 = true;

        }


        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        public short fнес { get; set; }

        private void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 means 88. Any other index, or a combo box not yet created, means 108.
            _fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);
        }
        #endregion
        #region Поля
        /// <summary>
        /// Шаг частоты
        /// </summary>
        double dStepF = 1000.0;
        /// <summary>
        /// Do stops the run once iStep goes past this value.
        /// </summary>
        int iStepMax = 15;        //Число циклов опроса
        double zatFpr;
        double dFmax;
        double dFmin;
        #endregion

        private const double iCountPoints = 15;

        /// <summary>
        /// Watchdog stamp shared by Do and the reading handlers. Every request and every reading
        /// refreshes it.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;


        #region Нормы

        protected bool boFirst = true;
        protected double[] N = new double[] { 3, 6, 10, 14, 20 };

        #region Проверка
        bool _cbU16;
        bool _cbU12;
        #endregion
        /// <summary>
        /// Selects steps 1–7, whose results go to Param20–Param26; cbU12 selects steps 8–14,
        /// written to Param30–Param36. SetParam sets both, and onStart refuses to run with neither.
        /// </summary>
        public bool cbU16
        {
            get
            {
                return _cbU16;
            }
            set
            {
                _cbU16 = value;
                WindowPribor.UpdateDataFrameworkElement(cb_U16);
            }
        }
        public bool cbU12
        {
            get
            {
                return _cbU12;
            }
            set
            {
                _cbU12 = value;
                WindowPribor.UpdateDataFrameworkElement(cb_U12);
            }
        }
        #endregion

        readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;
    }
}
