/*
 * Runs a WPF plotting window that starts and stops RMS acquisition on ADC input 1 through mediator
 * messages and draws each reported value against elapsed seconds on the first OxyPlot series.
 * Outside start mode 3 of proc.iTypeStartProg, the constructor and ReceiveMsg return early.
 * Readings arriving with message 121 are throttled by dTpause and plotted on the UI thread, after
 * which the axes are rebuilt from four checkbox-guarded bounds. Buttons toggle worker threads for
 * one-shot and cyclic polling, a synthetic two-tone sine generator and a block FFT; they share
 * volatile stop flags that RequestStopThread raises before joining and aborting the threads. Plot
 * data and settings round-trip through an XML file formatted with the invariant culture, and the
 * plot can be exported as an image, table, printout, Word or Excel document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using System.IO;
using System.Threading;
using DrvRetHF64;
using proc_func_const;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Interaction logic for Ocsil_IN1_RMS.xaml
    /// </summary>
    public partial class Ocsil_IN1_RMS : WindowPribor
    {
        /// <summary>
        /// Minimum number of seconds between two plotted RMS points: ReceiveMsg drops readings
        /// until more than this has passed since the last plotted one. DoCalcSin also uses it as
        /// the amplitude of its first sine. The backing field is static, so every instance of the
        /// window shares the value.
        /// </summary>
        public double dTpause
        {
            get { return _dTpause; }
            set { _dTpause = value; UpdateDataFrameworkElement(A1); }
        }
        private static double _dTpause;
        /// <summary>
        /// Selected input index of ADC 1. Start_Stop and onRin send it to the device as a byte, and
        /// SaveXmlFileGraph writes it in two places (Rin and Izmeritel).
        /// </summary>
        public Int32 iRin
        {
            get { return _iRin; }
            set { _iRin = value; UpdateDataFrameworkElement(cbRin); }
        }
        private Int32 _iRin;

        /// <summary>
        /// Manual lower limit of the time axis (Axes[1]), applied only while cbXmin is true. The
        /// four bound values have static backing fields, so they are common to every window
        /// instance, while their check flags belong to each instance.
        /// </summary>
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
        /// <summary>
        /// The four check flags decide which manual bounds override automatic scaling. When all
        /// four are false, the code calls ResetAllAxes instead of applying any bound.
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
        private static double _dXmin, _dXmax, _dYmin, _dYmax;
        private bool _cbXmin, _cbXmax, _cbYmin, _cbYmax;

        /// <summary>
        /// Measurement range code: 1 maps to LoPredel, 3 to MidPredel and 2 to HiPredel. Every
        /// assignment resynchronises the radio buttons through onPredelU, even when the value is
        /// unchanged, and onPredelU rewrites any other value to 2.
        /// </summary>
        public byte iCheckPredel
        {
            get { return _iCheckPredel; }
            set
            {
                _iCheckPredel = value;
                onPredelU();
            }
        }
        private Byte _iCheckPredel;

        /// <summary>
        /// Width along the time axis between the first and last crossings of the marker line, as
        /// computed by OnAnnotation. double.MinValue stands for fewer than two crossings.
        /// </summary>
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }
        private double _dFpolosa_;

        /// <summary>
        /// Holds the ViewModelOscil_1 bound as DataContext. Its ModelOscil receives the RMS points
        /// and its ModelFFT the spectrum points. It stays null when the constructor returns before
        /// creating it.
        /// </summary>
        private ViewModelOscil_1 mm;
        /// <summary>
        /// Synthetic sample buffer filled by DoCalcSin and read block by block by DoCalcFFT; it is
        /// null until the first sine run.
        /// </summary>
        private double[] arr2;

        /// <summary>
        /// Copies the view model's dddd value into dFpolosa, provided the view model exists.
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {
            if (mm != null) dFpolosa = mm.dddd;
        }

        /// <summary>
        /// Recomputes dFpolosa from the plotted curve and the first annotation, which is treated as
        /// a horizontal LineAnnotation. It walks each pair of neighbouring points, asks
        /// proc.Crossing whether that segment meets the marker line, and keeps each crossing point
        /// it reports. Example: crossings at X = 2.0 and X = 7.5 give dFpolosa = 5.5. A single
        /// crossing or none gives double.MinValue.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (mm != null)
            {
                if (mm.ModelOscil != null)
                    if (mm.ModelOscil.Series != null)
                        if (mm.ModelOscil.Series.Count > 0)
                        {
                            // Any exception in this block, such as a series or annotation of
                            // another type failing its cast, leaves dFpolosa unchanged.
                            try
                            {
                                OxyPlot.Series.LineSeries LS = (OxyPlot.Series.LineSeries)mm.ModelOscil.Series[0];
                                // Chooses the first series that has points and a title other than
                                // the empty string. If none qualifies, the loop leaves LS on the
                                // last series, and the point count test below then decides whether
                                // to go on.
                                for (int i = 0; i < mm.ModelOscil.Series.Count; i++)
                                {
                                    LS = (OxyPlot.Series.LineSeries)mm.ModelOscil.Series[i];
                                    if (LS.Points.Count > 0 && LS.Title != string.Empty) break;
                                }
                                if (LS.Points.Count > 0)
                                    if (mm.ModelOscil.Axes.Count > 1)
                                    {
                                        // SPPrev starts at the first point, so the crossing loop
                                        // begins at index 1 and each step tests the segment from
                                        // the previous point to the current one.
                                        OxyPlot.ScreenPoint SPPrev = new OxyPlot.ScreenPoint(LS.Points[0].X, LS.Points[0].Y);
                                        if (mm.ModelOscil.Annotations != null)
                                            if (mm.ModelOscil.Annotations.Count > 0)
                                            {
                                                // The marker segment spans the time axis's current
                                                // visible range at the annotation's Y, so crossings
                                                // outside the visible time range are not found.
                                                OxyPlot.ScreenPoint SPMinX = new OxyPlot.ScreenPoint(mm.ModelOscil.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelOscil.Annotations[0]).Y);
                                                OxyPlot.ScreenPoint SPMaxX = new OxyPlot.ScreenPoint(mm.ModelOscil.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelOscil.Annotations[0]).Y);

                                                List<OxyPlot.ScreenPoint> L = new List<OxyPlot.ScreenPoint>();
                                                for (int i = 1; i < LS.Points.Count; i++)
                                                {
                                                    OxyPlot.ScreenPoint SPcur = new OxyPlot.ScreenPoint(LS.Points[i].X, LS.Points[i].Y);
                                                    OxyPlot.ScreenPoint SPros;
                                                    if (proc.Crossing(SPPrev, SPcur, SPMinX, SPMaxX, out SPros)) L.Add(SPros);
                                                    SPPrev = SPcur;
                                                }
                                                // Only the first and last crossings in point order
                                                // count; any crossings in between are ignored.
                                                if (L.Count > 1)
                                                    dFpolosa = L[L.Count - 1].X - L[0].X;
                                                else
                                                    dFpolosa = double.MinValue;
                                            }
                                    }
                            }
                            catch (Exception) { }
                        }
            }
        }

        /// <summary>
        /// Logs the first annotation's text to the console when the line is moved, then marks the
        /// event handled so OxyPlot does not process it further. The view model is read without a
        /// null check, so this handler expects the constructor to have created it.
        /// </summary>
        private void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if (mm.ModelOscil.Annotations != null)
                if (mm.ModelOscil.Annotations.Count > 0)
                {
                    Console.WriteLine("Позиция Y =  " + mm.ModelOscil.Annotations[0].Text);
                }
            e.Handled = true;
        }


        // Открытый конструктор
        public Ocsil_IN1_RMS(proc_func_const.GroupMediator Mediator = null)
        {
            // Both RMS clocks start at construction; Start_Stop and the clear button reset them
            // again. The X of each plotted point is the number of seconds since startTime_GetRMS.
            startTime_GetRMS_Tek = System.DateTime.Now;
            startTime_GetRMS = System.DateTime.Now;

            // Block and buffer sizes as powers of two: 65,536, 2,097,152 and 4,194,304 elements.
            // DoCalcSin passes them through proc.Make2inX before use and allocates arr2 with
            // countMaxEl_2.
            countBase = (1 << 16);
            countMaxEl_1 = (1 << 21);
            countMaxEl_2 = (1 << 22);
            startTime = System.DateTime.Now;
            // Invariant culture for every number written to or read from the XML file, so a
            // decimal point is used regardless of the user's regional settings.
            Ci = System.Globalization.CultureInfo.InvariantCulture;
            // Outside start mode 3 the constructor stops here: no defaults are set,
            // InitializeComponent is not called and the view model stays null. CheckProgStart
            // reports the same condition.
            if (proc_func_const.proc.iTypeStartProg != 3) return;
            RTR = 18;
            // Each assignment goes through a setter that also updates a UI element, and all of
            // them run before InitializeComponent.
            iRin = 0;
            iCheckPredel = 2;
            // The first X bounds are overwritten two lines later, so the time-axis defaults end up
            // at 0 to 512 and the value-axis defaults at -4096 to 4096. None of them apply until
            // the matching cb flag is set.
            dXmin = 100000;
            dXmax = 110000;
            dXmin = 0;
            dXmax = 512;
            dYmin = -4096;
            dYmax = 4096;
            dTpause = 1.0;

            // Defaults for the synthetic signal: second-tone amplitude 20, tone frequencies
            // 100,000 and 105,000, and dFc, the 100,000 centre of the band that DoCalcFFT
            // extracts.
            dA2 = 20.0d;
            dF1 = 100e3d;
            dF2 = 105e3d;
            dFc = 100e3d;



            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";

            // InitializeComponent must run before the view model is bound and before the plot axes
            // are adjusted below.
            this.InitializeComponent();
            this.DataContext = mm = new ViewModelOscil_1();

            // Most frequency calculations multiply this by 1000, so at 2.5e3 the sample step in
            // DoCalcSin is 1/2,500,000.
            sample_rate = 2.5e3d; // Частота дискретизации

            this.mediator = Mediator;
            // ReceiveMsg is subscribed only when a mediator is passed; without one, no
            // subscription is made.
            if (this.mediator != null) mediator.SignOnMsg(ReceiveMsg);
            // Throughout this class Axes[0] is the value axis and Axes[1] the time axis. The NaN
            // maxima let OxyPlot size both axes from the data, while both minima are pinned at 0.
            if (mm.ModelOscil.Axes != null)
                if (mm.ModelOscil.Axes.Count > 1)
                {
                    mm.ModelOscil.Axes[0].Maximum = System.Double.NaN;
                    mm.ModelOscil.Axes[0].Minimum = 0;


                    mm.ModelOscil.Axes[1].Title = "c";
                    mm.ModelOscil.Axes[1].Maximum = System.Double.NaN;
                    mm.ModelOscil.Axes[1].Minimum = 0;
                }
        }

        /// <summary>
        /// startTime_GetRMS is the origin of the time axis, and startTime_GetRMS_Tek marks the last
        /// plotted point for the dTpause throttle. startTime is shared by Shot and DoCircleOscil to
        /// time the 2.5 s polling interval.
        /// </summary>
        private DateTime startTime_GetRMS_Tek, startTime_GetRMS, startTime;
        private int countBase;
        private int countMaxEl_1, countMaxEl_2;
        private readonly System.Globalization.CultureInfo Ci;

        /// <summary>
        /// Result of the last CheckPredel query. The setter refreshes the visibility of MidPredel
        /// and raises a change notification for bindings.
        /// </summary>
        public bool boPredel
        {
            get { return _boPredel; }
            set
            {
                _boPredel = value;
                UpdateVisibleDataFrameworkElement(MidPredel);
                NotifyPropertyChanged("boPredel");
            }
        }
        private bool _boPredel;

        /// <summary>
        /// Reports whether this window runs in start mode 3, the same test that gates the
        /// constructor and ReceiveMsg.
        /// </summary>
        public override bool CheckProgStart()
        {
            return (proc_func_const.proc.iTypeStartProg == 3);
        }
        /// <summary>
        /// Calls Prm.ChecADC1_3Predel with the driver's RetomInformation and stores the result in
        /// boPredel on the UI thread. Without a driver or parameter object the result is false. In
        /// that case an iCheckPredel of 3 falls back to 2, whose setter then rechecks HiPredel.
        /// </summary>
        private void CheckPredel()
        {
            bool bADC1_3Predel = false;
            if (drv != null)
            {
                proc_func_const.RetomInformation pp = ((CDrvRetom)drv).GetRI();
                RetomHF64_Parameters Prm = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (Prm != null)
                {
                    bADC1_3Predel = Prm.ChecADC1_3Predel(pp);
                    Prm.ChecADC2_3Predel_Uнч(pp);
                    Prm.ChecADC2_2Predel_Uвч(pp);
                }

            }

            // Dispatcher.Invoke blocks until the UI thread applies the change, because the
            // boPredel and iCheckPredel setters touch WPF elements. Both ReceiveMsg and
            // LoadXmlFileGraph call this method.
            this.Dispatcher.Invoke(new Action(() =>
            {
                boPredel = bADC1_3Predel;
                // Range 3 is kept only while boPredel is true; otherwise it drops to range 2.
                if (boPredel != true && this.iCheckPredel == 3) iCheckPredel = 2;
            }));
        }

        /// <summary>
        /// Handles mediator messages after the base class has seen them. Message 10001 with command
        /// 100 re-runs CheckPredel. Message 121 with command 35 carries a new RMS reading in
        /// oParam1, either as a raw UInt64 or as a ready Double.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (proc_func_const.proc.iTypeStartProg != 3) return;

            // TypeCode.Empty for a null parameter keeps both type branches below from matching.
            TypeCode t1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            if (message == 10001 && command == 100) // сообщение об разрешении/запрещении кнопок 
            {
                CheckPredel();
            }
            if (message == 121)
            {
                if (command == 35)
                {
                    // Readings that arrive while the window is hidden are dropped, and the
                    // throttle clock is not reset.
                    if (this.IsVisible == true)
                    {
                        TimeSpan dtDeltaTimeTek = DateTime.Now - startTime_GetRMS_Tek;
                        TimeSpan dt = DateTime.Now - startTime_GetRMS;

                        // Throttle example: with dTpause = 1.0 and readings every 0.2 s, the sixth
                        // reading after a plotted point is the first past the strict 1 s limit, so
                        // it is the next one plotted.
                        if (dtDeltaTimeTek.TotalMilliseconds / 1000 > dTpause)
                        {
                            // Sentinel used when oParam1 is null or of any other type, so such a
                            // reading still adds a point at -101234.
                            double dU = -101234;
                            if (oParam1 != null)
                            {
                                if (t1 == TypeCode.UInt64)
                                {
                                    UInt64 iT10 = (UInt64)oParam1;
                                    // The raw UInt64 is divided by DIV_RMS_ADC1, and the square
                                    // root of the quotient is plotted.
                                    dU = Math.Sqrt(iT10 / proc_func_const.Constants.DIV_RMS_ADC1);
                                }
                                if (t1 == TypeCode.Double)
                                {
                                    dU = (Double)oParam1;
                                }
                            }
                            // Plotting and axis changes run on the UI thread. X is the number of
                            // seconds since startTime_GetRMS, measured before the Invoke, and the
                            // throttle clock restarts only once the point is added.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                AddPointToOscil(dt.TotalMilliseconds / 1000, dU);
                                startTime_GetRMS_Tek = DateTime.Now;
                                // The axes first return to automatic range with the time axis
                                // pinned at 0, then each checked bound replaces its end. With no
                                // bound checked, ResetAllAxes also drops any zoom or pan.
                                if (mm.ModelOscil.Axes != null)
                                    if (mm.ModelOscil.Axes.Count > 1)
                                    {
                                        mm.ModelOscil.Axes[0].Maximum = System.Double.NaN;
                                        mm.ModelOscil.Axes[0].Minimum = System.Double.NaN;

                                        mm.ModelOscil.Axes[1].Maximum = System.Double.NaN;
                                        mm.ModelOscil.Axes[1].Minimum = 0;
                                    }

                                if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false) oxypGraphOscil.ResetAllAxes();
                                else
                                {
                                    if (mm.ModelOscil.Axes != null)
                                        if (mm.ModelOscil.Axes.Count > 1)
                                        {
                                            if (cbYmax == true) mm.ModelOscil.Axes[0].Maximum = dYmax;
                                            if (cbYmin == true) mm.ModelOscil.Axes[0].Minimum = dYmin;
                                            if (cbXmax == true) mm.ModelOscil.Axes[1].Maximum = dXmax;
                                            if (cbXmin == true) mm.ModelOscil.Axes[1].Minimum = dXmin;
                                        }
                                }
                                // RefreshPlot(true) makes OxyPlot re-read the series data, so the
                                // new point appears.
                                oxypGraphOscil.RefreshPlot(true);
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the chain from the view model to the first series of the RMS plot exists.
        /// Series[0] is read directly, so at least one series is required.
        /// </summary>
        public bool AssertOscil()
        {
            if (mm != null) if (mm.ModelOscil != null) if (mm.ModelOscil.Series != null) if (mm.ModelOscil.Series[0] != null) return true;
            return false;
        }

        /// <summary>
        /// Appends (X, Y) to the first series, cast as LineSeries, without refreshing the plot.
        /// Returns 0 on success and -1 when AssertOscil fails.
        /// </summary>
        public int AddPointToOscil(double X, double Y)
        {
            if (AssertOscil() == true)
            {
                ((OxyPlot.Series.LineSeries)mm.ModelOscil.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Добавление точки в конец графика
        /// </summary> 
        public int AddNextPointToOscil(double Y)
        {
            if (AssertOscil() == true)
            {
                // X is the current point count, so successive calls place points at X = 0, 1, 2
                // and so on, whatever X values the existing points have.
                double X = ((OxyPlot.Series.LineSeries)mm.ModelOscil.Series[0]).Points.Count;
                ((OxyPlot.Series.LineSeries)mm.ModelOscil.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Removes every point from the first series only; other series keep theirs. Returns 0 or
        /// -1 in the same way as AddPointToOscil.
        /// </summary>
        public int ClearPointsOscil()
        {
            if (AssertOscil() == true)
            {
                ((OxyPlot.Series.LineSeries)mm.ModelOscil.Series[0]).Points.Clear();
                return 0;
            }
            return -1;
        }


        /// <summary>
        /// iNumGraph is one-based: 1 addresses ModelFFT.Series[0]. DoCalcFFT calls this from its
        /// worker thread.
        /// </summary>
        public int AddPointToFFT(int iNumGraph, double F, double A)
        {
            if (AssertFFT(iNumGraph - 1) == true)
            {
                ((OxyPlot.Series.LineSeries)mm.ModelFFT.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Clears every FFT series that AssertFFT accepts. Returns 0 if at least one series was
        /// cleared and -1 otherwise. The view model is read here without a null check.
        /// </summary>
        public int ClearPointsFFT()
        {
            int iRet = -1;
            for (int i = 0; i < mm.ModelFFT.Series.Count; i++)
            {
                if (AssertFFT(i) == true)
                {
                    ((OxyPlot.Series.LineSeries)mm.ModelFFT.Series[i]).Points.Clear();
                    iRet = 0;
                }
            }
            return iRet;
        }


        /// <summary>
        /// Checks the chain from the view model to the series at index iSeries before that series
        /// is cast and used.
        /// </summary>
        public bool AssertFFT(int iSeries)
        {
            if (mm != null) if (mm.ModelFFT != null) if (mm.ModelFFT.Series != null) if (mm.ModelFFT.Series.Count >= iSeries) if (mm.ModelFFT.Series[iSeries] != null) return true;
            return false;
        }


        /// <summary>
        /// Static generator settings shared by every window instance. dF1 and dF2 are the two tone
        /// frequencies, dA2 is the second tone's amplitude, and dFc is the centre of the band that
        /// DoCalcFFT keeps. The sine and FFT code reads sample_rate in thousands.
        /// </summary>
        public static double dF1 { get; set; }
        public static double dA2 { get; set; }
        public static double dF2 { get; set; }
        public static double dFc { get; set; }
        public static double sample_rate { get; set; } // Частота дискретизации

        /// <summary>
        /// Расчёт синусоидальных данных
        /// </summary> 
        public void DoCalcSin()
        {
            // Runs on ThreadCalcSin. The sizes are first normalised through proc.Make2inX, then
            // arr2 is filled with two sines plus random noise. Unless the run is stopped, CalcSin
            // is then called again to flip the toggle back and restore the button.
            countMaxEl_1 = proc.Make2inX(this.countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(this.countMaxEl_2);
            countBase = proc.Make2inX(this.countBase);


            // A new buffer replaces the old one on every run. After an interrupted run, DoCalcFFT
            // still sees the full length, and the unfilled tail stays zero.
            this.arr2 = new double[countMaxEl_2];

            // The first tone's amplitude comes from dTpause, which is 1.0 by default. The other
            // values are copied once from the static settings, so the loop uses fixed values.
            double dA1 = dTpause;
            double dA2 = Ocsil_IN1_RMS.dA2;
            double dF1 = Ocsil_IN1_RMS.dF1;
            double dF2 = Ocsil_IN1_RMS.dF2;
            Random rd = new System.Random();

            string st = "Начинаем заполнять массив синусом";
            string stDebug = st;
            // Because this method runs off the UI thread, status text goes to SendMsg(10001, 1,
            // ...) through BeginInvoke on the window's dispatcher. Each message is first copied
            // into its own local, so the lambda captures a value that later assignments to st
            // cannot change.
            this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug); }), DispatcherPriority.Normal, null);

            DateTime startTime = DateTime.Now;
            string s1 = null;
            st = null;
            TimeSpan tsd;
            bool bPause = false;
            for (int i = 0; i < this.countMaxEl_2; i++)
            {
                if (this.boStopCalcSin == true) break; // проверить на прерывание расчета синуса

                // Noise term: a random sign times a uniform value below 0.1, so each sample moves
                // by less than 0.1 either way.
                double Sh = (rd.NextDouble() > 0.5 ? 1 : -1) * (rd.NextDouble() / 10.0);
                if (bPause == true) proc.ThreadSleep(1, 50);
                tsd = (DateTime.Now - startTime);
                // Sample i lies at time i / (sample_rate * 1000). At the default 2.5e3 that is i /
                // 2,500,000, so the 100,000 tone completes one cycle every 25 samples.
                this.arr2[i] = dA1 * Math.Sin(2 * Math.PI * dF1 * (i / (sample_rate * 1000))) // Частота дискретизации
                              + dA2 * Math.Sin(2 * Math.PI * dF2 * (i / (sample_rate * 1000))) // Частота дискретизации
                              + Sh;
                // Progress reports fire at exact indices. With 4,194,304 samples these are
                // 1,048,576, 2,097,152 and 3,145,728.
                if (i == this.countMaxEl_2 / 4) st = string.Format("Заполнили на 25%, за {0} сек", tsd.TotalSeconds);
                if (i == this.countMaxEl_2 / 2) st = string.Format("Заполнили на 50%, за {0} сек", tsd.TotalSeconds);
                if (i == this.countMaxEl_2 / 4 * 3) st = string.Format("Заполнили на 75%, за {0} сек", tsd.TotalSeconds);

                if (st != null)
                {
                    s1 = st;
                    this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, s1); }), DispatcherPriority.Normal, null);
                    st = null;
                }
            }
            // An interrupted run reports the interruption and does not call CalcSin, so the toggle
            // stays as the stopping code left it.
            if (this.boStopCalcSin == true) st = "Прервали расчёт";
            else
            {
                tsd = (DateTime.Now - startTime);
                st = string.Format("Заполнили массив, за {0} сек", tsd.TotalSeconds);
            }
            this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, st); }), DispatcherPriority.Normal, null);

            if (this.boStopCalcSin == false) this.CalcSin();
        }

        /// <summary>
        /// Toggles the sine calculation. The shared boCalcSin flag flips, and the button caption
        /// and indicator follow on the UI thread. When starting, both plots are cleared and a fresh
        /// ThreadCalcSin is started. When stopping, the stop flag is raised and the old thread gets
        /// up to 100 ms to finish.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = !boCalcSin;
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));
            if (boCalcSin == true)
            {
                ClearPointsFFT();
                ClearPointsOscil();


                // The stop flag must be cleared before the thread starts; otherwise DoCalcSin
                // would break out at its first check.
                this.boStopCalcSin = false;
                this.ThreadCalcSin = new Thread(this.DoCalcSin);
                this.ThreadCalcSin.Start();
            }
            else
            {
                this.boStopCalcSin = true;
                // Join(100) waits at most 100 ms; the worker notices boStopCalcSin at its next
                // loop check.
                if (this.ThreadCalcSin != null) this.ThreadCalcSin.Join(100);
            }
        }

        /// <summary>
        /// These toggles are static, so their state is shared by every instance of this window.
        /// </summary>
        public static bool boCalcSin;
        public static bool boCalcFFT;

        private Thread ThreadCalcSin;
        /// <summary>
        /// These flags are volatile, so the worker loops see a stop request set from another thread
        /// instead of a cached old value.
        /// </summary>
        private volatile bool boStopCalcSin;
        private Thread ThreadCalcFFT;
        private volatile bool boStopCalcFFT;
        /// <summary>
        /// Расчёт FFT для синусоидальных данных
        /// </summary> 
        public void DoCalcFFT()
        {
            // Runs on ThreadCalcFFT. It cuts arr2 into 65,536-sample blocks, moves the band around
            // dFc down in each block's spectrum and transforms each block back. It then joins the
            // blocks, keeps every (iNumAll/4)-th sample and plots the final spectrum in decibels
            // within dFc ± 16,384 on FFT series 1. Each stage checks boStopCalcFFT, so a stop
            // request ends the work between steps.
            string st = "Начинаем расчитывать FFT";
            string stDebug = st;
            this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug); }), DispatcherPriority.Normal, null);

            DateTime DateTimestart = DateTime.Now;

            DateTime startTime = DateTimestart;
            DateTime stopTime = startTime;

            TimeSpan tsd = (DateTime.Now - stopTime);

            // Block length for each forward and inverse transform: 65,536 samples.
            int countSmindlow = 1 << 16;


            // Compares the buffer length with what proc.Make2inX returns for it. If the returned
            // value is larger, an error is reported and nothing is processed.
            int iSizeArrBySource = this.arr2 != null ? this.arr2.Length : 0;
            int iSizeArrByNeed = proc.Make2inX(iSizeArrBySource);

            if (iSizeArrByNeed > iSizeArrBySource)
            {
                st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", iSizeArrByNeed, iSizeArrBySource);
                string stDebug1 = st;
                this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug1); }), DispatcherPriority.Normal, null);
            }
            else
            {
                st = string.Format("Пришло {0} выборок для обработки", iSizeArrBySource);
                string stDebug1 = st;
                this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug1); }), DispatcherPriority.Normal, null);
                if (boStopCalcFFT == false)
                {
                    st = string.Format("Начинаем обработку");
                    string stDebug2 = st;
                    this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug2); }), DispatcherPriority.Normal, null);

                    // Receives the inverse-transformed blocks laid end to end; it has the same
                    // length as arr2.
                    Proc.Complex[] arrResFFT = new Proc.Complex[arr2.Length];
                    // Number of whole blocks: a 4,194,304-sample buffer gives 64. Samples after
                    // the last whole block are not processed.
                    int iNumAll = iSizeArrBySource / countSmindlow;
                    // Band edges as bin indices of a 65,536-point transform, for dFc ± 16,384 at
                    // sample_rate * 1000 samples per second. With the defaults, 65,536 × 83,616 /
                    // 2,500,000 truncates to 2191, and 65,536 × 116,384 / 2,500,000 truncates to
                    // 3050.
                    int iMinFc = (int)(countSmindlow * ((dFc - countSmindlow / 4.0) / (sample_rate * 1000.0))); //  Частота дискретизации
                    // iCenterFc is used only in the status message below.
                    int iCenterFc = (int)(countSmindlow * (dFc / sample_rate)); //  Частота дискретизации
                    int iMaxFc = (int)(countSmindlow * ((dFc + countSmindlow / 4.0) / (sample_rate * 1000.0))); //  Частота дискретизации
                    // крутим
                    for (int num_set = 0; num_set < iNumAll; num_set++)
                    {
                        stopTime = DateTime.Now;
                        if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                            break;

                        st = string.Format("Цикл {0} из {1}", num_set + 1, iNumAll);
                        string stDebug7 = st;
                        this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug7); }), DispatcherPriority.Normal, null);

                        double[] arrelem = new double[countSmindlow];

                        // Copies block num_set. Any copy error is swallowed, and arrelem then
                        // stays as allocated, filled with zeros.
                        try { Array.Copy(arr2, num_set * countSmindlow, arrelem, 0, countSmindlow); }
                        catch (ArgumentNullException) { }
                        catch (RankException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (InvalidCastException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }

                        if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                            break;

                        startTime = DateTime.Now; // поведем расчёт времени расчета FFT
                        Proc.Complex[] arrelem_fft1 = Proc.Fourier.FFT(arrelem);

                        st = string.Format("Сделали {0} точечное БПФ за {1} сек", countSmindlow, tsd.TotalSeconds);
                        string stDebug3 = st;
                        this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug3); }), DispatcherPriority.Normal, null);

                        if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                            break;

                        Proc.Complex[] arrelem_fft2 = new Proc.Complex[arrelem_fft1.Length];
                        st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", iMinFc, iCenterFc, iMaxFc); //  Частота дискретизации
                        string stDebug4 = st;
                        this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug4); }), DispatcherPriority.Normal, null);
                        // Moves the band down: with the defaults, the 859 bins starting at bin
                        // 2191 land at index 1 onward. Every other entry, including index 0, keeps
                        // the default value of a new array element.
                        Array.Copy(arrelem_fft1, iMinFc, arrelem_fft2, 1, iMaxFc - iMinFc);

                        startTime = DateTime.Now; // поведем расчёт времени расчета обратного FFT
                        Proc.Complex[] arrelem_fft2_ifft2 = Proc.Fourier.IFFT(arrelem_fft2);

                        if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                            break;

                        for (int i = 0; i < arrelem_fft2_ifft2.Length; ++i)
                        {
                            if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                                break;

                            // Divides each component by the block length, 65,536.
                            arrelem_fft2_ifft2[i].Re = arrelem_fft2_ifft2[i].Re / arrelem_fft2_ifft2.Length;
                            arrelem_fft2_ifft2[i].Im = arrelem_fft2_ifft2[i].Im / arrelem_fft2_ifft2.Length;
                        }

                        if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                            break;

                        tsd = (DateTime.Now - startTime);

                        st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", countSmindlow, tsd.TotalSeconds);
                        string stDebug5 = st;
                        this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug5); }), DispatcherPriority.Normal, null);

                        try
                        {
                            // Places the block at offset num_set × 65,536, so block 3 starts at
                            // 196,608.
                            arrelem_fft2_ifft2.CopyTo(arrResFFT, num_set * countSmindlow);

                            if (boStopCalcFFT == true) // проверить на прерывание расчета синуса
                                break;
                        }
                        catch (ArgumentNullException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (RankException) { }
                        catch (InvalidCastException) { }

                        tsd = (DateTime.Now - stopTime);

                        st = string.Format("Цикл {0} из {1} закончен за {2} mсек", num_set + 1, iNumAll, tsd.TotalMilliseconds);
                        string stDebug6 = st;
                        this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug6); }), DispatcherPriority.Normal, null);
                    }

                    // Теперь проредим выборки до 1Мгц

                    int iProred = 4;
                    // Decimation into 65,536 × 4 = 262,144 samples, taking every (iNumAll / 4)-th
                    // joined sample. With 64 blocks the step is 16, and the 4,194,304 joined
                    // samples yield exactly 262,144.
                    Proc.Complex[] arrProred = new Proc.Complex[countSmindlow * iProred];
                    int q = 0;
                    for (int i = 0; i < arrResFFT.Length; i += (iNumAll / iProred))
                    {
                        arrProred[q] = arrResFFT[i];
                        q++;
                    }

                    if (boStopCalcFFT == false)
                    {


                        st = "Проредили выборки, делаем БПФ полученого массива";
                        string stDebug9 = st;
                        this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug9); }), DispatcherPriority.Normal, null);
                        if (boStopCalcFFT == false)
                        {
                            startTime = DateTime.Now; // поведем расчёт времени расчета FFT
                            // Final transform over the decimated samples; iCountHarm is half its
                            // length, 131,072 with the defaults.
                            Proc.Complex[] arrresult = Proc.Fourier.FFT(arrProred);
                            tsd = (DateTime.Now - stopTime);
                            int iCountHarm = (int)(arrProred.Length / 2);

                            st = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", iCountHarm, tsd.TotalSeconds);
                            string stDebug10 = st;
                            this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug10); }), DispatcherPriority.Normal, null);

                            // Frequency offset of the shifted band: with the defaults, 2,500,000 ×
                            // 2190 / 131,072 is about 41,771.
                            double dFstart = sample_rate * 1000 * (iMinFc - 1) / iCountHarm; //  Частота дискретизации
                            startTime = DateTime.Now; // поведем расчёт времени расчета FFT

                            double dFmin = -9999;
                            double dFmax = -9999;

                            // Only the first half of the result is scanned. dNorma is twice the
                            // magnitude divided by the transform length, and bins below 0.005 are
                            // skipped.
                            for (int i = 0; i < arrresult.Length / 2; i++)
                            {
                                double dReIm = arrresult[i].Re * arrresult[i].Re + arrresult[i].Im * arrresult[i].Im;
                                double dNorma = 2 * Math.Sqrt(dReIm) / arrresult.Length;

                                if (dNorma >= 0.005) // Отсекаем жирное пятно вокруг нуля на графике
                                {
                                    // Level in decibels against a fixed reference constant;
                                    // proc.CheckZero is applied to dNorma with 0.000001 before the
                                    // logarithm is taken.
                                    double dAmplitudeLog = 20.0 * Math.Log10(proc.CheckZero(dNorma, 0.000001) / 0.7745966692414834);
                                    // Bin i maps to sample_rate × 1000 × 2 / iNumAll × i / length.
                                    // With 64 blocks and 262,144 points this is about 0.298 per
                                    // bin, and dFrez = 2 × (dF + dFstart), since iProred / 2 is 2.
                                    double dF = (double)(sample_rate / iNumAll * 1000.0 * 2.0) * (double)i / (double)arrresult.Length; //  Частота дискретизации
                                    double dFrez = (iProred / 2) * (dF + dFstart);
                                    // Only points inside dFc ± 16,384 (83,616 to 116,384 with the
                                    // defaults) are added to the first FFT series.
                                    if (dFrez >= (dFc - countSmindlow / 4) && dFrez <= (dFc + countSmindlow / 4))
                                    {
                                        AddPointToFFT(1, dFrez, dAmplitudeLog);
                                        if (dFmin < 0) dFmax = dFrez;
                                        if (dFrez > dFmax) dFmax = dFrez;
                                    }
                                }
                            }
                            tsd = (DateTime.Now - stopTime);
                            st = string.Format("Запихнули в график данные БПФ за {0} сек", tsd.TotalSeconds);
                            string stDebug11 = st;
                            this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug11); }), DispatcherPriority.Normal, null);
                        }
                    }
                }
            }
            tsd = (DateTime.Now - DateTimestart);
            st = string.Format("Расчет FFT закончен за {0} сек", tsd.TotalSeconds);
            string stDebug8 = st;
            this.Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, stDebug8); }), DispatcherPriority.Normal, null);

            // A run that was not stopped calls CalcFFT again, which flips boCalcFFT back and
            // restores the button caption and indicator.
            if (this.boStopCalcFFT == false) this.CalcFFT();
        }

        /// <summary>
        /// Each click either starts or stops the sine calculation, depending on the shared toggle.
        /// </summary>
        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }

        /// <summary>
        /// Toggles the FFT calculation the same way CalcSin does, except that no plot is cleared
        /// before starting. Earlier FFT points therefore stay unless CalcSin has cleared them.
        /// </summary>
        private void CalcFFT()
        {
            boCalcFFT = !boCalcFFT;
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
                indFind_FFT.IsFlashed = boCalcFFT;
            }));

            if (boCalcFFT == true)
            {
                this.boStopCalcFFT = false;
                this.ThreadCalcFFT = new Thread(this.DoCalcFFT);
                this.ThreadCalcFFT.Start();
            }
            else
            {
                this.boStopCalcFFT = true;
                if (this.ThreadCalcFFT != null) this.ThreadCalcFFT.Join(100);
            }
        }

        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }

        /// <summary>
        /// Restarts the time origin and clears the RMS curve, so the next plotted point lands near
        /// X = 0, then rescales the axes.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            ClearPointsOscil();
            ___AutoMashtab__Click(null, null);
        }

        /// <summary>
        /// Sets the range of every axis except index 1, the time axis, from its data range through
        /// proc.SetMin_Graph and proc.SetMax_Graph. It then resets zoom and redraws without
        /// re-reading the series data.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            if (mm != null)
                if (mm.ModelOscil != null)
                    if (mm.ModelOscil.Axes != null)
                        for (int iAxes = 0; iAxes < mm.ModelOscil.Axes.Count; iAxes++)
                            if (iAxes != 1)
                            {
                                mm.ModelOscil.Axes[iAxes].Minimum = proc.SetMin_Graph(mm.ModelOscil.Axes[iAxes].DataMinimum);
                                mm.ModelOscil.Axes[iAxes].Maximum = proc.SetMax_Graph(mm.ModelOscil.Axes[iAxes].DataMaximum);
                            }
            this.oxypGraphOscil.ResetAllAxes();
            this.oxypGraphOscil.RefreshPlot(false);
        }

        /// <summary>
        /// boStart_Stop is true while acquisition runs, and boStart_StopCircle while cyclic polling
        /// is toggled on. boCircleReady is cleared before each data request.
        /// </summary>
        private volatile bool boStart_Stop;
        private volatile bool boStart_StopCircle;
        private volatile bool boCircleReady;
        /// <summary>
        /// Toggles acquisition. Starting offers zero calibration when the mediator allows it, sends
        /// the fixed sequence of message 20 commands with the current range and input, and restarts
        /// both RMS clocks. Stopping ends cyclic polling if it is running and sends the stop
        /// commands.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart = boStart_Stop = !boStart_Stop;
            // The shot buttons work only while acquisition runs, and the input selector is locked
            // during that time so iRin cannot change mid-run.
            this.___Button___Shot_.IsEnabled = this.___Button___AutoShot_.IsEnabled = boStart_Stop;
            this.cbRin.IsEnabled = !boStart_Stop;
            if (boStart_Stop == true)
            {
                this.___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();

                // This handler runs on the UI thread, so Dispatcher.CurrentDispatcher is the UI
                // dispatcher here, and the status text is queued behind the current click.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 передача длинны выборки"); }), DispatcherPriority.Normal, null);

                ClearPointsOscil();


                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 СТАРТ RMS"); }), DispatcherPriority.Normal, null);

                // Calibration is offered only when mediator.boMakeZero is true, and the default
                // answer is No. A Yes sends command 55 and then shows a wait message.
                if (mediator.boMakeZero && MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек", "Внимание !!!",
                                  MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    SendMsg(20, 55);
                    MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля", "Внимание !!!",
                                      MessageBoxButton.OK, MessageBoxImage.Asterisk, 10000u, true);
                }

                // The settings, including the range and the input as a byte, are sent before
                // commands 1, 60, 67 and 901, in this fixed order.
                SendMsg(20, 59, (byte)8);
                SendMsg(20, 15, iCheckPredel);
                SendMsg(20, 56, (uint)48); // время записи данных 2 сек
                SendMsg(20, 21, (byte)iRin); // Вход АЦП 1   
                SendMsg(20, 1);
                SendMsg(20, 60);
                SendMsg(20, 67, (byte)0); //включение выходных реле
                SendMsg(20, 901);
                // Both clocks restart after the commands are sent. X counts from this moment, and
                // the first reading is plotted only after dTpause has passed.
                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                this.___Button___Старт_.Content = "Старт";
                // Raising boStopCircleOscil first ends the DoCircleOscil loop even when the
                // AutoShot toggle below is skipped.
                boStopCircleOscil = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 СТОП накопления и размыкаем вых реле"); }), DispatcherPriority.Normal, null);
                // If cyclic polling is running, AutoShot is called as a toggle to switch it off.
                // RequestStopThread then stops every worker thread, including the sine and FFT
                // threads.
                if (boStartCircleOscil == true)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }


                SendMsg(20, 2, this);
                SendMsg(20, 902);
            }
            this.___Button___Shot_.IsEnabled = this.___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        private Thread ThreadCircleOscil;
        private volatile bool boStopCircleOscil;
        private volatile bool boStartCircleOscil;

        /// <summary>
        /// Requests one data block with command 48 and argument 1. It clears boCircleReady and
        /// restarts startTime, which also pushes DoCircleOscil's next automatic request 2.5 s
        /// later.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 запрос на данные однократно"); }), DispatcherPriority.Normal, null);

            boCircleReady = false;
            startTime = DateTime.Now;
            SendMsg(20, 48, (uint)1);
        }

        /// <summary>
        /// Toggles cyclic polling. Shot is enabled from the value before the flip, so it is
        /// disabled while the cycle runs and enabled again once the cycle stops.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            this.___Button___Shot_.IsEnabled = boStart_StopCircle;
            boStart_StopCircle = !boStart_StopCircle;
            if (boStart_StopCircle == true)
            {
                this.___Button___AutoShot_.Content = "Стоп цикл";
                GetDataTimeNumber();
                boStopCircleOscil = false;
                this.ThreadCircleOscil = new Thread(this.DoCircleOscil);
                this.ThreadCircleOscil.Start();

                double dTout = 5.0;
                DateTime time = DateTime.Now;
                // Busy-waits up to 5 s for the new thread to report IsAlive, writing a console
                // line on every pass.
                while (this.ThreadCircleOscil.IsAlive == false)
                {
                    if ((DateTime.Now - time).TotalMilliseconds / 1000 > dTout)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                // Polling begins only once the thread is alive: boStartCircleOscil lets
                // DoCircleOscil proceed, and one request is sent at once instead of after the
                // first 2.5 s.
                if (ThreadCircleOscil.IsAlive == true)
                {
                    boStartCircleOscil = true;
                    boCircleReady = false;
                    time = DateTime.Now;
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() => { SendMsg(20, 48, (uint)1); }));
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 циклич.опрос старт"); }), DispatcherPriority.Normal, null);
                }
                else
                {
                    this.boStartCircleOscil = false;
                    this.boStopCircleOscil = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 циклич.опрос не запустился"); }), DispatcherPriority.Normal, null);
                    // Calling AutoShot again flips the toggle back to stopped, which restores the
                    // caption and runs RequestStopThread.
                    AutoShot(null, null);
                }
            }
            else
            {
                // The run flags are cleared before RequestStopThread, so the polling loop can end
                // by itself within the 100 ms join.
                this.___Button___AutoShot_.Content = "Старт цикл";
                boCircleReady = false;
                this.boStartCircleOscil = false;
                this.boStopCircleOscil = true;

                RequestStopThread();
            }
        }

        /// <summary>
        /// Mirrors iCheckPredel onto the three radio buttons: all are cleared, then 1 checks
        /// LoPredel, 3 checks MidPredel and 2 checks HiPredel. Any other value, for example 0 read
        /// from a file, checks HiPredel and sets iCheckPredel to 2. That setter then runs this
        /// method once more with the valid value.
        /// </summary>
        private void onPredelU()
        {
            if (winOscil_ADC1_RMS != null)
            {
                if (winOscil_ADC1_RMS.LoPredel.IsChecked != null) winOscil_ADC1_RMS.LoPredel.IsChecked = false;
                if (winOscil_ADC1_RMS.MidPredel.IsChecked != null) winOscil_ADC1_RMS.MidPredel.IsChecked = false;
                if (winOscil_ADC1_RMS.HiPredel.IsChecked != null) winOscil_ADC1_RMS.HiPredel.IsChecked = false;
                switch (this.iCheckPredel)
                {
                    case 1: if (winOscil_ADC1_RMS.LoPredel.IsChecked != null) winOscil_ADC1_RMS.LoPredel.IsChecked = true; break;
                    case 3: if (winOscil_ADC1_RMS.MidPredel.IsChecked != null) winOscil_ADC1_RMS.MidPredel.IsChecked = true; break;
                    case 2: if (winOscil_ADC1_RMS.HiPredel.IsChecked != null) winOscil_ADC1_RMS.HiPredel.IsChecked = true; break;
                    default: winOscil_ADC1_RMS.HiPredel.IsChecked = true; this.iCheckPredel = 2; break;
                }
            }
        }

        /// <summary>
        /// Reads the radio buttons back into iCheckPredel, taking the first checked one in Lo, Mid,
        /// Hi order, and 2 when none is checked. During acquisition the new range goes out with
        /// messages 121 and 20, followed by the record-time command.
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if (winOscil_ADC1_RMS.LoPredel.IsChecked != null && winOscil_ADC1_RMS.LoPredel.IsChecked == true) iCheckPredel = 1;
            else if (winOscil_ADC1_RMS.MidPredel.IsChecked != null && winOscil_ADC1_RMS.MidPredel.IsChecked == true) iCheckPredel = 3;
            else if (winOscil_ADC1_RMS.HiPredel.IsChecked != null && winOscil_ADC1_RMS.HiPredel.IsChecked == true) iCheckPredel = 2;
            else iCheckPredel = 2;
            if (boStart_Stop == true)
            {
                
                SendMsg(121, 15, iCheckPredel);
                  SendMsg(20, 15, iCheckPredel);
                SendMsg(20, 56, (uint)48); // время записи данных 2 сек

            }
        }

        /// <summary>
        /// Stores the combo box index as the input. In the default unchecked context, the byte cast
        /// turns -1 (no selection) into 255 before it reaches iRin. During acquisition the value is
        /// also sent with messages 121 and 20.
        /// </summary>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int iSel = cb.SelectedIndex;
                iRin = (byte)(iSel);
                if (boStart_Stop == true)
                {
                    SendMsg(121, 21, (byte)(iRin));
                    SendMsg(20, 21, (byte)(iRin));
                }
            }
        }
        
        /// <summary>
        /// Polling loop on ThreadCircleOscil. Until boStopCircleOscil is raised, it sleeps in 100
        /// ms steps while boStartCircleOscil is false; otherwise it calls Shot whenever more than
        /// 2.5 s have passed since startTime.
        /// </summary>
        public void DoCircleOscil()
        {
            double dTinterval = 2.5;
            startTime = DateTime.Now;
            while (boStopCircleOscil == false)
            {
                if (boStartCircleOscil == false)
                {
                    proc.ThreadSleep(100, 50);
                    continue;
                }
                if ((DateTime.Now - startTime).TotalMilliseconds / 1000 > dTinterval)
                {
                    // On this worker thread, Dispatcher.CurrentDispatcher is the thread's own
                    // dispatcher rather than the window's, so Shot runs on the polling thread
                    // itself.
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        Shot(null, null);
                        startTime = DateTime.Now;
                    }));


                }
            }
        }
        /// <summary>
        /// Окончательное уничтожение потока
        /// </summary>
        protected void RequestStopThread()
        {
            // Raises every stop flag. For each of the three worker threads it then waits up to 100
            // ms, aborts the thread and drops the reference, so the next start creates a new
            // thread.
            this.boStopCircleOscil = true;
            if (ThreadCircleOscil != null)
            {
                this.ThreadCircleOscil.Join(100);
                this.ThreadCircleOscil.Abort();
            }
            ThreadCircleOscil = null;
            this.boStopCalcFFT = this.boStopCalcSin = true;
            if (ThreadCalcSin != null)
            {
                this.ThreadCalcSin.Join(100);
                this.ThreadCalcSin.Abort();
            }
            ThreadCalcSin = null;
            if (ThreadCalcFFT != null)
            {
                this.ThreadCalcFFT.Join(100);
                this.ThreadCalcFFT.Abort();
            }
            ThreadCalcFFT = null;
        }

        /// <summary>
        /// Его устанавливать, потоки надо закрыть все
        /// </summary>
        public override void RequestStopAllThread()
        {
            // The base class's request to stop all threads is served by the same routine, covering
            // the polling, sine and FFT threads.
            RequestStopThread();
        }


        /// <summary>
        /// Applies the manual bounds on demand. Both axes return to automatic, with the time axis
        /// starting at 0, and zoom is reset. Each checked bound then replaces its end before the
        /// redraw with fresh data.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            if (mm.ModelOscil.Axes != null)
                if (mm.ModelOscil.Axes.Count > 1)
                {
                    mm.ModelOscil.Axes[0].Maximum = System.Double.NaN;
                    mm.ModelOscil.Axes[0].Minimum = System.Double.NaN;

                    mm.ModelOscil.Axes[1].Maximum = System.Double.NaN;
                    mm.ModelOscil.Axes[1].Minimum = 0;
                }
            oxypGraphOscil.ResetAllAxes();

            if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false) oxypGraphOscil.ResetAllAxes();
            else
            {
                if (mm.ModelOscil != null)
                    if (mm.ModelOscil.Axes != null)
                        if (mm.ModelOscil.Axes.Count > 1)
                        {
                            if (cbYmax == true) mm.ModelOscil.Axes[0].Maximum = dYmax;
                            if (cbYmin == true) mm.ModelOscil.Axes[0].Minimum = dYmin;
                            if (cbXmax == true) mm.ModelOscil.Axes[1].Maximum = dXmax;
                            if (cbXmin == true) mm.ModelOscil.Axes[1].Minimum = dXmin;

                        }
            }
            oxypGraphOscil.RefreshPlot(true);
        }

        /// <summary>
        /// Opens a file dialog that starts from the last path stored under key 18 through
        /// GetReesterData, or else from the Personal folder plus MainDir with doubled backslashes
        /// collapsed. The chosen file is loaded with its data.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            path = path.Replace("\\\\", "\\");

            string stFile = "RETOM_HF64_graph." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1_RMS;
            object of = proc_func_const.proc.GetReesterData((byte)18);
            string stPath = of != null ? (string)of : "";
            if (!string.IsNullOrEmpty(stPath))
            {
                string stFileName = proc_func_const.proc.GetFileName(stPath);
                if (!string.IsNullOrEmpty(stFileName)) stFile = stFileName;
                string stDir = proc_func_const.proc.GetDirectoryName(stPath);
                if (!string.IsNullOrEmpty(stDir)) path = stDir;
            }
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1_RMS
                ,
                Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_Oscil_ADC1_RMS, RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1_RMS)
                ,
                FileName = stFile
                ,
                InitialDirectory = path
            };


            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                if (dlg.FileName != "")
                {
                    proc_func_const.proc.SetReesterData((byte)18, dlg.FileName);
                    // With boLoadRestore set to false, LoadXmlFileGraph also reads the Parametrs
                    // and Data_Graph_OSCIL_RMS sections, not just the window settings.
                    boLoadRestore = false;
                    LoadXmlFileGraph(dlg.FileName);
                    AfterLoadXmlFileGraph();
                }
        }
        /// <summary>
        /// Пройдет после загрузки файла xml
        /// </summary>
        public override bool AfterLoadXmlFileGraph()
        {
            // Runs after a load: recomputes dFpolosa from the loaded curve and marker, returns
            // both axes fully to automatic, applies any checked bounds and redraws with fresh
            // data. It always returns true.
            base.AfterLoadXmlFileGraph();
            OnAnnotation(null, null);
            if (mm.ModelOscil.Axes != null)
                if (mm.ModelOscil.Axes.Count > 1)
                {
                    mm.ModelOscil.Axes[0].Maximum = System.Double.NaN;
                    mm.ModelOscil.Axes[0].Minimum = System.Double.NaN;

                    mm.ModelOscil.Axes[1].Maximum = System.Double.NaN;
                    mm.ModelOscil.Axes[1].Minimum = System.Double.NaN;
                }
            if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false) oxypGraphOscil.ResetAllAxes();
            else
            {
                if (mm.ModelOscil.Axes != null)
                    if (mm.ModelOscil.Axes.Count > 1)
                    {
                        if (cbYmax == true) mm.ModelOscil.Axes[0].Maximum = dYmax;
                        if (cbYmin == true) mm.ModelOscil.Axes[0].Minimum = dYmin;
                        if (cbXmax == true) mm.ModelOscil.Axes[1].Maximum = dXmax;
                        if (cbXmin == true) mm.ModelOscil.Axes[1].Minimum = dXmin;
                    }
            }

            oxypGraphOscil.RefreshPlot(true);
            return true;
        }

        /// <summary>
        /// Suggests a file name with day, month and year joined by dots without zero padding. The
        /// folder is that of the last stored path, and it is created first if needed.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            path = path.Replace("\\\\", "\\");
            object of = proc_func_const.proc.GetReesterData((byte)18);
            string stPath = of != null ? (string)of : "";
            if (!string.IsNullOrEmpty(stPath))
            {
                string stDir = proc_func_const.proc.GetDirectoryName(stPath);
                if (!string.IsNullOrEmpty(stDir)) path = stDir;
            }
            proc_func_const.proc.CheckCreateDirectory(path);
            DateTime now = DateTime.Now;
            int nowyear = now.Year;
            int nowmonth = now.Month;
            int nowday = now.Day;
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1_RMS,
                Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_Oscil_ADC1_RMS, RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1_RMS),
                FileName = "RETOM_HF64_graph_" + nowday.ToString() + "." + nowmonth.ToString() + "." + nowyear.ToString() + "." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_Oscil_ADC1_RMS,
                InitialDirectory = path
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                if (dlg.FileName != "")
                {
                    proc_func_const.proc.SetReesterData((byte)18, dlg.FileName);
                    boLoadRestore = false;
                    SaveXmlFileGraph(dlg.FileName);
                }
        }
        /// <summary>
        ///         Пишем XML файл графика
        /// </summary> 
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Writes a single root element containing Info (timestamp and assembly version,
            // checked again on load), the base parameters, a Parametrs element and
            // Data_Graph_OSCIL_RMS. Parametrs holds the axis bounds, pause, range, input and
            // generator settings; Data_Graph_OSCIL_RMS holds every series and its points. Returns
            // false for an empty name or any write error, which is also shown to the user.
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool boRet = true;
            try
            {
                // дадим ссылку на файл и на кодировку
                XmlTextWriter myXmlTextWriter = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
                // укажем отступы для элементов                  

                myXmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                myXmlTextWriter.WriteStartDocument();

                myXmlTextWriter.WriteStartElement("RETOM-HF64");

                myXmlTextWriter.WriteStartElement("Info");
                // RoundtripKind keeps the time-zone kind of the timestamp in the written text.
                myXmlTextWriter.WriteAttributeString("DateTime", System.Xml.XmlConvert.ToString(DateTime.Now, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
                myXmlTextWriter.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                myXmlTextWriter.WriteEndElement();

                WriteParametrs_RETOM(myXmlTextWriter);
                myXmlTextWriter.WriteStartElement("Parametrs");
                // Every number is formatted with the invariant culture, matching the parsing in
                // LoadXmlFileGraph.
                myXmlTextWriter.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));

                myXmlTextWriter.WriteStartElement("Window_Graph_MinX");
                myXmlTextWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteStartElement("Window_Graph_MinY");
                myXmlTextWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteStartElement("Window_Graph_MaxX");
                myXmlTextWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteStartElement("Window_Graph_MaxY");
                myXmlTextWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Время между измерениями");
                myXmlTextWriter.WriteStartElement("Tpause");
                myXmlTextWriter.WriteAttributeString("dTpause", dTpause.ToString(Ci));

                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Предел");
                myXmlTextWriter.WriteStartElement("PredelPribor");
                myXmlTextWriter.WriteAttributeString("iCheckPredel", iCheckPredel.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Rвх");
                myXmlTextWriter.WriteStartElement("Rin");
                myXmlTextWriter.WriteAttributeString("iRin", iRin.ToString(Ci));
                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Данные генератора");
                myXmlTextWriter.WriteStartElement("Generator");

                myXmlTextWriter.WriteAttributeString("F1", dF1.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("F2", dF2.ToString(Ci));


                myXmlTextWriter.WriteEndElement();

                myXmlTextWriter.WriteComment("Данные измерителя");
                myXmlTextWriter.WriteStartElement("Izmeritel");

                // Range and input are written again under Izmeritel. LoadXmlFileGraph reads both
                // places, and because Izmeritel comes later in the file, its values are applied
                // last.
                myXmlTextWriter.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                myXmlTextWriter.WriteAttributeString("Predel", iCheckPredel.ToString(Ci));

                myXmlTextWriter.WriteEndElement();


                myXmlTextWriter.WriteComment("Данные для расчёта затухания");
                myXmlTextWriter.WriteStartElement("Zatuh");

                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteEndElement(); // end Parametrs

                myXmlTextWriter.WriteComment("Данные графиков");
                myXmlTextWriter.WriteStartElement("Data_Graph_OSCIL_RMS");
                // Series data are written only when boLoadRestore is false; otherwise the element
                // stays empty.
                if (boLoadRestore == false)
                    if (mm != null)
                        if (mm.ModelOscil != null)
                            if (mm.ModelOscil.Series != null)
                                if (mm.ModelOscil.Series.Count > 0)
                                {
                                    // An exception here ends the data section early, but the lines
                                    // after it still close every element and the document.
                                    try
                                    {
                                        if (mm.ModelOscil.Annotations != null)
                                            if (mm.ModelOscil.Annotations.Count > 0)
                                            {
                                                // The marker position is stored as the first
                                                // annotation's Y; the loader restores it together
                                                // with its label.
                                                myXmlTextWriter.WriteAttributeString("Marker_Horizontal_1", ((OxyPlot.Annotations.LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(Ci));
                                            }
                                        myXmlTextWriter.WriteAttributeString("Count_Graph", mm.ModelOscil.Series.Count.ToString(Ci));
                                        for (int Q = 0; Q < mm.ModelOscil.Series.Count; Q++)
                                        {
                                            myXmlTextWriter.WriteComment("Данные " + Q.ToString(Ci) + " графика");
                                            myXmlTextWriter.WriteStartElement("Data_Graph");
                                            OxyPlot.Series.LineSeries LS = (OxyPlot.Series.LineSeries)mm.ModelOscil.Series[Q];
                                            myXmlTextWriter.WriteAttributeString("N", Q.ToString(Ci));
                                            myXmlTextWriter.WriteAttributeString("Count_Points", LS.Points.Count.ToString(Ci));
                                            myXmlTextWriter.WriteAttributeString("Title", (LS.Title));

                                            // Point elements have no content, so each is written
                                            // as a self-closing tag. The loader relies on this and
                                            // treats the next end tag as the end of the
                                            // Data_Graph.
                                            if (LS.Points.Count > 0)
                                                if (mm.ModelOscil.Axes.Count > 1)
                                                {
                                                    for (int i = 0; i < LS.Points.Count; i++)
                                                    {
                                                        myXmlTextWriter.WriteStartElement("Point");
                                                        myXmlTextWriter.WriteAttributeString("GR", Q.ToString(Ci));
                                                        myXmlTextWriter.WriteAttributeString("N", i.ToString(Ci));
                                                        myXmlTextWriter.WriteAttributeString("X", LS.Points[i].X.ToString(Ci));
                                                        double Y = LS.Points[i].Y;
                                                        myXmlTextWriter.WriteAttributeString("Y", Y.ToString(Ci));
                                                        myXmlTextWriter.WriteEndElement();
                                                    }
                                                }
                                            myXmlTextWriter.WriteEndElement();
                                        }
                                    }
                                    catch (Exception) { }

                                }
                myXmlTextWriter.WriteEndElement(); // end Data_Graph

                myXmlTextWriter.WriteEndElement(); // end ROOT

                myXmlTextWriter.WriteEndDocument();  // Завершаем документ, здесь закроется root 
                myXmlTextWriter.Flush(); //Выгружаем содержимое в поток
                myXmlTextWriter.Close(); // и, наконец,закрываем сам файл
            }
            catch (Exception ee)
            {
                Console.WriteLine("запись графика Осциллограмма RMS  " + ee.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести запись графика Осциллограмма RMS РетомВЧ64." + ee.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boRet;
        }

        /// <summary>
        ///         Реализуем Xml чтение файла графика
        /// </summary> 
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Streams the file element by element and applies each known element through the
            // property setters, so UI elements and the range radio buttons update as values
            // arrive. Parametrs and Data_Graph_OSCIL_RMS are skipped when boLoadRestore is true.
            // Returns false for a missing file, a declined version warning or any read error.
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;
            bool boRet = true;
            try
            {
                double dR;
                int iR;
                bool boR = false;
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // A null XmlResolver stops the reader from fetching external resources that the
                // file refers to.
                reader.XmlResolver = null;
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Info":
                                string sSoftVersion = reader.GetAttribute("SoftwareVersion");
                                // A version mismatch only warns. Answering No closes the reader
                                // and abandons the load, keeping any settings already applied.
                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != sSoftVersion)
                                {
                                    if (MessageBoxEx.Show("Версия файла графика Осциллограмма RMS не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.No)
                                    {
                                        reader.Close();
                                        return false;
                                    }
                                }
                                break;

                            case "Parametrs":
                                if (boLoadRestore == true) break;
                                if (int.TryParse(reader.GetAttribute("NumberRetomProv"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                    NumberRetomProv = iR;
                                DateTime oDT;
                                if (DateTime.TryParse(reader.GetAttribute("DateTimeProv"), Ci, System.Globalization.DateTimeStyles.None, out oDT))
                                    DateTimeProv = oDT;
                                break;

                            case "Window_Graph_MinX":
                                if (double.TryParse(reader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    dXmin = dR;
                                // boR is reset before each bool parse, and an unparsable Used
                                // value leaves the flag unchanged.
                                boR = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boR))
                                    cbXmin = boR;
                                break;

                            case "Window_Graph_MinY":
                                if (double.TryParse(reader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    dYmin = dR;
                                boR = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boR))
                                    cbYmin = boR;
                                break;

                            case "Window_Graph_MaxX":
                                if (double.TryParse(reader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    dXmax = dR;
                                boR = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boR))
                                    cbXmax = boR;
                                break;

                            case "Window_Graph_MaxY":
                                if (double.TryParse(reader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    dYmax = dR;
                                boR = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out boR))
                                    cbYmax = boR;
                                break;

                            case "Generator":
                                if (double.TryParse(reader.GetAttribute("F1"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    dF1 = dR;
                                if (double.TryParse(reader.GetAttribute("F2"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    dF2 = dR;
                                break;

                            case "Rin":
                                if (int.TryParse(reader.GetAttribute("iRin"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                    iRin = (byte)(iR);
                                break;

                            case "PredelPribor":
                                if (int.TryParse(reader.GetAttribute("iCheckPredel"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                    iCheckPredel = (byte)(iR);
                                break;

                            case "Tpause":
                                if (proc.ReadDoubleTryParse(reader, "dTpause", out dR, System.Globalization.NumberStyles.Number))
                                    dTpause = dR;
                                break;

                            case "Izmeritel":
                                if (int.TryParse(reader.GetAttribute("Rin_izm"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                    iRin = iR;
                                if (int.TryParse(reader.GetAttribute("Predel"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                    iCheckPredel = (byte)(iR);
                                break;

                            case "Data_Graph_OSCIL_RMS":
                                if (boLoadRestore == true) break;
                                int iCountGraph = 0;
                                // Restores the marker line's Y and rebuilds its label with the
                                // value-axis title as the unit: Y = 1.5 with title V gives "1.50
                                // V".
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), System.Globalization.NumberStyles.Number, Ci, out dR))
                                    if (mm != null)
                                        if (mm.ModelOscil != null)
                                            if (mm.ModelOscil.Annotations != null)
                                                if (mm.ModelOscil.Annotations.Count > 0)
                                                {
                                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelOscil.Annotations[0]).Y = dR;
                                                    mm.ModelOscil.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString("0.00 " + mm.ModelOscil.Axes[0].Title);
                                                }
                                if (int.TryParse(reader.GetAttribute("Count_Graph"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                    iCountGraph = (iR);
                                // When Count_Graph is missing or below 1, graph reading is
                                // skipped, and the outer loop continues from inside this element.
                                if (iCountGraph < 1) break;
                                // Reads Data_Graph children until an end tag. A different element,
                                // or an index outside the series list, stops graph reading.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement) break;
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        if (reader.Name != "Data_Graph") break;
                                        int iNumGraph = 0;
                                        int iCount = 0;
                                        if (int.TryParse(reader.GetAttribute("N"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                            iNumGraph = (iR);
                                        if (mm == null || mm.ModelOscil == null || mm.ModelOscil.Series == null || mm.ModelOscil.Series.Count <= iNumGraph) break;

                                        OxyPlot.Series.LineSeries LS = (OxyPlot.Series.LineSeries)mm.ModelOscil.Series[iNumGraph];
                                        LS.Title = reader.GetAttribute("Title") ?? string.Empty;
                                        // The target series is retitled and cleared before its
                                        // points are read, so the loaded points replace those on
                                        // screen.
                                        LS.Points.Clear();

                                        if (int.TryParse(reader.GetAttribute("Count_Points"), System.Globalization.NumberStyles.Integer, Ci, out iR))
                                            iCount = iR;
                                        // Count_Points serves only as a gate; the number of points
                                        // added is the number of Point elements that follow.
                                        if (iCount < 1) break;
                                        while (reader.Read())
                                        {
                                            // Because Point elements are self-closing, the first
                                            // end tag met here is the closing Data_Graph, which
                                            // ends this series.
                                            if (reader.NodeType == XmlNodeType.EndElement) break;
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                if (reader.Name != "Point") break;
                                                // A point is added only when both its X and Y parse.
                                                if (proc.ReadDoubleTryParse(reader, "X", out dR, System.Globalization.NumberStyles.Number))
                                                {
                                                    double dX = dR;
                                                    if (proc.ReadDoubleTryParse(reader, "Y", out dR, System.Globalization.NumberStyles.Number))
                                                    {
                                                        double dY = dR;

                                                        LS.Points.Add(new OxyPlot.DataPoint(dX, dY));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
                reader.Close();
                // Re-checks the loaded range with the driver, so a loaded range 3 drops to 2 when
                // boPredel comes back false.
                CheckPredel();
            }
            catch (Exception e)
            {
                Console.WriteLine("загрузка графика Осциллограмма RMS  " + e.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести загрузку графика Осциллограмма RMS РетомВЧ64." + e.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boRet;
        }

        /// <summary>
        /// Asks for a PNG path through proc.GetFilename with key 19. A null result means nothing is
        /// saved; otherwise the bitmap is written and its folder opened.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string stFile = proc_func_const.proc.GetFilename((byte)19, ".png files|*.png", "png", true);
            if (stFile != null)
            {
                oxypGraphOscil.SaveBitmap(stFile);
                proc_func_const.proc.OpenContainingFolder(stFile);
            }
        }

        /// <summary>
        /// Stops with a message when all series together hold no points. Otherwise it saves the
        /// plot as XAML into a temporary file, ignoring any save error, and opens the table window
        /// with the plot's size, that file, NumberRetomProv and DateTimeProv.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            if (mm == null) return;
            if (mm.ModelOscil == null) return;
            if (mm.ModelOscil.Series == null) return;
            if (mm.ModelOscil.Series.Select(t => (OxyPlot.Series.LineSeries)t).Select(LS => LS.Points.Count).Sum() == 0)
            {
                MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            string stFile = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 4);
            OxyPlot.Wpf.Plot plot = oxypGraphOscil;
            if (plot == null) throw new ArgumentNullException("plot");
            try { plot.SaveXaml(stFile); }
            catch (Exception) { }

            common_proc.wTableGraph wtg = new common_proc.wTableGraph() { GraphHeight = plot.ActualHeight, GraphWidth = plot.ActualWidth, TypeDG = 4, PathXamlGraphFile = stFile, DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv };
            wtg.BindData(mm.ModelOscil, "0.000000 NO");
            wtg.ShowDialog();
        }

        /// <summary>
        /// Prints the RMS plot model through OxyPlot's XPS exporter.
        /// </summary>
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelOscil);
        }

        /// <summary>
        /// Prepares the data the same way as onViewTable, but instead of showing the table window
        /// it calls the window's Word export directly.
        /// </summary>
        private void toWord(object sender, RoutedEventArgs e)
        {
            if (mm == null) return;
            if (mm.ModelOscil == null) return;
            if (mm.ModelOscil.Series == null) return;
            if (mm.ModelOscil.Series.Select(t => (OxyPlot.Series.LineSeries)t).Select(LS => LS.Points.Count).Sum() == 0)
            {
                MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            string stFile = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 4);
            OxyPlot.Wpf.Plot plot = oxypGraphOscil;
            if (plot == null) throw new ArgumentNullException("plot");
            try { plot.SaveXaml(stFile); }
            catch (Exception) { }

            common_proc.wTableGraph wtg = new common_proc.wTableGraph() { GraphHeight = plot.ActualHeight, GraphWidth = plot.ActualWidth, TypeDG = 4, PathXamlGraphFile = stFile, DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv };
            wtg.BindData(mm.ModelOscil, "0.000000 NO");
            wtg.printMenuitem_Click_Word(null, null);
        }

        /// <summary>
        /// Prepares the data the same way as onViewTable, but instead of showing the table window
        /// it calls the window's Excel export directly.
        /// </summary>
        private void toExcel(object sender, RoutedEventArgs e)
        {
            if (mm == null) return;
            if (mm.ModelOscil == null) return;
            if (mm.ModelOscil.Series == null) return;
            if (mm.ModelOscil.Series.Select(t => (OxyPlot.Series.LineSeries)t).Select(LS => LS.Points.Count).Sum() == 0)
            {
                MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            string stFile = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 4);
            OxyPlot.Wpf.Plot plot = oxypGraphOscil;
            if (plot == null) throw new ArgumentNullException("plot");
            try { plot.SaveXaml(stFile); }
            catch (Exception) { }

            common_proc.wTableGraph wtg = new common_proc.wTableGraph() { GraphHeight = plot.ActualHeight, GraphWidth = plot.ActualWidth, TypeDG = 4, PathXamlGraphFile = stFile, DateTimeProv = DateTimeProv, NumberRetomProv = NumberRetomProv };
            wtg.BindData(mm.ModelOscil, "0.000000 NO");
            wtg.printMenuitem_Click_Excel(null, null);
        }
    }
}
