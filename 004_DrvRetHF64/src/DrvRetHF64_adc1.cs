/*
 * Keeps the settings and calibration tables of the first ADC channel and converts values by linear
 * interpolation between a dK span dKmin..dKmax and an A span Amin..Amax. The constructor gives Lo
 * and Hi one calibration point each, leaves Mid empty, makes the frequency mapping an identity and
 * sets user defaults. ParamADC.bPredel_Tek then selects the range table that GetZeroKoef, CorrectU
 * and CorrectU_ read. CorrectU also asks the owner passed to the constructor whether range 3 is
 * available. Constants.ERROR_CORRECT marks a failed correction.
 */
using System;
using proc_func_const;

namespace DrvRetHF64
{
    public struct PARAMETRS_ADC1
    {
        public Double? dFreq, dVoltage;
        /// <summary>
        /// GetNamePredel and the _ADC1_ lookups read bPredel_Tek, not bPredel: 1 is Lo, 2 is Hi, 3
        /// is Mid.
        /// </summary>
        public byte? bRin, bPredel, bPredel_Tek;
        public byte? bDiv_Oscil, bDiv_Calc_Freq, bDiv_Calc_RMS, bRegim_Measure;
        public Double? dTimeIzmer;
        public Boolean? bOn;
       

        public string GetNamePredel()
        {
            string Name = "NAN";

            switch (bPredel_Tek)
            {
                case 1: Name = "Lo"; break;
                case 2: Name = "Hi"; break;
                case 3: Name = "Mid"; break;
            }
            return Name;
        }

    }
    public class _ADC1_
    {
        public PARAMETRS_ADC1 ParamADC;
        /// <summary>
        /// CorrectU and CorrectU_ map from the dK span to the A span, while CorrectF maps the other
        /// way.
        /// </summary>
        public CalibrKoef_ADC1 Koef;
        /// <summary>
        /// Null after the parameterless constructor, in which case CorrectU treats range 3 as
        /// unavailable.
        /// </summary>
        private Object parent;

        //-------------------------------------------------------------

        public _ADC1_(object obj)
            :this()
        {
            parent = obj;
        }

