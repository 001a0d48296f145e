/*
 * Runs a frequency sweep that measures an input impedance from the line side. A generator steps
 * from dF1 to dF2 in steps of dF, and at each frequency an interleaved two-channel sample block is
 * reduced to |Z|, R and phase. The phase comes from a single-bin Goertzel filter, and the RMS
 * values are taken against the reference resistor dR1. Control is message driven: AutoShot starts
 * the sweep and the DoRZ watchdog thread, while ReceiveMsg calls Shot to request a block,
 * Calc_R_Z_Fi to compute a point and its own 100000/22 branch to step the frequency until dF2 is
 * passed. Every point goes into MainTc.Tables[0].Measures, which winRZ_Loaded binds as the source
 * of each plot series, so adding or clearing measurements changes the graph; OnAnnotation
 * intersects the curve with a horizontal marker to report band edges. Settings and points are
 * saved to and loaded from XML, tables are exported, and two optional worker threads synthesise a
 * test signal and run an FFT band-shift analysis on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Globalization; // ~различные параметры нац. языка
using System.Threading;
using OxyPlot;

namespace RetomHF64_HAND {

    /// <summary>
    /// Логика взаимодействия для ФП.xaml
    /// </summary>
    public partial class ФП_Zвх_линия_RZ : DrvRetHF64.WindowPribor
    {
    /// <summary>
    /// private объявление переменных
    /// </summary>
    #region
    /// <summary> Таблица графика </summary>
        readonly TablesCollectionФП_Zвх_линия_RZ MainTc;

        #region Переменные RMS характеристик напряжений тек и средних

        /// <summary> Время старта получения напряжений R, |Z| </summary>
        DateTime startTime_GetRMS_Tek;

        /// <summary> Время старта получения напряжений R, |Z| </summary>
        DateTime startTime_GetRMS;
        #endregion
        #region Графики
        /// <summary> Номер активного графика от 1 и больше </summary>
        byte bNumberActiveGraph;
        /// <summary> Количество активных графиков в секунду </summary>
        int iCountФП;
        /// <summary> Количество выборок базовых на шум </summary>
        int countBase;
        /// <summary> Количество выборок для получения шума в зависимости от Auto или ручного режима </summary>
        int countMaxEl_1;
        /// <summary> Количество выборок для расчёта полосы цикла </summary>
        int countMaxEl_2;
        /// <summary> Шаг от 20 до 1000 кГц для обнаружения полосы цикла kHz </summary>
        int iCount20;
        /// <summary> Вывод затухания на графике </summary>
        bool bo3db;
        /// <summary> Параметры национального языка </summary>
        readonly CultureInfo Ci;
        /// <summary> Делитель частоты дискретизации </summary>
        int iCountDiv;

        /// <summary> признак необходимости сброса табло </summary>
        bool boNeedClear;

        /// <summary>
        /// Handler for the model's PolosasChanged event, subscribed in the constructor: copies
        /// mm.dddd into dFpolosa, whose setter refreshes tbFpolosa; nothing happens while mm is
        /// null.
        /// </summary>
        void OnPolosa(object sender, EventArgs e)
        {
            if (mm != null) dFpolosa = mm.dddd;
        }
        /// <summary>
        /// Recomputes the band read-out from the points where the curve crosses the horizontal
        /// marker. It uses the first series that has points and a non-empty title, or the last
        /// series when none qualifies. It walks each consecutive pair of points, asks proc.Crossing
        /// whether that segment meets the marker segment, and collects the crossings in order.
        /// Called for the model's AnnotationChanged event, after an XML load and from _3dB_Click.
        /// </summary>
        void OnAnnotation(object sender, EventArgs e)
        {
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null && mm.ModelRZ.Series.Count > 0)
            {
                try
                {
                    int i;
                    // Starts from series 0 so that ss holds a series even when the loop below runs
                    // to the end without finding a match.
                    LineSeries ss = (LineSeries)mm.ModelRZ.Series[0];
                    for (i = 0; i < mm.ModelRZ.Series.Count; i++)
                    {
                        ss = (LineSeries)mm.ModelRZ.Series[i];
                        if (ss.Points.Count > 0 && ss.Title != string.Empty) break;
                    }
                    // Axes[1] is the frequency axis; the marker is modelled as a segment from that
                    // axis' ActualMinimum to ActualMaximum at the annotation's Y, and Axes.Count >
                    // 1 guarantees the index exists.
                    if (ss.Points.Count > 0 && mm.ModelRZ.Axes.Count > 1)
                    {
                        ScreenPoint oldPoint = new ScreenPoint(ss.Points[0].X, ss.Points[0].Y);
                        if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                        {
                            ScreenPoint start = new ScreenPoint(mm.ModelRZ.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y);
                            ScreenPoint end = new ScreenPoint(mm.ModelRZ.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y);
                            List<ScreenPoint> list = new List<ScreenPoint>();
                            // Starts at 1 because each step pairs point i with the previous point
                            // kept in oldPoint, which is moved forward after each test.
                            for (i = 1; i < ss.Points.Count; i++)
                            {
                                ScreenPoint newPoint = new ScreenPoint(ss.Points[i].X, ss.Points[i].Y);
                                ScreenPoint crossPoint;
                                if (proc_func_const.proc.Crossing(oldPoint, newPoint, start, end, out crossPoint)) list.Add(crossPoint);
                                oldPoint = newPoint;
                            }
                            // A band needs two crossings, and only the first and last are used, so
                            // inner crossings of a ripple do not narrow it. Example: crossings at
                            // 95 000, 97 000 and 105 000 Hz give left 95 000, right 105 000, width
                            // 10 000 and centre 95 000 + 5 000 = 100 000.
                            if (list.Count > 1)
                            {
                                dFpolosa_Left = list[0].X;
                                dFpolosa_Right = list[list.Count - 1].X;

                                dFpolosa = list[list.Count - 1].X - list[0].X;
                                dFpolosa_Central = dFpolosa_Left + (dFpolosa / 2.0);
                            }
                            else
                            {
                                // With fewer than two crossings all four band values become
                                // double.MinValue, the same value the constructor and AutoShot
                                // assign before any band is known.
                                dFpolosa_Right =
                                dFpolosa =
                                    dFpolosa_Left = dFpolosa_Central = double.MinValue;
                            }

                        }
                    }
                }
                catch (Exception) { }
            }
        }
        void OnMoveM(object sender, MouseEventArgs mouseEventArgs)
        {
        }
        /// <summary>
        /// Writes the marker text to the console on each mouse move over the marker line and marks
        /// the OxyPlot event as handled so the plot does not process that move further.
        /// </summary>
        void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
               System.Console.WriteLine("Позиция Y =  " + mm.ModelRZ.Annotations[0].Text);
            e.Handled = true;
        }
        #endregion

        #region Параметры
        /// <summary> признак верхнего предела измерителей </summary>
        bool _boPredel;

        /// <summary> признак верхнего предела ВЧ измерителя </summary>
        bool _boPredelUвч;

        #endregion


        #endregion
        #region Поля интерфейсных переменных
        /// <summary>
        /// Selected meter type 0–4, set from the radio buttons in onIzmeritel, written back to them
        /// in onSetIzmeritel, and saved as Pribors/In in the XML.
        /// </summary>
        int _iCheckPribor;
        Visibility _vErr;
        Visibility _vErr1;
        Visibility _vErr2;
        Visibility _vErr3;
        Visibility _vErr4;
        Visibility _vErr5;
        Visibility _vErr6;
        Visibility _vErr7;
        Visibility _vErr8;
        Visibility _vErr9;
        /// <summary>
        /// Sweep start, end, step and generator level; the public properties that wrap them re-run
        /// CheckErrorsParam on every assignment.
        /// </summary>
        double _dF1_;
        double _dF2_;
        double _dF_;
        double _dU_;
        double _dR1_;
        double _dR2_;
        int _iTizm;
        int _iRin;
        int _iRout;
        /// <summary>
        /// Current sweep frequency: set to dF1 by AutoShot, stepped by ReceiveMsg and by DoRZ's
        /// skip path, and compared with dF2 to end the sweep; it also selects the Goertzel bin in
        /// Calc_R_Z_Fi and the block length in Shot.
        /// </summary>
        double _dFtek_;
        double _dAtek_;
        double _dAout_;
        /// <summary>
        /// Band centre, edges and width found by OnAnnotation; double.MinValue stands for a band
        /// that has not been found.
        /// </summary>
        double _dFpolosa_Central;
        double _dFpolosa_Left;
        double _dFpolosa_Right;
        double _dFpolosa_;
        double _dR_;
        double _dZ_;
        double _dFi_;
        /// <summary>
        /// Main-meter range: 1 selects LoPredel, 2 HiPredel and 3 MidPredel, as mapped in
        /// onPredelU; the HF range uses 1 for LoPredel1 and 2 for HiPredel1.
        /// </summary>
        byte _iPredelU;
        byte _iPredelUвч;
        bool _cb3Graph;
        bool _cbGraph_Scan;
        bool _cbGraph_DBV;
        /// <summary>
        /// The axis-limit backing fields are static, so dXmin, dXmax, dYmin and dYmax are shared by
        /// every instance of this window type and keep their values across windows in one process.
        /// </summary>
        static double _dXmin;
        static double _dXmax;
        static double _dYmin;
        static double _dYmax;
        /// <summary>
        /// Each flag decides whether the matching static limit replaces autoscaling when limits are
        /// applied in ReceiveMsg, ___Button__Set_Graph_Mashtab__Click and AfterLoadXmlFileGraph.
        /// </summary>
        bool _cbXmin;
        bool _cbXmax;
        bool _cbYmin;
        bool _cbYmax;
        /// <summary> Модель графиков </summary>
        ViewModel_ФП_RZвх mm;
        #endregion
        #region Вычисления

        /// <summary> массив синуса </summary>
        double[] arr2;

        /// <summary> thread запуска расчётов синуса и шума  </summary>
        Thread ThreadCalcSin;
        /// <summary> признак прерывания построения синуса и шума </summary>
        volatile bool boStopCalcSin;

        /// <summary> thread запуска расчётов FFT </summary>
        Thread ThreadCalcFFT;
        /// <summary> признак прерывания построения FFT </summary>
        volatile bool boStopCalcFFT;

        /// <summary> признак выполнения расчеёта синуса и шума </summary>
        public static bool boCalcSin;
        /// <summary> признак выполнения расчёта FFT </summary>
        public static bool boCalcFFT;
        #endregion
        #region Опрос графика

        /// <summary> признак старта регулярного опроса </summary>
        volatile bool boStart_Stop;

        /// <summary> команда выполнения опроса RZ </summary>
        volatile bool boStart_StopRZ;

        /// <summary> номер сеанса посылок </summary>
        volatile uint ui32_GenSend;

        /// <summary> номер сеанса приёма ручного </summary>
        volatile uint ui32_MultGet;

        /// <summary> номер рабочего сеанса за счеёт посылки запросов U измерёнными и посылками F</summary>
        volatile uint ui32_MultSendGet;

        /// <summary> признак чтения длин амплитуды </summary>
        volatile bool boRZReadyRead_Ampl;

        /// <summary> признак запроса и получения генератора </summary>
        volatile bool boRZReadySend_Gen;

        #endregion

        #region Повторяющиеся thread
        #region Thread построение графика RZ
        /// <summary> поток постоянного опроса RZ </summary>
        Thread ThreadRZ;
        /// <summary> признак запрещения построения графика RZ </summary>
        volatile bool boStopRZ;

        /// <summary> признак разрешения опроса </summary>
        volatile bool boStartRZ;

        /// <summary> Шаг по частоте </summary>
        double dStep;



        /// <summary> признак ЗАГРУЗКИ графика </summary>
        bool boLoad;
        #endregion
        /// <summary> Необходимое число выборок для получения выборки за 1/2 периода </summary>
        uint N;
        /// <summary> Необходимое число выборок для получения спектра за 2-й период  </summary>
        uint N_rms;

        /// <summary>признак выполнения измерения, получения данных</summary>
        bool boReadyGetData;
        /// <summary>Счётчик повторов измерения текущей точки</summary>
        int RepeatPoint;
        #endregion
        #region="ФП Zвх со стороны линии, зависимость R, |Z|  от f"
        /// <summary>
        /// Конструктор окна 
        /// </summary>
        public ФП_Zвх_линия_RZ(proc_func_const.GroupMediator Mediator = null, int _iCountФП_ = -1)
        {
            // MainTc is readonly, so it can only be created here; its table list stays empty until
            // winRZ_Loaded adds the single table that every series is bound to.
            MainTc = new TablesCollectionФП_Zвх_линия_RZ(); //
            startTime_GetRMS_Tek = startTime_GetRMS = DateTime.Now;
            #region Графики - Инициализация переменных
            bNumberActiveGraph = 1;
            iCountФП = -1;
            // Sample-count defaults are powers of two: 65 536, 2 097 152 and 4 194 304. DoCalcSin
            // rounds them again through Make2inX and sizes arr2 from countMaxEl_2.
            countBase = (int)Math.Pow(2, 16);
            countMaxEl_1 = (int)Math.Pow(2, 21);
            countMaxEl_2 = (int)Math.Pow(2, 22);
            iCount20 = 48;
            bo3db = true;
            #endregion

            Ci = CultureInfo.InvariantCulture;

            // iCountDiv is the divisor that Shot and Calc_R_Z_Fi apply to the 50 000 000 constant;
            // with 8, a 100 kHz signal advances 8·100 000 / 50 000 000 = 0.016 cycles per sample.
            iCountDiv = 8;
            boNeedClear = true;
            // In any other start mode the constructor stops here, before InitializeComponent, so
            // the window gets no model, no mediator subscription and none of the setup below.
            if (proc_func_const.proc.iTypeStartProg != (byte)proc_func_const.emTypeStartProg.ФП_ВЧ_ВЧ) return;
            RTR = (byte)proc_func_const.emItemsRegester.Возвр_ФП_Zвх_линия_RZ;
            // boStopRZ stays true until AutoShot clears it just before starting ThreadRZ; DoRZ's
            // loop only runs while it is false.
            boStopRZ = true; // по умолчанию, нет опроса rz

            iCountФП = _iCountФП_;

            #region"Инициализация"
            // 100 matches no case in the switches that read iCheckPribor, so Start_Stop's zero
            // calibration keeps its defaults of 20 and 10 000 ms until a meter is chosen.
            iCheckPribor = 100;

            vErr =
            vErr1 = vErr2 = vErr3 = vErr4 = vErr5 = vErr6 =
            vErr7 = vErr8 = vErr9 = Visibility.Collapsed;
            // The setters pass these values on through onPredelU and onPredelUвч: 1 checks
            // LoPredel, and 2 checks HiPredel1.
            iPredelU = 1; iPredelUвч = 2;

            cbGraph_Scan = false;

            cb3Graph = true;
            cbGraph_dB_V = false;


            // Band values start as double.MinValue, meaning no band has been found yet.
            dFpolosa_Right = dFpolosa = dFpolosa_Left =
            dFpolosa_Central = double.MinValue;
            // строка сообщения о закрытии окна
            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";

            dR1 = 450.0; dR2 = 75.0;
            dF1 =            20; dF2 = 1.2 * 1000.0 * 1000.0; dF = 0.01 * 1000.0 * 1000.0;
            dU = 0.5;
            iTizm = 0;
            iRin =
            iRout = 0;
            // These later assignments decide the starting sweep: 80 kHz to 200 kHz in 1 kHz steps
            // at level 1.0. Each setter re-runs CheckErrorsParam, so the error labels match these
            // values.
            dF1 = 80.0 * 1000.0;
            dF2 = 200.0 * 1000.0;
            dF =       1.0 * 1000.0;
            dU = 1.0;
            iTizm = 0;
            iRin =
            iRout = 0;
            // dTizm is the value sent to the meter with command 56 in Start_Stop, rounded there by
            // adding 0.5 before the cast, so 48 stays 48.
            dTizm = 48;

            dXmin = 100000.0;
            dXmax = 110000.0;

            // The X limits in effect are 0 to 512; they only change the plot while cbXmin or
            // cbXmax is set.
            dXmin = 0.0;
            dXmax = 512;


            dYmin = 0.0;
            dYmax = 1.0;


            // dTpause is static; in DoCalcSin a local copy is the amplitude of the first synthetic
            // tone, here 15.
            dTpause = 15.0;

            // Static parameters of the synthetic signal and FFT analysis: _dA2 is the second
            // tone's amplitude (20), _dF1 and _dF2 are the tone frequencies used in DoCalcSin (100
            // kHz and 105 kHz), and _dFc is the centre of the band DoCalcFFT keeps (100 kHz).
            _dA2 = 20;
            _dF1 = 100000;
            _dF2 = 105000;
            _dFc = 100000;
            #endregion
            // The XAML controls used by the rest of the setup (cb_dB_V, oxypGraphRZ and the named
            // buttons) come into existence with this call.
            InitializeComponent();

            ShowInTaskbar = false;

            // Графики
            this.DataContext = mm = new ViewModel_ФП_RZвх();

            mm.ModelRZ.Subtitle = "Zвх ФП со стороны линии";

            boPredel = false;


            // sample_rate is static and is multiplied by 1000 in DoCalcSin and DoCalcFFT: 2500
            // gives 2 500 000 samples per second for the synthetic signal.
            sample_rate = 2500; // 2.5 кГц = 2500 Гц

            // The mediator delivers device messages to ReceiveMsg; without one, this window gets
            // none of the notifications that drive the sweep.
            mediator = Mediator;
            if (mediator != null) mediator.SignOnMsg(new proc_func_const.GroupMediator.CallbackMsg(ReceiveMsg));

            #region"Графики"
            //мои начальные макс. и мин. для осей
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 2)
            {
                // Axis roles used throughout: Axes[0] is the impedance axis, limited to
                // 1.05·MAX_Z. Axes[1] is the frequency axis, from −5 Hz to 1.2 MHz. Axes[2] is the
                // phase axis at ±185°, just wider than the ±180° Calc_R_Z_Fi returns. NaN for
                // Minimum and Maximum lets each axis autoscale inside those absolute limits.
                mm.ModelRZ.Axes[0].Maximum = double.NaN;
                mm.ModelRZ.Axes[0].Minimum = double.NaN;
                mm.ModelRZ.Axes[0].AbsoluteMaximum = proc_func_const.Constants.MAX_Z * 1.05;
                mm.ModelRZ.Axes[0].AbsoluteMinimum = -10.0;

                mm.ModelRZ.Axes[1].Maximum = double.NaN;
                mm.ModelRZ.Axes[1].Minimum = double.NaN;
                mm.ModelRZ.Axes[1].AbsoluteMaximum = 1.2 * 1000.0 * 1000.0;
                mm.ModelRZ.Axes[1].AbsoluteMinimum = -5.0;

                mm.ModelRZ.Axes[2].Maximum = double.NaN;
                mm.ModelRZ.Axes[2].Minimum = double.NaN;

                mm.ModelRZ.Axes[2].AbsoluteMaximum = 185;
                mm.ModelRZ.Axes[2].AbsoluteMinimum = -185.0;

                MouseMove += new MouseEventHandler(OnMoveM);

                if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                {
                    // ChangeYAxe pulls the marker back into the visible impedance range whenever
                    // that axis changes.
                    mm.ModelRZ.Axes[0].AxisChanged += new EventHandler<OxyPlot.Axes.AxisChangedEventArgs>(ChangeYAxe);
 
                    // Marker label: the line's Y value with two decimals, followed by the Y-axis
                    // title used as literal text in the format string.
                    mm.ModelRZ.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title));
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).MouseMove += new EventHandler<OxyPlot.OxyMouseEventArgs>(OnMoveLine);
                }
            }
            // чтоб не тратить время на перерисовку исвно
            cbGraph_dB_V = true;

            // The dB/V choice is fixed to true and its checkbox hidden, so the view always goes
            // through cb_dB_V_Checked.
            if (cb_dB_V != null) cb_dB_V.Visibility = Visibility.Collapsed;
            if (cbGraph_dB_V) cb_dB_V_Checked(null, null);
            else cb_dB_V_Unchecked(null, null);
            // Band edges are recomputed whenever the model reports a change of the marker or of
            // the band.
            mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);
            mm.AnnotationChanged += new EventHandler<EventArgs>(OnAnnotation);

            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null && mm.ModelRZ.Series.Count > 0)
            {
                try
                {
                    // Every series is cast to LineSeries and given canonical-spline interpolation;
                    // a series of another type makes the cast throw, the catch swallows it, and
                    // the series after it keep their setting.
                    foreach (LineSeries LS in from t in mm.ModelRZ.Series select (LineSeries)t)
                    {
                        LS.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
                    }
                }
                catch (Exception) { }
            }
            #endregion
        }
        #endregion

        #region Интерфейсные переменные
        /// <summary> переменная отображения признака ошибочного значения параметров сценария </summary>
        public int iCheckPribor
        {
            get { return _iCheckPribor; }
            // Besides storing the meter type, the setter asks proc.UpdateDataFrameworkElement to
            // refresh image_shema, which shows the selected meter.
            set { _iCheckPribor = value; proc_func_const.proc.UpdateDataFrameworkElement(image_shema); }
        }
        /// <summary> переменная отображения признака ошибочного значения параметров сценария </summary>
        public Visibility vErr
        {
            get { return _vErr; }
            set { _vErr = value; UpdateVisibleDataFrameworkElement(lbErr); }
        }
        /// <summary> переменная отображения 1 ошибочного значения параметров сценария </summary>
        public Visibility vErr1
        {
            get { return _vErr1; }
            set { _vErr1 = value; UpdateVisibleDataFrameworkElement(lbErr1); }
        }
        /// <summary> переменная отображения 2 ошибочного значения параметров сценария </summary>
        public Visibility vErr2
        {
            get { return _vErr2; }
            set { _vErr2 = value; UpdateVisibleDataFrameworkElement(lbErr2); }
        }
        /// <summary> переменная отображения 3 ошибочного значения параметров сценария </summary>
        public Visibility vErr3
        {
            get { return _vErr3; }
            set { _vErr3 = value; UpdateVisibleDataFrameworkElement(lbErr3); }
        }
        /// <summary> переменная отображения 4 ошибочного значения параметров сценария </summary>
        public Visibility vErr4
        {
            get { return _vErr4; }
            set { _vErr4 = value; UpdateVisibleDataFrameworkElement(lbErr4); }
        }
        /// <summary> переменная отображения 5 ошибочного значения параметров сценария </summary>
        public Visibility vErr5
        {
            get { return _vErr5; }
            set { _vErr5 = value; UpdateVisibleDataFrameworkElement(lbErr5); }
        }
        /// <summary> переменная отображения 6 ошибочного значения параметров сценария </summary>
        public Visibility vErr6
        {
            get { return _vErr6; }
            set { _vErr6 = value; UpdateVisibleDataFrameworkElement(lbErr6); }
        }
        /// <summary> переменная отображения 7 ошибочного значения параметров сценария </summary>
        public Visibility vErr7
        {
            get { return _vErr7; }
            set { _vErr7 = value; UpdateVisibleDataFrameworkElement(lbErr7); }
        }
        /// <summary> переменная отображения 8 ошибочного значения параметров сценария </summary>
        public Visibility vErr8
        {
            get { return _vErr8; }
            set { _vErr8 = value; UpdateVisibleDataFrameworkElement(lbErr8); }
        }
        /// <summary> переменная отображения 9 ошибочного значения параметров сценария </summary>
        public Visibility vErr9
        {
            get { return _vErr9; }
            set { _vErr9 = value; UpdateVisibleDataFrameworkElement(lbErr9); }
        }

        /// <summary>
        /// Проверка допустимых значений всех параметров задания и установка признака ошибки iErr
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();

            // Each flag shows its label: vErr1 when the start is not below the end, and
            // vErr2/vErr3 when the start is outside dF1min..dF1max. vErr4/vErr5 do the same for
            // the end with dF2min..dF2max, and vErr6/vErr7 for the level with dU1min..dU1max.
            vErr1 = dF1 >= dF2 ? Visibility.Visible : Visibility.Collapsed;

            vErr3 = dF1 > dF1max ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = dF1 < dF1min ? Visibility.Visible : Visibility.Collapsed;

            vErr5 = dF2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = dF2 < dF2min ? Visibility.Visible : Visibility.Collapsed;

            vErr6 = dU > dU1max ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = dU < dU1min ? Visibility.Visible : Visibility.Collapsed;
            // vErr8 is shown when the step is not positive or larger than the span. Example: dF1
            // 80 000, dF2 200 000 and dF 150 000 give a span of 120 000, which is below 150 000,
            // so the label shows and Start is disabled.
            vErr8 = Math.Abs(dF1 - dF2) < dF || dF <= 0 ? Visibility.Visible : Visibility.Collapsed;

            // vErr summarises the flags: it is visible when any individual flag is visible, and it
            // alone decides the button state and the return value.
            vErr = (vErr1 == Visibility.Visible
                || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible
                || vErr4 == Visibility.Visible || vErr5 == Visibility.Visible
                || vErr6 == Visibility.Visible || vErr7 == Visibility.Visible
                || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible)
                ? Visibility.Visible : Visibility.Collapsed;

            // Start is enabled only for a parameter set without errors, and because the dF1, dF2,
            // dF and dU setters call this method, every edit re-evaluates the button.
            if (btnStartStop != null) btnStartStop.IsEnabled = (vErr == Visibility.Collapsed);

            return vErr == Visibility.Collapsed;
        }

        /// <summary> Переменная начальной частоты генератора </summary>
        public double dF1 { get { return _dF1_; } set { _dF1_ = value; UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); } }

        /// <summary> Переменная конечной частоты генератора </summary>
        public double dF2 { get { return _dF2_; } set { _dF2_ = value; UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); } }
        /// <summary> Переменная шаг по частоте </summary>
        public double dF { get { return _dF_; } set { _dF_ = value; UpdateDataFrameworkElement(tbF); CheckErrorsParam(); } }
        /// <summary> Переменная напряжение в кВ </summary>
        public double dU { get { return _dU_; } set { _dU_ = value; UpdateDataFrameworkElement(tbU); CheckErrorsParam(); } }

        /// <summary> Переменная R1 для расчёта затухания </summary>
        public double dR1 { get { return _dR1_; } set { _dR1_ = value; UpdateDataFrameworkElement(tbR1); } }

        /// <summary> Переменная R2 для расчёта затухания </summary>
        public double dR2 { get { return _dR2_; } set { _dR2_ = value; UpdateDataFrameworkElement(tbR2); } }
        /// <summary> резерв для расчета в делителях измерителей </summary>
        public double dUadc2 { get; set; }


        /// <summary> Переменная времени измерения ADCon индикаторов в секундах </summary>
        public int iTizm { get { return _iTizm; } set { _iTizm = value; UpdateDataFrameworkElement(cbT_Izm); } }

        /// <summary> Запись в регистр сопроивлений измерителя </summary>
        public int iRin { get { return _iRin; } set { _iRin = value; UpdateDataFrameworkElement(cbRin_Izm); } }

        /// <summary> Запись в регистр сопроивлений генератора </summary>
        public int iRout { get { return _iRout; } set { _iRout = value; UpdateDataFrameworkElement(cbRout_Gen); } }

        /// <summary> Переменная Реальное время измерения одного значения в проверке в секундах по данным с асу </summary>
        public double dTizm { get; set; }

        /// <summary> Переменная Реальная частота генератора </summary>
        public double dFtek { get { return _dFtek_; } set { _dFtek_ = value; UpdateDataFrameworkElement(tbFtek); } }

        /// <summary> Переменная Реальная амплитуда </summary>
        public double dAtek { get { return _dAtek_; } set { _dAtek_ = value; UpdateDataFrameworkElement(tbAtek); } }

        /// <summary> Переменная выходное напряжение </summary>
        public double dAout { get { return _dAout_; } set { _dAout_ = value; UpdateDataFrameworkElement(tbAout); } }

        /// <summary> Максимум центр полосы </summary>
        public double dFpolosa_Central { get { return _dFpolosa_Central; } set { _dFpolosa_Central = value; UpdateDataFrameworkElement(tbFpolosa_Central); } }

        /// <summary> Минимум полосы цикла </summary>
        public double dFpolosa_Left { get { return _dFpolosa_Left; } set { _dFpolosa_Left = value; UpdateDataFrameworkElement(tbFpolosa_Left); } }

        /// <summary> Максимум полосы цикла </summary>
        public double dFpolosa_Right { get { return _dFpolosa_Right; } set { _dFpolosa_Right = value; UpdateDataFrameworkElement(tbFpolosa_Right); } }

        /// <summary> Ширина полосы цикла для вывода </summary>
        public double dFpolosa { get { return _dFpolosa_; } set { _dFpolosa_ = value; UpdateDataFrameworkElement(tbFpolosa); } }

        /// <summary> Переменная активное напряжение </summary>
        public double dR { get { return _dR_; } set { _dR_ = value; UpdateDataFrameworkElement(tbR); } }

        /// <summary> Переменная амплитуда напряжения </summary>
        public double dZ { get { return _dZ_; } set { _dZ_ = value; UpdateDataFrameworkElement(tbZ); } }

        /// <summary> Переменная выходное напряжение </summary>
        public double dFi { get { return _dFi_; } set { _dFi_ = value; UpdateDataFrameworkElement(tbFi); } }

        /// <summary> Переменная предел измерения 0- 3 В, 1- 30 В, 2-300 В </summary>
        public byte iPredelU { get { return _iPredelU; } set { _iPredelU = value; onPredelU(); } }

        /// <summary> Переменная предел измерения ВЧ 0- 1 В, 1- 10 В, 2- 100 В </summary>
        public byte iPredelUвч { get { return _iPredelUвч; } set { _iPredelUвч = value; onPredelUвч(); } }


        /// <summary> Задержка после смены частоты в секундах по умолчанию </summary>
        public static double dTpause { get; set; }

        /// <summary> Переменная необходимости включения грани </summary>
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            // cb3Graph is saved and restored as the Graph_Nalogenie attribute of the XML Parametrs
            // element.
            set { _cb3Graph = value; UpdateDataFrameworkElement(cb_Nalogenie); }
        }
        /// <summary> Переменная необходимости сканировать полосу цикла </summary>
        public bool cbGraph_Scan
        {
            get { return _cbGraph_Scan; }
            set { _cbGraph_Scan = value; UpdateDataFrameworkElement(cb_Scan); }
        }
        /// <summary> Переменная отображения графика в линейной шкале или в дБ </summary>
        public bool cbGraph_dB_V
        {
            get { return _cbGraph_DBV; }
            set { _cbGraph_DBV = value; UpdateDataFrameworkElement(cb_dB_V); }
        }


        /// <summary>
        /// Переменная минимум по оси Х в графиках измерений
        /// </summary>
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                // The value lands in the static _dXmin, so every open instance of this window sees
                // the same X minimum.
                _dXmin = value;
                UpdateDataFrameworkElement(minX);
            }
        }
        /// <summary>
        /// Переменная максимум по оси У и Х в графиках измерений
        /// </summary>
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                UpdateDataFrameworkElement(maxX);
            }
        }

        /// <summary>
        /// Переменная минимум по оси Y в графиках измерений
        /// </summary>
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                UpdateDataFrameworkElement(minY);
            }
        }
        /// <summary>
        /// Переменная максимум по оси Y в графиках измерений
        /// </summary>
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                UpdateDataFrameworkElement(maxY);
            }
        }

        /// <summary>
        /// Переменная Xmin включен или нет
        /// </summary>
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                // When all four flags are false, callers reset every axis to autoscaling;
                // otherwise only the flagged limits are forced.
                _cbXmin = value;
                UpdateDataFrameworkElement(cb_minX);
            }
        }
        /// <summary>
        /// Переменная Xmax включен или нет
        /// </summary>
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                UpdateDataFrameworkElement(cb_maxX);
            }
        }

        /// <summary>
        /// Переменная Ymin включен или нет
        /// </summary>
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                UpdateDataFrameworkElement(cb_minY);
            }
        }
        /// <summary>
        /// Переменная Ymax включен или нет
        /// </summary>
        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                UpdateDataFrameworkElement(cb_maxY);
            }
        }

        #endregion
        #region"местные переменные"
        #region Параметры
		/// <summary> Возвращает или задает признак верхнего предела измерителей </summary>
		public bool boPredel
		{
			get { return _boPredel; }
			set
			{
				_boPredel = value;
				// boPredel comes from CheckPredel and decides whether the middle range button
				// MidPredel is offered; NotifyPropertyChanged lets bindings on boPredel update.
				UpdateVisibleDataFrameworkElement(MidPredel);
				this.NotifyPropertyChanged("boPredel");
			}
		}

        /// <summary> Возвращает или задает признак верхнего предела ВЧ измерителя</summary>
        public bool boPredelUвч
        {
            get { return _boPredelUвч; }
            set
            {
                _boPredelUвч = value;
                // The HF-range availability drives two controls, the Вход_2_Uвч element and the
                // wpRZ_Predel_Uвч panel.
                UpdateVisibleDataFrameworkElement(Вход_2_Uвч);
                UpdateVisibleDataFrameworkElement(wpRZ_Predel_Uвч);
                this.NotifyPropertyChanged("boPredelUвч");
            }
        }
        #endregion
        #region"Отладочные сообщения и стартовая проерка"

        /// <summary>
        /// переметры проверки подходят к ФП_Zвх
        /// </summary>
        public override bool CheckProgStart()
        {
            return (proc_func_const.proc.iTypeStartProg == (byte)proc_func_const.emTypeStartProg.ФП_ВЧ_ВЧ);
        }

        

        /// <summary>
        /// Reads range availability from the driver's parameters on the calling thread and applies
        /// it on the UI thread. ADC1's third range becomes boPredel and ADC2's becomes boPredelUвч.
        /// A selection that depends on an unavailable range falls back: main range 3 (MidPredel)
        /// becomes 2, and HF range 1 becomes 2.
        /// </summary>
        void CheckPredel()
        {
            bool ADC1_3Predel = false;
            bool ADC2_3Predel_Uнч = false;

            

            // Without a driver, or without parameters, both flags stay false, so both fallbacks
            // below apply.
            if (drv != null)
            {
                proc_func_const.RetomInformation ri = ((DrvRetHF64.CDrvRetom)drv).GetRI();
                DrvRetHF64.RetomHF64_Parameters rp = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                if (rp != null)
                {
                    ADC1_3Predel = rp.ChecADC1_3Predel(ri);
                    ADC2_3Predel_Uнч = rp.ChecADC2_3Predel_Uнч(ri);
                    rp.ChecADC2_2Predel_Uвч(ri);
                }
            }
            // Invoke runs the assignments on the window's dispatcher, where the setters update
            // controls, and blocks the caller until they are done.
            Dispatcher.Invoke(new Action(() =>
            {
                boPredel = ADC1_3Predel;
                boPredelUвч = ADC2_3Predel_Uнч;

                if (!boPredel && iPredelU == 3) iPredelU = 2;
                if (!boPredelUвч && iPredelUвч == 1) iPredelUвч = 2;
            }));
        }

        #region ReceiveMsg
        /// <summary>
        /// Отладочные сообщения
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {

            // The base class sees every message first; the handling below is specific to this
            // window.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // очистить
            if (boNeedClear)
            {
                // boNeedClear is set at construction and by every AutoShot toggle; the first
                // message after that waits through ThreadSleep(500, 50) and clears the read-outs
                // on the UI thread, then resets the flag.
                Dispatcher.Invoke(new Action(() =>
                {
                    proc_func_const.proc.ThreadSleep(500, 50);
                    ClearParam();
                    boNeedClear = false;
                }));
            }


            // In other start modes only the base handling and the one-time clear above take place.
            if (proc_func_const.proc.iTypeStartProg != (byte)proc_func_const.emTypeStartProg.ФП_ВЧ_ВЧ) return;
            // Message 10001 with command 100 makes the window re-read range availability through
            // CheckPredel.
            if (message == 10001)
            {
                if (command == 100)
                {
                    CheckPredel();
                }
            }

            // The type code of the first parameter is taken once; the 100000 branch uses it to
            // accept the step only when it is a double.
            TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                // Requests a new block for the current frequency. The window must be visible,
                // Start_Stop off, the AutoShot sweep running (boStart_StopRZ, boStart), DoRZ
                // enabled (boStartRZ) and no request pending (boReadyGetData). Clearing
                // boReadyGetData first makes repeats of this notification be ignored until the 905
                // data branch, Shot's error path or DoRZ sets it again.
                case 111:
                case 171:
                    if (command == 77 &&
                        IsVisible && !boStart_Stop && boStartRZ && boReadyGetData && boStart && boStart_StopRZ)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            boStartRZ = false;
                            boRZReadySend_Gen = false;
                            boReadyGetData = false;
                            if (boStart)
                            {
                                    Shot(null, null);
                            }
                            // boStartRZ goes back to true after Shot so DoRZ keeps measuring time
                            // for this point.
                            boStartRZ = true;

                        }));
                    }
                    break;
                // These two messages are handled only while the AutoShot sweep runs and Start_Stop
                // is off.
                case 121:
                case 180:
                    if (IsVisible && !boStart_Stop && boStart_StopRZ)
                    {
                        // Command 83 is answered with SendMsg(80, 49) when the sweep is active,
                        // and the exchange is counted in ui32_MultSendGet.
                        if (command == 83)
                        {
                            boRZReadySend_Gen = false;
                            
                            Dispatcher.Invoke(new Action(() =>
                           {

                               boStartRZ = false;
                               boReadyGetData = false;
                               if (boStart)
                               {
                                   SendMsg(80, 49);
                               }
                               ui32_MultSendGet++;
                               boStartRZ = true;
                           }));

                        }
                        else if (command == 905 && IsVisible && !boStart_Stop && boStart_StopRZ)
                        {
                            // Command 905 brings the sample block; it must be a double[] of
                            // interleaved channel samples, since TypeCode.Object only shows it is
                            // some reference type and the cast follows inside the delegate.
                            if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == System.TypeCode.Object)
                            {
                                // boRZReadySend_Gen is the flag the 100000 branch requires before
                                // it steps the frequency.
                                boRZReadySend_Gen = true;
                                ui32_MultGet++;
                                Dispatcher.Invoke(new Action(() =>
                                        {
                                            // работа всего окна
                                                double[] arr = (double[])oParam1;

                                                // All four results start at double.MinValue;
                                                // Calc_R_Z_Fi leaves r there when the block is
                                                // unusable, and the r test below then skips the
                                                // whole update.
                                                double r = double.MinValue, im = double.MinValue, z = double.MinValue, fi = double.MinValue;
                                                
                                                try
                                                {
                                                    // dFtek is the frequency the generator was set to
                                                    // for this block; Calc_R_Z_Fi uses it to place the
                                                    // Goertzel bin.
                                                    Calc_R_Z_Fi(dFtek, arr, out r, out im, out z, out fi);
                                                    if (r > double.MinValue / 2.0)
                                                    {
                                                        // R and |Z| are clamped into 0..MAX_Z; a negative r,
                                                        // which occurs for a phase beyond ±90°, shows as 0.
                                                        r = r < proc_func_const.Constants.MAX_Z ? (r > 0 ? r : 0.0) : proc_func_const.Constants.MAX_Z;
                                                        z = z < proc_func_const.Constants.MAX_Z ? (z > 0 ? z : 0.0) : proc_func_const.Constants.MAX_Z;

                                                        dR = r; dZ = z; dFi = fi;
                                                        // Display correction rising linearly from 1.00 at 20
                                                        // kHz to 1.04 at 1.2 MHz: koef = 1 + 0.04·(f − 20
                                                        // 000)/1 180 000. Example: at 620 kHz koef = 1 +
                                                        // 0.04·600 000/1 180 000 ≈ 1.0203, so 300 Ω shows as
                                                        // about 306.1 Ω. Below 20 kHz koef is slightly under
                                                        // 1; only a negative value is replaced by 1.
                                                        double coef1 = 1.0,
                                                               coef2 = 1.04,
                                                               F1 = 20.0 * 1000,
                                                               F2 = 1.2 * 1000.0 * 1000.0,
                                                               koef = 1.0,
                                                               dFF = dFtek;
                                                        double dEks = F2 - F1;
                                                        if (Math.Abs(dEks) > 0.001)
                                                        {
                                                            koef = coef1 + (coef2 - coef1) * (dFF - F1) / dEks;
                                                            if (koef < 0)
                                                            {
                                                                koef = 1;
                                                            }
                                                        }
                                                        // The log line carries the corrected Z, the
                                                        // frequency, koef and the value before correction.
                                                        double Zold = dZ;
                                                        dZ = dZ * koef;
                                                        SendMsg(10001, 1,
                                                                  String.Format("Zвх линия коррекция на {1}, Z {0}, к {2}, Zн {3}", dZ, dFtek, koef, Zold));
                                                        // The stored point, and through the binding the
                                                        // plotted one, carries the clamped but uncorrected z
                                                        // together with r and fi; only the dZ read-out and
                                                        // the log use koef.
                                                        MainTc.Tables[0].Measures.Add(new MeasurementФП_Zвх_линия_RZ(dFtek, z, r, fi));
                                                        // Limits are first cleared to NaN, then set to each
                                                        // axis' data range widened by about 1 %. The
                                                        // impedance and frequency axes multiply the maximum
                                                        // and divide the minimum by 1.01.
                                                        if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 2)
                                                        {
                                                            mm.ModelRZ.Axes[0].Maximum = double.NaN;
                                                            mm.ModelRZ.Axes[0].Minimum = 0;
                                                            mm.ModelRZ.Axes[2].Maximum = double.NaN;
                                                            mm.ModelRZ.Axes[2].Minimum = double.NaN;
                                                            mm.ModelRZ.Axes[1].Maximum = double.NaN;
                                                            mm.ModelRZ.Axes[1].Minimum = double.NaN;
                                                            mm.ModelRZ.Axes[0].Maximum = mm.ModelRZ.Axes[0].DataMaximum * 1.01;
                                                            mm.ModelRZ.Axes[0].Minimum = mm.ModelRZ.Axes[0].DataMinimum / 1.01;
                                                            mm.ModelRZ.Axes[1].Maximum = mm.ModelRZ.Axes[1].DataMaximum * 1.01;
                                                            mm.ModelRZ.Axes[1].Minimum = mm.ModelRZ.Axes[1].DataMinimum / 1.01;
                                                            // The phase axis chooses multiply or divide by sign
                                                            // so both limits move outward: a maximum of −20
                                                            // becomes −19.80, and a minimum of −50 becomes
                                                            // −50.50.
                                                            mm.ModelRZ.Axes[2].Maximum = mm.ModelRZ.Axes[2].DataMaximum > 0 ? (mm.ModelRZ.Axes[2].DataMaximum * 1.01) : (mm.ModelRZ.Axes[2].DataMaximum / 1.01);
                                                            mm.ModelRZ.Axes[2].Minimum = mm.ModelRZ.Axes[2].DataMinimum > 0 ? (mm.ModelRZ.Axes[2].DataMinimum / 1.01) : (mm.ModelRZ.Axes[2].DataMinimum * 1.01);

                                                        }

                                                        // With no manual limit chosen, all axes are reset to
                                                        // autoscale; otherwise only the chosen limits are
                                                        // forced on top of the 1 % range set above.
                                                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin) oxypGraphRZ.ResetAllAxes();
                                                        else
                                                            if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                                                            {
                                                                if (cbYmax) mm.ModelRZ.Axes[0].Maximum = dYmax;
                                                                if (cbYmin) mm.ModelRZ.Axes[0].Minimum = dYmin;
                                                                if (cbXmax) mm.ModelRZ.Axes[1].Maximum = dXmax;
                                                                if (cbXmin) mm.ModelRZ.Axes[1].Minimum = dXmin;
                                                            }

                                                        oxypGraphRZ.RefreshPlot(true);
                                                    }
                                                }
                                                catch (Exception) { dR = r; dZ = z; dFi = fi; }
                                            // Whether or not a point was stored, the window marks
                                            // itself ready and steps the frequency by dF through
                                            // the 100000/22 branch, so a bad block does not stall
                                            // the sweep.
                                            boReadyGetData = true;
                                            // This runs the step branch synchronously inside the
                                            // delegate; boReadyGetData was set just before so that
                                            // branch's guard passes.
                                            ReceiveMsg(100000, 22, dF);
                                        }));
                            }

                        }                        
                    }
                    break;
                // Frequency step. It needs the sweep running, boRZReadySend_Gen from the data
                // branch and boReadyGetData; a double in oParam1 is the step, anything else steps
                // by 0.
                case 100000:
                    if (command == 22 && IsVisible && !boStart_Stop && boStart_StopRZ && boRZReadySend_Gen && boReadyGetData)
                    {
                        boStartRZ = false;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // ThreadSleep(50, 50) runs through the dispatcher before the step, and
                            // the caller waits for it.
                            proc_func_const.proc.ThreadSleep(50, 50);
                        }));
                        Dispatcher.Invoke(new Action(() =>
                        {
                            double dAdd = 0;
                            if (typeCode1 == TypeCode.Double) dAdd = (double)oParam1;
                            // Example with dF1 80 000, dF2 200 000 and dF 1 000: 199 000 + 1 000 =
                            // 200 000 is still measured, and the next step to 201 000 ends the
                            // sweep, so dF2 is the last point when the span is a multiple of the
                            // step.
                            dFtek = dFtek + dAdd;
                            if (dFtek > dF2)
                            {
                                // Ends the sweep: boStopRZ stops DoRZ, and AutoShot toggles the
                                // sweep off; the guard above already required Start_Stop to be
                                // off. With cbGraph_Scan set, a second AutoShot starts a fresh
                                // sweep from dF1, so scan mode keeps repeating the sweep.
                                boStopRZ = true;
                                if (!boStart_Stop) AutoShot(null, null);
                                if (cbGraph_Scan) AutoShot(null, null);
                                return;
                            }
                            // Ready flags for the next point; RepeatPoint restarts DoRZ's retry
                            // count for the new frequency.
                            boRZReadyRead_Ampl = true;
                            boRZReadySend_Gen = false;
                            boStartRZ = true;
                            boReadyGetData = true;
                            RepeatPoint = 0;
                            if (boStart)
                            {
                                // pbWork spans dF1..dF2, as AutoShot sets it, and follows dFtek;
                                // Out_U_F1_Out1 then sends the new frequency with level dU.
                                pbWork.Value = dFtek;
                                Out_U_F1_Out1(dFtek, dU, 0);
                            }
                            // ui32_GenSend counts generator settings sent during this sweep;
                            // AutoShot resets it at start.
                            ui32_GenSend++;
                        }));
                    }
                    break;
            }
        
        }
        
        #endregion


        /// <summary>
        /// Очистка всех параметров бегунков и расчётных
        /// </summary>
        void ClearParam()
        {
            // Resets the live read-outs (output level, amplitude, phase, Z and R) to
            // double.MinValue; the band values are reset separately by AutoShot and OnAnnotation.
            dAout = dAtek = dFi =
            dZ = dR = double.MinValue;
        }

               /// <summary>
        /// Вычисление R и Z и fi 
        /// </summary>
        /// <param name="arr">массив входных данных</param>
        /// <param name="r">выходная переменная значения активной составяющей</param>
        /// <param name="im">выходная переменная значения реактивной составяющей</param>
        void Calc_R_Z_Fi(double f, double[] arr, out double r, out double im, out double z, out double degree)
        {
            // Computes |Z|, R, X and phase at dFtek from an interleaved block: even indices are
            // channel 1 (U1), odd indices channel 2 (Uhf). All outputs start as double.MinValue
            // and stay so for a null block, for N of 0, or for fewer than 2·N values. The
            // parameter f appears only in the log line; the filter frequency comes from dFtek.
            im = r = z = degree = double.MinValue;
            if (arr == null) return;
            // деление по основной
            // 0-й вход делённый на 0-й фильтр
            // 2-й вход делённый на 0-й фильтр

            if (N <= 0 || arr.Length < N * 2) return;

            // режем на 2да массива
            double[] arrIn1 = new double[N_rms];
            double[] arrIn2 = new double[N_rms];

            // буфера напряжения в разных масштабах делителей
            bool boPredelU = false;
            // De-interleaves N_rms pairs. Once any sample exceeds 5000 in magnitude, boPredelU
            // stays true, so that pair and every later one of both channels are stored as
            // double.MinValue. Example: if arr[6] is 6000, arrIn1[0..2] and arrIn2[0..2] keep
            // their values and every index from 3 on is marked, and calcRms then stops at index 3.
            for (int k = 0; k < arr.Length - 1 && k / 2 < N_rms; k++, k++)
            {
                double i1 = arr[k];
                double i2 = arr[k + 1];
                if (Math.Abs(i1) > 5000) boPredelU = true;
                arrIn1[k / 2] = boPredelU ? double.MinValue : i1;
                if (Math.Abs(i2) > 5000) boPredelU = true;
                arrIn2[k / 2] = boPredelU ? double.MinValue : i2;
            }
            // i is the harmonic index and stays 1, so the filter looks at the fundamental.
            int i = 1;

            // фильтр ФК расчёт амплитуды на частоте сигнала
            double[] w = new double[N];
            double[] w1 = new double[N];

            // дробная частота полосового фильтра на 4 стороны
            double y = (double)iCountDiv * proc_func_const.proc.CheckZero(dFtek, proc_func_const.Constants.MIN_FREQ_GEN_1 < dF1 ? dF1 : proc_func_const.Constants.MIN_FREQ_GEN_1) / (50.0 * 1.0 * 1000.0 * 1000.0);
            // y is the signal frequency in cycles per sample, iCountDiv·f / 50 000 000; the larger
            // of MIN_FREQ_GEN_1 and dF1 is passed to CheckZero with dFtek. u, a and c are 2cos ω,
            // cos ω and sin ω for ω = 2πy. Example: 100 kHz with iCountDiv 8 gives y = 0.016 and ω
            // ≈ 0.1005 rad.
            double u = 2.0 * Math.Cos(2.0 * Math.PI * i * y);
            double a = Math.Cos(2.0 * Math.PI * i * y);
            double c = Math.Sin(2.0 * Math.PI * i * y);

            // Goertzel recurrence w[j] = x[j] + 2cos ω·w[j−1] − w[j−2] for both channels; the
            // first two states are written out because the terms before index 0 are taken as zero.
            w[0] = arrIn1[0];
            w[1] = arrIn1[1] + u * w[0];
            w1[0] = arrIn2[0];
            w1[1] = arrIn2[1] + u * w1[0];

            for (int j = 2; j < N; j++)
            {
                w[j] = arrIn1[j] + u * w[j - 1] - w[j - 2];
                w1[j] = arrIn2[j] + u * w1[j - 1] - w1[j - 2];
            }
            // From the last two states, b = w[N−1]·cos ω − w[N−2] and c = w[N−1]·sin ω are the two
            // components of the bin, for channel 1 (b1, c1) and channel 2 (b2, c2).
            double b1 = w[N - 1] * a - w[N - 2];
            double c1 = w[N - 1] * c;

            double b2 = w1[N - 1] * a - w1[N - 2];
            double c2 = w1[N - 1] * c;

            // Phase of channel 2 relative to channel 1, each taken as Atan2(b, c).
            degree = Math.Atan2(b2, c2) - Math.Atan2(b1, c1);

            // The difference is folded into −π..π: 170° − (−170°) = 340° becomes −20°.
            if (degree > Math.PI) degree = degree - 2 * Math.PI;
            if (degree < -Math.PI) degree = degree + 2 * Math.PI;

            // Both RMS values cover the whole de-interleaved arrays, not just the N samples
            // filtered above; ADC numbers 1 and 2 pick the correction in calcRms.
            double U1 = calcRms(arrIn1, 1);
            double Uhf = calcRms(arrIn2, 2);
            if (U1 > double.MinValue / 2.0 && Uhf > double.MinValue / 2.0)
            {
                // Divider relation with the reference resistor dR1: z = dR1·U1/(Uhf − U1), which
                // treats Uhf − U1 as the drop across dR1. Example: dR1 450 Ω, U1 0.5 and Uhf 1.0
                // give 450·0.5/0.5 = 450 Ω; at φ = 60° this gives r = 225 Ω and im ≈ 389.7 Ω.
                z = dR1 * U1/ proc_func_const.proc.CheckZero(Uhf - U1,1e-6);
                r = z * Math.Cos(degree);
                im = z * Math.Sin(degree);
                // Local copies are captured so the queued log message shows the values of this
                // call.
                double zz = z;
                double rr = r;
                double imimim = im;
                double degrees = degree * 180.0 / Math.PI;
                double fifi = degree;
                Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("ФП Zвх F= {0}, z = {1}, r = {2}, im = {3}, fi={4}-{5}, U1={6}, Uвч={7}", f, zz, rr, imimim, degrees, fifi, U1, Uhf));
                        }));
            }
            // The phase is returned in degrees even when the RMS values were invalid, while z, r
            // and im then stay double.MinValue.
            degree = degree * 180.0 / Math.PI;
        }

        /// <summary>
        /// Вычисление RMS массива
        /// </summary>
        /// <param name="adcData">массив входных данных</param>
        /// <param name="ADC">номер АЦП</param>
        /// <param name="Count">число обрабатываемых отсчётов</param>
        double calcRms(double[] adcData, byte ADC = 1, long Count = -1)
        {
            // Computes the AC RMS: the mean of the leading valid samples is removed, then the root
            // of the mean squared deviation is taken, so a DC offset does not count. Example: 1,
            // 3, 1, 3 has mean 2 and deviations ±1, giving 1 before correction.
            if (adcData.Length == 0) return double.MinValue;
            int i = 0;
            double res = 0;
            if (drv == null) return double.MinValue;
            double sr = 0;
            foreach (double data in adcData)
            {
                if (Count > 0 && i >= Count) break;
                // Counting stops at Count when it is positive, or at the first value below
                // double.MinValue/2, the overload marker from Calc_R_Z_Fi; the second pass stops
                // at the same index.
                if (data < double.MinValue / 2.0) break;
                sr += data;
                i++;
            }
            if (i == 0) return double.MinValue;
            // If no valid leading sample exists, or the array is empty, or there is no driver, the
            // result is double.MinValue.
            sr /= i;
            i = 0;
            foreach (double data in adcData)
            {
                if (Count > 0 && i >= Count) break;
                if (data < double.MinValue / 2.0) break;
                double dif = data - sr;
                res += dif * dif;
                i++;
            }
            if (i == 0) return double.MinValue;
            res = Math.Sqrt(res / i);
            // ADC 1 goes through ADC1.CorrectU and any other number through ADC2.CorrectParametr;
            // the value after correction is returned.
            res = ADC != 1 ? ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.CorrectParametr(ref res) : ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.CorrectU(ref res);
            return res;
        }
        #region GraphRZ
        /// <summary>
        /// Добавление пары точки на график RZ
        /// </summary>
        /// <param name="X">любое отображение</param>
        /// <param name="Y">значение</param>
        /// <returns>-1 ошибка</returns>
        public int AddPointToGraphRZ(double X, double Y)
        {
            // Appends directly to series 0 when AssertGraphRZ(0) passes, and returns −1 otherwise.
            if (AssertGraphRZ(0))
            {
                ((LineSeries)mm.ModelRZ.Series[0]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Добавление пары точки на график RZ
        /// </summary>
        /// <param name="Y">значение</param>
        /// <returns>-1 ошибка</returns>
        public int AddNextPointToGraphRZ(double Y)
        {
            if (AssertGraphRZ(0))
            {
                // X is the series' current point count, so successive calls plot at 0, 1, 2 and so
                // on.
                double X = ((LineSeries)mm.ModelRZ.Series[0]).Points.Count;
                ((LineSeries)mm.ModelRZ.Series[0]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// установка номера кривой
        /// </summary>
        /// <param name="iNumGraph">Номер кривой от 1</param>
        /// <param name="stTitle"> имя кривой</param>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {

            return 0;
        }
        /// <summary>
        /// очистка 1го от 1го графика RZ
        /// </summary>
        /// <param name="iNumGraph">Номер графика RZ</param>
        /// <returns>-1 ошибка</returns>
        public int ClearPointsGraphRZ(int iNumGraph)
        {
            // iNumGraph counts from 1: graph 1 is table 0 and series 0. The table's measures are
            // cleared first, then the series' own points; a number matching no series returns −1.
            if (iNumGraph > 0 && MainTc.Tables.Count > iNumGraph - 1)
            {
                ObservableCollection<MeasurementФП_Zвх_линия_RZ> OBSC = MainTc.Tables[iNumGraph - 1].Measures;
                if (OBSC != null) OBSC.Clear();
            }

            if (AssertGraphRZ(iNumGraph - 1))
            {
                ((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points.Clear();
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// очистка всех графиков RZ
        /// </summary>
        /// <returns>-1 ошибка </returns>
        public int ClearPointsAllGraphRZ()
        {
            // Clears every table, then each series through ClearPointsGraphRZ, which clears table
            // i again where it exists.
            foreach (MeasuresTableФП_Zвх_линия_RZ MTR in MainTc.Tables)
            {
                ObservableCollection<MeasurementФП_Zвх_линия_RZ> OBSC = MTR.Measures;
                if (OBSC != null) OBSC.Clear();
            }
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null)
            {
                for (int i = 0; i < mm.ModelRZ.Series.Count; i++)
                {
                    ClearPointsGraphRZ(i + 1);
                }
            }
            return 0;
        }
        /// <summary>
        /// Добавление точки в график RZ указанный
        /// </summary>
        /// <param name="iNumGraph">Номер графика RZ</param>
        /// <param name="F">Частота точки</param>
        /// <param name="A">Амплитуда точки</param> 
        /// <returns></returns>
        public int AddPointToGraphRZ(int iNumGraph, double F, double A)
        {
            if (AssertGraphRZ(iNumGraph - 1))
            {
                ((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// проверка допустимости всех указателей графика RZ
        /// </summary>
        /// <param name="iSeries">номер указателя</param>
        public bool AssertGraphRZ(int iSeries)
        {
            // True only for a non-negative index inside the series list that holds a non-null
            // series, with the model chain present.
            return (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null && iSeries >= 0 && mm.ModelRZ.Series.Count > iSeries && mm.ModelRZ.Series[iSeries] != null); 
        }
        #endregion
        #endregion

        #region Допуски

        // Значение амплитуды шума в процентах
        public static double _dF1 { get; set; }

        /// <summary> Минимальное значение измерения от 1 до 20 мкВ </summary>
        public static double _dA2 { get; set; }

        /// <summary> максимальное значение измерения до 50 мкВ </summary>
        public static double _dF2 { get; set; }

        public static double _dFc { get; set; }

        public static double sample_rate { get; set; }
        #endregion

        /// <summary>
        /// Розжиг шума
        /// </summary>
        public void DoCalcSin()
        {
            // Runs on ThreadCalcSin. The sizes are rounded through Make2inX first, and arr2 gets
            // countMaxEl_2 samples of two tones plus noise.
            countMaxEl_1 = (int)proc_func_const.proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = (int)proc_func_const.proc.Make2inX(countMaxEl_2);
            countBase = (int)proc_func_const.proc.Make2inX(countBase);

            arr2 = new double[countMaxEl_2];

            // These locals shadow the static properties: the first tone uses frequency _dF1 and
            // amplitude dTpause (15), and the second uses frequency _dF2 and amplitude _dA2 (20).
            double dTpause = ФП_Zвх_линия_RZ.dTpause,
                   dA = _dA2,
                    dF1 = _dF1,
                    dF2 = _dF2;
            Random rand = new Random();
            #region "Создание массива синуса"
            string st = null, st1 = null;
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "Начинаем заполнять массив синусом");
                }));
            DateTime startTime = DateTime.Now;
            bool b = false;
            for (int i1 = 0; i1 < countMaxEl_2; i1++)
            {
                if (boStopCalcSin) break;
                // Noise term: a random sign times a value in [0, 0.1).
                double d__ = (rand.NextDouble() > 0.5 ? 1 : -1) * (rand.NextDouble() / 10);
                if (b) proc_func_const.proc.ThreadSleep(1);
                TimeSpan timeSpan1 = DateTime.Now - startTime;
                // Sample time is i1/(sample_rate·1000): with 2500 one step is 0.4 µs, so the 100
                // kHz tone repeats every 25 samples. boStopCalcSin is checked before each sample.
                arr2[i1] = dTpause * (Math.Sin(2 * Math.PI * dF1 * (i1 / (sample_rate * 1000.0)))) + dA * Math.Sin(2 * Math.PI * dF2 * (i1 / (sample_rate * 1000.0))) + d__;
                // Progress is reported at the 25 %, 50 % and 75 % indices; st is cleared after
                // each is queued so every message goes out once.
                if (i1 == countMaxEl_2 / 4) st = String.Format("ФП Zвх Заполнили на 25%, за {0} сек", timeSpan1.TotalSeconds);
                if (i1 == countMaxEl_2 / 2) st = String.Format("ФП Zвх Заполнили на 50%, за {0} сек", timeSpan1.TotalSeconds);
                if (i1 == countMaxEl_2 / 4 * 3) st = String.Format("ФП Zвх Заполнили на 75%, за {0} сек", timeSpan1.TotalSeconds);
                if (st != null)
                {
                    st1 = st;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, st1);
                    }));
                    st = null;
                }
            }
            if (boStopCalcSin) st = "ФП Zвх Прервали расчёт";
            else
            {
                TimeSpan timeSpan2 = DateTime.Now - startTime;
                st = String.Format("ФП Zвх Заполнили массив, за {0} сек", timeSpan2.TotalSeconds);
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, st);
            }));
            // CalcSin flips boCalcSin back to false, restoring the button caption and indicator;
            // after a stop request that call is skipped because the stopping call already made it.
            if (!boStopCalcSin) CalcSin(); // перекинуть в контрол true
            #endregion

        }

        /// <summary>
        /// cтарт генерации выборки синуса 
        /// </summary>
        private void CalcSin()
        {
            // Toggle: the first call starts DoCalcSin on a new thread, and the next sets
            // boStopCalcSin and waits up to 100 ms for it. Dispatcher.Invoke is needed because
            // DoCalcSin also calls this method from its worker thread.
            boCalcSin = !boCalcSin;
            Dispatcher.Invoke(new Action(() =>
            {
                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));

            if (boCalcSin)
            {
                ClearPointsGraphRZ(0);
                boStopCalcSin = false;
                ThreadCalcSin = new Thread(DoCalcSin);
                ThreadCalcSin.Start();
            }
            else
            {
                boStopCalcSin = true;
                if (ThreadCalcSin != null) ThreadCalcSin.Join(100);
            }
        }

        /// <summary>
        /// FFT расчёт корреляции выборки синуса с FFT 
        /// </summary>
        public void DoCalcFFT()
        {
            // Runs on ThreadCalcFFT and analyses arr2 in 65 536-sample blocks. Each block is
            // transformed, its bins around _dFc are moved down to start at bin 1, transformed back
            // and normalised, and the results are placed one after another in ForIFFT. ForIFFT is
            // then decimated into arr3 and transformed once more to find components near _dFc;
            // only progress messages leave the method.
            String st = "ФП Zвх Начинаем расчитывать FFT";
            string stBegin = st;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, stBegin);
            }));

            DateTime startTime1 = DateTime.Now, startTime, startTimeStep;
            startTime = startTime1;
            TimeSpan timeSpan2 = DateTime.Now - startTime;
            // This local N, the block length, shadows the field N used by Shot and Calc_R_Z_Fi.
            int N = 65536;
            {
                int iCount = arr2 == null ? 0 : arr2.Length;
                int np = proc_func_const.proc.Make2inX(iCount);
                // Processing needs arr2 to exist and its length to be no smaller than Make2inX of
                // that length; otherwise only a message is sent.
                if (np > iCount || arr2 == null)
                {
                    st = string.Format("ФП Zвх Ошибочка пришло {1}, а надо {0} выборок", np, iCount);
                    string stCount = st;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, stCount);
                    }));
                }
                else
             {
                    st = string.Format("ФП Zвх Пришло {0} выборок для обработки", iCount);
                    string stCount = st;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, stCount);
                    }));

                    if (!boStopCalcFFT)
                    {
                        #region расчёт БПФ 65536 точек

                        st = String.Format("ФП Zвх Начинаем обработку");
                        string stProc = st;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, stProc);
                        }));

                        Proc.Complex[] ForIFFT = new Proc.Complex[arr2.Length];

                        // j whole blocks fit in arr2; with 4 194 304 samples j = 64, and a tail
                        // shorter than a block is not processed.
                        int j = iCount / N;

                        // Bin limits of the kept band: _dFc ∓ N/4, that is ±16 384 Hz, converted
                        // to bins of a 65 536-point FFT at sample_rate·1000 samples/s. With _dFc
                        // 100 000 and sample_rate 2500: (83 616/2 500 000)·65 536 ≈ 2191 and (116
                        // 384/2 500 000)·65 536 ≈ 3050. count3dB only appears in a progress
                        // message.
                        int count3dB1 = (int)(N * ((_dFc - N / 4.0) / (sample_rate * 1000.0)));
                        int count3dB = (int)(N * ((_dFc) / sample_rate));
                        int count3dB2 = (int)(N * ((_dFc + N / 4.0) / (sample_rate * 1000.0)));

                        for (int i = 0; i < j; i++)
                        {
                            startTime = DateTime.Now;
                            if (boStopCalcFFT) break;
                            st = String.Format("ФП Zвх Цикл {0} из {1}", i + 1, j);
                            string stCycle = st;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, stCycle);
                            }));
                            #region расчёт БПФ одного 65536 точечного сектора
                            double[] arr = new double[N];
                            try
                            {
                                // If the copy fails, arr stays all zeros and the block is still
                                // processed.
                                Array.Copy(arr2, i * N, arr, 0, N);
                            }
                            catch (ArgumentNullException) { }
                            catch (RankException) { }
                            catch (ArrayTypeMismatchException) { }
                            catch (InvalidCastException) { }
                            catch (ArgumentOutOfRangeException) { }
                            catch (ArgumentException) { }
                            if (boStopCalcFFT) break;
                            startTimeStep = DateTime.Now;
                            var outData = Proc.Fourier.FFT(arr);
                            st = String.Format("ФП Zвх Сделали {0} точечное БПФ за {1} сек", N, timeSpan2.TotalSeconds);
                            string stFft = st;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, stFft);
                            }));

                            if (boStopCalcFFT) break;
                            Proc.Complex[] ForOFFT = new Proc.Complex[outData.Length];
                            st = String.Format("ФП Zвх Сделали сдвиг вниз  {0}-{1}-{2}", count3dB1, count3dB, count3dB2);
                            string stShift = st;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, stShift);
                            }));

                            // Bins count3dB1..count3dB2−1 go into ForOFFT starting at index 1, and
                            // all other bins stay zero. The inverse transform therefore holds only
                            // this band, moved down by count3dB1 − 1 bins; with the example limits
                            // that is 859 bins.
                            Array.Copy(outData, count3dB1, ForOFFT, 1, count3dB2 - count3dB1);

                            startTimeStep = DateTime.Now;
                            var Out = Proc.Fourier.IFFT(ForOFFT);
                            if (boStopCalcFFT) break;

                            #region нормализация
                            // Each inverse-transform value is divided by the transform length.
                            for (int k = 0; k < Out.Length; k++)
                            {
                                if (boStopCalcFFT) break;
                                Out[k].Re = Out[k].Re / Out.Length;
                                Out[k].Im = Out[k].Im / Out.Length;
                            }
                            if (boStopCalcFFT) break;
                            #endregion
                            timeSpan2 = DateTime.Now - startTimeStep;
                            st = String.Format("ФП Zвх Сделали {0} точечное ОБПФ за {1} сек", N, timeSpan2.TotalSeconds);
                            string stIfft = st;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, stIfft);
                            }));
                            #region запись
                            try
                            {
                                // Each block's result goes to offset i·N, so ForIFFT, sized like
                                // arr2, keeps the blocks in their original order.
                                Out.CopyTo(ForIFFT, i * N);
                                if (boStopCalcFFT) break;
                            }
                            catch (ArgumentNullException) { }
                            catch (ArgumentOutOfRangeException) { }
                            catch (ArgumentException) { }
                            catch (ArrayTypeMismatchException) { }
                            catch (RankException) { }
                            catch (InvalidCastException) { }
                            #endregion
                            #endregion
                            timeSpan2 = DateTime.Now - startTime;
                            st = String.Format("ФП Zвх Цикл {0} из {1} закончен за {2} mсек", i + 1, j, timeSpan2.TotalMilliseconds);
                            string stCycleEnd = st;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, stCycleEnd);
                            }));
                        }
                        // Decimation: every (j/Rez)-th value of ForIFFT goes into arr3, which
                        // holds N·Rez values. With j 64 and Rez 4 the step is 16, and 4 194 304/16
                        // = 262 144 = 65 536·4 fills arr3 exactly.
                        int Rez = 4;
                        Proc.Complex[] arr3 = new Proc.Complex[N * Rez];
                        int j1 = 0;
                        for (int i = 0; i < ForIFFT.Length; j1++, i += j / Rez)
                        {
                            arr3[j1] = ForIFFT[i];
                        }
                        if (!boStopCalcFFT)
                        {
                            st = "Проредили выборки, делаем БПФ полученого массива";
                            string stDecim = st;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, stDecim);
                            }));

                            if (!boStopCalcFFT)
                            {
                                var outData2 = Proc.Fourier.FFT(arr3);
                                timeSpan2 = DateTime.Now - startTime;
                                int len = arr3.Length / 2;
                                st = String.Format("ФП Zвх Сделали окончательное {0} точечное БПФ за {1} сек", len, timeSpan2.TotalSeconds);
                                string stFinalFft = st;
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, stFinalFft);
                                }));
                                // d8 is a frequency offset for the band's first bin:
                                // sample_rate·1000·(count3dB1 − 1)/len, with len half of arr3.
                                // With the example values that is 2 500 000·2190/131 072 ≈ 41 771.
                                double d8 = sample_rate * 1000 * (count3dB1 - 1) / (len);
                                double dFpolosa_PlusMax1 = -9999, dFpolosa_1 = -9999;
                                // Only the first half of the spectrum is scanned. A bin counts
                                // when 2·|X|/length reaches 0.005, and its frequency is mapped
                                // back as d5 = (Rez/2)·(d4 + d8). Since d5 grows with the bin
                                // index, dFpolosa_1 ends as the highest qualifying d5 inside _dFc
                                // ± 16 384.
                                for (int i1 = 0; i1 < outData2.Length / 2; i1++)
                                {
                                    double Re = outData2[i1].Re;
                                    double Im = outData2[i1].Im;

                                    double sss = Re * Re + Im * Im;
                                    double sssLog = 2 * Math.Sqrt(sss) / outData2.Length;

                                    if (Math.Abs(sssLog) >= 0.005)
                                    {
                                        double d4, d5;
                                        d4 = (sample_rate / j * 1000.0 * 2) * (i1) / outData2.Length;
                                        d5 = (Rez / 2.0) * (d4 + d8);
                                        if (d5 >= _dFc - 16384 && d5 <= _dFc + 16384)
                                        {
                                            if (dFpolosa_PlusMax1 < 0) dFpolosa_1 = d5;
                                            if (d5 > dFpolosa_1) dFpolosa_1 = d5;
                                        }
                                    }
                                }
                                timeSpan2 = DateTime.Now - startTime;
                                st = String.Format("ФП Zвх Запихнули в график данные БПФ за {0} сек", timeSpan2.TotalSeconds);
                                string stGraph = st;
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, stGraph);
                                }));
                            }
                        }
                        #endregion
                    }
                }
            }
            timeSpan2 = DateTime.Now - startTime1;
            st = String.Format("ФП Zвх Расчет FFT закончен за {0} сек", timeSpan2.TotalSeconds);
            string stEnd = st;
            Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, stEnd);
                                }));
            // As in DoCalcSin, CalcFFT flips the run flag back and restores the button; a stop
            // request has already done this.
            if (!boStopCalcFFT) CalcFFT(); // перекинуть в контрол false => true
        }

        /// <summary>
        /// Перезапуск расчёта Синуса и шума кнопкой
        /// </summary>
        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }

        /// <summary>
        /// старт расчёта FFT
        /// </summary>
        private void CalcFFT()
        {
            // Same toggle as CalcSin: start DoCalcFFT on a new thread, or set boStopCalcFFT, which
            // it checks between steps, and wait up to 100 ms.
            boCalcFFT = !boCalcFFT;
            Dispatcher.Invoke(new Action(() =>
            {
                btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
                indFind_FFT.IsFlashed = boCalcFFT;
            }));

            if (boCalcFFT)
            {
                boStopCalcFFT = false;
                ThreadCalcFFT = new Thread(DoCalcFFT);
                ThreadCalcFFT.Start();
            }
            else
            {
                boStopCalcFFT = true;
                if (ThreadCalcFFT != null) ThreadCalcFFT.Join(100);
            }
        }

        /// <summary>
        /// кнопка старта FFT
        /// </summary>
        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }
        #region RZ

        /// <summary>
        /// Кнопка стереть результаты бегунков и графика 
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Clears every table and series and resets the axes; AutoShot also calls this at sweep
            // start, and it restarts the startTime_GetRMS timestamp.
            startTime_GetRMS = DateTime.Now;
            ClearPointsAllGraphRZ();
            oxypGraphRZ.ResetAllAxes();
            oxypGraphRZ.RefreshPlot(false);
        }

        /// <summary>
        /// Кнопка Автомаштаба по оси У
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {

            // Every axis except the frequency axis (index 1) gets limits from
            // SetMin_Graph/SetMax_Graph of its data range; then all axes are reset and the plot
            // redrawn.
            if (mm != null)
            {
                if (mm.ModelRZ != null && mm.ModelRZ.Axes != null)
                {
                    for (int i = 0; i < mm.ModelRZ.Axes.Count; i++)
                    {
                        if (i == 1) continue;
                        mm.ModelRZ.Axes[i].Minimum = proc_func_const.proc.SetMin_Graph(mm.ModelRZ.Axes[i].DataMinimum);
                        mm.ModelRZ.Axes[i].Maximum = proc_func_const.proc.SetMax_Graph(mm.ModelRZ.Axes[i].DataMaximum);
                    }
                }
            }
            oxypGraphRZ.ResetAllAxes();
            oxypGraphRZ.RefreshPlot(false);
        }
        #endregion
        #endregion
        #region RetomFFT_H64
        /// <summary>
        /// Кнопка АВТОСТАРТ
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            // Toggles the Start_Stop mode, which is separate from the AutoShot sweep. While it is
            // on, the sweep branches of ReceiveMsg are blocked by their !boStart_Stop guards, the
            // attenuation button is disabled and the Shot/AutoShot buttons are enabled.
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop;
            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled =
                ___Button___AutoShot_.IsEnabled = boStart_Stop;

            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                #region запись в лог стартовых значений частот и переодичности опроса

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "R, |Z|  передача длинны выборки");
                }));

                // Previous data are cleared before the meter is configured.
                ClearPointsAllGraphRZ();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "R, |Z|  СТАРТ RMS");
                }));
                #endregion

                #region Калибровка нуля
                // Zero calibration is offered only when mediator.boMakeZero is set and the user
                // answers Yes. Meter types 0–3 send command 55 under code 80 and wait 30 000 ms,
                // while type 4 and any other value use code 20 and 10 000 ms; timeZero is also
                // handed to the waiting message box.
                if (mediator.boMakeZero &&
                    proc_func_const.MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек", "Внимание !!!", MessageBoxButton.YesNo
                        , MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                {
                    long SERVO_GROUP_ADC_AMPLITUDE = 20;
                    uint timeZero = 10000;
                    switch (iCheckPribor)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            SERVO_GROUP_ADC_AMPLITUDE = 80;
                            timeZero = 30000;
                            break;
                        case 4:
                            SERVO_GROUP_ADC_AMPLITUDE = 20;
                            timeZero = 10000;
                            break;
                    }
                    SendMsg(SERVO_GROUP_ADC_AMPLITUDE, 55, null);
                    proc_func_const.MessageBoxEx.Show(string.Format("ФП Zвх Подождите {0} сек. производится калибровка нуля", timeZero / 1000.0), "Внимание !!!", MessageBoxButton.OK
                        , MessageBoxImage.Asterisk, timeZero, true);
                }
                #endregion
                SendMsg(20, 63, 100u);
                SendMsg(20, 15, (Byte)iPredelU);
                // dTizm is rounded to the nearest whole number by adding 0.5 before the cast: 48
                // stays 48, and 12.6 would become 13.
                SendMsg(20, 56, (uint)(dTizm + 0.5));
                SendMsg(20, 21, (byte)iRin);

                SendMsg(20, 1);

                SendMsg(20, 60);

                SendMsg(20, 901); // начали опрос

                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";
                // Stopping: boStopRZ ends a running DoRZ loop. If DoRZ was enabled, the sweep is
                // toggled off through AutoShot and every worker thread is stopped before the meter
                // is released.
                boStopRZ = true;
 #region запись в лог стартовых значений частот и переодичности опроса
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "R, |Z|  СТОП накопления и размыкаем вых реле");
                        }));
                #endregion
                // мне главное окно сообщает о стоп опроса
                if (boStartRZ)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }


                // The window itself is passed with command 2, followed by 902 under the same code.
                SendMsg(20, 2, this);
                SendMsg(20, 902);
                // авторазмер по У
                ___AutoMashtab__Click(null, null);
            }
            ___Button___Shot_.IsEnabled =
            ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

         /// <summary>
        /// Кнопка однократного полу
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            // Sizes the sample block for the current frequency and requests it. N = 50 000
            // 000/(iCountDiv·f) is the samples in one signal period, raised to at least 10 232.
            // Example: 100 kHz gives 62.5 → 62 → 10 232, while 500 Hz gives 12 500.
            boRZReadyRead_Ampl = false;
            try
            {
                N = (uint)(50.0 * 1.0 * 1000.0 * 1000.0 / (iCountDiv * proc_func_const.proc.CheckZero(dFtek, proc_func_const.Constants.MIN_FREQ_GEN_1 < dF1 ? dF1 : proc_func_const.Constants.MIN_FREQ_GEN_1)));
                N_rms = (uint)(50.0 * 1.0 * 1000.0 * 1000.0 / iCountDiv / 40.0);

                if (N < 10232) N = 10232;

                // N_rms is made equal to N, and 4·N_rms values are requested, twice the 2·N
                // interleaved values Calc_R_Z_Fi checks for.
                N_rms = N;
                SendMsg(80, 903, N_rms * 4);
                SendMsg(80, 82);
            }
            catch (Exception ex)
            {
                // On failure the sweep keeps moving: the point is marked ready and the frequency
                // stepped by dF as if data had been processed.
                Console.WriteLine(ex);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "R, |Z|  запрос на данные однократно ОШИБКА");
                }));
                boReadyGetData = true;
                ReceiveMsg(100000, 22, dF);
            }
        }

        /// <summary>
        /// Кнопка Старт-Стоп АВТОСТАРТ
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Only one check may run at a time across the parent's slots: if any slot other than
            // iCountФП is set, a message is shown and nothing is toggled.
            if (wParetn != null)
            {
                MainManualWindow mmWindow = (MainManualWindow)wParetn;
                if (mmWindow != null && mmWindow.arrboStart != null)
                {
                    for (int i = 0; i < mmWindow.arrboStart.Length; i++)
                    {
                        if (i == iCountФП) continue;
                        if (mmWindow.arrboStart[i])
                        {
                            proc_func_const.MessageBoxEx.Show(string.Format("Нельзя одновременно запускать несколько проверок"), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                            return;
                        }
                    }
                    // The slot receives the state the sweep is about to enter, because
                    // boStart_StopRZ is flipped only below.
                    mmWindow.arrboStart[iCountФП] = !boStart_StopRZ;
                }
            }
            ___Button___Shot_.IsEnabled = boStart_StopRZ;

            // boStart and boStart_StopRZ flip together; while running, the controls that change
            // units, attenuation, report, save and load are disabled.
            boStart = boStart_StopRZ = !boStart_StopRZ;
            cb_dB_V.IsEnabled = !boStart_StopRZ;
            __btn3dB.IsEnabled = !boStart_StopRZ;
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopRZ;
            ClearParam();
            // boNeedClear makes ReceiveMsg clear the read-outs on the next message it receives.
            boNeedClear = true;
            btnStartStop.IsChecked = boStart_StopRZ;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, String.Format("ФП Zвх линия RZ {1} {0}", DateTime.Now, boStart_StopRZ ? "СТАРТ" : "СТОП"));
                            // The progress bar is set to span dF1..dF2 on the current dispatcher,
                            // in a queued call.
                            pbWork.Minimum = pbWork.Value = dF1;
                            pbWork.Maximum = dF2;
                        }));
            if (boStart_StopRZ)
            {
                #region переменные расчёта
                RepeatPoint = 0;
                // A new sweep starts with no band and no retry history.
                dFpolosa_Right =
                dFpolosa =
                    dFpolosa_Left = dFpolosa_Central = dAtek = double.MinValue;
                #endregion
                double timeout = 5.0;
                DateTime startTime;

                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                bNumberActiveGraph = 1;
                #region запись в лог стартовых значений частот и переодичности опроса

                ___Button___Button1__Click(null, null);
                oxypGraphRZ.RefreshPlot(true);
                // The sweep starts at dF1; ___Button___Button1__Click above has already cleared
                // the data and reset the axes.
                dFtek = dF1;
                dStep = 0.1;
                // boStopRZ must be false before the thread starts, or DoRZ's loop exits at once.
                boStopRZ = false;
                ThreadRZ = new Thread(DoRZ);
                ThreadRZ.Start();
                #endregion

                startTime = DateTime.Now;
                // Busy-waits up to 5 s for the thread to report alive, printing to the console on
                // each pass.
                while (!ThreadRZ.IsAlive)
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds / 1000d > timeout)
                    {
                        System.Windows.MessageBox.Show("Запуск процедуры измерения R, |Z| не удался\nРаботоспособность программы не гарантируется", "Внимание !!!",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                // Once the thread is alive, DoRZ is held idle (boStartRZ false) and the counters
                // reset while meters and generator are configured; boStartRZ becomes true only at
                // the end, which starts DoRZ's timeout.
                if (ThreadRZ.IsAlive)
                {
                    gr_parametrs.IsEnabled = false;
                    boStartRZ = false;
                    boRZReadyRead_Ampl = false;
                    boRZReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    {
                        #region запись в лог стартовых значений частот и переодичности опроса
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "R, |Z|  СТАРТ ");
                        }));
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "R, |Z|  СТАРТ измерителя");
                        }));
                        #endregion

                        // iCountDiv, the same divisor Shot and Calc_R_Z_Fi apply to 50 000 000,
                        // goes to the code-20 meter here and to the code-80 meter below.
                        SendMsg(20, 53, (byte)iCountDiv);
                        SendMsg(20, 15, (Byte)iPredelU);
                        SendMsg(20, 21, (byte)iRin);

                        SendMsg(20, 60);

                        SendMsg(20, 1);
                        SendMsg(80, 53, (byte)iCountDiv);
                        SendMsg(80, 60);

                        // The code-80 meter is started with three arguments: 3, the HF range
                        // iPredelUвч and 0.
                        SendMsg(80, 1,
                            (byte)3, (byte)iPredelUвч,
                            (byte)0);

                        SendMsg(20, 902);

                        // мне главное окно сообщает о стоп опроса
                        SendMsg(80, 902);

                        // усреднение измерителей
                        startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;

                        #region запись в лог стартовых значений частот и переодичности опроса
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "R, |Z|  СТАРТ generator");
                        }));
                        #endregion

                        // Настройка и генерация
                        SendMsg(10, 29, (Byte)(iRout + 1));
                        // The generator gets output resistance index iRout + 1, frequency dFtek
                        // and level dU, is started with command 1, and frequency and level are
                        // sent again afterwards.
                        SendMsg(10, 30, 0);
                        SendMsg(10, 22, dFtek);
                        SendMsg(10, 24, dU);
                        dAout = dU;

                        SendMsg(10, 1);
                        SendMsg(10, 22, dFtek);
                        SendMsg(10, 24, dU);
                        // One generator setting has now been sent; boRZReadySend_Gen true lets the
                        // first frequency step in ReceiveMsg pass its guard.
                        ui32_GenSend = 1;
                        ui32_MultSendGet = 0;
                        boRZReadySend_Gen = true;
                        boRZReadyRead_Ampl = false;

                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "R, |Z| начинаем ");
                        }));
                        boStartRZ = true;
                        // After a 100 ms pause the level is sent once more, following the enable
                        // of boStartRZ.
                        proc_func_const.proc.ThreadSleep(100);
                        SendMsg(10, 24, dU);
                    }
                }
                else
                {
                    // The thread did not start: the flags are reset and AutoShot is called again,
                    // which flips the sweep back to stopped.
                    boStartRZ = false;
                    boStopRZ = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "R, |Z| опрос не запустился");
                    }));
                    AutoShot(null, null);
                }
            }
            else
            {
                // Stopping: the axes are rescaled and _3dB_Click moves the marker and recomputes
                // the band. Then the generator is stopped with 10/2, both inputs and the output
                // are stopped, parameter editing is re-enabled and the worker threads are stopped.
                ___AutoMashtab__Click(null, null);
                _3dB_Click(null, null);
                ___Button___Старт_.Content = "Старт";

                SendMsg(10, 2);
                StopIn1();
                StopIn2();
                StopOut1();
                boRZReadyRead_Ampl = false;
                gr_parametrs.IsEnabled = true;
                boStartRZ = false;
                boStopRZ = true;
                RequestStopThread();
                ClearParam();
                ___AutoMashtab__Click(null, null);
            }
        }
        #region группа RadioButton
        /// <summary>
        /// Меняем предел основного измерителя
        /// </summary>
        private void onPredelU()
        {
            // Shows iPredelU on the three range buttons: all are cleared, then 1 checks LoPredel,
            // 2 HiPredel and 3 MidPredel.
            if (winФП_Zвх_линия_RZ != null)
            {
                if (winФП_Zвх_линия_RZ.LoPredel.IsChecked.HasValue) winФП_Zвх_линия_RZ.LoPredel.IsChecked = false;
                if (winФП_Zвх_линия_RZ.MidPredel.IsChecked.HasValue) winФП_Zвх_линия_RZ.MidPredel.IsChecked = false;
                if (winФП_Zвх_линия_RZ.HiPredel.IsChecked.HasValue) winФП_Zвх_линия_RZ.HiPredel.IsChecked = false;

                switch (iPredelU)
                {
                    case 1:
                        {
                            if (winФП_Zвх_линия_RZ.LoPredel.IsChecked.HasValue) winФП_Zвх_линия_RZ.LoPredel.IsChecked = true;
                            break;
                        }
                    case 2:
                        {
                            if (winФП_Zвх_линия_RZ.HiPredel.IsChecked.HasValue) winФП_Zвх_линия_RZ.HiPredel.IsChecked = true;
                            break;
                        }
                    case 3:
                        {
                            if (winФП_Zвх_линия_RZ.MidPredel.IsChecked.HasValue) winФП_Zвх_линия_RZ.MidPredel.IsChecked = true;
                            break;
                        }
                    // Any other value checks HiPredel and resets iPredelU to 2, whose setter runs
                    // this method once more with a valid value.
                    default:
                        {
                            winФП_Zвх_линия_RZ.HiPredel.IsChecked = true;
                            iPredelU = (byte)(2);
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Измерение - Сменился предел основного измерителя
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            // Reverse mapping from the checked button, tested in the order Lo, Mid, Hi; with none
            // checked the range becomes 2.
            if (winФП_Zвх_линия_RZ.LoPredel.IsChecked.HasValue) { if (winФП_Zвх_линия_RZ.LoPredel.IsChecked.Value) { iPredelU = (byte)1; return; } }
            if (winФП_Zвх_линия_RZ.MidPredel.IsChecked.HasValue) { if (winФП_Zвх_линия_RZ.MidPredel.IsChecked.Value) { iPredelU = (byte)3; return; } }
            if (winФП_Zвх_линия_RZ.HiPredel.IsChecked.HasValue) { if (winФП_Zвх_линия_RZ.HiPredel.IsChecked.Value) { iPredelU = (byte)2; return; } }
            iPredelU = (byte)2;
        }

        /// <summary>
        /// Меняем предел ВЧ измерителя
        /// </summary>
        private void onPredelUвч()
        {
            // HF range: 1 checks LoPredel1 and 2 checks HiPredel1; any other value checks
            // HiPredel1 and resets iPredelUвч to 2.
            if (winФП_Zвх_линия_RZ != null)
            {
                if (winФП_Zвх_линия_RZ.LoPredel1.IsChecked.HasValue) winФП_Zвх_линия_RZ.LoPredel1.IsChecked = false;
                if (winФП_Zвх_линия_RZ.HiPredel1.IsChecked.HasValue) winФП_Zвх_линия_RZ.HiPredel1.IsChecked = false;

                switch (iPredelUвч)
                {
                    case 1:
                        {
                            if (winФП_Zвх_линия_RZ.LoPredel1.IsChecked.HasValue) winФП_Zвх_линия_RZ.LoPredel1.IsChecked = true;
                            break;
                        }
                    case 2:
                        {
                            if (winФП_Zвх_линия_RZ.HiPredel1.IsChecked.HasValue) winФП_Zвх_линия_RZ.HiPredel1.IsChecked = true;
                            break;
                        }
                    default:
                        {
                            winФП_Zвх_линия_RZ.HiPredel1.IsChecked = true;
                            iPredelUвч = (byte)(2);
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Измерение - Сменился предел ВЧ измерителя
        /// </summary>
        private void onPredelUвч(object sender, RoutedEventArgs e)
        {
            if (winФП_Zвх_линия_RZ.LoPredel1.IsChecked.HasValue) { if (winФП_Zвх_линия_RZ.LoPredel1.IsChecked.Value) { iPredelUвч = (byte)1; return; } }
            if (winФП_Zвх_линия_RZ.HiPredel1.IsChecked.HasValue) { if (winФП_Zвх_линия_RZ.HiPredel1.IsChecked.Value) { iPredelUвч = (byte)2; return; } }
            iPredelUвч = (byte)2;
        }
        /// <summary>
        /// Смена сопротивления в аглоритме
        /// </summary>
        void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox ListProg = sender as ComboBox;
            if (ListProg != null)
            {
                int ii = ListProg.SelectedIndex;
                iRin = (byte)ii;
                // While the sweep runs, a new meter resistance is sent immediately, to the meter
                // and as notice 121 to the other input-1 windows.
                if (boStart_Stop)
                {
                    SendMsg(121, 21, (byte)iRin);
                    SendMsg(20, 21, (byte)iRin);
                }
            }
        }

        #endregion

        #region Thread

        #region Thread построение графика RZ
        /// <summary>
        /// построение графика RZ
        /// </summary>
        public void DoRZ()
        {
            // Watchdog loop on ThreadRZ that re-sends the current point when the sweep makes no
            // progress. Time counts only while boStartRZ is true; whenever the loop sees it false,
            // during AutoShot setup or while a ReceiveMsg handler works, the timer restarts and
            // the loop sleeps 20 ms. The first timeout is 3 s (timeout/10) and later ones are 30
            // s.
            double timeout = 30.0;
            DateTime startTime = DateTime.Now;
            bool bo1 = true;
            while (boStopRZ == false)
            {
                if (!boStartRZ)
                {
                    startTime = DateTime.Now;
                    proc_func_const.proc.ThreadSleep(20);
                }
                else
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds / 1000d > (bo1 ? timeout / 10 : timeout))
                    {
                        bo1 = false;
                        // Both flags are set just before they are tested, so every expired timeout
                        // goes on to the re-send below.
                        boRZReadySend_Gen = true;
                        boRZReadyRead_Ampl = false;
                        {
                            if (!boRZReadySend_Gen)
                            {
                                proc_func_const.proc.ThreadSleep(40);
                            }
                            else
                            {
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, "ФП_Zвх_линия_RZ DoRZ");
                                }));

                                if (!boRZReadyRead_Ampl)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        boRZReadySend_Gen = false;
                                        string st;
                                        // After more than three repeats at one frequency the point
                                        // is skipped. Example: at 100 000 Hz with dF 1 000,
                                        // timeouts count RepeatPoint 1, 2, 3 and 4, and the fifth
                                        // moves to 101 000 Hz with the count reset.
                                        if (RepeatPoint > 3) { st = string.Format("ФП Zвх ФП_Zвх_линия_RZ DoRZ send U пропуск точки {0} Гц, {1}", dFtek, DateTime.Now); dFtek += dF; RepeatPoint = 0; }
                                        else { RepeatPoint++; st = string.Format("ФП Zвх ФП_Zвх_линия_RZ DoRZ send U повтор {1} точки {0} Гц, {2}", dFtek, RepeatPoint, DateTime.Now); }

                                        // Passing dF2 here ends the sweep the same way as the
                                        // 100000 branch of ReceiveMsg; return leaves only the
                                        // delegate, and the loop then ends because boStopRZ is
                                        // true.
                                        if (dFtek > dF2)
                                        {
                                            AutoShot(null, null);
                                            boStopRZ = true;

                                            if (cbGraph_Scan) AutoShot(null, null);


                                            return;
                                        }
                                        // Frequency and level are re-sent, and boReadyGetData true
                                        // lets the next 111/171 notification request data;
                                        // startTime is assigned inside the delegate, which Invoke
                                        // runs before the loop continues.
                                        SendMsg(10, 22, dFtek);
                                        SendMsg(10, 24, dU);
                                        ui32_GenSend++;
                                        boReadyGetData = true;
                                        SendMsg(10001, 1, st);
                                        startTime = DateTime.Now;
                                    }));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Остановка всех thread
        /// </summary>
        protected void RequestStopThread()
        {
            // Stops the three worker threads: each stop flag is set, then each thread gets up to
            // 100 ms to finish before Abort, and its reference is dropped. DoRZ checks boStopRZ on
            // every pass; DoCalcSin and DoCalcFFT check their flags between steps.
            boStopRZ = true;
            if (ThreadRZ != null)
            {
                ThreadRZ.Join(100);
                ThreadRZ.Abort();
            }
            ThreadRZ = null;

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

        public override void RequestStopAllThread()
        {
            // The base class's request to stop every thread maps to the same shutdown as the Stop
            // button.
            RequestStopThread();
        }


        #endregion
        #endregion

        #region"Принудительная смена параметров графиков"
        #region "Мои мин и макс"
        /// <summary>
        /// установить выбранный минимум и максимум по бегункам
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // Applies the manual limits: the impedance and frequency axes are cleared to NaN and
            // reset, then only the limits whose checkboxes are set are forced.
            if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
            {
                mm.ModelRZ.Axes[0].Maximum = double.NaN;
                mm.ModelRZ.Axes[0].Minimum = double.NaN;
                mm.ModelRZ.Axes[1].Maximum = double.NaN;
                mm.ModelRZ.Axes[1].Minimum = double.NaN;
            }
            oxypGraphRZ.ResetAllAxes();
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin) oxypGraphRZ.ResetAllAxes();
            else
                if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                {
                    if (cbYmax) mm.ModelRZ.Axes[0].Maximum = dYmax;
                    if (cbYmin) mm.ModelRZ.Axes[0].Minimum = dYmin;
                    if (cbXmax) mm.ModelRZ.Axes[1].Maximum = dXmax;
                    if (cbXmin) mm.ModelRZ.Axes[1].Minimum = dXmin;
                }
            oxypGraphRZ.RefreshPlot(true);
        }
        #endregion

        #region группа RadioButton

        void onRout(object sender, SelectionChangedEventArgs e)
        {
            ComboBox ListProg = sender as ComboBox;
            if (ListProg != null)
            {
                int ii = ListProg.SelectedIndex;
                iRout = (byte)ii;
                // While Start_Stop is on, the new output resistance goes straight to the generator
                // with the same +1 offset used when the sweep starts.
                if (boStart_Stop) SendMsg(10, 29, (byte)(iRout + 1));
            }
        }
        #endregion
        #endregion
        #region методы Axe

        /// <summary>
        /// Изменение надписи на оси OY
        /// </summary>
        /// <param name="stTitleY">входное значение названия</param>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            // Renames the Y axis and refreshes the marker text. All data are cleared unless a file
            // is being loaded (boLoad), and when bo is true the axes are reset and the plot
            // redrawn.
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
            {
                mm.ModelRZ.Axes[0].Title = stTitleY == null
                                        ? string.Empty
                                        : stTitleY;
                if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                    mm.ModelRZ.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title));
            }
            // boLoad is true only while AfterLoadXmlFileGraph runs onSetIzmeritel, so a load keeps
            // its points.
            if (!boLoad) ClearPointsAllGraphRZ();

            if (oxypGraphRZ != null && bo)
            {
                oxypGraphRZ.ResetAllAxes();
                oxypGraphRZ.RefreshPlot(false);
            }
        }

        #endregion

        #region вывод графика dB или В
        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region Выгрузить таблицу в Вордик

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }
        #endregion

        #region ВИЗУАЛИЗАЦИЯ ПО ОСИ У

        private void ChangeYAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
            {
                // A marker outside the visible impedance range moves to its middle: with a visible
                // range of 0..200 and the marker at 500, it goes to 100 and its label is
                // rewritten.
                if (((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y > mm.ModelRZ.Axes[0].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y < mm.ModelRZ.Axes[0].ActualMinimum)
                {
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y = (mm.ModelRZ.Axes[0].ActualMaximum + mm.ModelRZ.Axes[0].ActualMinimum) / 2.0;
                    mm.ModelRZ.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title));
                }
            }
        }

        #endregion

        #region кнопка Затухания
        /// <summary>
        /// Toggles bo3db and places the marker at Y = 500 when the first series with points and a
        /// title is found. It then recomputes band edges through OnAnnotation and redraws; a
        /// missing annotation throws inside the try and the catch swallows it.
        /// </summary>
        void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null && mm.ModelRZ.Series.Count > 0)
            {
                try
                {
                    int i;
                    LineSeries ss = (LineSeries)mm.ModelRZ.Series[0];
                    for (i = 0; i < mm.ModelRZ.Series.Count; i++)
                    {
                        ss = (LineSeries)mm.ModelRZ.Series[i];
                        if (ss.Points.Count > 0 && ss.Title != string.Empty) break;
                    }
                    // The marker moves only when the chosen series has points and the frequency
                    // axis exists.
                    if (ss.Points.Count > 0 && mm.ModelRZ.Axes.Count > 1)
                    {
                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y = 500;
                        mm.ModelRZ.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title));
                        OnAnnotation(null, null);
                        oxypGraphRZ.RefreshPlot(false);
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region Работа с графиками
        /// <summary>
        /// Кнопка загрузки настроек из файла xml
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {

            // The dialog starts in the Personal folder plus MainDir, or in the folder of the last
            // file stored under Возвр_ФП_Zвх_линия_RZ when one is recorded.
            String strDirFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            strDirFile = strDirFile.Replace("\\\\", "\\");

            string stdefoltpath = (string)proc_func_const.proc.GetReesterData((byte)proc_func_const.emItemsRegester.Возвр_ФП_Zвх_линия_RZ);

            if (!string.IsNullOrEmpty(stdefoltpath))
            {
                string stefilename2 = proc_func_const.proc.GetDirectoryName(stdefoltpath);
                if (!string.IsNullOrEmpty(stefilename2)) strDirFile = stefilename2;
            }


            // The proposed file name carries the current day, month and year separated by dots.
            DateTime dt = DateTime.Now; int iy = dt.Year, im = dt.Month, id = dt.Day;
            // Подготавливаем диалог для открытия файла
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_ФП_Zвх_линия,
                Filter = String.Format(Properties.Resources.strFilter_ФП_Zвх, Properties.Resources.strFilter_Ext_ФП_Zвх_линия),
                FileName = "RETOM_HF64_graph_" + id + "." + im + "." + iy + "." + Properties.Resources.strFilter_Ext_ФП_Zвх_линия,
                InitialDirectory = strDirFile
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dialog.FileName != "")
                {
                    // The chosen file becomes the stored default path; boLoadRestore false makes
                    // the load replace the plotted data.
                    proc_func_const.proc.SetReesterData((byte)proc_func_const.emItemsRegester.Возвр_ФП_Zвх_линия_RZ, dialog.FileName);
                    boLoadRestore = false;
                    LoadXmlFileGraph(dialog.FileName);
                    AfterLoadXmlFileGraph();
                }
            }

        }
        /// <summary>
        /// Дополнительные настройки после чтения графиков
        /// </summary>
        /// <returns>false - если обрыв выполнения</returns>
        public override bool AfterLoadXmlFileGraph()
        {
            // Recomputes band edges from the loaded marker and points, reapplies the meter
            // selection with boLoad set so that Axe_dB_V_Title keeps the loaded data, and then
            // reapplies the axis limits the same way ReceiveMsg does.
            base.AfterLoadXmlFileGraph();
            OnAnnotation(null, null);
            boLoad = true;
            onSetIzmeritel();
            boLoad = false;
            if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
            {
                mm.ModelRZ.Axes[0].Maximum = double.NaN;
                mm.ModelRZ.Axes[0].Minimum = double.NaN;
                mm.ModelRZ.Axes[1].Maximum = double.NaN;
                mm.ModelRZ.Axes[1].Minimum = double.NaN;
            }
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin) oxypGraphRZ.ResetAllAxes();
            else
                if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                {
                    if (cbYmax) mm.ModelRZ.Axes[0].Maximum = dYmax;
                    if (cbYmin) mm.ModelRZ.Axes[0].Minimum = dYmin;
                    if (cbXmax) mm.ModelRZ.Axes[1].Maximum = dXmax;
                    if (cbXmin) mm.ModelRZ.Axes[1].Minimum = dXmin;
                }
            oxypGraphRZ.RefreshPlot(true);
            return true;
        }

        /// <summary>
        /// Кнопка сохранения настроек и графика в файл xml
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {

            String strDirFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            strDirFile = strDirFile.Replace("\\\\", "\\");
            string stdefoltpath = (string)proc_func_const.proc.GetReesterData((byte)proc_func_const.emItemsRegester.Возвр_ФП_Zвх_линия_RZ);

            if (!string.IsNullOrEmpty(stdefoltpath))
            {
                string stefilename1 = proc_func_const.proc.GetDirectoryName(stdefoltpath);
                if (!string.IsNullOrEmpty(stefilename1)) strDirFile = stefilename1;
            }
            // The target folder is created if needed before the dialog opens in it.
            proc_func_const.proc.CheckCreateDirectory(strDirFile);
            DateTime dt = DateTime.Now; int iy = dt.Year, im = dt.Month, id = dt.Day;

            // Подготавливаем диалог подготовки файла для записи
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_ФП_Zвх_линия,
                Filter = String.Format(Properties.Resources.strFilter_ФП_Zвх, Properties.Resources.strFilter_Ext_ФП_Zвх_линия),
                FileName = "RETOM_HF64_graph_" + id + "." + im + "." + iy + "." + Properties.Resources.strFilter_Ext_ФП_Zвх_линия,
                InitialDirectory = strDirFile
            };
            // если получили путь к файлу для записи
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dialog.FileName != "")
                {
                    proc_func_const.proc.SetReesterData((byte)proc_func_const.emItemsRegester.Возвр_ФП_Zвх_линия_RZ, dialog.FileName);
                    boLoadRestore = false;
                    SaveXmlFileGraph(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Перегружаемая процедура записи хмл
        /// </summary>
        /// <param name="xmlfile">файл для записи</param>
        /// <returns>false если ошибка записи</returns>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Layout: the root RETOM-HF64 holds Info (timestamp, assembly version), the block from
            // WriteParametrs_RETOM, Parametrs and Data_Graph_RZ. Parametrs has the window limits,
            // Pribors, Generator, Izmeritel and Zatuh as children. Data_Graph_RZ holds one
            // Data_Graph with a Point per measurement of table 0.
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool bRezult = true;
            try
            {
                XmlTextWriter textWriter = new XmlTextWriter(xmlfile, Encoding.UTF8) { Formatting = Formatting.Indented };
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("RETOM-HF64");

                textWriter.WriteStartElement("Info");
                // The timestamp is written in round-trip form, and numbers below use the invariant
                // culture so LoadXmlFileGraph reads them the same on any system locale.
                textWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // LoadXmlFileGraph compares this version with the running assembly and asks before
                // loading a file from another version.
                textWriter.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                textWriter.WriteEndElement();

                WriteParametrs_RETOM(textWriter);

                textWriter.WriteStartElement("Parametrs");

                textWriter.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                textWriter.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));


                textWriter.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));
                textWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                textWriter.WriteStartElement("Window_Graph_MinX");
                textWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("Window_Graph_MinY");
                textWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteStartElement("Window_Graph_MaxX");
                textWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("Window_Graph_MaxY");
                textWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteComment("Пара приборов");
                textWriter.WriteStartElement("Pribors");
                textWriter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteComment("Данные генератора");
                textWriter.WriteStartElement("Generator");
                textWriter.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                textWriter.WriteAttributeString("F1", dF1.ToString(Ci));
                textWriter.WriteAttributeString("F2", dF2.ToString(Ci));
                textWriter.WriteAttributeString("Fstep", dF.ToString(Ci));
                textWriter.WriteAttributeString("U", dU.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteComment("Данные измерителя");
                textWriter.WriteStartElement("Izmeritel");
                textWriter.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                textWriter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                textWriter.WriteAttributeString("PredelUвч", iPredelUвч.ToString(Ci));
                textWriter.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteComment("Данные для расчёта затухания");
                textWriter.WriteStartElement("Zatuh");
                textWriter.WriteAttributeString("R1", dR1.ToString(Ci));
                textWriter.WriteAttributeString("R2", dR2.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteEndElement();

                textWriter.WriteComment("Данные графиков");
                textWriter.WriteStartElement("Data_Graph_RZ");
                // In restore mode (boLoadRestore) Data_Graph_RZ is written empty, without marker
                // or points.
                if (!boLoadRestore && mm != null && mm.ModelRZ != null)
                {
                    try
                    {
                        if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                            textWriter.WriteAttributeString("Marker_Horizontal_1", ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(Ci));
                        if (MainTc != null && MainTc.Tables != null)
                        {
                            textWriter.WriteAttributeString("Count_Graph", MainTc.Tables.Count.ToString(Ci));
                        }
                        {
                            textWriter.WriteComment("Данные  графика");
                            textWriter.WriteStartElement("Data_Graph");
                            if (MainTc != null && MainTc.Tables != null)
                            {
                                // Count_Points is written from the number of tables;
                                // LoadXmlFileGraph only uses it to skip a Data_Graph whose value
                                // is below 1.
                                textWriter.WriteAttributeString("Count_Points", MainTc.Tables.Count.ToString(Ci));
                                if (MainTc.Tables.Count > 0)
                                {
                                    // Only table 0 is written, one Point per measurement, with its
                                    // index N and the F, Z, R and FI values.
                                    for (int j = 0; j < MainTc.Tables[0].Measures.Count; j++)
                                    {
                                        double X = MainTc.Tables[0].Measures[j].F;
                                        double Y = MainTc.Tables[0].Measures[j].Z;
                                        double r = MainTc.Tables[0].Measures[j].R;
                                        double fi = MainTc.Tables[0].Measures[j].FI;
                                        textWriter.WriteStartElement("Point");
                                        textWriter.WriteAttributeString("N", j.ToString(Ci));
                                        textWriter.WriteAttributeString("F", X.ToString(Ci));
                                        // The attribute names "Z" and "R" match the ones the
                                        // loader reads.
                                        textWriter.WriteAttributeString("Z", Y.ToString(Ci));
                                        textWriter.WriteAttributeString("R", r.ToString(Ci));
                                        textWriter.WriteAttributeString("FI", fi.ToString(Ci));
                                        textWriter.WriteEndElement();
                                    }
                                }
                            }
                            textWriter.WriteEndElement();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                textWriter.WriteEndElement();

                // This closes the root element; Parametrs and Data_Graph_RZ were closed above.
                textWriter.WriteEndElement();

                textWriter.WriteEndDocument();
                textWriter.Flush();
                textWriter.Close();

            }
            catch (Exception ex)
            {
                // Any failure logs to the console, shows the exception text and returns false.
                Console.WriteLine("запись графика ФП вх R, |Z|  " + ex.ToString());
                bRezult = false;
                MessageBox.Show("Не удалось произвести запись графика ФП вх R, |Z| РетомВЧ64." + ex.ToString(), "Ошибка записи"
                    , MessageBoxButton.OK, MessageBoxImage.Hand);

            }
            return bRezult;
        }

         /// <summary>
        /// Перегружаемая процедура чтения из хмл
        /// </summary>
        /// <param name="xmlfile">файл для чтения</param>
        /// <returns>false если ошибка чтения</returns>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Reads the file as a flat stream of elements and acts on each by name; unknown names
            // are passed over. A missing path or file returns false without a message.
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;

            bool bRezult = true;
            try
            {
                double d1;
                int i1;
                // With DtdProcessing.Ignore and a null XmlResolver the reader skips DTDs and
                // resolves no external resources.
                XmlTextReader textReader = new XmlTextReader(xmlfile) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                bool b1 = false;
                while (!textReader.EOF)
                {
                    textReader.Read();
                    if (textReader.NodeType != XmlNodeType.Element) continue;
                    switch (textReader.Name)
                    {
                        case "RETOM-HF64":
                            break;
                        case "Info":
                            {
                                string stSoftwareVersion = textReader.GetAttribute("SoftwareVersion");

                                // A file from another assembly version prompts; answering No
                                // closes the reader and returns false.
                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != stSoftwareVersion)
                                {
                                    if ((proc_func_const.MessageBoxEx.Show("Версия файла графика R, |Z| не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                        "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false))
                                        == MessageBoxResult.No)
                                    {
                                        textReader.Close();
                                        return false;
                                    }
                                }
                                break;
                            }
                        case "Title":
                            break;
                        case "Parametrs":
                            {
                                b1 = false;
                                if (bool.TryParse(textReader.GetAttribute("Type_Graph"), out b1))
                                {
                                    cbGraph_dB_V = b1;
                                    if (cbGraph_dB_V) cb_dB_V_Checked(null, null);
                                    else cb_dB_V_Unchecked(null, null);
                                }
                                b1 = false;
                                if (bool.TryParse(textReader.GetAttribute("Graph_Nalogenie"), out b1))
                                {
                                    cb3Graph = b1;
                                }
                                // In restore mode the file's check number and check date are not
                                // taken over.
                                if (!boLoadRestore)
                                {
                                    if (int.TryParse(textReader.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out i1))
                                        NumberRetomProv = i1;

                                    DateTime dd1;
                                    if (DateTime.TryParse(textReader.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dd1))
                                        DateTimeProv = dd1;
                                }
                                break;
                            }
                        case "Window_Graph_MinX":
                            {
                                // Each limit and its Used flag are applied independently, so a
                                // missing or unparsable attribute leaves the current value.
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                    dXmin = d1;
                                b1 = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out b1)) cbXmin = b1;

                                break;
                            }
                        case "Window_Graph_MinY":
                            {
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                    dYmin = d1;
                                b1 = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out b1)) cbYmin = b1;

                                break;
                            }
                        case "Window_Graph_MaxX":
                            {
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                    dXmax = d1;
                                b1 = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out b1)) cbXmax = b1;

                                break;
                            }
                        case "Window_Graph_MaxY":
                            {
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out d1))
                                    dYmax = d1;
                                b1 = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out b1)) cbYmax = b1;

                                break;
                            }
                        case "Generator":
                            {
                                // Each of these setters re-runs CheckErrorsParam, so intermediate
                                // combinations may flag errors briefly; the flags after the last
                                // successful setter reflect the loaded set.
                                if (int.TryParse(textReader.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out i1)) iRout = i1;
                                if (double.TryParse(textReader.GetAttribute("F1"), NumberStyles.Number, Ci, out d1)) dF1 = d1;
                                if (double.TryParse(textReader.GetAttribute("F2"), NumberStyles.Number, Ci, out d1)) dF2 = d1;
                                if (double.TryParse(textReader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d1)) dF = d1;
                                if (double.TryParse(textReader.GetAttribute("U"), NumberStyles.Number, Ci, out d1)) dU = d1;
                                break;
                            }
                        case "Izmeritel":
                            {
                                if (int.TryParse(textReader.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out i1)) iRin = i1;
                                // The range values go through the setters, so an unknown value
                                // falls back to 2 in onPredelU or onPredelUвч.
                                if (int.TryParse(textReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out i1))
                                    iPredelU = (byte)i1;
                                if (int.TryParse(textReader.GetAttribute("PredelUвч"), NumberStyles.Integer, Ci, out i1)) iPredelUвч = (byte)i1;

                                if (int.TryParse(textReader.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out i1)) iTizm = i1;
                                break;
                            }
                        case "Zatuh":
                            {
                                if (double.TryParse(textReader.GetAttribute("R1"), NumberStyles.Number, Ci, out d1)) dR1 = d1;
                                if (double.TryParse(textReader.GetAttribute("R2"), NumberStyles.Number, Ci, out d1)) dR2 = d1;
                                break;
                            }
                        case "Data_Graph_RZ":
                            {
                                #region panduit
                                if (boLoadRestore) break; // режим восстановления без перетирания графиков
                                int iCountTables = 0;
                                if (double.TryParse(textReader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out d1) && mm != null && mm.ModelRZ != null && mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y = d1;
                                    mm.ModelRZ.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title));
                                }
                                if (int.TryParse(textReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out i1))
                                    iCountTables = i1;
                                // Without a positive Count_Graph the current points are kept;
                                // otherwise every table and series is cleared before reading.
                                if (iCountTables < 1) break;
                                ClearPointsAllGraphRZ();
                                #endregion

                                // Nested reading of Data_Graph elements, each holding Point
                                // elements. Point elements are written without content, so they
                                // produce no EndElement node. The first EndElement met inside
                                // therefore closes Data_Graph and ends the inner loop, and the
                                // next closes Data_Graph_RZ and ends this loop. Any unexpected
                                // element name also ends the loop.
                                while (textReader.Read())
                                {
                                    if (textReader.NodeType == XmlNodeType.EndElement) break;
                                    if (textReader.NodeType != XmlNodeType.Element) continue;
                                    if (textReader.Name != "Data_Graph") break;

                                    int iCountPoints = 0;
                                    if (mm == null || mm.ModelRZ == null) break;
                                    if (int.TryParse(textReader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out i1))
                                        iCountPoints = i1;

                                    if (iCountPoints < 1) continue;

                                    while (textReader.Read())
                                    {
                                        if (textReader.NodeType == XmlNodeType.EndElement) break;
                                        if (textReader.NodeType != XmlNodeType.Element) continue;
                                        if (textReader.Name != "Point") break;

                                        double X, Y, R, FI;
                                        // A point is added only when F, Z, R and FI all parse, and
                                        // it is built in the same (F, Z, R, FI) order ReceiveMsg
                                        // uses; the binding then shows it on every series.
                                        if (proc_func_const.proc.ReadDoubleTryParse(textReader, "F", out X)
                                            && proc_func_const.proc.ReadDoubleTryParse(textReader, "Z", out Y)
                                            && proc_func_const.proc.ReadDoubleTryParse(textReader, "R", out R)
                                            && proc_func_const.proc.ReadDoubleTryParse(textReader, "FI", out FI))
                                        {
                                            if (MainTc.Tables.Count > 0) MainTc.Tables[0].Measures.Add(new MeasurementФП_Zвх_линия_RZ(X, Y, R, FI));
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
                textReader.Close();
            }
            catch (Exception ex)
            {
                // Like the writer, a failure logs, shows the exception text and returns false.
                Console.WriteLine("загрузка графика R, |Z|  " + ex.ToString());
                bRezult = false;
                MessageBox.Show("Не удалось произвести загрузку графика R, |Z| РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл"
                    , MessageBoxButton.OK, MessageBoxImage.Hand);

            }
            return bRezult;
        }

        #endregion
        #region«методы ФП_Zвх»
        /// <summary>
        /// Adapts the range buttons to meter type iPribor. Types 0, 2 and 4 show two ranges with
        /// their captions (3 В/300 В, 100 мА/1 А, 1 В/100 В); types 1 and 3 hide them. Types 1 and
        /// 2 force the dB/V flag on and lock its checkbox, and the spRizm panel appears only for
        /// type 4.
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
            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 4:
                    cb_dB_V.IsEnabled = true;
                    break;
                case 1:
                case 2:
                    cbGraph_dB_V = true;
                    cb_dB_V.IsEnabled = false;
                    break;
            }
            cb_dB_V_Checked(null, null);
            // wpRZ_Predel follows the visibility just chosen for the range buttons.
            spRizm.Visibility = ((iPribor == 4) ? Visibility.Visible : Visibility.Collapsed);
            wpRZ_Predel.Visibility = LoPredel.Visibility;
        }

        /// <summary>
        /// Смена типа Измерителя
        /// </summary>
        void onIzmeritel(object sender, RoutedEventArgs e)
        {

            // Maps the checked button to the meter type: U_LF 0, I_LF 1, I_HF 2, U_HF 3, and any
            // other choice 4.
            if (winФП_Zвх_линия_RZ.rb_in_U_LF.IsChecked.HasValue && winФП_Zвх_линия_RZ.rb_in_U_LF.IsChecked.Value)
            {
                iCheckPribor = 0;
            }
            else
            {
                if (winФП_Zвх_линия_RZ.rb_in_I_LF.IsChecked.HasValue && winФП_Zвх_линия_RZ.rb_in_I_LF.IsChecked.Value)
                {
                    iCheckPribor = 1;
                }
                else
                {
                    if (winФП_Zвх_линия_RZ.rb_in_I_HF.IsChecked.HasValue && winФП_Zвх_линия_RZ.rb_in_I_HF.IsChecked.Value)
                    {
                        iCheckPribor = 2;
                    }
                    else
                    {
                        if (winФП_Zвх_линия_RZ.rb_in_U_HF.IsChecked.HasValue && winФП_Zвх_линия_RZ.rb_in_U_HF.IsChecked.Value)
                        {
                            iCheckPribor = 3;
                        }
                        else
                        {
                            iCheckPribor = 4;
                        }
                    }
                }
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }


        /// <summary>
        /// установка измерителя
        /// </summary>
        void onSetIzmeritel()
        {

            #region radiobutton
            // Reverse of onIzmeritel: all buttons are cleared, then the one for iCheckPribor is
            // checked, with rb_in_izm1 standing for type 4; a value outside 0–4 leaves all
            // unchecked.
            winФП_Zвх_линия_RZ.rb_in_izm1.IsChecked =
                winФП_Zвх_линия_RZ.rb_in_U_HF.IsChecked =
                winФП_Zвх_линия_RZ.rb_in_I_LF.IsChecked =
                winФП_Zвх_линия_RZ.rb_in_I_HF.IsChecked =
                winФП_Zвх_линия_RZ.rb_in_U_LF.IsChecked = false;
            switch (iCheckPribor)
            {
                case 3:
                    winФП_Zвх_линия_RZ.rb_in_U_HF.IsChecked = true;
                    break;
                case 4:
                    winФП_Zвх_линия_RZ.rb_in_izm1.IsChecked = true;
                    break;
                case 0:
                    winФП_Zвх_линия_RZ.rb_in_U_LF.IsChecked = true;
                    break;
                case 1:
                    winФП_Zвх_линия_RZ.rb_in_I_LF.IsChecked = true;
                    break;
                case 2:
                    winФП_Zвх_линия_RZ.rb_in_I_HF.IsChecked = true;
                    break;
            }
            #endregion
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        /// <summary>
        /// Генератор и генератор вч перенести в onSetGenerators
        /// </summary>
        void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Кнопка Сохранить картинку
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // The picture path comes from GetFilename under the Возвр_РеВЧ64 entry; when a path is
            // returned, the plot is saved as PNG and its folder opened.
            string stPath = proc_func_const.proc.GetFilename((byte)proc_func_const.emItemsRegester.Возвр_РеВЧ64, ".png files|*.png", "png", true);
            if (stPath != null)
            {
                oxypGraphRZ.SaveBitmap(stPath, 0, 0, null);
                proc_func_const.proc.OpenContainingFolder(stPath);
            }
        }

        private void oxypGraphRZ_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }
        /// <summary>
        /// Печать RMS таблицы нормальная
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // The table view opens only when the window is visible and idle (Start_Stop off and
            // DoRZ stopped) and at least one series has points.
            if (!IsVisible || boStart_Stop || !boStopRZ) return;
            if (mm == null || mm.ModelRZ == null)
            {
                return;
            }
            if (mm.ModelRZ.Series == null)
            {
                return;
            }
            if (mm.ModelRZ.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                return;
            }
            // The plot is saved as XAML into a temporary file whose path is handed to the table
            // window; a failed save is ignored and the table is still built.
            string FileName1 = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", (byte)0, (byte)RegesterItems.Возвр_ФП_Zвх_линия_RZ);
            try
            {
                oxypGraphRZ.SaveXaml(FileName1);
            }
            catch (Exception) { }
            // The table window receives the plot's size, model, check number and date, plus the
            // tab built by BindData_RZ_forTable, and is shown modally.
            common_proc.wTableGraph tg = new common_proc.wTableGraph { GraphHeight = oxypGraphRZ.ActualHeight, GraphWidth = oxypGraphRZ.ActualWidth, TypeDG = (byte)RegesterItems.Возвр_ФП_Zвх_линия_RZ, PathXamlGraphFile = FileName1, pm_ = mm.ModelRZ, DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv };
            TabItem tb = BindData_RZ_forTable(tg);
            if (tb != null)
            {
                tg.AddTabItem(tb);
                tg.ShowDialog();

            }
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            // Prints the impedance model through OxyPlot's XPS exporter.
            OxyPlot.Wpf.XpsExporter.Print(this.mm.ModelRZ);
        }
        #endregion

        #region "ФП_Zвх таблица AC/DC сравнение"
        #region Check Box
        /// <summary>
        /// запись графика переменного напряжения и постоянного
        /// </summary>
        private void cbRZFI_Click(object sender, RoutedEventArgs e)
        {
            // Keeps at least one of R, Z and φ checked: if all are unchecked, R is checked again.
            if (cbR == null || cbZ == null || cbFi == null) return;
            if (!cbZ.IsChecked.HasValue || !cbFi.IsChecked.HasValue || !cbR.IsChecked.HasValue) return;

            if (mm.ModelRZ == null || mm.ModelRZ.Axes == null || mm.ModelRZ.Axes.Count <= 2) return;
            if (((cbZ.IsChecked.HasValue) && !cbZ.IsChecked.Value)
                && ((cbR.IsChecked.HasValue) && !cbR.IsChecked.Value)
                && ((cbFi.IsChecked.HasValue) && !cbFi.IsChecked.Value)) cbR.IsChecked = true;

            // With φ shown, the phase axis takes the lower third of the plot (0–0.33) and the
            // impedance axis the rest.
            if (((cbFi.IsChecked.HasValue) && cbFi.IsChecked.Value))
            {
                mm.ModelRZ.Axes[2].StartPosition = 0.0;
                mm.ModelRZ.Axes[2].EndPosition = 0.33;
                mm.ModelRZ.Axes[0].StartPosition = 0.33;
                mm.ModelRZ.Axes[0].EndPosition = 1.0;
            }
            else
            {
                // Without φ, the phase axis is placed at 11110, outside the 0–1 position range of
                // the plot area, and the impedance axis takes almost the full height.
                mm.ModelRZ.Axes[2].StartPosition = 11110.0;
                mm.ModelRZ.Axes[2].EndPosition = 11110.001;
                mm.ModelRZ.Axes[0].StartPosition = 0.001;
                mm.ModelRZ.Axes[0].EndPosition = 1.0;
            }

            oxypGraphRZ.RefreshPlot(true);

        }
        #endregion

        #region ЗАкгрузка из MainTc в ViewModel
        /// <summary>
        /// Adds the single measurement table and binds every series' ItemsSource to it, so every
        /// point added to Measures, by ReceiveMsg or the XML loader, appears on all series, and
        /// clearing it empties the graph.
        /// </summary>
        private void winRZ_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainTc != null && MainTc.Tables != null)
            {
                MainTc.Tables.Add(new MeasuresTableФП_Zвх_линия_RZ());
                if (MainTc.Tables.Count > 0)
                    foreach (Series series in mm.ModelRZ.Series)
                        ((LineSeries)series).ItemsSource = MainTc.Tables[0].Measures;
            }
        }
        #endregion

        #region Формирование таблицы
        public TabItem BindData_RZ_forTable(common_proc.wTableGraph Table)
        {
            #region Описание DataGrid
            // The number format "0.000 NO" is stored on the table window and passed to each
            // column's converter.
            string stConverterParam = Table.ConverterParam = "0.000 NO";
            proc_func_const.DoubleToSTRConverter_V converter = new proc_func_const.DoubleToSTRConverter_V();

            MenuItem menuItemCopy = new MenuItem
            {
                Header = "Копировать",
                Command = ApplicationCommands.Copy
            };
            MenuItem menuItemPrint = new MenuItem
            {
                Header = "Просмотр и печать"
            };
            menuItemPrint.Click += Table.printMenuitem_AllData_Click;
            MenuItem menuItemExport = new MenuItem() { Header = "Экспорт таблицы" };
            MenuItem menuItemWord = new MenuItem { Header = "в Word" };
            menuItemWord.Click += Table.printMenuitem_Click_Word;
            MenuItem menuItemExcel = new MenuItem { Header = "в Excel" };
            menuItemExcel.Click += Table.printMenuitem_Click_Excel;
            menuItemExport.Items.Add(menuItemWord);
            menuItemExport.Items.Add(menuItemExcel);

            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Items.Add(menuItemCopy);
            contextMenu.Items.Add(menuItemPrint);
            contextMenu.Items.Add(menuItemExport);

            // The grid shows table 0 read-only, with its own copy/print/export context menu wired
            // to the table window's handlers.
            DataGrid defaultDataGrid = new DataGrid
            {
                ItemsSource = MainTc.Tables[0].Measures,
                IsReadOnly = true,
                AutoGenerateColumns = false, //
                CanUserResizeRows = false,
                ContextMenu = contextMenu
            };
            // The frequency column's header is the frequency axis (Axes[1]) title, or a space when
            // the model lacks that axis.
            string stTitleY = (mm != null && mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1) ? mm.ModelRZ.Axes[1].Title : " ";
            DataGridTextColumn _XColumn = new DataGridTextColumn
            {
                Header = stTitleY,
                Binding = new Binding("F") { Converter = converter, ConverterParameter = stConverterParam }
            };
            defaultDataGrid.Columns.Add(_XColumn);
            _XColumn = new DataGridTextColumn
            {
                Binding = new Binding("Z") { Converter = converter, ConverterParameter = stConverterParam },
                Header = "Z, Ом"
            };
            defaultDataGrid.Columns.Add(_XColumn);
            _XColumn = new DataGridTextColumn
            {
                Binding = new Binding("R") { Converter = converter, ConverterParameter = stConverterParam },
                Header = "R, Ом"
            };
            defaultDataGrid.Columns.Add(_XColumn);
            _XColumn = new DataGridTextColumn
            {
                Binding = new Binding("FI") { Converter = converter, ConverterParameter = stConverterParam },
                Header = "φ, °"
            };
            defaultDataGrid.Columns.Add(_XColumn);
            #endregion
            return new TabItem { Header = "ФП Zвх со стороны линии", Content = defaultDataGrid };
        }
        #endregion

        private void winФП_Zвх_линия_RZ_MouseMove(object sender, MouseEventArgs e)
        {
            // While the sweep runs, left-button mouse moves raised by the window itself are marked
            // handled, so handlers further along the route do not see them.
            if (ReferenceEquals(sender, this) && boStart_StopRZ && e.LeftButton == MouseButtonState.Pressed) e.Handled = true;
        }

               /// <summary>
        /// Печать Word RMS таблицы нормальная
        /// </summary>
        private void toWord(object sender, RoutedEventArgs e)
        {
            // Same checks and preparation as onViewTable, but the Word export is called directly
            // instead of showing the table window.
            if (!IsVisible || boStart_Stop || !boStopRZ) return;
            if (mm == null || mm.ModelRZ == null)
            {
                return;
            }
            if (mm.ModelRZ.Series == null)
            {
                return;
            }
            if (mm.ModelRZ.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                return;
            }
            string FileName1 = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", (byte)0, (byte)RegesterItems.Возвр_ФП_Zвх_линия_RZ);
            try
            {
                oxypGraphRZ.SaveXaml(FileName1);
            }
            catch (Exception) { }
            common_proc.wTableGraph tg = new common_proc.wTableGraph { GraphHeight = oxypGraphRZ.ActualHeight, GraphWidth = oxypGraphRZ.ActualWidth, TypeDG = (byte)RegesterItems.Возвр_ФП_Zвх_линия_RZ, PathXamlGraphFile = FileName1, pm_ = mm.ModelRZ, DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv };
            TabItem tb = BindData_RZ_forTable(tg);
            if (tb != null)
            {
                tg.AddTabItem(tb);
                tg.printMenuitem_Click_Word(null, null);

            }
        }

        /// <summary>
        /// Печать Excel RMS таблицы нормальная
        /// </summary>
        private void toExcel(object sender, RoutedEventArgs e)
        {
            // Same as toWord, ending in the Excel export.
            if (!IsVisible || boStart_Stop || !boStopRZ) return;
            if (mm == null || mm.ModelRZ == null)
            {
                return;
            }
            if (mm.ModelRZ.Series == null)
            {
                return;
            }
            if (mm.ModelRZ.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                return;
            }
            string FileName1 = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", (byte)0, (byte)RegesterItems.Возвр_ФП_Zвх_линия_RZ);
            try
            {
                oxypGraphRZ.SaveXaml(FileName1);
            }
            catch (Exception) { }
            common_proc.wTableGraph tg = new common_proc.wTableGraph { GraphHeight = oxypGraphRZ.ActualHeight, GraphWidth = oxypGraphRZ.ActualWidth, TypeDG = (byte)RegesterItems.Возвр_ФП_Zвх_линия_RZ, PathXamlGraphFile = FileName1, pm_ = mm.ModelRZ, DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv };
            TabItem tb = BindData_RZ_forTable(tg);
            if (tb != null)
            {
                tg.AddTabItem(tb);
                tg.printMenuitem_Click_Excel(null, null);

            }
        }
        #endregion
    }
}
