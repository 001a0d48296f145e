/*
 * Converts raw readings from the second ADC into calibrated voltage or current values, using
 * piecewise-linear tables in Koef that are chosen by measured quantity, AC/DC mode and range. The
 * constructor fills each table with one 0..1024 segment and sets default acquisition values in
 * ParamADC. SetLoHiParamAfterLoad then points several low-range tables at their high-range arrays.
 * CorrectParametr reads the instrument and range from ParamADC or from its arguments, asks the
 * parent RetomHF64_Parameters which ranges exist, picks a segment and maps the reading linearly.
 * For HF voltage with frequency-dependent tables present, it hands off to CorrectParametr_UF_NEW,
 * which also interpolates between calibration frequencies using the parent's generator settings.
 */
using System;
using proc_func_const;

namespace DrvRetHF64
{
    public class _ADC2_
    {
        /// <summary>
        /// Acquisition settings; CorrectParametr and GetZeroKoef read the current instrument
        /// (bPribor, bPribor_AC_DC) and the current range (bPredel_Tek) from here.
        /// </summary>
        public PARAMETRS_ADC2 ParamADC = new PARAMETRS_ADC2();
        /// <summary>
        /// Calibration tables per channel and range; each CalibrKoef segment maps the raw span
        /// dKmin..dKmax onto the output span Amin..Amax.
        /// </summary>
        public CalibrKoef_ADC2 Koef = new CalibrKoef_ADC2();
        public Byte Regim;

        /// <summary>
        /// объект класса, который создает объкт _ADC2
        /// </summary>
        private object parent;

        /// <summary>
        /// parent must be an RetomHF64_Parameters, because correction code casts it to that type.
        /// </summary>
        public _ADC2_(object obj)
            : this()
        {
            // Runs after the parameterless constructor has built the default tables. With no
            // parent, CorrectParametr skips the range checks, and CorrectParametr_UF_NEW returns
            // ERROR_CORRECT because its first member access through the null cast throws.
            parent = obj;
        }

