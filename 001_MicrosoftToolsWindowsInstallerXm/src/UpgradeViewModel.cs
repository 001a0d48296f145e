/*
 * Backs the panel shown when an older related bundle is detected, offering one command that plans
 * a normal install over it. The command can run only while the model state is DetectedOlder, and
 * UpgradeEnabled reports that same check. The title appends the related bundle's version, and the
 * update view model passed in is kept for binding.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System.Windows.Input;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    public class UpgradeViewModel : PanelViewModel
    {
        ICommand upgradeCommand;


        public UpgradeViewModel(RootViewModel root, UpdatesViewModel updates) : base(root)
        {
            isCancelPromptRequired = true;
            UpdatesViewModel = updates;
        }


        public UpdatesViewModel UpdatesViewModel { get; private set; }


        public ICommand UpgradeCommand
        {
            get
            {
                // Created lazily, then the same instance is reused.
                if (upgradeCommand == null)
                {
                    upgradeCommand = new RelayCommand(
                        param =>
                        {
                            model.Plan(LaunchAction.Install);
                        },
                        param => { return model.State == InstallationState.DetectedOlder; }
                    );
                }

                return upgradeCommand;
            }
        }


        public bool UpgradeEnabled
        {
            get { return UpgradeCommand.CanExecute(this); }
        }


        public override string Title
        {
            // A null RelatedBundleVersion leaves the caption with no version after the text.
            get { return "Обнаружена старая версия ПО " + model.RelatedBundleVersion?.ToString(); }
        }
    }
}
