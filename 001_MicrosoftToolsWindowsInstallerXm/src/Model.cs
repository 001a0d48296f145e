using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    /// <summary>
    /// Wraps the engine for the view-models: the state follows Burn's Detect/Plan/Apply events.
    /// </summary>
    public class Model : INotifyPropertyChanged
    {
        // Bundle variables: the install folder and the program started after an install.
        const string InstallFolderVariable = "InstallFolder";
        const string LaunchTargetVariable = "LaunchTarget";
        // Versions below this were installed otherwise and are removed by hand.
        static readonly Version HandRemoveBelow = new Version(2, 0, 4);

        private readonly BootstrapperApplication ba;
        private InstallationState state;
        private int progress, cacheProgress, executeProgress;
        private string errorMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public Model(BootstrapperApplication ba)
        {
            this.ba = ba;
            UpdateModel = new UpdateModel(this, ba);

            ba.DetectRelatedBundle += (s, e) =>
            {
                RelatedBundleVersion = e.Version;
                if (e.Operation == RelatedOperation.Downgrade)
                    relatedState = InstallationState.DetectedNewer;
                else if (e.Operation == RelatedOperation.MajorUpgrade)
                    relatedState = e.Version < HandRemoveBelow ? InstallationState.DetectHandRemove : InstallationState.DetectedOlder;
            };
            ba.DetectComplete += (s, e) =>
            {
                if (e.Status < 0)
                {
                    // A failed update check fails the whole detect (offline): detect once more without the feed.
                    if (UpdateModel.State == UpdateState.Failed && !redetected)
                    {
                        redetected = true;
                        Engine.Detect();
                        return;
                    }
                    Fail(e.Status);
                    return;
                }
                if (relatedState != InstallationState.Initializing)
                    State = relatedState;
                else
                    State = Engine.NumericVariables.Contains("WixBundleInstalled") && Engine.NumericVariables["WixBundleInstalled"] != 0
                        ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;

                // Passive and silent runs carry out the command line's action without asking, where the full UI
                // would offer it (Install when absent or older, Repair and Uninstall when present); otherwise they
                // end, as the full UI does when its window is closed.
                if (Command.Display != Display.Full)
                {
                    var action = Command.Action;
                    if (State == InstallationState.DetectedPresent
                        ? action == LaunchAction.Repair || action == LaunchAction.Uninstall
                        : action == LaunchAction.Install && (State == InstallationState.DetectedAbsent || State == InstallationState.DetectedOlder))
                        Plan(action);
                    else
                        EndIfUnattended();
                }
            };
            ba.PlanComplete += (s, e) =>
            {
                if (e.Status < 0)
                    Fail(e.Status);
                else
                    Engine.Apply(WindowHandle);
            };
            ba.ApplyBegin += (s, e) =>
            {
                cacheProgress = executeProgress = 0;
                Progress = 0;
                State = InstallationState.Applying;
            };
            ba.CacheAcquireProgress += (s, e) => { cacheProgress = e.OverallPercentage; SetProgress(e); };
            ba.CacheComplete += (s, e) => { cacheProgress = 100; Progress = (cacheProgress + executeProgress) / 2; };
            ba.ExecuteProgress += (s, e) => { executeProgress = e.OverallPercentage; SetProgress(e); };
            ba.Error += (s, e) =>
            {
                if (e.ErrorCode != (int)ErrorCode.UserCancelled)
                    ErrorMessage = e.ErrorMessage;
            };
            ba.ApplyComplete += (s, e) =>
            {
                Result = e.Status;
                if (e.Status < 0)
                    Fail(e.Status);
                else
                    State = InstallationState.Applied;
                EndIfUnattended();
            };
        }

        private InstallationState relatedState = InstallationState.Initializing;
        private bool redetected;

        public Engine Engine { get { return ba.Engine; } }

        public Command Command { get { return ba.Command; } }

        public Version Version { get { return Engine.VersionVariables["WixBundleVersion"]; } }

        public UpdateModel UpdateModel { get; private set; }

        public Version RelatedBundleVersion { get; private set; }

        public LaunchAction PlannedAction { get; private set; }

        public bool Canceled { get; private set; }

        public bool LaunchAfterInstall { get; set; }

        public IntPtr WindowHandle { get; set; }

        /// <summary>Status passed to Engine.Quit.</summary>
        public int Result { get; private set; }

        public InstallationState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    OnPropertyChanged("State");
                    // The engine thread changes the state: WPF re-queries the commands (Install, Upgrade, Update)
                    // only when asked on the view's dispatcher.
                    BA.View.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
                }
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public string InstallDirectory
        {
            // Burn keeps the variable unformatted ("[ProgramFilesFolder]..."): the panel validates the formatted path.
            get { return Engine.StringVariables.Contains(InstallFolderVariable) ? Engine.FormatString(Engine.StringVariables[InstallFolderVariable]) : null; }
            set { Engine.StringVariables[InstallFolderVariable] = value; }
        }

        public void Plan(LaunchAction action)
        {
            PlannedAction = action;
            Canceled = false;
            Engine.Plan(action);
        }

        /// <summary>
        /// The running apply is cancelled at its next progress report.
        /// </summary>
        public void Cancel()
        {
            Canceled = true;
            State = InstallationState.Cancelling;
        }

        /// <summary>
        /// Value of the attribute <paramref name="column"/> of the first <paramref name="table"/>
        /// row in BootstrapperApplicationData.xml beside this assembly; null when absent.
        /// </summary>
        public string GetApplicationData(string table, string column)
        {
            try
            {
                string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BootstrapperApplicationData.xml");
                var row = XDocument.Load(file).Root.Elements().FirstOrDefault(x => x.Name.LocalName == table);
                return row?.Attribute(column)?.Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts the installed program after the window closed, when the user asked for it.
        /// </summary>
        public void LaunchIfRequested()
        {
            if (!LaunchAfterInstall || !Engine.StringVariables.Contains(LaunchTargetVariable))
                return;
            try
            {
                Process.Start(Engine.FormatString(Engine.StringVariables[LaunchTargetVariable]));
            }
            catch
            {
            }
        }

        private void SetProgress(ResultEventArgs e)
        {
            Progress = (cacheProgress + executeProgress) / 2;
            if (Canceled)
                e.Result = Bootstrapper.Result.Cancel;
        }

        private void Fail(int status)
        {
            Result = status;
            // The engine reports a user cancel as HRESULT_FROM_WIN32(ERROR_CANCELLED).
            Canceled = Canceled || (status & 0xFFFF) == (int)ErrorCode.UserCancelled;
            State = InstallationState.Failed;
            EndIfUnattended();
        }

        private void EndIfUnattended()
        {
            // Without the full UI nobody closes the window: the run ends here.
            if (Command.Display != Display.Full)
                BA.View.Dispatcher.InvokeShutdown();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
