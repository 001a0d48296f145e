/*
 * Runs a stepped frequency-response sweep for the AFC window and keeps its OxyPlot graph and
 * measurement tables in step with it. ReceiveMsg drives the sweep. A PO message moves the current
 * frequency dFtek and passes it to Out_U_F1_Out1. A generator status message asks the selected
 * device to check for changes and arms boAFCReadyRead_Ampl. An ADC RMS message turns the reading
 * into a voltage, may correct it for cable and switch the input range, converts it to the chosen
 * unit, plots it and requests the next PO step. The shared flags boFirst, boAFCReadyRead_Ampl,
 * boStart_Stop and boStopAFC decide whether a reading is discarded, plotted or ignored. The other
 * members manage the numbered series and tables, the Y-axis title and H1 marker, and a worker
 * thread that fills an array with a synthetic two-tone signal.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using common_proc.Controls;
using DrvRetHF64;
using proc_func_const;
using OxyPlot;
using Microsoft.Win32;
using System.IO;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для AFC.xaml
    /// </summary>
    public partial class AFC : DrvRetHF64.WindowPribor
    {
        /// <summary>
        /// Static inputs of DoCalcSin, which copies _dF1 and _dF2 as the frequencies of its two
        /// sine terms and _dA2 as the amplitude of the second term.
        /// </summary>
        public static double _dF1 { get; set; }

        //двойная
        public static double _dA2 { get; set; }

        //двойная
        public static double _dF2 { get; set; }

        public static double _dFc { get; set; }

        /// <summary>
        /// Умножить на 1000 и частота в Герцах
        /// </summary>
        public static double sample_rate { get; set; }

        /// <summary>
        /// Dispatches on the sender: PO (frequency step), GEN1 or GEN2 (generator status), ADC1 or
        /// ADC2 (RMS reading). It calls itself to chain the stages, so one incoming reading can
        /// lead to range changes, a plotted point and the next frequency step before it returns.
        /// </summary>
        public override void ReceiveMsg(Int64 message, Int64 command = 0, Object oParam1 = null, Object oParam2 = null, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // Base handling runs first, so it still happens when the early return below skips all
            // sweep logic.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

                // потоковое окошко??? проверка лишняя по идее,  путь к оборудованию, выключилась
            if (proc.iTypeStartProg != 2)
                return;

            // An sCout command from the device form runs CheckPredel before, and independently of,
            // the switch below.
            if (message == (int)wp.RecipientMessage.MESSAGE_FROM_FORMPRIBOR && command == (int)wp.ComWP.sCout)
            {

                CheckPredel();
            }

            // TypeCode of each optional parameter, Empty for null, so the branches can check the
            // boxed type before unboxing; a value of another type is ignored and the defaults
            // stay.
            TypeCode tCode = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tCode2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode tCode3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (message)
            {
                    //шаг по частоте
                case (int)wp.RecipientMessage.MESSAGE_FROM_PO:
                    if (command == (int)wp.ComWP.cDO_PO)
                    {
                        // Invoke runs the step synchronously on the UI thread, so the return
                        // inside only leaves this lambda, and dFtek is already updated when Invoke
                        // comes back.
                        Dispatcher.Invoke((Action)(() =>
                        {
                            // шаг частоты, 0 - повтор текущей точки
                            double dStep = dF_;
                            // A Double in oParam1 overrides the default step dF_; 0.0 repeats the
                            // current frequency, while a call without a parameter advances, e.g.
                            // dFtek 1000 with dF_ 100 becomes 1100.
                            if (tCode == TypeCode.Double)
                                dStep = (Double)oParam1;

                            boAFCReadySend_Gen = false;
                            dFtek += dStep;
                            // Past the end frequency dF2_ the sweep ends without driving the
                            // generator: AutoShot runs, boStopAFC makes later RMS readings bypass
                            // all processing, and with cbGraph_Scan set AutoShot runs a second
                            // time.
                            if (dFtek > dF2_)
                            {
                                AutoShot(null, null);
                                boStopAFC = true;
                                if (cbGraph_Scan)
                                    AutoShot(null, null);
                                return;
                            }

                            // The send counter is incremented and the start time and repeat count
                            // are reset for every new point before the frequency and dUo are
                            // passed on.
                            ui32_GenSend++;
                            startTime_ = DateTime.Now;
                            RepeatPoint = 0;
                            Out_U_F1_Out1(dFtek, dUo, 0);
                        }));
                    }
                    break;
                    //from gen
                case (int)wp.RecipientMessage.MESSAGE_FROM_GEN1:
                case (int)wp.RecipientMessage.MESSAGE_FROM_GEN2:

                    //in evt cmd value
                    if (!boStart_Stop && !boFirstPoint)
                    {
                        // Generator status counts only while the window is visible and neither
                        // boStart_Stop nor boFirstPoint is set; otherwise the message is dropped.
                        if (command == (int)wp.ComWP.cGETSTATUS1 && IsVisible)
                        {
                            // The check-change request goes to K2 for iCheckPribor 0 to 3 and to
                            // HDW for 4 or any other value.
                            switch (iCheckPribor)
                            {
                                //ADC2
                                case 0:
                                case 1:
                                case 2:
                                case 3:
                                    SendMsg(MsgToAddr.K2, (int)ComToFormPrMessage.CMD_FORM_GENERATOR_CHECK_CHANGE);
                                    break;
                                case 4:
                                    //adc1
                                    SendMsg(MsgToAddr.HDW, (int)ComToFormPrMessage.CMD_FORM_GENERATOR_CHECK_CHANGE);
                                    break;
                                default:
                                    SendMsg(MsgToAddr.HDW, (int)ComToFormPrMessage.CMD_FORM_GENERATOR_CHECK_CHANGE);
                                    break;
                            }
                            // Arming boAFCReadyRead_Ampl makes the next RMS reading the
                            // measurement for this point; readings that arrive while it is false
                            // only update dAtek.
                            ui32_MultSendGet++;
                            boAFCReadyRead_Ampl = true;
                        }//end cmd
                    }//end !boStart_Stop

                    break;
                    //from adc2
                case (int)wp.RecipientMessage.MESSAGE_FROM_ADC2:
                case (int)wp.RecipientMessage.MESSAGE_FROM_ADC1:

                    switch (command)
                    {
                        case (int)wp.ComWP.cReadRMS:
                            {
                                // RMS readings are ignored while the window is hidden, while
                                // boStart_Stop is set, or after the sweep has stopped.
                                if (IsVisible && !boStart_Stop && !boStopAFC)
                                {
                                    // This value is kept when oParam1 is null or is neither UInt64
                                    // nor Double.
                                    double _dU__ = -101234;
                                    if (oParam1 != null)
                                    {
                                        if (tCode == TypeCode.UInt64)
                                        {
                                            UInt64 tret2 = (UInt64)oParam1;
                                            // A raw UInt64 is divided by the divisor of the ADC
                                            // that sent it and square-rooted; e.g. raw equal to
                                            // four times the divisor gives 2.
                                            _dU__ = Math.Sqrt(((double)(tret2) / (message == (int)wp.RecipientMessage.MESSAGE_FROM_ADC1 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2)));
                                        }

                                        if (tCode == TypeCode.Double)
                                        {
                                            _dU__ = (Double)oParam1;
                                        }
                                    }
                                    // dAtek is written on the UI thread for every accepted
                                    // reading, whether or not it ends up plotted.
                                    Dispatcher.Invoke((Action)(() =>
                                    {
                                        dAtek = _dU__;
                                    }));

                                    if (boAFCReadyRead_Ampl)
                                    {
                                        // The frequency is taken once here, so the point is
                                        // plotted against the frequency in effect when the reading
                                        // was accepted.
                                        double _dF_ = dFtek;

                                        // Clearing the flag first stops a second reading that
                                        // arrives before the next generator status from counting
                                        // as a measurement.
                                        boAFCReadyRead_Ampl = false;
                                        ui32_MultGet++;

                                        if (ui32_MultGet >= 1)
                                        {
                                            // With boFirst set the reading is discarded.
                                            // ReceiveMsg is called as a PO message with command 24
                                            // and step 0.0, boFirst is cleared, and the handler
                                            // returns before any correction or plotting.
                                            if (boFirst)
                                            {
                                                boAFCReadySend_Gen = true;
                                                ReceiveMsg((int)wp.RecipientMessage.MESSAGE_FROM_PO, 24, 0.0);
                                                boFirst = false;
                                                return;
                                            }


                                            //Postselection rc correction
                                            if (iCheckPribor == 4 && message == (int)wp.RecipientMessage.MESSAGE_FROM_ADC1)
                                            {
                                                // Cable correction applies only when device 4
                                                // reported through ADC1, one of the three cycle
                                                // routes and a balanced or unbalanced voltage input
                                                // are chosen, iCk is not CK_INT, and generator 1 is
                                                // on in GEN_GET mode.
                                                if (iRout == (int)CmdRout.WholeCycle || iRout == (int)CmdRout.FormerCycle || iRout == (int)CmdRout.LatterCycle)
                                                {
                                                    if (iRin == (int)CmdRin.U_Balanced || iRin == (int)CmdRin.U_Unbalanced)
                                                    {
                                                        RetomHF64_Parameters prm = (drv as CDrvRetom)._RetomHF64_Parameters_;
                                                        if (iCk != (int)Cmd_CK.CK_INT)
                                                        {

                                                            if (prm != null && prm.Gen1.ParamGen.bRegim == (int)Pribor_Gen_Regim.GEN_GET && prm.Gen1.ParamGen.bOn.Value)
                                                            {
                                                                // The corrected voltage replaces _dU__, so both the
                                                                // range check and the plotted value use it; the
                                                                // route is passed as iRout + 1.
                                                                _dU__ = proc.Correct_C_Cable(_dF_, _dU__, iCk, iRout + 1, iRin, 63);

                                                            }// if (prm!=null)
                                                        }
                                                    }// if (iRout
                                                }
                                            }
                                            // если автопредел не включен не заходим
                                            if (iPredelU == (int)Pribor_ADC2_Predel.AUTO)
                                            {
                                                //предел по умолчанию, если вдруг выходим по = 20 
                                                Byte bPredel = (int)Pribor_ADC1_Predel.HI;
                                                // HI range and the device command are defaults that
                                                // stay in effect for an iCheckPribor outside 0 to 4.
                                                Int64 command2 = (int)ComSendReadPredel.CMD_SEND_READ_PREDEL_PRIBOR;

                                                // The driver's current parameter set supplies the
                                                // range already in use as the starting value for the
                                                // automatic check.
                                                RetomHF64_Parameters prm = (drv as CDrvRetom)._RetomHF64_Parameters_;

                                                switch (iCheckPribor)
                                                {
                                                    case 0:
                                                    case 1:
                                                    case 2:
                                                    case 3:
                                                        {


                                                            //предел по умолчанию, если вдруг выходим по = 80
                                                            command2 = (int)ComSendReadPredel.CMD_SEND_READ_PREDEL_ADC;
                                                            // Devices 0 to 3 start from the current ADC2 range
                                                            // and use the ADC read command; a null range keeps
                                                            // the HI default.
                                                            if (prm != null)
                                                            {
                                                                if (prm.ADC2.ParamADC.bPredel != null)
                                                                    bPredel = (Byte)prm.ADC2.ParamADC.bPredel;
                                                            }
                                                        }
                                                        break;

                                                    case 4:
                                                        {
                                                            //предел по умолчанию, если вдруг выходим по = 20 
                                                            command2 = (int)ComSendReadPredel.CMD_SEND_READ_PREDEL_PRIBOR;
                                                            // Device 4 starts from the current ADC1 range
                                                            // instead.
                                                            if (prm != null)
                                                            {
                                                                if (prm.ADC1.ParamADC.bPredel != null)
                                                                    bPredel = (Byte)prm.ADC1.ParamADC.bPredel;
                                                            }

                                                        }
                                                        break;

                                                }

                                                // When CalcPredelAuto returns true, the reading
                                                // counts as a range change: bPredel, passed by
                                                // reference, holds the range sent to the device, and
                                                // the point is not plotted.
                                                if (CorrectParam.CalcPredelAuto(command2, _dU__, ref bPredel, iCheckPribor, drv))
                                                {


                                                    Dispatcher.Invoke((Action)(() =>
                                                    {

                                                        // The log text says HI only for the HI value and LO
                                                        // for any other.
                                                        SendMsg((int)wp.RecipientMessage.MESSAGE_SEND_PN_ERROR_EVT, (int)wp.Evt.Information,
                                                            string.Format("Смена предела на {0}", bPredel == (int)Pribor_ADC1_Predel.HI ? "HI" : "LO"
                                                            ));

                                                    }));

                                                    // The new range goes to the device that status
                                                    // requests go to, followed by a read request sized
                                                    // by GetCountBlock. proc.ThreadSleep is then called
                                                    // with 1000 before the point is requested again.
                                                    switch (iCheckPribor)
                                                    {
                                                        case 0:
                                                        case 1:
                                                        case 2:
                                                        case 3:
                                                            {
                                                                //ADC2
                                                                SendMsg(MsgToAddr.K2, (int)wp.ComWP.cSET_PRIBOR_ADC_PREDEL, iCheckPribor, bPredel, Pribor_ADC2_AC_DC.AC);



                                                                //считаем сколько блоков
                                                                UInt32 ui32_Block = GetCountBlock();

                                                                SendMsg(MsgToAddr.K2, (int)wp.ComWP.cREAD_ADC, ui32_Block);


                                                                //подождем обнулится
                                                                proc.ThreadSleep(1 * 1000, 50, false);
                                                            }
                                                            break;

                                                        case 4:
                                                            {
                                                                SendMsg(MsgToAddr.HDW, (int)wp.ComWP.cSET_ADC_PREDEL, bPredel);
                                                                //считаем сколько блоков
                                                                UInt32 ui32_Block = GetCountBlock();

                                                                SendMsg(MsgToAddr.HDW, (int)wp.ComWP.cREAD_ADC, ui32_Block);
                                                                //подождем обнулится
                                                                proc.ThreadSleep(1 * 1000, 50, false);
                                                            }
                                                            break;

                                                    }

                                                    //еще сходим на новую точку, принудительно(после действий сбрасываем предпоследую точку обязательно)  
                                                    boFirst = true;
                                                    //заново  генерируем и читаем 
                                                    ReceiveMsg((int)wp.RecipientMessage.MESSAGE_FROM_GEN1, (int)wp.ComWP.cGETSTATUS1);

                                                    // Plotting is skipped. With boFirst set and a GEN1
                                                    // status re-entered above, the point is requested
                                                    // again and its first reading is discarded.
                                                    return;
                                                }  
                                            }

                                            // Readings below the start frequency minus half a step
                                            // are not plotted; e.g. dF1_ 1000 with dF_ 100 accepts
                                            // 950 and above.
                                            if (_dF_ >= (dF1_) - (dF_ / 2))
                                            {
                                                Dispatcher.Invoke((Action)(() =>
                                                {

                                                    // iType stores the display unit with each table row,
                                                    // using the codes listed beside the TO_DB case; the
                                                    // volt view stores 0 or 6 depending on cbGraph_dB_V.
                                                    byte iType = 0;
                                                    switch (iTypeViewStep)
                                                    {
                                                        case (int)TypeViewAFC.TO_MILLI_VOLTS:
                                                            iType = (byte)(cbGraph_dB_V == true ? 0 : 6);
                                                            AddPointToGraphAFC(bNumberActiveGraph, _dF_, _dU__);

                                                            break;
                                                        case (int)TypeViewAFC.TO_DBM:
                                                            iType = 4;
                                                            // dBm is U² × 1000 / 75, in milliwatts for 75 Ω;
                                                            // e.g. 1 V gives 10·log10(13.33) ≈ 11.2. Results at
                                                            // or below -100 are set to -100, which matches the
                                                            // -100 absolute minimum SetTitleY gives the dB axes.
                                                            double _dddd = 10 * (Math.Log10((proc.CheckZero((_dU__ * _dU__), 0.000000000001) * 1000 / 75)));
                                                            if (_dddd <= -100)
                                                            {
                                                                _dddd = -100;
                                                            }
                                                            AddPointToGraphAFC(bNumberActiveGraph, _dF_, _dddd);
                                                            break;

                                                        case (int)TypeViewAFC.TO_DBN:
                                                            iType = 3;
                                                            // 0.7745966692414834 V maps to 0, and 7.746 V maps
                                                            // to 20. The same -100 floor applies.
                                                            double _dddd2 = 20 * Math.Log10((proc.CheckZero((_dU__), 0.000000000001) / 0.7745966692414834));
                                                            if (_dddd2 <= -100)
                                                            {
                                                                _dddd2 = -100;
                                                            }
                                                            AddPointToGraphAFC(bNumberActiveGraph, _dF_, _dddd2);
                                                            break;

                                                        // The dB view only sets the type code; this switch
                                                        // adds no series point for it.
                                                        case (int)TypeViewAFC.TO_DB:
                                                            iType = 6;//0:В, 1:дБм, 2:дБм(1мВт=1мВ), 3:дБмВ(1мВ=1мкВ), 4:дБмкВ(1мкВ=1В), 5:дБмВ(1В=1мВ), 6:дБ
                                                            break;

                                                        default:
                                                            iType = (byte)(cbGraph_dB_V == true ? 0 : 6);
                                                            AddPointToGraphAFC(bNumberActiveGraph, _dF_, _dU__);
                                                            break;

                                                    }//switch


                                                    // Table numbers are 1-based, so 0 is raised to 1
                                                    // before InsertPointToGraph indexes Tables[number -
                                                    // 1].
                                                    if (bNumberActiveGraph < 1)
                                                        bNumberActiveGraph = 1;

                                                    // With boMKB set, the stored amplitude is divided by
                                                    // kMKB_75 or kMKB_600 according to rbмкВ_75. Half a
                                                    // step is the matching tolerance, so measuring the
                                                    // same frequency again replaces its row.
                                                    InsertPointToGraph(bNumberActiveGraph, dFtek,
                                                        boMKB ? _dU__ / (rbмкВ_75.IsChecked.Value ? Constants.kMKB_75 : Constants.kMKB_600) : _dU__,
                                                        iType, dR1, dUo, dR2,
                                                        dF_ / 2);

                                                    string str_1 = string.Format("на график {0}-{1}", _dF_, _dU__);
                                                    SendMsg((int)wp.RecipientMessage.MESSAGE_SEND_PN_ERROR_EVT, (int)wp.Evt.Information, str_1);
                                                }));

                                                Dispatcher.Invoke((Action)(() =>
                                                {
                                                    startTime_GetRMS_Tek = DateTime.Now;
                                                    // NaN limits return both axes to automatic range;
                                                    // the Count check guards the fixed indices 0 (Y) and
                                                    // 1 (X).
                                                    if (mm.ModelAFC_New.Axes != null && mm.ModelAFC_New.Axes.Count > 1)
                                                    {
                                                        //авто-масштаб по Y
                                                        mm.ModelAFC_New.Axes[0].Maximum = double.NaN;
                                                        mm.ModelAFC_New.Axes[0].Minimum = double.NaN;
                                                        //авто-масштаб по X
                                                        mm.ModelAFC_New.Axes[1].Maximum = double.NaN;
                                                        mm.ModelAFC_New.Axes[1].Minimum = double.NaN;
                                                    }

                                                    //сбрс масштаба, если не галочек не стоит
                                                    if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                                    {

                                                        // With no limit boxes checked, the whole view is
                                                        // reset; otherwise only the checked limits are
                                                        // pinned and the rest stay automatic.
                                                        oxypGraphAFC.ResetAllAxes();
                                                    }
                                                    else
                                                    {
                                                        if (mm.ModelAFC_New.Axes != null && mm.ModelAFC_New.Axes.Count > 1)
                                                        {
                                                            if (cbYmax) mm.ModelAFC_New.Axes[0].Maximum = dYmax;
                                                            if (cbYmin) mm.ModelAFC_New.Axes[0].Minimum = dYmin;

                                                            if (cbXmax) mm.ModelAFC_New.Axes[1].Maximum = dXmax;
                                                            if (cbXmin) mm.ModelAFC_New.Axes[1].Minimum = dXmin;
                                                        }
                                                    }
                                                    oxypGraphAFC.RefreshPlot(true);
                                                }));

                                                // точка нарисована, сделаем следующую            


                                            }
                                            // boFirst is always false here, because the set case
                                            // returned above, so the toggle sets it and the first
                                            // armed reading at the next frequency is discarded.
                                            boFirst = !boFirst;


                                        }// if (ui32_MultGet >= 1)
                                        else
                                        {
                                            //еще не грузили точку, теперь грузанем
                                            boAFCReadySend_Gen = true;
                                            // запускаем задачу

                                            ReceiveMsg((int)wp.RecipientMessage.MESSAGE_FROM_PO, (int)wp.ComWP.cDO_PO, 0.0);

                                            //окончание расчетов этой точки
                                            return;
                                        }

                                        // Hands over to the next step: a PO message without a step
                                        // parameter advances dFtek by dF_.
                                        boAFCReadySend_Gen = true;
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            // запускаем задачу
                                            ReceiveMsg((int)wp.RecipientMessage.MESSAGE_FROM_PO, (int)wp.ComWP.cDO_PO);
                                        }));
                                    }

                                }//	if(IsVisible)


                            }

                            break;

                    }//switch command




                    break;

            }

        }

        /// <summary>
        /// Параметры построения графика  
        /// </summary>
        /// <param name="iNumGraph">1..inGraph</param>
        /// <param name="F"></param>
        /// <param name="A"></param>
        /// <returns></returns>
        public int InsertPointToGraph(int iNumGraph, Double F, Double A, Byte iType, Double r1, Double Ugen, Double r2, double deltaF = 10)
        {
            // Keeps each table's Measures ordered by F. The first row within deltaF of F is
            // replaced in place; otherwise the new row goes before the first larger F, or at the
            // end. E.g. with rows 100, 200 and 300 and deltaF 10: 205 replaces 200, 250 goes
            // before 300, and 400 is appended. A 1-based iNumGraph with no table changes nothing,
            // and the result is always 0.
            if (MainTc != null && MainTc.Tables != null && MainTc.Tables.Count > (iNumGraph - 1))
            {
                var Ptr = MainTc.Tables[(iNumGraph - 1)].Measures;

                if (Ptr.Count == 0)
                {
                    Ptr.Add(new MeasurementАЧХ(F, A, iType, r1, Ugen, r2, 1, 1));
                }
                else
                {
                    bool added = false;
                    for (int i = 0; i < Ptr.Count; i++)
                    {
                        var item = Ptr[i];
                        // For each row the tolerance test comes before the ordering test, so a
                        // value just below an existing row, e.g. 195 against 200, still replaces
                        // it.
                        if (Math.Abs(item.F - F) < deltaF)
                        {
                            // RemoveAt followed by Insert at the same index swaps the row but
                            // keeps its position.
                            Ptr.RemoveAt(i);
                            Ptr.Insert(i, new MeasurementАЧХ(F, A, iType, r1, Ugen, r2, 1, 1));
                            added = true;
                            break;
                        }
                        else
                        if (F < item.F)
                        {
                            Ptr.Insert(i, new MeasurementАЧХ(F, A, iType, r1, Ugen, r2, 1, 1));
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                        Ptr.Add(new MeasurementАЧХ(F, A, iType, r1, Ugen, r2, 1, 1));
                }
            }
            return 0;
        }



        /// <summary>
        /// Добавляет точку (Оп число X, Оп число Y) в первый график
        /// </summary>
        /// <param name="X">Записывается в ОсьX</param>
        /// <param name="Y">Записывается в ОсьY</param>
        /// <returns></returns>
        public int AddPointToGraphAFC(double X, double Y)
        {
            // Appends only to the COMMON series; returns -1 without adding when AssertGraphAFC
            // rejects that index.
            if (AssertGraphAFC((int)Graphes_AFC.COMMON))
            {
                ((LineSeries)mm.ModelAFC_New.Series[(int)Graphes_AFC.COMMON]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Добавляет очередную точку в первый график АЧХ, с автоувеличением аргумента X. 
        /// </summary>
        /// <param name="Y"></param>
        /// <returns></returns>
        public int AddNextPointToGraphAFC(double Y)
        {
            if (AssertGraphAFC((int)Graphes_AFC.COMMON))
            {
                // X is the current point count, so successive calls plot at 0, 1, 2 and so on.
                double X = ((LineSeries)mm.ModelAFC_New.Series[(int)Graphes_AFC.COMMON]).Points.Count;
                ((LineSeries)mm.ModelAFC_New.Series[(int)Graphes_AFC.COMMON]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Чистит точки АЧХ  в графике № iNumGraph
        /// </summary>
        /// <returns></returns>
        public int ClearPointsGraphAFC(int iNumGraph)
        {
            // Numbers are 1-based: the table Measures and the series at index number - 1 are both
            // cleared. 0 or less clears nothing and returns -1, and a missing series returns -1
            // even if its table was cleared.
            if (iNumGraph > 0 && MainTc != null && MainTc.Tables != null && MainTc.Tables.Count > (iNumGraph - 1))
            {
                var t = MainTc.Tables[(iNumGraph - 1)];
                if (t != null)
                {
                    var Ptr = t.Measures;
                    if (Ptr != null)
                        Ptr.Clear();
                }

            }

            if (AssertGraphAFC(iNumGraph - 1))
            {
                ((LineSeries)mm.ModelAFC_New.Series[iNumGraph - 1]).Points.Clear();
                return 0;
            }
            return -1;
        }

        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;
            // A binding in use cannot be changed in WPF, so a new Binding copies path, converter,
            // element name, mode, trigger and fallback and takes the new ConverterParameter; other
            // settings of the old binding are not copied. A text box without a Text binding is
            // left as is.
            Binding binding = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (null == binding) return;
            Binding binding1 = new Binding()
            {
                Path = binding.Path,
                Converter = binding.Converter,
                ConverterParameter = convParam,
                ElementName = binding.ElementName,
                Mode = binding.Mode,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                FallbackValue = binding.FallbackValue,
            };

            BindingOperations.SetBinding(tb, TextBox.TextProperty, binding1);
        }
        /// <summary>
        /// Обработчик на смену представления графика, В или дБм или дБн или дБ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onTypeView(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            // Only a change in cbTypeView records the new view; during a measurement it is only
            // stored and the rest is skipped.
            if (cb != null && cb == cbTypeView)
            {
                int selI = cb.SelectedIndex;
                iTypeView = (uint)selI;
                iTypeViewNextStep = iTypeView;
            }

            if (boStart_Stop)
                return;

            // Outside a measurement the view applies at once, and iTypeViewStep and
            // iTypeViewNextStep both take the new value.
            iTypeViewNextStep = iTypeViewStep = iTypeView;

            // boLoad stays set while the conversion runs and is cleared at the end.
            boLoad = true;
            byte itype = 0;
            // Same unit-code mapping as in ReceiveMsg.
            switch (iTypeViewStep)
            {
                case (int)TypeViewAFC.TO_MILLI_VOLTS:
                    itype = (byte)(cbGraph_dB_V == true ? 0 : 6);
                    break;
                case (int)TypeViewAFC.TO_DBM:
                    itype = 4;
                    break;

                case (int)TypeViewAFC.TO_DBN:
                    itype = 3;
                    break;

                case (int)TypeViewAFC.TO_DB:
                    itype = 6;//0:В, 1:дБм, 2:дБм(1мВт=1мВ), 3:дБмВ(1мВ=1мкВ), 4:дБмкВ(1мкВ=1В), 5:дБмВ(1В=1мВ), 6:дБ
                    break;

                default:
                    itype = (byte)(cbGraph_dB_V == true ? 0 : 6);
                    break;
                }
            // Every stored row in all tables gets the new unit code; the stored amplitudes are not
            // recomputed here.
            foreach (var item in MainTc.Tables.SelectMany(t1 => t1.Measures))
                item.bType = itype;
            // The dB/V handler matching the current checkbox state runs, then the H1 format is
            // rebuilt and automatic scaling is applied.
            if (cbGraph_dB_V)
                cb_dB_V_Checked(sender, null);
            else
                cb_dB_V_Unchecked(sender, null);
            SetBindConvH1();

            ___AutoMashtab__Click(null, null);
            boLoad = false;
        }

        private void SetBindConvH1()
        {
            if (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Axes.Count > 0)
            {
                // The H1 text box format follows the Y axis title, e.g. "0.00 дБм" in the dBm
                // view.
                string convParam = string.Format("0.00 {0}", mm.ModelAFC_New.Axes[(int)ViewModelAFC_New.Graphics_Axis.Y].Title);
                if (tbH1 != null)
                    SetBindConvTB(tbH1, convParam);
            }
        }

        /// <summary>
        /// Обработчик на В изменения ДЕЛЬТА F, возвращает ГЕРЦЫ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private double onChangeF(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBoxDigital oNumFreq = (TextBoxDigital)sender;
            Double dF_0 = Constants.MIN_FREQ_GEN_1;
            try
            {
                if (oNumFreq != null)
                {
                    // A comma is accepted as the decimal separator by replacing it with the
                    // invariant one before parsing; proc.ConvertFrom then gives a multiplier taken
                    // from the same text.
                    string st = oNumFreq.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dF_0 = Double.Parse(proc.LeaveOnlyNumbers(st, false), CultureInfo.InvariantCulture);
                    dF_0 = dF_0 * proc.ConvertFrom(st);
                }
            }
            catch (OverflowException) { }
            catch (FormatException) { }
            // Null sender, unparsable or overflowing input returns MIN_FREQ_GEN_1; other
            // exceptions are not caught.
            return dF_0;
        }
        public bool cbH1
        {
            get { return _cbH1; }
            set
            {
                _cbH1 = value;
                UpdateDataFrameworkElement(cb_H1);
            }
        }
        public double dH1
        {
            get { return _dH1; }
            set
            {
                // boChange_dH1 is false only while onLostFocusH1 runs and true afterwards,
                // whatever its value was before.
                _dH1 = value;
                UpdateDataFrameworkElement(tbH1);
                boChange_dH1 = false;
                onLostFocusH1(null, null);
                boChange_dH1 = true;
            }
        }
        public string dHoriz
        {
            get
            {
                return _dHoriz;
            }

            set
            {
                _dHoriz = value;
                UpdateDataFrameworkElement(tbdeltaH);
            }
        }

        public string dVert
        {
            get
            {
                return _dVert;
            }

            set
            {
                _dVert = value;
                UpdateDataFrameworkElement(tbdeltaV);
            }
        }
        public bool boMKB
        {
            get
            {
                return _boMKB;
            }

            set
            {
                _boMKB = value;
                UpdateDataFrameworkElement(cbMKB);
                // Only boMKB raises NotifyPropertyChanged; the other setters here only refresh
                // their control through UpdateDataFrameworkElement.
                NotifyPropertyChanged("boMKB");
            }
        }
        /// <summary>
        /// В изменения числа В
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onChangeH1(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBoxDigital oH1 = sender as TextBoxDigital;
            // While the box has focus, typing does not move the line and the update waits for
            // focus loss; text changed in code applies at once.
            if (oH1 != null && oH1.IsFocused)
                return;
            onLostFocusH1(sender, e);
        }
        private void onLostFocusH1(object sender, RoutedEventArgs e)
        {
            // The H1 line is the annotation at the index of Graphics_Axis.Y. Its label repeats the
            // value in the Y axis unit format, e.g. "H1 -20.00 дБм", before the annotation and
            // line handlers run and the plot is redrawn.
            if (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 0)
            {
                ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[(int)ViewModelAFC_New.Graphics_Axis.Y]).Y = dH1;
                mm.ModelAFC_New.Annotations[(int)ViewModelAFC_New.Graphics_Axis.Y].Text = 
                    string.Format("H1 {0}",
                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[(int)ViewModelAFC_New.Graphics_Axis.Y]).Y.ToString(
                    string.Format("0.00 {0}", mm.ModelAFC_New.Axes[(int)ViewModelAFC_New.Graphics_Axis.Y].Title)));
                OnAnnotation(null, null);
                OnMoveLine(null, null);
                oxypGraphAFC.RefreshPlot(false);
            }
        }



        /// <summary>
        /// Назвывает вертикальную ось.
        /// В, дБм, дБн, дБ
        /// </summary>
        /// <param name="u"></param>
        private void SetTitleY(uint u)
        {
            // The title and lowest allowed Y value follow iTypeViewStep: volts start at 0, the
            // three dB views at -100, and an unknown view keeps "В" and 0.
            string st = "В";
            double _0 = 0;
            switch (iTypeViewStep)
            {
                case (int)TypeViewAFC.TO_MILLI_VOLTS:
                    st = "В";
                    _0 = 0;
                    break;
                case (int)TypeViewAFC.TO_DBM:
                    st = "дБм";
                    _0 = -100;
                    break;
                case (int)TypeViewAFC.TO_DBN:
                    st = "дБн";
                    _0 = -100;
                    break;
                case (int)TypeViewAFC.TO_DB:
                    st = "дБ";
                    _0 = -100;
                    break;

            }

            if (mm != null && mm.ModelAFC_New.Axes != null && mm.ModelAFC_New.Axes.Count > 1)
            {

                mm.ModelAFC_New.Axes[(int)ViewModelAFC_New.Graphics_Axis.Y].AbsoluteMinimum = _0;
                mm.ModelAFC_New.Axes[(int)ViewModelAFC_New.Graphics_Axis.Y].Title = st ?? string.Empty;
                SetBindConvH1();
            }
            if (oxypGraphAFC != null)
            {

                // Resetting the axes after the title and minimum change makes the new limits take
                // effect in the view.
                oxypGraphAFC.ResetAllAxes();
                oxypGraphAFC.RefreshPlot(false);
            }
        }


        /// <summary>
        /// Назвывает какой график показываем по индексу
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // The number is 1-based and invalid ones return -1. An empty title becomes "текущий",
            // and every other series gets an empty title.
            if (AssertGraphAFC(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "текущий";
                if (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Series != null)
                {
                    for (int i = 0; i < mm.ModelAFC_New.Series.Count; i++)
                    {
                        if (AssertGraphAFC(i))
                            ((LineSeries)mm.ModelAFC_New.Series[i]).Title = iNumGraph - 1 == i ? stTitle : string.Empty;
                    }
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Чистит точки АЧХ  во всех графиках
        /// </summary>
        /// <returns></returns>
        public int ClearPointsAllGraphAFC()
        {
            //очистим список
            if (MainTc != null)
            {
                // Clears every table, then each series through ClearPointsGraphAFC(i + 1), which
                // clears the table at that index again; always returns 0.
                foreach (var t in MainTc.Tables)
                {
                    var Ptr = t.Measures;
                    if (Ptr != null)
                        Ptr.Clear();
                }

            }

            if (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Series != null)
            {
                for (int i = 0; i < mm.ModelAFC_New.Series.Count; i++)
                {
                    ClearPointsGraphAFC(i + 1);
                }
            }
            return 0;
        }

        public int AddPointToGraphAFC(int iNumGraph, double F, double A)
        {
            return 0;
        }

        /// <summary>
        /// Используется для проверяки на нал соответс серии в векторе +1 в графу
        /// </summary>
        /// <param name="iSeries"></param>
        /// <returns></returns>
        public bool AssertGraphAFC(int iSeries)
        {
            // Accepts a 0-based series index only when the model, the series list and that entry
            // exist; callers with 1-based numbers subtract one first.
            return (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Series != null && iSeries >= 0 && mm.ModelAFC_New.Series.Count > iSeries && mm.ModelAFC_New.Series[iSeries] != null) ? true : false; ;
        }

        /// <summary>
        /// Вер. текущую частоту, заполняем массив синусом    
        /// </summary>
        public void DoCalcSin()
        {
            // The counts are adjusted by proc.Make2inX before allocation, so arr2 gets the
            // adjusted countMaxEl_2 length.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);
            //чистим массивы
            double[] arr1 = new double[countBase];
            arr2 = new double[countMaxEl_2];
            double dA = _dA2;
            double dF = _dF1;
            double dF2 = _dF2;
            double dFc = _dFc;
            // 
            Random rnd = new Random();

            // The amplitude of the first sine term is taken from dTpause.
            double dVs = dTpause;

            string st = "Начинаем заполнять массив синусом";
            string stOut = st;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg((int)wp.RecipientMessage.MESSAGE_SEND_PN_ERROR_EVT, (int)wp.Evt.Information, stOut);
            }));

            DateTime startTime = DateTime.Now;
            string st1 = null;
            st = null;
            TimeSpan ts;

            bool boLastretryPause = false;

            for (int i = 0; i < countMaxEl_2; i++)
            {

                // The stop flag is checked before every sample, so CalcSin can end the loop
                // between samples.
                if (boStopCalcSin)
                    break;
                // Noise term: a random sign times a value below 0.1, so each sample is off by less
                // than ±0.1.
                double p1 = (rnd.NextDouble() > 0.5 ? 1 : -1) * (rnd.NextDouble() / 10);

                if (boLastretryPause)
                    proc.ThreadSleep(1, 50, false);

                ts = DateTime.Now - startTime;
                // Sample i lies at i / (sample_rate × 1000) seconds; e.g. sample_rate 48 gives
                // 48000 samples per second, so a 1000 Hz term repeats every 48 samples.
                arr2[i] = dVs * Math.Sin(2 * Math.PI * dF * ((double)i / (sample_rate * 1000))) + dA * Math.Sin(2 * Math.PI * dF2 * ((double)i / (sample_rate * 1000))) + (p1);

                // Progress is logged at one quarter, one half and three quarters of the length,
                // e.g. indices 256, 512 and 768 for 1024 samples, and posted to the UI without
                // waiting.
                if (i == (countMaxEl_2 / 4))
                    st = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                if (i == (countMaxEl_2 / 2))
                    st = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                if (i == (countMaxEl_2 / 4 * 3))
                    st = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);
                if (st != null)
                {
                    st1 = st;
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SendMsg((int)wp.RecipientMessage.MESSAGE_SEND_PN_ERROR_EVT, (int)wp.Evt.Information, st1);
                    }));
                    st = null;
                }
            }

            if (boStopCalcSin)
                st = "Прервали расчёт";
            else
            {
                ts = DateTime.Now - startTime;
                st = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);
            }

            Dispatcher.BeginInvoke((Action)(() =>
            {
                SendMsg((int)wp.RecipientMessage.MESSAGE_SEND_PN_ERROR_EVT, (int)wp.Evt.Information, st);
            }));

            // After a full run CalcSin is called from this worker thread; when CalcSin started the
            // thread, boCalcSin was set, so the toggle turns it off and restores the button text
            // and indicator.
            if (!boStopCalcSin)
                CalcSin();

        }

        /// <summary>
        /// кнопка, продолжать расчёт по синусу?
        /// </summary>
        private void CalcSin()
        {
            // Toggles between starting and stopping, updating the button caption and flashing
            // indicator on the UI thread first.
            boCalcSin = !boCalcSin;
            Dispatcher.Invoke((Action)(() =>
            {
                btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));


            if (boCalcSin)
            {
                ClearPointsGraphAFC(0);
                //загрузка 
                boStopCalcSin = false;
                // Each start clears boStopCalcSin and runs DoCalcSin on a new thread.
                ThreadCalcSin = new Thread(DoCalcSin);
                ThreadCalcSin.Start();
            }
            else
            {
                // Stopping sets the flag and waits at most 100 ms for the thread, which may still
                // be running after that.
                boStopCalcSin = true;
                if (ThreadCalcSin != null) ThreadCalcSin.Join(100);
            }
        }
    }//end class
}//namespace
