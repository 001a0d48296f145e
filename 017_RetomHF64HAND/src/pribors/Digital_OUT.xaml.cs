/*
 * Drives two digital outputs, K1 and K2, and runs a background exchange cycle with the device.
 * Toggling an output usually sends a two-bit mask at once. In impulse mode (cbControlK1 checked,
 * dTimp at most 1 s, K1 as sender), the code first waits for the driver to report readiness, then
 * sends the pulse count, the two times in milliseconds and the mask. btnOn starts DoCicle on a
 * worker thread that keeps sending device requests through the UI dispatcher until btnOff stops
 * it. ReceiveMsg echoes output states onto the toggles in impulse mode and logs input bytes as
 * info messages.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using proc_func_const;
using DrvRetHF64;

namespace RetomHF64_HAND.pribors
{
  /// <summary>
  /// Interaction logic for Digital_OUT.xaml
  /// </summary>
  public partial class Digital_OUT : WindowPribor
  {
    #region Set_Get
    private double _dCount;
    /// <summary>
    /// Each setter stores the value and refreshes its text box through UpdateDataFrameworkElement.
    /// dCount is sent as E_OUT1_NUMBER after truncation to uint.
    /// </summary>
    public double dCount
    {
      get { return _dCount; }
      set { _dCount = value; UpdateDataFrameworkElement(tbCount); }
    }

    private double _dTp;
    public double dTp
    {
      get { return _dTp; }
      set { _dTp = value; UpdateDataFrameworkElement(tbTp); }
    }

    /// <summary>
    /// Seconds, sent as E_OUT1_TIMP in milliseconds. A value above 1 also makes btnOnOff_K and the
    /// status echo use the plain path.
    /// </summary>
    private double _dTimp;
    public double dTimp
    {
      get { return _dTimp; }
      set { _dTimp = value; UpdateDataFrameworkElement(tbTimp); }
    }

    #endregion

    public byte iCheckU, iCheckR, iCheckInfo;

    /// <summary>
    /// These cycle flags are shared with the DoCicle worker. boStop_Cicle ends its loop,
    /// boStart_Cicle lets it send instead of idling, and boStart_Stop_Cicle gates the E_PTH_MAP
    /// request.
    /// </summary>
    private bool boStart_Stop_Cicle, boStop_Cicle, boStart_Cicle;
    private System.Threading.Thread ThreadCicle;
    /// <summary>
    /// Counts DoCicle passes; it drives the periodic collection and is wrapped near the top of its
    /// range.
    /// </summary>
    private long lCountDataEth_Packet;
    private int iCountEthErr;

    /// <summary>
    /// Starts true, so the first impulse-mode toggle is acted upon.
    /// </summary>
    bool boNextChangeSost = true;

    protected void InitComponent()
    {
    }

    public Digital_OUT(GroupMediator Mediator = null)
    {
      // The defaults are one pulse and 0.1 s for both times, which become 100 ms when sent.
      dTimp = dTp = 0.1; dCount = 1;
      InitializeComponent();
      lbRetomHFConnect = lpRetomHFConnect;
      SetMediator(Mediator);
      InitComponent();
    }

    public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
    {
      base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
      switch (message)
      {
        case (long)MSG_PR.E_DIG_ANS:
          switch (command)
          {
            case (long)CMD_DIN.E_ADD_STATUS:
              {
                // установка в окно состояния выходов 
                Dispatcher.Invoke(new Action(() =>
                {
                  // State is echoed only in impulse mode with dTimp no more than 1 s, matching the
                  // guard of the pulse path in btnOnOff_K.
                  if (!cbControlK1.IsChecked.HasValue || !cbControlK1.IsChecked.Value || dTimp > 1)
                    return;

                byte K1 = 0, K2 = 0;

                // A null parameter leaves the toggles unchanged; a non-byte value reads as 0 and
                // turns both off. K1 follows bit 1 and K2 bit 2.
                if (oParam1 != null)
                {
                  TypeCode TypeCode = Type.GetTypeCode(oParam1.GetType());
                  byte bb = 0;

                  if (TypeCode == TypeCode.Byte)
                    bb = (byte)oParam1;

                  K1 = (byte)proc.GetBit(bb, 1);
                  K2 = (byte)proc.GetBit(bb, 2);

                  // Setting IsChecked below fires btnOnOff_K when K1 changes; clearing this flag
                  // then makes that handler swallow one event so echoing device state does not
                  // start a new pulse train.
                  boNextChangeSost = btnOnOff_K1.IsChecked == (K1 == 1);
                  btnOnOff_K1.IsChecked = (K1 == 1);
                  btnOnOff_K2.IsChecked = (K2 == 1);
                }
              }), new object[] { });

              break;

            }
          }
          break;

        case (long)MSG_PR.E_INPUT:
          switch (command)
          {
            case (long)CMD_INPUT.GET_INPUT:
              {
                byte i1 = 0, i2 = 0, i3 = 0;

                // Each of the three parameters counts only if it is a byte; null or any other type
                // is logged as 0.
                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                  i1 = (byte)oParam1;
                if (oParam2 != null && Type.GetTypeCode(oParam2.GetType()) == TypeCode.Byte)
                  i2 = (byte)oParam2;
                if (oParam3 != null && Type.GetTypeCode(oParam3.GetType()) == TypeCode.Byte)
                  i3 = (byte)oParam3;

                string str = string.Format("Цифр входы {0} {1} {2}", i1, i2, i3);
                System.Console.WriteLine(str);
                string st1 = str;

                // The text goes to the console at once and to the info log whenever the dispatcher
                // runs the queued action.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                  SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, st1);
                }), new object[] { });
              }
              break;
          }
          break;
      }

    }
    private void onCheck(object sender, RoutedEventArgs e)
    {
    }

    private void onClickGetData_U(object sender, RoutedEventArgs e)
    {
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "Изм 1 запрос на данные");
      }), new object[] { });
    }

    private void onClickGetData_Send(object sender, RoutedEventArgs e)
    {
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "Изм 1 Готовим тестовую посылку");
      }), new object[] { });

      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "Изм 1 Готова тестовая посылка");
      }), new object[] { });
    }

    private void btnOn(object sender, RoutedEventArgs e)
    {
      boStart = true;
      Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "СТАРТ цифр вх/вых");
      }), new object[] { });

      boStart_Stop_Cicle = true;

      if (boStart_Stop_Cicle)
      {
        boStart_Cicle = boStop_Cicle = false;
        // The cycle flags are cleared before the thread starts, so DoCicle idles until the checks
        // below set boStart_Cicle.
        ThreadCicle = new System.Threading.Thread(DoCicle);
        ThreadCicle.Start();

        System.Console.WriteLine("CDrvRetom: Starting worker thread send data on port SD_Work.Port...");

        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
        {
          SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "СТАРТ цикл опроса");
        }), new object[] { });

        double trez = 5;
        DateTime dz = DateTime.Now;
        // Busy-waits up to trez = 5 s for the thread to come alive. For example, at 5.2 s elapsed
        // the test 5.2 > 5 holds, a warning box is shown and trez becomes -1 to mark failure.
        while (!ThreadCicle.IsAlive)
        {
          if ((DateTime.Now - dz).TotalMilliseconds / 1000.0 > trez)
          {
            MessageBox.Show("Поток Circle не запустился", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
            trez = -1;
            break;
          }
          Console.WriteLine("CDrvRetom: Ждём запуска worker thread listen port SD_Work.Port...");
        }

        if (trez < 0)
        {
          SendMsg((int)MSG_PR.VCH64, (int)CMD_VCH64.E_CLOSE_PORT, (ushort)0);
        }

        // On success DoCicle starts sending. On failure boStop_Cicle is set, so the worker exits
        // at its first loop test if it ever runs.
        boStart_Cicle = trez > 0 ? true : false;
        boStop_Cicle = trez < 0 ? true : false;
      }
    }

    /// <summary>
    ///  выключение всего останы регистрации
    /// </summary>
    /// <returns></returns>
    public override bool btnOffPribor()
    {
      btnOff(null, null);
      return true;
    }

    private void btnOff(object sender, RoutedEventArgs e)
    {
      // Only a checked toggle is set false, so an output that is already off raises no change.
      if (btnOnOff_K1.IsChecked.Value)
        btnOnOff_K1.IsChecked = false;
      if (btnOnOff_K2.IsChecked.Value)
        btnOnOff_K2.IsChecked = false;

      boStart = false;
      boStart_Stop_Cicle = false;
      // boStop_Cicle ends the DoCicle loop, and the cleared boStart_Stop_Cicle keeps a pending
      // E_PTH_MAP request from being sent.
      boStop_Cicle = true;
      boStart_Cicle = false;

      Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
      {
        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, "СТОП цикл опроса");
      }), new object[] { });

      // The worker gets up to 1 s to finish before Abort. The reference is then dropped, so the
      // next btnOn creates a fresh thread.
      if (ThreadCicle != null)
      {
        ThreadCicle.Join(1000);
        ThreadCicle.Abort();
        ThreadCicle = null;
      }
      // The second collection also reclaims objects whose finalizers ran during
      // WaitForPendingFinalizers.
      System.GC.Collect();
      System.GC.WaitForPendingFinalizers();
      System.GC.Collect();
    }

    /// <summary>
    /// Idles in 10 ms sleeps until boStart_Cicle is set. Each pass then waits tmax = 0.5 s, sends
    /// E_IN_OUT, waits 100 ms and sends E_PTH_MAP, about 600 ms plus dispatch time in all. Both
    /// sends go through Dispatcher.Invoke, so they run on the UI thread and the worker blocks on
    /// each.
    /// </summary>
    private void DoCicle()
    {
      double tmax = 0.500;
      while (!boStop_Cicle)
      {
        if (!boStart_Cicle)
          proc.ThreadSleep(10, 50);
        else
        {
          ++lCountDataEth_Packet;
          proc.ThreadSleep((int)(tmax * 1000), 50);
          Dispatcher.Invoke(new Action(() =>
          {
            SendMsg((int)MSG_PR.VCH64, (int)CMD_VCH64.E_IN_OUT, null);
          }), new object[] { });

          // Every 100th pass, about once a minute at 0.6 s per pass, a collection runs on the UI
          // thread. The counter jumps to Int64.MinValue before it can overflow.
          if (lCountDataEth_Packet % 100 == 0)
          {
            if (lCountDataEth_Packet > (Int64.MaxValue - 1000))
              lCountDataEth_Packet = Int64.MinValue;

            Dispatcher.Invoke(new Action(() =>
            {
              System.GC.Collect();
            }), new object[] { });
          }

          proc.ThreadSleep(100, 50);
          Dispatcher.Invoke(new Action(() =>
          {
            // The flag is read on the UI thread, so a btnOff that ran during the 100 ms sleep
            // suppresses this request.
            if (boStart_Stop_Cicle)
              SendMsg((int)MSG_PR.VCH64, (int)CMD_VCH64.E_PTH_MAP, null);
          }), new object[] { });
        }
      }
      // This empty Invoke returns only once the UI thread has run it.
      Dispatcher.Invoke(new Action(
        () =>
        {
        }), new object[] { });
    }

    #region Kn
    /// <summary>
    /// Builds a mask with proc.SetBit, bit 1 for K1 and bit 2 for K2, and sets boStart when either
    /// output is on.
    /// </summary>
    private void btnOnOff_K(object sender, RoutedEventArgs e)
    {
      byte ADD_K1_K2_OUT = 0;

      ToggleButton t2 = null;
      if (sender != null)
        t2 = (ToggleButton)sender;

      // The plain path applies when impulse mode is off, dTimp is over 1 s, or the sender is not
      // the K1 toggle. The mask goes out at once as E_SET_OUT1OUT2; for example, with impulse mode
      // off, K1 on and K2 off, only bit 1 is set.
      if (!cbControlK1.IsChecked.HasValue || !cbControlK1.IsChecked.Value || dTimp > 1 || (t2 != btnOnOff_K1))
      {
        if (btnOnOff_K1.IsChecked != null && btnOnOff_K1.IsChecked.Value)
          ADD_K1_K2_OUT = (byte)proc.SetBit(ADD_K1_K2_OUT, 1);

        if (btnOnOff_K2.IsChecked != null && btnOnOff_K2.IsChecked.Value)
          ADD_K1_K2_OUT = (byte)proc.SetBit(ADD_K1_K2_OUT, 2);

        boStart = (ADD_K1_K2_OUT > 0);

        SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_SET_OUT1OUT2, ADD_K1_K2_OUT);

        return;
      }

      // One event is skipped after ReceiveMsg cleared the flag, and the flag is reset so the
      // following toggle acts.
      if (!boNextChangeSost)
      {
        boNextChangeSost = true;
        return;
      }

      if (btnOnOff_K1.IsChecked != null && btnOnOff_K1.IsChecked.Value)
        ADD_K1_K2_OUT = (byte)proc.SetBit(ADD_K1_K2_OUT, 1);

      if (btnOnOff_K2.IsChecked != null && btnOnOff_K2.IsChecked.Value)
        ADD_K1_K2_OUT = (byte)proc.SetBit(ADD_K1_K2_OUT, 2);

      boStart = (ADD_K1_K2_OUT > 0);

      SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, string.Format("принудительно связь с Ретом ВЧ64 {0}", DateTime.Now), 2);
      DateTime dt1 = DateTime.Now, dt2 = DateTime.Now;
      bool bNonReady = true;
       ((CDrvRetom)drv).CheckRetomNow = true;
      TimeSpan tp = (DateTime.Now - dt1);
      // The wait ends on RetomReady, or once CheckRetomNow has been false for more than 5 s since
      // last seen true, or after 7.5 s in total with a log line. It runs on the calling thread in
      // 20 ms steps and logs each step.
      while (bNonReady)
      {
        if (((CDrvRetom)drv).CheckRetomNow)
          dt1 = DateTime.Now;

        tp = (DateTime.Now - dt1);
        if ((tp.TotalSeconds > 5) && !((CDrvRetom)drv).CheckRetomNow || ((CDrvRetom)drv).RetomReady)
          break;
        var tt = (DateTime.Now - dt2);
        if (tt.TotalSeconds > 7.5)
        {
          SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, string.Format("принудительно связь с Ретом ВЧ64 {0} false {1} {2} {3}", DateTime.Now,
            tt.TotalSeconds, ((CDrvRetom)drv).CheckRetomNow, ((CDrvRetom)drv).RetomReady), 2);
          break;
        }
        proc.ThreadSleep(20, 50);

        SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, string.Format("check принудительно связь с Ретом ВЧ64 {0} false {1} {2} {3}", DateTime.Now,
                   tt.TotalSeconds, ((CDrvRetom)drv).CheckRetomNow, ((CDrvRetom)drv).RetomReady), 2);
      }

      SendMsg((int)MSG_PR.ERR, (int)ERR.E_INFO, string.Format("имп режим DIGITAL_OUT импульсов {1}, Ти {2} мс, Tп {3} мс {4} {0}", DateTime.Now,
                   dCount, dTimp * 1000, dTp * 1000, tp.TotalMilliseconds), 2);
      // Times are sent in milliseconds and cast to uint, which drops any fraction. With dCount 1,
      // dTimp 0.1 and dTp 0.1, the values 1, 100 and 100 are sent.
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_OUT1_NUMBER, (uint)dCount);
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_OUT1_TIMP, (uint)(dTimp * 1000));
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_OUT1_TP, (uint)(dTp * 1000));

      // устанавливаем 
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_OUT1OUT2, ADD_K1_K2_OUT);
    }

    private void btnOffK(object sender, RoutedEventArgs e)
    {
      SendMsg((int)MSG_PR.VCH64, (int)CMD_VCH64.E_CLOSE_PORT, (ushort)0);
    }
    #endregion

    public override System.Windows.Rect GetRect()
    {
      return Properties.Settings.Default.WP_KONTAKT_OUT;
    }
    /// <summary>
    /// The position is saved only when left, top, width and height are all real numbers; any NaN
    /// keeps the previous setting.
    /// </summary>
    public override void SavePos()
    {
      // Если окно было закрыто, запишем его координаты
      if (!double.IsNaN(this.Left) && !double.IsNaN(this.Top))
        if (!double.IsNaN(this.Width) && !double.IsNaN(this.Height))
          Properties.Settings.Default.WP_KONTAKT_OUT = GetPos();
    }

    /// <summary>
    /// Entering impulse mode shows rec_ImpReg. K1 is switched off while dTimp is held at 20000, so
    /// btnOnOff_K, if raised by the change, takes its plain path instead of starting pulses. The
    /// real dTimp is restored afterwards.
    /// </summary>
    private void cbControlK1_Checked(object sender, RoutedEventArgs e)
    {
      rec_ImpReg.Visibility = Visibility.Visible;

      double dTimpx = dTimp;
      dTimp = 20000;
      btnOnOff_K1.IsChecked = false;
      dTimp = dTimpx;

      // The three mode commands carry the current toggle states, with K1 now off.
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_K12_AUTO, btnOnOff_K1.IsChecked.HasValue && btnOnOff_K1.IsChecked.Value);
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_K3_ONOFF, btnOnOff_K2.IsChecked.HasValue && btnOnOff_K2.IsChecked.Value);
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_INV_OUT1_OUT2, btnOnOff_K1.IsChecked.HasValue && btnOnOff_K1.IsChecked.Value);
    }

    private void cbControlK1_Unchecked(object sender, RoutedEventArgs e)
    {
      // Leaving impulse mode hides rec_ImpReg and sends true for all three mode commands.
      rec_ImpReg.Visibility = Visibility.Hidden;

      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_K12_AUTO, true);
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_K3_ONOFF, true);
      SendMsg((int)MSG_PR.E_DIG_INP, (int)CMD_DIN.E_INV_OUT1_OUT2, true);
    }
  }
}
