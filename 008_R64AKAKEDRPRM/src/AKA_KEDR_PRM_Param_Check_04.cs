using System.Collections.Generic;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Rows of the supply-voltage table (check 3): one per source; the measured value is entered in
    /// the BAT column, the only one open for editing.
    /// </summary>
    public class AKA_KEDR_PRM_Param_Check_04 : List<ListParamProverka_Check_04>
    {
        public AKA_KEDR_PRM_Param_Check_04()
        {
            Add(new ListParamProverka_Check_04(1, "Источник 1"));
            Add(new ListParamProverka_Check_04(2, "Источник 2"));
            Add(new ListParamProverka_Check_04(3, "Источник 3"));
            Add(new ListParamProverka_Check_04(4, "Источник 4"));
        }
    }
}
