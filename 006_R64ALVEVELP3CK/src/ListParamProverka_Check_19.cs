/*
 * Holds one row of the command table that ALVEVEL_P3CK_Param_Check_19_R builds: a number, a label,
 * a checkbox state and three text columns. The constructor locks every column read-only.
 */
namespace R64_ALVEVEL_P3CK
{
    //Класс заполнения переменных
    public class ListParamProverka_Check_19
    {
        public bool Isbinding
        {
            get;
            set;
        } // Isbinding

        public byte bNum
        {
            get;
            set;
        }

        public bool bg
        {
            get;
            set;
        }
        
        public bool cbC
        {
            get;
            set;
        }

        public string Col_1
        {
            get;
            set;
        }

        public string Col_2
        {
            get;
            set;
        }

        public string Col_3
        {
            get;
            set;
        }

        public string Col_4
        {
            get;
            set;
        }

        public bool boReadOnly_1
        {
            get;
            set;
        }

        public bool boReadOnly_2
        {
            get;
            set;
        }

        public bool boReadOnly_3
        {
            get;
            set;
        }

        public ListParamProverka_Check_19(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2=" ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;

            bNum = _bNum;
            // Even numbers set bg to true, so rows 2 and 4 get true and rows 1 and 3 get false.
            bg = ((bNum % 2) == 0) ? true : false;
            Col_1 = _Col_1;
            cbC = _cbC;
            // Columns not passed in default to a single space.
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;

        } // ListParamProverka_Check_19


    } // ListParamProverka_Check_19
}
