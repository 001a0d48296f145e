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

namespace proc_func_const
{
    /// <summary>
    /// A voltage shown as a level in dBm: parameter "format unit R" (e.g. "0.00 дБм 75", R in ohms,
    /// 75 when absent); ConvertBack takes the level back to volts.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter_dB : IValueConverter
    {
        protected virtual byte Type { get { return 4; } }

        static void Split(object parameter, out string format, out string unit, out double R)
        {
            string[] p = (parameter as string ?? "0.00").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            format = p.Length > 0 ? p[0] : "0.00";
            unit = p.Length > 1 ? p[1] : "";
            if (p.Length < 3 || !double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out R)) R = 75;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "null";
            string format, unit;
            double R, v = System.Convert.ToDouble(value);
            if (v < -8.988465674311579E+307)
                return " ";
            Split(parameter, out format, out unit, out R);
            return proc.ConvertVTodB(v, Type, R).ToString(format) + (unit == "" ? "" : " " + unit);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format, unit;
            double R, d;
            Split(parameter, out format, out unit, out R);
            string s = ((string)value ?? "").Replace(",", ".");
            return double.TryParse(proc.LeaveOnlyNumbers(s), NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                ? proc.ConvertVTodB(d, (byte)(Type + 100), R) : double.NaN;
        }
    }

    /// <summary>The same in dBн (against 0.775 V; R does not matter).</summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter_dBn : DoubleToSTRConverter_dB
    {
        protected override byte Type { get { return 3; } }
    }
}
