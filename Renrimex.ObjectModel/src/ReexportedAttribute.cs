/*
 * Marker for a model property: shared same-name, same-type public properties become dependents.
 */
using System;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
  public sealed class ReexportedAttribute : Attribute
  {
  }
}
