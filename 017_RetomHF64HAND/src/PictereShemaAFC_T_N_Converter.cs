/*
 * Picks one of five diagram bitmaps, stored as WPF pack-URI resources under the AFC_T_N images
 * folder, from a byte code supplied by a binding. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RetomHF64_HAND
{
    [ValueConversion(typeof(byte), typeof(BitmapImage))]
    class PictereShemaAFC_T_N_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is null or not a boxed byte returns the string "null" instead of an
            // image.
            if (value == null)
                return "null";

            if (!(value is byte))
                return "null";

            string fileName = null;
            // For a code outside 0x00–0x04, fileName stays null and the concatenation leaves only
            // the folder path in the URI.
            switch ((byte)value)
            {
                case 0x03: fileName = "Выход1-Uвч.bmp"; break;
                case 0x04: fileName = "Выход1-Вход1.bmp"; break;
                case 0x00: fileName = "Выход1-Uнч.bmp"; break;
                case 0x01: fileName = "Выход1-НЧ амперметр.bmp"; break;
                case 0x02: fileName = "Выход1-ВЧ амперметр.bmp"; break;
            }

            return new BitmapImage(new Uri(@"/RetomHF64_prog;component/Oscill/images/AFC_T_N/" + fileName, UriKind.Relative));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
