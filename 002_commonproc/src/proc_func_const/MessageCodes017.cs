namespace proc_func_const
{
    // Codes the manual-mode windows (017) name. Where a window sends to the
    // driver, the member takes the driver's number (groups 10 generator 1, 20 ADC1, 80 ADC2, 90 digital
    // in/out; 10001/1 the log line); the rest are distinct.

    /// <summary>Digital in/out window messages: E_DIG_INP the driver's group 90 (42 start automatic state reports with a period,
    /// 43 stop, 39 write the outputs as a byte; pulse mode as WC names it: 111 count, 102/104 K1 times, 106 the outputs,
    /// 108-110 the mode flags, which generator_out_2_DC sends in the same order), E_DIG_ANS the driver's answers (190: 44 the
    /// inputs' byte, 112 the outputs' state), ERR the log.</summary>
    public enum MSG_PR : long { E_DIG_INP = 90, E_DIG_ANS = 190, ERR = 10001, VCH64 = 10050, E_INPUT = 10051 }
    public enum CMD_DIN : long
    {
        E_START_GET_STATUS_50Hz = 42, E_STOP_GET_STATUS_50Hz = 43, E_SET_OUT1OUT2 = 39, E_STATUS = 44, E_ADD_STATUS = 112,
        E_K3_ONOFF = 109, E_K12_AUTO = 108, E_INV_OUT1_OUT2 = 110, E_OUT1_TP = 104, E_OUT1_TIMP = 102, E_OUT1_NUMBER = 111, E_OUT1OUT2 = 106,
    }
    public enum ERR : long { E_INFO = 1 }
    public enum CMD_VCH64 : long { E_CLOSE_PORT = 1, E_IN_OUT = 2, E_PTH_MAP = 3 }

    /// <summary>The window-to-driver codes of the AFC windows: the driver's groups for the instruments, 35 RMS, 15 the range,
    /// 56 the block count, 77 "generator set" (111/171), 10001/100 the range refresh; cDO_PO the window's step (afc literal 24).</summary>
    public static class wp
    {
        public enum RecipientMessage : long
        {
            MESSAGE_FROM_ADC1 = 121, MESSAGE_FROM_ADC2 = 180, MESSAGE_FROM_GEN1 = 111, MESSAGE_FROM_GEN2 = 171,
            MESSAGE_SEND_PN_ERROR_EVT = 10001, MESSAGE_FROM_PO = 10052, MESSAGE_FROM_FORMPRIBOR = 10001,
        }
        public enum ComWP : long { cReadRMS = 35, cSET_ADC_PREDEL = 15, cSET_PRIBOR_ADC_PREDEL = 1, cREAD_ADC = 56, cGETSTATUS1 = 77, cDO_PO = 24, sCout = 100 }
        public enum Evt : long { Information = 1 }
    }

    /// <summary>The checked instrument of the AFC windows (iCheckPribor).</summary>
    public enum attCheckPribor { typeBAZIS = 0, typeOWON = 1, typeRSK_SPU = 2, typeRSD = 3, typeRSA = 4 }

    /// <summary>RZ window: rzm_write/wiOutMessageWindow the log line, rzm_read/Departure_F the window's own next step; enTDPAA the
    /// driver's groups, enParamWisibl their commands (55 the zero calibration, 60/903/82 as FPvh_strokaRZ sends them to 80).</summary>
    public enum TRDSTransfer : uint { rzm_write = 10001, rzm_read = 10060 }
    public enum enTDPAA : short { tGen = 10, tUrz = 20, tVch = 80, tRin = 10061 }
    public enum enParamWisibl : short
    {
        wiOutMessageWindow = 1, wiAut = 55,
        dbPAuto_1 = 1, dbStart = 1, dbStop = 2, dbPa_1 = 15, dbDa_1 = 21, Departure_F = 22, Departure_U = 24, dbRelaSt_1 = 29, dbRelaSt_2 = 30,
        ComSampleVCH = 60, ComdBDiv = 53, paResolution_1 = 56, dbLenVectorRMS = 903, dbPAuto_2 = 60, dbGetData = 82, dbInP_1 = 63,
        dbComChanel = 901, dbComChanelStop = 902,
    }
    /// <summary>Axis indexes of the RZ model (value axis first, as the graph control builds it).</summary>
    public enum TypeAxe { YLeftAxis = 0, XBottomAxis = 1 }
    public enum CP_RETOMHF64_TYPE { CP_RETOMHF64_U_I = 0, CP_RETOMHF64_U_UВЧ = 1, CP_RETOMHF64_UВЧ_I = 2, CP_RETOMHF64_UВЧ_UВЧСТ = 3, CP_RETOMHF64_RIZM = 4 }
    /// <summary>IndActionNormal/SendStatusString is the log line; CommandSetPredel1/Count the driver's ADC1 range (20/15);
    /// CommandRepeatGetSeriaData/Count the RZ window's own next step.</summary>
    public enum CommandsEdizm : long { IndActionNormal = 10001, CommandRepeatGetSeriaData = 10063, CommandSetPredel1 = 20 }
    public enum CommandTypesPribor : long { SendStatusString = 1, Count = 15 }

    /// <summary>Oscilloscope 2 commands (with GroupMediator.messageWih / messageDRV / messageRBC): the numbers Ocsil_IN2_RMS
    /// and 010 check_12 write for the same steps; the two InfoExtremum* no file names, and group 80 reads neither.</summary>
    public enum RetomHF64_Command : long
    {
        CtCl_Shot = 48, CtCl_CycleShot = 49, CtCl_Reset2 = 55, CtCl_Stop_Adc = 902, ChangeStatusDevice = 1, SetTypeTypeMeasureAdc = 15,
        FrequencyDiscritization = 53, FifoAddrDmaDll = 903, ExtremumMinimumMaximum = 60, InfoExtremumMaximum = 10,
        InfoExtremumMinimumMaximum = 11, GetDataADC_2 = 50, GetDataADC_2_r = 905, OnPeregruzka = 37, SetMapReleyPribor = 74, reArm = 117,
    }

    /// <summary>Window groups of the generator windows: WND_DEBUG is the log line, WND_HAND the driver's generator-1 group (10),
    /// WND_CLASS_ANSWER the driver's alarms (102), WND_MAIN generator 1's answers from the driver and the main window (111).</summary>
    public enum TYPEWND : long { WND_DEBUG = 10001, WND_HAND = 10, WND_TIMER = 10071, WND_CLASS_ANSWER = 102, WND_MAIN = 111 }

    /// <summary>Registry slot of the protocols folder (017 MainWindow).</summary>
    public enum EnumCommonCommandsInReester : byte { AppPath2Protocols = 52 }
}
