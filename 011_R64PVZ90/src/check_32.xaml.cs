/*
 * Runs an operator-guided power and attenuation check in a WPF dialog. Measured voltage and
 * current arrive through ReceiveMsg (messages 121 and 180) and are shown through Uizm and Iвч, and
 * they may trigger automatic input range changes. onStart toggles the run, resets the shared flags
 * and result parameters, starts both inputs and hands over to onNext, whose iStep state machine
 * guides a measurement without ФП (steps 1–4) and then with ФП (steps 5–7). At steps 4 and 7 each
 * new reading recomputes P = U·I, Pн = Uн²/Rн and A = 10·log10(P/Pн) into the Param slots. DoCheck
 * is a polling loop for a background thread that drives the generator on the UI thread, and the
 * volatile flags are the state it shares with the message handlers and the UI.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Threading;
using proc_func_const;

using DrvRetHF64;

namespace R64_PVZ_90
{
  public partial class check_32 : CheckMain
  {
    /// <summary>
    /// Upper bound on iStep; DoCheck ends the run once iStep reaches it.
    /// </summary>
    private const byte StepMax = 8;

    #region Public properties

    /// <summary>
    /// Backing fields; the Iвч and Uizm setters also refresh their text boxes, so assign through
    /// the properties when the display must update.
    /// </summary>
    double _Iвч;
    double _Uizm;
    /// <summary>
    /// Generator frequency, read from Param1 when a run starts and passed to Out_U_F1_Out1 by
    /// DoCheck.
    /// </summary>
    double dFtek;

    public double Iвч
    {
      set
      {
        _Iвч = value;
        proc.UpdateDataFrameworkElement(tbIвч);
      }
      get { return _Iвч; }
    }


    public double Uizm
    {
      set
      {
        _Uizm = value;
        proc.UpdateDataFrameworkElement(tbUizm);
      }
      get { return _Uizm; }
    }

    double _Uout;


    /// <summary>
    /// Unlike Iвч and Uizm, setting Uout refreshes no control; DoCheck compares it with Umin and
    /// Umax before each generator output.
    /// </summary>
    public double Uout
    {
      set
      {
        _Uout = value;

      }
      get { return _Uout; }
    }
    #endregion

    /// <summary>
    /// Allowed generator voltage range; Uout starts at Umin on each run, and a value outside [Umin,
    /// Umax] ends the run.
    /// </summary>
    double Umin = Constants.MIN_U_GEN_1;
    double Umax = Constants.MAX_U_GEN_1;
    double Ustep = .02;
    /// <summary>
    /// Time of the last generator output or range change; DoCheck waits dTime seconds from here
    /// before scheduling the next output.
    /// </summary>
    DateTime startTime_ = DateTime.Now;
    /// <summary>
    /// Current D1/D2 states read by cn(), which compares them with the expected states that onStart
    /// sets.
    /// </summary>
    private volatile byte D1, D2;
    /// <summary>
    /// While true, DoCheck's timer never schedules a generator output.
    /// </summary>
    volatile bool StopAutoVGen = true;
    public check_32()
    {
      // Reserves 300 parameter strings for the base class storage.
      _Param = new string[300];
      boD1 = boD2 = false;
      InitializeComponent();
      sbRetomHFConnect = spButton;

      // double.MinValue marks the readings as not yet measured; onStart resets them the same way.
      Iвч = Uizm = Uout = double.MinValue;

    }

    private void Check(string value)
    {

    }

    public override void SetParam(PVZ_90_Param_and_Result Data_)
    {
      base.SetParam(Data_);

      if (Param1 != null)
      {
        Check(Param1);
      }

    }
    /// <summary>
    /// Slot 1 of the base parameter store. onStart reads it as the generator frequency before
    /// overwriting it, and step 4 later writes the measured current here.
    /// </summary>
    public override string Param1
    {
      set
      {
        base.SetParam(1, value);
        Check(value);
      }
      get
      {
        string sRes = base.GetParam(1);
        Check(sRes);
        return sRes;
      }
    }

    /// <summary>
    /// Constructor used inside a group; it starts in the stopped state.
    /// </summary>
    public check_32(GroupMediator Mediator)
      : this()
    {
      SetMediator(Mediator);
      Start_Stop = boStart_Stop = false;
    }

    /// <summary>
    /// Closing with OK sets both DialogResult and Result to true.
    /// </summary>
    public override void onOk(object sender, RoutedEventArgs e)
    {
      DialogResult = Result = true;

      Close();
    }

    /// <summary>
    /// Set while a voltage range change is in progress, so further voltage readings are ignored
    /// until the change ends.
    /// </summary>
    private bool boChangePredelU = false;
    private bool boChangePredelI = false;
    protected byte iCount = 0;
    private bool _Start_Stop = false;

    /// <summary>
    /// The base class handles every message first, and nothing further happens while the dialog is
    /// hidden.
    /// </summary>
    public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
    {
      base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
      if (!IsVisible) { return; }
      // The type of the first payload decides how the reading is converted below; it is Empty when
      // no payload came.
      TypeCode t1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
      if (oParam2 != null) { Type.GetTypeCode(oParam2.GetType()); }
      if (oParam3 != null) { Type.GetTypeCode(oParam3.GetType()); }
      switch (message)
      {
        case 121:
          //проверяем состояние RMS напряжения
          if (command == 35)
          {
            // Readings count only when boE is set, a run is active, a step has been entered and no
            // voltage range change is pending.
            if (boE && boStart_Stop && iStep != 0 && !boChangePredelU)
            {
              // Stays -101234 if the payload is null or is neither UInt64 nor Double, and that
              // value is then shown.
              double dU__ = -101234;
              if (oParam1 != null)
              {
                // A raw UInt64 is divided by the ADC1 divisor and square-rooted to give the
                // voltage; a Double is taken as the voltage directly.
                if (t1 == TypeCode.UInt64) { ulong uRms = (ulong)oParam1; dU__ = Math.Sqrt(uRms / Constants.DIV_RMS_ADC1); }
                if (t1 == TypeCode.Double) { dU__ = (double)oParam1; }
              }
              // Invoke blocks this caller until the UI thread has stored the reading and finished
              // any range change.
              Dispatcher.Invoke((Action)(() =>
              {
                Uizm = dU__;
                {
                  RetomHF64_Parameters r1 = (drv as CDrvRetom)._RetomHF64_Parameters_;
                  if (r1 != null)
                  {

                    if (r1.ADC1.ParamADC.bPredel != null)
                    {
                      byte bPredelCalcU = r1.ADC1.ParamADC.bPredel.Value;
                      // If CorrectParam reports that another ADC1 range is needed, bPredelCalcU
                      // now holds that range.
                      if (CorrectParam.CalcPredelAuto(20, Uizm, ref bPredelCalcU, 26, drv))
                      {
                        // Resetting the timer postpones DoCheck's next generator output by a full
                        // dTime after the range switch.
                        startTime_ = DateTime.Now;

                        // The guard stays up while the new range is sent (command 15 to target
                        // 20), the pause runs and command 56 follows.
                        boChangePredelU = true;
                        SendMsg(20, 15, bPredelCalcU);

                        proc.ThreadSleep(.5 * 1000, 50, true);
                        SendMsg(20, 56, (uint)48);
                        boChangePredelU = false;
                      }
                    }
                    else { boChangePredelU = false; }
                  }
                  else { boChangePredelU = false; }
                }
              }));

              // Re-enters this method to recompute the step results from the reading just stored.
              ReceiveMsg(100000, 105);
            }
          }
          break;
        case 180:
          //проверяем состояние I ток напряжения
          if (command == 35)
          {

            if (boE && boStart_Stop && iStep != 0)
            {
              double dU__ = -101234;
              if (oParam1 != null)
              {
                // Same conversion as the voltage branch, but using the ADC2 divisor.
                if (t1 == TypeCode.UInt64) { ulong uRms = (ulong)oParam1; dU__ = Math.Sqrt(uRms / Constants.DIV_RMS_ADC2); }
                if (t1 == TypeCode.Double) { dU__ = (double)oParam1; }
              }
              Dispatcher.Invoke((Action)(() =>
              {
                Iвч = dU__;
                {
                  RetomHF64_Parameters r1 = (drv as CDrvRetom)._RetomHF64_Parameters_;
                  if (r1 != null)
                  {

                    if (r1.ADC2.ParamADC.bPredel != null)
                    {
                      byte bPredelCalcI = r1.ADC2.ParamADC.bPredel.Value;
                      // For ADC2 the new range is applied through StartIn2 and then command 901 to
                      // target 80, the same pair onStart uses to start the current input.
                      if (CorrectParam.CalcPredelAuto(80, Iвч, ref bPredelCalcI, 2, drv))
                      {
                        startTime_ = DateTime.Now;

                        StartIn2(bPredelCalcI, (byte)2);

                        proc.ThreadSleep(.5 * 1000, 50, true);
                        SendMsg(80, 901);
                      }
                    }
                  }
                }
              }));

              ReceiveMsg(100000, 105);
            }
          }

          break;
        case 100000:
          switch (command)
          {
            // Recomputes the results only at the steps that hold a calculation, 4 and 7.
            case 105:
              try
              {
                Dispatcher.Invoke((Action)(() =>
                {
                  switch (iStep)
                  {
                    // Without ФП, results go to Param1–Param5, using Uн from Param6 and Rн from
                    // Param7. Example: Uizm 2, Iвч 0.5, Uн 10 and Rн 50 give P = 1, Pн = 100/50 =
                    // 2 and A = 10·log10(1/2) ≈ -3.01.
                    case 4:
                      {
                        Param2 = Uizm.ToString();
                        Param1 = Iвч.ToString();
                        double dp = Uizm * Iвч;
                        Param3 = dp.ToString();//P
                        double duRвх = proc.FullConvertFrom(Param6);
                        double dRвх = proc.FullConvertFrom(Param7);
                        // Each divisor is passed through proc.CheckZero before dividing.
                        double dPout = (duRвх * duRвх) / proc.CheckZero(dRвх);
                        Param4 = dPout.ToString();//Pн
                        double dA = 10d * Math.Log10(proc.CheckZero(dp / proc.CheckZero(dPout)));
                        Param5 = dA.ToString();//A
                        break;
                      }
                    // With ФП, the same formulas apply, taking Uн from Param13 and Rн from Param14
                    // and writing to Param8–Param12.
                    case 7:
                      {
                        Param9 = Uizm.ToString();
                        Param8 = Iвч.ToString();
                        double dp = Uizm * Iвч;
                        Param10 = dp.ToString();//P
                        double duRвх = proc.FullConvertFrom(Param13);
                        double dRвх = proc.FullConvertFrom(Param14);
                        double dPout = (duRвх * duRвх) / proc.CheckZero(dRвх);
                        Param11 = dPout.ToString();//Pн
                        double dA = 10d * Math.Log10(proc.CheckZero(dp / proc.CheckZero(dPout)));
                        Param12 = dA.ToString();//A
                        break;
                      }
                  }
                }));
              }
              catch (Exception eeeex)
              {
                // Exceptions from the UI dispatch are only written to the console, so message
                // handling continues.
                Console.WriteLine(eeeex);
              }
              break;
          }
          break;
      }
    }

    #region общие для всех проверок функции
    /// <summary>
    /// Signals DoCheck to leave its loop, gives the thread up to 100 ms to finish, then aborts it
    /// and drops the reference.
    /// </summary>
    public override void RequestStopAllThread()
    {
      boStopCheck = true;
      if (ThreadCheck != null)
      {
        ThreadCheck.Join(100);//ждем завершения цикла измерения  и посылки  
        ThreadCheck.Abort();
      }
      ThreadCheck = null;
    }
    #endregion

    /// <summary>
    /// Поток запускаемый при автопроверке
    /// </summary>
    Thread ThreadCheck;

    /// <summary>
    /// Flags shared with DoCheck: boStopCheck ends its loop, boStartCheck lets it begin timing, and
    /// boStart_Stop tells whether a run is active.
    /// </summary>
    volatile bool boStopCheck = false;
    private volatile bool boStart_Stop = false;

    volatile bool boStartCheck = false;

    /// <summary>
    /// Only stores the value and refreshes btnStartStop; onStart is what toggles the run itself.
    /// </summary>
    public bool Start_Stop
    {
      set
      {
        {
          _Start_Stop = value;

          proc.UpdateDataFrameworkElement(btnStartStop);
        }
      }
      get
      {
        return _Start_Stop;
      }
    }



    private volatile uint ui32_GenSend = 0;
    private volatile uint ui32_MultGet = 0;
    private volatile uint ui32_MultSendGet = 0;
    private volatile bool boReadyRead_Ampl = false;
    private volatile bool boReadySend_Gen = false;
    /// <summary>
    /// Current step of onNext's state machine; 0 means no run, and the reading handlers ignore data
    /// while it is 0.
    /// </summary>
    volatile byte iStep = 0;
    double UstepK = 0;
    double UstepM = 0;

    /// <summary>
    /// Sleeps while no run has started or no output is due. Example: with dTime 10 and the last
    /// output 10.5 s ago, boReadySend_Gen turns true and the next pass sends.
    /// </summary>
    public void DoCheck()
    {

      double dTime = 10;
      startTime_ = DateTime.Now;
      while (!boStopCheck)
      {
        if (boStartCheck == false)
        {
          proc.ThreadSleep(20, 50, false);
          continue;
        }
        TimeSpan ts = DateTime.Now - startTime_;
        if (!StopAutoVGen && ts.TotalMilliseconds / 1000 > dTime)
        {
          boReadySend_Gen = true;
          boReadyRead_Ampl = false;
        }
        if (boReadySend_Gen == false)
        {
          proc.ThreadSleep(40, 50, false);
          continue;
        }

        Dispatcher.Invoke((Action)(() =>
        {
          // Clearing the flag first means one scheduled output produces exactly one send.
          boReadySend_Gen = false;

          // Leaving the voltage range or reaching step 8 ends the run: onStart, called while
          // running, toggles it off, and boStopCheck ends this loop.
          if (Uout > Umax || Uout < Umin || iStep >= StepMax)
          {

            onStart(null, null);

            boStopCheck = true;
            return;
          }
          // Outputs Uout at dFtek, requests a meter reading (command 45 to target 80) and restarts
          // the dTime timer.
          Out_U_F1_Out1(dFtek, Uout, 0);
          ui32_GenSend++;

          SendMsg(80, 45);

          ui32_MultSendGet++;
          boReadyRead_Ampl = true;
          startTime_ = DateTime.Now;
        }));
      }
    }

    /// <summary>
    /// Toggles the run by flipping boStart_Stop, so the other callers use it to stop only while a
    /// run is active.
    /// </summary>
    private void onStart(object sender, RoutedEventArgs e)
    {
      boStart_Stop = !boStart_Stop;
      // Ok, Cancel and the setup controls are locked while running, and Next is enabled only then.
      btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
      btnNext.IsEnabled = boStart_Stop;
      sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = нач_условия1.IsEnabled = !boStart_Stop;

      _Start_Stop = boStart_Stop;
      btnStartStop.IsChecked = boStart_Stop;
      iCount = 0;

      tb6.IsReadOnly = true;
      tb7.IsReadOnly = true;
      tb13.IsReadOnly = true;
      tb14.IsReadOnly = true;
      lbStep.Visibility = (boStart_Stop ? Visibility.Visible : Visibility.Hidden);
      if (boStart_Stop == true)
      {
        SetParamRetom(null);

        Iвч = Uizm = double.MinValue;


        // Begin states follow the check boxes and end states are their opposites; cn() compares
        // D1/D2 against the end states.
        D1_b = (inD1.IsChecked == true ? (byte)1 : (byte)0);//начальные
        D1_e = (inD1.IsChecked == true ? (byte)0 : (byte)1);//конечные
        D2_b = (inD2.IsChecked == true ? (byte)1 : (byte)0);//начальные
        D2_e = (inD2.IsChecked == true ? (byte)0 : (byte)1);//конечные

        // Automatic output stays off while the shared flags are reset, so DoCheck cannot act on a
        // half-reset state.
        StopAutoVGen = true;
        {
          iStep = 0;
          boStopCheck = false;
          boStartCheck = false;
          boReadyRead_Ampl = false;
          boReadySend_Gen = false;
          ui32_GenSend = 0;
          ui32_MultGet = 0;
          ui32_MultSendGet = 0;
          // Param1 must be read as the frequency here, because the next line overwrites it with a
          // placeholder.
          dFtek = dFtek = proc.FullConvertFrom(Param1);

          Param1 = Param2 = Param3 = Param4 = Param5 = Param6 = Param7 = Param8 = Param9 = Param10 = "не изм.";
          Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = Param17 = Param18 = Param19 = "не изм.";
          // The operator-entered fields Uн and Rн get a different placeholder than the measured
          // ones.
          Param13 = Param14 = Param6 = Param7 = "не задано";
          Uout = Umin;
          UstepK = 0.1;
          UstepM = UstepK / 10;

          // Starts both inputs and sends command 901 to targets 80 and 20 before iStep becomes 1,
          // which lets the reading handlers accept data.
          StartIn2(1, 2);
          StartIn1_U(1);
          SendMsg(80, 901);
          SendMsg(20, 901);
          iStep = 1;

          boStartCheck = true;
          StopAutoVGen = false;

          // Shows the first instruction; from step 1, onNext moves straight on to step 3.
          onNext(null, null);
        }
      }
      else
      {
        // Clears the step first so the reading handlers drop late data, then stops the thread and
        // both inputs.
        iStep = 0;
        boReadyRead_Ampl = false;
        boStartCheck = false;
        boStopCheck = true;
        RequestStopAllThread();
        StopIn2();
        StopIn1();


        tb6.IsReadOnly = true;
        tb7.IsReadOnly = true;
        tb13.IsReadOnly = true;
        tb14.IsReadOnly = true;
        Iвч = Uout = Uizm = double.MinValue;
        StopAutoVGen = true;
      }
    }

    public bool boD1 { get; set; }
    public bool boD2 { get; set; }
    /// <summary>
    /// Options 1 and 2 expect D1 and D2 both set, while 3 expects only D2. Until the check boxes
    /// are assigned, the choice is kept in boD1/boD2.
    /// </summary>
    private void rb_сост1_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 1;
      if (inD1 != null) { inD1.IsChecked = true; }
      else { boD1 = true; }
      if (inD2 != null) { inD2.IsChecked = true; }
      else { boD2 = true; }
    }

    private void rb_сост2_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 2;
      if (inD1 != null) { inD1.IsChecked = true; }
      else { boD1 = true; }
      if (inD2 != null) { inD2.IsChecked = true; }
      else { boD2 = true; }
    }

    private void rb_сост3_Checked(object sender, RoutedEventArgs e)
    {
      bSost = 3;
      if (inD1 != null) { inD1.IsChecked = false; }
      else { boD1 = false; }
      if (inD2 != null) { inD2.IsChecked = true; }
      else { boD2 = true; }
    }
    int bSost = 1;
    /// <summary>
    /// Step 1 goes to 3 and opens entry of Uн/Rн without ФП; 3 to 4 locks those fields for the
    /// calculation; 4 to 6 asks for the ФП circuit and opens tb13/tb14; 6 to 7 locks them; 7 ends
    /// the run through onStart.
    /// </summary>
    public override void onNext(object sender, RoutedEventArgs e)
    {
      switch (iStep)
      {
        case 1:
          {
            lbStep.Content = "Соберите схему без ФП.";
            MessageBoxEx.Show(this, "Соберите схему без ФП." + "\n" + "Запустите передатчик." + "\n"
              + "Затем измерьте и внесите в соответствующие поля Uн и Rн." + "\n" + "нажмите Далее"

              , "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 500000);

            lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
            tb6.IsReadOnly = tb7.IsReadOnly = false;
            ++iStep;
            ++iStep;
            break;
          }
        case 2:
          lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
          tb6.IsReadOnly = tb7.IsReadOnly = false;
          ++iStep;
          break;
        case 3:
          lbStep.Content = "Расчёт P и А.";
          tb6.IsReadOnly = tb7.IsReadOnly = true;
          ++iStep;
          break;
        case 4:
          {
            ++iStep;
            lbStep.Content = "Соберите схему с ФП.";
            MessageBoxEx.Show(this, "Соберите схему с ФП." + "\n" + "Запустите передатчик." + "\n"
              + "Затем измерьте и внесите в соответствующие поля Uн и Rн." + "\n" + "нажмите Далее"

              , "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 500000);

            lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
            tb13.IsReadOnly = tb14.IsReadOnly = false;
            ++iStep;
            break;
          }
        case 5:
          lbStep.Content = "Измерьте и внесите в соответствующие поля Uн и Rн.";
          tb13.IsReadOnly = tb14.IsReadOnly = false;
          ++iStep;
          break;
        case 6:
          lbStep.Content = "Расчёт P и А.";
          tb13.IsReadOnly = tb14.IsReadOnly = true;
          ++iStep;
          break;
        case 7:
          {
            lbStep.Content = "";
            lbStep.Visibility = Visibility.Hidden;
            onStart(null, null);
          }
          break;
      }

    }

    #region D1  D2


    private byte D1_b, D1_e, D2_b, D2_e;
    /// <summary>
    /// While running, mirrors D1/D2 into the check boxes. At step 1 it lets five calls pass, then
    /// stops the run if either input shows its end state, and otherwise moves to step 2. Example:
    /// with D1_e 0, a reading of D1 0 stops the run.
    /// </summary>
    private void cn()
    {
      if (boStart_Stop) { inD1.IsChecked = (D1 == 1); }
      if (boStart_Stop) { inD2.IsChecked = (D2 == 1); }
      if (iStep == 1)
      {
        if (iCount < 5) { iCount++; }
        else
        {
          if (D1 == D1_e || D2 == D2_e)
          {
            MessageBoxEx.Show("Начальное состояние D1 и(или) D2 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, 10000);
            boReadySend_Gen = boReadyRead_Ampl = false;
            onStart(null, null);
          }
          else
          {
            iStep = 2;
          }
        }
      }
    }
    #endregion
  }
}
