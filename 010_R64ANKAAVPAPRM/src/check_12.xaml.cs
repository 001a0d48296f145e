/*
 * Runs a staged threshold and distortion test: it steps the generator output voltage, watches the
 * discrete inputs, takes RMS readings and analyses oscilloscope captures. Inputs arrive through
 * ReceiveMsg as numbered messages, and each handler picks its action from iStep, which moves from
 * 1 to 6 across the run. Steps 1–2 raise Uout in coarse and then fine increments while D1 is
 * checked. Steps 2/3 and 5/6 store RMS readings into Param1–Param4. Steps 4–5 move the voltage
 * while harmonic levels from ADC2 captures are evaluated. onStart toggles the run on and off, and
 * the DoCheck thread re-sends the current step's request whenever 10 s pass without progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Threading;
using DrvRetHF64;
using common_sp;
using Microsoft.Win32;

using System.Globalization;
using proc_func_const;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_12 : CheckMain
    {
        /// <summary>
        /// Backing field for the measured RMS value shown in tbUizm; double.MinValue is written
        /// into it whenever readings are cleared.
        /// </summary>
        private double _Uizm;

        public double Uizm
        {
            get
            {
                return _Uizm;
            }
            set
            {
                _Uizm = value;
                // Each assignment refreshes tbUizm through proc.UpdateDataFrameworkElement, so the
                // display follows every reading without a separate refresh call.
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        private double _Uizm2;

        public double Uizm2
        {
            get
            {
                return _Uizm2;
            }
            set
            {
                _Uizm2 = value;
                proc.UpdateDataFrameworkElement(tbUizm2);
            }
        }
        /// <summary>
        /// Frequency passed to the generator output in the 100000/24 handler; onStart copies Fкч
        /// into it when a run starts.
        /// </summary>
        private double dFtek;
        private double _Uout;

        public double Uout
        {
            get
            {
                return _Uout;
            }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }
        private double _Fout;

        public double Fout
        {
            get
            {
                return _Fout;
            }
            set
            {
                _Fout = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }
        /// <summary>
        /// Upper limit on iStep checked by the 100000/24 handler: once iStep reaches 8, the next
        /// voltage step ends the run.
        /// </summary>
        private const byte StepMax = 8;

        private double UstepK;
        /// <summary>
        /// Coarse voltage increment used in steps 1 and 4 and by the 100000/80 preset.
        /// </summary>
        private double UstepH = 0.1;
        private double UstepM;
        /// <summary>
        /// Fine voltage increment used after the coarse search has passed the switching point
        /// (steps 2 and 5).
        /// </summary>
        private double UstepL = 0.01;

        /// <summary>
        /// Allowed output range; the 100000/24 handler stops the run when Uout leaves it, and
        /// onStart reports which bound was crossed.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        /// <summary>
        /// Current signed step applied to Uout by the 100000/24 handler; it switches between UstepH
        /// and UstepL and is negated for the downward passes.
        /// </summary>
        private double Ustep = 0.001;

        /// <summary>
        /// When true, DoCheck never arms its 10 s re-send timeout; onStart clears it only after the
        /// run has been set up.
        /// </summary>
        private volatile bool StopAutoVGen = true;

        /// <summary>
        /// Latest states of discrete inputs D1 and D2, written by the 190/44 handler and read on
        /// the dispatcher thread, hence volatile.
        /// </summary>
        private volatile byte D1 = 0;
        private volatile byte D2 = 0;

        private byte D1_b, D1_e;
        private byte D2_b, D2_e;
        
        /// <summary>
        /// Chooses which rb_сост handler onStart calls when a run stops; values other than 2 or 3
        /// fall back to state 1.
        /// </summary>
        private int bSost = 1;
        private bool botyuthghg = true;

        public bool boD1 { get; set; }
        public bool boD2 { get; set; }

        private bool boCalcData = false;

        /// <summary>
        /// Harmonic coefficient and distortion factor from the last oscilloscope capture, filled in
        /// by both 905 handlers.
        /// </summary>
        private double КГ;
        private double КНИ;
        private double Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7;

        /// <summary>
        /// Counts consecutive positive results at the same voltage (D1 reading 0, or a capture
        /// meeting the distortion criteria); a double argument to 100000/24 resets it.
        /// </summary>
        private byte bCount = 0;
        /// <summary>
        /// Counts how many times an RMS reading has been retaken because it drifted more than 5%
        /// from the previous one; the 180/35 handler stops retrying at 5.
        /// </summary>
        protected int iCountIzmGood = 0;
        private string _kоэф;
        /// <summary>
        /// Text with КГ and КНИ shown in tbK; onStart makes tbK visible only while a run is active.
        /// </summary>
        public string Kоэф
        {
            get
            {
                return _kоэф;
            }
            set
            {
                _kоэф = value;
                proc.UpdateDataFrameworkElement(tbK);
            }
        }

        private double Uejhrgdrjf = 0.2;

        /// <summary>
        /// Sizes the shared parameter array, clears the D1/D2 flags and binds spButton as the
        /// connection button before any message can arrive.
        /// </summary>
        public check_12()
        {

            _Param = new string[300];
            this.boD1 = this.boD2  = false;

            InitializeComponent();

            sbRetomHFConnect = spButton;

            // Starts all displayed values at double.MinValue, the value used throughout as "no
            // reading".
            Uout = Uizm = Uizm2 = Fout = double.MinValue;
        }

        /// <summary>
        /// Mediator-aware constructor: registers with the message mediator and resets the start
        /// flags, so the window is idle until onStart is invoked.
        /// </summary>
        public check_12(GroupMediator Mediator)
            : this()
        {
            base.SetMediator(Mediator);
            boStart_Stop = Start_Stop = false;
            // iCountDiv is static, so this value is shared by every check_12 instance; the 905
            // handlers derive their sample rate from it.
            iCountDiv = 250;
        }
        public static int iCountDiv { get; set; }
        /// <summary>
        /// Configures and starts the oscilloscope on channel 20 by sending the parameters as
        /// separate messages in this fixed order, ending with commands 60 and 1.
        /// </summary>
        private bool StartOscilADC1()
        {
            bool boRet = true;
            
            base.SendMsg(20, 903, (UInt32)1024, null, null, null, null, null); 
            // Sets iCountDiv to 250 before it is sent with command 53, because the 121/905 handler
            // later uses 5e7 / iCountDiv as the sample rate (200000 for 250).
            iCountDiv = 250;
            
            base.SendMsg(20, 53, (byte)iCountDiv, null, null, null, null, null); 
            
            byte bSarSizeOut1 = 2;
            base.SendMsg(20, 15, bSarSizeOut1, null, null, null, null, null);

            byte IdtOscil1 = 0;
            base.SendMsg(20, 21, IdtOscil1, null, null, null, null, null);
            base.SendMsg(20, 60);
            base.SendMsg(20, 1);

            return boRet;
        }
        /// <summary>
        /// Requests one oscilloscope capture from channel 20; clearing boReady first marks that no
        /// result for this request has arrived yet.
        /// </summary>
        private void ShotOscilADC1()
        {
            // The log message is queued with BeginInvoke, so the request below is sent without
            // waiting for the log.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно"))); // сообщение

            boReady = false;

            base.SendMsg(20, 48, (uint)1, null, null, null, null, null);
        }
        /// <summary>
        /// Stops oscilloscope channel 20, passing this window as the sender.
        /// </summary>
        private void StopOscilADC1()
        {
            base.SendMsg(20, 2, this);
        }

        /// <summary>
        /// Same setup sequence as StartOscilADC1, but for channel 80 (ADC2), the channel whose
        /// captures the 180/905 handler evaluates.
        /// </summary>
        private bool StartOscilADC2()
        {
            bool boRet = true;

            base.SendMsg(80, 903, (UInt32)8192, null, null, null, null, null); 
            iCountDiv = 1000;

            // Only the final value 250 remains in the shared iCountDiv, so the ADC2 analysis also
            // uses a 200000 sample rate.
            iCountDiv = 250;
            //  сколько точек на период  0xFF максимум 256 точек
            base.SendMsg(80, 53, (byte)iCountDiv, null, null, null, null, null); 

            //  синхро по нарастанию
            base.SendMsg(80, 15, (byte)1, null, null, null, null, null);
            base.SendMsg(80, 60);
            // Start command with three byte parameters, unlike the parameterless start sent to
            // channel 20.
            base.SendMsg(80, 1, (byte)0, (byte)1, (byte)0, null, null, null);

            return boRet;
        }
        /// <summary>
        /// Requests one ADC2 capture; step 4 of DoCheck and the 111/77 handler for steps 4–5 both
        /// call it to get the next analysis frame.
        /// </summary>
        private void ShotOscilADC2()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЦП 2 запрос на данные осцилл однократно"))); // сообщение

            boReady = false;
            
            base.SendMsg(80, 48, null, null, null, null, null, null);
        }
        /// <summary>
        /// Stops ADC2 capture; onStart calls it on every stop, and the 180/905 handler calls it
        /// when leaving step 5.
        /// </summary>
        private void StopOscilADC2()
        {
            base.SendMsg(80, 2, this);
        }

        //////////////////////////////////////////////////////////////
        //
        // метод, который реализует прием сообщений
        //
        /////////////////////////////////////////////////////////////
        public override void ReceiveMsg(Int64 message, Int64 command = 0, object oParam1 = null, 
                                        object oParam2 = null, object oParam3 = null, object oParam4 = null, 
                                        object oParam5 = null, object oParam6 = null)
        {

            // The base class sees every message first; this window then reacts only while it is
            // visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible)
                return;

            // The payload type is resolved once, so each case can test it; a null payload gives
            // TypeCode.Empty and fails every type check below.
            TypeCode typeParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch ((int)message)
            {
                case 100000:
                    switch ((int)command)
                    {
                        // Voltage step: adds the payload to Uout and re-outputs the generator. A
                        // double payload also resets iCount and bCount; with no payload the same
                        // voltage is sent again and the counters are kept.
                        case 24:
                            {
                                double dStep = 0;
                                if (typeParam1 == TypeCode.Double)
                                {
                                    dStep = (double)oParam1;
                                    iCount = bCount = 0;
                                }
                                Uout += dStep;
                                // The step is applied before this check, so a stop here leaves
                                // Uout beyond the limit; onStart uses that to report which bound
                                // was crossed. Example: Umax 5.0, Uout 4.95, step 0.1 gives 5.05
                                // and the run stops.
                                if (Uout > Umax || Uout < Umin || iStep >= StepMax)
                                {
                                    boStopCheck = true;
                                    // onStart toggles, so it is called only when a run is active,
                                    // which turns the run off.
                                    if (boStart_Stop)
                                        onStart(null, null);
                                    return;
                                }
                                boReady = true;
                                boReadySend_Gen = false;
                                // boStartCheck is false while the generator is reprogrammed, so
                                // 905 data and DoCheck, which both test it, skip that interval.
                                boStartCheck = false;
                                base.Out_U_F1_Out1(dFtek, Uout, 0d);
                                boStartCheck = true;
                            }
                            break;

                        // Preset mode 3 restarts the search from a fixed voltage: Uout is set to
                        // 0.5 + 0.1 = 0.6 and then stepped by -0.1, so the output sent is 0.5 V.
                        case 80:
                            {
                                int iMode = 0;
                                if (typeParam1 == TypeCode.Int32)
                                    iMode = (int)oParam1;
                                if (iMode == 3)
                                {
                                    Uizm2 = Uizm = double.MinValue;
                                    Kоэф = " ";
                                    Ustep = -UstepH;
                                    Uout = 0.5 + UstepH;
                                    ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                    boStartCheck = true;
                                }
                            }
                            break;
                    }
                    break;

                case 111:
                    switch ((int)command)
                    {
                        // Discrete-input evaluation for the current step; steps 1–2 react to D1,
                        // and steps 4–5 only request the next ADC2 capture.
                        case 77:
                            switch (iStep)
                            {
                                case 1:
                                case 2:
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            // If the 190/44 handler has not delivered an input
                                            // state since the last one was used, the current
                                            // voltage is sent again instead of acting on old data.
                                            if (!boSetD)
                                            {
                                                ReceiveMsg(100000, 24, null, null, null, null, null, null);                                                
                                                return;
                                            }
                                            // Waits 200 ms before reading D1, giving the inputs
                                            // time to settle after the voltage change.
                                            proc.ThreadSleep(200, 50, false);
                                            if (D1 == 0)
                                            {
                                                // Action is taken only on the fifth consecutive
                                                // zero: bCount runs 0→4 on the first four and resets
                                                // to 0 whenever D1 reads 1.
                                                if (bCount > 3)
                                                {
                                                    bCount = 0;

                                                    switch (iStep)
                                                    {
                                                        case 1:
                                                            {
                                                                // boFirst is still true only if D1 has not read 1
                                                                // since the run started, so a persistent 0 here
                                                                // means D1 never closed and the run is aborted with
                                                                // a wiring warning.
                                                                if (boFirst)
                                                                {
                                                                    bCount = 0;
                                                                    boStopCheck = true;
                                                                    System.Windows.MessageBox.Show(string.Format("D1 разомкнут, проверьте схему соединения"), "Внимание !!!", 
                                                                            System.Windows.MessageBoxButton.OK,
                                                                            MessageBoxImage.Asterisk, MessageBoxResult.OK);
                                                                    onStart(null, null);
                                                                    return;
                                                                }
                                                                else
                                                                {
                                                                    // D1 has dropped after being 1: the search moves to
                                                                    // step 2, goes back one coarse step and continues
                                                                    // with the fine step. Example: Uout 2.3 becomes 2.2
                                                                    // and then 2.21.
                                                                    iStep++;
                                                                    boFirst = true;
                                                                    Uout -= Ustep;
                                                                    Ustep = UstepL;
                                                                    ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                                                }
                                                            }
                                                            break;
                                                        case 2:
                                                            {
                                                                // On the first confirmation in step 2, Uout is
                                                                // lowered by two fine steps (one here, one via the
                                                                // message) and the method returns before boSetD is
                                                                // cleared.
                                                                if (boFirst)
                                                                {
                                                                    Ustep = UstepL;
                                                                    Uout -= Ustep;
                                                                    ReceiveMsg(100000, 24, -Ustep, null, null, null, null, null);
                                                                    return;
                                                                }
                                                                else
                                                                {
                                                                    // Fine search confirmed: the input is restarted in
                                                                    // mode 3 and an RMS request (80/45) is sent; the
                                                                    // 180/35 handler then stores Param1 for step 2.
                                                                    boStartCheck = false;
                                                                    base.StartIn2((byte)1, (byte)3, 0, 0, 3, true);
                                                                    proc.ThreadSleep(50, 50, false);
                                                                    base.SendMsg(80, 45);
                                                                }
                                                            }
                                                            break;
                                                        default:
                                                            break;

                                                    }
                                                    boSetD = false;
                                                    return;
                                                }
                                                // A zero below the count limit: the flag is cleared,
                                                // the count rises and the evaluation runs again
                                                // after 75 ms.
                                                boSetD = false;
                                                bCount++;
                                                proc.ThreadSleep((byte)75, 50, false);
                                                ReceiveMsg(111, 77, null, null, null, null, null, null);
                                            }
                                            else
                                            {
                                                // D1 reads 1: the voltage is raised again by Ustep
                                                // and boFirst is cleared, which lets later zeros
                                                // count as a drop instead of an open circuit.
                                                boSetD = false;
                                                boFirst = false;
                                                bCount = 0;
                                                ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                            }
                                        }));
                                    }
                                    break;
                                case 4:
                                case 5:
                                    {
                                        // The two separate Invoke calls let the dispatcher process
                                        // other messages between the 200 ms wait and the new
                                        // capture request.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            proc.ThreadSleep(200, 50, false);
                                        }));
                                        // Clears the RMS displays and allows 905 data again before
                                        // asking ADC2 for the next frame.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            boStartCheck = true;
                                            Uizm = Uizm2 = double.MinValue;
                                            ShotOscilADC2();
                                        }));
                                    }
                                    break;
                            }
                            break;
                    }
                    break;

                case 121:
                    switch ((int)command)
                    {
                        // Data-ready notice from channel 20: asks for the capture data with
                        // command 49; the data then arrives as 121/905.
                        case 50:
                            if (!IsVisible)
                                break;
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АНКА ПРМ запрос данных с оссцил")));
                            Dispatcher.Invoke(new Action(() => SendMsg(20, 49)));
                            break;

                        case 905:
                            {
                                if (!IsVisible)
                                    break;
                                // Frames are dropped while boStartCheck is false, for example
                                // while the 100000/24 handler reprograms the generator.
                                if (!boStartCheck)
                                    return;
                                if (oParam1 == null)
                                    break;
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АНКА ПРМ данные с оссцил получены")));
                                // An array has TypeCode.Object, so any scalar payload is ignored
                                // here and only a double[] reaches the cast below.
                                if (Type.GetTypeCode(oParam1.GetType()) != TypeCode.Object)
                                {
                                    break;
                                }
                                double[] Arr = (double[])oParam1;//получение
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // index ends at the first sample whose magnitude is above
                                    // 5000, or at Arr.Length if there is none, and is passed to
                                    // goertzel together with the array.
                                    int index = 0;
                                    for (; index < Arr.Length; index++)
                                    {
                                        if (Math.Abs(Arr[index]) > 5000)
                                            break;
                                    }
                                    // Sample rate for the Goertzel evaluation: 5e7 / 250 = 200000,
                                    // probed at the seven multiples of Fкч.
                                    double dFx = 5e7 / iCountDiv;
                                    Garm1 = common_proc.signal.goertzel(dFx, 1 * Fкч, Arr, index);
                                    Garm2 = common_proc.signal.goertzel(dFx, 2 * Fкч, Arr, index);
                                    Garm3 = common_proc.signal.goertzel(dFx, 3 * Fкч, Arr, index);
                                    Garm4 = common_proc.signal.goertzel(dFx, 4 * Fкч, Arr, index);
                                    Garm5 = common_proc.signal.goertzel(dFx, 5 * Fкч, Arr, index);
                                    Garm6 = common_proc.signal.goertzel(dFx, 6 * Fкч, Arr, index);
                                    Garm7 = common_proc.signal.goertzel(dFx, 7 * Fкч, Arr, index);

                                    // КГ is the root sum of squares of harmonics 2–7 divided by
                                    // the fundamental. Example: Garm1 10, Garm3 1, the rest 0,
                                    // gives КГ 0.1.
                                    КГ = Math.Sqrt(
                                        Garm2 * Garm2
                                        + Garm3 * Garm3
                                        + Garm4 * Garm4
                                        + Garm5 * Garm5
                                        + Garm6 * Garm6
                                        + Garm7 * Garm7) / Garm1;

                                    // Converts КГ to КНИ: 0.1 / sqrt(1.01) ≈ 0.0995, just under
                                    // the 0.1 threshold tested below.
                                    КНИ = КГ / Math.Sqrt((1 + КГ * КГ));
                                    // P2 formats the ratios as percentages with two decimals, so
                                    // КГ 0.1 is shown as about 10.00 %.
                                    Kоэф = String.Format("КГ {0:P2}  КНИ {1:P2}", КГ, КНИ);
                                    string strHA = string.Format("КГ {7}\nКНИ {8}\n1 гармоника {0}\n2 гармоника {1}\n3 гармоника {2}\n4 гармоника {3}\n5 гармоника {4}\n6 гармоника {5}\n7 гармоника {6}\n",
                                        Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7, КГ, КНИ);
                                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, strHA)));

                                    iCount = 0;
                                    // Tested before the new frame's criteria, so after four
                                    // qualifying frames the fifth triggers the transition whatever
                                    // its own values.
                                    if (bCount > 3)
                                    {
                                        bCount = 0;
                                        if (iStep == 1)
                                        {
                                            iStep++;
                                            Uout -= Ustep;
                                            Ustep = UstepL;
                                            ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                            return;
                                        }
                                        boStartCheck = false;
                                        SendMsg(80, 45);
                                        return;
                                    }
                                    // A frame counts as distorted only if КНИ exceeds 0.1 and both
                                    // the fundamental and the third harmonic exceed their minimum
                                    // levels; 111/77 then re-evaluates without moving the voltage.
                                    if (КНИ > 0.1 && Garm1 > 4 && Garm3 > 0.1)
                                    {
                                        bCount++;
                                        ReceiveMsg(111, 77, null, null, null, null, null, null);
                                        return;
                                    }
                                    // Not distorted: the count restarts and the voltage moves by
                                    // Ustep for the next frame.
                                    bCount = 0;
                                    ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                }));
                            }
                            break;
                    }
                    break;

                case 180:
                    switch ((int)command)
                    {
                        // RMS reading for the measuring steps; ignored while idle or before step
                        // 1.
                        case 35:
                            {
                                if (!IsVisible || !boStart_Stop || iStep == 0)
                                    break;

                                double dU = double.MinValue;
                                if (oParam1 == null)
                                {
                                    break;
                                }
                                // A UInt64 payload is turned into volts as sqrt(v / divisor);
                                // message is always 180 in this case, so DIV_RMS_ADC2 is the
                                // divisor used.
                                if (typeParam1 == TypeCode.UInt64)
                                {
                                    UInt64 v = (UInt64)oParam1;
                                    dU = (double)Math.Sqrt((v / (double)(message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2)));
                                }
                                if (typeParam1 == TypeCode.Double)
                                {
                                    dU = (double)oParam1;
                                }
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Steps 2 and 5 fill Uizm and steps 3 and 6 fill Uizm2; any
                                    // other step clears both and takes no reading.
                                    if (iStep == 2 || iStep == 5)
                                    {
                                        Uizm = dU;
                                    }
                                    else if (iStep == 3 || iStep == 6)
                                    {
                                        Uizm2 = dU;
                                    }
                                    else
                                    {
                                        Uizm = Uizm2 = double.MinValue;
                                        return;
                                    }

                                    // The first reading of a series becomes the reference value,
                                    // and the retry counter is cleared.
                                    if (iCount == 0)
                                    {
                                        iCountIzmGood = 0;
                                        dUped = dU;
                                    }
                                    // The readings for iCount 0–3 only request another reading, so
                                    // a value is accepted no earlier than the fifth.
                                    if (iCount <= 3)
                                    {
                                        iCount++;
                                        SendMsg(80, 45);
                                        return;
                                    }
                                    // Accepts the reading when reference / reading lies between
                                    // 0.95 and 1.05. Example: reference 1.00, reading 1.03 gives
                                    // 0.971, which is accepted. proc.CheckZero with 1e-6 is
                                    // applied to the divisor first.
                                    if (Math.Abs(dUped / proc.CheckZero(dU, 1e-6)) > 1.05
                                        || Math.Abs(dUped / proc.CheckZero(dU, 1e-6)) < 0.95)
                                    {
                                        // On drift the reference moves to the new reading and
                                        // another is requested; iCount is not advanced past 4
                                        // here, so the retries end when iCountIzmGood reaches 5
                                        // and the reading is then taken anyway.
                                        if (iCount < 20 && iCountIzmGood < 5)
                                        {
                                            dUped = dU;
                                            iCountIzmGood++;
                                            SendMsg(80, 45);
                                            return;
                                        }
                                    }
                                    iCount = 0;

                                    switch (iStep)
                                    {
                                        // Stores the first threshold reading, restarts the input
                                        // in mode 0 and clears the counters, so step 3 starts a
                                        // new series from scratch.
                                        case 2:
                                            {
                                                Param1 = dU.ToString();
                                                StopIn2();
                                                StartIn2((byte)1, (byte)0, (byte)0, (byte)0, 3, true);
                                                iCount = 0;
                                                iCountIzmGood = 0;

                                                // The reference is reset here too, although the next
                                                // series sets it again when iCount is 0.
                                                dUped = 0;

                                                proc.ThreadSleep(50, 50, false);

                                                iStep = 3;

                                                SendMsg(80, 45);
                                                return;
                                            }
                                        // After Param2 the sequence switches to the oscilloscope
                                        // search: discrete inputs and auto send are turned off,
                                        // ADC2 is started and the coarse step is restored.
                                        case 3:
                                            {
                                                Param2 = dU.ToString();
                                                iStep = 4;
                                                StopIn2();
                                                Digital_IN_AutoSendDataToComputer(false);

                                                StartOscilADC2();

                                                Ustep = UstepH;
                                                // Setting boStopCheck here ends the DoCheck loop, so
                                                // from step 4 on no 10 s re-send occurs.
                                                boStopCheck = true;
                                                ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                                return;
                                            }
                                        // Stores Param3 and goes on to step 6 with a new RMS
                                        // series under the same input mode used for step 3.
                                        case 5:
                                            {
                                                Param3 = dU.ToString();
                                                StopIn2();
                                                StartIn2((byte)1, (byte)0, (byte)0, (byte)0, 3, true);
                                                iStep = 6;
                                                SendMsg(80, 45);
                                                return;
                                            }
                                        // Last reading: Param4 is stored and onStart is called to
                                        // toggle the run off.
                                        case 6:
                                            {
                                                Param4 = dU.ToString();
                                                boStopCheck = true;
                                                onStart(null, null);
                                                break;
                                            }
                                    }
                                    // Reached only after step 6, because every other accepted step
                                    // returns inside its case.
                                    boStopCheck = true;
                                }));
                            }
                            break;

                        // Data-ready notice from ADC2: requests the capture data with command 49;
                        // the data arrives as 180/905.
                        case 50:
                            if (!IsVisible)
                                break;
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "запрос данных с оссцил 2")));
                            Dispatcher.Invoke(new Action(() => SendMsg(80, 49)));
                            break;

                        // Same Goertzel analysis as the 121/905 handler but for the ADC2 search in
                        // steps 4–5; it uses lower acceptance levels and also shows Garm1, Garm3
                        // and bCount in tbK.
                        case 905:
                            {
                                if (!IsVisible)
                                    break;
                                if (!boStartCheck)
                                    return;
                                if (oParam1 == null)
                                    break;
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "данные с оссцил 2 получены")));
                                if (Type.GetTypeCode(oParam1.GetType()) != TypeCode.Object)
                                {
                                    break;
                                }
                                double[] Arr = (double[])oParam1;//получение
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    int index = 0;
                                    for (; index < Arr.Length; index++)
                                    {
                                        if (Math.Abs(Arr[index]) > 5000)
                                            break;
                                    }
                                    double dFx = 5e7 / iCountDiv;
                                    Garm1 = common_proc.signal.goertzel(dFx, 1 * Fкч, Arr, index);
                                    Garm2 = common_proc.signal.goertzel(dFx, 2 * Fкч, Arr, index);
                                    Garm3 = common_proc.signal.goertzel(dFx, 3 * Fкч, Arr, index);
                                    Garm4 = common_proc.signal.goertzel(dFx, 4 * Fкч, Arr, index);
                                    Garm5 = common_proc.signal.goertzel(dFx, 5 * Fкч, Arr, index);
                                    Garm6 = common_proc.signal.goertzel(dFx, 6 * Fкч, Arr, index);
                                    Garm7 = common_proc.signal.goertzel(dFx, 7 * Fкч, Arr, index);

                                    КГ = Math.Sqrt(
                                        Garm2 * Garm2
                                        + Garm3 * Garm3
                                        + Garm4 * Garm4
                                        + Garm5 * Garm5
                                        + Garm6 * Garm6
                                        + Garm7 * Garm7) / Garm1;

                                    КНИ = КГ / Math.Sqrt((1 + КГ * КГ));
                                    Kоэф = String.Format("1Г {2:F4} 3Г {3:F4} КГ {0:P2}/{0:F4}  КНИ {1:P2}/{1:F4} {4}", КГ, КНИ, Garm1, Garm3, bCount);
                                    string strHA = string.Format("КГ {7}\nКНИ {8}\n1 гармоника {0}\n2 гармоника {1}\n3 гармоника {2}\n4 гармоника {3}\n5 гармоника {4}\n6 гармоника {5}\n7 гармоника {6}\n",
                                        Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7, КГ, КНИ);
                                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, strHA)));

                                    iCount = 0;
                                    // After more than three qualifying frames, step 4 backs off
                                    // one coarse step and goes to step 5 with the fine step; step
                                    // 5 stops capture and goes back to RMS requests for Param3.
                                    if (bCount > 3)
                                    {
                                        bCount = 0;
                                        switch (iStep)
                                        {
                                            case 4:
                                                iStep++;
                                                Uout -= Ustep;
                                                Ustep = UstepL;
                                                ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                                return;

                                            // Restarting the input in mode 3 before 80/45 means
                                            // the 180/35 handler then records Param3 under that
                                            // mode.
                                            case 5:
                                                boStartCheck = false;
                                                StopOscilADC2();
                                                StartIn2((byte)1, (byte)3, 0, 0, 3, true);
                                                SendMsg(80, 45);
                                                return;

                                            // In any other step a confirmed result only disables
                                            // data handling and requests an RMS reading.
                                            default:
                                                boStartCheck = false;
                                                SendMsg(80, 45);
                                                return;
                                        }
                                    }
                                    // Lower thresholds than the ADC1 handler (fundamental above
                                    // 0.09, third harmonic above 0.07), with the same 0.1 КНИ
                                    // limit.
                                    if (КНИ > 0.1 && Garm1 > 0.09 && Garm3 > 0.07)
                                    {
                                        bCount++;
                                        ReceiveMsg(111, 77, null, null, null, null, null, null);
                                        return;
                                    }
                                    bCount = 0;
                                    ReceiveMsg(100000, 24, Ustep, null, null, null, null, null);
                                }));
                            }
                            break;
                    }
                    break;

                // Discrete-input state: a non-byte payload is treated as 0, so both D1 and D2 read
                // 0.
                case 190:
                    if (command == 44 && oParam1 != null)
                    {
                        byte dIN2 = 0;
                        if (typeParam1 == TypeCode.Byte)
                            dIN2 = (byte)oParam1;

                        // D1 and D2 are taken from bits 1 and 2 of the input byte, as numbered by
                        // proc.GetBit.
                        D1 = (byte)proc.GetBit((uint)dIN2, 1);
                        D2 = (byte)proc.GetBit((uint)dIN2, 2);

                        // Marks that a new input state has arrived; the 111/77 handler reads it
                        // and clears it after using the state.
                        boSetD = true;

                        // The checkboxes are updated only during a run; boStart_Stop is tested
                        // again on the dispatcher because the run may have stopped in between.
                        if (boStart_Stop)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                if (boStart_Stop) inD1.IsChecked = D1 == 1;
                                if (boStart_Stop) inD2.IsChecked = D2 == 1;
                            }));
                        }
                    }
                    break;
            }
        }

        //////////////////////////////////////////////////////////////
        //
        // метод, который останавливает все вспомогательные потоки, которые могут быть запущены в окне
        //
        /////////////////////////////////////////////////////////////
        public override void RequestStopAllThread()
        {
            // Ends the DoCheck loop first, gives the thread up to 100 ms to leave on its own and
            // then aborts it.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                // Abort runs even after a successful Join, which has no effect on a thread that
                // has already finished.
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }


        /// <summary>
        /// Start_Stop refreshes btnStartStop through its setter; onStart writes _Start_Stop
        /// directly and sets IsChecked itself.
        /// </summary>
        private bool _Start_Stop;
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

        /// <summary>
        /// Number of RMS readings in the current series, used by the 180/35 handler; a double step
        /// in 100000/24 and onStart reset it.
        /// </summary>
        protected byte iCount = 0;
        private volatile bool boStart_Stop = false;
        private volatile UInt32 ui32_GenSend = 0;
        private volatile UInt32 ui32_MultGet = 0;
        private volatile UInt32 ui32_MultSendGet = 0;

        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;
        /// <summary>
        /// Background thread running DoCheck, created by onStart for each run and ended through
        /// RequestStopAllThread.
        /// </summary>
        private Thread ThreadCheck = null;
        private volatile bool boStopCheck = false;
        /// <summary>
        /// boStopCheck ends the DoCheck loop. boStartCheck stops incoming oscilloscope frames from
        /// being processed and keeps DoCheck's timeout from counting.
        /// </summary>
        private volatile bool boStartCheck = false;

        private volatile bool boReady;
        private volatile bool boFirst;
        /// <summary>
        /// Set by the 190/44 handler and cleared by the 111/77 handler once it has used the input
        /// state.
        /// </summary>
        private bool boSetD;
        /// <summary>
        /// Reference RMS value that each new reading in the 180/35 handler is compared against.
        /// </summary>
        private double dUped;

        private int _iStep = 0;
        /// <summary>
        /// Setting the step refreshes the backgrounds of tb1–tb4, so the highlight on screen always
        /// follows iStep.
        /// </summary>
        public int iStep
        {
            get
            {
                return _iStep;
            }
            set
            {
                _iStep = value;
                proc.UpdateBGDataFrameworkElement(tb1);
                proc.UpdateBGDataFrameworkElement(tb2);
                proc.UpdateBGDataFrameworkElement(tb3);
                proc.UpdateBGDataFrameworkElement(tb4);
            }
        }
        private void SetBackground()
        {
        }
        /// <summary>
        /// Timeout driver running on its own thread: while a step is active and auto generation is
        /// allowed, it re-issues the current step's request on the dispatcher when 10 s pass with
        /// no dispatch.
        /// </summary>
        public void DoCheck()
        {
            double dt = 10;
            DateTime dtStart = DateTime.Now;
            while (!boStopCheck)
            {
                // While processing is paused the timer start is moved forward, so time spent
                // paused never counts toward the 10 s.
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20d, 50, false);
                    dtStart = DateTime.Now;
                    continue;
                }
                TimeSpan ts = (DateTime.Now - dtStart);

                // Only the timeout arms a re-send here; the 100000/24 handler clears
                // boReadySend_Gen again, which can cancel a pending re-send.
                if (!StopAutoVGen)
                {
                    if (((ts.TotalMilliseconds / 1000.0d) > dt))
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }
                }
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40d, 50, false);
                    continue;
                }

                // The step action runs on the UI thread through Invoke, so DoCheck waits until it
                // has finished before restarting the timer.
                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;
                    switch(iStep)
                    {
                        // Steps 1–2 send the voltage again; in step 2 the direction follows
                        // boFirst, downward until D1 has read 1 again.
                        case 1:
                                {
                                    ReceiveMsg(100000
                                        , 24, Ustep, null, null, null, null, null);
                                }
                                break;

                        case 2:
                                {
                                    ReceiveMsg(100000
                                        , 24, boFirst ? -Ustep : Ustep, null, null, null, null, null);
                                }
                                break;

                        // Measuring steps repeat the RMS request, and step 4 repeats the ADC2
                        // capture.
                        case 3:
                        case 5:
                        case 6:
                            {
                                SendMsg(80, 45);
                            }
                            break;

                        case 4:
                            {
                                ShotOscilADC2();                              
                            }
                            break;


                        case 0:
                            break;

                        // Steps above 6 resend the current voltage with a zero step and also
                        // request a reading.
                        default:
                            ReceiveMsg(100000, 24, 0d, null, null, null, null, null);
                            SendMsg(80, 45);
                            break;
                    }
                    // These counters are only reset in onStart and are not read by the code here.
                    ui32_GenSend++;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    dtStart = DateTime.Now;
                }));
            }
        }
        /// <summary>
        /// Toggles the run. On start it launches DoCheck, initialises the generator and inputs and
        /// enters step 1. On stop it shuts down the thread, inputs, output and ADC2 and reports a
        /// voltage out of range.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // The flag is flipped first, so a recursive onStart call from a handler always takes
            // the other branch.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            sp_удлиннители.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            tbK.Visibility = boStart_Stop ? Visibility.Visible : Visibility.Collapsed;
            iCount = 0;
            bCount = 0;

            if (boStart_Stop)
            {
                // SetParamRetom and the D1_b/D2_b values are taken before the thread starts, from
                // the checkbox states at that moment.
                SetParamRetom(null);
                boReady = false;

                D1_b = (byte)(inD1.IsChecked == true ? 1 : 0);
                D1_e = (byte)(inD1.IsChecked == true ? 0 : 1);
                D2_b = (byte)(inD2.IsChecked == true ? 1 : 0);
                D2_e = (byte)(inD2.IsChecked == true ? 0 : 1);

                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                // DoCheck is started with boStopCheck cleared; boStartCheck stays false, so the
                // thread idles until setup below is complete.
                ThreadCheck = new Thread(new ThreadStart(DoCheck));
                ThreadCheck.Start();

                double dt = 5;
                DateTime startTime = DateTime.Now;
                // Busy-waits up to 5 s for the thread to become alive, writing a console line on
                // each pass; after the timeout a warning is shown and the failure path below runs.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan ts = (DateTime.Now - startTime);
                    if ((ts.TotalMilliseconds / 1000.0d) > dt)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался" + "\nРаботоспособность программы не гарантируется" ,
                                        "Внимание !!!",
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = ui32_MultGet = ui32_MultSendGet = 0;

                    Param2 = Param3 = Param4 = Param1 = double.MinValue.ToString(CultureInfo.InvariantCulture);
                    Uout = Umin;
                    // Param1–Param4 end up with the placeholder text "не изм." and Uout ends at 0,
                    // so the coarse search starts from 0 V at frequency Fкч.
                    Param1 = Param2 = Param3 = Param4 = "не изм.";
                    Uout = 0;
                    bCount = 0;
                    // Step 1 uses the coarse step, and boFirst marks that D1 has not yet read 1.
                    Ustep = UstepH;
                    Fout = dFtek = Fкч;
                    boSetD = false;
                    boFirst = true;

                    // The generator, discrete-input auto send and input channel are set up before
                    // iStep and boStartCheck enable processing, so no message is acted on against
                    // a half-initialised run.
                    StartOut1(dFtek, Uout, 1, 0, 0);
                    Digital_IN_AutoSendDataToComputer(true);
                    StartIn2((byte)1, (byte)3, 0, 0, 3, true);

                    // StopAutoVGen is cleared last, so DoCheck's 10 s timeout can only start once
                    // the run is fully set up.
                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                    return;
                }

                // Thread did not start: processing is disabled and onStart is called again, which
                // runs the stop branch because boStart_Stop is already true.
                boSetD = false;
                boStartCheck = false;
                boStopCheck = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "проверка не запустилась")));
                onStart(null, null);
                return;
            }

            // Calls the rb_сост handler matching bSost.
            switch (bSost)// 
            {
                case 1:
                    {
                        rb_сост1_Checked(null, null);
                        break;
                    }

                case 2:
                    {
                        rb_сост2_Checked(null, null);
                        break;
                    }

                case 3:
                    {
                        rb_сост3_Checked(null, null);
                        break;
                    }

                default:
                    {
                        rb_сост1_Checked(null, null);
                        break;
                    }
            }
            boD2 = boD1 = false;

            // All processing flags are cleared before the thread is stopped and the hardware is
            // shut down, so late messages are ignored.
            iStep = 0;
            boReadyRead_Ampl = false;
            boStartCheck = false;
            boStopCheck = true;
 
            // Sets boStopCheck again, waits briefly for DoCheck, aborts it and clears ThreadCheck.
            RequestStopAllThread();
            Digital_IN_AutoSendDataToComputer(false);
            StopIn2();
            StopOut1();

            StopOscilADC2();

            // A run ended by the range check in 100000/24 leaves Uout beyond a bound, and this
            // message tells the user which one.
            if ((Uout > Umax) || (Uout < Umin))
            {
                string strR = "Проверка прошла не удачно >>> ";
                string strReply = string.Empty;
                if (Uout < Umin)
                {
                    strReply = string.Format("Вышли за нижнюю границу выдаваемого напряжения Uout < {0}", Umin);
                }
                else if (Uout > Umax)
                {
                    strReply = string.Format("Вышли за верхнюю границу выдаваемого напряжения Uout > {0}", Umax);
                }
                MessageBox.Show(strR + strReply,
                                    "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Values are cleared only after the range report, since the report reads Uout.
            Uout = Uizm = Uizm2 = Fout = double.MinValue;
            inD1.IsChecked = inD2.IsChecked =  false;
 
            StopAutoVGen = true;
            return;
        }

        /// <summary>
        /// Handlers for the three state radio buttons; onStart calls the one chosen by bSost when a
        /// run stops.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
