using System;
using System.Collections.Generic;

namespace R64_ALVEVEL_P3CK
{
    public class ALVEVEL_P3CK_Param_Check_38_R : List<ListParamProverka_Check_38>
    {
        public Boolean Isbinding { get; set; }

        public ALVEVEL_P3CK_Param_Check_38_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Rows are appended, never cleared, so each call adds maxel more rows (at most 255) to whatever is
        /// already held. CommandFreq2 and typepost are not read here.
        /// </summary>
        public void AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            for (byte i = 1; i != 0 && i <= maxel; i++)
            {
                // Row i shows CommandFreq[i - 1] (index 0 is command 1, as CheckMain fills it).
                // Zero, negative, missing or null leaves the cell blank.
                Add(CommandFreq != null && CommandFreq.Length >= i && CommandFreq[i - 1] > 0
                    ? new ListParamProverka_Check_38(i, string.Format("Команда {0}", i), true, CommandFreq[i - 1].ToString(), " ", " ")
                    : new ListParamProverka_Check_38(i, string.Format("Команда {0}", i), true, " ", " ", " "));
            }

        }
    }

}
