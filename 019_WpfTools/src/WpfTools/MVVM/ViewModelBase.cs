/*
 * Gives view models a PropertyChanged event, defaulting the property name to the calling member.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace WpfTools.MVVM
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnChanged([CallerMemberName] string propertyName = null)
		{
			// Reads the handler field atomically once before invoking.
			Interlocked.CompareExchange(ref this.PropertyChanged, PropertyChanged, null)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
