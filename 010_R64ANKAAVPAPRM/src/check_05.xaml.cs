namespace R64_ANKA_AVPA_PRM
{
    using common_sp;
    using DrvRetHF64;
    using OxyPlot;
    using R64_ANKA_AVPA_PRM.Properties;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;

    public partial class check_05 : CheckMain
    {
        /// <summary>
        /// startTime_GetRMS_Tek is refreshed each time a reply is plotted; startTime_GetRMS is
        /// reset when a sweep starts or the points are cleared.
        /// </summary>
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// One-based number of the series that receives points; SetTitleActiveGraph and the graph
        /// control turn it into index 0 for series 0.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        private int countBase = 0x10000;
        private int countMaxEl_1 = 0x200000;
        private int countMaxEl_2 = 0x400000;
        /// <summary>
        /// Selects which range buttons and labels SetTextForPredel shows; it is saved and loaded as
        /// the "In" attribute of Pribors and cast to byte on load.
        /// </summary>
        private byte iCheckPribor;
        private int icountprov;
        private int iCount20 = 0x30;
        /// <summary>
        /// Backing fields for the properties further down, whose setters refresh bound controls and
        /// in some cases re-run parameter checks, so writes should go through the properties.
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
        /// <summary>
        /// Band edges, width and centre found by OnAnnotation; double.MinValue marks "no band
        /// found" and is what a new sweep resets them to.
        /// </summary>
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;
        private double Ampl;
        private byte _iPredelU;
        /// <summary>
        /// The XML file is written and parsed with the invariant culture, so a saved graph reads
        /// back the same whatever the machine's regional settings.
        /// </summary>
        private CultureInfo Ci = CultureInfo.InvariantCulture;
        private bool _cb3Graph;
        /// <summary>
        /// Static, so every check_05 window shares the same manual axis limits; the dXmin..dYmax
        /// setters also copy each value to the graph control.
        /// </summary>
        private static double _dXmin = 0.0;
        private static double _dXmax = 0.0;
        private static double _dYmin = 0.0;
        private static double _dYmax = 0.0;
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;
        /// <summary>
        /// Chooses in _3dB_Click between a level below the maximum and one above the minimum;
        /// _3dB_Click clears it before computing the level.
        /// </summary>
        private bool bo3db = true;
        private bool bo1111;
        /// <summary>
        /// Run toggle flipped by every onStart call; true means a sweep is running and the file and
        /// dialog buttons are disabled.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// Counters of generator commands, plotted replies and measurement requests, reset when a
        /// sweep starts.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake pair shared by Do and ReceiveMsg: Do sets boReadyRead_Ampl after requesting a
        /// measurement; ReceiveMsg clears it, plots the reading and sets boReadySend_Gen so Do may
        /// move to the next frequency.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        private byte byCount;
        /// <summary>
        /// Worker thread running Do; created in onStart and cleared by RequestStopThread.
        /// </summary>
        private Thread Thread;
        /// <summary>
        /// boStop ends the Do loop; _boStart_ keeps Do idling until onStart has set up the
        /// generator and meter.
        /// </summary>
        private volatile bool boStop;
        private volatile bool _boStart_;
        /// <summary>
        /// Sweep phase: 0 when idle (Do takes no step and ReceiveMsg plots nothing), 1 during a
        /// sweep; ReceiveMsg also plots nothing for 2.
        /// </summary>
        private int iStep;
        private double[] arr2;
        /// <summary>
        /// True only while onSetIzmeritel runs right after a graph file has been loaded.
        /// </summary>
        private bool boLoad;
        /// <summary>
        /// Attenuation in dB plotted at the step within (deltaF − 100) / 2 of dFprm; it becomes the
        /// reference for the 3 dB line, with double.MinValue meaning none was seen.
        /// </summary>
        private double zatFpr;

        /// <summary>
        /// Allocates the parameter arrays (300 values, 5 graph strings) before InitializeComponent,
        /// then hands the connect button to the base class.
        /// </summary>
        public check_05()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            this.InitializeComponent();
            base.sbRetomHFConnect = this.spButton;
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the property setters below find
        /// their bound controls already created.
        /// </summary>
        public check_05(proc_func_const.GroupMediator Mediator) : this()
        {
            base.SetMediator(Mediator);
            this.iCheckPribor = 3;
            this.oxypGraph_AFC.ReesterTypeRecord = 3;
            this.iPredelU = 2;
            this.cb3Graph = true;
            // Results start at the double.MinValue "not measured" sentinel that OnAnnotation and
            // _3dB_Click test for.
            this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = this.dAtek_Z = double.MinValue;
            this.dF1 = 0.0;
            this.dF2 = 120.0;
            this.deltaF = 1.0;
            this.dU = 0.5;
            this.dF1 = 0.0;
            this.dF2 = 120.0;
            this.deltaF = 1.0;
            this.dU = 1.0;
            this.dF1 = 210000.0;
            this.dF2 = 10000.0;
            this.deltaF = 1000.0;
            this.dU = 2.0;
            this.dF1 = 0.0;
            this.dF2 = 120.0;
            this.deltaF = 1.0;
            this.dU = 0.0;
            // These write the static limits shared by all instances and, through the setters, the
            // graph control's copies.
            dXmin = 0.0;
            dXmax = 120.0;
            dYmin = 0.0;
            dYmax = 120.0;
            dTpause = 15.0;
            this.dF1 = 0.0;
            this.dF2 = 120.0;
            this.deltaF = 1.0;
            this.dU = 2.0;
            this.dFprm = 285000.0;
            this.InitializeComponent();
            base.sbRetomHFConnect = this.spButton;
            // After these assignments the sweep centres on 242000 Hz: Set_F derives dF1 = 212000
            // and dF2 = 272000, then the step is 1000 Hz and the level 4.
            this.dFprm = 242000.0;
            this.Set_F();
            this.deltaF = 1000.0;
            this.dU = 4.0;
            // Axes[0] is the dB axis (0..100) and Axes[1] the frequency axis (0..1.2 MHz); the
            // rest of the class relies on this order.
            if (this.oxypGraph_AFC.AssertAxes())
            {
                OxyPlot.Axes.Axis axis1 = this.oxypGraph_AFC.mm.Model.Axes[0];
                axis1.Title = "дБ";
                axis1.Maximum = 100.0;
                axis1.Minimum = 0.0;
                OxyPlot.Axes.Axis axis = this.oxypGraph_AFC.mm.Model.Axes[1];
                axis.Title = "Гц";
                axis.Maximum = 1200000.0;
                axis.Minimum = 0.0;
            }
            this.oxypGraph_AFC.mm.PolosasChanged += new EventHandler<EventArgs>(this.OnPolosa);
        }

        /// <summary>
        /// Derives the sweep band from dFprm and publishes it in Param5; for dFprm = 242000 it
        /// gives dF1 = 212000 and dF2 = 272000. ToString() here uses the current culture, unlike
        /// the XML writer.
        /// </summary>
        private void Set_F()
        {
            base.Param5 = this.dFprm.ToString();
            this.dF1 = this.dFprm - 30000.0;
            this.dF2 = this.dFprm + 30000.0;
        }

        /// <summary>
        /// Attenuation at the first plotted point at or above dFprm, found by OnAnnotation; stays
        /// double.MinValue when no such point exists.
        /// </summary>
        protected double zatuch { get; set; }

        private void OnPolosa(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Derives the band from the level line: walks the plotted curve segment by segment,
        /// collects the points proc.Crossing yields against the horizontal line at
        /// Annotations[0].Y, and treats the first and last crossing as the band edges. Any
        /// exception, including a series that is not a LineSeries, is swallowed and leaves the
        /// previous results.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (this.oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // Picks the first series that has points and a non-empty title, which
                    // SetTitleActiveGraph gives only to the active series; if none matches, the
                    // last series in the model is used.
                    LineSeries series = (LineSeries)this.oxypGraph_AFC.GetSeries(0);
                    foreach (Series item in this.oxypGraph_AFC.mm.Model.Series)
                    {
                        series = (LineSeries)item;
                        if ((series.Points.Count > 0) && (series.Title != string.Empty))
                        {
                            break;
                        }
                    }
                    if ((series.Points.Count > 0) && this.oxypGraph_AFC.AssertAxes())
                    {
                        ScreenPoint point = new ScreenPoint(series.Points[0].X, series.Points[0].Y);
                        if ((this.oxypGraph_AFC.mm.Model.Annotations != null) && (this.oxypGraph_AFC.mm.Model.Annotations.Count > 0))
                        {
                            LineAnnotation annotation = (LineAnnotation)this.oxypGraph_AFC.mm.Model.Annotations[0];
                            // The level segment spans the current visible range of the frequency
                            // axis, so crossings outside the visible range are not found.
                            ScreenPoint point2 = new ScreenPoint(this.oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, annotation.Y);
                            ScreenPoint point3 = new ScreenPoint(this.oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, annotation.Y);
                            List<ScreenPoint> list = new List<ScreenPoint>();
                            // Reset so the first point at or above dFprm is caught below; the test
                            // against −8.99e307 (half of double.MinValue) means "still unset". The
                            // loop starts at index 1, so point 0 is only used as a segment start.
                            this.zatuch = double.MinValue;
                            int index = 1;
                            while (index < series.Points.Count)
                            {
                                ScreenPoint point4 = new ScreenPoint(series.Points[index].X, series.Points[index].Y);
                                if ((this.zatuch < -8.9884656743115795E+307) && (series.Points[index].X >= this.dFprm))
                                {
                                    this.dAtek_Z = this.zatuch = series.Points[index].Y;
                                }
                                ScreenPoint item = new ScreenPoint();
                                if (proc_func_const.proc.Crossing(point, point4, point2, point3, out item))
                                {
                                    list.Add(item);
                                }
                                point = point4;
                                index++;
                            }
                            // At least two crossings are needed for a band. Example: crossings at
                            // 238500 and 246000 Hz give left 238500, right 246000, width 7500 and
                            // centre 242250.
                            if (list.Count > 1)
                            {
                                this.dFpolosa_Right = list[list.Count - 1].X;
                                base.Param3 = this.dFpolosa_Right.ToString();
                                this.dFpolosa = list[list.Count - 1].X - list[0].X;
                                base.Param2 = this.dFpolosa.ToString();
                                this.dFpolosa_Left = list[0].X;
                                base.Param1 = this.dFpolosa_Left.ToString();
                                this.dFpolosa_Central = this.dFpolosa_Left + (this.dFpolosa / 2.0);
                                base.Param4 = this.dFpolosa_Central.ToString();
                                base.Param8 = this.zatuch.ToString();
                            }
                            else
                            {
                                // With fewer than two crossings the band is reported as not found
                                // and Param1–Param4 are emptied; Param8 keeps its value.
                                this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = double.MinValue;
                                base.Param1 = base.Param2 = base.Param3 = base.Param4 = "";
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a flag byte with bit 1 set via proc.SetBit when switching on, or 0 when off, and
        /// sends it with message 90, command 39.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            byte bits = 0;
            if (boOn)
            {
                bits = (byte) proc_func_const.proc.SetBit((uint) bits, 1);
            }
            this.SendMsg(90L, 39L, bits, null, null, null, null, null);
        }

        /// <summary>
        /// Handles measurement replies: message 121 or 180 with command 0x23, only while the window
        /// is visible. The reading always refreshes dAtek; when Do is waiting for a reply it is
        /// also plotted and Do is released for the next step.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (base.IsVisible)
            {
                // TypeCode.Empty for a null payload, so neither conversion branch below runs.
                TypeCode typeCode = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
                if ((message == 121L) || (message == 180L))
                {
                    switch (command)
                    {
                        case 0x23L:
                        {
                            if (this.boE)
                            {
                                // Placeholder reading kept when the payload is null or of any type
                                // other than UInt64 or Double.
                                double _dU__ = -101234.0;
                                if (oParam1 != null)
                                {
                                    if (typeCode == TypeCode.UInt64)
                                    {
                                        ulong num = (ulong) oParam1;
                                        // A raw UInt64 is divided by the divisor for the reporting
                                        // channel (121 or 180) and square-rooted; a Double payload
                                        // is taken as is.
                                        _dU__ = Math.Sqrt(num / ((message == 121L) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                    }
                                    if (typeCode == TypeCode.Double)
                                    {
                                        _dU__ = (double) oParam1;
                                    }
                                }
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    this.dAtek = _dU__;
                                }), new object[0]);
                                // Only the first reply after a request is plotted; clearing
                                // boReadyRead_Ampl below makes later replies update dAtek alone
                                // until Do asks again.
                                if (this.boReadyRead_Ampl)
                                {
                                    // dFtek is read once, so the point is plotted at the frequency
                                    // of the current step.
                                    double dF_ = this.dFtek;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        switch (this.iStep)
                                        {
                                            case 0:
                                            case 2:
                                                break;

                                            default:
                                                // proc.ConvertVTodB turns the measured voltage,
                                                // together with the generator level dU, into the dB
                                                // value that is plotted and shown.
                                                this.dAtek_Z = proc_func_const.proc.ConvertVTodB(_dU__, 6, 75.0, this.dU, 75.0);
                                                this.oxypGraph_AFC.AddPointToGraph((int) this.bNumberActiveGraph, dF_, this.dAtek_Z);
                                                // With deltaF = 1000 the tolerance is (1000 − 100) /
                                                // 2 = 450 Hz, so on a 1000 Hz grid at most one step
                                                // lands close enough to dFprm: 242000 qualifies,
                                                // 241000 and 243000 do not.
                                                if (Math.Abs((double) (dF_ - this.dFprm)) < ((this.deltaF - 100.0) / 2.0))
                                                {
                                                    this.zatFpr = this.dAtek_Z;
                                                }
                                                this.SendMsg(0x2711L, 1L, string.Format("на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3} В, шаг {4}", new object[]
                                                {
                                                    this._dAtek_Z_,
                                                    this.dFtek / 1000.0,
                                                    this._dAtek_,
                                                    this.dAout,
                                                    this.iStep
                                                }), null, null, null, null);
                                                break;
                                        }
                                    }), new object[0]);
                                    this.boReadyRead_Ampl = false;
                                    this.ui32_MultGet += 1u;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.startTime_GetRMS_Tek = DateTime.Now;
                                        // Axes are rescaled automatically only when none of the
                                        // four manual limits is ticked; otherwise the manual
                                        // limits are applied again.
                                        if (((!this.cbXmax && !this.cbYmax) && (!this.cbYmin && !this.cbXmin)))
                                        {
                                            this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                                            this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                        }
                                        else
                                        {
                                            this.oxypGraph_AFC.Set_AXES_MinMax();
                                        }
                                    }), new object[0]);
                                    // Set last, after the point is plotted, so Do cannot change
                                    // dFtek while this reply is being handled.
                                    this.boReadySend_Gen = true;
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            this.oxypGraph_AFC.onAutoScale(sender, e);
        }

        /// <summary>
        /// Clears every series and rescales the axes; the start-time stamp is reset with it.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            this.startTime_GetRMS = DateTime.Now;
            this.oxypGraph_AFC.ClearPointsAllGraph();
            this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
            this.oxypGraph_AFC.oxypGraph.RefreshPlot(false);
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            this.oxypGraph_AFC.Set_AXES_MinMax();
        }

        /// <summary>
        /// Worker loop run on Thread: it idles until _boStart_ is set, then, whenever ReceiveMsg
        /// has released it, advances dFtek by deltaF, drives the generator, waits for the meter and
        /// requests one reading. Each step runs inside Dispatcher.Invoke, so frequencies,
        /// properties and controls are changed on the UI thread.
        /// </summary>
        public void Do()
        {
            double timeoutSec = 10.0;
            DateTime _startTime_ = DateTime.Now;
            while (!this.boStop)
            {
                if (!this._boStart_)
                {
                    proc_func_const.proc.ThreadSleep(20.0, 50, false);
                }
                else
                {
                    // If no reply has come within 10 s of the last request, the handshake is
                    // forced forward: that step gets no point and the sweep moves on rather than
                    // stalling.
                    if (((DateTime.Now - _startTime_).TotalMilliseconds / 1000.0) > timeoutSec)
                    {
                        this.boReadySend_Gen = true;
                        this.boReadyRead_Ampl = false;
                    }
                    if (!this.boReadySend_Gen)
                    {
                        proc_func_const.proc.ThreadSleep(40.0, 50, false);
                    }
                    else if (!this.boReadyRead_Ampl && (this.iStep != 0))
                    {
                        // Runs only when ReceiveMsg has released the step, no reading is pending
                        // and a sweep phase is active.
                        base.Dispatcher.Invoke(new Action(delegate ()
                        {
                            this.boReadySend_Gen = false;
                            this.dFtek += this.deltaF;
                            // Past the upper frequency the sweep ends: the 3 dB line is placed
                            // from zatFpr, onStart toggles the window back to stopped, and boStop
                            // ends this loop.
                            if (this.dFtek > Math.Max(this.dF2, this.dF1))
                            {
                                this.bo3db = false;
                                this._3dB_Click(this.zatFpr);
                                this.onStart(null, null);
                                this.boStop = true;
                            }
                            else
                            {
                                base.Out_U_F1_Out1(this.dFtek, this.dU, 0.0);
                                this.ui32_GenSend += 1u;
                                this.dAout = this.dU;
                                // Waits 1000 ms after retuning, then 1.25 times the meter's
                                // measuring time (1000 ms when the driver reports none, giving
                                // 1250 ms) before asking for a reading.
                                proc_func_const.proc.ThreadSleep(1000.0, 50, false);
                                double time = 1000.0;
                                if (base.drv != null)
                                {
                                    RetomHF64_Parameters parameters = ((CDrvRetom) base.drv)._RetomHF64_Parameters_;
                                    if ((parameters != null) && parameters.ADC1.ParamADC.dTimeIzmer.HasValue)
                                    {
                                        time = (double) parameters.ADC1.ParamADC.dTimeIzmer.Value;
                                    }
                                }
                                proc_func_const.proc.ThreadSleep((double) (int) (time * 1.25), 50, false);
                                // Requests a reading (message 20, command 45); the reply comes
                                // back through ReceiveMsg.
                                this.SendMsg(20L, 45L, null, null, null, null, null, null);
                                this.ui32_MultSendGet += 1u;
                                this.boReadyRead_Ampl = true;
                                // Restarts the 10 s reply timeout from this request.
                                _startTime_ = DateTime.Now;
                            }
                        }), new object[0]);
                    }
                }
            }
        }

        public override void RequestStopAllThread()
        {
            this.RequestStopThread();
        }

        /// <summary>
        /// Sets boStop so Do leaves its loop, allows the thread up to 100 ms to finish, then aborts
        /// it and drops the reference; with no thread only the flag is set.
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
        /// Writes settings and the curve to an XML file and returns true on success. On any
        /// exception it logs, shows an error box and returns false; an empty path returns false
        /// without writing.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            bool flag1 = true;
            try
            {
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8) {
                    Formatting = Formatting.Indented
                };
                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");
                writer.WriteStartElement("Info");
                // The version written here is compared with the running assembly's version by
                // LoadXmlFileGraph, which asks before loading a file from a different version.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();
                base.WriteParametrs_RETOM(writer);
                // Parametrs stays open until the end, so the window limits, Pribors, Generator,
                // Izmeritel and Data_Graph_ are all written inside it.
                writer.WriteStartElement("Parametrs");
                writer.WriteAttributeString("Graph_Nalogenie", this.cb3Graph.ToString(this.Ci));
                writer.WriteStartElement("Window_Graph_MinX");
                writer.WriteAttributeString("Value", this.dXmin.ToString(this.Ci));
                writer.WriteAttributeString("Used", this.cbXmin.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MinY");
                writer.WriteAttributeString("Value", this.dYmin.ToString(this.Ci));
                writer.WriteAttributeString("Used", this.cbYmin.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxX");
                writer.WriteAttributeString("Value", this.dXmax.ToString(this.Ci));
                writer.WriteAttributeString("Used", this.cbXmax.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxY");
                writer.WriteAttributeString("Value", this.dYmax.ToString(this.Ci));
                writer.WriteAttributeString("Used", this.cbYmax.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors");
                writer.WriteAttributeString("In", this.iCheckPribor.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные генератора");
                writer.WriteStartElement("Generator");
                writer.WriteAttributeString("F1", this.dF1.ToString(this.Ci));
                writer.WriteAttributeString("F2", this.dF2.ToString(this.Ci));
                writer.WriteAttributeString("Fstep", this.deltaF.ToString(this.Ci));
                writer.WriteAttributeString("U", this.dU.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel");
                writer.WriteAttributeString("Predel", this.iPredelU.ToString(this.Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные графиков");
                writer.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                this.oxypGraph_AFC.SaveXmlFileGraph(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine("запись графика АЧХ  " + exception.ToString());
                flag1 = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + exception.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return flag1;
        }

        /// <summary>
        /// Copies the band results and the plotted curve into the base parameters, then returns the
        /// base result. ParamPoints is emptied first, so without a titled series with points (or
        /// after a swallowed exception) no points are reported.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            base.Param1 = this.dFpolosa_Left.ToString();
            base.Param3 = this.dFpolosa_Right.ToString();
            base.Param2 = this.dFpolosa.ToString();
            base.Param4 = this.dFpolosa_Central.ToString();
            base.Param5 = this.dFprm.ToString();
            base.Param8 = this.zatuch.ToString();
            if (base.ParamPoints != null)
            {
                base.ParamPoints.Clear();
            }
            else
            {
                base.ParamPoints = new ObservableCollection<Point>();
            }
            if ((this.oxypGraph_AFC != null) && this.oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    // Same series choice as OnAnnotation: the first series with points and a
                    // non-empty title.
                    LineSeries series = (LineSeries)this.oxypGraph_AFC.GetSeries(0);
                    foreach (Series item in this.oxypGraph_AFC.mm.Model.Series)
                    {
                        series = (LineSeries)item;
                        if ((series.Points.Count > 0) && (series.Title != string.Empty))
                        {
                            break;
                        }
                    }
                    if ((series.Points.Count > 0) && this.oxypGraph_AFC.AssertAxes())
                    {
                        base.ParamPoints = new ObservableCollection<Point>();
                        foreach (DataPoint point in series.Points)
                        {
                            base.ParamPoints.Add(new Point(point.X, point.Y));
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
        /// Restores a saved result: the base parameters are applied first, then each string that
        /// parses overwrites its field, while null or unparsable ones leave the current value. The
        /// stored points for NumProverka are redrawn on series 1 and the axes reset to automatic.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            double result = 0.0;
            if ((base.Param1 != null) && proc_func_const.proc.DoubleTryParse(base.Param1, out result, NumberStyles.Number))
            {
                this.dFpolosa_Left = result;
            }
            if ((base.Param2 != null) && proc_func_const.proc.DoubleTryParse(base.Param2, out result, NumberStyles.Number))
            {
                this.dFpolosa = result;
            }
            if ((base.Param3 != null) && proc_func_const.proc.DoubleTryParse(base.Param3, out result, NumberStyles.Number))
            {
                this.dFpolosa_Right = result;
            }
            if ((base.Param4 != null) && proc_func_const.proc.DoubleTryParse(base.Param4, out result, NumberStyles.Number))
            {
                this.dFpolosa_Central = result;
            }
            if ((base.Param5 != null) && proc_func_const.proc.DoubleTryParse(base.Param5, out result, NumberStyles.Number))
            {
                this.dFprm = result;
            }
            // Runs after Param5 has been parsed because the norm texts depend on dFprm.
            this.SetNorma();
            if ((base.Param8 != null) && proc_func_const.proc.DoubleTryParse(base.Param8, out result, NumberStyles.Number))
            {
                this.dAtek_Z = this.zatuch = result;
            }
            this.bNumberActiveGraph = 1;
            this.oxypGraph_AFC.ClearPointsAllGraph();
            this.SetTitleActiveGraph((int) this.bNumberActiveGraph, "АЧХ");
            if (base.Data != null)
            {
                // Picks the first stored check whose number equals NumProverka; with none, the
                // graph stays empty.
                ListParamProverka proverka = base.Data.FirstOrDefault<ListParamProverka>(t => t.byNumberProv == base.NumProverka);
                if ((proverka != null) && (proverka.CollectionPoints != null))
                {
                    foreach (Point point in proverka.CollectionPoints)
                    {
                        this.oxypGraph_AFC.AddPointToGraph((int) this.bNumberActiveGraph, point.X, point.Y);
                    }
                }
            }
            // NaN limits let OxyPlot choose the axis ranges from the data.
            if (((this.oxypGraph_AFC.mm.Model.Axes != null) && (this.oxypGraph_AFC.mm.Model.Axes.Count > 1)))
            {
                this.oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                this.oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                this.oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                this.oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
            }
            if ((this.oxypGraph_AFC.oxypGraph.ActualModel != null))
            {
                this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
            }
            this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

        /// <summary>
        /// Writes the norm texts Param6 and Param7 from uiTypeProv and dFprm. Example: type 0 with
        /// dFprm = 242000 falls in the &lt; 300000 branch. Any uiTypeProv other than 0, 1 or 2
        /// leaves both texts unchanged.
        /// </summary>
        private void SetNorma()
        {
            switch (base.uiTypeProv)
            {
                case 0:
                    if (this.dFprm < 60000.0)
                    {
                        base.Param6 = "3,0...5,0 кГц";
                        base.Param7 = "36...60 кГц";
                    }
                    else if (this.dFprm < 120000.0)
                    {
                        base.Param6 = "4,0...6,0 кГц";
                        base.Param7 = "60,5...120 кГц";
                    }
                    else if (this.dFprm < 300000.0)
                    {
                        base.Param6 = "11,5...14,5 кГц";
                        base.Param7 = "120,5...300 кГц";
                    }
                    else if (this.dFprm < 400000.0)
                    {
                        base.Param6 = "17,5...22,5 кГц";
                        base.Param7 = "300,5...400 кГц";
                    }
                    else
                    {
                        base.Param6 = "22,0...28,0 кГц";
                        base.Param7 = "401...1000 кГц";
                    }
                    break;

                case 1:
                    if (this.dFprm < 200000.0)
                    {
                        base.Param6 = "3...5 кГц";
                        base.Param7 = "36...200 кГц";
                    }
                    else if (this.dFprm < 300000.0)
                    {
                        base.Param6 = "5...7 кГц";
                        base.Param7 = "200,5...300 кГц";
                    }
                    else if (this.dFprm < 400000.0)
                    {
                        base.Param6 = "7...9 кГц";
                        base.Param7 = "300,5...400 кГц";
                    }
                    else if (this.dFprm < 500000.0)
                    {
                        base.Param6 = "9...11 кГц";
                        base.Param7 = "4015...500 кГц";
                    }
                    else
                    {
                        base.Param6 = "17...19 кГц";
                        base.Param7 = "501...600 кГц";
                    }
                    break;

                case 2:
                    base.Param6 = "1,8...2,2 кГц";
                    base.Param7 = "36...600 кГц";
                    break;
            }
        }

        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is the user's documents plus MainDir, with doubled backslashes
            // collapsed; a path remembered in registry slot 2 replaces it.
            string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            myDocumentsPath = myDocumentsPath.Replace(@"\\", @"\");
            string par1 = (string) proc_func_const.proc.GetReesterData(2, "");
            if (!string.IsNullOrEmpty(par1))
            {
                string directoryName = proc_func_const.proc.GetDirectoryName(par1);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    myDocumentsPath = directoryName;
                }
            }
            proc_func_const.proc.CheckCreateDirectory(myDocumentsPath);
            DateTime now = DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;
            // The suggested file name carries the day, month and year without zero padding.
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = "RETOM_HF64_graph_" + day.ToString() + "." + month.ToString() + "." + year.ToString() + "." + Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = myDocumentsPath
            };
            if ((dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (dialog.FileName != ""))
            {
                // Remembers the chosen path in slot 2 so the next save or load dialog opens there.
                proc_func_const.proc.SetReesterData(2, dialog.FileName, "");
                this.SaveXmlFileGraph(dialog.FileName);
            }
        }

        /// <summary>
        /// Gives the title only to series iNumGraph − 1 and blanks every other title; the series
        /// searches in OnAnnotation, GetParam and _3dB_Click rely on this to find the active curve.
        /// Returns −1 when that series does not exist, otherwise 0.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (!this.oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                return -1;
            }
            // An empty title is replaced by a default so the active series is never left untitled.
            if ((stTitle == string.Empty) || (stTitle == ""))
            {
                stTitle = "Z текущий";
            }
            if (this.oxypGraph_AFC.AssertGraphSeries())
            {
                for (int counter=0; counter < this.oxypGraph_AFC.GetSeriesCount(); counter++)
                {
                    if (this.oxypGraph_AFC.AssertGraph(counter))
                    {
                        (this.oxypGraph_AFC.GetSeries(counter) as LineSeries).Title = (iNumGraph - 1) == counter ? stTitle : string.Empty;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Shows and enables the two range buttons, with their labels, for pribor 0, 2 and 4, and
        /// collapses and disables them for 1 and 3; any other value leaves the buttons as they are.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = Visibility.Visible;
                    
                    this.LoPredel.Content = "  3 В  ";
                    this.HiPredel.Content = " 300 В ";
                    break;

                case 1:
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = false;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = Visibility.Collapsed;
                    this.LoPredel.Content = " 100 мА ";
                    this.HiPredel.Content = "  1 А   ";
                    break;

                case 2:
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = Visibility.Visible;
                    
                    this.LoPredel.Content = " 100 мА ";
                    this.HiPredel.Content = "  1 А   ";
                    break;

                case 3:
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = false;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = Visibility.Collapsed;

                    this.LoPredel.Content = "  1 В  ";
                    this.HiPredel.Content = " 100 В ";
                    break;

                case 4:
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = Visibility.Visible;
                    
                    this.LoPredel.Content = "  1 В  ";
                    this.HiPredel.Content = " 100 В ";
                    break;
            }
        }

        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            myDocumentsPath = myDocumentsPath.Replace(@"\\", @"\");
            // Default file name, replaced by the file and folder remembered in registry slot 2
            // when present.
            string strFileName = @"RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
            string str3 = (string) proc_func_const.proc.GetReesterData(2, "");
            if (!string.IsNullOrEmpty(str3))
            {
                string fileName = proc_func_const.proc.GetFileName(str3);
                if (!string.IsNullOrEmpty(fileName))
                {
                    strFileName = fileName;
                }
                string directoryName = proc_func_const.proc.GetDirectoryName(str3);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    myDocumentsPath = directoryName;
                }
            }
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = strFileName,
                InitialDirectory = myDocumentsPath
            };
            if ((dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (dialog.FileName != ""))
            {
                proc_func_const.proc.SetReesterData(2, dialog.FileName, "");
                this.LoadXmlFileGraph(dialog.FileName);
                // boLoad is true only while the meter controls are refreshed for the loaded
                // settings.
                this.boLoad = true;
                this.onSetIzmeritel();
                this.boLoad = false;
                // After loading, axes rescale automatically only when no manual limit is ticked.
                if (((!this.cbXmax && !this.cbYmax) && (!this.cbYmin && !this.cbXmin)))
                {
                    this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                }
                this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Reads the settings written by SaveXmlFileGraph, then lets the graph control read the
        /// curve from the same file; returns false for an empty or missing path, a declined version
        /// prompt or any exception. Missing or unparsable attributes keep the current values.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
            {
                return false;
            }
            bool flag1 = true;
            try
            {
                double num;
                int num2;
                bool flag2 = false;
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // No resolver, so external references in the file are not fetched while reading.
                reader.XmlResolver = null;
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    switch (reader.Name)
                    {
                        case "Info":
                        {
                            // A version differing from the running assembly's asks the user;
                            // answering No closes the reader and abandons the load before any
                            // later element is applied.
                            if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != reader.GetAttribute("SoftwareVersion"))
                            {
                                if (proc_func_const.MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 0x2710, false) == MessageBoxResult.No)
                                {
                                    reader.Close();
                                    return false;
                                }
                            }
                            break;
                        }
                        case "Parametrs":
                        {
                            flag2 = false;
                            if (bool.TryParse(reader.GetAttribute("Graph_Nalogenie"), out flag2))
                            {
                                this.cb3Graph = flag2;
                            }
                            break;
                        }
                        case "Window_Graph_MinX":
                        {
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dXmin = num;
                            }
                            flag2 = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out flag2))
                            {
                                this.cbXmin = flag2;
                            }
                            break;
                        }
                        case "Window_Graph_MinY":
                        {
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dYmin = num;
                            }
                            flag2 = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out flag2))
                            {
                                this.cbYmin = flag2;
                            }
                            break;
                        }
                        case "Window_Graph_MaxX":
                        {
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dXmax = num;
                            }
                            flag2 = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out flag2))
                            {
                                this.cbXmax = flag2;
                            }
                            break;
                        }
                        case "Window_Graph_MaxY":
                        {
                            if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dYmax = num;
                            }
                            flag2 = false;
                            if (bool.TryParse(reader.GetAttribute("Used"), out flag2))
                            {
                                this.cbYmax = flag2;
                            }
                            break;
                        }
                        case "Generator":
                        {
                            if (double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dF1 = num;
                            }
                            if (double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dF2 = num;
                            }
                            if (double.TryParse(reader.GetAttribute("Fstep"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.deltaF = num;
                            }
                            if (double.TryParse(reader.GetAttribute("U"), NumberStyles.Number, this.Ci, out num))
                            {
                                this.dU = num;
                            }
                            break;
                        }
                        case "Izmeritel":
                        {
                            if (int.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, this.Ci, out num2))
                            {
                                // Truncating cast: a stored 260 becomes 4, which then selects a
                                // SetTextForPredel case.
                                this.iPredelU = (byte) num2;
                            }
                            break;
                        }
                        case "Pribors":
                        {
                            if (int.TryParse(reader.GetAttribute("In"), NumberStyles.Integer, this.Ci, out num2))
                            {
                                this.iCheckPribor = (byte) num2;
                            }
                            break;
                        }
                        case "Data_Graph_":
                        {
                            int countGraph = 0;
                            // With Count_Graph of 1 or more the reader only moves to the next
                            // element or end tag; the graph control reads the curve itself
                            // afterwards.
                            if (int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, this.Ci, out num2))
                            {
                                countGraph = num2;
                            }
                            if (countGraph >= 1)
                            {
                                while (reader.Read())
                                {
                                    if ((reader.NodeType == XmlNodeType.EndElement) || (reader.NodeType == XmlNodeType.Element))
                                    {
                                        break;
                                    }
                                }
                            }
                            else reader.Skip(); // it holds the graph control's own copy, read by the control after this loop
                            break;
                        }
                    }
                }
                reader.Close();
                // The result of the whole load is what the graph control reports for the curve.
                flag1 = this.oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception exception)
            {
                Console.WriteLine("загрузка графика АЧХ  " + exception.ToString());
                flag1 = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + exception.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return flag1;
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            this.SetTextForPredel(this.iPredelU, this.iCheckPribor);
        }

        private void onPredelU()
        {
        }

        private void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }

        private void onRin(object sender, SelectionChangedEventArgs e)
        {
        }

        private void onSetIzmeritel()
        {
            this.SetTextForPredel(this.iPredelU, this.iCheckPribor);
        }

        /// <summary>
        /// Toggles the sweep. Starting resets results, derives the band from dFprm, clears the
        /// graph, starts Do, primes the generator and meter and then opens the handshake; stopping
        /// stops the thread and the generator. Do also calls this at the end of a sweep to return
        /// to the stopped state.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            this.boStart_Stop = !this.boStart_Stop;
            // Announces the new state (command 0x385 on start, 0x386 on stop) together with the
            // check number.
            this.SendMsg(10005L, this.boStart_Stop ? ((long) 0x385) : ((long) 0x386), this.NumProverka, null, null, null, null, null);
            // While running, the frequency box, OK/Cancel and the file buttons are disabled so
            // settings cannot change mid-sweep.
            this.tbFprm.IsEnabled = this.btnCancel.IsEnabled = this.btnOk.IsEnabled = this.LoadGraphFromFile.IsEnabled = this.SaveGraphToFile.IsEnabled = !this.boStart_Stop;
            this.btnStartStop.IsChecked = new bool?(this.boStart_Stop);
            if (this.boStart_Stop)
            {
                this.SetParamRetom(null);
                this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = this.dAtek_Z = double.MinValue;
                this.zatFpr = this.zatuch = double.MinValue;
                // The band is recomputed from dFprm here, so dF1 and dF2 edited by hand are
                // replaced at every start.
                this.Set_F();
                this.SetNorma();
                this.___Button___Старт_.Content = "Стоп";
                // With cb3Graph only the active series is cleared, so other curves stay visible
                // for comparison; otherwise every series is cleared.
                if (this.cb3Graph)
                {
                    this.bNumberActiveGraph = 1;
                    this.oxypGraph_AFC.ClearPointsGraph((int) this.bNumberActiveGraph);
                    this.SetTitleActiveGraph((int) this.bNumberActiveGraph, "текущий");
                }
                else
                {
                    this.bNumberActiveGraph = 1;
                    this.oxypGraph_AFC.ClearPointsAllGraph();
                    this.SetTitleActiveGraph((int) this.bNumberActiveGraph, "y=f(U)");
                }
                if (((this.oxypGraph_AFC.mm.Model.Axes != null) && (this.oxypGraph_AFC.mm.Model.Axes.Count > 1)))
                {
                    this.oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1.0;
                    this.oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0.0;
                    this.oxypGraph_AFC.mm.Model.Axes[1].Minimum = Math.Min(this.dF1, this.dF2);
                    this.oxypGraph_AFC.mm.Model.Axes[1].Maximum = Math.Max(this.dF1, this.dF2);
                }
                this.___AutoMashtab__Click(null, null);
                this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                // The sweep starts at the lower of dF1 and dF2, whichever order they were entered
                // in.
                this.dFtek = Math.Min(this.dF1, this.dF2);
                this.deltaF = Math.Abs((double) (this.dF2 - this.dF1)) / 20.0;
                // The sweep always steps 1000 Hz, e.g. 212000..272000 Hz gives 61 frequencies.
                this.deltaF = 1000.0;
                this.Param1 = this.Param2 = this.Param3 = this.Param4 = "";
                // Results are set to the double.MinValue text so a report never shows a previous
                // run's band.
                this.Param1 = this.Param2 = this.Param3 = this.Param4 = this.Param8 = (-1.7976931348623157E+308).ToString();
                this.boStop = false;
                this.byCount = 0;
                this.Thread = new Thread(new ThreadStart(this.Do));
                this.Thread.Start();
                double tick = 5.0;
                DateTime time = DateTime.Now;
                // Spins up to 5 s waiting for the thread to come alive, warning if it has not.
                while (!this.Thread.IsAlive)
                {
                    if (((DateTime.Now - time).TotalMilliseconds / 1000.0) > tick)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (!this.Thread.IsAlive)
                {
                    this.iStep = 0;
                    this._boStart_ = false;
                    this.boStop = true;
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        this.SendMsg(0x2711L, 1L, "АЧХ  опрос не запустился", null, null, null, null, null);
                    }), new object[0]);
                    // Calling onStart again flips boStart_Stop back and runs the stop branch.
                    this.onStart(null, null);
                }
                else
                {
                    this._boStart_ = false;
                    this.boReadyRead_Ampl = false;
                    this.boReadySend_Gen = false;
                    this.ui32_GenSend = 0;
                    this.ui32_MultGet = 0;
                    this.ui32_MultSendGet = 0;
                    // The generator level is fixed at 2 for the sweep, overriding the edited dU.
                    this.dU = 2.0;
                    this.StartOut1(this.dFtek, this.dU, 1, 0.0, 0);
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        this.SendMsg(0x2711L, 1L, "АЧХ  СТАРТ ", null, null, null, null, null);
                    }), new object[0]);
                    this.StartIn1_U(1, 0, 3);
                    this.startTime_GetRMS = this.startTime_GetRMS_Tek = DateTime.Now;
                    proc_func_const.proc.ThreadSleep(2000.0, 50, false);
                    // Stepped back once because Do adds deltaF before each send: 212000 − 1000 =
                    // 211000, then Do's first step retunes to 212000.
                    this.dFtek -= this.deltaF;
                    this.ui32_GenSend = 1;
                    this.ui32_MultSendGet = 0;
                    // The first reply after this releases the handshake; iStep is set to 1 last,
                    // and until then Do takes no step and ReceiveMsg plots nothing.
                    this.boReadyRead_Ampl = true;
                    this._boStart_ = true;
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        this.SendMsg(0x2711L, 1L, "АЧХ  начинаем ", null, null, null, null, null);
                    }), new object[0]);
                    this.iStep = 1;
                }
            }
            else
            {
                base.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    this.SendMsg(0x2711L, 1L, "АЧХ  стоп", null, null, null, null, null);
                }), new object[0]);
                this.___Button___Старт_.Content = "Старт";
                this.iStep = 0;
                this.boStop = true;
                // Stops the worker before StopOut1 so Do cannot retune the generator after it has
                // been switched off.
                this.RequestStopThread();
                base.StopOut1();
                this.boReadyRead_Ampl = false;
                this._boStart_ = false;
                this.boStop = true;
                this.RequestStopThread();
                this.___AutoMashtab__Click(null, null);
            }
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null path (no file chosen) skips the save; otherwise the plot is saved as PNG and
            // its folder opened.
            string path = proc_func_const.proc.GetFilename(3, ".png files|*.png", "png", true);
            if (path != null)
            {
                this.oxypGraph_AFC.oxypGraph.SaveBitmap(path, 0, 0, null);
                proc_func_const.proc.OpenContainingFolder(path);
            }
        }

        /// <summary>
        /// Places the level line and derives the band. The level is 3 dB above M when M is a real
        /// reading (above half of double.MinValue), else 3 dB above the curve minimum. Example: M =
        /// 20 dB gives a line at 23 dB, then OnAnnotation finds its crossings.
        /// </summary>
        private void _3dB_Click(double M)
        {
            this.bo3db = !this.bo3db;
            if ((this.oxypGraph_AFC != null) && this.oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    double max = 0.0;
                    double min = 0.0;
                    LineSeries series = (LineSeries)this.oxypGraph_AFC.GetSeries(0);
                    foreach (Series item in this.oxypGraph_AFC.mm.Model.Series)
                    {
                        series = (LineSeries)item;
                        if ((series.Points.Count > 0) && (series.Title != string.Empty))
                        {
                            break;
                        }
                    }
                    if ((series.Points.Count > 0) && this.oxypGraph_AFC.AssertAxes())
                    {
                        // Scans the active curve for its lowest and highest dB values; M, when
                        // valid, replaces both.
                        min = max = series.Points[0].Y;
                        for (int i = 1; i < series.Points.Count; i++)
                        {
                            if (series.Points[i].Y >= max)
                            {
                                max = series.Points[i].Y;
                            }
                            if (series.Points[i].Y <= min)
                            {
                                min = series.Points[i].Y;
                            }
                        }
                        double level = 0.0;
                        this.bo3db = false;
                        if (M > -8.9884656743115795E+307)
                        {
                            max = min = M;
                        }
                        level = this.bo3db ? (max - 3.0) : (min + 3.0);
                        (this.oxypGraph_AFC.mm.Model.Annotations[0] as LineAnnotation).Y = level;
                        // The label shows the level with two decimals followed by the dB axis
                        // title.
                        this.oxypGraph_AFC.mm.Model.Annotations[0].Text = (this.oxypGraph_AFC.mm.Model.Annotations[0] as LineAnnotation).Y.ToString(string.Format("0.00 {0}", this.oxypGraph_AFC.mm.Model.Axes[0].Title));
                        // Band extraction needs the line's new position, so OnAnnotation runs only
                        // after Y is set.
                        this.OnAnnotation(null, null);
                        this.oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Always shows the same "no data for table" notice.
            proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 0x2710, false);
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // The graph image is captured into ParamGraph1 before the window closes and reports
            // success.
            this.SavePicture();
            this.DialogResult = base.Result = true;
            this.Close();
        }

        private void onCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves the plot as a PNG in a temp folder and stores the file's bytes as Base64 in
        /// ParamGraph1. ParamGraph1 stays empty if the image is not created, is empty, or cannot be
        /// read; exceptions are only logged.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                this.ParamGraph1 = string.Empty;
                string path = Environment.GetEnvironmentVariable("temp") + @"\contoso\retomhf64\temp\";
                proc_func_const.proc.CheckCreateDirectory(path);
                // Up to ten GUID-named file names are tried, skipping any that already exist.
                for (int attempt = 0; attempt < 10; attempt++)
                {
                    string filename = System.IO.Path.ChangeExtension(path + Guid.NewGuid(), "png");
                    if (!File.Exists(filename))
                    {
                        // Fixed image size of 0x2df by 0x179 (735 by 377).
                        this.oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 0x2df, 0x179, null);
                        if (!File.Exists(filename))
                        {
                            break;
                        }
                        byte[] buffer;
                        FileStream stream = null;
                        string base64 = string.Empty;
                        try
                        {
                            stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                            buffer = new byte[stream.Length];
                            stream.Read(buffer, 0, (int) stream.Length);
                            stream.Close();
                        }
                        catch (Exception exception1)
                        {
                            Console.WriteLine("{0}", exception1.Message);
                            return;
                        }
                        if (buffer.Length == 0)
                        {
                            break;
                        }
                        try
                        {
                            base64 = Convert.ToBase64String(buffer, 0, buffer.Length);
                            this.ParamGraph1 = base64;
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
            catch (Exception exception)
            {
                Console.WriteLine("Ошибка записи picture в Data %s", exception.ToString());
            }
        }

        /// <summary>
        /// Setters of dFprm, dF1, dF2 and dU refresh their text box and re-run the base parameter
        /// checks; deltaF and the readings only refresh their box.
        /// </summary>
        public double dFprm
        {
            get
            {
                return this._dFprm_;
            }
            set
            {
                this._dFprm_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbFprm);
                base.CheckErrorsParam();
            }
        }

        public double dF1
        {
            get
            {
                return this._dF1_;
            }
            set
            {
                this._dF1_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbF1);
                base.CheckErrorsParam();
            }
        }

        public double dF2
        {
            get
            {
                return this._dF2_;
            }
            set
            {
                this._dF2_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbF2);
                base.CheckErrorsParam();
            }
        }

        public double deltaF
        {
            get
            {
                return this._deltaF_;
            }
            set
            {
                this._deltaF_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbdeltaU);
            }
        }

        public double dU
        {
            get
            {
                return this._dU_;
            }
            set
            {
                this._dU_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbU);
                base.CheckErrorsParam();
            }
        }

        public double dAtek
        {
            get
            {
                return this._dAtek_;
            }
            set
            {
                this._dAtek_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbAtek);
            }
        }

        public double dAtek_Z
        {
            get
            {
                return this._dAtek_Z_;
            }
            set
            {
                this._dAtek_Z_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbAtek_Z);
            }
        }

        public double dFtek
        {
            get
            {
                return this._dFtek_;
            }
            set
            {
                this._dFtek_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbFtek);
            }
        }

        public double dAout
        {
            get
            {
                return this._dAout_;
            }
            set
            {
                this._dAout_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbAout);
            }
        }

        public double dFpolosa_Central
        {
            get
            {
                return this._dFpolosa_Central;
            }
            set
            {
                this._dFpolosa_Central = value;
            }
        }

        public double dFpolosa_Left
        {
            get
            {
                return this._dFpolosa_Left;
            }
            set
            {
                this._dFpolosa_Left = value;
            }
        }

        public double dFpolosa_Right
        {
            get
            {
                return this._dFpolosa_Right;
            }
            set
            {
                this._dFpolosa_Right = value;
            }
        }

        public double dFpolosa
        {
            get
            {
                return this._dFpolosa_;
            }
            set
            {
                this._dFpolosa_ = value;
            }
        }

        /// <summary>
        /// Setting the range also calls onPredelU.
        /// </summary>
        public byte iPredelU
        {
            get
            {
                return this._iPredelU;
            }
            set
            {
                this._iPredelU = value;
                this.onPredelU();
            }
        }

        /// <summary>
        /// Static, so the value is shared by every instance.
        /// </summary>
        public static double dTpause { get; set; }

        public bool cb3Graph
        {
            get
            {
                return this._cb3Graph;
            }
            set
            {
                this._cb3Graph = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.cb_Nalogenie);
            }
        }

        /// <summary>
        /// The four limit properties store into the static fields and copy the value to the graph
        /// control, which Set_AXES_MinMax uses.
        /// </summary>
        public double dXmin
        {
            get
            {
                return _dXmin;
            }
            set
            {
                _dXmin = value;
                if (ReferenceEquals(oxypGraph_AFC, null) == false)
                {
                    oxypGraph_AFC.dXmin = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(minX);
            }
        }

        public double dXmax
        {
            get
            {
                return _dXmax;
            }
            set
            {
                _dXmax = value;
                if (ReferenceEquals(oxypGraph_AFC, null) == false)
                {
                    oxypGraph_AFC.dXmax = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(maxX);
            }
        }

        public double dYmin
        {
            get
            {
                return _dYmin;
            }
            set
            {
                _dYmin = value;
                if (ReferenceEquals(oxypGraph_AFC, null) == false)
                {
                    oxypGraph_AFC.dYmin = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(minY);
            }
        }

        public double dYmax
        {
            get
            {
                return _dYmax;
            }
            set
            {
                _dYmax = value;
                if (ReferenceEquals(oxypGraph_AFC, null) == false)
                {
                    oxypGraph_AFC.dYmax = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(maxY);
            }
        }

        public bool cbXmin
        {
            get
            {
                return this._cbXmin;
            }
            set
            {
                this._cbXmin = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.cb_minX);
            }
        }

        public bool cbXmax
        {
            get
            {
                return this._cbXmax;
            }
            set
            {
                this._cbXmax = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.cb_maxX);
            }
        }

        public bool cbYmin
        {
            get
            {
                return this._cbYmin;
            }
            set
            {
                this._cbYmin = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.cb_minY);
            }
        }

        public bool cbYmax
        {
            get
            {
                return this._cbYmax;
            }
            set
            {
                this._cbYmax = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.cb_maxY);
            }
        }
    }
}
