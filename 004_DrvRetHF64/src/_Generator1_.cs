/*
 * Keeps the settings and calibration of generator 1 and converts requested voltages and
 * frequencies through linear tables that map a dK span onto an A span. The constructor fills one
 * voltage point and identity spans, leaves koefFU null and enables the low-frequency correction.
 * CorrectU is the voltage entry point: with a frequency-indexed koefFU it interpolates between two
 * frequency entries. Otherwise it hands off to CorrectU_old, which may pass on to
 * CorrectU_OnePoint depending on boOld_KoefU_101012 and the device number. CorrectU_old also asks
 * the owner, through CheckGen12V, whether to apply a frequency-dependent gain. Failures come back
 * as Constants.ERROR_CORRECT.
 */
using System;
using proc_func_const;

namespace DrvRetHF64
{
    public class _Generator1_
    {
        public PARAMETRS_Generator1 ParamGen;
        /// <summary>
        /// Holds the voltage table koefU, the optional frequency-indexed table koefFU, and the
        /// frequency spans koefF1 and koefF2; each entry maps a dK span onto an A span.
        /// </summary>
        public CalibrKoef_GEN1 Koef;
        /// <summary>
        /// Cast to RetomHF64_Parameters in CorrectU_old; when it is null, that method returns
        /// ERROR_CORRECT.
        /// </summary>
        private Object parent;

        //-------------------------------------------------------------

        public _Generator1_(object obj)
            :this()
        {
            parent = obj;
        }
        //-------------------------------------------------------------
        bool booooo = true;

