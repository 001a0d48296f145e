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
        /// Rows are appended, never cleared, so each call adds maxel more rows to whatever is
        /// already held. CommandFreq2 and typepost are not read here.
        /// </summary>
        public void AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            for (byte i = 1; i <= maxel; i++)
            {
                // Indexing starts at 1, so CommandFreq[0] is never shown; a frequency needs Length
                // > i, e.g. Length 33 for 32 rows. Zero, negative or null leaves the cell blank.
                Add(CommandFreq != null && CommandFreq.Length > i && CommandFreq[i] > 0
                    ? new ListParamProverka_Check_38(i, string.Format("Команда {0}", i), true, CommandFreq[i].ToString(), " ", " ")
                    : new ListParamProverka_Check_38(i, string.Format("Команда {0}", i), true, " ", " ", " "));
            }

        }
    }

}
