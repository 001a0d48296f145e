/*
 * Runs one spectrum scan inside a WPF check window. Start launches the Do polling thread, which
 * asks ADC 1 for a single capture through base.SendMsg. ReceiveMsg then takes the returned sample
 * array, evaluates goertzel from Fн to Fв in 20 Hz steps, plots the values and refines up to five
 * peaks before it stops the run itself. The UI thread and the Do thread share only volatile flags
 * (boStop, _boStart_, boStart_Stop, boReadySend_Gen, boReadyRead_Ampl) and the startTime_ stamp,
 * and the thread hands each device request to the UI thread with Dispatcher.Invoke. onStart is a
 * toggle, so each failure path in its start branch calls it again to return to the stopped state.
 * A second sequence keyed on iStep reacts to messages 100000 and 190: it steps the generator
 * level, prompts for meter reconnection and plots dB ratios against the thresholds in N.
 */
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
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml;
using common_proc;
using common_proc.Controls;
using static common_proc.signal;
using common_sp;
using DrvRetHF64;
using OxyPlot;
using OxyColor = OxyPlot.OxyColor;
using Thread = System.Threading.Thread;
using System.Windows.Documents;
using common_sp.Graph;
using proc_func_const;

namespace R64_UPKC_PRM
{
   /// <summary>
   /// Логика взаимодействия для check_16_помехи.xaml
   /// </summary>
   public partial class check_16_помехи : CheckMain
    {
        private bool bo1111;
        int icountprov;
        /// <summary>
        /// The Mediator constructor copies this constant into the static dTpause, so dTpause is 15
        /// after any instance is built with a mediator. Being static, that value is then seen by
        /// every instance of the window.
        /// </summary>
        private const double iCountPoints = 15;
        /// <summary>
        /// Selects the label set in SetTextForPredel; the value 3 assigned by the Mediator
        /// constructor collapses both range buttons. It is saved as the Pribors/In XML attribute
        /// and read back with a plain byte cast, so a stored 300 would reload as 44.
        /// </summary>
        private byte iCheckPribor;

        /// <summary>
        /// Backing fields for the bound properties below. The voltage and result fields use
        /// double.MinValue as a "not measured" marker, and other code tests them with &gt;
        /// double.MinValue / 2, so a real reading is never mistaken for that marker.
        /// </summary>
        private double _dFprm_;
        private double _dR1_;
        private double _dR2_;
        private double _dF1_;
        private double _dF2_;
        private double _deltaF_;
        private double _dU_;
        private double _dUчувст_;
        private double _dUувч_;
        private double _dUпч_;
        private double _dUвых_;
        private double _dIzm_In_;
        private double _dIzm_Out_;
        private double _dIzm_Zatuch_;
        private double _dFtek_;
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;
        private byte _iPredelU;
        private bool _cb3Graph;

        /// <summary>
        /// Allocates 300 Param slots and 5 graph slots, builds the XAML tree and passes spButton to
        /// the base class as sbRetomHFConnect. The Mediator constructor chains here first, so every
        /// named control already exists before its property setters call
        /// UpdateDataFrameworkElement.
        /// </summary>
        public check_16_помехи()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;

        }

        /// <summary>
        /// Sets defaults through the property setters, so each bound text box refreshes as values
        /// land. The repeated dF1/dF2/deltaF/dUout blocks overwrite one another. What remains is
        /// dF1 = 0, dF2 = 120, deltaF = 1000 and dR1 = dR2 = 75, with double.MinValue in dUout,
        /// dFtek, dIzm_In, dIzm_Out and the band fields. SetParam later replaces dF1 and dF2 with
        /// Fн and Fв.
        /// </summary>
        public check_16_помехи(GroupMediator Mediator) :this()
        {
            SetMediator(Mediator);
            iCheckPribor = 3;
            oxypGraph_AFC.ReesterTypeRecord = 3;
            iPredelU = 2;
            cb3Graph = true;
            iCountDiv = 8;
            dFpolosa_Right = dFpolosa_Left = dFpolosa = dFpolosa_Central = dIzm_Zatuch = dIzm_Out = dIzm_In = dUувч = dUпч = dUвых = dUчувст = double.MinValue;

            dR1 = dR2 = 75;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 0.5;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 1;

            dF1 = 210000;
            dF2 = 10000;
            deltaF = 1000;
            dIzm_In = dIzm_Out = dUout = double.MinValue;

            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dUout = 0;

            // Axis limits go into static fields shared by every instance of this window. Each
            // setter also pushes the value to oxypGraph_AFC and refreshes its text box.
            dXmin = 0;
            dXmax = 120;
            dYmin = 0;
            dYmax = 120;

            dTpause = iCountPoints;
            dF1 = 0;
            dF2 = 120;
            deltaF = 1;
            dFtek = dUout = double.MinValue;
            InitializeComponent();
            // Starts in connection state 1: bSost becomes 1 and both input check boxes are set.
            // The stop branch of onStart later replays whichever state bSost holds.
            rb_сост1_Checked(null, null);
            SetNorma();
            Set_F(false);
            deltaF = 1000;
            dIzm_In = dIzm_Out = dFtek = dUout = double.MinValue;
            // Axes[0] is the vertical axis titled мВ and Axes[1] the horizontal axis titled Гц.
            // OnAnnotation, _3dB_Click, onStart and SetParam all rely on this index order. NaN
            // limits leave OxyPlot to choose each range from the data.
            if (oxypGraph_AFC.AssertAxes())
            {
                SetTitleActiveGraph(bNumberActiveGraph, "помехи");
                var axisY = oxypGraph_AFC.mm.Model.Axes[0];
                axisY.Title = "мВ";
                axisY.Maximum = double.NaN;
                axisY.Minimum = double.NaN;
                var axisX = oxypGraph_AFC.mm.Model.Axes[1];
                axisX.Title = "Гц";
                axisX.Maximum = double.NaN;
                axisX.Minimum = double.NaN;
            }
            oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
        }

        bool Set_F(bool bo = true)
        {
            return false;
        }

