/*
 * Steps a generator frequency dFtek from dF1_ toward dF2_ by dF_ and drives the graph that shows
 * the response, along with its marker lines, units, axis limits and graph files. DoAFC is a
 * polling loop that calls SendNextPointAFC each time the wait since startTime_ runs out;
 * SendNextPointAFC repeats or skips the current point and ends the sweep once dFtek passes dF2_.
 * The loop shares boStartAFC, boStopAFC, boFirstPoint, startTime_ and RepeatPoint with the rest of
 * the class, and RequestStopThread sets the stop flags before joining the worker threads. The plot
 * handlers treat Axes[0] as the value (Y) axis and Axes[1] as the frequency (X) axis. Annotations
 * 0 and 1 are the horizontal lines H1 and H2, and annotations 2 to 4 are vertical lines. Loading a
 * graph runs LoadXmlFileGraph and then AfterLoadXmlFileGraph, which rebuilds the derived values
 * and the view.
 */
using System;
using System.Linq;
using System.Windows;
using DrvRetHF64;
using proc_func_const;

namespace RetomHF64_HAND
{
    public partial class AFC
    {
        /// <summary>
        /// Polls every 20–50 ms until boStopAFC is set, and does nothing until boStartAFC is set.
        /// It acts only when a point has waited too long, so successful readings must reset
        /// startTime_ elsewhere to keep it from firing.
        /// </summary>
        public void DoAFC()
        {
            double dWaitRepeat = 3;
            // The first point gets a longer settling time (7 s) than a repeat (3 s), except for
            // the RSK_SPU device, which waits 1.5 s.
            double dWaitFirst = iCheckPribor != (int)attCheckPribor.typeRSK_SPU ? 7 : 1.5;
            startTime_ = DateTime.Now;
            while (!boStopAFC)
            {
                if (!boStartAFC)
                {
                    // While the sweep is idle, the timer is kept at "now" so that starting does
                    // not fire a timeout at once.
                    startTime_ = DateTime.Now;
                    proc_func_const.proc.ThreadSleep(20, 50, false);
                }
                else
                {
                    TimeSpan dt = DateTime.Now - startTime_;
                    double sec = dt.TotalMilliseconds / 1000;
                    // && binds tighter than ||, so this reads as (repeat and over 3 s) or (first
                    // point and over dWaitFirst). For example, a first point on a non-RSK_SPU
                    // device fires after 7.2 s, but not after 4 s.
                    if (sec > dWaitRepeat && !boFirstPoint || boFirstPoint && sec > dWaitFirst)
                    {
                        boAFCReadySend_Gen = true;
                        boAFCReadyRead_Ampl = false;
                        // The log text depends on boFirstPoint, which SendNextPointAFC clears
                        // right after the first send.
                        if (boFirstPoint)
                            SendMsg(10001, 1, "Начинаем измерять АЧХ");
                        else
                            SendMsg(10001, 1, string.Format("прошло {0} сек ожидания, надо переснимать", dWaitRepeat));

                        if (!boAFCReadySend_Gen)
                        {
                            proc_func_const.proc.ThreadSleep(40, 50, false);
                        }
                        else if (!boAFCReadyRead_Ampl)
                        {
                            // When the loop runs on a worker thread, SendNextPointAFC is
                            // marshalled to the dispatcher thread. Its result is not read here,
                            // but at the end of the sweep it sets boStopAFC, which ends the while
                            // loop.
                            if (!Dispatcher.CheckAccess())
                            {
                                Dispatcher.Invoke(new Action(() => SendNextPointAFC()));
                            }
                            else if (SendNextPointAFC())
                            {
                                // Returning on the dispatcher path skips the exit log message
                                // written below.
                                return;
                            }
                        }
                    }
                }
            }
            SendMsg(10001, 1, "Выход из DoАЧХ");
        }

