/*
 * A one-way WPF converter that turns a step number into the status text for an automatic search.
 * Steps 1–5 describe finding Uч.осн with ever smaller voltage steps of alternating sign until D1
 * closes or opens. Steps 7 and 8 name the f1 and f2 searches. Step 6 and any other number give an
 * empty string.
 */
using System;
using System.Windows.Data;

namespace R64_PVZU_E
{
    [ValueConversion(typeof(byte), typeof(string))]
    public class Step14ToSTRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not numeric, or lies outside 0–255, makes ToByte throw inside the
            // binding.
            byte shag = System.Convert.ToByte(value);
            string ROOT = string.Empty;
            switch(shag)
            {
                case 1 :
                    ROOT = $"Поиск Uч.осн, шаг U = +0.1 до замыкания D1";
                    break;
                case 2:
                    ROOT = $"Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                    break;
                case 3:
                    ROOT = $"Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                    break;
                case 4:
                    ROOT = $"Поиск Uч.осн, шаг U = -0.0025 до размыкания D1";
                    break;
                case 5:
                    ROOT = $"Поиск Uч.осн, шаг U = +0.001 до замыкания D1";
                    break;
                case 6:
                    ROOT = $"";
                    break;
                case 7:
                    ROOT = $"Поиск f1";
                    break;
                case 8:
                    ROOT = $"Поиск f2";
                    break;
            }
            return ROOT;
        }

        /// <summary>
        /// Converting back is not supported; the method always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
