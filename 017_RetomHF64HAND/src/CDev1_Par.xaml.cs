/*
 * Runs the window's frequency-response measurement and a background spectral calculation.
 * Start_Stop toggles continuous meter readings and AutoShot toggles a generator-and-meter sweep on
 * a thread running DoAFC. Both configure the devices through ordered SendMsg calls and share the
 * flags boStart_Stop, boStart_StopAFC, boStartAFC and boStopAFC. Stopping readings while a sweep
 * is active ends the sweep through AutoShot first. CalcFFT starts DoCalcFFT on its own thread.
 * That thread polls boStopCalcFFT between steps, posts progress text through the Dispatcher, and
 * calls CalcFFT again at the end to reset the button state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using proc_func_const;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using Microsoft.Win32;
using DrvRetHF64;
using Proc;
using System.Windows.Threading;
namespace RetomHF64_HAND
{
    public partial class AFC: WindowPribor
    {
        /// <summary>
        /// Worker-thread body started by CalcFFT. It cuts arr2 into 65536-sample blocks, shifts a
        /// band around _dFc down in each block's spectrum, rebuilds each block by inverse
        /// transform, thins the joined result and transforms it once more to find in-band bins
        /// above a level threshold.
        /// </summary>
        public void DoCalcFFT()
        {
            // Status text is posted with BeginInvoke because this runs off the UI thread and must
            // not block on the window.
            string st = "Начинаем расчитывать FFT";
            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);

            DateTime t0 = DateTime.Now;
            DateTime tBegin = t0;

            DateTime t = t0;
            TimeSpan dt = DateTime.Now - t;

            // Block length for every forward and inverse transform in this method; point / 4 =
            // 16384 also sets the half-width of the shifted band.
            int point = 65536;
            {
                // A null arr2 is treated as zero samples.
                int n = arr2 != null ? arr2.Length : 0;
                int pow2 = proc_func_const.proc.Make2inX(n);
                // Processing goes ahead only when Make2inX returns no more than n; otherwise just
                // the count message is posted and the method goes to its closing message.
                if (pow2 > n)
                {
                    st = string.Format("Ошибочка пришло {1}, а надо {0} выборок", pow2, n);
                    Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                }
                else
                {
                    st = string.Format("Пришло {0} выборок для обработки", n);
                    Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                    if (!boStopCalcFFT)
                    {
                        st = string.Format("Начинаем обработку");
                        Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);


                        // Output buffer matching the input length; block i is written at i *
                        // point, and any tail past period * point stays zero.
                        Complex[] cV1 = new Complex[arr2.Length];
                        // Разделили массив на куски по point точек каждый
                        int period = (int)(((double)n / point));
                        // Bin bounds of the band _dFc ± 16384 as fractions of the sample rate
                        // times point. With sample_rate = 1000 and _dFc = 100000: iim = 65536 *
                        // 83616 / 1e6 = 5479, iip = 7627 after truncation.
                        int iim = (int)((double)point * ((_dFc - (double)point / 4) / (sample_rate * 1e3)));
                        int if0 = (int)((double)point * (_dFc / sample_rate));
                        int iip = (int)((double)point * ((_dFc + (double)point / 4) / (sample_rate * 1e3)));

                        // One pass per whole block. The stop flag is checked between steps, so a
                        // stop request ends the loop after the step in progress.
                        for (int i = 0; i < period; i++)
                        {
                            t = DateTime.Now;
                            if (boStopCalcFFT) break;
                            st = string.Format("Цикл {0} из {1}", i + 1, period);
                            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                            double[] arrV = new double[point];
                            try
                            {
                                // Because period is n / point truncated, (i + 1) * point never
                                // exceeds n, so the copy stays in range; samples beyond the last
                                // whole block are not processed.
                                Array.Copy(arr2, i * point, arrV, 0, point);
                            }
                            catch (Exception)
                            {
                            }
                            if (boStopCalcFFT) break;
                            t0 = DateTime.Now;
                            Complex[] arrV_FFT = Proc.Fourier.FFT(arrV);
                            st = string.Format("Сделали {0} точечное БПФ за {1} сек", point, dt.TotalSeconds);
                            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                            if (boStopCalcFFT) break;
                            // Starts all zero, so every bin outside the copied band is empty for
                            // the inverse transform.
                            Complex[] arrV_S1 = new Complex[arrV_FFT.Length];
                            st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", iim, if0, iip);
                            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                            // Copies bins iim..iip-1 into the new spectrum starting at index 1, so
                            // bin iim lands just above DC and the selected band is shifted down
                            // before the inverse transform. If iim is negative or iip exceeds
                            // point, Array.Copy throws and the empty catch leaves that block empty.
                            try
                            {
                                Array.Copy(arrV_FFT, iim, arrV_S1, 1, iip - iim);
                            }
                            catch (Exception) { }
                            t0 = DateTime.Now;
                            Complex[] arrV_IFFT = Proc.Fourier.IFFT(arrV_S1);
                            if (boStopCalcFFT) break;
                            // Divides every inverse-transform value by the block length (65536),
                            // which sets the scale of the rebuilt block.
                            for (int j = 0; j < arrV_IFFT.Length; j++)
                            {
                                if (boStopCalcFFT) break;
                                arrV_IFFT[j].Re = arrV_IFFT[j].Re / arrV_IFFT.Length;
                                arrV_IFFT[j].Im = arrV_IFFT[j].Im / arrV_IFFT.Length;
                            }
                            if (boStopCalcFFT) break;
                            dt = DateTime.Now - t0;
                            st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", point, dt.TotalSeconds);
                            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                            try
                            {
                                // Places the rebuilt block at its original offset in cV1. The stop
                                // check sits inside the try so that a break still leaves the for
                                // loop.
                                arrV_IFFT.CopyTo(cV1, i * point);
                                if (boStopCalcFFT) break;
                            }
                            catch (Exception) { }

                           
                            dt = DateTime.Now - t;
                            st = string.Format("Цикл {0} из {1} закончен за {2} mсек", i + 1, period, dt.TotalMilliseconds);
                            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                        }
                        // Thins cV1 into a buffer of 4 * point = 262144 entries, taking every
                        // (period / 4)-th sample and at least every sample. With period = 8 the
                        // step is 2, so 131072 entries are filled and the rest stay zero.
                        var nV1 = 4;
                        Complex[] cV1_ = new Complex[point * nV1];
                        int cnt = 0;
                        for (int i = 0; i < cV1.Length;)
                        {
                            cV1_[cnt] = cV1[i];
                            cnt++;
                            i += Math.Max(1, period / nV1);
                        }
                        if (!boStopCalcFFT)
                        {
                            st = "Проредили выборки, делаем БПФ полученого массива";
                            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                            if (!boStopCalcFFT)
                            {
                                t0 = DateTime.Now;
                                // Final transform of the thinned buffer; only its first half is
                                // scanned below.
                                Complex[] cV = Proc.Fourier.FFT(cV1_);
                                dt = DateTime.Now - t;
                                // Half the transform length: 131072 for the 262144-entry buffer.
                                var nn = cV1_.Length / 2;
                                st = string.Format("Сделали окончательное {0} точечное БПФ за {1} сек", nn, dt.TotalSeconds);
                                Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                                // Frequency offset of the shifted band's lower edge. With
                                // sample_rate = 1000 and iim = 5479 it is 1e6 * 5478 / 131072 ≈
                                // 41794.
                                var df = (sample_rate * 1e3) * (iim - 1) / (nn);
                                t0 = DateTime.Now;
                                double rms_Min = -9999;
                                double res_Mas = -9999;
                                for (int i = 0; i < cV.Length / 2; i++)
                                {
                                    // Squared magnitude of bin i; rms below is 2·|X| / N, the
                                    // single-sided amplitude of a real tone.
                                    var r = (cV[i].Re * cV[i].Re + cV[i].Im * cV[i].Im);
                                    var rms = 2 * Math.Sqrt(r) / (cV.Length);
                                    // Bins with amplitude under 5e-3 are ignored.
                                    if (rms >= 5e-3)
                                    {
                                        // Maps bin i back to a real frequency. With sample_rate =
                                        // 1000, period = 4 and i = 1000: freq = 250000 * 2000 /
                                        // 262144 ≈ 1907, and freq_ = 2 * (1907 + 41794) ≈ 87402,
                                        // which lies inside 100000 ± 16384.
                                        double freq = sample_rate / period * 1e3 * 2 * i / cV.Length;
                                        double freq_ = nV1 / 2.0 * (freq + df);
                                        if ((!(freq_ < (_dFc - 16384.0))) && (!(freq_ > (_dFc + 16384.0))))
                                        {
                                            // rms_Min keeps its starting value of -9999 here, so
                                            // res_Mas takes every in-band freq_ and ends at the
                                            // frequency of the last qualifying bin.
                                            if (rms_Min < 0) res_Mas = freq_;
                                            if (freq_ > res_Mas) res_Mas = freq_;
                                        }
                                    }
                                }
                                dt = DateTime.Now - t;
                                st = string.Format("Запихнули в график данные БПФ за {0} сек", dt.TotalSeconds);
                                Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
                            }
                        }
                    }
                }
            }
            // Total time is measured from tBegin, the start of the whole method.
            dt = DateTime.Now - tBegin;
            st = string.Format("Расчет FFT закончен за {0} сек", dt.TotalSeconds);
            Dispatcher.BeginInvoke(new Action<string>(s => SendMsg(10001, 1, s)), st);
            // When not stopped, CalcFFT flips boCalcFFT back to false, which restores the button
            // caption and the indicator.
            if (!boStopCalcFFT)
                CalcFFT();



        }

        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }
        /// <summary>
        /// Toggle for the spectral calculation. Each call either starts a new DoCalcFFT thread or
        /// signals the running one to stop.
        /// </summary>
        private void CalcFFT()
        {

            boCalcFFT = !boCalcFFT;
            // Invoke (synchronous) is used because this is also called from the DoCalcFFT worker
            // thread, and the controls may only be touched on the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
                indFind_FFT.IsFlashed = boCalcFFT;
            }));

            if (boCalcFFT)
            {
                // The stop flag is cleared before the thread starts, so the new thread does not
                // see a stop left from the previous run.
                boStopCalcFFT = false;
                ThreadCalcFFT = new Thread(DoCalcFFT);
                ThreadCalcFFT.Start();
            }
            else
            {
                boStopCalcFFT = true;
                // Waits at most 100 ms for the worker, then returns whether or not the worker has
                // finished; the worker ends at its next check of boStopCalcFFT.
                if (ThreadCalcFFT != null) ThreadCalcFFT.Join(100);
            }
        }
        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }

        /// <summary>
        /// Resets the reading start time and clears every frequency-response series, then refits
        /// and redraws the plot.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;
            ClearPointsAllGraphAFC();
            oxypGraphAFC.ResetAllAxes();
            oxypGraphAFC.RefreshPlot(false);

        }
        /// <summary>
        /// Fits the axes of the frequency-response model to their data through proc.SetMin_Graph
        /// and proc.SetMax_Graph. Start_Stop also calls it with null arguments after stopping.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            if ((mm != null) && (mm.ModelAFC_New != null) && (mm.ModelAFC_New.Axes != null))
            {
                for (int i = 0; i < mm.ModelAFC_New.Axes.Count; i++)
                {
                    // The axis at index 1 is skipped, so its limits stay as they were.
                    if (i != 1)
                    {
                        mm.ModelAFC_New.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelAFC_New.Axes[i].DataMinimum);
                        mm.ModelAFC_New.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelAFC_New.Axes[i].DataMaximum);
                    }
                }
            }
            oxypGraphAFC.ResetAllAxes();
            oxypGraphAFC.RefreshPlot(false);

        }

        /// <summary>
        /// Toggles continuous meter readings. On start it sends settings and then the start
        /// commands; on stop it ends any running sweep first and then sends the stop commands.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop;
            // The 3 dB button is locked while readings run, and the Shot and AutoShot buttons are
            // usable only while readings run.
            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";

                GetDataTimeNumber();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  передача длинны выборки")));
                ClearPointsAllGraphAFC();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  СТАРТ RMS")));
                // The zero-calibration prompt is shown only when mediator.boMakeZero is set, and
                // the calibration runs only on a Yes answer.
                if (mediator.boMakeZero)
                {
                    if (MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек", "Внимание !!!",
                        MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                    {
                        // Default channel 20 with a 10000 ms wait. The four devices listed below
                        // use channel 80 and 30000 ms.
                        long umpmode = 20;
                        uint time = 10000;
                        switch (iCheckPribor)
                        {
                            case (byte)DrvRetHF64.PriborName.PVZU_E:
                            case (byte)DrvRetHF64.PriborName.PVZU_LIGHT:
                            case (byte)DrvRetHF64.PriborName.PVZ_90M:
                            case (byte)DrvRetHF64.PriborName.PVZL:
                                umpmode = 80;
                                time = 30000;
                                break;
                            default:
                                break;
                        }
                        // UPKC keeps channel 20 and 10000 ms.
                        switch (iCheckPribor)
                        {
                            case (byte)DrvRetHF64.PriborName.UPKC:
                                umpmode = 20;
                                time = 10000;
                                break;


                            default:
                                break;
                        }
                        // The calibration command goes to the chosen channel, and the dialog that
                        // follows is given the same wait time.
                        SendMsg(umpmode, (long)8 + 47, null);

                        var rr1 = MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", (double)time / 1000),
                            "Внимание !!!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, time, true);
                    }
                }
                SendMsg(20, 63, (uint)100);
                // An input limit of 0 (the Auto choice in onPredelU) is sent as 2, the Hi value; 1
                // and 3 are sent as they are.
                SendMsg(20, 15, (byte)(iPredelU == 0 ? 2 : iPredelU));
                // The measuring time is sent as the block count from GetCountBlock, which also
                // updates dTizm.
                SendMsg(20, 56, GetCountBlock());
                // Settings go out before the start commands 1, 60 and 901 that follow.
                SendMsg(20, 21, (byte)iRin);
                SendMsg(20, 1, null);
                SendMsg(20, 60, null);
                SendMsg(20, 901, null);
                // Both reading timers restart here, after the device has been configured.
                startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";
                // Raised before any other stop step.
                boStopAFC = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  СТОП накопления и размыкаем вых реле")));
                // boStartAFC is true only after AutoShot has fully configured a sweep. Calling
                // AutoShot then toggles the sweep off through its stop branch.
                if (boStartAFC)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }
                SendMsg(20, 2, this);
                SendMsg(20, 902, null);
                // Refits the axes to the data gathered during the run.
                ___AutoMashtab__Click(null, null);
            }
            // Repeated after the stop steps because AutoShot sets the Shot button's enabled state
            // on its own; this puts it back in line with boStart_Stop.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Requests one reading from the meter.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  запрос на данные однократно")));
            // The ready flag is cleared before the request so that a value left from an earlier
            // reading does not stand.
            boAFCReadyRead_Ampl = false;
            SendMsg(20, (long)1 + 47, (uint)1);
        }
        /// <summary>
        /// Maps the measuring-time choice iTizm to a block count and sets dTizm in seconds: 0 → 4
        /// blocks and 0.1 s, 1 → 8 and 0.2 s, 2 → 24 and 0.5 s, 3 → 48 and 1 s, 4 → 96 and 2 s.
        /// </summary>
        uint GetCountBlock()
        {
            // Any other iTizm returns 48 and leaves dTizm unchanged.
            uint shoagFC0 = 8 + 8 + 32;
            switch (iTizm)
            {
                case 0:
                    shoagFC0 = 2 + 2;
                    dTizm = 0.1;
                    break;
                case 1:
                    shoagFC0 = 4 + 4;
                    dTizm = 0.2;
                    break;
                case 2:
                    shoagFC0 = 4 + 4 + 16;
                    dTizm = 0.5;
                    break;
                case 3:
                    dTizm = 1;
                    shoagFC0 = 8 + 8 + 32;
                    break;
                case 4:
                    dTizm = 2;
                    shoagFC0 = 2 * (8 + 8 + 32);
                    break;
                default:
                    break;
            }
            return shoagFC0;
        }
        /// <summary>
        /// Toggles the frequency sweep. sender is null when the call comes from code (Start_Stop or
        /// a failed start) and non-null for a user click, and that decides whether new sweep limits
        /// are taken from the inputs.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Uses the value before the toggle on the next line: starting a sweep disables Shot,
            // and stopping one enables it.
            ___Button___Shot_.IsEnabled = boStart_StopAFC;
            boStart = boStart_StopAFC = !boStart_StopAFC;
            spOtobrag.IsEnabled = cb_dB_V.IsEnabled = !boStart_StopAFC;

            UpdateVisibleDataFrameworkElement(pbWork);
            __btn3dB.IsEnabled = !boStart_StopAFC;
            ___Button___Уточнение_.IsEnabled = ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled =
                LoadGraphFromFile.IsEnabled = !boStart_StopAFC;
            btnStartStop.IsChecked = boStart_StopAFC;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, string.Format(
                "АЧХ  {1} {0}", DateTime.Now,
                    boStart_StopAFC ? "СТАРТ" : "СТОП"
                    ))));
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                pbWork.Minimum = pbWork.Value = dF1_;
                pbWork.Maximum = dF2_;
            }));
            if (boStart_StopAFC)
            {
                RepeatPoint = 0;
                boFirstPoint = true;
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();
                // In three-graph mode each sweep moves to the next series and wraps past the last
                // one. With 3 series the active graph goes 1 → 2 → 3 → 1, and only that series is
                // cleared.
                if (cb3Graph)
                {
                    if (bNumberActiveGraph >= mm.ModelAFC_New.Series.Count)
                        bNumberActiveGraph = 1;
                    else bNumberActiveGraph++;
                    ClearPointsGraphAFC(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else if (sender != null)
                {
                    bNumberActiveGraph = 1;
                    ClearPointsAllGraphAFC();
                    SetTitleActiveGraph(bNumberActiveGraph, "");
                }
                oxypGraphAFC.RefreshPlot(true);

                // Only a user click copies dF1, dF2 and dF into the working limits dF1_, dF2_ and
                // dF_. A call from code reuses the previous limits and starts at dF1_.
                if (sender != null)
                {
                    dF1_ = dF1;
                }
                dFtek = sender != null ? dF1 : dF1_;
                if (sender != null)
                {
                    dF2_ = dF2;
                }
                if (sender != null)
                {
                    dF_ = dF;
                }
                dStep = 0.1;

                pbWork.Minimum = pbWork.Value = dF1_;
                pbWork.Maximum = dF2_;

                // The stop flag is cleared before the sweep thread starts, so DoAFC does not stop
                // at once.
                boStopAFC = false;
                ThreadAFC = new Thread(DoAFC);
                ThreadAFC.Start();
                var timeWait = 5.0;
                var t = DateTime.Now;
                // Spins until the new thread reports alive, for at most 5 s. It writes a console
                // line on each pass, then shows an error and gives up.
                while (!ThreadAFC.IsAlive)
                {
                    if ((DateTime.Now - t).TotalMilliseconds / 1000 > timeWait)
                    {
                        MessageBox.Show("Запуск процедуры измерения АЧХ не удался\nРаботоспособность программы не гарантируется",
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;

                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadAFC.IsAlive)
                {
                    // Device setup begins only once the thread is alive. Parameters are locked and
                    // the handshake flags and counters are reset first.
                    gr_parametrs.IsEnabled = false;
                    boStartAFC = false;
                    boAFCReadyRead_Ampl = false;
                    boAFCReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = ui32_MultSendGet = 0;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  СТАРТ ")));
                    boFirst = true;
                    // Same channel choice as in Start_Stop: 80 for the four listed devices, 20
                    // otherwise, with UPKC on 20.
                    long umpmode = 20;
                    switch (iCheckPribor)
                    {
                        case (byte)DrvRetHF64.PriborName.PVZU_E:
                        case (byte)DrvRetHF64.PriborName.PVZU_LIGHT:
                        case (byte)DrvRetHF64.PriborName.PVZ_90M:
                        case (byte)DrvRetHF64.PriborName.PVZL:
                            umpmode = 80;
                            break;
                        default:
                            break;
                    }

                    switch (iCheckPribor)
                    {
                        case (byte)DrvRetHF64.PriborName.UPKC:
                            umpmode = 20;
                            break;


                        default:
                            break;
                    }
                    if (mediator.boMakeZero)
                    {
                        // Calibration wait of 10000 ms on channel 20 and 30000 ms on channel 80.
                        uint tmZ = 10000;
                        if (umpmode == 80)
                        {
                            tmZ = 30000;
                        }
                        if (MessageBoxEx.Show(string.Format("Произвести калибровку нуля?\n\nВремя калибровки ~{0} сек",
                            (double)tmZ / 1000), "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
                        {
                            SendMsg(umpmode, (long)8 + 47, null);
                            var rr1 = MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", (double)tmZ / 1000),
                                "Внимание !!!",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk, tmZ, true);
                        }
                    }
                    iTypeViewNextStep = iTypeView;
                    iTypeViewStep = iTypeViewNextStep;
                    // GetCountBlock also sets dTizm, so it runs before the block count is sent.
                    uint shoagFC0 = GetCountBlock();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  СТАРТ измерителя")));

                    // The two channels take different setup commands; the common start commands
                    // follow after this if/else.
                    if (umpmode == 20)
                    {
                        SendMsg(20, 63, (uint)100);
                        byte t1 = 8;
                        SendMsg(20, 59, t1);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            byte lp = (byte)(iPredelU == 0 ? 2 : iPredelU);
                            SendMsg(10001, 1, string.Format("Устанавливаем предел {0}", lp == 2 ? "HI" : "LO"));
                        }));
                        SendMsg(20, 15, (byte)(iPredelU == 0 ? 2 : iPredelU));
                        SendMsg(20, 56, shoagFC0);
                        SendMsg(20, 21, (byte)iRin);
                        SendMsg(20, 1, null);
                    }
                    else
                    {
                        // On channel 80 the values sent with commands 59 and 58 depend on whether
                        // iCheckPribor is 0 or 1.
                        if (iCheckPribor <= 1)
                        {
                            SendMsg(80, 59, (byte)(250));
                            SendMsg(80, 58, (Filter)(1));
                        }
                        else
                        {
                            SendMsg(80, 59, (byte)(8));
                            SendMsg(80, 58, (Filter)(0));
                        }
                        // The input limit uses the same 0 → 2 substitution as in Start_Stop.
                        SendMsg(80, 1, (byte)iCheckPribor, (byte)(iPredelU == 0 ? 2 : iPredelU), (Pribor_ADC2_AC_DC)0);
                        SendMsg(80, 56, shoagFC0);
                    }
                    SendMsg(umpmode, 902, null);
                    SendMsg(umpmode, 60, null);
                    SendMsg(umpmode, 67, (byte)0);
                    // Command 52 always goes to channel 20, whichever channel was chosen above.
                    SendMsg(20, 52, null);
                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  СТАРТ generator")));

                    // The output selection index is sent one higher than iRout.
                    SendMsg(10, 29, (byte)(iRout + 1));
                    // dUo is the generator level: dU unchanged for 0, converted with ConvertVTodB
                    // for 1 and 2. Any other iTypeView2 leaves dUo at its previous value.
                    switch (iTypeView2)
                    {
                        case 0:
                            dUo = dU;
                            break;
                        case 1:
                            dUo = proc.ConvertVTodB(dU, (byte)Filter.Mult104, 75, 1, 75);
                            break;
                        case 2:
                            dUo = proc.ConvertVTodB(dU, (byte)Filter.Mult103, 75, 1, 75);
                            break;
                    }
                    SendMsg(10, 30, (int)0);
                    // Frequency and level are sent before and again after start command 1.
                    SendMsg(10, 22, dFtek);
                    SendMsg(10, 24, dUo);
                    dAout = dUo;
                    SendMsg(10, 1, null);
                    SendMsg(10, 22, dFtek);
                    SendMsg(10, 24, dUo);
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    // After the first frequency has gone out, dFtek is lowered by one step. For
                    // example, dF1 = 1000 and dF = 100 leave dFtek at 900.
                    dFtek -= dF_;
                    boAFCReadySend_Gen = true;
                    boAFCReadyRead_Ampl = false;

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ начинаем ")));
                    // Set last, after all device commands, so Start_Stop treats the sweep as
                    // running only once it is fully configured.
                    boStartAFC = true;

                }
                else
                {
                    // When the thread did not come up, the sweep is marked stopped and AutoShot is
                    // called again to toggle back and restore the controls.
                    boStartAFC = false;
                    boStopAFC = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ опрос не запустился")));
                    AutoShot(null, null);

                }
            }
            else
            {
                // Stops the generator first, then the meter.
                boFirst = true;
                ___Button___Старт_.Content = "Старт";
                SendMsg(10, 2, null);
                // The stop command goes to the channel that was opened: 80 for the four devices
                // listed at start and 20 for everything else, as chosen during start.
                SendMsg((iCheckPribor == (byte)DrvRetHF64.PriborName.PVZU_E || iCheckPribor == (byte)DrvRetHF64.PriborName.PVZU_LIGHT ||
                    iCheckPribor == (byte)DrvRetHF64.PriborName.PVZ_90M || iCheckPribor == (byte)DrvRetHF64.PriborName.PVZL) ? 80 : 20, (long)2, null);
                // Clears the handshake flag and unlocks the parameters before the sweep thread is
                // asked to stop.
                boAFCReadyRead_Ampl = false;
                gr_parametrs.IsEnabled = true;
                boStartAFC = false;
                boStopAFC = true;
                RequestStopThread();
            }
        }


        /// <summary>
        /// Sets the limit radio buttons from iPredelU: all four are cleared, then 0 → Auto, 1 → Lo,
        /// 3 → Mid and 2 → Hi are checked. A button whose IsChecked is null is left alone.
        /// </summary>
        private void onPredelU()
        {
            if (winAFC != null)
            {
                if (winAFC.LoPredel.IsChecked != null)
                    winAFC.LoPredel.IsChecked = false;
                if (winAFC.HiPredel.IsChecked != null)
                    winAFC.HiPredel.IsChecked = false;
                if (winAFC.MidPredel.IsChecked != null)
                    winAFC.MidPredel.IsChecked = false;
                if (winAFC.AutoPredel.IsChecked != null)
                    winAFC.AutoPredel.IsChecked = false;
                switch (iPredelU)
                {
                    case 0:
                        if (winAFC.AutoPredel.IsChecked != null)
                            winAFC.AutoPredel.IsChecked = true;
                        break;
                    case 1:
                        if (winAFC.LoPredel.IsChecked != null)
                            winAFC.LoPredel.IsChecked = true;
                        break;
                    case 3:
                        if (winAFC.MidPredel.IsChecked != null)
                            winAFC.MidPredel.IsChecked = true;
                        break;
                    case 2:
                        if (winAFC.HiPredel.IsChecked != null)
                            winAFC.HiPredel.IsChecked = true;
                        break;
                    // Any other value checks Hi without the null test and resets iPredelU to 2.
                    default:
                        winAFC.HiPredel.IsChecked = true;
                        iPredelU = 2;
                        break;
                }
            }

        }
        /// <summary>
        /// Reads the radio buttons back into iPredelU, testing Lo, then Mid, then Hi. The first
        /// checked one wins, and if none of them is checked the result is 0 (Auto).
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if ((winAFC.LoPredel.IsChecked != null) && (winAFC.LoPredel.IsChecked.Value))
                iPredelU = 1;
            else
                if ((winAFC.MidPredel.IsChecked != null) && (winAFC.MidPredel.IsChecked.Value))
                iPredelU = 3;
            else
                if ((winAFC.HiPredel.IsChecked != null) && (winAFC.HiPredel.IsChecked.Value))
                iPredelU = 2;
            else
                iPredelU = 0;
        }

        /// <summary>
        /// Stores the selected input impedance index.
        /// </summary>
        private void onRin(object sender, SelectionChangedEventArgs e)
        {
            var a = (ComboBox)sender;
            if (a != null)
            {
                var b = a.SelectedIndex;
                // With no selection SelectedIndex is -1, which the byte cast turns into 255.
                iRin = (byte)b;
                // The new input impedance is sent straight away, to the meter and as notice 121 to
                // the other input-1 windows, only while a measurement is running. Otherwise it is
                // applied when the next measurement starts.
                if (boStart_Stop)
                {
                    SendMsg(121, 21, (byte)iRin); // режим входа осцил
                    SendMsg(20, 21, (byte)iRin);
                }
            }
        }
    }
}
