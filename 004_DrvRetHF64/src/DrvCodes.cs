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
        public const long CONTROL_ACTION = 10020;

        public enum CONTROL_ACTION_COMMAND : long
        {
            GetSync_DistanceToTheSpotTarget = 1,
            GetStatusNS6 = 2,
            SendEventBadCommunicationWithRET = 106,
            SendEventOKCommunicationWithRET = 107,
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
