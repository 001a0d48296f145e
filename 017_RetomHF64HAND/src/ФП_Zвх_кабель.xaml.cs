/*
 * Drives a window that sweeps the generator from dF1 to dF2 in steps of dF. At each frequency it
 * reads the meter's RMS answer, turns it into an input impedance and plots it on one of several
 * OxyPlot series. AutoShot configures the meter and generator and starts DoФП_Zвх_кабель, a
 * watchdog thread that re-sends the frequency when no answer arrives in time. ReceiveMsg requests
 * readings, drops the first answer at each frequency, plots the second and steps on. Both share
 * volatile flags and counters; boStartФП_Zвх_кабель is set at the end of setup, so the watchdog
 * starts timing only then. Other threads compute a test sine and its FFT, and the remaining
 * methods save, load and export graphs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.Threading;
using System.Windows.Threading;



namespace RetomHF64_HAND
{
	/// <summary>
	/// Interaction logic for ФП_Zвх_кабель.xaml
	/// </summary>
	public partial class ФП_Zвх_кабель : DrvRetHF64.WindowPribor
	{
        #region инициализация и переменные

        /// <summary>
        /// Reset to now after every plotted point and at each start, so it marks when the last
        /// point was drawn. startTime_GetRMS is reset on start and by the clear button.
        /// </summary>
        DateTime startTime_GetRMS_Tek = DateTime.Now;
        DateTime startTime_GetRMS = DateTime.Now;
        
        /// <summary>
        /// One-based index of the series that receives new sweep points. AutoShot advances it in
        /// overlay mode and sets it to 1 otherwise.
        /// </summary>
        byte bNumberActiveGraph = 1;
        /// <summary>
        /// Номер проверки в списке запущенных проверок
        /// </summary>
        int iCountФП = -1;

        /// <summary>
        /// Block length for the sine and FFT work. DoCalcSin rounds it through Make2inX together
        /// with the two counts below it.
        /// </summary>
        int countBase = 65536;

        int countMaxEl_1 = 2097152;

        /// <summary>
        /// Length of arr2, the test-sine buffer: 4194304 doubles, which is 2^22 samples or 33554432
        /// bytes.
        /// </summary>
        int countMaxEl_2 = 4194304;

        /// <summary>
        /// When true, the watchdog loop in DoФП_Zвх_кабель exits and answers with message 121/180
        /// are ignored. onViewTable and the exports also run only while it is true, that is, when
        /// no sweep is active.
        /// </summary>
        private volatile bool boStopФП_Zвх_кабель = true;

        int iCount20 = 48;

        /// <summary>Признак режима 3дБ </summary>
        private bool bo3db = true;

        /// <summary>
        /// Invariant culture for all numbers written to and read from the XML graph file, so a
        /// decimal point is used whatever the system locale is.
        /// </summary>
        readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>Нажата кнопка измерителя</summary>
        private volatile bool boStart_Stop;

        /// <summary>Идёт автоматическое измерение</summary>
        private volatile bool boStart_StopФП_Zвх_кабель;

        /// <summary>
        /// Alternates between a reading that is dropped and a reading that is plotted. When it is
        /// true, the next amplitude answer only re-sends the current frequency (step 0), and the
        /// answer after that is the one that gets plotted.
        /// </summary>
        bool boFirst;
        /// <summary>
        /// Set by AutoShot at start. While it is true, ReceiveMsg sends no read requests on
        /// 111/171, so the sweep stays idle until the watchdog's first timeout of 7 s clears it and
        /// sets dFtek to dF1.
        /// </summary>
        bool boFirstPoint;

        /// <summary>Массив синусоиды для расчёта БПФ</summary>
        double[] arr2;

        /// <summary>Идёт расчёт синусоиды</summary>
        public static bool boCalcSin;

        /// <summary>Идёт расчёт БПФ</summary>
        public static bool boCalcFFT;
        #endregion

        #region Прибор и ошибки параметров

        /// <summary>Выбранный измеритель: 0 U НЧ, 1 I НЧ, 2 I ВЧ, 3 U ВЧ, 4 измеритель</summary>
        public byte iCheckPribor { get { return _iCheckPribor; } set { _iCheckPribor = value; } }
        private byte _iCheckPribor;

/// <summary>Индикация ошибки параметров</summary>
        public Visibility vErr { get { return _vErr; } set { _vErr = value; UpdateVisibleDataFrameworkElement(lbErr); } }
        /// <summary>
        /// Each vErr setter stores the value and then refreshes its own lbErr label, so a label
        /// shows or hides as soon as CheckErrorsParam assigns to it.
        /// </summary>
        private Visibility _vErr;
/// <summary>Индикация ошибки Fнач >= Fкон</summary>
        public Visibility vErr1 { get { return _vErr1; } set { _vErr1 = value; UpdateVisibleDataFrameworkElement(lbErr1); } }
        private Visibility _vErr1;
/// <summary>Индикация ошибки Fнач меньше допустимой</summary>
        public Visibility vErr2 { get { return _vErr2; } set { _vErr2 = value; UpdateVisibleDataFrameworkElement(lbErr2); } }
        private Visibility _vErr2;
/// <summary>Индикация ошибки Fнач больше допустимой</summary>
        public Visibility vErr3 { get { return _vErr3; } set { _vErr3 = value; UpdateVisibleDataFrameworkElement(lbErr3); } }
        private Visibility _vErr3;
/// <summary>Индикация ошибки Fкон меньше допустимой</summary>
        public Visibility vErr4 { get { return _vErr4; } set { _vErr4 = value; UpdateVisibleDataFrameworkElement(lbErr4); } }
        private Visibility _vErr4;
/// <summary>Индикация ошибки Fкон больше допустимой</summary>
        public Visibility vErr5 { get { return _vErr5; } set { _vErr5 = value; UpdateVisibleDataFrameworkElement(lbErr5); } }
        private Visibility _vErr5;
/// <summary>Индикация ошибки U больше допустимого</summary>
        public Visibility vErr6 { get { return _vErr6; } set { _vErr6 = value; UpdateVisibleDataFrameworkElement(lbErr6); } }
        private Visibility _vErr6;
/// <summary>Индикация ошибки U меньше допустимого</summary>
        public Visibility vErr7 { get { return _vErr7; } set { _vErr7 = value; UpdateVisibleDataFrameworkElement(lbErr7); } }
        private Visibility _vErr7;
/// <summary>Индикация ошибки шага по частоте</summary>
        public Visibility vErr8 { get { return _vErr8; } set { _vErr8 = value; UpdateVisibleDataFrameworkElement(lbErr8); } }
        private Visibility _vErr8;
/// <summary>Индикация ошибки</summary>
        public Visibility vErr9 { get { return _vErr9; } set { _vErr9 = value; UpdateVisibleDataFrameworkElement(lbErr9); } }
        private Visibility _vErr9;

        /// <summary>Проверка параметров на допустимость</summary>
        /// <returns>да, если ошибок нет</returns>
        public override bool CheckErrorsParam()
        {
            // The base check runs first, and then every limit flag is recomputed from the current
            // values. A setter therefore never leaves an old error shown.
            base.CheckErrorsParam();
            // The limits dF1min/dF1max, dF2min/dF2max and dU1min/dU1max are not declared here.
            // Each comparison sets only its own label, so several errors can show at once.
            vErr1 = dF1 >= dF2 ? Visibility.Visible : Visibility.Collapsed;
            vErr3 = dF1 > dF1max ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = dF1 < dF1min ? Visibility.Visible : Visibility.Collapsed;
            vErr5 = dF2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = dF2 < dF2min ? Visibility.Visible : Visibility.Collapsed;
            vErr6 = dU > dU1max ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = dU < dU1min ? Visibility.Visible : Visibility.Collapsed;
            // The step is flagged when it is zero or negative, or larger than the whole range.
            // Example: dF1 = 100e3, dF2 = 150e3 gives a range of 50000, so dF = 1e3 passes and dF
            // = 60e3 is flagged.
            vErr8 = Math.Abs(dF1 - dF2) < dF || dF <= 0 ? Visibility.Visible : Visibility.Collapsed;
            // vErr is the OR of all nine flags. vErr9 is only ever collapsed here, so in practice
            // vErr follows vErr1..vErr8.
            vErr = vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible
                || vErr4 == Visibility.Visible || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible
                || vErr7 == Visibility.Visible || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible
                ? Visibility.Visible : Visibility.Collapsed;
            // The constructor sets dF1, dF2, dF and dU before InitializeComponent creates
            // btnStartStop, so this guard lets those early calls go through. Afterwards, any error
            // disables the start button.
            if (btnStartStop != null) btnStartStop.IsEnabled = vErr != Visibility.Visible;
            return vErr == Visibility.Collapsed;
        }
        #endregion

        #region Генератор и измеритель

/// <summary>Начальная частота Гц</summary>
        public double dF1 { get { return _dF1_; } set { _dF1_ = value; UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); } }
        /// <summary>
        /// Setting any of dF1, dF2, dF or dU updates its text box and reruns CheckErrorsParam.
        /// Loading a file or typing a value therefore re-validates at once.
        /// </summary>
        private double _dF1_;
/// <summary>Конечная частота Гц</summary>
        public double dF2 { get { return _dF2_; } set { _dF2_ = value; UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); } }
        private double _dF2_;
/// <summary>Шаг по частоте Гц</summary>
        public double dF { get { return _dF_; } set { _dF_ = value; UpdateDataFrameworkElement(tbF); CheckErrorsParam(); } }
        private double _dF_;
/// <summary>Напряжение генератора В</summary>
        public double dU { get { return _dU_; } set { _dU_ = value; UpdateDataFrameworkElement(tbU); CheckErrorsParam(); } }
        private double _dU_;
/// <summary>Сопротивление R1 Ом</summary>
        public double dR1 { get { return _dR1_; } set { _dR1_ = value; UpdateDataFrameworkElement(tbR1); } }
        /// <summary>
        /// R1 and R2 do not take part in validation. They are only passed on to ConvertVTodB when
        /// points are drawn in dB or saved.
        /// </summary>
        private double _dR1_;
/// <summary>Сопротивление R2 Ом</summary>
        public double dR2 { get { return _dR2_; } set { _dR2_ = value; UpdateDataFrameworkElement(tbR2); } }
        private double _dR2_;
/// <summary>Напряжение АЦП2</summary>
        public double dUadc2 { get; set; }
/// <summary>Индекс времени измерения</summary>
        public int iTizm { get { return _iTizm; } set { _iTizm = value; UpdateDataFrameworkElement(cbT_Izm); } }
        private int _iTizm;
/// <summary>Индекс входного сопротивления измерителя</summary>
        public int iRin { get { return _iRin; } set { _iRin = value; UpdateDataFrameworkElement(cbRin_Izm); } }
        private int _iRin;
/// <summary>Индекс выходного сопротивления генератора 0: 600 Ом; 1: 50 Ом</summary>
        public int iRout { get { return _iRout; } set { _iRout = value; UpdateDataFrameworkElement(cbRout_Gen); } }
        private int _iRout;
/// <summary>Время измерения</summary>
        public double dTizm { get; set; }
/// <summary>Текущая частота Гц, не ниже начальной</summary>
        public double dFtek { get { return _dFtek_; } set { _dFtek_ = value < dF1 ? dF1 : value; UpdateDataFrameworkElement(tbFtek); } }
        /// <summary>
        /// The setter raises any value below dF1 to dF1. Example: with dF1 = 100e3, setting 99e3
        /// stores 100e3. Lowering dF1 later does not move an existing dFtek.
        /// </summary>
        private double _dFtek_;
/// <summary>Текущее измеренное напряжение В</summary>
        public double dAtek { get { return _dAtek_; } set { _dAtek_ = value; UpdateDataFrameworkElement(tbAtek); } }
        private double _dAtek_;
/// <summary>Текущее входное сопротивление Ом</summary>
        public double dZtek { get { return _dZtek_; } set { _dZtek_ = value; UpdateDataFrameworkElement(tbZtek); } }
        private double _dZtek_;
/// <summary>Выходное напряжение генератора В</summary>
        public double dAout { get { return _dAout_; } set { _dAout_ = value; UpdateDataFrameworkElement(tbAout); } }
        private double _dAout_;
        #endregion

        #region Пары
/// <summary>Индикация частоты полосового фильтра левая </summary>
        public double dFpolosa_Left { get { return _dFpolosa_Left; } set { _dFpolosa_Left = value; UpdateDataFrameworkElement(tbFpolosa_Left); } }
        private double _dFpolosa_Left;

/// <summary>Индикация частоты полосового фильтра правая </summary>
        public double dFpolosa_Right { get { return _dFpolosa_Right; } set { _dFpolosa_Right = value; UpdateDataFrameworkElement(tbFpolosa_Right); } }
        /// <summary>
        /// The left, right, width and centre band values use double.MinValue to mean that no band
        /// was found. The constructor and OnAnnotation set that value when fewer than two crossings
        /// exist.
        /// </summary>
        private double _dFpolosa_Right;

/// <summary>Индикация частоты полосового фильтра </summary>
        public double dFpolosa { get { return _dFpolosa_; } set { _dFpolosa_ = value; UpdateDataFrameworkElement(tbFpolosa); } }
        private double _dFpolosa_;

        private double _dFpolosa_Central;

/// <summary>Индикация частоты полосового фильтра центр</summary>
public double dFpolosa_Central { get { return _dFpolosa_Central; } set { _dFpolosa_Central = value; UpdateDataFrameworkElement(tbFpolosa_Central); } }

/// <summary>Амплитуда сигнала измеренная </summary>        
        double Ampl;

        #endregion

        #region Параметры

/// <summary>Предел измерения</summary>
        public byte iPredelU { get { return _iPredelU; } set { _iPredelU = value; onPredelU(); } }
        /// <summary>
        /// Setting the range also runs onPredelU, which syncs the Lo/Hi buttons. Any value other
        /// than 1 or 2 is turned into 2 there.
        /// </summary>
        private byte _iPredelU;

/// <summary>Задержка перед измерением </summary>
        public static double dTpause { get; set; }

/// <summary>Вывод на графиках по 3 за раз (иначе 1)</summary>
        public bool cb3Graph { get { return _cb3Graph; } set { _cb3Graph = value; UpdateDataFrameworkElement(cb_Nalogenie); } }
        /// <summary>
        /// In overlay mode each new sweep goes to the next series in turn. Otherwise every series
        /// is cleared and series 1 is used.
        /// </summary>
        private bool _cb3Graph;

/// <summary>Вывод сканирующего графика</summary>
        public bool cbGraph_Scan { get { return _cbGraph_Scan; } set { _cbGraph_Scan = value; UpdateDataFrameworkElement(cb_Scan); } }
        private bool _cbGraph_Scan = false;

/// <summary>Вывод на графиках в Ом (иначе в дБ)</summary>
        public bool cbGraph_dB_V { get { return _cbGraph_DBV; } set { _cbGraph_DBV = value; UpdateDataFrameworkElement(cb_dB_V); } }
        /// <summary>
        /// True shows the Y axis in Ohm, false in dB (see cb_dB_V_Checked and cb_dB_V_Unchecked).
        /// In dB mode, points pass through ConvertVTodB on the way in and on the way out to a file.
        /// </summary>
        private bool _cbGraph_DBV;

/// <summary>Ёмкость кабеля</summary>
        public double dС_cable { get { return _dС_cable; } set { _dС_cable = value; UpdateDataFrameworkElement(tbС_cable); } }
        private double _dС_cable;

/// <summary>ВКЛ компенсации ёмкости </summary>
        public bool cbKompensacia { get { return _cbKompensacia; } set { _cbKompensacia = value; UpdateDataFrameworkElement(cb_Kompensacia); } }
        private bool _cbKompensacia;
/// <summary>min ось X</summary>
        public double dXmin { get { return _dXmin; } set { _dXmin = value; UpdateDataFrameworkElement(minX); } }
        /// <summary>
        /// The axis-limit backing fields are static, so every instance of this window shares the
        /// same fixed X/Y limits.
        /// </summary>
        private static double _dXmin;
/// <summary>max ось X</summary>
        public double dXmax { get { return _dXmax; } set { _dXmax = value; UpdateDataFrameworkElement(maxX); } }
        private static double _dXmax;
/// <summary>min ось Y</summary>
        public double dYmin { get { return _dYmin; } set { _dYmin = value; UpdateDataFrameworkElement(minY); } }
        private static double _dYmin;
/// <summary>max ось Y</summary>
        public double dYmax { get { return _dYmax; } set { _dYmax = value; UpdateDataFrameworkElement(maxY); } }
        private static double _dYmax;

/// <summary>Использование мин оси X</summary>
        public bool cbXmin { get { return _cbXmin; } set { _cbXmin = value; UpdateDataFrameworkElement(cb_minX); } }
        private bool _cbXmin;
/// <summary>Использование мах оси X</summary>
        public bool cbXmax { get { return _cbXmax; } set { _cbXmax = value; UpdateDataFrameworkElement(cb_maxX); } }
        private bool _cbXmax;
/// <summary>Использование мин оси Y</summary>
        public bool cbYmin { get { return _cbYmin; } set { _cbYmin = value; UpdateDataFrameworkElement(cb_minY); } }
        private bool _cbYmin;
/// <summary>Использование мах оси Y</summary>
        public bool cbYmax { get { return _cbYmax; } set { _cbYmax = value; UpdateDataFrameworkElement(cb_maxY); } }
        private bool _cbYmax;

        /// <summary>
        /// View model that owns ModelФП_Zвх, the plot model whose Series, Axes and Annotations
        /// nearly all methods here read and change. It is null until the constructor assigns it.
        /// </summary>
        ViewModelФП_Zвх mm;
        #endregion

        #region создание и выход за программы и форм

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="Mediator">Синглетон</param>
        /// <param name="_iCountФП_">Номер проверки в списке запущенных проверок</param>
        public ФП_Zвх_кабель(proc_func_const.GroupMediator Mediator = null, int _iCountФП_ = -1)
        {
            // In any other program type the constructor stops here, before InitializeComponent, so
            // the window is left without controls or a plot model.
            if (proc_func_const.proc.iTypeStartProg != 6) return;

            // RTR is the key under which GetReesterData and SetReesterData remember the last graph
            // file. RTR + 1 is used for the picture file.
            RTR = 41;
            boStopФП_Zвх_кабель = true;

            iCountФП = _iCountФП_;

            iCheckPribor = 3;

            // The chained assignment collapses all ten error labels before any parameter setter
            // runs CheckErrorsParam.
            vErr9=vErr8=vErr7=vErr6=vErr5=vErr4=vErr3=vErr2=vErr1=vErr = System.Windows.Visibility.Collapsed;

            iPredelU = 2;

            cbGraph_Scan = false;
            cb3Graph = true;
            cbGraph_dB_V = true;
            cbKompensacia = false;
            // All four band values start at the double.MinValue "no band" value until a marker
            // crossing is computed.
            dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";

            // The cable capacitance and both resistances get their defaults before the frequency
            // setup. Assigning dR1 and dR2 does not trigger validation.
            dС_cable = 200;
            dR1 = 75;
            dR2 = 75;

            // This first set of generator and meter values is assigned again a few lines below.
            // Only the later values remain.
            dF1 = 20;
            dF2 = 1200000;
            dF = 10000;
            dU = 0.5;
            iTizm = 0;
            iRin = 0;
            iRout = 0; // 0: 600 ом; 1: 50 ом
            // Effective start-up sweep: 100 kHz to 150 kHz in 1 kHz steps at 1 V, with input
            // resistance index 1. Each assignment reruns CheckErrorsParam with the values set so
            // far.
            dF1 = 100e3;
            dF2 = 150e3;
            dF = 1e3;
            dU = 1;
            iTizm = 0;
            iRin = 1;
            // Replaced by AutoShot, which sets dTizm from iTizm at every start (0.1 to 2).
            dTizm = 48.0;

            dXmin = 100000;
            dXmax = 110000;
            // The axis limits are also assigned twice. The window ends up with X 0..512 and Y
            // 0..1. These values are static and shared.
            dXmin = 0;
            dXmax = 512;
            dYmin = 0;
            dYmax = 1;
            // dTpause is static. DoCalcSin also uses it as the amplitude of the first test sine.
            dTpause = 15.0;
            // Test-signal settings for DoCalcSin and DoCalcFFT: second amplitude 20, tones at 100
            // kHz and 105 kHz, band centre 100 kHz.
            _dA2 = 20; _dF1 = 100e3; _dF2 = 105e3; _dFc = 100e3;

            InitializeComponent();


            // The view model becomes the binding source, and mm keeps a typed reference to it for
            // the plotting code.
            DataContext = (mm = new ViewModelФП_Zвх());
            // sample_rate is given in kHz, so 2500 means 2.5e6 samples per second in the sine and
            // FFT maths.
            sample_rate = 2500;

            mm.ModelФП_Zвх.Subtitle = "Zвх ФП со стороны кабеля";
            mediator = Mediator;
            // Without a mediator this window never receives ReceiveMsg calls from the instrument
            // and cannot run a sweep.
            if (mediator != null)
            {
                mediator.SignOnMsg(new proc_func_const.GroupMediator.CallbackMsg(ReceiveMsg));
            }

            // Setting Maximum and Minimum to NaN lets OxyPlot auto-scale both axes. Axis 0 is the
            // Y value and axis 1 is frequency.
            if (mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
            {
                mm.ModelФП_Zвх.Axes[0].Maximum = Double.NaN;
                mm.ModelФП_Zвх.Axes[0].Minimum = Double.NaN;
                mm.ModelФП_Zвх.Axes[1].Title = "Гц";
                mm.ModelФП_Zвх.Axes[1].Maximum = Double.NaN;
                mm.ModelФП_Zвх.Axes[1].Minimum = Double.NaN;
                if (mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
                {
                    // Every Y-axis change runs ChangeYAxe, which moves the marker back into view
                    // if it has left the visible range.
                    mm.ModelФП_Zвх.Axes[0].AxisChanged += new EventHandler<OxyPlot.Axes.AxisChangedEventArgs>(ChangeYAxe);
                    // The marker label is its Y value formatted with the axis title as literal
                    // text. Example: Y = 75.5 and title "Ом" give "75.50 Ом".
                    mm.ModelФП_Zвх.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelФП_Zвх.Axes[0].Title));
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).MouseMove += new EventHandler<OxyPlot.OxyMouseEventArgs>(OnMoveLine);
                }
            }

            // Applies the unit mode without clearing the axes, because sender is null. The Y-axis
            // AbsoluteMinimum is set to 0 for Ohm or -100 for dB.
            if (cbGraph_dB_V) cb_dB_V_Checked(null, null);
            else cb_dB_V_Unchecked(null, null);
            // The view model raises PolosasChanged and AnnotationChanged. These handlers copy or
            // recompute the band readouts.
            mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);
            mm.AnnotationChanged += new EventHandler<EventArgs>(OnAnnotation);
            // Reads the measurement radio buttons into iCheckPribor, which can override the value
            // 3 set above, then relabels the range buttons.
            onIzmeritel(null, null);
        }

        private void OnPolosa(object sender, EventArgs e)
        {
            // Copies the band width from the view model's dddd value into the readout.
            if (mm != null) dFpolosa = mm.dddd;
        }

        private void OnAnnotation(object sender, EventArgs e)
        {
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Series != null && mm.ModelФП_Zвх.Series.Count > 0)
            {
                try
                {
                    // Takes the first series that has points and a non-empty title, which is the
                    // active graph named by SetTitleActiveGraph. If none matches, the last series
                    // is used.
                    OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[0];
                    for (int i = 0; i < mm.ModelФП_Zвх.Series.Count; i++)
                    {
                        ls = (OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[i];
                        if (ls.Points.Count > 0 && ls.Title != string.Empty) break;
                    }

                    if (ls.Points.Count > 0)
                    {
                        // Axis 1 is needed below for the horizontal extent of the marker line.
                        if (mm.ModelФП_Zвх.Axes.Count < 2) return;

                        // описать список точек графика
                        OxyPlot.ScreenPoint pp1 = new OxyPlot.ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        if (mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
                        {
                            // The marker becomes a segment from the X axis minimum to its maximum
                            // at the marker's Y. Data values are carried in ScreenPoint only as
                            // plain coordinate pairs.
                            OxyPlot.ScreenPoint pp21 = new OxyPlot.ScreenPoint(mm.ModelФП_Zвх.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y);
                            OxyPlot.ScreenPoint pp22 = new OxyPlot.ScreenPoint(mm.ModelФП_Zвх.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y);
                            List<OxyPlot.ScreenPoint> ltPoint = new List<OxyPlot.ScreenPoint>();
                            // Each consecutive pair of series points is tested against the marker
                            // segment. Every crossing found is collected in point order.
                            for (int i = 1; i < ls.Points.Count; i++)
                            {
                                OxyPlot.ScreenPoint pp = new OxyPlot.ScreenPoint(ls.Points[i].X, ls.Points[i].Y);
                                OxyPlot.ScreenPoint crossPoint;
                                if (proc_func_const.proc.Crossing(pp1, pp, pp21, pp22, out crossPoint)) ltPoint.Add(crossPoint);
                                pp1 = pp;
                            }

                            // The first and last crossings bound the band. Example: crossings at
                            // 102000 Hz and 108000 Hz give a width of 6000 and a centre of 105000.
                            if (ltPoint.Count > 1)
                            {
                                dFpolosa_Left = ltPoint[0].X;
                                dFpolosa_Right = ltPoint[ltPoint.Count - 1].X;
                                dFpolosa = ltPoint[ltPoint.Count - 1].X - ltPoint[0].X;
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                            }
                            else
                            {
                                // With fewer than two crossings no band exists, and all four
                                // readouts get the MinValue sentinel.
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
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
        /// Logs the marker text and marks the mouse event as handled, so OxyPlot does not process
        /// it any further.
        /// </summary>
        private void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if (mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
                Console.WriteLine("Позиция Y =  " + mm.ModelФП_Zвх.Annotations[0].Text);
            e.Handled = true;
        }

        /// <summary>
        /// Проверить что программа стартовала в данном варианте оборудования библиотеки DrvRetHF64
        /// </summary>
        /// <returns>да, если программа запустила данный вариант</returns>
        public override bool CheckProgStart()
        {
            // True only for program type 6, the same check the constructor and ReceiveMsg use.
            return proc_func_const.proc.iTypeStartProg == 6;
        }
        private void CheckPredel()
        {
        }
        #endregion

        #region проц

        /// <summary>Прием сообщений</summary>
        /// <param name="message">Номер сообщения</param>
        /// <param name="command">Команда</param>
        /// <param name="oParam1">Параметр 1</param>
        /// <param name="oParam2">Параметр 2</param>
        /// <param name="oParam3">Параметр 3</param>
        /// <param name="oParam4">Параметр 4</param>
        /// <param name="oParam5">Параметр 5</param>
        /// <param name="oParam6">Параметр 6</param>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class always sees the message first. This window then handles it only while
            // visible and in program type 6.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) return;

            if (proc_func_const.proc.iTypeStartProg != 6) return;

            // Type codes let one handler accept a raw ulong RMS value or a ready double in the
            // same parameter slot.
            TypeCode tc1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tc2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode tc3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                case 111:
                case 171:
                    // Command 77 on 111/171 triggers a read request only during an automatic
                    // sweep, with the manual meter off and the first-point wait over.
                    if (command == 77) // Readadc
                    {
                        if (this.IsVisible
                           && !boStart_Stop
                           && !boFirstPoint
                           && boStart_StopФП_Zвх_кабель)
                        {
                            // послали команду измерения
                            switch (iCheckPribor)
                            {
                                case 0:
                                case 1:
                                case 2:
                                case 3:
                                    {
                                        // Measurement choices 0..3 request from device 80, and
                                        // choice 4 requests from device 20, matching the Pribor
                                        // choice in AutoShot.
                                        SendMsg(80, 45);
                                    } break;
                                default:
                                    {
                                        SendMsg(20, 45);
                                    } break;
                            }

                            // Counts read requests, and setting the ready flag marks that the next
                            // amplitude answer belongs to this sweep.
                            ui32_MultSendGet++;
                            boФП_Zвх_кабельReadyRead_Ampl = true;
                        }
                    }
                    break;

                case 121:
                case 180:
                    if (command == 35)
                    {
                        if (this.IsVisible
                            && !boStart_Stop
                            && !boStopФП_Zвх_кабель
                            && boStart_StopФП_Zвх_кабель)
                        {
                            // Stays as the result when oParam1 is null or of another type, so that
                            // value then goes into the impedance formula.
                            double _dU_ = -101234.0;
                            if (oParam1 != null)
                            {
                                if (tc1 == System.TypeCode.UInt64)
                                {
                                    // A raw ulong becomes the square root of the value divided by
                                    // DIV_RMS_ADC1 for message 121, or by DIV_RMS_ADC2 for message
                                    // 180.
                                    _dU_ = Math.Sqrt(((ulong)oParam1) / (message == 121 ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                }
                                if (tc1 == System.TypeCode.Double)
                                {
                                    _dU_ = (double)oParam1;
                                }
                            }
                            // The displayed amplitude is updated on every answer, even one that is
                            // not plotted.
                            Dispatcher.Invoke((Action)(() =>
                               {
                                   dAtek = _dU_;
                               }));

                            // Only an answer to this window's own read request goes on. Shot
                            // clears the flag, so single-shot answers never reach the graph.
                            if (boФП_Zвх_кабельReadyRead_Ampl)
                            {
                                double dF_ = dFtek;
                                // ответ пришел
                                boФП_Zвх_кабельReadyRead_Ampl = false;

                                // записать в график эту точку
                                ui32_MultGet++;

                                // Only the first answer after a start fails this test. The else
                                // branch below then just re-sends the current frequency.
                                if (ui32_MultGet > 1)
                                {
                                    // The first answer after each frequency change is dropped.
                                    // Calling with step 0d re-sends the same frequency, and the
                                    // following answer is plotted.
                                    if (this.boFirst)
                                    {
                                        boФП_Zвх_кабельReadySend_Gen = true;

                                        // Passing 0d makes the 0x186A0 handler add a step of zero,
                                        // so the generator is told the same frequency again.
                                        ReceiveMsg(0x186A0, 24, 0d);

                                        boFirst = false;
                                        return;
                                    }

                                    // Auto-ranging on device 80: if CalcPredelAuto reports a new
                                    // range for this RMS, input 2 is restarted with it, and the
                                    // point is measured again at the same frequency.
                                    bool boRelease = false;
                                    byte bPredel = 1;
                                    /* если RMS на входе подходит к пределу то принудительно корректируем предел и запускаем повторный опрос*/
                                    if (drv != null)
                                    {
                                        DrvRetHF64.RetomHF64_Parameters par_hf64 = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                        if (par_hf64 != null)
                                        {
                                            if (par_hf64.ADC2.ParamADC.bPredel != null)
                                            {
                                                bPredel = par_hf64.ADC2.ParamADC.bPredel.Value;

                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto(80, _dU_, ref bPredel, 3, drv))
                                                {
                                                    SendMsg(10001, 1, string.Format("Zвх кабель необходимо изменить предел на {1} для Uвч {0}", _dU_, bPredel));
                                                    this.StartIn2(bPredel, 3, 0, 0, iTizm, true);

                                                    boRelease = true;
                                                }
                                            }
                                            // After a range change the reading is not plotted. The
                                            // frequency is re-sent with step 0 so the next answer
                                            // uses the new range.
                                            if (boRelease)
                                            {
                                                boФП_Zвх_кабельReadySend_Gen = true;

                                                ReceiveMsg(0x186A0, 24, 0d);
                                                return;
                                            }
                                        }
                                    }

                                    // Points are plotted from half a step below dF1 upward.
                                    // Example: dF1 = 100e3 and dF = 1e3 accept any frequency of
                                    // 99500 Hz or more.
                                    if (dF_ >= dF1 - dF / 2) // если частота меньше dF1 то пропускаем
                                    {
                                        // Impedance from a 75 Ω divider: Z = 75 / (U/Uизм − 1),
                                        // with both divisors passed through CheckZero at 1e-6.
                                        // Example: dU = 1 V and 0.5 V measured give 75 / (2 − 1) =
                                        // 75 Ω.
                                        Dispatcher.Invoke((Action)(() =>
                                            {
                                                //dZtek = 75 / (U1/Uизм - 1)
                                                double dZ = 75d / proc_func_const.proc.CheckZero(dU / proc_func_const.proc.CheckZero(_dU_, 1e-6) - 1, 1e-6);

                                                // Limits the result to 0..MAX_Z. A negative result,
                                                // for example when the measured value exceeds dU,
                                                // becomes 0.
                                                dZ = dZ < proc_func_const.Constants.MAX_Z ? (dZ > 0 ? dZ : 0) : proc_func_const.Constants.MAX_Z;
                                                dZtek = dZ;

                                                // коррекция коэф на частоту
                                                double К = 1.008;
                                                // The correction factor rises linearly from 1.008 at
                                                // 20 kHz to 1.0443 at 1.2 MHz. Example: at 610 kHz,
                                                // 1.008 + 0.0363·(590000/1180000) = 1.02615.
                                                double К_ = 1.0443;
                                                double f_tek_low_k = 20000;
                                                double f_tek_high_k = 1200000;
                                                double К_tek = 1;
                                                double Z_n = f_tek_high_k - f_tek_low_k;

                                                if (Math.Abs(Z_n) > 0.001)
                                                {
                                                    К_tek = К + (К_ - К) * (dF_ - f_tek_low_k) / Z_n;
                                                    // Falls back to a factor of 1 if extrapolation far
                                                    // below 20 kHz would make the factor negative.
                                                    if (К_tek < 0)
                                                    {
                                                        К_tek = 1;
                                                    }
                                                }

                                                double Z_n_s = dZ;
                                                dZ = dZ * К_tek;

                                                // Logs the corrected Z, the frequency, the factor
                                                // and the uncorrected Z (Z_n_s) for each point.
                                                SendMsg(10001, 1, string.Format("Zвх кабель коррекция на {1}, Z {0}, к {2}, Zн {3}", dZ, dF_, К_tek, Z_n_s));

                                                // The point goes to the active series. In dB mode
                                                // AddPointToGraphФП_Zвх_кабель converts it with
                                                // ConvertVTodB first.
                                                AddPointToGraphФП_Zвх_кабель(bNumberActiveGraph, dF_, dZ);
                                                string stSend = string.Format("на график {0}-{1}", dF_, dZ);
                                                SendMsg(10001, 1, stSend);
                                            }));


                                        Dispatcher.Invoke((Action)(() =>
                                            {
                                                // Rescales the axes after every point. Fixed limits
                                                // are applied only for the checkboxes that are
                                                // ticked.
                                                startTime_GetRMS_Tek = DateTime.Now;
                                                if (mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
                                                {
                                                    mm.ModelФП_Zвх.Axes[0].Maximum = Double.NaN;
                                                    mm.ModelФП_Zвх.Axes[0].Minimum = Double.NaN;
                                                    mm.ModelФП_Zвх.Axes[1].Maximum = Double.NaN;
                                                    mm.ModelФП_Zвх.Axes[1].Minimum = Double.NaN;
                                                }

                                                // With no fixed limit, Y follows the data extremes,
                                                // X goes back to auto, and the plot is reset to show
                                                // everything.
                                                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                                {
                                                    if (mm.ModelФП_Zвх.Axes != null)
                                                    {
                                                        mm.ModelФП_Zвх.Axes[0].Maximum = mm.ModelФП_Zвх.Axes[0].DataMaximum;
                                                        mm.ModelФП_Zвх.Axes[0].Minimum = mm.ModelФП_Zвх.Axes[0].DataMinimum;
                                                        mm.ModelФП_Zвх.Axes[1].Maximum = Double.NaN;
                                                        mm.ModelФП_Zвх.Axes[1].Minimum = Double.NaN;
                                                    }
                                                    oxypGraphФП_Zвх_кабель.ResetAllAxes();
                                                    oxypGraphФП_Zвх_кабель.RefreshPlot(true);
                                                }
                                                else
                                                {
                                                    if (mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
                                                    {
                                                        if (cbYmax) mm.ModelФП_Zвх.Axes[0].Maximum = dYmax;
                                                        if (cbYmin) mm.ModelФП_Zвх.Axes[0].Minimum = dYmin;
                                                        if (cbXmax) mm.ModelФП_Zвх.Axes[1].Maximum = dXmax;
                                                        if (cbXmin) mm.ModelФП_Zвх.Axes[1].Minimum = dXmin;
                                                    }
                                                }
                                                oxypGraphФП_Zвх_кабель.RefreshPlot(true);
                                            }));
                                    }

                                    // boFirst is false here, because its true branch returned, so
                                    // after a plotted point it becomes true and the next answer is
                                    // dropped.
                                    boFirst = !boFirst;
                                }
                                else
                                {
                                    // The first answer of a sweep only re-sends the start
                                    // frequency. The second answer takes the normal path above.
                                    boФП_Zвх_кабельReadySend_Gen = true;
                                    ReceiveMsg(0x186A0, 24, 0d);
                                    boFirst = false;
                                    return;
                                }

                                // The ready flag is set, and after 50 ms on the UI thread the
                                // handler is called with no step argument, so the generator moves
                                // on by dF.
                                boФП_Zвх_кабельReadySend_Gen = true;

                                Dispatcher.Invoke((Action)(() =>
                                    {
                                        proc_func_const.proc.ThreadSleep((double)(50));

                                        ReceiveMsg(0x186A0, 24);
                                    }));
                            }
                        }
                    }
                    break;

                case 0x186A0://100000: переход генератора на следующую частоту
                    // Frequency changes run only during an automatic sweep with the manual meter
                    // off.
                    if (command == 24
                        && this.IsVisible
                        && !boStart_Stop
                        && boStart_StopФП_Zвх_кабель)
                    {
                        Dispatcher.Invoke((Action)(() =>
                        {
                            // No oParam1 means a normal step of dF. A double argument overrides
                            // it, and 0d re-sends the current frequency.
                            double dStepF = dF;
                            if (tc1 == TypeCode.Double) dStepF = (double)oParam1;

                            boФП_Zвх_кабельReadySend_Gen = false;
                            dFtek += dStepF;
                            // Passing dF2 ends the sweep: AutoShot toggles it off. With scan mode
                            // on, a second AutoShot starts the next sweep right away.
                            if (dFtek > dF2)
                            {
                                AutoShot(null, null);
                                boStopФП_Zвх_кабель = true;
                                if (cbGraph_Scan)
                                    AutoShot(null, null);
                                return;
                            }

                            // startTime_ restarts the watchdog in DoФП_Zвх_кабель, so it waits its
                            // full 3 s for this frequency. The progress bar follows the frequency.
                            ui32_GenSend++;
                            startTime_ = System.DateTime.Now;
                            pbWork.Value = dFtek;
                            Out_U_F1_Out1(dFtek, dU, 0d);
                        }));
                    }
                    break;

                default: // неопознанное сообщение
                    break;
            }
        }

        #endregion






        /// <summary>Добавить точку в график Zвх ФП со стороны кабеля</summary>
        /// <param name="X">Координата X</param>
        /// <param name="Y">Координата Y</param>
        /// <returns>0- успех</returns>
        public int AddPointToGraphФП_Zвх_кабель(double X, double Y)
        {
            // Writes straight to series 0 without converting to dB, unlike the overload that takes
            // a graph number.
            if (AssertGraphФП_Zвх_кабель(0))
            {
                ((OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>Добавить следующую точку в график  по горизонтали в Гц</summary>
        /// <param name="Y">Координата Y</param>
        /// <returns>0- успех</returns>
        public int AddNextPointToGraphФП_Zвх_кабель(double Y)
        {
            if (AssertGraphФП_Zвх_кабель(0))
            {
                // X is the current point count, so points are spaced one unit apart: 0, 1, 2 and
                // so on.
                double X = ((OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[0]).Points.Count;
                ((OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>Очистить точки in графика n</summary>
        /// <param name="iNumGraph">Номер графика, от 1, 2... </param>
        /// <returns>0- успех</returns>
        public int ClearPointsGraphФП_Zвх_кабель(int iNumGraph)
        {
            // Graph numbers are one-based here. 0 or a number above the series count returns -1
            // and changes nothing.
            if (AssertGraphФП_Zвх_кабель(iNumGraph - 1))
            {
                ((OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[iNumGraph - 1]).Points.Clear();
                return 0;
            }
            return -1;
        }

        /// <summary>Выбрать активный график</summary>
        /// <param name="iNumGraph">Номер графика, от 1, 2... </param>
        /// <param name="stTitle">Заголовок графика</param>
        /// <returns>0- успех</returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (AssertGraphФП_Zвх_кабель(iNumGraph - 1))
            {
                // An empty title is replaced by "текущий", because an empty title marks a series
                // as inactive.
                if (stTitle == string.Empty || stTitle == "") stTitle = "текущий";
                if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Series != null)
                    for (int n = 0; n < mm.ModelФП_Zвх.Series.Count; n++)
                    {
                        // Only the chosen series keeps a title and all others get an empty one.
                        // OnAnnotation and _3dB_Click use that title to find the active graph.
                        if (AssertGraphФП_Zвх_кабель(n))
                            ((OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[n]).Title = (iNumGraph - 1) == n ? stTitle : string.Empty;
                    }
                return 0;
            }
            return -1;
        }

        /// <summary>Очистить всех графика Zвх ФП со стороны кабеля</summary>
        /// <returns>0- успех</returns>
        public int ClearPointsAllGraphФП_Zвх_кабель()
        {
            // Clears each series by its one-based number. It always returns 0, even if there is no
            // model.
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Series != null)
                for (int i = 0; i < mm.ModelФП_Zвх.Series.Count; i++)
                    ClearPointsGraphФП_Zвх_кабель(i + 1);
            return 0;
        }

        /// <summary>Добавить точку в график n  в Гц/Ом</summary>
        /// <param name="iNumGraph">Номер графика, от 1, 2... </param>
        /// <param name="F">Частота Гц</param>
        /// <param name="A">Значение</param>
        /// <returns>0- успех</returns>
        public int AddPointToGraphФП_Zвх_кабель(int iNumGraph, double F, double A)
        {
            if (AssertGraphФП_Zвх_кабель(iNumGraph - 1))
            {
                // In dB mode the value is converted with ConvertVTodB using code 6, R1, the
                // generator U and R2 before it is stored. In Ohm mode it is stored as given.
                if (!cbGraph_dB_V) A = proc_func_const.proc.ConvertVTodB(A, 6, dR1, dU, dR2);
                ((OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
                return 0;
            }
            return -1;
        }

        /// <summary>Проверка графика на существование</summary>
        /// <param name="iSeries">Номер графика, от 0, 1... </param>
        /// <returns>да, если график есть</returns>
        public bool AssertGraphФП_Zвх_кабель(int iSeries)
        {
            // A series index is valid only from 0 up to Count−1 and only when the series exists,
            // so callers can pass any integer.
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Series != null && iSeries >= 0 && mm.ModelФП_Zвх.Series.Count > iSeries && mm.ModelФП_Zвх.Series[iSeries] != null)
                return true;
            else return false;
        }

        /// <summary>Частота первого сигнала</summary>
public static double _dF1 { get; set; }

/// <summary>Амплитуда второго сигнала B</summary>
public static double _dA2 { get; set; }

        /// <summary>Частота второго сигнала</summary>
        public static double _dF2 { get; set; }

/// <summary>Центральная частота полосы полезного сигнала</summary>
        public static double _dFc { get; set; }
        /// <summary>Частота дискретизации килогерц</summary>
        public static double sample_rate { get; set; }

        /// <summary>Расчёт синусоиды</summary>
        public void DoCalcSin()
        {
            // All three lengths are rounded by Make2inX before arr2 is allocated with the second
            // one.
            countMaxEl_1 = proc_func_const.proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc_func_const.proc.Make2inX(countMaxEl_2);
            countBase = proc_func_const.proc.Make2inX(countBase);

            // A fresh buffer is allocated on every run. The local dF1 and dF2 below hide the sweep
            // properties and take the test-tone statics.
            arr2 = new double[countMaxEl_2];

            // The first tone's amplitude is taken from dTpause (15 by default). The second uses
            // _dA2 (20).
            var dA1 = dTpause;
            double dA2 = _dA2;
            double dF1 = _dF1;
            double dF2 = _dF2;
            double dFc = _dFc;

            Random ra = new Random();

            // заполняем массив
            {
                string st1;
                string st2 = st1 = "Начинаем заполнять массив синусом";
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    base.SendMsg(10001, 1, st1);
                }));

                DateTime time_now = DateTime.Now;

                string st = st2 = null;
                TimeSpan ts;
                bool bo = false;
                for (int i = 0; i < countMaxEl_2; i++)
                {
                    if (boStopCalcSin) break;
                    // The noise sign is random, and its size is below 0.1, so each sample carries
                    // noise strictly between -0.1 and 0.1.
                    double noise = (ra.NextDouble() > 0.5 ? 1 : -1) * (ra.NextDouble() / 10.0);
                    if (bo) proc_func_const.proc.ThreadSleep(1, 50);

                    ts = DateTime.Now - time_now;



                    // Sample time is i / (sample_rate·1000). Example: at 2500 kHz a 100 kHz tone
                    // repeats every 25 samples.
                    arr2[i] = dA1 * Math.Sin(2 * Math.PI * dF1 * (i / (sample_rate * 1000)))
                              + dA2 * Math.Sin(2 * Math.PI * dF2 * (i / (sample_rate * 1000)))
                             + noise;

                    // Progress is reported at a quarter, half and three quarters. For 4194304
                    // samples that is at i = 1048576, 2097152 and 3145728.
                    if (i == countMaxEl_2 / 4) st = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                    if (i == countMaxEl_2 / 2) st = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                    if (i == countMaxEl_2 / 4 * 3) st = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);
                    if (st != null)
                    {
                        st2 = st;
                        Dispatcher.BeginInvoke((Action)(() =>
                        {

                            base.SendMsg(10001, 1, st2);
                        }));

                        st = null;
                    }
                }
                if (boStopCalcSin) st = "Прервали расчёт";
                else
                {
                    ts = DateTime.Now - time_now;
                    st = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);
                }
                Dispatcher.BeginInvoke((Action)(() =>
                {

                    base.SendMsg(10001, 1, st);
                }));


            }
            // A finished run calls CalcSin, which toggles boCalcSin back to false and resets the
            // button. A stopped run leaves that to the stop click.
            if (!boStopCalcSin) CalcSin();
        }
        /// <summary>Расчёт звена </summary>
        private void CalcSin()
        {
            // Each call flips the state. The UI thread then shows either the stop or the start
            // text, and the indicator flashes while the calculation runs.
            boCalcSin = !boCalcSin;
            Dispatcher.Invoke((Action)(() =>
            {
                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));

            if (boCalcSin)
            {
                ClearPointsGraphФП_Zвх_кабель(0);
                boStopCalcSin = false;
                // The sine is computed on its own thread so the window stays responsive.
                // boStopCalcSin is checked at every sample.
                ThreadCalcSin = new System.Threading.Thread(DoCalcSin);
                ThreadCalcSin.Start();
            }
            else
            {
                // Asks the thread to stop and waits up to 100 ms for it.
                boStopCalcSin = true;
                if (ThreadCalcSin != null) ThreadCalcSin.Join(100 /*100mS*/);
            }
        }

        /// <summary>
        /// Thread and stop flag for the sine calculation. RequestStopThread also sets the stop flag
        /// and ends the thread.
        /// </summary>
        Thread ThreadCalcSin;
        volatile bool boStopCalcSin;

        Thread ThreadCalcFFT;
        volatile bool boStopCalcFFT;
        ///<summary> Расчёт БПФ звена
        /// </summary>
        public void DoCalcFFT()
        {
            {
                string st1;
                string st2 = st1 = "Начинаем расчитывать FFT";
                Dispatcher.BeginInvoke((Action)(() =>
                {

                    base.SendMsg(10001, 1, st1);
                }));


                DateTime time_now, time_job_start, time_job;
                time_now = time_job_start = time_job = DateTime.Now;

                TimeSpan ts = DateTime.Now - time_job_start;

                // The FFT works on blocks of 65536 samples.
                int chet = 65536;

                {

                    string st4, st9, st10, st11;

                    // QUTY is the length of arr2 from DoCalcSin. FFT before the sine has been
                    // computed finds arr2 null, which counts as 0 samples.
                    int QUTY = arr2 != null ? arr2.Length : 0;
                    // If the buffer length is not already a power of two, or arr2 is empty, the
                    // run stops with an error message.
                    int LL = proc_func_const.proc.Make2inX(QUTY);

                    if (LL > QUTY || QUTY == 0)
                    {
                        st2 = st1 = string.Format("Ошибочка пришло {1}, а надо {0} выборок", LL, QUTY);
                        Dispatcher.BeginInvoke((Action)(() =>
                        {

                            base.SendMsg(10001, 1, st1);
                        }));

                    }
                    else
                    {
                        st2 = st1 = string.Format("Пришло {0} выборок для обработки", QUTY);
                        Dispatcher.BeginInvoke((Action)(() =>
                        {

                            base.SendMsg(10001, 1, st1);
                        }));

                        if (!boStopCalcFFT) // прерывание по кнопке ручного режима работы
                        #region Fft calc
                        {
                            st2 = st1 = string.Format("Начинаем обработку");
                            st4 = st1;
                            Dispatcher.BeginInvoke((Action)(() =>
                            {

                                base.SendMsg(10001, 1, st4);
                            }));

                            Proc.Complex[] OutArr = new Proc.Complex[arr2.Length];
                            // Number of whole blocks. Example: 4194304 / 65536 = 64.
                            int iNumZveno = QUTY / chet;

                            // d2 and d0 are FFT bin numbers for _dFc − 16384 Hz and _dFc + 16384
                            // Hz. Example: 100 kHz at 2.5e6 samples/s gives bins 2191 and 3050.
                            int d2 = (int)((chet * ((_dFc - chet / 4.0) / (sample_rate * 1000.0))));
                            int d1 = (int)((chet * (_dFc / sample_rate)));
                            int d0 = (int)((chet * ((_dFc + chet / 4.0) / (sample_rate * 1000.0))));

                            for (int zv = 0; zv < iNumZveno; zv++)
                            {
                                time_job_start = DateTime.Now;
                                if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы
                                st2 = st1 = string.Format("Цикл {0} из {1}", zv + 1, iNumZveno);
                                string st3 = st1;
                                Dispatcher.BeginInvoke((Action)(() =>
                                {

                                    base.SendMsg(10001, 1, st3);
                                }));

                                double[] v = new double[chet];

                                #region Берём выборки
                                try
                                {
                                    // The copy exceptions are swallowed, so a failed copy leaves v
                                    // as zeros and the block is still transformed.
                                    Array.Copy(arr2, zv * chet, v, 0, chet);
                                }
                                catch (ArgumentNullException) { }
                                catch (RankException) { }
                                catch (ArrayTypeMismatchException) { }
                                catch (InvalidCastException) { }
                                catch (ArgumentOutOfRangeException) { }
                                catch (ArgumentException) { }

                                #endregion

                                if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы

                                #region FFT
                                {
                                    time_now = DateTime.Now;
                                    // Forward FFT of one 65536-sample block.
                                    var arrFFT = Proc.Fourier.FFT(v);
                                    st2 = st1 = string.Format("Сделали {0} точечное БПФ за {1} сек", chet, ts.TotalSeconds);
                                    string st6 = st1;
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {

                                        base.SendMsg(10001, 1, st6);
                                    }));

                                    if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы

                                    Proc.Complex[] vFFT = new Proc.Complex[arrFFT.Length];
                                    st2 = st1 = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", d2, d1, d0);
                                    string st8 = st1;
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {

                                        base.SendMsg(10001, 1, st8);
                                    }));

                                    // Copies bins d2..d0 into a zeroed spectrum starting at bin 1,
                                    // which moves that band down towards zero frequency. Example:
                                    // 859 bins starting at bin 2191.
                                    Array.Copy(arrFFT, d2, vFFT, 1, d0 - d2);
                                    time_now = DateTime.Now;
                                    var arrIFFT = Proc.Fourier.IFFT(vFFT);
                                    if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы

                                    for (int i = 0; i < arrIFFT.Length; i++)
                                    {
                                        if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы
                                        // The inverse transform result is divided by its length,
                                        // here 65536.
                                        arrIFFT[i].Re /= arrIFFT.Length;
                                        arrIFFT[i].Im /= arrIFFT.Length;
                                    }
                                    if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы

                                    ts = DateTime.Now - time_now;
                                    st2 = st1 = string.Format("Сделали {0} точечное ОБПФ за {1} сек", chet, ts.TotalSeconds);
                                    string st7 = st1;
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {

                                        base.SendMsg(10001, 1, st7);
                                    }));

                                    try
                                    {
                                        // Each block's time signal goes to its own place in
                                        // OutArr, at zv·65536.
                                        arrIFFT.CopyTo(OutArr, zv * chet);
                                        if (boStopCalcFFT) break; // прерывание по кнопке ручного режима работы
                                    }
                                    catch (ArgumentNullException) { }
                                    catch (ArgumentOutOfRangeException) { }
                                    catch (ArgumentException) { }
                                    catch (ArrayTypeMismatchException) { }
                                    catch (RankException) { }
                                    catch (InvalidCastException) { }
                                }
                                #endregion

                                ts = DateTime.Now - time_job_start;
                                st2 = st1 = string.Format("Цикл {0} из {1} закончен за {2} mсек", zv + 1, iNumZveno, ts.TotalMilliseconds);
                                string st5 = st1;
                                Dispatcher.BeginInvoke((Action)(() =>
                                {

                                    base.SendMsg(10001, 1, st5);
                                }));
                            }
                            #region Проредим
                            {
                                // Decimation: every (iNumZveno / 4)-th sample is kept into an
                                // array of 4·65536. With 64 blocks the step is 16, and 4194304/16
                                // = 262144 fills it exactly.
                                int iDiv = 4;
                                Proc.Complex[] OutArr2 = new Proc.Complex[chet * iDiv];
                                int oo = 0;

                                for (int i1 = 0; i1 < OutArr.Length; i1 += iNumZveno / iDiv)
                                {
                                    OutArr2[oo] = OutArr[i1];
                                    oo++;
                                }
                                #region Проредили, делаем фурье
                                if (!boStopCalcFFT) // прерывание по кнопке ручного режима работы
                                {
                                    st2 = st1 = "Проредили выборки, делаем БПФ полученого массива";
                                    st9 = st1;
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {

                                        base.SendMsg(10001, 1, st9);
                                    }));

                                    if (!boStopCalcFFT) // прерывание по кнопке ручного режима работы
                                    {
                                        time_now = DateTime.Now;
                                        // A second FFT over the decimated signal. Only the first
                                        // half of the bins is examined.
                                        var arrFFT = Proc.Fourier.FFT(OutArr2);
                                        ts = DateTime.Now - time_job_start;
                                        int LL_finmas = OutArr2.Length / 2;
                                        st2 = st1 = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", LL_finmas, ts.TotalSeconds);
                                        st10 = st1;
                                        Dispatcher.BeginInvoke((Action)(() =>
                                        {

                                            base.SendMsg(10001, 1, st10);
                                        }));


                                        // F_Step_fin2 is the frequency offset added back to each
                                        // bin to undo the shift. Example: 2.5e6·2190/131072 ≈
                                        // 41771 Hz.
                                        double F_Step_fin2 = (sample_rate * 1000 * (d2 - 1)) / LL_finmas;

                                        time_now = DateTime.Now;

                                        double max_ = -9999;
                                        double fmax = -9999;
                                        // Bins with amplitude 2|X|/N below 0.005 are skipped.
                                        for (int i = 0; i < arrFFT.Length / 2; i++)
                                        {
                                            double result1 = arrFFT[i].Re * arrFFT[i].Re + arrFFT[i].Im * arrFFT[i].Im;
                                            double result2 = 2 * Math.Sqrt(result1) / arrFFT.Length;
                                            if (!(result2 < 0.005))
                                            {
                                                // Bin frequency in the decimated signal,
                                                // (sample_rate/iNumZveno·2000)·i/N. iDiv/2 is an
                                                // integer division and gives 2.
                                                double wT_data = (sample_rate / iNumZveno * 1000.0 * 2.0) * i / arrFFT.Length;

                                                double wT_dataT = iDiv / 2 * (wT_data + F_Step_fin2);

                                                // Only frequencies within ±16384 Hz of _dFc count
                                                // towards fmax.
                                                double d = _dFc - 16384;
                                                double d2_ = _dFc + 16384;
                                                // кто попадает в данный диапазон
                                                if (!(wT_dataT < d) && !(wT_dataT > d2_))
                                                {
                                                    if (max_ < 0) fmax = wT_dataT;
                                                    if (wT_dataT > fmax) fmax = wT_dataT;
                                                }
                                            }
                                        }

                                        ts = DateTime.Now - time_job_start;
                                        st2 = st1 = string.Format("Запихнули в график данные БПФ за {0} сек", ts.TotalSeconds);
                                        st11 = st1;
                                        Dispatcher.BeginInvoke((Action)(() =>
                                        {

                                            base.SendMsg(10001, 1, st11);
                                        }));
                                    }
                                }
                                #endregion

                            }
                            #endregion


                        }
                        #endregion

                    }
                }

                ts = DateTime.Now - time_job;
                st2 = st1 = string.Format("Расчет FFT закончен за {0} сек", ts.TotalSeconds);
                string st = st1;
                Dispatcher.BeginInvoke((Action)(() =>
                {

                    base.SendMsg(10001, 1, st);
                }));

            }

            // A finished run calls CalcFFT, which toggles boCalcFFT off and resets the button.
            if (!boStopCalcFFT) CalcFFT();
        }


        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }

        private void CalcFFT()
        {
            // Same toggle pattern as CalcSin: start a new FFT thread, or set the stop flag and
            // wait up to 100 ms.
            boCalcFFT = !boCalcFFT;
            Dispatcher.Invoke((Action)(() =>
            {
                btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
                indFind_FFT.IsFlashed = boCalcFFT;
            }));

            if (boCalcFFT)
            {
                boStopCalcFFT = false;
                ThreadCalcFFT = new System.Threading.Thread(DoCalcFFT);
                ThreadCalcFFT.Start();
            }
            else
            {
                boStopCalcFFT = true;
                if (ThreadCalcFFT != null) ThreadCalcFFT.Join(100 /*100mS*/);
            }

        }

        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }

        /// <summary>
        /// Clears every series and resets the axes without touching the sweep state.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            ClearPointsAllGraphФП_Zвх_кабель();
            oxypGraphФП_Zвх_кабель.ResetAllAxes();
            oxypGraphФП_Zвх_кабель.RefreshPlot(false);
        }

        /// <summary>
        /// Установить макасштаб по минимуму и максимум
        /// </summary>
        /// <param name="sender">отправитель</param>
        /// <param name="e">параметр</param>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            // Axis 1, the frequency axis, is skipped. The other axes get limits that SetMin_Graph
            // and SetMax_Graph derive from the data extremes.
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Axes != null)
            {
                for (int i = 0; i < mm.ModelФП_Zвх.Axes.Count; i++)
                {
                    if (i != 1)
                    {
                        mm.ModelФП_Zвх.Axes[i].Minimum = proc_func_const.proc.SetMin_Graph(mm.ModelФП_Zвх.Axes[i].DataMinimum);
                        mm.ModelФП_Zвх.Axes[i].Maximum = proc_func_const.proc.SetMax_Graph(mm.ModelФП_Zвх.Axes[i].DataMaximum);
                    }
                }
            }
            oxypGraphФП_Zвх_кабель.ResetAllAxes();
            oxypGraphФП_Zвх_кабель.RefreshPlot(false);
        }

        /// <summary>Нажатие на Старт_Стоп</summary>
        /// <param name="sender">отправитель из WPF</param>
        /// <param name="e">аргументы события launch</param>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            // Manual meter toggle. boStart_Stop blocks the automatic sweep handlers in ReceiveMsg
            // while it is on.
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop; //генератор

            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;

            if (boStart_Stop) // нажата старт
            {
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    base.SendMsg(10001, 1, "Zвх со стороны кабеля  передача длинны выборки");
                }));

                ClearPointsAllGraphФП_Zвх_кабель();
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    base.SendMsg(10001, 1, "Zвх со стороны кабеля  СТАРТ RMS");
                }));


                // A zero calibration is offered only when the mediator asks for it. The meter's
                // calibration timeout is shown to the user in seconds, for example 30000 ms as 30.
                if (mediator.boMakeZero)
                {
                    if (proc_func_const.MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек",
                                "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No,
                                10000) == MessageBoxResult.Yes)
                    {
                        // Choices 0..3 use device 80 with 30 s, and choice 4 uses device 20 with
                        // 10 s.
                        long Pribor = 20;
                        uint Timeout = 10000;
                        switch (iCheckPribor)
                        {
                            case 0:
                            {
                                Pribor = 80;
                                Timeout = 30000;
                            } break;
                            case 1:
                            {
                                Pribor = 80;
                                Timeout = 30000;
                            } break;
                            case 2:
                            {
                                Pribor = 80;
                                Timeout = 30000;
                            } break;

                            case 3:
                            {
                                Pribor = 80;
                                Timeout = 30000;
                            } break;
                            case 4:
                            {
                                Pribor = 20;
                                Timeout = 10000;
                            } break;
                        }
                        SendMsg(Pribor, 55);
                        proc_func_const.MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", Timeout / 1000.0), "Внимание !!!", MessageBoxButton.OK,
                            MessageBoxImage.Information, Timeout, true);
                    }
                }
                // выбор прибора
                SendMsg(0x14, 63, 100u);
                // Configures device 0x14 in this order: range, sample count, input resistance,
                // then commands 1, 60 and 0x385.
                SendMsg(0x14, 15, iPredelU);
                // The sample count follows the time index, as in the sweep path.
                SendMsg(0x14, 56, GetQuantityVyb(iTizm));
                SendMsg(0x14, 21, (byte)iRin);
                SendMsg(0x14, 1);
                SendMsg(0x14, 60);
                {
                    SendMsg(0x14, 0x385);
                }

                // Both RMS timers restart when the manual meter starts.
                startTime_GetRMS = startTime_GetRMS_Tek = System.DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";
                // нажат стоп
                boStopФП_Zвх_кабель = true;
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    base.SendMsg(10001, 1, "Zвх со стороны кабеля  СТОП накопления и размыкаем вых реле");
                }));

                if (boStartФП_Zвх_кабель)
                {
                    AutoShot(null, null); //Пуск  проверки
                    RequestStopThread();

                }
                // Sends 2 and then 0x386 to device 0x14, then rescales the graph to its data.
                SendMsg(0x14, 2, this);
                SendMsg(0x14, 0x386);
                ___AutoMashtab__Click(null, null);
            }

            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>Число выборок для индекса времени измерения</summary>
        private static uint GetQuantityVyb(int index)
        {
            // Maps the time index to a sample count: 1→8, 2→24, 3→48, 4→96, and any other index to
            // 4. The same mapping appears inline in AutoShot.
            switch (index)
            {
                case 1: return 8;
                case 2: return 24;
                case 3: return 48;
                case 4: return 96;
                default: return 4;
            }
        }

        /// <summary>Производим разок измерения</summary>
        /// <param name="sender">отправитель из WPF</param>
        /// <param name="e">аргументы события launch</param>
        private void Shot(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                base.SendMsg(10001, 1, "Zвх со стороны кабеля  запрос на данные однократно");
            }));

            {
                // Clearing the ready flag means the answer to this single request is shown in
                // dAtek but not plotted.
                boФП_Zвх_кабельReadyRead_Ampl = false;

                SendMsg(20, 48, 1u);
            }
        }

        /// <summary>Производим измерения в автоматическом режиме/останавливаемся</summary>
        /// <param name="sender">отправитель из WPF</param>
        /// <param name="e">аргументы события launch</param>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Only one check may run at a time. If any other slot of the parent's arrboStart is
            // set, the toggle is refused with a message.
            if (wParetn != null)
            {
                MainManualWindow mmw = (MainManualWindow)wParetn;
                if (mmw.arrboStart != null)
                {
                    for (int i = 0; i < mmw.arrboStart.Length; i++)
                    {
                        if (i != iCountФП && mmw.arrboStart[i])
                        {
                            proc_func_const.MessageBoxEx.Show(string.Format("Нельзя одновременно запускать несколько проверок"), "Внимание !!!", MessageBoxButton.OK,
                                        MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                            return;
                        }
                    }
                    // Records the state this call is about to switch to in this window's slot.
                    mmw.arrboStart[iCountФП] = !boStart_StopФП_Zвх_кабель;
                }
            }
            ___Button___Shot_.IsEnabled = boStart_StopФП_Zвх_кабель; // если автомат на старте то кнопка Ш неактивна
            // Flips the automatic sweep state. All enables and titles below follow the new value.
            boStart = boStart_StopФП_Zвх_кабель = !boStart_StopФП_Zвх_кабель; //генератор

            cb_dB_V.IsEnabled = !boStart_StopФП_Zвх_кабель;
            __btn3dB.IsEnabled = !boStart_StopФП_Zвх_кабель;
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopФП_Zвх_кабель;
            // While busy, the plot model is marked with boBusy.
            if (oxypGraphФП_Zвх_кабель != null && oxypGraphФП_Zвх_кабель.Model != null) oxypGraphФП_Zвх_кабель.Model.boBusy = boStart_StopФП_Zвх_кабель;


            btnStartStop.IsChecked = boStart_StopФП_Zвх_кабель;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                base.SendMsg(10001, 1, string.Format("ФП Zвх кабель {1} {0}", DateTime.Now, boStart_StopФП_Zвх_кабель ? "СТАРТ" : "СТОП"));
                // The progress bar spans dF1..dF2, and the 0x186A0 handler moves it to dFtek.
                pbWork.Minimum = pbWork.Value = dF1;
                pbWork.Maximum = dF2;
            }));
            if (boStart_StopФП_Zвх_кабель) // нажата старт
            {
                // The watchdog clears boFirstPoint after 7 s. Until then no read requests are
                // made.
                boFirstPoint = true;
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                // Overlay mode moves on in a cycle. Example with 3 series: 1→2→3→1. Only the new
                // active series is cleared and titled.
                if (cb3Graph)
                {
                    if (bNumberActiveGraph >= mm.ModelФП_Zвх.Series.Count)
                        bNumberActiveGraph = 1;
                    else bNumberActiveGraph++;

                    ClearPointsGraphФП_Zвх_кабель(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    ClearPointsAllGraphФП_Zвх_кабель();
                    SetTitleActiveGraph(bNumberActiveGraph, "");
                }
                oxypGraphФП_Zвх_кабель.RefreshPlot(true);


                dFtek = dF1;
                dStep = 0.1;
                boStopФП_Zвх_кабель = false;


                // The watchdog thread starts before the hardware is configured. It does nothing
                // until boStartФП_Zвх_кабель is set at the end of setup.
                ThreadФП_Zвх_кабель = new Thread(DoФП_Zвх_кабель);
                ThreadФП_Zвх_кабель.Start();

                double MaxTimeSek = 5;


                DateTime startTime = DateTime.Now;
                // Busy-waits up to 5 s for the thread to report IsAlive, then warns and gives up.
                while (!ThreadФП_Zвх_кабель.IsAlive)
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds / 1000 > MaxTimeSek)
                    {
                        MessageBox.Show("Запуск процедуры измерения Zвх со стороны кабеля  не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK,
                                        MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine(": Ждём запуска thread циклич оссцил...");
                }

                // All flags and counters are reset, so the first answer after setup follows the
                // initial-answer path in ReceiveMsg.
                if (ThreadФП_Zвх_кабель.IsAlive)
                {
                    gr_parametrs.IsEnabled = false;
                    boStartФП_Zвх_кабель = false;
                    boФП_Zвх_кабельReadyRead_Ampl = false;
                    boФП_Zвх_кабельReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        base.SendMsg(10001, 1, "Zвх со стороны кабеля  СТАРТ ");
                    }));
                    // With boFirst true, the first plotted-path answer is dropped as a settling
                    // reading.
                    boFirst = true;
                    {
                        // Device 80 for measurement choices 0..3, and device 0x14 (20) for choice
                        // 4.
                        long Pribor = 0x14;
                        switch (iCheckPribor)
                        {
                            case 0:
                                {
                                    Pribor = 80;
                                }
                                break;
                            case 1:
                                {
                                    Pribor = 80;
                                }
                                break;
                            case 2:
                                {
                                    Pribor = 80;
                                }
                                break;

                            case 3:
                                {
                                    Pribor = 80;
                                }
                                break;
                            case 4:
                                {
                                    Pribor = 0x14;
                                }
                                break;
                        }

                        // The zero-calibration time shown to the user is 30 s for device 80 and 10
                        // s otherwise.
                        if (mediator.boMakeZero)
                        {
                            uint Timeout = 10000;
                            if (Pribor == 80) Timeout = 30000;
                            if (proc_func_const.MessageBoxEx.Show(string.Format("Произвести калибровку нуля?\n\nВремя калибровки ~{0} сек", Timeout / 1000.0), "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                            {
                                SendMsg(Pribor, 55);
                                proc_func_const.MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", Timeout / 1000.0), "Внимание !!!", MessageBoxButton.OK,
                                    MessageBoxImage.Information, Timeout, true);
                            }
                        }
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                        {
                            base.SendMsg(10001, 1, "Zвх со стороны кабеля  СТАРТ измерителя");
                        }));


                        // Sets the sample count and dTizm for each time index. An index outside
                        // 0..4 keeps 4 samples and the previous dTizm.
                        uint dQuantityVyb = 4;
                        switch (iTizm)
                        {
                            case 0:
                                {
                                    dQuantityVyb = 4;
                                    dTizm = 0.1;
                                    break;
                                }

                            case 1:
                                {
                                    dQuantityVyb = 8;
                                    dTizm = 0.2;
                                    break;
                                }

                            case 2:
                                {
                                    dQuantityVyb = 24;
                                    dTizm = 0.5;
                                    break;
                                }

                            case 3:
                                {
                                    dTizm = 1;
                                    dQuantityVyb = 48;
                                    break;
                                }

                            case 4:
                                {
                                    dTizm = 2;
                                    dQuantityVyb = 96;
                                    break;
                                }
                        }
                        // Device 20 gets filter 8, range, samples, input resistance and command 1.
                        // Device 80 gets filter and mode settings for each measurement choice
                        // below.
                        if (Pribor == 20)
                        {
                            SendMsg(0x14, 63, 100u);

                            byte bFilter=(byte)8;

                            SendMsg(0x14, 59, bFilter);
                            SendMsg(0x14, 15, iPredelU);
                            SendMsg(0x14, 56, dQuantityVyb);
                            SendMsg(0x14, 21, ((byte)iRin));
                            SendMsg(0x14, 1);
                        }
                        else
                        {
                            // Choices 2 and 3 use filter value 8 with filter 0, and choices 0 and
                            // 1 use 250 with filter 1.
                            switch (iCheckPribor)
                            {
                                case 2:
                                case 3:
                                    {
                                        SendMsg(80, 59, (byte)8);
                                        SendMsg(80, 58, (DrvRetHF64.Filter)0);
                                        break;
                                    }
                                case 0:
                                case 1:
                                    {
                                        SendMsg(80, 59, (byte)250);
                                        SendMsg(80, 58, (DrvRetHF64.Filter)(1));
                                        break;
                                    }
                            }
                            SendMsg(80, 1, iCheckPribor, iPredelU, (DrvRetHF64.Pribor_ADC2_AC_DC)0);
                            SendMsg(80, 56, dQuantityVyb);
                        }

                        // Commands common to both devices: 0x386, enable DRQ, request state.
                        // Command 52 always goes to device 0x14.
                        SendMsg(Pribor, 0x386);
                        SendMsg(Pribor, 61); // включить DRQ
                        SendMsg(Pribor, 67, ((byte)0)); // запрос состояния
                        SendMsg(0x14, 52);

                        startTime_GetRMS = startTime_GetRMS_Tek = System.DateTime.Now;
                    }


                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        base.SendMsg(10001, 1, "Zвх со стороны кабеля  СТАРТ generator");
                    }));
                    {
                        // The output resistance index is sent shifted by one (0→1, 1→2). After
                        // command 1, the frequency and voltage are sent a second time.
                        SendMsg(0x0a, 0x1d, ((byte)(iRout + 1)));
                        SendMsg(0x0a, 0x1e, 0);
                        SendMsg(0x0a, 0x16, dFtek);
                        SendMsg(0x0a, 0x18, dU);
                        dAout = dU;

                        SendMsg(0x0a, 0x1);

                        SendMsg(0x0a, 0x16, dFtek);
                        SendMsg(0x0a, 0x18, dU);

                        // Sets the counters and ready flags for the first answer.
                        ui32_GenSend = 1;
                        ui32_MultSendGet = 0;
                        dFtek -= dF;
                        boФП_Zвх_кабельReadySend_Gen = true;
                        boФП_Zвх_кабельReadyRead_Ampl = false;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                        {
                            base.SendMsg(10001, 1, "Zвх со стороны кабеля начинаем ");
                        }));
                        // Set last, so the watchdog starts timing the first point (7 s) only after
                        // all configuration has been sent.
                        boStartФП_Zвх_кабель = true;
                    }
                }
                else
                {
                    // If the thread never came alive, the flags are set back and AutoShot is
                    // called again, which toggles the sweep back to stopped.
                    boStartФП_Zвх_кабель = false;
                    boStopФП_Zвх_кабель = true; //П1
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        base.SendMsg(10001, 1, "Zвх со стороны кабеля опрос не запустился");
                    }));
                    AutoShot(null, null);
                }
            }
            else
            {
                // Stop path: boFirst is set back, the generator (device 10) and the active meter
                // get command 2, and the threads are stopped.
                boFirst = true;
                ___Button___Старт_.Content = "Старт";
                {
                    SendMsg(10, 2);
                    SendMsg(iCheckPribor == 4 ? 20 : 80, 2);
                }

                boФП_Zвх_кабельReadyRead_Ampl = false;

                gr_parametrs.IsEnabled = true;
                boStartФП_Zвх_кабель = false;
                boStopФП_Zвх_кабель = true; //П1
                // RequestStopThread also ends any sine or FFT thread.
                RequestStopThread();
                ___AutoMashtab__Click(null, null);
            }
        }

        /// <summary>Событие Нажатие на кнопки выбора предела</summary>
        private void onPredelU()
        {
            // Clears both range buttons and checks the one matching iPredelU. Any other value is
            // forced to 2, which re-enters this method once with case 2.
            if (winФП_Zвх_кабель != null)
            {
                if (winФП_Zвх_кабель.LoPredel.IsChecked != null) winФП_Zвх_кабель.LoPredel.IsChecked = false;
                if (winФП_Zвх_кабель.HiPredel.IsChecked != null) winФП_Zвх_кабель.HiPredel.IsChecked = false;
                switch (iPredelU)
                {
                    case 1:
                        {
                            if (winФП_Zвх_кабель.LoPredel.IsChecked != null) winФП_Zвх_кабель.LoPredel.IsChecked = true;
                        }
                        break;

                    case 2:
                        {
                            if (winФП_Zвх_кабель.HiPredel.IsChecked != null) winФП_Zвх_кабель.HiPredel.IsChecked = true;
                        }
                        break;

                    default:
                        {
                            winФП_Zвх_кабель.HiPredel.IsChecked = true;
                            iPredelU = 2;
                        }
                        break;
                }
            }
        }

        /// <summary>Событие Нажатие на Lo Hi</summary>
        /// <param name="sender">отправитель</param>
        /// <param name="e">аргумент</param>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            // Lo gives range 1, and Hi or neither checked gives range 2.
            if (winФП_Zвх_кабель.LoPredel.IsChecked != null && winФП_Zвх_кабель.LoPredel.IsChecked.Value)
            {
                iPredelU = 1;
                return;
            }
            if (winФП_Zвх_кабель.HiPredel.IsChecked != null && winФП_Zвх_кабель.HiPredel.IsChecked.Value)
            {
                iPredelU = 2;
                return;
            }
            iPredelU = 2;
        }

        /// <summary>Событие нажатие выбора входного сопротивления</summary>
        /// <param name="sender">отправитель</param>
        /// <param name="e">аргумент</param>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int index = cb.SelectedIndex;
                // The combo index is stored unchanged as iRin. It is sent as notice 121 to the other
                // input-1 windows and to the meter (0x14) only while the manual meter is on.
                iRin = (byte)index;
                if (boStart_Stop)
                {
                    SendMsg(121, 21, (byte)iRin);
                    SendMsg(0x14, 21, (byte)iRin);
                }
            }
        }

        /// <summary>
        /// startTime_ is the watchdog's reference time. ReceiveMsg and DoФП_Zвх_кабель both reset
        /// it whenever a frequency is sent.
        /// </summary>
        DateTime startTime_;
        bool boStartФП_Zвх_кабель = false;
        Thread ThreadФП_Zвх_кабель;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;

        /// <summary>
        /// ReadyRead_Ampl marks an outstanding read request. ReadySend_Gen is set true when the
        /// generator may take the next frequency. Both are volatile because the watchdog thread
        /// reads them.
        /// </summary>
        private volatile bool boФП_Zвх_кабельReadyRead_Ampl;
        private volatile bool boФП_Zвх_кабельReadySend_Gen;
        double dStep;
        bool boLoad;
        /// <summary>Процедура цикла в отдельном потоке</summary>
        public void DoФП_Zвх_кабель()
        {
            // Timeouts in seconds: 3 s per point normally, and 7 s for the first point after a
            // start.
            double dTimeWaitPoint = 3.0;
            double dTimeWaitPointFirst = 7.0;
            startTime_ = System.DateTime.Now;
            while (!boStopФП_Zвх_кабель)
            {
                // Before setup finishes, the timer is kept fresh, so waiting time for setup is not
                // counted.
                if (!boStartФП_Zвх_кабель)
                {
                    startTime_ = System.DateTime.Now;
                    proc_func_const.proc.ThreadSleep(20);
                    continue;
                }

                TimeSpan ts = System.DateTime.Now - startTime_;

                // Example: at 3.5 s without a reset of startTime_, a normal point times out, while
                // the first point still waits until 7 s.
                if (((ts.TotalMilliseconds / 1000 > dTimeWaitPoint) && !boFirstPoint) || (boFirstPoint && (ts.TotalMilliseconds / 1000 > dTimeWaitPointFirst)))
                {
                    // A timeout cancels the outstanding read and allows a new frequency to be
                    // sent.
                    boФП_Zвх_кабельReadySend_Gen = true;
                    boФП_Zвх_кабельReadyRead_Ampl = false;
                    if (boFirstPoint) base.SendMsg(10001, 1, String.Format("Начинаем измерять Zвх"));
                    else base.SendMsg(10001, 1, String.Format("прошло {0} сек ожидания, надо переснимать", dTimeWaitPoint));

                    if (!boФП_Zвх_кабельReadySend_Gen)
                    {
                        proc_func_const.proc.ThreadSleep(40);
                        continue;
                    }

                    if (boФП_Zвх_кабельReadyRead_Ampl) continue;

                    // Frequency changes run on the UI thread, because they touch bound properties
                    // and call AutoShot.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        boФП_Zвх_кабельReadySend_Gen = false;

                        // The first timeout starts the sweep at dF1 and ends the first-point wait.
                        // Any later timeout skips the current point and moves on by dF.
                        if (boFirstPoint)
                        {
                            SendMsg(10001, 1, String.Format("Первая точка {0}", dFtek));
                            boFirstPoint = false;
                            dFtek = dF1;
                        }
                        else
                        {
                            SendMsg(10001, 1, String.Format("пропуск точки {0}", dFtek));

                            dFtek += dF;

                        }

                        // Skipping past dF2 ends the sweep the same way as the 0x186A0 handler
                        // does.
                        if (dFtek > dF2)
                        {
                            AutoShot(null, null);
                            boStopФП_Zвх_кабель = true;
                            if (cbGraph_Scan)
                                AutoShot(null, null);
                            return;
                        }

                        startTime_ = System.DateTime.Now;
                        // The watchdog sets the frequency and voltage with device-10 commands 22
                        // and 24, which differ from the Out_U_F1_Out1 path in ReceiveMsg.
                        SendMsg(10, 22, dFtek);
                        SendMsg(10, 24, dU);
                        ui32_GenSend++;

                        startTime_ = System.DateTime.Now;
                    }));
                }

            }
        }

        /// <summary>
        /// Остановить опрос ФП
        /// </summary>
        protected void RequestStopThread()
        {
            // Sets every stop flag, gives each thread 100 ms to finish, then calls Abort and drops
            // the reference.
            boStopФП_Zвх_кабель = true;
            if (ThreadФП_Zвх_кабель != null)
            {
                ThreadФП_Zвх_кабель.Join(100);
                ThreadФП_Zвх_кабель.Abort();
            }
            ThreadФП_Zвх_кабель = null;
            boStopCalcSin = boStopCalcFFT = true;
            if (ThreadCalcSin != null)
            {
                ThreadCalcSin.Join(100);
                ThreadCalcSin.Abort();
            }
            ThreadCalcSin = null;
            if (ThreadCalcFFT != null)
            {
                ThreadCalcFFT.Join(100);
                ThreadCalcFFT.Abort();
            }
            ThreadCalcFFT = null;
        }

        /// <summary>
        /// Остановить все поточные проверки
        /// Вызывается однократно в момент закрытия проверок
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Called once when the checks close. It stops all threads of this window.
            RequestStopThread();
        }

        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // First returns all limits to auto (NaN), then applies only the ticked fixed limits.
            // Axis 0 is Y and axis 1 is X.
            if (mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
            {
                mm.ModelФП_Zвх.Axes[0].Maximum = Double.NaN;
                mm.ModelФП_Zвх.Axes[0].Minimum = Double.NaN;
                mm.ModelФП_Zвх.Axes[1].Maximum = Double.NaN;
                mm.ModelФП_Zвх.Axes[1].Minimum = Double.NaN;
            }
            oxypGraphФП_Zвх_кабель.ResetAllAxes();

            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphФП_Zвх_кабель.ResetAllAxes();
            }
            else
            {
                if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
                {
                    if (cbYmax) mm.ModelФП_Zвх.Axes[0].Maximum = dYmax;
                    if (cbYmin) mm.ModelФП_Zвх.Axes[0].Minimum = dYmin;
                    if (cbXmax) mm.ModelФП_Zвх.Axes[1].Maximum = dXmax;
                    if (cbXmin) mm.ModelФП_Zвх.Axes[1].Minimum = dXmin;
                }
            }
            oxypGraphФП_Zвх_кабель.RefreshPlot(true);
        }

        /// <summary>Событие нажатие выбора выходного сопротивления генератора</summary>
        /// <param name="sender">отправитель</param>
        /// <param name="e">аргумент</param>
        private void onRout(object sender, SelectionChangedEventArgs e)
        {
            // The output resistance index goes to the generator shifted by one (0→1, 1→2), but
            // only while the manual meter is on.
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int index = cb.SelectedIndex;
                iRout = (byte)index;
                if (boStart_Stop)
                {
                    SendMsg(0x0a, 0x1d, ((byte)(iRout + 1)));
                }
            }
        }

        /// <summary>
        /// Sets the Y title and refreshes the marker label with it. bo is false when the call comes
        /// from code, which skips the axis reset.
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
            {
                mm.ModelФП_Zвх.Axes[0].Title = stTitleY != null ? stTitleY : string.Empty;

                if (mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
                {
                    mm.ModelФП_Zвх.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelФП_Zвх.Axes[0].Title));
                }

            }
            // boLoad is true only during AfterLoadXmlFileGraph, so switching units clears all
            // graphs except when a file has just been loaded.
            if (!boLoad) ClearPointsAllGraphФП_Zвх_кабель();
            if (oxypGraphФП_Zвх_кабель != null && bo)
            {
                oxypGraphФП_Zвх_кабель.ResetAllAxes();
                oxypGraphФП_Zвх_кабель.RefreshPlot(false);
            }
        }

        /// <summary>
        /// Ohm mode: the Y axis cannot go below 0.
        /// </summary>
        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            string st = "В";

            st = "Ом";

            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
            {
                mm.ModelФП_Zвх.Axes[0].AbsoluteMinimum = 0;
            }

            Axe_dB_V_Title(st, sender != null);
        }

        /// <summary>
        /// dB mode: the Y axis cannot go below -100.
        /// </summary>
        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            string st = "дБ";
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
            {
                mm.ModelФП_Zвх.Axes[0].AbsoluteMinimum = -100;
            }

            Axe_dB_V_Title(st, sender != null);
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            // The report button opens the same table view as onViewTable.
            onViewTable(null, null);

        }

        private void ChangeYAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
            {
                // If the marker leaves the visible Y range, it is moved to the middle. Example:
                // range 0..200 puts it at 100.
                if (((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y > mm.ModelФП_Zвх.Axes[0].ActualMaximum
                    || ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y < mm.ModelФП_Zвх.Axes[0].ActualMinimum)
                {
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y = (mm.ModelФП_Zвх.Axes[0].ActualMaximum + mm.ModelФП_Zвх.Axes[0].ActualMinimum) / 2;
                    mm.ModelФП_Zвх.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelФП_Zвх.Axes[0].Title));
                }
            }
        }

        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            // Alternates between a marker 3 below the maximum and 3 above the minimum. bo3db
            // starts true, so the first click uses the minimum.
            bo3db = !bo3db;
            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Series != null && mm.ModelФП_Zвх.Series.Count > 0)
            {
                try
                {
                    double max = 0;
                    double _min = 0;
                    OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[0];
                    foreach (var t in mm.ModelФП_Zвх.Series)
                    {
                        ls = (OxyPlot.Series.LineSeries)t;
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }
                    if (ls.Points.Count > 0)
                    {
                        if (mm.ModelФП_Zвх.Axes.Count < 2) return;

                        // The maximum and minimum are taken over the active series found by the
                        // same title rule as in OnAnnotation.
                        _min = max = ls.Points[0].Y;

                        for (int i = 1; i < ls.Points.Count; i++)
                        {
                            if (ls.Points[i].Y >= max)
                            {
                                max = ls.Points[i].Y;
                            }
                            if (ls.Points[i].Y <= _min)
                            {
                                _min = ls.Points[i].Y;
                            }
                        }

                        double y = 0;
                        // In dB mode the 3 is added or subtracted directly. In Ohm mode the value
                        // passes through ConvertVTodB with code 6, is shifted by 3, and is passed
                        // through it again with code 106.
                        if (bo3db)
                        {
                            if (cbGraph_dB_V)
                            {
                                y = proc_func_const.proc.ConvertVTodB(proc_func_const.proc.ConvertVTodB(max, 6, dR1, dU, dR2) - 3, 106, dR1, dU, dR2);
                            }
                            else
                            {
                                y = max - 3;
                            }
                        }
                        else
                        {
                            if (cbGraph_dB_V)
                            {
                                y = proc_func_const.proc.ConvertVTodB(proc_func_const.proc.ConvertVTodB(_min, 6, dR1, dU, dR2) + 3, 106, dR1, dU, dR2);
                            }
                            else
                            {
                                y = _min + 3;
                            }
                        }

                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y = y;

                        mm.ModelФП_Zвх.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelФП_Zвх.Axes[0].Title));
                        // After the marker moves, the band readouts are recomputed from its new
                        // crossings and the plot is redrawn.
                        OnAnnotation(null, null);
                        oxypGraphФП_Zвх_кабель.RefreshPlot(false);

                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Загрузить параметры и данные графика из файла</summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is Personal plus MainDir with doubled backslashes collapsed. A
            // remembered path under RTR replaces both the name and the folder.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            path = path.Replace(@"\\", @"\");

            string file = "RETOM_HF64_graph." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_ФП_Zвх_кабель;
            var drv2 = proc_func_const.proc.GetReesterData((byte)RTR);

            string args_ = drv2 == null ? string.Empty : (string)drv2;
            if (!string.IsNullOrEmpty(args_))
            {
                string st = proc_func_const.proc.GetFileName(args_);
                if (!string.IsNullOrEmpty(st)) file = st;

                string st2 = proc_func_const.proc.GetDirectoryName(args_);
                if (!string.IsNullOrEmpty(st2)) path = st2;
            }
            System.Windows.Forms.OpenFileDialog of = new System.Windows.Forms.OpenFileDialog();
            of.DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_ФП_Zвх_кабель;
            of.Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_ФП_Zвх, RetomHF64_HAND.Properties.Resources.strFilter_Ext_ФП_Zвх_кабель);
            of.FileName = file;
            of.InitialDirectory = path;
            if (of.ShowDialog() == System.Windows.Forms.DialogResult.OK && of.FileName != "")
            {
                {
                    proc_func_const.proc.SetReesterData((byte)RTR, of.FileName);
                    // boLoadRestore false means a full load: graph data and the check number and
                    // date are read as well.
                    boLoadRestore = false;
                    LoadXmlFileGraph(of.FileName);

                    AfterLoadXmlFileGraph();
                }
            }
        }


        /// <summary>
        /// Дополнительно выполняемые действия после загрузки графика
        /// </summary>
        /// <returns>true - ок</returns>
        public override bool AfterLoadXmlFileGraph()
        {
            // boLoad stays true while onSetIzmeritel runs, so its unit re-apply does not clear the
            // points just loaded.
            base.AfterLoadXmlFileGraph();

            OnAnnotation(null, null);
            boLoad = true;
            onSetIzmeritel();
            boLoad = false;

            // The axes are returned to auto, and then the fixed limits read from the file are
            // applied.
            if (mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
            {
                mm.ModelФП_Zвх.Axes[0].Maximum = Double.NaN;
                mm.ModelФП_Zвх.Axes[0].Minimum = Double.NaN;
                mm.ModelФП_Zвх.Axes[1].Maximum = Double.NaN;
                mm.ModelФП_Zвх.Axes[1].Minimum = Double.NaN;
            }

            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphФП_Zвх_кабель.ResetAllAxes();
            }
            else
            {
                if (mm.ModelФП_Zвх.Axes != null && mm.ModelФП_Zвх.Axes.Count > 1)
                {
                    if (cbYmax) mm.ModelФП_Zвх.Axes[0].Maximum = dYmax;
                    if (cbYmin) mm.ModelФП_Zвх.Axes[0].Minimum = dYmin;
                    if (cbXmax) mm.ModelФП_Zвх.Axes[1].Maximum = dXmax;
                    if (cbXmin) mm.ModelФП_Zвх.Axes[1].Minimum = dXmin;
                }
            }

            oxypGraphФП_Zвх_кабель.RefreshPlot(true);

            return true;
        }

        /// <summary>Сохранить параметры и данные графика в файл</summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // The default file name includes day, month and year without zero padding. The chosen
            // path is remembered under RTR.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            path = path.Replace(@"\\", @"\");

            var drv2 = proc_func_const.proc.GetReesterData((byte)RTR);

            string args_ = drv2 == null ? string.Empty : (string)drv2;
            if (!string.IsNullOrEmpty(args_))
            {
                string st2 = proc_func_const.proc.GetDirectoryName(args_);
                if (!string.IsNullOrEmpty(st2)) path = st2;
            }
            proc_func_const.proc.CheckCreateDirectory(path);
            DateTime timenow = DateTime.Now;
            int year = timenow.Year;
            int month = timenow.Month;
            int day = timenow.Day;

            System.Windows.Forms.SaveFileDialog of = new System.Windows.Forms.SaveFileDialog();
            of.DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_ФП_Zвх_кабель;
            of.Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_ФП_Zвх, RetomHF64_HAND.Properties.Resources.strFilter_Ext_ФП_Zвх_кабель);
            of.FileName = "RETOM_HF64_graph_" + day.ToString() + "." + month.ToString() + "." + year.ToString() + "." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_ФП_Zвх_кабель;

            of.InitialDirectory = path;

            if (of.ShowDialog() == System.Windows.Forms.DialogResult.OK && of.FileName != "")
            {
                proc_func_const.proc.SetReesterData((byte)RTR, of.FileName);
                boLoadRestore = false;
                SaveXmlFileGraph(of.FileName);
            }
        }

        /// <summary>
        /// Сохранить график в файл
        /// </summary>
        /// <param name="xmlfile">имя</param>
        /// <returns>да удалось</returns>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Writes Info, then the base parameters, then the window settings, generator, meter,
            // R1/R2, and finally the points of every series.
            if (string.IsNullOrEmpty(xmlfile)) return false;

            bool bReturn = true;
            try
            {
                System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
                xtw.Formatting = System.Xml.Formatting.Indented;
                xtw.WriteStartDocument();
                xtw.WriteStartElement("RETOM-HF64");
                {
                    xtw.WriteStartElement("Info");
                    {
                        xtw.WriteAttributeString("DateTime", System.Xml.XmlConvert.ToString(System.DateTime.Now, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
                        xtw.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    }
                    xtw.WriteEndElement();
                    // Adds the base class's instrument parameters between Info and Parametrs.
                    base.WriteParametrs_RETOM(xtw);

                    xtw.WriteStartElement("Parametrs");
                    {
                        xtw.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));
                        xtw.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                        
                        xtw.WriteAttributeString("Graph_Kompensacia", cbKompensacia.ToString(Ci));
                        xtw.WriteAttributeString("Graph_Kompensacia_Value", dС_cable.ToString(Ci));

                        xtw.WriteStartElement("Window_Graph_MinX");
                        {
                            xtw.WriteAttributeString("Value", dXmin.ToString(Ci));
                            xtw.WriteAttributeString("Used", cbXmin.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteStartElement("Window_Graph_MinY");
                        {
                            xtw.WriteAttributeString("Value", dYmin.ToString(Ci));
                            xtw.WriteAttributeString("Used", cbYmin.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteStartElement("Window_Graph_MaxX");
                        {
                            xtw.WriteAttributeString("Value", dXmax.ToString(Ci));
                            xtw.WriteAttributeString("Used", cbXmax.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteStartElement("Window_Graph_MaxY");
                        {
                            xtw.WriteAttributeString("Value", dYmax.ToString(Ci));
                            xtw.WriteAttributeString("Used", cbYmax.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteComment(@"Пара приборов");
                        xtw.WriteStartElement("Pribors");
                        {
                            xtw.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteComment(@"Данные генератора");
                        xtw.WriteStartElement("Generator");
                        {
                            xtw.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                            xtw.WriteAttributeString("F1", dF1.ToString(Ci));
                            xtw.WriteAttributeString("F2", dF2.ToString(Ci));
                            xtw.WriteAttributeString("Fstep", dF.ToString(Ci));
                            xtw.WriteAttributeString("U", dU.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteComment(@"Данные измерителя");
                        xtw.WriteStartElement("Izmeritel");
                        {
                            xtw.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                            xtw.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                            xtw.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                        xtw.WriteComment(@"Данные для расчёта затухания");
                        xtw.WriteStartElement("Zatuh");
                        {
                            xtw.WriteAttributeString("R1", dR1.ToString(Ci));
                            xtw.WriteAttributeString("R2", dR2.ToString(Ci));
                        }
                        xtw.WriteEndElement();
                    }
                    xtw.WriteEndElement();
                    xtw.WriteComment(@"Данные графиков");
                    xtw.WriteStartElement("Data_Graph_ФП_Zвх_кабель");
                    {
                        // With boLoadRestore set, only the settings are written. The data element
                        // is then left empty.
                        if (!boLoadRestore)
                        {
                            if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Series != null && mm.ModelФП_Zвх.Series.Count > 0)
                            {
                                try
                                {
                                    if (mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
                                        xtw.WriteAttributeString("Marker_Horizontal_1", ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y.ToString(Ci));

                                    xtw.WriteAttributeString("Count_Graph", mm.ModelФП_Zвх.Series.Count.ToString(Ci));

                                    for (int i = 0; i < mm.ModelФП_Zвх.Series.Count; i++)
                                    {
                                        xtw.WriteComment(@"Данные " + i.ToString(Ci) + @" графика");
                                        xtw.WriteStartElement("Data_Graph");
                                        {
                                            OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[i];

                                            xtw.WriteAttributeString("N", i.ToString(Ci));
                                            xtw.WriteAttributeString("Count_Points", ls.Points.Count.ToString(Ci));
                                            xtw.WriteAttributeString("Title", ls.Title);
                                            if (ls.Points.Count > 0 && mm.ModelФП_Zвх.Axes.Count > 1)
                                            {
                                                for (int j = 0; j < ls.Points.Count; j++)
                                                {
                                                    xtw.WriteStartElement("Point");
                                                    {
                                                        xtw.WriteAttributeString("GR", i.ToString(Ci));
                                                        xtw.WriteAttributeString("N", j.ToString(Ci));
                                                        xtw.WriteAttributeString("X", ls.Points[j].X.ToString(Ci));
                                                        double val = ls.Points[j].Y;
                                                        // Load re-applies code 6 through
                                                        // AddPointToGraphФП_Zвх_кабель in dB mode, so dB
                                                        // values are written through ConvertVTodB with code
                                                        // 106.
                                                        if (!cbGraph_dB_V)
                                                            val = proc_func_const.proc.ConvertVTodB(val, 106, dR1, dU, dR2);
                                                        xtw.WriteAttributeString("Y", val.ToString(Ci));
                                                    }
                                                    xtw.WriteEndElement();
                                                }
                                            }
                                        }
                                        xtw.WriteEndElement();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                bReturn = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK,
                                         MessageBoxImage.Error);
            }

            return bReturn;
        }


        /// <summary>
        /// Загрузить значения из файла графика
        /// </summary>
        /// <param name="xmlfile">путь к файлу параметров</param>
        /// <returns>да удалось</returns>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Reads elements in order. Each attribute is applied only when it parses, so a missing
            // or bad value keeps the current setting.
            if (string.IsNullOrEmpty(xmlfile)) return false;
            if (!System.IO.File.Exists(xmlfile)) return false;
            bool bReturn = true;
            try
            {
                double xx; int ii;
                bool bb = false;
                System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(xmlfile);
                // DTDs are ignored and no resolver is set, so the reader fetches nothing external
                // while parsing.
                xtr.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                xtr.XmlResolver = null;
                while (!xtr.EOF)
                {
                    xtr.Read();

                    if (xtr.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (xtr.Name)
                        {
                            case "Info":
                            {
                                string st = xtr.GetAttribute("SoftwareVersion");
                                // A different assembly version only prompts the user. Answering No
                                // closes the file and returns false.
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != st)
                                    if (proc_func_const.MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                    {
                                        xtr.Close();
                                        return false;
                                    }
                            }
                            break;
                                case "Parametrs":
                            {
                                bb = false;
                                // Switching units here clears all graphs, which is harmless
                                // because the data section comes later in the file.
                                if (bool.TryParse(xtr.GetAttribute("Type_Graph"), out bb))
                                {
                                    cbGraph_dB_V = bb;
                                    if (cbGraph_dB_V)
                                        cb_dB_V_Checked(null, null);
                                    else cb_dB_V_Unchecked(null, null);
                                }
                                bb = false;
                                if (bool.TryParse(xtr.GetAttribute("Graph_Nalogenie"), out bb))
                                    cb3Graph = bb;
                                if (bool.TryParse(xtr.GetAttribute("Graph_Kompensacia"), out bb))
                                    cbKompensacia = bb;
                                if (double.TryParse(xtr.GetAttribute("Graph_Kompensacia_Value"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dС_cable = xx;
                                // The check number and date are taken only on a full load.
                                if (!boLoadRestore)
                                {
                                    if (int.TryParse(xtr.GetAttribute("NumberRetomProv"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                        NumberRetomProv = ii;

                                    DateTime dateTimeCurrent;
                                    if (DateTime.TryParse(xtr.GetAttribute("DateTimeProv"), Ci,
                                            System.Globalization.DateTimeStyles.None, out dateTimeCurrent))
                                        DateTimeProv = dateTimeCurrent;
                                }
                                break;
                            }
                                case "Window_Graph_MinX":
                                if (double.TryParse(xtr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dXmin = xx;
                                bb = false;
                                if (bool.TryParse(xtr.GetAttribute("Used"), out bb))
                                    cbXmin = bb;
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(xtr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dYmin = xx;
                                bb = false;
                                if (bool.TryParse(xtr.GetAttribute("Used"), out bb))
                                    cbYmin = bb;
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(xtr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dXmax = xx;
                                bb = false;
                                if (bool.TryParse(xtr.GetAttribute("Used"), out bb))
                                    cbXmax = bb;
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(xtr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dYmax = xx;
                                bb = false;
                                if (bool.TryParse(xtr.GetAttribute("Used"), out bb))
                                    cbYmax = bb;
                                break;
                            case "Generator":
                                if (int.TryParse(xtr.GetAttribute("Rout_gen"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                    iRout = ii;
                                if (double.TryParse(xtr.GetAttribute("F1"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dF1 = xx;
                                if (double.TryParse(xtr.GetAttribute("F2"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dF2 = xx;
                                if (double.TryParse(xtr.GetAttribute("Fstep"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dF = xx;
                                if (double.TryParse(xtr.GetAttribute("U"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dU = xx;
                                break;
                            case "Izmeritel":
                                if (int.TryParse(xtr.GetAttribute("Rin_izm"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                    iRin = ii;
                                if (int.TryParse(xtr.GetAttribute("Predel"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                    iPredelU = (byte)ii;
                                if (int.TryParse(xtr.GetAttribute("Tizm"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                    iTizm = ii;
                                break;
                            case "Zatuh":
                                if (double.TryParse(xtr.GetAttribute("R1"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dR1 = xx;
                                if (double.TryParse(xtr.GetAttribute("R2"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    dR2 = xx;
                                break;
                            case "Data_Graph_ФП_Zвх_кабель":
                                {
                                    // A settings-only restore skips the graph data.
                                    if (boLoadRestore) break;
                                    int iCountGr = 0;

                                    if (double.TryParse(xtr.GetAttribute("Marker_Horizontal_1"), System.Globalization.NumberStyles.Number, Ci, out xx))
                                    {
                                        if (mm != null && mm.ModelФП_Zвх != null && mm.ModelФП_Zвх.Annotations != null && mm.ModelФП_Zвх.Annotations.Count > 0)
                                        {
                                            ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y = xx;
                                            mm.ModelФП_Zвх.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelФП_Zвх.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelФП_Zвх.Axes[0].Title));
                                        }
                                    }

                                    if (int.TryParse(xtr.GetAttribute("Count_Graph"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                        iCountGr = ii;
                                    // With no Count_Graph or a value below 1, the data is ignored.
                                    if (iCountGr < 1) break;

                                    while (xtr.Read())
                                    {
                                        if (xtr.NodeType == System.Xml.XmlNodeType.EndElement) break;
                                        if (xtr.NodeType == System.Xml.XmlNodeType.Element)
                                        {
                                            // Any element other than Data_Graph, or the closing
                                            // tag, ends the data read.
                                            if (xtr.Name != "Data_Graph") break;

                                            int graf = 0; int iCountPoint = 0;
                                            if (int.TryParse(xtr.GetAttribute("N"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                                graf = ii;
                                            // A graph number N outside the model's series stops
                                            // reading the remaining graphs.
                                            if (mm == null || mm.ModelФП_Zвх == null || mm.ModelФП_Zвх.Series == null || mm.ModelФП_Zвх.Series.Count <= graf) break;
                                            OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)mm.ModelФП_Zвх.Series[graf];
                                            if (xtr.GetAttribute("Title") != null) ls.Title = xtr.GetAttribute("Title");
                                            else ls.Title = string.Empty;
                                            ls.Points.Clear();
                                            if (int.TryParse(xtr.GetAttribute("Count_Points"), System.Globalization.NumberStyles.Integer, Ci, out ii))
                                                iCountPoint = ii;
                                            // A graph with no points keeps its title and stays
                                            // empty.
                                            if (iCountPoint < 1) continue;
                                            double x = 0;
                                            double y = 0;
                                            while (xtr.Read())
                                            {
                                                if (xtr.NodeType == System.Xml.XmlNodeType.EndElement) break;
                                                if (xtr.NodeType == System.Xml.XmlNodeType.Element)
                                                {
                                                    if (xtr.Name != "Point") break;
                                                    // Points are added only when both X and Y parse. N
                                                    // is zero-based, so graph N goes to one-based graph
                                                    // N+1.
                                                    if (proc_func_const.proc.ReadDoubleTryParse(xtr, "X", out xx))
                                                    {
                                                        x = xx;
                                                        if (proc_func_const.proc.ReadDoubleTryParse(xtr, "Y", out xx))
                                                        {
                                                            y = xx;
                                                            AddPointToGraphФП_Zвх_кабель(graf + 1, x, y);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }

                        }
                    }
                }
                xtr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                bReturn = false;
                System.Windows.MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", System.Windows.MessageBoxButton.OK,
                                         MessageBoxImage.Error);
            }
            return bReturn;
        }

        #region события изменения значений

        /// <summary>
        /// Labels the Lo/Hi buttons for the chosen measurement: 3 V/300 V, 100 mA/1 A or 1 V/100 V.
        /// For choices 1 and 3 they are hidden and disabled.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = "  3 В  ";
                        HiPredel.Content = " 300 В ";
                        break;
                    }
                case 2:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = " 100 мА ";
                        HiPredel.Content = "  1 А   ";
                        break;
                    }
                case 1:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                        LoPredel.Content = " 100 мА ";
                        HiPredel.Content = "  1 А   ";
                        break;
                    }

                case 4:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = "  1 В  ";
                        HiPredel.Content = " 100 В ";
                        break;
                    }
                case 3:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                        LoPredel.Content = "  1 В  ";
                        HiPredel.Content = " 100 В ";
                        break;
                    }
            }

            // For choices 1 and 2 the unit is forced to Ohm and the toggle is disabled. For 0, 3
            // and 4 the user may switch it.
            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 4:
                    {
                        cb_dB_V.IsEnabled = true;
                    }
                    break;
                case 1:
                case 2:
                    {
                        cbGraph_dB_V = true;
                        cb_dB_V.IsEnabled = false;
                    }
                    break;
            }

            if (cbGraph_dB_V) cb_dB_V_Checked(null, null);
            else cb_dB_V_Unchecked(null, null);

            // The resistance panel appears only for choice 4. The range panel follows the Lo
            // button's visibility.
            spRizm.Visibility = iPribor == 4 ? Visibility.Visible : Visibility.Collapsed;
            wpФП_Zвх_кабель_Predel.Visibility = LoPredel.Visibility;
        }
        /// <summary>События изменения выбора измерителя </summary>
        void onIzmeritel(object sender, RoutedEventArgs e)
        {
            // The first checked radio button sets iCheckPribor. If none of the first four is
            // checked, choice 4 is used.
            if (winФП_Zвх_кабель != null)
            {
                if (winФП_Zвх_кабель.rb_in_U_LF.IsChecked != null && winФП_Zвх_кабель.rb_in_U_LF.IsChecked.Value)
                    iCheckPribor = 0;
                else if (winФП_Zвх_кабель.rb_in_I_LF.IsChecked != null && winФП_Zвх_кабель.rb_in_I_LF.IsChecked.Value)
                    iCheckPribor = 1;
                else if (winФП_Zвх_кабель.rb_in_I_HF.IsChecked != null && winФП_Zвх_кабель.rb_in_I_HF.IsChecked.Value)
                    iCheckPribor = 2;
                else if (winФП_Zвх_кабель.rb_in_U_HF.IsChecked != null && winФП_Zвх_кабель.rb_in_U_HF.IsChecked.Value)
                    iCheckPribor = 3;
                else iCheckPribor = 4;
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        void onSetIzmeritel()
        {
            // Clears all five radio buttons, then checks the one for iCheckPribor. This is the
            // reverse of onIzmeritel.
            winФП_Zвх_кабель.rb_in_U_LF.IsChecked = winФП_Zвх_кабель.rb_in_U_HF.IsChecked = winФП_Zвх_кабель.rb_in_I_LF.IsChecked = winФП_Zвх_кабель.rb_in_I_HF.IsChecked = winФП_Zвх_кабель.rb_in_izm1.IsChecked = false;
            switch (iCheckPribor)
            {
                case 3:
                    {
                        winФП_Zвх_кабель.rb_in_U_HF.IsChecked = true;
                    } break;

                case 4:
                    {
                        winФП_Zвх_кабель.rb_in_izm1.IsChecked = true;
                    } break;
                case 0:
                    {
                        winФП_Zвх_кабель.rb_in_U_LF.IsChecked = true;
                    } break;
                case 1:
                    {
                        winФП_Zвх_кабель.rb_in_I_LF.IsChecked = true;
                    } break;
                case 2:
                    {
                        winФП_Zвх_кабель.rb_in_I_HF.IsChecked = true;
                    } break;
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        /// <summary>Выбор нового генератора</summary>
        /// <param name="sender">from WPF</param>
        /// <param name="e">param</param>
        void onGenerator(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {

            // Asks for a PNG name remembered under RTR + 1, saves the plot as a bitmap and opens
            // its folder.
            string file = proc_func_const.proc.GetFilename((byte)(RTR + 1), ".png files|*.png", "png");
            if (file != null)
            {
                oxypGraphФП_Zвх_кабель.SaveBitmap(file);
                proc_func_const.proc.OpenContainingFolder(file);
            }
        }

        private void oxypGraphФП_Zвх_кабель_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Works only when idle: visible, manual meter off, sweep stopped, and at least one
            // point in some series.
            if (!this.IsVisible || boStart_Stop || !boStopФП_Zвх_кабель) return;
            if (mm == null) return;
            if (mm.ModelФП_Zвх == null) return;
            if (mm.ModelФП_Zвх.Series == null) return;
            if (mm.ModelФП_Zвх.Series.Select(t => (OxyPlot.Series.LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK,
                    MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                return;
            }

            // The plot is saved as XAML to a temporary file for the table window. A failed save is
            // ignored.
            string pathXaml = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 12);
            try
            {
                oxypGraphФП_Zвх_кабель.SaveXaml(pathXaml);
            }
            catch (Exception)
            {
            }
            // Sets up the table with the graph size, type 12, the check number and date, and a
            // "0.000 NO" format, then shows it modally.
            common_proc.wTableGraph wtg = new common_proc.wTableGraph();
            wtg.GraphHeight = oxypGraphФП_Zвх_кабель.ActualHeight;
            wtg.GraphWidth = oxypGraphФП_Zвх_кабель.ActualWidth;
            wtg.TypeDG = 12;
            wtg.PathXamlGraphFile = pathXaml;
            wtg.DateTimeProv = DateTimeProv;
            wtg.NumberRetomProv = NumberRetomProv;
            wtg.BindData(mm.ModelФП_Zвх, "0.000 NO", 0, 0);
            wtg.ShowDialog();
        }


        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            // Prints the plot model through the XPS exporter with width and height left as NaN.
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelФП_Zвх, double.NaN, double.NaN);
        }

        /// <summary>Порт данных в Word</summary>
        private void toWord(object sender, RoutedEventArgs e)
        {
            // Same guards and table setup as onViewTable, but it goes straight to the Word export.
            if (!this.IsVisible || boStart_Stop || !boStopФП_Zвх_кабель) return;
            if (mm == null) return;
            if (mm.ModelФП_Zвх == null) return;
            if (mm.ModelФП_Zвх.Series == null) return;
            if (mm.ModelФП_Zвх.Series.Select(t => (OxyPlot.Series.LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK,
                    MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                return;
            }
            string pathXaml = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 12);
            try
            {
                oxypGraphФП_Zвх_кабель.SaveXaml(pathXaml);
            }
            catch (Exception)
            {
            }
            common_proc.wTableGraph wtg = new common_proc.wTableGraph();
            wtg.GraphHeight = oxypGraphФП_Zвх_кабель.ActualHeight;
            wtg.GraphWidth = oxypGraphФП_Zвх_кабель.ActualWidth;
            wtg.TypeDG = 12;
            wtg.PathXamlGraphFile = pathXaml;
            wtg.DateTimeProv = DateTimeProv;
            wtg.NumberRetomProv = NumberRetomProv;
            wtg.BindData(mm.ModelФП_Zвх, "0.000 NO", 0, 0);
            wtg.printMenuitem_Click_Word(null, null);
        }

        /// <summary>Порт данных в Excel</summary>
        private void toExcel(object sender, RoutedEventArgs e)
        {
            // Same guards and table setup as onViewTable, but it goes straight to the Excel
            // export.
            if (!this.IsVisible || boStart_Stop || !boStopФП_Zвх_кабель) return;
            if (mm == null) return;
            if (mm.ModelФП_Zвх == null) return;
            if (mm.ModelФП_Zвх.Series == null) return;
            if (mm.ModelФП_Zвх.Series.Select(t => (OxyPlot.Series.LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK,
                    MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                return;
            }
            string pathXaml = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 12);
            try
            {
                oxypGraphФП_Zвх_кабель.SaveXaml(pathXaml);
            }
            catch (Exception)
            {
            }
            common_proc.wTableGraph wtg = new common_proc.wTableGraph();
            wtg.GraphHeight = oxypGraphФП_Zвх_кабель.ActualHeight;
            wtg.GraphWidth = oxypGraphФП_Zвх_кабель.ActualWidth;
            wtg.TypeDG = 12;
            wtg.PathXamlGraphFile = pathXaml;
            wtg.DateTimeProv = DateTimeProv;
            wtg.NumberRetomProv = NumberRetomProv;
            wtg.BindData(mm.ModelФП_Zвх, "0.000 NO", 0, 0);

            wtg.printMenuitem_Click_Excel(null, null);
        }
    }
}
