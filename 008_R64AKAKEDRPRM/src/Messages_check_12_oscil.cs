namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Mediator addresses check_12_oscil sends to (the numbers check_12 and check_13_oscil write
    /// as literals for the same messages).
    /// </summary>
    public static class Message
    {
        /// <summary>Debug text to the main window.</summary>
        public const long TestPoint1 = 10001;
        /// <summary>The calibrated measuring device.</summary>
        public const long ADCPriborMeasureSet = 80;
    }

    /// <summary>
    /// Commands to the ADC (address 20) and the measuring device, as check_12 and check_13_oscil
    /// write them.
    /// </summary>
    public enum Make
    {
        Start_ADCCycle = 1,
        Stop_ADCCycle = 2,
        Set_Source = 15,
        Set_ModeDiv = 21,
        Get_MeasureADC = 45,
        Get_lenFrameADCMeasure_1 = 48,
        Get_ADCrMeasureData = 49,
        Set_Div_ADCPred = 53,
        Set_ADCInPredel = 60,
        Set_lenData_ADC = 903,
    }
}
