/*
 * Holds one table row: a number, a title in Col1, and three value columns, each with a read-only
 * flag. The constructor sets values not given to a single space and marks all three columns
 * read-only.
 */
namespace R64_PVZ_90
{
    public class ListParamProverka_Check_06
    {
        public bool Isbinding { get; set; }
        public byte bNum { get; set; }
        public string Col1 { get; set; }
        public string Col_0_8 { get; set; }
        public string Col_1 { get; set; }
        public string Col_1_1 { get; set; }

        public bool boReadOnly_0_8 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_1_1 { get; set; }

        public ListParamProverka_Check_06(byte _bNum, string _Col1, string _Col_0_8 = " ", string _Col_1 = " ", string _Col_1_1 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;
            bNum = _bNum;
            Col1 = _Col1;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_1_1 = _Col_1_1;
        }
    }
}
