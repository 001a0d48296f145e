/*
 * WPF binding converters choose a schematic bitmap for the AFC window, and bindable model classes
 * hold the plotted measurement points. The single-value converter maps a byte index to an image
 * file in the AFC resource folder. The multi-value converter does the same, except that a boolean
 * second value changes the picture chosen for index 4. TablesCollectionАЧХ starts with three
 * MeasuresTableАЧХ tables, each holding MeasurementАЧХ points. Each point works out its plot
 * coordinates on every read, from its frequency, amplitude, circuit values and divisors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using OxyPlot;
using System.Windows.Threading;
using common_proc;
using common_sp;
using Microsoft.Win32;
using OxyPlot.Series;
using OxyPlot.Axes;
using DrvRetHF64;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для AFC.xaml
    /// </summary>
    public partial class AFC : WindowPribor
    {
    }

    /// <summary>
    /// Конвертер для на рисунка.
    /// Передаётся индекс рисунка.
    /// </summary>
    [ValueConversion(typeof(Byte), typeof(BitmapImage))]
    class PictereShemaAFC_Converter : IValueConverter
    {
        /// <summary>
        /// Maps the bound byte to a bitmap inside the RetomHF64_prog assembly, returned as a
        /// BitmapImage built from a relative pack-style URI.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or non-byte value gets the string "null", not an image, so the bound image
            // property gets no bitmap.
            if (value == null)
                return "null";

            if (!(value is Byte))
                return "null";

            // For any index outside 0 to 4, sValue stays null, and the URI then ends at the folder
            // path.
            String sValue = null;
            switch ((byte)value)
            {
                case 3:
                    sValue = "Выход1-Uвч.bmp";
                    
                    break;
                case 4:
                    sValue = "Выход1-Вход1.bmp";
                    break;
                case 0:
                    sValue = "Выход1-Uнч.bmp";
                    break;
                case 1:
                    sValue = "Выход1-НЧ амперметр.bmp";
                    break;
                case 2:
                    sValue = "Выход1-ВЧ амперметр.bmp";
                    break;
                default:
                    break;
            }

            // The folder prefix must match where the images are stored as resources; changing
            // either side alone leaves the binding without its picture.
            return new BitmapImage(new Uri("/RetomHF64_prog;component/Oscill/images/AFC/" 
                + sValue, UriKind.Relative));
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Multibinding конвертер изображения
    /// </summary>
    [ValueConversion(typeof(Byte), typeof(BitmapImage))]
    internal class PictereShemaAFC_MultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects value[0] as a byte index and value[1] as a boolean; the order of bindings in the
        /// MultiBinding must match.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both values are checked before the switch, so a short array or a wrong type returns
            // "null" instead of throwing on the casts.
            if (value.Length == 0 || value[0] == null)
                return "null";

            if (!(value[0] is Byte))
                return "null";

            if (value.Length < 2 || value[1] == null)
                return "null";

            if (!(value[1] is Boolean))
                return "null";

            String sValue = null;
            switch ((byte)value[0])
            {
                case 3:
                    sValue = "Выход1-Uвч.bmp";

                    break;
                case 4:
                    // Only index 4 reads the flag: (4, true) selects "РЕТ-ВЧ-Вход1.bmp", and (4,
                    // false) gives the same picture as the single-value converter.
                    if ((bool)value[1])
                        sValue = "РЕТ-ВЧ-Вход1.bmp";
                    else
                        sValue = "Выход1-Вход1.bmp";

                    break;
                case 0:
                    sValue = "Выход1-Uнч.bmp";
                    break;
                case 1:
                    sValue = "Выход1-НЧ амперметр.bmp";
                    break;
                case 2:
                    sValue = "Выход1-ВЧ амперметр.bmp";
                    break;
                default:
                    break;
            }

            return new BitmapImage(new Uri("/RetomHF64_prog;component/Oscill/images/AFC/"
                + sValue, UriKind.Relative));
        }

        // No need to implement converting back on a one-way binding 
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new NotImplementedException(); }
    }

    #region Работа с точками графика АЧХ
    public class TablesCollectionАЧХ //Это модель таблиц для привязки
    {
        public TablesCollectionАЧХ()
        {
            // Exactly three empty tables are created up front, so bindings can address Tables[0]
            // to Tables[2] before any point is added.
            Tables = new System.Collections.ObjectModel.ObservableCollection<MeasuresTableАЧХ>
            {
                new MeasuresTableАЧХ(),
                new MeasuresTableАЧХ(),
                new MeasuresTableАЧХ()
            };
        }

        public System.Collections.ObjectModel.ObservableCollection<MeasuresTableАЧХ> Tables { get; set; }
    }

    public class MeasuresTableАЧХ //Это модель таблицы для привязки
    {
        public MeasuresTableАЧХ()
        {
            Measures = new System.Collections.ObjectModel.ObservableCollection<MeasurementАЧХ>();
        }

        public System.Collections.ObjectModel.ObservableCollection<MeasurementАЧХ> Measures { get; set; }
    }

    public class MeasurementАЧХ //Это одно измерение - точка
    {
        private double _y;
        private double _x;

        /// <summary>
        /// Defaults give a 75 source resistance, a 1.0 generator voltage, a 400 load and divisors
        /// of 1, so a point built from only f and Amplizm plots its frequency unscaled.
        /// </summary>
        public MeasurementАЧХ(double f, double Amplizm, byte iType = 0,
            double r1 = 75, double Ugen = 1.0, double r2 = 4.0e2, double delitelF = 1, double delitelA = 1)
        {
            bType = iType;
            Ampl = Amplizm;
            F = f;
            Uген = Ugen;
            R1 = r1;
            R2 = r2;
            dDelitelA = delitelA;
            dDelitelF = delitelF;
        }

        /// <summary>
        /// Passed to ConvertVTodB as the conversion mode, and it also decides whether dDelitelA
        /// scales y.
        /// </summary>
        public byte bType { get; set; }

        public double dDelitelF { get; set; }

        public double dDelitelA { get; set; }

        /// <summary>
        /// Частота [Мгц]
        /// </summary>
        public double F { get; set; }

        /// <summary>
        /// Амплитуда в выбранных единицах
        /// </summary>
        public double Ampl { get; set; }

        /// <summary>
        /// Напряжение генератора
        /// </summary>
        public double Uген { get; set; }

        /// <summary>
        /// Выходное сопротивление генератора
        /// </summary>
        public double R1 { get; set; }

        /// <summary>
        /// Сопротивление нагрузки
        /// </summary>
        public double R2 { get; set; }

        /// <summary>
        /// Значение по оси X
        /// </summary>
        public double x
        {
            get 
            { 
                // Recomputed on every read, so a value assigned through the setter is replaced by
                // F*dDelitelF at the next get; for example, F = 2 and dDelitelF = 1000 give x =
                // 2000.
                _x = F*dDelitelF;
                return _x;
            }
            set { _x = value; }
        }

        /// <summary>
        /// Значение по оси Y
        /// </summary>
        public double y
        {
            get
            {
                // y depends on Ampl, bType, R1, Uген and R2, so changing any of them changes the
                // next read; nothing raises a change notification, so bound views do not refresh
                // by themselves.
                _y = proc_func_const.proc.ConvertVTodB(Ampl, bType, R1, Uген, R2);
                // The amplitude divisor applies only when bType is 0: a converted value of 6 with
                // dDelitelA = 2 reads as 12, while any other bType returns the converted value
                // unchanged.
                if (bType == 0) _y *= dDelitelA;
                return _y; 
            }
            set { _y = value; }
        }

    }
    #endregion
}
