/*
 * Runs a frequency-response sweep in a WPF window and analyses the resulting curve. A background
 * thread (Do) steps the generator frequency through ten points between two bounds and requests an
 * input-1 reading after each step. ReceiveMsg receives that reading, converts it to dB, plots it,
 * updates the extremes and the unevenness, and writes the point into the parameter table. The
 * volatile flags boReadySend_Gen and boReadyRead_Ampl pass control back and forth between the
 * thread and the message handler, and onStart starts and stops the whole cycle. A horizontal level
 * line placed by the 3 dB handlers is intersected with the curve to get the band edges. The window
 * also saves and loads the settings and the curve as XML, exports PNG pictures and moves results
 * and points to and from the shared result record.
 */
using common_proc.Controls;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using R64_UPKC_PRD.Properties;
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
using System.Windows.Threading;
using System.Xml;

namespace R64_UPKC_PRD
{
    /// <summary>
    /// AFC
    /// </summary>
    public partial class check_05: CheckMain
    {
        private bool bo1111 = false;
        private int icountprov = 0;

        #region Свойства АЧХ
        /// <summary>
        /// Текущая частота выведенная на генератор для запоминания
        /// </summary>
        private double _dFprm_;
        /// <summary>
        /// Текущая частота выведенная на генератор
        /// </summary>
        public double dFprm
        {
            get { return _dFprm_; }
            // Each set refreshes the tbFprm binding and reruns CheckErrorsParam. OnAnnotation also
            // uses this value as the threshold for the attenuation point, so changing it while a
            // curve is shown moves the value the next band search reports.
            set
            {
                _dFprm_ = value;
                tbFprm.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Holds the frequency of the previous step. Do copies dFtek here just before adding
        /// deltaF, and onStart resets it to double.MinValue, the value this class uses throughout
        /// for "no value yet".
        /// </summary>
        public double dFpred = -1.7976931348623157E+308;

        /// <summary>
        /// Начальное значение частоты
        /// </summary>
        private double _dF1_;
        /// <summary>
        /// Начальное значение частоты
        /// </summary>
        public double dF1
        {
            get { return _dF1_; }
            // Setting the start frequency refreshes tbF1 and reruns CheckErrorsParam. It does not
            // recompute deltaF; Set_F, onStart and file loading assign the step separately.
            set
            {
                _dF1_ = value; 
                tbF1.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }
        /// <summary>
        /// Конечное значение частоты
        /// </summary>
        private double _dF2_;
        /// <summary>
        /// Конечное значение частоты
        /// </summary>
        public double dF2
        {
            get { return _dF2_; }
            // dF2 may be lower than dF1. onStart sweeps from the smaller to the larger of the two
            // and takes the absolute difference for the step, so the order of the bounds does not
            // change the measured range.
            set
            {
                _dF2_ = value; tbF2.UpdateDataFrameworkElement();
                CheckErrorsParam();
            }
        }
        /// <summary>
        /// Шаг
        /// </summary>
        private double _deltaF_;
        /// <summary>
        /// Шаг
        /// </summary>
        public double deltaF
        {
            get { return _deltaF_; }
            // The step refreshes the tbdeltaU element. Unlike the dF1, dF2 and dU setters, it does
            // not call CheckErrorsParam.
            set { _deltaF_ = value; tbdeltaU.UpdateDataFrameworkElement(); }
        }
        /// <summary>
        /// Выходной сигнал генератора
        /// </summary>
        private double _dU_;
        /// <summary>
        /// Выходной сигнал генератора
        /// </summary>
        public double dU
        {
            get { return _dU_; }
            // Generator output level. onStart overwrites it with 3.0 at every start, and
            // ConvertVTodB receives it as the reference when each reading is turned into dB.
            set { _dU_ = value; tbU.UpdateDataFrameworkElement(); CheckErrorsParam(); }
        }
        /// <summary>
        /// Last input-1 reading in volts, written by ReceiveMsg for message 121. Like the other
        /// readings it holds double.MinValue until a value arrives.
        /// </summary>
        private double _dAtek_;
        /// <summary>
        /// Амплитуда входного сигнала
        /// </summary>
        public double dAtek
        {
            get { return _dAtek_; }
            set { _dAtek_ = value; tbAtek.UpdateDataFrameworkElement(); }
        }
        /// <summary>
        /// Reading delivered with message 180. In that branch a UInt64 payload goes through the
        /// second ADC divisor. The value is only displayed, never plotted.
        /// </summary>
        private double _dAtek2_;
        /// <summary>
        /// Амплитуда входного сигнала
        /// </summary>
        public double dAtek2
        {
            get { return _dAtek2_; }
            set { _dAtek2_ = value; tbAtek2.UpdateDataFrameworkElement(); }
        }
        /// <summary>
        /// The dB value of the newest point, plotted on the graph and placed in the table.
        /// OnAnnotation and SetParam also store the attenuation value zatuch here so it appears in
        /// the same box.
        /// </summary>
        private double _dAtek_Z_;
        /// <summary>
        /// Амплитуда входного сигнала
        /// </summary>
        public double dAtek_Z
        {
            get { return _dAtek_Z_; }
            set { _dAtek_Z_ = value; tbAtek_Z.UpdateDataFrameworkElement(); }
        }
        /// <summary>
        /// Frequency currently on the generator. The sweep thread adds deltaF to it on each step,
        /// and onStart first subtracts one step so that the first addition lands exactly on the
        /// lower bound.
        /// </summary>
        private double _dFtek_;
        /// <summary>
        /// Текущая частота выведенная на генератор
        /// </summary>
        public double dFtek
        {
            get { return _dFtek_; }
            set { _dFtek_ = value; tbFtek.UpdateDataFrameworkElement(); }
        }
        /// <summary>
        /// Выходной сигнал генератора
        /// </summary>
        private double _dAout_;
        /// <summary>
        /// Выходной сигнал генератора
        /// </summary>
        public double dAout
        {
            get { return _dAout_; }
            set { _dAout_ = value; tbAout.UpdateDataFrameworkElement(); }
        }
        /// <summary>
        /// Полоса и её центральная, левая, правая частота  
        /// </summary>
        private double _dFpolosa_Central;
        /// <summary>
        /// Полоса и её центральная, левая, правая частота  
        /// </summary>
        public double dFpolosa_Central
        {
            // The four band values are plain stores with no UI refresh. OnAnnotation fills them
            // from the level-line crossings and resets all of them to double.MinValue when fewer
            // than two crossings exist. SetParam restores the left, right and width values from
            // saved text.
            get { return _dFpolosa_Central; }
            set { _dFpolosa_Central = value; }
        }
        private double _dFpolosa_Left;
        /// <summary>
        /// Полоса и её центральная, левая, правая частота  
        /// </summary>
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set { _dFpolosa_Left = value; }
        }
        private double _dFpolosa_Right;
        /// <summary>
        /// Полоса и её центральная, левая, правая частота  
        /// </summary>
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set { _dFpolosa_Right = value; }
        }
        private double _dFpolosa_;
        /// <summary>
        /// Полоса и её центральная, левая, правая частота  
        /// </summary>
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }
        /// <summary>
        /// Амплитуда
        /// </summary>
        private double Ampl = 0d;
        private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;
        /// <summary>
        /// Базовый кол-во выборок
        /// </summary>
        private int countBase = 32768 * 2;
        /// <summary>
        /// Кол-во выборок для вычисления 20 дБ не более
        /// </summary>
        private int iCount20 = 48;
        /// <summary>
        /// Код предела измерения напряжения на генераторе
        /// </summary>
        private byte _iPredelU;
        /// <summary>
        /// Код предела измерения напряжения на генераторе
        /// </summary>
        public byte iPredelU
        {
            get { return _iPredelU; }
            // Setting the range code also calls the parameterless onPredelU. LoadXmlFileGraph sets
            // it from the Izmeritel element before onSetIzmeritel refreshes the range labels.
            set { _iPredelU = value; onPredelU(); }
        }

