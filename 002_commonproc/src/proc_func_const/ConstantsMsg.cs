namespace proc_func_const
{
    /// <summary>
    /// The message and command codes the parts send through GroupMediator under Constants names.
    /// Where a file elsewhere writes the same message as a literal, the member has that number
    /// (the driver's groups: 20 ADC1, 80 ADC2, 70 generator 2, 121/180 ADC readings with 35 RMS and
    /// 72 frequency, 190 digital inputs with 44, 111/77 "generator settings sent", 10001/1 the log,
    /// a check tab's 901/902 started/stopped report to its wrapper (10003, 10005), 20/55 zero calibration); the rest are distinct.
    /// </summary>
    public partial struct Constants
    {
        #region readings and digital inputs (006, 008, 014 check_17/check_18 give the numbers)
        public const long MSG_DIGITAL_IN_AUTO = 111;
        public const long MSG_INFO_FOR_END_USER_CONTROL = 121;
        public const long DSP_TO_COMPUTER_IZMERENO_PARAMETRU_INPUT_U = 0x23;
        public const long CMD_MC_INFO_REQUESTED_INFORMATION = 72;
        public const long MSG_DSP_TO_COMPUTER = 160;
        public const long THREAD_FROM_UPPER_LEVEL_HARD_Q_CHANNEL_DATA_REDY = 111;
        public const long Command_THREAD_FROM_DEVICE_REPORT = 190;
        public const long CMD_REPORT = 44;
        public const double MS_IN_SECOND = 1000;
        /// <summary>A release build: developer exception boxes (proc.ExceptionProc) stay off.</summary>
        public static bool boProductRelease = true;
        public enum CmdGen : long { Resul_Izm = 35 }
        /// <summary>Registry slots of the last graph file and picture (proc.Get/SetReesterData).</summary>
        public enum Reestr : byte { Last_Path_Graph = 43, Last_Path_Picture = 44 }
        /// <summary>Indexes in the graph control's model: axis 0 is the value (Y) axis, 1 the frequency (X) axis.</summary>
        public enum GRAPH_WITH_Y_AXES_TYPE { __VOLTAGE_ = 0, __FREQUENCY_ = 1 }
        /// <summary>The series the check draws (its one series).</summary>
        public enum SERIES_WITH_NUMBER { __CURRENT_VOLTAGE_ = 0, __CURRENT_PRESET__0V5_50__ = 0 }
        #endregion

        #region 011: millisecond-meter modes (MSec_Param.bType; 017 check_gen sets the same modes as 0, 1, 3, 4)
        public const byte msec_atten = 0, msec_real = 1, msec_oldelay = 3, msec_med = 4;
        #endregion

        #region 012 (check_33, check_34_2)
        public const long ADC1 = 20, ADC2 = 80, C_paramADC = 20, C_paramADC_2 = 80;
        public const long C_PLATA_21 = 121, C_PLATA_42 = 180, ADC_RMS_ID = 35, C_paramADC_GMP = 35;
        public const long ADC_START_ID = 901, C_START = 901, C_STOP = 902, C_PLATA_3 = 10003;
        public const long ADC_SET_PREDEL_ID = 15, C_setPredel = 15, C_ReStart_one = 56;
        /// <summary>CalcPredelAuto's wParam: 4 the ADC1 voltage, 2 the ADC2 current.</summary>
        public const long ADC2_SET_PREDEL = 4, UPR_COMMON = 4, ADC1_SET_PREDEL = 2, UPR_ADC2 = 2;
        public const byte CoeffD1D2 = 3;
        public const int IntervalCorrectionADC1 = 500;
        public const uint DEL_MSG_BOX = 10000;
        #endregion

        #region 013 (check_08, check_10_new, check_11, check_13)
        public const long SLOT_ADC_1 = 121, CMD_MEASURE_ADC_RMS = 35, SLOT_CLIENT_1 = 190, CMD_IN_DIGIT = 44;
        public const long SLOT_SP = 70, CMD_AMPL_SET_UROV = 34, SLOT_ORION_PRO = 20, CMD_BATCH_ASK2 = 60, WM_BLOCK = 901;
        public const long msg_P_I1_ = 121, msg_P_I2_ = 180, cmd_GetAmperage_ = 35, msg_P_S2 = 190, cmd_ReadDIn2 = 44;
        public const long msg_P_SS = 70, cmd_WriteSS = 34, msg_P_GEN = 70, cmd_WriteGen = 1;
        public const double VALUE_ITERVAL_WAIT_MAX = 5;
        public const uint MESSAGE_BOX_EX_WAIT_MS = 10000;
        public const string datalog_directory = "dynamics", retomhf64_directory = "retomhf64", temp_directory = "temp";
        #endregion

        #region 010 (check_24, check_26, check_36)
        public const long Mega50 = 0, Mega50U = 0, gen1 = 1;
        /// <summary>The window's own step message (sent to itself).</summary>
        public const long Get1_00_UST = 100000;
        public const long Get2_02_RING = 111, Dev1_02_RING_MEGA50 = 180, Dev2_01_EXT = 80, Dev2_02_ANY_MEGA50 = 60;
        public const long Terminal = 10001, NameTerminal = 0, NUM_EVENT_Log = 10001, GROUP_SetData = 20;
        public enum CodeCommand : long
        {
            MSG_OUT1 = 24, SND_DEV2_01_EXT_READ_ADC4_F = 45, SND_DEV2_01_EXT_SOURCE_2 = 901, SND_DEV2_02_RING_READ_IN = 77,
            SND_IN_IN1 = 44, SND_NAME_MODUL = 1, SET_GEN1_PERIOD = 115,
        }
        public const long TAG_100000_Message = 100000, TAG_10001_Message = 10001, TAG_1_msgError = 1, TAG_24_SetGen_Out_Gen_UL = 24;
        public const long TAG_45_StopIn = 45, TAG_49_UpdateRetom = 49, TAG_77_UpdateAfterDelay = 77, TAG_80_onStart = 80;
        public const long TAG_111_SetValueEditItem = 111, TAG_180_ValueParamRetom = 180, TAG_190_AsyncEventFromDevice = 190;
        #endregion

        #region 017 (check_test_gen1_in1, RZ.Messages, Mult_In_1_U_new)
        public const long MSG_WIN = 10005, CMD_START = 901, CMD_STOP = 902;
        public const long mExecution = 111, cSendedAll = 77, mMetr1_report = 121, cs_RMS = 35, cmSetGen = 72;

        public enum MessagesBetweenModules : long
        {
            MB_CONTRLOL = 10001, Сommon_Msg = 20, MB_Datchik = 20, MB_Датчик = 20, MB_Охранение_нуля = 20,
            MB_RETOM_INFORMATION = 10001, MB_Изм_U_ADC1 = 121,
        }
        public enum modeMessage : long { MODE_DONT_WRITE_SCREEN = 1 }
        /// <summary>With Сommon_Msg (20): 70 restarts the window given as oParam1 (MainManualWindow ReceiveMsg(20, 70, win));
        /// Off_Pribor is the driver's ADC1 off (20/2), sent with the window that closes (Oscil_IN1 SendMsg(20, 2, this)).</summary>
        public enum CommonCommands : long { RM_Global_Start_Off = 69, Global_Start_Off = 69, RM_Global_Start_On = 70, Off_Pribor = 2 }
        /// <summary>The main window's converter refresh, 1/68 (MainManualWindow SendMsg(1, 68)).</summary>
        public enum CommandBaseMessage : long { MB_RM_CORRECT_STATE = 1 }
        public enum CommandsRMCorrect : long { RM_CORRECT_DO_STATE = 68 }
        /// <summary>With MB_RETOM_INFORMATION (10001): the driver's 10001/100, after which the windows recheck their ranges.</summary>
        public enum CommandRetomInformation : long { ASK_UPDATE = 100 }
        public enum MB_Изм_U_ADC1_Command : long
        {
            PREDEL = 15, MODE = 21, GETTED_U = 12, GETTED_RMS = 13, GETTED_U_ = 35, MB_Измеритель_vdB = 16, STOP_GET_DATA = 2,
        }
        /// <summary>ADC1 commands of the driver's group 20 (15 range, 56 block count, 63 settling time, 67 RMS/average/peak);
        /// 25/45 the data requests, 24 a test packet whose bytes 1 are 25 and, last, 146 (mult_in_2_universal writes the same).</summary>
        public enum DatchikCommand : long
        {
            V = 15, General_Command = 56, Time_Prav = 63, RMS_AVER_AMPL_ADC1_U = 67, Задержка_роеведения_измерений = 25,
            Запрос_обработанных_данных = 45, Параметры = 24, ОчередныйПакетНаФорму = 25, xДоставленОчередныйПакетНаФорму = 146,
        }
        /// <summary>The block count sent with General_Command (20/56 with 48u, as Oscil_IN1 sends it).</summary>
        public enum DatchikCommand_Bytes : uint { ADC1_UO_DO_LIMIT = 48 }
        public enum OхранениеНуляComand : long { CalibrNol = 55 }
        public enum MB_Изм_2x_U_Command : byte { Get_U = 1 }
        public enum AVER_METODS : byte { AVER_CROSS = 1 }
        public enum CONTIN_ONCE : byte { CONTIN = 3 }
        public enum GENERATOR_REGIM : byte { REGIM_RMS = 0 }
        /// <summary>CalcPredelAuto's instrument (20, ADC1) and quantity (4, voltage).</summary>
        public enum ЗначенияОтобранныеНаЭтиПредели : byte { ForAutoPredelFor_UADC1_U = 20 }
        public enum OperationType : byte { U = 4 }
        #endregion
    }

    /// <summary>The start-up window's own codes (016): MWND/MG_ADDSTRING is the debug log (017 sends it as 10001/1).</summary>
    public static class ConstMsg
    {
        public const long MWND = 10001, MG_ADDSTRING = 1, MG_ERR_PROG_EXIST = 201, MG_OK_PROG_EXIST = 202;
        public const long CLASSIF = 10100, LA_TEST = 1;
    }

    /// <summary>Registry slots (proc.Get/SetReesterData) named by 016; 21 and 36 are where the driver keeps the IP and the MAC.</summary>
    public enum Reestr : byte { IPadress = 21, Ids_IP_MAC = 36, connectTime = 40, connectTimeInGMT = 42 }

    /// <summary>Start-type names outside proc (012, 017).</summary>
    public enum TypeStartProg : byte { PVZLSPEC = proc.TypeStartProg.PVZLSPEC }
    public enum emTypeStartProg : byte { ФП_ВЧ_ВЧ = proc.TypeStartProg.ФП_ВЧ_ВЧ }

    /// <summary>The ADC an ADC restart (012: Constants.C_ReStart_one) applies to, as a bit.</summary>
    public enum TargetBit : uint { ADC1 = 1 }
}

