using System;
using System.Globalization;
using System.Windows.Data;

namespace proc_func_const
{
    /// <summary>
    /// Parameter "format unit" (e.g. "0.000 Гц"): the value is scaled to an SI prefix (k, M, m, мк...)
    /// put before the unit; unit "NO" shows the bare number. An invalid value (&lt;= -8.98e307) shows " ".
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter_V : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "null";
            string paramAll = parameter as string ?? "0.00";
            int sp = paramAll.IndexOf(' ');
            string paramNumper = sp > 0 ? paramAll.Substring(0, sp) : paramAll;
            string paramMeasure = sp > 0 ? paramAll.Substring(sp + 1) : "";
            double doubleVal = System.Convert.ToDouble(value);
            if (doubleVal < -8.988465674311579E+307)
                return " ";
            string mes = "";
            if (String.Equals(paramMeasure, "NO"))
                paramMeasure = "";
            else if (Math.Abs(doubleVal) > 1e-20)
                mes = proc.ConvertTo(ref doubleVal);
            return doubleVal.ToString(paramNumper) + (mes + paramMeasure == "" ? "" : " " + mes + paramMeasure);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dResult = double.NaN;
            if (value == null)
                return dResult;
            string s = ((string)value).Replace(",", ".");
            if (double.TryParse(proc.LeaveOnlyNumbers(s, false), NumberStyles.Float, CultureInfo.InvariantCulture, out dResult))
                dResult *= proc.ConvertFrom(s);
            return dResult;
        }
    }
}
