using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using common_proc;
using common_sp;
using common_sp.Graph;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using R64_ANKA_AVPA_PRM.Properties;
using System.IO.Ports;
using System.Windows.Threading;

namespace R64_ANKA_AVPA_PRM
{
  /// <summary>
  /// 34 АЧХ  № 34  АЧХ ПФВЧ-1
  /// </summary>
  public partial class check_35 : CheckMain
  {
    #region Variables
    private bool bo1111;
    private int icountprov;

    /// <summary>
    /// Band found by OnAnnotation: the left and right crossings of the annotation line, their
    /// midpoint and the width between them; double.MinValue before a run is analysed, NaN when
    /// fewer than two crossings were found.
    /// </summary>
    double _dFpolosa_Right;
    double _dFpolosa_Central;
    double _dFpolosa_Left;
    double _dFpolosa_;

    double _dFprm_;
    /// <summary>
    /// Setting this stores the value, refreshes tbFprm, reruns the base class's CheckErrorsParam
    /// and calls Set_F(false); the properties below follow the same store-then-refresh pattern with
    /// their own controls.
    /// </summary>
    public double dFprm_
    {
      get { return _dFprm_; }
      set
      {
        _dFprm_ = value;
        proc.UpdateDataFrameworkElement(tbFprm);
        CheckErrorsParam();
        Set_F(false);
      }
    }
    double _dR1_;
    /// <summary>
    /// dR1 and dR2 refresh their text boxes through WindowPribor rather than proc; the constructor
    /// sets both to 75.
    /// </summary>
    public double dR1
    {
      get { return _dR1_; }
      set
      {
        _dR1_ = value;
        WindowPribor.UpdateDataFrameworkElement(tbR1);
      }
    }
    double _dR2_;
    public double dR2
    {
      get { return _dR2_; }
      set
      {
        _dR2_ = value;
        WindowPribor.UpdateDataFrameworkElement(tbR2);
      }
    }
    double _dF1_;
    /// <summary>
    /// dF1, dF2, deltaF and dUout are the generator values written to and read back from the
    /// Generator element of the graph XML; each assignment also refreshes its text box, and all but
    /// deltaF rerun CheckErrorsParam.
    /// </summary>
    public double dF1
    {
      get { return _dF1_; }
      set
      {
        _dF1_ = value;

        proc.UpdateDataFrameworkElement(tbF1);
        CheckErrorsParam();
      }
    }

    double _dF2_;
    public double dF2
    {
      get { return _dF2_; }
      set
      {
        _dF2_ = value;
        proc.UpdateDataFrameworkElement(tbF2);
        CheckErrorsParam();
      }
    }

    double _deltaF_;
    public double deltaF
    {
      get { return _deltaF_; }
      set
      {
        _deltaF_ = value;
        proc.UpdateDataFrameworkElement(tbdeltaU);
      }
    }

    double _dU_;
    /// <summary>
    /// Generator output amplitude. Do passes it to Out_U_F1_Out1 at each step, the oscilloscope
    /// branch of ReceiveMsg divides it by twice the measured level to get attenuation, and the
    /// multimeter branch moves it up and down by Ustep.
    /// </summary>
    public double dUout
    {
      get { return _dU_; }
      set
      {
        _dU_ = value;
        proc.UpdateDataFrameworkElement(tbUout);
        CheckErrorsParam();
      }
    }
    double _dUчувст_;
    /// <summary>
    /// dUчувст, dUувч, dUпч and dUвых are plain stores with no control refresh; double.MinValue
    /// marks them as not yet measured, which the multimeter branch tests with dUчувст &gt;
    /// double.MinValue / 2.
    /// </summary>
    public double dUчувст
    {
      get { return _dUчувст_; }
      set
      {
        _dUчувст_ = value;
      }
    }
    double _dUувч_;
    public double dUувч
    {
      get { return _dUувч_; }
      set
      {
        _dUувч_ = value;
      }
    }
    double _dUпч_;
    public double dUпч
    {
      get { return _dUпч_; }
      set
      {
        _dUпч_ = value;
      }
    }
    double _dUвых_;
    public double dUвых
    {
      get { return _dUвых_; }
      set
      {
        _dUвых_ = value;
      }
    }
    double _dIzm_In_;
    /// <summary>
    /// Level measured on ADC1: the Goertzel result at dFtek divided by √2, set in the oscilloscope
    /// branch of ReceiveMsg.
    /// </summary>
    public double dIzm_In
    {
      get { return _dIzm_In_; }
      set
      {
        _dIzm_In_ = value;
        proc.UpdateDataFrameworkElement(tbIzm_In);
      }
    }
    double _dIzm_Out_;
    public double dIzm_Out
    {
      get { return _dIzm_Out_; }
      set
      {
        _dIzm_Out_ = value;
        proc.UpdateDataFrameworkElement(tbIzm_Out);
      }
    }

    double _dIzm_Zatuch_;
    /// <summary>
    /// Attenuation in dB shown in tbIzm_Zatuch; both ReceiveMsg branches write it, and steps 7 and
    /// 8 of the multimeter sequence compare it with N[iCountN].
    /// </summary>
    public double dIzm_Zatuch
    {
      get { return _dIzm_Zatuch_; }
      set
      {
        _dIzm_Zatuch_ = value;
        proc.UpdateDataFrameworkElement(tbIzm_Zatuch);
      }
    }

    double _dFtek_;
    /// <summary>
    /// Current generator frequency in Hz; Do advances or replaces it, and StartOscilADC1 derives
    /// the ADC1 clock count from it.
    /// </summary>
    public double dFtek
    {
      get { return _dFtek_; }
      set
      {
        _dFtek_ = value;
        proc.UpdateDataFrameworkElement(tbFtek);
      }
    }
    public double dFpolosa_Central
    {
      get { return _dFpolosa_Central; }
      set
      {
        _dFpolosa_Central = value;
      }
    }
    public double dFpolosa_Left
    {
      get { return _dFpolosa_Left; }
      set
      {
        _dFpolosa_Left = value;
      }
    }
    public double dFpolosa_Right
    {
      get { return _dFpolosa_Right; }
      set
      {
        _dFpolosa_Right = value;
      }
    }

    public double dFpolosa
    {
      get { return _dFpolosa_; }
      set
      {
        _dFpolosa_ = value;
      }
    }

    //  Измеритель АС/АП
    //  byPredel
    byte _iPredelU;              /// предел измерения  1 - вольты, 2 - амперы
    /// <summary>
    /// Saved to and restored from the Izmeritel element as Predel; the constructor sets Predel.A.
    /// </summary>
    public byte iPredelU
    {
      get { return _iPredelU; }
      set
      {
        _iPredelU = value;
        onPredelU();
      }
    }

    //  Графика
    bool _cb3Graph;
    /// <summary>
    /// When true, onStart clears only graphs 1 and 2 at the start of a run; when false it clears
    /// every graph. Stored in the XML as Graph_Nalogenie.
    /// </summary>
    public bool cb3Graph
    {
      get { return _cb3Graph; }
      set
      {
        _cb3Graph = value;
        proc.UpdateDataFrameworkElement(cb_Nalogenie);
      }
    }
    /// <summary>
    /// The axis limits are static, so all check_35 windows share them; the instance properties
    /// below also push each value to oxypGraph_AFC, with a null check in case the control does not
    /// exist yet.
    /// </summary>
    static double _dXmin, _dXmax, _dYmin, _dYmax;

    public static double dTpause { get; set; }

    public double dXmin
    {
      get { return _dXmin; }
      set
      {
        _dXmin = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dXmin = value;
        proc.UpdateDataFrameworkElement(minX);
      }
    }
    public double dXmax
    {
      get { return _dXmax; }
      set
      {
        _dXmax = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dXmax = value;
        proc.UpdateDataFrameworkElement(maxX);
      }
    }
    public double dYmin
    {
      get { return _dYmin; }
      set
      {
        _dYmin = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dYmin = value;
        proc.UpdateDataFrameworkElement(minY);
      }
    }
    public double dYmax
    {
      get { return _dYmax; }
      set
      {
        _dYmax = value; if (oxypGraph_AFC != null) oxypGraph_AFC.dYmax = value;
        proc.UpdateDataFrameworkElement(maxY);
      }
    }

    /// <summary>
    /// Used flags for the four axis limits. When all four are false, new results are autoscaled; if
    /// any is set, Set_AXES_MinMax applies the stored limits instead.
    /// </summary>
    bool _cbXmin, _cbXmax, _cbYmin, _cbYmax;

    public bool cbXmin
    {
      get { return _cbXmin; }
      set
      {
        _cbXmin = value;
        proc.UpdateDataFrameworkElement(cb_minX);
      }
    }

    public bool cbXmax
    {
      get { return _cbXmax; }
      set
      {
        _cbXmax = value;
        proc.UpdateDataFrameworkElement(cb_maxX);
      }
    }

    public bool cbYmin
    {
      get { return _cbYmin; }
      set
      {
        _cbYmin = value;
        proc.UpdateDataFrameworkElement(cb_minY);
      }
    }

    public bool cbYmax
    {
      get { return _cbYmax; }
      set
      {
        _cbYmax = value;
        proc.UpdateDataFrameworkElement(cb_maxY);
      }
    }

    // Пара приборов
    private byte iCheckPribor;
    private double Ampl;

    /// <summary>
    /// startTime_GetRMS is reset by the clear-graph button; the sweep timing does not read either
    /// of these, it uses startTime_.
    /// </summary>
    private DateTime startTime_GetRMS_Tek = DateTime.Now;
    private DateTime startTime_GetRMS = DateTime.Now;

    /// <summary>
    /// 1-based number of the curve that SetTitleActiveGraph titles; onStart ends up setting it to 1
    /// in both branches of its cb3Graph test.
    /// </summary>
    byte bNumberActiveGraph = 1;
    #endregion

