/*
 * Gives view models cached, lazily built commands and keeps their enabled state in step with
 * property changes. CommandFor looks up a command by the path of its ICommand property and, only
 * on the first request, runs the caller's fluent options on a CommandBuilder. The implicit
 * conversion to CommandBase generates the command once and, if a CanExecute expression was given,
 * records that expression's property path in _raisesCanExecute. When ProcessPropertyChanged later
 * runs for that path, each recorded command gets OnCanExecuteChanged after the base processing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows.Input;
using Renrimex.Utilities;

namespace Renrimex.ObjectModel
{
  /// <summary>
  /// A base ViewModel that implements the INotifyPropertyChanged interface and supports DependsOn attributes.
  /// </summary>
  /// <typeparam name="TModel">The type of the model being bound.</typeparam>
  public class ViewModelBase<TModel> : DataModelBase<TModel> where TModel : ViewModelBase<TModel>
  {
    /// <summary>
    /// Keyed by the command property's path; later CommandFor calls for the same property return
    /// the cached command and never run their options.
    /// </summary>
    private readonly Dictionary<string, CommandBase> _commands = new Dictionary<string, CommandBase>();
    /// <summary>
    /// Filled only by RegisterCanExecuteProperty when a builder converts; one path may list several
    /// commands.
    /// </summary>
    private readonly Dictionary<string, List<CommandBase>> _raisesCanExecute = new Dictionary<string, List<CommandBase>>();

    protected override void ProcessPropertyChanged(string propertyPath)
    {
      // Raise CanExecuteChanged, if this dependency is registered
      base.ProcessPropertyChanged(propertyPath);
      List<CommandBase> commands;
      // Exact string match on the path, so only commands registered under this very path are
      // notified.
      if (!_raisesCanExecute.TryGetValue(propertyPath, out commands))
      {
        return;
      }
      foreach (var command in commands)
      {
        Logger?.Trace("{0}.OnCanExecuteChanged()", command.Name);
        command.OnCanExecuteChanged();
      }
    }

    /// <summary>
    /// The options' result becomes a CommandBase through CommandBuilder's implicit operator, which
    /// builds the command and registers its CanExecute path.
    /// </summary>
    protected CommandBase CommandFor(Expression<Func<TModel, ICommand>> commandProperty, Func<CommandBuilder, CommandBuilder> buildOptions)
    {
      string propertyName = commandProperty.ToPropertyPath();
      // Have a cached copy?
      CommandBase existing;
      if (!_commands.TryGetValue(propertyName, out existing))
      {
        // No cached copy, build and cache one
        _commands[propertyName] = existing = buildOptions(new CommandBuilder((TModel)this, commandProperty.ToPropertyPath()));
      }
      return existing;
    }

    /// <summary>
    /// Shares _commands with the non-generic overload, so whichever overload runs first for a
    /// property fixes its command.
    /// </summary>
    protected CommandBase CommandFor<T>(Expression<Func<TModel, ICommand>> commandProperty,
        Func<CommandBuilder<T>, CommandBuilder> buildOptions)
    {
      string propertyName = commandProperty.ToPropertyPath();
      // Have a cached copy?
      CommandBase existing;
      if (!_commands.TryGetValue(propertyName, out existing))
      {
        // No cached copy, build and cache one
        _commands[propertyName] = existing = buildOptions(new CommandBuilder<T>((TModel)this, commandProperty.ToPropertyPath()));
      }
      return existing;
    }

    private void RegisterCanExecuteProperty(string propertyPath, CommandBase command)
    {
      List<CommandBase> commands;
      if (!_raisesCanExecute.TryGetValue(propertyPath, out commands))
      {
        _raisesCanExecute[propertyPath] = commands = new List<CommandBase>();
      }
      commands.Add(command);
    }

    /// <summary>
    /// Every setter is ignored once Command exists, so options applied after conversion have no
    /// effect.
    /// </summary>
    protected class CommandBuilder
    {
      private readonly TModel _model;
      protected Expression<Func<bool>> CanExecuteProperty { get; private set; }
      protected CommandBase Command { get; private set; }
      private Action _action;
      protected string Name { get; private set; }

      public CommandBuilder(TModel model, string name)
      {
        _model = model;
        Name = name;
      }

      public CommandBuilder WithAction(Action action)
      {
        if (Command == null)
        {
          _action = action;
        }
        return this;
      }

      public CommandBuilder CanExecute(Expression<Func<bool>> isEnabledProperty)
      {
        if (Command == null)
        {
          CanExecuteProperty = isEnabledProperty;
        }
        return this;
      }

      public static implicit operator CommandBase(CommandBuilder builder)
      {
        return builder.ToCommand();
      }

      /// <summary>
      /// Without an action the command is a no-op that can never execute, even if CanExecute was
      /// set; with no CanExecute it is always enabled.
      /// </summary>
      protected virtual CommandBase GenerateCommand()
      {
        if (_action == null)
        {
          return new Command(Name, () => {}, () => false);
        }
        else if (CanExecuteProperty != null)
        {
          return new Command(Name, _action, CanExecuteProperty.Compile());
        }
        return new Command(Name, _action, () => true);
      }

      /// <summary>
      /// Builds at most once; registering the expression's path is what lets property changes raise
      /// CanExecuteChanged.
      /// </summary>
      private CommandBase ToCommand()
      {
        if (Command == null)
        {
          Command = GenerateCommand();
          if (CanExecuteProperty != null)
          {
            _model.RegisterCanExecuteProperty(CanExecuteProperty.ToPropertyPath(), Command);
          }
        }
        return Command;
      }
    }

    protected class CommandBuilder<T> : CommandBuilder
    {
      private Action<T> _action;
      private Func<T, bool> _canExecuteMethod;

      public CommandBuilder(TModel model, string name) : base(model, name)
      {
      }

      public CommandBuilder<T> WithAction(Action<T> action)
      {
        if (Command == null)
        {
          _action = action;
        }
        return this;
      }

      public CommandBuilder<T> CanExecuteMethod(Func<T, bool> methodToCall)
      {
        if (Command == null)
        {
          _canExecuteMethod = methodToCall;
        }
        return this;
      }

      /// <summary>
      /// A typed CanExecuteMethod wins over the CanExecute expression; without a typed action this
      /// falls back to the base, non-generic command built from WithAction(Action).
      /// </summary>
      protected override CommandBase GenerateCommand()
      {
        if (_action == null)
        {
          return base.GenerateCommand();
        }
        if (_canExecuteMethod != null)
        {
          return new Command<T>(Name, _action, _canExecuteMethod);
        }
        else if (CanExecuteProperty != null)
        {
          var canExecute = CanExecuteProperty.Compile();
          // The command parameter is discarded; enablement depends only on the expression.
          return new Command<T>(Name, _action, _ => canExecute());
        }
        return new Command<T>(Name, _action, _ => true);
      }
    }
  }
}
