/*
 * Supplies an empty param class and a one-way converter that turns a step number into a text
 * describing that search step.
 */
using System;
using System.Windows.Data;

namespace R64_UPKC_PRM
{
    public class param
    {
        public param()
        {
        }
    }


    [ValueConversion(typeof(Byte), typeof(string))]
    public class Step14ToSTRConverter : IValueConverter
    {
        /// <summary>
        /// Values 1 to 5 give a step text, and any other byte gives an empty string.
        /// System.Convert.ToByte throws for input it cannot turn into a byte.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var bgr = System.Windows.Media.Brushes.Transparent;
            Byte SelectedRow = System.Convert.ToByte(value);
            String res = String.Empty;
            switch (SelectedRow)
            {
                case 1:
                    res = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                    break;
                case 2:
                    res = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                    break;
                case 3:
                    res = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
                    break;
                case 4:
                    res = "Поиск f1";
                    break;
                case 5:
                    res = "Поиск f2";
                    break;
            }
            return res;
        }

        /// <summary>
        /// Back-conversion is not supported and always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
