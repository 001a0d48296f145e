namespace DrvRetHF64
{
    /// <summary>
    /// Codes of ADC2 correction: instrument, AC/DC kind, range, generator 1 mode. The numbers are
    /// the ones the driver stores in PARAMETRS_ADC2 (see GetNamePribor/GetNamePredel).
    /// </summary>
    public static class syrefen_const
    {
        /// <summary>ParamADC.bPribor</summary>
        public enum ConstSost : byte
        {
            sUefInput = 0,      // Uнч
            sTokInput = 1,      // Iнч
            sIinput = 2,        // Iвч
            sUefCurInput = 3,   // Uвч
        }

        /// <summary>ParamADC.bPribor_AC_DC for voltage (1 - DC, StartIn2 sends S_DC)</summary>
        public enum AC_or_DC : byte
        {
            AC = 0,
            DC = 1,
        }

        /// <summary>ParamADC.bPribor_AC_DC for current</summary>
        public enum I_AC_DC : byte
        {
            I_AC = 0,
            I_PDC = 1,
            I_MDC = 2,
            I_AC_PDC = 3,
        }

        /// <summary>ParamADC.bPredel / bPredel_Tek</summary>
        public enum diap : byte
        {
            Diap_lo = 1,
            Diap_hi = 2,
            Diap_mid = 3,
        }

        /// <summary>Gen1.ParamGen.bRegim (0 - синусоида, 1 - прямоугольник, 3 - два синуса)</summary>
        public enum Reg_GEN : byte
        {
            Imit = 2,
        }

        /// <summary>Default argument: take the instrument from ParamADC.</summary>
        public const byte Param_Pribor = 0xFF;
        /// <summary>Default argument: take the range from ParamADC.</summary>
        public const byte Param_Predel = 0xFF;
    }
}