namespace proc_func_const
{
    /// <summary>
    /// Message groups named by 011, 014 and 017 (their commands are DrvRetHF64.Commands): the driver's
    /// groups (10 generator 1, 20 ADC1, 70 generator 2, 80 ADC2, 121/180 ADC readings, 111/171 generator 1/2
    /// replies), 10001 the log and the driver's range refresh (10001/100); the windows' own messages distinct.
    /// </summary>
    public enum Messages : long
    {
        CDrvPribor_error = 10001, MESSAGE_DEVELOPER_INFO = 10001, WM_ERR_OUT = 10001,
        wm_Generator = 10, wm_ADC1 = 20, wm_ADC2 = 80,
        MESSAGE_RETOM_COMMAND_ANSWER_ADC1 = 121, wm_SendGetSummaRMSADC1v = 121,
        MESSAGE_RETOM_COMMAND_ANSWER_ADC2 = 180, wm_SendGetSummaRMSADC2v = 180,
        MESSAGE_CHANGE_U_GENERATOR = 70, MESSAGE_CHANGE_F_GENERATOR = 70, MESSAGE_CHANGE_TURN_SOURCE = 70,
        MESSAGE_ROLLBACK_ATTENUATOR = 70, MESSAGE_RETOM_COMMAND_OFF_POWER = 70, WM_PRIBOR_RX_DATA = 171,
        MESSAGE_COMMAND_CLOSE = 171, MESSAGE_PERIOD_TIME = 80, wm_SelectFullWindow = 10001,
        wm_OutDataFrameworkElement2 = 10033, wm_AnalizSignalValueChange = 111, wm_AnalizSignalValueChangeADC2 = 171,
    }

