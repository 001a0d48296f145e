/*
 * Tracks install progress for the progress panel: it relays the model's Progress changes to
 * bindings, mirrors the percentage onto the root's taskbar progress, and captions the panel by the
 * planned launch action. Reading Progress updates the taskbar, so the value only reaches it when a
 * binding reads it after a change notification.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System.ComponentModel;
using System.Windows.Input;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    public enum ErrorCode
    {
        UserCancelled = 1223
    }


    public class ProgressViewModel : PanelViewModel
    {
        /// <summary>
        /// The cancel prompt flag is turned on here so it is set from construction onward.
        /// </summary>
        public ProgressViewModel(RootViewModel root) : base(root)
        {
            isCancelPromptRequired = true;
        }


        protected override void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Progress changes are forwarded, and raising it makes bindings call the getter
            // below, which also pushes the value to the taskbar.
            if ("Progress" == e.PropertyName)
            {
                OnPropertyChanged("Progress");
            }
        }


        public int Progress
        {
            get
            {
                // Converts the percentage to a fraction, so 45 becomes 0.45.
                root.TaskbarProgress = model.Progress / 100.0;
                return model.Progress;
            }
            set { }
        }


        /// <summary>
        /// Asks the model to cancel and reports false whatever the model does.
        /// </summary>
        public override bool Cancel()
        {
            model.Cancel();
            return false;
        }


        public ICommand CancelCommand
        {
            // Reuses the root's close command rather than building its own cancel command.
            get { return root.CloseCommand; }
        }


        public override string Title
        {
            get
            {
                switch (model.PlannedAction)
                {
                    case LaunchAction.Install:
                        return "Установка программы:";
                    case LaunchAction.Layout:
                        return "Загрузка компонентов:";
                    case LaunchAction.Repair:
                        return "Восстановление программы:";
                    case LaunchAction.Uninstall:
                        return "Удаление программы:";
                    case LaunchAction.UpdateReplace:
                        return "Загрузка обновлений:";
                    case LaunchAction.UpdateReplaceEmbedded:
                        return "Установка актуальной версии:";
                    // Other planned actions get an empty caption.
                    default:
                        return "";
                }
            }
        }
    }
}
