/*
 * Builds the row list for check 28 with manual entry: the class is itself a list of
 * ListParamProverka_check_28 rows, and AddElements appends a fixed table of 36 rows. The rows come
 * in nine blocks of four. Each block has one supply text in Col_1 (176 В, 220 В, 242 В) and one
 * mode text in Col_2, and it repeats the same four row kinds with bType 1 to 4, the values of the
 * BTypeMetod enum. Every row is created selected (cbC true), with columns 5 to 11 holding a single
 * space. The row constructor leaves every column of every row read-only.
 */
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRD
{
    /*
 *  1.2.55.0 ********************************
 *  Построение параметрической проверки ANKA_AVPA_PRD
 *  Построение формы заполнения проверки 28 - параметрическая проверка с ручным вводом
 *  
 *  
 *  ANKA_AVPA_PRD\03_30_Указания по применению.docx стр. 90-95 -- А также заполняем проверку 28 - по табл. 2.22
 *  
 *   * Номер набора Контролируемые параметры в режимах * Номинальное/измеренное значение контролируемых параметров * Значения контролируемых параметров / Таблица 3.922 – Заполняем проверку 28
 *   
 *  Заполняется автоматически (Impl)
 *  
 *  */
    // Контролируемые параметры ANKA_AVPA_PRD 
    // Список параметров &amp;lt;29&amp;gt;&amp;lt;28&amp;gt; из документации ANKA_AVPA_PRD\03_30_Указания по применению.docx = 91 проверка
    public class ANKA_AVPA_PRD_Param_check_28_R : List<ListParamProverka_check_28>
    {
        /// <summary>
        /// Binding flag of the whole list, separate from the Isbinding flag each row carries; here
        /// only the constructor sets it, to false.
        /// </summary>
        public bool Isbinding { set; get; }
        /// <summary>
        /// A new list is empty; rows appear only after AddElements is called.
        /// </summary>
        public ANKA_AVPA_PRD_Param_check_28_R()
        {
            this.Isbinding = false;
        }
        /// <summary>
        /// Список параметров &amp;lt;29&amp;gt;&amp;lt;28&amp;gt; из документации ANKA_AVPA_PRD\03_30_Указания по применению.docx = 91 проверка
        /// </summary>
        /// <param name="CommandFreq"> Список установленных опорных частот, закладываем на случай IMPL</param>
        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            // Row counter passed as bNum and incremented after each Add, so rows are numbered 1 to
            // 36 in the order they are added, and the counter ends at 37, well inside byte range.
            // It restarts at 1 on each call and nothing clears the list first, so a second call
            // appends another 36 rows numbered 1 to 36 again, giving 72 rows with duplicate
            // numbers.
            byte i = 1;

            // Добавляем элементы
            Add(new ListParamProverka_check_28(_bNum: i++ /* 1 */, bType_: 1, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            // Row 2, bType 2, carries the output voltage and load current labels. Its even bNum
            // makes the row constructor set bg true, so the flag runs false, true, false, true
            // inside each block of four.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 2 */, bType_: 2, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            // Row 3, bType 3, has the labels U зг and fзг in columns 3 and 4.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 3 */, bType_: 3, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            // Row 4, bType 4, closes the block. Only Uстаб is labelled, and Col_4 is the empty
            // string rather than the single space the later columns get, so a test for a blank
            // cell meets two different values here.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 4 */, bType_: 4, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Second block, rows 5 to 8: the same 176 В supply and the same four labels, with
            // Col_2 changed to АНКА ВКЛ/АВПА ВЫКЛ. Row 5 is odd, so bg is false again, as in row
            // 1.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 5 */, bType_: 1, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            // Within a block the rows differ only in bType and the labels in columns 3 and 4;
            // Col_1 and Col_2 stay the same for all four.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 6 */, bType_: 2, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 7 */, bType_: 3, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 8 */, bType_: 4, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Third block, rows 9 to 12: 176 В with АНКА ВКЛ/АВПА ВКЛ, the last of the three mode
            // texts that each supply text cycles through.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 9 */, bType_: 1, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 10 */, bType_: 2, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 11 */, bType_: 3, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 12 */, bType_: 4, _Col_1: "176 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Fourth block, rows 13 to 16: the supply text changes to 220 В and the mode text
            // restarts at АНКА ВЫКЛ/АВПА ВЫКЛ. A row's number follows from its place: for block b
            // counted from 0 and kind k from 1 to 4, bNum = 4b + k, so this row is 4·3 + 1 = 13.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 13 */, bType_: 1, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 14 */, bType_: 2, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 15 */, bType_: 3, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 16 */, bType_: 4, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Rows 17 to 20: 220 В with АНКА ВКЛ/АВПА ВЫКЛ (block 4, first bNum 4·4 + 1 = 17).
            Add(new ListParamProverka_check_28(_bNum: i++ /* 17 */, bType_: 1, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 18 */, bType_: 2, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 19 */, bType_: 3, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 20 */, bType_: 4, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Rows 21 to 24: 220 В with АНКА ВКЛ/АВПА ВКЛ.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 21 */, bType_: 1, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 22 */, bType_: 2, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 23 */, bType_: 3, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 24 */, bType_: 4, _Col_1: "220 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Rows 25 to 28: the last supply text, 242 В, starting again at АНКА ВЫКЛ/АВПА ВЫКЛ.
            // Col_1 is the only column the row constructor requires besides bNum and bType.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 25 */, bType_: 1, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 26 */, bType_: 2, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 27 */, bType_: 3, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 28 */, bType_: 4, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВЫКЛ/АВПА ВЫКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Rows 29 to 32: 242 В with АНКА ВКЛ/АВПА ВЫКЛ.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 29 */, bType_: 1, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 30 */, bType_: 2, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 31 */, bType_: 3, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 32 */, bType_: 4, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВЫКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));



            // Rows 33 to 36: 242 В with АНКА ВКЛ/АВПА ВКЛ, the final block.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 33 */, bType_: 1, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uпит ", _Col_4: "Iвх  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 34 */, bType_: 2, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uвых ", _Col_4: "Iнагр", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            Add(new ListParamProverka_check_28(_bNum: i++ /* 35 */, bType_: 3, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "U зг ", _Col_4: "fзг  ", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));

            // Row 36 is the last. After it the list holds 36 more rows than before the call, with
            // bType 4 on rows 4, 8, … 36, that is on every bNum divisible by 4.
            Add(new ListParamProverka_check_28(_bNum: i++ /* 36 */, bType_: 4, _Col_1: "242 В",
                _cbC: true, _Col_2: "АНКА ВКЛ/АВПА ВКЛ", _Col_3: "Uстаб", _Col_4: "", _Col_5: " ", _Col_6: " ", _Col_7: " ", _Col_8: " ", _Col_9: " ", _Col_10: " ", _Col_11: " "));
        }
    }
}
