/*
 * Holds one row of check parameters: a byte number, a label, a norm text and four column values,
 * plus read-only flags for four of those columns.
 */
namespace R64_AKA_KEDR_PRD
{
    public class ListParamProverka_Check_22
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
        /// Any column text the caller leaves out becomes a single space rather than null.
        /// </summary>
        public ListParamProverka_Check_22(
            byte _bNum,          
            string _Col1,
            string _Col_Норма = " ",
            string _Col_0_8 = " ",
            string _Col_1 = " ",
            string _Col_BAT = " ",
            string _Col_1_1 = " "
          )
        {
            // Only three flags are set true here; boReadOnly_BAT keeps its default false, so that
            // column alone starts editable.
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;
            bNum = _bNum;
            Col1 = _Col1;
            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;
        }

    }


}
