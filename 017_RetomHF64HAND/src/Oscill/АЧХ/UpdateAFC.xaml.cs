/*
 * A dialog window that edits a frequency range dF1 to dF2 and a step dF, and revalidates them on
 * every change. Each value setter stores the number, refreshes its text box through
 * UpdateDataFrameworkElement and reruns CheckErrorsParam. CheckErrorsParam sets the visibility of
 * the error labels, derives the summary label vErr from them and enables the OK button only when
 * none of the checked conditions fails. The OK handler reports a true result and closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RetomHF64_HAND.Oscill.АЧХ
{
    /// <summary>
    /// Interaction logic for Уточнение.xaml
    /// </summary>
    public partial class UpdateAFC : DrvRetHF64.WindowPribor
    {
        double _dF1_;
        double _dF2_;
        double _dF_;
        System.Windows.Visibility _vErr;
        System.Windows.Visibility _vErr1;
        System.Windows.Visibility _vErr2;
        System.Windows.Visibility _vErr3;
        System.Windows.Visibility _vErr4;
        System.Windows.Visibility _vErr5;
        System.Windows.Visibility _vErr6;
        System.Windows.Visibility _vErr7;
        System.Windows.Visibility _vErr8;
        System.Windows.Visibility _vErr9;

        /// <summary>
        /// Setting any of these three values reruns the whole validation, so the error labels and
        /// the OK button follow each edit.
        /// </summary>
        public double dF1 { get { return _dF1_; } set { _dF1_ = value; UpdateDataFrameworkElement(tbF1); CheckErrorsParam(); } }
        public double dF2 { get { return _dF2_; } set { _dF2_ = value; UpdateDataFrameworkElement(tbF2); CheckErrorsParam(); } }
        public double dF { get { return _dF_; } set { _dF_ = value; UpdateDataFrameworkElement(tbF); CheckErrorsParam(); } }
        public System.Windows.Visibility vErr { get { return _vErr; } set { _vErr = value; UpdateVisibleDataFrameworkElement(lbErr); } }
        public System.Windows.Visibility vErr1 { get { return _vErr1; } set { _vErr1 = value; UpdateVisibleDataFrameworkElement(lbErr1); } }
        public System.Windows.Visibility vErr2 { get { return _vErr2; } set { _vErr2 = value; UpdateVisibleDataFrameworkElement(lbErr2); } }
        public System.Windows.Visibility vErr3 { get { return _vErr3; } set { _vErr3 = value; UpdateVisibleDataFrameworkElement(lbErr3); } }
        public System.Windows.Visibility vErr4 { get { return _vErr4; } set { _vErr4 = value; UpdateVisibleDataFrameworkElement(lbErr4); } }
        public System.Windows.Visibility vErr5 { get { return _vErr5; } set { _vErr5 = value; UpdateVisibleDataFrameworkElement(lbErr5); } }
        public System.Windows.Visibility vErr6 { get { return _vErr6; } set { _vErr6 = value; UpdateVisibleDataFrameworkElement(lbErr6); } }
        public System.Windows.Visibility vErr7 { get { return _vErr7; } set { _vErr7 = value; UpdateVisibleDataFrameworkElement(lbErr7); } }
        public System.Windows.Visibility vErr8 { get { return _vErr8; } set { _vErr8 = value; UpdateVisibleDataFrameworkElement(lbErr8); } }
        public System.Windows.Visibility vErr9 { get { return _vErr9; } set { _vErr9 = value; UpdateVisibleDataFrameworkElement(lbErr9); } }

        /// <summary>
        /// These limits are read by CheckErrorsParam. Because they are public fields, a change to
        /// them takes effect only at the next check.
        /// </summary>
        public double dF1max = proc_func_const.Constants.MAX_FREQ_GEN_1;
        public double dF2max = proc_func_const.Constants.MAX_FREQ_ADC1;
        public double dF1min = proc_func_const.Constants.MIN_FREQ_GEN_1;
        public double dF2min = proc_func_const.Constants.MIN_FREQ_ADC1;
        /// <summary>
        /// Running the check after InitializeComponent sets the labels and button for the starting
        /// zero values: dF1 = dF2 = 0 trips vErr1 and dF = 0 trips vErr8, so OK starts disabled.
        /// </summary>
        public UpdateAFC()
        {
            InitializeComponent();
            CheckErrorsParam();
        }

        private void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            vErr1 = dF1 >= dF2 ? Visibility.Visible : Visibility.Collapsed;
            
            vErr3 = dF1 > dF1max  ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = dF1 < dF1min ? Visibility.Visible : Visibility.Collapsed;
            
            vErr5 = dF2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = dF2 < dF2min ? Visibility.Visible : Visibility.Collapsed;

            // The step must be positive and no wider than the span. For example, dF1 = 100, dF2 =
            // 150 and dF = 60 give |−50| = 50 < 60, so this label shows.
            vErr8 = Math.Abs(dF1 - dF2) < dF || dF <= 0 ? Visibility.Visible : Visibility.Collapsed;

            // Casting Visibility to byte gives Visible as 0 (Hidden 1, Collapsed 2), so each == 0
            // test asks whether that error label is shown, and vErr is shown if any of them is.
            vErr = (byte)vErr1 == 0 || (byte)vErr2 == 0 || (byte)vErr3 == 0 || (byte)vErr4 == 0 || (byte)vErr5 == 0 || (byte)vErr8 == 0 ? Visibility.Visible : Visibility.Collapsed;
            // The null check covers calls made before the named button exists. A nonzero vErr
            // means no error is shown, so OK is enabled.
            if (btnOk != null) btnOk.IsEnabled = ((byte)vErr) != 0;
            // Returns true only when none of the checked conditions fails.
            return vErr == Visibility.Collapsed;
        }

    }
}
