/*
 * Builds a list of numbered display rows, one per command from 1 to maxel, each labelled "Команда
 * N" with a checked first box and, when the frequency is positive, that frequency in the second
 * column. Every row is created read-only and highlighted when its number is even, so the shading
 * alternates.
 */
using System.Collections.Generic;

namespace R64_ALVEVEL_P3CK
{
    public class ALVEVEL_P3CK_Param_Check_37_R : List<ListParamProverka_Check_37>
    {
        public bool Isbinding { get; set; }

        public ALVEVEL_P3CK_Param_Check_37_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Appends rather than replaces, so a second call adds another full set of rows after the
        /// first.
        /// </summary>
        public void AddElements(int[] CommandFreq, int[] CommandFreq2, int typepost, int maxel = 32)
        {
            // The p != 0 test stops the byte counter where it would wrap from 255 to 0, so maxel =
            // 300 yields 255 rows and maxel <= 0 yields none.
            for (byte p = 0x01; p != 0 && p <= maxel; p++)
            {
                // Row p shows CommandFreq[p - 1] (index 0 is command 1, as CheckMain fills it); a
                // shorter or null array leaves the later rows blank.
                if (CommandFreq != null && CommandFreq.Length >= p && CommandFreq[p - 1] > 0)
                {
                    Add(new ListParamProverka_Check_37(p, string.Format("Команда {0}", p), true, CommandFreq[p - 1].ToString(), " ", " "));
                }
                else
                {
                    // Zero or negative frequencies also land here and leave the second column
                    // blank.
                    Add(new ListParamProverka_Check_37(p, string.Format("Команда {0}", p), true, " ", " ", " "));
                }
            }
        }
    }
    /// <summary>
    /// параметры для нумерации
    /// </summary>
    public class ListParamProverka_Check_37
    {
        public bool Isbinding { get; set; }//Биндинг

        public byte bNum { get; set; }//Нумерованный стобик

        /// <summary>
        /// Подсветка
        /// </summary>
        public bool bg { get; set; }

        /// <summary>
        /// Первый cb
        /// </summary>
        public bool cbC { get; set; }

        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        public ListParamProverka_Check_37(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;

            bNum = _bNum;
            // Row 2 is highlighted; rows 1 and 3 are not.
            bg = (bNum % 2) == 0;

            Col_1 = _Col_1;

            cbC = _cbC;

            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
