/*
 * Runs a WPF check that drives the instrument's generator and two measuring inputs. It steps the
 * generator level until discrete input D1 changes state, then records the attenuation at a series
 * of target values, plots the results and stores them in Param fields, XML files or a PNG. onStart
 * resets the state, starts the generator, both inputs and discrete-input reports, and launches the
 * Do worker thread. Do sends each new level and asks both inputs for a reading. ReceiveMsg
 * collects the two readings and, once both are positive, raises message 100000/105, which runs
 * ProcessStep, a step machine keyed on iStep. The flags boReadySend_Gen, boReadyRead_Ampl and
 * _boStart_ pass control between the worker, the receive path and the operator prompts.
 */
namespace R64_PVZL {
    using DrvRetHF64;
    using OxyPlot;
    using proc_func_const;
    using R64_PVZL.Properties;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Xml;
    using System.Xml.Serialization;
    public partial class check_31 : CheckMain, IComponentConnector {
        /// <summary>
        /// Allocates the arrays behind _Param (300 entries) and _ParamGraph (5 entries) before the
        /// XAML is loaded, then uses this window's spButton as sbRetomHFConnect.
        /// </summary>
        public check_31() {
            this._Param = new string[300];
            this._ParamGraph = new string[5];
            this.InitializeComponent();
            this.sbRetomHFConnect = this.spButton;
        }

        /// <summary>
        /// Many of the assignments below overwrite one another. The values that hold afterwards are
        /// dFprm 285000, and through its setter dF1 255000 and dF2 315000, plus deltaF 1000, with
        /// dUout, dFtek, dIzm_In and dIzm_Out at double.MinValue. iCheckPribor 3 makes
        /// SetTextForPredel hide the range buttons.
        /// </summary>
        public check_31(proc_func_const.GroupMediator Mediator) : this() {
            this.SetMediator(Mediator);
            this.iCheckPribor = 3;
            this.oxypGraph_AFC.ReesterTypeRecord = 3;
            this.iPredelU = 2;
            this.cb3Graph = true;
            // double.MinValue marks a value as not measured yet; later code tests for it with
            // comparisons against double.MinValue / 2.
            this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = this.dIzm_Zatuch = this.dIzm_Out = this.dIzm_In = double.MinValue;
            this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = this.dIzm_Zatuch = this.dUувч = this.dUпч = this.dUвых = this.dUчувст = double.MinValue;
            this.dR1 = 75;
            this.dR2 = 75;
            this.dF1 = (double)0;
            this.dF2 = (double)120;
            this.deltaF = (double)1;
            this.dUout = 0.5;
            this.dF1 = (double)0;
            this.dF2 = (double)120;
            this.deltaF = (double)1;
            this.dUout = (double)1;
            this.dF1 = (double)210000;
            this.dF2 = (double)10000;
            this.deltaF = (double)1000;
            this.dUout = this.dIzm_Out = this.dIzm_In = double.MinValue;
            this.dF1 = (double)0;
            this.dF2 = (double)120;
            this.deltaF = (double)1;
            this.dUout = (double)0;
            this.dXmin = 0;
            this.dXmax = (double)120;
            this.dYmin = 0;
            this.dYmax = (double)120;
            // dTpause is static, so this sets the same value, iCountPoints (15), for every
            // instance.
            check_31.dTpause = iCountPoints;
            this.dF1 = (double)0;
            this.dF2 = (double)120;
            this.deltaF = (double)1;
            this.dUout = this.dFtek = double.MinValue;
            // Going through the dFprm setter also runs CheckErrorsParam and Set_F(false), so the
            // dF1/dF2 window is derived from this frequency right here.
            this.dFprm = ((double)(285000));
            this.InitializeComponent();
            // Selects discrete-input state 1: both inD1 and inD2 become checked and bSost becomes
            // 1. onStart later reads these checkboxes to decide which D1 value counts as flipped.
            this.rb_сост1_Checked(null, null);
            this.dFprm = ((double)(285000));
            // For 285000 Hz SetNorma falls into the below-300000 band, so Param6 becomes "9...11
            // кГц" and Param7 "120,5...300 кГц". It also resets dStepF to 1000.
            this.SetNorma();
            this.Set_F(false);
            this.deltaF = (double)1000;
            this.dUout = this.dFtek = this.dIzm_Out = this.dIzm_In = double.MinValue;

            // The axes are touched only when the graph control confirms they exist. Axes[0] is
            // used as the Y axis and Axes[1] as the X axis throughout. NaN limits let OxyPlot
            // scale each axis automatically.
            if (this.oxypGraph_AFC.AssertAxes()) {
                this.SetTitleActiveGraph(this.bNumberActiveGraph, "ампл.хар-ка");
                Axis axisy = oxypGraph_AFC.mm.Model.Axes[0];
                axisy.Title = "дБ";
                axisy.Maximum = double.NaN;
                axisy.Minimum = double.NaN;
                Axis axisx = oxypGraph_AFC.mm.Model.Axes[1];
                axisx.Title = "дБ";
                axisx.Maximum = double.NaN;
                axisx.Minimum = double.NaN;
            }

            // Band changes reported by the graph model are routed to OnPolosa, whose body is
            // empty.
            oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
            
        }

        /// <summary>
        /// Derives the sweep window as dFprm ± 30000 Hz; for example, 285000 gives dF1 255000 and
        /// dF2 315000. With bo true it also stores dFprm as text in Param5. The dFprm setter calls
        /// this with false, so the window follows every change of the frequency.
        /// </summary>
        private void Set_F(bool bo = true) {
            if (bo) {
                this.Param5 = this.dFprm.ToString();
            }
            this.dF1 = (dFprm - 30000);
            this.dF2 = (dFprm + 30000);
        }

        /// <summary>
        /// Renders the graph to a 735×377 PNG with a GUID name in a temp subfolder, reads the file
        /// back and stores it as Base64 text in ParamGraph1. ParamGraph1 is cleared first, so it
        /// stays empty whenever rendering, reading or encoding fails. Every exception is written to
        /// the console and none reaches the caller.
        /// </summary>
        public void SavePicture() {
            string str;
            string temp_directory;
            try {
                ParamGraph1 = string.Empty;
                // If the "temp" variable is unset, string concatenation treats the null as empty,
                // and the path becomes relative to the working directory.
                temp_directory = Environment.GetEnvironmentVariable("temp") + "\\examplevendor\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(temp_directory);
                // The loop only goes on to another GUID while the generated name already exists.
                // The first unused name is rendered, and the break at the end of that branch
                // leaves the loop whether or not the save produced a file.
                for (int i = 0;  i < 10;  ++i) {
                    str = System.IO.Path.ChangeExtension(temp_directory + Guid.NewGuid(), "png");
                    if (!File.Exists(str)) {
                        oxypGraph_AFC.oxypGraph.SaveBitmap(str, 735, 377);
                        if (File.Exists(str)) {
                            byte[] buffer2;
                            try {
                                // The whole file is read into a buffer sized from the stream
                                // length with a single Read call.
                                FileStream stream = new FileStream(str, FileMode.Open, FileAccess.Read);
                                buffer2 = new byte[stream.Length];
                                stream.Read(buffer2, 0, (int)stream.Length);
                                stream.Close();
                            } catch (Exception exception) {
                                Console.WriteLine(exception.Message);
                                break;
                            }
                            // An empty file leaves ParamGraph1 empty and ends the attempt.
                            if (buffer2.Length < 1) {
                                break;
                            }
                            try {
                                string base64String = Convert.ToBase64String(buffer2, 0, buffer2.Length);
                                ParamGraph1 = base64String;
                            } catch (ArgumentNullException) {
                                Console.WriteLine("Binary data array is null.");
                                break;
                            }
                        }
                        break;
                    }
                }
            } catch (Exception error) {
                Console.WriteLine("Ошибка записи picture в Data {0}", error);
            }
        }

        /// <summary>
        /// The picture is captured before the window closes, while the graph is still laid out.
        /// DialogResult and the base Result are then both set to true.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e) {
            this.SavePicture();
            this.DialogResult = base.Result = true;
            base.Close();
        }

        /// <summary>
        /// Setting the frequency refreshes tbFprm, runs CheckErrorsParam and recomputes dF1/dF2
        /// through Set_F(false). Those two setters each refresh their own box and run
        /// CheckErrorsParam again, so one assignment validates three times.
        /// </summary>
        public double dFprm {
            get {
                return this._dFprm_;
            }
            set {
                this._dFprm_ = value;
                proc.UpdateDataFrameworkElement(this.tbFprm);
                this.CheckErrorsParam();
                this.Set_F(false);
            }
        }

        /// <summary>
        /// The load resistances only store the value and refresh their text box; no validation
        /// runs.
        /// </summary>
        public double dR1 {
            get {
                return this._dR1_;
            }
            set {
                this._dR1_ = value;
                UpdateDataFrameworkElement(this.tbR1);
            }
        }

        public double dR2 {
            get {
                return this._dR2_;
            }
            set {
                this._dR2_ = value;
                UpdateDataFrameworkElement(this.tbR2);
            }
        }

