/*
 * Code-behind for a WPF user control; all of its visuals are declared in the matching XAML file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace common_proc.Controls.Progress
{
    public partial class CircularProgressBarDarkGray : UserControl
    {
        static CircularProgressBarDarkGray()
        {
        }

        public CircularProgressBarDarkGray()
        {
            // Builds the element tree from the markup when the control is created.
            this.InitializeComponent();
        }
    }
}
