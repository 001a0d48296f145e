using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.IO;
using System.Xml;
using System.Globalization;
using System.Threading;

using System.Windows.Threading;


using DrvRetHF64;
using proc_func_const;

using common_proc;
using common_proc.Controls;
using System.Reflection;

using OxyPlot;





namespace RetomHF64_HAND
{
    /// <summary>
    /// Interaction logic for ФП_A_линия.xaml
    /// </summary>
    public partial class ФП_A_линия : WindowPribor
    {
        private byte _iCheckPribor;
        private bool bo1111;
        private Visibility _vErr;
        private Visibility _vErr1;
        private Visibility _vErr2;
        private Visibility _vErr3;
        private Visibility _vErr4;
        private Visibility _vErr5;
        private Visibility _vErr6;
        private Visibility _vErr7;
        private Visibility _vErr8;
        private Visibility _vErr9;
        private int icountprov;
        private double _dF1_;
        private double _dF2_;
        private double _dF_;
        private double _dU_;
        private double _dR1_;
        private double _dR2_;
        private int _iTizm;
        private int _iRin;
        private int _iRout;
        /// <summary>
        /// Backing field of dFtek, the frequency last sent to the generator, which also serves as
        /// the sweep cursor; 100000/24 adds one step to it, DoФП moves it when it rearms a point,
        /// and 100000/105 plots against it.
        /// </summary>
        private double _dFtek_;
        private double _dUtek_р_;
        private double _dUhfTek;
        private double _dZtek_;
        private double _dAout_;
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;
        private double Ampl;
        private byte _iPredelU;
        private bool _cb3Graph;
        private bool _cbGraph_Scan;
        private bool _cbGraph_DBV;
        private double _dС_cable;
        private bool _cbKompensacia;
        /// <summary>
        /// These axis limits are static, so every instance of this window shares one set; a value
        /// typed or loaded in one instance is what any other instance reads next.
        /// </summary>
        private static double _dXmin;
        private static double _dXmax;
        private static double _dYmin;
        private static double _dYmax;
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;
        /// <summary>
        /// Set by 111/77 when a reading is requested and again when a step has collected enough
        /// readings; 100000/105 computes nothing while it is false, and clears it after each point.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// Raised by 190/89 when the step is 12 or 122; 111/77 requests no readings while it is
        /// false, and 100000/105, DoФП and AutoShot drop it before the next generator step, so
        /// reading never starts ahead of a generator command.
        /// </summary>
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// Counters of positive readings per step: bIzmIn2 counts first-channel readings at step 12
        /// and bIzmIn2_2 second-channel readings at step 122, while bIzmIn1 and bIzmIn1_2 belong to
        /// the branches for steps 11 and 112. Handlers reset them whenever a range change or a new
        /// point makes earlier readings stale.
        /// </summary>
        private volatile byte bIzmIn1;
        private volatile byte bIzmIn2;
        private volatile byte bIzmIn1_2;
        private volatile byte bIzmIn2_2;
        /// <summary>
        /// Thresholds for the gate in 100000/105, compared with &gt;= against the four counters;
        /// all are 2, so a counter of 2 or more lets a point through.
        /// </summary>
        private const byte countIzm1 = 2;
        private const byte countIzm1_2 = 2;
        private const byte countIzm2 = 2;
        private const byte countIzm2_2 = 2;
        /// <summary>
        /// Sweep state shared by ReceiveMsg, DoФП and AutoShot. Every sweep branch of ReceiveMsg
        /// ignores messages while it is below 10, so 0 (set on start and stop) parks the handlers;
        /// 12 reads the first channel, 122 the second, and 11 and 112 have branches of their own.
        /// </summary>
        private ulong iStep;
        /// <summary>
        /// Buffer of synthetic samples: DoCalcSin allocates and fills it, DoCalcFFT reads it block
        /// by block.
        /// </summary>
        private double[] arr2;
        private Thread ThreadCalcSin;
        private volatile bool boStopCalcSin;
        private Thread ThreadCalcFFT;
        private volatile bool boStopCalcFFT;
        /// <summary>
        /// Static on/off state of the two test calculations; CalcSin and CalcFFT flip them and
        /// label their buttons from them.
        /// </summary>
        public static bool boCalcSin;
        public static bool boCalcFFT;
        /// <summary>
        /// Continuous mode toggled by Start_Stop. While it is true every sweep branch of ReceiveMsg
        /// returns early, so the two modes never drive the hardware at the same time.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// Sweep on/off, flipped only in AutoShot; the sweep branches of ReceiveMsg require it to
        /// be true.
        /// </summary>
        private volatile bool boStart_StopФП;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        private volatile bool boФП_ReadyRead_Ampl;
        private volatile bool boФП_ReadySend_Gen;
        private Thread ThreadФП;
        /// <summary>
        /// Becomes true only after AutoShot has armed the inputs and the generator; until then DoФП
        /// keeps resetting startTime_ instead of timing out.
        /// </summary>
        private volatile bool boStartФП;
        private double dStep;
        /// <summary>
        /// True from the start of a sweep until DoФП sends its first step. While it is set, dFtek
        /// is neither clamped nor displayed, the watchdog waits 5 s instead of 3 s, and 111/77
        /// refuses to request readings.
        /// </summary>
        private bool boFirstPoint;
        private double _dUtek;

        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// Watchdog timestamp. Almost every handler refreshes it, so DoФП only acts after 3 s (5 s
        /// for the first point) pass without progress.
        /// </summary>
        DateTime startTime_;
        bool boLoad;
        /// <summary>
        /// 1-based number of the series that receives new points; AutoShot rotates it when overlay
        /// mode is on.
        /// </summary>
        byte bNumberActiveGraph = 1;
        /// <summary>
        /// Index of this check in the main window's arrboStart array; AutoShot uses it to stop two
        /// checks from running at the same time.
        /// </summary>
        int iCountФП = -1;
        bool boFirst;

        public bool boE = true;
        /// <summary>
        /// Sample counts for the test signal; DoCalcSin passes each through proc.Make2inX before
        /// sizing its arrays, and arr2 gets countMaxEl_2 elements.
        /// </summary>
        int countBase = 1024 * 64;
        int countMaxEl_1 = 1024 * 1024 * 2;
        int countMaxEl_2 = 1024 * 1024 * 4;

        /// <summary>
        /// Starts true, so the sweep branches of ReceiveMsg and the DoФП loop stay idle until
        /// AutoShot clears it; setting it ends the DoФП loop.
        /// </summary>
        volatile bool boStopФП=true;

        int iCount20 = 48;
        /// <summary>
        /// Flipped before use in _3dB_Click, so the first click makes it false and places the
        /// marker 3 dB above the minimum; the second click places it 3 dB below the maximum.
        /// </summary>
        bool bo3db = true;
        /// <summary>
        /// Invariant culture used for every number written to or parsed from the graph XML, so
        /// files read back the same under any system locale.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        /// <summary>
        /// Only logged in 100000/105; AutoShot sets it to dF1 when a sweep starts.
        /// </summary>
        private double dFgen = -1e18;

        /// <summary>
        /// Input type 0 to 4, set from the radio buttons in onIzmeritel; it selects the range
        /// labels in SetTextForPredel, forces dB/V mode for 1 and 2, picks the calibration code in
        /// Start_Stop and picks the stop target in AutoShot.
        /// </summary>
        public byte iCheckPribor
        {
            get { return _iCheckPribor; }
            set { _iCheckPribor = value; }
        }
        /// <summary>
        /// Each vErr setter stores its value and refreshes the matching lbErr label through the
        /// base helper; vErr itself is the summary flag that CheckErrorsParam derives from the
        /// other nine.
        /// </summary>
        public Visibility vErr
        {
            get { return _vErr; }
            set
            {
                _vErr = value;
                UpdateVisibleDataFrameworkElement(lbErr);
            }
        }
        public Visibility vErr1
        {
            get { return _vErr1; }
            set
            {
                _vErr1 = value;
                UpdateVisibleDataFrameworkElement(lbErr1);
            }
        }
        public Visibility vErr2
        {
            get { return _vErr2; }
            set
            {
                _vErr2 = value;
                UpdateVisibleDataFrameworkElement(lbErr2);
            }
        }
        public Visibility vErr3
        {
            get { return _vErr3; }
            set
            {
                _vErr3 = value;
                UpdateVisibleDataFrameworkElement(lbErr3);
            }
        }
        public Visibility vErr4
        {
            get { return _vErr4; }
            set
            {
                _vErr4 = value;
                UpdateVisibleDataFrameworkElement(lbErr4);
            }
        }
        public Visibility vErr5
        {
            get { return _vErr5; }
            set
            {
                _vErr5 = value;
                UpdateVisibleDataFrameworkElement(lbErr5);
            }
        }
        public Visibility vErr6
        {
            get { return _vErr6; }
            set
            {
                _vErr6 = value;
                UpdateVisibleDataFrameworkElement(lbErr6);
            }
        }
        public Visibility vErr7
        {
            get { return _vErr7; }
            set
            {
                _vErr7 = value;
                UpdateVisibleDataFrameworkElement(lbErr7);
            }
        }
        public Visibility vErr8
        {
            get { return _vErr8; }
            set
            {
                _vErr8 = value;
                UpdateVisibleDataFrameworkElement(lbErr8);
            }
        }
        public Visibility vErr9
        {
            get { return _vErr9; }
            set
            {
                _vErr9 = value;
                UpdateVisibleDataFrameworkElement(lbErr9);
            }
        }

        /// <summary>
        /// Recomputes every parameter error flag from dF1, dF2, dF and dU against the base limits,
        /// ORs them into vErr, and returns true only when no flag is visible. vErr9 is read but not
        /// set here, so it keeps whatever value it was given last.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            // F1 must be strictly below F2; equal values also raise vErr1.
            vErr1 = dF1 >= dF2 ? Visibility.Visible : Visibility.Collapsed;
            vErr3 = dF1 > dF1max ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = dF1 < dF1min ? Visibility.Visible : Visibility.Collapsed;
            vErr5 = dF2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = dF2 < dF2min ? Visibility.Visible : Visibility.Collapsed;
            vErr6 = dU > dU1max ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = dU < dU1min ? Visibility.Visible : Visibility.Collapsed;
            // The step must be positive and no wider than the range: with F1 100000 and F2 150000,
            // a step of 60000 gives |F1 − F2| = 50000 < 60000 and raises vErr8, while a step of
            // 1000 passes.
            vErr8 = Math.Abs(dF1 - dF2) < dF || dF <= 0.0 ? Visibility.Visible : Visibility.Collapsed;
            vErr = vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible || vErr4 == Visibility.Visible
                || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible || vErr7 == Visibility.Visible || vErr8 == Visibility.Visible
                || vErr9 == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            // The parameter setters call this before InitializeComponent runs in the constructor,
            // when the button does not exist yet.
            if (btnStartStop != null)
                btnStartStop.IsEnabled = vErr != Visibility.Visible;
            return vErr == Visibility.Collapsed;
        }

