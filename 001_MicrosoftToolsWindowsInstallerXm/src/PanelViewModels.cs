/*
 * Panel view-models for each screen of the installer window, all built on PanelViewModel, which
 * keeps the RootViewModel and its Model and routes the Model's PropertyChanged to
 * ModelPropertyChanged overrides. Panel commands call Model.Plan with a LaunchAction or run the
 * root's CloseCommand. The Model's Burn event handlers then move State forward, and panels read
 * State, PlannedAction, Canceled and ErrorMessage to choose their titles and messages. The
 * installation panel also checks the chosen folder through IDataErrorInfo. It shows the space the
 * package needs, read from the bundle data file, and the free space on the target drive.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Security;
using System.Windows.Controls;
using System.Reflection;
using System.Xml;
using System.Diagnostics;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    #region Succesful AplliedViewModel
    /// <summary>
    /// Panel shown after a successful apply; its title depends on the action that was planned, not
    /// on the bundle's current state.
    /// </summary>
    public class AppliedViewModel : PanelViewModel
    {
        private ICommand launchCommand;

        public AppliedViewModel(RootViewModel root) : base(root) { }

        protected override void ModelPropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PlannedAction changes without its own notification, so LaunchEnabled is re-announced
            // whenever the Model's State changes, which happens when the apply ends.
            if ("State" == e.PropertyName)
            {
                OnPropertyChanged("LaunchEnabled");
            }
        }

        public ICommand LaunchCommand
        {
            get
            {
                if (launchCommand == null)
                {
                    // Sets the flag before closing: BA.Run calls Model.LaunchIfRequested only
                    // after the dispatcher stops, so the program starts once the window has
                    // closed.
                    launchCommand = new RelayCommand(param =>
                    {
                        this.root.Model.LaunchAfterInstall = true;
                        this.root.CloseCommand.Execute(null);
                    });
                }
                return launchCommand;
            }
        }

        public bool LaunchEnabled
        {
            get
            {
                // Only installs (plain or embedded update) offer to start the program; after a
                // repair, an uninstall or a layout the launch button stays disabled.
                return this.root.Model.PlannedAction == LaunchAction.Install || this.root.Model.PlannedAction == LaunchAction.UpdateReplaceEmbedded;
            }
        }

        public override string Title
        {
            get
            {
                // Install and UpdateReplaceEmbedded share one install-success text. Layout and
                // UpdateReplace share the download-complete wording. Any other action gets a
                // generic success title.
                switch (this.model.PlannedAction)
                {
                    case LaunchAction.Install:
                    case LaunchAction.UpdateReplaceEmbedded:
                        return "Установка программы успешно завершена";
                    case LaunchAction.Layout:
                        return "Загрузка компонентов завершена";
                    case LaunchAction.Repair:
                        return "Восстановление программы успешно завершено";
                    case LaunchAction.Uninstall:
                        return "Удаление программы успешно завершено";
                    case LaunchAction.UpdateReplace:
                        return "Загрузка обновлений завершена";
                    default:
                        return "Успешно завершено";
                }
            }
        }
    }
    #endregion

    #region Cancelling ViewModel
    /// <summary>
    /// Panel for the period after Model.Cancel has set Canceled, before the apply reports its end
    /// at the next progress callback.
    /// </summary>
    public class CancellingViewModel : PanelViewModel
    {
        public CancellingViewModel(RootViewModel root) : base(root) { }

        /// <summary>
        /// Returns false where the base returns true, so this panel refuses a close request while
        /// cancellation is already under way.
        /// </summary>
        public override bool Cancel()
        {
            return false;
        }
    }
    #endregion

    #region CancelPromptViewModel
    /// <summary>
    /// Confirmation panel for closing or cancelling. Yes closes through the root, and No lets the
    /// root return to the state that was active before the prompt.
    /// </summary>
    public class CancelPromptViewModel : PanelViewModel
    {
        private ICommand yesCommand;
        private ICommand noCommand;

        public CancelPromptViewModel(RootViewModel root) : base(root) { }

        public ICommand YesCommand
        {
            get
            {
                if (yesCommand == null)
                {
                    // Reuses the root's CloseCommand, so confirming follows the same path as
                    // closing the window.
                    yesCommand = new RelayCommand(param => this.root.CloseCommand.Execute(null));
                }
                return yesCommand;
            }
        }

        public ICommand NoCommand
        {
            get
            {
                if (noCommand == null)
                {
                    noCommand = new RelayCommand(param => this.root.ReturnFromCancelPromptState());
                }
                return noCommand;
            }
        }

        public override string Title
        {
            get
            {
                // Only during Applying does the question name the running operation. In any other
                // state the prompt asks whether to leave the installer.
                if (this.model.State == InstallationState.Applying)
                {
                    switch (this.model.PlannedAction)
                    {
                        case LaunchAction.Install:
                            return "Отменить установку?";
                        case LaunchAction.UpdateReplaceEmbedded:
                            return "Отменить установку?";
                        case LaunchAction.Layout:
                            return "Отменить загрузку?";
                        case LaunchAction.Repair:
                            return "Отменить восстановление?";
                        case LaunchAction.Uninstall:
                            return "Отменить удаление?";
                        case LaunchAction.UpdateReplace:
                            return "Отменить загрузку?";
                        default:
                            return "Отменить операцию?";
                    }
                }
                return "Вы действительно хотите выйти?";
            }
        }
    }
    #endregion

    #region DetectHandRemoveViewModel
    /// <summary>
    /// Shown when Model's DetectRelatedBundle finds a major upgrade from a version below
    /// HandRemoveBelow, and detection ends in DetectHandRemove.
    /// </summary>
    public class DetectHandRemoveViewModel : PanelViewModel
    {
        public DetectHandRemoveViewModel(RootViewModel root) : base(root) { }

        public override string Title
        {
            get
            {
                // The version quoted in this text repeats Model.HandRemoveBelow (2.0.4). If that
                // constant changes, this text must change with it.
                return "Обнаружена версия ПО ниже 2.0.4.\nПО необходимо удалить используя Панель управления!";
            }
        }
    }
    #endregion

    #region DowngradeViewModel
    /// <summary>
    /// Shown when DetectRelatedBundle reports a Downgrade, that is, the machine already has a newer
    /// bundle (State DetectedNewer).
    /// </summary>
    public class DowngradeViewModel : PanelViewModel
    {
        public DowngradeViewModel(RootViewModel root) : base(root) { }

        public override string Title
        {
            get
            {
                return "Обнаружена более новая версия ПО!";
            }
        }
    }
    #endregion

    #region Failed ViewModel
    /// <summary>
    /// Panel for State Failed. The title tells a user cancel apart from an error, and the message
    /// shows the engine's last error text.
    /// </summary>
    public class FailedViewModel : PanelViewModel
    {
        private ICommand openLogCommand;

        public FailedViewModel(RootViewModel root) : base(root) { }

        protected override void ModelPropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Message only relays Model.ErrorMessage, so it is re-announced when that changes.
            // Model leaves ErrorMessage untouched for user-cancel errors.
            if ("ErrorMessage" == e.PropertyName)
            {
                OnPropertyChanged("Message");
            }
        }

        public ICommand OpenLogCommand
        {
            get
            {
                if (openLogCommand == null)
                {
                    // Opens the log with the shell's handler for the file type. Those two start
                    // failures are ignored and the panel stays open; any other exception
                    // propagates.
                    openLogCommand = new RelayCommand(param =>
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(LogPath);
                        }
                        catch (System.InvalidOperationException)
                        {
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                        }
                    });
                }
                return openLogCommand;
            }
        }

        public bool OpenLogEnabled
        {
            get
            {
                // Mirrors the command's CanExecute. The command is built without a predicate, so
                // the result depends on RelayCommand's default.
                return this.OpenLogCommand.CanExecute(this);
            }
        }

        public string LogPath
        {
            get
            {
                // The bundle data only names the engine variable that holds the log path. The path
                // itself is returned only when the engine defines that variable, and null
                // otherwise.
                string path = root.Model.GetApplicationData("WixBundleProperties", "LogPathVariable");

                if (this.root.Model.Engine.StringVariables.Contains(path))
                {
                    return this.root.Model.Engine.StringVariables[path];
                }

                return null;
            }
        }

        public string Message
        {
            get
            {
                return this.model.ErrorMessage;
            }
        }

        public override string Title
        {
            get
            {
                // Canceled is true after Model.Cancel, or when Model.Fail saw a status whose low
                // 16 bits equal UserCancelled. In either case the cancel wording wins over the
                // error wording for the same planned action.
                if (this.model.Canceled)
                {
                    switch (this.model.PlannedAction)
                    {
                        case LaunchAction.Install:
                            return "Установка отменена пользователем";
                        case LaunchAction.Repair:
                            return "Восстановление отменено пользователем";
                        case LaunchAction.Uninstall:
                            return "Удаление отменено пользователем";
                        case LaunchAction.UpdateReplace:
                        case LaunchAction.UpdateReplaceEmbedded:
                            return "Обновление отменено пользователем";
                        default:
                            return "Отменено пользователем";
                    }
                }

                switch (this.model.PlannedAction)
                {
                    case LaunchAction.Install:
                    case LaunchAction.UpdateReplaceEmbedded:
                        return "Ошибка установки программы";
                    case LaunchAction.Repair:
                        return "Ошибка восстановления программы";
                    case LaunchAction.Uninstall:
                        return "Ошибка удаления программы";
                    case LaunchAction.UpdateReplace:
                        return "Ошибка загрузки обновлений";
                    default:
                        return "Ошибка";
                }
            }
        }
    }
    #endregion

    #region Installation ViewModel
    /// <summary>
    /// Модель ViewModel устанановки
    /// </summary> 
    public class InstallationViewModel : PanelViewModel, System.ComponentModel.IDataErrorInfo
    {
        private ICommand installCommand;
        private string installDirectory;
        private bool isInstallDirectoryValid;

        /// <summary>
        /// Install screen. Closing it asks for confirmation first, and it keeps the shared updates
        /// view-model for binding.
        /// </summary>
        public InstallationViewModel(RootViewModel root, UpdatesViewModel updates)
            : base(root)
        {
            isCancelPromptRequired = true;
            UpdatesViewModel = updates;
        }

        public UpdatesViewModel UpdatesViewModel { get; private set; }

        public ICommand InstallCommand
        {
            get
            {
                if (installCommand == null)
                {
                    installCommand = new RelayCommand(
                        param =>
                        {
                            // The folder is written to the engine's install-folder variable before
                            // Plan, so the plan and apply use the path the user validated.
                            model.InstallDirectory = InstallDirectory;
                            model.Plan(LaunchAction.Install);
                        },
                        param => this.IsInstallDirectoryValid
                        );
                }
                return installCommand;
            }
        }

        public string InstallDirectory
        {
            get
            {
                return installDirectory;
            }
            set
            {
                // CapacityInfo depends on the folder's drive, so it is announced together with the
                // folder on every real change.
                if (installDirectory != value)
                {
                    installDirectory = value;
                    base.OnPropertyChanged("InstallDirectory");
                    base.OnPropertyChanged("CapacityInfo");
                }
            }
        }

        #region PropertyValidation
        /// <summary>
        /// Validates the typed folder and, as a side effect, sets the flag read by InstallCommand.
        /// The flag is cleared first, so every early return leaves installation disabled. Example:
        /// "C:" is rooted and its drive is fixed, gains a trailing separator to become "C:\", and
        /// is then rejected as a root path.
        /// </summary>
        private string ValidateInstallDirectory()
        {
            string installDirectory = this.InstallDirectory;
            isInstallDirectoryValid = false;

            if (string.IsNullOrWhiteSpace(installDirectory))
                return "Путь не может быть пустым";

            // ArgumentException is thrown on empty string as well, although this is checked above
            try
            {
                // Constructing DirectoryInfo is used only to surface invalid-character, length and
                // security errors as messages; the object is discarded.
                new DirectoryInfo(installDirectory);
            }
            catch (ArgumentNullException e)
            {
                return e.Message;
            }
            catch (SecurityException)
            {
                return "Безопасность";
            }
            catch (ArgumentException)
            {
                return "Путь содержит недопустимые символы";
            }
            catch (NotSupportedException)
            {
                return "Путь содержит недопустимые символы";
            }
            catch (PathTooLongException)
            {
                return "Путь слишком длинный";
            }

            if (!Path.IsPathRooted(installDirectory))
                return "Недопустимый путь";

            var root = Path.GetPathRoot(installDirectory);
            DriveInfo dInfo;
            try
            {
                dInfo = new DriveInfo(root);
            }
            catch (ArgumentException)
            {
                return "Недоступный диск";
            }
            // A drive that is not ready (no media, disconnected) is rejected before its DriveType
            // is checked.
            if (!dInfo.IsReady)
                return "Недоступный диск";

            if (dInfo.DriveType != DriveType.Fixed)
                return "Путь не может указывать на переносной диск";

            // check that the drive name is provided completely (with \ at the end), e.g. "C:\" instead of just "C:"
            if (Regex.Match(installDirectory, @"^([A-Za-z]:)$").Success)
            {
                installDirectory = installDirectory + Path.DirectorySeparatorChar;
            }

            // Only drive-letter paths pass this check. Rooted paths without a letter, such as UNC
            // shares, are rejected here.
            if (!Regex.Match(installDirectory, @"^([A-Za-z]:\\)").Success) // this means, that drive name is missed completely
                return "Недопустимый путь";

            try
            {
                // For "C:\" GetParent returns null, so installing straight into a drive root is
                // refused. An exception from GetParent is ignored, and the path then counts as
                // valid.
                if (Directory.GetParent(installDirectory) == null)
                    return "Путь не может быть корневым";
            }
            catch { }

            isInstallDirectoryValid = true;

            return null;
        }

        /// <summary>
        /// Holds the result of the last ValidateInstallDirectory run. That run happens only when a
        /// binding reads the indexer for InstallDirectory, so the value can lag behind the text.
        /// </summary>
        public bool IsInstallDirectoryValid { get { return isInstallDirectoryValid; } }

        public string CapacityInfo
        {
            get
            {
                var s = this.InstallDirectory;

                return SetCapacityInfo(s);
            }
        }

        /// <summary>
        /// Builds the size line: an empty string when the package size is unknown (0). The
        /// free-space part is added only when the drive reported more than 0 bytes. Example: 300
        /// MiB needed and 20 GiB free gives "Требуется: 300 MB; Доступно: 20 GB;".
        /// </summary>
        private string SetCapacityInfo(string dir)
        {
            string capacityInfo;
            double pac = GetPackSize(); // Требуемое место для устанвловленного пакета
            double fms = 0; // Свободное место на целевом жестком диске

            if (!string.IsNullOrWhiteSpace(dir))
                fms = GetFreeSpace(dir);

            if (pac > 0)
            {
                capacityInfo = "Требуется: " + ConvertSpaceString(pac) + "; ";
                if (fms > 0)
                    capacityInfo += "Доступно: " + ConvertSpaceString(fms) + ";";
                return capacityInfo;
            }
            else
            {
                return "";
            }
        }

        private static double GetFreeSpace(string dir)
        {
            // 0 means unknown. An empty or rootless path and any DriveInfo failure all leave it at
            // 0, and SetCapacityInfo then omits the free-space part.
            double result = 0; // нельзя null, т.к. double? требует нормы

            try
            {
                DriveInfo dInfo = new DriveInfo(Path.GetPathRoot(dir));
                result = dInfo.AvailableFreeSpace;
            }
            #region Exceptions
            catch
            {
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Scans BootstrapperApplicationData.xml beside the assembly for the first
        /// WixPackageProperties element of the named package and returns InstalledSize plus
        /// PackageSize in bytes. It returns 0 when the folder is unknown, the file cannot be read
        /// or no element matches.
        /// </summary>
        private static double GetPackSize()
        {
            string dir = Assembly.GetExecutingAssembly().Location; // путь к исполняемому файлу
            dir = Path.GetDirectoryName(dir); // путь к исполняемому файлу без имени этого файла

            // если не удалось определить путь к папке, в которой запущено приложение, не производим действия
            if (dir == null)
                return 0;

            string dataFile = Path.Combine(dir, "BootstrapperApplicationData.xml");

            double result = 0;

            XmlTextReader reader = new XmlTextReader(dataFile);
            // With no resolver, the reader loads no external DTDs or entities while scanning the
            // file.
            reader.XmlResolver = null;
            bool exit = false;

            while (!reader.EOF && !exit)
                try
                {
                    if (!reader.Read())
                        break;

                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    // обращаемся только к строкам с названиями пакетов
                    if (reader.Name == "WixPackageProperties" && reader.GetAttribute("Package") == "RETOM-HF64.msi")
                    {
                        // если package id пакета совпадает, вернем его вес
                        if (double.TryParse(reader.GetAttribute("InstalledSize"), out result))
                            exit = true;

                        double tmp;

                        // прибавляем к весу установленного пакета вес установщика
                        if (double.TryParse(reader.GetAttribute("PackageSize"), out tmp))
                            exit = true;

                        result += tmp;
                    }
                }
                catch
                {
                    // Any read error, including a missing file, ends the scan with the sum
                    // gathered so far.
                    exit = true;
                }

            return result;
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or reaches TB, then rounds: no decimals
        /// above 100, one decimal above 10, otherwise two. Example: 1536 gives "1.5 KB", and
        /// 262144000 gives "250 MB". ToString uses the current culture's decimal separator.
        /// </summary>
        private static string ConvertSpaceString(double space)
        {
            string dimension = "B";

            if (space >= 1024)
            {
                space = space / 1024;
                dimension = "KB";
                if (space >= 1024)
                {
                    space = space / 1024;
                    dimension = "MB";
                    if (space >= 1024)
                    {
                        space = space / 1024;
                        dimension = "GB";
                        if (space >= 1024)
                        {
                            space = space / 1024;
                            dimension = "TB";
                        }
                    }
                }
            }

            int digits;

            if (space > 100)
                digits = 0;
            else if (space > 10)
                digits = 1;
            else
                digits = 2;

            return Math.Round(space, digits).ToString() + " " + dimension;
        }
        #endregion


        public string Error
        {
            // There is no object-level error; only the InstallDirectory property is validated,
            // through the indexer.
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                string result = null;

                // WPF's IDataErrorInfo binding calls this for each bound property. Only
                // InstallDirectory is checked; any other name reports no error.
                if (propertyName == "InstallDirectory")
                    result = ValidateInstallDirectory();

                return result;
            }
        }
    }
    #endregion

    #region Service ViewModel
    /// <summary>
    /// Модель ViewModel обслуживания
    /// </summary> 
    public class ServiceViewModel : PanelViewModel
    {
        private ICommand repairCommand;
        private ICommand uninstallCommand;

        /// <summary>
        /// Repair/uninstall screen, shown when the bundle is detected as present. Closing it asks
        /// for confirmation first.
        /// </summary>
        public ServiceViewModel(RootViewModel root)
            : base(root)
        {
            isCancelPromptRequired = true;
        }

        public ICommand RepairCommand
        {
            get
            {
                if (repairCommand == null)
                {
                    // Repair and uninstall plan at once with no further prompt. Model.PlanComplete
                    // then starts Apply, using the window handle that BA set.
                    repairCommand = new RelayCommand(param => model.Plan(LaunchAction.Repair));
                }
                return repairCommand;
            }
        }

        public ICommand UninstallCommand
        {
            get
            {
                if (uninstallCommand == null)
                {
                    uninstallCommand = new RelayCommand(param => model.Plan(LaunchAction.Uninstall));
                }
                return uninstallCommand;
            }
        }

        public override string Title
        {
            get
            {
                return "Восстановление/Удаление программы";
            }
        }
    }
    #endregion

    /// <summary>
    /// Базовая модель ViewModel для всех панелий управления.
    /// Этот класс объединен с родительским ViewModel
    /// и предоставляет возможность переключаться между страницами
    /// </summary>
    public abstract class PanelViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Shared by every panel: root gives access to the root's commands, and model is root.Model
        /// captured once at construction.
        /// </summary>
        protected RootViewModel root;
        protected Model model;
        /// <summary>
        /// Subclasses set this in their constructors. The root reads it through
        /// CancelPromptRequired before closing the panel.
        /// </summary>
        protected bool isCancelPromptRequired;
        private bool active;

        #region Constructor

        public PanelViewModel(RootViewModel root)
        {
            this.root = root;
            this.model = root.Model;

            // Subscribes at construction so that ModelPropertyChanged overrides see every Model
            // change. Model raises these events on whichever thread changed the value.
            this.model.PropertyChanged += this.ModelPropertyChanged;
        }
        #endregion

        /// <summary>
        /// Вызывается, когда значения свойств модели изменяются
        /// </summary>
        protected virtual void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public virtual bool Active
        {
            get
            {
                return this.active;
            }

            set
            {
                if (this.active != value)
                {
                    this.active = value;
                    OnPropertyChanged("Active");

                    // the state title will likely show on the progress screen -
                    // update progress title when this state becomes active
                    if (this.active)
                    {
                        // Title is re-announced each time a panel becomes active, because titles
                        // read PlannedAction, State and Canceled, which have no notifications of
                        // their own in this file.
                        OnPropertyChanged("Title");
                    }
                }
            }
        }

        public virtual string Title
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Вызывается из основного ViewModel перед закрытием любой открытой панели управления
        /// для проверки, что открытая панель разрешает закрытие
        /// </summary>
        public bool CancelPromptRequired()
        {
            return isCancelPromptRequired;
        }

        /// <summary>
        /// Returns true to allow closing. CancellingViewModel overrides it to refuse closing.
        /// </summary>
        public virtual bool Cancel()
        {
            return true;
        }
    }
}
