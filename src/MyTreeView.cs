/*
 * A TreeView carrying four bool view-state flags that bindings observe through
 * INotifyPropertyChanged rather than as dependency properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using SyvoRix.VELSAZA.Common;


namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary>
    /// Each setter raises PropertyChanged on every assignment, even when the value does not change,
    /// so assigning true twice notifies twice.
    /// </summary>
    public class MyTreeView : TreeView, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no binding has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members

        private bool _useAnimations;
        public bool UseAnimations
        {
            get{return _useAnimations;}
            set
            {
                _useAnimations = value;
                // Property names are passed as strings, so each must match its property name
                // exactly for bindings to refresh.
                OnPropertyChanged("UseAnimations");
            }
        }

        private bool _isFiltering;
        public bool IsFiltering
        {
            get { return _isFiltering; }
            set
            {
                _isFiltering = value;
                OnPropertyChanged("IsFiltering");
            }
        }

        private bool _isNewFeaturesVisible;
        public bool IsNewFeaturesVisible
        {
            get { return _isNewFeaturesVisible; }
            set
            {
                _isNewFeaturesVisible = value;
                OnPropertyChanged("IsNewFeaturesVisible");
            }
        }

        private bool _isPopupVisible;
        public bool IsPopupVisible
        {
            get { return _isPopupVisible; }
            set
            {
                _isPopupVisible = value;
                OnPropertyChanged("IsPopupVisible");
            }
        }
    }
}
