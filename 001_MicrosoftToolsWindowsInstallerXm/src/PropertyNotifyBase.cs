/*
 * Base class for view models that raises PropertyChanged by name. Derived classes call
 * OnPropertyChanged after changing a value, and bound views refresh from it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    /// <summary>
    /// Base class of viewmodels
    /// </summary>
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(this)[propertyName];
        }

        /// <summary>
        /// Вызывается всегда, когда значение свойства меняется
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave it null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}
