/*
 * Holds one row of check 28: a number, a type, a selection flag, eleven text columns and
 * per-column flags. The constructor copies its arguments, marks every column read-only and derives
 * bg from whether the row number is even.
 */
namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Одна строка элемента проверки 28
    /// </summary>
    public class ListParamProverka_check_28
    {
        /// <summary>
        /// Per-row flag; the constructor starts it at false.
        /// </summary>
        public bool Isbinding { set; get; }
        /// <summary>
        /// Row number, and also the source of bg. Changing it after construction leaves bg as it
        /// was computed for the old number.
        /// </summary>
        public byte bNum { set; get; }

        public byte bType{ set; get; }
        /// <summary>
        /// True for even row numbers and false for odd ones, set once in the constructor.
        /// </summary>
        public bool bg { set; get; }


        public bool cbC { set; get; }
        public string Col_1 { set; get; }
        public string Col_2 { set; get; }
        public string Col_3 { set; get; }
        public string Col_4 { set; get; }
        public string Col_5 { set; get; }
        public string Col_6 { set; get; }
        public string Col_7 { set; get; }
        public string Col_8 { set; get; }
        public string Col_9 { set; get; }
        public string Col_10 { set; get; }
        public string Col_11 { set; get; }


        /// <summary>
        /// The constructor never sets this, so it keeps the default false.
        /// </summary>
        public bool boVisibly_1 { set; get; }
        /// <summary>
        /// boReadOnly_1 to boReadOnly_11 line up with Col_1 to Col_11; all of them start as true.
        /// </summary>
        public bool boReadOnly_1 { set; get; }
        public bool boReadOnly_2 { set; get; }
        public bool boReadOnly_3 { set; get; }
        public bool boReadOnly_4 { set; get; }
        public bool boReadOnly_5 { set; get; }
        public bool boReadOnly_6 { set; get; }
        public bool boReadOnly_7 { set; get; }
        public bool boReadOnly_8 { set; get; }
        public bool boReadOnly_9 { set; get; }
        public bool boReadOnly_10 { set; get; }
        public bool boReadOnly_11 { set; get; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="bNum">Номер строки </param>
        /// <param name="_cbC"> Выбор, введен или нет</param>
        /// <param name="_Col_1">Столбец 1</param>
        /// <param name="_Col_2">                 2</param>
        /// <param name="_Col_3">                 3</param>
        /// <param name="_Col_4">                 4</param>
        /// <param name="_Col_5">                 5</param>
        /// <param name="_Col_6">                 6</param>
        /// <param name="_Col_7">                 7</param>
        public ListParamProverka_check_28(byte bNum, byte bType_, string _Col_1,
            bool _cbC = false,
            string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ",
            string _Col_5 = " ", string _Col_6 = " ", string _Col_7 = " ", string _Col_8 = " ",
            string _Col_9 = " ", string _Col_10 = " ", string _Col_11 = " "

         )
        {
            Isbinding = false;
            // The chained assignment sets all eleven read-only flags to true in one statement. The
            // rightmost flag is assigned first, and the value passes leftward through the chain.
            boReadOnly_11 = boReadOnly_10 = boReadOnly_9 = boReadOnly_8 = boReadOnly_7 = boReadOnly_6 = boReadOnly_5 = boReadOnly_4 = boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;

            this.bNum = bNum;

            // Example: bNum 4 gives 4 % 2 == 0, so bg is true; bNum 5 leaves remainder 1, so bg is
            // false.
            bg = ((bNum % 2) == 0 ? true : false);
            bType = bType_;
            Col_1 = _Col_1;
            // When the caller omits them, cbC defaults to false and every column after Col_1
            // defaults to a single space.
            cbC = _cbC;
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
