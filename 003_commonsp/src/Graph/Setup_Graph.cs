/*
 * Dialog window that holds four graph axis limits and four on/off flags. Each property stores its
 * value and then passes the matching named element to proc.UpdateDataFrameworkElement. The limit
 * values live in static fields, so every Setup_Graph instance reads and writes the same four
 * numbers, while the flags belong to each instance. The OK handler ends the dialog with a true
 * result.
 */
using System.Windows;
using System.Windows.Controls;
using DrvRetHF64;
using OxyPlot;
using common_proc;
using common_proc.Controls;
using proc_func_const;


namespace common_sp.Graph
{
    public partial class Setup_Graph : Window
    {

        /// <summary>
        /// Координаты
        /// </summary>
        private static double _dXmin;
        /// <summary>
        /// Also static like _dXmin, so a limit set in one dialog is still there when the next one
        /// opens.
        /// </summary>
        private static double _dXmax;
        private static double _dYmin;
        private static double _dYmax;

        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value;
                // The field is stored first, so the element passed to
                // proc.UpdateDataFrameworkElement already corresponds to the new number.
                proc.UpdateDataFrameworkElement(minX);
            }
        }

        public double dXmax
        {
            get { return _dXmax; }
            set
            {
                _dXmax = value;
                proc.UpdateDataFrameworkElement(maxX);
            }
        }

        public double dYmin
        {
            get { return _dYmin; }
            set
            {
                _dYmin = value;
                proc.UpdateDataFrameworkElement(minY);
            }
        }

        public double dYmax
        {
            get { return _dYmax; }
            set
            {
                _dYmax = value;
                proc.UpdateDataFrameworkElement(maxY);
            }
        }

        /// <summary>
        /// Instance fields, unlike the limits, so each new dialog starts with all four flags false.
        /// </summary>
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;

        public bool cbXmin
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
            }
        }

        public bool cbXmax
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
            }
        }

        public bool cbYmin
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
            }
        }

        public bool cbYmax
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value;
                proc.UpdateDataFrameworkElement(cb_maxY);
            }
        }

        public Setup_Graph() { InitializeComponent(); }

        private void onOk(object sender, RoutedEventArgs e)
        {
            // A true DialogResult makes ShowDialog return true to the caller; a window closed
            // without it reports false.
            DialogResult = true;
            Close();
        }
    } // Setup_Graph
}
