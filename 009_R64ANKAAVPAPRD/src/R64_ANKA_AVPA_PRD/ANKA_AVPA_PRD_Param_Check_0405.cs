/*
 * Builds a fixed table of check rows. The list type fills itself with one row when constructed,
 * and each row holds a number, text columns and per-column read-only flags.
 */
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRD
{
    public class ANKA_AVPA_PRD_Param_Check_0405 : List<ListParamProverka_Check_0405>
    {
        public ANKA_AVPA_PRD_Param_Check_0405()
        {

            // The fourth argument goes to Col_Норма, not Col_0_8, because the constructor takes
            // the norm before the four value columns. The remaining columns get a single space.
            this.Add(new ListParamProverka_Check_0405(1,  "Uстаб,В", "+5", "5±0,05", " ", " ", " " ," "));
        }
    }


    public class ListParamProverka_Check_0405
    {
        public byte bNum { get; set; }

        public string Col0 { get; set; }

        public string Col1 { get; set; }

        public string Col_0_8 { get; set; }

        public string Col_1 { get; set; }

        public string Col_BAT { get; set; }

        public string Col_1_1 { get; set; }

        public string Col_Норма { get; set; }

        public bool boReadOnly_0_8 { get; set; } = true;

        public bool boReadOnly_1 { get; set; } = true;

        /// <summary>
        /// This defaults to false, so BAT is the only one of the four value columns not flagged
        /// read-only.
        /// </summary>
        public bool boReadOnly_BAT { get; set; }

        public bool boReadOnly_1_1 { get; set; } = true;


        /// <summary>
        /// Omitted text columns default to a single space rather than empty or null.
        /// </summary>
        public ListParamProverka_Check_0405(byte _bNum, string _Col0, string _Col1, string _Col_Норма = " ", string _Col_0_8 = " ", 
            string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 =  " ")
            {
            bNum = _bNum;
            Col0 = _Col0;
            Col1 = _Col1;

            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;   
        }
    }

}
