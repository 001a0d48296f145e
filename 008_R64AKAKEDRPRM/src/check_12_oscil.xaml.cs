/*
 * Runs an interactive generator-and-oscilloscope check in a WPF window. onStart arms the generator
 * output, the digital input and the ADC, then starts the DoCheck worker thread; onNext, ReceiveMsg
 * and DoCheck then move iStep through Step_Osn, Step_55, Step_not_55 and Step_End. ADC frames
 * arriving as message 121, command 905 are FFT band-filtered, smoothed by a five-sample average,
 * aligned to a negative half-wave and drawn on series 0, and each drawn frame requests the next
 * one. Measurement replies (message 180, command 35) are acted on after four extra requests and
 * stored in Param2 and Param3. The UI thread and the worker share volatile flags and startTime_,
 * and onStart toggles between the start and stop paths.
 */
namespace R64_AKA_KEDR_PRM
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using OxyPlot;
  using System.Windows.Input;
  using System.Globalization;
  using proc_func_const;
  using System.Threading;
  using DrvRetHF64;
  using Proc;

  /// <summary>
  /// Interaction logic for check_12_oscil.xaml
  /// </summary>
  public partial class check_12_oscil : CheckMain
  {
    /// <summary>
    /// View model set as DataContext in the constructor; its ModelOscil_ch12 plot model holds the
    /// series and axes drawn by the frame handler.
    /// </summary>
    private ViewModelOscil_ch12 mm = null;
    /// <summary>
    /// Upper bound for iStep: the command 24 voltage step stops the check once iStep reaches this
    /// value.
    /// </summary>
    private const byte StepMax = 8;

    private double _Uizm;
    /// <summary>
    /// Last measured voltage shown in tbUizm; double.MinValue marks it empty, and it is set so on
    /// construction, on entering Step_not_55 and when a run stops.
    /// </summary>
    public double Uizm
    {
      get { return _Uizm; }
      set
      {
        _Uizm = value;
        proc.UpdateDataFrameworkElement(tbUizm);
      }
    }
    private double _Uout;
    /// <summary>
    /// Generator output voltage; this setter only refreshes tbUout, and the value reaches the
    /// hardware through SetU or Out_U_F1_Out1 calls.
    /// </summary>
    public double Uout
    {
      get { return _Uout; }
      set
      {
        _Uout = value;
        proc.UpdateDataFrameworkElement(tbUout);
      }
    }
    private double _Fout;
    /// <summary>
    /// Output frequency shown in tbFout; set from Fкч when a run starts.
    /// </summary>
    public double Fout
    {
      get { return _Fout; }
      set
      {
        _Fout = value;
        proc.UpdateDataFrameworkElement(tbFout);
      }
    }

    /// <summary>
    /// Magnitude of the automatic step: onStart sets Ustep to +UstepH, and entering Step_not_55
    /// sets it to -UstepH, so each automatic step there lowers Uout by 0.025.
    /// </summary>
    private double UstepH = 0.025;
    private double UstepL = 0.0025;

    /// <summary>
    /// Limits for Uout: the arrow buttons clamp to them, a command 24 step stops the check outside
    /// them, and the stop path reports which one was crossed.
    /// </summary>
    private double Umin = Constants.MIN_U_GEN_1;
    private double Umax = Constants.MAX_U_GEN_1;
    /// <summary>
    /// Signed increment added to Uout by each command 24 step sent from DoCheck or from the
    /// Step_End branch of message 111.
    /// </summary>
    private double Ustep = 0.001;

    /// <summary>
    /// Generator frequency, copied from Fкч at start and passed with every voltage change.
    /// </summary>
    private double dFtek;

    /// <summary>
    /// Base ADC frame length; StartOscilADC1 requests 1.5 times it (0x400 * 1.5 = 1536) and stores
    /// that in ui32_lenData, which also caps the sample index accepted from each frame.
    /// </summary>
    private UInt32 ui32_lenData_ = 0x400;
    private UInt32 ui32_lenData = 0x400;                  // это при старте. потом переустанавливается в srtOscil

    /// <summary>
    /// Digital input states taken from bits 1 and 2 of the command 44 byte; D1 == 1 in Step_End
    /// makes the check take a final measurement instead of another voltage step.
    /// </summary>
    private volatile Byte D1;
    private volatile Byte D2;

    /// <summary>
    /// Timer shared by the UI thread and DoCheck: reset after each drawn frame and each automatic
    /// step, it measures the 10 s frame watchdog and the 5 s automatic step interval.
    /// </summary>
    private DateTime startTime_ = DateTime.Now;
    private bool boCalcData = false;

    private double КГ = 0;
    private double КНИ = 0;
    private double Garm1 = 0;
    private double Garm2 = 0;
    private double Garm3 = 0;
    private double Garm4 = 0;
    private double Garm5 = 0;
    private double Garm6 = 0;
    private double Garm7 = 0;
    private byte bCount = 0;
    private string _kоэф;
    public string Kоэф
    {
      get
      {
        return _kоэф;
      }
      set
      {
        _kоэф = value;
        proc.UpdateDataFrameworkElement(tbK);
      }
    }

    /// <summary>
    /// While true, DoCheck does not force timed voltage steps; onStart clears it only after the
    /// hardware setup is done.
    /// </summary>
    private volatile Boolean StopAutoVGen = true;
    /// <summary>
    /// Counts measurement replies in the command 35 handler; reset by onStart and by every command
    /// 24 step that carries a Double.
    /// </summary>
    protected Byte iCount;

    /// <summary>
    /// Preset chosen by the state radio buttons (1, 2 or 3); the stop path uses it to restore the
    /// D1/D2 check boxes and falls back to preset 1 for any other value.
    /// </summary>
    private int bSost = 1;

    // Для запуска
    private bool _Start_Stop;
    /// <summary>
    /// Mirror of boStart_Stop for the start button; the setter also refreshes the enabled state of
    /// tbUout.
    /// </summary>
    public bool Start_Stop
    {
      get
      {
        return _Start_Stop;
      }
      set
      {
        _Start_Stop = value;
        proc.UpdateDataFrameworkElement(btnStartStop);
        proc.UpdateEnableFrameworkElement(tbUout);
      }
    }

    /// <summary>
    /// Check phases; comparisons such as iStep &gt; Step_55 and iStep &lt; Step_55 depend on these
    /// values rising in this order: idle, manual adjustment with live oscillogram, single
    /// measurement, automatic ramp, final measurement.
    /// </summary>
    private const byte Step_Begin = 0;
    private const byte Step_Osn = 1;
    private const byte Step_55 = 2;
    private const byte Step_not_55 = 3;
    private const byte Step_End = 4;

    /// <summary>
    /// Run flag toggled by onStart; the long loops in the frame handler test it, so a stop during
    /// processing cuts them short.
    /// </summary>
    private volatile bool boStart_Stop = false;
    private volatile UInt32 ui32_GenSend;
    private volatile UInt32 ui32_MultGet;
    private volatile UInt32 ui32_MultSendGet;
    private volatile bool boReadyRead_Ampl = false;
    /// <summary>
    /// Set by DoCheck after the 5 s timeout to request the next automatic voltage step; cleared
    /// once the step has been sent.
    /// </summary>
    private volatile bool boReadySend_Gen = false;
    private Thread ThreadCheck;
    /// <summary>
    /// Ends the DoCheck loop when true; ShotOscilADC1 and the frame handler also stop early while
    /// it is set.
    /// </summary>
    private volatile bool boStopCheck = false;
    /// <summary>
    /// Gates DoCheck: while false the worker idles and keeps resetting startTime_, and command 905
    /// frames are ignored.
    /// </summary>
    private volatile bool boStartCheck = false;
    private volatile bool boReady = false;
    private int _iStep = 0;

    /// <summary>
    /// Current phase; the setter refreshes the background of tb2 and tb3 so the display follows
    /// each transition.
    /// </summary>
    public int iStep
    {
      get
      {
        return _iStep;
      }
      set
      {
        _iStep = value;
        proc.UpdateBGDataFrameworkElement(tb2);
        proc.UpdateBGDataFrameworkElement(tb3);
      }
    }

    /// <summary>
    /// While true, each drawn frame and the DoCheck watchdog request another ADC frame; onNext
    /// clears it to freeze the oscillogram.
    /// </summary>
    private volatile bool boStartOscil = false;

    /// <summary>
    /// Manual step of the arrow buttons; Shift multiplies it by 10.
    /// </summary>
    private double dStep = 0.001;

    private double UstepK;
    private double UstepM;

    private byte D1_b = 0;
    private byte D1_e = 0;
    private byte D2_b = 0;
    private byte D2_e = 0;
    /// <summary>
    /// new public boD1 boD2 - вызывает функция один раз  SetParamRetom((Object)null);
    /// далее обрабатывает функция  rb_сост1_Checked(null, null);
    /// </summary>
    public Boolean boD1 { get; set; }
    public Boolean boD2 { get; set; }

    private void SetBackground() { }

    /// <summary>
    /// Presets 1 and 2 both check D1 and D2; when the check boxes do not exist yet, the values go
    /// to boD1/boD2 instead.
    /// </summary>
    private void rb_сост1_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 1;
      if (null != inD1)
        inD1.IsChecked = true;
      else
        boD1 = true;
      if (null != inD2)
        inD2.IsChecked = true;
      else
        boD2 = true;
    }
    private void rb_сост2_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 2;
      if (null != inD1)
        inD1.IsChecked = true;
      else
        boD1 = true;
      if (null != inD2)
        inD2.IsChecked = true;
      else
        boD2 = true;
    }
    /// <summary>
    /// Preset 3 clears D1 and checks D2, with the same fallback to boD1/boD2.
    /// </summary>
    private void rb_сост3_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 3;
      if (null != inD1)
        inD1.IsChecked = false;
      else
        boD1 = false;
      if (null != inD2)
        inD2.IsChecked = true;
      else
        boD2 = true;
    }

    /// <summary>
    /// Sample divider sent to the ADC and used for the time axis: consecutive plotted points lie
    /// iCountDiv / 50000 apart on X.
    /// </summary>
    public static int iCountDiv { get; set; }

    public check_12_oscil()
    {
      // The radio handlers test inD1/inD2 for null, so they can run before InitializeComponent has
      // created the check boxes; boD1/boD2 start false for that case.
      _Param = new string[300];
      boD1 = boD2 = false;
      InitializeComponent();
      sbRetomHFConnect = spButton;
      // делаем контекст при объявлении формы
      DataContext = mm = new ViewModelOscil_ch12();
      // double.MinValue marks all three readouts as empty.
      Uout = Fout = Uizm = double.MinValue;
      //---
      if (mm != null)
        if (mm.ModelOscil_ch12 != null)
          if (mm.ModelOscil_ch12.Series != null)
            if (mm.ModelOscil_ch12.Series.Count > 0)
              try
              {
                // Switches each series to spline interpolation; a series that is not a LineSeries
                // throws on the cast, and the catch then leaves that series and any later ones
                // unchanged.
                foreach (LineSeries pl in mm.ModelOscil_ch12.Series.Select(t => (LineSeries)t))
                  pl.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
              }
              catch (Exception) { }
    }

    /// <summary>
    /// Registers the mediator and starts in the stopped state with the default divider.
    /// </summary>
    public check_12_oscil(GroupMediator Mediator)
      : this()
    {
      SetMediator(Mediator);
      Start_Stop = boStart_Stop = false;
      iCountDiv = 250;
    }

    /// <summary>
    /// Configures and starts the cyclic ADC: it sets the frame length (1536 with the default base),
    /// the divider from iCountDiv, the source mask, mode 0 and the input range, then starts the
    /// cycle. The result is always true.
    /// </summary>
    private bool StartOscilADC1()
    {
      bool bg = true;
      // запрос данных у сервера
      ui32_lenData = (uint)(ui32_lenData_ * 1.5);
      SendMsg(20, (int)Make.Set_lenData_ADC, ui32_lenData);
      iCountDiv = 250;                                  // kolDiv
      iCountDiv = 100;                                  // kolDiv
      SendMsg(20, (int)Make.Set_Div_ADCPred, (byte)iCountDiv);
      Byte iTypeMaskSourceFiBuffInSet = 0x02;
      // Глючит. 3 - приём запуска осцил сам. 2- по кнопке
      CDrvRetom d = (CDrvRetom)drv;
      bool CheckADC = false;
      if (d != null)
      {
        RetomInformation t = d.GetRI();
        RetomHF64_Parameters _RetomHF64_Parameters_ = d._RetomHF64_Parameters_;
        if (_RetomHF64_Parameters_ != null)
          CheckADC = _RetomHF64_Parameters_.ChecADC1_3Predel(t);
      }
      // The source mask becomes 3 when the driver parameters report ChecADC1_3Predel for the
      // device information, and 2 otherwise; without a driver or parameters it stays 2.
      iTypeMaskSourceFiBuffInSet = (CheckADC == true) ? (byte)3 : (byte)2;

      SendMsg(20, (int)Make.Set_Source, iTypeMaskSourceFiBuffInSet);

      Byte mode = 0;
      SendMsg(20, (int)Make.Set_ModeDiv, mode);
      SendMsg(20, (int)Make.Set_ADCInPredel);
      SendMsg(20, (int)Make.Start_ADCCycle);

      return bg;
    }

    /// <summary>
    /// Requests one ADC frame unless the check is stopping or the oscillogram is frozen. The frame
    /// handler calls this again after drawing, so frames chain one after another.
    /// </summary>
    private void ShotOscilADC1()
    {
      if (boStopCheck || boStartOscil == false)
      {
        return;
      }

      System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg(Message.TestPoint1, 1, "АЦП 1 запрос на данные осцилл однократно");
      }));

      boReady = false;
      // однократная выдача
      SendMsg(20, (int)Make.Get_lenFrameADCMeasure_1, (UInt32)1);
    }

    /// <summary>
    /// Stops the ADC cycle begun by StartOscilADC1; called from the stop path of onStart.
    /// </summary>
    private void StopOscilADC1()
    {
      SendMsg(20, (int)Make.Stop_ADCCycle, this);
    }

    /// <summary>
    /// True when series index i exists and is not null; guards per-series access in
    /// ClearPointsOscil_.
    /// </summary>
    public Boolean AssertOscil_(Int32 i)
    {
      if (mm != null)
        if (mm.ModelOscil_ch12 != null)
          if (mm.ModelOscil_ch12.Series != null)
            if (mm.ModelOscil_ch12.Series.Count > i)
              if (mm.ModelOscil_ch12.Series[i] != null)
                return true;
      return false;
    }
    public Int32 ClearPointsOscil_(Int32 i)
    {
      if (AssertOscil_(i))
      {
        ((LineSeries)mm.ModelOscil_ch12.Series[i]).Points.Clear();
        return 0;
      }
      return -1;
    }
    /// <summary>
    /// Clears every series; the result is always 0, even when the model is missing.
    /// </summary>
    public Int32 ClearPointsOscilAll()
    {
      if (mm != null)
        if (mm.ModelOscil_ch12 != null)
          if (mm.ModelOscil_ch12.Series != null)
            for (int i = 0; i < mm.ModelOscil_ch12.Series.Count; i++)
              ClearPointsOscil_(i);
      return 0;
    }
    public Int32 ClearPointsOscil()
    {
      if (AssertOscil())
      {
        ClearPointsOscilAll();
        return 0;
      }
      return -1;
    }
    /// <summary>
    /// Checks series 0, the only series AddPointToOscil writes to.
    /// </summary>
    public Boolean AssertOscil()
    {
      if (mm != null)
        if (mm.ModelOscil_ch12 != null)
          if (mm.ModelOscil_ch12.Series != null)
            if (mm.ModelOscil_ch12.Series[0] != null)
              return true;
      return false;
    }
    /// <summary>
    /// Returns -1 when there is no series 0 to add to.
    /// </summary>
    public Int32 AddPointToOscil(double X, double Y)
    {
      if (AssertOscil())
      {
        ((LineSeries)mm.ModelOscil_ch12.Series[0]).Points.Add(new DataPoint(X, Y));
        return 0;
      }
      return -1;
    }


    //! Инициализация, прием и обработка сообщений
    public override void ReceiveMsg(
                                       long message,
                                       long command = 0,
                                       Object oParam1 = null,
                                       Object oParam2 = null,
                                       Object oParam3 = null,
                                       Object oParam4 = null,
                                       Object oParam5 = null,
                                       Object oParam6 = null
                                   )
    {
      // The base class gets every message first; the handling below runs only while the window is
      // visible.
      base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

      if (IsVisible == false)
        return;

      // Type code of the first argument, or Empty when it is null; it separates UInt64 sums from
      // doubles and validates int and double arguments.
      TypeCode ptr = (oParam1 != null) ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;

      switch (message)
      {
        #region 111
        case 111:
          {
            // Acts only in Step_not_55 and Step_End; in other steps the message does nothing.
            if (command == 77)
            {
              switch (iStep)
              {
                // In the ramp phase the operator is asked to press start on the panel; after the
                // dialog closes the phase becomes Step_End, and a zero step re-sends the current
                // Uout and resets the reply counters.
                case Step_not_55:
                  Dispatcher.Invoke(new Action(() =>
                  {
                    boStartCheck = false;
                    lbStep.Content = "Нажмите 'Пуск' на передней панели поста";
                    MessageBox.Show("Нажмите 'Пуск' на передней панели поста", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    iStep = Step_End;
                    boStartCheck = true;
                    ReceiveMsg(100000, 24, 0.0);
                    lbStep.Content = "Измерение U предупреждения";
                  }));
                  break;
                case Step_End:
                  Dispatcher.Invoke(new Action(() =>
                  {
                    proc.ThreadSleep(200, 50);
                  }));
                  // In Step_End, D1 == 1 ends stepping: DoCheck is idled and a measurement is
                  // requested, whose accepted reply stores Param3 and stops the check. Otherwise
                  // Uout moves by Ustep once more.
                  if (D1 == 1)
                  {
                    Dispatcher.Invoke(new Action(() =>
                    {
                      boStartCheck = false;
                      SendMsg(Message.ADCPriborMeasureSet, (int)Make.Get_MeasureADC);
                    }));
                    return;
                  }
                  Dispatcher.Invoke(new Action(() =>
                  {
                    ReceiveMsg(100000, 24, Ustep);
                  }));
                  break;
              }
            }
            break;
          }
        #endregion
        #region 121
        case 121:         // Мгновенное изменение в осцилл
          {
            switch (command)
            {
              #region 50
              // Requests measured ADC data through message 20.
              case 50:
                {
                  if (IsVisible == false)
                    { break; }

                  System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                  {
                    SendMsg(Message.TestPoint1, 1, string.Format("КЕДР ПРМ запрос данных с оссцил {0}", DateTime.Now));
                  }));
                  Dispatcher.Invoke(new Action(() =>
                  {
                    SendMsg(20, (int)Make.Get_ADCrMeasureData);
                  }
                                              ));

                  break;
                }
              #endregion
              #region 905
              case 905:
                {
                  if (IsVisible == false)
                    { break; }
                  // Frames are ignored until DoCheck is active or when no data came; the plot is
                  // cleared before the new frame is drawn.
                  if (boStartCheck == false)
                  {
                    return;
                  }
                  if (oParam1 == null)
                  {
                    break;
                  }
                  //---
                  ClearPointsOscilAll();
                  System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                  {
                    SendMsg(Message.TestPoint1, 1, string.Format("КЕДР ПРМ данные с оссцил получены {0}", DateTime.Now));
                  }));

                  if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                  {
                    // The frame is copied into ArrSrc until a value above 5000 in magnitude or an
                    // index past ui32_lenData appears; the rest of ArrSrc stays zero.
                    double[] Arr = (double[])oParam1;
                    Dispatcher.Invoke(new Action(() =>
                    {
                      if (boStopCheck == true)
                        { return; }
                      Boolean boStroungBegin = false;
                      int i;
                      int iCountNotNull = 0;
                      double[] ArrSrc = new double[Arr.Length];
                      DateTime startTime = DateTime.Now;
                      for (i = 0; i < Arr.Length; i++)
                      {
                        // DoEvents is called at most once per 0.1 s of loop time; the same pattern
                        // repeats in the loops below.
                        TimeSpan ts1 = DateTime.Now - startTime;
                        if (ts1.TotalSeconds > 0.1)
                        {
                          startTime = DateTime.Now;
                          proc.DoEvents(true);
                        }

                        Double yy = Arr[i];
                        if (Math.Abs(yy) > 5000)
                          break;                                              // ошибка USB
                        if (i > ui32_lenData)
                          break;                                              // ошибка счета strob
                        ArrSrc[i] = yy;
                      }
                      //--- подрезаем хвосты кратно 2
                      int iray = ArrSrc.Length;
                      // kol comes from proc.Make2inX; the FFT filtering runs only when kol does
                      // not exceed the frame length, and Arr is cut to kol afterwards.
                      int kol = proc.Make2inX(iray);
                      if (kol <= iray)
                      {
                        Array.Resize(ref ArrSrc, kol);
                        Complex[] c = Fourier.FFT(ArrSrc);
                        int len_c = c.Length / 2;
                        for (int ic = 0; ic < c.Length; ic++)
                        {
                          if (!boStart_Stop)
                            break;
                          //--- 
                          TimeSpan ts1 = DateTime.Now - startTime;
                          if (ts1.TotalSeconds > 0.1)
                          {
                            startTime = DateTime.Now;
                            proc.DoEvents(true);
                          }
                          //--- 
                          if (  (ic > len_c - 800 && ic < len_c + 800) ||
                                (ic > len_c - 10 && ic < 10)
                             )
                          {
                            c[ic].Re = 0;
                            c[ic].Im = 0;
                          }
                        }
                        // The real parts of the inverse result, divided by the transform length,
                        // overwrite Arr from index 0.
                        Complex[] k = Fourier.IFFT(c);
                        if (!boStart_Stop)
                          return;
                        for (int ic = 0; ic < k.Length; ic++)
                        {
                          if (!boStart_Stop)
                            break;
                          //--- 
                          TimeSpan ts1 = DateTime.Now - startTime;
                          if (ts1.TotalSeconds > 0.1)
                          {
                            startTime = DateTime.Now;
                            proc.DoEvents(true);
                          }
                          //--- 
                          Arr[ic] = k[ic].Re / k.Length;
                        }
                        Array.Resize(ref Arr, kol);
                      }
                      if (!boStart_Stop)
                        return;
                      // Alignment: the first negative average clears boStartUp and is dropped;
                      // positive values are then skipped until a non-positive one sets
                      // boStroungBegin, and from there every sample is plotted, so the trace
                      // starts in a negative half-wave.
                      Boolean boStartUp = true;
                      for (i = 4; i < Arr.Length; i++)
                      {
                        if (!boStart_Stop)
                          break;
                        TimeSpan ts1 = DateTime.Now - startTime;
                        if (ts1.TotalSeconds > 0.1)
                        {
                          startTime = DateTime.Now;
                          proc.DoEvents(true);
                        }
                        Double y = Arr[i];
                        if (Math.Abs(y) > 5000)
                          break;                                              // ошибка USB
                        if (i > ui32_lenData)
                          break;                                              // ошибка счета strob
                        Double yy = 0;
                        if (i >= 4)
                        {
                          // yy is the mean of Arr[i-4] through Arr[i]; for example 1, 2, 3, 4, 5
                          // give 3. The loop starts at 4 so the window always fits.
                          Queue<Double> queue = new Queue<double>();
                          for (int Counter = (i - 4); Counter <= i; Counter++)
                          {
                            queue.Enqueue(Arr[Counter]);
                          }
                          yy = (queue.Count == 0) ? 0 : queue.Average();
                        }
                        else
                          yy = y;
                        if (boStartUp == true && yy < 0)
                          boStartUp = false;
                        else
                        {
                          if (boStroungBegin == false)
                          {
                            if (yy > 0)
                              continue;
                            else
                            {
                              boStroungBegin = true;
                            }
                          }
                          //--- Добавим точки на осцил
                          Double dx = iCountNotNull * iCountDiv / 50000.0;
                          AddPointToOscil(dx, yy);
                          iCountNotNull++;
                        }
                      }

                      // Fixed ranges, axis 0 from -7 to 7 and axis 1 from 0 to 1, set only when at
                      // least two axes exist.
                      if (mm.ModelOscil_ch12.Axes != null)
                      {
                        if (mm.ModelOscil_ch12.Axes.Count > 1)
                        {
                          mm.ModelOscil_ch12.Axes[0].Maximum = 7;
                          mm.ModelOscil_ch12.Axes[0].Minimum = -7;
                          //---
                          mm.ModelOscil_ch12.Axes[1].Maximum = 1;
                          mm.ModelOscil_ch12.Axes[1].Minimum = 0;
                        }
                      }
                      oxypGraphOscil_ch12.ResetAllAxes();
                      if (!boStart_Stop)
                        return;
                      oxypGraphOscil_ch12.RefreshPlot(true);
                      // Resetting startTime_ here keeps the 10 s watchdog in DoCheck from
                      // requesting an extra frame while frames keep arriving.
                      startTime_ = DateTime.Now;
                      if (boStart_Stop)
                      {
                        SendMsg(Message.TestPoint1, 1, string.Format("Запрос данных с АЦП1 {0}", DateTime.Now));
                        ShotOscilADC1();
                      }
                      iCount = 0;

                    }
                                                ));
                  }
                  break;

                }
              #endregion
            }
            break;
          }
        #endregion
        #region 180
        case 180:
          {
            // Measurement result, used only while running and past Step_Begin. A UInt64 is treated
            // as a sum and turned into the square root of sum / divisor; a Double is used as is.
            if (command == 35)
            {                                 // запрос на резульат
              if (IsVisible == false || boStart_Stop == false || iStep == Step_Begin)
              { break; }
              double _dU__ = double.MinValue;
              if (oParam1 == null)
                { break; }
              if (ptr == TypeCode.UInt64)
              {
                UInt64 ui64_Summa_ = (UInt64)oParam1;
                _dU__ = Math.Sqrt(((double)ui64_Summa_) / ((message == 121) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
              }
              if (ptr == TypeCode.Double)
              {
                _dU__ = (double)oParam1;
              }

              Dispatcher.Invoke(new Action(() =>
              {
                Uizm = _dU__;                             // вывод графики на монитор

                // Each reply updates Uizm, but the step logic waits: while iCount is 0 to 3
                // another measurement is requested, so the fifth reply in a row (iCount 4) is the
                // one acted on, and iCount returns to 0.
                if (iCount <= 3)
                {
                  iCount++;
                  SendMsg(Message.ADCPriborMeasureSet, (int)Make.Get_MeasureADC, null, null, null, null, null, null);
                  return;
                }
                iCount = 0;
                // Step_55 stores the reading in Param2 and enters Step_not_55 through command 80;
                // Step_End stores it in Param3 and falls through to stop the check through
                // onStart.
                switch (iStep)
                {
                  case Step_Osn:
                    return;
                  case Step_55:
                    Param2 = Uizm.ToString();
                    iStep = Step_not_55;
                    ReceiveMsg(100000, 80, iStep);
                    return;
                  case Step_not_55:
                    return;
                  case Step_End:
                    Param3 = Uizm.ToString();
                    break;
                }
                boStopCheck = true;
                if (boStart_Stop)
                  onStart(null, null);
              }
            ));
            }
            break;
          }
        #endregion 180
        #region 190
        case 190:
          {
            if (command == 44)
            {
              if (oParam1 != null)
              {
                // Any argument type other than Byte leaves b at 0, so D1 and D2 both read 0.
                TypeCode _ptr = Type.GetTypeCode(oParam1.GetType());
                Byte b = 0;
                if (_ptr == TypeCode.Byte)
                  b = (Byte)oParam1;
                D1 = (Byte)(proc.GetBit(b, 1));              //---запись одного бита с номером nb в f(0..7)
                D2 = (Byte)(proc.GetBit(b, 2));
                // The check boxes mirror D1/D2 only while running.
                if (boStart_Stop)
                {
                  Dispatcher.Invoke(new Action(() =>
                  {
                    if (boStart_Stop)
                      inD1.IsChecked = (D1 == 1) ? true : false;
                    if (boStart_Stop)
                      inD2.IsChecked = (D2 == 1) ? true : false;
                  }));
                }
              }
            }
            break;
          }
        #endregion 190
        #region 100000
        case 100000:
          {
            switch (command)
            {
              #region 24
              // One voltage step: a Double argument is added to Uout and resets bCount and iCount,
              // and any other type adds 0. Leaving Umin..Umax or reaching StepMax stops the check;
              // otherwise, from Step_not_55 on, the new Uout is sent at dFtek.
              case 24:
                {
                  Dispatcher.Invoke(new Action(() =>
                  {
                    Double d = 0;
                    if (ptr == TypeCode.Double)
                    {
                      d = (Double)oParam1;
                      bCount = iCount = 0;
                    }

                    Uout += d;
                    if (Uout > Umax || Uout < Umin || iStep >= StepMax)
                    {
                      boStopCheck = true;
                      if (boStart_Stop)
                        onStart(null, null);
                      return;
                    }
                    boReady = true;
                    boReadySend_Gen = false;
                    if (iStep > Step_55)
                    {
                      startTime_ = DateTime.Now;
                      Out_U_F1_Out1(dFtek, Uout);
                    }
                  }));
                  break;
                }
              #endregion 24
              #region 80
              case 80:
                {
                  int iNextStep = 0;
                  if (ptr == TypeCode.Int32)
                    iNextStep = (int)oParam1;
                  // Entering Step_not_55: Uout starts at 2.5 + 0.025 = 2.525 with Ustep -0.025, so
                  // the first automatic step brings it to 2.5, the next to 2.475, and so on.
                  if (iNextStep == Step_not_55)
                  {
                    Uizm = double.MinValue;
                    Kоэф = " ";
                    Ustep = -UstepH;
                    Uout = 2.5 + UstepH;
                    startTime_ = DateTime.Now;
                    Out_U_F1_Out1(dFtek, Uout);
                    boStartCheck = true;
                  }
                  break;
                }
              #endregion 80
            }
            break;
          }
        #endregion 100000
      }
    }

    public override void RequestStopAllThread()
    {
      // Stops DoCheck through boStopCheck, waits up to 100 ms for the thread, then aborts it and
      // drops the reference.
      boStopCheck = true;
      if (ThreadCheck != null)
      {
        ThreadCheck.Join(100);
        ThreadCheck.Abort();
      }
      ThreadCheck = null;
    }


    //---------------------------
    #region DoPratocol_IntPRM
    //---------------------------
    public void DoCheck()
    {
      // Worker loop on ThreadCheck until boStopCheck. Before Step_55 it asks for an ADC frame on
      // its first pass, and again whenever over 10 s pass without a drawn frame; from Step_not_55
      // on, after 5 s without a step it sends the next Ustep on the UI thread through command 24.
      Double second_CheckOscilADC1 = 10.0;
      Double second_TimeOut = 5;
      Boolean boFirsttime = true;
      while (boStopCheck == false)
      {
        if (boStartCheck == false)
        {
          proc.ThreadSleep(20, 50);
          startTime_ = DateTime.Now;
          continue;
        }

        TimeSpan ts = DateTime.Now - startTime_;
        if (boStart_Stop == false)
        {
          startTime_ = DateTime.Now;
          continue;
        }

        // boFirsttime starts the frame chain once; later requests fire only when the chain has
        // been silent for over 10 s.
        if (boFirsttime || ts.TotalMilliseconds / 1000 > second_CheckOscilADC1)
        {
          if (iStep < Step_55 && boStartOscil)
          {
            boFirsttime = false;
            startTime_ = DateTime.Now;
            if (!boStart_Stop) 
              break;
            //---
            Dispatcher.Invoke(new Action(() =>
            {
              SendMsg(Message.TestPoint1, 1, string.Format("***Запрос данных с АЦП1 {0}", DateTime.Now));
              ShotOscilADC1();
            }));
          }
        }

        if (iStep > Step_55)
        {
          // The 5 s timeout counts only while StopAutoVGen is false, which onStart clears once the
          // hardware setup is done.
          if (StopAutoVGen == false && ts.TotalMilliseconds / 1000 > second_TimeOut)
          {
            boReadySend_Gen = true;
            boReadyRead_Ampl = false;
          }
          if (boReadySend_Gen == false)
          {
            proc.ThreadSleep(40, 50);
            continue;
          }
          Dispatcher.Invoke(new Action(() =>
          {
            boReadySend_Gen = false;
            ReceiveMsg(100000, 24, Ustep);
            ui32_GenSend++;
            ui32_MultSendGet++;
            boReadyRead_Ampl = true;
            startTime_ = DateTime.Now;
          }));
        }
      }
    }
    #endregion
    //---------------------------


    private void onStart(object sender, RoutedEventArgs e)
    {
      // Toggles the run. While running, the inputs that define the check are disabled and btnNext
      // is enabled.
      boStart_Stop = boStart_Stop ? false : true;
      btnCancel.IsEnabled =
      btnOk.IsEnabled = boStart_Stop ? false : true;
      нач_условия.IsEnabled =
      нач_условия1.IsEnabled =
      sp_перемычки.IsEnabled =
      sp_нач_состояние_D1_D2.IsEnabled = boStart_Stop ? false : true;
      Start_Stop = boStart_Stop;
      btnNext.IsEnabled = boStart_Stop ? true : false;
      btnStartStop.IsChecked = boStart_Stop;
      iCount = 0;
      bCount = 0;
      if (boStart_Stop) //---Запускаем алгоритм
      {
        SetParamRetom(null);
        // Without a valid Fкч the run is reset, and onStart is called again, which toggles it back
        // through the stop path.
        if (proc.isNAN(Fкч))
        {
          iStep = Step_Begin;
          boStartCheck = false;
          boStartOscil = false;
          boStopCheck = true;
          Uout = 0.01;
          MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
          Dispatcher.BeginInvoke(new Action(() =>
          {
            SendMsg(Message.TestPoint1, 1, "12 кедр прм не заданы данные для проверки");
          }));

          onStart(null, null);
          return;
        }

        boReady = false;
        boStartOscil = true;
        D1_b = (byte)(inD1.IsChecked == true ? 1 : 0);
        D1_e = (byte)(inD1.IsChecked == true ? 0 : 1);
        D2_b = (byte)(inD2.IsChecked == true ? 1 : 0);
        D2_e = (byte)(inD2.IsChecked == true ? 0 : 1);
        StopAutoVGen = true;
        iStep = Step_Begin;
        boStopCheck = false;
        // DoCheck starts with boStartCheck false, so it idles until the setup below enables it;
        // the wait gives the thread up to 5 s to come alive.
        ThreadCheck = new Thread(new ThreadStart(DoCheck));
        ThreadCheck.Start();
        double tt = 5; DateTime t1 = DateTime.Now;
        while (ThreadCheck.IsAlive == false)
        {
          TimeSpan ts = DateTime.Now - t1;
          if (ts.TotalMilliseconds / 1000 > tt) { MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand); break; }
          Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
        }

        if (ThreadCheck.IsAlive)
        {
          boStartCheck = false;
          boReadyRead_Ampl = boReadySend_Gen = false;
          ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;
          //--- Инициализация
          Param2 =
          Param3 =
          Param4 =
          Param5 = double.MinValue.ToString(CultureInfo.InvariantCulture);
          Uout = Umin;
          Param2 =
          Param3 = "не изм.";
          Uout = 0;
          Ustep = UstepH;
          dFtek = (double)Fкч;
          Fout = dFtek;
          // Setup order: generator output at dFtek and 0 V, digital input reporting, strobed
          // input, cleared plot and ADC; only then does iStep become Step_Osn and DoCheck start
          // working.
          StartOut1(dFtek, Uout, 2, 0, 0);
          Digital_IN_AutoSendDataToComputer(true);
          // включаем цифровой вход стробируемый. с 3-го тактового импульса
          StartIn2(1, 3, 0, 0, 3, true);
          ClearPointsOscilAll();
          //---
          StartOscilADC1();
          iStep = Step_Osn;
          boStartCheck = true;
          StopAutoVGen = false;
          Kоэф = " ";
          btnUp.IsEnabled = btnDown.IsEnabled = true;
          lbStep.Content = "Изменяйте напряжение с помощью ▼ ▲ до появления ограничения синусоиды и затем нажмите кнопку 'Далее'";
        }
        else
        {
          boStartCheck = false;
          boStartOscil = false;
          boStopCheck = true;
          System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
          {
            SendMsg(Message.TestPoint1, 1, "проверка не запустилась");
          }));
          // After a failed thread start the flags are reset, and the recursive onStart call runs
          // the stop path.
          onStart(null, null);
          return;
        }
      }
      else
      {
        // Stop path: the D1/D2 check boxes return to the bSost preset, DoCheck is stopped, and the
        // digital input, generator output and ADC are switched off.
        lbStep.Content = Kоэф = " ";
        switch (bSost)
        {
          case 1: rb_сост1_Checked(null, null); break;
          case 2: rb_сост2_Checked(null, null); break;
          case 3: rb_сост3_Checked(null, null); break;
          default: rb_сост1_Checked(null, null); break;
        }
        iStep = Step_Begin;
        boReadyRead_Ampl = false;
        boStartCheck = false;
        boStopCheck = true;
        RequestStopAllThread();
        Digital_IN_AutoSendDataToComputer(false);
        StopIn2();
        StopOut1();
        StopOscilADC1();
        //--- Сообщение о выходных данных за диапазон
        if (Uout > Umax || Uout < Umin)
        {
          string info = "Проверка прошла не удачно >>> ";
          string info1 = string.Empty;
          if (Uout < Umin)
            info1 = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
          else if (Uout > Umax)
            info1 = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
          MessageBox.Show(info + info1, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        Uout = Fout = Uizm = double.MinValue;
        StopAutoVGen = true;
      }


    }

    /// <summary>
    /// Raises Uout by dStep (0.001, or 0.01 with Shift) and clamps it at Umax; for example 1.000
    /// with Shift becomes 1.010. The new value is sent right away.
    /// </summary>
    private void btnUp_Click(object sender, RoutedEventArgs e)
    {
      double step = dStep;
      if (Keyboard.Modifiers == ModifierKeys.Shift)
      {
        step *= 10;
      }
      if ((Uout + step) < Umax)
      {
        Uout += step;
      }
      else
      {
        Uout = Umax;
      }
      SetU();
    }
    /// <summary>
    /// Lowers Uout in the same way as btnUp_Click, with the floor at Umin.
    /// </summary>
    private void btnDown_Click(object sender, RoutedEventArgs e)
    {
      double step = dStep;
      if (Keyboard.Modifiers == ModifierKeys.Shift)
      {
        step *= 10;
      }
      if ((Uout - step) > Umin)
      {
        Uout -= step;
      }
      else
      {
        Uout = Umin;
      }
      SetU();
    }
    /// <summary>
    /// Sends the current Uout at dFtek and logs it; the buttons, arrow keys and Enter all send
    /// manual changes through here.
    /// </summary>
    private void SetU()
    {
      Out_U_F1_Out1(dFtek, Uout);
      SendMsg(Message.TestPoint1, 1, string.Format("АКА КЕДР выдаем {0} В, {1}", Uout, DateTime.Now));
    }

    private void tbUout_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = false;
      // Enter in the voltage box is replaced by a synthesized Tab key press, then the value is
      // sent; other keys pass on.
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        var eventArg = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab) { RoutedEvent = Keyboard.KeyDownEvent };
        InputManager.Current.ProcessInput(eventArg);
        SetU();
      }
      base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Window-wide keys: Enter sends the voltage as in the text box, and the arrow keys act as the
    /// up and down buttons while running and enabled. Arrow keys are marked handled in every state.
    /// </summary>
    private void win_Check_12_oscil_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        var eventArg = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab) { RoutedEvent = Keyboard.KeyDownEvent };
        InputManager.Current.ProcessInput(eventArg);
        SetU();
      }

      if (e.Key == Key.Up)
      {
        e.Handled = true;
        if (boStart_Stop && btnUp.IsEnabled)
          btnUp_Click(null, null);
      }
      
      if (e.Key == Key.Down)
      {
        e.Handled = true;
        if (boStart_Stop && btnDown.IsEnabled)
          btnDown_Click(null, null);
      }

      base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Ends the manual phase: it enters Step_55, locks the buttons, stops requesting frames and
    /// asks for a measurement, whose accepted reply moves the check on to Step_not_55.
    /// </summary>
    public override void onNext(object sender, RoutedEventArgs e)
    {
      Kоэф = " ";
      lbStep.Content = "Измерение U чувствительности";
      iStep = Step_55;
      btnNext.IsEnabled = false;
      btnUp.IsEnabled = btnDown.IsEnabled = false;
      boStartOscil = false;
      SendMsg(Message.ADCPriborMeasureSet, (int)Make.Get_MeasureADC);
    }
  }
}
