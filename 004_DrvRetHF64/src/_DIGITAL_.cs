/*
 * Holds the digital input and output parameter blocks and gives them starting values: automatic
 * start off, input time 200, all contact states cleared, and each K1/K2 rise and fall value set to
 * 0.004.
 */
namespace DrvRetHF64
{
    public class _DIGITAL_
    {
        public PARAMETRS_DIGITAL_IN Param_In;
        public PARAMETRS_DIGITAL_OUT Param_Out;
        public PARAMETRS_DIGITAL6432_OUT Param6432_Out;
        public _DIGITAL_()
        {
            Param_In.boStartAuto = false;
            Param_In.uiTime = 200;
            Param_In.bPrevSostK = Param_In.bSostK = 0;
            Param_Out.bSostK = 0;
            Param_Out.K1_Fall = 0.004;
            Param_Out.K1_Rise = 0.004;
            Param_Out.K2_Fall = 0.004;
            Param_Out.K2_Rise = 0.004;
            Param6432_Out.bSostK_1 = Param6432_Out.bSostK_2 = 0;
        }
    }
}
