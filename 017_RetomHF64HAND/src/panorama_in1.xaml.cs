/*
 * Runs a spectrum view in a WPF window and plots it with OxyPlot. Start_Stop sends the setup
 * messages and calls Shot, which allocates arr2 and requests a block of samples. ReceiveMsg copies
 * the array delivered with command 905 into arr2 and starts DoCalcFFT on a worker thread.
 * DoCalcFFT computes the wideband RMS and a windowed spectrum, fills table 0 of MainTc, refines
 * the three largest peaks and finally sets boCircleReady. In cyclic mode DoCircleOscil polls
 * boCircleReady to request the next block. Each marker move restarts DoCalcRMS on the same arr2,
 * and settings and points can be saved to and loaded from XML.
 */
using System;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.Data;

using System.IO;

using System.Linq;

using System.Text;



using System.Windows;



using System.Windows.Media.Imaging;


using System.Windows.Controls;

using System.Windows.Controls.Primitives;



using System.Resources;


using proc_func_const;

using common_proc.Controls;

using DrvRetHF64;



using System.Threading;



using Microsoft.Win32;

using System.Xml;




using common_proc;



using System.Xml.Serialization;

using System.Reflection;



using System.Windows.Threading;


using System.Globalization;



using Proc;

using System.Windows.Markup;



using OxyPlot;





namespace RetomHF64_HAND

{
    /// <summary>

    /// Interaction logic for Panorama_ADC1.xaml

    /// </summary>

    public partial class Panorama_ADC1 : WindowPribor

    {

        /// <summary>
        /// Amplitude of the first tone that DoCalcSin writes into arr2. It is static, so every
        /// instance of the window shares it.
        /// </summary>
        public static double dA1{get; set;}



        /// <summary>
        /// Frequency in Hz of the first synthetic tone. DoCalcSin divides the sample index by
        /// sample_rate * 1000, so with sample_rate 2500 and this value at 100000, one period spans
        /// 25 samples.
        /// </summary>
        public static double dF1__{get; set;}



        /// <summary>
        /// Amplitude of the second synthetic tone. DoCalcSin adds it to the first tone in every
        /// sample.
        /// </summary>
        public static double dA2{get; set;}



        /// <summary>
        /// Frequency in Hz of the second synthetic tone. The constructor puts it 5000 Hz above the
        /// first tone.
        /// </summary>
        public static double dF2__{get; set;}



        public static double dFc__{get; set;}



        /// <summary>
        /// Sampling rate in thousands of samples per second, since every frequency calculation
        /// multiplies it by 1000; the default 2500 means 2.5e6 samples per second. CalcFreqSmpl
        /// sets it from iFreqSampl. It is static, so worker threads and other instances read the
        /// same value.
        /// </summary>
        public static double sample_rate{get; set;}





        /// <summary>
        /// Vertical offset passed as OffsetY to every spectrum point that DoCalcFFT adds.
        /// CalcOporaV derives it from dOpora and the view type, and Start_Stop calls CalcOporaV
        /// when acquisition starts.
        /// </summary>
        double Opora;



        double _dOpora;

        /// <summary>
        /// The setter pushes the value to tbOpora, then calls onLostFocusOpora with null arguments,
        /// the same path a focus loss on that box takes.
        /// </summary>
        public double dOpora

        {

            get{return _dOpora;}

            set { _dOpora = value; UpdateDataFrameworkElement (tbOpora); onLostFocusOpora(null, null); }

        }



        /// <summary>
        /// Backing stores for the error labels. vErr is the summary, and vErr1 to vErr9 each drive
        /// one label through its property setter.
        /// </summary>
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
        /// Marker frequency shown in tbFц. It mirrors the X of the first plot annotation in both
        /// directions.
        /// </summary>
        double _dFц;

        /// <summary>
        /// Width of the selective band centred on the marker, in the units of the frequency axis.
        /// It is static, so the value carries over between instances.
        /// </summary>
        static double _dSelect_Polosa;

        /// <summary>
        /// Cable selection. Any nonzero value makes DoCalcFFT pass every spectrum point through
        /// Correct_C_Cable.
        /// </summary>
        int _iCk;

        /// <summary>
        /// Whether the middle input range may be selected. CheckPredel sets it from the driver
        /// parameters, and the setter toggles the visibility of MidPredel.
        /// </summary>
        bool _boPredel;

        /// <summary>
        /// Fixed axis limits that apply only when the matching cb flag below is set. They are
        /// static, so instances share them and they outlive this window.
        /// </summary>
        static double _dXmin;

        static double _dXmax;

        static double _dYmin;

        static double _dYmax;

        /// <summary>
        /// Per-limit switches. When all four are false the plot autoscales; otherwise each set flag
        /// pins one axis limit to its stored value.
        /// </summary>
        bool _cbXmin;

        bool _cbXmax;

        bool _cbYmin;

        bool _cbYmax;

        /// <summary>
        /// Selected input index. It is sent as a byte with message codes 20/21 at start and
        /// whenever the selection changes while running.
        /// </summary>
        int _iRin;

        /// <summary>
        /// Combo index that CalcFreqSmpl maps to a sample_rate and iCountDiv pair.
        /// </summary>
        int _iFreqSampl;

        /// <summary>
        /// Input range code. onPredelU keeps it to 1, 2 or 3 and forces any other value to 2.
        /// </summary>
        byte _iPredelU;

        /// <summary>
        /// Length of the sample block that Shot allocates in arr2. cbDegree2 and a loaded file set
        /// it to twice iCountPoints, and Start_Stop clamps it to 1024..16777216.
        /// </summary>
        ulong _iCountPoints_;

        /// <summary>
        /// Power-of-two selector: iCountPoints becomes 2 to the power of this value plus 10, so 0
        /// gives 1024 and 3 gives 8192.
        /// </summary>
        static uint _iDegree2_;

        /// <summary>
        /// Y axis type that SetTitleY interprets: 0 for volts, 1 and 2 for the two decibel scales.
        /// </summary>
        static uint _iTypeView;

        /// <summary>
        /// Second view selector shown in cbTypeView2. Its setter also overwrites iTypeView.
        /// </summary>
        static uint _iTypeView2;

        /// <summary>
        /// Previous cbTypeView2 index. onTypeView2 needs it to convert dOpora from the old scale
        /// before switching.
        /// </summary>
        public uint oldiTypeView2;

        /// <summary>
        /// Window function index passed to Proc.Fourier.Window and Proc.Fourier.koefWindow before
        /// each spectrum.
        /// </summary>
        static int _iTypeWindow;

        /// <summary>
        /// Lower and upper limits of the plotted frequency range. Every assignment through dF1 or
        /// dF2 re-runs CheckErrorsParam.
        /// </summary>
        double _dF1_;

        double _dF2_;

        double _dFpolosa_;

        /// <summary>
        /// Holds the plot model. It is also the window's DataContext, so XAML bindings resolve
        /// against it.
        /// </summary>
        ViewModelPanorama mm;

        /// <summary>
        /// Results of the last marker-band calculation. DoCalcRMS writes them through the UI
        /// dispatcher.
        /// </summary>
        double _dRMS_;

        double _dBm0_;

        double _dBn_;

        double _dmax_пик_;

        double _dmax_пик_db_;

        /// <summary>
        /// Results of the last wideband RMS calculation. DoCalcFFT writes them through the UI
        /// dispatcher.
        /// </summary>
        double _dRMS_широк_;

        double _dBm0__широк;

        double _dBn__широк;

        /// <summary>
        /// Frequency at which the last marker-band level was taken.
        /// </summary>
        double _dFmarker_;



        /// <summary>
        /// Runs DoCalcRMS. OnAnnotation replaces this thread whenever the marker or band moves.
        /// </summary>
        Thread ThreadCalcRMS;

        /// <summary>
        /// Sample block shared by the UI thread and every worker. Shot and the 905 handler replace
        /// it with new arrays; DoCalcFFT, CorrectMax and FindMaxAmpl read it; DoCalcRMS copies it
        /// before use.
        /// </summary>
        double[] arr2;

        double[] arr2_Last;

        /// <summary>
        /// Runs DoCalcSin. boStopCalcSin tells it to end its fill loop.
        /// </summary>
        Thread ThreadCalcSin;

        volatile bool boStopCalcSin;

        /// <summary>
        /// Runs DoCalcFFT. boStopCalcFFT is checked at every stage, and the 905 handler ignores new
        /// data while it is true.
        /// </summary>
        Thread ThreadCalcFFT;

        volatile bool boStopCalcFFT;

        bool boDoEv;

        /// <summary>
        /// Toggle states of the synthetic-signal and spectrum buttons. CalcSin and CalcFFT flip
        /// them and start or stop the matching thread.
        /// </summary>
        public static bool boCalcSin;

        public static bool boCalcFFT;

        /// <summary>
        /// True while acquisition is running. It gates acceptance of 905 data, and it makes range,
        /// input and sampling changes resend their settings to the device.
        /// </summary>
        volatile bool boStart_Stop;

        /// <summary>
        /// Toggle state of cyclic acquisition, flipped on each AutoShot call.
        /// </summary>
        volatile bool boStart_StopCircle;

        /// <summary>
        /// Handshake between processing and requests. Shot refuses to request unless this is true,
        /// then clears it. It becomes true again when DoCalcFFT finishes, when no usable data
        /// arrived, on command 84, or when the threads are stopped.
        /// </summary>
        volatile bool boCircleReady;

        /// <summary>
        /// Thread running DoCircleOscil, with three flags: boStopCircleOscil ends the loop,
        /// boStartCircleOscil switches it from idling to requesting, and boStartDoCircleOscil
        /// reports that the loop body is executing.
        /// </summary>
        Thread ThreadCircleOscil;

        volatile bool boStopCircleOscil;

        volatile bool boStartCircleOscil;

        volatile bool boStartDoCircleOscil;

        /// <summary>
        /// View type to apply to the next block. onTypeView sets it while running, and the 905
        /// handler copies it into iTypeViewStep just before DoCalcFFT starts, so each block is
        /// processed with a single Y scale.
        /// </summary>
        uint iTypeViewNextStep;

        /// <summary>
        /// View type in effect for the block being processed. It also selects the type codes given
        /// to that block's points.
        /// </summary>
        uint iTypeViewStep;

        bool boShot;



        /// <summary>
        /// One measurement table per plot series. The constructor binds series t to table t, so
        /// adding a point to a table draws it.
        /// </summary>
        readonly TablesCollectionPanorama MainTc = new TablesCollectionPanorama();

        /// <summary>
        /// Starts true, so no marker-band worker counts as running before the first OnAnnotation.
        /// </summary>
        volatile bool boStopCalcRMS = true;

        /// <summary>
        /// The dFц setter clears this while it calls onLostFocusFц. That stops OnMoveLine from
        /// writing the annotation's X back into dFц and re-entering the setter.
        /// </summary>
        bool boChange_dFц = true;

        /// <summary>
        /// Sizes for the synthetic signal. DoCalcSin rounds each one through Make2inX and fills
        /// countMaxEl_2 samples.
        /// </summary>
        int countBase = 65536;

        int countMaxEl_1 = 2097152;

        int countMaxEl_2 = 4194304;

        /// <summary>
        /// Time of the last progress step. Many processing steps refresh it, and DoCircleOscil
        /// forces a new request when more than 10 s pass without a refresh.
        /// </summary>
        DateTime startTime = DateTime.Now;

        /// <summary>
        /// Invariant culture used for every number written to or read from the graph XML, so
        /// decimal separators do not depend on the user's locale.
        /// </summary>
        readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Value sent with every data request (message 20, command 48).
        /// </summary>
        uint uiTimeWait = 10;

        /// <summary>
        /// Set true by command 84 and false by command 50. 905 data is processed only while it is
        /// false.
        /// </summary>
        bool boNextErr = true;



        /// <summary>
        /// Each vErr setter stores the value and refreshes its own label, so assigning a Visibility
        /// is enough to show or hide that error text.
        /// </summary>
        public Visibility vErr

        {

            get { return _vErr; }

            set { _vErr = value; UpdateVisibleDataFrameworkElement(lbErr); }

        }



        public Visibility vErr1

        {

            get { return _vErr1; }

            set { _vErr1 = value; UpdateVisibleDataFrameworkElement(lbErr1); }

        }



        public Visibility vErr2

        {

            get { return _vErr2; }

            set { _vErr2 = value; UpdateVisibleDataFrameworkElement(lbErr2); }

        }



        public Visibility vErr3

        {

            get { return _vErr3; }

            set { _vErr3 = value; UpdateVisibleDataFrameworkElement(lbErr3); }

        }



        public Visibility vErr4

        {

            get { return _vErr4; }

            set { _vErr4 = value; UpdateVisibleDataFrameworkElement(lbErr4); }

        }



        public Visibility vErr5

        {

            get { return _vErr5; }

            set { _vErr5 = value; UpdateVisibleDataFrameworkElement(lbErr5); }

        }



        public Visibility vErr6

        {

            get { return _vErr6; }

            set { _vErr6 = value; UpdateVisibleDataFrameworkElement(lbErr6); }

        }



        public Visibility vErr7

        {

            get { return _vErr7; }

            set { _vErr7 = value; UpdateVisibleDataFrameworkElement(lbErr7); }

        }



        public Visibility vErr8

        {

            get { return _vErr8; }

            set { _vErr8 = value; UpdateVisibleDataFrameworkElement(lbErr8); }

        }



        public Visibility vErr9

        {

            get { return _vErr9; }

            set { _vErr9 = value; UpdateVisibleDataFrameworkElement(lbErr9); }

        }



        /// <summary>

        /// Проверка параметров

        /// </summary>

        public override bool CheckErrorsParam()

        {

            // The base check runs first. This override then recomputes every error label and
            // returns true only when no error is visible.
            base.CheckErrorsParam();

            // Reads the two properties once, so each comparison uses the same pair. With the
            // constructor values 20 and 1.2e+06, vErr1 stays collapsed because 20 is below
            // 1.2e+06.
            double f1 = dF1;

            double f2 = dF2;

            vErr1 = f1 >= f2 ? Visibility.Visible : Visibility.Collapsed;

            vErr3 = f1 > dF1max ? Visibility.Visible : Visibility.Collapsed;

            vErr2 = f1 < dF1min ? Visibility.Visible : Visibility.Collapsed;

            vErr5 = f2 > dF2max ? Visibility.Visible : Visibility.Collapsed;

            vErr4 = f2 < dF2min ? Visibility.Visible : Visibility.Collapsed;

            // Labels 6 to 9 are always collapsed here, so the summary depends only on the five
            // frequency checks above.
            vErr6 = Visibility.Collapsed;

            vErr7 = Visibility.Collapsed;

            vErr8 = Visibility.Collapsed;

            vErr9 = Visibility.Collapsed;

            vErr = (vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible ||
                    vErr4 == Visibility.Visible || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible ||
                    vErr7 == Visibility.Visible || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible)
                    ? Visibility.Visible : Visibility.Collapsed;

            // The dF1 and dF2 setters call this method from the constructor before
            // InitializeComponent, when btnStartStop is still null. Once the button exists, it is
            // disabled while any error is shown.
            if (btnStartStop != null)

                btnStartStop.IsEnabled = vErr != Visibility.Visible;

            return vErr == Visibility.Collapsed;

        }



        public double dFц

        {

            get { return _dFц; }

            set

            {

                _dFц = value;

                UpdateDataFrameworkElement(tbFц);

                // Suppresses the write-back in OnMoveLine during the call below. Without it,
                // OnMoveLine would assign dFц again and recurse through this setter.
                boChange_dFц = false;

                onLostFocusFц(null, null);

                boChange_dFц = true;

            }

        }



        public double dSelect_Polosa

        {

            get { return _dSelect_Polosa; }

            // A new width moves the band-edge annotations through OnMoveLine, which also restarts
            // the marker-band calculation.
            set { _dSelect_Polosa = value; UpdateDataFrameworkElement(select_polosa); OnMoveLine(null, null); }

        }



        public int iCk

        {

            get { return _iCk; }

            set { _iCk = value; UpdateDataFrameworkElement(cbСкабеля); }

        }



        public bool boPredel

        {

            get { return _boPredel; }

            set

            {

                _boPredel = value;

                UpdateVisibleDataFrameworkElement(MidPredel);

                // NotifyPropertyChanged lets XAML bindings on boPredel update, on top of the
                // direct visibility refresh of MidPredel.
                NotifyPropertyChanged("boPredel");

            }

        }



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



        public int iRin

        {

            get { return _iRin; }

            set { _iRin = value; UpdateDataFrameworkElement(cbRin_Izm); }

        }



        public int iFreqSampl

        {

            get { return _iFreqSampl; }

            set { _iFreqSampl = value; UpdateDataFrameworkElement(cbFreqSampl); }

        }



        public byte iPredelU

        {

            get { return _iPredelU; }

            // The setter synchronises the range radio buttons through onPredelU(). An out-of-range
            // value is replaced by 2 there, which re-enters this setter once.
            set { _iPredelU = value; onPredelU(); }

        }



