/*
 * Runs a stepwise check of a generator output against the RMS voltage reported for input 1, over a
 * list of rows that each hold a frequency, a voltage and a tick box. onStart toggles a run, starts
 * the DoCheck worker thread and programs the first ticked row. From then on, ReceiveMsg requests
 * readings, adjusts the input range and writes each step's result into five parameter slots per
 * row, then calls GoNextStep. DoCheck acts only as a timeout, advancing to the next row when no
 * result arrives within 30 seconds of the watchdog being armed. The worker and the message
 * handlers reach the UI through Dispatcher.Invoke and share the volatile flags boStopCheck,
 * boStartCheck and boReadySend_Gen, plus startTime_. A run ends when SetNextStep finds no ticked
 * row after the current one, and GoNextStep then calls onStart to flip the run off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Linq;
using proc_func_const;
using common_sp;
using DrvRetHF64;
using OxyPlot;
using System.IO;
using RetomHF64_HAND;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для check_test_gen1_in1.xaml
    /// </summary>
    public partial class check_test_gen1_in1 : WinProv
    {
        public check_test_gen1_in1()
        {
            // Bindings without an explicit source resolve against the window itself, so the
            // setters of Uizm, Fout, Uout, dBm0 and Start_Stop refresh the controls showing them.
            this.DataContext = this;

            _Param = new string[300];

            InitializeComponent();

            sbRetomHFConnect = spButton;

            // Each change in the list's container generation status reaches
            // StatusChangedEventHandler.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);

            double dTmp;
            // Displayed values start at double.MinValue, the same value the stop path in onStart
            // writes back. The Uout setter recomputes dBm0: double.MinValue squared overflows to
            // infinity, which would give an infinite dBm0. For that reason dBm0 is reset on the
            // following line, after Uout, so that it also ends at double.MinValue.
            Fout = Iizm = dTmp = double.MinValue;
            Uizm = Uout = dTmp = double.MinValue;
            dBm0 = dTmp = double.MinValue;

            // bStep -1 means no row is selected. SetEnableDisableButton then disables Back and
            // Next and, with the run stopped, enables Ok and Cancel.
            bStep = -1;

            SetEnableDisableButton();
        }

        const byte iStepMax = 32;
        /// <summary>
        /// Runs on every status change of the list's container generator, but calls BindConv only
        /// while containers are being generated or once they have been.
        /// </summary>
        void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null)
            {
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated
                    || lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }

        double _Uizm = 0;
        /// <summary>
        /// Measured RMS voltage of the current step. In this file it is written inside ReceiveMsg's
        /// dispatcher delegates, in the stop path of onStart and at construction.
        /// </summary>
        public double Uizm
        {
            get
            {
                return _Uizm;
            }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        double _Fizm = 0;
        /// <summary>
        /// Frequency shown for the generator. GoNextStep and onStart set it from the selected row,
        /// and ReceiveMsg overwrites it with the frequency the device reports under cmSetGen.
        /// </summary>
        public double Fout
        {
            get
            {
                return _Fizm;
            }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }
        double _Iizm = 0;
        /// <summary>
        /// Unlike the other measured values, setting Iizm refreshes no control.
        /// </summary>
        public double Iizm
        {
            get
            {
                return _Iizm;
            }
            set
            {
                _Iizm = value;
            }
        }
        double dFtek = 0;
        double _dBm0_ = 0;
        public double dBm0
        {
            get
            {
                return _dBm0_;
            }
            set
            {
                _dBm0_ = value;
                DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(tbdBm0);
            }
        }
        double _Uout = 0;
        public double Uout
        {
            get
            {
                return _Uout;
            }
            set
            {
                _Uout = value;
                // Power in dBm of Uout across 75 ohms: U²/75 is watts, and multiplying by 1000
                // gives milliwatts. Example: Uout 3.0 gives 9*1000/75 = 120 mW and 10*log10(120) ≈
                // 20.8 dBm; 0.06 V gives 0.048 mW, about -13.2 dBm. These match the row labels
                // built in SetParam. The square passes through proc.CheckZero with a 1.0E-12 bound
                // before the logarithm.
                dBm0 = 10 * Math.Log10(proc.CheckZero(_Uout * _Uout, 1.0E-12) * 1000 / 75);
                proc.UpdateDataFrameworkElement(tbUout);
            }
        } 
        /// <summary>
        /// Bits 1 and 2 (as taken by proc.GetBit) of the last byte received with InPortSetBitOut
        /// under message 190. They are mirrored into inD1 and inD2 while a run is active.
        /// </summary>
        volatile byte D1 = 0;
        volatile byte D2 = 0;
        /// <summary>
        /// _Start_Stop backs the Start_Stop property. boStart_Stop is the run flag that ReceiveMsg
        /// tests before it switches to the UI thread.
        /// </summary>
        bool _Start_Stop = false;
        volatile bool boStart_Stop = false;

        volatile uint ui32_GenSend = 0;
        volatile uint ui32_MultGet = 0;
        volatile uint ui32_MultSendGet = 0;
        volatile bool boReadyRead_Ampl = false;
        /// <summary>
        /// boReadySend_Gen is raised by DoCheck once the 30-second timeout expires, and it is
        /// cleared by the delegate that advances the step.
        /// </summary>
        volatile bool boReadySend_Gen = false;

        Thread ThreadCheck = null;
        /// <summary>
        /// boStopCheck ends the DoCheck loop. boStartCheck arms the timeout; while it is false,
        /// DoCheck keeps resetting startTime_, so a wait is timed only from the moment the flag is
        /// set.
        /// </summary>
        volatile bool boStopCheck = false;
        volatile bool boStartCheck = false;
        /// <summary>
        /// Start of the current wait. It is written both on the UI thread and by the worker, and
        /// every new measurement request resets it.
        /// </summary>
        DateTime startTime_;
        volatile bool bMsecGo = false;
        bool boGetTime = false;

        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Ustep = 0.02;
        /// <summary>
        /// Fн decides in SetParam whether Start is enabled. Fкч is the frequency written to Fout
        /// when a run starts.
        /// </summary>
        double Fн = 0;
        double Fкч = 0;
        System.Windows.Media.SolidColorBrush BG_Active_Step = Brushes.Red;
        System.Windows.Media.SolidColorBrush BGlv = Brushes.AliceBlue;

        /// <summary>
        /// Runs the parameterless constructor first, then passes the mediator to SetMediator and
        /// forces both run flags off.
        /// </summary>
        public check_test_gen1_in1(proc_func_const.GroupMediator Mediator):this()
        {
            SetMediator(Mediator);

            Start_Stop = boStart_Stop = false;
        }
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }
        /// <summary>
        /// After the base handler, this handles three message groups: execution complete (request a
        /// reading), metr1 reports (an RMS result or a generator frequency) and message 190
        /// (digital input bits). Nothing is done while boE is false. UI work goes through
        /// Dispatcher.Invoke, which blocks the calling thread until the UI thread has run the
        /// delegate.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE) return;

            // Type codes are taken up front so the branches can tell a ulong value from a double,
            // and a byte in oParam3 from anything else. A null parameter yields TypeCode.Empty.
            TypeCode typeCode1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode typeCode3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            switch (message)
            {
                case proc_func_const.Constants.mExecution:
                    if (boE && command == proc_func_const.Constants.cSendedAll)
                    {
                        // Only while a run is on and a row is selected: restarts the wait clock
                        // and requests a reading with SendMsg(20, 45).
                        if (boStart_Stop && bStep >= 0)
                        {
                            Dispatcher.Invoke(new Action(delegate()
                            {
                                startTime_ = DateTime.Now;

                                SendMsg(20, 45);
                                ui32_MultSendGet++;

                                boReadyRead_Ampl = true;
                            }));
                        }
                    }
                    break;
                case proc_func_const.Constants.mMetr1_report:
                    if (boE)
                    {
                        if (command == proc_func_const.Constants.cs_RMS)
                        {
                            if (boStart_Stop && bStep >= 0)
                            {
                                double dU_ = double.MinValue;
                                if (oParam1 != null)
                                {
                                    if (typeCode1 == TypeCode.UInt64)
                                    {
                                        ulong u64_ = (ulong)oParam1;
                                        // The ternary always selects DIV_RMS_ADC1 here because
                                        // this case is mMetr1_report. The voltage is the square
                                        // root of the value divided by that constant. Any type
                                        // other than UInt64 or Double leaves dU_ at
                                        // double.MinValue.
                                        dU_ = Math.Sqrt(u64_ / ((message == proc_func_const.Constants.mMetr1_report) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                                    }
                                    if (typeCode1 == TypeCode.Double)
                                    {
                                        dU_ = (double)oParam1;
                                    }

                                    Dispatcher.Invoke(new Action(delegate()
                                    {
                                        Uizm = dU_;

                                        bool bNoSetADC = false;
                                        CDrvRetom drv_ = (CDrvRetom)drv;
                                        if (drv_ != null)
                                        {
                                            RetomHF64_Parameters _RetomHF64_Parameters = drv_._RetomHF64_Parameters_;
                                            if (_RetomHF64_Parameters != null && _RetomHF64_Parameters.ADC1.ParamADC.bPredel.HasValue)
                                            {
                                                byte bPredel = _RetomHF64_Parameters.ADC1.ParamADC.bPredel.Value;
                                                // If the report carries a range byte that differs
                                                // from the configured ADC1 bPredel, the reading is
                                                // dropped, the count restarts and a fresh reading is
                                                // requested. The return leaves only this delegate.
                                                if (oParam3 != null && typeCode3 == TypeCode.Byte && (byte)oParam3 != bPredel)
                                                {
                                                    iCount = 0;
                                                    Uizm = double.MinValue;
                                                    SendMsg(20, 45);
                                                    boStartCheck = true;
                                                    startTime_ = DateTime.Now;
                                                    return;
                                                }
                                                else
                                                {
                                                    // Otherwise CalcPredelAuto may pick a new range from
                                                    // the reading. When it returns true, StartIn1_U is
                                                    // called with that range and the code waits 500 ms.
                                                    // The reading is then discarded in the final else
                                                    // branch below.
                                                    if (CorrectParam.CalcPredelAuto(20, Uizm, ref bPredel, 4, drv_))
                                                    {
                                                        StartIn1_U(bPredel, 0, 3);
                                                        proc.ThreadSleep(500, 50, true);

                                                        bNoSetADC = true;
                                                    }
                                                }
                                            }
                                        }

                                        if (!bNoSetADC)
                                        {
                                            // With iCount starting at 0, the first three accepted
                                            // reports only request another reading, and the fourth
                                            // is recorded. boStartCheck is dropped around SendMsg
                                            // so the timeout cannot fire during the request, then
                                            // re-armed with a fresh startTime_.
                                            if (iCount < 3)
                                            {
                                                iCount++;

                                                boStartCheck = false;
                                                SendMsg(20, 45);
                                                boStartCheck = true;
                                                startTime_ = DateTime.Now;
                                            }
                                            else
                                            {
                                                iCount = 0;
                                                boStartCheck = false;
                                                // Results go into row bStep's slots: column 0 holds
                                                // the measured voltage, column 1 the set value minus
                                                // the measured one, column 2 the relative error as a
                                                // fraction, and column 3 the error mark.
                                                SetStr(bStep, Uizm.ToString(), 0);
                                                SetStr(bStep, (Uout - Uizm).ToString(), 1);

                                                // Relative error against the set voltage; above 5 %
                                                // the step counts as failed. Example: Uout 3.0 and
                                                // Uizm 2.8 give 0.2/3.0 ≈ 0.067, which is 6.7 %, so
                                                // "ошибка" is written and ErrorCount grows.
                                                double dOshibka = Math.Abs((Uizm - Uout) / proc.CheckZero(Uout, 1.0E-6));
                                                SetStr(bStep, dOshibka.ToString(), 2);
                                                bool bOshibka = (dOshibka * 100) > 5.0;
                                                SetStr(bStep, bOshibka ? "ошибка" : "", 3);
                                                if (bOshibka)
                                                {
                                                    ErrorCount++;
                                                    ___Label___Измерено_Вход_1_Error.Content = string.Format("Ошибок - {0}", ErrorCount);
                                                    ___Label___Измерено_Вход_1_Error.Visibility = Visibility.Visible;
                                                }

                                                // UpdateLV copies the slots into the row objects
                                                // before GoNextStep moves the selection. Uizm is
                                                // reset so the next step starts without a reading.
                                                UpdateLV();
                                                Uizm = double.MinValue;
                                                GoNextStep();

                                                boStartCheck = true;
                                                startTime_ = DateTime.Now;
                                            }
                                        }
                                        else
                                        {
                                            // A range change was applied, so this reading is
                                            // discarded and a new one requested with the count
                                            // restarted.
                                            iCount = 0;
                                            boStartCheck = false;
                                            SendMsg(20, 45);
                                            boStartCheck = true;
                                            startTime_ = DateTime.Now;
                                            iCount = 0;
                                        }
                                    }));
                                }
                            }
                        }
                        else if (command == proc_func_const.Constants.cmSetGen)
                        {
                            // Runs only while started, with bStep other than 0 and a parameter
                            // present.
                            if (boStart_Stop && bStep != 0 && oParam1 != null)
                            {
                                TypeCode Code = Type.GetTypeCode(oParam1.GetType());
                                switch (Code)
                                {
                                    case TypeCode.Object:
                                        {
                                            byte[] bmp = (byte[])oParam1;
                                            // A byte[] reply needs at least 7 bytes. Bytes 3 to 6
                                            // are paired by proc.MakeUInt16 and joined by
                                            // proc.MakeUInt32 into N, which becomes Fout.
                                            if (bmp.Length > 6)
                                            {
                                                UInt16 nL = proc.MakeUInt16(bmp[4], bmp[3]);
                                                UInt16 nH = proc.MakeUInt16(bmp[6], bmp[5]);
                                                uint N = proc.MakeUInt32(nH, nL);
                                                Dispatcher.Invoke(new Action(delegate()
                                                {
                                                    Fout = (double)N;
                                                }));
                                            }
                                        }
                                        break;
                                    case TypeCode.Double:
                                        {
                                            double data = (double)oParam1;
                                            Dispatcher.Invoke(new Action(delegate()
                                            {
                                                Fout = data;
                                            }));
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case 190:
                    if (boE)
                    {
                        if (command == (long)IOcmd.InPortSetBitOut && oParam1 != null)
                        {
                            TypeCode type_ = Type.GetTypeCode(oParam1.GetType());
                            byte b_ = 0;
                            // A parameter that is not a byte leaves b_ at 0, so both inputs read
                            // as off.
                            if (type_ == TypeCode.Byte)
                            {
                                b_ = (byte)oParam1;
                            }

                            D1 = (byte)proc.GetBit(b_, 1);
                            D2 = (byte)proc.GetBit(b_, 2);

                            if (boStart_Stop)
                            {
                                Dispatcher.Invoke(new Action(delegate()
                                {
                                    // boStart_Stop is tested again inside the delegate because the
                                    // run may stop before the UI thread reaches it, and the stop
                                    // path clears these boxes.
                                    if (boStart_Stop)
                                    {
                                        inD1.IsChecked = (D1 == 1);
                                        inD2.IsChecked = (D2 == 1);
                                    }
                                }));
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Tells DoCheck to leave its loop, gives it up to 100 ms to finish, and then aborts it
        /// either way. When this runs from GoNextStep inside DoCheck's own Dispatcher.Invoke, the
        /// worker is blocked waiting for that delegate, so the join times out and Abort follows.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;

            if(ThreadCheck!=null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        #region Параметры программы

        /// <summary>
        /// onStart writes _Start_Stop and btnStartStop.IsChecked directly instead of going through
        /// this setter.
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
            }
        }
        #endregion

        /// <summary>
        /// Worker loop started by onStart. While boStartCheck is false it idles, polling every 20
        /// ms and resetting the clock. Once armed, it polls every 40 ms. If more than 30 s pass
        /// since startTime_ without ReceiveMsg resetting it, the loop advances to the next row on
        /// the UI thread and logs the skip with message 10001.
        /// </summary>
        public void DoCheck()
        {
            double dTimeThreadRec = 30.0;

            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20);
                    startTime_ = DateTime.Now;
                    continue;
                }

                double ElapsedMilliseconds = (DateTime.Now - startTime_).TotalMilliseconds;
                // Example: armed at 0 with no report by 30.04 s, 30040/1000 exceeds 30, so this
                // pass moves on.
                if (ElapsedMilliseconds / 1000 > dTimeThreadRec)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40);
                    continue;
                }

                Dispatcher.Invoke(new Action(delegate()
                    {
                        boReadySend_Gen = false;

                        GoNextStep();

                        ui32_MultSendGet++;

                        boReadyRead_Ampl = true;

                        boStartCheck = true;
                        startTime_ = DateTime.Now;

                        // After GoNextStep, bStep is the new row, so bStep + 1 is its 1-based
                        // number. At the end of the list bStep is -1 and the text shows 0.
                        SendMsg(10001, 1, string.Format("время ожидания прошло переход на след.шаг выдачи {0}", bStep + 1));
                    }));
            }
            return;
        }

        /// <summary>
        /// Moves to the next ticked row and programs it. SetNextStep searches after bStep; if no
        /// row is left, onStart is called. Otherwise the row's frequency and voltage become Fout
        /// and Uout, StartIn1_U(2, 0, 3) is called and the generator is set with Out_U_F1_Out1.
        /// Called on the UI thread from ReceiveMsg, from DoCheck's delegate and from onNext.
        /// </summary>
        private void GoNextStep()
        {
            // Disarms the timeout while the outputs change; ReceiveMsg and DoCheck re-arm it
            // afterwards.
            boStartCheck = false;

            bMsecGo = false;

            // SetNextStep overwrites these locals only when it finds a row.
            double dFtek = Fout;
            double iUtek = Uout;

            bStep = SetNextStep(bStep, ref dFtek, ref iUtek);
            // A negative result means no ticked row remains after the current one. onStart flips
            // the run state, which during a run stops the outputs and the worker.
            if (bStep < 0 || bStep > lstw.Items.Count)
            {
                onStart(null, null);

                lstw.SelectedIndex = -1;
                bStep = -1;

                boStopCheck = true;

                return;
            }

            Fout = dFtek;
            Uout = iUtek;

            StartIn1_U(2, 0, 3);
            Out_U_F1_Out1(dFtek, iUtek, 0.0);

            proc.ThreadSleep(20);
        }
        /// <summary>
        /// Returns the index of the first ticked row after b and copies its dCol_1 and dCol_2 into
        /// F and U; with no such row it returns -1 and leaves F and U untouched. It also stores the
        /// result in bStep, selects that row (nothing for -1) and scrolls to it. Example: b = 2,
        /// with row 3 unticked and row 4 ticked, returns 4; b = -1 makes row 0 eligible. Without
        /// lstw it returns -1 and leaves bStep alone.
        /// </summary>
        int SetNextStep(int b, ref double F, ref double U)
        {
            int iStep = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    System.Windows.Controls.ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as System.Windows.Controls.ListViewItem;
                    ListViewItem lvi_ = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i]) as System.Windows.Controls.ListViewItem;

                    ListParamProverka_Check_test_gen1_in1 pp = lstw.Items[i] as ListParamProverka_Check_test_gen1_in1;

                    if (iStep < 0)
                    {
                        if (i > b && pp != null && pp.cbC)
                        {
                            iStep = i;
                            F = pp.dCol_1;
                            U = pp.dCol_2;
                        }
                    }
                }

                bStep = iStep;
                lstw.SelectedIndex = iStep;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            return iStep;
        }

        int iCount = 0;
        int ErrorCount = 0;
        /// <summary>
        /// Start/stop toggle, also called with null arguments to flip the state from code. Each
        /// call inverts boStart_Stop, sends the start or stop command with NumProverka, locks or
        /// unlocks the controls that must not change during a run, and clears ErrorCount.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            SendMsg(Constants.MSG_WIN, boStart_Stop ? Constants.CMD_START : Constants.CMD_STOP, NumProverka);

            {
                btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
                _Start_Stop = boStart_Stop;
                btnStartStop.IsChecked = boStart_Stop;

                tbUout.IsReadOnly = boStart_Stop;

                lstw.IsEnabled = !boStart_Stop;

                ReverseCheck.IsEnabled = !boStart_Stop;

                bMsecGo = false;

                ErrorCount = 0;
            }

            if (boStart_Stop)
            {
                // Starting: SetParamRetom(null) is called, the error label is hidden and the
                // selection cleared. The worker is then started, and the code polls up to 5 s,
                // writing to the console, until the worker reports alive.
                SetParamRetom(null);

                ___Label___Измерено_Вход_1_Error.Visibility = System.Windows.Visibility.Hidden;
                iCount = 0;
                lstw.SelectedIndex = -1;
                bStep = -1;

                {
                    boStopCheck = false;
                    ThreadCheck = new Thread(DoCheck);
                    ThreadCheck.Start();

                    double dTimeThreadRec = 5;
                    DateTime dtXTime = DateTime.Now;
                    while (!ThreadCheck.IsAlive)
                    {
                        double dd = (DateTime.Now - dtXTime).TotalMilliseconds / 1000;
                        if (dd > dTimeThreadRec)
                        {

                            System.Windows.MessageBox.Show("Запуск процедуры не удался\n"
                                + "Работоспособность программы не гарантируется", "Внимание !!!",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                        }
                        Console.WriteLine("CDrvRetom: Ждём запуска thread метрология...");
                    }
                }

                if (ThreadCheck.IsAlive)
                {
                    // ClearLV marks every ticked row "не изм." before the first row is programmed.
                    ClearLV();

                    boStartCheck = false;

                    Fout = Fкч;
                    StartIn1_U(2, 0, 3);

                    double dFtek = Fout;
                    double iUtek = Uout;

                    // The search starts from -1 so row 0 is eligible. With no ticked row at all,
                    // the run is flipped straight back off.
                    bStep = SetNextStep(-1, ref dFtek, ref iUtek);
                    if (bStep < 0 || bStep > lstw.Items.Count)
                    {
                        onStart(null, null);

                        lstw.SelectedIndex = -1;
                        bStep = -1;

                        boStopCheck = true;

                        return;
                    }

                    Fout = dFtek; Uout = iUtek;
                    // The first row is programmed with StartOut1 instead of Out_U_F1_Out1, and
                    // automatic sending of digital input data is switched on.
                    StartOut1(dFtek, iUtek, 1, 0.0, 0);
                    Digital_IN_AutoSendDataToComputer(true);

                    SetEnableDisableButton();

                    // The timeout stays disarmed until ReceiveMsg handles the first RMS report.
                    boStartCheck = false;
                }
                else
                {
                    // The worker did not come alive. The failure is reported, and the run is
                    // flipped back off through BeginInvoke, which runs after this handler returns,
                    // so onStart is not re-entered while this call is still running.
                    boStartCheck = false;

                    boStopCheck = true;

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate()
                    {
                        SendMsg(10001, 1, "проверка не запустилась");
                    }));

                    RequestStopAllThread();

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate()
                    {
                        onStart(null, null);

                        bStep = -1;

                        lstw.SelectedIndex = -1;

                    }));
                }
            }
            else
            {
                // Stopping: sends the stop command with message 60, ends the worker, turns off
                // digital input sending, input and output, clears the input boxes and resets the
                // displayed values.
                SendMsg(60, Constants.CMD_STOP);
                bMsecGo = false;

                lstw.SelectedIndex = -1;
                bStep = -1;
                SetEnableDisableButton();

                boStartCheck = false;

                boStopCheck = true;
                RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn1();
                StopOut1();

                inD1.IsChecked = false;
                inD2.IsChecked = false;

                {
                    double dTmp;
                    // As in the constructor, Uout's setter rewrites dBm0, so dBm0 is reset last.
                    Fout = Uizm = dTmp = double.MinValue;
                    Uout = dTmp = double.MinValue;
                    dBm0 = dTmp = double.MinValue;
                }
                UpdateListView();
            }
        }
        #region Параметры проверки
        /// <summary>
        /// Fills the check table. For 200 Hz and for 1200000 Hz it adds rows from 0.06 to 6.0 V,
        /// plus 8, 10 and 12 V when CheckGen12V passes, then five 3.0 V rows from 200 Hz to 1200
        /// kHz. That gives 17 rows, or 23 with 12 V. Does nothing without lstw; without a driver,
        /// b12V stays false.
        /// </summary>
        public override void SetParam()
        {
            base.SetParam();

            if (lstw == null)
            {
                return;
            }

            // Start is enabled only while Fн is not below this bound; with Fн at its initial 0,
            // the button is enabled.
            btnStartStop.IsEnabled = (Fн >= -8.988465674311579E+307);

            Param_Check_test_gen1_in1_R pr = (Param_Check_test_gen1_in1_R)lstw.DataContext;
            if (pr != null)
            {
                bool b12V = false;
                if(drv != null)
                {
                    proc_func_const.RetomInformation ri = ((CDrvRetom)drv).GetRI();

                    RetomHF64_Parameters cbp = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                    if (cbp != null)
                    {
                        b12V = cbp.CheckGen12V(ri);
                    }
                }

                // The two numbers after the label are the frequency in Hz and the voltage in
                // volts, as the labels read. The dBm figures follow the 75-ohm formula in the Uout
                // setter.
                pr.AddElement(-1, "200.0 Гц   0.06 В / -13 дБм", "", 200, 0.06);
                pr.AddElement(-1, "200.0 Гц   0.5 В  /   5 дБм", "", 200, 0.5);
                pr.AddElement(-1, "200.0 Гц   1.5 В  /  15 дБм", "", 200, 1.5);
                pr.AddElement(-1, "200.0 Гц   3.0 В  /  21 дБм", "", 200, 3.0);
                pr.AddElement(-1, "200.0 Гц   4.5 В  /  24 дБм", "", 200, 4.5);
                pr.AddElement(-1, "200.0 Гц   6.0 В  /  27 дБм", "", 200, 6.0);
                if (b12V) pr.AddElement(-1, "200.0 Гц   8.0 В  /  29 дБм", "", 200, 8.0);
                if (b12V) pr.AddElement(-1, "200.0 Гц  10.0 В  /  31 дБм", "", 200, 10.0);
                if (b12V) pr.AddElement(-1, "200.0 Гц  12.0 В  /  33 дБм", "", 200, 12.0);
                pr.AddElement(-1, "1200.0 кГц   0.06 В / -13 дБм", "", 1200000, 0.06);
                pr.AddElement(-1, "1200.0 кГц   0.5 В  /   5 дБм", "", 1200000, 0.5);
                pr.AddElement(-1, "1200.0 кГц   1.5 В  /  15 дБм", "", 1200000, 1.5);
                pr.AddElement(-1, "1200.0 кГц   3.0 В  /  21 дБм", "", 1200000, 3.0);
                pr.AddElement(-1, "1200.0 кГц   4.5 В  /  24 дБм", "", 1200000, 4.5);
                pr.AddElement(-1, "1200.0 кГц   6.0 В  /  27 дБм", "", 1200000, 6.0);
                if (b12V) pr.AddElement(-1, "1200.0 кГц   8.0 В  /  29 дБм", "", 1200000, 8.0);
                if (b12V) pr.AddElement(-1, "1200.0 кГц  10.0 В  /  31 дБм", "", 1200000, 10.0);
                if (b12V) pr.AddElement(-1, "1200.0 кГц  12.0 В  /  33 дБм", "", 1200000, 12.0);

                pr.AddElement(-1, "200.0 Гц   3.0 В", "", 200, 3.0);
                pr.AddElement(-1, "500.0 Гц   3.0 В", "", 500, 3.0);
                pr.AddElement(-1, "24.0 кГц   3.0 В", "", 24000, 3.0);
                pr.AddElement(-1, "600.0 кГц  3.0 В", "", 600000, 3.0);
                pr.AddElement(-1, "1200.0 кГц 3.0 В", "", 1200000, 3.0);
            }
        }
        /// <summary>
        /// Copies the parameter slots back into the row objects. Row bNum (1-based) reads slots 1
        /// to 4 plus (bNum - 1) * 5 into Col_2 to Col_5, so bNum 3 reads slots 11 to 14, and SetStr
        /// column 0 lands in Col_2. The visible text boxes are then refreshed.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                Param_Check_test_gen1_in1_R pr = (Param_Check_test_gen1_in1_R)lstw.DataContext;
                if (pr != null)
                {
                    IEnumerable<ListParamProverka_Check_test_gen1_in1> q0 = from pp in pr
                                                                            where pp != null
                                                                            select pp;
                    foreach (ListParamProverka_Check_test_gen1_in1 e in q0)
                    {
                        e.Col_2 = GetParam((uint)(1 + (e.bNum - 1) * 5));
                        e.Col_3 = GetParam((uint)(2 + (e.bNum - 1) * 5));
                        e.Col_4 = GetParam((uint)(3 + (e.bNum - 1) * 5));
                        e.Col_5 = GetParam((uint)(4 + (e.bNum - 1) * 5));
                    }
                }

                UpdateListView();
            }
        }

        /// <summary>
        /// Writes "не изм." into all five slots of every ticked row, using bNum - 1 as the row
        /// index, then refreshes. Unticked rows keep their old results.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null)
            {
                return;
            }

            Param_Check_test_gen1_in1_R pr = (Param_Check_test_gen1_in1_R)lstw.DataContext;
            if (pr == null)
            {
                return;
            }

            for (int i = 0; i < pr.Count; i++)
            {
                ListParamProverka_Check_test_gen1_in1 x = pr[i];
                if (x != null && x.cbC)
                {
                    SetStr(x.bNum - 1, "не изм.");
                }
            }

            UpdateLV();
        }

        /// <summary>
        /// Row index maps to slots 1 + index*5 through 5 + index*5. twoindex -1 fills all five, 0
        /// to 4 picks one, and any other value writes nothing. Example: index 2 with twoindex 1
        /// writes slot 12.
        /// </summary>
        void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 5), str);
                SetParam((uint)(2 + index * 5), str);
                SetParam((uint)(3 + index * 5), str);
                SetParam((uint)(4 + index * 5), str);
                SetParam((uint)(5 + index * 5), str);
            }
            else
            {
                switch (twoindex)
                {
                    case 0: SetParam((uint)(1 + index * 5), str); break;
                    case 1: SetParam((uint)(2 + index * 5), str); break;
                    case 2: SetParam((uint)(3 + index * 5), str); break;
                    case 3: SetParam((uint)(4 + index * 5), str); break;
                    case 4: SetParam((uint)(5 + index * 5), str); break;
                }
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree from root, using an explicit stack; root itself is
        /// tested too. Returns the match reached after skipping bSkip earlier matches, or null.
        /// Children are pushed in order and popped in reverse, so later children are visited first
        /// and bSkip counts matches in that order.
        /// </summary>
        FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement item = (FrameworkElement)stack.Pop();
                if (item.Name == name)
                {
                    if (bSkip == 0)
                    {
                        return item;
                    }
                    bSkip--;
                }
                int count = VisualTreeHelper.GetChildrenCount(item);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(item, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        /// <summary>
        /// Same search without skipping: returns the first match in the same later-child-first
        /// order.
        /// </summary>
        FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement item = (FrameworkElement)stack.Pop();
                if (item.Name == name)
                {
                    return item;
                }
                int count = VisualTreeHelper.GetChildrenCount(item);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(item, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        /// <summary>
        /// Walks the same tree and counts down matching TextBoxes with _bStep_. The first _bStep_
        /// of them get a transparent background, every later one is painted LightGreen, and the
        /// last painted one is returned, or null if none is. Matches that are not TextBoxes are
        /// ignored. Example: three matches with _bStep_ 1 give transparent, green, green, and the
        /// third is returned.
        /// </summary>
        FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement fe_ = null;
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement item = (FrameworkElement)stack.Pop();
                if (item.Name == name)
                {
                    {
                        TextBox tb_ = item as TextBox;
                        if (tb_ != null)
                        {
                            if (_bStep_ == 0)
                            {
                                fe_ = item;

                                tb_.Background = Brushes.LightGreen;
                            }
                            else
                            {
                                tb_.Background = Brushes.Transparent;

                                _bStep_--;
                            }
                        }
                    }
                }
                int count = VisualTreeHelper.GetChildrenCount(item);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(item, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return fe_;
        }
        #endregion

        private void BindConv()
        {

        }
        /// <summary>
        /// Replaces the TextBox's Text binding with a copy that differs only in ConverterParameter,
        /// because a WPF Binding cannot be changed once it is in use. Only path, converter, element
        /// name, mode, update trigger and fallback value are carried over. A null box, or one
        /// without a Text binding, is left alone.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
            {
                return;
            }
            Binding be = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (be == null)
            {
                return;
            }
            Binding binding = new Binding()
            {
                Path = be.Path,
                Converter = be.Converter,
                ConverterParameter = convParam,
                ElementName = be.ElementName,
                Mode = be.Mode,
                UpdateSourceTrigger = be.UpdateSourceTrigger,
                FallbackValue = be.FallbackValue,
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, binding);
        }

        /// <summary>
        /// Refreshes the value and background of the five TextBoxes named "tb" in each row, picked
        /// through FindByName with skip counts 4 down to 0. Rows without a generated container,
        /// such as virtualized rows out of view, give null and are skipped.
        /// </summary>
        void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi_ = lstw.ItemContainerGenerator.ContainerFromIndex(i) as System.Windows.Controls.ListViewItem;
                    if (lvi_ != null)
                    {
                        {
                            TextBox tb_ = FindByName("tb", lvi_, 4) as TextBox;
                            if (tb_ != null)
                            {
                                proc.UpdateDataFrameworkElement(tb_);
                                proc.UpdateBGDataFrameworkElement(tb_);
                            }
                        }
                        {
                            TextBox tb_ = FindByName("tb", lvi_, 3) as TextBox;
                            if (tb_ != null)
                            {
                                proc.UpdateDataFrameworkElement(tb_);
                                proc.UpdateBGDataFrameworkElement(tb_);
                            }
                        }
                        {
                            TextBox tb_ = FindByName("tb", lvi_, 2) as TextBox;
                            if (tb_ != null)
                            {
                                proc.UpdateDataFrameworkElement(tb_);
                                proc.UpdateBGDataFrameworkElement(tb_);
                            }
                        }
                        {
                            TextBox tb_ = FindByName("tb", lvi_, 1) as TextBox;
                            if (tb_ != null)
                            {
                                proc.UpdateDataFrameworkElement(tb_);
                                proc.UpdateBGDataFrameworkElement(tb_);
                            }
                        }

                        {
                            TextBox tb_ = FindByName("tb", lvi_, 0) as TextBox;
                            if (tb_ != null)
                            {
                                proc.UpdateDataFrameworkElement(tb_);
                                proc.UpdateBGDataFrameworkElement(tb_);
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Next needs a row after bStep, and Back a row before it. Ok and Cancel are disabled
        /// whenever a row is selected or a run is on. Example: with 17 rows, bStep 16 enables only
        /// Back; bStep -1 with the run stopped enables only Ok and Cancel.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool btnBackP = false;
            bool btnNextP = false;
            bool btnOkP = true;
            bool btnCancelP = true;

            if (lstw != null)
            {
                if (bStep >= 0 && bStep < lstw.Items.Count - 1)
                {
                    btnNextP = true;
                }
                if (bStep >= 1 && bStep < lstw.Items.Count)
                {
                    btnBackP = true;
                }
            }
            if (bStep >= 0 || boStart_Stop)
            {
                btnOkP = false;
                btnCancelP = false;
            }
            btnOk.IsEnabled = btnOkP;
            btnCancel.IsEnabled = btnCancelP;
            btnBack.IsEnabled = btnBackP;
            btnNext.IsEnabled = btnNextP;

            UpdateListView();
        }

        /// <summary>
        /// Index of the current row in lstw, -1 for none. onSave and rb_Set read it as a step
        /// number from 0 to 3.
        /// </summary>
        public int bStep { get; set; }
        /// <summary>
        /// Only moves the index back and refreshes the buttons. Nothing is sent to the device, and
        /// the list selection is not changed.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (bStep > 0) bStep--;

            SetEnableDisableButton();
        }
        /// <summary>
        /// Unlike onBack, this programs the outputs for the next ticked row; when no ticked row
        /// follows, it calls onStart.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            GoNextStep();
        }

        /// <summary>
        /// Stores the frequency, the measured voltage, the power in watts across 75 ohms and the
        /// same power in dBm into a parameter group chosen by bStep. Step 1 uses Param1, 4, 5 and
        /// 6; step 2 uses Param7, 10, 11 and 12; step 3 uses Param13, 16, 17 and 18. Step 0 saves
        /// nothing and skips UpdateLV, and any other step only runs UpdateLV.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double dTmp = double.MinValue;
            double Power = double.MinValue;

            {
                dTmp = Uizm * Uizm / 75;
                // Example: Uizm 3.0 gives 9/75 = 0.12 W, which is 120 mW and 10*log10(120) ≈ 20.8
                // dBm. The watts pass through CheckZero with a 1.0E-6 bound before the logarithm.
                Power = 10 * Math.Log10(1000 * proc.CheckZero(dTmp, 1.0E-6));
            }

            switch (bStep)
            {
                case 0:
                    return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = dTmp.ToString();
                    Param6 = Power.ToString();

                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = dTmp.ToString();
                    Param12 = Power.ToString();

                    break;
                case 3:
                    Param13 = Fout.ToString();
                    Param16 = Uizm.ToString();
                    Param17 = dTmp.ToString();
                    Param18 = Power.ToString();

                    break;
            }

            UpdateLV();
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Checks the radio button for steps 0 to 3, and rb0 for any other bStep including -1, then
        /// refreshes the buttons.
        /// </summary>
        void rb_Set()
        {
            bool rb0P = false;
            bool rb1P = false;
            bool rb2P = false;
            bool rb3P = false;

            switch (bStep)
            {
                case 0: rb0P = true; break;
                case 1: rb1P = true; break;
                case 2: rb2P = true; break;
                case 3: rb3P = true; break;
                default: rb0P = true; break;
            }

            rb0.IsChecked = rb0P;
            rb1.IsChecked = rb1P;
            rb2.IsChecked = rb2P;
            rb3.IsChecked = rb3P;

            SetEnableDisableButton();
        }
        private void win_Check_test_gen1_in1_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        /// <summary>
        /// Inverts the tick on every row object, whether shown or not. It then refreshes the "cb"
        /// box of each generated row container and the list background. onStart disables this
        /// button during a run.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi_ = lstw.ItemContainerGenerator.ContainerFromIndex(i) as System.Windows.Controls.ListViewItem;
                    ListParamProverka_Check_test_gen1_in1 pp = lstw.Items[i] as ListParamProverka_Check_test_gen1_in1;
                    if (pp != null)
                    {
                        pp.cbC = !pp.cbC;
                    }

                    if (lvi_ != null)
                    {
                        CheckBox cb = FindByName("cb", lvi_) as CheckBox;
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
