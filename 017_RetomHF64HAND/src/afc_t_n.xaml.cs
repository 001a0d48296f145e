/*
 * Runs a sweep: the generator steps from dF1 to dF2, amplitude replies are plotted against
 * frequency in an OxyPlot series, and series pairs are correlated per band. AutoShot configures
 * the devices and starts DoAFC_T_N, which sends the first frequency and skips a step that gets no
 * reply. The sweep itself advances in ReceiveMsg: a read request arms boAFC_T_NReadyRead_Ampl, the
 * reply adds a point, and message 100000 steps dFtek through CalcNextFreq until it passes dF2.
 * These paths share flags like boStartAFC_T_N, boFirst and boFirstPoint. Graphs are saved and
 * loaded as XML, and other worker threads build a test sine and process it by block FFT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Xml;
using DrvRetHF64;
using RetomHF64_HAND.Properties;
using System.IO;
using OxyPlot;
using System.Globalization;
using System.Windows.Threading;
using proc_func_const;
using common_proc;

namespace RetomHF64_HAND
{
    public partial class AFC_T_N : DrvRetHF64.WindowPribor
    {
        /// <summary>
        /// Each Param_R_PP property holds one correlation result shown in its tbParam_R_PP box. In
        /// DoAFC_T_N_Calc, R picks the frequency band: 1 is the whole range, 2 is up to 2000 Hz, 3
        /// is 2000–20000, 4 is 20000–400000 and 5 is 400000–1200000, with both bounds inclusive. PP
        /// names the series pair (12, 23 or 13). ClearParam writes "---" into all fifteen.
        /// </summary>
        private string _Param_1_12_;
        public string Param_1_12 
        {
            get
            {
                return _Param_1_12_;
            }
            set
            {
                // The value is stored first and the box is then refreshed through both
                // UpdateDataFrameworkElement and proc.UpdateBGDataFrameworkElement. DoAFC_T_N_Calc
                // runs on a worker thread and sets these properties only inside Dispatcher.Invoke.
                // The other fourteen Param properties below follow the same pattern.
                _Param_1_12_ = value;
                UpdateDataFrameworkElement(tbParam_1_12);
                proc.UpdateBGDataFrameworkElement(tbParam_1_12);
            }
        }
        private string _Param_1_23_;
        public string Param_1_23
        {
            get
            {
                return _Param_1_23_;
            }
            set
            {
                _Param_1_23_ = value;
                UpdateDataFrameworkElement(tbParam_1_23);
                proc.UpdateBGDataFrameworkElement(tbParam_1_23);
            }
        }
        private string _Param_1_13_;
        public string Param_1_13
        {
            get
            {
                return _Param_1_13_;
            }
            set
            {
                _Param_1_13_ = value;
                UpdateDataFrameworkElement(tbParam_1_13);
                proc.UpdateBGDataFrameworkElement(tbParam_1_13);
            }
        }
        private string _Param_2_12_;
        public string Param_2_12
        {
            get
            {
                return _Param_2_12_;
            }
            set
            {
                _Param_2_12_ = value;
                UpdateDataFrameworkElement(tbParam_2_12);
                proc.UpdateBGDataFrameworkElement(tbParam_2_12);
            }
        }
        private string _Param_2_23_;
        public string Param_2_23
        {
            get
            {
                return _Param_2_23_;
            }
            set
            {
                _Param_2_23_ = value;
                UpdateDataFrameworkElement(tbParam_2_23);
                proc.UpdateBGDataFrameworkElement(tbParam_2_23);
            }
        }
        private string _Param_2_13_;
        public string Param_2_13
        {
            get
            {
                return _Param_2_13_;
            }
            set
            {
                _Param_2_13_ = value;
                UpdateDataFrameworkElement(tbParam_2_13);
                proc.UpdateBGDataFrameworkElement(tbParam_2_13);
            }
        }
        private string _Param_3_12_;
        public string Param_3_12
        {
            get
            {
                return _Param_3_12_;
            }
            set
            {
                _Param_3_12_ = value;
                UpdateDataFrameworkElement(tbParam_3_12);
                proc.UpdateBGDataFrameworkElement(tbParam_3_12);
            }
        }
        private string _Param_3_23_;
        public string Param_3_23
        {
            get
            {
                return _Param_3_23_;
            }
            set
            {
                _Param_3_23_ = value;
                UpdateDataFrameworkElement(tbParam_3_23);
                proc.UpdateBGDataFrameworkElement(tbParam_3_23);
            }
        }
        private string _Param_3_13_;
        public string Param_3_13
        {
            get
            {
                return _Param_3_13_;
            }
            set
            {
                _Param_3_13_ = value;
                UpdateDataFrameworkElement(tbParam_3_13);
                proc.UpdateBGDataFrameworkElement(tbParam_3_13);
            }
        }
        private string _Param_4_12_;
        public string Param_4_12
        {
            get
            {
                return _Param_4_12_;
            }
            set
            {
                _Param_4_12_ = value;
                UpdateDataFrameworkElement(tbParam_4_12);
                proc.UpdateBGDataFrameworkElement(tbParam_4_12);
            }
        }
        private string _Param_4_23_;
        public string Param_4_23
        {
            get
            {
                return _Param_4_23_;
            }
            set
            {
                _Param_4_23_ = value;
                UpdateDataFrameworkElement(tbParam_4_23);
                proc.UpdateBGDataFrameworkElement(tbParam_4_23);
            }
        }
        private string _Param_4_13_;
        public string Param_4_13
        {
            get
            {
                return _Param_4_13_;
            }
            set
            {
                _Param_4_13_ = value;
                UpdateDataFrameworkElement(tbParam_4_13);
                proc.UpdateBGDataFrameworkElement(tbParam_4_13);
            }
        }
        private string _Param_5_12_;
        public string Param_5_12
        {
            get
            {
                return _Param_5_12_;
            }
            set
            {
                _Param_5_12_ = value;
                UpdateDataFrameworkElement(tbParam_5_12);
                proc.UpdateBGDataFrameworkElement(tbParam_5_12);
            }
        }
        private string _Param_5_23_;
        public string Param_5_23
        {
            get
            {
                return _Param_5_23_;
            }
            set
            {
                _Param_5_23_ = value;
                UpdateDataFrameworkElement(tbParam_5_23);
                proc.UpdateBGDataFrameworkElement(tbParam_5_23);
            }
        }
        private string _Param_5_13_;
        public string Param_5_13
        {
            get
            {
                return _Param_5_13_;
            }
            set
            {
                _Param_5_13_ = value;
                UpdateDataFrameworkElement(tbParam_5_13);
                proc.UpdateBGDataFrameworkElement(tbParam_5_13);
            }
        }
        /// <summary>
        /// Code of the selected measuring input, set by onIzmeritel from the radio buttons: 0
        /// rb_in_U_LF, 1 rb_in_I_LF, 2 rb_in_I_HF, 3 rb_in_U_HF, and 4 for any other choice. In
        /// ReceiveMsg and AutoShot, codes up to 3 send instrument messages to 80 and code 4 sends
        /// them to 20. cb_dB_V_Checked labels codes 1 and 2 in amperes.
        /// </summary>
        private byte _iCheckPribor;
        public byte iCheckPribor
        {
            get
            {
                return _iCheckPribor;
            }
            set
            {
                _iCheckPribor = value;
                // Refreshes the schematic image tied to the input code. The constructor sets this
                // property before InitializeComponent, so image_shema is still null on that first
                // call.
                proc.UpdateDataFrameworkElement(image_shema);
            }
        }
        bool bo1111;
        /// <summary>
        /// Backing fields for the error labels lbErr1…lbErr9 and the summary label lbErr. Each
        /// holds Visible or Collapsed and is changed through its property so that the label
        /// refreshes.
        /// </summary>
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
        int icountprov;
        /// <summary>
        /// Summary flag. CheckErrorsParam makes it Visible when any of vErr1–vErr9 is Visible, and
        /// the Start button's enabled state follows it.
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

        /// <summary>
        /// Validates the sweep settings. Each vErrN shows one rule, vErr sums them up, and the
        /// method returns true when no rule fails. The dF1, dF2, dF and dU setters call it on every
        /// change, so the labels and the Start button track edits, constructor defaults and values
        /// loaded from a file. The checks run against the limits dF1min…dU1max.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            // vErr1 flags an empty or reversed range. For example, dF1 = dF2 = 1000 fails, and so
            // does dF1 = 2000 with dF2 = 1000.
            vErr1 = dF1 >= dF2 ? Visibility.Visible : Visibility.Collapsed;
            vErr3 = dF1 > dF1max  ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = dF1 < dF1min ? Visibility.Visible : Visibility.Collapsed;
            vErr5 = dF2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = dF2 < dF2min ? Visibility.Visible : Visibility.Collapsed;
            vErr6 = dU > dU1max ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = dU < dU1min ? Visibility.Visible : Visibility.Collapsed;
            // vErr8 flags a step that is not positive or is larger than the whole span. Example:
            // dF1 = 100, dF2 = 1000 and dF = 100 give |100 − 1000| = 900, which is not below 100,
            // so the label stays collapsed. With dF = 1000 the label would show.
            vErr8 = Math.Abs(dF1-dF2) < dF || dF <= 0 ? Visibility.Visible : Visibility.Collapsed;
            // vErr9 is not recomputed here. It keeps the Collapsed value the constructor gives it,
            // unless other code changes it, and it still counts toward the summary.
            vErr = vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible || vErr4 == Visibility.Visible || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible || vErr7 == Visibility.Visible || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            // The null check is needed because the constructor runs these setters before
            // InitializeComponent creates ___Button___Старт_. Disabling the button stops the user
            // from pressing Start while any rule fails.
            if (___Button___Старт_ != null)
            {
                ___Button___Старт_.IsEnabled = vErr != Visibility.Visible;
            }
            return vErr == Visibility.Collapsed;
        }

        /// <summary>
        /// The dF1, dF2, dF and dU setters re-run CheckErrorsParam after storing the value, so any
        /// change from the UI, the constructor or LoadXmlFileGraph re-validates. dR1, dR2 and the
        /// other properties below only refresh their control.
        /// </summary>
        private double _dF1_;
        public double dF1
        {
            get { return _dF1_; }
            set 
            {
                _dF1_ = value; 
                UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }

        private double _dF2_;
        public double dF2
        {
            get { return _dF2_; }
            set 
            {
                _dF2_ = value; 
                UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
        }

        private double _dF_;
        public double dF
        {
            get { return _dF_; }
            set 
            {
                _dF_ = value; 
                UpdateDataFrameworkElement(tbF);
                CheckErrorsParam();
            }
        }

        private double _dU_;
        public double dU
        {
            get { return _dU_; }
            set 
            {
                _dU_ = value; 
                UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// dR1, dR2 and dU are passed to proc.ConvertVTodB wherever amplitudes are converted for dB
        /// mode. Changing them affects how later points are converted, but not points already on
        /// the graph, because each point is converted when it is added.
        /// </summary>
        private double _dR1_;
        public double dR1
        {
            get { return _dR1_; }
            set 
            {
                _dR1_ = value; 
                UpdateDataFrameworkElement(tbR1);
            }
        }

        private double _dR2_;
        public double dR2
        {
            get { return _dR2_; }
            set 
            {
                _dR2_ = value; 
                UpdateDataFrameworkElement(tbR2);
            }
        }

        public double dUadc2 { set; get; }

        /// <summary>
        /// Index of the measuring-time combo. GetCountBlock turns it into the block count sent to
        /// the instrument and into dTizm.
        /// </summary>
        private int _iTizm;
        public int iTizm
        {
            get { return _iTizm; }
            set
            {
                _iTizm = value;
                UpdateDataFrameworkElement(cbT_Izm);
            }
        }

        /// <summary>
        /// Index of the input-resistance combo. It is sent to the instrument as a byte with command
        /// 21. In ReceiveMsg, values 0 and 1 allow the cable correction.
        /// </summary>
        private int _iRin;
        public int iRin
        {
            get { return _iRin; }
            set
            {
                _iRin = value;
                UpdateDataFrameworkElement(cbRin_Izm);
            }
        }

        /// <summary>
        /// Index of the generator output-resistance combo. The generator is addressed with iRout +
        /// 1 (message 10, command 29), and proc.Correct_C_Cable receives the same plus-one value.
        /// </summary>
        private int _iRout;
        public int iRout
        {
            get { return _iRout; }
            set
            {
                _iRout = value;
                UpdateDataFrameworkElement(cbRout_Gen);
            }
        }

        public double dTizm { set; get; }

        /// <summary>
        /// Index of the cable combo. In ReceiveMsg a non-zero value selects the capacitance passed
        /// to proc.Correct_C_Cable: 1 → 144, 2 → 288, 3 → 152, any other → 200.
        /// </summary>
        private int _iCk;
        public int iCk
        {
            get { return _iCk; }
            set
            {
                _iCk = value;
                UpdateDataFrameworkElement(cbСкабеля);
            }
        }

        /// <summary>
        /// Frequency currently set on the generator during a sweep. The setter raises any value
        /// below dF1 to dF1, so resetting with double.MinValue leaves dFtek at dF1, not at the
        /// sentinel. In a chained assignment such as dAout = dFtek = …, dAout still receives
        /// double.MinValue, because a C# assignment yields the assigned value, not the property's
        /// getter.
        /// </summary>
        private double _dFtek_;
        public double dFtek
        {
            get { return _dFtek_; }
            set 
            {
                if (value < dF1)
                    value = dF1;
                _dFtek_ = value; 
                UpdateDataFrameworkElement(tbFtek);
            }
        }

        /// <summary>
        /// Last amplitude reading. ReceiveMsg writes it for every reply while the window is
        /// visible, no Start_Stop session runs and boStopAFC_T_N is false, whether or not the
        /// reading becomes a plotted point. It shows -101234 when the reply carries no usable
        /// value.
        /// </summary>
        private double _dAtek_;
        public double dAtek
        {
            get { return _dAtek_; }
            set 
            {
                _dAtek_ = value; 
                UpdateDataFrameworkElement(tbAtek);
            }
        }

        /// <summary>
        /// Last plotted amplitude in dB, set by AddPointToGraphAFC_T_N during a sweep. It becomes
        /// double.MinValue while the graph is in volt mode.
        /// </summary>
        private double _dAtek_dB_;
        public double dAtek_dB
        {
            get { return _dAtek_dB_; }
            set
            {
                _dAtek_dB_ = value;
                UpdateDataFrameworkElement(tbAtek_dB);
            }
        }

        /// <summary>
        /// Output amplitude shown for the generator. AutoShot sets it to dU when a sweep starts.
        /// </summary>
        private double _dAout_;
        public double dAout
        {
            get { return _dAout_; }
            set 
            {
                _dAout_ = value; 
                UpdateDataFrameworkElement(tbAout);
            }
        }

        /// <summary>
        /// Centre of the band where the active curve crosses the horizontal marker. OnAnnotation
        /// computes it together with dFpolosa_Left, dFpolosa_Right and the width dFpolosa.
        /// double.MinValue in all four fields means no band was found.
        /// </summary>
        private double _dFpolosa_Central;
        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set
            {
                _dFpolosa_Central = value;
                UpdateDataFrameworkElement(tbFpolosa_Central);
            }
        }

        private double _dFpolosa_Left;
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set
            {
                _dFpolosa_Left = value;
                UpdateDataFrameworkElement(tbFpolosa_Left);
            }
        }

        private double _dFpolosa_Right;
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set
            {
                _dFpolosa_Right = value;
                UpdateDataFrameworkElement(tbFpolosa_Right);
            }
        }

        private double _dFpolosa_;
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set 
            {
                _dFpolosa_ = value; 
                UpdateDataFrameworkElement(tbFpolosa);
            }
        }

        private double Ampl;

        /// <summary>
        /// Range selection: 0 automatic, 1 LO, 2 HI, 3 MID, matching onPredelU and the status text.
        /// The setter calls onPredelU to tick the matching radio button. Value 0 makes ReceiveMsg
        /// choose the range per reading through CorrectParam.CalcPredelAutoT. Wherever a range is
        /// sent to a device, 0 is replaced by 2.
        /// </summary>
        private byte _iPredelU;
        public byte iPredelU
        {
            get { return _iPredelU; }
            set
            {
                _iPredelU = value;
                onPredelU();
            }
        }

        /// <summary>
        /// Overlay option bound to cb_Nalogenie. In this code it is only written to and read from
        /// the graph file.
        /// </summary>
        private bool _cb3Graph;
        public bool cb3Graph
        {
            get { return _cb3Graph; }
            set
            {
                _cb3Graph = value;
                UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }

        public static double dTpause { get; set; }

        /// <summary>
        /// When this is set and DoAFC_T_N reaches the end of a sweep, AutoShot is called twice: the
        /// first call stops the sweep and the second starts a new one into the next series. A sweep
        /// that ends in ReceiveMsg stops without restarting.
        /// </summary>
        private bool _cbGraph_Scan;
        public bool cbGraph_Scan
        {
            get { return _cbGraph_Scan; }
            set
            {
                _cbGraph_Scan = value;
                UpdateDataFrameworkElement(cb_Scan);
            }
        }

        /// <summary>
        /// True shows amplitudes in volts (or amperes), false shows them in dB.
        /// AddPointToGraphAFC_T_N converts each new point to dB only when this is false. Switching
        /// the unit clears the graphs through Axe_dB_V_Title, because stored points keep the unit
        /// they were added in.
        /// </summary>
        private bool _cbGraph_DBV;
        public bool cbGraph_dB_V
        {
            get { return _cbGraph_DBV; }
            set
            { 
                _cbGraph_DBV = value; 
                UpdateDataFrameworkElement(cb_dB_V);
            }
        }

        private double _dС_cable;
        public double dС_cable
        {
            get { return _dС_cable; }
            set
            {
                _dС_cable = value;
                UpdateDataFrameworkElement(tbС_cable);
            }
        }

        /// <summary>
        /// Compensation option bound to cb_Kompensacia. In this code it is only saved and loaded
        /// with the graph file.
        /// </summary>
        private bool _cbKompensacia;
        public bool cbKompensacia
        {
            get { return _cbKompensacia; }
            set
            {
                _cbKompensacia = value;
                UpdateDataFrameworkElement(cb_Kompensacia);
            }
        }

        /// <summary>
        /// The four axis-window backing fields are static, so every AFC_T_N instance shares the
        /// same values, even though each instance refreshes its own minX, maxX, minY and maxY
        /// boxes.
        /// </summary>
        private static double _dXmin;
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                UpdateDataFrameworkElement(minX);
            }
        }

        private static double _dXmax;
        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                UpdateDataFrameworkElement(maxX);
            }
        }

        private static double _dYmin;
        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                UpdateDataFrameworkElement(minY);
            }
        }

        private static double _dYmax;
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
        /// When any of cbXmin, cbXmax, cbYmin or cbYmax is set, the refresh paths apply the
        /// matching dXmin…dYmax as fixed axis limits (Axes[0] is Y, Axes[1] is X). With none set,
        /// the axes autoscale through ResetAllAxes.
        /// </summary>
        private bool _cbXmin;
        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                UpdateDataFrameworkElement(cb_minX);
            }
        }

        private bool _cbXmax;
        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                UpdateDataFrameworkElement(cb_maxX);
            }
        }

        private bool _cbYmin;
        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                UpdateDataFrameworkElement(cb_minY);
            }
        }

        private bool _cbYmax;
        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                UpdateDataFrameworkElement(cb_maxY);
            }
        }

        /// <summary>
        /// True while a Start_Stop session runs. While it is set, ReceiveMsg ignores read requests
        /// and amplitude replies for the sweep, and onRin and onRout send their changes to the
        /// devices.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// True while an AutoShot sweep runs. AutoShot flips it and sets the enabled state of most
        /// buttons from it.
        /// </summary>
        private volatile bool boStart_StopAFC_T_N;
        /// <summary>
        /// Counters for generator sends, replies taken and read requests. AutoShot resets them when
        /// a sweep starts.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Set when a read request has been sent. The next amplitude reply counts as a sweep sample
        /// only while this is true, and ReceiveMsg clears it at once so that one reply is used per
        /// request.
        /// </summary>
        private volatile bool boAFC_T_NReadyRead_Ampl;
        /// <summary>
        /// Set when the generator may receive its next frequency. ReceiveMsg and DoAFC_T_N raise it
        /// before stepping, and the 100000 handler lowers it when it sends.
        /// </summary>
        private volatile bool boAFC_T_NReadySend_Gen;
        private Thread ThreadAFC_T_N;
        /// <summary>
        /// Ends the DoAFC_T_N loop and blocks amplitude handling in ReceiveMsg.
        /// </summary>
        private volatile bool boStopAFC_T_N;
        /// <summary>
        /// Set only after AutoShot has finished configuring the devices. Until then DoAFC_T_N keeps
        /// resetting its timer instead of timing the step.
        /// </summary>
        private volatile bool boStartAFC_T_N;
        private double dStep;
        private DateTime startTime_;
        /// <summary>
        /// True while a graph file is being applied. While it is set, Axe_dB_V_Title does not clear
        /// the graphs.
        /// </summary>
        private bool boLoad;
        /// <summary>
        /// When true, ReceiveMsg discards the next amplitude reply and sends the same frequency
        /// again.
        /// </summary>
        private bool boFirst;
        /// <summary>
        /// True from sweep start until DoAFC_T_N sends the first frequency. Read requests are
        /// ignored while it is set.
        /// </summary>
        private bool boFirstPoint;
        /// <summary>
        /// Toggle state of the correlation run in OnCalcGraph.
        /// </summary>
        private bool boCalc;
        private Thread ThreadAFC_T_N_Calc;
        /// <summary>
        /// Polled by CalcCCF to end its loops early.
        /// </summary>
        private volatile bool boStopCalc;

        /// <summary>
        /// Sets defaults, builds the UI and subscribes to the mediator. If Constants.AFC_T_Enable
        /// is false, or proc.iTypeStartProg is neither 2 nor 9, it returns before
        /// InitializeComponent: the named controls stay null and no subscription is made. The
        /// counters, bo3db and Ci are set in every case.
        /// </summary>
        public AFC_T_N(GroupMediator Mediator = null)
        {
            startTime_GetRMS_Tek = DateTime.Now;
            startTime_GetRMS = DateTime.Now;
            bNumberActiveGraph = 1;
            countBase = 65536;
            countMaxEl_1 = 2097152;
            countMaxEl_2 = 4194304;
            iCount20 = 3 * 16;
            bo3db = true;
            Ci = CultureInfo.InvariantCulture;
            
            if (!Constants.AFC_T_Enable)
                return;

            if (proc.iTypeStartProg != 2 && proc.iTypeStartProg != 9)
                return;

            RTR = 61;

            iCheckPribor = 4;// Работа на выносном приборе с реверсом
            vErr = vErr1 = vErr2 = vErr3 = vErr4 = vErr5 = vErr6 = vErr7 = vErr8 = vErr9 = Visibility.Collapsed;
            // Setting iPredelU here runs onPredelU, which returns at once because winAFC_T_N does
            // not exist yet.
            iPredelU = 2;
            cbGraph_Scan = false;
            cb3Graph = true;
            cbGraph_dB_V = false;
            cbKompensacia = false;
            // double.MinValue marks "no band found" in the four band fields.
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
            dС_cable = 200;
            dR1 = 75;
            dR2 = 75;
            dF1 = Constants.MIN_FREQ_GEN_1;
            dF2 = Constants.MAX_FREQ_GEN_1;
            dF = 100;// шаг частоты
            dU = 0.50;
            iTizm = 0;
            iRin = 0;
            iRout = 0;

            // This second group of assignments overrides the first. The defaults in effect are
            // therefore dU = 1, iRin = 1 and dTizm = 48, with the other values the same as before.
            dF1 = Constants.MIN_FREQ_GEN_1;
            dF2 = Constants.MAX_FREQ_GEN_1;
            dF = 100;// шаг частоты
            dU = 1;
            iTizm = 0;
            iRin = 1;
            dTizm = 48;

            // The 100000/110000 X window is replaced at once, leaving 0–512 on X and 0–1 on Y.
            // These limits matter only when their cbXmin… boxes are ticked.
            dXmin = 100000;
            dXmax = 110000;
            dXmin = 0;
            dXmax = 512;
            dYmin = 0;
            dYmax = 1;
            // dTpause is the amplitude of the first tone in DoCalcSin. _dA2, _dF1, _dF2 and _dFc
            // are the second tone's amplitude, the two tone frequencies and the centre frequency
            // that DoCalcFFT uses.
            dTpause = 15;
            _dA2= 20.0;
            _dF1 = 100000.0;
            _dF2 = 105000.0;
            _dFc = 100000.0;

            // The controls exist only after this call, so the Param values and SetTitleActiveGraph
            // come after it.
            InitializeComponent();

            // Sample correlation texts, shown until ClearParam replaces them in winAFC_T_N_Loaded.
            // They use a comma as the decimal separator.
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

            // The view model supplies the PlotModel that winAFC_T_N_Loaded attaches to
            // oxypGraphAFC_T_N, and it raises the PolosasChanged and AnnotationChanged events.
            DataContext = new ViewModel_AFC_T();
            // sample_rate is in thousands of samples per second; DoCalcSin divides by sample_rate
            // × 1000.
            sample_rate = 2500;
            mediator = Mediator;
            // ReceiveMsg is registered with the mediator only when one was passed in.
            if (mediator != null)
            {
                mediator.SignOnMsg(ReceiveMsg);
            }
            SetTitleActiveGraph(1, "");
        }

        private DateTime startTime_GetRMS_Tek;
        private DateTime startTime_GetRMS;
        /// <summary>
        /// 1-based number of the series that receives sweep points. AutoShot moves it on for each
        /// new sweep.
        /// </summary>
        private byte bNumberActiveGraph;
        /// <summary>
        /// Array sizes for DoCalcSin: countBase is 65536, countMaxEl_1 is 2^21 and countMaxEl_2 is
        /// 2^22 elements. Each is passed through proc.Make2inX before use.
        /// </summary>
        int countBase;
        int countMaxEl_1;
        int countMaxEl_2;
        int iCount20;
        /// <summary>
        /// Invariant culture, so numbers in graph files use a dot as the decimal separator whatever
        /// the system locale is.
        /// </summary>
        private readonly CultureInfo Ci;

        /// <summary>
        /// Copies the view model's dddd value into dFpolosa when PolosasChanged fires and the plot
        /// exists.
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {
            ViewModel_AFC_T model = (ViewModel_AFC_T)DataContext;
            if (oxypGraphAFC_T_N != null)
            {
                dFpolosa = model.dddd;
            }
        }

        /// <summary>
        /// Finds where the active curve crosses the horizontal marker (Annotations[0]) and derives
        /// the band edges, width and centre from the first and last crossing. It runs on the view
        /// model's AnnotationChanged event, after a file load and from _3dB_Click. Any exception
        /// leaves the previous band values in place.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null && oxypGraphAFC_T_N.Model.Series.Count > 0)
            {
                try
                {
                    int jj;
                    // Picks the first series that has points and a non-empty title; if none
                    // qualifies, LS ends up as the last series. After SetTitleActiveGraph has
                    // titled every series, this reduces to the first series with points.
                    OxyPlot.Series.LineSeries LS = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[0]);
                    for (jj = 0; jj < oxypGraphAFC_T_N.Model.Series.Count; jj++)
                    {
                        LS = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[jj]);
                        if (LS.Points.Count > 0 && LS.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    if (LS.Points.Count > 0 && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                    {
                        // Segments join consecutive points in data units (X is frequency, Y is
                        // amplitude), even though the ScreenPoint type is used.
                        ScreenPoint A = new ScreenPoint(LS.Points[0].X, LS.Points[0].Y);
                        if (oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
                        {
                            // The marker is treated as a horizontal segment at its Y value,
                            // spanning the visible X range of Axes[1].
                            ScreenPoint LHor = new ScreenPoint(oxypGraphAFC_T_N.Model.Axes[1].ActualMinimum, ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y);
                            ScreenPoint RHor = new ScreenPoint(oxypGraphAFC_T_N.Model.Axes[1].ActualMaximum, ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y);

                            List<ScreenPoint> LSC = new List<ScreenPoint>();
                            // Each consecutive pair A–B is tested against that segment with
                            // proc.Crossing, and crossings are collected in curve order.
                            for (int i = 1; i < LS.Points.Count; i++)
                            {
                                ScreenPoint B = new ScreenPoint(LS.Points[i].X, LS.Points[i].Y);
                                ScreenPoint ptRes;
                                if (proc.Crossing(A, B, LHor, RHor, out ptRes))
                                {
                                    LSC.Add(ptRes);
                                }
                                A = B;
                            }
                            // Example: crossings at 1000 Hz and 5000 Hz give Left 1000, Right
                            // 5000, width 4000 and centre 1000 + 4000 / 2 = 3000. Crossings
                            // between the first and last are ignored.
                            if (LSC.Count > 1)
                            {
                                dFpolosa_Left = LSC[0].X;
                                dFpolosa_Right = LSC[LSC.Count - 1].X;
                                dFpolosa = LSC[LSC.Count - 1].X - LSC[0].X;
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                            }
                            else
                            {
                                // With zero or one crossing there is no band, and all four fields
                                // return to double.MinValue.
                                dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
                            }
                        }
                    }
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Logs the marker's label while it is dragged and marks the mouse event as handled.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if (oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
            {
                Console.WriteLine("Позиция Y =  " + oxypGraphAFC_T_N.Model.Annotations[0].Text);
            }            
            e.Handled = true;
        }

        /// <summary>
        /// Handles device messages for the sweep. Messages 111/171 with command 77 send a read
        /// request. Messages 121/180 with command 35 carry the amplitude, which is corrected,
        /// optionally range-checked and plotted. Message 100000 with command 24 steps the
        /// generator. Most accepted replies call back into the 100000 branch, so the sweep advances
        /// one frequency per pair of replies without an explicit loop.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // Returns before the base class sees the message when the feature is off.
            if (!Constants.AFC_T_Enable)
                return;

            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // The base handler runs for every program type; only the sweep logic below is limited
            // to types 2 and 9.
            if (proc.iTypeStartProg != 2 && proc.iTypeStartProg != 9)
                return;

            // TypeCode.Empty stands for a null parameter, so the type tests below need no separate
            // null checks.
            TypeCode vtypeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode vtypeCode2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode vtypeCode3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                // A read request is sent only while the window is visible, no Start_Stop session
                // runs and the first frequency has been set. Input codes up to 3 use message 80;
                // code 4 uses message 20.
                case 111:
                case 171:
                    if (command == 77)
                    {
                        if (IsVisible && !boStart_Stop && !boFirstPoint)
                        {
                            if (iCheckPribor <= 3)
                                SendMsg(80, 45);
                            else
                                SendMsg(20, 45);
                            // Arming the flag makes the matching amplitude reply count as a sweep
                            // sample.
                            ui32_MultSendGet++;
                            boAFC_T_NReadyRead_Ampl = true;
                        }
                    }
                    break;
                case 121:
                case 180:
                    // Sentinel kept when oParam1 is null or is neither UInt64 nor Double.
                    double dU_ = -101234.0;
                    if (command == 35 && IsVisible && !boStart_Stop && !boStopAFC_T_N)
                    {
                        if (oParam1 != null)
                        {
                            if (vtypeCode1 == TypeCode.UInt64)
                            {
                                ulong u64Avg = (ulong)oParam1;
                                // A UInt64 payload is turned into an RMS value as sqrt(value /
                                // divider). Message 121 uses DIV_RMS_ADC1 and message 180 uses
                                // DIV_RMS_ADC2. Example: a payload of four times the divider gives
                                // 2.
                                dU_ = Math.Sqrt(u64Avg / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }
                            if (vtypeCode1 == TypeCode.Double)
                            {
                                dU_ = (double)oParam1;
                            }
                        }
                        
                        // The display is updated for every such reply, armed or not. Invoke blocks
                        // until the UI thread has written the value.
                        Dispatcher.Invoke((Action)(() =>
                        {
                            dAtek = dU_;
                        }));

                        // Only an armed reply goes further. Because the flag is cleared first, a
                        // second reply to the same request is shown but not plotted.
                        if (boAFC_T_NReadyRead_Ampl)
                        {
                            // dFtek is copied first so the point is plotted at the frequency the
                            // reading belongs to, even if dFtek changes meanwhile.
                            double dF_ = dFtek;
                            boAFC_T_NReadyRead_Ampl = false;
                            ui32_MultGet++;
                            // ui32_MultGet was just incremented, so this branch runs unless the
                            // counter has wrapped to zero. In that case the else branch resends
                            // the frequency without plotting.
                            if (ui32_MultGet >= 1)
                            {
                                // The first reply at a frequency is discarded. boFirst is cleared
                                // and message 100000 is re-entered with delay 0.0. Since 0.0 is
                                // not above 0.5, CalcNextFreq is skipped and the same dFtek is
                                // sent again.
                                if (boFirst)
                                {
                                    boAFC_T_NReadySend_Gen = true;
                                    ReceiveMsg(100000, 24, 0.0);
                                    boFirst = false;
                                    return;
                                }
                                // The cable correction applies only when all of these hold: input
                                // code 4, a reply from message 121, output and input indices 0 or
                                // 1, a cable chosen, and generator 1 reported on in regime 0.
                                if (iCheckPribor == 4 && message == 121)
                                {
                                    if (iRout == 0 || iRout == 1)
                                    {
                                        if (iRin == 0 || iRin == 1)
                                        {
                                            // prm may be null and is checked before its fields are
                                            // read.
                                            RetomHF64_Parameters prm = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            if (iCk != 0 && prm != null && prm.Gen1.ParamGen.bRegim == 0 && prm.Gen1.ParamGen.bOn.Value)
                                            {
                                                double cc = 200;
                                                switch (iCk)
                                                {
                                                    case 1: cc = 144; break;
                                                    case 2: cc = 288; break;
                                                    case 3: cc = 152; break;
                                                    default: break;
                                                }
                                                dU_ = proc.Correct_C_Cable(dF_, dU_, cc, iRout + 1, iRin, 63);
                                            }
                                        }
                                    }
                                }
                                // Automatic range: the current range byte is read from ADC2 (codes
                                // up to 3) or ADC1 (code 4), defaulting to 2.
                                // CorrectParam.CalcPredelAutoT may then change it based on this
                                // reading.
                                if (iPredelU == 0)
                                {
                                    Byte o_Predel = 2;
                                    long onTizm = 20;
                                    RetomHF64_Parameters group0 = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                    if (iCheckPribor <= 3)
                                    {
                                        onTizm = 80;
                                        if (group0 != null && group0.ADC2.ParamADC.bPredel.HasValue)
                                            o_Predel = group0.ADC2.ParamADC.bPredel.Value;
                                    }
                                    else if (iCheckPribor == 4)
                                    {
                                        onTizm = 20;
                                        if (group0 != null && group0.ADC1.ParamADC.bPredel.HasValue)
                                            o_Predel = group0.ADC1.ParamADC.bPredel.Value;
                                    }

                                    // A true result means the range was changed. The new range and
                                    // the block count are sent, the thread sleeps 1 s, boFirst is
                                    // set so the next reply is discarded, and a new reading is
                                    // requested. The current reading is not plotted.
                                    if (CorrectParam.CalcPredelAutoT(onTizm, dU_, ref o_Predel, iCheckPribor, drv))
                                    {
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            // Range byte 2 is shown as HI, 3 as MID and anything
                                            // else as LO.
                                            SendMsg(10001, 1, string.Format("Смена предела на {0}", o_Predel == 2 ? "HI" : o_Predel == 3 ? "MID" : "LO"));
                                        }));
                                        if (iCheckPribor <= 3)
                                        {
                                            SendMsg(80, 1, iCheckPribor, o_Predel, (Pribor_ADC2_AC_DC)0);
                                            uint u32BlockNumber = GetCountBlock();
                                            SendMsg(80, 56, u32BlockNumber);
                                            proc.ThreadSleep(1000);
                                        }
                                        else if (iCheckPribor == 4)
                                        {
                                            SendMsg(20, 15, o_Predel);
                                            uint u32BlockNumber = GetCountBlock();
                                            SendMsg(20, 56, u32BlockNumber);
                                            proc.ThreadSleep(1000);
                                        }
                                        boFirst = true;
                                        // Re-entering with 111/77 requests a new reading straight
                                        // away.
                                        ReceiveMsg(111, 77);
                                        return;
                                    }
                                }
                                // A point is plotted only when dF_ is at least dF1 − 1. For
                                // example, with dF1 = 100 a reading at 99.5 Hz is kept and one at
                                // 98 Hz is dropped.
                                if (dF_ >= dF1 - 1)
                                {// выводим на график только не минимальную частоту
                                    Dispatcher.Invoke((Action)(() =>
                                    {
                                        // AddPointToGraphAFC_T_N converts the reading to dB when
                                        // the graph is in dB mode.
                                        AddPointToGraphAFC_T_N(bNumberActiveGraph, dF_, dU_);
                                        string stq = string.Format("на график {0}-{1}", dF_, dU_);
                                        SendMsg(10001, 1, stq);
                                    }));

                                    Dispatcher.Invoke((Action)(() =>
                                    {
                                        startTime_GetRMS_Tek = DateTime.Now;
                                        if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                                        {
                                            // NaN clears any fixed limits, so that either
                                            // ResetAllAxes or the limits chosen below decide the
                                            // view.
                                            oxypGraphAFC_T_N.Model.Axes[0].Maximum = double.NaN;
                                            oxypGraphAFC_T_N.Model.Axes[0].Minimum = double.NaN;
                                            oxypGraphAFC_T_N.Model.Axes[1].Maximum = double.NaN;
                                            oxypGraphAFC_T_N.Model.Axes[1].Minimum = double.NaN;
                                        }

                                        // With no limit box ticked the axes autoscale. Otherwise
                                        // only the ticked limits are fixed and the rest stay NaN,
                                        // that is, automatic.
                                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                        {
                                            oxypGraphAFC_T_N.ResetAllAxes();
                                        }
                                        else
                                        {
                                            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                                            {
                                                if (cbYmax) 
                                                    oxypGraphAFC_T_N.Model.Axes[0].Maximum = dYmax;
                                                if (cbYmin) 
                                                    oxypGraphAFC_T_N.Model.Axes[0].Minimum = dYmin;
                                                if (cbXmax) 
                                                    oxypGraphAFC_T_N.Model.Axes[1].Maximum = dXmax;
                                                if (cbXmin) 
                                                    oxypGraphAFC_T_N.Model.Axes[1].Minimum = dXmin;
                                            }
                                        }
                                        oxypGraphAFC_T_N.RefreshPlot(true);
                                    }));
                                }
                                // boFirst had to be false to reach this point, so it becomes true
                                // and the next reply at the new frequency is dropped. Trace: reply
                                // 1 is dropped and the frequency resent, reply 2 is plotted and
                                // the frequency advanced, reply 3 is dropped, and so on.
                                boFirst = !boFirst;
                            }
                            else
                            { // первую точку перетираем
                                // Reached only after a counter wrap. It resends the current
                                // frequency without plotting.
                                boAFC_T_NReadySend_Gen = true;
                                ReceiveMsg(100000, 24, 0.0);
                                return;
                            }
                            // The 100000 branch is called without a delay argument. The delay then
                            // defaults to 1000, so dFtek advances.
                            boAFC_T_NReadySend_Gen = true;
                            Dispatcher.Invoke((Action)(() =>
                            {
                                ReceiveMsg(100000, 24);
                            }));
                        }
                    }
                    break;
                // Generator step. A Double in oParam1 is a delay used only for the > 0.5 test: 0.0
                // resends the current frequency, and any larger value (or no argument) advances
                // it.
                case 100000:
                    if (command == 24)
                    {
                        Dispatcher.Invoke((Action)(() =>
                        {
                            double dDelay = 1000;
                            if (vtypeCode1 == TypeCode.Double)
                            {
                                dDelay = (double)oParam1;
                            }
                            boAFC_T_NReadySend_Gen = false;
                            if (dDelay > 0.5)
                            {
                                dFtek = CalcNextFreq(dFtek);
                            }

                            // Passing dF2 ends the sweep. During a sweep, AutoShot's toggle takes
                            // its stop branch, and the stop flag ends DoAFC_T_N.
                            if (dFtek > dF2)
                            {// закончить расчёт по достижению верхней частоты
                                AutoShot(null, null);
                                boStopAFC_T_N = true;
                                return;
                            }
                            ui32_GenSend++;
                            // DoAFC_T_N measures its timeout from startTime_, so every send
                            // restarts the watchdog.
                            startTime_ = DateTime.Now;// запоминаем время посылки послед уст частоты
                            // Sends dFtek and dU on through Out_U_F1_Out1, on the UI thread.
                            Out_U_F1_Out1(dFtek, dU, 0);
                        }));
                    }
                    break;
                default:
                    break;
            }
        }

        protected bool Speed { get { return _speed; } set { _speed = value; } }
        private bool _speed;

        #region графика
        /// <summary>
        /// Adds a raw point to the first series with no unit conversion. Returns 0 on success and
        /// -1 when that series does not exist.
        /// </summary>
        public int AddPointToGraphAFC_T_N(double X, double Y)// добавить точки в график
        {          
            if (AssertGraphAFC_T_N(0))
            {
                ((OxyPlot.Series.LineSeries)oxypGraphAFC_T_N.Model.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        public int AddNextPointToGraphAFC_T_N(double Y)// добавить выборку полученных данных в графику
        {
            if (AssertGraphAFC_T_N(0))
            {
                double X =((OxyPlot.Series.LineSeries)oxypGraphAFC_T_N.Model.Series[0]).Points.Count;
                ((OxyPlot.Series.LineSeries)oxypGraphAFC_T_N.Model.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// iNumGraph is 1-based. An out-of-range number leaves the graph untouched and returns -1.
        /// </summary>
        public int ClearPointsGraphAFC_T_N(int iNumGraph) // удаление точек графика
        {
            if (AssertGraphAFC_T_N(iNumGraph - 1))
            {
                ((OxyPlot.Series.LineSeries)oxypGraphAFC_T_N.Model.Series[iNumGraph - 1]).Points.Clear();
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Titles every series with its 1-based number ('1', '2', '3'). iNumGraph is only
        /// range-checked; a failed check returns -1 and leaves the titles unchanged. OnAnnotation
        /// and _3dB_Click search for titled series.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "") // задать заголовок активному графику
        {
            if (AssertGraphAFC_T_N(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                {
                    stTitle = "текущий";
                }
                if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null)
                {
                    for (int i = 0; i < oxypGraphAFC_T_N.Model.Series.Count; ++i)
                    {
                        if (AssertGraphAFC_T_N(i))
                        {
                            ((OxyPlot.Series.LineSeries)oxypGraphAFC_T_N.Model.Series[i]).Title = (i + 1).ToString();
                        }
                    }
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Clears each series in turn by its 1-based number, and always returns 0.
        /// </summary>
        public int ClearPointsAllGraphAFC_T_N() // удаление всех графиков
        {
            if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null)
            {
                for (int i = 0; i < oxypGraphAFC_T_N.Model.Series.Count; ++i)
                {
                    ClearPointsGraphAFC_T_N(i + 1);
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds a point to series iNumGraph (1-based). In dB mode (cbGraph_dB_V false), A is first
        /// converted with proc.ConvertVTodB mode 6 using dR1, dU and dR2, and during a sweep the
        /// result is shown in dAtek_dB. LoadXmlFileGraph adds file points through this method, and
        /// SaveXmlFileGraph writes dB-mode points after mode 106. _3dB_Click wraps its 3-unit
        /// offset in the same 6/106 pair.
        /// </summary>
        public int AddPointToGraphAFC_T_N(int iNumGraph, double F, double A) // с проверкой добавление точки в график
        {
            if (AssertGraphAFC_T_N(iNumGraph - 1))
            {
                if (!cbGraph_dB_V)
                {
                    A = proc.ConvertVTodB(A, 6, dR1, dU, dR2);
                    if (boStart_StopAFC_T_N)
                        dAtek_dB = A;
                }
                else
                {
                    if (boStart_StopAFC_T_N)
                        dAtek_dB = double.MinValue;
                }

                ((OxyPlot.Series.LineSeries)oxypGraphAFC_T_N.Model.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// True when the plot, its model and its series list exist, and iSeries is a valid 0-based
        /// index holding a non-null series. The add, clear and title helpers call it before
        /// casting.
        /// </summary>
        public bool AssertGraphAFC_T_N(int iSeries)// проверка для точек графиков
        {
            return oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null &&
                        iSeries >= 0 && oxypGraphAFC_T_N.Model.Series.Count > iSeries && oxypGraphAFC_T_N.Model.Series[iSeries] != null;
        }

        #endregion графика

        /// <summary>
        /// Static test-signal settings shared by every instance: tone frequencies _dF1 and _dF2,
        /// second-tone amplitude _dA2, centre frequency _dFc and sample_rate. DoCalcSin copies them
        /// once when it starts.
        /// </summary>
        public static double _dF1 { get; set; }
        public static double _dA2 { get; set; }
        public static double _dF2 { get; set; }
        public static double _dFc { get; set; }
        public static double sample_rate { get; set; }

        #region генерим синус
        /// <summary>
        /// Test signal filled by DoCalcSin and read by DoCalcFFT. It is null until the first sine
        /// run.
        /// </summary>
        private double[] arr2;

        private Thread ThreadCalcSin = null;
        private volatile bool boStopCalcSin = false;

        private Thread ThreadCalcFFT = null;
        private volatile bool boStopCalcFFT = false;

        /// <summary>
        /// Static toggle states of the sine and FFT buttons, flipped by CalcSin and CalcFFT.
        /// </summary>
        public static bool boCalcSin = false;
        public static bool boCalcFFT = false;

        /// <summary>
        /// Worker-thread body started by CalcSin. It fills arr2 with two sine tones plus noise and
        /// reports progress. If it was not stopped, it calls CalcSin at the end to return the
        /// button to its idle state.
        /// </summary>
        public void DoCalcSin()// создание массива c синусом
        {
            // The sizes go through proc.Make2inX before the arrays are allocated; arr2 gets
            // countMaxEl_2 elements.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);

            double[] arr1 = new double[countBase];
            arr2 = new double[countMaxEl_2];
            // The static settings are copied into locals once, so changes made during the run do
            // not affect it.
            double dTypause = dTpause;
            double dA2 = _dA2;
            double dF1 = _dF1;
            double dF2 = _dF2;
            double dFc = _dFc;

            Random rnd = new Random();
            string st = "Начинаем заполнять массив синусом";
            string st2 = st;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, st2);
            }));

            DateTime dtStart = DateTime.Now;
            string stmp = null;
            st = null;
            bool boFlash = false;
            for (int i = 0; i < countMaxEl_2; i++)
            {
                if (boStopCalcSin)
                {
                    break;
                }

                // Noise term: a random sign times a value in [0, 0.1), so each sample moves by
                // less than 0.1 either way.
                double d1 = (rnd.NextDouble() > 0.5 ? 1 : -1) * (rnd.NextDouble() / 10.0);
                if (boFlash) proc.ThreadSleep(1);
                TimeSpan ts;
                ts = DateTime.Now - dtStart;

                // Sample i lies at time i / (sample_rate × 1000) s. Example with sample_rate 2500
                // and _dF1 = 100000: sample 25 is at 10 µs, where the first tone's phase is 2π ×
                // 100000 × 1e-5 = 2π.
                arr2[i] = (double)(dTypause * Math.Sin((double)(2 * Math.PI * dF1 * (i / (sample_rate * 1.0E3))))
                                + (double)(dA2 * Math.Sin((double)(2 * Math.PI * dF2 * (i / (sample_rate * 1.0E3))))) + d1);

                // Progress is reported at 25, 50 and 75 percent. st is set only at those indices
                // and cleared after it has been posted.
                if(i== countMaxEl_2/4)
                {
                    st = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                }
                if (i == countMaxEl_2 / 2)
                {
                    st = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                }
                if (i == countMaxEl_2 /4 * 3)
                {
                    st = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);
                }

                if (st != null)
                {
                    stmp = st;
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, stmp);
                    }));
                    st = null;
                }
            }
            // The closing message tells a stop request apart from a completed fill.
            if (boStopCalcSin)
            {
                st = "Прервали расчёт";
            }
            else
            {
                TimeSpan ts;
                ts = DateTime.Now - dtStart;
                st = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, st);
            }));

            // CalcSin flips boCalcSin back to false here, so the button label and the indicator
            // show the idle state again.
            if (!boStopCalcSin)
            {
                CalcSin();
            }
        }

        /// <summary>
        /// Toggle for the sine worker. Starting resets boStopCalcSin and runs DoCalcSin on a new
        /// thread. Stopping sets boStopCalcSin, which DoCalcSin checks at each sample, and waits up
        /// to 100 ms.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = !boCalcSin;

            Dispatcher.Invoke((Action)(() =>
            {
                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));
            if (boCalcSin)
            {
                ClearPointsGraphAFC_T_N(0);
                boStopCalcSin = false;
                ThreadCalcSin = new Thread(new ThreadStart(DoCalcSin));
                ThreadCalcSin.Start();
            }
            else
            {
                boStopCalcSin = true;
                if (ThreadCalcSin != null) ThreadCalcSin.Join(100);
            }
        }

        /// <summary>
        /// Worker-thread body started by CalcFFT. It cuts arr2 into 65536-sample blocks and moves a
        /// band of FFT bins around _dFc down to the bottom of each spectrum. It then transforms
        /// each block back, decimates the joined result and runs a final FFT, posting timing
        /// messages throughout. If not stopped, it calls CalcFFT to return the button to idle.
        /// </summary>
        public void DoCalcFFT()
        {
            string st = "Начинаем расчитывать FFT";
            string st2 = st;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, st2);
            }));
            DateTime dtStart = DateTime.Now;
            DateTime dtStart2 = dtStart;
            DateTime dtStart3 = dtStart2;
            TimeSpan ts = DateTime.Now - dtStart2;

            int BlockFFT = 65536;

            // With no test signal yet, the run ends at once and CalcFFT resets the toggle.
            if (arr2 == null)
            {
                if (!boStopCalcFFT)
                {
                    CalcFFT();
                }
                return;
            }
            int l = arr2.Length;
            
            // l2 above l means proc.Make2inX changes arr2's length. Processing then stops with an
            // error message.
            int l2 = proc.Make2inX(l);
            if (l2 > l)
            {
                st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", l2, l);
                string st3 = st;

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SendMsg(10001, 1, st3);
                }));
            }
            else
            {
                st = string.Format("Пришло {0} выборок для обработки", l);
                string st3 = st;

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SendMsg(10001, 1, st3);
                }));
                if (!boStopCalcFFT)
                {
                    st = string.Format("Начинаем обработку");

                    string stmp = st;

                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, stmp);
                    }));

                    Proc.Complex[] Res = new Proc.Complex[arr2.Length];
                    // Example: with arr2 at 2^22 samples there are 4194304 / 65536 = 64 blocks. A
                    // remainder shorter than one block is not processed.
                    int Blocks = l / BlockFFT;
                    // Bin range kept from each block. With _dFc = 100000 and sample_rate 2500,
                    // nStart = (int)(65536 × 83616 / 2500000) = 2191 and nStop = (int)(65536 ×
                    // 116384 / 2500000) = 3050, a span of ±16384 Hz around the centre. nMax only
                    // appears in a status message.
                    int nStart = (int)(BlockFFT * ((_dFc - BlockFFT / 4.0) / (sample_rate * 1000.0)));
                    int nMax = (int)(BlockFFT * (_dFc / sample_rate));
                    int nStop = (int)(BlockFFT * ((_dFc + BlockFFT / 4.0) / (sample_rate * 1000.0)));


                    for (int j = 0; j < Blocks; j++)
                    {
                        dtStart2 = DateTime.Now;
                        if (boStopCalcFFT)
                        {
                            break;
                        }
                        st = string.Format("Цикл {0} из {1}", j + 1, Blocks);

                        string stm = st;

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SendMsg(10001, 1, stm);
                        }));

                        double[] ArrPart = new double[BlockFFT];
                        Proc.Complex[] ArrPartPere = new Proc.Complex[BlockFFT];
                        // A failed copy is ignored, so that block is transformed as all zeros and
                        // processing goes on.
                        try
                        {
                            Array.Copy(arr2, j * BlockFFT, ArrPart, 0, BlockFFT);
                        }
                        catch (ArgumentNullException eq1)
                        {
                        }
                        catch (RankException eq2)
                        {
                        }
                        catch (ArrayTypeMismatchException eq3)
                        {
                        }
                        catch (InvalidCastException eq4)
                        {
                        }
                        catch (ArgumentOutOfRangeException eq6)
                        {
                        }
                        catch (ArgumentException eq7)
                        {
                        }
                        if (boStopCalcFFT)
                        {
                            break;
                        }
                        dtStart3 = DateTime.Now;
                        // Forward transform of one block by Proc.Fourier.FFT.
                        Proc.Complex[] TmpRes = Proc.Fourier.FFT(ArrPart);
                        st = string.Format("Сделали {0} точечное БПФ за {1} сек", BlockFFT, ts.TotalSeconds);

                        string sttmp = st;

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SendMsg(10001, 1, sttmp);
                        }));

                        if (boStopCalcFFT)
                        {
                            break;
                        }
                        Proc.Complex[] TmpRes2 = new Proc.Complex[TmpRes.Length];
                        st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", nStart, nMax, nStop);

                        string sttmp2 = st;

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SendMsg(10001, 1, sttmp2);
                        }));

                        // Bins nStart … nStop − 1 are copied so they start at bin 1 of an
                        // otherwise zero spectrum. In the example, 859 bins land at indices 1 …
                        // 859.
                        Array.Copy(TmpRes, nStart, TmpRes2, 1, nStop - nStart);

                        dtStart3 = DateTime.Now;
                        Proc.Complex[] ArrPart_Per = Proc.Fourier.IFFT(TmpRes2);
                        if (boStopCalcFFT)
                        {
                            break;
                        }

                        // Each inverse-transformed value is divided by the block length.
                        for (int k = 0; k < ArrPart_Per.Length; k++)
                        {
                            if (boStopCalcFFT)
                            {
                                break;
                            }
                            ArrPart_Per[k].Re = ArrPart_Per[k].Re / ArrPart_Per.Length;
                            ArrPart_Per[k].Im = ArrPart_Per[k].Im / ArrPart_Per.Length;
                        }
                        if (boStopCalcFFT)
                        {
                            break;
                        }

                        ts = DateTime.Now - dtStart3;

                        st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", BlockFFT, ts.TotalSeconds);

                        string sttmp3 = st;

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SendMsg(10001, 1, sttmp3);
                        }));
                        try
                        {
                            // Block j is written to Res at offset j × 65536, so Res holds the
                            // processed blocks end to end. A failed copy is ignored.
                            ArrPart_Per.CopyTo(Res, j * BlockFFT);
                            if (boStopCalcFFT)
                            {
                                break;
                            }
                        }
                        catch (ArgumentNullException eq1)
                        {
                        }
                        catch (ArgumentOutOfRangeException eq5)
                        {
                        }
                        catch (ArgumentException eq6)
                        {
                        }
                        catch (ArrayTypeMismatchException eq7)
                        {
                        }
                        catch (RankException eq8)
                        {
                        }
                        catch (InvalidCastException eq9)
                        {
                        }

                        ts = DateTime.Now - dtStart2;

                        st = string.Format("Цикл {0} из {1} закончен за {2} mсек", j + 1, Blocks, ts.TotalMilliseconds);

                        string stmp2 = st;

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SendMsg(10001, 1, stmp2);
                        }));
                    }
                    // Decimation: every (Blocks / 4)-th value of Res goes into Pic, which has 4 ×
                    // 65536 entries. Example: 64 blocks give a step of 16, and 4194304 / 16 =
                    // 262144 values fill Pic exactly.
                    const int divider = 4;
                    Proc.Complex[] Pic = new Proc.Complex[BlockFFT * divider];
                    int ok = 0;
                    for (int jj = 0; jj < Res.Length; jj = jj + Blocks / divider)
                    {
                        Pic[ok] = Res[jj];
                        ok++;
                    }

                    if (!boStopCalcFFT)
                    {
                        st = "Проредили выборки, делаем БПФ полученого массива";

                        string stmp2 = st;

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SendMsg(10001, 1, stmp2);
                        }));

                        if (!boStopCalcFFT)
                        {
                            dtStart3 = DateTime.Now;
                            // Final FFT of the decimated signal. BlockScreen is half its length.
                            Proc.Complex[] Pic_Per = Proc.Fourier.FFT(Pic);
                            ts = DateTime.Now - dtStart2;

                            int BlockScreen = Pic.Length / 2;


                            st = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", BlockScreen, ts.TotalSeconds);

                            string stmp3 = st;

                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                SendMsg(10001, 1, stmp3);
                            }));

                            // F0 is the frequency offset of the band start. With the example
                            // values it is 2500000 × 2190 / 131072 ≈ 41770 Hz.
                            double F0 = (double)(sample_rate * 1000.0 * (nStart - 1) / BlockScreen);
                            dtStart3 = DateTime.Now;
                            double dem2 = -9999;
                            double dem1 = -9999;

                            for (int g = 0; g < Pic_Per.Length / 2; g++)
                            {
                                // Bin magnitude is computed as 2·|X|/N; bins below 0.005 are
                                // skipped.
                                double ddd = Pic_Per[g].Re * Pic_Per[g].Re + Pic_Per[g].Im * Pic_Per[g].Im;
                                double e1 = 2 * Math.Sqrt((ddd)) / (Pic_Per.Length);// корень из квадратов действительной и мнимой частей
                                if (e1 < 5E-3)
                                {
                                    continue;
                                }
                                // freq = sample_rate × 1000 × 2 / Blocks × g / N. With 64 blocks
                                // and N = 262144, each bin is 78125 / 262144 ≈ 0.298 Hz.
                                double freq = (double)(sample_rate / Blocks * 1000.0 * 2) * g / Pic_Per.Length;

                                // divider / 2 is integer division giving 2, so FF = 2 × (freq +
                                // F0).
                                double FF = (double)(divider / 2 * (freq + F0));

                                // Only bins within ±16384 Hz of _dFc count, and dem1 is set to
                                // each such FF in turn.
                                if (!(FF < (_dFc - 16 * 1024 * 1.0)) && !(FF > (_dFc + 16 * 1024 * 1.0)))
                                {
                                    if (dem2 < 0)
                                    {
                                        dem1 = FF;
                                    }
                                    if (FF > dem1)
                                    {
                                        dem1 = FF;
                                    }
                                }
                            }

                            ts = DateTime.Now - dtStart2;

                            st = string.Format("Запихнули в график данные БПФ за {0} сек", ts.TotalSeconds);

                            string stmp4 = st;

                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                SendMsg(10001, 1, stmp4);
                            }));
                        }
                    }
                }
            }
            ts = DateTime.Now - dtStart;
            st = string.Format("Расчет FFT закончен за {0} сек", ts.TotalSeconds);
            string st1 = st;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, st1);
            }));
            // On normal completion CalcFFT toggles the button back to idle.
            if (!boStopCalcFFT)
            {
                CalcFFT();
            }
        }

        /// <summary>
        /// The sine button only toggles CalcSin.
        /// </summary>
        private void btReCalcSin_Click(object sender, RoutedEventArgs e) // пересчитать синус
        {
            CalcSin();
        }

        /// <summary>
        /// Toggle for the FFT worker, in the same way as CalcSin. Starting runs DoCalcFFT on a new
        /// thread. Stopping sets boStopCalcFFT, which DoCalcFFT checks between steps, and waits up
        /// to 100 ms.
        /// </summary>
        private void CalcFFT()
        {
            boCalcFFT = !boCalcFFT;
            Dispatcher.Invoke((Action)(() =>
                {
                    btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
                    indFind_FFT.IsFlashed = boCalcFFT;
                }));
            if (boCalcFFT)
            {
                boStopCalcFFT = false;
                ThreadCalcFFT = new Thread(new ThreadStart(DoCalcFFT));
                ThreadCalcFFT.Start();
            }
            else
            {
                boStopCalcFFT = true;
                if (ThreadCalcFFT != null) ThreadCalcFFT.Join(100);
            }
        }

        private void btCalcFFT_Click(object sender, RoutedEventArgs e) // расчет FFT
        {
            CalcFFT();
        }
        #endregion


        /// <summary>
        /// Clears series 1, 2 or 3 for btnClear1–3, or every series for any other sender or null.
        /// It then autoscales and restarts the correlation.
        /// </summary>
        private void ___Clear_Graph(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            if (sender != null)
            {
                if (Object.Equals(sender, btnClear1))
                {
                    ClearPointsGraphAFC_T_N(1);
                }
                else if (Object.Equals(sender, btnClear2))
                {
                    ClearPointsGraphAFC_T_N(2);
                }
                else if (Object.Equals(sender, btnClear3))
                {
                    ClearPointsGraphAFC_T_N(3);
                }
                else
                {
                    ClearPointsAllGraphAFC_T_N();
                }
            }
            else
                ClearPointsAllGraphAFC_T_N();
            
            oxypGraphAFC_T_N.ResetAllAxes();
            oxypGraphAFC_T_N.RefreshPlot(false);
            // Forcing boCalc to false makes OnCalcGraph's toggle start a new correlation run over
            // the changed graphs.
            boCalc = false;
            OnCalcGraph(null, null);
        }

        /// <summary>
        /// Sets each axis except index 1 (frequency) to limits taken from its data through
        /// proc.SetMin_Graph and proc.SetMax_Graph, then resets the view.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            
            if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null)
            {
                for (int i = 0; i < oxypGraphAFC_T_N.Model.Axes.Count; ++i)
                {
                    // Index 1 is the frequency axis; it is left automatic.
                    if (i != 1)
                    {
                        oxypGraphAFC_T_N.Model.Axes[i].Minimum = proc.SetMin_Graph(oxypGraphAFC_T_N.Model.Axes[i].DataMinimum);
                        oxypGraphAFC_T_N.Model.Axes[i].Maximum = proc.SetMax_Graph(oxypGraphAFC_T_N.Model.Axes[i].DataMaximum);
                    }
                }
            }
            oxypGraphAFC_T_N.ResetAllAxes();
            oxypGraphAFC_T_N.RefreshPlot(false);
        }

        /// <summary>
        /// Starts or stops a manual measuring session with no frequency sweep. While boStart_Stop
        /// is true, ReceiveMsg ignores sweep replies, the Shot and AutoShot buttons are enabled and
        /// the 3 dB button is disabled. Stopping also ends a running sweep.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // boStart mirrors the session state; AutoShot writes it too.
            boStart = boStart_Stop;
            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    SendMsg(10001, 1, "АЧХ  передача длинны выборки");
                }));
                ClearPointsAllGraphAFC_T_N();
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {

                    SendMsg(10001, 1, string.Format("АЧХ транс СТАРТ {0}", DateTime.Now));
                }));
                // Zero calibration is offered only when mediator.boMakeZero is set. The question
                // is given No as its default. The wait box is given 10000 ms for input 4 or 30000
                // ms for inputs up to 3, and these are also the seconds shown in its text.
                if (mediator.boMakeZero && MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                {
                    long hmsg = 20;
                    uint blok = 10000;
                    if (iCheckPribor <= 3)
                    {
                        hmsg = 80;
                        blok = 30000;
                    }
                    else if (iCheckPribor == 4)
                    {
                        hmsg = 20;
                        blok = 10000;
                    }
                    SendMsg(hmsg, 55);
                    MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", blok / 1000.0), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, blok, true);
                }

                // Device setup here always goes to message 20, whatever the input code: command
                // 63, then 15 with the range (2 when automatic), 56 with the block count, 21 with
                // the input index, and finally 1, 60 and 901.
                SendMsg(20, 63, (uint)100);
                SendMsg(20, 15, iPredelU == 0 ? (byte)2 : iPredelU);
                SendMsg(20, 56, GetCountBlock());
                SendMsg(20, 21, (byte)iRin);
                SendMsg(20, 1);
                SendMsg(20, 60);
                SendMsg(20, 901);

                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";
                boStopAFC_T_N = true;
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    SendMsg(10001, 1, string.Format("АЧХ транс СТОП {0}", DateTime.Now));
                }));
                // If a sweep is running, it is ended through AutoShot and every worker thread is
                // stopped.
                if (boStartAFC_T_N)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }

                // Stop commands for the session: command 2 with this window, then 902.
                SendMsg(20, 2, this);
                SendMsg(20, 902);
            }
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Requests one data block through message 20 command 48. Clearing the read flag keeps the
        /// reply from being taken as a sweep sample.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, "АЧХ  запрос на данные однократно");
            }));
            boAFC_T_NReadyRead_Ampl = false;
            SendMsg(20, 48, (uint)1);
        }

        /// <summary>
        /// Maps iTizm to a block count and sets dTizm as a side effect: 0 → 4 blocks / 0.1, 1 → 8 /
        /// 0.2, 2 → 24 / 0.5, 3 → 48 / 1.0, 4 → 96 / 2.0.
        /// </summary>
        private uint GetCountBlock()
        {
            uint u32BlockNumber = 48;
            switch (iTizm)
            {
                case 0: u32BlockNumber = 4; dTizm = 0.1; break;
                case 1: u32BlockNumber = 8; dTizm = 0.2; break;
                case 2: u32BlockNumber = 24; dTizm = 0.5; break;
                case 3: dTizm = 1.0; u32BlockNumber = 48; break;
                case 4: dTizm = 2.0; u32BlockNumber = 96; break;
                // Any other index returns 48 and leaves dTizm unchanged.
                default:
                    break;
            }
            return u32BlockNumber;
        }

        /// <summary>
        /// Starts or stops a sweep. Starting chooses the target series, clears it, runs DoAFC_T_N,
        /// configures the instrument and generator, and sets boStartAFC_T_N last; the rest of the
        /// sweep then runs in ReceiveMsg and DoAFC_T_N. Stopping switches the devices off, stops
        /// the workers and restarts the correlation. Code calls it with a null sender to toggle,
        /// including at the end of a sweep.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Shot is enabled from the old state, so it is disabled while a sweep runs and enabled
            // again afterwards.
            ___Button___Shot_.IsEnabled = boStart_StopAFC_T_N;
            boStart = boStart_StopAFC_T_N = !boStart_StopAFC_T_N;
            cb_dB_V.IsEnabled = !boStart_StopAFC_T_N;
            __btn3dB.IsEnabled = !boStart_StopAFC_T_N;
            btnCalcGraph.IsEnabled = !boStart_StopAFC_T_N;
            btnClear1.IsEnabled = btnLoad1.IsEnabled = btnSave1.IsEnabled = !boStart_StopAFC_T_N;
            btnClear2.IsEnabled = btnLoad2.IsEnabled = btnSave2.IsEnabled = !boStart_StopAFC_T_N;
            btnClear3.IsEnabled = btnLoad3.IsEnabled = btnSave3.IsEnabled = !boStart_StopAFC_T_N;

            // зачищаем ВСЕ текущие параметры
            dAout = dFtek = dAtek = dAtek_dB = double.MinValue;
            // The pressed start button stays active and its two siblings are disabled for as long
            // as the sweep runs.
            if (sender != null)
            {
                if (Object.Equals(sender, btnStartStop1))
                {
                    btnStartStop2.IsEnabled = btnStartStop3.IsEnabled = !boStart_StopAFC_T_N;
                }
                else if (Object.Equals(sender, btnStartStop2))
                {
                    btnStartStop1.IsEnabled = btnStartStop3.IsEnabled = !boStart_StopAFC_T_N;
                }
                else if (Object.Equals(sender, btnStartStop3))
                {
                    btnStartStop2.IsEnabled = btnStartStop1.IsEnabled = !boStart_StopAFC_T_N;
                }
            }

            // Report, save and load stay disabled while a sweep runs.
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopAFC_T_N;

            if (boStart_StopAFC_T_N)
            {
                ClearParam();
                // boFirstPoint holds back read requests until DoAFC_T_N has sent the first
                // frequency.
                boFirstPoint = true;
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                if (sender != null)
                {
                    if (Object.Equals(sender, btnStartStop1))
                    {
                        bNumberActiveGraph = 1;
                    }
                    else if (Object.Equals(sender, btnStartStop2))
                    {
                        bNumberActiveGraph = 2;
                    }
                    else if (Object.Equals(sender, btnStartStop3))
                    {
                        bNumberActiveGraph = 3;
                    }
                    else
                    {
                        // For a sender other than btnStartStop1–3, and for null below, the sweep
                        // goes to the next series and wraps after the last. Example with three
                        // series: 1 → 2, 2 → 3, 3 → 1.
                        if (bNumberActiveGraph >= oxypGraphAFC_T_N.Model.Series.Count)
                            bNumberActiveGraph = 1;
                        else
                            bNumberActiveGraph += 1;
                    }
                }
                else
                {
                    if (bNumberActiveGraph >= oxypGraphAFC_T_N.Model.Series.Count)
                        bNumberActiveGraph = 1;
                    else
                        bNumberActiveGraph += 1;
                }
                ClearPointsGraphAFC_T_N(bNumberActiveGraph);
                SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                oxypGraphAFC_T_N.RefreshPlot(true);
                dFtek = dF1;
                dStep = 0.1;
                boStopAFC_T_N = false;
                // DoAFC_T_N must be running before the devices are set up; the loop below waits up
                // to 5 s for the thread to become alive.
                ThreadAFC_T_N = new Thread(new ThreadStart(DoAFC_T_N));
                ThreadAFC_T_N.Start();
                double dDelay = 5;
                DateTime dtStartTest = DateTime.Now;
                // This is a busy-wait on the UI thread that logs on every pass. After 5 s a
                // message box reports the failed start, and the else branch below rolls the sweep
                // back.
                while (!ThreadAFC_T_N.IsAlive)
                {
                    if ((DateTime.Now - dtStartTest).TotalMilliseconds / 1000 > dDelay)
                    {
                        MessageBox.Show("Запуск процедуры измерения АЧХ не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadAFC_T_N.IsAlive)
                {
                    // The frequency settings are locked while the sweep runs and unlocked again in
                    // the stop branch.
                    gr_parametrs.IsEnabled = false;// выделяем группу где параметры установки частот
                    boStartAFC_T_N = false;
                    boAFC_T_NReadyRead_Ampl = false;
                    boAFC_T_NReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, "АЧХ  СТАРТ ");
                    }));
                    // boFirst makes the first reply after the start a discarded one.
                    boFirst = true;
                    long hmsg = 20;
                    uint u32BlockNumber;

                    if (iCheckPribor <= 3)
                        hmsg = 80;
                    else if (iCheckPribor == 4)
                        hmsg = 20;

                    // The same optional zero calibration as in Start_Stop, with 30 s for message
                    // 80 inputs and 10 s otherwise.
                    if (mediator.boMakeZero)
                    {
                        uint blok = 10000;
                        if (hmsg == 80)
                            blok = 30000;
                        if (MessageBoxEx.Show(string.Format("Произвести калибровку нуля?\n\nВремя калибровки ~{0} сек", blok / 1000.0), "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                        {
                            SendMsg(hmsg, 55);
                            MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", blok / 1000.0), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, blok, true);
                        }
                    }

                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, string.Format("АЧХ транс СТАРТ {0}", DateTime.Now));
                    }));

                    u32BlockNumber = GetCountBlock();
                    // Input 4 (message 20): command 63, then 59 with 8, 15 with the range (2 when
                    // automatic), 56, 21 with the input index, and 1.
                    if (hmsg == 20)
                    {
                        SendMsg(20, 63, (uint)100);
                        Byte o_Predel = 8;
                        SendMsg(20, 59, o_Predel);

                        Dispatcher.Invoke((Action)(() =>
                        {
                            byte bPredel = iPredelU == 0 ? (byte)2 : iPredelU;
                            SendMsg(10001, 1, string.Format("Устанавливаем предел {0}", bPredel == 2 ? "HI" : bPredel == 3 ? "MID" : "LO"));
                        }));
                        SendMsg(20, 15, iPredelU == 0 ? (byte)2 : iPredelU); // Устанавливаем предел АВПА
                        SendMsg(20, 56, u32BlockNumber);
                        SendMsg(20, 21, (byte)iRin);
                        SendMsg(20, 1);
                    }
                    else
                    {
                        // Inputs up to 3 (message 80): codes 2 and 3 send 8 and Filter 0, and
                        // codes 0 and 1 send 250 and Filter 1. Then command 1 goes out with the
                        // input code, the range and Pribor_ADC2_AC_DC 0, followed by the block
                        // count.
                        switch (iCheckPribor)
                        {
                            case 2:
                            case 3:
                                SendMsg(80, 59, (byte)8);
                                SendMsg(80, 58, (Filter)0);
                                break;
                            case 0:
                            case 1:
                                SendMsg(80, 59, (byte)250);
                                SendMsg(80, 58, (Filter)1);
                                break;
                            default:
                                break;
                        }
                        SendMsg(80, 1, iCheckPribor, iPredelU == 0 ? (byte)2 : iPredelU, (Pribor_ADC2_AC_DC)0);
                        SendMsg(80, 56, u32BlockNumber);
                    }

                    // The common commands 902, 60 and 67 (with 0) go to the selected message.
                    // Message 20 command 52 is sent on both paths.
                    SendMsg(hmsg, 902);
                    SendMsg(hmsg, 60);
                    SendMsg(hmsg, 67, (byte)0);

                    SendMsg(20, 52);

                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, "АЧХ  СТАРТ generator");
                    }));

                    // Generator setup on message 10: output iRout + 1 (command 29), command 30
                    // with 0, frequency dFtek (22) and amplitude dU (24). Command 1 follows, and
                    // then the frequency and amplitude are sent again.
                    SendMsg(10, 29, (byte)(iRout + 1));
                    SendMsg(10, 30, 0);

                    SendMsg(10, 22, dFtek);
                    SendMsg(10, 24, dU);

                    dAout = dU;

                    SendMsg(10, 1);
                    SendMsg(10, 22, dFtek);
                    SendMsg(10, 24, dU);
                    // The counters are set as if one frequency had been sent. dFtek goes back to
                    // dF1 because DoAFC_T_N sends the first measured frequency.
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    dFtek = dF1; // кто первый делает замер
                    boAFC_T_NReadySend_Gen = true;
                    boAFC_T_NReadyRead_Ampl = false;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, string.Format("АЧХ транс СТАРТ процесса изм {0}", DateTime.Now));
                    }));
                    // Set last so that DoAFC_T_N starts timing only after configuration is
                    // complete. About 1.5 s later it sends the first frequency and clears
                    // boFirstPoint.
                    boStartAFC_T_N = true;
                }
                else
                {
                    // The thread failed to start: the flags are set for stopping and AutoShot is
                    // called again, which takes the stop branch because boStart_StopAFC_T_N is now
                    // true.
                    boStartAFC_T_N = false;
                    boStopAFC_T_N = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, "АЧХ опрос не запустился");
                    }));
                    AutoShot(null, null);
                    return;
                }
            }
            else
            {
                // Stop branch: boFirst is set for the next sweep, command 2 goes to the generator
                // (message 10) and to the instrument (20 for input 4, otherwise 80), and the
                // worker threads are stopped.
                boFirst = true;
                // зачищаем ВСЕ текущие параметры
                dAout = dFtek = dAtek = dAtek_dB = double.MinValue;
                ___Button___Старт_.Content = "Старт";

                SendMsg(10, 2);
                SendMsg(iCheckPribor == 4 ? 20 : 80, 2);

                boAFC_T_NReadyRead_Ampl = false;
                gr_parametrs.IsEnabled = true;
                boStartAFC_T_N = false;
                boStopAFC_T_N = true;
                // RequestStopThread also stops the sine, FFT and correlation workers, not only
                // DoAFC_T_N.
                RequestStopThread();
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    SendMsg(10001, 1, string.Format("АЧХ транс СТОП {0}", DateTime.Now));
                }));
                // boCalc is forced to false so that OnCalcGraph starts a correlation over the
                // finished sweep.
                boCalc = false;
                OnCalcGraph(null, null);

                // All three start buttons are enabled again and unchecked.
                btnStartStop1.IsEnabled = btnStartStop2.IsEnabled = btnStartStop3.IsEnabled = !boStart_StopAFC_T_N;
                btnStartStop1.IsChecked = btnStartStop2.IsChecked = btnStartStop3.IsChecked = boStart_StopAFC_T_N;
            }
        }


        /// <summary>
        /// Clears all four range buttons, then ticks the one for iPredelU: 0 Auto, 1 Lo, 3 Mid, 2
        /// Hi. A button whose IsChecked is null is left alone. The method returns at once while
        /// winAFC_T_N is null, as it is during the constructor.
        /// </summary>
        private void onPredelU()
        {
            if (winAFC_T_N != null)
            {
                if (winAFC_T_N.LoPredel.IsChecked != null)
                    winAFC_T_N.LoPredel.IsChecked = false;
                if (winAFC_T_N.MidPredel.IsChecked != null)
                    winAFC_T_N.MidPredel.IsChecked = false;
                if (winAFC_T_N.HiPredel.IsChecked != null)
                    winAFC_T_N.HiPredel.IsChecked = false;
                if (winAFC_T_N.AutoPredel.IsChecked != null)
                    winAFC_T_N.AutoPredel.IsChecked = false;
                switch (iPredelU)
                {
                    case 0:if(winAFC_T_N.AutoPredel.IsChecked!=null)
                            winAFC_T_N.AutoPredel.IsChecked = true;
                        break;
                    case 1:if(winAFC_T_N.LoPredel.IsChecked!=null)
                            winAFC_T_N.LoPredel.IsChecked = true;
                        break;
                    case 3:if(winAFC_T_N.MidPredel.IsChecked!=null)
                            winAFC_T_N.MidPredel.IsChecked = true;
                        break;
                    case 2: if(winAFC_T_N.HiPredel.IsChecked!=null)
                             winAFC_T_N.HiPredel.IsChecked = true;
                        break;
                    // Any other value falls back to HI. Assigning iPredelU = 2 re-enters this
                    // method through the setter, which ticks HI again.
                    default:winAFC_T_N.HiPredel.IsChecked = true;
                            iPredelU = 2;
                        break;
                }
            }
        }
        /// <summary>
        /// Reads the radio buttons back into iPredelU, checking Lo, Mid and Hi in that order. With
        /// none ticked, the range becomes 0 (automatic).
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if (winAFC_T_N.LoPredel.IsChecked != null && (bool)winAFC_T_N.LoPredel.IsChecked)
            {
                iPredelU = 1;
            }
            else if (winAFC_T_N.MidPredel.IsChecked != null && (bool)winAFC_T_N.MidPredel.IsChecked)
            {
                iPredelU = 3;
            }
            else if (winAFC_T_N.HiPredel.IsChecked != null && (bool)winAFC_T_N.HiPredel.IsChecked)
            {
                iPredelU = 2;
            }
            else
            {
                // Also reached when the Auto button is the one ticked.
                iPredelU = 0;
            }
        }

        /// <summary>
        /// Stores the selected input-resistance index. Only during a Start_Stop session is it sent
        /// to messages 121 and 20 with command 21.
        /// </summary>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int i = cb.SelectedIndex;
                // The byte cast turns an empty selection (-1) into 255 before it is stored.
                iRin = (byte)i;
                if (boStart_Stop)
                {
                    SendMsg(121, 21, (Byte)iRin);
                    SendMsg(20, 21, (Byte)iRin);
                }
            }
        }

        /// <summary>
        /// Watchdog loop on its own thread. While boStartAFC_T_N is false it keeps startTime_
        /// current. Once a sweep is configured, it waits 1.5 s for the first point and 3 s for
        /// later steps, counted from the last frequency send. On a timeout it sends dF1 for the
        /// first point or skips the stalled frequency through CalcNextFreq, on the UI thread, and
        /// ends the sweep past dF2. It exits when boStopAFC_T_N is set.
        /// </summary>
        public void DoAFC_T_N()// работа в цикле
        { // частота асинхронна
            double dDelay = 3;
            double ddDelay = 1.5;
            startTime_ = DateTime.Now;

            while (!boStopAFC_T_N)
            {
                if (!boStartAFC_T_N)
                {
                    startTime_ = DateTime.Now;// запоминаем время посылки послед уст частоты
                    // Sleeping 20 ms keeps the idle loop from spinning.
                    proc.ThreadSleep(20);
                }
                else
                {
                    TimeSpan ts = DateTime.Now - startTime_;
                    // Example: a frequency sent at t = 0 with no plotted reply by t = 3 s counts
                    // as stalled. For the first point 1.5 s is enough, because read requests are
                    // ignored until then and no reply can arrive.
                    if ((ts.TotalMilliseconds / 1000 > dDelay && !boFirstPoint) || (boFirstPoint && ts.TotalMilliseconds / 1000 > ddDelay))
                    {
                        // The flags are set just before they are tested, so the Dispatcher block
                        // below runs on each timeout unless another thread changes them in
                        // between.
                        boAFC_T_NReadySend_Gen = true;
                        boAFC_T_NReadyRead_Ampl = false;
                        if (boFirstPoint)
                        {
                            SendMsg(10001, 1, string.Format("Начинаем измерять АЧХ", dDelay));
                        }
                        else
                        {
                            SendMsg(10001, 1, string.Format("прошло {0} сек ожидания, надо переснимать", dDelay));
                        }
                        if (!boAFC_T_NReadySend_Gen)
                            proc.ThreadSleep(40);
                        else
                        {
                            if (!boAFC_T_NReadyRead_Ampl)
                            {
                                Dispatcher.Invoke((Action)(() =>
                                {
                                    boAFC_T_NReadySend_Gen = false;
                                    // First point: clearing boFirstPoint lets ReceiveMsg begin
                                    // issuing read requests, and dF1 is sent.
                                    if (boFirstPoint)
                                    {
                                        SendMsg(10001, 1, string.Format("Первая точка {0}", dFtek));
                                        boFirstPoint = false;
                                        dFtek = dF1;
                                    }
                                    else
                                    {
                                        // Stalled step: the frequency moves on without a point, so
                                        // that frequency stays empty on the graph.
                                        SendMsg(10001, 1, string.Format("пропуск точки {0}", dFtek));
                                        dFtek = CalcNextFreq(dFtek);
                                    }

                                    // During a sweep, this AutoShot call takes its stop branch.
                                    if (dFtek > dF2)// закончить расчёт по достижению верхней частоты
                                    {
                                        AutoShot(null, null);
                                        boStopAFC_T_N = true;
                                        // With cbGraph_Scan set, the second AutoShot starts a new
                                        // sweep into the next series at once.
                                        if (cbGraph_Scan)
                                        {
                                            AutoShot(null, null);
                                        }
                                    }
                                    else
                                    {
                                        // The frequency and amplitude go directly to message 10
                                        // here, and the timer restarts.
                                        SendMsg(10, 22, dFtek);
                                        SendMsg(10, 24, dU);
                                        ui32_GenSend += 1;
                                        startTime_ = DateTime.Now;// запоминаем время посылки послед уст частоты
                                    }
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next sweep frequency. Below 1 MHz the step is the upper edge of the current
        /// decade divided by dF, capped at 1000 Hz; from 1 MHz up it is 10000 Hz. Examples with dF
        /// = 100: 500 → 510, 5000 → 5100, 50000 → 51000, 500000 → 501000 (10000 capped to 1000),
        /// 2000000 → 2010000.
        /// </summary>
        double CalcNextFreq(double dTekFreq)
        {
            double dStepOut = 1000;
            if (dTekFreq < 100)
            {
                dStepOut = 100.0 / dF;
            }
            else if (dTekFreq < 1000)
            {
                dStepOut = 1000.0 / dF;
            }
            else if (dTekFreq < 10000)
            {
                dStepOut = 10000.0 / dF;
            }
            else if (dTekFreq < 100000)
            {
                dStepOut = 100000.0 / dF;
            }
            else if (dTekFreq < 1000000)
            {
                dStepOut = 1000000.0 / dF;
            }
            else
            {
                // At or above 1 MHz, dF is not used.
                dStepOut = 10000.0;
            }
            // dF = 0 gives an infinite quotient, which the cap turns into 1000. CheckErrorsParam
            // flags dF ≤ 0 and disables Start.
            if (dTekFreq < 1000000)
            {
                if (dStepOut > 1000)
                    dStepOut = 1000;
            }
            else
            {
                if (dStepOut > 10000)
                    dStepOut = 10000;
            }
            return dTekFreq + dStepOut;
        }

        /// <summary>
        /// Stops each of the four worker threads (sweep, sine, FFT and correlation) in the same
        /// way: its stop flag is set, the thread is given 100 ms to finish, then it is aborted and
        /// the field cleared.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopAFC_T_N = true;
            if (ThreadAFC_T_N != null)
            {
                ThreadAFC_T_N.Join(100);
                ThreadAFC_T_N.Abort();
            }
            ThreadAFC_T_N = null;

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
            if (ThreadAFC_T_N_Calc != null)
            {
                ThreadAFC_T_N_Calc.Join(100);
                ThreadAFC_T_N_Calc.Abort();
            }
            ThreadAFC_T_N_Calc = null;
        }

        /// <summary>
        /// Override that routes the general stop request to RequestStopThread.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// Applies the user's axis window. The limits are first cleared to NaN, then either
        /// autoscaled or set from the ticked dXmin…dYmax boxes, and the plot is redrawn.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                oxypGraphAFC_T_N.Model.Axes[0].Maximum = double.NaN;
                oxypGraphAFC_T_N.Model.Axes[0].Minimum = double.NaN;
                oxypGraphAFC_T_N.Model.Axes[1].Maximum = double.NaN;
                oxypGraphAFC_T_N.Model.Axes[1].Minimum = double.NaN;
            }
            oxypGraphAFC_T_N.ResetAllAxes();
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphAFC_T_N.ResetAllAxes();
            }
            else
            {
                if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                {
                    if (cbYmax) oxypGraphAFC_T_N.Model.Axes[0].Maximum = dYmax;
                    if (cbYmin) oxypGraphAFC_T_N.Model.Axes[0].Minimum = dYmin;
                    if (cbXmax) oxypGraphAFC_T_N.Model.Axes[1].Maximum = dXmax;
                    if (cbXmin) oxypGraphAFC_T_N.Model.Axes[1].Minimum = dXmin;
                }
            }

            oxypGraphAFC_T_N.RefreshPlot(true);
        }

        /// <summary>
        /// Stores the output-resistance index. During a Start_Stop session it also sends iRout + 1
        /// to the generator (message 10, command 29).
        /// </summary>
        private void onRout(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int i = cb.SelectedIndex;
                iRout = (byte)i;
                if (boStart_Stop)
                {
                    SendMsg(10, 29, (byte)(iRout + 1));
                }
            }
        }

        
        /// <summary>
        /// Sets the Y-axis title to the unit and relabels the marker in that unit. It clears every
        /// graph unless a file is being loaded, because stored points keep the unit they were added
        /// in. It resets the view when bo is true. The check handlers pass sender != null, so calls
        /// from code with a null sender skip the reset.
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                oxypGraphAFC_T_N.Model.Axes[0].Title = stTitleY ?? string.Empty;
                if (oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
                {
                    // The label uses a custom number format with the unit as literal text. For Y =
                    // 1.5 and unit 'дБ' it reads '1.50 дБ'.
                    oxypGraphAFC_T_N.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphAFC_T_N.Model.Axes[0].Title));
                }
            }
            // During LoadGraphFromFile_Click, boLoad is true around onSetIzmeritel, so the points
            // just loaded survive this call.
            if (!boLoad)
                ClearPointsAllGraphAFC_T_N();
            if (oxypGraphAFC_T_N != null && bo)
            {
                oxypGraphAFC_T_N.ResetAllAxes();
                oxypGraphAFC_T_N.RefreshPlot(false);
            }
        }

        /// <summary>
        /// Volt/ampere mode: inputs 1 and 2 are labelled in amperes and the others in volts, and
        /// the Y axis may not go below 0.
        /// </summary>
        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            string stTitleY = "В";
            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 4:
                    stTitleY = "В";break;
                case 1:
                case 2:
                    stTitleY = "А";break;
            }
            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                // In volt mode the Y axis has an absolute minimum of 0.
                oxypGraphAFC_T_N.Model.Axes[0].AbsoluteMinimum = 0;
            }
            Axe_dB_V_Title(stTitleY, sender != null);
        }

        /// <summary>
        /// dB mode: the Y axis may go down to -100.
        /// </summary>
        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            string stTitleY = "дБ";
            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                oxypGraphAFC_T_N.Model.Axes[0].AbsoluteMinimum = -100;
            }
            Axe_dB_V_Title(stTitleY, sender != null);
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }

        /// <summary>
        /// Keeps the marker visible when the Y axis changes: a marker outside the new range moves
        /// to the middle of the range. Example: with a range of 0 … 10 and the marker at 12, it
        /// moves to 5 and is relabelled.
        /// </summary>
        private void ChangeYAxe(object sender, AxisChangedEventArgs e)
        {
            if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
            {
                if (((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y > oxypGraphAFC_T_N.Model.Axes[0].ActualMaximum ||
                    ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y < oxypGraphAFC_T_N.Model.Axes[0].ActualMinimum)
                {
                    ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y = (oxypGraphAFC_T_N.Model.Axes[0].ActualMaximum + oxypGraphAFC_T_N.Model.Axes[0].ActualMinimum) / 2;
                    oxypGraphAFC_T_N.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphAFC_T_N.Model.Axes[0].Title));
                }
            }
        }

        /// <summary>
        /// Chooses which extreme the 3 dB button measures from. It starts true, so the first click
        /// flips it and uses the minimum.
        /// </summary>
        bool bo3db;
        /// <summary>
        /// Places the horizontal marker 3 dB from an extreme of the first titled series with
        /// points, then recomputes the band through OnAnnotation. In dB mode the offset is applied
        /// directly. In volt mode the extreme goes through proc.ConvertVTodB mode 6, is offset, and
        /// comes back through mode 106. Errors are ignored.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null && oxypGraphAFC_T_N.Model.Series.Count > 0)
            {
                try
                {
                    double Max = 0, Min = 0;
                    OxyPlot.Series.LineSeries LS = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[0]);
                    // Series selection matches OnAnnotation: the first series with points and a
                    // title, otherwise the last.
                    foreach (OxyPlot.Series.LineSeries LS2 in oxypGraphAFC_T_N.Model.Series)
                    {
                        LS = LS2;
                        if (LS.Points.Count > 0 && LS.Title != string.Empty)
                        {
                            break;
                        }
                    }
                    if (LS.Points.Count > 0 && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                    {
                        // One pass finds both extremes; on a tie the later point is taken, which
                        // does not change the value.
                        Min = Max = LS.Points[0].Y;
                        for (int i = 1; i < LS.Points.Count; ++i)
                        {
                            if (LS.Points[i].Y >= Max)
                            {
                                Max = LS.Points[i].Y;
                            }
                            if (LS.Points[i].Y <= Min)
                            {
                                Min = LS.Points[i].Y;
                            }
                        }
                        double d = 0;
                        if (bo3db)
                        {
                            if (cbGraph_dB_V)
                            {
                                d = proc.ConvertVTodB(proc.ConvertVTodB(Max, 6, dR1, dU, dR2)-3, 106, dR1, dU, dR2);
                            }
                            else
                            {
                                // Example in dB mode: a maximum of −2 dB puts the marker at −5 dB.
                                // With bo3db false, a minimum of −40 puts it at −37.
                                d = Max - 3;
                            }
                        }
                        else
                        {
                            if (cbGraph_dB_V)
                            {
                                d = proc.ConvertVTodB(proc.ConvertVTodB(Min, 6, dR1, dU, dR2) + 3, 106, dR1, dU, dR2);
                            }
                            else
                            {
                                d = Min + 3;
                            }
                        }
                        ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y = d;
                        oxypGraphAFC_T_N.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphAFC_T_N.Model.Axes[0].Title));
                        // The band is recomputed for the new marker before the plot is redrawn.
                        OnAnnotation(null, null);
                        oxypGraphAFC_T_N.RefreshPlot(false);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loads a graph file. The per-series buttons load into series 1–3 and set boLoad. The menu
        /// passes 255, which LoadXmlFileGraph maps to the first series for v2 data. After loading,
        /// the input and unit are applied again, the axes refreshed, the correlation restarted and
        /// the live values cleared.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)// Загрузить график в программу
        {
            byte bGraph = 255;
            if (sender != null)
            {
                if (Object.Equals(sender, btnLoad1))
                {
                    boLoad = true;
                    bGraph = 1;
                }
                else if (Object.Equals(sender, btnLoad2))
                {
                    boLoad = true;
                    bGraph = 2;
                }
                else if (Object.Equals(sender, btnLoad3))
                {
                    boLoad = true;
                    bGraph = 3;
                }
            }
            ClearParam();
            // The default folder is the user's documents folder plus MainDir, with doubled
            // backslashes collapsed.
            string MyPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            MyPath = MyPath.Replace("\\\\", "\\");
            // The suggested name is RETOM_HF64_graph plus the series number (no number from the
            // menu). A path remembered under 61 replaces both the name and the folder.
            string fn = "RETOM_HF64_graph" + (bGraph == 255 ? "" : bGraph.ToString())+ "." + Properties.Resources.strFilter_Ext_AFC_T_N;
            string reestrfile = (string)proc.GetReesterData((byte)61, "");
            if (!string.IsNullOrEmpty(reestrfile))
            {
                string fn2 = proc.GetFileName(reestrfile);
                if (!string.IsNullOrEmpty(fn2))
                {
                    fn = fn2;
                }
                string my2Path = proc.GetDirectoryName(reestrfile);
                if (!string.IsNullOrEmpty(my2Path))
                {
                    MyPath = my2Path;
                }
            }
            System.Windows.Forms.OpenFileDialog fOpen_Dialog = new System.Windows.Forms.OpenFileDialog();
            fOpen_Dialog.DefaultExt = Properties.Resources.strFilter_Ext_AFC_T_N;
            fOpen_Dialog.Filter = (string.Format(Properties.Resources.strFilter_AFC, Properties.Resources.strFilter_Ext_AFC_T_N));
            fOpen_Dialog.FileName = fn;
            fOpen_Dialog.InitialDirectory = MyPath;
            if (fOpen_Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (fOpen_Dialog.FileName != "")
                {
                    proc.SetReesterData((byte)61, fOpen_Dialog.FileName, "");
                    int[] iPointOld = new int[oxypGraphAFC_T_N.Model.Series.Count];
                    int[] iPointNew = new int[oxypGraphAFC_T_N.Model.Series.Count];
                    int[] iPointDelta = new int[oxypGraphAFC_T_N.Model.Series.Count];
                    for (int i = 0; i < oxypGraphAFC_T_N.Model.Series.Count; i++)
                    {
                        OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[i]);
                        iPointOld[i] = ls.Points.Count;
                    }
                    // For a per-series load the target series is emptied first; LoadXmlFileGraph
                    // also clears its target before adding points.
                    if (boLoad)
                        ClearPointsGraphAFC_T_N(bGraph);
                    for (int i = 0; i < oxypGraphAFC_T_N.Model.Series.Count; i++)
                    {
                        OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[i]);
                        iPointNew[i] = ls.Points.Count;
                    }
                    // The file's Parametrs may switch the unit. When boLoad is false, as in a menu
                    // load, this clears every graph before the data elements are read.
                    LoadXmlFileGraph(fOpen_Dialog.FileName, bGraph);
                    
                    for (int i = 0; i < oxypGraphAFC_T_N.Model.Series.Count; i++)
                    {
                        OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[i]);
                        iPointDelta[i] = ls.Points.Count;
                    }
                    OnAnnotation(null, null);
                    // boLoad is held true around onSetIzmeritel so that its unit refresh keeps the
                    // loaded points, then released.
                    boLoad = true;
                    onSetIzmeritel();
                    boLoad = false;
                    if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                    {
                        oxypGraphAFC_T_N.Model.Axes[0].Maximum = double.NaN;
                        oxypGraphAFC_T_N.Model.Axes[0].Minimum = double.NaN;
                        oxypGraphAFC_T_N.Model.Axes[1].Maximum = double.NaN;
                        oxypGraphAFC_T_N.Model.Axes[1].Minimum = double.NaN;
                    }
                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    {
                        oxypGraphAFC_T_N.ResetAllAxes();
                    }
                    else
                    {
                        if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                        {
                            if (cbYmax) oxypGraphAFC_T_N.Model.Axes[0].Maximum = dYmax;
                            if (cbYmin) oxypGraphAFC_T_N.Model.Axes[0].Minimum = dYmin;
                            if (cbXmax) oxypGraphAFC_T_N.Model.Axes[1].Maximum = dXmax;
                            if (cbXmin) oxypGraphAFC_T_N.Model.Axes[1].Minimum = dXmin;
                        }
                    }
                    oxypGraphAFC_T_N.RefreshPlot(true);
                    // The correlation restarts over the loaded data.
                    boCalc = false;
                    OnCalcGraph(null, null);

                    // The live readings are blanked, and dFtek is clamped to dF1.
                    dAout = dFtek = dAtek = dAtek_dB = double.MinValue;
                }
            }
        }


        /// <summary>
        /// Saves one series: 1–3 from the per-series buttons, otherwise 255, which SaveXmlFileGraph
        /// turns into the first series.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)// Сохранить график в файл
        {
            byte bGraph = 255;
            if (sender != null)
            {
                if (Object.Equals(sender, btnSave1))
                {
                    bGraph = 1;
                }
                else if (Object.Equals(sender, btnSave2))
                {
                    bGraph = 2;
                }
                else if (Object.Equals(sender, btnSave3))
                {
                    bGraph = 3;
                }
            }
            string MyPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            MyPath = MyPath.Replace("\\\\", "\\");
            string reestrfile = (string)proc.GetReesterData((byte)61, "");
            if (!string.IsNullOrEmpty(reestrfile))
            {
                string my2Path = proc.GetDirectoryName(reestrfile);
                if (!string.IsNullOrEmpty(my2Path))
                {
                    MyPath = my2Path;
                }
            }
            proc.CheckCreateDirectory(MyPath);
            DateTime tekST = DateTime.Now;
            int iyear = tekST.Year;
            int imon = tekST.Month;
            int iday = tekST.Day;
            System.Windows.Forms.SaveFileDialog fsDialog = new System.Windows.Forms.SaveFileDialog();
            fsDialog.DefaultExt = Properties.Resources.strFilter_Ext_AFC_T_N;
            fsDialog.Filter = (string.Format(Properties.Resources.strFilter_AFC, Properties.Resources.strFilter_Ext_AFC_T_N));
            // The suggested name carries the series number (255 from the menu) and the day, month
            // and year without leading zeros.
            fsDialog.FileName = "RETOM_HF64_graph_" + bGraph.ToString() + "_" + iday.ToString() + "." + imon.ToString() + "." + iyear.ToString() + "." + Properties.Resources.strFilter_Ext_AFC_T_N;
            fsDialog.InitialDirectory = MyPath;
            if (fsDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (fsDialog.FileName != "")
                {
                    // The chosen path is stored under 61 with proc.SetReesterData; both dialogs
                    // read it back as their starting point.
                    proc.SetReesterData((byte)61, fsDialog.FileName, "");
                    SaveXmlFileGraph(fsDialog.FileName, bGraph);
                }
            }
        }

        /// <summary>
        /// Writes an XML file containing Info, the base window's parameters, a Parametrs element
        /// and a Data_Graph_AFC_T_v2 element. Parametrs holds the axis window, the input code and
        /// the generator, measuring and attenuation settings. Data_Graph_AFC_T_v2 holds the marker
        /// Y and one Data_Graph of points. Numbers use the invariant culture. Returns false for an
        /// empty name or any write failure, and shows the failure to the user.
        /// </summary>
        public bool SaveXmlFileGraph(string xmlfile, byte bySaveGraph = 255)
        {
            if (string.IsNullOrEmpty(xmlfile))
                return false;

            bool boRet = true;
            try
            {
                XmlTextWriter _xmlTextWriter = new XmlTextWriter(xmlfile, Encoding.UTF8);
                _xmlTextWriter.Formatting = Formatting.Indented;
                _xmlTextWriter.WriteStartDocument();
                _xmlTextWriter.WriteStartElement("RETOM-HF64");
                _xmlTextWriter.WriteStartElement("Info");
                _xmlTextWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                _xmlTextWriter.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                _xmlTextWriter.WriteEndElement();

                // WriteParametrs_RETOM adds the base window's elements between Info and Parametrs.
                WriteParametrs_RETOM(_xmlTextWriter);

                _xmlTextWriter.WriteStartElement("Parametrs");
                _xmlTextWriter.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Graph_Kompensacia", cbKompensacia.ToString(Ci));
                _xmlTextWriter.WriteStartElement("Window_Graph_MinX");
                _xmlTextWriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteStartElement("Window_Graph_MinY");
                _xmlTextWriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteStartElement("Window_Graph_MaxX");
                _xmlTextWriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteStartElement("Window_Graph_MaxY");
                _xmlTextWriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteComment("Пара приборов");
                _xmlTextWriter.WriteStartElement("Pribors");
                _xmlTextWriter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteComment("Данные генератора");
                _xmlTextWriter.WriteStartElement("Generator");
                _xmlTextWriter.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("F1", dF1.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("F2", dF2.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Fstep", dF.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("U", dU.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteComment("Данные измерителя");
                _xmlTextWriter.WriteStartElement("Izmeritel");
                _xmlTextWriter.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteComment("Данные для расчёта затухания");
                _xmlTextWriter.WriteStartElement("Zatuh");
                _xmlTextWriter.WriteAttributeString("R1", dR1.ToString(Ci));
                _xmlTextWriter.WriteAttributeString("R2", dR2.ToString(Ci));
                _xmlTextWriter.WriteEndElement();
                // This closes Parametrs, so Window_Graph_*, Pribors, Generator, Izmeritel and
                // Zatuh are its children.
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteComment("Данные графиков");
                _xmlTextWriter.WriteStartElement("Data_Graph_AFC_T_v2");
                if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null && oxypGraphAFC_T_N.Model.Series.Count > 0)
                {
                    try
                    {
                        if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
                        {
                            _xmlTextWriter.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(Ci));
                        }
                        // Count_Graph is the number of series in the plot, although only one
                        // Data_Graph follows.
                        _xmlTextWriter.WriteAttributeString("Count_Graph", oxypGraphAFC_T_N.Model.Series.Count.ToString(Ci));
                        // Converts the series number to a 0-based index: 255 → 0, 1 → 0, 2 → 1, 3
                        // → 2. N records that index.
                        if (bySaveGraph == 255)
                        {
                            bySaveGraph = 0;
                        }
                        else
                        {
                            bySaveGraph--;
                        }
                        _xmlTextWriter.WriteComment("Данные " + (bySaveGraph).ToString(Ci) + " графика");
                        _xmlTextWriter.WriteStartElement("Data_Graph");
                        if (oxypGraphAFC_T_N.Model.Series.Count > bySaveGraph)
                        {
                            OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[bySaveGraph]);
                            _xmlTextWriter.WriteAttributeString("N", bySaveGraph.ToString(Ci));
                            _xmlTextWriter.WriteAttributeString("Count_Points", ls.Points.Count.ToString(Ci));
                            _xmlTextWriter.WriteAttributeString("Title", ls.Title);
                            if (ls.Points.Count > 0 && oxypGraphAFC_T_N.Model.Axes.Count > 1)
                            {
                                for (int i = 0; i < ls.Points.Count; ++i)
                                {
                                    _xmlTextWriter.WriteStartElement("Point");
                                    _xmlTextWriter.WriteAttributeString("GR", bySaveGraph.ToString(Ci));
                                    _xmlTextWriter.WriteAttributeString("N", i.ToString(Ci));
                                    _xmlTextWriter.WriteAttributeString("X", ls.Points[i].X.ToString(Ci));
                                    double dd = ls.Points[i].Y;
                                    // In dB mode the stored values pass through mode 106 before
                                    // they are written; loading applies mode 6 again through
                                    // AddPointToGraphAFC_T_N. X is written unchanged.
                                    if (!cbGraph_dB_V)
                                    {
                                        dd = proc.ConvertVTodB(dd, 106, dR1, dU, dR2);
                                    }
                                    _xmlTextWriter.WriteAttributeString("Y", dd.ToString(Ci));
                                    _xmlTextWriter.WriteEndElement();
                                }
                            }
                        }
                        // Errors while writing the series are ignored, so the closing elements
                        // below are still written.
                        _xmlTextWriter.WriteEndElement();
                    }
                    catch (Exception e1)
                    {
                    }
                }
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteEndElement();
                _xmlTextWriter.WriteEndDocument();
                _xmlTextWriter.Flush();
                _xmlTextWriter.Close();
            }
            catch (Exception xe)
            {
                Console.WriteLine("запись графика АЧХ  " + xe.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + xe.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boRet;
        }

        /// <summary>
        /// Reads a graph file element by element and applies each setting through its property.
        /// That refreshes the controls and, for dF1, dF2, dF and dU, re-validates. Points from
        /// Data_Graph_AFC_T_v2 and Data_Graph_AFC_T_N_v2 go into the series chosen by byLoadGraph;
        /// points from Data_Graph_AFC_T_N go into the series named by each Data_Graph's N. Returns
        /// false for a missing file, a declined version prompt or any read error.
        /// </summary>
        public bool LoadXmlFileGraph(string xmlfile, byte byLoadGraph = 255)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
                return false;

            bool boRet = true;
            try
            {
                XmlTextReader _textRead = new XmlTextReader(xmlfile);
                // With no resolver set, external references in the file are not fetched.
                _textRead.XmlResolver = null;
                while (!_textRead.EOF)
                {
                    _textRead.Read();
                    if (_textRead.NodeType == XmlNodeType.Element)
                    {
                        double dd;
                        int ii;
                        switch (_textRead.Name)
                        {
                            case "Info":
                                string SoftwareVersion = _textRead.GetAttribute("SoftwareVersion");
                                // On a version mismatch the user is asked whether to continue,
                                // with Yes as the default. Answering No ends the load and nothing
                                // further is applied.
                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != SoftwareVersion &&
                                    MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                {
                                    _textRead.Close();
                                    return false;
                                }
                                break;
                            case "Parametrs":
                                bool bo;
                                // Applying the unit right away may clear all graphs through
                                // Axe_dB_V_Title, unless boLoad is set.
                                if (bool.TryParse(_textRead.GetAttribute("Type_Graph"), out bo))
                                {
                                    cbGraph_dB_V = bo;
                                    if (cbGraph_dB_V)
                                    {
                                        cb_dB_V_Checked(null, null);
                                    }
                                    else
                                    {
                                        cb_dB_V_Unchecked(null, null);
                                    }
                                }
                                bo = false;
                                if (bool.TryParse(_textRead.GetAttribute("Graph_Nalogenie"), out bo))
                                {
                                    cb3Graph = bo;
                                }
                                if (bool.TryParse(_textRead.GetAttribute("Graph_Kompensacia"), out bo))
                                {
                                    cbKompensacia = bo;
                                }
                                // The test number and date are taken from the file only when
                                // boLoadRestore is false.
                                if (!boLoadRestore)
                                {
                                    if (int.TryParse(_textRead.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out ii))
                                    {
                                        NumberRetomProv = ii;
                                    }
                                    DateTime dt;
                                    if (DateTime.TryParse(_textRead.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dt))
                                    {
                                        DateTimeProv = dt;
                                    }
                                }
                                break;
                            case "Window_Graph_MinX":
                                if (double.TryParse(_textRead.GetAttribute("Value"), NumberStyles.Number, Ci, out dd))
                                {
                                    dXmin = dd;
                                }
                                bo = false;
                                if (bool.TryParse(_textRead.GetAttribute("Used"), out bo))
                                {
                                    cbXmin = bo;
                                }
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(_textRead.GetAttribute("Value"), NumberStyles.Number, Ci, out dd))
                                {
                                    dYmin = dd;
                                }
                                bo = false;
                                if (bool.TryParse(_textRead.GetAttribute("Used"), out bo))
                                {
                                    cbYmin = bo;
                                }
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(_textRead.GetAttribute("Value"), NumberStyles.Number, Ci, out dd))
                                {
                                    dXmax = dd;
                                }
                                bo = false;
                                if (bool.TryParse(_textRead.GetAttribute("Used"), out bo))
                                {
                                    cbXmax = bo;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(_textRead.GetAttribute("Value"), NumberStyles.Number, Ci, out dd))
                                {
                                    dYmax = dd;
                                }
                                bo = false;
                                if (bool.TryParse(_textRead.GetAttribute("Used"), out bo))
                                {
                                    cbYmax = bo;
                                }
                                break;
                            // The generator values go through the validating setters. A temporary
                            // combination, such as a new dF1 with the old dF2, can show an error
                            // until dF2 has been read.
                            case "Generator":
                                if (int.TryParse(_textRead.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out ii))
                                {
                                    iRout = ii;
                                }
                                if (double.TryParse(_textRead.GetAttribute("F1"), NumberStyles.Number, Ci, out dd))
                                {
                                    dF1 = dd;
                                }
                                if (double.TryParse(_textRead.GetAttribute("F2"), NumberStyles.Number, Ci, out dd))
                                {
                                    dF2 = dd;
                                }
                                if (double.TryParse(_textRead.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dd))
                                {
                                    dF = dd;
                                }
                                if (double.TryParse(_textRead.GetAttribute("U"), NumberStyles.Number, Ci, out dd))
                                {
                                    dU = dd;
                                }
                                break;
                            case "Izmeritel":
                                if (int.TryParse(_textRead.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out ii))
                                {
                                    iRin = ii;
                                }
                                if (int.TryParse(_textRead.GetAttribute("Predel"), NumberStyles.Integer, Ci, out ii))
                                {
                                    // Setting iPredelU ticks the matching range button through
                                    // onPredelU.
                                    iPredelU = (byte)ii;
                                }
                                if (int.TryParse(_textRead.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out ii))
                                {
                                    iTizm = ii;
                                }
                                break;
                            case "Zatuh":
                                if (double.TryParse(_textRead.GetAttribute("R1"), NumberStyles.Number, Ci, out dd))
                                {
                                    dR1 = dd;
                                }
                                if (double.TryParse(_textRead.GetAttribute("R2"), NumberStyles.Number, Ci, out dd))
                                {
                                    dR2 = dd;
                                }
                                break;
                            case "Pribors":
                                if (int.TryParse(_textRead.GetAttribute("In"), NumberStyles.Integer, Ci, out ii))
                                {
                                    iCheckPribor = (byte)ii;
                                }
                                break;
                            // Both element names are read the same way. Data_Graph elements are
                            // read until the parent's end tag or any other element.
                            case "Data_Graph_AFC_T_v2":
                            case "Data_Graph_AFC_T_N_v2":
                                int iCountGraphOut = 0;
                                if (double.TryParse(_textRead.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dd) && oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
                                {
                                    ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y = dd;
                                    oxypGraphAFC_T_N.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphAFC_T_N.Model.Axes[0].Title));
                                }
                                if (int.TryParse(_textRead.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out ii))
                                {
                                    iCountGraphOut = ii;
                                }
                                if (iCountGraphOut >= 1)
                                {
                                    while (_textRead.Read())
                                    {
                                        if (_textRead.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (_textRead.NodeType != XmlNodeType.Element)
                                            continue;
                                        if (_textRead.Name != "Data_Graph")
                                            break;
                                        int iCountRead = 0;

                                        // The series index comes from the caller, not from the
                                        // file's N: 255 → 0, otherwise the number minus 1. So a
                                        // file saved from series 2 and opened from the menu fills
                                        // series 1.
                                        if (byLoadGraph == 255)
                                        {
                                            byLoadGraph = 0;
                                        }
                                        else
                                        {
                                            byLoadGraph--;
                                        }

                                        // A target index beyond the plot's series ends reading of
                                        // this element; otherwise the target is cleared before the
                                        // new points go in.
                                        if (oxypGraphAFC_T_N == null || oxypGraphAFC_T_N.Model == null || oxypGraphAFC_T_N.Model.Series == null || oxypGraphAFC_T_N.Model.Series.Count <= byLoadGraph)
                                            break;
                                        ((OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[byLoadGraph])).Points.Clear();
                                        if (int.TryParse(_textRead.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out ii))
                                        {
                                            iCountRead = ii;
                                        }
                                        // Point elements are written self-closing, so the first
                                        // end tag met here is </Data_Graph>, which ends this
                                        // series. A non-Point element also ends it.
                                        if (iCountRead >= 1)
                                        {
                                            while (_textRead.Read())
                                            {
                                                if (_textRead.NodeType == XmlNodeType.EndElement)
                                                    break;
                                                if (_textRead.NodeType == XmlNodeType.Element)
                                                {
                                                    if (_textRead.Name != "Point")
                                                        break;
                                                    double X;
                                                    double Y;
                                                    if (proc.ReadDoubleTryParse(_textRead, "X", out dd))
                                                    {
                                                        X = dd;
                                                        if (proc.ReadDoubleTryParse(_textRead, "Y", out dd))
                                                        {
                                                            Y = dd;
                                                            // Points are added by 1-based number and converted
                                                            // to dB in dB mode.
                                                            AddPointToGraphAFC_T_N(byLoadGraph + 1, X, Y);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;

                            // This form carries N on each Data_Graph, so several series can be
                            // restored, each to its own index.
                            case "Data_Graph_AFC_T_N":
                                {
                                    int iCountGraphOut2 = 0;
                                    if (double.TryParse(_textRead.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dd) && oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
                                    {
                                        ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y = dd;
                                        oxypGraphAFC_T_N.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphAFC_T_N.Model.Axes[0].Title));
                                    }
                                    if (int.TryParse(_textRead.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out ii))
                                    {
                                        iCountGraphOut2 = ii;
                                    }
                                    if (iCountGraphOut2 >= 1)
                                    {
                                        while (_textRead.Read())
                                        {
                                            if (_textRead.NodeType == XmlNodeType.EndElement)
                                                break;
                                            if (_textRead.NodeType != XmlNodeType.Element)
                                                continue;
                                            if (_textRead.Name != "Data_Graph")
                                                break;
                                            int N = 0;
                                            int iCountRead = 0;
                                            // A missing N sends the points to the first series.
                                            if (int.TryParse(_textRead.GetAttribute("N"), NumberStyles.Integer, Ci, out ii))
                                            {
                                                N = ii;
                                            }
                                            if (oxypGraphAFC_T_N == null || oxypGraphAFC_T_N.Model == null || oxypGraphAFC_T_N.Model.Series == null || oxypGraphAFC_T_N.Model.Series.Count <= N)
                                                break;
                                            ((OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[N])).Points.Clear();
                                            if (int.TryParse(_textRead.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out ii))
                                            {
                                                iCountRead = ii;
                                            }
                                            if (iCountRead >= 1)
                                            {
                                                while (_textRead.Read())
                                                {
                                                    if (_textRead.NodeType == XmlNodeType.EndElement)
                                                        break;
                                                    if (_textRead.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (_textRead.Name != "Point")
                                                            break;
                                                        double X;
                                                        double Y;
                                                        if (proc.ReadDoubleTryParse(_textRead, "X", out dd))
                                                        {
                                                            X = dd;
                                                            if (proc.ReadDoubleTryParse(_textRead, "Y", out dd))
                                                            {
                                                                Y = dd;
                                                                AddPointToGraphAFC_T_N(N + 1, X, Y);
                                                            }
                                                        }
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
                _textRead.Close();
            }
            catch (Exception xe)
            {
                // Errors are logged and shown to the user; points read before the error stay on
                // the graph.
                Console.WriteLine("загрузка графика АЧХ  " + xe.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + xe.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return boRet;
        }

        /// <summary>
        /// Adapts the range controls to the input code. Codes 0 (3 V / 300 V), 2 (100 mA / 1 A) and
        /// 4 (1 V / 100 V) show the selectors; codes 1 and 3 hide them. It then sets the unit mode:
        /// codes 1 and 2 force volt/ampere mode and lock the checkbox. The cable and
        /// input-resistance panels show only for input 4, and the unit is applied again.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;
                case 2:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    // Code 1 keeps the current-range labels but hides and disables the selectors.
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
            }
            // The unit rule uses iCheckPribor, which every caller also passes as iPribor.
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
                default: break;
            }
            // Codes above 4 leave the cable panel as it was.
            if (iCheckPribor == 4)
                spCк.Visibility = Visibility.Visible;
            else if (iCheckPribor <= 3)
                spCк.Visibility = Visibility.Collapsed;
            // Applying the unit again runs Axe_dB_V_Title, which clears the graphs unless boLoad
            // is set.
            if (cbGraph_dB_V)
            {
                cb_dB_V_Checked(null, null);
            }
            else
            {
                cb_dB_V_Unchecked(null, null);
            }

            spRizm.Visibility = iPribor == 4 ? Visibility.Visible : Visibility.Collapsed;
            // The range panel follows the visibility set on LoPredel above.
            wpAFC_T_N_Predel.Visibility = LoPredel.Visibility;

        }

        /// <summary>
        /// Maps the ticked input radio button to a code (U_LF 0, I_LF 1, I_HF 2, U_HF 3, otherwise
        /// 4) and adapts the range controls.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            byte cp = 4;
            if (winAFC_T_N.rb_in_U_LF.IsChecked != null && (bool)winAFC_T_N.rb_in_U_LF.IsChecked)
            {
                cp = 0;
            }
            else if (winAFC_T_N.rb_in_I_LF.IsChecked != null && (bool)winAFC_T_N.rb_in_I_LF.IsChecked)
            {
                cp = 1;
            }
            else if (winAFC_T_N.rb_in_I_HF.IsChecked != null && (bool)winAFC_T_N.rb_in_I_HF.IsChecked)
            {
                cp = 2;
            }
            else if (winAFC_T_N.rb_in_U_HF.IsChecked != null && (bool)winAFC_T_N.rb_in_U_HF.IsChecked)
            {
                cp = 3;
            }
            else
            {
                cp = 4;
            }
            iCheckPribor = cp;
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        /// <summary>
        /// Clears all five input radio buttons, ticks the one for the current code, then adapts the
        /// range controls. It runs after a file has been loaded.
        /// </summary>
        private void onSetIzmeritel()
        {
            winAFC_T_N.rb_in_U_LF.IsChecked = winAFC_T_N.rb_in_U_HF.IsChecked = winAFC_T_N.rb_in_I_LF.IsChecked = winAFC_T_N.rb_in_I_HF.IsChecked = winAFC_T_N.rb_in_izm1.IsChecked = false;
            switch (iCheckPribor)
            {
                case 3: winAFC_T_N.rb_in_U_HF.IsChecked = true; break;
                case 4: winAFC_T_N.rb_in_izm1.IsChecked = true; break;
                case 0: winAFC_T_N.rb_in_U_LF.IsChecked = true; break;
                case 1: winAFC_T_N.rb_in_I_LF.IsChecked = true; break;
                case 2: winAFC_T_N.rb_in_I_HF.IsChecked = true; break;
                default:
                    break;
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the plot as PNG to a path chosen through proc.GetFilename (slot 62) and opens its
        /// folder. Nothing happens when no path comes back.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string fileName = proc.GetFilename((byte)62, ".png files|*.png", "png", true);
            if (fileName != null)
            {
                this.oxypGraphAFC_T_N.SaveBitmap(fileName, 0, 0, null);
                proc.OpenContainingFolder(fileName);
            }
        }

        private void oxypGraphAFC_T_N_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Shows the plotted data as a table. If no series has any points, only a notice is shown.
        /// Otherwise the plot is saved as XAML to a temporary file (errors ignored), and
        /// wTableGraph opens modally with that file, the plot size, the test number and date, and
        /// the model.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T_N == null || oxypGraphAFC_T_N.Model == null)
                return;
            if (oxypGraphAFC_T_N.Model.Series == null)
                return;
            // Sums the points over every series, casting each series to LineSeries.
            int n = oxypGraphAFC_T_N.Model.Series.Select(t => (LineSeries)t).Select(LS => LS.Points.Count).Sum();
            if (n == 0)
            {
                MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
                return;
            }
            // The temporary file name comes from proc.CheckCreateTmpFile.
            string fname = proc.CheckCreateTmpFile("rethf64.tmp", (byte)0, (byte)1);
            try
            {
                this.oxypGraphAFC_T_N.SaveXaml(fname);
            }
            catch (Exception)
            {
            }
            common_proc.wTableGraph w = new common_proc.wTableGraph();
            w.GraphHeight = this.oxypGraphAFC_T_N.ActualHeight;
            w.GraphWidth = this.oxypGraphAFC_T_N.ActualWidth;
            w.TypeDG = (byte)1;
            w.PathXamlGraphFile = fname;
            w.DateTimeProv = this.DateTimeProv;
            w.NumberRetomProv = this.NumberRetomProv;
            w.BindData(oxypGraphAFC_T_N.Model, "0.000 NO", (byte)0, (byte)0);
            w.ShowDialog();
        }

        /// <summary>
        /// Prints the current plot model through OxyPlot's XPS exporter.
        /// </summary>
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(oxypGraphAFC_T_N.Model, double.NaN, double.NaN);
        }

        /// <summary>
        /// Replaces the frequency axis with a logarithmic one starting at MIN_FREQ_GEN_1 and keeps
        /// its title. The Y axis is added back first, so Axes[0] stays Y and Axes[1] stays X, the
        /// order every other method indexes by.
        /// </summary>
        private void onAxeLog(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                var ax1 = oxypGraphAFC_T_N.Model.Axes[0];
                var ax2 = oxypGraphAFC_T_N.Model.Axes[1];
                var axLog = new OxyPlot.Axes.LogarithmicAxis
                {
                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                    Title = ax2.Title,
                    MinimumPadding = 0.1, MaximumPadding = 0.1,
                    Minimum = Constants.MIN_FREQ_GEN_1,
                    AbsoluteMaximum = Constants.MAX_FREQ_GEN_1 * 1.2,
                    AbsoluteMinimum = Constants.MIN_FREQ_GEN_1 / 1.1,
                    MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                };
                // The axes are cleared and added again in the order Y, then X.
                oxypGraphAFC_T_N.Model.Axes.Clear();
                oxypGraphAFC_T_N.Model.Axes.Add(ax1);
                oxypGraphAFC_T_N.Model.Axes.Add(axLog);
            }
            oxypGraphAFC_T_N.ResetAllAxes();
        }

        /// <summary>
        /// Replaces the frequency axis with a linear one starting at 0, again keeping Y at index 0.
        /// </summary>
        private void onAxeLin(object sender, RoutedEventArgs e)
        {
            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                var ax1 = oxypGraphAFC_T_N.Model.Axes[0];
                var ax2 = oxypGraphAFC_T_N.Model.Axes[1];
                oxypGraphAFC_T_N.Model.Axes.Clear();
                oxypGraphAFC_T_N.Model.Axes.Add(ax1);
                var axLin = new OxyPlot.Axes.LinearAxis
                {
                    Title = ax2.Title,
                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                    Maximum = double.NaN,
                    Minimum = 0,
                    AbsoluteMaximum = Constants.MAX_FREQ_GEN_1 * 1.2,
                    AbsoluteMinimum = Constants.MIN_FREQ_GEN_1 / 1.1,
                    MinimumPadding = 1e-3,
                    MaximumPadding = 1e-2,
                    MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                };
                oxypGraphAFC_T_N.Model.Axes.Add(axLin);
            }
            oxypGraphAFC_T_N.ResetAllAxes();
        }

        private void oxypGraphAFC_T_N_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Wires up the plot once the window has loaded. It takes the model from the view model,
        /// sets automatic limits and the 'Гц' frequency title, and hooks axis changes and marker
        /// dragging. It then applies the unit mode, subscribes to band and marker changes, titles
        /// the series and blanks the correlation boxes.
        /// </summary>
        private void winAFC_T_N_Loaded(object sender, RoutedEventArgs e)
        {
            PlotModel model = new PlotModel();
            ViewModel_AFC_T model_Short_I_model = (ViewModel_AFC_T)DataContext;
            oxypGraphAFC_T_N.Model = model_Short_I_model.Model;
            if (oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Axes != null && oxypGraphAFC_T_N.Model.Axes.Count > 1)
            {
                oxypGraphAFC_T_N.Model.Axes[0].Maximum = double.NaN;
                oxypGraphAFC_T_N.Model.Axes[0].Minimum = double.NaN;
                oxypGraphAFC_T_N.Model.Axes[1].Title = "Гц";
                oxypGraphAFC_T_N.Model.Axes[1].Maximum = double.NaN;
                oxypGraphAFC_T_N.Model.Axes[1].Minimum = double.NaN;
                if (oxypGraphAFC_T_N.Model.Annotations != null && oxypGraphAFC_T_N.Model.Annotations.Count > 0)
                {
                    // ChangeYAxe and the marker drag handler are attached only when a marker
                    // exists.
                    oxypGraphAFC_T_N.Model.Axes[0].AxisChanged += ChangeYAxe;
                    oxypGraphAFC_T_N.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphAFC_T_N.Model.Axes[0].Title));
                    ((OxyPlot.UIElement)(LineAnnotation)(oxypGraphAFC_T_N.Model.Annotations[0])).MouseMove += OnMoveLine;
                }
            }
            if (cbGraph_dB_V)
            {
                cb_dB_V_Checked(null, null);
            }
            else
            {
                cb_dB_V_Unchecked(null, null);
            }
            model_Short_I_model.PolosasChanged += OnPolosa;
            model_Short_I_model.AnnotationChanged += OnAnnotation;
            SetTitleActiveGraph(1, "");
            ClearParam();
        }

        /// <summary>
        /// Toggles the correlation worker. Starting blanks the results, runs DoAFC_T_N_Calc on a
        /// new thread and busy-waits up to 5 s for it to come alive. Stopping sets boStopCalc,
        /// waits 100 ms and aborts the thread.
        /// </summary>
        private void OnCalcGraph(object sender, RoutedEventArgs e)
        {
            boCalc = !boCalc;
            btnCalcGraph.Content = boCalc ? "Идет  расчёт" : "Рассчитать";
            if (boCalc == true)
            {
                ClearParam();
                boStopCalc = false;
                ThreadAFC_T_N_Calc = new Thread(new ThreadStart(DoAFC_T_N_Calc));
                ThreadAFC_T_N_Calc.Start();
                double dDelay = 5;
                DateTime dtStartTest = DateTime.Now;
                while (!ThreadAFC_T_N_Calc.IsAlive)
                {
                    if ((DateTime.Now - dtStartTest).TotalMilliseconds / 1000 > dDelay)
                    {
                        MessageBox.Show("Запуск процедуры измерения АЧХ не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("AFC_T_N: Ждём запуска thread расчёта корреляции...");
                }
            }
            else
            {
                // Only the correlation thread is stopped; a sweep running beside it goes on.
                boStopCalc = true;
                if (ThreadAFC_T_N_Calc != null)
                {
                    ThreadAFC_T_N_Calc.Join(100);
                    ThreadAFC_T_N_Calc.Abort();
                }
                ThreadAFC_T_N_Calc = null;
            }
        }

        /// <summary>
        /// Writes the placeholder into all fifteen correlation boxes.
        /// </summary>
        void ClearParam()
        {
            Param_1_12 = Param_2_12 = Param_3_12 = Param_4_12 = Param_5_12 = Param_1_23 = Param_2_23 = Param_3_23 = Param_4_23 = Param_5_23 = Param_1_13 = Param_2_13 = Param_3_13 = Param_4_13 = Param_5_13 = "---";
        }

        /// <summary>
        /// Worker-thread body. It computes the correlation coefficient for the series pairs 1–2,
        /// 2–3 and 1–3, over the whole range and four bands, and writes each result into its Param
        /// box on the UI thread. If not stopped, it calls OnCalcGraph at the end, which toggles
        /// boCalc back and relabels the button.
        /// </summary>
        public void DoAFC_T_N_Calc()// работа в цикле КОРРЕЛЯЦИИ
        {
            string st = "Начинаем расчитывать корреляцию";
            string st2 = st;

            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, st2);
            }));
            DateTime dtStart = DateTime.Now;
            DateTime dtStart2 = dtStart;

            TimeSpan ts = DateTime.Now - dtStart2;

            double ccf = 0;
            // do … while (false) runs once and lets any failing step leave with break.
            do
            {
                // A result is shown only when CalcCCF succeeds. A failure with ccf = 0, such as no
                // points or no matching pair in the band, skips that box. A failure with ccf =
                // double.MinValue, such as fewer series than the pair needs, ends the whole run.
                if (CalcCCF(1, 2, ref ccf))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_1_12 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(2, 3, ref ccf))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_1_23 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 3, ref ccf))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_1_13 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                // Band 2: upper bound 2000 Hz, no lower bound.
                if (CalcCCF(1, 2, ref ccf, double.MinValue, 2000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_2_12 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(2, 3, ref ccf, double.MinValue, 2000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_2_23 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 3, ref ccf, double.MinValue, 2000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_2_13 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                // Bands 3–5 cover 2000–20000, 20000–400000 and 400000–1200000 Hz. Because the
                // bounds are inclusive, a point at exactly 20000 Hz counts in both bands 3 and 4.
                if (CalcCCF(1, 2, ref ccf, 2000, 20000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_3_12 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(2, 3, ref ccf, 2000, 20000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_3_23 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 3, ref ccf, 2000, 20000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_3_13 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 2, ref ccf, 20000, 400000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_4_12 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(2, 3, ref ccf, 20000, 400000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_4_23 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 3, ref ccf, 20000, 400000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_4_13 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 2, ref ccf, 400000, 1200000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_5_12 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(2, 3, ref ccf, 400000, 1200000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_5_23 = cc.ToString();
                    }));
                }
                else if (ccf < double.MinValue / 2)
                    break;

                if (CalcCCF(1, 3, ref ccf, 400000, 1200000))
                {
                    Double cc = ccf;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        Param_5_13 = cc.ToString();
                    }));
                }
            } while (false);

            ts = DateTime.Now - dtStart;
            st = string.Format("Расчет корреляции закончен за {0} сек", ts.TotalSeconds);
            string st1 = st;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg(10001, 1, st1);
            }));
            // On normal completion OnCalcGraph is called on the UI thread to switch the toggle
            // off; after a stop request, the caller has already done that.
            if (!boStopCalc)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    OnCalcGraph(null, null);
                }));
            }
        }

        /// <summary>
        /// Pearson correlation of the Y values of series i1 and i2 (1-based). The series are walked
        /// together by index, and a pair counts only when both X values lie in [Fmin, Fmax] and
        /// differ by less than 0.5 Hz. The whole computation runs inside Dispatcher.Invoke, so the
        /// points are read on the UI thread. On success it returns true with ccf set.
        /// </summary>
        private bool CalcCCF(int i1, int i2, ref double ccf, double Fmin = double.MinValue, double Fmax = double.MaxValue)
        {
            bool boret = true;
            double CCF = double.MinValue;
            Dispatcher.Invoke((Action)(() =>
            {
                // The series count must reach the larger index; otherwise ccf comes back as
                // double.MinValue.
                if (oxypGraphAFC_T_N != null && oxypGraphAFC_T_N.Model != null && oxypGraphAFC_T_N.Model.Series != null && oxypGraphAFC_T_N.Model.Series.Count >= Math.Max(i1, i2))
                {
                    try
                    {
                        OxyPlot.Series.LineSeries LS1 = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[i1 - 1]);
                        OxyPlot.Series.LineSeries LS2 = (OxyPlot.Series.LineSeries)(oxypGraphAFC_T_N.Model.Series[i2 - 1]);


                        if (LS1.Points.Count > 0 && LS2.Points.Count > 0)
                        {
                            double X1 = LS1.Points[0].X;
                            double X2 = LS2.Points[0].X;
                            double Y1 = LS1.Points[0].Y;
                            double Y2 = LS2.Points[0].Y;
                            int ii1 = 0;
                            int ii2 = 0;

                            int iSum1 = 0;
                            int iSum2 = 0;

                            double SredY1 = 0;
                            double SredY2 = 0;
                            // First pass: sums the Y values of every matching pair to get the two
                            // means.
                            do
                            {
                                if (boStopCalc)
                                {
                                    boret = false;
                                    break;
                                }
                                X1 = LS1.Points[ii1].X;
                                X2 = LS2.Points[ii2].X;
                                // Points outside the band are skipped without a message. In-band
                                // points whose frequencies differ by 0.5 Hz or more are logged and
                                // left out.
                                if (X1 >= Fmin && X2 >= Fmin && X1 <= Fmax && X2 <= Fmax)
                                {
                                    // Pairs are formed by position only, so the two series must
                                    // hold the same frequencies in the same order to match.
                                    if (Math.Abs(X1 - X2) < 0.5)
                                    {
                                        Y1 = LS1.Points[ii1].Y;
                                        SredY1 += Y1;
                                        Y2 = LS2.Points[ii2].Y;
                                        SredY2 += Y2;
                                        iSum1++;
                                        iSum2++;
                                    }
                                    else
                                    {
                                        string Yzero = string.Format("{4}-{5} Fmin {6:0.0}-Fmax {7:0.0} не совпали частоты {0}-{1}Гц {2}-{3}Гц", ii1 - 1, X1, ii2 - 1, X2, i1, i2, Fmin > double.MinValue / 2 ? Fmin / 1000.0 : 0, Fmax < double.MaxValue / 2 ? Fmax / 1000.0 : 2500.0);
                                        Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            SendMsg(10001, 1, Yzero);
                                        }));
                                    }
                                }
                                ii1++;
                                ii2++;
                            } while (ii1 < LS1.Points.Count && ii2 < LS2.Points.Count);

                            // The mean divides by the count of matched pairs. Example: Y values 2
                            // and 4 give 6 / 2 = 3.
                            if (iSum1 > 0)
                                SredY1 = SredY1 / iSum1;
                            else
                            {
                                // No in-band pairs: ccf is 0 and the call returns false.
                                CCF = 0;
                                boret = false;
                                return;
                            }
                            if(iSum2>0)
                                SredY2 = SredY2 / iSum2;
                            else
                            {
                                CCF = 0;
                                boret = false;
                                return;
                            }
                            string Yzero2 = string.Format("{4}-{5} среднее в диап Fmin {6:0.0}-Fmax {7:0.0}  тчк {0} - ср1 {1} тчк {2} - ср2 {3}", iSum1 - 1, SredY1, iSum2 - 1, SredY2, i1, i2, Fmin > double.MinValue / 2 ? Fmin / 1000.0 : 0, Fmax < double.MaxValue / 2 ? Fmax / 1000.0 : 2500.0);
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                SendMsg(10001, 1, Yzero2);
                            }));
                            // Second pass over the same pairs: accumulates the centred cross
                            // product and both centred sums of squares.
                            double CCF_Numerator = 0;
                            double CCF_Denominator_sqr1 = 0;
                            double CCF_Denominator_sqr2 = 0;
                            
                            ii1 = ii2 = 0;
                            do
                            {
                                if (boStopCalc)
                                {
                                    boret = false;
                                    break;
                                }
                                X1 = LS1.Points[ii1].X;
                                X2 = LS2.Points[ii2].X;
                                if (X1 >= Fmin && X2 >= Fmin && X1 <= Fmax && X2 <= Fmax)
                                {
                                    if (Math.Abs(X1 - X2) < 0.5)
                                    {
                                        Y1 = LS1.Points[ii1].Y;
                                        Y2 = LS2.Points[ii2].Y;

                                        double Txx = Y1 - SredY1;
                                        double Tyy = Y2 - SredY2;
                                        CCF_Numerator += (Txx * Tyy);
                                        CCF_Denominator_sqr1 += (Txx * Txx);
                                        CCF_Denominator_sqr2 += (Tyy * Tyy);
                                    }
                                    else
                                    {
                                        string Yzero = string.Format("{4}-{5} Fmin {6:0.0}-Fmax {7:0.0}   не совпали частоты {0}-{1}Гц {2}-{3}Гц", ii1 - 1, X1, ii2 - 1, X2, i1, i2, Fmin > double.MinValue / 2 ? Fmin / 1000.0 : 0, Fmax < double.MaxValue / 2 ? Fmax / 1000.0 : 2500.0);
                                        Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            SendMsg(10001, 1, Yzero);
                                        }));
                                    }
                                }
                                ii1++;
                                ii2++;
                            } while (ii1 < LS1.Points.Count && ii2 < LS2.Points.Count);
                            // Example: Y1 = 1, 2, 3 and Y2 = 2, 4, 6 have means 2 and 4 and
                            // deviations −1, 0, 1 and −2, 0, 2. The numerator is 4 and the
                            // denominator √2 × √8 = 4, so CCF = 1. The denominator passes through
                            // proc.CheckZero with 0.000001; a constant series makes its sum of
                            // squares 0.
                            CCF = CCF_Numerator / proc.CheckZero(Math.Sqrt(CCF_Denominator_sqr1) * Math.Sqrt(CCF_Denominator_sqr2), 0.000001);
                            string Yzero3 = string.Format("{1}-{2}   CCF {0} в диап Fmin {3:0.0}-Fmax {4:0.0}", CCF, i1, i2, Fmin > double.MinValue / 2 ? Fmin / 1000.0 : 0, Fmax < double.MaxValue / 2 ? Fmax / 1000.0 : 2500.0);
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                SendMsg(10001, 1, Yzero3);
                            }));

                        }
                        else
                        {
                            // No points in either series: ccf is 0 and the call returns false, so
                            // the caller moves on.
                            CCF = 0;
                            boret = false;
                        }
                    }
                    catch
                    {
                        // Any exception fails this call and sets boStopCalc, so each later CalcCCF
                        // in the run fails at its first check.
                        boret = false;
                        boStopCalc = true;
                    }
                }
                else
                {
                    // Too few series: CCF keeps its double.MinValue start, which tells
                    // DoAFC_T_N_Calc to end the run.
                    boret = false;
                }
            }));
            // ccf is written after Invoke returns, so the caller sees the value computed on the UI
            // thread.
            ccf = CCF;
            return boret;
        }
    }
}
