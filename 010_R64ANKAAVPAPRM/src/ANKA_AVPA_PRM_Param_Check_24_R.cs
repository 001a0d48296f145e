/*
 * Builds rows for a table from an integer array, one row per array element up to a set count.
 * AddElements walks positions 1 through maxel and adds a row only while the array has an element
 * there, so a null or short array gives fewer rows. Each row stores its number, a label, the
 * element as text and blank remaining columns. Rows start fully read-only and get a parity flag
 * from their number.
 */
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRM
{
    public class ANKA_AVPA_PRM_Param_Check_24_R : List<ListParamProverka_Check_24>
    {
        public bool Isbinding { get; set; }
        public ANKA_AVPA_PRM_Param_Check_24_R()
        {
            Isbinding = false;
        }
        /// <summary>
        /// Appends to whatever the list already holds, so calling it twice adds each row again.
        /// Example: CommandFreq {5, 7, 9} with maxel 14 adds rows 1 to 3 with Col_2 "5", "7", "9",
        /// and no "к" row, because position 14 is never reached.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            for (byte bCycle = 1; bCycle <= maxel; bCycle++)
            {
                if (CommandFreq != null && CommandFreq.Length > bCycle - 1)
                {
                    // Only the row at position maxel is labelled "к"; every earlier row uses its
                    // own number as the label.
                    if (bCycle != maxel)
                        Add(new ListParamProverka_Check_24(bCycle, string.Format("{0}", bCycle), true, CommandFreq[bCycle - 1].ToString(), " ",
                               " ", " ", " ", " ", " ", " ", " "));
                    else
                        Add(new ListParamProverka_Check_24(bCycle, "к", true, CommandFreq[bCycle - 1].ToString(), " ",
                            " ", " ", " ", " ", " ", " ", " "));
                }
            }
        }
    }
    public class ListParamProverka_Check_24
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

        public ListParamProverka_Check_24(byte _bNum, string _Col_1, bool _cbC = false,
           string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " ",
           string _Col_6 = " ", string _Col_7 = " ", string _Col_8 = " ", string _Col_9 = " ",
           string _Col_10 = " ")
        {
            Isbinding = false;
            // Every column starts read-only, so a caller must clear a flag to make that column
            // editable.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = boReadOnly_4 = boReadOnly_5 =
                boReadOnly_6 = boReadOnly_7 = boReadOnly_8 = boReadOnly_9 = boReadOnly_10 = true;

            bNum = _bNum;
            // True for even numbers: row 2 gives true and row 3 gives false, so rows alternate.
            bg = (bNum % 2 == 0);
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
