/*
 * Two one-way WPF converters compare a bound numeric value with an integer passed as the converter
 * parameter. On a match the brush converter yields red and the bool converter yields false.
 * Otherwise they yield transparent and true. A control can thus be highlighted or disabled for one
 * chosen value.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Media;


namespace R64_PVZL
{
    [ValueConversion(typeof(byte), typeof(Brush))]
    public class ByteToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush rslt = Brushes.Transparent;
            int s;
            int v = System.Convert.ToInt32(value);
            // A missing or unparsable parameter leaves s at 0, so a bound value of 0 then counts
            // as a match.
            int.TryParse((string)parameter,
                              NumberStyles.Integer,
                              CultureInfo.InvariantCulture, out s);

            if (s == v) rslt = Brushes.Red;
            return rslt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    [ValueConversion(typeof(byte), typeof(bool))]
    public class ByteToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool rslt = true;
            int s;
            int v = System.Convert.ToInt32(value);
            int.TryParse((string)parameter,
                              NumberStyles.Integer,
                              CultureInfo.InvariantCulture, out s);

            if (s == v) rslt = false;
            return rslt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
