using System;
using System.Windows.Input;

namespace ChartWindows
{
	/// <summary>A command that hands its parameter, as T, to an action.</summary>
	public class DelegateCommand<T> : ICommand
	{
		private readonly Action<T> execute;

		public DelegateCommand(Action<T> execute) => this.execute = execute;

		public event EventHandler CanExecuteChanged { add { CommandManager.RequerySuggested += value; } remove { CommandManager.RequerySuggested -= value; } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => execute(parameter is T t ? t : default(T));
	}
}
