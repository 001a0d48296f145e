/*
 * Runs an automatic threshold and bandwidth search in a WPF dialog. The generator voltage is tuned
 * until digital input D1 trips, then the frequency is swept down and up to find where D1 drops out
 * on each side. A worker thread started by onStart sends each generator setting when
 * boReadySend_Gen is raised and then marks a reading as due. ReceiveMsg handles the measured
 * amplitude (message 180/35) and the input bits (190/44), advances iStep and raises
 * boReadySend_Gen again. The two threads share volatile flags, UI updates go through the
 * dispatcher, and results land in the numbered Param fields before a second onStart call toggles
 * the check off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using proc_func_const;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace R64_UPKC_PRD
{
    public partial class check_14 : CheckMain
    {
        #region Свойства Окна
        /// <summary>
        /// The setter pushes the new value to its bound text block through
        /// proc.UpdateDataFrameworkElement, so assignments made in dispatcher callbacks refresh the
        /// display at once; Uout and Fout work the same way.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }
        public double Fout
        {
            get { return _Fout; }
            set
            {
                _Fout = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }
        double _Uizm;
        double _Uout;
        double _Fout;

        /// <summary>
        /// Bounds for Uout: DoCheck ends the search when Uout leaves them, and the stop branch of
        /// onStart reports which bound was crossed.
        /// </summary>
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        /// <summary>
        /// Voltage increment for the ramps in steps 1 to 3; each step overwrites it with 0.02,
        /// -0.0025 or 0.001 before use.
        /// </summary>
        double Ustep = 0.02;
        /// <summary>
        /// While false, DoCheck resends the last generator output if no new one has been requested
        /// for 10 seconds; it stays true until onStart has fully started the search.
        /// </summary>
        volatile bool StopAutoVGen = true;
        /// <summary>
        /// Correction step for Uout in steps 4 and 5, taken from the tripping voltage at the end of
        /// step 3 with a floor of 0.1.
        /// </summary>
        double dStepU = 0.1;
        /// <summary>
        /// Current frequency step of the edge search; it is reset to d_StepF1 at the start of each
        /// sweep and divided by d_StepF3 on each refinement.
        /// </summary>
        double dStepF = 1000.0;
        /// <summary>
        /// Latest bits 1 and 2 of the digital input byte from message 190/44; they are written on
        /// the receiving thread and read inside dispatcher callbacks.
        /// </summary>
        volatile byte D1 = 0x00;
        volatile byte D2 = 0x00;

        /// <summary>
        /// Highest valid step; DoCheck stops the check if iStep exceeds it.
        /// </summary>
        const byte iStepMax = 5;
        const double d_StepF1 = 1000.0;
        const double d_StepF2 = 100.0;
        const double d_StepF3 = 10.0;
        #endregion
        public check_14()
        {
            // Backing storage for the numbered parameters reached through GetParam and SetParam.
            _Param = new string[300];
            this.InitializeComponent();
            sbRetomHFConnect = spButton;
            // double.MinValue marks the readings as not yet measured; the stop branch of onStart
            // restores it.
            Fout = Uout = Uizm = double.MinValue;
        }
        /// <summary>
        /// After the base class loads a parameter set, the start button is revalidated against the
        /// newly loaded frequency and voltage.
        /// </summary>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (Param1 != null && Param6 != null)
            {
                Check(Param1, Param6);
            }
        }
        /// <summary>
        /// Enables the start button only when param1 converts to a value inside the generator
        /// frequency range and param6 to one inside its voltage range; a conversion exception
        /// disables it.
        /// </summary>
        void Check(string param1, string param6)
        {
            bool bI1 = false;
            bool bI2 = false;
            try {
                if (param1 != null && param6 != null)
                {
                    double d1 = proc.FullConvertFrom(param1);
                    double d2 = proc.FullConvertFrom(param6);
            if (btnStartStop != null)
            {
                if (d1 >= Constants.MIN_FREQ_GEN_1 && d1 <= Constants.MAX_FREQ_GEN_1)
                    bI1 = true;
                else
                    bI1 = false;
                if (d2 >= Constants.MIN_U_GEN_1 && d2 <= Constants.MAX_U_GEN_1)
                    bI2 = true;
                else
                    bI2 = false;

                if (bI1 && bI2) btnStartStop.IsEnabled = true;
                else btnStartStop.IsEnabled = false;
            }
                }
                else
                {
                    btnStartStop.IsEnabled = false;
                }
            }
            catch (Exception)
            {
                if (btnStartStop != null)
                {
                    btnStartStop.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Each setter stores the value and reruns Check with the other stored parameter, so
        /// editing either field updates the start button.
        /// </summary>
        public override string Param1
        {
            get
            {
                return GetParam(1);
            }
            set
            {
                SetParam(1, value);
                Check(value, Param6);
            }
        }
        public override string Param6
        {
            get
            {
                return GetParam(6);
            }
            set
            {
                SetParam(6, value);
                Check(Param1, value);
            }
        }

        /// <summary>
        /// Builds the window and registers it with the mediator; the bound Start_Stop value and the
        /// internal run flag both begin cleared.
        /// </summary>
        public check_14(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Result = true;
            this.Close();
        }
        /// <summary>
        /// While the window is visible, two messages are handled: 180/35 carries the measured
        /// amplitude that drives the search, and 190/44 carries the digital input byte whose bit 1
        /// becomes D1.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (this.IsVisible == false)
                return;

            // A missing payload gives TypeCode.Empty, so the type checks below fail without
            // dereferencing null.
            TypeCode tc1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            if (message == 180 && command == 35)
            {
                // Readings are ignored unless a check is running and iStep is past 0, which
                // onStart sets only once the outputs are started.
                if (this.IsVisible && boStart_Stop && iStep != 0 && oParam1 != null)
            {
                double dUIzm__ = double.MinValue;

                // A raw UInt64 sample becomes the square root of itself divided by the ADC
                // divisor; a double payload is used as given, and any other type leaves dUIzm__ at
                // double.MinValue.
                if (tc1 == TypeCode.UInt64)
                {
                    ulong ui64Ud = (ulong)oParam1;
                    dUIzm__ = Math.Sqrt(ui64Ud / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                }
                    
                if (tc1 == TypeCode.Double)
                    dUIzm__ = (double)oParam1;

                // The step logic runs on the UI thread because it writes bound properties and may
                // call onStart.
                this.Dispatcher.Invoke((Action)(() => 
                { 
                    Uizm = dUIzm__;
                    // From step 4 on, the amplitude is held within ±5 % of Uch*1.4 (for Uch = 0.5
                    // that is 0.665 to 0.735). A reading outside the window nudges Uout by
                    // dStepU/1.4*Uch toward it and resends without looking at D1, so frequency
                    // steps are judged only at the held level.
                    if (iStep > 3)
                    {
                        double d1 = Uch * 1.4 * 0.95;
                        Param15 = d1.ToString();
                        double d2 = Uch * 1.4 * 1.05;
                        Param17 = d2.ToString();

                        if (d1 > Uizm || d2 < Uizm)
                        {
                            Uout += (dStepU / 1.4 * Uch) * ((d1 > Uizm) ? +1.0 : -1.0);
                            boReadySend_Gen = true;
                            boReadyRead_Ampl = false;
                            return;
                        }
                    }

                    // Each evaluated reading publishes the current step number in Param16.
                    Param16 = Convert.ToString(iStep);

                    switch (iStep)
                    {
                        case 0:
                            break;
                        // Step 1 ramps Uout up in 0.02 steps until D1 is set.
                        case 1:
                            if (D1 == 0x01)
                            {
                                iStep = 2;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                return;
                            }
                            else
                            {
                                Ustep = 0.02;
                                Uout += Ustep;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                                return;
                            }
                        // Step 2 lowers Uout in 0.0025 steps until D1 clears, backing off the
                        // overshoot of the coarse ramp.
                        case 2:
                            if (D1 == 0x00)
                            {
                                iStep = 3;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }
                            else
                            {
                                Ustep = -0.0025;
                                Uout += Ustep;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }
                            break;
                        // Step 3 ramps up again in 0.001 steps; the first reading with D1 set
                        // gives the threshold voltage Uch.
                        case 3:
                            if (D1 == 0x01)
                            {
                                iStep = 4;
                                // The threshold replaces Param6 and sets the amplitude window, the
                                // output is tripled, and Fout moves 5000 below its current value
                                // to begin the lower-edge sweep at the coarse step.
                                Param6 = Uizm.ToString();
                                Uch = Uizm;
                                dStepU = Uch < 0.1 ? 0.1 : Uch;
                                Uout = Uizm * 3;

                                Fout -= 5000.0;

                                dStepF = d_StepF1;
                                boFirst = true;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }
                            else
                            {
                                Ustep = 0.001;
                                Uout += Ustep;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }
                            break;

                        // Step 4 finds the lower frequency edge. While D1 is set, Fout drops by
                        // dStepF; once D1 clears, boFirst is cleared and Fout steps back; the next
                        // set reading moves half a step into the gap and divides the step by ten.
                        case 4:
                            if (D1 == 0x01)
                            {
                                if (boFirst == true)
                                {
                                    Fout -= dStepF;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                }
                                else
                                {
                                    // Refinement traced from dStepF = 1000: subtract 500 and the
                                    // step becomes 100, then subtract 50 and it becomes 10; at
                                    // that point 5 is not above 10 or 100, so the edge is
                                    // accepted.
                                    if ((dStepF / 2.0) > d_StepF3)
                                    {
                                        Fout -= (dStepF / 2.0);
                                        boFirst = true;
                                        dStepF = dStepF / d_StepF3;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                    }
                                    else
                                    {
                                        if ((dStepF / 2.0) > d_StepF2)
                                        {
                                            Fout -= (dStepF / 2.0);
                                            boFirst = true;
                                            dStepF = dStepF / d_StepF3;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }
                                        else
                                        {
                                            // The lower edge is stored in Param3, and step 5
                                            // restarts the sweep 5000 above the frequency in
                                            // Param1 at the coarse step.
                                            iStep = 5;
                                            Param3 = Fout.ToString();
                                            Fout = (proc.FullConvertFrom(Param1) + 5000.0);
                                            boFirst = true;
                                            dStepF = d_StepF1;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                boFirst = false;
                                Fout += dStepF;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }
                            break;

                        // Step 5 mirrors step 4 upward to find the upper edge.
                        case 5:
                            if (D1 == 0x01)
                            {
                                if (boFirst == true)
                                {
                                    Fout += dStepF;
                                    boReadySend_Gen = true;
                                    boReadyRead_Ampl = false;
                                }
                                else
                                {
                                    // Traced from dStepF = 1000: add 500 and the step becomes 100;
                                    // 50 is not above 100 but is above 10, so add 50 and the step
                                    // becomes 10; at 5 the edge is accepted.
                                    if ((dStepF / 2.0) > d_StepF2)
                                    {
                                        Fout += (dStepF / 2.0);
                                        boFirst = true;
                                        dStepF = dStepF / d_StepF3;
                                        boReadySend_Gen = true;
                                        boReadyRead_Ampl = false;
                                    }
                                    else
                                    {
                                        if ((dStepF / 2.0) > d_StepF3)
                                        {
                                            Fout += (dStepF / 2.0);
                                            boFirst = true;
                                            dStepF = dStepF / d_StepF3;
                                            boReadySend_Gen = true;
                                            boReadyRead_Ampl = false;
                                        }
                                        else
                                        {
                                            // The upper edge goes in Param5, the width in Param4
                                            // and the centre in Param7; with Param3 = 49000 and
                                            // Fout = 51000 the width is 2000 and the centre 50000.
                                            Param5 = Fout.ToString();
                                            double d__ = (Fout - proc.FullConvertFrom(Param3));
                                            Param4 = d__.ToString();
                                            d__ = Fout - d__ / 2.0;
                                            Param7 = d__.ToString();
                                            // Raising boStopCheck ends the worker loop, and
                                            // onStart toggles the running check off.
                                            boStopCheck = true;
                                            onStart(null, null);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                boFirst = false;
                                Fout -= dStepF;
                                boReadySend_Gen = true;
                                boReadyRead_Ampl = false;
                            }
                            break;
                    }
                } ), null);
            }
            }
            else
            if (message == 190 && command == 44 && oParam1 != null)
            {
                // Any payload that is not a byte is read as 0, which clears both bits.
                TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                byte bD = 0x00;

                if (tc == TypeCode.Byte)
                    bD = (byte)oParam1;

                D1 = (byte)proc.GetBit(bD, 1);
                D2 = (byte)proc.GetBit(bD, 2);

                // The checkbox is updated only while a check runs; the flag is tested again inside
                // the callback because the check can stop before the callback executes.
                if (boStart_Stop)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                            {
                                if (boStart_Stop)
                                    inD1.IsChecked = D1 == 0x01 ? true : false;
                            }), null);
                }
            }
        }

        /// <summary>
        /// Signals the worker to leave its loop, waits up to 100 ms for it and then aborts it;
        /// clearing the reference makes the next start create a new thread.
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

        #region Параметры
        /// <summary>
        /// The setter stores the value and refreshes the start/stop button; onStart writes the
        /// backing field directly instead.
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }

        }
        bool _Start_Stop;
        volatile bool boStart_Stop = false;
        /// <summary>
        /// Send counters are reset at each start; each generator output in DoCheck increments
        /// ui32_GenSend and ui32_MultSendGet.
        /// </summary>
        volatile UInt32 ui32_GenSend = 0;
        volatile UInt32 ui32_MultGet = 0;
        volatile UInt32 ui32_MultSendGet = 0;

        /// <summary>
        /// Handshake between the threads: ReceiveMsg or the timeout raises boReadySend_Gen, and
        /// DoCheck clears it, sends the output and raises boReadyRead_Ampl.
        /// </summary>
        volatile bool boReadyRead_Ampl = false;
        volatile bool boReadySend_Gen = false;
        #endregion

        System.Threading.Thread ThreadCheck = null;
        /// <summary>
        /// boStopCheck ends DoCheck's loop, and boStartCheck keeps the loop idle until onStart has
        /// finished initialising the outputs.
        /// </summary>
        volatile bool boStopCheck = false;
        volatile bool boStartCheck = false;
        private byte _iStep;


        /// <summary>
        /// The setter also refreshes the step label shown while the check runs.
        /// </summary>
        public byte iStep
        {
            get { return _iStep; }
            set 
            {
                _iStep = value;
                proc.UpdateDataFrameworkElement(___Label___Шаг_NAME);
            }
        }

        /// <summary>
        /// Uch is the threshold voltage found in step 3. boFirst is true while a sweep still moves
        /// in its initial direction and false once D1 has cleared and the step must be refined.
        /// </summary>
        double Uch;
        bool boFirst;

        /// <summary>
        /// Worker loop started by onStart. It polls the shared flags and posts each generator
        /// update to the dispatcher, so device calls happen on the UI thread.
        /// </summary>
        public void DoCheck()
        {
            double dTimaut = 10.0;
            DateTime startTime_ = DateTime.Now;

            while (boStopCheck == false)
            {
                if (boStartCheck == false)
                {
                    proc.ThreadSleep(20, 50, false);
                    continue;
                }
                else
                {
                    TimeSpan tsCheckTimaut = DateTime.Now - startTime_;
                    // If no reading requests the next output within 10 seconds of the last send,
                    // the current Fout and Uout are sent again.
                    if (StopAutoVGen == false)
                    {
                        if ((tsCheckTimaut.TotalMilliseconds / 1000.0) > dTimaut)
                        {
                            boReadySend_Gen = true;
                            boReadyRead_Ampl = false;
                        }
                    }

                    if (boReadySend_Gen == true)
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            boReadySend_Gen = false;

                            // Leaving the voltage range or passing step 5 ends the check, and
                            // onStart then reports any voltage out of range.
                            if (Uout > Umax || Uout < Umin || iStep > iStepMax)
                            {
                                onStart(null, null);
                                boStopCheck = true;
                                return;
                            }

                            // After the output is set, message 80/45 is sent and a reading is
                            // marked as due; resetting startTime_ restarts the timeout.
                            Out_U_F1_Out1(Fout, Uout);
                            ui32_GenSend++;
                            SendMsg(80, 45);
                            ui32_MultSendGet++;
                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }), null);
                    }
                    else
                    {
                        proc.ThreadSleep(40, 50, false);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the check. Starting creates the worker, waits for it, loads the start frequency
        /// from Param1 and the voltage from Param6, starts the generator and inputs, then sets
        /// iStep to 1 and opens the worker's gate. Stopping tears these down and reports an
        /// out-of-range voltage.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            spШаг.Visibility = boStart_Stop == false ? Visibility.Collapsed : Visibility.Visible;

            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            if (boStart_Stop == true)
            {
                this.SetParamRetom(null);
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                // A new thread is needed on each start because RequestStopAllThread discards the
                // previous one.
                ThreadCheck = new System.Threading.Thread(this.DoCheck);
                ThreadCheck.Start();

                {
                    double dCounter = 5.0;
                    DateTime dtTimeStart = DateTime.Now;

                    // Busy-waits up to 5 seconds for the thread to report alive; on timeout a
                    // warning is shown and the failure branch below runs.
                    while (ThreadCheck.IsAlive == false)
                    {
                        if (((DateTime.Now - dtTimeStart).TotalMilliseconds / 1000.0) > dCounter)
                        {
                            MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                        }
                        Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                    }
                }

                if (ThreadCheck.IsAlive == true)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;

                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    Fout = proc.FullConvertFrom(this.Param1);

                    // All result parameters start with the same "не изм." text, and Param2 =
                    // Param3 = Param4 copies that text into Param2 too.
                    Param5 = Param4 = Param3 = Param7 = "не изм.";
                    Param2 = Param3 = Param4;

                    Uout = proc.FullConvertFrom(this.Param6);

                    StartOut1(Fout, Uout);
                    Digital_IN_AutoSendDataToComputer(true);
                    StartIn2(1, 3, 0, 0, 3, true);

                    // iStep is set to 1 and boStartCheck opened only after the outputs are
                    // running, so neither readings nor the worker loop act earlier.
                    iStep = 1;

                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    // On failure the stop flags are set and an error is posted as message 10001;
                    // the recursive onStart call takes the stop branch because boStart_Stop is
                    // still true.
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, "проверка не запустилась"); }));
                    this.onStart(null, null);
                }
            }
            else
            {
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;

                this.RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();

                StopOut1();
                inD1.IsChecked = false;

                // A finish outside Umin..Umax means the search pushed the voltage past the
                // generator limits, and the message names the bound crossed.
                if (Uout > Umax || Uout < Umin)
                {
                    string sMessage = "Проверка прошла не удачно >>> ";
                    string sErr = String.Empty;

                    if (Uout < Umin) sErr = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                    else if (Uout > Umax) sErr = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);

                    MessageBox.Show(sMessage + sErr, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                Fout = Uout = Uizm = double.MinValue;
                // Setting StopAutoVGen disables the 10-second resend until the next start.
                StopAutoVGen = true;
            }
        }

    }
}
