/*
 * Shows the state of two digital inputs and starts or stops their polling through mediator
 * messages. btnOn disables the two name boxes and sends E_START_GET_STATUS_50Hz with 200; btnOff
 * re-enables them and sends the stop command. Between the two, ReceiveMsg turns each E_STATUS
 * answer into the inD1 and inD2 check marks. Focus handlers keep isEdit current, and the window
 * position is kept in the WP_KONTAKT_IN setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using proc_func_const;
using DrvRetHF64;

namespace RetomHF64_HAND.pribors
{
  /// <summary>
  /// Interaction logic for Digital_IN.xaml
  /// </summary>
  public partial class Digital_IN : WindowPribor
  {
    public byte iCheckU, iCheckR, iCheckInfo;
    protected void InitComponent()
    {

    }

    /// <summary>
    /// The base-side references lbRetomHFConnect and tbOnOff are pointed at this window's controls,
    /// and the focus handlers are attached after the mediator is set.
    /// </summary>
    public Digital_IN(GroupMediator Mediator = null)
    {
      InitializeComponent();
      lbRetomHFConnect = lpRetomHFConnect;
      SetMediator(Mediator);
      InitComponent();

      this.tbOnOff = btnOnOff;

      this.LostKeyboardFocus += win_LostKeyboardFocus;
      this.GotFocus += win_GotFocus;
    }

    private void win_GotFocus(object sender, RoutedEventArgs e)
    {
      FocusChanged();
    }

    private void win_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      FocusChanged();
    }

    /// <summary>
    /// isEdit is 1 while either name box tbD1 or tbD2 has focus and 0 otherwise. Any exception
    /// while reading focus also gives 0.
    /// </summary>
    private void FocusChanged(object sender = null)
    {
      try
      {
        isEdit = (this.tbD1.IsFocused || this.tbD2.IsFocused) ? 1 : 0;
      }
      catch (Exception)
      {
        Console.WriteLine("NoIsFocused");
        isEdit = 0;
      }
    }

    public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
    {
      // The base handler runs first for every message; only E_DIG_ANS with E_STATUS is handled
      // here.
      base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
      switch (message)
      {
        case (long)MSG_PR.E_DIG_ANS:
          switch (command)
          {
            case (long)CMD_DIN.E_STATUS:
              {
            byte K1 = 0, K2 = 0;

                // A null parameter leaves the check marks untouched; a non-byte value is read as
                // 0, which clears both.
                if (oParam1 != null)
                {
                  TypeCode TypeCode = Type.GetTypeCode(oParam1.GetType());
                  byte bb = 0;

                  if (TypeCode == TypeCode.Byte)
                    bb = (byte)oParam1;

                  // Bit 1 drives inD1 and bit 2 drives inD2. Invoke runs the update on the
                  // window's thread, whichever thread delivers the message, and waits for it to
                  // finish.
                  K1 = (byte)proc.GetBit(bb, 1);
                  K2 = (byte)proc.GetBit(bb, 2);

                  Dispatcher.Invoke(new Action(() =>
                  {
                    inD1.IsChecked = (K1 == 1);
                    inD2.IsChecked = (K2 == 1);
                  }), new object[] { });
                }
              }
              break;
          }
          break;
      }

    }
    private void onCheck(object sender, RoutedEventArgs e)
    {
    }

    private void btnOn(object sender, RoutedEventArgs e)
    {
      tbD1.IsEnabled = tbD2.IsEnabled = false;
      boStart = true;

      // BeginInvoke only queues the info message, so the start command below goes out before it.
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "СТАРТ опроса цифр вх");
      }), new object[] { });
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_START_GET_STATUS_50Hz, 200u);
    }

    /// <summary>
    ///  выключение всего останы регистрации
    /// </summary>
    /// <returns></returns>
    public override bool btnOffPribor()
    {
      // Runs the same steps as the stop button and always reports success.
      btnOff(null, null);
      return true;
    }

    private void btnOff(object sender, RoutedEventArgs e)
    {
      tbD1.IsEnabled = tbD2.IsEnabled = true;
      boStart = false;
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_STOP_GET_STATUS_50Hz);

      // Invoke on the current dispatcher runs at once, so the info message follows the stop
      // command directly.
      Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "СТОП  опроса цифр вх");
      }), new object[] { });
    }

    private void btnOffK(object sender, RoutedEventArgs e)
    {
      SendMsg((int)MSG_PR.VCH64, (int)CMD_VCH64.E_CLOSE_PORT, (ushort)0);
    }

    public override System.Windows.Rect GetRect()
    {
      return Properties.Settings.Default.WP_KONTAKT_IN;
    }
    /// <summary>
    /// The position is stored only when left, top, width and height are all real numbers; any NaN
    /// keeps the previously saved setting.
    /// </summary>
    public override void SavePos()
    {
      // Если окно было закрыто, запишем его координаты
      if (!double.IsNaN(this.Left) && !double.IsNaN(this.Top))
        if (!double.IsNaN(this.Width) && !double.IsNaN(this.Height))
          Properties.Settings.Default.WP_KONTAKT_IN = GetPos();
    }

    private void tbD1_LostFocus(object sender, RoutedEventArgs e)
    {
      // An emptied name box gets its default label back when it loses focus.
      if (tbD1 != null && tbD1.Text == "")
        tbD1.Text = "D1";
    }

    private void tbD2_LostFocus(object sender, RoutedEventArgs e)
    {
      if (tbD2 != null && tbD2.Text == "")
        tbD2.Text = "D2";
    }
  }
}
