/*
 * Runs a transmitter frequency check in a WPF window. The operator enters Fпрд, ticks rows and
 * presses Start; onStart then toggles the run, starts the DoCheck worker thread, configures the
 * measuring inputs and selects the first ticked row through SetNextStep. ReceiveMsg brings voltage
 * and frequency readings into Uizm and Fizm through the Dispatcher, switches the measuring range
 * and reacts to discrete-input and warning messages. onSave stores the measured frequency, its
 * deviation from Fпрд and a verdict for the current row, then calls onNext, which moves to the
 * next ticked row or ends the run when none is left. Each row's values live in parameter slots
 * counted from (bNum - 1) * 4, and SetParam, UpdateLV, GetParam and SetStr copy between those
 * slots and the row objects. The volatile flags boStartCheck and boStopCheck coordinate the UI
 * thread with DoCheck: the first pauses its 60-second timer and the second ends its loop.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace R64_PVZL
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using System.Windows.Markup;
    using proc_func_const;

    /// <summary>
    /// Логика взаимодействия для check_20.xaml
    /// </summary>
    public partial class check_20 : CheckMain
    {
        // The last row index the steps may reach: the rows of the table itself (012's list holds one).
        int iStepMax { get { return lstw.Items.Count - 1; } }
        /// <summary>
        /// Backing field of iStep, whose setter also refreshes the backgrounds of the
        /// measured-value boxes.
        /// </summary>
        int _iStep;
        /// <summary>
        /// Backing fields of Uizm, Fizm and Iizm; double.MinValue in them stands for "no reading".
        /// </summary>
        double _Uizm;
        double _Fizm;
        double _Iizm;
        double dFtek;
        /// <summary>
        /// Set to 0 when a row finishes or is skipped, and to double.MinValue when the run stops.
        /// The D1 handler compares it with 10 and DoCheck compares it with 100.
        /// </summary>
        double _Uout;
        /// <summary>
        /// D1 and D2 hold bits 1 and 2 of the last discrete-input status byte. They are written in
        /// ReceiveMsg and read inside a Dispatcher delegate.
        /// </summary>
        volatile byte D1;
        volatile byte D2;
        /// <summary>
        /// True while a run is active; onStart flips it and mirrors it into _Start_Stop and the
        /// Start button.
        /// </summary>
        volatile bool boStart_Stop;
        volatile UInt32 ui32_GenSend;
        volatile UInt32 ui32_MultGet;
        volatile UInt32 ui32_MultSendGet;
        volatile bool boReadyRead_Ampl;
        volatile bool boReadySend_Gen;
        /// <summary>
        /// Runs DoCheck; it is created in onStart and stopped in RequestStopAllThread.
        /// </summary>
        Thread ThreadCheck;
        /// <summary>
        /// boStopCheck ends the DoCheck loop, while boStartCheck only pauses its timer without
        /// ending it.
        /// </summary>
        volatile bool boStopCheck;
        volatile bool boStartCheck;
        /// <summary>
        /// Start of DoCheck's current 60-second period. It is reset for as long as the check is
        /// paused, so only unpaused time counts.
        /// </summary>
        DateTime startTime_;
        volatile bool bMsecGo;
        /// <summary>
        /// Counts readings in the D1 handler whose ratio to Upred stayed within 5 %; after five of
        /// them the row is recorded.
        /// </summary>
        int iCount;
        /// <summary>
        /// Set while the start-transmitter prompt is open, and by onStart at start, so the 171/76
        /// message opens no second box.
        /// </summary>
        bool boMess;
        /// <summary>
        /// Voltage readings since Upred was last refreshed.
        /// </summary>
        int iCountU;
        /// <summary>
        /// Frequency messages since the last range check; readings are discarded until it reaches
        /// 2.
        /// </summary>
        int iCountFreqIzm;

        double Umin = Constants.MIN_U_GEN_2_DC;
        double Umax = Constants.MAX_U_GEN_2_DC;
        /// <summary>
        /// With Ustep 2.0, the D1 handler needs Uout above 5 * 2 = 10.
        /// </summary>
        double Ustep = 2.0;
        double dUmin = 110.0;
        SolidColorBrush BG_Active_Step = Brushes.Red;
        SolidColorBrush BGlv = Brushes.AliceBlue;
        double StepU = 1.0;
        /// <summary>
        /// Reference voltage for the stability ratio. -1 means there is no reference yet, so the
        /// next voltage reading sets it.
        /// </summary>
        double Upred = -1.0;

        /// <summary>
        /// Builds the window in its idle state: no readings, no active row, and buttons matching
        /// that state.
        /// </summary>
        public check_20()
        {   
            // Makes the window's own properties the binding source.
            this.DataContext = this;
            
            // инициализируем массив строк
            _Param = new String[300];
            Uout = double.MinValue;
            InitializeComponent();

            sbRetomHFConnect = spButton;

            // Set after InitializeComponent, because its setter touches tbFizm and tbUizm, which
            // InitializeComponent creates.
            iStep = 0;

            double _Uizmard= Uizm = Iizm = double.MinValue;
            Fizm = _Uizmard;

            Upred = -1;

            Uout = double.MinValue;
            // -1 means no row is active, so SetEnableDisableButton disables Back, Next and Save.
            bStep = -1;

            SetEnableDisableButton();
        }

        /// <summary>
        /// Registers the window with the given mediator and starts in the stopped state.
        /// </summary>
        public check_20(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);

            Start_Stop = boStart_Stop = false;
        }

        /// <summary>
        /// Marks the dialog as accepted in both DialogResult and Result before closing.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;

            Close();
        }

        /// <summary>
        /// Every control or binding update here goes through Dispatcher.Invoke, so the handler
        /// works from any thread. Each Invoke blocks the caller until the UI thread has run the
        /// delegate.
        /// </summary>
        public override void ReceiveMsg(Int64 message, Int64 command,
            Object oParam1, Object oParam2,
            Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // The base class handles the message first; everything after this is skipped while the
            // window is hidden.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (this.IsVisible == false) return;

            TypeCode tc1 = (oParam1 != null) ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
            TypeCode tc2 = (oParam2 != null) ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty;
            TypeCode tc3 = (oParam3 != null) ? Type.GetTypeCode(oParam3.GetType()) : TypeCode.Empty;

            switch (message)
            {
                case 121: // Сообщение от измерительных преобразователей (генератора и индикатора)
                    switch (command)
                    {
                        case 35: // результат измерения напряжения
                            // Voltage readings count only during a run that has an active row.
                            if (!this.IsVisible || !boStart_Stop || bStep < 0) break;
                            {
                                DrvRetHF64.RetomHF64_Parameters hf64Parameters = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                // A reading taken while ADC1's bPredel is 1 is dropped; the
                                // frequency handler switches the range in that case.
                                if (hf64Parameters != null && hf64Parameters.ADC1.ParamADC.bPredel == 1) return;

                                // Voltage readings are ignored until the second frequency message
                                // after a range check.
                                if (iCountFreqIzm < 2) return;

                                double _dU__ = double.MinValue;
                                if (oParam1 == null) break;

                                if (tc1 == TypeCode.UInt64)
                                {
                                    UInt64 value = (UInt64)oParam1;
                                    // A UInt64 value becomes sqrt(value / DIV_RMS_ADC1), since
                                    // message is 121 in this branch. A Double value is taken as it
                                    // is.
                                    _dU__ = Math.Sqrt(value / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (tc1 == TypeCode.Double)
                                {
                                    _dU__ = (Double)oParam1;
                                }

                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    // Upred takes the previous Uizm, before the new reading is
                                    // stored, when there is no reference or on every seventh
                                    // reading. After a refresh, iCountU climbs 1 to 6 over the
                                    // next six readings and the one after resets it. The D1
                                    // handler compares new readings with this lagging reference.
                                    if (iCountU > 5 || Upred < 0)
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
                            break;

                        case 72: // результат измерения частоты
                            if (!this.IsVisible || !boStart_Stop || bStep < 0) break;
                            {
                                DrvRetHF64.RetomHF64_Parameters hf64Parameters = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                // Every seventh frequency message is used only to choose the
                                // range: iCountFreqIzm counts 1 to 6 and the next one exceeds 5.
                                // That message is not stored as a reading.
                                if (iCountFreqIzm > 5)
                                {
                                    iCountFreqIzm = 0;
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        // If ADC1 reports bPredel 1, iStep becomes 1 and command
                                        // 15 is sent with 2, then command 56 with 48, a 500 ms
                                        // wait and command 45. Otherwise iStep becomes 2 and
                                        // command 15 gets 1 before the same command 56 and wait.
                                        // These waits run on the UI thread.
                                        if (hf64Parameters != null && hf64Parameters.ADC1.ParamADC.bPredel == 1)
                                        {
                                            iStep = 1;
                                            SendMsg(20, 15, (byte)2);
                                            SendMsg(20, 56, (UInt32)48);
                                            proc.ThreadSleep(500.0, 50);
                                            SendMsg(20, 45);
                                            return;
                                        }
                                        iStep = 2;
                                        SendMsg(20, 15, (byte)1);
                                        SendMsg(20, 56, (UInt32)48);
                                        proc.ThreadSleep(500.0, 50);
                                    }));
                                    break;
                                }

                                iCountFreqIzm++;
                                // When bPredel is 2, command 45 is sent and this reading is
                                // dropped.
                                if (hf64Parameters != null && hf64Parameters.ADC1.ParamADC.bPredel == 2)
                                {
                                    SendMsg(20, 45);
                                    return;
                                }
                            }

                            // Right after a range check the counter is 1, so the first message
                            // after the check is also dropped.
                            if (iCountFreqIzm < 2) return;
                            if (oParam1 == null) break;

                            // A byte[] reports TypeCode.Object. Bytes 3 to 6 are combined into a
                            // 32-bit count with proc.MakeUInt16 and proc.MakeUInt32.
                            if (tc1 == TypeCode.Object)
                            {
                                byte[] data = (byte[])oParam1;
                                if (data.Length > 6)
                                {
                                    UInt16 lo = proc.MakeUInt16(data[4], data[3]);
                                    UInt16 hi = proc.MakeUInt16(data[6], data[5]);
                                    UInt32 N = proc.MakeUInt32(hi, lo);
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        // Counts of 500 or less are ignored and Fizm keeps its
                                        // last value; the Double branch below applies the same
                                        // limit.
                                        if (N > 500) Fizm = N;
                                    }));
                                }
                            }
                            else if (tc1 == TypeCode.Double)
                            {
                                double data = (double)oParam1;
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (data > 500.0) Fizm = data;
                                }));
                            }
                            break;
                    }
                    break;

                case 171:
                    switch (command)
                    {
                        // Shows the start-transmitter prompt only during a run with an active row
                        // and while boMess is clear.
                        case 76:
                            if (this.IsVisible && boStart_Stop && bStep >= 0 && !boMess)
                            {
                                // The DoCheck timer is paused while the modal box is up, because
                                // Invoke blocks this thread until the operator presses OK.
                                boStartCheck = false;
                                String stM = "Запустите передатчик";

                                boMess = true;
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    proc_func_const.MessageBoxEx.Show(
                                        stM, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 1073741823u, false);
                                    WarОпасноеНапряжение.Visibility = Visibility.Visible;
                                }));

                                boMess = false;

                                // After OK, the stability count restarts and the timer resumes
                                // from zero.
                                iCount = 0;
                                boStartCheck = true;
                            }
                            break;
                    }
                    break;

                case 190: // Firmware
                    switch (command)
                    {
                        case 44: // 										020C — чтение статуса входных дискретных сигналов.
                            if (oParam1 != null)
                            {
                                TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                                // A payload that is not a Byte counts as 0, so both inputs read as
                                // off.
                                Byte val = 0x00;
                                if (tc == TypeCode.Byte)
                                {
                                    val = (Byte)oParam1;
                                }
                                D1 = (byte)proc_func_const.proc.GetBit((UInt32)val, 1);
                                D2 = (byte)proc_func_const.proc.GetBit((UInt32)val, 2);

                                if (boStart_Stop)
                                {
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        // Tested again inside the delegate because a stop can
                                        // happen before the UI thread runs it.
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = (D1 == 1)? true : false;
                                            inD2.IsChecked = (D2 == 1) ? true : false;
                                        }
                                    }));
                                }



                                if (this.IsVisible && boStart_Stop && bStep >= 0)
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        // With D1 set and Uout above 10, the row is recorded only
                                        // once the voltage holds steady. Each of the first five
                                        // calls counts only if Uizm / Upred lies between 0.95 and
                                        // 1.05, otherwise it returns without counting; the call
                                        // after those five records the row. Example: Upred 100 and
                                        // Uizm 104 give 1.04, which counts; Uizm 106 gives 1.06,
                                        // which does not.
                                        if (D1 == 1 && Uout > 5.0 * Ustep)
                                        {
                                            if (iCount < 5)
                                            {
                                                // The timer stays paused while the readings settle.
                                                boStartCheck = false;
                                                double Kx = Uizm / proc_func_const.proc.CheckZero(Upred, 0.000001);
                                                if (Kx > 1.05 || Kx < 0.95) return;
                                                iCount++;
                                            }
                                            else
                                            {
                                                // Writes Uizm into all three result slots of row
                                                // bStep, shows it, and moves to the next ticked row.
                                                iCount = 0;
                                                Uout = 0;
                                                SetStr(bStep, Uizm.ToString());

                                                UpdateLV();
                                                GoNextStep();
                                                boStartCheck = true;
                                            }

                                        }
                                        else
                                        {
                                            // Without D1, or with Uout at most 10, the count
                                            // restarts and the timer runs.
                                            boStartCheck = true;
                                            iCount = 0;
                                        }
                                    }));
                            }
                            break;
                    }
                    break;
            }

            if (oParam1 != null)
            {
                TypeCode tc;
                switch (tc = Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Int64:
                        {
                            Int64 val = (Int64)oParam1;
                            break;
                        }
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Double:
                        {
                            Double val = (Double)oParam1;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Raising the flag lets the DoCheck loop exit on its own. Join then waits up to 100 ms,
        /// after which Abort raises ThreadAbortException in the thread if it is still running.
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


        bool  _Start_Stop;
        /// <summary>
        /// Exposes the run state for binding, and its setter refreshes btnStartStop. onStart writes
        /// _Start_Stop directly and sets the button itself.
        /// </summary>
        public bool  Start_Stop {

            get { return _Start_Stop; }
            set { 
                _Start_Stop = value; 
                proc.UpdateDataFrameworkElement((FrameworkElement)btnStartStop);
            }
        }


        /// <summary>
        /// Worker loop of ThreadCheck; it runs until boStopCheck is set. While boStartCheck is
        /// false it sleeps and keeps resetting startTime_, so a period is 60 s of unpaused time; a
        /// pause after 45 s starts the count again from 0. When a period passes, the UI thread
        /// clears Uout above 100 and skips to the next row via onNext, counts ui32_MultSendGet, and
        /// restarts the period.
        /// </summary>
        public void DoCheck()
        {
            double sec = 60;      // период обновления исчисляется в секундах
            startTime_ = DateTime.Now;

            #region
            while (boStopCheck == false)
            {
                if (boStartCheck == false)
                {
                    proc.ThreadSleep(20.0, 50);
                    startTime_ = DateTime.Now;
                }
                else
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > sec)
                {
                    // boReadySend_Gen is raised and boReadyRead_Ampl lowered for the duration of
                    // the UI call.
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        boReadySend_Gen = false;
                        if (Uout > 100)
                        {
                            Uout = 0;
                            onNext(null, null);
                        }
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }));
                }
            }
            #endregion
        }
        /// <summary>
        /// Moves to the next ticked row after bStep. If none remains, onStart, called while the run
        /// is on, toggles it off and the readings become "no reading". Otherwise the readings are
        /// zeroed and Upred is cleared, so the new row's first voltage reading becomes the
        /// reference.
        /// </summary>
        private void GoNextStep()
        {
            bStep = SetNextStep(bStep);
            if (bStep < 0 || bStep > iStepMax)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                Fizm = Uizm = double.MinValue;
            }
            else
            {
                Fizm = Uizm = 0.0;
                Upred = -1;
                proc.ThreadSleep(20.0, 50);
            }
        }

        /// <summary>
        /// Returns the first row after b whose cbC is ticked, or -1 if there is none; b = -1 starts
        /// from the top. Example: with ticks [true, false, true] and b = 0, the result is 2. It
        /// also stores the result in bStep, shows the step caption only when a row was found, and
        /// selects and scrolls to that row, so it must run on the UI thread.
        /// </summary>
        int SetNextStep(int b)
        {
            int NextStep = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++) 
                {
                    ListViewItem trg1 = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListViewItem trg2 = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i]) as ListViewItem;

                    ListParamProverka_Check_20 tmp = lstw.Items[i] as ListParamProverka_Check_20;

                    // NextStep < 0 keeps only the first match; later rows are still scanned but
                    // ignored.
                    if (NextStep < 0 && i > b &&
                        tmp != null &&
                        tmp.cbC)
                    {
                        NextStep = i;
                        string tx = String.Format("Текущий шаг: Проверка частоты передатчика");

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            CurrentComm.Text = tx;
                            proc.UpdateDataFrameworkElement((FrameworkElement)CurrentComm);

                            CurrentComm.Visibility = System.Windows.Visibility.Visible;
                            proc.UpdateVisibleDataFrameworkElement((FrameworkElement)CurrentComm);
                        }));
                    }
                }
                bStep = NextStep;

                if (bStep < 0)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        CurrentComm.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }

                lstw.SelectedIndex = NextStep;
                lstw.ScrollIntoView(lstw.SelectedItem);

            }

            return NextStep;
        }

        /// <summary>
        /// Toggles the run; the same handler serves Start and Stop, and GoNextStep and onNext call
        /// it with null to end a run. Start launches DoCheck, waits for the thread and asks the
        /// operator to start the transmitter. OK clears the results, configures the inputs and
        /// selects the first ticked row; Cancel reports the failure and queues a second toggle back
        /// to stopped. Stop clears state, ends the thread and stops the inputs.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            // Fixed at 1, so the frequency divider below is always 8.
            int iFreqMode = 1;
            iStep = 0;

            boStart_Stop = !boStart_Stop;
            // Editing controls are disabled for the whole run and re-enabled on stop.
            tbFprd.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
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
                SetParamRetom(null);

                lstw.SelectedIndex = -1;
                bStep = -1;

                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();

                double TimeOut_ = 5.0;
                DateTime T = DateTime.Now;
                // Spins until the thread reports it is alive, writing a console line on each pass;
                // after 5 s it warns and goes on.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan diff = DateTime.Now - T;
                    if (diff.TotalMilliseconds / 1000 > TimeOut_)
                    {
                        System.Windows.MessageBox.Show("Запуск процедуры измерения не удался" + "\n" + "Работоспособность программы не гарантируется",
                                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    System.Console.WriteLine("CDrvRetom: Ждём запуска thread check 20 ...");
                }

                String stM = "Запустите передатчик";

                // The prompt appears only if the thread started; otherwise the run is undone as on
                // Cancel.
                if (ThreadCheck.IsAlive && System.Windows.MessageBox.Show(stM
                    , "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    ClearLV();

                    // The timer stays paused while the inputs are configured and resumes only once
                    // the first row is selected.
                    boStartCheck = false;
                    Fizm = Uizm = double.MinValue;
                    Upred = -1;

                    // boMess keeps a 171/76 warning from opening an extra box, and the counter
                    // restart means the first frequency readings are discarded.
                    boMess = true;
                    iCountFreqIzm = 0;

                    StartIn1_U((byte)1, (byte)0, 3);
                    SendMsg(20, 60);

                    byte bFreqDiv = (byte)(iFreqMode == 1 ? 8 : 250);
                    StartIn1_F((byte)1, (byte)0, bFreqDiv, true, 3);

                    iStep = 2;
                    // If no row is ticked, bStep stays -1, and ReceiveMsg ignores every reading
                    // until Stop.
                    bStep = SetNextStep(-1);
                    SetEnableDisableButton();
                    boStartCheck = true;
                }
                else
                {
                    Uout = double.MinValue;

                    boStartCheck = false;
                    boStopCheck = true;

                    // BeginInvoke defers these calls until the current handler returns; the queued
                    // onStart then flips boStart_Stop back to false and runs the stop branch.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg(10001, 1, "ПВЗЛ проверка частоты передатчика не запустилась");
                    }));

                    (this as DrvRetHF64.WindowPribor).RequestStopAllThread();

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        onStart(null, null);

                        bStep = -1;
                        lstw.SelectedIndex = -1;
                    }));
                }
            }
            else
            {
                // Resets the row, warning and readings, stops the worker, then turns off automatic
                // discrete-input reporting and the input-1 measurement.
                iCountFreqIzm = 0;
                bStep = -1;
                CurrentComm.Visibility = System.Windows.Visibility.Hidden;
                Uout = 0;
                WarОпасноеНапряжение.Visibility = System.Windows.Visibility.Hidden;

                Uout = double.MinValue;

                bMsecGo = false;

                lstw.SelectedIndex = -1;
                bStep = -1;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                (this as DrvRetHF64.WindowPribor).RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();

                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Fizm = Uizm = double.MinValue;
                Upred = -1;
                UpdateListView();
                iStep = 0;
            }
        }

        public override void SetParam(PVZL_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            // Fпрд is entered in this window and kept in slot 4 (P20-4); the passport holds only Fпрм.
            double dTemp;
            // Going through dFprd also validates the value and refreshes the rows. Text that fails
            // to parse leaves double.MinValue, which CheckFreq then judges.
            dFprd = proc.DoubleTryParse(Param4, out dTemp) ? dTemp : double.MinValue;
            if (lstw == null) return;
            PVZL_Param_Check_20_R PP_ = (PVZL_Param_Check_20_R)lstw.DataContext;
            if (PP_ != null)
            {
                // The table is filled with 012's list (one row "3-4"). Each row then loads its stored
                // verdict, deviation and frequency, and the nominal frequency column is refreshed.
                PP_.AddElements(CommandFreq);
                foreach (ListParamProverka_Check_20 p_ in from pp in PP_ where pp != null select pp)
                {
                    p_.Col_1 = Fprd.ToString();
                    // Row slots are counted from (bNum - 1) * 4: slot 1 is the verdict (Col_5), 2
                    // the deviation (Col_3), 3 the measured frequency (Col_4) and 4 Fпрд (Col_1).
                    // Row 1 uses slots 1 to 4, row 2 slots 5 to 8.
                    p_.Col_5 = GetParam((UInt32)(1 + (p_.bNum - 1) * 4));
                    p_.Col_3 = GetParam((UInt32)(2 + (p_.bNum - 1) * 4));
                    p_.Col_4 = GetParam((UInt32)(3 + (p_.bNum - 1) * 4));
                }
            }

            // Selects the level radio button from Param33.
            rb_Set();
            
        }

        /// <summary>
        /// Copies the stored slots back into every row and re-reads the row text boxes, so values
        /// written with SetStr become visible.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {

                PVZL_Param_Check_20_R PP_ = (PVZL_Param_Check_20_R)lstw.DataContext;
                if (PP_ != null)
                {
                    foreach (ListParamProverka_Check_20 p_ in from pp in PP_ where pp != null select pp)
                    {
                        p_.Col_1 = Fprd.ToString();
                        p_.Col_5 = GetParam((UInt32)(1 + (p_.bNum - 1) * 4));
                        p_.Col_3 = GetParam((UInt32)(2 + (p_.bNum - 1) * 4));
                        p_.Col_4 = GetParam((UInt32)(3 + (p_.bNum - 1) * 4));
                    }
                }

                UpdateListView();
            }
        }

        /// <summary>
        /// Marks only ticked rows as "не изм." in all three result slots; unticked rows keep their
        /// results. UpdateLV then shows the change.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null) return;

            PVZL_Param_Check_20_R PP_ = (PVZL_Param_Check_20_R)lstw.DataContext;
            if (PP_ != null)
            {
                foreach (ListParamProverka_Check_20 p_ in from pp in PP_ where pp != null && pp.cbC select pp)
                {
                    SetStr((p_.bNum - 1), "не изм.");
                }
            }

            UpdateLV();
        }

        /// <summary>
        /// Writes result text for the zero-based row index. With twoindex -1, all three result
        /// slots get str; 0 writes slot 3 (frequency), 1 slot 2 (deviation), 2 slot 1 (verdict),
        /// and any other value writes nothing. Example: index 1 with twoindex 0 writes slot 7. Slot
        /// 4, Fпрд, is never touched here.
        /// </summary>
        void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((UInt32)(1 + index * 4), str);
                SetParam((UInt32)(2 + index * 4), str);
                SetParam((UInt32)(3 + index * 4), str);
            }
            else
            {
                switch (twoindex)
                {
                    case 0:
                        SetParam((UInt32)(3 + index * 4), str);
                        break;
                    case 1:
                        SetParam((UInt32)(2 + index * 4), str);
                        break;
                    case 2:
                        SetParam((UInt32)(1 + index * 4), str);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies row columns into the slots before the base builds its result, the reverse of
        /// UpdateLV. It also stores Col_1 in slot 4, so SetParam can read Fпрд back from Param4.
        /// </summary>
        public override PVZL_Param_and_Result GetParam()
        {
            if (lstw != null)
            {
                PVZL_Param_Check_20_R PP_ = (PVZL_Param_Check_20_R)lstw.DataContext;
                if (PP_ != null)
                {
                    foreach (ListParamProverka_Check_20 p_ in from pp in PP_ where pp != null select pp)
                    {
                        SetParam((UInt32)(1 + (p_.bNum - 1) * 4), p_.Col_5);
                        SetParam((UInt32)(2 + (p_.bNum - 1) * 4), p_.Col_3);
                        SetParam((UInt32)(3 + (p_.bNum - 1) * 4), p_.Col_4);
                        SetParam((UInt32)(4 + (p_.bNum - 1) * 4), p_.Col_1);
                    }
                }
            }

            return base.GetParam();
        }

        /// <summary>
        /// ReceiveMsg sets it to 1 or 2 from the range check, and onStart sets it to 2 or 0. The
        /// setter refreshes the background bindings of tbFizm and tbUizm.
        /// </summary>
        public int iStep
        {
            get { return _iStep; }
            set 
            { 
                _iStep = value;
                proc.UpdateBGDataFrameworkElement((FrameworkElement)tbFizm);
                proc.UpdateBGDataFrameworkElement((FrameworkElement)tbUizm);
            }
        }
        
        /// <summary>
        /// The setter stores Fprd, refreshes its text box, re-validates so Start is enabled or
        /// disabled, and copies the value into each row's Col_1.
        /// </summary>
        public double dFprd
        {
            get { return Fprd; }
            set
            {
                Fprd = value;
                proc.UpdateDataFrameworkElement(tbFprd);
                CheckErrorsParam();
                UpdateLV();
            }
        }

        // Start is enabled only while Fпрд lies inside dF1min to dF1max.
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            bool boOk = CheckFreq(Fprd);
            // btnStartStop can still be null if this runs before the window's controls exist.
            if (btnStartStop != null) btnStartStop.IsEnabled = boOk;
            return boOk;
        }

        /// <summary>
        /// The setters of Uizm and Fizm push each new value, including the double.MinValue "no
        /// reading", to tbUizm and tbFizm.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement((FrameworkElement)tbUizm);
            }
        }
        public double Fizm
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement((FrameworkElement)tbFizm);
            }
        }
        public double Iizm
        {
            get { return _Iizm; }
            set {_Iizm = value;}
        }

        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
            }
        }
        
        /// <summary>
        /// Depth-first search of the visual tree from root, root included, using an explicit stack.
        /// It returns the match found after skipping bSkip earlier ones, or null. Children are
        /// pushed in order and popped last first, so later siblings' subtrees are searched first
        /// and bSkip counts matches in that order. Only FrameworkElement children are descended.
        /// </summary>
        FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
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
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes the bindings of the first five elements named "tb" in each row container.
        /// ContainerFromIndex gives null for rows without a generated container, and those rows are
        /// skipped. Each lookup walks the row's tree again.
        /// </summary>
        void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem trg1 = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (trg1 != null)
                    {
                        var s1 = trg1.Content;

                        TextBox tb5 = FindByName("tb", trg1, 4) as TextBox;
                        if (tb5 != null)
                        {
                            proc.UpdateDataFrameworkElement(tb5);
                        }

                        TextBox tb3 = FindByName("tb", trg1, 3) as TextBox;
                        if (tb3 != null)
                        {
                            proc.UpdateDataFrameworkElement(tb3);
                        }

                        TextBox tb2 = FindByName("tb", trg1, 2) as TextBox;
                        if (tb2 != null)
                        {
                            proc.UpdateDataFrameworkElement(tb2);
                        }

                        TextBox tb1 = FindByName("tb", trg1, 1) as TextBox;
                        if (tb1 != null)
                        {
                            proc.UpdateDataFrameworkElement(tb1);
                        }
                        
                        TextBox tb = FindByName("tb", trg1, 0) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no active row, Back, Next and Save are disabled and the step caption is hidden; row
        /// 0 disables only Back. Ok and Cancel stay disabled while a row is active or a run is on.
        /// </summary>
        void SetEnableDisableButton()
        {
            bool boBack = true, boNext = true, boSave = true, boOk = true, boCancel = true;
            if (bStep < 0)
            {
                CurrentComm.Visibility = System.Windows.Visibility.Hidden;

                boBack = boNext = boSave = false;
            }
            else
                if (bStep == 0 )
                {
                    boBack = false;
                }
                else
                    if (lstw != null && lstw.Items != null)
                    {
                        int end = lstw.Items.Count;
                        if (bStep == end)
                        {
                            boNext = false;
                        }
                    }
            btnBack.IsEnabled = boBack;
            btnNext.IsEnabled = boNext;
            btnSave.IsEnabled = boSave;
            if (bStep >= 0 || boStart_Stop == true)
            { boOk = boCancel = false; }
            btnOk.IsEnabled = boOk;
            btnCancel.IsEnabled = boCancel;
        }

        /// <summary>
        /// Steps bStep back by one, never below 0 and without regard to ticks, then updates the
        /// buttons.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (this.bStep > 0)
            {
                bStep--;
            }
            SetEnableDisableButton();
        }

        /// <summary>
        /// Advances to the next ticked row, clears Uout and the danger warning, and ends the run
        /// through onStart when no row is left. It is called by the button, by onSave and by
        /// DoCheck's UI call.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            bStep = SetNextStep(bStep);

            // Called from the UI thread, Invoke runs the delegate at once.
            this.Dispatcher.Invoke((Action)(() =>
            {
                Uout = 0;
                WarОпасноеНапряжение.Visibility = System.Windows.Visibility.Hidden;
            }));

            SetEnableDisableButton();

            if (bStep < 0 || bStep > iStepMax)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                Fizm = Uizm = double.MinValue;
            }
        }
                
        /// <summary>
        /// Stores the current readings as the results of row bStep and moves on via onNext.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double Pt = double.MinValue;
            double Pt_ = double.MinValue;


            // If Uizm is in volts, Pt is the power into 75 ohms in watts and Pt_ the same power in
            // dBm. For Uizm 10, Pt is 1.333 and Pt_ is about 31.25.
            Pt = Uizm * Uizm / 75.0;
            Pt_ = 10 * Math.Log10(1000 * proc.CheckZero(Pt, 0.000001));

            


            if (lstw == null) return;

            PVZL_Param_Check_20_R PP_ = (PVZL_Param_Check_20_R)lstw.DataContext;

            // PP_.Count > bStep keeps the index inside the list.
            if ((PP_ != null) && (PP_.Count > bStep))
            {
                ListParamProverka_Check_20 pp_ = PP_[bStep];
                if (pp_ != null)
                {
                    // The measured frequency goes to slot 3 and the signed deviation to slot 2;
                    // Fизм 995 with Fprd 1000 gives -5.
                    SetStr((pp_.bNum - 1), Fizm.ToString(), 0);
                    double tmp = Fizm - Fprd;
                    SetStr((pp_.bNum - 1), tmp.ToString(), 1);
                    // The verdict uses a fixed 10 Hz band on the absolute deviation. For example,
                    // Fизм 1010 against Fprd 1000 gives 10 and is in tolerance, while 1010.5 gives
                    // 10.5 and is not.
                    SetStr((pp_.bNum - 1), Math.Abs(tmp) > 10.0 ? "не в допуске " : "в допуске", 2);
                    
                }
            }
            // The results are shown before onNext moves to the next ticked row or ends the run.
            UpdateLV();
            onNext(null, null);
        }

        /// <summary>
        /// Index of the active row in lstw, or -1 when there is none; SetNextStep, onBack and
        /// onStart change it.
        /// </summary>
        public int bStep 
        {  
            get; set; 
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Ticks rb0, rb1 or rb2 according to the first of "220", "110" and "24" found in Param33,
        /// checked in that order, so "110/24" selects rb1. A missing or unmatched text selects rb0,
        /// and rb3 is always cleared because iUz only takes 0 to 2.
        /// </summary>
        void rb_Set()
        {
            bool rb0_ = false, rb1_ = false, rb2_ = false, rb3_ = false;
            int iUz = 0;
            if (Param33 != null)
            {
                if (Param33.IndexOf("220") != -1)
                {
                    iUz = 0;
                }
                else
                    if (Param33.IndexOf("110") != -1)
                    {
                        iUz = 1;
                    }
                    else
                        if (Param33.IndexOf("24") != -1)
                        {
                            iUz = 2;
                        }
            }

            switch (iUz)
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

        private void win_Check_20_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Inverts the tick of every row. It then refreshes each generated row's first element
        /// named "cb" and the list's background binding.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem trg1 = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_20 tmp = lstw.Items[i] as ListParamProverka_Check_20;
                    if (tmp != null)
                    {
                        tmp.cbC = !tmp.cbC;
                    }
                    if (trg1 != null)
                    {
                        CheckBox cb = FindByName("cb", trg1, 0) as CheckBox;
                        if (cb != null)
                        {
                            proc.UpdateDataFrameworkElement(cb);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement((FrameworkElement)lstw);
            }
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
