using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.Utilities;

namespace Renrimex.ObjectModel.Metadata
{
  /// <summary>
  /// Used to hold metadata about DataModel implementations. 
  /// </summary>
  /// <typeparam name="TModel">The type of the data model.</typeparam>
  internal class DataModelMetadata<TModel>
  {
    /// <summary>
    /// The type of the model.
    /// </summary>
    private Type DestType { get; set; }

    private DependencyGraph<string> _dependencyGraph;

    private IDictionary<string, Func<TModel, string>> _validator;

    internal bool CheckValidators { get; private set; }

    private DependencyGraph<string> DependencyGraph
    {
      get { return _dependencyGraph ?? (_dependencyGraph = new DependencyGraph<string>()); }
    }

    private IDictionary<string, Func<TModel, string>> Validator
    {
      get { return _validator ?? (_validator = new Dictionary<string, Func<TModel, string>>()); }
    }

    private IDictionary<string, ISet<MethodInfo>> _changeHandlers;
    private HashSet<string> _publicProperties;

    internal IDictionary<string, ISet<MethodInfo>> ChangeHandlers
    {
      get { return _changeHandlers ?? (_changeHandlers = new Dictionary<string, ISet<MethodInfo>>()); }
    }

    private HashSet<string> PublicProperties
    {
      get { return _publicProperties ?? (_publicProperties = new HashSet<string>()); }
    }

    internal bool IsPublicProperty(string propertyName)
    {
      return PublicProperties.Contains(propertyName);
    }

    internal DataModelMetadata()
    {

      DestType = typeof(TModel);

      // Do we need to check IDataErrorInfo methods?
      CheckValidators = DestType.GetInterface(typeof(IDataErrorInfo).FullName) != null;

      // Now iterate through each of the destination class' properties; if any are
      // tagged with DependsOnAttribute, register them as dependent properties too
      foreach (PropertyInfo property in ExpressionUtilities.GetAllProperties(DestType))
      {
        // CheckValidators is already set here, because ProcessProperty reads it.
        ProcessProperty(property);
      }
      // Do the same to methods
      foreach (
        MethodInfo method in
          DestType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy))
      {
        // Inherited public and protected instance methods are included; private methods of base
        // classes are not.
        ProcessMethod(method);
      }
    }

    private void ProcessMethod(MethodInfo method)
    {
      // ProcessPropertyChanged invokes handlers with no arguments, so only parameterless,
      // non-generic void methods qualify.
      if (method.IsGenericMethod || method.ReturnType != typeof(void) || method.GetParameters().Length > 0)
      {
        // it doesn't have the shape of a change handler method
        return;
      }

      var changeHandlers = method.GetCustomAttributes(typeof(ChangeHandlerAttribute), false).Cast<ChangeHandlerAttribute>();
      // A wildcard path can expand to several paths, and the method is registered under each one.
      foreach (var path in changeHandlers.SelectMany((changeHandler => changeHandler.SourcePaths)).SelectMany(ExpandWildcards))
      {
        // This dependency is on method
        RegisterChangeHandler(path, method);
      }
    }

    private void RegisterChangeHandler(string source, MethodInfo method)
    {
      // The set keeps a method from being registered twice under the same path.
      if (!ChangeHandlers.ContainsKey(source))
      {
        ChangeHandlers[source] = new HashSet<MethodInfo> { method };
        return;
      }
      ChangeHandlers[source].Add(method);
    }

