/*
 * Holds one row of the channel check table: a byte row number, up to four text columns, a checkbox
 * flag, a background flag and three read-only flags, all set by the constructor.
 */
using System;

namespace R64_UPKC_PRM
{
    public class ListParamProverka_Check_26
    {
        public bool Isbinding { get; set; }
        public System.Byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        public ListParamProverka_Check_26(System.Byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // bg alternates with the row number, e.g. rows 2 and 4 get true while rows 1 and 3 get
            // false.
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            // Columns not passed in default to a single space rather than an empty string.
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
