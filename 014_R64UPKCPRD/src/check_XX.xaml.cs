/*
 * A start/stop measurement dialog. A toggle handler launches a worker loop that, once boStartCheck
 * is set, sends request message 80/45 through SendMsg on the UI thread. Meanwhile, ReceiveMsg
 * turns incoming readings into the Uizm display value and input bits into the inD1 checkbox. The
 * volatile flags boStart_Stop, boStopCheck, boStartCheck, boReadySend_Gen and boReadyRead_Ampl are
 * shared by the UI thread, the worker and the message handler. Stopping also goes through onStart:
 * it signals the loop, joins and aborts the thread, turns off the inputs and resets the displayed
 * values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using proc_func_const;
using System.Threading;
namespace R64_UPKC_PRD
{
    /// <summary>
    /// Логика взаимодействия для check_XX.xaml
    /// </summary>
    public partial class check_XX
    {
        #region Функции классов
        /// <summary>
        /// Both display values start at double.MinValue, the same value the stop branch of onStart
        /// writes back.
        /// </summary>
        public check_XX()
            : base()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;

            Uizm = (Uout = double.MinValue);
        }
        public check_XX(GroupMediator Mediator)
            : this()
        {

            SetMediator(Mediator);

            InitializeComponent();
            sbRetomHFConnect = spButton;

            // Start_Stop and the worker-facing boStart_Stop both begin as stopped, so the first
            // onStart call starts the measurement.
            Start_Stop = (boStart_Stop = false);
        }
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = (Result = true);
            Close();
        }
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // The base class always sees the message first; this class ignores it while the window
            // is hidden.
            if (!IsVisible)
                return;

            TypeCode Code1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            if (message == 180L)
            {
                if (command == 35L)//Digital_DataReady
                {
                    if (!IsVisible || !boStart_Stop)
                        return;

                    double _dU__ = double.MinValue;
                    // A UInt64 payload is divided by an ADC constant and square-rooted, and a
                    // Double is used as is. Any other type leaves double.MinValue, which is still
                    // written to Uizm.
                    if (oParam1 != null)
                    {
                        if (Code1 == TypeCode.UInt64)
                        {
                            ulong temp = (ulong)oParam1;
                            _dU__ = Math.Sqrt(temp / (message == 121L ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                        }
                        if (Code1 == TypeCode.Double)
                        {
                            _dU__ = (double)oParam1;
                        }

                        // The Uizm setter refreshes tbUizm, so it runs on the UI thread, and
                        // Invoke blocks the caller until it has.
                        Dispatcher.Invoke(new Action(() =>
                            {
                                Uizm = _dU__;
                            }));
                    }

                }
                return;
            }
            if (message == 190L)
            {
                if (command == 44L)//Digital_D1_D8
                {
                    if (oParam1 != null)
                    {
                        TypeCode Code = Type.GetTypeCode(oParam1.GetType());
                        // A payload that is not a byte is treated as 0, which clears both D1 and
                        // D2.
                        byte val = 0;
                        if (Code == TypeCode.Byte)
                            val = (byte)oParam1;

                        D1 = (byte)(proc.GetBit(val, 1));
                        D2 = (byte)(proc.GetBit(val, 2));
                        if (boStart_Stop)
                        {
                            Dispatcher.Invoke(new Action(() =>
                                {
                                    // boStart_Stop is checked again inside the UI call because a
                                    // stop may happen while the invoke is queued, and the stop
                                    // branch has already unchecked inD1.
                                    if (boStart_Stop)
                                        inD1.IsChecked = (D1 == 1);
                                }));
                        }
                    }
                    return;
                }
            }
        }
        /// <summary>
        ///   ф-я, которая вызывается из главной формы
        ///   в ней нужно останывить поток, если он запущен
        ///   а так же иные потоки
        ///   чтобы корректно закрыть Window_Check
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Setting boStopCheck first lets DoCheck leave its loop by itself. The join gives it
            // up to 100 ms before Abort is called.
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;

            return;
        }
        #endregion

        #region Поля класса
        private double _Uizm;
        private double _Uout;
        private volatile byte D1;
        private volatile byte D2;
        private bool _Start_Stop;
        private volatile bool boStart_Stop;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        private Thread ThreadCheck;
        private volatile bool boStopCheck;
        private volatile bool boStartCheck;
        #endregion

        #region Проперти класса
        /// <summary>
        /// Each set asks proc to refresh tbUizm, so the setter belongs on the UI thread, as
        /// ReceiveMsg arranges with Dispatcher.Invoke.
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
        /// Runs on the worker thread until boStopCheck is set. It idles while boStartCheck is
        /// false; otherwise it sends at most one request per cycle and uses a 10-second timeout,
        /// measured from the last send, to re-arm the send flags.
        /// </summary>
        public void DoCheck()
        {
            double iTimeOut_ = 10.0;
            DateTime startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20.0, 50, false);
                    continue;
                }

                // Example: a send at t=0 resets startTime_. Once more than 10 s have passed,
                // boReadySend_Gen becomes true and boReadyRead_Ampl false, so the block below
                // sends again and resets startTime_.
                if (((DateTime.Now - startTime_).TotalMilliseconds / 1000.0) > iTimeOut_)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }


                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40.0, 50, false);
                    continue;
                }

                if (!boReadyRead_Ampl)
                {
                    // The send and the flag changes happen in one blocking Invoke on the UI
                    // thread, so startTime_ is reset only after SendMsg has returned.
                    Dispatcher.Invoke(new Action(() =>
                        {
                            boReadySend_Gen = false;
                            ui32_GenSend++;
                            SendMsg(80L, 45L, (object)null, (object)null, (object)null, (object)null, (object)null, (object)null);
                            ui32_MultSendGet++;
                            boReadyRead_Ampl = true;
                            startTime_ = DateTime.Now;
                        }));
                }
            }
        }
        #region Обработчики событий
        /// <summary>
        /// Toggles the measurement: one click starts the worker and the acquisition, the next stops
        /// them, and Ok and Cancel stay disabled while it runs. _Start_Stop is written directly, so
        /// btnStartStop is not refreshed through the Start_Stop setter.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom();
                // boStopCheck must be cleared before Start, or after an earlier stop the new
                // DoCheck loop would exit at once.
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                double iPause_ = 5;
                DateTime startTime_ = DateTime.Now;
                // Busy-waits up to 5 s for the worker to come alive, logging on each pass. On
                // timeout the user is warned and the start is undone in the else branch.
                while (!ThreadCheck.IsAlive)
                {
                    if (((DateTime.Now - startTime_).TotalMilliseconds / 1000.0) > iPause_)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался" + "\n" + "Работоспособность программы не гарантируется",
                            "Внимание !!!",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // Flags and counters are reset only once the thread is alive. Then input
                    // auto-send, the input channel and message 80/901 are started, in that order.
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;

                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    Digital_IN_AutoSendDataToComputer(true);

                    StartIn2(1, 3, 0x00, 0, 0x04);// письмо 920 и 921                            

                    SendMsg(80L, 901L, null, null, null, null, null, null);//команда переключитьись на новый канал
                                                                           //начинаем генерацию
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001L, 1L, "АЧХ опрос не запустился", null, null, null, null, null);

                    }), null);
                    // Calling onStart again flips boStart_Stop back to false and runs the stop
                    // branch. The error message is queued with BeginInvoke, so it is sent after
                    // this handler returns.
                    onStart(null, null);
                }
            }
            else
            {
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;

                // The flags are set before RequestStopAllThread so that DoCheck can exit during
                // the join. Afterwards the displays go back to double.MinValue, as in the
                // constructor.
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                inD1.IsChecked = false;
                Uout = (Uizm = double.MinValue);
            }

        }
        #endregion

    }
  
}
