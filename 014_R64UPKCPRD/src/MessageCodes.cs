namespace R64_UPKC_PRD
{
    /// <summary>
    /// Message groups of check_15_2 (named by it alone): the ADC1/ADC2 readings (121/180, as check_15's
    /// MESSAGE_RETOM_COMMAND_ANSWER_ADC1/2), the log line (10001 with command 1), generator 2 (70) and the ADC2 request (80).
    /// </summary>
    public static class Messages2
    {
        public const long msgSignal = 121, msgIn2Signal = 180, msgProcessJournal = 10001, msgSet = 70, msgSetF = 70, msgGetIn2Signal = 80;
    }

    /// <summary>Commands of check_15_2 with Messages2.msgSet/msgSetF/msgGetIn2Signal: 34 the generator 2 level (as SendMsg(70, 34, U)).</summary>
    public static class Set
    {
        public const long dgen_f = 34, dgen_A = 10141, dgen_out = 10142, DigitalOUT_K2_close = 10143, dc232 = 10144;
    }

    /// <summary>Commands of check_15_2's readings: 35 the ADC RMS answer (DrvRetHF64 CorrectParam.Commands.RECEIVE_DATA).</summary>
    public static class Signal
    {
        public const long msgADC1_RMS = 35, msgADC2_RMS = 35, msgADCs_MKO = 10145;
    }

    /// <summary>Window messages of check_13.</summary>
    public static class cs
    {
        public const long MSG_GOTO_CHECK = 10146, MSG_SEND_VALUE = 10147, MSG_SET_CHECK_STATE = 10148;
    }

    /// <summary>Messages of check_05_a: the start/stop of a measuring thread and a change of the device's presence.</summary>
    public enum MsgType : long { CONSOLE = 10149 }
    public enum MsgCmd : long { THREAD_START = 1, THREAD_STOP = 2 }
    public enum MsgCmdRetomBin : long { DRV_RET_HF64_PRESENT_CHANGE = 10150 }
    public enum MsgCmdRetomKv : long { DRV_RET_HF64_PRESENT_CHANGE = 10151 }
}
