/*
 * Supplies WPF binding helpers: a validation rule for numeric text, converters that turn bool or
 * integer values into Visibility by comparing them with the ConverterParameter, converters that
 * pick a Brush from a number or numeric text by thresholds or matches, and converters that format
 * numbers as text with a unit and parse that text back. The formatting converters share one
 * parameter convention: the text before the first space is a .NET custom numeric format, and the
 * rest is a unit label, where "NO" turns off scaling. Scaling goes through proc.ConvertTo, which
 * rescales the value in place and returns a prefix string that is put into the format. Parsing
 * back goes through proc.LeaveOnlyNumbers and proc.ConvertFrom. The converters keep no fields, so
 * no state is shared between calls.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace proc_func_const
{
    /// <summary>
    /// Accepts text only if it parses as an invariant-culture double inside [Min, Max], with both
    /// ends included. Empty text is treated as 0, so with Min=1 and Max=10 an empty box fails the
    /// range check.
    /// </summary>
    public class DoubleRangeRule : ValidationRule
    {
        /// <summary>
        /// Both bounds default to 0, so unless they are set only text that parses to 0 (or empty
        /// text) passes.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double inputValue = 0;
            try
            {
                // A null value throws NullReferenceException here and a non-string value throws
                // InvalidCastException. The catch below turns both into an invalid result. With
                // invariant parsing a comma is a thousands separator, so "1,5" parses as 15.
                if (((string)value).Length > 0)
                    inputValue = Double.Parse((String)value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // The exception message is appended to the error text, so the user sees the
                // parser's own wording.
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }
            // Example with Min=0 and Max=100: "100" passes and "100.01" fails.
            if ((inputValue < Min) || (inputValue > Max))
            {
                return new ValidationResult(false, "Please enter value in the range: " + Min.ToString() + " - " + Max.ToString() + ".");
            }
            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Shows the element when the bound bool equals the expected value taken from the parameter.
    /// With no usable parameter the expected value is true.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisiblityVCWParamConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The TypeCode of the boxed value selects the branch, so only a real bool gets
                // compared. Strings such as "True" fall through to Hidden.
                TypeCode typeCodeArg = Type.GetTypeCode(value.GetType());
                TypeCode typeCodeParam = parameter != null ? Type.GetTypeCode(parameter.GetType()) : TypeCode.Empty;

                if (typeCodeArg == TypeCode.Boolean)
                {
                    bool bArg = (bool)value;
                    // Two parameter forms are read. A bool parameter is used as is. A string
                    // parameter means false if it contains "FALSE" in any case, so "false" and
                    // "IsFalse" both do; any other string leaves the expected value true.
                    bool bParam = true;
                    if (typeCodeParam == TypeCode.Boolean)
                        bParam = (bool)parameter;
                    if (typeCodeParam == TypeCode.String)
                        if (((string)parameter).ToUpper().IndexOf("FALSE") != -1)
                            bParam = false;

                    // Example: value false with parameter "False" gives Visible, and value true
                    // with that parameter gives Collapsed, which takes the element out of layout.
                    return bArg == bParam ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // A null or non-bool value gives Hidden, which keeps the element's layout space,
            // unlike the Collapsed result above.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since a write back throws.
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Visible when an Int16, Int32 or Byte value equals the parameter parsed as the same type,
    /// Hidden otherwise, including for every other value type.
    /// </summary>
    [ValueConversion(typeof(Int16), typeof(Visibility))]
    public class IntToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                if (typeCode == TypeCode.Int16)
                {
                    Int16 intPar;
                    Int16 num = System.Convert.ToInt16(value);
                    // A parameter that fails to parse, including a null one, leaves intPar at 0,
                    // so it matches a value of 0. A non-string parameter throws
                    // InvalidCastException on the cast.
                    Int16.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);

                    return intPar == num ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    if (typeCode == TypeCode.Int32)
                    {
                        Int32 intPar;
                        Int32 num = System.Convert.ToInt32(value);
                        Int32.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);

                        return intPar == num ? Visibility.Visible : Visibility.Hidden;
                    }


                    // For Byte, a parameter outside 0..255 such as "300" fails to parse and is
                    // compared as 0.
                    if (typeCode == TypeCode.Byte)
                    {
                        Byte intPar;
                        Byte num = System.Convert.ToByte(value);
                        Byte.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);

                        return intPar == num ? Visibility.Visible : Visibility.Hidden;
                    }

                }
            }

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same comparison as IntToVisiblityConverter, but a mismatch gives Collapsed. Only Int16 and
    /// Byte are handled, so an Int32 value such as a boxed 3 always gives Hidden.
    /// </summary>
    [ValueConversion(typeof(Int16), typeof(Visibility))]
    public class IntToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                if (typeCode == TypeCode.Int16)
                {
                    Int16 intPar;
                    Int16 num = System.Convert.ToInt16(value);
                    Int16.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);

                    return intPar == num ? Visibility.Visible : Visibility.Collapsed;
                }
                if (typeCode == TypeCode.Byte)
                {
                    Byte intPar;
                    Byte num = System.Convert.ToByte(value);
                    Byte.TryParse((String)parameter, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);

                    return intPar == num ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // Reached for null and any other value type, which gives Hidden rather than Collapsed.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The parameter is a space-separated list of Int16 values, and the result is Visible if any of
    /// them equals the value. Example: parameter "1 4 7" with value 4 gives Visible, with value 5
    /// gives Hidden.
    /// </summary>
    [ValueConversion(typeof(Int16), typeof(Visibility))]
    public class MultiParamIntToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility vis = Visibility.Hidden;
            
            if (value != null)
            {
                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                if ((typeCode == TypeCode.Int16) || (typeCode == TypeCode.Int32))
                {
                    // Int32 values are narrowed to Int16 before the comparison, so both value
                    // types are compared against the same Int16 list.
                    Int16 num = System.Convert.ToInt16(value);
                    String sp = "";
                    if (parameter != null)
                        sp = (String)parameter;
                    // Each token that is empty or fails to parse counts as 0. So a null parameter,
                    // or a doubled space as in "1  3", makes a value of 0 match.
                    String[] aspv = sp.Split(' ');
                    foreach (String spv in aspv)
                    {
                        Int16 intPar;
                        Int16.TryParse(spv, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);
                        if (intPar == num)
                        {
                            vis = Visibility.Visible;
                            // Stops at the first match, since later tokens cannot change a Visible
                            // result.
                            break;
                        }
                    }
                }
            }

            return vis;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Colors a text reading: Red when it parses to a positive number, Transparent otherwise. Text
    /// containing any of the listed marker substrings, or starting with 'P', is always Transparent,
    /// even if it parses.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(Brush))]
    public class StringToBrushConverterTest : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            Brush br = Brushes.Transparent;
            try
            {
                double decValue = 0;
                // Starting at -1 means text that fails to parse ends up Transparent.
                double dValue = -1;

                if (proc.DoubleTryParse((string)value, out decValue, System.Globalization.NumberStyles.Number))
                    dValue = decValue;

                // The markers are checked after parsing and override the parsed number by forcing
                // dValue back to -1.
                if ((string)value != null)
                    if (((string)value).IndexOf("не изм.") != -1 ||
                        ((string)value).IndexOf("---") != -1 ||
                        ((string)value).IndexOf("не прош") != -1 ||
                        ((string)value).IndexOf("не задано") != -1 ||
                        ((string)value).IndexOf("error") != -1 ||
                        (((string)value).Length > 0 && ((string)value)[0] == 'P'))
                        dValue = -1;
                // Zero and negative numbers are Transparent; any positive number is Red. Example:
                // "0.5" gives Red, "0" gives Transparent.
                br = dValue <= 0 ? Brushes.Transparent :
                     Brushes.Red;

            }
            catch (Exception ex)
            {
                // Any exception, such as a non-string value failing the cast, is written to the
                // console and the default Transparent brush is returned.
                Console.WriteLine(ex);

            }

            return br;

        }
        public object ConvertBack(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns null, so writes back from the target are not turned into a
            // source value.
            return null;
        }
    }

    /// <summary>
    /// Maps numeric text to a band color: at or below 0 Transparent, up to 0.89 Red, up to 0.94
    /// Yellow, above that Green. Only the "---" marker forces Transparent here.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(Brush))]
    public class StringToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            Brush br = Brushes.Transparent;
            try
            {
                double decValue = 0;
                double dValue = -1;

                if (proc.DoubleTryParse((string)value, out decValue, System.Globalization.NumberStyles.Number))
                    dValue = decValue;

                // Runs after parsing, so text such as "---" is Transparent whatever DoubleTryParse
                // returned. A null value throws here and ends in the catch with Transparent.
                if (((string)value).IndexOf("---") != -1)
                    dValue = -1;
                
                // Examples: "0.89" gives Red, "0.92" gives Yellow, "0.95" and "1.5" give Green.
                br = dValue <= 0 ? Brushes.Transparent :
                     dValue <= 0.89 ? Brushes.Red :
                     dValue <= 0.94 ? Brushes.Yellow :
                                      Brushes.Green;


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

            }

            return br;

        }
        public object ConvertBack(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }

    [ValueConversion(typeof(Double), typeof(Brush))]
    public class DoubleToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            Brush br = Brushes.Transparent;
            try
            {

                // A null value converts to 0 and so gives Transparent. A string that does not
                // parse throws FormatException, which the catch turns into Transparent.
                double dValue = System.Convert.ToDouble(value);
                br = dValue <= 0 ? Brushes.Transparent :
                     dValue <= 0.89 ? Brushes.Red :
                     dValue <= 0.94 ? Brushes.Yellow :
                                      Brushes.Green;


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

            }

            return br;

        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }

    /// <summary>
    /// The parameter holds up to four space-separated integers. A value equal to the first, second,
    /// third or fourth gives Red, Tomato, OrangeRed or Crimson; any other value gives White.
    /// </summary>
    [ValueConversion(typeof(Byte), typeof(Brush))]
    public class ByteToBrushTBConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            Brush br = Brushes.White;
            
            Int32 intPar;
            // With no parameter the list is just "0", so a value of 0 gives Red.
            String paramString = "0";
            if (parameter != null)
                paramString = (String)parameter;
            
            String[] stringPar = paramString.Split(' ');
            Int32 num = System.Convert.ToInt32(value);

            if (stringPar.Length > 0)
            {
                // Tokens that fail to parse count as 0. Tokens past the fourth are never read.
                Int32.TryParse(stringPar[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);
                if (intPar == num) br = Brushes.Red;
            }

            if (stringPar.Length > 1)
            {
                Int32.TryParse(stringPar[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);
                if (intPar == num) br = Brushes.Tomato;
            }

            if (stringPar.Length > 2)
            {
                Int32.TryParse(stringPar[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);
                if (intPar == num) br = Brushes.OrangeRed;
            }

            if (stringPar.Length > 3)
            {
                Int32.TryParse(stringPar[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out intPar);
                // The checks run in order and each match overwrites the brush, so the last
                // matching position wins. Example: "5 5" with value 5 gives Tomato; "1 2 3 4" with
                // value 3 gives OrangeRed.
                if (intPar == num) br = Brushes.Crimson;
            }

            return br;

        }

        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }


    /// <summary>
    /// Formats a long as text through a custom numeric format built from the parameter. The default
    /// parameter is "0.00". A nonzero value is scaled by proc.ConvertTo, whose returned prefix goes
    /// in front of the unit label.
    /// </summary>
    [ValueConversion(typeof(Int64), typeof(String))]
    public class LongToSTRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                String paramAll = "0.00";

                if (parameter != null)
                    paramAll = (String)parameter;

                String paramNumper = paramAll;
                String paramMeasure = " ";

                // Splits at the first space. Example: "0.0 kWh" gives the format "0.0" and the
                // label "kWh". Without a space the label stays a single space.
                if (paramAll.IndexOf(" ") != -1)
                {
                    paramNumper = paramAll.Remove(paramAll.IndexOf(" "), paramAll.Length - paramAll.IndexOf(" "));
                    paramMeasure = paramAll.Remove(0, paramAll.IndexOf(" ") + 1);
                }

                // The value must be a boxed long; unboxing any other type throws
                // InvalidCastException.
                double doubleVal = (long)value;


                String mes = " ";
                
                // For a long this test is true for every nonzero value.
                if (Math.Abs(doubleVal) > 1e-20)
                {
                    if (!String.Equals(paramMeasure, "NO"))
                        mes = proc.ConvertTo(ref doubleVal);
                }
                else
                {
                    if (!String.Equals(paramMeasure, "NO")) //Если паттерн не "NO", то есть числ.величина есть, устанавливаем формат "0" иначе, оставляем "NO" "2:NO"
                        paramNumper = "0";
                }
                
                if (String.Equals(paramMeasure, "NO"))
                    paramMeasure = "";
                // The prefix and label become literal text in the custom format. Characters that
                // custom formats treat specially, such as 0, #, %, ';' or quotes, are read as
                // format specifiers. Example: value 0 with "0.00 V" uses the format "0  V" and
                // gives "0  V". Value 1500 with "0.00 NO" uses "0.00  " and gives "1500.00  ".
                return doubleVal.ToString(paramNumper + " " + mes + paramMeasure);
            }
            // A null source is shown as the literal text "null".
            return "null";

        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            long num = 0; 
            if (value != null)
            {
                String s = (String)value;
                try
                {
                    
                    // Turning every comma into the invariant decimal point lets both "1,5" and
                    // "1.5" parse as one and a half.
                    s = s.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    // Digits kept by LeaveOnlyNumbers are parsed and scaled by the factor
                    // proc.ConvertFrom reads from the prefix in the text. Bad or overflowing input
                    // returns 0.
                    num = System.Convert.ToInt64(double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture) * proc.ConvertFrom(s));
                }
                catch (OverflowException) { }
                catch (FormatException) { }

            }

            // A null value also gives 0.
            return num;
        }
    }


    /// <summary>
    /// Formats a double the same way as LongToSTRConverter, without the "NO" option. Only values
    /// above 1e-12 are scaled. Zero, tiny and negative values use the format "0" with no prefix, so
    /// -2.5 with "0.00 V" is shown as a whole number followed by "  V".
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                String paramAll = "0.00";

                if (parameter != null)
                    paramAll = (String)parameter;

                String paramNumper = paramAll;
                String paramMeasure = " ";

                if (paramAll.IndexOf(" ") != -1)
                {
                    paramNumper = paramAll.Remove(paramAll.IndexOf(" "), paramAll.Length - paramAll.IndexOf(" "));
                    paramMeasure = paramAll.Remove(0, paramAll.IndexOf(" ") + 1);
                }

                // The value must be a boxed double; any other type throws InvalidCastException.
                double doubleVal = (double)value;


                String mes = " ";

                if (doubleVal > 1e-12)
                {
                    mes = proc.ConvertTo(ref doubleVal);
                    
                }
                else
                {
                    paramNumper = "0";
                }

                return doubleVal.ToString(paramNumper + " " + mes + paramMeasure);
            }
            return "null";

        }
        /// <summary>
        /// Parses the displayed text back to a double. The comma is normalized first, then the
        /// digits kept by LeaveOnlyNumbers are multiplied by proc.ConvertFrom applied to the whole
        /// text. A parse failure or overflow leaves NaN.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double dResult = double.NaN;
            if (value != null)
            {
                String s = (String)value;
                try
                {
                    s = s.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dResult = double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture);
                    dResult *= proc.ConvertFrom(s);
                }
                catch (OverflowException) { }
                catch (FormatException) { }

            }

            return dResult;
        }
    }

    /// <summary>
    /// Like DoubleToSTRConverter, but the unit label may contain "NO" anywhere, which stops scaling
    /// and is removed from the label. Negative values are formatted too, and values below a large
    /// negative threshold are shown as a single space.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter_NoKiloMega : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                String paramAll = "0.00";

                if (parameter != null)
                    paramAll = (String)parameter;

                
                String paramNumper, paramMeasure;
                // The split happens only when the first space is past index 0. A parameter with no
                // space, or one starting with a space, is used whole as the format with an empty
                // label.
                if (paramAll.IndexOf(" ") > 0)
                {
                    paramNumper = paramAll.Remove(paramAll.IndexOf(" "), paramAll.Length - paramAll.IndexOf(" "));
                    paramMeasure = paramAll.Remove(0, paramAll.IndexOf(" ") + 1);
                }
                else
                {
                    paramMeasure = "";
                    paramNumper = paramAll;
                }


                double doubleVal = (double)value;
                if (doubleVal < -8.988465674311579E+307)
                    return " ";

                String mes = " ";
                // Only the first "NO" is removed. Example: "0.0 NOV" gives the label "V" with no
                // scaling.
                Int32 indNo = paramMeasure.IndexOf("NO");

                if (indNo != -1)
                    paramMeasure = paramMeasure.Remove(indNo, 2);

                // Values whose magnitude is at most 1e-20 are printed with the format "0",
                // whatever the format in the parameter.
                if (Math.Abs(doubleVal) > 1e-20)
                {
                    if (indNo == -1) mes = proc.ConvertTo(ref doubleVal);
                }
                else
                {
                    paramNumper = "0";
                }
                
                if (String.Equals(paramMeasure, "NO"))
                    paramMeasure = "";

                return doubleVal.ToString(paramNumper + " " + mes + paramMeasure);

            }
            return "null";

        }
        /// <summary>
        /// Parses displayed text back to a double, first removing the second space-separated token
        /// of the parameter. Example: with "0.00 V", the text "12.50 V" loses "V", so a unit
        /// containing digits is not picked up by LeaveOnlyNumbers. Failures leave NaN.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            double dResult = double.NaN;
            if (value != null)
            {
                String s = (String)value;
                try
                {
                    String paramAll = "0.00";

                    if (parameter != null)
                        paramAll = (String)parameter;

                    String[] arPar = paramAll.Split(' ');
                    if (arPar.Length > 1)
                    {
                        String toRepl = arPar[1];
                        s = s.Replace(toRepl, "");
                    }

                    s = s.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dResult = double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture);
                    dResult *= proc.ConvertFrom(s);
                }
                catch (OverflowException) { }
                catch (FormatException) { }

            }

            return dResult;
        }
    }

    /// <summary>
    /// Same formatting and parsing as DoubleToSTRConverter_NoKiloMega, except that any value below
    /// zero is shown as a single space.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter_NoKiloMega_NO_MINUS : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                String paramAll = "0.00";

                if (parameter != null)
                    paramAll = (String)parameter;


                String paramNumper, paramMeasure;
                if (paramAll.IndexOf(" ") > 0)
                {
                    paramNumper = paramAll.Remove(paramAll.IndexOf(" "), paramAll.Length - paramAll.IndexOf(" "));
                    paramMeasure = paramAll.Remove(0, paramAll.IndexOf(" ") + 1);
                }
                else
                {
                    paramMeasure = "";
                    paramNumper = paramAll;
                }


                double doubleVal = (double)value;
                // -0.0 is not less than 0, so it passes this check and is formatted as zero.
                if (doubleVal < 0)
                    return " ";

                String mes = " ";
                Int32 indNo = paramMeasure.IndexOf("NO");

                if (indNo != -1)
                    paramMeasure = paramMeasure.Remove(indNo, 2);

                if (Math.Abs(doubleVal) > 1e-20)
                {
                    if (indNo == -1) mes = proc.ConvertTo(ref doubleVal);
                }
                else
                {
                    paramNumper = "0";
                }

                if (String.Equals(paramMeasure, "NO"))
                    paramMeasure = "";

                return doubleVal.ToString(paramNumper + " " + mes + paramMeasure);

            }
            return "null";

        }
        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            double dResult = double.NaN;
            if (value != null)
            {
                String s = (String)value;
                try
                {
                    String paramAll = "0.00";

                    if (parameter != null)
                        paramAll = (String)parameter;

                    String[] arPar = paramAll.Split(' ');
                    if (arPar.Length > 1)
                    {
                        String toRepl = arPar[1];
                        s = s.Replace(toRepl, "");
                    }

                    s = s.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dResult = double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture);
                    dResult *= proc.ConvertFrom(s);
                }
                catch (OverflowException) { }
                catch (FormatException) { }

            }

            return dResult;
        }
    }

    /// <summary>
    /// Formats like DoubleToSTRConverter_NoKiloMega, but a format with ';' sections is rebuilt so
    /// that positive values get an explicit '+' sign. Here the label turns scaling off only when it
    /// is exactly "NO".
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class DoubleToSTRConverter_V_DASH : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                String paramAll = "0.00";

                if (parameter != null)
                    paramAll = (String)parameter;


                String paramNumper, paramMeasure;
                if (paramAll.IndexOf(" ") > 0)
                {
                    paramNumper = paramAll.Remove(paramAll.IndexOf(" "), paramAll.Length - paramAll.IndexOf(" "));
                    paramMeasure = paramAll.Remove(0, paramAll.IndexOf(" ") + 1);
                }
                else
                {
                    paramMeasure = "";
                    paramNumper = paramAll;
                }


                // The value must be a boxed double, and values below the large negative threshold
                // are shown as a single space.
                double doubleVal = (double)value;
                if (doubleVal < -8.988465674311579E+307)
                    return " ";

                String mes = " ";

                if (Math.Abs(doubleVal) > 1e-20)
                {
                    if (!String.Equals(paramMeasure, "NO"))
                        mes = proc.ConvertTo(ref doubleVal);
                }
                else
                {
                    // For zero the format becomes just "0". That drops any ';' sections, so zero
                    // prints without a sign.
                    paramNumper = "0";
                }

                if (String.Equals(paramMeasure, "NO"))
                    paramMeasure = "";
                // With two sections the result is "+a unit;-b unit". A third section gives zero
                // its own text. Since a negative section prints no automatic minus sign, the '-'
                // is written into it. Example: "0.0;0.0 NO" gives the format "+0.0  ;-0.0  ", so
                // -3.5 becomes "-3.5  " and 2 becomes "+2.0  ".
                String[] arPara = paramNumper.Split(';');
                String sPosNeg = paramNumper + " " + mes + paramMeasure;  
                if (arPara.Length > 2)
                    sPosNeg = String.Format("+{0} {1};-{2} {1};{3} {1}", arPara[0], mes + paramMeasure, arPara[1], arPara[2]);
                else if (arPara.Length > 1)
                        sPosNeg = String.Format("+{0} {1};-{2} {1}", arPara[0], mes + paramMeasure, arPara[1] );

                doubleVal.ToString(sPosNeg);
                return doubleVal.ToString(sPosNeg);
            }
            return "null";

        }
        /// <summary>
        /// Parses back the same way as DoubleToSTRConverter_NoKiloMega: the label token is removed,
        /// commas are normalized, and NaN is returned on failure.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            double dResult = double.NaN;
            if (value != null)
            {
                String s = (String)value;
                try
                {
                    String paramAll = "0.00";

                    if (parameter != null)
                        paramAll = (String)parameter;

                    String[] arPar = paramAll.Split(' ');
                    if (arPar.Length > 1)
                    {
                        String toRepl = arPar[1];
                        s = s.Replace(toRepl, "");
                    }

                    s = s.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dResult = double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture);
                    dResult *= proc.ConvertFrom(s);
                }
                catch (OverflowException) { }
                catch (FormatException) { }

            }

            return dResult;
        }
    }

    /// <summary>
    /// Formats a reading that arrives as text. Text with any of the listed marker substrings, or
    /// starting with 'P', is passed through unchanged. Other text is parsed by proc.DoubleTryParse
    /// and then formatted with the same sign sections and "NO" substring handling as the converters
    /// above.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class StrToSTRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {

            if (value != null)
            {
                String sCT = (String)value;
                if (sCT.IndexOf("не изм.") != -1 ||
                        sCT.IndexOf("---") != -1 ||
                        sCT.IndexOf("не прош") != -1 ||
                        sCT.IndexOf("не задано") != -1 ||
                       sCT.IndexOf("ошибка") != -1 ||
                        sCT.IndexOf("error") != -1 ||
                        (sCT.Length > 0 && ((string)value)[0] == 'P'))
                {
                    // A non-string value throws InvalidCastException at the cast above, before the
                    // markers are checked.
                    return sCT;
                }

                String paramAll = "0.00";

                if (parameter != null)
                    paramAll = (String)parameter;

                String paramNumper, paramMeasure;
                if (paramAll.IndexOf(" ") > 0)
                {
                    paramNumper = paramAll.Remove(paramAll.IndexOf(" "), paramAll.Length - paramAll.IndexOf(" "));
                    paramMeasure = paramAll.Remove(0, paramAll.IndexOf(" ") + 1);
                }
                else
                {
                    paramMeasure = "";
                    paramNumper = paramAll;
                }

                double decValue = 0;
                double doubleVal = 0;

                // Text that fails to parse leaves doubleVal at 0, so it is shown through the zero
                // format "0".
                if (proc.DoubleTryParse((string)value, out decValue, System.Globalization.NumberStyles.Number))
                    doubleVal = decValue;

                if (doubleVal < -8.988465674311579E+307)
                    return " ";

                String mes = " ";
                Int32 indNo = paramMeasure.IndexOf("NO");

                if (indNo != -1)
                    paramMeasure = paramMeasure.Remove(indNo, 2);

                if (Math.Abs(doubleVal) > 1e-20)
                {
                    if (indNo == -1) mes = proc.ConvertTo(ref doubleVal);
                }
                else
                {
                    paramNumper = "0";
                }

                if (String.Equals(paramMeasure, "NO"))
                    paramMeasure = "";


                String[] arPara = paramNumper.Split(';');
                String sPosNeg = paramNumper + " " + mes + paramMeasure;
                if (arPara.Length > 2)
                    sPosNeg = String.Format("+{0} {1};-{2} {1};{3} {1}", arPara[0], mes + paramMeasure, arPara[1], arPara[2]);
                else if (arPara.Length > 1)
                    sPosNeg = String.Format("+{0} {1};-{2} {1}", arPara[0], mes + paramMeasure, arPara[1]);

                doubleVal.ToString(sPosNeg);
                return doubleVal.ToString(sPosNeg);

            }
            return "null";

        }
        /// <summary>
        /// Marker text goes back unchanged. Other text is parsed as in the double converters, but
        /// the result is returned as a string, so the source property receives text. Parse failures
        /// come back as NaN's text.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            double dResult = double.NaN;
            if (value != null)
            {
                String s = (String)value;

                if (s.IndexOf("не изм.") != -1 ||
                        s.IndexOf("---") != -1 ||
                        s.IndexOf("не прош") != -1 ||
                        s.IndexOf("не задано") != -1 ||
                       s.IndexOf("ошибка") != -1 ||
                        s.IndexOf("error") != -1 ||
                        (s.Length > 0 && s[0] == 'P'))
                    return s;

                try
                {
                    String paramAll = "0.00";

                    if (parameter != null)
                        paramAll = (String)parameter;

                    String[] arPar = paramAll.Split(' ');
                    if (arPar.Length > 1)
                    {
                        String toRepl = arPar[1];
                        s = s.Replace(toRepl, "");
                    }

                    s = s.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    dResult = double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture);
                    dResult *= proc.ConvertFrom(s);
                }
                catch (OverflowException) { }
                catch (FormatException) { }

            }

            // double.ToString() uses the current culture, so the decimal separator in the returned
            // text depends on the thread's culture.
            return dResult.ToString();
        }
    }
}
