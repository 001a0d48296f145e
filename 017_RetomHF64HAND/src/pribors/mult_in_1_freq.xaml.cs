/*
 * Runs a frequency meter window for channel 1 of the ADC: its buttons configure and start the
 * channel through mediator messages, and ReceiveMsg turns each returned block of samples into a
 * frequency reading. The start handler takes a sample rate, divider and sample count from
 * iFreqSampl and sends them, with the voltage range and input resistance, before the start
 * command. When a sample block arrives as message 121 command 905, zero crossings are located. If
 * their count falls outside fixed bounds, iFreqSampl is stepped and the parameters are resent
 * instead of a value being shown. Otherwise the averaged crossing spacing gives the frequency on
 * the indicator and bar graph, and while boStart is set each handled block requests the next,
 * which makes a continuous measuring loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DrvRetHF64;
using OxyPlot;
using OxyPlot.Series;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using proc_func_const;
using common_proc;

namespace RetomHF64_HAND.pribors
{
    /// <summary>
    /// Мультиметр Частота-Напряжение Канал 1
    /// </summary>
    public partial class Mult_IN_1_Freq : WindowPribor
    {
        /// <summary>
        /// Voltage range chosen by the toggle buttons in onPredel: 0 automatic, 1 low, 2 high. A
        /// value of 2 also raises the minimum signal peak in the 905 handler from 0.1 to 10.
        /// </summary>
        public byte iPredelU = 2;
        /// <summary>
        /// Input resistance choice from the radio buttons: 0, 1 or 2, in the order RB_R_0, RB_R_75,
        /// RB_R_600. Selecting the high range resets 2 to 0.
        /// </summary>
        public byte iCheckR = 0;
        /// <summary>
        /// Display mode from the RMS, Average and Peak toggles (0, 1, 2); it is only stored in this
        /// class.
        /// </summary>
        public byte iCheckInfo = 0;
        /// <summary>
        /// Sample buffer refilled for each 905 message. ClearPoints sizes it to iCountPoints, so an
        /// incoming block longer than that makes AddPointToArray throw.
        /// </summary>
        double[] dArrPoints;
        /// <summary>
        /// Write position in the dArrFcp ring used by wm; onPredel resets it to 0.
        /// </summary>
        byte bTekCount = 0;
        double dF_pred = 0;
        double dF_Tek = 0;
        double dF = 0;
        /// <summary>
        /// Cleared when a block is requested and set again once a received block has been handled.
        /// It is volatile so that reads on other threads see the latest write.
        /// </summary>
        volatile bool boCircleReady;
        /// <summary>
        /// Presets index 2 with 750000 points and a rate of 6250 before the XAML is loaded. It then
        /// subscribes ReceiveMsg to the mediator when one is passed; without a mediator the window
        /// receives no message 121 data.
        /// </summary>
        public Mult_IN_1_Freq(proc_func_const.GroupMediator Mediator = null)
        {
            bDiv = 20;
            dArrFcp = new double[ICountMax];
            Console.WriteLine("МУЛЬТИМЕТР ОТКРЫТ");
            iFreqSampl = 2;
            iCountDiv = 20;
            iCountPoints = 750000;
            sample_rate = 6250;
            InitializeComponent();
            mediator = Mediator;
            if (mediator != null)
                mediator.SignOnMsg(new GroupMediator.CallbackMsg(this.ReceiveMsg));
            InitComponent();
        }

        /// <summary>
        /// The backing fields are static, so every instance of this window shares the rate index,
        /// divider and point count.
        /// </summary>
        static int _iFreqSampl;
        static int _iCountDiv;
        static uint _iCountPoints;
        /// <summary>
        /// Setting the index also refreshes the cbFreqSampl combo box through
        /// UpdateDataFrameworkElement. It sends nothing to the device; SetParam does that.
        /// </summary>
        public int iFreqSampl
        {
            get { return _iFreqSampl; }
            set
            {
                _iFreqSampl = value;

                UpdateDataFrameworkElement(cbFreqSampl);
            }
        }
        /// <summary>
        /// Static rate used in the frequency formula of the 905 handler; CalcFreqSmpl sets it
        /// together with iCountDiv.
        /// </summary>
        public static double sample_rate
        { get; set;}
        public int iCountDiv
        {
            get
            {
                return _iCountDiv;
            }
            set
            {
                _iCountDiv = value;
            }
        }
        /// <summary>
        /// Samples per block. It sizes dArrPoints and the crossing buffer, and it is clamped to
        /// 128..67108864 only in the copy sent to the device.
        /// </summary>
        public uint iCountPoints
        {
            get { return _iCountPoints; }
            set
            {
                _iCountPoints = value;
                UpdateDataFrameworkElement(tbCountPoints);
                
            }
        }

        /// <summary>
        /// Resets the bar graph scale to 1250 with band limits 125 and 1250 and zeroes both
        /// markers. It then labels the range: 1 gives 1 В, and every other value, including 0 and
        /// 2, gives 100 В. Finally it sends message 121 command 10 with 0, the pair that ReceiveMsg
        /// uses to show a frequency.
        /// </summary>
        void SetTextForPredel(int iPredel)
        {
            Display.BGWL.GraphRange = 1250;
            Display.BGWL.ComparativeMeasure = 0;
            Display.BGWL.FeaturedMeasure = 0;
            Display.BGWL.QualitativeRanges[0].Maximum = 125d;
            Display.BGWL.QualitativeRanges[1].Maximum = 1250;
            Display.BGWL.QualitativeRanges[2].Maximum = 1250;
            switch (iPredel)
            {
                case 0:
                    Display.BGWL.Legend = "Предел"; Display.BGWL.Units = "100 В";
                    break;
                case 1:
                    Display.BGWL.Legend = "Предел"; Display.BGWL.Units = "1 В";
                    break;
                default:
                    Display.BGWL.Legend = "Предел"; Display.BGWL.Units = "100 В";
                    break;
            }
            SendMsg(121, 10, 0d);
        }
        protected void InitComponent()
        {
            // Starts with the label for index 2, which matches the initial iPredelU of 2.
            SetTextForPredel(2);
        }

        /// <summary>
        /// Length of the dArrFcp averaging ring used by wm.
        /// </summary>
        static byte ICountMax = 10;
        /// <summary>
        /// The base class sees every message first; after that only message 121 is handled. The
        /// type codes of the parameters are read up front, so each command can check that its
        /// argument has the expected boxed type before unboxing it.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (message == 121)
            {
                TypeCode tParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
                TypeCode tParam2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
                TypeCode tParam3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
                switch (command)
                {
                    // Command 10 shows a double as hertz on both the text indicator and the bar
                    // graph.
                    case 10:
                        if (tParam2 == TypeCode.Double)
                            if (oParam2 != null)
                            {
                                double dd = (double)oParam2;
                                Display.Indik1.Text = dd.ToString("0.000 Гц");
                                Display.BGWL.ComparativeMeasure = Display.BGWL.FeaturedMeasure = dd;
                            }
                        break;
                    // Command 13 shows a double the same way, as volts.
                    case 13:
                        if (tParam2 == TypeCode.Double)
                            if (oParam2 != null)
                            {
                                double dU = (double)oParam2;
                                Display.Indik1.Text = dU.ToString("0.000 В");
                                Display.BGWL.ComparativeMeasure = Display.BGWL.FeaturedMeasure = dU;
                            }
                        break;
                    // Command 21 sets the resistance radio buttons from a byte. Values 0, 1 and 2
                    // check one button each, 3 unchecks all three, and anything above 3 is treated
                    // as 0.
                    case 21:
                        if (tParam1 == TypeCode.Byte)
                            if (oParam1 != null)
                            {
                                byte iP = (byte)oParam1;
                                if (iP > 3) iP = 0;
                                winMult_IN_1_Freq.RB_R_0.IsChecked =  iP==0?true:false;
                                winMult_IN_1_Freq.RB_R_75.IsChecked = iP==1 ? true : false;
                                winMult_IN_1_Freq.RB_R_600.IsChecked = iP==2 ? true : false;
                            }
                        break;
                    // Command 50 requests a new block only while the window is visible, and marks
                    // a request as outstanding.
                    case 50:
                        if (IsVisible)
                        {
                            boCircleReady = false;
                            SendMsg(20, 49);
                        }
                        break;
                    // Command 905 carries a sample block as a double array and is processed only
                    // while the window is visible.
                    case 905:
                        if (IsVisible)
                            if (oParam1 != null)
                            {
                                ClearPoints();
                                if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    //1) выбор базового массива точек
                                    double[] dArrPointsNew = (double[])oParam1;
                                    // Copies samples until the first one whose magnitude exceeds
                                    // 5000. Later samples stay 0 in the fresh buffer, and dMax
                                    // covers only the copied part. Example: [1, 3, 6000, 2] copies
                                    // 1 and 3, gives dMax 3 and leaves the rest 0.
                                    double dMax = dArrPointsNew.Length > 0 ? dArrPointsNew[0] : 0d;//Ищем максимум для проверки корректности данных
                                    for (int ij = 0; ij < dArrPointsNew.Length; ij++)
                                    {
                                        double dR = dArrPointsNew[ij];
                                        if (Math.Abs(dR) > 5000)
                                            break;
                                        if (dR > dMax)
                                            dMax = dR;
                                        AddPointToArray(ij, dR);
                                    }

                                    //2) Перевод точек в р/ф
                                    double Temp = 0;
                                    double yR;
                                    // Scans adjacent samples for sign changes in either direction
                                    // and stores one position per change, in sample-index units,
                                    // in dPointX. dR_i ends as the crossing count. A sample of
                                    // exactly 0 counts as non-negative.
                                    double y = dArrPoints[0];
                                    // Sized to iCountPoints. Each step between two samples adds at
                                    // most one crossing, so the count stays below the buffer
                                    // length.
                                    double[] dPointX = new double[iCountPoints];
                                    int dR_i = 0;
                                    for (int i = 1; i < dArrPoints.Length; i++)
                                    {
                                        Temp = dArrPoints[i];

                                        if ((y < 0) && (Temp >= 0))
                                        {
                                            // GetPointCrossZeroLineY receives the segment from (i
                                            // - 1, y) to (i, Temp) and the level 0; its result is
                                            // stored as the crossing position.
                                            yR = proc_func_const.proc.GetPointCrossZeroLineY(i - 1, y, i, Temp, 0);

                                            dPointX[dR_i++] = yR;
                                        }

                                        if ((y >= 0) && (Temp < 0))
                                        {
                                            yR = proc_func_const.proc.GetPointCrossZeroLineY(i - 1, y, i, Temp, 0);

                                            dPointX[dR_i++] = yR;
                                        }


                                        y = Temp;
                                    }
                                    // Dispatcher.Invoke runs the log message on the window's
                                    // dispatcher and waits until it has run.
                                    Dispatcher.Invoke(new Action(() => SendMsg(10001, 1, "переходов " + ((int)dR_i).ToString() + " макс " + dMax.ToString())));
                                    // With iFreqSampl at 2 or 1, fewer than 60000 crossings step
                                    // down to the next slower rate. More than 150000 crossings at
                                    // index 1, or more than 300000 at index 0, step back up. Each
                                    // of these branches resends the parameters, marks the block
                                    // done and requests another block if running; break then
                                    // leaves the switch, so this block shows no frequency.
                                    // Example: 40000 crossings at index 2 move to index 1, with a
                                    // rate of 2500.
                                    if (dR_i < 60000 && iFreqSampl > 0)
                                    {
                                        iFreqSampl--;
                                        SetParam();
                                        boCircleReady = true;
                                        if (boStart)
                                            onClickGetData_U(null, null);
                                        break;
                                    }
                                    else if (dR_i > 150000 && iFreqSampl == 1)
                                    {

                                        iFreqSampl++;
                                        SetParam();
                                        boCircleReady = true;
                                        if (boStart)
                                            onClickGetData_U(null, null);
                                        break;
                                    }
                                    else if (dR_i > 300000 && iFreqSampl == 0)
                                    {
                                        iFreqSampl++;
                                        SetParam();
                                        boCircleReady = true;
                                        if (boStart)
                                            onClickGetData_U(null, null);
                                        break;
                                    }
                                    else
                                    {
                                        // Minimum peak for a valid reading: 100 * 0.1 = 10 for the
                                        // high range (iPredelU 2), and 0.1 otherwise.
                                        double dPredelU = (iPredelU == 2 ? 100 : 1) * 0.1;
                                        // With fewer than two crossings no spacing exists, so the
                                        // low-signal text is shown and the loop continues.
                                        if ((dR_i < 2) || (dMax < dPredelU))
                                        {
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                Display.Indik1.Text = "U < " + dPredelU + " В";
                                                Display.BGWL.ComparativeMeasure = Display.BGWL.FeaturedMeasure = 0;
                                            }));
                                            boCircleReady = true;
                                            if (boStart)
                                                onClickGetData_U(null, null);
                                            break;
                                        }
                                        else
                                        {
                                            //4) Считаем F
                                            double[] arr = new double[dR_i - 1];
                                            // Builds the spacings between consecutive crossings;
                                            // each spacing is half a period in samples. arr and
                                            // dQObr hold the same dR_i - 1 values.
                                            double dObr = dPointX[0];
                                            double dObr2 = dPointX[1];
                                            int iObr = 0;
                                            Queue<double> dQObr = new Queue<double>();
                                            for (int i = 1; i < dR_i; i++)
                                            {
                                                dObr2 = dPointX[i];
                                                arr[iObr++] = dObr2 - dObr;
                                                dQObr.Enqueue(dObr2 - dObr);
                                                dObr = dObr2;
                                            }

                                            dObr = dQObr.Count == 0 ? 0 : dQObr.Average();

                                            Queue<double> dQObr2 = new Queue<double>();
                                            // Keeps only the spacings within 75% of the largest
                                            // one, which in effect drops those no longer than a
                                            // quarter of it, and averages the rest. Example:
                                            // spacings 100, 100, 10 give a maximum of 100; 10 is
                                            // dropped because |10 - 100| = 90 is not below 75, and
                                            // the average is 100.
                                            double dObrMax = dQObr.Count == 0 ? 0 : dQObr.Max();
                                            for (int i = 0; i < arr.Length; i++)
                                            {
                                                double db = arr[i];
                                                if ((Math.Abs(db - dObrMax) < 0.75 * dObrMax))
                                                    dQObr2.Enqueue(arr[i]);
                                            }

                                            dObr = dQObr2.Count == 0 ? 0 : dQObr2.Average();
                                            // Guards the division; a zero average leaves the
                                            // previous display unchanged.
                                            if (dObr > 1e-20)
                                            {
                                                // Two spacings make one period, so the frequency is
                                                // sample_rate * 1000 divided by twice the average
                                                // spacing. Example: rate 2500 and an average of 1250
                                                // give 2500000 / 2500 = 1000 Гц.
                                                dF = sample_rate * 1000 / (dObr * 2);

                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    Display.Indik1.Text = dF.ToString("0.000 Гц");
                                                    Display.BGWL.ComparativeMeasure = Display.BGWL.FeaturedMeasure = dF;
                                                }));
                                            }
                                        }
                                    }
                                    // Reached after a shown or skipped reading: marks the block
                                    // done and, while running, requests the next one, so readings
                                    // repeat until boStart is cleared.
                                    boCircleReady = true;
                                    if (boStart)
                                        onClickGetData_U(null, null);
                                }
                            }

                        break;
                }
            }
        }
        /// <summary>
        /// Stores one sample. An index past the buffer throws ArgumentOutOfRangeException, which
        /// leaves the 905 handler before any crossing is computed.
        /// </summary>
        void AddPointToArray(int p, double Y)
        {
            if (p < dArrPoints.Length)
                dArrPoints[p] = Y;
            else
                throw new ArgumentOutOfRangeException("p");
        }
        /// <summary>
        /// Allocates a zeroed buffer of the current iCountPoints for each block.
        /// </summary>
        void ClearPoints()
        {
            dArrPoints = new double[iCountPoints];
        }
        void onCheck(object sender, RoutedEventArgs e)
        {
        }
        private void on_dB_U(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Keeps the three range toggles mutually exclusive and maps the pressed one to iPredelU;
        /// if all end up unchecked, the high range is forced on. It then relabels the display and
        /// restarts the averaging ring position. Finally it sends the range as message 121 command
        /// 15 and message 20 command 15, followed by message 20 command 56.
        /// </summary>
        private void onPredel(object sender, RoutedEventArgs e)
        {
            switch (((ToggleButton)sender).Name)
            {
                case "TB_U_Auto":
                    if ((bool)(winMult_IN_1_Freq.TB_U_Auto.IsChecked))
                    {
                        iPredelU = 0;
                        winMult_IN_1_Freq.LoPredel.IsChecked = false;
                        winMult_IN_1_Freq.HiPredel.IsChecked = false;
                    }
                    break;
                case "LoPredel":
                    if ((bool)(winMult_IN_1_Freq.LoPredel.IsChecked))
                    {
                        iPredelU = 1;
                        winMult_IN_1_Freq.TB_U_Auto.IsChecked = false;
                        winMult_IN_1_Freq.HiPredel.IsChecked = false;
                    }
                    break;
                case "HiPredel":
                    if ((bool)(winMult_IN_1_Freq.HiPredel.IsChecked))
                    {
                        iPredelU = 2;
                        // Resistance choice 2 is reset to 0 whenever the high range is selected.
                        if (iCheckR == 2) iCheckR = 0;
                        winMult_IN_1_Freq.TB_U_Auto.IsChecked = false;
                        winMult_IN_1_Freq.LoPredel.IsChecked = false;
                    }
                    break;
            }
            // Unchecking the active toggle leaves none checked; this case falls back to the high
            // range.
            if (!(bool)(winMult_IN_1_Freq.TB_U_Auto.IsChecked))
            {
                if (!(bool)(winMult_IN_1_Freq.LoPredel.IsChecked))
                    if (!(bool)(winMult_IN_1_Freq.HiPredel.IsChecked))
                    {
                        iPredelU = 0;
                        iPredelU = 2;
                        if (iCheckR == 2) iCheckR = 0;
                        winMult_IN_1_Freq.HiPredel.IsChecked = true;
                    }
            }
            SetTextForPredel(iPredelU);
            bTekCount = 0;
            SendMsg(121, 15, iPredelU);
            SendMsg(20, 15, iPredelU);


            SendMsg(20, 56, (uint)0x30);

        }
        /// <summary>
        /// Reads the three radio buttons in order, so the last checked one wins, and skips any
        /// button whose IsChecked is null. The result goes out as message 121 command 21.
        /// </summary>
        private void onRin(object sender, RoutedEventArgs e)
        {
            iCheckR = 0;
            if (winMult_IN_1_Freq.RB_R_0.IsChecked != null)
                if ((bool)(winMult_IN_1_Freq.RB_R_0.IsChecked))
                    iCheckR = 0;
            if (winMult_IN_1_Freq.RB_R_75.IsChecked != null)
                if ((bool)(winMult_IN_1_Freq.RB_R_75.IsChecked))
                    iCheckR = 1;
            if (winMult_IN_1_Freq.RB_R_600.IsChecked != null)
                if ((bool)(winMult_IN_1_Freq.RB_R_600.IsChecked))
                    iCheckR = 2;
            SendMsg(121, 21, iCheckR);
        }
        /// <summary>
        /// If more than one toggle is checked, later ones override earlier ones.
        /// </summary>
        private void onInfoU(object sender, RoutedEventArgs e)
        {
            iCheckInfo = 0;
            if ((bool)(winMult_IN_1_Freq.TB_U_RMS.IsChecked))
                iCheckInfo = 0;
            if ((bool)(winMult_IN_1_Freq.TB_U_Average.IsChecked))
                iCheckInfo = 1;
            if ((bool)(winMult_IN_1_Freq.TB_U_Peak.IsChecked))
                iCheckInfo = 2;
        }

        /// <summary>
        /// Requests one block by clearing boCircleReady and sending message 20 command 48 with 1.
        /// The 905 handler also calls this method to keep the loop going while boStart is set.
        /// Dispatcher.CurrentDispatcher queues the log on the dispatcher of the calling thread.
        /// </summary>
        private void onClickGetData_U(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЦП 1 запрос на данные однократно")));
            boCircleReady = false;
            SendMsg(20, 48, (uint)1);

        }

        /// <summary>
        /// Sends a test sequence of 10000 packets of 503 bytes plus one closing packet, each as
        /// message 20 command 24. Every packet has two fixed header bytes and the low byte of its
        /// counter, followed by 250 repeats of the counter's low and high bytes.
        /// </summary>
        private void onClickGetData_Send(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Изм 1 Частота Готовим тестовую посылку")));
            int NN = 10000;
            int MM = 500;
            byte[] bb;
            {
                for (int i = 0; i < NN; i++)
                {
                    bb = new byte[MM+3];
                    bb[0] = 0x08;
                    bb[1] = 0x19;
                    // (byte)i keeps only the low 8 bits, so this byte wraps every 256 packets.
                    bb[2] = (byte)((byte)i & 0xFF);
                    for (int j = 0; j < MM ; )
                    {
                        bb[j + 3] = (byte)((byte)proc_func_const.proc.LoByte((short)(i)) & 0xFF);
                        j++;
                        bb[j + 3] = (byte)((byte)proc_func_const.proc.HiByte((short)(i)) & 0xFF);
                        j++;
                    }
                    SendMsg(20, 24, (byte[])bb);
                }
            }
            {
                {
                    bb = new byte[MM+3];
                    bb[0] = 0x08;
                    bb[1] = 0x92;
                    // The closing packet uses NN = 10000, whose low byte is 16.
                    bb[2] = (byte)((byte)((byte)NN & 0xFF) & 0xFF);
                    for (int j = 0; j < MM ;)
                    {
                        bb[j + 3] = (byte)((byte)proc_func_const.proc.LoByte((short)(NN)) & 0xFF);
                        j++;
                        bb[j + 3] = (byte)((byte)proc_func_const.proc.HiByte((short)(NN)) & 0xFF);
                        j++;
                    }
                    SendMsg(20, 24, (byte[])bb);
                }
            }

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Изм 1 Частота Готова тестовая посылка")));
            

        }

        /// <summary>
        /// Starts continuous measurement. Setting boStart makes each handled block request the next
        /// one. The handler also locks the resistance group and resets the averaging ring. All as
        /// message 20, it then sends the block length, divider, range, command 56 and resistance,
        /// with the start command 1 last, after every setting.
        /// </summary>
        private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
        {
            boStart = true;

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Изм 1 Частота вкл")));

            gb_Rin_ADC1_F.IsEnabled = false;
            btnGetData.IsEnabled = true;

            dArrFcp = new double[ICountMax];
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЦП 1 передача длинны выборки")));

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЦП 1 СТАРТ накопления")));
            if (iCountDiv > 255) iCountDiv = 255;
            if (iCountDiv < 0) iCountDiv = 0;
            // CalcFreqSmpl sets the point count, divider and rate from iFreqSampl.
            CalcFreqSmpl();
            uint iCp = 20480;
            // Clamps the sent length to 128..67108864; the table value 750000 passes unchanged.
            iCp = (iCountPoints <= 128) ? 128 :
                    (iCountPoints > 67108864) ? 67108864 : iCountPoints;
            //Отправка новой длинны мгновенных значений
            SendMsg(20, 903, iCp);

            //Отправка делителя - параметр который вычисляет скорость
            // с которой данный будут поступать в АЦП
            SendMsg(20, 53, (byte)iCountDiv);
            //Установлка предела входных сигналов
            //Отправка пределов на текущий счетчик 
            SendMsg(20, 15, iPredelU);

            SendMsg(20, 56, (uint)0x30);
            SendMsg(20, 21, iCheckR);

            //Пуск
            SendMsg(20, 1);
        }

        /// <summary>
        /// Stops the loop: with boStart false, the 905 handler no longer requests new blocks. The
        /// stop command 2 is sent as message 20 with this window.
        /// </summary>
        private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
        {
            boStart = false;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Изм 1 Частота выкл")));
            gb_Rin_ADC1_F.IsEnabled = true;

            btnGetData.IsEnabled = false;

            //Стоп
            SendMsg(20, 2, this);
        }

        /// <summary>
        /// Maps iFreqSampl to block settings. In each case rate times divider is 50000 (6250 * 8,
        /// 2500 * 20, 500 * 100), and any index other than 0 or 1 gets the index 2 values.
        /// </summary>
        private void CalcFreqSmpl()
        {
            iCountPoints = 750000;
            iCountDiv = 8;
            sample_rate = 6250;
            switch (iFreqSampl)
            {
                case 2:
                    iCountPoints = 750000;
                    sample_rate = 6250;
                    iCountDiv = 8;

                    break;
                case 1:
                    iCountPoints = 750000;
                    sample_rate = 2500;
                    iCountDiv = 20;

                    break;
                case 0:
                    iCountPoints = 750000;
                    sample_rate = 500;
                    iCountDiv = 100;

                    break;
            }
        }

        /// <summary>
        /// Alternative nine-entry table that leaves iCountPoints untouched. Its index order differs
        /// from CalcFreqSmpl: 0 gives 6250, 4 gives 500 and 8 gives 12500, and an index outside the
        /// table gets 2500 with divider 20.
        /// </summary>
        private void CalcFreqSmpl_()
        {
            iCountDiv = 20;
            sample_rate = 2500;
            switch (iFreqSampl)
            {
                case 0:
                    sample_rate = 6250;
                    iCountDiv = 8;

                    break;
                case 1:
                    sample_rate = 5000;
                    iCountDiv = 10;

                    break;
                case 2:
                    sample_rate = 2500;
                    iCountDiv = 20;

                    break;
                case 3:
                    sample_rate = 1000;
                    iCountDiv = 50;

                    break;
                case 4:
                    sample_rate = 500;
                    iCountDiv = 100;

                    break;
                case 5:
                    sample_rate = 7000;
                    iCountDiv = 7;

                    break;
                case 6:
                    sample_rate = 8000;
                    iCountDiv = 6;

                    break;
                case 7:
                    sample_rate = 10000;
                    iCountDiv = 5;

                    break;
                case 8:
                    sample_rate = 12500;
                    iCountDiv = 4;

                    break;
            }
        }
        /// <summary>
        /// Resends length, divider and range only while running. When stopped, a new iFreqSampl
        /// takes effect on the next start, because btnOnOffGeneratorOn recalculates it.
        /// </summary>
        private void SetParam()
        {
            if (boStart == true)
            {
                CalcFreqSmpl();
                uint iCp = 750000;
                iCp = (iCountPoints <= 128) ? 128 :
                        (iCountPoints > 67108864) ? 67108864 : iCountPoints;

                //Отправка новой длинны мгновенных значений
                SendMsg(20, 903, iCp);

                //Отправка делителя - параметр который вычисляет скорость
                // с которой данный будут поступать в АЦП
                SendMsg(20, 53, (byte)iCountDiv);
                //Установлка предела входных сигналов
                //Отправка пределов на текущий счетчик 
                SendMsg(20, 15, iPredelU);
            }


        }

        /// <summary>
        /// Applies the combo box index. A SelectedIndex of -1 casts to byte 255, which CalcFreqSmpl
        /// treats like index 2.
        /// </summary>
        private void onFreqSampl(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null)
            {
                int iIndex = cb.SelectedIndex;
                iFreqSampl = (byte)iIndex;
                SetParam();
            }
        }

        /// <summary>
        /// Stores dF_Tek at bTekCount, wrapping to 0 after the last slot, then divides the sum of
        /// all slots by their count. Unfilled slots still hold 0, so early averages are low: three
        /// values of 50 in ten slots give 15.
        /// </summary>
        void wm()
        {
            if (bTekCount < dArrFcp.Length)
                dArrFcp[bTekCount++] = dF_Tek;
            else
            {
                bTekCount = 0;
                dArrFcp[bTekCount++] = dF_Tek;
            }
            dF = 0;
            foreach (double dddd in dArrFcp)
                dF += dddd;
            dF /= dArrFcp.Length;

            Display.Indik1.Text = dF.ToString("0.000 Гц");
            Display.BGWL.ComparativeMeasure = Display.BGWL.FeaturedMeasure = dF;
            dF_pred = dF_Tek;
        }
        byte bDiv = 0;
        /// <summary>
        /// Ring of recent readings for wm, reallocated in the constructor and on each start.
        /// </summary>
        double[] dArrFcp;
    }
}
