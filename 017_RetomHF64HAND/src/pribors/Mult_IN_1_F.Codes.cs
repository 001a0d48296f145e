namespace RetomHF64_HAND.pribors
{
    public partial class Mult_IN_1_F
    {
        // Message and command numbers of the input-1 frequency meter, as its twin mult_in_1_freq and the other ADC1
        // windows write them. PR_GENERATOR is the driver's ADC1 group (20: it takes the window's literal commands 52,
        // 56 and 63 and answers 1 and 131), PR_SET_PRESEL its range command (15); PR_CONSOLE_WIN/PR_SHOW_LOG are the
        // program log (10001, 1), PR_CONSOLE_DRV/PR_DRV_TICK the driver's range re-check (10001/100). PR_AR_APNCH is
        // 121: the driver's ADC1 replies (72 the frequency) and the notice the input-1 windows exchange about input
        // resistance and range (21, 15); PR_PAUSE is the main window's 20/70. PR_CORRECT and PR_SET_TIME are distinct.
        const long PR_GENERATOR = 20;
        const long PR_SET_PRESEL = 15;
        const long PR_CONSOLE_WIN = 10001;
        const long PR_SHOW_LOG = 1;
        const long PR_AR_APNCH = 121;
        const long PR_CONSOLE_DRV = 10001;
        const long PR_DRV_TICK = 100;
        const long PR_RIN = 21;
        const long PR_SET_PPS = 10;
        const long PR_SET_FREQ = 72;
        const long PR_CORRECT = 1005;
        const long PR_OFF_WINDOW = 2;
        const long PR_PAUSE = 70;
        const long PR_GET_DATA = 25;
        const long PR_GET_DATA_BACK = 45;
        const long PR_TEST_RECEI_DATA = 24;
        const long PR_SET_COUNT_DIV = 54;
        const long PR_SET_TIME = 1012;
        const long PR_SET_FILTR = 87;

        /// <summary>The driver (WindowPribor.drv) as its type, for the members this window reads from it.</summary>
        new DrvRetHF64.CDrvRetom drv { get { return base.drv as DrvRetHF64.CDrvRetom; } set { base.drv = value; } }
    }
}
