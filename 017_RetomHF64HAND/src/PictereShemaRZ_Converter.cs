/*
 * Turns a bound integer into a BitmapImage for WPF binding, loaded from the images/RZ folder of
 * the RetomHF64_prog assembly resources. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using DrvRetHF64;
using RetomHF64_HAND;
namespace RetomHF64_HAND
{
     [ValueConversion(typeof(int), typeof(BitmapImage))]
    class PictereShemaRZ_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            // A null or non-Int32 value gets the string "null" rather than an image, so the
            // binding target receives no bitmap in that case.
            if (value == null) return "null";
            if (!(value is Int32)) return "null";

            String s = null;
            switch ((int)value)
            {
                case 3: s = "Выход1-Uвч.bmp";
                    break;
                case 4: s = "Выход1-Вход1.bmp";
                    break;
                case 0: s = "Выход1-Uнч.bmp";
                    break;
                case 1: s = "Выход1-НЧ амперметр.bmp";
                    break;
                case 2: s = "Выход1-ВЧ амперметр.bmp";
                    break;
                    case 100: s = "RZ.bmp";
                    break;

            }
            s = "RZ.bmp";
            // The relative component URI resolves inside the application's resources, not on disk.
            return new BitmapImage(new Uri("/RetomHF64_prog;component/Oscill/images/RZ/" + s, UriKind.Relative));
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        { throw new NotSupportedException(); }
    }
}
