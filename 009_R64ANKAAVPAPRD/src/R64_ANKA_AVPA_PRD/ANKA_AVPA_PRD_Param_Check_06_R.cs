/*
 * Holds the rows of a parameter-check table. AddElements appends fixed rows, and the row
 * constructor fills each one with a number, label, checkbox state and blank text columns, marks it
 * read-only and derives an alternating background flag from its number.
 */
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRD
{
    public class ANKA_AVPA_PRD_Param_Check_06_R : List<ListParamProverka_Check_06>
    {
        public bool Isbinding { get; set; }
        public ANKA_AVPA_PRD_Param_Check_06_R()
        {
            Isbinding = false;
        }
        /// <summary>
        /// Appends the same two rows on every call, so a second call leaves four rows with numbers
        /// 1 and 2 repeated.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 2)
        {
            Add(new ListParamProverka_Check_06(1, "3-40%:8D/ЧМОК/", true, " ", " ", " "));
            Add(new ListParamProverka_Check_06(2, "6-70%:8D/ЧМОК/", true, " ", " ", " "));
        }
    }


    public class ListParamProverka_Check_06 
        
    {
        #region Binding = false, del PropNotify

        public bool Isbinding { get; set; }
        #endregion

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
        public ListParamProverka_Check_06(byte _bNum, string _Col_1, bool _cbC = false,
            string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            // All three read-only flags start true; only the property setters change them.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            this.bNum = _bNum;
             // True for even numbers, so row 1 gets false and row 2 gets true.
             bg = bNum % 2 == 0;
            this.Col_1 = _Col_1;
            this.cbC = _cbC;
            this.Col_2 = _Col_2;
            this.Col_3 = _Col_3;
            this.Col_4 = _Col_4;
        }
    }
}
