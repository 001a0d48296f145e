#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

#endregion

namespace R64_ALVEVEL_P3CK
{
    /// <summary>
    /// List of per-command rows for check 48; each row is one command number with its frequency
    /// text.
    /// </summary>
    public class ALVEVEL_P3CK_Param_Check_49_R : List<ListParamProverka_Check_49>
    {
        /// <summary>
        ///     Привязка
        /// </summary>
        public bool Isbinding { get; set; }

        /// <summary>
        ///     Конструктор
        /// </summary>
        public ALVEVEL_P3CK_Param_Check_49_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Row i takes CommandFreq[i - 1] (index 0 is command 1, as CheckMain fills it). A null
        /// array, a short array or a value of 0 or less leaves the frequency column as a single
        /// space.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 32)
        {
            // The loop counter is a byte, so a maxel of 255 or more stops at 255 rows when it wraps
            // to 0. The default of 32 adds rows numbered 1 to 32.
            for (byte i = 1; i != 0 && i <= maxel; i++)
                Add(CommandFreq != null && CommandFreq.Length >= i && CommandFreq[i - 1] > 0 ?
                     new ListParamProverka_Check_49(i, string.Format("Команда {0}", i), true, CommandFreq[i - 1].ToString(), " ", " ") :
                     new ListParamProverka_Check_49(i, string.Format("Команда {0}", i), true, " ", " ", " "));

        }

    }

    /// <summary>
    /// One table row. Col_1 is the caption, Col_2 to Col_4 are the parameters, and a single space
    /// marks an empty cell.
    /// </summary>
    public class ListParamProverka_Check_49
    {
        /// <summary>
        ///     Интерфейс - привязка к элементу
        /// </summary>
        public bool Isbinding { get; set; }

        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }


        /// <summary>
        ///     Конструктор
        /// </summary>
        /// <param name="_bNum">Num</param>
        /// <param name="_Col_1">Message</param>
        /// <param name="_cbC">Checked check box</param>
        /// <param name="_Col_2">Parameter 1 (main)</param>
        /// <param name="_Col_3">Parameter 2 (binding current index)</param>
        /// <param name="_Col_4">Parameter 3 (binding current value)</param>
        public ListParamProverka_Check_49(byte _bNum,
                                    string _Col_1,
                                    bool _cbC = false,
                                    string _Col_2 = " ",
                                    string _Col_3 = " ",
                                    string _Col_4 = " ")
        {
            Isbinding = false;
            // Every parameter column starts read-only; the owner has to clear these flags to allow
            // editing.
            boReadOnly_3 = boReadOnly_2 = boReadOnly_1 = true;
            bNum = _bNum;
            // Shades every other row: even numbers get the background, so rows 2, 4, 6 are marked
            // and rows 1, 3, 5 are not.
            bg = bNum % 2 == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;

        }
    }


    public class param
    {
        public param()
        {
        }
    }

    /// <summary>
    ///     Номер шага -> текстовое описание шага
    /// </summary>
    [ValueConversion(typeof(byte), typeof(string))]
    public class Step14ToSTRConverter : IValueConverter
    {
        /// <summary>
        /// A step outside 1..5 gives an empty string, not an error. Convert.ToByte throws on a null
        /// or out-of-range value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var step = System.Convert.ToByte(value);
            var text = string.Empty;
            switch (step)
            {
                case 1:
                    text = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                    break;
                case 2:
                    text = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                    break;
                case 3:
                    text = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
                    break;
                case 4:
                    text = "Поиск f1";
                    break;
                case 5:
                    text = "Поиск f2";
                    break;
            }

            return text;
        }

        /// <summary>
        /// The binding is one-way; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
