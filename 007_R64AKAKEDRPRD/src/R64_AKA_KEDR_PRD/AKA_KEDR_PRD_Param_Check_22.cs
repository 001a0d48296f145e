using System.Collections.Generic;

namespace R64_AKA_KEDR_PRD
{
    /// <summary>
    /// Таблица напряжений источников (check_22): строки вводятся вручную, по 6 параметров на строку
    /// (наименование, норма, 0,8 Uном, Uном, БАТ, 1,1 Uном).
    /// </summary>
    public class AKA_KEDR_PRD_Param_Check_22 : List<ListParamProverka_Check_22>
    {
        public const int CountRows = 6;

        public AKA_KEDR_PRD_Param_Check_22()
        {
            for (byte i = 1; i <= CountRows; i++)
                Add(new ListParamProverka_Check_22(i, " "));
        }
    }
}
