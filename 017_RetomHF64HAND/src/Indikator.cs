/*
 * User control exposing two bindable dependency properties, IsEnable and XXX, plus two plain
 * double fields set through SetData and SetDataPredel. The fields are ordinary members, so
 * changing them raises no change notification and does not refresh bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Interaction logic for Indikator.xaml
    /// </summary>
    public partial class Indikator : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        public static readonly DependencyProperty IsEnableProperty = DependencyProperty.Register("IsEnable", typeof(bool), typeof(Indikator));
        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set { SetValue(IsEnableProperty, value); }
        }

        /// <summary>
        /// Default value 0.0 is given explicitly through PropertyMetadata.
        /// </summary>
        public static readonly DependencyProperty XXXProperty = DependencyProperty.Register("XXX", typeof(double), typeof(Indikator), new PropertyMetadata(0.0D));
        public double XXX
        {
            get { return (double)GetValue(XXXProperty); }
            set { SetValue(XXXProperty, value); }
        }
        /// <summary>
        /// Plain fields, not dependency properties; the constructor zeroes both before loading the
        /// markup.
        /// </summary>
        public double dValue;
        public double dPredelValue;
        public void SetData(double value)
        {
            this.dValue = value;
        }
        public void SetDataPredel(double value)
        {
            this.dPredelValue = value;
        }
        public Indikator()
        {
            this.dPredelValue = this.dValue = 0;
            this.InitializeComponent();
        }
    }
}
