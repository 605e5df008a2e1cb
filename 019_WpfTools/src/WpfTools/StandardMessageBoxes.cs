using System.Reflection;
using System.IO;
using System.Windows;

namespace WpfTools
{
	/// <summary>
	/// Class, containing standard messagebox methods
	/// </summary>
	public static class StandardMessageBoxes
	{
		#region Public methods

		/// <summary>
		/// Displays a standard error message.
		/// </summary>
		/// <param name="msg">The message to display.</param>
		public static void DisplayStandardErrorMessage(string msg)
		{
			MessageBox.Show(msg, GetProductName(), MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		/// <summary>
		/// Displays a standard warning message.
		/// </summary>
		/// <param name="msg">The message to display.</param>
		public static void DisplayStandardWarningMessage(string msg)
		{
			MessageBox.Show(msg, GetProductName(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		/// <summary>
		/// Displays a standard information message.
		/// </summary>
		/// <param name="msg">The message to display.</param>
		public static void DisplayStandardInfoMessage(string msg)
		{
			MessageBox.Show(msg, GetProductName(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		/// <summary>
		/// Display a standard yes/no question.
		/// </summary>
		/// <param name="msg">The message to display.</param>
		/// <param name="defaultResult">Specifies the default result of the message box.</param>
		/// <returns>Result of the user interaction.</returns>
		public static MessageBoxResult DisplayStandardYesNoQuestion(string msg, MessageBoxResult defaultResult)
		{
			return MessageBox.Show(msg, GetProductName(), MessageBoxButton.YesNo, MessageBoxImage.Question, defaultResult);
		}

		public static string GetProductName()
		{
			return Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
		}
		#endregion Public methods
	}
}
