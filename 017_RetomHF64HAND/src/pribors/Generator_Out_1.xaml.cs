/*
 * Runs the manual-control window for generator output 1. The user enters frequency F1, second
 * frequency F2 and voltage through text boxes, circular gauges and step buttons. Each value is
 * parsed, bounded with CheckMaxMin and stored in dataGen, and while the on/off toggle is checked
 * it is forwarded as WND_HAND messages through SendMsg. ReceiveMsg reacts to timer, device-answer
 * and main-window messages by switching the output off, updating the attenuation box or showing
 * the impulse group. iCheckR (output resistance), iCheckVdB (volts or dBm) and boStart (running)
 * are shared by parsing, start, stop and the dBm label. The constructor must run SetMinMax after
 * InitializeComponent, because SetMinMax writes to the named controls.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DrvRetHF64;
using common_proc.Controls;
using proc_func_const;
using RetomHF64_HAND.Properties;

namespace RetomHF64_HAND.pribors
{
  /*
     здесь приходит сообщение от диспетчера окон или от окна, к которому подрублен диспетчер
   */

  /// <summary>
  /// Interaction logic for Generator_Out_1.xaml
  /// </summary>
  public partial class Generator_Out_1 : WindowPribor
  {
    /// <summary>
    /// Unit for reading the voltage text: 0 reads it in volts, and any other value reads it in dBm.
    /// on_dB_U sets it to 0 or 2.
    /// </summary>
    public byte iCheckVdB = 0;
    /// <summary>
    /// Last frequencies, voltage, resistance code and mode. The change handlers resend a value only
    /// when the new one differs from what is stored here by more than 1e-06.
    /// </summary>
    private Gen dataGen;
    /// <summary>The driver (WindowPribor.drv) as its type, for the members this window reads from it.</summary>
    new DrvRetHF64.CDrvRetom drv { get { return base.drv as DrvRetHF64.CDrvRetom; } set { base.drv = value; } }
    private byte _iCheckR;
    /// <summary>
    /// Output-resistance code set by onRout and SetMinMax: 0 and 1 use 75 ohms in the dBm
    /// conversion and label, and 2 uses 600. The setter refreshes bound data in the three grids so
    /// that anything depending on the code redraws.
    /// </summary>
    public byte iCheckR
    {
      get { return _iCheckR; }
      set
      {
        _iCheckR = value;
        proc.UpdateVisibleDataFrameworkElement(grLeft);          // Фреймворк обновляет привязанные данные
        proc.UpdateVisibleDataFrameworkElement(grCenter);          // Фреймворк обновляет привязанные данные
        proc.UpdateVisibleDataFrameworkElement(grRight);          // Фреймворк обновляет привязанные данные
      }
    } // Входное сопротивление
    /// <summary>
    /// Attenuation shown in tbAtek. It is reset to double.MinValue on start, stop and SetMinMax,
    /// and is otherwise set only from the MESG_PARAM_ATT_RETOM_HF_CMD message.
    /// </summary>
    private double _dAtek_;

    private double _dT_Imp_ = 0;
    private int iOverHeat;
    /// <summary>
    /// The setter pushes every new value to tbAtek at once, so this property can drive the display
    /// from any handler that runs on the UI thread.
    /// </summary>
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
    /// Impulse duration passed to SetImpulseRegim. Every assignment goes through CheckMaxMin with
    /// bounds 0.001 and 1 and no gauge, so the 0 in the backing field is replaced as soon as
    /// SetMinMax assigns 0.001.
    /// </summary>
    public double dT_Imp
    {
      get { return _dT_Imp_; }
      set
      {
        value = CheckMaxMin(value, 0.001, 1, null);
        _dT_Imp_ = value;
        UpdateDataFrameworkElement(tbT_Imp);
      }
    }

    /// <summary>
    /// Resets the scales, the resistance choice and the default values. With bo false the enable
    /// state of the resistance radio buttons still changes, but their checked state is not touched.
    /// The 0-ohm option is offered only when PO_R0 is 0 and the device revision bytes 21, 22 and 23
    /// are not the pattern 0, 1, 0. Otherwise 75 ohms is forced.
    /// </summary>
    public void SetMinMax(bool bo = true)
    {
      dAtek = Double.MinValue;
      if (hfCircleGauge_F != null)
      {
        hfCircleGauge_F.SetMinMaxScale(Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, Constants.MIN_FREQ_STEP_GEN_1);
      }
      if (hfCircleGauge_F2 != null)
      {
        hfCircleGauge_F2.SetMinMaxScale(Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, Constants.MIN_FREQ_STEP_GEN_1);
      }
      if (hfCircleGauge_U != null)
      {
        hfCircleGauge_U.SetMinMaxScale(Constants.MIN_U_GEN_1, Constants.MAX_U_GEN_1, Constants.MIN_U_STEP_GEN_1);
      }
      // The default is 75 ohms (code 1). Only the branch below where bDopNA stays false lowers it
      // to 0.
      iCheckR = 1; //75 Ом
      dT_Imp = 0.001;
      if (PO_R0 != 0)
      {
        winGen_HF.RB_R_0.IsEnabled = false;
        if (winGen_HF.RB_R_75.IsChecked != null & bo)
        {
          winGen_HF.RB_R_75.IsChecked = true;
        }
      }
      else
      {
        bool bDopNA = false;
        if (drv != null)
        {
          var rInform = drv.GetRI();
          if (rInform != null)
          {
            if (rInform.bit_revision != null)
            {
              const int LEN = 24;
              // LEN - 1 = 23 guarantees that index 23 exists. A revision array of 23 bytes or
              // fewer, or a missing driver or report, leaves bDopNA false, so the 0-ohm option is
              // enabled.
              if (rInform.bit_revision.Length > LEN - 1)
              {
                bDopNA = rInform.bit_revision[21] == 0 &&
                         rInform.bit_revision[22] == 1 && rInform.bit_revision[23] == 0;
              }
            }
          }
        }
        if (!bDopNA)
        {
          iCheckR = 0;
          winGen_HF.RB_R_0.IsEnabled = true;
          if (winGen_HF.RB_R_0.IsChecked != null & bo)
          {
            winGen_HF.RB_R_0.IsChecked = true;
          }
        }
        else
        {
          winGen_HF.RB_R_0.IsEnabled = false;
          if (winGen_HF.RB_R_75.IsChecked != null & bo)
          {
            winGen_HF.RB_R_75.IsChecked = true;
          }
        }
      }

      // Written after the resistance branches so that dataGen.bRout matches the final iCheckR. The
      // defaults are 20 for both frequencies, 0 for voltage and mode 0.
      dataGen.bRout = iCheckR; // Выход 1
      dataGen.dFreq1 = 20; // F
      dataGen.dFreq2 = 20; 
      dataGen.dVoltage = 0;
      dataGen.bRegim = 0; //Одна частота

      // Each gauge needs both the angle and dValue set to show the default; the null checks allow
      // a layout without some of the gauges.
      if (hfCircleGauge_F != null)
      {
        hfCircleGauge_F.SetAngle(dataGen.dFreq1.Value);
        hfCircleGauge_F.dValue = dataGen.dFreq1.Value;
      }
      if (hfCircleGauge_F2 != null)
      {
        hfCircleGauge_F2.SetAngle(dataGen.dFreq2.Value);
        hfCircleGauge_F2.dValue = dataGen.dFreq2.Value;
      }
      if (hfCircleGauge_U != null)
      {
        hfCircleGauge_U.SetAngle(dataGen.dVoltage.Value);
        hfCircleGauge_U.dValue = dataGen.dVoltage.Value;
      }
      // Rebinds mUgen and tbStep_U to the unit chosen by the radio buttons. This must come before
      // the sticker copy below, which reads the new converter parameter.
      on_dB_U(null, null); //Из вольта в дБм

      //Перепревязка Стикера
      Binding binding = BindingOperations.GetBinding(mUgen, TextBox.TextProperty);
      // Overwrites the sticker that on_dB_U just set with the voltage box's own converter
      // parameter. For dBm at 600 ohms this is "0.00 дБм 600". Each bound box must carry a
      // ConverterParameter, or ToString throws here.
      if (binding != null && hfCircleGauge_U != null)
      {
        hfCircleGauge_U.stRazmernost = binding.ConverterParameter.ToString();
      }

      binding = BindingOperations.GetBinding(mFgen, TextBox.TextProperty);
      if (binding != null && hfCircleGauge_F != null)
      {
        hfCircleGauge_F.stRazmernost = binding.ConverterParameter.ToString();
      }
      binding = BindingOperations.GetBinding(mFgen2, TextBox.TextProperty);
      if (binding != null && hfCircleGauge_F2 != null)
      {
        hfCircleGauge_F2.stRazmernost = binding.ConverterParameter.ToString();
      }

      // Called directly with null arguments only to refresh the three step boxes after the gauge
      // scales were reset.
      OnHfCircleGaugeUOnContextMenuClosing(null, null);
      OnHfCircleGaugeFOnContextMenuClosing(null, null);
      OnHfCircleGaugeF2OnContextMenuClosing(null, null);
    }
    /// <summary>
    /// The mediator is set before SetMinMax because SetMinMax can call on_dB_U, and through it
    /// SendMsg paths. The gauge, focus and context-menu handlers are attached only after the reset
    /// has run.
    /// </summary>
    public Generator_Out_1(GroupMediator Mediator = null)
    {
      InitializeComponent();
      base.lbRetomHFConnect = lpRetomHFConnect;
      SetMediator(Mediator);

      // A fresh VM_VB with ValueInBox "1" becomes the window's data context for XAML bindings that
      // use it.
      DataContext = new VM_VB
      {
        ValueInBox = "1"
      };

      SetMinMax(true);

      if (hfCircleGauge_U != null)
        hfCircleGauge_U.ContextMenuClosing += OnHfCircleGaugeUOnContextMenuClosing;
      if (hfCircleGauge_F != null)
        hfCircleGauge_F.ContextMenuClosing += OnHfCircleGaugeFOnContextMenuClosing;
      if (hfCircleGauge_F2 != null)
        hfCircleGauge_F2.ContextMenuClosing += OnHfCircleGaugeF2OnContextMenuClosing;

      LostKeyboardFocus += Generator_Out_1_LostKeyboardFocus;
      GotFocus += Generator_Out_1_GotFocus;

      // Hands the on/off toggle to the base class as tbOnOff.
      tbOnOff = btnOnOffGenerator;
    }

    /// <summary>
    /// Both focus events route to the same check so that isEdit tracks the focus state after
    /// gaining focus and after losing keyboard focus.
    /// </summary>
    private void Generator_Out_1_GotFocus(object sender, RoutedEventArgs e)
    {
      Generator_Out_1_FocusChanged(sender, new DependencyPropertyChangedEventArgs());
    }

    private void Generator_Out_1_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      Generator_Out_1_FocusChanged(sender, new DependencyPropertyChangedEventArgs());
    }

    /// <summary>
    /// isEdit is 1 while any of the three value boxes or three step boxes has focus, and 0
    /// otherwise. Any exception while reading focus also gives 0, and the only record of it is a
    /// console line.
    /// </summary>
    private void Generator_Out_1_FocusChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      try
      {
        isEdit = mFgen.IsFocused || mUgen.IsFocused || mFgen2.IsFocused ||
                 tbStep_U.IsFocused || tbStep_F.IsFocused || tbStep_F2.IsFocused ? 1 : 0;
      }
      catch (Exception)
      {
        Console.WriteLine("NoIsFocused");
        isEdit = 0;
      }

    }

    /// <summary>
    /// Пришло сообщение
    /// </summary>
    /// <param name="message">Тип сообщения</param>
    /// <param name="command">Команда из сообщения (код данных)</param>
    /// <param name="oParam1">Параметр 1 (см. выше)</param>
    /// <param name="oParam2">Параметр 2</param>
    /// <param name="oParam3"></param>
    /// <param name="oParam4">Параметр 4</param>
    /// <param name="oParam5">Параметр 5</param>
    public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6=null)
    {
      // The base handler runs first. Then gr_Imp is shown only when a driver, its parameters and
      // bDEB_GEN1_IMP == 1 are all present. In every other case it is hidden. The debug line is
      // sent only when the visibility actually changes, so repeated messages do not repeat the
      // log.
      base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

      if (!ReferenceEquals(drv, null) && gr_Imp!=null)
      {
        RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
        if (p2 != null)
        {
          if (p2.bDEB_GEN1_IMP == 1)
          {
            if (gr_Imp.Visibility != Visibility.Visible)
            {
              gr_Imp.Visibility = Visibility.Visible;
              Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
              {
                  SendMsg((long)TYPEWND.WND_DEBUG, 1, string.Format("GEN1 имп режим активир/показ"));
              }));
            }
          }
          else
          {
            if (gr_Imp != null && gr_Imp.Visibility != Visibility.Hidden)
            {
              gr_Imp.Visibility = Visibility.Hidden;
              Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
              {
                  SendMsg((long)TYPEWND.WND_DEBUG, 1, string.Format("GEN1 имп режим деактивир/скрываем"));
              }));
            }
          }
        }
        else
        {
          if (gr_Imp != null && gr_Imp.Visibility != Visibility.Hidden)
          {
            gr_Imp.Visibility = Visibility.Hidden;
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                SendMsg((long)TYPEWND.WND_DEBUG, 1, string.Format("GEN1 имп режим деактивир/скрываем"));
            }));
          }
        }
      }
      else
      {
        if (gr_Imp != null && gr_Imp.Visibility != Visibility.Hidden)
        {
          gr_Imp.Visibility = Visibility.Hidden;
          Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
          {
              SendMsg((long)TYPEWND.WND_DEBUG, 1, string.Format("GEN1 имп режим деактивир/скрываем"));
          }));
        }
      }
      switch (message)
      {
        case (long)TYPEWND.WND_TIMER:
          // Timer commands are handled only when oParam3 is this same window instance. ON checks
          // the toggle unless it is already checked, and OFF always unchecks it.
          if (oParam3 != null && oParam3 == this)
          {
            Dispatcher.Invoke(new Action(() =>
            {
              switch ((long)command)
              {
                case (long)TIMER_ACTION.TIMER_ACTION_ON:
                  if (!btnOnOffGenerator.IsChecked != null)
                  {
                    if ((bool) btnOnOffGenerator.IsChecked) break;
                  }
                  btnOnOffGenerator.IsChecked = true;
                  break;
                case (long)TIMER_ACTION.TIMER_ACTION_OFF:
                  btnOnOffGenerator.IsChecked = false;
                  break;
              }
            }));
          }
          break;
        case (long)TYPEWND.WND_CLASS_ANSWER: 
          switch ((long)command)
          {
            // An overheat answer is only logged and ignored when bDEB_GEN1_K or bDEB_UHF_K is 1;
            // the break then leaves the inner switch before the switch-off below. Otherwise a
            // running output is switched off and the warning box is shown, and a stopped output is
            // left as it is.
            case  (long) MessageClassHandToHand.GEN1_MSG_CHECK_OVERHEAT:
              {
                if (!ReferenceEquals(drv, null))
                {
                  RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
                  if (p2 != null)
                  {
                    if ( p2.bDEB_GEN1_K == 1 || p2.bDEB_UHF_K == 1)
                    {
                        Dispatcher.CurrentDispatcher.Invoke(new Action(()=>SendMsg((long)TYPEWND.WND_DEBUG, 1, string.Format("GEN1 перегруз по Uвч игнор"))));
                        break;
                    }
                  }

                }

                Dispatcher.Invoke(new Action(() =>
                {
                  if (boStart)
                  {
                    btnOnOffGeneratorOff(null, null);
                    MessageBoxEx.Show(this, "Присутствует внешнее напряжение на 'Выход 1'",
                      "Внимание !!!",
                      MessageBoxButton.OK,
                      MessageBoxImage.Information, 10000);
                  }
                }));
              }
              break;
            case (long)MessageClassHandToHand.GEN_CHECK_DATA: 
              // Only a boxed byte equal to 0x04 stops a running output. A boxed int 4 fails the
              // TypeCode.Byte test and is ignored.
              if (!ReferenceEquals(oParam1, null) && 
                  Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte && (byte) oParam1 == 0x04)
              { 
                Dispatcher.Invoke(new Action(() =>
                {
                  if (boStart)
                  {
                    btnOnOffGeneratorOff(null, null);
                  }
                })); 
              }
              break;
          }
          break;
        case (long)TYPEWND.WND_MAIN:
          switch (command)
          {
            //потом в параметрах есть флаг перегрузки
            case (long)MessageBoxStandart.MESG_PARAM_ATT_RETOM_HF_CMD:
              // Only a boxed double is accepted. Zero or negative values show as 0, so -3.5 gives
              // 0 and 12.0 gives 12.
              if (!ReferenceEquals(oParam1, null) && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Double)
              {
                double dVal = (double) oParam1;
                Dispatcher.Invoke(new Action(()=>dAtek = dVal > 0 ? dVal : 0));
              }
              break;

            case (long)MessageBoxStandart.BIT_RETOM_STOP_MSG:
              {
                // Switch-offs from messages pass a null sender, so btnOnOffGeneratorOff does not
                // echo GENERATOR_OFF back.
                Dispatcher.Invoke(new Action(()=>btnOnOffGeneratorOff(null, null)));
              }
              break;
            case (long)MessageBoxStandart.ERROR_MSG:
              if (!ReferenceEquals(oParam1, null))
              {
                TypeCode vTypeCode = Type.GetTypeCode(oParam1.GetType());
                // Only an Int64 parameter equal to ERROR_WND_TYPE_EXT_POWERRRR stops the output.
                // Error codes of any other type or value fall through unchanged.
                switch (vTypeCode)
                {
                  case TypeCode.Int64:
                    {
                      long bType = (long) oParam1;
                      if (bType == (long)ERROR_WND_TYPE.ERROR_WND_TYPE_EXT_POWERRRR)
                      {
                        Dispatcher.Invoke(new Action(()=>btnOnOffGeneratorOff(null, null)));
                      }
                    }
                    break;
                }
              }
              break;
          }
          break;
      }

    }

    /// <summary>
    /// Resends the stored F1, voltage and F2, in that order, only while the toggle is checked.
    /// Nothing is reparsed here, so the values are those last accepted by the change handlers.
    /// </summary>
    private void onClickSendData_U_And_F(object sender, RoutedEventArgs e)
    {

      if (btnOnOffGenerator != null)
      {
        if (btnOnOffGenerator.IsChecked != null)
        {
          if ((bool) btnOnOffGenerator.IsChecked)
          {
                SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_FREQ, dataGen.dFreq1);
                SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_VOLTAGE, dataGen.dVoltage);
                SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_FREQ2, dataGen.dFreq2);
            if (!ReferenceEquals(drv, null))
            {
                RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
                if (p2 != null)
                {
                    if (p2.bDEB_GEN1 == 1)
                    {
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            // The format indexes are {0}, {2}, {1}, so F2 is printed second and U
                            // last even though dVoltage is the second argument.
                            SendMsg((long)TYPEWND.WND_DEBUG, 1, 
                                string.Format("GEN1 установливаем F1 {0},  F2 {2}, U {1}", 
                                                dataGen.dFreq1, 
                                                dataGen.dVoltage, 
                                                dataGen.dFreq2)
                            );
                        }));
                    }
                }
            }
          }
        }
      }
    }

    /// <summary>
    /// Starts from 75 ohms and checks the buttons in the order 0, 75, 600, so the last checked one
    /// wins and no checked button leaves code 1. on_dB_U follows so that the dBm label switches
    /// between 75 and 600.
    /// </summary>
    private void onRout(object sender, RoutedEventArgs e)
    {
      iCheckR = 1;
      if (winGen_HF.RB_R_0.IsChecked != null)
      {
        if ((bool) winGen_HF.RB_R_0.IsChecked)
        {
          iCheckR = 0;
        }
      }
      if (winGen_HF.RB_R_75.IsChecked != null)
      {
        if ((bool) winGen_HF.RB_R_75.IsChecked)
        {
          iCheckR = 1;
        }
      }
      if (winGen_HF.RB_R_600.IsChecked != null)
      {
        if ((bool) winGen_HF.RB_R_600.IsChecked)
        {
          iCheckR = 2;
        }
      }
      on_dB_U(null, null);
    }

    /// <summary>
    /// Starting reads all three texts afresh instead of using dataGen. boStart is set first so that
    /// the impulse check later in this method sees the output as running. After StartOut1, the dBm
    /// warning label and the manipulation state are refreshed.
    /// </summary>
    private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
    {
      dAtek = double.MinValue;
      iOverHeat = 0;

      boStart = true;
      // If the voltage text fails to parse, dU keeps MIN_U_GEN_1 and is then clamped to the
      // allowed range.
      double dU = Constants.MIN_U_GEN_1;
      try
      {
        // The text box itself is rewritten with "." in place of ",", so "1,5" becomes "1.5" both
        // on screen and for the invariant parse.
        mUgen.Text = mUgen.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
        dU = double.Parse(proc.LeaveOnlyNumbers(mUgen.Text), CultureInfo.InvariantCulture);
        if (iCheckVdB == 0)
        { //  Вольт
          // In volts the parsed number is multiplied by ConvertFrom of the full text. In dBm it is
          // converted with 75 ohms for codes 0 and 1 and 600 for code 2. If ConvertFrom or the
          // conversion throws, dU keeps the plain parsed number.
          dU *= proc.ConvertFrom(mUgen.Text);
        }
        else //  дБм
        {
          dU = proc.ConvertVTodB(dU, 0x68, iCheckR == 0 || iCheckR == 1 ? 75 : 600);
        }
      }
      catch (FormatException)
      {
      }
      catch (OverflowException)
      {
      }
      // The bound voltage, not the parsed one, is what reaches StartOut1 and the debug line.
      dU = CheckMaxMin(dU, Constants.MIN_U_GEN_1, Constants.MAX_U_GEN_1, hfCircleGauge_U);

      double dF1 = Constants.MIN_FREQ_GEN_1;
      try
      {
        mFgen.Text = mFgen.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
        // A parse failure leaves dF1 at MIN_FREQ_GEN_1, and the same scheme applies to dF2 below.
        dF1 = double.Parse(proc.LeaveOnlyNumbers(mFgen.Text), CultureInfo.InvariantCulture);
        dF1 *= proc.ConvertFrom(mFgen.Text);
      }
      catch (OverflowException)
      {
      }
      catch (FormatException)
      {
      }
      dF1 = CheckMaxMin(dF1, Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, hfCircleGauge_F);


      // Output resistance is locked while running, and sending new data is allowed.
      // btnOnOffGeneratorOff reverses both.
      R_OUT.IsEnabled = false;
      btnSendData.IsEnabled = true;

      double dF2 = Constants.MIN_FREQ_GEN_1;
      try
      {
        mFgen2.Text = mFgen2.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
        dF2 = double.Parse(proc.LeaveOnlyNumbers(mFgen2.Text), CultureInfo.InvariantCulture);
        dF2 *= proc.ConvertFrom(mFgen2.Text);
      }
      catch (OverflowException)
      {
      }
      catch (FormatException)
      {
      }
      dF2 = CheckMaxMin(dF2, Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, hfCircleGauge_F2);

      
    try
    {
      // BeginInvoke queues the log line without waiting, so the device start below does not depend
      // on it.
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
        {
          SendMsg((long)TYPEWND.WND_DEBUG, 1, 
            string.Format("Выход 1 вкл F={0:0.000}, F2={1:0.000}, U={2:0.000}, R={3}, {4}", dF1, dF2, 
              dU, iCheckR, dataGen.bRegim)
          );
        }));
    }
    catch (Exception ex)
    {
      Console.WriteLine(ex);
    }
      tbT_Imp_LostFocus(null, null);

      // dataGen's frequencies and voltage are not written here; only its mode is read. The change
      // handlers therefore compare later edits against the values stored before the start.
      base.StartOut1(dF1, dU, iCheckR, dF2, dataGen.bRegim.Value);

      // Below 0.06 the lbИ label is shown; onChangeU applies the same threshold.
      if (dU < 0.06)
      {
        lbИ.Visibility = Visibility.Visible;
      }
      else
      {
        lbИ.Visibility = Visibility.Hidden;
      }
      on_Manipulation(null, null);
    }

    /// <summary>
    /// Lets the base class switch this output off. The null sender means no GENERATOR_OFF message
    /// is sent, and the result is always true.
    /// </summary>
    public override bool btnOffPribor()
    {
      btnOnOffGeneratorOff(null, null);
      return true;
    }
    /// <summary>
    /// Resets the controls to the stopped state and forces manipulation off, which sends
    /// USER_CHANGE_MANIPUL 0. GENERATOR_OFF is sent only when the sender is not null, which is the
    /// case for a user click and not for calls made from code.
    /// </summary>
    private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
    {
      dAtek = double.MinValue;
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg((long)TYPEWND.WND_DEBUG, 1, "Выход 1 выкл");
      }));
      boStart = false;

      R_OUT.IsEnabled = true;
      btnSendData.IsEnabled = false;

      // Unchecking the toggle in code keeps it consistent when the switch-off comes from a message
      // rather than the button.
      btnOnOffGenerator.IsChecked = false;
      if (winGen_HF.t_On.IsChecked != null)
        winGen_HF.t_On.IsChecked = false;
      if (winGen_HF.t_Off.IsChecked != null)
        winGen_HF.t_Off.IsChecked = true;
      on_Manipulation(null, null);
      if (sender != null)
      {
        SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_OFF);
      }
    }

    /// <summary>
    /// Enables R_OUT when the toggle is unchecked and the send button when it is checked. A null
    /// IsChecked keeps the stopped layout, with R_OUT enabled and sending disabled.
    /// </summary>
    private void btnOnOffGenerator_Click(object sender, RoutedEventArgs e)
    {
      ToggleButton myToggleButton = sender as ToggleButton;
      R_OUT.IsEnabled = true;
      btnSendData.IsEnabled = false;
      if (myToggleButton != null)
      {
        if (myToggleButton.IsChecked != null)
        {
          R_OUT.IsEnabled = !(bool) myToggleButton.IsChecked;
          btnSendData.IsEnabled = (bool)myToggleButton.IsChecked;
        }
      }
    }

    /// <summary>
    /// Parses and bounds F1 and moves the gauge only if it differs by more than 1e-12. dataGen is
    /// not changed and nothing is sent.
    /// </summary>
    private void mFgen_LostFocus(object sender, RoutedEventArgs e)
    {
      TextBoxDigital d = (TextBoxDigital)sender;
      double dValue = Constants.MIN_FREQ_GEN_1;
      try
      {
        if (d != null)
        {
          // The comma is replaced in a copy here, not in the box, so the displayed text keeps its
          // comma.
          string newValue = d.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
          dValue = double.Parse(proc.LeaveOnlyNumbers(newValue), CultureInfo.InvariantCulture);
          dValue *= proc.ConvertFrom(newValue);
        }
      }
      catch (OverflowException)
      {
      }
      catch (FormatException)
      {
      }
      dValue = CheckMaxMin(dValue, Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, hfCircleGauge_F);

      if (Math.Abs(hfCircleGauge_F.dValue - dValue) > 1e-12)
      {
        hfCircleGauge_F.SetAngle(dValue);
        hfCircleGauge_F.dValue = dValue;
      }
    }

    #region Изменение типа и частоты (отдельно F1 и F2)

    private void mFgenGrad_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Switches manipulation off first, through the radio buttons and on_Manipulation, which sends
    /// USER_CHANGE_MANIPUL 0. It then locks the manipulation panel and sends mode 1, so
    /// manipulation is never left on in two-frequency mode.
    /// </summary>
    private void btnOn_2_Freq_Regim(object sender, RoutedEventArgs e)
    {
      if (winGen_HF.t_On.IsChecked != null)
        winGen_HF.t_On.IsChecked = false;
      if (winGen_HF.t_Off.IsChecked != null)
        winGen_HF.t_Off.IsChecked = true;

      on_Manipulation(null, null);

      sp_Manipul.IsEnabled = false; //Манипуляция
      dataGen.bRegim = 1;
      SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_REGIM, (byte)1);

      if (!ReferenceEquals(drv, null))
        {
            RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
            if (p2 != null)
            {
                if (p2.bDEB_GEN1 == 1)
                {
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        SendMsg((long)TYPEWND.WND_DEBUG, 1,
                            string.Format("GEN1 включаем двухчастотный режим F1 {0},  F2 {2}, U {1}",
                                            dataGen.dFreq1,
                                            dataGen.dVoltage,
                                            dataGen.dFreq2));
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Reopens manipulation, sends mode 0 and then GENERATOR_INITIALIZATION. While running it
    /// resends the voltage after the initialization so that the output level is applied again in
    /// single-frequency mode.
    /// </summary>
    private void btnOff_2_Freq_Regim(object sender, RoutedEventArgs e)
    {
      sp_Manipul.IsEnabled = true; // Манипуляция

      dataGen.bRegim = 0;
      SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_REGIM, (byte)0);
      SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_INITIALIZATION);
      if (btnOnOffGenerator != null)
        if (btnOnOffGenerator.IsChecked != null)
          if ((bool) btnOnOffGenerator.IsChecked)
          {
            SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_VOLTAGE, dataGen.dVoltage);
          }
      if (!ReferenceEquals(drv, null) )
      {
          RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
          if (p2 != null)
          {
              if (p2.bDEB_GEN1 == 1)
              { 

                  Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                  {
                      SendMsg((long)TYPEWND.WND_DEBUG, 1,
                          string.Format("GEN1 ВЫКЛючаем двухчастотный режим F1 {0},  F2 {2}, U {1}",
                                          dataGen.dFreq1,
                                          dataGen.dVoltage,
                                          dataGen.dFreq2)
                      );
                  }));
              }
          }
      } 
    }

    #endregion

    #region frequency  F1  Изменение  с основной окантовки