        /// <summary>
        /// dF1, dF2, dF and dU revalidate all parameters on every set, so assigning them one at a
        /// time can raise a flag briefly: the constructor sets dF1 to 20 while dF2 is still 0,
        /// which shows vErr1 until dF2 is assigned on the same line.
        /// </summary>
        public double dF1
        {
            get { return _dF1_; }
            set
            {
                _dF1_ = value;
                UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }
        public double dF2
        {
            get { return _dF2_; }
            set
            {
                _dF2_ = value;
                UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
        }
        public double dF
        {
            get { return _dF_; }
            set
            {
                _dF_ = value;
                UpdateDataFrameworkElement(tbF);
                CheckErrorsParam();
            }
        }
        public double dU
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
        }
        public double dR1
        {
            get { return _dR1_; }
            set
            {
                _dR1_ = value;
                UpdateDataFrameworkElement(tbR1);
            }
        }
        public double dR2
        {
            get { return _dR2_; }
            set
            {
                _dR2_ = value;
                UpdateDataFrameworkElement(tbR2);
            }
        }
        public double dUadc2 { get; set; }
        public int iTizm
        {
            get { return _iTizm; }
            set
            {
                _iTizm = value;
                UpdateDataFrameworkElement(cbT_Izm);
            }
        }
        public int iRin
        {
            get { return _iRin; }
            set
            {
                _iRin = value;
                UpdateDataFrameworkElement(cbRin_Izm);
            }
        }
        public int iRout
        {
            get { return _iRout; }
            set
            {
                _iRout = value;
                UpdateDataFrameworkElement(cbRout_Gen);
            }
        }
        public double dTizm { get; set; }
        /// <summary>
        /// Once the first point is past, any value below dF1 is raised to dF1: with dF1 100000,
        /// setting 99000 stores 100000. While boFirstPoint is true the value is stored as given and
        /// not shown, which lets AutoShot and DoФП park the cursor one step below dF1.
        /// </summary>
        public double dFtek
        {
            get { return _dFtek_; }
            set
            {
                _dFtek_ = value < dF1 && !boFirstPoint ? dF1 : value;
                if (!boFirstPoint)
                {
                    // Only non-negative values, or values below double.MinValue/2 (the reset
                    // sentinel), refresh the text box; other negative values are stored silently.
                    if (_dFtek_ >= 0.0 || _dFtek_ < double.MinValue / 2)
                        UpdateDataFrameworkElement(tbFtek);
                }
            }
        }
        public double dU1_tek
        {
            get { return _dUtek_р_; }
            set
            {
                _dUtek_р_ = value;
                proc.UpdateDataFrameworkElement(tbU1_tek);
            }
        }
        public double dUhf_tek
        {
            get { return _dUhfTek; }
            set
            {
                _dUhfTek = value;
                proc.UpdateDataFrameworkElement(tbUhf_tek);
            }
        }
        public double dZtek
        {
            get { return _dZtek_; }
            set
            {
                _dZtek_ = value;
                UpdateDataFrameworkElement(tbZtek);
            }
        }
        /// <summary>
        /// Clamps the generator level into [dU1min, dU1max]; the double.MinValue reset used by
        /// AutoShot therefore stores dU1min.
        /// </summary>
        public double dAout
        {
            get { return _dAout_; }
            set
            {
                _dAout_ = value >= dU1max ? dU1max : value;
                _dAout_ = value < dU1min ? dU1min : _dAout_;
                UpdateDataFrameworkElement(tbAout);
            }
        }
        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set
            {
                _dFpolosa_Central = value;
                UpdateDataFrameworkElement(tbFpolosa_Central);
            }
        }
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set
            {
                _dFpolosa_Left = value;
                UpdateDataFrameworkElement(tbFpolosa_Left);
            }
        }
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set
            {
                _dFpolosa_Right = value;
                UpdateDataFrameworkElement(tbFpolosa_Right);
            }
        }
        /// <summary>
        /// The four band fields are written by OnAnnotation, and dFpolosa also by OnPolosa;
        /// double.MinValue marks that no band was found.
        /// </summary>
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set
            {
                _dFpolosa_ = value;
                UpdateDataFrameworkElement(tbFpolosa);
            }
        }
        /// <summary>
        /// Setting the range also syncs the two range radio buttons through onPredelU, which sets
        /// this property again to 2 for any value other than 1 or 2.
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
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set
            {
                _cb3Graph = value;
                UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }
        public bool cbGraph_Scan
        {
            get { return _cbGraph_Scan; }
            set
            {
                _cbGraph_Scan = value;
                UpdateDataFrameworkElement(cb_Scan);
            }
        }
        public bool cbGraph_dB_V
        {
            get { return _cbGraph_DBV; }
            set
            {
                _cbGraph_DBV = value;
                UpdateDataFrameworkElement(cb_dB_V);
            }
        }
        public double dС_cable
        {
            get { return _dС_cable; }
            set
            {
                _dС_cable = value;
                UpdateDataFrameworkElement(tbС_cable);
            }
        }
        public bool cbKompensacia
        {
            get { return _cbKompensacia; }
            set
            {
                _cbKompensacia = value;
                UpdateDataFrameworkElement(cb_Kompensacia);
            }
        }
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                UpdateDataFrameworkElement(minX);
            }
        }
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                UpdateDataFrameworkElement(maxX);
            }
        }
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                UpdateDataFrameworkElement(minY);
            }
        }
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                UpdateDataFrameworkElement(maxY);
            }
        }
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                UpdateDataFrameworkElement(cb_minX);
            }
        }
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                UpdateDataFrameworkElement(cb_maxX);
            }
        }
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                UpdateDataFrameworkElement(cb_minY);
            }
        }
        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                UpdateDataFrameworkElement(cb_maxY);
            }
        }

        /// <summary>
        /// Builds the window only when proc.iTypeStartProg is 6; otherwise it returns before
        /// InitializeComponent and leaves all controls unset, the same test CheckProgStart reports.
        /// When a mediator is given, its messages are routed to ReceiveMsg.
        /// </summary>
        public ФП_A_линия(GroupMediator Mediator = null, int _iCountФП_ = -1)
        {
            if (proc.iTypeStartProg != 6) return;
            RTR = 47;
            iCountФП = _iCountФП_;
            iCheckPribor = 3;
            // All error flags start collapsed, so the CheckErrorsParam calls made by the setters
            // below begin from a known state.
            vErr9 = vErr8 = vErr7 = vErr6 = vErr5 = vErr4 = vErr3 = vErr2 = vErr1 = vErr = Visibility.Collapsed;

            iPredelU = 2;
            cbGraph_Scan = false;
            cb3Graph = true;
            cbGraph_dB_V = false;
            cbKompensacia = false;


            // Sentinel meaning that no band has been measured yet.
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";
            dС_cable = 200;
            dR1 = dR2 = 75;
            // These defaults are overwritten on the next lines; the values that remain are F1 100
            // kHz, F2 150 kHz, a step of 1 kHz and U 1.
            dF1 = 20.0; dF2 = 1.2 * 1000 * 1000; dF = 10.0 * 1000; dU = 0.5; // по умолчанию
            iTizm = 0;
            iRin = 0; iRout = 0;

            dF1 = 100.0 * 1000; dF2 = 150.0 * 1000; dF = 1.0 * 1000; dU = 1; // по умолчанию
            iTizm = 0;
            iRin = 1;
            dTizm = 48;

            // The second pair of assignments wins, leaving the fixed X window at 0 to 512.
            dXmin = 100000;
            dXmax = 110000;
            dXmin = 0;
            dXmax = 512;

            dYmin = 0.0;
            dYmax = 1.0;


            // Static parameters of the synthetic signal used by DoCalcSin and DoCalcFFT: DoCalcSin
            // takes the first tone's amplitude from dTpause, the second from _dA2, and the tone
            // frequencies from _dF1 and _dF2, while DoCalcFFT centres its band on _dFc.
            dTpause = 15;
            _dA2 = 20;
            _dF1 = 100 * 1000;
            _dF2 = 105 * 1000;
            _dFc = 100 * 1000;
            // Everything above runs with the XAML controls still unset, which is why
            // CheckErrorsParam tests btnStartStop for null.
            InitializeComponent();

            // Callers multiply this by 1000, so 2.5 here means 2.5e6 samples per second.
            sample_rate = 2.5 * 1000;
            mediator = Mediator;
            if (mediator != null)
                mediator.SignOnMsg(ReceiveMsg);

            // Axis 0 is the vertical dB axis and axis 1 the horizontal Hz axis; NaN limits let
            // OxyPlot scale them from the data.
            if (oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                oxypGraphФП.mm.Model.Axes[0].Title = "дБ";

                oxypGraphФП.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Title = "Гц";
                oxypGraphФП.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Minimum = double.NaN;

                if (oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
                {
                    // The first annotation is the movable horizontal marker; ChangeYAxe keeps it
                    // inside the visible Y range whenever that axis changes.
                    oxypGraphФП.mm.Model.Axes[0].AxisChanged += ChangeYAxe;

                    Annotation annotat = oxypGraphФП.mm.Model.Annotations[0];

                    double position = ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y;
                    // The number format carries the unit as literal text, so a marker at -3 shows
                    // as "-3.00 дБ".
                    annotat.Text = position.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));

                    ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).MouseMove += OnMoveLine;
                }
            }




            // Called with a null sender, so Axe_dB_V_Title sets the title and limits without
            // resetting the axes.
            if (cbGraph_dB_V)
            {
                cb_dB_V_Checked(null, null);
            }
            else
            {
                cb_dB_V_Unchecked(null, null);
            }
            oxypGraphФП.mm.Model.Subtitle = "Анс ФП со стороны линии";

            // PolosasChanged copies the graph control's own band value into dFpolosa, and
            // AnnotationChanged recomputes the band from the marker crossings.
            oxypGraphФП.mm.PolosasChanged += OnPolosa;
            oxypGraphФП.mm.AnnotationChanged += OnAnnotation;

            // Reads the input-type radio buttons, replacing the iCheckPribor value of 3 set above,
            // and updates the range labels to match.
            onIzmeritel(null, null);
        }

        /// <summary>
        /// Copies the band width computed by the graph control (its dddd value) into dFpolosa,
        /// which also refreshes the text box.
        /// </summary>
        void OnPolosa(object sender, EventArgs e)
        {

            if (oxypGraphФП.mm != null)
                dFpolosa = oxypGraphФП.mm.dddd;
        }

        /// <summary>
        /// Measures the band where the horizontal marker crosses the active curve. The active curve
        /// is the first series that has points and a non-empty title; if none qualifies, the loop
        /// leaves the last series it examined. Each pair of neighbouring points forms a segment,
        /// which is tested against a segment spanning the whole visible X range at the marker's Y.
        /// The outermost crossings set the band fields, and any exception leaves them unchanged.
        /// </summary>
        void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Series != null && oxypGraphФП.mm.Model.Series.Count > 0)
            {
                try
                {
                    LineSeries userLine = (LineSeries)oxypGraphФП.mm.Model.Series[0];
                    for (int i = 0; i < oxypGraphФП.mm.Model.Series.Count; i++)
                    {
                        userLine = (LineSeries)oxypGraphФП.mm.Model.Series[i];
                        if (userLine.Points.Count > 0 && userLine.Title != string.Empty)
                            break;
                    }
                    if (userLine.Points.Count > 0 && oxypGraphФП.mm.Model.Axes.Count > 1)
                    {

                        // Despite the ScreenPoint type, these hold data coordinates (Hz and dB),
                        // matching the marker segment built below.
                        ScreenPoint prev1 = new ScreenPoint(userLine.Points[0].X, userLine.Points[0].Y);

                        if (oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
                        {
                            ScreenPoint pos1 = new ScreenPoint(oxypGraphФП.mm.Model.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y);
                            ScreenPoint pos2 = new ScreenPoint(oxypGraphФП.mm.Model.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> lstCrossPoint = new List<ScreenPoint>();
                            for (int prev_i = 1; prev_i < userLine.Points.Count; prev_i++)
                            {
                                ScreenPoint prev2 = new ScreenPoint(userLine.Points[prev_i].X, userLine.Points[prev_i].Y);

                                // Точка пересечения двух отрезков
                                ScreenPoint ptIntersect;
                                // prev1 moves to prev2 whether or not the segments cross, so every
                                // neighbouring pair is tested exactly once.
                                if (proc.Crossing(prev1, prev2, pos1, pos2, out ptIntersect))
                                {
                                    lstCrossPoint.Add(ptIntersect);
                                }
                                {
                                    prev1 = prev2;
                                }
                            }
                            // Only the first and last crossings count, so a curve that crosses
                            // several times gives the outer width: crossings at 102000, 104000 and
                            // 108000 give left 102000, right 108000, width 6000 and centre 105000.
                            if (lstCrossPoint.Count > 1)
                            {
                                dFpolosa_Left = lstCrossPoint[0].X;
                                dFpolosa_Right = lstCrossPoint[lstCrossPoint.Count - 1].X;
                                dFpolosa = lstCrossPoint[lstCrossPoint.Count - 1].X - lstCrossPoint[0].X;
                                dFpolosa_Central = dFpolosa_Left + (dFpolosa / 2.0);
                            }
                            else
                            {
                                // Fewer than two crossings leave no closed band, so all four
                                // fields go back to the sentinel.
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
                            }
                        }
                    }
                }
                catch (Exception e1) { }
            }
        }
        /// <summary>
        /// Logs the marker text to the console while the marker is dragged, and marks the mouse
        /// event as handled.
        /// </summary>
        void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if (this.oxypGraphФП.mm.Model.Annotations != null && this.oxypGraphФП.mm.Model.Annotations.Count > 0)
                Console.WriteLine("Позиция Y =  " + this.oxypGraphФП.mm.Model.Annotations[0].Text);
            e.Handled = true;
        }

        /// <summary>
        /// The same program-type test the constructor uses to decide whether to build the window.
        /// </summary>
        public override bool CheckProgStart()
        {
            return proc.iTypeStartProg == 6;
        }
        void CheckPredel()
        {
        }


        /// <summary>
        /// Central message handler for the sweep. The base class sees each message first; after
        /// that, messages are ignored unless the window is visible and the program type is 6. Each
        /// sweep branch requires iStep of at least 10, boStart_Stop off and the sweep on, and most
        /// branches refresh startTime_ so that DoФП does not time out. The branches chain steps by
        /// calling ReceiveMsg on themselves directly.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, /* Объект пересылки или ошибка*/ object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) return;
            if (proc.iTypeStartProg != 6) return;

            // The type codes of the optional parameters are taken once here; a null parameter
            // reads as TypeCode.Empty, so the casts below only run for the matching boxed type.
            System.TypeCode TpParam = oParam1 != null ? System.Type.GetTypeCode(oParam1.GetType()) : System.TypeCode.Empty;
            System.TypeCode TpParam2 = oParam2 != null ? System.Type.GetTypeCode(oParam2.GetType()) : System.TypeCode.Empty;
            System.TypeCode TpParam3 = oParam3 != null ? System.Type.GetTypeCode(oParam3.GetType()) : System.TypeCode.Empty;
            System.TypeCode TpParam4 = oParam4 != null ? System.Type.GetTypeCode(oParam4.GetType()) : System.TypeCode.Empty;
            System.TypeCode TpParam5 = oParam5 != null ? System.Type.GetTypeCode(oParam5.GetType()) : System.TypeCode.Empty;
            System.TypeCode TpParam6 = oParam6 != null ? System.Type.GetTypeCode(oParam6.GetType()) : System.TypeCode.Empty;
            switch (message)
            {
                case 190:
                    switch (command)
                    {
                        case 89:
                            // Runs only during a sweep, once iStep has reached 12 or 122; steps 0
                            // to 9 are ignored.
                            if (!IsVisible || boStart_Stop || boStopФП || iStep < 10 || !boStart_StopФП) break;

                            if (iStep == 12 || iStep == 122)
                            {
                                // Steps 12 and 122 only count bIzmIn2 and bIzmIn2_2, so the other
                                // two counters are preset to 2 here to pass the countIzm gate in
                                // 100000/105.
                                bIzmIn1 = 2;
                                bIzmIn1_2 = 2;
                                startTime_ = DateTime.Now;
                                boReadySend_Gen = true;
                                boФП_ReadySend_Gen = true;
                                // Chains straight into the generator branch with no parameter, so
                                // the frequency advances by the default step dF.
                                ReceiveMsg(100000, 24, null, null, null, null, null, null);
                            }
                            break;
                    }
                    break;

                case 100000:
                    switch (command)
                    {
                        case 24: //старт измерений Uген
                            // Advances the generator by one frequency step and sends the new
                            // setting. The work runs on the dispatcher thread because it touches
                            // bound properties and the progress bar.
                            if (!IsVisible || boStart_Stop || boStopФП
                                || iStep < 10) break;

                            if (boStart_StopФП)
                            {
                                double unextStep = 0;
                                // The step is dF unless the message carries a double, which then
                                // replaces it for this one advance.
                                unextStep = dF;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (TpParam == System.TypeCode.Double)
                                        unextStep = (double)oParam1; //обработать данные

                                    boФП_ReadySend_Gen = false;
                                    // With dF 1000, a cursor parked at 99000 by DoФП becomes
                                    // 100000, which is how the first measured frequency lands
                                    // exactly on dF1.
                                    dFtek = dFtek + unextStep;
                                    // Half a step of tolerance keeps the last point: with dF2
                                    // 150000 and dF 1000, 150000 is still measured and 151000 ends
                                    // the sweep.
                                    if (dFtek > dF2 + dF / 2.0)
                                    {
                                        // AutoShot toggles, so this call stops the sweep; in scan
                                        // mode the second call starts a new sweep at once.
                                        AutoShot(null, null);
                                        boStopФП = true;
                                        if (cbGraph_Scan)
                                        {
                                            AutoShot(null, null);
                                        }
                                        // This return leaves the dispatcher lambda; the outer case
                                        // then breaks normally.
                                        return;
                                    }

                                    ui32_GenSend++;
                                    startTime_ = DateTime.Now;

                                    SendMsg(10001, 1, string.Format("!!!!Выдаем напругу {0} и частоту  {1}-{2} {3} {4}", dAout, dFtek, unextStep, iStep, DateTime.Now), null, null, null, null, null);
                                    pbWork.Value = dFtek;
                                    // Sends the new frequency at the clamped level dAout to
                                    // generator output 0; readings for it start once 111/77
                                    // arrives.
                                    Out_U_F1_Out1(dFtek, dAout, 0);
                                }));
                            }
                            break;
                        case 105: // пришли данные с графиков
                            {
                                // A point is computed only when the sequence has collected enough
                                // readings on both channels and boReadyRead_Ampl is set; any
                                // message that arrives earlier is ignored.
                                if (!IsVisible || boStart_Stop || !boStart_StopФП || !boReadyRead_Ampl || bIzmIn1 < countIzm1_2 || bIzmIn2 < countIzm2_2 || bIzmIn1_2 < countIzm1_2 || bIzmIn2_2 < countIzm2_2)
                                {
                                    break;
                                }
                                // Outside an active step the counters are cleared, so stale
                                // readings cannot satisfy the gate later.
                                if (iStep < 10)
                                {
                                    bIzmIn1 = bIzmIn2 = bIzmIn1_2 = bIzmIn2_2 = 0;


                                    break;
                                }

                                // The frequency is captured before the dispatcher call, so the
                                // plotted X and the log line use the same value.
                                double dF_ = dFtek;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, string.Format("F= {0:0.0000}кГц, U1   {1:0.0000}, UВЧ   {2:0.0000}, Uген   {3:0.0000}", dF_, dU1_tek, dUhf_tek, dAout), null, null, null, null, null);


                                    // Raw attenuation from the two readings: U1 0.5 and UВЧ 1.0
                                    // give -20·log10(0.5) ≈ 6.02 dB. The divisor is passed through
                                    // proc.CheckZero with 1E-6.
                                    double new_dK = -20 * Math.Log10(dU1_tek / proc.CheckZero(dUhf_tek, 1E-6));
                                    dZtek = new_dK;

                                    // A correction that grows linearly with frequency, from
                                    // 0.000229 at 50 kHz to 0.025 at 1.2 MHz.
                                    double compensation1 = 0.000229;
                                    double compensation2 = 0.025;
                                    double start_freq = 50000;
                                    double end_freq = 1200000;
                                    double result_compensation = 0;

                                    double diff = end_freq - start_freq;
                                    if (Math.Abs(diff) > 0.001)
                                    {
                                        // At 100 kHz: 0.000229 + 0.024771·50000/1150000 ≈
                                        // 0.001306. Below 50 kHz the line would go negative, so it
                                        // is clamped to 0; above 1.2 MHz it keeps rising.
                                        result_compensation = compensation1 + ((compensation2 - compensation1) * (dFtek - start_freq)) / diff;
                                        if (result_compensation < 0)
                                        {
                                            result_compensation = 0;
                                        }
                                    }
                                    double il = dZtek;
                                    // This corrected value is only logged; dZtek is replaced by
                                    // result_A below.
                                    dZtek = dZtek - result_compensation;
                                    SendMsg(10001, 1, string.Format("Aнс линия коррекция на {1}, A {0}, к {2}, Aн {3}", dZtek, dF_, result_compensation, il), null, null, null, null, null);
                                    // Half of U1 minus the correction scaled by UВЧ; the
                                    // difference is floored at 0.001 before the logarithm, so the
                                    // result stays finite.
                                    double delta = (dU1_tek / 2) - ((double)dUhf_tek * result_compensation);
                                    // At 100 kHz with U1 1.0 and UВЧ 1.0: delta = 0.5 − 0.001306 =
                                    // 0.498694, and -20·log10(0.498694) ≈ 6.04 dB, which is both
                                    // plotted and shown.
                                    double result_A = -20 * Math.Log10((delta < 0.001 ? 0.001 : delta) / proc.CheckZero(dUhf_tek, 1E-6));
                                    dZtek = new_dK = result_A;
                                    // The point goes to the active series, whose number is 1-based
                                    // as AddPointToGraphФП expects.
                                    AddPointToGraphФП((int)bNumberActiveGraph, dF_, result_A);
                                    SendMsg(10001, 1, string.Format("Aнс на {1}, A {0}, к {2}, Aн {3}", new_dK, dF_, result_compensation, result_A), null, null, null, null, null);
                                    string s = string.Format("на график {0:0.00}({3:0.00})-{1:0.000}/{2:0.000}", dF_, new_dK, dZtek, dFgen);
                                    SendMsg(10001, 1, s, null, null, null, null, null);

                                    boФП_ReadyRead_Ampl = false;
                                    
                                    

                                    boReadyRead_Ampl = false;
                                    ui32_MultGet++;

                                    // All four counters restart, so the next frequency needs a
                                    // full set of fresh readings.
                                    bIzmIn2 = bIzmIn1 = 0;
                                    bIzmIn1_2 = bIzmIn2_2 = 0;
                                    startTime_ = DateTime.Now;
                                    // With no fixed axis limit the plot autoscales; otherwise the
                                    // limits set by the user are applied again.
                                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                    {

                                        oxypGraphФП.onAutoScale(null, null);
                                        oxypGraphФП.oxypGraph.RefreshPlot(true);
                                    }
                                    else
                                    {
                                        oxypGraphФП.Set_AXES_MinMax();
                                    }

                                    // The next frequency starts again at the first channel.
                                    iStep = 12;
                                }));
                                // Dropped so that 111/77 cannot request readings until 190/89
                                // raises the flag again.
                                boReadySend_Gen = false;

                                startTime_ = DateTime.Now;
                                SendMsg(90, 39, (byte)0, null, null, null, null, null);
                            }
                            break;
                    }
                    break;
                // Requests one reading for the current step: step 11 or 12 sends to target 20, any
                // other step to target 80.
                case 111: // 1 канал обработали
                    switch (command)
                    {
                        case 77://на проверку данных
                            // Requires boReadySend_Gen, so no reading is requested before the
                            // generator has been commanded for this step, and nothing runs before
                            // the first point.
                            if (!IsVisible || boStart_Stop || iStep < 10 || !boReadySend_Gen || boFirstPoint || !boStart_StopФП) break;

                            startTime_ = DateTime.Now;

                            if (iStep == 11 || iStep == 12)
                                SendMsg(20, 45, null, null, null, null, null, null);
                            else
                                SendMsg(80, 45, null, null, null, null, null, null);

                            boReadyRead_Ampl = true;
                            ui32_MultSendGet++;
                            boФП_ReadyRead_Ampl = true;
                            break;
                    }
                    break;
                // First-channel reading. The value arrives either as a raw UInt64 or as a ready
                // double.
                case 121:  // 1 канал получили, перемаштабируем предел
                    switch (command)
                    {

                        case 35:
                            // boE gates this branch together with the usual sweep conditions.
                            if (!boE || !IsVisible || boStart_Stop || boStopФП || iStep < 10 || !boStart_StopФП)
                            {
                                break;
                            }
                            // Placeholder used when no usable parameter came; it is negative, so
                            // the step logic below does not count it.
                            double _dU__ = -101234;
                            if (oParam1 != null)
                            {
                                if (TpParam == System.TypeCode.UInt64)
                                {
                                    UInt64 __iVal = (UInt64)oParam1;
                                    // Square root of the raw value over the divisor; inside this
                                    // case message is always 121, so the ADC1 divisor is the one
                                    // chosen.
                                    _dU__ = Math.Sqrt(__iVal / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (TpParam == System.TypeCode.Double)
                                {
                                    _dU__ = (double)oParam1;
                                }
                            }
                            // Only logged; 255 means the message carried no byte in the second
                            // parameter.
                            int comm = 255;
                            if (TpParam2 == System.TypeCode.Byte)
                            {
                                comm = (byte)oParam2;
                            }

                            // CorrectParam.CalcPredelAuto takes the present ADC1 range by
                            // reference and returns true when the reading calls for another one;
                            // the new range is then sent with (20,15).
                            bool order = false;
                            byte CurPredel = (byte)1;
                            if (drv != null)
                            {
                                RetomHF64_Parameters prm = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                if (prm != null)
                                {
                                    if (prm.ADC1.ParamADC.bPredel != null)
                                    {
                                        CurPredel = (byte)prm.ADC1.ParamADC.bPredel;
                                        if (CorrectParam.CalcPredelAuto(20, _dU__, ref CurPredel, 26, drv))
                                        {
                                            SendMsg(10001, (byte)1, string.Format("ФП_A_линия на F= {0}, и необходимо изменить предел на {2} для U1 {1} {3}", dFtek, _dU__, CurPredel, iStep), null, null, null, null, null);
                                            SendMsg(20, 15, CurPredel, null, null, null, null, null);
                                            order = true;
                                        }
                                    }

                                    // After a range change, the readings taken at the old range
                                    // are discarded by clearing the step's counter, and a fresh
                                    // reading is requested; the break leaves this message without
                                    // running the step logic.
                                    if (order)
                                    {
                                        switch (iStep)
                                        {
                                            case 11:
                                                bIzmIn1 = 0;
                                                break;
                                            case 12:
                                                bIzmIn2 = 0;
                                                break;
                                        }
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77, null, null, null, null, null, null);
                                        break;
                                    }
                                }
                            }

                            // Only step 12 is handled here; a first-channel reading at any other
                            // step is dropped.
                            switch (iStep)
                            {
                                case 12: // 2 
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        dU1_tek = _dU__;
                                    }));
                                    // Non-positive values, including the placeholder, are shown
                                    // but not counted.
                                    if (_dU__ > 0)
                                    {
                                        bIzmIn2++;
                                        {
                                            SendMsg(10001, 1, string.Format("Uз {0} {1} bIzmIn2 {3} comm {4}", dU1_tek, iStep, DateTime.Now, bIzmIn2, comm), null, null, null, null, null);
                                            // More readings are required near the start: with dF1
                                            // 100000 and dF 1000 the boundary is 100500, so the
                                            // point at 100000 needs five positive readings
                                            // (counter above 4) and 101000 needs three (counter
                                            // above 2).
                                            if (dFtek >= dF1 + dF / 2 && bIzmIn2 > 2 || dFtek < dF1 + dF / 2 && bIzmIn2 > 4)
                                            {
                                                boReadyRead_Ampl = true;
                                                bIzmIn2_2 = 0;
                                                // The first channel is done; the reading requested
                                                // below goes to target 80 because the step is no
                                                // longer 11 or 12.
                                                iStep = 122;
                                                SendMsg(10001, 1, string.Format("переход на изм Uвч_з, U1_з={0}", dU1_tek, iStep, DateTime.Now, bIzmIn2), null, null, null, null, null);
                                                startTime_ = DateTime.Now;
                                            }

                                        }

                                    }
                                    startTime_ = DateTime.Now;
                                    // Requests the next reading, whether for the same step or the
                                    // new one.
                                    ReceiveMsg(111, 77, null, null, null, null, null, null);
                                    break;
                            }
                            break;
                    }
                    break;
                // Second-channel reading, handled like the first channel but with the ADC2 range,
                // the byte parameter in oParam5, and steps 112 and 122.
                case 180:
                    switch (command)
                    {
                        case 35:
                            double _dU__;
                            if (boE && IsVisible && !boStart_Stop && !boStopФП && iStep >= 10 && boStart_StopФП)
                            {
                                _dU__ = -101234;
                                if (oParam1 != null)
                                {
                                    if (TpParam == System.TypeCode.UInt64)
                                    {
                                        UInt64 __iVal = (UInt64)oParam1;
                                        // Message is 180 in this case, so the ADC2 divisor is
                                        // always the one used.
                                        _dU__ = Math.Sqrt(__iVal / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (TpParam == System.TypeCode.Double)
                                    {
                                        _dU__ = (double)oParam1;
                                    }
                                }
                                int comm = 255;
                                if (TpParam5 == System.TypeCode.Byte)
                                {
                                    comm = (byte)oParam5;
                                }


                                bool order = false;
                                byte CurPredel = (byte)1;
                                if (drv != null)
                                {
                                    RetomHF64_Parameters prm = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                    if (prm != null)
                                    {
                                        if (prm.ADC2.ParamADC.bPredel != null)
                                        {
                                            CurPredel = (byte)prm.ADC2.ParamADC.bPredel;
                                            // On a range change, the second input is restarted at
                                            // the new range through StartIn2, instead of through a
                                            // (20,15) message.
                                            if (CorrectParam.CalcPredelAuto(80, _dU__, ref CurPredel, 3, drv))
                                            {
                                                SendMsg(10001, (byte)1, string.Format("ФП_A_линия на F= {0}, и необходимо изменить предел на {2} для Uвч {1} {3}", dFtek, _dU__, CurPredel, iStep), null, null, null, null, null);
                                                StartIn2(CurPredel, (byte)3, (byte)0, (byte)0, iTizm, true);
                                                order = true;
                                            }
                                        }

                                        // Discards the readings of the current step and requests a
                                        // fresh one, as for the first channel.
                                        if (order)
                                        {
                                            switch (iStep)
                                            {
                                                case 112:
                                                    bIzmIn1_2 = 0;
                                                    break;
                                                case 122:
                                                    bIzmIn2_2 = 0;
                                                    break;
                                            }
                                            startTime_ = DateTime.Now;
                                            ReceiveMsg(111, 77, null, null, null, null, null, null);
                                            break;
                                        }
                                    }
                                }
                                switch (iStep)
                                {
                                    // Step 112 hands over to step 12 once enough readings are
                                    // counted, sending (90,39) to drive the generator; the break
                                    // skips the extra request at the end of the case.
                                    case 112: // 1 uвч
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            dUhf_tek = _dU__;
                                        }));
                                        if (_dU__ > 0)
                                        {
                                            bIzmIn1_2++;
                                            {
                                                SendMsg(10001, 1, string.Format("Uвч_р {0} {1} bIzmIn1_2 {3} comm {4}", dUhf_tek, iStep, DateTime.Now, bIzmIn1_2, comm), null, null, null, null, null);
                                                // Same threshold rule as for the first channel: five
                                                // readings below dF1 + dF/2, three above it.
                                                if (dFtek >= dF1 + dF / 2 && bIzmIn1_2 > 2 || dFtek < dF1 + dF / 2 && bIzmIn1_2 > 4)
                                                {
                                                    SendMsg(10001, 1, string.Format("переход на изм замкн Uвч_p = {0}", dUhf_tek, iStep, DateTime.Now, bIzmIn1_2), null, null, null, null, null);
                                                    bIzmIn2 = 0;

                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                    }));
                                                    iStep = 12;
                                                    boReadySend_Gen = false;
                                                    startTime_ = DateTime.Now;
                                                    SendMsg(90, 39, (byte)0, null, null, null, null, null);

                                                    break;
                                                }
                                            }
                                        }
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77, null, null, null, null, null, null);
                                        break;
                                    // Step 122 is the last reading of a point; once enough
                                    // readings are counted it marks them ready and calls
                                    // 100000/105 to compute and plot the point.
                                    case 122:// второй uвч
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            dUhf_tek = _dU__;
                                        }));

                                        if (_dU__ > 0)
                                        {
                                            bIzmIn2_2++;
                                            {
                                                SendMsg(10001, 1, string.Format("Uвч_з {0} {1} bIzmIn2_ {3} comm {4}", dUhf_tek, iStep, DateTime.Now, bIzmIn2_2, comm), null, null, null, null, null);
                                                if (dFtek >= dF1 + dF / 2 && bIzmIn2_2 > 2 || dFtek < dF1 + dF / 2 && bIzmIn2_2 > 4)
                                                {
                                                    boReadyRead_Ampl = true;


                                                    // Set back to 12 before 100000/105, which also sets
                                                    // it to 12 after computing the point.
                                                    iStep = 12;
                                                    SendMsg(10001, 1, string.Format("переход на изм Uразомкн Uвч_з = {0}", dUhf_tek, iStep, DateTime.Now, bIzmIn2_2), null, null, null, null, null);
                                                    startTime_ = DateTime.Now;
                                                    ReceiveMsg(100000, 105, null, null, null, null, null, null);
                                                    break;
                                                }

                                            }
                                        }
                                        // Not enough readings yet, so the handler keeps requesting
                                        // at the same step.
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77, null, null, null, null, null, null);
                                        break;
                                }
                            }
                            break;
                    }
                    break;
            }
            if (oParam1 == null) return;
            System.TypeCode Tpoi = System.Type.GetTypeCode(oParam1.GetType());
            switch (Tpoi)
            {
                case TypeCode.Boolean:
                    {
                        bool om = (bool)oParam1;
                        break;
                    }
                case TypeCode.Int64:
                    {
                        long oI = (long)oParam1;
                        break;
                    }
                case TypeCode.Double:
                    {
                        double oD = (double)oParam1;
                        break;
                    }
            }
        }



        #region График
        /// <summary>
        /// Добавляет точку в конец первого графика
        /// </summary>
        /// <param name="X">Значение точки по Х</param>
        /// <param name="Y">Значение точки по У</param>
        public int AddPointToGraphФП(double X, double Y)
        {
            // Appends to series 0, not to the active series; returns 0 on success and -1 when that
            // series is missing.
            if (AssertGraphФП(0))
            {
                ((LineSeries)oxypGraphФП.mm.Model.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Добавляет точку в эквидистатном порядке
        /// </summary>
        /// <param name="Y">Значение точки по У</param>
        public int AddNextPointToGraphФП(double Y)
        {
            // X is the number of points already in series 0, so points land at 0, 1, 2 and so on.
            if (AssertGraphФП(0))
            {
                double X = ((LineSeries)oxypGraphФП.mm.Model.Series[0]).Points.Count;
                ((LineSeries)oxypGraphФП.mm.Model.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Очищает указанный график
        /// </summary>
        /// <param name="iNumGraph">Номер графика, начиная с 1</param>
        public int ClearPointsGraphФП(int iNumGraph)
        {
            // Series numbers are 1-based here; a number below 1 or above the series count fails
            // AssertGraphФП and returns -1 without changing anything.
            if (AssertGraphФП(iNumGraph - 1))
            {
                ((LineSeries)oxypGraphФП.mm.Model.Series[iNumGraph - 1]).Points.Clear();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Gives the chosen series the title and clears every other title; OnAnnotation and
        /// _3dB_Click then treat the titled series as the active curve. An empty title becomes
        /// "текущий", so the chosen series always ends up titled.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (AssertGraphФП(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "") stTitle = "текущий";
                if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Series != null)
                {
                    for (int i = 0; i < oxypGraphФП.mm.Model.Series.Count; i++)
                    {
                        if (AssertGraphФП(i))
                        {
                            ((LineSeries)oxypGraphФП.mm.Model.Series[i]).Title = (((int)(iNumGraph - 1) == (int)(i)) ? stTitle : string.Empty);
                        }
                    }
                }
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Очищает все имеющиеся графики
        /// </summary>
        public int ClearPointsAllGraphФП()
        {
            // Clears every series through the 1-based helper; it returns 0 even when there is no
            // model.
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Series != null)
            {
                for (int i = 0; i < oxypGraphФП.mm.Model.Series.Count; i++)
                {
                    ClearPointsGraphФП(i + 1);
                }
            }
            return 0;
        }
        /// <summary>
        /// Добавляет точку в конец указанного графика
        /// </summary>
        /// <param name="iNumGraph">Номер графика, начиная с 1</param>
        /// <param name="F">Значение точки по Х</param>
        /// <param name="A">Значение точки по У</param>
        public int AddPointToGraphФП(int iNumGraph, double F, double A)
        {
            // The 1-based variant used by the sweep and by file loading: series 1 is model index
            // 0.
            if (AssertGraphФП(iNumGraph - 1))
            {
                ((LineSeries)oxypGraphФП.mm.Model.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// True only when the whole chain of graph, model and series exists and the 0-based index
        /// points at a non-null series.
        /// </summary>
        public bool AssertGraphФП(int iSeries)
        {
            return oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Series != null && iSeries >= 0 && oxypGraphФП.mm.Model.Series.Count > iSeries && oxypGraphФП.mm.Model.Series[iSeries] != null;
        }
        #endregion
        /// <summary>
        /// Static, so every instance shares these test signal settings.
        /// </summary>
        public static double _dF1 { get; set; }
        public static double _dA2 { get; set; }
        public static double _dF2 { get; set; }
        public static double _dFc { get; set; }
        public static double sample_rate { get; set; }
        public static double dTpause { get; set; }

        /// <summary>
        /// Fills arr2 on a worker thread with two sines plus small random noise, and reports
        /// progress to the log through the dispatcher at 25, 50 and 75 percent. Setting
        /// boStopCalcSin ends the loop early; a completed run calls CalcSin to flip the state back
        /// and reset the button.
        /// </summary>
        public void DoCalcSin()
        {
            // The sizes go through proc.Make2inX; DoCalcFFT later checks the buffer length against
            // the same helper.
            countMaxEl_1 = (int)(proc.Make2inX(countMaxEl_1));
            countMaxEl_2 = (int)(proc.Make2inX(countMaxEl_2));
            countBase = (int)(proc.Make2inX(countBase));

            double[] arr;
            arr = new double[countBase];
            arr2 = new double[countMaxEl_2];

            // The first tone's amplitude comes from dTpause.
            double A1 = dTpause;
            double A2 = _dA2;
            double F1 = _dF1;
            double F2 = _dF2;
            double Fc = _dFc;

            Random rand = new Random();
            string s = "Начинаем заполнять массив синусом";
            string s1 = s;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, s1, null, null, null, null, null);
            }));

            DateTime start = DateTime.Now;
            string s2 = null;
            s = null;
            TimeSpan time;
            bool boSpeed_Up = false;
            for (int i = 0; i < countMaxEl_2; i++)
            {
                if (boStopCalcSin)
                    break;

                // Noise with a random sign and a magnitude up to 0.1, so each sample moves by less
                // than ±0.1.
                double r = (rand.NextDouble() > 0.5 ? 1 : -1) * (rand.NextDouble() / 10.0);
                if (boSpeed_Up)
                {
                    proc.ThreadSleep(1, 50);
                }
                time = (DateTime.Now) - start;
                // Sample i sits at time i/(sample_rate·1000): with sample_rate 2.5 that is i/2.5e6
                // s, so sample 1000 falls at 0.4 ms.
                arr2[i] = A1 * Math.Sin(2 * Math.PI * F1 * (i / (sample_rate * 1000))) + A2 * Math.Sin(2 * Math.PI * F2 * (i / (sample_rate * 1000))) + r;

                // Progress checkpoints at indices N/4, N/2 and 3N/4, where N is countMaxEl_2.
                if (i == countMaxEl_2 / 4)
                {
                    s = string.Format("Заполнили на 25%, за {0} сек", time.TotalSeconds);
                }
                if (i == countMaxEl_2 / 2)
                {
                    s = string.Format("Заполнили на 50%, за {0} сек", time.TotalSeconds);
                }
                if (i == countMaxEl_2 / 4 * 3)
                {
                    s = string.Format("Заполнили на 75%, за {0} сек", time.TotalSeconds);
                }
                // The message is moved into s2 before the asynchronous call because s is cleared
                // right after it.
                if (s != null)
                {
                    s2 = s;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, s2, null, null, null, null, null);
                    }));
                    s = null;
                }
            }
            if (boStopCalcSin)
            {
                s = "Прервали расчёт";
            }
            else
            {
                time = (DateTime.Now) - start;
                s = string.Format("Заполнили массив, за {0} сек", time.TotalSeconds);
            }
            string s3 = s;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, s3, null, null, null, null, null);
            }));

            // A completed run flips the state back through CalcSin; after a stopped run, whoever
            // set the stop flag handles the state.
            if (!boStopCalcSin) CalcSin();
        }

        /// <summary>
        /// Toggle for the sine calculation. Switching on starts DoCalcSin on a new thread;
        /// switching off sets the stop flag and waits up to 100 ms for the thread. The button text
        /// and indicator are updated on the dispatcher thread because this method also runs from
        /// the worker thread.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = !boCalcSin;

            Dispatcher.Invoke(new Action(() =>
            {
                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;




            }));

            if (boCalcSin)
            {
                ClearPointsGraphФП(0);
                boStopCalcSin = false;
                ThreadCalcSin = new Thread(DoCalcSin);
                ThreadCalcSin.Start();
            }
            else
            {
                boStopCalcSin = true;
                if (ThreadCalcSin != null)
                    ThreadCalcSin.Join(100);
            }
        }

        /// <summary>
        /// Runs the block FFT test on arr2. It splits the buffer into 65536-sample blocks, shifts a
        /// band around _dFc down in each block's spectrum, transforms each block back, decimates
        /// the rebuilt signal by 4, and takes a final FFT whose bins of amplitude 0.005 or more are
        /// scanned within _dFc ± 16384 Hz. Progress goes to the log, and boStopCalcFFT is checked
        /// between stages.
        /// </summary>
        public void DoCalcFFT()
        {
            string s = "Начинаем расчитывать FFT";
            string s1 = s;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, s1, null, null, null, null, null);
            }));

            DateTime starttotal = DateTime.Now;
            DateTime start = DateTime.Now;
            DateTime start1 = start;
            TimeSpan time = DateTime.Now - start;
            int _countBase = 65536;
            int lenarr = (arr2 != null ? arr2.Length : 0);
            // With no buffer, len becomes 1 and lenarr 0, so the error branch reports it.
            int len = arr2 != null ? proc.Make2inX(lenarr) : 1;
            // A length that the helper would change is reported as wrong, and nothing is computed.
            if (len > lenarr)
            {
                s = string.Format("Ошибочка пришло {1}, а надо {0} выборок", len, lenarr);
                string s2 = s;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, s2, null, null, null, null, null);
                }));
            }
            else
            {
                s = string.Format("Пришло {0} выборок для обработки", lenarr);
                string s3 = s;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, s3, null, null, null, null, null);
                }));


                if (!boStopCalcFFT)
                {
                    s = string.Format("Начинаем обработку");
                    string s4 = s;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, s4, null, null, null, null, null);
                    }));


                    Proc.Complex[] el1 = new Proc.Complex[arr2.Length];
                    // Number of whole blocks: a 4194304-sample buffer gives 64, and samples past
                    // the last whole block are ignored.
                    int i1 = lenarr / _countBase;

                    // Bin bounds of the band Fc ± 16384 Hz in a 65536-point spectrum: with Fc
                    // 100000 and 2.5e6 samples per second, f3from = 65536·83616/2.5e6 ≈ 2191 and
                    // f3to ≈ 3050, so 859 bins are moved.
                    int f3from = (int)((_countBase * (_dFc - (_countBase / 4.0)) / (sample_rate * 1000)));
                    int f3 = (int)(_countBase * (_dFc / (sample_rate)));
                    int f3to = (int)((_countBase * (_dFc + (_countBase / 4.0)) / (sample_rate * 1000)));

                    for (int i = 0; i < i1; i++)
                    {
                        start1 = DateTime.Now;
                        if (boStopCalcFFT)
                            break;

                        s = string.Format("Цикл {0} из {1}", i + 1, i1);
                        string s31 = s;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, s31, null, null, null, null, null);
                        }));

                        //начинаем полный цикл
                        double[] el12 = new double[_countBase];
                        Proc.Complex[] el123 = new Proc.Complex[_countBase];
                        try
                        {
                            // If the copy throws, el12 stays all zeros and that block is still
                            // transformed.
                            Array.Copy(arr2, i * _countBase, el12, 0, _countBase);
                        }
                        catch (System.ArgumentNullException)
                        {
                        }
                        catch (System.RankException)
                        {
                        }
                        catch (System.ArrayTypeMismatchException)
                        {
                        }
                        catch (System.InvalidCastException)
                        {
                        }
                        catch (System.ArgumentOutOfRangeException)
                        {
                        }
                        catch (System.ArgumentException)
                        {
                        }
                        if (boStopCalcFFT)
                            break;

                        //делаем FFT

                        start = DateTime.Now;
                        Proc.Complex[] f1 = Proc.Fourier.FFT(el12);
                        s = string.Format("Сделали {0} точечное БПФ за {1} сек", _countBase, time.TotalSeconds);
                        string s6 = s;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, s6, null, null, null, null, null);
                        }));

                        if (boStopCalcFFT)
                            break;

                        Proc.Complex[] f2 = new Proc.Complex[f1.Length];
                        s = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", f3from, f3, f3to);
                        string s8 = s;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, s8, null, null, null, null, null);
                        }));
                        // The band is placed from index 1 of an otherwise zero spectrum, which
                        // shifts it down to near zero frequency.
                        Array.Copy(f1, f3from, f2, 1, f3to - f3from);
                        start = DateTime.Now;

                        //делаем обратное FFT
                        Proc.Complex[] fInv = Proc.Fourier.IFFT(f2);

                        if (boStopCalcFFT)
                            break;

                        // Each value is divided by the block length after the inverse transform.
                        for (int i2 = 0; i2 < fInv.Length; i2++)
                        {
                            if (boStopCalcFFT)
                                break;
                            fInv[i2].Re = fInv[i2].Re / fInv.Length;
                            fInv[i2].Im = fInv[i2].Im / fInv.Length;
                        }

                        if (boStopCalcFFT)
                            break;

                        time = DateTime.Now - start;
                        s = string.Format("Сделали {0} точечное ОБПФ за {1} сек", _countBase, time.TotalSeconds);
                        string s7 = s;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, s7, null, null, null, null, null);
                        }));
                        try
                        {
                            // Each processed block goes back to its own position in el1.
                            fInv.CopyTo(el1, i * _countBase);
                            if (boStopCalcFFT)
                                break;
                        }
                        catch (System.ArgumentNullException)
                        {
                        }
                        catch (System.ArgumentOutOfRangeException)
                        {
                        }
                        catch (System.ArgumentException)
                        {
                        }
                        catch (System.ArrayTypeMismatchException)
                        {
                        }
                        catch (System.RankException)
                        {
                        }
                        catch (System.InvalidCastException)
                        {
                        }
                        time = DateTime.Now - start1;

                        s = string.Format("Цикл {0} из {1} закончен за {2} mсек", i + 1, i1, time.TotalMilliseconds);
                        string s5 = s;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, s5, null, null, null, null, null);
                        }));
                    }
                    int n = 4;
                    Proc.Complex[] el2 = new Proc.Complex[_countBase * n];

                    int q = 0;
                    // Keeps every (i1/n)-th sample: with 64 blocks and n of 4 the stride is 16, so
                    // 4194304 samples shrink to 262144, exactly the length of el2.
                    for (int i = 0; i < el1.Length; i += i1 / n)
                    {
                        el2[q] = el1[i];
                        q++;
                    }

                    if (!boStopCalcFFT)
                    {
                        s = string.Format("Проредили выборки, делаем БПФ полученого массива");
                        string s9 = s;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, s9, null, null, null, null, null);
                        }));

                        if (!boStopCalcFFT)
                        {
                            start = DateTime.Now;
                            Proc.Complex[] fff = Proc.Fourier.FFT(el2);
                            time = DateTime.Now - start1;
                            int len_fff = el2.Length / 2;
                            s = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", len_fff, time.TotalSeconds);
                            string s10 = s;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, s10, null, null, null, null, null);
                            }));

                            // Frequency offset of the shifted band's lower edge, derived from
                            // f3from and half the length of el2.
                            double f2kHz_Old = sample_rate * 1000 * (f3from - 1) / len_fff;

                            start = DateTime.Now;
                            double f2kHz_to_calc = -9999;
                            double f2kHz_from_calc = -9999;
                            // Only the first half of the spectrum is scanned.
                            for (int i = 0; i < fff.Length / 2; i++)
                            {
                                double dA2 = fff[i].Re;
                                double dIm2 = fff[i].Re;
                                double dRe = fff[i].Im;
                                double dIm = fff[i].Im;
                                double dN = dA2 * dA2 + dRe * dRe;
                                // Amplitude of a bin: twice its magnitude divided by the FFT
                                // length.
                                double _vA = 2.0 * Math.Sqrt(dN) / fff.Length;
                                double _dB = Math.Log10(proc.CheckZero(_vA, 1e-6) / 0.7745966692414834);
                                if (_vA >= 0.005)
                                {
                                    // Bin frequency scaled back from the decimated rate, then
                                    // shifted by the band's start.
                                    double f = (double)((sample_rate / i1 * 1000 * 2) * i) / fff.Length;
                                    double f2kHz = (n / 2) * (f + f2kHz_Old);
                                    {
                                        if (f2kHz >= _dFc - (_countBase / 4.0) &&
                                            f2kHz <= _dFc + (_countBase / 4.0))
                                        {
                                            if (f2kHz_to_calc < 0)
                                            {
                                                f2kHz_from_calc = f2kHz;
                                            }
                                            if (f2kHz > f2kHz_from_calc)
                                            {
                                                f2kHz_from_calc = f2kHz;
                                            }
                                        }
                                    }
                                }
                            }
                            time = DateTime.Now - start1;

                            s = string.Format("Запихнули в график данные БПФ за {0} сек", time.TotalSeconds);
                            string s11 = s;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, s11, null, null, null, null, null);
                            }));
                        }
                    }
                }
            }
            time = DateTime.Now - starttotal;
            s = string.Format("Расчет FFT закончен за {0} сек", time.TotalSeconds);
            string s12 = s;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, s12, null, null, null, null, null);
            }));
            // A full run flips the state back through CalcFFT; a stopped run does not.
            if (!boStopCalcFFT) CalcFFT();
        }

        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }
        /// <summary>
        /// Toggle for the FFT test, following the same pattern as CalcSin.
        /// </summary>
        private void CalcFFT()
        {
            boCalcFFT = !boCalcFFT;

            Dispatcher.Invoke(new Action(() =>
            {
                btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
                indFind_FFT.IsFlashed = boCalcFFT;




            }));

            if (boCalcFFT)
            {
                boStopCalcFFT = false;
                ThreadCalcFFT = new Thread(DoCalcFFT);
                ThreadCalcFFT.Start();
            }
            else
            {
                boStopCalcFFT = true;
                if (ThreadCalcFFT != null)
                    ThreadCalcFFT.Join(100);
            }

        }

        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();

        }


        #region Кнопки меню
        /// <summary>
        /// Clears all curves and lets the axes rescale.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            ClearPointsAllGraphФП();
            oxypGraphФП.oxypGraph.ResetAllAxes();
            oxypGraphФП.oxypGraph.RefreshPlot(false);
        }
        /// <summary>
        /// Sets the limits of every axis except axis 1, the frequency axis, from the data through
        /// proc.SetMin_Graph and proc.SetMax_Graph, then resets the view.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Axes != null)
            {

                for (int i = 0; i < oxypGraphФП.mm.Model.Axes.Count; i++)
                {
                    if (i != 1)
                    {
                        oxypGraphФП.mm.Model.Axes[i].Minimum = proc.SetMin_Graph(oxypGraphФП.mm.Model.Axes[i].DataMinimum);
                        oxypGraphФП.mm.Model.Axes[i].Maximum = proc.SetMax_Graph(oxypGraphФП.mm.Model.Axes[i].DataMaximum);
                    }

                }
            }
            oxypGraphФП.oxypGraph.ResetAllAxes();
            oxypGraphФП.oxypGraph.RefreshPlot(false);
        }

        /// <summary>
        /// Toggles continuous measurement, which is separate from the sweep. Starting clears the
        /// curves, offers zero calibration, sends the measurement settings and starts the second
        /// input. Stopping first ends any running sweep, then releases the outputs and stops the
        /// second input.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop;

            // The 3 dB button is only usable while this mode is off.
            __btn3dB.IsEnabled = !boStart_Stop;

            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;

            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";
                #region Get поля
                GetDataTimeNumber();
                if (oxypGraphФП != null)
                {
                    oxypGraphФП.NumberRetomProv = NumberRetomProv;
                    oxypGraphФП.DateTimeProv = DateTimeProv;
                }
                #endregion
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, string.Format("Aнс со стороны линии  передача длинны выборки"), null, null, null, null, null);
                }));
                ClearPointsAllGraphФП();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, string.Format("Aнс со стороны линии  СТАРТ RMS"), null, null, null, null, null);
                }));



                if (mediator.boMakeZero)
                    if (MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                    {
                        long _Code_ = 0x14;
                        uint iDelay = 10000;
                        // Input types 0 to 3 use code 0x50 with a 30 s wait; type 4 uses 0x14 with
                        // a 10 s wait.
                        switch (iCheckPribor)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                _Code_ = 0x50;
                                iDelay = 30000;
                                break;
                            case 4:
                                _Code_ = 0x14;
                                iDelay = 10000;
                                break;
                        }
                        SendMsg(_Code_, 0x37, null, null, null, null, null, null);
                        MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", iDelay / 1000.0), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, (uint)iDelay, true);
                    }
                SendMsg(0x14, 0x3F, (uint)100, null, null, null, null, null);

                SendMsg(0x14, 15, iPredelU, null, null, null, null, null);
                // The measurement time is rounded to the nearest whole unit: dTizm 48 sends 48,
                // while 48.6 would send 49.
                SendMsg(0x14, 0x38, (uint)(dTizm + 0.5), null, null, null, null, null);

                // The input resistance is forced to index 0 before it is sent.
                iRin = 0;
                SendMsg(20, 21, (byte)iRin, null, null, null, null, null);
                SendMsg(20, 1, null, null, null, null, null, null);
                SendMsg(20, 0x3c, null, null, null, null, null, null);
                SendMsg(20, 0x385, null, null, null, null, null, null);


                // The second input is started with range 2; the sweep starts it with 1 as the
                // first argument instead.
                StartIn2((byte)2, (byte)0x03, (byte)0, (byte)0, iTizm);



                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";

                // Setting the stop flag first makes the DoФП loop and the sweep branches go idle.
                boStopФП = true;

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, string.Format("Aнс со стороны линии  СТОП накопления и размыкаем вых реле"), null, null, null, null, null);
                }));
                // A sweep in progress is stopped through AutoShot's toggle before its threads are
                // ended.
                if (boStartФП)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }


                SendMsg(20, 2, this, null, null, null, null, null);
                SendMsg(20, 902, null, null, null, null, null, null);
                StopIn2();

                ___AutoMashtab__Click(null, null);
            }

            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Requests a single reading with (0x14,0x30,1) and drops the read-ready flag.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, string.Format("Aнс со стороны линии  запрос на данные однократно"), null, null, null, null, null);
            }));

            boФП_ReadyRead_Ampl = false;
            SendMsg(0x14, 0x30, (uint)1, null, null, null, null, null);
        }

        /// <summary>
        /// Toggles the sweep, and refuses to start while another check in the main window is marked
        /// as running. On start it picks and clears the target series, launches DoФП, arms both
        /// inputs and the generator at dF1, and sets boStartФП last. On stop it resets the shown
        /// values, releases outputs and inputs, and ends the threads. The measurements themselves
        /// then run through ReceiveMsg.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            if (wParetn != null)
            {
                MainManualWindow main = (MainManualWindow)wParetn;
                if (main.arrboStart != null)
                {
                    for (int i = 0; i < main.arrboStart.Length; i++)
                    {
                        // Any other entry set to true blocks the toggle, in both directions.
                        if (i != iCountФП && main.arrboStart[i])
                        {
                            MessageBoxEx.Show(string.Format("Нельзя одновременно запускать несколько проверок"), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                            return;
                        }
                    }
                    // Marks this check as running when it is about to start, and as not running
                    // when it is about to stop.
                    main.arrboStart[iCountФП] = !boStart_StopФП;
                }
            }

            ___Button___Shot_.IsEnabled = boStart_StopФП;
            // The new state is written both to the shared boStart and to the sweep flag.
            boStart = boStart_StopФП = !boStart_StopФП;
            cb_dB_V.IsEnabled = !boStart_StopФП;
            // Resets every shown value to double.MinValue; the setters clamp some of them (dAout
            // to dU1min, and dFtek to dF1 unless boFirstPoint is set).
            dFtek = dUhf_tek = dU1_tek = dFtek = dZtek = dAout = double.MinValue;
            __btn3dB.IsEnabled = !boStart_StopФП;
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopФП;
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null)
                oxypGraphФП.mm.Model.boBusy = boStart_StopФП;

            {
                // Step 0 parks every sweep branch of ReceiveMsg until DoФП sets the step to 12.
                iStep = 0;

                btnStartStop.IsChecked = boStart_StopФП;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, string.Format("ФП А линия {1} {0}", DateTime.Now, boStart_StopФП ? "СТАРТ" : "СТОП"), null, null, null, null, null);

                    pbWork.Minimum = pbWork.Value = dF1;
                    pbWork.Maximum = dF2;
                }));

                if (boStart_StopФП)
                {
                    // Marks the first point, which gives DoФП a 5 s wait and lets dFtek go below
                    // dF1 without clamping.
                    boFirstPoint = true;
                    boReadySend_Gen = false;
                    SendMsg(90, 39, (byte)0, null, null, null, null, null);
                    ___Button___Старт_.Content = "Стоп";
                    GetDataTimeNumber();
                    if (oxypGraphФП != null)
                    {
                        oxypGraphФП.NumberRetomProv = NumberRetomProv;
                        oxypGraphФП.DateTimeProv = DateTimeProv;
                    }

                    if (cb3Graph)
                    {
                        // Overlay mode cycles through the series: with three series the active one
                        // goes 1→2→3→1, and because the field starts at 1, the first overlaid
                        // sweep goes to series 2. Only that series is cleared, so older sweeps
                        // stay visible.
                        if (bNumberActiveGraph >= oxypGraphФП.mm.Model.Series.Count)
                        {
                            bNumberActiveGraph = 1;
                        }
                        else
                        {
                            bNumberActiveGraph++;
                        }
                        ClearPointsGraphФП(bNumberActiveGraph);
                        SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                    }
                    else
                    {
                        bNumberActiveGraph = 1;
                        ClearPointsAllGraphФП();
                        // Single mode always uses series 1 after clearing everything; the empty
                        // title still becomes "текущий".
                        SetTitleActiveGraph(bNumberActiveGraph, "");
                    }
                    oxypGraphФП.oxypGraph.RefreshPlot(true);

                    // The generator starts at dF1; dFgen is kept only for logging.
                    dFtek = dFgen = dF1;
                    dStep = 0.1;
                    boStopФП = false;
                    ThreadФП = new Thread(DoФП);
                    ThreadФП.Start();
                    double seconds = 5;
                    DateTime now = DateTime.Now;
                    // Busy-waits up to 5 s for the thread to report alive; if it never does, the
                    // sweep is undone below.
                    while (!ThreadФП.IsAlive)
                    {
                        if ((DateTime.Now - now).TotalMilliseconds / 1000.0 > seconds)
                        {
                            MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                        }

                        Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                    }


                    if (ThreadФП.IsAlive)
                    {

                        gr_parametrs.IsEnabled = false;

                        boStartФП = false;
                        boФП_ReadyRead_Ampl = false;
                        boФП_ReadySend_Gen = false;
                        ui32_GenSend = 0;
                        ui32_MultGet = 0;
                        ui32_MultSendGet = 0;

                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("Aнс со стороны линии  СТАРТ "), null, null, null, null, null);
                        }));
                        boFirst = true;
                        bIzmIn2 = bIzmIn1 = 0;
                        bIzmIn1_2 = bIzmIn2_2 = 0;
                        // Both inputs are started with the chosen measurement time before the
                        // generator is switched on.
                        StartIn1_U((byte)1, (byte)0, iTizm);
                        StartIn2((byte)1, (byte)0x03, (byte)0, (byte)0, iTizm);


                        startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;

                        // Kept at 0, so messages that arrive during setup are ignored until DoФП
                        // sets step 12.
                        iStep = 0;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("Aнс со стороны линии new generation СТАРТ generator"), null, null, null, null, null);
                        }));
                        // The generator is switched on at dF1 with the set level dU; it is then
                        // driven at the clamped level dAout.
                        StartOut1(dFtek, dU, (byte)(1), 0, (byte)(0));
                        dAout = dU;
                        // Waits 200 ms between switching the output on and sending its frequency
                        // and level again.
                        proc.ThreadSleep(200, 50, false);

                        ui32_GenSend = 1;
                        ui32_MultSendGet = 0;
                        boФП_ReadySend_Gen = true;
                        boФП_ReadyRead_Ampl = false;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("Aнс со стороны линии начинаем "), null, null, null, null, null);
                        }));
                        Out_U_F1_Out1(dFtek, dAout, 0);
                        // Parks the cursor one step below dF1; DoФП sets it again, and 100000/24
                        // adds the step back so it lands on dF1.
                        dFtek -= dF;

                        startTime_ = DateTime.Now;

                        // Only now does DoФП start timing; before this it keeps resetting
                        // startTime_.
                        boStartФП = true;
                    }
                    else
                    {
                        // The thread did not start, so the flags are set to stopped and AutoShot
                        // is called again to toggle back to idle.
                        boStartФП = false;
                        boStopФП = true;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("Aнс со стороны линии опрос не запустился"), null, null, null, null, null);
                        }));
                        AutoShot(null, null);

                    }

                }
                else
                {
                    boReadySend_Gen = false;
                    dFtek = dUhf_tek = dU1_tek = dFtek = dZtek = dAout = double.MinValue;
                    iStep = 0;
                    SendMsg(90, 39, (byte)0, null, null, null, null, null);
                    ___Button___Старт_.Content = "Старт";

                    SendMsg(10, 2, null, null, null, null, null, null);
                    // The stop message goes to target 20 for input type 4 and to target 80 for the
                    // others.
                    SendMsg(iCheckPribor == 4 ? 20 : 80, 2, null, null, null, null, null, null);
                    StopIn1();
                    StopIn2();
                    boФП_ReadyRead_Ampl = false;
                    gr_parametrs.IsEnabled = true;

                    boStartФП = false;
                    boStopФП = true;
                    // Ends DoФП and the two test threads.
                    RequestStopThread();
                    ___AutoMashtab__Click(null, null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Mirrors iPredelU into the two range radio buttons: 1 checks LoPredel and 2 checks
        /// HiPredel. Any other value checks HiPredel and sets the property to 2, which calls this
        /// method once more and lands in case 2.
        /// </summary>
        void onPredelU()
        {

            if (winФП_A_линия != null)
            {

                if (winФП_A_линия.LoPredel.IsChecked != null)
                    winФП_A_линия.LoPredel.IsChecked = false;
                if (winФП_A_линия.HiPredel.IsChecked != null)
                    winФП_A_линия.HiPredel.IsChecked = false;

                switch (iPredelU)
                {
                    case 1:
                        if (winФП_A_линия.LoPredel.IsChecked != null)
                            winФП_A_линия.LoPredel.IsChecked = true;
                        break;
                    case 2:
                        if (winФП_A_линия.HiPredel.IsChecked != null)
                            winФП_A_линия.HiPredel.IsChecked = true;
                        break;
                    default:
                        winФП_A_линия.HiPredel.IsChecked = true;
                        iPredelU = 2;
                        break;
                }
            }
        }

        #region Предел выбор
        /// <summary>
        /// Reads the radio buttons back into iPredelU; if neither is checked, the high range 2 is
        /// used.
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if ((bool)winФП_A_линия.LoPredel.IsChecked)
            {
                iPredelU = 1;

            }
            else if ((bool)winФП_A_линия.HiPredel.IsChecked)
            {
                iPredelU = 2;
            }
            else
            {
                iPredelU = 2;
            }
        }
        #endregion

        #region Входное сопротивления выбор
        /// <summary>
        /// Takes the selected index as the input resistance and, while continuous mode runs, sends
        /// it to both message targets at once.
        /// </summary>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tb = (ComboBox)sender;
            if (tb != null)
            {
                // An index of -1 (no selection) wraps to 255 in this unchecked cast.
                byte val = (byte)tb.SelectedIndex;
                iRin = val;

                if (boStart_Stop)
                {
                    SendMsg(0x79, 21, (byte)iRin, null, null, null, null, null);
                    SendMsg(20, 21, (byte)iRin, null, null, null, null, null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Watchdog loop on its own thread. It idles until boStartФП is set, then measures the time
        /// since startTime_. When more than 3 s pass without a handler refreshing it (5 s for the
        /// first point), it moves to the next point on the dispatcher thread: the first point goes
        /// to dF1, any other point skips one step, and a frequency past dF2 ends the sweep. It then
        /// clears the counters, sets step 12 and sends (90,39) to restart the chain.
        /// </summary>
        public void DoФП()
        {
            double dWait = 3;
            double dWaitFirst = 5;
            startTime_ = DateTime.Now;
            while (!boStopФП)
            {
                if (!boStartФП)
                {
                    startTime_ = DateTime.Now;
                    proc.ThreadSleep(20, 50, false);
                }
                else
                {
                    TimeSpan time = DateTime.Now - startTime_;
                    // && binds tighter than ||, so the 3 s limit applies after the first point and
                    // the 5 s limit before it.
                    if (time.TotalMilliseconds / 1000.0 > dWait && !boFirstPoint || boFirstPoint && time.TotalMilliseconds / 1000.0 > dWaitFirst)
                    {
                        boFirst = false;
                        boФП_ReadySend_Gen = true;
                        boФП_ReadyRead_Ampl = false;
                        if (boFirstPoint)
                            SendMsg(10001, 1, string.Format("Начинаем измерять А со стороны линии", dWait), null, null, null, null, null);
                        else
                            SendMsg(10001, 1, string.Format("прошло {0} сек ожидания, надо переснимать", dWait), null, null, null, null, null);

                        // Both flags were just set to send-ready and read-not-ready, so the
                        // dispatcher branch below is the one that runs.
                        if (!boФП_ReadySend_Gen)
                        {
                            startTime_ = DateTime.Now;
                            proc.ThreadSleep(40, 50, false);
                        }
                        else if (!boФП_ReadyRead_Ampl)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                boФП_ReadySend_Gen = false;
                                if (boFirstPoint)
                                {
                                    SendMsg(10001, 1, string.Format("Первая точка {0}", dFtek), null, null, null, null, null);
                                    dFtek = dF1;
                                }
                                else
                                {
                                    SendMsg(10001, 1, string.Format("пропуск точки {0}", dFtek), null, null, null, null, null);
                                    // A point that timed out is skipped: from 120000 with a step
                                    // of 1000, the cursor goes to 121000.
                                    dFtek = dFtek + dF;
                                }
                                // Unlike 100000/24 there is no half-step tolerance here; going
                                // beyond dF2 ends the sweep, and scan mode starts a new one.
                                if (dFtek > dF2)
                                {
                                    AutoShot(null, null);
                                    boStopФП = true;
                                    if (cbGraph_Scan)
                                    {
                                        AutoShot(null, null);
                                    }
                                    // Returns from the dispatcher lambda; the loop then ends
                                    // because boStopФП is set.
                                    return;
                                }
                                SendMsg(10001, 1, string.Format("Прошло время, переход на след шаг {0} {1}", iStep, DateTime.Now), null, null, null, null, null);
                                startTime_ = DateTime.Now;
                                bIzmIn2 = bIzmIn1 = 0;
                                bIzmIn1_2 = bIzmIn2_2 = 0;
                                iStep = 12;
                                // The cursor is parked one step back because 100000/24 adds dF
                                // before sending: 121000 becomes 120000 here and is sent as
                                // 121000. For the first point, dF1 becomes dF1 − dF while
                                // boFirstPoint still allows it.
                                dFtek = dFtek - dF;
                                if (boFirstPoint)
                                    boFirstPoint = false;
                                boReadySend_Gen = false;
                                // The same message as after a computed point; when 190/89 arrives,
                                // its handler presets the counters and sends the generator step.
                                SendMsg(90, 39, (byte)0, null, null, null, null, null);
                                ui32_GenSend++;
                                startTime_ = DateTime.Now;
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops all three worker threads: each gets its stop flag, up to 100 ms to finish, and
        /// then Thread.Abort; step 0 parks the message handlers.
        /// </summary>
        protected void RequestStopThread()
        {
            iStep = 0;
            boStopФП = true;
            if (ThreadФП != null)
            {
                ThreadФП.Join(100);
                ThreadФП.Abort();
            }
            ThreadФП = null;
            boStopCalcSin = boStopCalcFFT = true;
            if (ThreadCalcSin != null)
            {
                ThreadCalcSin.Join(100);
                ThreadCalcSin.Abort();
            }
            ThreadCalcSin = null;
            if (ThreadCalcFFT != null)
            {
                ThreadCalcFFT.Join(100);
                ThreadCalcFFT.Abort();
            }
            ThreadCalcFFT = null;
        }

        /// <summary>
        /// Stops this window's threads when the base class asks for all of them to stop.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// Returns both axes to automatic limits, then applies each fixed limit whose checkbox is
        /// set; axis 0 takes the Y limits and axis 1 the X limits.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            if (oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                oxypGraphФП.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Minimum = double.NaN;
            }
            oxypGraphФП.oxypGraph.ResetAllAxes();
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphФП.oxypGraph.ResetAllAxes();
            }
            else if (oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                if (cbYmax) oxypGraphФП.mm.Model.Axes[0].Maximum = dYmax;
                if (cbYmin) oxypGraphФП.mm.Model.Axes[0].Minimum = dYmin;
                if (cbXmax) oxypGraphФП.mm.Model.Axes[1].Maximum = dXmax;
                if (cbXmin) oxypGraphФП.mm.Model.Axes[1].Minimum = dXmin;
            }
            oxypGraphФП.oxypGraph.RefreshPlot(true);
        }

        /// <summary>
        /// Takes the selected index as the generator output resistance and, in continuous mode,
        /// sends it 1-based: index 0 goes out as 1.
        /// </summary>
        private void onRout(object sender, SelectionChangedEventArgs e)
        {
            var tb = sender as ComboBox;
            if (tb != null)
            {
                byte val = (byte)tb.SelectedIndex;
                iRout = val;
                if (boStart_Stop)
                {
                    SendMsg(10, 29, (byte)(iRout + 1), null, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Sets the Y title, rewrites the marker label in the new unit and, unless a file is being
        /// loaded, clears all curves. bo decides whether the axes are reset and redrawn.
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                oxypGraphФП.mm.Model.Axes[0].Title = stTitleY ?? string.Empty;
                if (oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
                {
                    oxypGraphФП.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                }
            }
            // AfterLoadXmlFileGraph sets boLoad so that loaded curves survive this call.
            if (!boLoad)
                ClearPointsAllGraphФП();
            if (oxypGraphФП != null && bo)
            {
                oxypGraphФП.oxypGraph.ResetAllAxes();
                oxypGraphФП.oxypGraph.RefreshPlot(false);
            }
        }

        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            string stTitle = "дБ";
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                // In this mode the Y axis cannot go below 0.
                oxypGraphФП.mm.Model.Axes[0].AbsoluteMinimum = 0.0;
            }
            Axe_dB_V_Title(stTitle, sender != null);
        }

        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            string stTitle = "дБ";
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                // In this mode the Y axis can go down to -100.
                oxypGraphФП.mm.Model.Axes[0].AbsoluteMinimum = -100.0;
            }
            Axe_dB_V_Title(stTitle, sender != null);
        }

        /// <summary>
        /// Opens the table view, subject to the checks in onViewTable.
        /// </summary>
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }

        /// <summary>
        /// Keeps the marker visible: if a Y axis change leaves it outside the visible range, it
        /// moves to the middle and is relabelled, so a range of -40 to 0 puts it at -20.
        /// </summary>
        private void ChangeYAxe(object sender, AxisChangedEventArgs e)
        {
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
            {
                OxyPlot.Annotations.LineAnnotation line = (OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0];
                if (line.Y > oxypGraphФП.mm.Model.Axes[0].ActualMaximum || line.Y < oxypGraphФП.mm.Model.Axes[0].ActualMinimum)
                {
                    line.Y = (oxypGraphФП.mm.Model.Axes[0].ActualMaximum + oxypGraphФП.mm.Model.Axes[0].ActualMinimum) / 2.0;
                    oxypGraphФП.mm.Model.Annotations[0].Text = line.Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                }
            }
        }

        /// <summary>
        /// Places the marker 3 dB from an extreme of the active curve and recomputes the band.
        /// Clicks alternate between 3 below the maximum and 3 above the minimum.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if (oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Series != null && oxypGraphФП.mm.Model.Series.Count > 0)
            {
                try
                {
                    double dMax = 0.0;
                    double dMin = 0.0;
                    // The active curve is chosen as in OnAnnotation: the first series that has
                    // points and a title.
                    LineSeries userLine = (LineSeries)oxypGraphФП.mm.Model.Series[0];
                    foreach (OxyPlot.Series.Series ser in oxypGraphФП.mm.Model.Series)
                    {
                        userLine = (LineSeries)ser;
                        if (userLine.Points.Count > 0 && userLine.Title != string.Empty)
                            break;
                    }
                    if (userLine.Points.Count > 0 && oxypGraphФП.mm.Model.Axes.Count > 1)
                    {
                        // The extremes are found by scanning every point of that curve.
                        dMin = dMax = userLine.Points[0].Y;
                        for (int i = 1; i < userLine.Points.Count; i++)
                        {
                            if (userLine.Points[i].Y >= dMax)
                                dMax = userLine.Points[i].Y;
                            if (userLine.Points[i].Y <= dMin)
                                dMin = userLine.Points[i].Y;
                        }
                        double dLevel = 0.0;
                        if (bo3db)
                        {
                            // In dB/V mode the level is converted through proc.ConvertVTodB with
                            // codes 6 and 106 around the 3 dB offset, using dR1, dU and dR2.
                            if (cbGraph_dB_V)
                                dLevel = proc.ConvertVTodB(proc.ConvertVTodB(dMax, (byte)6, dR1, dU, dR2) - 3.0, (byte)106, dR1, dU, dR2);
                            else
                                dLevel = dMax - 3.0;
                        }
                        else if (cbGraph_dB_V)
                        {
                            dLevel = proc.ConvertVTodB(proc.ConvertVTodB(dMin, (byte)6, dR1, dU, dR2) + 3.0, (byte)106, dR1, dU, dR2);
                        }
                        else
                        {
                            dLevel = dMin + 3.0;
                        }
                        ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y = dLevel;
                        oxypGraphФП.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                        // Recomputes the band for the new marker level.
                        OnAnnotation(null, null);
                        oxypGraphФП.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Opens a saved graph file. The dialog starts at the last used path from registry slot 47,
        /// falling back to the default folder and file name. A chosen file is remembered in that
        /// slot and loaded together with its curves, since boLoadRestore is cleared.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string stDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Doubled backslashes in the joined path are collapsed to single ones.
            stDir = stDir.Replace("\\\\", "\\");
            string stFile = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_ФП_Aнс_линия;
            string stLast = (string)proc.GetReesterData((byte)47, "");
            if (!string.IsNullOrEmpty(stLast))
            {
                string stName = proc.GetFileName(stLast);
                if (!string.IsNullOrEmpty(stName))
                    stFile = stName;
                string stPath = proc.GetDirectoryName(stLast);
                if (!string.IsNullOrEmpty(stPath))
                    stDir = stPath;
            }
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_ФП_Aнс_линия,
                Filter = string.Format(Properties.Resources.strFilter_ФП_A, Properties.Resources.strFilter_Ext_ФП_Aнс_линия),
                FileName = stFile,
                InitialDirectory = stDir
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.FileName != "")
            {
                proc.SetReesterData((byte)47, dlg.FileName, "");
                boLoadRestore = false;
                LoadXmlFileGraph(dlg.FileName);
                AfterLoadXmlFileGraph();
            }
        }

        /// <summary>
        /// After loading, it recomputes the band from the loaded marker and curves, and syncs the
        /// input radio buttons with boLoad set so that the dB/V refresh keeps the loaded curves. It
        /// then reapplies the saved axis limits.
        /// </summary>
        public override bool AfterLoadXmlFileGraph()
        {
            base.AfterLoadXmlFileGraph();
            OnAnnotation(null, null);
            boLoad = true;
            onSetIzmeritel();
            boLoad = false;
            if (oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                oxypGraphФП.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Minimum = double.NaN;
            }
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphФП.oxypGraph.ResetAllAxes();
            }
            else if (oxypGraphФП.mm.Model.Axes != null && oxypGraphФП.mm.Model.Axes.Count > 1)
            {
                if (cbYmax) oxypGraphФП.mm.Model.Axes[0].Maximum = dYmax;
                if (cbYmin) oxypGraphФП.mm.Model.Axes[0].Minimum = dYmin;
                if (cbXmax) oxypGraphФП.mm.Model.Axes[1].Maximum = dXmax;
                if (cbXmin) oxypGraphФП.mm.Model.Axes[1].Minimum = dXmin;
            }
            oxypGraphФП.oxypGraph.RefreshPlot(true);
            return true;
        }

        /// <summary>
        /// Saves settings and curves to a file chosen in a dialog, starting in the folder of the
        /// last used path and proposing a name built from the current day, month and year without
        /// zero padding.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string stDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            stDir = stDir.Replace("\\\\", "\\");
            string stLast = (string)proc.GetReesterData((byte)47, "");
            if (!string.IsNullOrEmpty(stLast))
            {
                string stPath = proc.GetDirectoryName(stLast);
                if (!string.IsNullOrEmpty(stPath))
                    stDir = stPath;
            }
            proc.CheckCreateDirectory(stDir);
            DateTime now = DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.DefaultExt = Properties.Resources.strFilter_Ext_ФП_Aнс_линия;
            dlg.Filter = string.Format(Properties.Resources.strFilter_ФП_A, Properties.Resources.strFilter_Ext_ФП_Aнс_линия);
            dlg.FileName = "RETOM_HF64_graph_" + day.ToString() + "." + month.ToString() + "." + year.ToString() + "." + Properties.Resources.strFilter_Ext_ФП_Aнс_линия;
            dlg.InitialDirectory = stDir;
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK || dlg.FileName == "")
                return;
            proc.SetReesterData((byte)47, dlg.FileName, "");
            boLoadRestore = false;
            SaveXmlFileGraph(dlg.FileName);
        }

        /// <summary>
        /// Writes an XML document with four parts: an Info element holding the write time and
        /// assembly version, the base device parameters, a Parametrs element holding the options,
        /// axis limits and generator, meter and attenuation settings, and a Data_Graph_ФП element
        /// with the marker level and every series' points. Any exception is reported to the user
        /// and makes the method return false.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool boRet = true;
            try
            {
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8) { Formatting = Formatting.Indented };
                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");
                writer.WriteStartElement("Info");
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();
                // The base-class section is written before this window's own parameters.
                WriteParametrs_RETOM(writer);
                writer.WriteStartElement("Parametrs");
                writer.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                writer.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));
                writer.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));
                writer.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                writer.WriteAttributeString("Graph_Kompensacia", cbKompensacia.ToString(Ci));
                writer.WriteStartElement("Window_Graph_MinX");
                writer.WriteAttributeString("Value", dXmin.ToString(Ci));
                writer.WriteAttributeString("Used", cbXmin.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MinY");
                writer.WriteAttributeString("Value", dYmin.ToString(Ci));
                writer.WriteAttributeString("Used", cbYmin.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxX");
                writer.WriteAttributeString("Value", dXmax.ToString(Ci));
                writer.WriteAttributeString("Used", cbXmax.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxY");
                writer.WriteAttributeString("Value", dYmax.ToString(Ci));
                writer.WriteAttributeString("Used", cbYmax.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors");
                writer.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные генератора");
                writer.WriteStartElement("Generator");
                writer.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                writer.WriteAttributeString("F1", dF1.ToString(Ci));
                writer.WriteAttributeString("F2", dF2.ToString(Ci));
                writer.WriteAttributeString("Fstep", dF.ToString(Ci));
                writer.WriteAttributeString("U", dU.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel");
                writer.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                writer.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                writer.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные для расчёта затухания");
                writer.WriteStartElement("Zatuh");
                writer.WriteAttributeString("R1", dR1.ToString(Ci));
                writer.WriteAttributeString("R2", dR2.ToString(Ci));
                writer.WriteEndElement();
                // Closes Parametrs; the axis, Pribors, Generator, Izmeritel and Zatuh elements
                // above are its children.
                writer.WriteEndElement();
                writer.WriteComment("Данные графиков");
                writer.WriteStartElement("Data_Graph_ФП");
                // Curves are written only when boLoadRestore is clear; otherwise the element stays
                // empty.
                if (!boLoadRestore && oxypGraphФП != null && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Series != null && oxypGraphФП.mm.Model.Series.Count > 0)
                {
                    try
                    {
                        if (oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
                            writer.WriteAttributeString("Marker_Horizontal_1", ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y.ToString(Ci));
                        // LoadXmlFileGraph reads no curves when this count is below 1.
                        writer.WriteAttributeString("Count_Graph", oxypGraphФП.mm.Model.Series.Count.ToString(Ci));
                        for (int i = 0; i < oxypGraphФП.mm.Model.Series.Count; i++)
                        {
                            writer.WriteComment("Данные " + i.ToString(Ci) + " графика");
                            writer.WriteStartElement("Data_Graph");
                            LineSeries userLine = (LineSeries)oxypGraphФП.mm.Model.Series[i];
                            writer.WriteAttributeString("N", i.ToString(Ci));
                            writer.WriteAttributeString("Count_Points", userLine.Points.Count.ToString(Ci));
                            writer.WriteAttributeString("Title", userLine.Title);
                            // A series without points is written with its count and title but no
                            // Point children.
                            if (userLine.Points.Count > 0 && oxypGraphФП.mm.Model.Axes.Count > 1)
                            {
                                for (int j = 0; j < userLine.Points.Count; j++)
                                {
                                    writer.WriteStartElement("Point");
                                    writer.WriteAttributeString("GR", i.ToString(Ci));
                                    writer.WriteAttributeString("N", j.ToString(Ci));
                                    writer.WriteAttributeString("X", userLine.Points[j].X.ToString(Ci));
                                    double dY = userLine.Points[j].Y;
                                    writer.WriteAttributeString("Y", dY.ToString(Ci));
                                    writer.WriteEndElement();
                                }
                            }
                            writer.WriteEndElement();
                        }
                    }
                    catch (Exception) { }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика Aнс со стороны линии  " + ex.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести запись графика Aнс со стороны линии РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRet;
        }

        /// <summary>
        /// Reads the XML element by element and applies each known element through the properties,
        /// so the setters revalidate parameters and update controls as values arrive. A version
        /// mismatch asks whether to go on. Curves and the operator fields are restored only when
        /// boLoadRestore is clear. Returns false for a missing file, a refused version or any
        /// exception, which is also shown to the user.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;
            bool boRet = true;
            try
            {
                double dVal;
                int iVal;
                bool boVal = false;
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // No external resources are resolved while reading.
                reader.XmlResolver = null;
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    switch (reader.Name)
                    {
                        case "Info":
                            {
                                string stVersion = reader.GetAttribute("SoftwareVersion");
                                // The version is compared with the running assembly's; answering
                                // No closes the reader and returns false without applying the rest
                                // of the file.
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != stVersion
                                    && MessageBoxEx.Show("Версия файла графика Aнс со стороны линии не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                {
                                    reader.Close();
                                    return false;
                                }
                            }
                            break;
                        case "Parametrs":
                            {
                                boVal = false;
                                // The mode is applied at once, so the axis title and limits match
                                // before the curves are read.
                                if (bool.TryParse(reader.GetAttribute("Type_Graph"), out boVal))
                                {
                                    cbGraph_dB_V = boVal;
                                    if (cbGraph_dB_V)
                                        cb_dB_V_Checked(null, null);
                                    else
                                        cb_dB_V_Unchecked(null, null);
                                }
                                boVal = false;
                                if (bool.TryParse(reader.GetAttribute("Graph_Nalogenie"), out boVal))
                                    cb3Graph = boVal;
                                if (bool.TryParse(reader.GetAttribute("Graph_Kompensacia"), out boVal))
                                    cbKompensacia = boVal;
                                // The operator number and test date are taken from the file only
                                // outside restore mode.
                                if (!boLoadRestore)
                                {
                                    if (int.TryParse(reader.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out iVal))
                                        NumberRetomProv = iVal;
                                    DateTime dt;
                                    if (DateTime.TryParse(reader.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dt))
                                        DateTimeProv = dt;
                                }
                            }
                            break;
                        case "Window_Graph_MinX":
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                dXmin = dVal;
                            boVal = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out boVal))
                                cbXmin = boVal;
                            break;
                        case "Window_Graph_MinY":
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                dYmin = dVal;
                            boVal = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out boVal))
                                cbYmin = boVal;
                            break;
                        case "Window_Graph_MaxX":
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                dXmax = dVal;
                            boVal = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out boVal))
                                cbXmax = boVal;
                            break;
                        case "Window_Graph_MaxY":
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                dYmax = dVal;
                            boVal = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out boVal))
                                cbYmax = boVal;
                            break;
                        case "Generator":
                            if (int.TryParse(reader.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out iVal))
                                iRout = iVal;
                            if (double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, Ci, out dVal))
                                dF1 = dVal;
                            if (double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, Ci, out dVal))
                                dF2 = dVal;
                            if (double.TryParse(reader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dVal))
                                dF = dVal;
                            if (double.TryParse(reader.GetAttribute("U"), NumberStyles.Number, Ci, out dVal))
                                dU = dVal;
                            break;
                        case "Izmeritel":
                            if (int.TryParse(reader.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out iVal))
                                iRin = iVal;
                            // Goes through the iPredelU setter, which syncs the range radio
                            // buttons and turns an unknown value into 2.
                            if (int.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iVal))
                                iPredelU = (byte)iVal;
                            if (int.TryParse(reader.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out iVal))
                                iTizm = iVal;
                            break;
                        case "Zatuh":
                            if (double.TryParse(reader.GetAttribute("R1"), NumberStyles.Number, Ci, out dVal))
                                dR1 = dVal;
                            if (double.TryParse(reader.GetAttribute("R2"), NumberStyles.Number, Ci, out dVal))
                                dR2 = dVal;
                            break;
                        case "Data_Graph_ФП":
                            {
                                // Restore mode keeps the parameters only and skips the curves.
                                if (boLoadRestore) break;
                                int iCountGraph = 0;
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dVal)
                                    && oxypGraphФП.mm != null && oxypGraphФП.mm.Model != null && oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y = dVal;
                                    oxypGraphФП.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)oxypGraphФП.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                                }
                                if (int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iVal))
                                    iCountGraph = iVal;
                                // A missing or zero count skips all curve data.
                                if (iCountGraph < 1) break;

                                // Reads Data_Graph children until the closing tag of Data_Graph_ФП
                                // or any other element appears.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement) break;
                                    if (reader.NodeType != XmlNodeType.Element) continue;
                                    if (reader.Name != "Data_Graph") break;

                                    int iNumGraph = 0;
                                    int iCountPoints = 0;
                                    if (int.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out iVal))
                                        iNumGraph = iVal;
                                    // A series number beyond the model's series stops the reading
                                    // of all remaining curves.
                                    if (oxypGraphФП.mm == null || oxypGraphФП.mm.Model == null || oxypGraphФП.mm.Model.Series == null || oxypGraphФП.mm.Model.Series.Count <= iNumGraph)
                                        break;
                                    LineSeries userLine = (LineSeries)oxypGraphФП.mm.Model.Series[iNumGraph];
                                    userLine.Title = reader.GetAttribute("Title") ?? string.Empty;
                                    userLine.Points.Clear();
                                    if (int.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iVal))
                                        iCountPoints = iVal;
                                    // An empty series keeps its cleared state, and reading moves
                                    // on to the next Data_Graph.
                                    if (iCountPoints < 1) continue;

                                    // Reads Point children until the closing tag of this
                                    // Data_Graph; a point missing X or Y is skipped.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        if (reader.NodeType != XmlNodeType.Element) continue;
                                        if (reader.Name != "Point") break;
                                        if (proc.ReadDoubleTryParse(reader, "X", out dVal, NumberStyles.Number))
                                        {
                                            double dX = dVal;
                                            if (proc.ReadDoubleTryParse(reader, "Y", out dVal, NumberStyles.Number))
                                            {
                                                double dY = dVal;
                                                // The N in the file is 0-based, while the helper is
                                                // 1-based.
                                                AddPointToGraphФП(iNumGraph + 1, dX, dY);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика Aнс со стороны линии  " + ex.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести загрузку графика Aнс со стороны линии РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRet;
        }

        /// <summary>
        /// Sets the range button labels for the input type: types 0, 2 and 4 show two ranges, and
        /// types 1 and 3 hide them. Types 1 and 2 force dB/V mode and lock its checkbox. The
        /// resistance panel shows only for type 4, and the range panel follows the low range
        /// button's visibility.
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
            }
            // Types 1 and 2 always use the checked dB/V mode; the other types leave the choice to
            // the user.
            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 4:
                    cb_dB_V.IsEnabled = true;
                    break;
                case 1:
                case 2:
                    cbGraph_dB_V = true;
                    cb_dB_V.IsEnabled = false;
                    break;
            }
            if (cbGraph_dB_V)
                cb_dB_V_Checked(null, null);
            else
                cb_dB_V_Unchecked(null, null);
            spRizm.Visibility = iPribor == 4 ? Visibility.Visible : Visibility.Collapsed;
            wpФП_Predel.Visibility = LoPredel.Visibility;
        }

        /// <summary>
        /// Задать тип измерителя для режимов
        /// </summary>
        void onIzmeritel(object sender, RoutedEventArgs e)
        {

            // Maps the radio buttons to the input type (U_LF 0, I_LF 1, I_HF 2, U_HF 3, anything
            // else 4), then refreshes the range labels.
            if (winФП_A_линия != null)
            {
                if ((bool)winФП_A_линия.rb_in_U_LF.IsChecked)
                {
                    iCheckPribor = 0;
                }
                else if ((bool)winФП_A_линия.rb_in_I_LF.IsChecked)
                {
                    iCheckPribor = 1;
                }
                else if ((bool)winФП_A_линия.rb_in_I_HF.IsChecked)
                {
                    iCheckPribor = 2;
                }
                else if ((bool)winФП_A_линия.rb_in_U_HF.IsChecked)
                {
                    iCheckPribor = 3;
                }
                else
                {
                    iCheckPribor = 4;
                }
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        /// <summary>
        /// The reverse of onIzmeritel: clears all input radio buttons and checks the one matching
        /// iCheckPribor, with 4 mapping to rb_in_izm1.
        /// </summary>
        void onSetIzmeritel()
        {
            winФП_A_линия.rb_in_izm1.IsChecked = winФП_A_линия.rb_in_U_LF.IsChecked
                = winФП_A_линия.rb_in_U_HF.IsChecked = winФП_A_линия.rb_in_I_LF.IsChecked = winФП_A_линия.rb_in_I_HF.IsChecked = false;
            switch (iCheckPribor)
            {
                case 3:
                    winФП_A_линия.rb_in_U_HF.IsChecked = true;
                    break;
                case 4:
                    winФП_A_линия.rb_in_izm1.IsChecked = true;
                    break;
                case 0:
                    winФП_A_линия.rb_in_U_LF.IsChecked = true;
                    break;
                case 1:
                    winФП_A_линия.rb_in_I_LF.IsChecked = true;
                    break;
                case 2:
                    winФП_A_линия.rb_in_I_HF.IsChecked = true;
                    break;
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        /// <summary>
        /// Задать тип выбора генератора
        /// </summary>
        void onGenerator(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Saves the plot as PNG to a path chosen through proc.GetFilename with slot 48, then opens
        /// the folder that holds it.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string s = proc.GetFilename(48, ".png files|*.png", "png", true);
            if (s != null)
            {
                oxypGraphФП.oxypGraph.SaveBitmap(s);
                proc.OpenContainingFolder(s);
            }
        }

        private void oxypGraphФП_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Opens the table window for the curves. Nothing happens while either mode runs, while the
        /// model is busy, or when there are no points; otherwise the plot is saved as XAML to a
        /// temporary file that the table window receives with the data.
        /// </summary>
        void onViewTable(object sender, RoutedEventArgs e)
        {
            if (!IsVisible) return;
            if (boStart_Stop || !boStopФП) return;
            if (oxypGraphФП != null)
            {
                if (oxypGraphФП != null)
                {
                    if (oxypGraphФП.mm == null || oxypGraphФП.mm.Model == null || oxypGraphФП.mm.Model.boBusy) return;
                }
                if (oxypGraphФП != null)
                    if (oxypGraphФП.mm.Model.Series == null)
                        return;
                // Total number of points over all series; a total of zero shows a notice instead.
                if ((from LS in (from t in oxypGraphФП.mm.Model.Series
                                 select ((LineSeries)t))
                     select ((LineSeries)LS).Points.Count).Sum() == 0)
                {
                    MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                    return;
                }
            }

            // The same temporary file name is used by the table view and both exports.
            string path = proc.CheckCreateTmpFile("rethf64.tmp", 0, 15);
            try
            {
                // A failed save is ignored, and the table still opens.
                oxypGraphФП.oxypGraph.SaveXaml(path);
            }
            catch (System.Exception exx)
            { }



            wTableGraph wtb = new wTableGraph();
            wtb.GraphHeight = oxypGraphФП.ActualHeight;
            wtb.GraphWidth = oxypGraphФП.ActualWidth;
            wtb.TypeDG = 15;
            wtb.PathXamlGraphFile = path;
            wtb.DateTimeProv = DateTimeProv;
            wtb.NumberRetomProv = NumberRetomProv;
            wtb.BindData(oxypGraphФП.mm.Model, "0.000 NO");
            wtb.ShowDialog();
        }
        /// <summary>
        /// Prints the plot model through OxyPlot's XPS exporter, passing NaN for width and height.
        /// </summary>
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(oxypGraphФП.mm.Model, double.NaN, double.NaN);
        }
        /// <summary>
        /// Applies the same checks and table setup as onViewTable, but calls the table window's
        /// printMenuitem_Click_Word handler instead of showing the window.
        /// </summary>
        void toWord(object sender, RoutedEventArgs e)
        {
            if (!IsVisible) return;
            if (boStart_Stop || !boStopФП) return;
            if (oxypGraphФП != null)
            {
                if (oxypGraphФП != null)
                {
                    if (oxypGraphФП.mm == null || oxypGraphФП.mm.Model == null || oxypGraphФП.mm.Model.boBusy) return;
                }
                if (oxypGraphФП != null)
                    if (oxypGraphФП.mm.Model.Series == null)
                        return;
                if ((from LS in (from t in oxypGraphФП.mm.Model.Series
                                 select ((LineSeries)t))
                     select ((LineSeries)LS).Points.Count).Sum() == 0)
                {
                    MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                    return;
                }
            }

            string path = proc.CheckCreateTmpFile("rethf64.tmp", 0, 15);
            try
            {
                oxypGraphФП.oxypGraph.SaveXaml(path);
            }
            catch (System.Exception exx)
            { }

            wTableGraph wtb = new wTableGraph();
            wtb.GraphHeight = oxypGraphФП.ActualHeight;
            wtb.GraphWidth = oxypGraphФП.ActualWidth;
            wtb.TypeDG = 15;
            wtb.PathXamlGraphFile = path;
            wtb.DateTimeProv = DateTimeProv;
            wtb.NumberRetomProv = NumberRetomProv;

            wtb.BindData(oxypGraphФП.mm.Model, "0.000 NO");
            wtb.printMenuitem_Click_Word(null, null);
        }
        /// <summary>
        /// Same as toWord, but calls printMenuitem_Click_Excel.
        /// </summary>
        void toExcel(object sender, RoutedEventArgs e)
        {
            if (!IsVisible) return;
            if (boStart_Stop || !boStopФП) return;
            if (oxypGraphФП != null)
            {
                if (oxypGraphФП != null)
                {
                    if (oxypGraphФП.mm == null || oxypGraphФП.mm.Model == null || oxypGraphФП.mm.Model.boBusy) return;
                }
                if (oxypGraphФП != null)
                    if (oxypGraphФП.mm.Model.Series == null)
                        return;
                if ((from LS in (from t in oxypGraphФП.mm.Model.Series
                                 select ((LineSeries)t))
                     select ((LineSeries)LS).Points.Count).Sum() == 0)
                {
                    MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                    return;
                }
            }
            string path = proc.CheckCreateTmpFile("rethf64.tmp", 0, 15);
            try
            {
                oxypGraphФП.oxypGraph.SaveXaml(path);
            }
            catch (System.Exception exx)
            { }
            wTableGraph wtb = new wTableGraph();
            wtb.GraphHeight = oxypGraphФП.ActualHeight;
            wtb.GraphWidth = oxypGraphФП.ActualWidth;
            wtb.TypeDG = 15;
            wtb.PathXamlGraphFile = path;
            wtb.DateTimeProv = DateTimeProv;
            wtb.NumberRetomProv = NumberRetomProv;
            wtb.BindData(oxypGraphФП.mm.Model, "0.000 NO");
            wtb.printMenuitem_Click_Excel(null, null);
        }
    }
}
