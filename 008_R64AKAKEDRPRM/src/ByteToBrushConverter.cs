/*
 * Two WPF value converters compare a bound number with an integer passed as the converter
 * parameter, and return one result on a match and another otherwise. Neither keeps state between
 * calls, and neither converts back.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using common_proc;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using DrvRetHF64;

namespace R64_AKA_KEDR_PRM
{
    [ValueConversion(typeof(Byte), typeof(Brush))]
    public class ByteToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush br = System.Windows.Media.Brushes.Transparent;
            Int32 iParam;
            Int32 iValue = System.Convert.ToInt32(value);
            // The parameter must be a string or null. A null or unparsable string leaves iParam at
            // 0, so a value of 0 (or a null value, which ToInt32 turns into 0) then counts as a
            // match.
            Int32.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out iParam);
            if (iParam == iValue)
            {
                // Example: value 3 with parameter "3" gives Red, and value 3 with "4" stays
                // Transparent.
                br = System.Windows.Media.Brushes.Red;
            }
            return br;

        }

        /// <summary>
        /// Обратное преобразование не поддерживается.
        /// </summary>
        /// <param name="value">Значение, которое производит привязанный целевой объект</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }


    [ValueConversion(typeof(Byte), typeof(Boolean))]
    public class ByteToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean br = true;
            Int32 iParam;
            Int32 iValue = System.Convert.ToInt32(value);
            Int32.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out iParam);
            if (iParam == iValue)
            {
                // The sense is inverted: the result is true on a mismatch and false only when the
                // value equals the parameter. For example, value 2 with "2" gives false.
                br = false;
            }
            return br;

        }

        /// <summary>
        /// Обратное преобразование не поддерживается.
        /// </summary>
        /// <param name="value">Значение, которое производит привязанный целевой объект</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
