/*
 * Defines a table of check rows: a list type that fills itself with one row when built, and the
 * row type behind it. Each row holds a number, two label columns, a norm text, four value columns
 * and a read-only flag for each value column.
 */
namespace R64_ANKA_AVPA_PRM
{
    public class ANKA_AVPA_PRM_Param_Check_0405 : System.Collections.Generic.List<ListParamProverka_Check_0405>
    {
        public ANKA_AVPA_PRM_Param_Check_0405()
            : base()
        {
            // The one seeded row passes only the number, the two labels and the norm, so its four
            // value columns keep the single-space default.
            Add(new ListParamProverka_Check_0405(1, "Uстаб,В", "+5", "5±0,05"));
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
        public bool boReadOnly_0_8 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_BAT { get; set; }
        public bool boReadOnly_1_1 { get; set; }

        public ListParamProverka_Check_0405(byte _bNum, string _Col0, string _Col1, string _Col_Норма = " ", string _Col_0_8 = " ", string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 = " ")
        {
            // The BAT flag is not set here and stays at the bool default of false, so BAT is the
            // only value column not marked read-only.
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;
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
