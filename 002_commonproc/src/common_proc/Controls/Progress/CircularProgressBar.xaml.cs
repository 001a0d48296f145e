/*
 * Code-behind for a WPF user control whose appearance is defined entirely in its paired XAML
 * markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace common_proc.Controls.Progress
{
    public partial class CircularProgressBar : UserControl
    {
        static CircularProgressBar()
        {
        }

        public CircularProgressBar()
        {
            // Builds the visual content declared in the XAML.
            this.InitializeComponent();
        }
    }

}
