using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

using DrvRetHF64;
using common_proc.Controls;
using common_sp;
using proc_func_const;
using OxyPlot;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_32 : CheckMain
    {
        /// <summary>
        /// One-based number of the series whose title SetTitleActiveGraph sets. onStart advances it
        /// but always resets it to 1 afterwards, so the live curve is series 0.
        /// </summary>
        byte bNumberActiveGraph = 1;
        private const double iCountPoints = 15;
        /// <summary>
        /// Voltage increment that the step machine adds to dUout. Steps 2–8 reassign it before use
        /// (UstepK, -UstepM, UstepM or 2.5 × UstepM), so the 0.02 default is replaced once a run
        /// reaches those steps.
        /// </summary>
        double Ustep = 0.02;

        /// <summary>
        /// Static, so every instance shares it. StartOscilADC1 sets it to 250, and the ADC1 data
        /// handler derives the sample rate from it as 50,000,000 / 250 = 200,000.
        /// </summary>
        public static int iCountDiv { get; set; }

        bool bo1111 = false;
        int icountprov = 0;

        /// <summary>
        /// Selects the label set in SetTextForPredel and is saved and loaded as the Pribors "In"
        /// attribute; the mediator constructor sets it to 3.
        /// </summary>
        byte iCheckPribor;
        byte byCount;
        /// <summary>
        /// D1 and D2 are written on the thread that delivers CDIGITAL_IN messages and read inside
        /// UI-dispatched step logic, which is why they are volatile.
        /// </summary>
        volatile byte D1;
        volatile byte D2;
        /// <summary>
        /// Counts step-1 readings. Both the meter handler and the digital-input handler increment
        /// and test it, and only onStart resets it, so the two waits share one count.
        /// </summary>
        protected byte iCount;
        /// <summary>
        /// Counts meter readings discarded after step 4. Two readings are dropped and the third is
        /// processed, then the counter goes back to 0.
        /// </summary>
        protected byte iCount1;
        /// <summary>
        /// Index into N for the threshold being searched in steps 7–10. Step 6 resets it to 0 and
        /// step 10 advances it, up to index 4.
        /// </summary>
        protected byte iCountN;
        double Garm1;
        byte bCount;
        double[] arr2;
        double UstepK;
        double UstepM;
        /// <summary>
        /// Expected D1 states for the step machine. Step 1 aborts the run when D1 already equals
        /// D1_e, steps 2 and 4 wait for D1_e, and step 3 waits for D1_b.
        /// </summary>
        byte D1_b;
        byte D1_e;
        byte D2_b;
        byte D2_e;
        /// <summary>
        /// True while a run is active; onStart flips it on every call. The digital-input handler
        /// updates the D1/D2 checkboxes only while it is set.
        /// </summary>
        volatile bool boStart_Stop;
        /// <summary>
        /// Counters of generator/ADC triggers and processed readings. They are reset when a run
        /// starts and only incremented afterwards.
        /// </summary>
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake between ReceiveMsg and Do. boReadyRead_Ampl = true means a capture or reading
        /// is pending. boReadySend_Gen = true with boReadyRead_Ampl = false tells Do to move to the
        /// next step and reprogram the generator.
        /// </summary>
        volatile bool boReadyRead_Ampl;
        volatile bool boReadySend_Gen;
        /// <summary>
        /// Worker thread running Do. onStart creates a new one for each run, and RequestStopThread
        /// joins it briefly, aborts it and sets it to null.
        /// </summary>
        System.Threading.Thread Thread;
        /// <summary>
        /// Exit condition of the Do loop; set by RequestStopThread and by Do itself when the
        /// frequency list or limits end the run.
        /// </summary>
        volatile bool boStop;
        /// <summary>
        /// Gate for the run. While false, Do idles and ADC1 data is ignored. It is cleared during
        /// start-up and while a user prompt is shown, so no reading is taken while the meter is
        /// being reconnected.
        /// </summary>
        volatile bool _boStart_;
        /// <summary>
        /// Current measurement step. 0 means stopped, 1–9 select the frequency in Param10..Param18,
        /// and 1–10 select the branch of the meter-driven state machine.
        /// </summary>
        int iStep;
        /// <summary>
        /// The meter handler processes a reading only when both flags are true, and it clears both
        /// after each reading it accepts or discards.
        /// </summary>
        bool boIzmIn1;
        bool boIzmIn2;
        /// <summary>
        /// True only while onSetIzmeritel runs after a file load.
        /// </summary>
        bool boLoad;
        double zatFpr;
        double dFmax;
        double dFmin;

        /// <summary>
        /// Generator limits taken from Constants. Do ends the run when the next frequency lies
        /// outside [Fmin, Fmax].
        /// </summary>
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Fmin = Constants.MIN_FREQ_GEN_1;
        double Fmax = Constants.MAX_FREQ_GEN_1;
        int iCount20 = 48;
        double dStepF = 1000;
        /// <summary>
        /// Do ends the run once iStep exceeds this value.
        /// </summary>
        int iStepMax = 10;

        /// <summary>
        /// Allocates 300 Param slots and 5 graph slots, then loads the XAML. The mediator
        /// constructor chains to this one first.
        /// </summary>
        public check_32()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];

            InitializeComponent();

            // Hands the spButton control to the base class through sbRetomHFConnect.
            sbRetomHFConnect = spButton;
        }

        public check_32(proc_func_const.GroupMediator Mediator)
            : this()
        {
            #region Переменные

            SetMediator(Mediator);

            // Instrument pair 3. In SetTextForPredel this hides and disables both range buttons
            // and labels them "1 В" / "100 В".
            iCheckPribor = 3;

            oxypGraph_AFC.ReesterTypeRecord = 3;
            // The iPredelU setter calls onPredelU, whose parameterless overload has an empty body.
            iPredelU = 2; // 1-Lo 2-Hi
            cb3Graph = true;

            // StartOscilADC1 overwrites this with 250 before every capture setup.
            iCountDiv = 8;

            #endregion

            #region Опорные точки для масштаба
            // double.MinValue marks a quantity as "not measured". Later code tests for it with
            // comparisons against double.MinValue / 2.
            dFpolosa_Right =
            dFpolosa =
            dFpolosa_Central =
            dFpolosa_Left =
            dIzm_Zatuch =
            dIzm_Out =
            dIzm_In =
            dUувч =
            dUпч =
            dUвых =
            dUчувст = double.MinValue;

            // Both resistances go through setters that refresh tbR1/tbR2.
            dR1 = 75;
            dR2 = 75;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 0.5;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;

            // Only the last value assigned to each property before the dFprm assignment below
            // remains. dF1/dF2 are recomputed by the dFprm setter in any case.
            dUout = 1;
            dF1 = 210000;
            dF2 = 10000;
            deltaF = 1000;
            dUout = double.MinValue;
            dIzm_Out = double.MinValue;
            dIzm_In = double.MinValue;


            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 0;

            // These setters write static backing fields, so axis limits are shared by all
            // instances. Each setter forwards its value to the graph control when that control
            // exists.
            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;
            // dTpause is static, so every instance sees the last value written.
            dTpause = 15;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = double.MinValue;
            dFtek = double.MinValue;

            #endregion

            // The dFprm setter refreshes tbFprm, runs CheckErrorsParam and calls Set_F(false).
            // With 285000 that gives dF1 = 255000 and dF2 = 315000.
            dFprm = 285000;  

            InitializeComponent();



            #region Группа опорных точек для масштаба

            // Selects digital-input state 1, which checks both the D1 and D2 boxes and records
            // bSost = 1 for restoring after a run.
            rb_сост1_Checked(null, null);


            dFprm = 285000;
            // Fills the Param6/Param7 norm texts for dFprm; with 285000 that is the "9...11 кГц" /
            // "120,5...300 кГц" band.
            SetNorma();
            // Recomputes the ±30 kHz window without writing Param5, because Param5 also carries
            // the fнес value in SetParam and GetParam.
            Set_F(false);

            deltaF = 1000;
            dUout =
            dFtek =
            dIzm_Out =
            dIzm_In = double.MinValue;

            // Axes 0 and 1 are labelled dB and Hz. Their minimum and maximum are set to NaN, which
            // OxyPlot treats as automatic range.
            if (oxypGraph_AFC.AssertAxes())
            {
                SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Ф3.12");

                OxyPlot.Axes.Axis ax = oxypGraph_AFC.mm.Model.Axes[0];
                ax.Title = "дБ";
                ax.Maximum = double.NaN;
                ax.Minimum = double.NaN;

                ax = oxypGraph_AFC.mm.Model.Axes[1];
                ax.Title = "Гц";
                ax.Maximum = double.NaN;
                ax.Minimum = double.NaN;
            }

            oxypGraph_AFC.mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);

            #endregion
        }

        /// <summary>
        /// Derives the generator window as dFprm ± 30 kHz. When bo is true it also writes dFprm
        /// into Param5, replacing whatever fнес value Param5 held until GetParam writes fнес back.
        /// </summary>
        void Set_F(bool bo=true)
        {
            if (bo)
                Param5 = dFprm.ToString();
            dF1 = dFprm - 30000;
            dF2 = dFprm + 30000;
        }


        /// <summary>
        /// Renders the graph to a PNG under %temp%\devkit\retomhf64\temp, reads the file back and
        /// stores its base64 text in ParamGraph1. ParamGraph1 is cleared first, so it stays empty
        /// on any failure.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                ParamGraph1 = String.Empty;

                string path = Environment.GetEnvironmentVariable("temp") + "\\devkit\\retomhf64\\temp\\";

                proc.CheckCreateDirectory(path);

                string filename;
                // Up to 10 GUID names are tried, only to skip a name that already exists. The loop
                // stops after the first image is written or when writing produced no file.
                for (int i = 0; i < 10; i++)
                {
                    filename = System.IO.Path.ChangeExtension(path + Guid.NewGuid().ToString(), "png");

                    if (!File.Exists(filename))
                    {
                        // Fixed 735 × 377 pixel image, independent of the on-screen size.
                        oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 735, 377);
                        if (File.Exists(filename))
                        {
                            string strbuf=String.Empty;
                            FileStream stream;
                            byte[] Buffer;
                            try
                            {
                                stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                                Buffer = new byte[stream.Length];
                                stream.Read(Buffer, 0, (int)stream.Length);
                                stream.Close();
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("{0}", e.Message);
                                // A read error returns without setting ParamGraph1.
                                return;
                            }

                            // A zero-length file ends the attempt and leaves ParamGraph1 empty.
                            if (Buffer.Length == 0) break;

                            try
                            {
                                strbuf = Convert.ToBase64String(Buffer, 0, Buffer.Length);
                                ParamGraph1 = strbuf;                        // ParamGraph1 Поместить в задачу
                                break;
                            }
                            catch (ArgumentNullException)
                            {
                                Console.WriteLine("Binary data array is null.");
                                return;
                            }
                        }
                        else
                            break;
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Ошибка записи picture в Data %s", e.ToString());
            }
        }

        /// <summary>
        /// The picture is captured before Close, while the graph control still holds the curves.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();

            // Sets both the WPF DialogResult and the base-class Result to true.
            DialogResult = Result = true;
            Close();

            return;
        }

        #region Физические свойства
        /// <summary>
        /// Setting dFprm also recomputes dF1/dF2 through Set_F(false), and each of those setters
        /// runs CheckErrorsParam again.
        /// </summary>
        public double dFprm { get { return _dFprm_; } set { _dFprm_ = value; proc.UpdateDataFrameworkElement(tbFprm); CheckErrorsParam(); Set_F(false);  } }

        public double dR1 { get { return _dR1_; } set { _dR1_ = value; UpdateDataFrameworkElement(tbR1); } }
        public double dR2 { get { return _dR2_; } set { _dR2_ = value; UpdateDataFrameworkElement(tbR2); } }

        /// <summary>
        /// Each write runs CheckErrorsParam, so setting dF1 and then dF2 validates twice, the first
        /// time against the old value of the other bound.
        /// </summary>
        public double dF1 { get { return _dF1_; } set { _dF1_ = value; proc.UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); } }
        public double dF2 { get { return _dF2_; } set { _dF2_ = value; proc.UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); } }
        public double deltaF { get { return _deltaF_; } set { _deltaF_ = value; proc.UpdateDataFrameworkElement(tbdeltaU); } }

        /// <summary>
        /// dUout is the generator level that StartOut1/Out_U_F1_Out1 output. The step machine
        /// raises and lowers it by Ustep, and the attenuation formulas use it.
        /// </summary>
        public double dUout { get { return _dU_; } set { _dU_ = value; proc.UpdateDataFrameworkElement(tbUout); CheckErrorsParam();} }

        /// <summary>
        /// Reference levels recorded by the step machine: dUчувст in step 4, dUувч in step 5 and
        /// dUпч in step 6. They have no text box, so their setters do not refresh the UI.
        /// </summary>
        public double dUчувст { get { return _dUчувст_; } set { _dUчувст_ = value; } }
        public double dUувч { get { return _dUувч_; } set { _dUувч_ = value; } }
        public double dUпч { get { return _dUпч_; } set { _dUпч_ = value; } }
        public double dUвых { get { return _dUвых_; } set { _dUвых_ = value; } }


        /// <summary>
        /// Measured values, each mirrored to its text box. dIzm_In is set from the ADC1 Goertzel
        /// result, and dIzm_Zatuch holds the last attenuation in dB.
        /// </summary>
        public double dIzm_In { get { return _dIzm_In_; } set { _dIzm_In_ = value; proc.UpdateDataFrameworkElement(tbIzm_In); } }
        public double dIzm_Out { get { return _dIzm_Out_; } set { _dIzm_Out_ = value; proc.UpdateDataFrameworkElement(tbIzm_Out); } }
        public double dIzm_Zatuch { get { return _dIzm_Zatuch_; } set { _dIzm_Zatuch_ = value; proc.UpdateDataFrameworkElement(tbIzm_Zatuch); } }
        public double dFtek { get { return _dFtek_; } set { _dFtek_ = value; proc.UpdateDataFrameworkElement(tbFtek); } }

        /// <summary>
        /// Band edges, width and centre in Hz, computed by OnAnnotation from where the curve
        /// crosses the annotation line; double.MinValue when fewer than two crossings exist.
        /// </summary>
        public double dFpolosa_Central { get { return _dFpolosa_Central; } set { _dFpolosa_Central = value; } }
        public double dFpolosa_Left { get { return _dFpolosa_Left; } set { _dFpolosa_Left = value; } }
        public double dFpolosa_Right { get { return _dFpolosa_Right; } set { _dFpolosa_Right = value; } }
        public double dFpolosa { get { return _dFpolosa_; } set { _dFpolosa_ = value; } }

        double _dFprm_, _dR1_, _dR2_, _dF1_, _dF2_, _deltaF_, _dU_,
                 _dUчувст_, _dUувч_, _dUпч_, _dUвых_,
                 _dIzm_In_, _dIzm_Out_, _dIzm_Zatuch_, _dFtek_,
                 _dFpolosa_Central, _dFpolosa_Left, _dFpolosa_Right, _dFpolosa_;

        double Ampl = 0;

        #endregion

        // флаг 
        public byte iPredelU { get { return _iPredelU; } set { _iPredelU = value; onPredelU(); } }
        byte _iPredelU;
        bool _cb3Graph;

        /// <summary>
        /// Static pause setting shared by all instances; the mediator constructor sets it to 15.
        /// </summary>
        public static double dTpause { get; set; }

        /// <summary>
        /// When true, onStart clears only graphs 1 and 2; otherwise it clears all graphs. It is
        /// saved as Graph_Nalogenie.
        /// </summary>
        public bool cb3Graph { get { return _cb3Graph; } set { _cb3Graph = value; proc.UpdateDataFrameworkElement(cb_Nalogenie); } }

        static double _dXmin, _dXmax, _dYmin, _dYmax;
        public double dXmin { get { return _dXmin; } set { _dXmin = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dXmin = value; proc.UpdateDataFrameworkElement(minX); } }
        public double dXmax { get { return _dXmax; } set { _dXmax = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dXmax = value; proc.UpdateDataFrameworkElement(maxX); } }
        public double dYmin { get { return _dYmin; } set { _dYmin = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dYmin = value; proc.UpdateDataFrameworkElement(minY); } }
        public double dYmax { get { return _dYmax; } set { _dYmax = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dYmax = value; proc.UpdateDataFrameworkElement(maxY); } }

        /// <summary>
        /// Manual-limit flags. When all four are false, results autoscale; if any is set,
        /// Set_AXES_MinMax applies the stored limits instead.
        /// </summary>
        bool _cbXmin, _cbXmax, _cbYmin, _cbYmax;
        public bool cbXmin { get { return _cbXmin; } set { _cbXmin = value; proc.UpdateDataFrameworkElement(cb_minX); } }
        public bool cbXmax { get { return _cbXmax; } set { _cbXmax = value; proc.UpdateDataFrameworkElement(cb_maxX); } }
        public bool cbYmin { get { return _cbYmin; } set { _cbYmin = value; proc.UpdateDataFrameworkElement(cb_minY); } }
        public bool cbYmax { get { return _cbYmax; } set { _cbYmax = value; proc.UpdateDataFrameworkElement(cb_maxY); } }

        private void OnPolosa(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Measures the band where the active curve crosses the first annotation line. It records
        /// the left and right crossings, the width and the centre in Param1..Param4, and the curve
        /// level at dFprm in Param8.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // Picks the first series with points and a non-empty title.
                    // SetTitleActiveGraph blanks the other titles, so this is the active curve. If
                    // no series qualifies, the last series visited is used.
                    OxyPlot.Series.LineSeries line = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (var l in oxypGraph_AFC.mm.Model.Series)
                    {
                        line = (LineSeries)l;
                        if (line.Points.Count > 0 && line.Title!=String.Empty)
                            break;
                    }

                    if (line.Points.Count > 0  && oxypGraph_AFC.AssertAxes())
                    {
                        OxyPlot.ScreenPoint ptold = new ScreenPoint(line.Points[0].X, line.Points[0].Y);
                        if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                        {
                            // The two points span the horizontal axis's current visible range at
                            // the annotation's Y, forming the level segment the curve is tested
                            // against.
                            OxyPlot.ScreenPoint pt2_1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, (oxypGraph_AFC.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y);
                            OxyPlot.ScreenPoint pt2_2 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, (oxypGraph_AFC.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y);

                            List<ScreenPoint> Poses = new List<ScreenPoint>();
                            // Sentinel: zatuch is taken from the first point, starting at index 1,
                            // whose X is at or above dFprm.
                            zatuch = double.MinValue;
                            for (int i = 1; i < line.Points.Count; i++)
                            {
                                OxyPlot.ScreenPoint ptnew = new ScreenPoint(line.Points[i].X, line.Points[i].Y);
                                if (zatuch < double.MinValue / 2 && line.Points[i].X>=dFprm)
                                    zatuch =   dIzm_Zatuch = line.Points[i].Y;
                                ScreenPoint pt_tmp;
                                // Each curve segment that proc.Crossing reports as meeting the
                                // level segment adds one intersection, in increasing point order.
                                if(proc.Crossing(ptold, ptnew, pt2_1, pt2_2, out pt_tmp ))
                                    Poses.Add(pt_tmp);
                                ptold = ptnew;
                            }
                            // The first and last crossings bound the band. With crossings at
                            // 280000 and 290000 Hz the width is 10000 and the centre 285000.
                            if (Poses.Count > 1)
                            {
                                dFpolosa_Left = Poses[0].X;
                                Param1 = dFpolosa_Left.ToString();
                                dFpolosa_Right = Poses[Poses.Count - 1].X;  
                                Param3 = dFpolosa_Right.ToString();
                                dFpolosa = Poses[Poses.Count - 1].X - Poses[0].X;
                                Param2 = dFpolosa.ToString();
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                                Param4 = dFpolosa_Central.ToString();

                                // zatuch may still be double.MinValue here if no point reached
                                // dFprm.
                                Param8 = zatuch.ToString();
                            }
                            else
                            {
                                // With fewer than two crossings the band is cleared. Param8 keeps
                                // its previous text.
                                dFpolosa_Right = 
                                dFpolosa = 
                                dFpolosa_Left = 
                                dFpolosa_Central = double.MinValue;
                                Param1 =
                                Param2 =
                                Param3 =
                                Param4 = "";
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        protected double zatuch { get; set; }

        #region   Для приёмника
        /// <summary>
        /// Sends command 39 on channel 90 with bit 1 of the value set when boOn is true and clear
        /// otherwise.
        /// </summary>
        void btnOnOff_K(bool boOn = true)
        {
            byte val = 0;
            if (boOn) val = (byte)proc.SetBit(val, 1);

            SendMsg(90, 39, val);
        }

        #endregion

        /// <summary>
        /// Configures and starts ADC1 capture for the current frequency. It sets the sample count,
        /// divider and range, the test flag, and two start commands.
        /// </summary>
        bool StartOscilADC1()
        {
            bool bo = true;

            iCountDiv = 8;
            iCountDiv = 250;
            // Sample count scales with the period. At 2900 Hz the divisor is 250 × 2900 = 725,000,
            // the quotient 68.97 truncates to 68, and the count is raised to 10232. The 524288 cap
            // applies only at very low frequencies.
            uint counts = (uint)(50000000 / (iCountDiv * proc.CheckZero(dFtek)));
            if (counts < 10232)
                counts = 10232;
            else if (counts > 524288)
                counts = 524288;


            SendMsg(20, 903, counts);
            SendMsg(20, 53, (byte)iCountDiv);
            byte pred = 1;
            SendMsg(20, 15, pred);
            byte test = 0;
            SendMsg(20, 21, test);
            SendMsg(20, 60, null);

            SendMsg(20, 01, null);

            return bo;
        }

        /// <summary>
        /// Requests a single capture (command 48, count 1). The resulting samples arrive as an RMS
        /// message in ReceiveMsg.
        /// </summary>
        void ShotOscilADC1()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "АЦП 1 запрос на данные осцилл однократно"); }));
            SendMsg(20, 48, (uint)(1));//один раз
        }
        void StopOscilADC1()
        {
            SendMsg(20, 2, this);
        }

        /// <summary>
        /// Mediator callback. The base class sees every message first. CDRVRETOM carries ADC1
        /// events and sample arrays, CIZMERITEL carries meter readings that drive the step machine,
        /// and CDIGITAL_IN carries the D1/D2 input states.
        /// </summary>
        public override void ReceiveMsg(Int64 message, Int64 command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // boE is checked after the base handler, so the base class still sees messages this
            // handler ignores.
            if (boE == false) return;

            TypeCode type1 = TypeCode.Empty;

            // Type code of the first payload, used by the digital-input branch to accept only a
            // byte.
            if (oParam1 != null) type1 = Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case (int)MessageType.CDRVRETOM:
                    switch (command)
                    {
                        // When ADC1 reports start while the window is visible, command 49 is sent
                        // synchronously on the UI thread.
                        case (int)CommandType.START_ADC1:           // запуск АЦП1
                            if (IsVisible)
                            {
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "АНКА 31  запрос данных с оссцил"); }));
                                Dispatcher.Invoke(new Action(() => { SendMsg(20, 49); }));
                            }

                            break;
                        case (int)CommandType.RMS:                  // данные ПРМ1 получены
                            if (!IsVisible) break;
                            if (!_boStart_) return;// мы в процессе запуска потока и подошли к принятию данных...ИГНОРИМ


                            if (oParam1 != null)
                            {
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                            {
                                                SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "АНКА 31  данные с оссцил получены");
                                            }));


                                TypeCode type = Type.GetTypeCode(oParam1.GetType());

                                // A payload whose type code is Object is treated as the double[]
                                // of ADC1 samples.
                                if (type == TypeCode.Object)
                                {

                                    double[] Arr = (double[])oParam1;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        int i = 0;
                                        // Stops at the first sample whose magnitude exceeds 5000.
                                        // Only samples before it are analysed; with no such
                                        // sample, i equals Arr.Length.
                                        for (i = 0; i < Arr.Length; i++)
                                        {
                                            if (Math.Abs(Arr[i]) > 5000) break;
                                        }


                                        // Sample rate from the divider: 50,000,000 / 250 = 200,000
                                        // samples per second.
                                        double ga1 = 50000000.0 / iCountDiv;

                                        // Goertzel magnitude at the generator frequency over the
                                        // first i samples, divided by √2. The result becomes both
                                        // Garm1 and the input level dIzm_In.
                                        Garm1 = dIzm_In = common_proc.signal.goertzel(ga1,
                                                                dFtek,
                                                                Arr, i) / 1.4142135623730951;

                                        RetomHF64_Parameters _Param_ = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;

                                        // подбор предела измерения 
                                        bool boSet = false;
                                        if (_Param_ != null && _Param_.ADC1.ParamADC.bPredel != null)
                                        {
                                            boSet = false;
                                            byte bPredel = (byte)_Param_.ADC1.ParamADC.bPredel;
                                            // CalcPredelAuto may change bPredel for the measured
                                            // level. When it returns true, the new range is sent,
                                            // the code waits and sends the mask (1<<4 | 1<<5) =
                                            // 48, and the reading is redone instead of plotted.
                                            if (DrvRetHF64.CorrectParam.CalcPredelAuto(20, dIzm_In, ref bPredel, 26, drv))
                                            {
                                                SendMsg(20, 15, bPredel);
                                                proc.ThreadSleep(500, 50, true);
                                                SendMsg(20, 56, (UInt32)(1 << 4 | 1 << 5)); // 48                                   
                                                boSet = true;
                                            }
                                        }

                                        // Restarts Do's 10 s no-reply timer.
                                        startTime_ = DateTime.Now;

                                        // After a range change, another one-shot capture is
                                        // requested at the same frequency. Do stays idle meanwhile
                                        // because boReadySend_Gen is false.
                                        if (boSet)
                                        {
                                            SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, string.Format("АНКА 31 смена предела F= {0} Гц", dFtek));

                                            boReadySend_Gen = false;
                                            boReadyRead_Ampl = true;
                                            ShotOscilADC1();
                                        }
                                        else
                                        {
                                            // Attenuation is the generator level over twice the
                                            // measured level. With dUout = 2 and dIzm_In = 0.5 the
                                            // ratio is 2, giving 6.02 dB.
                                            dIzm_Zatuch = 20 * Math.Log10(dUout / proc.CheckZero(2.0 * dIzm_In));

                                            oxypGraph_AFC.AddPointToGraph(1, dFtek, dIzm_Zatuch);

                                            // Steps 1–9 map to Param20..Param28. onStart sets
                                            // those slots and Param29 to "не изм." at start.
                                            switch (iStep)
                                            {
                                                case 1: Param20 = dIzm_Zatuch.ToString(); break;
                                                case 2: Param21 = dIzm_Zatuch.ToString(); break;
                                                case 3: Param22 = dIzm_Zatuch.ToString(); break;
                                                case 4: Param23 = dIzm_Zatuch.ToString(); break;
                                                case 5: Param24 = dIzm_Zatuch.ToString(); break;
                                                case 6: Param25 = dIzm_Zatuch.ToString(); break;
                                                case 7: Param26 = dIzm_Zatuch.ToString(); break;
                                                case 8: Param27 = dIzm_Zatuch.ToString(); break;
                                                case 9: Param28 = dIzm_Zatuch.ToString(); break;
                                            }
                                            // Autoscale only when no manual limit is active;
                                            // otherwise reapply the stored limits.
                                            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                            {
                                                oxypGraph_AFC.onAutoScale(null, null);
                                                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                            }
                                            else
                                                oxypGraph_AFC.Set_AXES_MinMax();

                                            SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg,
                                                        string.Format("АНКА 31 ПЕРЕХОД НА СЛЕД ШАГ {0}", iStep+1));

                                            startTime_ = DateTime.Now;
                                            // Hands control back to Do, which advances iStep and
                                            // sets the next frequency.
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }
                                    }));
                                }
                            }
                            break;
                    }
                    break;
                // Meter readings are used only while a reading is pending and both input flags are
                // set.
                case (int)MessageType.CIZMERITEL:
                    if (command != (int)CommandType.RMS2) break;             // данные ПРМ2 получены

                    if (!boReadyRead_Ampl) break;

                    if (!boIzmIn1 || !boIzmIn2) break;


                    // After step 4, the first two readings are discarded. A new generator cycle is
                    // requested each time, and the third reading is processed.
                    if (iCount1 < 2 && iStep > 4)
                    {
                        iCount1++;
                        boReadyRead_Ampl = false;
                        ui32_MultGet++;
                        boIzmIn1 = boIzmIn2 = false;
                        boReadySend_Gen = true;
                        break;
                    }

                    iCount1 = 0;
                    // A return inside this lambda leaves only the lambda. The bookkeeping after
                    // Invoke still runs and sets boReadySend_Gen, except that the prompt cases set
                    // it themselves as well.
                    Dispatcher.Invoke(new Action(() =>
                    {

                        // From step 7 on, attenuation is output over the step-4 sensitivity. For
                        // example, 0.1 / 0.05 gives 6.02 dB, which exceeds N[0] = 3.
                        if (iStep >= 7 && dUчувст > double.MinValue / 2) // uu Izm мВ        z дБ    частота Гц
                        {
                            dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(dUчувст));
                        }

                        string st = String.Format("на график  затух = {0} дБ, Uизм {2} В, Uвыд = {3} / Uвч {5} В, Uчувст {6}, шаг {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUчувст);

                        SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, st);

                        switch (iStep)
                        {
                            case 1:
                                // The first three readings at step 1 are ignored before D1 is
                                // checked.
                                if (iCount < 3)
                                {
                                    iCount++;
                                    return;
                                }
                               
                                // If D1 already shows the end state, the run is stopped through
                                // onStart, because the starting condition is wrong.
                                if (D1 == D1_e)
                                {
                                    MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, 10000, false);
                                    boReadySend_Gen = false;
                                    boReadyRead_Ampl = false;
                                    onStart(null, null);
                                    return;
                                }
                                iStep = 2;
                                break;
                            case 2:
                                // Step 2 raises dUout by UstepK on each reading until D1 reaches
                                // D1_e.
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
                            case 3:
                                // Step 3 lowers dUout by UstepM on each reading until D1 returns
                                // to D1_b.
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
                            case 4:
                                // Step 4 raises dUout in UstepM steps until D1 reaches D1_e again.
                                // The input level at that point becomes dUчувст, the reference
                                // used from step 7 on.
                                if (D1 == D1_e)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                       {
                                           dUвых = dUout;
                                           dUчувст = dUвых = dIzm_In;
                                           Param3 = dUчувст.ToString();

                                           // _boStart_ is false while the prompt is open, so ADC
                                           // data is ignored and Do idles until the meter has been
                                           // moved.
                                           _boStart_ = false;
                                           MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                           iStep = 5;
                                           _boStart_ = true;
                                           boReadySend_Gen = true;
                                           boReadyRead_Ampl = false;

                                           return;
                                       })
                                       );
                                    return;
                                }
                                Ustep = UstepM;
                                dUout += Ustep;
                                break;
                            case 5:
                                // Step 5 records the current input level as dUувч (Param1), the
                                // reference for step 9.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    dUувч = dIzm_In;
                                    Param1 = dIzm_In.ToString();

                                    _boStart_ = false;
                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                    iStep = 6;
                                    _boStart_ = true;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;

                                    return;
                                })
                                );
                                return;
                            case 6:
                                // Step 6 records dUпч (Param2), the reference for step 10. It then
                                // starts the threshold search with iCountN = 0 and a coarse step
                                // of 2.5 × UstepM.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    iCountN = 0;
                                    dUпч = dIzm_In;
                                    Param2 = dIzm_In.ToString();

                                    _boStart_ = false;
                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                    Ustep = UstepM * 2.5;
                                    iStep++;
                                    boFirst = true;
                                    _boStart_ = true;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;

                                    return;
                                })
                                );
                                return;
                            case 7:
                                // While boFirst is set and the attenuation is above N[iCountN],
                                // dUout keeps dropping by the coarse step, and is set to 0 once it
                                // falls below -UstepM.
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
                                        // Once the attenuation has been below the threshold and
                                        // rises above it again, step 8 begins with one more
                                        // decrement.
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
                                    // Below the threshold, dUout climbs by UstepK, and the next
                                    // reading above the threshold moves to step 8.
                                    boFirst = false;
                                    Ustep = UstepK;
                                    dUout += Ustep;
                                }
                                break;
                            case 8:
                                // Step 8 raises dUout in UstepM steps until attenuation exceeds
                                // the threshold, then prompts the user to move the meter for the
                                // RF measurement.
                                if (dIzm_Zatuch > N[iCountN])
                                {
                                    _boStart_ = false;
                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                    _boStart_ = true;
                                    iStep++;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;

                                    return;
                                }
                                Ustep = UstepM;
                                dUout += Ustep;
                                break;
                            case 9:
                                Dispatcher.Invoke(new Action(() =>
                                            {
                                                // RF attenuation is measured relative to the level
                                                // recorded at step 5. The point is drawn on graph 1
                                                // at X = threshold in dB, and stored in
                                                // Param30..Param34 by threshold index.
                                                double d = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUувч));
                                                oxypGraph_AFC.AddPointToGraph(1, N[iCountN], d);

                                                switch (iCountN)
                                                {
                                                    case 0: Param30 = d.ToString(); break;
                                                    case 1: Param31 = d.ToString(); break;
                                                    case 2: Param32 = d.ToString(); break;
                                                    case 3: Param33 = d.ToString(); break;
                                                    case 4: Param34 = d.ToString(); break;
                                                }

                                                st = String.Format("-на график  затух увч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uувч {6} шаг {4}", d, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);

                                                SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, st);

                                                // The RF point is done; the prompt prepares step 10,
                                                // which measures at the IF point at the same dUout.
                                                _boStart_ = false;
                                                MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                                iStep++;
                                                _boStart_ = true;
                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;

                                                return;
                                            })
                                            );
                                return;
                            case 10:
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // IF attenuation is relative to the step 6 level and goes to
                                    // graph 2 and Param35..Param39.
                                    double d = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUпч));
                                    oxypGraph_AFC.AddPointToGraph(2, N[iCountN], d);

                                    switch (iCountN)
                                    {
                                        case 0: Param35 = d.ToString(); break;
                                        case 1: Param36 = d.ToString(); break;
                                        case 2: Param37 = d.ToString(); break;
                                        case 3: Param38 = d.ToString(); break;
                                        case 4: Param39 = d.ToString(); break;
                                    }
                                    st = String.Format("-на график  затух пч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uпч {6} шаг {4}", d, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUпч);

                                    SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, st);

                                    // Index 4 is the last of the five thresholds, so the run
                                    // stops. Otherwise the search returns to step 7 with the next
                                    // threshold.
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
                                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                                    iStep = 7;
                                    _boStart_ = true;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;

                                    return;
                                })
                                );
                                return;
                        }

                        // Reached only by cases that use break, i.e. when dUout was changed and
                        // the same step repeats.
                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                        {
                            oxypGraph_AFC.onAutoScale(null, null);
                            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                        }
                        else
                            oxypGraph_AFC.Set_AXES_MinMax();
                    }));
                    // Re-arms the generator cycle after every processed reading, whatever the step
                    // did inside the lambda.
                    ui32_MultGet++;//2

                    boReadyRead_Ampl = false;
                    boIzmIn1 = boIzmIn2 = false;

                    boReadySend_Gen = true;

                    break;
                case (int)MessageType.CDIGITAL_IN:
                    // Only TEST_STATUS with a non-null payload is used, and only before step 7. A
                    // payload that is not a byte is read as 0.
                    if (command != (int)CommandType.TEST_STATUS) break;//тестовый сигнал D1

                    if (oParam1 == null) break;
                    if (iStep >= 7) break;

                    byte val = 0;
                    if (type1 == TypeCode.Byte) val = (byte)oParam1;

                    // D1 comes from proc.GetBit(val, 1) and D2 from proc.GetBit(val, 2).
                    D1 = (byte)proc.GetBit(val, 1);
                    D2 = (byte)proc.GetBit(val, 2);

                    if (!boStart_Stop) break;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // меняем на графике состояние

                        if (boStart_Stop)
                            inD1.IsChecked = (D1 == 1) ? true : false;
                        if (boStart_Stop)
                            inD2.IsChecked = (D2 == 1) ? true : false;

                        // At step 1 this handler waits until iCount reaches 5 before checking D1.
                        // It shares iCount with the meter handler's own wait of 3.
                        if (iStep == 1)
                        {
                           if (iCount < 5)
                            {
                                iCount++;
                                return;
                            }

                            if (D1 == D1_e)
                            {
                                MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, 10000, false);
                                boReadySend_Gen = false;
                                boReadyRead_Ampl = false;
                                onStart(null, null);
                                return;
                            }
                            iStep = 2;
                        }

                    }));
                    break;
            }
        }

        #region  oxypGraph

        /// <summary>
        /// Gives series iNumGraph - 1 the title (default "Z текущий") and blanks every other title.
        /// OnAnnotation, _3dB_Click and the band logic rely on that to find the active curve.
        /// Returns 0 on success and -1 when the series does not exist.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == String.Empty || stTitle == "")
                    stTitle = "Z текущий";

                if (oxypGraph_AFC.AssertGraphSeries())
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                        if (oxypGraph_AFC.AssertGraph(i))
                            // ReSharper disable once PossibleInvalidCastException
                            ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (iNumGraph - 1) == i ? stTitle : String.Empty;

                return 0;
            }
            return -1;
        }


        /// <summary>
        /// Clears all curves and resets the axes, and records startTime_GetRMS.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;

            oxypGraph_AFC.ClearPointsAllGraph();
            oxypGraph_AFC.oxypGraph.ResetAllAxes();

            oxypGraph_AFC.oxypGraph.RefreshPlot(false);

        }

        #endregion

        #region Функция Do  выполняется в этом классе
        DateTime startTime_GetRMS_Tek = System.DateTime.Now;
        DateTime startTime_GetRMS = System.DateTime.Now;
        /// <summary>
        /// startTime_ is reset after every trigger and reply. Do measures the 1.5 s first-point
        /// delay and the 10 s no-reply timeout from it.
        /// </summary>
        DateTime startTime_ = System.DateTime.Now;

        void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.onAutoScale(sender, e);
        }


        /// <summary>
        /// Attenuation thresholds in dB searched in steps 7–8. They are also the X values of the
        /// step 9/10 points. Five entries map to Param30..34 and Param35..39.
        /// </summary>
        protected double[] N = new double[] { 3, 6, 10, 14, 20 };


        int countBase = 0x10000;
        int countMaxEl_1 = 0x200000;
        int countMaxEl_2 = 0x400000;

        /// <summary>
        /// Digital-input state chosen by the rb_сост handlers, restored when a run stops.
        /// </summary>
        int bSost = 1;

        private volatile bool StopAutoVGen = true;

        /// <summary>
        /// Invariant culture keeps the XML numbers readable regardless of the system decimal
        /// separator.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// True until the threshold search has seen the attenuation below N[iCountN] once; it tells
        /// the coarse descent apart from the final crossing.
        /// </summary>
        protected bool boFirst = true;

        /// <summary>
        /// Toggles a run. Starting resets results, sets the generator to Param10's frequency at
        /// level 2, arms ADC1 and launches Do. Stopping shuts down the worker, generator, meter and
        /// ADC1 and restores the D-state selection. Calling it from inside a running step is how
        /// the step machine ends a run.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;



            // Settings, dialog buttons and file actions are locked while a run is active.
            нач_условия1.IsEnabled =
            tbFprm.IsEnabled =
            btnOk.IsEnabled =
            btnCancel.IsEnabled =
            SaveGraphToFile.IsEnabled =
            LoadGraphFromFile.IsEnabled = !boStart_Stop;


            btnStartStop.IsChecked = boStart_Stop;



            cbfнес.IsEnabled = !boStart_Stop;


            if (boStart_Stop)
            {
                SetParamRetom(null);

                // All result values go back to the "not measured" sentinel before the run.
                dFpolosa_Right = dFpolosa = dFpolosa_Central = dFpolosa_Left = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст= double.MinValue;
                StopAutoVGen = true;

                // Starting generator level; the step machine adjusts it from here.
                dUout = 2;
                iCount = 0;
                zatFpr = zatuch = double.MinValue;

                SetNorma();
                Set_F();

                ___Button___Старт_.Content = "Стоп";

                if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
                    bNumberActiveGraph = 1;
                else bNumberActiveGraph++;

                // Either branch leaves graph 1 active with the "ЧХ Ф3.12" title.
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

                // The axes are first forced to 0..1 and then autoscaled, so no limits from a
                // previous run remain.
                if (oxypGraph_AFC.mm.Model.Axes != null)
                {
                    if (oxypGraph_AFC.mm.Model.Axes.Count > 1)
                    {
                        oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                        oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
                        oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;
                        oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;

                    }
                }
                ___AutoMashtab__Click(null, null);

                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                double _dF_;
                // Without a parsable Param10 the recursive call flips the state back to stopped
                // before any thread exists.
                if (Param10 != null && proc.DoubleTryParse(Param10, out _dF_, System.Globalization.NumberStyles.Number))
                {
                    dFtek = _dF_;
                }
                else
                {
                    // вдруг на pg прога зависнет
                    onStart(null, null);
                    return;
                }

                Param20 =
                Param21 =
                Param22 =
                Param23 =
                Param24 =
                Param25 =
                Param26 =
                Param27 =
                Param28 =
                Param29 = "не изм.";

                dIzm_Zatuch =
                dIzm_Out =
                dIzm_In = double.MinValue;

                boStop = false;
                byCount = 0;

                // Do starts with _boStart_ still false from the previous stop or initial state, so
                // it idles until the hardware is set up below.
                Thread = new System.Threading.Thread(Do);
                Thread.Start();

                double sec = 5;
                DateTime dtime = DateTime.Now;

                // Busy-waits up to 5 s for the thread to become alive, then warns and continues.
                while (!Thread.IsAlive)
                {
                    if (((DateTime.Now - dtime).TotalMilliseconds / 1000.0) > sec)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\n" +
                                        "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (Thread.IsAlive)
                {
                    #region Генератор и Измеритель
                    // Closes the gate and clears the handshake, so neither Do nor ADC data act on
                    // a half-configured run.
                    _boStart_ = false;

                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;

                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    // Starts generator output 1 at the first frequency and level.
                    StartOut1(dFtek, dUout, 1, 0, 0);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "ЧХ  СТАРТ ");
                    }));

                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;

                    // A pending read is marked before capture starts, so Do does not reprogram the
                    // generator before the first reply.
                    boReadyRead_Ampl = true;
                    StartOscilADC1();

                    StopAutoVGen = false;

                    // Opening the gate lets Do start its 1.5 s first-point timer and lets ADC data
                    // be processed.
                    _boStart_ = true;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "АНКА 31 ЧХ  начинаем ");
                    }));

                    iStep = 1;
                    #endregion
                }
                else
                {
                    // If the thread never started, the run is rolled back through a recursive
                    // stop.
                    iStep = 0;

                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "АНКА 31 ЧХ  опрос не запустился"); }));

                    onStart(null, null);
                }


                return;
            }

            // Stop path: results are reset to the sentinel, the worker is stopped, digital
            // auto-reporting is turned off, and meter, generator and ADC1 are stopped.
            Dispatcher.BeginInvoke(new Action(() =>
           {
               SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, "ЧХ  стоп");
           }));

            dIzm_Zatuch = dIzm_Out = dIzm_In = dUout = dFtek = double.MinValue;
            ___Button___Старт_.Content = "Старт";


            iStep = 0;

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

            // Reapplies the remembered D1/D2 checkbox state; any value other than 1–3 falls back
            // to state 1.
            switch (bSost)
            {
                case 1: rb_сост1_Checked(null,null);  break;
                case 2: rb_сост2_Checked(null,null);  break;
                case 3: rb_сост3_Checked(null,null);  break;
                default: rb_сост1_Checked(null,null);  break;
            }
            ___AutoMashtab__Click(null, null);
        }
            #region ================================
        private void onPredelU(){}
            private void onPredelU(object sender, RoutedEventArgs e){}
        
            private void onRin(object sender, SelectionChangedEventArgs e) { }

        bool boFirstPoint= true;
        /// <summary>
        /// Worker loop. After a 1.5 s delay it triggers the first capture. It then waits until
        /// ReceiveMsg sets boReadySend_Gen with no read pending, advances iStep, reads the next
        /// frequency, sets the generator and requests the next capture. The generator and capture
        /// calls run on the UI thread through Dispatcher.Invoke.
        /// </summary>
        public void Do()
        {
            #region Переменные

            double sec = 10;
            startTime_ = DateTime.Now;


            double sec3 = 1.5;
            boFirstPoint = true;


            #endregion


            #region Цикл
            while (!boStop)
            {
                // Idles in 20 ms slices while the run is being set up or a prompt is open.
                if (_boStart_ == false)
                {
                    proc.ThreadSleep(20, 50, false);
                    proc.DoEvents(true);
                    continue;
                }


                TimeSpan fp = DateTime.Now - startTime_;
                // If no reply clears the pending read within 10 s, the step is released anyway and
                // the next frequency is set without a result for this one.
                if (((fp.TotalMilliseconds / 1000.0) > sec) && !boFirstPoint)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                // First point: one capture at the frequency already set by onStart, 1.5 s after
                // start.
                if (boFirstPoint && (fp.TotalMilliseconds / 1000.0) > sec3)
                {
                    boFirstPoint = false;


                    Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;
                        SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, string.Format("запрос на накопление данных оссцил F={0} Гц", dFtek));
                        ShotOscilADC1();
                        ++ui32_GenSend;
                        ++ui32_MultSendGet;//2

                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }));

                    boFirstPoint = false;
                }
                else
                    if (boReadySend_Gen == false)
                    {
                        proc.ThreadSleep(40, 50, false);

                        continue;
                    }
                    else
                        if (boReadyRead_Ampl == false)//на выход тока
                        {
                            Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            // iStep 1 becomes 2, which reads Param11. Each
                                                            // frequency in Param10..Param18 is thus used once,
                                                            // in order.
                                                            if (iStep > 0) iStep++;

                                                            bool bok = false;
                                                            double freq = double.NaN;

                                                            switch (iStep)
                                                            {
                                                                case 1: bok = GetFreq(Param10, out freq); break;
                                                                case 2: bok = GetFreq(Param11, out freq); break;
                                                                case 3: bok = GetFreq(Param12, out freq); break;
                                                                case 4: bok = GetFreq(Param13, out freq); break;
                                                                case 5: bok = GetFreq(Param14, out freq); break;
                                                                case 6: bok = GetFreq(Param15, out freq); break;
                                                                case 7: bok = GetFreq(Param16, out freq); break;
                                                                case 8: bok = GetFreq(Param17, out freq); break;
                                                                case 9: bok = GetFreq(Param18, out freq); break;
                                                            }

                                                            // After step 9 the increment gives 10, which has no
                                                            // case, so bok stays false and the run stops. The
                                                            // same happens when a Param slot is missing or
                                                            // unparsable.
                                                            if (bok)
                                                                dFtek = freq;
                                                            else //вдруг переменной нет
                                                            {
                                                                onStart(null, null);
                                                                boStop = true;
                                                                return;
                                                            }

                                                            boReadySend_Gen = false;

                                                            // Frequencies outside the generator limits or a step
                                                            // past iStepMax also end the run.
                                                            if (dFtek > Fmax || dFtek < Fmin || iStep > iStepMax)
                                                            {
                                                                onStart(null, null);
                                                                boStop = true;
                                                                return;
                                                            }

                                                            // Retunes the running generator to the new frequency
                                                            // at the current dUout.
                                                            Out_U_F1_Out1(dFtek, dUout, 0);                                                                
                                      
                                                            boReadySend_Gen = false;

                                                            SendMsg((Int64)MessageType.MessageViewer, (Int64)MessageViewer.DebugMsg, string.Format("запрос на накопление данных оссцил F={0} Гц ", dFtek));
                                                            ShotOscilADC1();
                                                            ++ui32_GenSend;
                                                            ++ui32_MultSendGet;//2

                                                            boReadyRead_Ampl = true;
                                                            startTime_ = DateTime.Now;
                                                        })
                                                        );
                        }
            }
            #endregion
        }
        /// <summary>
        /// Parses a Param string with proc.DoubleTryParse; null or unparsable text gives NaN and
        /// false.
        /// </summary>
        private bool GetFreq(string param, out double freq)
        {
            double d;
            if (param != null && proc.DoubleTryParse(param, out d, System.Globalization.NumberStyles.Number))
            {
                freq = d;
                return true;
            }
            freq = double.NaN;
            return false;
        }
        /// <summary>
        /// Sets boStop so the loop exits, waits up to 100 ms for the thread and then aborts it.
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

        // помечаем на остановку 
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }
        #endregion
        #endregion

        void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            
        }
        #region сохранение
        /// <summary>
        /// Asks for a graph file, starting from the last used path if one is stored
        /// (proc.GetReesterData slot 2) or from the program folder under Personal. It loads the
        /// file, refreshes the range labels and resets the axes unless manual limits are set.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            #region Каталог файла
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;

            // Collapses doubled backslashes that can appear when MainDir is appended to the folder
            // path.
            path = path.Replace(@"\\", @"\");

            string filename = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;

            string fullname = ((string)proc.GetReesterData(2, ""));

            if (!string.IsNullOrEmpty(fullname))
            {
                string strbuf = proc.GetFileName(fullname);
                if (!string.IsNullOrEmpty(strbuf))
                    filename = strbuf;

                strbuf = proc.GetDirectoryName(fullname);
                if (!string.IsNullOrEmpty(strbuf))
                    path = strbuf;
            }

            var Dialog = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = filename,
                InitialDirectory = path
            };

            #endregion

            // Show save file dialog box
            System.Windows.Forms.DialogResult result = Dialog.ShowDialog();

            // Process save file dialog box results 
            if (result == System.Windows.Forms.DialogResult.OK && Dialog.FileName != "")
            {
                // The chosen path is stored back in slot 2 so the next dialog opens there.
                proc.SetReesterData(2, Dialog.FileName, "");

                LoadXmlFileGraph(Dialog.FileName);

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

        /// <summary>
        /// Asks for a target file whose default name carries the current day, month and year, not
        /// zero-padded. It then writes the window settings and curves with SaveXmlFileGraph.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            #region Каталог файла

            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;

            path = path.Replace(@"\\", @"\");

            string fullname = ((string)proc.GetReesterData(2, ""));
            if (!string.IsNullOrEmpty(fullname))
            {
                string strbuf = proc.GetDirectoryName(fullname);
                if (!string.IsNullOrEmpty(strbuf))
                    path = strbuf;
            }

            proc.CheckCreateDirectory(path);

            var now = DateTime.Now;
            Int32 year = now.Year;
            Int32 month = now.Month;
            Int32 day = now.Day;

            var Dialog = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = path
            };


            #endregion

            // Show save file dialog box
            System.Windows.Forms.DialogResult result = Dialog.ShowDialog();

            // Process save file dialog box results 
            if (result != System.Windows.Forms.DialogResult.OK || Dialog.FileName == "") return;

            proc.SetReesterData(2, Dialog.FileName, "");
            SaveXmlFileGraph(Dialog.FileName);
        }

        /// <summary>
        /// Writes an indented UTF-8 document: an Info element with time and assembly version, the
        /// base-class parameters, then a Parametrs element holding axis limits, instrument pair,
        /// generator, meter range and the graph control's own data. Returns false and shows the
        /// error when writing throws.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile)) return false;

            bool ret = true;

            try
            {
                XmlTextWriter myXmlTextWriter = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8) { Formatting = Formatting.Indented };

                myXmlTextWriter.WriteStartDocument();

                myXmlTextWriter.WriteStartElement("RETOM-HF64");

                myXmlTextWriter.WriteStartElement("Info");
                // Round-trip time format keeps the time zone kind.
                myXmlTextWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // The assembly version is compared on load to warn about files from another build.
                myXmlTextWriter.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                myXmlTextWriter.WriteEndElement();


                WriteParametrs_RETOM(myXmlTextWriter);
                myXmlTextWriter.WriteStartElement("Parametrs");
                // Values use the invariant culture so LoadXmlFileGraph can parse them back with
                // Ci.
                myXmlTextWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                myXmlTextWriter.WriteStartElement("Window_Graph_MinX");
                myXmlTextWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteStartElement("Window_Graph_MinY");
                myXmlTextWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteStartElement("Window_Graph_MaxX");
                myXmlTextWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteStartElement("Window_Graph_MaxY");
                myXmlTextWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Пара приборов");

                myXmlTextWriter.WriteStartElement("Pribors");
                myXmlTextWriter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                myXmlTextWriter.WriteEndElement();



                myXmlTextWriter.WriteComment("Данные генератора");
                myXmlTextWriter.WriteStartElement("Generator");
                myXmlTextWriter.WriteAttributeString("F1", dF1.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("F2", dF2.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("U", dUout.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Данные измерителя");
                myXmlTextWriter.WriteStartElement("Izmeritel");
                myXmlTextWriter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Данные графиков");
                myXmlTextWriter.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(myXmlTextWriter);
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteEndElement(); // Parametrs


                myXmlTextWriter.WriteEndElement(); // RETOM-HF64
                myXmlTextWriter.WriteEndDocument();
                myXmlTextWriter.Flush();
                myXmlTextWriter.Close();//закрыть в самом конце
            }
            catch (Exception e)
            {
                Console.WriteLine("запись графика АЧХ  " + e.ToString());
                ret = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            return ret;
        }

        /// <summary>
        /// Reads the settings with a flat scan that matches element names at any depth, so nesting
        /// order is not checked. It then lets the graph control read the same file for its curves.
        /// Returns false on a missing file, a declined version prompt or an exception.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;

            bool ret = true;

            try
            {
                // DTDs are ignored and no resolver is set, so the reader does not fetch external
                // resources.
                XmlTextReader r = new XmlTextReader(xmlfile) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                double d;
                int i;

                while (!r.EOF)
                {
                    // Read the next node. 
                    r.Read();
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        bool boBuf = false;

                        switch (r.Name)
                        {
                            case "Info":
                                string strVer = r.GetAttribute("SoftwareVersion");
                                // A different or missing version asks whether to continue, and
                                // answering No aborts without applying the rest.
                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != strVer)
                                {
                                    if (MessageBoxEx.Show(
                                        "Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                        "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                    {
                                        r.Close();
                                        return false;
                                    }
                                }
                                break;
                            case "Parametrs":
                                boBuf = false;
                                bool.TryParse(r.GetAttribute("Type_Graph"), out boBuf);

                                boBuf = false;
                                // A missing or unparsable attribute keeps the current setting; the
                                // same rule holds for every attribute below.
                                if (!bool.TryParse(r.GetAttribute("Graph_Nalogenie"), out boBuf))
                                    break;
                                else
                                    cb3Graph = boBuf;

                                break;
                            case "Window_Graph_MinX":
                                // Values go through the normal setters, so the UI and the graph
                                // control's limits update as they are read.
                                if (Double.TryParse(r.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dXmin = d;

                                boBuf = false;
                                if (!bool.TryParse(r.GetAttribute("Used"), out boBuf))
                                    break;
                                else
                                    cbXmin = boBuf;

                                break;
                            case "Window_Graph_MinY":
                                if (Double.TryParse(r.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dYmin = d;

                                boBuf = false;
                                if (!bool.TryParse(r.GetAttribute("Used"), out boBuf))
                                    break;
                                else
                                    cbYmin = boBuf;

                                break;
                            case "Window_Graph_MaxX":
                                if (Double.TryParse(r.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dXmax = d;

                                boBuf = false;
                                if (!bool.TryParse(r.GetAttribute("Used"), out boBuf))
                                    break;
                                else
                                    cbXmax = boBuf;

                                break;
                            case "Window_Graph_MaxY":
                                if (Double.TryParse(r.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dYmax = d;

                                boBuf = false;
                                if (!bool.TryParse(r.GetAttribute("Used"), out boBuf))
                                    break;
                                else
                                    cbYmax = boBuf;

                                break;

                            case "Generator":
                                if (Double.TryParse(r.GetAttribute("F1"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dF1 = d;
                                if (Double.TryParse(r.GetAttribute("F2"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dF2 = d;
                                if (Double.TryParse(r.GetAttribute("Fstep"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    deltaF = d;
                                if (Double.TryParse(r.GetAttribute("U"), System.Globalization.NumberStyles.Number, Ci, out d))
                                    dUout = d;
                                break;
                            case "Izmeritel":
                                // The parsed int is narrowed to byte, keeping only its low eight
                                // bits, and assigning it runs the iPredelU setter.
                                if (Int32.TryParse(r.GetAttribute("Predel"), System.Globalization.NumberStyles.Integer, Ci, out i))
                                    iPredelU = (byte)i;

                                break;

                            case "Pribors":
                                if (Int32.TryParse(r.GetAttribute("In"), System.Globalization.NumberStyles.Integer, Ci, out i))
                                    iCheckPribor = (byte)i;
                                break;

                            case "Data_Graph_":
                                int count = 0;

                                if (Int32.TryParse(r.GetAttribute("Count_Graph"), System.Globalization.NumberStyles.Integer, Ci, out i))
                                    count = i;

                                // Without Count_Graph it holds the graph control's own copy, which the control reads after this loop.
                                if (count < 1) { r.Skip(); break; }

                                // Moves to the next element or end tag, leaving that node for the
                                // outer loop.
                                while (r.Read())
                                {
                                    if (r.NodeType == XmlNodeType.EndElement || r.NodeType == XmlNodeType.Element)
                                        break;
                                }
                                break;

                        }
                    }
                }
                r.Close();
                // The graph control reopens the file and reads its own data section.
                ret = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception e)
            {
                Console.WriteLine("загрузка графика АЧХ  " + e.ToString());
                ret = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return ret;
        }
        #endregion

        #region Пределы
        /// <summary>
        /// Sets range-button captions and visibility for the instrument pair. Pairs 0, 2 and 4 show
        /// both buttons (3 В/300 В, 100 мА/1 А, 1 В/100 В), pairs 1 and 3 hide them, and other
        /// values leave them unchanged.
        /// </summary>
        void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    LoPredel.IsEnabled =
                    HiPredel.IsEnabled = true;
                    LoPredel.Visibility = 
                    HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;
                case 2:
                    LoPredel.IsEnabled = true;
                    HiPredel.IsEnabled = true;
                    LoPredel.Visibility =  
                    HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    LoPredel.IsEnabled = false;
                    HiPredel.IsEnabled = false;
                    LoPredel.Visibility =  
                    HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4:
                    LoPredel.IsEnabled = true;
                    HiPredel.IsEnabled = true;
                    LoPredel.Visibility =  
                    HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    LoPredel.IsEnabled = false;
                    HiPredel.IsEnabled = false;
                    LoPredel.Visibility = 
                    HiPredel.Visibility = Visibility.Collapsed;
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

        #endregion

        void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the graph image to a user-chosen PNG and opens its folder; a null name from the
        /// dialog does nothing.
        /// </summary>
        void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string filename = proc.GetFilename(3, ".png files|*.png", "png", true);
            if (filename != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(filename);
                proc.OpenContainingFolder(filename);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
        
        bool bo3db= false;
        /// <summary>
        /// Each call alternates the annotation line between 3 dB below the curve's maximum and 3 dB
        /// above its minimum. It then recomputes the band through OnAnnotation.
        /// </summary>
        private void _3dB_Click(double M)
        {
            bo3db = !bo3db;
            if (oxypGraph_AFC != null)
            {
                if (oxypGraph_AFC.AssertGraph(0))
                {
                    try
                    {
                        double Min = 0;
                        double Max = 0;
                        OxyPlot.Series.LineSeries line = (LineSeries)oxypGraph_AFC.GetSeries(0);
                        foreach (var l in oxypGraph_AFC.mm.Model.Series)
                        {
                            line = (LineSeries)l;
                            if (line.Points.Count > 0 && line.Title != string.Empty)
                                break;
                        }

                        if (line.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            // Scans the active curve for its extreme Y values.
                            Max = Min = line.Points[0].Y;
                            for (int i = 1; i < line.Points.Count; i++)
                            {
                                if (line.Points[i].Y >= Max)
                                    Max = line.Points[i].Y;
                                if (line.Points[i].Y <= Min)
                                    Min = line.Points[i].Y;
                            }

                            double d = 0;
                            // With a maximum of -2 dB the line sits at -5; on the next call, with
                            // a minimum of -40, at -37.
                            if (bo3db)
                                d = Max - 3;
                            else
                                d = Min + 3;

                            (oxypGraph_AFC.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y = d;
                            // The format string adds the axis title as literal text, e.g. "-5.00
                            // дБ".
                            oxypGraph_AFC.mm.Model.Annotations[0].Text = (oxypGraph_AFC.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));  // "0.00 дБ";

                            OnAnnotation(null, null);

                            oxypGraph_AFC.oxypGraph.RefreshPlot(false);

                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);

        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }
        #region расчеты
        /// <summary>
        /// Maps any carrier value other than 88 to 108.
        /// </summary>
        private short Checkfнес(int fнес_)
        {
            return (short)((fнес_ == 88) ? fнес_ : 108);
        }

        /// <summary>
        /// Loads a stored check. Param5 gives fнес, the fixed frequency list goes into
        /// Param10..Param18, and saved points are restored into graphs 1 and 2 before the axes
        /// return to autoscale.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            short f;
            // A missing or non-integer Param5 gives 108.
            _fнес = (short)(short.TryParse(Param5, NumberStyles.Integer, CultureInfo.InvariantCulture, out f) ? f : 108);

            _fнес = Checkfнес(_fнес);
            cbfнес.SelectedIndex = _fнес == 88 ? 0 : 1;


            // Re-reads fнес from the combo index just set, so 88 stays 88 and everything else
            // becomes 108.
            fнес_SelectionChanged(null, null);

            #region опорные группы

            // Nine sweep frequencies in Hz, used in order by Do for steps 1–9. They replace
            // whatever the loaded data had in these slots.
            Param10 = "2900";
            Param11 = "2940";
            Param12 = "2980";
            Param13 = "3060";
            Param14 = "3120";
            Param15 = "3180";
            Param16 = "3260";
            Param17 = "3300";
            Param18 = "3340";

            SetNorma();
            Set_F(false);
            #endregion

            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();

            SetTitleActiveGraph(bNumberActiveGraph, "ЧХ Ф3.12");

            // Only the entry whose byNumberProv matches NumProverka is restored.
            if (Data != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                ListParamProverka LP = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (LP != null && LP.CollectionPoints != null)
                {
                    foreach (var p in LP.CollectionPoints)
                    {
                        oxypGraph_AFC.AddPointToGraph(1, p.X, p.Y);
                    }
                }
                if (LP != null && LP.CollectionPoints2 != null)
                {
                    foreach (var p in LP.CollectionPoints2)
                    {
                        oxypGraph_AFC.AddPointToGraph(2, p.X, p.Y);
                    }
                }
            }

            if (oxypGraph_AFC.mm.Model.Axes != null)
            {
                if (oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
                }
            }
            if (oxypGraph_AFC.oxypGraph.ActualModel != null)
                oxypGraph_AFC.oxypGraph.ResetAllAxes();

            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

            /// <summary>
            /// Chooses the norm texts for Param6/Param7 by dFprm band. Upper limits are exclusive,
            /// so 300000 falls in the "18...22 кГц" band. Values of 400000 and above use the last
            /// band.
            /// </summary>
            void SetNorma()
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
        /// Writes fнес into Param5 and copies series 0 to ParamPoints and series 1 to ParamPoints2
        /// before the base class packs the result. A failure while reading the series is swallowed
        /// and leaves the collections cleared.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            _fнес = Checkfнес(_fнес);
            Param5 = _fнес.ToString();

            if (ParamPoints != null)
                ParamPoints.Clear();
            else
                ParamPoints = new System.Collections.ObjectModel.ObservableCollection<Point>();

            if (oxypGraph_AFC != null)
            {
                if (oxypGraph_AFC.AssertGraph(0))
                {
                    try
                    {
                        // сохраняем  только билижайший график
                        OxyPlot.Series.LineSeries line = (LineSeries)oxypGraph_AFC.GetSeries(0);
                        if (line.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            ParamPoints = new System.Collections.ObjectModel.ObservableCollection<Point>();
                            foreach (var t in line.Points)
                                ParamPoints.Add(new Point(t.X, t.Y));
                        }

                        // Series 1 is read without a check that it exists; a failure here is
                        // caught below.
                        line = (LineSeries)oxypGraph_AFC.GetSeries(1);

                        if (ParamPoints2 != null)
                            ParamPoints2.Clear();
                        else
                            ParamPoints2 = new System.Collections.ObjectModel.ObservableCollection<Point>();

                        if (line.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                        {
                            ParamPoints2 = new System.Collections.ObjectModel.ObservableCollection<Point>();
                            foreach (var t in line.Points)
                                ParamPoints2.Add(new Point(t.X, t.Y));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return base.GetParam();
        }

        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        #endregion

        /// <summary>
        /// States 1 and 2 both check D1 and D2, and state 3 unchecks only D1. Before the controls
        /// exist, the boD1/boD2 properties receive the values instead.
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

        public short fнес { get; set; }
        public short _fнес { get; set; }

        /// <summary>
        /// Index 0 selects 88 and any other index, including no selection, selects 108.
        /// </summary>
        private void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);
        }
    }
}
