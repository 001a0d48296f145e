/*
 * Declares shared constants and plain data structs: one string constant, three structs of nullable
 * fields (Gen, Gen_2_AC, Gen_2_DC), a struct of plain fields (MSec_Param), status codes in RET and
 * many long codes in WC. None of the structs has methods or constructors, so each is filled field
 * by field, and its default value holds null or zero in every field. Every value here is const, so
 * C# copies it into each compiled caller; after a change, every assembly that reads these values
 * must be rebuilt to see the new one.
 */
namespace proc_func_const {
    /// <summary>
    /// Holds just one const string, which has no per-instance storage, so the struct itself carries
    /// no data.
    /// </summary>
    public struct BPEMEHHO {
        public const string IP_RETOM = "10.0.0.255";
    }

    /// <summary>
    /// With every field nullable, default(Gen) or new Gen() leaves all five fields null; reading
    /// .Value of an unset field throws InvalidOperationException, so callers check HasValue or use
    /// ?? first.
    /// </summary>
    public struct Gen {
        public double? dFreq1;
        public double? dFreq2;
        public double? dVoltage;
        public byte? bRout;
        public byte? bRegim;
    }

    /// <summary>
    /// Gen_2_AC and Gen_2_DC declare the same three fields yet are separate types, so neither
    /// converts to the other or to Gen implicitly; a value moves between them only by copying
    /// fields one by one.
    /// </summary>
    public struct Gen_2_AC {
        public double? dFreq1;
        public double? dVoltage;
        public byte? bRout;
    }

    public struct Gen_2_DC {
        public double? dFreq1;
        public double? dVoltage;
        public byte? bRout;
    }

    /// <summary>
    /// Unlike the Gen structs, these fields are not nullable, so an unassigned field reads as 0 and
    /// cannot be told apart from a deliberate zero.
    /// </summary>
    public struct MSec_Param {
        /// <summary>
        /// Byte fields hold 0 to 255; an int cast to byte in unchecked code wraps, for example
        /// (byte)300 gives 44.
        /// </summary>
        public byte bType;
        public byte bNumKontakt;
        public byte bSost;
        public double U1;
        public double U2;
        public double Time;
    }

    /// <summary>
    /// Success is positive and every failure code here is negative, from -1 down to -7, so a test
    /// of result &lt; 0 catches them all; Ok and NO_ERR both equal 1 and compare as the same value.
    /// </summary>
    public struct RET {
        public const int Ok = 1;
        public const int Error = -1;
        public const int NULL = -2;
        public const int NoElement = -3;
        public const int IndexOutOfRange = -4;
        public const int NO_ERR = 1;
        public const int ERR_LENGTH = -5;
        public const int ERR_CRC = -6;
        public const int ERR_FLASH_MEMORY = -7;
    }

