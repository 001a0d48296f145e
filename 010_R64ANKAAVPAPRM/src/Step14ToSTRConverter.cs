/*
 * A one-way WPF converter that turns a step code into a Russian status text. Codes 1 to 5 give the
 * search-step descriptions, and any other byte gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace R64_ANKA_AVPA_PRM
{
    [ValueConversion(typeof(Byte), typeof(String))]
    public class Step14ToSTRConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush def = Brushes.Transparent;
            // System.Convert.ToByte throws for values outside 0 to 255 or for text that is not a
            // number, so such bindings fail instead of showing an empty string.
            Byte nav = System.Convert.ToByte(value);
            string stnav = string.Empty;
            switch (nav)
            {
                case 1: stnav = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1"; break;
                case 2: stnav = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1"; break;
                case 3: stnav = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1"; break;
                case 4: stnav = "Поиск f1"; break;
                case 5: stnav = "Поиск f2"; break;
                default: break;
            }
            return stnav;
        }//Convert

        /// <summary>
        /// Returns null, so the converter supports only source-to-target bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }//ConvertBack
    }//Step14ToSTRConverter
}
