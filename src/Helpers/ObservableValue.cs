using System.ComponentModel;

namespace Helpers
{
	/// <summary>
	/// Holds one value and tells a bound view of each new one.
	/// </summary>
	public class ObservableValue<T> : INotifyPropertyChanged
	{
		private T m_Value;

		public event PropertyChangedEventHandler PropertyChanged;

		public T Value
		{
			get { return m_Value; }
			set
			{
				m_Value = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
			}
		}
	}
}
