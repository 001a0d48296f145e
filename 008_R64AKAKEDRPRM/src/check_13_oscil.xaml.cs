/*
 * Runs an interactive oscillogram check: starting it drives output 1 at Uout and Fout, configures
 * the first ADC for capture and starts a worker thread that requests captures. Each capture
 * arrives through ReceiveMsg, is band-cut in the FFT domain, smoothed and plotted, and then the
 * next capture is requested at once. The operator steps the frequency and presses Next twice,
 * storing the frequency of each stage in Param2 and Param3, and then the check stops itself.
 * iStep, boStart_Stop, boStartOscil, boStopCheck and startTime_ are shared by the UI thread, the
 * message handler and the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using proc_func_const;
using common_proc;
using DrvRetHF64;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Windows.Threading;
using OxyPlot;
using System.Threading;
using Proc;

namespace R64_AKA_KEDR_PRM
{
    public partial class check_13_oscil : CheckMain
    {
        #region  Переменные

        /// <summary>
        /// View model set as DataContext; its ModelOscil_ch12 holds the series and axes that every
        /// plotting helper below checks and writes.
        /// </summary>
        ViewModelOscil_ch12 mm;

        const byte StepMax = 8;

        // Готовность выдача запрос генератора и данных с АЦП
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;

        /// <summary>
        /// Each setter stores the value and then asks proc to refresh the bound text element, so
        /// assignments from code show up in the window.
        /// </summary>
        public double Uizm { get { return _Uizm; } set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); } }
        public double Uout
        {
            get { return _Uout; }
            set
            {
                // Every Uout assignment re-runs CheckErrorsParam, so the Start/Stop button is
                // enabled or disabled as soon as the voltage changes, including the initial 2.5
                // set in the constructor.
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
                CheckErrorsParam();
            }
        }
        double _Uizm;
        double _Uout;

        /// <summary>
        /// Returns true only when Uout lies within dU1min..dU1max inclusive, and enables
        /// btnStartStop to match. The button is checked for null because the constructor assigns
        /// Uout, and this can run before the control exists.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            bool iRes = true;
            if (Uout < dU1min || Uout > dU1max)
            {
                iRes = false;
            }

            if(btnStartStop!=null) btnStartStop.IsEnabled = iRes;

            return iRes;
        }

        public double Fout { get { return _Fout; } set { _Fout = value; proc.UpdateDataFrameworkElement(tbFout); } }
        double _Fout;

        /// <summary>
        /// Static, so every instance shares it. The Mediator constructor sets it to 250 and
        /// StartOscilADC1 resets it to 100 before sending it to the ADC. The plot uses it as the X
        /// step factor.
        /// </summary>
        public static int iCountDiv { get; set; }

        volatile byte D1, D2;

        // расчётные параметры
        bool boCalcData = false;
        double КГ, КНИ, Garm1, Garm2, Garm3, Garm4, Garm5, Garm6, Garm7;
        byte bCount = 0; // счётчик

        public string Kоэф { get { return this._kоэф; } set { _kоэф = value; proc.UpdateDataFrameworkElement(tbK); } }
        private string _kоэф;

        protected byte iCount = 0;

        /// <summary>
        /// UI-facing twin of boStart_Stop. Setting it refreshes the button and the enabled state of
        /// tbUout, while the volatile boStart_Stop is the copy that the worker and the plotting
        /// loops poll.
        /// </summary>
        public bool Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); proc.UpdateEnableFrameworkElement(tbUout); } }
        private bool _Start_Stop;
        private volatile bool boStart_Stop;

        // запрос на задание генератора
        private volatile uint ui32_GenSend;
        // запрос данных с АЦП 1
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;

        // Процедура(поток) цикличной проверки
        Thread ThreadCheck;

        // Стоп съема данных - выход из цикла потока
        volatile bool boStopCheck;
        // Старт процедуры измерения
        volatile bool boStartCheck = false;
        /// <summary>
        /// ui32_lenData_ is the base length. StartOscilADC1 derives ui32_lenData from it, and the
        /// capture handler stops reading samples past that index.
        /// </summary>
        UInt32 ui32_lenData_ = 1024;
        UInt32 ui32_lenData = 1024;

        /// <summary>
        /// Time of the last capture request or completed plot. DoCheck compares it with its 2.5 s
        /// interval, and the capture handler resets it, so the worker only re-requests when no
        /// frame has arrived for that long.
        /// </summary>
        DateTime startTime_ = DateTime.Now;

        int _iStep;
        /// <summary>
        /// Stage of the check: 0 idle, 1 raising frequency from Fн, 2 lowering from Fв, 3 or more
        /// finished. Setting it refreshes the background of tb2 and tb3, and DoCheck exits once it
        /// exceeds 2.
        /// </summary>
        public int iStep { get { return _iStep; } set { _iStep = value; proc.UpdateBGDataFrameworkElement(tb2); proc.UpdateBGDataFrameworkElement(tb3);} }

        volatile bool StopAutoVGen = true;

        /// <summary>
        /// Gates ShotOscilADC1 and DoCheck's requests. It is set when a start succeeds and cleared
        /// by stage 2 of onNext, by a failed start and by a missing-parameter start.
        /// </summary>
        volatile bool boStartOscil = false;

        double UstepK; // шаг измерения
        private double UstepH = 0.025;
        private double UstepL = 0.0025;
        double UstepM; // внутренний шаг измерения

        /// <summary>
        /// Limits for Fout. The frequency buttons clamp to them, and stopping reports a failure if
        /// Fout ended outside them.
        /// </summary>
        private double Fmin = Constants.MIN_FREQ_GEN_1;
        private double Fmax = Constants.MAX_FREQ_GEN_1;
        double Ustep = 0.001;

        // Сохранённые состояния перемычек
        byte D1_b, D1_e, D2_b, D2_e;
        // Текущее состояние переключателей
        int bSost = 1;

        public bool boD1 { get; set; }
        public bool boD2 { get; set; }
        volatile bool boReady = false;


        /// <summary>
        /// Frequency increment per button press or arrow key; holding Shift multiplies it by 10.
        /// </summary>
        double dStep = 1;

        #endregion // Переменные

        #region Конструкторы

        public check_13_oscil()
        {
            // Sized for 300 result strings, of which this window writes Param2–Param5.
            _Param = new string[300];

            // Стартовые параметры перемычек проверки
            boD1 = boD2 = false;

            InitializeComponent();

            sbRetomHFConnect = spButton;

            DataContext = mm = new ViewModelOscil_ch12();

            // Every value starts at double.MinValue. Uout is then set to 2.5, which also runs the
            // range check, while Fout stays at MinValue until a start assigns Fн.
            Uizm = Uout = Fout = double.MinValue;

            Uout = 2.5;

            // Switches the line series to canonical-spline drawing. Any exception in the loop,
            // such as a series that is not a LineSeries and yields null from the 'as' cast, is
            // swallowed, so the window still opens and the remaining series keep their default
            // interpolation.
            if (mm != null && mm.ModelOscil_ch12 != null && mm.ModelOscil_ch12.Series != null && mm.ModelOscil_ch12.Series.Count > 0)
            {
                try
                {
                    foreach (var pl in mm.ModelOscil_ch12.Series.Select(t => t as LineSeries))
                    {
                        pl.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
                    }
                }
                catch (Exception)
                {
                }
            }


        }

        public check_13_oscil(GroupMediator Mediator)
            : this()
        {
            this.SetMediator(Mediator);

            // Starts in the stopped state; both the property (UI) and the volatile flag (worker)
            // are cleared.
            Start_Stop = boStart_Stop = false;

            iCountDiv = 250;

        }

        #endregion // Конструкторы

        /// <summary>
        /// Configures the first ADC for capture by sending a fixed sequence of command messages:
        /// the capture length, the divider, the signal-source selector, a source value of 0 and two
        /// closing commands. Always returns true.
        /// </summary>
        bool StartOscilADC1()
        {
            bool bRes = true;
            // With ui32_lenData_ = 1024: 1024 * 1.5 = 1536, cast to uint, times 30 = 46080
            // samples.
            ui32_lenData = (uint)(ui32_lenData_ * 1.5) * 30;

            iCountDiv = 100;

            SendMsg(20, 903, ui32_lenData);
            SendMsg(20, 53, (byte)iCountDiv);

            SendMsg(20, 903, ui32_lenData);
            SendMsg(20, 53, (byte)iCountDiv);

            // Stays 2 unless drv is a CDrvRetom whose parameters report ChecADC1_3Predel for the
            // device info, in which case 3 is sent.
            byte ui8Temp = 2; // выбор источника сигнала на АЦП
            DrvRetHF64.CDrvRetom Drv = drv as DrvRetHF64.CDrvRetom;
            if (Drv != null)
            {
                RetomInformation retominfo = Drv.GetRI();
                RetomHF64_Parameters pr = Drv._RetomHF64_Parameters_;
                if (pr != null && pr.ChecADC1_3Predel(retominfo)) ui8Temp = 3;
                else ui8Temp = 2;
            }
            SendMsg(20, 15, ui8Temp);

            byte ui8Source = 0;
            SendMsg(20, 21, ui8Source);

            SendMsg(20, 60);
            SendMsg(20, 1);

            return bRes;
        }
        /// <summary>
        /// Requests one capture. It does nothing once stopping has begun or while capture is not
        /// enabled, which ends the request chain after the last plotted frame. The log line is
        /// queued to the current dispatcher, so it may appear after the request is sent.
        /// </summary>
        void ShotOscilADC1()
        {
            if (boStopCheck || !boStartOscil) return;

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно");
                }), null);
            boReady = false;
            SendMsg(20, 48, (UInt32)1);
        }
        void StopOscilADC1()
        {
            SendMsg(20, 2, this);
        }

        /// <summary>
        /// True only if series index i exists and is not null; ClearPointsOscil_ uses it to return
        /// -1 instead of throwing.
        /// </summary>
        public bool AssertOscil_(int i)
        {
            if (mm != null && mm.ModelOscil_ch12 != null && mm.ModelOscil_ch12.Series != null && mm.ModelOscil_ch12.Series.Count > i && mm.ModelOscil_ch12.Series[i] != null)
            {
                return true;
            }
            return false;
        }
        public int ClearPointsOscil_(int i)
        {
            if (AssertOscil_(i))
            {
                (mm.ModelOscil_ch12.Series[i] as LineSeries).Points.Clear();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Clears every series one by one and returns 0 even when the model or series list is
        /// missing.
        /// </summary>
        public int ClearPointsOscilAll()
        {
            if (mm != null && mm.ModelOscil_ch12 != null && mm.ModelOscil_ch12.Series != null)
            {
                for (int i = 0; i < mm.ModelOscil_ch12.Series.Count; i++)
                {
                    ClearPointsOscil_(i);
                }
            }
            return 0;
        }

        public int ClearPointsOscil()
        {
            if (AssertOscil())
            {
                ClearPointsOscilAll();
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Checks series 0 only; AddPointToOscil and ClearPointsOscil rely on it before touching
        /// that series.
        /// </summary>
        public bool AssertOscil()
        {
            if (mm != null && mm.ModelOscil_ch12 != null && mm.ModelOscil_ch12.Series != null && mm.ModelOscil_ch12.Series[0] != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Appends to series 0 only, which is the trace the capture handler draws into. Returns -1
        /// without adding when the check fails.
        /// </summary>
        public int AddPointToOscil(double X, double Y)
        {
            if (AssertOscil())
            {
                (mm.ModelOscil_ch12.Series[0] as LineSeries).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        #region Обработка сообщений

        public override void ReceiveMsg(long message, long command=0, object oParam1=null, object oParam2=null, object oParam3=null, object oParam4=null, object oParam5=null, object oParam6=null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Messages are ignored while the window is hidden, after the base class has seen them.
            if (!IsVisible) return;

            switch (message)
            {
                #region 121
                case 121: // Ретом
                    switch (command)
                    {
                        case 50:
                            if (!IsVisible) break;

                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, String.Format("КЕДР ПРМ запрос данных с оссцил {0}", DateTime.Now));
                                }), null);

                            // Answers this notification synchronously on the window's dispatcher
                            // with a fixed command message.
                            Dispatcher.Invoke(new Action(() => { SendMsg(20, 49); }));
                            break;
                        case 905:
                            #region оссцил в режиме 1 ADC
                            if (!this.IsVisible) break;
                            // A frame arriving before a start completes returns without clearing
                            // or plotting. The plot is cleared before the payload type is checked,
                            // so an unusable payload still blanks the trace.
                            if (!boStartCheck) return;

                            if (oParam1 == null) break;

                            ClearPointsOscilAll();


                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(10001, 1, String.Format("КЕДР ПРМ данные с оссцил получены {0}", DateTime.Now));
                                }), null);

                            // Primitive and string payloads have a type code other than Object and
                            // are dropped; any other object is cast to double[].
                            if (Type.GetTypeCode(oParam1.GetType()) != TypeCode.Object) break;

                            double[] a = (double[])oParam1;

                            // All processing and plotting run on the UI dispatcher. Every loop
                            // calls proc.DoEvents at most once per 0.1 s of elapsed time and
                            // rechecks boStart_Stop, so a stop request abandons the frame part way
                            // through.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                if (boStopCheck) return;

                                bool bSignalOk = false;
                                int k = 0, iPoint = 0;
                                double[] b = new double[a.Length];


                                DateTime Time = DateTime.Now;
                                #region Получение данных
                                // Copies samples into b until one exceeds 5000 in magnitude or the
                                // index passes ui32_lenData. b keeps the input length, so entries
                                // after a break stay 0.
                                for (k = 0; k < a.Length; k++)
                                {
                                    TimeSpan sp1 = DateTime.Now - Time;
                                    if (sp1.TotalSeconds > 0.1) { Time = DateTime.Now; proc.DoEvents(true); }

                                    double t = a[k];

                                    if (Math.Abs(t) > 5000 || k > ui32_lenData)
                                    {
                                        break;
                                    }

                                    b[k] = t;
                                }
                                #endregion // Получение данных

                                #region Фильтрация сигнала
                                int lenData = b.Length;
                                // The band cut runs only when the length from proc.Make2inX does
                                // not exceed the buffer length. b is truncated to that length
                                // first, and otherwise the raw samples are plotted unchanged.
                                int lenData2 = proc.Make2inX(lenData);
                                if (lenData2 <= lenData)
                                {
                                    Array.Resize(ref b, lenData2);
                                    Complex[] spectr = Fourier.FFT(b);
                                    int iMiddle = spectr.Length / 2;
                                    for (int j = 0; j < spectr.Length; j++)
                                    {
                                        if (!boStart_Stop) break;
                                        TimeSpan sp2 = DateTime.Now - Time;
                                        if (sp2.TotalSeconds > 0.1) { Time = DateTime.Now; proc.DoEvents(true); }

                                        // Zeroes the bins strictly between iMiddle-800 and
                                        // iMiddle+800. For a 4096-point spectrum iMiddle is 2048,
                                        // so bins 1249 to 2847 are cleared and both ends of the
                                        // spectrum are kept.
                                        if ((j > iMiddle - 800 && j < iMiddle + 800) || (j > iMiddle - 10 && j < 10))
                                        {
                                            spectr[j].Re = 0;
                                            spectr[j].Im = 0;
                                        }
                                    }
                                    Complex[] signal = Fourier.IFFT(spectr);
                                    if (!boStart_Stop) return;

                                    for (int j = 0; j < signal.Length; j++)
                                    {
                                        if (!boStart_Stop) break;
                                        TimeSpan sp3 = DateTime.Now - Time;
                                        if (sp3.TotalSeconds > 0.1) { Time = DateTime.Now; proc.DoEvents(true); }

                                        // The real part of each inverse-transform sample is
                                        // divided by the transform length before it is written
                                        // back over the start of a. a is then cut to the same
                                        // length.
                                        a[j] = signal[j].Re / signal.Length;
                                    }
                                    Array.Resize(ref a, lenData2);
                                }
                                #endregion //  Фильтрация сигнала

                                if (!boStart_Stop) return;

                                #region Вывод на график
                                bool bFirst = true;
                                // Starts at k = 4 so that the window a[k-4..k] always has five
                                // samples. The same 5000 and ui32_lenData limits end plotting.
                                for (k = 4; k < a.Length; k++)
                                {
                                    if (!boStart_Stop) break;
                                    TimeSpan sp4 = DateTime.Now - Time;
                                    if (sp4.TotalSeconds > 0.1) { Time = DateTime.Now; proc.DoEvents(true); }

                                    double t = a[k];
                                    if (Math.Abs(t) > 5000 || k > ui32_lenData)
                                    {
                                        break;
                                    }

                                    // скользящее среднее по 5 точкам
                                    Queue<double> qAverage = new Queue<double>();
                                    for (int j = k - 4; j <= k; j++)
                                    {
                                        qAverage.Enqueue(a[j]);
                                    }
                                    double M = qAverage.Average();

                                    // Acts as a trigger. Averages are skipped while they are
                                    // positive, and a negative average met while bFirst is still
                                    // set is dropped once. Plotting begins at the next average
                                    // that is zero or below, and from then on every average is
                                    // plotted. Example: averages 0.4, 0.2, -0.1, -0.3, 0.1 skip
                                    // the first two, drop -0.1, then plot -0.3 and 0.1.
                                    if (bFirst && M < 0)
                                    {
                                        bFirst = false;
                                    }
                                    else
                                    {
                                        if (!bSignalOk)
                                        {
                                            if (M > 0) continue;
                                            bSignalOk = true;
                                        }
                                        // X advances by iCountDiv / 50000 per plotted point; with
                                        // iCountDiv = 100 that is 0.002, so the 500th point sits
                                        // at X = 1.
                                        double X = iPoint * iCountDiv / 50000.0;
                                        AddPointToOscil(X, M);
                                        iPoint++;
                                    }
                                }
                                #endregion // Вывод на график

                                if (mm.ModelOscil_ch12.Axes != null && mm.ModelOscil_ch12.Axes.Count > 1)
                                {
                                    mm.ModelOscil_ch12.Axes[0].Maximum = 7;
                                    mm.ModelOscil_ch12.Axes[0].Minimum = -7;

                                    // The second axis goes up to 30 when Fout is nearer Fн than
                                    // half the Fн–Fв span, and up to 1 otherwise. Example: Fн = 10
                                    // and Fв = 1000 give a threshold of 495, so Fout = 200 gives
                                    // 30 and Fout = 800 gives 1.
                                    mm.ModelOscil_ch12.Axes[1].Maximum = Math.Abs(Fout-Fн)<(Fв-Fн)/2 ? 30: 1;
                                    mm.ModelOscil_ch12.Axes[1].Minimum = 0;
                                }

                                oxypGraphOscil_ch12.ResetAllAxes();
                                if (!boStart_Stop) return;
                                oxypGraphOscil_ch12.RefreshPlot(true);

                                // Resetting the timer and requesting the next frame here makes
                                // captures chain back to back; DoCheck only steps in when this
                                // chain stalls.
                                startTime_ = DateTime.Now;
                                if (boStart_Stop)
                                {
                                    SendMsg(10001, 1, String.Format("Запрос данных с АЦП1 {0}", DateTime.Now));
                                    ShotOscilADC1();
                                }
                                iCount = 0;
                            }));
                            #endregion // оссцил в режиме 1 ADC
                            break;
                        default: break;
                    }
                    break;
                #endregion // 121

                default: break;
            }
        }

        /// <summary>
        /// Raises boStopCheck so that DoCheck leaves its loop, waits up to 100 ms for it, then
        /// aborts the thread if it is still referenced and drops the reference.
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

        #endregion // Обработка сообщений

        #region Проверка
        /// <summary>
        /// Worker loop run on ThreadCheck. It idles in 20–50 sleeps until boStartCheck is set,
        /// keeping startTime_ current so no request fires early. It then requests a capture on the
        /// first pass and whenever 2.5 s pass without startTime_ being refreshed, while iStep is
        /// below 3 and capture is enabled.
        /// </summary>
        public void DoCheck()
        {
            double interval = 2.5;
            bool bStart = true;

            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50, false);
                    startTime_ = DateTime.Now;
                    continue;
                }

                TimeSpan sp = DateTime.Now - startTime_;
                // While stopped but not yet told to exit, the loop keeps resetting the timer and
                // spins without sleeping.
                if (!boStart_Stop)
                {
                    startTime_ = DateTime.Now;
                    continue;
                }

                if (bStart || sp.TotalMilliseconds / 1000 > interval)
                {
                    if (iStep < 3 && boStartOscil)
                    {
                        // bStart is cleared only when a request is actually made, so the immediate
                        // first request waits for boStartOscil if needed.
                        bStart = false;
                        startTime_ = DateTime.Now;
                        if (!boStart_Stop) break;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            SendMsg(10001, 1, String.Format("***Запрос данных с АЦП1 {0}", DateTime.Now));
                            ShotOscilADC1();
                        }));
                    }
                }

                // Reaching stage 3 ends the worker by itself and marks stopping, which also makes
                // ShotOscilADC1 ignore further requests.
                if (iStep > 2)
                {
                    boStopCheck = true;
                    break;
                }
            }
        }
        #endregion // Проверка

        #region Обработка событий
        /// <summary>
        /// Toggles between running and stopped. Starting locks the setup controls, checks
        /// parameters, launches the worker and then drives the outputs. Stopping restores the
        /// switches, stops the worker, inputs, outputs and capture, and reports an out-of-range
        /// final frequency. Failed starts call this method again to run the stop path.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled =  !boStart_Stop;
            нач_условия1.IsEnabled = нач_условия.IsEnabled = sp_перемычки.IsEnabled = sp_нач_состояние_D1_D2.IsEnabled = !boStart_Stop;
            Start_Stop = boStart_Stop;
            btnNext.IsEnabled = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            iCount = 0;
            bCount = 0;

            if (boStart_Stop)
            {
                SetParamRetom(null);

                // With no Fн the start is undone. Fout is put inside the limits so that the
                // recursive stop pass shows no frequency-range message; otherwise Fout would still
                // hold double.MinValue.
                if (proc.isNAN(this.Fн))
                {
                    iStep = 0;
                    boStartCheck = false;
                    boStartOscil = false;
                    boStopCheck = true;
                    Fout = Fmin + 1;
                    MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, "12 кедр прм не заданы данные для проверки");
                    }), null);

                    onStart(null, null);
                    return;
                }

                boReady = false;
                boStartOscil = true;
                // Captures the start states of D1 and D2 and their inverses from the checkboxes.
                D1_b = (byte)(inD1.IsChecked == true ? 1 : 0);
                D1_e = (byte)(inD1.IsChecked == true ? 0 : 1);

                D2_b = (byte)(inD2.IsChecked == true ? 1 : 0);
                D2_e = (byte)(inD2.IsChecked == true ? 0 : 1);

                StopAutoVGen = true;


                iStep = 0;

                boStopCheck = false;
                ThreadCheck = new Thread(new ThreadStart(DoCheck));
                ThreadCheck.Start();

                double wait_thread_timeout = 5; // timeout ожидания запуска потока в секундах
                DateTime st = DateTime.Now;
                // Polls for up to 5 s until the worker reports alive; on timeout it warns and
                // falls through to the failure branch.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan sp = DateTime.Now - st;
                    if (sp.TotalMilliseconds / 1000 > wait_thread_timeout)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // boStartCheck stays false while the generator and ADC are configured, so the
                    // worker cannot request a capture before StartOscilADC1 has run. It is set
                    // only after iStep = 1.
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    // Param2–Param5 first get the invariant text of double.MinValue, then Param2
                    // and Param3 are overwritten with a not-measured marker. onNext later replaces
                    // them with the recorded frequencies.
                    Param5 = Param4 = Param3 = Param2 = double.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    Param3 = Param2 = "не изм.";
                    Ustep = UstepH;
                    // Stage 1 begins at the lower frequency Fн with the current Uout on output 1.
                    Fout = Fн;
                    StartOut1(Fout, Uout, 1, 0, 0);
                    ClearPointsOscilAll();
                    StartOscilADC1();

                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                    Kоэф = " ";
                    btnUp.IsEnabled = btnDown.IsEnabled = true;
                    lbStep.Content = "Увеличивайте частоту с помощью ▼ ▲ до появления ограничения синусоиды и затем нажмите кнопку 'Далее'";
                }
                else
                {
                    boStartCheck = false;
                    boStartOscil = false;
                    boStopCheck = true;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(10001, 1, "проверка не запустилась");
                        }), null);
                    onStart(null, null);
                }
            }
            else
            {
                lbStep.Content = Kоэф = " ";

                // Re-applies the last selected switch state, which resets the D1/D2 checkboxes for
                // the next run.
                switch (bSost)
                {
                    case 1: rb_сост1_Checked(null, null);
                        break;
                    case 2: rb_сост2_Checked(null, null);
                        break;
                    case 3: rb_сост3_Checked(null, null);
                        break;
                    default: rb_сост1_Checked(null, null); break;
                }

                iStep = 0;

                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;

                // Run after the flags are cleared, so the worker exits on its own if it can within
                // the 100 ms wait.
                RequestStopAllThread();

                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();

                StopOut1();
                StopOscilADC1();

                // Fout can only leave the limits if it was set outside them, because the frequency
                // buttons clamp to Fmin and Fmax.
                if (Fout > Fmax || Fout < Fmin)
                {
                    string sRes = "Проверка прошла не удачно >>> ";
                    string sErr = String.Empty;
                    if (Fout < Fmin) sErr = string.Format("Вышли за нижнюю границу выдаваемой частоты Fout < {0}", Fmin);
                    else if (Fout > Fmax) sErr = string.Format("Вышли за верхнюю границу выдаваемой частоты Fout > {0}", Fmax);
                    MessageBox.Show(sRes + sErr, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                Uizm = double.MinValue;

                StopAutoVGen = true;
            }
        }

        /// <summary>
        /// States 1 and 2 both set D1 and D2 on, and state 3 sets D1 off and D2 on. When the
        /// checkbox fields are not yet assigned, the value goes to the boD1/boD2 properties
        /// instead.
        /// </summary>
        private void rb_сост1_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 1;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }

        private void rb_сост2_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 2;
            if (inD1 != null) inD1.IsChecked = true;
            else boD1 = true;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }

        private void rb_сост3_Checked(object sender, RoutedEventArgs e)
        {
            bSost = 3;
            if (inD1 != null)
                inD1.IsChecked = false;
            else boD1 = false;
            if (inD2 != null) inD2.IsChecked = true;
            else boD2 = true;
        }

        /// <summary>
        /// Raises Fout by dStep, or by 10 × dStep with Shift held, and clamps at Fmax. Example:
        /// with dStep 1 and Shift held the step is 10, and if Fout + 10 is not below Fmax, Fout
        /// becomes exactly Fmax. The new value is then sent to the output.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            double _dStep = dStep;
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift) _dStep = dStep * 10;
            if (Fout + _dStep < Fmax)
            {
                Fout += _dStep;
            }
            else Fout = Fmax;

            SetFU();
        }

        /// <summary>
        /// Mirror of btnUp_Click: lowers Fout by the step and clamps at Fmin before resending.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            double _dStep = dStep;
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift) _dStep = dStep * 10;
            if (Fout - _dStep > Fmin)
            {
                Fout -= _dStep;
            }
            else Fout = Fmin;

            SetFU();
        }

        /// <summary>
        /// Applies the current Fout and Uout to output 1 and logs them. The format places Uout at
        /// {0}, the time at {1} and Fout at {2}.
        /// </summary>
        private void SetFU()
        {
            Out_U_F1_Out1(Fout, Uout, 0);

            SendMsg(10001, 1, String.Format("АКА КЕДР выдаем {0} В {2} Гц , {1}", Uout, DateTime.Now, Fout));
        }

        private void tbUout_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = false;

            // Enter is replaced by a synthesized Tab key-down routed through the input manager, so
            // focus moves as if Tab were pressed, and then the current values are sent to the
            // output.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                KeyEventArgs _e = new System.Windows.Input.KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab);
                _e.RoutedEvent = System.Windows.UIElement.KeyDownEvent;
                System.Windows.Input.InputManager.Current.ProcessInput(_e);
                SetFU();
            }
            base.OnPreviewKeyDown(e);
        }

        private void win_Check_13_oscil_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                KeyEventArgs _e = new System.Windows.Input.KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab);
                _e.RoutedEvent = System.Windows.UIElement.KeyDownEvent;
                System.Windows.Input.InputManager.Current.ProcessInput(_e);
                SetFU();
            }
            // The arrow keys step the frequency from anywhere in the window, but only while the
            // check runs and btnUp and btnDown are enabled.
            if (e.Key == Key.Up)
            {
                e.Handled = true;
                if (boStart_Stop && btnUp.IsEnabled)
                    btnUp_Click(null, null);
            }
            if (e.Key == Key.Down)
            {
                e.Handled = true;
                if (boStart_Stop && btnDown.IsEnabled)
                    btnDown_Click(null, null);
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Advances the stage. Stage 1 stores the frequency the operator stopped at in Param2 and
        /// jumps to Fв for stage 2. Stage 2 stores its frequency in Param3, returns Fout to Fн,
        /// moves to stage 3 and stops through onStart. Any other stage just stops.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            Kоэф = " ";
            switch (iStep)
            {
                case 1:
                    Param2 = Fout.ToString();
                    Fout = Fв;
                    SetFU();
                    iStep++;
                    lbStep.Content = "Уменьшайте частоту с помощью ▼ ▲ до появления ограничения синусоиды и затем нажмите кнопку 'Далее'";
                    break;

                case 2:
                    // Capture and the worker are halted before onStart runs its stop path, so no
                    // further frame is requested.
                    boStartOscil = false;
                    boStopCheck = true;

                    Param3 = Fout.ToString();
                    Fout = Fн;
                    iStep++;
                    lbStep.Content = "";

                    onStart(null, null);
                    break;

                default:
                    boStartOscil = false;
                    boStopCheck = true;

                    Fout = Fн;
                    iStep++;
                    lbStep.Content = "";

                    onStart(null, null);
                    break;
            }
        }
        #endregion // Обработка событий
    }
}
