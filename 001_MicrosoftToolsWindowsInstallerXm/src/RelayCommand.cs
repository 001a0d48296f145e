/*
 * Wraps a pair of delegates as an ICommand. Execute passes the parameter to the action, and
 * CanExecute passes it to the optional predicate.
 */
using System;
using System.Windows.Input;
using System.Diagnostics;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        /// <summary>
        /// When null, the command is always executable.
        /// </summary>
        readonly Predicate<object> canExecute;

        /// <summary>
        /// Создает новый экземпляр ретранслирующей команды
        /// </summary>
        /// <param name="execute">Прямое выполнение</param>
        public RelayCommand(Action<object> execute) : this(execute, null) { }

        /// <summary>
        /// Создает новый экземпляр ретранслирующей команды
        /// </summary>
        /// <param name="execute">Прямое выполнение</param>
        /// <param name="canExecute">Определитель возможности выполнить прямую команду</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        /// The command raises no change event of its own. Handlers are hooked onto
        /// CommandManager.RequerySuggested, so WPF re-evaluates CanExecute whenever it suggests a
        /// requery, such as after input or focus changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        #endregion
    }
}
