using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// параметры для модуля между параметры для модулем выход
    /// 
    /// </summary>
    public class ANKA_AVPA_PRD_Param_Check_25_R : List<ListParamProverka_Check_25>
    {
        /// <summary>
        /// можно изменять асинхронный
        /// </summary>
        public bool Isbinding { get; set;}
        /// <summary>
        /// конструктор без параметров
        /// </summary>
        public ANKA_AVPA_PRD_Param_Check_25_R()
        {
            // The list starts with Isbinding false and with no rows; rows appear only after
            // AddElements is called, and each call appends to any rows already present.
            Isbinding = false;
        }

        /// <summary>
        /// добавить последовательно элементы
        /// </summary>
        /// <param name="CommandFreq">массив с частотами для колонки F1</param>
        /// <param name="maxel">кол-во элементов = 14</param>
        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            // The counter is a byte, so a maxel of 255 or more stops at 255 rows, where the counter
            // wraps from 255 back to 0. Row i takes CommandFreq[i + 1] (command i,
            // as CheckMain fills it) for column 2 when the array has that element; a null or short
            // array leaves the remaining rows with a single space, so with a 10-element array rows 9
            // to 14 are blank. Every row is created with the checkbox set.
            for (byte i = 1; i != 0 && i <= maxel; i++)
                Add(CommandFreq!=null && CommandFreq.Length>i+1? new ListParamProverka_Check_25(i, string.Format("{0}", i), true, CommandFreq[i + 1].ToString(), " ", " ", " ", " ", " ") :
                    new ListParamProverka_Check_25(i, string.Format("{0}", i), true, " ", " ", " ", " ", " ", " "));

        }


    }


    /// <summary>
    /// одна ячейка датагрид
    /// </summary>
    public class ListParamProverka_Check_25
    {
        /// <summary>
        /// можно изменять асинхронный
        /// </summary>
        public bool Isbinding { get; set; }

        /// <summary>
        /// номер ячейки
        /// </summary>
        public byte bNum { get; set; }

       /// <summary>
       /// цвет
       /// </summary>
        public bool bg { get; set; }

        ///<summary>
        /// значение для чекбокса
        ///</summary>
        public bool cbC { get; set; }


        /// <summary>
        /// столбец - 1 - "Nп/п"
        /// </summary>
        public string Col_1 { get; set; }

        /// <summary>
        /// столбец - 2 - "Частоты проверки F1(под.), Гц"
        /// </summary>
        public string Col_2 { get; set; }

        /// <summary>
        /// столбец - 3 - "Частоты проверки F2(над.), Гц"
        /// </summary>
        public string Col_3 { get; set; }

        /// <summary>
        /// столбец - 4 - "Номер генератора"
        /// </summary>
        public string Col_4 { get; set; }

        /// <summary>
        /// столбец - 5 - "Частота Гц"
        /// </summary>
        public string Col_5 { get; set; }

        /// <summary>
        /// столбец - 6 - "Амплитуда генератора, В"
        /// </summary>
        public string Col_6 { get; set; }

        /// <summary>
        /// столбец - 7 - "Скорость КП  бод/с"
        /// </summary>
        public string Col_7 { get; set; }


        /// <summary>
        /// ячейка редактируется
        /// </summary>
        public bool boReadOnly_1 { get; set; }

        /// <summary>
        /// ячейка редактируется
        /// </summary>
        public bool boReadOnly_2 { get; set; }

        /// <summary>
        /// ячейка редактируется
        /// </summary>
        public bool boReadOnly_3 { get; set; }
        /// <summary>
        /// ячейка редактируется
        /// </summary>
        public bool boReadOnly_4 { get; set; }
        /// <summary>
        /// ячейка редактируется
        /// </summary>
        public bool boReadOnly_5 { get; set; }
        /// <summary>
        /// ячейка редактируется
        /// </summary>
        public bool boReadOnly_6 { get; set; }



        
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="_bNum">номер ячейки</param>
        /// <param name="_Col_1">столбец 1</param>
        /// <param name="_cbC">значение для для чекбокса</param>
        /// <param name="_Col_2">столбец 2</param>
        /// <param name="_Col_3">столбец 3</param>
        /// <param name="_Col_4">столбец 4</param>
        /// <param name="_Col_5">столбец 5</param>
        /// <param name="_Col_6">столбец 6</param>
        /// <param name="_Col_7">столбец 7</param>
        public ListParamProverka_Check_25(byte _bNum, string _Col_1, bool _cbC = false,
            string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " ", string _Col_6 = " ", string _Col_7 = " ")
        {
            // A new row always starts with Isbinding false, whatever the list's own flag holds.
            Isbinding = false;

            // All six editable-state flags start as true; any change to one cell's editability has
            // to be made after construction.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = boReadOnly_4 = boReadOnly_5 = boReadOnly_6 = true;

            bNum = _bNum;

            // Even row numbers get the shaded background, so with numbering from 1 the shading
            // starts on the second row and alternates from there.
            bg = bNum % 2 == 0;
                       
            Col_1 = _Col_1;
            
            cbC = _cbC;

            // Columns 2 to 7 default to a single space, not an empty string, so unfilled cells
            // hold one space.
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
            Col_6 = _Col_6;
            Col_7 = _Col_7;

            

        }
    }
}
