/*
 * Runs an automated check over the rows of the list view lstw: the operator ticks rows, onStart
 * configures the instrument and starts the worker thread DoCheck, and ReceiveMsg handles voltage
 * readings (121/0x23), frequency readings (121/0x48) and discrete-input states (190/44). bStep is
 * the index of the current row. DoCheck periodically sends 171/0x4C, whose handler prompts the
 * operator and raises the output level Uout to 150. The discrete-input handler writes Uizm into
 * the row once D1 is set and the voltage has stayed within ±5% of Upred for five readings, then
 * advances with GoNextStep. Row results live in the base parameter slots 1+(bNum-1)*2 and
 * 2+(bNum-1)*2 and are copied to and from the row columns Col_2 and Col_3. The worker and the UI
 * thread share the flags boStartCheck, boStopCheck and boFirstStep, and UI changes go through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using proc_func_const;

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Логика взаимодействия для check_20.xaml
    /// </summary>
    public partial class check_20 : CheckMain
    {
        /// <summary>
        /// Upper bound on the step index: GoNextStep, onNext and onStart treat a bStep above 32
        /// like "no row left" and stop the run.
        /// </summary>
        private const byte iStepMax = 32;

        private int _iStep;
        /// <summary>
        /// The setter refreshes the background bindings of tbFizm and tbUizm, so changing iStep
        /// restyles both readouts. iStep is 0 when stopped, 2 after start, and 1 or 2 as chosen by
        /// the frequency range cycle in ReceiveMsg. It must not be set before InitializeComponent
        /// has created those text boxes.
        /// </summary>
        public int iStep
        {
            get { return _iStep; }
            set
            {
                _iStep = value;
                proc.UpdateBGDataFrameworkElement(tbFizm);
                proc.UpdateBGDataFrameworkElement(tbUizm);
            }
        }

       private double Umin = proc_func_const.Constants.MIN_U_GEN_2_DC;
        private double Umax = proc_func_const.Constants.MAX_U_GEN_2_DC;
        /// <summary>
        /// Sets the output thresholds. The 171 handler prompts only while Uout &lt; Ustep/2 (1.0).
        /// The 190 handler counts readings only while Uout &gt; 5*Ustep (10).
        /// </summary>
        private double Ustep = 2.0;


        private double dUmin = 110;

        private double _Uizm;
        /// <summary>
        /// Last measured voltage. double.MinValue marks "no reading", and it is reset to 0 at the
        /// start of each new step.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        private double _Fizm;
        /// <summary>
        /// Last measured frequency. Only values above 500 are stored from 121/0x48 frames.
        /// </summary>
        public double Fizm
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value; proc.UpdateDataFrameworkElement(tbFizm);
            }
        }

        private double _Iizm;
        public double Iizm
        {
            get { return _Iizm; }
            set
            {
                _Iizm = value;
            }
        }

        private double dFtek;

        private double _Uout;
        /// <summary>
        /// Level last sent with 70/0x22. It is double.MinValue when stopped, 0 between steps and
        /// 150 while a row's output is active. The handlers and DoCheck branch on it.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
            }
        }
        private SolidColorBrush BG_Active_Step = Brushes.Red;
        private SolidColorBrush BGlv = Brushes.AliceBlue;
        private double StepU = 1.0;
        /// <summary>
        /// Reference voltage for the stability check in message 190. -1 means "no reference", which
        /// makes the next voltage reading copy the current Uizm into it.
        /// </summary>
        private double Upred = -1;
        
        public check_20()
        {
            // Binds the window's own properties such as Uizm, Fizm, iStep and Start_Stop.
            this.DataContext = this;
            _Param = new string[300];
            Uout = double.MinValue;
            InitializeComponent();
            this.sbRetomHFConnect = spButton;
            this.iStep = 0;
            // Lets BindConv run once the row containers are generated or being generated.
            this.lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
            Uizm = Fizm = Iizm = double.MinValue;
            Upred = -1;
            Uout = double.MinValue;
            // -1 means no current row. SetEnableDisableButton then disables Back, Next and Save.
            bStep = -1;

            SetEnableDisableButton();
        }

        /// <summary>
        /// Calls BindConv whenever lstw's generator reports containers as generated or generating.
        /// Other statuses are ignored.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (this.lstw != null)
            {
                if ((this.lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) ||
                    (this.lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
            }
        }

        public check_20(GroupMediator Mediator)
            : this()
        {
            // Chains to the parameterless constructor first, so the UI exists before the mediator
            // is attached.
            SetMediator(Mediator);
            // Assigns the volatile flag first, then the bound property. Both start in the stopped
            // state.
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Marks the check as accepted in both the window's DialogResult and the base Result
            // before closing.
            DialogResult = this.Result = true;
            Close();
        }

       

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // Base handling runs for every message. The handling below runs only for a visible
            // window.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

         

            if (!IsVisible)
            {
                return;
            }

            TypeCode tip = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tip2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode tip3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {

                // Prompt request sent by DoCheck. It only acts during a run with a current row and
                // no prompt already open.
                case 171:
                    if ((command == 76) && IsVisible)
                    {

                        if (boStart_Stop && (bStep > -1) && !boMess )
                        {
                            // Uout below 1.0 means this row's output is still off. The prompt
                            // therefore appears once per row: after it, Uout is 150 until the row
                            // is recorded or skipped.
                            if (Uout < Ustep / 2)
                            {
                                boStartCheck = false;

                                // Uses the 1-based command number. Row index 14 (command 15) gets
                                // the control-frequency prompt; every other row asks the operator
                                // to connect to its control input.
                                string str = string.Format(
                        ((bStep + 1) == 15) ? "Измерение контрольной частоты, нажмите кнопку 'Ок'" :
                                "Команда {0}. Подключитесь к соответствующему входу управления и нажмите кнопку 'Ок'", bStep + 1);

                                // Dispatcher.Invoke is synchronous and the box is modal, so boMess
                                // stays true, blocking re-entry, until the operator confirms.
                                boMess = true;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBoxEx.Show(str, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

                                    // Command 15 hides the warning and sends 0 to the output. Uout
                                    // still becomes 150, so DoCheck's Uout > 100 test and the D1
                                    // test in message 190 both treat the row as active.
                                    if ((bStep + 1) == 15)
                                    {
                            WarОпасноеНапряжение.Visibility = Visibility.Hidden;
                                        Uout = 150;
                                        SendMsg(70, 0x22, 0d, null, null);
                                    }
                                    else
                                    {
                            // Other rows send 90/0x27 with 1, where SetNextStep and onStart send
                            // 0. They then show the danger warning and send 150 with 70/0x22.
                            SendMsg(90, (byte)0x27, (byte)1);

                            WarОпасноеНапряжение.Visibility = Visibility.Visible;
                                        Uout = 150;
                      
                                        SendMsg(70, 0x22, Uout);
                                    }
                                }));

                                boMess = false;
                                // Restarts the stability count. Setting boStartCheck makes
                                // DoCheck's 60-second interval start from now.
                                iCount = 0;
                                boStartCheck = true;
                            }
                        }
                    }
                    break;

                // Voltage frame. It is skipped when the ADC1 range flag bPredel is 1, which the
                // frequency handler's range cycle also reacts to.
                case 121:
                    if ((command == 0x23) && IsVisible)
                    {
                        if (boStart_Stop && (bStep > -1))
                        {
                            if (((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_ != null)
                            {
                                byte?  HF = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.ParamADC.bPredel;
                                if (HF == 1)
                                {
                                    return;
                                }
                            }

                            // Voltage readings share iCountFreqIzm with the frequency path. They
                            // are ignored until at least two frequency frames have arrived since
                            // the last reset in onStart or the range cycle.
                            if (iCountFreqIzm < 2) return;
                            double _dU__ = double.MinValue;
                            if (oParam1 != null)
                            {
                                TypeCode code = Type.GetTypeCode(oParam1.GetType());
                                switch (code)
                                {
                                    case TypeCode.UInt64:
                                        {
                                            ulong U1 = (ulong)oParam1;
                                            // message is always 121 here, so the ADC1 divisor is
                                            // used. For example, U1 equal to 4 × DIV_RMS_ADC1
                                            // gives 2.
                                            _dU__ = Math.Sqrt(U1 / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                            
                                        }
                                        break;
                                

                                    case TypeCode.Double:
                                        // A double is taken as the voltage. Any other type leaves
                                        // _dU__ at double.MinValue.
                                        _dU__ = (double)oParam1;
                                      
                                        break;
                                    default:
                              
                                        break;
                                }
                                   
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Upred is refreshed with the previous Uizm when none is
                                        // set, and then on every seventh reading. iCountU climbs
                                        // 0→6 over six readings, and the next one refreshes it.
                                        if ((iCountU > 5) || (Upred < 0))
                                        {
                                            Upred = Uizm;
                                            iCountU = 0;
                                        }
                                        else
                                        {
                                            iCountU++;
                                        }

                                        Uizm = _dU__;
                                    }));
                            }

                        }
                    }
                    else if (command == 0x48)
                    {
                        if (IsVisible)
                        {
                            if (boStart_Stop && (bStep > -1))
                            {
                                // Frequency frame. Every seventh frame runs a range cycle instead
                                // of a measurement.
                                var hfParams = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;

                                if (iCountFreqIzm > 5)
                                {
                                    // After this reset, both frequency and voltage readings are
                                    // dropped until two more frequency frames arrive.
                                    iCountFreqIzm = 0;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // When ADC1 reports bPredel 1, iStep becomes 1, 20/15 is
                                        // sent with 2, and 20/45 follows after the pause.
                                        // Otherwise iStep becomes 2 and 20/15 is sent with 1.
                                        if ((hfParams != null) && (hfParams.ADC1.ParamADC.bPredel == 1))
                                        {
                                            iStep = 1;
                                            SendMsg(20, 15, (byte)2);
                                            SendMsg(20, 56, 48u);
                                            proc.ThreadSleep(500, 50);
                                            SendMsg(20, 45);
                                            return;
                                        }
                                        iStep = 2;
                                        SendMsg(20, 15, (byte)1);
                                        SendMsg(20, 56, 48u);
                                        proc.ThreadSleep(500, 50);
                                    }));
                                    // Leaves the switch, so this frame's value is not used.
                                    break;
                                }

                                iCountFreqIzm++;

                                if (hfParams != null)
                                {
                                    byte? HF = hfParams.ADC1.ParamADC.bPredel;
                                    // Range flag 2 sends 20/45 and drops the frame.
                                    if (HF == 2)
                                    {
                                        SendMsg(20, 45);
                                        return;
                                    }
                                }

                                if (iCountFreqIzm < 2) return;


                                if (oParam1 != null)
                                {
                                    TypeCode type1 = Type.GetTypeCode(oParam1.GetType());

                                    switch (type1)
                                    {
                                        case TypeCode.Double:
                                            {
                                                var dd = (double)oParam1;
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    // Only values above 500 replace Fizm. Smaller ones
                                                    // leave the previous reading shown.
                                                    if (dd > 500)
                                                    {
                                                        Fizm = dd;
                                                    }
                                                }));

                                            }
                                            break;
                                        case TypeCode.Object:
                                            // Raw frames arrive as byte arrays, which report
                                            // TypeCode.Object. Arrays of 7 bytes or fewer are
                                            // ignored.
                                            byte[] arb1 = (byte[])oParam1;
                                            if (arb1.Length > 6)
                                            {
                                                // Bytes 3 to 6 are combined: pairs (4,3) and (6,5)
                                                // into 16-bit halves, then (F2, F1) into one 32-bit
                                                // value.
                                                ushort F1 = proc.MakeUInt16(arb1[4], arb1[3]);
                                                ushort F2 = proc.MakeUInt16(arb1[6], arb1[5]);
                                                uint F = proc.MakeUInt32(F2, F1);
                                        
                                                    Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        if (F > 500)
                                                        {
                                                            Fizm = F;
                                                        }
                                                    }));
                                                
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 190: //проверка дискретов
                    if (command == 44)
                    {
                        if (oParam1 != null)
                        {
                            var tp = Type.GetTypeCode(oParam1.GetType());
                            byte dd = 0;
                            // A non-byte payload is read as 0, so both inputs count as cleared.
                            if (tp == TypeCode.Byte)
                            {
                                dd = (byte)oParam1;
                            }
                            // Extracts bits 1 and 2 of the input byte with proc.GetBit into the
                            // volatile fields that the dispatched code reads.
                            D1 = (byte)proc_func_const.proc.GetBit(dd, 1);
                            D2 = (byte)proc_func_const.proc.GetBit(dd, 2);

                            if (boStart_Stop)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Rechecks the run flag on the UI thread because the run may
                                    // have stopped before the dispatched action executes.
                                    if (boStart_Stop)
                                    {
                                        inD1.IsChecked = (D1 == 1) ? true : false;
                                        inD2.IsChecked = (D2 == 1) ? true : false;
                                    }
                                }));
                            }

                            if (IsVisible)
                            {
                                if (boStart_Stop  && (bStep > -1))
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Counts only while input D1 is set and the output is on
                                        // (Uout above 10).
                                        if ((D1 == 1) && (Uout > (5 * Ustep)))
                                        {
                                            if (iCount < 5)
                                            {
                                                // Clearing boStartCheck makes DoCheck keep resetting
                                                // its timer, so the 60-second skip cannot fire while
                                                // readings are being counted.
                                                boStartCheck = false;
                                                // The voltage must stay within ±5% of Upred. For
                                                // example, with Upred 100, Uizm 104 gives kf 1.04
                                                // and is counted, while 106 gives 1.06 and is
                                                // ignored without resetting iCount.
                                                double kf = Uizm / proc.CheckZero(Upred, 1e-6);
                                                if ((kf > 1.05) || (kf < 0.95))
                                                {
                                                    return;
                                                }
                                                iCount++;
                                            }
                                            else
                                            {
                                                // Reached on the first D1 message after five
                                                // accepted readings. That message records the row
                                                // without another ratio test.
                                                iCount = 0;
                                                Uout = 0;

                                                // The voltage goes into both slots of the row's
                                                // bNum, looked up through the row at list position
                                                // bStep.
                                                SetStr(((ListParamProverka_Check_20)lstw.Items[bStep]).bNum - 1, Uizm.ToString());
                                                UpdateLV();
                                                // GoNextStep may call onStart and end the run.
                                                // Either way, 0 is then sent to the output.
                                                GoNextStep();
                                                SendMsg(70, 0x22, Uout);
                                                boStartCheck = true;
                                            }
                                        }
                                        else
                                        {
                                            // When D1 is cleared or the output is off, the
                                            // stability count starts over and DoCheck's timer runs
                                            // again.
                                            boStartCheck = true;
                                            iCount = 0;
                                        }
                                    }));
                                }
                            }


                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Signals the worker loop to end, waits up to 100 ms for it and then aborts it.
        /// ThreadCheck is null afterwards.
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
        /// Bound mirror of the run state. The setter refreshes btnStartStop, while onStart writes
        /// _Start_Stop directly.
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); }
        }

        /// <summary>
        /// Latest discrete input bits. They are written in ReceiveMsg and read inside dispatched
        /// actions.
        /// </summary>
        private volatile byte D1 = 0;
        private volatile byte D2 = 0;


        private bool _Start_Stop;
        /// <summary>
        /// The run flag that every handler checks. onStart toggles it.
        /// </summary>
        private volatile bool boStart_Stop;

        private volatile uint ui32_GenSend = 0;
        private volatile uint ui32_MultGet = 0;
        private volatile uint ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;

        private System.Threading.Thread ThreadCheck;
        /// <summary>
        /// boStopCheck ends DoCheck's loop. boStartCheck lets DoCheck's timer run; while it is
        /// false, the timer is reset.
        /// </summary>
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;

        DateTime startTime_;

        /// <summary>
        /// Set in SetParam as Fн + 3060. For example, Fн 100000 gives 103060.
        /// </summary>
        double Fкч = 0.0;

        volatile bool bMsecGo;

        /// <summary>
        /// Worker loop. While checking is enabled, it dispatches one action per 60 seconds, or at
        /// once on the first pass after start.
        /// </summary>
        public void DoCheck()
        {
            double timeout = 60;
            startTime_ = DateTime.Now;

            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    // Keeps moving startTime_ forward, so the 60 seconds count only from the
                    // moment boStartCheck becomes true.
                    proc.ThreadSleep(20, 50);
                    startTime_ = DateTime.Now;
                    continue;
                }
                else
                {
                    double dd = (DateTime.Now - startTime_).TotalMilliseconds / 1000.0;
                    // Until 60 s have passed, the loop keeps polling. boFirstStep skips the wait
                    // for the first dispatch after onStart.
                    if ((dd <= timeout) && !boFirstStep)
                    {
                        continue;
                    }
                }

                boFirstStep = false;
                boReadySend_Gen = true;
                boReadyRead_Ampl = false;

                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;

                    // Uout above 100 means the prompt was answered but the row was not recorded
                    // within the interval, so the row is abandoned and onNext moves on. Otherwise
                    // the 171/0x4C prompt request is sent.
                    if (Uout > 100)
                    {
                        Uout = 0;
                        onNext(null, null);
                    }
                    else
                    {
                        SendMsg(171, (byte)0x4C);
                    }
                    ui32_MultSendGet += 1;
                    boReadyRead_Ampl = true;
                    // Restarts the interval after the dispatched work.
                    startTime_ = DateTime.Now;
                }));

            }
        }
        /// <summary>
        /// Advances bStep to the next checked row. If none remains, it stops the run through
        /// onStart, which toggles because boStart_Stop is still true.
        /// </summary>
        private void GoNextStep()
        {
            bStep = SetNextStep(bStep);
            if ((bStep < 0) || (bStep > iStepMax))
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                Fizm = Uizm = double.MinValue;
            }
            else
            {
                // A new row starts with 0 readings, and Upred -1 lets its first voltage reading
                // set the reference.
                Fizm = Uizm = 0;
                Upred = -1;

                proc.ThreadSleep(20, 50);
            }
        }

        /// <summary>
        /// Returns the first checked row after index b, or -1. For example, with rows 2 and 4
        /// checked, b=-1 gives 2, b=2 gives 4 and b=4 gives -1. It also sets bStep, the selection
        /// and the CurrentComm text.
        /// </summary>
        private int SetNextStep(int b)
        {
            int rv = -1;

            if (this.lstw != null)
            {
                for (int k = 0; k < lstw.Items.Count; k++)
                {
                    var lvi = lstw.ItemContainerGenerator.ContainerFromIndex(k) as ListViewItem;
                    var lvi2 = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[k]) as ListViewItem;

                    var o = lstw.Items[k] as ListParamProverka_Check_20;

                    // rv < 0 keeps only the first match, although the loop still runs to the end.
                    if ((rv < 0) && (k > b) && (o != null) && (o.cbC))
                    {
                        SendMsg(90, (byte)0x27, (byte)0);
                        rv = k;
                        var sTek = string.Format("Текущий шаг: Измерение параметров выдачи {0}", o.Col_1);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            CurrentComm.Text = sTek;
                            proc.UpdateDataFrameworkElement(CurrentComm);
                            CurrentComm.Visibility = Visibility.Visible;
                            proc.UpdateVisibleDataFrameworkElement(CurrentComm);
                        }));

                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Logs the step text with a timestamp through message 10001.
                            SendMsg(10001, 1, string.Format("{0} {1}", sTek, DateTime.Now));
                        }));


                    }
                }

                bStep = rv;
                if (rv < 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        CurrentComm.Visibility = Visibility.Hidden;
                    }));
                }

                // -1 clears the selection when no checked row remains.
                lstw.SelectedIndex = rv;

                    lstw.ScrollIntoView(lstw.SelectedItem);


            }

            return rv;
        }
        public override void SetParam(ANKA_AVPA_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            // Sends 90/0x27 with 0 before the list is filled.
            SendMsg(90, (byte)0x27, (byte)0);
            if (this.lstw == null) return;
            Fкч = Fн + 3060d;
            
            ANKA_AVPA_PRD_Param_Check_20_R oo = (ANKA_AVPA_PRD_Param_Check_20_R)(this.lstw.DataContext);
            if (oo != null)
            {
                // Fills the row collection bound to lstw, then loads each row's two result columns
                // from the parameter slots.
                oo.AddElements(CommandFreq, CountCommands + 4);
                foreach (var item in oo.Where(pp => (pp != null)))
                {
                    // The slots follow bNum: for example, bNum 3 reads slots 5 (Col_2) and 6
                    // (Col_3).
                    item.Col_2 = GetParam((uint)(1 + ((item.bNum - 1) * 2)));
                    item.Col_3 = GetParam((uint)(2 + ((item.bNum - 1) * 2)));
                }
            }
            rb_Set();
        }

        /// <summary>
        /// Reloads Col_2/Col_3 of every row from the parameter slots and refreshes the row text
        /// boxes. Called after each write through SetStr.
        /// </summary>
        public void UpdateLV()
        {
            if (this.lstw != null)
            {

                ANKA_AVPA_PRD_Param_Check_20_R oo = (ANKA_AVPA_PRD_Param_Check_20_R)(this.lstw.DataContext);
                if (oo != null)
                    foreach (var item in oo.Where(pp => (pp != null)))
                    {
                        item.Col_2 = GetParam((uint)(1 + ((item.bNum - 1) * 2)));
                        item.Col_3 = GetParam((uint)(2 + ((item.bNum - 1) * 2)));
                    }
                UpdateListView();
            }

        }

        /// <summary>
        /// Only checked rows are reset to "не изм." in both slots. Unchecked rows keep their old
        /// results.
        /// </summary>
        public void ClearLV()
        {
            if (this.lstw == null) return;

            ANKA_AVPA_PRD_Param_Check_20_R oo = (ANKA_AVPA_PRD_Param_Check_20_R)(this.lstw.DataContext);
            if (oo != null)
                foreach (var item in oo.Where(pp => (pp != null)).Where(pp => pp.cbC))
                {
                    SetStr((item.bNum - 1), "не изм.");
                }
            UpdateLV();

        }
        
        /// <summary>
        /// twoindex -1 writes both slots of row index, 0 only the first slot (1+2*index) and 1 only
        /// the second (2+2*index). Any other value writes nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + (index * 2)), str);
                SetParam((uint)(2 + (index * 2)), str);
                return;
            }

            switch (twoindex)
            {
                 case 0:
                SetParam((uint)(1 + (index * 2)), str);
                    break;
                
                case 1:
                    SetParam((uint)(2 + (index * 2)), str);
                    break;
            }
        }

        /// <summary>
        /// Copies the row columns back into the parameter slots, the reverse of SetParam, before
        /// the base collects the result.
        /// </summary>
        public override ANKA_AVPA_PRD_Param_and_Result GetParam()
        {
            if (this.lstw != null)
            {
                ANKA_AVPA_PRD_Param_Check_20_R oo = (ANKA_AVPA_PRD_Param_Check_20_R)(this.lstw.DataContext);
                if (oo != null)
                    foreach (var item in oo.Where(pp => (pp != null)))
                    {

                    SetParam((uint)(1 + ((item.bNum - 1) * 2)), item.Col_2);
                    SetParam((uint)(2 + ((item.bNum - 1) * 2)), item.Col_3);
                    }
            }
            return base.GetParam();
        }

        /// <summary>
        /// Depth-first search over the visual tree. Children are pushed in order and popped in
        /// reverse, so bSkip counts matches in that order: 0 returns the first match found, 1 the
        /// second, and so on. Returns null if fewer exist.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                    {
                        return current;
                    }
                    bSkip--;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return null;
        }
        /// <summary>
        /// Same traversal as FindByName with no skip count. Returns the first element named name,
        /// or null.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Paints the first _bStep_ matching TextBoxes transparent. Once the counter reaches zero,
        /// every later match is painted LightGreen, and the last of those is returned. Non-TextBox
        /// matches are ignored.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement rv = null;
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    var tee = current as TextBox;
                    if (tee != null)
                    {
                        if (_bStep_ == 0)
                        {
                            rv = current;
                            tee.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tee.Background = Brushes.Transparent;
                            _bStep_--;

                        }
                    }
                }

                {
                    int count = VisualTreeHelper.GetChildrenCount(current);
                    for (var i = 0; i < count; i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(current, i);
                        if (child is FrameworkElement)
                            tree.Push((FrameworkElement)child);
                    }
                }
            }

            return rv;
        }

        private void BindConv()
        {
        }

        /// <summary>
        /// Bindings cannot be changed once in use, so this rebuilds the Text binding with a new
        /// ConverterParameter. Only Path, Converter, ElementName, Mode, UpdateSourceTrigger and
        /// FallbackValue are carried over.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;
            Binding bnd = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (bnd == null) return;
            Binding bnd2 = new Binding
            {
                Path = bnd.Path,
                Converter = bnd.Converter,
                ConverterParameter = convParam,
                ElementName = bnd.ElementName,
                Mode = bnd.Mode,
                UpdateSourceTrigger = bnd.UpdateSourceTrigger,
                FallbackValue = bnd.FallbackValue

            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, bnd2);
        }

        /// <summary>
        /// Refreshes the three "tb" text boxes of each generated row. Rows without a container are
        /// skipped.
        /// </summary>
        private void UpdateListView()
        {
            if (this.lstw != null)
            {
                for (int k = 0; k < lstw.Items.Count; k++)
                {

                    var lvi = lstw.ItemContainerGenerator.ContainerFromIndex(k) as ListViewItem;
                    if (lvi != null)
                    {

                        var o1 = lvi.Content;
                        // Skip counts 2, 1 and 0 select the three matches in FindByName's
                        // traversal order.
                        TextBox tp1 = FindByName("tb", lvi, 2) as TextBox;
                        if (tp1 != null) proc.UpdateDataFrameworkElement(tp1);
                        
                        TextBox tp2 = FindByName("tb", lvi, 1) as TextBox;
                        if (tp2 != null) proc.UpdateDataFrameworkElement(tp2);

                        TextBox tp3 = FindByName("tb", lvi, 0) as TextBox;
                        if (tp3 != null) proc.UpdateDataFrameworkElement(tp3);
                    }
                }
            }
        }

        /// <summary>
        /// Back, Next and Save are disabled with no current row. Back is also disabled on row 0,
        /// and Next when bStep equals the item count. Ok and Cancel are disabled while a row is
        /// current or a run is active.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool bb1 = true;
            bool bb2 = true;
            bool bb3 = true;
            bool bb4 = true;
            bool bb5 = true;

            if (bStep < 0)
            {
                CurrentComm.Visibility = Visibility.Hidden;
                bb2 = bb3 = bb1 = false;
             }
            else 
            {
                if (bStep == 0)
                    bb1 = false;
                else if ((this.lstw != null) && (this.lstw.Items != null))
                {
                    int count = this.lstw.Items.Count;
                    if (bStep == count)
                        bb2 = false;
                }
            }

            btnBack.IsEnabled = bb1;
            btnNext.IsEnabled = bb2;
            btnSave.IsEnabled = bb3;



            if ((bStep >= 0) || boStart_Stop)
            {
                bb4 = bb5 = false;
            } 

            btnOk.IsEnabled = bb4;
            btnCancel.IsEnabled = bb5;
        }

        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Only moves bStep back, never below 0. The selection and the current-step text are
            // not changed.
            if (bStep > 0) bStep--;
          
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Advances to the next checked row. The output is then switched off and the warning
            // hidden, before the buttons are updated.
            bStep = SetNextStep(bStep);
            Dispatcher.Invoke(new Action(() =>
            {
                Uout = 0;
                WarОпасноеНапряжение.Visibility = Visibility.Hidden;
                SendMsg(70, 0x22, Uout);
            }));


            SetEnableDisableButton();

            // With no row left, onStart toggles the run off.
            if ((bStep < 0) || (bStep > iStepMax))
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                Fizm = Uizm = double.MinValue;
            }
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            double dUosn = double.MinValue;
            double dPoput = double.MinValue;
            dUosn = (Uizm * Uizm) / 75.0;
            dPoput = 10 * Math.Log10(1000 * proc.CheckZero(dUosn, 1e-6));


            if (this.lstw == null) return;
            ANKA_AVPA_PRD_Param_Check_20_R oo = (ANKA_AVPA_PRD_Param_Check_20_R)(this.lstw.DataContext);
            // Save is disabled while bStep is -1 (see SetEnableDisableButton). The row is taken by
            // list position bStep.
            if ((oo != null) && (oo.Count > bStep))
            {
                var dd = oo[bStep];

                if (dd != null)
                {
                    // Frequency goes into the row's first slot (Col_2) and voltage into the second
                    // (Col_3). Then the list is refreshed and the next row selected.
                    SetStr((dd.bNum - 1), Fizm.ToString(), 0);
                    SetStr((dd.bNum - 1), Uizm.ToString(), 1);
                    
                }
            }

            UpdateLV();
            onNext(null, null);
        }

        /// <summary>
        /// Index of the current row in lstw. -1 means none.
        /// </summary>
        public int bStep
        {
            get;
            set;
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Chooses the checked radio button from Param33 by testing "220", "110" and "24" in that
        /// order. A null value, or one with none of them, selects rb0.
        /// </summary>
        private void rb_Set()
        {
            bool rb0_, rb1_, rb2_, rb3_;
            rb0_ = rb1_ = rb2_ = rb3_ = false;
            int ind = 0;
            if (Param33 != null)
            {
                if (Param33.IndexOf("220") != -1) ind = 0;
                else if (Param33.IndexOf("110") != -1) ind = 1;
                else if (Param33.IndexOf("24") != -1) ind = 2;
            }
            // ind is only ever 0, 1 or 2 here, so rb3 is always cleared.
            switch (ind)
            {
                case 0:
                    rb0_ = true;
                    break;
                case 1:
                    rb1_ = true;
                    break;
                case 2:
                    rb2_ = true;
                    break;
                case 3:
                    rb3_ = true;
                    break;
                default:
                    rb0_ = true;
                    break;
            }
            rb0.IsChecked = rb0_;
            rb1.IsChecked = rb1_;
            rb2.IsChecked = rb2_;
            rb3.IsChecked = rb3_;

            rb_Click(null, null);
        }

        /// <summary>
        /// Readings accepted toward recording the current row. Reset by the prompt, by a cleared D1
        /// and by a recording.
        /// </summary>
        private int iCount = 0;
        /// <summary>
        /// True while the 171 prompt is open. Blocks another prompt.
        /// </summary>
        private bool boMess = false;
        /// <summary>
        /// Voltage readings since Upred was last refreshed.
        /// </summary>
        private int iCountU = 0;
        /// <summary>
        /// Frequency frames since the last reset, shared by the voltage path as a warm-up gate.
        /// </summary>
        private int iCountFreqIzm = 0;
        /// <summary>
        /// Lets DoCheck dispatch at once after start instead of waiting 60 seconds.
        /// </summary>
        private bool boFirstStep = false;




        /// <summary>
        /// Toggles the run. Starting validates that a row is checked, starts DoCheck, configures
        /// the outputs and inputs, selects the first checked row and enables checking. Stopping
        /// zeroes the output, stops the worker and inputs, and clears readings.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {

            int Type_ = 0;
            iStep = 0;

            // The toggle happens first, so the branches below see the new state.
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

            SendMsg(90, (byte)0x27, (byte)0);


            

            if (boStart_Stop)
            {
                // Only validates that a checked row exists. The row is selected again after the
                // instrument is configured.
                bStep = SetNextStep(-1);
                if ((bStep < 0) || (bStep > iStepMax))
                {
                    MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Calling onStart with sender this toggles back to stopped and skips StopOut2.
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }

                SetParamRetom(null);

                lstw.SelectedIndex = -1;
                // No row is current while the outputs are set up, so incoming messages are ignored
                // meanwhile.
                bStep = -1;
 
                boStopCheck = false;

                ThreadCheck = new System.Threading.Thread(DoCheck);
                ThreadCheck.Start();

                double timeout = 5;
                DateTime ststart = DateTime.Now;
                // Waits up to 5 s for the worker to become alive, showing a warning on timeout.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan ts = DateTime.Now - ststart;
                    if (ts.TotalMilliseconds / 1000.0 > timeout)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread check 20 ...");
                }

                if (ThreadCheck.IsAlive)
                {

                    ClearLV();

                    // Checking stays paused during the 500 ms wait and the output setup.
                    boStartCheck = false;
                    Fizm = Uizm = double.MinValue;
                    Upred = -1;

                    {
                        proc.ThreadSleep(500, 50);
                    }


                    Uout = 0;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        SendMsg(10001, 1, string.Format("{0} {1}", "StartOut2(250.0, 0.0, 0)", DateTime.Now));
                    }));

                    StartOut2(250, 0, 0);

                    iCountFreqIzm = 0;
                    StartIn1_U(1, 0, 3);
                    SendMsg(20, 0x3C);
                    // Type_ is always 0 here, so bb is 250.
                    byte bb = (byte)((Type_ == 1) ? 8 : 250);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        SendMsg(10001, 1, string.Format("{0} {1}", "StartIn1_F", DateTime.Now));
                    }));
                    StartIn1_F(1, 0, bb, true, 3);

                    iStep = 2;
                    // Selects the first checked row now that the outputs and inputs are
                    // configured.
                    bStep = SetNextStep(-1);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        SendMsg(10001, 1, string.Format("{0} {2} {1}", "SetNextStep", DateTime.Now, bStep));
                    }));
                    SetEnableDisableButton();
                    // Enables checking. Because boFirstStep is set, DoCheck sends the first prompt
                    // request without waiting 60 seconds.
                    boStartCheck = true;
                    boFirstStep = true;
                    return;
                }
            }
            else
            {
                boFirstStep = false;
                iCountFreqIzm = 0;
                bStep = -1;
                CurrentComm.Visibility = Visibility.Hidden;
                Uout = 0;
                WarОпасноеНапряжение.Visibility = Visibility.Hidden;
                // Sends 0 before Uout becomes double.MinValue, so the output is off while the run
                // is stopped.
                SendMsg(70, 0x22, 0.0);

                Uout = double.MinValue;
                bMsecGo = false;

                lstw.SelectedIndex = -1;
                bStep = -1;

                SetEnableDisableButton();

                boStartCheck = false;
                // Stops the worker and then the inputs.
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();
                // Skipped when onStart is called with sender this, the failed-start path in which
                // the outputs were never started.
                if (!object.Equals(sender, this))
                {
                    StopOut2(0, 15d);
                }
                
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Fizm = Uizm = double.MinValue;
                Upred = -1;

                UpdateListView();

                iStep = 0;


            }
        }

        private void win_Check_20_Loaded(object sender, RoutedEventArgs e)
        {

            
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        /// <summary>
        /// Inverts the checked flag of every row and refreshes each generated row's "cb" checkbox
        /// and the list background.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstw != null)
            {
                for (int k = 0; k < lstw.Items.Count; k++)
                {
                    var lvi = lstw.ItemContainerGenerator.ContainerFromIndex(k) as ListViewItem;
                    var oo = lstw.Items[k] as ListParamProverka_Check_20;
                    if (oo != null)
                    {
                        oo.cbC = !oo.cbC;
                    }

                    if (lvi != null)
                    {
                        var cb = FindByName("cb", lvi, 0) as CheckBox;
                        if (cb != null)
                        {
                            proc.UpdateDataFrameworkElement(cb);
                        }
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
