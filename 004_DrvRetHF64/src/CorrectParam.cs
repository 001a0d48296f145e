/*
 * Chooses an automatic measuring range for one reading. Each of the three static methods takes an
 * instrument code (iPribor), a channel code (wParam), the measured amplitude and the current range
 * number. It moves that range, passed by ref, one step up or down when the amplitude crosses a
 * limit tied to the current range. For some channels, settings read from the driver object decide
 * whether a three-step ladder or a two-range scheme applies. The methods share no state and differ
 * only in their limit values, and true comes back only from paths that assign a range.
 */
using common_proc;
namespace DrvRetHF64
{
/// <summary>
/// Has only static methods and no fields, so calls keep nothing between them; everything they use
/// comes in through parameters and the driver object.
/// </summary>
public class CorrectParam
{
    /// <summary>
    /// Commands of the driver's measurement messages (121 ADC1, 180 ADC2, 190 discrete inputs).
    /// </summary>
    public enum Commands : uint
    {
        RECEIVE_DATA = 35,                  // СКЗ напряжения/тока
        RECEIVE_STATE_OUTER_INTR = 44,      // состояние дискретных входов
        RECEIVE_DATA_ADC2_IIR__ = 72,       // частота
    }

    public static bool CalcPredelAutoT(long iPribor, double pAmpl, ref byte iPredel, long wParam, object drv)
    {
        bool result = false;
        // Copy of the incoming range. The limit switches read this copy, so the limits always
        // belong to the range the reading was taken in, even though iPredel is written later.
        byte result2 = iPredel;
        switch (iPribor)
        {
            case 80l:
                switch (wParam)
                {
                    case 3: //Uвч
                        {
                            // A plain cast rather than 'as': a drv of any other type throws
                            // InvalidCastException here, while null passes and leaves enable3
                            // false.
                            CDrvRetom ret3= (CDrvRetom)drv;
                            bool enable3 = false;
					        if (ret3 != null)
					        {
						        proc_func_const.RetomInformation ri3= ret3.GetRI();
						        RetomHF64_Parameters par3 = ret3._RetomHF64_Parameters_;
						        if (par3 != null)
						        {
							        // The parameters object decides, from the information GetRI
							        // returns, whether the range switching below runs. With no
							        // driver or no parameters the flag stays false and the channel
							        // is pinned to range 2.
							        enable3 = par3.ChecADC2_2Predel_Uвч(ri3);
						        }
					        }
					        // These defaults matter only when the incoming range is not 1, 2 or 3;
					        // then neither test below matches iPredel and nothing changes.
					        double pred3 = 2.0;
					        double illy3 = 0.2;
                            if(enable3)
                            {
                                // Each range gets one usable limit. Range 2 can only step down,
                                // because its upper limit is double.MaxValue, and ranges 1 and 3
                                // can only step up, because their lower limit is double.MinValue.
                                // The gap between 0.26 up and 0.24 down keeps a reading of 0.25 in
                                // whichever range it already is.
                                switch (result2)
					            {
						            case 2:
						            {
							            pred3 = double.MaxValue;
							            illy3 = 0.24;
							            break;
						            }
						            case 1:
						            case 3:
						            {
							            pred3 = 0.26;
							            illy3 = double.MinValue;
							            break;
						            }
					            }
					            // Example: in range 1 a reading of 0.3 exceeds 0.26 and moves to
					            // range 2, which returns to 1 only once a reading falls below
					            // 0.24. Range 3 gets limits but matches neither test, so it is
					            // left unchanged.
					            if (pAmpl > pred3 && iPredel == 1)
					            {
						            iPredel = 2;
						            return true;
					            }
					            if (pAmpl < illy3 && iPredel == 2)
					            {
						            iPredel = 1;
						            return true;
					            }
                            }
                            else
                            {
                                // With switching off, this channel is forced to range 2; the
                                // result reports whether that was a change, so a caller already in
                                // range 2 gets false.
                                bool res3 = iPredel != 2;
                                
                                iPredel = 2;
					            return res3;
                            }                            
                            break;
                        }

                    case 0: //Uнч
                        {
                            CDrvRetom ret0= (CDrvRetom)drv;
                            bool enable0 = false;
					        if (ret0 != null)
					        {
						        proc_func_const.RetomInformation ri0= ret0.GetRI();
						        RetomHF64_Parameters par0 = ret0._RetomHF64_Parameters_;
						        if (par0 != null)
						        {
							        enable0 = par0.ChecADC2_3Predel_Uнч(ri0);
						        }
					        }
					        double pred0 = 300.0;
					        double illy0 = 1.0;
                            if(enable0)
                            {
                                // The ladder runs 1, 3, 2 from smallest to largest range: stepping
                                // up goes 1 to 3 to 2, and stepping down goes 2 to 3 to 1. Range 1
                                // leaves above 3.3 and range 3 falls back below 3.0; range 3
                                // leaves above 33 and range 2 falls back below 30.
                                switch (result2)
					            {
						            case 2:
						            {
							            pred0 = double.MaxValue;
							            illy0 = 30.0;
							            break;
						            }
						            case 3:
						            {
							            pred0 = 33.0;
							            illy0 = 3.0;
							            break;
						            }
						            case 1:
						            {
							            pred0 = 3.3;
							            illy0 = double.MinValue;
							            break;
						            }
					            }
					            // One step per call: a reading of 100 in range 1 goes only to
					            // range 3 (100 > 3.3), and the next call compares 100 with range
					            // 3's limit of 33 and moves on to range 2. The upward tests come
					            // first, but because each range has one finite limit, at most one
					            // test can fire.
					            if (pAmpl > pred0 && iPredel == 1)
					            {
						            iPredel = 3;
						            return true;
					            }
					            if (pAmpl > pred0 && iPredel == 3)
					            {
						            iPredel = 2;
						            return true;
					            }
					            if (pAmpl < illy0 && iPredel == 2)
					            {
						            iPredel = 3;
						            return true;
					            }
					            if (pAmpl < illy0 && iPredel == 3)
					            {
						            iPredel = 1;
						            return true;
					            }
                            }
                            else
                            {
                                // Two-range fallback: ranges 1 and 3 step up to 2 above 3.3, and
                                // range 2 steps down to 1 below 3.0.
                                switch (result2)
					            {
						            case 2:
						            {
							            pred0 = double.MaxValue;
							            illy0 = 3.0;
							            break;
						            }
						            case 1:
						            case 3:
						            {
							            pred0 = 3.3;
							            illy0 = double.MinValue;
							            break;
						            }
					            }
					            // No iPredel check here; the double.MaxValue and double.MinValue
					            // limits do that job. Range 3 is treated like range 1, so a
					            // reading of 5 in range 3 moves straight to range 2. An incoming
					            // range outside 1–3 keeps the 300/1.0 defaults: a reading of 500
					            // moves it to 2 and 0.5 moves it to 1.
					            if (pAmpl > pred0)
					            {
						            iPredel = 2;
						            return true;
					            }
					            if (pAmpl < illy0)
					            {
						            iPredel = 1;
						            return true;
					            }
                            }
                            break;
                        }

                    case 2: //I
                        {
                            double pred2 = 1.0;
					        double illy2 = 0.1;
					        switch (result2)
					        {
						        case 2:
						        {
							        pred2 = double.MaxValue;
							        illy2 = 0.1;
							        break;
						        }
						        case 1:
						        case 3:
						        {
							        pred2 = 0.12;
							        illy2 = double.MinValue;
							        break;
						        }
					        }
					        if (pAmpl > pred2 && iPredel == 1)
					        {
						        iPredel = 2;
						        return true;
					        }
					        if (pAmpl < illy2 && iPredel == 2)
					        {
						        iPredel = 1;
						        return true;
					        }
                            break;
                        }
                }
                break;
            case 20L:
                switch (wParam)
                {
                    case 4:
                    case 26:
                        {
					        // Channels 4 and 26 share this block. Here a true flag selects the
					        // three-step ladder and false the two-range scheme, and the test below
					        // is negated, so the two-range branch comes first.
					        CDrvRetom ret= (CDrvRetom)drv;
					        bool enable = false;
					        if (ret != null)
					        {
						        proc_func_const.RetomInformation ri= ret.GetRI();
						        RetomHF64_Parameters par = ret._RetomHF64_Parameters_;
						        if (par != null)
						        {
							        enable = par.ChecADC1_3Predel(ri);
						        }
					        }
					        double pred = 2.6;
					        double illy = 0.26;
					        if (!enable)
					        {
						        // Two-range limits: ranges 1 and 3 step up above 0.026 and range 2
						        // steps down below 0.024, so a reading of 0.025 leaves any of them
						        // unchanged.
						        switch (result2)
						        {
							        case 2:
							        {
								        pred = double.MaxValue;
								        illy = 0.024;
								        break;
							        }
							        case 1:
							        case 3:
							        {
								        pred = 0.026;
								        illy = double.MinValue;
								        break;
							        }
						        }
						        // Ungated like the Uнч fallback, so range 3 with a reading of 0.03
						        // goes straight to range 2.
						        if (pAmpl > pred)
						        {
							        iPredel = 2;
							        return true;
						        }
						        if (pAmpl < illy)
						        {
							        iPredel = 1;
							        return true;
						        }
					        }
					        else
					        {
						        // Ladder limits: range 1 steps up at 0.026, range 3 steps up at
						        // 0.26 and down at 0.024, and range 2 steps down at 0.24.
						        switch (result2)
						        {
							        case 2:
							        {
								        pred = double.MaxValue;
								        illy = 0.24;
								        break;
							        }
							        case 3:
							        {
								        pred = 0.26;
								        illy = 0.024;
								        break;
							        }
							        case 1:
							        {
								        pred = 0.026;
								        illy = double.MinValue;
								        break;
							        }
						        }
						        // Example: a reading of 0.1 in range 1 moves to range 3; in range
						        // 3 it then stays, since 0.1 is neither above 0.26 nor below
						        // 0.024.
						        if (pAmpl > pred && iPredel == 1)
						        {
							        iPredel = 3;
							        return true;
						        }
						        if (pAmpl > pred && iPredel == 3)
						        {
							        iPredel = 2;
							        return true;
						        }
						        if (pAmpl < illy && iPredel == 2)
						        {
							        iPredel = 3;
							        return true;
						        }
						        if (pAmpl < illy && iPredel == 3)
						        {
							        iPredel = 1;
							        return true;
						        }
					        }
                            break;
                        }
                }

                break;
        }
        // Reached only when no branch returned early, so the range is unchanged and result is
        // still false.
        return result;
    }
    public static bool CalcPredelAuto(long iPribor, double pAmpl, ref byte iPredel, long wParam, object drv)
    {
        bool result = false;
        byte result2 = iPredel;
        switch (iPribor)
        {
            case 80l:
                switch (wParam)
                {
                    case 3: //Uвч
                        {
                            CDrvRetom ret3= (CDrvRetom)drv;
                            bool enable3 = false;
					        if (ret3 != null)
					        {
						        proc_func_const.RetomInformation ri3= ret3.GetRI();
						        RetomHF64_Parameters par3 = ret3._RetomHF64_Parameters_;
						        if (par3 != null)
						        {
							        enable3 = par3.ChecADC2_2Predel_Uвч(ri3);
						        }
					        }
					        double pred3 = 10.0;
					        double illy3 = 1.0;
                            if(enable3)
                            {
                                switch (result2)
					            {
						            case 2:
						            {
							            pred3 = double.MaxValue;
							            illy3 = 1.0;
							            break;
						            }
						            case 1:
						            case 3:
						            {
							            pred3 = 1.3;
							            illy3 = double.MinValue;
							            break;
						            }
					            }
					            // Example: a reading of 1.1 in range 1 stays, since it is not
					            // above 1.3; a reading of 1.4 moves to range 2, which drops back
					            // only below 1.0.
					            if (pAmpl > pred3 && iPredel == 1)
					            {
						            iPredel = 2;
						            return true;
					            }
					            if (pAmpl < illy3 && iPredel == 2)
					            {
						            iPredel = 1;
						            return true;
					            }
                            }
                            else
                            {
                                bool res3 = iPredel != 2;
                                
                                iPredel = 2;
					            return res3;
                            }                            
                            break;
                        }

                    case 0: //Uнч
                        {
                            CDrvRetom ret0= (CDrvRetom)drv;
                            bool enable0 = false;
					        if (ret0 != null)
					        {
						        proc_func_const.RetomInformation ri0= ret0.GetRI();
						        RetomHF64_Parameters par0 = ret0._RetomHF64_Parameters_;
						        if (par0 != null)
						        {
							        enable0 = par0.ChecADC2_3Predel_Uнч(ri0);
						        }
					        }
					        double pred0 = 300.0;
					        double illy0 = 1.0;
                            // Uнч limits match CalcPredelAutoT exactly, so both methods switch
                            // this channel at the same amplitudes.
                            if(enable0)
                            {
                                switch (result2)
					            {
						            case 2:
						            {
							            pred0 = double.MaxValue;
							            illy0 = 30.0;
							            break;
						            }
						            case 3:
						            {
							            pred0 = 33.0;
							            illy0 = 3.0;
							            break;
						            }
						            case 1:
						            {
							            pred0 = 3.3;
							            illy0 = double.MinValue;
							            break;
						            }
					            }
					            if (pAmpl > pred0 && iPredel == 1)
					            {
						            iPredel = 3;
						            return true;
					            }
					            if (pAmpl > pred0 && iPredel == 3)
					            {
						            iPredel = 2;
						            return true;
					            }
					            if (pAmpl < illy0 && iPredel == 2)
					            {
						            iPredel = 3;
						            return true;
					            }
					            if (pAmpl < illy0 && iPredel == 3)
					            {
						            iPredel = 1;
						            return true;
					            }
                            }
                            else
                            {
                                switch (result2)
					            {
						            case 2:
						            {
							            pred0 = double.MaxValue;
							            illy0 = 3.0;
							            break;
						            }
						            case 1:
						            case 3:
						            {
							            pred0 = 3.3;
							            illy0 = double.MinValue;
							            break;
						            }
					            }
					            // As in the other methods, range 3 here follows range 1's limit of
					            // 3.3 and can only jump to range 2.
					            if (pAmpl > pred0)
					            {
						            iPredel = 2;
						            return true;
					            }
					            if (pAmpl < illy0)
					            {
						            iPredel = 1;
						            return true;
					            }
                            }
                            break;
                        }

                    case 2: //I
                        {
                            double pred2 = 1.0;
					        double illy2 = 0.1;
					        switch (result2)
					        {
						        case 2:
						        {
							        pred2 = double.MaxValue;
							        illy2 = 0.1;
							        break;
						        }
						        case 1:
						        case 3:
						        {
							        pred2 = 0.12;
							        illy2 = double.MinValue;
							        break;
						        }
					        }
					        if (pAmpl > pred2 && iPredel == 1)
					        {
						        iPredel = 2;
						        return true;
					        }
					        if (pAmpl < illy2 && iPredel == 2)
					        {
						        iPredel = 1;
						        return true;
					        }
                            break;
                        }
                }
                break;
            case 20L:
                switch (wParam)
                {
                    case 4:
                    case 26:
                        {
					        CDrvRetom ret= (CDrvRetom)drv;
					        bool enable = false;
					        if (ret != null)
					        {
						        proc_func_const.RetomInformation ri= ret.GetRI();
						        RetomHF64_Parameters par = ret._RetomHF64_Parameters_;
						        if (par != null)
						        {
							        enable = par.ChecADC1_3Predel(ri);
						        }
					        }
					        // The defaults of 130/1.0 apply only to an incoming range outside 1–3.
					        // In the two-range branch, range 0 with a reading of 0.5 goes to range
					        // 1; in the ladder branch no test matches and nothing changes.
					        double pred = 130.0;
					        double illy = 1.0;
					        if (!enable)
					        {
						        switch (result2)
						        {
							        case 2:
							        {
								        pred = double.MaxValue;
								        illy = 1.2;
								        break;
							        }
							        case 1:
							        case 3:
							        {
								        pred = 1.3;
								        illy = double.MinValue;
								        break;
							        }
						        }
						        // Example: with a reading of 1.25, range 1 stays (not above 1.3)
						        // and range 2 stays (not below 1.2); with 1.1, range 2 drops to
						        // range 1.
						        if (pAmpl > pred)
						        {
							        iPredel = 2;
							        return true;
						        }
						        if (pAmpl < illy)
						        {
							        iPredel = 1;
							        return true;
						        }
					        }
					        else
					        {
						        switch (result2)
						        {
							        case 2:
							        {
								        pred = double.MaxValue;
								        illy = 12.0;
								        break;
							        }
							        case 3:
							        {
								        pred = 13.0;
								        illy = 1.2;
								        break;
							        }
							        case 1:
							        {
								        pred = 1.3;
								        illy = double.MinValue;
								        break;
							        }
						        }
						        // Example: a reading of 20 in range 1 goes to range 3 (20 > 1.3),
						        // then to range 2 on the next call (20 > 13). A reading of 5 in
						        // range 2 goes to range 3 (5 < 12), and 1.0 in range 3 goes to
						        // range 1 (1.0 < 1.2).
						        if (pAmpl > pred && iPredel == 1)
						        {
							        iPredel = 3;
							        return true;
						        }
						        if (pAmpl > pred && iPredel == 3)
						        {
							        iPredel = 2;
							        return true;
						        }
						        if (pAmpl < illy && iPredel == 2)
						        {
							        iPredel = 3;
							        return true;
						        }
						        if (pAmpl < illy && iPredel == 3)
						        {
							        iPredel = 1;
							        return true;
						        }
					        }
                            break;
                        }
                }

                break;
        }
        return result;
    }
    /// <summary>
    /// Third limit set, with one nested block per iPribor; the channel selection, drv requirements
    /// and return contract are the same as in the other two methods. nextRange is only a copy of
    /// the incoming iPredel used to pick the limits, not a computed next range.
    /// </summary>
    public static bool CalcPredelAuto1(long iPribor, double pAmpl, ref byte iPredel, long wParam, object drv)
{
    bool result = false;
	byte nextRange = iPredel;

	switch (iPribor)
	{
		case 80l:
            {
                switch (wParam)
                {
                    case 3: // Uвч
                        {
                            CDrvRetom ret3 = (CDrvRetom)drv;
                            bool enable3 = false;
                            if (ret3 != null)
                            {
                                var ri3 = ret3.GetRI();
                                var par3 = ret3._RetomHF64_Parameters_;
                                if (par3 != null)
                                {
                                    enable3 = par3.ChecADC2_2Predel_Uвч(ri3);
                                }
                            }

                            // These defaults apply only when nextRange is outside 1–3; then the
                            // range tests below, which need iPredel 1 or 2, both miss.
                            double pred3 = 10.0, illy3 = 1.0;
                            if (enable3)
                            {
                                // Uвч here steps up from range 1 above 1.0 and down from range 2
                                // below 0.8.
                                switch (nextRange)
                                {
                                    case 2:
                                        pred3 = double.MaxValue;
                                        illy3 = 0.8;
                                        break;
                                    case 1:
                                    case 3:
                                        pred3 = 1.0;
                                        illy3 = double.MinValue;
                                        break;
                                }

                                if (pAmpl > pred3 && iPredel == 1)
                                {
                                    iPredel = 2;
                                    return true;
                                }
                                if (pAmpl < illy3 && iPredel == 2)
                                {
                                    iPredel = 1;
                                    return true;
                                }
                            }
                            else
                            {
                                bool same = (iPredel != 2);
                                iPredel = 2;
                                return same;
                            }
                            break;
                        }

                    case 0: // Uнч
                        {
                            CDrvRetom ret0 = (CDrvRetom)drv;
                            bool enable0 = false;
                            if (ret0 != null)
                            {
                                var ri0 = ret0.GetRI();
                                var par0 = ret0._RetomHF64_Parameters_;
                                if (par0 != null)
                                {
                                    enable0 = par0.ChecADC2_3Predel_Uнч(ri0);
                                }
                            }

                            double pred0 = 300.0, illy0 = 1.0;
                            if (enable0)
                            {
                                // Ladder limits: 3.0 up and 2.8 down between ranges 1 and 3, and
                                // 30 up and 28 down between ranges 3 and 2. A reading of 29 stays
                                // in range 3 or in range 2, while 27 moves range 2 down to 3.
                                switch (nextRange)
                                {
                                    case 2:
                                        pred0 = double.MaxValue;
                                        illy0 = 28.0;
                                        break;
                                    case 3:
                                        pred0 = 30.0;
                                        illy0 = 2.8;
                                        break;
                                    case 1:
                                        pred0 = 3.0;
                                        illy0 = double.MinValue;
                                        break;
                                }

                                if (pAmpl > pred0 && iPredel == 1)
                                {
                                    iPredel = 3;
                                    return true;
                                }
                                if (pAmpl > pred0 && iPredel == 3)
                                {
                                    iPredel = 2;
                                    return true;
                                }
                                if (pAmpl < illy0 && iPredel == 2)
                                {
                                    iPredel = 3;
                                    return true;
                                }
                                if (pAmpl < illy0 && iPredel == 3)
                                {
                                    iPredel = 1;
                                    return true;
                                }
                            }
                            else
                            {
                                // Two-range fallback with 3.0 up and 2.8 down; range 3 again
                                // shares range 1's upward limit.
                                switch (nextRange)
                                {
                                    case 2:
                                        pred0 = double.MaxValue;
                                        illy0 = 2.8;
                                        break;
                                    case 1:
                                    case 3:
                                        pred0 = 3.0;
                                        illy0 = double.MinValue;
                                        break;
                                }

                                if (pAmpl > pred0)
                                {
                                    iPredel = 2;
                                    return true;
                                }
                                if (pAmpl < illy0)
                                {
                                    iPredel = 1;
                                    return true;
                                }
                            }
                            break;
                        }

                    case 2: // I
                        {
                            double pred2 = 1.0, illy2 = 0.1;
                            switch (nextRange)
                            {
                                case 2:
                                    pred2 = double.MaxValue;
                                    illy2 = 0.1;
                                    break;
                                case 1:
                                case 3:
                                    pred2 = 0.12;
                                    illy2 = double.MinValue;
                                    break;
                            }

                            if (pAmpl > pred2 && iPredel == 1)
                            {
                                iPredel = 2;
                                return true;
                            }
                            if (pAmpl < illy2 && iPredel == 2)
                            {
                                iPredel = 1;
                                return true;
                            }
                            break;
                        }
                }
                break;
            }
		case 20L:
            {
                switch (wParam)
                {
                    case 4:
                    case 26:
                        {
                            // V1_PRED is the upward limit from range 1 in both schemes, and also
                            // from range 3 in the two-range scheme.
                            double V1_PRED= 1.0;
					        CDrvRetom ret3= (CDrvRetom)drv;
					        bool enable3 = false;
					        if (ret3 != null)
					        {
						        var ri3= ret3.GetRI();
						        var par3 = ret3._RetomHF64_Parameters_;
						        if (par3 != null)
						        {
							        enable3 = par3.ChecADC1_3Predel(ri3);
						        }
					        }
					        double pred3 = 100.0, illy3 = 1.0;
					        if (!enable3)
					        {
						        switch (nextRange)
						        {
							        case 2:
								        pred3 = double.MaxValue;
								        illy3 = 0.8;
								        break;
							        case 1:
							        case 3:
								        pred3 = V1_PRED;
								        illy3 = double.MinValue;
								        break;
						        }

						        // Example: range 1 with a reading of 1.5 moves to range 2; range 2
						        // with 0.9 stays, and with 0.7 it moves to range 1.
						        if (pAmpl > pred3)
						        {
							        iPredel = 2;
							        return true;
						        }
						        if (pAmpl < illy3)
						        {
							        iPredel = 1;
							        return true;
						        }
					        }
					        else
					        {
						        // Ranges 2 and 3 share the lower limit of 0.8, so a reading of 0.5
						        // in range 2 moves to range 3 on one call and to range 1 on the
						        // next; range 3 steps up only above 10.
						        switch (nextRange)
						        {
							        case 2:
								        pred3 = double.MaxValue;
								        illy3 = 0.8;
								        break;
							        case 3:
								        pred3 = 10.0;
								        illy3 = 0.8;
								        break;
							        case 1:
								        pred3 = V1_PRED;
								        illy3 = double.MinValue;
								        break;
						        }

						        if (pAmpl > pred3 && iPredel == 1)
						        {
							        iPredel = 3;
							        return true;
						        }
						        if (pAmpl > pred3 && iPredel == 3)
						        {
							        iPredel = 2;
							        return true;
						        }
						        if (pAmpl < illy3 && iPredel == 2)
						        {
							        iPredel = 3;
							        return true;
						        }
						        if (pAmpl < illy3 && iPredel == 3)
						        {
							        iPredel = 1;
							        return true;
						        }
					        }
                            break;
                        }

                }
                break;
            }
	}

    // Reached only when nothing was switched, so false is returned and the range is left as it
    // came in.
    return result;
}

}
}
