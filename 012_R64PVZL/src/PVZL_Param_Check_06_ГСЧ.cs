/*
 * Builds a fixed three-row table numbered 1 to 3 as it is constructed; each row carries only a
 * label, and all three cells are passed as a single space, the same as the constructor defaults.
 */
using System.Collections.Generic;
namespace R64_PVZL
{
    public class PVZL_Param_Check_06_ГСЧ : List<ListParamProverka_Check_06>
    {
        public bool Isbinding { get; set; }
        public PVZL_Param_Check_06_ГСЧ()
        {
            Isbinding = false;
            this.Add(new ListParamProverka_Check_06(1, "Х4 \"ВЧ\""," "," "," "));
            this.Add(new ListParamProverka_Check_06(2, "Х2 \"ГЕТ\"", " ", " ", " "));
            this.Add(new ListParamProverka_Check_06(3, "Х3 \"1 кГц\"", " ", " ", " "));
        }
    }
}
