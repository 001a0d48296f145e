/*
 * Builds the rows of check table no. 26 as a list of row objects whose properties hold cell text
 * and flags. AddElements creates one row per element of an integer array, up to a limit, putting
 * the row number in the first column and the array value in the second. Each row's constructor
 * marks all eleven columns read-only and sets the background flag from the parity of the row
 * number.
 */
using System.Collections.Generic;
using DrvRetHF64;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Row collection for table 26; rows are added only through AddElements or the inherited List
    /// methods.
    /// </summary>
    public class ANKA_AVPA_PRM_Param_check_26_R : List<ListParamProverka_check_26>
    {
        /// <summary>
        /// Флаг для контроля переконвертирования данных в bunApSt при переключении кадров
        /// </summary>
        public bool Isbinding { get; set; }

        public ANKA_AVPA_PRM_Param_check_26_R()
            : base()
        {
            Isbinding = false;
        }

        /// <summary>
        /// maxel caps the row count; rows get consecutive numbers starting at 1, so row i always
        /// carries CommandFreq[i - 1].
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            for (byte i = 1; i <= maxel; i++)
            {
                // A null or short array stops rows from being added: with 3 elements and maxel 14,
                // only rows 1 to 3 are created, and a null array gives an empty list.
                if ((CommandFreq != null) && (CommandFreq.Length > (i-1)))
                    Add(new ListParamProverka_check_26(i, string.Format("{0}", i), true, CommandFreq[i - 1].ToString(),
                       " ", " ", " ", " ", " ", " ", " ", " ", " "));
            }
        }
    }

    /// <summary>
    /// One row of table 26: a row number, a background flag, a check flag and eleven text cells,
    /// each paired with its own read-only flag.
    /// </summary>
    public class ListParamProverka_check_26
    {
        /// <summary>
        /// Флаг для контроля переконвертирования данных в bunApSt при переключении кадров
        /// </summary>
        public bool Isbinding { get; set; }

        /// <summary>Номер строки</summary>
        public byte bNum { get; set; }
        /// <summary>Фон</summary>
        public bool bg { get; set; }

        /// <summary>
        /// Check flag taken from _cbC; it defaults to false, but AddElements always passes true.
        /// </summary>
        public bool cbC { get; set; }

        #region Col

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
        public string Col_11 { get; set; }
        #endregion

        #region boReadOnly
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
        public bool boReadOnly_11 { get; set; }

        #endregion

        /// <summary>
        /// Класс для строк (бортовое кодирование) № 26
        /// </summary>
        /// <param name="_bNum">№ строки</param>
        /// <param name="_Col_1">0, 1</param>
        /// <param name="_Col_2">0 .. 15</param>
        /// <param name="_Col_3">0 .. 65535</param>
        /// <param name="_Col_4">0, 1</param>
        /// <param name="_Col_5">0 .. 63</param> 
        /// <param name="_Col_6">0, 1</param>
        /// <param name="_Col_7">0 .. 63</param>
        /// <param name="_Col_8">0 .. 16777215</param>
        /// <param name="_Col_9">кН</param>
        /// <param name="_Col_10">вкл</param>        
        /// <param name="_Col_11">выкл</param>
        public ListParamProverka_check_26(
                byte _bNum,
                string _Col_1,
                bool _cbC = false,
                string _Col_2 = " ",
                string _Col_3 = " ",
                string _Col_4 = " ",
                string _Col_5 = " ",
                string _Col_6 = " ",
                string _Col_7 = " ",
                string _Col_8 = " ",
                string _Col_9 = " ",
                string _Col_10 = " ",
                string _Col_11 = " "
            )
        {
            this.Isbinding = false;

            // Все поля только для чтения
            boReadOnly_1 =
            boReadOnly_2 =
            boReadOnly_3 =
            boReadOnly_4 =
            boReadOnly_5 =
            boReadOnly_6 =
            boReadOnly_7 =
            boReadOnly_8 =
            boReadOnly_9 =
            boReadOnly_10 =
            boReadOnly_11 = true;

            // bNum is stored first because the background flag on the next line is computed from
            // it.
            bNum = _bNum;
            // Even-numbered rows get the background: row 2 gives true, row 3 gives false.
            bg = bNum % 2 == 0;
            // Col_1 comes from the caller as text and is not derived from bNum; AddElements passes
            // the same number as a string.
            Col_1 = _Col_1;
            cbC = _cbC;
            // Columns not given by the caller stay a single space, which is the default for Col_2
            // through Col_11.
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
            Col_6 = _Col_6;
            Col_7 = _Col_7;
            Col_8 = _Col_8;
            Col_9 = _Col_9;
            Col_10 = _Col_10;
            Col_11 = _Col_11;
        }
    }

}
