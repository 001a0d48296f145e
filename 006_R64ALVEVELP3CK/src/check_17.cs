/*
 * Builds the rows for a list of numbered commands. ALVEVEL_P3CK_Param_Check_17_R is itself the
 * list, and AddElements appends one ListParamProverka_Check_17 per command, numbered from 1, with
 * a frequency label read from two parallel arrays. Each row holds its number, an even/odd
 * background flag, a checkbox flag and four text columns.
 */
namespace R64_ALVEVEL_P3CK
{
    public class ALVEVEL_P3CK_Param_Check_17_R : System.Collections.Generic.List<ListParamProverka_Check_17>
    {
        public bool Isbinding { get; set; }
        public ALVEVEL_P3CK_Param_Check_17_R()
        {
            Isbinding = false;
        }
        /// <summary>
        /// Both arrays need at least maxel entries, because element i-1 is read for each i.
        /// Non-positive values print as "---". For typepost 0–3 the label is "first/second", so
        /// 1200 and 0 give "1200/---"; other types show only the first value. Rows are appended
        /// rather than replaced, and each starts checked.
        /// </summary>
        public void AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            for (byte i = 1; i != 0 && i <= maxel; i++)
            {
                string s;
                if (typepost == 0 || typepost == 1 || typepost == 2 || typepost == 3)
                s = string.Format("{0}/{1}", CommandFreq[i - 1] > 0 ? CommandFreq[i - 1] : (object)"---", CommandFreq2[i - 1] > 0 ? CommandFreq2[i - 1] : (object)"---");
            else
                s = string.Format("{0}", CommandFreq[i - 1] > 0 ? CommandFreq[i - 1] : (object)"---", CommandFreq2[i - 1] > 0 ? CommandFreq2[i - 1] : (object)"---");

                // A byte counter keeps maxel within 255. A larger maxel wraps i to 0, which ends
                // the loop.
                this.Add(new ListParamProverka_Check_17(i, string.Format("{0}", i), true, s, " ", " "));
            }
        }
    }

    public class ListParamProverka_Check_17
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
        public ListParamProverka_Check_17(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            Isbinding = false;
            bNum = _bNum;
            // True for even numbers, so rows 2, 4, 6 … alternate with 1, 3, 5 …
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1; cbC = _cbC; Col_2 = _Col_2; Col_3 = _Col_3; 
            Col_4 = _Col_4;
        }
    }
}
