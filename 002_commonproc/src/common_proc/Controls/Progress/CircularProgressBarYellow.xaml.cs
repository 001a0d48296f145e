/*
 * Code-behind for a WPF user control whose whole appearance comes from its companion XAML markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace common_proc.Controls.Progress
{
    public partial class CircularProgressBarYellow : UserControl
    {
        static CircularProgressBarYellow()
        {
        }

        public CircularProgressBarYellow()
        {
            // Creates the XAML-declared elements for this instance.
            this.InitializeComponent();
        }
    }
}
