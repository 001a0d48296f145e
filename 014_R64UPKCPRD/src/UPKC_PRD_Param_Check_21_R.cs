namespace R64_UPKC_PRD {
    using System.Collections.Generic;
  
    /// <summary>
    /// Row list for check 21: one header row, then one row per code, all read-only with blank
    /// result columns.
    /// </summary>
    public class UPKC_PRD_Param_Check_21_R : List<ListParamProverka_Check_21> {

        /// <summary>
        /// Признак того, что параметры связы с окном - изменил, значит пересчитать
        /// </summary>
        public bool Isbinding { get; set; }
        /// <summary>
        /// Isbinding starts false, meaning nothing has been changed through the window yet.
        /// </summary>
        public UPKC_PRD_Param_Check_21_R() {
            Isbinding = false; 
        }

        /// <summary>
        /// Метод, который формирует строки для вывода на печать
        /// Каждый 2 строки делаем bgcolor в серый цвет
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 32) {

            //Заголовок
            Add(new ListParamProverka_Check_21(33, "КC", true, " ", " ", " ", " ", " ", " "));

            // Rows are numbered from 1 up to maxel, so a maxel of 0 or less leaves only the header
            // row.
            for (byte i = 01; i <= maxel; i++) {  
                Add(new ListParamProverka_Check_21(i, string.Format("{0}", i), true, " ", " ", " ", " ", " ", " "));
            }
        }

    }//class

    public class ListParamProverka_Check_21 {
 
        /// <summary>
        /// Признак того, что параметры связы с окном - изменил, значит пересчитать
        /// </summary>
        public bool Isbinding { get; set; }


        /// <summary>
        /// Номер строки
        /// 33 для заголовка таблицы
        /// 0 неизвестный байт
        /// </summary>
        public byte bNum { get; set; }

        /// <summary>
        /// Флаг четности строки
        /// </summary>
        public bool bg { get; set; }

        /// <summary>
        /// True если код С в таблице
        /// </summary>
        public bool cbC { get; set; }

        public string Col_1 { get; set; }

        public string Col_2 { get; set; }

        public string Col_3 { get; set; }

        public string Col_4 { get; set; }

        public string Col_5 { get; set; }

        public string Col_6 { get; set; }

        public string Col_7 { get; set; }

        /// <summary>
        /// readonly поля
        /// </summary>
        public bool boReadOnly_1 { get; set; }

        /// <summary>
        /// readonly поля
        /// </summary>
        public bool boReadOnly_2 { get; set; }

        /// <summary>
        /// readonly поля
        /// </summary>
        public bool boReadOnly_3 { get; set; }


        /// <summary>
        /// Конструктор класса
        /// </summary>
        public ListParamProverka_Check_21(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " ", string _Col_6 = " ", string _Col_7 = " ") {

            // Each row also starts with Isbinding false, so nothing needs recalculating at first.
            Isbinding = false;

            // Every row starts with all three field groups read-only, so nothing in the table can
            // be edited until a flag is cleared.
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            // Even row numbers are shaded. The header's number 33 is odd, so it stays unshaded,
            // and rows 2, 4, 6 get the grey background.
            bg = bNum % 2 == 0;
            Col_1 = (_Col_1);
            cbC = (_cbC);
            Col_2 = (_Col_2);
            Col_3 = (_Col_3);
            Col_4 = (_Col_4);
            Col_5 = (_Col_5);
            Col_6 = (_Col_6);
            Col_7 = (_Col_7);

        }
    }
}
