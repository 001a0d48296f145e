/*
 * Holds one row of check data: a byte number, a label, a norm value, four column strings and
 * read-only flags for four of those columns, with all omitted strings defaulting to a single
 * space.
 */
namespace R64_AKA_KEDR_PRM
{
    public class ListParamProverka_Check_04
    {
        public byte bNum { get; set; }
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
        /// Any column value left out becomes a single space rather than null or empty.
        /// </summary>
        public ListParamProverka_Check_04(byte _bNum, string _Col1, string _Col_Норма = " ", string _Col_0_8 = " ", string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 = " ")
        {
            bNum = _bNum;
            Col1 = _Col1;
            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;
            // Three flags start true, while boReadOnly_BAT is not assigned here and keeps its
            // default false.
            this.boReadOnly_0_8 = this.boReadOnly_1 = this.boReadOnly_1_1 = true;
        }
    }
}
