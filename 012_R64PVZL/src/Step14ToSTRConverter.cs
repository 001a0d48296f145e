/*
 * A one-way WPF binding converter that turns a step number into a text description of the search
 * step. Values 1 to 5 each have their own text, and every other value gives an empty string.
 */
using System;
using System.Windows.Data;

namespace R64_PVZL
{
    [ValueConversion(typeof(Byte), typeof(String))]
    public class Step14ToSTRConverter : IValueConverter
    {
        /// <summary>
        /// System.Convert.ToByte throws for values it cannot convert or that fall outside 0–255,
        /// such as 300 or a non-numeric string. A null value gives 0, which maps to an empty
        /// string.
        /// </summary>
        public Object Convert(
          Object value,
          Type targetType,
          Object parameter,
          System.Globalization.CultureInfo culture)
        {
            Byte val = System.Convert.ToByte(value);

            string Seсond = string.Empty;

            switch (val)
            {
              case 1:
                Seсond = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                break;
              case 2:
                Seсond = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                break;
              case 3:
                Seсond = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
                break;
              case 4:
                Seсond = "Поиск f1";
                break;
            case 5:
                Seсond = "Поиск f2";
                break;
            default:
                break;
            }
            return (Seсond);
        }
        /// <summary>
        /// Always returns null, so the converter cannot be used for binding back to the source.
        /// </summary>
        public Object ConvertBack(
            Object value,
            Type targetType,
            Object parameter,
            System.Globalization.CultureInfo culture)
        {
            return (null);
        }
    }
}
