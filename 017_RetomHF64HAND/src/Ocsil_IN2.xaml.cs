/*
 * Shows a second-ADC oscilloscope window. Sample blocks arrive from the driver through the
 * mediator in ReceiveMsg, are plotted in series 0, and in debug mode are also drawn as moving
 * averages with RMS and mean values in the series titles. Start_Stop sends the device its sample
 * count, clock divider, range, extremum mode and status, then requests one shot. AutoShot runs a
 * loop thread that asks for the next shot once the previous block has been drawn, using the
 * boCircleReady flag as a handshake with ReceiveMsg. Separate worker threads fill a synthetic
 * two-tone signal and run a block FFT band-shift analysis; each has a volatile stop flag and
 * reports progress as text messages. Axis limits, device settings and all series points can be
 * saved to and reloaded from an XML file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml;
using System.Threading;

using proc_func_const;
using DataUserType = proc_func_const.GroupMediator.DataUserType;
using common_proc;

using OxyPlot;
using Proc;

using RetomHF64_HAND.Properties;

namespace RetomHF64_HAND
{
    public partial class Ocsil_IN2 : DrvRetHF64.WindowPribor
    {
        //======= Максимальные и минимальные границы осциллограммы
        public double dXmin { get { return _dXmin; } set { _dXmin = value; UpdateDataFrameworkElement(minX); } }
        /// <summary>
        /// The backing fields for the four limits are static, so every instance of this window
        /// shares them. Each setter also pushes the value to its bound control through
        /// UpdateDataFrameworkElement.
        /// </summary>
        private static double _dXmin;
        public double dXmax { get { return _dXmax; } set { _dXmax = value; UpdateDataFrameworkElement(maxX); } }
        private static double _dXmax;
        public double dYmin { get { return _dYmin; } set { _dYmin = value; UpdateDataFrameworkElement(minY); } }
        private static double _dYmin;
        public double dYmax { get { return _dYmax; } set { _dYmax = value; UpdateDataFrameworkElement(maxY); } }
        private static double _dYmax;

        /// <summary>
        /// Each flag fixes one axis limit to the matching dXmin/dXmax/dYmin/dYmax value when a
        /// graph is redrawn. When all four are false, the axes are reset to automatic scaling.
        /// </summary>
        private bool _cbXmin = false;
        private bool _cbXmax = false;
        private bool _cbYmin = false;
        private bool _cbYmax = false;
        public bool cbXmin { get { return _cbXmin; } set { _cbXmin = value; UpdateDataFrameworkElement(cb_minX); } }
        public bool cbXmax { get { return _cbXmax; } set { _cbXmax = value; UpdateDataFrameworkElement(cb_maxX); } }
        public bool cbYmin { get { return _cbYmin; } set { _cbYmin = value; UpdateDataFrameworkElement(cb_minY); } }
        public bool cbYmax { get { return _cbYmax; } set { _cbYmax = value; UpdateDataFrameworkElement(cb_maxY); } }
        //==================================================
        
        
        
        private int _iFreqSampl = 0;
        /// <summary>
        /// Index into the clock-divider table used by Start_Stop and onFreqSampl. Indices 0 to 8
        /// map to dividers 8, 10, 20, 50, 100, 200, 250, 500 and 1000; any other index leaves the
        /// divider at 20.
        /// </summary>
        public int iFreqSampl { get { return _iFreqSampl; } set { _iFreqSampl = value; UpdateDataFrameworkElement(cbFreqSampl); } }
        

        private byte _iCheckPredel;
        /// <summary>
        /// Range selector: 1 is the low range and 2 the high range. The setter calls onPredelU to
        /// sync the two toggle buttons, and that method replaces any other value with 2 once the
        /// controls exist.
        /// </summary>
        public byte iCheckPredel { get { return _iCheckPredel; } set { _iCheckPredel = value; onPredelU(); } }
        public byte iCheckACDC = 0;

        private int _iCheckPribor;
        public int iCheckPribor { get { return _iCheckPribor; } set { _iCheckPribor = value; UpdateDataFrameworkElement(cbPribors); } }
        public byte iCheckInfo = 0;
        /// <summary>
        /// Static divider sent with FrequencyDiscritization. ReceiveMsg also uses it to scale the
        /// sample index into the X coordinate.
        /// </summary>
        public static int iCountDiv { get; set; } //делитель частоты
        public byte iCheckVdB = 0;
        private byte _boAverage;
        /// <summary>
        /// Block and array sizes for the synthetic sine and FFT. DoCalcSin passes each one through
        /// proc.Make2inX before use, and countMaxEl_2 sets the length of the synthetic array.
        /// </summary>
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;

        /// <summary>
        /// Static backing field. Start_Stop derives the number of samples requested from the device
        /// from iCountPoints.
        /// </summary>
        private static uint _iCountPoints;
        public uint iCountPoints { get { return _iCountPoints; } set { _iCountPoints = value; UpdateDataFrameworkElement(F1); } }
        private double _dFpolosa_;
        public double dFpolosa { get { return _dFpolosa_; } set { _dFpolosa_ = value; } }

        /// <summary>
        /// The view model holds ModelOscil (the oscilloscope series, axes and annotation) and
        /// ModelFFT (the spectrum series). It is created after InitializeComponent and also serves
        /// as the DataContext.
        /// </summary>
        private ViewModelOscil_2 mm;
        /// <summary>
        /// Invariant culture, so numbers written to and parsed from the XML file use the same
        /// decimal separator on any system locale.
        /// </summary>
        private readonly CultureInfo Ci;
        /// <summary>
        /// Synthetic signal that DoCalcSin fills and DoCalcFFT processes. It stays null until the
        /// first sine calculation.
        /// </summary>
        private double[] arr2;
 
        /// <summary>
        /// The property setters below run before InitializeComponent, while the named controls are
        /// still null. The null checks in onPredelU and onAverage skip the toggle updates at this
        /// stage, and InitComponent applies the labels once the controls exist.
        /// </summary>
        public Ocsil_IN2(GroupMediator Mediator=null, object drv_ = null)
        {
            Ci = CultureInfo.InvariantCulture;
            drv = drv_;
            // Start on the high range (2).
            iCheckPredel = 2; 
            bAverage = 1;
            iFreqSampl = 0;
            iCountDiv = 20;
            iCountPoints = 1024;

            dXmin = 100e3;
            dXmax = 110e3;

            dXmin = 0;
            dXmax = 512;
            // Default Y window of -4096 to 4096, applied only when the matching cbYmin/cbYmax
            // flags are set.
            dYmin = -4096;
            dYmax = 4096;

            // Amplitudes and frequencies of the two tones that DoCalcSin generates. dFc is the
            // centre frequency around which DoCalcFFT extracts and plots the band.
            dA1 = 2;
            dA2 = 20;
            dF1 = 100e3;
            dF2 = 105e3;
            dFc = 100e3;

            // Required to initialize variables
            InitializeComponent();

            // Для биндинга.
            DataContext = mm = new ViewModelOscil_2(1u);

            // DoCalcSin multiplies this value by 1000, so 2500 gives 2.5e6 samples per second for
            // the synthetic signal.
            sample_rate = 2500;

            // Without a mediator the window receives no driver messages.
            mediator = Mediator;
            if (mediator != null) mediator.SignOnMsg(ReceiveMsg);

            // Sets the title and range labels now that InitializeComponent has created the
            // controls.
            InitComponent();
        }
        protected void InitComponent()
        {
            SetTextForPredel(iCheckPredel,iCheckPribor);
        }
        /// <summary>
        /// Handles two driver commands. A raw block (GetDataADC_2) only triggers a cycle-shot
        /// request. A processed block (GetDataADC_2_r) carries a double array that is plotted and
        /// scaled here.
        /// </summary>
        public override void ReceiveMsg(long message, long command,
            object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class handles the message first, so any shared state it updates is current
            // before this window reacts.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (message == proc_func_const.GroupMediator.messageDRV
                && command == (long)RetomHF64_Command.GetDataADC_2)//  коллекция выбороки АЦП
            {
                // Only a visible window asks for the next cycle. Clearing boCircleReady stops the
                // auto-shot loop from sending another request until this block has been drawn.
                if (this.IsVisible)
                {
                    boCircleReady = false;
                    SendMsg(proc_func_const.GroupMediator.messageWih
                        , (long)RetomHF64_Command.CtCl_CycleShot);
                }
            }
            if (message == proc_func_const.GroupMediator.messageDRV
                && command == (long)RetomHF64_Command.GetDataADC_2_r)//  коллекция выбороки АЦП обработанный драйвером
            {
                // A null payload or a hidden window ignores the block, and the old points stay on
                // the graph.
                if (this.IsVisible && oParam1 != null)
                {
                    //позиция формированния коллекции READY
                    ClearPointsOscil();
                    // An array reports TypeCode.Object, while scalar payloads (long, double, bool)
                    // report their own codes and skip plotting. The cast below expects a double[].
                    if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                    {
                        double[] Arr = (double[])oParam1;
                        // All series and axis changes run through the window Dispatcher with
                        // Invoke, so the caller waits until the block is drawn.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Moving-average window lengths per series. Index 0 is the raw signal,
                            // and series 1, 2 and 3 average the last 4, 8 and 2 samples.
                            byte[] iArr = new byte[] { 0, 4, 8, 2 };
                            double[] dArr = new double[4];
                            double[] dArr_ = new double[4];
                            uint[] iCount = new uint[4];
                            int i = 0;
                            for (i = 0; i < Arr.Length; i++)
                            {
                                double Value = Arr[i];
                                // Plotting stops at the first sample whose magnitude exceeds 5000,
                                // and every later sample in the block is dropped.
                                if (Math.Abs(Value) > 5000) break;

                                // Example: with iCountDiv 20, sample 1000 is placed at 1000 * 20 /
                                // 50000 = 0.4 on the X axis.
                                double x = i * iCountDiv / 50000.0;
                                AddPointToOscil(x, Value);

                                // Debug-only statistics: a sum of squares for RMS and moving
                                // averages drawn in series 1 to 3.
                                if (boDebug())
                                {
                                    dArr[0] += Value * Value;
                                    iCount[0]++;

                                    // For window length n, an average is taken once i >= n and
                                    // covers Arr[i-n+1..i]. Example: n = 4 first produces a point
                                    // at i = 4, averaging Arr[1..4].
                                    for (int iIndex = 1; iIndex < iArr.Length; iIndex++)
                                    {
                                        if (i >= iArr[iIndex])
                                        {
                                            Queue<double> Q = new Queue<double>();
                                        
                                            for (int iI = i - iArr[iIndex] + 1; iI <= i; iI++)
                                            {
                                                Q.Enqueue(Arr[iI]);
                                            }

                                            double av = ((Q.Count == 0) ? 0 : Q.Average());
                                            
                                            // The squared average is accumulated so the RMS of the
                                            // smoothed series can be computed after the loop.
                                            dArr[iIndex] += av * av;
                                            iCount[iIndex]++;

                                            AddPointToOscil_(x, av, iIndex);
                                        }
                                    }

                                    // средн знач
                                    dArr_[0] += Math.Abs(Value);

                                    // Same windows again, this time over absolute sample values,
                                    // giving the mean of the rectified signal.
                                    for (int iIndex = 1; iIndex < iArr.Length; iIndex++)
                                    {
                                        if (i >= iArr[iIndex])
                                        {
                                            Queue<double> Q = new Queue<double>();
                                        
                                            for (int iI = i - iArr[iIndex] + 1; iI <= i; iI++)
                                            {
                                                Q.Enqueue(Math.Abs(Arr[iI]));
                                            }

                                            double av = ((Q.Count == 0) ? 0 : Q.Average());
                                            
                                            dArr_[iIndex] += Math.Abs(av);
                                            iCount[iIndex]++;
                                        }
                                    }
                                }
                            }

                            if (boDebug())
                            {
                                // RMS is the square root of the mean of squares, and the mean
                                // value is the sum divided by the count. If no samples were
                                // counted, 0/0 gives NaN.
                                for (int iIndex = 0; iIndex < iArr.Length; iIndex++)
                                {
                                    dArr[iIndex] = Math.Sqrt(dArr[iIndex] / iCount[iIndex]);
                                    dArr_[iIndex] = dArr_[iIndex] / iCount[iIndex];

                                    // The title of each existing series reports its window length,
                                    // RMS and mean absolute value.
                                    if (AssertOscil_(iIndex))
                                    {
                                        ((LineSeries)mm.ModelOscil.Series[iIndex]).Title = string.Format("точек усреднения {0}, \n RMS={1}, \n СВ={2}", iArr[iIndex], dArr[iIndex], dArr_[iIndex]);
                                    }
                                }
                            }
                            {
                                // Axis 0 is limited by the Y values and axis 1 by the X values.
                                // Both are first returned to automatic scaling (NaN), with the X
                                // minimum pinned at 0.
                                if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
                                {
                                    mm.ModelOscil.Axes[0].Maximum = double.NaN;
                                    mm.ModelOscil.Axes[0].Minimum = double.NaN;
                                    mm.ModelOscil.Axes[1].Maximum = double.NaN;
                                    mm.ModelOscil.Axes[1].Minimum = 0;
                                }


                                // With no limit flag set, the whole plot auto-scales. Otherwise
                                // only the checked limits are fixed; unchecked ones stay
                                // automatic, and the X minimum stays at 0.
                                if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                                {
                                    oxypGraphOscil.ResetAllAxes();
                                }
                                else if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
                                {
                                    if (cbYmax == true) mm.ModelOscil.Axes[0].Maximum = dYmax;
                                    if (cbYmin == true) mm.ModelOscil.Axes[0].Minimum = dYmin;
                                    if (cbXmax == true) mm.ModelOscil.Axes[1].Maximum = dXmax;
                                    if (cbXmin == true) mm.ModelOscil.Axes[1].Minimum = dXmin;
                                }
                            }
                            oxypGraphOscil.RefreshPlot(true);

                            // Tells DoCircleOscil that this block is on screen, so it may request
                            // the next one.
                            boCircleReady = true;
                        }));
                    }
                }
            }

            if (oParam1 != null)
            {
                TypeCode Codetype = Type.GetTypeCode(oParam1.GetType());
                switch (Codetype)
                {
                    case TypeCode.Int64:
                        long sh_xx = (long)oParam1;
                        break;
                    case TypeCode.Double:
                        double res = (double)oParam1;
                        break;
                    case TypeCode.Boolean:
                        break;
                }
            }
        }

        private void OnPolosa(object sender, EventArgs e)
        {
            {
                // Copies the view model's dddd value into dFpolosa when the view model exists.
                if (mm != null) dFpolosa = mm.dddd;
            }
        }
        /// <summary>
        /// Measures a width on the graph: the X distance between the first and last points where a
        /// plotted series crosses the horizontal marker line (annotation 0). The result goes to
        /// dFpolosa.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (mm != null && mm.ModelOscil != null 
                && mm.ModelOscil.Series != null && mm.ModelOscil.Series.Count > 0)
            {
                try
                {
                    // Picks the first series that has points and a non-empty title. If none
                    // qualifies, the loop leaves SLine at the last series.
                    LineSeries SLine = (LineSeries)mm.ModelOscil.Series[0];
                    foreach (Series SLine_ in mm.ModelOscil.Series)
                    {
                        SLine = (LineSeries)SLine_;
                        if (SLine.Points.Count > 0 && SLine.Title != String.Empty)
                        {
                            {
                                break;
                            }
                        }
                    }

                    if (SLine.Points.Count > 0 && mm.ModelOscil.Axes.Count > 1)
                    {
                        // Data coordinates are passed to proc.Crossing as ScreenPoints; no screen
                        // transformation is applied.
                        ScreenPoint sp1 = new ScreenPoint(SLine.Points[0].X, SLine.Points[0].Y);
                        if (mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
                        {
                            // The marker is modelled as a horizontal segment across the current
                            // visible X range of axis 1 at the annotation's Y value.
                            ScreenPoint sp2 = new ScreenPoint(mm.ModelOscil.Axes[1].ActualMinimum, ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y);
                            ScreenPoint sp3 = new ScreenPoint(mm.ModelOscil.Axes[1].ActualMaximum, ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y);
                            List<ScreenPoint> lsp_Cross = new List<ScreenPoint>();

                            // Each consecutive pair of data points forms one segment, and every
                            // crossing with the marker is collected in plot order.
                            for (int iIndex = 1; iIndex < SLine.Points.Count; iIndex++)
                            {
                                ScreenPoint sp4 = new ScreenPoint(SLine.Points[iIndex].X, SLine.Points[iIndex].Y);
                                ScreenPoint sp_Cross;
                                if (proc.Crossing(sp1, sp4, sp2, sp3, out sp_Cross))
                                {
                                    lsp_Cross.Add(sp_Cross);
                                }
                                sp1 = sp4;
                            }

                            // расчёт полосы
                            if (lsp_Cross.Count > 1)
                            {
                                // Example: crossings at X = 99.2 and 101.0 give a width of 1.8.
                                // With fewer than two crossings, double.MinValue marks that no
                                // width was found.
                                dFpolosa = lsp_Cross[lsp_Cross.Count - 1].X - lsp_Cross[0].X;
                            }
                            else
                            {
                                dFpolosa = double.MinValue;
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
        /// Logs the marker annotation text while the line is dragged. Setting Handled stops further
        /// mouse handling of the event.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if (mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
            {
                Console.WriteLine("Позиция Y =  " + mm.ModelOscil.Annotations[0].Text);
            }
            e.Handled = true;
        }
        //===============================================================================
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            // Called from the constructor path before the controls exist, so it returns until the
            // window and both range buttons are created.
            if (winOscil_ADC2 == null || LoPredel == null || HiPredel == null) return;
            // Device index 0 to 3 picks the window title and the two range labels. Any other index
            // leaves the title and buttons unchanged.
            switch (iPribor)
            {
                case 0:
                    Title = "Осциллограмма напряжение Uнч";

                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    {
                        LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                        LoPredel.Content = "3 В";
                        HiPredel.Content = "300 В";
                    }
                    break;
                case 2:
                    Title = "Осциллограмма ток Iвч";

                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    {
                        LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                        LoPredel.Content = "100 мА";
                        HiPredel.Content = "1 А";
                    }
                    break;
                case 1:
                    Title = "Осциллограмма ток Iнч";

                    // Device 1 has no range choice, so both buttons are disabled and hidden; their
                    // labels are still set.
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Hidden;

                    LoPredel.Content = "100 мА";

                    HiPredel.Content = "1 А";

                    break;
                case 3:
                    Title = "Осциллограмма напряжение Uвч";

                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    {
                        LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                        LoPredel.Content = "1 В";
                        HiPredel.Content = "100 В";
                    }
                    break;
                default:
                    break;
            }
        }
        //===============================================================================

        public int AddPointToOscil(double X, double Y)
        {
            // Always adds to series 0 and returns proc_ret.retOk or proc_ret.retError instead of
            // throwing.
            if (AssertOscil())
            {
                ((LineSeries)mm.ModelOscil.Series[0]).Points.Add(new DataPoint(X, Y));
                return proc_ret.retOk;
            }
            else
            {
                return proc_ret.retError;
            }
        }
        /// <summary>
        /// Clears every series, not just series 0, but only when series 0 is present.
        /// </summary>
        public int ClearPointsOscil()
        {
            if (AssertOscil())
            {
                return ClearPointsOscilAll();
            }
            else
            {
                return proc_ret.retError;
            }
        }
        public bool AssertOscil()
        {
            if (mm != null && mm.ModelOscil != null &&
                mm.ModelOscil.Series != null && mm.ModelOscil.Series[0] != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears each series through ClearPointsOscil_ and returns retOk whatever the individual
        /// results are.
        /// </summary>
        public int ClearPointsOscilAll()
        {
            if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null)
            {
                for (int i = 0; i < mm.ModelOscil.Series.Count; i++)
                {
                    ClearPointsOscil_(i);
                }
            }
            return proc_ret.retOk;
        }

        /// <summary>
        /// Index-checked form of AssertOscil: series i must exist and be non-null.
        /// </summary>
        public bool AssertOscil_(int i)
        {
            if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null 
                && mm.ModelOscil.Series.Count > i && mm.ModelOscil.Series[i] != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds one point to series i. Returns retError without adding when i is out of range.
        /// </summary>
        public int AddPointToOscil_(double X, double Y, int i)
        {
            if (AssertOscil_(i))
            {
                ((LineSeries)mm.ModelOscil.Series[i]).Points.Add(new DataPoint(X, Y));
                return proc_ret.retOk;
            }
            else
            {
                return proc_ret.retError;
            }
        }
        /// <summary>
        /// Empties series i, or returns retError when i is out of range.
        /// </summary>
        public int ClearPointsOscil_(int i)
        {
            if (AssertOscil_(i))
            {
                ((LineSeries)mm.ModelOscil.Series[i]).Points.Clear();
                return proc_ret.retOk;
            }
            else
            {
                return proc_ret.retError;
            }
        }

        // FFT
        public int AddPointToFFT(int iNumGraph, double F, double A)
        {
            // iNumGraph is 1-based. Example: AddPointToFFT(1, f, a) adds to ModelFFT series 0.
            if (AssertFFT(iNumGraph - 1))
            {
                ((LineSeries)mm.ModelFFT.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
                return proc_ret.retOk;
            }
            else
            {
                return proc_ret.retError;
            }
         }
        /// <summary>
        /// Returns retOk if at least one FFT series was cleared, otherwise retError.
        /// </summary>
        public int ClearPointsFFT()
        {
            int retVal = proc_ret.retError;
            for (int i = 0; i < mm.ModelFFT.Series.Count; i++)
            {
                if (AssertFFT(i))
                {
                    ((LineSeries)mm.ModelFFT.Series[i]).Points.Clear();
                    retVal = proc_ret.retOk;
                }
            }
            return retVal;
        }
        public bool AssertFFT(int iSeries)
        {
            if (mm != null && mm.ModelFFT != null && mm.ModelFFT.Series != null 
                && mm.ModelFFT.Series.Count >= iSeries && mm.ModelFFT.Series[iSeries] != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Static generator settings shared by every instance. F1 and F2 are also written to and
        /// read from the XML file.
        /// </summary>
        public static double dA1 { get; set; }
        public static double dF1 { get; set; }
        public static double dA2 { get; set; }
        public static double dF2 { get; set; }
        public static double dFc { get; set; }
        public static double sample_rate { get; set; }
        //===============================================================================
        public void DoCalcSin()
        {
            // The counts are normalised through proc.Make2inX on every run before the array is
            // allocated.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);

            // A new array is allocated on every run, and DoCalcFFT reads it afterwards.
            arr2 = new double[countMaxEl_2];

            double A1 = dA1;
            double A2 = dA2;
            double F1 = dF1;
            double F2 = dF2;

            Random r = new Random();

            string st = "Начинаем заполнять массив синусом";
            string st_ = st;
            // Progress text is posted through BeginInvoke so SendMsg runs on the dispatcher
            // thread. st_ is a separate copy because st is reassigned later in the method.
            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_); }));
            DateTime dt_1 = DateTime.Now;
            string st_1 = null;

            st = null;
            TimeSpan dt1;
            for (int i = 0; i < countMaxEl_2; i++)
            {
                // The stop flag is volatile, so a stop set from the UI thread is seen on the next
                // sample.
                if (boStopCalcSin) break;

                // Noise term: random sign times a uniform value in [0, 0.1).
                double crx = ((r.NextDouble() > 0.5) ? 1 : -1) * (r.NextDouble() / 10);
                dt1 = DateTime.Now - dt_1;
                // Two-tone sample at time i / (sample_rate * 1000). Example: sample_rate 2500 and
                // F1 = 100e3 give 25 samples per period of the first tone, with amplitudes 2 and
                // 20.
                arr2[i] = A1 * Math.Sin(2 * Math.PI * F1 * (i / (sample_rate * 1000.0))) + A2 * Math.Sin(2 * Math.PI * F2 * (i / (sample_rate * 1000.0))) + crx;
                // Progress marks at quarter points. With 4194304 elements they fall at 1048576,
                // 2097152 and 4194304 / 4 * 3 = 3145728.
                if (i == countMaxEl_2 / 4)
                {
                    st = string.Format("Заполнили на 25%, за {0} сек", dt1.TotalSeconds);
                }
                if (i == countMaxEl_2 / 2)
                {
                    st = string.Format("Заполнили на 50%, за {0} сек", dt1.TotalSeconds);
                }
                if (i == countMaxEl_2 / 4 * 3)
                {
                    st = string.Format("Заполнили на 75%, за {0} сек", dt1.TotalSeconds);
                }
                // st is set back to null after posting, so each quarter mark is reported only
                // once.
                if (st != null)
                {
                    st_1 = st;
                    base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_1); }));
                    st = null;
                }
            }

            if (boStopCalcSin)
            {
                st = "Прервали расчёт";
            }
            else
            {
                dt1 = DateTime.Now - dt_1;
                st = string.Format("Заполнили массив, за {0} сек", dt1.TotalSeconds);
            }
            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st); }));

            // After a complete fill, CalcSin is called again to flip boCalcSin back to false,
            // which restores the button text and indicator through its stop branch.
            if (!boStopCalcSin)
            {
                CalcSin();
            }
        }
        /// <summary>
        /// Toggles the sine calculation. When it turns on, both plots are cleared and DoCalcSin
        /// starts on a new thread. When it turns off, the stop flag is set and the thread gets up
        /// to 100 ms to finish.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = !boCalcSin;

            // Invoke on the window Dispatcher lets this method run from the button handler or from
            // the worker thread at the end of DoCalcSin.
            this.Dispatcher.Invoke(new Action(() =>
            {
                btRecalcSin.Content = (boCalcSin) ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));


            if (boCalcSin)
            {
                ClearPointsFFT();
                ClearPointsOscil();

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
        /// Worker handle and its volatile stop flag. RequestStopThread also sets the flag and
        /// aborts the thread.
        /// </summary>
        Thread ThreadCalcSin;
        private volatile bool boStopCalcSin = false;
        /// <summary>
        /// Processes arr2 in blocks. Each block is transformed by FFT, a bin range around dFc is
        /// moved down to index 1, the block is transformed back by IFFT, scaled, and stored in
        /// Buff. Buff is then decimated into Buff1, transformed once more, and the magnitudes near
        /// dFc are plotted in dB on FFT series 0. The stop flag is checked between steps.
        /// </summary>
        public void DoCalcFFT()
        {
            string st = "Начинаем расчитывать FFT";
            string st_ = st;
            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_); }));

            DateTime dt_1 = DateTime.Now;
            DateTime dt_2 = dt_1;
            DateTime dt_3 = dt_2;
            TimeSpan dt1 = DateTime.Now - dt_2;

            // This local countBase hides the field, so the blocks here are 65536 samples long
            // whatever DoCalcSin computed.
            int countBase = 65536;
            // With no synthetic data yet, CalcFFT toggles the running state off again and the
            // method ends.
            if (arr2 == null)
            {
                CalcFFT();
                return;
            }
            int N = arr2.Length;
            int nN = proc.Make2inX(N);
            // If proc.Make2inX returns more than the number of samples, only an error message is
            // posted and no spectrum is computed.
            if (nN > N)
            {
                st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", nN, N);
                string st_1 = st;
                base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_1); }));
            }
            else
            {
                st = string.Format("Пришло {0} выборок для обработки", N);
                string st_1 = st;
                base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_1); }));

                if (!boStopCalcFFT)
                {
                    st = string.Format("Начинаем обработку");
                    string st_2 = st;
                    base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_2); }));

                    Complex[] Buff = new Complex[arr2.Length];

                    // Number of whole blocks; any remainder of arr2 is not processed. Example:
                    // 4194304 / 65536 = 64 blocks.
                    int iFB = N / countBase;
                    // Bin indices for dFc minus and plus 16384. Example: dFc = 100e3 and
                    // sample_rate 2500 give u = (int)(65536 * 83616 / 2.5e6) = 2191 and y =
                    // (int)(65536 * 116384 / 2.5e6) = 3050, so 859 bins are kept.
                    int u = (int)(countBase * ((dFc - countBase / 4) / (sample_rate * 1000.0)));
                    // x appears only in the progress message below.
                    int x = (int)(countBase * (dFc / sample_rate));
                    int y = (int)(countBase * ((dFc + countBase / 4) / (sample_rate * 1000.0)));
                    for (int iIndex = 0; iIndex < iFB; iIndex++)
                    {
                        dt_2 = DateTime.Now;
                        if (boStopCalcFFT) break;

                        st = string.Format("Цикл {0} из {1}", iIndex + 1, iFB);
                        string st_c = st;
                        base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_c); }));

                        double[] arr1 = new double[countBase];

                        try
                        {
                            // If the copy throws, the exception is caught and arr1 stays all zeros
                            // for this block.
                            Array.Copy(arr2, iIndex * countBase, arr1, 0, countBase);
                        }
                        catch (ArgumentNullException) { }
                        catch (RankException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (InvalidCastException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }

                        //cx[0]..cx[N/2] - непрерывный спектр.
                        //cx[N/2+1]..cx[N-1] - зеркальное отражение.

                        if (boStopCalcFFT) break;
                        dt_3 = DateTime.Now;


                        // A 65536-point FFT of the block. Per the comment above, the lower half
                        // holds the spectrum and the upper half its mirror.
                        Complex[] cx3 = Fourier.FFT(arr1);
                        st = string.Format("Сделали {0} точечное БПФ за {1} сек", countBase, dt1.TotalSeconds);
                        string st_3 = st;
                        base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_3); }));

                        if (boStopCalcFFT) break;

                        Complex[] cx4 = new Complex[cx3.Length];
                        {
                            // сдвиг вниз
                            st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", u, x, y);
                            string st_1r = st;
                            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_1r); }));


                            // Bins u..y-1 are placed at indices 1..(y-u) of an otherwise zero
                            // array, moving the band around dFc down to the bottom of the
                            // spectrum. Example: 859 bins land at cx4[1..859].
                            Array.Copy(cx3, u, cx4, 1, y - u);
                        }
                        dt_3 = DateTime.Now;
                        Complex[] cx5 = Fourier.IFFT(cx4);
                        if (boStopCalcFFT) break;

                        for (int i = 0; i < cx5.Length; i++)
                        {
                            if (boStopCalcFFT) break;
                            // Each real and imaginary part is divided by the block length (65536).
                            cx5[i].Re = cx5[i].Re / cx5.Length;
                            cx5[i].Im = cx5[i].Im / cx5.Length;
                        }
                        if (boStopCalcFFT) break;

                        dt1 = DateTime.Now - dt_3;
                        st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", countBase, dt1.TotalSeconds);
                        string st_4r = st;
                        base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_4r); }));

                        try
                        {
                            // The scaled block goes into Buff at offset iIndex * 65536. Copy
                            // errors are caught and leave that region of Buff at its default
                            // values.
                            cx5.CopyTo(Buff, iIndex * countBase);
                            if (boStopCalcFFT) break;
                        }
                        catch (ArgumentNullException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (RankException) { }
                        catch (InvalidCastException) { }

                        dt1 = DateTime.Now - dt_2;
                        st = string.Format("Цикл {0} из {1} закончен за {2} mсек", iIndex + 1, iFB, dt1.TotalMilliseconds);
                        string st_5r = st;
                        base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_5r); }));

                    }
                    // Buff1 holds 4 * 65536 = 262144 values. The decimation step is iFB / iMny;
                    // with 64 blocks it is 16, and 4194304 / 16 = 262144 fills Buff1 exactly.
                    int iMny = 4;
                    Complex[] Buff1 = new Complex[countBase * iMny];

                    int c = 0;
                    for (int i = 0; i < Buff.Length; i += iFB / iMny)
                    {
                        Buff1[c] = Buff[i];
                        c++;
                    }

                    if (!boStopCalcFFT)
                    {
                        st = "Проредили выборки, делаем БПФ полученого массива";
                        string st_4r = st;
                        base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_4r); }));

                        if (!boStopCalcFFT)
                        {
                            dt_3 = DateTime.Now;
                            Complex[] cx8 = Fourier.FFT(Buff1);
                            dt1 = DateTime.Now - dt_2;
                            // Half of the final FFT length (131072), used in the message and in
                            // the frequency offset below.
                            int countim3 = Buff1.Length / 2;
                            st = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", countim3, dt1.TotalSeconds);
                            string st_5r = st;
                            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_5r); }));

                            // Frequency offset for the shifted band. Example: 2.5e6 * (2191 - 1) /
                            // 131072 ≈ 41770.9.
                            double koef1 = sample_rate * 1000.0 * (u-1) / countim3;


                            #region Many
                            dt_3 = DateTime.Now;
                            double dmax = -9999;
                            double dmax_f = -9999;

                            // For each bin in the lower half, the amplitude is 2 * |X| / length.
                            // The dB value is 20 * log10 of that amplitude, after proc.CheckZero
                            // with 1e-6, divided by the fixed reference. Bins with an amplitude
                            // below 5e-3 are skipped.
                            for (int i = 0; i < cx8.Length / 2; i++)
                            {
                                double d01 = cx8[i].Re * cx8[i].Re + cx8[i].Im * cx8[i].Im;
                                double dAmpl = 2 * Math.Sqrt(d01) / cx8.Length;
                                double x_ = 20.0 * Math.Log10(proc.CheckZero(dAmpl, 1e-6) / 7.745966692414834e-1);
                                if (dAmpl < 5e-3) continue;
                                // Bin frequency. Example: sample_rate 2500, iFB 64, i = 1000 give
                                // 39062.5 * 2000 / 262144 ≈ 298.0. iMny / 2 is integer 2, so ffF ≈
                                // 2 * (298.0 + 41770.9) ≈ 84137.9.
                                double fff = sample_rate / iFB * 1000.0 * 2.0 * i / cx8.Length;
                                double ffF = iMny / 2 * (fff + koef1);

                                // Only points within dFc ± 16384 are plotted. Example: dFc 100e3
                                // keeps 83616 to 116384, so the 84137.9 point above is added to
                                // FFT series 0.
                                if (ffF < dFc - 16384 || ffF > dFc + 16384) continue;
                                AddPointToFFT(1, ffF, x_);
                                if (dmax < 0)
                                {
                                    dmax_f = ffF;
                                }
                                if (ffF > dmax_f)
                                {
                                    dmax_f = ffF;
                                }
                            }
                            dt1 = DateTime.Now - dt_2;
                            st = string.Format("Запихнули в график данные БПФ за {0} сек", dt1.TotalSeconds);
                            string st_6r = st;
                            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_6r); }));
                            #endregion
                        }
                    }


                }
            }

            dt1 = DateTime.Now - dt_1;
            st = string.Format("Расчет FFT закончен за {0} сек", dt1.TotalSeconds);
            string st_6 = st;
            base.Dispatcher.BeginInvoke(new Action(() => { base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, st_6); }));

            // After a run that was not stopped, CalcFFT flips the state back to idle and restores
            // the button and indicator.
            if (!boStopCalcFFT)
            {
                CalcFFT();
            }
        }

        Thread ThreadCalcFFT;
        private volatile bool boStopCalcFFT = false;
        /// <summary>
        /// Static flags, shared by all instances, that record whether each calculation is running.
        /// Each toggle method flips its flag.
        /// </summary>
        public static bool boCalcSin = false;
        public static bool boCalcFFT = false;

        /// <summary>
        /// boStart_Stop tracks the Start/Stop button, and boStart_StopCircle the cyclic mode.
        /// boCircleReady is set by ReceiveMsg after drawing and cleared whenever a shot is
        /// requested.
        /// </summary>
        private volatile bool boStart_Stop = false;
        private volatile bool boStart_StopCircle = false;
        private volatile bool boCircleReady = false;
        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }

        /// <summary>
        /// Mirror of CalcSin for the FFT worker, except that it leaves the existing plots in place
        /// when starting.
        /// </summary>
        private void CalcFFT()
        {
            boCalcFFT = !boCalcFFT;

            this.Dispatcher.Invoke(new Action(() =>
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



        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            // Empties every series and then auto-scales the axes.
            ClearPointsOscilAll();

            ___AutoMashtab__Click(null, null);
        }
        /// <summary>
        /// Every axis except index 1 (the X axis) gets limits from proc.SetMin_Graph and
        /// proc.SetMax_Graph applied to its data extremes. The axes are then reset and the plot
        /// redrawn without updating data.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Axes != null)
            {
                for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
                {
                    if (i == 1) continue;
                    mm.ModelOscil.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelOscil.Axes[i].DataMinimum);
                    mm.ModelOscil.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelOscil.Axes[i].DataMaximum);
                }
            }
            oxypGraphOscil.ResetAllAxes();
            oxypGraphOscil.RefreshPlot(false);
        }

        /// <summary>
        /// Toggles acquisition. Starting sends sample count, optional zero calibration, divider,
        /// range, extremum mode and device status in that order, then requests the first shot.
        /// Stopping ends cyclic polling and the worker threads, then stops the ADC.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            // boStart mirrors the running state for the base class.
            this.boStart_Stop = this.boStart = !boStart_Stop;

            // Shot buttons work only while running. The device selector and the A1 and F1 controls
            // are locked while running.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            cbPribors.IsEnabled = !boStart_Stop;
            A1.IsEnabled = F1.IsEnabled = !boStart_Stop;
            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";

                GetDataTimeNumber();

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, "АЦП 2 передача длинны выборки");
                }));
                
                // Sample count sent to the device. iCountPoints <= 128 gives 128, and above
                // 0x4000000 gives 0x4000000; otherwise the count is doubled. Example: 1024 gives
                // 2048.
                uint countPoints = 20480;
                if (iCountPoints <= 128) countPoints = 128;
                else if (iCountPoints > 0X4000000) countPoints = 0x4000000;
                else
                    countPoints = 2 * iCountPoints;


                // The calibration prompt appears only when the mediator has boMakeZero set. It
                // defaults to No, and CtCl_Reset2 is sent only when the user answers Yes.
                if (mediator.boMakeZero && 
                    MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек",
                    "Внимание !!!",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk,
                    System.Windows.MessageBoxResult.No, (uint)10e3, false) == System.Windows.MessageBoxResult.Yes)
                {
                    SendMsg(GroupMediator.messageWih,
                        (long)RetomHF64_Command.CtCl_Reset2);

                    MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля",
                        "Внимание !!!",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, (uint)10e3, true);
                }

                // The sample count is sent before the divider and range.
                base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.FifoAddrDmaDll, countPoints);

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, "АЦП 2 СТАРТ накопления");
                }));

                if (iCountDiv > 255) iCountDiv = 255;
                if (iCountDiv < 0) iCountDiv = 0;
                iCountDiv = 20;

                // Maps the sampling index to a divider. Example: index 3 sends 50. Indices outside
                // 0 to 8 send 20.
                switch (iFreqSampl)
                {
                    case 0:
                        iCountDiv = 8;
                        break;

                    case 1:
                        iCountDiv = 10;
                        break;

                    case 2:
                        iCountDiv = 20;
                        break;

                    case 3:
                        iCountDiv = 50;
                        break;

                    case 4:
                        iCountDiv = 100;
                        break;

                    case 5:
                        iCountDiv = 200;
                        break;
                    case 6:
                        iCountDiv = 250;
                        break;
                    case 7:
                        iCountDiv = 500;
                        break;
                    case 8:
                        iCountDiv = 1000;
                        break;

                    default:
                        break;
                }
                

                base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.FrequencyDiscritization, (UInt16)iCountDiv);
                base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.SetTypeTypeMeasureAdc, iCheckPredel);

                // Outside debug mode min-max extremum mode is always requested. In debug mode
                // bAverage == 1 selects min-max, and any other value selects maximum only.
                if (!boDebug())
                {
                    base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.ExtremumMinimumMaximum);
                }
                else
                {
                    if (bAverage == 1)
                    {
                        base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.ExtremumMinimumMaximum);
                    }
                    else
                    {
                        base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.InfoExtremumMaximum);
                    }
                }

                // Device index, range and the AC/DC byte are sent together, so the device state
                // matches the selectors.
                base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.ChangeStatusDevice, (byte)iCheckPribor, iCheckPredel, iCheckACDC);


                // Requests the first block. ReceiveMsg plots it when the processed data arrives.
                Shot(null, null);
            }
            else
            {
                ___Button___Старт_.Content = "Старт";

                // Stops the loop thread first. If cyclic polling is active, AutoShot switches it
                // off, and RequestStopThread also stops the sine and FFT workers.
                boStopCircleOscil = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, "АЦП 2 СТОП накопления и размыкаем вых реле");
                }));

                if (boStartCircleOscil)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }

                base.SendMsg(GroupMediator.messageWih,
                        (long)RetomHF64_Command.CtCl_Stop_Adc);
            }
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, "АЦП 2 запрос на данные однократно");
                }));
            // Clearing the ready flag before the request makes the cyclic loop wait for this block
            // to be drawn.
            boCircleReady = false;
            SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.CtCl_Shot);
        }
        /// <summary>
        /// Toggles cyclic polling. Starting launches DoCircleOscil on a new thread, waits up to 5 s
        /// for it to come alive, then sends the first shot. If the thread does not start, the
        /// method calls itself to switch back off.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Uses the state before the toggle: starting disables the single-shot button, and
            // stopping enables it again.
            ___Button___Shot_.IsEnabled = boStart_StopCircle;
            boStart_StopCircle = !boStart_StopCircle;
            if (boStart_StopCircle)
            {
                ___Button___AutoShot_.Content = "Стоп цикл";
                GetDataTimeNumber();

                boStopCircleOscil = false;
                ThreadCircleOscil = new Thread(DoCircleOscil);

                ThreadCircleOscil.Start();

                // ожидание работы потока
                double dInterval = 5.0;
                DateTime dtDAY_QA = DateTime.Now;
                // Busy-waits for the new thread, checking elapsed time each pass. After 5 s
                // without IsAlive a warning box is shown and the wait ends.
                while (!ThreadCircleOscil.IsAlive)
                {
                    if ((DateTime.Now - dtDAY_QA).TotalMilliseconds / 1000.0 > dInterval)
                    {

                        System.Windows.MessageBox.Show(
                            "Поток циклического опроса не запустился в течении  " + dInterval + " сек.\n" +
                            "Работоспособность программы не гарантируется",
                            "Внимание !!!",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCircleOscil.IsAlive)
                {
                    // Setting boStartCircleOscil lets DoCircleOscil leave its idle sleep and start
                    // timing requests.
                    boStartCircleOscil = true;
                    boCircleReady = false;
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() => { SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.CtCl_Shot); }));
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, "АЦП 2 циклич.опрос старт");
                    }));
                }
                else
                {
                    boStartCircleOscil = false;
                    boStopCircleOscil = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        base.SendMsg(GroupMediator.messageMAIN, GroupMediator.MAINcommand.AddMessageInLine, "АЦП 2 циклич.опрос не запустился");
                    }));

                    // The recursive call finds boStart_StopCircle true, so it takes the stop
                    // branch and restores the button text.
                    AutoShot(null, null);
                }
            }
            else
            {
                ___Button___AutoShot_.Content = "Старт цикл";
                boCircleReady = false;
                boStartCircleOscil = false;
                boStopCircleOscil = true;

                // Also stops the sine and FFT workers, since RequestStopThread stops every worker
                // thread.
                RequestStopThread();
            }
        }

        /// <summary>
        /// Syncs the toggles to iCheckPredel: 1 checks low and 2 checks high. Any other value
        /// checks high and sets iCheckPredel to 2, which runs this method once more through the
        /// setter.
        /// </summary>
        private void onPredelU()
        {
            if (LoPredel != null)
            {
                if (LoPredel.IsChecked != null) LoPredel.IsChecked = false;
                if (HiPredel.IsChecked != null) HiPredel.IsChecked = false;

                switch (iCheckPredel)
                {
                    case 1:
                        if (LoPredel.IsChecked != null) LoPredel.IsChecked = true;
                        break;
                    case 2:
                        if (HiPredel.IsChecked != null) HiPredel.IsChecked = true;
                        break;
                    default:
                        HiPredel.IsChecked = true;
                        iCheckPredel = 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Click handler for the range toggles. It keeps exactly one checked: checking one unchecks
        /// the other, and if both end up unchecked high is selected. The labels are refreshed and
        /// the device status is sent after every click.
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            ToggleButton Check = (ToggleButton)sender;
            if (Check != null)
            {
                switch (Check.Name)
                {
                    case "LoPredel":
                        if (LoPredel.IsChecked != null && (bool)LoPredel.IsChecked)
                        {
                            iCheckPredel = 1;
                            HiPredel.IsChecked = false;
                        }
                        break;

                    case "HiPredel":
                        if (HiPredel.IsChecked != null)
                        {
                            if ((bool)HiPredel.IsChecked)
                            {
                                iCheckPredel = 2;
                                LoPredel.IsChecked = false;
                            }
                        }
                        break;
                }
            }

            if (HiPredel.IsChecked != null && LoPredel.IsChecked != null && !(bool)LoPredel.IsChecked && !(bool)HiPredel.IsChecked)
            {
                iCheckPredel = 0;
                iCheckPredel = 2;
                HiPredel.IsChecked = true;
            }
            SetTextForPredel(iCheckPredel, iCheckPribor);
            SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.ChangeStatusDevice, (byte)iCheckPribor, iCheckPredel, iCheckACDC);
        }

        private void onRin(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Loop of the cyclic-polling thread. It idles in 100 ms sleeps until boStartCircleOscil is
        /// set. After that it requests a shot when 2.5 s pass without one, or as soon as ReceiveMsg
        /// reports the previous block drawn, then sleeps 200 ms. It ends when boStopCircleOscil is
        /// set.
        /// </summary>
        public void DoCircleOscil()
        {
            double dInterval = 2.5; //sec
            DateTime dtDAY_QA = DateTime.Now;
            while (!boStopCircleOscil)
            {
                if (!boStartCircleOscil)
                {
                    proc.ThreadSleep(100, 50, false);
                }
                else
                {
                    TimeSpan Time = DateTime.Now - dtDAY_QA;
                    // Timeout recovery. Example: if no block was drawn 2.5 s after the last
                    // request, Shot is called again.
                    if (((double)Time.TotalMilliseconds / 1000.0) > dInterval)
                    {

                        // Dispatcher.CurrentDispatcher here belongs to the loop thread itself, so
                        // these Invoke bodies run synchronously on that thread.
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            Shot(null, null);
                            dtDAY_QA = DateTime.Now;
                            proc.ThreadSleep(50, 50, false);
                        }));
                    }
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        // This return leaves only the lambda; the loop continues after the 200 ms
                        // sleep below.
                        if (!boCircleReady) return;

                        proc.ThreadSleep(50, 50, false);

                        boCircleReady = false;
                        SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.CtCl_Shot);
                        dtDAY_QA = DateTime.Now;
                        proc.ThreadSleep(50, 50, false);
                    }));
                    proc.ThreadSleep(200, 50, false);
                }
            }
        }

        Thread ThreadCircleOscil;
        private volatile bool boStopCircleOscil = false;
        private volatile bool boStartCircleOscil = false;

        protected bool boStart = false;
        /// <summary>
        /// Sets every stop flag, gives each worker up to 100 ms to finish, aborts it, and clears
        /// the handle so a later start creates a new thread.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopCircleOscil = true;

            if (ThreadCircleOscil != null)
            {
                ThreadCircleOscil.Join(100);
                ThreadCircleOscil.Abort();
            }
            ThreadCircleOscil = null;

            boStopCalcFFT = boStopCalcSin = true;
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
        /// Entry point used by the base class to stop this window's threads.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// Applies the limit checkboxes to the oscilloscope axes now, with the same rules as after
        /// a received block: automatic where unchecked, X minimum 0 unless fixed.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            {
                if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
                {
                    mm.ModelOscil.Axes[0].Maximum = double.NaN;
                    mm.ModelOscil.Axes[0].Minimum = double.NaN;
                    mm.ModelOscil.Axes[1].Maximum = double.NaN;
                    mm.ModelOscil.Axes[1].Minimum = 0;
                }
            }
            oxypGraphOscil.ResetAllAxes();
            if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
            {
                oxypGraphOscil.ResetAllAxes();
            }
            else if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
            {
                if (cbYmax == true) mm.ModelOscil.Axes[0].Maximum = dYmax;
                if (cbYmin == true) mm.ModelOscil.Axes[0].Minimum = dYmin;
                if (cbXmax == true) mm.ModelOscil.Axes[1].Maximum = dXmax;
                if (cbXmin == true) mm.ModelOscil.Axes[1].Minimum = dXmin;
            }
            oxypGraphOscil.RefreshPlot(true);
        }
        /// <summary>
        /// Stores the chosen sampling index. While acquisition runs, the matching divider and the
        /// range are sent immediately with the same table as Start_Stop; when stopped, they are
        /// sent on the next Start.
        /// </summary>
        private void onFreqSampl(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int i = cb.SelectedIndex;
                iFreqSampl = (byte)i;

                if (boStart_Stop)
                {
                    iCountDiv = 20;
                    switch (iFreqSampl)
                    {
                        case 0:
                            iCountDiv = 8;
                            break;

                        case 1:
                            iCountDiv = 10;
                            break;

                        case 2:
                            iCountDiv = 20;
                            break;

                        case 3:
                            iCountDiv = 50;
                            break;

                        case 4:
                            iCountDiv = 100;
                            break;

                        case 5:
                            iCountDiv = 200;
                            break;
                        case 6:
                            iCountDiv = 250;
                            break;
                        case 7:
                            iCountDiv = 500;
                            break;
                        case 8:
                            iCountDiv = 1000;
                            break;

                        default:
                            break;
                    }


                    base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.FrequencyDiscritization, (UInt16)iCountDiv);
                    base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.SetTypeTypeMeasureAdc, iCheckPredel);
                }
            }
        }
        //*************

        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is the user's Documents plus the MainDir resource with doubled
            // backslashes collapsed. A previously stored path for this graph type overrides both
            // the folder and the file name.
            string strKatalog = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            strKatalog = strKatalog.Replace(@"\\", @"\");
            string strName = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Oscil_ADC2;
            string strPath = (string)proc.GetReesterData((byte)DataUserType.typeDG);
            if (!string.IsNullOrEmpty(strPath))
            {
                string strname_ = proc.GetFileName(strPath);
                if (!string.IsNullOrEmpty(strname_)) strName = strname_;
                string strkatalog_ = proc.GetDirectoryName(strPath);
                if (!string.IsNullOrEmpty(strkatalog_)) strKatalog = strkatalog_;
            }

            System.Windows.Forms.OpenFileDialog OpenDialog = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Oscil_ADC2,
                Filter = String.Format(Properties.Resources.strFilter_Oscil_ADC2, Properties.Resources.strFilter_Ext_Oscil_ADC2),
                FileName = strName,
                InitialDirectory = strKatalog
            };
            if (OpenDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && OpenDialog.FileName != "")
            {
                // Remembers the chosen file so the next dialog opens there.
                proc.SetReesterData((byte)DataUserType.typeDG, OpenDialog.FileName);

                LoadXmlFileGraph(OpenDialog.FileName);
                // Recomputes the marker width from the reloaded series and marker position.
                OnAnnotation(null, null);

                {
                    // After loading, the X minimum is also returned to automatic (NaN), unlike the
                    // redraw after a received block.
                    if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
                    {
                        mm.ModelOscil.Axes[0].Maximum = double.NaN;
                        mm.ModelOscil.Axes[0].Minimum = double.NaN;
                        mm.ModelOscil.Axes[1].Maximum = double.NaN;
                        mm.ModelOscil.Axes[1].Minimum = double.NaN;
                    }
                }
                if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                {
                    oxypGraphOscil.ResetAllAxes();
                }
                else if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
                {
                    if (cbYmax == true) mm.ModelOscil.Axes[0].Maximum = dYmax;
                    if (cbYmin == true) mm.ModelOscil.Axes[0].Minimum = dYmin;
                    if (cbXmax == true) mm.ModelOscil.Axes[1].Maximum = dXmax;
                    if (cbXmin == true) mm.ModelOscil.Axes[1].Minimum = dXmin;
                }
                oxypGraphOscil.RefreshPlot(true);
            }
        }
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // Same default folder logic as loading. The folder is created if needed, and the
            // suggested name carries the current day, month and year.
            string strKatalog = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            strKatalog = strKatalog.Replace(@"\\", @"\");
            string strPath = (string)proc.GetReesterData((byte)DataUserType.typeDG);
            if (!string.IsNullOrEmpty(strPath))
            {
                string strkatalog_ = proc.GetDirectoryName(strPath);
                if (!string.IsNullOrEmpty(strkatalog_)) strKatalog = strkatalog_;
            }
            proc.CheckCreateDirectory(strKatalog);

            DateTime dt = DateTime.Now;
            int iYear = dt.Year;
            int iMonth = dt.Month;
            int iDay = dt.Day;
            System.Windows.Forms.SaveFileDialog CreateDialog = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Oscil_ADC2,
                Filter = String.Format(Properties.Resources.strFilter_Oscil_ADC2, Properties.Resources.strFilter_Ext_Oscil_ADC2),
                FileName = @"RETOM_HF64_graph_" + iDay + "." + iMonth + "." + iYear + "." + Properties.Resources.strFilter_Ext_Oscil_ADC2,
                InitialDirectory = strKatalog
            };

            if (CreateDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && CreateDialog.FileName != "")
            {
                proc.SetReesterData((byte)DataUserType.typeDG, CreateDialog.FileName);
                SaveXmlFileGraph(CreateDialog.FileName);
            }
        }
        //*************

        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Writes the root RETOM-HF64 with Info (time, version), the base parameters and
            // Parametrs (limits with Used flags, device, sampling index, range, point count,
            // generator, meter, empty Zatuh), then Data_Graph_OSCIL with one Data_Graph per series
            // containing Point elements. LoadXmlFileGraph reads the same element and attribute
            // names, so renaming any of them breaks loading.
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool Result = true;
            try
            {
                XmlTextWriter textWriter = new XmlTextWriter(xmlfile, Encoding.GetEncoding("utf-8"));
                textWriter.Formatting = Formatting.Indented;
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("RETOM-HF64");

                textWriter.WriteStartElement("Info");
                // RoundtripKind keeps the time zone kind in the timestamp.
                textWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                textWriter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                textWriter.WriteEndElement(); // Info

                // Writes the base class parameters before this window's own block.
                WriteParametrs_RETOM(textWriter); //вызов из базового класса

                textWriter.WriteStartElement("Parametrs");

                textWriter.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                textWriter.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));

                textWriter.WriteStartElement("Window_Graph_MinX");
                textWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                // bool.ToString gives "True" or "False", which bool.TryParse accepts when loading.
                textWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                textWriter.WriteEndElement(); // Window_Graph_MinX

                textWriter.WriteStartElement("Window_Graph_MinY");
                textWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                textWriter.WriteEndElement(); // Window_Graph_MinY

                textWriter.WriteStartElement("Window_Graph_MaxX");
                textWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                textWriter.WriteEndElement(); // Window_Graph_MaxX

                textWriter.WriteStartElement("Window_Graph_MaxY");
                textWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                textWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                textWriter.WriteEndElement(); // Window_Graph_MaxY

                textWriter.WriteComment("Пара приборов");
                textWriter.WriteStartElement("Pribors");
                textWriter.WriteAttributeString("iCheckPribor", iCheckPribor.ToString(Ci));
                textWriter.WriteEndElement(); // Pribors

                textWriter.WriteComment("Частота дискретизации");
                textWriter.WriteStartElement("FreqDiskret");
                textWriter.WriteAttributeString("iFreqSampl", iFreqSampl.ToString(Ci));
                textWriter.WriteEndElement(); // FreqDiskret

                textWriter.WriteComment("Предел");
                textWriter.WriteStartElement("PredelPribor");
                textWriter.WriteAttributeString("iCheckPredel", iCheckPredel.ToString(Ci));
                textWriter.WriteEndElement(); // PredelPribor

                textWriter.WriteComment("Кол-во точек");
                textWriter.WriteStartElement("CountPoins");
                textWriter.WriteAttributeString("iCountPoints", iCountPoints.ToString(Ci));
                textWriter.WriteEndElement(); // CountPoins

                textWriter.WriteComment("Данные генератора");
                textWriter.WriteStartElement("Generator");
                textWriter.WriteAttributeString("F1", dF1.ToString(Ci));
                textWriter.WriteAttributeString("F2", dF2.ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteComment("Данные измерителя");
                textWriter.WriteStartElement("Izmeritel");
                // The range is written twice; the loader parses both and the later Izmeritel
                // element wins.
                textWriter.WriteAttributeString("Predel", ((byte)iCheckPredel).ToString(Ci));
                textWriter.WriteEndElement();

                textWriter.WriteComment("Данные для расчёта затухания");
                textWriter.WriteStartElement("Zatuh");
                textWriter.WriteEndElement();

                textWriter.WriteEndElement(); // Parametrs

                
                textWriter.WriteComment("Данные графиков");
                textWriter.WriteStartElement("Data_Graph_OSCIL");

                if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null && mm.ModelOscil.Series.Count > 0)
                {
                    try
                    {
                        LineSeries SLine;

                        // The marker position is stored only when annotation 0 exists.
                        if (mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
                        {
                            textWriter.WriteAttributeString("Marker_Horizontal_1",
                                ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(Ci));
                        }

                        // Count_Graph lets the loader skip the series block when it is below 1.
                        textWriter.WriteAttributeString("Count_Graph", mm.ModelOscil.Series.Count.ToString(Ci));

                        for (int iLS = 0; iLS < mm.ModelOscil.Series.Count; iLS++)
                        {
                            textWriter.WriteComment("Данные " + iLS.ToString(Ci) + " графика");
                            textWriter.WriteStartElement("Data_Graph");

                            SLine = (LineSeries)mm.ModelOscil.Series[iLS];

                            textWriter.WriteAttributeString("N", iLS.ToString(Ci));

                            textWriter.WriteAttributeString("Count_Points", SLine.Points.Count.ToString(Ci));
                            textWriter.WriteAttributeString("Title", SLine.Title);


                            // Point elements are written only for non-empty series and when the
                            // model has at least two axes. Count_Points still records the full
                            // count.
                            if (SLine.Points.Count > 0 && mm.ModelOscil.Axes.Count > 1)
                            {
                                {
                                    for (int iIndex = 0; iIndex < SLine.Points.Count; iIndex++)
                                    {
                                        // Each point is an empty element, so the writer closes it
                                        // as a self-closing tag. The loader relies on this: its
                                        // first end element inside a series is the closing
                                        // Data_Graph tag.
                                        textWriter.WriteStartElement("Point");
                                        textWriter.WriteAttributeString("GR", iLS.ToString(Ci));
                                        textWriter.WriteAttributeString("N", iIndex.ToString(Ci));
                                        textWriter.WriteAttributeString("X", SLine.Points[iIndex].X.ToString(Ci));
                                        double y = SLine.Points[iIndex].Y;
                                        textWriter.WriteAttributeString("Y", y.ToString(Ci));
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

                textWriter.WriteEndElement(); // Data_Graph_OSCIL

                textWriter.WriteEndElement(); // RETOM-HF64

                textWriter.WriteEndDocument();
                textWriter.Flush();
                textWriter.Close();
            }
            catch (Exception sex)
            {
                Console.WriteLine("запись графика Осциллограмма  " + sex.ToString());
                Result = false;
                MessageBox.Show("Не удалось произвести запись графика Осциллограмма РетомВЧ64." + sex.ToString(),
                                "Ошибка записи",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return Result;
        }
        /// <summary>
        /// Reads the XML written by SaveXmlFileGraph node by node and dispatches on element name.
        /// Values that fail to parse leave the current setting unchanged. Any exception shows an
        /// error box and returns false.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;
            bool Result = true;
            try
            {
                XmlTextReader textReader = new XmlTextReader(xmlfile);
                // DTD processing is prohibited, so a file with a DOCTYPE raises an exception
                // caught below.
                textReader.DtdProcessing = DtdProcessing.Prohibit;
                double D;
                int I;
                bool B = false;

                while (!textReader.EOF)
                {
                    textReader.Read();
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        switch (textReader.Name)
                        {
                            case "Info":
                                string strVersion = textReader.GetAttribute("SoftwareVersion");
                                // A version mismatch asks the user, with Yes as the default.
                                // Answering No closes the reader and returns false before any data
                                // is applied.
                                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != strVersion && 
                                    MessageBoxEx.Show("Версия файла графика Осциллограмма не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                    "Внимание", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning,
                                    System.Windows.MessageBoxResult.Yes, (uint)10e3, false) == System.Windows.MessageBoxResult.No)
                                {
                                    textReader.Close();
                                    return false;
                                }
                                break;
                            case "Parametrs":

                                B = false;
                                // NumberRetomProv and DateTimeProv from the file are applied only
                                // when boLoadRestore is false.
                                if (!boLoadRestore)
                                {
                                    int iNumberRetomProv;
                                    if (int.TryParse(textReader.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out iNumberRetomProv))
                                    {
                                        NumberRetomProv = iNumberRetomProv;
                                    }
                                    DateTime DTPr;
                                    if (DateTime.TryParse(textReader.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out DTPr))
                                    {
                                        DateTimeProv = DTPr;
                                    }
                                }
                                break;



                            case "Window_Graph_MinX":
                                // Limits are assigned through the properties, so the bound
                                // controls update as each value is read.
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out D))
                                {
                                    dXmin = D;
                                }
                                B = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out B))
                                {
                                    cbXmin = B;
                                }
                                break;

                            case "Window_Graph_MinY":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out D))
                                {
                                    dYmin = D;
                                }
                                B = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out B))
                                {
                                    cbYmin = B;
                                }
                                break;

                            case "Window_Graph_MaxX":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out D))
                                {
                                    dXmax = D;
                                }
                                B = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out B))
                                {
                                    cbXmax = B;
                                }
                                break;

                            case "Window_Graph_MaxY":
                                if (double.TryParse(textReader.GetAttribute("Value"), NumberStyles.Number, Ci, out D))
                                {
                                    dYmax = D;
                                }
                                B = false;
                                if (bool.TryParse(textReader.GetAttribute("Used"), out B))
                                {
                                    cbYmax = B;
                                }
                                break;

                            case "Generator":
                                if (double.TryParse(textReader.GetAttribute("F1"), NumberStyles.Number, Ci, out D))
                                {
                                    dF1 = D;
                                }
                                if (double.TryParse(textReader.GetAttribute("F2"), NumberStyles.Number, Ci, out D))
                                {
                                    dF2 = D;
                                }
                                break;

                            case "Izmeritel":
                                if (int.TryParse(textReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out I))
                                {
                                    // Through the setter, out-of-range values are forced back to 2
                                    // by onPredelU once the controls exist.
                                    iCheckPredel = (byte)I;
                                }
                                break;

                            case "Pribors":
                                if (int.TryParse(textReader.GetAttribute("iCheckPribor"), NumberStyles.Integer, Ci, out I))
                                {
                                    iCheckPribor = I;
                                }
                                break;

                            case "FreqDiskret":
                                if (int.TryParse(textReader.GetAttribute("iFreqSampl"), NumberStyles.Integer, Ci, out I))
                                {
                                    // Only the stored index is restored; the divider reaches the
                                    // device on the next Start or selection change.
                                    iFreqSampl = I;
                                }
                                break;

                            case "PredelPribor":
                                if (int.TryParse(textReader.GetAttribute("iCheckPredel"), NumberStyles.Integer, Ci, out I))
                                {
                                    iCheckPredel = (byte)I;
                                }
                                break;

                            case "CountPoins":
                                if (int.TryParse(textReader.GetAttribute("iCountPoints"), NumberStyles.Integer, Ci, out I))
                                {
                                    iCountPoints = (uint)I;
                                }
                                break;



                            // Restores the marker position and its text, formatted with two
                            // decimals plus the Y axis title. A Count_Graph below 1 skips the
                            // series. Each Data_Graph element selects its series by N, and an N
                            // beyond the existing series ends the series loop.
                            case "Data_Graph_OSCIL":

                                int kIter = 0;
                                if (double.TryParse(textReader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out D))
                                {
                                    if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
                                    {
                                        ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y = D;
                                        mm.ModelOscil.Annotations[0].Text = ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString("0.00 " + mm.ModelOscil.Axes[0].Title);
                                    }
                                }
                                if (int.TryParse(textReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out I))
                                {
                                    kIter = I;
                                }
                                if (kIter < 1) break;
                                // загрузка графика
                                while (textReader.Read())
                                {
                                    // Whitespace nodes are neither element nor end element and are
                                    // passed over. The closing Data_Graph_OSCIL tag ends this
                                    // loop.
                                    if (textReader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                    else if (textReader.NodeType == XmlNodeType.Element)
                                    {
                                        if (textReader.Name != "Data_Graph") break;

                                        int NumberGraph = 0;
                                        int imax = 0;

                                        if (int.TryParse(textReader.GetAttribute("N"), NumberStyles.Integer, Ci, out I))
                                        {
                                            NumberGraph = I;
                                        }
                                        if (mm == null || mm.ModelOscil == null || mm.ModelOscil.Series == null || mm.ModelOscil.Series.Count <= NumberGraph)
                                        {
                                            break;
                                        }
                                        LineSeries LS = (LineSeries)mm.ModelOscil.Series[NumberGraph];
                                        LS.Title = textReader.GetAttribute("Title") ?? string.Empty;
                                        // The target series is emptied before its points are read,
                                        // so a reload replaces rather than appends.
                                        LS.Points.Clear();
                                        if (int.TryParse(textReader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out I))
                                        {
                                            imax = I;
                                        }
                                        if (imax < 1) break;


                                        while (textReader.Read())
                                        {
                                            // Points are self-closing, so the first end element
                                            // reached here is the closing Data_Graph tag for this
                                            // series.
                                            if (textReader.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                            else if (textReader.NodeType == XmlNodeType.Element)
                                            {
                                                if (textReader.Name != "Point") break;

                                                // A point is added only when both X and Y parse;
                                                // otherwise it is skipped silently.
                                                if (proc.ReadDoubleTryParse(textReader, "X", out D, NumberStyles.Number))
                                                {
                                                    double px = D;
                                                    if (proc.ReadDoubleTryParse(textReader, "Y", out D, NumberStyles.Number))
                                                    {
                                                        double py = D;
                                                        AddPointToOscil_(px, py, NumberGraph);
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
                textReader.Close();
            }
            catch (Exception sex)
            {
                Console.WriteLine("загрузка графика Осциллограмма  " + sex.ToString());
                Result = false;
                MessageBox.Show("Не удалось произвести загрузку графика Осциллограмма РетомВЧ64." + sex.ToString(),
                                "Ошибка чтения или отсутствует файл",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return Result;
        }

        /// <summary>
        /// Refreshes the labels for the selected device, then tells the driver (OnPeregruzka) and
        /// the device (ChangeStatusDevice) about the new selection.
        /// </summary>
        private void onPribors(object sender, SelectionChangedEventArgs e)
        {
            SetTextForPredel(iCheckPredel, iCheckPribor);
            base.SendMsg(GroupMediator.messageDRV, (long)RetomHF64_Command.OnPeregruzka, iCheckPribor);
            base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.ChangeStatusDevice, iCheckPribor, iCheckPredel, iCheckACDC);
        }


        private void ___Button___Button22__Click(object sender, RoutedEventArgs e)
        {
            // Sends the reArm command on the messageRBC channel.
            base.SendMsg(GroupMediator.messageRBC, (long)RetomHF64_Command.reArm);
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // The bitmap is saved only when proc.GetFilename returns a name, and the containing
            // folder is then opened.
            string fn = proc.GetFilename((byte)GroupMediator.DataUserType.typeDG, ".png files|*.png", DataUserFileType.defPNG, true);
            if (fn != null)
            {
                oxypGraphOscil.SaveBitmap(fn, 0, 0);
                proc.OpenContainingFolder(fn);
            }
        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Refuses to open the table when all series together have no points.
            if (mm == null || mm.ModelOscil == null) return;
            if (mm.ModelOscil.Series == null) return;
            if (mm.ModelOscil.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count) == 0)
            {
                MessageBoxEx.Show("Нет данных для таблицы",
                    "Внимание !!!",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk,
                    System.Windows.MessageBoxResult.OK, (uint)10e3, false);
                return;
            }

            // The plot is saved as XAML to a temporary file, and the table window takes that path.
            // A save failure is ignored.
            string tmpPathFileGraph = proc.CheckCreateTmpFile("rethf64.tmp", (byte)0
                , (byte)GroupMediator.TypeWG.Oscill);
            string strXamlGraphFile = tmpPathFileGraph;

            if (oxypGraphOscil == null) throw new ArgumentNullException("plot");
            try
            {
                oxypGraphOscil.SaveXaml(strXamlGraphFile);
            }
            catch (Exception)
            {
            }

            wTableGraph wTG = new wTableGraph
            {
                GraphHeight = oxypGraphOscil.ActualHeight,
                GraphWidth = oxypGraphOscil.ActualWidth,
                TypeDG = (byte)GroupMediator.TypeWG.Oscill,
                PathXamlGraphFile = strXamlGraphFile,
                DateTimeProv = base.DateTimeProv,
                NumberRetomProv = base.NumberRetomProv
            };

            // The table binds directly to ModelOscil and reads its series, using the format string
            // "0.000000 NO".
            wTG.BindData(mm.ModelOscil, "0.000000 NO", (byte)0, (byte)0);
            wTG.ShowDialog();
        }


        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            // Prints the oscilloscope model with NaN width and height.
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelOscil, double.NaN, double.NaN);
        }

        /// <summary>
        /// The setter calls onAverage to sync the two toggles.
        /// </summary>
        public byte bAverage
        {
            get { return _boAverage; }
            set { _boAverage = value;onAverage(); }
        }
        /// <summary>
        /// Checks the toggle matching bAverage. Any other value checks ON and assigns bAverageOn,
        /// which runs this method once more through the setter.
        /// </summary>
        private void onAverage() 
        {
            if (Average_OFF != null && Average_ON != null)
            {
                if (Average_OFF.IsChecked != null) Average_OFF.IsChecked = false;
                if (Average_ON.IsChecked != null) Average_ON.IsChecked = false;

                switch (bAverage)
                {
                    case (byte)GroupMediator.OnOffAverage.bAverageOff:
                        if (Average_OFF.IsChecked != null) Average_OFF.IsChecked = true;
                        break;
                    case (byte)GroupMediator.OnOffAverage.bAverageOn:
                        if (Average_ON.IsChecked != null) Average_ON.IsChecked = true;
                        break;
                    default:
                        Average_ON.IsChecked = true;
                        bAverage = (byte)GroupMediator.OnOffAverage.bAverageOn;
                        break;
                }
            }
        }

        /// <summary>
        /// Click handler for the averaging toggles. It keeps exactly one checked, and bAverage
        /// becomes 1 with ON checked if both are cleared. It then sends InfoExtremumMinimumMaximum
        /// when bAverage equals bAverageOn, otherwise InfoExtremumMaximum.
        /// </summary>
        private void onAverage(object sender, RoutedEventArgs e)
        {

            ToggleButton Check = (ToggleButton)sender;
            if (Check != null)
            {
                switch (Check.Name)
                {
                    case "Average_OFF":
                        if (Average_OFF.IsChecked != null && (bool)Average_OFF.IsChecked)
                        {
                            bAverage = (byte)GroupMediator.OnOffAverage.bAverageOff;
                            Average_ON.IsChecked = false;
                        }
                        break;

                    case "Average_ON":
                        if (Average_ON.IsChecked != null)
                        {
                            if ((bool)Average_ON.IsChecked)
                            {
                                bAverage = (byte)GroupMediator.OnOffAverage.bAverageOn;
                                Average_OFF.IsChecked = false;
                            }
                        }
                        break;
                }
            }

            if (Average_ON.IsChecked != null && Average_OFF.IsChecked != null && (!(bool)Average_OFF.IsChecked) && (!(bool)Average_ON.IsChecked))
            {
                bAverage = 1;
                Average_ON.IsChecked = true;
            }

            if (bAverage == (byte)GroupMediator.OnOffAverage.bAverageOn)
            {
                base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.InfoExtremumMinimumMaximum);
            }
            else
            {
                base.SendMsg(GroupMediator.messageWih, (long)RetomHF64_Command.InfoExtremumMaximum);
            }
        }

        private void ___Button___Button23__Click(object sender, RoutedEventArgs e)
        {
            // Sends SetMapReleyPribor with no parameters.
            SendMsg(GroupMediator.messageWih,
(long)RetomHF64_Command.SetMapReleyPribor);
        }

    }
}
