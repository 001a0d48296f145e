namespace DrvRetHF64
{
    /// <summary>
    /// Message numbers of the instrument blocks (the message argument of CDrvRetom.ReceiveMsg).
    /// </summary>
    public static class ReceiveData
    {
        public const long T1_OUT1 = 10;     // генератор 1
        public const long T1_ADC1 = 20;     // АЦП1
        public const long T1_OUT2 = 70;     // генератор 2
        public const long T1_ADC2 = 80;     // АЦП2
        public const long T4_IN = 90;       // дискретные входы
        public const long T4_OUT = 90;      // дискретные выходы
    }

    /// <summary>
    /// Clearing the error state of the device; the driver takes no action on it.
    /// </summary>
    public static class _T2K
    {
        public const long T1_COMP = 200;
        public const long COMP_CLEARERRORS = 1;
    }

    /// <summary>
    /// Checks of ADC2 (iCheckPribor of StartIn2 beyond the instruments 0..3).
    /// </summary>
    public static class CT_CHECK
    {
        public const byte CHECK_CT = 4;
        public const byte CHECK_CT_HALL = 5;
        public const byte CHECK_PT_FIXED_CT = 6;
        public const byte CHECK_PT_FIXED_CT_HALL = 7;
    }

    /// <summary>
    /// ADC2 constants used by StartIn2.
    /// </summary>
    public static class ADC2
    {
        public const byte PRIBOR_TZ = 8;
        public const byte PRIBOR_TZ_RSKOMP = 9;

        /// <summary>RMS divider (command 59): 8 with the filter off, 250 with it on.</summary>
        public enum HALL_CT : byte
        {
            DIV_CALC_FREQ = 8,
            DIV_CALC_RMS = 250,
        }
    }

    /// <summary>
    /// ADC2 filter (message 80, command 58).
    /// </summary>
    public enum Filter : byte
    {
        Off = 0,
        On = 1,
        HF = 0,         // с делителем 8 (Uвч, Iвч)
        LF = 1,         // с делителем 250 (Uнч, Iнч)
        Mult103 = 103,  // тип пересчёта proc.ConvertVTodB
        Mult104 = 104,
        FILTER_ACDC = 0,
        FILTER_AC = 1,
    }

    /// <summary>
    /// ADC readings the driver sends (121 ADC1, 180 ADC2): command 35 carries the RMS value.
    /// </summary>
    public enum RetomHF64_ADC_ReadData : long
    {
        SD32_MTD_RETOM_HF64_ADC_READ_SAMPLES = 35,
    }

    /// <summary>
    /// ADC2 AC/DC (message 80, command 1, third parameter; the driver takes it as a byte).
    /// </summary>
    public enum Pribor_ADC2_AC_DC : byte
    {
        AC = 0,
        дцAC_ВН = 0,
        DC = 1,
        ADC2_DC = 1,
    }

    /// <summary>
    /// ADC2 instrument (message 80, command 1, first parameter): 3 - Uвч.
    /// </summary>
    public enum Pribor_ADC : byte
    {
        _750mV = 3,
        ADC2 = 3,
    }

    /// <summary>
    /// Commands of the windows of 014 and 017 (Messages of proc_func_const): where a window sends
    /// to the driver, the number ReceiveMsg handles.
    /// </summary>
    public enum Commands : long
    {
        cStart = 1,
        cStop = 2,
        cSetPredelADC1 = 15,
        cSetT_onFreqMeter = 21,         // входное сопротивление
        cSetFreqGen = 22,
        cSetAmplGen = 24,
        cSetT_offGenerator = 29,        // выход 75/600 Ом
        cSetPhaseGen = 30,
        cGetAmplFreq = 45,              // запрос данных
        cGetRMSCount = 48,
        cClearBuffer = 52,
        cMakeZero = 55,
        cSetCountRegistrGetRMS = 56,
        cSetFilter = 58,
        cSetDecimation = 59,
        cStartGetRMS = 60,
        cSetPeriodGetRMS = 63,
        cSetSynchro = 67,
        cStartCycleRMS = 901,
        cStopCycleRMS = 902,            // стоп опроса
        cCommand3RclbkInputKanalActiv = 35, // показания 121/180
        COMMAND_DEVELOPER_INFO = 1,     // строка в журнал (10001)
        COMMAND_TEK_ADC_INWIN20 = 35,   // показания 121/180
        COMMAND_CHANGE_TURN_SOURCE_INWIN00 = 2,     // генератор 2 выкл
        COMMAND_CHANGE_F_GENERATOR_INWIN00 = 22,
        COMMAND_ROLLBACK_ATTENUATOR_INWIN00 = 31,
        COMMAND_RETOM_COMMAND_OFF_POWER_INWIN33 = 33,
        COMMAND_CHANGE_U_GENERATOR_INWIN00 = 34,
        // the AX window and check_15 (the numbers afc_t, Oscil_IN1 and 011 check_09_пуск_NORM write for the same messages)
        cRecord1DataExlRclbk = 1,                   // строка в журнал (10001)
        cCommand1RclbkInputKanalActiv = 77,         // генератор установлен (111/77)
        cStartAfterLabelWarningFirstClbk = 100,     // перепроверка предела (10001/100)
        COMMAND_PERIOD_TIME_INWIN00 = 45,           // запрос данных АЦП2 (80/45)
        COMMAND_CLOSE_INWIN32 = 75,                 // генератор 2 (переменка) отработал (171/75)
    }

    /// <summary>
    /// Bits of the discrete outputs K1/K2 in proc.SetBit/GetBit numbering.
    /// </summary>
    public static class RT_BIT
    {
        public const int BIT_1 = 1;
        public const int BIT_2 = 2;
    }

    /// <summary>
    /// Messages the driver sends about itself.
    /// </summary>
    public static class CEE
    {
        public const long RECEIVED_MESSAGE = 10001;     // строка в журнал
        public const long COUNTER_DATAADC1 = 140;       // счётчики пакетов
        public const long CONTROL_ACTION = 10029;     // link check: no window reads it

        public enum CONTROL_ACTION_COMMAND : long
        {
            GetSync_DistanceToTheSpotTarget = 1,
            GetStatusNS6 = 2,
            SendEventBadCommunicationWithRET = 101,     // связь потеряна (10001/101 главного окна)
            SendEventOKCommunicationWithRET = 100,      // связь есть (10001/100)
            COUNTER_DATAADC1 = 994,
        }
    }

    /// <summary>
    /// Codes (byte 1) of the device's data series packets, block 0x08.
    /// </summary>
    public enum CommandsStart : byte
    {
        CMD_READ_CONFIDSTATE = 0x19,
        CMD_READ_CONFIDSTATE_OUTER = 0x92,      // последний пакет серии
    }

    /// <summary>
    /// Commands of message 10001 the driver sends.
    /// </summary>
    public enum RetomSend
    {
        SET_LOG_IN_ROW = 1,     // строка в журнал
        GET_Adapters = 105,
    }

    /// <summary>
    /// Licence events: index of the expiry slot in the witness date block (btSP_DATE), read in
    /// slot order (block k, value 1 and 3).
    /// </summary>
    public enum RetEvents
    {
        Tohk = 0,
        Tohn = 1,
        Uhk = 2,
        Uhn = 3,
        Knagk = 4,
        Knagn = 5,
        Pno = 6,
    }

    /// <summary>
    /// Registry slots (proc.SetReesterData/GetReesterData).
    /// </summary>
    public enum TypeBin : byte
    {
        koef_read = 54,     // последний загруженный файл коэффициентов
    }

    /// <summary>
    /// Checked devices (017 CDev1_Par): the ADC2 ones are 0..3, UPKC goes through ADC1.
    /// </summary>
    public enum PriborName : byte
    {
        PVZU_E = 0,
        PVZU_LIGHT = 1,
        PVZ_90M = 2,
        PVZL = 3,
        UPKC = 4,
    }
}
