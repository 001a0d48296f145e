/*
 * Converts a step number into a fixed Russian description for display in the user interface. Steps
 * 1 to 3 describe search steps on a voltage with a given increment, and steps 4 and 5 describe
 * frequency searches. System.Convert.ToByte turns null into 0 and throws for values outside 0–255.
 * Any step without a case, including 0, yields an empty string.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace R64_AKA_KEDR_PRM
{
    [ValueConversion(typeof(Byte), typeof(String))]
    public class Step14ToSTRConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush bResult = Brushes.Transparent;

            byte num = System.Convert.ToByte(value);

            String result = String.Empty;

            switch (num)
            {
                case 1: result = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                    break;
                case 2: result = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                    break;
                case 3: result = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
                    break;
                case 4: result = "Поиск f1";
                    break;
                case 5: result = "Поиск f2";
                    break;

            }


            return result;
        }
        /// <summary>
        /// Conversion is one way only, so binding back from the text always produces null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion

    }

}
