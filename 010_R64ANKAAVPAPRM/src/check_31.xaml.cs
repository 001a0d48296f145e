using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using OxyPlot;
using R64_ANKA_AVPA_PRM.Properties;
using common_sp.Graph;
using proc_func_const;
using System.Reflection;
using WinForms = System.Windows.Forms;
using DrvRetHF64;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_31 : CheckMain
    {
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        /// <summary>
        /// Reset to the current time whenever the graph is cleared through
        /// ___Button___Button1__Click.
        /// </summary>
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// 1-based number of the series that gets the visible title. onStart cycles it past the
        /// series count and then forces it back to 1 in both branches, and SetTitleActiveGraph
        /// subtracts one before indexing the series.
        /// </summary>
        private Byte bNumberActiveGraph = 1;
        /// <summary>
        /// Signed voltage increment added to dUout by the step logic in ReceiveMsg. It is
        /// reassigned before every use: UstepK to raise, -UstepM to lower, UstepM to raise slowly,
        /// and UstepM * 2.5 after step 6, which with the defaults gives 0.05 V.
        /// </summary>
        private double Ustep = 0.02;

        bool bo1111 = false;
        protected bool boFirst = true;
        /// <summary>
        /// Attenuation thresholds in dB indexed by iCountN. Steps 7 and 8 compare dIzm_Zatuch with
        /// N[iCountN] and steps 9 and 10 plot their result at x = N[iCountN]; step 10 stops the run
        /// once iCountN reaches 4, so the index stays within the five entries.
        /// </summary>
        protected double[] N = new double[] { 3, 6, 10, 14, 20 };
        int countBase = 65536;
        int countMaxEl_1 = 2097152;
        int countMaxEl_2 = 4194304;

        int icountprov = 0;

        /// <summary>
        /// Which of the three state handlers ran last (1 to 3). The stop branch of onStart replays
        /// that handler so the D1 and D2 check boxes return to the chosen initial state; any other
        /// value falls back to state 1.
        /// </summary>
        int bSost = 1;

        /// <summary>
        /// Set to true while a run is being prepared and to false once the generator and the ADC1
        /// capture have been started in onStart.
        /// </summary>
        volatile bool StopAutoVGen = true;

        #region Заводские параметры

        /// <summary>
        /// Generator voltage limits taken from the shared constants.
        /// </summary>
        Double Umin = proc_func_const.Constants.MIN_U_GEN_1; // [В]
        Double Umax = proc_func_const.Constants.MAX_U_GEN_1; // [В]

        /// <summary>
        /// Frequency limits checked by Do before every generator change: a dFtek outside Fmin..Fmax
        /// ends the run.
        /// </summary>
        Double Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1;
        Double Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1;

        #endregion Заводские параметры

        int iCount20 = 48;

        /// <summary>
        /// Allocates the 300 result strings and 5 graph strings before the XAML is loaded, then
        /// binds the connection button used by the base class.
        /// </summary>
        public check_31()
        {
            _Param = new String[300];
            _ParamGraph = new String[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Runs the default constructor first, so the parameter arrays and controls exist before
        /// any setter below touches them. The many successive assignments overwrite each other and
        /// only the last ones count: each dFprm = 285000 recomputes the band through Set_F, so dF1
        /// ends at 255000 and dF2 at 315000, deltaF at 1000, and dUout and dFtek at
        /// Double.MinValue.
        /// </summary>
        public check_31(GroupMediator Mediator) :
            this()
        {
            SetMediator(Mediator);
            iCheckPribor = 3;

            // iPredelU goes through its setter, which calls the empty onPredelU overload; cb3Graph
            // = true makes onStart clear only graphs 1 and 2; iCountDiv = 8 is the ADC1 divider
            // that also fixes the sample rate.
            oxypGraph_AFC.ReesterTypeRecord = 3; iPredelU = 2; cb3Graph = true; iCountDiv = 8;
            // Double.MinValue is the not-measured sentinel used throughout; later code detects it
            // by comparing against Double.MinValue / 2.0 rather than by equality.
            dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = dIzm_Zatuch = dIzm_Out = dIzm_In
                = dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = dIzm_In = Double.MinValue;

            dR1 = 75; dR2 = 75; dF1 = 0; dF2 = 120; deltaF = 1.0; dUout = 0.5; dF1 = 0; dF2 = 120; deltaF = 1; dUout = 1;
            dF1 = 210000; dF2 = 10000; deltaF = 1000; dUout = Double.MinValue;
            dIzm_Out = dIzm_In = Double.MinValue;
            dF1 = 0; dF2 = 120; deltaF = 1; dUout = 0;

            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;

            // dTpause is static, so this assignment of 15.0 affects every instance.
            dTpause = iCountPoints;

            dF1 = 0; dF2 = 120; deltaF = 1; dUout = Double.MinValue;
            dFtek = Double.MinValue;
            // Each dFprm assignment refreshes tbFprm, revalidates and moves dF1/dF2 to dFprm ±
            // 30000.
            dFprm = 285000;

            // Generated WPF InitializeComponent returns immediately once its content has been
            // loaded, so this second call does not recreate the controls.
            InitializeComponent();
            // Selects state 1: bSost becomes 1 and both input boxes are ticked.
            rb_сост1_Checked(null, null);
            dFprm = 285000;
            // With dFprm = 285000, SetNorma takes its 120000..300000 branch.
            SetNorma();

            // Set_F(false) recomputes the band without writing dFprm into Param5.
            Set_F(false);
            deltaF = 1000; dUout = Double.MinValue;
            dFtek = Double.MinValue;

            dIzm_Out = dIzm_In = Double.MinValue;

            // Axis 0 is titled in dB and axis 1 in Hz; NaN limits leave both axes to automatic
            // scaling.
            if (oxypGraph_AFC.AssertAxes())
            {
                SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Фкан");
                Axis xAxis = oxypGraph_AFC.mm.Model.Axes[0]; xAxis.Title = "дБ";
                xAxis.Maximum = xAxis.Minimum = Double.NaN;

                Axis yAxis = oxypGraph_AFC.mm.Model.Axes[1]; yAxis.Title = "Гц";
                yAxis.Maximum = yAxis.Minimum = Double.NaN;
            }

            oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
        }

        /// <summary>
        /// Centres a 60 kHz band on dFprm: dF1 = dFprm - 30000 and dF2 = dFprm + 30000, so 285000
        /// gives 255000..315000. Only with bo true is dFprm also written as text into Param5; the
        /// dFprm setter always calls it with false.
        /// </summary>
        private void Set_F(bool bo = true)
        {
            if (bo)
            {
                Param5 = dFprm.ToString();
            }

            dF1 = dFprm - 30000;
            dF2 = dFprm + 30000;
        }

        /// <summary>
        /// Renders the graph to a 735 x 377 PNG in a temp subfolder, reads the file back and stores
        /// it base64-encoded in ParamGraph1 for the result object. ParamGraph1 is cleared first, so
        /// any failure leaves it empty; errors are only written to the console.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                ParamGraph1 = String.Empty;
                // If the temp variable is unset, concatenation treats null as an empty string and
                // the path starts at the root of the current drive.
                String tempDir = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(tempDir);

                // Up to ten GUID-based names are tried and a name that already exists is skipped.
                // The loop ends at the first name that yields a non-empty readable file, or gives
                // up as soon as the save produced no file or an empty one.
                for (int cnt = 0; cnt < 10; cnt++)
                {
                    String tFilename = Path.ChangeExtension(tempDir + System.Guid.NewGuid().ToString(), "png");
                    if (File.Exists(tFilename) == false)
                    {
                        this.oxypGraph_AFC.oxypGraph.SaveBitmap(tFilename, 735, 377, null);

                        if (File.Exists(tFilename) == false)
                            break;

                        FileStream objfilestream; byte[] bFile; String buffer = String.Empty;
                        try
                        {
                            // Reads the whole PNG into bFile; a read error returns with
                            // ParamGraph1 still empty.
                            objfilestream = new FileStream(tFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            bFile = new byte[objfilestream.Length];
                            objfilestream.Read(bFile, 0, (int)objfilestream.Length);
                            objfilestream.Close();
                        }
                        catch (Exception eeeeeeeeeeeeeeeeeeeee)
                        {
                            Console.WriteLine("{0}", eeeeeeeeeeeeeeeeeeeee.Message);
                            return;
                        }

                        if (bFile.Length == 0)
                            break;

                        else
                        {
                            try
                            {
                                // The base64 text is what the result carries; the break stops
                                // further attempts once it is set.
                                buffer = Convert.ToBase64String(bFile, 0, bFile.Length);
                                ParamGraph1 = buffer;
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

            }
            catch (Exception eeeeeeeeeeeee)
            {
                Console.WriteLine("Ошибка записи picture в Data %s", eeeeeeeeeeeee.ToString());
                return;
            }
        }

        /// <summary>
        /// Captures the graph into ParamGraph1 before closing, so the picture travels with the
        /// confirmed result.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();

            DialogResult = Result = true;
            this.Close();
        }

        #region Properties
        /// <summary>
        /// Every assignment also moves the band limits, because the setter ends with Set_F(false);
        /// that runs the dF1 and dF2 setters in turn, so CheckErrorsParam runs three times per
        /// change.
        /// </summary>
        public double dFprm
        {
            get
            {
                return _dFprm_;
            }
            set
            {
                _dFprm_ = value;
                proc.UpdateDataFrameworkElement(tbFprm);
                CheckErrorsParam();
                Set_F(false);
            }
        }

        /// <summary>
        /// Refreshed through WindowPribor rather than proc, unlike the other setters, and no
        /// validation runs.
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
                WindowPribor.UpdateDataFrameworkElement(tbR1);
            }
        }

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
        /// Setting dF1 or dF2 refreshes its text box and revalidates; both are saved as F1/F2 in
        /// the graph file.
        /// </summary>
        public double dF1
        {
            get
            {
                return _dF1_;
            }
            set
            {
                _dF1_ = value;
                proc.UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }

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
        /// Step value saved as Fstep in the graph file; its setter refreshes the tbdeltaU box and
        /// does not revalidate.
        /// </summary>
        public double deltaF
        {
            get
            {
                return _deltaF_;
            }
            set
            {
                _deltaF_ = value;
                proc.UpdateDataFrameworkElement(tbdeltaU);
            }
        }

        /// <summary>
        /// Generator output voltage in V. The search in ReceiveMsg changes it by Ustep many times
        /// per run, and each change refreshes tbUout and reruns CheckErrorsParam; Do passes the
        /// current value to Out_U_F1_Out1 on every new point.
        /// </summary>
        public double dUout
        {
            get
            {
                return _dU_;
            }
            set
            {
                _dU_ = value;
                proc.UpdateDataFrameworkElement(tbUout);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Reference level captured at step 4 from dIzm_In; from step 7 on it is the divisor of the
        /// attenuation formula. Like the three following reference values it has no UI refresh and
        /// is reset to Double.MinValue at each start.
        /// </summary>
        public double dUчувст
        {
            get
            {
                return _dUчувст_;
            }
            set
            {
                _dUчувст_ = value;
            }
        }

        /// <summary>
        /// Reference captured at step 5 and used as the divisor for the step 9 points.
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
        /// Reference captured at step 6 and used as the divisor for the step 10 points.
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
        /// Written at step 4 and overwritten in the same block by dIzm_In.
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
        /// Latest amplitude from the 905 handler: the Goertzel magnitude at dFtek divided by √2.
        /// The reference values of steps 4 to 6 and the attenuation formulas all read it.
        /// </summary>
        public double dIzm_In
        {
            get
            {
                return _dIzm_In_;
            }
            set
            {
                _dIzm_In_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_In);
            }
        }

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
        /// Attenuation of the last reading in dB; OnAnnotation also writes here the value at the
        /// first point at or above dFprm.
        /// </summary>
        public double dIzm_Zatuch
        {
            get
            {
                return _dIzm_Zatuch_;
            }
            set
            {
                _dIzm_Zatuch_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Zatuch);
            }
        }

        /// <summary>
        /// Current test frequency in Hz. StartOscilADC1 derives the capture divisor from it, the
        /// Goertzel filter targets it, and Do replaces it from Param10..Param15 as iStep advances.
        /// </summary>
        public double dFtek
        {
            get
            {
                return _dFtek_;
            }
            set
            {
                _dFtek_ = value;
                proc.UpdateDataFrameworkElement(tbFtek);
            }
        }

        /// <summary>
        /// Band results written by OnAnnotation, or reset to Double.MinValue when fewer than two
        /// crossings are found.
        /// </summary>
        public double dFpolosa_Central
        {
            get
            {
                return _dFpolosa_Central;
            }
            set
            {
                _dFpolosa_Central = value;
            }
        }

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

        /// <summary>
        /// The setter calls the parameterless onPredelU, whose body is empty, so only the stored
        /// value changes; the value is saved as Izmeritel/Predel and reloaded from it.
        /// </summary>
        public Byte iPredelU
        {
            get
            {
                return _iPredelU;
            }
            set
            {
                _iPredelU = value;
                onPredelU();
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances; the mediator constructor sets it to
        /// iCountPoints.
        /// </summary>
        public static Double dTpause
        {
            get;
            set;
        }

        /// <summary>
        /// Saved as Graph_Nalogenie. When true, onStart clears only graphs 1 and 2 before a run;
        /// when false it clears every graph.
        /// </summary>
        public Boolean cb3Graph
        {
            get
            {
                return _cb3Graph;
            }
            set
            {
                _cb3Graph = value;
                proc.UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }

        /// <summary>
        /// The backing fields of the four axis limits are static, so a limit set in one instance is
        /// seen by every instance. The graph control is null while the XAML is still loading, which
        /// is why it is checked before forwarding.
        /// </summary>
        public Double dXmin
        {
            get
            {
                return _dXmin;
            }
            set
            {
                _dXmin = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dXmin = value;
                }
                proc.UpdateDataFrameworkElement(minX);
            }
        }

        public Double dXmax
        {
            get
            {
                return _dXmax;
            }
            set
            {
                _dXmax = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dXmax = value;
                }
                proc.UpdateDataFrameworkElement(maxX);
            }
        }

        public Double dYmin
        {
            get
            {
                return _dYmin;
            }
            set
            {
                _dYmin = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dYmin = value;
                }
                proc.UpdateDataFrameworkElement(minY);
            }
        }

        public Double dYmax
        {
            get
            {
                return _dYmax;
            }
            set
            {
                _dYmax = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dYmax = value;
                }
                proc.UpdateDataFrameworkElement(maxY);
            }
        }

        /// <summary>
        /// The four limit flags act together: while all are false each new point autoscales the
        /// plot, and as soon as any is true Set_AXES_MinMax applies the stored limits instead.
        /// </summary>
        public Boolean cbXmin
        {
            get
            {
                return _cbXmin;
            }
            set
            {
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
            }
        }

        public Boolean cbXmax
        {
            get
            {
                return _cbXmax;
            }
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
            }
        }

        public Boolean cbYmin
        {
            get
            {
                return _cbYmin;
            }
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
            }
        }

        public Boolean cbYmax
        {
            get
            {
                return _cbYmax;
            }
            set
            {
                _cbYmax = value;
                proc.UpdateDataFrameworkElement(cb_maxY);
            }
        }

        // Variables

        private Double _dFprm_;
        private Double _dR1_;
        private Double _dR2_;

        private DateTime startTime_ = DateTime.Now;

        private Double _dF1_;
        private Double _dF2_;
        private Double _deltaF_;

        private Double _dU_;

        private Double _dUчувст_;
        private Double _dUувч_;
        private Double _dUпч_;
        private Double _dUвых_;

        private Double _dIzm_In_;
        private Double _dIzm_Out_;
        private Double _dIzm_Zatuch_;

        private Double _dFtek_;
        private Double _dFpolosa_Central;
        private Double _dFpolosa_Left;
        private Double _dFpolosa_Right;
        private Double _dFpolosa_;
        private Double Ampl;

        private Byte _iPredelU;

        private Boolean _cb3Graph;

        /// <summary>
        /// Static backing fields for dXmin..dYmax, shared across instances as described at the
        /// dXmin property.
        /// </summary>
        private static Double _dXmin;
        private static Double _dXmax;
        private static Double _dYmin;
        private static Double _dYmax;
        private Boolean _cbXmin;
        private Boolean _cbXmax;
        private Boolean _cbYmin;
        private Boolean _cbYmax;

        /// <summary>
        /// Invariant culture for the XML file, so numbers are written and read with a dot whatever
        /// the system locale.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Measuring-device selector read by SetTextForPredel; the mediator constructor sets 3,
        /// which hides both range buttons. Saved as Pribors/In.
        /// </summary>
        Byte iCheckPribor = 0;

        Byte byCount = 0;

        /// <summary>
        /// Discrete input states written by the 190/44 handler from bits 1 and 2 of the echo byte
        /// and read by the voltage search in steps 1 to 4, which compares D1 with D1_b and D1_e.
        /// </summary>
        volatile Byte D1 = 0;
        volatile Byte D2 = 0;

        #endregion Properties


        /// <summary>
        /// Counts reports at step 1 before D1 is judged: the 105 handler waits until it reaches 3,
        /// the 190/44 handler until it reaches 5. Reset to 0 by onStart.
        /// </summary>
        protected Byte iCount = 0;
        /// <summary>
        /// Readings to discard per point once iStep &gt; 4: the 105 handler drops two and uses the
        /// third.
        /// </summary>
        protected Byte iCount1 = 0;

        /// <summary>
        /// Index into N for the threshold loop of steps 7 to 10; reset at step 6 and incremented at
        /// step 10.
        /// </summary>
        protected Byte iCountN = 0;
        #region VariablesRMS
        /// <summary>
        /// Goertzel amplitude of the last capture divided by √2.
        /// </summary>
        Double Garm1 = 0;
        /// <summary>
        /// Repeat counter for the 905 handler: 0 means the next valid capture is discarded and a
        /// new shot requested, 1 means it is used. A range change resets it to 0, so after a change
        /// two more captures pass before one is used.
        /// </summary>
        Byte bCount = 0;
        double[] arr2 = null;
        #endregion VariablesRMS

        /// <summary>
        /// Upward and downward voltage steps in V for the search; step 6 sets Ustep to 2.5 times
        /// UstepM.
        /// </summary>
        double UstepK = 0.02;
        double UstepM = 0.02;
        /// <summary>
        /// Reference levels for the D1/D2 inputs at the start (_b) and end (_e) of the search;
        /// steps 1 to 4 compare D1 against D1_b and D1_e.
        /// </summary>
        Byte D1_b = 0;
        Byte D1_e = 0;
        Byte D2_b = 0;
        Byte D2_e = 0;


        /// <summary>
        /// Reset to 1000 by SetNorma.
        /// </summary>
        double dStepF = 1000;
        /// <summary>
        /// Do ends the run once iStep exceeds this value, so the frequency sweep covers steps 1 to
        /// 6, one per Param10..Param15.
        /// </summary>
        int iStepMax = 6;

        #region VariablesGenIzmer
        /// <summary>
        /// True while a run is active; onStart flips it. CalcRms and the 190/44 handler check it to
        /// abandon work after a stop.
        /// </summary>
        volatile bool boStart_Stop = false;

        /// <summary>
        /// Counters of generator/capture requests and processed readings, zeroed by onStart and
        /// incremented by Do and the 105 handler.
        /// </summary>
        volatile uint ui32_GenSend = 0;
        volatile uint ui32_MultGet = 0;
        volatile uint ui32_MultSendGet = 0;

        /// <summary>
        /// Handshake between Do and the message handlers. boReadyRead_Ampl true means a capture is
        /// outstanding; boReadySend_Gen true with boReadyRead_Ampl false tells Do to advance iStep,
        /// set the next frequency and request a new capture.
        /// </summary>
        volatile bool boReadyRead_Ampl = false;
        volatile bool boReadySend_Gen = false;


        /// <summary>
        /// Worker thread running Do; created in onStart and cleared by RequestStopThread.
        /// </summary>
        System.Threading.Thread Thread = null;

        /// <summary>
        /// Ends the Do loop when set; onStart clears it before creating the thread.
        /// </summary>
        volatile bool boStop = false;

        /// <summary>
        /// Pause flag for Do and the 905 handler: while false, Do idles in 20 ms sleeps and
        /// captures are ignored. The step logic clears it around each modal prompt, so no generator
        /// change happens while the operator rewires.
        /// </summary>
        volatile bool _boStart_ = false;


        #endregion VariablesGenIzmer

        /// <summary>
        /// Toggled on each _3dB_Click call; selects whether the marker line goes 3 dB below the
        /// maximum or 3 dB above the minimum.
        /// </summary>
        bool bo3db = false;
        /// <summary>
        /// Measurement step: 0 when idle, 1 after onStart, advanced by Do on each hand-over and set
        /// directly by the step logic in ReceiveMsg.
        /// </summary>
        int iStep = 0;
        /// <summary>
        /// Both must be true for the 100000/105 handler to process a reading; it clears them after
        /// each one.
        /// </summary>
        bool boIzmIn1 = false;
        bool boIzmIn2 = false;
        /// <summary>
        /// True until Do has issued the first capture request of a run; that first request reuses
        /// the output already started by onStart.
        /// </summary>
        bool boFirstPoint = false;

        /// <summary>
        /// Set while onSetIzmeritel runs during a graph load.
        /// </summary>
        bool boLoad = false;

        #region Script functions

        /// <summary>
        /// Attenuation at the first graph point whose X is at or above dFprm, found by
        /// OnAnnotation; Double.MinValue until found.
        /// </summary>
        protected double zatuch { get; set; }
        double zatFpr = 0;
        #endregion Script functions

        /// <summary>
        /// Copied into dTpause by the mediator constructor.
        /// </summary>
        const double iCountPoints = 15.0;
        double dFmax = 0;
        double dFmin = 0;

        void OnPolosa(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Derives a band from the marker line: it picks the first series with points and a
        /// non-empty title, walks each segment between neighbouring points and intersects it with
        /// the horizontal line at the Y of annotation 0, spanning the minimum to maximum of axis 1.
        /// The first and last crossings are the left and right edges, their difference is the width
        /// and left + width/2 the centre; crossings at 280000 and 290000 give width 10000 and
        /// centre 285000. Exceptions, such as a failed cast, are swallowed.
        /// </summary>
        void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // Starts from series 0; if no series qualifies, the loop leaves mySeries at
                    // the last series enumerated.
                    LineSeries mySeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series s in oxypGraph_AFC.mm.Model.Series)
                    {
                        mySeries = (LineSeries)s;
                        if (mySeries.Points.Count > 0 && mySeries.Title != String.Empty)
                        {
                            break;
                        }
                    }

                    if (mySeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ScreenPoint p2 = new ScreenPoint(mySeries.Points[0].X, mySeries.Points[0].Y);

                        if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                        {
                            ScreenPoint l1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            ScreenPoint l2 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> pointsIntersect = new List<ScreenPoint>();
                            // The sentinel makes the check below fire only once, at the first
                            // point whose X reaches dFprm.
                            zatuch = Double.MinValue;
                            for (int i = 1; i < mySeries.Points.Count; i++)
                            {
                                ScreenPoint p1 = new ScreenPoint(mySeries.Points[i].X, mySeries.Points[i].Y);
                                if (zatuch < Double.MinValue / 2.0 && mySeries.Points[i].X >= dFprm)
                                    dIzm_Zatuch = zatuch = mySeries.Points[i].Y;
                                ScreenPoint intersect;

                                // p2 is the previous point and p1 the current one, so each
                                // iteration tests one segment.
                                if (proc.Crossing(p2, p1, l1, l2, out intersect))
                                {
                                    pointsIntersect.Add(intersect);
                                }

                                p2 = p1;
                            }

                            // At least two crossings are needed for a band; with zero or one the
                            // band values return to the sentinel and Param1..Param4 are blanked,
                            // while Param8 keeps its old text.
                            if (pointsIntersect.Count > 1)
                            {
                                Param1 = (dFpolosa_Left = pointsIntersect[0].X).ToString();
                                Param3 = (dFpolosa_Right = pointsIntersect[pointsIntersect.Count - 1].X).ToString();

                                Param2 = (dFpolosa = (Double)(pointsIntersect[pointsIntersect.Count - 1].X - pointsIntersect[0].X)).ToString();
                                Param4 = (dFpolosa_Central = dFpolosa_Left + dFpolosa / 2.0).ToString();

                                Param8 = zatuch.ToString();
                            }
                            else
                            {
                                dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = Double.MinValue;
                                Param1 = Param2 = Param3 = Param4 = "";
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// Builds a control byte with bit 1 set through proc.SetBit when switching on, or 0 when
        /// switching off, and sends it as message 90/39.
        /// </summary>
        private void btnOnOff_K(Boolean boOn = true)
        {
            Byte iVal = 0;

            if (boOn) // ON
            {
                iVal = (Byte)proc.SetBit(iVal, 1);
            }

            SendMsg(90, 39, iVal);
        }

        public static int iCountDiv { get; set; }
        /// <summary>
        /// Configures and starts ADC1 capture. The divisor sent as 20/903 is 50 000 000 / (8 ×
        /// dFtek), clamped to 10232..524288; for dFtek = 103700 that is about 60, so the lower
        /// clamp of 10232 applies. It then sends the divider, the values 1 and 0 for commands 15
        /// and 21, and finally commands 60 and 1, in that order, and returns true in every case.
        /// </summary>
        private bool StartOscilADC1()
        {
            bool boRet = true;
            iCountDiv = 8;
            // proc.CheckZero guards the division by dFtek, and the cast truncates the double
            // result.
            UInt32 dw = (UInt32)(50000000 / (iCountDiv * proc.CheckZero(dFtek)));
            if (dw < 10232)
            {
                dw = 10232;
            }
            if (dw > 524288)
            {
                dw = 524288;
            }

            SendMsg(20, 903, dw);
            SendMsg(20, 53, (byte)iCountDiv);
            Byte bSM_ = 1;
            SendMsg(20, 15, bSM_);
            Byte bPred_ = 0;
            SendMsg(20, 21, bPred_);

            SendMsg(20, 60);
            SendMsg(20, 1);

            return boRet;
        }
        /// <summary>
        /// The log message is only queued on the dispatcher while the capture request 20/48 is sent
        /// at once, so the log line can appear after the request.
        /// </summary>
        private void ShotOscilADC1()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно");
            }));

            SendMsg(20, 48, (UInt32)1);
        }

        /// <summary>
        /// Sends 20/2 with this window as the parameter to stop capturing.
        /// </summary>
        private void StopOscilADC1()
        {
            SendMsg(20, 2, this);
        }

        /// <summary>
        /// Returns the AC RMS of a capture in two passes: first the mean of the samples, then the
        /// square root of the mean squared deviation from it. Both passes stop at the first sample
        /// with magnitude above 5000, so only the leading run of samples counts; [1, 3] gives mean
        /// 2 and RMS 1. It returns Double.MinValue for an empty array or when the first sample is
        /// already over the limit, and 0 when a stop arrives mid-way, and it pumps UI events at
        /// least every 0.1 s.
        /// </summary>
        private double CalcRms(Double[] Data)
        {
            if (Data.Length == 0)
            {
                return Double.MinValue;
            }

            proc.DoEvents();

            Int32 count = 0;
            double rms = 0;
            double avg = 0;

            DateTime timeID = DateTime.Now;
            Int32 count_ = Data.Length;

            avg = 0;
            foreach (double tempData in Data)
            {
                if (!boStart_Stop)
                {
                    return 0;
                }

                if (Math.Abs(tempData) > 5000)
                {
                    break;
                }

                avg += tempData;
                count++;

                TimeSpan ts = DateTime.Now - timeID;
                if (ts.TotalSeconds > 0.1)
                {
                    timeID = DateTime.Now;
                    proc.DoEvents();
                }
            }

            if (count == 0)
            {
                return Double.MinValue;
            }

            avg = avg / count;

            count = 0;
            foreach (double tempData in Data)
            {

                if (!boStart_Stop)
                {
                    return 0;
                }
                if (Math.Abs(tempData) > 5000)
                {
                    break;
                }
                double tempd = tempData - avg;

                rms = rms + tempd * tempd;
                count++;

                TimeSpan ts = DateTime.Now - timeID;
                if (ts.TotalSeconds > 0.1)
                {
                    timeID = DateTime.Now;
                    proc.DoEvents();
                }
            }

            if (count == 0)
            {
                return Double.MinValue;
            }

            rms = Math.Sqrt(rms / count);

            proc.DoEvents();

            return rms;
        }

        /// <summary>
        /// Message dispatcher for replies from the device and other windows. The base class handles
        /// the message first, and nothing here runs unless boE is true. Replies are routed by
        /// message/command pair: 121/50 requests capture data, 121/905 delivers a capture,
        /// 100000/105 drives the voltage-search steps and 190/44 delivers the discrete inputs.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (boE == false)
            {
                return;
            }

            TypeCode tparam1, tparam2, tparam3;

            if (oParam1 != null)
                tparam1 = Type.GetTypeCode(oParam1.GetType());

            if (oParam2 != null)
                tparam2 = Type.GetTypeCode(oParam2.GetType());

            if (oParam3 != null)
                tparam3 = Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                case 121:
                    switch (command)
                    {
                        case 50:
                            // Only a visible window reacts. The log is queued, while the 20/49
                            // request is sent synchronously on this window's dispatcher.
                            if (IsVisible)
                            {
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, "АНКА 31  запрос данных с оссцил");
                                }));
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg(20, 49);
                                }));
                            }
                            break;
                        case 905:
                            if (IsVisible)
                            {
                                // Captures arriving while the run is paused or stopped are
                                // dropped.
                                if (!_boStart_)
                                {
                                    return;
                                }

                                if (oParam1 != null)
                                {
                                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SendMsg(10001, 1, "АНКА 31  данные с оссцил получены");
                                    }));

                                    // The capture is expected as a double[]; any object-typed
                                    // parameter is cast, so a different object type would throw
                                    // here.
                                    if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                    {
                                        int N_save_signal = -1;
                                        int n = -1;
                                        double[] Arr = (double[])oParam1;
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            {
                                                // n ends at the first sample with magnitude above
                                                // 5000, or at Arr.Length, and only the first n
                                                // samples go into the Goertzel filter.
                                                for (n = 0; n < Arr.Length; n++)
                                                {
                                                    if (Math.Abs(Arr[n]) > 5000)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            // With the divider of 8 the sample rate is 50 MHz / 8
                                            // = 6.25 MHz.
                                            double SampleRate = (double)(50E6 / (iCountDiv));
                                            // The Goertzel magnitude at dFtek is scaled by 1/√2,
                                            // so a magnitude of 1.0 becomes about 0.707.
                                            Garm1 = common_proc.signal.goertzel(SampleRate, dFtek, Arr, n) / Math.Sqrt(2.0);
                                            dIzm_In = Garm1;

                                            bool tPredel = false;
                                            // The driver's ADC1 parameters hold the current range.
                                            // When CalcPredelAuto picks a different range for
                                            // dIzm_In, the new range is sent, the code waits 500
                                            // ms, sends command 56 with 48, and the reading is
                                            // dropped in favour of a fresh shot.
                                            RetomHF64_Parameters tParam = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            if (tParam != null && tParam.ADC1.ParamADC.bPredel.HasValue)
                                            {
                                                tPredel = false;
                                                Byte bPred = tParam.ADC1.ParamADC.bPredel.Value;
                                                if (CorrectParam.CalcPredelAuto(20, dIzm_In, ref bPred, 0x1A, drv))
                                                {
                                                    SendMsg(20, 15, bPred);
                                                    proc.ThreadSleep(500, 50);
                                                    SendMsg(20, 56, (UInt32)48);
                                                    tPredel = true;
                                                }
                                            }

                                            startTime_ = DateTime.Now;

                                            if (tPredel)
                                            {
                                                SendMsg(10001, 1, "АНКА 31 смена предела F= " + dFtek.ToString() + " Гц");
                                                boReadySend_Gen = false;
                                                boReadyRead_Ampl = true;
                                                bCount = 0;

                                                ShotOscilADC1();
                                            }
                                            else
                                            {
                                                // The first valid capture after a shot is discarded
                                                // and a second shot requested; only the next one is
                                                // used.
                                                if (bCount < 1)
                                                {
                                                    bCount++;
                                                    boReadySend_Gen = false;
                                                    boReadyRead_Ampl = true;

                                                    ShotOscilADC1();
                                                }
                                                else
                                                {
                                                    bCount = 0;
                                                    // Attenuation = 20·log10(dUout / (2·dIzm_In)); with
                                                    // dUout = 3.0 V and dIzm_In = 0.15 V the ratio is
                                                    // 10, giving 20 dB.
                                                    dIzm_Zatuch = 20 * Math.Log10(dUout / proc.CheckZero(2.0 * dIzm_In));

                                                    // Plots the reading at (dFtek, attenuation) and, for
                                                    // steps 1 to 6, stores it in Param16..Param21,
                                                    // replacing the placeholder set by onStart.
                                                    oxypGraph_AFC.AddPointToGraph(1, dFtek, dIzm_Zatuch);

                                                    switch (iStep)
                                                    {
                                                        case 1: Param16 = dIzm_Zatuch.ToString(); break;
                                                        case 2: Param17 = dIzm_Zatuch.ToString(); break;
                                                        case 3: Param18 = dIzm_Zatuch.ToString(); break;
                                                        case 4: Param19 = dIzm_Zatuch.ToString(); break;
                                                        case 5: Param20 = dIzm_Zatuch.ToString(); break;
                                                        case 6: Param21 = dIzm_Zatuch.ToString(); break;
                                                        default: break;
                                                    }

                                                    // Autoscale only while none of the four manual
                                                    // limits is enabled; otherwise the stored limits are
                                                    // reapplied.
                                                    if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                                                    {
                                                        oxypGraph_AFC.onAutoScale(null, null);
                                                        oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                                    }
                                                    else
                                                    {
                                                        oxypGraph_AFC.Set_AXES_MinMax();
                                                    }

                                                    SendMsg(10001, 1, "АНКА 31 ПЕРЕХОД НА СЛЕД ШАГ " + (iStep + 1).ToString());

                                                    startTime_ = DateTime.Now;

                                                    // Hands control back to Do, which advances iStep and
                                                    // moves to the next frequency.
                                                    boReadySend_Gen = true;
                                                    boReadyRead_Ampl = false;
                                                }
                                            }
                                        }));
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 100000:
                    Byte b1 = 0, b2 = 0, b3 = 0;
                    switch (command)
                    {
                        case 105:
                            // A reading is processed only while one is outstanding and both input
                            // flags are set.
                            if (boReadyRead_Ampl && boIzmIn1 && boIzmIn2)
                            {
                                Double val = dFtek;
                                // From step 5 on, the first two readings of each point are
                                // discarded and Do is told to resend; this return leaves
                                // ReceiveMsg entirely, so the shared hand-over further down is
                                // skipped.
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
                                    // From step 7 on, attenuation is measured against the
                                    // sensitivity level from step 4, 20·log10(dIzm_Out / dUчувст),
                                    // but only once that level is no longer the sentinel.
                                    if (iStep >= 7)
                                    {
                                        if (dUчувст > Double.MinValue / 2.0)
                                            dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(dUчувст));
                                    }

                                    String st1 = String.Format("на график  затух = {0} дБ, Uизм {2} В, Uвыд = {3} / Uвч {5} В, Uчувст {6}, шаг {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUчувст);
                                    SendMsg(10001, 1, st1);

                                    // The step cases run on the UI thread. A return inside this
                                    // delegate ends only the delegate, so the hand-over after
                                    // Dispatcher.Invoke still runs for every case.
                                    switch (iStep)
                                    {
                                        // Step 1 waits for three readings, then checks D1: if it
                                        // already equals D1_e the starting state is wrong, a
                                        // warning is shown and onStart stops the run; otherwise
                                        // the search starts at step 2.
                                        case 1:
                                            {
                                                if (iCount < 3)
                                                {
                                                    iCount++;
                                                    return;
                                                }
                                                else
                                                {
                                                    if (D1 == D1_e)
                                                    {
                                                        MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK,
                                                             10000, false);

                                                        boReadySend_Gen = false;
                                                        boReadyRead_Ampl = false;
                                                        onStart(null, null);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        iStep = 2;
                                                    }
                                                }
                                            }
                                            break;
                                        // Step 2 raises dUout by UstepK per reading until D1
                                        // reaches D1_e, then moves to step 3.
                                        case 2:
                                            {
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
                                                    dUout += Ustep;
                                                }
                                            }
                                            break;
                                        // Step 3 lowers dUout by UstepM per reading until D1
                                        // returns to D1_b.
                                        case 3:
                                            {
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
                                                    dUout += Ustep;
                                                }
                                            }
                                            break;
                                        // Step 4 raises dUout by UstepM until D1 reaches D1_e
                                        // again; the current dIzm_In then becomes the sensitivity
                                        // reference dUчувст and is stored in Param3.
                                        case 4:
                                            {
                                                if (D1 == D1_e)
                                                {
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        dUвых = dUout;
                                                        dUвых = dUчувст = dIzm_In;
                                                        Param3 = dUчувст.ToString();

                                                        // _boStart_ stays false while the modal prompt is
                                                        // open, so Do neither changes the generator nor
                                                        // accepts captures until the operator confirms.
                                                        _boStart_ = false;

                                                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                           100000, false);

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
                                            }
                                            break;
                                        case 5:
                                            {
                                                // Step 5 stores the current reading as reference
                                                // dUувч in Param1, prompts for the next connection
                                                // and goes to step 6.
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    dUувч = dIzm_In;
                                                    Param1 = dUувч.ToString();

                                                    _boStart_ = false;

                                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                       100000, false);

                                                    iStep = 6;
                                                    _boStart_ = true;
                                                    boReadySend_Gen = true;
                                                    boReadyRead_Ampl = false;
                                                }));
                                            }
                                            return;
                                        case 6:
                                            {
                                                // Step 6 stores the reading as reference dUпч in
                                                // Param2, resets the threshold index, sets Ustep to
                                                // UstepM * 2.5 and sets boFirst, so step 7 first
                                                // lowers the voltage while the attenuation is above
                                                // the threshold.
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    iCountN = 0;

                                                    dUпч = dIzm_In;
                                                    Param2 = dUпч.ToString();

                                                    _boStart_ = false;

                                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                       100000, false);

                                                    Ustep = UstepM * 2.5;

                                                    iStep++;
                                                    boFirst = true;
                                                    _boStart_ = true;
                                                    boReadySend_Gen = true;
                                                    boReadyRead_Ampl = false;
                                                }));
                                            }
                                            return;
                                        case 7:
                                            {
                                                // Step 7 searches for the threshold N[iCountN].
                                                // While boFirst is set and the attenuation is above
                                                // it, dUout drops by Ustep and is clamped to 0 once
                                                // it falls below -UstepM. The first reading at or
                                                // below the threshold clears boFirst and switches to
                                                // raising by UstepK; the next reading above the
                                                // threshold lowers dUout once more and moves to step
                                                // 8.
                                                if (dIzm_Zatuch > N[iCountN])
                                                {
                                                    if (boFirst)
                                                    {
                                                        dUout -= Ustep;
                                                        if (dUout < -UstepM)
                                                        {
                                                            dUout = 0;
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
                                            }
                                            break;
                                        // Step 8 raises dUout by UstepM until the attenuation is
                                        // above the threshold again, then prompts for the next
                                        // connection and moves to step 9.
                                        case 8:
                                            {
                                                if (dIzm_Zatuch > N[iCountN])
                                                {
                                                    _boStart_ = false;

                                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                       100000, false);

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
                                                }
                                            }
                                            break;
                                        case 9:
                                            {
                                                // Step 9 plots 20·log10(dIzm_In / dUувч) on graph 1
                                                // at x = N[iCountN] and stores it in
                                                // Param10..Param14. Those strings also hold the
                                                // sweep frequencies that onStart and Do read, so
                                                // this replaces them.
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    Double d = 20.0 * Math.Log10(dIzm_In / proc.CheckZero(dUувч));

                                                    oxypGraph_AFC.AddPointToGraph(1, N[iCountN], d);

                                                    switch (iCountN)
                                                    {
                                                        case 0:
                                                            {
                                                                Param10 = d.ToString();
                                                            }
                                                            break;
                                                        case 1:
                                                            {
                                                                Param11 = d.ToString();
                                                            }
                                                            break;
                                                        case 2:
                                                            {
                                                                Param12 = d.ToString();
                                                            }
                                                            break;
                                                        case 3:
                                                            {
                                                                Param13 = d.ToString();
                                                            }
                                                            break;
                                                        case 4:
                                                            {
                                                                Param14 = d.ToString();
                                                            }
                                                            break;
                                                        default: break;
                                                    }
                                                    String st = String.Format("-на график  затух увч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uувч {6} шаг {4}", d, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                                                    SendMsg(10001, 1, st);

                                                    _boStart_ = false;

                                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                       100000, false);


                                                    iStep++;

                                                    _boStart_ = true;

                                                    boReadySend_Gen = true;
                                                    boReadyRead_Ampl = false;
                                                }));
                                            }
                                            return;
                                        case 10:
                                            {
                                                // Step 10 plots the same ratio against dUпч on graph
                                                // 2 and stores it in Param15..Param19, which overlap
                                                // the Param16..Param21 used by the 905 handler.
                                                // After the fifth threshold (iCountN = 4) the run is
                                                // stopped; otherwise iCountN advances and the search
                                                // returns to step 7.
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    Double d = 20.0 * Math.Log10(dIzm_In / proc.CheckZero(dUпч));

                                                    oxypGraph_AFC.AddPointToGraph(2, N[iCountN], d);

                                                    switch (iCountN)
                                                    {
                                                        case 0:
                                                            {
                                                                Param15 = d.ToString();
                                                            }
                                                            break;
                                                        case 1:
                                                            {
                                                                Param16 = d.ToString();
                                                            }
                                                            break;
                                                        case 2:
                                                            {
                                                                Param17 = d.ToString();
                                                            }
                                                            break;
                                                        case 3:
                                                            {
                                                                Param18 = d.ToString();
                                                            }
                                                            break;
                                                        case 4:
                                                            {
                                                                Param19 = d.ToString();
                                                            }
                                                            break;
                                                        default: break;
                                                    }
                                                    String st = String.Format("-на график  затух пч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uпч {6} шаг {4}", d, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                                                    SendMsg(10001, 1, st);

                                                    if (iCountN >= 4)
                                                    {
                                                        _boStart_ = false;

                                                        iStep++;

                                                        boReadySend_Gen = false;
                                                        boReadyRead_Ampl = false;
                                                        onStart(null, null);
                                                    }
                                                    else
                                                    {
                                                        iCountN++;

                                                        _boStart_ = false;

                                                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
                                           100000, false);

                                                        iStep = 7;

                                                        _boStart_ = true;

                                                        boReadySend_Gen = true;
                                                        boReadyRead_Ampl = false;
                                                    }
                                                }));
                                            }
                                            return;
                                        default: break;

                                    }

                                    // Reached when a case breaks out of the switch rather than
                                    // returning from the delegate.
                                    if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                                    {
                                        oxypGraph_AFC.onAutoScale(null, null);
                                        oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                    }
                                    else
                                    {
                                        oxypGraph_AFC.Set_AXES_MinMax();
                                    }


                                }));

                                // Shared hand-over after every processed reading: the reading is
                                // consumed and Do is told to continue.
                                boReadyRead_Ampl = false;
                                ui32_MultGet++;
                                boIzmIn1 = boIzmIn2 = false;
                                boReadySend_Gen = true;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 190:
                    if (command == 44)
                    {
                        // Discrete inputs are tracked only before step 7; a parameter that is not
                        // a Byte is treated as the byte 0.
                        if (oParam1 != null && iStep < 7)
                        {
                            TypeCode b = Type.GetTypeCode(oParam1.GetType());
                            Byte bECHO = 0;

                            if (b == TypeCode.Byte)
                            {
                                bECHO = (Byte)oParam1;
                            }

                            D1 = (byte)proc.GetBit(bECHO, 1);
                            D2 = (byte)proc.GetBit(bECHO, 2);

                            // Check boxes are updated only while a run is active; the flag is
                            // rechecked inside the delegate because a stop may arrive in between.
                            if (boStart_Stop)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (boStart_Stop)
                                    {
                                        inD1.IsChecked = D1 == 1 ? true : false;
                                    }

                                    if (boStart_Stop)
                                    {
                                        inD2.IsChecked = D2 == 1 ? true : false;
                                    }

                                    // Same start-state check as step 1 of the 105 handler, but
                                    // judged after five reports.
                                    if (iStep == 1)
                                    {
                                        if (iCount < 5)
                                        {
                                            iCount++;
                                        }
                                        else
                                        {
                                            if (D1 == D1_e)
                                            {
                                                MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK,
                                                 10000, false);

                                                boReadySend_Gen = false;
                                                boReadyRead_Ampl = false;
                                                onStart(null, null);
                                            }
                                            else
                                            {
                                                iStep = 2;
                                            }
                                        }
                                    }
                                }));
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            #region Simple Type
            if (oParam1 != null)
            {
                TypeCode tParam = Type.GetTypeCode(oParam1.GetType());

                switch (tParam)
                {
                    case TypeCode.Boolean:
                        Boolean bo = (Boolean)oParam1;
                        break;

                    case TypeCode.Int64:
                        Int64 lQueryID = (Int64)oParam1;
                        break;

                    case TypeCode.Double:
                        Double dQueryID = (Double)oParam1;
                        break;

                    default:
                        break;
                }
            }
            #endregion Simple Type
        }

        /// <summary>
        /// Gives the 1-based graph iNumGraph the title and blanks every other series title; an
        /// empty title becomes the default text. Returns 0 on success and -1 when the index is
        /// invalid. The blank titles matter because OnAnnotation and _3dB_Click pick the first
        /// series with points and a non-empty title.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, String stTitle = "")
        {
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
                            ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = iNumGraph - 1 == i ? stTitle : String.Empty;
                        }
                    }
                }

                return 0;
            }

            return -1;

        }

        /// <summary>
        /// Clears every graph and resets the axes.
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
        /// Start/stop toggle used by the button and, recursively, by any code that needs to end a
        /// run. Starting resets measurements to the sentinel, sets dUout to 3.0 V, reads the first
        /// frequency from Param10, starts the Do thread and then the generator and ADC1 capture,
        /// and sets iStep to 1. Stopping sets the sentinels again, ends the thread, switches
        /// inputs, outputs and capture off and restores the selected D1/D2 state. A failure during
        /// start calls onStart again, which flips the flag back and runs the stop branch.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            // Settings and file controls stay disabled for the duration of a run.
            нач_условия1.IsEnabled = tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;
            cbfнес.IsEnabled = !boStart_Stop;
            bCount = 0;

            if (boStart_Stop)
            {
                // SetParamRetom is called with null before any value is reset.
                SetParamRetom(null);

                bCount = 0;

                dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = Double.MinValue;
                StopAutoVGen = true;
                dUout = 3.0;

                iCount = 0;

                zatuch = zatFpr = Double.MinValue;

                SetNorma();
                // Set_F(true) also writes dFprm into Param5.
                Set_F(true);

                ___Button___Старт_.Content = "Стоп";

                // Cycles the active graph number back to 1 after the last series; both branches
                // below then set it to 1 anyway.
                if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
                {
                    bNumberActiveGraph = 1;
                }
                else
                {
                    bNumberActiveGraph++;
                }

                // With cb3Graph set only graphs 1 and 2 are cleared, so any other series keep
                // their points across runs; otherwise every graph is emptied.
                if (cb3Graph == true)
                {
                    {
                        bNumberActiveGraph = 1;
                        oxypGraph_AFC.ClearPointsGraph(1);
                        oxypGraph_AFC.ClearPointsGraph(2);

                        SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Фкан");
                    }
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(1, "ЧХ Фкан");
                }

                // Pins both axes to 0..1 before autoscaling, so the first refit starts from a
                // known range.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1.0;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0.0;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0.0;
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1.0;
                }

                ___AutoMashtab__Click(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                double tFtek;
                // Param10 holds the first sweep frequency, carrier × 1000 − 4300 (103700 for
                // carrier 108); without a parsable value the run is cancelled at once.
                if (Param10 != null && proc.DoubleTryParse(Param10, out tFtek, NumberStyles.Number))
                {
                    dFtek = tFtek;
                }
                else
                {
                    onStart(null, null);
                    return;
                }

                Param16 = Param17 = Param18 = Param19 = Param20 = Param21 = "не изм.";
                dIzm_Zatuch = dIzm_Out = dIzm_In = Double.MinValue;

                boStop = false;
                byCount = 0;

                // Do runs on a new foreground thread; the loop below spins until it is alive or 5
                // s pass, logging on every spin.
                Thread = new System.Threading.Thread(Do);
                Thread.Start();

                double msx2 = 5.0;
                var now = DateTime.Now;
                while (!Thread.IsAlive)
                {
                    var ts = DateTime.Now - now;
                    if (ts.TotalMilliseconds / 1000.0 > msx2)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                // Order matters: handshake flags and counters are zeroed, the generator output
                // starts at dFtek and dUout, capture is configured, and only then is _boStart_
                // set, so Do leaves its idle loop with the hardware ready.
                if (Thread.IsAlive)
                {
                    _boStart_ = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0; ;

                    StartOut1(dFtek, dUout);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "АЧХ  СТАРТ ");
                    }));

                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;

                    boReadyRead_Ampl = true;
                    StartOscilADC1();
                    StopAutoVGen = false;

                    _boStart_ = true;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "АНКА 31 ЧХ  начинаем ");
                    }));

                    iStep = 1;
                }
                else
                {
                    // The thread never became alive: the run state is cleared and onStart is
                    // called again to go through the stop branch.
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "АНКА 31 ЧХ  опрос не запустился");
                    }));

                    onStart(null, null);
                }
            }
            else
            {
                // The stop log is only queued; the rest of the stop runs immediately.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "АЧХ  стоп");
                }));

                // Back to sentinels so stale values do not show after a stop.
                dIzm_Zatuch = dIzm_Out = dIzm_In = dUout = dFtek = Double.MinValue;

                ___Button___Старт_.Content = "Старт";

                iStep = 0;
                boStop = true;
                // RequestStopThread is called twice in this branch; the second call finds Thread
                // null and only sets boStop again.
                RequestStopThread();

                // Turns off automatic digital-input reports, then the input, the output and the
                // ADC1 capture, in that order.
                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();
                StopOut1();

                StopOscilADC1();

                boReadyRead_Ampl = false;

                _boStart_ = false;
                boStop = true;
                RequestStopThread();

                // Reapplies the state chosen before the run; any unknown value falls back to state
                // 1.
                switch (bSost)
                {
                    case 1:
                        {
                            rb_сост1_Checked(null, null);
                        }
                        break;
                    case 2:
                        {
                            rb_сост2_Checked(null, null);
                        }
                        break;
                    case 3:
                        {
                            rb_сост3_Checked(null, null);
                        }
                        break;
                    default:
                        {
                            rb_сост1_Checked(null, null);
                        }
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

        /// <summary>
        /// Worker loop of a run. It idles while _boStart_ is false and, if a reading takes longer
        /// than 10 s, forces a hand-over so the sweep continues. After each hand-over with no
        /// reading outstanding it advances iStep on the UI thread, takes the frequency for steps
        /// 1..6 from Param10..Param15, stops the run when the frequency is outside Fmin..Fmax or
        /// iStep exceeds iStepMax, sets the output, requests a capture and restarts the timer.
        /// </summary>
        public void Do()
        {
            double msx = 10.0;
            startTime_ = DateTime.Now;
            double msx3 = 1.5;
            boFirstPoint = true;

            while (!boStop)
            {
                if (!_boStart_)
                {
                    proc.ThreadSleep(20, 50, false);
                    proc.DoEvents();
                    continue;
                }

                var ts = DateTime.Now - startTime_;

                // The timeout applies only after the first point; before that the first-capture
                // branch owns the timing.
                if(ts.TotalSeconds > msx)
                {
                    if(!boFirstPoint)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }
                }

                // First capture of a run, 1.5 s after the worker started; it uses the output
                // onStart has already set and does not touch the generator.
                if (boFirstPoint && ts.TotalSeconds > msx3)
                {
                    boFirstPoint = false;

                    Dispatcher.Invoke(new Action(() =>
                        {
                            boReadySend_Gen = false;
                          
                            SendMsg(10001, 1, String.Format("запрос на накопление данных оссцил F={0} Гц", dFtek));

                            ShotOscilADC1();

                            ui32_GenSend += 1;
                            ui32_MultSendGet += 1;

                            boReadyRead_Ampl = true;

                            startTime_ = DateTime.Now;
                        }));
                    boFirstPoint = false;
                }
                else
                {
                    if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40, 50, false);
                        continue; 
                    }
                    // While a reading is outstanding the loop repeats without sleeping.
                    if (boReadyRead_Ampl) { ;; }
                    else
                    {
                        
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Advances the step before picking the frequency, so the first
                            // hand-over after step 1 moves to Param11: 104000 Hz for carrier 108
                            // or 84000 Hz for 88.
                            if(iStep > 0)
                                iStep++;

                            switch(iStep)
                            {
                                case 1:
                                    {
                                        double tF;
                                        if (Param10 != null && proc.DoubleTryParse(Param10, out tF, NumberStyles.Number))
                                        {
                                            dFtek = tF;
                                        }
                                        else
                                        {
                                            // An unparsable frequency stops the run, and boStop
                                            // also ends this loop.
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                    }
                                    break;

                                case 2:
                                    {
                                        double tF;
                                        if (Param11 != null && proc.DoubleTryParse(Param11, out tF, NumberStyles.Number))
                                        {
                                            dFtek = tF;
                                        }
                                        else
                                        {
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                    }
                                    break;
                                case 3:
                                    {
                                        double tF;
                                        if (Param12 != null && proc.DoubleTryParse(Param12, out tF, NumberStyles.Number))
                                        {
                                            dFtek = tF;
                                        }
                                        else
                                        {
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                    }
                                    break;

                                case 4:
                                    {
                                        double tF;
                                        if (Param13 != null && proc.DoubleTryParse(Param13, out tF, NumberStyles.Number))
                                        {
                                            dFtek = tF;
                                        }
                                        else
                                        {
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                    }
                                    break;

                                case 5:
                                    {
                                        double tF;
                                        if (Param14 != null && proc.DoubleTryParse(Param14, out tF, NumberStyles.Number))
                                        {
                                            dFtek = tF;
                                        }
                                        else
                                        {
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                    }
                                    break;

                                case 6:
                                    {
                                        double tF;
                                        if (Param15 != null && proc.DoubleTryParse(Param15, out tF, NumberStyles.Number))
                                        {
                                            dFtek = tF;
                                        }
                                        else
                                        {
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }

                            boReadySend_Gen = false;

                            // A frequency outside the generator limits, or iStep above iStepMax
                            // (6), ends the sweep here.
                            if (dFtek > Fmax || dFtek < Fmin || iStep > iStepMax)
                            {
                                onStart(null, null);
                                boStop = true;
                                return;
                            }

                            // Applies the new frequency and the current dUout to output 1 before
                            // the capture is requested.
                            Out_U_F1_Out1(
                                                  dFtek,
                                                  dUout
                                    );

                            boReadySend_Gen = false;

                            SendMsg(10001, 1, String.Format("запрос на накопление данных оссцил F={0} Гц ", dFtek));

                            ShotOscilADC1();

                            ui32_GenSend += 1;
                            ui32_MultSendGet += 1;

                            boReadyRead_Ampl = true;

                            startTime_ = DateTime.Now;
                        }));
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets boStop, gives the worker 100 ms to leave its loop, then calls Thread.Abort
        /// regardless of whether it has finished and drops the reference.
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

        /// <summary>
        /// Override called through the base class to stop this window's worker.
        /// </summary>
        public override void RequestStopAllThread()
        {
            this.RequestStopThread();
        }

        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens a graph file. The default location is the Personal folder plus the resource
        /// MainDir, and the last path stored through proc.SetReesterData under key 2 replaces both
        /// file name and folder when present. After loading, the measuring-device labels are
        /// refreshed with boLoad set and, if no manual limit is active, the axes are reset.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            String folder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + R64_ANKA_AVPA_PRM.Properties.Resources.MainDir;
            // Collapses doubled backslashes produced when MainDir starts with one.
            folder = folder.Replace("\\\\", "\\");

            String filename = "RETOM_HF64_graph." + R64_ANKA_AVPA_PRM.Properties.Resources.strFilter_Ext_Graph;

            String oou__ = (String)proc.GetReesterData(2, "");
            if (!String.IsNullOrEmpty(oou__))
            {
                String fl = proc.GetFileName(oou__);
                if (!String.IsNullOrEmpty(fl))
                {
                    filename = fl;
                }

                String ff = proc.GetDirectoryName(oou__);
                if (!String.IsNullOrEmpty(ff))
                {
                    folder = ff;
                }
            }

            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.DefaultExt = R64_ANKA_AVPA_PRM.Properties.Resources.strFilter_Ext_Graph;
            dlg.Filter = String.Format(R64_ANKA_AVPA_PRM.Properties.Resources.strFilter_Graph, R64_ANKA_AVPA_PRM.Properties.Resources.strFilter_Ext_Graph);
            dlg.FileName = filename;
            dlg.InitialDirectory = folder;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != String.Empty)
                {
                    proc.SetReesterData(2, dlg.FileName);
                    LoadXmlFileGraph(dlg.FileName);

                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;

                    if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                    {
                        oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    }

                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
            }
        }

        /// <summary>
        /// Saves the graph. The folder comes from the last stored path under key 2, or the default
        /// location, and is created if missing; the suggested name is built from day, month and
        /// year without zero padding.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            String folder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            folder = folder.Replace("\\\\", "\\");

            String oou__ = (String)proc.GetReesterData(2, "");
            if (!String.IsNullOrEmpty(oou__))
            {
                String ff = proc.GetDirectoryName(oou__);
                if (!String.IsNullOrEmpty(ff))
                {
                    folder = ff;
                }
            }

            proc.CheckCreateDirectory(folder);
            DateTime now = DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;

            WinForms.SaveFileDialog dlg = new WinForms.SaveFileDialog();
            #region Filters
            dlg.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
            dlg.Filter = String.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
            dlg.FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_Graph;
            dlg.InitialDirectory = folder;
            #endregion Filters

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName == String.Empty)
                {
                    return;
                }

                proc.SetReesterData(2, dlg.FileName);
                SaveXmlFileGraph(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes the graph file. Info carries a round-trip timestamp and the assembly version that
        /// LoadXmlFileGraph compares. Parametrs is not ended before the axis-limit elements, so
        /// they and the Pribors, Generator, Izmeritel and Data_Graph_ elements are written inside
        /// it, and WriteEndDocument closes whatever elements remain open. The loader matches
        /// elements by name at any depth, so this nesting reads back; any exception returns false
        /// after a console line and a message box.
        /// </summary>
        public override bool SaveXmlFileGraph(String xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile))
            {
                return false;
            }

            bool bret = true;
            try
            {
                // создадим новый XML-файл
                XmlTextWriter writer = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
                //отступы для элемента
                writer.Formatting = Formatting.Indented;

                // начинаем записывать данные
                writer.WriteStartDocument();

                // пишем данные 
                // записываем корневой блок
                writer.WriteStartElement("RETOM-HF64");

                // сохраняем версию
                writer.WriteStartElement("Info");
                // RoundtripKind keeps the local time offset in the text.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();

                // сохраняем параметры таких вещей как 
                //1. вместе/отдельно 
                //2. Мин-макс графика
                //3. пара приборов

                // параметры ретома
                WriteParametrs_RETOM(writer);

                //Параметры графика
                writer.WriteStartElement("Parametrs");
                // Booleans are written as True/False, which Boolean.TryParse reads back.
                writer.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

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

                //Параметры пары приборов
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors");
                writer.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                writer.WriteEndElement();

                //Параметры генератора
                writer.WriteComment("Данные генератора");
                writer.WriteStartElement("Generator");
                writer.WriteAttributeString("F1", dF1.ToString(Ci));
                writer.WriteAttributeString("F2", dF2.ToString(Ci));
                writer.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                writer.WriteAttributeString("U", dUout.ToString(Ci));
                writer.WriteEndElement();

                // Параметры измерителя 
                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel");
                writer.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                writer.WriteEndElement();

                //Параметры графиков
                writer.WriteComment("Данные графиков");
                writer.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(writer);
                writer.WriteEndElement();

                writer.WriteEndElement();
                // заканчиваем элемент
                writer.WriteEndDocument();

                // закрываем поток записи
                writer.Flush();
                writer.Close();
            }
            catch (Exception eee)
            {
                Console.WriteLine("запись графика АЧХ  " + eee.ToString());
                bret = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + eee.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return bret;
        }

        /// <summary>
        /// Reads the graph file. It returns false for an empty path, a missing file, a declined
        /// version prompt or any exception. Elements are matched by name wherever they occur; each
        /// attribute is parsed with the invariant culture and applied through the property setters,
        /// so the UI and the graph limits follow. After the scan the graph control reads the same
        /// file itself, and its result becomes the return value.
        /// </summary>
        public override bool LoadXmlFileGraph(String xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile) || !System.IO.File.Exists(xmlfile))
            {
                return false;
            }

            bool bret = true;
            try
            {
                // создадим XmlTextReader-объект для чтения данных из файла
                XmlTextReader objXmlReader = new XmlTextReader(xmlfile);
                // No resolver, so DTDs or external entities referenced by the file are not
                // fetched.
                objXmlReader.XmlResolver = null;

                // начнем читать XML-файл
                Byte bTypeGraph = 0;
                Double d1;
                Int32 i;
                String sttIzmer = String.Empty;
                Boolean b1 = false;
                while (!objXmlReader.EOF)
                {
                    // читаем, пока не достигнем конца

                    objXmlReader.Read();

                    if (objXmlReader.NodeType == XmlNodeType.Element)
                        switch (objXmlReader.Name)
                        {
                            case "Info":
                                {
                                    String sv = objXmlReader.GetAttribute("SoftwareVersion");

                                    // A version mismatch asks the operator; answering No closes
                                    // the reader and returns false.
                                    if ((Assembly.GetExecutingAssembly().GetName().Version.ToString() != sv) && MessageBoxEx.Show(
                                    "Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                            "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                    {
                                        //Закроем и выйдем
                                        objXmlReader.Close();
                                        return false;
                                    }
                                    break;
                                }
                            case "Parametrs":
                                b1 = false;
                                // Type_Graph is parsed and then discarded by the reset below.
                                Boolean.TryParse(objXmlReader.GetAttribute("Type_Graph"), out b1);

                                b1 = false;
                                if (!Boolean.TryParse(objXmlReader.GetAttribute("Graph_Nalogenie"), out b1))
                                {
                                    // A continue on a failed parse only skips the rest of this
                                    // element's handling; the loop goes on with the next node.
                                    continue;
                                }

                                cb3Graph = b1;
                                break;
                            case "Window_Graph_MinX":
                                // The limit value is applied even when its Used flag is missing or
                                // unparsable.
                                if (Double.TryParse(objXmlReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                {
                                    dXmin = d1;
                                }

                                b1 = false;
                                if (!Boolean.TryParse(objXmlReader.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }

                                cbXmin = b1;
                                break;
                            case "Window_Graph_MinY":
                                if (Double.TryParse(objXmlReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                {
                                    dYmin = d1;
                                }

                                b1 = false;
                                if (!Boolean.TryParse(objXmlReader.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }

                                cbYmin = b1;
                                break;
                            case "Window_Graph_MaxX":
                                if (Double.TryParse(objXmlReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                {
                                    dXmax = d1;
                                }

                                b1 = false;
                                if (!Boolean.TryParse(objXmlReader.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }

                                cbXmax = b1;
                                break;
                            case "Window_Graph_MaxY":
                                if (Double.TryParse(objXmlReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                {
                                    dYmax = d1;
                                }

                                b1 = false;
                                if (!Boolean.TryParse(objXmlReader.GetAttribute("Used"), out b1))
                                {
                                    continue;
                                }

                                cbYmax = b1;
                                break;

                            case "Generator":
                                // F1, F2 and Fstep are each optional; U must parse for dUout to
                                // change.
                                if (Double.TryParse(objXmlReader.GetAttribute("F1"), NumberStyles.Number, Ci, out d1))
                                {
                                    dF1 = d1;
                                }

                                if (Double.TryParse(objXmlReader.GetAttribute("F2"), NumberStyles.Number, Ci, out d1))
                                {
                                    dF2 = d1;
                                }

                                if (Double.TryParse(objXmlReader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d1))
                                {
                                    deltaF = d1;
                                }

                                if (!Double.TryParse(objXmlReader.GetAttribute("U"), NumberStyles.Number, Ci, out d1))
                                {
                                    continue;
                                }

                                dUout = d1;
                                break;
                            case "Izmeritel":
                                if (!Int32.TryParse(objXmlReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out i))
                                {
                                    continue;
                                }

                                // The int is cast to Byte, so in an unchecked context values above
                                // 255 keep only the low byte.
                                iPredelU = (Byte)i;
                                break;
                            case "Pribors":
                                if (!Int32.TryParse(objXmlReader.GetAttribute("In"), NumberStyles.Integer, Ci, out i))
                                {
                                    continue;
                                }

                                iCheckPribor = (Byte)i;
                                break;

                            case "Data_Graph_":
                                // Marker and count are read into locals only. A count below 1
                                // skips the element's subtree; otherwise the reader moves to its
                                // first child element or end tag and stops there, leaving the data
                                // to the graph control.
                                Int32 iLocal_main_line = 0;
                                Double.TryParse(objXmlReader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out d1);

                                Int32 i100 = 0;
                                if (Int32.TryParse(objXmlReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out i))
                                {
                                    i100 = (Int32)i;
                                }

                                if (i100 < 1)
                                {
                                    // What it holds is the graph control's own copy, which the control reads after this loop.
                                    objXmlReader.Skip();
                                    continue;
                                }

                                // читаем до начала данных графика
                                while (objXmlReader.Read())
                                {
                                    if (objXmlReader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }

                                    if (objXmlReader.NodeType == XmlNodeType.Element)
                                    {
                                        if (objXmlReader.Name == "Data_Graph")
                                        {
                                            Int32 ix = 0;
                                            if (Int32.TryParse(objXmlReader.GetAttribute("N"), NumberStyles.Integer, Ci, out i))
                                            {
                                                ix = (Int32)i;
                                            }
                                        }

                                        break;
                                    }
                                }

                                break;
                        }
                }
                // закрываем XmlTextReader-объект
                objXmlReader.Close();
                // The graph control reads the whole file again for its curve data.
                bret = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception eee)
            {
                Console.WriteLine("загрузка графика АЧХ  " + eee.ToString());
                bret = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + eee.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return bret;
        }

        /// <summary>
        /// Only iPribor chooses the case: 0, 2 and 4 show and enable both range buttons with their
        /// label pair, 1 and 3 hide and disable them, and any other value leaves the buttons
        /// unchanged.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;

                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

                        LoPredel.Content = @"  3 В  ";
                        HiPredel.Content = @" 300 В ";
                    }
                    break;
                case 2:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;

                        HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;

                        LoPredel.Content = @" 100 мА ";
                        HiPredel.Content = @"  1 А   ";
                    }
                    break;
                case 1:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = false;

                        HiPredel.Visibility = LoPredel.Visibility = Visibility.Collapsed;

                        LoPredel.Content = @" 100 мА ";
                        HiPredel.Content = @"  1 А   ";
                    }
                    break;
                case 4:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;

                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

                        LoPredel.Content = @"  1 В  ";
                        HiPredel.Content = @" 100 В ";
                    }
                    break;
                case 3:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = false;

                        HiPredel.Visibility = LoPredel.Visibility = Visibility.Collapsed;

                        LoPredel.Content = @"  1 В  ";
                        HiPredel.Content = @" 100 В ";
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both handlers refresh the range buttons from the current iPredelU and iCheckPribor.
        /// </summary>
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
        /// Exports the graph as PNG to a file chosen through proc.GetFilename, then opens the
        /// containing folder; nothing happens when no name is returned.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            var filename = proc.GetFilename(0x03, ".png files|*.png", "png", true);
            if (filename != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 0, 0, null);
                proc.OpenContainingFolder(filename);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Shows a no-data notice in every case.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK,
               10000, false);

            return;
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Places the marker line: each call flips bo3db, finds the first series with points and a
        /// non-empty title, scans its Y range and sets annotation 0 to max − 3 dB when bo3db is now
        /// true or to min + 3 dB otherwise, so a maximum of −2 dB puts the line at −5 dB. The label
        /// uses the axis 0 title as a literal suffix in the number format. OnAnnotation then
        /// recomputes the band edges from the new line, and any exception, such as annotation 0 not
        /// being a LineAnnotation, is swallowed.
        /// </summary>
        private void _3dB_Click(Double M)
        {
            bo3db = !bo3db;
            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                double ymax = 0, ymin = 0;
                try
                {
                    LineSeries mySeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series s in oxypGraph_AFC.mm.Model.Series)
                    {
                        mySeries = (LineSeries)s;
                        if (mySeries.Points.Count > 0 && mySeries.Title != String.Empty)
                        {
                            break;
                        }
                    }

                    if (mySeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ymax = ymin = mySeries.Points[0].Y;
                        for (int i = 1; i < mySeries.Points.Count; i++)
                        {
                            if (mySeries.Points[i].Y >= ymax)
                            {
                                ymax = mySeries.Points[i].Y;
                            }
                            if (mySeries.Points[i].Y <= ymin)
                            {
                                ymin = mySeries.Points[i].Y;
                            }
                        }

                        double zmin = 0;
                        if (bo3db)
                        {
                            zmin = ymax - 3.0;
                        }
                        else
                        {
                            zmin = ymin + 3.0;
                        }
                        ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = zmin;
                        oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(String.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));

                        OnAnnotation(null, null);
                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Normalises the carrier: 88 stays 88, every other value becomes 108.
        /// </summary>
        private Int16 Checkfнес(Int16 fнес_)
        {
            return (Int16)((fнес_ == 88) ? 88 : 108);
        }

        /// <summary>
        /// Loads stored results. The base class fills the Param strings first; then the carrier is
        /// parsed from Param5 with 108 as fallback and normalised, the combo box and the six sweep
        /// frequencies follow, the norm texts and band are recomputed, and the graphs are rebuilt
        /// from the stored points of the check whose number matches NumProverka. All axis limits
        /// are set to NaN and the axes reset so the plot fits the replayed points.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            short vv;
            // Param5 can also hold dFprm written by Set_F(true); a value such as 285000 exceeds
            // the range of short, so parsing fails and 108 is used.
            _fнес = (short)(!short.TryParse(Param5, NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out vv) ? 108 : vv);
            _fнес = Checkfнес(_fнес);

            cbfнес.SelectedIndex = (_fнес == 88) ? 0 : 1;

            this.fнес_SelectionChanged(null, null);
            this.SetNorma();

            Set_F(false);

            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Фкан");

            if (Data != null)
            {
                // Only the first entry whose byNumberProv equals NumProverka is replayed;
                // CollectionPoints go to graph 1 and CollectionPoints2 to graph 2.
                var Prov2 = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (Prov2 != null)
                {
                    if (Prov2.CollectionPoints != null)
                    {
                        foreach (var v in Prov2.CollectionPoints)
                        {
                            oxypGraph_AFC.AddPointToGraph(1, v.X, v.Y);
                        }
                    }

                    if (Prov2.CollectionPoints2 != null)
                    {
                        foreach (var v in Prov2.CollectionPoints2)
                        {
                            oxypGraph_AFC.AddPointToGraph(2, v.X, v.Y);
                        }
                    }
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
            {
                oxypGraph_AFC.oxypGraph.ResetAllAxes();
            }
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

        /// <summary>
        /// Chooses the two norm texts in Param6 and Param7 by the dFprm range: below 60000, below
        /// 120000, below 300000, below 400000, or anything higher. With 285000 the third range
        /// applies, and dStepF is reset to 1000 every time.
        /// </summary>
        private void SetNorma()
        {
            dStepF = 1000;
            if (dFprm < 60000)
            {
                Param6 = "4,5...5,5 кГц";
                Param7 = "36...60 кГц";
            }
            else if (dFprm < 120000)
            {
                Param6 = "4,5...5,5 кГц";
                Param7 = "60,5...120 кГц";
            }
            else if (dFprm < 300000)
            {
                Param6 = "9...11 кГц";
                Param7 = "120,5...300 кГц";
            }
            else if (dFprm < 400000)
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
        /// Packs results for the caller: the carrier is normalised into Param5, the points of
        /// series 0 and series 1 are copied into ParamPoints and ParamPoints2, and the base class
        /// builds the returned object. Each collection is first cleared or created and then
        /// replaced by a new one when its series has points; graph errors are swallowed, leaving
        /// whatever was collected so far.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            _fнес = Checkfнес(_fнес);

            Param5 = _fнес.ToString();

            if (ParamPoints != null)
            {
                ParamPoints.Clear();
            }
            else
            { ParamPoints = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>(); }

            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    LineSeries mySeries = (LineSeries)oxypGraph_AFC.GetSeries(0);

                    if (mySeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ParamPoints = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
                        foreach (var v in mySeries.Points)
                        {
                            ParamPoints.Add(new System.Windows.Point(v.X, v.Y));
                        }
                    }

                    mySeries = (LineSeries)oxypGraph_AFC.GetSeries(1);

                    if (ParamPoints2 != null)
                    {
                        ParamPoints2.Clear();
                    }
                    else
                    { ParamPoints2 = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>(); }

                    if (mySeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ParamPoints2 = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
                        foreach (var v in mySeries.Points)
                        {
                            ParamPoints2.Add(new System.Windows.Point(v.X, v.Y));
                        }
                    }
                }
                catch (Exception)
                { }
            }

            return base.GetParam();
        }

        public Boolean boD1
        {
            get;
            set;
        }
        public Boolean boD2
        {
            get;
            set;
        }

        /// <summary>
        /// States 1 and 2 both tick D1 and D2. While the check boxes do not exist yet, the values
        /// go to boD1 and boD2 instead.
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

        /// <summary>
        /// State 3 clears D1 and ticks D2, with the same fallback to boD1 and boD2.
        /// </summary>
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

        #region Dpysk_52

        /// <summary>
        /// Derives the six sweep frequencies in Hz from the carrier in kHz: index 0 gives 88,
        /// anything else, including a missing combo box, gives 108. For 108 they are 103700,
        /// 104000, 104700, 107700, 108000 and 108900; for 88 each is 20000 lower. Do reads them for
        /// steps 1 to 6 in order.
        /// </summary>
        private void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);

            Param10 = ((_fнес * 1000 - 4300)).ToString();
            Param11 = ((_fнес * 1000 - 4000)).ToString();
            Param12 = ((_fнес * 1000 - 3300)).ToString();
            Param13 = ((_fнес * 1000 - 300)).ToString();
            Param14 = ((_fнес * 1000 - 0)).ToString();
            Param15 = ((_fнес * 1000 + 900)).ToString();
        }

        public Int16 fнес
        {
            get;
            set;
        }

        /// <summary>
        /// Carrier in kHz read and written throughout this window; Checkfнес keeps it at 88 or 108.
        /// </summary>
        public Int16 _fнес
        {
            get;
            set;
        }
        #endregion Dpysk_52
    }
}
