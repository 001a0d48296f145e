/*
 * Builds a fixed list of three table rows, each with a number, a caption, a checkbox flag and
 * three text columns; a row's background flag is derived from its number.
 */
namespace R64_PVZ_90
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;

    public class PVZ_90_Param_check_30_R : List<ListParamProverka_check_30>
    {
        public bool Isbinding { get; set; }

        public PVZ_90_Param_check_30_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Each call appends the same three rows, numbered 4, 5 and 6, so calling it again adds
        /// duplicates rather than replacing them.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 3)
        {
            Add(new ListParamProverka_check_30(4, "ЛФ", true, "", "", "80-300"));
            Add(new ListParamProverka_check_30(5, "'УВЧ' ПРМ-1", true, "", "", "90-150"));
            Add(new ListParamProverka_check_30(6, "'ПЧ' ПРМ-1", true, "", "", "200-280"));
        }
    }

    public class ListParamProverka_check_30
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

        public ListParamProverka_check_30(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;

            // All three read-only flags start true, and the constructor gives no way to set them
            // otherwise.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // True for even numbers, so rows 4 and 6 get true and row 5 false, alternating down
            // the list.
            bg = ((bNum % 2) == 0);
            Col_1 = _Col_1;
            cbC = _cbC;

            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
