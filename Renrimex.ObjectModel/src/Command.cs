/*
 * Binds a parameterless action and optional parameterless check to a named command; both ignore
 * the command parameter.
 */
using System;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
	internal sealed class Command : CommandBase
	{
		[NotNull] private readonly Action _execute;
		[CanBeNull] private readonly Func<bool> _canExecute;

		public Command([NotNull] string name, [NotNull] Action execute, [CanBeNull] Func<bool> canExecute)
			: base(name)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public override void Execute(object parameter)
		{
			if (_execute != null)
				_execute();
		}

		public override bool CanExecute(object parameter)
		{
			// With no check, true is passed on to the base overload.
			return CanExecute(_canExecute == null || _canExecute());
		}
	}
}
