namespace R64_ALVEVEL_P3CK
{
    /// <summary>
    /// Параметры контроля.
    /// </summary>
    public class ListParamProverka_Check_21
    {
        public bool Isbinding { get; set; }

        /// <summary>
        /// Номер.
        /// </summary>
        public byte bNum { get; set; }

        /// <summary>
        /// Признак чётного номера.
        /// </summary>
        public bool bg { get; set; }

        /// <summary>
        /// Свойство дополн.окна.
        /// </summary>
        public bool cbC { get; set; }

        /// <summary>
        /// Свойство дополн.окна.
        /// </summary>
        public string Col_1 { get; set; }

        /// <summary>
        /// Свойство дополн.окна.
        /// </summary>
        public string Col_2 { get; set; }

        /// <summary>
        /// Свойство дополн.окна.
        /// </summary>
        public string Col_3 { get; set; }

        /// <summary>
        /// Свойство дополн.окна.
        /// </summary>
        public string Col_4 { get; set; }

        /// <summary>
        /// Свойство чтения.
        /// </summary>
        public bool boReadOnly_1 { get; set; }

        /// <summary>
        /// Свойство чтения.
        /// </summary>
        public bool boReadOnly_2 { get; set; }

        /// <summary>
        /// Свойство чтения.
        /// </summary>
        public bool boReadOnly_3 { get; set; }

        /// <summary>
        /// ListParamProverka_Check_21 - Конструктор структуры для панели контроля.
        /// </summary>
        /// <param name="_bNum">Номер.</param>
        /// <param name="_Col_1">Дополнительное окно.</param>
        /// <param name="_cbC">Дополнительное свойство.</param>
        /// <param name="_Col_2">Дополнительное окно.</param>
        /// <param name="_Col_3">Дополнительное окно.</param>
        /// <param name="_Col_4">Дополнительное окно.</param>
        public ListParamProverka_Check_21(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ")
        {
            Isbinding = false;
            // New rows start with all three read-only flags set.
            boReadOnly_2 = boReadOnly_3 = boReadOnly_1 = true;
            bNum = _bNum;
            // Even row numbers are flagged for shading. With 1-based numbering, that is the
            // second, fourth and later rows, which come from indexes 1, 3 and so on.
            bg = bNum % 2 == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
