/*
 * Parameter set of the second ADC channel, with nullable fields and two helpers that turn the code
 * bPribor and the current range code bPredel_Tek into short display labels.
 */
using System;
using proc_func_const;

namespace DrvRetHF64
{
    public struct PARAMETRS_ADC2
    {
        public Double? dFreq, dVoltage;
        public byte? bRin, bPredel, bPredel_Tek;//3
        public byte? bPribor, bPribor_AC_DC;//2
        public UInt16? bDiv_Oscil, bDiv_Calc_Freq, bDiv_Calc_RMS, bRegim_Measure;//4
        public Double? dTimeIzmer;//1

        /// <summary>
        /// Codes 0 to 3 map to the four labels; null or any other code gives "NAN".
        /// </summary>
        public string GetNamePribor()
        {
            string Name = "NAN";

            switch (bPribor)
            {
                case 0: Name = "Uнч"; break;
                case 1: Name = "Iнч"; break;
                case 2: Name = "Iвч"; break;
                case 3: Name = "Uвч"; break;
            }
            return Name;
        }
        /// <summary>
        /// Same mapping as the first channel: 1 Lo, 2 Hi, 3 Mid, otherwise "NAN".
        /// </summary>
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
}
