namespace R64_PVZU_E
{
    /// <summary>
    /// Message groups of the panel and check_09_возврат (named by them alone). 011's check_09_возврат is the same
    /// procedure with literals: 10001/1 the log, 60 to the millisecond meter (115 the counter request), 160 the
    /// meter's replies, 171/76 a generator command done, 190/44 the inputs, 10009 with 901/902 a step
    /// started/stopped; 10001/69 and 10001/70 set the instruments passive/active around the check dialog.
    /// The rest are distinct.
    /// </summary>
    public static class MessageType
    {
        public const long MS_10001_RULLBACK_PROGRESS_VALUE = 69, MS_10001_PROGRESS_STOP = 70;
        public const long MS_20_DEBUG_SHOW_MESSAGE = 10001, MS_20_DEBUG_SHOW_MESSAGE_SHOW = 1;
        public const long MS_60_SEND_NEW_COMMAND_TO_SP = 60, MS_60_SEND_NEW_COMMAND_TO_SP_GET_IZM = 115;
        public const long MS_60_SEND_NEW_COMMAND_TO_SP_CHANGE_DEFAULT_PROVERKA = 10060;
        public const long MS_06_ANSVER_ON_SEND_PARAM = 160, MS_24_RET64_УСТАНОВЛЕНО_ОКОНЧАНИЕ_ВЫПОЛНЕНИЯ_КОМАНДЫ = 171;
        public const long MS_24_RET64 = 190, MS_24_RET64_IN = 10190, MS_24_RET64_IN2 = 44;
        public const long MS_09_BYTE_TO_BYTE = 10009;
    }

    /// <summary>
    /// Message codes of check_09_пуск (brought from 011 with it; 011 writes them so): 171/76 the recorder started,
    /// 80/45 ADC2 restart, 121 the ADC1 reading, 80 ADC2 (CalcPredelAuto's instrument), 70/34 the generator 2
    /// level, 10009 with 901/902 a step started/stopped.
    /// </summary>
    public static class Msgs
    {
        public const int CDrvRetom_CallBack = 171, CDrvRetom_CallBack_OnChange_StartReg = 76;
        public const int _Const_Stateside = 80, _Modbus_Retom_StartAll = 45;
        public const int CDrvRetom_ADC1 = 121, CDrvRetom_ADC2 = 80;
        public const int _Const_ASDU20 = 70, CDrvRetom_STATE_OUT1 = 34;
        public const int _Const_WriteLog = 10009, DO_START = 901, DO_STOP = 902;
    }

    /// <summary>Commands of check_09_возврат: 160 with 114 time measured, 115 the counter, 902 (011 ignores it); 171 with 76.</summary>
    public static class Command
    {
        public const long MS_GetParam_09 = 114, MS_Return_09 = 115, MS_Send_09 = 902;
        public const long MS_SendToRetomFrequencyKey_Return = 10161, MS_SendToRetomAmplitudeKey_Return = 10162;
        public const long MS_SetFreqAndSendOneFreq_Started = 76;
    }

    /// <summary>The pause slice of check_09_возврат's waits (011 writes proc.ThreadSleep(500, 50)).</summary>
    public static class ConstantsCH
    {
        public const int ZAPAS_MSEC_IDLE_WAIT_ANSVER = 50;
    }

    /// <summary>
    /// Codes of check_12 (it writes the same as literals in places: 20/15 the ADC1 range, 20/56, 10001/1 the log):
    /// 121/180 the ADC1/ADC2 readings with 35 the RMS, 190/44 the inputs, 45 the data request.
    /// </summary>
    public static class DrvRetomConstants
    {
        public const long patternAmpl1 = 121, patternAmpl2 = 180, Irms = 35, patternPrintDebug = 10001;
        public const long patternDigital_IN = 190, c_RECEIVE_DATA = 44;
    }

    public static class RetomCommandID
    {
        public const long c_REQUEST_DATA = 45;
    }

    /// <summary>
    /// Codes of check_13, the same as check_12's: 10001 the log (with command Ch13 = 1), 20/80 ADC1/ADC2
    /// (CalcPredelAuto's instrument), 121/180 the readings, 190/44 the inputs, 15 the ADC1 range, 56 with 48u,
    /// 45 the data request, 80/1 the ADC2 setting.
    /// </summary>
    public static class SD32_MTD_MSG_INSERT
    {
        public const long R64_PVZU_E = 10001, RetomHF64_Ch1x = 20, RetomHF64_Ch2x = 80, RetomHF64_Msg = 190;
    }

    public static class SD32_MTD_MSG_RETOM_SOURCE
    {
        public const long Ch1 = 121, Ch2 = 180;
    }

    public static class SD32_SPI_TFR_RETOM
    {
        public const long XxADCx_ParamADC = 15;
    }

    public static class SD32_MTD_MSG_RETOM_AXE_SOURCE
    {
        public const long Ch1_STATE_MEASURING = 56, AMPL_D1_READ_START = 45;
    }

    public static class SD32_MTD_RETOM_AMPL_AXE_SOURCE
    {
        public const long Ch12_Start_Again = 45;
    }

    public enum SD32_MTD_RETOM_HF64_ADC_WRITE : long { SD32_MTD_RETOM_HF64_ADC_WRITE_SAMPLEDATA = 1 }

    public enum SD32_MTD_RETOM_HF64_DIGITAL_READ : long { SD32_MTD_RETOM_HF64_DIGITAL_READ_IN = 44 }

    /// <summary>check_13's slots: Param1 (the frequency) and Param6 (the threshold); Ch13 is also its log command (1).</summary>
    public partial class check_13
    {
        private const int Ch13 = 1, Ch16 = 6;
    }
}

namespace Communications.Driver
{
    /// <summary>check_09_возврат's step start/stop report with 10009 (011 writes 901/902).</summary>
    public static class Command
    {
        public const long MS_INIT_START_CYCLE_COMMUNICATION = 901, MS_INIT_STOP_CYCLE_COMMUNICATION = 902;
    }
}
