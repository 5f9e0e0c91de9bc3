using System.ComponentModel;

namespace SyvoRix.VELSAZA.CodeMap
{
	/// <summary>
	/// Used by all classes that notifies updated properties
	/// </summary>
	public abstract class Notifier : INotifyPropertyChanged
	{
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null, so it is checked first; the args carry only
			// the property name.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
