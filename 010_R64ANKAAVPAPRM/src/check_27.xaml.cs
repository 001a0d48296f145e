/*
 * WPF window that runs a stepwise voltage check: the operator ticks rows in the list and presses
 * start, and the window walks the ticked rows one at a time, measuring each on one of two
 * instrument inputs and storing the reading in that row's result slot. onStart starts a worker
 * thread on DoCheck and picks the first row through SetNextStep, and StartIzmeritel configures
 * input 1 for row 1 and input 2 for every other row. ReceiveMsg takes each reply, converts it to
 * Uizm, switches the input range when needed and sends the next request at once, while DoCheck
 * re-sends only when nothing has reset startTime_ for 10 seconds. onSave writes Uizm into the slot
 * chosen by bStep and iStep2 and moves on through GoNextStep, and the run stops itself when no
 * ticked row is left. OnAnnotation and CalcParam separately find where the plotted curve crosses a
 * level 3 dB below its peak.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using proc_func_const;
using DrvRetHF64;
using FontWeights = System.Windows.FontWeights;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Логика взаимодействия для check_27.xaml
    /// </summary>
    public partial class check_27 : CheckMain
    {
        #region Property
        //  значение задаётся в программе 
        private double _Uizm2;
        /// <summary>
        /// Plain store with no display refresh, unlike Uizm; this class only sets it to
        /// double.MinValue in the command-80 reset of ReceiveMsg.
        /// </summary>
        public double Uizm2
        {
            get { return _Uizm2; }
            set
            {
                _Uizm2 = value;
            }
        }

        //  измеренное напряжение
        private double _Uizm;
        /// <summary>
        /// Measured voltage of the current row; double.MinValue is the "not measured" marker that
        /// onSave turns into "не изм.". Each set also calls proc.UpdateDataFrameworkElement on
        /// tbUizm.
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

        //  частота на выходе генератора
        private double _Fizm;
        /// <summary>
        /// Generator output frequency shown in tbFout; the generator branch of onStart sets it to
        /// Fкч, and double.MinValue clears it on start, stop and in the non-generator mode.
        /// </summary>
        public double Fout
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }

        //  значение задаётся в программе 
        private double _Iizm;
        /// <summary>
        /// Plain store with no display refresh; the constructor initializes it to double.MinValue
        /// and nothing else here changes it.
        /// </summary>
        public double Iizm
        {
            get { return _Iizm; }
            set
            {
                _Iizm = value;
            }
        }


        //  напряжение на выходе генератора
        private double _Uout;
        /// <summary>
        /// Generator output voltage shown in tbUout: 1.4 by default and in the generator branch of
        /// onStart, 0.5 + UstepH = 0.525 after the command-80 reset, double.MinValue when cleared.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }
        
        #endregion  //  Property



        #region Field

        /// <summary>
        /// Highest row index a run may reach; GoNextStep stops the run when the next ticked row is
        /// above 27, and onStart refuses to start in that case.
        /// </summary>
        private const byte iStepMax = 27;

        //  шаг на который меняется напряжение
        private const double UstepH = 0.025;
        private const double UstepL = 0.005;

        //  пределы измерения Uout
        private static double Umin = Constants.MIN_U_GEN_1, Umax = Constants.MAX_U_GEN_1;

        /// <summary>
        /// Signed voltage step: onStart sets it to +UstepH (0.025) for each run and the command-80
        /// reset to −0.025, and the reset passes it as oParam1 to its recursive ReceiveMsg call.
        /// </summary>
        private double Ustep = 0.02;

        //  пределы измерения Fout
        private static double Fmin = Constants.MIN_FREQ_GEN_1, Fmax = Constants.MAX_FREQ_GEN_1;
        private static double Fstep = 1;

        private double dFtek;

        //  текущий шаг проверки
        protected byte iCount;

        //  состояние цифровых входов
        private volatile byte D1, D2;

        //  счётчик шагов
        private int lStep;

        /// <summary>
        /// Result fields that onStart resets to double.MinValue on every start and stop.
        /// </summary>
        private double Fверх;
        private double Fниз;
        private double Fср;
        private double Fширина;

        private volatile bool boReady;

        private byte bCount;
        private volatile bool boFirst;

        private SolidColorBrush BG_Active_Step = Brushes.Red;

        /// <summary>
        /// Set once a digital-input report (message 190, command 44) has been decoded; the start
        /// path of onStart clears it before a run.
        /// </summary>
        private bool boSetD;

        private double dUped;

        //  центральная частота полосы 
        public double dFpolosa_Central;

        //  левая частота среза 
        public double dFpolosa_Left;

        //  правая частота среза 
        public double dFpolosa_Right;

        //  ширина полосы 
        public double dFpolosa;

        private int iCountD;

        /// <summary>
        /// Command count captured from CountCommands in the constructor; SetParam passes it to
        /// AddElements, so the list is built for the count seen when the window was created.
        /// </summary>
        private int TekCountCommands;

        private bool boFirstD;

        private double Fн1;
        private double Fв1;

        private double Uф_вых_сраб;

        #endregion Field


        /// <summary>
        /// запущен процесс измерения
        /// </summary>
        private bool _Start_Stop;

        /// <summary>
        /// запущен процесс измерения
        /// </summary>
        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }


        /// <summary>
        /// Run flag read by ReceiveMsg outside its Dispatcher.Invoke blocks and toggled by onStart;
        /// Start_Stop mirrors it for the start/stop button.
        /// </summary>
        private volatile bool boStart_Stop;


        /// <summary>
        /// счётчик посылок запроса
        /// </summary>
        private volatile uint ui32_GenSend;

        private volatile uint ui32_MultGet;

        /// <summary>
        /// Incremented together with ui32_GenSend on every timed re-send in DoCheck.
        /// </summary>
        private volatile uint ui32_MultSendGet;

        private volatile bool boReadyRead_Ampl;

        /// <summary>
        /// Gate for DoCheck: raised only when 10 seconds pass with measuring enabled and startTime_
        /// not refreshed, and lowered inside the send, so each timeout yields one re-send.
        /// </summary>
        private volatile bool boReadySend_Gen;

        //  поток в котором измеряем
        private Thread ThreadCheck;
        /// <summary>
        /// Ends the DoCheck loop; onStart clears it just before creating the thread and sets it on
        /// every stop path.
        /// </summary>
        private volatile bool boStopCheck;
        /// <summary>
        /// Pauses DoCheck without ending it. While false the loop keeps resetting startTime_, so
        /// the 10-second timeout only counts time with measuring enabled; hand-sent requests lower
        /// it around the send.
        /// </summary>
        private volatile bool boStartCheck;
        /// <summary>
        /// Time of the last request; every path that sends SendMsg(20, 45) or SendMsg(80, 45)
        /// resets it, which pushes DoCheck's timeout back.
        /// </summary>
        private DateTime startTime_;
        private bool boGetTime;

        //  веденное значение
        private SolidColorBrush BG_tb = Brushes.PowderBlue;
        /// <summary>
        /// BG_tb_ and FG_tb_ colour both result cells of the active row in UpdateListView; BG_tb
        /// and FG_tb then override the one cell picked by iStep2.
        /// </summary>
        private SolidColorBrush BG_tb_ = Brushes.Blue;
        private SolidColorBrush FG_tb = Brushes.Red;
        private SolidColorBrush FG_tb_ = Brushes.Blue;

        /// <summary>
        /// конструктор
        /// </summary>
        public check_27()
        {
            // The command count is taken before anything else; SetParam later builds the list rows
            // with it.
            TekCountCommands = CountCommands;
            // Bindings in the XAML resolve against this window's own properties.
            this.DataContext = this;
            // 1700 result slots; SetStr and SetParam address a row's two cells as 1 + 2·index and
            // 2 + 2·index, so row index 3 uses slots 7 and 8.
            _Param = new string[1700];

            //  значение поумолчанию
            Uout = 1.4;

            InitializeComponent();
            sbRetomHFConnect = this.spButton;

            // Calls BindConv whenever the list's container generator is producing row containers
            // or has finished.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);

            // All readings start at double.MinValue; Uout is set again to 1.4 after
            // InitializeComponent, when tbUout exists for its setter to refresh.
            Fout = Iizm = Uizm = double.MinValue;
            Uout = 1.4;
            // −1 means no active row; the bStep setter already forces iStep2 to −1, and the next
            // line repeats that explicitly.
            bStep = -1;
            iStep2 = -1;
            // With bStep −1 and no run this enables Ok and Cancel and disables Next and Save.
            SetEnableDisableButton();
        }

        /// <summary>
        /// метод обработчик события изменения состояния генератора контейнеров списка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void StatusChangedEventHandler(object sender, System.EventArgs e)
        {
            // Acts only while containers are being generated or are done, so BindConv runs when
            // row elements can exist.
            if (lstw != null)
                if ((lstw.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) ||
                    (lstw.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
        }


        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="Mediator">Сoordinator for inter-object communication </param>
        public check_27(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);
            // Both the bound property and the volatile flag start in the stopped state.
            Start_Stop = boStart_Stop = false;

            //  установить тип регистрируемых данных
            oxypGraphAFC_check26.ReesterTypeRecord = 3;

            //  проверим оси координат
            if (oxypGraphAFC_check26.AssertAxes())
            //  если оси есть, значит они проверены (обязательно для дальнейшего использования)
            {
                // Axis 0 is the voltage axis (0–10 В) and axis 1 the frequency axis (0–1.2 MHz);
                // OnAnnotation uses axis 1's actual range as the ends of its level line, and
                // CalcParam uses axis 0's title as the unit in the annotation label.
                oxypGraphAFC_check26.mm.Model.Axes[0].Title = "В";
                oxypGraphAFC_check26.mm.Model.Axes[0].Maximum = 10;
                oxypGraphAFC_check26.mm.Model.Axes[0].Minimum = 0;

                oxypGraphAFC_check26.mm.Model.Axes[1].Title = "Гц";
                oxypGraphAFC_check26.mm.Model.Axes[1].Maximum = 1.2e+06;
                oxypGraphAFC_check26.mm.Model.Axes[1].Minimum = 0;
            }
        }

        /// <summary>
        /// обработчик нажатия кнопки 'Ок'
        /// </summary>
        /// <param name="sender">объект вызвавший данное событие</param>
        /// <param name="e">аргументы события клик по кнопке мыши</param>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both the WPF DialogResult and the base Result to true before closing.
            DialogResult = Result = true;
            this.Close();
        }


        /// <summary>
        /// обработка сообщений от прибора
        /// </summary>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="oParam1"></param>
        /// <param name="oParam2"></param>
        /// <param name="oParam3"></param>
        /// <param name="oParam4"></param>
        /// <param name="oParam5"></param>
        /// <param name="oParam6"></param>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message first; the rest runs only while the window is
            // visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (this.IsVisible == false) return;
            // Type codes of oParam1 and oParam3 guard the unboxing casts below; a null parameter
            // gives TypeCode.Empty and matches no branch.
            TypeCode tcp1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tcp3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            switch (message)
            {
                // Control messages: command 24 re-sends the measurement request for the current
                // input, and command 80 with parameter 3 resets the voltage values and then
                // re-enters with command 24.
                case 100000:
                    if (command == 24)
                    {
                        // boStartCheck is lowered for the send and raised again with a fresh
                        // startTime_, which restarts DoCheck's 10-second timeout.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            boStartCheck = false;
                            // Row 1 is measured on input 1 (request 20, 45) and every other row on
                            // input 2 (request 80, 45); DoCheck, GoNextStep and onStart make the
                            // same choice.
                            if (bStep == 1)
                            {
                                SendMsg(20, 45);
                            }
                            else
                            {
                                SendMsg(80, 45);
                            }
                            boStartCheck = true; startTime_ = DateTime.Now;
                        }));
                    }
                    else if (command == 80)
                    {
                        int iParam = 0;
                        // Only a boxed int is read; any other type leaves iParam at 0 and the
                        // command does nothing.
                        if (tcp1 == TypeCode.Int32) iParam = (int)oParam1;
                        if (iParam == 3)
                        {
                            // Worked values: Ustep becomes −0.025 and Uout 0.5 + 0.025 = 0.525;
                            // the recursive call with command 24 then sends a fresh request.
                            Uizm2 = Uizm = double.MinValue;
                            Ustep = -UstepH;
                            Uout = 0.5 + UstepH;
                            ReceiveMsg(100000, 24, Ustep);
                            boStartCheck = true;
                        }
                    }
                    break;

                // Command 77 re-sends the request, but only while visible, running and with an
                // active row.
                case 111:
                    {
                        if (this.IsVisible == false) break;
                        if (boStart_Stop == false) break;
                        if (bStep < 0) break;
                        if (command != 77) break;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            boStartCheck = false;
                            if (bStep == 1)
                            {
                                SendMsg(20, 45);
                            }
                            else
                            {
                                SendMsg(80, 45);
                            }
                            boStartCheck = true; startTime_ = DateTime.Now;
                        }));
                    }
                    break;

                // A reply from input 1 is used only while a run is active and row 1 is current;
                // replies arriving for any other row are dropped here.
                case 121:
                    {
                        if (command != 35) break;

                        if (this.IsVisible == false) break;
                        if (boStart_Stop == false) break;
                        if (bStep < 0) break;
                        // Row 21 is the row SetNextStep makes tbUizm editable for, so no reply
                        // overwrites Uizm while it is current.
                        if (bStep == 21) break;
                        if (bStep != 1) break;
                        {
                            //  результат выполнения
                            double _dU__ = double.MinValue;

                            //  код предела измерения
                            byte bg = 0;
                            if (oParam1 != null)
                            {
                                // A raw ulong is divided by DIV_RMS_ADC1 and square-rooted; a
                                // value 400 times the divisor gives √400 = 20. The ternary always
                                // picks ADC1 here because message is 121.
                                if (tcp1 == TypeCode.UInt64)
                                {
                                    ulong ul = (ulong)oParam1;
                                    _dU__ = Math.Sqrt((double)ul / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                // A double payload is used as the voltage unchanged.
                                if (tcp1 == TypeCode.Double)
                                {
                                    _dU__ = (double)oParam1;
                                }
                                // The rest runs on the window's thread, since it writes bound
                                // properties and may restart the input.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Uizm = _dU__;
                                    bool boSetDataPoint = false;
                                    //  установить необходимый предел измерения
                                    //  при необходимости
                                    if (drv != null)
                                    {
                                        // Reads the range code input 1 currently uses from the
                                        // driver's CDrvRetom parameter block.
                                        RetomHF64_Parameters retomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                                        if (retomHF64_Parameters_ != null)
                                            if (retomHF64_Parameters_.ADC1.ParamADC.bPredel != null)
                                            {
                                                bg = retomHF64_Parameters_.ADC1.ParamADC.bPredel.Value;
                                                // oParam3 carries the range code the reading came
                                                // with. When it differs from the driver's current
                                                // code, the reading is dropped (Uizm back to
                                                // double.MinValue), a new request goes out and the
                                                // lambda returns before iCount is reset.
                                                if (oParam3 != null)
                                                    if (tcp3 == TypeCode.Byte)
                                                        if ((byte)oParam3 != bg)
                                                        {
                                                            Uizm = double.MinValue;
                                                            SendMsg(20, 45);
                                                            boStartCheck = true; startTime_ = DateTime.Now; return;
                                                        }

                                                // CalcPredelAuto may pick a new range code for Uizm
                                                // and write it into bg; when it returns true, input
                                                // 1 is restarted on that range and the code waits
                                                // before asking again.
                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto(20, Uizm, ref bg, 4, drv))
                                                {
                                                    StartIn1_U(bg, 0, 3);
                                                    proc.ThreadSleep(500, 50, true);
                                                    boSetDataPoint = true;
                                                }
                                            }
                                    }

                                    // Every accepted reply sends the next request at once, so
                                    // measuring runs continuously while the row stays current; the
                                    // fresh startTime_ keeps DoCheck's timeout from firing.
                                    boStartCheck = false;
                                    SendMsg(20, 45);
                                    boStartCheck = true; startTime_ = DateTime.Now;

                                    iCount = 0;
                                }));
                            }
                        }
                    }
                    break;

                // Reply from input 2, used for every active row except 1 and 21. The ulong
                // branch's ternary tests message == 121, which is false in this case, so
                // DIV_RMS_ADC2 is always used.
                case 180:
                    if (command == 35)
                    //  FVD
                    {
                        if (this.IsVisible == false) break;
                        if (boStart_Stop == false) break;
                        if (bStep < 0) break;
                        if (bStep == 21) break;
                        if (bStep == 1) break;
                        {
                            //  результат выполнения
                            double _dU__ = double.MinValue;

                            //  код предела измерения
                            byte bg = 0;
                            if (oParam1 != null)
                            {
                                if (tcp1 == TypeCode.UInt64)
                                {
                                    ulong ul = (ulong)oParam1;
                                    _dU__ = Math.Sqrt((double)ul / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (tcp1 == TypeCode.Double)
                                {
                                    _dU__ = (double)oParam1;
                                }
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Uizm = _dU__;
                                    bool boSetDataPoint = false;
                                    //  установить необходимый предел измерения
                                    //  при необходимости
                                    if (drv != null)
                                    {
                                        RetomHF64_Parameters retomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                                        if (retomHF64_Parameters_ != null)
                                            if (retomHF64_Parameters_.ADC2.ParamADC.bPredel != null)
                                            {
                                                // Same range check as for input 1, but against
                                                // ADC2's bPredel and re-requesting with 80, 45.
                                                bg = retomHF64_Parameters_.ADC2.ParamADC.bPredel.Value;
                                                if (oParam3 != null)
                                                    if (tcp3 == TypeCode.Byte)
                                                        if ((byte)oParam3 != bg)
                                                        {
                                                            Uizm = double.MinValue;
                                                            SendMsg(80, 45);
                                                            boStartCheck = true; startTime_ = DateTime.Now; return;
                                                        }

                                                // On a range change, input 2 is restarted with the
                                                // new bg and the AC/DC value currently held in
                                                // ADC2's parameters.
                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto(80, Uizm, ref bg, 0, drv))
                                                {
                                                    StartIn2(bg, 0/*по умолчанию*/, retomHF64_Parameters_.ADC2.ParamADC.bPribor_AC_DC.Value, 0, 3, true);
                                                    proc.ThreadSleep(500, 50, true);
                                                    boSetDataPoint = true;
                                                }
                                            }
                                    }

                                    boStartCheck = false;
                                    SendMsg(80, 45);
                                    boStartCheck = true; startTime_ = DateTime.Now;
                                    iCount = 0;
                                }));
                            }
                        }
                    }
                    else if (command == 50)
                    {
                        // Command 50 logs a request line and asks input 2 for data with command
                        // 49.
                        if (this.IsVisible == false) break;

                        {
                            // The log message is queued on Dispatcher.CurrentDispatcher, the
                            // dispatcher of whichever thread is running ReceiveMsg, while the 80,
                            // 49 request is sent synchronously on the window's dispatcher.
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, "запрос данных с оссцил 2");
                            }));

                            Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(80, 49);
                            }));
                        }
                    }
                    break;

                case 190:
                    // The digital inputs arrive as one byte; bits 1 and 2, as proc.GetBit numbers
                    // them, become D1 and D2. A non-byte payload leaves bg at 0, so both read as
                    // off.
                    if (command == 44)
                    {
                        if (oParam1 != null)
                        {
                            TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                            byte bg = 0;
                            if (tc == TypeCode.Byte) { bg = (byte)oParam1; }
                            D1 = (byte)proc.GetBit((uint)bg, 1);
                            D2 = (byte)proc.GetBit((uint)bg, 2);
                            boSetD = true;
                            // The checkboxes change only during a run; the flag is read again
                            // inside the action, so a stop that lands before the action runs
                            // leaves them as the stop path of onStart cleared them.
                            if (boStart_Stop == true)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (boStart_Stop == true) inD1.IsChecked = (D1 == 1) ? true : false;
                                    if (boStart_Stop == true) inD2.IsChecked = (D2 == 1) ? true : false;
                                }));
                            }
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// проверка наличия графика с указанным номером
        /// </summary>
        /// <param name="iSeries"></param>
        /// <returns></returns>
        public bool AssertGraph(int iSeries)
        {
            // True only when the chart model exists and iSeries is a valid index of a non-null
            // series; callers check this before casting a series to LineSeries.
            return oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null &&
                iSeries >= 0 && oxypGraphAFC_check26.mm.Model.Series.Count > iSeries && oxypGraphAFC_check26.mm.Model.Series[iSeries] != null;
        }


        /// <summary>
        /// устанавливаем название графика
        /// </summary>
        /// <param name="iNumGraph"></param>
        /// <returns></returns>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // iNumGraph is 1-based: series iNumGraph − 1 gets stTitle and every other series an
            // empty title. That titled series is the one OnAnnotation and CalcParam pick. Returns
            // 0, or −1 when the series does not exist.
            if (AssertGraph(iNumGraph - 1))
            {
                // An empty title is replaced by "текущий", so the chosen series always ends up
                // titled; SetNextStep passes two spaces, which is not empty and is kept.
                if (stTitle == string.Empty || stTitle == "") { stTitle = "текущий"; }

                if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null)
                {
                    for (int iNum = 0; iNum < oxypGraphAFC_check26.mm.Model.Series.Count; iNum++)
                    {
                        if (AssertGraph(iNum))
                        {
                            ((OxyPlot.Series.LineSeries)oxypGraphAFC_check26.mm.Model.Series[iNum]).Title = (((iNumGraph - 1) == iNum) ? stTitle : string.Empty);
                        }
                    }
                }
                return 0;
            }
            return -1;
        }


        /// <summary>
        /// установка аннотаций
        /// </summary>
        void OnAnnotation()
        {
            // Results are reset first, so an early exit or a caught exception leaves all four at
            // double.MinValue.
            dFpolosa_Central =
            dFpolosa_Left =
            dFpolosa_Right =
            dFpolosa = double.MinValue;

            if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null &&
                oxypGraphAFC_check26.mm.Model.Series.Count > 0)
            {
                // Any exception, for example when annotation 0 is not a LineAnnotation, is
                // swallowed before the results are assigned, so they stay at double.MinValue.
                try
                {
                    // Picks the first series that has points and a non-empty title; if none
                    // qualifies, ser ends as the last series visited.
                    OxyPlot.Series.LineSeries ser = (OxyPlot.Series.LineSeries)oxypGraphAFC_check26.mm.Model.Series[0];
                    foreach (var item in oxypGraphAFC_check26.mm.Model.Series)
                    {
                        ser = (OxyPlot.Series.LineSeries)item;
                        if (ser.Points.Count > 0)
                            if (ser.Title != string.Empty)
                            { break; }
                    }


                    if (ser.Points.Count > 0 && oxypGraphAFC_check26.mm.Model.Axes.Count > 1)
                    {
                        OxyPlot.ScreenPoint startPoint = new OxyPlot.ScreenPoint(ser.Points[0].X, ser.Points[0].Y);

                        if (oxypGraphAFC_check26.mm.Model.Annotations != null && oxypGraphAFC_check26.mm.Model.Annotations.Count > 0)
                        {
                            // The level line runs at annotation 0's Y across axis 1's actual
                            // minimum to maximum; each pair of consecutive curve points forms a
                            // segment tested against it with proc.Crossing.
                            OxyPlot.ScreenPoint startPoint_ = new OxyPlot.ScreenPoint(oxypGraphAFC_check26.mm.Model.Axes[1].ActualMinimum, (oxypGraphAFC_check26.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y);
                            OxyPlot.ScreenPoint endPoint_ = new OxyPlot.ScreenPoint(oxypGraphAFC_check26.mm.Model.Axes[1].ActualMaximum, (oxypGraphAFC_check26.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y);
                            List<OxyPlot.ScreenPoint> result_ = new List<OxyPlot.ScreenPoint>();

                            for (int i = 1; i < ser.Points.Count; i++)
                            {
                                OxyPlot.ScreenPoint endPoint = new OxyPlot.ScreenPoint(ser.Points[i].X, ser.Points[i].Y);
                                OxyPlot.ScreenPoint result;
                                if (proc.Crossing(startPoint, endPoint, startPoint_, endPoint_, out result))
                                {
                                    result_.Add(result);
                                }
                                startPoint = endPoint;
                            }

                            // At least two crossings are needed; the first and last become the
                            // band edges and inner crossings are ignored. Example: crossings at
                            // 2800 and 3400 give width 600 and centre 2800 + 300 = 3100.
                            if (result_.Count > 1)
                            {
                                dFpolosa_Left = result_[0].X;
                                dFpolosa_Right = result_[result_.Count - 1].X;
                                dFpolosa = result_[result_.Count - 1].X - result_[0].X;

                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                            }
                            else
                                dFpolosa_Central =
                                dFpolosa_Left =
                                dFpolosa_Right =
                                dFpolosa = double.MinValue;

                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Analyses the active curve: U gets its highest Y, the level line moves to dY,
        /// OnAnnotation finds the crossings, and dFн and dFв receive the left and right band edges.
        /// All three outputs stay double.MinValue when there is no chart, no points or an
        /// exception.
        /// </summary>
        private void CalcParam(out double U, out double dFн, out double dFв)
        {
            double dVal = double.MinValue;
            dFв = dVal;
            dFн = dVal;
            U = dVal;


            if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null &&
                oxypGraphAFC_check26.mm.Model.Series.Count > 0)
            {
                try
                {
                    double Y_max = 0;
                    double Y_min = 0;

                    OxyPlot.Series.LineSeries ser = (OxyPlot.Series.LineSeries)oxypGraphAFC_check26.mm.Model.Series[0];
                    foreach (var item in oxypGraphAFC_check26.mm.Model.Series)
                    {
                        ser = (OxyPlot.Series.LineSeries)item;
                        if (ser.Points.Count > 0)
                            if (ser.Title != string.Empty)
                            { break; }
                    }

                    if (ser.Points.Count > 0 && oxypGraphAFC_check26.mm.Model.Axes.Count > 1)
                    {
                        // Both extremes start from the first point, so a curve with a single point
                        // still gives valid values.
                        Y_min =
                        Y_max = ser.Points[0].Y;
                        for (int i = 1; i < ser.Points.Count; i++)
                        {
                            if (ser.Points[i].Y >= Y_max) Y_max = ser.Points[i].Y;
                            if (ser.Points[i].Y <= Y_min) Y_min = ser.Points[i].Y;
                        }

                        double dY = 0;
                        int iCorrect = 1;
                        bool MaxMin = true; //  если измеряли на выходе генератора то true, иначе false

                        U = Y_max;

                        //  уровень на 3dB от max
                    if (iCorrect == 1)
                        {
                            if (MaxMin)
                            {
                            // The maximum is turned into dB, 3 dB is subtracted, and the result is
                            // turned back into volts. This gives the level of the band-edge line.
                            // MaxMin and iCorrect are constants, so only this branch runs.
                            dY = proc.ConvertVTodB(proc.ConvertVTodB(Y_max, 6, 75, 1, 400) - 3, 106, 75, 1, 400);
                            }
                            else
                            {
                            dY = Y_max - 3;                            
                            }
                        }
                    //  уровень на 3dB от min
                    else
                        {
                            if (MaxMin)
                            {
                            dY = proc.ConvertVTodB(proc.ConvertVTodB(Y_min, 6, 75, 1, 400) + 3, 106, 75, 1, 400);
                            }
                            else
                            {
                            dY = Y_min + 3;                            
                            }
                        }

                        

                        (oxypGraphAFC_check26.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y = dY;
                        // The level becomes annotation 0's label with two decimals and axis 0's
                        // title as unit; a level of 0.7 reads "0.70 В".
                        oxypGraphAFC_check26.mm.Model.Annotations[0].Text = ((oxypGraphAFC_check26.mm.Model.Annotations[0] as OxyPlot.Annotations.LineAnnotation).Y).ToString(string.Format("0.00 {0}", oxypGraphAFC_check26.mm.Model.Axes[0].Title));
                        // OnAnnotation reads annotation 0's Y, so the level has to be set before
                        // this call.
                        OnAnnotation();

                        //  заполним результат измерения
                        dFв = dFpolosa_Right;
                        dFн = dFpolosa_Left;
                        // Redraws with the moved line; onStart passes true instead after clearing
                        // the points.
                        oxypGraphAFC_check26.mm.Model.RefreshPlot(false);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// остановка потока измерения
        /// </summary>
        public override void RequestStopAllThread()
        {
            // The flag lets DoCheck leave its loop; Join waits up to 100 ms for that before Abort
            // is called, and the field is cleared so the next run creates a new thread.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }


        /// <summary>
        /// цикл периодического запроса измерений
        /// </summary>
        public void DoCheck()
        {
            // Worker loop started by onStart: it sends a request only when 10 seconds pass since
            // startTime_ while boStartCheck is set.
            double dSecondDelay = 10;

            startTime_ = DateTime.Now;
            while (boStopCheck == false)
            {
                // While paused, startTime_ is kept current, so the timeout starts from zero once
                // measuring resumes.
                if (boStartCheck == false)
                {
                    proc.ThreadSleep(20, 50, false);
                    startTime_ = DateTime.Now;
                    continue;
                }

                // Example: with the last request at t = 0 and no reply, the condition turns true
                // just after 10 s and one re-send follows.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > dSecondDelay)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }

                if (boReadySend_Gen == false)
                {
                    proc.ThreadSleep(40, 50, false);
                    continue;
                }

                // The send runs on the window's thread; boReadySend_Gen is cleared first, so the
                // next re-send needs another full timeout.
                Dispatcher.Invoke(new Action(() =>
                {
                    boReadySend_Gen = false;
                    if (bStep == 1)
                    {
                        SendMsg(20, 45);
                    }
                    else
                    {
                        SendMsg(80, 45);
                    }
                    ui32_GenSend++;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                }));
            }
        }

        /// <summary>
        /// определяет следующий шаг проверки
        /// </summary>
        private void GoNextStep()
        {
            //  останавливаем измерение
            boStartCheck = false;


            // SetNextStep finds the next ticked row after the current one and already sets bStep
            // and the selection; with none left, or past iStepMax, the run is stopped through
            // onStart and the worker is told to finish.
            bStep = SetNextStep(bStep);
            if (bStep < 0 || bStep > iStepMax)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                return;
            }
            bCount = 0;

            SetFout();

            // Readings from the previous row are cleared before the new row's input is started.
            Uizm = double.MinValue;
            Uф_вых_сраб = double.MinValue;
            startTime_ = DateTime.Now;

            // Configures input 1 for row 1 and input 2 for any other row, then the first request
            // for the new row goes out.
            StartIzmeritel(bStep, iStep2);

            if (bStep == 1)
            {
                SendMsg(20, 45);
            }
            else
            {
                SendMsg(80, 45);
            }

            // Measuring resumes only after the input is configured and the first request is sent.
            boStartCheck = true;
            proc.ThreadSleep(20, 50, false);
        }

        /// <summary>
        /// поиск следующего отмеченного шага
        /// </summary>
        /// <param name="iStep"></param>
        /// <returns></returns>
        private int SetNextStep(int iStep)
        {
            // Takes the first item with cbC set whose index is above iStep, so SetNextStep(−1)
            // finds the first ticked row. It selects and scrolls to that row, sets bStep and shows
            // the connection prompt; with nothing left it clears the selection. Returns the row
            // index or −1.
            tbUizm.IsReadOnly = true;
            iCountD = 0;
            int iInRange = -1;
            string st_Col_1 = string.Empty;
            string st_Col_2 = string.Empty;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListParamProverka_check_27 pp = lstw.Items[i] as ListParamProverka_check_27;
                    // iInRange < 0 keeps the first match; later ticked rows are still visited but
                    // not taken.
                    if (iInRange < 0 && i > iStep && pp != null && pp.cbC == true)
                    {
                        iInRange = i;
                        st_Col_1 = pp.Col_1;
                        st_Col_2 = pp.Col_2;
                    }
                }
                bStep = iInRange;
                lstw.SelectedIndex = iInRange;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }


            if (iInRange >= 0)
            {
                // Makes series 0 the active curve by giving it a non-empty title of two spaces.
                SetTitleActiveGraph(1, "  ");

                // The prompt is modal, so measuring is paused while it is open and restored to its
                // earlier state afterwards.
                bool b = boStartCheck;
                boStartCheck = false;

                // The prompt names the row's Col_1 and Col_2; row 1 uses the label "Вход 1" and
                // every other row "Uнч".
                string stT1 = "Uнч";
                if (bStep == 1)
                    stT1 = "Вход 1";

                string stP_1 = string.Format("Подключите {2} к {0} {1}", st_Col_1, st_Col_2, stT1);

                // Row 21 is read by the operator: the prompt asks for the value to be typed, and
                // tbUizm becomes editable until the next search.
                if (bStep == 21)
                {
                    stP_1 = "Запишите показания 'БП, дел' в ячейку 'Измеряем'";
                    tbUizm.IsReadOnly = false;
                }

                MessageBoxEx.Show(stP_1, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information);

                boStartCheck = b;
            }
            else
            {
                iStep2 = -1;
                if (lstw != null)
                {
                    // Selecting item 1 and then clearing the selection scrolls the list near its
                    // top before nothing is left selected.
                    lstw.SelectedIndex = 1;
                    lstw.ScrollIntoView(lstw.SelectedItem);

                    lstw.SelectedIndex = -1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.UnselectAll();
                }
            }


            SetEnableDisableButton();

            return iInRange;
        }

        /// <summary>
        /// Start/stop toggle: each call flips boStart_Stop, then runs the start path or the stop
        /// path. When no ticked row is found, the start path calls itself to stop at once; other
        /// failures queue the stop through Dispatcher.BeginInvoke.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            tbUizm.IsReadOnly = true;
            // Ok, Cancel and the scheme group are enabled only while stopped.
            gb_TypeShema.IsEnabled = ((btnOk.IsEnabled = btnCancel.IsEnabled = !boStart_Stop));
            // The backing field is written directly, so the Start_Stop setter's refresh of
            // btnStartStop is not run; the button state is set on the next line.
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            lstw.IsEnabled = !boStart_Stop;

            Check_Enable(!boStart_Stop);
            ReverseCheck.IsEnabled = !boStart_Stop;
            // Per-run state is reset on both start and stop.
            lStep = 0;
            Fверх =
            Fниз =
            Fср =
            Fширина = double.MinValue;

            iCount = 0;
            bCount = 0;

            Uizm = Uф_вых_сраб = double.MinValue;

            Uout = Fout = double.MinValue;

            // The chart is hidden and emptied, and the level label cleared, before each run and
            // after each stop.
            if (oxypGraphAFC_check26 != null)
            {
                oxypGraphAFC_check26.Visibility = System.Windows.Visibility.Hidden;
                oxypGraphAFC_check26.ClearPointsAllGraph();
                if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null)
                {
                    if (oxypGraphAFC_check26.mm.Model.Annotations != null && oxypGraphAFC_check26.mm.Model.Annotations.Count > 0)
                    { oxypGraphAFC_check26.mm.Model.Annotations[0].Text = ""; }
                    oxypGraphAFC_check26.mm.Model.RefreshPlot(true);
                }
            }

            if (boStart_Stop)
            {
                //  найдем первый встретившийся шаг
                bStep = SetNextStep(-1);
                // No ticked row: warn, flip back to stopped through the recursive call (sender is
                // this, so StopOut2 is skipped) and clear the selection.
                if (bStep < 0 || bStep > iStepMax)
                {
                    //  защита - если нет настроек 
                    MessageBox.Show("Не выбран узел для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop);
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }

                SetParamRetom(null);

                // The row found above only proves one exists; bStep returns to −1 and the first
                // row is searched again once the worker is running.
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();

                double iSecondDelay = 5;
                DateTime dt = DateTime.Now;
                // Spins without sleeping for up to 5 seconds until the thread reports alive,
                // writing a console line on every pass.
                while (ThreadCheck.IsAlive == false)
                {
                    if ((DateTime.Now - dt).TotalMilliseconds / 1000 > iSecondDelay)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                if (ThreadCheck.IsAlive)
                {
                    // Marks every ticked row "не изм." in the column for the chosen mode before
                    // the first measurement.
                    ClearLV();

                    boStartCheck = false;

                    boSetD = false;
                    boFirst = true;

                    Ustep = UstepH;
                    bCount = 0;

                    //  по умолчанию
                    iStep2 = (rbGen1_4.IsChecked == true) ? 0 : 1;

                    //  найдем первый встретившийся шаг
                    bStep = SetNextStep(-1);
                    // If the second search finds nothing, measuring and the worker are stopped, a
                    // log message is queued and the toggle back to stopped runs later on the
                    // dispatcher.
                    if (bStep == -1)
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "ch27 проверка не запустилась. Нет пунктов для проверки "); }));
                        RequestStopAllThread();
                        Dispatcher.BeginInvoke(new Action(() => { onStart(null, null); bStep = -1; iStep2 = -1; lstw.SelectedIndex = -1; }));
                        return;
                    }



                    // If the input for the first row cannot be started, the stop is queued the
                    // same way, and that stop path calls RequestStopAllThread.
                    if (StartIzmeritel(bStep, iStep2) == false)
                    {
                        Dispatcher.BeginInvoke(new Action(() => { onStart(null, null); bStep = -1; iStep2 = -1; lstw.SelectedIndex = -1; }));
                        return;
                    }

                    // With rbGen1_4 checked, output 1 is driven at Fкч and 1.4 V and results go to
                    // column 0; no request is sent here, so the first one comes from DoCheck's
                    // timeout unless a message triggers one sooner. Otherwise generator values are
                    // cleared, results go to column 1 and the first request is sent at once.
                    if (rbGen1_4.IsChecked == true)
                    {
                        SetFout();

                        Fout = 3120;
                        // Fкч is set to 3120 in SetParam.
                        Fout = Fкч;
                        Uout = 1.4;

                        iStep2 = 0;
                        StartOut1(Fout, Uout, 1, 0, 0);

                        //  ждём установки
                        proc.ThreadSleep(500, 50, false);
                    }
                    else
                    {
                        //  реальный режим
                        Uizm = Uф_вых_сраб = double.MinValue;
                        Uout = Fout = double.MinValue;

                        iStep2 = 1;

                        if (bStep == 1)
                        {
                            SendMsg(20, 45);
                        }
                        else
                        {
                            SendMsg(80, 45);
                        }
                    }

                    SetEnableDisableButton();

                    // Measuring is enabled last, after the inputs and the generator are
                    // configured.
                    boStartCheck = true;
                    return;
                }
                else
                {
                    // The worker thread never came alive: everything is stopped and the toggle
                    // back is queued as in the other failure paths.
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "проверка не запустилась"); }));
                    RequestStopAllThread();
                    Dispatcher.BeginInvoke(new Action(() => { onStart(null, null); bStep = -1; iStep2 = -1; lstw.SelectedIndex = -1; }));
                    return;
                }
            }
            else
            {
                tbUizm.IsReadOnly = true;
                // StopOut2 is skipped when onStart called itself with this as sender, which the
                // start path does when no ticked row was found.
                if (!object.Equals(sender, this)) StopOut2(1, 15);

                lstw.SelectedIndex = -1;
                bStep = -1;
                iStep2 = -1;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                // Stops the worker, both inputs, automatic digital-input reports and output 1,
                // then clears the readings and indicators.
                RequestStopAllThread();

                StopIn2();
                StopIn1();
                Digital_IN_AutoSendDataToComputer(false);

                StopOut1();

                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Uizm = Uф_вых_сраб = double.MinValue;
                Uout = Fout = double.MinValue;



                // Clearing and restoring the container style makes the rows re-apply it with bStep
                // now −1, and bindings on bStep are notified.
                UpdateListView();
                {
                    //  перезагрузить
                    Style st = lstw.ItemContainerStyle;
                    lstw.ItemContainerStyle = null;
                    lstw.ItemContainerStyle = st;
                    NotifyPropertyChanged("bStep");
                }
            }
        }

        /// <summary>
        /// запуск измерителя для шага
        /// </summary>
        /// <param name="iStep"></param>
        /// <returns></returns>
        private bool StartIzmeritel(int iStep, int iStep3)
        {
            //  выбираем режим входа
            byte busArinc429SL = 0;
            // Rows 0, 2, 3, 4 and 24 start input 2 with busArinc429SL set to 1, other rows with 0;
            // the value goes in the argument position where ReceiveMsg passes ADC2's
            // bPribor_AC_DC.
            if (iStep == 0 ||
                iStep == 2 ||
                iStep == 3 ||
                iStep == 4 ||
                iStep == 24) busArinc429SL = 1;

            //  если проверям первый
            if (iStep == 1)
                /*используем вход типа АЦП*/
                return StartIn1_U(1, 0, 3);

            // Row 1 uses input 1 through StartIn1_U and returns its result; every other row starts
            // input 2 with range code 1.
            return StartIn2(1, 0, busArinc429SL, 0, 3, true);
        }

        /// <summary>
        /// задаём напряжение и частоту генератора
        /// </summary>
        private void SetFout()
        {
        }

        /// <summary>
        /// загрузка параметров в список
        /// </summary>
        /// <param name="Data_"></param>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            // The base class loads Data_ first; the list is then filled from the loaded slots.
            base.SetParam(Data_);
            if (lstw == null) return;

            // Generator frequency used when a run starts in generator mode.
            Fкч = 3120;

            ANKA_AVPA_PRM_Param_check_27_R _lstParamSet = (ANKA_AVPA_PRM_Param_check_27_R)lstw.DataContext;
            if (_lstParamSet != null)
            {
                // Creates the rows from CommandFreq and the command count captured in the
                // constructor.
                _lstParamSet.AddElements(CommandFreq, TekCountCommands);

                foreach (ListParamProverka_check_27 pp in _lstParamSet.Where(pp => pp != null))
                {
                    // Row bNum reads slots 2·bNum − 1 and 2·bNum; for bNum 3 that is slots 5 and
                    // 6.
                    pp.Col_4 = GetParam((uint)(1 + ((pp.bNum - 1) * 2)));
                    pp.Col_5 = GetParam((uint)(2 + ((pp.bNum - 1) * 2)));
                }
            }
        }

        /// <summary>
        /// обновление значений списка
        /// </summary>
        public void UpdateLV()
        {
            // Re-reads Col_4 and Col_5 from the slots, then re-highlights the rows; onSave and
            // onNext call it so written text becomes visible.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_check_27_R _lstParamSet = (ANKA_AVPA_PRM_Param_check_27_R)lstw.DataContext;
                if (_lstParamSet != null)
                {
                    foreach (ListParamProverka_check_27 pp in _lstParamSet.Where(pp => pp != null))
                    {
                        pp.Col_4 = GetParam((uint)(1 + ((pp.bNum - 1) * 2)));
                        pp.Col_5 = GetParam((uint)(2 + ((pp.bNum - 1) * 2)));
                    }
                }
                UpdateListView();
            }
        }

        /// <summary>
        /// очистка отмеченных строк
        /// </summary>
        public void ClearLV()
        {
            // Writes "не изм." into one slot per ticked row: column 0 when rbGen1_4 is checked,
            // otherwise column 1. It addresses by list position i (slot col + 1 + 2·i) while
            // SetParam addresses by bNum, so the two meet when bNum is i + 1.
            if (lstw == null) return;
            ANKA_AVPA_PRM_Param_check_27_R _lstParamSet = (ANKA_AVPA_PRM_Param_check_27_R)lstw.DataContext;
            if (_lstParamSet == null) return;
            for (int i = 0; i < _lstParamSet.Count; i++)
            {
                ListParamProverka_check_27 pp = _lstParamSet[i];

                if (pp == null) continue;
                if (pp.cbC == false) continue;

                SetStr(i, "не изм.", rbGen1_4.IsChecked == true ? 0 : 1);
            }

            UpdateLV();
        }

        /// <summary>
        /// запись одной строки
        /// </summary>
        /// <param name="index"></param>
        /// <param name="str"></param>
        /// <param name="twoindex"></param>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            // twoindex −1 writes both slots of a row, while 0 or 1 writes one; index 4 with
            // twoindex 1 gives slot 2 + 8 = 10.
            if (twoindex == -1)
            {
                SetParam((uint)(1 + (index * 2)), str);
                SetParam((uint)(2 + (index * 2)), str);
            }
            else
            {
                SetParam((uint)((twoindex + 1) + (index * 2)), str);
            }
        }

        /// <summary>
        /// выгрузка параметров из списка
        /// </summary>
        /// <returns></returns>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            // Copies each row's Col_4 and Col_5 back into slots 2·bNum − 1 and 2·bNum before the
            // base class builds the result.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_check_27_R _lstParamSet = (ANKA_AVPA_PRM_Param_check_27_R)lstw.DataContext;
                if (_lstParamSet != null)
                {
                    foreach (ListParamProverka_check_27 pp in _lstParamSet.Where(pp => pp != null))
                    {
                        SetParam((uint)(1 + ((pp.bNum - 1) * 2)), pp.Col_4);
                        SetParam((uint)(2 + ((pp.bNum - 1) * 2)), pp.Col_5);
                    }
                }
            }
            return base.GetParam();
        }

        /// <summary>
        /// поиск вложенного контрола по имени
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <param name="bSkip"></param>
        /// <returns></returns>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            // Depth-first walk of the visual tree with a stack. bSkip counts matches to pass over:
            // 0 returns the first match, 1 the second. Children are pushed in order and popped in
            // reverse, so the last child's subtree is searched first. Returns null when there are
            // too few matches.
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0) return current;
                    bSkip--;
                }

                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// поиск первого вложенного контрола по имени
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            // Same walk as FindByName with no matches skipped.
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    return current;
                }

                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// поиск вложенного контрола, покраска его и возврат
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <param name="_bStep_"></param>
        /// <returns></returns>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            // Walks in the same order and colours each TextBox with the name: the first _bStep_
            // matches become transparent, and from then on every match turns light green and
            // becomes the return value, so the last green one is returned. Matches that are not
            // TextBoxes are not counted.
            FrameworkElement _re_ = null;

            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            _re_ = current;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }

                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return _re_;
        }

        private void BindConv()
        {
        }

        /// <summary>
        /// установка параметра конвертера для привязки
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="convParam"></param>
        private void SetBindConvTB(System.Windows.Controls.TextBox tb, string convParam)
        {
            // A WPF Binding cannot be changed once in use, so a new one is built from the old
            // binding's path, converter, element name, mode, trigger and fallback, with convParam
            // as converter parameter, and set in its place. Other settings of the old binding,
            // such as StringFormat or Source, are not carried over.
            if (tb == null) return;
            //
            System.Windows.Data.Binding _binding = BindingOperations.GetBinding(tb, System.Windows.Controls.TextBox.TextProperty);
            if (_binding == null) return;
            //
            System.Windows.Data.Binding _binding1 = new System.Windows.Data.Binding
            {
                Path = _binding.Path,
                Converter = _binding.Converter, ConverterParameter = convParam, /*<--это то что нам надо*/
                ElementName = _binding.ElementName,
                Mode = _binding.Mode,
                UpdateSourceTrigger = _binding.UpdateSourceTrigger,
                FallbackValue = _binding.FallbackValue
            };
            BindingOperations.SetBinding(tb, System.Windows.Controls.TextBox.TextProperty, _binding1);
        }


        /// <summary>
        /// подсветка текущей строки списка
        /// </summary>
        private void UpdateListView()
        {
            // Only rows with a realized container are restyled. Row bStep gets the row highlight,
            // and the cell picked by iStep2 (0 gives the second "tb" found, 1 the first) gets bold
            // text and BG_tb/FG_tb; all other cells go white on black, and every cell stays
            // read-only.
            if (lstw != null)
                for (int iindex = 0; iindex < lstw.Items.Count; iindex++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(iindex) as ListViewItem;
                    if (item != null)
                    {
                        TextBox tbCol_2 = FindByName("tb", item, 1) as TextBox;
                        TextBox tbCol_3 = FindByName("tb", item, 0) as TextBox;

                        SolidColorBrush tbRKP2_Col2_bg = Brushes.White;
                        SolidColorBrush tbRKP2_Col3_bg = Brushes.White;

                        Brush tbRKP2_Col2_fg = Brushes.Black;
                        Brush tbRKP2_Col3_fg = Brushes.Black;

                        FontWeight fw2 = FontWeights.Normal;
                        FontWeight fw3 = FontWeights.Normal;

                        //  формат отображения
                        bool boReadOnly_Col2 = true;
                        bool boReadOnly_Col3 = true;

                        if (iindex == bStep)
                        {
                            //  подсветим
                            tbRKP2_Col2_bg = BG_tb_;
                            tbRKP2_Col2_fg = FG_tb_;
                            tbRKP2_Col3_bg = BG_tb_;
                            tbRKP2_Col3_fg = FG_tb_;

                            switch (iStep2)
                            {
                                case 0:
                                    {
                                        fw2 = FontWeights.Bold;
                                        tbRKP2_Col2_bg = BG_tb;
                                        tbRKP2_Col2_fg = FG_tb;
                                    }
                                    break;

                                case 1:
                                    {
                                        fw3 = FontWeights.Bold;
                                        tbRKP2_Col3_bg = BG_tb;
                                        tbRKP2_Col3_fg = FG_tb;
                                    }
                                    break;
                            }
                        }

                        SetParamElement(tbCol_2, tbRKP2_Col2_bg, tbRKP2_Col2_fg, fw2, boReadOnly_Col2);
                        SetParamElement(tbCol_3, tbRKP2_Col3_bg, tbRKP2_Col3_fg, fw3, boReadOnly_Col3);
                    }
                }
        }

        /// <summary>
        /// установка оформления текстового поля
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="tb_bg"></param>
        /// <param name="tb_fg"></param>
        /// <param name="tb_fw"></param>
        /// <param name="boReadOnly"></param>
        private void SetParamElement(TextBox tb, Brush tb_bg, Brush tb_fg, FontWeight tb_fw, bool boReadOnly = true)
        {
            // Null boxes are ignored; after styling, proc.UpdateDataFrameworkElement is called on
            // the box.
            if (tb == null) return;
            tb.FontWeight = tb_fw;
            tb.Background = tb_bg;
            tb.Foreground = tb_fg;
            tb.IsReadOnly = boReadOnly;
            proc.UpdateDataFrameworkElement(tb);
        }

        /// <summary>
        /// доступность кнопок
        /// </summary>
        private void SetEnableDisableButton()
        {
            // While a row is active or a run is on, Ok and Cancel are disabled and Next and Save
            // enabled; otherwise the reverse.
            bool b = true;
            bool f = true;

            if (bStep >= 0 || boStart_Stop == true)
            {
                b = false;
                f = false;

                btnNext.IsEnabled =
                btnSave.IsEnabled = true;
            }
            else
                btnNext.IsEnabled =
                btnSave.IsEnabled = false;

            btnOk.IsEnabled = b;
            btnCancel.IsEnabled = f;
        }

        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Only moves bStep back by one, never below 0, and updates the buttons.
            if (bStep > 0) bStep--;
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Skips the current row without saving: GoNextStep moves on, then the list is
            // refreshed.
            GoNextStep();
            UpdateLV();
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Uizm is stored as text. If nothing was measured it is still double.MinValue, and
            // the row is marked as not measured. With bStep at −1, SetStr targets slot −1 cast to uint.
            SetStr(bStep, Uizm == double.MinValue ? "не изм." : Uizm.ToString(), iStep2);

            // Shows the saved text, then moves to the next ticked row and refreshes again so the
            // new active row is highlighted.
            UpdateLV();
            GoNextStep();
            UpdateLV();
        }

        /// <summary>
        /// Result column of the active row: 0 or 1 picks the slot within the row and the
        /// highlighted cell, −1 means none. Each set re-highlights the list.
        /// </summary>
        public int iStep2
        {
            get { return _iStep2; }
            set { _iStep2 = value; UpdateListView(); }
        }
        private int _iStep2;

        /// <summary>
        /// Index of the active list row, −1 when none; a negative value also clears iStep2, which
        /// re-highlights the list.
        /// </summary>
        public int bStep
        {
            get { return _bStep; }
            set
            {
                _bStep = value;
                if (_bStep < 0) iStep2 = -1;
            }
        }
        private int _bStep;

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks the radio button for rows 0–3, and rb0 for any other bStep including −1, then
        /// updates the buttons.
        /// </summary>
        private void rb_Set()
        {
            bool bs_rb30 = false;
            bool bs_rb31 = false;
            bool bs_rb32 = false;
            bool bs_rb33 = false;

            switch (bStep)
            {
                case 0:
                    bs_rb30 = true;
                    break;
                case 1:
                    bs_rb31 = true;
                    break;
                case 2:
                    bs_rb32 = true;
                    break;
                case 3:
                    bs_rb33 = true;
                    break;

                default:
                    bs_rb30 = true;
                    break;
            }

            rb0.IsChecked = bs_rb30;
            rb1.IsChecked = bs_rb31;
            rb2.IsChecked = bs_rb32;
            rb3.IsChecked = bs_rb33;

            SetEnableDisableButton();
        }

        private void win_check_27_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }


        /// <summary>
        /// доступность чекбоксов списка
        /// </summary>
        /// <param name="Enable"></param>
        private void Check_Enable(bool Enable = true)
        {
            // Enables or disables the tick boxes of realized rows only, then refreshes the list.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        CheckBox cb = FindByName("cb", item, 0) as CheckBox;
                        if (cb != null)
                        {
                            cb.IsEnabled = Enable;
                            proc.UpdateDataFrameworkElement(cb);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        /// <summary>
        /// обратный выбор чекбоксов с проверяемыми строками
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            // Inverts cbC on every data item, realized or not, then refreshes the checkboxes of
            // the rows that have containers.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_check_27 litem = lstw.Items[i] as ListParamProverka_check_27;
                    if (litem != null)
                    {
                        litem.cbC = !litem.cbC;
                    }
                    if (item != null)
                    {
                        CheckBox cb = FindByName("cb", item, 0) as CheckBox;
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
