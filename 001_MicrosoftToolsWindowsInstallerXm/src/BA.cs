using System;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Microsoft.Tools.WindowsInstallerXml.UX.BA))]

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    /// <summary>
    /// The class Burn creates (named by the assembly attribute): detects, shows RootView over
    /// RootViewModel, runs the dispatcher and quits the engine when the window closes.
    /// </summary>
    public class BA : BootstrapperApplication
    {
        public static RootView View { get; private set; }

        public static void LaunchUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch
            {
            }
        }

        protected override void Run()
        {
            var model = new Model(this);
            View = new RootView(new RootViewModel(model));

            // Silent runs show no window; the engine still needs a handle for Apply.
            if (Command.Display == Display.Full || Command.Display == Display.Passive)
                View.Show();
            model.WindowHandle = new WindowInteropHelper(View).EnsureHandle();

            Engine.Detect();
            Dispatcher.Run();

            model.LaunchIfRequested();
            Engine.Quit(model.Result);
        }
    }
}
