/*
 * Drives the installer's panels from the model's State. Each State change deactivates the panel
 * being shown and activates the one matching the new state. Close requests are routed through the
 * active panel or through a cancel prompt. The panel view models are created once in the
 * constructor, and currentViewModel remembers which one is showing. Taskbar progress and state,
 * the title text and the display mode are also derived from the model, and the close and home-page
 * commands are created on first use.
 */
using System;
using System.Windows.Input;
using System.Windows.Shell;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{

    /// <summary>
    /// Initializing has no panel of its own; every other value selects one in ModelPropertyChanged.
    /// </summary>
    public enum InstallationState
    {
        Initializing = 0,
        DetectedAbsent,
        DetectedPresent,
        DetectedOlder,
        DetectedNewer,
        DetectHandRemove,
        Applying,
        Cancelling,
        Applied,
        Failed
    }


    public class RootViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Set from the close command's parameter. Once true, CancelClosing lets the window close
        /// without prompting from then on.
        /// </summary>
        bool isForceClose = false;
        ICommand closeCommand;
        ICommand launchHomePageCommand;
        readonly string homePageUrl = "http://www.vendor.example/";
        double taskbarProgress;


        /// <summary>
        /// The panel currently shown, or null before the first State change. While the cancel
        /// prompt is up, it stays set but inactive.
        /// </summary>
        PanelViewModel currentViewModel;


        public RootViewModel(Model model)
        {
            Model = model;
            Model.PropertyChanged += ModelPropertyChanged;

            // UpdatesViewModel is built first because the installation and upgrade panels take it
            // in their constructors.
            UpdatesViewModel = new UpdatesViewModel(this);
            InstallationViewModel = new InstallationViewModel(this, UpdatesViewModel);
            ServiceViewModel = new ServiceViewModel(this);
            UpgradeViewModel = new UpgradeViewModel(this, UpdatesViewModel);
            DowngradeViewModel = new DowngradeViewModel(this);
            DetectHandRemoveViewModel = new DetectHandRemoveViewModel(this);
            ProgressViewModel = new ProgressViewModel(this);
            AppliedViewModel = new AppliedViewModel(this);
            FailedViewModel = new FailedViewModel(this);
            CancellingViewModel = new CancellingViewModel(this);
            CancelPromptViewModel = new CancelPromptViewModel(this);
        }


        public Model Model { get; private set; }
        public UpdatesViewModel UpdatesViewModel { get; private set; }
        public InstallationViewModel InstallationViewModel { get; private set; }
        public ServiceViewModel ServiceViewModel { get; private set; }
        public UpgradeViewModel UpgradeViewModel { get; private set; }
        public DowngradeViewModel DowngradeViewModel { get; private set; }
        public DetectHandRemoveViewModel DetectHandRemoveViewModel { get; private set; }
        public ProgressViewModel ProgressViewModel { get; private set; }
        public AppliedViewModel AppliedViewModel { get; private set; }
        public FailedViewModel FailedViewModel { get; private set; }
        public CancellingViewModel CancellingViewModel { get; private set; }
        public CancelPromptViewModel CancelPromptViewModel { get; private set; }


        void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("State" == e.PropertyName)
            {
                // TaskbarProgressState is computed from State, so it is re-announced on every
                // State change.
                OnPropertyChanged("TaskbarProgressState");

                // If the cancel prompt is showing, the current panel was already deactivated when
                // the prompt opened, so only the prompt is closed. A state change therefore
                // dismisses the prompt.
                if (CancelPromptViewModel.Active)
                {
                    CancelPromptViewModel.Active = false;
                }
                else if (currentViewModel != null)
                {
                    currentViewModel.Active = false;
                }

                switch (Model.State)
                {
                    case InstallationState.DetectedAbsent:
                        currentViewModel = InstallationViewModel;
                        InstallationViewModel.InstallDirectory = Model.InstallDirectory;
                        break;

                    case InstallationState.DetectHandRemove:
                        currentViewModel = DetectHandRemoveViewModel;
                        break;

                    case InstallationState.DetectedNewer:
                        currentViewModel = DowngradeViewModel;
                        break;

                    case InstallationState.DetectedOlder:
                        currentViewModel = UpgradeViewModel;
                        break;

                    case InstallationState.DetectedPresent:
                        currentViewModel = ServiceViewModel;
                        break;

                    case InstallationState.Applying:
                        currentViewModel = ProgressViewModel;
                        break;

                    case InstallationState.Cancelling:
                        currentViewModel = CancellingViewModel;
                        break;

                    case InstallationState.Applied:
                        currentViewModel = AppliedViewModel;
                        break;

                    case InstallationState.Failed:
                        currentViewModel = FailedViewModel;
                        break;

                    // Initializing lands here and keeps the previous panel, which is then
                    // reactivated below.
                    default:
                        break;
                }

                currentViewModel.Active = true;
            }
        }


        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // Created on first access and cached, so every binding gets the same instance.
                    // The command can run only in full display mode and while no cancel prompt is
                    // shown.
                    closeCommand = new RelayCommand(
                        param =>
                        {
                            // The force flag is set before Close is called, so a closing check
                            // raised synchronously by Close sees the new flag value.
                            if (param != null)
                            {
                                isForceClose = (bool)param;
                            }
                            BA.View.Close();
                        },
                        param => { return FullDisplayMode && !CancelPromptViewModel.Active; }
                    );
                }

                return closeCommand;
            }
        }


        /// <summary>
        /// Returns true to keep the window open. A forced close always goes through, closing is
        /// refused outside full display mode, and with no panel yet it is allowed. With the prompt
        /// already up, the close acts as a confirmation and succeeds only if the current panel's
        /// Cancel returns true. Otherwise, a panel that needs a prompt is swapped for the prompt
        /// and the close is blocked, while any other panel closes when its Cancel succeeds.
        /// </summary>
        public bool CancelClosing()
        {
            if (isForceClose)
            {
                return false;
            }

            if (!FullDisplayMode)
            {
                return true;
            }

            if (currentViewModel == null)
            {
                return false;
            }

            if (CancelPromptViewModel.Active)
            {
                return !currentViewModel.Cancel();
            }
            else if (currentViewModel.CancelPromptRequired())
            {
                currentViewModel.Active = false;
                CancelPromptViewModel.Active = true;
                return true;
            }

            return !currentViewModel.Cancel();
        }


        /// <summary>
        /// Hides the cancel prompt and restores the panel it replaced. Does nothing if the prompt
        /// is not showing.
        /// </summary>
        public void ReturnFromCancelPromptState()
        {
            if (CancelPromptViewModel.Active)
            {
                CancelPromptViewModel.Active = false;
                currentViewModel.Active = true;
            }
        }


        public ICommand LaunchHomePageCommand
        {
            get { 
                if ( launchHomePageCommand == null)
                {
                    launchHomePageCommand = new RelayCommand(
                        param =>
                        {
                            BA.LaunchUrl(homePageUrl);
                        }
                    );
                }

                return launchHomePageCommand;
            }
        }


        /// <summary>
        /// A change is raised only when the value differs, so repeated sets of 1.0 from
        /// TaskbarProgressState don't notify again.
        /// </summary>
        public double TaskbarProgress
        {
            get
            {
                return taskbarProgress;
            }
            set
            {
                if (taskbarProgress != value)
                {
                    taskbarProgress = value;
                    OnPropertyChanged("TaskbarProgress");
                }
            }
        }


        public TaskbarItemProgressState TaskbarProgressState
        {
            get
            {
                // Reading this for Applied or Failed also sets TaskbarProgress to 1.0, so the
                // taskbar bar is shown full when the run ends.
                switch (Model.State)
                {
                    case InstallationState.Applying:
                        return TaskbarItemProgressState.Normal;

                    case InstallationState.Cancelling:
                        return TaskbarItemProgressState.Indeterminate;

                    case InstallationState.Applied:
                        TaskbarProgress = 1.0;
                        return TaskbarItemProgressState.Normal;

                    case InstallationState.Failed:
                        TaskbarProgress = 1.0;
                        return TaskbarItemProgressState.Error;

                    default:
                        return TaskbarItemProgressState.None;
                }
            }
        }


        /// <summary>
        /// DisplayName and TaskbarTitle are read through the model on each get; this class neither
        /// caches them nor raises change notifications for them.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Model.GetApplicationData("ProductInformation", "DisplayName");
            }
        }


        public string Version
        {
            get
            {
                return Model.Version.ToString();
            }
        }


        public string TaskbarTitle
        {
            get { return "Установка " + DisplayName; }
        }


        public bool FullDisplayMode
        {
            // True only when the model's command uses the Full display level. CloseCommand and
            // CancelClosing both depend on it.
            get { return (Model.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full); }
        }
    }
}
