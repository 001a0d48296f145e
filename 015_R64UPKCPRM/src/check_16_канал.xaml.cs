/*
 * Runs a channel-16 level check. The start toggle launches a background loop and sets up ADC 1 for
 * the frequency Fкч. Each ADC data array that ReceiveMsg receives is reduced by a Goertzel filter
 * to an RMS level Uizm, shown in dB as Param14, and is followed at once by a new one-shot
 * oscilloscope request. DoCheck re-issues that request only when five seconds pass without a
 * processed array, because each processed array resets startTime_. Volatile flags such as
 * boStartCheck and boStopCheck are shared between the UI thread and that loop, and onSave combines
 * the dB level with Param4 and with a sensitivity taken from check 11.
 */
using DrvRetHF64;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using common_proc;
using common_sp;
using proc_func_const;

namespace R64_UPKC_PRM
{
    /// <summary>
    /// Interaction logic for check_16_канал.xaml
    /// </summary>
    public partial class check_16_канал : CheckMain
    {
        /// <summary>
        /// Message and command codes for SendMsg and ReceiveMsg: MsgRetom carries device commands,
        /// MsgLog carries log text and MsgAdc is matched on incoming ADC notifications, with the
        /// Adc… and Check… values as their commands.
        /// </summary>
        private const long MsgRetom = 20;
        private const long MsgLog = 10001;
        private const long LogSetText = 1;
        private const long MsgCheckSet = 10016;
        private const long CheckStart = 901;
        private const long CheckStop = 902;
        private const long MsgAdc = 121;
        private const long AdcDataReady = 50;
        private const long AdcDataArray = 905;
        private const long AdcReadProtocol = 49;
        private const long AdcGetData = 48;
        private const long AdcStart = 1;
        private const long AdcStop = 2;
        private const long AdcSampleRate = 903;
        private const long AdcDivideSampleRate = 53;
        private const long AdcWriteParam = 15;
        private const long AdcSelModeData = 21;
        private const long AdcReadFromRam = 60;
        private const long AdcStartGen = 56;
        private const long CorrectAdcPredel = 26;

