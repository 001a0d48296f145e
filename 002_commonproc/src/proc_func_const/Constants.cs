/*
 * Holds the fixed numbers and strings shared by the device-control code. These include packet
 * lengths, command and answer codes for each hardware group, network ports, file and path names,
 * and default measurement and generator limits. Each group code, such as the flash, coefficient,
 * ADC, generator or digital I/O code, is followed by smaller sub-codes, and the same small number
 * reappears with different names in different groups. Fields marked const are compiled into every
 * caller. The public static fields are ordinary shared variables that any code can reassign at run
 * time, so the values written here are only their starting values.
 */
namespace proc_func_const
{
    public partial struct Constants
    { 
        public const double constZero = 1e-20;
        public const double constdbn = 0.774596669241483377035853;
        public const double FreqMatherBoard = 50000000;
        public const double UMatherBoard = 10;
        /// <summary>
        /// Written with more digits than a double can hold, so the stored value is the nearest
        /// double, which is the same value as Math.PI.
        /// </summary>
        public const double PI = 3.141592653589793238462643383279502884197;
        /// <summary>
        /// Verbatim literals with no escape sequences, so the @ changes nothing here. Each of the
        /// three command strings is a prefix, a colon and the base name held in _RETOM_VCH_STRING_,
        /// and the change-IP form adds a further suffix.
        /// </summary>
        public const string _RETOM_VCH_FIND_STRING_ = @"FIND:RETOM-VCH64";
        public const string _RETOM_VCH_MAC_STRING_ = @"MAC:RETOM-VCH64";
        public const string _RETOM_VCH_CHANGE_IP_STRING_ = @"CONFIG:RETOM-VCH64-IP";
        public const string _RETOM_VCH_STRING_ = "RETOM-VCH64";
        public const string _RETOM_VCH_GREETING_ = "Hi, RETOM-VCH!";
        public const int _DELAY_FOR_RECIEVE_ = 2000;
        public const int _ATTEMPT_COUNT_ = 2;
        /***************************************************************************************************
                        Константы по умолчанию
        ****************************************************************************************************/
        public const int _ETHERNET_PACKET_SIZE_ = 1461;
        /// <summary>
        /// The three sizes differ: the full packet is 1461, general data 1454 and ADC data 1456.
        /// 1461 minus the five bytes of PACKET_LENGTH_ONLY_COMMAND gives 1456, the ADC data size,
        /// while the general data size leaves seven bytes.
        /// </summary>
        public const int _ETHERNET_PACKET_DATA_SIZE_ = 1454;
		public const int _ETHERNET_PACKET_DATA_SIZE_ADC = 1456;
        /***************************************************************************************************/
        public const int MIN_PACKET_LENGTH = 64;
        /*******************************************************************
        Идентификаторы типов пакетов
        *******************************************************************/
        public const int PACKET_LENGTH_ONLY_COMMAND = 5;      // команда без данных
        /// <summary>
        /// Lengths in this table follow one layout: 5 bytes for a bare command plus 4 for each
        /// 32-bit value, so 5 + 4 = 9 here. PACKET_LENGTH_GEN_F12 is 5 + 2 × 4 + 1 = 14.
        /// </summary>
        public const int PACKET_LENGTH_COMMAND_DATA_INT32 = 9; // команда и четыре байта данных
        public const int PACKET_LENGTH_GEN_ON = 5;            // вкл
        public const int PACKET_LENGTH_GEN_OFF = 5;           // выкл
        public const int PACKET_LENGTH_GEN_U = 9;             // команда и четыре байта данных
        public const int PACKET_LENGTH_GEN_F = 9;             // команда и четыре байта данных
        public const int PACKET_LENGTH_GEN_F1 = 9;            // команда и четыре байта данных
        public const int PACKET_LENGTH_GEN_F2 = 9;            // команда и четыре байта данных
        public const int PACKET_LENGTH_GEN_F12 = 14;          // команда и два четырех байтовых числа данных и байт данных
        public const int PACKET_LENGTH_GEN_R = 9;             // команда и четыре байта данных
		public const int PACKET_LENGTH_GEN_Regim = 9;             
        public const int PACKET_LENGTH_GEN_Reset_DDS = 5;                
        public const int PACKET_LENGTH_GEN_INIT = 25;         // команда и двадцать четыре байта данных
        public const int PACKET_LENGTH_MULT2_INIT = 25;
        /// <summary>
        /// At 49 bytes this carries 44 data bytes after the 5-byte command, against 20 for the
        /// 25-byte PACKET_LENGTH_MULT2_INIT.
        /// </summary>
        public const int PACKET_LENGTH_MULT1_INIT = 49;
        public const int PACKET_LENGTH_TRIGGER1_PARAM = 27;
        public const int PACKET_LENGTH_GEN_IMPULSE = 17;
        public const int PACKET_LENGTH_FLASH_START = 9;       // команда и четыре байта данных
        public const int PACKET_LENGTH_FLASH_STOP = 5;        // команда
        public const int PACKET_LENGTH_FLASH_SEND = 1460;     // команда и 1456 байтов данных
        public const int PACKET_LENGTH_DATE_ERR_SEND = 149;
        public const int PACKET_LENGTH_ADC1_ON = 5;           // команда
        public const int PACKET_LENGTH_ADC_PREDEL = 9;        // команда и четыре байта данных
        public const int PACKET_LENGTH_ADC2_STOP = 5;         // команда
        /// <summary>
        /// The four measurement lengths are 6, one byte more than a bare command, so each carries a
        /// single data byte.
        /// </summary>
        public const int PACKET_LENGTH_IZM1_ON = 6;
        public const int PACKET_LENGTH_IZM1_OFF = 6;
        public const int PACKET_LENGTH_IZM1_READY = 6;
        public const int PACKET_LENGTH_IZM1_GET_U = 6;
        public const int PACKET_LENGTH_MSEC_PARAM = 9;        // тоже, что и 4                                
        /// <summary>
        /// 12 is the length of strFOR_FIND below: eleven visible characters plus the terminating
        /// NUL from the \0 escape. That NUL is a real character because the literal is not
        /// verbatim.
        /// </summary>
        public const int PACKET_LENGTH_FIND = 12;
        public const string strFOR_FIND = "RETOM-VCH64\0";
        public const int RETOMHF_SEND = 9;        // Компьютер ОЗУ ПЛИС -> Ретом-ВЧ64     
        public const int RETOMHF_READ = 25;       // Ретом-ВЧ64 -> Компьютер ОЗУ ПЛИС                        
        public const int RETOMHF_READ_END = 146;  // Ретом-ВЧ64 -> Компьтер съем осциллограмм и ЗК2         
        /// <summary>
        /// Flash answer codes keep the low hex digit of COM_FLASH (1) and step the high digit:
        /// 0x11, then 0x21, 0x31, 0x41 and 0x51 for the outcome cases. The coefficient group (0x07
        /// to 0x17 through 0x57), ADC, generator, digital I/O and MSEC groups follow the same
        /// pattern.
        /// </summary>
        public const int COM_FLASH = 0x00000001;
        public const int COM_FLASH_ANSWER = 0x00000011;
        public const int COM_FLASH_ANSWER_NO_ERR = 0x00000021;
        public const int COM_FLASH_ANSWER_ERR_LENGTH = 0x00000031;
        public const int COM_FLASH_ANSWER_ERR_CRC = 0x00000041;
        public const int COM_FLASH_ANSWER_ERR_FLASH_MEMORY = 0x00000051;
        /// <summary>
        /// Flash sub-codes run 0 to 3 and reuse values found elsewhere, for example COM_FLASH_SEND
        /// equals COM_FLASH, so a value alone does not identify a sub-code.
        /// </summary>
        public const int COM_FLASH_START = 0x000000;
        public const int COM_FLASH_SEND = 0x000001;
        public const int COM_FLASH_STOP = 0x000002;
        public const int COM_FLASH_ABORT = 0x000003;
        public const int RETOMHF_ANSWER_SP = 39;   // Ретом-ВЧ64 -> Компьютер
        public const int COM_COEF = 0x00000007;
        /// <summary>
        /// Save and load share the answer code 0x17, so this value alone does not tell which of the
        /// two was answered. Only the error answers 0x37 to 0x57 carry SAVE in their names.
        /// </summary>
        public const int COM_SAVE_COEF_ANSWER = 0x00000017;
        public const int COM_LOAD_COEF_ANSWER = 0x00000017;
        public const int COM_COEF_ANSWER_NO_ERR = 0x00000027;
        public const int COM_SAVE_COEF_ANSWER_ERR_LENGTH = 0x00000037;
        public const int COM_SAVE_COEF_ANSWER_ERR_CRC = 0x00000047;
        public const int COM_SAVE_COEF_ANSWER_ERR_FLASH_MEMORY = 0x00000057;
        /// <summary>
        /// Save sub-codes are consecutive, 0x12, 0x13 and 0x14, and the load start follows at 0x15.
        /// The automatic load start sits apart at 0x20.
        /// </summary>
        public const int COM_SAVE_COEF_START = 0x00000012;
        public const int COM_SAVE_COEF_SEND = 0x000013;
        public const int COM_SAVE_COEF_STOP = 0x000014;
        public const int COM_LOAD_COEF_START = 0x000015;
        public const int COM_LOAD_COEF_START_AUTO = 0x000020;
        public const int COM_ACCEPT = 0x000001;  // формировать сообщение о подтверждении получения фрагмента уставки
        public const int COM_DEACCEPT = 0x000002;  // формировать сообщение об отказе подтверждения получения фрагмента уставки
        public const int COM_LOADCOEF = 0x000090;  // Команда передачи фрагмента корректировочных коэффициентов                   
        public const int COM_GOOD = 0x00000003;
        public const int COM_FULL_STOP = 0x00000004;
        /// <summary>
        /// Several names here share a value: COM_SET_DATA_RETOM, COM_SERVICE_COMMAND_DATA_RETOM and
        /// COM_SET_IP_MASK_RETOM are all 7, and COM_SAVE_DATA_INTO_FLASH is 1 like COM_FLASH. A C#
        /// switch on these values can therefore list each number only once.
        /// </summary>
        public const int COM_SET_DATA_RETOM = 0x00000007;
        public const int COM_SERVICE_COMMAND_DATA_RETOM = 0x00000007;
        public const int COM_ANSWER_SERVICE_COMMAND_DATA_RETOM = 0x00000027;
        public const int COM_SET_IP_RETOM = 0x00000005;
        public const int COM_SET_NUM_RETOM = 0x00000002;
        public const int COM_GET_DATA_FROM_RETOM = 0x00000000;
        public const int COM_SAVE_DATA_INTO_FLASH = 0x00000001;
        public const int COM_SET_IP_MASK_RETOM = 0x00000007;
        public const int COM_SET_IP_GATEWAY_RETOM = 0x00000006;
        public const int COM_GET_SP_FROM_RETOM = 0x00000016;
        public const int COM_SET_DHCP_RETOM = 0x00000018;
        public const int COM_RESET_RETOM_ETH = 0x00000019;
        public const int COM_SET_LASTDATE_ERR_TO_RETOM = 0x00000026;
        /// <summary>
        /// Generator group 2 has sub-codes off 0 and on 1, then 2 to 5 for the R, F, F2 and U
        /// settings. This matches the PACKET_LENGTH_GEN_* sizes: on and off are bare 5-byte
        /// commands, and each setting adds one 4-byte value.
        /// </summary>
        public const int COM_GEN = 0x00000002;
        public const int COM_GEN_OFF = 0x00000000;
        public const int COM_GEN_ON = 0x00000001;
        public const int COM_SET_GEN_R = 0x00000002;
        public const int COM_SET_GEN_F = 0x00000003;
        public const int COM_SET_GEN_F2 = 0x00000004;
        public const int COM_SET_GEN_U = 0x00000005;
        public const int COM_GEN_1_ANSWER = 0x00000012;
        public const int COM_GEN_1_ANSWER_2 = 0x00000022;
        public const int COM_GEN_1_ANSWER_3 = 0x00000032;
        public const int COM_SET_MANIPUL = 0x00000008;
        public const int COM_GEN_INIT = 0x00000009;
        public const int COM_SET_MANIPUL_SINCHRO = 0x0000000A;
        /// <summary>
        /// The enum mirrors SINCHRO_ON and SINCHRO_OFF below value for value (On 0, Off 1). Because
        /// its underlying type is byte, casting either member gives the same byte as the matching
        /// constant.
        /// </summary>
        public enum MANIPUL_SINCHRO : byte
        {
            On = 0x00000000,
            Off = 0x00000001,
        }
        public const byte SINCHRO_ON = 0x00;
        public const byte SINCHRO_OFF = 0x01;
        public const int COM_GEN_SET_IMPULSE = 0x0000000D;
        public const int COM_GEN_RESET_IMPULSE = 0x0000000E;
        /// <summary>
        /// Regim (6) and Reset_DDS (7) continue the generator sub-codes after COM_SET_GEN_U (5).
        /// Their packet lengths are 9 and 5, so only the mode carries a value.
        /// </summary>
        public const int COM_SET_GEN_Regim = 0x00000006;
        public const int COM_SET_GEN_Reset_DDS = 0x00000007;   
        public const int COM_POWER_ON = 0x00000004;
        public const int COM_POWER_OFF = 0x00000002;
        public const int COM_GEN_2 = 0x00000003;
        public const int COM_GEN_2_ANSWER = 0x00000023;
        /// <summary>
        /// PAR_GEN_F* and PAR_GEN_R* are separate sets that both start at 0, so PAR_GEN_F1 and
        /// PAR_GEN_R75 are equal and the value alone does not say which set it came from.
        /// </summary>
        public const int PAR_GEN_F1 = 0x00000000;
        public const int PAR_GEN_F2 = 0x00000001;
        public const int PAR_GEN_R0 = 0x00000002;
        public const int PAR_GEN_R75 = 0x00000000;
        public const int PAR_GEN_R600 = 0x00000001;
        /// <summary>
        /// In this group the on, off and three get-U forms all share 0, leaving READY (1) and
        /// GET_ARRAY_U (2) as the only distinct values.
        /// </summary>
        public const int COM_IZM1 = 0x00000008;
        public const int COM_IZM1_OFF = 0x00000000;
        public const int COM_IZM1_ON = 0x00000000;
        public const int COM_IZM1_READY = 0x00000001;
        public const int COM_IZM1_GET_ARRAY_U = 0x00000002;
        public const int COM_IZM1_GET_U_RMS = 0x00000000;
        public const int COM_IZM1_GET_U_AMPL = 0x00000000;
        public const int COM_IZM1_GET_U_AVER = 0x00000000;
        /// <summary>
        /// ADC1 lengths follow the same 5 + 4 rule: only the length command carries a value.
        /// </summary>
        public const int PACKET_LENGTH_ADC1_LEN = 9;          // команда и четыре байта длины
        public const int PACKET_LENGTH_ADC1_START = 5;        // команда
        public const int PACKET_LENGTH_ADC1_STOP = 5;         // команда
        public const int PACKET_LENGTH_ADC1_GET = 5;          // команда
        public const int COM_ADC1 = 0x00000004;
        public const int COM_ADC1_ANSWER = 0x00000014;
        public const int COM_ADC1_ANSWER2 = 0x00000024;
        public const int COM_ADC_START_ARRAY = 0x00000003;
        public const int COM_ADC_START_ARRAY_2 = 0x00000004;
        public const int COM_ADC1_INIT = 0x0000000F;
        public const int COM_ADC2_INIT = 0x00000006;
        /// <summary>
        /// ADC sub-codes overlap: 4 is used by COM_ADC_OVER, COM_ADC_START_ARRAY_2,
        /// COM_ADC1_PREDEL_IN and COM_ADC1_GET, and 8 by COM_ADC_GET_DATA, RMS, AMPL, AVER and
        /// COM_ADC1_LEN. The numbers alone cannot tell these names apart.
        /// </summary>
        public const int COM_ADC_OVER = 0x00000004;
        public const int COM_ADC_SET_ZERO = 0x00000000;
        public const int COM_ADC_GET_ARRAY = 0x00000001;
        public const int COM_ADC_LEN = 0x00000002;
        public const int COM_ADC_START = 0x00000009;
        public const int COM_ADC_STOP = 0x00000010;
        public const int COM_ADC_START_DATA_FOR_CALC_F = 0x0000000A;
        public const int COM_ADC_STOP_DATA_FOR_CALC_F = 0x0000000B;
        public const int COM_ADC_IN_RELE_ON = 0x00000005;
        public const int COM_ADC1_IN_RELE_OFF = 0x00000006;
        public const int COM_ADC1_PREDEL_R = 0x00000007;
        public const int COM_ADC1_PREDEL_IN = 0x00000004;
		public const int COM_ADC1_FREQ_COUNT = 0x00000021;
        public const int COM_ADC1_FREQ_FILTER = 0x00000023;
        public const int COM_ADC_GET_F = 0x00000019;
        public const int COM_ADC_GET_DATA = 0x00000008;
        public const int COM_ADC_GET_RMS = 0x00000008;
        public const int COM_ADC_GET_AMPL = 0x00000008;
        public const int COM_ADC_GET_AVER = 0x00000008;
        public const int COM_ADC_GET_DUTY_CYCLE = 0x00000018;
        public const int COM_ADC_SET_COUNT_BLOCK = 0x00000011;
        public const int COM_ADC_SET_DIV_OSCIL = 0x0000000C;
        public const int COM_ADC_SET_DIV_FOR_CALC_F = 0x0000000D;
        public const int COM_ADC_SET_DIV_FOR_RMS = 0x00000012;
        public const int COM_ADC_FILTER_RMS = 0x00000013;
        public const int COM_ADC_SET_POROG_FREQ_NOISE = 0x00000016;
        public const int COM_ADC_SET_ADC_REGIM_MEASURE = 0x00000017;
        public const int COM_ADC_SET_TRIGGER_PARAM = 0x00000026;
        /// <summary>
        /// The auto and once forms share their on (0x15) and off (0x14) codes, and
        /// CORRECT_WITH_AVERAGE_AUTO itself equals the off code, while CORRECT_WITH_AVERAGE_ONCE
        /// (0x16) is distinct.
        /// </summary>
        public const int CORRECT_WITH_AVERAGE_AUTO = 0x00000014;
        public const int CORRECT_WITH_AVERAGE_AUTO_ON = 0x00000015;
        public const int CORRECT_WITH_AVERAGE_AUTO_OFF = 0x00000014;
        public const int CORRECT_WITH_AVERAGE_ONCE = 0x00000016;
        public const int CORRECT_WITH_AVERAGE_ONCE_ON = 0x00000015;
        public const int CORRECT_WITH_AVERAGE_ONCE_OFF = 0x00000014;
        public const int COM_ADC1_LEN = 0x00000008;
        public const int COM_ADC1_GET = 0x00000004;
        public const int COM_ADC1_ANSWER_OSCIL = 0x00000024;
        public const int ADC_DATA_OSCIL = 0x01;
        public const int COM_ADC2_ANSWER_OSCIL = 0x00000025;
        public const int COM_ADC2_ANSWER = 0x00000015;
        public const int COM_ADC2_ANSWER2 = 0x00000025;
        public const int COM_ADC2_ANSWER3 = 0x00000035;
        /// <summary>
        /// ADC2 is group 5 with answers 0x15, 0x25 and 0x35. COM_ADC2_ANSWER2 and
        /// COM_ADC2_ANSWER_OSCIL are both 0x25.
        /// </summary>
        public const int COM_ADC2 = 0x00000005;
        public const int COM_ADC2_AUTO = 0x00000006;
        public const int COM_ADC2_PREDEL100 = 0x00000004; 
        public const int COM_ADC2_PREDEL = 0x00000001;
        public const int COM_ADC2_START = 0x00000004;
        public const int COM_ADC2_STOP = 0x00000008;
        public const int COM_ADC2_GET = 0x00000006;
        public const int COM_ADC2_RMS = 0x00000016;
        public const int PACKET_LENGTH_ADC2_PREDEL = 9;       // команда и четыре байта дияапазона
        public const int PACKET_LENGTH_ADC2_START = 5;        // команда и
        public const int PACKET_LENGTH_ADC2_GET = 5;          // команда и
        public const int PACKET_LENGTH_ETH1_LEN = 9;          // команда и четыре байта длины
        public const int PACKET_LENGTH_ETH1_START = 5;        // команда
        public const int PACKET_LENGTH_ETH1_STOP = 5;         // команда
        public const int PACKET_LENGTH_ETH1_GET = 5;          // команда
        public const int COM_ETH1 = 0x00000009;
        public const int COM_ETH1_LEN = 0x00000008;
        public const int COM_ETH1_START = 0x00000000;
        public const int COM_ETH1_STOP = 0x00000008;
        public const int COM_ETH1_GET = 0x00000099;
        public const int COM_ETH1_FR_GET = 0x00000019;
        public const int COM_ETH1_FR = 0x00000014;
        public const int COM_DIGITAL_IO_ANSWER3 = 0x00000036;
        /// <summary>
        /// The four codes share the low byte 0x90, which is also the value of COM_LOADCOEF, and
        /// step by 0x100 in the next byte, from 0x090 to 0x390.
        /// </summary>
        public const int GET_RETOM_STATUS = 0x00000090;
        public const int CONNECT_TO_RETOM = 0x00000190;
        public const int SENDING_DATA_PACKET = 0x00000290;
        public const int SENDING_LAST_DATA_PACKET = 0x00000390;
        /// <summary>
        /// Only the start command carries a value: 9 bytes, against 5 for stop and get.
        /// </summary>
        public const int PACKET_LENGTH_DIGITAL_IO_START = 9;               // команда
        public const int PACKET_LENGTH_DIGITAL_IO_STOP = 5;                // команда
        public const int PACKET_LENGTH_DIGITAL_IO_GET = 5;                  // команда
        public const int COM_DIGITAL_IO_ANSWER = 0x16;
        /// <summary>
        /// 0x16 + 16 is 0x26, so the digital I/O answers 0x16, 0x26 and 0x36 follow the same
        /// high-digit step from group 6 as the other groups.
        /// </summary>
        public const int COM_DIGITAL_IO_ANSWER2 = 0x16+16;
		public const int COM_DIGITAL_IO = 0x00000006;
        public const int COM_DIGITAL_IO_START = 0x00000008;
        public const int COM_DIGITAL_IO_STOP = 0x00000009;
        public const int COM_DIGITAL_IO_GET_INPUT = 0x00000001;
        public const int COM_DIGITAL_IO_SET_OUTPUT = 0x00000000;
        public const int COM_DIGITAL_IO_SET_OUTPUT_6432_1 = 0x00000002;
        public const int COM_DIGITAL_IO_SET_OUTPUT_6432_2 = 0x00000003;
        /// <summary>
        /// The _6432 codes overlap: NODEVICE_6432 and GET_INPUT_6432_1 are both 4, and
        /// GET_INPUT_6432_3 equals the group code COM_DIGITAL_IO (6).
        /// </summary>
        public const int COM_DIGITAL_IO_NODEVICE_6432 = 0x00000004;
        public const int COM_DIGITAL_IO_GET_INPUT_6432_1 = 0x00000004;
        public const int COM_DIGITAL_IO_GET_INPUT_6432_2 = 0x00000005;
        public const int COM_DIGITAL_IO_GET_INPUT_6432_3 = 0x00000006;
        public const int COM_DIGITAL_IO_GET_INPUT_6432_4 = 0x00000007;
        /// <summary>
        /// Timed-output codes of the second set are the first set plus 0x10: K1 goes from 0x0C to
        /// 0x1C and K2 from 0x0D to 0x1D.
        /// </summary>
        public const int COM_DIGITAL_IO_SET_OUTPUT_TIME_K1_1 = 0x0000000C;
        public const int COM_DIGITAL_IO_SET_OUTPUT_TIME_K2_1 = 0x0000000D;
        /// <summary>
        /// Start and state share 0x0E, and the stop code follows at 0x0F.
        /// </summary>
        public const int COM_DIGITAL_IO_OUTPUT_TIME_START = 0x0000000E;
        public const int COM_DIGITAL_IO_OUTPUT_SOST = 0x0000000E;
        public const int COM_DIGITAL_IO_SET_OUTPUT_ANSWER = 0x0000001F;
        public const int COM_DIGITAL_IO_OUTPUT_TIME_STOP = 0x0000000F;
        public const int COM_DIGITAL_IO_SET_OUTPUT_TIME_K1_2 = 0x0000001C;
        public const int COM_DIGITAL_IO_SET_OUTPUT_TIME_K2_2 = 0x0000001D;
        public const int COM_DIGITAL_IO_SET_OUTPUT_K1_NEW = 0x00000024;
        public const int COM_DIGITAL_IO_SET_OUTPUT_K2_NEW = 0x00000025; 
        public const int COM_DIGITAL_IO_SET_OUTPUT_K3_NEW = 0x00000026;
        public const int COM_DIGITAL_IO_OUTPUT_COUNT_START = 0x00000010;
        /// <summary>
        /// FLASH_PORT and WORK_PORT hold the same number, so code using either name reaches the
        /// same port. FIND_PORT is separate.
        /// </summary>
        public const int FIND_PORT = 27400;
        public const int COUNT_PORT = 100;
        public const int FLASH_PORT = 49950;
        public const int WORK_PORT = 49950;
        /// <summary>
        /// These are static strings, not const: they start with these values but can be reassigned
        /// anywhere at run time. MainDir begins and ends with a backslash, and strReestr ends with
        /// one, so text appended to either starts a new path segment without adding a separator.
        /// </summary>
        public static string strReestr = @"Software\Dynamics\RetomHF64\Hand\";
        public static string MainDir = @"\НПП Динамика\Ретом ВЧ64\";
        public static string stPathForUpdate = "http://vendor.example/support/retom-vch64/";
        public static string stPathForCheckNewVersion = "http://vendor.example/userfiles/file/product/retom-vch/";
        public static string NameFileRetomHF64 = "RetomHF64.xml";
        public static string NameFileLogRetomHF64 = "RetomHF64.log";

