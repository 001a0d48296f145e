/*
 * A list filled in its constructor with four rows numbered 1 to 4, each holding a nominal supply
 * value and its tolerance text; only row 1 carries the column label.
 */
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Класс исходных параметров проверки
    /// </summary>
    public class ANKA_AVPA_PRD_Param_Check_04 : List<ListParamProverka_Check_04>
    {
        public ANKA_AVPA_PRD_Param_Check_04()
        {
            Add(new ListParamProverka_Check_04(1,   "Uстаб,В",   "+6",  "6±0,5"));
            Add(new ListParamProverka_Check_04(2, "",            "+6",    "6±0,5"));
            Add(new ListParamProverka_Check_04(3, "",            "+5",    "5±0,5"));
            Add(new ListParamProverka_Check_04(4, "",           "+24",  "24±1"));
        }
    }
}