    #region Fields
    /// <summary>
    /// Current amplitude step for dUout in the multimeter sequence; its sign sets the direction, so
    /// step 3 stores -UstepM to lower the output.
    /// </summary>
    double Ustep = 0.02;
    protected bool boFirst = true;
    protected byte byCount = 0;
    /// <summary>
    /// D1 and D2 are the two discrete input bits decoded from NI USB state messages; the NI USB
    /// branch writes them and the multimeter steps read them.
    /// </summary>
    private volatile byte D1, D2;
    /// <summary>
    /// Threshold table indexed by iCountN (0 to 4): steps 7 and 8 compare dIzm_Zatuch with
    /// N[iCountN], and steps 9 and 10 plot at x = N[iCountN], so each of the five entries yields
    /// one point on graph 1 and one on graph 2.
    /// </summary>
    protected double[] N = new double[5] { 3, 6, 10, 14, 20 };
    /// <summary>
    /// iCount counts the first readings before step 1 decides (3 in the multimeter branch, 5 in the
    /// NI USB branch, on the same counter); iCount1 counts discarded multimeter readings once iStep
    /// &gt; 4; iCountN indexes N.
    /// </summary>
    protected byte iCount = 0, iCount1 = 0, iCountN = 0;
    int countBase = 65536;
    int countMaxEl_1 = 2097152;
    int countMaxEl_2 = 4194304;
    double Garm1;
    byte bCount = 0;
    /// <summary>
    /// Which state radio button was chosen last (1 to 3); the stop branch of onStart replays it to
    /// restore the D1 and D2 checkboxes.
    /// </summary>
    int bSost = 1;
    double[] arr2;
    private volatile bool StopAutoVGen = true;
    /// <summary>
    /// Lower and upper band limits parsed from Param1 and Param2 by onStart, NaN until then. dFн
    /// also selects the norm text in lb30 and the offsets OnAnnotation adds outside the band.
    /// </summary>
    private double dFн = double.NaN;
    private double dFв = double.NaN;
    /// <summary>
    /// Fmin and Fmax bound dFtek in Do, and a frequency outside them ends the run; UstepK and
    /// UstepM are the amplitude steps the multimeter sequence uses.
    /// </summary>
    double UstepK,
           UstepM,
           Umin = Constants.MIN_U_GEN_1,
           Umax = Constants.MAX_U_GEN_1,
           Fmin = Constants.MIN_FREQ_GEN_1,
           Fmax = Constants.MAX_FREQ_GEN_1;
    int iCount20 = 48;

    /// <summary>
    /// Time of the last generator or oscilloscope request. Do measures the 1.5 s first-shot delay
    /// and the 10 s step timeout from it, so each request and each handled reading resets it.
    /// </summary>
    private DateTime startTime_ = DateTime.Now;
    private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

    /// <summary>
    /// Half-width of the sweep around the band centre. Example: dFн = 100000 and dFв = 120000 give
    /// a centre of 110000, so onStart starts at 12000 Hz, and Do, stepping by 3000 Hz, ends the
    /// sweep at the first frequency above 208000, which is 210000.
    /// </summary>
    private double dfpolosa = 98000d;
    /// <summary>
    /// Lowest attenuation seen while iStep2 is 0; when the sweep ends Do puts the annotation line
    /// at Pmin + 3. onStart resets it to double.MaxValue so the first reading replaces it.
    /// </summary>
    private double Pmin = double.MaxValue;
    /// <summary>
    /// Both must be true for a multimeter reading to be processed; the multimeter branch clears
    /// both after each reading it handles.
    /// </summary>
    private bool boIzmIn1;
    private bool boIzmIn2;
    /// <summary>
    /// True until Do's first oscilloscope shot, which waits 1.5 s and measures at the frequency
    /// onStart already gave the generator, without retuning.
    /// </summary>
    private bool boFirstPoint;
    /// <summary>
    /// Set only while LoadGraphFromFile_Click refreshes the range labels through onSetIzmeritel.
    /// </summary>
    private bool boLoad;
    private double zatFpr;
    private double dFmax;
    private double dFmin;
    /// <summary>
    /// Copied into the static dTpause by the constructor.
    /// </summary>
    private const double iCountPoints = 15d;
    #endregion

    byte D1_b, D1_e, D2_b, D2_e;
    double dStepF = 1000d;
    /// <summary>
    /// Phase of the multimeter sequence in ReceiveMsg, from 1 to 10; onStart sets 1 when a run
    /// starts and 0 when it stops.
    /// </summary>
    int iStep = 0;
    /// <summary>
    /// Highest iStep2 Do accepts; a larger value ends the run.
    /// </summary>
    int iStepMax = 7;
    /// <summary>
    /// 0 during the frequency sweep; from 1 upward it selects which of Param10 to Param18 Do
    /// measures next, and ReceiveMsg files the reading under iStep2 - 1 in Param20 onward.
    /// </summary>
    int iStep2 = 0;
    /// <summary>
    /// Run state toggled by onStart; the NI USB branch mirrors the inputs and checks step 1 only
    /// while it is true.
    /// </summary>
    private volatile bool boStart_Stop;
    private volatile uint ui32_GenSend = 0,
                          ui32_MultGet = 0,
                          ui32_MultSendGet = 0;
    /// <summary>
    /// Handshake between Do and ReceiveMsg. Do moves to a new frequency only when boReadySend_Gen
    /// is true and boReadyRead_Ampl is false; after requesting a shot it sets boReadyRead_Ampl, and
    /// a handled reading sets the pair back the other way. Clearing boReadySend_Gen while
    /// boReadyRead_Ampl stays true makes Do wait for a reply.
    /// </summary>
    private volatile bool boReadyRead_Ampl = false,
                          boReadySend_Gen = false;
    private Thread Thread;
    /// <summary>
    /// boStop ends Do's loop; _boStart_ only pauses it (step handlers clear it around modal
    /// prompts), and the oscilloscope branch ignores data while it is false.
    /// </summary>
    private volatile bool boStop;
    private volatile bool _boStart_ = false;
    /// <summary>
    /// Chooses where the next _3dB_Click puts the line: true means below the maximum, false above
    /// the minimum.
    /// </summary>
    private bool bo3db;

    #region CreateClassForm
    /// <summary>
    /// Allocates 300 result strings and 5 graph strings, loads the XAML and stores spButton in
    /// sbRetomHFConnect.
    /// </summary>
    public check_35()
    {
      _Param = new string[300];

      _ParamGraph = new string[5];

      InitializeComponent();
      sbRetomHFConnect = spButton;
    }
    /// <summary>
    /// Most assignments below go through property setters, so each also refreshes a text box. The
    /// repeated lines overwrite each other; the last ones leave dF1 = 0, dF2 = 120, deltaF = 1000,
    /// and double.MinValue in dUout, dFtek, dIzm_Out and dIzm_In.
    /// </summary>
    public check_35(GroupMediator Mediator)
      : this()
    {
      SetMediator(Mediator);

      iCheckPribor = (byte)SourceIzmerenie.Vizir3D1_AS; oxypGraph_AFC.ReesterTypeRecord = (byte)TypeReestr.ReesterGraph;
      iPredelU = (byte)Predel.A;
      cb3Graph = true;
      // double.MinValue is the not-measured marker used throughout the class; the band and level
      // values get it here and again at the start of each run.
      iCountDiv = 8; dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dIzm_Zatuch = dIzm_Out = dIzm_In = double.MinValue;
      dFpolosa_Right = dFpolosa = dFpolosa_Central = dFpolosa_Left = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = double.MinValue;
      dR1 = 75; dR2 = 75; dF1 = 000; dF2 = 120; deltaF = 1; dUout = 0.5;

      dF1 = 000; dF2 = 120; deltaF = 1; dUout = 1.0;
      dF1 = 210000; dF2 = 10000; deltaF = 1000; dUout = dIzm_Out = dIzm_In = double.MinValue;
      dF1 = 000; dF2 = 120; deltaF = 1; dUout = 0.0;
      // Limits of 0 to 120 on both axes; they are static, so they also apply to any other open
      // check_35 window.
      dXmin = 0; dXmax = 120; dYmin = 0; dYmax = 120; dTpause = iCountPoints;
      dF1 = 000; dF2 = 120; deltaF = 1; dUout = dFtek = double.MinValue;

      InitializeComponent();

      rb_сост1_Checked(null, null);

      SetNorma();
      Set_F(false);
      deltaF = 1000; dUout = dFtek = dIzm_Out = dIzm_In = double.MinValue;

      // Axes[0] carries dB and Axes[1] frequency, the same order OnAnnotation and _3dB_Click rely
      // on; NaN limits let OxyPlot choose the range itself.
      if (oxypGraph_AFC.AssertAxes())
      {
        SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ПФВЧ-1");

        OxyPlot.Axes.Axis axisY1 = oxypGraph_AFC.mm.Model.Axes[0];
        axisY1.Title = "дБ";
        axisY1.Maximum = double.NaN;
        axisY1.Minimum = double.NaN;

        OxyPlot.Axes.Axis axisX = oxypGraph_AFC.mm.Model.Axes[1];
        axisX.Title = "Гц";
        axisX.Maximum = double.NaN;
        axisX.Minimum = double.NaN;
      }

      oxypGraph_AFC.mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);
    }

    private void Set_F(bool bo = true)
    {
    }

