/*
 * Runs a threshold-and-bandwidth check in a WPF window. A background loop drives the generator at
 * frequency Fout and voltage Uout. Each ADC amplitude reading that ReceiveMsg gets back advances a
 * step machine whose branches depend on digital input bit D1. Steps 1–6 ramp the voltage to find
 * where D1 switches on. Steps 7 and 8 then sweep the frequency down and up to the points where D1
 * drops, while the measured input is held near ten times that threshold. The loop and the handler
 * hand off through volatile flags, and onStart toggles between starting the hardware and thread
 * and tearing them down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Threading;
using DrvRetHF64;
using proc_func_const;
using System.Collections.Concurrent;
using Microsoft.Win32;
using R64_PVZU_E;

namespace R64_PVZU_E
{
    public partial class check_13 : CheckMain
    {
        /// <summary>
        /// Last state of the step machine; DoCheck ends the run when iStep exceeds it.
        /// </summary>
        const byte iStepMax = 8;
        private double _Uizm;
        private double _Uout;
        private double _Fout;
        /// <summary>
        /// Written by the digital-input branch of ReceiveMsg and read by step logic running on the
        /// dispatcher, so they are shared across threads.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;

        /// <summary>
        /// These serve as frequency steps in Hz, and also as a milliseconds-per-second divisor
        /// (d_StepF1) and as the ×10 voltage multiplier and step divisor (d_StepF3).
        /// </summary>
        const double d_StepF1 = 1000;
        const double d_StepF2 = 100;
        const double d_StepF3 = 10;

        /// <summary>
        /// Each setter refreshes its bound text block; Double.MinValue is used as the "no value"
        /// sentinel.
        /// </summary>
        public double Uizm { get { return _Uizm; } set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } }
        public double Uout { get { return _Uout; } set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); } }
        public double Fout { get { return _Fout; } set { _Fout = value; proc.UpdateDataFrameworkElement(tbFout); } }

        /// <summary>
        /// Generator voltage limits; DoCheck stops the run when Uout leaves them, and the stop path
        /// reports which bound was crossed.
        /// </summary>
        double Umin = proc_func_const.Constants.MIN_U_GEN_1;
        double Umax = proc_func_const.Constants.MAX_U_GEN_1;
        double Ustep = 0.02;

        /// <summary>
        /// Time of the last generator send or range change; DoCheck forces a resend once more than
        /// 10 s have passed since it, unless StopAutoVGen is set.
        /// </summary>
        DateTime startTime_ = DateTime.Now;
        volatile bool StopAutoVGen = true;

        /// <summary>
        /// Base for output corrections in steps 7 and 8, each a fifth of it; it is set to the found
        /// threshold, but never below 0.1.
        /// </summary>
        double dStepU = 0.1; 
        /// <summary>
        /// Current frequency step in Hz: starts at 1000 and is divided by 10 each time an edge is
        /// narrowed.
        /// </summary>
        double dStepF = d_StepF1;

        public check_13()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;

            // The chained assignment resets all three to the sentinel, and each setter updates its
            // display.
            Fout = Uout = Uizm = Double.MinValue;
        }

        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            Double d; 
            // A Param1 that parses to a non-NaN number is rewritten in the form d.ToString()
            // gives; a null or unparseable value is replaced by Fprm.
            if (Param1 != null && proc.DoubleTryParse(Param1, out d) && !Double.IsNaN(d)) 
                 Param1 = d.ToString(); 
            else Param1 = Fprm.ToString();

            // A non-numeric Param6 is replaced by Uч only when Uч holds a real value; comparing
            // with MinValue/2 treats the MinValue sentinel as unset.
            if (Param6 != null && !proc.DoubleTryParse(Param6, out d) && Uч > Double.MinValue / 2) 
                Param6 = Uч.ToString(); 

            if (Param1 != null && Param6 != null) { Check(Param1, Param6); }
            Dispatcher.Invoke(new Action(() => { SendMsg(SD32_MTD_MSG_INSERT.R64_PVZU_E, Ch13, String.Format("Ch13 Uч {0} {1}", Uч, Param6)); }));
        }
        /// <summary>
        /// Enables the start button only when both strings convert and fall inside the generator's
        /// frequency and voltage ranges; a conversion exception disables it.
        /// </summary>
        void Check(String param1, String param6)
        {
            try
            {
                if(param1 != null && param6 != null)
                { 
                    Double par1 = proc.FullConvertFrom(param1);
                    Double par6 = proc.FullConvertFrom(param6);
                    if(btnStartStop != null)
                    { 
                        if(par1 >= proc_func_const.Constants.MIN_FREQ_GEN_1 && par1 <= proc_func_const.Constants.MAX_FREQ_GEN_1 && 
                           par6 >= proc_func_const.Constants.MIN_U_GEN_1 && par6 <= proc_func_const.Constants.MAX_U_GEN_1)
                        { 
                            btnStartStop.IsEnabled = true;
                        }
                        else btnStartStop.IsEnabled = false;
                    }
                }
                else btnStartStop.IsEnabled = false;
            }
            catch(Exception)
            {
                if (btnStartStop != null) btnStartStop.IsEnabled = false;
            }
        }

        /// <summary>
        /// Both setters re-run Check with the other parameter, so the start button follows every
        /// edit of either value.
        /// </summary>
        public override String Param1 { get { return GetParam(Ch13) ; } set { SetParam(Ch13, value) ; Check (value, Param6);}}
        public override String Param6 { get { return GetParam(Ch16) ; } set { SetParam(Ch16, value) ; Check (Param1, value);}}

        public check_13(proc_func_const.GroupMediator Mediator)   : this()
        {
            SetMediator(Mediator);
            // A new window starts in the stopped state.
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(Int64 message, Int64 command, Object oParam1, Object oParam2, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Messages are processed only while the window is shown.
            if (!IsVisible) return;
            TypeCode p1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode p2 = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode p3 = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            // Input IN1 & IN2 & IN3  Transiver 1 & 2
            // -------------------------------------------------------------------------------- 
            if ((message == SD32_MTD_MSG_RETOM_SOURCE.Ch1 || message == SD32_MTD_MSG_RETOM_SOURCE.Ch2) && (command == (Int64)DrvRetHF64.RetomHF64_ADC_ReadData.SD32_MTD_RETOM_HF64_ADC_READ_SAMPLES))
            {
                // Samples are ignored until a run is active and iStep is non-zero; iStep stays 0
                // during startup and after stop.
                if (!IsVisible || boStart_Stop == false || iStep == 0) return;
                Double _dU__ = Double.MinValue;
                if (oParam1 == null) return;
                if (oParam1 != null)
                {
                    if (p1 == TypeCode.UInt64)
                    {
                        UInt64 _RMS = (UInt64)oParam1;
                        // The two ADC channels scale the raw value by different divisors before
                        // the square root.
                        _dU__ = Math.Sqrt(_RMS / ((message == SD32_MTD_MSG_RETOM_SOURCE.Ch1) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2)); // uInt64 sqrt()
                    }
                    if (p1 == TypeCode.Double) _dU__ = (Double)oParam1;
                }
                // Step logic runs on the dispatcher because the Param and property setters touch
                // controls.
                Dispatcher.Invoke(new Action(() =>
                {                    
                    Uizm = _dU__;
                    SendMsg(SD32_MTD_MSG_INSERT.R64_PVZU_E, Ch13, String.Format("Ch13 шаг {2}, Uizm {3}мВ, Fout {0}Гц, Uout {1}В {4}", Fout, Uout, iStep, Uizm * 1000, p1));

                    RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_; 
                    if (_RetomHF64_Parameters_ != null)
                    {                        
                        Int64 ch = SD32_MTD_MSG_INSERT.RetomHF64_Ch2x; Byte _MaxV = 2;
                        bool boReset = false;
                        switch (message)
                        {
                            case SD32_MTD_MSG_RETOM_SOURCE.Ch1:
                                ch = SD32_MTD_MSG_INSERT.RetomHF64_Ch1x;
                                // Auto-ranging: when CalcPredelAuto changes the range byte, the
                                // new range is written, startTime_ is reset, acquisition is
                                // re-armed and the lambda returns without requesting a generator
                                // send. The next sample or DoCheck's 10 s timeout then continues
                                // the run.
                                if (_RetomHF64_Parameters_.ADC1.ParamADC.bPredel != null)
                                {
                                    _MaxV = _RetomHF64_Parameters_.ADC1.ParamADC.bPredel.Value;
                                    if (CorrectParam.CalcPredelAuto(ch, Uizm, ref _MaxV, 26, drv) == true)
                                    {
                                        SendMsg(ch, SD32_SPI_TFR_RETOM.XxADCx_ParamADC, _MaxV);
                                        startTime_ = DateTime.Now; proc.ThreadSleep(250, 50, true);
                                        SendMsg(SD32_MTD_MSG_INSERT.RetomHF64_Ch1x, SD32_MTD_MSG_RETOM_AXE_SOURCE.Ch1_STATE_MEASURING, (UInt32)48);
                                        boReset = true;
                                        SendMsg(ch, SD32_MTD_RETOM_AMPL_AXE_SOURCE.Ch12_Start_Again);
                                        return;
                                    }
                                }
                                break;
                            case SD32_MTD_MSG_RETOM_SOURCE.Ch2:
                                ch = SD32_MTD_MSG_INSERT.RetomHF64_Ch2x;
                                if (_RetomHF64_Parameters_.ADC2.ParamADC.bPredel != null)
                                {
                                    // Channel 2 writes its range through the sample-data write
                                    // command in AC mode and waits 500 ms instead of 250.
                                    _MaxV = _RetomHF64_Parameters_.ADC2.ParamADC.bPredel.Value;
                                    if (CorrectParam.CalcPredelAuto(ch, Uizm, ref _MaxV, 3, drv) == true)
                                    {
                                        SendMsg(ch, (Int64)SD32_MTD_RETOM_HF64_ADC_WRITE.SD32_MTD_RETOM_HF64_ADC_WRITE_SAMPLEDATA, Pribor_ADC.ADC2, _MaxV, Pribor_ADC2_AC_DC.AC);
                                        startTime_ = DateTime.Now; proc.ThreadSleep(500, 50, true);
                                        boReset = true;
                                        SendMsg(ch, SD32_MTD_RETOM_AMPL_AXE_SOURCE.Ch12_Start_Again);
                                        return;
                                    }
                                }
                                break;
                        }
                        if (boReset == true)
                        {
                            boReadySend_Gen = true; boReadyRead_Ampl = false;
                            return;
                        }
                    }

                    double Uin = Uizm; 
                    double Uout_ = Uout;
                    // In steps 7 and 8 the input must stay within ±5% of ten times the threshold.
                    // Example: Uch = 0.2 gives a 1.9–2.1 V window and dStepU 0.2, so Uout moves
                    // 0.04 V toward the window and the step does not advance.
                    if (iStep > 6)
                    {
                        Double UinUganie1 = Uch * d_StepF3 * 0.95;
                        Param15 = UinUganie1.ToString();
                        Double UinUganie2 = Uch * d_StepF3 * 1.05;
                        Param17 = UinUganie2.ToString();

                        if (UinUganie1 > Uin || UinUganie2 < Uin)
                        {
                            Uout += dStepU / 5 * ((UinUganie1 > Uin)?1:-1);
                            boReadySend_Gen = true; boReadyRead_Ampl = false;
                            return;
                        }
                    }

                    Param16 = iStep.ToString(); // Шаг
                    // Steps 1–6 narrow in on the threshold by moving Uout in alternating
                    // directions with shrinking increments: +0.1 until D1 is on, −0.01 until off,
                    // +0.02 until on, −0.0025 until off, then +0.001 until on. Each branch
                    // requests a new send by setting boReadySend_Gen.
                    switch (iStep)
                    {
                        default: break;
                        case 1: if (D1 == 1) { iStep = 2; boReadySend_Gen = true; boReadyRead_Ampl = false; return; } else { Ustep = 0.1; Uout += Ustep; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                        case 2: if (D1 == 0) { iStep = 3; boReadySend_Gen = true; boReadyRead_Ampl = false; return; } else { Ustep = -0.01; Uout += Ustep; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                        case 3: if (D1 == 1) { iStep = 4; boReadySend_Gen = true; boReadyRead_Ampl = false; return; } else { Ustep = 0.02; Uout += Ustep; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                        case 4: if (D1 == 0) { iStep = 5; boReadySend_Gen = true; boReadyRead_Ampl = false; return; } else { Ustep = -0.0025; Uout += Ustep; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                        // Step 6 is also the entry point when the stored Uч is accepted; then the
                        // first reading goes straight to step 7, with Uч as the threshold.
                        case 5:
                        case 6: if (D1 == 1 || boNoNeedUч == true)
                                {
                                    iStep = 7; 
                                    if(boNoNeedUч == true) Uizm = Uч;
                                    Param6 = Uizm.ToString();
                                    // The threshold is kept in Param6 and Uch; Uout becomes 20×
                                    // the measured value and Fout drops 5000 Hz before the
                                    // frequency sweep.
                                    Uch = Uizm; dStepU = (Uch < 0.1) ? 0.1 : Uch;
                                    Uout = Uizm * 20; Fout -= 5000;
                                    dStepF = d_StepF1;
                                    boFirst = true;
                                    boReadySend_Gen = true; boReadyRead_Ampl = false; return;
                                }
                                else { Ustep = 0.001; Uout += Ustep;  boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                        // Step 7 finds the lower edge. While D1 stays on and boFirst is true, Fout
                        // falls by dStepF. When D1 goes off, Fout steps back up and boFirst
                        // clears. The next on-reading moves back down half a step and divides
                        // dStepF by 10, taking 1000 to 100 (500 Hz move), then 100 to 10 (50 Hz
                        // move). At 10 the halving test (5 > 10) fails and the step ends.
                        case 7: if (D1 == 1)
                                {
                                    if (boFirst == true)
                                    {
                                        Fout -= dStepF; boReadySend_Gen = true; boReadyRead_Ampl = false; return;
                                    }
                                    else { if (dStepF / 2 > d_StepF3) { Fout -= dStepF / 2; boFirst = true; dStepF /= d_StepF3; boReadySend_Gen = true; boReadyRead_Ampl = false; return; } }
                                    if (dStepF / 2 > d_StepF2) { Fout -= dStepF / 2; boFirst = true; dStepF /= d_StepF3; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }

                                    // The lower edge goes into Param3, and step 8 starts from
                                    // Param1 + 5000 Hz with a 1000 Hz step.
                                    iStep = iStepMax; Param3 = Fout.ToString();
                                    Fout = proc.FullConvertFrom(Param1) + 5000; boFirst = true;
                                    dStepF = d_StepF1;
                                    boReadySend_Gen = true; boReadyRead_Ampl = false; return;
                                }
                                else { boFirst = false; Fout += dStepF; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                        // Step 8 mirrors step 7 upward: a half-step of 500 is taken at step 1000
                        // (500 > 100), 50 at step 100 (50 > 10), and the search ends at step 10.
                        case iStepMax: if (D1 == 1)
                                {
                                    if (boFirst == true)
                                    {
                                        Fout += dStepF; boReadySend_Gen = true; boReadyRead_Ampl = false; return;
                                    }
                                    else { if (dStepF / 2 > d_StepF2) { Fout += dStepF / 2; boFirst = true; dStepF /= d_StepF3; boReadySend_Gen = true; boReadyRead_Ampl = false; return; } }
                                    if (dStepF / 2 > d_StepF3) { Fout += dStepF / 2; boFirst = true; dStepF /= d_StepF3; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }

                                    // Upper edge goes in Param5, width in Param4 and midpoint in
                                    // Param7. Example: edges 45000 and 55000 give Param4 10000 and
                                    // Param7 50000.
                                    Param5 = Fout.ToString();
                                    Double df = Fout - proc.FullConvertFrom(Param3); Param4 = df.ToString();
                                    Param7 = (Fout - df / 2).ToString();

                                    // boStopCheck ends the DoCheck loop, and onStart, called while
                                    // running, switches into the stop path.
                                    boStopCheck = true; onStart(null, null);
                                    return;
                                }
                                else { boFirst = false; Fout -= dStepF; boReadySend_Gen = true; boReadyRead_Ampl = false; return; }
                    }
                }));
            }

            // Tumbler (Digital_IN)
            // -------------------------------------------------------------------------------- 
            if (message == SD32_MTD_MSG_INSERT.RetomHF64_Msg && command == (Int64)SD32_MTD_RETOM_HF64_DIGITAL_READ.SD32_MTD_RETOM_HF64_DIGITAL_READ_IN && oParam1 != null)
            {
                TypeCode p = Type.GetTypeCode(oParam1.GetType());
                Byte b = 0;
                // A non-byte payload leaves b at 0, so both inputs read as off.
                if (p == TypeCode.Byte) { b = (Byte)oParam1; }
                    
                D1 = (Byte)proc.GetBit(b, 1);
                D2 = (Byte)proc.GetBit(b, 2);
                // The flag is tested again inside the dispatcher call because the run may stop
                // before it executes.
                if(boStart_Stop)Dispatcher.Invoke(new Action(() => { if (boStart_Stop) { inD1.IsChecked = (D1 == 1); } }));                                            
            }

            // Default
            // --------------------------------------------------------------------------------  
            if (oParam1 != null)
            {
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Boolean: break;
                    case TypeCode.Int64: Int64 i1 = (Int64)oParam1; break;
                    case TypeCode.Double: Double d1 = (Double)oParam1; break;
                    default: break;
                }
            }
        }
        /// <summary>
        /// Join waits at most 100 ms so the calling thread is not held indefinitely; the thread is
        /// then aborted and the reference cleared.
        /// </summary>
        public override void RequestStopAllThread() { boStopCheck = true; if (ThreadCheck != null) { ThreadCheck.Join(100); ThreadCheck.Abort(); } ThreadCheck = null; }



        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }
        public byte iStep { get { return _iStep; } set { _iStep = value; proc.UpdateDataFrameworkElement(___Label___Шаг_NAME); } }

        private bool _Start_Stop;
        private volatile bool boStart_Stop;

        /// <summary>
        /// Counters of generator sends and read requests; DoCheck increments them and onStart
        /// zeroes them at start.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;

        /// <summary>
        /// Handshake: step logic or the timeout sets boReadySend_Gen to ask for the next send, and
        /// DoCheck clears it and sets boReadyRead_Ampl after sending.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        
        Thread ThreadCheck ;
        volatile Boolean boStopCheck;
        /// <summary>
        /// Keeps DoCheck idle until onStart has finished configuring the hardware.
        /// </summary>
        volatile Boolean boStartCheck;
        byte _iStep;

        /// <summary>
        /// Threshold voltage found in steps 1–6; it sets the input window used in steps 7 and 8.
        /// </summary>
        double Uch;
        /// <summary>
        /// True while the sweep keeps moving in its direction with D1 on; cleared when a D1-off
        /// reading steps back.
        /// </summary>
        bool boFirst;

        /// <summary>
        /// Set when the user accepts the stored Uч, which skips the voltage ramp.
        /// </summary>
        bool boNoNeedUч = false;

        /// <summary>
        /// Polling loop that sends generator settings: it sleeps 20 ms while not started and 40 ms
        /// while nothing is requested, and sends through the dispatcher.
        /// </summary>
        public void DoCheck()
        {
            Double dFFF = d_StepF3;
            while (!boStopCheck)
            {                
                if (boStartCheck == false) { proc.ThreadSleep(20, 50, false); continue; }

                TimeSpan dt = DateTime.Now - startTime_;
                // dFFF is 10 and milliseconds are divided by 1000, so the timeout is 10 s.
                if (StopAutoVGen == false && (((double)dt.TotalMilliseconds / d_StepF1) > dFFF)) {  boReadySend_Gen = true; boReadyRead_Ampl = false; }
                if (boReadySend_Gen == false) { proc.ThreadSleep(40, 50, false); continue; }
                
                Boolean b = boReadyRead_Ampl;

                Dispatcher.Invoke(new Action(() =>
                    {
                        // Clearing the flag first makes one request produce one send.
                        boReadySend_Gen = false;

                        // Leaving the voltage limits or passing the last step stops the run.
                        if (Uout > Umax || Uout < Umin || iStep > iStepMax) { onStart(null, null); boStopCheck = true; return; }
                        Out_U_F1_Out1(Fout, Uout); ui32_GenSend++;
                        SendMsg(SD32_MTD_MSG_INSERT.RetomHF64_Ch2x, SD32_MTD_MSG_RETOM_AXE_SOURCE.AMPL_D1_READ_START);
                        ui32_MultSendGet ++; boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }));                
            }
        }
        /// <summary>
        /// Toggles the run. Starting sets up the thread and hardware; stopping tears them down and
        /// reports a voltage-limit failure.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            spШаг.Visibility = (boStart_Stop == false) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            tb1.IsReadOnly = tb6.IsReadOnly =  boStart_Stop;
            
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop; 

            if (boStart_Stop == true)
            {
                SetParamRetom();
                StopAutoVGen = true;

                // iStep 0 keeps ReceiveMsg ignoring samples until setup finishes.
                iStep = 0;
                boStopCheck = false;
                ThreadCheck = new Thread(this.DoCheck); ThreadCheck.Start();

                Double tMAX = Constants.VALUE_ITERVAL_WAIT_MAX;
                DateTime t1 = DateTime.Now;
                // Busy-waits for the thread for up to tMAX seconds, and shows an error dialog on
                // timeout.
                while (ThreadCheck.IsAlive == false)
                {
                    if ((double)(DateTime.Now - t1).TotalMilliseconds / d_StepF1 > tMAX) { MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error); break; }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive == true)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;

                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    // Result fields are reset to a placeholder text before measuring.
                    Fout = proc.FullConvertFrom(Param1); Param2 = Param3 = Param4 = Param5 = Param7 = "не изм.";
                    Uout = proc.FullConvertFrom(Param6); 

                    boNoNeedUч = false;
                    if (Uч > Double.MinValue / 2) 
                    {
                        // The dialog closes itself after MESSAGE_BOX_EX_WAIT_MS with Yes as the
                        // default.
                        if (MessageBoxEx.Show(String.Format("Использовать в проверке Uч = {0:0.000} В", Uч), "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, proc_func_const.Constants.MESSAGE_BOX_EX_WAIT_MS) == MessageBoxResult.Yes)
                        {
                            iStep = 6;
                            boNoNeedUч = true;
                            Uout = Uч;
                        }
                        else iStep = 1; 
                    }
                    else iStep = 1; 

                    // Hardware is started before boStartCheck is set, so DoCheck sends only once
                    // output and inputs are running.
                    StartOut1(Fout, Uout);
                    Digital_IN_AutoSendDataToComputer(true);
                    StartIn2();
                    boStartCheck = true;
                    StopAutoVGen = false;                    
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true; 
                    // On start failure a message is posted, and the recursive onStart call flips
                    // back through the stop path.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(SD32_MTD_MSG_INSERT.R64_PVZU_E, Ch13, String.Format("проверка не запустилась")); 
                    }));
                    onStart(null, null);
                }
                return;
            }
            
            // Stop path: the step machine and loop are halted before the digital input, input 2
            // and generator output are stopped.
            iStep = 0;
            boReadyRead_Ampl = false;
            boStartCheck = false;
            boStopCheck = true;
            RequestStopAllThread();

            Digital_IN_AutoSendDataToComputer(false);
            StopIn2();
            StopOut1();

            inD1.IsChecked = false;
            // Reports which voltage limit ended the run when Uout is out of range.
            if (Uout > Umax || Uout < Umin)
            {
                String sTT = "Проверка прошла не удачно >>> "; String sError = String.Empty;
                if (Uout < Umin) sError = String.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                else if (Uout > Umax) sError = String.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
                   MessageBox.Show(sTT + sError, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Restores the sentinels and disables the DoCheck timeout.
            Fout = Uout = Uizm = Double.MinValue; StopAutoVGen = true;
        }
    }
}
