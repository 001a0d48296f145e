/*
 * Runs a frequency sweep that measures four RMS voltages at each generator frequency, with an
 * output contact in two states, turns them into an attenuation value in dB and plots it against
 * frequency on an OxyPlot chart. Control moves through ReceiveMsg: mediator messages carrying
 * readings or contact confirmations advance iStep through 11, 112, 12 and 122. Command 105 then
 * computes and plots the point, and command 24 moves the generator to the next frequency. A
 * background thread in DoФП starts the first point and skips any point that stalls for more than 3
 * s, doing its work on the UI thread through Dispatcher.Invoke. AutoShot starts and stops the
 * sweep, and Start_Stop runs a separate continuous mode during which the sweep handlers return
 * without acting. The class also validates the entered limits, turns a horizontal marker's
 * crossings with the active curve into a bandwidth, saves and loads settings and curves as XML,
 * and holds a synthetic sine and FFT test path on its own threads.
 */
using proc_func_const;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using common_proc;
using DrvRetHF64;
using OxyPlot;
using Proc;

namespace RetomHF64_HAND
{
    public partial class ФП_Aнс_линия : WindowPribor
    {
        /// <summary>
        /// Selects the measuring input: onIzmeritel sets it to 0–4 from the radio buttons,
        /// onSetIzmeritel does the reverse, and SetTextForPredel, Start_Stop and AutoShot branch on
        /// it. The constructor sets it to 3.
        /// </summary>
        private byte _iCheckPribor = 0x00;
        public byte iCheckPribor { get { return _iCheckPribor; } set { _iCheckPribor = value; } }

        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        private DateTime startTime_GetRMS = DateTime.Now;
        /// <summary>
        /// One-based index of the series that receives sweep points. In overlay mode AutoShot
        /// advances it on each start so successive runs draw on successive series; otherwise it is
        /// forced to 1.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        /// <summary>
        /// This window's slot in the parent window's arrboStart array, passed to the constructor.
        /// AutoShot skips this slot when it checks whether another sweep window is already running,
        /// and writes this window's own state into it.
        /// </summary>
        private int iCountФП = -1;
        private int icountprov;

        #region Ошибки
        private bool bo1111 = false;
        /// <summary>
        /// While false, ReceiveMsg drops the readings that arrive as messages 121 and 180 before
        /// looking at their values.
        /// </summary>
        public bool boE = true;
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
        /// <summary>
        /// Each vErr property mirrors one error label: assigning it pushes the new Visibility to
        /// that label at once, so CheckErrorsParam only has to assign values for the window to
        /// update.
        /// </summary>
        public Visibility vErr { get { return _vErr; } set { _vErr = value; UpdateVisibleDataFrameworkElement(lbErr); } }
        public Visibility vErr1 { get { return _vErr1; } set { _vErr1 = value; UpdateVisibleDataFrameworkElement(lbErr1); } }
        public Visibility vErr2 { get { return _vErr2; } set { _vErr2 = value; UpdateVisibleDataFrameworkElement(lbErr2); } }
        public Visibility vErr3 { get { return _vErr3; } set { _vErr3 = value; UpdateVisibleDataFrameworkElement(lbErr3); } }
        public Visibility vErr4 { get { return _vErr4; } set { _vErr4 = value; UpdateVisibleDataFrameworkElement(lbErr4); } }
        public Visibility vErr5 { get { return _vErr5; } set { _vErr5 = value; UpdateVisibleDataFrameworkElement(lbErr5); } }
        public Visibility vErr6 { get { return _vErr6; } set { _vErr6 = value; UpdateVisibleDataFrameworkElement(lbErr6); } }
        public Visibility vErr7 { get { return _vErr7; } set { _vErr7 = value; UpdateVisibleDataFrameworkElement(lbErr7); } }
        public Visibility vErr8 { get { return _vErr8; } set { _vErr8 = value; UpdateVisibleDataFrameworkElement(lbErr8); } }
        public Visibility vErr9 { get { return _vErr9; } set { _vErr9 = value; UpdateVisibleDataFrameworkElement(lbErr9); } }
        #endregion

        /// <summary>
        /// проверка на неверно установленные параметры (ошибки), вид элементов обновляется через сетеры, как у биндинга
        /// </summary>
        /// <returns></returns>
        public override bool CheckErrorsParam()
        {
            // The base result is not used; the return value below depends only on the rules in
            // this method.
            base.CheckErrorsParam();
            // Start must be strictly below stop, so equal frequencies also show lbErr1.
            vErr1 = dF1 >= dF2 ? Visibility.Visible : Visibility.Collapsed;
            // dF1min/dF1max bound the start frequency, dF2min/dF2max the stop frequency and
            // dU1min/dU1max the generator voltage. A value outside its bound shows its own label.
            vErr3 = dF1 > dF1max ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = dF1 < dF1min ? Visibility.Visible : Visibility.Collapsed;
            vErr5 = dF2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = dF2 < dF2min ? Visibility.Visible : Visibility.Collapsed;
            vErr6 = dU > dU1max ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = dU < dU1min ? Visibility.Visible : Visibility.Collapsed;
            // The step must be positive and no wider than the span. With 100000–150000 Hz the span
            // is 50000, so a step of 1000 passes, while 60000 or 0 shows lbErr8.
            vErr8 = Math.Abs(dF1 - dF2) < dF || dF <= 0 ? Visibility.Visible : Visibility.Collapsed;
            // The aggregate flag also counts vErr9, which this method never computes, so whatever
            // vErr9 holds still blocks starting.
            vErr = vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible || vErr4 == Visibility.Visible || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible || vErr7 == Visibility.Visible || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            if (btnStartStop != null)
            {
                // The start button is enabled only when no error label is visible, so invalid
                // parameters stop a sweep from starting. The null check lets this run from setters
                // called before the controls exist.
                btnStartStop.IsEnabled = (vErr == Visibility.Collapsed);
            }
            return vErr == Visibility.Collapsed;
        }