    /// <summary>
    /// Values repeat across groups, for example F_LF and FIND_START are both 11, so a value alone
    /// does not tell which name produced it, and one switch cannot list two equal constants as
    /// separate case labels because C# rejects duplicate case values.
    /// </summary>
    public struct WC {
        public const long DEBUG_STR = 1L;
        public const long DEBUG_LOSTPACKET = 2L;
        public const long DEBUG_BADPACKET = 3L;
        public const long SETBKGND = 4L;
        public const long LOADPARAM = 5L;
        public const long CHECK_PROG = 6L;
        public const long CHECK_RETOM = 7L;
        /// <summary>
        /// These two sit at 96 and 97, apart from the 1 to 7 run declared above them.
        /// </summary>
        public const long CHECK_FILE_KOEF_BAD = 96L;
        public const long CHECK_FILE_KOEF_GOOD = 97L;
        /// <summary>
        /// This run restarts at 1, so ON equals DEBUG_STR, OFF equals DEBUG_LOSTPACKET and AVARY
        /// equals DEBUG_BADPACKET.
        /// </summary>
        public const long ON = 1L;
        public const long OFF = 2L;
        public const long AVARY = 3L;
        public const long I = 4L;
        public const long I_LF = 5L;
        public const long I_HF = 6L;
        public const long U = 7L;
        public const long U_LF = 8L;
        public const long U_HF = 9L;
        public const long F = 10L;
        public const long F_LF = 11L;
        public const long F_HF = 12L;
        public const long F_U = 13L;
        public const long F_I = 14L;
        public const long PREDEL_U = 15L;
        public const long PREDEL_U_LF = 16L;
        public const long PREDEL_U_HF = 17L;
        public const long PREDEL_I_LF = 18L;
        public const long PREDEL_I_HF = 19L;
        public const long PREDEL_F = 20L;
        public const long PREDEL_R = 21L;
        /// <summary>
        /// Declaration order is not numeric order: after SET_U at 24, SET_R jumps to 29 and
        /// SET_MANIPULATION to 88, while 25 to 28 appear further down as READY_IZM1_U and the GET_
        /// codes.
        /// </summary>
        public const long SET_F = 22L;
        public const long SET_F2 = 23L;
        public const long SET_U = 24L;
        public const long SET_R = 29L;
        public const long SET_Regim = 30L;
        public const long SET_MANIPULATION = 88L;
        public const long SET_MANIPUL_SINCHRO = 113L;
        public const long RESET_DDS = 31L;
        public const long POWER_ON = 32L;
        public const long POWER_OFF = 33L;
        public const long READY_IZM1_U = 25L;
        public const long GET_U = 26L;
        public const long GET_F = 27L;
        public const long GET_I = 28L;
        public const long SET_U_DC = 34L;
        public const long DATA_ADC_AUTO = 35L;
        public const long DATA_ADC_SINGLE = 71L;
        public const long PREDEL = 36L;
        public const long INPUT = 37L;
        public const long OUTPUT = 38L;
        public const long D_OUTPUT = 39L;
        /// <summary>
        /// The timing codes run 102 to 107, then D_OUTPUT_COUNT_START takes 111 and the three _NEW
        /// codes fall back to 108 to 110; only the values matter, not the order written.
        /// </summary>
        public const long D_OUTPUT_TIME_K1_1 = 102L;
        public const long D_OUTPUT_TIME_K2_1 = 103L;
        public const long D_OUTPUT_TIME_K1_2 = 104L;
        public const long D_OUTPUT_TIME_K2_2 = 105L;
        public const long D_OUTPUT_TIME_START = 106L;
        public const long D_OUTPUT_TIME_STOP = 107L;
        public const long D_OUTPUT_COUNT_START = 111L;
        public const long D_OUTPUT_K1_NEW = 108L;
        public const long D_OUTPUT_K2_NEW = 109L;
        public const long D_OUTPUT_K3_NEW = 110L;
        public const long D_OUTPUT_6432_1_16 = 40L;
        public const long D_OUTPUT_6432_17_32 = 41L;
        public const long D_INPUT_AUTO_START = 42L;
        public const long D_INPUT_AUTO_STOP = 43L;
        public const long D_INPUT_GET = 44L;
        /// <summary>
        /// The four D_INPUT_6432 codes take 98 to 101 in a row, while the two D_OUTPUT_6432 codes
        /// above take 40 and 41.
        /// </summary>
        public const long D_INPUT_6432_1_16 = 98L;
        public const long D_INPUT_6432_17_32 = 99L;
        public const long D_INPUT_6432_33_48 = 100L;
        public const long D_INPUT_6432_49_64 = 101L;
        public const long GET_U_RMS = 45L;
        public const long GET_U_AVER = 46L;
        public const long GET_U_AMPL = 47L;
        public const long START_ARRAY = 48L;
        public const long START_ARRAY_2 = 82L;
        public const long GET_ARRAY = 49L;
        public const long READY_ARRAY = 50L;
        public const long NOREADY_ARRAY = 84L;
        public const long READY_ARRAY_2 = 83L;
        public const long START_ADC_DATA_FOR_CALC_F = 51L;
        public const long STOP_ADC_DATA_FOR_CALC_F = 52L;
        public const long SET_DIV_OSCIL = 53L;
        public const long SET_DIV_FOR_CALC_F = 54L;
        public const long SET_ZERO = 55L;
        public const long SET_COUNT_BLOCK = 56L;
        public const long FLASH_ANSWER = 57L;
        public const long FLASH_FILE_COEF_ANSWER = 64L;
        public const long FLASH_FILE_COEF_READ_ALL = 65L;
        public const long FLASH_FILE_COEF_READ_ALL_AUTO = 133L;
        public const long FILTER_RMS = 58L;
        public const long SET_DIV_FOR_RMS = 59L;
        public const long CORRECT_WITH_AVERAGE_AUTO_ON = 60L;
        public const long CORRECT_WITH_AVERAGE_AUTO_OFF = 61L;
        public const long CORRECT_WITH_AVERAGE_ONCE = 62L;
        public const long SET_POROG_FREQ_NOISE = 63L;
        public const long ADC_REGIM_MEASURE = 67L;
        public const long CHANGE_CALC_WITH_KOEF = 68L;
        public const long DISABLE_VIRTUAL_PRIBORS = 69L;
        public const long ENABLE_VIRTUAL_PRIBORS = 70L;
        public const long DATA_ADC_AUTO_FREQ = 72L;
        public const long DATA_ADC_SINGLE_FREQ = 73L;
        public const long GET_DUTY_CYCLE = 74L;
        public const long SET_U_AC_GEN_OK = 75L;
        public const long SET_U_DC_GEN_OK = 76L;
        public const long SET_U_GEN_OK = 77L;
        public const long SET_F1_GEN_OK = 78L;
        public const long SET_F2_GEN_OK = 79L;
        public const long NEXT_COM = 80L;
        public const long PREV_COM = 81L;
        public const long OVER_PREDEL = 85L;
        public const long COUNT_P_FREQ = 86L;
        public const long SET_FILTER = 87L;
        public const long SET_DIGITAL_OUT_OK = 89L;
        public const long SET_DIGITAL_OUT_IMP = 112L;
        public const long CHECK_RETOM_VER = 90L;
        public const long SET_IMPULSE = 91L;
        public const long RESET_IMPULSE = 92L;
        public const long SET_IMPULSE_SET_OK = 95L;
        public const long SET_IMPULSE_OK = 93L;
        public const long SET_IMPULSE_BAD = 94L;
        /// <summary>
        /// spComm n equals 9000 + n, for example spComm7 is 9007; every other code in WC stays at
        /// or below 999, so this range overlaps none of them.
        /// </summary>
        public const long spComm1 = 9001L;
        public const long spComm2 = 9002L;
        public const long spComm3 = 9003L;
        public const long spComm4 = 9004L;
        public const long spComm5 = 9005L;
        public const long spComm6 = 9006L;
        public const long spComm7 = 9007L;
        public const long spComm8 = 9008L;
        public const long spComm9 = 9009L;
        public const long spComm10 = 9010L;
        /// <summary>
        /// Each of these five groups takes five consecutive values in the order START, STOP, ABORT,
        /// READ, SEND: FIND 11 to 15, WORK 21 to 25, FLASH 31 to 35, SAVE_COEF 36 to 40 and
        /// LOAD_COEF 41 to 45.
        /// </summary>
        public const long FIND_START = 11L;
        public const long FIND_STOP = 12L;
        public const long FIND_ABORT = 13L;
        public const long FIND_READ = 14L;
        public const long FIND_SEND = 15L;
        public const long WORK_START = 21L;
        public const long WORK_STOP = 22L;
        public const long WORK_ABORT = 23L;
        public const long WORK_READ = 24L;
        public const long WORK_SEND = 25L;
        public const long FLASH_START = 31L;
        public const long FLASH_STOP = 32L;
        public const long FLASH_ABORT = 33L;
        public const long FLASH_READ = 34L;
        public const long FLASH_SEND = 35L;
        public const long SAVE_COEF_START = 36L;
        public const long SAVE_COEF_STOP = 37L;
        public const long SAVE_COEF_ABORT = 38L;
        public const long SAVE_COEF_READ = 39L;
        public const long SAVE_COEF_SEND = 40L;
        public const long LOAD_COEF_START = 41L;
        public const long LOAD_COEF_STOP = 42L;
        public const long LOAD_COEF_ABORT = 43L;
        public const long LOAD_COEF_READ = 44L;
        public const long LOAD_COEF_SEND = 45L;
        /// <summary>
        /// This reuses 133, the same value as FLASH_FILE_COEF_READ_ALL_AUTO.
        /// </summary>
        public const long LOAD_COEF_START_AUTO = 133L;
        /// <summary>
        /// These five take 1 to 5 but are declared out of order: ACCEPTRETOM 1, ENABLERETOM 2,
        /// DISABLERETOM 3, DEACCEPTRETOM 4, CHANGEIPRETOM 5.
        /// </summary>
        public const long ACCEPTRETOM = 1L;
        public const long DEACCEPTRETOM = 4L;
        public const long ENABLERETOM = 2L;
        public const long DISABLERETOM = 3L;
        public const long CHANGEIPRETOM = 5L;
        public const long RET_OVERHEAT = 118L;
        public const long RET_COOLED = 119L;
        /// <summary>
        /// WC.RET_OK is 100 while RET.Ok is 1, so results from the two sets are not interchangeable
        /// and should be compared only with constants of the same struct.
        /// </summary>
        public const long RET_OK = 100L;
        public const long RET_ERROR = 101L;
        public const long RET_READY = 102L;
        public const long RET_NOT_READY = 103L;
        public const long RET_DATA_FOR_RETOM_BAD = 123L;
        public const long RET_ERROR_GEN_1_NO_ON_V = 124L;
        public const long RET_ERROR_GEN_1_PEREGREV = 120L;
        public const long RET_ERROR_GEN_2_PEREGREV = 121L;
        public const long RET_ERROR_IN_1_PEREGREV = 122L;
        public const long ERROR = 104L;
        public const long COM_GOOD = 105L;
        public const long CHANGE_VISIBLE = 106L;
        public const long SET_NUM_RETOM = 107L;
        public const long SET_IP_RETOM = 108L;
        public const long SAVE_DATA_TO_FLASH_RETOM = 109L;
        public const long SET_IP_GATEWAY_RETOM = 110L;
        public const long SET_IP_MASK_RETOM = 111L;
        public const long SET_DHCP_RETOM = 128L;
        public const long RESET_RETOM_ETH = 130L;
        public const long SET_OFFSET = 125L;
        /// <summary>
        /// FULL_STOP at 112 and START_PARAM at 113 share their values with SET_DIGITAL_OUT_IMP and
        /// SET_MANIPUL_SINCHRO above.
        /// </summary>
        public const long FULL_STOP = 112L;
        public const long START_PARAM = 113L;
        public const long STOP_PARAM = 114L;
        public const long GET_TIME = 115L;
        public const long LOAD_COEF = 116L;
        public const long GET_PARAM_RETOM = 117L;
        public const long GET_SP_RETOM = 127L;
        public const long SET_PERCENT = 129L;
        public const long INIT = 131L;
        public const long ADC_SET_TRIGGER_PARAM = 134L;
        public const long SET_LASTDATE_ERR_TO_RETOM = 135L;
        /// <summary>
        /// START to SET run 901 to 905, and TEST_n equals 993 + n, so TEST_1 is 994 and TEST_6 is
        /// 999.
        /// </summary>
        public const long START = 901L;
        public const long STOP = 902L;
        public const long LEN = 903L;
        public const long GET = 904L;
        public const long SET = 905L;
        public const long TEST_1 = 994L;
        public const long TEST_2 = 995L;
        public const long TEST_3 = 996L;
        public const long TEST_4 = 997L;
        public const long TEST_5 = 998L;
        public const long TEST_6 = 999L;
    }
}
