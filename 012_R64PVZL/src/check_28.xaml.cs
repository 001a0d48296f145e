/*
 * Steps a generator output level by level, collects readings at each level, and plots their
 * averaged value against the measured voltage. Incoming messages drive the run through ReceiveMsg.
 * Readings fill counters and the ArrIizm buffer, command 105 averages them and advances a search
 * state machine held in iSteps, and command 24 sends the next level through Out_U_F1_Out1. onStart
 * toggles a run and starts the Do thread, which steps the level on its own only after its
 * 10-second watchdog fires. When the search ends, CalcParam scans the plotted curve to fill Uч, Uз
 * and K. SetParam, GetParam and the XML save and load methods move these results and the curve in
 * and out of the window.
 */
using common_sp;
using common_sp.Graph;
using DrvRetHF64;
using OxyPlot;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml;
using proc_func_const;

namespace R64_PVZL
{
    public partial class check_28 : CheckMain
    {
        #region fields

        /// <summary>
        /// Backing fields for the public properties below. Some pair with properties under other
        /// names (_dR_ backs dUizm, _dAtek_ backs dItek), so follow the getter rather than the
        /// field name.
        /// </summary>
        private double _dU1_;
        private double _dU2_;
        private double _deltaU_;
        private double _dU_;
        private double _dR_;
        private double _dUtek_;
        private double _dFprm_;
        private double _dAtek_;
        private double _dAout_;
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;
        /// <summary>
        /// Ampl is the mean of the middle three of the five sorted ArrIizm readings at the current
        /// level, computed under command 105.
        /// </summary>
        private double Ampl;
        private byte _iPredelU;
        private bool _cb3Graph;
        /// <summary>
        /// These four are static, as is dTpause: the graph window limits are shared by every
        /// check_28 instance, so a value loaded or set in one window is seen by all others.
        /// </summary>
        private static double _dXmin;
        private static double _dXmax;
        private static double _dYmin;
        private static double _dYmax;
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;
        private byte iCheckPribor;
        private byte byCount;
        /// <summary>
        /// bIzmIn1 counts positive readings from message 121 and bIzmIn2 counts readings from
        /// message 180 at the current level. ClearCount_Arr zeroes both before each new level, and
        /// command 105 waits for at least 3 and 5 respectively.
        /// </summary>
        private byte bIzmIn1;
        private byte bIzmIn2;
        /// <summary>
        /// Holds the message 180 readings for the current level. The Mediator constructor allocates
        /// it with length 5, and ClearCount_Arr refills it with Double.MinValue.
        /// </summary>
        private double[] ArrIizm;
        /// <summary>
        /// iStep is set to 1 once a started run is armed and back to 0 on stop; Do only steps the
        /// level while it is non-zero.
        /// </summary>
        private int iStep;
        /// <summary>
        /// _y100, _I100, _IPok, _unm and _upm back K, Uз, Zвх, Uч and Upm respectively.
        /// </summary>
        private double _y100;
        private double _I100;
        private double _IPok;
        private double _unm;
        private double _upm;
        /// <summary>
        /// These flags and counters are written on the UI thread and read by the Do thread, hence
        /// volatile. boStart_Stop is the run toggle flipped by onStart, boStop ends the Do loop,
        /// and boStart lets Do act.
        /// </summary>
        private volatile bool boStart_Stop;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// boReadyRead_Ampl gates command 105: it is set on start and by message 111/77, and
        /// cleared by the Do watchdog and on stop. boReadySend_Gen is cleared whenever a new level
        /// is sent and set once a level has been processed.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        private System.Threading.Thread Thread;
        private volatile bool boStop;
        private volatile bool boStart;
        private double dStep;
        private DateTime startTime_;
        private bool boLoad;
        private double MinusI;
        /// <summary>
        /// The level at or above which command 24 switches to the coarse StepU3 and command 105
        /// stops plotting. It starts at MaxU and is lowered to dPredF + 5 * deltaU when the drop is
        /// found.
        /// </summary>
        private double dMaxU;
        private double dMinU;
        /// <summary>
        /// Level limits and step sizes. A run starts with StepU1, narrows to StepU2 around the
        /// detected drop, and widens to StepU3 at or above dMaxU. MaxU also serves as the watchdog
        /// time in Do, in seconds.
        /// </summary>
        private const double MaxU = 10d;
        private const double MinU = 0.7;
        private const double StepU1 = 0.05;
        private const double StepU2 = 0.005;
        private const double StepU3 = 0.5;
        /// <summary>
        /// Ampl of the previous plotted level. onStart sets it negative, so the first processed
        /// level adopts its own Ampl as the reference.
        /// </summary>
        private double dPred;
        /// <summary>
        /// Search stage used by command 105. 0 looks for a drop, 1 scans finely past it, 2 waits
        /// for dUizm above 0.6, and 3 records the final values and stops.
        /// </summary>
        private int iSteps;
        private int CountIzmLMult;
        /// <summary>
        /// Level at which the fine scan of stage 1 ends, set half a step above the level where the
        /// drop was seen.
        /// </summary>
        private double dPredF;
        private double d_Ug;
        private object dFU;
        private double _uo;
        private double _uвх;
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// One-based graph number; calls that need a series index subtract one, as in CalcParam.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        /// <summary>
        /// Invariant culture keeps the numbers and booleans written to XML readable by
        /// LoadXmlFileGraph whatever the machine's regional settings.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        #endregion fields

        #region constructors

        /// <summary>
        /// Sizes the result slots (_Param to 300 strings, _ParamGraph to 5) before
        /// InitializeComponent builds the controls, then binds spButton as the connect button.
        /// </summary>
        public check_28()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        /// <summary>
        /// Chains to the default constructor, so the controls exist before the fields and graph
        /// axes below are set.
        /// </summary>
        public check_28(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            // Five slots match the five readings that command 105 waits for before averaging.
            ArrIizm = new Double[5];
            iCheckPribor = 3;
            oxypGraph.ReesterTypeRecord = 3;
            iPredelU = 0x02;
            cb3Graph = true;
            // Double.MinValue marks values not yet known, here and for the readings and result
            // properties below.
            dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = Double.MinValue;

            // These groups run in order, so only the last one takes effect: dU1 = 0, dU2 = 7,
            // deltaU = 1, dU = 1. dU2 is the level above which command 24 and Do end the run. dU1,
            // dU2 and dU each also call CheckErrorsParam.
            dU1 = 0d;
            dU2 = 7d;
            deltaU = 1d;
            dU = 0.5;
            dU1 = 0d;
            dU2 = 7d;
            deltaU = 1d;
            dU = 1d;

            dU1 = 210000d;
            dU2 = 7d;
            deltaU = 1000d;
            dU = 5.0d;

            dU1 = 0d;
            dU2 = 7d;
            deltaU = 1d;
            dU = 0d;

            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;

            dTpause = 15.0;

            dU1 = 0d;
            dU2 = 7d;
            deltaU = 1d;
            dU = 1d;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            dUtek=dItek=dUizm=Double.MinValue;

            dU1 = 0d;
            dU2 = 7d;
            deltaU = 1d;
            dU = 1d;
            K=Zвх=Uч=Uo=Uз=Uвх=Double.MinValue;
            // dFprm starts from the inherited Fprm and falls back to 90000 when Fprm lies outside
            // the generator limits in Constants.
            dFprm = Fprm;
            if (dFprm < proc_func_const.Constants.MIN_FREQ_GEN_1 || dFprm > proc_func_const.Constants.MAX_FREQ_GEN_1)
                dFprm = 90000;

            // Axis 0 (titled mA) is set to 0..20 and axis 1 to 0..5. In OxyPlot, AbsoluteMaximum
            // stops panning and zooming past the top, and FilterMaxValue hides points above it.
            if (oxypGraph.AssertAxes())
            {
                oxypGraph.mm.Model.Axes[0].Title = "мА";
                oxypGraph.mm.Model.Axes[0].Maximum = 20;
                oxypGraph.mm.Model.Axes[0].Minimum = 0;
                oxypGraph.mm.Model.Axes[0].AbsoluteMaximum = oxypGraph.mm.Model.Axes[0].FilterMaxValue = oxypGraph.mm.Model.Axes[0].Maximum;
                oxypGraph.mm.Model.Axes[1].Title = "B";
                oxypGraph.mm.Model.Axes[1].Maximum = 5;
                oxypGraph.mm.Model.Axes[1].Minimum = 0;
                oxypGraph.mm.Model.Axes[1].AbsoluteMaximum = oxypGraph.mm.Model.Axes[1].FilterMaxValue = oxypGraph.mm.Model.Axes[1].Maximum;
            }
            oxypGraph.mm.PolosasChanged += OnPolosa;
        }
        #endregion constructors

