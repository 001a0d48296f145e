/*
 * Multi-value converter that paints an element blue when its step is the active one and its
 * identifier matches the converter parameter, and white in every other case.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace R64_ANKA_AVPA_PRM
{
    [ValueConversion(typeof(byte), typeof(Brush))]
    public class StepsToBrushConverter_TB : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            Brush ToReturn = Brushes.White;
            try
            {

                // values[0] and values[1] must be boxed ints and values[2] a boxed byte. Any other
                // type, a null or a short array throws, and the catch leaves the result white.
                int idxRun = (int)value[0];         // номер задачи
                int idxId = (int)value[1];          // идендификатор задача подпроверки
                byte digit = (byte)value[2];
    
                // For example, idxRun 2, idxId 5, digit 3 and parameter "5" give blue. A parameter
                // that does not parse leaves Id4Find at 0, so it then matches idxId 0.
                if (idxRun >= 0 && idxId >= 0 && digit == idxRun + 1)
                {

                    int Id4Find;
                    int.TryParse((string)parameter, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out Id4Find);
                    if (Id4Find == idxId)
                        ToReturn = Brushes.Blue;
                }
            }
            catch (Exception)
            {
                
            }

            return ToReturn;
        }

        /// <summary>
        /// Conversion is one-way, and both ConvertBack overloads return null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }
}
