using System.Collections.Generic;

namespace R64_PVZL
{
    /// <summary>
    /// Rows of check_07's table "На ВЧ кабель", numbered 1 to 6 as check_07 fills them (1 frequency,
    /// 2-3 currents typed by the operator, 4 voltage, 5 power in W, 6 power in dBm); the three value
    /// columns (0,8 Uном, Uном, 1,1 Uном) start as a single space.
    /// </summary>
    public class PVZL_Param_Check_07 : List<ListParamProverka_Check_07>
    {
        public bool Isbinding { get; set; }

        public PVZL_Param_Check_07()
        {
            Isbinding = false;
            Add(new ListParamProverka_Check_07(1, "Fвых, Гц"));
            Add(new ListParamProverka_Check_07(2, "Iпотр ПП, А"));
            Add(new ListParamProverka_Check_07(3, "Iпотр ПК, А"));
            Add(new ListParamProverka_Check_07(4, "Uвых, В"));
            Add(new ListParamProverka_Check_07(5, "Pвых, Вт"));
            Add(new ListParamProverka_Check_07(6, "Pвых, дБм"));
        }
    }

    /// <summary>The same rows for check_07's table "На Rэкв".</summary>
    public class PVZL_Param_Check_07_R : PVZL_Param_Check_07
    {
    }

    public class ListParamProverka_Check_07
    {
        public bool Isbinding { get; set; }

        public byte bNum { set; get; }

        /// <summary>The row's title (check_07.xaml's first column binds Name).</summary>
        public string Name { set; get; }

        public string Col_0_8 { set; get; }

        public string Col_1 { set; get; }

        public string Col_1_1 { set; get; }

        public bool boReadOnly_0_8 { set; get; }

        public bool boReadOnly_1 { set; get; }

        public bool boReadOnly_1_1 { set; get; }

        public ListParamProverka_Check_07(byte _bNum, string _Name, string _Col_0_8 = " ", string _Col_1 = " ", string _Col_1_1 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;
            bNum = _bNum;
            Name = _Name;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_1_1 = _Col_1_1;
        }
    }
}
