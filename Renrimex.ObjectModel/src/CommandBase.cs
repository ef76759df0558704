using System;
using System.Windows.Input;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
	/// <summary>
	/// A named command that tells its listeners when whether it can execute may have changed.
	/// </summary>
	public abstract class CommandBase : ICommand
	{
		protected CommandBase([NotNull] string name)
		{
			Name = name;
		}

		/// <summary>
		/// The name of the property that exposes the command
		/// </summary>
		[NotNull]
		public string Name { get; private set; }

		/// <summary>
		/// Raised only by OnCanExecuteChanged; listeners respond by querying CanExecute again.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		public abstract void Execute(object parameter);

		public abstract bool CanExecute(object parameter);

		/// <summary>
		/// The answer to <see cref="CanExecute(object)"/>, given whether the command's condition holds
		/// </summary>
		protected bool CanExecute(bool canExecute)
		{
			return canExecute;
		}

		/// <summary>
		/// Raise <see cref="CanExecuteChanged"/>
		/// </summary>
		public void OnCanExecuteChanged()
		{
			// Copied to a local so that a handler removed after the null check cannot leave a null
			// delegate to invoke.
			var handler = CanExecuteChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