        //-------------------------------------------------------------
        public _ADC1_()
        {
        /***************** Static configuration *****************/

            /***************** Predel Lo *****************/
            Koef.bCount_Koef_Predel_Lo = 1;
            Koef.Predel_Lo = new CalibrKoef[Koef.bCount_Koef_Predel_Lo];


            Koef.Predel_Lo[0].Amin = Constants.MIN_U_ADC1_Predel_Lo;
            Koef.Predel_Lo[0].Amax = Constants.MAX_U_ADC1_Predel_Lo;


            /********************** Для нулевой коррекции ADC1 **********/
            Koef.Predel_Lo[0].dKmin = 0.0;
            // With this single point, CorrectU maps U = 512 to the midpoint of
            // MIN_U_ADC1_Predel_Lo..MAX_U_ADC1_Predel_Lo, and GetZeroKoef returns 0.0.
            Koef.Predel_Lo[0].dKmax = 1024.0;





            /***************** Predel Mid - не существует *****************/
            Koef.bCount_Koef_Predel_Mid = 0;
            // With Mid null, GetZeroKoef returns 0.0 for range 3 and CorrectU_ returns
            // ERROR_CORRECT. When range 3 is allowed, CorrectU maps U onto itself, with negatives
            // becoming 0.
            Koef.Predel_Mid = null;




            /***************** Predel Hi *****************/
            Koef.bCount_Koef_Predel_Hi = 1;            
            Koef.Predel_Hi = new CalibrKoef[Koef.bCount_Koef_Predel_Hi];


            Koef.Predel_Hi[0].Amin = Constants.MIN_U_ADC1_Predel_Hi;
            Koef.Predel_Hi[0].Amax = Constants.MAX_U_ADC1_Predel_Hi;


            /********************** Для нулевой коррекции ADC1 **********/
            Koef.Predel_Hi[0].dKmin = 0.0;
            Koef.Predel_Hi[0].dKmax = 1024.0;
           
            /********************* Коэффициенты частоты ************************/
            Koef.koefF.Amin = Constants.MIN_FREQ_GEN_1;
            Koef.koefF.Amax = Constants.MAX_FREQ_GEN_1;

            Koef.koefF.dKmin = Constants.MIN_FREQ_GEN_1;
            // Equal A and dK spans make CorrectF return F unchanged while these values stay.
            Koef.koefF.dKmax = Constants.MAX_FREQ_GEN_1;
        /*****************************************************************/
        /*************** Параметры устанавливаемые пользователем *********/


            ParamADC.dFreq = Constants.MIN_FREQ_ADC1;
            ParamADC.bRin = 0;
            ParamADC.bPredel = ParamADC.bPredel_Tek = 2;// Hi
            ParamADC.dVoltage = 0.0;           
            ParamADC.bDiv_Oscil = 20;
            ParamADC.bDiv_Calc_Freq = 20;
            ParamADC.bDiv_Calc_RMS = 8;
            ParamADC.bRegim_Measure = 0;
            ParamADC.dTimeIzmer = 1000;
            ParamADC.bOn = false;
        }
        //-------------------------------------------------------------
        public double CorrectF(ref double F)
        {
            double Result = F;

            CalibrKoef K = Koef.koefF;
            // The span is taken on the A side, so F goes from A to dK: A 0..100 and dK 0..1024
            // turn F = 25 into 256. Only a span of 1e-12 or less counts as degenerate here, far
            // tighter than the 0.001 used by the voltage methods.
            double diff = K.Amax - K.Amin;
            if (Math.Abs(diff) > 0.000000000001)
            {              
                Result = K.dKmin + (K.dKmax - K.dKmin) * (F - K.Amin) / diff;                
            }
            else
            {
                Result = Constants.ERROR_CORRECT;
            }
            F = Result;
            return F;
          

        }
        //-------------------------------------------------------------
        public double GetZeroKoef()
        {
            double Result = 0.0;
            CalibrKoef[] Ks;

            // Reads the range code as it is, without the three-range fallback of CorrectU, and
            // looks only at the first point. A null code, a code outside 1..3, or an empty table
            // gives 0.0.
            switch (ParamADC.bPredel_Tek)
            {
                case 1: Ks = Koef.Predel_Lo; break;
                case 2: Ks = Koef.Predel_Hi; break;
                case 3: Ks = Koef.Predel_Mid; break;
                default: Ks = null; break;
            }

            if (Ks != null && Ks.Length > 0)
            {
                CalibrKoef K = Ks[0];
                Result = K.dKmin;
            }
            return Result;
        }
        //-------------------------------------------------------------
        public double CorrectU(ref double U)
        {
            double Result = U;

            CalibrKoef K;
            // Identity defaults, used when the chosen table is null or empty.
            Double Amin = 0.0, Amax = 1.0, dKmin = 0.0, dKmax = 1.0;
            CalibrKoef[] Ks;

            Boolean b3PredelFlag =false;
            // Without an owner, or when the owner reports no three-range support, range 3 is
            // redirected to Hi below.
            if (parent != null )
                b3PredelFlag = ((RetomHF64_Parameters)parent).ChecADC1_3Predel(null);

            // .Value throws if bPredel_Tek is null, so a current range must be set before calling.
            byte bPredel = ParamADC.bPredel_Tek.Value;
            if ( b3PredelFlag == false && bPredel == 3)
            {
                bPredel = 2;// Hi
            }
            switch (bPredel)
            {
                case (1): Ks = Koef.Predel_Lo; break;
                case (3): Ks = Koef.Predel_Mid; break;
                case (2): Ks = Koef.Predel_Hi; break;
                default: Ks = null;break;
            }

            if (Ks != null && Ks.Length > 0)
            {
                CalibrKoef K_Temp;
                K_Temp = K = Ks[0];
                // Picks the first point whose dKmax is at least U, or the last point if U exceeds
                // them all. With dKmax 100, 200, 300, U = 150 selects the 200 point, U = 50 the
                // first point and U = 400 the last.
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
            // A dK span of 0.001 or less yields ERROR_CORRECT instead of a division, and that
            // value also overwrites U.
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
        /// Single-point variant: uses only element 0 of the range table and never consults the
        /// owner, so range 3 needs Predel_Mid to be filled. Codes other than 1 and 3, including
        /// null, use Hi. A null table returns ERROR_CORRECT and leaves U as it was.
        /// </summary>
        public double CorrectU_(ref double U)
        {
            
            double Result = U;

            CalibrKoef K;

            switch (ParamADC.bPredel_Tek)
            {
                case (1):
                    if (Koef.Predel_Lo != null)
                        K = Koef.Predel_Lo[0]; 
                    else
                        return Constants.ERROR_CORRECT;
                    break;
                case (3):
                    if (Koef.Predel_Mid != null)
                        K = Koef.Predel_Mid[0]; 
                    else
                        return Constants.ERROR_CORRECT;
                    break;
                default:
                    if (Koef.Predel_Hi != null)
                        K = Koef.Predel_Hi[0];
                    else
                        return Constants.ERROR_CORRECT;
                    break;
            }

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



        public bool CorrectParametrs(ref double F, ref double U)
        {
            return true;
        }
    }
}
