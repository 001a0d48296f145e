/*
 * Controls a generator-and-amplifier measurement from WPF handlers. Start_Stop toggles a
 * continuous RMS measurement on the tUrz channel, Shot requests one data block, and AutoShot
 * toggles a sweep that steps the generator frequency dFtek from dF1 up past dF2. During a sweep, a
 * worker thread running DoRZ only tracks how long the current point has taken; on timeout it
 * marshals onto the UI thread to resend or skip the point, and it hands over to SweepPastF2 once
 * dFtek passes dF2. A sweep may make a calibration pass with a reference resistor (iStep 0) before
 * the measurement pass (iStep 1). The UI and worker share boStartRZ, boStopRZ, boRZReadySend_Gen,
 * boRZReadyRead_Ampl, startTime_, RepeatPoint and dFtek, and stopping a sweep goes through
 * RequestStopThread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using proc_func_const;

namespace RetomHF64_HAND
{
    public partial class RZ : DrvRetHF64.WindowPribor
    {
        /// <summary>
        /// Toggles the continuous measurement: each click flips boStart_Stop and either configures
        /// the tUrz amplifier channel or stops it and, if a sweep is running, stops that too.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            // boStart mirrors the new state, and the 3 dB button is locked while measuring.
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop;
            __btn3dB.IsEnabled = !boStart_Stop;

            // Single and automatic shots are only possible while the measurement runs; the same
            // assignment is repeated after the branch.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;

            // Start branch: runs when this click has just switched the measurement on.
            if (boStart_Stop)
            {
                // измеряем начинаем
                ___Button___Старт_.Content = "Стоп";
                // получаем время и номер
                GetDataTimeNumber();

                // передача выборки длинны на форму
                Dispatcher.CurrentDispatcher.BeginInvoke(
                  new Action
                      (
                      delegate
                      {
                          // BeginInvoke on Dispatcher.CurrentDispatcher queues the log message on
                          // the calling thread's dispatcher, so it is written after this handler
                          // returns rather than immediately.
                          SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z|  передача длинны выборки");
                      }));

                // Graph points from an earlier run are removed before the new run starts
                // accumulating.
                ClearPointsAllGraphRZ();

                // передача признака старт остановитесть всем формам
                Dispatcher.CurrentDispatcher.BeginInvoke(
                  new Action
                      (
                      delegate
                      {
                          // Logged through the same queued path as the sample-length message.
                          SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z|  СТАРТ RMS");
                      }));
                // надо запросить калибровку нуля у АЦП канала УРЗ
                if (mediator.boMakeZero)
                    if (MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек", "Внимание !!!",
                        MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                    {
                        // Defaults used for any device not listed below: 20 as the first SendMsg
                        // argument and a 10000 ms wait.
                        UInt32 taMk = 20;
                        UInt32 timeWait = 10000;
                        // Example: with iCheckPribor equal to att_un_avpa2, taMk becomes 80 and
                        // timeWait 30000, so the dialog below reads "30 sec". att_un_anka_avpa1
                        // just repeats the defaults.
                        switch (iCheckPribor)
                        {
                            case ((int)ETypeAtt.att_un_avpa1):
                            case ((int)ETypeAtt.att_un_avpa2):
                            case ((int)ETypeAtt.att_un_avpa3):
                            case ((int)ETypeAtt.att_un_avpa4):
                                taMk = 80;
                                timeWait = 30000;
                                break;
                            case ((int)ETypeAtt.att_un_anka_avpa1):
                                taMk = 20;
                                timeWait = 10000;
                                break;
                        }

                        // калибровка в канале
                        SendMsg(taMk, (Int16)enParamWisibl.wiAut, null);
                        // timeWait is shown in seconds (timeWait / 1000.0) and is also passed in
                        // milliseconds as a dialog argument.
                        MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", timeWait / 1000.0),
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, timeWait, true);
                    }

                    // The outer if on mediator.boMakeZero has no braces, so its body ends with the
                    // dialog block; everything from here on runs on every start. iPredelU 2 is the
                    // value that onPredelU shows as the HiPredel range.
                    iPredelU = 2;
                    // делитель после усилителя
                    iRin = 1;

                    // регули для усилителя IN1 РЕЛЕ
                    //    Входной аттенюатор канала А	0...100 дБ в шагах 10 дБ
                    SendMsg((Int16)enTDPAA.tUrz, (int)enParamWisibl.dbInP_1, 100u);

                    // Установка предела для усилителя IN1 РЕЛЕ
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbPa_1, iPredelU);

                    // установка дискрета
                    SendMsg((Int16)enTDPAA.tUrz, (int)enParamWisibl.paResolution_1, (UInt32)(dTizm + 0.5));

                    // устанавливаем коэф. деления выходного напряжения с делителя 1:1(R) 10:1(F:200 DC)
                    // управление для резисторного делителя (ползунки) на усилителе
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbDa_1, (byte)iRin);

                    // Установка режима автоматического выбора предела для усилителя 1
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbPAuto_1, null);

                    // Установка режима автоматического выбора предела для усилителя 2
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbPAuto_2, null);

                    // Sent last, after limits, resolution, divider and auto-range modes are set.
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbComChanel, null);

                    // Both RMS timestamps start together at the moment the configuration has been
                    // sent.
                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
            }
            else
            {
                // измерение ВЧ заградителя конец, ВЧ реле отключить
                ___Button___Старт_.Content = "Старт";
                // установка признака - влияет на отображ сообщения для измерит
                boStopRZ = true;
                // передача признака старт остановитесть всем формам
                Dispatcher.CurrentDispatcher.BeginInvoke(
                  new Action
                      (
                      delegate
                      {
                          // Stop branch: boStopRZ has just been raised, which also makes a running
                          // DoRZ loop leave.
                          SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z|  СТОП накопления и размыкаем вых реле");
                      }));

                // для автомата выходим из циклич запуска сообщения
                if (boStartRZ)
                {
                    // A running sweep (boStartRZ) is stopped through AutoShot, whose toggle sends
                    // it down its stop path; RequestStopThread then clears any thread references
                    // that remain.
                    AutoShot(null,null);
                    RequestStopThread();
                }

                // The stop command for the tUrz channel carries this window as its payload, unlike
                // the other commands.
                SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbStop, this);
                SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbComChanelStop, null);
                // после накопления прошли...выбор макстабов и 
                ___AutoMashtab__Click(null, null);
            }
            // Leaves Shot and AutoShot enabled only when the measurement has ended in the running
            // state.
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Requests one acquisition: it computes sample counts from the current frequency and sends
        /// the divider, sampling, stop, RMS-length and get-data commands in that order.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            // Cleared so that the reader waits for the amplitude of this new request rather than
            // an old one.
            boRZReadyRead_Ampl = false;
            try
            {
                // The frequency passed to CheckZero has dF1 as its second argument, or
                // MIN_FREQ_GEN_1 when dF1 does not exceed it. Example: iCountDiv = 10 and 1000 Hz
                // give 50000000 / 10000 = 5000. The uint cast drops the fraction, and high
                // frequencies are raised to the floor below.
                N = (uint)(50000000.0 / (iCountDiv * proc.CheckZero(dFtek, dF1 > Constants.MIN_FREQ_GEN_1 ? dF1 : Constants.MIN_FREQ_GEN_1)));
                N_rms = (uint)(50000000.0 / (double)iCountDiv / 40.0);
                // Lower bound: with iCountDiv = 10 at 100000 Hz the formula gives 50, which is
                // raised to 1466.
                if (N < 1466u)
                    N = 1466u;

                // Divider first, then sample accumulation, so sampling starts with the divider
                // already applied.
                SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.ComdBDiv, (byte)iCountDiv);
                //Запуск накопления отсчетов
                SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.ComSampleVCH, null);


                // остановка обмена по каналам
                SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbComChanelStop, null);
                // Exchange is stopped on both tUrz and tVch before the RMS length is written and
                // data requested.
                SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.dbComChanelStop, null);

                // The RMS length is fixed at 8192 and sent multiplied by 4, i.e. 32768.
                N_rms = 8192u;
                //Записать длину выборки RMS
                SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.dbLenVectorRMS, N_rms * 4);

                // получить данные длином N
                SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.dbGetData, null);
            }
            catch (Exception q)
            {
                // On any exception the error is printed and logged, and the receive path is driven
                // directly.
                Console.WriteLine(q);
                Dispatcher.CurrentDispatcher.BeginInvoke(
                   new Action
                       (
                       delegate
                       {
                           SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z|  запрос на данные однократно ОШИБКА");
                       }));
                // boReadyGetData is set and dF is handed to this window's own ReceiveMsg under the
                // rzm_read code with Departure_F, so the receive handling runs even though no
                // acquisition was requested.
                boReadyGetData = true;
                ReceiveMsg((UInt32)TRDSTransfer.rzm_read, (uint)enParamWisibl.Departure_F, dF);
            }
        }

        /// <summary>
        /// Toggles the automatic sweep. Start path: resets the sweep state, starts DoRZ, programs
        /// the channels and generator, and optionally begins with a calibration pass. Stop path:
        /// shuts everything down. A sender of (byte)1 marks a stop that should not re-arm the
        /// calibration prompt.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            // Uses the value before the toggle: when the sweep is about to start (false) Shot is
            // disabled, when it is about to stop (true) Shot is enabled again.
            ___Button___Shot_.IsEnabled = boStart_StopRZ;
            boStart = boStart_StopRZ = !boStart_StopRZ;
            cb_dB_V.IsEnabled = !boStart_StopRZ;
            __btn3dB.IsEnabled = !boStart_StopRZ;
            // Report, save and load are blocked while the sweep is running.
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopRZ;
            ClearParam();
            boNeedClear = true;
            // Keeps the toggle button in step when the sweep is started or stopped from code.
            btnStartStop.IsChecked = boStart_StopRZ;

            Dispatcher.CurrentDispatcher.BeginInvoke(
              new Action
                  (
                  delegate
                  {
                      SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow,
                          string.Format("ВЧЗ  {1} {0}", DateTime.Now, boStart_StopRZ ? "СТАРТ" : "СТОП"));
                      // The progress bar spans the sweep range dF1..dF2 and starts at dF1.
                      pbWork.Minimum = pbWork.Value = dF1;
                      pbWork.Maximum = dF2;
                  }));

            if (boStart_StopRZ)
            {
                // Rk is the resistance named in the calibration prompts below.
                R1 = 75;
                Rk = 450;
                // iStep 0 is the calibration pass, and RepeatPoint counts resends of the current
                // point in DoRZ. The band values are set to double.MinValue so that results from
                // the previous sweep do not carry over.
                iStep = 0;
                RepeatPoint = 0;
                dAtek = dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

                ___Button___Старт_.Content = "Стоп";
                // получаем время и номер
                GetDataTimeNumber();
                // Selects graph 1 through its button handler before redrawing.
                bNumberActiveGraph = 1;
                ___Button___Button1__Click(null, null);
                oxypGraphRZ.RefreshPlot(true);
                dFtek = dF1;
                dStep = 0.1;
                // boStopRZ must be cleared before the thread starts, otherwise DoRZ's loop would
                // exit at once.
                boStopRZ = false;

                ThreadRZ = new Thread(new ThreadStart(DoRZ));
                ThreadRZ.Start();

                // ожидание запуска потока
                double timeWaitStart = 5;
                DateTime startWait = DateTime.Now;
                // Spins until the new thread reports alive, giving up after 5 s with a warning. On
                // timeout the code falls through to the failure path.
                while (!ThreadRZ.IsAlive)
                {
                    if ((DateTime.Now - startWait).TotalMilliseconds / 1000.0 > timeWaitStart)
                    {
                        MessageBox.Show("Запуск процедуры измерения R, |Z| не удался\nРаботоспособность программы не гарантируется", "Внимание !!!",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                // Success path. boStartRZ stays false until setup is done, so DoRZ meanwhile just
                // sleeps and keeps refreshing startTime_ without timing out.
                if (ThreadRZ.IsAlive)
                {
                    // Invoke is synchronous, so the generator info is visible before the hardware
                    // setup below begins.
                    Dispatcher.Invoke(
                      new Action
                          (
                          delegate
                          {
                              vStartGenInfo = Visibility.Visible;
                          }));
                    // The parameter panel is locked for the whole sweep, and the send/receive
                    // counters and ready flags start from zero.
                    gr_parametrs.IsEnabled = false;
                    boStartRZ = false;
                    boRZReadyRead_Ampl = false;
                    boRZReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    Dispatcher.CurrentDispatcher.BeginInvoke(
                      new Action
                          (
                          delegate
                          {
                              SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, string.Format("R, |Z|  СТАРТ {0}", DateTime.Now));
                          }));

                    Dispatcher.CurrentDispatcher.BeginInvoke(
                      new Action
                          (
                          delegate
                          {
                              SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z|  СТАРТ измерителя");
                          }));

                    // tUrz gets the same high range (2) and divider 1 as in Start_Stop, but
                    // auto-range is set for amplifier 2 before amplifier 1.
                    iPredelU = 2;
                    // делитель после усилителя
                    iRin = 1;

                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.ComdBDiv, (byte)iCountDiv);
                    // Установка предела для усилителя IN1 РЕЛЕ
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbPa_1, iPredelU);
                    // управление для резисторного делителя (ползунки) на усилителе
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbDa_1, (byte)iRin);
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbPAuto_2, null);
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbPAuto_1, null);

                    // tVch: divider, sample accumulation, then auto-range with three byte-sized
                    // arguments, the middle one being the range 2.
                    iPredelUвч = 2;
                    SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.ComdBDiv, (byte)iCountDiv);
                    //Запуск накопления отсчетов
                    SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.ComSampleVCH, null);
                    SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.dbPAuto_1, (byte)3, iPredelUвч, (byte)0);

                    // Channel exchange is stopped on both channels before the generator is
                    // started.
                    SendMsg((Int16)enTDPAA.tUrz, (Int16)enParamWisibl.dbComChanelStop, null);
                    SendMsg((Int16)enTDPAA.tVch, (Int16)enParamWisibl.dbComChanelStop, null);

                    startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;

                    Dispatcher.CurrentDispatcher.BeginInvoke(
                      new Action
                          (
                          delegate
                          {
                              SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z|  СТАРТ generator");
                          }));

                    // запуск генератора
                    iRout = 0;
                    // Relay 1 gets the output combo index plus one (index 0 gives 1) and relay 2
                    // is set to 0.
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.dbRelaSt_1, (byte)(iRout + 1));
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.dbRelaSt_2, 0);
                    // Frequency and voltage are sent before dbStart and again after it. dAout
                    // records the requested output voltage.
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_F, dFtek);
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_U, dU);
                    dAout = dU;
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.dbStart, null);
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_F, dFtek);
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_U, dU);

                    // One generator send is counted. boRZReadySend_Gen set with boRZReadyRead_Ampl
                    // cleared marks the first point as sent and awaiting data.
                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    boRZReadySend_Gen = true;
                    boRZReadyRead_Ampl = false;

                    Dispatcher.CurrentDispatcher.BeginInvoke(
                      new Action
                          (
                          delegate
                          {
                              SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z| начинаем ");
                          }));

                    // The calibration prompt appears only while boFirstStart is set. Answering Yes
                    // keeps iStep at 0 and asks for resistor Rk (450 Ohm) in place of the device,
                    // so the first pass calibrates.
                    if (boFirstStart && MessageBoxResult.Yes == MessageBoxEx.Show("Выполнить калибровку?", "Внимание",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, 4294967285u, false))
                    {
                        MessageBoxEx.Show(string.Format("Подключите вместо ВЧ заградителя резистор R = {0} Ом", Rk), "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 4294967285u, false);
                        Dispatcher.Invoke(
                          new Action
                              (
                              delegate
                              {
                                  lbCorrect.Content = "Шаг калибровки";
                                  vCorrectInfo = Visibility.Visible;
                              }));
                    }
                    else
                    {
                        Dispatcher.Invoke(
                          new Action
                              (
                              delegate
                              {
                                  vCorrectInfo = Visibility.Collapsed;
                              }));
                        // No calibration: iStep 1 makes this pass the measurement pass directly.
                        iStep = 1;
                    }

                    // Releasing boStartRZ starts DoRZ's timeout watch. Clearing boFirstStart stops
                    // the prompt from reappearing until a stop path sets the flag again.
                    boStartRZ = true;
                    boFirstStart = false;
                    // After a short pause the voltage is sent once more.
                    proc.ThreadSleep(100, 50, false);
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_U, dU);
                    return;
                }

                // Failure path: the thread did not come alive in time. Stop flags are raised and
                // AutoShot is called again, which flips the state back and runs the stop path
                // below.
                boStartRZ = false;
                boStopRZ = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(
                  new Action
                      (
                      delegate
                      {
                          SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "R, |Z| опрос не запустился");
                      }));
                AutoShot(null, null);
                return;
            }

            // Stop path: the info panels are hidden synchronously on the UI thread.
            Dispatcher.Invoke(
              new Action
                  (
                  delegate
                  {
                      vStartGenInfo = vCorrectInfo = Visibility.Collapsed;
                  }));

            Dispatcher.CurrentDispatcher.BeginInvoke(
              new Action
                  (
                  delegate
                  {
                      SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, string.Format("R, |Z|  СТОП {0}", DateTime.Now));
                  }));

            // Rescales, then toggles the 3 dB line through its click handler, which re-places the
            // horizontal marker.
            ___AutoMashtab__Click(null, null);
            _3dB_Click(null, null);
            ___Button___Старт_.Content = "Старт";

            // Generator stop first, then the two inputs and the output.
            SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.dbStop, null);
            StopIn1();
            StopIn2();
            StopOut1();

            boRZReadyRead_Ampl = false;
            gr_parametrs.IsEnabled = true;
            boStartRZ = false;
            boStopRZ = true;
            // boStopRZ is raised before RequestStopThread so DoRZ can also leave its loop on its
            // own. dFtek = double.MinValue marks that no sweep frequency is current.
            RequestStopThread();
            ClearParam();
            dFtek = double.MinValue;
            ___AutoMashtab__Click(null, null);

            // A stop from SweepPastF2 in scan mode passes (byte)1 and keeps boFirstStart false, so
            // the automatic restart does not ask about calibration again. Any other stop re-arms
            // the prompt.
            if (!(sender is byte) || (byte)sender != 1)
                boFirstStart = true;
        }

        /// <summary>
        /// Puts iPredelU onto the three range radio buttons of winRZ: 1 is Lo, 3 is Mid, 2 is Hi.
        /// Nothing happens when winRZ is null.
        /// </summary>
        private void onPredelU()
        {
            // Each button is cleared first, but only when its IsChecked has a value (not
            // indeterminate), so exactly the matching one ends up checked.
            if (winRZ != null)
            {
                if (winRZ.LoPredel.IsChecked.HasValue)
                    winRZ.LoPredel.IsChecked = false;
                if (winRZ.HiPredel.IsChecked.HasValue)
                    winRZ.HiPredel.IsChecked = false;
                if (winRZ.MidPredel.IsChecked.HasValue)
                    winRZ.MidPredel.IsChecked = false;

                switch (iPredelU)
                {
                    case 1:
                        if (winRZ.LoPredel.IsChecked.HasValue)
                            winRZ.LoPredel.IsChecked = true;
                        return;
                    case 3:
                        if (winRZ.MidPredel.IsChecked.HasValue)
                            winRZ.MidPredel.IsChecked = true;
                        return;
                    case 2:
                        if (winRZ.HiPredel.IsChecked.HasValue)
                            winRZ.HiPredel.IsChecked = true;
                        return;
                }

                // Any other iPredelU value, e.g. 0, falls through: Hi is checked without the
                // HasValue test and iPredelU is forced to 2.
                winRZ.HiPredel.IsChecked = true;
                iPredelU = 2;
            }
        }

        /// <summary>
        /// Reads the radio buttons back into iPredelU with the same mapping. Lo wins over Mid, and
        /// when neither is checked the result is 2 (Hi).
        /// </summary>
        private void onPredelU(object sender, RoutedEventArgs e)
        {
            if (winRZ.LoPredel.IsChecked.HasValue && winRZ.LoPredel.IsChecked.Value)
                iPredelU = 1;
            else if (winRZ.MidPredel.IsChecked.HasValue && winRZ.MidPredel.IsChecked.Value)
                iPredelU = 3;
            else
                iPredelU = 2;
        }

        /// <summary>
        /// Stores the divider combo index in iRin and, only while the measurement runs, sends it to
        /// the tRin channel.
        /// </summary>
        private void onRin(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = (System.Windows.Controls.ComboBox)sender;
            if (cb != null)
            {
                int selIndex = cb.SelectedIndex;
                // With nothing selected SelectedIndex is -1, which the byte cast in the default
                // unchecked context turns into 255.
                iRin = (byte)selIndex;

                if (boStart_Stop)
                    SendMsg((Int16)enTDPAA.tRin, (Int16)enParamWisibl.dbDa_1, (byte)iRin);
            }
        }

        /// <summary>
        /// Worker loop of the sweep; it leaves when boStopRZ is raised. It resends or skips a point
        /// whose data has not arrived before the timeout, doing all sends inside Dispatcher.Invoke
        /// on the UI thread.
        /// </summary>
        public void DoRZ()
        {
            Dispatcher.Invoke(
              new Action
                  (
                  delegate
                  {
                      vStartGenInfo = Visibility.Visible;
                  }));

            // время ожидания точки, сек
            double timeWaitPoint = 30;
            startTime_ = DateTime.Now;
            bool boFirstPoint = true;

            while (!boStopRZ)
            {
                // While the sweep is paused or still being set up, startTime_ keeps moving, so the
                // timeout only counts from the moment boStartRZ is raised.
                if (!boStartRZ)
                {
                    startTime_ = DateTime.Now;
                    proc.ThreadSleep(20, 50, false);
                }
                else if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > (boFirstPoint ? timeWaitPoint / dTime : timeWaitPoint))
                {
                    boFirstPoint = false;
                    Dispatcher.Invoke(
                      new Action
                          (
                          delegate
                          {
                              vStartGenInfo = Visibility.Collapsed;
                          }));

                    // Timeout reached: the point is marked as sent and its amplitude as not yet
                    // read before it is resent.
                    boRZReadySend_Gen = true;
                    boRZReadyRead_Ampl = false;

                    Dispatcher.CurrentDispatcher.BeginInvoke(
                      new Action
                          (
                          delegate
                          {
                              SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, "RZ DoRZ");
                          }));

                    if (!boRZReadyRead_Ampl)
                    {
                        // Invoke blocks the worker until the UI thread has done the resend, so the
                        // worker cannot time out again while the resend is still pending.
                        Dispatcher.Invoke(
                          new Action
                              (
                              delegate
                              {
                                  boRZReadySend_Gen = false;
                                  string stMsg;
                                  // Retry rule: starting from RepeatPoint 0, four timeouts raise
                                  // it to 1, 2, 3 and 4 with the same frequency resent each time.
                                  // The fifth timeout finds 4 > 3, skips to dFtek + dF and resets
                                  // the counter.
                                  if (RepeatPoint > 3)
                                  {
                                      // точка не получена - переходим к следующей
                                      stMsg = string.Format("RZ DoRZ send U пропуск точки {0} Гц, {1}", dFtek, DateTime.Now);
                                      dFtek += dF;
                                      RepeatPoint = 0;
                                  }
                                  else
                                  {
                                      RepeatPoint++;
                                      stMsg = string.Format("RZ DoRZ send U повтор {1} точки {0} Гц, {2}", dFtek, RepeatPoint, DateTime.Now);
                                  }

                                  // Past the upper limit the sweep hands over to SweepPastF2. This
                                  // return leaves only the delegate, and the loop then checks
                                  // boStopRZ again.
                                  if (dFtek > dF2)
                                  {
                                      SweepPastF2();
                                      return;
                                  }

                                  // The resend repeats frequency then voltage, counts the send in
                                  // ui32_GenSend and flags that data may be read.
                                  SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_F, dFtek);
                                  SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.Departure_U, dU);
                                  ui32_GenSend++;
                                  boReadyGetData = true;
                                  SendMsg((UInt32)TRDSTransfer.rzm_write, (uint)enParamWisibl.wiOutMessageWindow, stMsg);
                                  // The timer restarts after the resend, so the next timeout is
                                  // measured from it.
                                  startTime_ = DateTime.Now;
                              }));
                    }
                }
            }
        }

        /// <summary>
        /// Past dF2: the calibration pass gives way to the measurement pass from dF1, or the
        /// measurement pass ends the sweep. Runs on the UI thread, from DoRZ and from the step
        /// after each point.
        /// </summary>
        private void SweepPastF2()
        {
            // End of the calibration pass: the sweep restarts at dF1 as the measurement pass after
            // the user has swapped the resistor back for the device.
            if (iStep == 0)
            {
                // калибровка закончена, переходим к измерению
                vCorrectInfo = Visibility.Collapsed;
                lbCorrect.Content = "Шаг калибровки";
                iStep = 1;
                dFtek = dF1;
                MessageBoxEx.Show(string.Format("Подключите ВЧ заградитель вместо резистора R = {0} Ом ", Rk), "Внимание",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 4294967285u, false);
                // Flags are reset as for a fresh point, and startTime_ is renewed so DoRZ does not
                // time out during the prompt. The first measurement point is output only while
                // boStart is set.
                boRZReadyRead_Ampl = true;
                boRZReadySend_Gen = false;
                boStartRZ = true;
                boReadyGetData = true;
                RepeatPoint = 0;
                startTime_ = DateTime.Now;
                if (boStart)
                    Out_U_F1_Out1(dFtek, dU, 0);
            }
            else
            {
                // End of the measurement pass: boStopRZ lets DoRZ leave its loop.
                boStopRZ = true;
                // Each AutoShot call flips the sweep state. In scan mode with the measurement off,
                // the first call stops the sweep with (byte)1 (keeping boFirstStart false) and the
                // second starts a new sweep straight into iStep 1.
                if (!boStart_Stop)
                {
                    if (cbGraph_Scan)
                        AutoShot((byte)1, null);
                    else
                        AutoShot(null, null);
                }
                if (cbGraph_Scan)
                    AutoShot(null, null);
            }
        }

        /// <summary>
        /// Stops the sweep thread and both calculation threads. Each stop flag is raised before
        /// that thread gets up to 100 ms to finish on its own, after which it is aborted and its
        /// reference nulled, so a repeated call skips it.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopRZ = true;
            if (ThreadRZ != null)
            {
                ThreadRZ.Join(100);
                ThreadRZ.Abort();
            }
            ThreadRZ = null;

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

        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        /// <summary>
        /// Applies the manual axis limits. All four limits are first set to NaN, which OxyPlot
        /// treats as automatic, and the axes are reset. Only the checked limits are then written
        /// back, so manual and automatic bounds can be mixed on one axis.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
            {
                mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Maximum =
                mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Minimum =
                 mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].Maximum =
                    mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].Minimum = Double.NaN;
            }

            oxypGraphRZ.ResetAllAxes();

            // With no manual limit checked the axes are simply reset again.
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                oxypGraphRZ.ResetAllAxes();
            else
            {
                if (mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                {
                    if (cbYmax)
                        mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Maximum = dYmax;

                    if (cbYmin)
                        mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Minimum = dYmin;

                    if (cbXmax) 
                       mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].Maximum = dXmax;

                    if (cbXmin)
                        mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].Minimum = dXmin;
                }
            }


            oxypGraphRZ.RefreshPlot(true);

        }

        /// <summary>
        /// Stores the output combo index and, only while the measurement runs, switches generator
        /// relay 1 to index plus one, e.g. index 2 gives 3.
        /// </summary>
        private void onRout(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = (System.Windows.Controls.ComboBox)sender;
            if (cb != null)
            {
                int selIndex = cb.SelectedIndex;

                iRout = (byte)selIndex;

                if (boStart_Stop)
                    SendMsg((Int16)enTDPAA.tGen, (Int16)enParamWisibl.dbRelaSt_1, (byte)(iRout + 1));
            }
        }

        /// <summary>
        /// задание шкалы для графика
        /// </summary>
        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            // Sets the Y axis title, null giving an empty string, and relabels the horizontal
            // marker line with its Y value in format "0.00 " plus the title. Example: Y = 1.5 with
            // title dB gives "1.50 dB".
            if (mm != null)
            {
                if (mm.ModelRZ != null)
                {
                    if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                    {

                        mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Title = stTitleY == null ? string.Empty : stTitleY;

                        // задание текста для линии
                        if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                            mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis].Text =
                                ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y.ToString(
                                    string.Format("0.00 {0}", mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Title));

                    }
                }
            }
            // Points are cleared unless boLoad is set, and axes are reset and redrawn only when bo
            // is true.
            if (!boLoad)
                ClearPointsAllGraphRZ();
            if (oxypGraphRZ != null && bo)
            {
                oxypGraphRZ.ResetAllAxes();
                oxypGraphRZ.RefreshPlot(false);
            }
        }

        private void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Opens the table view through onViewTable.
        /// </summary>
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }

        /// <summary>
        /// Y-axis change handler: dH1 follows the horizontal marker. If the marker leaves the
        /// visible range it is moved to the range middle and relabelled.
        /// </summary>
        private void ChangeYAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if (mm != null)
            {
                if (mm.ModelRZ != null)
                {
                    if (mm.ModelRZ.Annotations != null)
                        if (mm.ModelRZ.Annotations.Count > 0)
                        {
                            dH1 = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y;

                            // Example: with the visible range 0..1000 and the marker at 1500, it
                            // is moved to 500 and labelled "500.00 " plus the axis title.
                            if (((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y > mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].ActualMaximum ||
                                ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y < mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].ActualMinimum)
                            {
                                dH1 = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y = (mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].ActualMaximum + mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].ActualMinimum) / 2.0;
                                mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis].Text =
                                     ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y.ToString(
                                        string.Format("0.00 {0}", mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Title));
                            }
                        }
                }

            }
        }

        /// <summary>
        /// X-axis change handler for the vertical markers V1 (annotation 2) and V2 (annotation 3).
        /// A marker that leaves the visible range is moved back and relabelled as a whole number,
        /// and OnMoveLine is called.
        /// </summary>
        private void ChangeXAxe(object sender, OxyPlot.Axes.AxisChangedEventArgs e)
        {
            if (mm != null)
            {
                if (mm.ModelRZ != null)
                {
                    if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 2)
                    {
                        // V1 is recentred on the midpoint of the visible X range.
                        if (((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[2]).X > mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].ActualMaximum ||
                                ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[2]).X < mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].ActualMinimum)
                        {
                            ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[2]).X = (mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].ActualMaximum + mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].ActualMinimum) / 2.0;
                            mm.ModelRZ.Annotations[2].Text =
                                 string.Format("V1 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[2]).X.ToString(
                                    string.Format("0 {0}", mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].Title)));
                            OnMoveLine(null, null);
                        }

                        if (mm.ModelRZ.Annotations.Count > 3)
                        {
                            // V2 is moved onto V1's position rather than onto the midpoint, so
                            // both markers coincide after such a move.
                            if (((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[3]).X > mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].ActualMaximum ||
                                ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[3]).X < mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].ActualMinimum)
                            {
                                ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[3]).X = ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[2]).X;
                                mm.ModelRZ.Annotations[3].Text =
                                     string.Format("V2 {0}", ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[3]).X.ToString(
                                        string.Format("0 {0}", mm.ModelRZ.Axes[(int)TypeAxe.XBottomAxis].Title)));
                                OnMoveLine(null, null);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Toggles bo3db and, when a series has points, places the horizontal marker at Y = 500,
        /// relabels it, runs OnAnnotation and redraws.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;
            if (mm != null)
            {
                //ищем серию 1 с точками
                if (mm.ModelRZ != null)
                {
                    if (mm.ModelRZ.Series != null)
                        if (mm.ModelRZ.Series.Count > 0)
                        {
                            try
                            {
                                // Takes the first series with points and a title other than the
                                // empty string; a null title also passes. If none matches, ls
                                // remains the last series visited.
                                OxyPlot.Series.LineSeries ls = (OxyPlot.Series.LineSeries)mm.ModelRZ.Series[0];
                                // Every series is cast to LineSeries, so any other series type
                                // throws. That exception, like any other here, is caught and
                                // ignored, and the click then only flips bo3db.
                                foreach (OxyPlot.Series.Series s in mm.ModelRZ.Series)
                                {
                                    ls = (OxyPlot.Series.LineSeries)s;
                                    if (ls.Points.Count > 0 && ls.Title != string.Empty)
                                        break;
                                }
                                if (ls.Points.Count > 0 && mm.ModelRZ.Axes.Count > 1)
                                {
                                   ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y =500;
                                    mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis].Text =
                                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelRZ.Annotations[(int)TypeAxe.YLeftAxis]).Y.ToString(
                                            string.Format("0.00 {0}", mm.ModelRZ.Axes[(int)TypeAxe.YLeftAxis].Title));
                                    OnAnnotation(null, null);
                                    oxypGraphRZ.RefreshPlot(false);
                                }
                            }
                            catch (Exception) { }
                        }
                }
            }
        }
    }
}
