using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Renrimex.ObjectModel.Metadata;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.Utilities;

namespace Renrimex.ObjectModel
{
  /// <summary>
  /// A base model that raises PropertyChanged for a property and for everything that depends on it
  /// ([DependsOn], [Reexported] children, [ChangeHandler] methods), and validates through the X_Validate methods.
  /// </summary>
  /// <typeparam name="TModel">The type of the model, the deriving class.</typeparam>
  public abstract class DataModelBase<TModel> : INotifyPropertyChanged, IDisposable where TModel : DataModelBase<TModel>
  {
    /// <summary>
    /// Static fields are per closed generic type, so the reflection runs once for each model type.
    /// An exception while building it surfaces as TypeInitializationException on first use of the
    /// type.
    /// </summary>
    private static readonly DataModelMetadata<TModel> Metadata = new DataModelMetadata<TModel>();
    /// <summary>
    /// Shared by every instance of the model type, and possibly across threads, hence the
    /// concurrent dictionary.
    /// </summary>
    private static readonly ConcurrentDictionary<string, List<string>> AffectedPathsCache = new ConcurrentDictionary<string, List<string>>();

    private readonly List<Listener> _listeners = new List<Listener>();
    private readonly List<string> _suspendedPaths = new List<string>();
    /// <summary>
    /// Counts nested suspensions; notifications are sent only while it is zero.
    /// </summary>
    private int _suspendCount;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The logger of the deriving class, set by its constructor
    /// </summary>
    protected IFormalLogger Logger { get; set; }

    /// <summary>
    /// Gets a value indicating whether a validated property has an error
    /// </summary>
    public virtual bool HasErrors
    {
      // Runs every validator on each read.
      get { return Metadata.ColumnErrors((TModel)this).Any(); }
    }

    /// <summary>
    /// Gets the validation errors, sorted
    /// </summary>
    public virtual IOrderedEnumerable<ErrorInfo> Errors
    {
      get { return Metadata.ColumnErrors((TModel)this).OrderBy(e => e); }
    }

    /// <summary>
    /// Gets each error message once
    /// </summary>
    protected IEnumerable<string> DistinctErrorMessages
    {
      get { return Errors.Select(e => e.Message).Distinct(); }
    }

    /// <summary>
    /// The error of one property, from its X_Validate method, or null
    /// </summary>
    protected string ColumnError(string columnName)
    {
      return Metadata.ColumnError((TModel)this, columnName);
    }

    /// <summary>
    /// Notify that a property changed, with everything that depends on it
    /// </summary>
    protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
    {
      NotifyChanged(property.ToPropertyPath());
    }

    /// <summary>
    /// Hold back notifications until the result is disposed, then send each changed path once
    /// </summary>
    protected IDisposable SuspendPropertyNotifications()
    {
      _suspendCount++;
      return new Suspension(this);
    }

    /// <summary>
    /// Listen to a child model, so that its property P changes the path "Source.P" of this model
    /// </summary>
    protected void AddListener<TSource>(TSource source, Expression<Func<TSource>> sourceProperty)
    {
      var notifier = source as INotifyPropertyChanged;
      if (notifier == null)
      {
        return;
      }
      var prefix = sourceProperty.ToPropertyPath();
      PropertyChangedEventHandler handler =
        (sender, e) => NotifyChanged(string.IsNullOrEmpty(e.PropertyName) ? prefix : prefix + "." + e.PropertyName);
      notifier.PropertyChanged += handler;
      // The handler is kept so RemoveListener and Dispose can unsubscribe the same delegate.
      _listeners.Add(new Listener { Source = notifier, Prefix = prefix, Handler = handler });
    }

    /// <summary>
    /// Stop listening to a child model added with <see cref="AddListener{TSource}"/>
    /// </summary>
    protected void RemoveListener<TSource>(TSource source, Expression<Func<TSource>> sourceProperty)
    {
      var prefix = sourceProperty.ToPropertyPath();
      // Copied with ToList because the loop removes from _listeners. The match uses reference and
      // prefix, so the same source under another prefix stays subscribed.
      foreach (var listener in _listeners.Where(l => ReferenceEquals(l.Source, source) && l.Prefix == prefix).ToList())
      {
        listener.Source.PropertyChanged -= listener.Handler;
        _listeners.Remove(listener);
      }
    }

    /// <summary>
    /// Called once for each path that changed: runs its change handlers and raises PropertyChanged for a public property
    /// </summary>
    protected virtual void ProcessPropertyChanged(string propertyPath)
    {
      ISet<System.Reflection.MethodInfo> handlers;
      if (Metadata.ChangeHandlers.TryGetValue(propertyPath, out handlers))
      {
        foreach (var handler in handlers)
        {
          // Change handlers run before PropertyChanged for the same path.
          handler.Invoke(this, null);
        }
      }
      // Dotted paths such as "Child.Name" and properties without a public getter run handlers
      // only.
      if (Metadata.IsPublicProperty(propertyPath))
      {
        var handler = PropertyChanged;
        if (handler != null)
        {
          handler(this, new PropertyChangedEventArgs(propertyPath));
        }
      }
    }

    private void NotifyChanged(string path)
    {
      if (_suspendCount > 0)
      {
        // Each path is held once, in the order it first changed.
        if (!_suspendedPaths.Contains(path))
        {
          _suspendedPaths.Add(path);
        }
        return;
      }
      NotifyChanged(new[] { path });
    }

    private void NotifyChanged(IEnumerable<string> changedPaths)
    {
      if (Metadata.CheckValidators)
      {
        // A model with validators re-reports HasErrors and Errors after every change.
        changedPaths = changedPaths.Concat(new[] { "HasErrors", "Errors" });
      }
      // Distinct, so a property affected by several changed paths is processed once. The list is
      // complete before any handler runs.
      foreach (var path in changedPaths.SelectMany(AffectedPaths).Distinct().ToList())
      {
        ProcessPropertyChanged(path);
      }
    }

    /// <summary>
    /// The path and everything that depends on it or on a path below it, each once, nearest first; the metadata
    /// doesn't change, so each path's answer is kept
    /// </summary>
    private static IEnumerable<string> AffectedPaths(string path)
    {
      return AffectedPathsCache.GetOrAdd(
        path,
        p => new[] { p }.Concat(Metadata.DependenciesStartingWith(p)).SelectMany(Metadata.KeyAndDependencies).Distinct().ToList());
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // This class has no finalizer work, so only an explicit Dispose unsubscribes.
      if (!disposing)
      {
        return;
      }
      foreach (var listener in _listeners)
      {
        listener.Source.PropertyChanged -= listener.Handler;
      }
      _listeners.Clear();
    }

    private sealed class Listener
    {
      public INotifyPropertyChanged Source;
      public string Prefix;
      public PropertyChangedEventHandler Handler;
    }

    private sealed class Suspension : IDisposable
    {
      private DataModelBase<TModel> _model;

      public Suspension(DataModelBase<TModel> model)
      {
        _model = model;
      }

      public void Dispose()
      {
        var model = _model;
        _model = null;
        // Clearing _model first makes a second Dispose of the same suspension do nothing. Only the
        // outermost suspension flushes.
        if (model == null || --model._suspendCount > 0)
        {
          return;
        }
        // Copied and cleared before notifying, and the count is already zero, so changes made by
        // handlers are notified at once.
        var paths = model._suspendedPaths.ToList();
        model._suspendedPaths.Clear();
        if (paths.Count > 0)
        {
          model.NotifyChanged(paths);
        }
      }
    }
  }
}