        /// <summary>
        /// Renders the graph to a PNG, reads the bytes back, stores them base64-encoded in
        /// ParamGraph1, then closes the window with a true result. A fresh GUID name is tried up to
        /// ten times, and a new try happens only when the name already exists.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)

        {
            try
            {
                ParamGraph1 = String.Empty;
                // Images go to a fixed subfolder of the TEMP directory, created if missing.
                String sPathTempGraph = System.Environment.GetEnvironmentVariable("temp") + @"\labvendor\retomhf64\temp\";
                proc.CheckCreateDirectory(sPathTempGraph);
                for (Int32 k = 0; k < 10; k++)
                {
                    // ChangeExtension gives the GUID name a .png extension.
                    String sTempFileGraph = System.IO.Path.ChangeExtension(sPathTempGraph + System.Guid.NewGuid().ToString(), "png");
                    if (!System.IO.File.Exists(sTempFileGraph))
                    {
                        if (oxypGraph != null && oxypGraph.oxypGraph != null)
                            oxypGraph.oxypGraph.SaveBitmap(sTempFileGraph, 0, 0, null);
                        // If SaveBitmap produced no file, the loop stops and the window closes
                        // with ParamGraph1 left empty.
                        if (!File.Exists(sTempFileGraph)) break;
                        FileStream f=null;
                        Byte[] buffer = null;
                        try
                        {
                            f = new System.IO.FileStream(sTempFileGraph, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            buffer = new Byte[f.Length];
                            f.Read(buffer, 0, (Int32)f.Length);
                            f.Close();
                        }
                        catch (Exception e1)
                        {
                            // A read failure returns before DialogResult is set, so the window
                            // stays open.
                            Console.WriteLine("{0}", e1.Message);
                            return;
                        }
                        // An empty image also ends the loop with ParamGraph1 left empty.
                        if (buffer.Length == 0) { break; }

                        String s = string.Empty;
                        try
                        {
                            s = System.Convert.ToBase64String(buffer, 0, buffer.Length);
                            ParamGraph1 = s;
                            break;
                        }
                        catch (System.ArgumentNullException)
                        {
                            Console.WriteLine("Binary data array is null.");
                            return;
                        }
                    }
                }
            }
            catch (System.Exception)
            { }

            // Reached after the loop or after any exception inside it, so the result is true even
            // when no image was stored.
            DialogResult = Result = true;
            this.Close();
        }
        #region свойства

        /// <summary>
        /// Setting dU1, dU2, dU or dFprm re-runs CheckErrorsParam, so the start button follows
        /// every change, including values restored from a file.
        /// </summary>
        public double dU1
        {
            get { return _dU1_; }
            set
            {
                _dU1_ = value;
                CheckErrorsParam();
            }
        }

        public double dU2
        {
            get { return _dU2_; }
            set
            {
                _dU2_ = value;
                CheckErrorsParam();
            }
        }

        public double deltaU
        {
            get { return _deltaU_; }
            set
            {
                _deltaU_ = value;
            }
        }

        public double dU
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                proc.UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
        }
        /// <summary>
        /// Latest reading from message 121, shown in tbR. Command 105 plots it on X and compares it
        /// with 0.6 and 1.
        /// </summary>
        public double dUizm
        {
            get { return _dR_; }
            set
            {
                _dR_ = value;
                proc.UpdateDataFrameworkElement(tbR);
            }
        }
        /// <summary>
        /// Generator level last requested, shown in tbFtek. Command 24 and Do add the step to it
        /// before sending it with Out_U_F1_Out1.
        /// </summary>
        public double dUtek
        {
            get { return _dUtek_; }
            set
            {
                _dUtek_ = value;
                proc.UpdateDataFrameworkElement(tbFtek);
            }
        }

        public double dFprm
        {
            get { return _dFprm_; }
            set
            {
                _dFprm_ = value;
                proc.UpdateDataFrameworkElement(tbFprm);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Returns true only when dFprm lies within dF1min..dF1max inclusive, and enables
        /// btnStartStop to match. For example, SetParam storing Double.MinValue for an invalid Fprm
        /// disables start. The null check covers the button not existing yet.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();

            bool bChk = true;

            if (this.dFprm < this.dF1min || this.dFprm > this.dF1max)
            {
                bChk = false;
            }
            if (btnStartStop != null)
                btnStartStop.IsEnabled = bChk;
            return bChk;
        }

        /// <summary>
        /// Latest reading from message 180; this is the value copied into ArrIizm.
        /// </summary>
        public double dItek
        {
            get { return _dAtek_; }
            set
            {
                _dAtek_ = value;
                proc.UpdateDataFrameworkElement(tbAtek);
            }
        }

        public double dAout
        {
            get { return _dAout_; }
            set
            {
                _dAout_ = value;
                proc.UpdateDataFrameworkElement(tbAout);
            }
        }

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
            set
            {
                _dFpolosa_ = value;
            }
        }

        /// <summary>
        /// Every assignment calls onPredelU, including the one made by LoadXmlFileGraph.
        /// </summary>
        public byte iPredelU
        {
            get { return _iPredelU; }
            set { _iPredelU = value; onPredelU(); }
        }

        public static double dTpause { get; set; }

        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set { _cb3Graph = value; }
        }

        public double dXmin
        {
            get { return  _dXmin; }
            set { _dXmin = value; }
        }

        public double dXmax
        {
            get { return _dXmax; }
            set { _dXmax = value; }
        }

        public double dYmin
        {
            get { return _dYmin; }
            set { _dYmin = value; }
        }

        public double dYmax
        {
            get { return _dYmax; }
            set { _dYmax = value; }
        }

        public bool cbXmin
        {
            get { return _cbXmin; }
            set { _cbXmin = value; }
        }

        public bool cbXmax
        {
            get { return _cbXmax; }
            set { _cbXmax = value; }
        }

        public bool cbYmin
        {
            get { return _cbYmin; }
            set { _cbYmin = value; }
        }

        public bool cbYmax
        {
            get { return _cbYmax; }
            set { _cbYmax = value; }
        }
        #endregion свойства

        #region private function

        #region Graph

        private void OnPolosa(object sender, EventArgs e)
        {
        }

        void OnAnnotation(object sender, EventArgs e)
        {
        }
        #endregion Graph

