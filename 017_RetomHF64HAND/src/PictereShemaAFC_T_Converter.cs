/*
 * Turns a byte selector into a bitmap image for a WPF binding. Values 0 to 4 each pick one diagram
 * file, and the file name is appended to a relative component URI in the AFC_T images folder.
 * Conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace RetomHF64_HAND
{
    [ValueConversion(typeof(byte), typeof(BitmapImage))]
    class PictereShemaAFC_T_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-byte value gives the string "null" instead of an image. A boxed int
            // holding the same number also fails the byte test.
            if (value == null) return "null";

            if (!(value is byte))
                return "null";

            String img_name = null;

            switch ((byte)value)
            {
                case 3:
                    img_name = "Выход1-Uвч.bmp";
                    break;
                case 4:
                    img_name = "Выход1-Вход1.bmp";
                    break;
                case 0:
                    img_name = "Выход1-Uнч.bmp";
                    break;
                case 1:
                    img_name = "Выход1-НЧ амперметр.bmp";
                    break;
                case 2:
                    img_name = "Выход1-ВЧ амперметр.bmp";
                    break;
                default:
                    break;
            }			
            return new BitmapImage(new Uri(@"/RetomHF64_prog;component/Oscill/images/AFC_T/" + img_name, UriKind.Relative));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
