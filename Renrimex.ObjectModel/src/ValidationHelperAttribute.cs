/*
 * Names model methods whose own validation dependency and helper attributes are folded,
 * recursively, into the validated property; unknown names throw MissingMethodException.
 */
using System;
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
  [MeansImplicitUse]
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
  [PublicAPI]
  public sealed class ValidationHelperAttribute : Attribute
  {
    public ValidationHelperAttribute(params string[] helpers)
    {
      Helpers = helpers;
    }

    public IEnumerable<string> Helpers { get; private set; }
  }
}
