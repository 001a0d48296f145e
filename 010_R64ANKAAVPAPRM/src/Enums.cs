namespace R64_ANKA_AVPA_PRM
{
    // Addresses and commands check_35 names; the numbers are those check_34 (the same measurement
    // on the line filter) and check_12 write as literals for the same messages (as in part 009).
    public enum _Command : long { CardMig = 10001, ADC1 = 20, RetomCW = 26, MCU = 90, Retom = 121, Multimetr = 180, NI_USB = 190 }
    public enum CommandMCU : long { SetState_Izmeritel = 39 }
    public enum PinOut { TumblerK1 = 1 }
    public enum TimerADC : long { NumberOut = 53, GetImpuls = 56, SetCount = 903 }
    public enum PredelVchADC : long { SetPredelIn = 15 }
    public enum TypeStrobe : long { SetTypeStrobe = 21 }
    public enum SettPoints : long { DeleteAllPoints = 60 }
    public enum GetModul : long { OscilCicl_1 = 1, OscilStop_1 = 2, Amplituda1 = 35, OscilOdnokr_1 = 48, OscilSendData = 49, Source_1_IzmeritelTek = 50, Source_1_modul_Oscil = 905 }
    public enum TypePredel : long { Perem_IN = 20 }
    public enum GetStateHardware : long { State_Hardware_PRM = 44 }
    public enum PinIN_State : long { D1_State = 1, D2_State = 2 }
    public enum Predel : byte { _1 = 1, A = 2 }
    public enum TypeReestr : byte { ReesterGraph = 3 }
    /// <summary>Measuring input of check_35.</summary>
    public enum SourceIzmerenie : byte { KartMIG = 0, Vizir3D1 = 1, Vizir1M1 = 2, Vizir3D1_AS = 3, Vizir1M1_AS = 4 }
}

namespace R64_ANKA_AVPA_PRM
{
    // Messages and commands check_34 names, passed to SendMsg(long, long, ...) as they are; the numbers
    // are those check_35 (the same measurement) sends for the same steps.
    public static class tMessages
    {
        public const long COMMON_MSG1 = 20, Pribor01_COMMON_MSG = 90, MAIN_GROUP_MSG1 = 10001;
    }

    public static class tCommand
    {
        public const long оповещение = 1, START_ADC1 = 1, STOP_ADC1 = 2, SET_PRED_1 = 15, SET_SINHR_OSCIL_1 = 21,
            VERSION_EXCHANGE = 26, ADC1_DAN1 = 35, TABLO = 39, GET_DATA_GIST_1_ODN = 48, SET_BUSY_GIST = 49,
            SET_PERIOD_GIST_1 = 53, GET_ALL_DATA_1 = 56, SET_START_GIST = 60, SET_NKOL_PER = 903;
    }

    public enum CommandInput : long { GetOptionLot = 44 }
}

namespace Automation
{
    /// <summary>
    /// Message and command numbers check_34 uses in case labels (check_35: 121/905 the oscillogram
    /// data, 190 the state of the discrete inputs).
    /// </summary>
    public static class BaseObject
    {
        public const long message_ndp_data_user_to_232 = 121, user_command_get_92 = 905,
            message_check_in_pult_to_outside_handler_D = 190;
    }
}

namespace R64_ANKA_AVPA_PRM
{
    // Messages and commands check_32 names (the numbers the same file writes as literals for the
    // same device: 20/49 the data request, 10001/1 the debug window; as check_35 for the replies).
    public enum MessageType : long { CDRVRETOM = 121, CIZMERITEL = 180, CDIGITAL_IN = 190, MessageViewer = 10001 }
    public enum MessageViewer : long { DebugMsg = 1 }
    public enum CommandType : long { RMS2 = 35, TEST_STATUS = 44, START_ADC1 = 50, RMS = 905 }
}

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>Record type of the graph control in check_24 (check_28 and check_37 set 3 for the same graph).</summary>
    public enum REGIM_WORK_GRAPH : byte { PRM = 3 }
}
