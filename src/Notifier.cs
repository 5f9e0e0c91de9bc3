using System;
using System.ComponentModel;
using System.Threading;

namespace SyvoRix.VELSAZA.CodeMap
{
	/// <summary>
	/// Used by all classes that notifies updated properties
	/// </summary>
	public abstract class Notifier : INotifyPropertyChanged
	{
		private PropertyChangedEventHandler fOnPropertyChanged;
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler _PropertyChanged = fOnPropertyChanged;
				PropertyChangedEventHandler _PropertyChanged2;
				do
				{
					_PropertyChanged2 = _PropertyChanged;
					_PropertyChanged = Interlocked.CompareExchange(ref fOnPropertyChanged, (PropertyChangedEventHandler)Delegate.Combine(_PropertyChanged2, value), _PropertyChanged);
				}
				while (_PropertyChanged != _PropertyChanged2);
			}
			remove
			{
				PropertyChangedEventHandler _PropertyChanged = fOnPropertyChanged;
				PropertyChangedEventHandler _PropertyChanged2;
				do
				{
					_PropertyChanged2 = _PropertyChanged;
					_PropertyChanged = Interlocked.CompareExchange(ref fOnPropertyChanged, (PropertyChangedEventHandler)Delegate.Remove(_PropertyChanged2, value), _PropertyChanged);
				}
				while (_PropertyChanged != _PropertyChanged2);
			}
		}

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			if (fOnPropertyChanged != null)
			{
				fOnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