        /// <summary>
        /// Builds one-segment tables for the low and high ranges of every channel except the
        /// frequency-dependent HF voltage one. Each segment maps raw 0..1024 linearly onto the
        /// channel's constant limits, so with limits 0 and 10 a raw 512 would give 5.
        /// </summary>
        public _ADC2_()
        {
            Regim = 0;
            //Коэффициенты калибровки для ток на низком диапазоне
            Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Lo = 1;
            // The array length comes from the count field set just above, so the two stay equal.
            Koef.Koef_ADC2_I_HF.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Lo];            
            Koef.Koef_ADC2_I_HF.Predel_Lo[0].Amin = Constants.MIN_I_ADC2_Predel_Lo_I_HF;
            Koef.Koef_ADC2_I_HF.Predel_Lo[0].Amax = Constants.MAX_I_ADC2_Predel_Lo_I_HF;
            Koef.Koef_ADC2_I_HF.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_I_HF.Predel_Lo[0].dKmax = 1024;
            
            Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo = 1;
            Koef.Koef_ADC2_U_HF.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo];
            Koef.Koef_ADC2_U_HF.Predel_Lo[0].Amin = proc_func_const.Constants.MIN_U_ADC2_Predel_Lo_U_HF;
            Koef.Koef_ADC2_U_HF.Predel_Lo[0].Amax = Constants.MAX_U_ADC2_Predel_Lo_U_HF;
            Koef.Koef_ADC2_U_HF.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_U_HF.Predel_Lo[0].dKmax = 1024;

            Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Lo = 1;
            Koef.Koef_ADC2_I_LF_AC.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Lo];
            Koef.Koef_ADC2_I_LF_AC.Predel_Lo[0].Amin = Constants.MIN_I_ADC2_Predel_Lo_I_LF;
            Koef.Koef_ADC2_I_LF_AC.Predel_Lo[0].Amax = Constants.MAX_I_ADC2_Predel_Lo_I_LF;
            Koef.Koef_ADC2_I_LF_AC.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_I_LF_AC.Predel_Lo[0].dKmax = 1024;
            
            Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Lo = 1;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Lo];
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo[0].Amin = Constants.MIN_I_ADC2_Predel_Lo_I_LF;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo[0].Amax = Constants.MAX_I_ADC2_Predel_Lo_I_LF;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo[0].dKmax = 1024;

            Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Lo = 1;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Lo];
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo[0].Amin = Constants.MIN_I_ADC2_Predel_Lo_I_LF;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo[0].Amax = Constants.MAX_I_ADC2_Predel_Lo_I_LF;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo[0].dKmax = 1024;

            // Koef.Koef_ADC2_U_HF_new_UF
            Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = 0;
            // All three frequency-dependent tables are left empty, so CorrectParametr uses the
            // ordinary U_HF table until data is loaded into them.
            Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo = null;
            Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = 0;
            Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid = null;
            Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = 0;
            Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = null;
            
            // Koef.Koef_ADC2_U_LF_AC
            Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Lo = 1;
            Koef.Koef_ADC2_U_LF_AC.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Lo];
            Koef.Koef_ADC2_U_LF_AC.Predel_Lo[0].Amin = Constants.MIN_U_ADC2_Predel_Lo_U_LF; ;
            Koef.Koef_ADC2_U_LF_AC.Predel_Lo[0].Amax = Constants.MAX_U_ADC2_Predel_Lo_U_LF;
            Koef.Koef_ADC2_U_LF_AC.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_U_LF_AC.Predel_Lo[0].dKmax = 1024;
            
            // U_LF_AC gets no mid range, so a mid request that is kept falls back to its Predel_Hi
            // array in CorrectParametr.
            Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Mid = 0;
            Koef.Koef_ADC2_U_LF_AC.Predel_Mid = null;

            // Koef.Koef_ADC2_U_LF_DC
            Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Lo = 1;
            Koef.Koef_ADC2_U_LF_DC.Predel_Lo = new CalibrKoef[Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Lo];
            Koef.Koef_ADC2_U_LF_DC.Predel_Lo[0].Amin = Constants.MIN_U_ADC2_Predel_Lo_U_LF;
            Koef.Koef_ADC2_U_LF_DC.Predel_Lo[0].Amax = Constants.MAX_U_ADC2_Predel_Lo_U_LF;
            Koef.Koef_ADC2_U_LF_DC.Predel_Lo[0].dKmin = 0;
            Koef.Koef_ADC2_U_LF_DC.Predel_Lo[0].dKmax = 1024;

            
            //Коэффициенты калибровки для напряжения и тока на высоком диапазоне
            //-------------------------------------------------------------------------------
            Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_I_HF.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_I_HF.Predel_Hi[0].Amin = Constants.MIN_I_ADC2_Predel_Hi_I_HF;
            Koef.Koef_ADC2_I_HF.Predel_Hi[0].Amax = Constants.MAX_I_ADC2_Predel_Hi_I_HF;
            Koef.Koef_ADC2_I_HF.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_I_HF.Predel_Hi[0].dKmax = 1024;
            
            Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_U_HF.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_U_HF.Predel_Hi[0].Amin = Constants.MIN_U_ADC2_Predel_Hi_U_HF;
            Koef.Koef_ADC2_U_HF.Predel_Hi[0].Amax = Constants.MAX_U_ADC2_Predel_Hi_U_HF;
            Koef.Koef_ADC2_U_HF.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_U_HF.Predel_Hi[0].dKmax = 1024;
            
            Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_I_LF_AC.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_I_LF_AC.Predel_Hi[0].Amin = Constants.MIN_I_ADC2_Predel_Hi_I_LF;
            Koef.Koef_ADC2_I_LF_AC.Predel_Hi[0].Amax = Constants.MAX_I_ADC2_Predel_Hi_I_LF;
            Koef.Koef_ADC2_I_LF_AC.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_I_LF_AC.Predel_Hi[0].dKmax = 1024;
            
            Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_U_LF_AC.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_U_LF_AC.Predel_Hi[0].Amin = Constants.MIN_U_ADC2_Predel_Hi_U_LF;
            Koef.Koef_ADC2_U_LF_AC.Predel_Hi[0].Amax = Constants.MAX_U_ADC2_Predel_Hi_U_LF;
            Koef.Koef_ADC2_U_LF_AC.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_U_LF_AC.Predel_Hi[0].dKmax = 1024;
            
            Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[0].Amin = Constants.MIN_I_ADC2_Predel_Hi_I_LF;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[0].Amax = Constants.MAX_I_ADC2_Predel_Hi_I_LF;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[0].dKmax = 1024;
            
            Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[0].Amin = Constants.MIN_I_ADC2_Predel_Hi_I_LF;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[0].Amax = Constants.MAX_I_ADC2_Predel_Hi_I_LF;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[0].dKmax = 1024;

            Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Hi = 1;
            Koef.Koef_ADC2_U_LF_DC.Predel_Hi = new CalibrKoef[Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Hi];
            Koef.Koef_ADC2_U_LF_DC.Predel_Hi[0].Amin = Constants.MIN_U_ADC2_Predel_Hi_U_LF;
            Koef.Koef_ADC2_U_LF_DC.Predel_Hi[0].Amax = Constants.MAX_U_ADC2_Predel_Hi_U_LF;
            Koef.Koef_ADC2_U_LF_DC.Predel_Hi[0].dKmin = 0;
            Koef.Koef_ADC2_U_LF_DC.Predel_Hi[0].dKmax = 1024;
            
            //установка значений по умолчанию
            //-------------------------------------------------------------------------------
            ParamADC.dFreq = Constants.MIN_FREQ_ADC2;
            ParamADC.bRin = 0;
            // The requested and current ranges start equal; GetZeroKoef and CorrectParametr
            // compare bPredel_Tek with the diap constants.
            ParamADC.bPredel = ParamADC.bPredel_Tek = 2;
            ParamADC.dVoltage = 0;
            ParamADC.bPribor = ParamADC.bPribor_AC_DC = 0;
            ParamADC.bDiv_Oscil = 20;
            ParamADC.bDiv_Calc_Freq = 20;
            ParamADC.bDiv_Calc_RMS = 8;
            ParamADC.bRegim_Measure = 0;
            ParamADC.dTimeIzmer = 1000; // ms
        }

        /// <summary>
        /// Makes the low-range tables of four channels share the high-range arrays by reference.
        /// After loading, both ranges use the same segments, an edit through either field shows in
        /// the other, and the previous low-range arrays are dropped.
        /// </summary>
        public void SetLoHiParamAfterLoad()
        {
            Koef.Koef_ADC2_I_LF_AC.Predel_Lo = Koef.Koef_ADC2_I_LF_AC.Predel_Hi;
            Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo = Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi;
            Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo = Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi;
            Koef.Koef_ADC2_U_HF.Predel_Lo = Koef.Koef_ADC2_U_HF.Predel_Hi;
        }

        /// <summary>
        /// Returns F unchanged and leaves the ref argument as it is.
        /// </summary>
        public double CorrectF(ref Double F)
        {
            return F;
        }


        /// <summary>
        /// Returns dKmin of the first segment of the current channel's low or high table, which is
        /// the raw reading that maps to Amin. For a mid or unknown bPredel_Tek, or a null or empty
        /// table, it returns 0; with the constructor's defaults it also returns 0.
        /// </summary>
        public double GetZeroKoef()
        {
            double zero_koef = 0.0;
            CalibrKoef_ADC2_U_I curKoeff_Lo; // выбираем коэффициенты калибровки
            CalibrKoef[] curpredel = null;

            // The channel choice mirrors the one in CorrectParametr, including the fallbacks to
            // the AC tables and to U_HF, so a change in one should be matched in the other.
            switch (ParamADC.bPribor)
            {
                case (byte)syrefen_const.ConstSost.sUefInput:// измеряется напряжение //U_LF
                    switch (ParamADC.bPribor_AC_DC)
                    {
                        case (byte)syrefen_const.AC_or_DC.AC:
                            curKoeff_Lo = Koef.Koef_ADC2_U_LF_AC;
                            break;
                        case (byte)syrefen_const.AC_or_DC.DC:
                            curKoeff_Lo = Koef.Koef_ADC2_U_LF_DC;
                            break;
                        default:
                            curKoeff_Lo = Koef.Koef_ADC2_U_LF_AC;
                            break;
                    }
                    break;
                case (byte)syrefen_const.ConstSost.sTokInput:// измеряется ток //I_LF
                    switch (ParamADC.bPribor_AC_DC)
                    {
                        case (byte)syrefen_const.I_AC_DC.I_AC:
                            curKoeff_Lo = Koef.Koef_ADC2_I_LF_AC;
                            break;
                        case (byte)syrefen_const.I_AC_DC.I_PDC:
                        case (byte)syrefen_const.I_AC_DC.I_AC_PDC:
                            curKoeff_Lo = Koef.Koef_ADC2_I_LF_DC_P;
                            break;
                        case (byte)syrefen_const.I_AC_DC.I_MDC:
                            curKoeff_Lo = Koef.Koef_ADC2_I_LF_DC_M;
                            break;
                        default:
                            curKoeff_Lo = Koef.Koef_ADC2_I_LF_AC;
                            break;
                    }
                    break;
                case (byte)syrefen_const.ConstSost.sUefCurInput:// НВ - напряжение //U_HF
                    curKoeff_Lo = Koef.Koef_ADC2_U_HF;
                    break;
                case (byte)syrefen_const.ConstSost.sIinput:// НВ - ток   //I_HF
                    curKoeff_Lo = Koef.Koef_ADC2_I_HF;
                    break;
                default:// по умолчанию
                    curKoeff_Lo = Koef.Koef_ADC2_U_HF;
                    break;
            }

            // Only the low and high ranges are handled; any other value leaves curpredel null, so
            // the result stays 0.
            switch (ParamADC.bPredel_Tek)
            {
                case (byte)syrefen_const.diap.Diap_lo:
                    curpredel = curKoeff_Lo.Predel_Lo;
                    break;
                case (byte)syrefen_const.diap.Diap_hi:
                    curpredel = curKoeff_Lo.Predel_Hi;
                    break;
                default:
                    break;
            }


            if (curpredel != null && curpredel.Length > 0)
            {
                CalibrKoef koef = (CalibrKoef)curpredel[0];
                zero_koef = koef.dKmin;
            }

            return zero_koef;
        }

        //Корректировка параметров напряжения или тока
        //-------------------------------------------------------------------------------
        public double CorrectParametr(ref double dParam, byte Pribor = syrefen_const.Param_Pribor, byte Predel_ = syrefen_const.Param_Predel)
        {
            // When no instrument is known, this uncorrected value is returned by the default
            // branch below.
            double ret = dParam;

            // The parameter defaults are sentinels: when the caller omits Pribor or Predel_, the
            // current ParamADC values are used if they are set.
            if (Pribor == syrefen_const.Param_Pribor)
                if (ParamADC.bPribor != null) Pribor = (byte)ParamADC.bPribor;
            if (Predel_ == syrefen_const.Param_Predel)
                if (ParamADC.bPredel_Tek != null) Predel_ = (byte)ParamADC.bPredel_Tek;

            CalibrKoef_ADC2_U_I curkForAcDc;

            bool haveHF_3_Predel = false;
            bool haveHF_2_Predel = false;
            // The parent reports how many ranges the second ADC has for LF and HF voltage. With no
            // parent both flags stay false, so a mid request is folded to low for U_LF and to high
            // for U_HF.
            if (parent != null)
            {
                haveHF_3_Predel = ((RetomHF64_Parameters)parent).ChecADC2_3Predel_Uнч(null);
                haveHF_2_Predel = ((RetomHF64_Parameters)parent).ChecADC2_2Predel_Uвч(null);
                ((RetomHF64_Parameters)parent).ChecADC1_3Predel(null);
            }

            switch (Pribor)
            {
                case (byte)syrefen_const.ConstSost.sUefInput:// измеряется напряжение //U_LF
                    switch (ParamADC.bPribor_AC_DC)
                {
                        case (byte)syrefen_const.AC_or_DC.AC:
                            curkForAcDc = Koef.Koef_ADC2_U_LF_AC;
                            break;
                        case (byte)syrefen_const.AC_or_DC.DC:
                            curkForAcDc = Koef.Koef_ADC2_U_LF_DC;
                            break;
                        default:
                            curkForAcDc = Koef.Koef_ADC2_U_LF_AC;
                            break;
                    }
                    // Without a third LF-voltage range, a mid request is served by the low table.
                    if (haveHF_3_Predel == false)
                    {
                        if (Predel_ == (byte)syrefen_const.diap.Diap_mid)
                            Predel_ = (byte)syrefen_const.diap.Diap_lo;
                    }
                    break;
                case (byte)syrefen_const.ConstSost.sTokInput:// измеряется ток //I_LF
                    switch (ParamADC.bPribor_AC_DC)
                    {
                        case (byte)syrefen_const.I_AC_DC.I_AC:
                            curkForAcDc = Koef.Koef_ADC2_I_LF_AC;
                            break;
                        case (byte)syrefen_const.I_AC_DC.I_PDC:
                        case (byte)syrefen_const.I_AC_DC.I_AC_PDC:
                            curkForAcDc = Koef.Koef_ADC2_I_LF_DC_P;
                            break;
                        case (byte)syrefen_const.I_AC_DC.I_MDC:
                            curkForAcDc = Koef.Koef_ADC2_I_LF_DC_M;
                            break;
                        default:
                            curkForAcDc = Koef.Koef_ADC2_I_LF_AC;
                            break;
                    }
                    break;
                case (byte)syrefen_const.ConstSost.sUefCurInput:// НВ - напряжение //U_HF
                    // Any non-empty frequency-dependent table takes over HF voltage correction
                    // completely. The range argument is not passed on, because
                    // CorrectParametr_UF_NEW reads the range from the parent's ADC2 settings.
                    if ((Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo > 0 && Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo != null) ||
                        (Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid > 0 && Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid != null) ||
                        (Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi > 0 && Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi != null))
                    {
                        return CorrectParametr_UF_NEW(ref dParam, Pribor);
                    }
                    // Without a second HF-voltage range, both low and mid requests are served by
                    // the high table.
                    if (haveHF_2_Predel == false)
                    {
                        if (Predel_ == (byte)syrefen_const.diap.Diap_mid || Predel_ == (byte)syrefen_const.diap.Diap_lo)
                            Predel_ = (byte)syrefen_const.diap.Diap_hi;
                    }
                    curkForAcDc = Koef.Koef_ADC2_U_HF;
                    break;
                case (byte)syrefen_const.ConstSost.sIinput:// НВ - ток   //I_HF
                    curkForAcDc = Koef.Koef_ADC2_I_HF;
                    break;
                default:// по умолчанию
                    // An unknown instrument given explicitly is corrected with U_HF. If no
                    // instrument is known at all, the reading is returned unchanged and dParam is
                    // not written.
                    if (Pribor == syrefen_const.Param_Pribor)
                        return ret;
                    curkForAcDc = Koef.Koef_ADC2_U_HF;
                    break;
            }
            
            // These defaults describe the identity map from 0..1 onto 0..1. When no table is
            // found, the reading passes through unchanged apart from the zero clamp below.
            double X_A1 = 0;
            double X_A2 = 1.0;
            double X_K1 = 0.0;
            double X_K2 = 1.0;

            //выбор массива коэффициентов для корректировки, соответствующий выбранному диапазону
            CalibrKoef[] curkoef = curkForAcDc.Predel_Hi;
            switch (Predel_)
            {
                case (byte)syrefen_const.diap.Diap_lo:
                    if (curkForAcDc.Predel_Lo != null) curkoef = curkForAcDc.Predel_Lo;
                    break;
                case (byte)syrefen_const.diap.Diap_mid:
                    if (curkForAcDc.Predel_Mid != null) curkoef = curkForAcDc.Predel_Mid;
                    break;
                case (byte)syrefen_const.diap.Diap_hi:
                    if (curkForAcDc.Predel_Hi != null) curkoef = curkForAcDc.Predel_Hi;
                    break;
                default:
                    curkoef = null;
                    break;
            }
            
            CalibrKoef kf;

            //нахождение отрезка, к которому относится О_Р
            if (curkoef != null && curkoef.Length > 0)
            {
                // Picks the first segment whose dKmax is at least the reading, or the last segment
                // if the reading is above them all, which then extrapolates. For dKmax values 100,
                // 500 and 1024 and a reading of 300, k=1 fails 300<=100 but finds 300<=500 and
                // stops on the second segment; a reading of 2000 ends on the third.
                kf = curkoef[0];

                for (int k = 1; k < curkoef.Length; k++)
                {
                    kf = curkoef[k];
                    if (dParam <= curkoef[k - 1].dKmax)
                    {
                        kf = curkoef[k - 1];
                        break;
                    }
                    else
                    {
                        if (dParam > curkoef[k - 1].dKmax)
                        {
                            if (dParam <= kf.dKmax)
                            {
                                break;
                            }
                        }
                    }
                }
                X_A1 = (double)kf.Amin;
                X_A2 = (double)kf.Amax;
                X_K1 = (double)kf.dKmin;
                X_K2 = (double)kf.dKmax;

            }

            double Xk1_Xk2 = X_K2 - X_K1;

            // A segment narrower than 0.001 raw units can't be inverted, so the result becomes
            // ERROR_CORRECT instead of a division by almost zero.
            if (Math.Abs(Xk1_Xk2) > 0.001)
            {
                // Linear map of the raw reading: Amin 0, Amax 10, dKmin 0, dKmax 1024 and dParam
                // 512 give 0 + 10*512/1024 = 5.
                ret = X_A1 + ((X_A2 - X_A1) * (dParam - X_K1)) / Xk1_Xk2;
                if (ret < 0)
                { // корректировка нуля
                    ret = 0;
                }

            }
            else
            {
                ret = Constants.ERROR_CORRECT;
            }

            // The corrected value is written back through ref as well as returned, also when it is
            // ERROR_CORRECT.
            dParam = ret;
            return ret;
        }

        /// <summary>
        /// Corrects an HF voltage reading by interpolating twice: in frequency, between two
        /// calibration points of the chosen table, and in amplitude, within the matching segment of
        /// each point. Every failure, including a null or wrongly typed parent or an empty table,
        /// is caught and gives ERROR_CORRECT.
        /// </summary>
        private double CorrectParametr_UF_NEW(ref double dParam, byte pribor = syrefen_const.Param_Pribor)
        {
            double ret = Constants.ERROR_CORRECT;
            try
            {
                PARAMETRS_Generator1 pg1 = ((RetomHF64_Parameters)parent).Gen1.ParamGen;
                // The frequency comes from the parent's first generator; if dFreq1 has no value,
                // the thrown exception ends in ERROR_CORRECT.
                double freq = (double)((RetomHF64_Parameters)parent).Gen1.ParamGen.dFreq1.Value;


                // When bRegim equals Reg_GEN.Imit or the generator is off, the fixed frequency
                // 250001 is used for point selection instead.
                if (((RetomHF64_Parameters)parent).Gen1.ParamGen.bRegim == (byte)syrefen_const.Reg_GEN.Imit)
                {
                    freq = 250001;
                }
                if (((RetomHF64_Parameters)parent).Gen1.ParamGen.bOn.Value == false)
                {
                    freq = 250001;
                }


                // The range comes from the parent's ADC2 bPredel, not from bPredel_Tek. Without a
                // second HF-voltage range, the high table is forced.
                byte predel = ((RetomHF64_Parameters)parent).ADC2.ParamADC.bPredel.Value;
                if (((RetomHF64_Parameters)parent).ChecADC2_2Predel_Uвч(null) == false)
                {
                    predel = (byte)syrefen_const.diap.Diap_hi;
                }
                // выбор массива
                CalibrKoefFU[] curkcard = Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi;
                // Predel_Hi stays selected when the chosen array is null or the range value is not
                // low, mid or high.
                switch (predel)
                {
                    case (byte)syrefen_const.diap.Diap_lo:
                        if (Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo != null) curkcard = Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo;
                        break;
                    case (byte)syrefen_const.diap.Diap_mid:
                        if (Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid != null) curkcard = Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid;
                        break;
                    case (byte)syrefen_const.diap.Diap_hi:
                        if (Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi != null) curkcard = Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi;
                        break;
                }

                // выбор точки
                CalibrKoefFU fu_ = curkcard[0];
                // fu_ and fu__ both start at the first entry, and fu_ has its Freq set to 0.
                fu_.Freq = 0;
                CalibrKoefFU fu__ = curkcard[0];
                // The loop has no break: while freq is above fu__.Freq the pair advances, stopping
                // once fu__.Freq reaches freq, or on the last two entries if freq is beyond them
                // all. For points at 1000, 5000 and 20000 and freq 8000, i=0 moves to the pair
                // (first, 5000) and i=1 moves to (5000, 20000).
                for (int i = 0; i < curkcard.Length - 1; i++)
                {
                    if (freq > fu__.Freq)
                    {
                        fu_ = fu__;
                        fu__ = curkcard[i + 1];
                    }
                }

                //интерполяция качалась отсюда
                double fuY1X1 = 0;
                // This repeats the segment search from CorrectParametr within the lower point's
                // amplitude table; the defaults give the identity map when that table is empty.
                double fuY2X1 = 1;
                double fuY1X2 = 0;
                double fuY2X2 = 1;
                CalibrKoef[] fu_koefU = fu_.koefU;
                if (fu_koefU != null && fu_koefU.Length > 0)
                {
                    CalibrKoef kf = fu_koefU[0];
                    for (int i = 1; i < fu_koefU.Length; i++)
                    {
                        kf = fu_koefU[i];
                        if (dParam <= fu_koefU[i - 1].dKmax)
                        {
                            kf = fu_koefU[i - 1];
                            break;
                        }
                        else
                        {
                            if (dParam > fu_koefU[i - 1].dKmax)
                            {
                                if (dParam <= kf.dKmax)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // fuY1X1 and fuY2X1 receive the output ends Amin and Amax, while fuY1X2 and
                    // fuY2X2 receive the raw ends dKmin and dKmax.
                    fuY1X1 = (double)kf.Amin;
                    fuY2X1 = (double)kf.Amax;
                    fuY1X2 = (double)kf.dKmin;
                    fuY2X2 = (double)kf.dKmax;
                }

                double fuX1Y1 = 0;
                double fuX2Y1 = 1;
                double fuX1Y2 = 0;
                double fuX2Y2 = 1;
                // The same search runs for the upper point fu__: fuX1Y1 and fuX2Y1 take Amin and
                // Amax, and fuX1Y2 and fuX2Y2 take dKmin and dKmax.
                CalibrKoef[] fu__koefU = fu__.koefU;
                if (fu__koefU != null && fu__koefU.Length > 0)
                {
                    CalibrKoef kf = fu__koefU[0];
                    for (int i = 1; i < fu__koefU.Length; i++)
                    {
                        kf = fu__koefU[i];
                        if (dParam <= fu__koefU[i - 1].dKmax)
                        {
                            kf = fu__koefU[i - 1];
                            break;
                        }
                        else
                        {
                            if (dParam > fu__koefU[i - 1].dKmax)
                            {
                                if (dParam <= kf.dKmax)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    fuX1Y1 = (double)kf.Amin;
                    fuX2Y1 = (double)kf.Amax;
                    fuX1Y2 = (double)kf.dKmin;
                    fuX2Y2 = (double)kf.dKmax;
                }

                // Each segment end is interpolated linearly in frequency between the two points:
                // avgX1 and avgX2 are the raw ends, avgY1 and avgY2 the output ends. For freq 8000
                // between 5000 and 20000 the weight is 0.2, so dKmax 1000 and 1100 give avgX2 =
                // 1020, and Amax 10 and 12 give avgY2 = 10.4.
                double avgX1 = (freq - fu_.Freq) * (fuX1Y2 - fuY1X2) / (fu__.Freq - fu_.Freq) + fuY1X2;//из таблиц
                double avgX2 = (freq - fu_.Freq) * (fuX2Y2 - fuY2X2) / (fu__.Freq - fu_.Freq) + fuY2X2;//из таблиц

                double avgY1 = (freq - fu_.Freq) * (fuX1Y1 - fuY1X1) / (fu__.Freq - fu_.Freq) + fuY1X1;//из таблиц
                double avgY2 = (freq - fu_.Freq) * (fuX2Y1 - fuY2X1) / (fu__.Freq - fu_.Freq) + fuY2X1;//из таблиц

                // The reading is then mapped onto the interpolated segment: with raw ends 0 and
                // 1020, output ends 0 and 10.4 and dParam 510, the result is 5.2. There is no zero
                // clamp here, so a negative result is returned as computed.
                double X_AEnd = avgY1 + ((avgY2 - avgY1) * (dParam - avgX1)) / (avgX2 - avgX1);
                dParam = X_AEnd;

                ret = dParam;

                return ret;
            }
            catch (Exception ex)
            {
                return Constants.ERROR_CORRECT;
            }
        }
        
        /// <summary>
        /// Returns true and leaves both ref arguments unchanged.
        /// </summary>
        public bool CorrectF(ref double F, ref double U)
        {
            return true;
        }



    }
}
