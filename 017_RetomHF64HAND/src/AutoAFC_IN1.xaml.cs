using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Windows.Threading;

using proc_func_const;


namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для AutoAFC_IN1.xaml
    /// </summary>
    public partial class AutoAFC_IN1 : DrvRetHF64.WindowPribor
    {
        #region ------------  Свойства  --------------------

        // время в сек
        static double _dTpause;
        public double dTpause
        {
            get { return _dTpause; }
            set
            {
                _dTpause = value;
                DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(this.A1);
            }
        }
        int _iRin;
        public int iRin { get { return _iRin; } set { _iRin = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(this.cbRin); } }

        static double _dXmin;
        static double _dXmax;
        static double _dYmin;
        static double _dYmax;

        public double dXmin { get { return _dXmin; } set { _dXmin = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(this.minX); } }
        public double dXmax { get { return _dXmax; } set { _dXmax = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(this.maxX); } }
        public double dYmin { get { return _dYmin; } set { _dYmin = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(this.minY); } }
        public double dYmax { get { return _dYmax; } set { _dYmax = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(this.maxY); } }

        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;

        public bool cbXmin { get { return _cbXmin; } set { _cbXmin = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(cb_minX); } }
        public bool cbXmax { get { return _cbXmax; } set { _cbXmax = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(cb_maxX); } }
        public bool cbYmin { get { return _cbYmin; } set { _cbYmin = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(cb_minY); } }
        public bool cbYmax { get { return _cbYmax; } set { _cbYmax = value; DrvRetHF64.WindowPribor.UpdateDataFrameworkElement(cb_maxY); } }

        private byte _iCheckPredel;
        public byte iCheckPredel
        {
            get { return _iCheckPredel; }
            set
            {
                _iCheckPredel = value;
                onPredelU();
            }
        }

        private double _dFpolosa_;
        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }

        #endregion свойства

        private ViewModelAFC mm;
        private double[] arr2;
        private volatile bool boStart_Stop;
        private volatile bool boStart_StopCircle;
        private volatile bool boCircleReady;
        private System.Threading.Thread ThreadCircleAutoAFC;
        private volatile bool boStopCircleAutoAFC;
        private volatile bool boStartCircleAutoAFC;
        private double dFreq;

        #region  ------------ Действия  ------------------------
        private void OnPolosa(object sender, EventArgs e)
        {
            if (mm != null)
                dFpolosa = mm.dddd;
        }

        private void OnAnnotation(object sender, EventArgs e)
        {
            if (mm == null || mm.ModelAFC == null || mm.ModelAFC.Series == null || mm.ModelAFC.Series.Count <= 0)
                return;
            try
            {
                var LS = (OxyPlot.Series.LineSeries)mm.ModelAFC.Series[0];
                for (int i = 0; i < mm.ModelAFC.Series.Count; i++)
                {
                    LS = (OxyPlot.Series.LineSeries)mm.ModelAFC.Series[i];
                    if (LS.Points.Count > 0 && LS.Title != string.Empty)
                        break;
                }

                if (LS.Points.Count > 0 && mm.ModelAFC.Axes.Count > 1)
                {
                    var p1 = new OxyPlot.ScreenPoint(LS.Points[0].X, LS.Points[0].Y);
                    if (mm.ModelAFC.Annotations != null && mm.ModelAFC.Annotations.Count > 0)
                    {
                        var p2 = new OxyPlot.ScreenPoint(mm.ModelAFC.Axes[1].ActualMinimum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC.Annotations[0]).Y);
                        var p3 = new OxyPlot.ScreenPoint(mm.ModelAFC.Axes[1].ActualMaximum, ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC.Annotations[0]).Y);

                        var arr_points = new System.Collections.Generic.List<OxyPlot.ScreenPoint>();
                        for (int i = 1; i < LS.Points.Count; i++)
                        {
                            var p4 = new OxyPlot.ScreenPoint(LS.Points[i].X, LS.Points[i].Y);
                            OxyPlot.ScreenPoint pout;
                            if (proc.Crossing(p1, p4, p2, p3, out pout))
                                arr_points.Add(pout);
                            p1 = p4;
                        }
                        if (arr_points.Count > 1)
                            dFpolosa = arr_points[arr_points.Count - 1].X - arr_points[0].X;
                        else
                            dFpolosa = Double.MinValue;
                    }
                }
            }
            catch (Exception) { }
        }

        private void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if (mm.ModelAFC.Annotations != null && mm.ModelAFC.Annotations.Count > 0)
                Console.WriteLine("Позиция Y =  " + mm.ModelAFC.Annotations[0].Text);
            e.Handled = true;
        }
        #endregion  действия

        #region  ------------ Конструктор  ---------------------


        public AutoAFC_IN1(GroupMediator Mediator = null)
        {
            if (proc.iTypeStartProg != 2) return;

            // проба пера
            iRin = 0;
            iCheckPredel = 2;

            dXmin = 100000.0; dXmax = 110000;

            dXmin = 0.0; dXmax = 512;
            dYmin = -4096.0; dYmax = 4096.0;


            dTpause = 1.0;

            dA2 = 20;

            dF1 = 100000;
            dF2 = 105000;

            dFc = 100000;


            this.InitializeComponent();

            this.DataContext = mm = new ViewModelAFC();

            sample_rate = (2500.0);
            mediator = Mediator;

            if (mediator != null)
            {
                mediator.SignOnMsg(ReceiveMsg);
            }



            if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
            {
                // ось y (axes[0])
                mm.ModelAFC.Axes[0].Title = "В";
                mm.ModelAFC.Axes[0].Maximum = Double.NaN;
                mm.ModelAFC.Axes[0].Minimum = Double.NaN;
                // ось x (axes[1])
                mm.ModelAFC.Axes[1].Title = "Гц"; ;
                mm.ModelAFC.Axes[1].Maximum = Double.NaN;
                mm.ModelAFC.Axes[1].Minimum = Double.NaN;

            }
        }

        #endregion  конструктор

        private DateTime startTime_GetRMS_Tek = DateTime.Now;
        // время получения данных для RMS
        private DateTime startTime_GetRMS = DateTime.Now;
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152;  // 4 ^ 11/ 2
        private int countMaxEl_2 = 4194304;  // 4 ^ 11


        // инвариантная культура
        private readonly CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;



        #region  ---------- обработка сообщений   ---------------------

        // реализации обработчика сообщений
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // может переопределяться, то так и надо работать многоуровнего
            // если родителя нет, то вызов не нужен
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (proc.iTypeStartProg != 2) return;
            var t1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            var t2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            var t3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            if (message == 121)
            {
                if (command == 35)
                {
                    if (base.IsVisible)
                    {
                        TimeSpan sp = DateTime.Now - startTime_GetRMS_Tek;
                        TimeSpan sp2 = DateTime.Now - startTime_GetRMS;

                        // пауза для накопления данных
                        if (sp.TotalMilliseconds / 1000.0 > dTpause)
                        {
                            double dU = -101234;
                            // пересчёт значений в вольты
                            if (oParam1 != null)
                            {
                                System.TypeCode t = System.Type.GetTypeCode(oParam1.GetType());
                                if (t == TypeCode.UInt64)
                                {
                                    ulong I = (ulong)oParam1;
                                    dU = Math.Sqrt(I / Constants.DIV_RMS_ADC1);
                                }
                                if (t == TypeCode.Double)
                                {
                                    dU = (double)oParam1;
                                }
                            }

                            if (dFreq >= Constants.MIN_FREQ_ADC1)
                            {
                                // получить частоту для отображения на графике 
                                base.Dispatcher.Invoke(new Action(() =>
                                {
                                    AddPointToAutoAFC(dFreq, dU); dFreq = -9999; startTime_GetRMS_Tek = DateTime.Now;
                                    if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                                    {
                                        // ось y (axes[0])
                                        mm.ModelAFC.Axes[0].Maximum = Double.NaN;
                                        mm.ModelAFC.Axes[0].Minimum = Double.NaN;
                                        // ось x (axes[1])
                                        mm.ModelAFC.Axes[1].Maximum = Double.NaN;
                                        mm.ModelAFC.Axes[1].Minimum = 0;
                                    }
                                    if ((cbXmax == false) && (cbYmax == false) && (cbYmin == false) && (cbXmin == false))
                                    {  // подгон
                                        oxypGraphAutoAFC.ResetAllAxes();
                                    }
                                    else
                                    {
                                        if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                                        {
                                            // ось y (axes[0])
                                            if (cbYmax)
                                                mm.ModelAFC.Axes[0].Maximum = dYmax;
                                            if (cbYmin)
                                                mm.ModelAFC.Axes[0].Minimum = dYmin;
                                            // ось x (axes[1])
                                            if (cbXmax)
                                                mm.ModelAFC.Axes[1].Maximum = dXmax;
                                            if (cbXmin)
                                                mm.ModelAFC.Axes[1].Minimum = dXmin;
                                        }
                                    }
                                    oxypGraphAutoAFC.RefreshPlot(true);
                                }));
                            }
                        }
                    }
                    return;
                }
                // получен ответ с частотой
                if (command == 72)
                {
                    if (oParam1 == null) return;
                    if (t1 == TypeCode.Object)
                    {
                        byte[] b = (byte[])oParam1;
                        if (b.Length > 6)
                        {
                            ushort u1 = proc.MakeUInt16(b[3 + 1], b[3 + 0]);
                            ushort u2 = proc.MakeUInt16(b[5 + 1], b[5 + 0]);
                            UInt32 FreqData = proc.MakeUInt32(u2, u1);

                            // получить частоту для отображения на графике
                            base.Dispatcher.Invoke(new Action(() => { dFreq = FreqData; }));
                        }
                        return;
                    }
                    if (t1 == TypeCode.Double)
                    {
                        double d1 = (double)oParam1;
                        // получить частоту для отображения на графике
                        base.Dispatcher.Invoke(new Action(() => { dFreq = d1; }));
                    }
                    return;
                }
            }
        }

        #endregion сбщения

        #region ---------------   Графики ---------------

        public static double dF1 { get; set; }
        public static double dA2 { get; set; }
        public static double dF2 { get; set; }
        public static double dFc { get; set; }

        public static double sample_rate { get; set; }
        //Часоота дискретизации

        // обработчик кнопки очистки графика
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            ClearPointsAutoAFC();
            ___AutoMashtab__Click(null, null);
        }

        // автомащтабирование
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            // проба пера 03022018
            if ((mm != null) && (mm.ModelAFC != null) && (mm.ModelAFC.Axes != null))
            {
                for (int i = 0; i < mm.ModelAFC.Axes.Count; i++)
                {
                    if (i == 1)
                        continue;
                    mm.ModelAFC.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelAFC.Axes[i].DataMinimum);
                    mm.ModelAFC.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelAFC.Axes[i].DataMaximum);
                }
            }
            oxypGraphAutoAFC.ResetAllAxes();
            oxypGraphAutoAFC.RefreshPlot(false);
        }

        //--------------  старт - стоп
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart = boStart_Stop = (!boStart_Stop);
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            cbRin.IsEnabled = !boStart_Stop;

            if (boStart_Stop)  // начало
            {
                ___Button___Старт_.Content = "Стоп";

                // сохранить текущие дату и время
                GetDataTimeNumber();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, ("АЦП 1 передача длинны выборки")); }));

                // очистка точек графика
                ClearPointsAutoAFC();
                // старт измерений
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, ("АЦП 1 СТАРТ RMS")); }));

                if (mediator.boMakeZero)
                    if (MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек",
                            "Внимание !!!", MessageBoxButton.YesNo,
                                MessageBoxImage.Information, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                    {
                        // команда на  начала коррекции нуля
                        SendMsg(20, 55, null);

                        MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля",
                               "Внимание !!!", MessageBoxButton.OK,
                                   MessageBoxImage.Information, 10000, true);
                    }

                // передать длину выборки для RMS
                byte b1 = 20;
                SendMsg(20, 54, b1, null, null);
                SendMsg(20, 15, (byte)iCheckPredel, null, null, null, null, null);

                SendMsg(20, 63, (uint)100, null, null, null, null, null);

                b1 = 8;
                SendMsg(20, 59, b1, null, null);
                // длительность накопления 
                SendMsg(20, 56, (uint)48, null, null);

                // передать Rin
                // команда установки входного сопротивления
                SendMsg(20, 21, (byte)iRin, null, null, null, null, null);

                SendMsg(20, 1, null, null, null, null);

                // команда на запуск при старте
                dFreq = -9999;
                SendMsg(20, 51, null, null, null, null);
                // запуск опроса
                SendMsg(20, 60, null, null, null, null);

                // запуск опроса
                SendMsg(20, 901, null, null, null, null);

                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else                // окончание
            {
                ___Button___Старт_.Content = "Старт";

                // останов
                boStopCircleAutoAFC = true;

                //отправка сообщения
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, ("АЦП 1 СТОП накопления и размыкаем вых реле")); }));

                // если без автопуска то нужно остановить поток
                if (boStartCircleAutoAFC)
                {
                    // имитируем останов цикла
                    AutoShot(null, null);
                    // остановка thread
                    RequestStopThread();
                }

                // стоп опроса
                SendMsg(20, 52, null, null, null, null); // стоп опроса стенда
                dFreq = -9999;
                // закончить работу
                SendMsg(20, 2, this, null, null, null);
                // стоп опроса
                SendMsg(20, 902, null, null, null, null);
            }
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        //------------   накопить однократно
        private void Shot(object sender, RoutedEventArgs e)
        {
            // отправка сообщения
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, ("АЦП 1 запрос на данные однократно")); }));

            boCircleReady = false;
            // передать количество выборок
            uint i1 = (uint)1;
            SendMsg(20, 48, i1, null, null);
        }

        //------------  циклическое накопление миллисек(задержка между опросами  +  задержка для получения данных)
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            ___Button___Shot_.IsEnabled = boStart_StopCircle;
            boStart_StopCircle = !(boStart_StopCircle);
            if (boStart_StopCircle)
            {
                ___Button___AutoShot_.Content = ("Стоп цикл");
                // сохранить текущие дату и время
                GetDataTimeNumber();

                boStopCircleAutoAFC = false;
                ThreadCircleAutoAFC = new System.Threading.Thread(this.DoCircleAutoAFC);
                ThreadCircleAutoAFC.Start();
                double dlt_wait = 5.0;
                DateTime start_time_wait = DateTime.Now;
                while (ThreadCircleAutoAFC.IsAlive == false)
                {
                    if (((DateTime.Now - start_time_wait).TotalMilliseconds / 1000) > dlt_wait)
                    {
                        MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!",
                               MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");

                }

                if (ThreadCircleAutoAFC.IsAlive)
                {
                    // автозапуск циклич опроса
                    boStartCircleAutoAFC = true;
                    boCircleReady = false;
                    // отправка сообщения
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() => { SendMsg(20, 48, (uint)1, null, null); }));
                    // отправка сообщения
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, ("АЦП 1 циклич.опрос старт")); }));
                }
                else
                {
                    boStartCircleAutoAFC = false;
                    boStopCircleAutoAFC = true;
                    // отправка сообщения
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, ("АЦП 1 циклич.опрос не запустился")); }));
                    // выключить запуск цикла
                    AutoShot(null, null);
                }
                return;
            }
            ___Button___AutoShot_.Content = ("Старт цикл");
            boCircleReady = false;
            boStartCircleAutoAFC = false;
            boStopCircleAutoAFC = true;
            RequestStopThread();
        }


        // по индексу устанавливается значение предела прибора АЧХ   (ver 2)
        private void onPredelU()
        {
            if (winAutoAFC_ADC1 != null)
            {
                if (winAutoAFC_ADC1.LoPredel.IsChecked != null)
                    winAutoAFC_ADC1.LoPredel.IsChecked = false;
                if (winAutoAFC_ADC1.HiPredel.IsChecked != null)
                    winAutoAFC_ADC1.HiPredel.IsChecked = false;

                switch (iCheckPredel)
                {
                    case 1:
                        if (winAutoAFC_ADC1.LoPredel.IsChecked != null)
                            winAutoAFC_ADC1.LoPredel.IsChecked = true;
                        break;
                    case 2:
                        if (winAutoAFC_ADC1.HiPredel.IsChecked != null)
                            winAutoAFC_ADC1.HiPredel.IsChecked = true;
                        break;
                    default:
                        {
                            winAutoAFC_ADC1.HiPredel.IsChecked = true;
                            iCheckPredel = 2;
                        }
                        break;
                }
            }
        }

        // установка предела после нажатия кнопки
        private void onPredelU(Object sender, RoutedEventArgs e)
        {
            if (winAutoAFC_ADC1.LoPredel.IsChecked != null && winAutoAFC_ADC1.LoPredel.IsChecked.Value)
            {
                iCheckPredel = 1;
            }
            else if (winAutoAFC_ADC1.HiPredel.IsChecked != null && winAutoAFC_ADC1.HiPredel.IsChecked.Value)
            {
                iCheckPredel = 2;
            }
            else
            {
                iCheckPredel = 2;
            }

            // если запущен, то передать предел
            if (boStart_Stop)
            {
                // команда на передачу предела
                SendMsg(121, 15, (byte)iCheckPredel, null, null);
                // на прибор
                SendMsg(20, 15, (byte)iCheckPredel, null, null);
                // длительность накопления 
                SendMsg(20, 56, (uint)48, null, null);
            }
        }

        // выбор rвх
        private void onRin(Object sender, SelectionChangedEventArgs e)
        {
            var o1 = (ComboBox)sender;
            if (o1 != null)
            {
                Int32 i1 = o1.SelectedIndex;
                iRin = (byte)i1;
                if (boStart_Stop)
                {
                    // передать Rin
                    // команда установки входного сопротивления
                    SendMsg(121, 21, (byte)iRin, null, null);
                    SendMsg(20, 21, (byte)iRin, null, null);
                }
            }
        }

        // циклическое обновление
        public void DoCircleAutoAFC()
        {
            // запрашиваем один вызов накопления и ждём 2.5 сек
            double timer2 = 2.5;
            DateTime TimeEnd = System.DateTime.Now;
            while (boStopCircleAutoAFC == false)
            {
                if (boStartCircleAutoAFC == false)
                {
                    proc.ThreadSleep(100, 50);
                    continue;
                }


                var timeSpan = DateTime.Now - TimeEnd;
                if (timeSpan.TotalMilliseconds / 1000.0 > timer2)
                {
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() => { Shot(null, null); TimeEnd = DateTime.Now; proc.ThreadSleep(50, 50); }));
                }
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (boCircleReady == false)
                        return;
                    proc.ThreadSleep(50, 50);
                    boCircleReady = false;
                    // отправка сообщения
                    SendMsg(20, 48, (uint)1, null, null);
                    TimeEnd = System.DateTime.Now;
                    proc.ThreadSleep(50, 50);
                }));
                proc.ThreadSleep(200, 50);
            }
        }

        // остановка потока
        protected void RequestStopThread()
        {
            boStopCircleAutoAFC = true;
            if (ThreadCircleAutoAFC != null)
            {
                ThreadCircleAutoAFC.Join(100);
                ThreadCircleAutoAFC.Abort();
            }
            ThreadCircleAutoAFC = null;
        }

        // переопределяемый чтобы остановить все соответствующие потоки
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        // задание масштаба по минимальному и максимальному значению
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // проба пера 03022018
            if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
            {
                // ось y (axes[0])
                mm.ModelAFC.Axes[0].Maximum = Double.NaN;
                mm.ModelAFC.Axes[0].Minimum = Double.NaN;
                // ось x (axes[1])
                mm.ModelAFC.Axes[1].Title = "Гц";
                mm.ModelAFC.Axes[1].Maximum = Double.NaN;
                mm.ModelAFC.Axes[1].Minimum = Double.NaN;

            }

            oxypGraphAutoAFC.ResetAllAxes();
            if ((cbXmax == false) && (cbYmax == false) && (cbYmin == false) && (cbXmin == false))
            {  // подгон
                oxypGraphAutoAFC.ResetAllAxes();
            }
            else
            {
                // проба пера 03022018
                if (mm.ModelAFC != null)
                if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                {
                    // ось y (axes[0])
                    if (cbYmax)
                        mm.ModelAFC.Axes[0].Maximum = dYmax;
                    if (cbYmin)
                        mm.ModelAFC.Axes[0].Minimum = dYmin;
                    // ось x (axes[1])
                    if (cbXmax)
                        mm.ModelAFC.Axes[1].Maximum = dXmax;
                    if (cbXmin)
                        mm.ModelAFC.Axes[1].Minimum = dXmin;
                }
            }

            oxypGraphAutoAFC.RefreshPlot(true);
        }

        #region  ------------   Загрузка графика  --------------

        // команда кнопки  загрузить характеристику из файла
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                         Properties.Resources.MainDir;
            strPath = strPath.Replace("\\\\", "\\");

            string strFName = ("RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_AFC);

            // чтение маршрута и имени файла из реестра
            object oo = proc.GetReesterData((byte)32, "");
            string strReestrRes = oo == null ? string.Empty : (string)oo;
            if (!string.IsNullOrEmpty(strReestrRes))
            {
                var strFNameTmp = proc.GetFileName(strReestrRes);
                if (!string.IsNullOrEmpty(strFNameTmp)) strFName = strFNameTmp;
                var strPathTmp = proc.GetDirectoryName(strReestrRes);
                if (!string.IsNullOrEmpty(strPathTmp)) strPath = strPathTmp;
            }

            var dlg = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_AFC,
                Filter = (string.Format(Properties.Resources.strFilter_AFC, Properties.Resources.strFilter_Ext_AFC)),
                FileName = strFName,
                InitialDirectory = strPath
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // запись маршрута и имени файла в реестр
                if (dlg.FileName != "")
                    proc.SetReesterData((byte)32, (object)dlg.FileName, "");

                LoadXmlFileGraph(dlg.FileName);

                // проба пера 03022018
                OnAnnotation(null, null);

                if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                {
                    // проба пера
                    mm.ModelAFC.Axes[0].Maximum = Double.NaN;
                    mm.ModelAFC.Axes[0].Minimum = Double.NaN;
                    mm.ModelAFC.Axes[1].Maximum = Double.NaN;
                    mm.ModelAFC.Axes[1].Minimum = Double.NaN;
                }
                if ((cbXmax == false) && (cbYmax == false) && (cbYmin == false) && (cbXmin == false))
                {  // подгон
                    oxypGraphAutoAFC.ResetAllAxes();
                }
                else
                {
                    // проба пера 03022018
                    if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                    {
                        // проба пера
                        // ось y (axes[0])
                        if (cbYmax)
                            mm.ModelAFC.Axes[0].Maximum = dYmax;
                        if (cbYmin)
                            mm.ModelAFC.Axes[0].Minimum = dYmin;
                        // ось x (axes[1])
                        if (cbXmax)
                            mm.ModelAFC.Axes[1].Maximum = dXmax;
                        if (cbXmin)
                            mm.ModelAFC.Axes[1].Minimum = dXmin;
                    }
                }

                oxypGraphAutoAFC.RefreshPlot(true);
            }
        }

        // команда кнопки  сохранить характеристику в файл
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                         Properties.Resources.MainDir;
            strPath = strPath.Replace("\\\\", "\\");
            //---------- проверить в реестре маршрут   --------------
            // чтение маршрута и имени файла из реестра
            object oo = proc.GetReesterData((byte)32, "");
            string strReestrRes = oo == null ? string.Empty : (string)oo;
            if (!string.IsNullOrEmpty(strReestrRes))
            {
                var strPathTmp = proc.GetDirectoryName(strReestrRes);
                if (!string.IsNullOrEmpty(strPathTmp)) strPath = strPathTmp;
            }
            //---------- проверить в реестре маршрут   --------------

            //------------ проверка существования пути запись характеристики АЧХ по ВИ ----------------
            proc.CheckCreateDirectory(strPath);
            DateTime dt = DateTime.Now;
            int year = dt.Year;
            int month = dt.Month;
            int day = dt.Day;

            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = Properties.Resources.strFilter_Ext_AFC,
                Filter = (string.Format(Properties.Resources.strFilter_AFC, Properties.Resources.strFilter_Ext_AFC)),
                FileName = ("RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_AFC),
                InitialDirectory = strPath
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // запись маршрута и имени файла в реестр
                if (dlg.FileName != "")
                    proc.SetReesterData((byte)32, (object)dlg.FileName, "");

                SaveXmlFileGraph(dlg.FileName);
            }
        }

        // запись xml для одного графика
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            string strResultat = "запись графика Осциллограмма RMS  ";
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool boResult = true;

            // запись xml файла
            try
            {
                var XmlSetki = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8)
                {
                    Formatting = Formatting.Indented
                };
                XmlSetki.WriteStartDocument();
                XmlSetki.WriteStartElement("RETOM-HF64"); // <rethf64>
                XmlSetki.WriteStartElement("Info");
                // тип данных ре дата
                XmlSetki.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                XmlSetki.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // закрыть
                XmlSetki.WriteEndElement();  // Info

                // общий раздел
                base.WriteParametrs_RETOM(XmlSetki);

                //Параметры графика
                XmlSetki.WriteStartElement("Parametrs");
                XmlSetki.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                XmlSetki.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));

                // границы
                XmlSetki.WriteStartElement("Window_Graph_MinX");
                XmlSetki.WriteAttributeString("Value", dXmin.ToString(Ci));
                XmlSetki.WriteAttributeString("Used", cbXmin.ToString(Ci));
                // закрыть
                XmlSetki.WriteEndElement();  // 
                XmlSetki.WriteStartElement("Window_Graph_MinY");
                XmlSetki.WriteAttributeString("Value", dYmin.ToString(Ci));
                XmlSetki.WriteAttributeString("Used", cbYmin.ToString(Ci));
                // закрыть
                XmlSetki.WriteEndElement();  // 

                XmlSetki.WriteStartElement("Window_Graph_MaxX");
                XmlSetki.WriteAttributeString("Value", dXmax.ToString(Ci));
                XmlSetki.WriteAttributeString("Used", cbXmax.ToString(Ci));
                // закрыть
                XmlSetki.WriteEndElement();  // 
                XmlSetki.WriteStartElement("Window_Graph_MaxY");
                XmlSetki.WriteAttributeString("Value", dYmax.ToString(Ci));
                XmlSetki.WriteAttributeString("Used", cbYmax.ToString(Ci));
                // закрыть
                XmlSetki.WriteEndElement();  // 

                XmlSetki.WriteComment("Время между измерениями");
                XmlSetki.WriteStartElement("Tpause");
                XmlSetki.WriteAttributeString("Tpause", dTpause.ToString(Ci));
                XmlSetki.WriteEndElement();
                XmlSetki.WriteComment("Предел");
                XmlSetki.WriteStartElement("PredelPribor");
                XmlSetki.WriteAttributeString("iCheckPredel", iCheckPredel.ToString(Ci));
                XmlSetki.WriteEndElement();
                XmlSetki.WriteComment("Rвх");
                XmlSetki.WriteStartElement("Rin");
                XmlSetki.WriteAttributeString("iRin", iRin.ToString(Ci));
                XmlSetki.WriteEndElement();

                XmlSetki.WriteComment("Данные генератора");
                XmlSetki.WriteStartElement("Generator");
                XmlSetki.WriteAttributeString("F1", dF1.ToString(Ci));
                XmlSetki.WriteAttributeString("F2", dF2.ToString(Ci));
                XmlSetki.WriteEndElement();

                XmlSetki.WriteComment("Данные измерителя");
                XmlSetki.WriteStartElement("Izmeritel");
                XmlSetki.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                XmlSetki.WriteAttributeString("Predel", iCheckPredel.ToString(Ci));
                XmlSetki.WriteEndElement();


                XmlSetki.WriteComment("Данные для расчёта затухания");
                XmlSetki.WriteStartElement("Zatuh");
                XmlSetki.WriteEndElement();  // Zatuh
                XmlSetki.WriteEndElement();  // 

                XmlSetki.WriteComment("Данные графиков");
                XmlSetki.WriteStartElement("Data_Graph_AutoAFC_RMS");
                if (mm != null && mm.ModelAFC != null && mm.ModelAFC.Series != null && mm.ModelAFC.Series.Count > 0)
                {
                    try
                    {
                        // проба пера 03022018
                        if (mm.ModelAFC.Annotations != null && mm.ModelAFC.Annotations.Count > 0)
                        {
                            XmlSetki.WriteAttributeString("Marker_Horizontal_1", (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC.Annotations[0]).Y).ToString(Ci));
                        }
                        XmlSetki.WriteAttributeString("Count_Graph", (mm.ModelAFC.Series.Count).ToString(Ci));

                        for (int i = 0; i < mm.ModelAFC.Series.Count; i++)
                        {
                            XmlSetki.WriteComment("Данные " + i.ToString(Ci) + " графика");
                            XmlSetki.WriteStartElement("Data_Graph");
                            var LS = (OxyPlot.Series.LineSeries)mm.ModelAFC.Series[i];

                            XmlSetki.WriteAttributeString("N", i.ToString(Ci));
                            XmlSetki.WriteAttributeString("Count_Points", (LS.Points.Count).ToString(Ci));
                            XmlSetki.WriteAttributeString("Title", LS.Title);

                            if (LS.Points.Count > 0 && mm.ModelAFC.Axes.Count > 1)
                            {
                                // запись точек по графику
                                for (int j = 0; j < LS.Points.Count; j++)
                                {
                                    XmlSetki.WriteStartElement("Point");
                                    XmlSetki.WriteAttributeString("GR", i.ToString(Ci));
                                    XmlSetki.WriteAttributeString("N", j.ToString(Ci));
                                    XmlSetki.WriteAttributeString("X", LS.Points[j].X.ToString(Ci));
                                    XmlSetki.WriteAttributeString("Y", LS.Points[j].Y.ToString(Ci));
                                    XmlSetki.WriteEndElement();
                                }
                            }

                            XmlSetki.WriteEndElement();  // Data_Graph
                        }
                    }
                    catch (Exception) { }
                }
                XmlSetki.WriteEndElement();  // Data_Graph
                XmlSetki.WriteEndElement();  // 
                XmlSetki.WriteEndDocument();
                XmlSetki.Flush();
                XmlSetki.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(strResultat + ex.ToString());
                boResult = false;
                MessageBox.Show("Не удалось произвести запись графика Осциллограмма RMS РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return boResult;
        }

        // чтение xml
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            string strResultat = "загрузка графика Осциллограмма RMS  ";
            if (string.IsNullOrEmpty(xmlfile)) return false;
            // существует ли файл
            if (File.Exists(xmlfile) == false) return false;

            bool boResult = true;
            try
            {
                // загрузка страниц
                double dd;
                bool boTmp;
                var XmlSetki = new XmlTextReader(xmlfile) { DtdProcessing = DtdProcessing.Prohibit };
                while (XmlSetki.EOF == false)
                {
                    XmlSetki.Read();
                    if (XmlSetki.NodeType == XmlNodeType.Element)
                    {
                        switch (XmlSetki.Name)
                        {
                            // будет ли дальше интерпретация файла, если версия разная ? зависит от типа отличия 
                            //  например если добавился параметр, то для совместимости с новым файлом ничего не случится, если нужен конкретно тот параметр
                            // как реагировать на отсутствие параметра в текущей версии ???
                            case "Info":
                                {
                                    // версия программы
                                    var strVersionFile = XmlSetki.GetAttribute("SoftwareVersion");
                                    if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != strVersionFile)
                                    {
                                        if (MessageBoxEx.Show("Версия файла графика Осциллограмма RMS не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000) == MessageBoxResult.No)
                                        {
                                            XmlSetki.Close();
                                            return false;
                                        }
                                    }
                                }
                                break;

                            //Параметры графика
                            case "Parametrs":
                                {
                                    // только если boLoadRestore==false
                                    if (boLoadRestore) break;
                                    int i1;
                                    if (int.TryParse(XmlSetki.GetAttribute("NumberRetomProv"), System.Globalization.NumberStyles.Integer, Ci, out i1))
                                        NumberRetomProv = i1;
                                    DateTime dateValue;
                                    if (DateTime.TryParse(XmlSetki.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dateValue))
                                        DateTimeProv = dateValue;
                                }
                                break;

                            // границы 
                            case "Window_Graph_MinX":
                                if (Double.TryParse(XmlSetki.GetAttribute("Value"), NumberStyles.Number, Ci, out dd)) dXmin = dd;
                                if (Boolean.TryParse(XmlSetki.GetAttribute("Used"), out boTmp)) cbXmin = boTmp;
                                break;
                            case "Window_Graph_MinY":
                                if (Double.TryParse(XmlSetki.GetAttribute("Value"), NumberStyles.Number, Ci, out dd)) dYmin = dd;
                                if (Boolean.TryParse(XmlSetki.GetAttribute("Used"), out boTmp)) cbYmin = boTmp;
                                break;
                            case "Window_Graph_MaxX":
                                if (Double.TryParse(XmlSetki.GetAttribute("Value"), NumberStyles.Number, Ci, out dd)) dXmax = dd;
                                if (Boolean.TryParse(XmlSetki.GetAttribute("Used"), out boTmp)) cbXmax = boTmp;
                                break;
                            case "Window_Graph_MaxY":
                                if (Double.TryParse(XmlSetki.GetAttribute("Value"), NumberStyles.Number, Ci, out dd)) dYmax = dd;
                                if (Boolean.TryParse(XmlSetki.GetAttribute("Used"), out boTmp)) cbYmax = boTmp;
                                break;

                            case "Generator":
                                if (Double.TryParse(XmlSetki.GetAttribute("F1"), NumberStyles.Number, Ci, out dd))
                                    dF1 = dd;
                                if (Double.TryParse(XmlSetki.GetAttribute("F2"), NumberStyles.Number, Ci, out dd))
                                    dF2 = dd;
                                break;
                            case "Rin":
                                Int32 iii;
                                if (Int32.TryParse(XmlSetki.GetAttribute("iRin"), NumberStyles.Integer, Ci, out iii))
                                    iRin = (byte)iii;
                                break;
                            case "PredelPribor":
                                if (Int32.TryParse(XmlSetki.GetAttribute("iCheckPredel"), NumberStyles.Integer, Ci, out iii))
                                    iCheckPredel = (byte)iii;
                                break;
                            case ("Tpause"):
                                if (proc.ReadDoubleTryParse(XmlSetki, "Tpause", out dd, System.Globalization.NumberStyles.Number) == false)
                                    continue;
                                dTpause = dd;
                                break;
                            case "Izmeritel":
                                if (Int32.TryParse(XmlSetki.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out iii))
                                    iRin = iii;
                                if (Int32.TryParse(XmlSetki.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iii))
                                    iCheckPredel = (byte)iii;
                                break;

                            case "Data_Graph_AutoAFC_RMS":
                                 Int32 iCount_Graph = 0;
                                // проба пера 03022018
                                if (Double.TryParse(XmlSetki.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dd))
                                {
                                    if (mm != null && mm.ModelAFC != null && mm.ModelAFC.Annotations != null && mm.ModelAFC.Annotations.Count > 0)
                                    {
                                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC.Annotations[0]).Y = dd;
                                        mm.ModelAFC.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC.Axes[0].Title));
                                    }
                                }
                                if (Int32.TryParse(XmlSetki.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iii))
                                    iCount_Graph = iii;

                                // получено количество графиков
                                if (iCount_Graph < 1) break;

                                // чтение данных 
                                while (XmlSetki.Read())
                                {
                                    if (XmlSetki.NodeType == XmlNodeType.EndElement) break;
                                    if (XmlSetki.NodeType != XmlNodeType.Element) continue;
                                    if (XmlSetki.Name != ("Data_Graph")) break;
                                    int NumGraph = 0;
                                    int CountPoints = 0;
                                    // получен номер графика
                                    if (Int32.TryParse(XmlSetki.GetAttribute("N"), NumberStyles.Integer, Ci, out iii)) NumGraph = iii;
                                    if ((mm == null) || (mm.ModelAFC == null) || mm.ModelAFC.Series == null || mm.ModelAFC.Series.Count <= NumGraph)
                                        break;


                                    var LS = (OxyPlot.Series.LineSeries)mm.ModelAFC.Series[NumGraph];

                                    // название графика
                                    LS.Title = XmlSetki.GetAttribute("Title") ?? string.Empty;
                                    LS.Points.Clear();

                                    if (Int32.TryParse(XmlSetki.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iii))
                                        CountPoints = iii;

                                    if (CountPoints < 1) break;
                                    // чтение данных для графика
                                    while (XmlSetki.Read())
                                    {
                                        if (XmlSetki.NodeType == XmlNodeType.EndElement) break;
                                        if (XmlSetki.NodeType == XmlNodeType.Element)
                                        {
                                            if (XmlSetki.Name != ("Point")) break;

                                            double dx;
                                            double dy;
                                            if (proc.ReadDoubleTryParse(XmlSetki, "X", out dd, NumberStyles.Number) == false) continue;
                                            dx = dd;
                                            if (proc.ReadDoubleTryParse(XmlSetki, "Y", out dd, NumberStyles.Number) == false) continue;
                                            dy = dd;

                                            LS.Points.Add(new OxyPlot.DataPoint(dx, dy));
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                XmlSetki.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(strResultat + ex.ToString());
                boResult = false;
                MessageBox.Show("Не удалось произвести загрузку графика Осциллограмма RMS РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return boResult;
        }
        #endregion  загрузка графика

        #region ----------  мои обработчики графиков ----------
        // поменять путь и выбрать каталог для картинки
        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            string strReestrRes = proc.GetFilename((byte)33, ".png files|*.png", "png", true);
            if (strReestrRes != null)
            {
                oxypGraphAutoAFC.SaveBitmap(strReestrRes, 0, 0, null);
                // привлекаем внимание что записали
                proc.OpenContainingFolder(strReestrRes);
            }
        }

        // Добавление точки
        public int AddPointToAutoAFC(double X, double Y)
        {
            if (!AssertAutoAFC())
                return -1;

            try
            {
                var collection = mm.ModelAFC;
                // обращение к коллекции
                var cl = ((OxyPlot.Series.LineSeries)collection.Series[0]).Points;
                if (cl.Count == 0)
                {
                    ((OxyPlot.Series.LineSeries)collection.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                    return 0;
                }

                bool boInsert = false;
                int max = cl.Count;
                for (int i = 0; (i < max); i++)  // поиск точки с интересующим номером
                {
                    var p1 = cl[i];
                    if (Math.Abs(p1.X - X) < 10)
                    {
                        // удалить и вставить заместо замены - там бага
#if DEBUG
                        Console.WriteLine("---AddPointToAutoAFC--- X=" + p1.X.ToString() + ";Y=" + p1.Y.ToString());
#endif
                        cl.RemoveAt(i);
                        cl.Insert(i, new OxyPlot.DataPoint(X, Y));
                        boInsert = true;
                        break;
                    }
                    // находим место, где новый вставить
                    if (X < p1.X)
                    {
#if DEBUG
                        Console.WriteLine("---AddPointToAutoAFC--- X=" + p1.X.ToString() + ";Y=" + p1.Y.ToString());
#endif
                        cl.Insert(i, new OxyPlot.DataPoint(X, Y));
                        boInsert = true;
                        break;
                    }
                }

                if (!boInsert)
                    ((OxyPlot.Series.LineSeries)collection.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
                return 0;
            }
            catch (Exception ex)
            {
#if DEBUG
                Console.WriteLine("AutoAFC_IN1.xaml.cs    AddPointToAutoAFC( пишет)  " + ex.ToString());
#endif
            }
            return -1;
        }

        // Добавление точки в конец по Х
        public int AddNextPointToAutoAFC(double Y)
        {
            if (!AssertAutoAFC())
                return -1;
            double X = ((OxyPlot.Series.LineSeries)mm.ModelAFC.Series[0]).Points.Count;
            ((OxyPlot.Series.LineSeries)mm.ModelAFC.Series[0]).Points.Add(new OxyPlot.DataPoint(X, Y));
            return 0;
        }

        // очистка массива точек графика
        public int ClearPointsAutoAFC()
        {
            if (!AssertAutoAFC())
                return -1;

            // удаление всех точек
            ((OxyPlot.Series.LineSeries)mm.ModelAFC.Series[0]).Points.Clear();
            return 0;
        }

        // проверка
        public bool AssertAutoAFC()
        {
            if (mm != null && mm.ModelAFC != null && mm.ModelAFC.Series != null && mm.ModelAFC.Series[0] != null)
                return true;
            return false;
        }

        //загрузка массива RAW
        public void SetDataadcRAW_AutoAFC(ushort[] Arr)
        {
            var ttt1 = Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Arr == null) return;
                    ClearPointsAutoAFC();

                    for (int i = 0; i < Arr.Length; i++)
                    {
                        var o1 = Arr[i];
                        if (o1 == UInt16.MaxValue) break;
                        if (o1 > 2048)
                        {
                            AddPointToAutoAFC(i, o1 - 4096);
                        }
                        else
                        {
                            AddPointToAutoAFC(i, o1);
                        }
                    }


                    if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                    {
                        // ось y (axes[0])
                        mm.ModelAFC.Axes[0].Maximum = Double.NaN;
                        mm.ModelAFC.Axes[0].Minimum = Double.NaN;
                        // ось x (axes[1])
                        mm.ModelAFC.Axes[1].Maximum = Double.NaN;
                        mm.ModelAFC.Axes[1].Minimum = 0;
                    }
                    if ((cbXmax == false) && (cbYmax == false) && (cbYmin == false) && (cbXmin == false))
                    {  // подгон
                        oxypGraphAutoAFC.ResetAllAxes();

                    }
                    else
                    {
                        if (mm.ModelAFC.Axes != null && mm.ModelAFC.Axes.Count > 1)
                        {
                            // ось y (axes[0])
                            if (cbYmax)
                                mm.ModelAFC.Axes[0].Maximum = dYmax;
                            if (cbYmin)
                                mm.ModelAFC.Axes[0].Minimum = dYmin;
                            // ось x (axes[1])
                            if (cbXmax)
                                mm.ModelAFC.Axes[1].Maximum = dXmax;
                            if (cbXmin)
                                mm.ModelAFC.Axes[1].Minimum = dXmin;
                        }
                    }

                    oxypGraphAutoAFC.RefreshPlot(true);
                    boCircleReady = true;
                }));
        }
        #endregion  мои обработчики графика

        #region  обработки таблицы 

        // кнопка - таблица графика
        private void onViewTable(Object sender, RoutedEventArgs e)
        {
            if (mm == null || mm.ModelAFC == null)
                return;
            // данных для графика нет
            if (mm.ModelAFC.Series == null)
                return;
            if (mm.ModelAFC.Series.Select(t => (OxyPlot.Series.LineSeries)t).Select(LS => LS.Points.Count).Sum() == 0)
            {
                MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000);
                return;
            }
            //--
            string sXamlеGrafikFile = proc.CheckCreateTmpFile("rethf64.tmp");
            var plot = oxypGraphAutoAFC;
            if (plot == null)
                throw new ArgumentNullException("plot");

            try
            {
                if (!string.IsNullOrEmpty(sXamlеGrafikFile))
                    plot.SaveXaml(sXamlеGrafikFile);
            }
            catch (Exception)
            {
            }
            var wd = new common_proc.wTableGraph()
            {
                GraphHeight = oxypGraphAutoAFC.ActualHeight,
                GraphWidth = oxypGraphAutoAFC.ActualWidth,
                TypeDG = (byte)1,
                PathXamlGraphFile = sXamlеGrafikFile,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            wd.BindData(mm.ModelAFC, "0.000000 NO", (byte)0, (byte)0);
            wd.ShowDialog();

        }

        #endregion обработки таблицы

        private void onPrintGraph(Object sender, RoutedEventArgs e)
        {
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelAFC, Double.NaN, Double.NaN);
        }
        #endregion графики
    }
}
