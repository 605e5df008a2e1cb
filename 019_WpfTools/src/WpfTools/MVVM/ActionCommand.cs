using System;
using System.Windows.Input;

namespace WpfTools.MVVM
{
	public class ActionCommand : ICommand
	{
		/// <summary>
		/// The execute method, Delegate for a Void Method with ONE parameter
		/// </summary>
		private readonly Action<object> execute;

		/// <summary>
		/// The can execute, Delegate for a Bool-Return Method with ONE parameter
		/// </summary>
		private readonly Func<object, bool> canExecute;

		/// <summary>
		/// The can execute changed, The evenetHandler, for bubbling the 
		/// UI-Comandstate over an abstraction to the WPF-UI or just for Custom Stuff in Code behind the UI
		/// </summary>
		private EventHandler canExecuteChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionCommand" /> class.
		/// </summary>
		public ActionCommand()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionCommand" /> class.
		/// </summary>
		/// <param name="execute">The execute. a Delegate for a Void Method with ONE parameter</param>
		/// <param name="canExecute">The can execute. a Delegate for a Bool-Return Method with ONE parameter</param>
		/// <exception cref="System.ArgumentNullException">Execute</exception>
		public ActionCommand(Action<object> execute, Func<object, bool> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("Execute");
			}

			this.execute = execute;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Occurs when changes occur that affect whether the command should execute.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				System.Windows.Input.CommandManager.RequerySuggested += value;
				this.canExecuteChanged += value;
			}

			remove
			{
				System.Windows.Input.CommandManager.RequerySuggested -= value;
				this.canExecuteChanged -= value;
			}
		}

		/// <summary>
		/// Defines the method to be called when the command is invoked.
		/// </summary>
		/// <param name="parameter">The param.</param>
		public void Execute(object parameter)
		{
			this.execute(parameter);
		}

		/// <summary>
		/// Defines the method that determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">The param.</param>
		/// <returns>true or false</returns>
		public bool CanExecute(object parameter)
		{
			return this.canExecute == null || this.canExecute(parameter);
		}
		public void RaiseCanExecuteChanged(bool forceInvalidateAll = false)
		{
			if (forceInvalidateAll)
			{
				CommandManager.InvalidateRequerySuggested();
				return;
			}

			this.canExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
