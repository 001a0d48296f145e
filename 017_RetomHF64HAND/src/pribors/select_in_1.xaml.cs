/*
 * Runs a selective voltmeter on ADC 1. The user picks a centre frequency, a bandwidth, a voltage
 * range, an input load and display units, and the window turns these into driver commands sent
 * through SendMsg. Switching on sends the configuration and calls AutoShot, which starts
 * DoCircleOscil; that loop asks for a data block with circle_time each time boCircleReady is set,
 * either after dTime seconds since startTime or sooner when startTime is moved back. The driver's
 * block comes back to ReceiveMsg as endRetornData, where it is copied into arr2, snapshotted into
 * arr2_ and reduced to a wideband RMS, with an optional automatic range change and an overload
 * flag. DoCalcFFT then runs on its own thread, sums the FFT bins inside the band and writes the
 * result to dU_sel. The volatile flags and startTime are the state shared between the UI thread
 * and the two worker threads, and RequestStopThread raises the stop flags before joining and
 * aborting those threads.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Windows.Controls.Primitives;
using common_proc.Controls;
using DrvRetHF64;
using Proc;
using System.Globalization;



namespace RetomHF64_HAND.pribors
{
    /// <summary>
    /// Логика взаимодействия для select_in_1.xaml
    /// </summary>
    public partial class SELECT_ADC1 : WindowPribor
    {

        #region дополнительные свойства

        /// <summary>
        /// Index into the sample-rate table in CalcFreqSmpl (0 to 8). The setter refreshes the
        /// cbFreqSampl binding so the combo box follows code-side changes.
        /// </summary>
        private int _iFreqSampl;

        public int iFreqSampl
        {
            get { return _iFreqSampl; }
            set { _iFreqSampl = value; UpdateDataFrameworkElement(cbFreqSampl); }
        }

        /// <summary>
        /// Static, so every instance of this window shares it. It is multiplied by 1000 wherever
        /// hertz are needed: 2500 gives 2,500,000 in DoCalcFFT and in the frequency list built by
        /// onFreqSampl.
        /// </summary>
        public static double sample_rate { get; set; }

        /// <summary>
        /// Divider paired with sample_rate by CalcFreqSmpl and sent to the driver as SetT, cast to
        /// a byte.
        /// </summary>
        public static int iCountDiv { get; set; }

        /// <summary>
        /// Static sample count set by onDegree2 to 2 to the power (combo index + 10): index 9 gives
        /// 524,288.
        /// </summary>
        public static uint iCountPoints { get; set; }

        /// <summary>
        /// Length of the arr2 receive buffer, always kept at twice iCountPoints. btnOnOffSelectVOn
        /// clamps it to 1024 through 16,777,216, and the driver is asked for twice this value.
        /// </summary>
        private ulong _iCountPoints_;

        /// <summary>
        /// Static backing field, so the combo selection it mirrors is shared by all instances of
        /// the window.
        /// </summary>
        private static uint _iDegree2_;

        public uint iDegree2_
        {
            get { return _iDegree2_; }
            set { _iDegree2_ = value; UpdateDataFrameworkElement(cbDegree2); }
        }

        /// <summary>
        /// Holds the centre frequency in dFreq1, which DoCalcFFT reads as the middle of the band.
        /// The other fields are filled only in SetMinMax.
        /// </summary>
        private proc_func_const.Gen dataGen;

        #region общие

        private double _dPolosa_;

        //direct polosa
        public double dPolosa_
        {
            // Bandwidth typed in manual mode. The setter clamps it to the ADC1 frequency limits
            // before storing it, so onPolosa's manual branch starts from a value already in range.
            get { return _dPolosa_; }
            set
            {
                value = CheckMaxMin(value, proc_func_const.Constants.MIN_FREQ_ADC1, proc_func_const.Constants.MAX_FREQ_ADC1, hfCircleGauge_F);
                _dPolosa_ = value;
                UpdateDataFrameworkElement(select_polosa);
            }
        }

        /// <summary>
        /// Selected band preset: 1 for 25, 2 for 400, 3 for 1740 and 4 for 3100; 0 means manual,
        /// which lets select_polosa_LostFocus overwrite dPolosa.
        /// </summary>
        public Byte iPolosa = 4;

        /// <summary>
        /// Bandwidth in hertz actually used by DoCalcFFT: the band runs from dFreq1 minus half of
        /// it to dFreq1 plus half of it.
        /// </summary>
        public double dPolosa = 3100;

        /// <summary>
        /// While true, endRetornData blocks are ignored. A timeout sets it and StartReceiveData
        /// clears it, so a block that arrives before any StartReceiveData is dropped because the
        /// field starts out true.
        /// </summary>
        private bool boNextErr = true;

        /// <summary>
        /// True while arr2 is being refilled or the block looks empty. DoCalcFFT and the copy in
        /// ReceiveMsg bail out while it is set. It becomes false only after a block passes the
        /// five-leading-zeros test.
        /// </summary>
        private volatile bool boZeroArr = true;

        #endregion

        #region Были пределы U

        private byte _iPredelUReal;

        /// <summary>
        /// Range actually applied to the input (1, 2 or 3), as opposed to iPredelU, which may be 0
        /// for auto. The setter refreshes the visibility of the paired range labels and grids after
        /// every change.
        /// </summary>
        public byte iPredelU_real
        {
            get { return _iPredelUReal; }
            set
            {
                _iPredelUReal = value;

                //спаренные пределы
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr1);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr10);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr100);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(lb1);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(lb10);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(lb100);
            }
        }

        /// <summary>
        /// Предел заказанный
        /// </summary>
        public Byte iPredelU = 2;

        #endregion

        /// <summary>
        /// Input load selector: 0, 1 or 2 following RB_R_0, RB_R_75 and RB_R_600. Value 2 disables
        /// the Hi and auto ranges and forces compensation off.
        /// </summary>
        public byte iCheckR = 0;
        /// <summary>
        /// Display mode from onInfoU: 0 RMS, 1 average, 2 peak; it is only forwarded to the driver
        /// as SetInfo.
        /// </summary>
        public byte iCheckInfo = 0;
        /// <summary>
        /// Unit choice used by SetConverter: 0 volts, 1 dBn, 2 dBm.
        /// </summary>
        public byte iCheckVdB = 0;

        private int _iSkin = 0;

        /// <summary>
        /// Selects which set of range buttons is shown: 1 when the device reports a third ADC1
        /// range (Auto, Lo, Mid, Hi), 0 otherwise (Auto, Lo, Hi). onPredel switches on the same
        /// value.
        /// </summary>
        public int iSkin
        {
            get { return _iSkin; }
            set
            {
                _iSkin = value;

                // Refresh background and visibility bindings so the panel matching the new skin
                // appears and the other one hides.
                UpdateBGDataFrameworkElement(grMAINs);

                UpdateVisibleDataFrameworkElement(spPredel_ADC1_Us);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC1_Us);
                UpdateVisibleDataFrameworkElement(spPredel_ADC1_U_Olds);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC1_U_Olds);

                NotifyPropertyChanged("iSkin");
            }
        }


        private double _dU;
        private int _iCk;

        #region вольтметр
        /// <summary>
        /// The checked and unchecked handlers of cbMKB are empty, so this flag only reflects the
        /// check box through its binding.
        /// </summary>
        public bool boMKB
        {
            get { return _boMKB; }
            set
            {
                _boMKB = value;
                UpdateDataFrameworkElement(cbMKB);
            }
        }

        /// <summary>
        /// Selective RMS result of DoCalcFFT. Setting it refreshes both the numeric indicator and
        /// the Marker scale.
        /// </summary>
        public double dU_sel
        {
            get { return _dU; }
            set
            {
                _dU = value;
                UpdateDataFrameworkElement(Indikator);
                UpdateDataFrameworkElement(Marker);
            }
        }

        #endregion

        #region отображение компенсация выбранная даже при неработающем приборе

        /// <summary>
        /// Chosen cable-compensation mode, taken from the Connect enumeration. The setter updates
        /// the four compensation pictures, so the choice is shown even while the instrument is off.
        /// </summary>
        public int iCk
        {
            get { return _iCk; }
            set
            {
                _iCk = value;

                UpdateVisibleDataFrameworkElement(grRight_Компенсация);
                UpdateVisibleDataFrameworkElement(grMid_Компенсация);
                UpdateVisibleDataFrameworkElement(grCenter_Компенсация);
                UpdateVisibleDataFrameworkElement(grLeft_Компенсация);
            }
        }

        #endregion

        #endregion

        #region Потоки

        /// <summary>
        /// Toggled by AutoShot: true while cyclic acquisition is running. StartReceiveData and
        /// endRetornData are ignored unless it is true.
        /// </summary>
        private volatile bool boStart_StopCircle = false;

        /// <summary>
        /// Passed as the parameter of every circle_time request.
        /// </summary>
        private uint uiTimeWait;

        private bool boShot;

        /// <summary>
        /// Worker created for each processed block in ReceiveMsg. RequestStopThread joins it for
        /// 100 ms and then aborts it.
        /// </summary>
        private Thread ThreadCalcFFT;

        /// <summary>
        /// Polling thread running DoCircleOscil, started by AutoShot.
        /// </summary>
        private Thread ThreadCircleOscil;

        /// <summary>
        /// Set by RequestStopThread and cleared when acquisition starts. Every long loop on the
        /// receive and FFT path checks it so processing can stop part way.
        /// </summary>
        private volatile bool boStopCalcFFT;

        private bool _boMKB;

        /// <summary>
        /// Time of the last request or processing step. DoCircleOscil compares it with dTime to
        /// decide when the next block is due, and setting it 9 s in the past makes the next request
        /// come about 1 s later.
        /// </summary>
        private DateTime startTime = DateTime.Now;

        /// <summary>
        /// Receive buffer filled sample by sample in endRetornData. It is replaced with a fresh
        /// zeroed array before each new request.
        /// </summary>
        private double[] arr2;

        private uint iTypeViewNextStep;

        /// <summary>
        /// Set by DoCircleOscil once dTime has elapsed, and consumed by DoCircleOscil or Shot when
        /// they send the next circle_time request.
        /// </summary>
        private volatile bool boCircleReady;

        /// <summary>
        /// Wideband RMS of the whole block; the two fields after it hold the same value as dBm into
        /// 75 Ω and as dBn.
        /// </summary>
        private double _dRMS_широк_;

        private double _dBm0__широк;

        private double _dBn__широк;

        /// <summary>
        /// Snapshot of arr2 made just before the RMS and FFT steps, so DoCalcFFT works on a copy
        /// while arr2 may be replaced for the next block.
        /// </summary>
        private double[] arr2_;

        #endregion

        /// <summary>
        /// Sets the Marker scale for a real range: 1 gives 0 to 1.25, 3 gives 0 to 12.5, and 0, 2
        /// or any other value gives 0 to 125. The overload test in ReceiveMsg uses 88 % of this
        /// maximum.
        /// </summary>
        private void SetTextForPredel(int iPredel)
        {
            switch (iPredel)
            {
                case 0: Marker.Maximum = 125;
                    Marker.Minimum = 0;
                    break;
                case 1: Marker.Maximum = 1.25;
                    Marker.Minimum = 0;
                    break;
                case 3: Marker.Maximum = 12.5;
                    Marker.Minimum = 0;
                    break;
                default: Marker.Maximum = 125;
                    Marker.Minimum = 0;
                    break;

            }
        }


        #region сигнал

        /// <summary>
        /// Starts in the Hi range (2) both as ordered and as applied, and sizes the Marker scale to
        /// match.
        /// </summary>
        protected void InitComponent()
        {
            iPredelU_real = iPredelU = 2;
            SetTextForPredel(iPredelU_real);
            boMKB = false;

        }

        /// <summary>
        /// Sets the gauge to the ADC1 frequency limits and resets the generator data to 20 for both
        /// frequencies with zero voltage and the current load. The gauge then takes its unit text
        /// from the ConverterParameter of the mFgen text binding.
        /// </summary>
        public void SetMinMax(bool bo = true)
        {
            if (hfCircleGauge_F != null)
                hfCircleGauge_F.SetMinMaxScale(proc_func_const.Constants.MIN_FREQ_ADC1, proc_func_const.Constants.MAX_FREQ_ADC1, proc_func_const.Constants.MIN_FREQ_STEP_GEN_1, -1);

            dataGen.bRout = iCheckR;
            dataGen.dFreq1 = 20;
            dataGen.dFreq2 = 20;
            dataGen.dVoltage = 0;
            dataGen.bRegim = 0;

            if (hfCircleGauge_F != null)
            {
                hfCircleGauge_F.SetAngle(dataGen.dFreq1.Value);
                hfCircleGauge_F.dValue = dataGen.dFreq1.Value;
            }

            Binding bex = BindingOperations.GetBinding(mFgen, TextBox.TextProperty);

            if (bex != null && hfCircleGauge_F != null)
            {
                hfCircleGauge_F.stRazmernost = bex.ConverterParameter.ToString();
            }
        }

        /// <summary>
        /// Order matters here: size defaults come before InitializeComponent, and the handlers that
        /// read controls (Checking, onFreqSampl, onDegree2) come after it. onFreqSampl rebuilds the
        /// resolution list before index 9 is selected.
        /// </summary>
        public SELECT_ADC1(proc_func_const.GroupMediator Mediator = null)
        {
            DataContext = this;

            iFreqSampl = 2;

            iDegree2_ = 0;
            iCountDiv = 20;
            iCountPoints = 1024;
            sample_rate = 2500;
            // 2 × 1024 = 2048 samples until onDegree2 recalculates the size.
            _iCountPoints_ = 2 * iCountPoints;

            InitializeComponent();

            lbRetomHFConnect = this.lpRetomHFConnect;

            this.iSkin = 0;

            SetMediator(Mediator);

            InitComponent();

            iCk = 0;//компенсация мои кабеля не используем

            Checking();

            dU_sel = 0;

            dPolosa_ = 3100;
            dPolosa = 3100;
            iPolosa = 4;
            SetMinMax(true);

            // Called by hand with a null event to fill cbDegree2. Selecting index 9 then gives
            // 2^19 points, so the buffer is 1,048,576 samples.
            onFreqSampl(cbFreqSampl, null);
            if (cbDegree2 != null)
            {
                cbDegree2.SelectedIndex = 9;
                onDegree2(cbDegree2, null);
            }

            if (hfCircleGauge_F != null)
            {
                hfCircleGauge_F.SetAngle(dataGen.dFreq1.Value);
                hfCircleGauge_F.dValue = dataGen.dFreq1.Value;
            }

            if (hfCircleGauge_F != null)
            {
                hfCircleGauge_F.ContextMenuClosing += OnHfCircleGaugeFOnContextMenuClosing;
                // Invoked once by hand so the step text box shows the gauge's step before any
                // context menu has closed.
                OnHfCircleGaugeFOnContextMenuClosing(null, null);
            }

            LostKeyboardFocus += SelV_LostKeyboardFocus;
            GotFocus += SelV_GotFocus;

            tbOnOff = btnOnOffGenerator;
        }

        private void SelV_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusChanged();
        }

        private void SelV_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusChanged();
        }

        /// <summary>
        /// isEdit is 1 while either the frequency box or the step box has focus, and 0 otherwise or
        /// when a focus query throws.
        /// </summary>
        private void FocusChanged(object sender = null)
        {
            try
            {
                isEdit = mFgen.IsFocused || tbStep_F.IsFocused ? 1 : 0;
            }
            catch (Exception)
            {
                Console.WriteLine(@"NoIsFocused");
                isEdit = 0;
            }
        }

        #endregion

        #region FromUserInterface

        #region функции приёма

        /// <summary>
        /// Chooses the converter for the Indikator text from iCheckVdB and the load. In dB modes
        /// the converter parameter ends in "75" for loads 0 and 1 and in "600" for load 2. When the
        /// mediator reports no corrected data, volts are shown with a different parameter, whatever
        /// the unit choice.
        /// </summary>
        public void SetConverter()
        {
            string st;
            IValueConverter myConvert = null;
            if (mediator.boCorrectData)
                switch (iCheckVdB)
                {
                    case 0:
                        myConvert = new proc_func_const.DoubleToSTRConverter_V();
                        Binding bindingExpression = BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                        st = "0.00 B" ;
                        // A WPF Binding cannot be changed once it has been used, so a new one is
                        // built that copies path, element, mode, trigger and fallback from the
                        // current binding and differs only in converter and parameter.
                        Binding binding = new Binding { Path = bindingExpression.Path, Converter = myConvert, ConverterParameter = st, 
                            ElementName = bindingExpression.ElementName, Mode = bindingExpression.Mode,
                            UpdateSourceTrigger = bindingExpression.UpdateSourceTrigger, FallbackValue = bindingExpression.FallbackValue
                        };
                        BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding);

                        break;
                    case 2:
                        myConvert = new proc_func_const.DoubleToSTRConverter_dB();
                        Binding bindingExpression2 = BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                        st = "0.00 дБм " ;
                        Binding binding2 = new Binding
                        {
                            Path = bindingExpression2.Path,
                            Converter = myConvert,
                            ConverterParameter = st + (iCheckR == 0 || iCheckR == 1 ? "75" : "600"),
                            ElementName = bindingExpression2.ElementName,
                            Mode = bindingExpression2.Mode,
                            UpdateSourceTrigger = bindingExpression2.UpdateSourceTrigger,
                            FallbackValue = bindingExpression2.FallbackValue
                        };
                        BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding2);
                        break;
                    case 1:
                        myConvert = new proc_func_const.DoubleToSTRConverter_dBn();
                        Binding bindingExpression3 = BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                        st = "0.00 дБн " ;
                        Binding binding3 = new Binding
                        {
                            Path = bindingExpression3.Path,
                            Converter = myConvert,
                            ConverterParameter = st+ (iCheckR == 0 || iCheckR == 1 ? "75" : "600"),
                            ElementName = bindingExpression3.ElementName,
                            Mode = bindingExpression3.Mode,
                            UpdateSourceTrigger = bindingExpression3.UpdateSourceTrigger,
                            FallbackValue = bindingExpression3.FallbackValue
                        };
                        BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding3);
                        break;

                }
            else
            {
                myConvert = new proc_func_const.DoubleToSTRConverter_V();
                Binding bindingExpression4 = BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                st = "АЦП->0.00 NO" ;
                Binding binding4 = new Binding
                {
                    Path = bindingExpression4.Path,
                    Converter = myConvert,
                    ConverterParameter = st,
                    ElementName = bindingExpression4.ElementName,
                    Mode = bindingExpression4.Mode,
                    UpdateSourceTrigger = bindingExpression4.UpdateSourceTrigger,
                    FallbackValue = bindingExpression4.FallbackValue
                };
                BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding4);
            }
        }

        #region Приём

        /// <summary>
        /// Message dispatcher for this window. After the base handling, it reacts to system,
        /// exclusive-use, status and client messages. The endRetornData branch carries the whole
        /// measurement pipeline up to the start of the FFT thread.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null,
            object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Every branch below runs only when the program was started in mode 1.
            if (proc_func_const.proc.iTypeStartProg != 1)
                return;

            #region сигналы от других

            if (message == Types.Message.SystemMessage)
            {
                // The converter is rebuilt on the dispatcher because the message may come from a
                // non-UI thread.
                if (command == Types.Commands.SetConverterGetData)
                    Dispatcher.Invoke(new Action(SetConverter));
                return;
            }

            // When another instrument claims exclusive use (any sender other than this window, or
            // none), this window turns its own on/off button off and runs the same shutdown as a
            // manual switch-off.
            if (message == Types.Message.Command && command == Types.Message_Command.Exclusive)
            {
                if (oParam1 == null || oParam1 != this)
                {
                    if (btnOnOffGenerator.IsChecked != null)
                        if (btnOnOffGenerator.IsChecked.Value)
                        {
                            btnOnOffGenerator.IsChecked = false;
                            btnOnOffSelectVOff(null, null);
                        }
                }
            }
            #endregion

            #region сигналы на опрос запись

            // Asks the device whether ADC1 has a third range, shows the matching button skin and,
            // if the device lacks it while range 3 is applied, falls back to range 2 and reapplies
            // it.
            if (message == Types.Message.StatusMessage && command == Types.Commands.ClientWriteGetBuffer)
            {
                bool ADC1_3Predel = false;
                if (drv != null)
                {
                    proc_func_const.RetomInformation RI = ((CDrvRetom)drv).GetRI();
                    RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                    if (_RetomHF64_Parameters_ != null)
                    {
                        ADC1_3Predel = _RetomHF64_Parameters_.ChecADC1_3Predel(RI);
                    }
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    iSkin = ADC1_3Predel ? 1 : 0;

                    if (ADC1_3Predel == false)
                        if (iPredelU_real == 3)
                        {
                            iPredelU = iPredelU_real = 2;
                            SetPredel();
                        }
                }));
            }

            #endregion


            if (message == Types.Message.ClientMessage)
            {
                // Type codes are taken up front; the SetR and SetPredelOld branches check the
                // first one before unboxing oParam1 as a byte.
                TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
                TypeCode typeCode2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
                TypeCode typeCode3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

                // A visible window that is not running returns at once when a test_ADС message
                // carries a parameter.
                if (command == Types.Test.test_ADС)
                {
                    if (IsVisible && oParam1 != null)
                    {
                        if (!boStart)
                            return;
                    }
                }

                // After a timeout, blocks are ignored until the next StartReceiveData clears
                // boNextErr.
                if (command == Types.Commands.TimeoutGetData)
                {
                    if (IsVisible)
                    {
                        boNextErr = true;

                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, $"Timeout получения данных {DateTime.Now}", null);
                        }));
                    }
                }

                // Marks the start of a transfer: clears boNextErr and boCircleReady, notifies the
                // group with CirclePribor and restarts the dTime clock, so no new request goes out
                // while this one is pending.
                if (command == Types.Command_Command.StartReceiveData)
                {
                    if (!boStart || !boStart_StopCircle)
                        return;

                    if (IsVisible)
                    {
                        boNextErr = false;

                        boCircleReady = false;
                        SendMsg(Types.Message.Command, Types.Message_Command.CirclePribor, null);
                        startTime = DateTime.Now;
                    }
                }

                // Handles a finished block only when visible, running, in cyclic mode, not
                // stopping and after a StartReceiveData; oParam1 must be an object-typed payload,
                // which is then cast to double[].
                if (command == Types.Command_Command.endRetornData)
                {
                    if (IsVisible && !boNextErr && boStart && boStart_StopCircle && oParam1 != null
                        && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object && boStopCalcFFT == false)
                    {
                        double[] Arr = (double[])oParam1;
                        startTime = DateTime.Now;

                        // The copy runs synchronously on the UI dispatcher, calling DoEvents about
                        // every 0.1 s so the window stays responsive on blocks of a million
                        // samples.
                        Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, $"Получили от драйвера ретома ВЧ/64 100% данных начинаем обработку {DateTime.Now}", null);

                                DateTime XXX = DateTime.Now;

                                boZeroArr = true;
                                try
                                {
                                    long i = Arr.Length;

                                    for (int j = 0; j < i; j++)
                                    {
                                        if (boStopCalcFFT)
                                            break;

                                        TimeSpan runTime = DateTime.Now - XXX;
                                        if (runTime.TotalSeconds > 0.1)
                                        {
                                            XXX = DateTime.Now;
                                            proc_func_const.proc.DoEvents(true);
                                        }

                                        double zz = Arr[j];

                                        // The copy stops at the first sample with magnitude above
                                        // 5000. Later positions keep the zeros of the fresh
                                        // buffer.
                                        if (Math.Abs(zz) > 5000)
                                            break;

                                        // If no buffer was prepared, one of _iCountPoints_ length
                                        // is created, and it grows one slot at a time when the
                                        // block is longer.
                                        if (arr2 == null)
                                        {
                                            boZeroArr = true;
                                            arr2 = new double[_iCountPoints_];
                                            boZeroArr = true;
                                        }

                                        if (arr2.Length <= j)
                                            Array.Resize(ref arr2, j + 1);
                                        if (arr2.Length <= j)
                                            break;
                                        arr2[j] = zz;


                                    }
                                }
                                catch (Exception)
                                {
                                    // This return leaves only the dispatcher action, so boZeroArr
                                    // stays true and the checks that follow skip the block.
                                    return;
                                }

                                // If the first five samples all have magnitude below 0.001, the
                                // block is treated as empty and boZeroArr stays true.
                                if (arr2.Length > 4 && Math.Abs(arr2[0]) < 0.001 && Math.Abs(arr2[1]) < 0.001 && Math.Abs(arr2[2]) < 0.001 && Math.Abs(arr2[3]) < 0.001 && Math.Abs(arr2[4]) < 0.001)
                                    return;

                                boZeroArr = false;
                            }
                         ));

                        proc_func_const.proc.DoEvents(true);

                        if (boStopCalcFFT == false)
                        {
                            startTime = DateTime.Now;

                            // Snapshot for the RMS and FFT steps. A later request can then replace
                            // arr2 without disturbing the calculation.
                            arr2_ = new double[arr2.Length];
                            Array.Copy(arr2, arr2_, arr2_.Length);

                            if (boZeroArr || arr2_.Length > 4 && Math.Abs(arr2_[0]) < 0.001 && Math.Abs(arr2_[1]) < 0.001 && Math.Abs(arr2_[2]) < 0.001 && Math.Abs(arr2_[3]) < 0.001 && Math.Abs(arr2_[4]) < 0.001)
                                return;

                            startTime = DateTime.Now;

                            if (boStopCalcFFT == false)
                            {
                                #region рассчитываем RMS входного сигнала

                                string st4 = $"СелектV Расчёт RMS входного сигнала {DateTime.Now}";
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st4, null);
                                }));

                                startTime = DateTime.Now;

                                // Sum of squares over the snapshot, then square root of the mean.
                                // For example, samples {1, −1, 1, −1} give 4/4 → RMS 1. The loop
                                // also calls DoEvents every 0.1 s and honours boStopCalcFFT.
                                double RMS_b = 0;
                                DateTime XXx = DateTime.Now;
                                foreach (double zz in arr2_)
                                {
                                    TimeSpan runTime = DateTime.Now - XXx;
                                    if (runTime.TotalSeconds > 0.1)
                                    {
                                        XXx = DateTime.Now;
                                        proc_func_const.proc.DoEvents(true);
                                    }

                                    if (boStopCalcFFT)
                                        break;

                                    RMS_b = RMS_b + zz * zz;
                                }

                                startTime = DateTime.Now;

                                // RMS_masked clears the low eight bits of the truncated sum of
                                // squares before the same mean and root; it appears only in the
                                // status text next to the true RMS.
                                double RMS_masked = (long)RMS_b & 0xFFFF_FFFF_FF00;
                                RMS_masked = Math.Sqrt(RMS_masked / arr2_.Length);
                                RMS_b = Math.Sqrt(RMS_b / arr2_.Length);

                                string st6 = $"СелектV входной сигнал RMS = {RMS_b}-{RMS_masked} N {arr2_.Length}. {DateTime.Now}";

                                bool boChangePredel = false;

                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st6, null);

                                    dRMS_широк = RMS_b;

                                    // Power in milliwatts into 75 Ω, clamped at −100. For example,
                                    // 0.7746 V gives 0.6 × 1000 / 75 = 8 mW, which is 9.03 dBm.
                                    dBm0_широк = 10d * Math.Log10(proc_func_const.proc.CheckZero(RMS_b * RMS_b, 1e-12) * 1000 / 75);
                                    if (dBm0_широк < -100)
                                        dBm0_широк = -100;

                                    // Level relative to 0.7745966692414834 V, clamped at −100. For
                                    // example, 0.7746 V gives 0 dBn and 1 V gives about +2.22 dBn.
                                    dBn_широк = 20d * Math.Log10(proc_func_const.proc.CheckZero(RMS_b, 1e-12) / 0.7745966692414834);
                                    if (dBn_широк < -100)
                                        dBn_широк = -100;

                                    #region пределы
                                    // In auto mode CorrectParam.CalcPredelAuto may propose a new
                                    // real range from the wideband RMS. If it does, the range is
                                    // applied and broadcast through SetPredel.
                                    if (iPredelU == 0)
                                    {
                                        byte iP = iPredelU_real;
                                        if (boStart && CorrectParam.CalcPredelAuto(Types.Group.Selvol, RMS_b, ref iP, Types.Test.test_ADС_U, drv))
                                        {
                                            boChangePredel = true;
                                            SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, $"СелектV Меняем предел с {iPredelU_real} на {iP} ", null);

                                            iPredelU_real = iP;
                                            SetPredel();
                                        }
                                    }
                                    #endregion
                                }));

                                // After a range change the block is not evaluated. startTime is
                                // moved 9 s back, so with dTime of 10 s the next request comes
                                // about 1 s later.
                                if (boChangePredel)
                                {
                                    startTime = DateTime.Now.AddSeconds(-9);
                                    return;
                                }

                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (lbOver != null)
                                    {
                                        // Overload shows when the RMS exceeds 88 % of the Marker
                                        // maximum. For example, range 2 with a maximum of 125
                                        // gives 110, and range 1 gives 1.1. The status message is
                                        // sent only on the hidden-to-visible change.
                                        if (Math.Abs(RMS_b) > Marker.Maximum * 0.88)
                                        {
                                            if (lbOver.Visibility != Visibility.Visible)
                                            {
                                                lbOver.Visibility = Visibility.Visible;
                                                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, $"СелектV перегруз {RMS_b} > {Marker.Maximum * 0.88} ", null);
                                            }
                                        }
                                        else if (lbOver.Visibility != Visibility.Hidden)
                                            lbOver.Visibility = Visibility.Hidden;
                                    }

                                    // A new FFT thread is started for each accepted block. The
                                    // previous one is not joined here; only RequestStopThread
                                    // joins threads.
                                    ThreadCalcFFT = new Thread(DoCalcFFT);
                                    ThreadCalcFFT.Start();
                                }));

                                #endregion
                            }
                        }
                    }
                }

                // Load change from another window. Values above 3 become 0; value 3 is kept but
                // leaves all three load buttons unchecked.
                if (command == Types.Command_Command.SetR)
                {
                    if (typeCode1 == TypeCode.Byte && oParam1 != null)
                    {
                        byte bR = (byte)oParam1;
                        if (bR > 3)
                            bR = 0;

                        iCheckR = bR;

                        winSelV_ADC1.RB_R_0.IsChecked = bR == 0;
                        winSelV_ADC1.RB_R_75.IsChecked = bR == 1;
                        winSelV_ADC1.RB_R_600.IsChecked = bR == 2;
                    }
                }

                // Range change broadcast by another window (see SetPredel). oParam2 carries the
                // real range and defaults to the ordered one. A real range of 0 or above the
                // device maximum (2, or 3 with the extra range) is turned into auto with real
                // range 2.
                if (command == Types.Commands.SetPredelOld)
                {
                    if (typeCode1 == TypeCode.Byte && oParam1 != null)
                    {
                        byte bPredel = (byte)oParam1;
                        byte bPredelReal = oParam2 != null ? (byte)oParam2 : bPredel;

                        iPredelU_real = bPredelReal;

                        bool ADC1_3Predel = false;
                        if (drv != null)
                        {
                            proc_func_const.RetomInformation RI = ((CDrvRetom)drv).GetRI();
                            RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (_RetomHF64_Parameters_ != null)
                            {
                                ADC1_3Predel = _RetomHF64_Parameters_.ChecADC1_3Predel(RI);
                            }
                        }

                        int iMaxPredel = ADC1_3Predel ? 3 : 2;
                        if (bPredelReal > iMaxPredel || bPredelReal == 0)
                        {
                            bPredel = 0;
                            iPredelU_real = 2;
                        }

                        iPredelU = bPredel;

                        // Both button skins are synced. In the two-range skin, Hi also stands for
                        // range 3, because that skin has no Mid button.
                        winSelV_ADC1.TB_U_Auto.IsChecked = bPredel == 0;
                        winSelV_ADC1.TB_Lo.IsChecked = bPredel == 1;
                        winSelV_ADC1.TB_Hi.IsChecked = bPredel == 2;
                        winSelV_ADC1.TB_Mid.IsChecked = bPredel == 3;

                        winSelV_ADC1.TB_U_Auto1.IsChecked = bPredel == 0;
                        winSelV_ADC1.TB_Lo1.IsChecked = bPredel == 1;
                        winSelV_ADC1.TB_Hi1.IsChecked = bPredel == 2 || bPredel == 3;

                        SetTextForPredel(iPredelU_real);
                    }
                }

                // Returning here ends the handler in the same way as falling through, because
                // nothing follows in the client branch.
                if (command == Types.Commands.ClientGetBuffer)
                    return;
            }

        }

        #endregion

        #endregion

        #region выполнение

        private void onCheck(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Maps the unit toggles to 0 (volts), 1 (dBn) or 2 (dBm), defaulting to 0, rebuilds the
        /// converter and asks for the buffer again so the indicator redraws in the new unit.
        /// </summary>
        private void on_dB_U(object sender, RoutedEventArgs e)
        {
            iCheckVdB = winSelV_ADC1.t_V.IsChecked != null && winSelV_ADC1.t_V.IsChecked.Value ? (byte)0 : 
                (winSelV_ADC1.t_dBn.IsChecked != null && winSelV_ADC1.t_dBn.IsChecked.Value ? (byte)1 : 
                (winSelV_ADC1.t_dBm.IsChecked != null && winSelV_ADC1.t_dBm.IsChecked.Value ? (byte)2 : (byte)0))
                ;
            SetConverter();

            SendMsg(Types.Message.ClientMessage, Types.Commands.ClientGetBuffer, 0.0);
        }



        /// <summary>
        /// Enforces the load and range coupling: under 600 Ω the Hi and auto buttons are disabled,
        /// and the 600 Ω button is enabled only when the applied range is not 2 and the mode is not
        /// auto.
        /// </summary>
        private void Checking()
        {
            winSelV_ADC1.TB_Hi.IsEnabled = iCheckR != 2;
            winSelV_ADC1.TB_U_Auto.IsEnabled = iCheckR != 2;

            winSelV_ADC1.RB_R_600.IsEnabled = iPredelU_real != 2 && iPredelU != 0;
        }

        /// <summary>
        /// Applies the current range: updates enabling and scale, optionally broadcasts
        /// SetPredelOld so other windows follow (bo true suppresses it), then sends range, sample
        /// code 48 and filter 180 for range 1 or 20 otherwise.
        /// </summary>
        private void SetPredel(bool bo = false)
        {
            Checking();

            SetTextForPredel(iPredelU_real);

            if (!bo)
                SendMsg(Types.Message.ClientMessage, Types.Commands.SetPredelOld, iPredelU, iPredelU_real, this);
            SendMsg(Types.Message.Command, Types.Command_Command.SetPredel, iPredelU_real);
            SendMsg(Types.Message.Command, Types.Command_Command.SetFreqSample, (uint)48);
            SendMsg(Types.Message.Command, Types.Command_Command.SetFilter, (uint)(iPredelU_real == 1 ? 180 : 20));
        }

        /// <summary>
        /// Picks a compensation mode from the pressed toggle, or uses none when sender is null, as
        /// onRin calls it. Compensation is then forced off if every toggle is off, if the load is
        /// 600 Ω, or if the driver, its parameters or generator 1's on state are unavailable or
        /// off. The toggles are finally rewritten from iCk.
        /// </summary>
        private void onKompencacia(object sender, RoutedEventArgs e)
        {
            if (sender != null)
                switch (((ToggleButton)sender).Name)
                {
                    case "TB_отключено":
                        if (!winSelV_ADC1.TB_отключено.IsChecked.Value)
                            winSelV_ADC1.TB_отключено.IsChecked = true;
                        iCk = (int)proc_func_const.proc.Connect.bKV75_Off;
                        break;
                    case "TB_КВ75_01":
                        if (!winSelV_ADC1.TB_КВ75_01.IsChecked.Value)
                            winSelV_ADC1.TB_КВ75_01.IsChecked = true;
                        iCk = (int)proc_func_const.proc.Connect.bKV75_01;
                        break;
                    case "TB_КВ75_01_КВ75_03":
                        if (!winSelV_ADC1.TB_КВ75_01_КВ75_03.IsChecked.Value)
                            winSelV_ADC1.TB_КВ75_01_КВ75_03.IsChecked = true;
                        iCk = (int)proc_func_const.proc.Connect.bKV75_01_KV75_03;
                        break;
                    case "TB_КВ75_03_КВ75_03":
                        if (!winSelV_ADC1.TB_КВ75_03_КВ75_03.IsChecked.Value)
                            winSelV_ADC1.TB_КВ75_03_КВ75_03.IsChecked = true;
                        iCk = (int)proc_func_const.proc.Connect.bKV75_03_KV75_03;
                        break;
                    default:
                        iCk = 0;
                        break;
                }

            // If the user has released every compensation toggle, the off option is re-checked so
            // exactly one mode stays selected.
            if (winSelV_ADC1.TB_отключено.IsChecked != null && (!winSelV_ADC1.TB_отключено.IsChecked.Value && winSelV_ADC1.TB_КВ75_01.IsChecked != null &&
                !winSelV_ADC1.TB_КВ75_01.IsChecked.Value && winSelV_ADC1.TB_КВ75_01_КВ75_03.IsChecked != null && !winSelV_ADC1.TB_КВ75_01_КВ75_03.IsChecked.Value
                && winSelV_ADC1.TB_КВ75_03_КВ75_03.IsChecked != null && !winSelV_ADC1.TB_КВ75_03_КВ75_03.IsChecked.Value))
            {
                iCk = 0;
                winSelV_ADC1.TB_отключено.IsChecked = true;
            }

            if (iCheckR == 2)
            {
                iCk = 0;
                winSelV_ADC1.TB_отключено.IsChecked = true;
            }
            else
            {
                if (drv != null)
                {
                    RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                    if (_RetomHF64_Parameters_ != null)
                    {
                        if (!_RetomHF64_Parameters_.Gen1.ParamGen.bOn.Value)
                        {
                            iCk = 0;
                            winSelV_ADC1.TB_отключено.IsChecked = true;
                        }
                    }
                    else
                    {
                        iCk = 0;
                        winSelV_ADC1.TB_отключено.IsChecked = true;
                    }
                }
                else
                {
                    iCk = 0;
                    winSelV_ADC1.TB_отключено.IsChecked = true;
                }
            }
            // The final toggle state is derived only from iCk, so any forcing above is reflected
            // in the buttons.
            winSelV_ADC1.TB_отключено.IsChecked = iCk == (int)proc_func_const.proc.Connect.bKV75_Off;

            winSelV_ADC1.TB_КВ75_01.IsChecked = iCk == (int)proc_func_const.proc.Connect.bKV75_01;

            winSelV_ADC1.TB_КВ75_01_КВ75_03.IsChecked =
                iCk == (int)proc_func_const.proc.Connect.bKV75_01_KV75_03;

            winSelV_ADC1.TB_КВ75_03_КВ75_03.IsChecked = iCk == (int)proc_func_const.proc.Connect.bKV75_03_KV75_03;
        }

        /// <summary>
        /// Turns a range button press into iPredelU (0 auto, 1 Lo, 2 Hi, 3 Mid) and iPredelU_real.
        /// Auto starts from real range 2. Choosing Hi while the load is 600 Ω switches the load
        /// back to 0 and broadcasts it, because Hi is not allowed with 600 Ω.
        /// </summary>
        private void onPredel(object sender, RoutedEventArgs e)
        {
            string er = ((ToggleButton)sender).Name;
            switch (iSkin)
            {
                case 0:
                    {
                        switch (er)
                        {
                            case "TB_U_Auto1":
                                if (!winSelV_ADC1.TB_U_Auto1.IsChecked.Value)
                                    winSelV_ADC1.TB_U_Auto1.IsChecked = true;
                                iPredelU = 0;
                                iPredelU_real = 2;

                                winSelV_ADC1.TB_Lo1.IsChecked = false;
                                winSelV_ADC1.TB_Hi1.IsChecked = false;

                                break;
                            case "TB_Lo1":
                                if (!winSelV_ADC1.TB_Lo1.IsChecked.Value)
                                    winSelV_ADC1.TB_Lo1.IsChecked = true;
                                iPredelU_real = iPredelU = 1;

                                winSelV_ADC1.TB_U_Auto1.IsChecked = false;
                                winSelV_ADC1.TB_Hi1.IsChecked = false;
                                break;
                            case "TB_Hi1":
                                if (!winSelV_ADC1.TB_Hi1.IsChecked.Value)
                                    winSelV_ADC1.TB_Hi1.IsChecked = true;
                                iPredelU_real = iPredelU = 2;

                                winSelV_ADC1.TB_U_Auto1.IsChecked = false;
                                winSelV_ADC1.TB_Lo1.IsChecked = false;

                                if (iCheckR == 2)
                                {
                                    iCheckR = 0;
                                    SendMsg(Types.Message.ClientMessage, Types.Command_Command.SetR, iCheckR);
                                }
                                break;
                        }
                        // If the press left every button unchecked, the mode falls back to auto
                        // with real range 2 and the Hi button is shown checked.
                        if (winSelV_ADC1.TB_U_Auto1.IsChecked.Value == false)
                            if (winSelV_ADC1.TB_Lo1.IsChecked.Value == false)
                                if (winSelV_ADC1.TB_Hi1.IsChecked.Value == false)
                                {
                                    iPredelU = 0;
                                    iPredelU_real = 2;

                                    if (iCheckR == 2)
                                    {
                                        iCheckR = 0;
                                        SendMsg(Types.Message.ClientMessage, Types.Command_Command.SetR, iCheckR);
                                    }

                                    winSelV_ADC1.TB_Hi1.IsChecked = true;
                                }
                            
                        break;
                    }
                // Four-button skin, used when the device has the third range; Mid maps to range 3.
                case 1:
                    {
                        switch (er)
                        {
                            case "TB_U_Auto":
                                if (!winSelV_ADC1.TB_U_Auto.IsChecked.Value)
                                    winSelV_ADC1.TB_U_Auto.IsChecked = true;
                                iPredelU = 0;
                                iPredelU_real = 2;

                                winSelV_ADC1.TB_Lo.IsChecked = false;
                                winSelV_ADC1.TB_Mid.IsChecked = false;
                                winSelV_ADC1.TB_Hi.IsChecked = false;
                                break;
                            case "TB_Lo":
                                if (!winSelV_ADC1.TB_Lo.IsChecked.Value)
                                    winSelV_ADC1.TB_Lo.IsChecked = true;
                                iPredelU_real = iPredelU = 1;

                                winSelV_ADC1.TB_U_Auto.IsChecked = false;
                                winSelV_ADC1.TB_Mid.IsChecked = false;
                                winSelV_ADC1.TB_Hi.IsChecked = false;

                                break;
                            case "TB_Mid":
                                if (!winSelV_ADC1.TB_Mid.IsChecked.Value)
                                    winSelV_ADC1.TB_Mid.IsChecked = true;
                                iPredelU_real = iPredelU = 3;

                                winSelV_ADC1.TB_U_Auto.IsChecked = false;
                                winSelV_ADC1.TB_Lo.IsChecked = false;
                                winSelV_ADC1.TB_Hi.IsChecked = false;
                                break;
                            case "TB_Hi":
                                if (!winSelV_ADC1.TB_Hi.IsChecked.Value)
                                    winSelV_ADC1.TB_Hi.IsChecked = true;
                                iPredelU_real = iPredelU = 2;

                                winSelV_ADC1.TB_U_Auto.IsChecked = false;
                                winSelV_ADC1.TB_Mid.IsChecked = false;
                                winSelV_ADC1.TB_Lo.IsChecked = false;

                                if (iCheckR == 2)
                                {
                                    iCheckR = 0;
                                    SendMsg(Types.Message.ClientMessage, Types.Command_Command.SetR, iCheckR);
                                }
                                break;
                        }
                        if (winSelV_ADC1.TB_U_Auto.IsChecked.Value == false)
                            if (winSelV_ADC1.TB_Lo.IsChecked.Value == false)
                                if (winSelV_ADC1.TB_Mid.IsChecked.Value == false)
                                    if (winSelV_ADC1.TB_Hi.IsChecked.Value == false)
                                    {
                                        iPredelU = 0;
                                        iPredelU_real = 2;

                                        if (iCheckR == 2)
                                        {
                                            iCheckR = 0;
                                            SendMsg(Types.Message.ClientMessage, Types.Command_Command.SetR, iCheckR);
                                        }

                                        winSelV_ADC1.TB_Hi.IsChecked = true;
                                    }
                        break;
                        }
            }

            // Applied and broadcast on every press, including a press that only re-checks the
            // current button.
            SetPredel();
        }


        /// <summary>
        /// Sets the measuring band and the FFT length that matches it. A narrower band gets more
        /// points, so the bin width stays small enough to resolve it (see the index mapping further
        /// down).
        /// </summary>
        private void onPolosa(object sender, RoutedEventArgs e)
        {
            switch (((ToggleButton)sender).Name)
            {
                case "TB_25":
                    if (winSelV_ADC1.TB_25.IsChecked != null && !winSelV_ADC1.TB_25.IsChecked.Value)
                        winSelV_ADC1.TB_25.IsChecked = true;
                    iPolosa = 1;
                    dPolosa = 25;

                    winSelV_ADC1.TB_400.IsChecked = false;
                    winSelV_ADC1.TB_1740.IsChecked = false;
                    winSelV_ADC1.TB_3100.IsChecked = false;
                    winSelV_ADC1.TB_Hand.IsChecked = false;
                    break;
                case "TB_400":
                    if (winSelV_ADC1.TB_400.IsChecked != null && !winSelV_ADC1.TB_400.IsChecked.Value)
                        winSelV_ADC1.TB_400.IsChecked = true;
                    iPolosa = 2;
                    dPolosa = 400;

                    winSelV_ADC1.TB_25.IsChecked = false;
                    winSelV_ADC1.TB_1740.IsChecked = false;
                    winSelV_ADC1.TB_3100.IsChecked = false;
                    winSelV_ADC1.TB_Hand.IsChecked = false;
                    break;
                case "TB_1740":
                    if (winSelV_ADC1.TB_1740.IsChecked != null && !winSelV_ADC1.TB_1740.IsChecked.Value)
                        winSelV_ADC1.TB_1740.IsChecked = true;
                    iPolosa = 3;
                    dPolosa = 1740;

                    winSelV_ADC1.TB_25.IsChecked = false;
                    winSelV_ADC1.TB_400.IsChecked = false;
                    winSelV_ADC1.TB_3100.IsChecked = false;
                    winSelV_ADC1.TB_Hand.IsChecked = false;

                    break;
                case "TB_3100":
                    if (winSelV_ADC1.TB_3100.IsChecked != null && !winSelV_ADC1.TB_3100.IsChecked.Value)
                        winSelV_ADC1.TB_3100.IsChecked = true;
                    iPolosa = 4;
                    dPolosa = 3100;

                    winSelV_ADC1.TB_25.IsChecked = false;
                    winSelV_ADC1.TB_400.IsChecked = false;
                    winSelV_ADC1.TB_1740.IsChecked = false;
                    winSelV_ADC1.TB_Hand.IsChecked = false;

                    break;
                // Manual band: takes the typed bandwidth clamped to the ADC1 limits. The size
                // falls back to combo index 4, which is 2^14 points in a 32,768-sample buffer.
                case "TB_Hand":
                    if (winSelV_ADC1.TB_Hand.IsChecked != null && !winSelV_ADC1.TB_Hand.IsChecked.Value)
                        winSelV_ADC1.TB_Hand.IsChecked = true;
                    iPolosa = 0;
                    dPolosa = dPolosa_;

                    dPolosa = CheckMaxMin(dPolosa, proc_func_const.Constants.MIN_FREQ_ADC1, proc_func_const.Constants.MAX_FREQ_ADC1, hfCircleGauge_F);

                    winSelV_ADC1.TB_25.IsChecked = false;
                    winSelV_ADC1.TB_400.IsChecked = false;
                    winSelV_ADC1.TB_1740.IsChecked = false;
                    winSelV_ADC1.TB_3100.IsChecked = false;

                    // onFreqSampl rebuilds the list and resets iDegree2_ to 0, so the point count
                    // set just above is only provisional until onDegree2 runs on index 4.
                    iFreqSampl = 2;
                    iDegree2_ = 4;
                    CalcFreqSmpl();

                    iCountDiv = 20;
                    iCountPoints = ((uint)(1 << 15));
                    sample_rate = 2500;
                    _iCountPoints_ = 2 * iCountPoints;

                    onFreqSampl(cbFreqSampl, null);
                    if (cbDegree2 != null)
                    {
                        cbDegree2.SelectedIndex = 4;
                        onDegree2(cbDegree2, null);
                    }
                    break;
            }

            // If every band button is off, the 3100 Hz preset is restored and checked.
            if (winSelV_ADC1.TB_25.IsChecked.Value == false)
                if (winSelV_ADC1.TB_400.IsChecked.Value == false)
                    if (winSelV_ADC1.TB_1740.IsChecked.Value == false)
                        if (winSelV_ADC1.TB_3100.IsChecked.Value == false)
                            if (winSelV_ADC1.TB_Hand.IsChecked.Value == false)
                            {
                                iPolosa = 4;
                                dPolosa = 3100;

                                winSelV_ADC1.TB_25.IsChecked = false;
                                winSelV_ADC1.TB_400.IsChecked = false;
                                winSelV_ADC1.TB_1740.IsChecked = false;
                                winSelV_ADC1.TB_3100.IsChecked = true;
                                winSelV_ADC1.TB_Hand.IsChecked = false;
                            }

            // For a preset band the point count is chosen by combo index: 25 Hz→9 (2^19), 400 Hz→7
            // (2^17), 1740 Hz→5 (2^15), 3100 Hz→4 (2^14). At 2500 kHz this gives about 10 bins of
            // 2.38 Hz in 25 Hz and about 40 bins of 76.3 Hz in 3100 Hz.
            if (winSelV_ADC1.TB_Hand.IsChecked.Value == false)
            {
                iFreqSampl = 2;
                iDegree2_ = 9;
                CalcFreqSmpl();

                iCountDiv = 20;
                iCountPoints = ((uint)(1 << 19));
                sample_rate = 2500;
                _iCountPoints_ = 2 * iCountPoints;

                onFreqSampl(cbFreqSampl, null);
                if (cbDegree2 != null)
                {


                    cbDegree2.SelectedIndex = 9;

                    if (winSelV_ADC1.TB_25.IsChecked.Value)
                        cbDegree2.SelectedIndex = 9;
                    if (winSelV_ADC1.TB_400.IsChecked.Value)
                        cbDegree2.SelectedIndex = 7;
                    if (winSelV_ADC1.TB_1740.IsChecked.Value)
                        cbDegree2.SelectedIndex = 5;
                    if (winSelV_ADC1.TB_3100.IsChecked.Value)
                        cbDegree2.SelectedIndex = 4;

                    onDegree2(cbDegree2, null);

                }
                // While running, the new size needs a full re-setup: a new transfer length, the
                // same command sequence as switch-on, and a fresh buffer.
                if (boStart)
                {
                    SendMsg(Types.Message.Command, Types.Command_Command.SwitchFromAllAdcGetData2, (uint)(2 * _iCountPoints_));

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Селективный вольтметр АЦП 1 СТАРТ накопления");
                    }));

                    CalcFreqSmpl();
                    SendMsg(Types.Message.Command, Types.Command_Command.SetT, (byte)iCountDiv);
                    SendMsg(Types.Message.Command, Types.Command_Command.SetPredel, iPredelU);
                    SendMsg(Types.Message.Command, Types.Command_Command.SetFreqSample, (uint)48);
                    SendMsg(Types.Message.Command, Types.Command_Command.SetR, iCheckR);
                    SendMsg(Types.Message.Command, Types.Command_Command.ScanForMode, null);
                    SendMsg(Types.Message.Command, Types.Command_Command.SetFilter, (uint)(100));
                    SendMsg(Types.Message.Command, Types.Command_Command.SetInputActiv);

                    boZeroArr = true;
                    arr2 = new double[_iCountPoints_];
                    boZeroArr = true;
                }
            }
        }


        #region селект входной разъём выбор нагрузки

        /// <summary>
        /// /нагрузка выбор
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onRin(object sender, RoutedEventArgs e)
        {
            // Reads the load from the radio buttons. Choosing 600 Ω moves Hi or auto to range 1,
            // because those are disabled under 600 Ω, and then updates enabling, compensation and
            // the converter suffix.
            iCheckR = 0;

            if (winSelV_ADC1.RB_R_0.IsChecked != null && winSelV_ADC1.RB_R_0.IsChecked.Value){iCheckR = 0;}
            if (winSelV_ADC1.RB_R_75.IsChecked != null && winSelV_ADC1.RB_R_75.IsChecked.Value){iCheckR = 1;}

            if (winSelV_ADC1.RB_R_600.IsChecked != null && winSelV_ADC1.RB_R_600.IsChecked.Value)
            {
                iCheckR = 2;
                if ((iPredelU == 2) || (iPredelU == 0))
                {
                    iPredelU = 1;
                }
                iPredelU_real = iPredelU;
            }

            Checking();

            onKompencacia(null, null);


            // The buffer request makes the display refresh; SetR tells other windows about the new
            // load.
            SendMsg(Types.Message.ClientMessage, Types.Commands.ClientGetBuffer, 0.0);
            SendMsg(Types.Message.ClientMessage, Types.Command_Command.SetR, iCheckR);

            SetConverter();
        }

        #endregion

        #region селект входной разъём выбор отображаемой информации

        /// <summary>
        /// /Информация 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onInfoU(object sender, RoutedEventArgs e)
        {
            // The last checked toggle wins, so peak beats average, which beats RMS.
            iCheckInfo = 0;
            if (winSelV_ADC1.TB_U_RMS.IsChecked != null && winSelV_ADC1.TB_U_RMS.IsChecked.Value) iCheckInfo = 0;
            if (winSelV_ADC1.TB_U_Average.IsChecked != null && winSelV_ADC1.TB_U_Average.IsChecked.Value) iCheckInfo = 1;
            if (winSelV_ADC1.TB_U_Peak.IsChecked != null && winSelV_ADC1.TB_U_Peak.IsChecked.Value) iCheckInfo = 2;

            SendMsg(Types.Message.Command, Types.Command_Command.SetInfo, iCheckInfo);
        }

        #endregion

        #region кнопка ПУСК

        /// <summary>
        /// Однократный запуск опроса
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onClickGetData_U(object sender, RoutedEventArgs e)
        {
            // One-off request outside the cyclic loop: a receive command followed by a forced
            // transfer.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Изм SelV запрос на данные");
            }));

            SendMsg(Types.Message.Command, Types.Command_Command.ReceiveDataCommand, null);
            SendMsg(Types.Message.Command, Types.Command_Command.ForceData);
        }

        #region тестовая посылка
        //отправка посылки
        private void onClickGetData_Send(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Изм SelV Готовим тестовую посылку");
            }));

            // Queues 10,000 test packets of 503 bytes: byte 8, the ns_ex_fr_tr code and the low
            // byte of the packet number, then 250 pairs of the packet number's low and high bytes.
            // A final packet marked ns_ex_fr_tr2 carries the count.
            int i_count = 10000;
            int data_len = 500;
            for (int i0 = 0; i0 < i_count; i0++)
            {
                byte[] data1 = new byte[data_len + 3];
                data1[0] = (byte)(8);
                data1[1] = (byte)(Types.Command_Command.ns_ex_fr_tr);
                data1[2] = (byte)(i0 & 255);

                for (int i = 0; i < data_len; i++)
                {
                    data1[i + 3] = (byte)(proc_func_const.proc.LoByte((short)(i0)) & 255);
                    // The index advances twice per pass so each pair is written low then high.
                    // data_len is even, so the high byte never runs past the array.
                    ++i;
                    data1[i + 3] = (byte)(proc_func_const.proc.HiByte((short)(i0)) & 255);
                }
                SendMsg(Types.Message.Command, Types.Command_Command.BuferforSend, data1);
            }

            {
                byte[] data1 = new byte[data_len + 3];
                data1[0] = (byte)(8);
                data1[1] = (byte)(Types.Command_Command.ns_ex_fr_tr2);
                data1[2] = (byte)(i_count & 255);

                for (int i = 0; i < data_len; i++)
                {
                    data1[i + 3] = (byte)(proc_func_const.proc.LoByte((short)(i_count)) & 255);
                    ++i;
                    data1[i + 3] = (byte)(proc_func_const.proc.HiByte((short)(i_count)) & 255);
                }

                SendMsg(Types.Message.Command, Types.Command_Command.BuferforSend, data1);
            }

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Изм SelV Готова тестовая посылка");
            }));
        }

        #endregion




        /// <summary>
        /// Switch-on, ignored while the window is hidden. It locks the step, sampling and load
        /// controls, optionally runs zero calibration, sends the acquisition setup and starts
        /// cyclic polling through AutoShot.
        /// </summary>
        private void btnOnOffSelectVOn(object sender, RoutedEventArgs e)
        {
            if (IsVisible == false)
                return;

            if (lbOver != null) if (lbOver.Visibility != Visibility.Hidden) lbOver.Visibility = Visibility.Hidden;
            boStart = true;

            spStep.IsEnabled = spFreqDiskr.IsEnabled = !boStart;

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Изм SelV вкл");
            }));

            gb_Rin_ADC1_Us.IsEnabled = false;

            btnGetData.IsEnabled = true;

            // Keeps the buffer between 1024 and 16,777,216 samples; the transfer requested below
            // is twice that.
            _iCountPoints_ = (_iCountPoints_ <= 2 * 512) ? 2 * 512 : _iCountPoints_ > 2 * 2048 * 4096 ? 2 * 2048 * 4096 : _iCountPoints_; //ограничения

            // The calibration question defaults to No and uses the 10000 value passed to
            // MessageBoxEx.Show, so an unattended start skips calibration.
            if (mediator.boMakeZero && proc_func_const.MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
            {
                SendMsg(Types.Message.Command, Types.Command_Command.KalibrovkaPoNul);
                proc_func_const.MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, 10000, true);
            }

            SendMsg(Types.Message.Command, Types.Command_Command.SwitchFromAllAdcGetData2, (uint)(2 * _iCountPoints_));
            
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Селективный вольтметр АЦП 1 СТАРТ накопления");
            }));

            CalcFreqSmpl();
            SendMsg(Types.Message.Command, Types.Command_Command.SetT, (byte)iCountDiv);
            SendMsg(Types.Message.Command, Types.Command_Command.SetPredel, iPredelU);
            SendMsg(Types.Message.Command, Types.Command_Command.SetFreqSample, (uint)48);
            SendMsg(Types.Message.Command, Types.Command_Command.SetR, iCheckR);
            SendMsg(Types.Message.Command, Types.Command_Command.ScanForMode, null);
            SendMsg(Types.Message.Command, Types.Command_Command.SetFilter, (uint)(100));
            SendMsg(Types.Message.Command, Types.Command_Command.SetInputActiv);

            AutoShot(sender, null);

        }

        /// <summary>
        /// Toggles cyclic mode. Starting creates the polling thread, waits up to 5 s for it to
        /// become alive, prepares the buffer and sends the first circle_time request. Stopping
        /// clears the flags and stops the threads. Each call flips the state, so calls must
        /// alternate with switch-on and switch-off.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            boStart_StopCircle = !boStart_StopCircle;

            if (boStart_StopCircle)
            {
                GetDataTimeNumber();
                boShot = false;
                GetDataTimeNumber();

                boStopCircleOscil = false;
                boStopCalcFFT = false;

                ThreadCircleOscil = new Thread(DoCircleOscil);
                ThreadCircleOscil.Start();

                double second = 5d;
                DateTime dateTime = DateTime.Now;
                // Busy wait without sleeping; it gives up with a warning after 5 s.
                while (ThreadCircleOscil.IsAlive == false)
                {
                    if ((DateTime.Now - dateTime).TotalMilliseconds / 1000d > second)
                    {
                        MessageBox.Show($"Поток циклического опроса не запустился в течении  {second} сек." +
                                        "\nРаботоспособность программы не гарантируется", "Внимание !!!",
                            MessageBoxButton.OK,
                            MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCircleOscil.IsAlive == true)
                {
                    boZeroArr = true;
                    arr2 = new double[_iCountPoints_];
                    boZeroArr = true;

                    boStartCircleOscil = true;
                    boCircleReady = false;

                    Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        SendMsg(Types.Message.Command, Types.Command_Command.circle_time, uiTimeWait);
                    }));

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Селективный вольтметр АЦП 1 циклич.опрос старт");
                    }));
                }
                else
                {
                    boStartCircleOscil = false;
                    boStopCircleOscil = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Селективный вольтметр АЦП 1 циклич.опрос не запустился");
                    }));
                    // If the thread never started, this call flips boStart_StopCircle back to
                    // false and runs the stop path.
                    AutoShot(null, null);
                }

            }
            else
            {
                boCircleReady = false;
                boStartCircleOscil = false;
                boStopCircleOscil = true;
                proc_func_const.proc.DoEvents(true);
                RequestStopThread();
            }
        }

        /// <summary>
        /// Switch-off requested from outside, for example the mediator; reports success in every
        /// case.
        /// </summary>
        public override bool btnOffPribor() //выключить прибор
        {
            btnOnOffSelectVOff(null, null);
            return true;
        }

        /// <summary>
        /// Switch-off: unlocks the controls, signals the polling loop to end, stops the cyclic mode
        /// through AutoShot if it was running, and releases the input with SetInputDisactiv.
        /// </summary>
        private void btnOnOffSelectVOff(object sender, RoutedEventArgs e)
        {
            if (lbOver != null) if (lbOver.Visibility != Visibility.Hidden) lbOver.Visibility = Visibility.Hidden;
            boStart = false;
            spStep.IsEnabled = spFreqDiskr.IsEnabled = !boStart;

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Изм SelV выкл");
            }));

            gb_Rin_ADC1_Us.IsEnabled = true;

            btnGetData.IsEnabled = false;

            boStopCircleOscil = true;
            proc_func_const.proc.DoEvents(true);
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, "Селективный вольтметр Селективный вольтметр АЦП 1 СТОП накопления и размыкаем вых реле");
            }));

            // Only when cyclic polling is active is AutoShot called, because a call while it is
            // off would start it instead.
            if (boStartCircleOscil == true)
            {
                AutoShot(null, null);
                RequestStopThread();
            }

            SendMsg(Types.Message.Command, Types.Command_Command.SetInputDisactiv, this);
        }

        #endregion

        #region корректировка АЧХ КВ75 кабелей

        //селект корректировать или нет АЧХ с КВ75 кабелей
        private void on_Correct_C_Cable(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the same blocking rules as onKompencacia (600 Ω load, missing driver or
        /// parameters, generator 1 off) without touching the toggles.
        /// </summary>
        private void cbСкабеля_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (iCheckR == 2)
            {
                iCk = 0;
                return;
            }

            if (drv != null)
            {
                RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (_RetomHF64_Parameters_ != null)
                {
                    if (!_RetomHF64_Parameters_.Gen1.ParamGen.bOn.Value)
                    {
                        iCk = 0;
                    }
                }
                else
                {
                    iCk = 0;
                    return;
                }
            }
            else
            {
                iCk = 0;
            }
        }

        #endregion

        #endregion

        #region WidgetPosLoss

        /// <summary>
        /// The window rectangle is stored in the WP_MULT_H_U application setting; SavePos writes it
        /// back only when all four coordinates are real numbers.
        /// </summary>
        public override Rect GetRect()
        {
            return RetomHF64_HAND.Properties.Settings.Default.WP_MULT_H_U;

        }

        public override void SavePos()
        {
            if (!Double.IsNaN(Left) && !Double.IsNaN(Top) && !Double.IsNaN(Width) && !Double.IsNaN(Height))
            {
                RetomHF64_HAND.Properties.Settings.Default.WP_MULT_H_U = GetPos();
            }
        }

        #endregion

        #endregion

        #region селективный вольтметр

        private void cbMKB_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void cbMKB_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void onLostFocusF(object sender, RoutedEventArgs e)
        {
            onChangeF1(sender, null);
        }

        /// <summary>
        /// Parses the frequency text: commas become the invariant decimal point, LeaveOnlyNumbers
        /// strips other characters and the result is multiplied by the factor ConvertFrom returns
        /// for the same text. Overflow or bad format returns the ADC1 minimum frequency.
        /// </summary>
        private double onChangeF(object sender, TextChangedEventArgs e)
        {
            TextBoxDigital but = (TextBoxDigital)sender;

            double dd = proc_func_const.Constants.MIN_FREQ_ADC1;
            try
            {
                if (but != null)
                {
                    string st = but.Text.Replace(",",
                        System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dd = Double.Parse(proc_func_const.proc.LeaveOnlyNumbers(st, false), CultureInfo.InvariantCulture);
                    dd *= proc_func_const.proc.ConvertFrom(st);
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }

            return dd;
        }

        /// <summary>
        /// Applies a typed frequency only after editing ends (the focused case returns), clamps it
        /// to the ADC1 limits, pushes it through the text binding both ways, moves the gauge and
        /// stores it in dataGen.dFreq1, which DoCalcFFT uses as the band centre.
        /// </summary>
        private void onChangeF1(object sender, TextChangedEventArgs e)
        {
            TextBoxDigital t1 = sender as TextBoxDigital;
            if (t1 != null)
                if (t1.IsFocused)
                    return;

            double dd = onChangeF(sender, e);


            dd = CheckMaxMin(dd, proc_func_const.Constants.MIN_FREQ_ADC1, proc_func_const.Constants.MAX_FREQ_ADC1, hfCircleGauge_F);


            object tb = TextBox.TextProperty;
            hfCircleGaugeOM hfCircle = null;
            BindingExpression bex = null;
            if (t1 != null)
            {
                bex = t1.GetBindingExpression((DependencyProperty)tb);
                if (bex != null)
                {
                    hfCircle = bex.DataItem as hfCircleGaugeOM;
                }
            }
            if (bex != null)
            {
                bex.UpdateSource();
                bex.UpdateTarget();
                if (hfCircle != null)
                {
                    hfCircle.SetAngle(dd);
                    hfCircle.dValue = dd;
                }
            }

            // dFreq1 is null before SetMinMax has run. The stored value changes only when it
            // differs by more than 1e-6.
            if (dataGen.dFreq1 != null) //это не первый запуск
                if (Math.Abs(dataGen.dFreq1.Value - dd) > 1e-6)
                {
                    if (hfCircle != null)
                    {
                        hfCircle.SetAngle(dd);
                        hfCircle.dValue = dd;
                    }

                    dataGen.dFreq1 = dd;
                }
        }

        /// <summary>
        /// Maps the sampling index to a rate and divider. The product is 50,000 for indices 0 to 4,
        /// 7 and 8, 49,000 for 5 and 48,000 for 6. Any other index, such as 255 from an empty
        /// selection, keeps 2500 with 20.
        /// </summary>
        private void CalcFreqSmpl()
        {
            iCountDiv = 20;
            sample_rate = 2500;
            switch (iFreqSampl)
            {
                case 0: sample_rate = 6250.0;
                    iCountDiv = 8;
                    break;
                case 1: sample_rate = 5000.0;
                    iCountDiv = 10;
                    break;
                case 2: sample_rate = 2500.0;
                    iCountDiv = 20;
                    break;
                case 3: sample_rate = 1000.0;
                    iCountDiv = 50;
                    break;
                case 4: sample_rate = 500.0;
                    iCountDiv = 100;
                    break;
                case 5: sample_rate = 7000.0;
                    iCountDiv = 7;
                    break;
                case 6: sample_rate = 8000.0;
                    iCountDiv = 6;
                    break;
                case 7: sample_rate = 10000.0;
                    iCountDiv = 5;
                    break;
                case 8: sample_rate = 12500.0;
                    iCountDiv = 4;
                    break;
            }
        }

        /// <summary>
        /// Recomputes the rate and refills cbDegree2 with twelve resolution values dHalf/2^k for k
        /// = 0 to 11. At 2500 kHz, dHalf = 2,500,000/2048 ≈ 1220.7 Hz and the last entry is about
        /// 0.596 Hz.
        /// </summary>
        private void onFreqSampl(object sender, SelectionChangedEventArgs e)
        {
            ComboBox grBut = (ComboBox)sender;
            if (grBut != null)
            {
                int i = grBut.SelectedIndex;
                // SelectedIndex −1 becomes 255 in this unchecked cast, which CalcFreqSmpl treats
                // as its default rate.
                iFreqSampl = (byte)i;
                CalcFreqSmpl();

                double dHalf = sample_rate * 1000 / 2048; // Гц
                if (cbDegree2 != null)
                {
                    cbDegree2.Items.Clear();
                    ComboBoxItem cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 2, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 4, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 8, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 16, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 32, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 64, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 128, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 256, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 512, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 1024, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    cb = new ComboBoxItem { Content = proc_func_const.proc.ConvertDoubleToStr(dHalf / 2048, string.Empty, "Гц") };
                    cbDegree2.Items.Add(cb);
                    // Clearing the items also clears the selection, so callers that want a size
                    // set SelectedIndex and call onDegree2 afterwards.
                    iDegree2_ = 0;
                }

                if (boStart)
                {
                    SendMsg(Types.Message.Command, Types.Command_Command.SetT, (byte)iCountDiv);
                    SendMsg(Types.Message.Command, Types.Command_Command.SetPredel, iPredelU);
                }
            }
        }

        /// <summary>
        /// Turns the resolution index into the point count 2^(index+10) and the buffer length,
        /// twice that. A negative index counts as 0, which gives 1024 points. Events from any other
        /// combo are ignored.
        /// </summary>
        private void onDegree2(object sender, SelectionChangedEventArgs e)
        {
            ComboBox grBut = (ComboBox)sender;
            if (grBut != null && grBut == cbDegree2)
            {
                int i2 = grBut.SelectedIndex;
                if (i2 < 0)
                    i2 = 0;
                iDegree2_ = (uint)i2;

                iCountPoints = ((uint)(1 << ((int)(iDegree2_ + 10))));

                Console.WriteLine("2 в степени {0} равно {1}", iDegree2_ + 10, iCountPoints);
                iCountPoints = (uint)proc_func_const.proc.Make2inX((int)iCountPoints);
                _iCountPoints_ = 2 * iCountPoints;
            }
            Console.WriteLine("2 в степени поменяло выделенку значение");
        }

        public double dRMS_широк
        {
            get { return _dRMS_широк_; }
            set { _dRMS_широк_ = value; UpdateDataFrameworkElement(tbRMS_широк); }
        }

        public double dBm0_широк
        {
            get { return _dBm0__широк; }
            set { _dBm0__широк = value; }
        }

        public double dBn_широк
        {
            get { return _dBn__широк; }
            set { _dBn__широк = value; }
        }

        /// <summary>
        /// Runs on ThreadCalcFFT. It transforms the arr2_ snapshot and sums the bins between dFreq1
        /// − dPolosa/2 and dFreq1 + dPolosa/2 into an RMS written to dU_sel. It ends by moving
        /// startTime 9 s back so the polling loop requests the next block about 1 s later.
        /// </summary>
        public void DoCalcFFT()
        {
            string st4 = $"СелектV Начинаем расчитывать FFT";
            if (boZeroArr)
                return;

            if (arr2_.Length > 4 && Math.Abs(arr2_[0]) < 0.001 && Math.Abs(arr2_[1]) < 0.001 && Math.Abs(arr2_[2]) < 0.001 && Math.Abs(arr2_[3]) < 0.001 && Math.Abs(arr2_[4]) < 0.001)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st4);
            }));


            DateTime t = DateTime.Now;

            DateTime XXx = t;
            TimeSpan runTime = (DateTime.Now - XXx);

            #region рассчитываем FTT

            startTime = DateTime.Now;

            int i = arr2_.Length;
            // If the snapshot length is smaller than what Make2inX returns for it, only an error
            // is reported and no FFT is run.
            int iCountPoints = proc_func_const.proc.Make2inX(i);
            if (iCountPoints > i)
            {
                string st = $"СелектV Ошибочка пришло {i}, а надо {iCountPoints} выборок";
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st);
                }));
            }
            else
            {
                string st = $"СелектV Пришло {i} выборок для обработки";
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st);
                }));

                if (!boStopCalcFFT)
                {
                    string st5 = $"СелектV Расчёт сигнала {DateTime.Now}";
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st5);
                    }));

                    startTime = DateTime.Now;

                    if (!boStopCalcFFT)
                    {
                        if (boZeroArr)
                            return;
                        Complex[] outSignalFFT = Fourier.FFT(arr2_);

                        if (boStopCalcFFT)
                            return;
                        Complex[] MycomplexArr = new Complex[outSignalFFT.Length];

                        double line = dataGen.dFreq1.Value;
                        double f1 = line - dPolosa / 2;
                        double f2 = line + dPolosa / 2;

                        f1 = CheckMaxMin(f1, proc_func_const.Constants.MIN_FREQ_ADC1, proc_func_const.Constants.MAX_FREQ_ADC1, hfCircleGauge_F);
                        f2 = CheckMaxMin(f2, proc_func_const.Constants.MIN_FREQ_ADC1, proc_func_const.Constants.MAX_FREQ_ADC1, hfCircleGauge_F);

                        // Bin width in hertz. For example, 2,500,000 / 32,768 ≈ 76.29 Hz.
                        double n = sample_rate * 1000 / arr2_.Length;

                        // First bin index to test, one below the bin containing f1 and never below
                        // 0. With f1 = 98,450 Hz and 76.29 Hz bins this gives 1289, and the loop
                        // below then starts summing at bin 1291.
                        int n1 = (int)(f1 / proc_func_const.proc.CheckZero(n, 1e-6)) - 1;


                        if (n1 < 0)
                            n1 = 0;
                        // Only the first half of the spectrum is scanned; the loop also stops at
                        // the first bin above f2. In the example, f2 = 101,550 Hz ends the sum at
                        // bin 1331, so 41 bins are summed.
                        int n2 = arr2_.Length / 2;

                        double RMS = 0;

                        double res = 0;
                        for (int j = n1; j < n2; j++)
                        {
                            if (boStopCalcFFT)
                                return;

                            double cur_f = n * j;
                            if (cur_f < f1)
                                continue;
                            if (cur_f > f2)
                                break;

                            MycomplexArr[j].Im = outSignalFFT[j].Im;
                            MycomplexArr[j].Re = outSignalFFT[j].Re;
                            double outMagn = outSignalFFT[j].Re * outSignalFFT[j].Re + outSignalFFT[j].Im * outSignalFFT[j].Im;
                            // The bin magnitude is doubled for the one-sided spectrum, divided by
                            // the buffer length and by √2, which turns a peak amplitude into an
                            // RMS contribution.
                            double outSignal = 2d * Math.Sqrt(outMagn) / arr2.Length / Math.Sqrt(2.0);
                            res += outSignal * outSignal;
                        }

                        // Band RMS is the root of the summed squared bin RMS values, so power adds
                        // across the bins.
                        RMS = res = Math.Sqrt(res);

                        SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, $"селективный вольтметр метод 2 {res} {DateTime.Now}");

                        double dAver = 0;
                        double dAver2 = 0;

                        // The result is handed to the UI thread, because this runs on the worker
                        // thread and dU_sel updates bound controls.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            dU_sel = RMS;

                            NotifyPropertyChanged("dU_sel");
                        }));

                        string st7 = $"СелектV  RMS = {RMS}-{dAver2}-{dRMS_широк}, Fн= {f1}, Fц= {line}, Fв= {f2},  delta = {n}, предел {iPredelU}-{iPredelU_real} , сред {dAver}. {DateTime.Now}";


                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st7);
                        }));
                    }
                }
            }

            #endregion

            startTime = DateTime.Now;

            runTime = (DateTime.Now - t);

            runTime = (DateTime.Now - t);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                string st2 = $"СелектV Рассчитали RMS в полосе за {runTime.TotalSeconds} сек";
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, st2);
            }));

            startTime = DateTime.Now.AddSeconds(-9);
        }

        /// <summary>
        /// One-off request inside cyclic mode; it does nothing unless a request is due. A non-null
        /// sender also re-enables FFT processing.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            if (boCircleReady == false)
                return;

            if (sender != null)
                boStopCalcFFT = false;

            boShot = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(Types.Message.StatusMessage, Types.Commands.SendToWP, $"Селективный вольтметр АЦП 1 запрос на данные однократно {DateTime.Now}");
            }));

            boCircleReady = false;
            boZeroArr = true;
            arr2 = new double[_iCountPoints_];
            boZeroArr = true;



            SendMsg(Types.Message.Command, Types.Command_Command.circle_time, uiTimeWait);
        }
  
        /// <summary>
        /// Flags shared with DoCircleOscil: stop ends the loop, start lets it send requests, and
        /// the third is true while the loop body is running.
        /// </summary>
        private volatile bool boStopCircleOscil;
        private volatile bool boStartCircleOscil;
        private volatile bool boStartDoCircleOscil;

        /// <summary>
        /// Seconds between automatic requests when no reply or processing step has reset startTime.
        /// </summary>
        private const double dTime = 10d;
        /// <summary>
        /// Polling loop. While not started it sleeps in 20 ms steps. Once dTime seconds pass since
        /// startTime it sets boCircleReady, and the next pass, on the dispatcher, consumes that
        /// flag, prepares a fresh buffer and sends circle_time. It ends when boStopCircleOscil is
        /// set.
        /// </summary>
        public void DoCircleOscil()
        {
            startTime = DateTime.Now;
            boStartDoCircleOscil = true;
            while (boStopCircleOscil == false)
            {
                if (boStartCircleOscil == false)
                {
                    proc_func_const.proc.ThreadSleep(20d, 50, false);
                    continue;
                }

                TimeSpan XXX = (DateTime.Now - startTime);
                if (XXX.TotalMilliseconds / 1000d > dTime)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        boCircleReady = true;
                        startTime = DateTime.Now;
                    }));
                    continue;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    if (boCircleReady == false)
                        return;

                    boCircleReady = false;

                    boZeroArr = true;
                    arr2 = new double[_iCountPoints_];
                    boZeroArr = true;

                    SendMsg(Types.Message.Command, Types.Command_Command.circle_time, uiTimeWait);


                    startTime = DateTime.Now;
                }));
            }
            boStartDoCircleOscil = false;
        }

        /// <summary>
        /// Stops both workers. It waits up to 1 s, pumping events, for the polling loop to report
        /// that it is running, then joins each thread for 100 ms and aborts it. boStopCalcFFT is
        /// set before the FFT thread is joined so its loops can leave on their own first.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopCircleOscil = true;

            if (ThreadCircleOscil != null)
            {
                DateTime startTime = DateTime.Now;
                DateTime XXx = DateTime.Now;
                while (boStartDoCircleOscil == false)
                {
                    TimeSpan runTime = (DateTime.Now - XXx); 
                    if (runTime.TotalSeconds > 0.1)
                    {
                        XXx = DateTime.Now;
                        proc_func_const.proc.DoEvents(true);
                    }

                    if ((DateTime.Now - startTime).TotalSeconds > 1)
                        break;

                }
                if (boStartDoCircleOscil == true)
                {
                    ThreadCircleOscil.Join(100);
                    ThreadCircleOscil.Abort();
                }
                ThreadCircleOscil = null;
            }
            boStopCalcFFT = true;
            if (ThreadCalcFFT != null)
            {
                ThreadCalcFFT.Join(100);
                ThreadCalcFFT.Abort();
            }
            ThreadCalcFFT = null;
        }

        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// In manual band mode only, the typed bandwidth is parsed the same way as the frequency
        /// and stored directly in dPolosa. Parse errors leave the previous value.
        /// </summary>
        private void select_polosa_LostFocus(object sender, RoutedEventArgs e)
        {
            if (iPolosa == 0)
            {
                TextBoxDigital but = (TextBoxDigital)sender;

                double dd = proc_func_const.Constants.MIN_FREQ_ADC1;
                try
                {
                    if (but != null)
                    {
                        string st = but.Text.Replace(",",
                            System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                        dd = Double.Parse(proc_func_const.proc.LeaveOnlyNumbers(st, false), CultureInfo.InvariantCulture);
                        dd *= proc_func_const.proc.ConvertFrom(st);

                        dPolosa = dd;
                    }
                }
                catch (OverflowException)
                {
                }
                catch (FormatException)
                {
                }
            }
        }

        #region Обработчики кликов кнопок +/- F_Generator и F Step

        /// <summary>
        /// The step and frequency buttons change the gauge's step or value; the step buttons also
        /// refresh the step text box.
        /// </summary>
        private void btnUp_Fstep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_F.IncStepParam();
                proc_func_const.proc.UpdateDataFrameworkElement(tbStep_F);
            }));

        }

        private void btnDown_Fstep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_F.DecStepParam();
                proc_func_const.proc.UpdateDataFrameworkElement(tbStep_F);
            }));
        }

        private void btnUp_F1_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_F.IncParam();
            }));

        }

        private void btnDown_F1_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_F.DecParam();
            }));

        }


        #endregion

        #region обработчики событий Гаджеста Гаджет для выбора Шага изменения F Gen

        private void OnHfCircleGaugeFOnContextMenuClosing(object o, ContextMenuEventArgs args)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                proc_func_const.proc.UpdateDataFrameworkElement(tbStep_F);
            }));

        }

        /// <summary>
        /// Passes double.MinValue to the gauge's SetStepParam when the step box loses focus, then
        /// refreshes the box from the gauge.
        /// </summary>
        private void tbStep_F_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_F.SetStepParam(double.MinValue);

                proc_func_const.proc.UpdateDataFrameworkElement(tbStep_F);
            }));

        }

        #endregion

        #endregion
    }
}
