/*
 * Builds four fixed rows, numbered 1 to 4, titled 1K1, 2K1, 1K2 and 2K2. Only the middle column is
 * preset, to a range text; the other two columns hold a single space.
 */
using System.Collections.Generic;
namespace R64_PVZ_90
{
    public class PVZ_90_Param_Check_06 : List<ListParamProverka_Check_06>
    {
        public bool Isbinding { get; set; }
        public PVZ_90_Param_Check_06()
        {
            Isbinding = false;
            this.Add(new ListParamProverka_Check_06(1, "1K1", " ", "2,2...2,45", " "));
            this.Add(new ListParamProverka_Check_06(2, "2K1", " ", "2,2...2,45", " "));
            this.Add(new ListParamProverka_Check_06(3, "1K2", " ", "1,8...2,2", " "));
            this.Add(new ListParamProverka_Check_06(4, "2K2", " ", "1,8...2,2", " "));
        }
    }
}
