/*
 * Runs a two-phase receiver check in a WPF window. First the operator raises the generator voltage
 * by hand while each captured oscillogram frame is filtered in the frequency domain and redrawn;
 * pressing Next stores the voltage reached and halves it. Then a worker thread steps the generator
 * through the frequency offsets held in Param10 to Param22, and the RMS level measured at each
 * offset is plotted and stored. The worker loop Do and the message handler ReceiveMsg hand the
 * turn to each other through the volatile flags boReadySend_Gen and boReadyRead_Ampl. iStep holds
 * the phase, and onStart switches the whole run on and off. SetParam and GetParam exchange results
 * with the stored test data, and the XML save and load methods keep settings and curves in a file.
 */
using DrvRetHF64;
using OxyPlot;
using Proc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using common_sp;
using common_sp.Graph;
using proc_func_const;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Interaction logic for check_36.xaml
    /// </summary>
    public partial class check_36 : CheckMain
    {
        /// <summary>
        /// View model behind the oscillogram plot. The constructor creates it and sets it as
        /// DataContext, and every oscillogram helper at the end of the class checks it, its model
        /// and its series for null before touching points.
        /// </summary>
        private ViewModelOscil_ch36 mm;
        private bool bo1111;
        private int icountprov;
        /// <summary>
        /// Backing fields for the public properties below. Most setters also refresh a bound text
        /// box or rerun CheckErrorsParam, so code that must update the screen assigns the property
        /// and not the field.
        /// </summary>
        private double _dFprm_;
        private double _dR1_;
        private double _dR2_;
        private double _dF1_;
        private double _dF2_;
        private double _deltaF_;
        private double _dU_;
        private double _dUчувст_;
        private double _dUувч_;
        private double _dUпч_;
        private double _dUвых_;
        private double _dIzm_In_;
        private double _dIzm_Out_;
        private double _dIzm_Zatuch_;
        private double _dFtek_;
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;
        private double Ampl;
        private byte _iPredelU;
        private bool _cb3Graph;
        /// <summary>
        /// The four axis limits are static, so every instance of this window shares them. Their
        /// property setters also copy each value into the frequency-response graph control.
        /// </summary>
        private static double _dXmin;
        private static double _dXmax;
        private static double _dYmin;
        private static double _dYmax;
        /// <summary>
        /// When all four flags are false, the frequency-response graph is auto-scaled after each
        /// new point. When any of them is true, the stored limits are applied through
        /// Set_AXES_MinMax instead.
        /// </summary>
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;
        /// <summary>
        /// Instrument code that SetTextForPredel uses to choose, label or hide the two range
        /// buttons. It is saved and loaded under the Pribors element.
        /// </summary>
        private byte iCheckPribor;
        private byte byCount;
        /// <summary>
        /// Bits 1 and 2 of the byte that arrives with message 190, command 44, read with GetBit.
        /// They are written on the message path and read inside UI-thread calls, and they are
        /// declared volatile.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;
        /// <summary>
        /// Counts incoming messages while iStep is 1, so that D1 is checked only after several
        /// messages. The 100000/105 handler and the 190/44 handler both increment it, and the 905
        /// handler zeroes it after each oscillogram frame.
        /// </summary>
        protected byte iCount;
        protected byte iCount1;
        /// <summary>
        /// Index into N, choosing which attenuation threshold steps 7 to 10 are working on. Step 6
        /// resets it to 0 and step 10 advances it.
        /// </summary>
        protected byte iCountN;
        private double Garm1;
        private byte bCount;
        /// <summary>
        /// Number of frames already discarded for the current sweep point. The sweep branch of the
        /// 905 handler records a frame only once this has reached 1, so each point costs two
        /// captures, and it then zeroes the count again.
        /// </summary>
        private byte bCountIzm;
        private double[] arr2;
        private double UstepK;
        private double UstepM;
        private byte D1_b;
        private byte D1_e;
        private byte D2_b;
        private byte D2_e;
        /// <summary>
        /// True while a run is active; only onStart flips it. CalcRms and the oscillogram
        /// processing poll it and give up part way once it turns false, so a stop takes effect even
        /// in the middle of a long frame.
        /// </summary>
        private volatile bool boStart_Stop;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake between Do and ReceiveMsg. boReadyRead_Ampl means a frame has been requested
        /// and its result is awaited; boReadySend_Gen means the result is in and Do may move the
        /// generator on. Do waits while the send flag is clear, and also while the read flag is
        /// set.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// Worker that runs Do. onStart creates it and RequestStopThread stops it.
        /// </summary>
        private Thread Thread;
        /// <summary>
        /// Exit condition of the loop in Do. Every stop path sets it so that the worker leaves its
        /// loop.
        /// </summary>
        private volatile bool boStop;
        /// <summary>
        /// Gate for the worker and for the frame handler. While it is false, Do idles in 20 ms
        /// sleeps and the 905 handler drops incoming frames. It is cleared around each modal
        /// prompt, so nothing is measured while the operator reconnects the meter.
        /// </summary>
        private volatile bool _boStart_;
        private bool bo3db;
        /// <summary>
        /// Phase of the run. It is 0 when idle, 10000 during the manual search for the clipping
        /// voltage, and 1 upward during the frequency sweep. In the sweep, Do advances it before
        /// each new frequency, and ReceiveMsg stores each result according to its value.
        /// </summary>
        private int iStep;
        private int iStep2;
        /// <summary>
        /// Both of these, together with boReadyRead_Ampl, must be true before the 100000/105
        /// handler acts. That handler clears both again after each reading it takes.
        /// </summary>
        private bool boIzmIn1;
        private bool boIzmIn2;
        /// <summary>
        /// Set by onNext so that Do first waits 1.5 s after the first sweep frequency is output. Do
        /// then asks for the first frame without stepping the frequency.
        /// </summary>
        private bool boFirstPoint;
        private bool boLoad;
        private double zatFpr;
        private double dFmax;
        private double dFmin;
        private const double iCountPoints = 15;
        /// <summary>
        /// Lowest attenuation seen so far. onStart resets it to MaxValue, and it is lowered only
        /// when a sweep result arrives while iStep is not above 0.
        /// </summary>
        private double Pmin = double.MaxValue;
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// One-based number of the graph whose series carries the legend title. SetTitleActiveGraph
        /// subtracts one from it to get the series index.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        /// <summary>
        /// Signed voltage increment that the 100000/105 handler last added to dUout.
        /// </summary>
        private double Ustep = 0.02;
        protected bool boFirst = true;
        /// <summary>
        /// Attenuation thresholds for steps 7 to 10, chosen by iCountN. Each threshold is also the
        /// X coordinate of the point that steps 9 and 10 add to graphs 1 and 2.
        /// </summary>
        protected double[] N = new double[] { 3, 6, 10, 14, 20 };
        /// <summary>
        /// Frame length that StartOscilADC1 sends to the device. The 905 handler also uses it as
        /// the upper index limit when it copies samples. The value 1024 holds only until
        /// StartOscilADC1 first computes a length.
        /// </summary>
        private uint ui32_lenData_ = 1024;
        private uint ui32_lenData = 1024;
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;
        /// <summary>
        /// Last input state chosen with the radio buttons, 1 to 3. The stop branch of onStart
        /// replays the matching handler to restore the D1 and D2 check boxes.
        /// </summary>
        private int bSost = 1;
        private volatile bool StopAutoVGen = true;
        /// <summary>
        /// Band edges that onStart parses from Param1 and Param2. They stay NaN until a run starts.
        /// </summary>
        private double dFн = double.NaN;
        private double dFв = double.NaN;
        /// <summary>
        /// Generator limits. btnUp_Click and btnDown_Click keep dUout within Umin..Umax, and Do
        /// ends the sweep when dFtek leaves Fmin..Fmax.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Fmin = Constants.MIN_FREQ_GEN_1;
        private double Fmax = Constants.MAX_FREQ_GEN_1;
        private int iCount20 = 48;
        /// <summary>
        /// Time of the last frame request or processed frame. Do measures its 10 s timeout and its
        /// 1.5 s first-point delay from here.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// Invariant culture for every number written to or read from the graph XML, so a file
        /// reads back the same whatever the machine's locale.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        private double dStepF = 1000;
        /// <summary>
        /// Highest value of iStep - 1 that Do accepts. That value, 13, matches the thirteen sweep
        /// entries Param10 to Param22.
        /// </summary>
        private int iStepMax = 13;
        /// <summary>
        /// Voltage step for one press of ▲ or ▼; holding Shift multiplies it by ten.
        /// </summary>
        private double dStep = 0.001;

        /// <summary>
        /// Parameterless constructor. It only allocates the parameter arrays and builds the XAML
        /// tree. The mediator constructor calls it first, so the named controls already exist when
        /// later property setters refresh them.
        /// </summary>
        public check_36()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Calls the parameterless constructor, registers with the mediator, and then sets defaults
        /// through the property setters, which refresh text boxes and rerun CheckErrorsParam. The
        /// last assignment to each property is the one that counts: deltaF ends at 1000, dF1 at 0
        /// and dF2 at 120, while dUout, dFtek and the measured values end at double.MinValue.
        /// </summary>
        public check_36(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            iCheckPribor = 3; // Генер и изм
            oxypGraph_AFC.ReesterTypeRecord = 3;
            iPredelU = 2;
            cb3Graph = true;
            iCountDiv = 8;

            // double.MinValue serves throughout as the marker for a value not yet measured. The
            // sensitivity check in the 100000/105 handler compares against double.MinValue / 2 to
            // recognise it.
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

            dIzm_In =
            dIzm_Out =
            dIzm_Zatuch = dUчувст = dUпч = dUвых = dUувч = double.MinValue;

            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

            dR1 = 75;
            dR2 = 75;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 0.5;


            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 1;

            dF1 = 210e3;
            dF2 = 10e3;
            deltaF = 1e3;
            dUout = double.MinValue;

            dIzm_In =
            dIzm_Out = double.MinValue;

            dF1 = 0.0;
            dF2 = 120;
            deltaF = 1.0;
            dUout = 0.0;

            // ось Х
            dXmin = 0;
            dXmax = 120;

            dYmin = 0;
            dYmax = 120;

            // dTpause is static and receives the 15 held in iCountPoints.
            dTpause = iCountPoints;

            dF1 = 0.0;
            dF2 = 120;
            deltaF = 1.0;
            dUout = double.MinValue;


            dFtek = double.MinValue;

            InitializeComponent();

            // Applies input state 1, which ticks both input check boxes and records bSost as 1.
            rb_сост1_Checked(null, null);
            SetNorma();
            Set_F(false);
            deltaF = 1000;

            dUout = dFtek =
            dIzm_Out = dIzm_In = double.MinValue;

            // The view model serves both as the DataContext and as the source that the oscillogram
            // helpers reach through mm.
            DataContext = mm = new ViewModelOscil_ch36();

            if (mm != null
                && mm.ModelOscil_ch36 != null
                && mm.ModelOscil_ch36.Series != null
                && mm.ModelOscil_ch36.Series.Count > 0)
            {
                // Switches every oscillogram series to canonical-spline interpolation. The cast to
                // LineSeries throws for any other series type, and the catch then leaves the
                // remaining series as they are.
                try
                {
                    foreach (LineSeries item in mm.ModelOscil_ch36.Series.Select(t => (LineSeries)t))
                    {
                        item.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
                    }
                }
                catch (Exception) { }
            }

            // Titles the frequency-response axes and sets their limits to NaN, which lets OxyPlot
            // work out the range from the data.
            if (oxypGraph_AFC.AssertAxes())
            {
                SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ТП");

                Axis axisY = oxypGraph_AFC.mm.Model.Axes[0];
                axisY.Title = "В";
                axisY.Maximum = double.NaN;
                axisY.Minimum = double.NaN;

                Axis axisX = oxypGraph_AFC.mm.Model.Axes[1];
                axisX.Title = "Гц";
                axisX.Maximum = double.NaN;
                axisX.Minimum = double.NaN;
            }

            // Subscribes to band changes reported by the graph control; OnPolosa is the handler.
            oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
        }

        private void Set_F(bool bo = true)
        {
        }

        #region Предыдущие исп

        /// <summary>
        /// Renders the frequency-response graph to a PNG in the temp folder and stores it
        /// Base64-encoded in ParamGraph1. ParamGraph1 is cleared first, so any failure leaves it
        /// empty. Up to ten fresh GUID names are tried, and names that already exist are skipped.
        /// The loop ends at the first successful encode, or as soon as the bitmap is missing or
        /// empty; a read error returns at once.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                ParamGraph1 = String.Empty;

                String Temp = Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\";
                proc.CheckCreateDirectory(Temp);

                for (int i = 0; i < 10; i++)
                {
                    String FileBmp = Path.ChangeExtension(Temp + Guid.NewGuid().ToString(), "png");

                    if (!File.Exists(FileBmp))
                    {
                        oxypGraph_AFC.oxypGraph.SaveBitmap(FileBmp, 735, 377);

                        if (!File.Exists(FileBmp))
                        {
                            break;
                        }

                        String stBase64 = String.Empty;

                        // Open file for reading
                        FileStream fs;
                        byte[] binaryData;

                        try
                        {
                            // Reads the whole file with one Read call sized to fs.Length. A read
                            // failure is written to the console and returns with ParamGraph1 still
                            // empty.
                            fs = new FileStream(FileBmp,
                                                     FileMode.Open, FileAccess.Read);
                            binaryData = new Byte[fs.Length];
                            fs.Read(binaryData, 0, (int)fs.Length);
                            fs.Close();
                        }
                        catch (Exception exp)
                        {
                            Console.WriteLine("{0}", exp.Message);
                            return;
                        }

                        if (binaryData.Length == 0)
                        {
                            break;
                        }

                        // Convert the binary input into Base64 UUEncoded output.
                        try
                        {
                            stBase64 = System.Convert.ToBase64String(binaryData,
                                                                     0,
                                                                     binaryData.Length);

                            ParamGraph1 = stBase64;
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
            catch (Exception e)
            {
                Console.WriteLine(@"Ошибка записи picture в Data %s", e.ToString());
            }
        }

        /// <summary>
        /// Captures the graph picture while the window is still open, then closes with a positive
        /// result.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();
            DialogResult = Result = true;
            Close();
        }
        #endregion

        #region Доступ к данным

        public double dFprm_
        {
            get { return _dFprm_; }
            set
            {
                _dFprm_ = value;

                // Refreshes the Fprm box, reruns the parameter check and calls Set_F without
                // forcing.
                tbFprm.UpdateDataFrameworkElement();

                CheckErrorsParam();
                Set_F(false);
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

        /// <summary>
        /// dF1, dF2 and dUout rerun CheckErrorsParam on every assignment, including those made in
        /// the constructor and in LoadXmlFileGraph.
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

        public double deltaF
        {
            get { return _deltaF_; }
            set
            {
                _deltaF_ = value;
                tbdeltaU.UpdateDataFrameworkElement();
            }
        }


        public double dUout
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                tbUout.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// dUчувст, dUувч, dUпч and dUвых are plain stores with no screen update. dUувч and dUпч
        /// are the reference levels for steps 9 and 10, and dUчувст is the reference for the
        /// attenuation computed from step 7 onward.
        /// </summary>
        public double dUчувст
        {
            get { return _dUчувст_; }
            set
            {
                _dUчувст_ = value;
            }
        }

        public double dUувч
        {
            get { return _dUувч_; }
            set
            {
                _dUувч_ = value;
            }
        }

        public double dUпч
        {
            get { return _dUпч_; }
            set
            {
                _dUпч_ = value;
            }
        }

        public double dUвых
        {
            get { return _dUвых_; }
            set
            {
                _dUвых_ = value;
            }
        }

        /// <summary>
        /// Refreshes tbIzm_In. It holds the RMS of the latest processed frame; the sweep plots this
        /// value, and the automatic range choice scales it by 1.3.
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
        /// Attenuation in dB. The sweep computes it from dUout and dIzm_In; the 100000/105 handler
        /// computes it from dIzm_Out and dUчувст.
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
        /// Offset of the current point from the chosen band edge. dFtek is this offset added to or
        /// subtracted from that edge. The sweep plots its results against this offset, not against
        /// dFtek, and StartOscilADC1 derives the frame length from it.
        /// </summary>
        public double dFtekНЧ;

        /// <summary>
        /// Absolute generator frequency passed to StartOut1, Out_U_F1_Out1 and the log lines; the
        /// setter refreshes tbFtek.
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

        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set
            {
                _dFpolosa_Central = value;
            }
        }

        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set
            {
                _dFpolosa_Left = value;
            }
        }

        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set
            {
                _dFpolosa_Right = value;
            }
        }

        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set
            {
                _dFpolosa_ = value;
            }
        }

        /// <summary>
        /// Saved and loaded under the Izmeritel element. LoadXmlFileGraph casts the parsed int to
        /// byte before assigning it here.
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

        public static double dTpause { get; set; }


        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set
            {
                _cb3Graph = value;
                cb_Nalogenie.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// Also copies the value into oxypGraph_AFC, when the control exists, so that
        /// Set_AXES_MinMax on the control works with the same limit. The backing field is static.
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

        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                cb_minX.UpdateDataFrameworkElement();
            }
        }

        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                cb_maxX.UpdateDataFrameworkElement();
            }
        }

        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                cb_minY.UpdateDataFrameworkElement();
            }
        }

        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                cb_maxY.UpdateDataFrameworkElement();
            }
        }

        private double dfpolosa = 18e3;

        protected double zatuch { get; set; }

        #endregion

        #region Обработка событий

        private void OnPolosa(object sender, EventArgs e)
        {
        }

        void OnAnnotation(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clamps dfreq into the range dF1min..dF1max. The lower bound is applied last, so it wins
        /// if the bounds cross, and the method returns true in every case. With bounds of 1000 and
        /// 400000, an input of 500000 gives 400000 and an input of 50 gives 1000.
        /// </summary>
        private bool CheckFreq(double dfreq, out double freq)
        {
            freq = dfreq;

            if (dfreq > dF1max)
            {
                freq = dF1max;
            }

            if (dfreq < dF1min)
            {
                freq = dF1min;
            }
            return true;
        }

        #endregion Обработка событий

        #region Одна точка и обработка

        #region Начальные и конечные условия

        /// <summary>
        /// Sends a control byte that is zero when boOn is false, and that has bit 1 set by SetBit
        /// when boOn is true.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            byte bK = 0;

            if (boOn)
            {
                bK = (byte)proc_func_const.proc.SetBit(bK, 1);
            }

            SendMsg(90, 39, bK);
        }

        /// <summary>
        /// Static divider shared by all instances. StartOscilADC1 sets it to 250 and sends it as a
        /// byte, and the oscillogram X coordinate multiplies by it before dividing by 50000.
        /// </summary>
        public static int iCountDiv { get; set; }

        /// <summary>
        /// Configures capture for ADC 1 and starts it. It works out a frame length from the current
        /// offset and clamps it, then sends, in this order: the length, the divider, the value 1
        /// under command 15 (the same command that later carries a range chosen by CalcPredelAuto),
        /// port 0, and two commands with no value. It returns true in every case.
        /// </summary>
        private bool StartOscilADC1()
        {
            bool boOK = true;
            iCountDiv = 250;
            // The frame length is 50,000,000 / (iCountDiv × dFtekНЧ), which is 200000 / dFtekНЧ
            // with the divider at 250. An offset of 3120 gives about 64 and an offset of 24 gives
            // about 8333, and both are raised to the floor of 10232. Only offsets below about 19.5
            // exceed that floor, and anything above 512 × 1024 is capped.
            ui32_lenData = (uint)(50000000.0 / (iCountDiv * proc_func_const.proc.CheckZero(dFtekНЧ, 1e-6)));
            if (ui32_lenData < 10232)
            {
                ui32_lenData = 10232;
            }

            if (ui32_lenData > 512 * 1024)
            {
                ui32_lenData = 512 * 1024;
            }

            SendMsg(Constants.GROUP_SetData, 903, ui32_lenData);

            SendMsg(Constants.GROUP_SetData, 53, (byte)iCountDiv);


            byte bReg = 1;

            SendMsg(Constants.GROUP_SetData, 15, bReg);

            byte bIpPort = 0;

            SendMsg(Constants.GROUP_SetData, 21, bIpPort);

            SendMsg(Constants.GROUP_SetData, 60);

            SendMsg(Constants.GROUP_SetData, 1);

            return (boOK);
        }

        /// <summary>
        /// Requests a single capture. The log entry is queued on the current thread's dispatcher,
        /// while the request itself is sent at once.
        /// </summary>
        private void ShotOscilADC1()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Constants.NUM_EVENT_Log, 1, "АЦП 1 запрос на данные осцилл однократно");
            }));

            SendMsg(Constants.GROUP_SetData, 48, 1u);
        }

        /// <summary>
        /// Stops capture, passing the window itself as the message parameter.
        /// </summary>
        private void StopOscilADC1()
        {
            SendMsg(Constants.GROUP_SetData, 2, this);
        }

        /// <summary>
        /// Returns the RMS of the signal about its own mean, so any DC offset is removed, over the
        /// samples that come before the first sample whose magnitude exceeds 5000. It gives
        /// double.MinValue when there are no such samples, and 0 when the run is stopped part way.
        /// For example, the samples 1, 3, 1, 3 have mean 2 and deviations of ±1, giving 1.
        /// </summary>
        private double CalcRms(double[] Data)
        {
            if (Data.Length == 0)
            {
                return double.MinValue;
            }
            
            proc_func_const.proc.DoEvents(true);

            int iCount = 0;
            double dRMS = 0;

            double dMid = 0;
            var st = DateTime.Now;

            dMid = 0;

            foreach (double d in Data)
            {
                if (!boStart_Stop)
                {
                    return 0;
                }

                // A magnitude above 5000 marks the end of valid data. The 905 handler uses the
                // same cutoff when it copies and draws a frame.
                if (Math.Abs(d) > 5000)
                {
                    break;
                }

                dMid += d;
                iCount++;

                // Both passes pump DoEvents at most every 0.1 s, so the window keeps responding
                // while a long frame is processed on the UI thread.
                var ts = DateTime.Now - st;
                if (ts.TotalSeconds > 0.1)
                {
                    st = DateTime.Now;
                    proc_func_const.proc.DoEvents(true);
                }
            }

            if (iCount == 0)
            {
                return double.MinValue;
            }

            dMid = dMid / iCount;

            iCount = 0;
            foreach (double d in Data)
            {
                if (!boStart_Stop)
                {
                    return 0;
                }

                if (Math.Abs(d) > 5000)
                {
                    break;
                }

                double d1 = (d - dMid);
                dRMS += d1 * d1;
                iCount++;

                var ts = DateTime.Now - st;
                if (ts.TotalSeconds > 0.1)
                {
                    st = DateTime.Now;
                    proc_func_const.proc.DoEvents(true);
                }
            }

            if (iCount == 0)
            {
                return double.MinValue;
            }

            dRMS = Math.Sqrt(dRMS / iCount);

            proc_func_const.proc.DoEvents(true);

            return (dRMS);
        }

        #endregion Начальные и конечные условия

        #region Приём сообщений

        /// <summary>
        /// Handles four messages: a notice that is answered with a data request, an oscillogram
        /// frame, a reading that drives the step sequence, and the state of the discrete inputs.
        /// The base class sees every message first, and nothing here runs unless boE is set
        /// afterwards.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);


            if (!boE)
            {
                return;
            }

            // Answered only while the window is visible. The request is sent through
            // Dispatcher.Invoke, so it goes out from the UI thread.
            if (message == 121 && command == 50)
            {
                if (!this.IsVisible)
                    return;

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(Constants.NUM_EVENT_Log, 1, "АНКА 36  запрос данных с оссцил");
                }));

                Dispatcher.Invoke(new Action(() =>
                {
                    SendMsg(Constants.GROUP_SetData, 49);
                }));

            }
            else if (message == 121 && command == 905)
            {
                // Frames are dropped while the window is hidden, while _boStart_ is false, or when
                // there is no payload. Only a payload whose type code is Object passes the type
                // test, and it is then treated as a double array.
                if (!this.IsVisible)
                    return;

                if (!_boStart_)
                    return;

                if (oParam1 == null)
                {
                     return;
                }

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(Constants.NUM_EVENT_Log, 1, "АНКА 36  данные с оссцил получены");
                }));

                TypeCode iType1 = Type.GetTypeCode(oParam1.GetType());

                if (iType1 != TypeCode.Object)
                {
                    return;
                }

                double[] Arr = (double[])oParam1;

                // Manual search phase, entered when onStart sets iStep to 10000. The frame is
                // filtered, drawn as a triggered trace and measured, and the next capture is
                // requested straight away. Frames therefore keep following one another until
                // onNext changes iStep.
                if (iStep > 9999)
                {
                    ClearPointsOscilAll();

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (boStop)
                        {
                            return;
                        }

                        bool boSt = false;
                        int i1 = 0;

                        int i2 = 0;

                        // Arr2 has the full frame length. Samples after the first magnitude above
                        // 5000, or past index ui32_lenData, stay zero.
                        double[] Arr2 = new double[Arr.Length];

                        var st = DateTime.Now;

                        // Обрезка последних данных
                        for (i1 = 0; i1 < Arr.Length; i1++)
                        {
                            var ts1 = DateTime.Now - st;
                            if (ts1.TotalSeconds > 0.1)
                            {
                                st = DateTime.Now;
                                proc_func_const.proc.DoEvents(true);
                            }

                            double x1 = Arr[i1];

                            if (Math.Abs(x1) > 5000 || i1 > ui32_lenData)
                            {
                                break;
                            }

                            Arr2[i1] = x1;
                        }

                        int iCount1 = Arr2.Length;

                        // The transform block runs only when Make2inX returns a length no greater
                        // than the frame; Arr2 is cut to that length before the FFT.
                        int iLen1 = proc_func_const.proc.Make2inX(iCount1);

                        if (iLen1 <= iCount1)
                        {
                            Array.Resize<double>(ref Arr2, iLen1);
                            Proc.Complex[] ComplexArr = Proc.Fourier.FFT(Arr2);

                            int i2_ = ComplexArr.Length / 2;

                            for (int i1_ = 0; i1_ < ComplexArr.Length; i1_++)
                            {
                                if (!boStart_Stop)
                                {
                                    break;
                                }

                                var ts1 = DateTime.Now - st;
                                if (ts1.TotalSeconds > 0.1)
                                {
                                    st = DateTime.Now;
                                    proc_func_const.proc.DoEvents(true);
                                }

                                // Clears the bins within 800 of the middle index, which for a real
                                // input holds the highest frequencies, so the inverse transform
                                // yields a low-passed signal. For 16384 samples the middle index
                                // is 8192, and bins 7393 to 8991 are cleared.
                                if ((i1_ > i2_ - 0x320 && i1_ < i2_ + 0x320) || (i1_ > i2_ - 0x0A && i1_ < 0x0A))
                                {
                                    ComplexArr[i1_].Re = 0;
                                    ComplexArr[i1_].Im = 0;
                                }


                            }

                            Proc.Complex[] ComplexArr2 = Proc.Fourier.IFFT(ComplexArr);

                            if (!boStart_Stop)
                            {
                                return;
                            }

                            for (int i1_ = 0; i1_ < ComplexArr2.Length; i1_++)
                            {
                                if (!boStart_Stop)
                                {
                                    break;
                                }

                                var ts1 = DateTime.Now - st;
                                if (ts1.TotalSeconds > 0.1)
                                {
                                    st = DateTime.Now;
                                    proc_func_const.proc.DoEvents(true);
                                }

                                // Each real part is divided by the transform length as it is
                                // copied back. Arr is then cut to that length, which drops the
                                // unfiltered tail.
                                Arr[i1_] = ComplexArr2[i1_].Re / ComplexArr2.Length;
                            }
                            Array.Resize<double>(ref Arr, iLen1);
                        }

                        if (!boStart_Stop)
                        {
                            return;
                        }

                        // Trace trigger. Positive smoothed values are skipped, the first negative
                        // value is skipped as well, and drawing begins at the next value that is
                        // not positive. Successive frames therefore start near a falling zero
                        // crossing and line up on screen.
                        bool bo1 = true;

                        for (i1 = 4; i1 < Arr.Length; i1++)
                        {
                            if (!boStart_Stop)
                            {
                                break;
                            }

                            var ts1 = DateTime.Now - st;
                            if (ts1.TotalSeconds > 0.1)
                            {
                                st = DateTime.Now;
                                proc_func_const.proc.DoEvents(true);
                            }

                            double x1 = Arr[i1];

                            if (Math.Abs(x1) > 5000 || i1 > ui32_lenData)
                            {
                                break;
                            }

                            double x2 = 0;

                            // Each drawn value is the mean of the five samples ending at i1, which
                            // smooths the trace.
                            if (i1 >= 4)
                            {
                                Queue<double> q1 = new Queue<double>();
                                for (int j = i1 - 4; j <= i1; j++)
                                {
                                    q1.Enqueue(Arr[j]);
                                }

                                x2 = q1.Count == 0 ? 0 : q1.Average();
                            }
                            else
                            {
                                x2 = x1;
                            }

                            if (bo1 && x2 < 0)
                            {
                                bo1 = false;
                                continue;
                            }
                            else if (!boSt)
                            {
                                if (x2 > 0)
                                {
                                    continue;
                                }

                                boSt = true;
                            }

                            // X advances by iCountDiv / 50000 for each drawn value, which is 0.005
                            // with the divider at 250. Drawing stops after the value whose X
                            // passes 5.5, about 1100 values in, while the X axis below is fixed to
                            // 0..5.
                            double X = i2 * iCountDiv / (50000.0);
                            AddPointToOscil(X, x2);

                            if (X > 5.5)
                            {
                                break;
                            }

                            i2++;
                        }

                        // Makes the Y axis symmetric about zero, using the larger magnitude of the
                        // two data extremes. For extremes of 0.8 and -1.2, the axis spans -1.2 to
                        // 1.2.
                        if (mm.ModelOscil_ch36.Axes != null && mm.ModelOscil_ch36.Axes.Count > 1)
                        {
                            mm.ModelOscil_ch36.Axes[1].Maximum = 5;
                            mm.ModelOscil_ch36.Axes[1].Minimum = 0;
                            double x1_ = mm.ModelOscil_ch36.Axes[0].DataMaximum;

                            if (Math.Abs(mm.ModelOscil_ch36.Axes[0].DataMinimum) > x1_)
                            {
                                x1_ = Math.Abs(mm.ModelOscil_ch36.Axes[0].DataMinimum);
                            }

                            mm.ModelOscil_ch36.Axes[0].Maximum = x1_;
                            mm.ModelOscil_ch36.Axes[0].Minimum = -x1_;
                        }

                        oxypGraphOscil_ch36.ResetAllAxes();

                        if (!boStart_Stop)
                        {
                            return;
                        }

                        oxypGraphOscil_ch36.RefreshPlot(true);

                        // Measured on the filtered, trimmed frame. A result that is not positive,
                        // meaning no valid samples or a stop, leaves the previous dIzm_In in
                        // place.
                        double dRMS_ = CalcRms(Arr);
                        if (dRMS_ > 0)
                        {
                            dIzm_In = dRMS_;
                        }

                        // Automatic range. CalcPredelAuto receives 1.3 × dIzm_In and the current
                        // ADC 1 range in b1. When it returns true, the new range is sent, the code
                        // waits 500 ms, sends one further command and logs the change.
                        RetomHF64_Parameters par = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                        bool boLoadNotGet_ = false;

                        if (par != null)
                        {
                            if (par.ADC1.ParamADC.bPredel.HasValue)
                            {
                                boLoadNotGet_ = false;
                                byte b1 = par.ADC1.ParamADC.bPredel.Value;
                                if (CorrectParam.CalcPredelAuto(20, dIzm_In * 1.3, ref b1, 26, drv))
                                {
                                    SendMsg(Constants.GROUP_SetData, 15, b1);
                                    proc_func_const.proc.ThreadSleep(500, 50, true);
                                    SendMsg(Constants.GROUP_SetData, 56, 48u);

                                    boLoadNotGet_ = true;
                                }
                            }
                        }

                        startTime_ = DateTime.Now;

                        if (boLoadNotGet_)
                        {
                            SendMsg(Constants.NUM_EVENT_Log, 1,
                                        $"АНКА 36 смена предела F= {dFtek} Гц");

                            boReadySend_Gen = false;
                            boReadyRead_Ampl = true;
                        }

                        startTime_ = DateTime.Now;

                        // Requesting the next capture here is what keeps the search phase running.
                        // Do re-requests a frame only when none has arrived for 10 s.
                        if (boStart_Stop)
                        {
                            SendMsg(Constants.NUM_EVENT_Log, 1,
                                $"Запрос данных с АЦП1 {DateTime.Now}");

                            ShotOscilADC1();
                        }

                        iCount = 0;
                    }));

                    bCountIzm = 0;

                }
                else
                {
                    // огибающая

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Sweep phase. Each frame is measured without filtering. A range change,
                        // or the first frame of a point, leads only to another capture; the frame
                        // recorded is the second one taken at an unchanged range.
                        double dRMS = CalcRms(Arr);

                        dIzm_In = dRMS;

                        RetomHF64_Parameters par = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                        bool boLoadNotGet_ = false;

                        if (par != null)
                        {
                            if (par.ADC1.ParamADC.bPredel.HasValue)
                            {
                                boLoadNotGet_ = false;
                                byte b1 = par.ADC1.ParamADC.bPredel.Value;
                                if (CorrectParam.CalcPredelAuto(20, dIzm_In * 1.3, ref b1, 26, drv))
                                {
                                    SendMsg(Constants.GROUP_SetData, 15, b1);
                                    proc_func_const.proc.ThreadSleep(500, 50, true);
                                    SendMsg(Constants.GROUP_SetData, 56, 48u);

                                    boLoadNotGet_ = true;
                                }
                            }
                        }

                        startTime_ = DateTime.Now;

                        // After a range change the point starts over. bCountIzm is zeroed, so two
                        // more frames are taken at the new range.
                        if (boLoadNotGet_)
                        {
                            SendMsg(Constants.NUM_EVENT_Log, 1,
                                        $"АНКА 36 смена предела F= {dFtek} Гц");

                            boReadySend_Gen = false;
                            boReadyRead_Ampl = true;
                            bCountIzm = 0;
                            ShotOscilADC1();
                            return;
                        }

                        // The first frame after the generator moves is discarded so that the
                        // reading can settle. Do's 10 s timeout runs from startTime_, which was
                        // reset just above.
                        if (bCountIzm < 1)
                        {
                            bCountIzm++;
                            boReadySend_Gen = false;
                            boReadyRead_Ampl = true;

                            SendMsg(
                                Constants.NUM_EVENT_Log, 1,
                                $"Запрос данных с АЦП1 {bCountIzm} {DateTime.Now}");

                            ShotOscilADC1();
                            return;
                        }
                        else
                        {
                            bCountIzm = 0;

                            // Attenuation in dB of dUout against twice the RMS. With dUout at 1
                            // and dIzm_In at 0.25, the result is 20·log10(2), about 6.02.
                            dIzm_Zatuch = 20 * Math.Log10(((double)dUout) / proc_func_const.proc.CheckZero(2 * dIzm_In, 1e-6));

                            // The plotted X is the offset dFtekНЧ and the plotted Y is the RMS
                            // itself, not the attenuation.
                            oxypGraph_AFC.InsertPointToGraph(1, dFtekНЧ, dIzm_In, 10);

                            // Do has already raised iStep and taken the frequency from Param(8 +
                            // iStep), so storing the result in Param(28 + iStep) pairs Param30
                            // with Param10 (24, as set by SetParam), up to Param42 with Param22.
                            // The reading at iStep 1, taken right after onNext, matches no case
                            // and is only plotted.
                            if (iStep > 0)
                            {
                                switch (iStep - 1)
                                {
                                    case 1:
                                        Param30 = dIzm_In.ToString();
                                        break;
                                    case 2:
                                        Param31 = dIzm_In.ToString();
                                        break;
                                    case 3:
                                        Param32 = dIzm_In.ToString();
                                        break;
                                    case 4:
                                        Param33 = dIzm_In.ToString();
                                        break;
                                    case 5:
                                        Param34 = dIzm_In.ToString();
                                        break;
                                    case 6:
                                        Param35 = dIzm_In.ToString();
                                        break;
                                    case 7:
                                        Param36 = dIzm_In.ToString();
                                        break;
                                    case 8:
                                        Param37 = dIzm_In.ToString();
                                        break;
                                    case 9:
                                        Param38 = dIzm_In.ToString();
                                        break;
                                    case 10:
                                        Param39 = dIzm_In.ToString();
                                        break;
                                    case 11:
                                        Param40 = dIzm_In.ToString();
                                        break;
                                    case 12:
                                        Param41 = dIzm_In.ToString();
                                        break;
                                    case 13:
                                        Param42 = dIzm_In.ToString();
                                        break;
                                }
                            }
                            else if (Pmin > dIzm_Zatuch)
                            {
                                Pmin = dIzm_Zatuch;
                            }

                            // With no fixed limit ticked, the graph auto-scales; otherwise the
                            // stored limits are applied again after each point.
                            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                            {
                                oxypGraph_AFC.onAutoScale(null, null);
                                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                            }
                            else
                            {
                                oxypGraph_AFC.Set_AXES_MinMax();
                            }

                            // Hands the turn back to Do. The send flag lets it move to the next
                            // frequency, and the cleared read flag stops it waiting.
                            SendMsg(Constants.NUM_EVENT_Log, 1, $"АНКА 36 ПЕРЕХОД НА СЛЕД ШАГ {iStep + 1}");

                            startTime_ = DateTime.Now;
                            boReadySend_Gen = true;
                            boReadyRead_Ampl = false;
                            return;
                        }
                    }));
                }

                return;
            }

            // Step sequence driven by readings that arrive as message 100000, command 105. Steps 1
            // to 4 move the voltage while watching the D1 input, and steps 5 and 6 record
            // reference levels. Steps 7 to 10 then repeat once for each threshold in N, each round
            // adding one point to graph 1 and one to graph 2.
            if (message == 100000 &&  command==105)
            {
                if (!(boReadyRead_Ampl && boIzmIn1 && boIzmIn2))
                {
                    return;
                }

                // From step 5 onward, the first two readings after each processed one are dropped
                // by handing the turn straight back, so only every third reading reaches the
                // switch.
                if (iCount1 < 2 && iStep > 4)
                {
                    iCount1++;

                    boReadyRead_Ampl = false;
                    ui32_MultGet++;

                    boIzmIn1 = boIzmIn2 = false;

                    boReadySend_Gen = true;
                    return;
                }

                iCount1 = 0;

                Dispatcher.Invoke(new Action(() =>
                {
                    // From step 7 onward, dIzm_Zatuch is recomputed as 20·log10(dIzm_Out /
                    // dUчувст), but only once dUчувст holds a real value and not the
                    // double.MinValue marker.
                    if (iStep >= 7)
                    {
                        if (dUчувст > double.MinValue / 2)
                        {
                            dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc_func_const.proc.CheckZero(dUчувст, 1e-6));
                        }
                    }

                    string st = $"на график  затух = {dIzm_Zatuch} дБ, Uизм {dIzm_In} В, "
                                + $"Uвыд = {dUout} / Uвч {dIzm_Out} В, Uчувст {dUчувст}, шаг {iStep}";
                    SendMsg(Constants.NUM_EVENT_Log,  1, st);

                    switch (iStep)
                    {
                        // Waits for three further readings. If D1 already equals D1_e at that
                        // point, the run is aborted through onStart; otherwise the sequence moves
                        // to step 2.
                        case 1:
                            if (iCount < 3)
                            {
                                iCount++;
                                return;
                            }

                            if (D1 == D1_e)
                            {
                                proc_func_const.MessageBoxEx.Show("Начальное состояние D1 отличается от заданного",
                                    "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand,
                                    MessageBoxResult.OK, 10000, false);
                                boReadySend_Gen = false;
                                boReadyRead_Ampl = false;
                                onStart(null, null);
                                return;
                            }

                            iStep = 2;
                            break;

                        // Raises dUout by UstepK per reading until D1 reaches D1_e, then moves to
                        // step 3.
                        case 2:
                            if (D1 == D1_e)
                            {
                                iStep++;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                return;
                            }

                            Ustep = UstepK;
                            dUout += Ustep;
                            break;

                        // Lowers dUout by UstepM per reading until D1 returns to D1_b, then moves
                        // to step 4.
                        case 3:
                            if (D1 == D1_b)
                            {
                                iStep++;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                return;
                            }

                            Ustep = -UstepM;
                            dUout += Ustep;
                            break;

                        // Raises dUout by UstepM until D1 reaches D1_e again. The level measured
                        // at that moment becomes dUчувст and Param3, and the operator is asked to
                        // move the meter.
                        case 4:
                            if (D1 == D1_e)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    dUвых = dUout;
                                    dUчувст =
                                    dUвых = dIzm_In;
                                    Param3 = dUчувст.ToString();
                                    // _boStart_ is cleared while the modal prompt is up, so Do
                                    // idles and incoming frames are dropped until the operator
                                    // confirms. The later prompts follow the same pattern.
                                    _boStart_ = false;
                                    proc_func_const.MessageBoxEx.Show(
                                        "Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля",
                                        "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                        MessageBoxResult.OK, 100000, false);
                                    iStep = 5;
                                    _boStart_ = true;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                }));

                                return;
                            }

                            Ustep = UstepM;
                            dUout += Ustep;
                            break;

                        // Records the level at the current connection as dUувч and Param1, the
                        // reference for step 9, then asks for the next connection.
                        case 5:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                dUувч = dIzm_In;
                                Param1 = dIzm_In.ToString();
                                _boStart_ = false;
                                proc_func_const.MessageBoxEx.Show(
                                    "Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                iStep = 6;
                                _boStart_ = true;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }));

                            return;

                        // Records dUпч and Param2, the reference for step 10. It then prepares the
                        // threshold search: iCountN set to 0, a step of 2.5 × UstepM, and boFirst
                        // set.
                        case 6:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                iCountN = 0;
                                dUпч = dIzm_In;
                                Param2 = dIzm_In.ToString();
                                _boStart_ = false;
                                proc_func_const.MessageBoxEx.Show(
                                    "Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                Ustep = UstepM * 2.5;
                                iStep++;
                                boFirst = true;
                                _boStart_ = true;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }));

                            return;

                        // Threshold search against N[iCountN]. While boFirst is set and the
                        // attenuation is above the threshold, the voltage falls by Ustep, and it
                        // is set to 0 if it drops below -UstepM. The first reading at or under the
                        // threshold clears boFirst and switches to rising by UstepK. The next
                        // reading above the threshold takes one step back and moves to step 8.
                        case 7:
                            if (dIzm_Zatuch > N[iCountN])
                            {
                                if (boFirst)
                                {
                                    dUout -= Ustep;
                                    if (dUout < -UstepM)
                                    {
                                        dUout = 0.0;
                                    }
                                }
                                else
                                {
                                    boFirst = false;
                                    iStep++;
                                    dUout -= Ustep;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    return;
                                }
                            }
                            else
                            {
                                boFirst = false;
                                Ustep = UstepK;
                                dUout += Ustep;
                            }
                            break;

                        // Raises dUout by UstepM until the attenuation exceeds the threshold
                        // again, then asks for the meter to be moved and goes to step 9.
                        case 8:
                            if (dIzm_Zatuch > N[iCountN])
                            {
                                _boStart_ = false;
                                proc_func_const.MessageBoxEx.Show(
                                    "Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                _boStart_ = true;
                                iStep++;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                return;
                            }

                            Ustep = UstepM;
                            dUout += Ustep;
                            break;

                        // Attenuation at this connection relative to dUувч. It is plotted on graph
                        // 1 at X = N[iCountN] and stored in Param10 + iCountN.
                        case 9:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                double dIzm_Zatuch1 = 20 * Math.Log10(dIzm_In / proc_func_const.proc.CheckZero(dUувч, 1e-6));
                                oxypGraph_AFC.AddPointToGraph(1, N[iCountN], dIzm_Zatuch1);
                                switch (iCountN)
                                {
                                    case 0:
                                        Param10 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 1:
                                        Param11 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 2:
                                        Param12 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 3:
                                        Param13 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 4:
                                        Param14 = dIzm_Zatuch1.ToString();
                                        break;
                                }

                                st = $"-на график  затух увч = {dIzm_Zatuch1} дБ, "
                                     +
                                     $"Uизм {dIzm_In} В, Uвыд = {dUout}/{dIzm_Out} В, Uувч {dUувч} шаг {iStep}";
                                SendMsg(Constants.NUM_EVENT_Log,  1, st);

                                _boStart_ = false;
                                proc_func_const.MessageBoxEx.Show(
                                    "Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                iStep++;
                                _boStart_ = true;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }));

                            return;

                        // The same calculation relative to dUпч, plotted on graph 2 and stored in
                        // Param15 + iCountN. After the fifth threshold (iCountN 4) the run ends
                        // through onStart; otherwise iCountN advances and the sequence returns to
                        // step 7.
                        case 10:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                double dIzm_Zatuch1 = 20 * Math.Log10(dIzm_In / proc_func_const.proc.CheckZero(dUпч, 1e-6));

                                oxypGraph_AFC.AddPointToGraph(2, N[iCountN], dIzm_Zatuch1);

                                switch (iCountN)
                                {
                                    case 0:
                                        Param15 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 1:
                                        Param16 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 2:
                                        Param17 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 3:
                                        Param18 = dIzm_Zatuch1.ToString();
                                        break;
                                    case 4:
                                        Param19 = dIzm_Zatuch1.ToString();
                                        break;
                                }

                                st = $"-на график  затух пч = {dIzm_Zatuch1} дБ, "
                                     + $"Uизм {dIzm_In} В, Uвыд = {dUout}/{dIzm_Out} В, Uпч {dUпч} шаг {iStep}";
                                SendMsg(Constants.NUM_EVENT_Log,  1, st);

                                if (iCountN >= 4)
                                {
                                    _boStart_ = false;
                                    iStep++;
                                    boReadySend_Gen = false;
                                    boReadyRead_Ampl = false;
                                    onStart(null, null);
                                    return;
                                }

                                iCountN++;
                                _boStart_ = false;
                                proc_func_const.MessageBoxEx.Show(
                                    "Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                iStep = 7;
                                _boStart_ = true;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }));

                            return;
                    }

                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    {
                        oxypGraph_AFC.onAutoScale(null, null);
                        oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                    }
                    else
                    {
                        oxypGraph_AFC.Set_AXES_MinMax();
                    }
                }));

                // Runs after every case, because the returns inside the UI call only leave the
                // lambda. It hands the turn back to Do for the next reading.
                boReadyRead_Ampl = false;
                ui32_MultGet++;

                boIzmIn1 = boIzmIn2 = false;

                boReadySend_Gen = true;
                return;
            }

            // Discrete inputs. The message is ignored whenever iStep is 7 or more, which includes
            // the search value 10000. A payload that is not a byte counts as 0.
            if (message == 190 && command == 44 && oParam1 != null)
            {
                if (iStep >= 7)
                {
                    return;
                }

                TypeCode iType1 = Type.GetTypeCode(oParam1.GetType());
                byte b1 = 0;

                switch (iType1)
                {
                    case TypeCode.Byte:
                        b1 = (byte)oParam1;
                        break;
                }

                D1 = (byte)proc_func_const.proc.GetBit(b1, 1);
                D2 = (byte)proc_func_const.proc.GetBit(b1, 2);

                // The check boxes are touched only while a run is active. boStart_Stop is read
                // again inside the UI call, so a stop that lands before the call runs leaves the
                // boxes alone.
                if (boStart_Stop)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (boStart_Stop)
                        {
                            inD1.IsChecked = D1 == 1;
                        }
                        if (boStart_Stop)
                        {
                            inD2.IsChecked = D2 == 1;
                        }

                        // At step 1, the same D1 check as in the 100000/105 handler runs here
                        // after five messages. Both handlers increment the shared iCount, and
                        // whichever reaches its count first makes the decision.
                        if (iStep == 1)
                        {
                            if (iCount < 5)
                            {
                                iCount++;
                                return;
                            }

                            if (D1 == D1_e)
                            {
                                proc_func_const.MessageBoxEx.Show("Начальное состояние D1 отличается от заданного",
                                    "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand,
                                    MessageBoxResult.OK, 10000, false);
                                boReadySend_Gen = false;
                                boReadyRead_Ampl = false;
                                onStart(null, null);
                                return;
                            }

                            iStep = 2;
                        }
                    }));
                }
            }
        }

        #endregion Приём сообщений

        #endregion Одна точка и обработка

        #region Переключение светящихся графиков

        /// <summary>
        /// Устанавливаем активный Лэйбл
        /// </summary>
        /// <param name="iNumGraph"></param>
        /// <returns></returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // Gives the title to series iNumGraph - 1 and blanks every other title, so only the
            // active graph shows in the legend. An empty title becomes "Z текущий". It returns 0,
            // or -1 when that series does not exist.
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == String.Empty || stTitle == "")
                {
                    stTitle = "Z текущий";
                }

                if (oxypGraph_AFC.AssertGraphSeries())
                {
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_AFC.AssertGraph(i))
                        {
                            ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (iNumGraph - 1) == i ? stTitle : String.Empty;
                        }
                    }
                }

                return 0;
            }

            return -1;
        }

        #endregion Переключение светящихся графиков

        #region Кнопки

        /// <summary>
        /// Clears every frequency-response graph, resets its axes and restarts startTime_GetRMS.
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
        /// Toggles the run. Starting resets the results, reads the band edges from Param1 and
        /// Param2, sets the first frequency 3120 inside the chosen edge, starts the worker Do and
        /// begins the manual search. Stopping shuts down capture, generator and worker and restores
        /// the input state. Every abort path stops a run by calling this method again while it is
        /// running.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            нач_условия1.IsEnabled =
            tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled
            = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;

            gb_kodir_freq.IsEnabled = gr_zatuch.IsEnabled = gr_Fb.IsEnabled = gr_Fe.IsEnabled
            = cbfнес.IsEnabled = !boStart_Stop;

            // While a run is active, the oscillogram takes the place of the frequency-response
            // graph; onNext swaps them back when the sweep starts.
            oxypGraphOscil_ch36.Visibility = !boStart_Stop ? Visibility.Collapsed : Visibility.Visible;
            oxypGraph_AFC.Visibility = boStart_Stop ? Visibility.Collapsed : Visibility.Visible;

            tbUout.IsEnabled = boStart_Stop;
            btnNext.IsEnabled = boStart_Stop;

            if (boStart_Stop)
            {
                SetParamRetom(null);

                dFн =
                dFв = double.NaN;

                Pmin = double.MaxValue;
                dFpolosa_Central =
                dFpolosa_Left =
                dFpolosa_Right =
                dFpolosa =
                dIzm_Zatuch =
                dUувч =
                dUпч =
                dUвых =
                dUчувст = double.MinValue;

                StopAutoVGen = true;

                dUout = 0;

                iCount = 0;

                zatuch = zatFpr = double.MinValue;

                SetNorma();
                Set_F(true);

                ___Button___Старт_.Content = "Стоп";

                if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
                {
                    bNumberActiveGraph = 1;
                }
                else
                {
                    bNumberActiveGraph++;
                }

                // Both branches set the active graph to 1. With cb3Graph set, only graphs 1 and 2
                // are cleared; otherwise every graph is cleared.
                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsGraph(1);
                    oxypGraph_AFC.ClearPointsGraph(2);
                    SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ТП");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(1, "ЧХ ТП");
                }

                // Gives both axes a 0..1 range before the empty graph is auto-scaled.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;
                }

                ___AutoMashtab__Click(null, null);

                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                // Нижняя частота
                if (Param1 != null
                    && proc.DoubleTryParse(Param1, out double d1, NumberStyles.Number))
                {
                    // Param1 and Param2 hold the lower and upper band edges. A missing,
                    // unparseable or out-of-range value ends the start at once by calling onStart
                    // again, which now takes the stop branch.
                    dFн = d1;

                    if (dFн < dF1min || dFн > dF1max)
                    {
                        onStart(null, null);
                        return;
                    }
                }
                else
                {
                    onStart(null, null);
                    return;
                }

                // Верхняя
                if (Param2 != null
                    && proc.DoubleTryParse(Param2, out d1, NumberStyles.Number))
                {
                    dFв = d1;

                    if (dFв < dF1min || dFв > dF1max)
                    {
                        onStart(null, null);
                        return;
                    }
                }
                else
                {
                    onStart(null, null);
                    return;
                }

                int i1;
                double x1;

                // The first offset lies 3120 inside the band: above Fн when the lower edge is
                // chosen, and below Fв when rbFв is checked. With a lower edge of 100000, dFtek
                // becomes 103120.
                if (rbFв.IsChecked == true)
                {
                    i1 = -1;
                    x1 = Fв;
                }
                else
                {
                    x1 = Fн;
                    i1 = 1;
                }

                dFtekНЧ = 3120;
                dFtek = x1 + 3120 * i1;

                // Results not yet measured show the placeholder text.
                Param4 = "не изм.";

                Param30 = Param31 = Param32 = Param33 = Param34 =
                    Param35 = Param36 = Param37 = Param38 = Param39 = "не изм.";

                Param40 = Param41 = Param42 = Param43 = Param44 = Param45 = "не изм.";

                dIzm_Zatuch =
                dIzm_Out =
                dIzm_In = double.MinValue;

                boStop = false;
                byCount = 0;

                // The worker must be alive before the flags below let it act. The wait spins for
                // up to 5 s, then warns and gives up, and the stop path below runs if the worker
                // is still not alive.
                Thread = new Thread(Do);
                Thread.Start();

                // Ждём запуска потока
                var dtStart = DateTime.Now;
                while (!Thread.IsAlive)
                {
                    var dtNow = DateTime.Now;
                    var ts = dtNow - dtStart;
                    double dSeconds = ts.TotalMilliseconds / 1000.0;

                    if (dSeconds > 5)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется",
                        "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }

                    System.Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (Thread.IsAlive)
                {
                    // The flags stay closed while the generator is started, so the worker remains
                    // idle. They are then opened with iStep set to 10000, which sends both Do and
                    // the frame handler into the search phase.
                    _boStart_ =
                    boReadyRead_Ampl =
                    boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;

                    StartOut1(dFtek, dUout, 1, 0, 0);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Constants.NUM_EVENT_Log,  1, "ЧХ  СТАРТ ");
                    }));

                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;

                    boReadyRead_Ampl = true;
                    StopAutoVGen = false;

                    _boStart_ = true;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Constants.NUM_EVENT_Log, 1, "АНКА 36 ЧХ  начинаем искать Uогр");
                    }));

                    iStep2 = 0;
                    iStep = 10000;

                    btnUp.IsEnabled = btnDown.IsEnabled = true;

                    lbStep.Content = "Изменяйте напряжение с помощью ▼ ▲ \nдо появления ограничения синусоиды и\nзатем нажмите кнопку 'Далее'";

                    ClearPointsOscilAll();

                    // Configures and starts capture once the trace has been cleared.
                    StartOscilADC1();

                    btnNext.IsEnabled =  true;
                }
                else
                {
                    // The worker did not start. The controls are reset and onStart is called again
                    // to run the stop branch.
                    btnUp.IsEnabled = btnDown.IsEnabled = false;

                    lbStep.Content = " ";

                    iStep = iStep2 =  0;
                    _boStart_ = false;
                    boStop = true;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Constants.NUM_EVENT_Log,  1, "АНКА 36 ЧХ  опрос не запустился");
                    }));

                    onStart(null, null);
                }
            }
            else
            {
                // Stop branch. Capture, the input feed, the generator output and the worker are
                // all shut down. iStep is set to 0 and boStop is set before RequestStopThread, so
                // the loop in Do ends.
                btnNext.IsEnabled = false;

                StopOscilADC1();

                btnUp.IsEnabled = btnDown.IsEnabled = false;

                lbStep.Content = "";

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(Constants.NUM_EVENT_Log,  1, "ЧХ  стоп");
                }));

                dIzm_Zatuch =
                    dIzm_Out =
                        dIzm_In =
                            dUout =
                                dFtek =
                                    double.MinValue;

                ___Button___Старт_.Content = "Старт";

                iStep = iStep2 = 0;
                boStop = true;

                RequestStopThread();

                Digital_IN_AutoSendDataToComputer(false);

                StopIn1();
                StopOut1();
                StopOscilADC1();

                boReadyRead_Ampl = false;
                _boStart_ = false;
                boStop = true;

                RequestStopThread();

                // Applies the last chosen input state again, so the check boxes that the 190/44
                // handler overwrote during the run show it once more.
                switch (bSost)
                {
                    case 1:
                        rb_сост1_Checked(null, null);
                        break;
                    case 2:
                        rb_сост2_Checked(null, null);
                        break;
                    case 3:
                        rb_сост3_Checked(null, null);
                        break;
                    default:
                        rb_сост1_Checked(null, null);
                        break;
                }

                ___AutoMashtab__Click(null, null);
            }
        }

        private void onPredelU()
        {
        }

        private void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        private void onRin(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion Кнопки

        #region Циклич обработка

        /// <summary>
        /// Процедура потока цикличн обработки
        /// </summary>
        public void Do()
        {
            // Worker loop that runs until boStop is set. While _boStart_ is false it idles. In the
            // search phase it re-requests a frame only when none has arrived for 10 s. In the
            // sweep it waits 1.5 s after onNext, then each time the frame handler sets
            // boReadySend_Gen it advances iStep, sets the next frequency and requests a frame. All
            // device and UI work goes through Dispatcher.Invoke.
            double deg = 10;

            startTime_ = DateTime.Now;
            // dtime2 is the delay before the first sweep frame and deg, above, is the timeout,
            // both counted in seconds since startTime_.
            double dtime2 = 1.5;
            boFirstPoint = true;

            while (!boStop)
            {
                // Paused: sleeps 20 ms per turn and pumps DoEvents.
                if (!_boStart_)
                {
                    proc_func_const.proc.ThreadSleep(20, 50, false);
                    proc_func_const.proc.DoEvents(true);
                    continue;
                }

                var dtnow_ = DateTime.Now;

                var ts_ = dtnow_ - startTime_;

                double d3_ = ts_.TotalMilliseconds / 1000.0;

                // Search phase. The first pass, and any pass made more than 10 s after the last
                // frame, requests a capture; otherwise the loop goes round without sleeping.
                if (iStep > 9999)
                {
                    if (!boFirst && d3_ <= deg)
                    {
                        continue;
                    }

                    boFirst = false;
                    startTime_ = DateTime.Now;

                    if (!boStart_Stop)
                    {
                        break;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        SendMsg(Constants.NUM_EVENT_Log,  1,
                                $"***Запрос данных с АЦП1 {DateTime.Now}");

                        ShotOscilADC1();
                        return;
                    }));


                    continue;
                }
                

                // No phase selected yet, as in the gap between onStart opening _boStart_ and
                // setting iStep.
                if (iStep == 0)
                {
                    continue;
                }


                // No frame for 10 s during the sweep. The point is abandoned, and the next
                // frequency follows without a stored reading.
                if (d3_ > deg && !boFirstPoint)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                // First sweep point. onNext has already set the generator, so after 1.5 s only a
                // frame is requested.
                if (boFirstPoint && d3_ > dtime2)
                {
                    boFirstPoint = false;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;

                        SendMsg(Constants.NUM_EVENT_Log,  1,
                                $"запрос на накопление данных оссцил F={dFtek} Гц"
                                );

                        ShotOscilADC1();

                        ui32_GenSend++;
                        ui32_MultSendGet++;

                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;

                        return;
                    }));

                    boFirstPoint = false;
                    continue;
                }

                // Waiting for the frame handler. The loop sleeps 40 ms per turn while the send
                // flag is clear, and goes round without sleeping while a read is pending.
                if (!boReadySend_Gen)
                {
                    proc_func_const.proc.ThreadSleep((40), 50, false);
                    continue;
                }

                if (boReadyRead_Ampl)
                {
                    continue;
                }

                // Next point. iStep is advanced first, so iStep - 1 selects Param10 for 1 up to
                // Param22 for 13. A missing or unparseable entry, a frequency outside Fmin..Fmax,
                // or iStep - 1 above 13 ends the run.
                Dispatcher.Invoke(new Action(() =>
                {
                    if (iStep > 0)
                    {
                        iStep++;
                    }

                    bool bo21 = false;
                    double freq = double.NaN;

                    switch (iStep-1)
                    {
                        case 1:
                            bo21 = GetFreq(Param10, out freq);
                            break;
                        case 2:
                            bo21 = GetFreq(Param11, out freq);
                            break;
                        case 3:
                            bo21 = GetFreq(Param12, out freq);
                            break;
                        case 4:
                            bo21 = GetFreq(Param13, out freq);
                            break;
                        case 5:
                            bo21 = GetFreq(Param14, out freq);
                            break;
                        case 6:
                            bo21 = GetFreq(Param15, out freq);
                            break;
                        case 7:
                            bo21 = GetFreq(Param16, out freq);
                            break;
                        case 8:
                            bo21 = GetFreq(Param17, out freq);
                            break;
                        case 9:
                            bo21 = GetFreq(Param18, out freq);
                            break;
                        case 10:
                            bo21 = GetFreq(Param19, out freq);
                            break;
                        case 11:
                            bo21 = GetFreq(Param20, out freq);
                            break;
                        case 12:
                            bo21 = GetFreq(Param21, out freq);
                            break;
                        case 13:
                            bo21 = GetFreq(Param22, out freq);
                            break;
                    }

                    if (bo21)
                    {
                        int i11;
                        double x11;

                        if (rbFв.IsChecked == true)
                        {
                            i11 = -1;
                            x11 = Fв;
                        }
                        else
                        {
                            x11 = Fн;
                            i11 = 1;
                        }

                        dFtekНЧ = freq;
                        // With the lower edge at 100000 and Param11 holding 300, the generator
                        // goes to 100300. With the upper edge selected, the offset is subtracted.
                        dFtek = x11 + freq * i11;
                    }
                    else
                    {
                        onStart(null, null);
                        boStop = true;
                        return;
                    }

                    boReadySend_Gen = false;
                    if (dFtek > Fmax || dFtek < Fmin || iStep - 1 > iStepMax)
                    {
                        onStart(null, null);
                        boStop = true;
                        return;
                    }

                    // Sets the generator, waits 100 ms, then asks for a frame and marks the
                    // reading as awaited.
                    Out_U_F1_Out1(dFtek, dUout, 0);

                    boReadySend_Gen = false;

                    proc_func_const.proc.ThreadSleep((100), 50, false);

                    SendMsg(Constants.NUM_EVENT_Log,  1,
                            $"запрос на накопление данных оссцил F={dFtek} Гц "
                            );

                    ShotOscilADC1();
                    
                    ui32_GenSend++;
                    ui32_MultSendGet++;

                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                }));
            }
        }

        /// <summary>
        /// Parses one sweep entry. Null, unparseable and NaN all give false with freq set to NaN,
        /// which makes Do end the run.
        /// </summary>
        private bool GetFreq(string param, out double freq)
        {
            if (param != null
                && proc.DoubleTryParse(param, out double d1, NumberStyles.Number))
            {
                if (double.IsNaN(d1))
                {
                    freq = double.NaN;
                    return false;
                }

                freq = d1;
                return true;
            }

            freq = double.NaN;
            return false;
        }

        #endregion Циклич обработка

        /// <summary>
        ///     Проверка на необходимость останова.
        /// </summary>
        protected void RequestStopThread()
        {
            // Sets boStop, gives the worker up to 100 ms to finish, then aborts it and drops the
            // reference. When no worker exists, only boStop is set.
            boStop = true;

            if (Thread != null)
            {
                Thread.Join(100);
                Thread.Abort();
            }

            Thread = null;
        }

        /// <summary>
        /// Проверка на необходимость останова.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// Applies the fixed axis limits stored in the graph control.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick a graph file. The dialog starts from the last path stored with
        /// GetReesterData under key 2, or else from the documents folder plus MainDir. The method
        /// remembers the choice, loads the file, then refreshes the range buttons and the axes.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            //Проверяем наличие дирректории
            String FullPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                              Properties.Resources.MainDir;

            //Windows XP Bug
            FullPath = FullPath.Replace(@"\\", @"\");

            // Default name used when no previous path is stored.
            String FileName = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;

            String fileNameD = (String)proc.GetReesterData(2, "");

            if (!String.IsNullOrEmpty(fileNameD))
            {
                String fileName1 = proc.GetFileName(fileNameD);

                if (!String.IsNullOrEmpty(fileName1))
                {
                    FileName = fileName1;
                }

                String directoryName = proc.GetDirectoryName(fileNameD);

                if (!String.IsNullOrEmpty(directoryName))
                {
                    FullPath = directoryName;
                }
            }

            // The filter and default extension come from the resources, the same ones the save
            // dialog uses.
            var openFileDialog1 = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = FileName,
                InitialDirectory = FullPath
            };

            {
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (openFileDialog1.FileName != "")
                    {
                        proc_func_const.proc.SetReesterData(2, openFileDialog1.FileName, "");
                        this.LoadXmlFileGraph(openFileDialog1.FileName);
                        // boLoad is raised only for the duration of onSetIzmeritel.
                        boLoad = true;
                        onSetIzmeritel();
                        boLoad = false;

                        // The axes are reset only when no fixed limit is ticked, so limits loaded
                        // from the file stay in force.
                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                        {
                            oxypGraph_AFC.oxypGraph.ResetAllAxes();
                        }
                        oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a target file, starting in the folder of the last used path, and proposes a
        /// name built from the current date. It stores the chosen path under key 2 and writes the
        /// XML.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            //Проверяем наличие дирректории
            String FullPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                              Properties.Resources.MainDir;

            //Windows XP Bug
            FullPath = FullPath.Replace(@"\\", @"\");

            String fileNameD = (String)proc.GetReesterData(2, "");

            if (!String.IsNullOrEmpty(fileNameD))
            {
                String directoryName = proc.GetDirectoryName(fileNameD);

                if (!String.IsNullOrEmpty(directoryName))
                {
                    FullPath = directoryName;
                }
            }

            proc_func_const.proc.CheckCreateDirectory(FullPath);

            DateTime date = DateTime.Now;
            // The proposed name puts date.Day first, then the month, then date.Year, followed by
            // the extension.
            int iDay = date.Year;
            int iMonth = date.Month;
            int iYear = date.Day;

            var saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),

                FileName = "RETOM_HF64_graph_" + iYear + "." + iMonth + "." + iDay + "." +
                           Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = FullPath
            };


            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (saveFileDialog1.FileName != "")
                {
                    proc_func_const.proc.SetReesterData(2, saveFileDialog1.FileName, "");

                    SaveXmlFileGraph(saveFileDialog1.FileName);
                }
            }
        }

        #region RETOM_HF64_graph

        /// <summary>
        /// Writes settings and graph to XML: an Info element with the time and assembly version,
        /// the block from WriteParametrs_RETOM, then Parametrs. Parametrs is left open, so the
        /// window limits, Pribors, Generator, Izmeritel and Data_Graph_ all nest inside it, and the
        /// final WriteEndElement closes it. Numbers use the invariant culture. Any exception is
        /// shown in a message box and makes the method return false.
        /// </summary>
        public override bool SaveXmlFileGraph(String xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }

            bool bo1 = true;

            try
            {
                XmlTextWriter w = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented };

                w.WriteStartDocument();

                w.WriteStartElement("RETOM-HF64");

                w.WriteStartElement("Info");
                // The round-trip format keeps the DateTime kind in the text.
                w.WriteAttributeString("DateTime", XmlConvert.ToString(
                                                       DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                w.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                w.WriteEndElement();

                {
                    WriteParametrs_RETOM(w);
                }

                w.WriteStartElement("Parametrs");
                w.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                w.WriteStartElement("Window_Graph_MinX");
                w.WriteAttributeString("Value", dXmin.ToString(Ci));
                w.WriteAttributeString("Used", cbXmin.ToString(Ci));
                w.WriteEndElement();

                w.WriteStartElement("Window_Graph_MinY");
                w.WriteAttributeString("Value", dYmin.ToString(Ci));
                w.WriteAttributeString("Used", cbYmin.ToString(Ci));
                w.WriteEndElement();

                w.WriteStartElement("Window_Graph_MaxX");
                w.WriteAttributeString("Value", dXmax.ToString(Ci));
                w.WriteAttributeString("Used", cbXmax.ToString(Ci));
                w.WriteEndElement();

                w.WriteStartElement("Window_Graph_MaxY");
                w.WriteAttributeString("Value", dYmax.ToString(Ci));
                w.WriteAttributeString("Used", cbYmax.ToString(Ci));
                w.WriteEndElement();

                w.WriteComment("Пара приборов");
                w.WriteStartElement("Pribors");
                w.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                w.WriteEndElement();

                w.WriteComment("Данные генератора");
                w.WriteStartElement("Generator");
                w.WriteAttributeString("F1", dF1.ToString(Ci));
                w.WriteAttributeString("F2", dF2.ToString(Ci));
                w.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                w.WriteAttributeString("U", dUout.ToString(Ci));
                w.WriteEndElement();

                w.WriteComment("Данные измерителя");
                w.WriteStartElement("Izmeritel");
                w.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                w.WriteEndElement();

                w.WriteComment("Данные графиков");
                w.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(w);
                w.WriteEndElement();

                w.WriteEndElement();

                w.WriteEndDocument();
                w.Flush();
                w.Close();
            }
            catch (Exception exp)
            {
                Console.WriteLine(@"запись графика АЧХ  " + exp.ToString());
                bo1 = false;
                System.Windows.MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + exp.ToString(), "Ошибка записи",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return bo1;
        }

        /// <summary>
        /// Reads the settings back element by element, assigning them through the properties so the
        /// screen and the graph control update. It then lets the graph control read the same file
        /// for its curves, and that call's result is the return value. A missing file gives false,
        /// a version mismatch asks whether to continue, and any exception is shown and gives false.
        /// </summary>
        public override bool LoadXmlFileGraph(String xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !System.IO.File.Exists(xmlfile))
            {
                return false;
            }

            bool bo1 = true;

            try
            {
                double d3;
                int i1;
                bool b1 = false;

                // A null XmlResolver stops the reader from resolving external resources that the
                // file refers to.
                XmlTextReader w = new XmlTextReader(xmlfile) { XmlResolver = null };

                while (!w.EOF)
                {
                    w.Read();

                    //Если Элемент то проверка атрибутов
                    if (w.NodeType == XmlNodeType.Element)
                    {
                        switch (w.Name)
                        {
                            case "Info":
                                String VersionProg = w.GetAttribute("SoftwareVersion");
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != VersionProg)
                                {
                                    if (MessageBoxEx.Show(
                                            "Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                            "Внимание", MessageBoxButton.YesNo,
                                            MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                    {
                                        w.Close();
                                        return false;
                                    }
                                }
                                break;

                            case "Parametrs":
                                b1 = false;
                                // An unparseable value skips the element and keeps the current
                                // setting. Inside this loop, continue and break both move on to
                                // the next node.
                                if (!bool.TryParse(w.GetAttribute("Graph_Nalogenie"), out b1))
                                {
                                    continue;
                                }
                                cb3Graph = b1;
                                break;

                            case "Window_Graph_MinX":
                                // Value and Used are handled separately: a valid limit is kept
                                // even when Used cannot be parsed.
                                if (double.TryParse(w.GetAttribute("Value"), NumberStyles.Number, Ci, out d3))
                                {
                                    dXmin = d3;
                                }

                                b1 = false;
                                if (!bool.TryParse(w.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }
                                cbXmin = b1;
                                break;

                            case "Window_Graph_MinY":
                                if (double.TryParse(w.GetAttribute("Value"), NumberStyles.Number, Ci, out d3))
                                {
                                    dYmin = d3;
                                }

                                b1 = false;
                                if (!bool.TryParse(w.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }
                                cbYmin = b1;
                                break;

                            case "Window_Graph_MaxX":
                                if (double.TryParse(w.GetAttribute("Value"), NumberStyles.Number, Ci, out d3))
                                {
                                    dXmax = d3;
                                }

                                b1 = false;
                                if (!bool.TryParse(w.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }
                                cbXmax = b1;
                                break;

                            case "Window_Graph_MaxY":
                                if (double.TryParse(w.GetAttribute("Value"), NumberStyles.Number, Ci, out d3))
                                {
                                    dYmax = d3;
                                }

                                b1 = false;
                                if (!bool.TryParse(w.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }
                                cbYmax = b1;
                                break;

                            case "Generator":
                                if (double.TryParse(w.GetAttribute("F1"), NumberStyles.Number, Ci, out d3))
                                {
                                    dF1 = d3;
                                }
                                if (double.TryParse(w.GetAttribute("F2"), NumberStyles.Number, Ci, out d3))
                                {
                                    dF2 = d3;
                                }
                                if (double.TryParse(w.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d3))
                                {
                                    deltaF = d3;
                                }
                                if (double.TryParse(w.GetAttribute("U"), NumberStyles.Number, Ci, out d3))
                                {
                                    dUout = d3;
                                }

                                break;

                            case "Izmeritel":
                                if (!int.TryParse(w.GetAttribute("Predel"), NumberStyles.Integer, Ci, out i1))
                                {
                                    continue;
                                }
                                iPredelU = (byte)i1;
                                break;

                            case "Pribors":
                                if (!int.TryParse(w.GetAttribute("In"), NumberStyles.Integer, Ci, out i1))
                                {
                                    continue;
                                }
                                iCheckPribor = (byte)i1;
                                break;

                            case "Data_Graph_":
                                int iCountGraph = 0;

                                // Count_Graph is read from the element's attributes; when it is
                                // absent or below 1, the subtree is skipped.
                                if (int.TryParse(w.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out i1))
                                {
                                    iCountGraph = i1;
                                }

                                if (iCountGraph < 1)
                                {
                                    // It holds the graph control's own copy, which the control reads after this loop.
                                    w.Skip();
                                    continue;
                                }

                                // Переход к следующему элементу
                                while (w.Read())
                                {
                                    // Otherwise the reader moves on to the next element or end
                                    // tag, and the outer loop continues from there.
                                    if (w.NodeType == XmlNodeType.Element || w.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                }

                                break;
                            default:          
                                continue;
                        }
                    }
                }

                w.Close();
                // The graph control reads its curves from the file after this reader has been
                // closed.
                bo1 = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception exp)
            {
                Console.WriteLine(@"загрузка графика АЧХ  " + exp.ToString());
                bo1 = false;
                System.Windows.MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + exp.ToString(), "Ошибка чтения или отсутствует файл",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return bo1;
        }

        #endregion RETOM_HF64_graph

        /// <summary>
        /// Shows or hides the two range buttons and labels them by instrument code. Code 0 gives 3
        /// В / 300 В, code 2 gives 100 мА / 1 А, and code 4 gives 1 В / 100 В, while codes 1 and 3
        /// hide and disable the buttons. Any other code changes nothing.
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
                case 2:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
            }
        }

        /// <summary>
        /// This handler and onSetIzmeritel both refresh the range buttons from iCheckPribor. With
        /// the constructor's value of 3, the buttons stay hidden.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            int pred = iPredelU;

            SetTextForPredel(pred, iCheckPribor);
        }

        private void onSetIzmeritel()
        {
            int iPredel = iPredelU;
            SetTextForPredel(iPredel, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the graph as a PNG to a path the user chooses, then opens its folder. A null path
        /// does nothing.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            String FilePath = proc.GetFilename((Byte)3, ".png files|*.png", "png", true);
            {
                if (FilePath != null)
                {
                    oxypGraph_AFC.oxypGraph.SaveBitmap(FilePath);
                    proc_func_const.proc.OpenContainingFolder(FilePath);
                }
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Only shows a notice that no table data exists.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!",
                MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles a horizontal marker. When bo3db has just been set, the marker goes 3 below the
        /// highest Y of the first series that has both points and a title; otherwise it goes 3
        /// above that series' lowest Y. With extremes of 12 and -4, the marker sits at 9, and at -1
        /// on the next call. Errors such as a missing annotation are caught and ignored.
        /// </summary>
        private void _3dB_Click(double M)
        {
            bo3db = !bo3db;

            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    double dMax = 0;
                    double dMin = 0;

                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);

                    // Первый непустой подписанный график
                    foreach (var item in oxypGraph_AFC.mm.Model.Series)
                    {
                        ls = (LineSeries)item;
                        if (ls.Points.Count > 0 && ls.Title != String.Empty)
                        {
                            break;
                        }
                    }

                    if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        dMin = dMax = ls.Points[0].Y;

                        for (int i = 1; i < ls.Points.Count; i++)
                        {
                            if (ls.Points[i].Y >= dMax)
                            {
                                dMax = ls.Points[i].Y;
                            }

                            if (ls.Points[i].Y <= dMin)
                            {
                                dMin = ls.Points[i].Y;
                            }
                        }

                        double dLevel = bo3db ? dMax - 3 : dMin + 3;

                        LineAnnotation annotation = (LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0];
                        annotation.Y = dLevel;
                        oxypGraph_AFC.mm.Model.Annotations[0].Text =
                            annotation.Y.ToString(String.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));

                        OnAnnotation(null, null);
                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception) { }
            }
        }

        #region Вспомогательные функции

        /// <summary>
        /// Only 88 and 108 are accepted. 88 passes through unchanged, and any other value, 0
        /// included, becomes 108.
        /// </summary>
        short Checkfнес(short fнес_)
        {
            return (fнес_ == 88) ? (short)88 : (short)108;
        }
        #endregion Вспомогательные функции

        #region Обработка точек графика Параметры

        /// <summary>
        /// Loads stored test data. It normalises the carrier choice from Param5, fills the sweep
        /// offsets Param10 to Param22 (24 up to 3700) that Do reads, and writes the band edges into
        /// Param1 and Param2 for onStart. It then redraws this test's stored points on graphs 1 and
        /// 2 with automatic axes.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            short fнес_;

            {
                // An unparseable Param5 defaults to 108. The combo box then shows index 0 for 88
                // and index 1 for 108, and fнес_SelectionChanged derives _fнес from that index
                // again.
                if (!short.TryParse(Param5, NumberStyles.Integer, CultureInfo.InvariantCulture, out fнес_))
                {
                    fнес_ = 108;
                }
            }

            _fнес = fнес_;
            _fнес = Checkfнес(_fнес);
            cbfнес.SelectedIndex = _fнес == 88 ? 0 : 1;

            fнес_SelectionChanged(null, null);

            Param10 = "24";
            Param11 = "300";
            Param12 = "400";
            Param13 = "800";
            Param14 = "1000";
            Param15 = "1400";
            Param16 = "1600";
            Param17 = "2000";
            Param18 = "2400";
            Param19 = "3000";
            Param20 = "3200";
            Param21 = "3400";
            Param22 = "3700";

            // These strings are written with the current culture, and onStart reads them back with
            // proc.DoubleTryParse.
            Param1 = Fн.ToString();
            Param2 = Fв.ToString();

            SetNorma();

            Set_F(false);

            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ТП");

            if (Data != null)
            {
                // Only the entry whose byNumberProv equals NumProverka is drawn. CollectionPoints
                // go to graph 1 and CollectionPoints2 to graph 2.
                ListParamProverka sd1 = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);

                if (sd1 != null)
                {
                    if (sd1.CollectionPoints != null)
                    {
                        foreach (Point param in sd1.CollectionPoints)
                        {
                            oxypGraph_AFC.AddPointToGraph(1, param.X, param.Y);
                        }
                    }

                    if (sd1.CollectionPoints2 != null)
                    {
                        foreach (Point param in sd1.CollectionPoints2)
                        {
                            oxypGraph_AFC.AddPointToGraph(2, param.X, param.Y);
                        }
                    }
                }
            }

            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
            {
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
            }

            if ((object)oxypGraph_AFC.oxypGraph.ActualModel != null)
            {
                oxypGraph_AFC.oxypGraph.ResetAllAxes();
            }
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

        private void SetNorma()
        {
        }

        /// <summary>
        /// Copies the carrier value into Param5 and the points of series 0 and 1 into ParamPoints
        /// and ParamPoints2, then lets the base class build the result. Each list is cleared or
        /// created before copying, so an empty series yields an empty list and not old points. An
        /// exception while the series are read is caught, and whatever was copied up to then stays.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            _fнес = Checkfнес(_fнес);
            Param5 = _fнес.ToString();
            // для входов в ПРМ на графике

            if (ParamPoints != null)
            {
                ParamPoints.Clear();
            }
            else
            {
                ParamPoints = new ObservableCollection<Point>();
            }

            if ((object)oxypGraph_AFC != null)
            {
                if (oxypGraph_AFC.AssertGraph(0))
                {
                    try
                    {
                        LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);

                        if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            ParamPoints = new ObservableCollection<Point>();
                            foreach (var stP in ls.Points)
                            {
                                ParamPoints.Add(new Point(
                                                    stP.X,
                                                    stP.Y
                                                    ));
                            }
                        }

                        ls = (LineSeries)oxypGraph_AFC.GetSeries(1);

                        if (ParamPoints2 != null)
                        {
                            ParamPoints2.Clear();
                        }
                        else
                        {
                            ParamPoints2 = new ObservableCollection<Point>();
                        }

                        if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            ParamPoints2 = new ObservableCollection<Point>();
                            foreach (var stP in ls.Points)
                            {
                                ParamPoints2.Add(new Point(
                                                     stP.X,
                                                     stP.Y
                                                     ));
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }

            return (base.GetParam());
        }

        #endregion Обработка точек графика Параметры

        /// <summary>
        /// Holds an input state when its check box does not exist yet. The state handlers write
        /// here only while inD1 or inD2 is null.
        /// </summary>
        public bool boD1
        {
            get;
            set;
        }

        public bool boD2
        {
            get;
            set;
        }

        /// <summary>
        /// States 1 and 2 both tick D1 and D2, and differ only in the bSost value remembered for
        /// restoring after a stop. State 3 clears D1 and ticks D2.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null)
            {
                inD1.IsChecked = true;
            }
            else
            {
                boD1 = true;
            }

            if (inD2 != null)
            {
                inD2.IsChecked = true;
            }
            else
            {
                boD2 = true;
            }
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null)
            {
                inD1.IsChecked = true;
            }
            else
            {
                boD1 = true;
            }

            if (inD2 != null)
            {
                inD2.IsChecked = true;
            }
            else
            {
                boD2 = true;
            }
        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null)
            {
                inD1.IsChecked = false;
            }
            else
            {
                boD1 = false;
            }

            if (inD2 != null)
            {
                inD2.IsChecked = true;
            }
            else
            {
                boD2 = true;
            }
        }

        public short fнес { get; set; }

        public short _fнес { get; set; }

        /// <summary>
        /// Maps the combo box to 88 for index 0 and to 108 otherwise, including when the combo box
        /// does not exist yet.
        /// </summary>
        void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);
        }

        /// <summary>
        /// Raises dUout by dStep, or ten times that with Shift, capping at Umax, and sends it. From
        /// 0.500, a plain click gives 0.501 and a Shift click gives 0.510.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            double d1 = dStep;
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                d1 = dStep * 10;
            }

            if (dUout + d1 < Umax)
            {
                dUout += d1;
            }
            else
            {
                dUout = Umax;
            }
            SetU();
        }

        /// <summary>
        /// Lowers dUout in the same steps as btnUp_Click, stopping at Umin, and sends it.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            double d1 = dStep;
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                d1 = dStep * 10;
            }

            if (dUout - d1 > Umin)
            {
                dUout -= d1;
            }
            else
            {
                dUout = Umin;
            }
            SetU();
        }

        /// <summary>
        /// Sends dUout at the current dFtek to the generator and logs it. The arrow buttons, the
        /// arrow keys, Enter in the voltage box and onNext all use it.
        /// </summary>
        private void SetU()
        {
            Out_U_F1_Out1(dFtek, dUout, 0);

            SendMsg(Constants.NUM_EVENT_Log,  1,
                    $"ch 36 выдаем {dUout} В, {DateTime.Now}");
        }

        /// <summary>
        /// Enter in the voltage box is turned into a Tab key press, which moves focus on, and the
        /// voltage is then sent.
        /// </summary>
        private void tbUout_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                var eventArg = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab)
                {
                    RoutedEvent = KeyDownEvent
                };
                InputManager.Current.ProcessInput(eventArg);
                SetU();
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Enter is turned into Tab and followed by SetU anywhere in the window, as it is in the
        /// voltage box.
        /// </summary>
        private void win_Check_36_oscil_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                var eventArg = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab)
                {
                    RoutedEvent = KeyDownEvent
                };
                InputManager.Current.ProcessInput(eventArg);
                SetU();
            }

            // While the test runs, the arrow keys step the generator from anywhere in the window,
            // as the ▲ and ▼ buttons do.
            if (e.Key == Key.Up && boStart_Stop)
            {
                e.Handled = true;
                btnUp_Click(null, null);
            }

            if (e.Key == Key.Down && boStart_Stop)
            {
                e.Handled = true;
                btnDown_Click(null, null);
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// True when the oscillogram model exists and has a non-null series at index i.
        /// </summary>
        public bool AssertOscil_(int i)
        {
            if (this.mm != null && this.mm.ModelOscil_ch36 != null && this.mm.ModelOscil_ch36.Series != null && this.mm.ModelOscil_ch36.Series.Count > i && this.mm.ModelOscil_ch36.Series[i] != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears series i and returns 0, or returns -1 when that series does not exist.
        /// </summary>
        public int ClearPointsOscil_(int i)
        {
            if (AssertOscil_(i))
            {
                ((LineSeries)this.mm.ModelOscil_ch36.Series[i]).Points.Clear();
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Clears every oscillogram series, and returns 0 even when the model is missing.
        /// </summary>
        public int ClearPointsOscilAll()
        {
            if (this.mm != null && this.mm.ModelOscil_ch36 != null && this.mm.ModelOscil_ch36.Series != null)
            {
                for (int i = 0; i < this.mm.ModelOscil_ch36.Series.Count; i++)
                {
                    ClearPointsOscil_(i);
                }
            }

            return 0;
        }

        public bool AssertOscil()
        {
            if (this.mm != null && this.mm.ModelOscil_ch36 != null && this.mm.ModelOscil_ch36.Series != null && this.mm.ModelOscil_ch36.Series[0] != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends to series 0 of the oscillogram, and returns -1 when AssertOscil fails.
        /// </summary>
        public int AddPointToOscil(double X, double Y)
        {
            if (AssertOscil())
            {
                ((LineSeries)this.mm.ModelOscil_ch36.Series[0]).Points.Add(new DataPoint(X, Y));
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Ends the manual search. It stores the voltage reached in Param4 and halves it for the
        /// sweep, so a clipping level of 1.2 gives a sweep voltage of 0.6. It then sets the
        /// generator to the first offset, 24 inside the chosen edge, and sets iStep to 1 with
        /// boFirstPoint, so Do requests the first frame 1.5 s later.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            btnUp.IsEnabled = btnDown.IsEnabled = btnNext.IsEnabled = false;
            lbStep.Content = "";

            oxypGraphOscil_ch36.Visibility = System.Windows.Visibility.Collapsed;
            oxypGraph_AFC.Visibility = System.Windows.Visibility.Visible;

            tbUout.IsEnabled = false;

            Param4 = dUout.ToString();

            dUout = dUout / 2;

            // startTime_ is reset so that Do's 1.5 s delay counts from here.
            startTime_ = DateTime.Now;
            int i11;
            double x11;

            if (rbFв.IsChecked == true)
            {
                i11 = -1;
                x11 = Fв;
            }
            else
            {
                x11 = Fн;
                i11 = 1;
            }

            dFtekНЧ = 24;
            dFtek = x11 + (24) * i11;

            SetU();

            boFirstPoint = true;

            iStep = 1;
        }
    }
}
