/*
 * Binds a typed action and optional typed check to a named command, casting each untyped parameter
 * to T before calling either.
 */
using System;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
	internal sealed class Command<T> : CommandBase
	{
		[NotNull] private readonly Action<T> _execute;
		[CanBeNull] private readonly Func<T, bool> _canExecute;

		public Command([NotNull] string name, [NotNull] Action<T> execute, [CanBeNull] Func<T, bool> canExecute)
			: base(name)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public override void Execute(object parameter)
		{
			if (_execute != null)
				_execute((T)parameter);
		}

		public override bool CanExecute(object parameter)
		{
			// With no check, true is passed on to the base overload.
			return CanExecute(_canExecute == null || _canExecute((T)parameter));
		}
	}
}
