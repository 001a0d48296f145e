/*
 * Keeps the settings and calibration of generator 2, which has separate AC and DC voltage tables
 * plus a frequency span, each mapping a dK span linearly onto an A span. The constructor gives
 * each voltage table one point, makes all spans identities and sets user defaults. CorrectU_AC and
 * CorrectU_DC search their table for a point by input value, map U and clamp negatives to zero;
 * the _old_111012 variants use only the first point. A span of 0.001 or less yields
 * Constants.ERROR_CORRECT, which is also written to the ref argument.
 */
using System;
using proc_func_const;

namespace DrvRetHF64
{
    public class _Generator2_
    {
        /// <summary>
        /// Current user settings, given defaults by the constructor.
        /// </summary>
        public PARAMETRS_Generator2 ParamGen;
        public CalibrKoef_GEN2 Koef;
        private Object parent;

        //-------------------------------------------------------------

        public _Generator2_(object obj)
            :this()
        {
            parent = obj;
        }
        //-------------------------------------------------------------

        //-------------------------------------------------------------
        public _Generator2_()
        {
        /***************** Static configuration *****************/
            /**************  Вспомогательные параметры  *********************/

          

            /******************** Коэффициенты U AC  генератора  ***************************/
            Koef.boOld_KoefU_AC_111012 = false;
            Koef.bCount_KoefU_AC = 1;
            // One AC point with equal A and dK spans, so CorrectU_AC returns a non-negative U
            // unchanged while these defaults stay.
            Koef.koefU_AC = new CalibrKoef[Koef.bCount_KoefU_AC];

            Koef.koefU_AC[0].Freq = Constants.MAX_FREQ_GEN_2_AC;
            Koef.koefU_AC[0].Amin = Constants.MIN_U_GEN_2_AC;
            Koef.koefU_AC[0].Amax = Constants.MAX_U_GEN_2_AC;

            Koef.koefU_AC[0].dKmin = Constants.MIN_U_GEN_2_AC;
            Koef.koefU_AC[0].dKmax = Constants.MAX_U_GEN_2_AC;
            /******************** Коэффициенты U DC  генератора  ***************************/
            Koef.boOld_KoefU_DC_111012 = false;
            Koef.bCount_KoefU_DC = 1;
            // The DC point gets no Freq, only the two spans.
            Koef.koefU_DC = new CalibrKoef[Koef.bCount_KoefU_DC];

            Koef.koefU_DC[0].Amin = Constants.MIN_U_GEN_2_DC;
            Koef.koefU_DC[0].Amax = Constants.MAX_U_GEN_2_DC;

            Koef.koefU_DC[0].dKmin = Constants.MIN_U_GEN_2_DC;
            Koef.koefU_DC[0].dKmax = Constants.MAX_U_GEN_2_DC;

            /******************** Коэффициенты F генератора  ***************************/
            Koef.koefF.Amin = Constants.MIN_FREQ_GEN_2_AC;
            Koef.koefF.Amax = Constants.MAX_FREQ_GEN_2_AC;

            Koef.koefF.dKmin = Constants.MIN_FREQ_GEN_2_AC;
            // Identity frequency span, so CorrectF returns F unchanged by default.
            Koef.koefF.dKmax = Constants.MAX_FREQ_GEN_2_AC;
            /*****************************************************************/
            /*************** Параметры устанавливаемые пользователем *********/
            ParamGen.bOn = false;
            ParamGen.dFreq = Constants.MIN_FREQ_GEN_2_AC;
            ParamGen.dVoltage_AC = Constants.MIN_U_GEN_2_AC;
            ParamGen.bRegim = 0;
        }
        //-------------------------------------------------------------
        public bool CorrectParametrs(ref double F, ref double U)
        {
            return true;
        }
        //-------------------------------------------------------------
        public bool CorrectF(ref double F)
        {
            // Maps from the dK span to the A span and returns true in every case; ERROR_CORRECT in
            // F is the only sign of a degenerate span.
            double Result = F;

            CalibrKoef K = Koef.koefF;
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (F - K.dKmin) / diff;
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }
            F = Result;
            return true;
        }
     
     
        //--------------------------------------------------------------
        public double CorrectU_AC(ref double U)
        {
            double Result = U;

            CalibrKoef K;
            // Identity defaults, kept when the AC table is null or empty, so U then passes through
            // with only the zero clamp.
            Double Amin = 0.0, Amax = 1.0, dKmin = 0.0, dKmax = 1.0;
            CalibrKoef[] Ks = Koef.koefU_AC;

            if (Ks != null && Ks.Length > 0)
            {
                CalibrKoef K_Temp;
                K_Temp = K = Ks[0];
                // Takes the first point whose dKmax is at least U, else the last. With dKmax 10
                // and 50, U = 5 uses the first point, and U = 30 and U = 80 use the second.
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
            // A dK span of 0.001 or less gives ERROR_CORRECT, which also overwrites U.
            if (Math.Abs(diff) > 0.001)
            {
                Result = Amin + (Amax - Amin) * (U - dKmin) / diff;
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
        /// Same point selection, mapping and clamp as CorrectU_AC, applied to the DC table
        /// koefU_DC.
        /// </summary>
        public double CorrectU_DC(ref double U)
        {
            double Result = U;

            CalibrKoef K;
            Double Amin = 0.0, Amax = 1.0, dKmin = 0.0, dKmax = 1.0;
            CalibrKoef[] Ks = Koef.koefU_DC;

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
            if (Math.Abs(diff) > 0.001)
            {
                Result = Amin + (Amax - Amin) * (U - dKmin) / diff;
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
        /// Uses only koefU_AC[0] without searching the table; the result does not depend on F.
        /// </summary>
        public double CorrectU_AC_old_111012(ref double U, Double F = 500.0)
        {
            double Result = U;

            CalibrKoef K = Koef.koefU_AC[0];
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (U - K.dKmin) / diff;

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
        /// DC counterpart of CorrectU_AC_old_111012, using only koefU_DC[0].
        /// </summary>
        public double CorrectU_DC_old_111012(ref double U, Double F = 500.0)
        {
            double Result = U;

            CalibrKoef K = Koef.koefU_DC[0];
            double diff = K.dKmax - K.dKmin;
            if (Math.Abs(diff) > 0.001)
            {
                Result = K.Amin + (K.Amax - K.Amin) * (U - K.dKmin) / diff;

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
