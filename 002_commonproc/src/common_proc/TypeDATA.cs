/*
 * Two byte-backed enums number graph kinds from NO = 0 to AX = 16 and series kinds from LineSeries
 * = 0; each default value is that zero member.
 */
namespace common_proc {
    public enum TypeDataGraph : byte {
        NO = 0,
        AFC,
        Panorama,
        Oscil_ADC1,
        Oscil_ADC1_RMS,
        Oscil_ADC2,
        XYZ,
        ZF,
        UF,
        IF,
        UI,
        RZ,
        ФП_Zвх_кабель,
        ФП_Zвх_линия,
        ФП_A_кабель,
        ФП_Aнс_линия,
        AX,
    }

    public enum TypeDataSeries : byte {
        LineSeries = 0,
        PieSeries,
        StemSeries,
    }
}
