/*
 * Creates the parameter set with no event records, default version numbers and new coefficient
 * blocks, with software debugging and the RGEN11 mode off.
 */
using System;
using System.Windows;
using proc_func_const;

namespace DrvRetHF64
{
    public partial class RetomHF64_Parameters
    {
        public RetomHF64_Parameters()
        {
            btSP = null;
            btSP_DATE = null;
            btTime = null;
            lastRun = null;
            errors_count = null;
            boTimeBad = null;
            boTime_File = null;

            SV = new Version(1, 0, 5); //Версия при которой программа использует только новые Кэф
            HSV = new Version(0, 9, 6);
            HHV = new Version(0, 0, 2);

            initKoef();
            iDebug = 0; //Выключить отладку ПО
            iRgenFull = 0; //Режим работы RGEN11

            bDT_IN1 = 1;
            bDT_IN2 = 1;
            bDT_GEN1 = 1;
            bDT_GEN2 = 1;
        }

        void initKoef()
        {
            // Replaces all five blocks; LoadXmlFileCoef calls this before reading, so any table a
            // file lacks comes from these new objects rather than an earlier load.
            Gen1 = new _Generator1_(this);
            Gen2 = new _Generator2_(this);
            ADC1 = new _ADC1_(this);
            ADC2 = new _ADC2_(this);
            DIGITAL = new _DIGITAL_();
        }

        public bool NeedCorrectKoef()
        {
            return false;
        }
    }
}
