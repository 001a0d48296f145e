/*
 * Runs a timed voltage-ramp check, driven by messages, over each ticked row of a list view and
 * writes the voltages at which digital input D1 switches into that row's result parameters.
 * onStart starts a DoCheck worker thread that sends message 171/76 after every 10 s of continuous
 * boStartCheck. ReceiveMsg's 171/76 branch prompts the operator at the start of a row, then raises
 * or lowers Uout by Ustep. Its 180/35 branch stores the measured voltage in Uizm. Its 190/44
 * branch reads the inputs, confirms a D1 change against a stable reading, records the value and
 * reverses the ramp or moves to the next row. The UI thread and the message threads share the
 * volatile flags and the voltage fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Runtime;
using proc_func_const;

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Логика взаимодействия для check_19.xaml
    /// </summary>
    public partial class check_19 : CheckMain
    {
        /// <summary>
        /// Highest row index GoNextStep and onStart accept; a larger index found by SetNextStep
        /// ends the run like "no row found".
        /// </summary>
        private const byte iStepMax = 32;
        private double _Uizm;
        /// <summary>
        /// Measured voltage; the setter refreshes tbUizm, and double.MinValue marks "no reading"
        /// after construction, start, stop and the end of the run.
        /// </summary>
        public double Uizm
        {
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }

            get
            {
                return _Uizm;
            }
        }

        private double _Iizm;
        public double Iizm
        {
            set
            {
                _Iizm = value;
            }

            get
            {
                return _Iizm;
            }
        }

        /// <summary>
        /// Voltage sent to the source with message 70/34; double.MinValue while idle, 0 at the
        /// start of a row.
        /// </summary>
        private double _Uout;
        public double Uout
        {
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }

            get
            {
                return _Uout;
            }
        }

        /// <summary>
        /// Ramp limits: ReceiveMsg's 171/76 branch stops the run when the next Uout would leave
        /// [Umin, Umax]; rb_Click resets Umax.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_2_DC;
        private double Umax = Constants.MAX_U_GEN_2_DC;
        /// <summary>
        /// Ramp direction and size: +1 while rising towards D1 = 1, -1 after pickup while falling
        /// towards D1 = 0; onStart and the release branch reset it to 1.
        /// </summary>
        private double Ustep = 1;
        /// <summary>
        /// Uout a rising ramp starts from once the operator confirms the prompt, so the first step
        /// sent is dUmin + Ustep (50 + 1 = 51).
        /// </summary>
        private double dUmin = 50.0;
        private double dFtek;
        SolidColorBrush BG_Active_Step = Brushes.Red;
        SolidColorBrush BGlv = Brushes.AliceBlue;

        /// <summary>
        /// Input bits from the last 190/44 message, written on the caller's thread and read inside
        /// dispatcher lambdas.
        /// </summary>
        private volatile byte D1 = 0;
        private volatile byte D2 = 0;

        private bool _Start_Stop;

        /// <summary>
        /// True while a run is active; onStart flips it and every message branch checks it before
        /// acting.
        /// </summary>
        private volatile bool boStart_Stop = false;
        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;
        Thread ThreadCheck = null;
        /// <summary>
        /// Ends the DoCheck loop; set on stop, on ramp limits and on failed start.
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// Gates the 10 s timer in DoCheck: while false the worker keeps restarting its clock, so
        /// clearing and setting it postpones the next 171/76.
        /// </summary>
        private volatile bool boStartCheck = false;
        private DateTime startTime_;
        double Fкч;
        /// <summary>
        /// Reference reading for the stability test in the 190/44 branch; -1 means "take the next
        /// reading as reference".
        /// </summary>
        double Upred = -1;
        private volatile bool bMsecGo = false;
        /// <summary>
        /// Number of consecutive 190/44 messages with D1 in the target state and Uizm within ±5 %
        /// of Upred; 5 are needed before a switch is accepted.
        /// </summary>
        int iCount = 0;
        /// <summary>
        /// Set while the operator prompt is open so 171/76 messages arriving meanwhile return at
        /// once.
        /// </summary>
        bool boMess = false;
        /// <summary>
        /// Counts rms readings since Upred was last refreshed; Upred is refreshed every seventh
        /// reading.
        /// </summary>
        int iCountU = 0;
        int bySt = 0;
        /// <summary>
        /// Sets defaults before any data arrives: no readings, no step, and OK/Cancel enabled
        /// through SetEnableDisableButton.
        /// </summary>
        public check_19()
        {
            DataContext = this;
            _Param = new string[300];
            Uout = double.MinValue;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Refreshes the row bindings through BindConv whenever the list view generates item
            // containers.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);

            Uizm = Iizm = double.MinValue;
            Upred = -1;
            Uout = double.MinValue;
            bStep = -1;
            SetEnableDisableButton();
        }

        private void StatusChangedEventHandler(Object sender, EventArgs e)
        {
            if (lstw != null)
                if (lstw.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated ||
                    lstw.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
        }


        /// <summary>
        /// Registers with the mediator so ReceiveMsg gets messages, and starts in the stopped
        /// state.
        /// </summary>
        public check_19(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }      

        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// Dispatches device messages; UI work goes through Dispatcher.Invoke, so the calling
        /// thread waits for each UI step, including the modal prompt.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) return;

            // Type of the first payload, used by the rms branch to pick between a raw UInt64 sum
            // and a ready Double.
            TypeCode tc1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());


            switch (message)
            {
                #region Message
                case 171:
                    switch (command)
                    {
                        #region Command
                        // One ramp step, triggered by DoCheck after 10 s without a D1 switch;
                        // skipped while idle, before the first row or while the prompt is open.
                        case 76:
                            if (!IsVisible || !boStart_Stop || bStep < 0 || boMess)
                                break;

                            // Uout below half a step on a rising ramp means a row has just begun
                            // (Uout was set to 0 by onStart or after a release).
                            if (Ustep > 0 && Uout < Math.Abs(Ustep / 2))
                            {
                                // The measured voltage is still above five steps (5 V with Ustep
                                // 1), so the output is re-sent and this tick ends without
                                // prompting, waiting for it to fall.
                                if (Uizm > Math.Abs(5 * Ustep))
                                {
                                    boStartCheck = true;
                                    proc.ThreadSleep(100);
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        SendMsg(70, 34, Uout);
                                    }));
                                    return;
                                }

                                // Pauses the timer, sends 80/902, shows the modal prompt naming
                                // the row (bStep + 1), then sends 80/901 after OK.
                                boStartCheck = false;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg(80, 902);
                                }));
                                string stM = string.Format("Команда {0}. Подключитесь к соответствующему входу управления и нажмите кнопку 'Ок'", bStep + 1);
                                boMess = true;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBoxEx.Show(stM, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 2147483647u, false);
                                    SendMsg(80, 901);
                                }));
                                // After the prompt, resets the confirmation count, re-arms the
                                // timer and starts the ramp at dUmin.
                                boMess = false;
                                iCount = 0;
                                boStartCheck = true;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Uout = dUmin;
                                }));
                            }

                            // With Uout 50 and Ustep 1, Unext is 51; on a falling ramp from 60,
                            // Unext is 59.
                            double Unext = Uout + Ustep;
                            // On a falling ramp, stops the run once the next value would drop
                            // below 5 × Ustep (-5 for Ustep -1); onStart toggles the run off.
                            if (Ustep < 0 && Unext < 5 * Ustep)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    boStopCheck = true;
                                    if (boStart_Stop)
                                        onStart(null, null);
                                }));
                                break;
                            }

                            // Outside the generator limits: stops the run the same way instead of
                            // sending the value.
                            if (Unext > Umax || Unext < Umin)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    boStopCheck = true;
                                    if (boStart_Stop)
                                        onStart(null, null);
                                }));
                                break;
                            }

                            // Applies the step on the UI thread; boStartCheck is cleared around
                            // the send so DoCheck restarts its 10 s wait from this new value.
                            proc.ThreadSleep(300);
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Uout = Unext;
                                boStartCheck = false;
                                proc.ThreadSleep(50);
                                SendMsg(70, 34, Uout);
                                proc.ThreadSleep(50);
                                proc.ThreadSleep(50);
                                boStartCheck = true;
                            }));
                            break;

                        default:
                            break;
                        #endregion
                    }
                    break;
                case 180:
                    switch (command)
                    {
                        #region Command
                        // Measured voltage: a UInt64 is a sum of squares turned into RMS by
                        // dividing and taking the square root; since this branch runs only for
                        // message 180, the divisor is DIV_RMS_ADC2.
                        case 35://rms
                            if (IsVisible && boStart_Stop && bStep >= 0)
                            {
                                double _dU__ = double.MinValue;
                                if (oParam1 != null)
                                {
                                    if (tc1 == TypeCode.UInt64)
                                    {
                                        UInt64 rms = (UInt64)oParam1;
                                        _dU__ = Math.Sqrt(rms / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (tc1 == TypeCode.Double)
                                    {
                                        _dU__ = (Double)oParam1;
                                    }

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Keeps the previous Uizm as Upred when the counter passes
                                        // 5 or Upred is unset, so Upred lags the live value by up
                                        // to seven readings.
                                        if ((iCountU > 5) || Upred < 0)
                                        {
                                            Upred = Uizm;
                                            iCountU = 0;
                                        }
                                        else
                                            iCountU++;

                                        Uizm = _dU__;
                                    }));
                                }
                            }

                            break;

                        default:
                            break;
                        #endregion
                    }
                    break;
                case 190:
                    switch (command)
                    {
                        #region Command
                        case 44:// входы
                            if (oParam1 != null)
                            {
                                TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                                byte b = 0;
                                if (tc == TypeCode.Byte)
                                    b = (byte)oParam1;

                                // D1 and D2 come from bits 1 and 2 of the byte; a non-byte payload
                                // leaves both at 0.
                                D1 = (byte)(proc.GetBit(b, 1));
                                D2 = (byte)(proc.GetBit(b, 2));

                                // Mirrors the inputs to the checkboxes only while running; the
                                // state is checked again on the UI thread because the run may have
                                // stopped meanwhile.
                                if (boStart_Stop)
                                {
                                    Dispatcher.Invoke(new Action(
                                         () =>
                                         {
                                             if (boStart_Stop)
                                             {
                                                 inD1.IsChecked = D1 == 1;
                                                 inD2.IsChecked = D2 == 1;
                                             }
                                         }));
                                }

                                #region асинхрон
                                // Switch detection for the current row: pickup on a rising ramp
                                // when D1 becomes 1, release on a falling ramp when D1 becomes 0,
                                // both ignored while Uout is at most 5 × |Ustep|.
                                if (IsVisible && boStart_Stop && bStep >= 0)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                           {
                                               if ((Ustep > 0 && D1 == 1 && Uout > 5 * Math.Abs(Ustep)) ||
                                                  (Ustep < 0 && D1 == 0 && Uout > 5 * Math.Abs(Ustep)))
                                               {
                                                   // Confirmation phase: the timer stays paused and a
                                                   // message counts only if Uizm / Upred lies in [0.95,
                                                   // 1.05], e.g. 100.0 against 97.0 gives 1.03 and
                                                   // counts, 90 against 97 gives 0.93 and does not.
                                                   if (iCount < 5)
                                                   {
                                                       boStartCheck = false;
                                                       // proc.CheckZero with 1e-06 is applied to Upred
                                                       // before dividing.
                                                       double t = Uizm / (proc.CheckZero(Upred, 1e-06));
                                                       if (t > 1.05 || t < 0.95) return;
                                                       iCount++;
                                                       return;
                                                   }
                                                   else
                                                   {
                                                       // Switch accepted on the sixth matching message,
                                                       // after five counted ones.
                                                       iCount = 0;
                                                       // Release: stores Uizm in parameter 2 + 2 × bStep
                                                       // (shown as Col_2), drops Uout to 0 and moves on;
                                                       // GoNextStep may end the run, in which case nothing
                                                       // more is sent.
                                                       if (Ustep < 0)
                                                       {
                                                           Ustep = 1;
                                                           Uout = 0;
                                                           SetStr(bStep, Uizm.ToString(), 1);
                                                           UpdateLV();
                                                           GoNextStep();
                                                           if (!boStart_Stop) return;
                                                       }
                                                       else
                                                       {
                                                           // Pickup: stores Uizm in parameter 1 + 2 × bStep
                                                           // (shown as Col_3), then starts a falling ramp from
                                                           // 20 % above, e.g. pickup at 120 restarts at 144 and
                                                           // steps down 1 per tick.
                                                           CurrentHi.Visibility = System.Windows.Visibility.Hidden;
                                                           CurrentLo.Visibility = System.Windows.Visibility.Visible;
                                                           Upred = -1;
                                                           Ustep = -1;
                                                           Uout = Uout * 1.2;
                                                           SetStr(bStep, Uizm.ToString(), 0);
                                                           UpdateLV();
                                                       }
                                                       // Sends the new Uout and re-arms the 10 s timer for
                                                       // the next ramp step.
                                                       SendMsg(70, 34, Uout);
                                                       boStartCheck = true;
                                                       return;
                                                   }

                                               } // if  Uout> 5*Ustep  
                                               else
                                               {
                                                   // D1 not in the target state: the confirmation count
                                                   // restarts and the ramp continues.
                                                   boStartCheck = true;
                                                   iCount = 0;
                                                   return;
                                               }

                                           }));
                                }
                                #endregion асинхрон
                            } // if  (oParam1 != null)
                            break;
                        #endregion
                        default:
                            break;
                    }
                    break;
                default:
                    break;
                #endregion
            }
        }


        /// <summary>
        /// Signals DoCheck to leave its loop, waits up to 100 ms for it, then aborts it and drops
        /// the reference.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }


        /// <summary>
        /// Bound state of the start/stop button; setting it refreshes btnStartStop, while onStart
        /// writes the backing field directly.
        /// </summary>
        public bool Start_Stop
        {
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }

            get
            {
                return _Start_Stop;
            }
        }


        /// <summary>
        /// Worker loop run on ThreadCheck: it measures how long boStartCheck has stayed true and
        /// sends 171/76 on the UI thread after each 10 s, restarting the clock after each send.
        /// </summary>
        public void DoCheck()
        {
            double Wait = 10;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                // While paused, polls every 20 ms and keeps moving startTime_ forward, so time
                // spent paused never counts towards the 10 s.
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20);
                    startTime_ = DateTime.Now;
                    continue;
                }
                TimeSpan ts = DateTime.Now - startTime_;
                if ((ts.TotalMilliseconds / 1000.0) > Wait)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                    if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40);
                        continue;
                    }

                    // The send and the clock restart happen on the UI thread, and SendMsg 10001/1
                    // logs that the wait ran out for row bStep + 1.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;
                        SendMsg(171, 76, null);
                        ui32_MultSendGet++;

                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                        SendMsg(10001, 1, string.Format("время ожидания прошло переход на след.шаг проверка ПА{0}", bStep + 1));
                    }));
                }
            }
        }

        /// <summary>
        /// Advances to the next ticked row after a release; with none left it toggles the run off
        /// through onStart and clears the selection and readings.
        /// </summary>
        private void GoNextStep()
        {
            bStep = SetNextStep(bStep);
            if (bStep < 0 || bStep > iStepMax)
            {
                onStart(null,null);

                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                Uizm = double.MinValue;
                return;
            }
            // A new row always starts rising, so the "high" marker is shown and the stability
            // reference is reset.
            CurrentLo.Visibility = System.Windows.Visibility.Hidden;
            CurrentHi.Visibility = System.Windows.Visibility.Visible;
            Uizm = 0;
            Upred = -1;

            proc.ThreadSleep(20);
        }

        /// <summary>
        /// Returns the first row after index whose item is a ListParamProverka_Check_19 with cbC
        /// set, or -1; it also sets bStep and the selection and scrolls to it.
        /// </summary>
        private int SetNextStep(int index)
        {
            int iIndex = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListParamProverka_Check_19 lpp = lstw.Items[i] as ListParamProverka_Check_19;
                    if (iIndex < 0 && i > index && lpp != null && lpp.cbC)
                    {
                        iIndex = i;
                    }
                }
                bStep = iIndex;
                lstw.SelectedIndex = iIndex;
                lstw.ScrollIntoView(lstw.SelectedItem);            
            }
            return iIndex;
        }

        /// <summary>
        /// Toggles the run; the button state, the OK/Cancel and list enabling all follow
        /// boStart_Stop, and the same handler is re-entered to stop.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            Ustep = 1;
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            ReverseCheck.IsEnabled = !boStart_Stop;
            gb_Уровень.IsEnabled = !boStart_Stop;
            iCount = 0;
            boMess = false;
            bMsecGo = false;
            if (boStart_Stop)
            {
                // Refuses to start when no row is ticked: shows a message and toggles back with
                // sender = this, which makes the stop branch skip StopOut2.
                bStep = SetNextStep(-1);
                if (bStep < 0 || bStep > iStepMax)
                {
                    MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    onStart(this, null);

                    lstw.SelectedIndex = -1;
                    return;
                }

                // The selection and step are cleared again before the thread starts; the first row
                // is chosen only after the device setup below.
                SetParamRetom(null);

                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = false;
                // Busy-waits up to 5 s for the worker to report IsAlive; on timeout it shows a
                // warning and continues to the failure branch.
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                double Wait = 5; // Ждём 5 cек 
                DateTime startTime = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan ts = DateTime.Now - startTime;
                    if ((ts.TotalMilliseconds / 1000) > Wait)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\n" +
                                        "Работоспособность программы не гарантируется",
                                         "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // Device setup order: mark ticked rows "не изм.", clear readings, enable input
                    // auto-send, send 90/42, StartIn2(1 << 1), send 80/901, wait 500 ms, then
                    // output 0 V with StartOut2.
                    ClearLV();
                    boStartCheck = false;
                    Uizm = double.MinValue;
                    Upred = -1;
                    Digital_IN_AutoSendDataToComputer(true);
                    SendMsg(90, 42, 100u);
                    StartIn2(1 << 1);

                    SendMsg(80, 901);
                    proc.ThreadSleep(500);
                    Uout = 0;
                    StartOut2();
                    grCurrentStep.Visibility = System.Windows.Visibility.Visible;

                    // First ticked row becomes the current step; since Uout is 0, the first 171/76
                    // tick will prompt the operator for it.
                    bStep = SetNextStep(-1);
                    if (bStep >= 0)
                    {
                        CurrentLo.Visibility = System.Windows.Visibility.Hidden;
                        CurrentHi.Visibility = System.Windows.Visibility.Visible;
                    }


                    SetEnableDisableButton();
                    SendMsg(70, 34, Uout);
                    boStartCheck = true;
                }
                else
                {
                    // Start failed: the state is reset and the toggle-back is queued on the
                    // dispatcher so it runs after this handler returns.
                    grCurrentStep.Visibility = System.Windows.Visibility.Hidden;
                    Uout = double.MinValue;
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "проверка не запустилась");
                    }));
                    RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);
                        bStep = -1;
                        lstw.SelectedIndex = -1;
                    }));
                }
            }
            else
            {
                // Stop: sends 0 V with 70/34, stops the worker, disables input auto-send and
                // StopIn2, and leaves every field in its idle value.
                Ustep = 1;
                boStopCheck = true;
                bStep = -1;
                SendMsg(70, 34, 0.0);
                Uout = double.MinValue;
                bMsecGo = false;
                lstw.SelectedIndex = -1;
                bStep = -1;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                // StopOut2 is skipped when the stop comes from the "no rows ticked" path, where
                // StartOut2 was never called.
                if (!object.Equals(sender, this))
                    StopOut2();

                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Uizm = double.MinValue;
                Upred = -1;
                UpdateListView();
                Uout = double.MinValue;
            }
        }

        /// <summary>
        /// Loads results into the grid: fills the row collection and copies each row's two
        /// parameters into its columns, then selects the level radio button from Param33.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (lstw == null) return;

            Fкч = Fн + 3060;
            ANKA_AVPA_PRD_Param_Check_19_R des = (ANKA_AVPA_PRD_Param_Check_19_R)lstw.DataContext;
            if (des != null)
            {
                // Adds rows from CommandFreq to the list's data source through AddElements, with
                // 14 passed as its second argument.
                des.AddElements(CommandFreq, 14);
                var des_query = from pp in des
                                where pp != null
                                select pp;
                foreach (ListParamProverka_Check_19 pp in des_query)
                {
                    // Row with bNum n reads parameters 2n - 1 (Col_3) and 2n (Col_2); e.g. bNum 3
                    // uses 5 and 6, so parameter 0 is never used.
                    pp.Col_3 = GetParam((uint)(1 + (pp.bNum - 1) * 2));
                    pp.Col_2 = GetParam((uint)(2 + (pp.bNum - 1) * 2));
                }
            }

            rb_Set();
        }

        /// <summary>
        /// Reloads both result columns from the parameters and refreshes the realized row TextBoxes
        /// so recorded values appear during the run.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                ANKA_AVPA_PRD_Param_Check_19_R des = (ANKA_AVPA_PRD_Param_Check_19_R)lstw.DataContext;
                if (des != null)
                {
                    var des_query = from pp in des
                                    where pp != null
                                    select pp;
                    foreach (ListParamProverka_Check_19 pp in des_query)
                    {
                        pp.Col_3 = GetParam((uint)(1 + (pp.bNum - 1) * 2));
                        pp.Col_2 = GetParam((uint)(2 + (pp.bNum - 1) * 2));
                    }
                }

                UpdateListView();
            }
        }


        /// <summary>
        /// Writes "не изм." into both parameters of every ticked row, addressing rows by position
        /// i, then reloads the grid.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null) return;

            ANKA_AVPA_PRD_Param_Check_19_R des = (ANKA_AVPA_PRD_Param_Check_19_R)lstw.DataContext;
            if (des == null) return;

            for (int i = 0; i < des.Count; i++)
            {
                ListParamProverka_Check_19 ff = des[i];
                if (ff != null)
                {
                    if (ff.cbC)
                        SetStr(i, "не изм.");
                }
            }
            UpdateLV();
        }

        /// <summary>
        /// twoindex -1 writes both parameters of the row, 0 only the odd one (Col_3), 1 only the
        /// even one (Col_2); e.g. index 2 maps to 5 and 6.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 2), str);//строка 0 не используется
                SetParam((uint)(2 + index * 2), str);//строка 0 не используется
            }
            else
                switch (twoindex)
                {
                    case 0:
                        SetParam((uint)(1 + index * 2), str);//строка 0 не используется
                        break;
                    case 1:
                        SetParam((uint)(2 + index * 2), str);//строка 0 не используется
                        break;
                }
        }

        /// <summary>
        /// Copies any edits in the grid back into the parameters, using the same bNum mapping as
        /// SetParam, before returning the base result.
        /// </summary>
        public override ANKA_AVPA_PRD_Param_and_Result GetParam()
        {
            if (lstw != null)
            {
                ANKA_AVPA_PRD_Param_Check_19_R des = (ANKA_AVPA_PRD_Param_Check_19_R)lstw.DataContext;
                if (des != null)
                {
                    var des_query = from pp in des
                                    where pp != null
                                    select pp;
                    foreach (ListParamProverka_Check_19 pp in des_query)
                    {
                        SetParam((uint)(1 + (pp.bNum - 1) * 2), pp.Col_3);
                        SetParam((uint)(2 + (pp.bNum - 1) * 2), pp.Col_2);
                    }
                }
            }
            return base.GetParam();
        }


        /// <summary>
        /// Depth-first search of the visual tree using a stack; children are pushed in order, so
        /// later children are visited first, and bSkip earlier matches are passed over.
        /// </summary>
        private FrameworkElement FindByName(String name, FrameworkElement root, byte bSkip = 0)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                        return current;
                    else
                        bSkip--;
                }


                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }


        /// <summary>
        /// Same stack-based search as FindByName without skipping; returns the first match in visit
        /// order or null.
        /// </summary>
        private FrameworkElement FindByName_(String name, FrameworkElement root)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Paints matching TextBoxes: the first _bStep_ matches become transparent, every later
        /// match turns light green, and the last green one is returned.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(String name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement fr = null;
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            fr = current;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return fr;
        }

        private void BindConv()
        {
        }

        /// <summary>
        /// Replaces the TextBox Text binding with a copy that carries a new ConverterParameter;
        /// only the listed properties carry over, and unbound or null boxes are left alone.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;
            Binding bind = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (bind == null) return;
            Binding newBind = new Binding
            {
                Path = bind.Path,
                Converter = bind.Converter,
                ConverterParameter = convParam,
                ElementName = bind.ElementName,
                Mode = bind.Mode,
                UpdateSourceTrigger = bind.UpdateSourceTrigger,
                FallbackValue = bind.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, newBind);
        }

        /// <summary>
        /// Refreshes the three "tb" TextBoxes of each generated row container; rows without a
        /// container (not yet generated) are skipped.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = (lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);
                    if (lvi != null)
                    {
                        TextBox t3 = FindByName("tb", lvi, 2) as TextBox;
                        if (t3 != null) proc.UpdateDataFrameworkElement(t3);
                        TextBox t2 = FindByName("tb", lvi, 1) as TextBox;
                        if (t2 != null) proc.UpdateDataFrameworkElement(t2);
                        TextBox t1 = FindByName("tb", lvi, 0) as TextBox;
                        if (t1 != null) proc.UpdateDataFrameworkElement(t1);
                    }
                }
            }
        }

        /// <summary>
        /// OK and Cancel are enabled only when no step is selected and no run is active.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool boOk = true;
            bool BoCancel = true;
            if (bStep >= 0 || boStart_Stop)
            {
                boOk = false;
                BoCancel = false;
            }
            btnOk.IsEnabled = boOk;
            btnCancel.IsEnabled = BoCancel;
        }

        #region Работа с сообщениями

        /// <summary>
        /// Moves bStep between 0 and 3 one at a time and refreshes the buttons.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (bStep > 0)
            {
                bStep--;
            }
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            if (bStep < 3)
            {
                bStep++;
            }
            SetEnableDisableButton();
        }

        /// <summary>
        /// Computes a power and its dB value from Uizm, e.g. Uizm 15 gives dP = 225 / 75 = 3 and
        /// dPdb = 10 × log10(3000) ≈ 34.8, and stores them for steps 1 to 3.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double dP = double.MinValue;
            double dPdb = double.MinValue;

            dP = Uizm * Uizm / 75;
            dPdb = 10 * Math.Log10(proc.CheckZero(dP, 1e-06) * 1000);

            // Step 0 returns before UpdateLV; other values outside 1 to 3 store nothing but still
            // reload the grid.
            switch (bStep)
            {
                case 0:
                    return;

                case 1:
                    Param1 = Param4 = Uizm.ToString();
                    Param5 = dP.ToString();
                    Param6 = dPdb.ToString();
                    break;

                case 2:
                    Param7 = Param10 = Uizm.ToString();
                    Param11 = dP.ToString();
                    Param12 = dPdb.ToString();
                    break;

                case 3:
                    Param13 = Param16 = Uizm.ToString();
                    Param17 = dP.ToString();
                    Param18 = dPdb.ToString();
                    break;

                default:
                    break;
            }
            UpdateLV();
        }

        #endregion
        /// <summary>
        /// Index of the current row in lstw; -1 when no row is being checked.
        /// </summary>
        public int bStep { set; get; }

        /// <summary>
        /// Any level radio button resets Umax and the ramp start dUmin to the same values.
        /// </summary>
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            Umax = Constants.MAX_U_GEN_2_DC;
            dUmin = 50;
        }

        /// <summary>
        /// Selects the radio button from Param33: "220" is tested first, then "110", then "24";
        /// null or no match selects rb0, and select never reaches 3 here, so rb3 ends unchecked.
        /// </summary>
        private void rb_Set()
        {
            bool bt0 = false;
            bool bt1 = false;
            bool bt2 = false;
            bool bt3 = false;

            int select = 0;

            if (Param33 != null)
                if (Param33.IndexOf("220") != -1) select = 0;
                else if (Param33.IndexOf("110") != -1) select = 1;
                else if (Param33.IndexOf("24") != -1) select = 2;

            switch (select)
            {
                case 0:
                    bt0 = true;
                    break;
                case 1:
                    bt1 = true;
                    break;
                case 2:
                    bt2 = true;
                    break;
                case 3:
                    bt3 = true;
                    break;
                default:
                    bt0 = true;
                    break;
            }
            rb0.IsChecked = bt0;
            rb1.IsChecked = bt1;
            rb2.IsChecked = bt2;
            rb3.IsChecked = bt3;
            rb_Click(null, null);
        }

        private void win_Check_19_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }



        /// <summary>
        /// Inverts cbC on every row, so ticked rows become unticked and the reverse, then refreshes
        /// the realized checkboxes and the list background.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = (lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);
                    ListParamProverka_Check_19 lpp = lstw.Items[i] as ListParamProverka_Check_19;
                    if (lpp != null)
                        lpp.cbC = !lpp.cbC;
                    if (lvi != null)
                    {
                        CheckBox tb = FindByName("cb", lvi, 0) as CheckBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }

        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