        /// <summary>
        /// Divider count sent to the device with message 20/53. CalcFreqSmpl always sets it
        /// together with sample_rate.
        /// </summary>
        public static int iCountDiv { get; set; }



        /// <summary>
        /// Number of points for the chosen resolution. The block length _iCountPoints_ is twice
        /// this value.
        /// </summary>
        public static uint iCountPoints { get; set; }



        public uint iDegree2_

        {

            get { return _iDegree2_; }

            set { _iDegree2_ = value; UpdateDataFrameworkElement(cbDegree2); }

        }



        public uint iTypeView

        {

            get { return _iTypeView; }

            set { _iTypeView = value; UpdateDataFrameworkElement(cbTypeView); }

        }



        public uint iTypeView2

        {

            get { return _iTypeView2; }

            set

            {

                _iTypeView2 = value;

                // Keeps iTypeView in step, so a view type loaded from a file updates both combo
                // boxes.
                iTypeView = value;

                UpdateDataFrameworkElement(cbTypeView2);

            }

        }



        public int iTypeWindow

        {

            get { return _iTypeWindow; }

            set { _iTypeWindow = value; UpdateDataFrameworkElement(cbWindow); }

        }



        public double dF1

        {

            get { return _dF1_; }

            set

            {

                _dF1_ = value;

                if (tbF1 != null)

                {

                    // The binding target is refreshed by hand because assigning the backing field
                    // does not notify the view. The null checks cover assignments made before
                    // InitializeComponent.
                    System.Windows.Data.BindingExpression be = tbF1.GetBindingExpression(TextBox.TextProperty);

                    if (be != null)

                        be.UpdateTarget();

                }

                // Every assignment re-validates the frequency range, including the swap in
                // Start_Stop and values read from a file.
                CheckErrorsParam();

            }

        }



        public double dF2

        {

            get { return _dF2_; }

            set

            {

                _dF2_ = value;

                if (tbF2 != null)

                {

                    System.Windows.Data.BindingExpression be = tbF2.GetBindingExpression(TextBox.TextProperty);

                    if (be != null)

                        be.UpdateTarget();

                }

                // Re-validates the range after F2 changes, with the same rules as dF1.
                CheckErrorsParam();

            }

        }



        public double dFpolosa

        {

            get { return _dFpolosa_; }

            set { _dFpolosa_ = value; }

        }



        void OnPolosa(object sender, EventArgs e)

        {

            // Copies mm.dddd into dFpolosa, but only once the view model exists.
            if (mm != null)

                dFpolosa = mm.dddd;

        }



        public double dRMS

        {

            get { return _dRMS_; }

            set { _dRMS_ = value; UpdateDataFrameworkElement(tbRMS); }

        }



        public double dBm0

        {

            get { return _dBm0_; }

            set { _dBm0_ = value; UpdateDataFrameworkElement(tbdBm0); }

        }



        public double dBn

        {

            get { return _dBn_; }

            set { _dBn_ = value; UpdateDataFrameworkElement(tbdBn); }

        }



        public double dmax_пик

        {

            get { return _dmax_пик_; }

            set

            {

                _dmax_пик_ = value;

                UpdateDataFrameworkElement(tbmax_пик);

                // Negative values, including the double.MinValue used when readouts are reset,
                // give double.MinValue in decibels. Otherwise the result is 10·log10(v²·1000/75),
                // so 1 gives about 11.25 and 0.5 gives about 5.23.
                if (value >= 0)

                {

                    dmax_пик_db = 10 * Math.Log10(value * value * 1000 / 75.0);

                    return;

                }

                dmax_пик_db = double.MinValue;

            }

        }



        public double dmax_пик_db

        {

            get { return _dmax_пик_db_; }

            set { _dmax_пик_db_ = value; UpdateDataFrameworkElement(tbmax_пик_db); }

        }



        public double dRMS_широк

        {

            get { return _dRMS_широк_; }

            set { _dRMS_широк_ = value; UpdateDataFrameworkElement(tbRMS_широк); }

        }



        public double dBm0_широк

        {

            get { return _dBm0__широк; }

            set { _dBm0__широк = value; UpdateDataFrameworkElement(tbdBm0_широк); }

        }



        public double dBn_широк

        {

            get { return _dBn__широк; }

            set { _dBn__широк = value; UpdateDataFrameworkElement(tbdBn_широк); }

        }



        public double dFmarker

        {

            get { return _dFmarker_; }

            set { _dFmarker_ = value; UpdateDataFrameworkElement(tbFmarker); }

        }



        void onChangeFц(object sender, TextChangedEventArgs e)

        {

            // Text changes while the box has focus are ignored, so each keystroke does not move
            // the marker. Programmatic changes apply at once, and the typed value applies on focus
            // loss.
            TextBoxDigital tb = sender as TextBoxDigital;

            if (tb != null && tb.IsFocused)

                return;

            onLostFocusFц(sender, e);

        }



        void onLostFocusFц(object sender, RoutedEventArgs e)

        {

            // Requires at least one annotation. Annotation 0 is the vertical marker whose X is the
            // marker frequency.
            if (mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Annotations != null && mm.ModelPanorama.Annotations.Count > 0)

            {

                ((LineAnnotation)mm.ModelPanorama.Annotations[0]).X = dFц;

                // The label reuses the frequency axis title as a literal unit suffix in the number
                // format, so 100000 with title Гц is shown as 100000.00 Гц.
                if (mm.ModelPanorama.Axes.Count > 1)

                    mm.ModelPanorama.Annotations[0].Text = string.Format("{0}", ((LineAnnotation)mm.ModelPanorama.Annotations[0]).X.ToString(string.Format("0.00 {0}", mm.ModelPanorama.Axes[1].Title)));

                // Restarts the marker-band level and then realigns the band edges. OnMoveLine
                // calls OnAnnotation again, so the worker is restarted twice on this path.
                OnAnnotation(null, null);

                OnMoveLine(null, null);

                oxypGraphPanorama.RefreshPlot(false);

            }

        }



        void onChangeOpora(object sender, TextChangedEventArgs e)

        {

            TextBoxDigital tb = sender as TextBoxDigital;

            if (tb != null && tb.IsFocused)

                return;

            onLostFocusOpora(sender, e);

        }



        void onLostFocusOpora(object sender, RoutedEventArgs e)

        {

        }



        /// <summary>

        /// Расчёт селективного уровня в полосе маркера

        /// </summary>

        public void DoCalcRMS()

        {

            // Works on a private copy because the UI thread may replace arr2 with a new block
            // while this worker runs.
            double[] arr = new double[arr2.Length];

            Array.Copy(arr2, arr, arr.Length);

            // The spectrum of the whole block is taken without a window. The loop below reads its
            // first half as bins spaced sample_rate·1000/N apart.
            Complex[] spectr = Proc.Fourier.FFT(arr);

            // OnAnnotation sets boStopCalcRMS before starting a replacement, so a superseded
            // worker exits here or inside the loop.
            if (boStopCalcRMS)

                return;

            Complex[] band = new Complex[spectr.Length];

            // The band is centred on the marker annotation's current X rather than on dFц.
            double dFc = ((LineAnnotation)mm.ModelPanorama.Annotations[0]).X;

            double fMin = dFc - dSelect_Polosa / 2;

            double fMax = dFc + dSelect_Polosa / 2;

            // Bin spacing in Hz; sample_rate 2500 with N 2048 gives 1220.7 Hz.
            double step = sample_rate * 1000 / arr.Length;

            // The scan starts one bin below the bin containing fMin. With the marker at 100000 Hz
            // and a 3100 Hz band, 98450 / 1220.7 = 80.6, so the scan starts at 79. The loop keeps
            // bins 81 to 83 (98877 to 101318 Hz) and stops at bin 84.
            int iStart = (int)(fMin / proc_func_const.proc.CheckZero(step, 1e-06)) - 1;

            if (iStart < 0)

                iStart = 0;

            int half = arr.Length / 2;

            double sum = 0;

            for (int i = iStart; i < half; i++)

            {

                if (boStopCalcRMS)

                    return;

                double f = step * i;

                if (f < fMin)

                    continue;

                if (f > fMax)

                    break;

                band[i].Im = spectr[i].Im;

                band[i].Re = spectr[i].Re;

                double pow = spectr[i].Re * spectr[i].Re + spectr[i].Im * spectr[i].Im;

                // Converts the bin magnitude to the RMS of a sine at that bin: 2|X|/N is its peak
                // amplitude, which is then divided by √2.
                double ampl = 2.0 * Math.Sqrt(pow) / arr.Length / Math.Sqrt(2.0);

                sum += ampl * ampl;

            }

            // The band level is the square root of the summed squares, which is the combined RMS
            // of all components inside the band. An empty band gives 0.
            sum = Math.Sqrt(sum);

            double RMS = sum;

            // Posts the level as a status text with codes 10001/1.
            SendMsg(10001, 1, string.Format("селек метод 2 {0} {1}", sum, DateTime.Now), null, null, null, null, null);

            // Results go through BeginInvoke because the property setters refresh WPF controls,
            // which only the UI thread may touch.
            Dispatcher.BeginInvoke((Action)(() =>

            {

                dFmarker = dFc;

                dRMS = RMS;

                // Computes 10·log10(V²·1000/75), floored at -100. RMS 1 gives 10·log10(1000/75),
                // about 11.25.
                dBm0 = 10 * Math.Log10(proc_func_const.proc.CheckZero(RMS * RMS, 1e-12) * 1000 / 75.0);

                if (dBm0 < -100)

                    dBm0 = -100;

                // Computes 20·log10(V/0.7745966692414834), floored at -100. RMS 1 gives about
                // 2.22, and RMS 0.7745966692414834 gives 0.
                dBn = 20 * Math.Log10(proc_func_const.proc.CheckZero(RMS, 1e-12) / 0.7745966692414834);

                if (dBn < -100)

                    dBn = -100;

                SendMsg(10001, 1, string.Format("Стоп вычичления селек {0}", DateTime.Now), null, null, null, null, null);

            }));

        }



        void OnAnnotation(object sender, EventArgs e)

        {

            // With no block, or one under 2048 samples, the previous readouts stay untouched.
            if (arr2 == null || arr2.Length < 2048)

                return;

            // Signals the running worker, waits up to 100 ms, then aborts it, so at most one
            // DoCalcRMS thread works at a time.
            boStopCalcRMS = true;

            if (ThreadCalcRMS != null)

            {

                ThreadCalcRMS.Join(100);

                ThreadCalcRMS.Abort();

            }

            ThreadCalcRMS = null;

            // Cleared only after the old thread is gone; otherwise the new worker would see the
            // stop request and return at once.
            boStopCalcRMS = false;

            ThreadCalcRMS = new Thread(DoCalcRMS);

            ThreadCalcRMS.Start();

        }



        void OnMoveLine(object sender, OxyMouseEventArgs e)

        {

            if (mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Annotations != null)

            {

                if (mm.ModelPanorama.Annotations.Count > 0)

                {

                    // Annotation 0 is the marker. Unless the dFц setter is driving this call, its
                    // X is copied into dFц, which refreshes the text box.
                    LineAnnotation la = (LineAnnotation)mm.ModelPanorama.Annotations[0];

                    if (boChange_dFц)

                        dFц = la.X;

                    // Writes the marker label to the console on every move.
                    Console.WriteLine("Позиция X =  " + mm.ModelPanorama.Annotations[0].Text);

                }

                // Annotations 1 and 2, when present, are the band edges, placed half the band
                // width either side. With the marker at 100000 and dSelect_Polosa at 3100, they
                // sit at 98450 and 101550.
                if (mm.ModelPanorama.Annotations.Count > 1)

                    ((LineAnnotation)mm.ModelPanorama.Annotations[1]).X = ((LineAnnotation)mm.ModelPanorama.Annotations[0]).X - dSelect_Polosa / 2;

                if (mm.ModelPanorama.Annotations.Count > 2)

                    ((LineAnnotation)mm.ModelPanorama.Annotations[2]).X = ((LineAnnotation)mm.ModelPanorama.Annotations[0]).X + dSelect_Polosa / 2;

                // Any marker or band move restarts the marker-band level on the current block.
                OnAnnotation(null, null);

                // Only programmatic calls, which pass a null sender, redraw here; mouse-driven
                // calls skip the redraw.
                if (sender == null && oxypGraphPanorama != null)

                    oxypGraphPanorama.RefreshPlot(false);

            }

            // Marks the mouse event handled, so the plot applies no further handling to the same
            // move.
            if (e != null)

                e.Handled = true;

        }



        public Panorama_ADC1(proc_func_const.GroupMediator Mediator = null)

        {

            // Outside start mode 4 the constructor returns before InitializeComponent, so no
            // controls, view model or subscriptions exist. CheckProgStart reports the same
            // condition.
            if (proc_func_const.proc.iTypeStartProg != 4)

                return;

            RTR = 10;

            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";

            // double.MinValue marks every readout as not yet measured. Start_Stop and the clear
            // button reset the readouts to the same value.
            dmax_пик_db = dmax_пик = dFmarker = dRMS = dBn = dBm0 = dRMS_широк = dBn_широк = dBm0_широк = double.MinValue;

            iTypeWindow = 0;

            iRin = 0;

            iFreqSampl = 2;

            iDegree2_ = 0;

            oldiTypeView2 = iTypeView2 = iTypeViewStep = iTypeViewNextStep = iTypeView = 0;

            iCountDiv = 20;

            iCountPoints = 1024;

            sample_rate = 2500;

            // The block length defaults to twice iCountPoints, which is 2048 samples.
            _iCountPoints_ = 2 * iCountPoints;

            dSelect_Polosa = 3100;

            dXmin = 0;

            dXmax = 512;

            dYmin = -4096;

            dYmax = 4096;

            dA1 = 2;

            dA2 = 20;

            // These two setters already run CheckErrorsParam before the controls exist. Because
            // dF1 is below dF2, no error is flagged.
            dF1 = 20;

            dF2 = 1.2e+06;

            dF1__ = 100000;

            dF2__ = 105000;

            dFc__ = 100000;

            // Named controls exist only from here on, so everything that touches them follows this
            // call.
            InitializeComponent();

            boPredel = false;

            // Range 2 is set after InitializeComponent because the setter checks the radio
            // buttons.
            iPredelU = 2;

            lbRetomHFConnect = lpRetomHFConnect;

            // Runs the sampling-rate handler once, so sample_rate, iCountDiv and the cbDegree2
            // list match the combo's initial selection.
            onFreqSampl(cbFreqSampl, null);

            // The view model is created after the controls and becomes the DataContext.
            DataContext = mm = new ViewModelPanorama();

            mediator = Mediator;

            // With a mediator, ReceiveMsg receives the messages that drive acquisition. Without
            // one, no data arrives in this window.
            if (mediator != null)

                mediator.SignOnMsg(new proc_func_const.GroupMediator.CallbackMsg(ReceiveMsg));

            // Any annotation change raised by the view model restarts the marker-band calculation.
            mm.AnnotationChanged += OnAnnotation;

            if (mm.ModelPanorama.Annotations != null && mm.ModelPanorama.Annotations.Count > 0)

            {

                // Axes[1] is the frequency axis. ChangeXAxe pulls the marker back into view when
                // zooming or panning leaves it outside.
                mm.ModelPanorama.Axes[1].AxisChanged += ChangeXAxe;

                OxyPlot.Annotations.Annotation ann = mm.ModelPanorama.Annotations[0];

                // Labels the marker with its X in the axis unit, then follows mouse drags through
                // OnMoveLine.
                ann.Text = ((LineAnnotation)ann).X.ToString(string.Format("0.00 {0}", mm.ModelPanorama.Axes[1].Title));

                ((LineAnnotation)mm.ModelPanorama.Annotations[0]).MouseMove += OnMoveLine;

                // Binds series t to table t of MainTc. A series without a matching table gets no
                // items source.
                for (int t = 0; t < mm.ModelPanorama.Series.Count; t++)

                {

                    LineSeries ls = (LineSeries)mm.ModelPanorama.Series[t];

                    if (MainTc.Tables.Count > t)

                        ls.ItemsSource = MainTc.Tables[t].Measures;

                }

            }

        }



        void ChangeYAxe(object sender, AxisChangedEventArgs e)

        {

            if (mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Annotations != null && mm.ModelPanorama.Annotations.Count > 0)

            {

                LineAnnotation la = (LineAnnotation)mm.ModelPanorama.Annotations[0];

                if (la.Y > mm.ModelPanorama.Axes[0].ActualMaximum || la.Y < mm.ModelPanorama.Axes[0].ActualMinimum)

                {

                    la.Y = (mm.ModelPanorama.Axes[0].ActualMaximum + mm.ModelPanorama.Axes[0].ActualMinimum) / 2;

                    mm.ModelPanorama.Annotations[0].Text = la.Y.ToString(string.Format("0.00 {0}", mm.ModelPanorama.Axes[0].Title));

                }

            }

        }



        void ChangeXAxe(object sender, AxisChangedEventArgs e)

