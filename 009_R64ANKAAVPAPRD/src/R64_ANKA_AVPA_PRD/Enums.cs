namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Mediator messages and commands check_21 names (the numbers other checks write as literals:
    /// 111 ADC1 info / 0x4D, 121 ADC1 data / 0x23, 190 digital inputs / 0x2C; 20 the ADC1 group
    /// that 011 check_07 asks with 20/45 and that takes 2 and 902).
    /// </summary>
    public enum General : long
    {
        SOFF_AFC = 2,
        AFC = 20,
        GET_FREQUENCY = 45,
        WM_ADD_MSG_TO_STACK = 111,
        WM_ADC1 = 121,
        WM_IN_D_1 = 190,
    }

    /// <summary>
    /// Measuring inputs of check_34 (the numbers the same check of the receiver part uses).
    /// </summary>
    public enum EnumInput : byte
    {
        Ret_HF64 = 0,
        generator = 1,
        maxAmpl = 2,
        ErPlus = 3,
        mnog = 4,
    }

    /// <summary>
    /// Record type of the graph control in check_34.
    /// </summary>
    public enum EnumTypeAnalyze : byte
    {
        Ant = 3,
    }

    /// <summary>
    /// Registry slots for the last graph file and the last picture file (check_34).
    /// </summary>
    public enum EnumReesterPribor : byte
    {
        Retom_HF64 = 2,
        Retom_HF64_Picture = 3,
    }
}

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Arguments of StartIn1_U/StartOut1 and the graph record type in check_21 (the values the
    /// instrument windows pass as literals: range 2, input 0, generator on 1, picture slot 3).
    /// </summary>
    public enum Command_AC_DC_24V : byte { __220V__AC_ = 2 }
    public enum Command_U_IN : byte { НА_РЕЗИСТОР_ДЕЛИТЕЛЬ = 0 }
    public enum Command_Generator : byte { ON_Generator = 1 }
    public enum Rezym : byte { ДСП = 3 }
}

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Messages, commands and row types check_28 names (numbers as the other checks write them:
    /// 121 ADC1 and 180 ADC2 data, 190 inputs with 0x2C; 0x23 RMS, 50 data ready, 0x48 frequency
    /// data); BTypeMetod is the bType of the rows of ANKA_AVPA_PRD_Param_check_28_R.
    /// </summary>
    public enum Mes : long { MES_ADC1 = 121, MES_ADC2 = 180, CTRL_SETUP_IO = 190 }
    public enum AdcCommand : long { GET_SQRT_BUF_RMS_ADC = 0x23, GET_DATA = 50 }
    public enum command_PRM_PROVIDER : long { MSGIN1 = 0x48 }
    public enum command_CTRL_SETUP_IO : long { IN_CHANGED = 0x2C }
    public enum BTypeMetod { R = 1, BV_LF = 2, BV_HF = 3, Fгар_LF = 4 }
}

namespace R64_ANKA_AVPA_PRD
{
    // Addresses and commands check_35 names; the numbers are those check_34 (the same measurement
    // on the line filter) and check_12 write as literals for the same messages.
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
    /// <summary>Measuring input of check_35 (the inputs of check_34's EnumInput).</summary>
    public enum SourceIzmerenie : byte { KartMIG = 0, Vizir3D1 = 1, Vizir1M1 = 2, Vizir3D1_AS = 3, Vizir1M1_AS = 4 }
}
