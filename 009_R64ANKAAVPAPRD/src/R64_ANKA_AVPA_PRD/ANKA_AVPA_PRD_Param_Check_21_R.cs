/*
 * Builds control-panel rows from an array of command frequencies, one per index up to maxel, each
 * numbered from one and labelled with its frequency in Hz; indices 0, 1, 17 and 18 get a blank
 * prefix, index 16 gets "к ".
 */
namespace R64_ANKA_AVPA_PRD
{
    using System.Collections.Generic;

    /// <summary>
    /// Контрольные параметры.
    /// </summary>
    public class ANKA_AVPA_PRD_Param_Check_21_R : List<ListParamProverka_Check_21>
    {
        public bool Isbinding { get; set; }

        /// <summary>
        /// ANKA_AVPA_PRD_Param_Check_21_R - Панель контроля.
        /// </summary>
        public ANKA_AVPA_PRD_Param_Check_21_R()
        {
            Isbinding = false;
        }

        public void AddElements(int[] CommandFreq, int maxel = 18)
        {
            // The byte.MaxValue bound stops the byte counter wrapping, which would loop forever
            // when maxel is 255 or more.
            for (byte i = 0; i <= maxel && i < byte.MaxValue; i++)
            {
                // Indices past the array end are skipped, so a shorter array yields fewer rows.
                if (CommandFreq.Length > i)
                {

                    if (i == 0 || i == 1 || i == 17 || i == 18)
                    {
                        Add(new ListParamProverka_Check_21((byte)(i + 1), string.Format("{0} ({1}Гц)", "  ", CommandFreq[i]), true, " ", " ", " "));
                    }
                    else
                    {
                        // Other indices are labelled with the index minus one; index 2 becomes row
                        // 3 labelled "1".
                        Add(i == 16 ?
                        new ListParamProverka_Check_21((byte)(i + 1), string.Format("{0} ({1}Гц)", "к ", CommandFreq[i]), true, " ", " ", " ") :
                        new ListParamProverka_Check_21((byte)(i + 1), string.Format("{0} ({1}Гц)", i - 1, CommandFreq[i]), true, " ", " ", " "));
                    }
                }
            }
        }
    }
}