        /// <summary>
        /// Both ADC divisors start equal. Being static, each can be changed independently at run
        /// time.
        /// </summary>
        public static double DIV_RMS_ADC1 = 2.4e6; //2400000 ==  кофефициент скаинрования для напряжения и тока на АЦП1
        public static double DIV_RMS_ADC2 = 2.4e6; //2400000 ==  кофефициент скаинрования для напряжения и тока на АЦП2

        public static double ERROR_CORRECT = -99999990.0;

        public static double kMKB_75 = 56.56; // коэффициент деления напряжения(тока) кабеля с нагрузкой 75 Ом.  56,56
        public static double kMKB_600 = 57.25; // коэффициент деления напряжения(тока) кабеля с нагрузкой 600 Ом. 57,25
        /// <summary>
        /// Several byte codes share values: R_8 and R_0 are both 0, R_150 and R_600 are both 2, and
        /// LF and HF reuse 0 and 1. A byte value alone therefore does not pick out one name.
        /// </summary>
        public const byte LF = 0x00;
        public const byte HF = 0x01;
        public const byte R_8 = 0x00;
        public const byte R_0 = 0x00;
        public const byte R_75 = 0x01;
        public const byte R_150 = 0x02;
        public const byte R_600 = 0x02;
        /// <summary>
        /// These have the same values as ADC_LoPredel and ADC_HiPredel (1 and 2), and 0 is left for
        /// ADC_AutoPredel.
        /// </summary>
        public const byte ADC1_U_1V = 0x01;
        public const byte ADC1_U_100V = 0x02;
        public const byte ADC_AutoPredel = 0x00;
        public const byte ADC_LoPredel = 0x01;
        public const byte ADC_HiPredel = 0x02;
        /// <summary>
        /// For ADC1 the low range tops out at 1 and the high one at 100, a ratio of 100, over the
        /// same 20 to 1200000 frequency span that ADC2 uses.
        /// </summary>
        public static double MIN_FREQ_ADC1 = 20.0;
        public static double MAX_FREQ_ADC1 = 1200000.0;
        public static double MIN_U_ADC1_Predel_Lo = 0;
        public static double MAX_U_ADC1_Predel_Lo = 1.0;
        public static double MIN_U_ADC1_Predel_Hi = 0;
        public static double MAX_U_ADC1_Predel_Hi = 100.0;
        public static double MIN_FREQ_ADC2 = 20.0;
        public static double MAX_FREQ_ADC2 = 1200000.0;
        public static double MIN_U_ADC2_Predel_Lo_U_HF = 0;
        public static double MAX_U_ADC2_Predel_Lo_U_HF = 100;
        public static double MIN_U_ADC2_Predel_Hi_U_HF = 0;
        public static double MAX_U_ADC2_Predel_Hi_U_HF = 100;
        /// <summary>
        /// In the LF case the ADC2 voltage ranges differ by 100 (3 against 300), while both HF
        /// voltage ranges end at 100 and both LF current ranges end at 0.05.
        /// </summary>
        public static double MIN_U_ADC2_Predel_Lo_U_LF = 0;
        public static double MAX_U_ADC2_Predel_Lo_U_LF = 3;
        public static double MIN_U_ADC2_Predel_Hi_U_LF = 0;
        public static double MAX_U_ADC2_Predel_Hi_U_LF = 300;
        public static double MIN_I_ADC2_Predel_Lo_I_HF = 0;
        public static double MAX_I_ADC2_Predel_Lo_I_HF = 0.1;
        public static double MIN_I_ADC2_Predel_Hi_I_HF = 0;
        public static double MAX_I_ADC2_Predel_Hi_I_HF = 1;
        public static double MIN_I_ADC2_Predel_Lo_I_LF = 0;
        public static double MAX_I_ADC2_Predel_Lo_I_LF = 0.05;
        public static double MIN_I_ADC2_Predel_Hi_I_LF = 0;
        public static double MAX_I_ADC2_Predel_Hi_I_LF = 0.05;
        /// <summary>
        /// Generator 1 spans 40 to 1200000 with a minimum frequency step of 1, and 0 to 6 with a
        /// minimum voltage step of 0.01.
        /// </summary>
        public static double MIN_FREQ_STEP_GEN_1 = 1.0;
        public static double MIN_FREQ_GEN_1 = 40.0;
        public static double MAX_FREQ_GEN_1 = 1200000.0;
        public static double MIN_U_STEP_GEN_1 = 0.01;
        public static double MIN_U_GEN_1 = 0.0;
        public static double MAX_U_GEN_1 = 6.0;
        /// <summary>
        /// Generator 2 AC covers a narrow band, 45 to 55 in 0.5 steps. Its DC form has both a
        /// minimum (0.01) and a maximum (1.0) voltage step, and a higher top of 250 against 120 for
        /// AC.
        /// </summary>
        public static double MIN_FREQ_STEP_GEN_2_AC = 0.5;
        public static double MIN_FREQ_GEN_2_AC = 45.0;
        public static double MAX_FREQ_GEN_2_AC = 55.0;
        public static double MIN_U_STEP_GEN_2_AC = 0.01;
        public static double MIN_U_GEN_2_AC = 0.0;
        public static double MAX_U_GEN_2_AC = 120.0;
        public static double MIN_U_STEP_GEN_2_DC = 0.01;
        public static double MAX_U_STEP_GEN_2_DC = 1.0;
        public static double MIN_U_GEN_2_DC = 0;
        public static double MAX_U_GEN_2_DC = 250.0;
        /// <summary>
        /// The MSEC group is 8, with answers 0x18 and 0x28. Its sub-codes are GET_TIME 0, START 1,
        /// SET_START 2, SET_STOP 3 and STOP 4, and PACKET_LENGTH_MSEC_PARAM gives its 9-byte form.
        /// </summary>
        public const int COM_MSEC = 0x00000008;
        public const int COM_MSEC_ANSEWR1 = 0x00000018;
        public const int COM_MSEC_ANSEWR2 = 0x00000028;
        public const int COM_MSEC_START = 0x00000001;
        public const int COM_MSEC_STOP = 0x00000004;
        public const int COM_MSEC_GET_TIME = 0x00000000;
        public const int COM_MSEC_SET_START = 0x00000002;
        public const int COM_MSEC_SET_STOP = 0x00000003;
        public static double MAX_Z = 10000.0;
        /// <summary>
        /// These feature switches start off. Being static and mutable, any code can turn them on
        /// for the rest of the process.
        /// </summary>
        public static bool AFC_T_Enable = false;
        public static bool AFC_T_Pribors_Enable = false;
        public static bool Ret_6432 = false;
    }
}
