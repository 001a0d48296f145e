namespace R64_PVZU_E
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Threading;
    using System.Xml;
    using common_sp.Graph;
    using common_proc;
    using common_sp;
    using DrvRetHF64;
    using OxyPlot;
    
    
    /// <summary>
    /// Interaction logic for check_10_new.xaml
    /// </summary>
    public partial class check_10_new : CheckMain
    {
        
        /// <summary>
        /// Флаг загрузки файла
        /// </summary>
        private bool bo1111 = false;
        
        /// <summary>
        /// число проверок для прибора
        /// </summary>
        private int icountprov;
        
        /// <summary>
        /// номер графика 1,2,3 с которым работаем
        /// </summary>
        private byte bNumberActiveGraph = 1;
        
        /// <summary>
        /// максимальное значение длинны массива
        /// </summary>
        private int countBase = 2048 * 16 * 2;
        /// <summary>
        /// Element-count caps built from powers of two: 2 × 1024 × 1024 gives 2,097,152 here, and
        /// the next line's 4 × 1024 × 1024 gives 4,194,304.
        /// </summary>
        private int countMaxEl_1 = 2 * 1024 * 1024;
        private int countMaxEl_2 = 4 * 1024 * 1024;
        
        private int iCount20 = 48;
        /// <summary>
        /// Backing fields for dF1, dF2 and dU. Write through the properties instead, because their
        /// setters refresh the bound text boxes and rerun CheckErrorsParam, which enables or
        /// disables btnStartStop.
        /// </summary>
        private double _dF1_ = 0;
        private double _dF2_ = 0;
        private double _dU_ = 0;
        
        /// <summary>
        /// измеренное напряжение на вх 1
        /// </summary>
        private double _dAtek_;
        
        /// <summary>
        /// частотомер входной на вх 2
        /// </summary>
        private double _dFtek_;
        
        /// <summary>
        /// напряжение генератора на выходе
        /// </summary>
        private double _dAout_ = 0;
        
        /// <summary>
        /// полоса для 3 dB Center
        /// </summary>
        private double _dFpolosa_Central;
        /// <summary>
        /// полоса для 3 dB Left
        /// </summary>
        private double _dFpolosa_Left;
        /// <summary>
        /// полоса для 3 dB Right
        /// </summary>
        private double _dFpolosa_Right;
        
        /// <summary>
        /// полоса для 3 dB
        /// </summary>
        private double _dFpolosa_;
        
        /// <summary>
        /// bo3db selects where _3dB_Click puts the horizontal line: true means 3 below the curve's
        /// maximum, false means 3 above its minimum. _3dB_Click flips the flag before using it, so
        /// callers set the opposite of the placement they want.
        /// </summary>
        private double Ampl;
        private double _dF_ = 0;
        private double _dR_ = 0;
        private bool bo3db = true;
        
        /// <summary>
        /// предел измерения прибора "по умолчанию"
        /// 0 - малый
        /// </summary>
        private byte _iPredelU;
        /// <summary>
        /// The four axis limits are static, so every instance of check_10_new shares them; a value
        /// set or loaded in one dialog is what the next dialog starts with.
        /// </summary>
        private bool _cb3Graph = false;
        private static double _dXmin;
        private static double _dXmax;
        private static double _dYmin;
        private static double _dYmax;
        /// <summary>
        /// флаг автомасштабирования, если false
        /// </summary>
        private bool _cbXmin;
        /// <summary>
        /// Together with _cbXmin, these say which stored limits are pinned. When all four are
        /// false, ReceiveMsg and LoadGraphFromFile let the axes rescale automatically; otherwise
        /// only the checked limits are reapplied after each point.
        /// </summary>
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;
        /// <summary>
        /// Both timestamps are refreshed when a run starts, and startTime_GetRMS_Tek again on every
        /// plotted reading.
        /// </summary>
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// Invariant culture keeps the XML values locale-independent: 0.5 is written and parsed as
        /// "0.5" and never "0,5", and booleans as "True"/"False".
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        
        /// <summary>
        /// 0 - ничего не выбрано, 3 для проверки RMS
        /// </summary>
        private byte iCheckPribor = 0;
        private byte byCount = 0;
        private double[] arr2;
        /// <summary>
        /// True while a run is active. Each start handler inverts it on entry and branches on the
        /// new value, so the same handler both starts and stops a run.
        /// </summary>
        private volatile Boolean boStart_Stop = false;
        /// <summary>
        /// Counters of frequency sends, plotted readings and measurement requests. Each start
        /// resets them to 0 before the sweep is armed.
        /// </summary>
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        
        /// <summary>
        /// Флаг разрешения считывать данные о амплитуде
        /// </summary>
        private volatile bool boReadyRead_Ampl = false;
        
        /// <summary>
        /// Флаг разрешения для задатчика воздувствовать
        /// </summary>
        private volatile bool boReadySend_Gen = false;
        /// <summary>
        /// The sweep worker. A new thread is created for every start, and RequestStopThread joins
        /// or aborts it and clears this reference.
        /// </summary>
        private System.Threading.Thread Thread;
        /// <summary>
        /// Ends the worker loop. It is volatile because the UI thread writes it and the worker
        /// thread reads it in its while condition.
        /// </summary>
        private volatile bool boStop = false;
        /// <summary>
        /// Do idles in 20 ms sleeps until this is true. The start handlers set it only after the
        /// input and output have been configured, so no step is sent during setup.
        /// </summary>
        private volatile bool _boStart_ = false;
        /// <summary>
        /// Used only as the gate in Do_; onStart puts it back to 0 whenever a run stops or is
        /// refused.
        /// </summary>
        private int iStep = 0;
        /// <summary>
        /// Raised only around onSetIzmeritel while a graph file is being applied, then lowered
        /// again.
        /// </summary>
        private bool boLoad = false;
        
        /// <summary>
        /// созадем класс Проверка RMS
        /// </summary>
        public check_10_new()
            : base()
        {
            // 300 slots for Param strings and 5 for graph strings are allocated before
            // InitializeComponent runs.
            this._Param = new string[300];
            this._ParamGraph = new string[5];
            this.InitializeComponent();
            // The connection button from the XAML is handed to sbRetomHFConnect.
            this.sbRetomHFConnect = this.spButton;
        }
        
        /// <summary>
        /// создаем класс Проверки RMS с параметром
        /// </summary>
        /// <param name="Mediator"> класс Проверки RMS - медиатор</param>
        public check_10_new(proc_func_const.GroupMediator Mediator)
            : this()
        {
            // The mediator is registered before anything else here; SendMsg and the
            // mediator.boMakeZero check in onStart_ run through it later.
            this.SetMediator(Mediator);
            // Value 3 steers the code: onStart_ uses the 80-message path with the ACDC filter, Do
            // requests readings with (80, 45) because 3 <= 3, and SetTextForPredel hides the range
            // buttons.
            this.iCheckPribor = ((byte)(3));
            this.oxypGraphCheck.ReesterTypeRecord = 3;
            // Going through the property also calls onPredelU, which runs on every assignment,
            // including this one and file loading.
            this.iPredelU = 2;
            this.cb3Graph = false;
            // All four band results start at double.MinValue, the same value OnAnnotation writes
            // back when fewer than two crossings are found.
            double _dFpolosa_Right_;
            double _dFpolosa_;
            double _dFpolosa_Left_;
            double _dFpolosa_Central_;
            _dFpolosa_Right_ = _dFpolosa_ = _dFpolosa_Left_ = _dFpolosa_Central_ = double.MinValue;
            this.dFpolosa_Right = _dFpolosa_Right_;
            this.dFpolosa = _dFpolosa_;
            this.dFpolosa_Left = _dFpolosa_Left_;
            this.dFpolosa_Central = _dFpolosa_Central_;
            // Each setter below refreshes its text box and reruns CheckErrorsParam, so
            // btnStartStop is re-evaluated after every assignment. Only the last value written to
            // each property stays in effect.
            this.dF1 = 0;
            this.dF2 = 120;
            this.dU = 0.5D;
            this.dF1 = 0;
            this.dF2 = 120;
            this.dU = 1;
            this.dF1 = 210000;
            this.dF2 = 10000;
            this.dU = 2.0D;
            this.dF1 = 0;
            this.dF2 = 120;
            this.dU = 0;
            // These go to the static limits and, through the setters, to oxypGraphCheck: X 0..120
            // and Y 0..120. They only take effect on the plot when the matching cbX/cbY flag is
            // set.
            this.dXmin = 0.0d;
            this.dXmax = 120.0d;
            this.dYmin = 0.0d;
            this.dYmax = 120.0d;
            // dTpause is a static property, so 15 applies to every instance of check_10_new.
            dTpause = 15;
            this.dF1 = 0;
            this.dF2 = 120;
            this.dU = 2.0D;
            // InitializeComponent is called again after this() has already run it, and
            // sbRetomHFConnect is rebound to spButton.
            this.InitializeComponent();
            this.sbRetomHFConnect = this.spButton;
            // The values that stay in effect are dF1 = 210000, dF2 = 10000, dF = 2000 and dU =
            // 2.0. CheckErrorsParam then accepts them only if 200000 ≥ dF1min, 220000 ≤ dF1max and
            // 2.0 lies in [dU1min, dU1max].
            this.dF1 = 210000;
            this.dF2 = 10000;
            this.dF = 2000;
            this.dU = 2.0D;
            // Axes[0] is the vertical axis, titled "Ом" with range 0..1000. Axes[1] is the
            // frequency axis, titled "Гц" with range 0..1,200,000, which is 120 × 10000. Later
            // code keeps the same split: index 0 for Y, index 1 for X.
            if (this.oxypGraphCheck.AssertAxes())
            {
                Axis ax0 = this.oxypGraphCheck.mm.Model.Axes[0];
                ax0.Title = "Ом";
                ax0.Maximum = 1000.0d;
                ax0.Minimum = 0.0d;
                Axis ax1 = this.oxypGraphCheck.mm.Model.Axes[1];
                ax1.Title = "Гц";
                ax1.Maximum = 120 * 10000.0d;
                ax1.Minimum = 0.0d;
            }
            // Band changes raised by the graph model's PolosasChanged event are routed to
            // OnPolosa.
            this.oxypGraphCheck.mm.PolosasChanged += new EventHandler<EventArgs>(this.OnPolosa);
        }
        
        /// <summary>
        /// в Ok записываем
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Builds a temp folder under the TEMP environment variable from three constant
            // directory names, renders the plot into a new GUID-named PNG there, reads the file
            // back and keeps it base64-encoded in ParamGraph1. The outer catch means a failure
            // there still closes the dialog with a true result. The inner read failure and the
            // null-array case return early and leave the dialog open.
            try
            {
                // Cleared first, so that when no image can be produced ParamGraph1 ends empty
                // rather than keeping an earlier picture.
                this.ParamGraph1 = string.Empty;
                // создаем новую директорию для временных файлов
                string sDir = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("temp"), proc_func_const.Constants.datalog_directory);
                sDir = System.IO.Path.Combine(sDir, proc_func_const.Constants.retomhf64_directory);
                sDir = System.IO.Path.Combine(sDir, proc_func_const.Constants.temp_directory);
                proc_func_const.proc.CheckCreateDirectory(sDir);
                // Up to 10 attempts, but an attempt is skipped only when the random name already
                // exists. The first free name is used, and every path after rendering either
                // breaks or returns, so at most one image is written.
                for (byte bCout = 0; bCout < 10; bCout++)
                {
                    string st_ = System.IO.Path.ChangeExtension(System.IO.Path.Combine(sDir, System.Guid.NewGuid().ToString()), "png");
                    if (!File.Exists(st_))
                    {
                        // сохраняем файл для картинки
                        this.oxypGraphCheck.oxypGraph.SaveBitmap(st_);
                        // SaveBitmap produced no file: give up with ParamGraph1 still empty.
                        if (!File.Exists(st_))
                        {
                            break;
                        }
                        // сохраняем файл картинки в ParamGraph1
                        FileStream fs;
                        byte[] bbbb;
                        string sStr = string.Empty;
                        // The whole file is read into one array sized from fs.Length, cast to int
                        // for the Read call.
                        try
                        {
                            fs = new FileStream(st_, FileMode.Open, FileAccess.Read);
                            bbbb = new byte[fs.Length];
                            fs.Read(bbbb, 0, ((int)(fs.Length)));
                            fs.Close();
                        }
                        catch (Exception eeeee)
                        {
                            Console.WriteLine("{0}", eeeee.Message);
                            // This return skips setting DialogResult and Close, so the dialog
                            // stays open after a failed read.
                            return;
                        }
                        // преобразовываем
                        if (bbbb.Length == 0)
                        {
                            break;
                        }
                        try
                        {
                            // Base64 turns every 3 bytes into 4 characters; for example a
                            // 3000-byte PNG becomes a 4000-character ParamGraph1.
                            sStr = System.Convert.ToBase64String(bbbb, 0, bbbb.Length);
                            this.ParamGraph1 = sStr;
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
            catch (Exception eeee)
            {
            }
            // Reached after success, after the break cases and after any exception swallowed
            // above. Both the window's DialogResult and the class's Result are set to true before
            // closing.
            this.DialogResult = this.Result = true;
            this.Close();
        }
        
        /// <summary>
        /// для частоты верхний предел
        /// </summary>
        public double dF1
        {
            get
            {
                return this._dF1_;
            }
            set
            {
                // In Do and the start handlers dF1 acts as the centre of the sweep: it starts at
                // dF1 − dF2 and ends once dF1 + dF2 is passed. Every assignment, including from
                // file loading, revalidates through CheckErrorsParam.
                this._dF1_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbF1);
                this.CheckErrorsParam();
            }
        }
        
        /// <summary>
        /// для частоты нижний предел
        /// </summary>
        public double dF2
        {
            get
            {
                return this._dF2_;
            }
            set
            {
                // dF2 acts as the half-width of the sweep. The start handlers also derive the step
                // from it as 2·dF2/20, that is dF2/10.
                this._dF2_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbF2);
                this.CheckErrorsParam();
            }
        }
        
        /// <summary>
        /// напряжение задатчика
        /// </summary>
        public double dU
        {
            get
            {
                return this._dU_;
            }
            set
            {
                // dU is the level sent with every frequency step, and it is the reference in
                // ReceiveMsg's resistance formula, so changing it mid-run changes both.
                this._dU_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbU);
                this.CheckErrorsParam();
            }
        }
        
        /// <summary>
        /// Returns true only when dU lies in [dU1min, dU1max], dF1 lies in [dF1min, dF1max], and
        /// the whole band dF1 ± dF2 stays inside [dF1min, dF1max]. The base check runs first, but
        /// only these three tests decide the result, which also enables or disables btnStartStop.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            bool bRez = true;
            // частота верхняя правильная для отображения
            if ((this.dU < this.dU1min) || (this.dU > this.dU1max))
            {
                bRez = false;
            }
            if ((this.dF1 < this.dF1min) || (this.dF1 > this.dF1max))
            {
                bRez = false;
            }
            // Band test: with dF1 = 210000 and dF2 = 10000 it needs 200000 ≥ dF1min and 220000 ≤
            // dF1max, even when dF1 alone is in range.
            if (((this.dF1 - this.dF2) < this.dF1min) || ((this.dF1 + this.dF2) > this.dF1max))
            {
                bRez = false;
            }
            // Guards the case where the button field has not been assigned yet; the result is
            // still returned either way.
            if (this.btnStartStop != null)
            {
                this.btnStartStop.IsEnabled = bRez;
            }
            return bRez;
        }
        
        /// <summary>
        /// измеренное напряжение на вх 1
        /// </summary>
        public double dAtek
        {
            get
            {
                return this._dAtek_;
            }
            set
            {
                // Written from ReceiveMsg inside Dispatcher.Invoke, so the text box is updated on
                // the UI thread.
                this._dAtek_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbAtek);
            }
        }
        
        /// <summary>
        /// частотомер входной на вх 2
        /// </summary>
        public double dFtek
        {
            get
            {
                return this._dFtek_;
            }
            set
            {
                // Holds the current sweep frequency. The start handlers set it to dF1 − dF2, Do
                // adds dF per step, and ReceiveMsg reads it as the X value of each point.
                this._dFtek_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbFtek);
            }
        }
        
        /// <summary>
        /// напряжение генератора на выходе
        /// </summary>
        public double dAout
        {
            get
            {
                return this._dAout_;
            }
            set
            {
                // Set to dU when the output is started and not changed during the sweep.
                this._dAout_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbAout);
            }
        }
        
        /// <summary>
        /// полоса 3dB (Центр)
        /// </summary>
        public double dFpolosa_Central
        {
            get
            {
                return this._dFpolosa_Central;
            }
            set
            {
                // Band results have no UI refresh in their setters. OnAnnotation writes them and
                // puts their text into Param1..Param4 separately.
                this._dFpolosa_Central = value;
            }
        }
        
        /// <summary>
        /// полоса 3dB (Левая)
        /// </summary>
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
        
        /// <summary>
        /// полоса 3dB (Правая)
        /// </summary>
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
        
        /// <summary>
        /// полоса 3dB
        /// </summary>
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
        /// Sweep step. Both start handlers overwrite it with dF2/10, so dF2 = 10000 gives steps of
        /// 1000 and 21 frequencies from 200000 to 220000. A value loaded from the file's Fstep
        /// lasts only until the next start.
        /// </summary>
        public double dF
        {
            get
            {
                return this._dF_;
            }
            set
            {
                this._dF_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbF);
                this.CheckErrorsParam();
            }
        }
        
        public double dR
        {
            get
            {
                return this._dR_;
            }
            set
            {
                // Set only in ReceiveMsg from the latest reading; it is the Y value of each
                // plotted point.
                this._dR_ = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.tbR);
            }
        }
        
        public byte iPredelU
        {
            get
            {
                return this._iPredelU;
            }
            set
            {
                // The setter calls onPredelU on every assignment. Values come from the constructor
                // (2) or from the file's Predel attribute.
                this._iPredelU = value;
                this.onPredelU();
            }
        }
        
        /// <summary>
        /// Static, so the value is shared by every instance.
        /// </summary>
        public static double dTpause { get; set; }
        
        /// <summary>
        /// флаг разрешения заносить в 3 график
        /// </summary>
        public bool cb3Graph
        {
            get
            {
                return this._cb3Graph;
            }
            set
            {
                // When true, onStart_ moves to the next series on each run instead of clearing all
                // series, and the value is saved as Graph_Nalogenie.
                this._cb3Graph = value;
                proc_func_const.proc.UpdateDataFrameworkElement(this.cb_Nalogenie);
            }
        }
        
        /// <summary>
        /// глоб значени для мин макс
        /// </summary>
        public double dXmin
        {
            get
            {
                return _dXmin;
            }
            set
            {
                // The static field is shared across instances and forwarded to the graph control
                // once that exists. The null check covers calls made before InitializeComponent
                // has created it.
                _dXmin = value;
                if (this.oxypGraphCheck != null)
                {
                    this.oxypGraphCheck.dXmin = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(this.minX);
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
                if (this.oxypGraphCheck != null)
                {
                    this.oxypGraphCheck.dXmax = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(this.maxX);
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
                if (this.oxypGraphCheck != null)
                {
                    this.oxypGraphCheck.dYmin = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(this.minY);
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
                if (this.oxypGraphCheck != null)
                {
                    this.oxypGraphCheck.dYmax = value;
                }
                proc_func_const.proc.UpdateDataFrameworkElement(this.maxY);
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
                // Checked limit flags decide, after each reading and after loading a file, whether
                // the stored limit is forced onto the axis or the axis rescales automatically.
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
        
        /// <summary>
        /// изменен полосы
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// поиск полосы по пересечению графика с линией 3dB
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            // Picks a curve: the first series with points and a non-empty title. If none
            // qualifies, ls is left at the last series iterated, or at series 0 when the model has
            // none. It then walks the curve segment by segment, collects the points where
            // proc.Crossing reports an intersection with annotation 0's horizontal line, and takes
            // the first and last crossing as the band edges. Any exception, such as a series that
            // is not a LineSeries, is swallowed with no result change.
            if (this.oxypGraphCheck.AssertAxes())
            {
                try
                {
                    LineSeries ls = ((LineSeries)(this.oxypGraphCheck.GetSeries(0)));
                    foreach (OxyPlot.Series.Series s in this.oxypGraphCheck.mm.Model.Series)
                    {
                        ls = (LineSeries)s;
                        if ((ls.Points.Count > 0)
                                    && (ls.Title != string.Empty))
                        {
                            break;
                        }
                    }
                    if (((ls.Points.Count > 0)
                                && (this.oxypGraphCheck.AssertAxes())))
                    {
                        ScreenPoint last = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        if ((this.oxypGraphCheck.mm.Model.Annotations != null))
                        {
                            if ((this.oxypGraphCheck.mm.Model.Annotations.Count > 0))
                            {
                                // линия 3dB
                                ScreenPoint Linia_3_dB_1 = new ScreenPoint(this.oxypGraphCheck.mm.Model.Axes[1].ActualMinimum,
                                        ((OxyPlot.Annotations.LineAnnotation)(this.oxypGraphCheck.mm.Model.Annotations[0])).Y);
                                ScreenPoint Linia_3_dB_2 = new ScreenPoint(this.oxypGraphCheck.mm.Model.Axes[1].ActualMaximum,
                                        ((OxyPlot.Annotations.LineAnnotation)(this.oxypGraphCheck.mm.Model.Annotations[0])).Y);
                                List<ScreenPoint> lsp = new List<ScreenPoint>();
                                // Starts at 1 because last already holds point 0; each pass tests
                                // the segment from the previous point to this one, then moves last
                                // forward.
                                for (int i = 1; i < ls.Points.Count; i++)
                                {
                                    ScreenPoint spp = new ScreenPoint(ls.Points[i].X,
                                            ls.Points[i].Y);
                                    ScreenPoint sss;
                                    if (proc_func_const.proc.Crossing(last,
                                                spp,
                                                Linia_3_dB_1,
                                                Linia_3_dB_2,
                                                out sss))
                                    {
                                        lsp.Add(sss);
                                    }
                                    last = spp;
                                }
                                // Two crossings are needed for a band. With crossings at 995 and
                                // 1005, left = 995, right = 1005, width = 10 and centre = 995 +
                                // 10/2 = 1000, written to Param1, Param3, Param2 and Param4
                                // respectively.
                                if (lsp.Count > 1)
                                {
                                    ScreenPoint sp = lsp[0];
                                    this.dFpolosa_Left = sp.X;
                                    this.Param1 = this.dFpolosa_Left.ToString();
                                    sp = lsp[(lsp.Count - 1)];
                                    this.dFpolosa_Right = sp.X;
                                    this.Param3 = this.dFpolosa_Right.ToString();
                                    sp = lsp[(lsp.Count - 1)];
                                    double tVal = sp.X;
                                    sp = lsp[0];
                                    this.dFpolosa = (tVal - sp.X);
                                    this.Param2 = this.dFpolosa.ToString();
                                    this.dFpolosa_Central = (this.dFpolosa_Left + (this.dFpolosa / 2.0d));
                                    this.Param4 = this.dFpolosa_Central.ToString();
                                }
                                else
                                {
                                    // With zero or one crossing all four values return to
                                    // double.MinValue and Param1..Param4 become empty strings.
                                    double _dFpolosa_Right_ = this.dFpolosa =
                                        this.dFpolosa_Left = this.dFpolosa_Central = double.MinValue;
                                    this.dFpolosa_Right = _dFpolosa_Right_;
                                    this.Param1 = this.Param2 = this.Param3 = this.Param4 = "";
                                }
                            }
                        }
                    }
                }
                catch (System.Exception eee)
                {
                }
            }
        }
        
        /// <summary>
        /// включает и выключает отправку сигнала в перегрузку ключа
        /// </summary>
        /// <param name="boOn"></param>
        private void btnOnOff_K(bool boOn = true)
        {
            // Sends 0 with codes 90 and 39 when boOn is false; otherwise it sends the value
            // proc.SetBit returns for msg with 1.
            byte msg = 0;
            if (boOn)
            {
                msg = ((byte)(proc_func_const.proc.SetBit(msg, 1)));
            }
            this.SendMsg(90, 39, msg);
        }
        
        /// <summary>
        /// получает сообщения
        /// </summary>
        public override void ReceiveMsg(long message,
                long command,
                object oParam1,
                object oParam2,
                object oParam3 = null,
                object oParam4 = null,
                object oParam5 = null,
                object oParam6 = null)
        {
            // The base class sees every message first. This class then acts only while the window
            // is visible, and only on message 121 or 180 with command 35.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // проверка какое окно активно?
            if (!this.IsVisible)
            {
                return;
            }
            // возможны разные варианты
            TypeCode t_Param1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            // возможны разные варианты
            TypeCode t_Param2 = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            // возможны разные варианты
            TypeCode t_Param3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            if ((message == 121) || (message == 180))
            {
                if (command == 35)  // RMS
                {
                    if (this.IsVisible)
                    {
                        {
                            // The reading defaults to -101234.0 and keeps it when oParam1 is null
                            // or neither UInt64 nor Double.
                            double dTek = -101234.0d;
                            if (oParam1 != null)
                            {
                                // A UInt64 payload is divided by the divider for its message (121
                                // uses DIV_RMS_ADC1, 180 uses DIV_RMS_ADC2) and square-rooted; for
                                // example 400 with a divider of 4 gives 10. A Double payload is
                                // taken as it is.
                                if (t_Param1 == System.TypeCode.UInt64)
                                {
                                    UInt64 Tek = (UInt64)oParam1;
                                    dTek =
                                            System.Math.Sqrt(Tek /
                                                    ((message == 121) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                }
                                if (t_Param1 == System.TypeCode.Double)
                                {
                                    dTek = ((double)(oParam1));
                                }
                            }
                            // Dispatcher.Invoke runs the update on the UI thread and blocks this
                            // caller until it is done, so dAtek is set before the plotting step
                            // below reads dTek.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.dAtek = dTek;
                            }), null);
                            // Only a reading that Do or a start handler has armed is plotted. The
                            // flag is cleared at once, so a second message before the next step
                            // only updates dAtek.
                            if (this.boReadyRead_Ampl)
                            {
                                // The local dF1 holds the frequency the output was last set to
                                // (dFtek); it is not the dF1 property.
                                double dF1 = this.dFtek;
                                this.boReadyRead_Ampl = false;
                                ++this.ui32_MultGet;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // dR = dTek·75 / (dU − dTek), with the difference replaced by
                                    // 0 when dTek exceeds dU and then passed through
                                    // proc.CheckZero with 0.000001. For example, dU = 2 and dTek =
                                    // 0.5 give 0.5·75/1.5 = 25.
                                    this.dR = ((dTek *
                                                75.0d) /
                                            proc_func_const.proc.CheckZero(((dTek >
                                                            this.dU) ? 0 : (this.dU - dTek)), 0.000001d));
                                    // Zc is the constant divided by the frequency and Zk =
                                    // Zc·dR/(Zc − dR); both feed only the text line below. At
                                    // 200000 Hz, Zc ≈ 7957.7, and dR = 25 gives Zk ≈ 25.08.
                                    double Zc = 1.5915494309189534e+09 / dF1;
                                    double Zk = Zc * this.dR / (Zc - this.dR);
                                    // The point goes onto the series chosen by the start handler,
                                    // with frequency as X and dR as Y.
                                    this.AddPointToGraph(this.bNumberActiveGraph,
                                            dF1,
                                            this.dR);
                                            string sMsg = string.Format("на график Zk = {4}, Zcк = {5}, R = {2} Ом на {0} Гц, Uизм {1} В, Uген {3} В",
                                                dF1,
                                                dTek,
                                                this.dR,
                                                this.dU,
                                                Zc,
                                                Zk);
                                    // Codes 10001 and 1 carry every status string this class
                                    // sends.
                                    this.SendMsg(10001, 1, sMsg);
                                }), null);
                                
                                // проверка автомасштабирования
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    //проверяем графики
                                    this.startTime_GetRMS_Tek = DateTime.Now;
                                    // NaN clears fixed limits on both axes so OxyPlot can compute
                                    // them from the data; checked limits are then reapplied below.
                                    if (this.oxypGraphCheck.mm.Model.Axes != null)
                                    {
                                        if (this.oxypGraphCheck.mm.Model.Axes.Count > 1)
                                        {
                                            this.oxypGraphCheck.mm.Model.Axes[0].Maximum = Double.NaN;
                                            this.oxypGraphCheck.mm.Model.Axes[0].Minimum = Double.NaN;
                                            this.oxypGraphCheck.mm.Model.Axes[1].Maximum = Double.NaN;
                                            this.oxypGraphCheck.mm.Model.Axes[1].Minimum = Double.NaN;
                                        }
                                    }
                                    // With no limit checked, all axes are reset to fit the data.
                                    // Otherwise each checked flag pins its stored value:
                                    // dYmin/dYmax on Axes[0], dXmin/dXmax on Axes[1].
                                    if (this.cbXmax == false &&
                                            this.cbYmax == false &&
                                            this.cbYmin == false &&
                                            this.cbXmin == false)
                                    {
                                        this.oxypGraphCheck.oxypGraph.ResetAllAxes();
                                    }
                                    else
                                    {
                                        if (this.oxypGraphCheck.mm.Model.Axes != null)
                                        {
                                            if (this.oxypGraphCheck.mm.Model.Axes.Count > 1)
                                            {
                                                if (this.cbYmax)
                                                {
                                                    this.oxypGraphCheck.mm.Model.Axes[0].Maximum = this.dYmax;
                                                }
                                                if (this.cbYmin)
                                                {
                                                    this.oxypGraphCheck.mm.Model.Axes[0].Minimum = this.dYmin;
                                                }
                                                if (this.cbXmax)
                                                {
                                                    this.oxypGraphCheck.mm.Model.Axes[1].Maximum = this.dXmax;
                                                }
                                                if (this.cbXmin)
                                                {
                                                    this.oxypGraphCheck.mm.Model.Axes[1].Minimum = this.dXmin;
                                                }
                                            }
                                        }
                                    }
                                    this.oxypGraphCheck.oxypGraph.RefreshPlot(true);
                                }), null);
                                // Handing the turn back to Do comes last. The point has already
                                // been added through the blocking Invoke, so Do cannot advance
                                // dFtek before this reading is on the graph.
                                this.boReadySend_Gen = true;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// добавляем точку на график
        /// </summary>
        public int AddPointToGraph_Z_BX(double X, double Y)
        {
            // Adds only to series 0 and returns 0, or -1 when AssertGraph(0) fails.
            if (AssertGraph(0))
            {
                ((OxyPlot.Series.LineSeries)(this.oxypGraphCheck.mm.Model.Series[0])).Points.Add((new OxyPlot.DataPoint(X, Y)));
                return 0;
            }
            else
            {
                return -1;
            }
        }
        
        /// <summary>
        /// добавляем остальные точки на график
        /// </summary>
        public int AddNextPointToGraph_Z_BX(double Y)
        {
            if (AssertGraph(0))
            {
                // The X value is the current point count, so successive calls place points at X =
                // 0, 1, 2 and so on.
                int cnt = ((OxyPlot.Series.LineSeries)(this.oxypGraphCheck.mm.Model.Series[0])).Points.Count;
                ((OxyPlot.Series.LineSeries)(this.oxypGraphCheck.mm.Model.Series[0])).Points.Add((new OxyPlot.DataPoint(cnt, Y)));
                return 0;
            }
            else
            {
                return -1;
            }
        }
        
        /// <summary>
        /// чистим точки на графике
        /// </summary>
        public int ClearPointsGraph_Z_BX(int iNumGraph)
        {
            // iNumGraph is 1-based and maps to series index iNumGraph − 1; 0 or a number above the
            // series count returns -1.
            if (AssertGraph((iNumGraph - 1)))
            {
                ((OxyPlot.Series.LineSeries)(this.oxypGraphCheck.mm.Model.Series[(iNumGraph - 1)])).Points.Clear();
                return 0;
            }
            else
            {
                return -1;
            }
        }
        
        /// <summary>
        /// устанавливает заголовок активного графика
        /// </summary>
        /// <param name="stTitle">заголовок графика</param>
        /// <returns>
        /// </returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // After validating the 1-based number, every existing series is titled with its own
            // 1-based index ("1", "2", ...). A non-empty title also makes a series eligible in
            // OnAnnotation and _3dB_Click.
            if (AssertGraph((iNumGraph - 1)))
            {
                if (stTitle == string.Empty || stTitle == "")
                {
                    stTitle = ("Z текущий");
                }
                if ((this.oxypGraphCheck.mm != null))
                {
                    if ((this.oxypGraphCheck.mm.Model != null))
                    {
                        if ((this.oxypGraphCheck.mm.Model.Series != null))
                        {
                            for (int ii = 0; ii < (this.oxypGraphCheck.mm.Model.Series.Count); ii++)
                            {
                                if (AssertGraph(ii))
                                {
                                    ((OxyPlot.Series.LineSeries)(this.oxypGraphCheck.mm.Model.Series[ii])).Title =
                                            (ii + 1).ToString();
                                }
                            }
                        }
                    }
                }
                return 0;
            }
            else
            {
                return -1;
            }
        }
        
        /// <summary>
        /// чистим точки на всех графиках
        /// </summary>
        public int ClearPointsAllGraph_Z_BX()
        {
            // Clears every series through the 1-based helper and returns 0, whether or not any
            // series exists.
            if ((this.oxypGraphCheck.mm != null))
            {
                if ((this.oxypGraphCheck.mm.Model != null))
                {
                    if ((this.oxypGraphCheck.mm.Model.Series != null))
                    {
                        for (int ii = 0; ii < (this.oxypGraphCheck.mm.Model.Series.Count); ii++)
                        {
                            ClearPointsGraph_Z_BX((ii + 1));
                        }
                    }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// добавляем точку на график(i-й)
        /// </summary>
        public int AddPointToGraph(int iNumGraph, double F, double A)
        {
            // 1-based series number; F becomes X and A becomes Y. It returns -1 without adding
            // when the series is absent.
            if (AssertGraph((iNumGraph - 1)))
            {
                ((OxyPlot.Series.LineSeries)(this.oxypGraphCheck.mm.Model.Series[(iNumGraph - 1)])).Points.Add((new OxyPlot.DataPoint(F, A)));
                return 0;
            }
            else
            {
                return -1;
            }
        }
        
        /// <summary>
        /// проверяет есть ли такой график
        /// </summary>
        /// <param name="iSeries"></param>
        /// <returns></returns>
        public Boolean AssertGraph(int iSeries)
        {
            // True only when the whole chain from the graph control to the model's series list is
            // non-null, the index is within [0, Count), and that series itself is non-null.
            return ((this.oxypGraphCheck != null) && ((this.oxypGraphCheck.mm != null) && ((this.oxypGraphCheck.mm.Model != null) && ((this.oxypGraphCheck.mm.Model.Series != null) && ((iSeries >= 0) && (this.oxypGraphCheck.mm.Model.Series.Count > iSeries) && (this.oxypGraphCheck.mm.Model.Series[iSeries] != null))))));
        }
        
        /// <summary>
        /// очистка всех графиков
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Clears every series, resets all axes to fit, then redraws.
            this.startTime_GetRMS = System.DateTime.Now;
            this.oxypGraphCheck.ClearPointsAllGraph();
            this.oxypGraphCheck.oxypGraph.ResetAllAxes();
            this.oxypGraphCheck.oxypGraph.RefreshPlot(false);
        }
        
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the graph control's auto-scale handler. The start and stop paths also
            // call it directly with null arguments.
            this.oxypGraphCheck.onAutoScale(sender, e);
        }
        
        #region <<=== Работа с потоками ===>>
        /// <summary>
        /// обработчик события события по нажатию кнопки старт
        /// </summary>
        private void onStart_(object sender, RoutedEventArgs e)
        {
            // Start branch: pick and clear a series, set dFtek = dF1 − dF2 and dF = dF2/10, start
            // Do, configure the measuring side and the output, then arm the first reading and
            // release Do. Stop branch: send the stop codes, clear the flags and stop the thread.
            this.boStart_Stop = !boStart_Stop;
            this.SaveGraphToFile.IsEnabled = this.LoadGraphFromFile.IsEnabled = (!boStart_Stop);
            if (boStart_Stop)
            {
                this.___Button___Старт_.Content = "Стоп";
                if (cb3Graph)
                {
                    // With cb3Graph on, the active series rotates each run; with 3 series that is
                    // 1 → 2 → 3 → 1, and only the newly chosen one is cleared.
                    if (bNumberActiveGraph >= oxypGraphCheck.mm.Model.Series.Count)
                    {
                        bNumberActiveGraph = 1;
                    }
                    else
                    {
                        ++bNumberActiveGraph;
                    }
                    ClearPointsGraph_Z_BX(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    ClearPointsAllGraph_Z_BX();
                    SetTitleActiveGraph(bNumberActiveGraph, "Z");
                }
                this.oxypGraphCheck.oxypGraph.RefreshPlot(true);
                // With dF1 = 210000 and dF2 = 10000, the sweep starts at 200000 and steps by 1000.
                dFtek = this.dF1 - this.dF2;
                this.dF = 2.0 * this.dF2 / 20;
                boStop = false;
                this.Thread = new System.Threading.Thread(Do);
                Thread.Start();
                double secWait = 5;
                System.DateTime t1 = DateTime.Now;
                // Busy-waits, printing a console line on each pass, until the thread reports alive
                // or 5 s have passed; after a timeout the message box is shown and the IsAlive
                // check below decides the branch.
                while (!Thread.IsAlive)
                {
                    if ((DateTime.Now - t1).TotalMilliseconds / 1000 > secWait) //или проверка какая-либо
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  " +
                                secWait.ToString() + " сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                // Flags and counters are reset before any hardware setup, so a reading arriving
                // during setup only updates dAtek and is not plotted.
                if (this.Thread.IsAlive)
                {
                    this._boStart_ = false;
                    this.boReadyRead_Ampl = false;
                    this.boReadySend_Gen = false;
                    this.ui32_GenSend = 0;
                    this.ui32_MultGet = 0;
                    this.ui32_MultSendGet = 0;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "Rвх  СТАРТ ");
                    }), null);
                    // определяем рабочий пар приборов
                    long lgTimeWait = 20;
                    // iCheckPribor is set to 3 just before the switch, so lgTimeWait becomes 80
                    // here and the (lgTimeWait == 20) branch further down is not taken from this
                    // handler.
                    iCheckPribor = 3;
                    switch (iCheckPribor)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            lgTimeWait = 80;
                            break;
                        case 4:
                            lgTimeWait = 20;
                            break;
                    }
                    // Zero calibration runs only when the mediator's boMakeZero is set and the
                    // user answers Yes; 10000 is passed as the prompt's timeout, with No as the
                    // default result. For lgTimeWait 80 the wait box is shown for 30000, which
                    // reads as "30 сек".
                    if ((this.mediator.boMakeZero)
                            &&
                            (proc_func_const.MessageBoxEx.Show(
                                    "Произвести калибровку нуля?\n\nВремя калибровки ~10 сек",
                                    "Внимание !!!",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Asterisk,
                                    MessageBoxResult.No,
                                    10000) == MessageBoxResult.Yes)
                            )
                    {
                        uint uiTimeOut = 10000;
                        if (lgTimeWait == 80)
                        {
                            uiTimeOut = 30000;
                        }
                        this.SendMsg(lgTimeWait, 55);
                        proc_func_const.MessageBoxEx.Show(
                                string.Format("Подождите {0} сек. производится калибровка нуля", uiTimeOut / 1000d),
                                "Внимание !!!",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk,
                                uiTimeOut,
                                true);
                    }
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "Rвх  СТАРТ измерителя");
                    }), null);
                    // 48 is sent with code 56 and reused in the settle time after the output
                    // starts: 3·48·10 + 100 = 1540 ms.
                    uint ui32TypeParam = 48;
                    if (lgTimeWait == 20)
                    {
                        SendMsg(20, 63, 100u);
                        byte msg = 8;
                        SendMsg(20, 59, msg);
                        this.SendMsg(20, 15, iPredelU);
                        this.SendMsg(20, 56, ui32TypeParam);
                        this.SendMsg(20, 21, (byte)(1));
                        this.SendMsg(20, 52);
                        this.SendMsg(20, 902);
                        SendMsg(20, 1);
                        this.SendMsg(20, 52);
                        SendMsg(20, 902);
                    }
                    else
                    {
                        // Instrument 0 or 1 gets 250 and the AC filter; 2 or 3 gets 8 and the
                        // AC/DC filter. With the forced value 3, the second pair is sent.
                        switch (iCheckPribor)
                        {
                            case 0:
                            case 1:
                            {
                                this.SendMsg(80, 59, ((byte)(250)));
                                this.SendMsg(80, 58, Filter.FILTER_AC);
                                break;
                            }
                            case 2:
                            case 3:
                                {
                                    this.SendMsg(80, 59, ((byte)(8)));
                                    this.SendMsg(80, 58, Filter.FILTER_ACDC);
                                    break;
                                }
                        }
                        this.SendMsg(80, 1, iCheckPribor, iPredelU, Pribor_ADC2_AC_DC.ADC2_DC);
                        this.SendMsg(80, 56, ui32TypeParam);
                    }
                    this.SendMsg(lgTimeWait, 902);
                    this.SendMsg(lgTimeWait, 67, ((byte)(0)));
                    this.SendMsg(20, 52);
                    this.startTime_GetRMS = this.startTime_GetRMS_Tek = System.DateTime.Now;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "ZBX   СТАРТ generator");
                    }), null);
                    this.SendMsg(10, 29, (byte)1);// 1/2 генератор и усилитель
                    this.SendMsg(10, 30, 0);// включаем только 1 усилитель 6 кВт
                    // установка частоты
                    this.SendMsg(10, 22, dFtek);
                    // dU is sent both before and after the start command (10, 1); dAout records it
                    // for display.
                    this.SendMsg(10, 24, this.dU);
                    this.dAout = this.dU;
                    this.SendMsg(10, 1);
                    this.SendMsg(10, 24, this.dU);
                    // Waits 1540 ms before the first measurement request.
                    proc_func_const.proc.ThreadSleep((int)(3 * ui32TypeParam * 10 + 100), 50);
                    this.ui32_GenSend = 1;
                    this.SendMsg(lgTimeWait, 45);
                    this.ui32_MultSendGet = 1;
                    // Arming boReadyRead_Ampl before _boStart_ means the first reading is plotted
                    // at dFtek. Do stays parked until ReceiveMsg hands back the turn, or until its
                    // 10 s watchdog fires.
                    this.boReadyRead_Ampl = true;
                    this._boStart_ = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "ZBX  начинаем ");
                    }), null);
                }
                else
                {
                    // The worker did not start. Calling onStart inverts boStart_Stop back to false
                    // and runs onStart's stop branch.
                    this._boStart_ = false;
                    this.boStop = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "ZBX  опрос не запустился");
                    }), null);
                    this.onStart(null, null);
                }
            }
            else
            {
                // Stop codes: 2 goes to 10 and to 80, or to 20 when iCheckPribor is 4. Then
                // reading is disarmed and the thread is stopped before auto-scaling.
                this.___Button___Старт_.Content = "Старт";
                this.SendMsg(10, 2);
                this.SendMsg(((iCheckPribor == 4) ? 20 : 80), 2);
                this.boReadyRead_Ampl = false;
                this._boStart_ = false;
                this.boStop = true;
                RequestStopThread();
                this.___AutoMashtab__Click(null, null);
            }
        }
        #endregion
        
        /// <summary>
        /// обработчик события события по нажатию кнопки старт
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // While running, Cancel, Ok, Load and Save are disabled, the series selector follows
            // Cancel's state, and the toggle button mirrors boStart_Stop.
            this.boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = LoadGraphFromFile.IsEnabled = SaveGraphToFile.IsEnabled = (!boStart_Stop);
            this.gr_ActiveGraph.IsEnabled = btnCancel.IsEnabled;
            this.btnStartStop.IsChecked = boStart_Stop;
            if (boStart_Stop)
            {
                //для начала получаем все данные
                SetParamRetom(null);
                // A NaN in dF1 or dF2 refuses the run. The recursive onStart inverts boStart_Stop
                // back to false and runs the stop branch, re-enabling the buttons, and the return
                // stops this start.
                if ((proc_func_const.proc.isNAN(this.dF1)) || (proc_func_const.proc.isNAN(this.dF2)))
                {
                    this.iStep = 0;
                    this._boStart_ = false;
                    this.boStop = true;
                    MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "АЧХ ЛФ не заданы данные для проверки");
                    }), null);
                    this.onStart(null, null);
                    return;
                }
                this.___Button___Старт_.Content = "Стоп";
                // Radio buttons choose series 1 to 3; with none checked, series 1 is used. Only
                // that series is cleared, and the others keep their points.
                if (this.rb1.IsChecked == true)
                {
                    this.bNumberActiveGraph = 1;
                }
                else if (this.rb2.IsChecked == true)
                {
                    this.bNumberActiveGraph = 2;
                }
                else if (this.rb3.IsChecked == true)
                {
                    this.bNumberActiveGraph = 3;
                }
                else
                {
                    this.bNumberActiveGraph = 1;
                }
                oxypGraphCheck.ClearPointsGraph((int)(bNumberActiveGraph));
                if ((this.oxypGraphCheck.mm.Model.Axes != null))
                {
                    if ((this.oxypGraphCheck.mm.Model.Axes.Count > 1))
                    {
                        // Y is set to 0..1 and X to the span between dF1 and dF2 in whichever
                        // order; 210000 and 10000 give 10000..210000. Auto-scaling is requested
                        // right after.
                        this.oxypGraphCheck.mm.Model.Axes[0].Maximum = 1;
                        this.oxypGraphCheck.mm.Model.Axes[0].Minimum = 0;
                        this.oxypGraphCheck.mm.Model.Axes[1].Minimum = (((double)(Math.Min(this.dF1, this.dF2 ))) / 1);
                        this.oxypGraphCheck.mm.Model.Axes[1].Maximum = (((double)(Math.Max(this.dF1, this.dF2))) / 1);
                    }
                }
                this.___AutoMashtab__Click(null, null);
                this.oxypGraphCheck.oxypGraph.RefreshPlot(true);
                // Same start point and step as onStart_: dF1 − dF2, then dF2/10.
                this.dFtek = this.dF1 - this.dF2;
                this.dF = 2.0 * this.dF2 / 20;
                boStop = false;
                this.Thread = new System.Threading.Thread(Do);
                this.Thread.Start();
                double secWait = 5;
                System.DateTime t1 = DateTime.Now;
                while (!this.Thread.IsAlive)
                {
                    if ((DateTime.Now - t1).TotalMilliseconds / 1000 > secWait) //или проверка какая-либо
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  " +
                                secWait.ToString() + " сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (this.Thread.IsAlive)
                {
                    this._boStart_ = false;
                    this.boReadyRead_Ampl = false;
                    this.boReadySend_Gen = false;
                    this.ui32_GenSend = 0;
                    this.ui32_MultGet = 0;
                    this.ui32_MultSendGet = 0;
                    // Marks the Param block of the chosen series as "не изм.": series 1 uses
                    // Param1–Param49, series 2 uses Param51–Param100, series 3 uses
                    // Param101–Param150. Param50 is left alone because GetParam stores dF1 there
                    // and SetParam reads it back.
                    byte by_ = this.bNumberActiveGraph;
                    switch (by_)
                    {
                        case 1:
                            this.Param1 = this.Param2 = this.Param3 = this.Param4 = this.Param5 = this.Param6 = this.Param7 = this.Param8 = this.Param9 = this.Param10 = "не изм.";
                            this.Param11 = this.Param12 = this.Param13 = this.Param14 = this.Param15 = this.Param16 = this.Param17 = this.Param18 = this.Param19 = this.Param20 = "не изм.";
                            this.Param21 = this.Param22 = this.Param23 = this.Param24 = this.Param25 = this.Param26 = this.Param27 = this.Param28 = this.Param29 = this.Param30 = "не изм.";
                            this.Param31 = this.Param32 = this.Param33 = this.Param34 = this.Param35 = this.Param36 = this.Param37 = this.Param38 = this.Param39 = this.Param40 = "не изм.";
                            this.Param41 = this.Param42 = this.Param43 = this.Param44 = this.Param45 = this.Param46 = this.Param47 = this.Param48 = this.Param49 = "не изм.";
                            break;
                        case 2:
                            this.Param51 = this.Param52 = this.Param53 = this.Param54 = this.Param55 = this.Param56 = this.Param57 = this.Param58 = this.Param59 = this.Param60 = "не изм.";
                            this.Param61 = this.Param62 = this.Param63 = this.Param64 = this.Param65 = this.Param66 = this.Param67 = this.Param68 = this.Param69 = this.Param70 = "не изм.";
                            this.Param71 = this.Param72 = this.Param73 = this.Param74 = this.Param75 = this.Param76 = this.Param77 = this.Param78 = this.Param79 = this.Param80 = "не изм.";
                            this.Param81 = this.Param82 = this.Param83 = this.Param84 = this.Param85 = this.Param86 = this.Param87 = this.Param88 = this.Param89 = this.Param90 = "не изм.";
                            this.Param91 = this.Param92 = this.Param93 = this.Param94 = this.Param95 = this.Param96 = this.Param97 = this.Param98 = this.Param99 = this.Param100 = "не изм.";
                            break;
                        case 3:
                            this.Param101 = this.Param102 = this.Param103 = this.Param104 = this.Param105 = this.Param106 = this.Param107 = this.Param108 = this.Param109 = this.Param110 = "не изм.";
                            this.Param111 = this.Param112 = this.Param113 = this.Param114 = this.Param115 = this.Param116 = this.Param117 = this.Param118 = this.Param119 = this.Param120 = "не изм.";
                            this.Param121 = this.Param122 = this.Param123 = this.Param124 = this.Param125 = this.Param126 = this.Param127 = this.Param128 = this.Param129 = this.Param130 = "не изм.";
                            this.Param131 = this.Param132 = this.Param133 = this.Param134 = this.Param135 = this.Param136 = this.Param137 = this.Param138 = this.Param139 = this.Param140 = "не изм.";
                            this.Param141 = this.Param142 = this.Param143 = this.Param144 = this.Param145 = this.Param146 = this.Param147 = this.Param148 = this.Param149 = this.Param150 = "не изм.";
                            break;
                    }
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "Rвх  СТАРТ ");
                    }), null);
                    // Input and output are configured through the base helpers StartIn2 and
                    // StartOut1, with dFtek and dU as the first output values.
                    this.StartIn2(2, 3, 0, 0, 3, true);
                    this.startTime_GetRMS = this.startTime_GetRMS_Tek = System.DateTime.Now;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "ZBX   СТАРТ generator");
                    }), null);
                    this.StartOut1(this.dFtek, this.dU, 0x1, 0, 0);
                    this.dAout = this.dU;
                    // A fixed 2000 ms settle time, then the first reading is armed and Do is
                    // released.
                    proc_func_const.proc.ThreadSleep(2000, 50);
                    this.ui32_GenSend = 1;
                    this.ui32_MultSendGet = 1;
                    this.boReadyRead_Ampl = true;
                    this._boStart_ = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "ZBX  начинаем ");
                    }), null);
                }
                else
                {
                    this._boStart_ = false;
                    this.boStop = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SendMsg(10001, 1, "ZBX  опрос не запустился");
                    }), null);
                    this.onStart(null, null);
                }
            }
            else
            {
                // Stop branch: iStep returns to 0, the thread is stopped, StopOut1 runs and 2 is
                // sent to 80 before the reading flags are cleared and axes auto-scaled. Do reaches
                // this branch through its end-of-sweep call.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SendMsg(10001, 1, "АЧХ  стоп");
                }), null);
                this.___Button___Старт_.Content = "Старт";
                this.iStep = 0;
                this.boStop = true;
                this.RequestStopThread();
                this.StopOut1();
                this.SendMsg(80, 2);
                this.boReadyRead_Ampl = false;
                this._boStart_ = false;
                this.boStop = true;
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
        
        private void onRin(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
        
        public void Do_()
        {
            // Variant of Do whose steps run only while iStep is non-zero. Each step advances
            // dFtek, uses Out_U_F1_Out1, and waits 1000 ms plus 1.25 × the ADC1 measuring time
            // (default 1000, so 1250 ms) before requesting a reading with (20, 45).
            double secPause = 10;//паузу перед след шагом устанавливаем в 10 секунд
            DateTime startTime = System.DateTime.Now;
            while (!this.boStop)
            {
                if (!_boStart_)
                {
                    proc_func_const.proc.ThreadSleep(20, 50, false);
                    continue;
                }
                if ((DateTime.Now - startTime).TotalMilliseconds / 1000 > secPause)
                {
                    this.boReadySend_Gen = true;
                    this.boReadyRead_Ampl = false;
                }
                if (!this.boReadySend_Gen)
                {
                    proc_func_const.proc.ThreadSleep(40, 50, false);
                }
                else if (!this.boReadyRead_Ampl)
                {
                    if (this.iStep != 0)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.boReadySend_Gen = false;
                            this.dFtek += this.dF;
                            if (this.dFtek > Math.Max(this.dF2, this.dF1))
                            {
                                // bo3db is set true before _3dB_Click flips it, so the line ends
                                // up 3 above the curve's minimum, then the run is stopped.
                                this.bo3db = true;
                                this._3dB_Click(null, null);
                                this.onStart(null, null);
                                this.boStop = true;
                                return;
                            }
                            this.Out_U_F1_Out1(this.dFtek, this.dU, 0);
                            this.ui32_GenSend++;
                            proc_func_const.proc.ThreadSleep(1000, 50, false);
                            double iTime = 1000;
                            if (this.drv != null)
                            {
                                if (((CDrvRetom)(this.drv))._RetomHF64_Parameters_ != null)
                                {
                                    if (((CDrvRetom)(this.drv))._RetomHF64_Parameters_.ADC1.ParamADC.dTimeIzmer.HasValue)
                                    {
                                        iTime = ((CDrvRetom)(this.drv))._RetomHF64_Parameters_.ADC1.ParamADC.dTimeIzmer.Value;
                                    }
                                }
                            }
                            proc_func_const.proc.ThreadSleep(((int)(iTime * 1.25)), 50, false);
                            this.SendMsg(20, 45);
                            this.ui32_MultSendGet++;
                            this.boReadyRead_Ampl = true;
                            startTime = System.DateTime.Now;
                        }), null);
                    }
                }
            }
        }
        
        /// <summary>
        /// Worker loop. It idles until _boStart_, sleeps 40 ms while waiting for ReceiveMsg to hand
        /// back the turn, and when it is its turn does one step on the UI thread. If more than 10 s
        /// pass since the last step, it forces the turn to itself, so the sweep moves on even
        /// without a reading.
        /// </summary>
        public void Do()
        {
            double secPause = 10;//паузу перед след шагом устанавливаем в 10 секунд
            DateTime startTime = System.DateTime.Now;
            while (!this.boStop)
            {
                if (!this._boStart_)
                {
                    proc_func_const.proc.ThreadSleep(20, 50, false);
                    continue;
                }
                // Watchdog: the previous reading is given up, the read flag is cleared and a new
                // step is taken on the next pass.
                if ((DateTime.Now - startTime).TotalMilliseconds / 1000 > secPause)
                {
                    this.boReadySend_Gen = true;
                    this.boReadyRead_Ampl = false;
                }
                if (!this.boReadySend_Gen)
                {
                    proc_func_const.proc.ThreadSleep(40, 50, false);
                }
                else if (!this.boReadyRead_Ampl)
                {
                    // The step runs inside Dispatcher.Invoke, so dFtek, SendMsg and the flags are
                    // touched on the UI thread, the same thread ReceiveMsg uses for plotting.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.boReadySend_Gen = false;
                        this.dFtek += this.dF;
                        // Ends after the frequency passes dF1 + dF2 by more than half a step. With
                        // 210000, 10000 and step 1000, the step to 220000 gives 0 and is measured,
                        // and 221000 gives 1000 > 500 and stops, so 21 points are taken. The
                        // half-step margin keeps the last point when repeated additions land
                        // slightly above the end.
                        if ((this.dFtek - (this.dF1 + this.dF2)) > (this.dF / 2.0d))
                        {
                            // onStart inverts boStart_Stop to stop the run; return leaves the
                            // lambda, and boStop ends the loop.
                            this.onStart(null, null);
                            this.boStop = true;
                            return;
                        }
                        // The new frequency and dU are sent for every step, with the same codes
                        // the start path uses for the first point.
                        this.SendMsg(10, 22, dFtek);
                        this.SendMsg(10, 24, dU);
                        ++this.ui32_GenSend;
                        // Instruments 0 to 3 are asked for a reading with (80, 45); any higher
                        // value uses (20, 45).
                        if (iCheckPribor <= 3)
                        {
                            this.SendMsg(80, 45);
                        }
                        else
                        {
                            this.SendMsg(20, 45);
                        }
                        ++this.ui32_MultSendGet;
                        // Arms the plot for the reading to this request and restarts the 10 s
                        // watchdog.
                        this.boReadyRead_Ampl = true;
                        startTime = System.DateTime.Now;
                    }), null);
                }
            }
        }
        
        protected void RequestStopThread()
        {
            // boStop is raised first so the loop can exit by itself. Join waits up to 100 ms,
            // after which the thread is aborted, and the reference is cleared so the next start
            // creates a new thread.
            this.boStop = true;
            if (this.Thread != null)
            {
                this.Thread.Join(100);
                this.Thread.Abort();
            }
            this.Thread = null;
        }
        
        public override void RequestStopAllThread()
        {
            // Stopping all threads here means stopping the single sweep worker.
            this.RequestStopThread();
        }
        
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // Applies the axis limits through the graph control.
            this.oxypGraphCheck.Set_AXES_MinMax();
        }
        
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }
        
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // Default folder is the user's Personal folder plus the MainDir resource, with doubled
            // backslashes collapsed to one; a path remembered under slot 2 overrides both folder
            // and file name.
            string sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + R64_PVZU_E.Properties.Resources.MainDir;
            sPath = sPath.Replace("\\\\", "\\");
            string sName = "RETOM_HF64_graph." + R64_PVZU_E.Properties.Resources.strFilter_Ext_Graph;
            string st = ((string)(proc_func_const.proc.GetReesterData(2, string.Empty)));
            if (!string.IsNullOrEmpty(st))
            {
                string stNAme = proc_func_const.proc.GetFileName(st);
                if (!string.IsNullOrEmpty(stNAme))
                {
                    sName = stNAme;
                }
                st = proc_func_const.proc.GetDirectoryName(st);
                if (!string.IsNullOrEmpty(st))
                {
                    sPath = st;
                }
            }
            System.Windows.Forms.OpenFileDialog o = new System.Windows.Forms.OpenFileDialog();
            o.Filter = string.Format(R64_PVZU_E.Properties.Resources.strFilter_Graph,
                ((object)(R64_PVZU_E.Properties.Resources.strFilter_Ext_Graph)));
            o.DefaultExt = R64_PVZU_E.Properties.Resources.strFilter_Ext_Graph;
            o.InitialDirectory = sPath;
            o.FileName = sName;
            if ((o.ShowDialog() == System.Windows.Forms.DialogResult.OK))
            {
                if (o.FileName != "")
                {
                    proc_func_const.proc.SetReesterData(2,
                            o.FileName,
                            string.Empty);
                    // The path is remembered under slot 2 before loading. onSetIzmeritel then
                    // relabels the range buttons from the loaded Predel and In values, with boLoad
                    // raised around that call.
                    this.LoadXmlFileGraph(o.FileName);
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    // With no limit checked, axes are fitted to the loaded data; checked limits
                    // were already pushed to the graph by the property setters during loading.
                    if (this.cbXmax == false &&
                            this.cbYmax == false &&
                            this.cbYmin == false &&
                            this.cbXmin == false)
                    {
                        this.oxypGraphCheck.oxypGraph.ResetAllAxes();
                    }
                    this.oxypGraphCheck.oxypGraph.RefreshPlot(true);
                }
            }
        }
        
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the Personal folder plus MainDir, or the folder of the last path in slot
            // 2, and creates it if needed. The suggested name ends with day.month.year and no zero
            // padding, so day 5 of month 3 gives "_5.3." before the year.
            string sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + R64_PVZU_E.Properties.Resources.MainDir;
            sPath = sPath.Replace("\\\\", "\\");
            string sName2 = ((string)(proc_func_const.proc.GetReesterData(2, string.Empty)));
            if (!string.IsNullOrEmpty(sName2))
            {
                sName2 = proc_func_const.proc.GetDirectoryName(sName2);
                if (!string.IsNullOrEmpty(sName2))
                {
                    sPath = sName2;
                }
            }
            proc_func_const.proc.CheckCreateDirectory(sPath);
            DateTime Now = System.DateTime.Now;
            int iY = Now.Year;
            int iM = Now.Month;
            int iD = Now.Day;
            System.Windows.Forms.SaveFileDialog o = new System.Windows.Forms.SaveFileDialog();
            o.Filter = string.Format(R64_PVZU_E.Properties.Resources.strFilter_Graph,
                ((object)(R64_PVZU_E.Properties.Resources.strFilter_Ext_Graph)));
            o.DefaultExt = R64_PVZU_E.Properties.Resources.strFilter_Ext_Graph;
            o.FileName = "RETOM_HF64_graph_" + iD.ToString() + "."
                    + iM.ToString() + "." + iY.ToString() + "."
                    + R64_PVZU_E.Properties.Resources.strFilter_Ext_Graph;
            o.InitialDirectory = sPath;
            if ((o.ShowDialog() != System.Windows.Forms.DialogResult.OK))
            {
                return;
            }
            if (o.FileName == "")
            {
                return;
            }
            proc_func_const.proc.SetReesterData(2,
                    o.FileName,
                    string.Empty);
            // The chosen path is remembered under slot 2 before writing, so the next load or save
            // dialog opens there.
            this.SaveXmlFileGraph(o.FileName);
        }
        
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            // Writes graph settings, generator values and meter values as XML. The points go in
            // Data_Graph_, written there by the graph control.
            bool bRez = true;
            // The XML root is RETOM-HF64. Info carries the time and assembly version,
            // base.WriteParametrs_RETOM adds its part, then Parametrs follows. Parametrs is not
            // closed before Pribors, Generator, Izmeritel and Data_Graph_, so all of them are
            // written inside it. LoadXmlFileGraph matches elements by name at any depth, so this
            // nesting does not affect loading.
            try
            {
                XmlTextWriter writer = new XmlTextWriter(xmlfile,
                        System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");
                writer.WriteStartElement("Info");
                
                // пишем дату
                writer.WriteAttributeString("DateTime",
                        XmlConvert.ToString(System.DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // пишем версию файла с которой создан файл
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();
                
                base.WriteParametrs_RETOM(writer);
                
                //пишем параметры
                writer.WriteStartElement("Parametrs");
                // пишем нанесение
                writer.WriteAttributeString("Graph_Nalogenie", this.cb3Graph.ToString(Ci));
                // мин макс по "X"
                writer.WriteStartElement("Window_Graph_MinX");
                // Each limit is written as its value plus a Used flag, which restore dXmin and
                // cbXmin (and their siblings) on loading.
                writer.WriteAttributeString("Value", this.dXmin.ToString(Ci));
                writer.WriteAttributeString("Used", this.cbXmin.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MinY");
                writer.WriteAttributeString("Value", this.dYmin.ToString(Ci));
                writer.WriteAttributeString("Used", this.cbYmin.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxX");
                writer.WriteAttributeString("Value", this.dXmax.ToString(Ci));
                writer.WriteAttributeString("Used", this.cbXmax.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxY");
                writer.WriteAttributeString("Value", this.dYmax.ToString(Ci));
                writer.WriteAttributeString("Used", this.cbYmax.ToString(Ci));
                writer.WriteEndElement();
                
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors");
                writer.WriteAttributeString("In", this.iCheckPribor.ToString(Ci));
                writer.WriteEndElement();
                
                writer.WriteComment("Данные генератора");
                writer.WriteStartElement("Generator");
                // Fstep is dF at saving time; on loading it sets dF, but the next start recomputes
                // dF from dF2.
                writer.WriteAttributeString("F1", this.dF1.ToString(Ci));
                writer.WriteAttributeString("F2", this.dF2.ToString(Ci));
                writer.WriteAttributeString("Fstep", this.dF.ToString(Ci));
                writer.WriteAttributeString("U", this.dU.ToString(Ci));
                writer.WriteEndElement();
                
                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel");
                writer.WriteAttributeString("Predel", this.iPredelU.ToString(Ci));
                writer.WriteEndElement();
                
                //пишем данные графиков
                writer.WriteComment("Данные графиков");
                writer.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                this.oxypGraphCheck.SaveXmlFileGraph(((object)(writer)));
                // Closes Data_Graph_ and then Parametrs; WriteEndDocument closes the root that is
                // still open.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (System.Exception eeee)
            {
                Console.WriteLine("запись графика АЧХ  " + eeee.ToString());
                bRez = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + eeee.ToString(),
                        "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bRez;
        }
        
        /// <summary>
        /// Missing or empty path returns false before anything is read. Elements are matched by
        /// name wherever they appear, and each value is applied through its property only when it
        /// parses, so absent attributes leave current settings. Setter side effects (text box
        /// refresh, CheckErrorsParam, onPredelU) run as each value lands. Points are loaded
        /// afterwards by the graph control, and its result is returned.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            if (!File.Exists(xmlfile))
            {
                return false;
            }
            bool bRez = true;
            try
            {
                XmlTextReader textReader = new XmlTextReader(xmlfile);
                // With XmlResolver null, the reader does not fetch external resources referenced
                // by the file.
                textReader.XmlResolver = null;
                double dVal;
                while (textReader.EOF == false)
                {
                    textReader.Read();
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        switch (textReader.Name)
                        {
                            case "Info":
                                {
                                    // версия
                                    string s1 = textReader.GetAttribute("SoftwareVersion");
                                    // Info comes first in saved files, so refusing here returns
                                    // false before any setting has been applied. The prompt passes
                                    // 10000 as its timeout, with Yes as the default result.
                                    if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s1)
                                    {
                                        if (proc_func_const.MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000) == MessageBoxResult.No)
                                        {
                                            textReader.Close();
                                            return (false);
                                        }
                                    }
                                }
                                break;
                            case "Parametrs":
                                {
                                    bool boVal = false;
                                    // тип графика
                                    bool.TryParse(textReader.GetAttribute("Type_Graph"), out boVal);
                                    boVal = false;
                                    // Only Graph_Nalogenie changes state here; when it does not
                                    // parse, cb3Graph keeps its value.
                                    if (bool.TryParse(textReader.GetAttribute("Graph_Nalogenie"), out boVal))
                                    {
                                        this.cb3Graph = boVal;
                                    }
                                }
                                break;
                            case "Window_Graph_MinX":
                                // NumberStyles.Number with invariant culture accepts "1200000.5"
                                // and also "1,200,000", since thousands separators are allowed.
                                if (double.TryParse(textReader.GetAttribute("Value"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dXmin = dVal;
                                }
                                bool bool_val = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bool_val))
                                {
                                    this.cbXmin = bool_val;
                                }
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(textReader.GetAttribute("Value"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dYmin = dVal;
                                }
                                bool_val = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bool_val))
                                {
                                    this.cbYmin = bool_val;
                                }
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(textReader.GetAttribute("Value"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dXmax = dVal;
                                }
                                bool_val = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bool_val))
                                {
                                    this.cbXmax = bool_val;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(textReader.GetAttribute("Value"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dYmax = dVal;
                                }
                                bool_val = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bool_val))
                                {
                                    this.cbYmax = bool_val;
                                }
                                break;
                            case "Generator":
                                // Applied in the order F1, F2, Fstep, U. Each setter reruns
                                // CheckErrorsParam, so btnStartStop is decided by the combination
                                // in place after U.
                                if (double.TryParse(textReader.GetAttribute("F1"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dF1 = dVal;
                                }
                                if (double.TryParse(textReader.GetAttribute("F2"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dF2 = dVal;
                                }
                                if (double.TryParse(textReader.GetAttribute("Fstep"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dF = dVal;
                                }
                                if (double.TryParse(textReader.GetAttribute("U"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal))
                                {
                                    this.dU = dVal;
                                }
                                break;
                            case "Izmeritel":
                                int iVal = 0;
                                if (int.TryParse(textReader.GetAttribute("Predel"),
                                            NumberStyles.Integer,
                                            Ci,
                                            out iVal))
                                {
                                    // The int is cast to byte, so values above 255 wrap: 300
                                    // becomes 44.
                                    this.iPredelU = ((byte)(iVal));
                                }
                                break;
                            case "Pribors":
                                iVal = 0;
                                if (int.TryParse(textReader.GetAttribute("In"),
                                            NumberStyles.Integer,
                                            Ci,
                                            out iVal))
                                {
                                    // Restores the instrument selection that the stop codes, the
                                    // Do request codes and the range labels depend on.
                                    this.iCheckPribor = ((byte)(iVal));
                                }
                                break;
                            case "Data_Graph_":
                                {
                                    // A Count_Graph below 1, or missing, skips the whole element
                                    // subtree. Otherwise the loop below moves only to the first
                                    // child element or end tag and leaves the rest to the outer
                                    // read loop.
                                    int itag_ = 0;
                                    double.TryParse(textReader.GetAttribute("Marker_Horizontal_1"),
                                            NumberStyles.Number,
                                            Ci,
                                            out dVal);
                                    if (int.TryParse(textReader.GetAttribute("Count_Graph"),
                                                NumberStyles.Integer,
                                                Ci,
                                                out iVal))
                                    {
                                        itag_ = iVal;
                                    }
                                    if (itag_ < 1)
                                    {
                                        // It holds the graph control's own copy, which the control reads after this loop.
                                        textReader.Skip();
                                        break;
                                    }
                                }
                                // Stops at the first child element or end tag; for a Data_Graph
                                // child, N is parsed into a local value.
                                while (true)
                                {
                                    if (textReader.Read() == false)
                                    {
                                        break;
                                    }
                                    if (textReader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                    if (textReader.NodeType == XmlNodeType.Element)
                                    {
                                        if (textReader.Name == "Data_Graph")
                                        {
                                            int iN = 0;
                                            if (!int.TryParse(textReader.GetAttribute("N"),
                                                        NumberStyles.Integer,
                                                        Ci,
                                                        out iVal))
                                            {
                                                break;
                                            }
                                            iN = iVal;
                                        }
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                }
                textReader.Close();
                // The reader is closed before the graph control opens the same file to read the
                // points, and its result becomes this method's result.
                bRez = this.oxypGraphCheck.LoadXmlFileGraph(((object)(xmlfile)));
            }
            catch (System.Exception eeee)
            {
                Console.WriteLine("загрузка графика АЧХ  " + eeee.ToString());
                bRez = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + eeee.ToString(),
                        "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bRez;
        }
        
        /// <summary>
        /// Sets the two range buttons by instrument: 0 shows "3 В"/"300 В", 2 shows "100 мА"/"1 А",
        /// 4 shows "1 В"/"100 В". 1 and 3 set the same texts as 2 and 4 but collapse and disable
        /// the buttons. Any other value leaves the buttons as they were.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                {
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = System.Windows.Visibility.Visible;
                    this.LoPredel.Content = "  3 В  ";
                    this.HiPredel.Content = " 300 В ";
                }
                    break;
                case 2:
                {
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = System.Windows.Visibility.Visible;
                    this.LoPredel.Content = " 100 мА ";
                    this.HiPredel.Content = "  1 А   ";
                }
                    break;
                case 1:
                {
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = false;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = System.Windows.Visibility.Collapsed;
                    this.LoPredel.Content = " 100 мА ";
                    this.HiPredel.Content = "  1 А   ";
                }
                break;
                case 4:
                {
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = true;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = System.Windows.Visibility.Visible;
                    this.LoPredel.Content = "  1 В  ";
                    this.HiPredel.Content = " 100 В ";
                }
                    break;
                case 3:
                {
                    this.LoPredel.IsEnabled = this.HiPredel.IsEnabled = false;
                    this.LoPredel.Visibility = this.HiPredel.Visibility = System.Windows.Visibility.Collapsed;
                    this.LoPredel.Content = "  1 В  ";
                    this.HiPredel.Content = " 100 В ";
                }
                break;
            }
        }
        
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            // The range labels follow the current iCheckPribor; with the constructor's value 3 the
            // buttons are hidden.
            this.SetTextForPredel(this.iPredelU, this.iCheckPribor);
        }
        
        private void onSetIzmeritel()
        {
            this.SetTextForPredel(this.iPredelU, this.iCheckPribor);
        }
        
        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }
        
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null result from the file prompt skips the save. After saving, the folder holding
            // the image is opened.
            string st_ = proc_func_const.proc.GetFilename(3, ".png files|*.png", "png", true);
            if (st_ != null)
            {
                this.oxypGraphCheck.oxypGraph.SaveBitmap(st_, 0, 0, null);
                proc_func_const.proc.OpenContainingFolder(st_);
            }
        }
        
        private void oxypGraphCheck_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }
        
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Always shows the same notice, with 10000 passed as its timeout.
            proc_func_const.MessageBoxEx.Show("Нет данных для таблицы",
                   "Внимание !!!",
                   MessageBoxButton.OK,
                   MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000);
        }
        
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }
        
        /// <summary>
        /// переключение линии 3dB (от максимума или от минимума графика)
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            // Flips bo3db, then scans the same curve choice as OnAnnotation for its lowest and
            // highest Y. It places annotation 0 at max − 3 when bo3db is true and at min + 3
            // otherwise, labels it, and recomputes the band through OnAnnotation. For Y values
            // from 10 to 40, repeated clicks alternate the line between 37 and 13. Errors, such as
            // annotation 0 not being a LineAnnotation, are swallowed.
            this.bo3db = !bo3db;
            if (this.oxypGraphCheck != null)
            {
                if (this.oxypGraphCheck.AssertGraph(0))
                {
                    try
                    {
                        double dYval = 0;
                        double dYvalmax = 0;
                        double dYvalmin = 0;
                        LineSeries ls = ((LineSeries)(this.oxypGraphCheck.GetSeries(0)));
                        foreach (OxyPlot.Series.Series s in this.oxypGraphCheck.mm.Model.Series)
                        {
                            ls = (LineSeries)s;
                            if ((ls.Points.Count > 0)
                                        && (ls.Title != string.Empty))
                            {
                                break;
                            }
                        }
                        if (((ls.Points.Count > 0)
                                    && (this.oxypGraphCheck.AssertAxes())))
                        {
                            dYvalmax = dYvalmin = ls.Points[0].Y;
                            // Starts at index 1 because both extremes are seeded from point 0.
                            for (int ii = 1; ii < ls.Points.Count; ii++)
                            {
                                if (ls.Points[ii].Y >= dYvalmax)
                                {
                                    dYvalmax = ls.Points[ii].Y;
                                }
                                if (ls.Points[ii].Y <= dYvalmin)
                                {
                                    dYvalmin = ls.Points[ii].Y;
                                }
                            }
                            dYval = 0;
                            dYval = this.bo3db ? dYvalmax - 3.0d : dYvalmin + 3.0d;
                            ((OxyPlot.Annotations.LineAnnotation)this.oxypGraphCheck.mm.Model.Annotations[0]).Y 
                                = dYval;
                            // The label uses the Y axis title as literal text: 37 with title "Ом"
                            // shows "37.00 Ом".
                            this.oxypGraphCheck.mm.Model.Annotations[0].Text =
                                    ((OxyPlot.Annotations.LineAnnotation)this.oxypGraphCheck.mm.Model.Annotations[0]).Y.ToString("0.00 " + this.oxypGraphCheck.mm.Model.Axes[0].Title);
                            OnAnnotation(null, null);
                            this.oxypGraphCheck.oxypGraph.RefreshPlot(false);
                        }
                    }
                    catch (System.Exception eeee)
                    { }
                }
            }
        }
        
        /// <summary>
        /// Both strings must be non-null and parse with NumberStyles.Number; only then is the point
        /// added to the active series and true returned. Otherwise nothing is added and the result
        /// is false.
        /// </summary>
        private bool AddPoint(string P1, string P2)
        {
            double dX, dY, dVal;
            bool bo = false;
            if (P1 != null)
            {
                if (proc_func_const.proc.DoubleTryParse(P1, out dVal, System.Globalization.NumberStyles.Number))
                {
                    dX = dVal;
                    if (P2 != null)
                    {
                        if (proc_func_const.proc.DoubleTryParse(P2, out dVal, System.Globalization.NumberStyles.Number))
                        {
                            dY = dVal;
                            AddPointToGraph(bNumberActiveGraph, dX, dY);
                            bo = true;
                        }
                    }
                }
            }
            return bo;
        }
        
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            // After the base class takes the data, series 1 becomes active and all series are
            // cleared, so stored points are not added on top of old ones.
            base.SetParam(Data_);
            this.bNumberActiveGraph = 1;
            ClearPointsAllGraph_Z_BX();
            SetTitleActiveGraph((this.bNumberActiveGraph), "Z");
            double dVal;
            //frq
            if ((this.Param50 != null)
                    && proc_func_const.proc.DoubleTryParse(this.Param50, out dVal, System.Globalization.NumberStyles.Number)
                    && !double.IsNaN(dVal))
            {
                dF1 = dVal;
            }
            else
            {
                dF1 = this.Fprm;
            }
            if (this.Data != null)
            {
                // Takes the first Data entry whose byNumberProv equals NumProverka; with no match,
                // no points are restored.
                ListParamProverka lpp_ = this.Data.FirstOrDefault(t => t.byNumberProv == this.NumProverka);
                if (lpp_ != null)
                {
                    if (lpp_.CollectionPoints != null)
                    {
                        // CollectionPoints, CollectionPoints2 and CollectionPoints3 go to series
                        // 1, 2 and 3 in order, so they match ParamPoints, ParamPoints2 and
                        // ParamPoints3 written by GetParam.
                        foreach (System.Windows.Point spp in lpp_.CollectionPoints)
                        {
                            this.AddPointToGraph(1, spp.X, spp.Y);
                        }
                    }
                    if (lpp_.CollectionPoints2 != null)
                    {
                        foreach (System.Windows.Point spp in lpp_.CollectionPoints2)
                        {
                            this.AddPointToGraph(2, spp.X, spp.Y);
                        }
                    }
                    if (lpp_.CollectionPoints3 != null)
                    {
                        foreach (System.Windows.Point spp in lpp_.CollectionPoints3)
                        {
                            this.AddPointToGraph(3, spp.X, spp.Y);
                        }
                    }
                }
            }
            // Fixed limits are cleared to NaN and the axes reset only when the plot already has a
            // model, then the plot is redrawn.
            if (this.oxypGraphCheck.mm.Model.Axes != null)
            {
                if (this.oxypGraphCheck.mm.Model.Axes.Count > 1)
                {
                    this.oxypGraphCheck.mm.Model.Axes[0].Maximum = Double.NaN;
                    this.oxypGraphCheck.mm.Model.Axes[0].Minimum = Double.NaN;
                    this.oxypGraphCheck.mm.Model.Axes[1].Maximum = Double.NaN;
                    this.oxypGraphCheck.mm.Model.Axes[1].Minimum = Double.NaN;
                }
            }
            if (this.oxypGraphCheck.oxypGraph.ActualModel != null)
            {
                this.oxypGraphCheck.oxypGraph.ResetAllAxes();
            }
            this.oxypGraphCheck.oxypGraph.RefreshPlot(true);
        }
        
        public override PVZU_E_Param_and_Result GetParam()
        {
            // Every Param from 1 to 150 is reset to "не изм." first, so values from a previous,
            // longer curve do not survive. Param50 then receives dF1, formatted with the current
            // culture.
            this.Param1 = this.Param2 = this.Param3 = this.Param4 = this.Param5 = this.Param6 = this.Param7 = this.Param8 = this.Param9 = this.Param10 = "не изм.";
            this.Param11 = this.Param12 = this.Param13 = this.Param14 = this.Param15 = this.Param16 = this.Param17 = this.Param18 = this.Param19 = this.Param20 = "не изм.";
            this.Param21 = this.Param22 = this.Param23 = this.Param24 = this.Param25 = this.Param26 = this.Param27 = this.Param28 = this.Param29 = this.Param30 = "не изм.";
            this.Param31 = this.Param32 = this.Param33 = this.Param34 = this.Param35 = this.Param36 = this.Param37 = this.Param38 = this.Param39 = this.Param40 = "не изм.";
            this.Param41 = this.Param42 = this.Param43 = this.Param44 = this.Param45 = this.Param46 = this.Param47 = this.Param48 = this.Param49 = this.Param50 = "не изм.";
            this.Param51 = this.Param52 = this.Param53 = this.Param54 = this.Param55 = this.Param56 = this.Param57 = this.Param58 = this.Param59 = this.Param60 = "не изм.";
            this.Param61 = this.Param62 = this.Param63 = this.Param64 = this.Param65 = this.Param66 = this.Param67 = this.Param68 = this.Param69 = this.Param70 = "не изм.";
            this.Param71 = this.Param72 = this.Param73 = this.Param74 = this.Param75 = this.Param76 = this.Param77 = this.Param78 = this.Param79 = this.Param80 = "не изм.";
            this.Param81 = this.Param82 = this.Param83 = this.Param84 = this.Param85 = this.Param86 = this.Param87 = this.Param88 = this.Param89 = this.Param90 = "не изм.";
            this.Param91 = this.Param92 = this.Param93 = this.Param94 = this.Param95 = this.Param96 = this.Param97 = this.Param98 = this.Param99 = this.Param100 = "не изм.";
            this.Param101 = this.Param102 = this.Param103 = this.Param104 = this.Param105 = this.Param106 = this.Param107 = this.Param108 = this.Param109 = this.Param110 = "не изм.";
            this.Param111 = this.Param112 = this.Param113 = this.Param114 = this.Param115 = this.Param116 = this.Param117 = this.Param118 = this.Param119 = this.Param120 = "не изм.";
            this.Param121 = this.Param122 = this.Param123 = this.Param124 = this.Param125 = this.Param126 = this.Param127 = this.Param128 = this.Param129 = this.Param130 = "не изм.";
            this.Param131 = this.Param132 = this.Param133 = this.Param134 = this.Param135 = this.Param136 = this.Param137 = this.Param138 = this.Param139 = this.Param140 = "не изм.";
            this.Param141 = this.Param142 = this.Param143 = this.Param144 = this.Param145 = this.Param146 = this.Param147 = this.Param148 = this.Param149 = this.Param150 = "не изм.";
            this.Param50 = this.dF1.ToString();
            // The three point collections are emptied, or created when null, so a series without
            // points yields an empty collection rather than null.
            if (this.ParamPoints != null)
            {
                this.ParamPoints.Clear();
            }
            else
            {
                this.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
            }
            if (this.ParamPoints2 != null)
            {
                this.ParamPoints2.Clear();
            }
            else
            {
                this.ParamPoints2 = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
            }
            if (this.ParamPoints3 != null)
            {
                this.ParamPoints3.Clear();
            }
            else
            {
                this.ParamPoints3 = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
            }
            if (this.oxypGraphCheck != null)
            {
                if (this.oxypGraphCheck.AssertGraph(0))
                {
                    try
                    {
                        // For each of the three series, all points go to its collection and the
                        // first 20 also to Param strings as X,Y pairs. With base b = 1, 51 or 101,
                        // point i goes to Param(b + 2i) and Param(b + 2i + 1); point 3 of series 2
                        // fills Param57 and Param58. Points after the twentieth appear only in the
                        // collections.
                        LineSeries ls = ((LineSeries)(this.oxypGraphCheck.GetSeries(0)));
                        {
                            if ((ls != null)
                                        && (ls.Points.Count > 0)
                                        && (this.oxypGraphCheck.AssertAxes()))
                            {
                                // A new collection replaces the one cleared above, so the result
                                // does not share the earlier instance.
                                this.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
                                for (int ii = 0; ii < ls.Points.Count; ii++)
                                {
                                    this.ParamPoints.Add(new System.Windows.Point(ls.Points[ii].X,
                                            ls.Points[ii].Y));
                                    switch (ii)
                                    {
                                        case 0:
                                            this.Param1 = ls.Points[ii].X.ToString();
                                            this.Param2 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 1:
                                            this.Param3 = ls.Points[ii].X.ToString();
                                            this.Param4 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 2:
                                            this.Param5 = ls.Points[ii].X.ToString();
                                            this.Param6 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 3:
                                            this.Param7 = ls.Points[ii].X.ToString();
                                            this.Param8 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 4:
                                            this.Param9 = ls.Points[ii].X.ToString();
                                            this.Param10 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 5:
                                            this.Param11 = ls.Points[ii].X.ToString();
                                            this.Param12 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 6:
                                            this.Param13 = ls.Points[ii].X.ToString();
                                            this.Param14 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 7:
                                            this.Param15 = ls.Points[ii].X.ToString();
                                            this.Param16 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 8:
                                            this.Param17 = ls.Points[ii].X.ToString();
                                            this.Param18 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 9:
                                            this.Param19 = ls.Points[ii].X.ToString();
                                            this.Param20 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 10:
                                            this.Param21 = ls.Points[ii].X.ToString();
                                            this.Param22 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 11:
                                            this.Param23 = ls.Points[ii].X.ToString();
                                            this.Param24 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 12:
                                            this.Param25 = ls.Points[ii].X.ToString();
                                            this.Param26 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 13:
                                            this.Param27 = ls.Points[ii].X.ToString();
                                            this.Param28 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 14:
                                            this.Param29 = ls.Points[ii].X.ToString();
                                            this.Param30 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 15:
                                            this.Param31 = ls.Points[ii].X.ToString();
                                            this.Param32 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 16:
                                            this.Param33 = ls.Points[ii].X.ToString();
                                            this.Param34 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 17:
                                            this.Param35 = ls.Points[ii].X.ToString();
                                            this.Param36 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 18:
                                            this.Param37 = ls.Points[ii].X.ToString();
                                            this.Param38 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 19:
                                            this.Param39 = ls.Points[ii].X.ToString();
                                            this.Param40 = ls.Points[ii].Y.ToString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception eeee)
                    { }
                }
            }
            // рисуем 2 график
            if (this.oxypGraphCheck != null)
            {
                // Series 2 fills ParamPoints2 and Param51–Param90 in the same way as series 1.
                if (this.oxypGraphCheck.AssertGraph(1))
                {
                    try
                    {
                        LineSeries ls = ((LineSeries)(this.oxypGraphCheck.GetSeries(1)));
                        {
                            if ((ls != null)
                                        && (ls.Points.Count > 0)
                                        && (this.oxypGraphCheck.AssertAxes()))
                            {
                                this.ParamPoints2 = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
                                for (int ii = 0; ii < ls.Points.Count; ii++)
                                {
                                    this.ParamPoints2.Add(new System.Windows.Point(ls.Points[ii].X,
                                            ls.Points[ii].Y));
                                    switch (ii)
                                    {
                                        case 0:
                                            this.Param51 = ls.Points[ii].X.ToString();
                                            this.Param52 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 1:
                                            this.Param53 = ls.Points[ii].X.ToString();
                                            this.Param54 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 2:
                                            this.Param55 = ls.Points[ii].X.ToString();
                                            this.Param56 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 3:
                                            this.Param57 = ls.Points[ii].X.ToString();
                                            this.Param58 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 4:
                                            this.Param59 = ls.Points[ii].X.ToString();
                                            this.Param60 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 5:
                                            this.Param61 = ls.Points[ii].X.ToString();
                                            this.Param62 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 6:
                                            this.Param63 = ls.Points[ii].X.ToString();
                                            this.Param64 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 7:
                                            this.Param65 = ls.Points[ii].X.ToString();
                                            this.Param66 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 8:
                                            this.Param67 = ls.Points[ii].X.ToString();
                                            this.Param68 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 9:
                                            this.Param69 = ls.Points[ii].X.ToString();
                                            this.Param70 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 10:
                                            this.Param71 = ls.Points[ii].X.ToString();
                                            this.Param72 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 11:
                                            this.Param73 = ls.Points[ii].X.ToString();
                                            this.Param74 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 12:
                                            this.Param75 = ls.Points[ii].X.ToString();
                                            this.Param76 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 13:
                                            this.Param77 = ls.Points[ii].X.ToString();
                                            this.Param78 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 14:
                                            this.Param79 = ls.Points[ii].X.ToString();
                                            this.Param80 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 15:
                                            this.Param81 = ls.Points[ii].X.ToString();
                                            this.Param82 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 16:
                                            this.Param83 = ls.Points[ii].X.ToString();
                                            this.Param84 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 17:
                                            this.Param85 = ls.Points[ii].X.ToString();
                                            this.Param86 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 18:
                                            this.Param87 = ls.Points[ii].X.ToString();
                                            this.Param88 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 19:
                                            this.Param89 = ls.Points[ii].X.ToString();
                                            this.Param90 = ls.Points[ii].Y.ToString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception eeee)
                    { }
                }
            }
            // рисуем 3 график
            if (this.oxypGraphCheck != null)
            {
                // Series 3 fills ParamPoints3 and Param101–Param140 in the same way.
                if (this.oxypGraphCheck.AssertGraph(2))
                {
                    try
                    {
                        LineSeries ls = ((LineSeries)(this.oxypGraphCheck.GetSeries(2)));
                        {
                            if ((ls != null)
                                        && (ls.Points.Count > 0)
                                        && (this.oxypGraphCheck.AssertAxes()))
                            {
                                this.ParamPoints3 = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();
                                for (int ii = 0; ii < ls.Points.Count; ii++)
                                {
                                    this.ParamPoints3.Add(new System.Windows.Point(ls.Points[ii].X,
                                            ls.Points[ii].Y));
                                    switch (ii)
                                    {
                                        case 0:
                                            this.Param101 = ls.Points[ii].X.ToString();
                                            this.Param102 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 1:
                                            this.Param103 = ls.Points[ii].X.ToString();
                                            this.Param104 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 2:
                                            this.Param105 = ls.Points[ii].X.ToString();
                                            this.Param106 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 3:
                                            this.Param107 = ls.Points[ii].X.ToString();
                                            this.Param108 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 4:
                                            this.Param109 = ls.Points[ii].X.ToString();
                                            this.Param110 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 5:
                                            this.Param111 = ls.Points[ii].X.ToString();
                                            this.Param112 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 6:
                                            this.Param113 = ls.Points[ii].X.ToString();
                                            this.Param114 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 7:
                                            this.Param115 = ls.Points[ii].X.ToString();
                                            this.Param116 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 8:
                                            this.Param117 = ls.Points[ii].X.ToString();
                                            this.Param118 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 9:
                                            this.Param119 = ls.Points[ii].X.ToString();
                                            this.Param120 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 10:
                                            this.Param121 = ls.Points[ii].X.ToString();
                                            this.Param122 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 11:
                                            this.Param123 = ls.Points[ii].X.ToString();
                                            this.Param124 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 12:
                                            this.Param125 = ls.Points[ii].X.ToString();
                                            this.Param126 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 13:
                                            this.Param127 = ls.Points[ii].X.ToString();
                                            this.Param128 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 14:
                                            this.Param129 = ls.Points[ii].X.ToString();
                                            this.Param130 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 15:
                                            this.Param131 = ls.Points[ii].X.ToString();
                                            this.Param132 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 16:
                                            this.Param133 = ls.Points[ii].X.ToString();
                                            this.Param134 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 17:
                                            this.Param135 = ls.Points[ii].X.ToString();
                                            this.Param136 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 18:
                                            this.Param137 = ls.Points[ii].X.ToString();
                                            this.Param138 = ls.Points[ii].Y.ToString();
                                            break;
                                        case 19:
                                            this.Param139 = ls.Points[ii].X.ToString();
                                            this.Param140 = ls.Points[ii].Y.ToString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception eeee)
                    { }
                }
            }
            // The base class builds the returned result from the Param values and point
            // collections set here.
            return base.GetParam();
        }
    }
}
