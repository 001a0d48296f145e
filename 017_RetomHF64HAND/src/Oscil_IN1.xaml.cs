/*
 * Drives an oscilloscope window for the first ADC input of a measuring block. It sends capture
 * settings and trigger parameters through the mediator with SendMsg, receives captured sample
 * arrays in ReceiveMsg and plots them on the OxyPlot model owned by ViewModelOscil_1. An accepted
 * array (message 121, command 905) starts a background thread running DoCalcAFC, which moves the
 * plotting onto the UI thread, can add an RMS value, and in cyclic mode re-arms the trigger for
 * the next capture. Shared volatile flags, chiefly _boCalcAfc and lCountCircle, gate this
 * pipeline: new data is accepted only when no plot pass is running and lCountCircle is positive,
 * and a non-positive lCountCircle makes running loops bail out. Separate test paths fill an array
 * with two noisy sines and run a block FFT with band shift and decimation on it, while marker
 * lines, scrollbar panning and XML save/load round out the window.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using OxyPlot;
using System.Windows.Media.Imaging;
using proc_func_const;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Interaction logic for winOscil_ADC1.xaml
    /// </summary>
    public partial class Ocsil_IN1 : DrvRetHF64.WindowPribor
    {
        /// <summary>
        /// Backing field is static, so this X lower bound is shared by every instance of the
        /// window; the other static backing fields below are shared the same way.
        /// </summary>
        private static double _dXmin = 0;
        /// <summary>
        /// Each setter in this group stores the value and then calls UpdateDataFrameworkElement on
        /// the matching control, so programmatic changes, such as those made while loading an XML
        /// file, reach the UI. Here the control is minX.
        /// </summary>
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                UpdateDataFrameworkElement(minX);
            }
        }
        /// <summary>
        /// Upper X bound, applied to axis 1 only when cbXmax is set.
        /// </summary>
        private static double _dXmax = 0;
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                UpdateDataFrameworkElement(maxX);
            }
        }
        /// <summary>
        /// Lower Y bound, applied to axis 0 only when cbYmin is set.
        /// </summary>
        private static double _dYmin = 0;
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                UpdateDataFrameworkElement(minY);
            }
        }
        /// <summary>
        /// Upper Y bound, applied to axis 0 only when cbYmax is set.
        /// </summary>
        private static double _dYmax = 0;
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                UpdateDataFrameworkElement(maxY);
            }
        }
        /// <summary>
        /// When true, DoCalcAFC cuts the received array down to the plotted samples and writes
        /// their RMS into the title of the first series.
        /// </summary>
        private bool _cbRMS = false;
        public bool cbRMS
        {
            get { return _cbRMS; }
            set
            {
                _cbRMS = value;
                UpdateDataFrameworkElement(cb_RMS);
            }
        }
        /// <summary>
        /// Together with cbXmax, cbYmin and cbYmax, this flag decides whether the matching bound
        /// value is fixed on its axis; when all four are false, the axes are reset to automatic
        /// range instead.
        /// </summary>
        private bool _cbXmin = false;
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                UpdateDataFrameworkElement(cb_minX);
            }
        }
        private bool _cbXmax = false;
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                UpdateDataFrameworkElement(cb_maxX);
            }
        }
        private bool _cbYmin = false;
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                UpdateDataFrameworkElement(cb_minY);
            }
        }
        private bool _cbYmax = false;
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
        /// Index of the selected input-resistance entry; Start_Stop and onRin send it, cast to
        /// byte, with command 21.
        /// </summary>
        private int _iRin = 0;
        public int iRin
        {
            get { return _iRin; }
            set
            {
                _iRin = value;
                UpdateDataFrameworkElement(cbRin);
            }
        }
        /// <summary>
        /// Index into the sampling selector; Start_Stop and onFreqSampl map it to iCountDiv as 0→8,
        /// 1→10, 2→20, 3→50, 4→100, 5→250, 6→4, 7→2, 8→1, and any other value keeps 20.
        /// </summary>
        private int _iFreqSampl = 0;
        public int iFreqSampl
        {
            get { return _iFreqSampl; }
            set
            {
                _iFreqSampl = value;
                UpdateDataFrameworkElement(cbFreqSampl);
            }
        }
        /// <summary>
        /// Range code: 1 selects the Lo toggle, 2 the Hi toggle and 3 the Mid toggle.
        /// </summary>
        private byte _iPredelU = 0;
        public byte iPredelU
        {
            get { return _iPredelU; }
            set
            {
                _iPredelU = value;
                // Unlike the other setters, this one calls onPredelU, which rewrites the three
                // toggles and turns any value other than 1, 2 or 3 into 2.
                onPredelU();
            }
        }
        /// <summary>
        /// Static divider, also used by DoCalcAFC, which turns point index X into an X value as X *
        /// iCountDiv / 50000.0.
        /// </summary>
        public static int iCountDiv { get; set; }
        /// <summary>
        /// Requested capture length; Start_Stop turns it into a point count and rewrites it when
        /// clamping changes that count.
        /// </summary>
        private static double _Tизм = 0;
        public double Tизм
        {
            get { return _Tизм; }
            set
            {
                _Tизм = value;
                UpdateDataFrameworkElement(T1);
            }
        }
        /// <summary>
        /// Point count derived in Start_Stop from Tизм and iCountDiv; the buffer length sent to the
        /// block is twice this, clamped.
        /// </summary>
        private static uint _iCountPoints = 0;
        public uint iCountPoints
        {
            get { return _iCountPoints; }
            set
            {
                _iCountPoints = value;
                UpdateDataFrameworkElement(F1);
            }
        }
        /// <summary>
        /// Written by OnAnnotation and OnPolosa; unlike the neighbouring properties, its setter
        /// refreshes no control.
        /// </summary>
        private double _dFpolosa_ = 0;
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set
            {
                _dFpolosa_ = value;
            }
        }
        /// <summary>
        /// View model created in the constructor and set as DataContext. ModelOscil uses axis 0 for
        /// Y and axis 1 for X, annotations 0 and 1 for the horizontal markers H1/H2 and annotations
        /// 2 and 3 for the vertical markers V1/V2; ModelFFT holds the FFT graphs.
        /// </summary>
        private ViewModelOscil_1 mm;
 
        /// <summary>
        /// Text of the Y distance between H1 and H2, followed by the Y-axis title; set by
        /// OnMoveLine.
        /// </summary>
        private string _dHoriz = "";
        public string dHoriz
        {
            get { return _dHoriz; }
            set
            {
                _dHoriz = value;
                UpdateDataFrameworkElement(tbdeltaH);
            }
        }
        /// <summary>
        /// Text of the X distance between V1 and V2, followed by the X-axis title.
        /// </summary>
        private string _dVert = "";
        public string dVert
        {
            get { return _dVert; }
            set
            {
                _dVert = value;
                UpdateDataFrameworkElement(tbdeltaV);
            }
        }
         
        /// <summary>
        /// Reciprocal of the V1–V2 distance formatted as a frequency; OnMoveLine shows how it is
        /// scaled.
        /// </summary>
        private string _dVert_Freq = "";
        public string dVert_Freq
        {
            get { return _dVert_Freq; }
            set
            {
                _dVert_Freq = value;
                UpdateDataFrameworkElement(tbdeltaV_Freq);
            }
        }

        private bool _boPredel;
        /// <summary>
        ///  признак наличия сигнала, превышающего максимальный диапазон измерения АЦП
        /// </summary>
        public bool boPredel
        {
            get { return _boPredel; }
            set
            {
                // Besides storing the flag, the setter shows or hides MidPredel and raises
                // property-change notification for bindings.
                _boPredel = value;
                UpdateVisibleDataFrameworkElement(MidPredel);
                NotifyPropertyChanged("boPredel");
            }
        }

        /// <summary>
        /// Delegate and thread for DoCalcAFC; a new pair is created for each accepted data array,
        /// and the fields always hold the latest one.
        /// </summary>
        private ParameterizedThreadStart ThreadStart_DoCalcAFC;
        private Thread Threa_DoCalcAFC;
        /// <summary>
        /// Static volatile busy flag. DoCalcAFC sets it on entry and clears it after the visible
        /// refresh; ReceiveMsg ignores new arrays while it is true; CalcRms and the DoCalcAFC loop
        /// abort when it turns false; CalcFFT uses it as its own running flag.
        /// </summary>
        private static volatile bool _boCalcAfc;
        /// <summary>
        /// Sample buffer filled by DoCalcSin and read by DoCalcFFT.
        /// </summary>
        private double[] arr2;
        /// <summary>
        /// Backing fields of dcmX and dcmY, the trigger distance and level used by SetParamTrigger.
        /// </summary>
        private static double _dcmX;
        private static double _dcmY;
        /// <summary>
        /// The sine and FFT worker threads are stopped cooperatively: their loops poll
        /// boStopCalcSin and boStopCalcFFT between steps.
        /// </summary>
        private Thread ThreadCalcSin;
        private volatile bool boStopCalcSin;
        private Thread ThreadCalcFFT;
        private volatile bool boStopCalcFFT;
        /// <summary>
        /// Static toggle state of the sine calculation, flipped by CalcSin.
        /// </summary>
        public static bool boCalcSin;
        /// <summary>
        /// True while the block is started through Start_Stop; onPredelU, onRin and onFreqSampl
        /// forward their changes to the block only while it is set.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// Toggle state of cyclic acquisition in AutoShot; DoCalcAFC requests the next capture
        /// after each plot only while it is true.
        /// </summary>
        private volatile bool boStart_StopCircle;
        /// <summary>
        /// Set when a capture cycle is reported ready, times out or has been plotted; Shot and
        /// AutoShot clear it before a new request.
        /// </summary>
        private volatile bool boCircleReady;
        /// <summary>
        /// DoCircleOscil runs on this thread; boStopCircleOscil ends its loop, and
        /// boStartCircleOscil lets it issue Shot once per period.
        /// </summary>
        private Thread ThreadCircleOscil;
        private volatile bool boStopCircleOscil;
        private volatile bool boStartCircleOscil;
        private volatile bool boOneShot;
        private volatile bool boMoShot;
        /// <summary>
        /// The boNoChangeValueSC* flags are raised while code moves a scrollbar itself, so
        /// sbX_ValueChanged and sbY_ValueChanged ignore that change. The boNoChangeAxis* flags are
        /// raised while code resets or zooms an axis, so ChangeXAxe and ChangeYAxe skip recomputing
        /// kX/kY and the scrollbar.
        /// </summary>
        private bool boNoChangeValueSCY;
        private bool boNoChangeValueSCX;
        private bool boNoChangeAxisY;
        private bool boNoChangeAxisX;

        /// <summary>
        /// Array sizes for the sine test; DoCalcSin passes them through proc.Make2inX and allocates
        /// arr2 with countMaxEl_2 elements.
        /// </summary>
        private int countBase;
        private int countMaxEl_1;
        private int countMaxEl_2;
        private DateTime startTime;
        /// <summary>
        /// Invariant culture used for every number written to or parsed from the XML file, so saved
        /// files do not depend on the user's locale settings.
        /// </summary>
        private readonly CultureInfo Ci;
        /// <summary>
        /// Parameter sent with command 48 whenever a capture is requested.
        /// </summary>
        private uint uiTimeWait;
        /// <summary>
        /// Capture permission counter: -1 after construction, 1 for a single shot, long.MaxValue in
        /// cyclic mode and long.MinValue after a stop. ReceiveMsg starts plotting only when it is
        /// positive, and the plot and RMS loops return as soon as it is zero or below, which is how
        /// stopping cancels a plot in progress.
        /// </summary>
        private long lCountCircle;
        /// <summary>
        /// Ratio of visible Y span to data Y span, where 1 means the whole data range is in view;
        /// sbY_ValueChanged uses it to size the window placed around the scrollbar value. kX does
        /// the same for the X axis.
        /// </summary>
        private double kY;
        private double kX;
        
        /// <summary>
        /// Recomputes the marker distance texts after a marker is dragged or moved by code, which
        /// calls it with null arguments. Each half runs only when its annotations exist, so with
        /// fewer than four annotations the vertical texts keep their previous values.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 0))
            {
                // Annotations are cast to LineAnnotation, so the model must hold line annotations
                // at these indices.
                LineAnnotation a1 = (LineAnnotation)mm.ModelOscil.Annotations[0];
                Console.WriteLine("Позиция H1 =  " + a1.Text);
                if (mm.ModelOscil.Annotations.Count > 1)
                {
                    LineAnnotation a2 = (LineAnnotation)mm.ModelOscil.Annotations[1];
                    Console.WriteLine("Позиция H2=  " + a2.Text);
                    if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 0))
                    {
                        // The difference is absolute, so marker order does not matter: H1 at 3.5
                        // and H2 at 1.25 give "2.250" followed by the Y-axis title.
                        dHoriz = string.Format("{0:0.000} {1}", Math.Abs(a1.Y - a2.Y), mm.ModelOscil.Axes[0].Title);
                        Console.WriteLine("дельта H H1 H2=  " + dHoriz);
                    }
                }
            }

            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 2))
            {
                LineAnnotation v1 = (LineAnnotation)mm.ModelOscil.Annotations[2];
                Console.WriteLine("Позиция V1 =  " + v1.Text);
                if (mm.ModelOscil.Annotations.Count > 3)
                {
                    LineAnnotation v2 = (LineAnnotation)mm.ModelOscil.Annotations[3];
                    Console.WriteLine("Позиция V2=  " + v2.Text);
                    // The V1–V2 texts need the X axis at index 1, so more than one axis must
                    // exist.
                    if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
                    {
                        dVert = string.Format("{0:0.000} {1}", Math.Abs(v1.X - v2.X), mm.ModelOscil.Axes[1].Title);
                        Console.WriteLine("дельта V V1 V2=  " + dVert);
                        try
                        {
                            // Scales the X difference by 0.001 and takes the reciprocal: V1 at 1
                            // and V2 at 3 give 1/(2·0.001) = 500, shown as "500.0 Гц". Double
                            // division by zero does not throw, so coincident markers give an
                            // infinite value instead of reaching the catch.
                            double t1 = 1 / (Math.Abs(v1.X - v2.X) * 0.001);
                            dVert_Freq = string.Format("{0:0.0 Гц}", t1);
                        }
                        catch (Exception e1)
                        {
                            Console.WriteLine(e1);
                            dVert_Freq = "";
                        }
                    }
                }
            }
            // Marks the mouse event as handled when one was passed; calls from code pass null and
            // skip this.
            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// получив сообщение о применении нового диапазона, восстанавливает аннотации и границы 
        /// затем заставляет виджет построить график
        /// </summary>
        public override bool AfterLoadXmlFileGraph()
        {
            // Restores the view after a load or a stop. The base step runs first, OnAnnotation
            // then recomputes the crossing width, the axes are freed, the flagged bounds are
            // fixed, the plot is refreshed, and the markers, kX/kY and scrollbars are rebuilt.
            // LoadGraphFromFile_Click, Start_Stop and AutoShot call it.
            base.AfterLoadXmlFileGraph();

            OnAnnotation(null, null);

            
            #region границы max,min
            // Setting Minimum and Maximum to NaN lets OxyPlot take the range from the data again;
            // this clears bounds left by an earlier load before the flags below reapply them.
            if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
            {
                mm.ModelOscil.Axes[0].Maximum = double.NaN;
                mm.ModelOscil.Axes[0].Minimum = double.NaN;
                mm.ModelOscil.Axes[1].Maximum = double.NaN;
                mm.ModelOscil.Axes[1].Minimum = double.NaN;
            }
            // With no bound flag set, all axes go back to automatic range; otherwise only the
            // flagged bounds are fixed and the other sides stay automatic.
            if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))
            {
                oxypGraphOscil.ResetAllAxes();
            }
            else
            {
                if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
                {
                    if (cbYmax)
                        mm.ModelOscil.Axes[0].Maximum = dYmax;
                    if (cbYmin)
                        mm.ModelOscil.Axes[0].Minimum = dYmin;

                    if (cbXmax)
                        mm.ModelOscil.Axes[1].Maximum = dXmax;
                    if (cbXmin)
                        mm.ModelOscil.Axes[1].Minimum = dXmin;
                }
            }
            #endregion
            // The true argument makes OxyPlot rebuild its data before drawing, so points added
            // meanwhile show up.
            oxypGraphOscil.RefreshPlot(true);
            // Recomputes kY/kX and the scrollbars for the new ranges and pulls markers that are
            // now out of view back in.
            ChangeYAxe(null, null);
            ChangeXAxe(null, null);

            // Finishes by auto-scaling both axes from the data, which also sets kX and kY to 1 and
            // recentres both scrollbars.
            OnAutoMashtabX(null, null);
            OnAutoMashtabY(null, null);
            return true;
        }


        /// <summary>
        /// Конструктор класса Осциллограмма
        /// </summary>
        /// <param name="Mediator">коорд центр</param>
        public Ocsil_IN1(GroupMediator Mediator = null)
        {
            // Buffer sizes for the sine test, adjusted again by DoCalcSin before use.
            countBase = 65536;
            countMaxEl_1 = 2097152;
            countMaxEl_2 = 4194304;

            startTime = DateTime.Now;
            Ci = CultureInfo.InvariantCulture;

            uiTimeWait = 50;
            lCountCircle = -1;

            kY = 1;
            kX = 1;

            // In any program mode other than 3, the constructor stops here, before
            // InitializeComponent and before mm is created, so the window then has no controls or
            // view model. CheckProgStart and ReceiveMsg apply the same mode test.
            if (proc.iTypeStartProg != 3)
                return;

            RTR = 14;

            // Index 0 maps to divider 8 in Start_Stop.
            iFreqSampl = 0;
            //пределы графика
            iCountDiv = 20;

            // Initial point count and capture length; Start_Stop recomputes iCountPoints from Tизм
            // before anything is sent, so 1024 is only the first value shown.
            iCountPoints = 1024;
            Tизм = 0.0001;

            iRin = 0;

            // The bounds are assigned twice; only the later values 0..512 and -4096..4096 remain.
            dXmin = 100000;
            dXmax = 110000;
            dXmin = 0;
            dXmax = 512;
            dYmin = -4096;
            dYmax = 4096;

            //значения по умолчанию
            dA1 = 2;
            // Defaults for the sine test: amplitudes 2 and 20, frequencies dF1 and dF2, and the
            // centre frequency dFc that DoCalcFFT uses to choose the band it keeps.
            dA2 = 20;
            dF1 = 100000;
            dF2 = 105000;
            dFc = 100000;

            // Warning text handed to the base class, shown when the window is closed during a
            // running check.
            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";
            InitializeComponent();
            // Gives the base class the connection indicator control of this window.
            lbRetomHFConnect = lpRetomHFConnect;

            // Creates the plot models and binds the window to them; every later access to mm in
            // the constructor depends on this line.
            DataContext = mm = new ViewModelOscil_1();
            boPredel = false;
            // Starts on range 2, which onPredelU shows as the Hi toggle.
            iPredelU = 2;

            // Wherever sample_rate becomes a rate it is multiplied by 1000, so 2500 stands for
            // 2,500,000 samples per unit of time in DoCalcSin and DoCalcFFT.
            sample_rate = 2500;

            mediator = Mediator;
            // Subscribes ReceiveMsg to the mediator; without a mediator, the window receives no
            // data arrays, progress or status messages.
            if (mediator != null)
            {
                mediator.SignOnMsg(this.ReceiveMsg);
            }

            // Labels each marker with its current position followed by the axis title and hooks
            // dragging to OnMoveLine. The axis change handlers are attached only when at least one
            // annotation exists.
            if ((mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 0))
            {
                // Y-axis changes, whether from zooming, panning or a reset, go to ChangeYAxe.
                mm.ModelOscil.Axes[0].AxisChanged += ChangeYAxe;

                (mm.ModelOscil.Annotations[0]).Text = string.Format("H1 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[0].Title)));
                ((LineAnnotation)mm.ModelOscil.Annotations[0]).MouseMove += OnMoveLine;
                if (mm.ModelOscil.Annotations.Count > 1)
                {
                    (mm.ModelOscil.Annotations[1]).Text = string.Format("H2 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[1]).Y.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[0].Title)));
                    ((LineAnnotation)mm.ModelOscil.Annotations[1]).MouseMove += OnMoveLine;
                }

                // X-axis changes go to ChangeXAxe; V1 and V2 are set up only when more than two
                // and more than three annotations exist.
                mm.ModelOscil.Axes[1].AxisChanged += ChangeXAxe;
                if (mm.ModelOscil.Annotations.Count > 2)
                {
                    (mm.ModelOscil.Annotations[2]).Text = string.Format("V1 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[2]).X.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[1].Title)));
                    ((LineAnnotation)mm.ModelOscil.Annotations[2]).MouseMove += OnMoveLine;
                }
                if (mm.ModelOscil.Annotations.Count > 3)
                {
                    (mm.ModelOscil.Annotations[3]).Text = string.Format("V2 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[3]).X.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[1].Title)));
                    ((LineAnnotation)mm.ModelOscil.Annotations[3]).MouseMove += OnMoveLine;
                }
            }
        }
        
        /// <summary>
        /// Callback на смену диапазона по Y
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы доп. информации</param>
        private void ChangeYAxe(object sender, AxisChangedEventArgs e)
        {
            // Runs on every Y-axis change and on direct calls. Unless the change came from code
            // that raised boNoChangeAxisY, it recomputes kY and realigns sbY; then any horizontal
            // marker outside the visible range is pulled back into it.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 0))
            {
                if (!boNoChangeAxisY)
                {
                    var axe = mm.ModelOscil.Axes[0];
                    // kY is visible span over data span: data from -100 to 100 shown as -50..50
                    // gives kY = 100/200 = 0.5.
                    double z = axe.ActualMaximum - axe.ActualMinimum;
                    double ymin = axe.DataMinimum;
                    double ymax = axe.DataMaximum;

                    try
                    {
                        // proc.CheckZero guards the divisor with 1e-6 for a zero or tiny data
                        // span, and any exception falls back to kY = 1.
                        kY = z / proc.CheckZero(ymax - ymin, 1e-6);
                    }
                    catch (Exception) { kY = 1; }
                    // Raising boNoChangeValueSCY keeps sbY_ValueChanged from treating this code
                    // move as a user scroll, which would reset the axis and call back into this
                    // method.
                    boNoChangeValueSCY = true;
                    SetSb(sbY, axe, sbY.Value);
                    boNoChangeValueSCY = false;
                }
                // H1 outside the visible Y range moves to its middle, for example to 25 for a
                // range of -50..100, and its label and the distance texts are refreshed.
                if ((((LineAnnotation)mm.ModelOscil.Annotations[0]).Y > mm.ModelOscil.Axes[0].ActualMaximum) ||
                        (((LineAnnotation)mm.ModelOscil.Annotations[0]).Y < mm.ModelOscil.Axes[0].ActualMinimum))
                {
                    ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y = (mm.ModelOscil.Axes[0].ActualMaximum + mm.ModelOscil.Axes[0].ActualMinimum) / 2;
                    (mm.ModelOscil.Annotations[0]).Text = string.Format("H1 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[0].Title)));
                    OnMoveLine(null, null);
                }
                if (mm.ModelOscil.Annotations.Count > 1)
                {
                    // H2 outside the range is put on H1, which is already inside, so the H1–H2
                    // distance then reads zero.
                    if ((((LineAnnotation)mm.ModelOscil.Annotations[1]).Y > mm.ModelOscil.Axes[0].ActualMaximum) ||
                            (((LineAnnotation)mm.ModelOscil.Annotations[1]).Y < mm.ModelOscil.Axes[0].ActualMinimum))
                    {
                        ((LineAnnotation)mm.ModelOscil.Annotations[1]).Y = ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y;
                        (mm.ModelOscil.Annotations[1]).Text = string.Format("H2 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[0].Title)));
                        OnMoveLine(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Callback на смену диапазона по X
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы доп. информации</param>
        private void ChangeXAxe(object sender, AxisChangedEventArgs e)
        {
            // X counterpart of ChangeYAxe, working on axis 1, V1/V2 and kX. It needs more than two
            // annotations to run at all, so without vertical markers kX and sbX are not updated
            // here.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 2))
            {
                var axe = mm.ModelOscil.Axes[1];

                if (!boNoChangeAxisX)
                {
                    double z = axe.ActualMaximum - axe.ActualMinimum;
                    double ymin = axe.DataMinimum;
                    double ymax = axe.DataMaximum;

                    try
                    {
                        kX = z / proc.CheckZero(ymax - ymin, 1e-6);
                    }
                    catch (Exception) { kX = 1; }
                    boNoChangeValueSCX = true;
                    SetSb(sbX, axe, sbX.Value);
                    boNoChangeValueSCX = false;
                }
                if ((((LineAnnotation)mm.ModelOscil.Annotations[2]).X > mm.ModelOscil.Axes[1].ActualMaximum) ||
                        (((LineAnnotation)mm.ModelOscil.Annotations[2]).X < mm.ModelOscil.Axes[1].ActualMinimum))
                {
                    ((LineAnnotation)mm.ModelOscil.Annotations[2]).X = (mm.ModelOscil.Axes[1].ActualMaximum + mm.ModelOscil.Axes[1].ActualMinimum) / 2;
                    (mm.ModelOscil.Annotations[2]).Text = string.Format("V1 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[2]).X.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[1].Title)));
                    OnMoveLine(null, null);
                }
                if (mm.ModelOscil.Annotations.Count > 3)
                {
                    if ((((LineAnnotation)mm.ModelOscil.Annotations[3]).X > mm.ModelOscil.Axes[1].ActualMaximum) ||
                            (((LineAnnotation)mm.ModelOscil.Annotations[3]).X < mm.ModelOscil.Axes[1].ActualMinimum))
                    {
                        ((LineAnnotation)mm.ModelOscil.Annotations[3]).X = ((LineAnnotation)mm.ModelOscil.Annotations[2]).X;
                        (mm.ModelOscil.Annotations[3]).Text = string.Format("V2 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[3]).X.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[1].Title)));
                        OnMoveLine(null, null);
                    }
                }
            }
        }

        #region callback на сообщения

        /// <summary>
        ///  callback на отображение колличества вертикальных полос
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы доп. информации</param>
        private void OnPolosa(object sender, EventArgs e)
        {
            // Copies the view model's dddd value into dFpolosa without further checks.
            if (mm != null)
            {
                dFpolosa = mm.dddd;
            }
        }

        /// <summary>
        ///  callback при перерисовке аннотаций, запоминает кол-во доп. полос 
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы доп. информации</param>
        private void OnAnnotation(object sender, EventArgs e)
        {
            // Measures where the plotted curve crosses the H1 level. It picks a series, walks its
            // consecutive point pairs and collects the intersections of each segment with a
            // horizontal segment at H1's Y that spans the visible X range. Any exception is
            // swallowed and leaves dFpolosa unchanged.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Series != null) && (mm.ModelOscil.Series.Count > 0))
            {
                try
                {
                    LineSeries b = (LineSeries)mm.ModelOscil.Series[0];

                    // Picks the first series that has points and a title other than the empty
                    // string; if none qualifies, b ends on the last series.
                    for (int i = 0; i < mm.ModelOscil.Series.Count; i++)
                    {
                        b = (LineSeries)mm.ModelOscil.Series[i];
                        if ((b.Points.Count > 0) && (b.Title != string.Empty))
                            break;
                    }

                    if ((b.Points.Count > 0) && (mm.ModelOscil.Axes.Count > 1))
                    {
                        // ScreenPoint serves here only as an (X, Y) pair of data coordinates, not
                        // screen pixels.
                        ScreenPoint sp_old = new ScreenPoint(b.Points[0].X, b.Points[0].Y);

                        if ((mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 0))
                        {
                            ScreenPoint l = new ScreenPoint(mm.ModelOscil.Axes[1].ActualMinimum, ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y);
                            ScreenPoint h = new ScreenPoint(mm.ModelOscil.Axes[1].ActualMaximum, ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y);

                            List<ScreenPoint> l_ScreenPoint = new List<ScreenPoint>();

                            ScreenPoint sp_now;
                            for (int i = 1; i < b.Points.Count; i++)
                            {
                                sp_now = new ScreenPoint(b.Points[i].X, b.Points[i].Y);
                                ScreenPoint spt;
                                // proc.Crossing decides whether the segment from the previous to
                                // the current point meets the H1 segment, and returns the meeting
                                // point in spt.
                                if (proc.Crossing(sp_old, sp_now, l, h, out spt))
                                {
                                    l_ScreenPoint.Add(spt);
                                }

                                sp_old = sp_now;
                            }
                            if (l_ScreenPoint.Count > 1)
                            {
                                // Crossings are collected in point order, so crossings at X = 0.4,
                                // 1.1 and 2.4 give 2.0; with fewer than two crossings the result
                                // is double.MinValue.
                                dFpolosa = l_ScreenPoint[l_ScreenPoint.Count - 1].X - l_ScreenPoint[0].X;
                            }
                            else
                            {
                                dFpolosa = double.MinValue;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region подсчёт RMS
        /// <summary>
        /// Returns the root mean square of the leading samples of Data and shows progress in two
        /// halves. Empty input gives double.MinValue; cancellation, meaning _boCalcAfc is false or
        /// lCountCircle is not positive, hides the progress panel and returns 0.
        /// </summary>
        private double CalcRms(double[] Data)
        {
            if (Data.Length == 0)
                return double.MinValue;

            // It runs on the UI thread from DoCalcAFC, so the panel is shown and proc.DoEvents is
            // called before the loops begin.
            spPercentRMS.Visibility = Visibility.Visible;
            proc.UpdateVisibleDataFrameworkElement(spPercentRMS);
            proc.DoEvents(true);
            int jj1 = 0;
            double r1 = 0;
            double sum = 0;

            // r2 is twice the length because each sample is visited once in each pass. With 1000
            // samples, sample 500 of the first pass shows 25%, and sample 500 of the second pass
            // shows 100·(0.5 + 500/2000) = 75%.
            double r2 = Data.Length * 2;

            sum = 0;
            foreach (double x1 in Data)
            {
                if (!_boCalcAfc || (lCountCircle <= 0))
                {
                    spPercentRMS.Visibility = Visibility.Collapsed;
                    proc.UpdateVisibleDataFrameworkElement(spPercentRMS);
                    return 0;
                }
                // Scanning stops at the first sample whose magnitude exceeds 5000, so only the
                // samples before it count. The same limit ends the plot loop in DoCalcAFC, so both
                // work on the same prefix.
                if (Math.Abs(x1) > 5E3)
                    break;

                sum += x1;
                jj1++;
                PercentDataRMS.Value = 100.0 * jj1 / r2;
                proc.UpdateVisibleDataFrameworkElement(PercentDataRMS);
            }
            // If the very first sample is over the limit, nothing is counted and the result is
            // double.MinValue.
            if (jj1 == 0)
                return double.MinValue;
            sum = sum / jj1;
            jj1 = 0;

            foreach (double x1 in Data)
            {
                if (!_boCalcAfc || (lCountCircle <= 0))
                {
                    spPercentRMS.Visibility = Visibility.Collapsed;
                    proc.UpdateVisibleDataFrameworkElement(spPercentRMS);
                    return 0;
                }
                if (Math.Abs(x1) > 5E3)
                    break;
                double t1 = x1;
                // Squares the raw sample values: samples 3 and -4 give sqrt((9 + 16)/2) ≈ 3.536.
                r1 += t1 * t1;
                jj1++;

                PercentDataRMS.Value = 100.0 * (0.5 + (jj1 / r2));
                proc.UpdateVisibleDataFrameworkElement(PercentDataRMS);

            }
            if (jj1 == 0)
                return double.MinValue;
            r1 = Math.Sqrt(r1 / jj1);
            spPercentRMS.Visibility = Visibility.Collapsed;
            proc.UpdateVisibleDataFrameworkElement(spPercentRMS);
            proc.DoEvents(true);
            return r1;
        }
        #endregion

        #region CallBack для закрытия и выгрузки окна

        /// <summary>
        /// Проверяет режим запуска программы
        /// </summary>
        /// <returns>true, если программа запущена в режиме осциллограммы</returns>
        public override bool CheckProgStart()
        {
            // Mode 3 is the value the constructor and ReceiveMsg require before doing any work.
            return (proc.iTypeStartProg == 3);

        }

        /// <summary>
        /// Функция опрашивает состояние блока и ставит состояние предела измерения
        /// </summary>        
        private void CheckPredel()
        {
            // Reads the block's current information from the driver and asks its parameter object
            // whether input 1 is over range. The two further checks are called, but their results
            // are not kept here; without a driver the state stays false.
            bool ADC1_3Predel = false;
            if (drv != null)
            {
                proc_func_const.RetomInformation Ri = ((DrvRetHF64.CDrvRetom)drv).GetRI();

                DrvRetHF64.RetomHF64_Parameters rhp = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                if (rhp != null)
                {
                    
                    ADC1_3Predel = rhp.ChecADC1_3Predel(Ri);

                    rhp.ChecADC2_3Predel_Uнч(Ri);
                    rhp.ChecADC2_2Predel_Uвч(Ri);

                }

            }
            // Invoke waits until the UI thread has applied the result. Without overrange, range 3
            // drops back to 2, so the Mid toggle stays selected only while boPredel is true.
            Dispatcher.Invoke(new Action(() => 
            {
                boPredel = ADC1_3Predel;
                if ((!boPredel) && (iPredelU == 3))
                    iPredelU = 2;
            }));
        }
        #endregion

      
        #region Thread часть
        /// <summary>
        /// Вычисление Изменения параметров, поточное
        /// </summary>
        /// <param name="Param"></param>
        public void DoCalcAFC(object Param)
        {
            // Worker body started for each accepted data array. Its work runs in Dispatcher.Invoke
            // blocks on the UI thread: plot the samples; set axis bounds and the RMS title;
            // refresh and clear the busy flag; in cyclic mode, request the next capture. The
            // thread itself only waits between these steps.
            double[] Arr = (double[])Param;

           // X is shared by the Invoke blocks: after the plot loop it holds the number of samples
           // added, which the RMS step uses to cut the array.
           int X = 0;
            Dispatcher.Invoke(new Action(() =>
            {
                // Marking busy here makes ReceiveMsg refuse further arrays until the third block
                // clears the flag; since the flag was just set, the test below in effect checks
                // only lCountCircle.
                _boCalcAfc = true;

                // A return inside the delegate leaves only this Invoke block; the method goes on
                // to the later blocks, which test the same condition again.
                if ((!_boCalcAfc) || (lCountCircle <= 0))
                    return;

                spPercentGraph.Visibility = Visibility.Visible;
                proc.UpdateVisibleDataFrameworkElement(spPercentGraph);
                proc.DoEvents(true);

                for (X = 0; X < Arr.Length; X++)
                {
                    if ((!_boCalcAfc) || (lCountCircle <= 0))
                    {
                        spPercentGraph.Visibility = Visibility.Collapsed;
                        return;
                    }

                    double x;
                    // A sample beyond ±5000 ends the plot, and it and all samples after it are
                    // dropped.
                    if (Math.Abs(x = Arr[X]) > 5E3)
                        break;

                    // Converts sample index to X value: with iCountDiv 20, index 250 maps to
                    // 250·20/50000 = 0.1.
                    double t = X * iCountDiv / 50000.0;
                    PercentDataGraph.Value = 100.0 * X / Arr.Length;
                    proc.UpdateVisibleDataFrameworkElement(PercentDataGraph);

                    // Points go one by one into series 0, with the progress bar updated per point.
                    AddPointToOscil(t, x);
                }
                spPercentGraph.Visibility = Visibility.Collapsed;
                proc.UpdateVisibleDataFrameworkElement(spPercentGraph);
                proc.DoEvents(true);
            }));

            Dispatcher.Invoke(new Action(() =>
            {
                #region границы max,min
                // Frees the axes except the X minimum, which is pinned at 0 so the trace starts at
                // the left edge; the flagged user bounds then override.
                if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
                {
                    mm.ModelOscil.Axes[0].Maximum = double.NaN;
                    mm.ModelOscil.Axes[0].Minimum = double.NaN;
                    mm.ModelOscil.Axes[1].Maximum = double.NaN;
                    mm.ModelOscil.Axes[1].Minimum = 0;
                }
                if ((!_boCalcAfc) || (lCountCircle <= 0))
                {
                    spPercentGraph.Visibility = Visibility.Collapsed;
                    return;
                }

                if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))
                {
                    oxypGraphOscil.ResetAllAxes();
                }
                else
                {
                    if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
                    {
                        if (cbYmax)
                            mm.ModelOscil.Axes[0].Maximum = dYmax;
                        if (cbYmin)
                            mm.ModelOscil.Axes[0].Minimum = dYmin;

                        if (cbXmax)
                            mm.ModelOscil.Axes[1].Maximum = dXmax;
                        if (cbXmin)
                            mm.ModelOscil.Axes[1].Minimum = dXmin;
                    }
                }
                #endregion
                try
                {
                    if (cbRMS)
                    {
                        // Array.Resize binds a new, shorter array to the local Arr, so the RMS
                        // covers exactly the samples that were plotted.
                        Array.Resize(ref Arr, X);
                    }
                    if ((!_boCalcAfc) || (lCountCircle <= 0))
                        return;
                    if (cbRMS)
                    {
                        double d = CalcRms(Arr);
                        // The RMS appears in the legend as the first series title, and with RMS
                        // off the title is cleared; exceptions in this block are only written to
                        // the console.
                        if ((mm.ModelOscil.Axes.Count > 0) && (mm.ModelOscil.Series.Count > 0))
                            ((LineSeries)mm.ModelOscil.Series[0]).Title = string.Format("RMS {0:0.000} {1}", d, mm.ModelOscil.Axes[0].Title);
                    }
                    else
                    {
                        if ((mm.ModelOscil.Axes.Count > 0) && (mm.ModelOscil.Series.Count > 0))
                            ((LineSeries)mm.ModelOscil.Series[0]).Title = string.Empty;
                    }



                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }));
            // Short pause through proc.ThreadSleep between filling the series and the visible
            // refresh.
            proc.ThreadSleep(100, 20, false);
            proc.DoEvents(true);
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    LineSeries ls1 = (LineSeries)mm.ModelOscil.Series[0];

                    spGraph.Visibility = Visibility.Visible;
                    proc.UpdateVisibleDataFrameworkElement(spGraph);

                    // Tracker interpolation is off during the refresh and back on afterwards, as
                    // in AddPointToOscil.
                    ls1.CanTrackerInterpolatePoints = false;
                    oxypGraphOscil.RefreshPlot(true);
                    ls1.CanTrackerInterpolatePoints = true;
                    proc.DoEvents(true);
                    proc.ThreadSleep(100, 20, false);
                    spGraph.Visibility = Visibility.Collapsed;
                    proc.UpdateVisibleDataFrameworkElement(spGraph);

                    // Until this line runs, ReceiveMsg rejects every new array.
                    boCircleReady = true;
                    _boCalcAfc = false;

                }));

                #region поток опроса работал ,надо восстановить
                Dispatcher.Invoke(new Action(() =>
                {
                    // In cyclic mode, the next capture is requested right after the plot.
                    // Resetting startTime makes the 2.5 s timer in DoCircleOscil count from now.
                    if (boStart_StopCircle)
                    {
                        SetParamTrigger();
                        SendMsg(20, 48, uiTimeWait);
                    }

                    startTime = DateTime.Now;
                }));


                #endregion

            }

        }
        #endregion

        #region ReceiveMsg
        /// <summary>
        /// Receive для получения сообщений
        /// </summary>
        /// <param name="message">код сообщения</param>
        /// <param name="command">код команды</param>
        /// <param name="oParam1"></param>
        /// <param name="oParam2"></param>
        /// <param name="oParam3"></param>
        /// <param name="oParam4"></param>
        /// <param name="oParam5"></param>
        /// <param name="oParam6"></param>
        public override void ReceiveMsg(long message, long command, object oParam1, 
                                        object oParam2, object oParam3 = null, object oParam4 = null, 
                                        object oParam5 = null, object oParam6 = null)
        {
            // The base handler is called here, so it sees every message once.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // All handling below requires program mode 3, as the constructor does.
            if (proc.iTypeStartProg != 3)
                return;
            
            // Message 10001 with command 100 triggers a range check against the block's state.
            if ((message == 10001) && (command == 100))
            {
                CheckPredel();
            }

            if (message == 121)
            {
                switch (command)
                {
                    // Every case in this switch does nothing while the window is hidden. Command
                    // 50 marks the cycle ready, restarts the polling timer and replies with
                    // command 49.
                    case 50:
                        {
                            if (IsVisible)
                            {

                                boCircleReady = true;
                                startTime = DateTime.Now;
                                SendMsg(20, 49);
                            }
                            break;
                        }
                    // Command 84 posts a timeout note to the message log without waiting and marks
                    // the cycle ready.
                    case 84:
                        {
                            if (IsVisible)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.SendMsg(10001, 1, "Timeout осцилл");
                                }));
                                boCircleReady = true;
                            }
                            break;
                        }
                    case 905:
                        {
                            //если приняли данные, стартуем поток построения
                            if (IsVisible)
                            {
                                // An array is accepted only when no plot is running and
                                // lCountCircle is positive; the TypeCode test rejects primitives
                                // and strings, and DoCalcAFC casts the object to double[]. Arrays
                                // that arrive while busy are dropped, not queued.
                                if ((oParam1 != null) && (!_boCalcAfc) && (lCountCircle > 0) && (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object))
                                {
                                    if (!_boCalcAfc)
                                    {
                                        // The previous trace is emptied before the worker starts,
                                        // so new points are not appended to it.
                                        ClearPointsOscil();
                                        ThreadStart_DoCalcAFC = new ParameterizedThreadStart(DoCalcAFC);
                                        Threa_DoCalcAFC = new Thread(ThreadStart_DoCalcAFC);
                                        // Marked as background, so this thread does not keep the
                                        // process alive on exit.
                                        Threa_DoCalcAFC.IsBackground = true;
                                        Threa_DoCalcAFC.Start(oParam1);
                                    }

                                }
                            }
                            break;
                        }
                    case 129:
                        {
                            if (IsVisible)
                            {
                                // Command 129 carries a completion percentage as a double:
                                // negative values are ignored, and anything above 99.99 hides the
                                // progress panel.
                                if ((oParam1 != null) && (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Double))
                                {
                                    double dPer = (double)oParam1;
                                    if (dPer >= 0)
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (dPer > 99.99)
                                            {
                                                spPercent.Visibility = Visibility.Collapsed;
                                            }
                                            else
                                            {
                                                spPercent.Visibility = Visibility.Visible;
                                                PercentData.Value = dPer;
                                            }
                                            proc.UpdateVisibleDataFrameworkElement(spPercent);

                                        }));
                                        // The bar control is refreshed after the Invoke has set
                                        // its value.
                                        proc.UpdateDataFrameworkElement(PercentData);
                                    }
                                }

                            }
                            break;
                        }

                }
            }
        }

        #endregion

        #region Добавление/Удаление/Проверки точек

        /// <summary>
        /// добавление точки
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        public int AddPointToOscil(double X, double Y)
        {
            // Appends to series 0 only and returns 0 on success, or -1 when the model is not
            // available.
            if (AssertOscil())
            {
                LineSeries ls = (LineSeries)mm.ModelOscil.Series[0];
                // Tracker interpolation is switched off while the point is added and switched back
                // on right after.
                ls.CanTrackerInterpolatePoints = false;
                ls.Points.Add(new DataPoint(X, Y));
                ls.CanTrackerInterpolatePoints = true;
                return 0;
            }
            return (-1);
        }

        /// <summary>
        ///  Проверка массива осциллограмм
        /// </summary>
        /// <returns>false - ошибка</returns>
        public bool AssertOscil()
        {
            // Checks the view model, plot model, series list and series 0 in that order; the &&
            // chain stops at the first null.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Series != null) && (mm.ModelOscil.Series[0] != null))
            {

                return (true);
            }
            return (false);
        }

        /// <summary>
        /// добавление одной точки в любую осциллограмму
        /// </summary>
        /// <param name="X">координата в массиве</param>
        /// <param name="Y">занчение</param>
        /// <param name="i">номер</param>
        /// <returns>-1 - ошибка</returns>
        public int AddPointToOscil_(double X, double Y, int i)
        {
            // LoadXmlFileGraph uses this to refill a series by index; the count test in
            // AssertOscil_ makes an index past the end return -1.
            if (AssertOscil_(i))
            {
                ((LineSeries)mm.ModelOscil.Series[i]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return (-1);
        }

        /// <summary>
        /// Проверка массива осциллограмм
        /// </summary>
        /// <param name="i">номер</param>
        /// <returns>возвращает false если ошибка</returns>
        public bool AssertOscil_(int i)
        {
            // Valid when i is below Series.Count and that series is not null.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Series != null) && (mm.ModelOscil.Series.Count > i) && (mm.ModelOscil.Series[i] != null))
            {

                return (true);
            }
            return (false);
        }



        /// <summary>
        /// очищаем одну осциллограмму
        /// </summary>
        /// <returns></returns>
        public int ClearPointsOscil()
        {
            // Once series 0 is present, every series is cleared, not only the first.
            if (AssertOscil())
            {
                ClearPointsOscilAll();
                return 0;
            }
            return (-1);
        }

        /// <summary>
        /// очищаем любую осциллограмму
        /// </summary>
        /// <param name="i">номер</param>
        /// <returns></returns>
        public int ClearPointsOscil_(int i)
        {
            if (AssertOscil_(i))
            {
                ((LineSeries)mm.ModelOscil.Series[i]).Points.Clear();
                return 0;
            }
            return (-1);
        }

        /// <summary>
        /// очищаем все осциллограммы за один раз
        /// </summary>
        /// <returns></returns>
        public int ClearPointsOscilAll()
        {
            // Returns 0 in every case, even when there is no model.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Series != null))
            {
                for (int i = 0; i < mm.ModelOscil.Series.Count; i++)
                {
                    ClearPointsOscil_(i);
                }
            }
            return (0);
        }

        /// <summary>
        /// добавление точки в график БПФ
        /// </summary>
        /// <param name="iNumGraph">номер графика, начиная с 1</param>
        /// <param name="F">частота</param>
        /// <param name="A">амплитуда</param>
        /// <returns>-1 - ошибка</returns>
        public int AddPointToFFT(int iNumGraph, double F, double A)
        {
            // iNumGraph counts from 1: graph 1 writes to ModelFFT.Series[0], and a number past the
            // series count returns -1.
            if (AssertFFT(iNumGraph - 1))
            {
                ((LineSeries)mm.ModelFFT.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
                return 0;
            }
            return (-1);
        }

        /// <summary>
        /// очищаем все графики БПФ
        /// </summary>
        /// <returns>-1 - ни один график не очищен</returns>
        public int ClearPointsFFT()
        {
            // Returns 0 when at least one FFT series was cleared, and -1 otherwise, including for
            // an empty series list.
            int iRet = -1;
            for (int i = 0; i < mm.ModelFFT.Series.Count; i++)
            {
                if (AssertFFT(i))
                {
                    ((LineSeries)mm.ModelFFT.Series[i]).Points.Clear();
                    iRet = 0;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Проверка массива графиков БПФ
        /// </summary>
        /// <param name="iSeries">номер</param>
        /// <returns>возвращает false если ошибка</returns>
        public bool AssertFFT(int iSeries)
        {
            // Same chain of tests as AssertOscil_, applied to the FFT model.
            if ((mm != null) && (mm.ModelFFT != null) && (mm.ModelFFT.Series != null) && (mm.ModelFFT.Series.Count > iSeries) && (mm.ModelFFT.Series[iSeries] != null))
            {
                return (true);
            }
            return (false);
        }
    #endregion

        #region расчёт синусоиды и БПФ

        /// <summary>
        /// Static sine-test parameters shared by all instances; dF1 and dF2 are also written to and
        /// read from the XML file.
        /// </summary>
        public static double dA1 { get; set; }
        public static double dF1 { get; set; }
        public static double dA2 { get; set; }
        public static double dF2 { get; set; }
        public static double dFc { get; set; }
        public static double sample_rate { get; set; }

        /// <summary>
        /// Trigger distance entered in the window; SetParamTrigger truncates it to uint.
        /// </summary>
        public double dcmX
        {
            get { return _dcmX; }
            set
            {
                _dcmX = value;
                UpdateDataFrameworkElement(cmX);
            }
        }

        /// <summary>
        /// Trigger level; SetParamTrigger either truncates it or, with correction on, turns it into
        /// a raw code.
        /// </summary>
        public double dcmY
        {
            get { return _dcmY; }
            set
            {
                _dcmY = value;
                UpdateDataFrameworkElement(cmY);
            }
        }

        /// <summary>
        /// Заполнение массива суммой двух синусоид с шумом, поточное
        /// </summary>
        public void DoCalcSin()
        {
            // Worker body for the sine test. It sizes the buffers, fills arr2 while polling
            // boStopCalcSin, posts progress at 25, 50 and 75 percent, and after a full fill calls
            // CalcSin so the toggle returns to idle.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);
            // arr2 is reallocated on every run, so DoCalcFFT always sees the latest fill; a
            // stopped run leaves the unfilled tail at zero.
            arr2 = new double[countMaxEl_2];
            // Parameters are read once here; changes made during the run are not picked up.
            double dAmp1 = dA1;
            double dAmp2 = dA2;
            double dFreq1 = dF1;
            double dFreq2 = dF2;
            Random rnd = new Random();

            string stStart = "Начинаем заполнять массив синусом";
            Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stStart); }));

            DateTime dtStart = DateTime.Now;
            string st1 = null;
            string st = null;
            TimeSpan ts;
            for (int r = 0; r < countMaxEl_2; r++)
            {
                if (boStopCalcSin)
                    break;
                // Noise is a random sign times a value in [0, 0.1), so each sample moves by less
                // than 0.1.
                double dNoise = (rnd.NextDouble() > 0.5 ? 1 : -1) * (rnd.NextDouble() / 10);
                ts = DateTime.Now - dtStart;
                // Sample r sits at time r / (sample_rate·1000). With sample_rate 2500 and dF1 =
                // 100000, the first sine completes a period every 2,500,000/100,000 = 25 samples.
                arr2[r] = dAmp1 * Math.Sin(2 * Math.PI * dFreq1 * (r / (sample_rate * 1000))) +
                          dAmp2 * Math.Sin(2 * Math.PI * dFreq2 * (r / (sample_rate * 1000))) + dNoise;

                // Progress points are exact indices: with 4194304 elements they are 1048576,
                // 2097152 and 3145728.
                if (r == countMaxEl_2 / 4)
                    st = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                if (r == countMaxEl_2 / 2)
                    st = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                if (r == countMaxEl_2 / 4 * 3)
                    st = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);

                if (st != null)
                {
                    st1 = st;
                    // BeginInvoke posts the message without waiting for the UI thread.
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, st1); }));
                    st = null;
                }
            }

            string stEnd;
            if (boStopCalcSin)
            {
                stEnd = "Прервали расчёт";
            }
            else
            {
                ts = DateTime.Now - dtStart;
                stEnd = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);
            }
            Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stEnd); }));

            // Only a completed fill calls CalcSin, which flips boCalcSin back and resets the
            // button text and the indicator.
            if (!boStopCalcSin)
                CalcSin();
        }

        /// <summary>
        /// Запуск/остановка потока расчёта синусоиды
        /// </summary>
        private void CalcSin()
        {
            // Toggle: a call while idle clears both plots and starts a fill thread, and the next
            // call sets boStopCalcSin and waits up to 100 ms for the thread. The button and
            // indicator are updated on the UI thread before either branch runs.
            boCalcSin = !boCalcSin;
            Dispatcher.Invoke(new Action(() =>
            {
                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));
            if (boCalcSin)
            {
                ClearPointsFFT();
                ClearPointsOscil();
                boStopCalcSin = false;
                // A new thread is created on each start and is not marked as background.
                ThreadCalcSin = new Thread(new ThreadStart(DoCalcSin));
                ThreadCalcSin.Start();
                return;
            }
            boStopCalcSin = true;
            if (ThreadCalcSin != null)
                ThreadCalcSin.Join(100);
        }

        /// <summary>
        /// Расчёт БПФ по заполненному массиву, поточное
        /// </summary>
        public void DoCalcFFT()
        {
            // Worker body for the FFT test on arr2. It splits arr2 into blocks of n = 65536
            // samples and moves the band dFc ± n/4 of each block's spectrum down to the low bins.
            // It then transforms back, joins the blocks into result, keeps every (iCycles/4)-th
            // sample, and plots the final FFT bins within dFc ± 16384 in dB. boStopCalcFFT is
            // polled between steps.
            string st = "Начинаем расчитывать FFT";
            string stStart = st;
            Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stStart); }));

            DateTime dtStart = DateTime.Now;
            DateTime dtCycle = dtStart;
            DateTime dtStep = dtCycle;
            TimeSpan ts = DateTime.Now - dtCycle;
            int n = 65536;

            // Input check: arr2 must exist and its length must not be below proc.Make2inX of that
            // length; otherwise only an error message is posted.
            int iLen = arr2 != null ? arr2.Length : 0;
            int iLen2 = proc.Make2inX(iLen);
            if ((arr2 == null) || (iLen2 > iLen))
            {
                st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", iLen2, iLen);
                string stErr = st;
                Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stErr); }));
            }
            else
            {
                st = string.Format("Пришло {0} выборок для обработки", iLen);
                string stCount = st;
                Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stCount); }));
                if (!boStopCalcFFT)
                {
                    st = "Начинаем обработку";
                    string stBegin = st;
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stBegin); }));

                    // result has the same length as arr2, and block dd fills offset dd·n.
                    Proc.Complex[] result = new Proc.Complex[arr2.Length];
                    // With the default 4194304 samples, there are 4194304/65536 = 64 blocks.
                    int iCycles = iLen / n;
                    // Band edges in bins: with dFc = 100000 and a rate of 2,500,000, iLow =
                    // (int)(65536·83616/2500000) = 2191 and iHigh = (int)(65536·116384/2500000) =
                    // 3050.
                    int iLow = (int)(n * ((dFc - n / 4.0) / (sample_rate * 1000)));
                    int iMid = (int)(n * (dFc / sample_rate));
                    int iHigh = (int)(n * ((dFc + n / 4.0) / (sample_rate * 1000)));

                    for (int dd = 0; dd < iCycles; dd++)
                    {
                        dtCycle = DateTime.Now;
                        if (boStopCalcFFT)
                            break;
                        st = string.Format("Цикл {0} из {1}", dd + 1, iCycles);
                        string stCycle = st;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stCycle); }));

                        // Each block is copied into its own buffer; copy exceptions are swallowed
                        // and leave the buffer at zero.
                        double[] part = new double[n];
                        try
                        {
                            Array.Copy(arr2, dd * n, part, 0, n);
                        }
                        catch (ArgumentNullException) { }
                        catch (RankException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (InvalidCastException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }
                        if (boStopCalcFFT)
                            break;

                        dtStep = DateTime.Now;
                        // Forward transform of one block through Proc.Fourier.FFT.
                        Proc.Complex[] spectrum = Proc.Fourier.FFT(part);
                        st = string.Format("Сделали {0} точечное БПФ за {1} сек", n, ts.TotalSeconds);
                        string stFft = st;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stFft); }));
                        if (boStopCalcFFT)
                            break;

                        Proc.Complex[] shifted = new Proc.Complex[spectrum.Length];
                        st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", iLow, iMid, iHigh);
                        string stShift = st;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stShift); }));
                        // Band shift: the iHigh - iLow bins starting at iLow, 859 with the
                        // defaults, move to index 1 onward of an otherwise empty spectrum; bin 0
                        // stays empty and everything else is dropped.
                        Array.Copy(spectrum, iLow, shifted, 1, iHigh - iLow);

                        dtStep = DateTime.Now;
                        Proc.Complex[] restored = Proc.Fourier.IFFT(shifted);
                        if (boStopCalcFFT)
                            break;
                        for (int im = 0; im < restored.Length; im++)
                        {
                            if (boStopCalcFFT)
                                break;
                            // Each value of the inverse transform is divided by its length, 65536
                            // here.
                            restored[im].Re = restored[im].Re / restored.Length;
                            restored[im].Im = restored[im].Im / restored.Length;
                        }
                        if (boStopCalcFFT)
                            break;

                        ts = DateTime.Now - dtStep;
                        st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", n, ts.TotalSeconds);
                        string stIfft = st;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stIfft); }));
                        try
                        {
                            restored.CopyTo(result, dd * n);
                            if (boStopCalcFFT)
                                break;
                        }
                        catch (ArgumentNullException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (RankException) { }
                        catch (InvalidCastException) { }

                        ts = DateTime.Now - dtCycle;
                        st = string.Format("Цикл {0} из {1} закончен за {2} mсек", dd + 1, iCycles, ts.TotalMilliseconds);
                        string stCycleEnd = st;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stCycleEnd); }));
                    }

                    // Decimation keeps one sample in iCycles/z: with 64 blocks the step is 16, and
                    // 4194304/16 = 262144 = n·z samples, which fills thinned exactly.
                    int z = 4;
                    Proc.Complex[] thinned = new Proc.Complex[n * z];
                    int an = 0;
                    int idx = 0;
                    while (idx < result.Length)
                    {
                        thinned[an] = result[idx];
                        an++;
                        idx += iCycles / z;
                    }

                    if (!boStopCalcFFT)
                    {
                        st = "Проредили выборки, делаем БПФ полученого массива";
                        string stThin = st;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stThin); }));
                        if (!boStopCalcFFT)
                        {
                            dtStep = DateTime.Now;
                            // Final transform of the 262144 decimated samples; only its first half
                            // is read below.
                            Proc.Complex[] final = Proc.Fourier.FFT(thinned);
                            ts = DateTime.Now - dtCycle;
                            int iHalf = thinned.Length / 2;
                            st = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", iHalf, ts.TotalSeconds);
                            string stFinal = st;
                            Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stFinal); }));

                            // dShift is the frequency offset of the band's lower edge: with the
                            // defaults, 2,500,000·2190/131072 ≈ 41771.
                            double dShift = sample_rate * 1000 * (iLow - 1) / iHalf;
                            dtStep = DateTime.Now;
                            for (int ip = 0; ip < final.Length / 2; ip++)
                            {
                                double dPow = final[ip].Re * final[ip].Re + final[ip].Im * final[ip].Im;
                                // Single-sided amplitude 2|X|/N, turned into dB relative to the
                                // fixed constant, with proc.CheckZero keeping log10 away from
                                // zero; bins with amplitude below 0.005 are skipped.
                                double dAmp = 2 * Math.Sqrt(dPow) / final.Length;
                                double dDb = 20 * Math.Log10(proc.CheckZero(dAmp, 1e-6) / 0.7745966692414834);
                                if (!(dAmp < 0.005))
                                {
                                    // With the defaults each bin ip adds 78125/262144 ≈ 0.298 to
                                    // dFreq. z / 2 is integer division and gives 2, so dFreqAbs =
                                    // 2·(dFreq + dShift), and only values within dFc ± 16384 reach
                                    // FFT graph 1.
                                    double dFreq = sample_rate / iCycles * 1000 * 2 * ip / final.Length;
                                    double dFreqAbs = z / 2 * (dFreq + dShift);
                                    if (!(dFreqAbs < dFc - 16384) && !(dFreqAbs > dFc + 16384))
                                    {
                                        AddPointToFFT(1, dFreqAbs, dDb);
                                    }
                                }
                            }
                            ts = DateTime.Now - dtCycle;
                            st = string.Format("Запихнули в график данные БПФ за {0} сек", ts.TotalSeconds);
                            string stGraph = st;
                            Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stGraph); }));
                        }
                    }
                }
            }

            ts = DateTime.Now - dtStart;
            st = string.Format("Расчет FFT закончен за {0} сек", ts.TotalSeconds);
            string stEnd = st;
            Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stEnd); }));
            // Only a completed run calls CalcFFT, which flips the running flag back and resets the
            // button and the indicator.
            if (!boStopCalcFFT)
                CalcFFT();
        }

        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            // The sine button alternately starts and stops the fill.
            CalcSin();
        }

        /// <summary>
        /// Запуск/остановка потока расчёта БПФ
        /// </summary>
        private void CalcFFT()
        {
            // Toggles on _boCalcAfc, the same flag that marks a data plot in progress, so
            // ReceiveMsg drops incoming arrays while an FFT runs, and RequestStopThread clears it
            // as well. Start creates a DoCalcFFT thread; stop sets boStopCalcFFT and waits up to
            // 100 ms.
            _boCalcAfc = !_boCalcAfc;
            Dispatcher.Invoke(new Action(() =>
            {
                btCalcFFT.Content = _boCalcAfc ? "Остановить расчёт" : "Расчёт FFT";
                indFind_FFT.IsFlashed = _boCalcAfc;
            }));
            if (_boCalcAfc)
            {
                boStopCalcFFT = false;
                ThreadCalcFFT = new Thread(new ThreadStart(DoCalcFFT));
                ThreadCalcFFT.Start();
                return;
            }
            boStopCalcFFT = true;
            if (ThreadCalcFFT != null)
                ThreadCalcFFT.Join(100);
        }

        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }
        #endregion

        #region управление съёмом осциллограммы

        /// <summary>
        /// Очистка графиков
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Empties every series, auto-scales Y and restores the default series title, which
            // removes any RMS text left by DoCalcAFC.
            ClearPointsOscil();
            ___AutoMashtab__Click(null, null);
            if ((mm.ModelOscil.Axes.Count > 0) && (mm.ModelOscil.Series.Count > 0))
                ((LineSeries)mm.ModelOscil.Series[0]).Title = "Вход АЦП 1";
        }

        /// <summary>
        /// Автомасштабирование по Y
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            // Auto-scales every axis except index 1, the X axis, to bounds that proc.SetMin_Graph
            // and proc.SetMax_Graph derive from the data range, then resets all axes and redraws
            // without rebuilding data.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    mm.ModelOscil.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelOscil.Axes[i].DataMinimum);
                    mm.ModelOscil.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelOscil.Axes[i].DataMaximum);
                }
            }
            oxypGraphOscil.ResetAllAxes();
            oxypGraphOscil.RefreshPlot(false);
        }

        /// <summary>
        /// Старт/стоп работы с блоком
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            // Toggle handler: the start branch sets up and triggers a capture, the stop branch
            // cancels acquisition and restores the view. boStart mirrors the new state for the
            // base class.
            boStart = boStart_Stop = !boStart_Stop;
            // The shot buttons work only while started, and the resistance, amplitude, time and
            // point fields are locked while started.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            cbRin.IsEnabled = !boStart_Stop;
            A1.IsEnabled = T1.IsEnabled = F1.IsEnabled = !boStart_Stop;
            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                // Status messages are posted through the current dispatcher without waiting.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 передача длинны выборки"); }));

                // Zero calibration is offered only when mediator.boMakeZero is set; No is passed
                // as the dialog's default result.
                if (mediator.boMakeZero &&
                    (MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No, 10000) == MessageBoxResult.Yes))
                {
                    SendMsg(20, 55);
                    MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, 10000, true);
                }

                iCountDiv = 20;
                // Same index-to-divider table as in onFreqSampl; the two must stay in step.
                switch (iFreqSampl)
                {
                    case 0: iCountDiv = 8; break;
                    case 1: iCountDiv = 10; break;
                    case 2: iCountDiv = 20; break;
                    case 3: iCountDiv = 50; break;
                    case 4: iCountDiv = 100; break;
                    case 5: iCountDiv = 250; break;
                    case 6: iCountDiv = 4; break;
                    case 7: iCountDiv = 2; break;
                    case 8: iCountDiv = 1; break;
                }

                // Points = Tизм·5e7/iCountDiv: Tизм 0.0001 with divider 20 gives 250 points and a
                // 500-element request, and Tизм stays as it is because 500/2 = 250.
                iCountPoints = (uint)(Tизм * 50000.0 * 1000.0 / iCountDiv);
                // Dividers 2 and 1 limit the request to 1024 points: divider 1 with Tизм 0.0001
                // gives 5000, cut to 1024.
                if ((iFreqSampl == 7) || (iFreqSampl == 8))
                {
                    if (iCountPoints > 1024)
                        iCountPoints = 1024;
                }
                // The requested length is twice the point count, at least 128 and at most 8388608.
                // When clamping changes it, Tизм is recomputed from the length actually sent: Tизм
                // 0.000001 with divider 20 gives 2 points, length 128, and Tизм becomes 64·20/5e7
                // = 2.56e-5.
                uint ui32_lenData = (uint)(iCountPoints <= 128 ? 128 : (2 * iCountPoints > 8388608 ? 8388608 : 2 * iCountPoints));
                if (iCountPoints != ui32_lenData / 2)
                {
                    Tизм = (ui32_lenData / 2) * iCountDiv / 50000.0 / 1000.0;
                }

                // Setup commands go out in this order: buffer length (903), divider (53), range
                // (15), input resistance (21), then commands 60, 63 with 100, and 1.
                SendMsg(20, 903, ui32_lenData);
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, string.Format("АЦП 1 СТАРТ накопления {0}", ui32_lenData)); }));
                SendMsg(20, 53, (byte)iCountDiv);
                SendMsg(20, 15, iPredelU);
                SendMsg(20, 21, (byte)iRin);
                SendMsg(20, 60);
                SendMsg(20, 63, 100u);
                SendMsg(20, 1);
                // lCountCircle 1 lets ReceiveMsg accept the array produced by this first shot.
                lCountCircle = 1;
                Shot(null, null);
            }
            else
            {
                // A non-positive count makes CalcRms and DoCalcAFC drop any plot in progress at
                // their next check.
                lCountCircle = long.MinValue;
                spPercent.Visibility = Visibility.Collapsed;
                ___Button___Старт_.Content = "Старт";
                boStopCircleOscil = true;
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 СТОП накопления и размыкаем вых реле"); }));
                // If cyclic acquisition is running, AutoShot toggles it off, and then all worker
                // threads of the window are stopped.
                if (boStartCircleOscil)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }
                // Command 2 carries the window itself as its parameter.
                SendMsg(20, 2, this);
                AfterLoadXmlFileGraph();
            }
            // Sets the shot buttons again after the stop path, which may have changed them through
            // AutoShot.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Запрос данных однократно
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void Shot(object sender, RoutedEventArgs e)
        {
            // Requests one capture: clears the ready flag, sends the trigger parameters on the UI
            // thread, then sends command 48 with uiTimeWait. It leaves lCountCircle as it is, so
            // callers set it first when the result is to be plotted.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 запрос на данные однократно"); }));
            boCircleReady = false;
            Dispatcher.Invoke(new Action(() => { SetParamTrigger(); }));
            SendMsg(20, 48, uiTimeWait);
        }

        /// <summary>
        /// Передача параметров триггера в блок
        /// </summary>
        private void SetParamTrigger()
        {
            // Builds the trigger for input 1: on/off from cbOnOffTrigger, edge from rb01, and
            // distance and level from dcmX and dcmY truncated to uint. When mediator.boCorrectData
            // is set and a driver exists, the level is instead found by scanning raw codes through
            // the input's correction.
            uint uiDistance = (uint)dcmX;
            uint uiLevel = (uint)dcmY;
            byte bOnOff = (byte)(cbOnOffTrigger.IsChecked == true ? 1 : 0);
            byte bFront = (byte)(rb01.IsChecked == true ? 1 : 0);

            if (mediator.boCorrectData && (drv != null))
            {
                DrvRetHF64.RetomHF64_Parameters rhp = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                if (rhp != null)
                {
                    bool boFoundZero = false;
                    uint uiZero = 0;
                    // Scans codes 0..4095. The first code with a positive corrected value counts
                    // as zero, and the first code after it whose corrected value exceeds dcmY sets
                    // uiLevel = r + 2048 - uiZero, so zero at 2050 and a crossing at 2300 give
                    // 2298. If dcmY is never exceeded, uiLevel keeps the truncated dcmY.
                    for (uint r = 0; r < 4096; r++)
                    {
                        double s = r;
                        s = rhp.ADC1.CorrectU(ref s);
                        // A corrected value below Constants.ERROR_CORRECT + 1000 marks invalid
                        // coefficients: the error is logged and the trigger is switched off, but
                        // the parameters are still sent.
                        if (s < Constants.ERROR_CORRECT + 1000)
                        {
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() => { SendMsg(10001, 1, "Осцил файл коэф поврежден или не правильные коэф в блоке АЦП1"); }));
                            bOnOff = 0;
                            break;
                        }
                        if (!boFoundZero && (s > 0))
                        {
                            boFoundZero = true;
                            uiZero = r;
                        }
                        if (boFoundZero && (s > dcmY))
                        {
                            uiLevel = r + 2048 - uiZero;
                            break;
                        }
                    }
                }
            }
            // Sends the four values through the base class method SetTriggerIn1.
            SetTriggerIn1(bOnOff, bFront, uiDistance, uiLevel);
        }

        /// <summary>
        /// Старт/стоп циклического опроса
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Single shot is enabled only while cyclic acquisition is off, because this line reads
            // the toggle before it flips.
            ___Button___Shot_.IsEnabled = boStart_StopCircle;
            boStart_StopCircle = !boStart_StopCircle;
            if (boStart_StopCircle)
            {
                BitmapImage biStop = new BitmapImage(new Uri("/common_proc;component/ico/цикл стоп.png", UriKind.Relative));
                ___Button___AutoShot_.Content = biStop;
                GetDataTimeNumber();
                boStopCircleOscil = false;
                // Starts the polling thread and then spins up to 5 s until IsAlive is true,
                // logging to the console on each turn; on timeout a warning box is shown.
                ThreadCircleOscil = new Thread(new ThreadStart(DoCircleOscil));
                ThreadCircleOscil.Start();
                double dWaitSec = 5;
                DateTime dtStart = DateTime.Now;
                while (!ThreadCircleOscil.IsAlive)
                {
                    if ((DateTime.Now - dtStart).TotalMilliseconds / 1000 > dWaitSec)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCircleOscil.IsAlive)
                {
                    // lCountCircle long.MaxValue lets every arriving array be plotted; the first
                    // capture is requested at once, and the thread then issues the following ones.
                    lCountCircle = long.MaxValue;
                    boStartCircleOscil = true;
                    boCircleReady = false;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(SetParamTrigger));
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() => { SendMsg(20, 48, uiTimeWait); }));
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 циклич.опрос старт"); }));
                    return;
                }
                // If the thread never came alive, the flags are reset and AutoShot calls itself,
                // which takes the stop branch and restores the idle state.
                boStartCircleOscil = false;
                boStopCircleOscil = true;
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 циклич.опрос не запустился"); }));
                AutoShot(null, null);
                return;
            }
            // Stop: lCountCircle long.MinValue cancels a plot in progress, the progress panels are
            // hidden, all threads are stopped, and the view is restored.
            lCountCircle = long.MinValue;
            spPercent.Visibility = Visibility.Collapsed;
            spPercentRMS.Visibility = Visibility.Collapsed;
            spPercentGraph.Visibility = Visibility.Collapsed;

            BitmapImage biStart = new BitmapImage(new Uri("/common_proc;component/ico/цикл старт.png", UriKind.Relative));
            ___Button___AutoShot_.Content = biStart;
            boCircleReady = false;
            boStartCircleOscil = false;
            boStopCircleOscil = true;
            RequestStopThread();
            AfterLoadXmlFileGraph();
        }

        /// <summary>
        /// Отображение выбранного предела на переключателях
        /// </summary>
        private void onPredelU()
        {
            // Shows iPredelU on the three toggles: all are cleared, then 1 checks Lo, 3 checks Mid
            // and 2 checks Hi. Does nothing while winOscil_ADC1 is null.
            if (winOscil_ADC1 == null)
                return;

            // Toggles whose IsChecked is null are left as they are.
            if (winOscil_ADC1.LoPredel.IsChecked.HasValue)
                winOscil_ADC1.LoPredel.IsChecked = false;
            if (winOscil_ADC1.MidPredel.IsChecked.HasValue)
                winOscil_ADC1.MidPredel.IsChecked = false;
            if (winOscil_ADC1.HiPredel.IsChecked.HasValue)
                winOscil_ADC1.HiPredel.IsChecked = false;

            switch (iPredelU)
            {
                case 1:
                    if (winOscil_ADC1.LoPredel.IsChecked.HasValue)
                        winOscil_ADC1.LoPredel.IsChecked = true;
                    return;
                case 3:
                    if (winOscil_ADC1.MidPredel.IsChecked.HasValue)
                        winOscil_ADC1.MidPredel.IsChecked = true;
                    return;
                case 2:
                    if (winOscil_ADC1.HiPredel.IsChecked.HasValue)
                        winOscil_ADC1.HiPredel.IsChecked = true;
                    return;
            }
            // Any other value checks Hi and sets iPredelU to 2, whose setter calls this method
            // again and ends in case 2.
            winOscil_ADC1.HiPredel.IsChecked = true;
            iPredelU = 2;
        }

        /// <summary>
        /// Выбор предела измерения
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            // Reads the toggles back into iPredelU, testing Lo, then Mid, then Hi, with 2 as the
            // default.
            if (winOscil_ADC1.LoPredel.IsChecked == true)
                iPredelU = 1;
            else if (winOscil_ADC1.MidPredel.IsChecked == true)
                iPredelU = 3;
            else if (winOscil_ADC1.HiPredel.IsChecked == true)
                iPredelU = 2;
            else
                iPredelU = 2;

            // While started, the new range goes out under both messages 121 and 20 with command
            // 15, followed by command 56 with 48.
            if (boStart_Stop)
            {
                SendMsg(121, 15, iPredelU);
                SendMsg(20, 15, iPredelU);
                SendMsg(20, 56, 48u);
            }
        }

        /// <summary>
        /// Выбор входного сопротивления
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы выбора</param>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            // The selected index becomes iRin; with nothing selected the index is -1, which the
            // byte cast turns into 255.
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int index = cb.SelectedIndex;
                iRin = (byte)index;
                if (boStart_Stop)
                {
                    SendMsg(121, 21, (byte)iRin);
                    SendMsg(20, 21, (byte)iRin);
                }
            }
        }

        /// <summary>
        /// Цикл циклического опроса, поточное
        /// </summary>
        public void DoCircleOscil()
        {
            // Polling loop for cyclic acquisition: it runs until boStopCircleOscil is set and,
            // while boStartCircleOscil is set, calls Shot once 2.5 s have passed since startTime.
            // DoCalcAFC and ReceiveMsg command 50 also reset startTime, so the period counts from
            // the latest capture event. The loop does not sleep between checks.
            double dPeriodSec = 2.5;
            startTime = DateTime.Now;
            while (!boStopCircleOscil)
            {
                if (!boStartCircleOscil)
                {
                    proc.DoEvents(true);
                }
                else if ((DateTime.Now - startTime).TotalMilliseconds / 1000 > dPeriodSec)
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        Shot(null, null);
                        startTime = DateTime.Now;
                    }));
                }
            }
        }

        /// <summary>
        /// Остановка всех потоков окна
        /// </summary>
        protected void RequestStopThread()
        {
            // Stop flags are raised before each Join, so a worker can leave its loop by itself
            // within the wait (500 ms for the polling thread, 100 ms for the others) before Abort;
            // each reference is then set to null.
            boStopCircleOscil = true;
            _boCalcAfc = false;
            if (ThreadCircleOscil != null)
            {
                ThreadCircleOscil.Join(500);
                ThreadCircleOscil.Abort();
                ThreadCircleOscil = null;
            }
            boStopCalcSin = boStopCalcFFT = true;
            if (ThreadCalcSin != null)
            {
                ThreadCalcSin.Join(100);
                ThreadCalcSin.Abort();
                ThreadCalcSin = null;
            }
            if (ThreadCalcFFT != null)
            {
                ThreadCalcFFT.Join(100);
                ThreadCalcFFT.Abort();
                ThreadCalcFFT = null;
            }
            if (Threa_DoCalcAFC != null)
            {
                Threa_DoCalcAFC.Join(100);
                Threa_DoCalcAFC.Abort();
                Threa_DoCalcAFC = null;
            }
        }

        public override void RequestStopAllThread()
        {
            // Base-class hook for stopping all threads of this window.
            RequestStopThread();
        }

        /// <summary>
        /// Применение заданных границ графика
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // Applies the entered bounds: frees the axes with the X minimum pinned at 0, resets
            // them, then fixes each flagged bound; sides whose flag is off stay automatic.
            if ((mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
            {
                mm.ModelOscil.Axes[0].Maximum = double.NaN;
                mm.ModelOscil.Axes[0].Minimum = double.NaN;
                mm.ModelOscil.Axes[1].Maximum = double.NaN;
                mm.ModelOscil.Axes[1].Minimum = 0;
            }
            oxypGraphOscil.ResetAllAxes();
            if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))
            {
                oxypGraphOscil.ResetAllAxes();
            }
            else
            {
                if ((mm.ModelOscil != null) && (mm.ModelOscil.Axes != null) && (mm.ModelOscil.Axes.Count > 1))
                {
                    if (cbYmax)
                        mm.ModelOscil.Axes[0].Maximum = dYmax;
                    if (cbYmin)
                        mm.ModelOscil.Axes[0].Minimum = dYmin;

                    if (cbXmax)
                        mm.ModelOscil.Axes[1].Maximum = dXmax;
                    if (cbXmin)
                        mm.ModelOscil.Axes[1].Minimum = dXmin;
                }
            }
            oxypGraphOscil.RefreshPlot(true);
        }

        /// <summary>
        /// Выбор частоты дискретизации
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы выбора</param>
        private void onFreqSampl(object sender, SelectionChangedEventArgs e)
        {
            // Stores the new index; with nothing selected, -1 becomes 255, which has no case and
            // keeps divider 20.
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int index = cb.SelectedIndex;
                iFreqSampl = (byte)index;
                // While started, the divider and range are sent again but the buffer length is
                // not, so the length from the last start stays in effect.
                if (boStart_Stop)
                {
                    iCountDiv = 20;
                    switch (iFreqSampl)
                    {
                        case 0: iCountDiv = 8; break;
                        case 1: iCountDiv = 10; break;
                        case 2: iCountDiv = 20; break;
                        case 3: iCountDiv = 50; break;
                        case 4: iCountDiv = 100; break;
                        case 5: iCountDiv = 250; break;
                        case 6: iCountDiv = 4; break;
                        case 7: iCountDiv = 2; break;
                        case 8: iCountDiv = 1; break;
                    }
                    SendMsg(20, 53, (byte)iCountDiv);
                    SendMsg(20, 15, iPredelU);
                }
            }
        }
        #endregion

        #region callback для Закрытия и выгрузки окна

        /// <summary>
        /// Обработка нажатия кн. Загрузка графика из файла
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The start directory is the user's Personal folder plus the resource MainDir, with
            // doubled backslashes collapsed.
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            dir = dir.Replace("\\\\", "\\");

            string stand = "RETOM_HF64_graph." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1;
            // A path remembered under slot 14 through proc.GetReesterData overrides the default
            // file name and directory.
            string ss = (string)proc.GetReesterData(14);
            if (!string.IsNullOrEmpty(ss))
            {
                string st = proc.GetFileName(ss);
                if (!string.IsNullOrEmpty(st))
                    stand = st;

                string s1 = proc.GetDirectoryName(ss);
                if (!string.IsNullOrEmpty(s1))
                    dir = s1;

            }

            System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog()
                                                         {
                                                             DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1,
                                                             Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_Oscil_ADC1, RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1),
                                                             FileName = stand,
                                                             InitialDirectory = dir
                                                         };

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                if (fd.FileName != "")
                {
                    // Remembers the chosen path in slot 14, loads with boLoadRestore false so both
                    // settings and plot data are read, and then rebuilds the view.
                    proc.SetReesterData(14, fd.FileName);
                    boLoadRestore = false;
                    LoadXmlFileGraph(fd.FileName);

                    AfterLoadXmlFileGraph();

                }
            }
        }


        /// <summary>
        /// Обработка нажатия кн. Сохраниение графика в файл
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия</param>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // Uses the remembered directory if there is one, otherwise the default, and creates it
            // if needed.
            string s1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            s1 = s1.Replace("\\\\", "\\");

            string ss = (string)proc.GetReesterData(14);
            if (!string.IsNullOrEmpty(ss))
            {
                string st = proc.GetDirectoryName(ss);
                if (!string.IsNullOrEmpty(st))
                    s1 = st;
            }

            proc.CheckCreateDirectory(s1);
            DateTime cur = DateTime.Now;
            int ggg = cur.Year;
            int mmm = cur.Month;
            int ddd = cur.Day;
            System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog()
                                   {
                                       DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1,
                                       Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_Oscil_ADC1, RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1),
                                       FileName = "RETOM_HF64_graph_" + ddd.ToString() + "." + mmm.ToString() + "." + ggg.ToString() + "." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1,
                                       InitialDirectory = s1
                                   };

            if ((fd.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (fd.FileName != ""))
            {
                // The saved path becomes the new remembered path in slot 14, shared with loading.
                proc.SetReesterData(14, fd.FileName);
                boLoadRestore = false;
                SaveXmlFileGraph(fd.FileName);
            }
        }

        /// <summary>
        /// получив запрос, записывает данные графика в файл 
        /// </summary>
        /// <param name="xmlfile">имя файла</param>
        /// <returns>успех</returns>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Writes an indented UTF-8 XML file: an Info element, the base-class parameters, a
            // Parametrs element with bounds, RMS flag, input, sampling, range, point count,
            // generator and measurement data, and Data_Graph_OSCIL with the H1 marker and every
            // point of every series. Any failure shows a message box and returns false; an empty
            // name returns false at once.
            if (string.IsNullOrEmpty(xmlfile))
                return false;
            bool b_ret = true;
            try
            {
                XmlTextWriter xml = new XmlTextWriter(xmlfile, Encoding.UTF8);
                xml.Formatting = Formatting.Indented;
                xml.WriteStartDocument();

                xml.WriteStartElement("RETOM-HF64");

                xml.WriteStartElement("Info");
                //Version
                xml.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // LoadXmlFileGraph compares this version and asks before loading a file written by
                // a different one.
                xml.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xml.WriteEndElement();

                // Base-class parameters are written between Info and Parametrs.
                WriteParametrs_RETOM(xml);
                #region комментарии и начало карты параметров
                xml.WriteStartElement("Parametrs");
                    // Every number is written with the invariant culture Ci, matching the parsing
                    // in LoadXmlFileGraph.
                    xml.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                    xml.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));
				    #region границы и расчёт RMS
				    xml.WriteStartElement("Window_Graph_MinX");
				    xml.WriteAttributeString("Value", dXmin.ToString(Ci));
				    xml.WriteAttributeString("Used", cbXmin.ToString(Ci));
				    xml.WriteEndElement();
				
				    xml.WriteStartElement("Window_Graph_MinY");
				    xml.WriteAttributeString("Value", dYmin.ToString(Ci));
				    xml.WriteAttributeString("Used", cbYmin.ToString(Ci));
				    xml.WriteEndElement();
				
				    xml.WriteStartElement("Window_Graph_MaxX");
				    xml.WriteAttributeString("Value", dXmax.ToString(Ci));
				    xml.WriteAttributeString("Used", cbXmax.ToString(Ci));
				    xml.WriteEndElement();
				
				    xml.WriteStartElement("Window_Graph_MaxY");
				    xml.WriteAttributeString("Value", dYmax.ToString(Ci));
				    xml.WriteAttributeString("Used", cbYmax.ToString(Ci));
				    xml.WriteEndElement();
				
				    xml.WriteStartElement("Calc_RMS");
				    xml.WriteAttributeString("Used", cbRMS.ToString(Ci));
				    xml.WriteEndElement();
				    #endregion
                    #region настройки осцил. основная
                    // Element and attribute names here must match the cases in LoadXmlFileGraph.
                    xml.WriteComment("R вх");
				    xml.WriteStartElement("Rin");
				    xml.WriteAttributeString("iRin", iRin.ToString(Ci));
				    xml.WriteEndElement();
				    
				    xml.WriteComment("Частота дискретизации");
				    xml.WriteStartElement("FreqDiskret");
				    xml.WriteAttributeString("iFreqSampl", iFreqSampl.ToString(Ci));
				    xml.WriteEndElement();
				    
				    xml.WriteComment("Предел");
				    xml.WriteStartElement("PredelU");
				    xml.WriteAttributeString("iPredelU", iPredelU.ToString(Ci));
                    xml.WriteEndElement();
				    
				    xml.WriteComment("Кол-во точек");
				    xml.WriteStartElement("CountPoins");
				    xml.WriteAttributeString("iCountPoints", iCountPoints.ToString(Ci));
				    xml.WriteEndElement();
				    #endregion
				    
				    #region данные генератора и измерителя
				    xml.WriteComment("Данные генератора");
				    xml.WriteStartElement("Generator");
				    xml.WriteAttributeString("F1", dF1.ToString(Ci));
				    xml.WriteAttributeString("F2", dF2.ToString(Ci));
				    xml.WriteEndElement();
				    
				    xml.WriteComment("Данные измерителя");
				    xml.WriteStartElement("Izmeritel");
				    // Izmeritel repeats iRin, iPredelU and Tизм from the elements above.
				    xml.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
				    xml.WriteAttributeString("PredelU", iPredelU.ToString(Ci));
				    xml.WriteAttributeString("Tизм", Tизм.ToString(Ci));
				    xml.WriteEndElement();
				    #endregion
				    
				    xml.WriteComment("Данные для расчёта затухания");
				    // Written as an empty element.
				    xml.WriteStartElement("Zatuh");
				    xml.WriteEndElement();
				    
				    xml.WriteEndElement();
                #endregion
                #region запись графиков
                //запись графиков
                xml.WriteComment("Данные графиков");
                xml.WriteStartElement("Data_Graph_OSCIL");
                // Plot data is written only when boLoadRestore is false and a series exists;
                // otherwise the element stays empty. Errors while writing points are swallowed, so
                // the closing tags are still written.
                if ((!boLoadRestore) && (mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Series != null) && (mm.ModelOscil.Series.Count > 0))
                {
                    try
                    {
                        if ((mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 0))
                        {
                            // Only the H1 marker position is stored.
                            xml.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(Ci));
                        }

                        xml.WriteAttributeString("Count_Graph", mm.ModelOscil.Series.Count.ToString(Ci));
                        for (int j = 0; j < mm.ModelOscil.Series.Count; j++)
                        {
                            xml.WriteComment("Данные " + j.ToString(Ci) + " графика");
                            xml.WriteStartElement("Data_Graph");

                            LineSeries ls = (LineSeries)mm.ModelOscil.Series[j];
                            xml.WriteAttributeString("N", j.ToString(Ci));
                            // Count_Points records the series size; the loader only checks that it
                            // is at least 1.
                            xml.WriteAttributeString("Count_Points", ls.Points.Count.ToString(Ci));
                            xml.WriteAttributeString("Title", ls.Title);
                            if ((ls.Points.Count > 0) && (mm.ModelOscil.Axes.Count > 1))
                            {
                                for (int i = 0; i < ls.Points.Count; i++)
                                {
                                    xml.WriteStartElement("Point");
                                    xml.WriteAttributeString("GR", j.ToString(Ci));
                                    xml.WriteAttributeString("N", i.ToString(Ci));
                                    xml.WriteAttributeString("X", ls.Points[i].X.ToString(Ci));
                                    double dic = ls.Points[i].Y;

                                    xml.WriteAttributeString("Y", dic.ToString(Ci));
                                    xml.WriteEndElement();
                                }
                            }
                            xml.WriteEndElement();
                        }
                    }
                    catch (Exception) { }
                }
                xml.WriteEndElement();
                #endregion
                xml.WriteEndElement();

                xml.WriteEndDocument();
                // Flush and Close write the document to disk.
                xml.Flush();
                xml.Close();
            }
            catch (Exception err)
            {
                Console.WriteLine("запись графика Осциллограмма  " + err.ToString());
                b_ret = false;
                MessageBox.Show("Не удалось произвести запись графика Осциллограмма РетомВЧ64." + err.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return (b_ret);
        }

        /// <summary>
        ///  чтение XML файла графика
        /// </summary>
        /// <param name="xmlfile">имя файла</param>
        /// <returns>успех</returns>
        public override bool LoadXmlFileGraph(string xmlfile)
        {

            // Reads the file node by node with a forward-only reader, with DTD processing
            // prohibited, and dispatches on element names. Each value goes through its property
            // setter, so bound controls and the range toggles update as it loads. A missing file
            // returns false; a read error shows a message box and returns false.
            if ((string.IsNullOrEmpty(xmlfile)) || (!File.Exists(xmlfile)))
                return false;
            bool b_ret = true;
            try
            {

                double dddd;
                int iii1;
                bool lbbb = false;


                XmlTextReader xr = new XmlTextReader(xmlfile);
                xr.DtdProcessing = DtdProcessing.Prohibit;
                // The reader visits every element regardless of nesting, so the setting elements
                // inside Parametrs are applied even when boLoadRestore skips the Parametrs
                // attributes themselves.
                while (xr.EOF == false)
                {
                    xr.Read();
                    if (xr.NodeType == XmlNodeType.Element)
                        switch (xr.Name)
                        {
                            case "Info":
                                {
                                    string vers = xr.GetAttribute("SoftwareVersion");
                                    // A matching version goes on silently; otherwise the user is
                                    // asked, with Yes passed as the default, and only an explicit
                                    // No closes the reader and stops.
                                    if ((Assembly.GetExecutingAssembly().GetName().Version.ToString() == vers) ||
                                        (MessageBoxEx.Show("Версия файла графика Осциллограмма не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                                           "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000) != MessageBoxResult.No))
                                        break;
                                    xr.Close();
                                    return (false);
                                }
                            case "Parametrs":
                                {
                                    #region границы, расчёт RMS и настройки
                                    lbbb = false;
                                    if (boLoadRestore)
                                        break;

                                    int iiii;
                                    // All attributes go through TryParse, so a missing or
                                    // malformed attribute leaves the current value as it is.
                                    if (int.TryParse(xr.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out iiii))
                                    {
                                        NumberRetomProv = iiii;
                                    }


                                    DateTime c_d;
                                    if (DateTime.TryParse(xr.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out c_d))
                                    {
                                        DateTimeProv = c_d;
                                    }

                                    break;
                                    #endregion
                                }
                            #region границы и расчёт RMS
                            case "Window_Graph_MinX":
                                if (double.TryParse(xr.GetAttribute("Value"), NumberStyles.Number, Ci, out dddd))
                                    dXmin = dddd;
                                lbbb = false;
                                if (bool.TryParse(xr.GetAttribute("Used"), out lbbb))
                                {
                                    cbXmin = lbbb;
                                }
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(xr.GetAttribute("Value"), NumberStyles.Number, Ci, out dddd))
                                    dYmin = dddd;
                                lbbb = false;
                                if (bool.TryParse(xr.GetAttribute("Used"), out lbbb))
                                {
                                    cbYmin = lbbb;
                                }
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(xr.GetAttribute("Value"), NumberStyles.Number, Ci, out dddd))
                                    dXmax = dddd;
                                lbbb = false;
                                if (bool.TryParse(xr.GetAttribute("Used"), out lbbb))
                                {
                                    cbXmax = lbbb;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(xr.GetAttribute("Value"), NumberStyles.Number, Ci, out dddd))
                                    dYmax = dddd;
                                lbbb = false;
                                if (bool.TryParse(xr.GetAttribute("Used"), out lbbb))
                                {
                                    cbYmax = lbbb;
                                }
                                break;
                            case "Calc_RMS":
                                lbbb = false;
                                if (bool.TryParse(xr.GetAttribute("Used"), out lbbb))
                                {
                                    cbRMS = lbbb;
                                }
                                break;
                            #endregion
                            #region	данные генератора и измерителя		    
                            case "Generator":
                                if (double.TryParse(xr.GetAttribute("F1"), NumberStyles.Number, Ci, out dddd))
                                    dF1 = dddd;
                                if (double.TryParse(xr.GetAttribute("F2"), NumberStyles.Number, Ci, out dddd))
                                    dF2 = dddd;
                                break;
                            case "Izmeritel":
                                if (Int32.TryParse(xr.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out iii1))
                                    iRin = iii1;
                                if (Int32.TryParse(xr.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iii1))
                                    iPredelU = (byte)iii1;
                                if (double.TryParse(xr.GetAttribute("Tизм"), NumberStyles.Number, Ci, out dddd))
                                    Tизм = dddd;
                                break;
                            #endregion
                            #region настройки основные
                            case "Rin":
                                if (Int32.TryParse(xr.GetAttribute("iRin"), NumberStyles.Integer, Ci, out iii1))
                                    iRin = iii1;

                                break;
                            case "FreqDiskret":
                                if (Int32.TryParse(xr.GetAttribute("iFreqSampl"), NumberStyles.Integer, Ci, out iii1))
                                    iFreqSampl = iii1;
                                break;
                            case "PredelU":
                                // The byte cast keeps the low 8 bits, so 258 becomes 2; onPredelU
                                // then turns any value other than 1, 2 or 3 into 2.
                                if (Int32.TryParse(xr.GetAttribute("iPredelU"), NumberStyles.Integer, Ci, out iii1))
                                    iPredelU = (byte)iii1;
                                break;
                            case "CountPoins":
                                if (Int32.TryParse(xr.GetAttribute("iCountPoints"), NumberStyles.Integer, Ci, out iii1))
                                    iCountPoints = (uint)iii1;
                                break;
                            #endregion
                            case "Data_Graph_OSCIL":
                                {
                                    // With boLoadRestore set, neither markers nor plot data are
                                    // read.
                                    if (boLoadRestore) break;
                                    //считывание графиков осциллограмм
                                    int icountg = 0;
                                    //читаем положение маркеров
                                    if (double.TryParse(xr.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dddd))
                                    {
                                        // Moves H1, and H2 when present, to the stored position
                                        // and refreshes the distance texts.
                                        if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 0))
                                        {
                                            ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y = dddd;
                                            (mm.ModelOscil.Annotations[0]).Text = string.Format("H1 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[0].Title)));
                                        }
                                        OnMoveLine(null, null);
                                    }
                                    if (double.TryParse(xr.GetAttribute("Marker_Horizontal_2"), NumberStyles.Number, Ci, out dddd))
                                    {
                                        if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Annotations != null) && (mm.ModelOscil.Annotations.Count > 1))
                                        {
                                            ((LineAnnotation)mm.ModelOscil.Annotations[1]).Y = dddd;
                                            (mm.ModelOscil.Annotations[1]).Text = string.Format("H2 {0}", ((LineAnnotation)mm.ModelOscil.Annotations[1]).Y.ToString(string.Format("0.00 {0}", mm.ModelOscil.Axes[0].Title)));
                                        }
                                        OnMoveLine(null, null);
                                    }

                                    //читаем данные графиков
                                    if (Int32.TryParse(xr.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iii1))
                                    {


                                        icountg = iii1;
                                    }
                                    // Reads the Data_Graph children in sequence: non-element nodes
                                    // such as whitespace are skipped, while the parent's end tag
                                    // or an element with another name ends the loop.
                                    if (icountg >= 1)
                                    {
                                        while (xr.Read())
                                        {
                                            if (xr.NodeType == XmlNodeType.EndElement)
                                                break;
                                            if (xr.NodeType != XmlNodeType.Element)
                                                continue;
                                            if (xr.Name != "Data_Graph")
                                                break;

                                            int ig = 0;
                                            int ip = 0;

                                            LineSeries ls;
                                            if (Int32.TryParse(xr.GetAttribute("N"), NumberStyles.Integer, Ci, out iii1))
                                            {
                                                ig = iii1;
                                            }
                                            // A series index the model does not have ends the
                                            // reading of plot data.
                                            if ((mm == null) || (mm.ModelOscil == null) || (mm.ModelOscil.Series == null) || (mm.ModelOscil.Series.Count <= ig))
                                                break;
                                            // The series is chosen by its N attribute, and its
                                            // points are added to that series.
                                            ls = (LineSeries)mm.ModelOscil.Series[ig];

                                            // A missing Title becomes empty, which also affects
                                            // which series OnAnnotation picks.
                                            ls.Title = xr.GetAttribute("Title") ?? string.Empty;
                                                
                                                
                                            // The chosen series' existing points are replaced, not
                                            // merged.
                                            ls.Points.Clear();

                                            if (Int32.TryParse(xr.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iii1))
                                            {
                                                ip = iii1;
                                            }
                                            if (ip < 1) break;

                                            while (xr.Read())
                                            {
                                                if (xr.NodeType == XmlNodeType.EndElement)
                                                    break;
                                                if (xr.NodeType == XmlNodeType.Element)
                                                {
                                                    if (xr.Name != "Point")
                                                        break;
                                                    // Each Point's X and Y are read through
                                                    // proc.ReadDoubleTryParse, and the point is added
                                                    // only when both parse, so malformed points are
                                                    // skipped silently.
                                                    if (proc.ReadDoubleTryParse(xr, "X", out dddd, NumberStyles.Number))
                                                    {
                                                        double x = dddd;
                                                        if (proc.ReadDoubleTryParse(xr, "Y", out dddd, NumberStyles.Number))
                                                        {
                                                            double y = dddd;
                                                            AddPointToOscil_(x, y, ig);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    break;
                                }
                        }
                }
                xr.Close();
                // Re-checks the overrange state, which can lower a loaded range 3 to 2.
                CheckPredel();


            }
            catch (Exception err)
            {
                Console.WriteLine("загрузка графика Осциллограмма  " + err.ToString());
                b_ret = false;
                MessageBox.Show("Не удалось произвести загрузку графика Осциллограмма РетомВЧ64." + err.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return (b_ret);
        }
        #endregion

        #region вывеод графика
        /// <summary>
        ///  сохраняет картинку 
        /// </summary>
        /// <param name="sender">источник сообщения</param>
        /// <param name="e">аргументы</param>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // Asks for a PNG file name through slot 15, saves the plot bitmap and opens the folder
            // that holds it; a null name saves nothing.
            string filename = proc.GetFilename(15, ".png files|*.png", "png");
            if (filename != null)
            {
                oxypGraphOscil.SaveBitmap(filename);
                proc.OpenContainingFolder(filename);
            }
        }

        /// <summary>
        ///  генерация отчёта в виде таблицы
        /// </summary>
        /// <param name="sender">источник</param>
        /// <param name="e">событие</param>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Opens a modal table of all series; without a model it returns at once.
            if ((mm == null) || (mm.ModelOscil == null))
                return;
            if (mm.ModelOscil.Series == null)
                return;

            // When no series has any point, a notice is shown instead of the table.
            if (mm.ModelOscil.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000);
                return;
            }
            // The plot is written as XAML to a temporary file for the table window; errors from
            // that step are ignored.
            string sTmp = proc.CheckCreateTmpFile("rethf64.tmp", 0, 3);
            var plot = oxypGraphOscil;
            if (plot == null)
            {
                throw new System.ArgumentNullException("plot");
            }

            try
            {
                plot.SaveXaml(sTmp);
            }
            catch (Exception)
            { }

            common_proc.wTableGraph twindow = new common_proc.wTableGraph()
            {
                GraphHeight = plot.ActualHeight,
                GraphWidth = plot.ActualWidth,
                TypeDG = 3,
                PathXamlGraphFile = sTmp,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv,
            };
            // Binds the whole plot model with the format string "0.000000 NO".
            twindow.BindData(mm.ModelOscil, "0.000000 NO", /*BindeType*/ 0, /*PrintSelectedGraph*/ 0);

            twindow.ShowDialog();
        }

        /// <summary>
        /// Напечатать график осцил
        /// </summary>
        /// <param name="sender">устройство вызвавшее вызов функции</param>
        /// <param name="e">события</param>
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            // Prints the plot model through OxyPlot's XPS exporter.
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelOscil);
        }
        #endregion


        /// <summary>
        /// Функция вызывается при нажатии кнопки однократного снятия графика
        /// </summary>
        /// <param name="sender">источник сообщения</param>
        /// <param name="e">аргументы события</param>
        private void OneShot(object sender, RoutedEventArgs e)
        {
            // lCountCircle is set to 1 before the request, so the arriving array passes the test
            // in ReceiveMsg.
            boOneShot = true;
            lCountCircle = 1;
            Shot(sender, e);
        }

        /// <summary>
        /// Автомастабирование осей Х
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы нажатия кнопки</param>
        private void OnAutoMashtabX(object sender, RoutedEventArgs e)
        {
            // For every axis except index 0, the Y axis: sets bounds from the data range through
            // proc.SetMin_Graph/SetMax_Graph and resets the view with boNoChangeAxisX raised. It
            // then sets kX to 1 and recentres sbX; ChangeXAxe runs last to pull stray V markers
            // into view.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 0) continue;
                    mm.ModelOscil.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelOscil.Axes[i].DataMinimum);
                    mm.ModelOscil.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelOscil.Axes[i].DataMaximum);

                    Axis axis = mm.ModelOscil.Axes[i];

                    boNoChangeAxisX = true;
                    axis.Reset();
                    boNoChangeAxisX = false;

                    kX = 1;
                    boNoChangeValueSCX = true;
                    SetSb(sbX, axis, double.NaN);
                    boNoChangeValueSCX = false;


                }
            }

            oxypGraphOscil.RefreshPlot(false);
            ChangeXAxe(null, null);

        }

        private void OnMashtabXdiv2(object sender, RoutedEventArgs e)
        {
            // Zooms X out by two: bounds are taken from the current view with the maximum doubled,
            // ZoomAt(0.5, 0) halves the zoom around 0, and kX doubles to match. A view of 0..100
            // becomes about 0..200.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 0) continue;

                    mm.ModelOscil.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelOscil.Axes[i].ActualMinimum);
                    mm.ModelOscil.Axes[i].Maximum = mm.ModelOscil.Axes[i].ActualMaximum * 2;


                    Axis axeX = mm.ModelOscil.Axes[i];
                    boNoChangeAxisX = true;
                    axeX.ZoomAt(0.5, 0);
                    boNoChangeAxisX = false;

                    // The scrollbar range follows the axis while its value is kept; the final
                    // ChangeXAxe call recomputes kX from the actual spans.
                    kX *= 2;
                    boNoChangeValueSCX = true;
                    SetSb(sbX, axeX, sbX.Value);
                    boNoChangeValueSCX = false;
                }
            }

           


            oxypGraphOscil.RefreshPlot(false);
            ChangeXAxe(null, null);
        }

        private void OnMashtabXmul2(object sender, RoutedEventArgs e)
        {
            // Zooms X in by two around 0 with ZoomAt(2, 0) and halves kX: a view of 0..200 becomes
            // 0..100.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 0) continue;
                    Axis axeX = mm.ModelOscil.Axes[i];
                    boNoChangeAxisX = true;
                    axeX.ZoomAt(2, 0);
                    boNoChangeAxisX = false;

                    kX /= 2;
                    boNoChangeValueSCX = true;
                    SetSb(sbX, axeX, sbX.Value);
                    boNoChangeValueSCX = false;
                }
            }
            oxypGraphOscil.RefreshPlot(false);
            ChangeXAxe(null, null);
        }

        #region Axe_Y

        private void OnAutoMashtabY(object sender, RoutedEventArgs e)
        {
            // Y counterpart of OnAutoMashtabX: acts on every axis except index 1, sets kY to 1 and
            // recentres sbY.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    mm.ModelOscil.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelOscil.Axes[i].DataMinimum);
                    mm.ModelOscil.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelOscil.Axes[i].DataMaximum);
                    Axis axis = mm.ModelOscil.Axes[i];


                    boNoChangeAxisY = true;
                    axis.Reset();
                    boNoChangeAxisY = false;

                    kY = 1;
                    boNoChangeValueSCY = true;
                    SetSb(sbY, axis, double.NaN);
                    boNoChangeValueSCY = false;
                }
            }
            oxypGraphOscil.RefreshPlot(false);
            ChangeYAxe(null, null);
        }

        private void SetSb(ScrollBar scrollBar, Axis axis, double val)
        {
            // Sets the scrollbar range to the axis data range, or to the visible range when the
            // data range is NaN, as with no data. It then puts the thumb at val, or in the middle
            // for NaN.
            if ((axis == null) || (scrollBar == null))
                return;
            if ((!double.IsNaN(axis.DataMinimum)) && (!double.IsNaN(axis.DataMaximum)))
            {
                scrollBar.Minimum = axis.DataMinimum;
                scrollBar.Maximum = axis.DataMaximum;
            }
            else
            {
                scrollBar.Minimum = axis.ActualMinimum;
                scrollBar.Maximum = axis.ActualMaximum;
            }

            // Steps are a tenth and a twentieth of the summed magnitudes of the range ends: a
            // range of -100..100 gives t = 200, LargeChange 20 and SmallChange 10.
            double t = Math.Abs(scrollBar.Minimum) + Math.Abs(scrollBar.Maximum);
            scrollBar.Value = double.IsNaN(val) ? ((scrollBar.Maximum + scrollBar.Minimum) / 2) : val;
            scrollBar.LargeChange = t / 10;
            scrollBar.SmallChange = t / 20;

        }

        private void OnMashtabYdiv2(object sender, RoutedEventArgs e)
        {
            // Zooms Y out by two around 0 and doubles kY; the scrollbar range follows the axis
            // while its value is kept, and the final ChangeYAxe call recomputes kY from the actual
            // spans.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    Axis axeY = mm.ModelOscil.Axes[i];
                    boNoChangeAxisY = true;
                    axeY.ZoomAt(0.5, 0);
                    boNoChangeAxisY = false;

                    kY *= 2;
                    boNoChangeValueSCY = true;
                    SetSb(sbY, axeY, sbY.Value);
                    boNoChangeValueSCY = false;

                }
            }
            oxypGraphOscil.RefreshPlot(false);
            ChangeYAxe(null, null);
        }

        private void OnMashtabYmul2(object sender, RoutedEventArgs e)
        {
            // Zooms Y in by two around 0 and halves kY, with the same flag handling and final
            // ChangeYAxe call.
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    Axis axeY = mm.ModelOscil.Axes[i];
                    boNoChangeAxisY = true;
                    axeY.ZoomAt(2, 0);
                    boNoChangeAxisY = false;

                    kY /= 2;
                    boNoChangeValueSCY = true;
                    SetSb(sbY, axeY, sbY.Value);
                    boNoChangeValueSCY = false;

                }
            }
            oxypGraphOscil.RefreshPlot(false);
            ChangeYAxe(null, null);
        }

        private void sbX_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {

        }

        /// <summary>
        /// перемещение по оси X
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы изменения</param>
        private void sbX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Pans X; changes made by SetSb are ignored here.
            if (boNoChangeValueSCX)
                return;

            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 0) continue;
                    Axis axe = mm.ModelOscil.Axes[i];
                    double ymin = axe.DataMinimum;
                    double ymax = axe.DataMaximum;

                    if (e != null)
                    {
                        // The half-width is kX times half the summed magnitudes of the data range,
                        // centred on the new scrollbar value: data 0..400 with kX 0.5 gives 100,
                        // so moving to 250 shows 150..350.
                        double d1 = kX * (Math.Abs(ymax) + Math.Abs(ymin)) / 2;
                        boNoChangeAxisX = true;
                        // The reset runs with boNoChangeAxisX raised, and ChangeXAxe runs at the
                        // end to refresh kX and the markers.
                        axe.Reset();
                        boNoChangeAxisX = false;

                        axe.Minimum = (double)e.NewValue - d1;
                        axe.Maximum = (double)e.NewValue + d1;
                    }
                }
            }
            oxypGraphOscil.RefreshPlot(false);
            ChangeXAxe(null, null);
        }

        private void sbY_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// перемещение по оси Y
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы изменения</param>
        private void sbY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Y counterpart of sbX_ValueChanged: data -100..100 with kY 0.5 gives a half-width of
            // 50, so value 20 shows -30..70.
            if (boNoChangeValueSCY)
                return;
            if ((mm != null) && (mm.ModelOscil != null) && (mm.ModelOscil.Axes != null))
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    Axis axe = mm.ModelOscil.Axes[i];
                    double ymin = axe.DataMinimum;
                    double ymax = axe.DataMaximum;
                    if (e != null)
                    {
                        double d1 = kY * (Math.Abs(ymax) + Math.Abs(ymin)) / 2;
                        boNoChangeAxisY = true;
                        axe.Reset();
                        boNoChangeAxisY = false;
                        axe.Minimum = (double)e.NewValue - d1;
                        axe.Maximum = (double)e.NewValue + d1;
                    }
                }
            }
            oxypGraphOscil.RefreshPlot(false);
            ChangeYAxe(null, null);
        }

        #endregion Axe_Y

        #region Axe_X

        /// <summary>
        /// Выгрузка данных графиков в Excel
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы клика</param>
        private void toExcel(object sender, RoutedEventArgs e)
        {

            // Prepares the data exactly as onViewTable does, but instead of showing the table
            // window it calls that window's Excel export directly with null arguments.
            if ((mm == null) || (mm.ModelOscil == null))
                return;
            if (mm.ModelOscil.Series == null)
                return;

            if (mm.ModelOscil.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000);
                return;
            }

            string sTmp = proc.CheckCreateTmpFile("rethf64.tmp", 0, 3);
            var plot = oxypGraphOscil;
            if (plot == null)
            {
                throw new System.ArgumentNullException("plot");
            }

            try
            {
                plot.SaveXaml(sTmp);
            }
            catch (Exception)
            { }

            common_proc.wTableGraph twindow = new common_proc.wTableGraph()
            {
                GraphHeight = plot.ActualHeight,
                GraphWidth = plot.ActualWidth,
                TypeDG = 3,
                PathXamlGraphFile = sTmp,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            twindow.BindData(mm.ModelOscil, "0.000000 NO", /*BindeType*/ 0, /*PrintSelectedGraph*/ 0);

            twindow.printMenuitem_Click_Excel(null, null);
        }

        /// <summary>
        /// Выгрузка в Word интересующих графиков
        /// </summary>
        /// <param name="sender">источник вызова</param>
        /// <param name="e">аргументы клика</param>
        private void toWord(object sender, RoutedEventArgs e)
        {
            // As toExcel, but calls the Word export of the table window.
            if ((mm == null) || (mm.ModelOscil == null))
                return;
            if (mm.ModelOscil.Series == null)
                return;

            if (mm.ModelOscil.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000);
                return;
            }
            string sTmp = proc.CheckCreateTmpFile("rethf64.tmp", 0, 3);
            var plot = oxypGraphOscil;
            if (plot == null)
            {
                throw new System.ArgumentNullException("plot");
            }

            try
            {
                plot.SaveXaml(sTmp);
            }
            catch (Exception)
            { }

            common_proc.wTableGraph twindow = new common_proc.wTableGraph()
            {
                GraphHeight = plot.ActualHeight,
                GraphWidth = plot.ActualWidth,
                TypeDG = 3,
                PathXamlGraphFile = sTmp,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            twindow.BindData(mm.ModelOscil, "0.000000 NO", /*BindeType*/ 0, /*PrintSelectedGraph*/ 0);

            twindow.printMenuitem_Click_Word(null, null);
        }

        #endregion Axe_X

    }
}
