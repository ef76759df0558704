// Stand-in for Prism 4's Microsoft.Practices.Prism.Commands (not served by any registry here): the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>A command that runs every command registered with it, and can run while all of them can.</summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public virtual void RegisterCommand(ICommand command)
        {
            _commands.Add(command);
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnRegisteredCommandCanExecuteChanged(this, EventArgs.Empty);
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            if (_commands.Remove(command))
            {
                command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
                OnRegisteredCommandCanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            return _commands.Count > 0 && _commands.All(command => command.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in _commands.ToList())
            {
                command.Execute(parameter);
            }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
