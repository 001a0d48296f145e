/*
 * Sets up a WPF window that plots measurement tables on an OxyPlot chart with draggable
 * horizontal, vertical and band marker lines. It also derives passband figures and range-overflow
 * state from that chart and from the device driver. The constructor builds the view model `mm`,
 * binds each chart series to a table in `MainTc` and hooks the marker lines and view-model events
 * to the handlers below. `OnMoveLine` turns marker positions into shared values such as `dH1`,
 * `dFц1` and the band edges. `OnAnnotation` reads `dFц1` and `dSelect_Polosa` back to compute the
 * passband and unevenness. `CheckPredel` reads the driver's limit checks and applies the result to
 * `boPredel` on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using OxyPlot;
using System.IO.Ports; 

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для AFC_CW.xaml
    /// </summary>

    public partial class AFC : DrvRetHF64.WindowPribor
    {
        /// <summary>
        /// Gates `OnMoveLine`: while false, dragging the centre marker (annotation 4) no longer
        /// updates `dFц1`, though the band edge lines still follow it.
        /// </summary>
        private bool boChange_dFц = true;

        /// <summary>
        /// Holds the measurement tables; in the constructor, series i gets `Tables[i].Measures` as
        /// its points source when such a table exists.
        /// </summary>
        private TablesCollectionАЧХ MainTc = new TablesCollectionАЧХ();

        /// <summary>
        /// Setting this also refreshes the visibility of `MidPredel` and raises `PropertyChanged`,
        /// so bound UI sees the overflow state at once.
        /// </summary>
        public bool boPredel
        {
            get { return this._boPredel; }
            set
            {
                this._boPredel = value;
                DrvRetHF64.WindowPribor.UpdateVisibleDataFrameworkElement(MidPredel);

                this.NotifyPropertyChanged("boPredel");
            }
        }

        private System.DateTime startTime_GetRMS_Tek = DateTime.Now;
        private System.DateTime startTime_GetRMS = DateTime.Now;

        /// <summary>
        /// Leaves every field at its initializer and does not call `InitializeComponent`, so no
        /// chart, bindings or subscriptions exist on an instance built this way.
        /// </summary>
        public AFC()
        {
        }

        /// <summary>
        /// Invariant culture, so numbers format with a dot regardless of the user's locale.
        /// </summary>
        readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Gates `OnMoveLine`: while false, dragging the H1 line (annotation 0) no longer updates
        /// `dH1`.
        /// </summary>
        private bool boChange_dH1 = true;
        private int countBase = 65536;
        private int countMaxEl_1 = 2097152; // 2 048 * 1024;
        private int countMaxEl_2 = 4194304;// 4096 * 1024;
        private int iCount20 = 48;
        private bool bo3db = true;
        /// <summary>
        /// Конструктор класса AFC
        /// </summary>
        public AFC(proc_func_const.GroupMediator Mediator = null)
        {
            // All setup below runs only in this start mode; in any other mode the window gets no
            // components, data context or event subscriptions.
            if (proc_func_const.proc.iTypeStartProg == 2)
            {
                this.RTR = 8;
                this.iSetUpАЧХ = 0;

                // This value selects which driver limit check `CheckPredel` uses.
                this.iCheckPribor = (byte)4;// 4 - меры ADC1, 3 - меры ADC2 в ВЧ, 0 - меры ADC2 в НЧ
                this.vErr = this.vErr1 = System.Windows.Visibility.Collapsed;
                this.vErr2 = this.vErr3 = this.vErr4 = this.vErr5 = this.vErr6 = this.vErr7 = System.Windows.Visibility.Collapsed;
                this.vErr8 = this.vErr9 = System.Windows.Visibility.Collapsed;

                this.iPredelU = 2;
                this.boPredel = false;

                this.cbGraph_Scan = false;
                this.cb3Graph = true;
                this.cbGraph_dB_V = true;
                this.cbKompensacia = false;

                this.stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";
                // `double.MinValue` marks "no band measured"; `OnAnnotation` writes the same value
                // back when it cannot find two threshold crossings.
                this.dFpolosa_Central = this.dFpolosa_Left = this.dFpolosa_Right = this.dFpolosa = double.MinValue;

                this.boMKB = false;

                this.dС_cable = 200;
                this.dR1 = 75;
                this.dR2 = 75;
                this.dF1 = 20;
                this.dF2 = 1200 * 1000;

                this.dF = 10000;
                this.dU = 0.5;
                this.iTizm = 0;
                this.iRin = this.iRout = 0;

                // These assignments run after the earlier ones, so the window starts with dF1 =
                // 100 kHz, dF2 = 150 kHz, dF = 1 kHz and dU = 1.0, and with X limits of 0..512
                // further down.
                this.dF1 = 100.0e3;
                this.dF2 = 150.0e3;
                this.dF = 1e3;
                this.dU = 1.0;
                this.iTizm = 0;
                this.iRin = 1;
                this.dTizm = 48;
                this.dXmin = 100e3;
                this.dXmax = 1.1e5;

                this.dXmin = 0;
                this.dXmax = 512;
                this.dYmin = 0;
                this.dYmax = 1;

                dTpause = 15;

                _dA2 = 20;
                _dF1 = 0.1e6;
                _dF2 = 0.105e6;
                _dFc = 0.1e6;
                // Named XAML elements exist only after this call, so the assignment of
                // `lpRetomHFConnect` below must follow it.
                InitializeComponent();

                lbRetomHFConnect = lpRetomHFConnect;


                this.cbH1 = true;
                // With dF1 = 100e3 and dF2 = 150e3 this gives a centre of 125e3 and a width of
                // 50e3.
                this.dFц = (dF1 + dF2) / 2;
                this.dFш = Math.Abs(dF1 - dF2);

                // The same view model instance is both the binding source and the `mm` field that
                // every handler below reads.
                this.DataContext = mm = new ViewModelAFC_New();
                this.bNumberActiveGraph = 1;

                iTypeViewStep = iTypeViewNextStep = iTypeView = 0;

                sample_rate = 2500;

                this.mediator = Mediator;
                // ПОДПИСКА на получение сообщения от других окон.
                if (mediator != null)
                {
                    // Subscribes only when a mediator was passed in; with the default null the
                    // window receives no messages from other windows.
                    this.mediator.SignOnMsg(this.ReceiveMsg);
                }

                // Axes[0] is the vertical value axis and Axes[1] the frequency axis titled "Гц";
                // NaN limits let OxyPlot scale both to the data.
                if ((mm.ModelAFC_New != null) && (mm.ModelAFC_New.Axes != null) && (mm.ModelAFC_New.Axes.Count > 1))
                {
                    mm.ModelAFC_New.Axes[0].Maximum = Double.NaN;
                    mm.ModelAFC_New.Axes[0].Minimum = Double.NaN;
                    mm.ModelAFC_New.Axes[1].Title = "Гц";
                    mm.ModelAFC_New.Axes[1].Maximum = Double.NaN;
                    mm.ModelAFC_New.Axes[1].Minimum = Double.NaN;

                    if (this.cbGraph_dB_V == true)
                    {
                        // Called directly with null arguments so the axis mode matches
                        // `cbGraph_dB_V` before any user interaction; it was set to true above, so
                        // this branch runs.
                        this.cb_dB_V_Checked(null, null);
                    }
                    else
                    {
                        this.cb_dB_V_Unchecked(null, null);
                    }

                    if ((mm.ModelAFC_New.Annotations != null) && (mm.ModelAFC_New.Annotations.Count > 0))
                    {
                        // The axis-changed handlers are attached only when at least one annotation
                        // exists.
                        mm.ModelAFC_New.Axes[0].AxisChanged += new EventHandler<AxisChangedEventArgs>(this.ChangeYAxe);

                        // Formats the H1 label from its Y value with the value axis title
                        // appended. The format string is built at runtime from that title, so a
                        // title containing format characters changes how the number prints.
                        mm.ModelAFC_New.Annotations[0].Text =
                            String.Format("H1 {0}",
                            ((LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(String.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));

                        ((LineAnnotation)mm.ModelAFC_New.Annotations[0]).MouseMove += this.OnMoveLine;

                        // Annotation 1 is H2, 2 and 3 are V1 and V2, and 4 is the centre marker.
                        // Each gets a label and a `MouseMove` hook only if the collection is long
                        // enough. Annotations 5 and 6 get neither; `OnMoveLine` positions them.
                        if (mm.ModelAFC_New.Annotations.Count > 1)
                        {
                            mm.ModelAFC_New.Annotations[1].Text =
                                String.Format("H2 {0}",
                                ((LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y.ToString(String.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));

                            ((LineAnnotation)mm.ModelAFC_New.Annotations[1]).MouseMove += this.OnMoveLine;
                        }

                        mm.ModelAFC_New.Axes[1].AxisChanged += new EventHandler<AxisChangedEventArgs>(this.ChangeXAxe);

                        if (mm.ModelAFC_New.Annotations.Count > 2)
                        {
                            // A V1 line at X = 100000 would show as "V1 100000 Гц".
                            mm.ModelAFC_New.Annotations[2].Text =
                                String.Format("V1 {0}",
                                ((LineAnnotation)mm.ModelAFC_New.Annotations[2]).X.ToString(String.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));

                            ((LineAnnotation)mm.ModelAFC_New.Annotations[2]).MouseMove += this.OnMoveLine;
                        }

                        if (mm.ModelAFC_New.Annotations.Count > 3)
                        {
                            mm.ModelAFC_New.Annotations[3].Text =
                                String.Format("V2 {0}",
                                ((LineAnnotation)mm.ModelAFC_New.Annotations[3]).X.ToString(String.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));

                            ((LineAnnotation)mm.ModelAFC_New.Annotations[3]).MouseMove += this.OnMoveLine;
                        }

                        if (mm.ModelAFC_New.Annotations.Count > 4)
                        {
                            mm.ModelAFC_New.Annotations[4].Text =
                                String.Format("{0}",
                                ((LineAnnotation)mm.ModelAFC_New.Annotations[4]).X.ToString(String.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));

                            ((LineAnnotation)mm.ModelAFC_New.Annotations[4]).MouseMove += this.OnMoveLine;
                        }
                    }

                    //Заполняем Series точками из таблицы
                    for (int i = 0; i < mm.ModelAFC_New.Series.Count; i++)
                    {
                        LineSeries ls = (LineSeries)mm.ModelAFC_New.Series[i];
                        // Series without a matching table keep whatever `ItemsSource` they already
                        // had.
                        if (MainTc.Tables.Count > i)
                        {
                            ls.ItemsSource = this.MainTc.Tables[i].Measures;
                        }
                    }
                }

                // These events feed `OnPolosa` and `OnAnnotation`, which recompute the band values
                // whenever the view model reports a change.
                mm.PolosasChanged += this.OnPolosa;
                mm.AnnotationChanged += this.OnAnnotation;
            }
        }

        private void OnPolosa(object sender, EventArgs e)
        {
            if (mm != null)
            {
                // Takes the band width as computed by the view model, replacing any value
                // `OnAnnotation` stored.
                dFpolosa = mm.dddd;
            }
        }

        private void OnAnnotation(object sender, EventArgs e)
        {
            // Recomputes the passband (`dFpolosa`, `dFpolosa_Left`, `dFpolosa_Right`,
            // `dFpolosa_Central`) from where the curve crosses the H1 threshold, and the
            // unevenness `dNeravnAFC` inside the band selected by the centre marker.
            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Series != null) && (mm.ModelAFC_New.Series.Count > 0))
            {
                try
                {
                    LineSeries ls = (LineSeries)mm.ModelAFC_New.Series[0];
                    bool boLsPoint = false;
                    // Picks the first series that has points and a non-empty title. If none
                    // qualifies, `boLsPoint` stays false and the band values are reset to the
                    // sentinel.
                    for (int i = 0; i < mm.ModelAFC_New.Series.Count; i++)
                    {
                        ls = (LineSeries)mm.ModelAFC_New.Series[i];
                        if ((ls.Points.Count > 0) && (ls.Title != String.Empty))
                        {
                            boLsPoint = true;
                            break;
                        }
                    }


                    if ((boLsPoint == true) && (ls.Points.Count > 1) && (mm.ModelAFC_New.Axes.Count > 1))
                    {
                        //Достигнутые значения
                        ScreenPoint prev_sp, p1, p2;
                        p1 = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        prev_sp = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        p2 = new ScreenPoint(ls.Points[1].X, ls.Points[1].Y);

                        // The spacing of the first two points is taken as the step of the whole
                        // curve. It widens the selected band by half a step on each side, so edge
                        // points just outside it still count.
                        double delta_Points = p2.X - prev_sp.X;

                        //Границы полосы
                        double polosa_Left = this.dFц1 - this.dSelect_Polosa / 2;
                        double polosa_Right = this.dFц1 + this.dSelect_Polosa / 2;

                        //Значения двух отрезков на границах полосы пропускания
                        double max_Y = Double.MinValue, min_Y = Double.MinValue;

                        // Перебор точек линии графика
                        if ((mm.ModelAFC_New.Annotations != null) && (mm.ModelAFC_New.Annotations.Count > 0))
                        {
                            // The threshold is a horizontal segment at the H1 height spanning the
                            // visible frequency range. Each curve segment is tested against it.
                            ScreenPoint line_Point1 = new ScreenPoint(mm.ModelAFC_New.Axes[1].ActualMinimum, ((LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y);
                            ScreenPoint line_Point2 = new ScreenPoint(mm.ModelAFC_New.Axes[1].ActualMaximum, ((LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y);

                            List<ScreenPoint> cross_Points = new List<ScreenPoint>();

                            ScreenPoint rel, p3;
                            // Walks consecutive point pairs, with `prev_sp` trailing one point
                            // behind `p2`; the starting pair is points 0 and 1.
                            for (int i = 1; i < ls.Points.Count; i++)
                            {
                                p2 = new ScreenPoint(ls.Points[i].X, ls.Points[i].Y);

                                //Вычисляем точки пересечения сегмента графика с линией пересечения для вычисления полосы пропускания по пересечению порога
                                if (proc_func_const.proc.Crossing(prev_sp, p2, line_Point1, line_Point2, out rel))
                                {
                                    cross_Points.Add(rel);
                                }

                                //Перебираем точки внутри полосы
                                if ((ls.Points[i].X >= polosa_Left - 0.5 * delta_Points) &&
                                    (ls.Points[i].X <= polosa_Right + 0.5 * delta_Points)
                                    )
                                {
                                    //Вычисляем точки пересечения сегмента графика с левой границей полосы
                                    if (min_Y == Double.MinValue)
                                    {
                                        if (proc_func_const.proc.Crossing(new ScreenPoint(ls.Points[i].X, ls.Points[i].Y), new ScreenPoint(ls.Points[i - 1].X, ls.Points[i - 1].Y),
                                            new ScreenPoint(polosa_Left, mm.ModelAFC_New.Axes[1].ActualMinimum), new ScreenPoint(polosa_Left, mm.ModelAFC_New.Axes[1].ActualMaximum), out p1))
                                        {
                                            min_Y = p1.Y;
                                        }
                                        else
                                        {
                                            min_Y = ls.Points[i].Y;
                                        }
                                    }

                                    if (max_Y == Double.MinValue)
                                    {
                                        if (proc_func_const.proc.Crossing(new ScreenPoint(ls.Points[i].X, ls.Points[i].Y), new ScreenPoint(ls.Points[i - 1].X, ls.Points[i - 1].Y),
                                            new ScreenPoint(polosa_Left, mm.ModelAFC_New.Axes[1].ActualMinimum), new ScreenPoint(polosa_Left, mm.ModelAFC_New.Axes[1].ActualMaximum), out p3))
                                        {
                                            max_Y = p3.Y;
                                        }
                                        else
                                        {
                                            max_Y = ls.Points[i].Y;
                                        }
                                    }

                                    if (ls.Points[i].Y >= max_Y)
                                        max_Y = ls.Points[i].Y;

                                    if (ls.Points[i].Y <= min_Y)
                                        min_Y = ls.Points[i].Y;
                                }

                                prev_sp = p2;
                            }

                            double max_Y1 = max_Y, min_Y1 = min_Y;

                            // The unevenness is updated only if at least one point fell inside the
                            // band; otherwise `dNeravnAFC` keeps its previous value.
                            if ((max_Y1 > Double.MinValue) && (min_Y1 > Double.MinValue))
                                dNeravnAFC = Math.Abs(max_Y1 - min_Y1);

                            ScreenPoint p;
                            // The first and last crossings bound the passband. Crossings at 98000
                            // and 102000 give a width of 4000 and a centre of 100000; inner
                            // crossings from ripple are ignored.
                            if (cross_Points.Count > 1)
                            {
                                p = cross_Points[0];
                                dFpolosa_Left = p.X;
                                p = cross_Points[cross_Points.Count - 1];
                                dFpolosa_Right = p.X;
                                p = cross_Points[cross_Points.Count - 1];
                                p1 = cross_Points[0];
                                dFpolosa = p.X - p1.X;

                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                            }
                            else
                            {
                                dFpolosa_Right = dFpolosa = Double.MinValue;
                                dFpolosa_Left = dFpolosa_Central = Double.MinValue;
                            }
                        }
                    }
                    else
                    {
                        dFpolosa_Right = dFpolosa = Double.MinValue;
                        dFpolosa_Left = dFpolosa_Central = Double.MinValue;
                    }
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Runs while a marker line is dragged. It copies marker positions into the window's
        /// properties and keeps the band edge lines centred on the centre marker.
        /// </summary>
        private void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Annotations != null) && (mm.ModelAFC_New.Annotations.Count > 0))
            {
                LineAnnotation la = (LineAnnotation)mm.ModelAFC_New.Annotations[0];
                if (boChange_dH1)
                {
                    // `dH1` follows the H1 height, which `OnAnnotation` also uses as its crossing
                    // threshold.
                    dH1 = la.Y;
                }
                Console.WriteLine("Позиция H1 =  " + la.Text);

                if (mm.ModelAFC_New.Annotations.Count > 1)
                {
                    LineAnnotation la2 = (LineAnnotation)mm.ModelAFC_New.Annotations[1];
                    Console.WriteLine("Позиция H2=  " + la2.Text);
                    if ((mm.ModelAFC_New.Axes != null) && (mm.ModelAFC_New.Axes.Count > 0))
                    {
                        // Absolute gap between H1 and H2 with the value axis title appended: H1 at
                        // -3 and H2 at -6 give "3.000" followed by that title.
                        dHoriz = String.Format("{0:0.000} {1}", Math.Abs(la.Y - la2.Y), mm.ModelAFC_New.Axes[0].Title);
                        Console.WriteLine("дельта H H1 H2=  " + dHoriz);
                    }
                }
            }

            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Annotations != null) && (mm.ModelAFC_New.Annotations.Count > 2))
            {
                LineAnnotation la = (LineAnnotation)mm.ModelAFC_New.Annotations[2];
                Console.WriteLine("Позиция V1 =  " + mm.ModelAFC_New.Annotations[2].Text);

                if (mm.ModelAFC_New.Annotations.Count > 3)
                {
                    LineAnnotation la2 = (LineAnnotation)mm.ModelAFC_New.Annotations[3];
                    Console.WriteLine("Позиция V2=  " + la2.Text);
                    if ((mm.ModelAFC_New.Axes != null) && (mm.ModelAFC_New.Axes.Count > 1))
                    {
                        // Same for V1 and V2 on the frequency axis: V1 at 98000 and V2 at 102000
                        // give "4000.000 Гц".
                        dVert = String.Format("{0:0.000} {1}", Math.Abs(la.X - la2.X), mm.ModelAFC_New.Axes[1].Title);
                        Console.WriteLine("дельта V V1 V2=  " + dVert);
                    }
                }
            }

            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Annotations != null))
            {
                if (mm.ModelAFC_New.Annotations.Count > 4)
                {
                    LineAnnotation la = (LineAnnotation)mm.ModelAFC_New.Annotations[4];
                    if (boChange_dFц)
                    {
                        // `dFц1` is the band centre that `OnAnnotation` reads, so moving this
                        // marker moves the band used for the unevenness.
                        dFц1 = la.X;
                    }

                    Console.WriteLine("Позиция X =  " + mm.ModelAFC_New.Annotations[4].Text);
                }

                // The edge lines sit half the selected band on each side of the centre marker: at
                // X = 100000 with a band of 4000 they land at 98000 and 102000.
                if (mm.ModelAFC_New.Annotations.Count > 5)
                {
                    ((LineAnnotation)mm.ModelAFC_New.Annotations[5]).X = ((LineAnnotation)mm.ModelAFC_New.Annotations[4]).X - this.dSelect_Polosa / 2;
                }

                if (mm.ModelAFC_New.Annotations.Count > 6)
                {
                    ((LineAnnotation)mm.ModelAFC_New.Annotations[6]).X = ((LineAnnotation)mm.ModelAFC_New.Annotations[4]).X + this.dSelect_Polosa / 2;
                }
            }

            // ! Без этой команды интерфейc будет обрабатывать перемещение маркеров мыши
            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Queries the driver's three limit checks and applies the one chosen by `iCheckPribor`.
        /// With no driver, all three results stay false.
        /// </summary>
        private void CheckPredel()
        {
            bool ADC1_3Predel = false, ADC2_3Predel_Uнч = false, ADC2_2Predel_Uвч = false;
            if (this.drv != null)
            {
                proc_func_const.RetomInformation RI = ((DrvRetHF64.CDrvRetom)this.drv).GetRI();
                DrvRetHF64.RetomHF64_Parameters RetomHF64_Parameters = ((DrvRetHF64.CDrvRetom)this.drv)._RetomHF64_Parameters_;

                if (RetomHF64_Parameters != null)
                {
                    ADC1_3Predel = RetomHF64_Parameters.ChecADC1_3Predel(RI);
                    ADC2_3Predel_Uнч = RetomHF64_Parameters.ChecADC2_3Predel_Uнч(RI);
                    ADC2_2Predel_Uвч = RetomHF64_Parameters.ChecADC2_2Predel_Uвч(RI);
                }
            }
            // The checks run on the calling thread, but `boPredel` and `iPredelU` are changed
            // through the dispatcher so their notifications reach the UI on its own thread.
            this.Dispatcher.Invoke
            (
                new Action
                (
                    () =>
                    {
                        // Values 1 and 2 clear the flag; any value not listed leaves `boPredel`
                        // unchanged.
                        switch (this.iCheckPribor)
                        {
                            case 3: this.boPredel = ADC2_2Predel_Uвч; break;
                            case 4: this.boPredel = ADC1_3Predel; break;
                            case 0: this.boPredel = ADC2_3Predel_Uнч; break;
                            case 1:
                                this.boPredel = false;
                                break;
                            case 2:
                                this.boPredel = false;
                                break;
                        }

                        // With no overflow reported, a selected range of 3 steps back to 2; other
                        // ranges are left as they are.
                        if (!this.boPredel)
                        {
                            if (this.iPredelU == 3)
                            {
                                this.iPredelU = 2;
                            }
                        }
                    }
                )
            );

        }
    }
}