        /// <summary>
        /// SavePicture runs before Close, so ParamGraph1 already holds the Base64 PNG of the graph
        /// when the true dialog result is reported to the caller.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SavePicture();
            DialogResult = Result = true;
            Close();
        }

        #region public дабл Fприм дабл Fприм в кГц Fприм1 дабл Fприм1
        /// <summary>
        /// Each write refreshes tbFprm and re-runs CheckErrorsParam, so the error state shown on
        /// the form follows every programmatic change as well as user edits.
        /// </summary>
        public double dFprm_
        {
            get
            {
                return _dFprm_;
            }
            set
            {
                _dFprm_ = value;
               proc.UpdateDataFrameworkElement(tbFprm);
               CheckErrorsParam();
               Set_F(false);
            }
        }
        #endregion

        #region public double dR1
        /// <summary>
        /// Only the text box is refreshed; unlike dF1, dF2 and dUout, this setter and the dR2 one
        /// below do not call CheckErrorsParam.
        /// </summary>
        public double dR1
        {
            get
            {
                return _dR1_;
            }
            set
            {
                _dR1_ = value;
                UpdateDataFrameworkElement(tbR1);
            }
        }
        #endregion

        #region public double dR2
        public double dR2
        {
            get
            {
                return _dR2_;
            }
            set
            {
                _dR2_ = value;
                UpdateDataFrameworkElement(tbR2);
            }
        }
        #endregion

        #region public double dF1
        /// <summary>
        /// Lower band limit. ReceiveMsg sets it to Fн before each sweep, and both CorrectMax
        /// overloads skip probe frequencies below it. Each write re-runs CheckErrorsParam, and the
        /// value is saved as the Generator F1 attribute.
        /// </summary>
        public double dF1
        {
            get
            {
                return _dF1_;
            }
            set
            {
                _dF1_ = value;
                proc.UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }
        #endregion
        #region public double dF2
        /// <summary>
        /// Upper band limit. ReceiveMsg sets it to Fв before each sweep, and CorrectMax ends its
        /// probe loop as soon as a probe frequency exceeds it. It is saved as the Generator F2
        /// attribute.
        /// </summary>
        public double dF2
        {
            get
            {
                return _dF2_;
            }
            set
            {
                _dF2_ = value;
                proc.UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
        }
        #endregion
        #region public double deltaF
        /// <summary>
        /// Step value shown in tbdeltaU and saved as the Generator Fstep attribute. The sweep in
        /// ReceiveMsg steps by dStepF, not by this value.
        /// </summary>
        public double deltaF
        {
            get
            {
                return _deltaF_;
            }
            set
            {
                _deltaF_ = value;
               proc.UpdateDataFrameworkElement(tbdeltaU);
            }
        }
        #endregion

        #region public double dUout
        /// <summary>
        /// Generator output level. Steps 2–8 of the 100000 handler raise or lower it by Ustep,
        /// onStart sets it to 2.0 at each start, and the stop branch resets it to double.MinValue.
        /// Each write re-runs CheckErrorsParam, and the value is saved as the Generator U
        /// attribute.
        /// </summary>
        public double dUout
        {
            get
            {
                return _dU_;
            }
            set
            {
                _dU_ = value;
                proc.UpdateDataFrameworkElement(tbUout);
                CheckErrorsParam();
            }
        }

        #endregion

        #region public double dUчувст 
        /// <summary>
        /// Reference level captured in step 4 from dIzm_In. From step 7 on, dIzm_Out is divided by
        /// it; the &gt; double.MinValue / 2 test there treats the reset value as "not yet
        /// measured".
        /// </summary>
        public double dUчувст
        {
            get
            {
                return _dUчувст_;
            }
            set
            {
                _dUчувст_ = value;
            }
        }

        #endregion

        #region public double dUувч 
        /// <summary>
        /// Reference for step 9, taken in step 5. The plotted value there is 20·log10(dIzm_In /
        /// dUувч), with proc.CheckZero guarding the divisor.
        /// </summary>
        public double dUувч
        {
            get
            {
                return _dUувч_;
            }
            set
            {
                _dUувч_ = value;
            }
        }
        #endregion

        #region public double dUпч
        /// <summary>
        /// Reference for step 10, taken in step 6 from the current dIzm_In and reported in Param2.
        /// </summary>
        public double dUпч
        {
            get
            {
                return _dUпч_;
            }
            set
            {
                _dUпч_ = value;


            }
        }

        #endregion

        #region public double dUвых
        public double dUвых
        {
            get
            {
                return _dUвых_;
            }
            set
            {
                _dUвых_ = value;


            }
        }
        #endregion

        #region dIzm_In
        /// <summary>
        /// Latest amplitude. During the sweep it is the goertzel value at dFtek divided by √2.
        /// Graph 1 receives it multiplied by 1000, and Pmax tracks its largest value.
        /// </summary>
        public double dIzm_In
        {
            get
            {
                return _dIzm_In_;
            }
            set
            {
                _dIzm_In_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_In);
            }
        }

        #endregion

        #region Izm_Out

        public double dIzm_Out
        {
            get
            {
                return _dIzm_Out_;
            }
            set
            {
                _dIzm_Out_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Out);
            }
        }

        #endregion

        #region dIzm_Zatuch 
        /// <summary>
        /// Holds a decibel value. In the sweep it is 10·log10(1000·U²/75) with U the amplitude; in
        /// step 7 it is 20·log10(dIzm_Out / dUчувст). Example: U = 0.1 gives 1000·0.01/75 ≈ 0.1333,
        /// log10 ≈ −0.875, so about −8.75.
        /// </summary>
        public double dIzm_Zatuch
        {
            get
            {
                return _dIzm_Zatuch_;
            }
            set
            {
                _dIzm_Zatuch_ = value;
                proc.UpdateDataFrameworkElement(tbIzm_Zatuch);
            }
        }

        #endregion -dIzm_Zatuch

        #region dFtek
        /// <summary>
        ///  текущая частота
        /// </summary>
        public double dFtek
        {
            get
            {
                return _dFtek_;
            }
            set
            {
                // Each write refreshes tbFtek. onStart sets the value to Fн, the sweep in
                // ReceiveMsg walks it through the band, and Do moves it 20 Hz per request and ends
                // the run once it leaves Fmin..Fmax or passes Fв.
                _dFtek_ = value;
                proc.UpdateDataFrameworkElement(tbFtek);
            }
        }

        #endregion -текущая частота

        #region dFpolosa_Central 
        /// <summary>
        /// The four band fields are filled by OnAnnotation: the left and right crossings of the
        /// annotation line, their difference, and the midpoint. They become NaN when fewer than two
        /// crossings exist, and double.MinValue when onStart begins a run.
        /// </summary>
        public double dFpolosa_Central
        {
            get
            {
                return _dFpolosa_Central;
            }
            set
            {
                _dFpolosa_Central = value;
            }
        }

        #endregion
        #region dFpolosa_Left 
        public double dFpolosa_Left
        {
            get
            {
                return _dFpolosa_Left;
            }
            set
            {
                _dFpolosa_Left = value;
            }
        }

        #endregion

        #region dFpolosa_Right 
        public double dFpolosa_Right
        {
            get
            {
                return _dFpolosa_Right;
            }
            set
            {
                _dFpolosa_Right = value;
            }
        }

        #endregion

        #region dFpolosa 
        public double dFpolosa
        {
            get
            {
                return _dFpolosa_;
            }
            set
            {
                _dFpolosa_ = value;
            }
        }

        #endregion

        #region iPredelU
        /// <summary>
        /// Range index stored as the Izmeritel/Predel XML attribute. Loading casts the parsed int
        /// to byte before it reaches this setter.
        /// </summary>
        public byte iPredelU
        {
            get
            {
                return _iPredelU;
            }
            set
            {
                _iPredelU = value;
                onPredelU();
            }
        }
        #endregion

        #region dTpause 
        /// <summary>
        /// Пауза
        /// </summary>
        public static double dTpause { get; set; }

        #endregion -Пауза

        #region -Nalogenie

        /// <summary>
        /// When true, onStart clears only graphs 1 and 2 instead of every graph. The value is saved
        /// as the Graph_Nalogenie attribute of the Parametrs element.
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
                proc.UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }
        #endregion

        #region dXmin
        /// <summary>
        /// The backing field is static, so the limit is shared by all instances. The null check
        /// covers writes made before the graph control exists.
        /// </summary>
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                if (oxypGraph_AFC != null)
                    oxypGraph_AFC.dXmin = value;
                proc.UpdateDataFrameworkElement(minX);
            }
        }
        #endregion
        #region dXmax
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                if (oxypGraph_AFC != null)
                    oxypGraph_AFC.dXmax = value;
                proc.UpdateDataFrameworkElement(maxX);
            }
        }
        #endregion

        /// <summary>
        /// Static, so every instance of this window reads and writes the same X limits; the Y
        /// limits below behave the same way.
        /// </summary>
        private static double _dXmin, _dXmax;

        #region dYmin
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                if (oxypGraph_AFC != null)
                    oxypGraph_AFC.dYmin = value;
                proc.UpdateDataFrameworkElement(minY);
            }
        }
        #endregion
        #region dYmax
        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                if (oxypGraph_AFC != null)
                    oxypGraph_AFC.dYmax = value;
                proc.UpdateDataFrameworkElement(maxY);
            }
        }
        #endregion
        private static double _dYmin, _dYmax;


        #region cbXmin
        /// <summary>
        /// When any of the four cb flags is set, the end of a run and the step handler apply
        /// Set_AXES_MinMax with these stored limits instead of auto-scaling. A file load resets the
        /// axes only when all four are clear.
        /// </summary>
        public bool cbXmin
        {
            set
            {
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
            }
            get { return _cbXmin; }
        }
        #endregion
        #region cbXmax
        public bool cbXmax
        {
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
            }
            get { return _cbXmax; }
        }
        #endregion
        #region cbYmin
        public bool cbYmin
        {
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
            }
            get { return _cbYmin; }
        }
        #endregion
        #region cbYmax
        public bool cbYmax
        {
            set
            {
                _cbYmax = value;
                proc.UpdateDataFrameworkElement(cb_maxY);
            }
            get { return _cbYmax; }
        }
        #endregion

        bool _cbXmin, _cbXmax, _cbYmin, _cbYmax;

        private void OnPolosa(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Measures a band on the active curve. It takes the first series that has points and a
        /// non-empty title; only the active graph keeps a title, see SetTitleActiveGraph. It then
        /// walks each segment between consecutive points and collects where the segment crosses the
        /// horizontal annotation line, which spans the X axis's visible range at annotation 0's Y.
        /// The first and last crossings become the band edges.
        /// </summary>
        private void OnAnnotation(object sender, System.EventArgs e)
        {
            if (oxypGraph_AFC.AssertAxes())
            {
                try
                {
                    // If no series qualifies, s ends as the last series the loop visited; with no
                    // series at all it stays as GetSeries(0).
                    LineSeries s = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series series in oxypGraph_AFC.mm.Model.Series)
                    {
                        s = (LineSeries)series;
                        if (s.Points.Count > 0 && s.Title != string.Empty)
                            break;
                    }
                    if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        // ScreenPoint serves only as an X/Y pair here. Both the curve points and
                        // the ends of the annotation line are in data units, so the crossings come
                        // back in Hz along X.
                        ScreenPoint point = new ScreenPoint(s.Points[0].X, s.Points[0].Y);
                        if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                        {
                            ScreenPoint min_slider1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum,
                                ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            ScreenPoint max_slider1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum,
                                ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> CrossPoints = new List<ScreenPoint>();


                            zatuch = double.MinValue;
                            for (int i = 1; i < s.Points.Count; i++)
                            {
                                ScreenPoint point2 = new ScreenPoint(s.Points[i].X, s.Points[i].Y);
                                ScreenPoint cross;
                                if (proc_func_const.proc.Crossing(point, point2, min_slider1, max_slider1, out cross))
                                    CrossPoints.Add(cross);
                                point = point2;
                            }
                            // A width needs two crossings; inner crossings between the first and
                            // last are ignored. Example: crossings at 1000, 1800 and 3000 give
                            // dFpolosa = 2000 and dFpolosa_Central = 1000 + 2000/2 = 2000.
                            if (CrossPoints.Count > 1)
                            {
                                dFpolosa_Left = CrossPoints[0].X;
                                double d;
                                // CheckFreq clamps each reported frequency into dF1min..dF1max
                                // before it is stored as text. The dFpolosa fields keep the
                                // unclamped values.
                                CheckFreq(dFpolosa_Left, out d);
                                Param12 = d.ToString();
                                dFpolosa_Right = CrossPoints[CrossPoints.Count - 1].X;
                                CheckFreq(dFpolosa_Right, out d);
                                Param14 = d.ToString();
                                dFpolosa = CrossPoints[CrossPoints.Count - 1].X - CrossPoints[0].X;
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                                CheckFreq(dFpolosa_Central, out d);
                                Param13 = d.ToString();

                                // Params 10/11 and 15/16 report points 208000 and 100000 below the
                                // left edge and above the right edge, each clamped the same way.
                                // Example: a left edge of 50000 gives 50000 − 100000 = −50000,
                                // which is raised to dF1min.
                                CheckFreq(dFpolosa_Left - 208000, out d);
                                Param10 = d.ToString();
                                CheckFreq(dFpolosa_Left - 100000, out d);
                                Param11 = d.ToString();
                                CheckFreq(dFpolosa_Right + 100000, out d);
                                Param15 = d.ToString();
                                CheckFreq(dFpolosa_Right + 208000, out d);
                                Param16 = d.ToString();

                            }
                            else
                            {
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.NaN;
                                Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = "не изм.";
                            }

                        }
                    }
                }
                catch (System.Exception exception)
                {
                   
                }
            }
        }
        /// <summary>
        /// Clamps dfreq into [dF1min, dF1max] and always returns true. The upper test runs first,
        /// so if dF1min were above dF1max the lower bound would win. Example with dF1min = 100 and
        /// dF1max = 1000: 1500 gives 1000, 50 gives 100, and 500 is kept.
        /// </summary>
        bool CheckFreq(double dfreq, out double freq)
        {
            freq = dfreq;
            if (dfreq > dF1max)
                freq = dF1max;
            if (dfreq < dF1min)
                freq = dF1min;
            return true;
        }

        #region Обработчики событий


        protected double zatuch { get; set; }

        /// <summary>
        /// Packs the request into bit 1 of one byte with proc.SetBit and sends it as message 90,
        /// command 39. boOn = false sends the byte unchanged from 0.
        /// </summary>
        private void btnOnOff_K(bool boOn = true)
        {
            // Сформируем пакет
            byte byBuf = 0;
            if (boOn) byBuf = (byte)proc.SetBit(byBuf, 1);
            base.SendMsg(90, 39, byBuf);
        }
        #endregion

        #region iCountDiv Int Int iCountDiv Int iCountDiv
        /// <summary>
        /// Static divider shared by all instances. Every frequency-to-bin conversion here uses
        /// 50000000.0 / iCountDiv, which is 6,250,000 with the value 8 set in the constructor and
        /// in StartOscilADC1.
        /// </summary>
        public static int iCountDiv{ get; set; }
        #endregion
        #region Start ADC 1
        /// <summary>
        /// Configures and arms ADC 1 with a burst of message-20 commands: capture size (903) at
        /// 1048576, divider (53) from iCountDiv, then 15, 21, 60 and 01 as labelled. It always
        /// returns true. onStart calls it once per run, after the operator confirms the prompt and
        /// before _boStart_ lets Do send single-shot requests.
        /// </summary>
        private bool StartOscilADC1()
        {
            // Start Adc1
            bool boReturn = true;
            iCountDiv = 8;
            uint ui32 = (uint) (50000000/(iCountDiv*proc.CheckZero(dFtek, 0.000001)));
            uint Multz = Mult*5;
            if (ui32 < Multz) ui32 = Multz;
            if (ui32 > 524288) ui32 = 524288;
            // Передадем команду с размером осциллограммы

              ui32 = 1048576;
            base.SendMsg(20, 903, ui32);
            base.SendMsg(20, 53, (byte)iCountDiv);
            // Перезапись буфера
            byte byBuf = 1;
            base.SendMsg(20, 15, byBuf);
            // Опрашиваем одну запись
            byBuf = 0;
            base.SendMsg(20, 21, byBuf);
            // Посылаем старт
            base.SendMsg(20, 60, null);
            // Новые данные
            base.SendMsg(20,01);
            return boReturn;
        }

        /// <summary>
        /// Requests one capture. The log line is posted asynchronously, while command 48 goes out
        /// at once. Do calls this only inside Dispatcher.Invoke, so both run on the UI thread.
        /// </summary>
        private void ShotOscilADC1()
        {
            // Посылаем Pause
            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно")));
            base.SendMsg(20,48,1U);
        }
        /// <summary>
        /// Sends message 20, command 2 with the window itself as parameter; the stop branch of
        /// onStart calls it after the input streams are stopped.
        /// </summary>
        private void StopOscilADC1()
        {
            // Посылаем стоп
            base.SendMsg(20,2,this);
        }
        #endregion
        private double Ampl;
        private byte byCount;
        /// <summary>
        /// Digital input bits decoded by the message-190 handler. They are volatile because that
        /// handler writes them while the step logic of the 100000 handler reads them.
        /// </summary>
        volatile byte D1, D2;

        /// <summary>
        /// Returns the index of the highest point in the first graph series whose index is not
        /// listed in iArMax. It returns −1 when the model or series is missing, when the series has
        /// five or fewer points, or when the run stops mid-scan. Freq gets the point's X, and iReal
        /// its bin in arr2, computed as X·arr2.Length/df + 0.01 and truncated. Example: X = 1850,
        /// length 100000 and df = 6250000 give 29.61, so 29.
        /// </summary>
        int FindMaxAmpl(int [] iArMax, out int iReal, out double Freq)
        {
            iReal= -1;
            int iMaxRis = -1;
            Freq = double.MinValue;
            double df = 50000000.0/iCountDiv;

            if (oxypGraph_AFC.mm is null || oxypGraph_AFC.mm.Model is null || oxypGraph_AFC.mm.Model.Series is null 
                || oxypGraph_AFC.mm.Model.Series.Count <= 0)
            {
                return iMaxRis;
            }

            LineSeries series = (LineSeries) oxypGraph_AFC.mm.Model.Series[0];
            if (series is null || series.Points is null || series.Points.Count <= 0)
            {
                return iMaxRis;
            }

            // At least six points are needed; with fewer, −1 goes back and the caller's peak loop
            // ends.
            if (series.Points.Count > 5)
            {
                double dMax = double.MinValue; // Обнулим Max значение
                iMaxRis = -1;

                for (int i = 0; i < series.Points.Count; i++)
                {
                    if (!boStart_Stop)
                    {
                        iMaxRis=-1;
                        break;
                    }

                    // The exclusion test runs only when a point beats the current maximum, so an
                    // excluded peak never raises dMax and the highest free point wins.
                    if (series.Points[i].Y > dMax)
                    {
                        // Ищем нет ли такого индекса на графике
                        bool bof = false;
                        for (int j = 0; j < iArMax.Length; j++)
                        {
                            int iPos = iArMax[j];
                            // Negative entries never match an index, so the int.MinValue fill used
                            // by ReceiveMsg marks empty slots.
                            if (iPos >= 0)
                            {
                                if (i == iPos)
                                {
                                    bof = true;
                                    break;
                                }
                            }
                        }
                        if (bof) continue; // Такой же максимум

                        dMax = series.Points[i].Y;
                        Freq = series.Points[i].X;
                        // iReal stays −1 while arr2 is still null, before the first capture has
                        // been copied.
                        if (arr2 != null)
                        {
                            iReal = (int)(series.Points[i].X * arr2.Length / df + 0.01);
                        }
                        iMaxRis = (int)i;
                    }
                }
            }
			return iMaxRis;
		}
		#region GetAverage(string param)
		/// <summary>
		/// Refines a peak around the fractional bin Freq·len/df. It runs goertzel at bin offsets
		/// from −0.49 up to about +0.51 in 0.1 steps, limited to below len/2 and to dF1..dF2, and
		/// returns the largest value divided by √2. It returns double.MinValue for a null or empty
		/// array or when the run stops, and it logs the winning frequency in kHz.
		/// </summary>
		private double CorrectMax(double Freq, double[] arrIn, int len)
		{
		    double df = 50000000.0 / iCountDiv;
		    double iMaxRis = double.MinValue;

		    if (arrIn is null || arrIn.Length == 0)
		    {
		        return double.MinValue;
		    }

		    // len is cut to the array length, so the bin arithmetic and goertzel work on at most
		    // the samples that exist.
		    if (len > arrIn.Length) len = arrIn.Length;

		    // Поиск mfghjcfq
		    double fOld = 0d;
		    double iMaxFreq = Freq * len / df;
		    // len / 2 is integer division, so probes stay below half the sample count. Example:
		    // len = 100001 bounds the bin at 50000.
		    for (double ffd = iMaxFreq - 0.49; ffd < iMaxFreq + 0.51 && ffd < (len / 2); ffd += 0.1)
		    {
		        if (!boStart_Stop)
		        {
		            return double.MinValue;
		        }

		        // Converts a fractional bin back to Hz. With df = 6,250,000 and len = 100000, ffd
		        // = 29.5 gives 1843.75 Hz.
		        double f2 = df * ffd / len;
		        // Probe frequencies only grow, so one beyond dF2 ends the loop. Ones below dF1 are
		        // skipped while the loop keeps climbing.
		        if (f2 > dF2) break;
		        if (f2 < dF1) continue;
		        double A1;
		        A1 = goertzel(df, f2, arrIn, len) / 1.4142135623730951;
		        if (A1 > iMaxRis)
		        {
		            iMaxRis = A1;
		            fOld = f2;
		        }
		    }
		    string sst = string.Format("макс  стал {0:0.000} на частоте {1:0.000} кГц", iMaxRis, fOld / 1000);
		    Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(10001, 1, sst); }));
		    return iMaxRis;
        }
		/// <summary>
		/// Same sub-bin search on arr2, but in 0.01 steps, about a hundred goertzel runs around bin
		/// iMaxReal. If the best value times 1000 exceeds the plotted Y at point iNextMax, that
		/// point is raised to it and keeps its X. The ×1000 matches how the sweep inserted points.
		/// ReceiveMsg calls this inside a try block, so any exception is only written to the
		/// console.
		/// </summary>
		private void CorrectMax(int iNextMax, int iMaxReal)
		{

			double df = 50000000.0 / iCountDiv;
			// Поиск максимума
		    int iMaxFreq = iMaxReal;
			double iMaxRis = double.MinValue;
			double fOld = 0;
		    // Example: iMaxReal = 29 probes bins 28.51 up to 29.50, which with df = 6,250,000 and
		    // 100000 samples spans about 1781.9 to 1843.8 Hz.
		    for (double ffd = iMaxFreq - 0.49; ffd < iMaxFreq + 0.51 && ffd < (arr2.Length / 2); ffd += 0.01)
		    {
		        if (!boStart_Stop)
		        {
		            return;
		        }

		        double f2 = df * ffd / arr2.Length;
		        if (f2 > dF2) break;
		        if (f2 < dF1) continue;
		        double A1;
		        A1 = goertzel(df, f2, arr2, arr2.Length) / 1.4142135623730951;
		        if (A1 > iMaxRis)
		        {
		            iMaxRis = A1;
		            fOld = f2;
		        }
		    }
		    // The point is only ever raised, never lowered, so repeating the refinement cannot
		    // shrink a peak already on the graph.
		    if (((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points[iNextMax].Y < iMaxRis * 1000.0)
		    {
		        ((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points[iNextMax] = new DataPoint(((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points[iNextMax].X, iMaxRis * 1000.0);
		        // Вывод
		        string sst = string.Format("макс  стал {0:0.000} на частоте {1:0.000} кГц", iMaxRis, fOld / 1000);
		        Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(10001, 1, sst); }));
        }
	}
        #endregion
        #region ReceiveMsg(long message, long command = 0, Object oParam1 = null, Object oParam2 = null, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        /// <summary>
        /// The base class sees every message first; nothing more happens unless boE is set. Three
        /// sources follow: message 121 from ADC 1, where command 50 asks for data and command 905
        /// delivers it; message 100000 command 105, which drives the iStep sequence; and message
        /// 190 command 44, which carries the digital inputs. Work on controls or the graph goes
        /// through Dispatcher.Invoke, so it runs on the window's thread whichever thread delivers
        /// the message.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, Object oParam1 = null, Object oParam2 = null, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE) return;

            switch (message)
            {
                #region  АЦП 1
                case 121:


                    // Command 50 is answered with a data request, message 20 command 49, sent
                    // synchronously through the dispatcher. The samples then arrive as command
                    // 905.
                    if (command == 50) //
                    {
                        // запрашиваем Данные

                        if (boE)
                            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                        "УПКЦ ПРМ сh16 помехи  запрос данных с оссцил")));
                        Dispatcher.Invoke(new Action(() =>
                        {
                        base.SendMsg(20,49);
                        }));
                    }
                    else if (command == 905)
                    {
                        if (!boE) return;
                        // _boStart_ is cleared between runs and while an operator prompt is open,
                        // so a capture arriving then is dropped.
                        if (_boStart_)
                        {
                            // Принимаем Данные
                            if (oParam1 != null)
                            {
                                if (boE)
                                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                                                "УПКЦ ПРМ сh16 помехи  данные с оссцил получены")));
                                // The cast below requires the payload to be a double[]; the
                                // type-code test only rules out primitive types and strings.
                                if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    double[] Arr = (double[])oParam1;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        int real = 0;

                                        real = 0;
                                        // real ends at the index of the first sample whose
                                        // magnitude exceeds 5000, or at Arr.Length if none does.
                                        // Every later step uses only the samples before it.
                                        // Example: [0.1, −0.2, 6000, 0.3] gives real = 2.
                                        for (; real < Arr.Length; real++)
                                        {
                                            double d = Arr[real];
                                            if (!boStart_Stop) return;
                                            if (Math.Abs(d) > 5000) break;
                                        }

                                        // df acts as the sample rate in every goertzel call and
                                        // bin conversion here; with iCountDiv = 8 it is 6,250,000.
                                        double df = 50000000.0 / iCountDiv;
                                        double f , fn;
                                        // The sweep starts at Fн, and fn is the midpoint of
                                        // Fн..Fв, which the loop makes sure to evaluate exactly
                                        // once.
                                        f =  Fн;
                                        fn = (Fн+Fв)/2.0;
                                        // The sweep step is fixed at 20 Hz, the same step Do adds
                                        // to dFtek. dF1 and dF2 are narrowed to Fн and Fв, so the
                                        // later CorrectMax calls stay inside the band.
                                        dStepF = 20.0;
                                        dF1 = Fн;
                                        dF2 = Fв;


                                        while (f < Fв)
                                        {
                                            
                                            // When this step crosses the midpoint, fn replaces f.
                                            // Example: Fн = 300 and Fв = 3400 give fn = 1850; at f
                                            // = 1860, 1860 − 20 = 1840 < 1850, so 1850 is
                                            // evaluated instead, and the next step goes on at
                                            // 1880.
                                            if ((f >= fn) && (f-dStepF < fn))
                                            {
                                                dFtek = fn;
                                            }
                                            else
                                            {
                                                
                                                dFtek = f;
                                            }
                                            
                                            double dummy;
                                            // goertzel over the first real samples at dFtek,
                                            // divided by √2; Garm1 keeps the same value.
                                            Garm1 = dummy = goertzel(df, dFtek, Arr, real) / 1.4142135623730951;
                                            dIzm_In = dummy;
                                            if (!boStart_Stop) return;
                                            // Stored ×1000 on graph 1. FindMaxAmpl and CorrectMax
                                            // later read and rewrite these points on the same
                                            // scale, and the final report divides by 1000 again.
                                            oxypGraph_AFC.InsertPointToGraph(1, dFtek, dIzm_In * 1000, 10);
                                            if (!boStart_Stop) return;
                                            if (!boE) return;

                                            // The midpoint reading goes to Param6 in dB and to
                                            // Param10 as the raw amplitude.
                                            if ((f >= fn) && (f-dStepF < fn))
                                            {
                                                dIzm_Zatuch = 10*Math.Log10(1000* dIzm_In*dIzm_In / 75);
                                                Param6 = dIzm_Zatuch.ToString();
                                                Param10 = dIzm_In.ToString();
                                            }
                                            // Pmax starts at double.MinValue in onStart, so the
                                            // first point always becomes the running maximum.
                                            // Param7/8/9 hold its frequency, dB value and
                                            // amplitude until the refined maximum overwrites them.
                                            if (Pmax < dIzm_In)
                                            {
                                                Pmax = dIzm_In;
                                                dIzm_Zatuch = 10*Math.Log10(1000* dIzm_In*dIzm_In / 75);
                                                Param8 = dIzm_Zatuch.ToString();
                                                Param7 = dFtek.ToString();
                                                Param9 = dIzm_In.ToString();
                                            }
                                            // Refreshing startTime_ on every step keeps Do's
                                            // 20-second timeout from re-arming another capture
                                            // while this sweep is still running.
                                            startTime_ = DateTime.Now;
                                            f += dStepF;
                                        }
                                        startTime_ = DateTime.Now;
                                        // Плохой способ но выхода не одля
                                        arr2 = new double[real < Arr.Length ? real : Arr.Length];
                                        Array.Copy(Arr, arr2, arr2.Length);

                                        // Корректируем положение максимума
                                        // Поиск
                                        int[] iArr = new int[5];
                                        // iArr collects graph indexes already refined, so each
                                        // FindMaxAmpl call returns a different peak; int.MinValue
                                        // marks an empty slot. At most five peaks are refined,
                                        // fewer if FindMaxAmpl returns −1 or the run stops.
                                        int[] iArReal = new int[5];
                                        for (int i = 0; i < iArr.Length; i++) iArr[i] = int.MinValue;
                                        
                                        for (int zi = 0; zi < iArr.Length; zi++)
                                        {
                                            if (!boStart_Stop) break;

                                            
                                            int iReal = -1;
                                            double FreqMax = double.MinValue;
                                            int iNextMax = FindMaxAmpl(iArr, out iReal, out FreqMax);
                                            if (iNextMax < 0) break;
                                            iArr[zi] = iNextMax;
                                            iArReal[zi] =iReal;
                                            try
                                            {
                                                double df1 = FreqMax * arr2.Length / df;
                                                CorrectMax(iNextMax, iReal);
                                            }
                                            catch (Exception exception)
                                            {
                                                System.Console.WriteLine(exception);
                                            }
                                        }
                                        // Максимальная амплитуда ищем
                                        iArr = new int[5];
                                        // A fresh exclusion list lets FindMaxAmpl return the
                                        // overall highest point after refinement, which may differ
                                        // from the first raw maximum.
                                        for (int i = 0; i < iArr.Length; i++) iArr[i] = int.MinValue;
                                        int iReal1 = -1;
                                        double FreqMax1 = double.MinValue;
                                        int iNextMax1 = FindMaxAmpl(iArr, out iReal1, out FreqMax1);

                                        if ((oxypGraph_AFC is not null) && (oxypGraph_AFC.mm is not null) && (oxypGraph_AFC.mm.Model is not null) && (oxypGraph_AFC.mm.Model.Series is not null) && (oxypGraph_AFC.mm.Model.Series.Count > 0) && (iNextMax1 >= 0) && ((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points.Count > iNextMax1)
						{
							double d = ((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points[iNextMax1].Y / 1000.0;
							double f2 = ((LineSeries)oxypGraph_AFC.mm.Model.Series[0]).Points[iNextMax1].X;
							string st7 = string.Format("макс  помеха {0:0.000} на частоте {1:0.000} кГц", d, f2 / 1000);
							// Same dB formula as in the sweep, applied to the refined amplitude d,
							// which is Y divided by 1000 because graph points are stored ×1000.
							double Return = 10*Math.Log10(1000* d*d / 75);
							Param8 = Return.ToString();
							Param7 = f2.ToString();
                                            Param9 = d.ToString();
                                            base.SendMsg(10001, 1, st7);
                                        }

										// Auto-scaling happens only when none of the four manual
										// axis limits is enabled; otherwise the stored limits are
										// applied.
										if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
										{
											oxypGraph_AFC.onAutoScale(null, null);
											oxypGraph_AFC.oxypGraph.RefreshPlot(true);
										}
										else
											oxypGraph_AFC.Set_AXES_MinMax();

                                        // Ends the run. The ready flags are cleared, boStop lets
                                        // the Do loop exit, and onStart toggles to the stopped
                                        // state only if the run is still marked active, so a stop
                                        // made during processing is not undone.
                                        boReadySend_Gen = false;
                                        boReadyRead_Ampl = false;

                                        boStop = true;
                                        if (boStart_Stop) onStart(null, null);

                                    }));
                                }
                            }
                        }
                    }
                    break;
                #endregion
                #region 100000 (InsertData): // Обработка и вывод данных
                case 100000: //
                    #region Татухание
                    // Command 105 drives the iStep sequence only when a reading is outstanding
                    // (boReadyRead_Ampl) and both boIzmIn flags are set. Every path through it
                    // ends by clearing those flags and setting boReadySend_Gen, so Do sends the
                    // next request.
                    if (command == 105)
                    {
                        if (boReadyRead_Ampl && boIzmIn1 && boIzmIn2)
                        {
                            // After step 4, two of every three readings are skipped. iCount1 goes
                            // 0→1→2 with a re-arm each time, and the third reading is processed
                            // and resets it to 0.
                            if (iCount1 < 2 && iStep > 4)
                            {
                                iCount1++;
                                boReadyRead_Ampl = false;
                                ui32_MultGet++;

                                boIzmIn1 = boIzmIn2 = false;

                                boReadySend_Gen = true;
                                return;
                            }
                            iCount1 = 0;

                            Dispatcher.Invoke(new Action(() =>
                            {
                                // From step 7 on, dIzm_Zatuch is recomputed as a voltage ratio in
                                // dB once dUчувст has been measured. Example: dIzm_Out = 0.5 and
                                // dUчувст = 0.05 give 20·log10(10) = 20.
                                if ((iStep >= 7) && (dUчувст > double.MinValue / 2))
                                {
                                    dIzm_Zatuch = 20*Math.Log10(dIzm_Out / proc.CheckZero(dUчувст, .000001));
                                }
                                #region формирование комментария
                                string str =
                                string.Format("на график  затух = {0} дБ, Uизм {2} В, Uвыд = {3} / Uвч {5} В, Uчувст {6}, шаг {4}",
                                    dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUчувст);
                                #endregion
                                base.SendMsg(10001, 1, str);


                                string st;
                                // A return inside this lambda leaves only the lambda. The
                                // auto-scale at its end is skipped, but the flag reset after
                                // Dispatcher.Invoke still runs for every step.
                                switch (iStep)
                                {
                                    #region Step 1
                                    case 1:
                                        // Here step 1 waits for three readings before comparing D1
                                        // with its expected state. The message-190 handler waits
                                        // for five, and both share iCount.
                                        if (iCount < 3)
                                        {
                                            iCount++;
                                            return;
                                        }
                                        // D1 already at D1_e means the start condition is not met;
                                        // onStart then stops the run.
                                        if (D1 == D1_e)
                                        {
                                            MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!",
                                                 MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000, false);
                                            boReadySend_Gen = false;
                                            boReadyRead_Ampl = false;
                                            onStart(null, null);
                                            return;
                                        }

                                        iStep = 2;
                                        break;
                                    #endregion
                                    #region Step 2
                                    // Steps 2–4 find the D1 switching points. Step 2 raises dUout
                                    // by UstepK until D1 reaches D1_e, step 3 lowers it by UstepM
                                    // until D1 is back at D1_b, and step 4 raises it by UstepM
                                    // until D1_e again. At that point dIzm_In is stored as dUчувст
                                    // and reported in Param3.
                                    case 2:
                                        // Последовательно будем увеличивать выходное напряжение
                                        if (D1 == D1_e)
                                        {
                                            // The early return leaves dUout unchanged, so the next
                                            // reading of the new step is taken at the same output
                                            // level.
                                            iStep++;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            return;
                                        }

                                        Ustep = UstepK; // Шаг для поиска U1
                                        dUout += Ustep;
                                        break;
                                    #endregion
                                    #region Step 3
                                    case 3:
                                        if (D1 == D1_b)
                                        {
                                            iStep++;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            return;
                                        }

                                        Ustep = -UstepM;
                                        dUout += Ustep;
                                        break;
                                    #endregion
                                    #region Step 4
                                    case 4:
                                        if (D1 == D1_e)
                                        {
                                            // _boStart_ is cleared around each prompt, so Do idles
                                            // and incoming captures are ignored until the operator
                                            // confirms. Then the next step is armed with
                                            // boReadySend_Gen.
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                dUвых = dUout;
                                                dUвых = dUчувст = dIzm_In;
                                                Param3 = dUчувст.ToString();
                                                _boStart_ = false;
                                                MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля",
                                                                    "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                    MessageBoxResult.OK, 100000, false);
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
                                    #endregion
                                    #region Step 5
                                    // Steps 5 and 6 each store one reference reading, first dUувч
                                    // and then dUпч, and prompt for the next connection point.
                                    // They advance without any condition.
                                    case 5:
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            dUувч = dIzm_In;
                                            Param1 = dIzm_In.ToString();
                                            _boStart_ = false;
                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля",
                                                                "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                MessageBoxResult.OK, 100000, false);
                                            iStep = 6;
                                            _boStart_ = true;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }));

                                        return;
                                    #endregion
                                    #region Step 6
                                    case 6:
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            iCountN = 0;
                                            dUпч = dIzm_In;
                                            Param2 = dIzm_In.ToString();
                                            _boStart_ = false;
                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля",
                                                                "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                MessageBoxResult.OK, 100000, false);

                                            // Step 7 begins with a larger step (2.5 × UstepM) and
                                            // boFirst set, so its first pass can move dUout down
                                            // quickly.
                                            Ustep = UstepM * 2.5;
                                            iStep++;
                                            boFirst = true;
                                            _boStart_ = true;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }));

                                        return;
                                    #endregion
                                    #region Step 7
                                    // Step 7 brackets threshold N[iCountN] (3, 6, 10, 14 or 20
                                    // dB). Below it, boFirst is cleared and dUout rises by UstepK.
                                    // Above it on the first pass, dUout falls by the large step
                                    // and is set to 0 once it drops below −UstepM. Above it on a
                                    // later pass, the level steps back once and step 8 begins.
                                    case 7:
                                        if (dIzm_Zatuch > N[iCountN])
                                        {
                                            if (boFirst)
                                            {
                                                dUout -= Ustep;
                                                if (dUout < -UstepM)
                                                    dUout = 0;
                                            }
                                            else
                                            {
                                                boFirst = false;
                                                iStep++;
                                                dUout -= Ustep;

                                                boReadySend_Gen = true;
                                                boReadyRead_Ampl = false;
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            boFirst = false;
                                            Ustep = UstepK;
                                            dUout += Ustep;
                                        }

                                        break;
                                    #endregion
                                    #region Step 8
                                    // Step 8 raises dUout by UstepM until the ratio exceeds the
                                    // threshold again, then asks for the УВЧ connection and moves
                                    // on to step 9.
                                    case 8:
                                        if (dIzm_Zatuch > N[iCountN])
                                        {
                                            _boStart_ = false;
                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля",
                                                                "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                MessageBoxResult.OK, 100000, false);
                                            _boStart_ = true;
                                            iStep++;

                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                            return;
                                        }
                                        Ustep = UstepM;
                                        dUout += Ustep;
                                        break;
                                    #endregion
                                    #region Step 9
                                    // Steps 9 and 10 record one point each per threshold, both
                                    // plotted at X = N[iCountN]. The dB ratio of the reading to
                                    // dUувч goes to graph 1 and Param10–14; the ratio to dUпч goes
                                    // to graph 2 and Param15–19. Example: dIzm_In = 0.01 with
                                    // dUувч = 0.1 gives 20·log10(0.1) = −20 dB.
                                    case 9:
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            double f = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUувч, 0.000001));
                                            oxypGraph_AFC.AddPointToGraph(1, N[iCountN], f);

                                            #region оформление коментария
                                            switch (iCountN)
                                            {
                                                case 0:
                                                    Param10 = f.ToString();
                                                    break;
                                                case 1:
                                                    Param11 = f.ToString();
                                                    break;
                                                case 2:
                                                    Param12 = f.ToString();
                                                    break;
                                                case 3:
                                                    Param13 = f.ToString();
                                                    break;
                                                case 4:
                                                    Param14 = f.ToString();
                                                    break;
                                            }
                                            #endregion
                                            st =
                        string.Format(
                            "-на график  затух увч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uувч {6} шаг {4}",
                            f, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                                            base.SendMsg(10001, 1, st);

                                            _boStart_ = false;
                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля",
                                                                "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                MessageBoxResult.OK, 100000, false);
                                            iStep++;
                                            _boStart_ = true;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }));
                                        return;
                                    #endregion
                                    #region Step 10
                                    case 10:
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            double f = 20 * Math.Log10(dIzm_In / proc.CheckZero(dUпч, 0.000001));
                                            oxypGraph_AFC.AddPointToGraph(2, N[iCountN], f);

                                            #region оформелеине комментария
                                            switch (iCountN)
                                            {
                                                case 0:
                                                    Param15 = f.ToString();
                                                    break;
                                                case 1:
                                                    Param16 = f.ToString();
                                                    break;
                                                case 2:
                                                    Param17 = f.ToString();
                                                    break;
                                                case 3:
                                                    Param18 = f.ToString();
                                                    break;
                                                case 4:
                                                    Param19 = f.ToString();
                                                    break;
                                            }
                                            #endregion
                                            st =
                                                string.Format(
      "-на график  затух пч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uпч {6} шаг {4}",
                        f, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out, dUувч);

                                            base.SendMsg(10001, 1, st);
                                            // Следующая итерация
                                            if (iCountN >= 4)
                                            {
                                                _boStart_ = false;
                                                iStep++;
                                                boReadySend_Gen = false;
                                                boReadyRead_Ampl = false;

                                                onStart(null, null);
                                                return;
                                            }
                                            // iCountN advances only here. The iCountN >= 4 branch
                                            // above ends the run through onStart first, so
                                            // N[iCountN] never indexes past its five entries.
                                            iCountN++;

                                            _boStart_ = false;
                                            MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля",
                                                                "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                MessageBoxResult.OK, 100000, false);
                                            iStep = 7;
                                            _boStart_ = true;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }));
                                        return;
                                        #endregion
                                }

                                // Reached only by the steps that break out of the switch instead
                                // of returning from the lambda.
                                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                {
                                    oxypGraph_AFC.onAutoScale(null, null);
                                    oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                                }
                                else
                                    oxypGraph_AFC.Set_AXES_MinMax();
                            }));
                            // Запрещаем запросы
                            boReadyRead_Ampl = false;
                            ui32_MultGet++;

                            boIzmIn1 = boIzmIn2 = false;

                            boReadySend_Gen = true;
                        }
                    }
                    #endregion
                    break;
                #endregion
                #region Состояние входных ключей
                // The input state arrives as one byte: bit 1 goes to D1 and bit 2 to D2 through
                // proc.GetBit. It is only handled before step 7. A payload that is not a byte
                // leaves byBuf at 0, and both inputs are decoded from that.
                case 190:
                    if (command == 44 && oParam1 != null && iStep < 7)
                    {
                        byte byBuf = 0;
                        if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                            byBuf = (byte)oParam1;
                        D1 = (byte)proc.GetBit(byBuf, 1);
                        D2 = (byte)proc.GetBit(byBuf, 2);
                        if ((boStart_Stop))
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // Check boxes change only while running. The repeated boStart_Stop
                                // test skips the update if a stop happened before the dispatcher
                                // ran this code.
                                if (boStart_Stop)
                                    inD1.IsChecked = D1 == 1;
                                if (boStart_Stop)
                                    inD2.IsChecked = D2 == 1;
                                switch (iStep)
                                {
                                    #region Step 1
                                    case 1:
                                        // Same step-1 test as in the 100000 handler but after five
                                        // readings. Whichever handler gets there first moves the
                                        // sequence to step 2.
                                        if (iCount < 5)
                                        {
                                            iCount++;
                                            return;
                                        }
                                        if (D1 == D1_e)
                                        {
                                            MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!",
                                                 MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000, false);
                                            boReadySend_Gen = false;
                                            boReadyRead_Ampl = false;
                                            onStart(null, null);
                                            return;
                                        }

                                        iStep = 2;
                                        break;
                                        #endregion
                                }
                            }));
                        }
                    }
                    break;
                #endregion
            }
        }

        #endregion

        #region Set_TextGraph(int iNumGraph, string stTitle = "")
        /// <summary>
        /// Вывод заголовка выбранного графика
        /// </summary>
        /// <param name="iNumGraph">Индекс выбранного графика</param>
        /// <param name="stTitle">Заголовок графика</param>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // iNumGraph is 1-based: graph n is series n−1. Every other series gets an empty title,
            // which is how OnAnnotation and _3dB_Click find the active curve. Returns −1 when
            // graph n does not exist and 0 otherwise; an empty title is replaced by "Z текущий".
            if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
            {

                if ( (stTitle == string.Empty) || (stTitle == ""))
                    stTitle = "Z текущий";


                if (oxypGraph_AFC.AssertGraphSeries())
                {
                    for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_AFC.AssertGraph(i))
                        {
                            ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (iNumGraph - 1 == i ? stTitle : string.Empty);
                        }
                    }
                }
                return 0;
            }
            return -1;
        }
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Clears the points of every graph and resets the axes without starting a measurement;
        /// startTime_GetRMS records when this happened.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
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
        /// Toggles between running and stopped. boStart_Stop flips first, the controls that must
        /// not change during a run are disabled, and the base class gets 901 (start) or 902 (stop)
        /// for NumProverka. Each failed start path calls onStart again, which flips the flag back
        /// and runs the stop branch, so callers need no cleanup of their own.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            base.SendMsg(10016, boStart_Stop ? 901 : 902, NumProverka);
            btnOk.IsEnabled = btnCancel.IsEnabled = нач_условия1.IsEnabled = tbFprm.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            gr_Fb.IsEnabled = gr_Fe.IsEnabled = cbfнес.IsEnabled = !boStart_Stop;
            LoadGraphFromFile.IsEnabled = !boStart_Stop;
            SaveGraphToFile.IsEnabled = !boStart_Stop;

            if (boStart_Stop)
            {
                // CheckFreqs comes from the base class; a false result undoes the toggle at once,
                // before any device command is sent.
                if (!CheckFreqs())
                {
                    onStart(null, null);
                    return;
                }
                SetParamRetom(null);
                Pmax = double.MinValue;
                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = double.MinValue;
                StopAutoVGen = true;

                // Each run starts the generator level at 2.0, and the running maximum and
                // reference levels are reset just above.
                dUout = 2.0;

                iCount = 0;
                zatFpr = zatuch = double.MinValue;
                SetNorma();
                Set_F(true);
                // Fн or Fв being NaN stops the run with a message before any graph or thread work
                // is done.
                if (proc.isNAN(Fн) || proc.isNAN(Fв))
                {
                    iStep = 0;
                    _boStart_ = false;
                    boStop = true;
                    boReadySend_Gen = false;
                    boReadyRead_Ampl = false;
                    MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                    Dispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                             "упкц прм  помехи в канале не заданы данные для проверки")));
                    onStart(null, null);
                    return;
                }

                ___Button___Старт_.Content = "Стоп";
                // With cb3Graph true only graphs 1 and 2 are cleared; otherwise all graphs are.
                // Either way graph 1 ends as the active, titled graph.
                if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
                    bNumberActiveGraph = 1;
                else bNumberActiveGraph++;
                if (cb3Graph)
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsGraph(1);
                    oxypGraph_AFC.ClearPointsGraph(2);
                    SetTitleActiveGraph(bNumberActiveGraph, "помехи");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    oxypGraph_AFC.ClearPointsAllGraph();
                    SetTitleActiveGraph(1, "помехи");
                }

                // Both axes are set to 0..1 before auto-scaling; the Count > 1 test guards the
                // Axes[1] access.
                if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
                {
                    {
                        oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
                        oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
                        oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;
                        oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;
                    }
                }
                ___AutoMashtab__Click(null, null);
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                dFtek = Fн;
                Param3 = Param4 = Param5 = Param6 = Param7 = Param8 = Param9 = Param10 = "не изм.";
                dIzm_Zatuch = dIzm_Out = dIzm_In = double.MinValue;

                boStop = false;
                byCount = 0;
                // Do runs on its own thread. The loop below polls Thread.IsAlive for up to 5 s
                // without sleeping and gives up with a warning after that.
                Thread = new Thread(Do);

                Thread.Start();
                // Проверка правильного запуска Опроса
                double dSec = 5.0;
                DateTime t_old = DateTime.Now;
                while (Thread.IsAlive == false)
                {
                    TimeSpan t_test = DateTime.Now - t_old;
                    if ((t_test.TotalMilliseconds / 1000) > dSec)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек." +
                                        "\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                // Flags and counters are zeroed before the operator prompt, so Do stays idle while
                // the box is open (_boStart_ false). Cancel goes through onStart to stop again.
                if (Thread.IsAlive ==true)
                {
                    _boStart_ = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;
                    Dispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                             "УПКЦ ПРМ сh16 помехи  СТАРТ ")));

                    if (MessageBox.Show("Выключите дальний передатчик УПК-Ц с противоположного конца линии",
                        "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk,
                        MessageBoxResult.OK) == MessageBoxResult.Cancel)
                    {
                        _boStart_ = false;
                        boStop = true;
                        boReadySend_Gen = false;
                        boReadyRead_Ampl = false;
                        onStart(null, null);
                        return;
                    }

                    // StartOscilADC1 arms the ADC before _boStart_ becomes true. Do sends its
                    // first single-shot request once _boStart_ is true and 1.5 s have passed since
                    // Do started.
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    boReadyRead_Ampl = true;

                    // Запуск теста
                    StartOscilADC1();

                    StopAutoVGen = false;

                    _boStart_ = true;

                    Dispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                                                "УПКЦ ПРМ сh16 помехи ЧХ  начинаем ")));
                    iStep2 = 0;
                    // iStep = 1 starts the digital-input check in ReceiveMsg, and iStep2 = 0 makes
                    // Do step dFtek by 20 Hz.
                    iStep = 1;
                }
                else
                {
                    iStep = iStep2 = 0;
                    _boStart_ = false;
                    boStop = true;
                    Dispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                             "УПКЦ ПРМ сh16 помехи ЧХ  опрос не запустился")));
                    onStart(null, null);
                }

            }
            else
            {
                // Clears the measured values and stops the Do thread. It then turns off automatic
                // input reporting and stops input 1 and the ADC. Last it restores the check-box
                // state chosen by bSost, with state 1 for any unknown value, and auto-scales the
                // graph.
                Dispatcher.BeginInvoke(new System.Action(() => base.SendMsg(10001, 1,
                                    "УПКЦ ПРМ сh16 помехи  стоп"))); 
                
                dIzm_Zatuch = dIzm_Out = dIzm_In = dUout = dFtek = double.MinValue;
                ___Button___Старт_.Content = "Старт";
                iStep = iStep2 = 0;
                
                boStop = true;

                RequestStopThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();

                StopOscilADC1();


                boReadyRead_Ampl = false;
                _boStart_ = false;
                boStop = true;

                RequestStopThread();
                switch (bSost)
                {
                    case 1:
                        rb_сост1_Checked(null, null);
                        break;
                    case 2:
                        rb_сост2_Checked(null, null);
                        break;
                    case 3:
                        rb_сост3_Checked(null, null);
                        break;
                    default:
                        rb_сост1_Checked(null, null);
                        break;
                }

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

        #endregion

        #region Do
        /// <summary>
        /// Запрос текущего состояния СИ
        /// </summary>
        public void Do()
        {
            // Loops on the worker thread until boStop is set. It idles while _boStart_ is false.
            // Otherwise it sends the first capture request after dOZT (1.5 s), then waits for
            // boReadySend_Gen and sends each next request with dFtek moved on. After the first
            // request, dOZTZetom (20 s) without a refresh of startTime_ re-arms the send flag, so
            // the loop continues even if no handler re-arms it.
            double dOZTZetom = 20;
            
            startTime_ = DateTime.Now;
            double dOZT = 1.5;
            boFirstPoint = true;
            while (boStop == false )
            {
                // Если отключились, спим
                if (_boStart_ == false)
                {
                    proc_func_const.proc.ThreadSleep(20, 50);
                    proc_func_const.proc.DoEvents();
                }
                else
                {
                    TimeSpan t = (DateTime.Now - startTime_);
                    // Определим интервал
                    if ((t.TotalMilliseconds / 1000) > dOZTZetom && (boFirstPoint ==false))
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }

                    // The first request is sent only once: boFirstPoint is cleared both inside and
                    // after the dispatcher call.
                    if (boFirstPoint && ((t.TotalMilliseconds / 1000) > dOZT))
                    {
                        boFirstPoint = false;
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            boReadySend_Gen = false;
                            base.SendMsg(10001, 1,
                                string.Format("запрос на накопление данных оссцил F={0} Гц", dFtek));

                            // Запуск теста
                            ShotOscilADC1();
                            ui32_GenSend++; ui32_MultSendGet++;

                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }));
                        boFirstPoint = false;
                    }
                    else
                    {
                        // Если Passa нет, то запрашиваем Passa
                        if (boReadySend_Gen == false)
                        {
                            // No send is due, so the thread sleeps between polls.
                            proc_func_const.proc.ThreadSleep(40, 50);
                        }
                        else if (boReadyRead_Ampl == false)
                        {
                            // A send is due and no reading is outstanding. On the UI thread this
                            // advances iStep, picks the next dFtek and requests another capture.
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                // iStep rises here on every request once it is above 0, in
                                // addition to the changes ReceiveMsg makes.
                                if (iStep > 0)
                                    iStep++;

                                bool brr = false;
                                double fNewFreq = double.NaN;
                                // With iStep2 above 0, the next frequency is parsed from
                                // Param10..Param18 according to iStep2 (1..9), and an unparsable
                                // or NaN entry stops the run. Otherwise dFtek moves up by 20 Hz.
                                if (iStep2 > 0)
                                {
                                    switch (iStep2)
                                    {
                                        case 1:
                                            brr = GetFreq(Param10, out fNewFreq);
                                            break;
                                        case 2:
                                            brr = GetFreq(Param11, out fNewFreq);
                                            break;
                                        case 3:
                                            brr = GetFreq(Param12, out fNewFreq);
                                            break;
                                        case 4:
                                            brr = GetFreq(Param13, out fNewFreq);
                                            break;
                                        case 5:
                                            brr = GetFreq(Param14, out fNewFreq);
                                            break;
                                        case 6:
                                            brr = GetFreq(Param15, out fNewFreq);
                                            break;
                                        case 7:
                                            brr = GetFreq(Param16, out fNewFreq);
                                            break;
                                        case 8:
                                            brr = GetFreq(Param17, out fNewFreq);
                                            break;
                                        case 9:
                                            brr = GetFreq(Param18, out fNewFreq);
                                            break;
                                        case 0:
                                            break;

                                    }
                                    if (brr)
                                    {
                                        dFtek = fNewFreq;
                                    }
                                    else
                                    {
                                        onStart(null, null);
                                        boStop = true;
                                        return;
                                    }
                                }
                                else
                                    dFtek += 20;
                                boReadySend_Gen = false;

                                // Leaving the generator range Fmin..Fmax, or passing Fв in 20 Hz
                                // mode, stops the run. In iStep2 mode the run also stops once
                                // iStep2 exceeds iStepMax (7).
                                if ((dFtek > Fmax) || (dFtek < Fmin))
                                {
                                    onStart(null, null);
                                    boStop = true;
                                    return;
                                }

                                if (iStep2 == 0)
                                {
                                    if (dFtek > Fв)
                                    {
                                        onStart(null, null);
                                        boStop = true;
                                        return;

                                    }
                                }
                                else
                                {
                                    if ((dFtek > Fmax) || (dFtek < Fmin) || (iStep2 > iStepMax))
                                    {
                                        onStart(null, null);
                                        boStop = true;
                                        return;
                                    }
                                    iStep2++;
                                }
                                boReadySend_Gen = false;
                                base.SendMsg(10001, 1,
                                    string.Format("запрос на накопление данных оссцил F={0} Гц ", dFtek));

                                // Запуск теста
                                ShotOscilADC1();
                                // The counters track requests sent. boReadyRead_Ampl marks a
                                // reading as outstanding until a handler clears it, and startTime_
                                // restarts the 20-second timeout.
                                ui32_GenSend++; ui32_MultSendGet++;

                                boReadyRead_Ampl = true;
                                startTime_ = DateTime.Now;
                            }));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Parses param with proc.DoubleTryParse and NumberStyles.Number. A null value, text that
        /// is not a number such as "не изм.", or NaN gives false with freq = NaN, and Do stops the
        /// run on false.
        /// </summary>
        bool GetFreq(string param, out double freq)
        {
            if (param != null && proc.DoubleTryParse(param, out double d, NumberStyles.Number))
            {
                if (double.IsNaN(d))
                {
                    freq = double.NaN;
                    return false;
                }

                freq = d;
                return true;
            }
            freq = double.NaN;
            return false;
        }
        #endregion

        #region RequestStopThread()
        /// <summary>
        /// Запрос на прекращение работы потока опроса
        /// </summary>
        protected void RequestStopThread()
        {
            // Sets boStop so Do's loop ends, waits up to 100 ms for the thread, then calls Abort
            // and drops the reference. A second call finds Thread null and only sets boStop.
            boStop = true;
            if (Thread != null)
            {

                Thread.Join(100);
                Thread.Abort();

            }
            Thread = null;
        }
        #endregion

        #region RequestStopAllThread() переопределенный
        /// <summary>
        /// A stop-all request from the base class ends this window's polling thread the same way as
        /// a local stop.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }
        #endregion

        #region SavePicture()
        /// <summary>
        /// Renders the graph as a 735×377 PNG in a fixed subfolder of the temp directory and stores
        /// its bytes as Base64 in ParamGraph1. Up to ten GUID names are tried until one does not
        /// exist yet. ParamGraph1 is cleared first, so any render or read failure leaves it empty.
        /// </summary>
        public override void SavePicture()
        {
            try
            {
                ParamGraph1 = string.Empty;
                var i = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
                proc.CheckCreateDirectory(i);
                for (int j = 0; j < 10; j++)
                {
                    string k = Path.ChangeExtension(i + Guid.NewGuid().ToString(), "png");
                    if (!File.Exists(k))
                    {
                        oxypGraph_AFC.oxypGraph.SaveBitmap(k, 735, 377);
                        if (!File.Exists(k)) return;
                        string re = string.Empty; ; byte[] inArray;
                        FileStream fs;
                        try
                        {
                            fs = new FileStream(k, FileMode.Open, FileAccess.Read);
                            inArray = new byte[fs.Length];
                            fs.Read(inArray, 0, (int)fs.Length);
                            fs.Close();
                        }
                        catch (Exception exxx)
                        {
                            Console.WriteLine("{0}", exxx.Message);
                            return;
                        }
                        if (inArray.Length == 0)
                            return;
                        try
                        {
                            // Base64 over the whole file is the text form ParamGraph1 carries; an
                            // empty file returns earlier and leaves ParamGraph1 empty.
                            re = Convert.ToBase64String(inArray, 0, inArray.Length);
                            ParamGraph1 = re;
                        }
                        catch (ArgumentNullException)
                        {
                            Console.WriteLine("Binary data array is null.");
                            return;
                        }
                        break;
                    }
                }
            }
            catch (System.Exception exxx)
            {
                Console.WriteLine("Ошибка записи picture в Data {0}", exxx.ToString());
            }

        }
        #endregion SavePicture

        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_AFC.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Starts from the last file stored in slot 2 of proc.GetReesterData, falling back to the
        /// Personal folder plus MainDir and a default name. After loading, boLoad is set around
        /// onSetIzmeritel, and the axes are reset only when no manual limit is enabled.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + R64_UPKC_PRM.Properties.Resources.MainDir;
            filename = filename.Replace(@"\\", @"\");
            string s1 = @"RETOM_HF64_graph." + R64_UPKC_PRM.Properties.Resources.strFilter_Ext_Graph;
            string xmlD = (string)proc.GetReesterData(2, "");
            if (!string.IsNullOrEmpty(xmlD))
            {
                string s = proc.GetFileName(xmlD);
                if (!string.IsNullOrEmpty(s)) s1 = s;
                string s2 = proc.GetDirectoryName(xmlD);
                if (!string.IsNullOrEmpty(s2)) filename = s2;
            }
            System.Windows.Forms.OpenFileDialog op = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = R64_UPKC_PRM.Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(R64_UPKC_PRM.Properties.Resources.strFilter_Graph, R64_UPKC_PRM.Properties.Resources.strFilter_Ext_Graph),
                FileName = s1, InitialDirectory = filename
            };
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK && op.FileName != "")
            {
                proc.SetReesterData(2, op.FileName, "");
                LoadXmlFileGraph(op.FileName);
                boLoad = true;
                onSetIzmeritel();
                boLoad = false;
                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    oxypGraph_AFC.oxypGraph.ResetAllAxes();
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
            }
        }

        /// <summary>
        /// Uses the same starting folder as loading, creating it if needed. The suggested name
        /// embeds the current day, month and year without zero padding, and the chosen path is
        /// stored back in slot 2.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + R64_UPKC_PRM.Properties.Resources.MainDir;
            filename = filename.Replace(@"\\", @"\");
            string xmlD = (string)proc.GetReesterData(2, "");
            if (!string.IsNullOrEmpty(xmlD))
            {
                string s2 = proc.GetDirectoryName(xmlD);
                if (!string.IsNullOrEmpty(s2)) filename = s2;
            }
            proc.CheckCreateDirectory(filename);
            DateTime t = DateTime.Now;
            int year = t.Year, month = t.Month, day = t.Day;
            System.Windows.Forms.SaveFileDialog sfd1 = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = R64_UPKC_PRM.Properties.Resources.strFilter_Ext_Graph,
                Filter = string.Format(R64_UPKC_PRM.Properties.Resources.strFilter_Graph, R64_UPKC_PRM.Properties.Resources.strFilter_Ext_Graph),
                FileName = @"RETOM_HF64_graph_" + day + "." + month + "." + year + "." + R64_UPKC_PRM.Properties.Resources.strFilter_Ext_Graph,
                InitialDirectory = filename
            };
            if (!(sfd1.ShowDialog() == System.Windows.Forms.DialogResult.OK && sfd1.FileName != "")) return;


            proc.SetReesterData(2, sfd1.FileName, "");
            SaveXmlFileGraph(sfd1.FileName);
        }

        /// <summary>
        /// Writes an indented UTF-8 XML file. It holds an Info element with a time stamp and the
        /// assembly version, the base class's parameters, then a Parametrs element with axis
        /// limits, instrument, generator, meter and the graph control's data. Numbers use
        /// InvariantCulture (Ci), so LoadXmlFileGraph parses them the same way under any locale.
        /// Any exception gives a message and false.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool boR = true;
            try
            {
                XmlTextWriter textWritter = new XmlTextWriter(xmlfile, Encoding.UTF8)
                {
                    Formatting = Formatting.Indented
                };
                textWritter.WriteStartDocument();
                textWritter.WriteStartElement("RETOM-HF64");

                #region Инфо
                textWritter.WriteStartElement("Info"); //Главный тег
                // The time stamp uses the XmlConvert round-trip form. SoftwareVersion is the
                // assembly version that LoadXmlFileGraph compares when reading.
                textWritter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                Version Version1 = Assembly.GetExecutingAssembly().GetName().Version;
                textWritter.WriteAttributeString("SoftwareVersion", Version1.ToString());
                textWritter.WriteEndElement(); //Закрываем тег
                #endregion
                WriteParametrs_RETOM(textWritter);
                #region Part_3
                textWritter.WriteStartElement("Parametrs");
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

                #region Пара приборов
                textWritter.WriteComment(@"Пара приборов");
                textWritter.WriteStartElement("Pribors");
                textWritter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                textWritter.WriteEndElement();
                #endregion
                #region Данные генератора
                textWritter.WriteComment(@"Данные генератора");
                textWritter.WriteStartElement("Generator");
                textWritter.WriteAttributeString("F1", dF1.ToString(Ci));
                textWritter.WriteAttributeString("F2", dF2.ToString(Ci));
                textWritter.WriteAttributeString("Fstep", deltaF.ToString(Ci));
                textWritter.WriteAttributeString("U", dUout.ToString(Ci));
                textWritter.WriteEndElement();
                #endregion
                #region Данные измерителя
                textWritter.WriteComment(@"Данные измерителя");
                textWritter.WriteStartElement("Izmeritel");
                textWritter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                textWritter.WriteEndElement();
                #endregion
                #region Данные графиков
                textWritter.WriteComment(@"Данные графиков");
                textWritter.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_AFC.SaveXmlFileGraph(textWritter);
                textWritter.WriteEndElement(); //Закрываем тег Data_Graph
                #endregion

                #endregion
                // Closes Parametrs; WriteEndDocument then closes the root element still open.
                textWritter.WriteEndElement();
                textWritter.WriteEndDocument();
                textWritter.Flush();
                textWritter.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"запись графика АЧХ  " + ex.ToString());
                boR = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), 
                    "Ошибка записи",MessageBoxButton.OK,MessageBoxImage.Hand);
            }
            return boR;
        }

        /// <summary>
        /// Reads the file twice. This loop applies known attributes through the property setters,
        /// so bound controls refresh; afterwards the graph control reads the same file for its
        /// points. Missing or unparsable attributes leave the current values. A version mismatch
        /// lets the operator cancel, which returns false.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile)) return false;
            if (!File.Exists(xmlfile)) return false;
            bool _boR = true;
            try
            {
                XmlTextReader textReader = new XmlTextReader(xmlfile);
                textReader.DtdProcessing = DtdProcessing.Ignore;
                double dVal;
                int iVal;
                bool bVal;
                while (!textReader.EOF)
                {
                    textReader.Read();
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        string stVal = textReader.Name;
                        switch (stVal)
                        {
                            case "Info":
                                string s = textReader.GetAttribute("SoftwareVersion");
                                // The version test is exact string equality, so any difference in
                                // the assembly version prompts the operator.
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s)
                                {
                                    if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. " +
                                                        "Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание",
                                                MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) ==
                                        MessageBoxResult.No)
                                    {
                                        textReader.Close();
                                        return false;
                                    }
                                }
                                continue;
                            case "Parametrs":
                                // bool.TryParse accepts the "True"/"False" text that bool.ToString
                                // writes on saving.
                                if (bool.TryParse(textReader.GetAttribute("Graph_Nalogenie"), out bVal)) cb3Graph = bVal;
                                continue;
                            case "Window_Graph_MinX":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                    dXmin = dVal;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bVal)) cbXmin = bVal;
                                continue;
                            case "Window_Graph_MinY":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                    dYmin = dVal;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bVal)) cbYmin = bVal;
                                continue;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                    dXmax = dVal;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bVal)) cbXmax = bVal;
                                continue;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dVal))
                                    dYmax = dVal;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out bVal)) cbYmax = bVal;
                                continue;
                            case "Generator":
                                if (double.TryParse(textReader.GetAttribute("F1"), NumberStyles.Number, Ci, out dVal))
                                    dF1 = dVal;
                               if (double.TryParse(textReader.GetAttribute("F2"), NumberStyles.Number, Ci, out dVal))
                                            dF2  = dVal ;
                                if (double.TryParse(textReader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dVal))
                                    deltaF = dVal;
                                if (double.TryParse(textReader.GetAttribute("U"), NumberStyles.Number, Ci, out dVal))
                                    dUout = dVal;
                                continue;
                            case "Izmeritel":
                                // The parsed int is cast to byte without a range check, so 256
                                // would load as 0.
                                if (int.TryParse(textReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iVal))
                                    iPredelU = (byte)iVal;
                                continue;
                            case "Pribors":
                                if (int.TryParse(textReader.GetAttribute("In"), NumberStyles.Integer, Ci, out iVal))
                                    iCheckPribor = (byte)iVal;
                                continue;
                            case "Data_Graph_":
                                int iCountGr = 0;
                                if (int.TryParse(textReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iVal))
                                    iCountGr = iVal;
                                // Point data is skipped here; without Count_Graph ≥ 1 the element is
                                // ignored: it holds the graph control's own copy, read after this loop.
                                if (iCountGr < 1) { textReader.Skip(); continue; }
                                // Пропускаем узлы до следующего элемента
                                while (textReader.Read() && textReader.NodeType != XmlNodeType.Element
                                       && textReader.NodeType != XmlNodeType.EndElement)
                                {
                                }
                                continue;
                            default:
                                break;
                        }
                    }
                }
                textReader.Close();
                // The method returns the graph control's result, so a file whose parameters loaded
                // but whose points failed still reports false.
                _boR = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"загрузка графика АЧХ  " + ex.ToString());
                _boR = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), 
                                    "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return _boR;
        }

        /// <summary>
        /// Chooses range-button labels and visibility from iPribor. 0, 2 and 4 show and enable both
        /// buttons; 1 and 3 collapse and disable them while still setting their labels; any other
        /// value leaves the buttons as they were.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                #region Измеритель
                case 0:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = @"  3 В  ";
                    HiPredel.Content = @" 300 В ";
                    break;
                case 2:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = @" 100 мА ";
                    HiPredel.Content = @"  1 А   ";

                    break;
                case (1):
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = @" 100 мА ";
                    HiPredel.Content = @"  1 А   ";
                    break;
                case (4):
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = @"  1 В  ";
                    HiPredel.Content = @" 100 В ";
                    break;
                case (3):
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = @"  1 В  ";
                    HiPredel.Content = @" 100 В ";
                    break;

                    #endregion
            }
        }

        /// <summary>
        /// Both this handler and onSetIzmeritel refresh the range buttons from the current iPredelU
        /// and iCheckPribor.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onSetIzmeritel()
        {
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A null path from proc.GetFilename skips saving. Otherwise the bitmap is saved with 0, 0
        /// as size and its folder opened.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string stImage = proc.GetFilename(3, ".png files|*.png", "png", true);
            if (stImage != null)
            {
                oxypGraph_AFC.oxypGraph.SaveBitmap(stImage, 0, 0);
                proc_func_const.proc.OpenContainingFolder(stImage);
            }
        }

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        { 
        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
                    MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                        MessageBoxResult.OK, 10000, false);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Toggles bo3db and moves annotation 0 to 3 units below the curve maximum (toggle on) or 3
        /// above its minimum (toggle off). It uses the same active-series search as OnAnnotation,
        /// then calls OnAnnotation so the band values follow the new line. Example: Y from 10 to 40
        /// puts the line at 37, and at 13 on the next call.
        /// </summary>
        private void _3dB_Click(double M)
        {
            bo3db = !bo3db;
            if ((object)oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    double dmax = 0;
                    double dmin = 0;
                    LineSeries s = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach (Series series in oxypGraph_AFC.mm.Model.Series)
                    {
                        s = (LineSeries)series;
                        if (s.Points.Count > 0 && s.Title != string.Empty)
                            break;
                    }
                    if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        dmin = dmax = s.Points[0].

                            Y;
                        for (int i = 1; i < s.Points.Count; i++)
                        {
                            if (s.Points[i].Y >= dmax)
                                dmax = s.Points[i].Y;
                            if (s.Points[i].Y <= dmin)
                                dmin = s.Points[i].Y;
                        }
                        double dVal = 0;
                        dVal = bo3db ? dmax - 3 : dmin + 3;

                        ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = dVal;
                        // The label uses the Y axis title as its unit, e.g. "37.00 мВ".
                        oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(@"0.00 " + oxypGraph_AFC.mm.Model.Axes[0].Title);


                        OnAnnotation(null, null);

                        oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception exception)
                {
                   
                }
            }
        }
        #region Checkfнес(int fнес)
        /// <summary>
        /// Maps 88 to 88 and any other value to 108.
        /// </summary>
        private short Checkfнес(short fнес_)
        {
            return fнес_ == 88 ? (short)88 : (short)108;
        }
        #endregion
        /// <summary>
        /// Applies stored parameters. base.SetParam runs first, then the start button is enabled
        /// only if CheckFreqs passes. Fн and Fв go into Param1/Param2 only when above
        /// double.MinValue / 2. Graphs are cleared and refilled from the ListParamProverka whose
        /// byNumberProv equals NumProverka, CollectionPoints to graph 1 and CollectionPoints2 to
        /// graph 2. NaN axis limits then let the plot choose its ranges.
        /// </summary>
        public override void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (btnStartStop != null)
                btnStartStop.IsEnabled = CheckFreqs();
  
            dF1 = Fн;
            dF2 = Fв;


            if (Fн > double.MinValue / 2)
            {
                dF1 = Fн;
                Param1 = Fн.ToString();
            }

            if (Fв > double.MinValue / 2)
            {
                Param2 = Fв.ToString();
                dF2 =  Fв;
            }
            SetNorma();
            Set_F(false);
            bNumberActiveGraph = 1;
            oxypGraph_AFC.ClearPointsAllGraph();
            SetTitleActiveGraph(bNumberActiveGraph, "помехи");
            if (Data_ != null)
            {
                ListParamProverka list = Data_.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if ((list != null) && (list.CollectionPoints != null))
                {
                    foreach (var lp in list.CollectionPoints)
                        oxypGraph_AFC.AddPointToGraph(1, lp.X, lp.Y);
                }

                if ((list != null) && (list.CollectionPoints2 != null))
                {
                    foreach (var lp in list.CollectionPoints2)
                        oxypGraph_AFC.AddPointToGraph(2, lp.X, lp.Y);
                }
            }
            if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
            {
                oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
            }
            if (oxypGraph_AFC.oxypGraph.ActualModel != null)
                oxypGraph_AFC.oxypGraph.ResetAllAxes();

            oxypGraph_AFC.oxypGraph.RefreshPlot(true);

        }

        private void SetNorma()
        {

        }

        /// <summary>
        /// Copies series 0 into ParamPoints and series 1 into ParamPoints2 before base.GetParam
        /// builds the result. An empty series leaves its collection empty, and an exception leaves
        /// whatever was copied so far.
        /// </summary>
        public override UPKC_PRM_Param_and_Result GetParam()
        {
            if (ParamPoints != null)
                ParamPoints.Clear();
            else ParamPoints = new ObservableCollection<Point>();

            if ((object)oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
            {
                try
                {
                    LineSeries s = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ParamPoints = new ObservableCollection<Point>();
                        foreach (var lp in s.Points)
                        {
                            ParamPoints.Add(new Point(lp.X, lp.Y));
                        }
                    }
                    s = (LineSeries)oxypGraph_AFC.GetSeries(1);
                    if (ParamPoints2 != null)
                        ParamPoints2.Clear();
                    else ParamPoints2 = new ObservableCollection<Point>();
                    if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
                    {
                        ParamPoints2 = new ObservableCollection<Point>();
                        foreach (var lp in s.Points )
                        {
                            ParamPoints2.Add(new Point(lp.X, lp.Y));
                        }
                    }
                }
                catch (Exception exception)
                {
                   
                }
            }
            return base.GetParam();
        }

        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        /// <summary>
        /// The three connection states set the expected input check boxes: states 1 and 2 check
        /// both, state 3 clears D1 and checks D2. When a check box reference is null, boD1 or boD2
        /// receives the value instead.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2!= null)  inD2.IsChecked = true;
            else boD2 = true;
        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null) inD1.IsChecked = false;
            else boD1 = false;
            if (inD2 != null)   inD2.IsChecked = true;
            else boD2 = true;
        }

        public short fнес { get; set; }
        public short _fнес { get; set; }

        private void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #region Параметры подключения УПКЦ ПРМ и пары приборов
        #region bSost step 1, 2 ,3
        /// <summary>
        /// Chooses which rb_сост handler the stop branch of onStart replays; values other than 2 or
        /// 3 fall back to state 1.
        /// </summary>
        private int bSost = 1;
        #endregion
        #region Nalogenie
        #endregion
        private double dfpolosa = 18000;
        protected byte iCount;
        protected byte iCount1;
        protected byte iCountN;
        private double Pmax = double.MinValue;
        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        private double Garm1;
        private byte bCount;
        private byte bNumberActiveGraph = 1; // Номер активного графика, является графиком вывода, запоминает тоже
        private double[] arr2; // копия исходного массива, используется для корректировки амплитуды
        double Ustep = 0.02;
        private double UstepK, UstepM;
        protected bool boFirst = true;
        /// <summary>
        /// Thresholds in dB for steps 7–10, one per iCountN from 0 to 4; graphs 1 and 2 also use
        /// them as X values.
        /// </summary>
        protected double[] N = { 3, 6, 10, 14, 20 };
        // Регистры определяющие работу осциллографа
        private byte D1_b, D1_e, D2_b, D2_e; // Начальное и конечное состояние D1, D2
        /// <summary>
        /// Changed only by onStart. The worker thread and the message handlers read it to abandon
        /// work as soon as a stop happens.
        /// </summary>
        volatile bool boStart_Stop = false;
        volatile uint ui32_GenSend, ui32_MultGet, ui32_MultSendGet;
        volatile bool boReadyRead_Ampl = false; // Готовность считывания осциллограммы амплитуды
        volatile bool boReadySend_Gen; //Готовность следующей передачи генератора
        private uint Mult = 16; // Множитель деления осциллограммы
        int countBase = 65536; // Базовая длина осциллограммы
        int countMaxEl_1 = 2097152; // Максимальное количество элементов
        int countMaxEl_2 = 4194304; //Максимальное количество элементов

        private Thread Thread;
        private volatile bool boStop; // запрос на остановку опроса статуса

        #region  Работа с АРУ и Stabil
        #region StopAutoVGen Bool bo автодополнение при измерении полосы
        private volatile bool StopAutoVGen = true;
        #endregion
        #region dIzm_InOld двойной dO предыдущий результ для уровня сигнала 
        /// <summary>
        /// Generator limits taken from Constants; Do stops the run when dFtek leaves Fmin..Fmax.
        /// </summary>
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Fmin = Constants.MIN_FREQ_GEN_1;
        double Fmax = Constants.MAX_FREQ_GEN_1;
        #endregion

        #endregion
        volatile bool _boStart_ = false; // Пауза
        int iCount20 = 48;

        bool bo3db = false;


        /// <summary>
        /// Current step of the 100000 sequence: 0 when stopped, 1 after a start. Both Do, on each
        /// request, and ReceiveMsg advance it.
        /// </summary>
        int iStep; // Шаг
        int iStep2;
        bool boIzmIn1, boIzmIn2;
       bool boFirstPoint;


        // защита при лоад из графика
        bool boLoad=false;

        private DateTime startTime_ = DateTime.Now;

        /// <summary>
        /// Used for every number written to or read from the graph XML, so the decimal separator
        /// stays the same on every machine.
        /// </summary>
        readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        /// <summary>
        /// Overwritten with 20.0 at the start of every sweep in ReceiveMsg.
        /// </summary>
        double dStepF = 1000.0;
        double zatFpr;
        private double dFmax;
        private double dFmin;
        /// <summary>
        /// Upper bound for iStep2 in Do; the run stops once iStep2 exceeds it.
        /// </summary>
        int iStepMax = 7;
        #endregion

    }

}