        /// <summary>
        /// Lower edge of the sweep window. Set directly, by Set_F, or from the Generator element of
        /// a graph file, and always re-validated through CheckErrorsParam.
        /// </summary>
        public double dF1 {
            get {
                return this._dF1_;
            }
            set {
                this._dF1_ = value;
                proc.UpdateDataFrameworkElement(this.tbF1);
                this.CheckErrorsParam();
            }
        }

        public double dF2 {
            get {
                return this._dF2_;
            }
            set {
                this._dF2_ = value;
                proc.UpdateDataFrameworkElement(this.tbF2);
                this.CheckErrorsParam();
            }
        }

        /// <summary>
        /// The frequency step is bound to the tbdeltaU box and, unlike the other generator values,
        /// does not run CheckErrorsParam. onStart ends up setting it to dStepF.
        /// </summary>
        public double deltaF {
            get {
                return this._deltaF_;
            }
            set {
                this._deltaF_ = value;
                proc.UpdateDataFrameworkElement(this.tbdeltaU);
            }
        }

        /// <summary>
        /// Generator output level, stored in _dU_. Every step change in ProcessStep goes through
        /// here, so each step refreshes tbUout and re-validates. Do checks this value against
        /// Umin/Umax before sending it to the generator.
        /// </summary>
        public double dUout {
            get {
                return this._dU_;
            }
            set {
                this._dU_ = value;
                proc.UpdateDataFrameworkElement(this.tbUout);
                this.CheckErrorsParam();
            }
        }

        /// <summary>
        /// Level of input 1 at the moment D1 flipped in step 4. It is a plain store with no UI
        /// refresh, and it stays at double.MinValue until found. ProcessStep derives dIzm_Zatuch
        /// only once this value is above double.MinValue / 2.
        /// </summary>
        public double dUчувст {
            get {
                return this._dUчувст_;
            }
            set {
                this._dUчувст_ = value;
            }
        }

        /// <summary>
        /// Input 1 reading captured in step 5 after the operator reconnects the meter. Step 9
        /// divides by it to get the attenuation plotted on graph 1.
        /// </summary>
        public double dUувч {
            get {
                return this._dUувч_;
            }
            set {
                this._dUувч_ = value;
            }
        }

        /// <summary>
        /// Input 1 reading captured in step 6. Step 10 divides by it to get the attenuation plotted
        /// on graph 2.
        /// </summary>
        public double dUпч {
            get {
                return this._dUпч_;
            }
            set {
                this._dUпч_ = value;
            }
        }

        /// <summary>
        /// Takes the same value as dUчувст in step 4 and is reported through Param3 by GetParam.
        /// </summary>
        public double dUвых {
            get {
                return this._dUвых_;
            }
            set {
                this._dUвых_ = value;
            }
        }

        /// <summary>
        /// Latest reading of measuring input 1, or -101234 when the report carried no usable value.
        /// </summary>
        public double dIzm_In {
            get {
                return this._dIzm_In_;
            }
            set {
                this._dIzm_In_ = value;
                proc.UpdateDataFrameworkElement(this.tbIzm_In);
            }
        }

        /// <summary>
        /// Latest reading of measuring input 2; ProcessStep compares it with dUчувст from step 7
        /// on.
        /// </summary>
        public double dIzm_Out {
            get {
                return this._dIzm_Out_;
            }
            set {
                this._dIzm_Out_ = value;
                proc.UpdateDataFrameworkElement(this.tbIzm_Out);
            }
        }

        /// <summary>
        /// Attenuation in dB. ProcessStep recomputes it from step 7 on, and OnAnnotation sets it
        /// from the curve point at dFprm.
        /// </summary>
        public double dIzm_Zatuch {
            get {
                return this._dIzm_Zatuch_;
            }
            set {
                this._dIzm_Zatuch_ = value;
                proc.UpdateDataFrameworkElement(this.tbIzm_Zatuch);
            }
        }

        /// <summary>
        /// Frequency sent to the generator. onStart sets it to dFprm, and nothing in the stepping
        /// changes it afterwards.
        /// </summary>
        public double dFtek {
            get {
                return this._dFtek_;
            }
            set {
                this._dFtek_ = value;
                proc.UpdateDataFrameworkElement(this.tbFtek);
            }
        }

        /// <summary>
        /// Band edges and width are written by OnAnnotation and reset to double.MinValue by
        /// onStart; these are plain stores with no UI refresh.
        /// </summary>
        public double dFpolosa_Central {
            get {
                return this._dFpolosa_Central;
            }
            set {
                this._dFpolosa_Central = value;
            }
        }

        public double dFpolosa_Left {
            get {
                return this._dFpolosa_Left;
            }
            set {
                this._dFpolosa_Left = value;
            }
        }

        public double dFpolosa_Right {
            get {
                return this._dFpolosa_Right;
            }
            set {
                this._dFpolosa_Right = value;
            }
        }

        public double dFpolosa {
            get {
                return this._dFpolosa_;
            }
            set {
                this._dFpolosa_ = value;
            }
        }

        /// <summary>
        /// The setter calls the parameterless onPredelU, whose body is empty, so it effectively
        /// only stores the byte.
        /// </summary>
        public Byte iPredelU {
            get {
                return this._iPredelU;
            }
            set {
                this._iPredelU = value;
                this.onPredelU();
            }
        }

        /// <summary>
        /// Static, so the value is shared across all instances of this window.
        /// </summary>
        public static double dTpause
        {
            get;
            set;
        }

        /// <summary>
        /// Chooses in onStart whether only graphs 1 and 2 are cleared (true) or all graphs (false).
        /// It is saved and loaded as the Graph_Nalogenie attribute.
        /// </summary>
        public bool cb3Graph {
            get {
                return this._cb3Graph;
            }
            set {
                this._cb3Graph = value;
                proc.UpdateDataFrameworkElement(this.cb_Nalogenie);
            }
        }

        /// <summary>
        /// The backing field is static, so axis limits carry over to the next instance of this
        /// window. Each value is forwarded to the graph control, with a null check for calls made
        /// before the control exists.
        /// </summary>
        public double dXmin {
            get {
                return _dXmin;
            }
            set {
                _dXmin = value;
                if (oxypGraph_AFC != null) {
                    oxypGraph_AFC.dXmin = value;
                }
                proc.UpdateDataFrameworkElement(minX);
            }
        }

        public double dXmax {
            get {
                return _dXmax;
            }
            set {
                _dXmax = value;
                if (oxypGraph_AFC != null) {
                    oxypGraph_AFC.dXmax = value;
                }
                proc.UpdateDataFrameworkElement(maxX);
            }
        }

        public double dYmin {
            get {
                return _dYmin;
            }
            set {
                _dYmin = value;
                if (oxypGraph_AFC != null) {
                    oxypGraph_AFC.dYmin = value;
                }
                proc.UpdateDataFrameworkElement(minY);
            }
        }
        
        public double dYmax {
            get {
                return _dYmax;
            }
            set {
                _dYmax = value;
                if (oxypGraph_AFC != null) {
                    oxypGraph_AFC.dYmax = value;
                }
                proc.UpdateDataFrameworkElement(maxY);
            }
        }

        /// <summary>
        /// "Used" flags for the four axis limits. When all four are false, ProcessStep and the file
        /// loader autoscale instead of applying the fixed limits.
        /// </summary>
        public bool cbXmin {
            get {
                return this._cbXmin;
            }
            set {
                this._cbXmin = value;
                proc.UpdateDataFrameworkElement(this.cb_minX);
            }
        }

        public bool cbXmax {
            get {
                return this._cbXmax;
            }
            set {
                this._cbXmax = value;
                proc.UpdateDataFrameworkElement(this.cb_maxX);
            }
        }

        public bool cbYmin {
            get {
                return this._cbYmin;
            }
            set {
                this._cbYmin = value;
                proc.UpdateDataFrameworkElement(this.cb_minY);
            }
        }

        public bool cbYmax {
            get {
                return this._cbYmax;
            }
            set {
                this._cbYmax = value;
                proc.UpdateDataFrameworkElement(this.cb_maxY);
            }
        }

