/*
 * Holds a five-row voltage norm table and the check_08 page, which measures an RMS voltage at
 * frequency Fizm from ADC1 oscillograms. onStart switches output K1 on, starts the DoCheck thread
 * and sends the ADC1 setup in StartOscilADC1. Each 121/905 data message in ReceiveMsg yields a new
 * Uizm, may change the input range and at once requests the next single shot. Measuring therefore
 * loops on replies, and DoCheck re-requests a shot only after 5 s without one. Stopping clears the
 * flags, ends the thread and sends the stop commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using common_proc;

using proc_func_const; // это в нашей .dll

namespace R64_PVZ_90
{
    /// <summary>
    /// Fixed table rows: number, nominal voltage and its allowed range; the other columns stay at
    /// the constructor's " " defaults.
    /// </summary>
    public class PVZ_90_Param_check_04_1 : List<ListParamProverka_check_04_1>
    {
        public PVZ_90_Param_check_04_1()
        {
            Add(new ListParamProverka_check_04_1(1, "5 В", "4,8...5,2"));
            Add(new ListParamProverka_check_04_1(2, "18 В", "16,2...19,8"));
            Add(new ListParamProverka_check_04_1(3, "24 В", "21,6...26,4"));
            Add(new ListParamProverka_check_04_1(4, "24 В ИЗ", "21,6...26,4"));
            Add(new ListParamProverka_check_04_1(5, "100 В", "90...115"));
        }
    }

    /// <summary>
    /// One table row; the third constructor argument is the norm text, so the ordering of the
    /// optional parameters differs from the property order.
    /// </summary>
    public class ListParamProverka_check_04_1
    {
        public byte bNum { get; set; }
        public string Col1 { get; set; }
        public string Col_0_8 { get; set; }
        public string Col_1 { get; set; }
        public string Col_BAT { get; set; }
        public string Col_1_1 { get; set; }
        public string Col_Норма { get; set; }

        public bool boReadOnly_0_8 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_BAT { get; set; }
        public bool boReadOnly_1_1 { get; set; }

        public ListParamProverka_check_04_1(byte _bNum, string _Col1,             
            string _Col_Норма = " ",string _Col_0_8 = " ", string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 = " ")
        {
            bNum = _bNum;
            Col1 = _Col1;
            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;
            // Every value column starts read-only, and the constructor never clears these flags.
            boReadOnly_0_8 = boReadOnly_BAT = boReadOnly_1 = boReadOnly_1_1 = true;
        }
    }

    /// <summary>
    /// Interaction logic for check_08.xaml
    /// </summary>
    public partial class check_08 : CheckMain
    {
        const byte StepMax = 8;

        private double _Uizm;
        /// <summary>
        /// Each set also refreshes tbUizm through proc.UpdateDataFrameworkElement, so assigning
        /// from a worker path updates the page; double.MinValue is the value used on construction
        /// and after stopping.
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

        private double _Fizm;
        /// <summary>
        /// Set from Fprd in SetParam and used as the target frequency for both the record length
        /// and the amplitude calculation.
        /// </summary>
        public double Fizm
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm);
            }
        }

        double Garm1;
        byte bCount = 0;

        protected byte iCount = 0;

        /// <summary>
        /// _Start_Stop backs the bound Start_Stop property, while boStart_Stop is the volatile
        /// toggle that onStart flips.
        /// </summary>
        private bool _Start_Stop = false;
        private volatile bool boStart_Stop = false;

        private volatile UInt32 ui32_GenSend = 0;
        private volatile UInt32 ui32_MultGet = 0;
        private volatile UInt32 ui32_MultSendGet = 0;
        private volatile bool boReadyRead_Ampl = false;
        private volatile bool boReadySend_Gen = false;
        private System.Threading.Thread ThreadCheck = null;
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;
        /// <summary>
        /// Reset whenever data arrive or a shot is requested; DoCheck measures its 5 s watchdog
        /// from here.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        /// <summary>
        /// While true, DoCheck never requests shots; onStart clears it only after the thread is
        /// alive and ADC1 is set up.
        /// </summary>
        private volatile bool StopAutoVGen = true;
        private int _iStep = 0;
        private volatile bool boReady = false;

        double UstepK;
        double UstepM;
        byte D1_b, D1_e, D2_b, D2_e;

        /// <summary>
        /// Selected state 1–3 from the radio buttons.
        /// </summary>
        int bSost = 1; // переключатель для генератора данных
        /// <summary>
        /// Clock divisor, documented as 2 or 8; StartOscilADC1 forces 8.
        /// </summary>
        public static int iCountDiv { get; set; }

        public check_08()
            : base()
        {
            _Param = new string[300];
            boD1 = boD2 = false;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Starts from the double.MinValue value rather than zero.
            Uizm = double.MinValue;
        }

        /// <summary>
        /// The start button is enabled only when the incoming Fprd is not NaN per proc.isNAN.
        /// </summary>
        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            Fizm = Fprd;
            btnStartStop.IsEnabled = !proc.isNAN(Fprd);
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the controls exist before the mediator is
        /// attached.
        /// </summary>
        public check_08(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
            iCountDiv = 8; // 2 || 8
        }

        private bool StartOscilADC1()
        {
            bool boResult = true;
            iCountDiv = 8; // 2 || 8
            // Record length is 50e6/(divisor·Fizm); for Fizm 100 Hz: 50e6/800 = 62500 samples,
            // inside the limits.
            uint ui32WaweLenght = (uint)(50000000.0 / (iCountDiv * proc.CheckZero(Fizm, 0.000001)));
            // For Fizm 1000 Hz the formula gives 6250, raised here to 10232; for 10 Hz it gives
            // 625000, cut below to 524288.
            if (ui32WaweLenght < 10232)
                ui32WaweLenght = 10232;
            if (ui32WaweLenght > 524288)
                ui32WaweLenght = 524288;
            // Sends record length, divisor, command 15 with 1 (the same command ReceiveMsg later
            // sends with an auto-chosen range), command 21 with 0, then 60 and 01, in this order.
            SendMsg(20, 903, ui32WaweLenght);
            SendMsg(20, 53, (byte)iCountDiv);
            byte b1_15 = 1;
            SendMsg(20, 15, b1_15);
            byte b1_21 = 0;
            SendMsg(20, 21, b1_21);
            SendMsg(20, 60);
            SendMsg(20, 01);
            return boResult;
        }

        private void ShotOscilADC1()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно");
            }));

            // Cleared before each one-shot request.
            boReady = false;

            SendMsg(20, 48, (UInt32)1);
        }


        /// <summary>
        /// Passes the page itself as the parameter of command 2.
        /// </summary>
        private void StopOscilADC1()
        {
            SendMsg(20, 2, this);
        }

        // разбор сообшений
        public override void ReceiveMsg(Int64 message, Int64 command = 0L,
           object oParam1 = null, object oParam2 = null, object oParam3 = null,
           object oParam4 = null, object oParam5 = null, object oParam6 = null
           )
        {
            // The base class always sees the message, even when the page is hidden.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Only a visible page handles messages 121, so the inner IsVisible checks never fail
            // here.
            if (!IsVisible) return;

            switch (message)
            {
                case 121:
                    switch (command)
                    {
                        case 50:
                            if (IsVisible)
                            {
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, "ПВЗУ-Е запрос данных с оссцил");
                                }));
                                // The request for data (command 49) is sent synchronously on the
                                // page's dispatcher.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg(20, 49);
                                }));
                            }
                            break;

                        case 905:
                            if (IsVisible)
                            {
                                // Data arriving before onStart has finished setup, or after
                                // stopping, are dropped.
                                if (!boStartCheck)
                                    return;

                                if (oParam1 != null)
                                {
                                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SendMsg(10001, 1, "ПВЗУ-Е данные с оссцил получены");
                                    }));

                                    // Primitive and string parameters are skipped; an object
                                    // parameter is treated as the sample array.
                                    if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                    {
                                        double[] Arr = (double[])oParam1;
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            // The loop leaves i at the first sample whose
                                            // magnitude exceeds 5000, or at Arr.Length when none
                                            // does; i is then passed to goertzel with the array.
                                            int i = 0;

                                            // пропускаем "тупые" замеры 
                                            for (i = 0; i < Arr.Length; i++)
                                            {
                                                if (Math.Abs(Arr[i]) > 5000)
                                                    break;
                                            }

                                            // расчитываем выходной частоты
                                            double F_out = 50e06 / iCountDiv;
                                            // The sample rate is 50e6/iCountDiv, 6.25e6 for
                                            // divisor 8; dividing by √2 turns a sine peak into
                                            // RMS, e.g. a peak of 141.4 gives 100.
                                            Uizm = Garm1 = common_proc.signal.goertzel(F_out, Fizm, Arr, i) / Math.Sqrt(2);
                                            // Reads the current ADC1 range byte from the driver's
                                            // parameters, if it has one.
                                            DrvRetHF64.RetomHF64_Parameters pr64 = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                                            byte bPred = 0;

                                            if (pr64 != null && pr64.ADC1.ParamADC.bPredel.HasValue)
                                            {
                                                bPred = pr64.ADC1.ParamADC.bPredel.Value;
                                                // Uizm·1.25 gives headroom when choosing a range,
                                                // e.g. 100 V is judged as 125 V; a new range is sent
                                                // only when CalcPredelAuto returns true.
                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto((UInt16)20, Uizm * 1.25, ref bPred, (byte)26, drv))
                                                {
                                                    SendMsg(20, 15, bPred);
                                                    // Pauses via proc.ThreadSleep after the range change
                                                    // before command 56 with 48.
                                                    proc.ThreadSleep(500, 50);
                                                    SendMsg(20, 56, (UInt32)48);
                                                }
                                            }
                                            SendMsg(10001, 1, string.Format("ch08 Измерили {0} В - {1}, запрос на накопление данных оссцил ", Uizm, bPred));
                                            // Resetting the timer and shooting again keeps the
                                            // reply-driven loop going, so DoCheck's watchdog stays
                                            // quiet while replies keep coming.
                                            startTime_ = DateTime.Now;
                                            ShotOscilADC1();
                                        }));
                                    }
                                }
                            }
                            break;

                    }
                    break;
            }
        }
        
        /// <summary>
        /// Sets the stop flag, waits up to 100 ms for DoCheck to exit, then aborts the thread
        /// anyway.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
                ThreadCheck = null;
            }            
        }
        
        /// <summary>
        /// Setting it refreshes btnStartStop through proc.UpdateDataFrameworkElement; onStart
        /// writes _Start_Stop directly and skips that refresh.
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

        public int iStep
        {
            get { return _iStep; }
            set { _iStep = value; }
        }

        private void SetBackground()
        {

        }

        /// <summary>
        /// Loops until boStopCheck; while boStartCheck is false it sleeps and keeps the timer
        /// fresh, so the 5 s count starts only when checking begins.
        /// </summary>
        public void DoCheck()
        {
            double timeout_ = 5;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50);
                    startTime_ = DateTime.Now;
                    continue;
                }

                // Fires when more than 5 s pass since the last reply or request, e.g. 5.02 s
                // triggers a new shot.
                if ((!StopAutoVGen) && (DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > timeout_)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;

                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, string.Format("запрос на накопление данных оссцил ", Uizm));
                        }));

                        // Runs inside the outer Invoke on the page's dispatcher, then counts the
                        // request and restarts the timer.
                        Dispatcher.Invoke(new Action(ShotOscilADC1));
 
                        ui32_GenSend++;
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                    }));
                }
            }
        }

        /// <summary>
        /// Stores Uizm as text in Param1 using the current culture's format.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            Param1 = Uizm.ToString();
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            // Each call flips the state, so one handler serves both start and stop; Ok and Cancel
            // are locked while running.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            btnSave.IsEnabled = boStart_Stop;

            iCount = 0;
            bCount = 0;

            if (boStart_Stop)
            {
                SetParamRetom();
                boReady = false;

                Digital_OUT_K1(true);
                // старт потока
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                // DoCheck waits idle because boStartCheck is still false until setup below
                // completes.
                ThreadCheck = new System.Threading.Thread(DoCheck);
                ThreadCheck.Start();
                double timeout_ = 5;
                DateTime StartT = DateTime.Now;

                // Waits up to 5 s for the new thread to report alive, warning the user and giving
                // up on timeout.
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - StartT).TotalMilliseconds / 1000.0 > timeout_)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    Digital_OUT_K1(true);

                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    // Params 2–5 get double.MinValue in invariant culture, then Params 2 and 3 are
                    // overwritten with "не изм.".
                    Param5 = Param4 = Param3 = Param2 = double.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    Param2 = Param3 = "не изм.";

                    // ADC1 is set up before boStartCheck and StopAutoVGen open data handling and
                    // the watchdog.
                    StartOscilADC1();

                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, string.Format("проверка не запустилась"));
                    }));
                    // A failed start calls onStart again; the toggle flips back to stopped and
                    // runs the stop branch.
                    onStart(null, null);
                    return;
                }
            }
            else
            {
                Digital_OUT_K1(false);

                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                // Flags are cleared before joining the thread so DoCheck's loop can end on its
                // own.
                RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);

                StopIn2();

                StopOut1();

                StopOscilADC1();
                // Restores the value the constructor uses.
                Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }

        /// <summary>
        /// Fallbacks for the D1/D2 states when the inD1 control is absent; the constructor sets
        /// both to false.
        /// </summary>
        public bool boD1
        {
            get;
            set;
        }
        public bool boD2
        {
            get;
            set;
        }

        /// <summary>
        /// States 1 and 2 set D1 on and D2 on; state 3 clears only D1.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null)
                inD1.IsChecked = true;
            else
                boD1 = true;
            boD2 = true;

        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null)
                inD1.IsChecked = true;
            else
                boD1 = true;
            boD2 = true;

        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null)
                inD1.IsChecked = false;
            else
                boD1 = false;
            boD2 = true;
        }


        private void onK1_On(object sender, RoutedEventArgs e)
        {
        }

        private void onK1_Off(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// IsChecked is nullable, so the K1 output is changed only for a definite true or false.
        /// </summary>
        private void onOnOff_K(object sender, RoutedEventArgs e)
        {
            if (outK1.IsChecked != null)
                Digital_OUT_K1((bool)outK1.IsChecked);
        }
    }
}