#pragma warning disable 169

    /// <summary>
    /// Shared parser for both frequency boxes. It returns MIN_FREQ_GEN_1 for a null sender or when
    /// parsing fails, and leaves bounding to the caller. A sender that is not a TextBoxDigital
    /// throws on the cast.
    /// </summary>
    private double onChangeF(object sender, TextChangedEventArgs e)
    {
      TextBoxDigital f1 = (TextBoxDigital) sender;
      double dValue = Constants.MIN_FREQ_GEN_1;

      try
      {
        if (f1 != null)
        {
          // Оказывается надо еще сделать замену на точку
          string newValue = f1.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);

          dValue = double.Parse(proc.LeaveOnlyNumbers(newValue), CultureInfo.InvariantCulture);
          dValue *= proc.ConvertFrom(newValue);
        }
      }
      catch (OverflowException)
      {
      }
      catch (FormatException)
      {
      }

      return dValue;
    }

    /// <summary>
    /// Does nothing while the box has focus, so a value is applied only when focus leaves
    /// (onLostFocusF) or when the text changes from code. After bounding, the binding is pushed to
    /// its source and read back. The gauge bound as the binding's DataItem is moved.
    /// </summary>
    private void onChangeF1(object sender, TextChangedEventArgs e)
    {
      TextBoxDigital f1 = sender as TextBoxDigital;
      if (f1 != null && f1.IsFocused)
      {
        return;
      }
      double dValue = onChangeF(sender, e);
      dValue = CheckMaxMin(dValue, Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, hfCircleGauge_F);

      DependencyProperty prop = TextBox.TextProperty;
      hfCircleGaugeOM hfCircleGaugeOm = null;
      if (f1 != null)
      {
        BindingExpression binding = f1.GetBindingExpression(prop);
        if (binding != null)
        {
          hfCircleGaugeOm = binding.DataItem as hfCircleGaugeOM;
          if (binding != null)
          {
            binding.UpdateSource();
            binding.UpdateTarget();
            if (hfCircleGaugeOm != null)
            {
              hfCircleGaugeOm.SetAngle(dValue);
              hfCircleGaugeOm.dValue = dValue;
            }
          }
        }
      }

      // A null dFreq1 is never replaced here. A change of 20 to 20.0000005 differs by 5e-7, which
      // is under 1e-06, so nothing is resent.
      if (dataGen.dFreq1.HasValue &&
          (Math.Abs(dataGen.dFreq1.Value - dValue) > 1e-06))
      {
        if (hfCircleGaugeOm != null)
        {
          hfCircleGaugeOm.SetAngle(dValue);
          hfCircleGaugeOm.dValue = dValue;
        }

        dataGen.dFreq1 = dValue;
        if (btnOnOffGenerator != null)
        {
          if (btnOnOffGenerator.IsChecked != null)
          {
            if ((bool)btnOnOffGenerator.IsChecked)
            {
                  // Order while running: F1, then initialization only in two-frequency mode, then
                  // voltage, so the level is applied after the frequency.
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_FREQ, dataGen.dFreq1);
                  if (dataGen.bRegim != null && dataGen.bRegim == 1)
                  {
                      SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_INITIALIZATION);
                  }
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_VOLTAGE, dataGen.dVoltage);
            if (!ReferenceEquals(drv, null))
            {
                RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
                if (p2 != null)
                {
                    if (p2.bDEB_GEN1 == 1)
                    {
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            SendMsg((long)TYPEWND.WND_DEBUG, 1,
                                string.Format("GEN1 установливаем F1 {0},  U {1}",
                                                dataGen.dFreq1,
                                                dataGen.dVoltage)
                            );
                        }));
                    }
                }
            }
            }
          }
        }
      }
    }

    #endregion

    #region frequency  F2  Изменение  с основной окантовки

    /// <summary>
    /// The focus test reads mFgen2 rather than the sender, and the gauge is moved even when the
    /// value is unchanged. While running, a changed F2 sends F2, mode 1, initialization and
    /// voltage, in that order, whatever dataGen.bRegim holds.
    /// </summary>
    private void onChangeF2(object sender, TextChangedEventArgs e)
    {
      TextBoxDigital f2 = sender as TextBoxDigital;
      if (mFgen2.IsFocused)
      {
        return;
      }
      double dValue = onChangeF(sender, e);
      dValue = CheckMaxMin(dValue, Constants.MIN_FREQ_GEN_1, Constants.MAX_FREQ_GEN_1, hfCircleGauge_F2);

      DependencyProperty prop = TextBox.TextProperty;
      if (f2 != null)
      {
        BindingExpression binding = f2.GetBindingExpression(prop);
        if (binding != null)
        {
          binding.UpdateSource();
          binding.UpdateTarget();
        }
      }

      if (hfCircleGauge_F2 != null)
      {
        hfCircleGauge_F2.SetAngle(dValue);
        hfCircleGauge_F2.dValue = dValue;
      }

      if (dataGen.dFreq2.HasValue &&
          (Math.Abs(dataGen.dFreq2.Value - dValue) > 1e-06))
      {
        if (hfCircleGauge_F2 != null)
        {
          hfCircleGauge_F2.SetAngle(dValue);
          hfCircleGauge_F2.dValue = dValue;
        }

        dataGen.dFreq2 = dValue;
        if (btnOnOffGenerator != null)
        {
          if (btnOnOffGenerator.IsChecked != null)
          {
            if ((bool)btnOnOffGenerator.IsChecked)
            {
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_FREQ2, dataGen.dFreq2);
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_REGIM, (byte)1);
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_INITIALIZATION);
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_VOLTAGE, dataGen.dVoltage);

            if (!ReferenceEquals(drv, null))
            {
                RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
                if (p2 != null)
                {
                    if (p2.bDEB_GEN1 == 1)
                    {
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            SendMsg((long)TYPEWND.WND_DEBUG, 1,
                                string.Format("GEN1 установливаем F2 {0},  U {1}",
                                                dataGen.dFreq2,
                                                dataGen.dVoltage)
                            );
                        }));
                    }
                }
            }
            }
          }
        }
      }
    }

    #endregion

    #region Voltage  изменения с основной окантовки

    /// <summary>
    /// Voltage counterpart of onChangeF. The result depends on iCheckVdB and iCheckR, so changing
    /// the unit or resistance changes how the same text is read. Failure returns MIN_U_GEN_1.
    /// </summary>
    private double onChangeU_(object sender, TextChangedEventArgs e)
    {
      TextBoxDigital f1 = (TextBoxDigital)sender;
      double dValue = Constants.MIN_U_GEN_1;
      try
      {
        if (f1 != null)
        {
          string newValue = f1.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
          dValue = double.Parse(proc.LeaveOnlyNumbers(newValue), CultureInfo.InvariantCulture);
          if (iCheckVdB == 0) //  Вольт
          {
            dValue *= proc.ConvertFrom(newValue);
          }
          else //  дБм
          {
            dValue = proc.ConvertVTodB(dValue, 0x68, iCheckR == 0 || iCheckR == 1 ? 75 : 600 );
          }
        }
      }
      catch (OverflowException)
      {
      }
      catch (FormatException)
      {
      }
      return (dValue);
    }

    /// <summary>
    /// After bounding, the binding is refreshed and the gauge and lbИ label updated every time. The
    /// voltage is stored and resent only when it differs from dataGen.dVoltage by more than 1e-06
    /// while the toggle is checked.
    /// </summary>
    private void onChangeU(object sender, TextChangedEventArgs e)
    {
      //Можно изменять, когда не в фокусе
      if (mUgen.IsFocused)
      {
        return;
      }
      double dValue = onChangeU_(sender, e);
      dValue = CheckMaxMin(dValue, Constants.MIN_U_GEN_1, Constants.MAX_U_GEN_1, hfCircleGauge_U);

      DependencyProperty prop = TextBox.TextProperty;
      BindingExpression binding = mUgen.GetBindingExpression(prop);
      if (binding != null)
      {
        binding.UpdateSource();
        binding.UpdateTarget();
      }
      if (hfCircleGauge_U != null)
      {
        hfCircleGauge_U.SetAngle(dValue);
        hfCircleGauge_U.dValue = dValue;
      }

      if (lbИ != null)
        lbИ.Visibility = dValue < 0.06 ? Visibility.Visible : Visibility.Hidden;

      if (dataGen.dVoltage.HasValue && (Math.Abs(dataGen.dVoltage.Value - dValue) > 1e-06))
      {
        if (hfCircleGauge_U != null)
        {
          hfCircleGauge_U.SetAngle(dValue);
          hfCircleGauge_U.dValue = dValue;
        }

        dataGen.dVoltage = dValue;
        if (btnOnOffGenerator != null)
        {
          if (btnOnOffGenerator.IsChecked != null)
          {
            if ((bool)btnOnOffGenerator.IsChecked)
            {
                  SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_VOLTAGE, dataGen.dVoltage);
            if (!ReferenceEquals(drv, null) )
            {
                RetomHF64_Parameters p2 = drv._RetomHF64_Parameters_;
                if (p2 != null)
                {
                    if (p2.bDEB_GEN1 == 1)
                    {
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            SendMsg((long)TYPEWND.WND_DEBUG, 1,
                                string.Format("GEN1 установливаем U {0}", dataGen.dVoltage)
                            );
                        }));
                    }
                }
            }
            }
          }
        }
      }
    }

