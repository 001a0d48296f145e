/*
 * Exposes update checking to the UI: it listens to the update model's state and turns that state
 * into a caption, a visibility flag and a command. The command plans an embedded update-replace
 * and can run only while the state is Available. Visible and UpdateEnabled both read the command's
 * CanExecute, so they are true in exactly that state. When State changes, Title and Visible are
 * re-announced.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System.ComponentModel;
using System.Windows.Input;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    public enum UpdateState
    {
        Unknown = 0,
        Initializing = 1,
        Checking = 2,
        Current = 3,
        Available = 4,
        Failed = 5
    }

    public class UpdatesViewModel : PropertyNotifyBase
    {
        private Model model;
        ICommand updateCommand;


        public UpdatesViewModel(RootViewModel root)
        {
            model = root.Model;
            // The subscription stays in place for the whole life of this object, so state changes
            // are always relayed.
            model.UpdateModel.PropertyChanged += UpdateModelPropertyChanged;
        }


        public ICommand UpdateCommand
        {
            get
            {
                // The command is built on first read and the same instance is returned from then
                // on.
                if (updateCommand == null)
                {
                    updateCommand = new RelayCommand(
                        param =>
                        {
                            model.Plan(LaunchAction.UpdateReplaceEmbedded);
                        },
                        param => { return model.UpdateModel.State == UpdateState.Available; }
                    );
                }

                return updateCommand;
            }
        }


        public bool UpdateEnabled
        {
            get { return UpdateCommand.CanExecute(this); }
        }


        private void UpdateModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Title and Visible are raised; bindings on UpdateEnabled are not told that the
            // state changed.
            if(e.PropertyName == "State")
            {
                OnPropertyChanged("Title");
                OnPropertyChanged("Visible");
            }
        }


        public bool Visible
        {
            get { return UpdateCommand.CanExecute(null); }
        }


        public string Title
        {
            get
            {
                switch (model.UpdateModel.State)
                {
                    case UpdateState.Initializing:
                        return "Инициализация";

                    case UpdateState.Checking:
                        return "Проверка обновлений";

                    case UpdateState.Current:
                        return "Актуальная версия";

                    case UpdateState.Available:
                        // If ServerVersion is null, the null-conditional gives null and the
                        // caption ends with nothing after the text.
                        return "Доступна новая версия " + model.UpdateModel.ServerVersion?.ToString();

                    case UpdateState.Failed:
                        return "Обновление не доступно";

                    // Unknown state falls through here to an empty caption.
                    default:
                        return "";
                }
            }
        }

    }
}
