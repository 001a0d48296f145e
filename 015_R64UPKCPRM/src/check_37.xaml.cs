/*
 * Runs a sequence of command checks over the rows ticked in lstw. For each row it asks the
 * operator to wire input D1, waits for D1 to clear, sets up the K1 and K2 inputs, outputs the
 * row's frequency pair and waits for a measured time to come back as a message. onStart starts and
 * stops a run and the background DoCheck thread. ReceiveMsg reacts to incoming messages and ends
 * each step through GoNextStep, which records the result and moves bStep to the next ticked row.
 * The run flags and counters are shared by the message handlers, the UI thread and DoCheck, so UI
 * work is passed through Dispatcher.Invoke. Results live in base parameter slots, two per row, and
 * SetParam, GetParam and UpdateLV copy them to and from the list rows.
 */
using DrvRetHF64;
using proc_func_const;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;

namespace R64_UPKC_PRM
{
    /// <summary>
    /// полный класс Check_37
    /// </summary>
    public partial class check_37 : CheckMain
    {
        #region "обработчики сообщений"
        /// <summary>
        /// The base class handles every message first, and nothing more happens while the window is
        /// hidden. Cases are keyed by message, then command. Most work that touches controls or the
        /// run state goes through Dispatcher.Invoke, so it runs on the UI thread while the sending
        /// thread waits.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {

            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!IsVisible)
                return;
            // Type codes are read once for the first three payloads. A null payload gets
            // TypeCode.Empty, so later comparisons need no separate null check. A byte array
            // payload gives TypeCode.Object.
            TypeCode tc1 = oParam1 != null ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
            TypeCode tc2 = oParam2 != null ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty;
            TypeCode tc3 = oParam3 != null ? Type.GetTypeCode(oParam3.GetType()) : TypeCode.Empty;


