/*
 * ICommand whose Execute and CanExecute forward to delegates given at construction; callers raise
 * CanExecuteChanged through NotifyCanExecuteChanged when availability changes.
 */
using System;
using System.Windows.Input;

namespace DradeTra.Model.Core
{
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;
		private readonly Func<object, bool> canExecute;
		public event EventHandler CanExecuteChanged;

		public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			// With no canExecute delegate, the command is always executable.
			return canExecute == null || canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}

		public void NotifyCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
