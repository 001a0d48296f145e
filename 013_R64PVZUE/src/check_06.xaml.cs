/*
 * Runs a stepped measurement check in a WPF window: each checked row of a table is a step, and it
 * is filled with a measured voltage and frequency that arrive as messages. ReceiveMsg stores
 * frequency and voltage readings in Fizm and Uizm. When input bit D1 is set, Uout is above 10 and
 * the voltage has stayed within 5 % of a reference for enough input reports, the reading is
 * written into the current row and GoNextStep moves to the next checked row or ends the run.
 * onStart toggles the run, clears the measured cells and picks the first step, while onSave and
 * onNext let the user record and advance by hand. Row values live in numbered parameter slots that
 * SetParam, UpdateLV, SetStr and GetParam copy to and from the row columns, and UI changes made
 * from message handlers go through Dispatcher.Invoke.
 */
namespace R64_PVZU_E
{
    using DrvRetHF64;
    using proc_func_const;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    public partial class check_06 : CheckMain
    {
        /// <summary>
        /// Highest step index allowed; GoNextStep and onNext end the run when the next step is
        /// below 0 or above 2.
        /// </summary>
        private const byte iStepMax = 2;

        /// <summary>
        /// Backing fields for the readings; double.MinValue serves as the "no reading yet" value
        /// set by the constructor, onStart and GoNextStep.
        /// </summary>
        private double _Uizm;
        private double _Fizm;
        private double _Iizm;
        private double dFtek;
        private double _Uout;

        /// <summary>
        /// The setter calls UpdateDataFrameworkElement on tbUizm after every assignment; it touches
        /// a control, so ReceiveMsg assigns it inside Dispatcher.Invoke.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbUizm);
            }
        }

        public double Fizm
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc_func_const.proc.UpdateDataFrameworkElement(tbFizm);
            }
        }

        /// <summary>
        /// Iizm and Uout have plain setters and refresh no control, unlike Uizm and Fizm.
        /// </summary>
        public double Iizm
        {
            get { return _Iizm; }
            set
            {
                _Iizm = value;
            }
        }
        /// <summary>
        /// Gates step completion in the input handler: a step is recorded only while Uout exceeds 5
        /// * Ustep; it is 0 at run start and after each recorded step, and double.MinValue when
        /// stopped.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
            }
        }
        /// <summary>
        /// Voltage limits are taken from shared constants and converted to double once, at
        /// construction.
        /// </summary>
        double Umin = (double)proc_func_const.Constants.MIN_U_GEN_2_DC;
        double Umax = (double)proc_func_const.Constants.MAX_U_GEN_2_DC;
        /// <summary>
        /// Ustep scales the completion threshold in ReceiveMsg: 5 * 2 gives 10.
        /// </summary>
        double Ustep = (double)2;
        double dUmin = (double)110;
        
        SolidColorBrush BG_Active_Step = Brushes.Red;
        SolidColorBrush BGlv = Brushes.AliceBlue;

        /// <summary>
        /// Upred is the reference voltage for the stability ratio; -1 means no reference, and the
        /// next voltage reading then takes the previous Uizm as the new reference.
        /// </summary>
        double StepU = 1;
        double Upred = -1;

        /// <summary>
        /// Sets up bindings, hooks list container generation and leaves the window in the idle
        /// state with no step and no readings.
        /// </summary>
        public check_06()
        {
            // Bindings in the XAML resolve against this window's own properties.
            DataContext = this;

            // 300 parameter slots; row bNum uses slots 1 + (bNum-1)*3 to 3 + (bNum-1)*3.
            _Param = new string[300];
            Uout = (double)Double.MinValue;

            // Named controls such as spButton and lstw exist only after InitializeComponent, so
            // the assignments below must follow it.
            InitializeComponent();

            #region .............................
            // The base class field sbRetomHFConnect gets the window's spButton.
            sbRetomHFConnect = spButton;
            #endregion  

            #region .............................
            // BindConv should run once row containers exist, because row text boxes are created
            // only by the container generator.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
            #endregion  

            // The chained assignment runs each setter, so tbUizm and tbFizm are refreshed with the
            // marker value.
            Fizm = Uizm = Iizm = (double)double.MinValue;
            Upred = -1;
            Uout = (double)double.MinValue;

            // bStep -1 means no active step; SetEnableDisableButton then disables Back, Next and
            // Save.
            bStep = -1;
            SetEnableDisableButton();
        }
        /// <summary>
        /// Fires on every generator status change; BindConv runs both while containers are being
        /// generated and after they are generated, so it can run several times.
        /// </summary>
        void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null)
                if ((lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) || (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then attaches the mediator used for
        /// messaging.
        /// </summary>
        public check_06(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);
            // Start_Stop goes through its setter so btnStartStop is refreshed; boStart_Stop is the
            // flag the handlers test.
            Start_Stop = boStart_Stop = false;
        }
        // кнопка Ok на форме
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both the WPF DialogResult and the base Result before closing.
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Handles replies and input reports from the mediator; the base handler always runs first,
        /// and nothing else happens while the window is hidden.
        /// </summary>
        public override void ReceiveMsg(long message, long command, Object oParam1, Object oParam2,
            Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!IsVisible)
                return;
            // A null parameter maps to TypeCode.Empty, so the branches below never call GetType on
            // null.
            TypeCode TC_oParam1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
            TypeCode TC_oParam2 = (oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType()));
            TypeCode TC_oParam3 = (oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType()));

            // Replies under message 121 are used only while a run is active and a step is
            // selected; otherwise they are ignored.
            if (message == 121) // многофункциональный АЦП #1 сообщ. ответ команда чтения
            {
                if ((command == 72) && IsVisible && boStart_Stop && (bStep>=0))// КОМАНДА 72 - прочитать частоту
                {
                    if (oParam1 != null)
                        if (TC_oParam1 == TypeCode.Object)
                        {
                            // An Object type code is treated as a raw byte reply; Length > 6
                            // ensures index 6 exists before the two 16-bit words from bytes 3–4
                            // and 5–6 are joined by MakeUInt32.
                            byte[] Buffer = (byte[])oParam1;
                            if (Buffer.Length > 6)
                            {
                                UInt16 Fl = proc_func_const.proc.MakeUInt16(Buffer[4], Buffer[3]);
                                UInt16 Fh = proc_func_const.proc.MakeUInt16(Buffer[6], Buffer[5]);
                                UInt32 NF = proc_func_const.proc.MakeUInt32(Fh, Fl);
                                // Fizm's setter touches tbFizm, so the assignment is marshalled to
                                // the UI thread; Invoke blocks this caller until it runs.
                                Dispatcher.Invoke((Action)(() => { Fizm = NF; }));
                            }
                        }
                        else
                            if (TC_oParam1 == TypeCode.Double)
                            {
                                Dispatcher.Invoke((Action)(() =>
                                {
                                    Fizm = (double)oParam1;
                                }));
                            }
                    
                }
                else if ((command == 35) && IsVisible && boStart_Stop && (bStep >= 0))
                {
                    // Stays double.MinValue when the parameter is neither UInt64 nor Double, so
                    // Uizm then shows the no-reading marker.
                    double _dU__ = double.MinValue;

                    if (oParam1 != null)
                    {
                        if (TC_oParam1 == TypeCode.UInt64)
                        {
                            UInt64 conv = (UInt64)oParam1;
                            // Inside this branch message is always 121, so the divisor is always
                            // DIV_RMS_ADC1; for example, conv / divisor = 2500 gives 50.
                            _dU__ = Math.Sqrt(conv / (message == 121 ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                        }
                        if (TC_oParam1 == TypeCode.Double)
                        {
                            _dU__ = (double)oParam1;
                        }
                        Dispatcher.Invoke((Action)(() => 
                        {
                            // The reference is refreshed when missing or when the counter has
                            // passed 5, and it takes the previous Uizm before the new value is
                            // stored. Trace: a refresh sets the count to 0, the next six readings
                            // raise it to 6, and the seventh refreshes again.
                            if ((iCountU > 5) || (Upred < 0.0))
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
            }
            else if (message == 190)
            {
                // Input state report: a non-Byte parameter leaves InOut at 0, so D1 and D2 both
                // read as 0.
                if (command == 44) // чтение состояния входов
                {
                    #region .............................
                    if (oParam1 != null)
                    {
                        TypeCode diod = Type.GetTypeCode(oParam1.GetType());
                        byte InOut = 0;
                        if (diod == TypeCode.Byte)
                        {
                            InOut = (byte)oParam1;
                        }

                        // D1 and D2 are written on the caller's thread and read in UI-thread
                        // lambdas, which is why they are volatile.
                        D1 = (byte)proc_func_const.proc.GetBit(InOut, 1);
                        D2 = (byte)proc_func_const.proc.GetBit(InOut, 2);
                        if (boStart_Stop)
                        {
                            Dispatcher.Invoke((Action)(() =>
                            {
                                // boStart_Stop is tested again inside the lambda because the run
                                // may stop between the outer test and the dispatcher running it.
                                if (boStart_Stop)
                                {
                                    inD1.IsChecked = D1 == 1 ? true : false;
                                    inD2.IsChecked = D2 == 1 ? true : false;
                                }
                            }));
                        }

                        if (IsVisible && boStart_Stop && (bStep >= 0))
                        {
                            Dispatcher.Invoke((Action)(() =>
                            {
                                // A step completes only when D1 is 1 and Uout is above 10; any
                                // other report resets the stability counter and lets DoCheck time
                                // again.
                                if ((D1 == (byte)1) && (Uout > ((double)5 * Ustep)))
                                {
                                    if (iCount < 5)
                                    {
                                        // DoCheck's timer is held while the voltage settles.
                                        boStartCheck = false;

                                        // k2 compares the current voltage with the reference. With
                                        // Upred 100, Uizm 104 gives k2 1.04, which counts, and
                                        // Uizm 106 gives 1.06, which returns without counting.
                                        double k2 = Uizm / proc_func_const.proc.CheckZero(Upred, 0.000001);

                                        // A reading outside 0.95–1.05 neither counts nor resets
                                        // iCount, so the five counted reports need not be
                                        // consecutive.
                                        if ((k2 > 1.05) || (k2 < 0.95))
                                            return;

                                        // After five counted reports, the next qualifying report
                                        // skips the ratio test and records the step.
                                        iCount++;
                                        return;
                                    }
                                    // The step is recorded here: the counter resets, both measured
                                    // slots of the row get Uizm, the table refreshes, then the
                                    // step advances.
                                    iCount = 0;

                                    Uout = 0;
                                    SetStr(bStep, Uizm.ToString(), -1);

                                    UpdateLV();

                                    GoNextStep();

                                    // Sends message 70, command 34 with 0 after advancing.
                                    SendMsg(70, 34, (double)0);
                                    
                                    // GoNextStep may have stopped the run through onStart, and
                                    // then the timer stays off.
                                    if (boStart_Stop)
                                        boStartCheck = true;
                                }
                                else
                                {
                                    boStartCheck = true;
                                    iCount = 0;
                                }
                            }));
                        }
                    }
                    #endregion  
                }

            }
            switch (TC_oParam1)
            {
                case TypeCode.Double:
                    {
                        double Param = (double)oParam1;

                    } break;
                case TypeCode.Boolean:
                    break;
                case TypeCode.Int64:
                    {
                        Int64 Param = (Int64)oParam1;

                    } break;
            }
        }

        /// <summary>
        /// Raises boStopCheck, gives the worker thread up to 100 ms to leave DoCheck, then aborts
        /// it and drops the reference.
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
        /// Backing field of the toggle button state; onStart writes it directly and sets
        /// btnStartStop.IsChecked itself instead of using the setter.
        /// </summary>
        private bool _Start_Stop;//кнопка

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        /// <summary>
        /// These flags are shared between the caller of ReceiveMsg, the UI thread and DoCheck,
        /// hence volatile.
        /// </summary>
        volatile byte D1 = 0;//состояние входов вкл выкл розетки
        volatile byte D2 = 0;

        volatile bool boStart_Stop = false;

        volatile uint ui32_GenSend = 0;
        volatile uint ui32_MultGet = 0;
        volatile uint ui32_MultSendGet = 0;

        /// <summary>
        /// DoCheck's timer flags: boReadySend_Gen is raised after the interval and cleared on the
        /// UI thread.
        /// </summary>
        volatile bool boReadyRead_Ampl = false;//таймер
        volatile bool boReadySend_Gen = false;
        Thread ThreadCheck;
        volatile bool boStopCheck = false;
        /// <summary>
        /// boStartCheck pauses DoCheck's timing without ending it; boStopCheck ends the loop.
        /// </summary>
        volatile bool boStartCheck = false;
        DateTime startTime_;

        volatile bool bMsecGo = false;
        /// <summary>
        /// iCount counts stable input reports for the current step; iCountU counts voltage readings
        /// since the reference was last refreshed.
        /// </summary>
        int iCount = 0;
        bool boMess = false;
        int iCountU = 0;

        /// <summary>
        /// Timing loop for a worker thread: while paused it sleeps and keeps restarting the clock,
        /// and while active it waits more than ValSendGen seconds and then, on the UI thread, bumps
        /// ui32_MultSendGet and restarts the clock. It returns only when boStopCheck is set.
        /// </summary>
        public void DoCheck()
        {
            // Interval in seconds between timer events.
            double ValSendGen = 10;

            startTime_ = DateTime.Now;

            while (!boStopCheck)
            {
                // Restarting startTime_ while paused means the 10 s interval counts only active
                // time.
                if (boStartCheck == false)
                {
                    proc_func_const.proc.ThreadSleep(20, 50);
                    startTime_ = DateTime.Now;
                    continue;
                }
                #region .....................
                // For example, 10 500 ms elapsed gives 10.5 > 10, so the event fires.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > ValSendGen)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (!boReadySend_Gen)
                {
                    proc_func_const.proc.ThreadSleep(40, 50);
                    continue;
                }

                if (boReadyRead_Ampl)
                {
                }
                // Dispatcher.Invoke blocks this thread until the UI thread has cleared the flag
                // and reset the clock, so the same interval cannot fire twice.
                Dispatcher.Invoke((Action)(() =>
                {
                    boReadySend_Gen = false;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                }));
                continue;
                #endregion  

            }
        }

        /// <summary>
        /// Moves to the next checked row after the current one; when none is left, or the index
        /// passes iStepMax, it ends the run, otherwise it clears readings and the reference so
        /// stability is measured afresh.
        /// </summary>
        private void GoNextStep()
        {
            bStep = SetNextStep(bStep);

            if (bStep < 0 || bStep > iStepMax)
            {
                // onStart toggles the run state; this is reached from the input handler only while
                // running, so here it stops the run.
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;

                boStopCheck = true;
                Fizm = Uizm = (double)double.MinValue;
                return;
            }

            // Upred -1 makes the next voltage reading start a new reference instead of comparing
            // against the previous step.
            Fizm = Uizm = (double)double.MinValue;
            Upred = -1;
            proc_func_const.proc.ThreadSleep(20, 50);
        }

        /// <summary>
        /// Returns the first row index above bStepTek whose row is checked (cbC), or -1 if none.
        /// For example, with rows 0 and 2 checked and bStepTek 0 it returns 2. It also sets bStep,
        /// the selection and the step caption itself.
        /// </summary>
        private int SetNextStep(int bStepTek)
        {
            int iNext = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListViewItem lviItem = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i]) as ListViewItem;
                    ListParamProverka_Check_06 e_ = lstw.Items[i] as ListParamProverka_Check_06;
                    // iNext < 0 keeps the first match, so later checked rows do not overwrite it.
                    if ((iNext < 0) && (i > bStepTek) && (e_ != null) && e_.cbC)
                    {
                        iNext = i;
                        string sCol = e_.Col_1;
                        // The caption text is fixed and does not depend on the row.
                        string stTek = string.Format("Текущий шаг: Измерение КС");
                        Dispatcher.Invoke((Action)(() =>
                        {
                            CurrentComm.Text = stTek;
                            proc_func_const.proc.UpdateDataFrameworkElement(CurrentComm);
                            CurrentComm.Visibility = Visibility.Visible;
                            proc_func_const.proc.UpdateVisibleDataFrameworkElement(CurrentComm);
                        }));
                    }
                }

                // bStep is assigned here as well as by the callers that take the return value.
                bStep = iNext;
                if (bStep < 0)
                {
                    Dispatcher.Invoke((Action)(() =>
                    {
                        CurrentComm.Visibility = Visibility.Hidden;
                    }));
                }

                // With no next step, SelectedIndex -1 clears the selection.
                lstw.SelectedIndex = iNext;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            return iNext;
        }

        /// <summary>
        /// Start/stop toggle: each call flips boStart_Stop and locks or unlocks the controls to
        /// match; GoNextStep and onNext also call it to end a run.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // The flip is unconditional, so calling it twice returns to the original state.
            boStart_Stop = !boStart_Stop;

            // Ok, Cancel, the table, the reverse-check button and the level group are locked while
            // running.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;

            lstw.IsEnabled = !boStart_Stop;
            ReverseCheck.IsEnabled = !boStart_Stop;
            gb_Уровень.IsEnabled = !boStart_Stop;

            iCount = 0;

            boMess = false;
            bMsecGo = false;

            // Start path: resets step and readings, clears measured cells, requests measurements,
            // then picks the first step and only then lets DoCheck run.
            if (boStart_Stop)
            {
                SetParamRetom(null);
                lstw.SelectedIndex = -1;
                bStep = -1;

                boStopCheck = false;
                // Checked rows get placeholder text in their measured slots before any measurement
                // arrives.
                ClearLV();
                boStartCheck = false;
                Fizm = Uizm = (double)double.MinValue;
                Upred = -1;
                proc_func_const.proc.ThreadSleep(500, 50);

                Uout = 0;

                // The acquisition calls and messages 20/60 and 20/901 are sent before the first
                // step is chosen.
                StartIn1_U(1, 0, 3);
                SendMsg(20, 60, null);
                StartIn1_F(1, 0, 8, true, 3);
                SendMsg(20, 901, null);

                // With no checked row, bStep stays -1 and ReceiveMsg ignores all readings.
                bStep = SetNextStep(-1);
                SetEnableDisableButton();

                boStartCheck = true;
            }
            else
            {
                // Stop path: clears the step and caption, disables the worker, stops input reports
                // and acquisition, and refreshes the row boxes.
                bStep = -1; // Отключено
                CurrentComm.Visibility = Visibility.Hidden;
                Uout = double.MinValue;

                bMsecGo = false;

                lstw.SelectedIndex = -1;
                bStep = -1;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;

                // boStopCheck is already set, so DoCheck can exit within the 100 ms join.
                RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();

                inD1.IsChecked = false;
                inD2.IsChecked = false;

                Fizm = Uizm = (double)double.MinValue;
                Upred = -1;
                UpdateListView();
            }
        }

        #region ***** Параметры для РЕТОМ и программирования по протоколу *****

        /// <summary>
        /// Установка параметров из внешней части программы 
        /// </summary>
        /// <param name="Data_">Данные</param>
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            // The base class stores the incoming data first, so GetParam below reads the new
            // values.
            base.SetParam(Data_);

            if (lstw == null)
                return;

            // A DataContext of another type would throw InvalidCastException here; null passes and
            // skips the table fill.
            PVZU_E_Param_Check_06_R _ListParamProverka_1_R_ = (PVZU_E_Param_Check_06_R)lstw.DataContext;
            if (_ListParamProverka_1_R_ != null)
            {
                // Appends rows from AddElements; each call adds another row.
                _ListParamProverka_1_R_.AddElements(CommandFreq, CountCommands);

                foreach (ListParamProverka_Check_06 _ListParamProverka__ in _ListParamProverka_1_R_.Where(pp => pp != null))
                {
                    _ListParamProverka__.Col_1 = Fprd.ToString();
                    // Each row owns three consecutive parameter slots: 1 + (bNum-1)*3 for the
                    // parameter (Col_2), +1 for measured U (Col_3), and +2 for measured F (Col_4).
                    // For example, bNum 1 uses slots 1, 2, 3 and bNum 2 uses slots 4, 5, 6. The
                    // same layout is used in UpdateLV, SetStr and GetParam, and all of them must
                    // change together.
                    _ListParamProverka__.Col_2 = GetParam((uint)((1 + (_ListParamProverka__.bNum - 1) * 3)));
                    _ListParamProverka__.Col_3 = GetParam((uint)((2 + (_ListParamProverka__.bNum - 1) * 3)));
                    _ListParamProverka__.Col_4 = GetParam((uint)((3 + (_ListParamProverka__.bNum - 1) * 3)));
                }

            }

            // Radio buttons follow Param33, so it must be loaded before this call.
            rb_Set();
        }

        /// <summary>
        /// Copies parameter slots into the row columns, the reverse of GetParam, then refreshes the
        /// row text boxes.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                PVZU_E_Param_Check_06_R _ListParamProverka_1_R_ = (PVZU_E_Param_Check_06_R)lstw.DataContext;
                if (_ListParamProverka_1_R_ != null)
                {
                    foreach (ListParamProverka_Check_06 _ListParamProverka__ in _ListParamProverka_1_R_.Where(pp => pp != null))
                    {
                        _ListParamProverka__.Col_1 = Fprd.ToString();
                        _ListParamProverka__.Col_2 = GetParam((uint)((1 + (_ListParamProverka__.bNum - 1) * 3)));
                        _ListParamProverka__.Col_3 = GetParam((uint)((2 + (_ListParamProverka__.bNum - 1) * 3)));
                        _ListParamProverka__.Col_4 = GetParam((uint)((3 + (_ListParamProverka__.bNum - 1) * 3)));
                    }

                }

                UpdateListView();
            }
        }
        /// <summary>
        /// Writes placeholder text into both measured slots of every checked row, then shows it;
        /// unchecked rows keep their values.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null)
                return;

            PVZU_E_Param_Check_06_R _ListParamProverka_1_R_ = (PVZU_E_Param_Check_06_R)lstw.DataContext;
            if (_ListParamProverka_1_R_ != null)
            {
                foreach (ListParamProverka_Check_06 _ListParamProverka__ in _ListParamProverka_1_R_.Where(pp => pp != null).Where(pp => pp.cbC == true))
                {
                    // bNum is 1-based and SetStr expects a 0-based index, so row 1 writes slots 2
                    // and 3.
                    SetStr(_ListParamProverka__.bNum - 1, "не изм.", -1);
                }

            }

            UpdateLV();
        }


        /// <summary>
        /// index is the 0-based row; twoindex -1 writes both measured slots, 0 only the voltage
        /// slot (2 + index*3), 1 only the frequency slot (3 + index*3), and other values write
        /// nothing. The parameter slot 1 + index*3 is never touched.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(2 + index * 3), str);
                SetParam((uint)(3 + index * 3), str);
            }
            else
            {
                switch (twoindex)
                {
                    case 0:
                        SetParam((uint)(2 + index * 3), str);
                        break;
                    case 1:
                        SetParam((uint)(3 + index * 3), str);
                        break;
                }
            }
        }

        /// <summary>
        /// Передача параметров во внешнюю часть программы 
        /// </summary>
        /// <returns>Данные</returns>
        public override PVZU_E_Param_and_Result GetParam()
        {

            #region .............................
            // Copies row columns back into the slots first, so values edited in the table are in
            // the data built by base.GetParam.
            if (lstw != null)
            {
                PVZU_E_Param_Check_06_R _ListParamProverka_1_R_ = (PVZU_E_Param_Check_06_R)lstw.DataContext;
                if (_ListParamProverka_1_R_ != null)
                {
                    foreach (ListParamProverka_Check_06 _ListParamProverka__ in _ListParamProverka_1_R_.Where(pp => pp != null))
                    {
                        SetParam((uint)(1 + (_ListParamProverka__.bNum - 1) * 3), _ListParamProverka__.Col_2);
                        SetParam((uint)(2 + (_ListParamProverka__.bNum - 1) * 3), _ListParamProverka__.Col_3);
                        SetParam((uint)(3 + (_ListParamProverka__.bNum - 1) * 3), _ListParamProverka__.Col_4);
                    }
                }
            }
            #endregion  

            PVZU_E_Param_and_Result _Data_ = base.GetParam();
            return _Data_;
        }

        #endregion


        #region ****************** "Следим" за нажатиями на кнопку ******************
        /// <summary>
        /// Depth-first search with an explicit stack; bSkip skips that many name matches and
        /// returns the next. Children are pushed in order and popped in reverse, so matches are
        /// counted last child first. It returns null when there are fewer than bSkip + 1 matches.
        /// </summary>
        private FrameworkElement FindByName(String name, FrameworkElement root, byte bSkip = 0)
        {

            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();

                // The search still descends into a skipped match.
                if (current.Name == name)
                {
                    if (bSkip == 0)
                        return (current);
                    else
                        bSkip--;
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk as FindByName but returns the first match found.
        /// </summary>
        private FrameworkElement FindByName_(String name, FrameworkElement root)
        {

            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();

                if (current.Name == name)
                {
                    return (current);
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        /// <summary>
        /// Every TextBox named name is recolored. The first _bStep_ matches turn transparent, and
        /// every later match turns light green and replaces fe. Trace with _bStep_ 1 and three
        /// matches: the first is transparent, the second and third are green, and the third is
        /// returned.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(String name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement fe = null;
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();

                if (current.Name == name)
                {
                    if (current is TextBox)
                    {
                        if (_bStep_ == 0)
                        {
                            fe = current;
                            (current as TextBox).Background = Brushes.LightGreen;
                        }
                        else
                        {
                            (current as TextBox).Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return fe;
        }
        #region .............
        /// <summary>
        /// Called from the container status handler and tc7_Loaded.
        /// </summary>
        private void BindConv()
        {
        }
        /// <summary>
        /// A binding cannot be edited in place, so a new one is built from the old binding's path,
        /// converter, element name, mode, trigger and fallback with a new ConverterParameter.
        /// Properties not copied, such as Source, are lost.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {

            if (tb == null)
                return;
            Binding b = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (b == null)
                return;

            Binding bind = new Binding();
            bind.Path = b.Path;
            bind.Converter = b.Converter;
            bind.ConverterParameter = convParam;
            bind.ElementName = b.ElementName;
            bind.Mode = b.Mode;
            bind.UpdateSourceTrigger = b.UpdateSourceTrigger;
            bind.FallbackValue = b.FallbackValue;
            BindingOperations.SetBinding(tb, TextBox.TextProperty, bind);
        }
        #endregion
        /// <summary>
        /// Refreshes the three "tb" boxes of each row whose container exists; rows without a
        /// generated container are skipped.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw == null)
                return;
            for (int i = 0; i < lstw.Items.Count; i++)
            {
                ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (lvi == null)
                    continue;
                object content = lvi.Content;

                // Indexes 2, 1, 0 follow FindByName's reverse child order.
                TextBox tb2 = FindByName("tb", lvi, 2) as TextBox;
                if (tb2 != null) proc_func_const.proc.UpdateDataFrameworkElement(tb2);

                TextBox tb1 = FindByName("tb", lvi, 1) as TextBox;
                if (tb1 != null) proc_func_const.proc.UpdateDataFrameworkElement(tb1);

                TextBox tb0 = FindByName("tb", lvi, 0) as TextBox;
                if (tb0 != null) proc_func_const.proc.UpdateDataFrameworkElement(tb0);
            }
        }
        /// <summary>
        /// Button rules: no step disables Back, Next and Save; step 0 disables Back; bStep equal to
        /// the item count disables Next. Ok and Cancel are off whenever a step is set or a run is
        /// active.
        /// </summary>
        private void SetEnableDisableButton()
        {

            var AcSt = true;
            var AcGo = true;
            var AcSv = true;
            var AcOk = true;
            var AcCn = true;
            if (bStep < 0)
            {
                CurrentComm.Visibility = Visibility.Hidden;

                AcSv = false;
                AcGo = false;
                AcSt = false;
            }
            else if (bStep == 0)
            {
                AcSt = false;
            }
            else
            {
                {
                    if (lstw != null)
                        if (lstw.Items != null)
                        {
                            var _Size = lstw.Items.Count;
                            if (bStep == _Size)
                            {
                                AcGo = false;
                            }
                        }
                }
            }

            btnBack.IsEnabled = AcSt;
            btnNext.IsEnabled = AcGo;
            btnSave.IsEnabled = AcSv;

            if ((bStep >= 0) || boStart_Stop)
            {
                AcOk = false;
                AcCn = false;
            }

            btnOk.IsEnabled = AcOk;
            btnCancel.IsEnabled = AcCn;
        }
        /// <summary>
        /// Steps back by one index without checking cbC, so it can land on an unchecked row.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }
        /// <summary>
        /// Advances to the next checked row; when there is none it calls the toggle, clears the
        /// selection and marks the worker to stop.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            bStep = SetNextStep(bStep);
            SetEnableDisableButton();

            if (bStep < 0 || bStep > iStepMax)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;

                boStopCheck = true;
                Fizm = Uizm = (double)double.MinValue;
                return;
            }
        }

        /// <summary>
        /// Stores the current Uizm and Fizm into the voltage and frequency slots of the row at
        /// index bStep (addressed by its bNum), refreshes the table and then advances as onNext
        /// does.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            if (lstw == null)
                return;
            PVZU_E_Param_Check_06_R _ListParamProverka_1_R_ = (PVZU_E_Param_Check_06_R)lstw.DataContext;

            // The Count > bStep test limits bStep from above only.
            if ((_ListParamProverka_1_R_ != null) && (_ListParamProverka_1_R_.Count > bStep))
            {
                ListParamProverka_Check_06 _ListParamProverka__ = _ListParamProverka_1_R_[bStep];
                if (_ListParamProverka__ != null)
                {
                    SetStr(_ListParamProverka__.bNum - 1, Uizm.ToString(), 0);
                    SetStr(_ListParamProverka__.bNum - 1, Fizm.ToString(), 1);
                }

            }

            UpdateLV();

            onNext(null, null);
        }

        /// <summary>
        /// Index of the active row in lstw.Items, or -1 when no step is active.
        /// </summary>
        public int bStep { get; set; }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Selects one of the four radio buttons from Param33 and then runs rb_Click.
        /// </summary>
        private void rb_Set()
        {

            bool bset1 = false;
            bool bset2 = false;
            bool bset3 = false;
            bool bset4 = false;

            int byVal_ = 0;
            if (Param33 != null)
            {
                // Substrings are tested in the order "220", "110", "24", and the first found wins;
                // for example "24" selects rb2. A null Param33 or no match selects rb0.
                if (Param33.IndexOf("220") != -1) byVal_ = 0;
                else if (Param33.IndexOf("110") != -1) byVal_ = 1;
                else if (Param33.IndexOf("24") != -1) byVal_ = 2;
            }

            switch (byVal_)
            {
                case 0:
                    {
                        bset1 = true;
                    } break;
                case 1:
                    {
                        bset2 = true;
                    } break;
                case 2:
                    {
                        bset3 = true;
                    } break;
                case 3:
                    {
                        bset4 = true;
                    } break;
                default:
                    {
                        bset1 = true;
                    } break;
            }

            rb0.IsChecked = bset1;
            rb1.IsChecked = bset2;
            rb2.IsChecked = bset3;
            rb3.IsChecked = bset4;

            rb_Click(null, null);
        }

        private void win_Check_06_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        /// <summary>
        /// Inverts cbC on every row, including rows with no container, then refreshes the first
        /// "cb" checkbox of each generated row and the list itself.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                #region .............................
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_06 e_ = lstw.Items[i] as ListParamProverka_Check_06;
                    if (e_ != null)
                        e_.cbC = !e_.cbC;

                    if (lvi == null)
                        continue;

                    CheckBox cb0 = FindByName("cb", lvi, 0) as CheckBox;
                    if (cb0 != null) proc_func_const.proc.UpdateDataFrameworkElement(cb0);
                }
                #endregion  

                proc_func_const.proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

    }

    /// <summary>
    /// Row collection used as lstw.DataContext; every method above that reads the table casts the
    /// DataContext to this type.
    /// </summary>
    public class PVZU_E_Param_Check_06_R : List<ListParamProverka_Check_06>
    {
        #region .....................
        /// <summary>
        /// Starts false in the constructor.
        /// </summary>
        public bool Isbinding { get; set; }
        #endregion

        public PVZU_E_Param_Check_06_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Заполнение таблицы
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 2)
        {
            // Appends one row built from fixed constructor values; the method returns after it.
            Add(new ListParamProverka_Check_06(1, "3-4", true, " ", " ", " "));

            return;
        }
    }
}
