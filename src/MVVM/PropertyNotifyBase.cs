/*
 * Base for view models that raise INotifyPropertyChanged. A subclass calls OnPropertyChanged with
 * a property name, which is wrapped in event args and raised to any subscribers.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace ConfigurationManager.MVVM
{
    abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        protected PropertyNotifyBase()
        {

        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no handler attached the call does nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Virtual so a subclass can intercept or extend notifications for its own properties.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            var _ = TypeDescriptor.GetProperties(this)[propertyName];
        }
    }

}
