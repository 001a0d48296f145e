/*
 * Builds the preset rows for two parameter tables. Each table is a list subclass that fills itself
 * with fixed rows when it is created. A row holds a number, a label, three value columns and a
 * read-only flag for each column. The first list holds rows 4 to 6 with blank values, and the
 * second holds rows 1 to 6 using the constructor defaults.
 */
using System.Collections.Generic;

namespace R64_PVZU_E
{
    public class PVZU_E_Param_Check_07: List<ListParamProverka_Check_07>
    {
        public bool Isbinding { get; set; }

        public PVZU_E_Param_Check_07()
        {
            // The values are passed as single spaces, the same as the constructor defaults, so
            // these cells are blank but never null or empty.
            Add(new ListParamProverka_Check_07(4, "Uвых, В", " ", " ", " "));
            Add(new ListParamProverka_Check_07(5, "Pвых, Вт", " ", " ", " "));
            Add(new ListParamProverka_Check_07(6, "Pвых, дБ", " ", " ", " "));
        }
    }

    /// <summary>
    /// Rows of check_07's table "На Rэкв", numbered 1 to 6 as check_07 fills them (1 frequency, 2-3 currents
    /// typed by the operator, 4 voltage, 5 power in W, 6 power in dBm).
    /// </summary>
    public class PVZU_E_Param_Check_07_R : List<ListParamProverka_Check_07>
    {
        public bool Isbinding { get; set; }

        public PVZU_E_Param_Check_07_R()
        {
            Add(new ListParamProverka_Check_07(1, "Fвых, Гц"));
            Add(new ListParamProverka_Check_07(2, "Iпотр ПП, А"));
            Add(new ListParamProverka_Check_07(3, "Iпотр ПК, А"));
            Add(new ListParamProverka_Check_07(4, "Uвых, В"));
            Add(new ListParamProverka_Check_07(5, "Pвых, Вт"));
            Add(new ListParamProverka_Check_07(6, "Pвых, дБм"));
        }
    }

    public class ListParamProverka_Check_07
    {
        public bool Isbinding { get; set; }

        public byte bNum { set; get; }

        public string Col1 { set; get; }

        public string Col_0_8 { set; get; }

        public string Col_1 { set; get; }

        public string Col_1_1 { set; get; }

        public bool boReadOnly_0_8 { set; get; }

        public bool boReadOnly_1 { set; get; }

        public bool boReadOnly_1_1 { set; get; }

        /// <summary>
        /// Each value column that is not given defaults to a single space, so a row created with
        /// only a number and a label shows three blank cells.
        /// </summary>
        public ListParamProverka_Check_07(byte _bNum, string _Col1, string _Col_0_8 = " ", string _Col_1 = " ", string _Col_1_1 = " ")
        {
            // All three value columns start out read-only, so a cell stays locked unless code
            // clears its flag after construction.
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;
            bNum = _bNum;
            Col1 = _Col1;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_1_1 = _Col_1_1;
        }
    }

}
