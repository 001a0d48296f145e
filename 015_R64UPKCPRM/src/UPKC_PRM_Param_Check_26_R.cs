/*
 * Builds the channel check table from two parallel value arrays and reports whether every shown
 * value was present. AddElements appends one row per number from 1 to maxel, reading index i-1 of
 * each array, so both arrays need at least maxel elements. Rows are appended rather than replaced,
 * so each call grows the list further.
 */
using System;
using System.Collections.Generic;

namespace R64_UPKC_PRM
{
    public class UPKC_PRM_Param_Check_26_R : List<ListParamProverka_Check_26>
    {
        public bool Isbinding { get; set; }

        public UPKC_PRM_Param_Check_26_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Заполняет представление проверки каналов ПРМ
        /// </summary>
        /// <param name="CommandFreq">Активный массив</param>
        /// <param name="CommandFreq2">Массив по основной постоянной</param>
        /// <param name="typepost">Тип поста</param>
        /// <param name="maxel">Максимальное количество строк в таблице</param>
        /// <returns>Успешность выполнения операции</returns>
        public bool AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            bool Card_Ok = true;
            // Rows are numbered from 1, so the default maxel of 32 reads array indices 0 to 31.
            for (byte i = 1; i <= maxel; i++)
            {
                string pr_val;
                // Post types 0 to 3 show both values as active/main, e.g. 120 and 0 give
                // "120/---".
                if (typepost == 0 || typepost == 1 ||
                    typepost == 2 || typepost == 3)
                {
                    pr_val = string.Format("{0}/{1}",
                                           CommandFreq[i - 1] > 0 ? CommandFreq[i - 1].ToString() : "---",
                                           CommandFreq2[i - 1] > 0 ? CommandFreq2[i - 1].ToString() : "---");
                }
                else
                {
                    // Any other post type shows only the active value, e.g. "---" when that value
                    // is 0.
                    pr_val = string.Format("{0}",
                                           CommandFreq[i - 1] > 0 ? CommandFreq[i - 1].ToString() : "---",
                                           CommandFreq2[i - 1] > 0 ? CommandFreq2[i - 1].ToString() : "---");
                }
                // A dash appears only where a value was zero or below, and it clears Card_Ok for
                // the whole call while later rows are still added.
                if (pr_val.IndexOf("-") != -1)
                {
                    Card_Ok = false;
                }
                // The row number and the first column both carry i, the checkbox flag is set, and
                // the last two columns stay blank.
                this.Add(new ListParamProverka_Check_26(
                                i,
                                string.Format("{0}", i),
                                true,
                                pr_val,
                                " ",
                                " "));
            }
            return Card_Ok;
        }
    }
}
