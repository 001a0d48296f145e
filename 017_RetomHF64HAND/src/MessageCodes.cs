namespace RetomHF64_HAND
{
    // Codes only the manual-mode windows name. Where a window talks to the driver or to the main window, the
    // member takes the number the driver or another window writes as a literal for the same thing (groups 10
    // generator 1, 20 ADC1, 60 the millisecond timer, 70 generator 2, 80 ADC2, 121 ADC1 replies, 160/190 the timer's
    // and the inputs' replies; 10001/1 the log line; range command 15); registry and temp-file slots lie apart from
    // the slots 0-63 other parts use; the rest are distinct.

    /// <summary>Instrument addresses of the AFC window (uncast message numbers of SendMsg): K2 the ADC2, HDW the ADC1.</summary>
    public static class MsgToAddr
    {
        public const long K2 = 80;
        public const long HDW = 20;
    }

    /// <summary>Return codes of the oscilloscope window's steps.</summary>
    public static class proc_ret
    {
        public const int retOk = 0;
        public const int retError = -1;
    }

    /// <summary>Extension of a saved picture (proc.GetFilename's strExt).</summary>
    public static class DataUserFileType
    {
        public const string defPNG = "png";
    }

    /// <summary>The start type of the manual mode (proc.iTypeStartProg).</summary>
    public static class enumTypeStartProg
    {
        public const short typeStartProgManual = 1;
    }

    /// <summary>
    /// Messages of the selective voltmeter (ADC1): Message.Command is the driver's ADC1 group with its commands as
    /// Oscil_IN1 and mult_in_1_freq send them (20/55, 903, 53, 15, 56, 21, 60, 63, 1, 48, 49, 2, 25/45, 24, 67);
    /// StatusMessage/SendToWP the log line, 10001/100 the driver's range re-check; ClientMessage the driver's ADC1
    /// replies (121/50, 121/905, 121/84) and the notice the input-1 windows exchange about input resistance and
    /// range (121/21, 121/15); SystemMessage/SetConverterGetData the main window's converter refresh (1/68);
    /// Group/Test the arguments of CorrectParam.CalcPredelAuto for the ADC1 voltage.
    /// </summary>
    public static class Types
    {
        public const long TRH_GENERATOR = 70;

        public static class Message
        {
            public const long Command = 20;
            public const long StatusMessage = 10001;
            public const long ClientMessage = 121;
            public const long SystemMessage = 1;
        }

        public static class Commands
        {
            public const long SendToWP = 1;
            public const long SetPredelOld = 15;
            public const long ClientGetBuffer = 1101;
            public const long ClientWriteGetBuffer = 100;
            public const long SetConverterGetData = 68;
            public const long TimeoutGetData = 84;
        }

        public static class Command_Command
        {
            public const long SetPredel = 15;
            public const long SetFreqSample = 56;
            public const long SetFilter = 63;
            public const long SetR = 21;
            public const long BuferforSend = 24;
            public const long ForceData = 45;
            public const long KalibrovkaPoNul = 55;
            public const long ReceiveDataCommand = 25;
            public const long ScanForMode = 60;
            public const long SetInfo = 67;
            public const long SetInputActiv = 1;
            public const long SetInputDisactiv = 2;
            public const long SetT = 53;
            public const long StartReceiveData = 50;
            public const long SwitchFromAllAdcGetData2 = 903;
            public const long circle_time = 48;
            public const long endRetornData = 905;
            // Packet codes of block 8 (byte 1 of a raw packet), apart from the timer's 0, 1 and 4.
            public const long ns_ex_fr_tr = 2;
            public const long ns_ex_fr_tr2 = 3;
        }

        public static class Message_Command
        {
            public const long CirclePribor = 49;
            public const long Exclusive = 1132;
        }

        public static class Group
        {
            public const long Selvol = 20;
        }

        public static class Test
        {
            public const long test_ADС_U = 4;
            public const long test_ADС = 1141;
        }
    }

    /// <summary>Generator 2 commands of the driver's group 70: 22 the frequency, 24 the AC level, 2 off (as the DC window sends it).</summary>
    public enum CommandsToPribors : long { CMD_SET_FREQUENCY_13btn = 22, CMD_SET_VOLTAGE_6btn = 24, CMD_INIT_STRUCT_16btn = 2 }
    /// <summary>Generator 2's answers on 171: 1 with 101 a failed command or the main window's switch-off, 75 the AC run's report (76 the DC one's).</summary>
    public enum CommandsFromPribors : long { CMD_ERR_CONNECT = 1, CMD_GET_FILTRS = 75 }
    public enum CommandsToSave : long { CMD_SETTINGS = 1 }
    public enum Errors : long { ERR_WRITE_EVENT = 101 }

    /// <summary>Generator 1 commands (message TYPEWND.WND_HAND): the driver's group 10 cases.</summary>
    public enum ParamFromMediator : long
    {
        GENERATOR_FREQ = 22, GENERATOR_FREQ2 = 23, GENERATOR_VOLTAGE = 24, GENERATOR_REGIM = 30, GENERATOR_MANIPULATION = 113,
        GENERATOR_INITIALIZATION = 31, GENERATOR_OFF = 2, USER_CHANGE_MANIPUL = 88,
    }
    /// <summary>The driver's alarms on 102: 118 an overheated block (its byte, 4 the HF generator), 124 external voltage on output 1.</summary>
    public enum MessageClassHandToHand : long { GEN1_MSG_CHECK_OVERHEAT = 124, GEN_CHECK_DATA = 118 }
    /// <summary>Generator 1's answers on 111: 1 with 101 a failed command or the main window's switch-off, 9 the attenuation.</summary>
    public enum MessageBoxStandart : long { ERROR_MSG = 1, BIT_RETOM_STOP_MSG = 1222, MESG_PARAM_ATT_RETOM_HF_CMD = 9 }
    public enum ERROR_WND_TYPE : long { ERROR_WND_TYPE_EXT_POWERRRR = 101 }
    public enum TIMER_ACTION : long { TIMER_ACTION_ON = 1241, TIMER_ACTION_OFF = 1242 }

    /// <summary>The generator check: the millisecond timer's driver group (60, command 115 reads the time) and the log.</summary>
    public enum wMessage : long { MESSAGE_TO_DRVRETHF64 = 60, MESSAGE_RECEIVE_LOG_ADD_STRING = 10001 }
    public enum IOcmd : long { InPortSetBitOut = 44 }
    public enum CMD_INPUT : long { GET_INPUT = 1261 }
    /// <summary>The millisecond timer's replies from the driver: 160 the timer (113/114/115/902), 190 the digital inputs (44).</summary>
    public enum CALLSETTINGS : long { FIRM = 190, ODA = 160 }

    /// <summary>
    /// AFC window. CMD_FORM_GENERATOR_CHECK_CHANGE: the data request (45) once the generator is set, as afc_t sends it.
    /// ComSendReadPredel: the instrument whose range CorrectParam.CalcPredelAuto picks (80 ADC2, 20 ADC1).
    /// CmdRout/CmdRin/Cmd_CK: the generator output, meter input and cable choices (0 = no cable);
    /// Pribor_*: range 0 is auto, 2 the default range; generator 1 mode 0 is one frequency.
    /// </summary>
    public enum ComToFormPrMessage : long { CMD_FORM_GENERATOR_CHECK_CHANGE = 45 }
    public enum ComSendReadPredel : long { CMD_SEND_READ_PREDEL_ADC = 80, CMD_SEND_READ_PREDEL_PRIBOR = 20 }
    public enum CmdRout { WholeCycle = 0, FormerCycle = 1, LatterCycle = 2 }
    public enum CmdRin { U_Balanced = 0, U_Unbalanced = 1 }
    public enum Cmd_CK { CK_INT = 0 }
    public enum Pribor_Gen_Regim { GEN_GET = 0 }
    public enum Pribor_ADC2_Predel { AUTO = 0 }
    public enum Pribor_ADC1_Predel { HI = 2 }
    /// <summary>Index of the AFC chart's series.</summary>
    public enum Graphes_AFC { COMMON = 0 }

    /// <summary>
    /// The AFC views (iTypeView) and the proc.ConvertVTodB type codes their points and the generator level carry
    /// (AFC.MessagesAndGraph.cs pairs each view with a code: volts 0 or dB 6, dBm 4, dBn 3).
    /// </summary>
    public enum TypeViewAFC { TO_MILLI_VOLTS = 0, TO_DBM = 1, TO_DBN = 2, TO_DB = 3 }
    public enum typePoints : byte { ModuleAlpha_dB_V = 0, Extraction = 3, Phase_Fi = 4, ModuleAlpha_dB_mV = 6 }
    public enum BoxForCallDiagram : byte { OutputIzmeritel = 3, NumberGenerator = 4 }

    /// <summary>RZ window: the checked device's attenuator and input/output types.</summary>
    public enum ETypeAtt { att_un_avpa1 = 1, att_un_avpa2, att_un_avpa3, att_un_avpa4, att_un_anka_avpa1 }
    public enum PRD_RETOMHF64_TYPE { PRD_HF64_U = 0, PRD_HF64_I, PRD_HF64_UF, PRD_HF64_UFD, PRD_HF64_RIZM }

    /// <summary>Registry slots (proc.Get/SetReesterData, GetFilename) and temp-file folders (CheckCreateTmpFile, TypeDG).</summary>
    public enum E_PROG_TYPE : byte { RZ_PROG = 70, SETPICTURE_PROG = 71 }
    public enum RDGeneralPar : byte { RGP_AX_LastFilenameGraphAX = 72, RGP_AX_LastFilenameGraphAXpicture = 73, RGP_AX_DirTableGraphWord = 7 }
    public enum RDCommon : byte { RG_Dir_TableGraph_StartUp = 0 }
    public enum E_SAVE_PICTURE_PROG : byte { MAIN_PROG = 0 }
    public enum E_TYPEGRAPH : byte { RZ_RETOMHF64_PROG = 5 }
    public enum RegesterItems : byte { Возвр_ФП_Zвх_линия_RZ = 8 }
}