        /// <summary>
        /// Subscribed to PolosasChanged in the constructor; does nothing.
        /// </summary>
        void OnPolosa(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Finds where the curve crosses the horizontal line annotation and derives band edges,
        /// width and centre from the first and last crossing. It also reads the attenuation at the
        /// first point at or above dFprm. Results go to the dFpolosa fields and to Param1–Param4
        /// and Param8. Any exception, such as a non-LineSeries series or annotation, is swallowed
        /// and leaves the values as they were at that point.
        /// </summary>
        void OnAnnotation(object sender, System.EventArgs e) {
            if (oxypGraph_AFC.AssertAxes()) {
                try {
                    // Uses the first series that has points and a non-empty title. When none
                    // qualifies, the loop leaves the last series in the collection selected.
                    LineSeries series = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series s in oxypGraph_AFC.mm.Model.Series) {
                        series = (LineSeries)s;
                        if (series.Points.Count > 0 && series.Title != string.Empty) {
                            break;
                        }
                    }
                    if (series.Points.Count > 0) {
                        if (oxypGraph_AFC.AssertAxes()) {

                            ScreenPoint sp_0 = new ScreenPoint(series.Points[0].X, series.Points[0].Y);
                            if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0) {
                                // The two ends of the annotation line span the X axis's current
                                // visible range at the annotation's Y, which gives the segment
                                // tested against every curve segment.
                                ScreenPoint p0 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                                ScreenPoint p1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);

                                List<ScreenPoint> intersectionPoints = new List<ScreenPoint>();
                                // The double.MinValue reset lets the check below, zatuch <
                                // MinValue/2, mean "not yet found", so only the first qualifying
                                // point is taken.
                                this.zatuch = double.MinValue;
                                for (int i = 1; i < series.Points.Count; i++) {
                                    ScreenPoint sp = new ScreenPoint(series.Points[i].X, series.Points[i].Y);
                                    if (this.zatuch < double.MinValue / 2) {
                                        // For example, with points at 284000 and 285500 and dFprm
                                        // 285000, the Y of the 285500 point becomes zatuch and
                                        // dIzm_Zatuch.
                                        if (series.Points[i].X >= this.dFprm) {
                                            this.zatuch = dIzm_Zatuch = series.Points[i].Y;
                                        }
                                    }
                                    ScreenPoint sp2;
                                    // Each pair of consecutive curve points is tested against the
                                    // annotation segment with proc.Crossing. Hits are collected in
                                    // the order of the series points, which is why the first and
                                    // last hits serve as the left and right edges.
                                    if (proc_func_const.proc.Crossing(sp_0, sp, p0, p1, out sp2)) {
                                        intersectionPoints.Add(sp2);
                                    }
                                    sp_0 = sp;
                                }
                                // Needs at least two crossings. For example, hits at 280000 and
                                // 290000 give a width of 10000 and a centre of 280000 + 5000 =
                                // 285000.
                                if (intersectionPoints.Count > 1) {
                                    this.Param1 = (this.dFpolosa_Left = intersectionPoints[0].X).ToString();
                                    this.Param3 = (this.dFpolosa_Right = intersectionPoints[(int)(intersectionPoints.Count - 1)].X).ToString();
                                    this.Param2 = (this.dFpolosa = (intersectionPoints[(int)(intersectionPoints.Count - 1)].X - intersectionPoints[0].X)).ToString();
                                    this.Param4 = (this.dFpolosa_Central = (this.dFpolosa_Left + (this.dFpolosa / 2))).ToString();
                                    this.Param8 = this.zatuch.ToString();
                                }
                                else {
                                    // With fewer than two crossings the band values go back to the
                                    // not-measured marker and their text is cleared. Param8 is
                                    // left unchanged.
                                    this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = double.MinValue;
                                    this.Param1 = this.Param2 = this.Param3 = this.Param4 = "";
                                }
                            }
                        }
                    }
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Attenuation read off the curve at dFprm by OnAnnotation; onStart resets it and GetParam
        /// reports it in Param8.
        /// </summary>
        protected double zatuch { get; set; }

 
        /// <summary>
        /// Builds a byte in which only the bit chosen by proc.SetBit(…, 1) is set when boOn is
        /// true, or zero otherwise, and sends it with message 90, command 39.
        /// </summary>
        void btnOnOff_K(bool boOn = true)
        {
            Byte byRele = 0;
            if (boOn) {
                byRele = (byte)proc_func_const.proc.SetBit(byRele, 1);
            }
            this.SendMsg(90, 39, byRele);
        }

        /// <summary>
        /// Handles instrument reports. Messages 121 and 180 with command 35 deliver RMS readings of
        /// the two inputs, message 190 with command 44 delivers discrete inputs D1/D2, and
        /// 100000/105 is raised here once both readings are present and hands the pair to
        /// ProcessStep. The base handler always runs first.
        /// </summary>
        public override void ReceiveMsg(
            long message,
            long command = 0,
            object oParam1 = null,
            object oParam2 = null,
            object oParam3 = null,
            object oParam4 = null,
            object oParam5 = null,
            object oParam6 = null) {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // Nothing below runs unless boE is set after the base class has handled the message.
            if (!boE) {
                return;
            }
            // The type code is taken once and is TypeCode.Empty for a null parameter; the cases
            // below branch on it to read either a raw count or a ready value.
            TypeCode tlParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            switch ((int)message) {
            case 121:
                if (command == 35) {// RMS_ADC1 
                    if (!boE)
                    {
                        break;
                    }
                    // -101234 stays when the parameter is null or neither UInt64 nor Double.
                    // Because it fails the dU__ > 0 test, such a report never completes a reading
                    // pair.
                    double dU__ = -101234;
                    if (oParam1 != null)
                    {
                        if (tlParam1 == TypeCode.UInt64)
                        {
                            ulong RMS;

                            RMS = (ulong)oParam1;
                            // A raw count is turned into a level as the square root of count /
                            // DIV_RMS_ADC1; for example, a count of 400 with a divisor of 100
                            // would give sqrt(4) = 2.
                            dU__ = Math.Sqrt((double)RMS / proc_func_const.Constants.DIV_RMS_ADC1);
                        }
                        if (tlParam1 == TypeCode.Double)
                        {
                            dU__ = ((double)oParam1);
                        }
                    }
                    // Dispatcher.Invoke runs the lambda to completion on the UI thread before
                    // returning, so boIzmIn1 is already updated when it is tested below.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        dIzm_In = dU__;
                        RetomHF64_Parameters retomHF64_Parameters = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                        if (retomHF64_Parameters != null && retomHF64_Parameters.ADC1.ParamADC.bPredel != null)
                        {
                            Byte bPredel = (byte)retomHF64_Parameters.ADC1.ParamADC.bPredel;
                            // When CalcPredelAuto reports a new range for input 1, the range is
                            // sent (20/15), the code waits, then sends 20/56 and asks for a fresh
                            // reading (20/45). The return only leaves the lambda, so boIzmIn1
                            // keeps its earlier value and this reading does not count.
                            if (DrvRetHF64.CorrectParam.CalcPredelAuto(20, dU__, ref bPredel, 26, drv))
                            {
                                startTime_ = DateTime.Now;
                                this.SendMsg(20, 15, bPredel);//пределы ADC1
                                proc.ThreadSleep(500, 50, true);
                                this.SendMsg(20, 56, 48u);
                                this.SendMsg(20, 45);
                                return;
                            }
                        }
                        boIzmIn1 = dU__ > 0;
                    }));
                    // Once both inputs have a positive reading, the pair is handed on by calling
                    // this method again with the internal message 100000/105.
                    if (boIzmIn1 && boIzmIn2)
                    {
                        this.ReceiveMsg(100000, 105);
                    }
                }
                break;
            // Mirrors the input 1 case for input 2. The range check uses the just-stored dIzm_Out,
            // and a range change restarts input 2 through StartIn2 before a new reading is
            // requested with 80/45.
            case 180:
                if (command == 35)// RMS_ADC2 
                {
                    if (!boE)
                    {
                        break;
                    }
                    double dU__ = -101234;
                    if (oParam1 != null)
                    {
                        if (tlParam1 == TypeCode.UInt64)
                        {
                            ulong RMS;

                            RMS = (ulong)oParam1;
                            dU__ = Math.Sqrt((double)RMS / proc_func_const.Constants.DIV_RMS_ADC2);
                        }
                        if (tlParam1 == TypeCode.Double)
                        {
                            dU__ = ((double)oParam1);
                        }
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        dIzm_Out = dU__;

                        RetomHF64_Parameters retomHF64_Parameters = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                        if (retomHF64_Parameters != null && retomHF64_Parameters.ADC2.ParamADC.bPredel != null)
                        {
                            Byte bPredel = (byte)retomHF64_Parameters.ADC2.ParamADC.bPredel;
                            if (DrvRetHF64.CorrectParam.CalcPredelAuto(80, dIzm_Out, ref bPredel, 3, drv))
                            {
                                startTime_ = DateTime.Now;
                                this.StartIn2(bPredel, 3, 0, 0, 3, true);
                                proc.ThreadSleep(500, 50, true);
                                this.SendMsg(80, 45);
                                return;
                            }
                        }
                        boIzmIn2 = dU__ > 0;
                    }));
                    if (boIzmIn1 && boIzmIn2)
                    {
                        this.ReceiveMsg(100000, 105);
                    }
                }
                break;
            case 190:
                // Discrete-input reports matter only before step 7; after that the attenuation
                // values drive the steps.
                if (command == 44 && oParam1 != null && iStep < 7)
                {
                    TypeCode tl = Type.GetTypeCode(oParam1.GetType());
                    Byte byD1D2 = 0;
                    switch (tl)
                    {
                        case TypeCode.Byte:
                            byD1D2 = (Byte)oParam1;
                            break;
                        default:
                            break;
                    }
                    // D1 and D2 come from bits 1 and 2 of the report via proc.GetBit. A non-byte
                    // parameter leaves the source byte 0, so both read as whatever GetBit returns
                    // for 0.
                    D1 = (Byte)((byte)proc_func_const.proc.GetBit(byD1D2, 1));
                    D2 = (Byte)((byte)proc_func_const.proc.GetBit(byD1D2, 2));
                    if (boStart_Stop)
                    {

                        Dispatcher.Invoke(new Action(() =>
                        {
                            // boStart_Stop is tested again inside the lambda because the check can
                            // be stopped between queuing and running it.
                            if (boStart_Stop)
                            {
                                this.inD1.IsChecked = (D1 == 1);
                            }
                            if (boStart_Stop)
                            {
                                this.inD2.IsChecked = (D2 == 1);
                            }
                            // In step 1 this counter and ProcessStep's step 1 share iCount (limits
                            // 5 and 3). Whichever path reaches its limit first compares D1 and
                            // either stops the check or moves to step 2.
                            if (iStep == 1)
                            {
                                if (iCount < 5)
                                {
                                    iCount++;
                                }
                                else
                                {
                                    // D1_e is the opposite of the D1 state captured at start.
                                    // Finding it already at the start means the initial state is
                                    // wrong, so flags are cleared and onStart toggles the check
                                    // off.
                                    if (D1 == D1_e)
                                    {
                                        MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                                        boReadySend_Gen = false;
                                        boReadyRead_Ampl = false;
                                        this.onStart(null, null);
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
                break;
            case 100000:
                // Acts only while a reading pair is expected and both halves are present.
                if (command == 105 && boReadyRead_Ampl && boIzmIn1 && boIzmIn2)
                {
                    // From step 5 on only every third pair runs ProcessStep: iCount1 goes 0→1 and
                    // 1→2 without processing, then at 2 it resets and processes. Steps 1–4 process
                    // every pair.
                    if (iCount1 < 2 && iStep > 4)
                    {
                        iCount1++;
                    }
                    else
                    {
                        iCount1 = 0;
                        Dispatcher.Invoke(new Action(this.ProcessStep));
                    }
                    // These lines run after ProcessStep has finished, because Invoke is
                    // synchronous. Every pair therefore ends with both measured flags cleared, the
                    // received counter raised and sending allowed again; a step that paused for a
                    // prompt still holds the worker back through _boStart_.
                    boReadyRead_Ampl = false;
                    ui32_MultGet += 1;// все точки приняты
                    boIzmIn1 = boIzmIn2 = false;
                    boReadySend_Gen = true;
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Advances the measurement one reading pair at a time. Steps 2–4 search for the generator
        /// level at which D1 flips, and steps 5 and 6 take reference readings after operator
        /// prompts. Steps 7–10 then loop over the five targets in N, moving dUout until the
        /// attenuation passes each target and plotting one point on each of graphs 1 and 2. Cases
        /// that return skip the axis update at the end.
        /// </summary>
        private void ProcessStep() {
            // From step 7 on the attenuation is 20·log10(dIzm_Out / dUчувст); for example,
            // dIzm_Out 1.0 with dUчувст 0.1 gives 20 dB. proc.CheckZero is handed 1e-06 for the
            // divisor.
            if (iStep >= 7 && dUчувст > double.MinValue / 2) {
                dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(dUчувст, 1e-06));
            }
            string st = string.Format("на график  затух = {0} дБ, Uизм {2} В, Uвыд = {3} / Uвч {5} В, Uчувст {6}, шаг {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUчувст);
            // Each pass logs its values as a status text through message 10001/1.
            this.SendMsg(10001, 1, st);
            switch (iStep) {
            // Step 1 lets a few more pairs pass (iCount up to 3), then compares D1 with the state
            // expected after switching.
            case 1:
                if (iCount < 3) {
                    iCount++;
                    return;
                }
                if (D1 == D1_e) {
                    MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                    boReadySend_Gen = false;
                    boReadyRead_Ampl = false;
                    this.onStart(null, null);
                    return;
                }
                iStep = 2;
                break;
            // Step 2 raises dUout in coarse steps of UstepK until D1 reaches D1_e; for example,
            // with UstepK 0.35 the levels are 0, 0.35, 0.70 and so on.
            case 2:
                if (D1 == D1_e) {
                    iStep++;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                    return;
                }
                Ustep = UstepK;
                dUout += Ustep;
                break;
            // Step 3 lowers dUout in fine steps of UstepM, a tenth of UstepK, until D1 returns to
            // its starting state D1_b.
            case 3:
                if (D1 == D1_b) {
                    iStep++;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                    return;
                }
                Ustep = -UstepM;
                dUout += Ustep;
                break;
            // Step 4 raises dUout again in fine steps, so the flip point is approached from below
            // with fine resolution before it is recorded.
            case 4:
                if (D1 == D1_e) {
                    Dispatcher.Invoke(new Action(() => {
                        // The input 1 reading at the flip becomes both dUвых and dUчувст.
                        // _boStart_ is false while the prompt is open, which pauses the Do loop
                        // until the operator has moved the meter.
                        dUвых = dUчувст = dIzm_In;
                        this.Param3 = dUчувст.ToString();
                        _boStart_ = false;
                        MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000);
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
            // Step 5 records input 1 at the new connection as dUувч (Param1), then prompts for the
            // next connection.
            case 5:
                Dispatcher.Invoke(new Action(() => {
                    dUувч = dIzm_In;
                    this.Param1 = dIzm_In.ToString();
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000);
                    iStep = 6;
                    _boStart_ = true;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }));
                return;
            // Step 6 records dUпч (Param2), starts the target index at 0 and sets the step to 2.5
            // × UstepM; for example, UstepK 0.35 gives UstepM 0.035 and a step of 0.0875. boFirst
            // is set true only here.
            case 6:
                Dispatcher.Invoke(new Action(() => {
                    iCountN = 0;
                    dUпч = dIzm_In;
                    this.Param2 = dIzm_In.ToString();
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000);
                    Ustep = UstepM * 2.5;
                    iStep++;
                    boFirst = true;
                    _boStart_ = true;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }));
                return;
            // Step 7 compares dIzm_Zatuch with the target N[iCountN]. Below the target it raises
            // dUout by UstepK and clears boFirst. Above it, while boFirst is still true (no raise
            // yet), it keeps lowering. Once a raise has happened, the next reading above the
            // target steps back once and moves to step 8.
            case 7:
                if (dIzm_Zatuch > N[iCountN]) {
                    if (boFirst) {
                        dUout -= Ustep;
                        // A level pushed below -UstepM is reset to 0; for example, 0.05 - 0.0875 =
                        // -0.0375 is below -0.035 and becomes 0.
                        if (dUout < -UstepM) {
                            dUout = 0;
                        }
                    }
                    else {
                        // Because boFirst is set true only in step 6, a later target whose first
                        // reading is already above N[iCountN] goes straight to step 8.
                        boFirst = false;
                        iStep++;
                        dUout -= Ustep;
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                        return;
                    }
                }
                else {
                    boFirst = false;
                    Ustep = UstepK;
                    dUout += Ustep;
                }
                break;
            // Step 8 raises dUout in fine steps until the attenuation exceeds the target again,
            // then prompts for the УВЧ connection and moves to step 9.
            case 8:
                if (dIzm_Zatuch > N[iCountN]) {
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000);
                    _boStart_ = true;
                    iStep++;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                    return;
                }
                Ustep = UstepM;
                dUout += Ustep;
                break;
            // Step 9 plots, on graph 1 at X = target, the attenuation of input 1 relative to
            // dUувч. For example, target 6, dIzm_In 0.5 and dUувч 1.0 give 20·log10(0.5) ≈ -6.02
            // dB.
            case 9:
                Dispatcher.Invoke(new Action(() => {
                    double dZatUvch = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUувч, 1e-06));
                    oxypGraph_AFC.AddPointToGraph(1, N[iCountN], dZatUvch);
                    // The target index selects which of Param10–Param14 receives the value.
                    switch (iCountN) {
                    case 0:
                        this.Param10 = dZatUvch.ToString();
                        break;
                    case 1:
                        this.Param11 = dZatUvch.ToString();
                        break;
                    case 2:
                        this.Param12 = dZatUvch.ToString();
                        break;
                    case 3:
                        this.Param13 = dZatUvch.ToString();
                        break;
                    case 4:
                        this.Param14 = dZatUvch.ToString();
                        break;
                    }
                    st = string.Format("-на график  затух увч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uувч {6} шаг {4}", dZatUvch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                    this.SendMsg(10001, 1, st);
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000);
                    iStep++;
                    _boStart_ = true;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }));
                return;
            // Step 10 does the same against dUпч on graph 2, filling Param15–Param19.
            case 10:
                Dispatcher.Invoke(new Action(() => {
                    double dZatPch = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUпч, 1e-06));
                    oxypGraph_AFC.AddPointToGraph(2, N[iCountN], dZatPch);
                    switch (iCountN) {
                    case 0:
                        this.Param15 = dZatPch.ToString();
                        break;
                    case 1:
                        this.Param16 = dZatPch.ToString();
                        break;
                    case 2:
                        this.Param17 = dZatPch.ToString();
                        break;
                    case 3:
                        this.Param18 = dZatPch.ToString();
                        break;
                    case 4:
                        this.Param19 = dZatPch.ToString();
                        break;
                    }
                    st = string.Format("-на график  затух пч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uпч {6} шаг {4}", dZatPch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUпч);
                    this.SendMsg(10001, 1, st);
                    // After the fifth target (iCountN 4) the step becomes 11 and onStart toggles
                    // the check off.
                    if (iCountN >= 4) {
                        _boStart_ = false;
                        iStep++;
                        boReadySend_Gen = false;
                        boReadyRead_Ampl = false;
                        this.onStart(null, null);
                        return;
                    }
                    // Otherwise the next target is selected and the loop returns to step 7 after
                    // the operator reconnects the meter.
                    iCountN++;
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000);
                    iStep = 7;
                    _boStart_ = true;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }));
                return;
            }
            // Reached only by cases that break. With no manual limit in use the graph autoscales;
            // otherwise the stored limits are applied.
            if (!this.cbXmax && !this.cbYmax && !this.cbYmin && !this.cbXmin) {
                oxypGraph_AFC.onAutoScale(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                return;
            }
            oxypGraph_AFC.Set_AXES_MinMax();
        }

        /// <summary>
        /// Gives the 1-based graph iNumGraph the title and clears the titles of all other series;
        /// an empty title becomes "Z текущий". Returns 0, or -1 when that graph does not exist.
        /// OnAnnotation and _3dB_Click pick the first titled series, so this also chooses which
        /// curve they analyse.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "") {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1)) {
                if (stTitle == string.Empty || stTitle == "") {
                    stTitle = "Z текущий";
                }
                if (oxypGraph_AFC.AssertGraphSeries()) {
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++) {
                        if (oxypGraph_AFC.AssertGraph(i)) {
                            ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (((iNumGraph - 1) == i)) ? stTitle : string.Empty;
                        }
                    }
                }
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Clears every curve and resets the axes; startTime_GetRMS is restarted at the same time.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e) {
            this.startTime_GetRMS = DateTime.Now;
            oxypGraph_AFC.ClearPointsAllGraph();
            oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
        }
        
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e) {
            oxypGraph_AFC.onAutoScale(sender, e);

        }

        /// <summary>
        /// Toggles the check between running and stopped. On start it resets results, derives the
        /// expected D1/D2 states and step sizes, prepares the graphs, starts the Do thread and the
        /// hardware, and sets iStep to 1. On stop it shuts down the thread, inputs and generator
        /// and restores the D1/D2 checkboxes. It also calls itself to undo a start whose thread did
        /// not come up.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e) {
            this.boStart_Stop = !this.boStart_Stop;
            // The new state is announced with message 10005, command 901 for start and 902 for
            // stop, carrying NumProverka.
            this.SendMsg(10005, (boStart_Stop) ? 901 : 902, NumProverka);
            // Settings, OK/Cancel and graph file buttons stay disabled while the check runs.
            нач_условия1.IsEnabled = tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !this.boStart_Stop;
            this.btnStartStop.IsChecked = this.boStart_Stop;
            if (this.boStart_Stop) {
                this.SetParamRetom(null);//параметры на ретоме
                this.dIzm_Zatuch = dUувч = dUпч = dUвых = this.dUчувст = this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = double.MinValue;
                // The checkbox gives the starting state and the expected state after switching.
                // For example, inD1 checked gives D1_b 1 and D1_e 0, and steps 2–4 wait for
                // exactly these values.
                this.D1_b = (byte)(inD1.IsChecked == true ? 1 : 0);
                this.D1_e = (byte)(inD1.IsChecked == true ? 0 : 1);
                this.D2_b = (byte)(inD2.IsChecked == true ? 1 : 0);
                this.D2_e = (byte)(inD2.IsChecked == true ? 0 : 1);
                this.StopAutoVGen = true;
                this.dUout = 0;
                this.UstepK = 0.1;
                // The coarse step comes from the selected radio button (1, 0.65, 0.35 or 0.17 V,
                // otherwise 0.1). The fine step UstepM is a tenth of it, so 0.65 gives 0.065.
                if (rb_пер5.IsChecked == true) {
                    this.UstepK = 1;
                }
                else if (rb_пер4.IsChecked == true) {
                    this.UstepK = 0.65;
                }
                else if (rb_пер3.IsChecked == true) {
                    this.UstepK = 0.35;
                }
                else if (rb_пер2.IsChecked == true) {
                    this.UstepK = 0.17;
                }
                else
                    this.UstepK = 0.1;
                this.UstepM = this.UstepK / 10;
                this.Ustep = this.UstepK;
                iCount = 0;
                this.zatFpr = zatuch = double.MinValue;
                this.SetNorma();
                // Set_F with its default true also copies dFprm into Param5.
                this.Set_F();
                ___Button___Старт_.Content = "Стоп";
                // The active graph number is cycled here, but both branches below set it back to
                // 1.
                bNumberActiveGraph = (byte)(bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count ? 1 : bNumberActiveGraph + 1);
                if (this.cb3Graph)
                {
                    this.bNumberActiveGraph = 1;
                    this.oxypGraph_AFC.ClearPointsGraph(1);
                    this.oxypGraph_AFC.ClearPointsGraph(2);
                    this.SetTitleActiveGraph(this.bNumberActiveGraph, "текущий");
                }
                else
                {
                    this.bNumberActiveGraph = 1;
                    this.oxypGraph_AFC.ClearPointsAllGraph();
                    // Each SetTitleActiveGraph call blanks the other titles, so after these two
                    // calls only graph 1 keeps a title, "∆Uувч".
                    this.SetTitleActiveGraph(2, "∆Uпч");
                    this.SetTitleActiveGraph(1, "∆Uувч");
                }
                // The axes are pinned to 0..1 before autoscaling so the previous run's range does
                // not carry over.
                if (this.oxypGraph_AFC.mm.Model.Axes != null && this.oxypGraph_AFC.mm.Model.Axes.Count > 1) {
                    this.oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1d;
                    this.oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0d;
                    this.oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0d;
                    this.oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1d;
                }

                ___AutoMashtab__Click( null, null );
                this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                this.dFtek = this.dFprm;
                // Of these three assignments only the last holds: deltaF becomes dStepF, which
                // SetNorma has just set to 1000.
                this.deltaF = Math.Abs(this.dF2 - this.dF1) / 20;
                this.deltaF = (double)1000;
                this.deltaF = this.dStepF;
                this.Param1 = this.Param2 = this.Param3 = this.Param4 = this.Param5 = "не изм.";
                this.Param10 = this.Param11 = this.Param12 = this.Param13 = this.Param14 = this.Param15 = "не изм.";
                this.Param16 = this.Param17 = this.Param18 = this.Param19 = this.Param20 = this.Param21 = "не изм.";

                dIzm_Zatuch = dIzm_Out = dIzm_In = double.MinValue;

                boStop = false;
                byCount = 0;
                // Do runs on its own thread and polls the shared flags until boStop is set.
                Thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.Do));
                Thread.Start();
                
                double seconds = 5.0;
                DateTime start = DateTime.Now;
                // Busy-waits, printing a console line on each spin, until the thread reports
                // alive; after 5 seconds it gives up with a warning.
                while(!Thread.IsAlive) {
                    if((DateTime.Now - start).TotalSeconds > seconds) {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (Thread.IsAlive == true) {
                    // The worker stays paused (_boStart_ false) with both handshake flags off
                    // while the generator and inputs are being set up.
                    _boStart_ = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;// всего посылок в генератор
                    ui32_MultGet = 0;// всего посланных запросов в генератор 
                    ui32_MultSendGet = 0;// не принятых точек из регистратора 

                    // The generator starts at dFtek with dUout 0, the level the search in step 2
                    // raises from.
                    this.StartOut1(dFtek, dUout, 1, 0, 0);

                    Dispatcher.BeginInvoke(new Action(()=> { this.SendMsg(10001, 1, "АЧХ  СТАРТ "); }));
                    // Turns on automatic discrete-input reports, which arrive as message 190/44
                    // and update D1/D2.
                    this.Digital_IN_AutoSendDataToComputer(true);
                    boIzmIn1 = boIzmIn2 = false;
                    this.StartIn1_U(1, 0, 3);
                    this.StartIn2(1, 3, 0, 0, 3, true);
                    this.startTime_GetRMS = this.startTime_GetRMS_Tek = DateTime.Now;
                    // Waits 2 seconds on the calling thread for the inputs to settle before
                    // readings are accepted.
                    proc.ThreadSleep(2000, 50, false);


                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;// не принятых точек из регистратора 
                    // With a reading expected and sending not allowed, the worker waits for the
                    // first reading pair, which runs ProcessStep in step 1.
                    boReadyRead_Ampl = true;
                    _boStart_ = true;
                    Dispatcher.BeginInvoke(new Action(() => { this.SendMsg(10001, 1, "АЧХ  начинаем "); }));
                    iStep = 1;
                    return;
                }
                // If the thread never came up, everything is marked stopped and onStart is called
                // again; since boStart_Stop is now true, that call runs the stop branch.
                iStep = 0;
                _boStart_ = false;
                boStop = true;
                Dispatcher.BeginInvoke(new Action(() => { this.SendMsg(10001, 1, "АЧХ  опрос не запустился"); }));
                this.onStart(null, null);
            } else {
                Dispatcher.BeginInvoke(new Action(() => { this.SendMsg(10001, 1, "АЧХ  стоп"); }));
                // Measured values and the generator settings go back to the not-measured marker.
                dIzm_Zatuch = dIzm_Out = dIzm_In = dUout = dFtek = double.MinValue;
                ___Button___Старт_.Content = "Старт";
                iStep = 0;
                boStop = true;
                this.RequestStopThread();//stop thread циклич оссцил.
                this.Digital_IN_AutoSendDataToComputer(false);
                this.StopIn1();
                this.StopIn2();
                this.StopOut1();
                boReadyRead_Ampl = false;
                _boStart_ = false;

                boStop = true;
                this.RequestStopThread();//stop thread циклич оссцил.

                // The running check overwrote inD1/inD2 from the reports, so the radio state
                // remembered in bSost is re-applied; any other value falls back to state 1.
                switch (bSost) {
                    case 1:
                        this.rb_сост1_Checked(null, null);
                        break;
                    case 2:
                        this.rb_сост2_Checked(null, null);
                        break;
                    case 3:
                        this.rb_сост3_Checked(null, null);
                        break;
                    default:
                        this.rb_сост1_Checked(null, null);
                        break;
                }
                
                ___AutoMashtab__Click(null, null);

            }
        }

        private void onPredelU() {
        }

        private void onPredelU(object sender, RoutedEventArgs e) {
        }

        private void onRin(object sender, SelectionChangedEventArgs e) {
        }

        /// <summary>
        /// Worker loop for a running check. While paused it sleeps and pumps events. When sending
        /// is allowed and no reading is pending, it applies dUout to the generator on the UI
        /// thread, asks both inputs for a reading and marks a reading as pending. ReceiveMsg clears
        /// the pending mark once the pair arrives.
        /// </summary>
        public void Do() {
            // Elapsed milliseconds are divided by 1000 before the comparison below, so this limit
            // of 10 acts in seconds.
            const   double iTimeout_ms = 10;
   
            startTime_ = DateTime.Now;
            while (!boStop) {
                if (_boStart_ == false)
                {//если пауза
                    proc.ThreadSleep(20, 50, false);//ждем
                    proc.DoEvents(true);
                    continue;
                }
                // If no pair has completed within that time, sending is forced back on so the same
                // level is sent and read again.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > iTimeout_ms) {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                if (boReadySend_Gen) {//если можно посылать
                    // iStep 0 means not started or stopped, so nothing is sent then.
                    if (!boReadyRead_Ampl && iStep != 0) {
                        Dispatcher.Invoke(new Action(() => {
                            this.boReadySend_Gen = false;
                            // A level outside Umin..Umax, or a step past iStepMax (10), ends the
                            // check through onStart and stops the loop.
                            if ((dUout > Umax) || (dUout < Umin) || (iStep > iStepMax))
                            {
                                this.onStart(null, null);
                                boStop = true;
                            }
                            else
                            {
                                // Applies the level at dFtek, then requests readings from input 2
                                // (80/45) and input 1 (20/45). The timestamp restarts the
                                // 10-second limit.
                                this.Out_U_F1_Out1(dFtek, this.dUout, 0);
                                this.ui32_GenSend += 1;//посылок в генератор
                                SendMsg(80, 45);
                                SendMsg(20, 45);

                                this.ui32_MultSendGet += 1;// не принятых точек из регистратора
                                this.boReadyRead_Ampl = true;//можно читать пары точек
                                startTime_ = DateTime.Now;
                            }
                        }));
                    }
                }
                else {//если нельзя посылать
                    proc.ThreadSleep(40, 50, false);
                }
            }

        }

        /// <summary> 
        /// Остановить циклический опроc 
        /// </summary>
        protected void RequestStopThread()
        {
            // boStop ends Do's loop. The thread gets up to 100 ms to finish and is then aborted
            // whether or not it has ended. Clearing the reference means a second call skips the
            // join and abort.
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
            // The only thread this window owns is the Do worker, so stopping all threads means
            // stopping that one.
            this.RequestStopThread();
        }

        /// <summary>
        /// Applies the four stored axis limits to the graph.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e) {
            this.oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Opens a graph file chosen by the user. The path last used, stored in registry slot 2
        /// (shared with the save dialog), supplies the default folder and name. After loading, the
        /// range labels are refreshed with boLoad set, and the axes are reset unless a manual limit
        /// is in use.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e) {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Collapses doubled backslashes that can appear when the resource path is appended to
            // the Documents folder.
            dir = dir.Replace("\\\\", "\\");
            string fileName = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
            string oldName = (string)(proc.GetReesterData(2, ""));
            if (!String.IsNullOrEmpty(oldName)) {
                string fName = proc.GetFileName(oldName);
                if (!String.IsNullOrEmpty(fName)) {
                    fileName = fName;
                }
                string dirName = proc.GetDirectoryName(oldName);
                if (!String.IsNullOrEmpty(dirName)) {
                    dir = dirName;
                }
            }
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
            dlg.Filter = String.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
            dlg.FileName = fileName;
            dlg.InitialDirectory = dir;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                if (dlg.FileName != "") {
                    proc.SetReesterData(2, dlg.FileName, "");
                    LoadXmlFileGraph(dlg.FileName);
                    boLoad = true;
                    this.onSetIzmeritel();
                    boLoad = false;
                    if (!this.cbXmax && !this.cbYmax && !this.cbYmin && !this.cbXmin) {
                        this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    }
                    this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a file name and saves the graph there. The folder comes from the last
        /// stored path or defaults to Documents plus MainDir, and is created if missing. The chosen
        /// path is stored in registry slot 2 before writing.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e) {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            dir = dir.Replace("\\\\", "\\");
            string oldName = (string)(proc.GetReesterData(2, ""));
            if (!String.IsNullOrEmpty(oldName)) {
                string dirName = proc.GetDirectoryName(oldName);
                if (!String.IsNullOrEmpty(dirName)) {
                    dir = dirName;
                }
            }
            proc.CheckCreateDirectory(dir);
            DateTime dt = DateTime.Now;
            int year = dt.Year;
            int month = dt.Month;
            int day = dt.Day;
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
            dlg.Filter = String.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
            // The default name carries day, month and year separated by dots without zero padding,
            // followed by the graph file extension.
            dlg.FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_Graph;
            dlg.InitialDirectory = dir;
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK || dlg.FileName == "") {
                return;
            }
            proc.SetReesterData(2, dlg.FileName, "");
            SaveXmlFileGraph(dlg.FileName);
        }

        /// <summary>
        /// Writes the check settings and the graph to an XML file: an Info element with a timestamp
        /// and the assembly version, the base class's instrument parameters, then this check's
        /// window limits, meter, generator and range values. It returns false for an empty path or
        /// any exception, which is also shown in a message box.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile) {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            bool bRet = true;
            try
            {
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");

                writer.WriteStartElement("Info");
                // Round-trip mode keeps the time zone kind, so the timestamp can be read back
                // unambiguously.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // This version is compared with the running assembly on load, and any mismatch
                // asks the user whether to continue.
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();

                base.WriteParametrs_RETOM(writer);

                // Parametrs is closed only by the end element just before the end of the document,
                // so Pribors, Generator, Izmeritel and Data_Graph_ are nested inside it. The
                // loader matches elements by name at any depth, so this nesting does not affect
                // loading.
                writer.WriteStartElement("Parametrs");
                // Every number and flag is written with the invariant culture so that the loader,
                // which parses with the same culture, reads it back regardless of the user's
                // locale.
                writer.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                if (true)
                {
                    writer.WriteStartElement("Window_Graph_MinX");
                    writer.WriteAttributeString("Value", dXmin.ToString(Ci));
                    writer.WriteAttributeString("Used", cbXmin.ToString(Ci));
                    writer.WriteEndElement();
                }
                if (true)
                {
                    writer.WriteStartElement("Window_Graph_MinY");
                    writer.WriteAttributeString("Value", dYmin.ToString(Ci));
                    writer.WriteAttributeString("Used", cbYmin.ToString(Ci));
                    writer.WriteEndElement();
                }
                if (true)
                {
                    writer.WriteStartElement("Window_Graph_MaxX");
                    writer.WriteAttributeString("Value", dXmax.ToString(Ci));
                    writer.WriteAttributeString("Used", cbXmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                if (true)
                {
                    writer.WriteStartElement("Window_Graph_MaxY");
                    writer.WriteAttributeString("Value", dYmax.ToString(Ci));
                    writer.WriteAttributeString("Used", cbYmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors");
                writer.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные генератора");

                writer.WriteStartElement("Generator");
                writer.WriteAttributeString("F1", dF1.ToString(Ci));
                writer.WriteAttributeString("F2", dF2.ToString(Ci));
                writer.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                writer.WriteAttributeString("U", dUout.ToString(Ci));
                writer.WriteEndElement();

                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel");
                writer.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                writer.WriteEndElement();

                writer.WriteComment("Данные графиков");

                writer.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(writer);
                writer.WriteEndElement();//

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception exp)
            {
                Console.WriteLine("запись графика АЧХ  " + exp.ToString());
                bRet = false;
                System.Windows.MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + exp.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bRet;
        }

        /// <summary>
        /// Restores settings from a file written by SaveXmlFileGraph, then lets the graph control
        /// read the same file for the curves. Each attribute is applied only if it parses, so
        /// missing or malformed values leave the current ones. It returns false for a missing file,
        /// a declined version prompt or any exception.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile) {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
            {
                return false;
            }
            bool bRet = true;
            try
            {
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // With no resolver the reader does not fetch external resources referenced by the
                // file.
                reader.XmlResolver = null;

                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // dn, zn and boIn are per-element scratch values; only successful TryParse
                        // results are applied.
                        double dn = double.MinValue;
                        int zn = 0;
                        string stVer = String.Empty;
                        bool boIn = false;
                        switch (reader.Name)
                        {
                            // A version mismatch asks the user; answering No closes the reader and
                            // abandons the load before anything later in the file is applied.
                            case "Info":
                                stVer = reader.GetAttribute("SoftwareVersion");
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != stVer)
                                {
                                    if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.No)
                                    {
                                        reader.Close();
                                        return false;
                                    }
                                }
                                break;
                            case "Parametrs":
                                boIn = false;
                                // Type_Graph is parsed but the result is overwritten on the next
                                // line, so only Graph_Nalogenie takes effect.
                                bool.TryParse(reader.GetAttribute("Type_Graph"), out boIn);
                                boIn = false;
                                if (bool.TryParse(reader.GetAttribute("Graph_Nalogenie"), out boIn))
                                {
                                    cb3Graph = boIn;
                                }
                                break;
                            case "Window_Graph_MinX":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dn))
                                {
                                    dXmin = dn;
                                }
                                boIn = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boIn))
                                {
                                    cbXmin = boIn;
                                }
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dn))
                                {
                                    dYmin = dn;
                                }
                                boIn = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boIn))
                                {
                                    cbYmin = boIn;
                                }
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dn))
                                {
                                    dXmax = dn;
                                }
                                boIn = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boIn))
                                {
                                    cbXmax = boIn;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dn))
                                {
                                    dYmax = dn;
                                }
                                boIn = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boIn))
                                {
                                    cbYmax = boIn;
                                }
                                break;
                            case "Generator":
                                if (double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, Ci, out dn))
                                {
                                    dF1 = dn;
                                }
                                if (double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, Ci, out dn))
                                {
                                    dF2 = dn;
                                }
                                if (double.TryParse(reader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dn))
                                {
                                    deltaF = dn;
                                }
                                if (double.TryParse(reader.GetAttribute("U"), NumberStyles.Number, Ci, out dn))
                                {
                                    dUout = dn;
                                }
                                break;
                            case "Izmeritel":
                                if (int.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out zn))
                                {
                                    // The parsed int is narrowed to a byte before it reaches
                                    // iPredelU.
                                    iPredelU = (byte)zn;
                                }
                                break;
                            case "Pribors":
                                if (int.TryParse(reader.GetAttribute("In"), NumberStyles.Integer, Ci, out zn))
                                {
                                    iCheckPribor = (byte)zn;
                                }
                                break;
                            case "Data_Graph_":
                                // This iCount is a local that hides the field of the same name; it
                                // holds the number of stored graphs.
                                int iCount = 0;
                                // Marker_Horizontal_1 is parsed into dn but not applied here.
                                double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dn);
                                if (int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out zn))
                                {
                                    iCount = zn;
                                }
                                if (iCount < 1)
                                {
                                    // What it holds is the graph control's own copy, which the control reads after this loop.
                                    reader.Skip();
                                    break;
                                }
                                // Moves past this element's attributes to its first child or end
                                // element and leaves the curve data in the file for the graph
                                // control.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Element)
                                    {
                                        break;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                reader.Close();
                // The graph control re-reads the whole file itself, and its result becomes the
                // method's result.
                bRet = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception exp)
            {
                Console.WriteLine("загрузка графика АЧХ  " + exp.ToString());
                bRet = false;
                System.Windows.MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + exp.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bRet;
        }

        /// <summary>
        /// Shows and labels the two range buttons for the meter type in iPribor: 0 shows 3 V/300 V,
        /// 4 shows 1 V/100 V and 2 shows 100 mA/1 A. Types 1 and 3 hide and disable both buttons
        /// while still setting current or voltage labels. Any other value leaves the buttons
        /// unchanged.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor) {
            switch (iPribor) {
            case 0:
                LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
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
                HiPredel.Visibility = LoPredel.Visibility = Visibility.Collapsed;
                LoPredel.Content = " 100 мА ";
                HiPredel.Content = "  1 А   ";
                break;
            case 4:
                LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
                LoPredel.Content = "  1 В  ";
                HiPredel.Content = " 100 В ";
                break;
            case 3:
                LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                HiPredel.Visibility = LoPredel.Visibility = Visibility.Collapsed;
                LoPredel.Content = "  1 В  ";
                HiPredel.Content = " 100 В ";
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Both handlers refresh the range buttons from the current range and meter type.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e) {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onSetIzmeritel() {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// proc.GetFilename returns null when nothing is chosen; otherwise the graph is saved as a
        /// PNG at its default size and the containing folder is opened.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e) {
            string fileName = proc.GetFilename(3, ".png files|*.png", "png", true);
            if (fileName != null) {
                oxypGraph_AFC.oxypGraph.SaveBitmap(fileName);
                proc.OpenContainingFolder(fileName);
            }
            return;
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e) {

        }

        /// <summary>
        /// Always reports that there is no data for a table.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e) {
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Which of the two line positions _3dB_Click uses next; it flips on every call.
        /// </summary>
        bool bo3db;

        /// <summary>
        /// Moves the horizontal line annotation 3 dB below the curve's maximum or 3 dB above its
        /// minimum, alternating on each call, labels it, and recomputes the band through
        /// OnAnnotation. It uses the same series choice as OnAnnotation; any exception, such as no
        /// annotation, is swallowed.
        /// </summary>
        private void _3dB_Click(double M) {
            this.bo3db = !this.bo3db;

            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0)) {
                try {
                    double min = 0;
                    double max = 0;
                    LineSeries series = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series s in oxypGraph_AFC.mm.Model.Series) {
                        series = (LineSeries)s;
                        if (series.Points.Count > 0 && series.Title != string.Empty) {
                            break;
                        }
                    }

                    if (series.Points.Count > 0) {
                        // Minimum and maximum Y come from a single scan that starts at the first
                        // point.
                        max = min = series.Points[0].Y;
                        if (oxypGraph_AFC.AssertAxes()) {
                            for (int i = 1; i < series.Points.Count; i++) {
                                if (series.Points[i].Y >= max) {
                                    max = series.Points[i].Y;
                                }
                                if (series.Points[i].Y <= min) {
                                    min = series.Points[i].Y;
                                }
                            }
                            double Y_no3db = 0 ;

                            // For example, a maximum of -1 dB puts the line at -4 dB, and a
                            // minimum of -30 dB puts it at -27 dB.
                            Y_no3db = (this.bo3db ? max - 3 : min + 3);
                            ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = Y_no3db;

                            // The Y-axis title goes into the numeric format, so a line at -4 with
                            // title "дБ" is labelled "-4.00 дБ".
                            oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                            this.OnAnnotation(null, null);
                            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                        }
                    }
                }
                catch (Exception) {

                }
            }
        }

        /// <summary>
        /// Loads stored results into the window: Param1–Param3 become the three reference levels
        /// and Param5 the frequency, the same slots GetParam fills. The graphs are rebuilt from the
        /// stored points of the entry whose check number matches NumProverka, then autoscaled.
        /// </summary>
        public override void SetParam(PVZL_Param_and_Result Data_) {
            base.SetParam(Data_);

            double dn;
            if (Param1 != null && proc.DoubleTryParse(Param1, out dn, NumberStyles.Number)) {
                dUувч = dn;
            }
            if (Param2 != null && proc.DoubleTryParse(Param2, out dn, NumberStyles.Number)) {
                dUпч = dn;
            }
            if (Param3 != null && proc.DoubleTryParse(Param3, out dn, NumberStyles.Number)) {
                dUвых = dn;
            }
            if (Param5 != null && proc.DoubleTryParse(Param5, out dn, NumberStyles.Number)) {
                // Through the setter this also re-derives dF1/dF2 and re-validates.
                this.dFprm = dn;
            }
            this.SetNorma();
            this.Set_F(false);
            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "амплитудная хар-ка");
            if (Data != null) {
                // Only the first entry with this check number is used; CollectionPoints feed graph
                // 1 and CollectionPoints2 feed graph 2.
                common_sp.ListParamProverka pr = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (pr != null && pr.CollectionPoints != null) {
                    foreach (Point p in pr.CollectionPoints) {
                        oxypGraph_AFC.AddPointToGraph(1, p.X, p.Y);
                    }
                }
                if (pr != null && pr.CollectionPoints2 != null) {
                    foreach (Point p in pr.CollectionPoints2) {
                        oxypGraph_AFC.AddPointToGraph(2, p.X, p.Y);
                    }
                }
            }
            // NaN limits switch both axes back to automatic scaling before the reset and redraw.
            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1) {
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
            }
            if (oxypGraph_AFC.oxypGraph.ActualModel != null) {
                this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
            }
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

        /// <summary>
        /// Sets the frequency step to 1000 and picks the tolerance texts in Param6 and Param7 from
        /// the band of dFprm, with bounds 60000, 120000, 300000 and 400000 Hz; for example, 350000
        /// falls in the fourth band. The lower two bands share the same Param6 text.
        /// </summary>
        private void SetNorma() {
            this.dStepF = (double)1000;
            if (this.dFprm < 60000) {
                this.Param6 = "4,5...5,5 кГц";
                this.Param7 = "36...60 кГц";
            }
            else if (this.dFprm < 120000) {
                this.Param6 = "4,5...5,5 кГц";
                this.Param7 = "60,5...120 кГц";
            }
            else if (this.dFprm < 300000) {
                this.Param6 = "9...11 кГц";
                this.Param7 = "120,5...300 кГц";
            }
            else if (this.dFprm < 400000) {
                this.Param6 = "18...22 кГц";
                this.Param7 = "300,5...400 кГц";
            }
            else {
                this.Param6 = "22,5...27,5 кГц";
                this.Param7 = "401...600 кГц";
            }
            
        }

        /// <summary>
        /// Writes the reference levels, band centre, frequency and attenuation into the Param slots
        /// and copies graph 1 into ParamPoints and graph 2 into ParamPoints2 before the base class
        /// builds the result. Each collection is cleared first and replaced by a new one when its
        /// graph has points. An exception, for example from a missing second graph, is swallowed
        /// and leaves whatever was copied by then.
        /// </summary>
        public override PVZL_Param_and_Result GetParam() {
            this.Param1 = dUувч.ToString();
            this.Param2 = dUпч.ToString();
            this.Param3 = dUвых.ToString();
            this.Param4 = this.dFpolosa_Central.ToString();
            this.Param5 = dFprm.ToString();
            this.Param8 = zatuch.ToString();
            if (this.ParamPoints != null) {
                this.ParamPoints.Clear();
            }
            else {
                this.ParamPoints = new ObservableCollection<Point>();
            }
            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0)) {
                try {
                    LineSeries series;
                    
                    series = (LineSeries)oxypGraph_AFC.GetSeries(0);
                        if (series.Points.Count > 0) {
                            if (oxypGraph_AFC.AssertAxes()) {
                                this.ParamPoints = new ObservableCollection<Point>();
                                foreach (DataPoint xy in series.Points) {
                                    this.ParamPoints.Add(new Point(xy.X, xy.Y));
                                }
                            }
                        }

                    series = (LineSeries)oxypGraph_AFC.GetSeries(1);
                    if (this.ParamPoints2 != null) {
                        this.ParamPoints2.Clear();
                    } else {
                        this.ParamPoints2 = new ObservableCollection<Point>();
                    }
                    if (series.Points.Count > 0) {
                        if (oxypGraph_AFC.AssertAxes()) {
                            this.ParamPoints2 = new ObservableCollection<Point>();
                            foreach (DataPoint xy in series.Points) {
                                this.ParamPoints2.Add(new Point(xy.X, xy.Y));
                            }
                        }
                    }
                } catch (Exception) {

                }
            }
            return base.GetParam();
        }

        /// <summary>
        /// These stand in for the checkboxes when the state handlers run before the checkboxes
        /// exist.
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
        /// States 1 and 2 both set D1 and D2 to checked; only the stored bSost differs.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e) {
            bSost = 1;
            if (inD1 != null) {
                inD1.IsChecked = true;
            }
            else {
                boD1 = true;
            }
            if (inD2 != null) {
                inD2.IsChecked = true;
            }
            else {
                boD2 = true;
            }
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e) {
            bSost = 2;
            if (inD1 != null) {
                inD1.IsChecked = true;
            }
            else {
                boD1 = true;
            }
            if (inD2 != null) {
                inD2.IsChecked = true;
            }
            else {
                boD2 = true;
            }
        }

        /// <summary>
        /// State 3 starts with D1 unchecked and D2 checked, so onStart expects D1 to switch from 0
        /// to 1.
        /// </summary>
        private void rb_сост3_Checked(object sender, RoutedEventArgs e) {
            bSost = 3;
            if (inD1 != null) {
                inD1.IsChecked = false;
            }
            else {
                boD1 = false;
            }
            if (inD2 != null) {
                inD2.IsChecked = true;
            }
            else {
                boD2 = true;
            }
        }