    private void ProcessProperty(PropertyInfo property)
    {
      // Only these names raise PropertyChanged; other properties take part in dependencies only.
      if (property.GetGetMethod(nonPublic: false) != null)
      {
        PublicProperties.Add(property.Name);
      }
      IEnumerable<ReexportedAttribute> reexports = property.GetCustomAttributes(typeof(ReexportedAttribute), false).Cast<ReexportedAttribute>();
      if (reexports.Any())
      {
        // Registered once, even when the attribute appears more than once.
        RegisterReexports(property.Name, property.PropertyType);
      }
      IEnumerable<DependsOnAttribute> dependenciesOn = property.GetCustomAttributes(typeof(DependsOnAttribute), false).Cast<DependsOnAttribute>();
      foreach (string path in dependenciesOn.SelectMany((dependency => dependency.SourcePaths)).SelectMany(ExpandWildcards))
      {
        // This property depends on source
        RegisterDependentProperty(path, property.Name);
      }

      if (!CheckValidators)
      {
        // This class doesn't need IDataErrorInfo special code, so skip this step
        return;
      }

      // What about IDataErrorInfo methods?
      MethodInfo validator = DestType.GetMethod(
          property.Name + "_Validate",
          BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      // The validator for property Name is an instance method Name_Validate. It is invoked with no
      // arguments and its result is cast to string, so any other signature fails only when
      // validation runs.
      if (validator == null)
      {
        // No validation for this property
        return;
      }

      // There is a validation method, so store it
      Validator[property.Name] = dest => (string)validator.Invoke(dest, null);

      // We need to register all the properties this validation depends on too
      RegisterValidatorDependencies(validator, property.Name);
    }

    private static IEnumerable<string> ExpandWildcards(string dependency)
    {
      // Break string down, by '.'
      return ExpandWildcards(typeof(TModel), "", dependency.Split('.'));
    }

    private static IEnumerable<string> ExpandWildcards(Type type, string pathToHere, IList<string> toProcess)
    {
      if (!toProcess.Any())
      {
        // The whole path is consumed, so the accumulated path is emitted.
        yield return pathToHere;
        yield break;
      }
      string name = toProcess[0];
      // This is a new list, so recursive calls never share or alter the caller's segments.
      toProcess = toProcess.Skip(1).ToList();
      if (pathToHere.Length > 0)
        pathToHere += ".";
      // "*" expands to every property of the current type. If Child has properties A and B,
      // "Child.*" yields "Child.A" and "Child.B". Any other segment must name an existing
      // property.
      IEnumerable<PropertyInfo> properties = name == "*"
          ? ExpressionUtilities.GetAllProperties(type)
          : new[] { GetPropertyOrThrow(type, name) };
      foreach (string s in properties.SelectMany(property => ExpandWildcards(property.PropertyType, pathToHere + property.Name, toProcess)))
      {
        yield return s;
      }
    }

    private static PropertyInfo GetPropertyOrThrow(IReflect type, string propertyName)
    {
      PropertyInfo property = type.GetProperty(
          propertyName,
          BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      // This is thrown while metadata is built, so a bad path in an attribute fails on first use
      // of the model type.
      if (property == null)
        throw new MissingMemberException(type.ToString(), propertyName);
      return property;
    }

    internal string ColumnError(TModel obj, string property)
    {
      Func<TModel, string> validatorWrapper;
      if (!Validator.TryGetValue(property, out validatorWrapper))
        return null;
      return validatorWrapper(obj);
    }

    internal IEnumerable<ErrorInfo> ColumnErrors(TModel obj)
    {
      // Every validator runs on each call; a null or empty message counts as valid.
      return Validator
          .Select(pair => new ErrorInfo(pair.Key, pair.Value(obj)))
          .Where(e => !string.IsNullOrEmpty(e.Message));
    }

    private void RegisterValidatorDependencies(MethodInfo validator, string propertyName)
    {
      // Check validation depends properties
      var validationDependencies = validator.GetCustomAttributes(typeof(ValidationDependsOnAttribute), false).Cast<ValidationDependsOnAttribute>();
      var dependencyPaths
          = from x in validationDependencies
            from source in x.SourcePaths
            from path in ExpandWildcards(source)
            select path;
      foreach (var path in dependencyPaths)
      {
        // This dependency is on method
        RegisterDependentProperty(path, propertyName);
      }

      var methodHelpers = validator.GetCustomAttributes(typeof(ValidationHelperAttribute), false).Cast<ValidationHelperAttribute>();
      // Paths from a helper's ValidationDependsOn also mark this property as changed. Helper names
      // may refer to static methods.
      foreach (var helper in methodHelpers.SelectMany(x => x.Helpers))
      {
        var helperMethod = typeof(TModel).GetMethod(
            helper,
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (helperMethod == null)
        {
          throw new MissingMethodException(typeof(TModel).ToString(), helper);
        }
        // Recursively push the methodHelper's dependencies onto propertyName
        RegisterValidatorDependencies(helperMethod, propertyName);
      }
    }

    private void RegisterReexports(string sourcePath, Type sourceType)
    {
      // A Reexported source with these properties on TModel will be able to re-export their source property
      var modelProperties
          = from x in ExpressionUtilities.GetPublicProperties(DestType)
            select new { x.Name, x.PropertyType };

      // The properties the Reexported source offers
      var sourceProperties
          = from x in ExpressionUtilities.GetPublicProperties(sourceType)
            select new { x.Name, x.PropertyType };

      // Intersect the two collections, select the names in that intersection,
      // but exclude any that are marked with ExplicitDependencyOnly so they can be handled manually
      IEnumerable<string> sourcePropertyNames
          = from x in modelProperties.Intersect(sourceProperties)
            select x.Name;
      // Intersect compares anonymous objects by both name and type, so a same-named property of
      // another type is not re-exported.
      IEnumerable<string> namesAllowedToReexport
          = from property in sourcePropertyNames
            where !DestType.GetProperty(property).GetCustomAttributes(typeof(DependsOnAttribute), false).Cast<DependsOnAttribute>()
                .Any(a => a.ExplicitDependenciesOnly)
            select property;


      foreach (string property in namesAllowedToReexport)
      {
        // A change of the whole source, or of one of its properties, raises the model's property
        // of the same name. With source "Child" and property "Name", both "Child" and "Child.Name"
        // affect "Name".
        RegisterDependentProperty(sourcePath, property);
        RegisterDependentProperty(sourcePath + "." + property, property);           
      }
    }

    private void RegisterDependentProperty(string sourcePropertyPath, string dependentPropertyName)
    {
      DependencyGraph.Add(sourcePropertyPath, dependentPropertyName);
    }

    internal IEnumerable<string> KeyAndDependencies(string path)
    {
      return DependencyGraph.DependenciesFor(path, DependenciesIncludeKey.Yes);
    }

    internal IEnumerable<string> DependenciesStartingWith(string pathPrefix)
    {
      // The trailing dot keeps prefix "Child" from matching "Children.Count".
      if (!pathPrefix.EndsWith(".", StringComparison.Ordinal))
      {
        pathPrefix += ".";
      }
      // Evaluated lazily; only sources that have dependents are listed.
      return (from grouping in DependencyGraph
              select grouping.Key into s
              where s.StartsWith(pathPrefix, StringComparison.Ordinal)
              select s);
    }
  }
}