    /// <summary>
    /// Renders the graph to a PNG under the user's temp folder and stores it as Base64 in
    /// ParamGraph1. Up to ten attempts use fresh GUID names, skipping any that exist; the loop
    /// stops at the first encoded image, and ParamGraph1 stays empty if no file or an empty file
    /// was produced or reading it failed.
    /// </summary>
    public void SavePicture()
    {
      try
      {
        ParamGraph1 = string.Empty;
        var dir = (string)(Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\temp\");
        proc.CheckCreateDirectory(dir);

        for (int i = 0; i < 10; i++)
        {
          var path = Path.ChangeExtension((dir + Guid.NewGuid().ToString()), "png");

          if (!File.Exists(path))
          {
            oxypGraph_AFC.oxypGraph.SaveBitmap(path, 735, 377);
            if (!File.Exists(path))
            {
              break;
            }

            FileStream fileStream;
            byte[] array;

            var Param = string.Empty;
            try
            {
              fileStream = new FileStream(path, FileMode.Open,
                          FileAccess.Read);
              array = new byte[fileStream.Length];
              fileStream.Read(array, 0, (int)fileStream.Length);
              fileStream.Close();
            }
            catch (Exception e)
            {
              Console.WriteLine("{0}", e.Message);
              return;
            }

            if (array.Length == 0)
            {
              break;
            }

            // Convert the inputStream into base64 string.
            try
            {
              Param = Convert.ToBase64String(array, 0, array.Length);
              ParamGraph1 = Param;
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
      catch (Exception va)
      {
        Console.WriteLine("Ошибка записи picture в Data {0}", va.ToString());
      }
    }

    /// <summary>
    /// SavePicture runs first so ParamGraph1 holds the curve image before the result is set and the
    /// window closes.
    /// </summary>
    public override void onOk(object sender, RoutedEventArgs e)
    {
      SavePicture();
      DialogResult = Result = true;
      Close();
    }

    #endregion

    #region СОБЫТИЯ ГРАФИКА

    /// <summary>
    /// Событие при изменении полосы пропускания
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPolosa(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Finds where the active curve crosses the horizontal annotation line and turns the crossings
    /// into band frequencies. The curve is the first series with points and a non-empty title,
    /// which SetTitleActiveGraph gives only to the active one; if none qualifies, the last series
    /// is used. ScreenPoint here only carries data coordinates, Hz on X and dB on Y.
    /// </summary>
    private void OnAnnotation(object sender, EventArgs e)
    {
      if (oxypGraph_AFC.AssertAxes())
      {
        try
        {
          LineSeries series;

          series = (LineSeries)oxypGraph_AFC.GetSeries(0);
          foreach (var v in oxypGraph_AFC.mm.Model.Series)
          {
            series = (LineSeries)v;
            if (series.Points.Count > 0 && series.Title != string.Empty)
            {
              break;
            }
          }

          if (series.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
          {
            ScreenPoint screenpoint1 = new ScreenPoint(series.Points[0].X, series.Points[0].Y);

            if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
            {
              // The annotation is treated as a segment across the whole visible frequency axis at
              // the line's Y level.
              ScreenPoint lutte = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
              ScreenPoint convert = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);

              List<ScreenPoint> points_peresechenie = new List<ScreenPoint>();
              zatuch = double.MinValue;
              // Each pair of neighbouring curve points is tested against that segment with
              // proc.Crossing, so crossings are collected in the order the points are stored.
              for (int i = 1; i < series.Points.Count; i++)
              {
                ScreenPoint screenpoint2 = new ScreenPoint(series.Points[i].X, series.Points[i].Y);
                ScreenPoint p3;

                if (proc.Crossing(screenpoint1, screenpoint2, lutte, convert, out p3))
                {
                  points_peresechenie.Add(p3);
                }

                screenpoint1 = screenpoint2;
              }

              // Two or more crossings: the first and last are the band edges and their midpoint
              // the centre. CheckFreq clamps every frequency into dF1min..dF1max before it becomes
              // a result string.
              if (points_peresechenie.Count > 1)
              {
                dFpolosa_Left = points_peresechenie[0].X;
                double freq;
                CheckFreq(dFpolosa_Left, out freq);
                Param12 = freq.ToString();
                dFpolosa_Right = points_peresechenie[points_peresechenie.Count - 1].X;
                CheckFreq(dFpolosa_Right, out freq);
                Param14 = freq.ToString();
                dFpolosa = points_peresechenie[points_peresechenie.Count - 1].X - points_peresechenie[0].X;
                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                CheckFreq(dFpolosa_Central, out freq);
                Param13 = freq.ToString();

                // Offsets outside the band depend on dFн: above 400000 they are 12000 and 24000,
                // above 200000 8000 and 20000, above 160000 5000 and 14000, otherwise 4000 and
                // 14000. Example: dFн = 300000 with edges 280000 and 320000 gives Param10 to
                // Param16 = 260000, 272000, 280000, 300000, 320000, 328000, 340000 before
                // clamping.
                double dFnFb1, dFnFb2;
                if (dFн > 200000)
                {
                  dFnFb1 = 8000; dFnFb2 = 20000;
                  if (dFн > 400000)
                  {
                    dFnFb1 = 12000; dFnFb2 = 24000;
                  }
                }
                else if (dFн > 160000)
                {
                  dFnFb1 = 5000; dFnFb2 = 14000;
                }
                else
                {
                  dFnFb1 = 4000; dFnFb2 = 14000;
                }
                CheckFreq(dFpolosa_Left - dFnFb2, out freq);
                Param10 = freq.ToString();
                CheckFreq(dFpolosa_Left - dFnFb1, out freq);
                Param11 = freq.ToString();
                CheckFreq(dFpolosa_Right + dFnFb1, out freq);
                Param15 = freq.ToString();
                CheckFreq(dFpolosa_Right + dFnFb2, out freq);
                Param16 = freq.ToString();
              }
              else
              {
                // With fewer than two crossings no band exists, so the edges become NaN and all
                // seven frequency results become "не изм."; if GetFreq cannot parse one of them,
                // Do stops the run there.
                dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = double.NaN;
                Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = "не изм.";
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
    /// Clamps dfreq into [dF1min, dF1max]; it returns true in every case, so callers use only freq.
    /// Example: a value above dF1max comes back as dF1max.
    /// </summary>
    private bool CheckFreq(double dfreq, out double freq)
    {
      freq = dfreq;
      if (dfreq > dF1max)
        freq = dF1max;

      if (dfreq < dF1min)
        freq = dF1min;
      return true;
    }

    protected double zatuch { get; set; }
    #endregion

    #region СВЯЗЬ С ПРИБОРОМ

    /// <summary>
    /// Builds a contact mask with only the TumblerK1 bit set when boOn is true, or zero otherwise,
    /// and sends it to the MCU as the measurer state.
    /// </summary>
    private void btnOnOff_K(bool boOn = true)
    {
      byte o8TipKontakta = 0;
      if (boOn)
        o8TipKontakta = (byte)proc.SetBit(o8TipKontakta, (int)PinOut.TumblerK1);

      SendMsg((long)_Command.MCU, (long)CommandMCU.SetState_Izmeritel, o8TipKontakta);

    }
    // количество накапливаемых точек для 1 АЦП   
    public static int iCountDiv { get; set; }


    /// <summary>
    /// Старт запрос данных с осциллографа
    /// </summary>
    private bool StartOscilADC1()
    {
      // Configures ADC1 for the current frequency and starts cyclic capture; onStart calls it
      // once, after the generator has started. The result is true in every case.
      bool boResult = true;

      iCountDiv = 8;
      // счетчик АЦП1
      UInt32 ui32_AD_Clk1 = (UInt32)(50000000.0 / (iCountDiv * proc.CheckZero(dFtek, tolerance: .000001)));
      // проверка счетчика АЦП1
      if (ui32_AD_Clk1 < 10232) ui32_AD_Clk1 = 10232;
      // The count is 50000000 divided by iCountDiv × dFtek, clamped to 10232..524288. Example:
      // dFtek = 100000 gives 50000000 / 800000 = 62, which is raised to 10232; with iCountDiv = 8
      // only frequencies from about 12 Hz to about 611 Hz stay unclamped.
      if (ui32_AD_Clk1 > 524288) ui32_AD_Clk1 = 524288;

      SendMsg((long)_Command.ADC1, (long)TimerADC.SetCount, ui32_AD_Clk1);

      // коэф. прореживания АЦП1
      SendMsg((long)_Command.ADC1, (long)TimerADC.NumberOut, (byte)iCountDiv);

      // выбор пределов входного усилителя АЦП1
      byte byPredel = (byte)Predel._1;
      // The input range goes back to Predel._1 at the start of each run; the oscilloscope branch
      // may change it later through CalcPredelAuto.
      SendMsg((long)_Command.ADC1, (long)PredelVchADC.SetPredelIn, (byte)byPredel);

      // установка типа прямоугольного строба (ADC1 - сигнал + опорн частота)
      SendMsg((long)_Command.ADC1, (long)TypeStrobe.SetTypeStrobe, (byte)1);
      // Удление неакктуальных точек
      SendMsg((long)_Command.ADC1, (long)SettPoints.DeleteAllPoints);

      //  запрос однократно (всегда)
      SendMsg((long)_Command.ADC1, (long)GetModul.OscilCicl_1);

      return boResult;
    }

    void ShotOscilADC1()
    {
      // Requests one single-shot capture from ADC1, whose data comes back to ReceiveMsg as
      // Source_1_modul_Oscil; the log line is queued on the dispatcher of the calling thread
      // instead of being sent at once.
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(message: (long)_Command.CardMig, command: 1, oParam1: "АЦП 1 запрос на данные осцилл однократно"); }));

      //  запрос однократно (всегда)
      SendMsg((long)_Command.ADC1, (long)GetModul.OscilOdnokr_1, (UInt32)1);

    }
    /// <summary>
    /// Стоп запрос данных с осциллографа
    /// </summary>
    private void StopOscilADC1()
    {
      SendMsg((long)_Command.ADC1, (long)GetModul.OscilStop_1, this);
    }

    public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
    {
      // The base class handles every message first; the code below runs only if its boE flag is
      // true afterwards.
      base.ReceiveMsg(message, command: command, oParam1: oParam1, oParam2: oParam2, oParam3: oParam3, oParam4: oParam4, oParam5: oParam5, oParam6: oParam6);
      if (!boE)
        return;

      //  сообщение (обратное) от РетомВЧ64
      if (message == (long)_Command.Retom)
      {
        // Вх1 АЦП1
        if (command == (long)GetModul.Source_1_IzmeritelTek)
        {
          // On Source_1_IzmeritelTek the handler asks ADC1 to send its data (OscilSendData) on the
          // UI dispatcher, but only while the window is visible.
          if (!this.IsVisible)
            return;

          Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(message: (long)_Command.CardMig, command: 1, oParam1: "АНКА 34  запрос данных с оссцил"); }));

          Dispatcher.Invoke(new Action(() => { SendMsg((long)_Command.ADC1, (long)GetModul.OscilSendData); }));
        }
        // Вх2 АЦП1
        else if (command == (long)GetModul.Source_1_modul_Oscil)
        {
          // Samples are processed only while the window is visible, a run is active (_boStart_)
          // and a payload is present; an object-typed payload is cast to double[].
          if (!this.IsVisible)
            return;
          if (!_boStart_) return;
          if (oParam1 == null)
            return;

          Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg((long)_Command.CardMig, 1, oParam1: "АНКА 34  данные с оссцил получены"); }));
          var Code = Type.GetTypeCode(oParam1.GetType());
          // получение данных от АЦП
          if (Code == TypeCode.Object)
          {
            {
              double[] Arr = (double[])oParam1;

              Dispatcher.Invoke(new Action(() =>
              {
                // i stops at the first sample whose magnitude exceeds 5000, or at Arr.Length, and
                // only the samples before it go into the Goertzel sum, so one large value shortens
                // the record.
                int i = 0;

                for (i = 0; i < Arr.Length; i++)   
                {
                  if (Math.Abs(Arr[i]) > 5000)
                    break;
                }
                // The sample rate matches the decimation sent to ADC1: with iCountDiv = 8 it is
                // 50000000 / 8 = 6250000 samples per second. The Goertzel result divided by √2
                // becomes both dIzm_In and Garm1.
                double SampleRate = 50000000.0 / iCountDiv;
                dIzm_In = Garm1 = signal.goertzel(SampleRate, dFtek, Arr, i) / Math.Sqrt(2);

                //  Проверка предела амперметра
                RetomHF64_Parameters RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                bool PredelChange = false;
                // Auto-ranging: when CalcPredelAuto picks a new ADC1 range, it is sent, the code
                // pauses, GetImpuls 48 is sent and the same frequency is shot again without
                // plotting; boReadyRead_Ampl stays true, so Do keeps waiting for that reading.
                if (RetomHF64_Parameters_ != null && RetomHF64_Parameters_.ADC1.ParamADC.bPredel.HasValue)
                {
                  PredelChange = false;
                  byte prd = RetomHF64_Parameters_.ADC1.ParamADC.bPredel.Value;
                  if (CorrectParam.CalcPredelAuto((long)TypePredel.Perem_IN, dIzm_In, ref prd, (long)_Command.RetomCW, drv))
                  {
                    SendMsg((long)_Command.ADC1, (long)PredelVchADC.SetPredelIn, (byte)(prd));

                    proc.ThreadSleep(500, 50, true);
                    SendMsg((long)_Command.ADC1, (long)TimerADC.GetImpuls, (UInt32)48);
                    PredelChange = true;
                  }
                }

                startTime_ = DateTime.Now;

                if (PredelChange)
                {
                  SendMsg((long)_Command.CardMig, 1, oParam1: string.Format("АНКА 34 смена предела F= {0} Гц", dFtek));

                  boReadySend_Gen = false;
                  boReadyRead_Ampl = true;

                  ShotOscilADC1();

                  return;
                }

                // Attenuation = 20·log10(dUout / (2·dIzm_In)), with the divisor passed through
                // proc.CheckZero. Example: dUout = 2.0 and dIzm_In = 0.1 give 20·log10(10) = 20
                // dB.
                dIzm_Zatuch = 20.0 * Math.Log10(this.dUout / proc.CheckZero(2 * dIzm_In, tolerance: .000001));
                oxypGraph_AFC.InsertPointToGraph(1, dFtek, dIzm_Zatuch);

                // Do has already advanced iStep2 before this reading, so iStep2 - 1 names the
                // slot: the reading at Param10's frequency goes to Param20, Param11's to Param21,
                // and so on. During the sweep the value only updates Pmin.
                if (iStep2 > 0)
                {
                  switch (iStep2 - 1)
                  {
                    case 1:
                      Param20 = dIzm_Zatuch.ToString();
                      break;
                    case 2:
                      Param21 = dIzm_Zatuch.ToString();
                      break;
                    case 3:
                      Param22 = dIzm_Zatuch.ToString();
                      break;
                    case 4:
                      Param23 = dIzm_Zatuch.ToString();
                      break;
                    case 5:
                      Param24 = dIzm_Zatuch.ToString();
                      break;
                    case 6:
                      Param25 = dIzm_Zatuch.ToString();
                      break;
                    case 7:
                      Param26 = dIzm_Zatuch.ToString();
                      break;
                    case 8:
                      Param27 = dIzm_Zatuch.ToString();
                      break;
                    case 9:
                      Param28 = dIzm_Zatuch.ToString();
                      break;
                    default:
                      break;
                  }
                }
                else if (Pmin > dIzm_Zatuch)
                {
                  Pmin = dIzm_Zatuch;
                }

                // All four Used flags clear: autoscale and redraw; otherwise apply the stored axis
                // limits.
                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                {
                  oxypGraph_AFC.onAutoScale(null, null);
                  oxypGraph_AFC.oxypGraph.RefreshPlot(true);
                }
                else
                  oxypGraph_AFC.Set_AXES_MinMax();

                SendMsg((long)_Command.CardMig, 1, oParam1: string.Format("АНКА 34 ПЕРЕХОД НА СЛЕД ШАГ {0}", iStep + 1));

                startTime_ = DateTime.Now;

                // Releases Do to set the next frequency.
                boReadySend_Gen = true;
                boReadyRead_Ampl = false;
              }));
            }
          }
        }
      }
      //  ЧУВСТВИТЕЛЬНОСТЬ 
      //  Вх1 АЦП1
      else if (message == (long)_Command.Multimetr)
      {
        // Multimeter readings drive the sequence below only while a reading is expected and both
        // boIzmIn flags are set.
        if (command == (long)GetModul.Amplituda1 && boReadyRead_Ampl && boIzmIn1 && boIzmIn2)
        {
          // From step 5 on, each processed reading is preceded by two discarded ones: the counter
          // advances and Do is released to send again with no step change.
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
          // A return inside this lambda leaves only the lambda; the flag resets after Invoke still
          // run in every case and release Do.
          Dispatcher.Invoke(new Action(() =>
          {
            // From step 7 on, attenuation is recomputed as 20·log10(dIzm_Out / dUчувст) once step
            // 4 has stored the sensitivity level.
            if (iStep >= 7 && dUчувст > double.MinValue / 2)
              dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(dUчувст, tolerance: .000001));

            var s20 = string.Format("на график  затух = {0} дБ, Uизм {2} В, Uвыд = {3} / Uвч {5} В, Uчувст {6}, шаг {4}", dIzm_Zatuch, dFtek / 1000.0, dIzm_In, dUout, iStep, dIzm_Out, dUчувст);
            SendMsg((long)_Command.CardMig, 1, oParam1: s20);

            switch (iStep)
            {
              // проверка D1
              case 1:
                // Step 1 waits for three readings, then stops the run if D1 equals D1_e; otherwise
                // the sequence moves to step 2.
                if (iCount < 3)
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

              // увеличиваем выходной сигнал генератора
              //или уменьшаем шаг
              //или сменяем тип контакта и шаг
              case 2:
                // Steps 2 to 4 move dUout until D1 changes: step 2 raises it by UstepK until D1
                // equals D1_e, step 3 lowers it by UstepM until D1 equals D1_b, and step 4 raises
                // it by UstepM until D1 equals D1_e again.
                if (D1 == D1_e)
                {
                  iStep++;
                  boReadySend_Gen = true;
                  boReadyRead_Ampl = false;

                  return;
                }
                Ustep = UstepK;
                dUout += Ustep;
                break;

              // уменьшаем выходной сигнал генератора
              //или увеличиваем шаг
              //или сменяем тип контакта и шаг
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

              //Измеритель подключеить к ПРМ1 УВЧ - запись напряжения
              case 4:
                // At this switching point dUвых is first set to dUout and then overwritten, so
                // dUчувст and dUвых both end up equal to dIzm_In; Param3 keeps it as text.
                if (D1 == D1_e)
                {
                  Dispatcher.Invoke(new Action(() =>
                  {
                    dUвых = dUout;
                    dUчувст = dUвых = dIzm_In;

                    Param3 = dUчувст.ToString();
                    // _boStart_ is cleared around each modal prompt so Do idles while the probe is
                    // moved, and set again before the next step is released.
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);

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

              //Измеритель подключеить к ПРМ1 ПЧ - запись напряжения
              case 5:
                // Step 5 stores the reading as dUувч (Param41) and step 6 as dUпч (Param42); steps
                // 9 and 10 use them as reference levels.
                Dispatcher.Invoke(new Action(() =>
                {
                  dUувч = dIzm_In;

                  Param41 = dIzm_In.ToString();
                  _boStart_ = false;
                  MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);

                  iStep = 6;
                  _boStart_ = true;
                  boReadySend_Gen = true;
                  boReadyRead_Ampl = false;
                }));
                return;

              //Измеритель подключеить к ЛФ Вых  - запись напряжения
              // затухание определять при =20 дБ
              case 6:
                Dispatcher.Invoke(new Action(() =>
                {
                  iCountN = 0;
                  dUпч = dIzm_In;
                  Param42 = dIzm_In.ToString();
                  _boStart_ = false;
                  MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);

                  // Step 7 begins at the first threshold with a step of 2.5 × UstepM and boFirst
                  // set.
                  Ustep = UstepM * 2.5;
                            
                  iStep++;
                  boFirst = true;
                  _boStart_ = true;
                  boReadySend_Gen = true;
                  boReadyRead_Ampl = false;
                }));
                return;
              //ЛФ Вых
              case 7:
                // While above N[iCountN] with boFirst set, dUout falls by Ustep, and a value below
                // -UstepM is reset to 0. Once a reading is at or below the threshold, boFirst
                // clears and dUout rises by UstepK; the next reading above the threshold lowers it
                // by one step and moves to step 8.
                if (dIzm_Zatuch > N[iCountN])
                {
                  if (boFirst)
                  {
                    dUout -= Ustep;
                    if (dUout < -UstepM)
                    {
                      dUout = 0;
                    }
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
              // ЛФ Вых  перемычка на замыкание
              // затухание определять при =Ny
              case 8:
                // Step 8 raises dUout by UstepM until the attenuation exceeds N[iCountN], then
                // prompts for the УВЧ connection and moves to step 9.
                if (dIzm_Zatuch > N[iCountN])
                {
                  //Припинить вимірювання
                  _boStart_ = false;
                  MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 УВЧ - Земля", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);

                  _boStart_ = true;
                  iStep++;
                  boReadySend_Gen = true;
                  boReadyRead_Ampl = false;
                  return;
                }
                Ustep = UstepM;
                dUout += Ustep;
                break;

              //Измеритель подключеить к ЛФ Вых
              // перемычка на замыкание - запись напряжения
              // затухание определять при =Ny
              case 9:
                Dispatcher.Invoke(new Action(() =>
                {
                  // Attenuation relative to the stored УВЧ voltage is plotted on graph 1 at x =
                  // N[iCountN]. The results go to Param31 to Param35.
                  double zatPch = 20.0 * Math.Log10(dIzm_In / proc.CheckZero(dUувч, tolerance: .000001));
                  oxypGraph_AFC.AddPointToGraph(1, N[iCountN], zatPch);
                  switch (iCountN)
                  {
                    case 0:
                      Param31 = zatPch.ToString();
                      break;
                    case 1:
                      Param32 = zatPch.ToString();
                      break;
                    case 2:
                      Param33 = zatPch.ToString();
                      break;
                    case 3:
                      Param34 = zatPch.ToString();
                      break;
                    case 4:
                      Param35 = zatPch.ToString();
                      break;
                    default:
                      break;
                  }

                  var s21 = string.Format("-на график  затух увч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uувч {6} шаг {4}", zatPch, dFtek / 1000.0, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                  SendMsg((long)_Command.CardMig, 1, oParam1: s21);

                  //Припинить вимірювання
                  _boStart_ = false;
                  MessageBoxEx.Show("Подключите измеритель Вход 1 к ПРМ1 ПЧ - Земля", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);

                  iStep++;
                  _boStart_ = true;
                  boReadySend_Gen = true;
                  boReadyRead_Ampl = false;

                }));
                return;

              // Измеритель подключеить к ЛФ Вых
              // перемычка на замыкание - запись напряжения
              // затухание определять при =Ny
              case 10:
                Dispatcher.Invoke(new Action(() =>
                {
                  // The same calculation relative to the ПЧ voltage goes on graph 2 and into
                  // Param36 to Param40.
                  double zatPch = 20.0 * Math.Log10(dIzm_In / proc.CheckZero(dUпч, tolerance: .000001));
                  oxypGraph_AFC.AddPointToGraph(2, N[iCountN], zatPch);
                  switch (iCountN)
                  {
                    case 0:
                      Param36 = zatPch.ToString();
                      break;
                    case 1:
                      Param37 = zatPch.ToString();
                      break;
                    case 2:
                      Param38 = zatPch.ToString();
                      break;
                    case 3:
                      Param39 = zatPch.ToString();
                      break;
                    case 4:
                      Param40 = zatPch.ToString();
                      break;
                    default:
                      break;
                  }

                  var s22 = string.Format("-на график  затух пч = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, Uпч {6} шаг {4}", zatPch, dFtek / 1000.0, dIzm_In, dUout, iStep, dIzm_Out, dUувч);
                  SendMsg((long)_Command.CardMig, 1, oParam1: s22);

                  // After the fifth threshold (iCountN = 4) the run stops through onStart;
                  // otherwise the next threshold is taken and the sequence returns to step 7 at
                  // the ЛФ output.
                  if (iCountN >= 4)
                  {
                    //Припинить вимірювання
                    _boStart_ = false;
                    iStep++;
                    boReadySend_Gen = false;
                    boReadyRead_Ampl = false;
                    onStart(null, null);
                  }
                  else
                  {
                    iCountN++;
                    //Припинить вимірювання
                    _boStart_ = false;
                    MessageBoxEx.Show("Подключите измеритель Вход 1 к ЛФ Вых - Земля", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 100000, false);
                    iStep = 7;
                    _boStart_ = true;
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                  }
                }));
                return;
              default:
                break;
            }

            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
              oxypGraph_AFC.onAutoScale(null, null);
              oxypGraph_AFC.oxypGraph.RefreshPlot(true);
            }
            else
              oxypGraph_AFC.Set_AXES_MinMax();
          }));

          boReadyRead_Ampl = false;

          ui32_MultGet++;

          boIzmIn1 = boIzmIn2 = false;

          boReadySend_Gen = true;
        }
      }
      //  состояние входов
      else if (message == (long)_Command.NI_USB)
      {
        // Input state is handled only before step 7. A payload that is not a byte leaves o8Otvet
        // at 0 before D1 and D2 are extracted.
        if (command == (long)GetStateHardware.State_Hardware_PRM && oParam1 != null && iStep < 7)
        {
          TypeCode Code = Type.GetTypeCode(oParam1.GetType());

          byte o8Otvet = 0;
          if (Code == TypeCode.Byte)
          {
            //  состояние дискретых входов от NI USB
            o8Otvet = (byte)oParam1;
          }
          D1 = (byte)proc.GetBit(o8Otvet, (long)PinIN_State.D1_State);
          D2 = (byte)proc.GetBit(o8Otvet, (long)PinIN_State.D2_State);

          if (boStart_Stop)
          {
            Dispatcher.Invoke(new Action(() =>
            {
              // boStart_Stop is tested again inside the callback because it may change before the
              // callback runs.
              if (boStart_Stop)
                inD1.IsChecked = D1 == 1;
              if (boStart_Stop)
                inD2.IsChecked = D2 == 1;

              // Step 1 here waits for five input reports on the same iCount counter the multimeter
              // branch uses, then applies the same D1 check.
              if (iStep == 1)
              {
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
              }
            }));
          }
        }
      }
    }

    /// <summary>
    /// iNumGraph is 1-based. The active series gets the title and every other series an empty one,
    /// which is how OnAnnotation and _3dB_Click find the curve to analyse; an empty title becomes
    /// "Z текущий". Returns 0, or -1 when the number names no existing graph.
    /// </summary>
    public int SetTitleActiveGraph(int iNumGraph /* с 1 (1 активен) */, string stTitle = "") // Установить заголовок активной кривой
    {
      if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
      {
        if (stTitle == string.Empty || stTitle == "")
        {
          stTitle = "Z текущий";
        }

        if (oxypGraph_AFC.AssertGraphSeries())
        {
          for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
          {
            if (oxypGraph_AFC.AssertGraph(i))
              ((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (iNumGraph - 1) == i ? stTitle : string.Empty;
          };
        }
        return 0;
      }
      return -1;
    }
    #endregion

    #region ОБРАБОТКА КНОПОК

    /// <summary>
    /// Clears every curve, resets the axes and restarts startTime_GetRMS.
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
    /// Toggles a run. Several validation failures call onStart again, which flips boStart_Stop back
    /// and runs the stop branch, so the recursive call works as a cancel.
    /// </summary>
    private void onStart(object sender, RoutedEventArgs e)
    {
      // смена состояний
      boStart_Stop = !boStart_Stop;

      // Controls that change the test setup stay disabled for the length of a run.
      нач_условия1.IsEnabled = tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled =

      SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
      btnStartStop.IsChecked = boStart_Stop;
      gr_Fb.IsEnabled = gr_Fe.IsEnabled = cbfнес.IsEnabled = !boStart_Stop;

      if (boStart_Stop)
      {
        SetParamRetom(null);

        dFн = double.NaN; dFв = double.NaN; Pmin = double.MaxValue;
        dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = dIzm_Zatuch = dUувч = dUпч = dUвых = dUчувст = double.MinValue;
        StopAutoVGen = true;

        // Each run starts at a generator amplitude of 2.0 with a fresh Pmin, so band detection
        // uses only this run's readings.
        dUout = 2.0;
        iCount = 0;
        zatuch = double.MinValue; zatFpr = double.MinValue;

        SetNorma();
        Set_F();
        ___Button___Старт_.Content = "Стоп";
        if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
        {
          bNumberActiveGraph = 1;
        }
        else
        {
          bNumberActiveGraph++;
        }

        // With cb3Graph only graphs 1 and 2 are cleared, otherwise every curve; in both cases
        // graph 1 becomes the titled, active curve.
        if (cb3Graph)
        {
          bNumberActiveGraph = 1;
          oxypGraph_AFC.ClearPointsGraph(1);
          oxypGraph_AFC.ClearPointsGraph(2);
          SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ПФВЧ-1");
        }
        else
        {
          bNumberActiveGraph = 1;
          oxypGraph_AFC.ClearPointsAllGraph();
          SetTitleActiveGraph(1, "ЧХ ПФВЧ-1");
        }

        if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
        {
          oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1.0;
          oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0.0;
          oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;
          oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;
        }
        ___AutoMashtab__Click(null, null);
        oxypGraph_AFC.oxypGraph.RefreshPlot(true);

        // Both band limits must parse and lie within dF1min..dF1max; otherwise the run is
        // cancelled before the worker thread starts.
        if (Param1 != null && proc.DoubleTryParse(Param1, out double res, NumberStyles.Number))
        {
          dFн = res;
          if (dFн < dF1min || dFн > dF1max)
          {
            onStart(null, null);
            return;
          }
        }
        else
        {
          onStart(null, null);
          return;
        }
        if (Param2 != null && proc.DoubleTryParse(Param2, out res, NumberStyles.Number))
        {
          dFв = res;
          if (dFв < dF1min || dFв > dF1max)
          {
            onStart(null, null);
            return;
          }
        }
        else
        {
          onStart(null, null);
          return;
        }

        // Norm text is "≤9" when dFн is above 200000 and "≤4.5" otherwise; the sweep starts
        // dfpolosa below the band centre.
        lb30.Content = Param30 = dFн > 200000 ? "≤9" : "≤4.5";
        dFtek = (dFв + dFн) / 2.0 - dfpolosa;
        Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = Param17 = Param18 = Param19 = "не изм.";
        Param20 = Param21 = Param22 = Param23 = Param24 = Param25 = Param26 = Param27 = Param28 = Param29 = "не изм.";


        dIzm_Zatuch = dIzm_Out = dIzm_In = double.MinValue;
        boStop = false;

        byCount = 0;

        // Do runs on a new thread, and the loop below waits up to 5 seconds for IsAlive, warning
        // if it never comes. The local startTime_ hides the field, so the field Do uses is not
        // touched here.
        Thread = new Thread(Do);
        Thread.Start();
        double dWait = 5;
        DateTime startTime_ = DateTime.Now;
        
        while (!Thread.IsAlive)
        {
          // ожидаем запуск потока опроса
          TimeSpan span = DateTime.Now - startTime_;
          if (span.TotalMilliseconds / 1000 > dWait)
          {
            System.Windows.MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\n"
                                                + "Работоспособность программы не гарантируется", "Внимание !!!",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            break;
          }
          Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");

        }
        if (Thread.IsAlive)
        {
          _boStart_ = false;
          boReadyRead_Ampl = false;
          boReadySend_Gen = false;
          ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;

          // The generator starts at the first sweep frequency before capture begins; with
          // boReadyRead_Ampl true and boReadySend_Gen false, Do only waits until its 1.5 s
          // first-shot delay has passed.
          base.StartOut1(dFtek, dUout, 1, 0, 0);

          Dispatcher.BeginInvoke(new Action(() =>
          {
            SendMsg((long)_Command.CardMig, 1, oParam1: "ЧХ  СТАРТ ");
          }));
          ui32_GenSend = 1;
          ui32_MultSendGet = 0;

          boReadyRead_Ampl = true;

          StartOscilADC1();

          StopAutoVGen = false;

          _boStart_ = true;

          Dispatcher.BeginInvoke(new Action(() =>
          {
            SendMsg((long)_Command.CardMig, 1, oParam1: "АНКА 34 ЧХ  начинаем ");
          }));
          iStep2 = 0;
          iStep = 1;

          return;
        }
        // The thread did not start: steps are reset and a recursive onStart switches back to the
        // stopped state.
        iStep = iStep2 = 0;
        _boStart_ = false;
        boStop = true;
        Dispatcher.BeginInvoke(new Action(() =>
        {
          SendMsg((long)_Command.CardMig, 1, oParam1: "АНКА 34 ЧХ  опрос не запустился");
        }));

        onStart(null, null);
      }
      else
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          SendMsg((long)_Command.CardMig, 1, oParam1: "ЧХ  стоп");
        }));

        // Stop branch: measured values return to double.MinValue, the worker is told to stop, and
        // inputs, generator and capture are switched off. The second RequestStopThread finds
        // Thread already null and only sets boStop.
        dIzm_Zatuch = dIzm_Out = dIzm_In = dUout = dFtek = double.MinValue;

        ___Button___Старт_.Content = "Старт";

        iStep = iStep2 = 0;

        boStop = true;
        RequestStopThread();
        base.Digital_IN_AutoSendDataToComputer(false);
        base.StopIn1();
        base.StopOut1();
        StopOscilADC1();

        boReadyRead_Ampl = false;

        _boStart_ = false;
        boStop = true;

        RequestStopThread();


        // bSost restores the D1 and D2 checkboxes to the chosen initial state, which the NI USB
        // branch overwrote during the run.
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

    #region ПОТОКОВЫЙ МЕТОД

    /// <summary>
    /// Worker loop of a run. It idles while _boStart_ is false, fires the first shot after 1.5 s,
    /// and then, each time ReceiveMsg releases it, sets the next frequency and requests one
    /// capture. Work that touches controls or parameters runs inside Dispatcher.Invoke.
    /// </summary>
    public void Do()
    {
      double dWaitGen = 10;
      startTime_ = DateTime.Now;
      double dWait2 = 1.5;
      boFirstPoint = true;

      while (!boStop)
      {
        if (!_boStart_)
        {
          proc.ThreadSleep(20, 50, false);
          proc.DoEvents(true);
          continue;
        }
        //проверка на необходимость запуска следущего шага по времени
        TimeSpan span = DateTime.Now - startTime_;
        // If no reading has released the loop within 10 s of the last request, the loop releases
        // itself and moves on to the next frequency with no value for the current one.
        if (span.TotalMilliseconds / 1000 > dWaitGen && !boFirstPoint)
        {
          boReadySend_Gen = true;
          boReadyRead_Ampl = false;
        }

        if (boFirstPoint && span.TotalMilliseconds / 1000 > dWait2)
        {
          boFirstPoint = false;
          // The first shot does not retune the generator; it measures at the frequency onStart
          // started it with.
          Dispatcher.Invoke(new Action(() =>
          {
            boReadySend_Gen = false;
            SendMsg((long)_Command.CardMig, 1, oParam1: string.Format("запрос на накопление данных оссцил F={0} Гц", dFtek));

            ShotOscilADC1();

            ui32_GenSend++;
            ui32_MultSendGet++;

            boReadyRead_Ampl = true;
            startTime_ = DateTime.Now;
          }));
          boFirstPoint = false;
        }
        else if (!boReadySend_Gen)
        {
          proc.ThreadSleep(40, 50, false);
        }
        else
        {
          if (!boReadyRead_Ampl)
          {
            Dispatcher.Invoke(new Action(() =>
            {
              bool boResult_Parse = false; double res1 = double.NaN;

              // In the second phase iStep2 1 to 9 picks Param10 to Param18 as the next frequency;
              // during the sweep the frequency rises by 3000 Hz.
              if (iStep2 > 0)
              {
                switch (iStep2)
                {
                  case 1:
                    boResult_Parse = GetFreq(Param10, out res1);
                    break;
                  case 2:
                    boResult_Parse = GetFreq(Param11, out res1);
                    break;
                  case 3:
                    boResult_Parse = GetFreq(Param12, out res1);
                    break;
                  case 4:
                    boResult_Parse = GetFreq(Param13, out res1);
                    break;
                  case 5:
                    boResult_Parse = GetFreq(Param14, out res1);
                    break;
                  case 6:
                    boResult_Parse = GetFreq(Param15, out res1);
                    break;
                  case 7:
                    boResult_Parse = GetFreq(Param16, out res1);
                    break;
                  case 8:
                    boResult_Parse = GetFreq(Param17, out res1);
                    break;
                  case 9:
                    boResult_Parse = GetFreq(Param18, out res1);
                    break;
                  default:
                    break;
                }
                if (boResult_Parse)
                {
                  dFtek = res1;
                }
                else
                {
                  // A frequency that does not parse ends the run; the return leaves only the
                  // lambda, and the boStop set here ends the while loop.
                  onStart(null, null);
                  boStop = true;
                  return;
                }
              }
              else
              {
                dFtek += 3000;
              }
              boReadySend_Gen = false;

              if (dFtek > Fmax || dFtek < Fmin)
              {
                onStart(null, null);
                boStop = true;
                return;
              }

              // The sweep ends at the first frequency above centre + dfpolosa: the annotation
              // moves to Pmin + 3, OnAnnotation fills Param10 to Param16, and Do releases itself
              // so the next pass starts measuring at Param10.
              if ((int)iStep2 == 0)
              {
                if (dFtek > (dFв + dFн) / 2.0 + dfpolosa)
                {
                  iStep2 = 1;
                  // The label shows the level to two decimals followed by the Y axis title;
                  // example: Pmin = 9.5 gives a line at 12.5 labelled 12.50 дБ. Without an
                  // annotation, OnAnnotation is not run here.
                  if (oxypGraph_AFC.mm.Model.Annotations.Count > 0)
                  {
                    ((OxyPlot.Annotations.LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = Pmin + 3;
                    oxypGraph_AFC.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));

                    OnAnnotation(null, null);
                    oxypGraph_AFC.oxypGraph.RefreshPlot(false);
                  }
                  boReadySend_Gen = true;
                  boReadyRead_Ampl = false;
                  return;
                }
              }
              else
              {
                // Whatever Param17 holds, the pass with iStep2 = 8 stops the run, either when
                // GetFreq fails or here because 8 > iStepMax, so Param26 is the last result slot
                // filled.
                if (dFtek > Fmax || dFtek < Fmin || (int)iStep2 > iStepMax)
                {
                  onStart(null, null);
                  boStop = true;
                  return;
                }
                iStep2++;
              }
              // Retunes the generator, requests one shot and restarts the 10 s timeout.
              Out_U_F1_Out1(dFtek, dUout);

              boReadySend_Gen = false;
              SendMsg((long)_Command.CardMig, 1, oParam1: string.Format("запрос на накопление данных оссцил F={0} Гц ", dFtek));
              ShotOscilADC1();

              ui32_GenSend++;
              ui32_MultSendGet++;

              boReadyRead_Ampl = true;

              startTime_ = DateTime.Now;
            }));
          }
        }
      }
    }

    /// <summary>
    /// Returns true with the parsed value, or false with NaN when the text is null, does not parse,
    /// or parses to NaN.
    /// </summary>
    private bool GetFreq(string param, out double freq)
    {
      if (param != null && proc.DoubleTryParse(param, out double res1, NumberStyles.Number))
      {
        if (double.IsNaN(res1))
        {
          freq = double.NaN;
          return false;
        }
        else
        {
          freq = res1;
          return true;
        }
      }
      else
      {
        freq = double.NaN;
        return false;
      }
    }

    /// <summary>
    /// Sets boStop, gives the worker up to 100 ms to leave its loop, then aborts it and drops the
    /// reference; a later call finds Thread null and only sets the flag.
    /// </summary>
    protected void RequestStopThread()
    {
      boStop = true;

      if (Thread != null)
      {
        Thread.Join(100);
        Thread.Abort();
      }

      Thread = null;
    }

    public override void RequestStopAllThread()
    {
      RequestStopThread();
    }
    #endregion


    private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
    {
      oxypGraph_AFC.Set_AXES_MinMax();
    }

    private void ___Button___Report_Click(object sender, RoutedEventArgs e)
    {

    }

    #region  GRAPH PROCEDURE

    /// <summary>
    /// The last file stored in slot 2 of proc.GetReesterData gives the default name and folder;
    /// otherwise the documents folder plus Resources.MainDir is used, with doubled backslashes
    /// collapsed. After loading, boLoad is set around onSetIzmeritel, and the axes are reset only
    /// when no fixed limit is in use.
    /// </summary>
    private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
    {
      String sFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                                                             + Properties.Resources.MainDir;
      sFilePath = sFilePath.Replace("\\\\", "\\");

      string selectdfile = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
      string selectdpath = (string)proc.GetReesterData((byte)2);
      if (!string.IsNullOrEmpty(selectdpath))
      {
        var com1 = proc.GetFileName(selectdpath);
        if (!string.IsNullOrEmpty(com1))
        {
          selectdfile = com1;
        }
        var com2 = proc.GetDirectoryName(selectdpath);
        if (!string.IsNullOrEmpty(com2))
        {
          sFilePath = com2;
        }
      }

      System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog();
      openDlg.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
      openDlg.Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
      openDlg.FileName = selectdfile;
      openDlg.InitialDirectory = sFilePath;

      if (openDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        if (openDlg.FileName != "")
        {
          proc.SetReesterData((byte)2, openDlg.FileName);
          LoadXmlFileGraph(openDlg.FileName);
          boLoad = true;
          onSetIzmeritel();
          boLoad = false;

          if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
          {
            oxypGraph_AFC.oxypGraph.ResetAllAxes();
          }
          oxypGraph_AFC.oxypGraph.RefreshPlot(true);
        }
      }
    }

    /// <summary>
    /// Shares slot 2 with loading, creates the folder if needed and proposes a file name built from
    /// today's day, month and year.
    /// </summary>
    private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
    {
      String sFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                                                             + Properties.Resources.MainDir;
      sFilePath = sFilePath.Replace("\\\\", "\\");

      var com = (string)proc.GetReesterData((byte)2);
      if (!string.IsNullOrEmpty(com))
      {
        var com1 = proc.GetDirectoryName(com);
        if (!string.IsNullOrEmpty(com1))
        {
          sFilePath = com1;
        }
      }
      proc.CheckCreateDirectory(sFilePath);

      DateTime TekDTime = DateTime.Now;
      int nYear = TekDTime.Year;
      int nMonth = TekDTime.Month;
      int nDay = TekDTime.Day;

      System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
      dlg.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
      dlg.Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
      dlg.FileName = "RETOM_HF64_graph_" + nDay + "." +
                     nMonth + "." + nYear + "." + Properties.Resources.strFilter_Ext_Graph;
      dlg.InitialDirectory = sFilePath;
            

      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.FileName != "")
      {
        proc.SetReesterData((byte)2, dlg.FileName);
        SaveXmlFileGraph(dlg.FileName);
      }
    }

    /// <summary>
    /// One writer holds the window's own parameters and, in Data_Graph_, the graph control's curve.
    /// Values are written with InvariantCulture so that LoadXmlFileGraph, which also parses with Ci,
    /// reads them back.
    /// </summary>
    public override bool SaveXmlFileGraph(string xmlfile)
    {
      // An empty path returns false without writing anything.
      if (string.IsNullOrEmpty(xmlfile))
        return false;

      bool res = true;
      string v;

      try
      {
        var xmlTextWriter = new XmlTextWriter(xmlfile, Encoding.UTF8)
        {
          Formatting = Formatting.Indented
        };

        xmlTextWriter.WriteStartDocument();
        xmlTextWriter.WriteStartElement("RETOM-HF64");

        xmlTextWriter.WriteStartElement("Info");
        // LoadXmlFileGraph compares SoftwareVersion with the running assembly's version.
        xmlTextWriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
        xmlTextWriter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        xmlTextWriter.WriteEndElement();

        // The base class writes its own parameters ahead of the Parametrs element.
        base.WriteParametrs_RETOM(xmlTextWriter);

        {
          // Parametrs holds the window's axis limits, instrument, generator values and range, each
          // under the element name LoadXmlFileGraph switches on.
          xmlTextWriter.WriteStartElement("Parametrs");

          xmlTextWriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

          {
            xmlTextWriter.WriteStartElement("Window_Graph_MinX");
            v = dXmin.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Value", v);
            v = cbXmin.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Used", v);
            xmlTextWriter.WriteEndElement();
          }
          {
            xmlTextWriter.WriteStartElement("Window_Graph_MinY");
            v = dYmin.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Value", v);
            v = cbYmin.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Used", v);
            xmlTextWriter.WriteEndElement();
          }
          {
            xmlTextWriter.WriteStartElement("Window_Graph_MaxX");
            v = dXmax.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Value", v);
            v = cbXmax.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Used", v);
            xmlTextWriter.WriteEndElement();
          }
          {
            xmlTextWriter.WriteStartElement("Window_Graph_MaxY");
            v = dYmax.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Value", v);
            v = cbYmax.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Used", v);
            xmlTextWriter.WriteEndElement();
          }
          // Комментарий
          xmlTextWriter.WriteComment("Пара приборов");
          {
            // Пара приборов
            {
              xmlTextWriter.WriteStartElement("Pribors");
              v = iCheckPribor.ToString(Ci);
              xmlTextWriter.WriteAttributeString("In", v);

              xmlTextWriter.WriteEndElement();
            }
          }
          // Комментарий
          xmlTextWriter.WriteComment("Данные генератора");
          {
            xmlTextWriter.WriteStartElement("Generator");
            v = dF1.ToString(Ci);
            xmlTextWriter.WriteAttributeString("F1", v);
            v = dF2.ToString(Ci);
            xmlTextWriter.WriteAttributeString("F2", v);
            v = deltaF.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Fstep", v);
            v = dUout.ToString(Ci);
            xmlTextWriter.WriteAttributeString("U", v);
            xmlTextWriter.WriteEndElement();
          }
          // Комментарий
          xmlTextWriter.WriteComment("Данные измерителя");
          {
            xmlTextWriter.WriteStartElement("Izmeritel");
            v = iPredelU.ToString(Ci);
            xmlTextWriter.WriteAttributeString("Predel", v);
            xmlTextWriter.WriteEndElement();
          }
          // Комментарий
          xmlTextWriter.WriteComment("Данные графиков");
          {
            // On load, a "Data_Graph_" element without a positive Count_Graph is skipped here. The
            // graph control writes its curve into it once; LoadXmlFileGraph hands the file back to it.
            xmlTextWriter.WriteStartElement("Data_Graph" + "_");
            oxypGraph_AFC.SaveXmlFileGraph(xmlTextWriter);
            xmlTextWriter.WriteEndElement();
          }

          xmlTextWriter.WriteEndElement();
        }

        xmlTextWriter.WriteEndElement();

        xmlTextWriter.WriteEndDocument();
        xmlTextWriter.Flush();
        xmlTextWriter.Close();
      }
      catch (Exception ex)
      {
        Console.WriteLine("запись графика АЧХ  " + ex.ToString());
        res = false;

        System.Windows.MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64."
            + ex.ToString(), "Ошибка записи", MessageBoxButton.OK,
                   MessageBoxImage.Hand);
      }

      return res;
    }

    public override bool LoadXmlFileGraph(string xmlfile)
    {
      if (string.IsNullOrEmpty(xmlfile))
        return false;
      if (!File.Exists(xmlfile))
        return false;

      bool res = true;

      try
      {
        Double doubleReadValue;
        Int32 int32ReadValue;

        bool bLoad = false;
        string s;

        // With XmlResolver null the reader fetches no external resources such as DTDs.
        var xmlTextReader = new System.Xml.XmlTextReader(xmlfile);
        xmlTextReader.XmlResolver = null;
        while (!xmlTextReader.EOF)
        {
          xmlTextReader.Read();
          if (xmlTextReader.NodeType == System.Xml.XmlNodeType.Element)
          {
            switch (xmlTextReader.Name)
            {
              case "Info":
                s = xmlTextReader.GetAttribute("SoftwareVersion");

                // Any difference in the version text, including a missing attribute, asks whether
                // to continue; No closes the reader and returns false.
                if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s)
                {
                  if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы."
                    + " Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo,
                                                           MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                  {
                    xmlTextReader.Close();

                    return false;
                  }
                }
                break;

              case "Parametrs":
                //бит "Тип графика при построении"
                bLoad = false;
                bool.TryParse(xmlTextReader.GetAttribute("Type_Graph"), out bLoad);

                bLoad = false;
                if (!bool.TryParse(xmlTextReader.GetAttribute("Graph_Nalogenie"), out bLoad))
                  continue;
                cb3Graph = bLoad;
                continue;

              // Each limit's Value is parsed with Ci and applied through its property, which also
              // updates oxypGraph_AFC; a Used attribute that does not parse leaves its flag as it
              // was. continue here just moves the reader loop on.
              case "Window_Graph_MinX":
                if (Double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dXmin = doubleReadValue;
                }

                bLoad = false;
                if (!bool.TryParse(xmlTextReader.GetAttribute("Used"), out bLoad))
                  continue;
                cbXmin = bLoad;
                continue;

              case "Window_Graph_MinY":
                if (Double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dYmin = doubleReadValue;
                }

                bLoad = false;
                if (!bool.TryParse(xmlTextReader.GetAttribute("Used"), out bLoad))
                  continue;
                cbYmin = bLoad;
                continue;

              case "Window_Graph_MaxX":
                if (Double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dXmax = doubleReadValue;
                }

                bLoad = false;
                if (!bool.TryParse(xmlTextReader.GetAttribute("Used"), out bLoad))
                  continue;
                cbXmax = bLoad;
                continue;

              case "Window_Graph_MaxY":
                if (Double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dYmax = doubleReadValue;
                }

                bLoad = false;
                if (!bool.TryParse(xmlTextReader.GetAttribute("Used"), out bLoad))
                  continue;
                cbYmax = bLoad;
                continue;

              case "Generator":
                // Generator attributes go through the property setters, so F1, F2 and U also rerun
                // CheckErrorsParam; an attribute that does not parse keeps the current value.
                if (Double.TryParse(xmlTextReader.GetAttribute("F1"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dF1 = doubleReadValue;
                }
                if (Double.TryParse(xmlTextReader.GetAttribute("F2"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dF2 = doubleReadValue;
                }
                if (Double.TryParse(xmlTextReader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  deltaF = doubleReadValue;
                }
                if (Double.TryParse(xmlTextReader.GetAttribute("U"), NumberStyles.Number, Ci, out doubleReadValue))
                {
                  dUout = doubleReadValue;
                }
                continue;

              case "Izmeritel":
                if (Int32.TryParse(xmlTextReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out int32ReadValue))
                {
                  // The value is truncated to a byte: 300, for example, becomes 44.
                  iPredelU = (byte)int32ReadValue;
                }
                continue;

              case "Pribors":
                if (Int32.TryParse(xmlTextReader.GetAttribute("In"), NumberStyles.Integer, Ci, out int32ReadValue))
                  iCheckPribor = (byte)int32ReadValue;
                continue;

              case "Data_Graph" + "_":
                int Count = 0;
                // A missing or non-numeric Count_Graph counts as 0.
                if (Int32.TryParse(xmlTextReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out int32ReadValue))
                {
                  Count = int32ReadValue;
                }
                if (Count <= 0)
                {
                  // It holds the graph control's own copy, which the control reads after this loop.
                  xmlTextReader.Skip();
                  continue;
                }
                // A positive count only moves the reader to the next start or end tag; the points
                // themselves are read by oxypGraph_AFC.LoadXmlFileGraph after the loop.
                while (xmlTextReader.Read())
                {
                  if (xmlTextReader.NodeType == System.Xml.XmlNodeType.EndElement ||
                      xmlTextReader.NodeType == System.Xml.XmlNodeType.Element)
                  {
                    break;
                  }
                }
                continue;
            }
          }
        }

        xmlTextReader.Close();
        // The graph control opens the same file again, and its result becomes the return value.
        res = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
      }
      catch (Exception ex)
      {
        Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
        res = false;

        System.Windows.MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64."
        + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK,
                   MessageBoxImage.Hand);
      }

      return res;
    }

    #endregion

    #region ДЛЯ АМПЕРМЕТРА

    private void onIzmeritel(object sender, RoutedEventArgs e)
    {
      SetTextForPredel(iPredelU, iCheckPribor);
    }

    private void onSetIzmeritel()
    {
      SetTextForPredel(iPredelU, iCheckPribor);
    }

    /// <summary>
    /// Labels the two range buttons for the selected instrument; for Vizir3D1 and Vizir3D1_AS, the
    /// constructor's choice, both buttons are disabled and collapsed. An unlisted instrument leaves
    /// the buttons unchanged.
    /// </summary>
    private void SetTextForPredel(int iPredel, int iPribor)
    {
      switch (iPribor)
      {
        case (int)SourceIzmerenie.KartMIG:
          LoPredel.IsEnabled = HiPredel.IsEnabled = true;
          LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
          LoPredel.Content = "  3 В  ";
          HiPredel.Content = " 300 В ";
          break;

        case (int)SourceIzmerenie.Vizir1M1:
          LoPredel.IsEnabled = HiPredel.IsEnabled = true;
          LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
          LoPredel.Content = " 100 мА ";
          HiPredel.Content = "  1 А   ";
          break;

        case (int)SourceIzmerenie.Vizir3D1:
          LoPredel.IsEnabled = HiPredel.IsEnabled = false;
          LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
          LoPredel.Content = " 100 мА ";
          HiPredel.Content = "  1 А   ";
          break;

        case (int)SourceIzmerenie.Vizir1M1_AS:
          LoPredel.IsEnabled = HiPredel.IsEnabled = true;
          LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
          LoPredel.Content = "  1 В  ";
          HiPredel.Content = " 100 В ";
          break;

        case (int)SourceIzmerenie.Vizir3D1_AS:
          LoPredel.IsEnabled = HiPredel.IsEnabled = false;
          LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
          LoPredel.Content = "  1 В  ";
          HiPredel.Content = " 100 В ";
          break;

        default:
          break;
      }
    }

    private void onGenerator(object sender, RoutedEventArgs e)
    {

    }

    #endregion

    private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
    {
      // A null path means the save was cancelled; otherwise the bitmap is written and its folder
      // opened.
      string path = proc.GetFilename((byte)3, ".png files|*.png", "png");
      if (path != null)
      {
        oxypGraph_AFC.oxypGraph.SaveBitmap(path);
        proc.OpenContainingFolder(path);
      }
    }

    private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {

    }

    private void onViewTable(object sender, RoutedEventArgs e)
    {
      // Shows only a no-data notice.
      var oT = proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
    }

    private void onPrintGraph(object sender, RoutedEventArgs e)
    {

    }

    private void _3dB_Click(double M)
    {
      bo3db = !bo3db;
      if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
      {
        try
        {          
          double max1 = 0, min1 = 0;
          LineSeries series;
          series = (LineSeries)oxypGraph_AFC.GetSeries(0);
          foreach (var v in oxypGraph_AFC.mm.Model.Series)
          {
            series = (LineSeries)v;
            if (series.Points.Count > 0 && series.Title != string.Empty)
            {
              break;
            }
          }

          if (series.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
          {
            max1 = min1 = series.Points[0].Y;
            for (int i = 1; i < series.Points.Count; i++)
            {
              if (series.Points[i].Y >= max1)
              {
                max1 = series.Points[i].Y;
              }
              if (series.Points[i].Y <= min1)
              {
                min1 = series.Points[i].Y;
              }
            }

            double d = 0.0;
            d = bo3db ? max1 - 3 : min1 + 3;

            ((OxyPlot.Annotations.LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = d;
            oxypGraph_AFC.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));

            OnAnnotation(null, null);
            oxypGraph_AFC.oxypGraph.RefreshPlot(false);
          }
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Normalises a carrier setting: 88 stays 88, and any other value, 100 for example, becomes
    /// 108.
    /// </summary>
    private short Checkfнес(short fнес_)
    {
      return (short)((fнес_ == 88) ? 88 : 108);
    }

    /// <summary>
    /// Restores the window from stored data: Param5 gives the carrier (108 when it does not parse
    /// as a short), the base's Fн and Fв become Param1 and Param2, and the saved point collections
    /// for this NumProverka are redrawn on graphs 1 and 2 with automatic axes.
    /// </summary>
    public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
    {      
      base.SetParam(Data_);
      
      short bb1; int tt1;
      tt1 = (Int16.TryParse(
        (string)Param5,
        NumberStyles.Integer,
        CultureInfo.InvariantCulture,
        out bb1)) ? bb1 : 108;

      _fнес = (short)tt1;
      _fнес = Checkfнес(_fнес);
      cbfнес.SelectedIndex = (_fнес == 88) ? 0 : 1;
      // Derives _fнес again from the combo selection just made, which gives the same value.
      fнес_SelectionChanged(null, null);

      Param1 = Fн.ToString();
      Param2 = Fв.ToString();
      lb30.Content = Param30 = (Fн > 200000) ? "≤9" : "≤4.5";

      SetNorma();

      Set_F(false);
      bNumberActiveGraph = 1;


      oxypGraph_AFC.ClearPointsAllGraph();
      SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ПФВЧ-1");
      if (Data != null)
      {
        // Only the first record whose byNumberProv equals NumProverka is used.
        var tek1 = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
        if (tek1 != null && tek1.CollectionPoints != null)
        {
          foreach (var p in tek1.CollectionPoints)
          {
            oxypGraph_AFC.AddPointToGraph(1, p.X, p.Y);  
          }
        }

        if (tek1 != null && tek1.CollectionPoints2 != null)
        {
          foreach (var p in tek1.CollectionPoints2)
          {
            oxypGraph_AFC.AddPointToGraph(2, p.X, p.Y);
          }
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
      {
        oxypGraph_AFC.oxypGraph.ResetAllAxes();
      }
      oxypGraph_AFC.oxypGraph.RefreshPlot(true);
    }

    private void SetNorma()
    {

    }

    public override ANKA_AVPA_PRM_Param_and_Result GetParam()
    {
      // Stores the normalised carrier in Param5 and copies the points of series 0 and 1 into
      // ParamPoints and ParamPoints2 before the base class builds the result. A series with points
      // gets a new collection in place of the cleared one, and an exception leaves whatever was
      // copied so far.
      _fнес = Checkfнес(_fнес);
      Param5 = _fнес.ToString();
  

      if (ParamPoints != null)
        ParamPoints.Clear();
      else
        ParamPoints = new ObservableCollection<System.Windows.Point>();

      if ((object)oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
      {
        try
        {
          LineSeries series;
          series = (LineSeries)oxypGraph_AFC.GetSeries(0);
          if (series.Points != null && series.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
          {
            ParamPoints = new ObservableCollection<System.Windows.Point>();
            foreach (var p1 in series.Points)
            {
              ParamPoints.Add(new System.Windows.Point(p1.X, p1.Y));
            }
          }
          series = (LineSeries)oxypGraph_AFC.GetSeries(1);
          if (ParamPoints2 != null)
            ParamPoints2.Clear();
          else
            ParamPoints2 = new ObservableCollection<System.Windows.Point>();

          if (series.Points != null && series.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
          {
            ParamPoints2 = new ObservableCollection<System.Windows.Point>();
            foreach (var p2 in series.Points)
            {
              ParamPoints2.Add(new System.Windows.Point(p2.X, p2.Y));
            }
          }
        }
        catch (Exception)
        {

        }
      }

      return base.GetParam();
    }

    public bool boD1 { get; set; }

    public bool boD2 { get; set; }

    private void rb_сост1_Checked(object sender, RoutedEventArgs e)
    {
      // States 1 and 2 check both D1 and D2; state 3 clears D1 and checks D2. Before the
      // checkboxes exist, the values go to boD1 and boD2 instead.
      bSost = 1;
      if (inD1 != null)
        inD1.IsChecked = true;
      else
        boD1 = true;

      if (inD2 != null)
        inD2.IsChecked = true;
      else
        boD2 = true;
    }

    private void rb_сост2_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 2;
      if (inD1 != null)
        inD1.IsChecked = true;
      else
        boD1 = true;

      if (inD2 != null)
        inD2.IsChecked = true;
      else
        boD2 = true;
    }

    private void rb_сост3_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 3;
      if (inD1 != null)
        inD1.IsChecked = false;
      else
        boD1 = false;

      if (inD2 != null)
        inD2.IsChecked = true;
      else
        boD2 = true;
    }

    public short fнес { get; set; }

    public short _fнес { get; set; }

    private void fнес_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Index 0 means 88; any other index, or a combo box that does not exist yet, means 108.
      _fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);
    }
  }     
}