        // отправка генератору следующей точки, true - измерение закончено
        private bool SendNextPointAFC()
        {
            // Clearing the flag marks the point as in flight until another part of the class sets
            // it again.
            boAFCReadySend_Gen = false;
            if (boFirstPoint)
            {
                SendMsg(10001, 1, string.Format("Первая точка {0}", dFtek));
                boFirstPoint = false;
                // The first call resets dFtek to the start frequency, and later timeouts then use
                // the shorter repeat wait.
                dFtek = dF1_;
            }
            else
            {
                string msg;
                // RepeatPoint counts resends of the same point. It counts 1, 2, 3, 4 on successive
                // timeouts; on the fifth timeout it is 4 > 3, so the point is skipped, dFtek moves
                // up by one step and the counter restarts at 0.
                if (RepeatPoint > 3)
                {
                    msg = string.Format("АЧХ пропуск точки {0} Гц, {1}", dFtek, DateTime.Now);
                    dFtek += dF_;
                    RepeatPoint = 0;
                }
                else
                {
                    RepeatPoint++;
                    msg = string.Format("АЧХ повтор {1} точки {0} Гц, {2}", dFtek, RepeatPoint, DateTime.Now);
                }
                SendMsg(10001, 1, msg);
            }
            // Ends the sweep once dFtek is past the stop frequency. For example, with dF2_ = 200
            // and dF_ = 50, skipping the point at 200 gives 250 > 200, so nothing more is sent.
            if (dFtek > dF2_)
            {
                // AutoShot runs once in every case and a second time when cbGraph_Scan is set.
                // Setting boStopAFC also stops the DoAFC loop when it is running on a worker
                // thread.
                AutoShot(null, null);
                boStopAFC = true;
                if (cbGraph_Scan)
                    AutoShot(null, null);
                return true;
            }
            // Sends the new frequency and then the level dUo, counts the send, and restarts the
            // timeout clock for DoAFC.
            SendMsg(10, 22, dFtek);
            SendMsg(10, 24, dUo);
            ui32_GenSend++;
            startTime_ = DateTime.Now;
            return false;
        }

        /// <summary>
        /// Each stop flag is raised before its Join, so the thread gets up to 100 ms to leave its
        /// loop on its own before Abort is called. The thread references are nulled afterwards, so
        /// a second call skips the joins.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopAFC = true;
            // Only ThreadAFC is checked with IsAlive. The two calculation threads are joined and
            // aborted whenever they are non-null.
            if (ThreadAFC != null && ThreadAFC.IsAlive)
            {
                ThreadAFC.Join(100);
                ThreadAFC.Abort();
            }
            ThreadAFC = null;

            // Both calculation flags are set together, before either thread is joined.
            boStopCalcSin = boStopCalcFFT = true;
            if (ThreadCalcSin != null)
            {
                ThreadCalcSin.Join(100);
                ThreadCalcSin.Abort();
            }
            ThreadCalcSin = null;

            if (ThreadCalcFFT != null)
            {
                ThreadCalcFFT.Join(100);
                ThreadCalcFFT.Abort();
            }
            ThreadCalcFFT = null;
        }

        /// <summary>
        /// The override stops all three threads through RequestStopThread.
        /// </summary>
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        // Диапазон по Xмин Xмакс
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // The axis block runs only when the model has at least two axes, because it uses
            // Axes[0] (Y) and Axes[1] (X).
            if (null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
            {
                mm.ModelAFC_New.Axes[0].Maximum = Double.NaN;
                mm.ModelAFC_New.Axes[0].Minimum = Double.NaN;
                mm.ModelAFC_New.Axes[1].Maximum = Double.NaN;
                mm.ModelAFC_New.Axes[1].Minimum = Double.NaN;
            }
            oxypGraphAFC.ResetAllAxes();
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphAFC.ResetAllAxes();
            }
            else
            {
               if (null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
               {
                    if (cbYmax)
                        mm.ModelAFC_New.Axes[0].Maximum = dYmax;
                    if (cbYmin)
                        mm.ModelAFC_New.Axes[0].Minimum = dYmin;
                    if (cbXmax)
                        mm.ModelAFC_New.Axes[1].Maximum = dXmax;
                    if (cbXmin)
                        mm.ModelAFC_New.Axes[1].Minimum = dXmin;
               }
            }
            // RefreshPlot(true) redraws so that the new limits take effect.
            oxypGraphAFC.RefreshPlot(true);
        }