#region Fields
        double _dFprm_;
        double _dR1_;
        double _dR2_;
        double _dF1_;
        double _dF2_;
        double _deltaF_;
        double _dU_;
        double _dUчувст_;
        double _dUувч_;
        double _dUпч_;
        double _dUвых_;
        double _dIzm_In_;
        double _dIzm_Out_;
        double _dIzm_Zatuch_;
        double _dFtek_;
        double _dFpolosa_Central;
        double _dFpolosa_Left;
        double _dFpolosa_Right;
        double _dFpolosa_;
        byte _iPredelU;
        bool _cb3Graph;
        /// <summary>
        /// The axis limits are static, so all instances share them and they persist between
        /// openings of the window.
        /// </summary>
        static double _dXmin;
        static double _dXmax;
        static double _dYmin;
        static double _dYmax;
        bool _cbXmin;
        bool _cbXmax;
        bool _cbYmin;
        bool _cbYmax;
        byte iCheckPribor;
        byte byCount;
        /// <summary>
        /// Written from the discrete-input reports and read on the UI thread, hence volatile.
        /// </summary>
        volatile byte D1;
        volatile byte D2;
        /// <summary>
        /// Counts reports while step 1 settles.
        /// </summary>
        protected byte iCount;
        /// <summary>
        /// Counts skipped reading pairs for the one-in-three processing from step 5 on.
        /// </summary>
        protected byte iCount1;
        /// <summary>
        /// Index of the current target in N during steps 7–10.
        /// </summary>
        protected byte iCountN;
        /// <summary>
        /// Coarse and fine voltage steps; UstepM is always set to UstepK / 10 in onStart.
        /// </summary>
        double UstepK;
        double UstepM;
        /// <summary>
        /// Starting (_b) and switched (_e) states of D1 and D2; each _e is the opposite of its _b.
        /// </summary>
        byte D1_b;
        byte D1_e;
        byte D2_b;
        byte D2_e;
        /// <summary>
        /// True while the check runs; toggled only by onStart.
        /// </summary>
        volatile bool boStart_Stop;
        /// <summary>
        /// Counters of generator sends, completed pairs and requests issued by Do.
        /// </summary>
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake between Do and ReceiveMsg: a pending reading blocks the next send, and a
        /// completed pair allows it again.
        /// </summary>
        volatile bool boReadyRead_Ampl;
        volatile bool boReadySend_Gen;
        System.Threading.Thread Thread;
        /// <summary>
        /// Ends Do's loop when set; _boStart_ below only pauses it, for example during operator
        /// prompts.
        /// </summary>
        volatile bool boStop;
        volatile bool _boStart_;
        /// <summary>
        /// Current step of ProcessStep; 0 means idle.
        /// </summary>
        int iStep;
        /// <summary>
        /// Set when input 1 or input 2 has delivered a positive reading for the current pair.
        /// </summary>
        bool boIzmIn1;
        bool boIzmIn2;
        bool boLoad;
        double zatFpr;
        const double iCountPoints = 15d;
        DateTime startTime_GetRMS_Tek = DateTime.Now;
        DateTime startTime_GetRMS = DateTime.Now;
        byte bNumberActiveGraph = 1;
        /// <summary>
        /// Current signed step applied to dUout; ProcessStep replaces it with UstepK, -UstepM,
        /// UstepM or 2.5 × UstepM depending on the step.
        /// </summary>
        double Ustep = 0.020;
        /// <summary>
        /// True until the first raise in step 7; set true again only in step 6.
        /// </summary>
        protected bool boFirst = true;
        /// <summary>
        /// The five attenuation targets, in dB, visited in order in steps 7–10 and used as the X
        /// values of the plotted points.
        /// </summary>
        protected double[] N = { 3f, 6f, 10f, 14f, 20f };//значения затухания

        int countBase = 65536;// размер массива
        int countMaxEl_1 = 2 * 1024 * 1024;
        int countMaxEl_2 = 2 * 2 * 1024 * 1024;
        int bSost = 1;

        volatile bool StopAutoVGen = true;
        /// <summary>
        /// Generator level limits checked by Do before every send.
        /// </summary>
        double Umin = proc_func_const.Constants.MIN_U_GEN_1;
        double Umax = proc_func_const.Constants.MAX_U_GEN_1;
        int iCount20 = 48;
        DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// Invariant culture for writing and parsing the graph file.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        /// <summary>
        /// Frequency step copied into deltaF on start; SetNorma resets it to 1000.
        /// </summary>
        double dStepF = (double)1000;
        /// <summary>
        /// Do stops the check once iStep exceeds this value.
        /// </summary>
        int iStepMax = 10;
        #endregion
    }
}