            // Leading zeros do not make an octal literal in C#, so case 0111 matches 111, 0160
            // matches 160 and 0121 matches 121.
            switch (message)
            {
                case 0111:
                    switch (command)
                    {
                        // Command 093 runs only while a run is active and a step is selected. It
                        // puts the output back to Fкч with impulse mode reset, with half-second
                        // pauses around the output call, and logs the time elapsed since
                        // startTime_Imp.
                        case 093:

                            // проверка - выдали значение част. кч
                            if (IsVisible && boStart_Stop && bStep >= 0)
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                    _ = (byte)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Fout = Fкч;
                                    ReSetImpulseRegim();

                                    proc.ThreadSleep(500, 50, false);
                                    Out_U_F1_Out1(Fкч, Uout, Fкч);
                                    proc.ThreadSleep(500, 50, false);
                                    TimeSpan tSp = DateTime.Now - startTime_Imp;
                                    SendMsg(10001, 1, $"Выдаем Fкч после импульса Выход 1 {Fкч}Гц {Uout}В {DateTime.Now} {tSp.TotalMilliseconds}");
                                }));
                            }
                            break;
                        // Command 077 drives one step. When D2 is set, the operator is asked to
                        // press Пуск and the output returns to Fкч. Otherwise, and only while
                        // bMsecGo is false, a two-phase sequence keyed by iStep2 runs.
                        case 077:

                            // проверка - подключить вход Д1
                            if (IsVisible && boStart_Stop && bStep >= 0)
                            {
                                if (D2 == 1)
                                {
                                    // выполняется контроль входа Д2
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // boStartCheck is cleared while the modal box is open, so
                                        // DoCheck keeps resetting its timeout clock during the
                                        // wait. The flag is restored afterwards.
                                        bool _boStartCheck_ = boStartCheck;
                                        boStartCheck = false;
                                        if (MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста", "Внимание !!!", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                                        {
                                            // Cancel ends the run. onStart toggles boStart_Stop
                                            // off, and boStopCheck lets DoCheck leave its loop.
                                            // Because of the early return, boStartCheck stays
                                            // false.
                                            onStart(null, null);
                                            lstw.SelectedIndex = -1;
                                            bStep = -1;
                                            boStopCheck = true;
                                            return;
                                        }
                                        boStartCheck = _boStartCheck_;
                                        Fout = Fкч;
                                        ReSetImpulseRegim();


                                        Out_U_F1_Out1(Fкч, Uout, Fкч);
                                        proc.ThreadSleep(500, 50, false);
                                        SendMsg(10001, 1, $"Выдаем Fкч Выход 1 {Fкч}Гц {Uout}В");
                                    }));
                                }
                                else
                                if (!bMsecGo)
                                {
                                    // проверка - подключить вход Д1
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // On the first entry for a step (iStep2 is 0), the
                                        // operator is asked to wire D1 to the command output. Then
                                        // iStep2 becomes 1 and iCountD1 is reset, so the next 077
                                        // message for this step takes the polling branch below.
                                        // The closing message requests the input states again.
                                        if (iStep2 == 0)
                                        {
                                            bool _boStartCheck_ = boStartCheck;
                                            boStartCheck = false;
                                            {
                                                // bStep is zero-based, so the prompt shows bStep +
                                                // 1. For bStep 0 it names command 1.
                                                string str = $"Подключите D1 к выходу команды {(bStep + 1)}"
                                                    + $" и нажмите кнопку 'OK'";

                                                // With boGetTime cleared, a 0160/115 time reply that
                                                // arrives during the prompt is ignored.
                                                boGetTime = false;
                                                MessageBoxEx.Show(str, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            }
                                            boStartCheck = _boStartCheck_;
                                            iStep2 = 1;
                                            iCountD1 = 0;
                                            // запрос входов ДТС
                                            SendMsg(000111, 077, this);
                                        }
                                        else
                                        {
                                            if (!bMsecGo)
                                            {
                                                // Runs while D1 is still active. Each try waits and
                                                // re-sends the request, and the command fails once
                                                // the counter goes above 10. The counter is reset
                                                // on the fall-through path.
                                                if (D1 == 1)
                                                {
                                                    iCountD1++;
                                                    if (iCountD1 > 10)
                                                    {
                                                        // ошибка - прошло более 10с время ожидани выхода D1 из сост использования
                                                        SetStr(bStep, "не прошла");
                                                        UpdateLV();

                                                        boStartCheck = false;
                                                        bMsecGo = false;
                                                        GoNextStep();
                                                    }
                                                    else
                                                    {
                                                        proc.ThreadSleep(1000, 50, false);
                                                        SendMsg(000111, 077, this);
                                                    }
                                                    return;
                                                }

                                                iCountD1 = 0;

                                                proc.ThreadSleep(500, 50, false);
                                                // переключение на U F
                                                bMsecGo = true;
                                                Digital_OUT_K1(true);
                                                proc.ThreadSleep(100, 50, false);

                                                // Message 090/042 gets 50 here. GoNextStep sends 200
                                                // with the same code when a step ends.
                                                SendMsg(090, 042, (UInt32)50);

                                                // входа К1 и К2
                                                MSec_Param P1 = new MSec_Param()
                                                {
                                                    bType = 0,
                                                    bNumKontakt = 1,
                                                    bSost = 3
                                                };

                                                #region на вход K1

                                                switch (4)
                                                {
                                                    case 0:
                                                        // нормально разомкнутый
                                                        P1.bSost = 3;
                                                        P1.bNumKontakt = 1;
                                                        P1.bType = 0; // resist
                                                        break;
                                                    case 1:
                                                        // нормально разомкнутый
                                                        P1.bSost = 3;
                                                        P1.bNumKontakt = 2;
                                                        P1.bType = 0; // resist
                                                        break;
                                                    case 2:
                                                        P1.bSost = 3;
                                                        P1.bNumKontakt = 1;
                                                        P1.bType = 1;
                                                        break;
                                                    case 3:
                                                        P1.bSost = 3;
                                                        P1.bNumKontakt = 2;
                                                        P1.bType = 1;
                                                        break;
                                                    case 4:
                                                        P1.bType = 3; // напряжение DC
                                                        break;
                                                    case 5:
                                                        P1.bType = 4; // напряжение AC
                                                        break;
                                                }
                                                // The switch selector is the constant 4, so P1 goes
                                                // out with bType 3 and keeps bNumKontakt 1 and bSost
                                                // 3 from its initializer.
                                                SendMsg(060, 113, P1);
                                                #endregion на вход K1

                                                MSec_Param P2 = new MSec_Param()
                                                {
                                                    bType = 0,
                                                    bNumKontakt = 1,
                                                    bSost = 3
                                                };

                                                #region на вход K2

                                                switch (0)
                                                {
                                                    case 0:
                                                        // нормально разомкнутый
                                                        P2.bSost = 3;
                                                        P2.bNumKontakt = 1;
                                                        P2.bType = 0; // resist
                                                        break;
                                                    case 1:
                                                        // нормально разомкнутый
                                                        P2.bSost = 3;
                                                        P2.bNumKontakt = 2;
                                                        P2.bType = 0; // resist
                                                        break;
                                                }
                                                // The selector here is the constant 0, so P2 goes
                                                // out with bType 0, bNumKontakt 1 and bSost 3.
                                                SendMsg(060, 114, P2);
                                                #endregion на вход K2
                                                // Both frequency arrays are indexed by bStep, so
                                                // each must be longer than bStep. Otherwise the step
                                                // is marked "error 0" and the run moves on.
                                                if (CommandFreq != null && CommandFreq.Length > bStep && CommandFreq2.Length > bStep)
                                                {
                                                    SendMsg(10001, 1, $"старт мсек, {DateTime.Now}");
                                                    // After 060/901 there is a 2 s pause before
                                                    // boStartCheck is set. From then on, DoCheck counts
                                                    // dTime_Ожид (10 s) and fails the step if no time
                                                    // reply has ended it.
                                                    SendMsg(060, 901);
                                                    proc.ThreadSleep(2000, 50, false);
                                                    boStartCheck = true;

                                                    Digital_OUT_K1(false);
                                                    // Command frequencies are offsets from Fнес, signed
                                                    // by byPlusMinus. For example, Fнес 1000,
                                                    // byPlusMinus -1 and CommandFreq[bStep] 150 give
                                                    // Fout 850.
                                                    Fout = Fнес + byPlusMinus * CommandFreq[bStep];
                                                    Fout2 = Fнес + byPlusMinus * CommandFreq2[bStep];
                                                    // Impulse mode is set with dTime (0.019 by default).
                                                    // startTime_Imp is stamped just before the output,
                                                    // so the delays logged by later 0160 messages count
                                                    // from the moment the command is issued.
                                                    SetImpulseRegim(7, dTime);
                                                    startTime_Imp = DateTime.Now;
                                                    // Post types 0 to 3 output both frequencies through
                                                    // StartOut1, with Fout2 as the last argument. Other
                                                    // post types output Fout alone through
                                                    // Out_U_F1_Out1. Both use 1.1 × Uout, so 2 V becomes
                                                    // 2.2 V.
                                                    if (TypePost == 0 || TypePost == 1 || TypePost == 2 || TypePost == 3)
                                                    {
                                                        StartOut1(Fout, Uout * 1.1, 1, Fout2);
                                                        SendMsg(10001, 1, $"iStep2 == 0 Выдаем команду Выход 1 {Fout}Гц/{Fout2}Гц {Uout}В {DateTime.Now}");
                                                    }
                                                    else
                                                    {
                                                        Out_U_F1_Out1(Fout, Uout * 1.1);
                                                        SendMsg(10001, 1, $"iStep2 == 0 Выдаем команду Выход 1 {Fout}Гц {Uout}В {DateTime.Now}");
                                                    }
                                                }
                                                else
                                                {
                                                    SetStr(bStep, "error 0");
                                                    UpdateLV();

                                                    boStartCheck = false;
                                                    bMsecGo = false;
                                                    GoNextStep();
                                                }
                                            }
                                        }
                                    }));
                                }
                            }
                            break;
                    }
                    break;
                case 0160:
                    switch (command)
                    {
                        // Message 0160 carries the measurement replies. Command 902 only clears
                        // boGetTime and logs the elapsed time; it does not end the step.
                        case 902:
                            {
                                // все ок запустился
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    boGetTime = false;

                                    TimeSpan deltaT = DateTime.Now - startTime_Imp;
                                    SendMsg(10001, 1, $"стоп мсек ((, {deltaT.TotalMilliseconds} - {DateTime.Now}");
                                }));
                            }
                            break;
                        case 113:
                            {
                                // запустился по первому событию - ждём срабатывания
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    TimeSpan deltaT = DateTime.Now - startTime_Imp;
                                    SendMsg(10001, 1, $"запустился по первому событию - ждём срабатывания, {deltaT.TotalMilliseconds} - {DateTime.Now}");
                                }));
                            }
                            break;
                        // Command 114 arms boGetTime and asks for the value with 60/115. The 115
                        // reply is accepted only while that flag is set.
                        case 114:
                            {
                                // измерилось время
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    TimeSpan deltaT = DateTime.Now - startTime_Imp;
                                    SendMsg(10001, 1, $"измерилось время, запрашиваем, {deltaT.TotalMilliseconds} - {DateTime.Now}");

                                    boGetTime = true;
                                    SendMsg(60, 115);
                                }));
                            }
                            break;
                        case 115:
                            // получили время
                            if (tc1 == TypeCode.UInt64 && oParam1 != null && boGetTime)
                            {
                                // The flag is cleared at once, so a repeated 115 reply cannot mark
                                // the step twice. Only a UInt64 payload is accepted.
                                boGetTime = false;
                                UInt64 uiTime = (UInt64)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // proc.GetTimeMS turns the raw count into milliseconds using
                                    // 0.004. Any accepted reply marks the step "прошла" and
                                    // advances the run.
                                    double _T_ = proc.GetTimeMS(uiTime, 0.004);
                                    TimeSpan deltaT = DateTime.Now - startTime_Imp;
                                    SendMsg(10001, 1, $"вход {(bStep + 1)}, время {_T_}, {deltaT.TotalMilliseconds}");

                                    SetStr(bStep, "прошла");
                                    UpdateLV();

                                    boStartCheck = false;
                                    bMsecGo = false;
                                    GoNextStep();
                                }));
                            }
                            break;
                    }
                    break;
                case 0121:
                    switch (command) 
                    {
                        // Command 35 is a voltage reading. It is ignored when bStep is 0, and a
                        // null payload returns from ReceiveMsg before the trailing type switch.
                        case 35:
                            {
                                if (IsVisible && boStart_Stop && bStep != 0)
                                {
                                    double _dU__ = double.MinValue;
                                    if (oParam1 == null)
                                        return;
                                    if (tc1 == TypeCode.UInt64)
                                    {
                                        UInt64 _temp_ = (UInt64)oParam1;
                                        // Within case 0121 the message is always 121, so the ADC1
                                        // divisor is used. The value is the square root of the raw
                                        // number over that divisor: raw 400 with divisor 100 gives
                                        // 2.
                                        _dU__ = Math.Sqrt(_temp_ / (message == 0121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (tc1 == TypeCode.Double)
                                    {
                                        _dU__ = (double)oParam1;
                                    }
                                    // If the payload is neither UInt64 nor Double, Uizm receives
                                    // double.MinValue.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        Uizm = _dU__;
                                    }));
                                }

                            }
                            break;
                        // Command 72 is a frequency reading. A Double is used as it is, and a byte
                        // array (TypeCode.Object) is decoded.
                        case 72:
                            {
                                if (IsVisible && boStart_Stop && bStep != 0)
                                {
                                    if (oParam1 == null)
                                        return;
                                    if (tc1 == TypeCode.Double)
                                    {
                                        double _dO__ = (double)oParam1;
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            Fout = _dO__;
                                        }));
                                    }
                                    else
                                    if (tc1 == TypeCode.Object)
                                    {
                                        byte[] _temp_ = (byte[])oParam1;
                                        // At least seven bytes are needed because indexes 3 to 6
                                        // are read. Bytes 3–4 and 5–6 form two 16-bit halves,
                                        // which proc.MakeUInt32 combines with ui_h as the first
                                        // argument.
                                        if (_temp_.Length > 6)
                                        {
                                            UInt16 ui_l = proc.MakeUInt16(_temp_[4], _temp_[3]);
                                            UInt16 ui_h = proc.MakeUInt16(_temp_[6], _temp_[5]);
                                            uint _ui__ = proc.MakeUInt32(ui_h, ui_l);
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                Fout = _ui__;
                                            }));
                                        }

                                    }
                                }

                            }
                            break;
                    }
                    break;
                case 0190:
                    switch (command)
                    {
                        // For input states, bits 1 and 2 of a byte payload become D1 and D2. A
                        // payload of another type leaves _val at 0 and clears both. D1 and D2 are
                        // written on the calling thread, and the 077 polling reads them.
                        case 44:
                            // состояние входов
                            if (oParam1 != null)
                            {
                                TypeCode tcu1 = Type.GetTypeCode(oParam1.GetType());
                                byte _val = 0;
                                if (tcu1 == TypeCode.Byte)
                                {
                                    _val = (byte)oParam1;
                                }
                                D1 = (byte)proc.GetBit(_val, 1);
                                D2 = (byte)proc.GetBit(_val, 2);
                                if (boStart_Stop)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // boStart_Stop is checked again inside the invoke because
                                        // the run may stop before the UI thread runs this.
                                        // Stopping clears these checkboxes.
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = D1 == 1;
                                            inD2.IsChecked = D2 == 1;
                                        }
                                    }));
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            if (oParam1 != null)
            {
                TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                switch (tc)
                {
                    case TypeCode.Boolean:
                        break;
                    case TypeCode.Int64:
                        long I64 = (long)oParam1;// Int64
                        break;
                    case TypeCode.Double:
                        double d = (double)oParam1;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// boStopCheck is set first so DoCheck leaves its loop. The thread then gets up to 100 ms
        /// to finish before Abort, and the reference is dropped. With no thread, only the flag
        /// changes.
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

        /// <summary>
        /// _Start_Stop backs the Start_Stop property, whose setter refreshes btnStartStop.
        /// boStart_Stop is the run flag read from several threads, hence volatile. onStart writes
        /// both fields directly.
        /// </summary>
        private bool _Start_Stop;
        private volatile bool boStart_Stop;

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        private volatile UInt32 ui32_GenSend = 0;
        private volatile UInt32 ui32_MultGet = 0;
        private volatile UInt32 ui32_MultSendGet = 0;
        volatile bool boReadyRead_Ampl = false;
        volatile bool boReadySend_Gen = false;
        /// <summary>
        /// boStopCheck ends DoCheck's loop, and boStartCheck arms its timeout. startTime_ is the
        /// moment that timeout began counting.
        /// </summary>
        private Thread ThreadCheck = null;
        private volatile bool boStopCheck = false;
        private volatile bool boStartCheck = false;
        private DateTime startTime_;

        /// <summary>
        /// bMsecGo is true from the moment a step's measurement is set up until the step ends.
        /// boGetTime is true only between a 0160/114 message and the matching 115 reply.
        /// </summary>
        private volatile bool bMsecGo = false;
        private bool boGetTime = false;

        /// <summary>
        /// DoCheck is the watchdog run on ThreadCheck. While boStartCheck is false, it sleeps 20 ms
        /// per pass and keeps restarting startTime_, so only armed time counts. Once it has been
        /// armed longer than dTime_Ožid seconds (10), it fails the current step on the UI thread
        /// and advances; otherwise it sleeps 40 ms per pass. The loop ends once boStopCheck is set.
        /// </summary>
        public void DoCheck()
        {
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50, !true);
                    startTime_ = DateTime.Now;
                    continue;
                }
                if ((((TimeSpan)(DateTime.Now - startTime_)).TotalMilliseconds / 1000.0) > dTime_Ожид)
                {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                if (boReadySend_Gen)
                {
                    var ttt = boReadyRead_Ampl;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // GoNextStep clears boStartCheck, so the next pass idles until the
                        // following step arms the timeout again. startTime_ is restarted as well.
                        boReadySend_Gen = false;
                        SetStr(bStep, "не прошла");
                        UpdateLV();

                        boStartCheck = false;
                        bMsecGo = false;
                        GoNextStep();
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        startTime_ = DateTime.Now;
                        SendMsg(10001, 1, $"время ожидания прошло переход на след.шаг проверка {bStep + 1}");
                    }));
                }
                else
                    proc.ThreadSleep(40, 50, !true);
            }
        }
        /// <summary>
        /// переход к следующей отмеченной команде или завершение проверки
        /// </summary>
        private void GoNextStep()
        {
            // The current measurement is ended with 060/902, the watchdog is disarmed and bMsecGo
            // is cleared before the next ticked row is chosen. That way the next 077 message
            // starts the sequence for the new step.
            SendMsg(060, 902);
            boStartCheck = false;
            SendMsg(090, 042, (UInt32)200);
            bMsecGo = false;

            bStep = SetNextStep(bStep);
            // If no ticked row follows (-1) or the index is above iStepMax (32), the run ends.
            // onStart toggles boStart_Stop off, which stops the outputs and the thread.
            if (bStep < 0 || bStep > iStepMax)
            {
                // finish
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                return;
            }
            // Otherwise the output returns to Fкч with impulse mode reset. iStep2 and iCountD1 are
            // zeroed, so the new step begins with the wiring prompt.
            Fout = Fкч;
            iCountD1 = iStep2 = 0;
            ReSetImpulseRegim();
            Out_U_F1_Out1(Fкч, Uout, Fкч);
            SendMsg(10001, 1, $"Выдаем Fкч Выход 1 {Fкч}Гц {Uout}В");
            proc.ThreadSleep(500, 50, false);
        }
        /// <summary>
        /// поиск следующей отмеченной команды после iPrev, -1 если нет
        /// </summary>
        /// <param name="iPrev"></param>
        /// <returns></returns>
        private int SetNextStep(int iPrev)
        {
            // Returns the first row after iPrev whose cbC is ticked, or -1. With rows 1 and 4
            // ticked: iPrev -1 gives 1, iPrev 1 gives 4, and iPrev 4 gives -1. It also writes
            // bStep, selects and scrolls to the row, and zeroes iStep2 and iCountD1 even when lstw
            // is null.
            int iNext = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListParamProverka_Check_37 item = lstw.Items[i] as ListParamProverka_Check_37;
                    if (iNext < 0 && i > iPrev && item != null && item.cbC)
                        iNext = i;
                }
                bStep = iNext;
                lstw.SelectedIndex = iNext;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            iCountD1 = iStep2 = 0;
            return iNext;
        }
        /// <summary>
        /// DataContext is the window itself, so XAML bindings read its properties. _Param gets 300
        /// result slots before InitializeComponent creates the named controls used by the following
        /// lines.
        /// </summary>
        public check_37()
        {
            this.DataContext = this;
            _Param = new string[300];

            Uout = 2;

            InitializeComponent();
            sbRetomHFConnect = spButton;
            lstw.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;

            double d;
            // Measured and output values start at double.MinValue, the same value the stop branch
            // of onStart restores.
            Fout2 = Iizm = d = Double.MinValue;
            Fout = d;
            Uizm = d;
            Uout = 2d;

            // bStep -1 means no step is selected, which lets SetEnableDisableButton keep OK and
            // Cancel enabled.
            bStep = -1;
            iCountD1 = iStep2 = 0;

            SetEnableDisableButton();
        }
        /// <summary>
        /// BindConv is called only while lstw's item containers are being generated or are
        /// complete, because per-row elements exist only then.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null && (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated
                || lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
            {
                BindConv();
            }
        }
        /// <summary>
        /// After the default constructor, this one registers the mediator and puts both run flags
        /// in the stopped state. It also sets dTime to 0.019, the same value SetParam uses when
        /// Param70 does not parse.
        /// </summary>
        public check_37(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
            dTime = 0.019;
        }
        /// <summary>
        /// обработчик кнопки выход в main
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Both the window's DialogResult and the base Result are set to true before closing.
            DialogResult = Result = true;
            Close();
        }
        private void onCloseExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// _Fizm backs Fout, and _Fizm2 backs Fout2.
        /// </summary>
        private double _Uizm;
        private double _dTime;
        private double _Fizm;
        private double _Fizm2;
        private double _Iizm;
        private double _Uout;
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
            }
        }
        public double dTime
        {
            set
            {
                _dTime = value;
                proc.UpdateDataFrameworkElement(tbdTime);
            }
            get { return _dTime; }
        } 
        /// <summary>
        /// Выданной генератором сигнал
        /// </summary>
        public double Fout
        {
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
            get { return _Fizm; }
        }
        /// <summary>
        /// выданной сигнал 2
        /// </summary>
        public double Fout2
        {
            set
            {
                _Fizm2 = value;
                proc.UpdateDataFrameworkElement(tbFout2);
            }
            get { return _Fizm2; }
        }
        public double Iizm
        {
            set
            {
                _Iizm = value;
            }
            get { return _Iizm; }
        }
        public double Uout
        {
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
            get { return _Uout; }
        }
        private double Umin = Constants.MIN_U_GEN_1, Umax = Constants.MAX_U_GEN_1, Ustep = 0.02;
        private DateTime startTime_Imp = DateTime.Now;
        /// <summary>
        /// dTime_Ожид is DoCheck's step timeout in seconds.
        /// </summary>
        private double dTime_Ожид = 10;
        private double dTime_Ожид_ = 10;

        SolidColorBrush BG_Active_Step = Brushes.Red, BGlv = Brushes.AliceBlue;

        /// <summary>
        /// обработчик кнопки пуск в окне
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onStart(object sender, RoutedEventArgs e)
        {
            // onStart toggles the run. While running, OK, Cancel, the time and voltage fields, the
            // list and the reverse button are locked. bMsecGo is cleared in both directions.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            tbdTime.IsReadOnly = tbUout.IsReadOnly = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            ReverseCheck.IsEnabled = !boStart_Stop;
            bMsecGo = false;
            if (boStart_Stop)
            {
                // проверяем надо ли стартовать
                bStep = SetNextStep(-1);
                // This first lookup only proves that some row is ticked. If none is, onStart(this,
                // null) toggles back to stopped, and passing this as sender skips StopOut2.
                if (bStep < 0 || bStep > iStepMax)
                {
                    MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!",
													MessageBoxButton.OK,
													MessageBoxImage.Stop);
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }

                // Selection and bStep are cleared again after SetParamRetom, so the real first
                // step is chosen only after the operator confirms below.
                SetParamRetom(null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = false;
                ThreadCheck = new System.Threading.Thread(DoCheck);
                ThreadCheck.Start();

                double dTime_ThreadStartMax_s = 5;
                DateTime startThreadMeas = DateTime.Now;
                // Busy-waits until the new thread reports alive, giving up with a warning after 5
                // s. The result is checked again below.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan deltaT = DateTime.Now - startThreadMeas;
                    if ((deltaT.TotalMilliseconds / 1000) > dTime_ThreadStartMax_s)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\n" +
                            "Работоспособность программы не гарантируется", "Внимание !!!",
													MessageBoxButton.OK,
													MessageBoxImage.Stop);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)
                {
                    // Ticked rows are reset to "не изм.", then input auto-reporting is switched on
                    // and output 1 starts at Fкч and Uout.
                    ClearLV();

                    boStartCheck = false;
                    Fout = Fкч;
                    Digital_IN_AutoSendDataToComputer(true);
                    StartOut1(Fout, Uout, 1, Fout);
                    proc.ThreadSleep(500, 50, false);
                    SendMsg(10001, 1, $"Start Выход 1 КЧ {Fout}Гц {Uout}В");

                    bool _boStartCheck_ = boStartCheck;
                    boStartCheck = false;
                    if (MessageBoxEx.Show("Нажмите 'Пуск' на лицевой панели поста",
                        "Внимание !!!",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                    {
                        // On Cancel the thread is stopped first, then onStart toggles the run off.
                        RequestStopAllThread();
                        onStart(null, null);
                        lstw.SelectedIndex = -1;
                        bStep = -1;
                        boStopCheck = true;
                        return;
                    }
                    boStartCheck = _boStartCheck_;

                    // Only now does the first ticked row become bStep. The output goes to Fкч, and
                    // boStartCheck stays false so DoCheck idles until a step arms it.
                    bStep = SetNextStep(-1);
                    iCountD1 = iStep2 = 0;
                    Fout = Fкч;
                    ReSetImpulseRegim();
                    SetEnableDisableButton();

                    boStartCheck = false;
                    SendMsg(10001, 1, $"Выдаем Fкч Выход 1 {Fкч}Гц {Uout}В");
                    Out_U_F1_Out1(Fкч, Uout, Fкч);
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;

                    // If the thread did not start, the log message and the toggle back to stopped
                    // are queued with BeginInvoke. They run after this handler returns instead of
                    // re-entering it.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
				(Action)(() =>
				{
                    SendMsg(10001, 1, $"проверка не запустилась");
                }));

                    RequestStopAllThread();

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
				(Action)(() =>
				{
                    onStart(null, null);
                    bStep = -1;
                    lstw.SelectedIndex = -1;
                }));

                }
            }
            else
            {
                // останавливаем мониторинг и проверку
                Digital_OUT_K1(false);
                // On stop, the measurement ends with 060/902, and StopOut2 is skipped when onStart
                // called itself with this as sender. The thread is stopped, outputs and input
                // reporting are switched off, and the displayed values go back to double.MinValue.
                SendMsg(060, 902);
                bMsecGo = false;

                lstw.SelectedIndex = -1;
                if (!Object.Equals(sender, this))
                    StopOut2(1, 15);
                bStep = -1;
                iCountD1 = iStep2 = 0;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                
                Digital_IN_AutoSendDataToComputer(false);
                StopOut1();
                inD1.IsChecked = inD2.IsChecked = false;
                Fout2 = Uizm = Fout = Double.MinValue;
                UpdateListView();
                Digital_OUT_K1(false);

            }
        }
        /// <summary>
        /// состав параметров см Klaster_Num_...
        /// </summary>
        /// <param name="Data_"></param>
        public override void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            // The base class stores the data first. Start is enabled only if Fкч is above
            // double.MinValue / 2, so an Fкч still at double.MinValue disables it. Row updates
            // need lstw with a UPKC_PRM_Param_Check_37_R data context.
            base.SetParam(Data_);
            if (lstw == null)
                return;
            // проверяю, что значение Кч определено
            btnStartStop.IsEnabled = Fкч >= double.MinValue / 2;

            UPKC_PRM_Param_Check_37_R lR = (UPKC_PRM_Param_Check_37_R)(lstw.DataContext);
            if (lR != null)
            {
                // Rows are rebuilt from both frequency arrays, the post type and the command
                // count. Each row's third column is then read from slot 2 + (bNum − 1) × 2, so
                // bNum 3 reads slot 6.
                lR.AddElements(CommandFreq, CommandFreq2, TypePost,CountCommands);

                var vq = from lLPP in lR where lLPP != null select lLPP;
                foreach (var lLPP in vq)
                {
                    // 2 столбец
                    lLPP.Col_3 = GetParam((uint)(2 + (lLPP.bNum - 1) * 2));
                }
            }
            double _d;
            // dTime comes from Param70 when it parses and falls back to 0.019 otherwise. GetParam
            // writes dTime back to Param70, so the value round-trips.
            if (Param70 != null && proc.DoubleTryParse(Param70, out _d))
            {
                dTime = _d;
            }
            else
                dTime = 0.019;
        }
        /// <summary>
        /// Reads each row's result text from the slot that SetStr writes when bNum equals index +
        /// 1, then refreshes the text boxes of realized rows.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                UPKC_PRM_Param_Check_37_R lMain = (UPKC_PRM_Param_Check_37_R)(lstw.DataContext);
                if (lMain != null)
                {
                    var vq = from lLPP in lMain where lLPP != null select lLPP;
                    foreach (var lLPP in vq)
                    {
                        // 2 столбец
                        lLPP.Col_3 = GetParam(2 + ((uint)lLPP.bNum - 1) * 2);
                    }
                }
                UpdateListView();
            }
        }
        /// <summary>
        /// Only ticked rows get "не изм.". SetStr uses the list position i, which matches the row's
        /// bNum slot when bNum is i + 1.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null)
                return;
            UPKC_PRM_Param_Check_37_R lMain = (UPKC_PRM_Param_Check_37_R)(lstw.DataContext);
            if (lMain == null)
                return;
            for (int i = 0; i < lMain.Count; i++)
            {
                ListParamProverka_Check_37 lLPP = (ListParamProverka_Check_37)lMain[i];
                if (lLPP != null)
                    if (lLPP.cbC)
                        SetStr(i, "не изм.");
            }
            UpdateLV();
        }
        /// <summary>
        /// Without twoindex, row index writes slot 2 + index × 2, so index 0 writes slot 2 and
        /// index 3 writes slot 8. Twoindex 0 or 1 uses a three-slot layout, 1 + index × 3 or 2 +
        /// index × 3, so index 2 writes slot 7 or 8. Any other twoindex writes nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
                SetParam((uint)(2 + index * 2), str);
            else
                switch (twoindex)
                {
                    case 0:SetParam((uint)(1 + index * 3), str);
                        break;
                    case 1: SetParam((uint)(2 + index * 3), str);
                        break;
                    default:
                        break;
                }
        }
        /// <summary>
        /// формирование результата
        /// </summary>
        /// <returns></returns>
        public override UPKC_PRM_Param_and_Result GetParam()
        {
            // Both row columns are copied back into slots 1 + (bNum − 1) × 2 and 2 + (bNum − 1) ×
            // 2, so bNum 1 fills slots 1 and 2. dTime goes into Param70 before the base builds the
            // result.
            if (lstw != null)
            {
                UPKC_PRM_Param_Check_37_R lR = (UPKC_PRM_Param_Check_37_R)(lstw.DataContext);
                if (lR != null)
                {
                    var vq = from lLPP in lR where lLPP != null select lLPP;
                    foreach (var lLPP in vq)
                    {
                        // 1 столбец
                        SetParam((uint)(1 + (lLPP.bNum - 1) * 2), lLPP.Col_2);
                        // 2 столбец
                        SetParam((uint)(2 + (lLPP.bNum - 1) * 2), lLPP.Col_3);
                    }
                }
            }
            Param70 = dTime.ToString();
            return base.GetParam();
        }
    }
}
