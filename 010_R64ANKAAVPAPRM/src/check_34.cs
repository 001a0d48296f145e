/*
 * Runs a receiver frequency-response check in a WPF window. A worker thread (Do) steps a generator
 * through frequencies and asks the device for one ADC1 oscillogram per point. ReceiveMsg turns
 * each returned sample array into an RMS level with a Goertzel filter, then into an attenuation in
 * dB that is plotted and stored in Param slots. The two sides hand off through the volatile flags
 * boReadySend_Gen and boReadyRead_Ampl, and a 10 s timeout in Do forces the hand-off when no
 * result comes back. After the first sweep, OnAnnotation reads the band at Pmin + 3 dB off the
 * curve and writes edge and offset frequencies into Param10–Param16, which Do then revisits to
 * fill Param20–Param26; a separate operator-guided sequence (iStep 1–10), driven by ADC1_DAN1
 * readings and digital input D1, finds levels at the thresholds in N.
 */
using common_proc;
using common_proc.Controls;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using R64_ANKA_AVPA_PRM.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Xml;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Axis = OxyPlot.Axes.Axis;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Логика взаимодействия для check_34.xaml
    /// </summary>
    public partial class check_34 : CheckMain
    {
        #region Параметры

        #region Параметры Проверки

        private bool bo1111  = false;
        #region пара приборов
        private int icountprov;
        #endregion

        /// <summary>
        /// Message id that ReceiveMsg matches for ADC1 readings; only its ADC1_DAN1 command is
        /// handled, and that path drives the operator-guided iStep sequence.
        /// </summary>
        private const long message_adc1_data = 100000;
        /// <summary>
        /// Command id inside message_ndp_data_user_to_232 that asks this window for oscilloscope
        /// data; ReceiveMsg answers it by sending SET_BUSY_GIST while the window is visible.
        /// </summary>
        private const long command_gist_data_request = 50;

        private byte byCount;
        /// <summary>
        /// Bits 1 and 2 of the latest digital-input byte, written by the GetOptionLot branch of
        /// ReceiveMsg and compared with D1_b/D1_e by the iStep sequence. They are volatile because
        /// the message path writes them while delegates on the UI thread read them.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;
        /// <summary>
        /// Counts readings seen at iStep 1 before D1 is judged. The ADC1 path lets 3 pass and the
        /// digital-input path lets 5 pass, and both use this one counter, which onStart resets to 0
        /// at each start.
        /// </summary>
        protected byte iCount;
        /// <summary>
        /// From iStep 5 on, it skips two of every three complete ADC1_DAN1 readings: it runs 0 → 1
        /// (skip), 1 → 2 (skip), and at 2 it resets to 0 and the reading is processed.
        /// </summary>
        protected byte iCount1;
        /// <summary>
        /// Index 0–4 into N for the threshold currently worked on in iStep 7–10; it also picks the
        /// Param30–Param34 and Param35–Param39 slot that gets the result.
        /// </summary>
        protected byte iCountN;
        /// <summary>
        /// Last Goertzel amplitude already divided by √2, always assigned together with dIzm_In.
        /// </summary>
        private double Garm1;
        private byte bCount;
        private double[] arr2;
        /// <summary>
        /// Voltage increments of the iStep sequence. UstepK raises dUout in steps 2 and 7. UstepM
        /// lowers it in step 3 and raises it in steps 4 and 8, and 2.5 × UstepM is the first
        /// descent step of step 7.
        /// </summary>
        private double UstepK;
        private double UstepM;
        /// <summary>
        /// Reference D1 levels. D1_e is the level steps 2 and 4 wait for and the level step 1 must
        /// not already see; D1_b is the level step 3 waits for.
        /// </summary>
        private byte D1_b;
        private byte D1_e;
        private byte D2_b;
        private byte D2_e;
        /// <summary>
        /// True while a run is active; onStart flips it. The digital-input handler updates
        /// inD1/inD2 and runs the step 1 check only while it is set.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// Counters of generator sends, received results and send/get pairs. onStart zeroes them,
        /// and the code here only increments them.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Hand-off between Do and the result handlers. Send-ready true with read-ready false lets
        /// Do set the next frequency and request a shot. Read-ready true means a shot is
        /// outstanding and Do waits.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// Worker running Do; onStart creates it and RequestStopThread aborts it and clears the
        /// reference.
        /// </summary>
        private Thread Thread;
        /// <summary>
        /// Ends the Do loop. It is set by the stop branch of onStart, by RequestStopThread, and by
        /// Do itself when the frequency leaves range or the revisit list is exhausted.
        /// </summary>
        private volatile bool boStop;
        /// <summary>
        /// While false, Do idles and ReceiveMsg drops returned oscillogram data. Each operator
        /// prompt clears it first, so readings taken while the meter is being moved are not used.
        /// </summary>
        private volatile bool _boStart_;
        /// <summary>
        /// Step of the operator-guided sequence: 0 when idle, 1–10 while running. From 7 on, the
        /// digital-input branch of ReceiveMsg no longer reacts.
        /// </summary>
        private int iStep;
        /// <summary>
        /// Sweep stage. It is 0 while the frequency climbs in 3000 Hz steps, then 1–8 while Do
        /// revisits the frequencies in Param10 onward. ReceiveMsg reads it to choose which
        /// Param20–Param28 slot receives a result.
        /// </summary>
        private int iStep2;
        /// <summary>
        /// Both must be true for an ADC1_DAN1 reading to be processed; they are cleared after every
        /// processed or skipped reading.
        /// </summary>
        private bool boIzmIn1;
        private bool boIzmIn2;
        /// <summary>
        /// Makes Do wait T = 1.5 s after starting before the first shot, and keeps the 10 s timeout
        /// from firing until that first shot has been taken.
        /// </summary>
        private bool boFirstPoint;
        /// <summary>
        /// Set only while onSetIzmeritel runs during a graph file load.
        /// </summary>
        private bool boLoad;
        private double zatFpr;
        private double dFmax;
        private double dFmin;
        /// <summary>
        /// Copied into the static dTpause by the mediator constructor.
        /// </summary>
        private const double iCountPoints = 15;
        /// <summary>
        /// Lowest attenuation seen while iStep2 is 0. The band line is placed at Pmin + 3 dB. It
        /// starts at double.MaxValue so the first reading replaces it, and onStart resets it each
        /// run.
        /// </summary>
        private double Pmin = double.MaxValue;
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// 1-based number of the graph whose series carries the title; onStart leaves it at 1 in
        /// both of its graph branches.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        /// <summary>
        /// Current voltage step of the iStep sequence; each step case sets it before adding it to
        /// dUout.
        /// </summary>
        private double Ustep = 0.02;
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;
        /// <summary>
        /// Last chosen input state, 1–3. The stop branch of onStart replays the matching rb_сост
        /// handler, and any other value falls back to state 1.
        /// </summary>
        private int bSost = 1;
        private volatile bool StopAutoVGen = true;
        /// <summary>
        /// Lower and upper frequency parsed from Param1 and Param2 when a run starts, NaN until
        /// then; their midpoint centres the sweep.
        /// </summary>
        private double dFн = double.NaN;
        private double dFв = double.NaN;
        /// <summary>
        /// Generator limits. Do stops the run as soon as the next frequency falls outside
        /// Fmin–Fmax.
        /// </summary>
        private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
        private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
        private double Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1;
        private double Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1;
        private int iCount20 = 48;
        /// <summary>
        /// Time of the last shot or processed result. Do measures both the 1.5 s first-point delay
        /// and the 10 s timeout from it.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// Invariant culture for XML attribute values, so the decimal separator written and parsed
        /// does not depend on the system locale.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        private double dStepF = 1000;

        private double _dFprm_;
        /// <summary>
        /// Each set refreshes tbFprm, re-runs the base parameter check and then calls Set_F(false).
        /// </summary>
        public double dFprm_
        {
            get { return _dFprm_; }
            set
            {
                _dFprm_ = value;
                proc.UpdateDataFrameworkElement(tbFprm);
                base.CheckErrorsParam();

                Set_F(false);
            }
        }

        private double _dR1_;
        /// <summary>
        /// Each set pushes the value to tbR1; dR2 below does the same for tbR2.
        /// </summary>
        public double dR1
        {
            get { return _dR1_; }
            set
            {
                _dR1_ = value;
                UpdateDataFrameworkElement(tbR1);
            }
        }
        private double _dR2_;
        public double dR2
        {
            get { return _dR2_; }
            set
            {
                _dR2_ = value;
                UpdateDataFrameworkElement(tbR2);
            }
        }
        private double _dF1_;
        /// <summary>
        /// Lower generator frequency: each set refreshes tbF1 and re-runs base.CheckErrorsParam. It
        /// is saved and loaded as Generator/F1.
        /// </summary>
        public double dF1
        {
            get { return _dF1_; }
            set
            {
                _dF1_ = value;
                proc.UpdateDataFrameworkElement(tbF1);
                base.CheckErrorsParam();
            }
        }

        private double _dF2_;
        /// <summary>
        /// Upper generator frequency: each set refreshes tbF2 and re-runs the parameter check. It
        /// is saved and loaded as Generator/F2.
        /// </summary>
        public double dF2
        {
            get { return _dF2_; }
            set
            {
                _dF2_ = value;
                proc.UpdateDataFrameworkElement(tbF2);
                base.CheckErrorsParam();
            }
        }
        private double _deltaF_;
        /// <summary>
        /// Shown in tbdeltaU and saved as Generator/Fstep. The mediator constructor sets it to 1
        /// and then to 1000, so 1000 is the starting value.
        /// </summary>
        public double deltaF
        {
            get { return _deltaF_; }
            set
            {
                _deltaF_ = value;
                proc.UpdateDataFrameworkElement(tbdeltaU);
            }
        }

        private double _dU_;
        /// <summary>
        /// Generator output voltage. onStart sets it to 2 and the iStep sequence raises and lowers
        /// it. ReceiveMsg divides it by twice the measured RMS to get attenuation, and each set
        /// re-runs the parameter check.
        /// </summary>
        public double dUout
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                proc.UpdateDataFrameworkElement(tbUout);
                base.CheckErrorsParam();
            }
        }

        private double _dUчувст_;
        /// <summary>
        /// Sensitivity reference stored at iStep 4. double.MinValue marks it as not yet measured,
        /// which is why the iStep 7 ratio is taken only when it exceeds double.MinValue / 2.
        /// </summary>
        public double dUчувст
        {
            get { return _dUчувст_; }
            set
            {
                _dUчувст_ = value;
            }
        }

        private double _dUувч_;
        /// <summary>
        /// Level at the УВЧ point recorded at iStep 5; step 9 divides by it.
        /// </summary>
        public double dUувч
        {
            get { return _dUувч_; }
            set
            {
                _dUувч_ = value;
            }
        }
        private double _dUпч_;
        /// <summary>
        /// Level at the ПЧ point recorded at iStep 6; step 10 divides by it.
        /// </summary>
        public double dUпч
        {
            get { return _dUпч_; }
            set
            {
                _dUпч_ = value;
            }
        }
        private double _dUвых_;
        /// <summary>
        /// Set at iStep 4, first to dUout and then immediately to dIzm_In.
        /// </summary>
        public double dUвых
        {
            get { return _dUвых_; }
            set
            {
                _dUвых_ = value;
            }
        }

        private double _dIzm_In_;
        /// <summary>
        /// RMS at dFtek from the last oscillogram, shown in tbIzm_In; double.MinValue outside a
        /// run.
        /// </summary>
        public double dIzm_In
        {
            get { return _dIzm_In_; }
            set
            {
                _dIzm_In_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_In);
            }
        }

        private double _dIzm_Out_;
        /// <summary>
        /// Read by the iStep 7 ratio and the log lines; double.MinValue outside a run.
        /// </summary>
        public double dIzm_Out
        {
            get { return _dIzm_Out_; }
            set
            {
                _dIzm_Out_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Out);
            }
        }

        private double _dIzm_Zatuch_;
        /// <summary>
        /// Attenuation in dB of the latest point, shown in tbIzm_Zatuch. Steps 7 and 8 compare it
        /// with N[iCountN].
        /// </summary>
        public double dIzm_Zatuch
        {
            get { return _dIzm_Zatuch_; }
            set
            {
                _dIzm_Zatuch_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Zatuch);
            }
        }

        private double _dFtek_;
        /// <summary>
        /// Frequency being measured. onStart sets it to the sweep start and Do advances or replaces
        /// it; stop resets it to double.MinValue.
        /// </summary>
        public double dFtek
        {
            get { return _dFtek_; }
            set
            {
                _dFtek_ = value;
                proc.UpdateDataFrameworkElement(tbFtek);
            }
        }

        private double _dFpolosa_Central;
        /// <summary>
        /// Band centre found by OnAnnotation: left edge plus half the width. It is NaN when fewer
        /// than two crossings exist.
        /// </summary>
        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set
            {
                _dFpolosa_Central = value;
            }
        }

        private double _dFpolosa_Left;
        /// <summary>
        /// Left band edge: the first crossing of the curve with the band line.
        /// </summary>
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set
            {
                _dFpolosa_Left = value;
            }
        }

        private double _dFpolosa_Right;
        /// <summary>
        /// Right band edge: the last crossing of the curve with the band line.
        /// </summary>
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set
            {
                _dFpolosa_Right = value;
            }
        }

        /// <summary>
        /// dfpolosa (18000 Hz) is the half-width of the sweep around the centre of Fн–Fв, while
        /// _dFpolosa_ holds the measured band width. Example: Fн 100000 and Fв 120000 give a sweep
        /// from 92000 up to 128000.
        /// </summary>
        private double _dFpolosa_, dfpolosa = 18000.0;
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set
            {
                _dFpolosa_ = value;
            }
        }

        double Ampl;
        #endregion

        #region Параметры измеряемого прибора
        private byte _iPredelU;
        /// <summary>
        /// Meter range index, saved and loaded as Izmeritel/Predel; each set calls onPredelU().
        /// </summary>
        public byte iPredelU
        {
            get { return _iPredelU; }
            set
            {
                _iPredelU = value; onPredelU();
            }
        }
        public static double dTpause { get; set; }
        #endregion

        #region Параметры Виндовс
        private bool _cb3Graph;
        /// <summary>
        /// When true, onStart clears only graphs 1 and 2 instead of every graph. It is saved as
        /// Graph_Nalogenie and refreshes cb_Nalogenie on each set.
        /// </summary>
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set { _cb3Graph = value; proc.UpdateDataFrameworkElement(cb_Nalogenie); }
        }
        #region ПАРАМЕТРЫ ОКНА ГРАФИКА X,Y
        /// <summary>
        /// The four window limits use static backing fields, so they are shared by every check_34
        /// instance. Each set also copies the value into oxypGraph_AFC once that control exists.
        /// </summary>
        private static double _dXmin;
        public  double dXmin
        {
            get { return _dXmin; }
            set { _dXmin = value; if (oxypGraph_AFC != null) { oxypGraph_AFC.dXmin = value; } proc.UpdateDataFrameworkElement(minX); }
        }

        private static double _dXmax;
        public double dXmax
        {
            get { return _dXmax; }
            set { _dXmax = value; if (oxypGraph_AFC != null) { oxypGraph_AFC.dXmax = value; } proc.UpdateDataFrameworkElement(maxX); }
        }

        private static double _dYmin;
        public double dYmin
        {
            get { return _dYmin; }
            set { _dYmin = value; if (oxypGraph_AFC != null) { oxypGraph_AFC.dYmin = value; } proc.UpdateDataFrameworkElement(minY); }
        }

        private static double _dYmax;
        public double dYmax
        {
            get { return _dYmax; }
            set { _dYmax = value; if (oxypGraph_AFC != null) { oxypGraph_AFC.dYmax = value; } proc.UpdateDataFrameworkElement(maxY); }
        }

        private bool _cbXmin;
        /// <summary>
        /// The four cb flags mark user-fixed axis limits. With none set, new points trigger auto
        /// scaling; with any set, Set_AXES_MinMax applies the stored limits instead.
        /// </summary>
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
            }
        }
        private bool _cbXmax;
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
            }
        }
        private bool _cbYmin;
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
            }
        }
        private bool _cbYmax;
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
        byte iCheckPribor;  //прибор из пары Р3/Р1

        #endregion
        #endregion

        #region Конструкторы
        /// <summary>
        /// Allocates 300 parameter strings and 5 graph strings before InitializeComponent builds
        /// the controls, then hands spButton to the base as the connection button.
        /// </summary>
        public check_34()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Picks device pair 3, graph record type 3, range 2 and overlay mode, and seeds every
        /// measured value with double.MinValue as "not measured". Axis limits of NaN let OxyPlot
        /// range the axes itself, and OnPolosa is subscribed to band changes of the graph model.
        /// </summary>
        public check_34(GroupMediator Mediator) : this()
        {
            base.SetMediator(Mediator);
            iCheckPribor = 3;
            oxypGraph_AFC.ReesterTypeRecord = 3;
            iPredelU = 2;
            cb3Graph = true;
            // 8 clock ticks per sample; ReceiveMsg derives the sample rate from it as 50e6 / 8 =
            // 6.25 MHz.
            iCountDiv = 8;

            dIzm_In = dIzm_Out = dIzm_Zatuch = dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
            dUчувст = dUвых = dUпч = dUувч = double.MinValue;

            dR1 = 75;
            dR2 = 75;
            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;
            // dTpause is static, so this value of 15 is shared by all instances.
            dTpause = iCountPoints;
            dFtek = dUout = double.MinValue;

            // Starts in input state 1, with D1 and D2 both checked.
            rb_сост1_Checked(null, null);
            SetNorma();
            Set_F(false);
            deltaF = 1000;
            // Clears the measured values again after the setters above have run.
            dIzm_In = dIzm_Out = dFtek = dUout = double.MinValue;

            // Only when both axes exist are their titles set to dB and Hz and their limits
            // released.
            if (oxypGraph_AFC.AssertAxes())
            {
                SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Фвх");
                Axis axisY = oxypGraph_AFC.mm.Model.Axes[0];
                axisY.Title = "дБ";
                axisY.Maximum = double.NaN;
                axisY.Minimum = double.NaN;
                Axis axisX = oxypGraph_AFC.mm.Model.Axes[1];
                axisX.Title = "Гц";
                axisX.Maximum = double.NaN;
                axisX.Minimum = double.NaN;
            }
            oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
        }
        #endregion

        private void Set_F(bool bo = true)
        {
        }

        /// <summary>
        /// Renders the graph as a 735×377 PNG into %temp%\labtools\retomhf64\temp under a GUID
        /// name, reads it back and stores it as Base64 in ParamGraph1. ParamGraph1 stays empty if
        /// saving or reading fails or the file is empty.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                ParamGraph1 = string.Empty;
                string folder = Environment.GetEnvironmentVariable("temp") + "\\labtools\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(folder);
                // Up to 10 tries, but it only retries when the generated name already exists;
                // every other outcome leaves the loop after one pass.
                for (int i = 0; i < 10; i++)
                {
                    string file = System.IO.Path.ChangeExtension(folder + Guid.NewGuid().ToString(), "png");
                    if (File.Exists(file))
                    {
                        continue;
                    }

                    oxypGraph_AFC.oxypGraph.SaveBitmap(file, 735, 377);
                    if (!File.Exists(file))
                    {
                        break;
                    }

                    byte[] picture;
                    try
                    {
                        picture = File.ReadAllBytes(file);
                    }
                    catch (Exception ex)
                    {
                        // A read failure returns with ParamGraph1 still empty.
                        Console.WriteLine("{0}", ex.Message);
                        return;
                    }

                    if (picture.Length == 0)
                    {
                        break;
                    }
                    ParamGraph1 = Convert.ToBase64String(picture, 0, picture.Length);
                    break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ошибка записи picture в Data {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Captures the graph picture before closing so the result record carries ParamGraph1.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();
            DialogResult = base.Result = true;
            Close();
        }

        #region Handlers
        /// <summary>
        ///  Обработчик обновления полосы
        /// </summary>
        void OnPolosa(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Derives the band from the active curve. Horizontal annotation 0 is intersected with
        /// every segment of the curve, and the first and last crossings become the left and right
        /// edges. Those edges and offsets from them are clamped by CheckFreq and written to
        /// Param10–Param16, which Do later measures in that order. Any exception is swallowed and
        /// leaves earlier values.
        /// </summary>
        void OnAnnotation(object sender, EventArgs e)
        {

            if (oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // Takes the first series that has points and a non-empty title;
                    // SetTitleActiveGraph leaves a title only on the active one. If none matches,
                    // the loop ends on the last series of the model.
                    LineSeries lineSeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series serie in oxypGraph_AFC.mm.Model.Series)
                    {
                        lineSeries = (LineSeries)serie;
                        if (lineSeries.Points.Count > 0 && lineSeries.Title != String.Empty)
                        {
                            break;
                        }
                    }

                    if (lineSeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ScreenPoint ppre = new ScreenPoint(lineSeries.Points[0].X, lineSeries.Points[0].Y);
                        if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                        {
                            // The band line runs from the X axis's current ActualMinimum to
                            // ActualMaximum at the annotation's Y.
                            ScreenPoint an_min = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            ScreenPoint an_max = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> li = new List<ScreenPoint>();
                            // zatuch is reset here and not set again in this method.
                            zatuch = double.MinValue;

                            // Walks consecutive point pairs (i−1, i) and keeps every crossing
                            // point in curve order.
                            for (int i = 1; i < lineSeries.Points.Count; i++)
                            {
                                ScreenPoint ptek = new ScreenPoint(lineSeries.Points[i].X, lineSeries.Points[i].Y);
                                if (proc.Crossing(ppre, ptek, an_min, an_max, out ScreenPoint inter))
                                {
                                    li.Add(inter);
                                }
                                ppre = ptek;
                            }

                            // Example: crossings at 400000 and 430000 give width 30000 and centre
                            // 415000. Param10 is then 192000, Param11 300000, Param15 530000 and
                            // Param16 638000, each clamped into dF1min–dF1max.
                            if (li.Count > 1)
                            {
                                dFpolosa_Left = (li[0].X);
                                CheckFreq(dFpolosa_Left, out double frm);
                                Param12 = frm.ToString();

                                dFpolosa_Right = (li[li.Count - 1].X);
                                CheckFreq(dFpolosa_Right, out frm);
                                Param14 = frm.ToString();

                                dFpolosa = (li[li.Count - 1].X - li[0].X);
                                dFpolosa_Central = (dFpolosa_Left + dFpolosa / 2);
                                CheckFreq(dFpolosa_Central, out frm);
                                Param13 = frm.ToString();

                                CheckFreq(dFpolosa_Left - 208000, out frm);
                                Param10 = frm.ToString();

                                CheckFreq(dFpolosa_Left - 100000, out frm);
                                Param11 = frm.ToString();

                                CheckFreq(dFpolosa_Right + 100000, out frm);
                                Param15 = frm.ToString();

                                CheckFreq(dFpolosa_Right + 208000, out frm);
                                Param16 = frm.ToString();
                            }
                            else
                            {
                                // With fewer than two crossings there is no band. The values
                                // become NaN and all seven frequency slots get "не изм."; Do stops
                                // the run when it cannot parse a slot.
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.NaN;
                                Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = "не изм.";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Clamps dfreq into dF1min–dF1max and always returns true. Example: with dF1max 500000,
        /// 638000 becomes 500000. The min test runs last, so it wins if dF1min were above dF1max.
        /// </summary>
        bool CheckFreq(double dfreq, out double freq)
        {
            freq = dfreq;
            if (dfreq > dF1max)
                freq = dF1max;
            if (dfreq < dF1min)
                freq = dF1min;

            return true;


        }
        protected double zatuch { get; set; }
        /// <summary>
        /// Sends TABLO with 0, or with the flag that proc.SetBit(0, 0x1) produces when boOn is
        /// true.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            byte u8send = 0;
            if (boOn)
            {
                u8send = (byte)proc.SetBit(u8send, 0x1);
            }
            SendMsg(tMessages.Pribor01_COMMON_MSG, tCommand.TABLO, u8send);
        }
        /// <summary>
        /// Static, so all instances share the ADC sample divider; StartOscilADC1 sets it to 8 each
        /// time.
        /// </summary>
        public static int iCountDiv { get; set; }
        /// <summary>
        /// Configures ADC1 for the current frequency and starts it. It sends, in this order, points
        /// per period, sample period, range 1, synchronous mode, status reset and start, and always
        /// returns true.
        /// </summary>
        private bool StartOscilADC1()
        {
            bool boRet = true;

            iCountDiv = 8;
            // Points = 50e6 / (8 × dFtek), clamped to 10232–524288. Example: 100 kHz gives 62,
            // raised to 10232; 10 Hz gives 625000, lowered to 524288.
            uint u32N = (uint)(50e6 / (iCountDiv * proc.CheckZero(dFtek, 1e-6)));
            if (u32N < 10232) u32N = 10232;
            if (u32N > 524288) u32N = 524288;
            SendMsg(tMessages.COMMON_MSG1, tCommand.SET_NKOL_PER, u32N);//число точек на период

            SendMsg(tMessages.COMMON_MSG1, tCommand.SET_PERIOD_GIST_1, (byte)iCountDiv);//Цена точки в ТАКТАХ 

            byte u1send = 1;
            SendMsg(tMessages.COMMON_MSG1, tCommand.SET_PRED_1, u1send);//предел АЦП1

            u1send = 1;
            SendMsg(tMessages.COMMON_MSG1, tCommand.SET_SINHR_OSCIL_1, u1send);//1)синхронный
            SendMsg(tMessages.COMMON_MSG1, tCommand.SET_START_GIST, null);//сброс статуса

            SendMsg(tMessages.COMMON_MSG1, tCommand.START_ADC1, null);//старт АЦП
            return boRet;
        }
        /// <summary>
        /// Requests one oscillogram, whose samples come back through the user_command_get_92 branch
        /// of ReceiveMsg. The log line goes to Dispatcher.CurrentDispatcher, the dispatcher of the
        /// calling thread; every call here is made inside a Dispatcher.Invoke delegate, so that is
        /// the UI dispatcher.
        /// </summary>
        private void ShotOscilADC1()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "АЦП 1 запрос на данные осцилл однократно");
            }));
            SendMsg(tMessages.COMMON_MSG1, tCommand.GET_DATA_GIST_1_ODN, 1u);//чтение данных

        }
        /// <summary>
        /// Stops ADC1, passing this window as the parameter.
        /// </summary>
        private void StopOscilADC1()
        {
            SendMsg(tMessages.COMMON_MSG1, tCommand.STOP_ADC1, this);//стоп АЦП
        }
        /// <summary>
        /// Lets the base handle the message first and continues only when boE is set. It then
        /// handles three sources: oscillogram data for the frequency sweep, ADC1_DAN1 readings for
        /// the iStep sequence, and the digital-input byte for D1/D2.
        /// </summary>
        public override void ReceiveMsg(Int64 message, Int64 command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE) { return; }
            switch (message)
            {
                case Automation.BaseObject.message_ndp_data_user_to_232:
                    switch (command)
                    {
                        case command_gist_data_request:
                            // Requests are answered only while the window is shown.
                            if (IsVisible)
                            {
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "АНКА 34  запрос данных с оссцил");
                                }));

                                // SET_BUSY_GIST is sent synchronously on the UI thread, after the
                                // notification has only been queued.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg(tMessages.COMMON_MSG1, tCommand.SET_BUSY_GIST, null);
                                }));
                            }
                            break;

                        case Automation.BaseObject.user_command_get_92:
                            if (IsVisible)
                            {
                                // Data arriving while _boStart_ is false, before a start or during
                                // an operator prompt, is dropped; return leaves ReceiveMsg
                                // entirely.
                                if (!_boStart_) return;
                                if (oParam1 != null)
                                {
                                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "АНКА 34  данные с оссцил получены");
                                    }));

                                    // Only reference-type payloads pass this test, and the cast
                                    // then requires a double[].
                                    if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                    {
                                        double[] Arr = (double[])oParam1;


                                        Dispatcher.Invoke(new Action(() =>
                                        {

                                            // Count stops at the first sample whose magnitude
                                            // exceeds 5000, or at the array length, and only
                                            // samples before it feed the filter. Example: [1, −2,
                                            // 6000, 3] gives Count 2.
                                            int Count = 0;
                                            for (Count = 0; Count < Arr.Length; Count++)
                                            {
                                                if (Math.Abs(Arr[Count]) > 5000)
                                                {
                                                    break;
                                                }
                                            }
                                            // Sample rate 50e6 / iCountDiv, which is 6.25 MHz with
                                            // the divider of 8.
                                            double Freq = (50e6) / iCountDiv;

                                            // Goertzel amplitude at dFtek over the first Count
                                            // samples, divided by √2 to give RMS.
                                            dIzm_In = Garm1 = common_proc.signal.goertzel(Freq, dFtek, Arr, Count) / 1.4142135623730951;
                                            RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            bool boPredelChange = false;
                                            // Auto ranging runs only when the driver object
                                            // reports a current ADC1 range.
                                            if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.ADC1.ParamADC.bPredel.HasValue)
                                            {
                                                boPredelChange = false;
                                                byte bPredelUvalue = _RetomHF64_Parameters_.ADC1.ParamADC.bPredel.Value;
                                                if (CorrectParam.CalcPredelAuto(tMessages.COMMON_MSG1, dIzm_In, ref bPredelUvalue, tCommand.VERSION_EXCHANGE, drv))
                                                {
                                                    SendMsg(tMessages.COMMON_MSG1, tCommand.SET_PRED_1, bPredelUvalue);

                                                    // This pause runs inside the UI delegate, so the
                                                    // window is held for about 500 ms before the data
                                                    // request is sent.
                                                    proc.ThreadSleep(500, 50, true);
                                                    SendMsg(tMessages.COMMON_MSG1, tCommand.GET_ALL_DATA_1, 0x00000030u);
                                                    boPredelChange = true;
                                                }
                                            }
                                            startTime_ = DateTime.Now;
                                            if (boPredelChange)
                                            {
                                                SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, string.Format("АНКА 34 смена предела F= {0} Гц", dFtek));
                                                // After a range change the same frequency is shot
                                                // again. Send stays blocked and read stays pending,
                                                // so Do neither moves on nor double-sends, and no
                                                // point is plotted for the old range.
                                                boReadySend_Gen = false;
                                                boReadyRead_Ampl = true;
                                                ShotOscilADC1();
                                            }
                                            else
                                            {
                                                // Attenuation = 20·log10(dUout / (2·RMS)). Example:
                                                // dUout 2 V and RMS 0.5 V give 20·log10(2) ≈ 6.02
                                                // dB.
                                                dIzm_Zatuch = 20 * Math.Log10(dUout / proc.CheckZero(dIzm_In * 2));

                                                oxypGraph_AFC.InsertPointToGraph(1, dFtek, dIzm_Zatuch, 10);
                                                // While iStep2 is 0, every point feeds Pmin for the
                                                // band line. Later results go to the slot of the
                                                // frequency just measured: Param10's frequency is
                                                // measured with iStep2 at 2 and lands in Param20,
                                                // through Param16's frequency landing in Param26.
                                                switch (iStep2)
                                                {
                                                    case 0:
                                                        if (Pmin > dIzm_Zatuch)
                                                            Pmin = dIzm_Zatuch;
                                                        break;
                                                    case 2:
                                                        Param20 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 3:
                                                        Param21 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 4:
                                                        Param22 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 5:
                                                        Param23 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 6:
                                                        Param24 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 7:
                                                        Param25 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 8:
                                                        Param26 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 9:
                                                        Param27 = dIzm_Zatuch.ToString();
                                                        break;
                                                    case 10:
                                                        Param28 = dIzm_Zatuch.ToString();
                                                        break;
                                                }
                                                // Auto scale only when the user has fixed no axis
                                                // limit; otherwise the stored limits are reapplied.
                                                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                                {
                                                    oxypGraph_AFC.onAutoScale(null, null);
                                                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                                }
                                                else
                                                    oxypGraph_AFC.Set_AXES_MinMax();

                                                SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, string.Format("АНКА 34 ПЕРЕХОД НА СЛЕД ШАГ {0}", iStep + 1));

                                                // Restarting the clock here keeps Do's 10 s timeout
                                                // from firing for a point that did return.
                                                startTime_ = DateTime.Now;
                                                // Releases Do to set the next frequency and request
                                                // the next shot.
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                            }
                                        }));
                                    }
                                }
                            }
                            break;
                    }
                    break;

                case message_adc1_data:
                    switch (command)
                    {
                        case (long)tCommand.ADC1_DAN1:
                            // A reading is used only while one is expected and both measurement
                            // flags are set.
                            if (boReadyRead_Ampl)
                            {
                                if (boIzmIn1)
                                {
                                    if (boIzmIn2)
                                    {
                                        // From step 5 on, two of every three readings are skipped
                                        // here; each skip still frees Do to send again and counts
                                        // as a result.
                                        if (iCount1 < 2 && iStep > 4)
                                        {
                                            iCount1++;
                                            boReadyRead_Ampl = false;
                                            ui32_MultGet++;
                                            boIzmIn1 = boIzmIn2 = false;
                                            boReadySend_Gen = true;
                                            // This break leaves the command switch, so the skipped
                                            // reading ends here.
                                            break;
                                        }
                                        else
                                            iCount1 = 0;


                                        // Everything in this delegate runs synchronously on the UI
                                        // thread. A return inside it leaves only the delegate, so
                                        // the flag updates after Invoke run after every step,
                                        // including steps that wait or stop the run.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            // From step 7 on, the ratio of the output level to the
                                            // stored reference replaces the attenuation. The
                                            // double.MinValue / 2 test skips it until step 4 has
                                            // stored dUчувст.
                                            if (iStep >= 7 && dUчувст > double.MinValue / 2)
                                                dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(dUчувст));

                                            string st = string.Format("на график  затух = {0} дБ, Uизм {2} В, Uвыд = {3} / Uвч {5} В, Uчувст {6}, шаг {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUчувст);
                                            SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, st);

                                            switch (iStep)
                                            {

                                                case 1:
                                                    // Lets three readings pass before D1 is judged; the
                                                    // digital-input branch waits for five with the same
                                                    // counter.
                                                    if (iCount < 3)
                                                    {
                                                        iCount++;
                                                        return;
                                                    }
                                                    // If D1 already sits at D1_e, the starting state is
                                                    // wrong; the run is stopped through onStart, which
                                                    // takes the stop branch because a run is active.
                                                    if (D1 == D1_e)
                                                    {
                                                        MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                                        boReadySend_Gen = false;
                                                        boReadyRead_Ampl = false;
                                                        onStart(null, null);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        iStep = 2;
                                                    }
                                                    break;

                                                case 2:///зона прохождения к эталонному напряжению
                                                    // Step 2 raises dUout by UstepK per reading until D1
                                                    // reaches D1_e, then hands over to step 3 without
                                                    // changing the voltage.
                                                    if (D1 == D1_e)
                                                    {
                                                        iStep++;
                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        Ustep = UstepK;
                                                        dUout = dUout + Ustep;
                                                    }
                                                    break;

                                                case 3:///зона возврата к начальному напряжению
                                                    // Step 3 lowers dUout by UstepM per reading until D1
                                                    // returns to D1_b.
                                                    if (D1 == D1_b)
                                                    {
                                                        iStep++;
                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        Ustep = -UstepM;
                                                        dUout = dUout + Ustep;
                                                    }
                                                    break;

                                                case 4:///измерение эталонного напряжения чувствительности
                                                    // Step 4 climbs again in the finer UstepM steps. The
                                                    // level measured when D1 reaches D1_e is kept as the
                                                    // sensitivity reference in dUчувст and Param3.
                                                    if (D1 == D1_e)
                                                    {
                                                        Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            dUвых = dUout;
                                                            dUчувст = dUвых = dIzm_In;
                                                            Param3 = dUчувст.ToString();
                                                            // Clearing _boStart_ for the duration of the prompt
                                                            // drops readings taken while the meter is being
                                                            // reconnected.
                                                            _boStart_ = false;
                                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 100000);
                                                            iStep = 5;
                                                            _boStart_ = true;
                                                            boReadySend_Gen = true;
                                                            boReadyRead_Ampl = false;
                                                        }));
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        Ustep = UstepM;
                                                        dUout += Ustep;
                                                    }
                                                    break;


                                                case 5:
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        // The reading at the УВЧ point is kept as the
                                                        // reference for the step 9 attenuation and is stored
                                                        // in Param40.
                                                        dUувч = dIzm_In;
                                                        Param40 = dIzm_In.ToString();
                                                        // Same prompt pattern as step 4: readings are
                                                        // blocked until the operator confirms and step 6 is
                                                        // set.
                                                        _boStart_ = false;
                                                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 100000);
                                                        iStep = 6;
                                                        _boStart_ = true;
                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;
                                                    }));
                                                    return;


                                                // Step 6 stores the ПЧ reference in dUпч and
                                                // Param41. It then sets up step 7 for the first
                                                // threshold: iCountN 0, a descent step of 2.5 ×
                                                // UstepM, and boFirst true.
                                                case 6:
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        iCountN = 0;
                                                        dUпч = dIzm_In;
                                                        Param41 = dIzm_In.ToString();
                                                        _boStart_ = false;
                                                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 100000);
                                                        Ustep = UstepM * 2.5;
                                                        iStep++;
                                                        boFirst = true;
                                                        _boStart_ = true;
                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;
                                                    }));
                                                    return;


                                                case 7:
                                                    // Step 7 brackets threshold N[iCountN]. While
                                                    // boFirst is set, dUout falls by Ustep as long as
                                                    // the value is above the threshold, and is set to 0
                                                    // once it drops below −UstepM. The first reading at
                                                    // or below the threshold clears boFirst and switches
                                                    // to rising by UstepK. The next reading above it
                                                    // takes back one UstepK and moves to step 8.
                                                    if (dIzm_Zatuch > N[iCountN])
                                                    {
                                                        if (boFirst)
                                                        {
                                                            dUout -= Ustep;
                                                            if (dUout < -UstepM)
                                                                dUout = 0;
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
                                                    };

                                                    break;


                                                case 8:
                                                    // Step 8 rises by UstepM until the value is above
                                                    // the threshold, then asks for the УВЧ point and
                                                    // moves to step 9.
                                                    if (dIzm_Zatuch > N[iCountN])
                                                    {
                                                        _boStart_ = false;
                                                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 100000);
                                                        _boStart_ = true;
                                                        iStep++;
                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        Ustep = UstepM;
                                                        dUout += Ustep;
                                                    };
                                                    break;


                                                case 9:
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        // The УВЧ attenuation at this threshold is taken
                                                        // relative to dUувч and plotted on graph 1 at X =
                                                        // threshold dB. Thresholds 0–4 go to
                                                        // Param30–Param34.
                                                        double zat = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUувч));
                                                        oxypGraph_AFC.AddPointToGraph(1, N[iCountN], zat);
                                                        switch (iCountN)
                                                        {
                                                            case 0:
                                                                Param30 = zat.ToString();
                                                                break;
                                                            case 1:
                                                                Param31 = zat.ToString();
                                                                break;
                                                            case 2:
                                                                Param32 = zat.ToString();
                                                                break;
                                                            case 3:
                                                                Param33 = zat.ToString();
                                                                break;
                                                            case 4:
                                                                Param34 = zat.ToString();
                                                                break;
                                                        }
                                                        // Log line only; it has no effect on the sequence.
                                                        string stt = string.Format("-на график  затух увч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uувч {6} шаг {4}", zat, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                                                        SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, stt);
                                                        _boStart_ = false;
                                                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 100000);
                                                        iStep++;
                                                        _boStart_ = true;
                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;

                                                    }));
                                                    return;

                                                case 10:
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        // The ПЧ attenuation is taken relative to dUпч and
                                                        // plotted on graph 2. Thresholds 0–4 go to
                                                        // Param35–Param39.
                                                        double zat = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUпч));
                                                        oxypGraph_AFC.AddPointToGraph(2, N[iCountN], zat);
                                                        switch (iCountN)
                                                        {
                                                            case 0:
                                                                Param35 = zat.ToString();
                                                                break;
                                                            case 1:
                                                                Param36 = zat.ToString();
                                                                break;
                                                            case 2:
                                                                Param37 = zat.ToString();
                                                                break;
                                                            case 3:
                                                                Param38 = zat.ToString();
                                                                break;
                                                            case 4:
                                                                Param39 = zat.ToString();
                                                                break;
                                                        }
                                                        string stt = string.Format("-на график  затух пч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uпч {6} шаг {4}", zat, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUпч);
                                                        SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, stt);
                                                        // N has five thresholds. While iCountN is below 4,
                                                        // the sequence goes back to step 7 with the next
                                                        // threshold; after index 4 the run stops. So steps
                                                        // 7–10 run five times, for 3, 6, 10, 14 and 20 dB.
                                                        if (iCountN < 4)
                                                        {
                                                            iCountN++;
                                                            _boStart_ = false;
                                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 100000);
                                                            iStep = 7;
                                                            _boStart_ = true;
                                                            boReadySend_Gen = true;
                                                            boReadyRead_Ampl = false;
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            _boStart_ = false;
                                                            iStep++;
                                                            boReadySend_Gen = false;
                                                            boReadyRead_Ampl = false;
                                                            // Called while a run is active, onStart takes its
                                                            // stop branch.
                                                            onStart(null, null);
                                                            return;
                                                        }
                                                    }));
                                                    return;
                                            }

                                            // Reached by steps 1–4, 7 and 8 that changed the
                                            // voltage or moved on without a prompt.
                                            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                            {
                                                oxypGraph_AFC.onAutoScale(null, null);
                                                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                            }
                                            else
                                                oxypGraph_AFC.Set_AXES_MinMax();

                                        }));
                                        // Runs after every processed reading and frees Do to send
                                        // the next output.
                                        boReadyRead_Ampl = false;
                                        ui32_MultGet++;
                                        boIzmIn1 = boIzmIn2 = false;
                                        boReadySend_Gen = true;
                                    }
                                }
                            }
                            break;
                    }
                    break;

                case Automation.BaseObject.message_check_in_pult_to_outside_handler_D:
                    // Digital-input byte: D1 and D2 are refreshed only before step 7.
                    if (command == (long)CommandInput.GetOptionLot)
                    {
                        if (!(oParam1 is null) && iStep < 7)
                        {
                            TypeCode tp = Type.GetTypeCode(oParam1.GetType());
                            byte u8DInput = 0;
                            // A payload that is not a byte is read as 0, so both D1 and D2 become
                            // 0.
                            if (tp == TypeCode.Byte)
                                u8DInput = (byte)oParam1;

                            // Bits 1 and 2 of the byte, as proc.GetBit extracts them.
                            D1 = (byte)proc.GetBit(u8DInput, 1);
                            D2 = (byte)proc.GetBit(u8DInput, 2);

                            if (boStart_Stop)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // The run flag is tested again inside the delegate because the
                                    // run may have stopped since the outer check.
                                    if (boStart_Stop) inD1.IsChecked = D1 == 1 ? true : false;
                                    if (boStart_Stop) inD2.IsChecked = D2 == 1 ? true : false;


                                    if (iStep == 1)
                                    {
                                        // Same start check as the ADC1 path, but only after five
                                        // inputs; both paths share iCount.
                                        if (iCount < 5)
                                        {
                                            iCount++;
                                            return;
                                        }

                                        if (D1 == D1_e)
                                        {
                                            MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            boReadySend_Gen = false;
                                            boReadyRead_Ampl = false;
                                            onStart(null, null);
                                            return;
                                        }
                                        else
                                            iStep = 2;
                                    }
                                }));
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives the 1-based graph iNumGraph the title and clears the title of every other graph,
        /// returning 0, or −1 when that graph does not exist. OnAnnotation and _3dB_Click find the
        /// active curve by this title. An empty title becomes "Z текущий".
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == String.Empty || stTitle == "") stTitle = "Z текущий";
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

        /// <summary>
        /// Clears all graphs, resets the axes and restarts startTime_GetRMS.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            oxypGraph_AFC.ClearPointsAllGraph();
            oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
        }
        #endregion

        #region Методы

        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.onAutoScale(sender, e);
        }

        #region onStart - Button - Старт
        /// <summary>
        /// Toggles the run. Starting resets values, parses Fн and Fв, launches Do, then starts
        /// generator output 1 and ADC1. Stopping ends the worker, shuts down the inputs, generator
        /// and ADC, and restores the input state. Every failed check while starting calls onStart
        /// again; because boStart_Stop is then true, that nested call runs the stop branch.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // Settings and dialog buttons are locked while a run is active and unlocked on stop.
            нач_условия1.IsEnabled = tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled =
            SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            gr_Fb.IsEnabled = gr_Fe.IsEnabled = cbfнес.IsEnabled = !boStart_Stop;
            if (boStart_Stop)//запуск потоков
            {
                // Device parameters are sent before any values are reset.
                SetParamRetom();

                dFн = dFв = double.NaN; Pmin = Double.MaxValue;
                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
                dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = double.MinValue;
                StopAutoVGen = true;
                // Each run starts the generator at 2 V.
                dUout = 2;
                iCount = 0;
                zatuch = zatFpr = double.MinValue; ;
                SetNorma();

                Set_F();

                ___Button___Старт_.Content = "Стоп";
                // bNumberActiveGraph advances here, but both branches below set it back to 1.
                if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count) { bNumberActiveGraph = 1; }
                else { bNumberActiveGraph++; }
                if (cb3Graph == true)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsGraph(1);
                    oxypGraph_AFC.ClearPointsGraph(2);
                    SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Фвх");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(1, "ЧХ Фвх");
                }

                // Axes are set to 0..1 and then auto scaled, so the display starts from an empty
                // range.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;
                }

                ___AutoMashtab__Click(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);


                // Param1 must parse and lie within dF1min–dF1max; otherwise the run is stopped at
                // once.
                if (Param1 != null && proc_func_const.proc.DoubleTryParse(Param1, out double freq, NumberStyles.Number))
                {
                    dFн = freq;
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

                // Same check for the upper frequency from Param2.
                if (Param2 != null && proc_func_const.proc.DoubleTryParse(Param2, out freq, NumberStyles.Number))
                {
                    dFв = freq;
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

                // Sweep start = centre − 18000. Example: Fн 100000 and Fв 120000 give 110000 −
                // 18000 = 92000.
                dFtek = (dFв + dFн) / 2 - dfpolosa;

                // All band and result slots are marked "не изм.", so a run that ends early leaves
                // untouched slots marked.
                Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = Param17 = Param18 = Param19 = "не изм.";
                Param20 = Param21 = Param22 = Param23 = Param24 = Param25 = Param26 = Param27 = Param28 = Param29 = "не изм.";

                dIzm_Zatuch = dIzm_Out = dIzm_In = double.MinValue;

                boStop = false;
                byCount = 0;
                // Do must be running before the generator and ADC are started.
                Thread = new Thread(Do);
                Thread.Start();

                double Count = 5;
                DateTime startTime = DateTime.Now;
                // Busy-waits up to 5 s, logging on each pass, for the thread to report alive. If
                // it never does, a warning is shown and the else branch below stops the run.
                while (!Thread.IsAlive)
                {
                    TimeSpan inter = DateTime.Now - startTime;
                    if (inter.TotalMilliseconds / 1000 > Count)
                    {
                        System.Windows.MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\n" +
                         "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);

                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (Thread.IsAlive)
                {
                    // The gates stay closed while output 1 starts. They then open in order: read
                    // pending, ADC1 started, and finally _boStart_, which lets Do begin its 1.5 s
                    // first-point wait.
                    _boStart_ = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;
                    // Starts generator output 1 at the sweep start frequency and 2 V.
                    StartOut1(dFtek, dUout);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "ЧХ  СТАРТ ");
                    }));
                    ui32_GenSend = 1u;
                    ui32_MultSendGet = 0u;
                    boReadyRead_Ampl = true;
                    StartOscilADC1();
                    StopAutoVGen = false;
                    _boStart_ = true;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "АНКА 34 ЧХ  начинаем ");
                    }));

                    // iStep2 0 starts the frequency sweep, and iStep 1 arms the D1 start check of
                    // both input paths.
                    iStep2 = 0;
                    iStep = 1;

                }
                else
                {
                    // The worker did not start, so the run is stopped through the stop branch.
                    iStep2 = iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "АНКА 34 ЧХ  опрос не запустился");
                    }));

                    onStart(null, null);
                }
            }
            else//остановка потоков
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, "ЧХ  стоп");
                }));
                // Stop clears the live values to the "not measured" mark.
                dIzm_Zatuch = dUout = dFtek = dIzm_Out = dIzm_In = double.MinValue;
                ___Button___Старт_.Content = "Старт";

                // RequestStopThread is called twice, before and after the device stop commands.
                iStep2 = iStep = 0;
                boStop = true;
                RequestStopThread();

                // Order on stop: digital-input auto send off, input 1, output 1, then ADC1.
                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();
                StopOut1();
                StopOscilADC1();
                boReadyRead_Ampl = false;

                _boStart_ = false;

                boStop = true;
                RequestStopThread();
                // Re-applies the chosen input state; values other than 1–3 use state 1.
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

        private void onPredelU()
        {
        }
        private void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        private void onRin(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
        #region Do
        /// <summary>
        /// Worker loop. While _boStart_ is false it idles in 20 ms sleeps. Otherwise it takes the
        /// first shot after 1.5 s, sleeps 40 ms at a time while a shot is outstanding, and once the
        /// handler releases it picks the next frequency and shoots again. Every device call goes
        /// through Dispatcher.Invoke on the UI thread.
        /// </summary>
        public void Do()
        {
            // tau is the number of seconds without a result after which the point is given up; T
            // is the settling time before the first shot.
            const double tau = 10;
            startTime_ = DateTime.Now;
            double T = 1.5;
            boFirstPoint = true;

            while (!boStop)
            {
                if (!_boStart_)
                {
                    proc.ThreadSleep(20, 50);
                    proc.DoEvents();
                }
                else
                {
                    TimeSpan inter = DateTime.Now - startTime_;
                    // Timeout: after 10 s without a result, Do forces the send state, so this same
                    // pass moves on to the next frequency; a late result can still arrive.
                    if (inter.TotalMilliseconds / 1000 > tau && !boFirstPoint)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }

                    // The first shot reuses the start frequency already set by onStart, so no
                    // frequency step happens here.
                    if (boFirstPoint && inter.TotalMilliseconds / 1000 > T)
                    {
                        boFirstPoint = false;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            boReadySend_Gen = false;
                            SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, string.Format("запрос на накопление данных оссцил F={0} Гц", dFtek));
                            ShotOscilADC1();
                            ui32_GenSend++;
                            ui32_MultSendGet++;
                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }));
                        boFirstPoint = false;
                    }
                    else if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40, 50);
                    }
                    else if (!boReadyRead_Ampl)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            bool boret = false;
                            double freq = double.NaN;

                            // In the revisit stage the frequency comes from Param10 + (iStep2 −
                            // 1): iStep2 1 reads Param10 up to 9 reading Param18. An empty,
                            // unparsable or NaN slot stops the run.
                            if (iStep2 > 0)
                            {
                                switch (iStep2)
                                {

                                    case 1:
                                        boret = GetFreq(Param10, out freq);
                                        break;
                                    case 2:
                                        boret = GetFreq(Param11, out freq);
                                        break;
                                    case 3:
                                        boret = GetFreq(Param12, out freq);
                                        break;
                                    case 4:
                                        boret = GetFreq(Param13, out freq);
                                        break;
                                    case 5:
                                        boret = GetFreq(Param14, out freq);
                                        break;
                                    case 6:
                                        boret = GetFreq(Param15, out freq);
                                        break;
                                    case 7:
                                        boret = GetFreq(Param16, out freq);
                                        break;
                                    case 8:
                                        boret = GetFreq(Param17, out freq);
                                        break;
                                    case 9:
                                        boret = GetFreq(Param18, out freq);
                                        break;
                                }
                                if (boret)
                                {
                                    dFtek = freq;
                                }
                                else
                                {
                                    // return leaves only the delegate; boStop then ends the outer
                                    // loop.
                                    onStart(null, null);
                                    boStop = true;
                                    return;
                                }
                            }
                            else
                            {
                                // The sweep stage advances 3000 Hz per point.
                                dFtek += 3000;
                            }


                            boReadySend_Gen = false;
                            // Outside Fmin–Fmax the run stops before the generator is touched.
                            if (dFtek > Fmax || dFtek < Fmin)
                            {
                                onStart(null, null);
                                boStop = true;
                                return;
                            }

                            if (iStep2 == 0)
                            {
                                // Once past centre + 18000, the sweep ends without measuring this
                                // frequency. The band line goes to Pmin + 3 dB, OnAnnotation fills
                                // Param10–Param16, and iStep2 1 starts the revisit. Example: with
                                // centre 110000, 131000 > 128000 ends it, after the 13 points from
                                // 92000 to 128000.
                                if (dFtek > (dFв + dFн) / 2 + dfpolosa)
                                {
                                    iStep2 = 1;
                                    // The band line and OnAnnotation run only when the graph model
                                    // has an annotation.
                                    if (oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                                    {
                                        ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = Pmin + 3.0;
                                        oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                                        OnAnnotation(null, null);

                                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);


                                    }
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                    return;
                                }
                            }
                            else
                            {
                                // iStep2 is tested before it is incremented, so Param10–Param16
                                // are measured with iStep2 becoming 2–8. At iStep2 8 the run
                                // stops, either because GetFreq rejects Param17 or because 8
                                // exceeds iStepMax.
                                if ((dFtek > Fmax || dFtek < Fmin) || iStep2 > iStepMax)
                                {

                                    onStart(null, null);
                                    boStop = true;
                                    return;
                                }
                                iStep2++;
                            }
                            // Sets output 1 to dFtek at dUout, then requests the shot whose data
                            // ReceiveMsg will process.
                            Out_U_F1_Out1(dFtek, dUout);
                            boReadySend_Gen = false;
                            SendMsg(tMessages.MAIN_GROUP_MSG1, tCommand.оповещение, string.Format("запрос на накопление данных оссцил F={0} Гц ", dFtek));
                            ShotOscilADC1();
                            ui32_GenSend++;
                            ui32_MultSendGet++;
                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Parses a Param slot into a frequency. Null, unparsable text or NaN give false with freq
        /// set to NaN.
        /// </summary>
        private bool GetFreq(string param, out double freq)
        {
            if (param != null && proc_func_const.proc.DoubleTryParse(param, out double freqx, NumberStyles.Number))
            {
                if (double.IsNaN(freqx))
                {
                    freq = double.NaN;
                    return false;
                }
                else
                {
                    freq = freqx;
                    return true;
                }
            }
            else
            {
                freq = double.NaN;
                return false;
            }
        }

        #endregion


        #region RequestStopThread
        /// <summary>
        /// Sets boStop, gives Do 100 ms to leave its loop, then aborts it and clears the reference.
        /// With no thread, only boStop is set.
        /// </summary>
        protected void RequestStopThread()
        {
            boStop = true;
            if (Thread != null)
            {
                Thread.Join(100);
                Thread.Abort();
            }
            Thread = null;
        }
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }
        #endregion

        /// <summary>
        /// Highest iStep2 value for which Do still sets a frequency; see the check in Do.
        /// </summary>
        int iStepMax = 7;
        /// <summary>
        /// True at the start of each threshold in step 7, while dUout is still descending.
        /// </summary>
        protected bool boFirst = true;
        /// <summary>
        /// Thresholds in dB for iStep 7–10. iCountN picks the one in use, which is also the X
        /// position of the points on graphs 1 and 2.
        /// </summary>
        protected double[] N = { 3, 6, 10, 14, 20 };
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens a graph file. The start folder and name come from registry slot 0x02 when it holds
        /// a previous path, otherwise from the documents folder plus Resources.MainDir. The chosen
        /// path is stored back in slot 0x02 before loading.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            String initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Collapses doubled backslashes left by joining the folder and MainDir.
            initialDir = initialDir.Replace("\\\\", "\\");
            String fileName = "RETOM_HF64_graph" + "." + Properties.Resources.strFilter_Ext_Graph;

            String reestrFile = (String)proc.GetReesterData((byte)0x02, "");
            if (!String.IsNullOrEmpty(reestrFile))
            {
                String s = proc.GetFileName(reestrFile);
                if (!String.IsNullOrEmpty(s)) { fileName = s; }
                s = proc.GetDirectoryName(reestrFile);
                if (!String.IsNullOrEmpty(s)) { initialDir = s; }
            }

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = String.Format(Properties.Resources.strFilter_Graph,
                Properties.Resources.strFilter_Ext_Graph),
                FileName = fileName,
                InitialDirectory = initialDir
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (openFileDialog.FileName != "")
                {
                    proc.SetReesterData((byte)0x02, openFileDialog.FileName, "");
                    LoadXmlFileGraph(openFileDialog.FileName);
                    // boLoad is set only around onSetIzmeritel, so that call can tell a file load
                    // from a user action.
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    // Axes are reset to the loaded data only when the user has fixed no limit.
                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    {
                        oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    }
                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
            }
        }

        /// <summary>
        /// Saves a graph file. The folder comes from registry slot 0x02 when set and is created if
        /// missing. The default name carries day, month and year joined by dots without zero
        /// padding.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            String initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            initialDir = initialDir.Replace("\\\\", "\\");
            String reestrFile = (String)proc.GetReesterData((byte)0x02, "");
            if (!String.IsNullOrEmpty(reestrFile))
            {
                String dir = proc.GetDirectoryName(reestrFile);
                if (!String.IsNullOrEmpty(dir)) { initialDir = dir; }
            }
            proc.CheckCreateDirectory(initialDir);

            DateTime n = DateTime.Now;
            int y = n.Year, m = n.Month, d = n.Day;

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = String.Format(Properties.Resources.strFilter_Graph,
                Properties.Resources.strFilter_Ext_Graph),
                FileName = "RETOM_HF64_graph_" + d + "." + m + "." + y + "." + Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = initialDir
            };

            // A cancelled dialog or empty name leaves the registry and files unchanged.
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || saveFileDialog.FileName == "")
            {
                return;
            }
            proc.SetReesterData((byte)0x02, saveFileDialog.FileName, "");
            SaveXmlFileGraph(saveFileDialog.FileName);
        }


        /// <summary>
        /// The window's settings go in a RETOM-HF64 root; oxypGraph_AFC writes the graph data into its
        /// Data_Graph_ element.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // An empty path returns false without touching disk.
            if (String.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            XmlTextWriter writer;
            bool boRes = true;
            try
            {
                // The file is written as UTF-8 with indentation.
                writer = new XmlTextWriter(xmlfile, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;



                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");

                writer.WriteStartElement("Info");
                // The version written here is what LoadXmlFileGraph compares against.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();

                // The base class writes its device parameters between Info and Parametrs.
                WriteParametrs_RETOM(writer);


                // Parametrs stays open until just before the root closes, so every following
                // element, including Data_Graph_, is its child.
                writer.WriteStartElement("Parametrs");
                writer.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                writer.WriteStartElement("Window_Graph_MinX"); writer.WriteAttributeString("Value", dXmin.ToString(Ci)); writer.WriteAttributeString("Used", cbXmin.ToString(Ci)); writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MinY"); writer.WriteAttributeString("Value", dYmin.ToString(Ci)); writer.WriteAttributeString("Used", cbYmin.ToString(Ci)); writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxX"); writer.WriteAttributeString("Value", dXmax.ToString(Ci)); writer.WriteAttributeString("Used", cbXmax.ToString(Ci)); writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxY"); writer.WriteAttributeString("Value", dYmax.ToString(Ci)); writer.WriteAttributeString("Used", cbYmax.ToString(Ci)); writer.WriteEndElement();
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors"); writer.WriteAttributeString("In", iCheckPribor.ToString(Ci)); writer.WriteEndElement();


                writer.WriteComment("Данные генератора");
                writer.WriteStartElement("Generator");
                writer.WriteAttributeString("F1", dF1.ToString(Ci));
                writer.WriteAttributeString("F2", dF2.ToString(Ci));
                writer.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                // U saves the generator voltage as it stands at save time.
                writer.WriteAttributeString("U", dUout.ToString(Ci));

                writer.WriteEndElement();

                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel"); writer.WriteAttributeString("Predel", iPredelU.ToString(Ci)); writer.WriteEndElement();
                writer.WriteComment("Данные графиков");
                writer.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(writer);

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {
                // On any error the user sees the exception text and false is returned.
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                boRes = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка записи",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRes;
        }

        /// <summary>
        /// Reads the settings back by element name, in any order, then closes the reader and lets
        /// oxypGraph_AFC load the same file for its curves; that call decides the result. Missing
        /// or unparsable attributes leave the current values. Each property set refreshes its
        /// control.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
            {
                return false;
            }

            bool boRes = true;
            try
            {
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // DTD processing is prohibited, so a file containing a DOCTYPE fails to load and
                // ends in the error message.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                double d;
                int iM;
                bool bRes = false;

                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Info":
                                string s = reader.GetAttribute("SoftwareVersion");
                                // A version mismatch asks the user; answering No closes the file
                                // and returns false before any value changes.
                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != s &&
                                    MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. " +
                                    "Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание",
                                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000) == MessageBoxResult.No)
                                {
                                    reader.Close();
                                    return false;
                                }
                                break;

                            case "Parametrs":
                                bRes = false;
                                if (Boolean.TryParse(reader.GetAttribute("Graph_Nalogenie"), out bRes))
                                {
                                    cb3Graph = bRes;
                                }
                                break;

                            case "Window_Graph_MinX":
                                // Values are parsed with the invariant culture, matching how
                                // SaveXmlFileGraph wrote them.
                                if (Double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                { dXmin = d; }
                                bRes = false;
                                if (Boolean.TryParse(reader.GetAttribute("Used"), out bRes))
                                {
                                    cbXmin = bRes;
                                }
                                break;

                            case "Window_Graph_MinY":
                                if (Double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                { dYmin = d; }
                                bRes = false;
                                if (Boolean.TryParse(reader.GetAttribute("Used"), out bRes))
                                {
                                    cbYmin = bRes;
                                }
                                break;

                            case "Window_Graph_MaxX":
                                if (Double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                { dXmax = d; }
                                bRes = false;
                                if (Boolean.TryParse(reader.GetAttribute("Used"), out bRes))
                                {
                                    cbXmax = bRes;
                                }
                                break;

                            case "Window_Graph_MaxY":
                                if (Double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                { dYmax = d; }
                                bRes = false;
                                if (Boolean.TryParse(reader.GetAttribute("Used"), out bRes))
                                {
                                    cbYmax = bRes;
                                }
                                break;

                            case "Generator":
                                if (Double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, Ci, out d))
                                { dF1 = d; }
                                if (Double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, Ci, out d))
                                { dF2 = d; }

                                if (Double.TryParse(reader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d))
                                { deltaF = d; }

                                if (Double.TryParse(reader.GetAttribute("U"), NumberStyles.Number, Ci, out d))
                                { dUout = d; }

                                break;

                            case "Izmeritel":
                                // The cast keeps only the low byte, so values outside 0–255 wrap;
                                // for example, 258 becomes 2.
                                if (Int32.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iM))
                                { iPredelU = (byte)iM; }
                                break;

                            case "Pribors":
                                if (Int32.TryParse(reader.GetAttribute("In"), NumberStyles.Integer, Ci, out iM))
                                { iCheckPribor = (byte)iM; }
                                break;

                            case "Data_Graph_":
                                int iCount = 0;

                                // Count_Graph is read to decide whether the graph block is
                                // skipped.
                                if (Int32.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iM))
                                { iCount = iM; }


                                // A Count_Graph missing or below 1 skips the graph block: it holds the graph
                                // control's own copy, which the control reads after this loop.
                                if (iCount < 1) { reader.Skip(); break; }
                                // Otherwise the reader moves to the next element or end tag, and
                                // the outer loop continues from there.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Element)
                                    {
                                        break;
                                    }
                                }
                                break;


                        }
                    }
                }
                reader.Close();
                // The graph control parses the same file itself for its series.
                boRes = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                boRes = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRes;
        }

        /// <summary>
        /// Sets the two range buttons for device pair iPribor. 0 shows 3 В/300 В, 4 shows 1 В/100
        /// В, and 2 shows 100 мА/1 А. 1 and 3 disable and collapse them, and any other value leaves
        /// them unchanged. With device pair 3 from the constructor, the buttons are hidden.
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

        /// <summary>
        /// Saves the graph as a PNG to a path chosen through proc.GetFilename slot 3, at size 0, 0,
        /// and then opens the folder containing it.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            String filename = proc.GetFilename((byte)3, ".png files|*.png", "png", true);
            if (filename != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 0, 0);
                proc.OpenContainingFolder(filename);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Shows "no data for the table" in every case.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }


        private bool bo3db;
        /// <summary>
        /// Finds the active curve the same way OnAnnotation does and scans its Y values for the
        /// minimum and maximum. It moves annotation 0 to max − 3 or min + 3 and re-derives the band
        /// through OnAnnotation. Example: Y from 4 to 20 dB puts the line at 17 on the first call
        /// and at 7 on the next. Errors are swallowed.
        /// </summary>
        private void _3dB_Click(double M)
        {
            bo3db = !bo3db;

            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    double maxV = 0, minV = 0;
                    LineSeries apGraph = ((LineSeries)oxypGraph_AFC.GetSeries(0));
                    foreach (Series se in oxypGraph_AFC.mm.Model.Series)
                    {
                        apGraph = (LineSeries)se;
                        if (apGraph.Points.Count > 0 && apGraph.Title != String.Empty)
                        {
                            break;
                        }
                    }

                    if (apGraph.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        minV = maxV = apGraph.Points[0].Y;

                        // Starts from point 0 and compares the rest, so a single-point curve has
                        // min = max.
                        for (int i = 1; i < apGraph.Points.Count; i++)
                        {

                            if (apGraph.Points[i].Y >= maxV)
                            {
                                maxV = apGraph.Points[i].Y;
                            }
                            if (apGraph.Points[i].Y <= minV)
                                minV = apGraph.Points[i].Y;
                        }


                        double foad = 0;

                        foad = (bo3db == true ? maxV - 3 : minV + 3);


                        ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = foad;

                        oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                        OnAnnotation(null, null);
                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        #region загрузка и сохранение параметров прибора


        /// <summary>
        /// 88 stays 88; every other value becomes 108.
        /// </summary>
        private short Checkfнес(short fнес_)
        {
            return (short)(fнес_ == 88 ? 88 : 108);
        }


        /// <summary>
        /// Loads a parameter record. Base fields come first, then the carrier from Param5 (108 when
        /// it does not parse), the combo box, Param1/Param2 from Fн/Fв, and the stored points of
        /// the current check into graphs 1 and 2. The axes are left to auto range.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            short i16Param254 = 1;


            if (!short.TryParse(Param5, NumberStyles.Integer, CultureInfo.InvariantCulture, out i16Param254))
            { _fнес = 108; }
            else
            { _fнес = i16Param254; }

            _fнес = Checkfнес(_fнес);

            // The combo selection handler recomputes _fнес from the box, so field and box agree.
            cbfнес.SelectedIndex = (_fнес == 88 ? 0 : 1);
            fнес_SelectionChanged(null, null);


            Param1 = Fн.ToString();
            Param2 = Fв.ToString();

            SetNorma();
            Set_F(false);

            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Фвх");


            if (base.Data != null)
            {
                // The record whose byNumberProv equals NumProverka supplies the points; with none,
                // the graphs stay empty.
                common_sp.ListParamProverka par = base.Data.FirstOrDefault(t => t.byNumberProv == base.NumProverka);
                if (par != null && par.CollectionPoints != null)
                    foreach (Point point in par.CollectionPoints)
                        oxypGraph_AFC.AddPointToGraph(1, point.X, point.Y);

                if (par != null && par.CollectionPoints2 != null)
                    foreach (Point point in par.CollectionPoints2)
                        oxypGraph_AFC.AddPointToGraph(2, point.X, point.Y);
            }

            if(oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count() > 1)
            {

                // NaN limits let OxyPlot range the axes to the restored points.
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN; 
                 oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN; 
                   oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN; 
                   oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN; 
            }

                    if (oxypGraph_AFC.oxypGraph.ActualModel != null)
                    {

                        oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    }
                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

        private void SetNorma()
        {
        }




        /// <summary>
        /// Writes the carrier back to Param5 and copies graph series 0 and 1 into ParamPoints and
        /// ParamPoints2 before the base builds the result. Each collection is cleared or created
        /// first, so an empty curve yields an empty collection. Errors while reading the series are
        /// swallowed.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            _fнес = Checkfнес(_fнес);
            Param5 = _fнес.ToString();

            #region графики
            if (base.ParamPoints != null)
                base.ParamPoints.Clear();
            else
                base.ParamPoints = new ObservableCollection<Point>();

            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    LineSeries apGraph = ((LineSeries)oxypGraph_AFC.GetSeries(0));

                    if (apGraph.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        // A fresh collection replaces the one just cleared whenever the curve has
                        // points.
                        base.ParamPoints = new ObservableCollection<Point>();
                        foreach (OxyPlot.DataPoint point in apGraph.Points)
                        {
                            base.ParamPoints.Add(new Point(point.X, point.Y));
                        }
                    }
                    apGraph = ((LineSeries)oxypGraph_AFC.GetSeries(1));
                    if (base.ParamPoints2 != null)
                        base.ParamPoints2.Clear();
                    else
                        base.ParamPoints2 = new ObservableCollection<Point>();

                    if (apGraph.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        base.ParamPoints2 = new ObservableCollection<Point>();
                        foreach (OxyPlot.DataPoint point in apGraph.Points)
                        {
                            base.ParamPoints2.Add(new Point(point.X, point.Y));
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            #endregion


            return base.GetParam();
        }

        #endregion

        /// <summary>
        /// Hold the D1/D2 state when the checkboxes are not available.
        /// </summary>
        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        /// <summary>
        /// States 1 and 2 both check D1 and D2, and state 3 clears only D1. bSost records the
        /// choice so the stop branch of onStart can restore it.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null) { inD1.IsChecked = true; } else { boD1 = true; }
            if (inD2 != null) { inD2.IsChecked = true; } else { boD2 = true; }

        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) { inD1.IsChecked = true; } else { boD1 = true; }
            if (inD2 != null) { inD2.IsChecked = true; } else { boD2 = true; }
        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) { inD1.IsChecked = false; } else { boD1 = false; }
            if (inD2 != null) { inD2.IsChecked = true; } else { boD2 = true; }
        }

        public Int16 fнес { get; set; }
        public Int16 _fнес { get; set; }
        /// <summary>
        /// Index 0 gives 88; any other index, or a missing combo, gives 108.
        /// </summary>
        private void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);
        }
        #endregion
    }
}
