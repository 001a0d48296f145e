/*
 * Code-behind for a WPF user control that exposes the enabled state of its inner SendReciveIndik
 * element as the IsFlashed property.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;

namespace common_proc.Controls
{
  /// <summary>
  /// Interaction logic for SendReciveInd.xaml
  /// </summary>
  public partial class SendReciveInd : UserControl
  {
    public SendReciveInd()
    {
      InitializeComponent();
    }

    private void SendReciveInd_Loaded(object sender, RoutedEventArgs e)
    {

    }
    /// <summary>
    /// These attributes list the property in the designer's property grid under this category.
    /// </summary>
    [Category("Send Receive Indikator Properties")]
    [Browsable(true)]
    public bool IsFlashed
    {
      get
      {
        // There is no backing field: the value lives on the element, which exists only after
        // InitializeComponent has run.
        return this.SendReciveIndik.IsEnabled;
      }
      set
      {
        this.SendReciveIndik.IsEnabled = value;
      }
    }

    private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }
  }
}
