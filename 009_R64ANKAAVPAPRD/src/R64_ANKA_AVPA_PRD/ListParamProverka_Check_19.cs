/*
 * One row of a check table holds a row number, an even-row flag, a checkbox state, four text
 * columns and three read-only flags. The constructor fills every one of them, and all three
 * read-only flags always start set.
 */
using System.Windows;

namespace R64_ANKA_AVPA_PRD
{
    public class ListParamProverka_Check_19
    {
        #region Isbinding (0)

        public bool Isbinding { get; set; }
        #endregion Isbinding
        #region Properties (10)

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

        #endregion Properties

        // по умолчанию все значки CheckBox галочки нету.
        // если записать элемент cbC то все значки станут галочки есть.
        #region Constructors (1)

        public ListParamProverka_Check_19(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            this.Isbinding = false;
            // All three read-only flags start true, and no constructor argument changes them.
            boReadOnly_2 = boReadOnly_3 = true;
            boReadOnly_1 = true;
            bNum   = _bNum;
            // bg is true for even row numbers, so bNum 4 gives true and bNum 3 gives false,
            // alternating row by row.
            bg     = bNum % 2 == 0;
            Col_1  = _Col_1;
            cbC    = _cbC;
            Col_2  = _Col_2;
            Col_3  = _Col_3;
            Col_4  = _Col_4;

        
        }
        #endregion Constructors
   
    }

}
