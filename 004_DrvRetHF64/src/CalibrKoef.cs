using System;

namespace DrvRetHF64
{
    /// <summary>
    /// One calibration segment: the raw range dKmin..dKmax maps linearly onto Amin..Amax.
    /// Freq is the frequency the segment was measured at.
    /// </summary>
    public struct CalibrKoef
    {
        public Double Amin, Amax, dKmin, dKmax, Freq;
    }

    /// <summary>
    /// Segments of one calibration frequency.
    /// </summary>
    public struct CalibrKoefFU
    {
        public Double Freq;
        public CalibrKoef[] koefU;
    }

    public struct CalibrKoef_ADC1
    {
        public byte bCount_Koef_Predel_Lo, bCount_Koef_Predel_Mid, bCount_Koef_Predel_Hi;
        public CalibrKoef[] Predel_Lo, Predel_Mid, Predel_Hi;
        public CalibrKoef koefF;
    }

    /// <summary>
    /// Tables of one ADC2 instrument per range.
    /// </summary>
    public struct CalibrKoef_ADC2_U_I
    {
        public byte bCount_Koef_Predel_Lo, bCount_Koef_Predel_Mid, bCount_Koef_Predel_Hi;
        public CalibrKoef[] Predel_Lo, Predel_Mid, Predel_Hi;
    }

    /// <summary>
    /// Frequency-dependent tables of the ADC2 high-frequency voltage per range.
    /// </summary>
    public struct CalibrKoef_ADC2_UF
    {
        public byte bCount_Koef_Predel_Lo, bCount_Koef_Predel_Mid, bCount_Koef_Predel_Hi;
        public CalibrKoefFU[] Predel_Lo, Predel_Mid, Predel_Hi;
    }

    public struct CalibrKoef_ADC2
    {
        public CalibrKoef_ADC2_U_I Koef_ADC2_U_HF, Koef_ADC2_I_HF;
        public CalibrKoef_ADC2_U_I Koef_ADC2_U_LF_AC, Koef_ADC2_U_LF_DC;
        public CalibrKoef_ADC2_U_I Koef_ADC2_I_LF_AC, Koef_ADC2_I_LF_DC_P, Koef_ADC2_I_LF_DC_M;
        public CalibrKoef_ADC2_UF Koef_ADC2_U_HF_new_UF;
    }

    public struct CalibrKoef_GEN1
    {
        public bool boNeedCorrectBefor500Hz, boOld_KoefU_101012;
        public byte bCount_KoefU, bCount_KoefFU;
        public CalibrKoef[] koefU;
        public CalibrKoefFU[] koefFU;
        public CalibrKoef koefF1, koefF2;
    }

    public struct CalibrKoef_GEN2
    {
        public bool boOld_KoefU_AC_111012, boOld_KoefU_DC_111012;
        public byte bCount_KoefU_AC, bCount_KoefU_DC;
        public CalibrKoef[] koefU_AC, koefU_DC;
        public CalibrKoef koefF;
    }
}
