/*
 * Holds a list of check rows, each with a number, four text columns and several flags. AddElements
 * fills the list with two fixed rows, and each row's constructor derives its own flags.
 */
namespace R64_ANKA_AVPA_PRM
{
    using System.Collections.Generic;

    public class ANKA_AVPA_PRM_Param_Check_06_R : List<ListParamProverka_Check_06>
    {
        public bool Isbinding { get; set; }

        public ANKA_AVPA_PRM_Param_Check_06_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Appends rows 1 and 2 with cbC set and columns 2 to 4 blank, without clearing first, so a
        /// second call duplicates them.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 2)
        {
            Add(new ListParamProverka_Check_06(1, "3-4", true, " ", " ", " "));
            Add(new ListParamProverka_Check_06(2, "6-7", true, " ", " ", " "));
        }
    }

    public class ListParamProverka_Check_06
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

        public ListParamProverka_Check_06(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            // All three read-only flags start true; nothing here clears them.
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            // True only for even numbers, so row 1 gets false and row 2 gets true.
            bg = bNum % 2 == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