        private double _dF1_ = 20;
        /// <summary>
        /// Each of these four setters refreshes its text box and re-runs CheckErrorsParam.
        /// Assigning several values one after another, as LoadXmlFileGraph does, may therefore show
        /// an error briefly until the matching value arrives.
        /// </summary>
        public double dF1 { get { return _dF1_; } set { _dF1_ = value; UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); } }
        private double _dF2_ = 1200000;
        public double dF2 { get { return _dF2_; } set { _dF2_ = value; UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); } }
        private double _dF_ = 10000;
        public double dF { get { return _dF_; } set { _dF_ = value; UpdateDataFrameworkElement(tbF); CheckErrorsParam(); } }
        private double _dU_ = (double)(0.5);
        public double dU { get { return _dU_; } set { _dU_ = value; UpdateDataFrameworkElement(tbU); CheckErrorsParam(); } }
        private double _dR1_ = 75;
        /// <summary>
        /// dR1 and dR2 are not checked by CheckErrorsParam. They feed proc.ConvertVTodB in
        /// _3dB_Click and are written to the XML file.
        /// </summary>
        public double dR1 { get { return _dR1_; } set { _dR1_ = value; UpdateDataFrameworkElement(tbR1); } }
        private double _dR2_ = 75;
        public double dR2 { get { return _dR2_; } set { _dR2_ = value; UpdateDataFrameworkElement(tbR2); } }
        public double dUadc2 { get; set; }
        private int _iTizm = 0;
        /// <summary>
        /// iTizm, iRin and iRout hold combo-box indices. iTizm goes to StartIn1_U and StartIn2,
        /// iRin is sent as message 20/21, and iRout is sent one-based as 10/29.
        /// </summary>
        public int iTizm { get { return _iTizm; } set { _iTizm = value; UpdateDataFrameworkElement(cbT_Izm); } }
        private int _iRin = 0;
        public int iRin { get { return _iRin; } set { _iRin = value; UpdateDataFrameworkElement(cbRin_Izm); } }
        private int _iRout = 0;
        public int iRout { get { return _iRout; } set { _iRout = value; UpdateDataFrameworkElement(cbRout_Gen); } }
        /// <summary>
        /// Sent as message 20/56 in Start_Stop after rounding by adding 0.5 and truncating, so 48
        /// stays 48 and 48.6 becomes 49.
        /// </summary>
        public double dTizm { get; set; }

        private double _dFtek_ = double.MinValue;
        /// <summary>
        /// Outside the first point, a value below dF1 is raised to dF1: with dF1 = 100000,
        /// assigning 99000 stores 100000. While boFirstPoint is true, the value is stored as given
        /// and the text box is not refreshed.
        /// </summary>
        public double dFtek { get { return _dFtek_; } set { _dFtek_ = ((value < dF1) && (!boFirstPoint)) ? dF1 : value; if (!boFirstPoint)UpdateDataFrameworkElement(tbFtek); } }
        private double _dUtek_з_ = double.MinValue;
        /// <summary>
        /// These setters refresh controls, so ReceiveMsg assigns them inside Dispatcher.Invoke.
        /// double.MinValue means no reading, and AutoShot resets them to it on every start and
        /// stop.
        /// </summary>
        public double dUtek_з { get { return _dUtek_з_; } set { _dUtek_з_ = value; proc.UpdateDataFrameworkElement(tbUtek_з); } }
        private double _dUtek_р_ = double.MinValue;
        public double dUtek_р { get { return _dUtek_р_; } set { _dUtek_р_ = value; proc.UpdateDataFrameworkElement(tbUtek_р); } }
        private double _dUhf_tek_з_ = double.MinValue;
        public double dUhf_tek_з { get { return _dUhf_tek_з_; } set { _dUhf_tek_з_ = value; proc.UpdateDataFrameworkElement(tbUhf_tek_з); } }//напряжение замкнут
        private double _dUhf_tek_р_ = double.MinValue;
        public double dUhf_tek_р { get { return _dUhf_tek_р_; } set { _dUhf_tek_р_ = value; proc.UpdateDataFrameworkElement(tbUhf_tek_р); } }//напряжение разомкнут
        private double _dZtek_ = double.MinValue;
        /// <summary>
        /// Holds the last corrected attenuation in dB, the value that was plotted for the current
        /// frequency.
        /// </summary>
        public double dZtek { get { return _dZtek_; } set { _dZtek_ = value; UpdateDataFrameworkElement(tbZtek); } }
        private double _dAout_ = double.MinValue;
        /// <summary>
        /// Shows the generator amplitude; AutoShot sets it to dU when the generator is started.
        /// </summary>
        public double dAout { get { return _dAout_; } set { _dAout_ = value; UpdateDataFrameworkElement(tbAout); } }

        /// <summary>
        /// The four bandwidth results are filled by OnAnnotation, or by OnPolosa for dFpolosa
        /// alone. double.MinValue means the marker crossed the active curve fewer than two times.
        /// </summary>
        private double _dFpolosa_Central = double.MinValue;
        public double dFpolosa_Central { get { return _dFpolosa_Central; } set { _dFpolosa_Central = value; UpdateDataFrameworkElement(tbFpolosa_Central); } }
        private double _dFpolosa_Left = double.MinValue;
        public double dFpolosa_Left { get { return _dFpolosa_Left; } set { _dFpolosa_Left = value; UpdateDataFrameworkElement(tbFpolosa_Left); } }
        private double _dFpolosa_Right = double.MinValue;
        public double dFpolosa_Right { get { return _dFpolosa_Right; } set { _dFpolosa_Right = value; UpdateDataFrameworkElement(tbFpolosa_Right); } }
        private double _dFpolosa_ = double.MinValue;
        public double dFpolosa { get { return _dFpolosa_; } set { _dFpolosa_ = value; UpdateDataFrameworkElement(tbFpolosa); } }

        double Ampl = 0;
        //Предел по напряжению
        private byte _iPredelU = 0x02;
        /// <summary>
        /// The setter calls onPredelU to sync the range radio buttons. For values other than 1 or
        /// 2, onPredelU assigns 2, which re-enters this setter once.
        /// </summary>
        public byte iPredelU { get { return _iPredelU; } set { _iPredelU = value; onPredelU(); } }
        /// <summary>
        /// Static, so all instances share it. In this file it serves only as amplitude A1 of the
        /// first sine in DoCalcSin, set to 15 by the constructor.
        /// </summary>
        public static double dTpause { get; set; }

        //Перерисовка графика: накладывать графики или нет
        private bool _cb3Graph = false;
        /// <summary>
        /// Overlay mode: when true, each new sweep goes to the next series and earlier curves stay;
        /// when false, every start clears all series and uses series 1.
        /// </summary>
        public bool cb3Graph { get { return _cb3Graph; } set { _cb3Graph = value; UpdateDataFrameworkElement(cb_Nalogenie); } }

        private bool _cbGraph_Scan = false;
        /// <summary>
        /// When set, reaching dF2 stops the sweep and a second AutoShot call immediately starts a
        /// new one.
        /// </summary>
        public bool cbGraph_Scan { get { return _cbGraph_Scan; } set { _cbGraph_Scan = value; UpdateDataFrameworkElement(cb_Scan); } }

        private bool _cbGraph_DBV = false;
        /// <summary>
        /// Selects how _3dB_Click places the marker. SetTextForPredel forces it to true for inputs
        /// 1 and 2.
        /// </summary>
        public bool cbGraph_dB_V { get { return _cbGraph_DBV; } set { _cbGraph_DBV = value; UpdateDataFrameworkElement(cb_dB_V); } }

        private double _dС_cable = 200;
        public double dС_cable { get { return _dС_cable; } set { _dС_cable = value; UpdateDataFrameworkElement(tbС_cable); } }

        private bool _cbKompensacia = false;
        public bool cbKompensacia { get { return _cbKompensacia; } set { _cbKompensacia = value; UpdateDataFrameworkElement(cb_Kompensacia); } }

        /// <summary>
        /// The four axis limits are static, so every instance of this window shares the same
        /// values, while each setter refreshes only this instance's text box.
        /// </summary>
        private static double _dXmin = 100000;

        public double dXmin { get { return _dXmin; } set { _dXmin = value; UpdateDataFrameworkElement(minX); } }

        private static double _dXmax = 110000;

        public double dXmax { get { return _dXmax; } set { _dXmax = value; UpdateDataFrameworkElement(maxX); } }

        private static double _dYmin = 0;

        public double dYmin { get { return _dYmin; } set { _dYmin = value; UpdateDataFrameworkElement(minY); } }

        private static double _dYmax = 1;

        public double dYmax { get { return _dYmax; } set { _dYmax = value; UpdateDataFrameworkElement(maxY); } }

        private bool _cbXmin;

        /// <summary>
        /// When any of the four flags is set, points are drawn with fixed limits through
        /// Set_AXES_MinMax instead of autoscaling, and the unchecked limits stay automatic.
        /// </summary>
        public bool cbXmin { get { return _cbXmin; } set { _cbXmin = value; UpdateDataFrameworkElement(cb_minX); } }

        private bool _cbXmax;

        public bool cbXmax { get { return _cbXmax; } set { _cbXmax = value; UpdateDataFrameworkElement(cb_maxX); } }

        private bool _cbYmin;

        public bool cbYmin { get { return _cbYmin; } set { _cbYmin = value; UpdateDataFrameworkElement(cb_minY); } }

        private bool _cbYmax;

        public bool cbYmax { get { return _cbYmax; } set { _cbYmax = value; UpdateDataFrameworkElement(cb_maxY); } }

        /// <summary>
        /// Set when readings are requested and at phase changes; command 105 refuses to compute a
        /// point unless it is true.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// Cleared just before each contact-state command (90/39) and set again by the confirmation
        /// (190/89). Request 111/77 refuses to send while it is false, so readings are never taken
        /// mid-switch.
        /// </summary>
        private volatile bool boReadySend_Gen;
        /// <summary>
        /// These four count the positive readings in phases 11, 12, 112 and 122. A phase ends on
        /// the third (count &gt; 2); each counter is reset when its phase starts, when the range
        /// changes and after each plotted point. They are volatile because message handlers and
        /// DoФП write them from different threads.
        /// </summary>
        private volatile byte bIzmIn1;
        private volatile byte bIzmIn2;
        private volatile byte bIzmIn1_2;
        private volatile byte bIzmIn2_2;
        private const byte countIzm1 = 2;
        private const byte countIzm1_2 = 2;
        private const byte countIzm2 = 2;
        private const byte countIzm2_2 = 2;

        /// <summary>
        /// Sample buffer filled by DoCalcSin and split into blocks by DoCalcFFT; it stays null
        /// until a sine run has been started.
        /// </summary>
        private double[] arr2;
        private Thread ThreadCalcSin;
        /// <summary>
        /// Stop flags polled by the worker loops; RequestStopThread sets both.
        /// </summary>
        private volatile bool boStopCalcSin;
        private Thread ThreadCalcFFT;
        private volatile bool boStopCalcFFT;

        /// <summary>
        /// True while the continuous mode from Start_Stop runs; every sweep handler in ReceiveMsg
        /// returns at once while it is set.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// True while a sweep runs; AutoShot toggles it, and every sweep handler requires it.
        /// </summary>
        private volatile bool boStart_StopФП;
        /// <summary>
        /// Counters of generator steps, computed points and reading requests; AutoShot zeroes them
        /// at start and the handlers increment them.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Mirror flags for the send and read states that DoФП sets on its timeout and the handlers
        /// set as steps complete.
        /// </summary>
        private volatile bool boФП_ReadyRead_Ampl;
        private volatile bool boФП_ReadySend_Gen;
        private Thread ThreadФП;
        /// <summary>
        /// DoФП only idles, resetting its timer, until this is set, and AutoShot sets it only after
        /// the generator has been started.
        /// </summary>
        private volatile bool boStartФП;
        private double dStep;
        /// <summary>
        /// Time of the last progress. Nearly every handler step resets it, so DoФП's timeout
        /// measures time without progress, not time since the point began.
        /// </summary>
        private DateTime startTime_;

        /// <summary>
        /// Sizes used by DoCalcSin after passing through proc.Make2inX; countMaxEl_2 becomes the
        /// length of arr2.
        /// </summary>
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;
        /// <summary>
        /// Starts true so that no stale thread runs; AutoShot clears it before starting DoФП, and
        /// setting it ends DoФП's loop and makes the handlers ignore messages.
        /// </summary>
        private volatile bool boStopФП = true;
        private int iCount20 = 48;
        /// <summary>
        /// Numbers in the XML file are written and parsed with the invariant culture, so a file
        /// saved on one locale loads on another.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        /// <summary>
        /// Set to dF1 at sweep start; it appears only in the log line for each plotted point.
        /// </summary>
        private double dFgen = -1e18;

        /// <summary>
        /// Mediator carries messages to and from the driver side; _iCountФП_ is this window's slot
        /// in the parent's arrboStart.
        /// </summary>
        public ФП_Aнс_линия(GroupMediator Mediator = null, int _iCountФП_ = -1)
        {
            // In any program mode other than 6 the constructor returns before InitializeComponent,
            // so the window has no controls or subscriptions. CheckProgStart reports the same
            // condition.
            if (proc.iTypeStartProg != 6)
            {
                return;
            }
            RTR = 47;
            iCountФП = _iCountФП_;

            iCheckPribor = 0x03;
            // All error flags are cleared before any setter below triggers CheckErrorsParam.
            vErr = vErr1 = vErr2 = vErr3 = vErr4 = vErr5 = vErr6 = vErr7 = vErr8 = vErr9 = Visibility.Collapsed;
            iPredelU = 0x02;

            cbGraph_Scan = false;
            cb3Graph = true;
            cbGraph_dB_V = false;
            cbKompensacia = false;

            dFpolosa_Central =
            dFpolosa_Left =
            dFpolosa_Right = dFpolosa = double.MinValue;

            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";

            dС_cable = 200;
            dR1 = 75;
            dR2 = 75;

            // These defaults are overwritten a few lines further on, so the effective start values
            // are 100000–150000 Hz, step 1000 Hz, 1 V and iRin 1.
            dF1 = 20; //Гц
            dF2 = 1200000; //Гц
            dF = 10000;//Гц
            dU = (double)0.5;

            iTizm = 0;
            iRin = 0x00;
            iRout = 0x00;

            #region прога на отладку Фильтр_Верхних
            // Later assignments win: these replace the start, stop, step and voltage set just
            // above.
            dF1 = 100000;
            dF2 = 150000;
            dF = 1000;
            dU = (double)(1);

            iTizm = 0;
            iRin = 0x01;
            #endregion
            // Sent in Start_Stop as message 20/56.
            dTizm = 48;
            dXmin = 100000;
            dXmax = 110000;

            // Overrides the 100000/110000 assigned just above, so the fixed X limits start at 0
            // and 512.
            dXmin = 0;
            dXmax = 512;

            dYmin = 0;
            dYmax = 1;

            dTpause = 15;
            // Static test-signal parameters for DoCalcSin and DoCalcFFT: second sine amplitude,
            // the two sine frequencies and the FFT centre frequency.
            _dA2 = 20;

            _dF1 = 100000;
            _dF2 = 105000;
            _dFc = 100000;

            // The setters above ran before the controls existed; the refresh helpers and
            // CheckErrorsParam tolerate that.
            InitializeComponent();
            // DoCalcSin multiplies this by 1000, so 2500 gives 2.5 million samples per second.
            sample_rate = 2500;
            mediator = Mediator;
            // Without a mediator nothing is subscribed, and no message ever reaches ReceiveMsg
            // from outside.
            if (mediator != null)
            {
                mediator.SignOnMsg(ReceiveMsg);
            }

            {
                // Axis 0 is the vertical dB axis and axis 1 the horizontal Hz axis. NaN bounds let
                // OxyPlot choose limits from the data.
                if ((oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
                {
                    oxypGraphФП.mm.Model.Axes[0].Title = "дБ";
                    oxypGraphФП.mm.Model.Axes[0].Maximum = double.NaN;
                    oxypGraphФП.mm.Model.Axes[0].Minimum = double.NaN;

                    oxypGraphФП.mm.Model.Axes[1].Title = "Гц";
                    oxypGraphФП.mm.Model.Axes[1].Maximum = double.NaN;
                    oxypGraphФП.mm.Model.Axes[1].Minimum = double.NaN;

                    if ((oxypGraphФП.mm.Model.Annotations != null) && (oxypGraphФП.mm.Model.Annotations.Count > 0))
                    {
                        (oxypGraphФП.mm.Model.Axes[0]).AxisChanged += ChangeYAxe;
                        // Also subscribes ChangeYAxe, which keeps the marker on screen, and
                        // OnMoveLine. The marker label uses a custom format that appends the axis
                        // title, so Y = −3.456 shows as "-3.46 дБ".
                        oxypGraphФП.mm.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y.ToString(String.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                        ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).MouseMove += OnMoveLine;
                    }

                }
            }

            // cbGraph_dB_V was set false above, so the unchecked handler runs. With a null sender
            // it sets the title and lower bound but skips the axis reset.
            if (cbGraph_dB_V)
            {
                cb_dB_V_Checked(null, null);
            }
            else
            {
                cb_dB_V_Unchecked(null, null);

            }
            // Both events come from the chart wrapper mm and refresh the bandwidth fields.
            oxypGraphФП.mm.PolosasChanged += OnPolosa;
            oxypGraphФП.mm.AnnotationChanged += OnAnnotation;
            // Reads the input radio buttons into iCheckPribor and sets up the range panel to
            // match.
            onIzmeritel(null, null);
        }

        /// <summary>
        /// Copies the bandwidth the chart wrapper computed itself (mm.dddd) into dFpolosa.
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {
            if (oxypGraphФП.mm != null)
            {
                dFpolosa = oxypGraphФП.mm.dddd;
            }
        }
        /// <summary>
        /// Computes the bandwidth where the horizontal marker crosses the active curve. It is used
        /// by the annotation event, by _3dB_Click and after loading a file, and any exception
        /// leaves the fields unchanged.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Series != null) && (oxypGraphФП.mm.Model.Series.Count > 0))
            {
                try
                {
                    var series = oxypGraphФП.mm.Model.Series[0] as OxyPlot.Series.LineSeries;
                    // Picks the first series that has points and a title. SetTitleActiveGraph
                    // blanks every other title, so this is the active curve; if none qualifies,
                    // series ends as the last one checked.
                    for (int ikki = 0; ikki < oxypGraphФП.mm.Model.Series.Count; ikki++)
                    {
                        series = oxypGraphФП.mm.Model.Series[ikki] as OxyPlot.Series.LineSeries;
                        if ((series.Points.Count > 0) && (series.Title != String.Empty))
                        {
                            break;
                        }
                    }

                    // An empty series, or a chart with fewer than two axes, leaves the bandwidth
                    // fields as they were.
                    if ((series.Points.Count > 0) && (oxypGraphФП.mm.Model.Axes.Count > 1))
                    {
                        ScreenPoint pOld = new ScreenPoint(series.Points[0].X, series.Points[0].Y);
                        if ((oxypGraphФП.mm.Model.Annotations != null) && (oxypGraphФП.mm.Model.Annotations.Count > 0))
                        {
                            // The marker is modelled as a horizontal segment spanning the visible
                            // X range at the marker's Y value.
                            ScreenPoint lineMin = new ScreenPoint(oxypGraphФП.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y);
                            ScreenPoint lineMax = new ScreenPoint(oxypGraphФП.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y);

                            var resCrossings = new List<ScreenPoint>();

                            // Each segment between consecutive points is tested against the marker
                            // through proc.Crossing. Crossings are collected in point order, which
                            // for a sweep is rising frequency.
                            for (int i = 1; i < series.Points.Count; i++)
                            {
                                ScreenPoint pNew = new ScreenPoint(series.Points[i].X, series.Points[i].Y);
                                ScreenPoint cros;
                                if (proc.Crossing(pOld, pNew, lineMin, lineMax, out cros))
                                {
                                    resCrossings.Add(cros);
                                }

                                pOld = pNew;
                            }

                            // The outermost crossings give the band: crossings at 101000 and
                            // 104000 give width 3000, left 101000, right 104000 and centre 102500.
                            if (resCrossings.Count > 1)
                            {
                                dFpolosa_Left = resCrossings[0].X;
                                dFpolosa_Right = resCrossings[resCrossings.Count - 1].X;
                                dFpolosa = resCrossings[resCrossings.Count - 1].X - resCrossings[0].X;
                                dFpolosa_Central = dFpolosa_Left + (dFpolosa / 2);
                            }
                            else
                            {
                                // With fewer than two crossings there is no band, so all four
                                // fields return to the no-value marker.
                                dFpolosa_Right = dFpolosa = double.MinValue;
                                dFpolosa_Left = dFpolosa_Central = double.MinValue;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Logs the marker's current label as it is dragged.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if (oxypGraphФП.mm.Model.Annotations != null && oxypGraphФП.mm.Model.Annotations.Count > 0)
            {
                Console.WriteLine("Позиция Y =  " + oxypGraphФП.mm.Model.Annotations[0].Text);
            }
            // Marks the mouse event as handled so OxyPlot does not process it further.
            e.Handled = true;
        }

        /// <summary>
        /// The window is usable only in program mode 6, the same condition the constructor checks.
        /// </summary>
        public override bool CheckProgStart()
        {
            return proc.iTypeStartProg == 6;
        }
        private void CheckPredel()
        {
        }

        /// <summary>
        /// Called by the mediator and recursively by itself to chain steps (111/77 requests
        /// readings, 100000/24 steps frequency, 100000/105 plots a point). The base handler always
        /// runs; the rest needs a visible window in mode 6.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible)
                return;
            if (proc.iTypeStartProg != 6)
                return;
            // The type codes decide how oParam1 and oParam2 are read; a null parameter gives
            // TypeCode.Empty.
            TypeCode tc1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tc2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());

            switch (message)
            {
                // Request for the next readings. It is sent only while a sweep runs, the contact
                // is confirmed (boReadySend_Gen), the first point is over and iStep is at least
                // 10.
                case 111:
                    {
                        if (command == 77)
                        {
                            if (!IsVisible) return;
                            if (boStart_Stop) return;
                            if (iStep < 10) return;
                            if (!boReadySend_Gen) return;
                            if (boFirstPoint) return;
                            if (!boStart_StopФП) return;
                            startTime_ = DateTime.Now;
                            // Phases 11 and 12 send the request as message 20/45 and are served by
                            // the 121 handler; phases 112 and 122 send 80/45 and are served by the
                            // 180 handler.
                            if ((iStep == 11) || (iStep == 12))
                            {
                                SendMsg(20, 45);
                            }
                            else
                            {
                                SendMsg(80, 45);
                            }
                            // Arms the read flags that command 105 checks and counts one more
                            // request.
                            boReadyRead_Ampl = true;
                            ui32_MultSendGet++;
                            boФП_ReadyRead_Ampl = true;
                        }
                    }
                    break;
                // A reading for phases 11 and 12. The guards drop it unless boE is true, the
                // window is visible, continuous mode is off, the sweep runs and a phase is active.
                case 121:
                    {
                        if (command == 35)
                        {
                            if (!boE)
                                return;
                            if (!IsVisible)
                                return;
                            if (boStart_Stop)
                                return;
                            if (boStopФП)
                                return;
                            if (iStep < 10)
                                return;
                            if (!boStart_StopФП)
                                return;

                            // Sentinel used when oParam1 is null or of another type. Being
                            // negative, it never advances a phase counter, though it is still
                            // displayed.
                            double _dU_ = -101234;

                            if (oParam1 != null)
                            {
                                if (tc1 == TypeCode.UInt64)
                                {
                                    // A raw UInt64 is scaled as the square root of raw over a
                                    // divisor; message is always 121 here, so DIV_RMS_ADC1 is
                                    // used. A Double is taken as the voltage itself.
                                    _dU_ = Math.Sqrt((ulong)oParam1 / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (tc1 == TypeCode.Double)
                                {
                                    _dU_ = (double)oParam1;
                                }
                            }
                            // The byte in oParam2 only appears in log lines; 0xff means it was
                            // absent.
                            byte comm = 0xff;
                            if (tc2 == TypeCode.Byte)
                            {
                                comm = (byte)oParam2;
                            }

                            #region Изменения
                            // Auto-range for input 1: the current range is read from the driver,
                            // and CalcPredelAuto may change it by ref and return true. The new
                            // range is then sent as message 20/15.
                            bool bPredelChange = false;
                            byte predelADC1 = 0x01;
                            if (
                                (drv != null) &&
                                (((CDrvRetom)drv)._RetomHF64_Parameters_ != null) &&
                                (((CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.ParamADC.bPredel != null)
                                )
                            {
                                predelADC1 = (byte)((CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.ParamADC.bPredel;
                                if (CorrectParam.CalcPredelAuto(20, _dU_, ref predelADC1, 26, (object)drv))
                                {
                                    SendMsg(10001, 1, String.Format("ФП_Aнс_линия на F= {0}, и необходимо изменить предел на {2} для U1 {1} {3}", dFtek, _dU_, predelADC1, iStep));
                                    SendMsg(20, 15, (object)predelADC1);
                                    bPredelChange = true;
                                }
                            }

                            // After a range change the reading is discarded: the active phase
                            // counter restarts, a new request goes out and the handler returns.
                            // Three positive readings are then needed again at the new range.
                            if (bPredelChange)
                            {
                                switch (iStep)
                                {
                                    case 11: bIzmIn1 = 0; break;
                                    case 12: bIzmIn2 = 0; break;
                                }
                                startTime_ = DateTime.Now;
                                ReceiveMsg(111, 77);
                                return;
                            }
                            #endregion
                            // Phase 11 stores the input-1 voltage with the contact in the state
                            // the logs call open (р); phase 12 does the same in the closed state
                            // (з).
                            switch (iStep)
                            {
                                case 11://подали сигнал на замыкание
                                    {
                                        // The property refreshes a control, so it is set on the UI
                                        // thread.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            dUtek_р = _dU_;
                                        }), new object[] { });
                                        // Only positive readings count toward the three a phase
                                        // needs; zero, negative or sentinel values are shown but
                                        // never advance it.
                                        if (_dU_ > 0)
                                        {
                                            bIzmIn1++;
                                            SendMsg(10001, 1, String.Format("Uр {0} {1} bIzmIn1 {3} comm {4}", dUtek_р, iStep, DateTime.Now, bIzmIn1, comm));
                                            // The counter starts at 0, so the third positive
                                            // reading ends the phase. The step moves to 112 with
                                            // its counter cleared, and the contact is not
                                            // switched.
                                            if (bIzmIn1 > 2)
                                            {
                                                boReadyRead_Ampl = true;
                                                SendMsg(10001, 1, String.Format("переход на изм Uвч_р, U1_р={0}", dUtek_р, iStep, DateTime.Now, bIzmIn1));
                                                bIzmIn1_2 = 0;
                                                iStep = 112;
                                                startTime_ = DateTime.Now;
                                            }
                                        }
                                        // Every reading, counted or not, re-arms the timeout and
                                        // asks for the next one. The request uses the current
                                        // iStep, so right after the switch to 112 it goes out as
                                        // 80/45.
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77);
                                    }
                                    break;
                                // Phase 12 also lights inD1 while it records the closed-state
                                // voltage.
                                case 12: //подали сигнал на размыкание
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            inD1.IsChecked = true;
                                            dUtek_з = _dU_;
                                        }), new object[] { });
                                        if (_dU_ > 0)
                                        {
                                            bIzmIn2++;
                                            SendMsg(10001, 1, String.Format("Uз {0} {1} bIzmIn2 {3} comm {4}", dUtek_з, iStep, DateTime.Now, bIzmIn2, comm));
                                            // The third positive closed-state reading moves to
                                            // 122, the closed-state reading on the other input.
                                            if (bIzmIn2 > 2)
                                            {
                                                boReadyRead_Ampl = true;
                                                bIzmIn2_2 = 0;
                                                iStep = 122;
                                                SendMsg(10001, 1, String.Format("переход на изм Uвч_з, U1_з={0}", dUtek_з, iStep, DateTime.Now, bIzmIn2));
                                                startTime_ = DateTime.Now;
                                            }
                                        }
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77);
                                    }
                                    break;
                                default: break;
                            }
                        }
                    }
                    break;
                // A reading for phases 112 and 122, with the same guards as the 121 handler.
                case 180:
                    {
                        if (command == 35)
                        {
                            if (!boE)
                                return;
                            if (!IsVisible)
                                return;
                            if (boStart_Stop)
                                return;
                            if (boStopФП)
                                return;
                            if (iStep < 10)
                                return;
                            if (!boStart_StopФП)
                                return;

                            double _dU_ = -101234;

                            if (oParam1 != null)
                            {
                                if (tc1 == TypeCode.UInt64)
                                {
                                    // message is 180 here, so the ternary always picks
                                    // DIV_RMS_ADC2.
                                    _dU_ = Math.Sqrt((ulong)oParam1 / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (tc1 == TypeCode.Double)
                                {
                                    _dU_ = (double)oParam1;
                                }
                            }
                            byte comm = 0xff;
                            if (tc2 == TypeCode.Byte)
                            {
                                comm = (byte)oParam2;
                            }

                            // Auto-range for input 2 uses the driver's ADC2 range. A change is
                            // applied by restarting input 2 through StartIn2, not by a message.
                            bool bPredelChange = false;
                            byte predelADC2 = 0x01;
                            if (
                                (drv != null) &&
                                (((CDrvRetom)drv)._RetomHF64_Parameters_ != null) &&
                                (((CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.ParamADC.bPredel != null)
                                )
                            {
                                predelADC2 = (byte)((CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.ParamADC.bPredel;
                                if (CorrectParam.CalcPredelAuto(80, _dU_, ref predelADC2, 3, (object)drv))
                                {
                                    SendMsg(10001, 1, String.Format("ФП_Aнс_линия на F= {0}, и необходимо изменить предел на {2} для Uвч {1} {3}", dFtek, _dU_, predelADC2, iStep));
                                    StartIn2(predelADC2, 0x03, 0, 0, iTizm, true);
                                    bPredelChange = true;
                                }
                            }

                            // As on input 1, a range change resets the active counter, re-requests
                            // and drops the reading.
                            if (bPredelChange)
                            {
                                switch (iStep)
                                {
                                    case 112: bIzmIn1_2 = 0; break;
                                    case 122: bIzmIn2_2 = 0; break;
                                }
                                startTime_ = DateTime.Now;
                                ReceiveMsg(111, 77);
                                return;
                            }
                            switch (iStep)
                            {
                                // After three open-state readings on input 2, the step turns to
                                // closing the contact: bIzmIn2 is cleared, iStep becomes 12 and
                                // 90/39 goes out with 3. It returns without a request, because the
                                // confirmation 190/89 in phase 12 sends it.
                                case 112://измеряем Uвч при разомкнутом
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            dUhf_tek_р = _dU_;
                                        }), new object[] { });
                                        if (_dU_ > 0)
                                        {
                                            bIzmIn1_2++;
                                            SendMsg(10001, 1, String.Format("Uвч_р {0} {1} bIzmIn1_2 {3} comm {4}", dUhf_tek_р, iStep, DateTime.Now, bIzmIn1_2, comm));
                                            if (bIzmIn1_2 > 2)
                                            {
                                                SendMsg(10001, 1, String.Format("переход на изм замкн Uвч_p = {0}", dUhf_tek_р, iStep, DateTime.Now, bIzmIn1_2));
                                                bIzmIn2 = 0;
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    inD1.IsChecked = true;
                                                }), new object[] { });
                                                iStep = 12;
                                                boReadySend_Gen = false;
                                                startTime_ = DateTime.Now;
                                                SendMsg(90, 39, (byte)3);
                                                return;
                                            }
                                        }
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77);
                                    }
                                    break;
                                // After three closed-state readings on input 2 all four voltages
                                // exist. iStep returns to 11, and command 105 is run synchronously
                                // to compute and plot the point.
                                case 122://измеряем Uвч при замкнутом
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            inD1.IsChecked = true;
                                            dUhf_tek_з = _dU_;
                                        }), new object[] { });
                                        if (_dU_ > 0)
                                        {
                                            bIzmIn2_2++;
                                            SendMsg(10001, 1, String.Format("Uвч_з {0} {1} bIzmIn2_ {3} comm {4}", dUhf_tek_з, iStep, DateTime.Now, bIzmIn2_2, comm));
                                            if (bIzmIn2_2 > 2)
                                            {
                                                boReadyRead_Ampl = true;
                                                iStep = 11;
                                                SendMsg(10001, 1, String.Format("переход на изм Uразомкн Uвч_з = {0}", dUhf_tek_з, iStep, DateTime.Now, bIzmIn2_2));
                                                startTime_ = DateTime.Now;
                                                ReceiveMsg(100000, 105);
                                                return;
                                            }
                                        }
                                        startTime_ = DateTime.Now;
                                        ReceiveMsg(111, 77);
                                    }
                                    break;
                                default: break;
                            }
                        }
                    }
                    break;
                // Internal commands: 24 steps the generator frequency and 105 computes the point.
                case 100000:
                    {
                        switch (command)
                        {
                            // Frequency step. It ignores messages while stopped or before a phase
                            // is active, and does nothing unless a sweep runs.
                            case 24:
                                {
                                    if (!IsVisible) return;
                                    if (boStart_Stop) return;
                                    if (boStopФП) return;
                                    if (iStep < 10) return;
                                    if (boStart_StopФП)
                                    {
                                        // The step defaults to dF; a Double in oParam1 overrides
                                        // it. The internal call passes none.
                                        double unextStep = 0.0d;
                                        unextStep = dF;

                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (tc1 == TypeCode.Double)
                                            {
                                                unextStep = (double)oParam1;
                                            }
                                            boФП_ReadySend_Gen = false;
                                            // With dF1 = 100000, dF = 1000 and dF2 = 150000, the
                                            // sweep measures 100000 through 150000 inclusive. The
                                            // step to 151000 exceeds dF2 and ends the run.
                                            dFtek += unextStep;
                                            if (dFtek > dF2)
                                            {
                                                // AutoShot toggles the sweep off. With cbGraph_Scan
                                                // set, the second call toggles it back on and a new
                                                // run starts, on the next series when overlay is on.
                                                AutoShot(sender: null, e: null);
                                                boStopФП = true;
                                                if (cbGraph_Scan)
                                                {
                                                    AutoShot(sender: null, e: null);
                                                }
                                                return;
                                            }
                                            ui32_GenSend++;
                                            startTime_ = DateTime.Now;

                                            pbWork.Value = dFtek;
                                            // The progress bar follows dFtek, and the generator is
                                            // retuned to the new frequency at amplitude dU.
                                            Out_U_F1_Out1(dFtek, dU, 0);
                                        }));
                                    }
                                }
                                break;

                            // Computes one point. Every phase counter must be at least 2; when
                            // reached from phase 122 they are all 3.
                            case 105:
                                {
                                    if (!IsVisible) return;
                                    if (boStart_Stop) return;
                                    if (!boStart_StopФП) return;
                                    if (!boReadyRead_Ampl) return;
                                    if (bIzmIn1 < 0x02) return;
                                    if (bIzmIn2 < 0x02) return;
                                    if (bIzmIn1_2 < 0x02) return;
                                    if (bIzmIn2_2 < 0x02) return;
                                    // Outside a phase the counters are cleared and nothing is
                                    // plotted.
                                    if (iStep < 10)
                                    {
                                        bIzmIn2 = bIzmIn1 = bIzmIn2_2 = bIzmIn1_2 = 0x00;
                                        return;
                                    }
                                    // dFtek is captured before the UI-thread work so the log lines
                                    // and the point use one frequency.
                                    double dF_ = dFtek;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        SendMsg(10001, 1, String.Format("F= {0:0.0000}кГц, Uр   {1:0.0000}, Uз   {2:0.0000}",
                                        dF_, dUtek_р, dUtek_з));

                                        SendMsg(10001, 1, String.Format("F= {0:0.0000}кГц, Uвчр {1:0.0000}, Uвчз {2:0.0000}",
                                        dF_, dUhf_tek_р, dUhf_tek_з));

                                        // Attenuation is 20·log10(Uр·Uвч_з / (Uз·Uвч_р)), with the
                                        // denominator passed through proc.CheckZero. For example
                                        // Uр = 1.0, Uвч_з = 0.5, Uз = 0.8 and Uвч_р = 0.4 give a
                                        // ratio of 1.5625, which is about 3.88 dB.
                                        double dZ = 20 * Math.Log10(dUtek_р * dUhf_tek_з / proc.CheckZero(dUtek_з * dUhf_tek_р));
                                        dZtek = dZ;
                                        double x1 = 0;
                                        double y1 = (double)(0.2);

                                        double x2 = 0;
                                        double y2 = (double)(1.2e6);//Гц

                                        double Y = 0;

                                        // The correction rises linearly from 0 dB at 0 Hz to 0.2
                                        // dB at 1.2 MHz (0.1 dB at 600 kHz, about 0.017 dB at 100
                                        // kHz). It is subtracted from the raw value and cannot go
                                        // below zero.
                                        double F = y2 - x1;
                                        if (Math.Abs(F) > 0.001)
                                        {
                                            Y = x2 + (y1 - x2) * (dFtek - x1) / F;
                                            if (Y < 0) Y = 0;
                                        }
                                        double dZZZZZ = dZtek;
                                        dZtek = dZtek - Y;
                                        SendMsg(10001, 1, String.Format("Aнс линия коррекция на {1}, A {0}, к {2}, Aн {3}", dZtek, dF_, Y, dZZZZZ));

                                        // The point goes to the active series; bNumberActiveGraph
                                        // is one-based, as AddPointToGraphФП(int, …) expects.
                                        AddPointToGraphФП((int)bNumberActiveGraph, dF_, dZtek);
                                        string Mess = String.Format("на график {0:0.00}({3:0.00})-{1:0.000}/{2:0.000}", dF_, dZ, dZtek, dFgen);
                                        SendMsg(10001, 1, Mess);
                                        boФП_ReadyRead_Ampl = boReadyRead_Ampl = false;
                                        ui32_MultGet++;
                                        // All four counters restart, so the next frequency again
                                        // needs three fresh readings in every phase.
                                        bIzmIn2 = bIzmIn1 = bIzmIn2_2 = bIzmIn1_2 = 0x00;

                                        startTime_ = DateTime.Now;
                                        // With no fixed limit checked the plot autoscales after
                                        // each point; otherwise the checked limits are reapplied.
                                        if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                        {
                                            oxypGraphФП.onAutoScale(null, null);
                                            oxypGraphФП.oxypGraph.RefreshPlot(true);
                                        }
                                        else
                                        {
                                            oxypGraphФП.Set_AXES_MinMax();
                                        }

                                        // Returns to phase 11 and sends 90/39 with 0. Its
                                        // confirmation in phase 11 triggers command 24, so the
                                        // cycle repeats at the next frequency.
                                        inD1.IsChecked = false;

                                        iStep = 11;
                                        boReadySend_Gen = false;
                                        startTime_ = DateTime.Now;
                                        SendMsg(90, 39, (byte)0);
                                    }));
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                // Confirmation that the output contact changed state, with the same guards as the
                // other sweep handlers. oParam1 is only logged.
                case 190:
                    if (command == 89)
                    {
                        if (!IsVisible) return;
                        if (boStart_Stop) return;
                        if (boStopФП) return;
                        if (iStep < 10) return;
                        if ((boStart_StopФП) == false) return;
                        byte comm = 0xff;
                        if (tc1 == TypeCode.Byte)
                        {
                            comm = (byte)oParam1;
                        }
                        switch (iStep)
                        {
                            // In phases 11 and 112 (the open state) the confirmation marks the
                            // contact ready and steps to the next frequency through command 24.
                            case 11:
                            case 112:
                                {
                                    startTime_ = DateTime.Now;
                                    SendMsg(10001, 1, String.Format("вых контакт установил состояние РАЗОМКНУТО, comm {2}", dUtek_р, dUtek_з, comm));
                                    boReadySend_Gen = true;
                                    boФП_ReadySend_Gen = true;
                                    SendMsg(10001, 1, String.Format("Переход на след точку {1} {2}", dUtek_з, iStep, DateTime.Now));

                                    ReceiveMsg(100000, 24);
                                }
                                break;
                            // In phases 12 and 122 (the closed state) the confirmation marks the
                            // contact ready and requests readings through 111/77.
                            case 12:
                            case 122:
                                {
                                    startTime_ = DateTime.Now;
                                    boReadySend_Gen = true;
                                    SendMsg(10001, 1, String.Format("вых контакт установил состояние ЗАМКНУТО {2}", dUtek_р, dUtek_з, comm));
                                    startTime_ = DateTime.Now;
                                    ReceiveMsg(111, 77);
                                }
                                break;

                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Appends to the first series (index 0); returns 0 on success and −1 when that series is
        /// missing.
        /// </summary>
        public int AddPointToGraphФП(double X, double Y)
        {
            if (AssertGraphФП(0) == true)
            {
                (oxypGraphФП.mm.Model.Series[0] as OxyPlot.Series.LineSeries).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Appends Y at X equal to the current point count, so successive calls land at 0, 1, 2, …
        /// </summary>
        public int AddNextPointToGraphФП(double Y)
        {
            if (AssertGraphФП(0) == true)
            {
                double x = (oxypGraphФП.mm.Model.Series[0] as OxyPlot.Series.LineSeries).Points.Count;
                (oxypGraphФП.mm.Model.Series[0] as OxyPlot.Series.LineSeries).Points.Add(new DataPoint(x, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// One-based: 1 clears the first series. 0 or an index past the series count returns −1 and
        /// clears nothing.
        /// </summary>
        public int ClearPointsGraphФП(int iNumGraph)
        {
            if (AssertGraphФП(iNumGraph - 1) == true)
            {
                (oxypGraphФП.mm.Model.Series[iNumGraph - 1] as OxyPlot.Series.LineSeries).Points.Clear();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Gives the chosen series (one-based) the title, or "текущий" when the title is empty, and
        /// blanks every other title. OnAnnotation and _3dB_Click rely on this to find the active
        /// curve.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (AssertGraphФП(iNumGraph - 1) == true)
            {
                if ((stTitle == String.Empty) || (stTitle == ""))
                {
                    stTitle = "текущий";
                }
                if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Series != null))
                {
                    for (int i = 0; i < oxypGraphФП.mm.Model.Series.Count; i++)
                    {
                        if (AssertGraphФП(i) == true)
                        {
                            (oxypGraphФП.mm.Model.Series[i] as OxyPlot.Series.LineSeries).Title = (iNumGraph - 1 == i) ? stTitle : String.Empty;
                        }
                    }
                }

                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Clears every series through the one-based helper; it always returns 0, even when the
        /// chart is missing.
        /// </summary>
        public int ClearPointsAllGraphФП()
        {
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Series != null))
            {
                for (int iii = 0; iii < oxypGraphФП.mm.Model.Series.Count; iii++)
                {
                    ClearPointsGraphФП(iii + 1);
                }
            }
            return 0;
        }
        /// <summary>
        /// One-based series number: the sweep and the XML loader add points through this overload.
        /// </summary>
        public int AddPointToGraphФП(int iNumGraph, double F, double A)
        {
            if (AssertGraphФП(iNumGraph - 1) == true)
            {
                (oxypGraphФП.mm.Model.Series[iNumGraph - 1] as OxyPlot.Series.LineSeries).Points.Add(new DataPoint(F, A));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Takes a zero-based index. It returns true only when the chart chain exists, the index is
        /// in range and that series is not null.
        /// </summary>
        public bool AssertGraphФП(int iSeries)
        {
            if ((oxypGraphФП == null) ||
                (oxypGraphФП.mm == null) ||
                (oxypGraphФП.mm.Model == null) ||
                (oxypGraphФП.mm.Model.Series == null) ||
                (iSeries < 0) ||
                (oxypGraphФП.mm.Model.Series.Count <= iSeries) ||
                (oxypGraphФП.mm.Model.Series[iSeries] == null)
                )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static test parameters shared by all instances: second sine frequency and amplitude,
        /// first sine frequency and the FFT centre frequency.
        /// </summary>
        public static double _dF1 { get; set; }
        public static double _dA2 { get; set; }
        public static double _dF2 { get; set; }
        public static double _dFc { get; set; }

        public static double sample_rate { get; set; }
        /// <summary>
        /// Runs on ThreadCalcSin. It fills arr2 with two sines plus noise, reports progress through
        /// the mediator, and at the end calls CalcSin to flip the run flag back.
        /// </summary>
        public void DoCalcSin()
        {
            // The three sizes pass through proc.Make2inX before use; arr2 takes the length of
            // countMaxEl_2.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);
            arr2 = new double[countMaxEl_2];

            // A1 is taken from dTpause.
            double A1 = dTpause;
            double A2 = _dA2;
            double F1 = _dF1;
            double F2 = _dF2;

            Random App_rand = new Random();
            string st = "Начинаем заполнять массив синусом";
            string st2 = st;
            this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st2); }));
            DateTime dt_start = DateTime.Now;
            string stError = null;
            st = null;
            TimeSpan dt_dif;
            for (int i = 0; i < countMaxEl_2; i++)
            {
                if (boStopCalcSin)
                    break;
                // The noise is a random sign times a uniform value below 0.1, so each sample moves
                // by less than ±0.1.
                double noise = (App_rand.NextDouble() > 0.5 ? 1 : (-1)) * (App_rand.NextDouble() / 10.0);
                dt_dif = DateTime.Now - dt_start;
                // Sample i lies at time i/(sample_rate·1000) s. With sample_rate 2500 and F1 =
                // 100000, one period spans 25 samples.
                arr2[i] = A1 * Math.Sin(2 * Math.PI * F1 * ((double)i / (sample_rate * 1000.0))) + A2 * Math.Sin(2 * Math.PI * F2 * ((double)i / (sample_rate * 1000.0))) + noise;
                // Progress text is queued with BeginInvoke at 25, 50 and 75 percent, so the worker
                // never waits for the UI thread.
                if (i == countMaxEl_2 / 4)
                {
                    st = String.Format("Заполнили на 25%, за {0} сек", dt_dif.TotalSeconds);
                }
                if (i == countMaxEl_2 / 2)
                {
                    st = String.Format("Заполнили на 50%, за {0} сек", dt_dif.TotalSeconds);
                }
                if (i == (countMaxEl_2 / 4) * 3)
                {
                    st = String.Format("Заполнили на 75%, за {0} сек", dt_dif.TotalSeconds);
                }
                if (st != null)
                {
                    stError = st;
                    this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, stError); }));
                    st = null;
                }
            }
            if (boStopCalcSin)
            {
                st = "Прервали расчёт";
            }
            else
            {
                dt_dif = DateTime.Now - dt_start;
                st = String.Format("Заполнили массив, за {0} сек", dt_dif.TotalSeconds);
            }
            this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st); }));
            // A full fill calls CalcSin, which flips boCalcSin back and restores the button text.
            // A stopped fill leaves that to the caller that set the stop flag.
            if (!boStopCalcSin)
            {
                CalcSin();
            }
        }
        public static bool boCalcSin;
        /// <summary>
        /// Each call flips the run flag. Starting creates a new worker; stopping sets the stop flag
        /// and waits up to 100 ms for the worker.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = !boCalcSin;
            this.Dispatcher.Invoke((Action)(() =>
            {
                btRecalcSin.Content = (boCalcSin) ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));
            if (boCalcSin)
            {
                ClearPointsGraphФП(0);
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
        public static bool boCalcFFT;

        /// <summary>
        /// Runs on ThreadCalcFFT. It splits arr2 into blocks, moves one band of each block's
        /// spectrum down to the start, and transforms back. It then keeps every sixteenth-type
        /// stride of samples, takes a final FFT and reports timings, calling CalcFFT at the end to
        /// flip its run flag back.
        /// </summary>
        public void DoCalcFFT()
        {
            string st = "Начинаем расчитывать FFT";
            string st2 = st;
            this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st2); }));
            DateTime dt_start = DateTime.Now, dt_start1 = dt_start, dt_start2 = dt_start1;

            TimeSpan dt_dif = DateTime.Now - dt_start1;
            const int count = 65536;

            // With no sample buffer the run ends at once, and CalcFFT flips the flag back unless a
            // stop was requested.
            if (arr2 == null)
            {
                if (!boStopCalcFFT)
                {
                    CalcFFT();
                }
                return;
            }
            int length = arr2.Length;
            // If rounding the length through Make2inX makes it longer than arr2, only a message is
            // sent and no transform runs.
            length = proc.Make2inX(length);
            int length1 = length;

            if (length1 > arr2.Length)
            {
                st = String.Format("Ошибочка пришло {1}, а надо {0} выборок", length1, arr2.Length);
                string st3 = st;
                this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st3); }));
            }
            else
            {
                st = String.Format("Пришло {0} выборок для обработки", arr2.Length);
                string st3 = st;
                this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st3); }));

                if (!boStopCalcFFT)
                {
                    st = String.Format("Начинаем обработку");
                    string st4 = st;
                    this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st4); }));

                    Complex[] res_data1 = new Complex[arr2.Length];
                    // Number of whole 65536-sample blocks; a 4194304-sample buffer gives 64.
                    int counts = arr2.Length / count;
                    // Band edges in FFT bins around _dFc ± 16384 Hz. With _dFc = 100000 and 2.5
                    // MHz sampling, the start is 65536·83616/2.5e6 ≈ 2191 and the end
                    // 65536·116384/2.5e6 ≈ 3050.
                    int slider_start = (int)((double)count * (((double)_dFc - ((double)count / 4.0)) / (sample_rate * 1e3)));
                    int slider_mid = (int)((double)count * (((double)_dFc) / sample_rate));
                    int slider_end = (int)((double)count * (((double)_dFc + ((double)count / 4.0)) / (sample_rate * 1e3)));
                    for (int komm = 0; komm < counts; komm++)
                    {
                        dt_start1 = DateTime.Now;
                        if (boStopCalcFFT)
                            break;
                        st = String.Format("Цикл {0} из {1}", komm + 1, counts);
                        string st12 = st;
                        this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st12); }));

                        double[] res1 = new double[count];

                        try
                        {
                            // Any exception from the copy is swallowed, and the block is
                            // transformed with res1 as it stands.
                            Array.Copy(arr2, (komm * count), res1, 0, count);
                        }
                        catch (ArgumentNullException) { }
                        catch (RankException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (InvalidCastException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }
                        if (boStopCalcFFT)
                            break;
                        dt_start2 = DateTime.Now;
                        // Forward transform of one block through Proc.Fourier.FFT.
                        Complex[] res2 = Proc.Fourier.FFT(res1);
                        st = String.Format("Сделали {0} точечное БПФ за {1} сек", count, dt_dif.TotalSeconds);
                        string st6 = st;
                        this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st6); }));

                        if (boStopCalcFFT)
                            break;

                        Complex[] res3 = new Complex[res2.Length];
                        st = String.Format("Сделали сдвиг вниз  {0}-{1}-{2}", slider_start, slider_mid, slider_end);
                        string st8 = st;
                        this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st8); }));
                        // Copies the band bins (2191 up to 3049 in the example) into res3 starting
                        // at index 1, leaving all other bins zero. This shifts the band down to
                        // the low end of the spectrum.
                        Array.Copy(res2, slider_start, res3, 1, slider_end - slider_start);
                        dt_start2 = DateTime.Now;
                        // The inverse transform is divided by the block length in the loop below
                        // to restore the sample scale.
                        Complex[] res4 = Proc.Fourier.IFFT(res3);

                        if (boStopCalcFFT)
                            break;
                        for (int komm1 = 0; komm1 < res4.Length; komm1++)
                        {
                            if (boStopCalcFFT)
                                break;
                            res4[komm1].Re = res4[komm1].Re / res4.Length;
                            res4[komm1].Im = res4[komm1].Im / res4.Length;

                        }
                        if (boStopCalcFFT)
                            break;
                        dt_dif = DateTime.Now - dt_start2;
                        st = String.Format("Сделали {0} точечное ОБПФ за {1} сек", count, dt_dif.TotalSeconds);
                        string st7 = st;
                        this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st7); }));

                        try
                        {
                            // Each processed block is stored at its own offset, so res_data1 keeps
                            // the original sample order.
                            res4.CopyTo(res_data1, komm * count);
                            if (boStopCalcFFT)
                                break;
                        }
                        catch (ArgumentNullException) { }
                        catch (ArgumentOutOfRangeException) { }
                        catch (ArgumentException) { }
                        catch (ArrayTypeMismatchException) { }
                        catch (RankException) { }
                        catch (InvalidCastException) { }

                        dt_dif = DateTime.Now - dt_start1;
                        st = String.Format("Цикл {0} из {1} закончен за {2} mсек", komm + 1, counts, dt_dif.TotalMilliseconds);
                        string st5 = st;
                        this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st5); }));
                    }

                    // Keeps every (counts/4)-th sample. With 64 blocks the stride is 16, and
                    // 4194304 samples become 262144, exactly count·4.
                    int ttou = 4;
                    Complex[] res_data2 = new Complex[count * ttou];
                    int mmm = 0;
                    for (int i69 = 0; i69 < res_data1.Length; i69 += counts / ttou)
                    {
                        res_data2[mmm] = res_data1[i69];
                        mmm++;
                    }
                    if (!boStopCalcFFT)
                    {
                        st = "Проредили выборки, делаем БПФ полученого массива";
                        string st9 = st;
                        this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st9); }));
                        if (!boStopCalcFFT)
                        {
                            dt_start2 = DateTime.Now;
                            // Final transform of the decimated signal; only the first half of its
                            // bins is examined below.
                            Complex[] res20 = Proc.Fourier.FFT(res_data2);
                            dt_dif = DateTime.Now - dt_start1;
                            int reslenDiv2 = res_data2.Length / 2;
                            st = String.Format("Сделали окончательное {0} точечное БПФ за {1} сек", reslenDiv2, dt_dif.TotalSeconds);
                            string st10 = st;
                            this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st10); }));
                            // Frequency offset of the shifted band's first bin. In the example it
                            // is 2.5e6·2190/131072 ≈ 41771 Hz.
                            double d0 = ((double)(sample_rate * 1e3) * ((double)(slider_start - 1)) / (reslenDiv2));

                            dt_start2 = DateTime.Now;
                            double minFFT = -9999;
                            double maxFFT = -9999;
                            // Bin amplitude is 2·|X|/N, and bins below 0.005 are ignored. Each
                            // remaining bin is mapped to a frequency d, and only values within
                            // ±16384 Hz of _dFc are considered.
                            for (int i = 0; i < res20.Length / 2; i++)
                            {
                                double l = 2 * Math.Sqrt((res20[i].Re * res20[i].Re) + (res20[i].Im * res20[i].Im)) / (res20.Length);

                                if (l < 0.005)
                                {
                                    continue;
                                }
                                {
                                    double x = (double)(((double)(sample_rate / counts) * 1e3) * 2 * i) / (res20.Length);
                                    double d = (double)(ttou / 2) * (x + d0);
                                    if (!((d < (_dFc - 16384)) || (d > (_dFc + 16384))))
                                    {
                                        if (minFFT < 0)
                                        {
                                            maxFFT = d;
                                        }
                                        if (d > maxFFT)
                                        {
                                            maxFFT = d;
                                        }
                                    }
                                }
                            }
                            dt_dif = DateTime.Now - dt_start1;
                            st = String.Format("Запихнули в график данные БПФ за {0} сек", dt_dif.TotalSeconds);
                            string st11 = st;
                            this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st11); }));
                        }
                    }
                }
            }
            dt_dif = DateTime.Now - dt_start;
            st = String.Format("Расчет FFT закончен за {0} сек", dt_dif.TotalSeconds);
            string st1 = st;
            this.Dispatcher.BeginInvoke((Action)(() => { this.SendMsg(10001, 1, st1); }));
            // Like DoCalcSin, a finished run flips its own flag back through CalcFFT.
            if (!boStopCalcFFT)
            {
                CalcFFT();
            }
            return;

        }

        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }

        /// <summary>
        /// Same toggle pattern as CalcSin, for the FFT worker and its button.
        /// </summary>
        private void CalcFFT()
        {
            boCalcFFT = !boCalcFFT;
            this.Dispatcher.Invoke((Action)(() =>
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
        /// Phase of the sweep: 0 means no phase (handlers ignore messages below 10); 11 and 12 read
        /// input 1 in the open and closed contact states; 112 and 122 read input 2 in the same
        /// states.
        /// </summary>
        private ulong iStep = 0;
        /// <summary>
        /// Clears all series and resets the axes; the RMS start time is also re-stamped.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            ClearPointsAllGraphФП();
            oxypGraphФП.oxypGraph.ResetAllAxes();
            oxypGraphФП.oxypGraph.RefreshPlot(false);
        }

        //Автомасштабирование
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            // Axis 1, the frequency axis, is skipped: only the vertical axis gets limits from the
            // data extremes through SetMin_Graph and SetMax_Graph.
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Axes != null))
            {
                for (int iAxe = 0; iAxe < oxypGraphФП.mm.Model.Axes.Count; iAxe++)
                {
                    if (iAxe == 1) continue;
                    oxypGraphФП.mm.Model.Axes[iAxe].Minimum = proc.SetMin_Graph(oxypGraphФП.mm.Model.Axes[iAxe].DataMinimum);
                    oxypGraphФП.mm.Model.Axes[iAxe].Maximum = proc.SetMax_Graph(oxypGraphФП.mm.Model.Axes[iAxe].DataMaximum);
                }
            }
            oxypGraphФП.oxypGraph.ResetAllAxes();
            oxypGraphФП.oxypGraph.RefreshPlot(false);
        }
        /// <summary>
        /// Direction of the next marker placement in _3dB_Click; it is flipped before use, so its
        /// starting value true makes the first click use the minimum.
        /// </summary>
        private bool bo3db = true;
        /// <summary>
        /// Toggles the continuous measuring mode. While it is on, every sweep handler in ReceiveMsg
        /// returns without acting.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;//если новое значение  - true, значит нажали старт
            boStart = boStart_Stop;

            // The 3 dB button is locked while the mode runs, and the single-shot and sweep buttons
            // are usable only while it runs.
            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            if (boStart_Stop)//если новое значение  - true, значит нажали старт
            {
                ___Button___Старт_.Content = "Стоп";
                // Stamps the test number and time and copies them to the chart so saved files and
                // reports carry them.
                GetDataTimeNumber();
                if (oxypGraphФП != null)
                {
                    oxypGraphФП.NumberRetomProv = NumberRetomProv;
                    oxypGraphФП.DateTimeProv = DateTimeProv;
                }
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "Aнс со стороны линии  передача длинны выборки");
                }));
                ClearPointsAllGraphФП();

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "Aнс со стороны линии  СТАРТ RMS");
                }));
                // Zero calibration is offered only when the mediator asks for it, and is sent only
                // after the user answers Yes.
                if (mediator.boMakeZero)
                {
                    if (MessageBoxEx.Show
                        ("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек", "Внимание !!!",
                        MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                    {
                        long command = 20;
                        uint sleepTime = 10000;
                        // Inputs 0–3 use command 80 and a 30 s wait, and input 4 uses command 20
                        // and 10 s; any other value keeps the 20/10 s defaults.
                        switch (iCheckPribor)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                {
                                    command = 80;
                                    sleepTime = 30000;
                                }
                                break;
                            case 4:
                                {
                                    command = 20;
                                    sleepTime = 10000;
                                }
                                break;
                        }
                        SendMsg(command, 55);
                        MessageBoxEx.Show(String.Format("Подождите {0} сек. производится калибровка нуля", sleepTime / 1000.0), "Внимание !!!",
                            MessageBoxButton.OK, MessageBoxImage.Information, sleepTime, true);
                    }
                }
                // Configuration goes out in this order: 20/63 with 100, the range iPredelU, the
                // rounded dTizm, the input resistance index, then 20/1, 20/60 and 20/901. StartIn2
                // follows.
                SendMsg(20, 63, (uint)100);
                SendMsg(20, 15, iPredelU);
                SendMsg(20, 56, (uint)((double)dTizm + 0.5));
                SendMsg(20, 21, (byte)iRin);
                SendMsg(20, 1);
                SendMsg(20, 60);
                SendMsg(20, 901);
                StartIn2(0x02, 0x03, 0, 0, iTizm);
                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else //нажали стоп
            {
                // Stopping sets boStopФП first so the handlers stop reacting, and ends a running
                // sweep through AutoShot and RequestStopThread before the stop messages go out.
                ___Button___Старт_.Content = "Старт";
                boStopФП = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "Aнс со стороны линии  СТОП накопления и размыкаем вых реле");
                }));
                if (boStartФП)
                {
                    AutoShot(null, null);
                    RequestStopThread();

                }
                SendMsg(20, 2, this);
                SendMsg(20, 902);
                StopIn2();
                ___AutoMashtab__Click(null, null);
            }
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Asks once for data with message 20/48 and count 1, clearing the read-ready flag first.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, "Aнс со стороны линии  запрос на данные однократно");
            }));
            boФП_ReadyRead_Ampl = false;
            SendMsg(20, 48, (uint)1);

        }

        /// <summary>
        /// Toggles the sweep. Starting prepares the chart, starts DoФП, configures the inputs and
        /// generator and arms the timeout; stopping opens the contact, stops the generator and
        /// inputs, ends the threads and autoscales.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Only one sweep window may run at a time: any other set entry in arrboStart blocks
            // this one with a message.
            if (wParetn != null)
            {
                MainManualWindow mainWindow = (MainManualWindow)wParetn;
                if (mainWindow.arrboStart != null)
                {
                    for (int i = 0; i < mainWindow.arrboStart.Length; i++)
                    {
                        if ((i != iCountФП) && mainWindow.arrboStart[i])
                        {
                            MessageBoxEx.Show(String.Format("Нельзя одновременно запускать несколько проверок"), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                            return;
                        }
                    }
                    // Written before the toggle below, so the negated old value is the new running
                    // state of this window.
                    mainWindow.arrboStart[iCountФП] = !boStart_StopФП;
                }
            }
            // Set from the old value, so the single-shot button is disabled when a sweep starts
            // and enabled when it stops.
            ___Button___Shot_.IsEnabled = boStart_StopФП;
            boStart = boStart_StopФП = !boStart_StopФП;
            cb_dB_V.IsEnabled = !boStart_StopФП;

            // Resets the readouts. Through the dFtek setter, double.MinValue becomes dF1 whenever
            // boFirstPoint is false, so the frequency box shows the start frequency after a stop.
            dFtek = dUtek_з = dUtek_р = dUhf_tek_з = dUhf_tek_р = dFtek = dAout = dZtek = double.MinValue;
            __btn3dB.IsEnabled = !boStart_StopФП;
            // Report, save and load stay disabled while a sweep runs.
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopФП;
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null))
            {
                // The table and export handlers refuse to run while the model is busy.
                oxypGraphФП.mm.Model.boBusy = boStart_StopФП;
            }
            iStep = 0;
            btnStartStop.IsChecked = boStart_StopФП;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, String.Format("ФП А линия {1} {0}", DateTime.Now, boStart_StopФП ? "СТАРТ" : "СТОП"));
                // The progress bar spans dF1 to dF2, matching the frequency assigned in command
                // 24.
                pbWork.Minimum = pbWork.Value = dF1;
                pbWork.Maximum = dF2;
            }));
            if (boStart_StopФП)
            {
                // Marks the first point: the dFtek setter stops clamping and refreshing, and DoФП
                // uses its longer timeout and sets dFtek to dF1.
                boFirstPoint = true;
                boReadySend_Gen = false;
                // At iStep 0 the confirmation of this command matches no phase, so it starts
                // nothing; the first point is started by DoФП's timeout.
                SendMsg(90, 39, (byte)0);
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                if (oxypGraphФП != null)
                {
                    oxypGraphФП.NumberRetomProv = NumberRetomProv;
                    oxypGraphФП.DateTimeProv = DateTimeProv;
                }
                // Overlay mode cycles through the series: with three series the active one goes
                // 1→2→3→1, so the first run after construction uses series 2.
                if (cb3Graph)
                {
                    if (bNumberActiveGraph >= oxypGraphФП.mm.Model.Series.Count)
                    {
                        bNumberActiveGraph = 1;
                    }
                    else
                    {
                        bNumberActiveGraph++;
                    }
                    ClearPointsGraphФП(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    // Single-curve mode always uses series 1, clears all curves and titles it
                    // "текущий" because the empty title is replaced.
                    bNumberActiveGraph = 1;
                    ClearPointsAllGraphФП();
                    SetTitleActiveGraph(bNumberActiveGraph, "");
                }
                oxypGraphФП.oxypGraph.RefreshPlot(true);
                dFgen = dFtek = dF1;
                dStep = 0.1;
                boStopФП = false;
                // The worker is started, then the UI thread spins, writing a console line each
                // pass, until the thread is alive or 5 s pass.
                ThreadФП = new Thread(DoФП);
                ThreadФП.Start();
                double dTimeStart = 5;
                DateTime dtStartWait = DateTime.Now;
                while (!ThreadФП.IsAlive)
                {
                    if ((DateTime.Now - dtStartWait).TotalMilliseconds / 1000 > dTimeStart)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                // Only a live worker lets the sweep proceed; the parameter panel is locked so
                // values cannot change mid-run.
                if (ThreadФП.IsAlive)
                {
                    gr_parametrs.IsEnabled = false;
                    boStartФП = false;
                    boФП_ReadyRead_Ampl = false;
                    boФП_ReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "Aнс со стороны линии  СТАРТ ");
                    }));
                    inD1.IsChecked = false;
                    boFirst = true;
                    bIzmIn1 = bIzmIn2 = 0x00;
                    bIzmIn1_2 = bIzmIn2_2 = 0x00;
                    // Both inputs start at range 1, and the phase counters were cleared just
                    // above.
                    StartIn1_U(0x01, 0x00, iTizm);
                    StartIn2(0x01, 0x03, 0, 0, iTizm, true);
                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                    iStep = 0;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "Aнс со стороны линии  СТАРТ generator");
                    }));
                    // The generator is started and given 200 ms before the first frequency is set.
                    StartOut1(dFtek, dU, 0x01, 0, 0x00);
                    dAout = dU;
                    proc.ThreadSleep(200);
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    boФП_ReadySend_Gen = true;
                    boФП_ReadyRead_Ampl = false;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "Aнс со стороны линии начинаем ");
                    }));
                    Out_U_F1_Out1(dFtek, dU, 0);
                    // dFtek drops one step below dF1 (100000 to 99000 with a 1000 step);
                    // boFirstPoint is still true, so the setter does not clamp it.
                    dFtek -= dF;
                    startTime_ = DateTime.Now;
                    // Set last, so DoФП's timer starts only after setup; until then DoФП keeps
                    // resetting startTime_.
                    boStartФП = true;
                    return;
                }
                // If the worker never came alive, the run is marked stopped and AutoShot is called
                // again, which toggles the sweep back off.
                boStartФП = false;
                boStopФП = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "Aнс со стороны линии опрос не запустился");
                }));
                AutoShot(null, null);
                return;
            }
            // Stop path: the contact gets 90/39 with 0, the generator and meter get their stop
            // messages, both inputs stop, then the threads are ended and the plot autoscaled.
            boReadySend_Gen = false;
            dFtek = dUtek_з = dUtek_р = dUhf_tek_з = dUhf_tek_р = dFtek = dAout = dZtek = double.MinValue;
            iStep = 0;
            SendMsg(90, 39, (byte)0);
            inD1.IsChecked = false;
            ___Button___Старт_.Content = "Старт";
            SendMsg(10, 2);
            // The second stop message goes to 20 when the input is 4 and to 80 otherwise, matching
            // the commands Start_Stop uses for calibration.
            SendMsg(iCheckPribor == 4 ? 20 : 80, 2);
            StopIn1();
            StopIn2();
            boФП_ReadyRead_Ampl = false;
            gr_parametrs.IsEnabled = true;
            boStartФП = false;
            boStopФП = true;
            RequestStopThread();
            ___AutoMashtab__Click(null, null);
        }

        /// <summary>
        /// Watchdog thread for the sweep. It waits until boStartФП is set, then on each timeout
        /// starts the first point or skips a stalled one, doing the work on the UI thread.
        /// </summary>
        public void DoФП()
        {
            double dTimeWait = 3;
            double dTimeWaitFirst = 5;
            startTime_ = DateTime.Now;
            while (!boStopФП)
            {
                // Before the sweep is armed the timer is held at now, so no timeout can build up.
                if (!boStartФП)
                {
                    startTime_ = DateTime.Now;
                    proc.ThreadSleep(20);
                }
                else
                {
                    TimeSpan dt_dif = DateTime.Now - startTime_;
                    // The timeout is 3 s without progress for normal points and 5 s for the first
                    // point, measured from startTime_, which the handlers reset.
                    if (((dt_dif.TotalMilliseconds / 1000 > dTimeWait) && !boFirstPoint) || (boFirstPoint && (dt_dif.TotalMilliseconds / 1000 > dTimeWaitFirst)))
                    {
                        boFirst = false;
                        boФП_ReadySend_Gen = true;
                        boФП_ReadyRead_Ampl = false;
                        if (boFirstPoint)
                        {
                            SendMsg(10001, 1, String.Format("Начинаем измерять А со стороны линии", dTimeWait));
                        }
                        else
                        {
                            SendMsg(10001, 1, String.Format("прошло {0} сек ожидания, надо переснимать", dTimeWait));
                        }
                        if (!boФП_ReadySend_Gen)
                        {
                            startTime_ = DateTime.Now;
                            proc.ThreadSleep(40);
                        }
                        else if (!boФП_ReadyRead_Ampl)
                        {
                            // The step runs on the UI thread because it writes properties bound to
                            // controls and sends messages from there.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                boФП_ReadySend_Gen = false;
                                // The first point starts at dF1. A stalled point is skipped: at
                                // 105000 with step 1000, dFtek becomes 106000 here, drops back to
                                // 105000 below, and command 24 then moves to 106000, so 105000
                                // gets no value.
                                if (boFirstPoint)
                                {
                                    SendMsg(10001, 1, String.Format("Первая точка {0}", dFtek));
                                    dFtek = dF1;
                                }
                                else
                                {
                                    SendMsg(10001, 1, String.Format("пропуск точки {0}", dFtek));
                                    dFtek += dF;
                                }
                                // Skipping past dF2 ends the sweep the same way command 24 does,
                                // including the restart when cbGraph_Scan is set.
                                if (dFtek > dF2)
                                {
                                    AutoShot(null, null);
                                    boStopФП = true;
                                    if (cbGraph_Scan)
                                    {
                                        AutoShot(null, null);
                                    }
                                    return;
                                }
                                SendMsg(10001, 1, String.Format("Прошло время, переход на след шаг {0} {1}", iStep, DateTime.Now));
                                startTime_ = DateTime.Now;
                                // Counters are cleared and phase 11 set. dFtek drops one step so
                                // the next command 24 lands on the intended frequency, and
                                // boFirstPoint is cleared only after the drop so the first-point
                                // value is not clamped.
                                bIzmIn1 = bIzmIn2 = 0x00;
                                bIzmIn1_2 = bIzmIn2_2 = 0x00;
                                iStep = 11;
                                inD1.IsChecked = false;
                                dFtek -= dF;
                                if (boFirstPoint)
                                {
                                    boFirstPoint = false;
                                }
                                boReadySend_Gen = false;
                                // Opening the contact starts the cycle: its confirmation in phase
                                // 11 sends command 24, which sets the frequency.
                                SendMsg(90, 39, (byte)0);
                                ui32_GenSend++;
                                startTime_ = DateTime.Now;
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts iStep at 0 and raises every stop flag, so the handlers ignore messages. Each worker
        /// then gets up to 100 ms to exit before Thread.Abort is called on it.
        /// </summary>
        protected void RequestStopThread()
        {
            iStep = 0;
            boStopФП = true;
            if (ThreadФП != null)
            {
                // Join waits at most 100 ms, and Abort follows whether or not the thread has
                // exited.
                ThreadФП.Join(100);
                ThreadФП.Abort();
            }
            ThreadФП = null;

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

        }

        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        //Установка новопределённого масштаба на графике
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // All limits return to automatic first, so a limit unchecked since the last press is
            // dropped.
            if ((oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
            {
                oxypGraphФП.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Minimum = double.NaN;
            }
            oxypGraphФП.oxypGraph.ResetAllAxes();
            // With no limit checked the plot autoscales; otherwise only the checked limits are
            // applied, Y on axis 0 and X on axis 1.
            if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))
            {
                oxypGraphФП.oxypGraph.ResetAllAxes();
            }
            else
            {
                if ((oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
                {
                    if (cbYmax)
                    {
                        oxypGraphФП.mm.Model.Axes[0].Maximum = dYmax;
                    }
                    if (cbYmin)
                    {
                        oxypGraphФП.mm.Model.Axes[0].Minimum = dYmin;
                    }
                    if (cbXmax)
                    {
                        oxypGraphФП.mm.Model.Axes[1].Maximum = dXmax;
                    }
                    if (cbXmin)
                    {
                        oxypGraphФП.mm.Model.Axes[1].Minimum = dXmin;
                    }
                }
            }
            oxypGraphФП.oxypGraph.RefreshPlot(true);
        }

        private bool boFirst = false;
        /// <summary>
        /// Set only around onSetIzmeritel in AfterLoadXmlFileGraph, so the dB/V handlers triggered
        /// there do not wipe the curves just loaded.
        /// </summary>
        private bool boLoad = false;
        /// <summary>
        /// The combo index becomes iRout. While continuous mode runs, it is also sent one-based as
        /// message 10/29.
        /// </summary>
        private void onRout(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            if (cb != null)
            {
                int ind = cb.SelectedIndex;
                {
                    // With nothing selected, SelectedIndex is −1 and the byte cast turns it into
                    // 255.
                    iRout = (byte)ind;
                    if (boStart_Stop)
                    {
                        // The device gets the index plus one, so the first entry is sent as 1.
                        SendMsg(10, 29, (byte)(iRout + 1));
                    }
                }
            }

        }
        /// <summary>
        /// Sets the vertical axis title and re-renders the marker label with it. Unless a file is
        /// being loaded, it clears all curves, and when bo is true it resets and redraws the axes.
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Axes != null))
            {
                if (oxypGraphФП.mm.Model.Axes.Count > 1)
                {
                    oxypGraphФП.mm.Model.Axes[0].Title = stTitleY ?? string.Empty;
                    if ((oxypGraphФП.mm.Model.Annotations != null) && (oxypGraphФП.mm.Model.Annotations.Count > 0))
                    {
                        oxypGraphФП.mm.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                    }
                }
            }
            {
                // Changing the display mode discards every curve, except during
                // AfterLoadXmlFileGraph.
                if (!boLoad)
                {
                    ClearPointsAllGraphФП();
                }
            }
            // Code callers pass a null sender, so bo is false and the axes are left alone.
            if ((oxypGraphФП != null) && (bo))
            {
                oxypGraphФП.oxypGraph.ResetAllAxes();
                oxypGraphФП.oxypGraph.RefreshPlot(false);
            }
        }
        /// <summary>
        /// Both handlers use the same "дБ" title; the checked state only differs by not letting the
        /// vertical axis go below 0.
        /// </summary>
        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            string stTitleY = "дБ";
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
            {
                oxypGraphФП.mm.Model.Axes[0].AbsoluteMinimum = 0;
            }
            Axe_dB_V_Title(stTitleY, sender != null);
        }

        /// <summary>
        /// The unchecked state lets the vertical axis reach down to −100.
        /// </summary>
        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            string stTitleY = "дБ";
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
            {
                oxypGraphФП.mm.Model.Axes[0].AbsoluteMinimum = -100;
            }
            Axe_dB_V_Title(stTitleY, sender != null);
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }

        /// <summary>
        /// Keeps the marker on screen: if an axis change leaves it outside the visible range, it
        /// moves to the middle. A range of −40 to 0 with the marker at 10 moves it to −20.
        /// </summary>
        private void ChangeYAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Annotations != null) && (oxypGraphФП.mm.Model.Annotations.Count > 0))
            {
                if (
                    (((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y > oxypGraphФП.mm.Model.Axes[0].ActualMaximum) ||
                    (((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y < oxypGraphФП.mm.Model.Axes[0].ActualMinimum)
                    )
                {
                    ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y = (oxypGraphФП.mm.Model.Axes[0].ActualMaximum + oxypGraphФП.mm.Model.Axes[0].ActualMinimum) / 2;
                    oxypGraphФП.mm.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                }
            }
        }

        /// <summary>
        /// Places the marker 3 units from an extreme of the active curve and recomputes the
        /// bandwidth. Clicks alternate between 3 above the minimum and 3 below the maximum.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if ((oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Series != null) && (oxypGraphФП.mm.Model.Series.Count > 0))
            {
                try
                {
                    double myMin = 0;
                    double myMax = 0;

                    // Uses the same rule as OnAnnotation: the first series with points and a
                    // title, otherwise the last series.
                    var series = oxypGraphФП.mm.Model.Series[0] as OxyPlot.Series.LineSeries;
                    foreach (var t in oxypGraphФП.mm.Model.Series)
                    {
                        series = t as OxyPlot.Series.LineSeries;
                        if ((series.Points.Count > 0) && (series.Title != String.Empty))
                        {
                            break;
                        }
                    }

                    if ((series.Points.Count > 0) && (oxypGraphФП.mm.Model.Axes.Count > 1))
                    {
                        // A single pass finds the lowest and highest Y; with one point both equal
                        // that point.
                        myMin = myMax = series.Points[0].Y;

                        for (int i = 1; i < series.Points.Count; i++)
                        {
                            if (series.Points[i].Y >= myMax)
                            {
                                myMax = series.Points[i].Y;
                            }

                            if (series.Points[i].Y <= myMin)
                            {
                                myMin = series.Points[i].Y;
                            }
                        }
                        double myResult = 0;
                        // For a curve from −20 to −5, the first click puts the marker at −17 and
                        // the second at −8.
                        if (bo3db)
                        {
                            if (cbGraph_dB_V)
                            {
                                // In this mode the extreme passes through proc.ConvertVTodB with
                                // mode 6, is shifted by 3, and the result passes through
                                // ConvertVTodB with mode 106, both calls using dR1, dU and dR2.
                                myResult = proc.ConvertVTodB(proc.ConvertVTodB(myMax, (byte)6, dR1, dU, dR2) - 3, (byte)106, dR1, dU, dR2);
                            }
                            else
                            {
                                myResult = myMax - 3;
                            }
                        }
                        else
                        {
                            if (cbGraph_dB_V)
                            {
                                myResult = proc.ConvertVTodB(proc.ConvertVTodB(myMin, (byte)6, dR1, dU, dR2) + 3, (byte)106, dR1, dU, dR2);
                            }
                            else
                            {
                                myResult = myMin + 3;
                            }
                        }
                        ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y = myResult;
                        oxypGraphФП.mm.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                        // Recomputes the bandwidth at the new marker level and redraws.
                        OnAnnotation(null, null);
                        oxypGraphФП.oxypGraph.RefreshPlot(false);
                    }
                }
                catch (Exception) { }
            }

        }

        /// <summary>
        /// The start folder is the personal folder plus MainDir, unless registry slot 47 holds a
        /// previous file, whose name and folder each replace the default when non-empty.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string dir = Environment.GetFolderPath(
                    Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Joining the two parts can produce a doubled backslash, which is collapsed here.
            dir = dir.Replace(@"\\", @"\");
            string name = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_ФП_Aнс_линия;

            // Slot 47 is shared with SaveGraphToFile_Click, so load and save both start where the
            // last file was.
            string data = (string)proc.GetReesterData(47, "");
            if (!String.IsNullOrEmpty(data))
            {
                string file = proc.GetFileName(data);
                if (!String.IsNullOrEmpty(file))
                {
                    name = file;
                }

                string directory = proc.GetDirectoryName(data);
                if (!String.IsNullOrEmpty(directory))
                {
                    dir = directory;
                }
            }
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_ФП_Aнс_линия,
                Filter = String.Format(Properties.Resources.strFilter_ФП_A,
                Properties.Resources.strFilter_Ext_ФП_Aнс_линия),
                FileName = name,
                InitialDirectory = dir
            };

            System.Windows.Forms.DialogResult result = openFileDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK && openFileDlg.FileName != "")
            {
                proc.SetReesterData(47, openFileDlg.FileName, "");
                // A user load reads everything, including the test number, date and curves, which
                // restore mode skips.
                boLoadRestore = false;
                LoadXmlFileGraph(openFileDlg.FileName);
                AfterLoadXmlFileGraph();
            }
        }
        /// <summary>
        /// After loading, the bandwidth is recomputed for the loaded marker and the input radio
        /// buttons are set from the loaded value. Axes are then reset, with the saved limits
        /// applied only where their flags are set.
        /// </summary>
        public override bool AfterLoadXmlFileGraph()
        {
            base.AfterLoadXmlFileGraph();
            OnAnnotation(null, null);
            // boLoad keeps the dB/V handlers inside onSetIzmeritel from clearing the curves just
            // read.
            boLoad = true;
            onSetIzmeritel();
            boLoad = false;
            // Limits go back to automatic before the saved fixed ones are applied, as in the
            // set-scale button.
            if ((oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
            {
                oxypGraphФП.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraphФП.mm.Model.Axes[1].Minimum = double.NaN;
            }
            if ((!cbXmax) && (!cbYmax) && (!cbYmin) && (!cbXmin))
            {
                oxypGraphФП.oxypGraph.ResetAllAxes();
            }
            else
            {
                if ((oxypGraphФП.mm.Model.Axes != null) && (oxypGraphФП.mm.Model.Axes.Count > 1))
                {
                    if (cbYmax)
                    {
                        oxypGraphФП.mm.Model.Axes[0].Maximum = dYmax;
                    }
                    if (cbYmin)
                    {
                        oxypGraphФП.mm.Model.Axes[0].Minimum = dYmin;
                    }
                    if (cbXmax)
                    {
                        oxypGraphФП.mm.Model.Axes[1].Maximum = dXmax;
                    }
                    if (cbXmin)
                    {
                        oxypGraphФП.mm.Model.Axes[1].Minimum = dXmin;
                    }
                }
            }
            oxypGraphФП.oxypGraph.RefreshPlot(true);
            return true;
        }

        /// <summary>
        /// Uses the same folder rules as loading, without a file name; the folder is created if
        /// missing.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string dir = Environment.GetFolderPath(
                    Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            dir = dir.Replace(@"\\", @"\");
            string data = (string)proc.GetReesterData(47, "");
            if (!String.IsNullOrEmpty(data))
            {
                string directory = proc.GetDirectoryName(data);
                if (!String.IsNullOrEmpty(directory))
                {
                    dir = directory;
                }
            }

            // The chosen or default folder must exist before the dialog opens in it.
            proc.CheckCreateDirectory(dir);

            DateTime dtNow = DateTime.Now;
            // The default name carries day, month and year from DateTime.Now without zero padding.
            System.Windows.Forms.SaveFileDialog openFileDlg = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_ФП_Aнс_линия,
                Filter = String.Format(Properties.Resources.strFilter_ФП_A,
                Properties.Resources.strFilter_Ext_ФП_Aнс_линия),
                FileName = "RETOM_HF64_graph_" + dtNow.Day.ToString() + "." + dtNow.Month.ToString() + "." + dtNow.Year.ToString() + "." + Properties.Resources.strFilter_Ext_ФП_Aнс_линия,
                InitialDirectory = dir
            };

            System.Windows.Forms.DialogResult result = openFileDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK && openFileDlg.FileName != "")
            {
                proc.SetReesterData(47, openFileDlg.FileName, "");
                boLoadRestore = false;
                SaveXmlFileGraph(openFileDlg.FileName);
            }
        }

        /// <summary>
        /// Writes a root element with an Info element holding save time and program version, the
        /// base section, a Parametrs element with limits, input, generator, meter and resistor
        /// children, and a Data_Graph_ФП element with every series and its points. Any failure is
        /// shown and returns false.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile))
                return false;

            bool retVal = true;
            try
            {
                // UTF-8 with indentation; all numbers below use the invariant culture so
                // LoadXmlFileGraph can parse them on any locale.
                XmlTextWriter tw = new XmlTextWriter(xmlfile, Encoding.UTF8);
                tw.Formatting = Formatting.Indented;
                tw.WriteStartDocument();
                tw.WriteStartElement("RETOM-HF64");

                tw.WriteStartElement("Info");

                // Round-trip kind keeps the time zone information of the save time.
                tw.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                tw.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                tw.WriteEndElement();
                #region Запись
                // The base class writes its own section before this window's Parametrs.
                WriteParametrs_RETOM(tw);
                tw.WriteStartElement("Parametrs");

                // Test number and date go first because the loader reads them from Parametrs
                // unless in restore mode.
                tw.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                tw.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));

                tw.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));

                tw.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                tw.WriteAttributeString("Graph_Kompensacia", cbKompensacia.ToString(Ci));

                // Each axis limit is stored with its Used flag, so a limit is kept even when it is
                // not applied.
                tw.WriteStartElement("Window_Graph_MinX");
                tw.WriteAttributeString("Value", dXmin.ToString(Ci));
                tw.WriteAttributeString("Used", cbXmin.ToString(Ci));
                tw.WriteEndElement();
                tw.WriteStartElement("Window_Graph_MinY");
                tw.WriteAttributeString("Value", dYmin.ToString(Ci));
                tw.WriteAttributeString("Used", cbYmin.ToString(Ci));
                tw.WriteEndElement();

                tw.WriteStartElement("Window_Graph_MaxX");
                tw.WriteAttributeString("Value", dXmax.ToString(Ci));
                tw.WriteAttributeString("Used", cbXmax.ToString(Ci));
                tw.WriteEndElement();
                tw.WriteStartElement("Window_Graph_MaxY");
                tw.WriteAttributeString("Value", dYmax.ToString(Ci));
                tw.WriteAttributeString("Used", cbYmax.ToString(Ci));
                tw.WriteEndElement();

                // XML comments are skipped by the loader, which only looks at element nodes.
                tw.WriteComment("Пара приборов");
                tw.WriteStartElement("Pribors");
                tw.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                tw.WriteEndElement();

                tw.WriteComment("Данные генератора");
                tw.WriteStartElement("Generator");
                tw.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                tw.WriteAttributeString("F1", dF1.ToString(Ci));
                tw.WriteAttributeString("F2", dF2.ToString(Ci));
                tw.WriteAttributeString("Fstep", dF.ToString(Ci));
                tw.WriteAttributeString("U", dU.ToString(Ci));
                tw.WriteEndElement();

                tw.WriteComment("Данные измерителя");
                tw.WriteStartElement("Izmeritel");
                tw.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                tw.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                tw.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                tw.WriteEndElement();

                tw.WriteComment("Данные для расчёта затухания");
                tw.WriteStartElement("Zatuh");
                tw.WriteAttributeString("R1", dR1.ToString(Ci));
                tw.WriteAttributeString("R2", dR2.ToString(Ci));
                tw.WriteEndElement();

                // Closes Parametrs, so Data_Graph_ФП follows it and the loader meets the display
                // mode before any points.
                tw.WriteEndElement();

                tw.WriteComment("Данные графиков");
                tw.WriteStartElement("Data_Graph_ФП");
                // In restore mode, or with no series, Data_Graph_ФП is written empty and loading
                // leaves the curves alone.
                if ((!boLoadRestore) && (oxypGraphФП != null) && (oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Series != null) && (oxypGraphФП.mm.Model.Series.Count > 0))
                {
                    try
                    {
                        if ((oxypGraphФП.mm.Model.Annotations != null) && (oxypGraphФП.mm.Model.Annotations.Count > 0))
                        {
                            // The marker level is saved so a loaded file can reproduce the same
                            // bandwidth.
                            tw.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y.ToString(Ci));
                        }
                        tw.WriteAttributeString("Count_Graph", oxypGraphФП.mm.Model.Series.Count.ToString(Ci));
                        for (int i = 0; i < oxypGraphФП.mm.Model.Series.Count; i++)
                        {
                            {
                                tw.WriteComment("Данные " + i.ToString(Ci) + " графика");
                                tw.WriteStartElement("Data_Graph");
                                var series = oxypGraphФП.mm.Model.Series[i] as OxyPlot.Series.LineSeries;
                                tw.WriteAttributeString("N", i.ToString(Ci));
                                // Count_Points comes before the points; the loader skips reading
                                // points when it is below 1.
                                tw.WriteAttributeString("Count_Points", series.Points.Count.ToString(Ci));
                                tw.WriteAttributeString("Title", series.Title);
                                if ((series.Points.Count > 0) && (oxypGraphФП.mm.Model.Axes.Count > 1))
                                {

                                    for (int j = 0; j < series.Points.Count; j++)
                                    {
                                        tw.WriteStartElement("Point");
                                        tw.WriteAttributeString("GR", i.ToString(Ci));
                                        tw.WriteAttributeString("N", j.ToString(Ci));
                                        tw.WriteAttributeString("X", series.Points[j].X.ToString(Ci));
                                        double d = series.Points[j].Y;
                                        tw.WriteAttributeString("Y", d.ToString(Ci));
                                        tw.WriteEndElement();
                                    }
                                }
                                tw.WriteEndElement();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                tw.WriteEndElement();
                #endregion
                tw.WriteEndElement();

                tw.WriteEndDocument();
                tw.Flush();
                tw.Close();
            }
            catch (Exception e)
            {
                // Any failure while writing lands here: it is logged and shown, and false is
                // returned.
                Console.WriteLine("запись графика Aнс со стороны линии  " + e.ToString());
                retVal = false;
                MessageBox.Show("Не удалось произвести запись графика Aнс со стороны линии РетомВЧ64." + e.ToString(),
                    "Ошибка записи",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return retVal;
        }
        /// <summary>
        /// Reads the file as a stream of elements and applies each known one as it passes. Returns
        /// false for an empty name, a missing file, a declined version warning or any exception.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (String.IsNullOrEmpty(xmlfile))
                return false;
            if (!File.Exists(xmlfile))
                return false;
            bool retVal = true;
            try
            {
                double d64;
                int i32;
                bool bo;

                // DTD content is ignored and no resolver is set, so no external references are
                // fetched during reading.
                XmlTextReader tr = new XmlTextReader(xmlfile);
                tr.DtdProcessing = DtdProcessing.Ignore;
                tr.XmlResolver = null;
                // Elements are handled in file order; unknown names and non-element nodes fall
                // through.
                while (!tr.EOF)
                {
                    tr.Read();
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        string stTemp__ = tr.Name;
                        switch (stTemp__)
                        {
                            case "Info":
                                {
                                    // A version that differs from the running program triggers a
                                    // question; answering No closes the reader and stops loading.
                                    string stTemp = tr.GetAttribute("SoftwareVersion");
                                    if ((Assembly.GetExecutingAssembly().GetName().Version.ToString() != stTemp) &&
                                        (MessageBoxEx.Show("Версия файла графика Aнс со стороны линии не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                            "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                        )
                                    {
                                        tr.Close();

                                        return false;
                                    }
                                }
                                break;
                            case "Parametrs":
                                {
                                    // Setting the display mode calls its handler, which clears all
                                    // curves because boLoad is false here. The saver writes
                                    // Parametrs before Data_Graph_ФП, so this clear happens before
                                    // the points are read.
                                    bo = false;
                                    if (bool.TryParse(tr.GetAttribute("Type_Graph"), out bo))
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
                                    if (bool.TryParse(tr.GetAttribute("Graph_Nalogenie"), out bo))
                                    {
                                        cb3Graph = bo;
                                    }
                                    if (bool.TryParse(tr.GetAttribute("Graph_Kompensacia"), out bo))
                                    {
                                        cbKompensacia = bo;
                                    }
                                    // In restore mode only the display flags are taken from
                                    // Parametrs; the test number and date are kept.
                                    if (boLoadRestore)
                                    {
                                        break;
                                    }
                                    if (Int32.TryParse(tr.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out i32))
                                    {
                                        NumberRetomProv = i32;
                                    }
                                    DateTime dt;
                                    // An unparsable date leaves DateTimeProv unchanged.
                                    if (!DateTime.TryParse(tr.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dt))
                                    {
                                        break;
                                    }
                                    DateTimeProv = dt;
                                }

                                break;
                            case "Window_Graph_MinX":
                                {
                                    // A value and its flag parse separately, so a bad value still
                                    // lets the flag load.
                                    if (Double.TryParse(tr.GetAttribute("Value"), NumberStyles.Number, Ci, out d64))
                                    {
                                        dXmin = d64;
                                    }

                                    bo = false;
                                    if (bool.TryParse(tr.GetAttribute("Used"), out bo))
                                    {
                                        cbXmin = bo;
                                    }
                                }
                                break;
                            case "Window_Graph_MinY":
                                {
                                    if (Double.TryParse(tr.GetAttribute("Value"), NumberStyles.Number, Ci, out d64))
                                    {
                                        dYmin = d64;
                                    }

                                    bo = false;
                                    if (bool.TryParse(tr.GetAttribute("Used"), out bo))
                                    {
                                        cbYmin = bo;
                                    }
                                }
                                break;
                            case "Window_Graph_MaxX":
                                {
                                    if (Double.TryParse(tr.GetAttribute("Value"), NumberStyles.Number, Ci, out d64))
                                    {
                                        dXmax = d64;
                                    }

                                    bo = false;
                                    if (bool.TryParse(tr.GetAttribute("Used"), out bo))
                                    {
                                        cbXmax = bo;
                                    }
                                }
                                break;
                            case "Window_Graph_MaxY":
                                {
                                    if (Double.TryParse(tr.GetAttribute("Value"), NumberStyles.Number, Ci, out d64))
                                    {
                                        dYmax = d64;
                                    }

                                    bo = false;
                                    if (bool.TryParse(tr.GetAttribute("Used"), out bo))
                                    {
                                        cbYmax = bo;
                                    }
                                }
                                break;

                            case "Generator":
                                // Each generator value goes through its setter, which refreshes
                                // the box and, for the frequencies and voltage, re-runs
                                // CheckErrorsParam.
                                if (Int32.TryParse(tr.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out i32))
                                {
                                    iRout = i32;
                                }
                                if (Double.TryParse(tr.GetAttribute("F1"), NumberStyles.Number, Ci, out d64))
                                {
                                    dF1 = d64;
                                }
                                if (Double.TryParse(tr.GetAttribute("F2"), NumberStyles.Number, Ci, out d64))
                                {
                                    dF2 = d64;
                                }
                                if (Double.TryParse(tr.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d64))
                                {
                                    dF = d64;
                                }
                                if (Double.TryParse(tr.GetAttribute("U"), NumberStyles.Number, Ci, out d64))
                                {
                                    dU = d64;
                                }
                                break;

                            case "Izmeritel":
                                if (Int32.TryParse(tr.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out i32))
                                {
                                    iRin = i32;
                                }
                                if (Int32.TryParse(tr.GetAttribute("Predel"), NumberStyles.Integer, Ci, out i32))
                                {
                                    // The range is cast to byte; onPredelU, through the setter,
                                    // turns anything other than 1 or 2 into 2.
                                    iPredelU = (byte)i32;
                                }
                                if (Int32.TryParse(tr.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out i32))
                                {
                                    iTizm = i32;
                                }
                                break;

                            case "Zatuh":
                                if (Double.TryParse(tr.GetAttribute("R1"), NumberStyles.Number, Ci, out d64))
                                {
                                    dR1 = (double)(d64);
                                }
                                if (Double.TryParse(tr.GetAttribute("R2"), NumberStyles.Number, Ci, out d64))
                                {
                                    dR2 = (double)(d64);
                                }
                                break;

                            case "Data_Graph_ФП":
                                {
                                    // In restore mode the curves and marker are left as they are.
                                    if (boLoadRestore)
                                    {
                                        break;
                                    }
                                    int iCountGraph = 0;
                                    if (Double.TryParse(tr.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out d64))
                                    {
                                        if ((oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Annotations != null) && (oxypGraphФП.mm.Model.Annotations.Count > 0))
                                        {
                                            ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y = d64;
                                            oxypGraphФП.mm.Model.Annotations[0].Text = ((LineAnnotation)(oxypGraphФП.mm.Model.Annotations[0])).Y.ToString(string.Format("0.00 {0}", oxypGraphФП.mm.Model.Axes[0].Title));
                                        }
                                    }
                                    if (Int32.TryParse(tr.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out i32))
                                    {
                                        iCountGraph = i32;
                                    }
                                    // A missing or zero Count_Graph means no curves follow, and
                                    // the element is skipped.
                                    if (iCountGraph < 1)
                                    {
                                        break;
                                    }
                                    // Reads Data_Graph elements until the end of Data_Graph_ФП,
                                    // skipping comment and whitespace nodes.
                                    while (tr.Read())
                                    {
                                        // The only end tag met here is the end of Data_Graph_ФП,
                                        // because each Data_Graph is consumed by the inner loop or
                                        // is self-closing.
                                        if (tr.NodeType == XmlNodeType.EndElement)
                                        {
                                            break;
                                        }
                                        if (tr.NodeType != XmlNodeType.Element)
                                        {
                                            continue;
                                        }
                                        // Any element other than Data_Graph ends the curve
                                        // section.
                                        if (tr.Name != "Data_Graph")
                                        {
                                            break;
                                        }
                                        int iNumGraph = 0;
                                        int iCountPt = 0;
                                        if (Int32.TryParse(tr.GetAttribute("N"), NumberStyles.Integer, Ci, out i32))
                                        {
                                            iNumGraph = i32;
                                        }
                                        // A series number the chart does not have stops reading
                                        // all further curves.
                                        if (!((oxypGraphФП.mm != null) && (oxypGraphФП.mm.Model != null) && (oxypGraphФП.mm.Model.Series != null) && (oxypGraphФП.mm.Model.Series.Count > iNumGraph)))
                                        {
                                            break;
                                        }
                                        var series = oxypGraphФП.mm.Model.Series[iNumGraph] as OxyPlot.Series.LineSeries;
                                        series.Title = tr.GetAttribute("Title") ?? string.Empty;
                                        // The series is emptied before its points are read, so
                                        // loading replaces rather than appends.
                                        series.Points.Clear();
                                        if (Int32.TryParse(tr.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out i32))
                                        {
                                            iCountPt = i32;
                                        }

                                        // A series with no points was written self-closing, so
                                        // there is no end tag to consume and the loop moves on.
                                        if (iCountPt < 1)
                                        {
                                            continue;
                                        }
                                        // Point elements are self-closing, so the first end tag
                                        // here belongs to Data_Graph and ends this series.
                                        while (tr.Read())
                                        {
                                            if (tr.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                            else if (tr.NodeType == XmlNodeType.Element)
                                            {
                                                if (tr.Name != "Point")
                                                {
                                                    break;
                                                }
                                                double X_ = 0;
                                                double Y_ = 0;
                                                // A point is added only when both X and Y parse;
                                                // AddPointToGraphФП is one-based, hence iNumGraph +
                                                // 1.
                                                if (proc.ReadDoubleTryParse(tr, "X", out d64))
                                                {
                                                    X_ = d64;
                                                    if (proc.ReadDoubleTryParse(tr, "Y", out d64))
                                                    {
                                                        Y_ = d64;
                                                        AddPointToGraphФП(iNumGraph + 1, X_, Y_);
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
                tr.Close();
            }
            catch (Exception e)
            {
                // A read or parse failure is logged and shown, and false is returned.
                Console.WriteLine("загрузка графика Aнс со стороны линии  " + e.ToString());
                retVal = false;
                MessageBox.Show("Не удалось произвести загрузку графика Aнс со стороны линии РетомВЧ64." + e.ToString(),
                "Ошибка чтения или отсутствует файл",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return retVal;
        }

        #region Иза RETOM-57M
        /// <summary>
        /// Sets up the range buttons for input iPribor. Inputs 0, 2 and 4 show two range choices
        /// with their labels, while 1 and 3 hide them. The method then sets the dB/V option,
        /// applies its handler and shows the resistance panel only for input 4.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0x00:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = "  3 В  ";
                        HiPredel.Content = " 300 В ";
                    }
                    break;

                case 0x02:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = " 100 мА ";
                        HiPredel.Content = "  1 А   ";
                    }
                    break;
                case 0x01:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                        LoPredel.Content = " 100 мА ";
                        HiPredel.Content = "  1 А   ";
                    }
                    break;
                case 0x04:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = "  1 В  ";
                        HiPredel.Content = " 100 В ";
                    }
                    break;
                case 0x03:
                    {
                        LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                        LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                        LoPredel.Content = "  1 В  ";
                        HiPredel.Content = " 100 В ";
                    }
                    break;
            }
            // Inputs 1 and 2 force the dB mode flag on and lock its checkbox; 0, 3 and 4 unlock
            // it.
            switch (iCheckPribor)
            {
                case 0x00: case 0x03: case 0x04: cb_dB_V.IsEnabled = true; break;
                case 0x01: case 0x02: cbGraph_dB_V = true; cb_dB_V.IsEnabled = false; break;
            }
            // Applying the handler here clears all curves unless boLoad is set.
            if (cbGraph_dB_V)
            {
                cb_dB_V_Checked(null, null);
            }
            else
            {
                cb_dB_V_Unchecked(null, null);

            }
            // The range panel follows the range buttons' visibility, so it disappears for inputs 1
            // and 3.
            spRizm.Visibility = iPribor == 0x04 ? Visibility.Visible : Visibility.Collapsed;
            wpФП_Predel.Visibility = LoPredel.Visibility;
        }
        /// <summary>
        /// Makes the range radio buttons match iPredelU: both are cleared, then 1 checks the low
        /// button and 2 the high one. Nothing happens while winФП_Aнс_линия is null.
        /// </summary>
        private void onPredelU()
        {
            if (winФП_Aнс_линия != null)
            {
                if (winФП_Aнс_линия.LoPredel.IsChecked.HasValue)
                    winФП_Aнс_линия.LoPredel.IsChecked = false;
                if (winФП_Aнс_линия.HiPredel.IsChecked.HasValue)
                    winФП_Aнс_линия.HiPredel.IsChecked = false;
                switch (iPredelU)
                {
                    case 1:
                        {
                            if (winФП_Aнс_линия.LoPredel.IsChecked.HasValue)
                                winФП_Aнс_линия.LoPredel.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                            if (winФП_Aнс_линия.HiPredel.IsChecked.HasValue)
                                winФП_Aнс_линия.HiPredel.IsChecked = true;
                        }
                        break;
                    // Any other value checks the high button and assigns 2; the setter calls this
                    // method again, and the second pass takes case 2.
                    default:
                        {
                            winФП_Aнс_линия.HiPredel.IsChecked = true;
                            iPredelU = 2;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the radio buttons back into iPredelU: the low button gives 1, the high button 2.
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if (winФП_Aнс_линия.LoPredel.IsChecked.HasValue)
            {
                if (winФП_Aнс_линия.LoPredel.IsChecked.Value)
                {
                    iPredelU = 1;
                    return;
                }
            }
            if (winФП_Aнс_линия.HiPredel.IsChecked.HasValue)
            {
                if (winФП_Aнс_линия.HiPredel.IsChecked.Value)
                {
                    iPredelU = 2;
                    return;
                }
            }
            // With neither button checked the range defaults to 2.
            iPredelU = 2;
        }

        /// <summary>
        /// The combo index becomes iRin and is sent immediately while measuring, to the meter and
        /// as notice 121 to the other input-1 windows.
        /// </summary>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            if (cb != null)
            {
                int ind = cb.SelectedIndex;
                {
                    // An empty selection (−1) becomes 255 through the byte cast.
                    iRin = (byte)ind;
                    if (boStart_Stop)
                    {
                        SendMsg(121, 21, (byte)iRin);
                        SendMsg(20, 21, (byte)iRin);
                    }
                }
            }
        }
        /// <summary>
        /// Maps the checked radio button to iCheckPribor: U_LF 0, I_LF 1, I_HF 2, U_HF 3, and
        /// anything else, including rb_in_izm1, 4. It then refreshes the range panel.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {

            if (winФП_Aнс_линия != null)
            {
                iCheckPribor = winФП_Aнс_линия.rb_in_U_LF.IsChecked.HasValue && winФП_Aнс_линия.rb_in_U_LF.IsChecked.Value
                    ? (byte)0
                    : winФП_Aнс_линия.rb_in_I_LF.IsChecked.HasValue && winФП_Aнс_линия.rb_in_I_LF.IsChecked.Value
                    ? (byte)1
                    : winФП_Aнс_линия.rb_in_I_HF.IsChecked.HasValue && winФП_Aнс_линия.rb_in_I_HF.IsChecked.Value
                    ? (byte)2
                    : winФП_Aнс_линия.rb_in_U_HF.IsChecked.HasValue && winФП_Aнс_линия.rb_in_U_HF.IsChecked.Value
                    ? (byte)3
                    : (byte)4;

            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        /// <summary>
        /// Inverse of onIzmeritel: all five buttons are cleared, then the one for iCheckPribor is
        /// checked. A value outside 0–4 leaves none checked.
        /// </summary>
        private void onSetIzmeritel()
        {
            winФП_Aнс_линия.rb_in_U_LF.IsChecked =
                    winФП_Aнс_линия.rb_in_U_HF.IsChecked =
                    winФП_Aнс_линия.rb_in_I_LF.IsChecked =
                    winФП_Aнс_линия.rb_in_I_HF.IsChecked =
                    winФП_Aнс_линия.rb_in_izm1.IsChecked = false;
            switch (iCheckPribor)
            {
                case 0x03: winФП_Aнс_линия.rb_in_U_HF.IsChecked = true; break;
                case 0x04: winФП_Aнс_линия.rb_in_izm1.IsChecked = true; break;
                case 0x00: winФП_Aнс_линия.rb_in_U_LF.IsChecked = true; break;
                case 0x01: winФП_Aнс_линия.rb_in_I_LF.IsChecked = true; break;
                case 0x02: winФП_Aнс_линия.rb_in_I_HF.IsChecked = true; break;

            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        private void onGenerator(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// True from sweep start until DoФП starts the first point. It changes the dFtek setter and
        /// DoФП's timeout.
        /// </summary>
        private bool boFirstPoint = false;

        /// <summary>
        /// Saves the chart as a PNG chosen through slot 48 and opens the folder that contains it; a
        /// cancelled choice gives null and nothing happens.
        /// </summary>
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string fileName = proc.GetFilename(48, ".png files|*.png", "png", true);
            if (fileName != null)
            {
                oxypGraphФП.oxypGraph.SaveBitmap(fileName);
                proc.OpenContainingFolder(fileName);
            }
        }

        private void oxypGraphФП_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        #region печать и прочее над графиком ФП
        /// <summary>
        /// Opens the table window for the curves. It refuses while either mode runs, while the
        /// model is busy, or when every series is empty.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            if (!IsVisible) return;
            if (boStart_Stop) return;
            if (!boStopФП) return;
            if (oxypGraphФП != null)
            {
                if ((oxypGraphФП.mm == null) || (oxypGraphФП.mm.Model == null) || oxypGraphФП.mm.Model.boBusy) return;
                if ((oxypGraphФП.mm.Model.Series == null)) return;
                if (oxypGraphФП.mm.Model.Series.Select(t => t as OxyPlot.Series.LineSeries).Select(LS => LS.Points.Count).Sum() == 0)
                {
                    MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                    return;
                }
            }
            // The chart is saved to a temporary XAML file for the table window; a failed save is
            // ignored and the window still opens.
            string stXamlName = proc.CheckCreateTmpFile("rethf64.tmp", 0, 15);
            try
            {
                oxypGraphФП.oxypGraph.SaveXaml(stXamlName);
            }
            catch (Exception)
            { }
            wTableGraph w1 = new wTableGraph()
            {
                GraphHeight = oxypGraphФП.ActualHeight,
                GraphWidth = oxypGraphФП.ActualWidth,
                TypeDG = (byte)15,
                PathXamlGraphFile = stXamlName,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            w1.BindData(oxypGraphФП.mm.Model);
            w1.ShowDialog();
        }

        /// <summary>
        /// Prints the chart model through OxyPlot's XPS exporter; NaN sizes leave the page size to
        /// the exporter.
        /// </summary>
        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(oxypGraphФП.mm.Model, Double.NaN, Double.NaN);
        }

        /// <summary>
        /// Same checks and preparation as onViewTable, but calls the table window's
        /// printMenuitem_Click_Word routine instead of showing the window.
        /// </summary>
        private void toWord(object sender, RoutedEventArgs e)
        {
            if (!IsVisible) return;
            if (boStart_Stop) return;
            if (!boStopФП) return;
            if (oxypGraphФП != null)
            {
                if ((oxypGraphФП.mm == null) || (oxypGraphФП.mm.Model == null) || oxypGraphФП.mm.Model.boBusy) return;
                if ((oxypGraphФП.mm.Model.Series == null)) return;
                if (oxypGraphФП.mm.Model.Series.Select(t => t as OxyPlot.Series.LineSeries).Select(LS => LS.Points.Count).Sum() == 0)
                {
                    MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                    return;
                }
            }
            string stXamlName = proc.CheckCreateTmpFile("rethf64.tmp", 0, 15);
            try
            {
                oxypGraphФП.oxypGraph.SaveXaml(stXamlName);
            }
            catch (Exception)
            { }
            wTableGraph w1 = new wTableGraph()
            {
                GraphHeight = oxypGraphФП.ActualHeight,
                GraphWidth = oxypGraphФП.ActualWidth,
                TypeDG = (byte)15,
                PathXamlGraphFile = stXamlName,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            w1.BindData(oxypGraphФП.mm.Model);
            w1.printMenuitem_Click_Word(null, null);
        }
        /// <summary>
        /// Same preparation again, ending in the table window's printMenuitem_Click_Excel routine.
        /// </summary>
        private void toExcel(object sender, RoutedEventArgs e)
        {
            if (!IsVisible) return;
            if (boStart_Stop) return;
            if (!boStopФП) return;
            if (oxypGraphФП != null)
            {
                if ((oxypGraphФП.mm == null) || (oxypGraphФП.mm.Model == null) || oxypGraphФП.mm.Model.boBusy) return;
                if ((oxypGraphФП.mm.Model.Series == null)) return;
                if (oxypGraphФП.mm.Model.Series.Select(t => t as OxyPlot.Series.LineSeries).Select(LS => LS.Points.Count).Sum() == 0)
                {
                    MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
                    return;
                }
            }
            string stXamlName = proc.CheckCreateTmpFile("rethf64.tmp", 0, 15);
            try
            {
                oxypGraphФП.oxypGraph.SaveXaml(stXamlName);
            }
            catch (Exception)
            { }
            wTableGraph w1 = new wTableGraph()
            {
                GraphHeight = oxypGraphФП.ActualHeight,
                GraphWidth = oxypGraphФП.ActualWidth,
                TypeDG = (byte)15,
                PathXamlGraphFile = stXamlName,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            w1.BindData(oxypGraphФП.mm.Model);
            w1.printMenuitem_Click_Excel(null, null);
        }
        #endregion
    }
}