        /// <summary>
        /// Обработка сообщений
        /// </summary>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="oParam1"></param>
        public override void ReceiveMsg(Int64 message, Int64 command = 0, Object oParam1 = null, Object oParam2 = null, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // The base handler sees every message; the rest reacts only while the window is
            // visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) return;
            // Lets the branches below accept the first parameter either as a raw UInt64 or as an
            // already converted Double.
            TypeCode tcParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
                
            switch (message)
            {
                case 100000:
                    switch (command)
                    {
                        // Command 24 moves to the next level. The step is deltaU unless a Double
                        // is passed, and 0.0 re-sends the same level. The run stops when the new
                        // level exceeds dU2 or the last dUizm exceeds 1; otherwise the counters
                        // are cleared and the level is sent.
                        case 24:
                            if (this.IsVisible && boStart_Stop)
                            {
                                // Dispatcher.Invoke runs the change on the UI thread and makes the
                                // caller wait until the level has been sent.
                                Dispatcher.Invoke(new Action(() =>
                                    {
                                        Double dStep1 = deltaU;
                                        if (tcParam1 == TypeCode.Double) dStep1 = (Double)oParam1;
                                        // The 1e-6 test keeps an explicit 0.0 step at zero even
                                        // above dMaxU. Example: at dUtek 10 with dMaxU 10 and no
                                        // parameter, the step becomes 0.5 and dUtek 10.5, which
                                        // exceeds the default dU2 of 7 and ends the run.
                                        if (dUtek >= dMaxU && dStep1 > 1e-6)
                                        { dStep1 = StepU3; }
                                        boReadySend_Gen = false; dUtek += dStep1;
                                        if (dUtek > dU2 || dUizm > 1)
                                        {
                                            // onStart toggles, so with boStart_Stop true this call
                                            // takes its stop path.
                                            onStart(null, null);
                                            boStop = true;
                                            return;
                                        }
                                        // Clearing before sending keeps readings of the previous
                                        // level out of the next average.
                                        ClearCount_Arr();
                                        Out_U_F1_Out1(dFprm, dUtek, 0);
                                        startTime_ = DateTime.Now;
                                        ui32_GenSend++;
                                    }));
                            }
                            break;
                        // Command 105 processes one level once at least three positive dUizm
                        // readings (bIzmIn1) and five ArrIizm readings (bIzmIn2) have arrived.
                        case 105:
                            if (this.IsVisible && boStart_Stop && boReadyRead_Ampl)
                                if (bIzmIn1 >= 0x03 && bIzmIn2 >= 0x05)
                                {
                                    // Sorting and then averaging the middle three drops the
                                    // smallest and largest reading. Example: 1, 2, 3, 4, 10 gives
                                    // (2 + 3 + 4) / 3 = 3; the log shows these values multiplied
                                    // by 1000.
                                    SortDoubleMass(ref ArrIizm, 5);
                                    Ampl = (ArrIizm[1] + ArrIizm[2] + ArrIizm[3]) / 3.0;
                                    try
                                    {
                                        // The log line is posted asynchronously, so it may appear
                                        // after later steps.
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SendMsg(10001, 1, String.Format("Ampl-{0:0.000}мА, {1:0.000}, {2:0.000}, {3:0.000}, {4:0.000}, {5:0.000}", 1000.0 * Ampl, 1000.0 * ArrIizm[0], 1000.0 * ArrIizm[1], 1000.0 * ArrIizm[2], 1000.0 * ArrIizm[3], 1000.0 * ArrIizm[4]));
                                        }));
                                    }
                                    catch (Exception ee)
                                    { Console.WriteLine(ee); }
                                    // Below dMaxU the level is plotted and the search stages run.
                                    // At or above it only stages 2 and 3 apply, and nothing is
                                    // plotted.
                                    if (dUtek < dMaxU)
                                    {
                                        // On the first processed level dPred still holds the
                                        // negative value from onStart. It takes the current Ampl,
                                        // so the 90 % test of stage 0 cannot trigger for a
                                        // positive Ampl yet.
                                        if (dPred < 0)
                                        {
                                            dPred = Ampl;
                                        }
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            // Each divisor passes through proc.CheckZero with
                                            // 1e-6. Worked example: dUtek 2 and dUizm 1 give a
                                            // ratio of 0.5, so Zвх = 75 * 0.5 / 0.5 = 75. That is
                                            // under 150, so Param6 gets the first verdict text.
                                            Zвх = 75 * dUizm / proc.CheckZero(dUtek, 1e-6) / proc.CheckZero(1 - dUizm / proc.CheckZero(dUtek, 1e-6), 1e-6);
                                            Param12 = Zвх.ToString();
                                            Param6 = (Zвх < 150) ? "не в допуске" : "в допуске";
                                        }));
                                        switch (iSteps)
                                        {
                                            // Stage -1 moves to stage 0 only once Ampl is below
                                            // 110 % of dPred.
                                            case -1:
                                                CountIzmLMult = 0;
                                                if (Ampl < dPred * 1.1)
                                                { iSteps = 0; }
                                                break;
                                            // Stage 0: Ampl falling below 90 % of the previous
                                            // level marks the drop. Example with deltaU 0.05 at
                                            // dUtek 1.0: dPredF = 1.025 and dMaxU = 1.275. The
                                            // level backs off to 0.925 and the step narrows to
                                            // StepU2, so the re-issued command 24 sends 0.93.
                                            case 0:
                                                CountIzmLMult = 0;
                                                if (Ampl < dPred * 0.9)
                                                {
                                                    iSteps = 1;
                                                    dPredF = dUtek + 0.5 * deltaU;
                                                    dMaxU = dPredF + 5 * deltaU;
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        d_Ug = dUtek = dUtek - 1.5 * deltaU;
                                                        // Backing off never goes below zero.
                                                        if (dUtek < 0) { dUtek = 0; }
                                                        this.deltaU = StepU2;
                                                        proc.ThreadSleep(50, 50, false);
                                                        // Command 24 is re-issued directly and the method
                                                        // returns, so this level is neither plotted nor
                                                        // taken as dPred.
                                                        ReceiveMsg(100000, 24);
                                                    }));
                                                    return;
                                                }
                                                break;
                                            // Stage 1: once the fine scan has passed dPredF, the
                                            // step widens back to StepU1 and stage 2 begins.
                                            case 1:
                                                if (dPredF < dUtek)
                                                {
                                                    CountIzmLMult = 0;
                                                    this.deltaU = StepU1;
                                                    this.iSteps = 2;
                                                }
                                                break;
                                            // Stage 2: the first level with dUizm above 0.6 stores
                                            // Uвх, then re-sends the same level with a 0.0 step to
                                            // take the stage 3 reading there.
                                            case 2:
                                                if (dUizm > 0.6)
                                                {
                                                    Dispatcher.Invoke(new Action(() =>
                                                                         {
                                                                             Uвх = dUizm;
                                                                             Param13 = Uвх.ToString();
                                                                             iSteps = 3;
                                                                             boStart = true;
                                                                             ReceiveMsg(100000, 24, 0.0);
                                                                         }));
                                                    return;
                                                }
                                                break;
                                            // Stage 3: the repeated reading gives Uo and a fresh
                                            // Zвх. The run is stopped through onStart, and
                                            // CalcParam then derives Uч, Uз and K from the plotted
                                            // curve.
                                            case 3:
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    Uo = dUizm; Param4 = Uo.ToString();
                                                    Zвх = 75 * dUizm / proc.CheckZero(dUtek, 1e-6) / proc.CheckZero(1 - dUizm / proc.CheckZero(dUtek, 1e-6), 1e-6);
                                                    Param12 = Zвх.ToString();
                                                    Param6 = (Zвх < 150) ? "не в допуске" : "в допуске";
                                                    onStart(null, null);
                                                    boStart = false;
                                                    boStop = true;
                                                }));
                                                Dispatcher.Invoke(new Action(() => { SendMsg(10001, 1, String.Format("ch28 1 нахождение Uч Uз К {0}", DateTime.Now)); CalcParam(); SendMsg(10001, 1, String.Format("ch28 1 нашли Uч={0}, Uз={1}, К={2}  {3}", Uч, Uз, K, DateTime.Now)); }));

                                                return;
                                        }
                                        // This level's Ampl becomes the reference for the next
                                        // stage 0 test. The point is plotted as X = dUizm, Y =
                                        // 1000 * Ampl.
                                        dPred = Ampl;
                                        oxypGraph.InsertPointToGraph(1, dUizm, Ampl * 1000, 1e-6);
                                        Dispatcher.BeginInvoke(new Action(() => { this.SendMsg(10001, 1, String.Format("ch28 шаг {3} На граф Uизм = {0}В, Iизм = {1}мА, {2}", dUizm, Ampl * 1000, dUtek, iSteps)); }));
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            // Refreshing startTime_ keeps the Do watchdog from
                                            // firing while the next level is being requested.
                                            startTime_ = startTime_GetRMS_Tek = DateTime.Now;
                                            oxypGraph.onAutoScale(null, null);
                                            oxypGraph.oxypGraph.RefreshPlot(true);
                                        }));
                                    }
                                    else
                                    {
                                        // At or above dMaxU the fine search is over, so an earlier
                                        // stage jumps to 2 and the run only waits for dUizm above
                                        // 0.6.
                                        if (iSteps < 2)
                                        { iSteps = 2; }
                                        switch (iSteps)
                                        {
                                            case 2:
                                                if (dUizm > 0.6)
                                                {
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        Uвх = dUizm;
                                                        Param13 = Uвх.ToString();
                                                        iSteps = 3;
                                                        boStart = true;
                                                        ReceiveMsg(100000, 24, 0.0);
                                                    }));
                                                    return;
                                                }
                                                break;
                                            case 3:
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    Uo = dUizm; Param4 = Uo.ToString();
                                                    Zвх = 75 * dUizm / proc.CheckZero(dUtek, 1e-6) / proc.CheckZero(1 - dUizm / proc.CheckZero(dUtek, 1e-6), 1e-6);
                                                    Param12 = Zвх.ToString();
                                                    Param6 = (Zвх < 150) ? "не в допуске" : "в допуске";
                                                    onStart(null, null);
                                                    boStart = false;
                                                    boStop = true;
                                                }));
                                                Dispatcher.Invoke(new Action(() => { SendMsg(10001, 1, String.Format("ch28 2 нахождение Uч Uз К {0}", DateTime.Now)); CalcParam(); SendMsg(10001, 1, String.Format("ch28 2 нашли Uч={0}, Uз={1}, К={2}  {3}", Uч, Uз, K, DateTime.Now)); }));

                                                return;
                                        }
                                    }
                                    // Marks the level as done and, after a 50 ms pause, requests
                                    // the next one. This 105-then-24 chain is what normally drives
                                    // the scan.
                                    boReadySend_Gen = true;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        proc.ThreadSleep(50, 50, false);
                                        ReceiveMsg(100000, 24);
                                    }));
                                }

                            break;
                    }
                    break;
                // Message 121 with command 35 carries the reading stored in dUizm. A UInt64
                // becomes the square root of the value over DIV_RMS_ADC1 (inside this branch the
                // 121 test always picks ADC1). A Double is used as is, and a negative result
                // becomes 0.
                case 121:
                    if (command == 35)
                    {
                        if (this.IsVisible && boStart_Stop)
                        {
                            Double dU_ = 0.0;
                            if (oParam1 != null)
                            {
                                if (tcParam1 == TypeCode.UInt64) dU_ = Math.Sqrt((UInt64)oParam1 / ((message == 121) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                if (tcParam1 == TypeCode.Double) dU_ = (Double)oParam1;
                                if (dU_ < 0) { dU_ = 0; }
                            }
                            Dispatcher.Invoke(new Action(() =>
                                {
                                    startTime_ = DateTime.Now;
                                    this.dUizm = dU_;
                                    // Only positive readings count toward the three needed, so
                                    // zero readings keep the request loop going.
                                    if (dU_ > 0)
                                    {
                                        bIzmIn1++;
                                    }
                                }));
                            // With fewer than three counted, SendMsg(20, 45) asks for another.
                            // Otherwise command 105 is tried; it rechecks both counts, so
                            // whichever count completes last triggers the processing.
                            if (this.bIzmIn1 < 0x03)
                            {
                                this.startTime_ = DateTime.Now;
                                SendMsg(20, 45);
                            }
                            else
                            {
                                if (bIzmIn1 > 0 && bIzmIn2 >0)
                                {
                                    ReceiveMsg(100000, 105);
                                }
                            }
                        }
                    }
                    break;
                // Message 180 with command 35 carries the ArrIizm readings. The same conversion
                // applies, but always with DIV_RMS_ADC2, because message is not 121 in this
                // branch.
                case 180:
                    if (command == 35)
                    {
                        if (this.IsVisible && boStart_Stop)
                        {
                            Double dU_ = 0.0;
                            if (oParam1 != null)
                            {
                                if (tcParam1 == TypeCode.UInt64) dU_ = Math.Sqrt((UInt64)oParam1 / ((message == 121) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                if (tcParam1 == TypeCode.Double) dU_ = (Double)oParam1;
                                if (dU_ < 0) { dU_ = 0; }
                            }
                            Dispatcher.Invoke(new Action(() =>
                                {
                                    startTime_ = DateTime.Now;
                                    this.dItek = dU_;
                                    // After the clamp above every reading passes this test, so
                                    // zero readings are stored and counted too.
                                    if (dU_ >= 0)
                                    {
                                        if (ArrIizm.Length < 0x05)
                                        {
                                            ArrIizm = new double[5];
                                            ClearCount_Arr();
                                        }
                                        // Readings beyond the array length are counted but not
                                        // stored.
                                        if (ArrIizm.Length > bIzmIn2)
                                        { ArrIizm[bIzmIn2] = dItek; }
                                        bIzmIn2++;
                                    }
                                }));
                            // With fewer than five, SendMsg(80, 45) asks for another. Otherwise
                            // command 105 is tried.
                            if (this.bIzmIn2 < 0x05)
                            {
                                this.startTime_ = DateTime.Now;
                                SendMsg(80, 45);
                            }
                            else
                            {
                                if (bIzmIn1 > 0 && bIzmIn2 > 0)
                                {
                                    ReceiveMsg(100000, 105);
                                }
                            }
                        }
                    }

                    break;
                // Message 111 with command 77 waits one second, requests one reading of each kind,
                // and re-opens command 105 by setting boReadyRead_Ampl.
                case 111:
                    switch (command)
                    {
                        case 77:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                proc.ThreadSleep(1000, 50, false);
                                SendMsg(80, 45);
                                SendMsg(20, 45);
                                startTime_ = DateTime.Now;
                                ui32_MultSendGet++;
                                boReadyRead_Ampl = true;
                            }));
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sorts the first size elements ascending in place by pairwise exchange, which takes ten
        /// comparisons for five readings. An index beyond the array ends the sort there without an
        /// exception reaching the caller.
        /// </summary>
        private void SortDoubleMass(ref Double[] arrIizm, int size)
        {
            try
            {
                for (int i = 0; i < size; i++)
                {
                    for (int j = i + 1; j < size; j++)
                    {
                        if (arrIizm[i] > arrIizm[j])
                        {
                            double x = arrIizm[i];
                            arrIizm[i] = arrIizm[j];
                            arrIizm[j] = x;
                        }
                    }
                }
            }
            catch (Exception)
            { 

            }
        }


        /// <summary>
        /// Scans the active series twice. The forward scan finds Uч, the X of the point just before
        /// Y drops by more than 5 %. The backward scan finds Uз, the X of the point right after the
        /// last one above 10 % of the peak. It then sets K = Uз / Uч. Each result goes into its
        /// Param string, with verdict texts for Uч and K.
        /// </summary>
        private void CalcParam()
        {
            Double dMaxy=-9999.0;
            Double _Uнм = -9999.0;
            Double _Uзм = -9999.0;
            Double y = -9999.0; Double x = -9999.0;
            Double y1 = -9999.0; Double x1 = -9999.0;
            try
            {
                if (oxypGraph.AssertGraph(this.bNumberActiveGraph))
                {
                    LineSeries ls = (LineSeries)oxypGraph.mm.Model.Series[this.bNumberActiveGraph - 1];
                    SendMsg(10001, 1, String.Format("ch28 3 нахождение Uч {0}", DateTime.Now));
                    for (int kp = 0; kp < ls.Points.Count; kp++)
                    {
                        DataPoint point = ls.Points[kp];
                        x1 = point.X;
                        y1 = point.Y;
                        SendMsg(10001, 1, String.Format("ch28 3 Uч  p1={0}, p2={1}  {2}", x1, y1, DateTime.Now));
                        // The first point seeds the reference and the running maximum, and is
                        // reported in Param1 and Param2.
                        if (kp == 0)
                        {
                            dMaxy = y = y1;
                            x = x1;
                            Param1 = x1.ToString();
                            Param2 = y1.ToString();
                            continue;
                        }
                        double xplus=-1.0,yplus=-1.0;
                        bool bCalcmax=true;
                        if (kp + 1 < ls.Points.Count)
                        {
                            xplus = ls.Points[kp + 1].X;
                            yplus = ls.Points[kp + 1].Y;

                        }
                        // dMaxy covers only points up to the drop, because the loop breaks there;
                        // the backward scan uses it as the peak.
                        if (dMaxy < y1) { dMaxy = y1; }
                        // A point lower than its successor counts as a dip, not a drop, so a
                        // single low sample does not end the search.
                        if (xplus > 0 && y1 < yplus) { bCalcmax = false; }
                        // Example: Y values 10, 12, 11, 9 at X 0.2, 0.3, 0.4, 0.5. At 12 nothing
                        // drops. At 11 the next value 9 is lower and 11 < 0.95 * 12 = 11.4, so Uч
                        // = 0.3, which lies inside 0.25..0.35 and takes the second verdict text.
                        if (y1 < y * 0.95 && bCalcmax)
                        {
                            Uч = _Uнм = x;
                            Param3 = x.ToString();

                            if (_Uнм > 0.35 || _Uнм < 0.25) { Param10 = "не в допуске"; } else
                            {
                                Param10 = "в допуске";
                            }
                            SendMsg(10001, 1, String.Format("ch28 3 нашли Uч={0}, {1} {2}", Uч, Param10, DateTime.Now));
                            break;
                        }
                        else
                        {
                            y = y1;
                            x = x1;
                        }
                    }
                    SendMsg(10001, 1, String.Format("ch28 3 ищем  Uз, К  {0}", DateTime.Now));
                    // The backward scan starts from the last point, whose X and Y go to Param7 and
                    // Param8.
                    for (int kp = ls.Points.Count - 1; kp >= 0; kp--)
                    {
                        DataPoint point = ls.Points[kp];
                        x1 = point.X;
                        y1 = point.Y;
                        SendMsg(10001, 1, String.Format("ch28 3 Uз  p1={0}, p2={1}  {2}", x1, y1, DateTime.Now));
                        if (kp == ls.Points.Count - 1)
                        {
                            y = y1;
                            x = x1;
                            Param7 = x1.ToString();
                            Param8 = y1.ToString();
                            continue;
                        }
                        bool bCalcmax = true;
                        // Example: with dMaxy 12 and trailing Y values 2.0, 0.8, 0.5, the scan
                        // takes 0.5 as reference and passes 0.8 (not above 1.2). At 2.0 it takes
                        // Uз as the X of the 0.8 point.
                        if (y1 > dMaxy*0.1 && bCalcmax)
                        {
                            Uз = _Uзм = x;
                            Param5 = x.ToString();
                            // K is computed only when a drop was found, which leaves _Uнм
                            // positive; otherwise it stays at -9999. Example: Uз 0.33 and Uч 0.3
                            // give K of about 1.1, not above 1.2, so it takes the second verdict
                            // text.
                            if (Uз >= 0 && _Uнм > 0) { K = _Uзм / _Uнм; Param9 = K.ToString();
                                if(K>1.2) Param11 = "не в допуске" ;
                                else
                                {
                                    Param11 = "в допуске";
                                }
                            }

                            SendMsg(10001, 1, String.Format("ch28 3 нашли Uз={1}, К={2}  {3}", Uч, Uз, K, DateTime.Now));
                            break;
                        }
                        else
                        {
                            y = y1;
                            x = x1;
                        }
                    }

                }
            }
            catch (Exception e1)
            { 
                SendMsg(10001, 1, String.Format("ch28 3 облом что-то не так {0}", DateTime.Now));
                Console.WriteLine(e1); }
        }

        /// <summary>
        /// Gives the one-based graph iNumGraph the title stTitle, or the default when stTitle is
        /// empty, and clears every other series title so only that one keeps a title. GetParam
        /// later picks the first titled series with points. Returns 0 on success and -1 when that
        /// graph does not exist.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, String stTitle = "")
        {
            if (oxypGraph.AssertGraph((int)(iNumGraph - 1)))
            {
                if (stTitle == String.Empty || stTitle == "")
                {
                    stTitle = "Z текущий";
                }
                if (oxypGraph.AssertGraphSeries())
                {
                    for (int i = 0; i < oxypGraph.GetSeriesCount(); i++)
                    {
                        if (oxypGraph.AssertGraph(i))
                        {
                            ((LineSeries)oxypGraph.GetSeries(i)).Title = ((iNumGraph - 1) == i ? stTitle : String.Empty);
                        }
                    }
                }
                return 0;
            }
            return -1;
        }

        #endregion private function
        /// <summary>
        /// Removes the points of every graph and resets zoom and pan before redrawing.
        /// </summary>
        private void ___Button___Button1__Click(Object sender, RoutedEventArgs e) //Button1
        {
            startTime_GetRMS = DateTime.Now;
            oxypGraph.ClearPointsAllGraph();
            oxypGraph.oxypGraph.ResetAllAxes();
            oxypGraph.oxypGraph.RefreshPlot(false);
        }

        /// <summary>
        /// Resets zoom and pan on all axes without touching the points.
        /// </summary>
        private void ___AutoMashtab__Click(Object sender, RoutedEventArgs e)
        {
            oxypGraph.oxypGraph.ResetAllAxes();
            oxypGraph.oxypGraph.RefreshPlot(false);
        }

        public double K
        {
            get { return _y100; }
            set
            {
                _y100 = value;
                proc.UpdateDataFrameworkElement(tbK);
            }
        }

        public double Uз
        {
            get { return _I100; }
            set
            {
                _I100 = value;
                proc.UpdateDataFrameworkElement(tbUз);
            }
        }

        public double Zвх
        {
            get { return _IPok; }
            set
            {
                _IPok = value;
                proc.UpdateDataFrameworkElement(tbZвх);
            }
        }

        public double Uч
        {
            get { return _unm; }
            set
            {
                _unm = value;
                proc.UpdateDataFrameworkElement(tbUч);
            }
        }

        public double Upm
        {
            get { return _upm; }
            set
            {
                _upm = value;
            }
        }

        /// <summary>
        /// Toggles the run. Starting resets results, graph and search state and starts the Do
        /// thread, waiting up to 5 s for it. It then switches on the generator at dUtek 0.2 and
        /// both inputs, pauses 2 s, and arms boStart and boReadyRead_Ampl. Stopping ends the thread
        /// and switches output and inputs off. Message handlers also call this method to stop a
        /// run, relying on the toggle.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // Frequency entry and the OK and Cancel buttons stay disabled while a run is active.
            tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            dItek = dUtek = dUizm = Double.MinValue;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                // With cb3Graph only graph 1 is cleared; otherwise all graphs are cleared.
                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph.ClearPointsGraph(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph.ClearPointsAllGraph();
                    SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
                }
                K = Zвх = Uч = Uo = Uз = Uвх = Double.MinValue;
                Param10 = Param11 = Param6 = "не изм.";
                oxypGraph.oxypGraph.RefreshPlot(true);
                
                iStep = 0;
                dPred = -99999;
                iSteps = 0;
                // dMinU and d_Ug take MinU, but dUtek is overwritten to 0.2 just below, and that
                // is the first level actually sent.
                dUtek = dMinU = d_Ug = MinU;
                dU = MinU;

                dUtek = 0.2;
                dFU = dFprm;
                
                deltaU = StepU1; dMaxU = MaxU;

                dStep = StepU1;
                deltaU = StepU1;
                Zвх = Uз = Upm = Uч = K = Double.MinValue;
                MinusI = 0.0;
                boStop = false;
                iStep = 0;
                byCount = 0;
                Thread = new Thread(Do);
                Thread.Start();
                const double MAX_SEC_WAIT_START_THREAD = 5.0;
                DateTime startTime = DateTime.Now;
                // Waits for the thread to report alive. After 5 s it warns and continues, and the
                // IsAlive check below decides between running and undoing the start.
                while (!Thread.IsAlive)
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds / 1000d > MAX_SEC_WAIT_START_THREAD)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (Thread.IsAlive)
                {
                    boStart = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;

                    // Output starts at dUtek with dFprm. The counters are cleared before the
                    // inputs start, so the first level begins with empty buffers.
                    StartOut1(dFprm, dUtek, 0x01);
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, String.Format("ch28  СТАРТ ")); }));

                    ClearCount_Arr();
                    StartIn2(0x02, 0x01, 0x01, 0x01, 0x03, false);
                    StartIn1_U(0x01, 0x00, 0x03);

                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                    // The 2 s pause runs on the calling thread before boStart lets Do act.
                    proc.ThreadSleep(2000, 50, false);

                    ui32_GenSend = 1; ui32_MultSendGet = 0;
                    boReadyRead_Ampl = true;
                    boStart = true;
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, String.Format("ch28  начинаем ")); }));

                    iStep = 1;
                }
                else
                {
                    boStart = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, String.Format("ch28  опрос не запустился")); }));
                    // Calling onStart again flips boStart_Stop back and takes the stop path.
                    onStart(null, null);
                }
            }
            else
            {
                // The thread is stopped before the output and inputs, so Do cannot send a new
                // level after StopOut1.
                iStep = 0;
                boStop = true;
                RequestStopThread();
                StopOut1();
                StopIn1();
                StopIn2();
                boReadyRead_Ampl = false;
                boStart = false;
                boStop = true;
                RequestStopThread();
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
        /// Background loop run by the thread from onStart until boStop is set. While boStart is off
        /// it sleeps 20 ms and keeps refreshing startTime_, so the watchdog only counts once the
        /// run is armed. While on, more than MaxTime (MaxU, 10 s) without a startTime_ refresh sets
        /// boReadySend_Gen and clears boReadyRead_Ampl. That lets the loop step the level itself as
        /// command 24 does, but without the dUizm check.
        /// </summary>
        public void Do()
        {
            const double MaxTime = MaxU;
            startTime_ = DateTime.Now;
            while (!boStop)
            {
                if (boStart)
                {
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000d > MaxTime)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }
                    if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40, 50, false);
                        continue;
                    }
                    // During a run boReadyRead_Ampl is cleared only by the watchdog above, so this
                    // branch keeps the scan moving when readings stop arriving.
                    if (!boReadyRead_Ampl && iStep !=0)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // The step runs on the UI thread, the same thread on which ReceiveMsg
                            // changes dUtek.
                            boReadySend_Gen = false; dUtek += deltaU;
                            if (dUtek > dU2)
                            {
                                onStart(null, null); boStop = true;
                                return;
                            }
                            if (ArrIizm.Length < 5) { ArrIizm = new double[5]; }
                            ClearCount_Arr();
                            Out_U_F1_Out1(dFprm, dUtek, 0);
                            ui32_GenSend++;
                            startTime_ = DateTime.Now;
                        }));
                    }
                }
                else
                {
                    proc.ThreadSleep(20, 50, false);
                    startTime_ = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Resets both reading counters and fills ArrIizm with Double.MinValue, so values from the
        /// previous level cannot be averaged into the next.
        /// </summary>
        private void ClearCount_Arr()
        {
            bIzmIn2 = bIzmIn1 = 0;
            for (int i = 0; i < ArrIizm.Count(); i++) { ArrIizm[i] = Double.MinValue; }
        }

#region thread
        /// <summary>
        /// Sets boStop so Do leaves its loop, gives the thread 100 ms to finish, then calls Abort
        /// and drops the reference. A second call with Thread already null only clears the field.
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
        /// Base-class hook for stopping workers; it routes to RequestStopThread for the Do thread.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread(); 
        }


