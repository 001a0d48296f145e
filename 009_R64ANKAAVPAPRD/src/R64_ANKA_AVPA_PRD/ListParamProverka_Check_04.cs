/*
 * Holds one row of the check 4 table: a row number, two label columns, a norm column and four
 * value columns, each value column with its own read-only flag. Every column left out of the
 * constructor call becomes a single space.
 */
using System;

namespace R64_ANKA_AVPA_PRD
{
    public class ListParamProverka_Check_04
    {
        public Byte bNum { get; set; }
        public String Col0 { get; set; }
        public String Col1 { get; set; }
        public String Col_0_8 { get; set; }
        public String Col_1 { get; set; }
        public String Col_BAT { get; set; }
        public String Col_1_1 { get; set; }
        public String Col_Норма { get; set; }
        public Boolean boReadOnly_0_8 { get; set; }
        public Boolean boReadOnly_1 { get; set; }
        public Boolean boReadOnly_BAT { get; set; }
        public Boolean boReadOnly_1_1 { get; set; }
        public ListParamProverka_Check_04(Byte _bNum, String _Col0, String _Col1,
            String _Col_Норма = " ", String _Col_0_8 = " ", String _Col_1 = " ", String _Col_BAT = " ", String _Col_1_1 = " ")
        {
            // Three of the four value columns start read-only. boReadOnly_BAT is not set and keeps
            // its default false.
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;
            bNum = _bNum;
            Col0 = _Col0;
            Col1 = _Col1;
            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;
        }
    }
}