        /// <summary>
        /// Пауза
        /// </summary>
        public static double dTpause { get; set; }

        /// <summary>
        /// When true, onStart clears only graph 1 and titles it "текущий". When false, it clears
        /// every graph and titles graph 1 "y=f(U)". The value is saved and loaded as the
        /// Graph_Nalogenie attribute.
        /// </summary>
        private bool _cb3Graph = false;
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set { _cb3Graph = value; cb_Nalogenie.UpdateDataFrameworkElement(); }
        }

        /// <summary>
        /// The four axis limits have static backing fields, so all check_05 instances share the
        /// stored values. Each setter pushes the value to its own graph control only when that
        /// control exists, and refreshes its own text box either way.
        /// </summary>
        private static double _dXmin;
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dXmin = value;
                }
                minX.UpdateDataFrameworkElement();
            }
        }
        private static double _dXmax;
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dXmax = value;
                }
                maxX.UpdateDataFrameworkElement();
            }
        }
        private static double _dYmin;
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dYmin = value;
                }
                minY.UpdateDataFrameworkElement();
            }
        }
        private static double _dYmax;
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                if (oxypGraph_AFC != null)
                {
                    oxypGraph_AFC.dYmax = value;
                }
                maxY.UpdateDataFrameworkElement();
            }
        }

        /// <summary>
        /// The four limit flags decide how the graph rescales. While all are false, each new point
        /// and each loaded file auto-scales or resets the axes. Once any flag is true, the graph
        /// applies the fixed limits through Set_AXES_MinMax instead.
        /// </summary>
        private bool _cbXmin = false;
        public bool cbXmin
        {
            get { return _cbXmin; }
            set { 
                _cbXmin = value;
                cb_minX.UpdateDataFrameworkElement();                    
            }
        }
        private bool _cbXmax = false;
        public bool cbXmax
        {
            get { return _cbXmax; }
            set { _cbXmax = value;
                cb_maxX.UpdateDataFrameworkElement();                    
            }
        }
        private bool _cbYmin = false;
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                cb_minY.UpdateDataFrameworkElement();                    
            }
        }
        private bool _cbYmax = false;
        public bool cbYmax
        {
            get { return _cbYmax; }
            set { _cbYmax = value;
                cb_maxY.UpdateDataFrameworkElement();                    
            }
        }
        #endregion

        /// <summary>
        /// Пара приборов
        /// </summary>
        private byte iCheckPribor;
        private byte byCount;
        private double[] arr2;

        /// <summary>
        /// P1 and P2 receive the in-band maximum and minimum in _3dB_Click. P3 to P5 feed Param6
        /// and Param7 there only when they hold values above double.MinValue / 2. onStart and the
        /// stop branch reset all five to the sentinel.
        /// </summary>
        private double P1 = double.MinValue;
        private double P2 = double.MinValue;
        private double P3 = double.MinValue;
        private double P4 = double.MinValue;
        private double P5 = double.MinValue;
        /// <summary>
        /// Timestamps restamped at start, after each plotted point and by the clear button.
        /// </summary>
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// Each 3 dB handler toggles this flag and then forces it to false before choosing the
        /// level, so the level line is always placed above the minimum. Do also clears it when the
        /// sweep passes the upper bound.
        /// </summary>
        private bool bo3db = true;

        /// <summary>
        /// Invariant culture for the XML file, so numbers and booleans are written and read the
        /// same way whatever the machine's regional settings are.
        /// </summary>
        private readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Allocates the 300 text parameters and the 5 graph parameters before InitializeComponent
        /// builds the controls, then assigns spButton to sbRetomHFConnect.
        /// </summary>
        public check_05()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_05(GroupMediator Mediator) : this()
        {
            // Sets the instrument pair to 3, which makes SetTextForPredel hide both range buttons,
            // and starts all readings and band values at the double.MinValue sentinel.
            SetMediator(Mediator);
            iCheckPribor = 3;
            oxypGraph_AFC.ReesterTypeRecord = 3;
            iPredelU = 2;
            cb3Graph = true;
            // Every reading and band value starts at double.MinValue. Checks elsewhere treat
            // anything below double.MinValue / 2 as this "not measured" mark.
            dFtek = dAout = dAtek = dAtek2 = dAtek_Z = dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
            dF1 = 0d;
            dF2 = 120d;
            deltaF = 1d;
            dU = 0.5;
            dF1 = 0d;
            dF2 = 120d;
            deltaF = 1d;
            dU = 1d;
            dF1 = 210000d;
            dF2 = 10000d;
            deltaF = 1000d;
            dU = 2d;
            dF1 = 0d;
            dF2 = 120d;
            deltaF = 1d;
            dU = 0d;
            dXmin = 0d;
            dXmax = 120d;
            dYmin = 0d;
            dYmax = 120d;
            dTpause = 15d;
            deltaF = 1d;
            dU = 2d;
            dFprm = 285000d;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Of the repeated assignments, the values that count for the range are the last ones
            // set before Set_F. With dF1 200 and dF2 3800, Set_F computes deltaF = (3800 − 200) /
            // 9 = 400, then dU ends at 3.
            dF1 = 200d;
            dF2 = 3800d;
            dFprm = 242000d;
            Set_F();
            dU = 3d;
            // Axis 0 is the vertical dB axis and axis 1 the horizontal frequency axis. The rest of
            // the class indexes Axes by these positions. The block is skipped when AssertAxes
            // reports that the axes are not available.
            if (oxypGraph_AFC.AssertAxes())
            {
                var axisY = oxypGraph_AFC.mm.Model.Axes[0];
                axisY.Title = "дБн";
                axisY.Maximum = 100d;
                axisY.Minimum = 0d;
                var axisX = oxypGraph_AFC.mm.Model.Axes[1];
                axisX.Title = "Гц";
                axisX.Maximum = 4000d;
                axisX.Minimum = 0d;
            }
            oxypGraph_AFC.mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);
        }

        /// <summary>
        /// Проверяет диапазон частот и вычисляет шаг
        /// </summary>
        private void Set_F()
        {
            // Falls back to the default 200–3800 Hz range with a 400 Hz step when both bounds
            // still hold the sentinel or either bound exceeds 4000 Hz. Otherwise the step splits
            // the range into nine intervals, giving ten points: 300 to 3000 gives 300. A reversed
            // range gives a negative step here; onStart later recomputes the step from the
            // absolute difference.
            if (dF1 < double.MinValue / 2d && dF2 < double.MinValue / 2d || (dF1 > 4000d || dF2 > 4000d))
            {
                dF1 = 200d;
                dF2 = 3800d;
                deltaF = 400d;
                return;
            }
            deltaF = (dF2 - dF1) / 9d;
        }

        /// <summary>
        /// Сохраняет картинку графика в параметр проверки
        /// </summary>
        public void SavePicture()
        {
            // Renders the graph to a 735 × 377 PNG in a subfolder of the temporary directory, then
            // stores the file's bytes as Base64 in ParamGraph1. ParamGraph1 is cleared first, so
            // any failure leaves it empty rather than holding an old picture.
            try
            {
                ParamGraph1 = string.Empty;
                string path_ = Environment.GetEnvironmentVariable("temp") + "\\velmora\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(path_);
                // Makes up to ten attempts, each with a fresh GUID name. The loop only moves on
                // when the generated name already exists; any other outcome ends it through a
                // break or return.
                for (int i = 0; i < 10; i++)
                {
                    string file_ = Path.ChangeExtension(path_ + Guid.NewGuid().ToString(), "png");
                    if (!File.Exists(file_))
                    {
                        oxypGraph_AFC.oxypGraph.SaveBitmap(file_, 735, 377, null);
                        // If the bitmap did not appear on disk, the picture is abandoned and
                        // ParamGraph1 stays empty.
                        if (!File.Exists(file_))
                        {
                            break;
                        }
                        byte[] data_;
                        try
                        {
                            FileStream fs = new FileStream(file_, FileMode.Open, FileAccess.Read);
                            data_ = new byte[fs.Length];
                            // Reads the whole file in one call, sized from the stream length. A
                            // read error returns at once and leaves ParamGraph1 empty.
                            fs.Read(data_, 0, (int)fs.Length);
                            fs.Close();
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("{0}", exc.Message);
                            return;
                        }
                        if (data_.Length == 0)
                        {
                            break;
                        }
                        try
                        {
                            // A file that was read successfully becomes the stored picture, and
                            // the break ends the attempts.
                            ParamGraph1 = Convert.ToBase64String(data_, 0, data_.Length);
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
            catch (Exception exc)
            {
                Console.WriteLine("Ошибка записи picture в Data {0}", exc.ToString());
            }
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Saves the picture first so that ParamGraph1 carries the current graph when
            // DialogResult and Result are set and the window closes.
            SavePicture();
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Перерисовывает графики или аннотоции
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPolosa(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Поиск полосы пропускания и её центральной и левой сторон, а также правой. Атек
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAnnotation(object sender, EventArgs e)
        {
            // Finds where the curve crosses the horizontal level line held in annotation 0. The
            // first crossing gives the left band edge, the last gives the right edge, their
            // difference is the bandwidth and the midpoint is the centre. Any exception, including
            // a missing annotation or a series that is not a LineSeries, is swallowed.
            if (oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // Takes the first series that has points and a non-empty title.
                    // SetTitleActiveGraph blanks every title except the active graph's, so that
                    // graph is the one that qualifies. If no series qualifies, the variable ends
                    // on the last series.
                    var _LineSeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series ss in oxypGraph_AFC.mm.Model.Series)
                    {
                        _LineSeries = (LineSeries)ss;
                        if (_LineSeries.Points.Count > 0 && _LineSeries.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    if (_LineSeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        // minx and maxx hold the previous and the current point, so the loop tests
                        // each segment of the curve from index 1 onward.
                        var minx = new ScreenPoint(_LineSeries.Points[0].X, _LineSeries.Points[0].Y);

                        if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                        {
                            // The level line becomes a segment spanning the full visible X range
                            // at the Y of annotation 0, so every crossing inside the view is
                            // found.
                            var ppp1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            var ppp2 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            var списокТочек = new List<ScreenPoint>();
                            zatuch = double.MinValue;
                            for (int i = 1; i < _LineSeries.Points.Count; i++)
                            {
                                var maxx = new ScreenPoint(_LineSeries.Points[i].X, _LineSeries.Points[i].Y);
                                #region Затухание на первой точке не ниже частоты ФПР
                                // zatuch takes the Y of the first point at or above dFprm and
                                // keeps it for the rest of the pass. Point 0 is never tested
                                // because the loop starts at index 1.
                                if (zatuch < double.MinValue / 2d && _LineSeries.Points[i].X >= dFprm)
                                {
                                    zatuch = _LineSeries.Points[i].Y;
                                    dAtek_Z = zatuch;
                                }
                                #endregion
                                if (proc.Crossing(minx, maxx, ppp1, ppp2, out var cross))
                                {
                                    списокТочек.Add(cross);
                                }
                                minx = maxx;
                            }
                            // With crossings at 600 and 3400 Hz, Left is 600, Right is 3400, the
                            // band is 2800 and the centre is 600 + 1400 = 2000. Crossings between
                            // the first and the last, for example from a dip in the curve, do not
                            // affect the result.
                            if (списокТочек.Count > 1)
                            {
                                dFpolosa_Left = списокТочек[0].X;
                                Param1 = dFpolosa_Left.ToString();

                                dFpolosa_Right = списокТочек[списокТочек.Count - 1].X;
                                Param3 = dFpolosa_Right.ToString();

                                dFpolosa = списокТочек[списокТочек.Count - 1].X - списокТочек[0].X;
                                Param5 = Param2 = dFpolosa.ToString();
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2d;

                                Param8 = zatuch.ToString();

                            }
                            else
                            {
                                // Fewer than two crossings means no band. The values return to the
                                // sentinel and Param1 to Param4 are blanked, while Param8 keeps
                                // its previous text.
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
                                Param1 = Param2 = Param3 = Param4 = "";
                            }
                        }

                    }
                }
                catch (Exception exc)
                {
                }
            }
        }
        /// <summary>
        /// Затухание
        /// </summary>
        protected double zatuch { get; set; }
        /// <summary>
        /// Включение и отключение реле К ()
        /// </summary>
        /// <param name="boOn">true - включить, false - отключить ()</param>
        private void btnOnOff_K(bool boOn = true)
        {
            // Bit 0 carries the switch state, so the value sent is 1 to switch on and 0 to switch
            // off.
            byte btn_ = 0;
            if (boOn)
                btn_ = (byte)proc.SetBit(btn_, (byte)(1 << 0));
            SendMsg(90L, 39L, btn_);
        }

        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message first. The handlers below run only while this
            // window is visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) { return; }
            // A missing payload maps to TypeCode.Empty, so the type switches below match nothing
            // and the reading keeps its default.
            var param1Code = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            switch (message)
            {
                case 180:
                    #region обработка сообщений
                    switch (command)
                    {
                        case (long)Constants.CmdGen.Resul_Izm://35:
                            if (boE)
                            {
                                // -101234 is the reading kept when the payload is missing or of
                                // another type. A UInt64 payload is divided and square-rooted;
                                // since the message here is 180, the divisor chosen is
                                // DIV_RMS_ADC2. A Double payload is used as it is.
                                double _dU__ = -101234;
                                if (oParam1 != null)
                                {
                                    switch (param1Code)
                                    {
                                        case TypeCode.UInt64:
                                            _dU__ = Math.Sqrt((UInt64)oParam1 / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                            break;
                                        case TypeCode.Double:
                                            _dU__ = (double)oParam1;
                                            break;
                                    }
                                }
                                // Property setters refresh UI elements, so the value is assigned
                                // through the dispatcher from whatever thread delivered the
                                // message.
                                Dispatcher.Invoke(new System.Action(() =>
                                {
                                    dAtek2 = _dU__;
                                }));
                            }
                            break;
                    }
                    #endregion
                    break;
                case 100000: // точка АЧХ получена
                    #region обработка сообщений
                    // A point is accepted only when the sweep thread has asked for a reading
                    // (boReadyRead_Ampl) and a positive input-1 reading has arrived (boIzmIn1).
                    if (command == 105 && boReadyRead_Ampl && boIzmIn1)
                    {
                        // dFtek is read before the dispatcher call, so the point is plotted at the
                        // frequency that was on the generator when the reading arrived.
                        double dF_ = dFtek;
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Only step 1, the running sweep, plots anything. Steps 0 and 2 clear
                            // boIzmIn1 and leave the lambda, but the flag updates after the Invoke
                            // still run and still hand control back to Do.
                            switch (iStep)
                            {
                                case 0:
                                    boIzmIn1 = false;
                                    return;
                                case 1:
                                    boIzmIn1 = false;
                                    break;
                                case 2:
                                    boIzmIn1 = false;
                                    return;
                            }
                            // The new reading is converted to dB with the output level dU as the
                            // reference. The result is plotted on the active graph at the captured
                            // frequency.
                            dAtek_Z = proc.ConvertVTodB(dAtek, (byte)3, 75, dU, 75);
                            oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, dF_, dAtek_Z);
                            // maxA starts at double.MinValue and minA at double.MaxValue, so the
                            // first point sets both extremes. Each later extreme rewrites its
                            // frequency and level parameters.
                            if (dAtek_Z > maxA)
                            {
                                maxA = dAtek_Z;
                                maxF = dF_;
                                Param6 = maxA.ToString();
                                Param1 = maxF.ToString();
                            }
                            if (dAtek_Z < minA)
                            {
                                minA = dAtek_Z;
                                minF = dF_;
                                Param7 = minA.ToString();
                                Param3 = minF.ToString();
                            }
                            // The check waits until both extremes hold real values. For example,
                            // maxA 12.3 and minA 11.2 give an unevenness of 1.1 dB, which is
                            // within the 1.5 dB limit, so Param5 reads "в допуске".
                            if (maxA > double.MinValue / 2d && minA < double.MaxValue / 2d)
                            {
                                double neravn_ = maxA - minA;
                                Param4 = neravn_.ToString();
                                Param5 = neravn_ <= 1.5 ? "в допуске" : "не в допуске";
                            }
                            if (oxypGraph_AFC.mm != null && oxypGraph_AFC.mm.Model != null && oxypGraph_AFC.mm.Model.Series.Count > 0)
                            {
                                // The row index is the position of the newest point in series 0,
                                // so the third point writes parameters 17, 18 and 19.
                                var points_ = ((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points;
                                if (points_ != null)
                                {
                                    int index_ = points_.Count - 1;
                                    SetStr(index_, dF_.ToString(), 0);
                                    SetStr(index_, dAtek.ToString(), 1);
                                    SetStr(index_, dAtek_Z.ToString(), 2);
                                }
                            }
                            string stMsg = string.Format("УПКЦ ПРД Ch 5 на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3} В, шаг {4}",
                                dAtek_Z, dFtek / 1000d, dAtek, dAout, iStep);
                            SendMsg(10001L, 1L, stMsg);
                        }));

                        // Clearing boReadyRead_Ampl and then setting boReadySend_Gen hands control
                        // back to Do, which moves to the next frequency on its next pass.
                        // ui32_MultGet counts the readings taken.
                        boReadyRead_Ampl = false;
                        ui32_MultGet++;
                        boIzmIn1 = false;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            startTime_GetRMS_Tek = DateTime.Now;
                            {
                                // Auto-scales and redraws when no fixed limit is switched on;
                                // otherwise it re-applies the fixed limits so the new point does
                                // not move the view.
                                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                {
                                    oxypGraph_AFC.onAutoScale(null, null);
                                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                }
                                else
                                {
                                    oxypGraph_AFC.Set_AXES_MinMax();
                                }
                            }
                        }));
                        boReadySend_Gen = true;
                    }
                    #endregion
                    break;
                case 121: // АЧХ
                    #region обработка сообщений
                    switch (command)
                    {
                        // Input-1 result. The payload is converted as for message 180, but here
                        // the ternary picks DIV_RMS_ADC1. A reading above zero sets boIzmIn1, and
                        // the method then calls itself with message 100000 and command 105 to plot
                        // the point straight away.
                        case (long)Constants.CmdGen.Resul_Izm://35:
                            if (boE)
                            {
                                double _dU__ = -101234;
                                if (oParam1 != null)
                                {
                                    switch (param1Code)
                                    {
                                        case TypeCode.UInt64:
                                            _dU__ = Math.Sqrt((UInt64)oParam1 / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                            break;
                                        case TypeCode.Double:
                                            _dU__ = (double)oParam1;
                                            break;
                                    }
                                }
                                Dispatcher.Invoke(new System.Action(() =>
                                {
                                    dAtek = _dU__;
                                    // Zero, a negative value and the -101234 default all leave
                                    // boIzmIn1 false, so such a reading is shown but never
                                    // plotted.
                                    boIzmIn1 = _dU__ > 0d;
                                }));
                                if (boIzmIn1)
                                {
                                    ReceiveMsg(100000L, 105L);
                                }
                            }
                            break;
                    }
                    #endregion
                    break;
            }
        }

        private void SetStr(int index, string str, int twoindex = -1)
        {
            // Each table row has three parameters starting at 11: row i uses 11 + 3i, 12 + 3i and
            // 13 + 3i for frequency, voltage and dB. A twoindex of −1 writes the same text to all
            // three, as onStart does for rows 0 to 14 (parameters 11 to 55). Any other value
            // outside 0 to 2 writes nothing.
            if (twoindex == -1)
            {
                SetParam((uint)(11 + index * 3), str);
                SetParam((uint)(12 + index * 3), str);
                SetParam((uint)(13 + index * 3), str);
            }
            else
            {
                switch (twoindex)
                {
                    case 0:
                        SetParam((uint)(11 + index * 3), str);
                        break;
                    case 1:
                        SetParam((uint)(12 + index * 3), str);
                        break;
                    case 2:
                        SetParam((uint)(13 + index * 3), str);
                        break;
                }
            }
        }
        /// <summary>
        /// Устанавливает заголовок для панелей
        /// </summary>
        /// <param name="iNumGraph">Номер графика</param>
        /// <param name="stTitle">Имя графика</param>
        /// <returns>-1 - ошибка, 0 нормально</returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // iNumGraph is 1-based: graph 1 is series index 0. The method returns −1 without
            // changing anything when that graph does not exist.
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {
                // An empty title becomes "Z текущий", because a blank title would hide the series
                // from the lookups in OnAnnotation, the 3 dB handlers and GetParam.
                if (stTitle == string.Empty || stTitle == "")
                {
                    stTitle = "Z текущий";
                }
                if (oxypGraph_AFC.AssertGraphSeries())
                {
                    // The chosen series gets the title and every other series is blanked, which is
                    // how the rest of the class tells which curve is active.
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_AFC.AssertGraph(i))
                        {
                            ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = ((iNumGraph - 1) == i) ? stTitle : string.Empty;
                        }
                    }
                }
                return 0;
            }
            return -1;
        }
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Clears all curves, resets and redraws the axes, and restamps startTime_GetRMS.
            startTime_GetRMS = DateTime.Now;
            oxypGraph_AFC.ClearPointsAllGraph();
            oxypGraph_AFC.oxypGraph.ResetAllAxes();
            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
        }
        /// <summary>
        ///Автомасштабирование 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.onAutoScale(sender, e);
        }

        /// <summary>
        /// Вывод сигнала и его измерение, перерисовка графиков
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // Each call flips boStart_Stop. The true branch prepares and launches a sweep; the
            // false branch stops the thread and the hardware. The new state is reported with
            // NumProverka.
            dAtek_Z = dAtek = dAtek2 = double.MinValue;
            boStart_Stop = !boStart_Stop;
            SendMsg(10005L, (boStart_Stop) ? 901L : 902L, NumProverka);

            // The parameter panel, tbFprm, OK, Cancel and the file buttons are disabled while
            // running and re-enabled when stopped.
            sp_param_prov.IsEnabled = tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            dAout = dFtek = double.MinValue;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                dAtek = dAtek2 = dAtek_Z = dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
                maxA = double.MinValue;
                minA = double.MaxValue;
                P1 = P2 = P3 = P4 = P5 = double.MinValue;
                // Marks table rows 0 to 14 as "не изм.", covering parameters 11 to 55, so rows
                // left over from an earlier run do not remain.
                for (int i = 0; i < 15; i++)
                {
                    SetStr(i, "не изм.");
                }
                zatFpr = zatuch = double.MinValue;

                Set_F();
                SetNorma();
                ___Button___Старт_.Content = "Стоп";
                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsGraph(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
                }
                // Before auto-scaling, the Y axis is set to 0..1 and the X axis to the sweep
                // range.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1d;
                    oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0d;
                    oxypGraph_AFC.mm.Model.Axes[1].Minimum = Math.Min(dF1, dF2);
                    oxypGraph_AFC.mm.Model.Axes[1].Maximum = Math.Max(dF1, dF2);
                }
                ___AutoMashtab__Click(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                dFtek = Math.Min(dF1, dF2);
                // For 200 to 3800 Hz, the sweep starts at 200 with a step of 400, which gives ten
                // points ending at 3800.
                deltaF = Math.Abs(dF2 - dF1) / 9d;

                #region шапка таблицы
                Param6 = "---";
                Param7 = "---";
                Param5 = "---";
                Param4 = "---";
                Param3 = "---";
                Param1 = "---";
                Param8 = "---";
                // Param6 and Param7 are written twice; "мин" and "макс" are the values left. The
                // first plotted point replaces both with the measured extremes.
                Param6 = "мин";
                Param7 = "макс";
                #endregion
                #region  Запускаем поток на измерение
                boStop = false;
                byCount = 0;
                // Starts Do, which stays idle until _boStart_ is set below.
                Thread = new Thread(new ThreadStart(Do));
                Thread.Start();
                double dTimeOut = 5; // 5 сек таймаут на ожидание запуска потока
                var start_ = DateTime.Now;
                // Polls without sleeping until the thread reports that it is alive or five seconds
                // pass. On timeout a warning is shown and the else branch below undoes the start.
                while (!Thread.IsAlive)
                {
                    if ((DateTime.Now - start_).TotalMilliseconds / 1000d > dTimeOut)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\n" +
                            "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (Thread.IsAlive)
                {
                    // The flags are cleared before the outputs start, so Do, already running,
                    // stays idle while output 1 and input 1 are set up at the lower bound with 3
                    // V.
                    _boStart_ = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    dU = 3.0;
                    dAout = dU;
                    Param2 = dU.ToString();
                    StartOut1(dFtek, dU, 1, 0d, 0);
                    Dispatcher.BeginInvoke(new Action(() => {
                        SendMsg(10001L, 1L, "АЧХ  СТАРТ ");
                    }));
                    boIzmIn1 = false;
                    StartIn1_U(2, 0, 3);

                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                    // After a 200 ms pause, dFtek steps back by deltaF so that the first increment
                    // in Do lands on the lower bound: 200 − 400 = −200, then −200 + 400 = 200.
                    proc.ThreadSleep(200, 50);
                    // Действия при запуске
                    dFtek -= deltaF;
                    dFpred = Double.MinValue;
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    boReadyRead_Ampl = true;
                    _boStart_ = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001L, 1L, "АЧХ  начинаем ");
                    }));
                    // Setting iStep to 1 lets Do step and lets the message handler plot; both
                    // treat iStep 0 as idle.
                    iStep = 1;                    
                }
                else
                {
                    // If the thread never started, the method marks itself stopped and calls
                    // onStart again. That flips boStart_Stop back and runs the stop branch, which
                    // restores the buttons.
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001L, 1L, "АЧХ  опрос не запустился");
                    }));
                    onStart(null, null);
                }
                #endregion

            }
            else
            {
                // Stop branch: it raises boStop and calls RequestStopThread both before and after
                // the inputs and output are stopped, then returns all readings to the sentinel and
                // rescales the graph.
                Dispatcher.BeginInvoke(new Action(() => {
                    SendMsg(10001L, 1L, "АЧХ  стоп");
                }));
                ___Button___Старт_.Content = "Старт";
                boIzmIn1 = false;
                iStep = 0;
                boStop = true;
                RequestStopThread();
                StopIn1();
                StopIn2();
                StopOut1();
                boReadyRead_Ampl = false;
                _boStart_ = false;
                boStop = true;
                RequestStopThread();
                P1 = P2 = P3 = P4 = P5 = double.MinValue;
                dAtek = dAtek2 = dAtek_Z = dAout = dFtek = double.MinValue;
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
        /// Поток вывода и чтения сигналов
        /// </summary>
        public void Do()
        {
            // Sweep loop. It idles while _boStart_ is false, then waits for boReadySend_Gen before
            // stepping. On each step it marshals to the UI thread to advance dFtek, drive the
            // generator, wait for the measurement and request a reading.
            double dTimeOut = 5;
            var startTime_ = DateTime.Now;
            bool bFirst = true;
            while (!boStop)
            {
                if (!_boStart_)
                {
                    proc_func_const.proc.ThreadSleep(20, 50);
                    continue;
                }
                // Forces a new step when five seconds pass without one, so a lost reading does not
                // stall the sweep. bFirst forces the first step and is only cleared once iStep is
                // no longer 0.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000d > dTimeOut || bFirst)
                {
                    if (iStep != 0)
                    {
                        bFirst = false;
                    }
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (!boReadySend_Gen)
                {
                    proc_func_const.proc.ThreadSleep(40, 50);
                    continue;
                }
                // A step runs only when no reading is pending and the sweep is active.
                if (!boReadyRead_Ampl && iStep != 0)
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        boReadySend_Gen = false;
                        dFpred = dFtek;
                        dFtek += deltaF;
                        SendMsg(10001L, 1L, string.Format("Выдаём f= {0} кГц", dFtek / 1000d));
                        // The sweep ends at the first frequency beyond the upper bound plus half a
                        // step. With 200 to 3800 and a step of 400, 4200 exceeds 4000, so the
                        // sweep stops after the point at 3800; the half step tolerates rounding in
                        // the accumulated frequency.
                        if (dFtek > (Math.Max(dF2, dF1) + deltaF / 2d))
                        {
                            bo3db = false;
                            onStart(null, null);
                            boStop = true;
                            return;
                        }
                        // Drives output 1 at the new frequency and level dU, and counts the step
                        // in ui32_GenSend.
                        Out_U_F1_Out1(dFtek, dU, 0d);
                        ui32_GenSend++;
                        dAout = dU;
                        proc.ThreadSleep(200, 50);
                        // Waits 1.25 times the ADC measuring time, falling back to 200 ms when no
                        // driver or setting is available. A 400 ms measuring time gives a 500 ms
                        // wait; the fallback gives 250 ms.
                        double iM = 200d;
                        if (drv != null)
                        {
                            var _Retom_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (_Retom_Parameters_ != null && _Retom_Parameters_.ADC1.ParamADC.dTimeIzmer != null)
                            {
                                iM = (double)_Retom_Parameters_.ADC1.ParamADC.dTimeIzmer;
                            }
                        }
                        proc.ThreadSleep((int)(iM * 1.25), 50);
                        // Requests a reading. The answer arrives later through ReceiveMsg as
                        // message 121. boReadyRead_Ampl is set so that the handler accepts it, and
                        // the timeout clock restarts.
                        SendMsg(20L, 45L, null);
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }));
                }
            }
        }
        /// <summary>
        /// Функция вызывается из главного потока для остановки потока
        /// Выполняется ожидание выхода из потока в течении 100 мсек, по истечении 100 мсек поток закрывается   
        /// </summary>
        protected void RequestStopThread()
        {
            // Raises boStop, waits up to 100 ms for Do to leave its loop, then aborts the thread
            // and drops the reference so the next start creates a new one.
            boStop = true;
            if (Thread != null)
            {
                Thread.Join(100);
                Thread.Abort();
            }
            Thread = null;
        }

        /// <summary>
        /// Метод для выполнения остановки непосредствено в потоке сервера
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Stopping all threads here means stopping the single sweep thread.
            RequestStopThread();
        }

        /// <summary>
        /// Flags and counters shared between the UI thread and Do are volatile, so each thread sees
        /// the other's latest writes. The three counters record steps sent, readings received and
        /// readings requested.
        /// </summary>
        private volatile bool boStart_Stop = false;
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        /// <summary>
        /// true- загрузка графика из файла
        /// </summary>
        bool boLoad = false;

        /// <summary>
        /// true - готов для чтения амплитуды
        /// </summary>
        private volatile bool boReadyRead_Ampl = false;
        /// <summary>
        /// готов для установки генератора
        /// </summary>
        private volatile bool boReadySend_Gen = false;
        /// <summary>
        /// true - закрываем поток
        /// </summary>
        private volatile bool boStop = false;
        /// <summary>
        /// 1-based number of the graph that receives new points; onStart and SetParam always set it
        /// to 1.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        /// <summary>
        /// true - выводим и опрашиваем
        /// </summary>
        private volatile bool _boStart_ = false;
        /// <summary>
        /// Основной поток измерения и вывода сигнала
        /// </summary>
        private Thread Thread;
        /// <summary>
        /// Шаг измерения
        /// </summary>
        private int iStep;
        /// <summary>
        /// Затухание на частоте ФПР
        /// </summary>
        private double zatFpr;
        /// <summary>
        /// true - получено измерение по входу 1
        /// </summary>
        private bool boIzmIn1;
        /// <summary>
        /// Running extremes of the sweep in dB and the frequencies where they occurred. onStart
        /// starts maxA at double.MinValue and minA at double.MaxValue.
        /// </summary>
        private double maxA;
        private double maxF;
        private double minA;
        private double minF;

        
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }
        /// <summary>
        /// Печать графика 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Загружаем файл с графика АЧХ из файла
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is the user's documents folder plus MainDir, with doubled
            // backslashes collapsed. A stored last path overrides both the folder and the file
            // name when the parts are present.
            string path_ = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            path_ = path_.Replace(@"\\", @"\"); // Костыль
            string file_ = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
            var __path = (string)proc.GetReesterData((byte)Constants.Reestr.Last_Path_Graph, "");
            if (!string.IsNullOrEmpty(__path))
            {
                string filepart_ = proc.GetFileName(__path);
                if (!string.IsNullOrEmpty(filepart_))
                {
                    file_ = filepart_;
                }
                string directpart_ = proc.GetDirectoryName(__path);
                if (!string.IsNullOrEmpty(directpart_))
                {
                    path_ = directpart_;
                }
            }
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = file_,
                InitialDirectory = path_
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    // The chosen path is stored as the new last path before loading, so the next
                    // open or save dialog starts there.
                    proc.SetReesterData((byte)Constants.Reestr.Last_Path_Graph, dlg.FileName, "");
                    LoadXmlFileGraph(dlg.FileName);// Open document 
                    // boLoad is true only while onSetIzmeritel refreshes the range labels for the
                    // loaded settings.
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    {
                        // Fixed limits loaded from the file are kept; only when none is switched
                        // on are the axes reset to fit the loaded curve.
                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                        {
                            oxypGraph_AFC.oxypGraph.ResetAllAxes();
                        }
                        oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                    }
                }
            }
        }
        /// <summary>
        /// Сохраняем АЧХ в файл
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same default folder and stored last path as loading, but keeps only the
            // folder part and creates it if needed.
            string path_ = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            path_ = path_.Replace(@"\\", @"\"); // Костыль
            var __path = (string)proc.GetReesterData((byte)Constants.Reestr.Last_Path_Graph, "");
            if (!string.IsNullOrEmpty(__path))
            {
                string directpart_ = proc.GetDirectoryName(__path);
                if (!string.IsNullOrEmpty(directpart_))
                {
                    path_ = directpart_;
                }
            }

            proc.CheckCreateDirectory(path_);
            DateTime DT = DateTime.Now;
            Int32 intYear = DT.Year;
            Int32 intMonth = DT.Month;
            Int32 intDay = DT.Day;

            // The suggested name ends with the day, month and year without zero padding, joined by
            // dots.
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = "RETOM_HF64_graph_" + intDay.ToString() + "." + intMonth.ToString() + "." + intYear.ToString()
                    + "." + Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = path_
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    proc.SetReesterData((byte)Constants.Reestr.Last_Path_Graph, dlg.FileName, "");
                    SaveXmlFileGraph(dlg.FileName);
                }
            }
        }
        /// <summary>
        /// Сохранение данных в хмл файле графика
        /// </summary>
        /// <param name="xmlfile">файл для записи</param>
        /// <returns>Все прошло нормально, false- ошибка</returns>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // An empty or null path returns false at once. Any exception while writing shows a
            // message and returns false; otherwise the result is true.
            if (string.IsNullOrEmpty(xmlfile)) { return false; }
            bool boRez = true;
            try
            {
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8)
                {
                    Formatting = Formatting.Indented
                };
                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");
                writer.WriteStartElement("Info");
                // Info records when the file was written and the assembly version;
                // LoadXmlFileGraph compares that version on reading.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();
                // The base class writes its own instrument parameters before this window's
                // settings.
                WriteParametrs_RETOM(writer);
                // Parametrs stays open until after Data_Graph_, so the graph data is nested inside
                // it. LoadXmlFileGraph matches element names wherever they appear, so this nesting
                // does not affect loading.
                writer.WriteStartElement("Parametrs");
                writer.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                writer.WriteStartElement("Window_Graph_MinX");
                writer.WriteAttributeString("Value", dXmin.ToString(Ci));
                writer.WriteAttributeString("Used", cbXmin.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MinY");
                writer.WriteAttributeString("Value", dYmin.ToString(Ci));
                writer.WriteAttributeString("Used", cbYmin.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxX");
                writer.WriteAttributeString("Value", dXmax.ToString(Ci));
                writer.WriteAttributeString("Used", cbXmax.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteStartElement("Window_Graph_MaxY");
                writer.WriteAttributeString("Value", dYmax.ToString(Ci));
                writer.WriteAttributeString("Used", cbYmax.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Пара приборов");
                writer.WriteStartElement("Pribors");
                writer.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                writer.WriteEndElement();
                writer.WriteComment("Данные генератора");
                writer.WriteStartElement("Generator");
                writer.WriteAttributeString("F1", dF1.ToString(Ci));
                writer.WriteAttributeString("F2", dF2.ToString(Ci));
                writer.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                writer.WriteAttributeString("U", dU.ToString(Ci)); // доп
                writer.WriteEndElement();
                writer.WriteComment("Данные измерителя");
                writer.WriteStartElement("Izmeritel");
                writer.WriteAttributeString("Predel", iPredelU.ToString(Ci)); // доп
                writer.WriteEndElement();
                writer.WriteComment("Данные графиков");
                writer.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("запись графика АЧХ  " + e.ToString());
                boRez = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRez;
        }
        /// <summary>
        /// Загрузка данных в хмл графика АЧХ
        /// </summary>
        /// <param name="xmlfile">файл для загрузки данных</param>
        /// <returns></returns>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Reads the settings element by element and applies each one through its property, so
            // text boxes and the graph refresh as values arrive. After the settings loop it lets
            // the graph control load the curve from the same file.
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) { return false; }
            bool boRez = true;
            try
            {
                double Value;
                int ivalue;
                bool isvalue = false;
                XmlTextReader reader = new XmlTextReader(xmlfile) { XmlResolver = null };// Load document 
                // Read is called before each NodeType check. Every branch that skips an element
                // uses continue, which simply moves on to the next node.
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Info":
                                // A version mismatch asks whether to continue, with Yes as the
                                // default. Answering No closes the reader and returns false before
                                // any setting from later elements is applied.
                                string __SoftwareVersion = reader.GetAttribute("SoftwareVersion");
                                // Кидаем сообщение, если версии программы и файла графика не совпали
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() !=
                             __SoftwareVersion)
                                {
                                    if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. " +
                                        "Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                        "Внимание",
                                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
                                        MessageBoxResult.Yes,
                                        10 * 1000,
                                        false) == MessageBoxResult.No)
                                    {
                                        reader.Close();
                                        return false; // Parsing aborted by user
                                    }
                                }
                                break;
                            case "Parametrs":
                                isvalue = false;
                                bool.TryParse(reader.GetAttribute("Type_Graph"), out isvalue);
                                isvalue = false;
                                // Only Graph_Nalogenie changes cb3Graph; a missing or unparsable
                                // value leaves the checkbox as it was.
                                if (!bool.TryParse(reader.GetAttribute("Graph_Nalogenie"), out isvalue)) continue;
                                cb3Graph = isvalue;                                
                                break;
                            case "Window_Graph_MinX":
                                // Each limit value and its Used flag are applied independently. A
                                // bad Value keeps the old limit, while a valid Used flag is still
                                // applied.
                                if (double.TryParse(reader.GetAttribute("Value"),
                                    NumberStyles.Number, Ci, out Value)) dXmin = Value;
                                isvalue = false;
                                if (!bool.TryParse(reader.GetAttribute("Used"), out isvalue))
                                    continue;
                                cbXmin = isvalue;
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(reader.GetAttribute("Value"),
                                    NumberStyles.Number, Ci, out Value)) dYmin = Value;
                                isvalue = false;
                                if (!bool.TryParse(reader.GetAttribute("Used"), out isvalue))
                                    continue;
                                cbYmin = isvalue;
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(reader.GetAttribute("Value"),
                                    NumberStyles.Number, Ci, out Value)) dXmax = Value;
                                isvalue = false;
                                if (!bool.TryParse(reader.GetAttribute("Used"), out isvalue))
                                    continue;
                                cbXmax = isvalue;
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(reader.GetAttribute("Value"),
                                    NumberStyles.Number, Ci, out Value)) dYmax = Value;
                                isvalue = false;
                                if (!bool.TryParse(reader.GetAttribute("Used"), out isvalue))
                                    continue;
                                cbYmax = isvalue;
                                break;
                            case "Generator":
                                // F1, F2 and Fstep are each applied only when they parse. A
                                // missing U skips the rest of this element without undoing them.
                                if (double.TryParse(reader.GetAttribute("F1"),
                                    NumberStyles.Number, Ci, out Value)) dF1 = Value;
                                if (double.TryParse(reader.GetAttribute("F2"),
                                    NumberStyles.Number, Ci, out Value)) dF2 = Value;
                                if (double.TryParse(reader.GetAttribute("Fstep"),
                                    NumberStyles.Number, Ci, out Value)) deltaF = Value;
                                if (!double.TryParse(reader.GetAttribute("U"),
                                    NumberStyles.Number, Ci, out Value)) continue;
                                dU = Value;
                                break;
                            case "Izmeritel":
                                if (!int.TryParse(reader.GetAttribute("Predel"),
                                    NumberStyles.Integer, Ci, out ivalue)) continue;
                                // The parsed integer is narrowed to a byte before the range setter
                                // runs.
                                iPredelU = (byte)ivalue;
                                break;
                            case "Pribors":
                                if (!int.TryParse(reader.GetAttribute("In"),
    NumberStyles.Integer, Ci, out ivalue)) continue;
                                iCheckPribor = (byte)ivalue;
                                break;
                            case "Data_Graph_":
                                // The point count is read from Count_Graph. With a count of at
                                // least one, the reader moves to the first child element or the
                                // closing tag and then returns to the main loop.
                                int count_ = 0;
                                // кол-во точек графика
                                if (int.TryParse(reader.GetAttribute("Count_Graph"),
                                    NumberStyles.Integer, Ci, out ivalue))
                                    count_ = ivalue;
                                // Without a positive point count, the data element is skipped: what it holds is
                                // the graph control's own copy, which the control reads after this loop.
                                if (count_ < 1) { reader.Skip(); continue; }
                                // закончили читать параметры
                                while (reader.Read())
                                {
                                    // Stops at the end of Data_Graph_ or at its first child
                                    // element, whichever comes first.
                                    if (reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        // Нашли элемент с данными графика
                                        break;
                                    }
                                }
                                break;
                            default:
                                continue;
                        }
                    }
                }
                // The reader is closed before the graph control reopens the same file. Its result
                // becomes this method's result, so settings applied above stay applied even when
                // the curve fails to load.
                reader.Close();
                boRez = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception e)
            {
                Console.WriteLine("загрузка графика АЧХ  " + e.ToString());
                boRez = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + e.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRez;
        }

        /// <summary>
        /// Устанавливает названия пределов в соответствии с прибором
        /// </summary>
        /// <param name="iPredel">0 - hi, 1 - lo</param>
        /// <param name="iPribor">0- Volts, 1- Current, 2- Current_clesh, 3- VoltsOut, 4- VoltsOut_boost </param>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            // Enables and shows both range buttons for instruments 0, 2 and 4, and disables and
            // collapses them for 1 and 3; each case sets its own labels. Any other instrument code
            // leaves the buttons unchanged.
            switch (iPribor)
            {
                case 0:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;
                case 2:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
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
                    return;
            }
        }
        /// <summary>
        /// Устанавливает названия пределов в соответствии с прибором
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            // Refreshes the range labels from the current range code and instrument pair.
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        private void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU,
    iCheckPribor);
        }
        /// <summary>
        /// Устанавливает названия пределов в соответствии с прибором
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onGenerator(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Сохраняем картинку АЧХ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // Asks for a PNG file name, starting from the last stored picture path. Nothing
            // happens when no name is returned; otherwise the bitmap is saved and its folder
            // opened.
            string file_ = proc.GetFilename((byte)Constants.Reestr.Last_Path_Picture,
                    ".png files|*.png", "png", true);
            if (file_ != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(file_, 0, 0, null);
                proc.OpenContainingFolder(file_);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Просмотр таблицу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Always shows a fixed "no data for the table" message.
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
    MessageBoxResult.OK, 10000, false);
        }
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Нажатие кнопки 3 дБ
        /// </summary>
        /// <param name="M">Уровень, от которого отсчитываются 3 дБ</param>
        private void _3dB_Click(double M)
        {
            // Places the level line for the band search and computes in-band statistics. Any
            // exception, such as a missing annotation, is swallowed and leaves the graph as it
            // was.
            bo3db = !bo3db;
            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    #region  определяем ЧТО использовать: 3дБ или уровень / 2
                    double MaxY = 0d, MinY = 0d;
                    #endregion
                    #region График с данными

                    var _LineSeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series ss in oxypGraph_AFC.mm.Model.Series)
                    {
                        _LineSeries = (LineSeries)ss;
                        if (_LineSeries.Points.Count > 0 && _LineSeries.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    #endregion
                    if (_LineSeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        #region  Минимум и максимум в полосе Fн..Fв
                        // Both extremes start at double.MinValue, so the first in-window point
                        // sets them. In-window Y values 10, 12 and 9 give max 12, min 9, and
                        // Param4 = 3.
                        double max = double.MinValue;
                        double min = double.MinValue;
                        for (int i = 0; i < _LineSeries.Points.Count; i++)
                        {
                            // Only points whose X lies strictly between Fн − 100 and Fв + 100
                            // count toward the extremes.
                            if (_LineSeries.Points[i].X > Fн - 100 && _LineSeries.Points[i].X < Fв + 100)
                            {
                                if (min < double.MinValue / 2d)
                                {
                                    min = _LineSeries.Points[i].Y;
                                }
                                if (max < double.MinValue / 2d)
                                {
                                    max = _LineSeries.Points[i].Y;
                                }

                                if (_LineSeries.Points[i].Y >= max)
                                {
                                    max = _LineSeries.Points[i].Y;
                                }
                                if (_LineSeries.Points[i].Y <= min)
                                {
                                    min = _LineSeries.Points[i].Y;
                                }
                            }
                        }
                        P1 = max;
                        P2 = min;
                        if (P1 > double.MinValue / 2d && P2 > double.MinValue / 2d)
                        {
                            Param4 = Math.Abs(P1 - P2).ToString();
                        }
                        // Param6 and Param7 report P4 and P5 relative to P3, and only when those
                        // values are not the sentinel.
                        if (P3 > double.MinValue / 2d)
                        {
                            if (P4 > double.MinValue / 2d)
                            {
                                Param6 = (P4 - P3).ToString();
                            }
                            if (P5 > double.MinValue / 2d)
                            {
                                Param7 = (P5 - P3).ToString();
                            }
                        }
                        #endregion

                        #region по усилению считаем точки, не по ДБ
                        double y = 0;
                        int countLineSeries = _LineSeries.Points.Count;
                        // bo3db is forced false here, so the line always goes 3 above the
                        // reference level.
                        bo3db = false;
                        // A real M becomes the reference level directly. With the sentinel
                        // instead, the reference is the lowest point of the whole curve. For
                        // example, M = 20 puts the line at 23, and a lowest point of 8 with no M
                        // puts it at 11.
                        if (M > double.MinValue / 2d)
                        {
                            MaxY = MinY = M;
                        }
                        else
                        {
                            MinY = MaxY = _LineSeries.Points[0].Y;
                            for (int i = 1; i < countLineSeries; i++)
                            {
                                if (_LineSeries.Points[i].Y >= MaxY)
                                {
                                    MaxY = _LineSeries.Points[i].Y;
                                }
                                if (_LineSeries.Points[i].Y <= MinY)
                                {
                                    MinY = _LineSeries.Points[i].Y;
                                }
                            }
                        }

                        y = (bo3db) ? MaxY - 3 : MinY + 3;
                        #region АЧХ
                        {
                            ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = y;
                            // The annotation label shows the level with two decimals followed by
                            // the Y axis title. OnAnnotation then recomputes the band edges for
                            // the new level.
                            oxypGraph_AFC.mm.Model.Annotations[0].Text =
                               ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(
                               string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                            OnAnnotation(null, null);
                        }
                        #endregion
                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                        #endregion
                    }
                }
                catch (Exception exc)
                {
                }
            }
        }
        /// <summary>
        /// Нажатие кнопки 3 дБ
        /// </summary>
        /// <param name="M">Уровень, от которого отсчитываются 3 дБ</param>
        private void _3dB_Click_(double M)
        {
            // Does the same as _3dB_Click without the in-band statistics. It scans the whole curve
            // before checking M; a real M then replaces both extremes, and the line goes to M + 3
            // or to the lowest point + 3.
            bo3db = !bo3db;
            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    #region  определяем ЧТО использовать: 3дБ или уровень / 2
                    double MaxY = 0d, MinY = 0d;
                    #endregion
                    #region График с данными

                    var _LineSeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series ss in oxypGraph_AFC.mm.Model.Series)
                    {
                        _LineSeries = (LineSeries)ss;
                        if (_LineSeries.Points.Count > 0 && _LineSeries.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    #endregion
                    if (_LineSeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        #region по усилению считаем точки, не по ДБ
                        double y = 0;
                        MinY = MaxY = _LineSeries.Points[0].Y;
                        for (int i = 1; i < _LineSeries.Points.Count; i++)
                        {
                            if (_LineSeries.Points[i].Y >= MaxY)
                            {
                                MaxY = _LineSeries.Points[i].Y;
                            }
                            if (_LineSeries.Points[i].Y <= MinY)
                            {
                                MinY = _LineSeries.Points[i].Y;
                            }
                        }
                        y = 0;
                        bo3db = false;
                        if (M > double.MinValue / 2d)
                        {
                            MaxY = MinY = M;
                        }
                        y = (bo3db) ? MaxY - 3 : MinY + 3;
                        {
                            ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = y;
                            oxypGraph_AFC.mm.Model.Annotations[0].Text =
                               ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(
                               string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
                            OnAnnotation(null, null);
                        }
                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                        #endregion
                    }
                }
                catch (Exception exc)
                {
                }
            }
        }
        /// <summary>
        /// Устанавливает параметры в xml, то что записали
        /// </summary>
        /// <param name="Data_"></param>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            // After base.SetParam has applied the stored record, the saved text results are parsed
            // back into the band values and the attenuation. Text that is empty or fails to parse
            // leaves the current value in place.
            base.SetParam(Data_);    
            // Set_F normalises the frequency range and step before the results are restored.
            Set_F();
            if (Param1 != null && Param1.Length > 0 && proc.DoubleTryParse(Param1, out double dPar1, NumberStyles.Number))
            {
                dFpolosa_Left = dPar1;
            }
            if (Param2 != null && Param2.Length > 0 && proc.DoubleTryParse(Param2, out double dPar2, NumberStyles.Number))
            {
                dFpolosa = dPar2;
            }
            if (Param3 != null && Param3.Length > 0 && proc.DoubleTryParse(Param3, out double dPar3, NumberStyles.Number))
            {
                dFpolosa_Right = dPar3;
            }
            SetNorma();
            if (Param8 != null && Param8.Length > 0 && proc.DoubleTryParse(Param8, out double dPar8, NumberStyles.Number))
            {
                dAtek_Z = zatuch = dPar8;
            }
            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "АЧХ");
            if (Data != null)
            {
                // Redraws graph 1 from the stored points of the record whose byNumberProv matches
                // NumProverka. When no such record exists, the graph stays empty.
                var GetNormParam = Data.FirstOrDefault((t) => { return t.byNumberProv == NumProverka; });
                if (GetNormParam != null && GetNormParam.CollectionPoints != null)
                {
                    foreach (Point pp in GetNormParam.CollectionPoints)
                    {
                        oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, pp.X, pp.Y);
                    }
                }
            }
            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
            {
                // NaN limits leave the axes to automatic scaling, and ResetAllAxes then fits them
                // to the restored curve.
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
            }
            if (oxypGraph_AFC.oxypGraph.ActualModel != null)
            {
                oxypGraph_AFC.oxypGraph.ResetAllAxes();
            }
            oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }

        private void dg()
        {
            // Rescales the same way the message handler does after each point, except that it
            // resets the axes instead of calling onAutoScale.
            startTime_GetRMS_Tek = DateTime.Now;
            {
                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                {
                    oxypGraph_AFC.oxypGraph.ResetAllAxes();
                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
                else
                {
                    oxypGraph_AFC.Set_AXES_MinMax();
                }
            }
        }
        /// <summary>
        /// Назначает норматив
        /// </summary>
        private void SetNorma()
        {

        }

        public override UPKC_PRD_Param_and_Result GetParam()
        {
            // Stores zatuch as text and rebuilds ParamPoints from the active curve before
            // base.GetParam builds the record. ParamPoints ends up empty when no series has
            // points, and any exception is swallowed.
            Param8 = zatuch.ToString();
            if (ParamPoints != null)
            {
                ParamPoints.Clear();
            }
            else
            {
                ParamPoints = new ObservableCollection<Point>();
            }
            if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
					var _LineSeries = (LineSeries)oxypGraph_AFC.GetSeries(0);
					foreach (Series ss in oxypGraph_AFC.mm.Model.Series)
					{
						_LineSeries = (LineSeries)ss;
						if (_LineSeries.Points.Count > 0 && _LineSeries.Title != string.Empty)
						{
							break;
						}
					}

					if (_LineSeries.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
						// A fresh collection replaces the cleared one, then receives every point
						// of the chosen series as an (X, Y) pair.
						ParamPoints = new ObservableCollection<Point>();
                        foreach (var pp in _LineSeries.Points)
                        {
							ParamPoints.Add(new Point(pp.X, pp.Y));
                        }
                    }
                }
                catch (Exception exc)
                {
                }
            }
            // The base class returns the record built from all Param fields and points set above.
            return base.GetParam();
        }
        
    }
}
