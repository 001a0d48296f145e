/*
 * Runs the "кедр прм амплит.хар-ка" check: on start it sets the generator output and two measuring
 * inputs, then a background thread raises the output level step by step while ReceiveMsg collects
 * three RMS readings per step and plots them. The thread and ReceiveMsg hand control to each other
 * through volatile flags. Do sets a level and requests readings. The 121 and 180 replies fill
 * dAtek, dAtek2 and dAtek3, and the internal 100000/105 message stores the three values in the
 * result parameters, adds two graph points and lets Do continue. Once iStep passes 12 the thread
 * switches the check off through onStart. The window also saves and loads the graph and its
 * settings as XML, exports the plot as PNG or base64 text, and fills or reads graph points through
 * SetParam and GetParam.
 */
using common_sp;
using common_sp.Graph;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using R64_AKA_KEDR_PRM.Properties;


namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Форма проверки  "кедр прм амплит.хар-ка" 
    /// </summary>
    public partial class check_16 : CheckMain
    {
        bool bo1111;
        int icountprov;
        /// <summary>
        /// Backing field of dFprm; Set_F derives the dF1 and dF2 limits from it as dFprm minus and
        /// plus 30000.
        /// </summary>
        double _dFprm_;
        double _dF1_;
        double _dF2_;
        /// <summary>
        /// Holds the generator level increment; Do sets it to 0.05 for the first steps and 0.1
        /// afterwards, and the XML file stores it under the attribute name Fstep.
        /// </summary>
        double _deltaU_;
        /// <summary>
        /// Holds the generator output level currently set; Do adds deltaU to it before each new
        /// output command.
        /// </summary>
        double _dU_;
        /// <summary>
        /// The three RMS readings of one step: dAtek from input 1, dAtek2 from the first input 2
        /// reply and dAtek3 from the second; double.MinValue marks a value as not measured.
        /// </summary>
        double _dAtek_;
        double _dAtek2_;
        double _dAtek3_;
        /// <summary>
        /// Receives the Y value of the first active-curve point at or above dFprm, found in
        /// OnAnnotation.
        /// </summary>
        double _dAtek_Z_;
        double _dFtek_;
        double _dAout_;
        /// <summary>
        /// Band values; OnAnnotation resets them to double.MinValue when the marker line crosses
        /// the curve fewer than two times.
        /// </summary>
        double _dFpolosa_Central;
        double _dFpolosa_Left;
        double _dFpolosa_Right;
        double _dFpolosa_;
        double Ampl;
        /// <summary>
        /// Range code passed to StartIn2 for the second input 2 reading: 3 when the driver
        /// parameters report ChecADC2_3Predel_Uнч, else 2.
        /// </summary>
        byte _iPredelU;
        bool _cb3Graph;
        /// <summary>
        /// The axis limits are static, so every check_16 window shares them; the instance
        /// properties dXmin to dYmax also copy them into the graph control.
        /// </summary>
        static double _dXmin;
        static double _dXmax;
        static double _dYmin;
        static double _dYmax;
        /// <summary>
        /// Flags for manually fixed axis limits; while all four are false the plot is auto-scaled
        /// after each new point and the axes are reset after a file load.
        /// </summary>
        bool _cbXmin;
        bool _cbXmax;
        bool _cbYmin;
        bool _cbYmax;
        /// <summary>
        /// Device code that SetTextForPredel switches on; the main constructor sets 3, which hides
        /// the range buttons.
        /// </summary>
        byte iCheckPribor;
        /// <summary>
        /// Each of these becomes true when a positive RMS value has arrived: for input 1, for the
        /// first input 2 reading and for the second input 2 reading. A step is stored only when all
        /// three are set.
        /// </summary>
        bool boIzmIn1;
        bool boIzmIn2;
        bool boIzmIn3;
        /// <summary>
        /// Tells the 180 handler whether the next input 2 reply is the first reading of the step
        /// (false) or the second one, taken after the range switch (true).
        /// </summary>
        bool boIzmInUвч_Uнч;
        byte byCount;
        double[] arr2;
        /// <summary>
        /// Toggled by onStart and records whether a sweep is running; it also selects whether
        /// message 901 or 902 goes to the mediator.
        /// </summary>
        volatile bool boStart_Stop;
        /// <summary>
        /// Counters of generator commands, stored steps and RMS requests; this class only resets or
        /// increments them.
        /// </summary>
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// True while Do waits for the three readings of the current step; the 105 handler accepts
        /// readings only while it is set and clears it once the step is stored.
        /// </summary>
        volatile bool boReadyRead_Ampl;
        /// <summary>
        /// Lets Do issue the next generator level; the 105 handler sets it after storing a step,
        /// and Do sets it itself after its 10 s timeout.
        /// </summary>
        volatile bool boReadySend_Gen;
        /// <summary>
        /// Runs Do; onStart creates and starts it, RequestStopThread joins, aborts and clears it.
        /// </summary>
        System.Threading.Thread Thread;
        /// <summary>
        /// Ends Do's loop and blocks RMS handling in ReceiveMsg; _boStart_ below keeps Do idle
        /// until onStart has finished configuring the hardware.
        /// </summary>
        volatile bool boStop;
        volatile bool _boStart_;
        /// <summary>
        /// Counts generator levels: 0 means stopped and onStart sets 1. Do increments it before
        /// each new level and ends the sweep once it exceeds 12. The 105 handler also uses it to
        /// pick the result parameter slots.
        /// </summary>
        int iStep;
        /// <summary>
        /// True only while onSetIzmeritel runs after a graph file has been loaded.
        /// </summary>
        bool boLoad;
        double zatFpr;

        /// <summary>
        /// переменная для расчета времени общего для опроса СКЗ
        /// </summary>        
        DateTime startTime_GetRMS_Tek = DateTime.Now;
        /// <summary>
        /// переменная для расчета времени общего для опроса СКЗ
        /// </summary>
        DateTime startTime_GetRMS = DateTime.Now;
        
        /// <summary>
        /// Номер графика для активной точки
        /// </summary>
        byte bNumberActiveGraph = 1;
        int countBase = 65536;
        int countMaxEl_1 = 2097152;
        int countMaxEl_2 = 4194304;

        int iCount20 = 48;

        /// <summary>
        /// Cleared when Do ends the sweep and inside _3dB_Click, where its value picks max − 3 or
        /// min + 3 for the marker.
        /// </summary>
        bool bo3db = true;

        /// <summary>
        /// Time of the last generator step or RMS request; Do compares it with the current time for
        /// its 10 s timeout, and the RMS retry paths restart it.
        /// </summary>
        DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// The invariant culture makes the numbers and booleans that SaveXmlFileGraph writes parse
        /// the same way in LoadXmlFileGraph, whatever the system locale.
        /// </summary>
        readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

        //Конструктор для проектирования
        public check_16()
        {
            // Reserves 300 result parameter strings and 5 graph parameter strings before the XAML
            // components are created.
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        //основной конструктор 
        public check_16(proc_func_const.GroupMediator Mediator)
            : this()
        {
            // The mediator is registered through the base class before any graph or parameter
            // setup below.
            base.SetMediator(Mediator);
            iCheckPribor = 3;
            oxypGraph_AFC.ReesterTypeRecord = 3;
            iPredelU = 2;

            cb3Graph = true;

            // All measured and band values start at double.MinValue, the class-wide marker for not
            // measured.
            dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = dAtek_Z =  dAtek3 = dAtek2 = dAtek = double.MinValue;

            dF1 = 0.0;
            dF2 = 1.0;
            deltaU = 1.0;
            dU = 0.5;

            dF1 = 0.0;
            dF2 = 1.0;
            deltaU = 1.0;
            dU = 1.0;

            dF1 = 210000;
            dF2 = 10000;
            deltaU = 1000.0;
            dU = 2.0;

            dF1 = 0;
            dF2 = 120;
            deltaU = 1.0;
            dU = 0.0;

            // The shared static axis limits start at 0..120 on both axes; each setter also pushes
            // the value into the graph control when it exists.
            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;


            dTpause = 15;
            dF1 = 0;
            dF2 = 120;
            deltaU = 1.0;
            dU = 2.0;
            dFprm = 285000;
            InitializeComponent();

            sbRetomHFConnect = spButton;

            // With dFprm at 242000, Set_F below gives dF1 = 212000 and dF2 = 272000; deltaU and dU
            // then end at 1000 and 0.
            dFprm = 242000;

            Set_F();
            deltaU = 1000.0;
            dU = 0.0;

            // The graph model may not exist yet; all axis and annotation setup below is skipped
            // when mm or its Model is null.
            if ((object)oxypGraph_AFC.mm != null)
            {
                if ((object)oxypGraph_AFC.mm.Model != null)
                {
                    oxypGraph_AFC.mm.Model.Subtitle = "";
                    // When the graph already has its axes, axis 0 (key UHF) is labelled for Uлф
                    // and axis 1 for Uвх, both fixed at 0..10.
                    if (oxypGraph_AFC.AssertAxes())
                    {
                        Axis ax = oxypGraph_AFC.mm.Model.Axes[0];
                        ax.Title = "В";
                        ax.Key = "UHF";
                        ax.Unit = "Uлф";
                        ax.Maximum = 10;
                        ax.Minimum = 0;
                        ax = oxypGraph_AFC.mm.Model.Axes[1];
                        ax.Title = "В";
                        ax.Unit = "Uвх";
                        ax.Maximum = 10;
                        ax.Minimum = 0;
                    }
                    // This third axis, key ULF, sits on the left in the lower 48% of the height.
                    // Axis 0 is moved to the upper part, 52% to 100%, so the two curves get
                    // separate bands.
                    var yAxis = new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        MinimumPadding = 0.05,
                        MaximumPadding = 0.05,
                        MajorGridlineStyle = LineStyle.Solid,
                        Title = "В",
                        Unit = "Uвч",
                        Key = "ULF",
                        StartPosition = 0,
                        EndPosition = 0.48
                    };
                    oxypGraph_AFC.mm.Model.Axes.Add(yAxis);

                    oxypGraph_AFC.mm.Model.Axes[0].StartPosition = 0.52;
                    oxypGraph_AFC.mm.Model.Axes[0].EndPosition = 1;

                    // Horizontal marker line measured against the ULF axis; the three mouse
                    // handlers below let the user drag it.
                    var lineAnnotation = new LineAnnotation { Type = LineAnnotationType.Horizontal, Y = 0 };
                    lineAnnotation.YAxisKey = "ULF";

                    // Captured by all three handlers and true only between MouseDown and MouseUp,
                    // so MouseMove moves the line only while it is being dragged.
                    bool bo = false;
                    lineAnnotation.MouseDown += (s, e) =>
                    {
                        if (e.ChangedButton != OxyMouseButton.Left)
                            return;
                        Console.WriteLine(string.Format("{0} MouseDown {1} e.POS x={2} y={3}", oxypGraph_AFC.mm.Model.Subtitle, lineAnnotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));
                        // The line is drawn five times thicker while held and MouseUp divides it
                        // by five again, e.g. thickness 2 becomes 10 and back to 2.
                        lineAnnotation.StrokeThickness = lineAnnotation.StrokeThickness * 5;
                        oxypGraph_AFC.mm.Model.RefreshPlot(false);
                        bo = true;
                        e.Handled = true;
                    };
                    lineAnnotation.MouseMove += (s, e) =>
                    {
                        if (!bo)
                        {
                            Console.WriteLine(string.Format("----{0} MouseMove - но MouseDown -- e.POS x={2} y={3}", oxypGraph_AFC.mm.Model.Subtitle, lineAnnotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));
                            return;
                        }
                        // Only positions with both X and Y negative are ignored; a position with
                        // just one negative coordinate still moves the line.
                        if (e.Position.X < 0)
                        {
                            if (e.Position.Y < 0)
                            {
                                Console.WriteLine(string.Format("----{0} MouseMove --- e.POS x={2} y={3}", oxypGraph_AFC.mm.Model.Subtitle, lineAnnotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));
                                return;
                            }
                        }
                        // The screen position is converted back into data coordinates, so the
                        // line's Y is in ULF axis units.
                        lineAnnotation.Y = lineAnnotation.InverseTransform(e.Position).Y;
                        Console.WriteLine(string.Format("{0} MouseMove {1} e.POS x={2} y={3}", oxypGraph_AFC.mm.Model.Subtitle, lineAnnotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));

                        if ((object)oxypGraph_AFC.mm.Model != null)
                        {
                            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 2)
                            {
                                // A value below the middle of axis 2 gets Bottom text alignment
                                // and one above it gets Top. For example, a range of 0..10 has its
                                // midpoint at 5, so Y = 7 gets Top.
                                double ymid = (oxypGraph_AFC.mm.Model.Axes[2].ActualMaximum + oxypGraph_AFC.mm.Model.Axes[2].ActualMinimum) / 2;
                                lineAnnotation.TextVerticalAlignment = (lineAnnotation.Y < ymid) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                                // The label shows the value with two decimals followed by the
                                // title of axis 2.
                                lineAnnotation.Text = lineAnnotation.Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[2].Title));
                                // Subscribers of AnnotationChanged are told after every drag step,
                                // not only when the button is released.
                                OnAnnotationChanged(new EventArgs());
                            }
                            oxypGraph_AFC.mm.Model.RefreshPlot(false);
                        }
                        e.Handled = true;
                    };
                    lineAnnotation.MouseUp += (s, e) =>
                    {
                        bo = false;
                        lineAnnotation.StrokeThickness = lineAnnotation.StrokeThickness / 5;
                        oxypGraph_AFC.mm.Model.RefreshPlot(false);
                        e.Handled = true;
                    };
                    
                    oxypGraph_AFC.mm.Model.Annotations.Add(lineAnnotation);
                    // Range changes of axis 2 go to ChangeY2Axe so the marker can be brought back
                    // into the visible range.
                    if (oxypGraph_AFC.mm.Model.Axes.Count > 2)
                        oxypGraph_AFC.mm.Model.Axes[2].AxisChanged += ChangeY2Axe;
                }
                // Series 1 is bound to the ULF axis, so its points are drawn in the lower band.
                LineSeries ls = oxypGraph_AFC.GetSeries(1) as LineSeries;
                if ((object)ls != null)
                    ls.YAxisKey = "ULF";
            }

        }
        
        /// <summary>
        /// When axis 2's actual range changes and the second annotation lies outside it, that
        /// annotation is moved to the middle of the range and its label is rewritten. For example,
        /// range 0..4 with Y = 9 moves it to 2.
        /// </summary>
        void ChangeY2Axe(object sender, AxisChangedEventArgs e)
        {
           if ((object)oxypGraph_AFC.mm.Model != null)
                if (oxypGraph_AFC.mm.Model.Axes.Count > 2)
                      if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 1)
                        {
                            if (((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[1]).Y >
                                oxypGraph_AFC.mm.Model.Axes[2].ActualMaximum ||
                                ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[1]).Y <
                                oxypGraph_AFC.mm.Model.Axes[2].ActualMinimum)
                            {
                                ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[1]).Y =
                                    (oxypGraph_AFC.mm.Model.Axes[2].ActualMaximum +
                                     oxypGraph_AFC.mm.Model.Axes[2].ActualMinimum) / 2;
                                oxypGraph_AFC.mm.Model.Annotations[1].Text =
                                    ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[1]).Y.ToString(
                                        string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[2].Title));
                            }
                        }
        }

        /// <summary>
        /// Raised from the marker's MouseMove handler whenever the line is dragged to a new value.
        /// </summary>
        public event EventHandler<EventArgs> AnnotationChanged;
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Centres a 60000-wide window on dFprm, e.g. 242000 gives dF1 = 212000 and dF2 = 272000;
        /// the result is proc.isNAN(dFprm), which onStart does not read.
        /// </summary>
        bool Set_F()
        {
            dF1 = dFprm-30000;
            dF2 = dFprm + 30000;
            return proc_func_const.proc.isNAN(dFprm);
        }

        /// <summary>
        /// Renders the plot to a temporary PNG and keeps its base64 text in ParamGraph1;
        /// ParamGraph1 is cleared first, so any failure leaves it empty.
        /// </summary>
        public void SavePicture()
        {
            try
            {
                ParamGraph1 = string.Empty;
                // The images go under labsoft\retomhf64\temp in the TEMP directory, which is
                // passed to proc.CheckCreateDirectory before saving.
                string pathTemp = System.Environment.GetEnvironmentVariable(("temp")) + "\\labsoft\\retomhf64\\temp\\";

                proc.CheckCreateDirectory(pathTemp);
                // Up to 10 attempts with fresh GUID names. A name that already exists only moves
                // on to the next attempt. The loop ends after the first file that is saved and
                // read, or when the bitmap was not written or is empty.
                for (int i = 0; i < 10; i++)
                {

                    string fileName = Path.ChangeExtension(pathTemp + System.Guid.NewGuid().ToString(), "png");
                    if (!File.Exists(fileName))
                    {
                        // The bitmap is rendered at a fixed 735 × 377 pixels.
                        oxypGraph_AFC.oxypGraph.SaveBitmap(fileName, 735, 377);
                        if (!File.Exists(fileName))
                            break;
                        FileStream fs;
                        byte[] array;
                        string str = string.Empty;
                        try
                        {
                            // The whole file is read in one call; a read error only logs the
                            // message and leaves ParamGraph1 empty.
                            fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                            array = new Byte[fs.Length];
                            fs.Read(array, 0, (int)fs.Length);
                            fs.Close();
                        }
                        catch (System.Exception ex)
                        {
                            Console.WriteLine("{0}", ex.Message);
                            return;
                        }

                        if (array.Length == 0)
                            break;
                        try
                        {
                            // Base64 turns the PNG bytes into text so the image can travel in a
                            // string parameter; every 3 bytes become 4 characters.
                            string base64String = Convert.ToBase64String(array, 0, array.Length);
                            ParamGraph1 = base64String;
                            break;
                        }
                        catch (ArgumentNullException)
                        {

                            Console.WriteLine("Binary data array is null.");
                            return ;
                        }
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine("Ошибка записи picture в Data {0}", ex.ToString()); }
        }
        
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // The picture is captured before Result is set and the window closes, so ParamGraph1
            // holds the graph as it is at that moment.
            SavePicture();
            
            DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// The setters from dFprm to dAout refresh their bound text box through
        /// proc.UpdateDataFrameworkElement. The frequency and dU setters also rerun
        /// CheckErrorsParam; deltaU and the measured values do not.
        /// </summary>
        public double dFprm
        {
            get { return _dFprm_; }
            set { _dFprm_ = value; proc.UpdateDataFrameworkElement(tbFprm); CheckErrorsParam(); }
        }

        public double dF1
        {
            get { return _dF1_; }
            set { _dF1_ = value; proc.UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); }
        }

        public double dF2
        {
            get { return _dF2_; }
            set { _dF2_ = value; proc.UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); }
        }

        public double deltaU
        {
            get { return _deltaU_; }
            set { _deltaU_ = value; proc.UpdateDataFrameworkElement(tbdeltaU); }
        }

        public double dU
        {
            get { return _dU_; }
            set { _dU_ = value; proc.UpdateDataFrameworkElement(tbU); CheckErrorsParam(); }
        }

        /// <summary>
        /// dAtek, dAtek2 and dAtek3 are written from ReceiveMsg inside Dispatcher.Invoke, so their
        /// text box updates happen on the UI thread.
        /// </summary>
        public double dAtek
        {
            get { return _dAtek_; }
            set { _dAtek_ = value; proc.UpdateDataFrameworkElement(tbAtek); }
        }

        public double dAtek2
        {
            get { return _dAtek2_; }
            set { _dAtek2_ = value; proc.UpdateDataFrameworkElement(tbAtek2); }
        }

        public double dAtek3
        {
            get { return _dAtek3_; }
            set { _dAtek3_ = value; proc.UpdateDataFrameworkElement(tbAtek3); }
        }

        public double dAtek_Z
        {
            get { return _dAtek_Z_; }
            set { _dAtek_Z_ = value; proc.UpdateDataFrameworkElement(tbAtek_Z); }
        }

        public double dFtek
        {
            get { return _dFtek_; }
            set { _dFtek_ = value; proc.UpdateDataFrameworkElement(tbFtek); }
        }

        public double dAout
        {
            get { return _dAout_; }
            set { _dAout_ = value; proc.UpdateDataFrameworkElement(tbAout); }
        }

        /// <summary>
        /// The band values have no bound control; this class only resets them.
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

        public byte iPredelU
        {
            get { return _iPredelU; }
            set { _iPredelU = value; onPredelU(); }
        }

        public static double dTpause { get; set; }

        /// <summary>
        /// onStart reads this to decide whether graphs 1 and 2 both get titles; it is saved and
        /// loaded as Graph_Nalogenie.
        /// </summary>
        public bool cb3Graph
        {
            get
            {
                return _cb3Graph;
            }
            set
            {
                _cb3Graph = value;
                proc_func_const.proc.UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }

        /// <summary>
        /// Writes the shared static limit, copies it into the graph control when one exists and
        /// refreshes minX; the other three limits follow the same pattern.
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
                if ((object)oxypGraph_AFC != null)
                    oxypGraph_AFC.dXmin = value;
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
                if ((object)oxypGraph_AFC != null)
                    oxypGraph_AFC.dXmax = value;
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
                if ((object)oxypGraph_AFC != null)
                    oxypGraph_AFC.dYmin = value;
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
                if ((object)oxypGraph_AFC != null)
                    oxypGraph_AFC.dYmax = value;
                proc_func_const.proc.UpdateDataFrameworkElement(maxY);
            }
        }

        /// <summary>
        /// The four limit flags only store the value and refresh their check box. The 105 handler
        /// and the file load read all four together.
        /// </summary>
        public bool cbXmin
        {
            get
            {
                return _cbXmin;
            }
            set
            {
                _cbXmin = value;
                proc_func_const.proc.UpdateDataFrameworkElement(cb_minX);
            }
        }

        public bool cbXmax
        {
            get
            {
                return _cbXmax;
            }
            set
            {
                _cbXmax = value;
                proc_func_const.proc.UpdateDataFrameworkElement(cb_maxX);
            }
        }

        public bool cbYmin
        {
            get
            {
                return _cbYmin;
            }
            set
            {
                _cbYmin = value;
                proc_func_const.proc.UpdateDataFrameworkElement(cb_minY);
            }
        }

        public bool cbYmax
        {
            get
            {
                return _cbYmax;
            }
            set
            {
                _cbYmax = value;
                proc_func_const.proc.UpdateDataFrameworkElement(cb_maxY);
            }
        }

        private void OnPolosa(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finds where the horizontal marker Annotations[0] crosses the active curve and records
        /// the curve value at dFprm. The active series is the first with points and a non-empty
        /// title; if none has both, ls ends as the last series in the model. Any exception, a
        /// failed cast included, is swallowed.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraph_AFC.AssertAxes())
                try
                {
                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series lsd in oxypGraph_AFC.mm.Model.Series)
                    {
                        ls = (LineSeries)lsd;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }
                    if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        // o holds the start of the current segment; each loop pass tests segment
                        // o–o2 against the marker and then moves o forward.
                        ScreenPoint o = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        {
                            if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                            {
                                // The marker becomes a segment across the whole actual range of
                                // axis 1 at the marker's Y.
                                ScreenPoint l2 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, (oxypGraph_AFC.mm.Model.Annotations[0] as LineAnnotation).Y);
                                ScreenPoint l3 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, (oxypGraph_AFC.mm.Model.Annotations[0] as LineAnnotation).Y);
                                List<ScreenPoint> lsp = new List<ScreenPoint>();
                                zatuch = double.MinValue;

                                for (int i = 1; i < ls.Points.Count; i++)
                                {
                                    ScreenPoint o2 = new ScreenPoint(ls.Points[i].X, ls.Points[i].Y);

                                    // zatuch stays at double.MinValue until the first point with X
                                    // ≥ dFprm, whose Y then goes to zatuch and dAtek_Z. For
                                    // example, with dFprm = 242000 and points at 240000 and
                                    // 243000, the 243000 point is taken. Point 0 is not checked
                                    // because the loop starts at 1.
                                    if (zatuch < double.MinValue / 2 && ls.Points[i].X >= dFprm)
                                        dAtek_Z = zatuch =  ls.Points[i].Y;

                                    ScreenPoint oRes;
                                    if (proc.Crossing(o, o2, l2, l3, out oRes))
                                        lsp.Add(oRes);
                                    o = o2;
                                }

                                // Fewer than two crossings give no band edges, so all band values
                                // return to double.MinValue.
                                if (lsp.Count <= 1)
                                {
                                    dFpolosa_Left = dFpolosa_Right = dFpolosa_Central = dFpolosa =  double.MinValue;
                                }
                            }
                        }
                    }
                }
                catch (Exception ) { }

        }
        /// <summary>
        /// Curve value at dFprm found by OnAnnotation; double.MinValue until such a point is found.
        /// </summary>
        protected double zatuch { get;  set; }
        /// <summary>
        /// Sends 90/39 with a byte that is 0 when boOn is false, and that has bit 1 set through
        /// proc.SetBit when it is true.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            byte byK = 0;
            if (boOn)
            {
                byK = (byte)proc_func_const.proc.SetBit((uint)byK, (byte)(1));
            }
            base.SendMsg(90, 39, byK);
        }
        /// <summary>
        /// With twoindex left at -1 the string goes to parameters index+1, index+12 and index+23,
        /// one per column; any other twoindex only switches to writing parameter index itself.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                base.SetParam((uint)(1 + index), str);
                base.SetParam((uint)(12 + index), str);
                base.SetParam((uint)(23 + index), str);
            }
            else
                base.SetParam((uint)(index), str);
        }
        #region ==============    приём и обработка сообщений =========================   

        /// <summary>
        /// The base class handles every message first; nothing further runs while the window is
        /// hidden.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) return;

            // Type codes of the first three payloads; only T1 is read, to tell a raw UInt64 ADC
            // sum from an already computed Double.
            var T1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
            var T2 = (oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType()));
            var T3 = (oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType()));

            switch (message)
            {
                #region  80 ========================  Блок получения информации от измерителя ----  АЧХ =========                        
                case 121:
                     switch (command)
                    {
                        // RMS reply for input 1; it is ignored unless boE is set and the sweep has
                        // not been stopped.
                        case 35://Измеритель - Текущее СКЗ kn   
                            if (boE && !boStop)
                            {
                                // -101234 marks no value, so a missing or unsupported payload
                                // falls into the retry branch below.
                                Double _dU_ = -101234;

                                if (oParam1 != null)
                                {
                                    if (T1 == TypeCode.UInt64)
                                    {
                                        ulong _res = (ulong)oParam1;
                                        // Here message is always 121, so the raw sum is divided by
                                        // Constants.DIV_RMS_ADC1 and the square root gives the RMS
                                        // value.
                                        _dU_ = Math.Sqrt(_res / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (T1 == TypeCode.Double)
                                    {
                                        _dU_ = (double)oParam1;
                                    }
                                }
                                // A negative value repeats the input 1 request that Do sends
                                // (20/45) and restarts the timeout clock.
                                if (_dU_ < 0)
                                {
                                    // по какой-то причине измерить не удалось -  повторить
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        SendMsg(20, 45);
                                        startTime_ = DateTime.Now;
                                    }));
                                    break;
                                }
                                else
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Only a strictly positive reading counts as measured;
                                        // zero still reaches dAtek but leaves boIzmIn1 false.
                                        dAtek = _dU_;
                                        boIzmIn1 = _dU_ > 0;
                                    }));
                                }
                                // Whichever of the three readings arrives last triggers the store
                                // step by calling ReceiveMsg directly with the internal 100000/105
                                // message.
                                if (boIzmIn1 && boIzmIn2 && boIzmIn3)
                                    ReceiveMsg(100000, 105);
                            }
                            break;
                      }
                    break;
                // RMS reply for input 2. Two replies are expected per step: the first on the range
                // Do set, the second on a range chosen here.
                case 180:
                     if (command == 35)
                     {
                         if (boE && !boStop)
                         {
                             Double _dU_ = -101234;

                             if (oParam1 != null)
                             {
                                 if (T1 == TypeCode.UInt64)
                                 {
                                     ulong _res = (ulong)oParam1;
                                     // Here message is always 180, so DIV_RMS_ADC2 is the divisor.
                                     _dU_ = Math.Sqrt(_res / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                 }
                                 if (T1 == TypeCode.Double)
                                 {
                                     _dU_ = (double)oParam1;
                                 }
                             }
                             // A failed reading repeats the 80/45 request and leaves both input 2
                             // flags unchanged.
                             if (_dU_ < 0)
                             {
                                 // по какой-то причине измерить не удалось -  повторить
                                 Dispatcher.Invoke(new Action(() =>
                                 {
                                     SendMsg(80, 45);
                                     startTime_ = DateTime.Now;
                                 }));
                                 return;
                             }
                             else
                             {
                                 Dispatcher.Invoke(new Action(() =>
                                 {
                                     // First reply of the step: store dAtek2, choose the range for
                                     // the second reading and request it.
                                     if (!boIzmInUвч_Uнч)
                                     {
                                         dAtek2 = _dU_;
                                         boIzmIn2 = _dU_ > 0;
                                         boIzmInUвч_Uнч = true;
                                         CDrvRetom drv1 = (CDrvRetom)drv;
                                         // ploka stays false when the driver or its parameters are
                                         // missing, which selects range 2.
                                         bool ploka = false;
                                         if ((object)drv1 != null)
                                         {
                                             RetomInformation ri = drv1.GetRI();
                                             RetomHF64_Parameters rp = drv1._RetomHF64_Parameters_;
                                             if ((object)rp != null)
                                                 ploka = rp.ChecADC2_3Predel_Uнч(ri);
                                         }

                                         // The second reading uses range 3 when
                                         // ChecADC2_3Predel_Uнч returns true and range 2
                                         // otherwise; iPredelU keeps the choice.
                                         iPredelU = ploka ? (byte)3 : (byte)2;

                                         startTime_ = DateTime.Now;
                                         SendMsg(10001, 1, "ch 16  переключаемся на Uнч 30/300 В предел " + DateTime.Now);
                                         // Input 2 is reconfigured with the chosen range before
                                         // the second RMS request is sent.
                                         StartIn2(iPredelU, 0, 0, 1, 3);
                                         SendMsg(10001, 1, "ch 16  запрос RMS с вх2 Uнч  " + DateTime.Now);
                                         SendMsg(80, 45);
                                            startTime_ = DateTime.Now;
                                     }
                                     else
                                     {
                                         // Second reply of the step, taken on the switched range.
                                         dAtek3 = _dU_;
                                         boIzmIn3 = _dU_ > 0;
                                     }
                                 }));
                                 if (boIzmIn1 && boIzmIn2 && boIzmIn3)
                                     ReceiveMsg(100000, 105);

                             }
                             
                         }
                     }
                    break;
                // 80
                #endregion
                #region  100000 =====================  Блок получения информаци из потока   ==============================
                case 100000:
                    switch (command)
                    {
                        // Stores one completed step. It runs only while Do waits for readings and
                        // all three flags are set, so a reply arriving outside that window is
                        // ignored.
                        case 105:
                            if (boReadyRead_Ampl)
                            {
                                if (boIzmIn1 && boIzmIn2 && boIzmIn3)
                                {
                                    double dF_ = dFtek;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        #region сохранение в Params 3 точек и графика
                                        // Input 1 and the first input 2 reading are stored
                                        // multiplied by 1000 and the second input 2 reading as is,
                                        // e.g. dAtek = 0.0123 is written as 12.3.
                                        double _dAtek1 = dAtek * 1000;
                                        string sdAtek1 = _dAtek1.ToString();

                                        double _dAtek2 = dAtek2 * 1000;
                                        string sdAtek2 = _dAtek2.ToString();

                                        double _dAtek3 = dAtek3;
                                        string sdAtek3 = _dAtek3.ToString();

                                        // With the sweep stopped (iStep 0) the readings are
                                        // discarded, but the code after Invoke still clears the
                                        // flags and sets boReadySend_Gen.
                                        if (iStep == 0)
                                        {
                                            boIzmIn1 = boIzmIn2 = boIzmIn3 = boIzmInUвч_Uнч = false;
                                            return;
                                        }

                                        try
                                        {
                                            // The slots follow iStep. The first stored step has
                                            // iStep 2 and goes to parameters 1, 12 and 23; the
                                            // last, iStep 12, goes to 11, 22 and 33.
                                            SetStr(iStep + 1 - 2, sdAtek1, 0);// первые столбцы
                                            SetStr(iStep + 12 - 2, sdAtek2, 1);// 2 столбцы
                                            SetStr(iStep + 23 - 2, sdAtek3, 2);// 3 столбцы
                                        }
                                        catch (Exception exx) { Console.WriteLine(exx); }

                                        // Each step adds one point per graph with the input 1
                                        // reading as X: graph 1 gets the first input 2 reading as
                                        // Y, graph 2 the second.
                                        oxypGraph_AFC.AddPointToGraph(1, dAtek, dAtek2);
                                        oxypGraph_AFC.AddPointToGraph(2, dAtek, dAtek3);

                                        // Auto-scaling happens only when no axis limit is fixed by
                                        // its check box; otherwise the stored limits are applied
                                        // again.
                                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                        {
                                            oxypGraph_AFC.onAutoScale(null, null);
                                            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                        }
                                        else
                                            oxypGraph_AFC.Set_AXES_MinMax();
                                            #endregion
                                        }));

                                    // Clearing boReadyRead_Ampl and setting boReadySend_Gen hands
                                    // control back to Do for the next level, with the reading
                                    // flags reset for the next step.
                                    boReadyRead_Ampl = false;
                                    ui32_MultGet++;
                                    boIzmIn1 = boIzmIn2 = boIzmIn3 = boIzmInUвч_Uнч = false;
                                    boReadySend_Gen = true;
                                }
                            }
                            break;
                    }
                    break;// 100000
                #endregion
            }
        }

        /// <summary>
        /// Sets the title of graph iNumGraph (series index iNumGraph − 1) and leaves the other
        /// titles alone; an empty title becomes текущий. Returns -1 when that graph does not exist,
        /// otherwise 0.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "текущий";
                if (oxypGraph_AFC.AssertGraphSeries())
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_AFC.AssertGraph(i))
                        {
                            if (iNumGraph - 1 == i)
                            {
                                LineSeries ls = ((LineSeries)oxypGraph_AFC.GetSeries(i));
                                ls.Title = stTitle;
                            }
                        }
                    }
                return 0;
            }
            else return -1;
        }

        /// <summary>
        /// Works like SetTitleActiveGraph but also clears the titles of all other series. If the
        /// titled series has points, it is then the one that OnAnnotation and _3dB_Click pick.
        /// </summary>
        public int SetTitleActiveGraph_(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "Z текущий";
                if (oxypGraph_AFC.AssertGraphSeries())
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_AFC.AssertGraph(i))
                        {
                            LineSeries ls = ((LineSeries)oxypGraph_AFC.GetSeries(i));
                            if (iNumGraph - 1 == i)
                                ls.Title = stTitle; 
                            else
                                ls.Title = string.Empty;
                        }
                    }
                return 0;
            }
            else return -1;
        }

        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Clears all curve points, resets the axes and restarts startTime_GetRMS.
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
        /// Toggles the sweep. Starting disables the file and dialog buttons, resets results, checks
        /// Fкч, prepares the graphs, starts Do and sets the first level. Stopping shuts down the
        /// thread, output 1 and both inputs. Do calls it at the end of the sweep, and its own
        /// failure paths call it to return to the stopped state.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // The mediator is told 901 on start and 902 on stop, with the check number.
            SendMsg(10005, boStart_Stop ? 901 : 902, (object)NumProverka);

            tbFprm.IsEnabled  = 
                LoadGraphFromFile.IsEnabled = SaveGraphToFile.IsEnabled = btnOk.IsEnabled = btnCancel.IsEnabled =!boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                boIzmInUвч_Uнч = boIzmIn1 = boIzmIn2 = boIzmIn3 = false;
                dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = dAtek_Z = dAtek3 = dAtek2 = dAtek = double.MinValue;
                // Twelve rows are marked не изм. through SetStr, which writes parameters 1–12,
                // 12–23 and 23–34.
                for (int i = 0; i < 3 * 4; i += 1)
                    SetStr(i, "не изм.");

                zatuch = zatFpr = double.MinValue;
                Set_F();
                // Without a carrier frequency Fкч the start is cancelled; the recursive onStart
                // call flips boStart_Stop back and runs the stop branch.
                if (proc.isNAN(Fкч))
                {
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "кедр прм амплит.хар-ка не заданы данные для проверки");
                    }));
                    onStart(null, null);
                    return;
                }
                SetNorma();
                ___Button___Старт_.Content = "Стоп";

                // With cb3Graph both graphs get their titles; otherwise only graph 1 is titled
                // y=f(U).
                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(1, "Uлф=f(Uвх)");
                    SetTitleActiveGraph(2, "Uвч=f(Uвх)");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
                }
                // All three axes are set to 0..1 before auto-scaling, but only when the third axis
                // exists.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 2)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;

                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;

                    oxypGraph_AFC.mm.Model.Axes[2].Maximum = 1;
                    oxypGraph_AFC.mm.Model.Axes[2].Minimum = 0;
                }
                ___AutoMashtab__Click(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                // The sweep runs at the fixed frequency Fкч; only the level changes between steps.
                dFtek = Fкч;
                deltaU = 0.05;

                boStop = false;
                byCount = 0;
                // Задаем поток и запускаем его
                Thread = new System.Threading.Thread(Do);
                // Do starts while _boStart_ is false, so it idles until the setup below has
                // finished.
                Thread.Start();
                double dTimeWaitThreadEverSec = 5.0;
                var startTime_1 = DateTime.Now;
                // Waits up to 5 s for the thread to report IsAlive; the loop spins without
                // sleeping and logs each pass.
                while (!Thread.IsAlive)
                {
                    if ((DateTime.Now - startTime_1).TotalMilliseconds / 1000.0 > dTimeWaitThreadEverSec)
                    {
                        MessageBox.Show(
                            "Поток циклического опроса не запустился в течении  5 сек." +
                            "\nРаботоспособность программы не гарантируется",
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (Thread.IsAlive)
                {
                    _boStart_ = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    // Counters and handshake flags start from zero for the new sweep.
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;

                        // The first output is 0.05 (deltaU) while inputs 1 and 2 are configured.
                        // After the 2 s settle, dU drops back to 0 so that Do's first increment
                        // returns to 0.05.
                        dU = deltaU;
                        StartOut1(dFtek, dU, 1);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "ch 16 АЧХ  СТАРТ ");
                        }));
                        StartIn1_U(1, 0, 3);
                        StartIn2(1, 3, 0, 0, 3);
                        startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                        proc_func_const.proc.ThreadSleep(2000, 50);
                        dU -= deltaU;
                        ui32_GenSend = 1;

                    ui32_MultSendGet = 0;
                   
                    // With boReadyRead_Ampl set and boReadySend_Gen false, Do waits. No RMS
                    // request has been sent yet, so the first level change comes from Do's 10 s
                    // timeout, counted from when Do started.
                    boReadyRead_Ampl = true;
                    _boStart_ = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "ch 16 АЧХ  начинаем ");
                    }));
                    // iStep 1 marks the sweep as running; Do increments it before each new level.
                    iStep = 1;
                }
                else
                {
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "ch 16 АЧХ  опрос не запустился");
                    }));
                    onStart(null, null);
                }


            }
            else
            {
                // Stopping clears the reading flags, stops the thread, output 1 and both inputs,
                // and marks the three readings as not measured; the graph is auto-scaled
                // afterwards.
                boIzmInUвч_Uнч = boIzmIn1 = boIzmIn2 = boIzmIn3 = false;


                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "ch 16 АЧХ  стоп");
                }));
                ___Button___Старт_.Content = "Старт";
                iStep = 0;
                boStop = true;
                RequestStopThread();
                StopOut1();
                StopIn1();
                StopIn2();
                boReadyRead_Ampl = false;
                _boStart_ = false;
                boStop = true;

                dAtek3 = dAtek2 = dAtek = double.MinValue;
                RequestStopThread();
                // НЕ СТИРАТЬ
                ___AutoMashtab__Click(null, null);
            }
        }

        private void onPredelU()
        {
        }

        private void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        private void onRin(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        #endregion
        #region Thread
        /// <summary>
        /// поток читает входы, отдаёт команды на генератор
        /// </summary>
        public void Do()
        {
            // The value is compared with elapsed seconds, so the timeout is 10 s.
            double dTimeInMSec = 10;
            startTime_ = DateTime.Now;
            // Loop order: idle while not started, force the next level after the timeout, wait for
            // boReadySend_Gen, skip while readings are pending or iStep is 0, then run one step on
            // the UI thread.
            while (!boStop)
            {
                if (!_boStart_)
                {
                    proc.ThreadSleep(20, 50);
                    continue;
                }

                // Once more than 10 s have passed since startTime_, the pending step is given up
                // and Do moves on to the next level.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > dTimeInMSec)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40, 50);
                    continue;
                }
                // While iStep is 0 this continue repeats without sleeping until boStop ends the
                // loop.
                if (boReadyRead_Ampl || iStep == 0)
                    continue;
                // The step body runs through Dispatcher.Invoke, so its setters, SendMsg calls and
                // sleeps execute on the UI thread, and Do waits until the body finishes.
                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;
                    // Levels rise by 0.05 while iStep is below 4 and by 0.1 afterwards. Starting
                    // from dU = 0, the outputs are 0.05, 0.10, 0.15, then 0.25, 0.35 up to 0.95:
                    // eleven levels, for iStep 1 to 11.
                    deltaU = iStep < 4 ? 0.05 : 0.1;
                    dU += deltaU;
                    iStep++;
      
                    // When iStep passes 12 the sweep is switched off through onStart and the loop
                    // is told to end; the level computed here is never sent.
                    if (iStep > 12)
                    {
                            bo3db = false;
                            onStart(null, null);

                            boStop = true;
                            return;
                        }

                        // Sets output 1 to the new level at Fкч and shows it in dAout.
                        Out_U_F1_Out1(dFtek, dU, 0);
                        ui32_GenSend++;
                        dAout = dU;
                        SendMsg(10001, 1, "ch 16  переключаемся на Uвч 1 В предел " + DateTime.Now);
                    
                        // Input 2 returns to the range used for the first reading before new
                        // readings are requested.
                        StartIn2(1, 3, 0, 0, 3);
                        proc_func_const.proc.ThreadSleep(1000, 50);
                        // The wait after the 1 s settle is 1.25 times the driver's ADC1 measuring
                        // time, or 1250 ms when no value is available; e.g. dTimeIzmer = 2000
                        // gives 2500 ms.
                        double dTimeIzmer = 1000;
                        if ((object)drv != null)
                        {
                            RetomHF64_Parameters rp = ((CDrvRetom)(drv))._RetomHF64_Parameters_;
                            if ((object)rp != null)
                                if (rp.ADC1.ParamADC.dTimeIzmer != null)
                                    dTimeIzmer = (double)(rp.ADC1.ParamADC.dTimeIzmer);
                        }
                        proc_func_const.proc.ThreadSleep((int)(dTimeIzmer*1.25), 50);
                        // The flags are cleared just before the two RMS requests, so the step
                        // starts with no readings counted.
                        boIzmInUвч_Uнч =  boIzmIn1 = boIzmIn2 = boIzmIn3 = false;
                        SendMsg(10001, 1, "ch 16  запрос RMS с вх1 и вх2 Uвч  " + DateTime.Now);
                        SendMsg(20, 45);
                        SendMsg(80, 45);
                        ui32_MultSendGet++;
                        // Setting boReadyRead_Ampl lets the 105 handler store the step, and
                        // startTime_ restarts the 10 s timeout.
                        boReadyRead_Ampl = true;

                        startTime_ = DateTime.Now;
                    }));
            }
            
        }
        #endregion
        /// <summary>
        /// Sets boStop, waits up to 100 ms for Do to leave its loop, then calls Thread.Abort in any
        /// case and drops the reference; with Thread already null, only boStop is set.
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
            // Stopping all threads of this window means stopping Do.
            RequestStopThread();
        }


        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }
        private void LoadGraphFromFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
             // The starting folder is MainDir under the user's Documents folder, with doubled
             // backslashes reduced to single ones. The path kept by proc.GetReesterData(2)
             // overrides both the file name and the folder.
             string s = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                     + R64_AKA_KEDR_PRM.Properties.Resources.MainDir;
                s = s.Replace(@"\\",@"\");

                string file = "RETOM_HF64_graph." + R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Ext_Graph;
                string t = (string)proc.GetReesterData(2);
                if (!string.IsNullOrEmpty(t))
                {
                    string t1 = proc.GetFileName(t);
                    if (!string.IsNullOrEmpty(t1))
                        file = t1;
                    string t2 = proc.GetDirectoryName(t);
                    if (!string.IsNullOrEmpty(t2))
                        s = t2;
                }
                #region окно и запись в редестр
                System.Windows.Forms.OpenFileDialog saveFileDialog2 = new System.Windows.Forms.OpenFileDialog();
                saveFileDialog2.DefaultExt = R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Ext_Graph;
                saveFileDialog2.Filter = String.Format(R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Graph, R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Ext_Graph);
                saveFileDialog2.FileName = file;
                saveFileDialog2.InitialDirectory = s;
                if (saveFileDialog2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (saveFileDialog2.FileName != "")
                    {
                        // The chosen path is stored back under slot 2 before loading, so the next
                        // dialog opens there.
                        proc.SetReesterData(2, saveFileDialog2.FileName);
                        LoadXmlFileGraph(saveFileDialog2.FileName);
                        // boLoad is set only around onSetIzmeritel, which updates the range
                        // buttons from the loaded device and range codes.
                        boLoad = true;
                        onSetIzmeritel();
                        boLoad = false;
                        // Axes are reset only when no limit is fixed by its check box.
                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                            oxypGraph_AFC.oxypGraph.ResetAllAxes();
                        oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                    }
                }
                #endregion
        }
        private void SaveGraphToFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string s = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                    + R64_AKA_KEDR_PRM.Properties.Resources.MainDir;
            s = s.Replace(@"\\",@"\");
            // Only the folder of the last used graph file is taken; the proposed name is built
            // from the current day, month and year, without leading zeros.
            string file = (string)proc.GetReesterData(2);
            if (!string.IsNullOrEmpty(file))
            {
                string _s = proc.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(_s))
                    s = _s;
            }
            proc.CheckCreateDirectory(s);
            DateTime dt = DateTime.Now;
            int nYear = dt.Year, nMonth = dt.Month, nDay = dt.Day;
            System.Windows.Forms.SaveFileDialog saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog2.DefaultExt = R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Ext_Graph;
            saveFileDialog2.Filter = String.Format(R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Graph, R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Ext_Graph);
            saveFileDialog2.FileName = "RETOM_HF64_graph_"
                       + nDay.ToString() + "." + nMonth.ToString() + "." + nYear.ToString()
                       + "." + R64_AKA_KEDR_PRM.Properties.Resources.strFilter_Ext_Graph;
            saveFileDialog2.InitialDirectory = s;
            if (saveFileDialog2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (saveFileDialog2.FileName != "")
                {
                    proc.SetReesterData(2, saveFileDialog2.FileName);
                    SaveXmlFileGraph(saveFileDialog2.FileName);
                }
            }
        }

        /// <summary>
        /// Writes a RETOM-HF64 document. It holds Info with the time and assembly version, the
        /// driver parameters from WriteParametrs_RETOM, and a Parametrs element with the axis
        /// windows, device code, generator and range settings and the graph data. Returns false for
        /// an empty path, or when writing fails after the error has been shown.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))

                return false;

            bool ret = true;
            try
            {
                XmlTextWriter toFile = new XmlTextWriter(xmlfile, Encoding.UTF8);
                toFile.Formatting = Formatting.Indented;
                toFile.WriteStartDocument();
                toFile.WriteStartElement("RETOM-HF64");
                toFile.WriteStartElement("Info");
                // RoundtripKind keeps the time zone information of DateTime.Now in the text.
                toFile.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                toFile.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                toFile.WriteEndElement();
                WriteParametrs_RETOM(toFile);

                toFile.WriteStartElement("Parametrs");
                // Numbers and booleans use the invariant culture, matching the parsing in
                // LoadXmlFileGraph.
                toFile.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                toFile.WriteStartElement("Window_Graph_MinX");
                toFile.WriteAttributeString("Value", dXmin.ToString(Ci));
                toFile.WriteAttributeString("Used", cbXmin.ToString(Ci));
                toFile.WriteEndElement();

                toFile.WriteStartElement("Window_Graph_MinY");
                toFile.WriteAttributeString("Value", dYmin.ToString(Ci));
                toFile.WriteAttributeString("Used", cbYmin.ToString(Ci));
                toFile.WriteEndElement();

                toFile.WriteStartElement("Window_Graph_MaxX");
                toFile.WriteAttributeString("Value", dXmax.ToString(Ci));
                toFile.WriteAttributeString("Used", cbXmax.ToString(Ci));
                toFile.WriteEndElement();

                toFile.WriteStartElement("Window_Graph_MaxY");
                toFile.WriteAttributeString("Value", dYmax.ToString(Ci));
                toFile.WriteAttributeString("Used", cbYmax.ToString(Ci));
                toFile.WriteEndElement();

                toFile.WriteComment("Пара приборов");
                toFile.WriteStartElement("Pribors");
                toFile.WriteAttributeString("In", this.iCheckPribor.ToString(Ci));
                toFile.WriteEndElement();

                toFile.WriteComment("Данные генератора");
                toFile.WriteStartElement("Generator");
                toFile.WriteAttributeString("F1", this.dF1.ToString(Ci));
                toFile.WriteAttributeString("F2", this.dF2.ToString(Ci));
                // The level step deltaU is written under the name Fstep, which LoadXmlFileGraph
                // reads it back from.
                toFile.WriteAttributeString("Fstep", this.deltaU.ToString(Ci));
                toFile.WriteAttributeString("U", this.dU.ToString(Ci));
                toFile.WriteEndElement();

                toFile.WriteComment("Данные измерителя");
                toFile.WriteStartElement("Izmeritel");
                toFile.WriteAttributeString("Predel", this.iPredelU.ToString(Ci));
                toFile.WriteEndElement();


                toFile.WriteComment("Данные графиков");
                toFile.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(toFile);
                toFile.WriteEndElement();

                // These two closes end Parametrs and the RETOM-HF64 root.
                toFile.WriteEndElement();
                toFile.WriteEndElement();
                toFile.WriteEndDocument();
                toFile.Flush();
                toFile.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                ret = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(),
                    "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return ret;
        }

        /// <summary>
        /// Reads the settings element by element, then hands the file to the graph control, whose
        /// result becomes the return value. Returns false for an empty or missing path, when the
        /// user declines a version mismatch, or on a read error, which is also shown in a message
        /// box. Values that fail to parse leave the current settings unchanged.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
                return false;
            if (!File.Exists(xmlfile))
                return false;

            bool ret = true;
            try
            {
                XmlTextReader rdr = new XmlTextReader(xmlfile);
                // With no resolver, external resources named in the file are not fetched.
                rdr.XmlResolver = null;
                double d; int i;
                bool b = false;
                
                // Every node is read in turn; only elements are inspected, by name.
                while (!rdr.EOF)
                {
                    rdr.Read();
                    if (rdr.NodeType == XmlNodeType.Element)
                    {
                        switch (rdr.Name)
                        {
                            case "Info":
                            {
                                string s = rdr.GetAttribute("SoftwareVersion");
                                // A file written by another assembly version asks before
                                // continuing; answering No closes the reader and stops the load.
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s)
                                    if (proc_func_const.MessageBoxEx.Show(
                                        "Версия файла графика АЧХ не соответствует версии программы." +
                                        " Некоторые данные могут отражаться неверно." +
                                        " Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo,
                                        MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                    {
                                        rdr.Close(); return false;
                                    }
                            }
                                break;
                            case "Parametrs":
                                b = false;
                                bool.TryParse(rdr.GetAttribute("Type_Graph"), out b);
                                b = false;
                                // Only Graph_Nalogenie changes a setting in this element.
                                if (bool.TryParse(rdr.GetAttribute("Graph_Nalogenie"), out b))
                                    cb3Graph = b;
                                break;
                            case "Window_Graph_MinX":
                                if (double.TryParse(rdr.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                    dXmin = d;

                                b = false;
                                if (bool.TryParse(rdr.GetAttribute("Used"), out b))
                                    cbXmin = b;

                                break;

                            case "Window_Graph_MinY":
                                if (double.TryParse(rdr.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                    dYmin = d;

                                b = false;
                                if (bool.TryParse(rdr.GetAttribute("Used"), out b))
                                    cbYmin = b;

                                break;

                            case "Window_Graph_MaxX":
                                if (double.TryParse(rdr.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                    dXmax = d;

                                b = false;
                                if (bool.TryParse(rdr.GetAttribute("Used"), out b))
                                    cbXmax = b;

                                break;

                            case "Window_Graph_MaxY":
                                if (double.TryParse(rdr.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
                                    dYmax = d;

                                b = false;
                                if (bool.TryParse(rdr.GetAttribute("Used"), out b))
                                    cbYmax = b;

                                break;

                            case "Generator":
                                if (double.TryParse(rdr.GetAttribute("F1"), NumberStyles.Number, Ci, out d))
                                    dF1 = d;
                                if (double.TryParse(rdr.GetAttribute("F2"), NumberStyles.Number, Ci, out d))
                                    dF2 = d;
                                if (double.TryParse(rdr.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d))
                                    deltaU = d;
                                if (double.TryParse(rdr.GetAttribute("U"), NumberStyles.Number, Ci, out d))
                                    dU = d;
                                break;

                            case "Izmeritel":
                                // The range and device codes are cast to byte, so values above 255
                                // wrap, e.g. 258 becomes 2.
                                if (int.TryParse(rdr.GetAttribute("Predel"), NumberStyles.Integer, Ci, out i))
                                    iPredelU = (byte)i;
                                break;
                            case "Pribors":
                                if (int.TryParse(rdr.GetAttribute("In"), NumberStyles.Integer, Ci, out i))
                                    this.iCheckPribor = (byte)i;
                                break;

                            case "Data_Graph_":
                                {
                                    int iCountGraph = 0;
                                    double d1_2;
                                    double.TryParse(rdr.GetAttribute("Marker_Horizontal_1"),
                                        NumberStyles.Number, Ci, out d1_2);
                                    if (int.TryParse(rdr.GetAttribute("Count_Graph"),
                                        NumberStyles.Integer, Ci, out i))
                                        iCountGraph = i;
                                    // A Data_Graph_ element without a positive Count_Graph holds the graph
                                    // control's own copy, which the control reads after this loop: it is
                                    // skipped, and the continue goes to the next Read of the outer loop.
                                    if (iCountGraph < 1)
                                    {
                                        rdr.Skip();
                                        continue;
                                    }

                                    // Otherwise the reader moves forward to the first child
                                    // element or the closing tag, and the graph data itself is
                                    // left to oxypGraph_AFC.LoadXmlFileGraph.
                                    while (rdr.Read())
                                    {
                                        if (rdr.NodeType == XmlNodeType.EndElement)
                                            break;

                                        if (rdr.NodeType == XmlNodeType.Element)
                                        {
                                            if (rdr.Name == "Data_Graph")
                                            {
                                                int iHorizontal = 0;
                                                int iVertical = 0;
                                                string stnGraph = string.Empty;
                                                if (int.TryParse(rdr.GetAttribute("N"), NumberStyles.Integer, Ci, out i))
                                                    iHorizontal = i;
                                            }
                                            break;
                                        }
                                    }
                                }
                                break;
                        }

                    }
                }
                rdr.Close();
                // The reader is closed before the graph control opens the same file itself.
                ret = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                ret = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(),
                    "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return ret;
        }
        /// <summary>
        /// Sets the labels and visibility of the two range buttons from the device code; iPredel is
        /// not read. Codes 0, 2 and 4 show 3/300 V, 100 mA/1 A and 1/100 V, codes 1 and 3 hide the
        /// buttons, and any other code leaves them unchanged.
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



        private void onIzmeritel(object sender, System.Windows.RoutedEventArgs e)
        {
            SetTextForPredel(iPredelU, iCheckPribor);

        }

        private void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void SaveGraphToFilePicture_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // When proc.GetFilename returns a name, the plot is saved there without an explicit
            // size and the containing folder is opened.
            string s = proc.GetFilename(3, ".png files|*.png", "png", true);
            if (s != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(s);
                proc.OpenContainingFolder(s);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void onViewTable(object sender, System.Windows.RoutedEventArgs e)
        {
            // The table view only reports that there is no data.
            proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK,
                MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
        }

        private void onPrintGraph(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Places marker Annotations[0] relative to the active curve and reruns OnAnnotation. The
        /// curve's minimum and maximum Y are found first. An M above double.MinValue / 2 replaces
        /// both, and since bo3db is false at that point the line goes to min + 3, e.g. M = 10 gives
        /// 13. Exceptions are swallowed.
        /// </summary>
        private void _3dB_Click(double M)
        {
            bo3db = !bo3db;
            #region
            if ((object)oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    double max = 0;
                    double min = 0;
                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    // Same active-series choice as OnAnnotation: the first series with points and
                    // a title, otherwise the last one.
                    foreach (Series lsd in oxypGraph_AFC.mm.Model.Series)
                    {
                        ls = (LineSeries)lsd;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }
                    if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {

                        min = max = ls.Points[0].Y;
                        for (int i = 1; i < ls.Points.Count; i++)
                        {
                            if (ls.Points[i].Y >= max)
                                max = ls.Points[i].Y;
                            if (ls.Points[i].Y <= min)
                                min = ls.Points[i].Y;
                        }
                        double particular = 0;
                        bo3db = false;
                        if (M > double.MinValue / 2)
                        {
                            max = min = M;
                        }
                        particular = (bo3db ?  max - 3 : min + 3);
                       
                        (oxypGraph_AFC.mm.Model.Annotations[0] as LineAnnotation).Y = particular;
                        // The label shows the value with two decimals and the title of axis 0.
                        oxypGraph_AFC.mm.Model.Annotations[0].Text = (oxypGraph_AFC.mm.Model.Annotations[0] as LineAnnotation).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                        OnAnnotation(null, null);
                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception ) { }
            }
            #endregion
        }

        /// <summary>
        /// Reloads the graph from stored results. After the base class takes the data, graph 1 is
        /// filled from CollectionPoints and graph 2 from CollectionPoints2 of the entry whose
        /// byNumberProv equals NumProverka. Setting each axis minimum and maximum to NaN returns
        /// OxyPlot to automatic ranges before the axes are reset.
        /// </summary>
        public override void SetParam(AKA_KEDR_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(1, "Uлф=f(Uвх)");
            SetTitleActiveGraph(2, "Uвч=f(Uвх)");
            if ((object)Data != null)
            {
                // Only the first matching entry is used; with none, both graphs stay empty.
                ListParamProverka lpp = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if ((object)lpp != null)
                    if ((object)lpp.CollectionPoints != null)
                        foreach (Point p in lpp.CollectionPoints)
                        {
                            oxypGraph_AFC.AddPointToGraph(1, p.X, p.Y);
                        }
                if ((object)lpp != null)
                    if ((object)lpp.CollectionPoints2 != null)
                        foreach (Point p in lpp.CollectionPoints2)
                        {
                            oxypGraph_AFC.AddPointToGraph(2, p.X, p.Y);
                        }
            }
            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 2)
            {
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;

                oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;

                oxypGraph_AFC.mm.Model.Axes[2].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[2].Minimum = double.NaN;
            }
            if ((object)oxypGraph_AFC.oxypGraph.ActualModel != null)
                oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }
        void SetNorma()
        {
        }
        /// <summary>
        /// Copies the curves of series 0 and 1, graphs 1 and 2, into ParamPoints and ParamPoints2
        /// before the base class builds the result. Both collections are emptied first, so a
        /// missing graph, an empty series or an exception leaves them empty instead of holding
        /// earlier points.
        /// </summary>
        public override AKA_KEDR_PRM_Param_and_Result GetParam()
        {
            if (ParamPoints != null)
                ParamPoints.Clear();
            else
                ParamPoints = new ObservableCollection<Point>();

            if (ParamPoints2 != null)
                ParamPoints2.Clear();
            else
                ParamPoints2 = new ObservableCollection<Point>();
            // The copy runs only when series 0 exists; an exception during it is swallowed.
            if ((object)oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    LineSeries ls = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ParamPoints = new ObservableCollection<Point>();
                        foreach (DataPoint p in ls.Points)
                        {
                            ParamPoints.Add(new Point(p.X, p.Y));
                        }
                        
                    }
                     ls = (LineSeries)oxypGraph_AFC.GetSeries(1);
                    if (ls.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ParamPoints2 = new ObservableCollection<Point>();
                        foreach (DataPoint p in ls.Points)
                        {
                            ParamPoints2.Add(new Point(p.X, p.Y));
                        }
                        
                    }
                }
                catch (Exception ) { }
            }
            return base.GetParam();
        }
    }
}
