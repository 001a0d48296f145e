/*
 * Turns a byte step number into a Russian description for WPF data binding. Values 1 to 5 each map
 * to a fixed text, and any other value gives an empty string. Conversion runs in one direction
 * only, and the empty param class holds nothing.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using proc_func_const;

namespace R64_PVZ_90
{
    #region param

    public class param
    {
    }
    #endregion param

    #region STEP_13_14_STRING
    [ValueConversion(typeof(byte), typeof(String))]
    public class Step14ToSTRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // System.Convert.ToByte throws for values it cannot convert or that fall outside
            // 0–255, so the bound source must supply a numeric step.
            byte uiValue = System.Convert.ToByte(value);
            String sValue = String.Empty;
            switch (uiValue)
            {
                case 1:
                    sValue = "Поиск Uч.осн, шаг U = +0.02 до замыкания D1";
                    break;
                case 2:
                    sValue = "Поиск Uч.осн, шаг U = -0.01 до размыкания D1";
                    break;
                case 3:
                    sValue = "Поиск Uч.осн, шаг U = +0.01 до замыкания D1";
                    break;
                case 4:
                    sValue = "Поиск f1";
                    break;
                case 5:
                    sValue = "Поиск f2";
                    break;
            }
            return sValue;
        }
        /// <summary>
        /// Back-conversion is not supported and always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    };
    #endregion STEP_13_14_STRING
}
