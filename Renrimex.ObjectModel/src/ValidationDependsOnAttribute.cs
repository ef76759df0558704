/*
 * Lists source paths, '*' allowed per segment, whose changes make the property checked by the
 * tagged validation method dependent; attributes may stack.
 */
using System;
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
  [MeansImplicitUse]
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
  [PublicAPI]
  public sealed class ValidationDependsOnAttribute : Attribute
  {
    public ValidationDependsOnAttribute(params string[] sourcePaths)
    {
      SourcePaths = sourcePaths;
    }

    public IEnumerable<string> SourcePaths { get; private set; }
  }
}
