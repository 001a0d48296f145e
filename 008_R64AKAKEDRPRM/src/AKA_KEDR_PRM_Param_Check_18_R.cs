/*
 * Fills the list with maxel rows labelled ПА1 to ПАmaxel, then adds two fixed rows, КЧ1 and КЧ2,
 * numbered 33 and 34. Each row takes its CommandFreq entry as the first value and blanks
 * elsewhere. If the array is null or too short, that value is blank as well.
 */
using System.Collections.Generic;
namespace R64_AKA_KEDR_PRM
{
    public class AKA_KEDR_PRM_Param_Check_18_R : List<ListParamProverka_Check_18>
    {
        public bool Isbinding { get; set; }
        public AKA_KEDR_PRM_Param_Check_18_R()
        {
            Isbinding = false;
        }
        public void AddElements(int[] CommandFreq, int maxel = 32)
        {
            byte i = 0;
            for (i = 1; i <= maxel; i++)
            {
                // For example, with five frequencies and maxel 32, rows 1–5 show values and rows
                // 6–32 are blank.
                Add(CommandFreq != null && CommandFreq.Length > (i - 1) ? new ListParamProverka_Check_18(i, string.Format("ПА{0}", i), true, CommandFreq[(byte)(i - 1)].ToString(), " ", " ", " ", " ", " ") : new ListParamProverka_Check_18(i, string.Format("ПА{0}", i), true, " ", " ", " ", " ", " ", " "));
            }
            // КЧ rows always read indices 32 and 33, whatever maxel is, so with maxel 10 the
            // numbering jumps from 10 to 33.
            Add(CommandFreq != null && CommandFreq.Length > 32 ? new ListParamProverka_Check_18(33, "КЧ1", true, CommandFreq[32].ToString(), " ", " ", " ", " ", " ") : new ListParamProverka_Check_18(33, "КЧ1", true, " ", " ", " ", " ", " ", " "));
            Add(CommandFreq != null && CommandFreq.Length > 33 ? new ListParamProverka_Check_18(34, "КЧ2", true, CommandFreq[33].ToString(), " ", " ", " ", " ", " ") : new ListParamProverka_Check_18(34, "КЧ2", true, " ", " ", " ", " ", " ", " "));
        }
    }
}