#endregion thread

        /// <summary>
        /// Applies the manual axis limits through the graph control.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(Object sender, RoutedEventArgs e)
        {
            oxypGraph.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(Object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Opens the file dialog at the last graph path stored under key 2 by proc.GetReesterData,
        /// falling back to MyDocuments plus MainDir and a default name. It remembers the chosen
        /// path, loads the file and refreshes the view. Axes are reset only when none of the four
        /// manual limit flags is set, so loaded limits otherwise stay in force.
        /// </summary>
        private void LoadGraphFromFile_Click(Object sender, RoutedEventArgs e)     // загружаем 
        {
            String sPathRetom = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + R64_PVZL.Properties.Resources.MainDir;
            // Collapses any doubled backslashes in the joined path.
            sPathRetom = sPathRetom.Replace(@"\\", @"\");            
            String sFile = "RETOM_HF64_graph." + R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            String stFileReester = (String)proc.GetReesterData((Byte)2);
            if (!String.IsNullOrEmpty(stFileReester))
            {
                String stTemp = proc.GetFileName(stFileReester);
                if (!String.IsNullOrEmpty(stTemp))
                    sFile = stTemp;
                stTemp = proc.GetDirectoryName(stFileReester);
                if (!String.IsNullOrEmpty(stTemp))
                    sPathRetom = stTemp;
            }
            System.Windows.Forms.OpenFileDialog ofDlg = new System.Windows.Forms.OpenFileDialog();

            ofDlg.DefaultExt = R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            ofDlg.Filter = String.Format(R64_PVZL.Properties.Resources.strFilter_Graph, R64_PVZL.Properties.Resources.strFilter_Ext_Graph);
            ofDlg.FileName = sFile;
            ofDlg.InitialDirectory = sPathRetom;
            if (ofDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (ofDlg.FileName != "")
                {
                    proc.SetReesterData(2, ofDlg.FileName);
                    LoadXmlFileGraph(ofDlg.FileName);
                    OnAnnotation(null, null);
                    // boLoad is true only while onSetIzmeritel runs.
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                        oxypGraph.oxypGraph.ResetAllAxes();
                    oxypGraph.oxypGraph.RefreshPlot(true);

                }
            }
        }
        #region save graph

        /// <summary>
        /// Proposes a file name built from the current day, month and year, in that order, in the
        /// last used folder, creating that folder first. On confirmation it stores the path under
        /// key 2 and saves through SaveXmlFileGraph.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            String sPathRetom = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + R64_PVZL.Properties.Resources.MainDir;
            sPathRetom = sPathRetom.Replace(@"\\", @"\");
            String stFileReester = (String)proc.GetReesterData((Byte)2);
            if (!String.IsNullOrEmpty(stFileReester))
            {
                String stTemp = proc.GetDirectoryName(stFileReester);
                if (!String.IsNullOrEmpty(stTemp))
                    sPathRetom = stTemp;
            }
            proc.CheckCreateDirectory(sPathRetom);
            DateTime sC = DateTime.Now;
            Int32 iHour = sC.Year;
            Int32 iMinute = sC.Month;
            Int32 iSecond = sC.Day;
            System.Windows.Forms.SaveFileDialog ofDlg = new System.Windows.Forms.SaveFileDialog();
            ofDlg.DefaultExt = R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            ofDlg.Filter = String.Format(R64_PVZL.Properties.Resources.strFilter_Graph, R64_PVZL.Properties.Resources.strFilter_Ext_Graph);
            ofDlg.FileName = "RETOM_HF64_graph_" + iSecond.ToString() + "." + iMinute.ToString() + "." + iHour.ToString() + "." + R64_PVZL.Properties.Resources.strFilter_Ext_Graph;
            ofDlg.InitialDirectory = sPathRetom;
            // The path is remembered only when the user confirms a non-empty name.
            if (ofDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && ofDlg.FileName != "")
            {
                proc.SetReesterData(2, ofDlg.FileName);
                SaveXmlFileGraph(ofDlg.FileName);
            }
        }

        public double Uвх
        {
            get { return _uвх; }
            set
            {
                _uвх = value;
                proc.UpdateDataFrameworkElement(tbUвх);
            } 
        }

        public double Uo
        {
            get { return _uo; }
            set
            {
                _uo = value;
                proc.UpdateDataFrameworkElement(tbUo);
            }
        }

        /// <summary>
        /// Writes one XML document in this order: an Info element with the time and assembly
        /// version (checked by LoadXmlFileGraph), the inherited parameter block, then a Parametrs
        /// element. Parametrs holds the axis limits, instrument, generator and measurement
        /// settings, followed by the graph control's own data. Failures are logged, shown in a
        /// message box and return false.
        /// </summary>
        public override Boolean SaveXmlFileGraph(String xmlfile)
        {
   
            if (String.IsNullOrEmpty(xmlfile))
                return false;
            Boolean boResult = true;
            try
            {

                XmlTextWriter xmlWr = new XmlTextWriter(xmlfile, Encoding.UTF8);
                xmlWr.Formatting = Formatting.Indented;
                xmlWr.WriteStartDocument();
                xmlWr.WriteStartElement("RETOM-HF64");
                xmlWr.WriteStartElement("Info");
                xmlWr.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                xmlWr.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xmlWr.WriteEndElement();

                WriteParametrs_RETOM(xmlWr);

                // The elements after this one nest inside Parametrs, which is closed only by the
                // WriteEndElement just before WriteEndDocument.
                xmlWr.WriteStartElement("Parametrs");
                xmlWr.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                xmlWr.WriteStartElement("Window_Graph_MinX");
                xmlWr.WriteAttributeString("Value", dXmin.ToString(Ci));
                xmlWr.WriteAttributeString("Used", cbXmin.ToString(Ci));
                xmlWr.WriteEndElement();
                xmlWr.WriteStartElement("Window_Graph_MinY");
                xmlWr.WriteAttributeString("Value", dYmin.ToString(Ci));
                xmlWr.WriteAttributeString("Used", cbYmin.ToString(Ci));
                xmlWr.WriteEndElement();
                xmlWr.WriteStartElement("Window_Graph_MaxX");
                xmlWr.WriteAttributeString("Value", dXmax.ToString(Ci));
                xmlWr.WriteAttributeString("Used", cbXmax.ToString(Ci));
                xmlWr.WriteEndElement();
                xmlWr.WriteStartElement("Window_Graph_MaxY");
                xmlWr.WriteAttributeString("Value", dYmax.ToString(Ci));
                xmlWr.WriteAttributeString("Used", cbYmax.ToString(Ci));
                xmlWr.WriteEndElement();

                xmlWr.WriteComment("Пара приборов");
                xmlWr.WriteStartElement("Pribors");
                xmlWr.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                xmlWr.WriteEndElement();

                xmlWr.WriteComment("Данные генератора");
                xmlWr.WriteStartElement("Generator");
                // Attributes F1, F2, Fstep and U hold dU1, dU2, deltaU and dU; LoadXmlFileGraph
                // reads the same names back into the same properties.
                xmlWr.WriteAttributeString("F1", dU1.ToString(Ci));
                xmlWr.WriteAttributeString("F2", dU2.ToString(Ci));
                xmlWr.WriteAttributeString("Fstep", deltaU.ToString(Ci));
                xmlWr.WriteAttributeString("U", dU.ToString(Ci));
                xmlWr.WriteEndElement();

                xmlWr.WriteComment("Данные измерителя");
                xmlWr.WriteStartElement("Izmeritel");
                xmlWr.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                xmlWr.WriteEndElement();

                xmlWr.WriteComment("Данные графиков");
                // This element is written without a Count_Graph attribute, so the loader skips it;
                // the graph control writes its curve into it once and reads it back on load.
                xmlWr.WriteStartElement("Data_Graph_");
                oxypGraph.SaveXmlFileGraph((Object)xmlWr);
                xmlWr.WriteEndElement();

                xmlWr.WriteEndElement();
                xmlWr.WriteEndDocument();
                xmlWr.Flush();
                xmlWr.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                boResult = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boResult;
        }

        /// <summary>
        /// Reads the settings written by SaveXmlFileGraph in one forward pass. Each attribute is
        /// applied only when it parses, so a missing or malformed value keeps the current one. The
        /// reader is then closed and the same path handed to oxypGraph.LoadXmlFileGraph, whose
        /// result becomes the return value. On a version mismatch in Info the user is asked, and No
        /// returns false before later elements are read.
        /// </summary>
        public override Boolean LoadXmlFileGraph(String xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
                return false;
            Boolean boResult = true;
            try
            {
                Boolean boTemp = false;
                XmlTextReader xmlText = new XmlTextReader(xmlfile);
                // DTDs are ignored and no external resources are resolved while reading.
                xmlText.DtdProcessing = DtdProcessing.Ignore;
                xmlText.XmlResolver = null;

                while (!xmlText.EOF)
                {
                    xmlText.Read();
                    if (xmlText.NodeType == XmlNodeType.Element)
                    {
                        Double dTemp;
                        switch (xmlText.Name)
                        {
                            case "Info":
                                String stTemp = xmlText.GetAttribute("SoftwareVersion");
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != stTemp)
                                    if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                    {
                                        xmlText.Close();
                                        return false;
                                    }
                                break;
                            case "Parametrs":
                                boTemp = false;
                                // boTemp is reset before each TryParse; a failed parse leaves the
                                // property unchanged.
                                if (Boolean.TryParse(xmlText.GetAttribute("Graph_Nalogenie"), out boTemp))
                                    cb3Graph = boTemp;
                                break;
                            case "Window_Graph_MinX":
                                if (Double.TryParse(xmlText.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dXmin = dTemp;
                                boTemp = false;
                                if (Boolean.TryParse(xmlText.GetAttribute("Used"), out boTemp))
                                    cbXmin = boTemp;
                                break;
                            case "Window_Graph_MinY":
                                if (Double.TryParse(xmlText.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dYmin = dTemp;
                                boTemp = false;
                                if (Boolean.TryParse(xmlText.GetAttribute("Used"), out boTemp))
                                    cbYmin = boTemp;
                                break;
                            case "Window_Graph_MaxX":
                                if (Double.TryParse(xmlText.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dXmax = dTemp;
                                boTemp = false;
                                if (Boolean.TryParse(xmlText.GetAttribute("Used"), out boTemp))
                                    cbXmax = boTemp;
                                break;
                            case "Window_Graph_MaxY":
                                if (Double.TryParse(xmlText.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dYmax = dTemp;
                                boTemp = false;
                                if (Boolean.TryParse(xmlText.GetAttribute("Used"), out boTemp))
                                    cbYmax = boTemp;
                                break;

                            case "Generator":
                                if (Double.TryParse(xmlText.GetAttribute("F1"), NumberStyles.Number, Ci, out dTemp))
                                    dU1 = dTemp;
                                if (Double.TryParse(xmlText.GetAttribute("F2"), NumberStyles.Number, Ci, out dTemp))
                                    dU2 = dTemp;
                                if (Double.TryParse(xmlText.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dTemp))
                                    deltaU = dTemp;
                                if (Double.TryParse(xmlText.GetAttribute("U"), NumberStyles.Number, Ci, out dTemp))
                                    dU = dTemp;
                                break;
                            case "Izmeritel":
                                Int32 iTemp2 = 0;
                                if (Int32.TryParse(xmlText.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iTemp2))
                                    iPredelU = (byte)iTemp2;
                                break;
                            case "Pribors":
                                Int32 iTemp4 = 0;
                                if (Int32.TryParse(xmlText.GetAttribute("In"), NumberStyles.Integer, Ci, out iTemp4))
                                    iCheckPribor = (byte)iTemp4;
                                break;
                            case "Data_Graph_":
                                Int32 iFlagNumberGraph = 0;
                                Int32 iTemp = 0;
                                if (Int32.TryParse(xmlText.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iTemp))
                                    iFlagNumberGraph = iTemp;
                                // A missing or non-positive Count_Graph skips the data section
                                // entirely: it holds the graph control's own copy, read after this loop.
                                if (iFlagNumberGraph < 1)
                                {
                                    xmlText.Skip();
                                    break;
                                }

                                // With a positive Count_Graph the reader only advances to the next
                                // element or end tag. The graph points themselves are read by
                                // oxypGraph after the loop.
                                while (xmlText.Read())
                                {
                                    if (xmlText.NodeType == XmlNodeType.EndElement || xmlText.NodeType == XmlNodeType.Element)
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                xmlText.Close();
                // The graph control opens the file a second time here.
                boResult = oxypGraph.LoadXmlFileGraph((Object)xmlfile);

            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                boResult = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boResult;
        }
        #endregion save grapn print graph



        private void SetTextForPredel(Int32 iPredel, Int32 iPribor)
        {
        }

        private void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        private void onGenerator(Object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Asks proc.GetFilename for a PNG path; on a non-null result the current plot is saved and
        /// its folder opened.
        /// </summary>
        private void SaveGraphToFilePicture_Click(Object sender, RoutedEventArgs e)
        {
            String stgraph = proc.GetFilename(3, ".png files|*.png", "png", true);
            if (stgraph != null)
            {
                oxypGraph.oxypGraph.SaveBitmap(stgraph, 0, 0, null); 
                proc.OpenContainingFolder(stgraph);
            }
        }

        private void oxypGraph_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void onViewTable(Object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
        }

        private void onPrintGraph(Object sender, RoutedEventArgs e)
        {
        }

        private void win_Check_28_Loaded(object sender, RoutedEventArgs e)
        {  
        }
        #region param

        /// <summary>
        /// Loads stored results into the window. The base data comes first, then dFprm, which is
        /// Double.MinValue when Fprm fails CheckFreq, and that also disables start. Each result
        /// property is then taken from its Param string when it parses. The saved points of this
        /// check, matched by NumProverka, are drawn into graph 1. Axis 0 is fitted to their Y range
        /// with a 5 % margin, and axis 1 is left to scale automatically.
        /// </summary>
        public override void SetParam(PVZL_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (CheckFreq(Fprm))
                dFprm = Fprm;
            else dFprm = Double.MinValue;
            if (btnStartStop != null)
                btnStartStop.IsEnabled = CheckFreq(Fprm);
            
            Double dTemp;
            if (Param3 != null && proc.DoubleTryParse(Param3, out dTemp, NumberStyles.Number))
                Uч = dTemp;
            if (Param4 != null && proc.DoubleTryParse(Param4, out dTemp, NumberStyles.Number))
                Uo = dTemp;
            if (Param5 != null && proc.DoubleTryParse(Param5, out dTemp, NumberStyles.Number))
                Uз = dTemp;
            if (Param9 != null && proc.DoubleTryParse(Param9, out dTemp, NumberStyles.Number))
                K = dTemp;
            if (Param12 != null && proc.DoubleTryParse(Param12, out dTemp, NumberStyles.Number))
                Zвх = dTemp;
            if (Param13 != null && proc.DoubleTryParse(Param13, out dTemp, NumberStyles.Number))
                Uвх = dTemp;

            bNumberActiveGraph = 1;
            oxypGraph.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "хар-ка чувст");
            // These locals shadow the properties: dXmax collects the largest Y and dYmax the
            // smallest, and both stay NaN when there are no points.
            double dXmax = Double.NaN;
            double dYmax = Double.NaN;
            if (Data != null)
            {
                // FirstOrDefault takes the first stored check with this NumProverka; finding none
                // leaves the graph empty.
                ListParamProverka DataRet = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (DataRet != null)
                    if (DataRet.CollectionPoints != null)
                        for (int i = 0; i < DataRet.CollectionPoints.Count; i++)
                        {
                            System.Windows.Point p = DataRet.CollectionPoints[i];
                            oxypGraph.AddPointToGraph(bNumberActiveGraph, p.X, p.Y);
                            if (i == 0)
                            {
                                dXmax = p.Y;
                                dYmax = p.Y;
                            }
                            else
                            {
                                if (p.Y > dXmax)
                                    dXmax = p.Y;
                                if (p.Y < dYmax)
                                    dYmax = p.Y;
                            }
                        }
            }
            if (oxypGraph.mm.Model.Axes != null && oxypGraph.mm.Model.Axes.Count > 1)
            {
                // The margin widens the range outward for either sign. A largest Y of 12 gives
                // 12.6 and a smallest Y of 2 gives about 1.905, while -4 and -3 give about -3.81
                // and -3.15. NaN stays NaN, which OxyPlot treats as automatic.
                oxypGraph.mm.Model.Axes[0].Maximum = dXmax < 0 ? (dXmax / 1.05) : (dXmax * 1.05);
                oxypGraph.mm.Model.Axes[0].Minimum = dYmax > 0 ? (dYmax / 1.05) : (dYmax * 1.05);
                oxypGraph.mm.Model.Axes[1].Maximum = Double.NaN;
                oxypGraph.mm.Model.Axes[1].Minimum = Double.NaN;
            }
            if (oxypGraph.oxypGraph.ActualModel != null)
                oxypGraph.oxypGraph.ResetAllAxes();
            oxypGraph.oxypGraph.RefreshPlot(true);

        }

                /// <summary>
                /// Copies the result properties into their Param strings and then returns
                /// base.GetParam. Before that it rebuilds ParamPoints from the first series that
                /// has points and a title, falling back to the last series checked. A series that
                /// is not a LineSeries, or any other error, leaves ParamPoints empty.
                /// </summary>
                public override PVZL_Param_and_Result GetParam()
        {
            // Values still unmeasured are stored as the text of Double.MinValue.
            Param3 = Uч.ToString();
            Param4 = Uo.ToString();
            Param5 = Uз.ToString();
            Param9 = K.ToString();
            Param12 = Zвх.ToString();
            Param13 = Uвх.ToString();

            if (ParamPoints != null)
                ParamPoints.Clear();
            else ParamPoints = new ObservableCollection<System.Windows.Point>();
            if (oxypGraph != null)
                if (oxypGraph.AssertGraph(0))
                {
                    try
                    {
                        
                        LineSeries ls = (LineSeries)oxypGraph.GetSeries(0);
                        foreach (OxyPlot.Series.Series orls in oxypGraph.mm.Model.Series)
                        {
                            ls = (LineSeries)orls;
                            if (ls.Points.Count > 0 && ls.Title != String.Empty)
                                break;
                        }
                        // AssertAxes must also succeed, otherwise ParamPoints stays empty even
                        // when the series has points.
                        if (ls.Points.Count > 0 && oxypGraph.AssertAxes())
                        {
                            ParamPoints = new ObservableCollection<System.Windows.Point>();
                            foreach (DataPoint point in ls.Points)
                            {
                                ParamPoints.Add(new System.Windows.Point(point.X, point.Y));
                            }
                        }
                    }
                    catch (Exception){}
                }

            return base.GetParam();
        }

#endregion param

    }
}