        public double Uizm
        {
            get { return _Uizm; }
            // Setting the level also refreshes tbUizm, recomputes the dB text in Param14 and
            // re-runs CheckErrorsParam, so every new measurement updates the display and the error
            // check together.
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
                Param14 = proc.ConvertVTodB(Uizm, 4, 75, 1, 400).ToString();
                CheckErrorsParam();
            }
        }
        public double Fizm
        {
            get { return _Fizm; }
            // Only the stored frequency and tbFizm change; the ADC sample rate is derived from
            // Fizm later, when StartOscilADC1 runs.
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm);
            }
        }

        /// <summary>
        /// Holds the same Goertzel result that is assigned to Uizm.
        /// </summary>
        double Garm1;

        /// <summary>
        /// double.MinValue marks "not found"; onSave tests for it with a half-MinValue threshold.
        /// </summary>
        double Pчувств = double.MinValue;

        public check_16_канал()
            : base()
        {
            _Param = new string[300];
            boD1 = boD2 = false;

            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Runs the Uizm setter after InitializeComponent so tbUizm exists; SetParam later
            // replaces the resulting Param14 with "---".
            Uizm = double.MinValue;
        }

        public override void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            // The start button is enabled only when CheckFreqs succeeds, and the measuring
            // frequency is taken from Fкч.
            base.SetParam(Data_);
            if (btnStartStop != null)
                btnStartStop.IsEnabled = CheckFreqs();
            Fizm = Fкч;
            if (Data_ != null)
            {
                // The sensitivity comes from the result of check number 11, from its third
                // collection entry; if that entry is missing, Pчувств keeps its sentinel.
                var data = Data_.FirstOrDefault(t => t.byNumberProv == 11);
                if (data != null && data.CollectionParam != null && data.CollectionParam.Count > 2)
                {
                    Pчувств = proc.FullConvertFrom(data.CollectionParam[2]);
                    Param15 = data.CollectionParam[2];
                }
            }
            Param14 = "---";
        }

        public check_16_канал(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            // Uses the Start_Stop property so btnStartStop is refreshed along with the flag.
            Start_Stop = boStart_Stop = false;
            iCountDiv = 8;
        }

        private const byte StepMax = 8;

        /// <summary>
        /// Коэффициент деления АЦП
        /// </summary>
        public static int iCountDiv { get; set; }

        /// <summary>
        /// Sends the ADC set-up commands in this order: sample rate, divider, mode parameter, data
        /// mode, read from RAM, then start. It always returns true.
        /// </summary>
        bool StartOscilADC1()
        {
            bool b = true;

            iCountDiv = 8;
            // The rate word is 50e6 / (divider × Fizm), clamped to 10232…524288. With divider 8
            // and Fizm = 100 it is 62500 and is used as is; with Fizm = 1000 it is 6250 and is
            // raised to 10232; with Fizm = 10 it is 625000 and is cut to 524288.
            UInt32 sF_ADCHZ = (UInt32)(50e6 / (iCountDiv * proc.CheckZero(Fizm, 1e-6)));
            if (sF_ADCHZ < 10232) sF_ADCHZ = 10232;
            if (sF_ADCHZ > 524288) sF_ADCHZ = 524288;

            SendMsg(MsgRetom, AdcSampleRate,
                sF_ADCHZ);

            SendMsg(MsgRetom, AdcDivideSampleRate,
                (byte)iCountDiv);

            byte bSelModeADCdata_formila = 1;
            SendMsg(MsgRetom, AdcWriteParam,
                bSelModeADCdata_formila);

            byte bSelModeADCdata = 0;
            SendMsg(MsgRetom, AdcSelModeData,
                bSelModeADCdata);

            SendMsg(MsgRetom, AdcReadFromRam);

            SendMsg(MsgRetom, AdcStart);

            return b;
        }

        /// <summary>
        /// Requests one oscilloscope data set. Its arrival is handled in ReceiveMsg, which in turn
        /// calls this method again.
        /// </summary>
        void ShotOscilADC1()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(() =>
                {
                    SendMsg(MsgLog, LogSetText, "АЦП 1 запрос на данные осцилл однократно");
                })
            );

            boReady = false;
            SendMsg(MsgRetom, AdcGetData, (UInt32)1);
        }

        void StopOscilADC1()
        {
            SendMsg(MsgRetom, AdcStop, this);
        }

        /// <summary>
        /// Two-step exchange: AdcDataReady only triggers a protocol read, and the samples then
        /// arrive as AdcDataArray. Nothing is handled unless the inherited boE flag is set.
        /// </summary>
        public override void ReceiveMsg(Int64 message, Int64 command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!boE) return;

            if (message == MsgAdc)
            {
                if (command == AdcDataReady)
                {
                    #region
                    if (!boE) return;

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            SendMsg(MsgLog, LogSetText,
                                "УПКЦ ПРМ сh16 канал запрос данных с оссцил");
                        })
                    );
                    // The read request is sent synchronously on the window's dispatcher, unlike
                    // the log line queued just before it.
                    Dispatcher.Invoke(
                        new Action(() =>
                        {
                            SendMsg(MsgRetom, AdcReadProtocol);
                        })
                    );
                    #endregion
                }

                else if (command == AdcDataArray)
                {
                    #region
                    if (!boE) return;
                    // Arrays arriving after a stop, or before the operator confirmed the prompt in
                    // onStart, are dropped here.
                    if (!boStartCheck) return;
                    if (oParam1 != null)
                    {
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    SendMsg(MsgLog, LogSetText,
                                    "УПКЦ ПРМ сh16 канал данные с оссцил получены");
                                })
                            );
                        // TypeCode.Object excludes primitive values and strings before the cast to
                        // double[].
                        if (Convert.GetTypeCode(oParam1) == TypeCode.Object)
                        {
                            double[] Arr = (double[])oParam1;
                            Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    int i = 0;
                                    // i ends at the first sample with magnitude above 5000, or at
                                    // Arr.Length if there is none, and is passed to goertzel with
                                    // the array.
                                    for (i = 0; i < Arr.Length; i++)
                                        if (Math.Abs(Arr[i]) > 5000) break;

                                    // Ft is the divided rate 50e6 / iCountDiv, 6.25e6 with divider
                                    // 8. Dividing the result by √2 turns it into the RMS value
                                    // stored in Uizm.
                                    double Ft = 50e6 / iCountDiv;
                                    Uizm = Garm1 = common_proc.signal.goertzel(Ft, Fizm, Arr, i) / Math.Sqrt(2);

                                    SendMsg(MsgLog, LogSetText,
                                                String.Format("запрос на накопление данных оссцил ")
                                            );

                                    // Restarting the timer keeps DoCheck from sending its own
                                    // request while arrays keep arriving.
                                    startTime_ = DateTime.Now;

                                    byte Pred = 0;
                                    // The current ADC 1 range is read from the driver. Pred stays
                                    // 0 in the log if the driver has no range value.
                                    RetomHF64_Parameters r = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                    if ((r != null) && r.ADC1.ParamADC.bPredel.HasValue)
                                    {
                                        Pred = r.ADC1.ParamADC.bPredel.Value;
                                        // The RMS level is multiplied back by √2 for the range
                                        // calculation. When CalcPredelAuto returns true, the
                                        // updated Pred is written to the ADC, followed by a 500 ms
                                        // wait and an AdcStartGen command.
                                        if (CorrectParam.CalcPredelAuto(MsgRetom, Uizm * Math.Sqrt(2), ref Pred, CorrectAdcPredel, drv))
                                        {
                                            SendMsg(MsgRetom, AdcWriteParam, Pred);

                                            proc.ThreadSleep(500, 50, true);

                                            SendMsg(MsgRetom, AdcStartGen, (UInt32)0x30);
                                        }
                                    }
                                    SendMsg(MsgLog, LogSetText,
                                    String.Format("ch16 Измерили {0} В - {1}, запрос на накопление данных оссцил ",Uizm,Pred));
                                    
                                    // Requests the next array directly, which keeps the
                                    // measurement running continuously.
                                    ShotOscilADC1();
                                })
                            );
                        }
                    }
                    #endregion
                }

            }
        }

        public override void RequestStopAllThread()
        {
            // The flag ends the DoCheck loop. The thread gets 100 ms to leave before Abort is
            // called and the reference is cleared.
            boStopCheck = true;

            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        private double _Uizm;
        private double _Fizm;

        private byte bCount;

        private Thread ThreadCheck;

        private void SetBackground()
        {
        }

        protected byte iCount;

        /// <summary>
        /// boStopCheck ends DoCheck, boStartCheck pauses it and gates array handling in ReceiveMsg,
        /// and boReady is cleared before each one-shot request.
        /// </summary>
        volatile bool boStopCheck;
        volatile bool boStartCheck;
        private volatile bool boReady;

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        private bool _Start_Stop;
        private volatile bool boStart_Stop;
        /// <summary>
        /// Time of the last processed array or request. DoCheck measures its five-second timeout
        /// from this value.
        /// </summary>
        DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// Counters raised by each timeout-driven request in DoCheck and zeroed in onStart.
        /// </summary>
        volatile UInt32 ui32_GenSend = 0;
        volatile UInt32 ui32_MultGet = 0;
        volatile UInt32 ui32_MultSendGet = 0;
        volatile bool boReadyRead_Ampl = false;
        volatile bool boReadySend_Gen = false;
        /// <summary>
        /// While true, DoCheck never sends requests. onStart clears it only after the ADC has been
        /// started.
        /// </summary>
        volatile bool StopAutoVGen = true;

        public int iStep
        {
            get { return _iStep; }
            set
            {
                _iStep = value;

            }
        }

        private int _iStep;
        private double UstepK;
        private double UstepM;
        private byte D1_b;
        private byte D1_e;
        private byte D2_b;
        private byte D2_e;

        /// <summary>
        /// Polls every 20 ms while paused and keeps startTime_ current, so the timeout counts only
        /// from the moment the check is running.
        /// </summary>
        public void DoCheck()
        {
            double Tmax;
            Tmax = 5;

            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50, false);
                    startTime_ = DateTime.Now;
                    continue;
                }

                TimeSpan ts = DateTime.Now - startTime_;

                // After more than Tmax = 5 s with no processed array, the one-shot request is sent
                // on the UI thread and the timer is restarted. The next request therefore waits at
                // least another 5 s.
                if (!StopAutoVGen)
                    if ((ts.TotalMilliseconds / 1000.0) > Tmax)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                        Dispatcher.Invoke(
                            new Action(() =>
                            {
                                boReadySend_Gen = false;
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                                        new Action(() =>
                                        {
                                            SendMsg(MsgLog, LogSetText,
                                                    String.Format("запрос на накопление данных оссцил ")
                                                );
                                        })
                                    );

                                Dispatcher.Invoke(new Action(ShotOscilADC1));

                                ui32_GenSend++;

                                ui32_MultSendGet++;
                                boReadyRead_Ampl = true;
                                startTime_ = DateTime.Now;
                            })
                        );
                    }

            }
        }

        
        public override void onSave(object sender, RoutedEventArgs e)
        {
            // The displayed dB level becomes Param1. Param2 is Param4 minus that level; for
            // example U1 = 10 and U2 = 4 give Param2 = 6.
            Param1 = Param14;
            double U1 = proc.FullConvertFrom(Param4);
            double U2 = proc.FullConvertFrom(Param1);
            double U21 = U1 - U2;

            Param2 = U21.ToString();

            // Param3 works out to U2 − Pчувств: with the numbers above and Pчувств = −20 it is 4 −
            // (−20) = 24. It becomes a text message when check 11 supplied no sensitivity.
            if (Pчувств < double.MinValue / 2)
                Param3 = ("не изм. (не найдено Uчувств.)");
            else
                Param3 = (U1 - U21 - Pчувств).ToString();
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            // Toggles the run state. OK, Cancel and tb4 are locked while running, and Save is
            // available only while running.
            boStart_Stop = !boStart_Stop;
            SendMsg(MsgCheckSet,
                    boStart_Stop ? CheckStart : CheckStop,
                    NumProverka);
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = (boStart_Stop);
            btnSave.IsEnabled = boStart_Stop;
            tb4.IsEnabled = !boStart_Stop;

            iCount = 0;
            bCount = 0;

            if (boStart_Stop)
            {
                #region
                // Invalid frequencies cancel the start by calling this handler again, which
                // toggles back through the stop branch and restores the buttons.
                if (!CheckFreqs())
                {
                    // Отмена проверки
                    onStart(null, null);
                    return;
                }

                SetParamRetom(null);

                boReady = false;
                StopAutoVGen = true;

                iStep = 0;
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();

                // Waits up to 5 s for the new DoCheck thread to report alive before giving up with
                // a warning.
                double Tmax = 5; // сек
                DateTime t1 = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan ts = DateTime.Now - t1;
                    if ((ts.TotalMilliseconds / 1000.0) > Tmax)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался" + "\n" + "Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCheck.IsAlive)
                {
                    // Counters and flags are reset, and the results show "не изм." until a
                    // measurement arrives. boStartCheck stays false while the operator prompt is
                    // open.
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    Param2 = Param3 = double.MinValue.ToString(CultureInfo.InvariantCulture);
                    Param14 = ("---");
                    Param1 = Param2 = Param3 = "не изм.";

                    MessageBoxResult m = MessageBox.Show("Включите дальний передатчик УПК-Ц с противоположного конца линии",
                                    "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    // Cancel sets the stop flags and re-enters the handler, so the stop branch
                    // runs and the thread is ended.
                    if (m == MessageBoxResult.Cancel)
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        boReadySend_Gen = false;
                        boReadyRead_Ampl = false;
                        onStart(null, null);
                        return;
                    }
                    // The ADC is configured before boStartCheck and StopAutoVGen are cleared, so
                    // DoCheck's timeout requests can only follow a started ADC.
                    StartOscilADC1();

                    iStep = 1;
                    boStartCheck = true;

                    StopAutoVGen = false;
                }
                else
                {
                    // The thread did not come alive, so the flags are set to stop and the handler
                    // toggles itself back.
                    boStartCheck = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SendMsg(MsgLog, LogSetText,
                            "проверка не запустилась");
                    })
                    );
                    onStart(null, null);
                }
                
                #endregion
            }
            else
            {
                #region
                // Clearing boStartCheck first makes ReceiveMsg ignore arrays that arrive while the
                // thread and the ADC are being stopped.
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);

                StopIn2();
                StopOut1();

                StopOscilADC1();

                // Resetting Uizm runs its setter; Param14 is then set back to "---".
                Uizm = double.MinValue;
                Param14 = ("---");
                StopAutoVGen = true;
                #endregion
            }
        }

        public bool boD1 { get; set; }
        public bool boD2 { get; set; }
        /// <summary>
        /// Last selected state, 1 to 3. States 1 and 2 set D1 and D2, and state 3 clears D1 but
        /// keeps D2 set.
        /// </summary>
        int bSost = 1;
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            // When inD1 is null, as it can be before the XAML has created it, the flag is set
            // directly instead of through the checkbox.
            if (inD1 != null)
            {
                inD1.IsChecked = true;
            }
            else boD1 = true;
            boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null)
            {
                inD1.IsChecked = true;
            }
            else boD1 = true;
            boD2 = true;

        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null)
            {
                inD1.IsChecked = false;
            }
            else boD1 = false;
            boD2 = true;
        }
    }
}
