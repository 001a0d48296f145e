/*
 * Finds, by stepping a generator output level, the measured voltages at which the digital input D1
 * flips away from its starting state and then flips back. onStart toggles a run. On start it
 * records D1's starting state from the inD1 checkbox and starts the DoCheck worker and the
 * instrument channels; on stop it halts them and reports an out-of-range output. ReceiveMsg and
 * DoCheck take turns through the volatile flags boReadySend_Gen and boReadyRead_Ampl, and
 * startTime_ paces a timeout resend. The two switching voltages end up as text in Param2 and
 * Param3.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Threading;
using proc_func_const;
using System.Threading;
using System.Media;
using DrvRetHF64;

namespace R64_PVZU_E
{
    /// <summary>
    /// Interaction logic for check_09_пуск.xaml
    /// </summary>
    public partial class check_09_пуск
    {
        /// <summary>
        /// Bounds for the output level Uout. DoCheck stops the run as soon as Uout leaves [Umin,
        /// Umax], and the stop branch of onStart reports which bound was crossed.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_2_DC;
        private double Umax = 15;
        /// <summary>
        /// Increment added to Uout. Each search stage in ReceiveMsg overwrites it: +0.5 in stage 1,
        /// -0.1 in stage 2, +0.1 in stage 3 and -0.1 in stage 4.
        /// </summary>
        private double Ustep = 1;
        /// <summary>
        /// Stage number at which DoCheck ends the run. Stage 5 is reached only after both switching
        /// voltages have been stored.
        /// </summary>
        private const byte iStepMax = 5;
        //
        int iCountIzm = 2; // кол.изм на каждом шагу частоты
        //
        private const int MSG_ASDU35 = 180;
        private const int CMD_ASDU35 = 35;
        private const int MSG_ASDU5 = 190;
        private const int CMD_ASDU5 = 44;
        //
        public double Uizm { get { return _Uizm; } set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } }
        /// <summary>
        /// Backing value for Uizm, the last measured voltage. It is negated when the reading
        /// arrives with mode byte 2, and its text is copied into Param2 or Param3 when D1 switches.
        /// </summary>
        private double _Uizm;

        /// <summary>
        /// Level sent to the generator by DoCheck; setting it refreshes tbUout. double.MinValue
        /// means no value: it is set in the constructor and again when a run stops.
        /// </summary>
        public double Uout { get { return _Uout; } set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); } }
        private double dFtek;
        private double _Uout;

        //
        // Состояние входа D1
        //          модуля измерения уровня и модуля клапанов+датчиков
        //          Для всех объектов проверки D2=0, т.е. датчик расходомера
        //          отсутствует
        // в режиме выдачи 1-го сигнала, если D1=0, то освобождение блока уже началось,
        // в режиме выдачи 0-го сигнала, если D1=1, то освобождение блока ещё не началось
        // D2 - всегда 0 для данного блока
        private volatile byte D1, D2;
        /// <summary>
        /// D1 state at the start of the run, taken from the inD1 checkbox (checked gives 1). Stages
        /// 2 and 4 wait for D1 to come back to this value.
        /// </summary>
        private byte D1_b;
        /// <summary>
        /// Opposite of D1_b, set together with it in onStart. Stages 1 and 3 wait for D1 to reach
        /// this value.
        /// </summary>
        private byte D1_e = 1;
        //
        private bool _Start_Stop = false; // для синхронизации таблицы
        /// <summary>
        /// True while a run is active and changed only by onStart. ReceiveMsg ignores voltage
        /// readings, and does not update the checkbox, while it is false.
        /// </summary>
        private volatile bool boStart_Stop = false;
        /// <summary>
        /// Send and receive counters, cleared when a run starts. Each output step in DoCheck
        /// increments ui32_GenSend and ui32_MultSendGet.
        /// </summary>
        private volatile uint ui32_GenSend = 0, ui32_MultGet = 0, ui32_MultSendGet = 0;
        /// <summary>
        /// Handshake between the measurement handler and the worker. ReceiveMsg sets
        /// boReadySend_Gen after handling a reading; DoCheck clears it, sends the next level and
        /// sets boReadyRead_Ampl.
        /// </summary>
        private volatile bool boReadyRead_Ampl = false, boReadySend_Gen = false;
        /// <summary>
        /// Time of the last send or instrument restart. DoCheck forces a resend once more than
        /// dTimeOutHzStepMsec seconds have passed since this time.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// While true, the timeout resend in DoCheck is disabled. It is true outside a run, and
        /// stage 4 leaves it true once D1 is back at D1_b, so only the final flag-driven pass
        /// follows.
        /// </summary>
        private volatile bool StopAutoVGen = true;

        private Thread ThreadCheck = null;
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;
        /// <summary>
        /// Search stage: 0 is idle, 1 to 4 are the stages handled in ReceiveMsg, and 5 or more
        /// makes DoCheck stop the run.
        /// </summary>
        private volatile byte iStep = 0;

        public check_09_пуск()
            : base()
        {
            // Result slots for this check. Param2 and Param3 receive the two switching voltages as
            // text.
            _Param = new string[300 + 0];
            this.InitializeComponent();
            // double.MinValue is the "not measured" value for both displayed voltages.
            Uizm = Uout = double.MinValue;
        }
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
        }
        public check_09_пуск(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            // Clears both the displayed flag and the volatile run flag, so the window opens in the
            // stopped state.
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            this.Close();
        }




        /// <summary>
        /// Depth-first search of the visual tree for an element with the given Name, using an
        /// explicit stack instead of recursion. Children that are not FrameworkElement are not
        /// searched. Returns null when nothing matches, and also returns null at once if a null
        /// element is popped, which only a null root produces.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root)
        {
            System.Collections.Generic.Stack<FrameworkElement> tree = new System.Collections.Generic.Stack<FrameworkElement>();
            tree.Push(root);
            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current == null)
                {
                    return null;
                }
                if (current.Name == name)
                {
                    return current;
                }
                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // boE comes from the base class. When it is false, this window does nothing beyond
            // what base.ReceiveMsg already did.
            if (!boE) return;

            TypeCode typeCode1 = null == oParam1 ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode typeCode2 = null == oParam2 ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());

            switch ((int)message)
            {
                case Msgs.CDrvRetom_CallBack: // пришли новые данные
                    switch ((int)command)
                    {
                        // Register-start notification from the instrument. On the UI thread it
                        // re-issues start-all and restarts the timeout clock.
                        case Msgs.CDrvRetom_CallBack_OnChange_StartReg:
                            this.Dispatcher.Invoke((System.Action)(() =>
                            {
                                base.SendMsg(Msgs._Const_Stateside, Msgs._Modbus_Retom_StartAll);
                                startTime_ = DateTime.Now;
                            }));
                            break;
                        default:
                            break;
                    }
                    break;
                case MSG_ASDU35:
                    switch ((int)command)
                    {
                        case CMD_ASDU35: // ASDU_35_ // 23.07.2014
                            // Readings are used only during a run and after onStart has set stage
                            // 1. Readings that arrive during set-up, while the stage is 0, are
                            // dropped.
                            if (this.boE && this.boStart_Stop && this.iStep != 0)
                            {
                                double dU__ = double.MinValue;
                                if (null == oParam1) break;
                                // A raw UInt64 reading becomes the square root of the raw value
                                // divided by DIV_RMS_ADC1 or DIV_RMS_ADC2; the divisor is chosen
                                // by comparing message with CDrvRetom_ADC1. A double is used as it
                                // is. Any other type leaves dU__ at double.MinValue.
                                if (typeCode1 == TypeCode.UInt64)
                                {
                                    UInt64 ui64_ = (UInt64)oParam1;
                                    // 21.07.2014
                                    dU__ = Math.Sqrt(((double)ui64_) / (message == Msgs.CDrvRetom_ADC1 ? Constants.DIV_RMS_ADC1 :
                                        Constants.DIV_RMS_ADC2));
                                }
                                if (typeCode1 == TypeCode.Double)
                                {
                                    dU__ = (double)oParam1;
                                }
                                //
                                this.Dispatcher.Invoke((System.Action)(() =>
                                {
                                    //
                                    byte m__ = (1);
                                    // oParam2 may carry a mode byte. Mode 2 stores the reading in
                                    // Uizm with its sign flipped; a missing or non-byte value
                                    // counts as mode 1.
                                    if (null != oParam2 && typeCode2 == TypeCode.Byte)
                                    {
                                        m__ = (byte)oParam2;
                                    }
                                    //
                                    byte Predel = (1);
                                    if (null != drv)
                                    {
                                        RetomHF64_Parameters hf__ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                        if (null != hf__)
                                        {
                                            // Auto-ranging. If CalcPredelAuto picks a new range
                                            // for ADC2, input 2 is restarted on that range and the
                                            // reading is discarded without advancing a stage.
                                            // boReadySend_Gen stays false, so the next level is
                                            // sent only when DoCheck's timeout fires.
                                            if (hf__.ADC2.ParamADC.bPredel.HasValue)
                                            {
                                                Predel = (byte)hf__.ADC2.ParamADC.bPredel;
                                                if (CorrectParam.CalcPredelAuto(Msgs.CDrvRetom_ADC2, dU__, ref Predel, 0, drv))
                                                {
                                                    base.StartIn2(Predel);
                                                    startTime_ = DateTime.Now;
                                                    base.SendMsg(Msgs._Const_Stateside, Msgs._Modbus_Retom_StartAll);
                                                    return; // дальше обращаться нельзя!!!
                                                }
                                            }
                                        }
                                    }
                                    Uizm = (m__ == 2) ? -dU__ : dU__;
                                    // Worked example with D1_b = 0: stage 1 raises Uout by 0.5
                                    // until D1 reads 1. Stage 2 lowers it by 0.1 until D1 reads 0
                                    // again. Stage 3 raises it by 0.1 until D1 reads 1 and stores
                                    // Uizm in Param2. Stage 4 lowers it by 0.1 until D1 reads 0
                                    // and stores Uizm in Param3.
                                    switch (this.iStep)
                                    {
                                        case 1:
                                            if (D1 == D1_e)
                                            {
                                                iStep = 2;
                                            }
                                            else
                                            {
                                                Ustep = 0.5;
                                                Uout += Ustep;
                                            }
                                            break;
                                        case 2:
                                            if (D1 == D1_b)
                                            {
                                                iStep = 3;
                                            }
                                            else
                                            {
                                                Ustep = -0.1;
                                                Uout += Ustep;
                                            }
                                            break;
                                        case 3:
                                            if (D1 == D1_e)
                                            {
                                                iStep = 4;
                                                Param2 = Uizm.ToString();
                                            }
                                            else
                                            {
                                                Ustep = 0.1;
                                                Uout += Ustep;
                                            }
                                            break;
                                        case 4:
                                            // Set first so that, once D1 is back at D1_b, the
                                            // timeout resend stays off while the final pass ends
                                            // the run. The else branch turns it back on.
                                            StopAutoVGen = true;
                                            if (D1 == D1_b)
                                            {
                                                iStep = 5;
                                                Param3 = Uizm.ToString();
                                            }
                                            else
                                            {
                                                StopAutoVGen = false;
                                                Ustep = -0.1;
                                                Uout += Ustep;
                                            }
                                            break;
                                        // Stage 0 or 5 and above: leave the handshake flags
                                        // untouched.
                                        default:
                                            return;
                                    }
                                    // Every handled reading triggers one more send, including one
                                    // that only changes the stage. In that case the same Uout is
                                    // sent again, after DoCheck has applied its limit and end
                                    // checks.
                                    boReadySend_Gen = true; boReadyRead_Ampl = false;
                                }));
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case MSG_ASDU5:
                    switch ((int)command)
                    {
                        case CMD_ASDU5: // ASDU_5_
                            {
                                if (null == oParam1) break;
                                TypeCode typeCode = Type.GetTypeCode(oParam1.GetType());
                                byte b_ = 0;
                                if (typeCode == TypeCode.Byte)
                                {
                                    b_ = (byte)oParam1;
                                }
                                // D1 and D2 are bits 1 and 2 of the input byte; a payload that is
                                // not a byte is read as 0. Both are updated even outside a run,
                                // but the checkbox mirrors D1 only during a run.
                                D1 = (byte)proc.GetBit(b_, 1);
                                D2 = (byte)proc.GetBit(b_, 2);
                                if (this.boStart_Stop)
                                {
                                    this.Dispatcher.Invoke((System.Action)(() =>
                                        {
                                            // Checked again on the UI thread, because the run may
                                            // have stopped between the test above and this
                                            // callback.
                                            if (this.boStart_Stop)
                                            {
                                                this.inD1.IsChecked = (D1 == 1);
                                            }
                                        }));
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Tells DoCheck to leave its loop, waits up to 100 ms, then aborts the thread and drops
        /// the reference, so the next run creates a new thread.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
            if (null != ThreadCheck)
            {
                ThreadCheck.Join(100); ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }


        /// <summary>
        /// Worker loop run by ThreadCheck. It idles until boStartCheck is set, then waits for
        /// boReadySend_Gen or the timeout. Each send is done on the UI thread, which is also where
        /// ReceiveMsg changes Uout and iStep.
        /// </summary>
        public void DoCheck()
        {
            //
            const double dTimeOutHzStepMsec = 10;
            //
            while (boStopCheck == false)
            {
                if (boStartCheck == false)
                {
                    proc.ThreadSleep(20.0);
                }
                else
                {
                    TimeSpan ts = DateTime.Now - startTime_;
                    // Elapsed milliseconds are divided by 1000, so the constant 10 means a resend
                    // after ten seconds without a reading. boReadySend_Gen is false when a run
                    // begins, so the first send waits for either a handled reading or this
                    // timeout.
                    if ((!StopAutoVGen) && (ts.TotalMilliseconds / 1000.0 > dTimeOutHzStepMsec))
                    {
                        boReadySend_Gen = true; boReadyRead_Ampl = false;
                    }
                    if (boReadySend_Gen == false)
                    {
                        proc.ThreadSleep(40);
                    }
                    else
                    {
                        this.Dispatcher.Invoke((System.Action)(() =>
                            {
                                boReadySend_Gen = false;
                                // Limit and end checks happen before the send. A Uout outside
                                // [Umin, Umax], or stage 5, stops the run through onStart instead
                                // of sending.
                                if ((Uout > Umax) || (Uout < Umin) || iStep >= iStepMax)
                                {
                                    this.onStart(null, null);
                                    //
                                    boStopCheck = true;
                                    // вышли за пределы возможного измерения
                                    return;
                                }
                                iCountIzm = 2;
                                // Sends Uout with the ASDU20 / STATE_OUT1 pair, arms the next
                                // reading and restarts the timeout clock.
                                base.SendMsg(Msgs._Const_ASDU20, Msgs.CDrvRetom_STATE_OUT1, Uout);
                                ui32_GenSend++;
                                ui32_MultSendGet++;
                                boReadyRead_Ampl = true;
                                // 23.07.2014
                                startTime_ = DateTime.Now;
                            }));
                    }
                }
            }
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            // Toggle: the same handler starts and stops a run. DoCheck and the start-failure path
            // call it with null arguments to stop.
            boStart_Stop = !boStart_Stop;
            base.SendMsg(Msgs._Const_WriteLog, boStart_Stop ? Msgs.DO_START : Msgs.DO_STOP, NumProverka);
            this.btnCancel.IsEnabled = this.btnOk.IsEnabled = !this.boStart_Stop;
            this._Start_Stop = this.boStart_Stop;
            this.sp_состояние_входа_D1.IsEnabled = !boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            if (this.boStart_Stop == true)
            {
                check_09_пуск om = this;
                int oc;
                // D1_b is the checkbox state at start and D1_e is its opposite. The checkbox panel
                // is disabled during the run, and the stop branch sets the checkbox back to D1_b.
                if (null != this.inD1.IsChecked && this.inD1.IsChecked == true) oc = 1; else oc = 0;
                om.D1_b = (byte)oc;
                check_09_пуск oo = this;
                int op;
                if (null != this.inD1.IsChecked && this.inD1.IsChecked == true) op = 0; else op = 1;
                oo.D1_e = (byte)op;
                //
                base.SetParamRetom();
                //
                StopAutoVGen = true;
                iStep = 0;
                // boStopCheck must be cleared before the thread starts, or DoCheck would exit at
                // once. iStep 0 keeps ReceiveMsg from acting until set-up is finished.
                boStopCheck = false;
                ThreadCheck = new Thread(new ThreadStart(this.DoCheck));
                Param2 = Param3 = "не изм.";
                ThreadCheck.Start();
                const double DelayMsec = 5.0;
                DateTime dt_ = DateTime.Now;
                // Busy-waits for the thread to report alive, giving up after DelayMsec seconds
                // (elapsed milliseconds divided by 1000).
                while (ThreadCheck.IsAlive == false)
                {
                    if (((DateTime.Now - dt_).TotalMilliseconds / 1000.0) > DelayMsec)
                    {
                        System.Windows.MessageBox.Show(
                            "Запуск процедуры измерения не удался"+
                            "\nРаботоспособность программы не гарантируется", "Внимание !!!",
                             System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        break;
                    }
                    System.Console.WriteLine("CDrvRetom: Ждём запуска thread ...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // Set-up order: flags and counters are cleared and Uout is set to Umin. Then
                    // relay K1, output 2, digital-input streaming and input 2 are started. Only
                    // after that do stage 1 and boStartCheck let the loop and the handler act.
                    boStartCheck = false;
                    boReadyRead_Ampl = false; boReadySend_Gen = false;
                    ui32_GenSend = 0; ui32_MultGet = 0; ui32_MultSendGet = 0;
                    dFtek = proc.FullConvertFrom(Param1);
                    Uout = Umin;
                    //
                    //
                    base.Digital_OUT_K1(true);
                    base.StartOut2(250.0);
                    base.Digital_IN_AutoSendDataToComputer(true);
                    base.StartIn2(2);
                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    // The thread did not start: post an error message and call onStart again,
                    // which toggles into the stop branch.
                    boStartCheck = false;
                    boStopCheck = true;
                    //Перехед из фонового потока в поток пользовательского интерфейса
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate()
                    {
                        base.SendMsg((long)Messages.CDrvPribor_error, 1, "проверка не запустилась");
                    });
                    onStart(null, null);
                }
            }
            else
            {
                // Stop order: relay K1 off and stage reset first, then the worker is stopped, then
                // digital streaming, input 2 and output 2 are stopped.
                this.Digital_OUT_K1(false);
                iStep = 0;
                //
                boReadyRead_Ampl = false; boStartCheck = false; boStopCheck = true;
                this.RequestStopAllThread();
                base.Digital_IN_AutoSendDataToComputer(false);
                base.StopIn2();
                base.StopOut2();
                this.inD1.IsChecked = (D1_b == 1);
                // Only an out-of-range Uout is reported here. A run that ends at stage 5 stops
                // without a message, with Param2 and Param3 already set.
                if ((Uout > Umax) || (Uout < Umin))
                {
                    string str_ = "Проверка прошла не удачно >>> ";
                    string str = "";
                    if (Uout < Umin)
                    {
                        str = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                    }
                    else if (Uout > Umax)
                    {
                        str = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
                    }
                    System.Windows.MessageBox.Show(
                        str_+str, "Внимание !!!",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
                // Returns both displays to "not measured" and disables the timeout resend.
                Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }
    }
}