        {

            if (mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Annotations != null && mm.ModelPanorama.Annotations.Count > 0)

            {

                LineAnnotation la = (LineAnnotation)mm.ModelPanorama.Annotations[0];

                // If the marker has left the visible range, it moves to the middle: a visible
                // range of 0..200000 puts it at 100000. OnMoveLine then realigns the band and
                // restarts the level.
                if (la.X > mm.ModelPanorama.Axes[1].ActualMaximum || la.X < mm.ModelPanorama.Axes[1].ActualMinimum)

                {

                    la.X = (mm.ModelPanorama.Axes[1].ActualMaximum + mm.ModelPanorama.Axes[1].ActualMinimum) / 2;

                    OnMoveLine(null, null);

                    mm.ModelPanorama.Annotations[0].Text = la.X.ToString(string.Format("0.00 {0}", mm.ModelPanorama.Axes[1].Title));

                }

            }

        }



        /// <summary>
        /// Handles mediator messages. The constructor subscribes it only when a mediator is given.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)

        {

            // The base class sees every message first. The rest applies only in start mode 4,
            // matching the constructor.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (proc_func_const.proc.iTypeStartProg != 4)

                return;

            // Message 10001 with command 100 re-reads which input ranges the device allows.
            if (message == 10001 && command == 100)

                CheckPredel();

            if (message == 121)

            {

                switch (command)

                {

                    case 129:

                        // Command 129 carries a percentage as a double. Values above 99.99 hide
                        // the progress panel; others show it at that value, and negative values
                        // are ignored.
                        if (IsVisible && oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Double)

                        {

                            double dPer = (double)oParam1;

                            if (dPer >= 0)

                            {

                                // Invoke runs the update synchronously on the UI thread, so the
                                // panel state is set before DoEvents is called.
                                Dispatcher.Invoke((Action)(() =>

                                {

                                    if (dPer > 99.99)

                                        spPercent.Visibility = Visibility.Collapsed;

                                    else

                                    {

                                        spPercent.Visibility = Visibility.Visible;

                                        PercentData.Value = dPer;

                                    }

                                    proc_func_const.proc.UpdateVisibleDataFrameworkElement(spPercent);

                                }));

                                proc_func_const.proc.UpdateDataFrameworkElement(PercentData);

                                proc_func_const.proc.DoEvents(true);

                            }

                        }

                        break;

                    case 84:

                        if (IsVisible)

                        {

                            // Command 84 marks the next 905 block to be ignored and reopens the
                            // request handshake, so the cycle can request again.
                            boNextErr = true;

                            Dispatcher.BeginInvoke((Action)(() =>

                            {

                                SendMsg(10001, 1, string.Format("Timeout получения данных {0}", DateTime.Now), null, null, null, null, null);

                            }));

                            boCircleReady = true;

                        }

                        break;

                    case 50:

                        if (IsVisible)

                        {

                            // Command 50 re-enables acceptance of 905 data, holds back new
                            // requests, replies with message 20/49 and restarts the inactivity
                            // timer.
                            boNextErr = false;

                            boCircleReady = false;

                            SendMsg(20, 49, null, null, null, null, null, null);

                            startTime = DateTime.Now;

                        }

                        break;

                    case 905:

                        // Command 905 delivers the samples as a double array. It is processed only
                        // when the window is visible, acquisition is running, no command 84
                        // preceded it, and no stop is pending.
                        if (IsVisible && !boNextErr && boStart_Stop && oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object && !boStopCalcFFT)

                        {

                            double[] Arr = (double[])oParam1;

                            Dispatcher.BeginInvoke((Action)(() =>

                            {

                                lpStep.Content = "Обработка данных";

                                UpdateDataFrameworkElement(lpStep);

                            }));

                            startTime = DateTime.Now;

                            // The copy runs synchronously on the UI thread. DoEvents and short
                            // sleeps every 0.1 s keep the window responsive during long blocks.
                            Dispatcher.Invoke((Action)(() =>

                            {

                                lpStep.Content = "Обработка данных";

                                SendMsg(10001, 1, string.Format("Получили от драйвера ретома ВЧ/64 100% данных начинаем обработку {0}", DateTime.Now), null, null, null, null, null);

                                DateTime m0 = DateTime.Now;

                                double[] arrData = null;

                                int count = Arr.Length;

                                for (int i = 0; i < count; i++)

                                {

                                    if (boStopCalcFFT)

                                        break;

                                    if ((DateTime.Now - m0).TotalSeconds > 0.1)

                                    {

                                        m0 = DateTime.Now;

                                        proc_func_const.proc.DoEvents(true);

                                        proc_func_const.proc.ThreadSleep(50, 20, false);

                                    }

                                    double d = Arr[i];

                                    // The first sample whose magnitude exceeds 5000 ends the copy,
                                    // truncating the block there. If that is the very first
                                    // sample, no data is kept.
                                    if (Math.Abs(d) > 5000)

                                        break;

                                    // The buffer starts at _iCountPoints_ samples. Samples beyond
                                    // that grow it one element at a time, and a shorter input
                                    // leaves trailing zeros.
                                    if (arrData == null)

                                        arrData = new double[_iCountPoints_];

                                    if (arrData.Length <= i)

                                        Array.Resize(ref arrData, arrData.Length + 1);

                                    arrData[i] = d;

                                }

                                if (arrData != null)

                                {

                                    // A successful copy replaces arr2. The return only leaves this
                                    // lambda, not the message handler.
                                    arr2 = new double[arrData.Length];

                                    Array.Copy(arrData, arr2, arr2.Length);

                                    SendMsg(10001, 1, string.Format("обработали 100% данных переходим к FFT {0}", DateTime.Now), null, null, null, null, null);

                                    return;

                                }

                                // With no usable samples, arr2 is cleared and boCircleReady is
                                // set, so the next request can go out.
                                arr2 = null;

                                SendMsg(10001, 1, string.Format("!!! нет данных {0}", DateTime.Now), null, null, null, null, null);

                                boCircleReady = true;

                                lpStep.Content = "";

                                UpdateDataFrameworkElement(lpStep);

                            }));

                            proc_func_const.proc.DoEvents(true);

                            proc_func_const.proc.ThreadSleep(100, 20, false);

                            // Spectrum processing starts only for a kept block, and only if no
                            // stop has been requested.
                            if (arr2 != null && !boStopCalcFFT)

                            {

                                startTime = DateTime.Now;

                                Dispatcher.Invoke((Action)(() =>

                                {

                                    SendMsg(10001, 1, string.Format("Старт вычичления селек {0}", DateTime.Now), null, null, null, null, null);

                                    // OnMoveLine restarts the marker-band level on the new arr2
                                    // before the spectrum thread starts.
                                    OnMoveLine(null, null);

                                    SendMsg(10001, 1, string.Format("Старт FFT {0}", DateTime.Now), null, null, null, null, null);

                                    ThreadCalcFFT = new Thread(DoCalcFFT);

                                    // A view type chosen while running takes effect here, and the
                                    // axis title is set before the points arrive.
                                    iTypeViewStep = iTypeViewNextStep;

                                    SetTitleY(iTypeViewStep);

                                    ThreadCalcFFT.Start();

                                }));

                            }

                        }

                        break;

                }

            }

        }



        /// <summary>

        /// Подпись оси Y

        /// </summary>

        void SetTitleY(uint u)

        {

            string stTitle = "В";

            double dMin = 0;

            // View 0 gives volts with a floor of 0. Views 1 and 2 give the two decibel scales with
            // a floor of -100. Any other value keeps the volt title and a floor of 0.
            switch (u)

            {

                case 0:

                    stTitle = "В";

                    dMin = 0;

                    break;

                case 1:

                    stTitle = "дБм";

                    dMin = -100;

                    break;

                case 2:

                    stTitle = "дБн";

                    dMin = -100;

                    break;

            }

            // For any decibel view, a checked oporaOn replaces the title with a plain дБ.
            if (u != 0)

                if (oporaOn.IsChecked.Value)

                    stTitle = "дБ";

            if (mm != null && mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

            {

                // Axes[0] is the Y axis. AbsoluteMinimum stops zooming or panning below the floor.
                mm.ModelPanorama.Axes[0].AbsoluteMinimum = dMin;

                mm.ModelPanorama.Axes[0].Title = stTitle;

            }

            if (oxypGraphPanorama != null)

            {

                // Resetting the axes makes the new floor and title visible immediately.
                oxypGraphPanorama.ResetAllAxes();

                oxypGraphPanorama.RefreshPlot(false);

            }

        }



        public bool AssertOscil()

        {

            // True when the view model, its plot model and the first series all exist.
            return mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Series != null && mm.ModelPanorama.Series[0] != null;

        }



        /// <summary>
        /// Adds directly to the point list of series 0, bypassing MainTc. Returns 0 on success and
        /// -1 when the series is missing.
        /// </summary>
        public int AddPointToOscil(double X, double Y)

        {

            if (AssertOscil())

            {

                ((LineSeries)mm.ModelPanorama.Series[0]).Points.Add(new DataPoint(X, Y));

                return 0;

            }

            return -1;

        }



        public int ClearPointsOscil()

        {

            // Clears only the points held directly by series 0; the tables in MainTc are left
            // alone.
            if (AssertOscil())

            {

                ((LineSeries)mm.ModelPanorama.Series[0]).Points.Clear();

                return 0;

            }

            return -1;

        }



        public int InsertPointToGraph(int iNumGraph, double F, double A, byte iType, double r1 = 75, double Ugen = 1, double r2 = 75, double deltaF = 10, double OffsetY = 0)

        {

            // iNumGraph is 1-based. Table iNumGraph-1 keeps its points sorted by X.
            if (MainTc != null && MainTc.Tables.Count > iNumGraph - 1)

            {

                ObservableCollection<MeasurementPanorama> mdb = MainTc.Tables[iNumGraph - 1].Measures;

                if (mdb.Count == 0)

                    mdb.Add(new MeasurementPanorama(F, A, iType, r1, Ugen, r2, 1, 1, 0d, OffsetY));

                else

                {

                    bool boInserted = false;

                    int count = mdb.Count;

                    for (int i = 0; i < count; i++)

                    {

                        MeasurementPanorama mp = mdb[i];

                        // A point within deltaF of an existing X replaces it in place; otherwise
                        // it is inserted before the first larger X. With points at 100 and 200 and
                        // deltaF 10, F = 195 replaces 200 and F = 150 lands between them.
                        if (Math.Abs(mp.X - F) < deltaF)

                        {

                            mdb.RemoveAt(i);

                            mdb.Insert(i, new MeasurementPanorama(F, A, iType, r1, Ugen, r2, 1, 1, 0d, OffsetY));

                            boInserted = true;

                            break;

                        }

                        if (F < mp.X)

                        {

                            mdb.Insert(i, new MeasurementPanorama(F, A, iType, r1, Ugen, r2, 1, 1, 0d, OffsetY));

                            boInserted = true;

                            break;

                        }

                    }

                    // An F above every stored X is appended. The method returns 0 whether or not
                    // the table existed.
                    if (!boInserted)

                        mdb.Add(new MeasurementPanorama(F, A, iType, r1, Ugen, r2, 1, 1, 0d, OffsetY));

                }

            }

            return 0;

        }



        public int AddPointToGraph(int iNumGraph, double F, double A, byte iType, double r1 = 75, double Ugen = 1, double r2 = 75, double deltaF = 10, double OffsetY = 0)

        {

            // Appends without ordering or de-duplication. DoCalcFFT relies on this to keep points
            // in ascending bin order.
            if (MainTc != null && MainTc.Tables.Count > iNumGraph - 1)

                MainTc.Tables[iNumGraph - 1].Measures.Add(new MeasurementPanorama(F, A, iType, r1, Ugen, r2, 1, 1, 0d, OffsetY));

            return 0;

        }



        public int AddPointToFFT(int iNumGraph, double F, double A)

        {

            // Uses the same 1-based numbering as AddPointToGraph, but writes straight into the
            // series' own point list.
            if (AssertFFT(iNumGraph - 1))

            {

                ((LineSeries)mm.ModelPanorama.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));

                return 0;

            }

            return -1;

        }



        public bool AssertGraph(int iSeries)

        {

            // Checks the view model chain and the series at index iSeries.
            return mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Series != null && mm.ModelPanorama.Series.Count >= iSeries && mm.ModelPanorama.Series[iSeries] != null;

        }



        public int ClearPointsGraph(int iNumGraph)

        {

            // Empties both the bound table and the series' own points for 1-based graph iNumGraph.
            // Returns -1 when the series check fails, even though the table was cleared.
            if (MainTc != null && MainTc.Tables != null && MainTc.Tables.Count > iNumGraph - 1)

            {

                MeasuresTablePanorama mt = MainTc.Tables[iNumGraph - 1];

                if (mt != null)

                {

                    ObservableCollection<MeasurementPanorama> mdb = mt.Measures;

                    if (mdb != null)

                        mdb.Clear();

                }

            }

            if (AssertGraph(iNumGraph - 1))

            {

                ((LineSeries)mm.ModelPanorama.Series[iNumGraph - 1]).Points.Clear();

                return 0;

            }

            return -1;

        }



        public int ClearPointsFFT()

        {

            // Clears every table, then every series through the 1-based ClearPointsGraph, so both
            // bound and directly held points are removed.
            if (MainTc != null)

                foreach (MeasuresTablePanorama mt in MainTc.Tables)

                {

                    ObservableCollection<MeasurementPanorama> mdb = mt.Measures;

                    if (mdb != null)

                        mdb.Clear();

                }

            if (mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Series != null)

                for (int i = 0; i < mm.ModelPanorama.Series.Count; i++)

                    ClearPointsGraph(i + 1);

            return 0;

        }



        public bool AssertFFT(int iSeries)

        {

            return mm != null && mm.ModelPanorama != null && mm.ModelPanorama.Series != null && mm.ModelPanorama.Series.Count >= iSeries && mm.ModelPanorama.Series[iSeries] != null;

        }



        /// <summary>

        /// Расчёт синусоиды

        /// </summary>

        public void DoCalcSin()

