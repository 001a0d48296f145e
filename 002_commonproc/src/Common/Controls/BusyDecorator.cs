using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.Controls
{
    /// <summary>
    /// Decorator around content that is being rebuilt: while IsBusyIndicatorHidden is false the
    /// content shows the wait cursor and takes no input.
    /// </summary>
    public class BusyDecorator : Decorator
    {
        public static readonly DependencyProperty IsBusyIndicatorHiddenProperty = DependencyProperty.Register(
            "IsBusyIndicatorHidden", typeof(bool), typeof(BusyDecorator), new PropertyMetadata(true, (d, e) =>
            {
                var b = (BusyDecorator)d;
                b.Cursor = (bool)e.NewValue ? null : Cursors.Wait;
                b.IsHitTestVisible = (bool)e.NewValue;
            }));

        public bool IsBusyIndicatorHidden
        {
            get { return (bool)GetValue(IsBusyIndicatorHiddenProperty); }
            set { SetValue(IsBusyIndicatorHiddenProperty, value); }
        }
    }
}
