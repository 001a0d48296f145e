/*
 * Holds one row of a check list (a number, a checkbox flag and five text columns) with three
 * read-only flags, all filled by the constructor.
 */
namespace R64_UPKC_PRD
{
    public class ListParamProverka_Check_06
    {
        public bool Isbinding { get; set; }

        public byte    bNum     { get; set; }
        public bool    bg       { get; set; }
        public string  Col_1    { get; set; }
        public bool    cbC      { get; set; }
        public string  Col_2    { get; set; }
        public string  Col_3    { get; set; }
        public string  Col_4    { get; set; }
        public string  Col_5    { get; set; }
    
        /// Блокировка єлементов вкладки 
        public bool boReadOnly_1    { get; set; }
        public bool boReadOnly_2    { get; set; }
        public bool boReadOnly_3    { get; set; }


        /// <summary>
        /// Unset text columns default to a single space rather than an empty string, and the
        /// checkbox starts unchecked.
        /// </summary>
        public ListParamProverka_Check_06(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " ")
        {
            Isbinding = false;

            // Every row starts with all three read-only flags on.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3  = true;

            bNum        = _bNum;
                // bg is true only for even numbers: rows 0 and 2 get it, rows 1 and 3 do not.
                bg      = bNum % 2 ==  0 ;
            Col_1       = _Col_1;
            cbC         = _cbC;
            Col_2       = _Col_2;
            Col_3       = _Col_3;
            Col_4       = _Col_4;
            Col_5       = _Col_5;
        }

    }
}