        {

            // Each size goes through Make2inX before use. countMaxEl_2 sets how many samples the
            // synthetic block holds.
            countMaxEl_1 = proc_func_const.proc.Make2inX(countMaxEl_1);

            countMaxEl_2 = proc_func_const.proc.Make2inX(countMaxEl_2);
            countBase = proc_func_const.proc.Make2inX(countBase);

            double[] ArrResult = new double[countBase];



            // arr2 is replaced by a fresh array, so a reader holding the old reference keeps the
            // old data.
            arr2 = new double[countMaxEl_2];



            // The tone parameters are read once, so changes made during the fill do not mix within
            // one block.
            double A1 = dA1;
            double A2_ = dA2;

            double F1 = dF1__;
            double F2 = dF2__;

            double Fc = dFc__;

            Random r = new Random();



            string st = "Начинаем заполнять массив синусом";

            string stSt = st;

            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, stSt, null, null, null, null, null);

            }));



            DateTime t0 = DateTime.Now;

            string stMessage = null;

            st = null;

            TimeSpan ts;

            for (int k = 0; k < countMaxEl_2; k++)

            {

                if (boStopCalcSin)

                    break;

                // Noise term: a random sign times a value in [0, 0.1), added to every sample.
                double d = (r.NextDouble() > 0.5 ? 1 : -1) * (r.NextDouble() / 10.0);

                ts = DateTime.Now - t0;

                // Sample k is taken at time k/(sample_rate·1000) seconds. With the defaults it is
                // 2·sin(2π·100000·t) + 20·sin(2π·105000·t) plus the noise.
                arr2[k] =
                                A1 * Math.Sin(2 * Math.PI * F1 * (k / (sample_rate * 1000)))
                                + A2_ * Math.Sin(2 * Math.PI * F2 * (k / (sample_rate * 1000)))

                            + d;

                // Progress is reported at the 25, 50 and 75 percent indices. The text is handed to
                // the UI thread and st is cleared for the next report.
                if (k == countMaxEl_2 / 4)

                    st = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);

                if (k == countMaxEl_2 / 2)

                    st = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);

                if (k == countMaxEl_2 / 4 * 3)

                    st = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);

                if (st != null)
                {
                    stMessage = st;
                    Dispatcher.BeginInvoke((Action)(() =>

                   {

                       SendMsg(10001, 1, stMessage, null, null, null, null, null);

                   }));
                    st = null;
                }
            }

            // Reports either that the fill was stopped or that it completed, with its duration.
            if (boStopCalcSin)

                st = "Прервали расчёт";

            else

            {

                ts = DateTime.Now - t0;

                st = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);

            }

            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, st, null, null, null, null, null);

            }));



            // A completed fill calls CalcSin, which flips boCalcSin back off and restores the
            // button text.
            if (!boStopCalcSin)

                CalcSin();

        }







        void CalcSin()

        {

            // Each call flips the state: the first call starts the fill thread, and the next asks
            // it to stop.
            boCalcSin = !boCalcSin;



            // Uses Invoke because DoCalcSin calls this method from its worker thread.
            Dispatcher.Invoke((Action)(() =>

            {

                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";

                indFind_SIN.IsFlashed = boCalcSin;

            }));



            if (boCalcSin == true)

            {

                // Starting clears every plotted point before the new block is generated.
                ClearPointsFFT();

                ClearPointsOscil();

                boStopCalcSin = false;

                ThreadCalcSin = new Thread(DoCalcSin);

                ThreadCalcSin.Start();

            }

            else
            {

                // Stopping sets the flag and waits up to 100 ms; the thread is not aborted here.
                boStopCalcSin = true;

                if (ThreadCalcSin != null) ThreadCalcSin.Join(100);

            }

        }





        /// <summary>

        /// Расчёт FFR

        /// </summary>

        public void DoCalcFFT_()

        {

            string st = "Начинаем расчитывать FFT";

            string stSt = st;

            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, stSt, null, null, null, null, null);

            }));





            DateTime t0 = DateTime.Now;

            DateTime t1 = t0;

            DateTime t2 = t1;

            TimeSpan ts = DateTime.Now - t1;



            int points = 65536;



            int countPoints = arr2.Length;

            int countN = proc_func_const.proc.Make2inX(countPoints);



            if (countN > countPoints)

            {

                st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", countN, countPoints);

                string stStr = st;

                Dispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, stStr, null, null, null, null, null);

                }));

            }

            else

            {

                st = string.Format("Пришло {0} выборок для обработки", countPoints);

                string stStr = st;

                Dispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, stStr, null, null, null, null, null);

                }));



                if (!boStopCalcFFT)

                {

                    st = string.Format("Начинаем обработку");

                    string stst = st;

                    Dispatcher.BeginInvoke((Action)(() =>

                    {

                        SendMsg(10001, 1, stst, null, null, null, null, null);

                    }));



                    Complex[] res = new Complex[arr2.Length];

                    int limit = countPoints / points;



                    int lim1 = (int)(points * ((dFc__ - points / 4) / (sample_rate * 1000)));

                    int lim2 = (int)(points * (dFc__ / sample_rate));

                    int lim3 = (int)(points * ((dFc__ + points / 4) / (sample_rate * 1000)));



                    for (int j = 0; j < limit; j++)

                    {

                        t1 = DateTime.Now;



                        if (boStopCalcFFT)

                            break;

                        st = string.Format("Цикл {0} из {1}", j + 1, limit);

                        string stst_c = st;

                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, stst_c, null, null, null, null, null);

                        }));





                        double[] arr2_h = new double[points];



                        Complex[] arr2_c = new Complex[points];



                        try
                        {

                            Array.Copy(arr2, j * points, arr2_h, 0, points);

                        }

                        catch (ArgumentNullException)
                        {
                        }

                        catch (RankException)
                        {
                        }

                        catch (ArrayTypeMismatchException)
                        {
                        }

                        catch (InvalidCastException)
                        {
                        }

                        catch (ArgumentOutOfRangeException)
                        {
                        }

                        catch (ArgumentException)
                        {

                        }



                        if (boStopCalcFFT)

                            break;

                        t2 = DateTime.Now;

                        Complex[] arr2_1 = Proc.Fourier.FFT(arr2_h);



                        st = string.Format("Сделали {0} точечное БПФ за {1} сек", points, ts.TotalSeconds);

                        string stst1 = st;

                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, stst1, null, null, null, null, null);

                        }));



                        if (boStopCalcFFT)

                            break;

                        Complex[] arr2_2 = new Complex[arr2_1.Length];
                        st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", lim1, lim2, lim3);

                        string stst2 = st;

                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, stst2, null, null, null, null, null);

                        }));



                        Array.Copy(arr2_1, lim1, arr2_2, 1, lim3 - lim1);



                        t2 = DateTime.Now;

                        Complex[] arr2_3 = Proc.Fourier.IFFT(arr2_2);



                        if (boStopCalcFFT)

                            break;

                        int ll = arr2_3.Length;



                        for (int i = 0; i < ll; i++)

                        {

                            if (boStopCalcFFT)

                                break;

                            arr2_3[i].Im = arr2_3[i].Im / arr2_3.Length;

                            arr2_3[i].Re = arr2_3[i].Re / arr2_3.Length;

                        }



                        if (boStopCalcFFT)

                            break;

                        ts = DateTime.Now - t2;

                        st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", points, ts.TotalSeconds);

                        string stst3 = st;

                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, stst3, null, null, null, null, null);

                        }));



                        try
                        {

                            arr2_3.CopyTo(res, j * points);

                            if (boStopCalcFFT)

                                break;

                        }

                        catch (ArgumentNullException) { }

                        catch (ArgumentOutOfRangeException) { }

                        catch (ArgumentException) { }

                        catch (ArrayTypeMismatchException) { }

                        catch (RankException) { }

                        catch (InvalidCastException) { }



                        ts = DateTime.Now - t1;

                        st = string.Format("Цикл {0} из {1} закончен за {2} mсек", j + 1, limit, ts.TotalMilliseconds);

                        string stst4 = st;

                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, stst4, null, null, null, null, null);

                        }));

                    }



                    //прореживаем



                    int k = 4;

                    Complex[] disp = new Complex[points * k];

                    int ii = 0;

                    int n = res.Length;

                    for (int i = 0; i < n; i += limit / k)
                    {

                        disp[ii] = res[i];

                        ii++;

                    }



                    if (!boStopCalcFFT)

                    {

                        st = "Проредили выборки, делаем БПФ полученого массива";

                        string stst_p = st;

                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, stst_p, null, null, null, null, null);

                        }));



                        if (!boStopCalcFFT)

                        {

                            t2 = DateTime.Now;



                            Complex[] rez = Proc.Fourier.FFT(disp);

                            ts = DateTime.Now - t1;



                            int halN = disp.Length / 2;

                            st = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", halN, ts.TotalSeconds);

                            string stst1 = st;

                            Dispatcher.BeginInvoke((Action)(() =>

                            {

                                SendMsg(10001, 1, stst1, null, null, null, null, null);

                            }));



                            double step = sample_rate * 1000 * (lim1 - 1) / halN;



                            t2 = DateTime.Now;



                            double max = -9999;

                            double minx = -9999;



                            int mass = rez.Length / 2;

                            for (int i = 0; i < mass; i++)

                            {

                                double reh = rez[i].Re;

                                reh *= reh;

                                double imh = rez[i].Im;

                                imh *= imh;

                                double pow = rez[i].Re * rez[i].Re + rez[i].Im * rez[i].Im;



                                double pw = (2 * Math.Sqrt(pow) / rez.Length);



                                double gg = Math.Log10(proc_func_const.proc.CheckZero(pw, 1e-06) / 0.7745966692414834);



                                if (pw < 0.005)

                                    continue;



                                double h = (double)(sample_rate / limit * 1000 * 2) * i / rez.Length;

                                double x = (k / 2) * (h + step);

                                if (!(x >= dFc__ - 16384 && x <= dFc__ + 16384))

                                    continue;

                                if (max < 0)

                                    minx = x;



                                if (x > minx)

                                    minx = x;

                            }

                            ts = DateTime.Now - t1;

                            st = string.Format("Запихнули в график данные БПФ за {0} сек", ts.TotalSeconds);

                            string stst2 = st;

                            Dispatcher.BeginInvoke((Action)(() =>

                            {

                                SendMsg(10001, 1, stst2, null, null, null, null, null);

                            }));



                        }

                    }





                }







            }



            ts = DateTime.Now - t0;

            st = string.Format("Расчет FFT закончен за {0} сек", ts.TotalSeconds);

            string stst5 = st;

            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, stst5, null, null, null, null, null);

            }));

            if (!boStopCalcFFT)

                CalcFFT();

        }

        /// <summary>
        /// Worker body started by the 905 handler or CalcFFT. It computes the wideband RMS of arr2
        /// and a windowed spectrum of it, then fills table 0 with the bins between dF1 and dF2. It
        /// refines the three largest peaks and optionally applies the cable correction. Finally it
        /// rescales the plot and sets boCircleReady on the UI thread; that closing part runs even
        /// after a stop, so the handshake is always released.
        /// </summary>
        public void DoCalcFFT()
        {

            string st = "Начинаем расчитывать FFT";

            string stSt = st;

            // UI updates are queued with BeginInvoke because this method runs on a worker thread.
            Dispatcher.BeginInvoke((Action)(() =>
            {

                lpStep.Content = "Расчёт RMS";
                UpdateDataFrameworkElement(lpStep);

            }));
            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, stSt, null, null, null, null, null);

            }));

            proc_func_const.proc.DoEvents(true);


            DateTime t0 = DateTime.Now;

            DateTime t1 = t0;

            DateTime t2 = t1;


            TimeSpan ts = DateTime.Now - t1;

            startTime = DateTime.Now;



            // The block length N sets the bin spacing sample_rate·1000/N for every later step.
            int countPoints = arr2.Length;

            int countN = proc_func_const.proc.Make2inX(countPoints);



            // If Make2inX of the length exceeds the length, only a status text is sent and the
            // spectrum is skipped. The closing redraw below still runs.
            if (countN > countPoints)

            {

                st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", countN, countPoints);

                string stStr = st;

                Dispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, stStr, null, null, null, null, null);

                }));

            }

            else

            {

                st = string.Format("Пришло {0} выборок для обработки", countPoints);

                string stStr = st;

                Dispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, stStr, null, null, null, null, null);

                }));



                if (!boStopCalcFFT)

                {

                    string stst0 = string.Format("Расчёт RMS входного сигнала {0}", DateTime.Now);

                    string stst = stst0;

                    Dispatcher.BeginInvoke((Action)(() =>

                    {

                        SendMsg(10001, 1, stst, null, null, null, null, null);

                    }));

                    startTime = DateTime.Now;

                    // The points held directly by series 0 are cleared before the wideband pass.
                    ClearPointsOscil();

                    // The mean is removed first, so the wideband RMS ignores a DC offset. Samples
                    // 1 and 3 give a mean of 2, deviations of ±1 and an RMS of 1.
                    double avg = arr2.Average();

                    double RMS_b = 0;

                    DateTime m0_timer = DateTime.Now;

                    foreach (double d in arr2)
                    {

                        TimeSpan s_ = DateTime.Now-m0_timer;

                        // Calls DoEvents at most every 0.1 s during the long sum.
                        if(s_.TotalSeconds > 0.1)
                        {
                            m0_timer = DateTime.Now;
                            proc_func_const.proc.DoEvents (true);
                        }
                        double d2 = d - avg;

                        if (boStopCalcFFT)
                            break;
                        RMS_b = RMS_b + d2 * d2;
                    }


                    startTime = DateTime.Now;
                    // Square root of the mean squared deviation over all N samples.
                    RMS_b = Math.Sqrt(RMS_b / arr2.Length);

                    string stst_1 = string.Format("входной сигнал RMS = {0} {1}", RMS_b, DateTime.Now);

                    string stst1 = stst_1;
                    // The wideband readouts use the same formulas and -100 floor as the
                    // marker-band readouts in DoCalcRMS.
                    Dispatcher.BeginInvoke((Action)(() =>

                   {
                       dRMS_широк = RMS_b;
                       dBm0_широк = 10 * Math.Log10(proc_func_const.proc.CheckZero(RMS_b * RMS_b, 1e-12) * 1000 / 75.0);
                       if (dBm0_широк < -100)
                           dBm0_широк = -100;
                       dBn_широк = 20 * Math.Log10(proc_func_const.proc.CheckZero(RMS_b, 1e-12) / 0.7745966692414834);
                       if (dBn_широк < -100)
                           dBn_широк = -100;
                   }));


                    Dispatcher.BeginInvoke((Action)(() =>

                    {

                        SendMsg(10001, 1, stst1, null, null, null, null, null);

                    }));

                    double normKFFT = 0;
                    // Applies the selected window. normKFFT receives a coefficient that every bin
                    // amplitude below is divided by.
                    Complex[] arr2_1 = Proc.Fourier.Window(arr2, iTypeWindow, out normKFFT);

                    Dispatcher.BeginInvoke((Action)(() =>

                    {

                        SendMsg(10001, 1, string.Format("нач. Расчёт по Фурье {0}", DateTime.Now), null, null, null, null, null);

                    }));

                    Dispatcher.BeginInvoke((Action)(() =>

                    {

                        lpStep.Content = "Расчёт спектра";

                    }));
                    startTime = DateTime.Now;
                    // Spectrum of the whole windowed block. It is read below up to bin N/2.
                    Complex[] arr2_2 = Proc.Fourier.FFT(arr2_1);


                    if (!boStopCalcFFT)
                    {

                        proc_func_const.proc.DoEvents(true);

                        startTime = DateTime.Now;
                        if (!boStopCalcFFT)

                        {

                            double max = double.MinValue;

                            MaximumsColl MaximumsColl = new MaximumsColl();



                        int iMax = -1;
                            int iMaxAll = -1;
                            Proc.Fourier.koefWindow(iTypeWindow);
                            int iPointOnGraph_Min = -1;
                            m0_timer = DateTime.Now;

                            // Series and tables are cleared right before refilling, so the plot
                            // never shows two blocks mixed.
                            ClearPointsOscil();

                            ClearPointsFFT();

                            Dispatcher.BeginInvoke((Action)(() =>

                            {

                                SendMsg(10001, 1, string.Format("нач. добавление точек на график {0}", DateTime.Now), null, null, null, null, null);

                        }));

                        // Bin j lies at sample_rate·1000·j/N Hz. At 2.5e6 samples per second with
                        // N 2048, bin 82 is at 100097.7 Hz.
                        int pa = arr2.Length / 2;
                            for (int j = 0; j < pa; j++)

                        {
                                if ((System.DateTime.Now - m0_timer).TotalSeconds > 0.1)
                                {
                                    m0_timer = DateTime.Now;
                                }
                            if (boStopCalcFFT)

                                break;

                            double x = (double)(sample_rate) * 1000 * j / arr2.Length;



                            // Bins below dF1 are skipped, and the first bin above dF2 ends the
                            // loop, so table 0 holds a contiguous run of bins.
                            if (x < dF1)

                                continue;



                            if (x > dF2)

                                break;

                            // Records the first kept bin, so table index i corresponds to bin i +
                            // iPointOnGraph_Min when CorrectMax is called.
                            if (iPointOnGraph_Min < 0)
                                    iPointOnGraph_Min = j;

                                double reh = arr2_2[j].Re;

                                reh *= reh;

                                double imh = arr2_2[j].Im;

                                imh *= imh;



                                double pow = arr2_2[j].Re * arr2_2[j].Re + arr2_2[j].Im * arr2_2[j].Im;





                                // Converts the bin magnitude to the RMS of a sine, 2|X|/N/√2, then
                                // divides by the window coefficient. For an unnormalised
                                // transform, a sine of amplitude 1 centred on a bin gives |X| =
                                // N/2, so y is about 0.707 when the coefficient is 1.
                                double y = 2.0 * Math.Sqrt(pow) / arr2.Length / Math.Sqrt(2.0) / proc_func_const.proc.CheckZero(normKFFT, 1e-06);





                                // Tracks the largest amplitude in range, which is later shown as
                                // dmax_пик.
                                if (y > max)

                                {

                                    startTime = DateTime.Now;
                                    max = y;

                                    iMaxAll = j;


                                if (mm != null && mm.ModelPanorama != null)
                                    if (mm.ModelPanorama.Series.Count > 0)
                                            iMax = ((LineSeries)mm.ModelPanorama.Series[0]).Points.Count;

                                }



                                byte tt = 0;

                            // Picks the point type code from this block's view type: 0 for view 0
                            // and for unknown views, 4 for view 1, 3 for view 2. onTypeView uses
                            // the same mapping.
                            switch (iTypeViewStep)
                            {

                                case 0:

                                    tt = 0;

                                    break;

                                case 1:

                                    tt = 4;

                                    break;

                                case 2:

                                    tt = 3;

                                    break;

                                default:

                                    tt = 0;

                                    break;

                            }



                            // Adds to table 0, which the constructor bound to series 0. Opora is
                            // passed as the vertical offset.
                            AddPointToGraph(1, x, y, tt, 75, 1, 75, 10, Opora);

                        }



                        startTime = DateTime.Now;



                        Dispatcher.BeginInvoke((Action)(() =>

                        {

                            SendMsg(10001, 1, string.Format("зак. Расчет FFT  и добавление {0} ", DateTime.Now), null, null, null, null, null);

                        }));

                        // maxxes records the table indices already refined. int.MinValue marks an
                        // empty slot, which the t >= 0 test in FindMaxAmpl ignores.
                        int[] maxxes = new int[3];

                        int[] maxx = new int[3];

                        int tt_ = maxxes.Length;

                        for (int i = 0; i < tt_; i++)

                        {

                            maxxes[i] = int.MinValue;

                        }

                        m0_timer = DateTime.Now;

                        // Refines up to three peaks, each time taking the largest not yet chosen.
                        // A -1 from FindMaxAmpl ends the search; that happens when the table has 5
                        // points or fewer or a stop is requested.
                        for (int j = 0; j < tt_; j++)

                        {
                                if ((System.DateTime.Now - m0_timer).TotalSeconds > 0.1)
                                {
                                    m0_timer = DateTime.Now;
                                }
                            if (boStopCalcFFT) break;

                            int ireal = -1;

                            int imax = FindMaxAmpl(maxxes, out ireal);

                            if (imax < 0)

                                break;



                            maxxes[j] = imax;

                            maxx[j] = ireal;

                            try
                            {
                                // Converts the table index to a bin index by adding the first kept
                                // bin. Exceptions are written to the console, so one failing peak
                                // does not end the thread.
                                CorrectMax(imax, imax + iPointOnGraph_Min);
                            }
                            catch(Exception err)
                            {
                                Console.WriteLine(err);
                            }

                        }

                        if (!boStopCalcFFT)

                        {

                            Dispatcher.BeginInvoke((Action)(() =>

                            {

                                // The peak readout is the largest amplitude found before
                                // refinement.
                                dmax_пик = max;

                            }));



                            // With a cable selected and more than 5 points, every Y in table 0 is
                            // replaced by Correct_C_Cable of its frequency and value. This runs
                            // after peak refinement, so refined peaks are corrected too.
                            if (iCk != 0)

                            {

                                if (MainTc != null)
                                    if (MainTc.Tables.Count > 0)
                                    {

                                        MeasuresTablePanorama mb = MainTc.Tables[0];

                                        if (mb != null)
                                        {

                                            ObservableCollection<MeasurementPanorama> mdb = mb.Measures;

                                            if (mdb != null)
                                                if (mdb.Count > 5)
                                                {

                                                    m0_timer = DateTime.Now;
                                                    foreach (MeasurementPanorama zz in mdb)

                                                    {
                                                        if (boStopCalcFFT)
                                                            break;
                                                        if ((System.DateTime.Now - m0_timer).TotalSeconds > 0.1)
                                                        {
                                                            m0_timer = DateTime.Now;
                                                        }

                                                        MeasurementPanorama temp = zz;

                                                        double Y = temp.Y;

                                                        {

                                                            Y = proc_func_const.proc.Correct_C_Cable(temp.X, Y, iCk, 1, iRin, 63);

                                                            temp.Y = Y;

                                                        }

                                                    }

                                                }

                                        }
                                    }
                            }



                        }

                    }



                }



            }

            }

            startTime = DateTime.Now;

            ts = DateTime.Now - t0;

            st = string.Format("Расчет FFT, добавление на график и корректировка закончены за {0} сек", ts.TotalSeconds);

            string stst11 = st;

            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, stst11, null, null, null, null, null);

            }));



            // NaN limits hand both axes back to autoscaling before the UI step decides whether
            // fixed limits apply.
            if (mm != null && mm.ModelPanorama != null)
                if (mm != null && mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                {

                    mm.ModelPanorama.Axes[0].Maximum = double.NaN;

                    mm.ModelPanorama.Axes[0].Minimum = double.NaN;

                    mm.ModelPanorama.Axes[1].Maximum = double.NaN;

                    mm.ModelPanorama.Axes[1].Minimum = double.NaN;

                }



            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, string.Format("Перерисовываем график{0}", ""), null, null, null, null, null);

            }));

            Dispatcher.BeginInvoke((Action)(() =>

            {

                lpStep.Content = "Перерисовка графика";
                UpdateDataFrameworkElement(lpStep);
                // With all four switches off, the plot autoscales fully. Otherwise only the
                // enabled limits are pinned and the rest autoscale.
                if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))

                    oxypGraphPanorama.ResetAllAxes();

                else

                {

                    if (mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                    {

                        if (cbYmax)

                            mm.ModelPanorama.Axes[0].Maximum = dYmax;

                        if (cbYmin)

                            mm.ModelPanorama.Axes[0].Minimum = dYmin;

                        if (cbXmax)

                            mm.ModelPanorama.Axes[1].Maximum = dXmax;

                        if (cbXmin)

                            mm.ModelPanorama.Axes[1].Minimum = dXmin;

                    }

                }

                oxypGraphPanorama.RefreshPlot(true);

                // Restarts the marker-band level and repositions the band for the new spectrum.
                OnMoveLine(null, null);

                // Releases the handshake. In cyclic mode, DoCircleOscil sees this and requests the
                // next block.
                boCircleReady = true;

                lpStep.Content = "";
                UpdateDataFrameworkElement(lpStep);
            }));
            Dispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, string.Format("Перерисовали график{0}", ""), null, null, null, null, null);

            }));

            proc_func_const.proc.DoEvents(true);

            proc_func_const.proc.ThreadSleep(100, 20, false);


        }




        /// <summary>

        /// Коррекция максимумов

        /// </summary>

        /// <param name="iNextMax"></param>

        private void CorrectMax(int iNextMax, int iMaxReal)

        {

            // Searches around bin iMaxReal for the frequency with the largest Goertzel-based value
            // and writes that value into table entry iNextMax. The entry's X keeps the bin
            // frequency.
            int i = iMaxReal;

            double dCurrMax = double.MinValue;

            double dFreqMax = 0;



            int n = arr2.Length / 2;

            // Scans fractional bins from i-0.49 up to just under i+0.51 in steps of 0.01, about
            // 100 frequencies. Around bin 82, at 2.5e6 samples per second with N 2048, that covers
            // 99499 to 100708 Hz.
            for (double k = i - 0.49; k < i + 0.51 && k < n; k += 0.01)

            {

                if (boStopCalcFFT)

                    return;





                double f = (double)(sample_rate * 1000) * (double)k / (double)arr2.Length;

                // Frequencies outside dF1..dF2 are left out, as they are in the spectrum.
                if (f > dF2)

                    break;



                if (f < dF1)

                    continue;



                // Each candidate evaluates common_proc.signal.goertzel over the whole block at
                // that frequency, divided by √2 like the FFT amplitudes.
                double d = common_proc.signal.goertzel(sample_rate * 1000, f, arr2, arr2.Length) / Math.Sqrt(2);

                if (d > dCurrMax)

                {

                    dCurrMax = d;

                    dFreqMax = f;

                }

            }





            proc_func_const.proc.DoEvents(true);

            if (MainTc != null)
                if (MainTc.Tables.Count > 0)
                {

                    MeasuresTablePanorama mb = MainTc.Tables[0];

                    if (mb != null)
                    {

                        ObservableCollection<MeasurementPanorama> mdb = mb.Measures;

                        // Replaces only Y, in table 0 at the index DoCalcFFT passed.
                        if (mdb != null)

                            mdb[iNextMax].Y = dCurrMax;

                }

                }

        string st_ = string.Format("макс  стал {0:0.000} на частоте {1:0.000} кГц", dCurrMax, dFreqMax / 1000);

            // Invoke blocks until the status text has been posted on the UI thread.
            Dispatcher.Invoke((Action)(() =>
            {

                SendMsg(10001, 1, st_, null, null, null, null, null);

            }));

        }



        /// <summary>

        /// Поиск максимальной амплитуды

        /// </summary>

        /// <param name="iArMax"></param>

        /// <param name="iReal"></param>

        /// <returns></returns>

        private int FindMaxAmpl(int[] iArMax, out int iReal)

        {

            // Returns the table index of the largest Y in table 0 that is not listed in iArMax.
            // Returns -1 when the table holds 5 points or fewer, or when a stop is requested.
            iReal = -1;

            int iPosMax = -1;

            if (MainTc != null)
                if (MainTc.Tables.Count > 0)
                {

                    MeasuresTablePanorama mb = MainTc.Tables[0];

                    if (mb != null)
                    {

                        ObservableCollection<MeasurementPanorama> mdb = mb.Measures;

                        if (mdb != null)
                            if (mdb.Count > 5)
                            {

                                double dMax = double.MinValue;

                                iPosMax = -1;

                                int tt = mdb.Count;

                                DateTime m0_timer = DateTime.Now;

                                for (int i = 0; i < tt; i++)

                                {

                                    if (boStopCalcFFT)

                                    {

                                        iPosMax = -1;

                                        break;

                                    }

                                    TimeSpan s_ = DateTime.Now - m0_timer;
                                    if (s_.TotalSeconds > 0.1)
                                   {
                                        m0_timer = DateTime.Now;
                                        proc_func_const.proc.DoEvents(true);
                                   }
                                    MeasurementPanorama kk = mdb[i];

                                    // The comparison is strictly greater, so among equal values
                                    // the lowest index wins. Indices already in iArMax are
                                    // skipped.
                                    if (kk.Y > dMax && !iArMax.Any(t => t >= 0 && i == t))

                                    {

                                        dMax = kk.Y;

                                        // iReal is the bin implied by the point's X:
                                        // X·N/(sample_rate·1000), plus 0.01 before truncation,
                                        // minus 1.
                                        if (arr2 != null)

                                            iReal = (int)((kk.X * arr2.Length) / (double)(sample_rate * 1000) + 0.01) - 1;

                                        iPosMax = i;

                                    }

                                }

                            }

                    }
                }

            return iPosMax;

        }




        void btReCalcSin_Click(object sender, RoutedEventArgs e)

        {

            CalcSin();



        }



        /// <summary>

        /// Расчет по Фурье

        /// </summary>

        void CalcFFT()

        {

            // Same toggle pattern as CalcSin: the first call starts DoCalcFFT, and the next asks
            // it to stop and waits up to 100 ms.
            boCalcFFT = !boCalcFFT;



            Dispatcher.Invoke((Action)(() =>

            {

                btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";

                indFind_FFT.IsFlashed = boCalcFFT;

            }));



            if (boCalcFFT == true)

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



        void btCalcFFT_Click(object sender, RoutedEventArgs e)

        {

            CalcFFT();



        }








        void ___Button___Button1__Click(object sender, RoutedEventArgs e)

        {

            // Resets every readout to the not-measured value and clears the points held directly
            // by series 0. The table-bound spectrum stays.
            dmax_пик = dmax_пик_db = dFmarker = dRMS = dBm0 = dBn = dRMS_широк = dBm0_широк = dBn_широк = double.MinValue;

            ClearPointsOscil();

            oxypGraphPanorama.ResetAllAxes();

            oxypGraphPanorama.RefreshPlot(false);

        }



        void ___AutoMashtab__Click(object sender, RoutedEventArgs e)

        {

            // NaN limits let both axes autoscale. OnMoveLine then realigns the band and restarts
            // the marker-band level.
            if (mm != null && mm.ModelPanorama != null)
                if (mm != null && mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                {

                    mm.ModelPanorama.Axes[0].Maximum = double.NaN;

                    mm.ModelPanorama.Axes[0].Minimum = double.NaN;

                    mm.ModelPanorama.Axes[1].Maximum = double.NaN;

                    mm.ModelPanorama.Axes[1].Minimum = double.NaN;

                }

            if (oxypGraphPanorama != null)
            {

                oxypGraphPanorama.ResetAllAxes();

                oxypGraphPanorama.RefreshPlot(true);

            }

            OnMoveLine(null, null);

        }

        void Start_Stop(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                lpStep.Content = "";
            }));


            // Each click flips the running state, and boStart receives the same value.
            boStart = boStart_Stop = !boStart_Stop;





            // While running, the shot buttons are enabled and the acquisition parameters are
            // locked.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;

            cbFreqSampl.IsEnabled = cbDegree2.IsEnabled = !boStart_Stop;

            DivTic.IsEnabled = CountPoints.IsEnabled = !boStart_Stop;

            gr_parametrs_panorama.IsEnabled = !boStart_Stop;



            if (boStart_Stop)

            {

                // A reversed range is swapped through the setters before starting, so
                // CheckErrorsParam re-runs.
                if (dF2 < dF1)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {

                        SendMsg(10001, 1, string.Format("panorama меняем местами F1 и А2"), null, null, null, null, null);


                    }));
                    double dd = dF1;
                    dF1 = dF2;
                    dF2 = dd;
                }


                // Sets Opora from dOpora for the current view type; Opora is the offset given to
                // every new point.
                CalcOporaV(iTypeView);


                ___Button___Старт_.Content = "Стоп";



                GetDataTimeNumber();



                // Opens the handshake so the Shot call at the end may request data.
                boCircleReady = true;



                dmax_пик_db = dmax_пик = dFmarker = dRMS = dBn = dBm0 = dRMS_широк = dBn_широк = dBm0_широк = double.MinValue;



                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, string.Format("АЦП 1 передача длинны выборки"), null, null, null, null, null);

                }));

                GetDataTimeNumber();



                // Keeps the block between 1024 and 16777216 samples, so 512 becomes 1024.
                if (_iCountPoints_ <= 1 * 1024)

                    _iCountPoints_ = 1 * 1024;

                if (_iCountPoints_ > 16 * 1024 * 1024)

                    _iCountPoints_ = 16 * 1024 * 1024;



                // When the mediator asks for it, offers a zero calibration. The prompt defaults to
                // No after 10 s; Yes sends 20/55 and then shows a 10 s wait box.
                if (mediator.boMakeZero)

                    if (proc_func_const.MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10 * 1000, false) == MessageBoxResult.Yes)

                    {

                        SendMsg(20, 55, null, null, null, null, null, null);

                        proc_func_const.MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 10 * 1000, true);

                    }				



                // Sends the transfer size, which is twice the block length.
                SendMsg(20, 903, (uint)(2 * _iCountPoints_), null, null, null, null, null);

                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, string.Format("АЦП 1 СТАРТ накопления"), null, null, null, null, null);

                }));



                // The view type in effect at start applies to the first block.
                iTypeViewStep = iTypeViewNextStep = iTypeView;

                SetTitleY(iTypeViewStep);



                // Recomputes sample_rate and iCountDiv from the combo index before sending the
                // divider.
                CalcFreqSmpl();
                SendMsg(20, 53, (byte)iCountDiv, null, null, null, null, null);



                SendMsg(20, 15, iPredelU, null, null, null, null, null);

                SendMsg(20, 56, (uint)48, null, null, null, null, null);

                SendMsg(20, 21, (byte)iRin, null, null, null, null, null);

                SendMsg(20, 60, null, null, null, null, null, null);



                SendMsg(20, 63, (uint)100, null, null, null, null, null);

                SendMsg(20, 1, null, null, null, null, null, null);



                // Requests the first block. The non-null sender also clears boStopCalcFFT.
                Shot(sender, null);



            }

            else

            {

                spPercent.Visibility = Visibility.Collapsed;

                ___Button___Старт_.Content = "Старт";

                // Stopping ends the cyclic loop and stops cyclic mode if it is on, then sends
                // message 20/2 with this window.
                boStopCircleOscil = true;

                proc_func_const.proc.DoEvents(true);



                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>

                {

                    SendMsg(10001, 1, string.Format("АЦП 1 СТОП накопления и размыкаем вых реле"), null, null, null, null, null);

                }));



                // AutoShot toggles cyclic mode off and calls RequestStopThread itself. The second
                // call here repeats the stop for any remaining workers.
                if (boStartCircleOscil)

                {

                    AutoShot(null, null);

                    RequestStopThread();

                }



                SendMsg(20, 2, this, null, null, null, null, null);

            }

            // Repeated after both branches, so the shot buttons end up enabled only while running.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;



        }



        void Shot(object sender, RoutedEventArgs e)
        {
            // Does nothing until the previous request has finished. DoCircleOscil forces the flag
            // true when it gives up waiting.
            if (!boCircleReady)
                return;

            // Calls from buttons and Start_Stop clear a previous stop. DoCircleOscil passes null
            // and leaves the flag alone.
            if (sender != null)
                boStopCalcFFT = false;



            boShot = true;



            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>

            {

                SendMsg(10001, 1, string.Format("АЦП 1 запрос на данные однократно {0}", DateTime.Now), null, null, null, null, null);

            }));

            // Closes the handshake until the data is processed or the request fails.
            boCircleReady = false;



            // A fresh, zero-filled buffer of _iCountPoints_ samples. The 905 handler later
            // replaces it with the received data.
            arr2 = new double[_iCountPoints_];



            Dispatcher.BeginInvoke((Action)(() =>
            {

                lpStep.Content = "Запрос данных от Ретома ВЧ";
                UpdateDataFrameworkElement(lpStep);

            }));



            proc_func_const.proc.DoEvents(true);

            proc_func_const.proc.ThreadSleep(100, 20, false);



            // Sends the data request, carrying uiTimeWait.
            SendMsg(20, 48, uiTimeWait, null, null, null, null, null);

        }



        void AutoShot(object sender, RoutedEventArgs e)

        {

            // Uses the old cyclic state, so starting cyclic mode disables the single-shot button
            // and stopping re-enables it.
            ___Button___Shot_.IsEnabled = boStart_StopCircle;

            boStart_StopCircle = !boStart_StopCircle;



            if (boStart_StopCircle)

            {

                GetDataTimeNumber();

                boShot = false;

                Uri oUri = new Uri("/common_proc;component/ico/цикл стоп.png", UriKind.Relative);

                BitmapImage oBI = new BitmapImage(oUri);

                ___Button___AutoShot_.Content = oBI;



                GetDataTimeNumber();



                ThreadCircleOscil = new Thread(DoCircleOscil);

                // The stop flag is cleared after the thread is created but before it starts;
                // otherwise the loop would exit at once.
                boStopCircleOscil = false;

                boStopCalcFFT = false;

                ThreadCircleOscil.Start();



                double dWaitThreadStart = 5;

                DateTime m0 = DateTime.Now;



                // Busy-waits up to 5 s for the thread to start and warns the user on timeout.
                while (!ThreadCircleOscil.IsAlive)
                {

                    if ((DateTime.Now - m0).TotalMilliseconds / 1000 > dWaitThreadStart)

                    {

                        System.Windows.MessageBox.Show(@"Поток циклического опроса не запустился в течении  5 сек.
Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop);



                        break;

                    }

                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");

                }





                if (ThreadCircleOscil.IsAlive)

                {

                    if (mm != null && mm.ModelPanorama != null)
                        if (mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)
                    {

                        // Limits panning and zooming of the frequency axis to the measured range
                        // dF1..dF2.
                        mm.ModelPanorama.Axes[1].AbsoluteMinimum = dF1;

                        mm.ModelPanorama.Axes[1].AbsoluteMaximum = dF2;

                    }

                    arr2 = new double[_iCountPoints_];



                    // Switches the loop from idling to requesting and closes the handshake, then
                    // sends the first request synchronously.
                    boStartCircleOscil = true;

                    boCircleReady = false;



                    Dispatcher.BeginInvoke((Action)(() =>
                    {

                        lpStep.Content = "Запрос данных от Ретома ВЧ";

                    }));

                    Dispatcher.CurrentDispatcher.Invoke((Action)(() =>

                    {

                        SendMsg(20, 48, uiTimeWait, null, null, null, null, null);

                    }));



                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>

                    {

                        SendMsg(10001, 1, "АЦП 1 циклич.опрос старт", null, null, null, null, null);

                    }));

                }

                else

                {

                    boStartCircleOscil = false;

                    boStopCircleOscil = true;

                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>

                    {

                        SendMsg(10001, 1, "АЦП 1 циклич.опрос не запустился", null, null, null, null, null);

                    }));



                    // If the thread never started, cyclic mode is rolled back by toggling it off
                    // again.
                    AutoShot(null, null);



                }

            }

            else

            {

                // Stopping closes the handshake, ends the loop, restores the start icon and stops
                // all workers.
                boCircleReady = false;

                boStartCircleOscil = false;

                boStopCircleOscil = true;

                proc_func_const.proc.DoEvents(true);



                lpStep.Content = "";

                spPercent.Visibility = Visibility.Collapsed;

                Uri oUri = new Uri("/common_proc;component/ico/цикл старт.png", UriKind.Relative);

                BitmapImage oBI = new BitmapImage(oUri);

                ___Button___AutoShot_.Content = oBI;



                RequestStopThread();



            }

        }



        /// <summary>

        /// Предел АЦП

        /// </summary>

        void onPredelU()

        {

            // Mirrors iPredelU onto the range radio buttons. The low and high buttons are cleared,
            // then the one for 1 (low), 3 (middle) or 2 (high) is checked. Any other value checks
            // high and sets 2, which re-enters this method once.
            if (winPanorama_ADC1 != null)
            {

                if (winPanorama_ADC1.LoPredel.IsChecked != null)
                    winPanorama_ADC1.LoPredel.IsChecked = false;

            if (winPanorama_ADC1.HiPredel.IsChecked != null)
                winPanorama_ADC1.HiPredel.IsChecked = false;

            switch (iPredelU)

            {

                case 1://Lo

                    if (winPanorama_ADC1.LoPredel.IsChecked != null)

                        winPanorama_ADC1.LoPredel.IsChecked = true;

                    break;

                case 3:

                    if (winPanorama_ADC1.MidPredel.IsChecked != null)

                        winPanorama_ADC1.MidPredel.IsChecked = true;

                    break;

                case 2:

                    if (winPanorama_ADC1.HiPredel.IsChecked != null)

                        winPanorama_ADC1.HiPredel.IsChecked = true;

                    break;

                default:

                    winPanorama_ADC1.HiPredel.IsChecked = true;



                    iPredelU = 2;

                    break;

                }

            }


        }

        /// <summary>

        /// Выбор предела

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        void onPredelU(object sender, RoutedEventArgs e)

        {

            // Reads the checked button in the order low, middle, high; if none is checked the
            // result is 2. The setter then re-syncs the buttons.
            if ((LoPredel.IsChecked != null) && ((bool)LoPredel.IsChecked))

                iPredelU = 1;

            else

                if ((MidPredel.IsChecked != null) && ((bool)MidPredel.IsChecked))

                iPredelU = 3;

            else

                if ((HiPredel.IsChecked != null) && ((bool)HiPredel.IsChecked))

                iPredelU = 2;

            else

                    iPredelU = 2;



            // While running, the new range is sent with 121/15 and 20/15, followed by 20/56
            // carrying 48.
            if (boStart_Stop)

            {

                SendMsg(121, 15, iPredelU, null, null, null, null, null);

                SendMsg (20, 15, iPredelU, null, null, null, null, null);

                SendMsg (20, 56, (uint)48, null, null, null, null, null);

            }

        }





        /// <summary>

        /// Входное

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        void onRin(object sender, SelectionChangedEventArgs e)

        {

            ComboBox cb = (ComboBox)sender;

            if (cb != null)

            {

                int ii = cb.SelectedIndex;



                // Stores the combo index as a byte value. While running, it is sent with 121/21
                // and 20/21.
                iRin = (byte)ii;



                if (boStart_Stop)

                {

                    SendMsg(121, 21, (byte)iRin, null, null, null, null, null);

                    SendMsg(20, 21, (byte)iRin, null, null, null, null, null);

                }

            }



        }







        /// <summary>
        /// Body of the cyclic acquisition thread. It idles while boStartCircleOscil is false and
        /// requests a new block each time boCircleReady becomes true. It forces a new request when
        /// 10 s pass since startTime was last refreshed. All requests run through
        /// Dispatcher.Invoke, so Shot and SendMsg execute on the UI thread while this thread waits.
        /// </summary>
        public void DoCircleOscil()

        {

            double s = 10;// в секундах

            startTime = DateTime.Now;



            // Tells RequestStopThread that the loop is running and may be joined.
            boStartDoCircleOscil = true;



            while (!boStopCircleOscil)

            {

                if (!boStartCircleOscil)

                {

                    proc_func_const.proc.DoEvents(true);

                }

                else

                {

                    // Inactivity timeout. Processing steps keep refreshing startTime, so only 10 s
                    // without progress triggers a forced Shot.
                    if ((DateTime.Now - startTime).TotalMilliseconds / 1000 > s)

                    {

                        Dispatcher.Invoke((Action)(() =>

                        {

                            boCircleReady = true;

                            Shot(null, null);



                            startTime = DateTime.Now;

                        }));

                    }

                    else

                    {

                        // Normal path: once the previous block is done, the handshake is cleared,
                        // a fresh buffer is allocated and the next request is sent.
                        if (boCircleReady)

                        {

                            Dispatcher.Invoke((Action)(() =>

                            {

                                boCircleReady = false;
                                Dispatcher.BeginInvoke((Action)(() =>
                                {

                                    lpStep.Content = "Запрос данных от Ретома ВЧ";

                                }));
                                arr2 = new double[_iCountPoints_];

                                proc_func_const.proc.DoEvents(true);



                                proc_func_const.proc.ThreadSleep(100, 20, false);



                                SendMsg(20, 48, uiTimeWait, null, null, null, null, null);



                                startTime = DateTime.Now;

                            }));

                        }

                    }

                }

            }



            // Cleared on exit, so a later RequestStopThread does not wait on a finished loop.
            boStartDoCircleOscil = false;



        }



        protected void RequestStopThread()

        {

            // Asks the cyclic loop to end and waits up to 1 s for it to have started. It then
            // gives the thread 100 ms and aborts it.
            boStopCircleOscil = true;

            if (ThreadCircleOscil != null)

            {

                DateTime start = DateTime.Now;

                DateTime start1 = DateTime.Now;

                while (!boStartDoCircleOscil)

                {

                    TimeSpan s1 = DateTime.Now - start1;

                    if (s1.TotalSeconds > 0.1)
                    {
                        start1 = DateTime.Now;
                        proc_func_const.proc.DoEvents(true);
                    }



                    if ((DateTime.Now - start).TotalSeconds > 1) break;

                }



                if (boStartDoCircleOscil)

                {

                    ThreadCircleOscil.Join(100);

                    ThreadCircleOscil.Abort();

                }

                ThreadCircleOscil = null;

            }



            // Each remaining worker gets its stop flag, 100 ms to finish, and then Abort. The
            // fields are nulled so later checks see no thread.
            boStopCalcSin =
            boStopCalcFFT = true;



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



            boStopCalcRMS = true;

            if (ThreadCalcRMS != null)

            {

                ThreadCalcRMS.Join(100);

                ThreadCalcRMS.Abort();

            }

            ThreadCalcRMS = null;



            // Reopens the handshake so the next Shot can request data.
            boCircleReady = true;

        }



        public override void RequestStopAllThread()

        {



			// Stops every worker, then clears the step label on the UI thread.
			RequestStopThread();



            Dispatcher.BeginInvoke((Action)(() =>

            {

                if (lpStep != null)
                {

                    lpStep.Content = "";
                    UpdateDataFrameworkElement(lpStep);

            }

            }));



        }



        void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)

        {

            if (mm != null && mm.ModelPanorama != null)
                if (mm != null && mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                {

                    mm.ModelPanorama.Axes[0].Maximum = double.NaN;

                    mm.ModelPanorama.Axes[0].Minimum = double.NaN;

                    mm.ModelPanorama.Axes[1].Maximum = double.NaN;

                    mm.ModelPanorama.Axes[1].Minimum = double.NaN;

                }



            // Autoscales first so unpinned limits follow the data, then pins the enabled limits.
            oxypGraphPanorama.ResetAllAxes();

            if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))

                oxypGraphPanorama.ResetAllAxes();

            else

            {

                if (mm != null && mm.ModelPanorama != null)
                    if (mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                    {

                        if (cbYmax)

                            mm.ModelPanorama.Axes[0].Maximum = dYmax;

                        if (cbYmin)

                            mm.ModelPanorama.Axes[0].Minimum = dYmin;

                        if (cbXmax)

                            mm.ModelPanorama.Axes[1].Maximum = dXmax;

                        if (cbXmin)

                            mm.ModelPanorama.Axes[1].Minimum = dXmin;

                    }

            }

            oxypGraphPanorama.RefreshPlot(true);

            OnMoveLine(null, null);

        }



        void onWindow(object sender, RoutedEventArgs e)

        {

        }





        /// <summary>

        /// Рассчитываем частоту дискретизации

        /// </summary>

        void CalcFreqSmpl()

        {

            // Starts from the index 2 values, which stay in place for an unknown index.
            iCountDiv = 20;

            sample_rate = 2500;

            // Each entry pairs a sampling rate with a divider. Their product is 50000 except for
            // 7000·7 = 49000 and 8000·6 = 48000.
            switch (iFreqSampl)

            {

                case 0:

                    sample_rate = 6250;

                    iCountDiv = 8;

                    break;

                case 1:

                    sample_rate = 5000;

                    iCountDiv = 10;

                    break;

                case 2:

                    sample_rate = 2500;

                    iCountDiv = 20;

                    break;

                case 3:

                    sample_rate = 1000;

                    iCountDiv = 50;

                    break;

                case 4:

                    sample_rate = 500;

                    iCountDiv = 100;

                    break;

                case 5:

                    sample_rate = 7000;

                    iCountDiv = 7;

                    break;

                case 6:

                    sample_rate = 8000;

                    iCountDiv = 6;

                    break;

                case 7:

                    sample_rate = 10000;

                    iCountDiv = 5;

                    break;

                case 8:

                    sample_rate = 12500;

                    iCountDiv = 4;

                    break;



                default:

                    return;



            }



        }







        /// <summary>

        /// Выбор частоты дискретизации

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        void onFreqSampl(object sender, SelectionChangedEventArgs e)

        {

            ComboBox cb = (ComboBox)sender;

            if (cb != null)

            {

                int ii = cb.SelectedIndex;



                // The combo index is stored and translated into sample_rate and iCountDiv.
                iFreqSampl = (byte)ii;

                CalcFreqSmpl();

                // Bin spacing for the smallest block of 2048 samples; a rate of 2500 gives about
                // 1220.7 Hz.
                double fs = sample_rate * 1000 / 2048;



                if (cbDegree2 != null)

                {

                    // Item k shows fs/2^k. That equals sample_rate·1000/_iCountPoints_ for
                    // cbDegree2 index k, because that choice sets the block to 2^(k+11) samples.
                    // Index 3 at 2500 gives 16384 samples and about 152.6 Hz.
                    cbDegree2.Items.Clear();

                    ComboBoxItem item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 2, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 4, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 8, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 16, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 32, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 64, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 128, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 256, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 512, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 1024, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    item = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(fs / 2048, string.Empty, "Гц") };

                    cbDegree2.Items.Add(item);



                    // The resolution choice is reset to the first item after every rate change.
                    iDegree2_ = 0;



                }

                // While running, the new divider and the current range are sent again.
                if (boStart_Stop)

                {

                    SendMsg(20, 53, (byte)iCountDiv, null, null, null, null, null);

                    SendMsg(20, 15, iPredelU, null, null, null, null, null);

                }

            }





        }







        private void onDegree2(object sender, SelectionChangedEventArgs e)

        {

            ComboBox cb = (ComboBox)sender;

            if ((cb != null) && (cb == cbDegree2))

            {

                int ii = cb.SelectedIndex;

                iDegree2_ = (uint)ii;

                // Index k gives 2^(k+10) points and a block of twice that. Index 3 gives 8192
                // points and 16384 samples; an index of -1 gives 512 and 1024.
                iCountPoints = (uint)(1 << (((int)iDegree2_) + 10));

                Console.WriteLine("2 в степени {0} равно {1}", iDegree2_ + 10, iCountPoints);



                iCountPoints = (uint)proc_func_const.proc.Make2inX((int)iCountPoints);

                // The block length is derived here, while Start_Stop enforces the 1024..16777216
                // bounds.
                _iCountPoints_ = 2 * iCountPoints;



            }

            Console.WriteLine("2 в степени поменяло выделенку значение");

        }



        /// <summary>

        /// Перенос конвертера привязки

        /// </summary>

        /// <param name="tbTo"></param>

        /// <param name="tbFrom"></param>

        void SetBindConvTB(TextBox tbTo, TextBox tbFrom)

        {

            // Rebinds tbTo with its own path, element, mode, trigger and fallback, but with the
            // converter and parameter of tbFrom, so tbOpora formats values like its paired
            // readout. Returns unchanged if either box has no binding.
            if (tbTo == null || tbFrom == null)

                return;

            System.Windows.Data.Binding b = System.Windows.Data.BindingOperations.GetBinding((System.Windows.DependencyObject)tbTo, System.Windows.Controls.TextBox.TextProperty);

            System.Windows.Data.Binding b_to = System.Windows.Data.BindingOperations.GetBinding((System.Windows.DependencyObject)tbFrom, System.Windows.Controls.TextBox.TextProperty);

            if (b_to == null)

                return;

            if (b == null)

                return;

            System.Windows.Data.Binding nBinding = new System.Windows.Data.Binding

            {

                Path = b.Path,

                Converter = b_to.Converter,

                ConverterParameter = b_to.ConverterParameter,

                ElementName = b.ElementName,

                Mode = b.Mode,

                UpdateSourceTrigger = b.UpdateSourceTrigger,

                FallbackValue = b.FallbackValue,



            };



            System.Windows.Data.BindingOperations.SetBinding((System.Windows.DependencyObject)tbTo, System.Windows.Controls.TextBox.TextProperty, nBinding);

        }





        void onTypeView(object sender, SelectionChangedEventArgs e)

        {

            uint iOld = iTypeView;

            ComboBox cb = (ComboBox)sender;

            if ((cb != null) && (cb == cbTypeView))

            {

                int ii = cb.SelectedIndex;



                // The selection goes to iTypeView and is queued as the next view type.
                iTypeView = (uint)ii;

                iTypeViewNextStep = iTypeView;

            }



            // While stopped, the change applies at once: the axis is retitled, every stored point
            // gets the new type code, and the plot autoscales. While running, the change waits for
            // the next block.
            if (!boStart_Stop)

            {

                iTypeViewNextStep = iTypeView;

                SetTitleY(iTypeViewNextStep);

                // Any exception ends the retyping with no further action.
                try
                {
                    if (MainTc != null)
                        foreach (MeasuresTablePanorama mt in MainTc.Tables)

                        {



                            ObservableCollection<MeasurementPanorama> mdb = mt.Measures;

                            if (mdb != null)
                                foreach (MeasurementPanorama mp in mdb)

                                {

                                    byte tt = 0;

                                    switch (iTypeViewNextStep)

                                    {

                                        case 0:

                                            tt = 0;

                                            break;

                                        case 1:

                                            tt = 4;


                                            break;

                                        case 2:

                                            tt = 3;

                                            break;

                                        default:

                                            tt = 0;

                                            break;

                                    }

                                    mp.bType  = tt;

                                }

                        }

                }
                catch (Exception)
                {

                }





                iTypeViewStep = iTypeViewNextStep = iTypeView;



                ___AutoMashtab__Click(null, null);


            }



        }





        void onTypeView2(object sender, SelectionChangedEventArgs e)

        {
            ComboBox cb = (ComboBox)sender;

            if ((cb != null) && (cb == cbTypeView2))
            {
                int ii = cb.SelectedIndex;
                // dOpora is first recomputed for the previous view type through CalcOporaV. The
                // new index is then stored as both the current and the previous value.
                dOpora = CalcOporaV(oldiTypeView2);
                oldiTypeView2 = iTypeView2 = (uint)ii;

                string sLP = "  1 В  ";

                string sLP1 = " 10 В ";

                string sLP2 = " 100 В ";

                switch (iTypeView2)
                {
                    // View 0 uses the formatting of tbRMS for tbOpora, checks oporaOff and
                    // disables oporaOn. The decibel views enable oporaOn, convert dOpora with
                    // ConvertVTodB and reuse the formatting of the matching readout.
                    case 0:
                        SetBindConvTB(tbOpora, tbRMS);
                        if (oporaOff != null)
                            oporaOff.IsChecked = true;
                        if (oporaOn != null)
                            oporaOn.IsEnabled = false;
                        break;
                    case 1:
                        if (oporaOn != null)
                            oporaOn.IsEnabled = true;
                        SetBindConvTB(tbOpora, tbdBm0);
                        dOpora = proc_func_const.proc.ConvertVTodB(dOpora, 4, 75, 1, 75);
                        // These labels follow 10·log10(V²·1000/75) for 1, 10 and 100 V, which
                        // gives 11.25, 31.25 and 51.25.
                        sLP = " 11 дБм ";

                        sLP1 = " 31 дБм ";

                        sLP2 = " 51 дБм ";

                        break;
                    case 2:
                        if (oporaOn != null)
                            oporaOn.IsEnabled = true;
                        dOpora = proc_func_const.proc.ConvertVTodB(dOpora, 3, 75, 1, 75);
                        SetBindConvTB(tbOpora, tbdBn);
                        // These labels follow 20·log10(V/0.7745966692414834) for 1, 10 and 100 V,
                        // which gives 2.2, 22.2 and 42.2.
                        sLP = " 2 дБн ";

                        sLP1 = " 22 дБн ";

                        sLP2 = " 42 дБн ";
                        break;
                    default:
                        if (oporaOff != null)
                            oporaOff.IsChecked = true;
                        if (oporaOn != null)
                            oporaOn.IsEnabled = false;
                        SetBindConvTB(tbOpora, tbRMS);
                        break;
                }

                if (LoPredel != null)
                    LoPredel.Content = sLP;

                if (MidPredel != null)
                    MidPredel.Content = sLP1;

                if (HiPredel != null)
                    HiPredel.Content = sLP2;


            }



        }





        double CalcOporaV(uint uTypeView)

        {

            // Starts from dOpora and converts it with code 104 for view 1 or 103 for view 2; other
            // views keep the value. The result is stored in Opora and returned.
            Opora = dOpora;

            switch (uTypeView)

            {

                case 1:

                    Opora = proc_func_const.proc.ConvertVTodB(dOpora, (byte)104, 75, 1, 75);

                    break;

                case 2:

                    Opora = proc_func_const.proc.ConvertVTodB(dOpora, (byte)103, 75, 1, 75);

                    break;

                default:

                    break;



            }



            return Opora;

        }



        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)

        {

            // The default folder is the user's documents folder joined with the MainDir resource,
            // with doubled backslashes collapsed.
            string stf2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;

            stf2 = stf2.Replace(@"\\", @"\");



            string NameSoft = "RETOM_HF64_graph." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_Panorama;



            // The last path stored under slot 10 overrides the default file name and folder.
            var someObj = (string)proc_func_const.proc.GetReesterData((byte)10, "");



            if (!string.IsNullOrEmpty(someObj))

            {

                string sFileName = proc_func_const.proc.GetFileName(someObj);

                if (!string.IsNullOrEmpty(sFileName))

                    NameSoft = sFileName;

                string sDirectoryName = proc_func_const.proc.GetDirectoryName(someObj);

                if (!string.IsNullOrEmpty(sDirectoryName))

                    stf2 = sDirectoryName;

            }



            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog()

            {

                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_Panorama,

                Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_Panorama, RetomHF64_HAND.Properties.Resources.strFilter_Ext_Panorama),

                FileName = NameSoft,

                InitialDirectory = stf2

            };

            var result = ofd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK && ofd.FileName != "")

            {
                // Remembers the chosen path for the next dialog.
                proc_func_const.proc.SetReesterData((byte)10, ofd.FileName, "");



                // A false boLoadRestore makes LoadXmlFileGraph also read the marker, the metadata
                // fields and the plotted points.
                boLoadRestore = false;

                LoadXmlFileGraph(ofd.FileName);

                // After loading, the axes autoscale unless saved fixed limits are enabled. The
                // plot then redraws, and OnMoveLine restarts the marker-band level.
                if (mm != null && mm.ModelPanorama != null)
                    if (mm != null && mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                    {

                        mm.ModelPanorama.Axes[0].Maximum = double.NaN;

                        mm.ModelPanorama.Axes[0].Minimum = double.NaN;

                        mm.ModelPanorama.Axes[1].Maximum = double.NaN;

                        mm.ModelPanorama.Axes[1].Minimum = double.NaN;

                    }



                if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))

                    oxypGraphPanorama.ResetAllAxes();

                else

                {

                    if (mm != null && mm.ModelPanorama != null)
                        if (mm != null && mm.ModelPanorama.Axes != null && mm.ModelPanorama.Axes.Count > 1)

                        {

                            if (cbYmax)

                                mm.ModelPanorama.Axes[0].Maximum = dYmax;

                            if (cbYmin)

                                mm.ModelPanorama.Axes[0].Minimum = dYmin;

                            if (cbXmax)

                                mm.ModelPanorama.Axes[1].Maximum = dXmax;

                            if (cbXmin)

                                mm.ModelPanorama.Axes[1].Minimum = dXmin;



                        }

                }



                oxypGraphPanorama.RefreshPlot(true);

                OnMoveLine(null, null);

            }

        }



        public override bool CheckProgStart()

        {

            // The same start-mode condition that the constructor and ReceiveMsg require.
            return proc_func_const.proc.iTypeStartProg == 4;

        }



        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)

        {

            string stf2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;

            stf2 = stf2.Replace(@"\\", @"\");

            // Only the folder of the remembered path is reused, and that folder is created if
            // needed.
            var someObj = (string)proc_func_const.proc.GetReesterData((byte)10, "");

            if (!string.IsNullOrEmpty(someObj))

            {

                string sDirectoryName = proc_func_const.proc.GetDirectoryName(someObj);

                if (!string.IsNullOrEmpty(sDirectoryName))

                    stf2 = sDirectoryName;

            }

            proc_func_const.proc.CheckCreateDirectory(stf2);

            DateTime TimeDateNow = DateTime.Now;

            int iMonth = TimeDateNow.Month;

            int iDay = TimeDateNow.Day;

            int iYear = TimeDateNow.Year;

            // The suggested file name carries the day, month and year, separated by dots.
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog

            {

                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_Panorama,

                Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_Panorama, RetomHF64_HAND.Properties.Resources.strFilter_Ext_Panorama),

                FileName = "RETOM_HF64_graph_" + iDay.ToString() + "." + iMonth.ToString() + "." + iYear.ToString() + "." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_Panorama,

                InitialDirectory = stf2

            };

            var result = sfd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK && sfd.FileName != "")

            {

                proc_func_const.proc.SetReesterData((byte)10, sfd.FileName, "");

                // Cleared so SaveXmlFileGraph writes the plotted points too.
                boLoadRestore = false;

                SaveXmlFileGraph(sfd.FileName);



            }



        }







        void onViewTable(object sender, RoutedEventArgs e)

        {

            if (mm == null || mm.ModelPanorama == null)

                return;



            if (mm.ModelPanorama.Series == null)

                return;



            // Counts the points held directly by the series plus the points in table 0. With none,
            // the user is told and no window opens.
            int icountMax = mm.ModelPanorama.Series.Select(l => (LineSeries)l).Select(ls => ls.Points.Count).Sum();
            if (MainTc != null)
                if (MainTc.Tables.Count > 0)
                {

                    MeasuresTablePanorama mb = MainTc.Tables[0];

                    if (mb != null)
                    {

                        ObservableCollection<MeasurementPanorama> mdb = mb.Measures;

                        if (mdb != null)

                        {

                            int tt = mdb.Count;

                            icountMax += tt;

                        }
                    }
                }



            if (icountMax == 0)

            {

                var rr = proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10 * 1000, false);

                return;

            }





            // Saves the plot as XAML to a temporary file for the table window. A failed save is
            // ignored, and the path is passed on anyway.
            var path = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 2);

            OxyPlot.Wpf.Plot plot = oxypGraphPanorama;

            if (plot == null)

                throw new ArgumentNullException("plot");



            try

            {

                plot.SaveXaml(path);

            }

            catch (Exception)
            {

            }

            // Hands the plot size, the saved plot, the stored metadata and the plot model to
            // wTableGraph, then shows it modally.
            common_proc.wTableGraph tb1 = new common_proc.wTableGraph();

            tb1.GraphHeight = plot.ActualHeight;

            tb1.GraphWidth = plot.ActualWidth;

            tb1.TypeDG = 2;

            tb1.PathXamlGraphFile = path;

            tb1.DateTimeProv = DateTimeProv;

            tb1.NumberRetomProv = NumberRetomProv;

            tb1.BindData(mm.ModelPanorama, "0.000 NO", 0, 0);



            tb1.ShowDialog();



        }



        void onPrintGraph(object sender, RoutedEventArgs e)

        {

            // Prints the plot model, passing NaN for width and height.
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelPanorama, double.NaN, double.NaN);

        }



        public override bool SaveXmlFileGraph(string xmlfile)

        {

            if (string.IsNullOrEmpty(xmlfile))

                return false;

            bool bRet = true;

            try

            {

                // Writes indented UTF-8 XML. It contains an Info element with the time and
                // assembly version, a Parametrs element holding nested settings elements, and then
                // Data_Graph_PANORAMA with the points.
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8);

                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();

                writer.WriteStartElement("RETOM-HF64");



                writer.WriteStartElement("Info");

                // The version written here is compared with the running assembly on load.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));

                writer.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

                writer.WriteEndElement();



                WriteParametrs_RETOM(writer);



                WriteParametrs_RETOM(writer);



                writer.WriteStartElement("Parametrs");

                // Values are written with the invariant culture, matching the parsing in
                // LoadXmlFileGraph.
                writer.WriteAttributeString("Type_Graph_Otobrag", iTypeViewStep.ToString(Ci));

                writer.WriteAttributeString("Select_F", dFц.ToString(Ci));

                writer.WriteAttributeString("Select_Polosa", dSelect_Polosa.ToString(Ci));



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

                writer.WriteEndElement();



                writer.WriteComment("Частота дискретизации");

                writer.WriteStartElement("FreqDiskret");

                writer.WriteAttributeString("iFreqSampl", iFreqSampl.ToString(Ci));

                writer.WriteEndElement();



                writer.WriteComment("Предел");

                writer.WriteStartElement("PredelU");

                writer.WriteAttributeString("iPredelU", iPredelU.ToString(Ci));

                writer.WriteEndElement();



                writer.WriteComment("Окно");

                writer.WriteStartElement("Window");

                writer.WriteAttributeString("iTypeWindow", iTypeWindow.ToString(Ci));

                writer.WriteEndElement();



                writer.WriteComment("Кол-во точек");

                writer.WriteStartElement("CountPoins");

                // Stores the power-of-two index rather than the point count; loading recomputes
                // the count from it.
                writer.WriteAttributeString("iCountPoints", iDegree2_.ToString(Ci));

                writer.WriteEndElement();





                writer.WriteComment("Данные генератора");

                writer.WriteStartElement("Generator");

                writer.WriteAttributeString("F1", dF1.ToString(Ci));

                writer.WriteAttributeString("F2", dF2.ToString(Ci));

                writer.WriteEndElement();



                writer.WriteComment("Данные измерителя");

                writer.WriteStartElement("Izmeritel");

                writer.WriteAttributeString("Rin_izm", iRin.ToString(Ci));

                writer.WriteAttributeString("Predel", iPredelU.ToString(Ci));

                // Opora_OnOff is 0 when oporaOff is checked and 1 otherwise. Nothing is written if
                // its state is null.
                if (oporaOff.IsChecked != null)

                    if ((bool)oporaOff.IsChecked)

                        writer.WriteAttributeString("Opora_OnOff", "0");

                    else

                        writer.WriteAttributeString("Opora_OnOff", "1");

                writer.WriteAttributeString("dOpora", dOpora.ToString(Ci));

                writer.WriteAttributeString("iCk", iCk.ToString(Ci));

                writer.WriteEndElement();



                writer.WriteComment("Данные для расчёта затухания");

                writer.WriteStartElement("Zatuh");

                writer.WriteEndElement();



                // Closes Parametrs, so the settings elements above are its children and
                // Data_Graph_PANORAMA is its sibling.
                writer.WriteEndElement();



                writer.WriteComment("Данные графиков");

                writer.WriteStartElement("Data_Graph_PANORAMA");



                // Points are written only when boLoadRestore is false and at least one series
                // exists. The element itself is written empty in the other cases.
                if (!boLoadRestore)

                    if (mm != null && mm.ModelPanorama != null)
                        if (mm.ModelPanorama.Series != null)
                            if (mm.ModelPanorama.Series.Count > 0)

                            {

                                try

                                {

                                    if (mm.ModelPanorama.Annotations != null && mm.ModelPanorama.Annotations.Count > 0)

                                    {

                                        // Stores the marker's Y, which LoadXmlFileGraph restores.
                                        writer.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)mm.ModelPanorama.Annotations[0]).Y.ToString(Ci));

                                    }





                                    writer.WriteAttributeString("Count_Graph", mm.ModelPanorama.Series.Count.ToString(Ci));



                                    if (MainTc != null)
                                    {

                                        int ss = MainTc.Tables.Count;

                                        // Writes one Data_Graph per table, with its index, point
                                        // count and the title of the series at the same index if
                                        // present. Every Point is an empty element with GR, N, X
                                        // and Y attributes.
                                        for (int j = 0; j < ss; j++)

                                        {

                                            writer.WriteComment("Данные " + j.ToString(Ci) + " графика");

                                            writer.WriteStartElement("Data_Graph");



                                            {

                                                MeasuresTablePanorama mt = MainTc.Tables[j];

                                                if (mt != null)

                                                {

                                                    ObservableCollection<MeasurementPanorama> mdb = mt.Measures;

                                                    if (mdb != null)

                                                    {

                                                        writer.WriteAttributeString("N", j.ToString(Ci));

                                                        writer.WriteAttributeString("Count_Points", mdb.Count.ToString(Ci));
                                                        if (mm.ModelPanorama.Series.Count > j)
                                                        {

                                                            LineSeries ls = (LineSeries)mm.ModelPanorama.Series[j];

                                                            writer.WriteAttributeString("Title", ls.Title);

                                                        }

                                                        int iii = mdb.Count;
                                                        for (int i = 0; i < iii; i++)

                                                        {

                                                            MeasurementPanorama vv = mdb[i];

                                                            double Y = vv.Y;

                                                            double X = vv.X;

                                                            writer.WriteStartElement("Point");

                                                            writer.WriteAttributeString("GR", j.ToString(Ci));

                                                            writer.WriteAttributeString("N", i.ToString(Ci));

                                                            writer.WriteAttributeString("X", X.ToString(Ci));

                                                            writer.WriteAttributeString("Y", Y.ToString(Ci));

                                                            writer.WriteEndElement();

                                                        }

                                                    }
                                                }
                                            }
                                            writer.WriteEndElement();

                                        }
                                    }
                                }

                                catch (Exception)

                                {
                                }

                            }

                writer.WriteEndElement();



                writer.WriteEndElement();





                writer.WriteEndDocument();

                writer.Flush();

                writer.Close();

            }

            catch (Exception err)
            {
                // Any failure is written to the console, shown to the user and reported as false.
                Console.WriteLine("запись графика Панорама  " + err.ToString());

                bRet = false;



                MessageBox.Show("Не удалось произвести запись графика Панорама РетомВЧ64." + err.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Stop);

            }



            return bRet;

        }



        public override bool LoadXmlFileGraph(string xmlfile)

        {

            if (string.IsNullOrEmpty(xmlfile))

                return false;



            if (!File.Exists(xmlfile))

                return false;



            // Before reading, the view-type steps are aligned, dOpora is zeroed and oporaOff is
            // checked, so a file without Izmeritel leaves these defaults.
            iTypeViewNextStep = iTypeViewStep = iTypeView;



            dOpora = 0;

            oporaOff.IsChecked = true;

            oporaOn.IsChecked = false;



            SetTitleY(iTypeViewStep);



            bool bRet = true;

            try

            {

                double fd;

                int ii;

                bool bb = false;

                XmlTextReader reader = new XmlTextReader(xmlfile);

                // A null resolver keeps the reader from fetching external resources referenced by
                // the file.
                reader.XmlResolver = null;



                while (!reader.EOF)

                {

                    reader.Read();



                    if (reader.NodeType == XmlNodeType.Element)

                    {

                        string strName = reader.Name;

                        switch (strName)

                        {

                            case "Info":

                                // A different assembly version asks whether to continue. The
                                // prompt defaults to Yes after 10 s; No closes the reader and
                                // returns false.
                                string StrVer = reader.GetAttribute("SoftwareVersion");

                                if ((System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != StrVer) &&

                                    (proc_func_const.MessageBoxEx.Show("Версия файла графика Панорама не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",

                                    "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10 * 1000, false) == MessageBoxResult.No))

                                {

                                    reader.Close();

                                    return false;

                                }



                                break;

                            case "Parametrs":

                                uint ui;

                                // A parsed view type is set on every view field at once and the
                                // axis is retitled, so the loaded points are typed for that view.
                                if (uint.TryParse(reader.GetAttribute("Type_Graph_Otobrag"), out ui))

                                {

                                    iTypeView = iTypeView2 = iTypeViewNextStep = iTypeViewStep = ui;

                                    SetTitleY(iTypeViewStep);

                                }

                                if (double.TryParse(reader.GetAttribute("Select_Polosa"), NumberStyles.Number, Ci, out fd))

                                    dSelect_Polosa = fd;

                                // Setting dFц moves the marker through its setter.
                                if (double.TryParse(reader.GetAttribute("Select_F"), NumberStyles.Number, Ci, out fd))

                                    dFц = fd;



                                // With boLoadRestore set, only the view, band and marker settings
                                // are taken from Parametrs; continue moves on to the next node.
                                if (boLoadRestore == true)

                                    continue;

                                // The two metadata attributes are read only if present. An
                                // unparsable date skips to the next node.
                                if (int.TryParse(reader.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out ii))

                                    NumberRetomProv = ii;

                                DateTime dt;

                                if (!DateTime.TryParse(reader.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dt))

                                    continue;

                                DateTimeProv = dt;

                                break;

                            case "Window_Graph_MinX":

                                // Each window limit takes its value if it parses, and its Used
                                // flag only if that parses as a boolean.
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out fd))

                                {

                                    dXmin = fd;

                                }

                                bb = false;

                                if (!bool.TryParse(reader.GetAttribute("Used"), out bb))

                                    continue;



                                cbXmin = bb;



                                break;

                            case "Window_Graph_MinY":

                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out fd))

                                {

                                    dYmin = fd;

                                }

                                bb = false;

                                if (!bool.TryParse(reader.GetAttribute("Used"), out bb))

                                    continue;



                                cbYmin = bb;

                                break;



                            case "Window_Graph_MaxX":

                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out fd))

                                {

                                    dXmax = fd;

                                }

                                bb = false;

                                if (!bool.TryParse(reader.GetAttribute("Used"), out bb))

                                    continue;



                                cbXmax = bb;



                                break;

                            case "Window_Graph_MaxY":

                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out fd))

                                {

                                    dYmax = fd;

                                }

                                bb = false;

                                if (!bool.TryParse(reader.GetAttribute("Used"), out bb))

                                    continue;



                                cbYmax = bb;

                                break;



                            case "Generator":

                                // Goes through the setters, so the range is re-checked after each
                                // value.
                                if (double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, Ci, out fd))

                                    dF1 = fd;

                                if (!double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, Ci, out fd))

                                    continue;

                                dF2 = fd;



                                break;



                            case "Izmeritel":

                                // Device settings go through their setters, so iPredelU re-syncs
                                // the range buttons and iRin refreshes its combo box.
                                if (int.TryParse(reader.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out ii))

                                    iRin = ii;

                                if (int.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out ii))

                                    iPredelU = (byte)ii;

                                if (int.TryParse(reader.GetAttribute("iCk"), NumberStyles.Integer, Ci, out ii))

                                    iCk = ii;

                                if (double.TryParse(reader.GetAttribute("dOpora"), NumberStyles.Number, Ci, out fd))

                                {

                                    dOpora = fd;

                                }

                                // Opora_OnOff of 0 checks oporaOff and any other integer checks
                                // oporaOn. A missing or unparsable value checks oporaOff.
                                if (int.TryParse(reader.GetAttribute("Opora_OnOff"), NumberStyles.Integer, Ci, out ii))

                                    if (((byte)ii) == 0)

                                    {

                                        oporaOff.IsChecked = true;

                                        oporaOn.IsChecked = false;

                                    }

                                    else

                                    {

                                        oporaOn.IsChecked = true;

                                        oporaOff.IsChecked = false;

                                    }

                                else

                                {

                                    oporaOff.IsChecked = true;

                                    oporaOn.IsChecked = false;

                                }

                                break;



                            case "FreqDiskret":

                                if (!int.TryParse(reader.GetAttribute("iFreqSampl"), NumberStyles.Integer, Ci, out ii))

                                    continue;

                                // Only the index is stored here; CalcFreqSmpl recomputes
                                // sample_rate from it when acquisition starts.
                                iFreqSampl = ii;

                                break;



                            case "Window":

                                if (!int.TryParse(reader.GetAttribute("iTypeWindow"), NumberStyles.Integer, Ci, out ii))

                                    continue;

                                iTypeWindow = ii;

                                break;

                            case "PredelU":

                                if (!int.TryParse(reader.GetAttribute("iPredelU"), NumberStyles.Integer, Ci, out ii))

                                    continue;



                                iPredelU = (byte)ii;

                                break;



                            case "CountPoins":

                                if (!int.TryParse(reader.GetAttribute("iCountPoints"), NumberStyles.Integer, Ci, out ii))

                                    continue;

                                // Same derivation as onDegree2: the stored index k gives 2^(k+10)
                                // points and a block of twice that.
                                iDegree2_ = (uint)ii;

                                iCountPoints = (uint)(1 << (((int)iDegree2_) + 10));

                                Console.WriteLine("2 в степени {0} равно {1}", iDegree2_ + 10, iCountPoints);

                                iCountPoints = (uint)proc_func_const.proc.Make2inX((int)iCountPoints);

                                _iCountPoints_ = 2 * iCountPoints;



                                break;



                            case "Data_Graph_PANORAMA":

                                // With boLoadRestore set, the plotted data is not loaded.
                                if (boLoadRestore == true)

                                    continue;

                                int icount = 0;



                                // Restores the marker's Y and relabels it with the Y axis unit.
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out fd))

                                {

                                    if (mm != null && mm.ModelPanorama != null)
                                        if (mm.ModelPanorama.Annotations != null && mm.ModelPanorama.Annotations.Count > 0)

                                        {

                                            ((LineAnnotation)mm.ModelPanorama.Annotations[0]).Y = fd;

                                            mm.ModelPanorama.Annotations[0].Text = ((LineAnnotation)mm.ModelPanorama.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelPanorama.Axes[0].Title));



                                        }

                                }



                                if (int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out ii))

                                {

                                    icount = ii;

                                }

                                // A missing or zero Count_Graph skips the point data.
                                if (icount < 1)

                                    continue;



                                // Reads Data_Graph children until the closing tag of
                                // Data_Graph_PANORAMA. The inner loop relies on each Point being
                                // an empty element, so the first end tag it meets is the one
                                // closing Data_Graph.
                                while (!reader.EOF)

                                {

                                    if (!reader.Read())

                                        continue;

                                    if (reader.NodeType == XmlNodeType.EndElement)

                                        break;

                                    if (reader.NodeType == XmlNodeType.Element)

                                    {

                                        if (reader.Name == "Data_Graph")

                                        {

                                            int igraph = 0;

                                            int icount_elem = 0;



                                            if (int.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out ii))

                                            {

                                                igraph = ii;

                                            }

                                            // An existing table is cleared before its points are
                                            // added, and its series takes the stored title.
                                            if (MainTc.Tables.Count > igraph)

                                            {

                                                ObservableCollection<MeasurementPanorama> tc = MainTc.Tables[igraph].Measures;

                                                if (tc != null)

                                                    tc.Clear();

                                                if (mm != null && mm.ModelPanorama != null)
                                                    if (mm != null && mm.ModelPanorama.Series != null)

                                                    {

                                                        if (mm.ModelPanorama.Series.Count > igraph)

                                                        {

                                                            LineSeries ls = (LineSeries)(mm.ModelPanorama.Series[igraph]);

                                                            ls.Title = reader.GetAttribute("Title") ?? string.Empty;

                                                        }

                                                    }

                                            }



                                            if (int.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out ii))

                                            {

                                                icount_elem = ii;

                                            }

                                            // A Data_Graph with no points also ends the outer
                                            // loop, so later graphs in the file are not read.
                                            if (icount_elem < 1)

                                                break;





                                            while (!reader.EOF)

                                            {

                                                if (!reader.Read())

                                                    continue;

                                                if (reader.NodeType == XmlNodeType.EndElement)

                                                    break;

                                                if (reader.NodeType == XmlNodeType.Element)

                                                {

                                                    if (reader.Name != "Point")

                                                        break;



                                                    double x;

                                                    // Points whose X or Y cannot be parsed are skipped.
                                                    if (!proc_func_const.proc.ReadDoubleTryParse(reader, "X", out fd, NumberStyles.Number))

                                                        continue;



                                                    x = fd;



                                                    double y;

                                                    if (!proc_func_const.proc.ReadDoubleTryParse(reader, "Y", out fd, NumberStyles.Number))

                                                        continue;



                                                    y = fd;



                                                    byte uT = 0;

                                                    // Picks the type code from the loaded view type: 0,
                                                    // 4 and 3 as in DoCalcFFT, plus 6 for view 3.
                                                    switch (iTypeViewStep)

                                                    {

                                                        case 0:

                                                            uT = 0;

                                                            break;

                                                        case 1:

                                                            uT = 4;

                                                            break;

                                                        case 2:

                                                            uT = 3;

                                                            break;



                                                        case 3:

                                                            uT = 6;

                                                            break;

                                                        default:

                                                            uT = 0;

                                                            break;

                                                    }



                                                    if (igraph < 0)

                                                        igraph = 0;



                                                    // Points are appended to the table in file order.
                                                    if (MainTc.Tables.Count > igraph)

                                                        MainTc.Tables[igraph].Measures.Add(new MeasurementPanorama(x, y, uT, 75, 1, 75, 1, 1, 0d, 0));



                                                }

                                            }

                                        }

                                        else

                                            break;

                                    }

                                }

                                break;

                        }

                    }

                }

                reader.Close();

                // Re-checks which ranges the device allows, which may move iPredelU from 3 to 2.
                CheckPredel();

            }

            catch (Exception err)
            {

                Console.WriteLine("загрузка графика Панорама  " + err.ToString());

                bRet = false;

                MessageBox.Show("Не удалось произвести загрузку графика Панорама РетомВЧ64." + err.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Stop);

            }

            return bRet;

        }

        void CheckPredel()
        {

            bool ADC1_3Predel = false;

            // Without a driver, the middle range counts as unavailable.
            if (drv != null)
            {

                RetomInformation ri = ((CDrvRetom)drv).GetRI();



                RetomHF64_Parameters pp_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                if (pp_ != null)
                {

                    // Only the first result is used; the results of the other two calls are not
                    // kept here.
                    ADC1_3Predel = pp_.ChecADC1_3Predel(ri);

                    pp_.ChecADC2_3Predel_Uнч(ri);

                    pp_.ChecADC2_2Predel_Uвч(ri);

                }

            }

            // Invoke keeps the property changes on the UI thread, since boPredel and iPredelU
            // refresh controls.
            Dispatcher.Invoke((Action)(() =>

            {

                boPredel = ADC1_3Predel;





                // If the middle range is not allowed but is selected, the range falls back to 2.
                if (!boPredel)

                    if (iPredelU == 3)

                        iPredelU = 2;



            }));

        }



        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)

        {

            // Asks for a PNG name under slot 11; on a null result nothing is saved. Otherwise the
            // plot is saved with the arguments 0, 0 and null, and its folder is opened.
            string fn = proc_func_const.proc.GetFilename((byte)11, ".png files|*.png", "png", true);

            if (fn != null)

            {

                oxypGraphPanorama.SaveBitmap(fn, 0, 0, null);



                proc_func_const.proc.OpenContainingFolder(fn);

            }

        }



        private void winPanorama_ADC1_Loaded(object sender, RoutedEventArgs e)

        {



        }



        void onOporaСостояние(object sender, RoutedEventArgs e)

        {

        }



        void onTypeView3(object sender, RoutedEventArgs e)

        {

        }



        public override bool AfterLoadXmlFileGraph()

        {

            // Retitles the Y axis for the loaded view type, sets boLoadData and returns true.
            SetTitleY(iTypeViewStep);

            boLoadData = true;

            return true;

        }


        void toWord(object sender, RoutedEventArgs e)

        {

            if (mm == null || mm.ModelPanorama == null)

                return;



            if (mm.ModelPanorama.Series == null)

                return;





            // Performs the same data check and temporary XAML snapshot as onViewTable. Instead of
            // showing the table window, it calls the window's printMenuitem_Click_Word handler
            // directly.
            int icountMax = mm.ModelPanorama.Series.Select(l => (LineSeries)l).Select(ls => ls.Points.Count).Sum();
            if (MainTc != null)
                if (MainTc.Tables.Count > 0)
                {

                    MeasuresTablePanorama mb = MainTc.Tables[0];

                    if (mb != null)
                    {

                        ObservableCollection<MeasurementPanorama> mdb = mb.Measures;

                        if (mdb != null)

                        {

                            int tt = mdb.Count;

                            icountMax += tt;

                        }
                    }
                }



            if (icountMax == 0)

            {

                var rr = proc_func_const.MessageBoxEx.Show("Нет данных для экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10 * 1000, false);

                return;

            }





            var path = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 2);

            OxyPlot.Wpf.Plot plot = oxypGraphPanorama;

            if (plot == null)

                throw new ArgumentNullException("plot");



            try

            {

                plot.SaveXaml(path);

            }

            catch (Exception)
            {

            }

            common_proc.wTableGraph tb1 = new common_proc.wTableGraph();

            tb1.GraphHeight = plot.ActualHeight;

            tb1.GraphWidth = plot.ActualWidth;

            tb1.TypeDG = 2;

            tb1.PathXamlGraphFile = path;

            tb1.DateTimeProv = DateTimeProv;

            tb1.NumberRetomProv = NumberRetomProv;

            tb1.BindData(mm.ModelPanorama, "0.000 NO", 0, 0);

            tb1.printMenuitem_Click_Word(null, null);

        }



        void toExcel(object sender, RoutedEventArgs e)

        {

            if (mm == null || mm.ModelPanorama == null)

                return;



            if (mm.ModelPanorama.Series == null)

                return;





            // Works as toWord does, ending with printMenuitem_Click_Excel.
            int icountMax = mm.ModelPanorama.Series.Select(l => (LineSeries)l).Select(ls => ls.Points.Count).Sum();
            if (MainTc != null)
                if (MainTc.Tables.Count > 0)
                {

                    MeasuresTablePanorama mb = MainTc.Tables[0];

                    if (mb != null)
                    {

                        ObservableCollection<MeasurementPanorama> mdb = mb.Measures;

                        if (mdb != null)

                        {

                            int tt = mdb.Count;

                            icountMax += tt;

                        }
                    }
                }



            if (icountMax == 0)

            {

                var rr = proc_func_const.MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10 * 1000, false);

                return;

            }





            var path = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 2);

            OxyPlot.Wpf.Plot plot = oxypGraphPanorama;

            if (plot == null)

                throw new ArgumentNullException("plot");



            try

            {

                plot.SaveXaml(path);

            }

            catch (Exception)
            {

            }

            common_proc.wTableGraph tb1 = new common_proc.wTableGraph();

            tb1.GraphHeight = plot.ActualHeight;

            tb1.GraphWidth = plot.ActualWidth;

            tb1.TypeDG = 2;

            tb1.PathXamlGraphFile = path;

            tb1.DateTimeProv = DateTimeProv;

            tb1.NumberRetomProv = NumberRetomProv;

            tb1.BindData(mm.ModelPanorama, "0.000 NO", 0, 0);

            tb1.printMenuitem_Click_Excel(null, null);

        }

    }

}
