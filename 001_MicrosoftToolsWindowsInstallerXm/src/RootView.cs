/*
 * Code-behind for the installer's main window, whose data context is the supplied RootViewModel.
 * Closing asks the view model whether to cancel, and a closed window ends the dispatcher's loop.
 * The window also handles dragging, minimising and picking an install folder with a Windows Forms
 * folder dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    public partial class RootView : Window
    {
        #region Constructor

        public RootView(RootViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.RootView_Closing);
            // Shutting down the dispatcher once the window has closed stops the UI thread's
            // message loop.
            this.Closed += (sender, e) => this.Dispatcher.InvokeShutdown();
            InitializeComponent();
        }

        void RootView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var dc = DataContext as RootViewModel;
            // CancelClosing returns true to keep the window open, for example while a cancel
            // prompt is shown.
            e.Cancel = dc.CancelClosing();
        }

        #endregion

        private void Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void MinimizeButt_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void OpenDirButt_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Выберите папку для установки";
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                if ((DataContext as RootViewModel).InstallationViewModel.IsInstallDirectoryValid)
                {
                    try
                    {
                        var dir = new DirectoryInfo(InstallDirectoryTxt.Text);
                        // Climbs to the nearest existing ancestor so the dialog opens on a real
                        // folder. Any exception along the way, such as from an invalid path, is
                        // swallowed, and the dialog keeps its default selection.
                        while (!dir.Exists)
                        {
                            dir = dir.Parent;
                        }
                        dialog.SelectedPath = dir.FullName;
                    }
                    catch { }
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    InstallDirectoryTxt.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
