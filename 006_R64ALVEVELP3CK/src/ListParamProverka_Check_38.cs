/*
 * Holds one row of a command-check table: a number, four text cells, a check flag, three read-only
 * flags and an even-row flag derived from the number.
 */
namespace R64_ALVEVEL_P3CK
{
    public class ListParamProverka_Check_38 // пар-ры проверки команд При проверке 38
    {
        public System.Boolean Isbinding { get; set; }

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
        /// Omitted cells default to a single space, not an empty string, and the check flag
        /// defaults to false.
        /// </summary>
        public ListParamProverka_Check_38(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            // All three read-only flags start true, and nothing in the constructor clears them.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // True only for even numbers, so rows 1, 2, 3 get false, true, false.
            bg = ((bNum % 2) == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }

    }
}
