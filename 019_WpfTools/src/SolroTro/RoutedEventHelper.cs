using System.Windows;

namespace SolroTro
{
	/// <summary>
	/// RoutedEventHelper adds and removes handler for UIElements and ContentElements so you don't have
	/// to distinguish them.
	/// </summary>
	public static class RoutedEventHelper
	{
		internal static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
		{
			if (target is UIElement)
				(target as UIElement).RaiseEvent(args);
			else if (target is ContentElement)
				(target as ContentElement).RaiseEvent(args);
		}

		/// <summary>
		/// Adds execute handler to specified element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="routedEvent">The executed routed event.</param>
		/// <param name="handler">The handler to add.</param>
		public static void AddHandler(DependencyObject element, RoutedEvent routedEvent, System.Delegate handler)
		{
			if (element is UIElement)
				(element as UIElement).AddHandler(routedEvent, handler);
			else if (element is ContentElement)
				(element as ContentElement).AddHandler(routedEvent, handler);
		}

		/// <summary>
		/// Removes execute handler from specified element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="routedEvent">The executed routed event.</param>
		/// <param name="handler">The handler to remove.</param>
		public static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, System.Delegate handler)
		{
			if (element is UIElement)
				(element as UIElement).RemoveHandler(routedEvent, handler);
			else if (element is ContentElement)
				(element as ContentElement).RemoveHandler(routedEvent, handler);
		}
	}
}
