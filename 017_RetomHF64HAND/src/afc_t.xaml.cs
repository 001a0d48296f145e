/*
 * Runs a frequency-response sweep and shows it on a chart of up to three curves. AutoShot
 * configures a meter and the generator and starts the DoAFC_T watchdog thread. ReceiveMsg then
 * requests readings, drops the first one at each frequency, plots the second and steps the
 * generator with CalcNextFreq until dF2. Meanwhile the watchdog moves on when no step came within
 * its timeout. Flags such as boFirst, boFirstPoint, boStartAFC_T and boStopAFC_T are shared by the
 * UI thread, the message callbacks and the worker threads. Finished curves feed a banded
 * correlation table, a marker-based band search, XML save and load, and two synthetic FFT test
 * calculations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Threading;
using System.Reflection;

using OxyPlot;

using System.Diagnostics;                   // подключаем мерялку

using common_proc.Controls;
using DrvRetHF64;
using proc_func_const;
using RetomHF64_HAND.Properties;
using System.Windows.Threading;


namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для AFC_T.xaml
    /// </summary>
    public partial class AFC_T : WindowPribor
    {
        /// <summary>
        /// Every progress text in this file goes to MSG_STATUS_BAR with CMD_TO_HISTORY. The PRIB_*
        /// values address the instruments: PRIB_ADC1 is used for measurer choice 4 and PRIB_ADC2
        /// for choices 0 to 3 throughout the file.
        /// </summary>
        const long MSG_STATUS_BAR = 10001;          // Строка состояния
        const long CMD_TO_HISTORY = 1;              // В историю сообщений
        const long PRIB_GEN = 10;                   // Генератор
        const long PRIB_ADC1 = 20;                  // Измеритель 20 - U
        const long PRIB_ADC2 = 80;                  // Измеритель 80 - I
        /// <summary>
        /// V_TO_DB and DB_TO_V select the direction of proc.ConvertVTodB. Points on the chart are
        /// in dB or not depending on cbGraph_dB_V, while files hold the values converted with
        /// DB_TO_V, so both directions are used.
        /// </summary>
        const byte V_TO_DB = 6;                     // Перевод В в дБ
        const byte DB_TO_V = 106;                   // Перевод дБ в В
        /// <summary>
        /// Registry sections passed to proc.GetReesterData, proc.SetReesterData and
        /// proc.GetFilename to remember the last graph file path and the last picture path.
        /// </summary>
        const byte REG_GRAPH_FILE = 8;              // Раздел реестра для файла графика
        const byte REG_PICTURE = 9;                 // Раздел реестра для картинки

        /// <summary>
        /// The fields assigned above the enable checks are set for every instance. When
        /// Constants.AFC_T_Enable is false or proc.iTypeStartProg is not 2, the constructor returns
        /// before InitializeComponent, so no controls, view model or mediator subscription are
        /// created. With a null Mediator the window receives no messages.
        /// </summary>
        public AFC_T(GroupMediator Mediator = null)
        {
            startTime_GetRMS_Tek = DateTime.Now;
            startTime_GetRMS     = DateTime.Now;

            bNumberActiveGraph = 1;

            // Sample-count limits for the synthetic signal: countMaxEl_2 sizes arr2 in DoCalcSin
            // after proc.Make2inX. A length of 4194304 split into 65536-sample blocks in DoCalcFFT
            // gives 64 blocks.
            countBase = 65536 * 1; countMaxEl_1 = (2097152 * 1) * 1; countMaxEl_2 = (4194304 * 1) * 1; iCount20 = 48;
            // bo3db starts true, so the first press of the 3 dB button flips it to false and puts
            // the marker 3 dB above the lowest point. The next press puts it 3 dB below the
            // highest.
            bo3db = true;
            // Ci is the invariant culture used for every number written to or parsed from graph
            // files, so the decimal separator in a file does not depend on the machine's regional
            // settings.
            Ci = System.Globalization.CultureInfo.InvariantCulture;
            if (!Constants.AFC_T_Enable) return;                                                // Если программа запущена без проверки, то не выполняем код
            if (proc.iTypeStartProg != 2) return;
            iCheckPribor = 4;
            // All error labels start hidden and stay so until CheckErrorsParam runs, which happens
            // on the first frequency or level assignment below.
            vErr = vErr1 = vErr2 = vErr3 = vErr4 = vErr5 = vErr6 = vErr7 = vErr8 = vErr9 = Visibility.Collapsed;
            // iPredelU 2 is the HI range. Its setter syncs the range radio buttons through
            // onPredelU, which does nothing while winAFC_T is still null.
            iPredelU = 2;

            cbGraph_Scan = false;
            cb3Graph = true;
            cbGraph_dB_V = false;
            cbKompensacia = false;
            // double.MinValue marks the band values as not found. OnAnnotation writes the same
            // value when fewer than two crossings exist.
            dFpolosa = dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = double.MinValue;
            dС_cable = 200;
            dR1 = 75;
            dR2 = 75;

            // Where a property is assigned twice below, the later value is kept: dU ends at 1,
            // iRin at 1, iRout at 0, and the chart window at X 0..512 and Y 0..1. Each dF1, dF2,
            // dF or dU assignment also runs CheckErrorsParam.
            dF1 = Constants.MIN_FREQ_GEN_1;
            dF2 = Constants.MAX_FREQ_GEN_1;
            dF = 100;
            dU = 0.5;
            iTizm = 0;
            iRin = 0;
            iRout = 0;
            dF1 = Constants.MIN_FREQ_GEN_1;
            dF2 = Constants.MAX_FREQ_GEN_1;
            dF = 100;
            dU = 1;
            iTizm = 0;
            iRin = 1;
            // This 48 holds only until GetCountBlock runs, which replaces dTizm with the time
            // belonging to iTizm.
            dTizm = 48;
            
            dXmin = 100000;
            dXmax = 110000;
            dXmin = 0;
            dXmax = 512;
            dYmin = 0;
            dYmax = 1;
            // dTpause is static and is also read by DoCalcSin as the gain of its first sine term.
            dTpause = 15;
            // Static test-signal settings used by DoCalcSin and DoCalcFFT: _dA2 multiplies the
            // second sine, _dF1 and _dF2 are the two tone frequencies, and _dFc is the centre of
            // the band DoCalcFFT keeps.
            _dA2 = 20;
            _dF1 = 100000;
            _dF2 = 105000;
            _dFc = 100000;

            InitializeComponent();
            
            // The Param_* setters pass the tbParam_* controls, which InitializeComponent creates,
            // so these assignments must stay after it.
            Param_1_12 = "-1";
            Param_2_12 = "0,2";
            Param_3_12 = "0,99";
            Param_4_12 = "0,45";
            Param_5_12 = "0,78";
            Param_1_23 = "0,55";
            Param_2_23 = "0,92";
            Param_3_23 = "0,98";
            Param_4_23 = "0,45";
            Param_5_23 = "-1";
            Param_1_13 = "0,978";
            Param_2_13 = "0,62";
            Param_3_13 = "0,92";
            Param_4_13 = "0,91";
            Param_5_13 = "0,93";

            Speed = true;
            // The view model owns the chart Model. winAFC_T_Loaded later assigns it to
            // oxypGraphAFC_T and subscribes to its band events.
            DataContext = new ViewModel_AFC_T();

            // The rate formulas multiply sample_rate by 1000, so 2500 becomes 2,500,000 samples
            // per second of signal time.
            sample_rate = 2500;
            // Сделали первичную инициализацию
            mediator = Mediator;            //Сформировали ссылку на MessageBus
            if (mediator != null)  mediator.SignOnMsg(new GroupMediator.CallbackMsg(ReceiveMsg));           // Подписались на сообщение
            // If the chart has no model yet, AssertGraphAFC_T fails and this returns -1 without
            // effect. winAFC_T_Loaded calls it again after assigning the model.
            SetTitleActiveGraph(1);
        }
        /// <summary>
        /// startTime_GetRMS_Tek is reset at each plotted point and startTime_GetRMS at each start
        /// or clear. bNumberActiveGraph is the 1-based series that receives sweep points.
        /// </summary>
        private DateTime startTime_GetRMS_Tek;
        private DateTime startTime_GetRMS;
        private byte bNumberActiveGraph;
        private int countBase;
        private int countMaxEl_1;
        private int countMaxEl_2;
        private int iCount20;
        private readonly System.Globalization.CultureInfo Ci;

        /// <summary>
        /// The fifteen Param_k_ab strings are the correlation table: ab names the pair of curves
        /// (12, 23, 13) and k the band. k 1 is all frequencies, 2 up to 2000, 3 2000–20000, 4
        /// 20000–400000, and 5 400000–1200000. DoAFC_T_Calc fills them and ClearParam resets them
        /// to "---". Each setter refreshes the text box and then its background.
        /// </summary>
        public string Param_1_12
        {
            get { return _Param_1_12_; }
            set { _Param_1_12_ = value; UpdateDataFrameworkElement(tbParam_1_12); proc.UpdateBGDataFrameworkElement(tbParam_1_12); }
        }
        public string Param_1_23
        {
            get { return _Param_1_23_; }
            set { _Param_1_23_ = value; UpdateDataFrameworkElement(tbParam_1_23); proc.UpdateBGDataFrameworkElement(tbParam_1_23); }
        }
        public string Param_1_13
        {
            get { return _Param_1_13_; }
            set { _Param_1_13_ = value; UpdateDataFrameworkElement(tbParam_1_13); proc.UpdateBGDataFrameworkElement(tbParam_1_13); }
        }
        public string Param_2_12
        {
            get { return _Param_2_12_; }
            set { _Param_2_12_ = value; UpdateDataFrameworkElement(tbParam_2_12); proc.UpdateBGDataFrameworkElement(tbParam_2_12); }
        }
        public string Param_2_23
        {
            get { return _Param_2_23_; }
            set { _Param_2_23_ = value; UpdateDataFrameworkElement(tbParam_2_23); proc.UpdateBGDataFrameworkElement(tbParam_2_23); }
        }
        public string Param_2_13
        {
            get { return _Param_2_13_; }
            set { _Param_2_13_ = value; UpdateDataFrameworkElement(tbParam_2_13); proc.UpdateBGDataFrameworkElement(tbParam_2_13); }
        }
        public string Param_3_12
        {
            get { return _Param_3_12_; }
            set { _Param_3_12_ = value; UpdateDataFrameworkElement(tbParam_3_12); proc.UpdateBGDataFrameworkElement(tbParam_3_12); }
        }
        public string Param_3_23
        {
            get { return _Param_3_23_; }
            set { _Param_3_23_ = value; UpdateDataFrameworkElement(tbParam_3_23); proc.UpdateBGDataFrameworkElement(tbParam_3_23); }
        }
        public string Param_3_13
        {
            get { return _Param_3_13_; }
            set { _Param_3_13_ = value; UpdateDataFrameworkElement(tbParam_3_13); proc.UpdateBGDataFrameworkElement(tbParam_3_13); }
        }
        public string Param_4_12
        {
            get { return _Param_4_12_; }
            set { _Param_4_12_ = value; UpdateDataFrameworkElement(tbParam_4_12); proc.UpdateBGDataFrameworkElement(tbParam_4_12); }
        }
        public string Param_4_23
        {
            get { return _Param_4_23_; }
            set { _Param_4_23_ = value; UpdateDataFrameworkElement(tbParam_4_23); proc.UpdateBGDataFrameworkElement(tbParam_4_23); }
        }
        public string Param_4_13
        {
            get { return _Param_4_13_; }
            set { _Param_4_13_ = value; UpdateDataFrameworkElement(tbParam_4_13); proc.UpdateBGDataFrameworkElement(tbParam_4_13); }
        }
        public string Param_5_12
        {
            get { return _Param_5_12_; }
            set { _Param_5_12_ = value; UpdateDataFrameworkElement(tbParam_5_12); proc.UpdateBGDataFrameworkElement(tbParam_5_12); }
        }
        public string Param_5_23
        {
            get { return _Param_5_23_; }
            set { _Param_5_23_ = value; UpdateDataFrameworkElement(tbParam_5_23); proc.UpdateBGDataFrameworkElement(tbParam_5_23); }
        }
        public string Param_5_13
        {
            get { return _Param_5_13_; }
            set { _Param_5_13_ = value; UpdateDataFrameworkElement(tbParam_5_13); proc.UpdateBGDataFrameworkElement(tbParam_5_13); }
        }
        #region Пара приборов к единственному выходу
        private string _Param_1_12_;
        private string _Param_1_23_;
        private string _Param_1_13_;
        private string _Param_2_12_;
        private string _Param_2_23_;
        private string _Param_2_13_;
        private string _Param_3_12_;
        private string _Param_3_23_;
        private string _Param_3_13_;
        private string _Param_4_12_;
        private string _Param_4_23_;
        private string _Param_4_13_;
        private string _Param_5_12_;
        private string _Param_5_23_;
        private string _Param_5_13_;

        //Выбор варианта подключения приборов 
        //  U_LF (0)P3_30_v5
        //  I_LF (1)P3_30_v4
        //  I_HF (2)П5_80м
        //  U_HF (3)П5_80
        //  DEF  (4)10К2
        public byte iCheckPribor
        {
            get { return _iCheckPribor; }
            set
            {
                // Changing the measurer refreshes image_shema. Values 0 to 3 route measurement
                // requests, range changes and zero calibration to PRIB_ADC2, and 4 routes them to
                // PRIB_ADC1.
                _iCheckPribor = value;
                proc.UpdateDataFrameworkElement(image_shema);
            }
        }
        private byte _iCheckPribor;
        #endregion
        #region Ошибки
        /// <summary>
        /// vErr is the combined flag set by CheckErrorsParam. vErr1 to vErr9 each show one label,
        /// lbErr1 to lbErr9, for a single rule.
        /// </summary>
        public Visibility vErr
        {
            get { return _vErr; }
            set
            {
                _vErr = value;
                UpdateVisibleDataFrameworkElement(lbErr);
            }

        }
        public Visibility vErr1
        {
            get { return _vErr1; }
            set
            {
                _vErr1 = value;
                UpdateVisibleDataFrameworkElement(lbErr1);
            }

        }
        public Visibility vErr2
        {
            get { return _vErr2; }
            set
            {
                _vErr2 = value;
                UpdateVisibleDataFrameworkElement(lbErr2);
            }

        }
        public Visibility vErr3
        {
            get { return _vErr3; }
            set
            {
                _vErr3 = value;
                UpdateVisibleDataFrameworkElement(lbErr3);
            }

        }
        public Visibility vErr4
        {
            get { return _vErr4; }
            set
            {
                _vErr4 = value;
                UpdateVisibleDataFrameworkElement(lbErr4);
            }

        }
        public Visibility vErr5
        {
            get { return _vErr5; }
            set
            {
                _vErr5 = value;
                UpdateVisibleDataFrameworkElement(lbErr5);
            }

        }
        public Visibility vErr6
        {
            get { return _vErr6; }
            set
            {
                _vErr6 = value;
                UpdateVisibleDataFrameworkElement(lbErr6);
            }

        }
        public Visibility vErr7
        {
            get { return _vErr7; }
            set
            {
                _vErr7 = value;
                UpdateVisibleDataFrameworkElement(lbErr7);
            }

        }
        public Visibility vErr8
        {
            get { return _vErr8; }
            set
            {
                _vErr8 = value;
                UpdateVisibleDataFrameworkElement(lbErr8);
            }

        }
        public Visibility vErr9
        {
            get { return _vErr9; }
            set
            {
                _vErr9 = value;
                UpdateVisibleDataFrameworkElement(lbErr9);
            }

        }
        private Visibility _vErr;
        private Visibility _vErr1;
        private Visibility _vErr2;
        private Visibility _vErr3;
        private Visibility _vErr4;
        private Visibility _vErr5;
        private Visibility _vErr6;
        private Visibility _vErr7;
        private Visibility _vErr8;
        private Visibility _vErr9;

        //Проверка всех параметров, на случае появления ошибки заданных
        public override bool CheckErrorsParam()
        {
            // The base result is not used; the return value depends only on the flags set below.
            base.CheckErrorsParam();
            vErr1 = (dF1 >= dF2) ? Visibility.Visible : Visibility.Collapsed;               // fmin>=fmax
            vErr3 = (dF1 > dF1max) ? Visibility.Visible : Visibility.Collapsed;             // fmin выход за верхний
            vErr2 = (dF1 < dF1min) ? Visibility.Visible : Visibility.Collapsed;             // fmin ниже нижней
            vErr5 = (dF2 > dF2max) ? Visibility.Visible : Visibility.Collapsed;             // fmax выход за верхний
            vErr4 = (dF2 < dF2min) ? Visibility.Visible : Visibility.Collapsed;             // fmax выход за нижний
            vErr6 = (dU > dU1max) ? Visibility.Visible : Visibility.Collapsed;              // Uвых выход за граници верхние
            vErr7 = (dU < dU1min) ? Visibility.Visible : Visibility.Collapsed;              // Uвых выход за граници нижние
            // Flags a range narrower than one step, or a step of zero or less. With dF1 100, dF2
            // 150 and dF 100, |100 − 150| = 50 < 100, so the label shows and Start is disabled.
            vErr8 = (Math.Abs(dF1 - dF2) < dF || dF <= 0) ? Visibility.Visible : Visibility.Collapsed;   // Диапазон частот слишком маленький

            vErr = (vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible || vErr4 == Visibility.Visible || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible || vErr7 == Visibility.Visible || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;                // ошибки в параметрах
            if (___Button___Старт_ != null)      // Может быть метод вызван до инициализации
                ___Button___Старт_.IsEnabled = (vErr != Visibility.Visible);               // Если ошибка то блокируем кнопку
            bool bo2 = (vErr == Visibility.Collapsed);                             // Признак проверки
            return bo2;
        }
        #endregion
        #region Основные параметры генератора и измерителя 
        // Заполняем диапазоны частот
        // Левая граница
        public double dF1
        {
            get { return _dF1_; }
            // Every change of dF1, dF2, dF or dU revalidates all rules, so typing a value or
            // loading a file immediately enables or disables Start.
            set { _dF1_ = value; UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); }
        }
        // Правая граница
        public double dF2
        {
            get { return _dF2_; }
            set { _dF2_ = value; UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); }
        }
        // Шаг
        public double dF
        {
            get { return _dF_; }
            set { _dF_ = value; UpdateDataFrameworkElement(tbF); CheckErrorsParam(); }
        }
        // Выходной уровень
        public double dU
        {
            get { return _dU_; }
            set { _dU_ = value; UpdateDataFrameworkElement(tbU); CheckErrorsParam(); }
        }
        public double dR1
        {
            get { return _dR1_; }
            set { _dR1_ = value; UpdateDataFrameworkElement(tbR1); }
        }
        public double dR2
        {
            get { return _dR2_; }
            set { _dR2_ = value; UpdateDataFrameworkElement(tbR2); }
        }
        public double dUadc2 { get; set; }
        //Постоянная времени
        public int iTizm
        {
            get { return _iTizm; }
            set { _iTizm = value; UpdateDataFrameworkElement(cbT_Izm); }
        }
        // Входное сопротивление
        public int iRin
        {
            get { return _iRin; }
            set { _iRin = value; UpdateDataFrameworkElement(cbRin_Izm); }
        }
        // Выходное сопротивление
        public int iRout
        {
            get { return _iRout; }
            set { _iRout = value; UpdateDataFrameworkElement(cbRout_Gen); }
        }
        private double _dF1_, _dF2_, _dF_;      // Величины полос изменение частот мин, max, step
        private double _dU_;                    // Величина уровня выходного сигнала
        private double _dR1_, _dR2_;
        private int _iTizm, _iRin, _iRout;      // Постоянная интегрирования, входное сопротивление, выходное сопротивление
        private int _iCk;
        private double _dFtek_, _dAtek_, _dAtek_dB_, _dAout_;
        private double _dFpolosa_Central, _dFpolosa_Left, _dFpolosa_Right, _dFpolosa_;
        private byte _iPredelU;
        private bool _cb3Graph;
        public double dTizm { get; set; }       // Время которым обеспечивает программа Постоянная интегрирования
        //Тип кабеля
        public int iCk { get { return _iCk; } set { _iCk = value; UpdateDataFrameworkElement(cbСкабеля); } }
        /// <summary>
        /// The setter raises any value below dF1 to dF1. So the chained reset to double.MinValue in
        /// AutoShot and LoadGraphFromFile_Click leaves dFtek at dF1, not at MinValue.
        /// </summary>
        public double dFtek { get { return _dFtek_; } set { _dFtek_ = (value < dF1) ? dF1 : value; UpdateDataFrameworkElement(tbFtek); } }
        public double dAtek { get { return _dAtek_; } set { _dAtek_ = value; UpdateDataFrameworkElement(tbAtek); } }
        public double dAtek_dB { get { return _dAtek_dB_; } set { _dAtek_dB_ = value; UpdateDataFrameworkElement(tbAtek_dB); } }
        public double dAout { get { return _dAout_; } set { _dAout_ = value; UpdateDataFrameworkElement(tbAout); } }
        /// <summary>
        /// The band values are filled by OnAnnotation, and dFpolosa also by OnPolosa.
        /// double.MinValue means no band.
        /// </summary>
        public double dFpolosa_Central { get { return _dFpolosa_Central; } set { _dFpolosa_Central = value; UpdateDataFrameworkElement(tbFpolosa_Central); } }
        public double dFpolosa_Left { get { return _dFpolosa_Left; } set { _dFpolosa_Left = value; UpdateDataFrameworkElement(tbFpolosa_Left); } }
        public double dFpolosa_Right { get { return _dFpolosa_Right; } set { _dFpolosa_Right = value; UpdateDataFrameworkElement(tbFpolosa_Right); } }
        public double dFpolosa { get { return _dFpolosa_; } set { _dFpolosa_ = value; UpdateDataFrameworkElement(tbFpolosa); } }
        // Предел измерителя
        public byte iPredelU
        {
            get { return _iPredelU; }
            // 0 means automatic: measurements start on range 2 (HI) and ReceiveMsg may switch
            // ranges after each reading through CorrectParam.CalcPredelAuto. 1 and 2 are fixed LO
            // and HI.
            set { _iPredelU = value; onPredelU(); }
        }

        /// <summary>
        /// Static, so shared by every window of this type.
        /// </summary>
        public static double dTpause { get; set; }
        public bool cb3Graph { get { return _cb3Graph; } set { _cb3Graph = value; UpdateDataFrameworkElement(cb_Nalogenie); } }
        public bool cbGraph_Scan { get { return _cbGraph_Scan; } set { _cbGraph_Scan = value; UpdateDataFrameworkElement(cb_Scan); } }
        /// <summary>
        /// true shows volts or amperes, false shows dB. AddPointToGraphAFC_T converts readings to
        /// dB only when this is false, and SaveXmlFileGraph converts dB points back with DB_TO_V,
        /// so files hold the non-dB form in both modes.
        /// </summary>
        public bool cbGraph_dB_V { get { return _cbGraph_DBV; } set { _cbGraph_DBV = value; UpdateDataFrameworkElement(cb_dB_V); } }
        public double dС_cable { get { return _dС_cable; } set { _dС_cable = value; UpdateDataFrameworkElement(tbС_cable); } }
        public bool cbKompensacia { get { return _cbKompensacia; } set { _cbKompensacia = value; UpdateDataFrameworkElement(cb_Kompensacia); } }
        #endregion
        #region Стуктура формирования графиков в масштабе одинаковом для всех открытых окон и разных для разных окон
        /// <summary>
        /// The limit values are static, but the cb* flags that decide whether each limit is applied
        /// are per instance. Windows therefore share the numbers, yet each applies only the ones it
        /// has ticked.
        /// </summary>
        static double _dXmin;
        static double _dXmax;
        static double _dYmin;
        static double _dYmax;
        public double dXmin
        {
            get { return _dXmin; }
            set { _dXmin = value; UpdateDataFrameworkElement(minX); }
        }
        public double dXmax
        {
            get { return _dXmax; }
            set { _dXmax = value; UpdateDataFrameworkElement(maxX); }
        }
        public double dYmin
        {
            get { return _dYmin; }
            set { _dYmin = value; UpdateDataFrameworkElement(minY); }
        }
        public double dYmax
        {
            get { return _dYmax; }
            set { _dYmax = value; UpdateDataFrameworkElement(maxY); }
        }
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;

        /// <summary>
        /// When none of the four flags is set, the plot auto-scales through ResetAllAxes. Otherwise
        /// only the ticked limits go to Axes[0] (Y) and Axes[1] (frequency), and the others stay
        /// NaN, which means automatic.
        /// </summary>
        public bool cbXmin
        {
            get { return _cbXmin; }
            set { _cbXmin = value; UpdateDataFrameworkElement(cb_minX); }
        }
        public bool cbXmax
        {
            get { return _cbXmax; }
            set { _cbXmax = value; UpdateDataFrameworkElement(cb_maxX); }
        }
        public bool cbYmin
        {
            get { return _cbYmin; }
            set { _cbYmin = value; UpdateDataFrameworkElement(cb_minY); }
        }
        public bool cbYmax
        {
            get { return _cbYmax; }
            set { _cbYmax = value; UpdateDataFrameworkElement(cb_maxY); }
        }
        #endregion
        bool _speed;

        protected bool Speed
        {
            set
            {
                _speed = value;
            }
            get { return _speed; }
        }
        /// <summary>
        /// Written by DoCalcSin and read by DoCalcFFT; it stays null until a synthetic signal has
        /// been generated.
        /// </summary>
        double[] arr2;                                      // 1 Массив для калибровки рассчитанный посин
        Thread ThreadCalcSin = null;
        /// <summary>
        /// Each worker polls its volatile stop flag. Setting it asks the loop to end; the toggles
        /// and RequestStopThread then also Join for 100 ms and Abort.
        /// </summary>
        volatile bool boStopCalcSin = false;                // Запрос на остановку расчёта
        Thread ThreadCalcFFT = null;
        volatile bool boStopCalcFFT = false;                // Запрос на остановку расчёта
        /// <summary>
        /// Static run-state toggles flipped by CalcSin and CalcFFT. They drive the button texts and
        /// are shared by all windows.
        /// </summary>
        public static bool boCalcSin = false;                // Остановить:Расчитать
        public static bool boCalcFFT = false;                // Остановить:Расчитать

        /// <summary>
        /// boStart_Stop is the continuous polling mode of Start_Stop; while it is set, ReceiveMsg
        /// ignores reading requests and readings, so nothing is plotted. boStart_StopAFC_T is the
        /// sweep toggle flipped by AutoShot.
        /// </summary>
        volatile bool boStart_Stop = false;                 // Непрерывный опрос
        volatile bool boStart_StopAFC_T = false;            // Измерение АЧХ
        /// <summary>
        /// Counters of generator steps, used readings and reading requests. AutoShot zeroes them
        /// when a sweep starts.
        /// </summary>
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// boAFC_TReadyRead_Ampl is set when a reading is requested and cleared when it is used, so
        /// only requested readings become points. boAFC_TReadySend_Gen marks that a generator step
        /// may be sent.
        /// </summary>
        volatile bool boAFC_TReadyRead_Ampl;                // Готовность измерителя
        volatile bool boAFC_TReadySend_Gen;                 // Готовность генератора
        Thread ThreadAFC_T = null;
        /// <summary>
        /// boStartAFC_T keeps the DoAFC_T watchdog idle until AutoShot has finished configuring the
        /// instruments. boStopAFC_T ends the watchdog loop and also makes ReceiveMsg ignore
        /// readings.
        /// </summary>
        volatile bool boStopAFC_T;
        volatile bool boStartAFC_T;
        double dStep;
        DateTime startTime_;
        /// <summary>
        /// While boLoad is true, Axe_dB_V_Title does not clear the graphs, so a file being applied
        /// keeps its points.
        /// </summary>
        bool boLoad;
        /// <summary>
        /// boFirst alternates per frequency: true means the next reading is discarded, false means
        /// it is plotted.
        /// </summary>
        bool boFirst;
        /// <summary>
        /// True from the start of a sweep until the watchdog sends the first frequency. While it is
        /// set, ReceiveMsg does not request readings.
        /// </summary>
        bool boFirstPoint;
        /// <summary>
        /// Correlation toggle flipped by OnCalcGraph; callers set it false first to force a fresh
        /// run.
        /// </summary>
        bool boCalc;
        Thread ThreadAFC_T_Calc = null;
        volatile bool boStopCalc;
        #region Работа с графиками
        //Поиск полос
        private bool _cbGraph_Scan;
        private bool _cbGraph_DBV;
        private double _dС_cable;
        private bool _cbKompensacia;

        /// <summary>
        /// Handler for the view model's PolosasChanged: copies dddd into dFpolosa once the chart
        /// control exists.
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {
            ViewModel_AFC_T pieViewModel = (ViewModel_AFC_T)DataContext;
            if (oxypGraphAFC_T != null)
            {
                dFpolosa = pieViewModel.dddd;
            }
        }
        /// <summary>
        /// Finds where the curve crosses the horizontal marker line and takes the band from the
        /// outermost crossings. It runs on the view model's AnnotationChanged, after the 3 dB
        /// button moves the marker, and after a file is loaded. Any exception, such as a series
        /// that is not a LineSeries or a first annotation that is not a LineAnnotation, is
        /// swallowed and leaves the band values as they were.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraphAFC_T != null &&
                oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null && oxypGraphAFC_T.Model.Series.Count > 0)
            {
                try
                {
                    var lineSeries = (LineSeries)oxypGraphAFC_T.Model.Series[0];
                    // Picks the first series that has points and a non-empty title. If none
                    // qualifies, the loop ends on the last series, which is then used only if it
                    // has points.
                    for (int iGraph = 0; iGraph < oxypGraphAFC_T.Model.Series.Count; iGraph++)
                    {
                        lineSeries = (LineSeries)oxypGraphAFC_T.Model.Series[iGraph];
                        if (lineSeries.Points.Count > 0 && lineSeries.Title != string.Empty) break;
                    }
                    if (lineSeries.Points.Count > 0)
                        if (oxypGraphAFC_T.Model.Axes.Count > 1)
                        {
                            // ScreenPoint only carries an (x, y) pair for proc.Crossing. The
                            // values stay in data units (frequency and amplitude), not pixels.
                            ScreenPoint pSs = new ScreenPoint(lineSeries.Points[0].X, lineSeries.Points[0].Y);
                            if (oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
                            {
                                // The marker becomes a segment across the whole visible frequency
                                // range, Axes[1] ActualMinimum to ActualMaximum, at the marker's
                                // Y.
                                ScreenPoint p1Hs = new ScreenPoint(oxypGraphAFC_T.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y);
                                ScreenPoint p2Hs = new ScreenPoint(oxypGraphAFC_T.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y);
                                List<ScreenPoint> spList = new List<ScreenPoint>();
                                ScreenPoint iscr;
                                // Each consecutive pair of points forms one segment, and crossings
                                // are collected in point order. For a curve sorted by frequency,
                                // the first and last entries are therefore the lowest and highest
                                // crossings.
                                for (int i = 1; i < lineSeries.Points.Count; i++)
                                {
                                    ScreenPoint pSc = new ScreenPoint(lineSeries.Points[i].X, lineSeries.Points[i].Y);
                                    if (proc.Crossing(pSs, pSc, p1Hs, p2Hs, out iscr))
                                    {
                                        spList.Add(iscr);
                                    }
                                    pSs = pSc;
                                }
                                if (spList.Count > 1)
                                {
                                    // With crossings at 1000 and 5000, Left is 1000, Right is
                                    // 5000, the band is 4000 and the centre is 1000 + 4000 / 2 =
                                    // 3000. Crossings in between are ignored.
                                    dFpolosa_Left = spList[0].X;
                                    dFpolosa_Right = spList[spList.Count - 1].X;
                                    dFpolosa = spList[spList.Count - 1].X - spList[0].X;
                                    dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                                }
                                else
                                {
                                    // Fewer than two crossings means no band; all four values get
                                    // double.MinValue.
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
        // Перехватить событие об изменении маркеров
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            // Only logs the marker text to the console; setting Handled marks the move as consumed
            // by the annotation.
            if (oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
            {
                Console.WriteLine("Позиция Y =  " + oxypGraphAFC_T.Model.Annotations[0].Text);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Runs for every mediator message. Base handling comes first, then the same enable checks
        /// as in the constructor. Three groups matter here: 111/171 with command 77 request a
        /// reading, 121/180 with command 35 deliver one, and 100000 with command 24 steps the
        /// generator. ReceiveMsg calls itself with 111 and 100000 to chain these steps.
        /// </summary>
        public override void ReceiveMsg(long message, long command=0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            if (!Constants.AFC_T_Enable) return;                                                // Если программа запущена без проверки, то не выполняем код
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (proc.iTypeStartProg != 2) return;
            // Tells the handlers below whether oParam1 is a UInt64, a Double or absent (Empty).
            TypeCode typeCode1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                //---------------------------
            case 111:                                                   // Запрос предела
            case 171:
                // A reading is requested only when the window is visible, continuous mode is off
                // and the watchdog has already sent the first frequency. The request goes to the
                // meter chosen by iCheckPribor. Setting boAFC_TReadyRead_Ampl lets the next
                // delivered reading be used as a sweep point.
                if (command == 77 && IsVisible && !boStart_Stop && !boFirstPoint)
                {
                    switch (iCheckPribor)
                    {
                    case 0:
                    case 1:
                    case 2:
                    case 3:             // 80 - I
                        SendMsg(PRIB_ADC2, 45, null);
                        break;
                    default:            // 20 - U
                        SendMsg(PRIB_ADC1, 45, null);
                        break;
                    }
                    ui32_MultSendGet++;
                    boAFC_TReadyRead_Ampl = true;
                }
                break;
            case 121:                                                   // Измерения выполнены
            case 180:
                switch (command)
                {
                case 35:
                    // Readings are dropped while continuous mode is on or after the sweep has been
                    // stopped.
                    if (IsVisible && !boStart_Stop && !boStopAFC_T)
                    {
                        // This value stays when oParam1 is null or is neither UInt64 nor Double.
                        double _dU__ = -101234;
                        if (oParam1 != null)
                        {
                            if (typeCode1 == TypeCode.UInt64)
                            {
                                ulong RMS64 = (ulong)oParam1;
                                // For a UInt64 the value is the square root of RMS64 divided by
                                // DIV_RMS_ADC1 for message 121, or by DIV_RMS_ADC2 for 180. A
                                // Double is taken as it is.
                                _dU__ = Math.Sqrt(RMS64 / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }
                            if (typeCode1 == TypeCode.Double) _dU__ = (double)oParam1;
                        }

                        // Invoke waits until the UI thread has shown the value before the sweep
                        // logic below continues.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            dAtek = _dU__;
                        }));
                        // Пользуемся результатами
                        if (boAFC_TReadyRead_Ampl)
                        {
                            // dFtek is read once, so the point is plotted at the frequency that
                            // was set when this reading arrived.
                            double dF_ = dFtek;
                            boAFC_TReadyRead_Ampl = false;
                            ui32_MultGet++;
                            if (ui32_MultGet >= 1)                      //U vs F
                            {
                                // The first reading at each frequency is discarded. boFirst is
                                // cleared and a step with oParam1 0.0 re-sends the same frequency,
                                // because a step value of 0.5 or less does not advance dFtek. The
                                // next reading at that frequency takes the else branch and is
                                // plotted.
                                if (boFirst)
                                {
                                    boAFC_TReadySend_Gen = true;
                                    ReceiveMsg(100000, 24, 0d);
                                    boFirst = false;
                                    return;
                                }
                                else
                                {
                                    //Коррекция на ёмкость кабеля
                                    if (iCheckPribor == 4 && message == 121)
                                    {
                                        // The correction needs measurer 4 on message 121, load and
                                        // input indices 0 or 1, a non-zero cable type, and the
                                        // generator reported in regime 0 and switched on. dCcable
                                        // is 144, 288 or 152 for iCk 1, 2 or 3, and stays 200 for
                                        // other non-zero values. Correct_C_Cable receives the load
                                        // as iRout + 1.
                                        if (iRout == 0 || iRout == 1)
                                        {
                                            if (iRin == 0 || iRin == 1)
                                            {
                                                RetomHF64_Parameters reParam = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                                if (iCk != 0 && reParam != null)
                                                {
                                                    if (reParam.Gen1.ParamGen.bRegim == (byte)0 && reParam.Gen1.ParamGen.bOn.Value)
                                                    {
                                                        double dCcable = 200;
                                                        switch (iCk)
                                                        {
                                                        case 1: dCcable = 144; break;
                                                        case 2: dCcable = 288; break;
                                                        case 3: dCcable = 152; break;
                                                        }
                                                        _dU__ = proc.Correct_C_Cable(dF_, (double)_dU__, dCcable, iRout + 1, iRin , 6.3*10);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //Проверка на предел
                                    if (iPredelU == 0)                      // автоматическое изменение предел
                                    {
                                        // Automatic range: the current range is read from the
                                        // driver parameters of the chosen meter, or stays 2 when
                                        // unknown. When CalcPredelAuto returns true, bPredel holds
                                        // the range to switch to.
                                        byte bPredel = 2;
                                        long lInput = PRIB_ADC1;
                                        RetomHF64_Parameters reParam = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                        switch (iCheckPribor)
                                        {
                                        case 4:             // 20 - U
                                            lInput = PRIB_ADC1;
                                            if (reParam != null && reParam.ADC1.ParamADC.bPredel.HasValue)
                                            {
                                                bPredel = reParam.ADC1.ParamADC.bPredel.Value;
                                            }
                                            break;
                                        case 0:
                                        case 1:
                                        case 2:
                                        case 3:             // 80 - I
                                            lInput = PRIB_ADC2;
                                            if (reParam != null && reParam.ADC2.ParamADC.bPredel.HasValue)
                                            {
                                                bPredel = reParam.ADC2.ParamADC.bPredel.Value;
                                            }
                                            break;
                                        }
                                        if (CorrectParam.CalcPredelAuto(lInput, _dU__, ref bPredel, iCheckPribor, drv))
                                        {
                                            Dispatcher.Invoke(new Action(() => { SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("Смена предела на {0}", (bPredel == 2) ? "HI" : "LO")); }));
                                            // After a range change, the new range and the block
                                            // length are sent and the thread sleeps for one
                                            // second. boFirst is set so the next reading, on the
                                            // new range, is discarded, and ReceiveMsg(111, 77)
                                            // asks for it at once. The present reading is not
                                            // plotted.
                                            switch (iCheckPribor)
                                            {
                                            case 4:             // 20 - U
                                                SendMsg(PRIB_ADC1, 15, bPredel);
                                                uint uN0_ADC1 = GetCountBlock();
                                                SendMsg(PRIB_ADC1, 56, uN0_ADC1);
                                                proc.ThreadSleep(1000);
                                                break;
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:             // 80 - I
                                                SendMsg(PRIB_ADC2, 1, iCheckPribor, bPredel, Pribor_ADC2_AC_DC.дцAC_ВН);
                                                uint uN0_ADC2 = GetCountBlock();
                                                SendMsg(PRIB_ADC2, 56, uN0_ADC2);
                                                proc.ThreadSleep(1000);
                                                break;
                                            }
                                            boFirst = true;
                                            ReceiveMsg(111, 77);
                                            return;
                                        }
                                    }

                                    // Points more than 1 Hz below dF1 are not plotted. Adding the
                                    // point and resetting the axes both run on the UI thread
                                    // through Invoke.
                                    if (dF_ >= (dF1 - 1))
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            AddPointToGraphAFC_T((int)bNumberActiveGraph, dF_, (double)_dU__);
                                            string stMsg = string.Format("на график {0}-{1}",dF_,(double)_dU__);
                                            SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg);
                                        }));
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            startTime_GetRMS_Tek = DateTime.Now;
                                            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                                            {
                                                // Limits are cleared to NaN, then either all axes
                                                // are reset or only the ticked fixed limits are
                                                // applied. This is the same sequence as in
                                                // ___Button__Set_Graph_Mashtab__Click.
                                                oxypGraphAFC_T.Model.Axes[0].Maximum = double.NaN;
                                                oxypGraphAFC_T.Model.Axes[0].Minimum = double.NaN;
                                                oxypGraphAFC_T.Model.Axes[1].Maximum = double.NaN;
                                                oxypGraphAFC_T.Model.Axes[1].Minimum = double.NaN;
                                            }

                                            if ((cbXmax || cbYmax || cbYmin || cbXmin) == false) oxypGraphAFC_T.ResetAllAxes();
                                            else
                                            {
                                                if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                                                {
                                                    if (cbYmax) oxypGraphAFC_T.Model.Axes[0].Maximum = dYmax;
                                                    if (cbYmin) oxypGraphAFC_T.Model.Axes[0].Minimum = dYmin;                                                
                                                    if (cbXmax) oxypGraphAFC_T.Model.Axes[1].Maximum = dXmax;
                                                    if (cbXmin) oxypGraphAFC_T.Model.Axes[1].Minimum = dXmin;
                                                }
                                            }
                                            oxypGraphAFC_T.RefreshPlot(true);
                                        }));
                                    }

                                    // boFirst was false here, so it becomes true, and the first
                                    // reading at the next frequency will be discarded.
                                    boFirst = !boFirst;
                                }
                            }
                            else
                            {
                                boAFC_TReadySend_Gen = true;
                                ReceiveMsg(100000, 24, 0d);
                                return;
                            }
                            // After a plotted point the generator steps. ReceiveMsg(100000, 24)
                            // without a parameter uses the default step value 1000, which advances
                            // dFtek.
                            boAFC_TReadySend_Gen = true;
                            Dispatcher.Invoke(new Action(() =>
                            {
                                ReceiveMsg(100000, 24);
                            }));
                        }
                    }
                    break;
                }
                break;

            case 100000:                  //Управление генератором: переход на следующую частоту
                if (command == 24)
                {
                    // Runs on the UI thread. An oParam1 of 0.5 or less keeps the current
                    // frequency, which is how a frequency is re-sent; any other or missing value
                    // advances it with CalcNextFreq.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        double dNext = 1000;
                        if (typeCode1 == TypeCode.Double) dNext = (double)oParam1;
                        boAFC_TReadySend_Gen = false;
                        if (dNext > 0.5) dFtek = CalcNextFreq(dFtek);
                        // Passing dF2 ends the sweep: AutoShot with a null sender flips the sweep
                        // toggle off, and boStopAFC_T ends the watchdog loop.
                        if (dFtek > dF2)
                        {
                            AutoShot(null, null);
                            boStopAFC_T = true;
                            return;
                        }

                        // startTime_ restarts the watchdog timeout on every step, so DoAFC_T only
                        // acts when no step has happened for its full wait.
                        ui32_GenSend++;
                        startTime_ = DateTime.Now;
                        Out_U_F1_Out1(dFtek, dU, 0);     // U F1 offset
                    }));
                }
                break;
            }
        }
        //Добавление точек в график
        public int AddPointToGraphAFC_T(double X, double Y)
        {
            if (AssertGraphAFC_T(0))
            {
                ((LineSeries)oxypGraphAFC_T.Model.Series[0]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            else return -1;
        }

        /// <summary>
        /// Uses the current point count of series 0 as X, so points are numbered 0, 1, 2 … in
        /// arrival order.
        /// </summary>
        public int AddNextPointToGraphAFC_T(double Y)
        {
            if (AssertGraphAFC_T(0))
            {
                double dX = ((LineSeries)oxypGraphAFC_T.Model.Series[0]).Points.Count;
                ((LineSeries)oxypGraphAFC_T.Model.Series[0]).Points.Add(new DataPoint(dX, Y));
                return 0;
            }
            else return -1;
        }

        /// <summary>
        /// iNumGraph is 1-based: 1 clears series 0, while 0 or a number above the series count
        /// returns -1 without effect.
        /// </summary>
        public int ClearPointsGraphAFC_T(int iNumGraph)
        {
            if (AssertGraphAFC_T(iNumGraph - 1))
            {
                ((LineSeries)oxypGraphAFC_T.Model.Series[iNumGraph - 1]).Points.Clear();
                return 0;
            }
            else return -1;
        }

        /// <summary>
        /// Gives every series its 1-based number as title, so no series has an empty title.
        /// OnAnnotation and _3dB_Click rely on that when they look for a titled series with points.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph,string stTitle="")
        {
            if (AssertGraphAFC_T(iNumGraph-1))
            {
                if (stTitle == string.Empty || stTitle=="") stTitle = "текущий";
                if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null)
                {
                    for (int i = 0; i < oxypGraphAFC_T.Model.Series.Count; i++)
                    {
                        if (AssertGraphAFC_T(i)) ((LineSeries)oxypGraphAFC_T.Model.Series[i]).Title = ((i+1).ToString());
                    }
                }
                return 0;
            }
            else return -1;
        }
        
        /// <summary>
        /// Clears every series in turn and returns 0 even when there is no chart.
        /// </summary>
        public int ClearPointsAllGraphAFC_T()
        {
            if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null)
            {
                for (int i = 0; i < oxypGraphAFC_T.Model.Series.Count; i++) ClearPointsGraphAFC_T(i + 1);
            }
            return 0;
        }

        /// <summary>
        /// iNumGraph is 1-based. In dB mode (cbGraph_dB_V false), A is converted with V_TO_DB using
        /// dR1, dU and dR2 before it is stored, and during a sweep the result is also shown in
        /// dAtek_dB. In V mode dAtek_dB gets double.MinValue during a sweep. Loaded files pass
        /// through here too, so their values are converted the same way.
        /// </summary>
        public int AddPointToGraphAFC_T(int iNumGraph,double F, double A)
        {
            if (AssertGraphAFC_T(iNumGraph - 1))
            {
                if (!cbGraph_dB_V)
                {
                    A = proc.ConvertVTodB(A, V_TO_DB, dR1, dU, dR2);
                    if (boStart_StopAFC_T) dAtek_dB = A;
                }
                else
                    if (boStart_StopAFC_T) dAtek_dB = double.MinValue;
                ((LineSeries)oxypGraphAFC_T.Model.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));

                return 0;
            }
            else return -1;
        }

        /// <summary>
        /// True only when the chart, its model and its series list exist and iSeries is a valid
        /// 0-based index with a non-null entry. The graph-editing methods above check through it
        /// before casting to LineSeries.
        /// </summary>
        public bool AssertGraphAFC_T(int iSeries)
        {
            return (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null && iSeries >= 0 && oxypGraphAFC_T.Model.Series.Count > iSeries && (object)oxypGraphAFC_T.Model.Series[iSeries] != null);
        }
        #endregion
        #region SDR параметры
        /// <summary>
        /// Static settings of the synthetic test signal and its FFT, shared by all windows of this
        /// type.
        /// </summary>
        public static double _dF1 { get; set; }
        public static double _dA2 { get; set; }
        public static double _dF2 { get; set; }
        public static double _dFc { get; set; }
        public static double sample_rate { get; set; }
        /// <summary>
        /// Расчёт синусоиды
        /// </summary>
        public void DoCalcSin()
        {
            // Runs on ThreadCalcSin. It rounds the three lengths with proc.Make2inX, then fills
            // arr2 with two sines plus noise, checking boStopCalcSin before every sample. Progress
            // is reported at 25, 50 and 75 percent and at the end. A finished run calls CalcSin,
            // which flips the toggle back and restores the button text.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);

            arr2 = new double[countMaxEl_2];                    // Массив для калибровки рассчитанный посин

            double dK0 = dTpause;           // Усиление
            double dK1 = _dA2;
            double dFgen1 = _dF1;
            double dFgen2 = _dF2;
            Random rnd = new Random();

            string stMsg = "Начинаем заполнять массив синусом";
            // stMsg1 is a separate copy captured by the queued action, so reassigning stMsg later
            // does not change the text that BeginInvoke shows.
            String stMsg1 = stMsg;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg1);
            }));
            DateTime startTime = DateTime.Now;
            string stMsg2=null;stMsg=null;
            TimeSpan ts;
            bool boSleep=false;
            for (int i = 0; i < countMaxEl_2; i++)
            {
                if (boStopCalcSin) break;
                // Two separate draws: the first picks + or − with roughly equal chance, the second
                // gives a size uniform in [0, 0.1).
                double dNoise = ((rnd.NextDouble() > 0.5) ? 1 : -1) * (rnd.NextDouble() / 10.0);
                if(boSleep) proc.ThreadSleep(1);
                ts = (DateTime.Now - startTime);
                // Sample i lies at time i / (sample_rate · 1000). With sample_rate 2500 and a tone
                // at 100000, one period spans 2,500,000 / 100000 = 25 samples.
                arr2[i] = dK0 * Math.Sin(2 * Math.PI * dFgen1  * (i / ((double)sample_rate * 1000.0)))
                                     + dK1 * Math.Sin(2 * Math.PI * dFgen2 * (i / ((double)sample_rate * 1000.0)))
                                     + dNoise;
                // For 4194304 samples, these messages come at i = 1048576, 2097152 and 3145728.
                if (i == (countMaxEl_2 / 4))        stMsg	= string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                if (i == (countMaxEl_2 / 2))        stMsg	= string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                if (i == ((countMaxEl_2 / 4)*3))	stMsg	= string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);
                if (stMsg != null)
                {
                    // The text is copied to stMsg2 because BeginInvoke runs later on the UI thread
                    // and stMsg is cleared right after.
                    stMsg2 = stMsg;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg2);
                    }));
                    stMsg = null;
                }
            }
            if (boStopCalcSin) stMsg = "Прервали расчёт";
            else
            {
                ts = (DateTime.Now - startTime);
                stMsg = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg);
            }));
            // Only a finished run calls CalcSin to flip the toggle back.
            if (!boStopCalcSin) CalcSin();
        }
        /// <summary>
        /// Toggle for the synthetic-signal calculation. It flips boCalcSin and updates the button
        /// and indicator on the UI thread. Then it either starts a new DoCalcSin thread, or sets
        /// the stop flag and waits up to 100 ms for the thread.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = ! boCalcSin;
            Dispatcher.Invoke(new Action(() => 
            {
                btRecalcSin.Content = (boCalcSin) ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));
            if (boCalcSin)
            {
                ClearPointsGraphAFC_T(0);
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
        /// Runs on ThreadCalcFFT over arr2, which DoCalcSin must have filled first. Each
        /// 65536-sample block is transformed; the bins around _dFc move to the start of an empty
        /// spectrum, which is transformed back, normalised, and stored in place. The joined result
        /// is decimated to 4 · 65536 samples and transformed again, and the bins above 0.005 within
        /// _dFc ± 16384 are scanned. boStopCalcFFT is checked between steps, and timings go to the
        /// message history.
        /// </summary>
        public void DoCalcFFT()
        {
            string stMsg = "Начинаем расчитывать FFT";
            String stMsg1 = stMsg;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg1);
            }));
            DateTime startCalc = DateTime.Now, point1Time = startCalc, point2Time = point1Time;
            TimeSpan ts = DateTime.Now - point1Time;

            int iBufferLen = arr2.Length;
            int iN = proc.Make2inX(iBufferLen);
            int n = 1024*64;
            // When proc.Make2inX of the length exceeds the length, only a message is sent and no
            // transform is done.
            if (iN>iBufferLen)
            {
                stMsg = string.Format("Ошибочка пришло {1}, а надо {0} выборок", iN, iBufferLen);
                string stMsg2 = stMsg;
                Dispatcher.BeginInvoke(new Action(() =>         //Выдача сообщений
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg2);
                }));
            }
            else
            {
                stMsg = string.Format("Пришло {0} выборок для обработки", iBufferLen);
                string stMsg2 = stMsg;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg2);
                }));
                if (!boStopCalcFFT)
                {
                    stMsg = string.Format("Начинаем обработку");
                    string stMsg4 = stMsg;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg4);
                    }));
                    Proc.Complex[] _pdsFullComplex = new Proc.Complex[arr2.Length];
                    // Counts whole blocks: 4194304 samples give 64. Samples beyond the last whole
                    // block are not processed.
                    int iIterations = (int)(iBufferLen / n);
                    // iPosIn and iPosOut1 are the bins n · f / (sample_rate · 1000) for f = _dFc −
                    // n/4 and _dFc + n/4. With _dFc 100000 and sample_rate 2500 they are 65536 ·
                    // 83616 / 2500000 ≈ 2191.9 → 2191 and 65536 · 116384 / 2500000 ≈ 3050.9 →
                    // 3050. So 859 bins, about ±16 kHz around _dFc, are kept.
                    int iPosIn = (int)(n * ((_dFc - (n / 4.0)) / ((double)sample_rate * 1000.0)));
                    int iPosOut = (int)(n * (_dFc / (double)sample_rate));
                    int iPosOut1 = (int)(n * ((_dFc + (n / 4.0)) / ((double)sample_rate * 1000.0)));
                    for (int iIteration = 0; iIteration < iIterations; iIteration++)
                    {
                        point1Time = DateTime.Now;
                        {
                            if (boStopCalcFFT) break;
                            stMsg = string.Format("Цикл {0} из {1}", iIteration + 1, iIterations);
                            string stMsg3 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg3);
                            }));
                            double[] pdsInArray = new double[n];                                //For FFT/DFT

                            try
                            {
                                // If the copy throws, the exception is ignored and this block is
                                // transformed as all zeros.
                                Array.Copy(arr2, iIteration * n, pdsInArray, 0, n);
                            }
                            catch (ArgumentNullException) { }
                            catch (RankException) { }
                            catch (ArrayTypeMismatchException) { }
                            catch (InvalidCastException) { }
                            catch (ArgumentOutOfRangeException) { }
                            catch (ArgumentException) { }

                            if (boStopCalcFFT) break;
                            point2Time = DateTime.Now;
                            Proc.Complex[] fft = Proc.Fourier.FFT(pdsInArray);
                            stMsg = string.Format("Сделали {0} точечное БПФ за {1} сек", n, ts.TotalSeconds);
                            string stMsg6 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg6);
                            }));
                            if (boStopCalcFFT) break;
                            Proc.Complex[] fft1 = new Proc.Complex[fft.Length];
                            stMsg = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", iPosIn, iPosOut, iPosOut1);
                            string stMsg8 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg8);
                            }));
                            // The kept bins start at index 1 of an otherwise zero spectrum, so the
                            // inverse transform yields that band moved down near zero frequency;
                            // index 0 stays zero.
                            Array.Copy(fft, iPosIn, fft1, 1, iPosOut1 - iPosIn);
                            point2Time = DateTime.Now;
                            Proc.Complex[] ifft = Proc.Fourier.IFFT(fft1);
                            if (boStopCalcFFT) break;
                            // Each value of the inverse result is divided by its length, 65536.
                            for (int ii = 0; ii < ifft.Length; ii++)                            // Нормализация
                            {
                                if (boStopCalcFFT) break;
                                ifft[ii].Re = ifft[ii].Re / ifft.Length;
                                ifft[ii].Im = ifft[ii].Im / ifft.Length;
                            }
                            if (boStopCalcFFT) break;
                            ts = (DateTime.Now - point2Time);
                            stMsg = string.Format("Сделали {0} точечное ОБПФ за {1} сек", n, ts.TotalSeconds);
                            string stMsg7 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg7);
                            }));
                            try
                            {
                                // Block k lands at offset k · 65536 in _pdsFullComplex, keeping
                                // the blocks in time order.
                                ifft.CopyTo(_pdsFullComplex, iIteration * n);
                                if (boStopCalcFFT) break;
                            }
                            catch (ArgumentNullException) { }
                            catch (ArgumentOutOfRangeException) { }
                            catch (ArgumentException) { }
                            catch (ArrayTypeMismatchException) { }
                            catch (RankException) { }
                            catch (InvalidCastException) { }
                            ts = (DateTime.Now - point1Time);
                            stMsg = string.Format("Цикл {0} из {1} закончен за {2} mсек", iIteration + 1, iIterations, ts.TotalMilliseconds);
                            string stMsg5 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg5);
                            }));
                        }
                    }
                    // Decimation takes every (iIterations / iScale)-th sample. With 64 blocks that
                    // is every 16th, and 4194304 / 16 = 262144 = 65536 · 4 fills pdsFullComplex
                    // exactly.
                    var iScale = 4;
                    Proc.Complex[] pdsFullComplex = new Proc.Complex[n * iScale];
                    //Прореживание
                    int j1 = 0;
                    for (int jj = 0; jj < _pdsFullComplex.Length; jj += ((iIterations / iScale))) { pdsFullComplex[j1] = _pdsFullComplex[jj]; j1++; }
                    if (!boStopCalcFFT)
                    {
                        stMsg = "Проредили выборки, делаем БПФ полученого массива";
                        string stMsg2a = stMsg;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg2a);
                        }));
                        if (!boStopCalcFFT)
                        {
                            point2Time = DateTime.Now;
                            Proc.Complex[] fft = Proc.Fourier.FFT(pdsFullComplex);
                            ts = (DateTime.Now - point1Time);

                            int iN8 = pdsFullComplex.Length / 2;

                            // dFout1 = sample_rate · 1000 · (iPosIn − 1) / iN8, with iN8 half the
                            // decimated length. With the numbers above it is 2,500,000 · 2190 /
                            // 131072 ≈ 41771. f3 below adds it to each bin frequency and
                            // multiplies the sum by iScale / 2 = 2.
                            double dFout1 = sample_rate * 1000 * (iPosIn - 1) / iN8;

                            stMsg = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", iN8, ts.TotalSeconds);
                            string stMsg6 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg6);
                            }));
                            point2Time = DateTime.Now;
                            double dMax = -9999;
                            double dMaxFreq = -9999;
                            for (int ii = 0; ii < fft.Length / 2; ii++)
                            {
                                double d2 = fft[ii].Re;
                                double d3 = fft[ii].Im;
                                double d5 = Math.Sqrt(Math.Abs((((double)d2 * (double)d2) + ((double)d3 * (double)d3))));
                                double A1 = 2 * d5 / fft.Length;                     // Нормируем относительно количества отсчётов
                                // Bins whose normalised amplitude 2·|X|/N is below 0.005 are
                                // skipped, as are frequencies outside _dFc ± 16384.
                                if (A1 < 0.005) continue;
                                // The bin spacing is sample_rate · 1000 · 2 / (iIterations ·
                                // fft.Length). With 64 blocks and 262144 bins that is 78125 /
                                // 262144 ≈ 0.298 per bin.
                                double f2 = (double)(sample_rate / iIterations * 1000 * 2) * ii / fft.Length;
                                double f3 = iScale/2 * (f2 + dFout1);
                                if (f3 < _dFc-16384 || f3 > _dFc+16384) continue;
                                // dMax stays negative, so every passing bin sets dMaxFreq. It ends
                                // as the f3 of the last passing bin, which is also the highest
                                // because f3 grows with ii.
                                if (dMax < (double)0)
                                {
                                    dMaxFreq = f3;
                                }
                                if (f3 > dMaxFreq)
                                {
                                    dMaxFreq = f3;
                                }
                            }
                            ts = (DateTime.Now - point1Time);
                            stMsg = string.Format("Запихнули в график данные БПФ за {0} сек", ts.TotalSeconds);
                            string stMsg7 = stMsg;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg7);
                            }));
                        }
                    }
                }
            }
            ts = (DateTime.Now - startCalc);
            stMsg = string.Format("Расчет FFT закончен за {0} сек", ts.TotalSeconds);
            string stMsg1b = stMsg;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg1b);
            }));
            // As in DoCalcSin, only a finished run calls CalcFFT to flip the toggle and button
            // text back.
            if (!boStopCalcFFT) CalcFFT();
        }

        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }
        /// <summary>
        /// Same toggle scheme as CalcSin, for ThreadCalcFFT and DoCalcFFT.
        /// </summary>
        private void CalcFFT()
        {
            boCalcFFT = !boCalcFFT;
            Dispatcher.Invoke(new Action(() =>
            {
                btCalcFFT.Content = (boCalcFFT) ? "Остановить расчёт" : "Расчёт FFT";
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
        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }

        /// <summary>
        /// Clear buttons 1 to 3 clear their own series; any other sender, or none, clears all. The
        /// correlation is then recomputed: boCalc is forced false, so OnCalcGraph's toggle turns it
        /// on for the remaining curves.
        /// </summary>
        private void ___Clear_Graph(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            if (sender != null)
            {
                if (Object.Equals(sender,btnClear1))
                    ClearPointsGraphAFC_T(1);
                else if (Object.Equals(sender, btnClear2))
                    ClearPointsGraphAFC_T(2);
                else if (Object.Equals(sender, btnClear3))
                    ClearPointsGraphAFC_T(3);
                else

                    ClearPointsAllGraphAFC_T();
            }
            else
                ClearPointsAllGraphAFC_T();
            oxypGraphAFC_T.ResetAllAxes();
            oxypGraphAFC_T.RefreshPlot(false);

            boCalc = false;
            OnCalcGraph(null, null);
        }
        /// <summary>
        /// Sets explicit limits from each axis's data range through proc.SetMin_Graph and
        /// proc.SetMax_Graph. Index 1, the frequency axis, is skipped and keeps its limits.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null)
            {
                for (int i = 0; i < oxypGraphAFC_T.Model.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    oxypGraphAFC_T.Model.Axes[i].Minimum = proc.SetMin_Graph(oxypGraphAFC_T.Model.Axes[i].DataMinimum);
                    oxypGraphAFC_T.Model.Axes[i].Maximum = proc.SetMax_Graph(oxypGraphAFC_T.Model.Axes[i].DataMaximum);
                }
            }
            oxypGraphAFC_T.ResetAllAxes();
            oxypGraphAFC_T.RefreshPlot(false);
        }
        /// <summary>
        /// Toggles continuous polling. Starting configures only PRIB_ADC1 (range, block length,
        /// input, then commands 1, 60 and 901), whatever measurer is chosen; only the zero
        /// calibration follows iCheckPribor. While this mode is on, the 3 dB button is disabled and
        /// ReceiveMsg ignores readings. Stopping also ends a running sweep.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop;
            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, "АЧХ  передача длинны выборки");
                }));
                ClearPointsAllGraphAFC_T();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("АЧХ транс СТАРТ {0}", DateTime.Now));
                }));
                // mediator is used without a null check, so this path needs a window created with
                // a mediator. Calibration on PRIB_ADC2 is given 30000 as its wait instead of
                // 10000.
                if (mediator.boMakeZero)    // Если есть ошибка то не предлагаем (мы же не знаем какие приборы)
                {
                    const string stM = "Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек";
                    if (MessageBoxEx.Show(stM, "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                    {
                        long lMes = PRIB_ADC1;
                        uint iTimeMessage = 10000;
                        switch (iCheckPribor)
                        {
                        case 4: lMes = PRIB_ADC1; iTimeMessage = 10000; break;
                        case 0:
                        case 1:
                        case 2:
                        case 3: lMes = PRIB_ADC2; iTimeMessage = 30000; break;
                        }
                        SendMsg(lMes, 55, null);                                // Калибровка нуля
                        MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", iTimeMessage / 1000.0d), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, iTimeMessage, true);
                    }
                }
                SendMsg(PRIB_ADC1, 63, (uint)100);                        // К калибровке
                SendMsg(PRIB_ADC1, 15, (iPredelU == 0) ? (byte)2 : iPredelU);                       // Нечего думать, выставляем HI
                SendMsg(PRIB_ADC1, 56, GetCountBlock());                                         // Длинна выборки для получения дб/В
                SendMsg(PRIB_ADC1, 21, (byte)iRin);                                              // Вход
                SendMsg(PRIB_ADC1, 1, null);                              // Скорректируем помехи
                SendMsg(PRIB_ADC1, 60, null);                                                 // Не посылать данные
                SendMsg(PRIB_ADC1, 901, null);

                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";
                boStopAFC_T = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("АЧХ транс СТОП {0}", DateTime.Now));
                }));
                // A sweep started by AutoShot is ended through AutoShot's own toggle before the
                // threads are stopped.
                if (boStartAFC_T){ AutoShot(null, null); RequestStopThread(); }
                //Остановить
                SendMsg(PRIB_ADC1, 2, this);
                SendMsg(PRIB_ADC1, 902, null);
            }
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }
        /// <summary>
        /// Asks PRIB_ADC1 for one block with command 48. boAFC_TReadyRead_Ampl is cleared first so
        /// the reply is not taken as a sweep point.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, "АЧХ  запрос на данные однократно");
            }));
            boAFC_TReadyRead_Ampl = false;
            SendMsg(PRIB_ADC1, 48, (uint)1);
        }
        /// <summary>
        /// Maps iTizm to the block count sent as sample length and sets dTizm to match: 0→4 (0.1),
        /// 1→8 (0.2), 2→24 (0.5), 3→48 (1), 4→96 (2). Any other value returns 48 and leaves dTizm
        /// unchanged.
        /// </summary>
        uint GetCountBlock()
        {
            uint iCountBlock = 48;
            switch (iTizm)
            {
            case 0:
                iCountBlock    = 4;
                dTizm          = 0.1;
                break;
            case 1:
                iCountBlock    = 8;
                dTizm          = 0.2;
                break;
            case 2:
                iCountBlock    = 24;
                dTizm          = 0.5;
                break;
            case 3:
                dTizm          = 1;
                iCountBlock    = 48;
                break;
            case 4:
                dTizm          = 2;
                iCountBlock = 96;
                break;
            }
            return iCountBlock;
        }
        /// <summary>
        /// Sweep toggle, used by the three start buttons and internally with a null sender.
        /// Starting locks controls, picks the series, starts the DoAFC_T watchdog, configures the
        /// meter and then the generator, and only then sets boStartAFC_T. Stopping idles both
        /// instruments, stops the workers and restarts the correlation. Calling it again with a
        /// null sender reverses the state; that is how the sweep end and a failed start are
        /// handled.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            ___Button___Shot_.IsEnabled = boStart_StopAFC_T;
            boStart = boStart_StopAFC_T = !boStart_StopAFC_T;
            cb_dB_V.IsEnabled = !boStart_StopAFC_T;
            __btn3dB.IsEnabled = !boStart_StopAFC_T;
            btnCalcGraph.IsEnabled = !boStart_StopAFC_T;
            btnClear1.IsEnabled = btnLoad1.IsEnabled = btnSave1.IsEnabled =  !boStart_StopAFC_T;
            btnClear2.IsEnabled = btnLoad2.IsEnabled = btnSave2.IsEnabled =  !boStart_StopAFC_T;
            btnClear3.IsEnabled = btnLoad3.IsEnabled = btnSave3.IsEnabled =  !boStart_StopAFC_T;
            // dFtek's setter turns double.MinValue into dF1; the other three really hold MinValue.
            dAtek = dAtek_dB = dFtek = dAout = double.MinValue;
            if (sender!=null)
            {
                if (Object.Equals(sender, btnStartStop1))
                    btnStartStop2.IsEnabled = btnStartStop3.IsEnabled =  !boStart_StopAFC_T;
                else if (Object.Equals(sender, btnStartStop2))
                    btnStartStop1.IsEnabled = btnStartStop3.IsEnabled =  !boStart_StopAFC_T;
                else if (Object.Equals(sender, btnStartStop3))
                    btnStartStop2.IsEnabled = btnStartStop1.IsEnabled =  !boStart_StopAFC_T;
            }
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled =  !boStart_StopAFC_T;
            if (boStart_StopAFC_T)
            {
                ClearParam();
                boFirstPoint = true;
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                // A start button chooses its own series. Any other sender, or none, rotates
                // through the series: with three series, 1→2, 2→3 and 3→1.
                if (sender != null)
                {
                    if (Object.Equals(sender, btnStartStop1))
                        bNumberActiveGraph = 1;
                    else if (Object.Equals(sender, btnStartStop2))
                        bNumberActiveGraph = 2;
                    else if (Object.Equals(sender, btnStartStop3))
                        bNumberActiveGraph = 3;
                    else 
                        if (bNumberActiveGraph >= oxypGraphAFC_T.Model.Series.Count)
                            bNumberActiveGraph = 1;
                        else
                            bNumberActiveGraph++;
                }else
                if (bNumberActiveGraph >= oxypGraphAFC_T.Model.Series.Count)
                    bNumberActiveGraph = 1;
                else
                    bNumberActiveGraph++;
                ClearPointsGraphAFC_T(bNumberActiveGraph);
                SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                oxypGraphAFC_T.RefreshPlot(true);


                dFtek = dF1; dStep = 0.1d;          // Для первой точки делаем коэффициент по-хитрее. В дальнейшем увеличим его до времени установления tз
                boStopAFC_T = false;
                ThreadAFC_T = new Thread(DoAFC_T);
                ThreadAFC_T.Start();
                #region Соблюдение временного интервала до создания потока и то, что он запустился
                // Busy-waits up to 5 s on the UI thread for the watchdog thread to be alive. A
                // thread that never starts leads to the else branch below, which reverts the
                // toggle.
                const double timeWait = 5.0;                                // время ожидания поднятия потока
                System.DateTime point2Time = DateTime.Now;                        // Узнаем о дате и времени
                while (!ThreadAFC_T.IsAlive)
                {
                    if (((DateTime.Now - point2Time).TotalMilliseconds/1000 > timeWait))
                    {
                        MessageBox.Show("Запуск процедуры измерения АЧХ не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                #endregion
                if (ThreadAFC_T.IsAlive)
                {
                    gr_parametrs.IsEnabled = false;
                    // The watchdog is running but stays idle while boStartAFC_T is false, so no
                    // timeout can fire during the instrument setup below.
                    boStartAFC_T = false;
                    boAFC_TReadyRead_Ampl = false;
                    boAFC_TReadySend_Gen = false;
                    ui32_GenSend = 0;                                                
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, "АЧХ  СТАРТ ");
                    }));
                    boFirst = true;
                    // Нужно узнать о приборах
                    long iInPut = PRIB_ADC1;
                    // PRIB_ADC2 serves choices 0 to 3 and PRIB_ADC1 choice 4; any other value
                    // keeps PRIB_ADC1.
                    switch (iCheckPribor)
                    {
                        case 0: iInPut = PRIB_ADC2;break;      // U_LF(0) P3_30_v5    LF
                        case 1: iInPut = PRIB_ADC2;break;      // I_LF(1) P3_30_v4    LF
                        case 2: iInPut = PRIB_ADC2;break;      // I_HF(2) П5_80м      HF
                        case 3: iInPut = PRIB_ADC2;break;      // U_HF(3) П5_80       HF
                        case 4: iInPut = PRIB_ADC1;break;      // DEF (4) 10К2
                    }
                    if (mediator.boMakeZero) // Если есть ошибка то не предлагаем (мы же не знаем какие приборы)
                    {
                        uint iTimeMessage = 10000;
                        if (iInPut == PRIB_ADC2) iTimeMessage = 30000;
                        string stMessage = string.Format("Произвести калибровку нуля?\n\nВремя калибровки ~{0} сек", iTimeMessage / 1000.0d);
                        if (MessageBoxEx.Show(stMessage, "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                        {
                            SendMsg(iInPut, 55, null);
                            MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", iTimeMessage / 1000.0d), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, iTimeMessage, true);
                        }
                    }
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("АЧХ транс СТАРТ {0}", DateTime.Now));
                    }));
                    uint iBlock = GetCountBlock();
                    // PRIB_ADC1 is configured by separate messages for range, block length, input
                    // and correction. PRIB_ADC2 gets command 59 and a filter per band, then a
                    // single command 1 that carries the measurer choice, the range and a
                    // Pribor_ADC2_AC_DC value.
                    if (iInPut == PRIB_ADC1)
                    {
                        SendMsg(PRIB_ADC1, 63, (uint)100);               // К калибровке
                        const byte iPredel = 8;
                        SendMsg(PRIB_ADC1, 59, iPredel);                        // В самый верх                    
                        Dispatcher.Invoke(new Action(() =>
                        {
                            byte iPredelUR = (byte)((iPredelU == 0) ? 2 : iPredelU);
                            SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("Устанавливаем предел {0}", (iPredelUR == 2) ? "HI" : "LO"));
                        }));
                        SendMsg(PRIB_ADC1, 15, (iPredelU == 0) ? (byte)2 : iPredelU);                     // Нечего думать, выставляем HI
                        SendMsg(PRIB_ADC1, 56, iBlock);                                        // Длинна выборки для получения дб/В 48
                        SendMsg(PRIB_ADC1, 21, (byte)iRin);                                                 // Вход
                        SendMsg(PRIB_ADC1, 1, null);                                         // Скорректируем помехи
                    }
                    else
                    {
                        // Choices 0 and 1 send 250 and Filter.LF; choices 2 and 3 send 8 and
                        // Filter.HF.
                        switch (iCheckPribor)
                        {
                        case 0:
                        case 1:                 // LF
                            SendMsg(PRIB_ADC2, 59, (byte)250);
                            SendMsg(PRIB_ADC2, 58, Filter.LF);
                            break;
                        case 2:
                        case 3:                 // HF
                            SendMsg(PRIB_ADC2, 59, (byte)8);
                            SendMsg(PRIB_ADC2, 58, Filter.HF);
                            break;
                        }
                        SendMsg(PRIB_ADC2, 1, iCheckPribor, (iPredelU == 0) ? (byte)2 : iPredelU, Pribor_ADC2_AC_DC.дцAC_ВН);
                        SendMsg(PRIB_ADC2, 56, iBlock);                                              // Длинна выборки
                    }
                    SendMsg(iInPut, 902, null);
                    SendMsg(iInPut, 60, null);
                    SendMsg(iInPut, 67, (byte)0);
                    SendMsg(PRIB_ADC1, 52, null);
                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, "АЧХ  СТАРТ generator");
                    }));
                    // The generator's load index is iRout + 1 because the combo index is 0-based.
                    // Frequency and level are sent both before and after command 1.
                    SendMsg(PRIB_GEN, 29, (byte)(iRout+1));                       // Нагрузка
                    SendMsg(PRIB_GEN, 30, (int)0);                                  // Без использования дБ
                    SendMsg(PRIB_GEN, 22, dFtek);                                 // Начальная частота F1
                    SendMsg(PRIB_GEN, 24, dU);                                   // Выходной Уровень
                    dAout = dU;
                    SendMsg(PRIB_GEN, 1, null);                                   // Включаем по-новой
                    SendMsg(PRIB_GEN, 22, dFtek);                                 // Начальная частота F1
                    SendMsg(PRIB_GEN, 24, dU);                                   // Выходной Уровень
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    // dFtek goes back to dF1 and boFirst is true, so the first reading at dF1 is
                    // discarded like at every later frequency.
                    dFtek= dF1;
                    boAFC_TReadySend_Gen = true;
                    boAFC_TReadyRead_Ampl = false;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("АЧХ транс СТАРТ процесса изм {0}", DateTime.Now));
                    }));
                    // This is the last step and releases the watchdog. After 1.5 s it sends dF1
                    // and clears boFirstPoint, and only from then on are readings requested.
                    boStartAFC_T = true;
                }
                else       // Прерываем запуск
                {
                    boStartAFC_T = false;
                    boStopAFC_T = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, "АЧХ опрос не запустился");
                    }));
                    // With a null sender this call flips the toggle back to stopped and runs the
                    // stop branch.
                    AutoShot(null, null);
                }
            }
            else
            {
                // boFirst is reset so the next sweep also starts by discarding a reading.
                boFirst = true;
                dAtek = dAtek_dB = dFtek = dAout = double.MinValue;
                ___Button___Старт_.Content = "Старт";
                SendMsg(PRIB_GEN, 2, null);                //Конец процесса убираем в состояние ожидания
                // The meter put to idle is the one chosen by iCheckPribor: PRIB_ADC1 for 4,
                // PRIB_ADC2 otherwise.
                SendMsg(iCheckPribor == 4 ? PRIB_ADC1 : PRIB_ADC2, 2, null);    
                boAFC_TReadyRead_Ampl = false;
                gr_parametrs.IsEnabled = true;
                boStartAFC_T = false;
                boStopAFC_T = true;
                RequestStopThread();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("АЧХ транс СТОП {0}", DateTime.Now));
                }));
                // Forcing boCalc false makes OnCalcGraph start a new correlation run over the
                // finished curves.
                boCalc = false;
                OnCalcGraph(null, null);
                btnStartStop1.IsEnabled = btnStartStop2.IsEnabled = btnStartStop3.IsEnabled = !boStart_StopAFC_T;
                System.Windows.Controls.Primitives.ToggleButton btu, btv, btw;
                btw = btnStartStop3;
                btv = btnStartStop2;
                btu = btnStartStop1;
                // All three start buttons are unchecked and re-enabled, whichever one started the
                // sweep.
                btw.IsChecked = btv.IsChecked = btu.IsChecked = boStart_StopAFC_T;
            }
        }
        /// <summary>
        /// Mirrors iPredelU onto the range radio buttons: all are cleared, then the one for 0
        /// (auto), 1 (LO) or 2 (HI) is checked. Any other value checks HI and sets iPredelU to 2,
        /// which runs this method again and lands in case 2.
        /// </summary>
        void onPredelU()
        {
            if (winAFC_T != null)
            {
                //Снятие отметок
                if ((winAFC_T.LoPredel.IsChecked != null)) winAFC_T.LoPredel.IsChecked = false;
                if ((winAFC_T.HiPredel.IsChecked != null)) winAFC_T.HiPredel.IsChecked = false;
                if ((winAFC_T.AutoPredel.IsChecked != null)) winAFC_T.AutoPredel.IsChecked = false;
                switch (iPredelU)
                {
                case 0: if ((winAFC_T.AutoPredel.IsChecked != null)) winAFC_T.AutoPredel.IsChecked = true; break;
                case 1: if ((winAFC_T.LoPredel.IsChecked != null)) winAFC_T.LoPredel.IsChecked = true; break;
                case 2: if ((winAFC_T.HiPredel.IsChecked != null)) winAFC_T.HiPredel.IsChecked = true; break;
                default: winAFC_T.HiPredel.IsChecked = true; iPredelU = 2; break;
                }
            }
        }
        /// <summary>
        /// Reads the radio buttons back: LO gives 1, HI gives 2, and anything else gives automatic
        /// (0). The assignment then re-syncs the buttons.
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if (winAFC_T.LoPredel.IsChecked != null && winAFC_T.LoPredel.IsChecked.Value) iPredelU = 1;
            else if (winAFC_T.HiPredel.IsChecked != null && winAFC_T.HiPredel.IsChecked.Value) iPredelU = 2;
            else iPredelU = 0;
        }

        /// <summary>
        /// The combo index becomes iRin. It is sent at once only in continuous mode; a sweep reads
        /// iRin when it starts.
        /// </summary>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                int i = cb.SelectedIndex;
                iRin = (byte)i;

                if (boStart_Stop)
                {
                    // Message 121 (the code ADC1 uses to send readings) tells the other input-1
                    // windows; the input itself is set on the voltage meter, as in Start_Stop.
                    SendMsg(121, 21, (byte)iRin);      // Вход
                    SendMsg(PRIB_ADC1, 21, (byte)iRin);      // Вход
                }
            }
        }
        
        /// <summary>
        /// Watchdog loop on ThreadAFC_T. It idles in 20 ms sleeps until boStartAFC_T is set, then
        /// spins without sleeping until no generator step has happened for 1.5 s before the first
        /// point, or 3 s after it. On timeout it either sends the first frequency or skips the
        /// current one by stepping ahead, on the UI thread, and restarts the timer. It ends when
        /// boStopAFC_T is set or the sweep passes dF2.
        /// </summary>
        public void DoAFC_T()
        {
            const double timeMax = 3;      //время ожидания (сек)
            const double timeFirst = 1.5;
            startTime_ = DateTime.Now;
            while (!boStopAFC_T)
            {
                if (!boStartAFC_T)
                {
                    startTime_ = DateTime.Now;
                    proc.ThreadSleep(20); 
                    continue;
                } 
                TimeSpan ts = (DateTime.Now - startTime_);
                // Example: 2 s after the last step, a running sweep keeps waiting (2 ≤ 3), while a
                // first point has already timed out (2 > 1.5).
                if ((ts.TotalMilliseconds / 1000 <= timeMax && !boFirstPoint) || (boFirstPoint && (ts.TotalMilliseconds / 1000 <= timeFirst))) continue;
                boAFC_TReadySend_Gen = true;
                boAFC_TReadyRead_Ampl = false;

                if (boFirstPoint)
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("Начинаем измерять АЧХ", timeMax));
                }
                else
                {
                    SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("прошло {0} сек ожидания, надо переснимать", timeMax));
                }
                if (!boAFC_TReadySend_Gen) { proc.ThreadSleep(40); continue; }              // Готов ли генератор к выдаче сигнала?
                if (boAFC_TReadyRead_Ampl) continue;                                        // Готовность измерителя

                Dispatcher.Invoke(new Action(() =>
                {
                    boAFC_TReadySend_Gen = false;
                    // The first timeout sets dFtek to dF1 and clears boFirstPoint, which lets
                    // ReceiveMsg start requesting readings. Later timeouts move on without a
                    // reading for the current frequency.
                    if (boFirstPoint) { SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("Первая точка {0}", dFtek)); boFirstPoint = false; dFtek = dF1; }
                    else { SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, string.Format("пропуск точки {0}", dFtek));dFtek = CalcNextFreq(dFtek); }

                    if (dFtek > dF2)        // Все закончилось
                    {
                        AutoShot(null, null);
                        boStopAFC_T = true;
                        // In scan mode a second AutoShot starts a new sweep at once; a null sender
                        // rotates it onto the next series.
                        if (cbGraph_Scan) AutoShot(null, null);
                    }
                    else
                    {
                        SendMsg(PRIB_GEN, 22, dFtek);
                        SendMsg(PRIB_GEN, 24, dU);
                        ui32_GenSend++;
                        startTime_ = DateTime.Now;
                    }
                }));
            }
        }

        // Вычисление следующей частоты
        double CalcNextFreq(double dTekFreq)
        {
            // The step is the upper edge of the current decade divided by dF, capped at 1000. With
            // dF 100: 50 → 51, 500 → 510, 50000 → 51000, and above 1 MHz 10000000 / 100 = 100000
            // is capped to 1000. Each decade therefore takes about 0.9·dF steps until the cap
            // applies; 1000 to 10000 takes 9000 / 100 = 90 steps. A dF of 0 gives an infinite
            // step, which the cap also turns into 1000.
            double dTodFreq = 1000;
            if (dTekFreq < 100) dTodFreq = ((double)100 / dF);                  // Диапазон до 100 Гц
            else if (dTekFreq < 1000) dTodFreq = ((double)1000 / dF);           // диапазон до 1 кГц
            else if (dTekFreq < 10000) dTodFreq = ((double)10000 / dF);         // диапазон до 10 кГц
            else if (dTekFreq < 100000) dTodFreq = ((double)100000 / dF);       // диапазон до 100 кГц
            else if (dTekFreq < 1000000) dTodFreq = ((double)1000000 / dF);     // диапазон до 1 МГц
            else dTodFreq = ((double)10000000 / dF);                            // диапазон свыше 1 МГц
            if (dTodFreq > 1000) dTodFreq = 1000;                                // Шаг не более 1 кГц
            return dTekFreq + dTodFreq;
        }

        /// <summary>
        /// Stops each worker the same way: set its stop flag, Join for up to 100 ms, Abort, and
        /// drop the reference. This covers the sweep watchdog, both test calculations and the
        /// correlation thread. RequestStopAllThread is the override that forwards here.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopAFC_T = true;
            if (ThreadAFC_T != null)
            {
                ThreadAFC_T.Join(100);
                ThreadAFC_T.Abort();
            }
            ThreadAFC_T = null;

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

            boStopCalc = true;
            if (ThreadAFC_T_Calc != null)
            {
                ThreadAFC_T_Calc.Join(100);
                ThreadAFC_T_Calc.Abort();
            }
            ThreadAFC_T_Calc = null;
        }
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// Clears all limits to NaN, resets the axes, then either keeps auto-scaling or applies
        /// only the ticked limits.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count>1)
            {
                oxypGraphAFC_T.Model.Axes[0].Maximum = double.NaN;
                oxypGraphAFC_T.Model.Axes[0].Minimum = double.NaN;
                oxypGraphAFC_T.Model.Axes[1].Maximum = double.NaN;
                oxypGraphAFC_T.Model.Axes[1].Minimum = double.NaN;
            }
            oxypGraphAFC_T.ResetAllAxes();
            if ((cbXmax || cbYmax || cbYmin || cbXmin) == false) oxypGraphAFC_T.ResetAllAxes();
            else
            {
                if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                {
                    if (cbYmax) oxypGraphAFC_T.Model.Axes[0].Maximum = dYmax;
                    if (cbYmin) oxypGraphAFC_T.Model.Axes[0].Minimum = dYmin;
                    if (cbXmax) oxypGraphAFC_T.Model.Axes[1].Maximum = dXmax;
                    if (cbXmin) oxypGraphAFC_T.Model.Axes[1].Minimum = dXmin;
                }
            }
            oxypGraphAFC_T.RefreshPlot(true);
        }
        /// <summary>
        /// The generator load is re-sent as iRout + 1 only in continuous mode.
        /// </summary>
        private void onRout(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                int i = cb.SelectedIndex;
                iRout = (byte)i;
                if (boStart_Stop)
                {
                    SendMsg(PRIB_GEN, 29, (byte)(iRout + 1));                         // Смена нагрузки
                }
            }
        }
        /// <summary>
        /// Sets the Y title to the unit and rewrites the marker label with it; a marker at −3
        /// becomes "-3.00 дБ", using the current culture's decimal separator. Outside a file load,
        /// every graph is cleared. With bo false the axis reset and redraw are skipped.
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)       //“dB” vs. f
        {
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
            {
                oxypGraphAFC_T.Model.Axes[0].Title = (stTitleY != null) ? stTitleY : string.Empty;
                if (oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
                {
                    oxypGraphAFC_T.Model.Annotations[0].Text = (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y).ToString(string.Format("0.00 {0}",oxypGraphAFC_T.Model.Axes[0].Title));
                }
            }
            if (!boLoad) ClearPointsAllGraphAFC_T();
            if (oxypGraphAFC_T != null && bo) {oxypGraphAFC_T.ResetAllAxes(); oxypGraphAFC_T.RefreshPlot(false); }
        }
        /// <summary>
        /// V/A display: the Y title is "А" for measurer choices 1 and 2 and "В" otherwise, and the
        /// Y axis cannot go below 0. A null sender, as in programmatic calls, skips the axis reset.
        /// </summary>
        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            string stTitleY = "В";
            switch (iCheckPribor)
            {
            case 0://U_LF
            case 3://U_HF
            case 4://10k2
                stTitleY = "В";                       // Вольты
                break;
            case 1://I_LF
            case 2://I_HF
                stTitleY = "А";                       // амперы
                break;
            }
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                oxypGraphAFC_T.Model.Axes[0].AbsoluteMinimum = 0;
            Axe_dB_V_Title(stTitleY, (sender != null));
        }
        /// <summary>
        /// dB display: the Y title is "дБ" and the Y axis may go down to −100.
        /// </summary>
        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            string stTitleY = "дБ";
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                oxypGraphAFC_T.Model.Axes[0].AbsoluteMinimum = -100;
            Axe_dB_V_Title(stTitleY, (sender != null));
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }
        /// <summary>
        /// When the Y range changes and the marker falls outside it, the marker moves to the
        /// middle. With a range of −60 to 0 and the marker at 5, it goes to −30. Only the label is
        /// rewritten; the band is not recomputed here.
        /// </summary>
        void ChangeYAxe(Object sender, AxisChangedEventArgs e)
        {
            if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
            {
                if ((((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y > oxypGraphAFC_T.Model.Axes[0].ActualMaximum) || (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y < oxypGraphAFC_T.Model.Axes[0].ActualMinimum))
                {
                    ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y = (oxypGraphAFC_T.Model.Axes[0].ActualMaximum + oxypGraphAFC_T.Model.Axes[0].ActualMinimum) / 2;
                    oxypGraphAFC_T.Model.Annotations[0].Text = (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y).ToString(string.Format("0.00 {0}", oxypGraphAFC_T.Model.Axes[0].Title));
                }
            }
        }
        private bool bo3db;

        /// <summary>
        /// Toggles between two marker placements on the first titled series with points: bo3db true
        /// puts it 3 dB below the maximum, false puts it 3 dB above the minimum. OnAnnotation then
        /// recomputes the band. In dB mode the shift is plain, so a maximum of −2 gives −5. In V
        /// mode the value is converted to dB, shifted and converted back with dR1, dU and dR2.
        /// Without an annotation the exception is swallowed.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null && oxypGraphAFC_T.Model.Series.Count > 0)
            {
                try
                {
                    double dMaxY = 0,dMinY=0;
                    var lineSeries = (LineSeries)oxypGraphAFC_T.Model.Series[0];
                    foreach (OxyPlot.Series.Series t in oxypGraphAFC_T.Model.Series)
                    {
                        lineSeries = (LineSeries)t;
                        if (lineSeries.Points.Count > 0 && lineSeries.Title != string.Empty) break;
                    }
                    if (lineSeries.Points.Count > 0)
                        if (oxypGraphAFC_T.Model.Axes.Count> 1)
                        {
                            dMinY = dMaxY = lineSeries.Points[0].Y;
                            for (int j = 1; j < lineSeries.Points.Count; j++)
                            {
                                if (lineSeries.Points[j].Y >= dMaxY) dMaxY = lineSeries.Points[j].Y;
                                if (lineSeries.Points[j].Y <= dMinY) dMinY = lineSeries.Points[j].Y;
                            }
                            double dR = 0;
                            if (bo3db)
                            {
                                if (cbGraph_dB_V) dR = proc.ConvertVTodB(proc.ConvertVTodB(dMaxY, V_TO_DB, dR1, dU, dR2) - 3, DB_TO_V, dR1, dU, dR2);
                                else dR = dMaxY - 3;

                            }
                            else
                            {
                                if (cbGraph_dB_V) dR = proc.ConvertVTodB(proc.ConvertVTodB(dMinY, V_TO_DB, dR1, dU, dR2) + 3, DB_TO_V, dR1, dU, dR2);
                                else dR = dMinY + 3;
                            }
                            ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y = dR;
                            oxypGraphAFC_T.Model.Annotations[0].Text = (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y).ToString(string.Format("0.00 {0}", oxypGraphAFC_T.Model.Axes[0].Title));
                            OnAnnotation(null, null);
                            oxypGraphAFC_T.RefreshPlot(false);
                        }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Load buttons 1 to 3 load into their own series and set boLoad. Any other sender uses
        /// slot 0xff, which LoadXmlFileGraph maps to series 0. The dialog opens at the last file
        /// stored in the registry, or else in the personal folder plus MainDir with a default name.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            byte iLoad = 0xff;
            if (sender!=null)
            {
                if (Object.Equals(sender, btnLoad1))
                {
                    boLoad = true;
                    iLoad = 1;
                }
                else if (Object.Equals(sender, btnLoad2))
                {
                    boLoad = true;
                    iLoad = 2;
                }
                else if (Object.Equals(sender, btnLoad3))
                {
                    boLoad = true;
                    iLoad = 3;
                }
            }
            ClearParam();
            // Doubled backslashes from joining the folder and MainDir are collapsed.
            string stDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            stDirectory = stDirectory.Replace("\\\\", "\\");
            string stFile = "RETOM_HF64_graph" + ((iLoad==0xff)?"":iLoad.ToString()) + "." + Properties.Resources.strFilter_Ext_AFC;
            string st = (string)proc.GetReesterData(REG_GRAPH_FILE, string.Empty);
            if (!string.IsNullOrEmpty(st))
            {
                string sFile = proc.GetFileName(st);
                if (!string.IsNullOrEmpty(sFile)) stFile = sFile;
                string sDirectory = proc.GetDirectoryName(st);
                if (!string.IsNullOrEmpty(sDirectory)) stDirectory = sDirectory;
            }
            var op = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_AFC,
                Filter = string.Format(Properties.Resources.strFilter_AFC, Properties.Resources.strFilter_Ext_AFC),
                FileName = stFile,
                InitialDirectory = stDirectory
            };
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                if (op.FileName != "")
                {
                    proc.SetReesterData(REG_GRAPH_FILE, op.FileName, string.Empty);
                    // Only a slot load clears its series here. Otherwise the series are cleared by
                    // the unit switch inside LoadXmlFileGraph and by the point loops, which clear
                    // each target series.
                    if (boLoad) ClearPointsGraphAFC_T(iLoad);
                    LoadXmlFileGraph(op.FileName, iLoad);
                    OnAnnotation(null, null);
                    // boLoad is held true around onSetIzmeritel because that call ends in
                    // cb_dB_V_Checked or cb_dB_V_Unchecked, whose Axe_dB_V_Title would otherwise
                    // clear the graphs just loaded.
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    if (oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                    {
                        oxypGraphAFC_T.Model.Axes[0].Maximum = double.NaN;
                        oxypGraphAFC_T.Model.Axes[0].Minimum = double.NaN;
                        oxypGraphAFC_T.Model.Axes[1].Maximum = double.NaN;
                        oxypGraphAFC_T.Model.Axes[1].Minimum = double.NaN;
                    }
                    if ((cbXmax || cbYmax || cbYmin || cbXmin) == false) oxypGraphAFC_T.ResetAllAxes();
                    else
                    {
                        if (oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
                        {
                            if (cbYmax) oxypGraphAFC_T.Model.Axes[0].Maximum = dYmax;
                            if (cbYmin) oxypGraphAFC_T.Model.Axes[0].Minimum = dYmin;
                            if (cbXmax) oxypGraphAFC_T.Model.Axes[1].Maximum = dXmax;
                            if (cbXmin) oxypGraphAFC_T.Model.Axes[1].Minimum = dXmin;
                        }
                    }
                    oxypGraphAFC_T.RefreshPlot(true);
                    // Restarts the correlation for the loaded curves and clears the live readouts.
                    boCalc = false;
                    OnCalcGraph(null, null);
                    dAtek = dAtek_dB = dFtek = dAout = double.MinValue;
                }
        }
        /// <summary>
        /// Save buttons 1 to 3 write their own series, and other senders write series 0. The
        /// proposed name carries the slot number (255 for the general command) and day.month.year.
        /// The directory is created if needed.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            byte iSave = 0xff;
            if (sender != null)
            {
                if (Object.Equals(sender, btnSave1))
                {
                    iSave = 1;
                }
                else if (Object.Equals(sender, btnSave2))
                {
                    iSave = 2;
                }
                else if (Object.Equals(sender, btnSave3))
                {
                    iSave=3;
                }
            }
            string stDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            stDirectory = stDirectory.Replace("\\\\", "\\");
            string st = (string)proc.GetReesterData(REG_GRAPH_FILE, string.Empty);
            if (!string.IsNullOrEmpty(st))
            {
                string sDirectory = proc.GetDirectoryName(st);
                if (!string.IsNullOrEmpty(sDirectory)) stDirectory = sDirectory;
            }
            proc.CheckCreateDirectory(stDirectory);
            DateTime time1 = DateTime.Now; int YY = time1.Year; int MM = time1.Month; int DD = time1.Day;
            var op = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_AFC,
                Filter = string.Format(Properties.Resources.strFilter_AFC, Properties.Resources.strFilter_Ext_AFC),
                FileName = "RETOM_HF64_graph_" + iSave.ToString() + "_" + DD.ToString() + "." + MM.ToString() + "." + YY.ToString() + "." + Properties.Resources.strFilter_Ext_AFC,
                InitialDirectory = stDirectory
            };
            if (op.ShowDialog() != System.Windows.Forms.DialogResult.OK || op.FileName == "") return;
            proc.SetReesterData(REG_GRAPH_FILE, op.FileName, string.Empty);
            SaveXmlFileGraph(op.FileName, iSave);
        }
        /// <summary>
        /// Writes one XML document in this order: Info, the shared parameter block, and Parametrs
        /// with the display flags, axis window, measurer, generator, meter and attenuation values
        /// as children. Then comes Data_Graph_AFC_T_v2 with the marker Y and one Data_Graph holding
        /// the chosen series. Numbers use the invariant culture. An error outside the data block
        /// shows a message and returns false; errors inside it are swallowed and the document is
        /// still closed.
        /// </summary>
        public bool SaveXmlFileGraph(string xmlfile, byte bySaveGraph = 0xff)
        {
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool boRet = true;
            try
            {
                XmlTextWriter wr = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);           // Кодировка UTF-8
                wr.Formatting = Formatting.Indented;
                wr.WriteStartDocument();
                wr.WriteStartElement("RETOM-HF64");
                wr.WriteStartElement("Info");
                wr.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                wr.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                wr.WriteEndElement();
                WriteParametrs_RETOM(wr);
                wr.WriteStartElement("Parametrs");
                wr.WriteAttributeString("NumberRetomProv", (NumberRetomProv).ToString(Ci));
                wr.WriteAttributeString("DateTimeProv", (DateTimeProv).ToString(Ci));
                wr.WriteAttributeString("Type_Graph", (cbGraph_dB_V).ToString(Ci));
                wr.WriteAttributeString("Graph_Nalogenie", (cb3Graph).ToString(Ci));
                wr.WriteAttributeString("Graph_Kompensacia", (cbKompensacia).ToString(Ci));
                wr.WriteStartElement("Window_Graph_MinX");
                wr.WriteAttributeString("Value", dXmin.ToString(Ci));
                wr.WriteAttributeString("Used", cbXmin.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteStartElement("Window_Graph_MinY");
                wr.WriteAttributeString("Value", dYmin.ToString(Ci));
                wr.WriteAttributeString("Used", cbYmin.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteStartElement("Window_Graph_MaxX");
                wr.WriteAttributeString("Value", dXmax.ToString(Ci));
                wr.WriteAttributeString("Used", cbXmax.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteStartElement("Window_Graph_MaxY");
                wr.WriteAttributeString("Value", dYmax.ToString(Ci));
                wr.WriteAttributeString("Used", cbYmax.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteComment("Пара приборов");
                wr.WriteStartElement("Pribors");
                wr.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteComment("Данные генератора");
                wr.WriteStartElement("Generator");
                wr.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                wr.WriteAttributeString("F1", dF1.ToString(Ci));
                wr.WriteAttributeString("F2", dF2.ToString(Ci));
                wr.WriteAttributeString("Fstep", dF.ToString(Ci));
                wr.WriteAttributeString("U", dU.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteComment("Данные измерителя");
                wr.WriteStartElement("Izmeritel");
                wr.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                wr.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                wr.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteComment("Данные для расчёта затухания");
                wr.WriteStartElement("Zatuh");
                wr.WriteAttributeString("R1", dR1.ToString(Ci));
                wr.WriteAttributeString("R2", dR2.ToString(Ci));
                wr.WriteEndElement();
                wr.WriteEndElement();
                wr.WriteComment("Данные графиков");
                wr.WriteStartElement("Data_Graph_AFC_T_v2");
                if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null && oxypGraphAFC_T.Model.Series.Count > 0)
                {
                    try
                    {
                        if (oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
                            wr.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y.ToString(Ci));
                        wr.WriteAttributeString("Count_Graph", oxypGraphAFC_T.Model.Series.Count.ToString(Ci));
                        // Slots 1 to 3 map to indices 0 to 2, and 0xff maps to index 0.
                        if (bySaveGraph == 0xff) bySaveGraph = 0; // 0 равно 255
                        else bySaveGraph--;
                        wr.WriteComment("Данные " + bySaveGraph.ToString(Ci) + " графика");
                        wr.WriteStartElement("Data_Graph");
                        // A slot beyond the series count writes an empty Data_Graph element.
                        if (oxypGraphAFC_T.Model.Series.Count > bySaveGraph)
                        {
                            LineSeries lineSeries = (LineSeries)oxypGraphAFC_T.Model.Series[bySaveGraph];
                            wr.WriteAttributeString("N", bySaveGraph.ToString(Ci));
                            wr.WriteAttributeString("Count_Points", lineSeries.Points.Count.ToString(Ci));
                            wr.WriteAttributeString("Title", lineSeries.Title);
                            if (lineSeries.Points.Count > 0 && oxypGraphAFC_T.Model.Axes.Count > 1)
                            {
                                for (int i = 0; i < lineSeries.Points.Count; i++)
                                {
                                    wr.WriteStartElement("Point");
                                    wr.WriteAttributeString("GR", bySaveGraph.ToString(Ci));
                                    wr.WriteAttributeString("N", (i).ToString(Ci));
                                    wr.WriteAttributeString("X", lineSeries.Points[i].X.ToString(Ci));
                                    double A = lineSeries.Points[i].Y;
                                    // In dB mode each point is converted back with DB_TO_V, so the
                                    // file holds the same non-dB values in both modes. On load,
                                    // Type_Graph restores the mode before the points, and
                                    // AddPointToGraphAFC_T converts again when needed.
                                    if (!cbGraph_dB_V) A = proc.ConvertVTodB(A, DB_TO_V, dR1, dU, dR2);
                                    wr.WriteAttributeString("Y", A.ToString(Ci));
                                    wr.WriteEndElement();
                                }
                            }
                        }
                        wr.WriteEndElement();
                    }
                    catch (Exception) { }
                }
                wr.WriteEndElement();
                wr.WriteEndElement();
                wr.WriteEndDocument();
                wr.Flush();
                wr.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("запись графика АЧХ  " + e.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boRet;
        }
        /// <summary>
        /// Reads the file element by element and applies each known element as soon as it is met,
        /// so the element order is the order of effects. Parametrs (display mode), Generator and
        /// Zatuh (dU, dR1, dR2) come before the data, so they govern the dB conversion of the
        /// loaded points. A missing path or file returns false, and any exception shows a message
        /// and returns false. Unknown elements are ignored.
        /// </summary>
        public bool LoadXmlFileGraph(string xmlfile, byte byLoadGraph = 0xff)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;
            bool boRet = true;
            try
            {
                double dT;
                int iT;
                bool boT = false;
                XmlTextReader xmlr = new XmlTextReader(xmlfile);
                xmlr.XmlResolver = null;                                    // Без внешних сущностей
                while (!xmlr.EOF)
                {
                    xmlr.Read();
                    if (xmlr.NodeType != XmlNodeType.Element) continue;
                    string S = xmlr.Name;
                    switch (S)
                    {
                    case "Info":
                        string s = xmlr.GetAttribute("SoftwareVersion");
                        // A version mismatch asks whether to continue. Answering No closes the
                        // reader and returns false; since Info comes first in saved files, nothing
                        // has been applied yet.
                        if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s)
                        {
                            if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000) == MessageBoxResult.No)
                            {
                                xmlr.Close();
                                return false;
                            }
                        }
                        break;
                    case "Parametrs":
                        boT = false;
                        if (bool.TryParse(xmlr.GetAttribute("Type_Graph"), out boT))
                        {
                            cbGraph_dB_V = boT;
                            // The unit switch runs at once and, unless boLoad is set, clears every
                            // graph.
                            if (cbGraph_dB_V == true) cb_dB_V_Checked(null, null);
                            else cb_dB_V_Unchecked(null, null);
                        }
                        boT = false;
                        if (bool.TryParse(xmlr.GetAttribute("Graph_Nalogenie"), out boT)) cb3Graph = boT;
                        if (bool.TryParse(xmlr.GetAttribute("Graph_Kompensacia"), out boT)) cbKompensacia = boT;
                        if (boLoadRestore) break;                             // Требуется лишь восстановить чтение
                        if (int.TryParse(xmlr.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out iT)) NumberRetomProv = iT;
                        DateTime dtDateTime;
                        if (DateTime.TryParse(xmlr.GetAttribute("DateTimeProv"), Ci, System.Globalization.DateTimeStyles.None, out dtDateTime)) DateTimeProv = dtDateTime;
                        break;
                    case "Window_Graph_MinX":
                        if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out dT)) dXmin = dT;
                        boT = false;
                        if (bool.TryParse(xmlr.GetAttribute("Used"), out boT)) cbXmin = boT;
                        break;
                    case "Window_Graph_MinY":
                        if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out dT)) dYmin = dT;
                        boT = false;
                        if (bool.TryParse(xmlr.GetAttribute("Used"), out boT)) cbYmin = boT;
                        break;
                    case "Window_Graph_MaxX":
                        if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out dT)) dXmax = dT;
                        boT = false;
                        if (bool.TryParse(xmlr.GetAttribute("Used"), out boT)) cbXmax = boT;
                        break;
                    case "Window_Graph_MaxY":
                        if (double.TryParse(xmlr.GetAttribute("Value"), NumberStyles.Number, Ci, out dT)) dYmax = dT;
                        boT = false;
                        if (bool.TryParse(xmlr.GetAttribute("Used"), out boT)) cbYmax = boT;
                        break;
                    case "Generator":
                        // Values are applied through their properties, so dF1, dF2, dF and dU
                        // revalidate the parameters and the combos refresh.
                        if (int.TryParse(xmlr.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out iT)) iRout = iT;
                        if (double.TryParse(xmlr.GetAttribute("F1"), NumberStyles.Number, Ci, out dT)) dF1 = dT;
                        if (double.TryParse(xmlr.GetAttribute("F2"), NumberStyles.Number, Ci, out dT)) dF2 = dT;
                        if (double.TryParse(xmlr.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dT)) dF = dT;
                        if (double.TryParse(xmlr.GetAttribute("U"), NumberStyles.Number, Ci, out dT)) dU = dT;
                        break;
                    case "Izmeritel":
                        if (int.TryParse(xmlr.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out iT)) iRin = iT;
                        if (int.TryParse(xmlr.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iT)) iPredelU = (byte)iT;
                        if (int.TryParse(xmlr.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out iT)) iTizm = iT;
                        break;
                    case "Zatuh":
                        if (double.TryParse(xmlr.GetAttribute("R1"), NumberStyles.Number, Ci, out dT)) dR1 = dT;
                        if (double.TryParse(xmlr.GetAttribute("R2"), NumberStyles.Number, Ci, out dT)) dR2 = dT;
                        break;

                    case "Pribors":
                        // Only iCheckPribor is set here. The radio buttons and range labels follow
                        // when LoadGraphFromFile_Click calls onSetIzmeritel afterwards.
                        if (int.TryParse(xmlr.GetAttribute("In"), NumberStyles.Integer, Ci, out iT)) iCheckPribor = (byte)iT;
                        break;
                    case "Data_Graph_AFC_T_v2":
                        int iSize = 0;
                        if (double.TryParse(xmlr.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dT))
                        {
                            if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
                            {
                                ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y = dT;
                                oxypGraphAFC_T.Model.Annotations[0].Text = (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y).ToString(string.Format("0.00 {0}", oxypGraphAFC_T.Model.Axes[0].Title));
                            }
                        }
                        if (int.TryParse(xmlr.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iT)) iSize = iT;
                        // A Count_Graph that is missing or below 1 skips the data.
                        if (iSize < 1) break;
                        // The inner loops stop at the first end tag or at an element with an
                        // unexpected name. Points are read from X and Y attributes, and a point
                        // missing either one is skipped.
                        while (xmlr.Read())
                        {
                            if (xmlr.NodeType == XmlNodeType.EndElement) break;
                            if (xmlr.NodeType != XmlNodeType.Element) continue;
                            if (xmlr.Name != "Data_Graph") break;

                            int iDataPointsCount = 0;
                            // The slot becomes a 0-based index for each Data_Graph met: 1 to 3
                            // give 0 to 2, and 0xff gives 0. Files from SaveXmlFileGraph hold a
                            // single Data_Graph.
                            if (byLoadGraph == 0xff) byLoadGraph = 0; // 0 равно 255
                            else byLoadGraph--;
                            // A missing chart or an index past the series count ends the data
                            // read.
                            if (oxypGraphAFC_T == null || oxypGraphAFC_T.Model == null || oxypGraphAFC_T.Model.Series == null || oxypGraphAFC_T.Model.Series.Count <= byLoadGraph) break;
                            ((LineSeries)oxypGraphAFC_T.Model.Series[byLoadGraph]).Points.Clear();
                            if (int.TryParse(xmlr.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iT)) iDataPointsCount = iT;
                            if (iDataPointsCount < 1) continue;

                            while (xmlr.Read())
                            {
                                if (xmlr.NodeType == XmlNodeType.EndElement) break;
                                if (xmlr.NodeType != XmlNodeType.Element) continue;
                                if (xmlr.Name != "Point") break;
                                if (proc.ReadDoubleTryParse(xmlr, "X", out dT, NumberStyles.Number)) 
                                {
                                    double _dX = dT;
                                    if (proc.ReadDoubleTryParse(xmlr, "Y", out dT, NumberStyles.Number))
                                    {
                                        double _dY = dT;
                                        // Points go through AddPointToGraphAFC_T with the 1-based
                                        // number, so the current display mode converts them.
                                        AddPointToGraphAFC_T(byLoadGraph + 1, _dX, _dY);
                                    }
                                }
                            }
                        }
                        break;
                    // Older format: the target series comes from each Data_Graph's 0-based N
                    // attribute instead of the slot, so each stored curve returns to its own
                    // series.
                    case "Data_Graph_AFC_T":
                        int iSizeOld = 0;
                        if (double.TryParse(xmlr.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dT))
                        {
                            if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
                            {
                                ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y = dT;
                                oxypGraphAFC_T.Model.Annotations[0].Text = (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y).ToString(string.Format("0.00 {0}", oxypGraphAFC_T.Model.Axes[0].Title));
                            }
                        }
                        if (int.TryParse(xmlr.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iT)) iSizeOld = iT;
                        if (iSizeOld < 1) break;
                        while (xmlr.Read())
                        {
                            if (xmlr.NodeType == XmlNodeType.EndElement) break;
                            if (xmlr.NodeType != XmlNodeType.Element) continue;
                            if (xmlr.Name != "Data_Graph") break;

                            int iLength = 0; int size = 0;
                            if (int.TryParse(xmlr.GetAttribute("N"), NumberStyles.Integer, Ci, out iT)) iLength = iT;
                            if (oxypGraphAFC_T == null || oxypGraphAFC_T.Model == null || oxypGraphAFC_T.Model.Series == null || oxypGraphAFC_T.Model.Series.Count <= iLength) break;
                            ((LineSeries)oxypGraphAFC_T.Model.Series[iLength]).Points.Clear();
                            if (int.TryParse(xmlr.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iT)) size = iT;
                            if (size < 1) continue;

                            while (xmlr.Read())
                            {
                                if (xmlr.NodeType == XmlNodeType.EndElement) break;
                                if (xmlr.NodeType != XmlNodeType.Element) continue;
                                if (xmlr.Name != "Point") break;
                                if (proc.ReadDoubleTryParse(xmlr, "X", out dT, NumberStyles.Number))
                                {
                                    double _dX = dT;
                                    if (proc.ReadDoubleTryParse(xmlr, "Y", out dT, NumberStyles.Number))
                                    {
                                        double _dY = dT;
                                        AddPointToGraphAFC_T(iLength + 1, _dX, _dY);
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
                xmlr.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("загрузка графика АЧХ  " + e.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boRet;
        }

        /// <summary>
        /// Sets the range button labels and availability per measurer: choices 0, 2 and 4 show the
        /// AUTO, LO and HI buttons, while 1 and 3 hide and disable them. Choices 1 and 2 force the
        /// V/A display and lock its switch. spCк is shown for 4 and hidden for 0 to 3, and spRizm
        /// is shown only for iPribor 4. Reapplying the display mode at the end clears the graphs
        /// unless boLoad is set.
        /// </summary>
        private void SetTextForPredel(int iPredel,int iPribor)
        {
            switch (iPribor)
            {
            case 0://U_LF
                AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                LoPredel.Content = "  3 В  "; 
                HiPredel.Content = " 300 В ";
                break;
            case 2://I_HF
                AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                LoPredel.Content = " 100 мА "; 
                HiPredel.Content = "  1 А   ";
                break;
            case 1://I_LF
                AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                LoPredel.Content = " 100 мА "; 
                HiPredel.Content = "  1 А   ";
                break;
            case 4://10К2
                AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                LoPredel.Content = "  1 В  "; 
                HiPredel.Content = " 100 В ";
                break;
            case 3://U_HF
                AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                LoPredel.Content = "  1 В  "; 
                HiPredel.Content = " 100 В ";
                break;
            }

            switch (iCheckPribor)
            {
            case 4: cb_dB_V.IsEnabled = true; break;
            case 0: cb_dB_V.IsEnabled = true; break;
            case 3: cb_dB_V.IsEnabled = true; break;
            case 1:
            case 2: 
                cbGraph_dB_V = true; 
                cb_dB_V.IsEnabled = false; 
                break;
            }
            if (iCheckPribor == 4) spCк.Visibility = Visibility.Visible;
            else if (iCheckPribor <= 3) spCк.Visibility = Visibility.Collapsed;
            if ((cbGraph_dB_V)) { cb_dB_V_Checked(null, null); }
                else { cb_dB_V_Unchecked(null, null); }
            spRizm.Visibility = (iPribor == 4 ? Visibility.Visible : Visibility.Collapsed);

            // The whole range group follows LoPredel's visibility set above.
            wpAFC_T_Predel.Visibility = LoPredel.Visibility;
        }
        /// <summary>
        /// Checks the radio buttons in order 0 to 3 and falls back to 4, then stores the choice and
        /// updates the range labels and display mode.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            byte iIzmeritel;
            if ((winAFC_T.rb_in_U_LF.IsChecked != null) && winAFC_T.rb_in_U_LF.IsChecked.Value) iIzmeritel = 0;            // U_LF(0) P3_30_v5    LF
            else if ((winAFC_T.rb_in_I_LF.IsChecked != null) && winAFC_T.rb_in_I_LF.IsChecked.Value) iIzmeritel = 1;       // I_LF(1) P3_30_v4    LF
            else if ((winAFC_T.rb_in_I_HF.IsChecked != null) && winAFC_T.rb_in_I_HF.IsChecked.Value) iIzmeritel = 2;       // I_HF(2) П5_80м      HF
            else if ((winAFC_T.rb_in_U_HF.IsChecked != null) && winAFC_T.rb_in_U_HF.IsChecked.Value) iIzmeritel = 3;       // U_HF(3) П5_80       HF
            else iIzmeritel = 4;                                                             // DEF (4) 10К2
            iCheckPribor = iIzmeritel;
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        /// <summary>
        /// Reverse of onIzmeritel: clears all five radio buttons and checks the one for
        /// iCheckPribor; a value outside 0 to 4 leaves them all unchecked.
        /// </summary>
        private void onSetIzmeritel()
        {
            winAFC_T.rb_in_izm1.IsChecked = winAFC_T.rb_in_I_HF.IsChecked = winAFC_T.rb_in_I_LF.IsChecked = winAFC_T.rb_in_U_HF.IsChecked = winAFC_T.rb_in_U_LF.IsChecked = false;
            switch (iCheckPribor)
            {
                case 3: winAFC_T.rb_in_U_HF.IsChecked = true; break;        // U_HF(3) П5_80       HF
                case 4: winAFC_T.rb_in_izm1.IsChecked = true; break;        // DEF (4) 10К2
                case 0: winAFC_T.rb_in_U_LF.IsChecked = true; break;        // U_LF(0) P3_30_v5    LF
                case 1: winAFC_T.rb_in_I_LF.IsChecked = true; break;        // I_LF(1) P3_30_v4    LF
                case 2: winAFC_T.rb_in_I_HF.IsChecked = true; break;        // I_HF(2) П5_80м      HF
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A null file name from proc.GetFilename saves nothing.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string nameSaveFile = proc.GetFilename(REG_PICTURE, ".png files|*.png", "png", true);
            if (nameSaveFile != null)
            {
                oxypGraphAFC_T.SaveBitmap(nameSaveFile);
                proc.OpenContainingFolder(nameSaveFile);
            }
        }
        private void oxypGraphAFC_T_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
        /// <summary>
        /// Opens the table only when the series hold at least one point in total. The chart is
        /// first saved as XAML to a temp file for the table window; a failure there is ignored and
        /// the window still opens.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T == null || oxypGraphAFC_T.Model == null) return;
            if (oxypGraphAFC_T.Model.Series == null) return;
            if ((oxypGraphAFC_T.Model.Series.Select(t => (LineSeries)t).Select(LS => LS.Points.Count).Sum()) == 0) { MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000); return; }
            string docXamlPath = proc.CheckCreateTmpFile("rethf64.tmp", 0, 1);
            try
            {
                oxypGraphAFC_T.SaveXaml(docXamlPath);

            }
            catch (Exception) { }
            common_proc.wTableGraph wt = new common_proc.wTableGraph
            {
                GraphHeight = oxypGraphAFC_T.ActualHeight, GraphWidth = oxypGraphAFC_T.ActualWidth, TypeDG = 1, PathXamlGraphFile = docXamlPath,
                DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv
            };
            wt.BindData(oxypGraphAFC_T.Model, "0.000 NO");
            wt.ShowDialog();
        }
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(oxypGraphAFC_T.Model, double.NaN, double.NaN);
        }
        /// <summary>
        /// Replaces the frequency axis with a logarithmic one and re-adds the same Y axis object
        /// first, because the rest of the file addresses Y as Axes[0] and frequency as Axes[1]. The
        /// kept Y axis retains its ChangeYAxe handler, and the frequency title is copied from the
        /// old axis.
        /// </summary>
        private void onAxeLog(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
            {
                Axis oAx = oxypGraphAFC_T.Model.Axes[0];
                Axis oAy = oxypGraphAFC_T.Model.Axes[1];
                var x = new OxyPlot.Axes.LogarithmicAxis()
                {
                    Position = AxisPosition.Bottom,
                    Title=oAy.Title,
                    MinimumPadding = 0.1,
                    MaximumPadding = 0.1, 
                    Minimum = Constants.MIN_FREQ_GEN_1,
                    AbsoluteMaximum = Constants.MAX_FREQ_GEN_1*1.2,
                    AbsoluteMinimum = Constants.MIN_FREQ_GEN_1 / 1.1,
                    MajorGridlineStyle = LineStyle.Solid
                };
                oxypGraphAFC_T.Model.Axes.Clear();
                oxypGraphAFC_T.Model.Axes.Add(oAx);
                oxypGraphAFC_T.Model.Axes.Add(x);
            }
            oxypGraphAFC_T.ResetAllAxes();
        }
        /// <summary>
        /// Same swap as onAxeLog with a linear frequency axis that starts at 0 and has an automatic
        /// upper limit.
        /// </summary>
        private void onAxeLin(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
            {
                Axis oAx = oxypGraphAFC_T.Model.Axes[0];
                Axis oAy = oxypGraphAFC_T.Model.Axes[1];
                oxypGraphAFC_T.Model.Axes.Clear();
                oxypGraphAFC_T.Model.Axes.Add(oAx);
                var x = new OxyPlot.Axes.LinearAxis()
                {
                    Title = oAy.Title,
                    Position = AxisPosition.Bottom,
                    Maximum = Double.NaN,
                    Minimum = 0,
                    AbsoluteMaximum = Constants.MAX_FREQ_GEN_1*1.2,
                    AbsoluteMinimum = Constants.MIN_FREQ_GEN_1 / 1.1,
                    MinimumPadding = 0.001,
                    MaximumPadding = 0.01,
                    MajorGridlineStyle = LineStyle.Solid
                };
                oxypGraphAFC_T.Model.Axes.Add(x);
            }
            oxypGraphAFC_T.ResetAllAxes();
        }
        private void oxypGraphAFC_T_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Binds the chart to the view model's Model once the window is loaded, clears the axis
        /// limits and titles the frequency axis. When a marker exists, it hooks ChangeYAxe and
        /// OnMoveLine and formats the marker label. Applying the display mode clears the graphs.
        /// Finally it subscribes OnPolosa and OnAnnotation, titles the series and resets the
        /// correlation table.
        /// </summary>
        private void winAFC_T_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel_AFC_T pieViewModel = (ViewModel_AFC_T)DataContext;
            oxypGraphAFC_T.Model = pieViewModel.Model;
            if (oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Axes != null && oxypGraphAFC_T.Model.Axes.Count > 1)
            {
                oxypGraphAFC_T.Model.Axes[0].Maximum = double.NaN; oxypGraphAFC_T.Model.Axes[0].Minimum = double.NaN;

                oxypGraphAFC_T.Model.Axes[1].Title = "Гц";
                oxypGraphAFC_T.Model.Axes[1].Maximum = double.NaN; oxypGraphAFC_T.Model.Axes[1].Minimum = double.NaN;
                if (oxypGraphAFC_T.Model.Annotations != null && oxypGraphAFC_T.Model.Annotations.Count > 0)
                {
                    oxypGraphAFC_T.Model.Axes[0].AxisChanged += ChangeYAxe;
                    oxypGraphAFC_T.Model.Annotations[0].Text = (((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).Y).ToString(string.Format("0.00 {0}", oxypGraphAFC_T.Model.Axes[0].Title));
                    ((LineAnnotation)oxypGraphAFC_T.Model.Annotations[0]).MouseMove += OnMoveLine;
                }
            }

            if ((cbGraph_dB_V)) { cb_dB_V_Checked(null, null); }
            else { cb_dB_V_Unchecked(null, null); }
            pieViewModel.PolosasChanged += OnPolosa;
            pieViewModel.AnnotationChanged += OnAnnotation;
            SetTitleActiveGraph(1);
            ClearParam();
        }
        #region Считаем корреляцию
        /// <summary>
        /// Correlation toggle. On, it clears the table and starts DoAFC_T_Calc, busy-waiting up to
        /// 5 s for the thread. Off, it sets boStopCalc, Joins for 100 ms and Aborts.
        /// </summary>
        private void OnCalcGraph(object sender, RoutedEventArgs e)
        {
            boCalc = !boCalc;
            btnCalcGraph.Content = (boCalc) ? "Идет  расчёт" : "Рассчитать";
            if (boCalc)
            {
                ClearParam();
                boStopCalc = false;
                ThreadAFC_T_Calc = new Thread(DoAFC_T_Calc);
                ThreadAFC_T_Calc.Start();
                #region Соблюдение временного интервала до создания потока и то, что он запустился
                const double timeWait = 5.0;                                // время ожидания поднятия потока
                System.DateTime point2Time = DateTime.Now;                        // Узнаем о дате и времени
                while (!ThreadAFC_T_Calc.IsAlive)
                {
                    if (((DateTime.Now - point2Time).TotalMilliseconds / 1000 > timeWait))
                    {
                        MessageBox.Show("Запуск процедуры измерения АЧХ не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("AFC_T: Ждём запуска thread расчёта корреляции...");
                }
                #endregion
            }
            else
            {
                boStopCalc = true;
                if (ThreadAFC_T_Calc != null)
                {
                    ThreadAFC_T_Calc.Join(100);
                    ThreadAFC_T_Calc.Abort();
                }
                ThreadAFC_T_Calc = null;
            }
        }
        /// <summary>
        /// Sets all fifteen cells to "---", which a failed CalcCCF leaves in place.
        /// </summary>
        private void ClearParam()
        {
            Param_1_12 = Param_2_12 = Param_3_12 = Param_4_12 = Param_5_12 = Param_1_23 = Param_2_23 = Param_3_23 = Param_4_23 = Param_5_23 = Param_1_13 = Param_2_13 = Param_3_13 = Param_4_13 = Param_5_13 = "---";
        }
        /// <summary>
        /// Fills the fifteen cells in a fixed order: for each band the pairs 1–2, 2–3 and 1–3. The
        /// do … while(false) only gives break a target. A failed pair keeps "---" and the run goes
        /// on, unless ccf is still near double.MinValue, which CalcCCF returns when the series are
        /// missing or an exception occurred; then the remaining cells are skipped.
        /// </summary>
        public void DoAFC_T_Calc()
        {
            string stMsg = "Начинаем расчитывать корреляцию";
            string stMsg1 = stMsg;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg1);
            }));
            DateTime startCalc = DateTime.Now;
            TimeSpan ts;
            double ccf = 0;
            do
            {
                if (CalcCCF(1, 2, out ccf))
                {
                    double gg = ccf;
                    // gg is a fresh copy for each UI-thread assignment; the cell shows it in the
                    // current culture's default format.
                    Dispatcher.Invoke(new Action(() => { Param_1_12 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(2, 3, out ccf))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_1_23 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(1, 3, out ccf))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_1_13 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                //FMAX 2000
                if (CalcCCF(1, 2, out ccf, Double.MinValue, 2000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_2_12 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(2, 3, out ccf, Double.MinValue, 2000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_2_23 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(1, 3, out ccf, Double.MinValue, 2000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_2_13 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                //2000-20000
                if (CalcCCF(1, 2, out ccf, 2000, 20000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_3_12 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(2, 3, out ccf, 2000, 20000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_3_23 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(1, 3, out ccf, 2000, 20000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_3_13 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                //20000-400000
                if (CalcCCF(1, 2, out ccf, 20000, 400000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_4_12 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(2, 3, out ccf, 20000, 400000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_4_23 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(1, 3, out ccf, 20000, 400000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_4_13 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                //400000-1200000
                if (CalcCCF(1, 2, out ccf, 400000, 1200000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_5_12 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(2, 3, out ccf, 400000, 1200000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_5_23 = gg.ToString(); }));
                }
                else
                    if (ccf < Double.MinValue / 2) break;
                if (CalcCCF(1, 3, out ccf, 400000, 1200000))
                {
                    double gg = ccf;
                    Dispatcher.Invoke(new Action(() => { Param_5_13 = gg.ToString(); }));
                }
            } while (false);

            ts = (DateTime.Now - startCalc);
            stMsg = string.Format("Расчет корреляции закончен за {0} сек", ts.TotalSeconds);
            string stMsg2 = stMsg;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg2);
            }));
            // A run that was not stopped calls OnCalcGraph on the UI thread to flip the toggle
            // back and restore the button text.
            if (!boStopCalc)
            {
                Dispatcher.Invoke(new Action(() => { OnCalcGraph(null, null); }));
            }
        }
        /// <summary>
        /// Pearson correlation of two curves; i1 and i2 are 1-based series numbers. A first pass
        /// gives the means, and a second gives the sums of products and squares, so ccf = Σdx·dy /
        /// (√Σdx² · √Σdy²). All of it runs inside Dispatcher.Invoke, on the UI thread. With no
        /// points or no pairs it returns false with ccf 0. With missing series or an exception it
        /// returns false with double.MinValue, and an exception also sets boStopCalc.
        /// </summary>
        bool CalcCCF(int i1, int i2, out double ccf,double Fmin = double.MinValue, double Fmax = Double.MaxValue)
        {
            bool boret = true;
            double CCF = double.MinValue;
            Dispatcher.Invoke(new Action(() =>
            {
                if (oxypGraphAFC_T != null && oxypGraphAFC_T.Model != null && oxypGraphAFC_T.Model.Series != null && oxypGraphAFC_T.Model.Series.Count >= Math.Max(i1,i2))
                {
                    try
                    {
                        var dataS1 = (LineSeries)oxypGraphAFC_T.Model.Series[i1 - 1];
                        var dataS2 = (LineSeries)oxypGraphAFC_T.Model.Series[i2 - 1];
                        if (dataS1.Points.Count > 0 && dataS2.Points.Count > 0)
                        {
                            double dX =  dataS1.Points[0].X;
                            double dX2 = dataS2.Points[0].X;
                            double dY = dataS1.Points[0].Y;
                            double dY2 = dataS2.Points[0].Y;
                            int i = 0, ii = 0, iCount = 0,iCount2 = 0;
                            double dSum1 = 0, dSum2 = 0;
                            do
                            {
                                if (boStopCalc)
                                {
                                    boret = false;
                                    break;
                                }
                                dX = dataS1.Points[i].X;
                                dX2 = dataS2.Points[ii].X;
                                // Points are walked in lockstep by index, so both curves must
                                // share one frequency grid. An in-range pair whose frequencies
                                // differ by 0.5 Hz or more is logged and left out.
                                if (dX >= Fmin && dX2 >= Fmin && dX <= Fmax && dX2 <= Fmax)
                                {
                                    if (Math.Abs(dX - dX2) < 0.5)
                                    {
                                        dY = dataS1.Points[i].Y; dSum1 += dY;
                                        dY2 = dataS2.Points[ii].Y; dSum2 += dY2;
                                        iCount++;
                                        iCount2++;
                                    }
                                    else
                                    {
                                        string stMsg = string.Format("{4}-{5} Fmin {6:0.0}-Fmax {7:0.0} не совпали частоты {0}-{1}Гц {2}-{3}Гц", i - 1, dX, ii-1, dX2,i1,i2,Fmin>double.MinValue?Fmin/1000:0,Fmax<double.MaxValue?Fmax/1000:2500);
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg);
                                        }));
                                    }
                                }

                                i++;ii++;
                            } while ((i < dataS1.Points.Count) && (ii < dataS2.Points.Count));
                            // Divides by the count of matched points to give the mean of each
                            // curve in the band.
                            if (iCount > 0) dSum1 /= iCount;
                            else
                            {
                                // No pair in range: ccf 0 and false. return leaves only the
                                // lambda, and DoAFC_T_Calc keeps the cell and continues.
                                CCF = 0;
                                boret = false;
                                return;
                            }
                            if (iCount2 > 0) dSum2 /= iCount2;
                            else
                            {
                                CCF = 0;
                                boret = false;
                                return;
                            }
                            string stMsg1 = string.Format("{4}-{5} среднее в диап Fmin {6:0.0}-Fmax {7:0.0}  тчк {0} - ср1 {1} тчк {2} - ср2 {3}", iCount-1, dSum1, iCount2-1, dSum2, i1, i2, Fmin > double.MinValue ? Fmin / 1000 : 0, Fmax < double.MaxValue ? Fmax / 1000 : 2500);
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg1);
                            }));
                            // Example: Y1 = 1, 2, 3 and Y2 = 2, 4, 6 at the same frequencies give
                            // means 2 and 4 and deviations −1, 0, 1 and −2, 0, 2. Then Σdx·dy = 4,
                            // Σdx² = 2, Σdy² = 8, and ccf = 4 / (√2 · √8) = 1.
                            double dSum = 0;
                            double dXX1 = 0;
                            double dXX2 = 0;
                            i = ii = 0;
                            do
                            {
                                if (boStopCalc)
                                {
                                    boret = false;
                                    break;
                                }
                                dX = dataS1.Points[i].X;
                                dX2 = dataS2.Points[ii].X;
                                if (dX >= Fmin && dX2 >= Fmin && dX <= Fmax && dX2 <= Fmax)
                                {
                                    if (Math.Abs(dX - dX2) < 0.5)
                                    {
                                        dY = dataS1.Points[i].Y;
                                        dY2 = dataS2.Points[ii].Y;
                                        double dXi = dY-dSum1;
                                        double dXj = dY2 - dSum2;
                                        dSum += dXi * dXj;
                                        dXX1 += dXi * dXi;
                                        dXX2 += dXj * dXj;
                                    }
                                    else
                                    {
                                        string stMsg = string.Format("{4}-{5} Fmin {6:0.0}-Fmax {7:0.0}   не совпали частоты {0}-{1}Гц {2}-{3}Гц", i - 1, dX, ii - 1, dX2, i1, i2, Fmin > double.MinValue ? Fmin / 1000 : 0, Fmax < double.MaxValue ? Fmax / 1000 : 2500);
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg);
                                        }));
                                    }
                                }

                                i++; ii++;
                            } while ((i < dataS1.Points.Count) && (ii < dataS2.Points.Count));

                            // The denominator goes through proc.CheckZero with 0.000001; it is
                            // zero when either curve is constant over the paired points.
                            CCF = dSum / proc.CheckZero(Math.Sqrt(dXX1) * Math.Sqrt(dXX2), 0.000001);
                            string stMsg2 = string.Format("{1}-{2}   CCF {0} в диап Fmin {3:0.0}-Fmax {4:0.0}", CCF, i1,i2,Fmin > double.MinValue ? Fmin / 1000 : 0, Fmax < double.MaxValue ? Fmax / 1000 : 2500);
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(MSG_STATUS_BAR, CMD_TO_HISTORY, stMsg2);
                            }));
                        }
                        else
                        {
                            CCF = 0;
                            boret = false;
                        }
                    }
                    catch
                    {
                        boret = false;
                        boStopCalc = true;
                    }
                }
                else boret = false;
            }));
            // CCF is copied out after Invoke returns, because C# does not let a lambda use an out
            // parameter.
            ccf = CCF;
            return boret;
        }
        #endregion
        #endregion
    }
}
