using System.Collections.Generic;

/*Параметры для калибровки*/
namespace R64_UPKC_PRD
{
    /// <summary>
    /// List of parameter-table rows for one check, intended for binding to an on-screen grid; rows
    /// keep the order in which they are added.
    /// </summary>
    public class UPKC_PRD_Param_Check_20_R : List<ListParamProverka_Check_20>
    {
        public bool Isbinding { get; set; }

        public UPKC_PRD_Param_Check_20_R()
        {
            Isbinding = false;
        }

        public void AddElements(int[] CommandFreq, int maxel = 18)
        {
            // Adds rows numbered 1 to maxel; CommandFreq does not affect the result, and each call
            // appends to the rows already present.
            for (byte i = 1; i <= maxel; i++)
                Add(new ListParamProverka_Check_20(i, "3-4", true, " ", " ", " ", " "));
        }//end AddElements(int[] CommandFreq,int maxel = 18)
    }//end class UPKC_PRD_Param_Check_20_R

    /*Количество столбцов таблицы параметров для настройки*/
    public class ListParamProverka_Check_20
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
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        public ListParamProverka_Check_20(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " ")
        {
            Isbinding = false;
            // Every new row starts with all three columns read-only.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;//номер команды
            // Even numbers get dark shading, so row 1 is light and row 2 dark, giving alternating
            // stripes.
            bg = bNum % 2 == 0 ? true : false;//окрашивать ли ячейку в темный цвет

            Col_1 = _Col_1;//значение _Col_1
            cbC = _cbC;//главный бит
            Col_2 = _Col_2;//комментарий 
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
        }
    }//end class ListParamProverka_Check_20
}//end namespace