#pragma warning restore 169

    #endregion

    #region ==========   LostFocus  Основная окантовка  =============

    /// <summary>
    /// The lost-focus handlers pass a null TextChangedEventArgs; the change handlers never read it.
    /// </summary>
    private void onLostFocusU(object sender, RoutedEventArgs e)
    {
      onChangeU(sender, null);
    }

    private void onLostFocusF2(object sender, RoutedEventArgs e)
    {
      onChangeF2(sender, null);
    }

    private void onLostFocusF(object sender, RoutedEventArgs e)
    {
      onChangeF1(sender, null);
    }

    #endregion

    #region   ======== Выбор размерности ( Вольт | дБм )   =========

    /// <summary>
    /// Derives the unit from the radio buttons: volts checked gives 0, otherwise dBm checked gives
    /// 2, and neither gives 0. IsChecked.Value throws if either button's state is null. Since a
    /// binding in use cannot be modified, a new binding copying path, element name, mode, trigger
    /// and fallback replaces the old one on mUgen and tbStep_U.
    /// </summary>
    private void on_dB_U(object sender, RoutedEventArgs e)
    {
      iCheckVdB = (byte)(winGen_HF.t_V.IsChecked.Value ? 0 : (winGen_HF.t_dBm.IsChecked.Value ? 2 : 0));

      string stMask = "";
      IValueConverter p = null;
      IValueConverter p1 = null;
      switch (iCheckVdB)
      {
        //   Вольт
        case 0:
          // Заменяет стикер в виджете 
          p = new DoubleToSTRConverter_V();
          Binding binding = BindingOperations.GetBinding(mUgen, TextBox.TextProperty);
          stMask = "0.00 B";
          Binding bindingV = new Binding()
          {
            Path = binding.Path,
            Converter = p,
            ConverterParameter = stMask,
            // binding-specific properties
            ElementName = binding.ElementName,
            Mode = binding.Mode,
            UpdateSourceTrigger = binding.UpdateSourceTrigger,
            FallbackValue = binding.FallbackValue
          };
          BindingOperations.SetBinding(mUgen, TextBox.TextProperty, bindingV);

          hfCircleGauge_U.ParamValue = 0;

          p1 = new DoubleToSTRConverter_V();
          Binding binding2 = BindingOperations.GetBinding(tbStep_U, TextBox.TextProperty);
          stMask = "0.00 В";
          Binding bindingV2 = new Binding()
          {
            Path = binding2.Path,
            Converter = p1,
            ConverterParameter = stMask,
            // binding-specific properties
            ElementName = binding2.ElementName,
            Mode = binding2.Mode,
            UpdateSourceTrigger = binding2.UpdateSourceTrigger,
            FallbackValue = binding2.FallbackValue
          };
          BindingOperations.SetBinding(tbStep_U, TextBox.TextProperty, bindingV2);
          break;
        //   дБм 75 или 600 Ом 
        case 2:
          // Заменяет стикер в виджете 
          p = new DoubleToSTRConverter_dB();
          Binding binding3 = BindingOperations.GetBinding(mUgen, TextBox.TextProperty);
          stMask = "0.00 дБм ";
          Binding bindingdB = new Binding()
          {
            Path = binding3.Path,
            Converter = p,
            ConverterParameter = stMask + (iCheckR == 0 | iCheckR == 1 ? "75" : "600"),
            // binding-specific properties
            ElementName = binding3.ElementName,
            Mode = binding3.Mode,
            UpdateSourceTrigger = binding3.UpdateSourceTrigger,
            FallbackValue = binding3.FallbackValue
          };
          BindingOperations.SetBinding(mUgen, TextBox.TextProperty, bindingdB);

          stMask = (string)bindingdB.ConverterParameter;

          hfCircleGauge_U.ParamValue = 4;

          p1 = new DoubleToSTRConverter_NoKiloMega();
          Binding binding4 = BindingOperations.GetBinding(tbStep_U, TextBox.TextProperty);
          stMask = "0.0 дБ NO";
          Binding bindingV4 = new Binding()
          {
            Path = binding4.Path,
            Converter = p1,
            ConverterParameter = stMask,
            // binding-specific properties
            ElementName = binding4.ElementName,
            Mode = binding4.Mode,
            UpdateSourceTrigger = binding4.UpdateSourceTrigger,
            FallbackValue = binding4.FallbackValue
          };
          BindingOperations.SetBinding(tbStep_U, TextBox.TextProperty, bindingV4);
          break;
      }
      //Перепревязка Стикера
      hfCircleGauge_U._Converter_ = p;
      hfCircleGauge_U.stRazmernost = stMask;
    }

    #endregion

    #region Перемещение по кругу

    private void winGen_HF_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Keys act only when none of the three value boxes has focus, so typing there is unaffected.
      // Return and Tab move focus to the next element. Up and Down step F1, and Right and Left
      // step the voltage. Only the arrow keys are marked handled, which stops their default focus
      // movement.
      if (!(mFgen.IsFocused || mUgen.IsFocused || mFgen2.IsFocused ))
      {
        if (e.Key == Key.Return || e.Key == Key.Tab)
        {
          TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
          var c = Keyboard.FocusedElement as UIElement;
          if (c != null) c.MoveFocus(request);
        }
        if (e.Key == Key.Up)
        {
          Dispatcher.Invoke(new Action(()=>hfCircleGauge_F.IncParam()));
        }
        else if (e.Key == Key.Down)
        {
          Dispatcher.Invoke(new Action(() => hfCircleGauge_F.DecParam()));
        }
        if (e.Key == Key.Right)
        {
          Dispatcher.Invoke(new Action(() => hfCircleGauge_U.IncParam()));
        }
        else if (e.Key == Key.Left)
        {
          Dispatcher.Invoke(new Action(() => hfCircleGauge_U.DecParam()));
        }
        if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Left)
          e.Handled = true;
      }
    }

    #endregion

    #region Манипуляция вкл выкл

    private void on_Manipulation(object sender, RoutedEventArgs e)
    {
      if (winGen_HF != null)
      {
        if (winGen_HF.t_On.IsChecked != null)
        {
          if ((bool)winGen_HF.t_On.IsChecked)
          {
            // With manipulation on, the default MANIPUL_SINCHRO value is sent, then
            // USER_CHANGE_MANIPUL 1, then the same manipulation value again. t_Off checked sends
            // only USER_CHANGE_MANIPUL 0.
            SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_MANIPULATION, default(Constants.MANIPUL_SINCHRO));
            SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.USER_CHANGE_MANIPUL, (byte)1);
            SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.GENERATOR_MANIPULATION, default(Constants.MANIPUL_SINCHRO));
          }
        }
        if (winGen_HF.t_Off.IsChecked != null)
        {
          if ((bool)winGen_HF.t_Off.IsChecked)
          {
            SendMsg((long)TYPEWND.WND_HAND, (long)ParamFromMediator.USER_CHANGE_MANIPUL, (byte)0);
          }
        }
      }
    }

    #endregion

    #region Загрузка и выгрузка

    /// <summary>
    /// The saved window rectangle comes from the WP_GEN1 user setting, which SavePos writes.
    /// </summary>
    public override System.Windows.Rect GetRect()
    {
      return Settings.Default.WP_GEN1;
    }

    /// <summary>
    /// The position is stored only when none of Left, Top, Width and Height is NaN, so an unsized
    /// window does not overwrite a saved rectangle.
    /// </summary>
    public override void SavePos()
    {
      if (!(Double.IsNaN(Left) || Double.IsNaN(Top) || Double.IsNaN(Width) || Double.IsNaN(Height)))
        Settings.Default.WP_GEN1 = GetPos();
    }

    /// <summary>
    /// Restores the saved position. Width and height are applied only with SizeToContent.Manual, so
    /// an auto-sized window keeps its content size. Any failure shows a message instead of
    /// throwing.
    /// </summary>
    private void winGen_HF_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        Rect rect = Settings.Default.WP_GEN1;
        winGen_HF.Top = rect.Top;
        winGen_HF.Left = rect.Left;
        if (winGen_HF.SizeToContent == SizeToContent.Manual)
        {
          winGen_HF.Width = rect.Width;
          winGen_HF.Height = rect.Height;
        }
      }
      catch
      {
        MessageBox.Show("Нет сохраненных параметров");
      }
    }

    #endregion

    

    /// <summary>
    /// The step buttons only step the gauges; any value change then reaches the boxes and dataGen
    /// through their bindings and change handlers.
    /// </summary>
    private void btnUp_F1_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(()=> hfCircleGauge_F.IncParam()));
    }

    private void btnDown_F1_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(()=>hfCircleGauge_F.DecParam()));
    }

    private void btnUp_F2_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => hfCircleGauge_F2.IncParam()));
    }

    private void btnDown_F2_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(()=> hfCircleGauge_F2.DecParam()));
    }

    private void btnUp_U_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(()=> hfCircleGauge_U.IncParam()));
    }

    private void btnDown_U_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(()=> hfCircleGauge_U.DecParam()));
    }

    /// <summary>
    /// The gauge's step is changed first and the step box refreshed after, so the box shows the new
    /// step.
    /// </summary>
    private void btnUp_Ustep_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(()=> {
                              hfCircleGauge_U.IncStepParam();
                              proc.UpdateDataFrameworkElement(tbStep_U);
                              }));
    }

    private void btnDown_Ustep_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_U.DecStepParam();
                              proc.UpdateDataFrameworkElement(tbStep_U);
                              }));
    }

    private void btnUp_Fstep_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_F.IncStepParam();
                              proc.UpdateDataFrameworkElement(tbStep_F);
                              }));
    }

    private void btnDown_Fstep_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_F.DecStepParam();
                              proc.UpdateDataFrameworkElement(tbStep_F);
                              }));
    }

    private void btnUp_F2step_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_F2.IncStepParam();
                              proc.UpdateDataFrameworkElement(tbStep_F2);
                              }));
    }

    private void btnDown_F2step_Click(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_F2.DecStepParam();
                              proc.UpdateDataFrameworkElement(tbStep_F2);
                              }));
    }

    /// <summary>
    /// Refreshes the step box after the gauge's context menu closes; SetMinMax also calls these
    /// directly after a reset.
    /// </summary>
    private void OnHfCircleGaugeUOnContextMenuClosing(object o, ContextMenuEventArgs args)
    {
      Dispatcher.Invoke(new Action(()=> proc.UpdateDataFrameworkElement(tbStep_U)));
    }
    private void OnHfCircleGaugeFOnContextMenuClosing(object o, ContextMenuEventArgs args)
    {
      Dispatcher.Invoke(new Action(()=> proc.UpdateDataFrameworkElement(tbStep_F)));
    }
    private void OnHfCircleGaugeF2OnContextMenuClosing(object o, ContextMenuEventArgs args)
    {
      Dispatcher.Invoke(new Action(()=> proc.UpdateDataFrameworkElement(tbStep_F2)));
    }

    /// <summary>
    /// The gauge receives double.MinValue, not the box text, and the box is refreshed afterwards to
    /// show whatever step the gauge then holds.
    /// </summary>
    private void tbStep_U_LostFocus(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_U.SetStepParam(double.MinValue);
                              proc.UpdateDataFrameworkElement(tbStep_U);
                              }));
    }

    private void tbStep_F2_LostFocus(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_F2.SetStepParam(double.MinValue);
                              proc.UpdateDataFrameworkElement(tbStep_F2);
                              }));
    }

    private void tbStep_F_LostFocus(object sender, RoutedEventArgs e)
    {
      Dispatcher.Invoke(new Action(() => {
                              hfCircleGauge_F.SetStepParam(double.MinValue);
                              proc.UpdateDataFrameworkElement(tbStep_F);
                              }));
    }

    private void winGen_HF_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      Console.WriteLine("winGen_HF_FocusableChanged");
    }

    /// <summary>
    /// Toggling the impulse option reapplies the same rule as leaving the duration box.
    /// </summary>
    private void on_RegimDlitImp(object sender, RoutedEventArgs e)
    {
      tbT_Imp_LostFocus(null, null);
    }

    /// <summary>
    /// Impulse mode is set only when t_IMP is checked and the output is running. In every other
    /// case, including when t_IMP is missing or its state is null, ReSetImpulseRegim runs.
    /// btnOnOffGeneratorOn calls this after setting boStart so that a checked option takes effect
    /// on start.
    /// </summary>
    private void tbT_Imp_LostFocus(object sender, RoutedEventArgs e)
    {
      if (t_IMP != null)
      {
        if (t_IMP.IsChecked != null)
        {
          if ((bool) t_IMP.IsChecked && boStart)
          {
            SetImpulseRegim(7, dT_Imp);
            return;
          }
        }
      }
      ReSetImpulseRegim();
    }
  }
}
