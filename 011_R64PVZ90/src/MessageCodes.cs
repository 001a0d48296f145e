namespace R64_PVZ_90
{
    /// <summary>
    /// Message codes of check_09_пуск (named by it alone); check_09_пуск_NORM (check_09_пуск_NORM.xaml.cs) sends the same
    /// messages as literals: 171/76 the recorder started, 80/45 ADC2 restart, 121 the ADC1 reading, 80 ADC2
    /// (CalcPredelAuto's instrument), 70/34 the generator 2 level, 10009 with 901/902 a step started/stopped.
    /// </summary>
    public static class Msgs
    {
        public const int CDrvRetom_CallBack = 171, CDrvRetom_CallBack_OnChange_StartReg = 76;
        public const int _Const_Stateside = 80, _Modbus_Retom_StartAll = 45;
        public const int CDrvRetom_ADC1 = 121, CDrvRetom_ADC2 = 80;
        public const int _Const_ASDU20 = 70, CDrvRetom_STATE_OUT1 = 34;
        public const int _Const_WriteLog = 10009, DO_START = 901, DO_STOP = 902;
    }

    /// <summary>
    /// Codes of check_09_АПК (the millisecond meter); check_09_возврат (check_09.xaml.cs) sends the same as
    /// literals: 60 with 113/114 the contact set-up, 901 start, 902 stop, 115 the counter request; 160 the
    /// meter's replies (901 measuring on, 114 time measured, 115 the counter); 90/42 the timer period; 190/44
    /// the inputs; 10001/1 the log; 10009 with 901/902 a step started/stopped. The driver query is distinct.
    /// </summary>
    public static class SPConstants
    {
        public const long SP_QUERY_FROM_DRIVER = 10160, QUERY_DRIVER_FROM_CONTROLLER = 1;
        public const long QUERY_TMR_Timer0_0 = 901, QUERY_TMR_Timer0_1 = 114, QUERY_TMR_Timer0_2 = 115;
        public const long SP_QUERY_TO_COMPUTER = 10001, SP_Event = 60, CONTROLLER_DRIVER_REQUEST_TMR_COUNTER = 115;
        public const long CONTROLLER_PRINT_MSG = 44, CONTROLLER_TMR_Timer0_setClockPeriod = 42;
        public const long CONTROLLER_Event_START = 901, CONTROLLER_Event_STOP = 902;
        public const long CONTROLLER_Event_f34_setConfigMSec = 113, CONTROLLER_Event_f35_setConfigMSec = 114;
        public const long CONTROLLER_Event_INDIVIDUAL_PLIS = 901, CONTROLLER_Event_STOP_PVER = 902;
    }

    /// <summary>Commands of check_04_1 with Message.ADC2_FIFO/SendCommand: 901 start, 902 stop (check_04_2 writes 80/901 and 901/902).</summary>
    public enum ExecCmd : uint { START = 901, STOP = 902 }

    /// <summary>
    /// Codes of check_29: 121/180 the ADC1/ADC2 readings with 35 the RMS, 10001/1 the log, 10009 with
    /// 901/902 the check started/stopped; the window's own measuring step is distinct.
    /// </summary>
    public static class CPublicStructAndEnum
    {
        public enum EMessage : long
        {
            EDrvMsgInc_Pribor1_ADC = 121, EDrvMsgInc_Pribor2_ADC = 180, EDrvMsgInc_IzmFunc = 10161,
            EStatusMsgOut_Command = 10001, EDrvMsgOut_Common = 10009,
        }
        public enum EIzmFunc : long { IzmAction = 1 }
        public enum EStatusMsg_Command : long { StatusMsg_Command_StringFormat = 1 }
        public enum EMessage_OutStart : long { EMessage_OutCommon_Start = 901, EMessage_OutCommon_Stop = 902 }
    }

    /// <summary>The driver's reading command of check_29 (35, the RMS value with 121/180).</summary>
    public static class DrvMsgConstants
    {
        public enum Data_PribXX_XCode : long { CodeXX62_Data1_FrqTr1N = 35 }
    }
}

namespace R64_PVZ_90
{
    /// <summary>
    /// Messages check_05_a (brought from 014) listens to: its check_05 tabs report a start/stop as
    /// SendMsg(10005, 901/902, NumProverka) (check_05.cs), so CONSOLE/THREAD_START/THREAD_STOP take those
    /// numbers; the device's presence change is distinct (as in 014).
    /// </summary>
    public enum MsgType : long { CONSOLE = 10005 }
    public enum MsgCmd : long { THREAD_START = 901, THREAD_STOP = 902 }
    public enum MsgCmdRetomBin : long { DRV_RET_HF64_PRESENT_CHANGE = 10150 }
    public enum MsgCmdRetomKv : long { DRV_RET_HF64_PRESENT_CHANGE = 10151 }
}
