/*
 * Builds a fixed seven-row table of check parameters. The list subclass fills itself in its
 * constructor. Each row holds a number, two label strings, a norm-range string and four value
 * strings, plus a read-only flag for each value column. New rows start with every value column
 * holding a single space.
 */
using System.Collections.Generic;

namespace R64_PVZL
{
    public class PVZL_Param_Check_04 : List<ListParamProverka_Check_04>
    {
        public PVZL_Param_Check_04()
        {
            // Arguments map by position, so the fourth string goes to Col_Норма. Row 1 therefore
            // gets Col_Норма "22...26" and " " in all four value columns.
            Add(new ListParamProverka_Check_04(1, "ПК", "±24 В", "22...26", " ", " ", " ", " "));
            // Rows 2 and 4–7 pass an empty Col0 instead of repeating the label of the row above.
            Add(new ListParamProverka_Check_04(2, "", "±9 В", "8...10", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(3, "ПП", "±24 В", "22...26", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(4, "", "+5 В", "4,75...5,25", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(5, "", "-5 В", "4,5...5,5", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(6, "", "±30 В", "30...35", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(7, "", "±120 В", "100...120", " ", " ", " ", " "));
        }
    }
    public class ListParamProverka_Check_04
    {
        public byte bNum { get; set; }
        public string Col0 { get; set; }

        public string Col1 { get; set; }

        public string Col_0_8 { get; set; }
        public string Col_1 { get; set; }
        public string Col_BAT { get; set; }
        public string Col_1_1 { get; set; }
        public string Col_Норма { get; set; }
        public bool boReadOnly_0_8 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_BAT { get; set; }
        public bool boReadOnly_1_1 { get; set; }

        /// <summary>
        /// Omitted string arguments default to a single space, not null or empty.
        /// </summary>
        public ListParamProverka_Check_04(byte _bNum, string _Col0, string _Col1, string _Col_Норма = " ", string _Col_0_8 = " ", string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 = " ")
        {
            // boReadOnly_BAT is not assigned here and keeps its default false, while the other
            // three flags start true.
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
