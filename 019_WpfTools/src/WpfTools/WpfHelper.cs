using System.Windows;
using System.Windows.Media;

namespace WpfTools
{
	/// <summary>
	/// WpfHelper provides some methods for the wpf-framework.
	/// </summary>
	public static class WpfHelper
	{
		#region Methods

		#region Public methods

		/// <summary>
		/// Finds a specific child of a WPF control
		/// </summary>
		/// <typeparam name="T">Type of control your looking for.</typeparam>
		/// <param name="depObj">Parent of the wanted control.</param>
		/// <returns>Wanted element.</returns>
		public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
		{
			DependencyObject returnObject = null;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
				returnObject = child;
				if (child != null && child is DependencyObject)
				{
					if (child.GetType() != typeof(T))
					{
						returnObject = FindVisualChild<T>(child);
						if (returnObject != null && returnObject.GetType() == typeof(T))
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
			}

			return returnObject as T;
		}

		#endregion Public methods

		#endregion Methods
	}
}
