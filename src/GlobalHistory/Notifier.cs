/*
 * Base for bindable classes: derived setters call OnPropertyChanged with the property's name,
 * which raises PropertyChanged for this object only when a handler is attached and otherwise does
 * nothing.
 */
using System.ComponentModel;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{    
    #region Notifier
    public abstract class Notifier : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // INotifyPropertyChanged Members

        #region Helper: raise "PropertyChanged" event
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // Helper: raise "PropertyChanged" event
    }
    #endregion
}