        /// <summary>
        /// Stores the zero-based combo index in iRout and, while a measurement runs, sends it
        /// one-based. For example, index 1 sends 2 and sets dR1 to 600, while index 0 sets dR1 to
        /// 75.
        /// </summary>
        private void onRout(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var ii = sender as System.Windows.Controls.ComboBox;
            if (null != ii)
            {
                int iNew = ii.SelectedIndex;
                iRout = (byte)iNew;
                if (boStart_Stop)
                    SendMsg(10, 29, (byte)(iRout + 1));
                dR1 = iRout == 0 ? 75 : 600;
            }
        }

        /// <summary>
        /// Sets the Y-axis title, which is used as the unit suffix in every marker label. With Y =
        /// 1.5 and the title "В", H1 reads "H1 1.50 В". Vertical markers use "0 {X title}", which
        /// rounds the frequency to a whole number.
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
            {
                mm.ModelAFC_New.Axes[0].Title = stTitleY ?? string.Empty;
                SetBindConvH1();
                // Labels are rewritten only for the annotations that exist, so a model with three
                // annotations updates H1, H2 and V1.
                if (null != mm.ModelAFC_New.Annotations && mm.ModelAFC_New.Annotations.Count > 0)
                {
                    if (mm.ModelAFC_New.Annotations.Count > 0)
                        mm.ModelAFC_New.Annotations[0].Text = string.Format("H1 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                    if (mm.ModelAFC_New.Annotations.Count > 1)
                        mm.ModelAFC_New.Annotations[1].Text = string.Format("H2 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                    if (mm.ModelAFC_New.Annotations.Count > 2)
                        mm.ModelAFC_New.Annotations[2].Text = string.Format("V1 {0}", (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title))));
                    if (mm.ModelAFC_New.Annotations.Count > 3)
                        mm.ModelAFC_New.Annotations[3].Text = string.Format("V2 {0}", (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title))));
                    if (mm.ModelAFC_New.Annotations.Count > 4)
                        mm.ModelAFC_New.Annotations[4].Text = string.Format("{0}", (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title))));
                    OnMoveLine(null, null);
                }
            }
            // Graph points are cleared on a unit change, but not while boLoad is set, so data
            // loaded from a file survives AfterLoadXmlFileGraph.
            if (!boLoad)
            {
                ClearPointsAllGraphAFC();
            }
            // Callers pass sender != null as bo, so a programmatic call with a null sender changes
            // labels without resetting or redrawing the axes.
            if (null != oxypGraphAFC && bo)
            {
                oxypGraphAFC.ResetAllAxes();
                oxypGraphAFC.RefreshPlot(true);
            }
        }

        /// <summary>
        /// Picks the Y unit label and the lowest allowed Y value from the device type and, for the
        /// three voltage-capable devices, from iTypeViewStep. Linear units get a floor of 0 and dB
        /// units a floor of -100. Device types not listed keep "В" and 0.
        /// </summary>
        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            string r = "В";
            double min = 0;
            switch (iCheckPribor)
            {
                case (int)attCheckPribor.typeBAZIS:
                case (int)attCheckPribor.typeOWON:
                case (int)attCheckPribor.typeRSK_SPU:
                    if (null != spOtobrag)
                        spOtobrag.Visibility = Visibility.Visible;
                    r = "В";
                    switch (iTypeViewStep)
                    {
                        case 0:
                        default:
                            r = "В";
                            min = 0;
                            break;
                        case 1:
                            r = "дБм";
                            min = -100;
                            break;
                        case 2:
                            r = "дБн";
                            min = -100;
                            break;
                        case 3:
                            r = "дБ";
                            min = -100;
                            break;
                    }
                    break;
                // The RSD and RSA devices always use the "А" label with a 0 floor and hide
                // spOtobrag, whatever iTypeViewStep is.
                case (int)attCheckPribor.typeRSD:
                case (int)attCheckPribor.typeRSA:
                    if (null != spOtobrag)
                        spOtobrag.Visibility = Visibility.Hidden;
                    r = "А";
                    min = 0;
                    break;
            }
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
            {
                mm.ModelAFC_New.Axes[0].AbsoluteMinimum = min;
            }
            Axe_dB_V_Title(r, sender != null);
        }

        /// <summary>
        /// The unchecked state always uses the "дБ" label with a -100 floor and hides spOtobrag,
        /// whatever the device is.
        /// </summary>
        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            string r = "дБ";
            if (null != spOtobrag)
                spOtobrag.Visibility = Visibility.Hidden;
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
            {
                mm.ModelAFC_New.Axes[0].AbsoluteMinimum = -100;
            }
            Axe_dB_V_Title(r, sender != null);
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }

        /// <summary>
        /// Runs on Y-axis changes and directly after a load. An H1 line outside the visible Y range
        /// moves to its middle; with a range of 0..10 and H1 = 12, H1 becomes 5 and dH1 = 5. An
        /// out-of-range H2 moves to H1's new Y.
        /// </summary>
        private void ChangeYAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Annotations && mm.ModelAFC_New.Annotations.Count > 0)
            {
                double d;
                if (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y > mm.ModelAFC_New.Axes[0].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y < mm.ModelAFC_New.Axes[0].ActualMinimum)
                {
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y = d = (mm.ModelAFC_New.Axes[0].ActualMaximum + mm.ModelAFC_New.Axes[0].ActualMinimum) / 2;
                    dH1 = d;
                    mm.ModelAFC_New.Annotations[0].Text = string.Format("H1 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                    OnMoveLine(null, null);
                }
                if (mm.ModelAFC_New.Annotations.Count > 1)
                {
                    if (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y > mm.ModelAFC_New.Axes[0].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y < mm.ModelAFC_New.Axes[0].ActualMinimum)
                    {
                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y = ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y;
                        // The H2 label is formatted from H1's Y, which is equal to H2's value at
                        // this point.
                        mm.ModelAFC_New.Annotations[1].Text = string.Format("H2 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                        OnMoveLine(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Does the same on the X axis. An out-of-range V1 moves to the middle of the visible
        /// frequency range, and an out-of-range V2 or annotation 4 moves to V1's X.
        /// </summary>
        private void ChangeXAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Annotations && mm.ModelAFC_New.Annotations.Count > 2)
            {
                if (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X > mm.ModelAFC_New.Axes[1].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X < mm.ModelAFC_New.Axes[1].ActualMinimum)
                {
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X = (mm.ModelAFC_New.Axes[1].ActualMaximum + mm.ModelAFC_New.Axes[1].ActualMinimum) / 2;
                    mm.ModelAFC_New.Annotations[2].Text = string.Format("V1 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));
                    OnMoveLine(null, null);
                }

                if (mm.ModelAFC_New.Annotations.Count > 3)
                {
                    if (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X > mm.ModelAFC_New.Axes[1].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X < mm.ModelAFC_New.Axes[1].ActualMinimum)
                    {
                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X = ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X;
                        mm.ModelAFC_New.Annotations[3].Text = string.Format("V2 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));
                        OnMoveLine(null, null);
                    }
                }

                if (mm.ModelAFC_New.Annotations.Count > 6)
                {
                    if (((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X > mm.ModelAFC_New.Axes[1].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X < mm.ModelAFC_New.Axes[1].ActualMinimum)
                    {
                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X = ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X;
                        mm.ModelAFC_New.Annotations[4].Text = string.Format("{0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));
                        OnMoveLine(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Each click flips bo3db, even when there is no series to work on. When bo3db is on, H1
        /// moves 3 below the curve maximum; when it is off, H1 moves 3 above the minimum. For
        /// example, in a dB view with a maximum of -10, H1 goes to -13.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Series && mm.ModelAFC_New.Series.Count > 0)
            {
                try
                {
                    double maxx = 0;    //  максимум
                    double minn = 0;    //  минимум
                    OxyPlot.Series.LineSeries list_Series = (OxyPlot.Series.LineSeries)mm.ModelAFC_New.Series[0];
                    // Takes the first series that has points and a non-empty title. If none
                    // qualifies, list_Series is left at the last series, and the points check
                    // below stops the update when that series is empty.
                    foreach(var ii in mm.ModelAFC_New.Series)
                    { 
                        list_Series = (OxyPlot.Series.LineSeries)ii;
                        if (list_Series.Points.Count > 0 && list_Series.Title != string.Empty)
                            break;
                    }
                    if (list_Series.Points.Count > 0 && mm.ModelAFC_New.Axes.Count > 1)
                    {
                        // The scan starts from the first point, so a single-point curve gives minn
                        // == maxx.
                        minn = maxx = list_Series.Points[0].Y;

                        for (int jj = 1; jj < list_Series.Points.Count; jj++)
                        {
                            if (list_Series.Points[jj].Y >= maxx)
                                maxx = list_Series.Points[jj].Y;
                            if (list_Series.Points[jj].Y <= minn)
                                minn = list_Series.Points[jj].Y;
                        }

                        double d1 = 0;
                        if (bo3db)
                        {
                            if (cbGraph_dB_V)
                            {
                                switch (iTypeViewStep)
                                {
                                    case 0:     //  Вольты
                                        // In the volts view the ±3 step is not done on the volt
                                        // value. The value goes through ConvertVTodB with mode 6,
                                        // is shifted by 3, and comes back through ConvertVTodB
                                        // with mode 106, using dR1, dUo and dR2.
                                        d1 = proc_func_const.proc.ConvertVTodB(proc_func_const.proc.ConvertVTodB(maxx, (byte)6, dR1, dUo, dR2) - 3, (byte)106, dR1, dUo, dR2);
                                        break;
                                    case 1:
                                    case 2:
                                    case 3:
                                        d1 = maxx - 3;
                                        break;
                                }
                            }
                            else
                            {
                                d1 = maxx - 3;
                            }
                        }
                        else
                        { 
                            if (cbGraph_dB_V)
                            {
                                switch (iTypeViewStep)
                                {
                                    case 0:     //  Вольты
                                        d1 = proc_func_const.proc.ConvertVTodB(proc_func_const.proc.ConvertVTodB(minn, (byte)6, dR1, dUo, dR2) + 3, (byte)106, dR1, dUo, dR2);
                                        break;
                                    case 1:
                                    case 2:
                                    case 3:
                                        d1 = minn + 3;
                                        break;
                                }
                            }
                            else
                            {
                                d1 = minn + 3;
                            }
                        }
                        
                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y = d1;
                        mm.ModelAFC_New.Annotations[0].Text = string.Format("H1 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                        // OnAnnotation and OnMoveLine run after H1 moves, and the comment below
                        // says OnMoveLine sets the vertical lines to the band width.
                        OnAnnotation(null, null);
                        // перемещение вертикальных линий на ширину полосы
                        OnMoveLine(null, null);

                        // A band width or centre entered earlier (a value > 0) replaces the value
                        // just derived from the lines.
                        if (dFpolosa > 0)   // если было, что изменили Fш, то именно её и отображаем, а не Fш3dB
                            dSelect_Polosa = dFpolosa;
                        if (dFpolosa_Central > 0)   // если было, что изменили Fц, то именно её и отображаем, а не Fц1
                            dFц1 = dFpolosa_Central;

                        oxypGraphAFC.RefreshPlot(false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The default folder is the Personal folder plus MainDir, with doubled backslashes
        /// collapsed. A file name and folder stored under iGraphFileName replace the defaults, each
        /// only when it is not empty.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string old_path = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            old_path = old_path.Replace("\\\\", "\\");
            var old_file_name = "RETOM_HF64_graph." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_AFC;
            string s = proc_func_const.proc.GetReesterData((byte)proc_func_const.proc.reesterTypeData.iGraphFileName, string.Empty) as string;
            if (!string.IsNullOrEmpty(s))
            {
                var name = proc_func_const.proc.GetFileName(s);
                if (!string.IsNullOrEmpty(name))
                    old_file_name = name;
                string ss = proc_func_const.proc.GetDirectoryName(s);
                if (!string.IsNullOrEmpty(ss))
                    old_path = ss;
            }

            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_AFC,
                Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_AFC, RetomHF64_HAND.Properties.Resources.strFilter_Ext_AFC),
                FileName = old_file_name,
                InitialDirectory = old_path
            };
            // The chosen path is stored before the load, so the next dialog opens at the same
            // file. AfterLoadXmlFileGraph must follow LoadXmlFileGraph to rebuild the view from
            // the loaded values.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && openFileDialog.FileName != string.Empty)
            {
                proc_func_const.proc.SetReesterData((byte)proc_func_const.proc.reesterTypeData.iGraphFileName, openFileDialog.FileName, string.Empty);
                boLoadRestore = false;
                LoadXmlFileGraph(openFileDialog.FileName);
                AfterLoadXmlFileGraph();
            }
        }

        /// <summary>
        /// Rebuilds the view after a graph file is loaded. It recomputes the band from dF1 and dF2,
        /// restores the setup radio buttons, picks the active curve, applies the axis limits, pulls
        /// the markers into range and rebinds the level fields. It returns true on every path that
        /// does not throw.
        /// </summary>
        public override bool AfterLoadXmlFileGraph()
        {
            base.AfterLoadXmlFileGraph();

            OnAnnotation(null, null);
            // boLoad is set only around onSetIzmeritel, so a unit-label change made in that call
            // keeps the loaded points.
            boLoad = true;

            onSetIzmeritel();

            boLoad = false;

            // вычисляем центральную частоту и ширину полосы
            dFц = (dF1 + dF2) / 2;
            // For example, dF1 = 100 and dF2 = 300 give a centre of 200 and a width of 200.
            // Because of Abs, the order of the two lines does not matter.
            dFш = Math.Abs(dF1 - dF2);

            if (null != rb_обычное)
                rb_обычное.IsChecked = iSetUpАЧХ == 0;
            if (null != rb_в_окрестности)
                rb_в_окрестности.IsChecked = iSetUpАЧХ == 1;

            oxypGraphAFC.RefreshPlot(true);

            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Series && mm.ModelAFC_New.Series.Count > 0)
            {
                try
                {
                    // The first series with points becomes the active graph, numbered from 1, so
                    // Series[2] becomes graph 3 and is titled as the current one.
                    for (int ii = 0; ii < mm.ModelAFC_New.Series.Count; ii++)
                    {
                        var list_Series = (OxyPlot.Series.LineSeries)mm.ModelAFC_New.Series[ii];
                        if (list_Series.Points.Count > 0)
                        {
                            bNumberActiveGraph = (byte)(ii + 1);
                            SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                            OnAnnotation(null, null);
                            OnMoveLine(null, null);
                            break;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            // Поставить дефолтный режим
            if (null != mm && null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
            {
                mm.ModelAFC_New.Axes[0].Maximum = Double.NaN;
                mm.ModelAFC_New.Axes[0].Minimum = Double.NaN;
                mm.ModelAFC_New.Axes[1].Maximum = Double.NaN;
                mm.ModelAFC_New.Axes[1].Minimum = Double.NaN;
            }
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphAFC.ResetAllAxes();
            }
            else
            {
                if (null != mm.ModelAFC_New && null != mm.ModelAFC_New.Axes && mm.ModelAFC_New.Axes.Count > 1)
                {
                    if (cbYmax)
                        mm.ModelAFC_New.Axes[0].Maximum = dYmax;
                    if (cbYmin)
                        mm.ModelAFC_New.Axes[0].Minimum = dYmin;
                    if (cbXmax)
                        mm.ModelAFC_New.Axes[1].Maximum = dXmax;
                    if (cbXmin)
                        mm.ModelAFC_New.Axes[1].Minimum = dXmin;
                }
            }
            oxypGraphAFC.RefreshPlot(true);

            // вычисление
            ChangeYAxe(null, null);
            ChangeXAxe(null, null);

            UpdateVisibleDataFrameworkElement(pbWork);

            // Records iTypeView2 in oldiTypeView2 and binds tbU to the display field for that
            // unit. In the default case only the binding changes, and dU keeps its previous value.
            oldiTypeView2 = iTypeView2;
            switch (iTypeView2)
            {
                case 0:   // В или действующее значение внутриполосной помехи
                    dU = dUo;
                    SetBindConvTB(tbU, tbAtek);
                    break;
                case 1:  // дБм внутриполосной помехи
                    SetBindConvTB(tbU, tbdAtekBm0);
                    // Cases 1 and 2 convert dUo with ConvertVTodB modes 4 and 3, using fixed
                    // arguments 75, 1 and 75 instead of dR1 and dR2.
                    dU = proc_func_const.proc.ConvertVTodB(dUo, (byte)4, 75, 1, 75);
                    break;
                case 2:  // дБн внутриполосной помехи
                    dU = proc_func_const.proc.ConvertVTodB(dUo, (byte)3, 75, 1, 75);
                    SetBindConvTB(tbU, tbdAtekBn);
                    break;
                default:    //  В или действующее значение внутриполосной помехи
                    SetBindConvTB(tbU, tbAtek);
                    break;
            }
            onChangeTextPredel(iCheckPribor);
            return true;
        }

        /// <summary>
        /// Returns true only when the program was started in manual mode.
        /// </summary>
        public override bool CheckProgStart()
        {
            return proc_func_const.proc.iTypeStartProg == enumTypeStartProg.typeStartProgManual;
        }

        /// <summary>
        /// Only the folder is taken from the stored path, and it is created if it is missing. The
        /// suggested name is built from the current date without zero padding; for example, day 5
        /// of month 3 gives "RETOM_HF64_graph_5.3.&lt;year&gt;." plus the extension.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string old_path = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            old_path = old_path.Replace("\\\\", "\\");
            string s = proc_func_const.proc.GetReesterData((byte)proc_func_const.proc.reesterTypeData.iGraphFileName, string.Empty) as string;
            if (!string.IsNullOrEmpty(s))
            {
                string ss = proc_func_const.proc.GetDirectoryName(s);
                if (!string.IsNullOrEmpty(ss))
                    old_path = ss;
            }

            proc_func_const.proc.CheckCreateDirectory(old_path);

            var dt = DateTime.Now;
            var year = dt.Year;
            var month = dt.Month;
            var day = dt.Day;

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_AFC,
                Filter = string.Format(RetomHF64_HAND.Properties.Resources.strFilter_AFC, RetomHF64_HAND.Properties.Resources.strFilter_Ext_AFC),
                FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_AFC,
                InitialDirectory = old_path
            };
            // Cancelling the dialog or leaving the name empty leaves the stored path and
            // boLoadRestore unchanged.
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || saveFileDialog.FileName == string.Empty)
            {
                return;
            }

            proc_func_const.proc.SetReesterData((byte)proc_func_const.proc.reesterTypeData.iGraphFileName, saveFileDialog.FileName, string.Empty);
            boLoadRestore = false;
            SaveXmlFileGraph(saveFileDialog.FileName);
        }
    }
}