        //-------------------------------------------------------------
        public _Generator1_()
        {
        /***************** Static configuration *****************/
            /**************  Вспомогательные параметры  *********************/
            Koef.boNeedCorrectBefor500Hz = true;

          
            
            /******************** Коэффициенты U  генератора 1 ***************************/
            Koef.boOld_KoefU_101012 = false;
            Koef.bCount_KoefU = 1;
            // With koefFU null, CorrectU always hands off to CorrectU_old.
            Koef.koefFU = null;
            Koef.koefU = new CalibrKoef[Koef.bCount_KoefU];

            // Freq of a koefU point is read only by CorrectU_F, which selects points by frequency.
            Koef.koefU[0].Freq = Constants.MAX_FREQ_GEN_1;
            Koef.koefU[0].Amin = Constants.MIN_U_GEN_1;
            Koef.koefU[0].Amax = Constants.MAX_U_GEN_1;

            Koef.koefU[0].dKmin = Constants.MIN_U_GEN_1;
            // Equal A and dK spans make the voltage mapping an identity while these defaults stay;
            // the F1 and F2 spans below are set the same way.
            Koef.koefU[0].dKmax = Constants.MAX_U_GEN_1;
            /******************** Коэффициенты F1 генератора 1 ***************************/
            Koef.koefF1.Amin = Constants.MIN_FREQ_GEN_1;
            Koef.koefF1.Amax = Constants.MAX_FREQ_GEN_1;

            Koef.koefF1.dKmin = Constants.MIN_FREQ_GEN_1;
            Koef.koefF1.dKmax = Constants.MAX_FREQ_GEN_1;
            /******************** Коэффициенты F2 генератора 1 ***************************/
            Koef.koefF2.Amin = Constants.MIN_FREQ_GEN_1;
            Koef.koefF2.Amax = Constants.MAX_FREQ_GEN_1;

            Koef.koefF2.dKmin = Constants.MIN_FREQ_GEN_1;
            Koef.koefF2.dKmax = Constants.MAX_FREQ_GEN_1;
            /*****************************************************************/
            /*************** Параметры устанавливаемые пользователем *********/

            ParamGen.dFreq1 = Constants.MIN_FREQ_GEN_1;
            ParamGen.dFreq2 = Constants.MIN_FREQ_GEN_1;
            ParamGen.dVoltage = Constants.MIN_U_GEN_1;
            ParamGen.bRout = 0;
            ParamGen.bRegim = 0;
            ParamGen.bOn = false;
            ParamGen.bManipul = 0;
            ParamGen.bManipul_Sinchro = 0;
            ParamGen.boSetU = true;
        }
        //-------------------------------------------------------------
        public bool CorrectParametrs(ref double F1, ref double F2, ref double U)
        {
           return true;
        }
        //-------------------------------------------------------------
        public bool CorrectF1(ref double F1)
        {
            // Maps from the dK span to the A span and returns true in every case, so ERROR_CORRECT
            // left in F1 is the only sign of a degenerate span. CorrectF2 behaves the same on
            // koefF2.
            double Result = F1;

            CalibrKoef K = Koef.koefF1;
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (F1 - K.dKmin) / diff;
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }
            F1 = Result;
            return true;
        }
        //-------------------------------------------------------------
        public bool CorrectF2(ref double F2)
        {
            double Result = F2;
            CalibrKoef K = Koef.koefF2;
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (F2 - K.dKmin) / diff;
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }
            F2 = Result;
            return true;
        }
        //--------------------------------------------------------------
        public double CorrectU(ref double U, UInt16 NumberRetom, Double F = 500.0, RetomInformation RI = null)
        {
            // Old-format tables on devices numbered below 1216, or a missing frequency table, go
            // to CorrectU_old.
            if ((Koef.boOld_KoefU_101012 == true && NumberRetom < 1216) || Koef.koefFU == null)
            {
                return CorrectU_old(ref U, NumberRetom, F, RI);
            }
            try
            {
                // Lo starts from entry 0 with its Freq set to 0.0, and Hi starts from entry 0.
                CalibrKoefFU KoefFU_Lo = Koef.koefFU[0];
                KoefFU_Lo.Freq = 0.0;
                CalibrKoefFU KoefFU_Hi = Koef.koefFU[0];

                // Moves the pair up while F is above Hi.Freq and stops once it is not. With entry
                // frequencies 1000, 10000, 100000 and F = 5000, Lo ends at 1000 and Hi at 10000.
                // An F above the last entry leaves the pair on the last two entries, so the result
                // is extrapolated.
                for (int i = 0; i < Koef.koefFU.Length - 1; i++)
                {
                    if (F > KoefFU_Hi.Freq)
                    {
                        KoefFU_Lo = KoefFU_Hi;
                        KoefFU_Hi = Koef.koefFU[i + 1];
                    }
                }

                //--------- Нижний предел по частоте
                Double Amin_Lo = 0.0, Amax_Lo = 1.0, dKmin_Lo = 0.0, dKmax_Lo = 1.0;
                // Searches the low bracket's voltage table for the first point whose dKmax is at
                // least U, else takes the last point. A null or empty table keeps the identity
                // values.
                CalibrKoef[] Ks_Low = KoefFU_Lo.koefU;

                if (Ks_Low != null && Ks_Low.Length > 0)
                {
                    CalibrKoef K = Ks_Low[0], K_Temp = K;
                    for (int i = 1; i < Ks_Low.Length; i++)
                    {
                        K_Temp = Ks_Low[i];
                        if (U <= K.dKmax)
                        {
                            K_Temp = K;
                            break;
                        }
                        if (U > K.dKmax && U <= K_Temp.dKmax) break;
                        K = K_Temp;
                    }
                    Amin_Lo = K_Temp.Amin;
                    Amax_Lo = K_Temp.Amax;
                    dKmin_Lo = K_Temp.dKmin;
                    dKmax_Lo = K_Temp.dKmax;
                }

                //--------- Верхний предел по частоте
                Double Amin_Hi = 0.0, Amax_Hi = 1.0, dKmin_Hi = 0.0, dKmax_Hi = 1.0;
                // Same search on the high bracket's voltage table.
                CalibrKoef[] Ks_Hi = KoefFU_Hi.koefU;

                if (Ks_Hi != null && Ks_Hi.Length > 0)
                {
                    CalibrKoef K = Ks_Hi[0], K_Temp = K;
                    for (int i = 1; i < Ks_Hi.Length; i++)
                    {
                        K_Temp = Ks_Hi[i];
                        if (U <= K.dKmax)
                        {
                            K_Temp = K;
                            break;
                        }
                        if (U > K.dKmax && U <= K_Temp.dKmax) break;
                        K = K_Temp;
                    }
                    Amin_Hi = K_Temp.Amin;
                    Amax_Hi = K_Temp.Amax;
                    dKmin_Hi = K_Temp.dKmin;
                    dKmax_Hi = K_Temp.dKmax;
                }

                // Each of the four coefficients is interpolated in frequency with t = (F -
                // Lo.Freq) / (Hi.Freq - Lo.Freq); for F = 5000 between 1000 and 10000, t = 4000 /
                // 9000 ≈ 0.44.
                Double dKminF = (F - KoefFU_Lo.Freq) * (dKmin_Hi - dKmin_Lo) / (KoefFU_Hi.Freq - KoefFU_Lo.Freq) + dKmin_Lo;
                Double dKmaxF = (F - KoefFU_Lo.Freq) * (dKmax_Hi - dKmax_Lo) / (KoefFU_Hi.Freq - KoefFU_Lo.Freq) + dKmax_Lo;
                Double AminF = (F - KoefFU_Lo.Freq) * (Amin_Hi - Amin_Lo) / (KoefFU_Hi.Freq - KoefFU_Lo.Freq) + Amin_Lo;
                Double AmaxF = (F - KoefFU_Lo.Freq) * (Amax_Hi - Amax_Lo) / (KoefFU_Hi.Freq - KoefFU_Lo.Freq) + Amax_Lo;

                // Maps U from the interpolated dK span to the interpolated A span. This path has
                // no span check and no clamp at zero.
                double Res = AminF + (AmaxF - AminF) * (U - dKminF) / (dKmaxF - dKminF);
                U = Res;
                return U;
            }
            catch (Exception)
            {

            }
            // Reached when an exception was thrown above, for example on an empty koefFU; U keeps
            // its input value.
            return Constants.ERROR_CORRECT;
        }
        //--------------------------------------------------------------
        public double CorrectU_old(ref double U, UInt16 NumberRetom, Double F = 500.0, RetomInformation RI = null)
        {
            // With the old-format flag, devices below 1216 use the single-point path.
            if ((Koef.boOld_KoefU_101012 == true && NumberRetom < 1216))
            {
                return CorrectU_OnePoint(ref U, F);
            }
            double Result = U;

            CalibrKoef K;
            Double Amin = 0.0, Amax = 1.0, dKmin = 0.0, dKmax = 1.0;
            // Point selection by input value: the first point whose dKmax is at least U, else the
            // last. A null or empty koefU keeps the identity values.
            CalibrKoef[] Ks = Koef.koefU;

            if (Ks != null && Ks.Length > 0)
            {
                CalibrKoef K_Temp;
                K_Temp = K = Ks[0];
                for (int i = 1; i < Ks.Length; i++)
                {
                    K_Temp = Ks[i];
                    if (U <= K.dKmax)
                    {
                        K_Temp = K;
                        break;
                    }
                    if (U > K.dKmax && U <= K_Temp.dKmax) break;
                    K = K_Temp;

                }
                Amin = K_Temp.Amin;
                Amax = K_Temp.Amax;
                dKmin = K_Temp.dKmin;
                dKmax = K_Temp.dKmax;
            }

            double diff = dKmax - dKmin;
            // The owner is required here: with parent null the result is ERROR_CORRECT even for a
            // valid span.
            if (parent != null && Math.Abs(diff) > 0.001)
            {
                Result = Amin + (Amax - Amin) * (U - dKmin) / diff;
                // The frequency factor applies only when the owner's CheckGen12V returns false;
                // otherwise the linear result is kept.
                if (!((RetomHF64_Parameters)parent).CheckGen12V(RI))
                {
                    if (NumberRetom >= 1216)
                    {
                        // F1 is the frequency in kHz, and F2 to F5 are its powers, shared by the
                        // three polynomial branches.
                        double F1 = F / 1000.0;
                        double F2 = F1 * F1;
                        double F3 = F2 * F1;
                        double F4 = F2 * F2;
                        double F5 = F3 * F2;

                        double ppp = 1.0;
                        // Branches split at 500 Hz and 270 kHz with strict tests, so F = 500
                        // already takes the rational middle formula and F = 270000 takes the last
                        // polynomial.
                        if (F < 500.0)
                        {
                            ppp = 1.6683034303227942 - 13.623980050251703 * F1 + 105.04613728728145 * F2 - 384.01646602805704 * F3 + 665.1776069998741 * F4 - 438.53338354825974 * F5;
                        }
                        else if (F < 270000.0)
                        {
                            ppp = F1 / (0.0005531825904654397 + 1.0141262561869553 * F1 + 0.00016400014896333914 * F2 - 8.819677026119382e-07 * F3);
                        }
                        else
                        {
                            ppp = 0.9705715382297058 + 0.00021563878902952638 * F1 - 5.103928133465274e-07 * F2 + 5.019300378973635e-10 * F3 - 1.2770038034691988e-13 * F4 - 3.327404619029714e-17 * F5;
                        }

                        // booooo is only set at its declaration, to true, so ppp is always applied
                        // on this branch.
                        if (booooo == true)
                            Result = Result * ppp;
                        else
                            Result = Result * 1.0;
                    }
                    else
                    {// NR <1216
                        // Devices below 1216 get the factor a + b/F + c/F² only when
                        // boNeedCorrectBefor500Hz is set and F ≤ 500 Hz, which includes the
                        // default F of 500.
                        if (Koef.boNeedCorrectBefor500Hz == true && F <= 500.0)
                        {
                            Double MyFreqCoeff = 0.990731644644935 + 3.6618921187191518 / proc.CheckZero(F, 1e-6) + 836.7316474334584 / proc.CheckZero(F * F, 1e-6);
                            Result = Result * MyFreqCoeff;
                        }
                    }
                }
                // The clamp runs after any frequency factor, so a factor cannot leave a negative
                // voltage.
                if (Result < 0.0)
                {
                    Result = 0.0;
                }
            }
            else
            {
                // Reached for a dK span of 0.001 or less or a missing owner; ERROR_CORRECT also
                // overwrites U.
                Result = Constants.ERROR_CORRECT;
            }
            U = Result;
            return Result;
        }
        //--------------------------------------------------------------
        //--------------------------------------------------------------
        public double CorrectU_F(ref double U, Double F = 500.0, RetomInformation RI = null)
        {
            // Here the old-format flag alone, without a device-number test, selects the
            // single-point path.
            if (Koef.boOld_KoefU_101012 == true)
            {
                return CorrectU_OnePoint(ref U, F);
            }
            double Result = U;

            CalibrKoef K;
            Double Amin = 0.0, Amax = 1.0, dKmin = 0.0, dKmax = 1.0;
            CalibrKoef[] Ks = Koef.koefU;

            if (Ks != null && Ks.Length > 0)
            {
                CalibrKoef K_Temp;
                K_Temp = K = Ks[0];
                for (int i = 1; i < Ks.Length; i++)
                {
                    K_Temp = Ks[i];
                    if (F <= K.Freq)
                    {
                        K_Temp = K;
                        break;
                    }
                    if (F > K.Freq && F <= K_Temp.Freq) break;
                    K = K_Temp;

                }
                Amin = K_Temp.Amin;
                Amax = K_Temp.Amax;
                dKmin = K_Temp.dKmin;
                dKmax = K_Temp.dKmax;
            }

            double diff = dKmax - dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = Amin + (Amax - Amin) * (U - dKmin) / diff;
                if (Koef.boNeedCorrectBefor500Hz == true && F <= 500.0)
                {
                    Double MyFreqCoeff = 0.990731644644935 + 3.6618921187191518 / proc.CheckZero(F, 1e-6) + 836.7316474334584 / proc.CheckZero(F * F, 1e-6);
                    Result = Result * MyFreqCoeff;
                }

                if (Result < 0.0)
                {
                    Result = 0.0;
                }
                U = Result;
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }

            return Result;
        }
        /// <summary>
        /// Uses only koefU[0] and applies the low-frequency factor for every F ≤ 500 Hz without
        /// checking boNeedCorrectBefor500Hz.
        /// </summary>
        public double CorrectU_OnePoint(ref double U, Double F = 500.0)
        {
            double Result = U;

            CalibrKoef K = Koef.koefU[0];
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (U - K.dKmin) / diff;

                if (F <= 500.0)
                {
                    Double MyFreqCoeff = 0.990731644644935 + 3.6618921187191518 / proc.CheckZero(F, 1e-6) + 836.7316474334584 / proc.CheckZero(F * F, 1e-6);
                    Result = Result * MyFreqCoeff;
                }

                if (Result < 0.0)
                {
                    Result = 0.0;
                }
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }
            U = Result;
            return Result;
        }

        /// <summary>
        /// Same computation as CorrectU_OnePoint.
        /// </summary>
        public double CorrectU_OLD_101012(ref double U, Double F = 500.0)
        {
            double Result = U;

            CalibrKoef K = Koef.koefU[0];
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (U - K.dKmin) / diff;

                if (F <= 500.0)
                {
                    Double MyFreqCoeff = 0.990731644644935 + 3.6618921187191518 / proc.CheckZero(F, 1e-6) + 836.7316474334584 / proc.CheckZero(F * F, 1e-6);
                    Result = Result * MyFreqCoeff;
                }

                if (Result < 0.0)
                {
                    Result = 0.0;
                }
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }
            U = Result;
            return Result;
        }
    }
}
