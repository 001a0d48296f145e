/*
 * Runs a frequency-sweep impedance check in a plot window and turns the device's sampled voltages
 * into Z, R, X and phase points. The constructor sets sweep defaults, configures the plot axes and
 * draggable line annotations, and registers ReceiveMsg with the mediator. ReceiveMsg drives the
 * sweep through a chain of messages: a generator-set message triggers Shot, a data reply (905)
 * hands samples to GetDataRZ, and a step message moves dFtek on until it passes dF2. Shared bool
 * gates (boStartRZ, boRZReadySend_Gen, boReadyGetData and others) decide which stage may run next.
 * Measured and calibration points go into frequency-sorted tables in MainTc. Calc_R_Z_Fi derives
 * the phase with a Goertzel filter on two interleaved channels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DrvRetHF64;


using OxyPlot;



namespace RetomHF64_HAND
{
    public partial class RZ : WindowPribor
    {

        /// <summary>
        /// Both collections are created once in the constructor. In MainTc, table 0 holds the
        /// measured points and table 1 the calibration points; MeasuresAdd_ reads table 1 to
        /// correct the phase of points it writes into table 0.
        /// </summary>
        private readonly TablesCollection MainTc, MainTc_ForCorrect;

        byte bNumberActiveGraph;

        /// <summary>
        /// While true, OnMoveLine copies the Y of the first line annotation into dH1 on every drag;
        /// the constructor sets it to true.
        /// </summary>
        bool boChange_dH1;

        DateTime startTime_2;

        /// <summary>
        /// Used in Calc_R_Z_Fi as z = R1 * (Uhf - U1) / U1 * Rk / kZ; for example U1 = 0.2, Uhf =
        /// 0.3 and kZ = 150 give 450 * 0.1 / 0.2 * 150 / 150 = 225.
        /// </summary>
        static double R1 = 450.0;
        static double Rk = 150.0;

        static int countBase = 65536;
        static int countMaxEl_1 = 2097152;
        /// <summary>
        /// Twice countMaxEl_1, so 4194304.
        /// </summary>
        static int countMaxEl_2 = 2 * countMaxEl_1;

        /// <summary>
        /// Marked volatile so that a write on one thread is seen by reads on other threads without
        /// a lock; the constructor starts it at true.
        /// </summary>
        volatile bool boZeroArr;
        DateTime startTime;
        int iCount20;
        bool bo3db;

        DateTime startTime_, startTime_GetRMS_Tek, startTime_GetRMS;

        /// <summary>
        /// Set to the invariant culture in the constructor, so number text built with it does not
        /// depend on the user's regional settings.
        /// </summary>
        readonly CultureInfo Ci;

        /// <summary>
        /// Multiplier on the frequency in Calc_R_Z_Fi's normalised bin: with 8 and 100000 Hz the
        /// bin is 8 * 100000 / 5e7 = 0.016 cycles per sample.
        /// </summary>
        int iCountDiv;

        /// <summary>
        /// Set in the constructor so that the first message ReceiveMsg gets runs ClearParam;
        /// ReceiveMsg then resets it, so later messages skip the clear.
        /// </summary>
        private bool boNeedClear;
        private bool boFirstStart;
        /// <summary>
        /// Событие - какая-то из полос даёт корректные данные
        /// </summary>
        private void OnPolosa(object sender, EventArgs e)
        {
            // Copies the view model's dddd value into dFpolosa. Nothing happens while mm is still
            // null.
            if (mm != null)
            {

                dFpolosa = mm.dddd;

            }




        }
        /// <summary>
        /// Событие - заложенны позиция for F -1 
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {

            // Finds where the plotted curve crosses the first line annotation (a horizontal level)
            // and stores the left and right crossings, the band width between them and its centre.
            // Each guard is needed because the indexing below assumes at least one series, two
            // axes and one annotation.
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null && mm.ModelRZ.Series.Count > 0)
            {
                try
                {
                    // The loop keeps the first series that has points and a non-empty title; if
                    // none qualifies, ser ends as the last series checked.
                    LineSeries ser = (LineSeries)mm.ModelRZ.Series[0];
                    for (int i = 0; i < mm.ModelRZ.Series.Count; i++)
                    {
                        ser = (LineSeries)mm.ModelRZ.Series[i];
                        if (ser.Points.Count > 0 && ser.Title != string.Empty) break;
                    }
                    if (ser.Points.Count > 0 && mm.ModelRZ.Axes.Count > 1)
                    {
                        // ScreenPoint is used here only as an X/Y pair holding data coordinates of
                        // the curve, not screen pixels.
                        ScreenPoint p1 = new ScreenPoint(ser.Points[0].X, ser.Points[0].Y);

                        if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                        {
                            // The level line is modelled as a segment spanning the whole visible
                            // range of axis 1 at annotation 0's Y, so a crossing anywhere on
                            // screen is found.
                            ScreenPoint p4 = new ScreenPoint(mm.ModelRZ.Axes[1].ActualMinimum, ((LineAnnotation)mm.ModelRZ.Annotations[0]).Y);
                            ScreenPoint p5 = new ScreenPoint(mm.ModelRZ.Axes[1].ActualMaximum, ((LineAnnotation)mm.ModelRZ.Annotations[0]).Y);

                            List<ScreenPoint> arr1_crossPoints = new List<ScreenPoint>();

                            // Each pass tests the segment between consecutive curve points against
                            // the level line; p1 then moves to p2 so that every neighbouring pair
                            // is tested once.
                            for (int i = 1; i < ser.Points.Count; i++)
                            {
                                ScreenPoint p2 = new ScreenPoint(ser.Points[i].X, ser.Points[i].Y);
                                ScreenPoint intersection_point;
                                if (proc_func_const.proc.Crossing(p1, p2, p4, p5, out intersection_point))
                                {
                                    arr1_crossPoints.Add(intersection_point);
                                }
                                p1 = p2;
                            }


                            // At least two crossings are needed to form a band. The first crossing
                            // is the left edge and the last is the right edge, so any crossings
                            // between them are ignored. Example: crossings at 99000 and 103000
                            // give a width of 4000 and a centre of 101000.
                            if (arr1_crossPoints.Count > 1)
                            {
                                // A NaN left crossing is stored as double.MinValue, but the width
                                // and centre still use the raw X.
                                dFpolosa_Left = !double.IsNaN(arr1_crossPoints[0].X) ? arr1_crossPoints[0].X : double.MinValue;
                                dFpolosa_Right = arr1_crossPoints[arr1_crossPoints.Count - 1].X;
                                dFpolosa = ( arr1_crossPoints[arr1_crossPoints.Count - 1].X - arr1_crossPoints[0].X);
                                dFpolosa_Central = dFpolosa_Left + (dFpolosa / 2);
                            }
                            else
                            {
                                // With fewer than two crossings, all four band values go back to
                                // double.MinValue, the same no-value marker the constructor sets.
                                dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
                            }



                        }


                    }
                }
                catch (Exception)
                {
                }


            }


        }
        #region dHoriz,dVert - дельта между двух активных значков в полосах

        /// <summary>
        /// The setter stores the text and refreshes tbdeltaH, so assigning this property is enough
        /// to update the displayed horizontal delta.
        /// </summary>
        public string dHoriz
        {
            get { return _dHoriz; }
            set
            {
                _dHoriz = value;
                UpdateDataFrameworkElement(tbdeltaH);
            }
        }




        /// <summary>
        /// Like dHoriz, but it refreshes tbdeltaV.
        /// </summary>
        public string dVert
        {
            get { return _dVert; }
            set
            {
                _dVert = value;
                UpdateDataFrameworkElement(tbdeltaV);
            }





        }


        #endregion
        /// <summary>
        /// Annotations 0 and 1 act as horizontal markers compared by Y; annotations 2 and 3 act as
        /// vertical markers compared by X. Each distance is written with three decimals followed by
        /// its axis title (axis 0 for H, axis 1 for V). For example, H1 at 2.5 and H2 at 1.2 give
        /// "1.300 " plus axis 0's title.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
            {
                LineAnnotation an1 = (LineAnnotation)mm.ModelRZ.Annotations[0];
                if (boChange_dH1) dH1 = an1.Y;
                Console.WriteLine("Позиция H1 =  " + an1.Text);
                if (mm.ModelRZ.Annotations.Count > 1)
                {
                    LineAnnotation an2 = (LineAnnotation)mm.ModelRZ.Annotations[1];
                    Console.WriteLine("Позиция H2=  " + an2.Text);
                    if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 0)
                    {
                        dHoriz = string.Format("{0:0.000} {1}",Math.Abs(an1.Y - an2.Y), mm.ModelRZ.Axes[0].Title);
                        Console.WriteLine("дельта H H1 H2=  " + dHoriz);
                    }


                }

            }

            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 2)
            {
                LineAnnotation an3 = (LineAnnotation)mm.ModelRZ.Annotations[2];
                Console.WriteLine("Позиция V1 =  " + an3.Text);
                if (mm.ModelRZ.Annotations.Count > 3)
                {
                    LineAnnotation an4 = (LineAnnotation)mm.ModelRZ.Annotations[3];
                    Console.WriteLine("Позиция V2=  " + an4.Text);
                    if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                    {
                        dVert = string.Format("{0:0.000} {1}", Math.Abs(an3.X - an4.X), mm.ModelRZ.Axes[1].Title);
                        Console.WriteLine("дельта V V1 V2=  " + dVert);
                    }


                }

            }

            // Marks the mouse event as handled so the plot does not process the drag further; the
            // check allows a direct call with a null argument.
            if (e != null) e.Handled = true;
        }

        /// <summary>
        /// The fields set before the check on iTypeStartProg are set in every case. The closing
        /// brace of that if block is the one just before the constructor's own closing brace.
        /// </summary>
        public RZ(proc_func_const.GroupMediator Mediator = null) : base()
        {

            MainTc = new TablesCollection();
            MainTc_ForCorrect = new TablesCollection();

            startTime_GetRMS_Tek = DateTime.Now;
            startTime_GetRMS = DateTime.Now;
            bNumberActiveGraph = 1;

            boChange_dH1 = true;

            startTime_2 = DateTime.Now;
            boZeroArr = true;
            startTime = DateTime.Now;
            iCount20 = 48;
            bo3db = true;
            startTime_ = DateTime.Now;
            Ci = CultureInfo.InvariantCulture;
            iCountDiv = 8;
            boNeedClear = true;
            boFirstStart = true;


            // Everything from here to the end of the constructor, including InitializeComponent,
            // creating mm and the plot setup, runs only when iTypeStartProg is 5. This is why the
            // handlers check mm for null.
            if (proc_func_const.proc.iTypeStartProg == 5)
            {
                boStartRZ = false;


                RTR = 39;
                iCheckPribor = 100; //выбранный прибор для проверки
           


            vStartGenInfo = Visibility.Collapsed;
            vCorrectInfo = Visibility.Collapsed;
            vErr = Visibility.Collapsed;
            vErr1 = Visibility.Collapsed;
            vErr2 = Visibility.Collapsed;
            vErr3 = Visibility.Collapsed;
            vErr4 = Visibility.Collapsed;
            vErr5 = Visibility.Collapsed;
            vErr6 = Visibility.Collapsed;
            vErr7 = Visibility.Collapsed;
            vErr8 = Visibility.Collapsed;
            vErr9 = Visibility.Collapsed;

            iPredelU = 1;
            iPredelUвч = 2;




            cbGraph_Scan = false;
            cb3Graph = true;
            cbGraph_dB_V = false;

            // double.MinValue serves as the no-value marker for the band results, which
            // OnAnnotation also restores.
            dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;

            stWarningClose = @"Нажмите кнопку 'Стоп' перед закрытием проверки";
            dR1 = 75;
            dR2 = 75;

            dF1 = 20;
            dF2 = 1200000;
            dF = 10000;
            dU = 0.5;
            iTizm = 0;
            iRin = iRout = 0;


            // This second group of assignments overrides the first one, so the defaults in effect
            // are dF1 = 80000, dF2 = 200000, dF = 1000 and dU = 1. Likewise, dXmin and dXmax end
            // up as 0 and 512.
            dF1 = 80000;
            dF2 = 200000;
            dF = 1000;
            dU = 1;
            iTizm = 0;
            iRin = iRout = 0;

            dTizm = 48;

            dXmin = 100000;
            dXmax = 110000;
dXmin = 0;
            dXmax = 512;

            dYmin = 0;

            dYmax = 1;

            dTpause = 15;
            _dA2 = 20;
            _dF1 = 100000;
            _dF2 = 105000;
            _dFc = 100000;

            // Named elements such as cb_dB_V, tbdeltaH and pbWork are assigned by this call, so
            // code that uses them has to come after it.
            InitializeComponent();

            // mm is created here and becomes the binding source; ModelRZ's axes, series and
            // annotations are configured only after this.
            DataContext = mm = new ViewModelRZ();

            boPredel = false;
            cbH1 = true;
         

            sample_rate = 2500;


            // Registering ReceiveMsg with the mediator is the only path in this constructor by
            // which device messages reach the window; with no mediator, the window receives none
            // through it.
            mediator = Mediator;
            if (mediator != null)
            {
                mediator.SignOnMsg(new proc_func_const.GroupMediator.CallbackMsg(ReceiveMsg));

            }

            #region Ось Z - амплитуда , X -частота , Y - угол
            // Setting Minimum and Maximum to NaN lets OxyPlot choose the range automatically,
            // while the Absolute limits bound zooming and panning. Three axes must exist because
            // indices 0 to 2 are used.
            if (mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 2)
            {
                mm.ModelRZ.Axes[0].Maximum = double.NaN;
                mm.ModelRZ.Axes[0].Minimum = double.NaN;
                mm.ModelRZ.Axes[0].AbsoluteMaximum = proc_func_const.Constants.MAX_Z * 1.05;
                mm.ModelRZ.Axes[0].AbsoluteMinimum = -10;
                // This overrides the -10 set on the line above, so the lower pan limit ends up as
                // -MAX_Z * 1.05, symmetric with the upper one.
                mm.ModelRZ.Axes[0].AbsoluteMinimum = -proc_func_const.Constants.MAX_Z * 1.05;

                mm.ModelRZ.Axes[1].Maximum = double.NaN;
                mm.ModelRZ.Axes[1].Minimum = double.NaN;
                mm.ModelRZ.Axes[1].AbsoluteMaximum = proc_func_const.Constants.MAX_FREQ_ADC1 * 1.1;
                mm.ModelRZ.Axes[1].AbsoluteMinimum = 0;

                mm.ModelRZ.Axes[2].Maximum = double.NaN;
                mm.ModelRZ.Axes[2].Minimum = double.NaN;
                // The angle axis allows ±185 so that phases wrapped to ±180 degrees stay fully
                // visible.
                mm.ModelRZ.Axes[2].AbsoluteMaximum = 185;
                mm.ModelRZ.Axes[2].AbsoluteMinimum = -185;
            #endregion

            #region Добавляет прослушку для перемещения LineAnnotation - делает горизонтал и вертикале в проверке усилителя
                if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                {
                    mm.ModelRZ.Axes[0].AxisChanged += ChangeYAxe;
                    // The axis title goes into a custom numeric format string, so the label reads
                    // as the Y value with two decimals followed by that title.
                    mm.ModelRZ.Annotations[0].Text = ((LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString( string.Format("0.00 {0}",mm.ModelRZ.Axes[0].Title));
                    ((LineAnnotation)mm.ModelRZ.Annotations[0]).MouseMove += OnMoveLine;
                    mm.ModelRZ.Axes[1].AxisChanged += ChangeXAxe;

                    if (mm.ModelRZ.Annotations.Count > 2)
                    {
                        // The vertical markers are labelled V1 or V2 followed by their X rounded
                        // to a whole number and the frequency axis title.
                        mm.ModelRZ.Annotations[2].Text = "V1 " + ((LineAnnotation)mm.ModelRZ.Annotations[2]).X.ToString( string.Format("0 {0}", mm.ModelRZ.Axes[1].Title));
                        ((LineAnnotation)mm.ModelRZ.Annotations[2]).MouseMove += OnMoveLine;
                    }
                    if (mm.ModelRZ.Annotations.Count > 3)
                    {
                        mm.ModelRZ.Annotations[3].Text = "V2 " + ((LineAnnotation)mm.ModelRZ.Annotations[3]).X.ToString(string.Format("0 {0}", mm.ModelRZ.Axes[1].Title));
                        ((LineAnnotation)mm.ModelRZ.Annotations[3]).MouseMove += OnMoveLine;
                    }
                }
            }

            #endregion

            // After the checkbox is forced on, its checked handler is called directly with null
            // arguments to apply the dB view, because no click event fires here.
            cbGraph_dB_V = true;

            if (cb_dB_V != null) cb_dB_V.Visibility = Visibility.Collapsed;
            if (cbGraph_dB_V) cb_dB_V_Checked(null, null);
            else cb_dB_V_Unchecked(null, null);


            // Band width updates come from the view model's events: PolosasChanged feeds OnPolosa
            // and AnnotationChanged feeds OnAnnotation.
            mm.PolosasChanged += OnPolosa;







            mm.AnnotationChanged += OnAnnotation;

#region Устанавливает всем графикам smooth - градация

            if (mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null && mm.ModelRZ.Series.Count > 0)
            {
                try
                {

                    // The cast runs lazily inside the foreach. A series that is not a LineSeries
                    // throws InvalidCastException there, which the catch swallows, and series
                    // after it keep their previous interpolation.
                    IEnumerable<LineSeries> series = mm.ModelRZ.Series.Select(t => (LineSeries)t);
                    foreach (var linSer in series)
                    {
                        linSer.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
                    }
                }
                catch (Exception)
                {
                }


            }


#endregion



        }
        }

        /// <summary>
        /// The base handler runs first for every message. Next comes the one-time clear, and after
        /// that all other handling applies only when iTypeStartProg is 5. Dispatcher.Invoke blocks
        /// the calling thread until the UI thread has run each action, so flag changes inside those
        /// actions are done before the next message is processed.
        /// </summary>
        public override void ReceiveMsg(
            long message,
          long command = 0,
          object oParam1 = null,
          object oParam2 = null,
          object oParam3 = null,
          object oParam4 = null,
          object oParam5 = null,
          object oParam6 = null

           )
        {



            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Clearing runs on the first incoming message after boNeedClear is set, before the
            // start-type filter below.
            if (boNeedClear)
                Dispatcher.Invoke(new Action(() =>
                {
                    {

                        ClearParam();
                        boNeedClear = false;
                    }
                }));

            if (proc_func_const.proc.iTypeStartProg != 5) return;

            // typeCode1 is used later, in the step case, to decide whether oParam1 carries a
            // double step.
            TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null) { TypeCode typeCode2 = Type.GetTypeCode(oParam2.GetType()); }
            if (oParam3 != null) { TypeCode typeCode3 = Type.GetTypeCode(oParam3.GetType()); }


            #region Обработка состояний -предел , контролируемое усиление - предупреждения о начале генерациии и перед началом проверки - т.е. остановились показания будут корректны .

            // Message 10001 with command 100 runs CheckPredel before, and independently of, the
            // switch below.
            if (message == 10001L && command == 100L) CheckPredel();

            switch (message)
            {
                // Messages 111 and 171 share this branch and react only to command 77, the
                // driver's "generator set" (SET_U_GEN_OK): while the sweep runs, the point is taken
                // as in FPvh_strokaRZ, with the gates lowered around Shot so DoRZ restarts its timer.
                case 111: //вернулся с состояния - предел

                case 171: //сработал предел

                    if (command == 77) //генератор установлен - 77
                    {

                        // All five conditions must hold: the window is shown, no stop is pending,
                        // and the sweep, data and start gates are open; otherwise the
                        // generator-set notice is ignored.
                        if (base.IsVisible && !boStart_Stop && boStartRZ && boReadyGetData && boStart) //если выбран этот проуерка и активирован
                        {

                            Dispatcher.Invoke(new Action(() =>
                            {
                                boStartRZ = false;
                                boRZReadySend_Gen = false;
                                boReadyGetData = false;
                                if (boStart)
                                    Shot(null, null);
                                boStartRZ = true;
                            }));
                        }
                    }



                    break;

                // Messages 180 and 121 share one branch handling commands 35, 83 and 905, and they
                // are ignored while the window is hidden or a stop is pending.
                case 180: //СРАБОТАЛ ПРЕДЕЛ

                case 121:

                    if (base.IsVisible && !boStart_Stop)
                    {
                        switch (command)
                        {

                            case 35://ошибка позиционирования

                                // On a positioning error, the window shows the error text through
                                // MsgError with 20 as the second argument, makes the dB toggle
                                // visible again and records the time in DtStart_Stop.
                                Dispatcher.Invoke(new Action(() =>
                                {

                                    vStartGenInfo = Visibility.Hidden;
                                    vvision = Visibility.Visible;
                                    vCorrectInfo = Visibility.Hidden;

                                    MsgError("Ошибка позиционирования . Перезагрузите программу", 20);

                                    if (cb_dB_V != null) cb_dB_V.Visibility = Visibility.Visible;

                                    DtStart_Stop = DateTime.Now;
                                }));

                                break;

                            // Clears the ready flag until the device answers with 905, which sets
                            // it again; the block is asked for (80/49) as in FPvh_strokaRZ.
                            case 83: //посылка следующего запроса по позиционированию
                                boRZReadySend_Gen = false;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cb_dB_V != null) cb_dB_V.Visibility = Visibility.Hidden;
                                    vvision = Visibility.Visible;
                                    boStartRZ = false;
                                    boReadyGetData = false;
                                    if (boStart)
                                        SendMsg(80, 49);
                                    // ui32_MultSendGet counts block requests, matched by
                                    // ui32_MultGet for replies and ui32_GenSend for generator
                                    // sets.
                                    ui32_MultSendGet++;
                                    boStartRZ = true;
                                }));




                                break;

                            case 905: //пришли данные по запросу DWSetRZParams - установка режима РЗ-24

                                // The driver sends the samples as double[]; while the sweep runs
                                // they go to GetDataRZ on the UI thread, as in FPvh_strokaRZ.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object && boStart_StopRZ)
                                {

                                    // Reopening boRZReadySend_Gen before GetDataRZ runs is what
                                    // lets the next step message pass its gate check.
                                    boRZReadySend_Gen = true;
                                    ui32_MultGet++;
                                    Dispatcher.Invoke(new Action(() => GetDataRZ(oParam1)));


                                }

                                break;

                        }



                    }
                    break;
                // The window's own next step, as FPvh_strokaRZ's: GetDataRZ asks for it after each
                // point (10063/15, 0 to measure the point again), Shot's error path with 10060/22.
                // dFtek moves by the step and the generator is set; past dF2 as DoRZ does there.
                case (long)proc_func_const.CommandsEdizm.CommandRepeatGetSeriaData:
                case (long)proc_func_const.TRDSTransfer.rzm_read:
                    // The step runs only for command Count or Departure_F, and only while every
                    // gate is open. ThreadSleep is run through the dispatcher before the step
                    // itself.
                    if ((command == (long)proc_func_const.CommandTypesPribor.Count || command == (long)proc_func_const.enParamWisibl.Departure_F)
                        && IsVisible && !boStart_Stop && boStart_StopRZ && boRZReadySend_Gen && boReadyGetData)
                    {
                        boStartRZ = false;
                        Dispatcher.Invoke(new Action(() => proc_func_const.proc.ThreadSleep(50, 50, false)));
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Only a double oParam1 moves dFtek; any other type leaves it
                            // unchanged, so the same frequency is set again. Example: dFtek 80000
                            // with a step of 1000 becomes 81000. Because the test is strictly
                            // greater, a point at exactly dF2 = 200000 is still measured, while
                            // 201000 goes to SweepPastF2, and the return skips the rest.
                            if (typeCode1 == TypeCode.Double) dFtek += (double)oParam1;
                            if (dFtek > dF2)
                            {
                                SweepPastF2();
                                return;
                            }
                            // The gates are set for the new point, RepeatPoint is reset, the
                            // progress bar moves to dFtek, and the generator is set to dFtek at
                            // amplitude dU.
                            boRZReadyRead_Ampl = true;
                            boRZReadySend_Gen = false;
                            boStartRZ = true;
                            boReadyGetData = true;
                            RepeatPoint = 0;
                            if (boStart)
                            {
                                pbWork.Value = dFtek;
                                Out_U_F1_Out1(dFtek, dU, 0);
                            }
                            ui32_GenSend++;
                        }));
                    }
                    break;
                default: 


                    // Message 100000 with command 22 is acted on only while both the send and data
                    // gates are open. It closes boStartRZ, waits, and switches the panels so that
                    // only the correction notice is visible.
                    if (message == 100000 && command == 22) //если RZ24 не даёт автоматически увеличить время
                    {
                        if (boRZReadySend_Gen && boReadyGetData)
                        {
                            boStartRZ = false;

                            Dispatcher.Invoke(new Action(() => proc_func_const.proc.ThreadSleep(50, 50, false)));

                            Dispatcher.Invoke(new Action(() =>
                                     {
                                         vvision = Visibility.Hidden;
                                         vStartGenInfo = Visibility.Hidden;
                                         vCorrectInfo = Visibility.Visible;
                                     }));

                        }
                    }

                    break;
            }


            #endregion


            if (oParam1 != null)
            {
                TypeCode typeCode = Type.GetTypeCode(oParam1.GetType());

                switch (typeCode)
                {


                    case TypeCode.Int64:

                        long param = (long)oParam1;

                        break;

                    case TypeCode.Double:

                        double param1 = (double)oParam1;
                        break;




                }
            }


        }



        
        #region Расчитывает реальные R,Z,im,fi - с  фиксацией для данной частоты - для быстрого изменения ROminus - используется в Начале измерения

        /// <summary>
        /// Inserts a point into table 0 keeping frequencies ascending, and subtracts the
        /// calibration phase from it. The scan stops at the first entry whose frequency lies within
        /// deltaF of the new one, which is then replaced, or at the first entry above it, before
        /// which the new point is inserted. The correction is taken from table 1 at the same index,
        /// not matched by frequency. If table 1 has no entry there, the correction stays 0 and the
        /// raw phase is stored. Example: with F = [1000, 2000], a point at 1500 goes to index 1,
        /// while a point at 2005 replaces index 1.
        /// </summary>
        void MeasuresAdd_(double dFtek_, double Z_, double R_, double X_, double Fi_, double deltaF = 10)
        {
            double Freal = 0, Zreal = 0, Rreal = 0, FIcorrect = 0;
            if (MainTc.Tables.Count > 0)
            {
                // The first point into an empty table is corrected with calibration entry 0.
                if (MainTc.Tables[0].Measures.Count == 0)
                {
                    if (MainTc.Tables.Count > 1 && MainTc.Tables[1].Measures.Count > 0)
                    {
                        Freal = MainTc.Tables[1].Measures[0].F;
                        Zreal = MainTc.Tables[1].Measures[0].Z;
                        Rreal = MainTc.Tables[1].Measures[0].R;
                        FIcorrect = MainTc.Tables[1].Measures[0].FI;
                    }
                    MainTc.Tables[0].Measures.Add(new Measurement(dFtek_, Z_, R_, X_, Fi_ - FIcorrect));
                    return;
                }
                bool boYes = false;

                for (int i = 0; i < MainTc.Tables[0].Measures.Count; i++)
                {
                    double freq = MainTc.Tables[0].Measures[i].F;
                    double zz = MainTc.Tables[0].Measures[i].Z;
                    double rr = MainTc.Tables[0].Measures[i].R;
                    double fff = MainTc.Tables[0].Measures[i].FI;
                    if (Math.Abs(freq - dFtek_) < deltaF)
                    {



                        if (MainTc.Tables.Count > 1 && MainTc.Tables[1].Measures.Count > i)
                        {
                            Freal = MainTc.Tables[1].Measures[i].F;
                            Zreal = MainTc.Tables[1].Measures[i].Z;
                            Rreal = MainTc.Tables[1].Measures[i].R;
                            FIcorrect = MainTc.Tables[1].Measures[i].FI;
                        }


                        MainTc.Tables[0].Measures.RemoveAt(i);
                        MainTc.Tables[0].Measures.Insert(i, new Measurement(dFtek_, Z_, R_, X_, Fi_ - FIcorrect));
                        boYes = true;
                        break;
                    }
                    else if (dFtek_ < freq)
                    {


                        if (MainTc.Tables.Count > 1 && MainTc.Tables[1].Measures.Count > i)
                        {
                            Freal = MainTc.Tables[1].Measures[i].F;
                            Zreal = MainTc.Tables[1].Measures[i].Z;
                            Rreal = MainTc.Tables[1].Measures[i].R;
                            FIcorrect = MainTc.Tables[1].Measures[i].FI;
                        }

                        MainTc.Tables[0].Measures.Insert(i, new Measurement(dFtek_, Z_, R_, X_, Fi_ - FIcorrect));
                        boYes = true;
                        break;

                    }

                }
                // A point above every stored frequency is appended, and its correction uses the
                // calibration entry at the index it will occupy.
                if (!boYes)
                {




                    if (MainTc.Tables.Count > 1 && MainTc.Tables[1].Measures.Count > MainTc.Tables[0].Measures.Count)
                    {
                        Freal = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].F;
                        Zreal = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].Z;
                        Rreal = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].R;
                        FIcorrect = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].FI;
                    }

                    MainTc.Tables[0].Measures.Add(new Measurement(dFtek_, Z_, R_, X_, Fi_ - FIcorrect));
                }
            }
        }

        #endregion
        #region Добавляет в коллекцию измерений
        /// <summary>
        /// Same ordered insert-or-replace on table 0 as MeasuresAdd_, but the phase is stored as
        /// given. Nothing is stored when MainTc has no tables.
        /// </summary>
        void MeasuresAdd(double dFtek_, double Z_, double R_, double X_, double Fi_, double deltaF = 10)
        {
            if (MainTc.Tables.Count > 0)
            {
                if (MainTc.Tables[0].Measures.Count == 0)
                {
                    MainTc.Tables[0].Measures.Add(new Measurement(dFtek_, Z_, R_, X_, Fi_));
                    return;
                }
                bool boYes = false;

                for (int i = 0; i < MainTc.Tables[0].Measures.Count; i++)
                {
                    double freq = MainTc.Tables[0].Measures[i].F;
                    double zz = MainTc.Tables[0].Measures[i].Z;
                    double rr = MainTc.Tables[0].Measures[i].R;
                    double fff = MainTc.Tables[0].Measures[i].FI;
                    if (Math.Abs(freq - dFtek_) < deltaF)
                    {
                        MainTc.Tables[0].Measures.RemoveAt(i);
                        MainTc.Tables[0].Measures.Insert(i, new Measurement(dFtek_, Z_, R_, X_, Fi_));
                        boYes = true;
                        break;
                    }
                    else if (dFtek_ < freq)
                    {
                        MainTc.Tables[0].Measures.Insert(i, new Measurement(dFtek_, Z_, R_, X_, Fi_));
                        boYes = true;
                        break;

                    }

                }
                if (!boYes) MainTc.Tables[0].Measures.Add(new Measurement(dFtek_, Z_, R_, X_, Fi_));
            }
        }
        #endregion
        #region Добавляет в коллекцию для коррекции
        /// <summary>
        /// Same ordered insert-or-replace, applied to the calibration table 1; nothing is stored
        /// until MainTc has at least two tables.
        /// </summary>
        void MeasuresAdd_Calibr(double dFtek_, double Z_, double R_, double X_, double Fi_, double deltaF = 10)
        {
            if (MainTc.Tables.Count > 1)
            {
                if (MainTc.Tables[1].Measures.Count == 0)
                {
                    MainTc.Tables[1].Measures.Add(new Measurement(dFtek_, Z_, R_, X_, Fi_));
                    return;
                }
                bool boYes = false;

                for (int i = 0; i < MainTc.Tables[1].Measures.Count; i++)
                {
                    double freq = MainTc.Tables[1].Measures[i].F;
                    double zz = MainTc.Tables[1].Measures[i].Z;
                    double rr = MainTc.Tables[1].Measures[i].R;
                    double fff = MainTc.Tables[1].Measures[i].FI;
                    if (Math.Abs(freq - dFtek_) < deltaF)
                    {
                        MainTc.Tables[1].Measures.RemoveAt(i);
                        MainTc.Tables[1].Measures.Insert(i, new Measurement(dFtek_, Z_, R_, X_, Fi_));
                        boYes = true;
                        break;
                    }
                    else if (dFtek_ < freq)
                    {
                        MainTc.Tables[1].Measures.Insert(i, new Measurement(dFtek_, Z_, R_, X_, Fi_));
                        boYes = true;
                        break;

                    }

                }

                if (!boYes) MainTc.Tables[1].Measures.Add(new Measurement(dFtek_, Z_, R_, X_, Fi_));
            }
        }
        #endregion

        /// <summary>
        /// Resets the displayed results to the no-value marker double.MinValue and hides the two
        /// info panels. The visibility change is routed through the dispatcher so it runs on the UI
        /// thread whichever thread calls this.
        /// </summary>
        void ClearParam()
        {
            dR = dX = dZ = dFi = dAout = dAtek = double.MinValue;
            Dispatcher.Invoke(new Action(() =>
            {
                vCorrectInfo = Visibility.Collapsed;
                vStartGenInfo = Visibility.Collapsed;
            }));
        }
        #region Рассчитывает Z,R,im, Фи

        /// <summary>
        /// arr holds interleaved sample pairs: even indices belong to the U1 channel and odd
        /// indices to the Uhf channel. The phase between them comes from one Goertzel bin, and the
        /// magnitude comes from their RMS values. degree is returned in degrees, and every output
        /// stays double.MinValue if arr is null or shorter than 2 * N.
        /// </summary>
        void Calc_R_Z_Fi(double f, double[] arr, out double r, out double im, out double z, out double degree, out double U1, out double Uhf, double dFi_correction = 0, double kZ = double.MinValue)
        {
            U1 = Uhf = im = r = z = degree = double.MinValue;
            if (arr == null) return;


            if (N <= 0 || arr.Length < 2 * N) return;
            double d;





            double[] arr_amps = new double[N_rms], arr_bias = new double[N_rms];

            bool boCheckOvfl = false;

            // The overflow flag latches: from the first sample whose magnitude exceeds 5000, that
            // value and every later entry in both channels become double.MinValue.
            for (int i = 0; i < arr.Length - 1 && i / 2 < N_rms; i += 2)
            {
                double amp = arr[i];
                double bias = arr[i + 1];

                if (Math.Abs(amp) > 5000) boCheckOvfl = true;
                arr_amps[i / 2] = boCheckOvfl ? double.MinValue : amp;

                if (Math.Abs(bias) > 5000) boCheckOvfl = true;
                arr_bias[i / 2] = boCheckOvfl ? double.MinValue : bias;
            }

            int i1 = 1;
            double[] g1c1 = new double[N], g1s1 = new double[N];
            // The bin frequency is built from dFtek, with the larger of dF1 and MIN_FREQ_GEN_1 as
            // CheckZero's second argument, scaled by iCountDiv and divided by 5e7. The parameter f
            // appears only in the logged text.
            double F = iCountDiv * proc_func_const.proc.CheckZero(dFtek, dF1 > proc_func_const.Constants.MIN_FREQ_GEN_1 ? dF1 : proc_func_const.Constants.MIN_FREQ_GEN_1) / 5e7;
            double dLyambda = 2d * Math.Cos(2d * Math.PI * i1 * F);
            double C1c = Math.Cos(2d * Math.PI * i1 * F);
            double C1s = Math.Sin(2d * Math.PI * i1 * F);

            // The first two terms are seeded without the earlier terms because the recurrence
            // starts from s[-1] = s[-2] = 0.
            g1c1[0] = arr_amps[0];
            g1c1[1] = arr_amps[1] + dLyambda * g1c1[0];

            g1s1[0] = arr_bias[0];
            g1s1[1] = arr_bias[1] + dLyambda * g1s1[0];




            // The Goertzel recurrence s[i] = x[i] + 2cos(w)s[i-1] - s[i-2] runs over both channels
            // in step.
            for (int i = 2; i < N; i++)
            {
                g1c1[i] = arr_amps[i] + dLyambda * g1c1[i - 1] - g1c1[i - 2];
                g1s1[i] = arr_bias[i] + dLyambda * g1s1[i - 1] - g1s1[i - 2];
            }

            // The last two recurrence values give each channel's complex bin value. The phase is
            // the negated difference of the two channel angles, so any angle offset that is common
            // to both channels cancels.
            double Re_a = g1c1[N - 1] * C1c - g1c1[N - 2], Im_a = g1c1[N - 1] * C1s, Re_b = g1s1[N - 1] * C1c - g1s1[N - 2], Im_b = g1s1[N - 1] * C1s;
            degree = -(Math.Atan2(Re_b, Im_b) - Math.Atan2(Re_a, Im_a));  //фаза между U1 и Uвч
            // Each line shifts the phase by at most one full turn toward the range from -π to π;
            // repeating the line four times brings values up to four turns off back into range.
            if (degree > Math.PI) degree -= 2 * Math.PI; if (degree < -Math.PI) degree += 2 * Math.PI;
            if (degree > Math.PI) degree -= 2 * Math.PI; if (degree < -Math.PI) degree += 2 * Math.PI;
            if (degree > Math.PI) degree -= 2 * Math.PI; if (degree < -Math.PI) degree += 2 * Math.PI;
            if (degree > Math.PI) degree -= 2 * Math.PI; if (degree < -Math.PI) degree += 2 * Math.PI;

            U1 = calcRms(arr_amps, 1, -1);
            Uhf = calcRms(arr_bias, 2, -1);
            // double.MinValue marks a failed RMS, so the impedance is computed only when both
            // channels gave a real value.
            if (U1 > double.MinValue / 2 && Uhf > double.MinValue / 2)
            {

                z = R1 * (Uhf - U1) / proc_func_const.proc.CheckZero(U1, 1e-6) * Rk / proc_func_const.proc.CheckZero(kZ, 1e-6);







                // The correction arrives in degrees and is converted to radians before it is
                // subtracted. For example, z = 225 at 60 degrees gives r = 112.5 and im ≈ 194.9.
                double deg = dFi_correction * Math.PI / 180;
                degree = (degree - deg);
                r = z * Math.Cos(degree);
                im = z * Math.Sin(degree);

                d = (degree) * 180 / Math.PI;
                double U1_rms = U1, Uhf_rms = Uhf, z_ = z, r_ = r, im_ = im;
                // The values are copied into locals first, and the log message is posted with
                // BeginInvoke so this method does not wait for the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, string.Format("F= {0}, z = {1:0.000}, r = {2:0.000} , im = {3:0.000}, fi={4:0.000}, U1={5:0.000}, Uвч={6:0.000},  Zк {7:0.00}-{8:0.00}, Фк {9:0.00}", f, z_, r_, im_, d, U1_rms, Uhf_rms, kZ, Rk, dFi_correction));

                }));
            }

            // The conversion runs even when the impedance branch was skipped, so degree is then
            // the uncorrected Goertzel phase in degrees, while z, r and im stay double.MinValue.
            degree = degree * 180 / Math.PI;

        }

        #endregion






    }
}
