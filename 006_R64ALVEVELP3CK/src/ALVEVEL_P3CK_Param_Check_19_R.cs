using System;
using System.Collections.Generic;

namespace R64_ALVEVEL_P3CK
{
    /// <summary>
    /// A list of per-command rows for check 19, filled by AddElements.
    /// </summary>
    public class ALVEVEL_P3CK_Param_Check_19_R : System.Collections.Generic.List<ListParamProverka_Check_19>
    {
        public bool Isbinding
        {
            get;
            set;
        } // Isbinding

        public ALVEVEL_P3CK_Param_Check_19_R()
            : base()
        {
            Isbinding = false;
        }

        public void AddElements(int[] CommandFreq, int maxel=32)
        {
            // Row j shows CommandFreq[j - 1] (index 0 is command 1, as CheckMain fills it); a null
            // or short array gives rows with a blank frequency. The byte counter stops at 255 rows
            // when maxel is larger, since it wraps to 0.
            for (byte j = 1; j != 0 && j <= maxel; j++)
            {
                if ((CommandFreq != null) && (CommandFreq.Length >= j) && (CommandFreq[j - 1] > 0))
                    this.Add(new ListParamProverka_Check_19(j, String.Format("Команда {0}", j), true, CommandFreq[j - 1].ToString(), " ", " "));
                else
                    this.Add(new ListParamProverka_Check_19(j, String.Format("Команда {0}", j), true, " ", " ", " "));
            }
        } // AddElements

    } // ALVEVEL_P3CK_Param_Check_19_R
}
