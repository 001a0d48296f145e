/*
 * Row model for a table of check parameters: a number, a checkbox value and up to four text
 * columns.
 */
namespace R64_PVZU_E
{
    public class ListParamProverka_Check_06
    {
        public bool Isbinding { get; set; }

        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public System.String Col_1 { get; set; }
        public System.String Col_2 { get; set; }
        public System.String Col_3 { get; set; }
        public System.String Col_4 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }


        public ListParamProverka_Check_06(byte _bNum, System.String _Col_1,
                                          bool _cbC = false, System.String _Col_2 = " ", System.String _Col_3 = " ", System.String _Col_4 = " ")
        {
            Isbinding = false;
            // All three read-only flags start true and Isbinding false whatever the arguments;
            // text columns left out default to a single space.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // bg alternates with the row number: bNum 4 gives true, 3 gives false.
            bg = ((bNum % 2) == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
