using System.Windows;
using System.Windows.Controls;

namespace common_proc.Wait
{
    /// <summary>
    /// Small topmost window shown while a long export runs; the caller hides and closes it.
    /// </summary>
    public class DlgWait : Window
    {
        public DlgWait()
        {
            Title = "Ожидание";
            Width = 260;
            Height = 90;
            Topmost = true;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new TextBlock { Text = "Подождите, идёт экспорт...", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        }
    }
}
