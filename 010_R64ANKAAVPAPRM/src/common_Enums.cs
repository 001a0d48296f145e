namespace common
{
    /// <summary>
    /// Mediator messages check_28 names (the numbers check_27 writes as literals: 121 ADC1, 180 ADC2,
    /// 190 discrete inputs; 10001 the debug window, as the comments "10001/* Mes.PRM_CHCKxx */" say).
    /// </summary>
    public enum Mes : long
    {
        MES_ADC1 = 121,
        MES_ADC2 = 180,
        CTRL_SETUP_IO = 190,
        PRM_CHCKxx = 10001,
    }

    /// <summary>
    /// ADC commands (check_27: 35 the RMS result, 50 the data request).
    /// </summary>
    public enum AdcCommand : long
    {
        GET_SQRT_BUF_RMS_ADC = 35,
        GET_DATA = 50,
    }

    /// <summary>
    /// Command of message CTRL_SETUP_IO: the discrete inputs changed (check_27: 190/44).
    /// </summary>
    public enum command_CTRL_SETUP_IO : long
    {
        IN_CHANGED = 44,
    }

    /// <summary>
    /// Command of message MES_ADC1 carrying the measured frequency (the driver sends 121/72 with a double).
    /// </summary>
    public enum command_PRM_PROVIDER : long
    {
        MSGIN1 = 72,
    }

    /// <summary>
    /// Kind of a check_28 row (ListParamProverka_check_28.bType): 1 values entered by hand (Uпит, Iвх),
    /// 2 LF voltage and current (Uвых, Iнагр), 3 HF voltage and frequency (U зг, fзг), 4 LF voltage (Uстаб).
    /// </summary>
    public enum BTypeMetod
    {
        R = 1,
        BV_LF = 2,
        BV_HF = 3,
        Fгар_LF = 4,
    }
}
