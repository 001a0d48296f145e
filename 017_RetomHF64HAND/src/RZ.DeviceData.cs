/*
 * Handles the data arrays the device delivers for each frequency step of the RZ window and drives
 * the measuring loop. GetDataRZ turns a computed array into R, X, Z and phase through Calc_R_Z_Fi.
 * It may change an input range and repeat the same frequency. Otherwise it clamps and stores the
 * values, adds them to the calibration or working table, rescales and redraws the plot, and
 * requests the next step through ReceiveMsg with dF. GetDataRZ_Ampl draws a raw sample array
 * instead and raises boRZReadyRead_Ampl when done. Both share mm.ModelRZ, oxypGraphRZ and the
 * manual axis-limit flags cbXmax, cbXmin, cbYmax and cbYmin.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;

using common_proc;
using common_sp;
using R64_AKA_KEDR_PRM;
using R64_AKA_KEDR_PRD;
using R64_ANKA_AVPA_PRM;
using R64_ANKA_AVPA_PRD;
using R64_ALVEVEL_P3CK;
using R64_UPKC_PRM;
using R64_UPKC_PRD;
using R64_PVZL;
using R64_PVZ_90;
using R64_PVZU_E;

using DrvRetHF64;
using OxyPlot;
using OxyPlot.Wpf;
using proc_func_const;
namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для RZ.xaml
    /// </summary>
    public partial class RZ : WindowPribor
    {
        /// <summary>
        /// обработка сообщений о приходе массива РЗ
        /// </summary>
        private void GetDataRZ(object oParam1)
        {
            double[] pd = (double[])oParam1;
            TimeSpan runTime_2;
            // Elapsed time since startTime_2. It is only reported when bostartTime_2 is set, and
            // is recomputed before each later status message.
            TimeSpan fff = DateTime.Now - startTime_2;
            if (bostartTime_2 == true)
                SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("пришёл массив на F= {0}, за Т = {1} msec", dFtek, fff.TotalMilliseconds));
            // double.MinValue acts as a "not computed" marker. The check further down uses it to
            // tell whether Calc_R_Z_Fi produced a result.
            double dRRR = double.MinValue;
           double  dZZZ = double.MinValue;
            double dFFF = double.MinValue;
            double dXXX = double.MinValue;
            double dIIIF1 = double.MinValue;
            double dIIIF2 = double.MinValue;
            try
            {
                double iFFi = 0;
                double dZZZ_add = double.MinValue;

                // Rk is the default extra Z handed to Calc_R_Z_Fi when no calibration point
                // applies.
                dZZZ_add = Rk;

                // On a working pass (iStep not 0), the calibration table Tables[1] supplies the
                // point at the index equal to the number of working points already stored. For
                // example, with 3 points in Tables[0] and 10 in Tables[1], Measures[3] supplies Z
                // and FI for this step.
                if (iStep != 0&& MainTc.Tables.Count > 1 && MainTc.Tables[1].Measures.Count > MainTc.Tables[0].Measures.Count)
                {
                    double dFtek1 = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].F;
                   dZZZ_add = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].Z;
                    double dXXX_add = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].R;
                   iFFi = MainTc.Tables[1].Measures[MainTc.Tables[0].Measures.Count].FI;
                }

                // The status texts below label dIIIF1 as Uвч and dIIIF2 as U1. They feed the
                // automatic range checks.
                Calc_R_Z_Fi(dFtek, pd, out dRRR, out dXXX, out dZZZ, out dFFF, out dIIIF2, out dIIIF1, iFFi, dZZZ_add);
                bool boNeedRestart = false;
                byte bNewPredel = 1;
                if (drv != null)
                {
                    RetomHF64_Parameters cpar = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                    if (cpar != null)
                    {
                        // CalcPredelAuto updates bNewPredel through ref. A true result means a
                        // different range is wanted for this input, and the new range is then
                        // applied.
                        if (cpar.ADC2.ParamADC.bPredel != null)
                        {
                            bNewPredel = (byte)cpar.ADC2.ParamADC.bPredel;
                            if (CorrectParam. CalcPredelAuto(80, dIIIF1, ref bNewPredel, 3, drv))
                            {
                                SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("посчитали Calc_R_Z_Fi на F= {0}, и необходимо изменить предел на {2} для Uвч {1}", dFtek, dIIIF1, bNewPredel));
                                // ADC2 gets its new range through StartIn2. ADC1 gets it through a
                                // CommandSetPredel1 message.
                                StartIn2(bNewPredel, 3, (byte)0, (byte)0, 3, true); boNeedRestart = true;
                            }
                        }
                        if (cpar.ADC1.ParamADC.bPredel != null)
                        {
                            bNewPredel = (byte)cpar.ADC1.ParamADC.bPredel;
                            if (CorrectParam.CalcPredelAuto(20, dIIIF2, ref bNewPredel, 26, drv))
                            {
                                SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("посчитали Calc_R_Z_Fi на F= {0}, и необходимо изменить предел на {2} для U1 {1}", dFtek, dIIIF2, bNewPredel));
                                SendMsg((long)CommandsEdizm.CommandSetPredel1, (long)CommandTypesPribor.Count, (byte)bNewPredel);
                                boNeedRestart = true;
                            }
                        }
                        // After a range change the result is discarded. Passing a step of 0
                        // measures the same frequency again, and the return skips the final
                        // request that would advance by dF.
                        if (boNeedRestart) { boReadyGetData = true; ReceiveMsg((long)CommandsEdizm.CommandRepeatGetSeriaData, (long)CommandTypesPribor.Count, (double)0); return; }
                    }
                }
                fff = DateTime.Now - startTime_2;
                if (bostartTime_2 == true)
                    SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("посчитали Calc_R_Z_Fi на F= {0}, за Т = {1} msec", dFtek, fff.TotalMilliseconds));
                // Only proceeds if Calc_R_Z_Fi replaced the marker. If not, nothing is stored and
                // the code falls through to the final request for the next frequency.
                if (dRRR > double.MinValue / 2)
                {

                    // Clamps R and Z to the range 0 to MAX_Z. For example, -5 becomes 0 and
                    // anything at or above MAX_Z becomes MAX_Z. A NaN fails the first comparison
                    // and also becomes MAX_Z.
                    dRRR = dRRR < proc_func_const.Constants.MAX_Z ? dRRR > 0 ? dRRR : 0 : proc_func_const.Constants.MAX_Z;
                    dZZZ = dZZZ < proc_func_const.Constants.MAX_Z ? dZZZ > 0 ? dZZZ : 0 : proc_func_const.Constants.MAX_Z;

                    // X keeps its sign and is clamped to the range -MAX_Z to +MAX_Z.
                    if (dXXX >= 0)
                    {
                        if (dXXX > proc_func_const.Constants.MAX_Z) dXXX = proc_func_const.Constants.MAX_Z;
                    }
                    else if (dXXX < -proc_func_const.Constants.MAX_Z) dXXX = -proc_func_const.Constants.MAX_Z;

                    dR = dRRR;
                    dZ = dZZZ;
                    dFi = dFFF;
                    dX = dXXX;

                    pbWork.Value = dFtek;
                    // iStep 0 is the calibration pass. Points go to the calibration table, and the
                    // method requests the next frequency and returns without rescaling or
                    // redrawing the plot.
                    if (iStep == 0)
                    {
                        MeasuresAdd_Calibr(dFtek, dZZZ, dRRR, dXXX, dFFF, dTime);
                        if (MainTc.Tables.Count > 1)
                        {
                            // Number of calibration steps over the sweep. For example, dF1=100,
                            // dF2=1000 and dF=100 give (900/100)+1 = 10. The label shows the
                            // stored count "of" this total.
                            long lStep = (long)((dF2 - dF1) / dF + 1);
                            lbCorrect.Content = string.Format("Шаг калибровки, {1} из {0}", lStep, MainTc.Tables[1].Measures.Count);
                            SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("калибровка F = {0}, шаг {2} из {1}", dFtek, lStep, MainTc.Tables[1].Measures.Count));
                        }
                        boReadyGetData = true;
                        ReceiveMsg((long)CommandsEdizm.CommandRepeatGetSeriaData, (long)CommandTypesPribor.Count, dF);
                        return;
                    }
                    else
                    {
                        MeasuresAdd(dFtek, dZZZ, dRRR, dXXX, dFFF, dTime);
                    }

                    fff = DateTime.Now - startTime_2;
                    if (bostartTime_2 == true)
                        SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("добавили {2} MeasuresAdd на F= {0}, за Т = {1} msec", dFtek, fff.TotalMilliseconds, iStep == 0 ? "калибровка" : "рабочее"));
                    if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 2)
                    {
                        // Each axis limit is cleared to NaN before being rebuilt from the axis
                        // DataMaximum and DataMinimum.
                        mm.ModelRZ.Axes[0].Maximum = Double.NaN;
                        mm.ModelRZ.Axes[0].Minimum = 0;
                        mm.ModelRZ.Axes[2].Maximum = Double.NaN;
                        mm.ModelRZ.Axes[2].Minimum = Double.NaN;
                        mm.ModelRZ.Axes[1].Maximum = Double.NaN;
                        mm.ModelRZ.Axes[1].Minimum = Double.NaN;

                        // Adds a 1% margin. This widens axes 0 and 1 when their data are positive.
                        mm.ModelRZ.Axes[0].Maximum = mm.ModelRZ.Axes[0].DataMaximum*1.01;
                        mm.ModelRZ.Axes[0].Minimum = mm.ModelRZ.Axes[0].DataMinimum/1.01;
                        mm.ModelRZ.Axes[1].Maximum = mm.ModelRZ.Axes[1].DataMaximum * 1.01;
                        mm.ModelRZ.Axes[1].Minimum = mm.ModelRZ.Axes[1].DataMinimum / 1.01;
                        // Axis 2 chooses multiply or divide by sign so the margin always goes
                        // outward. For example, a maximum of -10 becomes about -9.90 and a minimum
                        // of -20 becomes -20.2.
                        mm.ModelRZ.Axes[2].Maximum = mm.ModelRZ.Axes[2].DataMaximum > 0 ? mm.ModelRZ.Axes[2].DataMaximum * 1.01 : mm.ModelRZ.Axes[2].DataMaximum / 1.01;
                        mm.ModelRZ.Axes[2].Minimum = mm.ModelRZ.Axes[2].DataMinimum > 0 ? mm.ModelRZ.Axes[2].DataMinimum / 1.01 : mm.ModelRZ.Axes[2].DataMinimum * 1.01;
                    }
                    // With no manual limit enabled, all axes are reset on the plot control.
                    // Otherwise each enabled user limit overrides axis 0 (Y) or axis 1 (X).
                    if (cbXmax==false&&cbYmax == false &&cbYmin == false &&cbXmin == false)
                        oxypGraphRZ.ResetAllAxes();
                    else
                    {
                        if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                        {
                            if (cbYmax == true)
                                mm.ModelRZ.Axes[0].Maximum = dYmax;
                            if (cbYmin == true)
                                mm.ModelRZ.Axes[0].Minimum = dYmin;
                            if (cbXmax == true)
                                mm.ModelRZ.Axes[1].Maximum = dXmax;
                            if (cbXmin == true)
                                mm.ModelRZ.Axes[1].Minimum = dXmin;
                        }
                    }

                    fff = DateTime.Now - startTime_2;
                    if (bostartTime_2 == true)
                        SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("перед отрисовкой на F= {0}, за Т = {1} msec", dFtek, fff.TotalMilliseconds));
                    // Updates the plot data and redraws with the new point.
                    oxypGraphRZ.RefreshPlot(true);

                    fff = DateTime.Now - startTime_2;
                    if (bostartTime_2 == true)
                        SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("после отрисовки на F= {0}, за Т = {1} msec", dFtek, fff.TotalMilliseconds));



                }
            }
            catch (System.Exception ex)
            {
                // On an exception, whatever values were computed so far are stored; they may still
                // hold the marker. The loop still continues below.
                dR = dRRR;
                dZ = dZZZ;
                dFi = dFFF;
            }
               
            // Reached after a working pass, a failed computation or an exception. It marks the
            // window ready and requests the next frequency, dF further on.
            boReadyGetData = true;
            runTime_2 = DateTime.Now - startTime_2;
            if (bostartTime_2 == true)
                SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("закончили на F= {0}, за Т = {1} msec переход на след F", dFtek, runTime_2.TotalMilliseconds));
            ReceiveMsg((long)CommandsEdizm.CommandRepeatGetSeriaData, (long)CommandTypesPribor.Count, dF);
        }

        /// <summary>
        /// сообщение о времени накопления данных на текущей частоте
        /// </summary>
        private void SendStatusAccumulated(TimeSpan runTime_2)
        {
            // Reports how long data accumulated at the current frequency dFtek.
            SendMsg((long)CommandsEdizm.IndActionNormal, (long)CommandTypesPribor.SendStatusString, String.Format("накоплено на F= {0}, за Т = {1} msec", dFtek, runTime_2.TotalMilliseconds));
        }

        /// <summary>
        /// обработка сообщений о приходе массива осциллограммы
        /// </summary>
        /// <param name="oParam1"></param>
        private void GetDataRZ_Ampl(object oParam1)
        {
            // Each element is truncated to a 16-bit sample, and ushort.MaxValue ends the data
            // early.
            double[] pd = (double[])oParam1;

            #region --- прорисовываем график вх.сигнала из массива ---
            int i;
            for (i = 0; i < pd.Length; i++)
            {
                ushort id = (ushort)pd[i];
                if (id == ushort.MaxValue) break;
                // Samples are read as 12-bit two's complement: values above 2048 are shifted down
                // by 4096. For example, 4095 becomes -1 and 3000 becomes -1096, while 2048 stays
                // positive.
                if (id > 2048)
                {
                    AddPointToGraphRZ((int)bNumberActiveGraph, (double)i, id - 4096d);
                }
                else
                {
                        AddPointToGraphRZ((double)i, id);
                }
            }
#endregion
            
            if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
            {
                // Clears the Y and X limits so that, unless manual limits are set, the plot scales
                // to the new samples.
                mm.ModelRZ.Axes[0].Maximum = Double.NaN;
                mm.ModelRZ.Axes[0].Minimum = Double.NaN;
                mm.ModelRZ.Axes[1].Maximum = Double.NaN;
                mm.ModelRZ.Axes[1].Minimum = Double.NaN;
            }
            if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                oxypGraphRZ.ResetAllAxes();
            else
            {
                if (mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                {
                    if (cbYmax == true)
                        mm.ModelRZ.Axes[0].Maximum = dYmax;
                    if (cbYmin == true)
                        mm.ModelRZ.Axes[0].Minimum = dYmin;
                    if (cbXmax == true)
                        mm.ModelRZ.Axes[1].Maximum = dXmax;
                    if (cbXmin == true)
                        mm.ModelRZ.Axes[1].Minimum = dXmin;
                }
            }

            oxypGraphRZ.RefreshPlot(true);
            // Signals that the oscillogram has been drawn and the next amplitude array can be
            // read.
            boRZReadyRead_Ampl = true;
        }
    }
}
