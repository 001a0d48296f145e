/*
 * Holds one row of a check table: a row number, a check flag, seven text columns and three
 * read-only flags. bg marks rows with an even number.
 */
namespace R64_AKA_KEDR_PRM
{
    public class ListParamProverka_Check_18
    {
        
        public bool Isbinding { get; set; }

        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }

        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }
        public string Col_5 { get; set; }
        public string Col_6 { get; set; }
        public string Col_7 { get; set; }

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        /// <summary>
        /// Only the number and the first column are required. Columns 2 to 7 default to a single
        /// space, the check flag starts false and Isbinding starts false.
        /// </summary>
        public ListParamProverka_Check_18(
            byte _bNum, string _Col_1,
            bool _cbC = false,
            string _Col_2 = " ",
            string _Col_3 = " ",
            string _Col_4 = " ",
            string _Col_5 = " ",
            string _Col_6 = " ",
            string _Col_7 = " ")
        {
            Isbinding = false;
            // All three read-only flags start true.
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            // Even numbers set bg: row 4 gives true, row 5 gives false.
            bg = (bNum % 2) == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
            Col_6 = _Col_6;
            Col_7 = _Col_7;
        }
}
}
