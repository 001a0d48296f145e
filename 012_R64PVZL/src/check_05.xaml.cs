/*
 * Runs a frequency sweep around the receive frequency dFprm, plots each measured value against
 * frequency on an OxyPlot graph, and judges whether the frequency of the lowest reading lies
 * within dFprm/50 of dFprm. onStart sets the sweep window to dFprm ± 10000, starts the worker
 * thread Do and the device channels. Do steps dFtek by deltaF on the UI dispatcher, sets the
 * output and asks for a reading. ReceiveMsg takes each reading, runs the iStep search that backs
 * up and refines the step tenfold after the minimum, plots the point, and hands control back
 * through the volatile flags boReadyRead_Ampl and boReadySend_Gen. When dFtek passes the top of
 * the window, _3dB_Click evaluates the curve and onStart stops the sweep. Results leave through
 * the Param fields, ParamPoints and a Base64 PNG in ParamGraph1, and the graph with its settings
 * can be saved to and reloaded from an XML file.
 */
using DrvRetHF64;
using Microsoft.Win32;
using OxyPlot;
using proc_func_const;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace R64_PVZL
{
    /// <summary>
    /// Interaction logic for check_05.xaml
    /// </summary>
    public partial class check_05 : CheckMain
    {
        private bool bo1111;
        private int icountprov;
        /// <summary>
        /// Backing field of dFprm; the property setter also recentres the sweep window through
        /// Set_F.
        /// </summary>
        private double _dFprm_;
        private double _dF1_;
        private double _dF2_;
        private double _deltaF_;
        private double _dU_;
        private double _dAtek_;
        private double _dAtek_Z_;
        private double _dFtek_;
        private double _dAout_;
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;
        private System.DateTime startTime_GetRMS_Tek = System.DateTime.Now;
        private System.DateTime startTime_GetRMS = System.DateTime.Now;
        private double Ampl;
        private byte _iPredelU;
        /// <summary>
        /// Number of the series that receives plotted points; SetTitleActiveGraph turns it into a
        /// zero-based index, so 1 means series 0.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        private bool _cb3Graph;
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;
        private int iCount20 = 48;
        /// <summary>
        /// Flipped by _3dB_Click; Do sets it false just before calling _3dB_Click at sweep end, so
        /// a finished sweep leaves it true.
        /// </summary>
        private bool bo3db = true;
        /// <summary>
        /// Axis limits are static, so every instance of this window shares them; the instance
        /// setters also push each value to the graph control.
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
        /// Invariant culture for every number written to and parsed from the graph XML file, so a
        /// saved file reads back the same under any system locale.
        /// </summary>
        private readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Instrument selector saved to and loaded from the XML file and passed to
        /// SetTextForPredel; the mediator constructor sets it to 3.
        /// </summary>
        private byte iCheckPribor;
        private byte byCount;
        private double[] arr2;
        private double dPredU = -9999;  // предыдущее значение напряжения
        private double dPpredF;
        /// <summary>
        /// Assigned to the static dTpause in the mediator constructor.
        /// </summary>
        private const double iCountPoints = 15;

        /// <summary>
        /// Флаг Старт-Стоп
        /// </summary>
        private volatile bool boStart_Stop = false;
        /// <summary>
        /// Step counters: reset when a sweep starts and then increased once per output, reading and
        /// request.
        /// </summary>
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// True while a reading for the current frequency is awaited: Do sets it after requesting a
        /// measurement and ReceiveMsg clears it after plotting; Do takes no step while it is set.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// True when Do may step to the next frequency; ReceiveMsg sets it after each handled
        /// reading, and Do forces it after 10 s without one.
        /// </summary>
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// Worker running Do; created in onStart and released by RequestStopThread.
        /// </summary>
        private Thread Thread;
        /// <summary>
        /// Ends the Do loop; set by the stop branch of onStart, at sweep end and by
        /// RequestStopThread.
        /// </summary>
        private volatile bool boStop = false;
        /// <summary>
        /// Do idles until this is set, which onStart does only after its 2000 ms pause, so no step
        /// is taken while the device channels are being started.
        /// </summary>
        private volatile bool _boStart_ = false;
        /// <summary>
        /// State of the minimum search: 0 idle, 1 waiting for a falling reading, 2 falling and
        /// waiting for the rise, 3 refining with a tenth of the step, 4 refinement done and normal
        /// step restored; ReceiveMsg advances it and Do does not step while it is 0.
        /// </summary>
        private int iStep = 0;
        /// <summary>
        /// Reference time for Do's 10 s timeout; reset while idle, after each request and after
        /// each handled reading.
        /// </summary>
        private DateTime startTime_;




        private bool boLoad = false; // идет процесс загрузки
        /// <summary>
        /// Reset to double.MinValue when a sweep starts and passed to _3dB_Click at sweep end.
        /// </summary>
        private double zatFpr = 0;
        private double dFmax;
        private double dFmin;


        /// <summary>
        /// Allocates 300 result strings and 5 graph strings for the base class before building the
        /// XAML content, then hands the connect button to the base class as sbRetomHFConnect.
        /// </summary>
        public check_05()
            : base()
        {
            this._Param = new string[300];
            this._ParamGraph = new String[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Prepares a window for the mediator: instrument 3, graph record type 3, band results
        /// marked unset with double.MinValue, axis limits 0..120 and sweep defaults; each later
        /// assignment of dF1, dF2, deltaF and dU replaces the one before, and Set_F finally
        /// recentres dF1 and dF2.
        /// </summary>
        public check_05(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            iCheckPribor = 3;
            this.oxypGraph_AFC.ReesterTypeRecord = (byte)3;

            dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = double.MinValue;
            this.dAtek_Z = double.MinValue;

            this.dF1 = 0;
            this.dF2 = 120;
            this.deltaF = 1;
            this.dU = 0.5;
            this.dF1 = 0;
            this.dF2 = 120;
            this.deltaF = 1;
            this.dU = 1;
            this.dF1 = 210000;
            this.dF2 = 10000;
            this.deltaF = 1000;
            this.dU = 2;
            this.dF1 = 0;
            this.dF2 = 120;
            this.deltaF = 1;
            this.dU = 0;
            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;
            dTpause = iCountPoints;


            this.dF1 = 0;
            this.dF2 = 120;
            this.deltaF = 1;
            this.dU = 2; // мВ

            iPredelU = 2;
            cb3Graph = true;

            SetNorma();

            // dFprm is taken from the base property Fprm; a value outside the generator limits
            // MIN_FREQ_GEN_1..MAX_FREQ_GEN_1 is replaced by 90000, and each assignment also
            // recentres dF1 and dF2.
            this.dFprm = 285000;
            this.dFprm = Fprm;
            if (this.dFprm < proc_func_const.Constants.MIN_FREQ_GEN_1 || this.dFprm > Constants.MAX_FREQ_GEN_1)
            {
                this.dFprm = 90000;
            }
            // Recentres the window without writing Param5; with dFprm 90000 this gives dF1 80000
            // and dF2 100000.
            this.Set_F(false);
            {
                // Default sweep step 1000 Hz and output level 2.
                this.deltaF = 1000;
                this.dU = 2;// мВ
            }
            // Axis 0 is titled in volts over 0..1 and axis 1 in hertz over 0..1.2e+6.
            if (this.oxypGraph_AFC.AssertAxes())
            {
                OxyPlot.Axes.Axis X = this.oxypGraph_AFC.mm.Model.Axes[0];
                X.Title = "В";
                X.Maximum = 1;
                X.Minimum = 0;

                OxyPlot.Axes.Axis Y = this.oxypGraph_AFC.mm.Model.Axes[1];
                Y.Title = "Гц";
                Y.Maximum = 1.2e+6;
                Y.Minimum = 0;
            }
            // Band changes reported by the graph model call OnPolosa.
            this.oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
        }


        /// <summary>
        /// Places the sweep window 10000 Hz either side of dFprm, e.g. dFprm 90000 gives 80000 to
        /// 100000; with bo true it also stores dFprm as text in Param5, and the dF1 and dF2 setters
        /// rerun CheckErrorsParam.
        /// </summary>
        private void Set_F(bool bo = true)
        {
            if (bo)
            {
                this.Param5 = this.dFprm.ToString();
            }
            this.dF1 = this.dFprm - 10000;
            this.dF2 = this.dFprm + 10000;
        }


        /// <summary>
        /// Renders the graph to a PNG in a temp subfolder and stores its bytes as Base64 in
        /// ParamGraph1, which is cleared first so it stays empty when any step fails.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                ParamGraph1 = string.Empty;
                // Folder comes from the temp environment variable; CheckCreateDirectory runs
                // before any file is written there.
                string pathImage = System.Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
                proc_func_const.proc.CheckCreateDirectory(pathImage);
                // At most 10 attempts, each with a new GUID file name; a name that already exists
                // is skipped.
                for (int i = 0; i < 10; i++)
                {
                    string sImage = System.Guid.NewGuid().ToString();
                    string fi = System.IO.Path.ChangeExtension(pathImage + sImage, "png");
                    if (System.IO.File.Exists(fi))
                    {
                        continue;
                    }
                    // Fixed 735 x 377 size; if no file appears afterwards, the loop gives up.
                    this.oxypGraph_AFC.oxypGraph.SaveBitmap(fi, 735, 377, null);
                    if (!System.IO.File.Exists(fi))
                    {
                        break;
                    }
                    byte[] pic;
                    {
                        System.IO.FileStream fstr;
                        // A failure while reading the file returns at once, leaving ParamGraph1
                        // empty.
                        try
                        {
                            fstr = new System.IO.FileStream(fi, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            pic = new byte[fstr.Length];
                            fstr.Read(pic, 0, (int)fstr.Length);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine("{0}", ee.Message);
                            return;
                        }
                        fstr.Close();
                    }
                    // An empty file ends the loop without a result.
                    if (pic.Length == 0)
                    {
                        break;
                    }
                    string strPic = string.Empty;
                    try
                    {
                        strPic = System.Convert.ToBase64String(pic, 0, pic.Length);
                        ParamGraph1 = strPic;
                        // The first successful encoding ends the loop.
                        break;
                    }
                    catch (ArgumentNullException)
                    {
                        Console.WriteLine("Binary data array is null.");
                        return;
                    }
                }
            }
            catch (Exception er)
            {
                Console.WriteLine("Ошибка записи picture в Data {0}", er.ToString());
            }

        }


        /// <summary>
        /// Captures the graph picture before closing, so ParamGraph1 is already set when the dialog
        /// result is read.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.SavePicture();
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Setting the receive frequency refreshes tbFprm, revalidates (which enables or disables
        /// the start button) and recentres dF1 and dF2 through Set_F(false).
        /// </summary>
        public double dFprm
        {
            get { return _dFprm_; }
            set
            {
                _dFprm_ = value;
                proc.UpdateDataFrameworkElement(this.tbFprm);
                CheckErrorsParam();
                this.Set_F(false);
            }
        }

        /// <summary>
        /// Validity depends only on dFprm lying within dF1min..dF1max from the base class; the
        /// result also enables or disables btnStartStop when that button exists.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            bool boOk = true;
            if (this.dFprm < dF1min || this.dFprm > dF1max)
            {
                boOk = false;
            }
            if (this.btnStartStop != null)
            {
                this.btnStartStop.IsEnabled = boOk;
            }
            return boOk;
        }

        /// <summary>
        /// Lower end of the sweep window; set by Set_F and by loading a file, and revalidated on
        /// each change.
        /// </summary>
        public double dF1
        {
            get { return _dF1_; }
            set
            {
                _dF1_ = value;
                proc.UpdateDataFrameworkElement(this.tbF1);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Upper end of the sweep window; Do ends the sweep once dFtek exceeds the larger of dF1
        /// and dF2 by more than half a step.
        /// </summary>
        public double dF2
        {
            get { return _dF2_; }
            set
            {
                _dF2_ = value;
                proc.UpdateDataFrameworkElement(this.tbF2);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Current frequency step: Do adds it to dFtek on each step, and ReceiveMsg divides it by
        /// 10 for the refined search and multiplies it back afterwards.
        /// </summary>
        public double deltaF
        {
            get { return _deltaF_; }
            set
            {
                _deltaF_ = value;
                proc.UpdateDataFrameworkElement(this.tbdeltaU);
            }
        }

        /// <summary>
        /// Output level sent with every step; ReceiveMsg judges the reading at dFprm against 0.1 of
        /// it.
        /// </summary>
        public double dU
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                proc.UpdateDataFrameworkElement(this.tbU);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Latest measured value, written by ReceiveMsg on the UI thread.
        /// </summary>
        public double dAtek
        {
            get { return _dAtek_; }
            set
            {
                _dAtek_ = value;
                proc.UpdateDataFrameworkElement(this.tbAtek);
            }
        }

        /// <summary>
        /// Value at the first point at or above dFprm found by OnAnnotation; double.MinValue means
        /// none was found.
        /// </summary>
        public double dAtek_Z
        {
            get { return _dAtek_Z_; }
            set
            {
                _dAtek_Z_ = value;
                proc.UpdateDataFrameworkElement(this.tbAtek_Z);
            }
        }
        /// <summary>
        /// Frequency of the current step: Do advances it, and ReceiveMsg reads it as the frequency
        /// of the reading being plotted.
        /// </summary>
        public double dFtek
        {
            get { return _dFtek_; }
            set
            {
                _dFtek_ = value;
                proc.UpdateDataFrameworkElement(this.tbFtek);
            }
        }

        /// <summary>
        /// Level last sent to the output, shown in the status message.
        /// </summary>
        public double dAout
        {
            get { return _dAout_; }
            set
            {
                _dAout_ = value;
                proc.UpdateDataFrameworkElement(this.tbAout);
            }
        }

        /// <summary>
        /// Band results written by OnAnnotation; all four hold double.MinValue when no band was
        /// found or before a sweep.
        /// </summary>
        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set { _dFpolosa_Central = value; }
        }

        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set { _dFpolosa_Left = value; }
        }

        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set { _dFpolosa_Right = value; }
        }

        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }



        /// <summary>
        /// Range index saved to and loaded from the XML file; loaded values are cast to byte.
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
        /// Static, so shared by all instances; the mediator constructor sets it to iCountPoints.
        /// </summary>
        public static double dTpause { get; set; }

        /// <summary>
        /// Decides at start whether only the active series is cleared (true) or every series
        /// (false); saved as Graph_Nalogenie.
        /// </summary>
        public bool cb3Graph
        {
            get { return this._cb3Graph; }
            set { this._cb3Graph = value; proc.UpdateDataFrameworkElement(this.cb_Nalogenie); }
        }

        /// <summary>
        /// Writes the shared static limit, forwards it to the graph control when that control
        /// exists, and refreshes minX.
        /// </summary>
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                if (this.oxypGraph_AFC != null)
                {
                    this.oxypGraph_AFC.dXmin = value;
                }
                proc.UpdateDataFrameworkElement(this.minX);
            }
        }

        /// <summary>
        /// Same pattern as dXmin for the upper X limit and maxX.
        /// </summary>
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                if (this.oxypGraph_AFC != null)
                {
                    this.oxypGraph_AFC.dXmax = value;
                }
                proc.UpdateDataFrameworkElement(this.maxX);
            }
        }

        /// <summary>
        /// Same pattern as dXmin for the lower Y limit and minY.
        /// </summary>
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                if (this.oxypGraph_AFC != null)
                {
                    this.oxypGraph_AFC.dYmin = value;
                }
                proc.UpdateDataFrameworkElement(this.minY);
            }
        }

        /// <summary>
        /// Same pattern as dXmin for the upper Y limit and maxY.
        /// </summary>
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                if (this.oxypGraph_AFC != null)
                {
                    this.oxypGraph_AFC.dYmax = value;
                }
                proc.UpdateDataFrameworkElement(this.maxY);
            }
        }

        /// <summary>
        /// Marks the lower X limit as in use; after a file load the axes are reset only if none of
        /// the four flags is set.
        /// </summary>
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(this.cb_minX);
            }
        }

        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(this.cb_maxX);
            }
        }

        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(this.cb_minY);
            }
        }

        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                proc.UpdateDataFrameworkElement(this.cb_maxY);
            }
        }

        /// <summary>
        /// Handler for PolosasChanged; it takes no action.
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Measures the band where the curve crosses the horizontal line of the first annotation:
        /// it walks consecutive point pairs, collects every crossing with that line, and takes the
        /// first and last crossings as the band edges.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (this.oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // Picks the first series that has points and a non-empty title; if none
                    // qualifies, lS ends as the last series examined.
                    LineSeries lS = (LineSeries)this.oxypGraph_AFC.GetSeries(0);
                    foreach (LineSeries series in this.oxypGraph_AFC.mm.Model.Series)
                    {
                        lS = series;
                        if (lS.Points.Count > 0 && lS.Title != string.Empty)
                        {
                            break;
                        }
                    }

                    if (lS.Points.Count > 0 && this.oxypGraph_AFC.AssertAxes())
                    {
                        if (this.oxypGraph_AFC.mm.Model.Annotations != null)
                        {
                            if (this.oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                            {
                                // The reference segment lies at the annotation's Y and runs
                                // between the actual minimum and maximum of axis 1.
                                ScreenPoint pMaxN = new ScreenPoint(this.oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)this.oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                                ScreenPoint pMaxK = new ScreenPoint(this.oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)this.oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                                List<ScreenPoint> lp = new List<ScreenPoint>();
                                // double.MinValue marks not yet found; the test below against
                                // MinValue/2 detects that state.
                                zatuch = double.MinValue;
                                ScreenPoint s1 = new ScreenPoint(lS.Points[0].X, lS.Points[0].Y);
                                for (int i = 1; i < lS.Points.Count; i++)
                                {
                                    ScreenPoint s2 = new ScreenPoint(lS.Points[i].X, lS.Points[i].Y);

                                    // затухание на частоте приёма
                                    if (zatuch < double.MinValue / 2 && lS.Points[i].X >= dFprm)
                                    {
                                        // Only the first point at or above dFprm is taken, because
                                        // zatuch is no longer at its marker after this assignment.
                                        zatuch = dAtek_Z = lS.Points[i].Y;
                                    }

                                    ScreenPoint p;
                                    // proc.Crossing reports whether segment s1-s2 meets the
                                    // reference segment and returns the meeting point in p.
                                    if (proc_func_const.proc.Crossing(s1, s2, pMaxN, pMaxK, out p))
                                    {
                                        lp.Add(p);
                                    }

                                    s1 = s2; // переходим к следующей линии
                                }
                                // Example: crossings at 89000 and 91000 give left 89000, right
                                // 91000, width 2000 and centre 89000 + 1000 = 90000; a single
                                // crossing is treated as no band.
                                if (lp.Count > 1)
                                {
                                    this.dFpolosa_Left = lp[0].X;
                                    this.Param1 = this.dFpolosa_Left.ToString();
                                    this.dFpolosa_Right = lp[lp.Count - 1].X;
                                    this.Param3 = this.dFpolosa_Right.ToString();
                                    this.dFpolosa = lp[lp.Count - 1].X - lp[0].X;
                                    this.Param2 = this.dFpolosa.ToString();
                                    this.dFpolosa_Central = this.dFpolosa_Left + this.dFpolosa / 2;
                                    this.Param4 = this.dFpolosa_Central.ToString();
                                    Param8 = zatuch.ToString();

                                }
                                else // полосу не удалось найти
                                {
                                    this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = double.MinValue;
                                    this.Param1 = this.Param3 = this.Param2 = this.Param4 = "";
                                }
                            }
                        }
                    }
                }
                catch (Exception eee)
                {
                }
            }
        }

        /// <summary>
        /// Value read by OnAnnotation at the receive frequency and written to Param8;
        /// double.MinValue while unset.
        /// </summary>
        protected double zatuch { get; set; }


        /// <summary>
        /// Builds a byte with bit 1 set through proc.SetBit when boOn is true, or 0 otherwise, and
        /// sends it as message 90, command 39.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            byte b = 0;
            if (boOn)
            {
                b = (byte)proc.SetBit(b, 1);
            }
            base.SendMsg(90, 39, b);
        }

        /// <summary>
        /// Handles the reading for the current step: message 121 or 180 with command 35 carries a
        /// measured value, which is converted and shown in dAtek; when Do is waiting for it, the
        /// value is also fed through the iStep search, plotted and acknowledged so Do can step
        /// again. Nothing is handled while the window is hidden.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible)
            {
                return;
            }

            // Type code of oParam1 selects how the value is converted; it stays Empty when oParam1
            // is null.
            TypeCode t1 = TypeCode.Empty;
            if (oParam1 != null)
            {
                t1 = Type.GetTypeCode(oParam1.GetType());
            }

            if (message == 121 || message == 180)
            {
                switch (command)
                {
                    case 35:
                        {
                            double dU_ = Double.NaN;
                            // Nothing is processed unless boE is set; inside, -101234 remains when
                            // the payload is null or neither UInt64 nor Double.
                            if (this.boE)
                            {
                                dU_ = -101234;
                                if (oParam1 != null)
                                {
                                    if (t1 == TypeCode.UInt64)
                                    {
                                        ulong u64 = (ulong)oParam1;
                                        // A UInt64 payload is divided by the channel constant
                                        // (DIV_RMS_ADC1 for message 121, DIV_RMS_ADC2 for 180) and
                                        // the square root is taken; a raw value of 400 times the
                                        // constant gives 20.
                                        dU_ = Math.Sqrt(u64 / (message == 121 ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                    }
                                    if (t1 == TypeCode.Double)
                                    {
                                        dU_ = (double)oParam1;
                                    }
                                }

                                this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.dAtek = dU_;
                                    }
                                    ));

                                // Only a reading that Do asked for is plotted; readings at other
                                // times just update dAtek.
                                if (this.boReadyRead_Ampl)
                                {


                                    // Captured before the UI call, so the point is plotted at the
                                    // frequency that was output.
                                    double dF_ = dFtek; // сохраняем текущую частоту
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // The first reading after start seeds dPredU, because
                                        // onStart sets it negative.
                                        if(dPredU< 0) dPredU = dAtek;
                                        // Worked example with dFprm 90000 and step 1000: readings
                                        // start falling at 84000 (iStep 2); at 88000 the reading
                                        // no longer falls, so dPpredF becomes 89000, dFtek goes
                                        // back to 86000 and the step becomes 100; Do then steps
                                        // 86100, 86200 and so on, and the reading at 89100 passes
                                        // dPpredF, restoring step 1000 with iStep 4.
                                        switch (iStep)
                                        {
                                            case 0: // ничего не делаем
                                                // Returns from the UI action only; the code after
                                                // this Invoke still clears boReadyRead_Ampl and sets
                                                // boReadySend_Gen.
                                                return;
                                            case 1: // находим минимум
                                                if(dU_<dPredU)iStep = 2;
                                                break;
                                            case 2: // минимум пройден: возвращаемся назад и уменьшаем шаг частоты в 10 раз
                                               
                                                // The reading where the fall stops is not plotted
                                                // and dPredU keeps the previous value; Do's next
                                                // step starts from the lowered dFtek with the
                                                // smaller step.
                                                if(dU_>=dPredU)
                                                {
                                                    iStep = 3;
                                                    dPpredF = dF_ + deltaF; // граница уточнённого поиска
                                                    dFtek -= 2 * deltaF;
                                                    deltaF /= 10;
                                                    boReadySend_Gen = true;
                                                    return;
                                                }
                                                break;
                                            case 3: // ищем новый минимум
                                                // Refinement lasts until the reading's frequency
                                                // passes dPpredF; iStep 4 has no case, so later
                                                // readings are simply plotted.
                                                if(dPpredF < dF_)
                                                {
                                                    deltaF *=10;
                                                    iStep = 4;
                                                }    
                                                break;
                                                
                                        }
                                        this.oxypGraph_AFC.InsertPointToGraph(bNumberActiveGraph, dF_, dU_, 10);

                                        dPredU = dU_;  // сохраняем для проверки

                                        // Matches only once boFindUlf is set, that is on the step
                                        // Do clamped to dFprm; the reading is in tolerance when it
                                        // is at most 0.1 of dU, e.g. at most 0.2 for dU 2.
                                        if (Math.Abs(dF_ - dFprm) < 0.1 && boFindUlf) // нашли частоту Ulf
                                        {
                                            this.Param1 = dU_.ToString();
                                            this.Param5 = dFprm.ToString();
                                            this.Param3 = dU_ > 0.1 * dU ? "не в допуске" : "в допуске";
                                        }

                                        // Status text for message 10001 gives the frequency in
                                        // kHz, so 90000 Hz appears as 90.
                                        string sMsg = string.Format("на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3} В, шаг {4}", this.dAtek_Z, dFtek / 1000, this.dAtek, this.dAout, iStep);
                                        this.SendMsg(10001, 1, sMsg);

                                    }
                                    ));
                                    // Releases Do: the awaited reading is cleared here and
                                    // boReadySend_Gen is set below, which lets Do take the next
                                    // step.
                                    this.boReadyRead_Ampl = false;
                                    this.ui32_MultGet++;
                                    // Resets both timers so Do's 10 s timeout counts from this
                                    // reading, then rescales and redraws the plot.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.startTime_ = this.startTime_GetRMS_Tek = System.DateTime.Now;
                                        this.oxypGraph_AFC.onAutoScale(null, null);
                                        this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                    }
                                    ));
                                    this.boReadySend_Gen = true;

                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Gives the active series (1-based iNumGraph) a title and blanks every other title;
        /// OnAnnotation, _3dB_Click and GetParam pick the first non-empty series with a title, so
        /// this decides which curve they use. Returns 0, or -1 if iNumGraph - 1 is not a valid
        /// series.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (this.oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                {
                    // Default title when the caller gives none.
                    stTitle = "Z текущий";
                }
                if (this.oxypGraph_AFC.AssertGraphSeries())
                {
                    for (int i = 0; i < this.oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (this.oxypGraph_AFC.AssertGraph(i))
                        {
                            ((LineSeries)this.oxypGraph_AFC.GetSeries(i)).Title = iNumGraph - 1 == i ? stTitle : string.Empty;
                        }
                    }
                }
                return 0;
            }
            return -1;
        }

        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            {
                // Clears all series and resets the axes; sweep state and flags are left as they
                // are.
                this.startTime_GetRMS = System.DateTime.Now;
                this.oxypGraph_AFC.ClearPointsAllGraph();
                this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                this.oxypGraph_AFC.oxypGraph.RefreshPlot(false);
            }
        }

        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            this.oxypGraph_AFC.onAutoScale(sender, e);
        }

        /// <summary>
        /// Toggles between starting and stopping a sweep; Do calls it at sweep end and the start
        /// path calls it again on failure, each call flipping boStart_Stop.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // Message 10005 reports 901 on start and 902 on stop, together with the check number.
            this.SendMsg(10005, boStart_Stop ? 901 : 902, NumProverka);
            // Frequency input, dialog buttons and file buttons stay disabled while a sweep runs.
            tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
            this.btnStartStop.IsChecked = this.boStart_Stop;


            if (boStart_Stop)
            {

                this.SetParamRetom(null);

                {


                    // A negative dPredU makes the first reading seed the comparison; every band
                    // and attenuation result is marked unset with double.MinValue.
                    dPredU = -99999;
                    boFindUlf = false;
                    dFpolosa_Left = dFpolosa_Right = dFpolosa = dFpolosa_Central = dAtek_Z = zatuch = zatFpr = double.MinValue;
                    SetNorma();
                    // Set_F with its default true recentres the window and writes Param5.
                    this.Set_F();
                    ___Button___Старт_.Content = "Стоп";
                    if (this.cb3Graph)
                    {
                        this.bNumberActiveGraph = 1;
                        this.oxypGraph_AFC.ClearPointsGraph(bNumberActiveGraph);
                        SetTitleActiveGraph(this.bNumberActiveGraph, "хар-ка ЛФ");
                    }
                    else
                    {
                        this.bNumberActiveGraph = 1;
                        this.oxypGraph_AFC.ClearPointsAllGraph();
                        SetTitleActiveGraph(this.bNumberActiveGraph, "y=f(U)");
                    }
                    // Axis 0 is pinned to 0..1 and axis 1 to the sweep window before autoscaling.
                    if (this.oxypGraph_AFC.mm.Model.Axes != null)
                    {
                        if (this.oxypGraph_AFC.mm.Model.Axes.Count > 1)
                        {
                            this.oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                            this.oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
                            this.oxypGraph_AFC.mm.Model.Axes[1].Minimum = Math.Min(this.dF1, this.dF2);
                            this.oxypGraph_AFC.mm.Model.Axes[1].Maximum = Math.Max(this.dF1, this.dF2);
                        }
                    }

                    ___AutoMashtab__Click(null, null);
                    this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                    // The sweep starts at the lower window edge; the step ends as 1000 Hz,
                    // replacing the twentieth of the window assigned just before.
                    this.dFtek = Math.Min(this.dF1, this.dF2);
                    this.deltaF = Math.Abs(this.dF2 - this.dF1) / 20;
                    this.deltaF = 1000;


                }

                // Results read as not measured until the sweep fills them.
                Param1 = Param2 = Param3 = Param4 = Param5 = Param8 = "не изм.";

                this.boStop = false;
                this.byCount = 0;
                // Do starts before the device does; it idles until _boStart_ is set further down.
                this.Thread = new Thread(new ThreadStart(this.Do));
                this.Thread.Start();
                double d = 5;
                DateTime start = System.DateTime.Now;
                // Waits up to 5 s for the thread to become alive and warns the user if it does
                // not.
                while (!this.Thread.IsAlive)
                {
                    if ((DateTime.Now - start).TotalMilliseconds / 1000 > d)
                    {
                        System.Windows.MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (Thread.IsAlive)
                {
                    // Flags and counters are cleared before the output starts, so Do cannot step
                    // during setup.
                    this._boStart_ = false;
                    this.boReadyRead_Ampl = false; // частота ещё не задана.

                    this.boReadySend_Gen = false; // говорят в потоке, что частота выведена окончательно

                    this.ui32_GenSend = 0;
                    this.ui32_MultGet = 0;
                    this.ui32_MultSendGet = 0;

                    // Output starts at the first frequency with level dU; the input channel is
                    // started right after.
                    this.StartOut1(this.dFtek, this.dU, (byte)1, 0, (byte)0);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "АЧХ  СТАРТ ");
                    }
                    ));
                    this.StartIn2((byte)2, (byte)3, (byte)0, (byte)0, 3, true);

                    // далее ждём и проверим установку параметрови 
                    this.startTime_GetRMS = this.startTime_GetRMS_Tek = System.DateTime.Now;
                    // Pause of 2000 ms passed to proc.ThreadSleep before sweeping begins.
                    proc.ThreadSleep(2000, 50, false);
                    // Steps back once so Do's first increment lands on the lower edge: 80000 -
                    // 1000 = 79000, then 80000.
                    dFtek -= deltaF;
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    // With boReadyRead_Ampl true and boReadySend_Gen false, Do's first step waits
                    // for the next reading handled by ReceiveMsg or for its 10 s timeout.
                    boReadyRead_Ampl = true;
                    _boStart_ = true;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "АЧХ  начинаем ");
                    }));

                    // Enables the search; until now ReceiveMsg's iStep 0 case skipped plotting.
                    iStep = 1;
                }
                else // если поток не запустился, завершаем и пишем об этом
                {
                    // Failure path: marks the thread stopped and calls onStart again so the window
                    // returns to the stopped state.
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "АЧХ  опрос не запустился");
                    }));
                    onStart(null, null);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SendMsg(10001, 1, "АЧХ  стоп");
                }));
                // останавливаем тут
                ___Button___Старт_.Content = "Старт";
                // iStep 0 stops both stepping and plotting; the worker and both device channels
                // are then stopped.
                iStep = 0;
                boStop = true;
                RequestStopThread();
                StopOut1();
                StopIn2();

                boReadyRead_Ampl = false;

                _boStart_ = false;


                boStop = true;
                RequestStopThread();
                this.___AutoMashtab__Click(null, null);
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
        /// Set by Do when it clamps dFtek to dFprm, so the reading exactly at dFprm is recorded
        /// once per sweep; onStart clears it.
        /// </summary>
        bool boFindUlf;

        /// <summary>
        /// Поток циклического опроса
        /// </summary>
        public void Do()
        {
            // dP is the timeout in seconds after which Do forces the next step even if no reading
            // has arrived.
            double dP = 10;
            this.startTime_ = System.DateTime.Now;
            // Runs until boStop is set; each pass either waits or performs one frequency step on
            // the UI thread.
            while (!this.boStop)
            {
               // проверяем, идут ли данные. 
                if (!_boStart_)
                {
                    // если не идут, ждём и проверяем заново
                    proc.ThreadSleep(20, 50, false);
                    // The timer is held at now while idle, so the timeout counts only once
                    // sweeping has begun.
                    this.startTime_ = System.DateTime.Now;
                    continue;
                }
                // After 10 s without a reading the step is forced and the awaited reading is
                // dropped.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > dP) // прошло более dP секунд
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                // ждём, пока придёт готовность надо отправки генератора.
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40, 50, false);
                    continue;
                }
                // Loops without sleeping while a reading is awaited or the search is idle.
                if (boReadyRead_Ampl || iStep == 0)
                {
                    continue;
                }
                // The step runs on the UI dispatcher, the same thread on which ReceiveMsg changes
                // dFtek and deltaF during the search.
                Dispatcher.Invoke(new Action(() =>
                {
                    {
                        boReadySend_Gen = false;
                        dFtek += deltaF;

                        // With a 1000 Hz step from 80000 and dFprm 90000, 90000 is first reached
                        // with boFindUlf false; the next step, 91000, is clamped back to 90000,
                        // and that repeat reading is the one ReceiveMsg records.
                        if (dFtek > dFprm && !boFindUlf)
                        {
                            dFtek = dFprm;
                            boFindUlf = true;
                        }

                        // Sweep end: with a window top of 100000 and step 1000, the step to 101000
                        // passes 100500, so the curve is evaluated, the sweep is stopped through
                        // onStart and the loop ends.
                        if (dFtek > Math.Max(dF2, dF1) + deltaF / 2)
                        {
                            bo3db = false;
                            _3dB_Click(zatFpr);
                            onStart(null, null);
                            boStop = true;
                            return;
                        }

                        // Sends the new frequency at level dU to the output.
                        base.Out_U_F1_Out1(dFtek, dU, 0);
                        ui32_GenSend++;


                        this.dAout = dU;

                        // Wait time is the ADC1 measurement time from the driver parameters when
                        // present, otherwise 1000 ms, stretched by 1.25: 1000 becomes 1250 ms.
                        double dMsWait = 1000;
                        if (this.drv != null)
                        {
                            RetomHF64_Parameters p = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (p != null)
                            {
                                if (p.ADC1.ParamADC.dTimeIzmer.HasValue)
                                {
                                    dMsWait = (double)p.ADC1.ParamADC.dTimeIzmer.Value;
                                }
                            }
                        }
                        proc.ThreadSleep((int)(dMsWait * 1.25), 50, false);
                        // Message 80, command 45 follows the wait, and boReadyRead_Ampl is then
                        // set so Do waits for ReceiveMsg.
                        SendMsg(80, 45, null);

                        ui32_MultSendGet++;
                        // как только отправили запрос к генератору, ждём выдачи сигнала 
                        boReadyRead_Ampl = true;
                        startTime_ = System.DateTime.Now;
                    }

                }
                ));

            }
        }
        /// <summary>
        /// Sets boStop, waits up to 100 ms for Do to end, then aborts the thread and drops the
        /// reference; with no thread it only sets boStop.
        /// </summary>
        protected void RequestStopThread()
        {
            this.boStop = true;
            if (this.Thread != null)
            {
                this.Thread.Join(100);
                this.Thread.Abort();
            }
            this.Thread = null;
        }

        /// <summary>
        /// Lets the base class stop this window's worker through RequestStopThread.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }


        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // Applies the minimum and maximum axis settings held by the graph control.
            this.oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            
        }


        /// <summary>
        /// Lets the user pick a graph file, starting from the last path stored through
        /// proc.GetReesterData with key 2 or else from the Personal folder plus MainDir, then loads
        /// it and refreshes the range buttons.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + R64_PVZL.Properties.Resources.MainDir;
            // Collapses each doubled backslash into one.
            p = p.Replace("\\\\", "\\");

            string pFile = "RETOM_HF64_graph." + R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            string strPath = proc.GetReesterData((byte)2, "") as string;
            if (!string.IsNullOrEmpty(strPath))
            {
                string stPath = proc.GetFileName(strPath);
                if (!string.IsNullOrEmpty(stPath))
                {
                    pFile = stPath;
                }
                string str = proc.GetDirectoryName(strPath);
                if (!string.IsNullOrEmpty(str))
                {
                    p = str;
                }
            }
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.DefaultExt = R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            dlg.Filter = string.Format(R64_PVZL.Properties.Resources.strFilter_Graph, R64_PVZL.Properties.Resources.strFilter_Ext_Graph);
            dlg.FileName = pFile;
            dlg.InitialDirectory = p;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    // Remembers the chosen path for the next open or save dialog.
                    proc.SetReesterData((byte)2, dlg.FileName, "");
                    this.LoadXmlFileGraph(dlg.FileName);
                    // boLoad is true only while onSetIzmeritel updates the range buttons for the
                    // loaded instrument.
                    boLoad = true;
                    this.onSetIzmeritel();
                    boLoad = false;
                    // Axes are reset only when no manual axis limit is in use; otherwise the
                    // loaded limits stay in force.
                    if (!this.cbXmax && !this.cbYmax && !this.cbYmin && !this.cbXmin)
                    {
                        this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    }
                    this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
            }
        }



        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // Starting folder follows the same rules as in LoadGraphFromFile_Click, but only the
            // folder of the stored path is reused.
            string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + R64_PVZL.Properties.Resources.MainDir;
            p = p.Replace("\\\\", "\\");
            string str;
            string strPath = proc.GetReesterData((byte)2, "") as string;
            if (!string.IsNullOrEmpty(strPath))
            {
                str = proc.GetDirectoryName(strPath);
                if (!string.IsNullOrEmpty(str))
                {
                    p = str;
                }
            }
            // Ensures the starting folder exists before the dialog opens.
            proc.CheckCreateDirectory(p);
            int iYear;
            int iMonth;
            int iDay;
            DateTime d = DateTime.Now;
            iYear = d.Year;
            iMonth = d.Month;
            iDay = d.Day;
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.DefaultExt = R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            dlg.Filter = string.Format(R64_PVZL.Properties.Resources.strFilter_Graph, R64_PVZL.Properties.Resources.strFilter_Ext_Graph);
            // Suggested name carries the current day, month and year without zero padding.
            dlg.FileName = "RETOM_HF64_graph_" + iDay.ToString() + "." + iMonth.ToString() + "." + iYear.ToString() + "." + R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            dlg.InitialDirectory = p;
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK || dlg.FileName == "")
            {
                return;
            }
            proc.SetReesterData((byte)2, dlg.FileName, "");

            this.SaveXmlFileGraph(dlg.FileName);


        }

        /// <summary>
        /// Writes one XML file with an Info element (save time and assembly version), the
        /// base-class device settings, and a Parametrs element holding the axis limits, instrument,
        /// sweep and range settings and the graph data; any exception is shown in a message box and
        /// gives false.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            bool boOk = true;
            try
            {
                XmlTextWriter textWritter = new XmlTextWriter(xmlfile, Encoding.UTF8);
                textWritter.Formatting = Formatting.Indented;
                textWritter.WriteStartDocument();

                textWritter.WriteStartElement("RETOM-HF64");

                // пишем инфо о данных
                textWritter.WriteStartElement("Info");
                // The round-trip date format keeps the time zone kind.
                textWritter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // LoadXmlFileGraph compares this version with the running assembly and asks before
                // continuing when they differ.
                textWritter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                textWritter.WriteEndElement();


                // пишем конфиг прибора
                base.WriteParametrs_RETOM(textWritter);



                // пишем реестры
                textWritter.WriteStartElement("Parametrs");
                // Attributes must come before child elements, so Graph_Nalogenie is written first.
                textWritter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                textWritter.WriteStartElement("Window_Graph_MinX");
                textWritter.WriteAttributeString("Value", dXmin.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteStartElement("Window_Graph_MinY");
                textWritter.WriteAttributeString("Value", dYmin.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteStartElement("Window_Graph_MaxX");
                textWritter.WriteAttributeString("Value", dXmax.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteStartElement("Window_Graph_MaxY");
                textWritter.WriteAttributeString("Value", dYmax.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                textWritter.WriteEndElement();

                textWritter.WriteComment("Пара приборов");
                textWritter.WriteStartElement("Pribors");
                textWritter.WriteAttributeString("In", this.iCheckPribor.ToString(Ci));
                textWritter.WriteEndElement();

                textWritter.WriteComment("Данные генератора");
                textWritter.WriteStartElement("Generator");

                textWritter.WriteAttributeString("F1", this.dF1.ToString(Ci));
                textWritter.WriteAttributeString("F2", this.dF2.ToString(Ci));
                textWritter.WriteAttributeString("Fstep", this.deltaF.ToString(Ci));
                textWritter.WriteAttributeString("U", this.dU.ToString(Ci));
                textWritter.WriteEndElement();

                textWritter.WriteComment("Данные измерителя");
                textWritter.WriteStartElement("Izmeritel");
                textWritter.WriteAttributeString("Predel", this.iPredelU.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteComment("Данные графиков");
                textWritter.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                this.oxypGraph_AFC.SaveXmlFileGraph(textWritter);
                textWritter.WriteEndElement();

                // Closes Parametrs, which encloses all the elements after Info and the device
                // settings; WriteEndDocument then closes the root element.
                textWritter.WriteEndElement();
                textWritter.WriteEndDocument();
                textWritter.Flush();
                textWritter.Close();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("запись графика АЧХ  " + e.ToString());
                boOk = false;
                System.Windows.MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка записи", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            return boOk;
        }


        /// <summary>
        /// Reads settings in one forward pass, matching element names at any depth, then closes the
        /// file and passes the same path to the graph control, whose result is returned. A value
        /// that is missing or fails to parse leaves the current setting unchanged.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !System.IO.File.Exists(xmlfile))
            {
                return false;
            }
            bool boOk = true;
            try
            {
                double f;
                int temp;
                bool bOut;
                bOut = false;

                XmlTextReader textReader = new XmlTextReader(xmlfile);
                // A document type definition in the file raises an exception, which ends in the
                // error message below.
                textReader.DtdProcessing = DtdProcessing.Prohibit;

                {
                    while (!textReader.EOF)
                    {
                        textReader.Read();
                        if (textReader.NodeType == XmlNodeType.Element)
                        {
                            switch (textReader.Name)
                            {
                                case "Info":
                                    {
                                        string s0 = textReader.GetAttribute("SoftwareVersion");
                                        // MessageBoxEx is called with Yes as the default;
                                        // answering No closes the file and returns false.
                                        if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s0 &&
                                            MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                        {
                                            textReader.Close();
                                            return false;
                                        }
                                        break;
                                    }

                                case "Parametrs":
                                    {
                                        bOut = false;
                                        // Type_Graph is parsed but its value is discarded; only
                                        // Graph_Nalogenie is applied.
                                        bool.TryParse(textReader.GetAttribute("Type_Graph"), out bOut);
                                        bOut = false;
                                        if (bool.TryParse(textReader.GetAttribute("Graph_Nalogenie"), out bOut))
                                        {
                                            this.cb3Graph = bOut;
                                        }
                                        break;
                                    }
                                case "Window_Graph_MinX":
                                    {
                                        if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out f))
                                        {
                                            // Going through the setter also pushes the limit to
                                            // the graph control.
                                            dXmin = f;
                                        }
                                        bOut = false;
                                        if (bool.TryParse(textReader.GetAttribute("Used"), out bOut))
                                        {
                                            this.cbXmin = bOut;
                                        }
                                        break;

                                    }
                                case "Window_Graph_MinY":
                                    {
                                        if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out f))
                                        {
                                            dYmin = f;
                                        }
                                        bOut = false;
                                        if (bool.TryParse(textReader.GetAttribute("Used"), out bOut))
                                        {
                                            this.cbYmin = bOut;
                                        }
                                        break;
                                    }
                                case "Window_Graph_MaxX":
                                    {
                                        if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out f))
                                        {
                                            dXmax = f;
                                        }
                                        bOut = false;
                                        if (bool.TryParse(textReader.GetAttribute("Used"), out bOut))
                                        {
                                            this.cbXmax = bOut;
                                        }
                                        break;
                                    }
                                case "Window_Graph_MaxY":
                                    {
                                        if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out f))
                                        {
                                            dYmax = f;
                                        }
                                        bOut = false;
                                        if (bool.TryParse(textReader.GetAttribute("Used"), out bOut))
                                        {
                                            this.cbYmax = bOut;
                                        }
                                        break;
                                    }

                                case "Generator":
                                    {
                                        if (double.TryParse(textReader.GetAttribute("F1"), NumberStyles.Number, Ci, out f))
                                        {
                                            // The F1 and F2 setters rerun CheckErrorsParam.
                                            this.dF1 = f;
                                        }
                                        if (double.TryParse(textReader.GetAttribute("F2"), NumberStyles.Number, Ci, out f))
                                        {
                                            this.dF2 = f;
                                        }
                                        if (double.TryParse(textReader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out f))
                                        {
                                            this.deltaF = f;
                                        }
                                        if (double.TryParse(textReader.GetAttribute("U"), NumberStyles.Number, Ci, out f))
                                        {
                                            this.dU = f;
                                        }
                                        break;
                                    }
                                case "Izmeritel":
                                    {
                                        if (int.TryParse(textReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out temp))
                                        {
                                            // Cast to byte without a range check, so 300 would
                                            // become 44.
                                            this.iPredelU = (byte)temp;
                                        }
                                        break;
                                    }
                                case "Pribors":
                                    {
                                        if (int.TryParse(textReader.GetAttribute("In"), NumberStyles.Integer, Ci, out temp))
                                        {
                                            this.iCheckPribor = (byte)temp;
                                        }
                                        break;
                                    }
                                case "Data_Graph_":
                                    {
                                        int iCountGrapf = 0;
                                        if (int.TryParse(textReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out temp))
                                        {
                                            iCountGrapf = temp;
                                        }
                                        // A graph data element without a positive Count_Graph is
                                        // ignored: it holds the graph control's own copy, which the
                                        // control reads after this loop.
                                        if (iCountGrapf < 1)
                                        {
                                            textReader.Skip();
                                            break;
                                        }
                                        // пропускаем узлы до следующего элемента
                                        while (textReader.Read())
                                        {
                                            if (textReader.NodeType == XmlNodeType.EndElement || textReader.NodeType == XmlNodeType.Element)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }

                    }
                    textReader.Close();
                    // Graph points come from the graph control reading the file again; its result
                    // replaces boOk.
                    boOk = this.oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine("загрузка графика АЧХ  " + e.ToString());
                boOk = false;
                System.Windows.MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка чтения или отсутствует файл", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            return boOk;
        }


        // подбирает нужный тескст дял RadioButon в зависимости от настроек прибора
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            // Instruments 1 and 3 hide and disable both range buttons, 0, 2 and 4 show them with
            // their labels, and any other value changes nothing; the mediator constructor's
            // instrument 3 therefore hides them.
            switch (iPribor)
            {
                default:
                    {
                        return;
                    }
                case (int)0: // прибор ВЧ1
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.HiPredel.Visibility = this.LoPredel.Visibility = Visibility.Visible;
                    this.LoPredel.Content = "  3 В  ";
                    this.HiPredel.Content = " 300 В ";
                    break;
                case (int)2: // прибор ВЧ2
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.HiPredel.Visibility = this.LoPredel.Visibility = Visibility.Visible;
                    this.LoPredel.Content = " 100 мА ";
                    this.HiPredel.Content = "  1 А   ";
                    break;
                case (int)1: // прибор ВЧ3 ток
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = false;
                    this.HiPredel.Visibility = this.LoPredel.Visibility = Visibility.Collapsed;
                    this.LoPredel.Content = " 100 мА ";
                    this.HiPredel.Content = "  1 А   ";
                    break;
                case (int)4: // прибор ВЧ4
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.HiPredel.Visibility = this.LoPredel.Visibility = Visibility.Visible;
                    this.LoPredel.Content = "  1 В  ";
                    this.HiPredel.Content = " 100 В ";
                    break;
                case (int)3: // прибор ВЧ5 напряжение
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = false;
                    this.HiPredel.Visibility = this.LoPredel.Visibility = Visibility.Collapsed;
                    this.LoPredel.Content = "  1 В  ";
                    this.HiPredel.Content = " 100 В ";
                    break;
            }


        }

        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            // Both handlers refresh the range buttons from the current instrument.
            this.SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onSetIzmeritel()
        {
            this.SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // proc.GetFilename returns null when no file is chosen; otherwise the graph is saved
            // as PNG and its folder is opened.
            string file = proc.GetFilename((byte)3, ".png files|*.png", "png", true);
            if (file != null)
            {
                this.oxypGraph_AFC.oxypGraph.SaveBitmap(file, 0, 0, null);
                proc.OpenContainingFolder(file);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Always shows a notice that there is no table data.
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK, 10000, false);
        }



        private void onPrintGraph(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Evaluates the finished curve: finds the lowest reading in the first titled series,
        /// stores its frequency in Param2 and judges it against dFprm with a tolerance of dFprm/50.
        /// It also flips bo3db.
        /// </summary>
        private void _3dB_Click(double M)
        {
            this.bo3db = !this.bo3db;
            {

                if (this.oxypGraph_AFC != null)
                {
                    if (this.oxypGraph_AFC.AssertGraph(0))
                    {
                        double dMax = 0;
                        double dMin = 0;
                        double _dF = double.MinValue;
                        try
                        {

                            // Same series choice as in OnAnnotation: the first one with points and
                            // a non-empty title.
                            LineSeries lS = (LineSeries)this.oxypGraph_AFC.GetSeries(0);
                            foreach (var series in this.oxypGraph_AFC.mm.Model.Series)
                            {
                                lS = (LineSeries)series;
                                if (lS.Points.Count > 0 && lS.Title != string.Empty)
                                {
                                    break;
                                }
                            }
                            if (lS.Points.Count > 0 && this.oxypGraph_AFC.AssertAxes())
                            {
                                dMin = dMax = lS.Points[0].Y;
                                _dF = lS.Points[0].X;
                                for (int i = 1; i < lS.Points.Count; i++)
                                {
                                    if (lS.Points[i].Y >= dMax)
                                    {
                                        dMax = lS.Points[i].Y;
                                    }
                                    // With <=, the last of several equal minima supplies the
                                    // frequency.
                                    if (lS.Points[i].Y <= dMin)
                                    {
                                        dMin = lS.Points[i].Y;
                                        _dF = lS.Points[i].X;
                                    }
                                }

                                this.Param2 = _dF.ToString();

                                // Example: dFprm 90000 gives a tolerance of 1800 Hz, so a minimum
                                // at 91500 is in tolerance and one at 92000 is not.
                                if (Math.Abs(_dF - this.dFprm) > this.dFprm / 50)
                                {
                                    this.Param4 = "не в допуске";
                                }
                                else
                                {
                                    this.Param4 = "в допуске";
                                }

                            }
                        }
                        catch (Exception e)
                        { }
                    }
                }
            }

        }

        /// <summary>
        /// Loads stored parameters: validates Fprm, recentres the window, clears the graph and
        /// redraws the points stored for this NumProverka, then sizes axis 0 from their Y range.
        /// </summary>
        public override void SetParam(PVZL_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            // An invalid Fprm stores double.MinValue, which keeps the start button
            // disabled through CheckErrorsParam.
            if (CheckFreq(Fprm))
            {
                dFprm = Fprm;
            }
            else
            {
                dFprm = double.MinValue;
            }
            if (this.btnStartStop != null)
            {
                this.btnStartStop.IsEnabled = CheckFreq(Fprm);
            }
            SetNorma();
            this.Set_F(false);
            bNumberActiveGraph = 1;
            this.oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(this.bNumberActiveGraph, "хар-ка ЛФ");
            double max = double.NaN;
            double min = double.NaN;

            if (Data != null)
            {
                // Only the first stored result whose check number matches is drawn.
                var found = Data.FirstOrDefault(t => t.byNumberProv == this.NumProverka);
                if (found != null)
                {
                    if (found.CollectionPoints != null)
                    {
                        for (int i = 0; i < found.CollectionPoints.Count; i++)
                        {
                            Point p = found.CollectionPoints[i];
                            this.oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, p.X, p.Y);
                            if (i == 0)
                            {
                                min = max = p.Y;
                            }
                            else
                            {
                                if (p.Y > max)
                                {
                                    max = p.Y;
                                }
                                if (p.Y < min)
                                {
                                    min = p.Y;
                                }
                            }
                        }

                    }
                }

            }
            if (this.oxypGraph_AFC.mm.Model.Axes != null)
            {
                if (this.oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    // Widens the Y range by 5% outward for either sign: max 2 becomes 2.1, max -2
                    // about -1.905, min 1 about 0.952, min -1 becomes -1.05; with no points both
                    // stay NaN.
                    this.oxypGraph_AFC.mm.Model.Axes[0].Maximum = max < 0 ? max / 1.05 : max * 1.05;
                    this.oxypGraph_AFC.mm.Model.Axes[0].Minimum = min > 0 ? min / 1.05 : min * 1.05;
                    // NaN limits on axis 1 let the plot choose its range.
                    this.oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                    this.oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
                }
            }
            if (this.oxypGraph_AFC.oxypGraph.ActualModel != null)
            {
                this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
            }
            this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
            return;
        }


        private void SetNorma()
        {


        }



        /// <summary>
        /// Copies the points of the first titled non-empty series into ParamPoints before returning
        /// base.GetParam(); if no such series has points, ParamPoints is left empty.
        /// </summary>
        public override PVZL_Param_and_Result GetParam() // перепишем получение результатов работы модуля  
        {

            if (this.ParamPoints != null)
            {
                this.ParamPoints.Clear();
            }
            else
            {
                this.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<Point>();
            }
            if (this.oxypGraph_AFC != null)
            {
                if (this.oxypGraph_AFC.AssertGraph(0))
                {
                    try
                    {

                        LineSeries lS = (LineSeries)this.oxypGraph_AFC.GetSeries(0);
                        foreach (var series in this.oxypGraph_AFC.mm.Model.Series)
                        {
                            lS = (LineSeries)series;
                            if (lS.Points.Count > 0 && lS.Title != string.Empty)
                            {
                                break;
                            }
                        }
                        if (lS.Points.Count > 0 && this.oxypGraph_AFC.AssertAxes())
                        {
                            this.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<Point>();
                            foreach (var t in lS.Points)
                            {
                                ParamPoints.Add(new Point(t.X, t.Y));
                            }
                        }
                    }
                    catch (Exception e)
                    { }
                }
            }
            return base.GetParam();
        }
    }
}
