namespace RetomHF64_HAND.pribors
{
    public partial class Mult_IN_1_F
    {
        // Message and command numbers of the input-1 frequency meter. PR_GENERATOR is the driver's ADC1 group (20:
        // it takes the window's literal commands 52, 56 and 63 and answers 1 and 131), PR_SET_PRESEL its range
        // command (15); PR_CONSOLE_WIN/PR_SHOW_LOG are the program log (10001, 1). PR_AR_APNCH is the notice the
        // input-1 windows exchange about input resistance and range; the remaining numbers are distinct.
        const long PR_GENERATOR = 20;
        const long PR_SET_PRESEL = 15;
        const long PR_CONSOLE_WIN = 10001;
        const long PR_SHOW_LOG = 1;
        const long PR_AR_APNCH = 10020;
        const long PR_CONSOLE_DRV = 10021;
        const long PR_DRV_TICK = 1001;
        const long PR_RIN = 1002;
        const long PR_SET_PPS = 1003;
        const long PR_SET_FREQ = 1004;
        const long PR_CORRECT = 1005;
        const long PR_OFF_WINDOW = 1006;
        const long PR_PAUSE = 1007;
        const long PR_GET_DATA = 1008;
        const long PR_GET_DATA_BACK = 1009;
        const long PR_TEST_RECEI_DATA = 1010;
        const long PR_SET_COUNT_DIV = 1011;
        const long PR_SET_TIME = 1012;
        const long PR_SET_FILTR = 1013;

        /// <summary>The driver (WindowPribor.drv) as its type, for the members this window reads from it.</summary>
        new DrvRetHF64.CDrvRetom drv { get { return base.drv as DrvRetHF64.CDrvRetom; } set { base.drv = value; } }
    }
}
