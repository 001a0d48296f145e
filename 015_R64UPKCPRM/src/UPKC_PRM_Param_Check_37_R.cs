/*
 * Builds the rows of a command table. AddElements appends one row per command, numbered from 1 and
 * 32 rows by default, with the command's frequency or frequency pair in the second column.
 * Isbinding starts false on both the list and each row.
 */
using System;
using System.Collections.Generic;

namespace R64_UPKC_PRM
{
    public class UPKC_PRM_Param_Check_37_R : List<ListParamProverka_Check_37>
    {
        public bool Isbinding { get; set; }

        public UPKC_PRM_Param_Check_37_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Reads CommandFreq[i-1] and CommandFreq2[i-1] for i from 1 to maxel, so both arrays need
        /// at least maxel entries. For typepost 0 to 3 the column shows both values; otherwise it
        /// shows only the first. A value of 0 or less shows ---, so 1200 and 0 give 1200/---.
        /// </summary>
        public void AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            for (Byte i = 1; i <= maxel; i++)
            {
                string advFreq;
                if (typepost == 0 || typepost == 1 || typepost == 2 || typepost == 3)
                {
                    advFreq = String.Format("{0}/{1}", CommandFreq[i - 1] > 0 ? (object)CommandFreq[i - 1] : "---",
                                              CommandFreq2[i - 1] > 0 ? (object)CommandFreq2[i - 1] : "---");
                }
                else
                {
                    advFreq = String.Format("{0}", CommandFreq[i - 1] > 0 ? (object)CommandFreq[i - 1] : "---",
                                              CommandFreq2[i - 1] > 0 ? (object)CommandFreq2[i - 1] : "---");
                }
                this.Add(new ListParamProverka_Check_37(i, String.Format("{0}", i),
                                                     true,
                                                     advFreq,
                                                     " ",
                                                     " "));
            }
        }
    }

    /// <summary>
    /// One table row. AddElements fills Col_1 with the row number as text and sets cbC true.
    /// </summary>
    public class ListParamProverka_Check_37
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

        /// <summary>
        /// bg is true for even row numbers. All three read-only flags start true.
        /// </summary>
        public ListParamProverka_Check_37(byte _bNum, string _Col_1, bool _cbC = false,
                                       string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
