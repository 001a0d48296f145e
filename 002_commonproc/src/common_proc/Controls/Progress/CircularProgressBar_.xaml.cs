/*
 * Code-behind for a WPF user control; what it shows is declared only in its XAML markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace common_proc.Controls.Progress
{
    public partial class CircularProgressBar_ : UserControl
    {
        static CircularProgressBar_()
        {
        }

        public CircularProgressBar_()
        {
            // Builds the control's content from that markup.
            this.InitializeComponent();
        }
    }




}
