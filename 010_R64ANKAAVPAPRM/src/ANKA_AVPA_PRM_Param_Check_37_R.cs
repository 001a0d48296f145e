/*
 * Builds a numbered list of table rows from an array of command frequencies. The list class fills
 * itself through AddElements, which creates one row object per array value. Each row carries a
 * number, a parity flag, ten text columns and ten read-only flags.
 */
using System;
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRM
{
    public class ANKA_AVPA_PRM_Param_Check_37_R : List<ListParamProverka_Check_37>
    {
        public bool Isbinding { get; set; }
        public ANKA_AVPA_PRM_Param_Check_37_R()
        {
            Isbinding = false;
            
            
        }

        /// <summary>
        /// Adds rows numbered 1 to maxel, each taking its frequency from CommandFreq[i - 1];
        /// numbers with no matching array element are skipped, and a null array adds nothing. With
        /// CommandFreq = {100, 200, 300} and the default maxel of 14, only rows 1, 2 and 3 are
        /// added, with Col_2 equal to "100", "200" and "300".
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            for (byte i = 1; i <= maxel; i++)
            {
                // Each row gets its own number as text in Col_1, cbC set to true, the frequency in
                // Col_2 and a single space in Col_3 to Col_10.
                if (CommandFreq != null && CommandFreq.Length > i - 1) Add(new ListParamProverka_Check_37(i, String.Format("{0}", i), true, CommandFreq[i - 1].ToString(), " ", " ", " ", " ", " ", " ", " ", " "));
            }
        
        }
    }

    public class ListParamProverka_Check_37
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

        public string Col_8 { get; set; }

        public string Col_9 { get; set; }

        public string Col_10 { get; set; }



        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }
        public bool boReadOnly_4 { get; set; }
        public bool boReadOnly_5 { get; set; }
        public bool boReadOnly_6 { get; set; }
        public bool boReadOnly_7 { get; set; }
        public bool boReadOnly_8 { get; set; }
        public bool boReadOnly_9 { get; set; }
        public bool boReadOnly_10 { get; set; }
 
    

        public ListParamProverka_Check_37(Byte _bNum, String _Col_1, bool _cbC = false, String _Col_2 = " ", String _Col_3 = " ", String _Col_4 = " ", String _Col_5 = " ", String _Col_6 = " ", String _Col_7 = " ", String _Col_8 = " ", String _Col_9 = " ", String _Col_10 = " ")
        {
            Isbinding = false;
            // Every column starts out read-only, and nothing in this constructor clears these
            // flags.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = boReadOnly_4 = boReadOnly_5 = boReadOnly_6 = boReadOnly_7 = boReadOnly_8 = boReadOnly_9 = boReadOnly_10 = true;
            bNum = _bNum;
            // bg is true for even row numbers, so row 2 gives true and row 3 gives false.
            bg = bNum % 2 == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
            Col_6 = _Col_6;
            Col_7 = _Col_7;
            Col_8 = _Col_8;
            Col_9 = _Col_9;
            Col_10 = _Col_10;
        }
    }
}
