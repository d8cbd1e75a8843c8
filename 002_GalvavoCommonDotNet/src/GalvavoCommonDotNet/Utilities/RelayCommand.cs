using System;
using System.Windows.Input;

namespace GalvavoCommonDotNet.Utilities
{
	/// <summary>
	/// Command that calls the given delegates with the command parameter.
	/// </summary>
	public class RelayCommand<T> : ICommand
	{
		private readonly Action<T> _execute;
		private readonly Predicate<T> _canExecute;

		public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		/// <summary>
		/// Raised when WPF re-queries commands, so bound buttons re-check a changed parameter.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute((T)parameter);
		}

		public void Execute(object parameter)
		{
			_execute((T)parameter);
		}
	}

	public class RelayCommand : RelayCommand<object>
	{
		public RelayCommand(Action<object> execute, Predicate<object> canExecute = null) : base(execute, canExecute)
		{
		}
	}
}
