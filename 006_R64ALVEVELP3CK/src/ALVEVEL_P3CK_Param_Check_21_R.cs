namespace R64_ALVEVEL_P3CK
{
    using System.Collections.Generic;

    /// <summary>
    /// Контрольные параметры.
    /// </summary>
    public class ALVEVEL_P3CK_Param_Check_21_R : List<ListParamProverka_Check_21>
    {
        public bool Isbinding { get; set; }

        /// <summary>
        /// ALVEVEL_P3CK_Param_Check_21_R - Панель контроля.
        /// </summary>
        public ALVEVEL_P3CK_Param_Check_21_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Appends one row per index from 0 to maxel inclusive, so the default of 18 gives up to 19
        /// rows. It stops at the end of CommandFreq, and rows already in the list are kept.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 18)
        {
            for (byte i = 0; i <= maxel && i < byte.MaxValue; i++)
            {
                if (CommandFreq.Length > i)
                {
                    // Index i is command i + 1 (CheckMain fills CommandFreq from command 1), so row
                    // bNum i + 1 reads, for example, "2 (1260Гц)" for index 1.
                    Add(new ListParamProverka_Check_21((byte)(i + 1), string.Format("{0} ({1}Гц)", i + 1, CommandFreq[i]), true, " ", " ", " "));
                }
            }
        }
    }
}
