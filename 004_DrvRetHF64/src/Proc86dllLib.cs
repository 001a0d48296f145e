namespace Proc2Ddll
{
    /// <summary>
    /// Commands of the instrument blocks as WindowPribor sends them through the mediator. Each
    /// value is the command number CDrvRetom.ReceiveMsg handles for the block's message
    /// (ReceiveData): COM1 generator 1 (10), COM2 generator 2 (70) and the pulse mode of generator
    /// 1, COM3 ADC1 (20) and ADC2 (80), COM4 discrete I/O (90).
    /// </summary>
    public class Proc86dllLib
    {
        public enum COM1 : long
        {
            ON_OPER = 1,
            OFF_OPER = 2,
            S_F1 = 22,
            S_F2 = 23,
            S_U = 24,
            S_KDIVF_R = 29,     // выход 75/600 Ом
            S_REGIM = 30,
            ON_TOF = 31,        // инициализация синтезатора
            S_FORM = 131,       // все параметры одним пакетом (20 байт)
        }

        public enum COM2 : long
        {
            ON_OPER = 1,
            OFF_OPER = 2,
            S_F1 = 22,
            S_F_US = 24,        // уровень переменного напряжения
            S_F_UP = 34,        // уровень постоянного напряжения
            S_REGIM = 30,
            CH_SET = 32,        // включение питания генератора
            CH_END = 33,        // выключение питания генератора
            S_FORM = 131,       // все параметры одним пакетом (12 байт)
            S_BURST = 91,       // импульсный режим генератора 1 (12 байт)
            SB_N1 = 92,         // сброс импульсного режима генератора 1
        }

        public enum COM3 : long
        {
            ON_OPER = 1,
            OFF_OPER = 2,
            S_KDIV = 15,        // предел
            S_KDIVF = 21,       // входное сопротивление
            S_PZR = 55,         // калибровка нуля (вместе с ON_OPER)
            S_N1DIV = 54,       // делитель для расчёта частоты
            S_NISM = 56,        // количество измерений
            S_N2SEG = 59,       // делитель для расчёта СКЗ
            S_AC = 60,          // автокоррекция среднего вкл
            S_DC = 61,          // автокоррекция среднего выкл
            S_TIS = 63,
            S_F_FILTER = 67,    // режим измерения
            S_F_MODE = 58,      // фильтр (Filter)
            S_F_S = 86,
            F_FIXED = 87,
            S_F_BEG = 51,       // старт данных для расчёта частоты
            S_SETTING = 52,     // стоп данных для расчёта частоты
            S_SETTING_Read_U = 45, // запрос данных
            CLR_GR = 902,       // стоп опроса
            F_MU = 0,           // признак, без своей команды
            S_SETTING_FULL = 131, // все параметры одним пакетом
            S_TRIG_REF = 134,   // синхронизация осциллографа
        }

        public enum COM4 : long
        {
            SET_K = 39,         // состояние выходов K1/K2
            START_AUTO_READ = 42,
            STOP_AUTO_READ = 43,
        }
    }
}
