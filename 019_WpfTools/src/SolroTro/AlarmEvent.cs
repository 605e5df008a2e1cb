using System.Windows;

namespace SolroTro
{
	/// <summary>
	/// This Class for  define and send the alarm event.
	/// </summary>
	public static class AlarmEvent
	{
		/// <summary>
		/// Define the <see cref="AlarmRoutedEvent" /> and register the object status
		/// with the <see cref="EventManager" />.
		/// </summary>
		public static readonly RoutedEvent AlarmRoutedEvent =
			EventManager.RegisterRoutedEvent("Alarm", RoutingStrategy.Bubble,
			  typeof(RoutedEventHandler), typeof(AlarmEvent));

		/// <summary>
		/// Send <see cref="AlarmRoutedEvent" /> to target.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <returns>Returns the raised event arguments, or null if there is no target.</returns>
		public static RoutedEventArgs RaiseAlarmEvent(DependencyObject target)
		{
			if (target != null)
			{
				RoutedEventArgs routedEvent = new RoutedEventArgs();
				routedEvent.RoutedEvent = AlarmEvent.AlarmRoutedEvent;
				if (target is UIElement)
				{
					(target as UIElement).RaiseEvent(routedEvent);
				}
				else if (target is ContentElement)
				{
					(target as ContentElement).RaiseEvent(routedEvent);
				}

				return routedEvent;
			}

			return null;
		}
	}
}