    /// <summary>Message groups named by 011 (check_04_1) and 017 (MainManualWindow.ConnectAndStatus): 108 the driver, 121/180 readings, 190 digital inputs, 10004 the start/stop report of check_04's tabs, 10001 the status line.</summary>
    public enum Message : uint
    {
        MessageDriver = 108, REQUEST_ADC1_RMS = 121, REQUEST_ADC2_RMS = 180, ReceiveDIB = 190, ADC2_FIFO = 80,
        SendCommand = 10004, StatusBar = 10001,
    }

    /// <summary>Commands with Message: 108/1 connects to the device given by a RetomInformation (the driver's AcceptRetom); 10001/10001 shows a status text.</summary>
    public enum Command : uint
    {
        OpenPort = 1, Visibile = 10001,
    }

    /// <summary>Registry slots and window numbers named by 017.</summary>
    public enum emItemsRegester : byte { Возвр_ФП_Zвх_линия_RZ = 45, Возвр_РеВЧ64 = 46 }
}

namespace proc_func_const
{
    /// <summary>Codes of check_21 (006, 014; 009 has its own): 20/45 asks ADC1 for a reading (as 011 check_07 does), 20/2 and 20/902 stop it, 121 ADC1 readings, 190 digital inputs.</summary>
    public enum General : long { SOFF_AFC = 2, GET_FREQUENCY = 45, AFC = 20, WM_ADD_MSG_TO_STACK = 111, WM_ADC1 = 121, WM_IN_D_1 = 190 }
    public enum Rezym : byte { ДСП = 3 }
    public enum Command_AC_DC_24V : byte { __220V__AC_ = 2 }
    public enum Command_U_IN : byte { НА_РЕЗИСТОР_ДЕЛИТЕЛЬ = 0 }
    public enum Command_Generator : byte { ON_Generator = 1 }
}
