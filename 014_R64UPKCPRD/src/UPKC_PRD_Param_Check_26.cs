/*
 * Builds the rows of a table with one numbered row per command, each showing its frequency or
 * frequencies, with "---" where a frequency is not positive.
 */
using System.Collections.Generic;

namespace R64_UPKC_PRD
{
    public class UPKC_PRD_Param_Check_26_R : List<ListParamProverka_Check_26>
    {
        public bool Isbinding { get; set; }
        public UPKC_PRD_Param_Check_26_R()
            : base()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Reads CommandFreq and CommandFreq2 at positions 0 to maxel - 1, so both arrays need at
        /// least maxel items.
        /// </summary>
        public void AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            for (byte i = 1; i <= maxel; i++)
            {
                string stst;
                // For typepost 0 to 3, both frequencies are shown, so 1200 and 0 give "1200/---";
                // any other typepost shows only the first frequency.
                if (((typepost == 0 || typepost == 1) || (typepost == 2 || typepost == 3)))
                {
                    stst = string.Format("{0}/{1}", CommandFreq[i - 1] > 0 ? CommandFreq[i - 1] : (object)"---", CommandFreq2[i - 1] > 0 ? CommandFreq2[i - 1] : (object)"---");
                }
                else
                {
                    stst = string.Format("{0}", CommandFreq[i - 1] > 0 ? CommandFreq[i - 1] : (object)"---", CommandFreq2[i - 1] > 0 ? CommandFreq2[i - 1] : (object)"---");
                }

                // Col_1 holds only the row number, because the format uses only its first
                // argument.
                Add(new ListParamProverka_Check_26(i, string.Format("{0}", i, CommandFreq[i - 1] > 0 ? CommandFreq[i - 1] : (object)"---"), true, stst, " ", " "));
            }

        }


    }

    public class ListParamProverka_Check_26
    {
        public bool Isbinding { get; set; }
        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        public ListParamProverka_Check_26(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;

            // Every row starts read-only and not bound.
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            // Even row numbers set bg, which gives alternating rows: row 2 is true and row 3 is
            // false.
            bg = bNum % 2 == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }

}
