using System;
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
	/// <summary>
	/// Attribute used to describe a method in a model as a changed event handler that should be
	/// called when a source paths change to update certain properties.  The attribute does not
	/// designate a target property as changed.
	/// </summary>
	[MeansImplicitUse]
	[PublicAPI]
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public sealed class ChangeHandlerAttribute : Attribute
	{
		/// <summary>
		/// Store all of the property paths in this ChangeHandlerAttribute
		/// </summary>
		public IEnumerable<string> SourcePaths { get; private set; }

		/// <summary>
		/// Create the attribute with the property paths that trigger the handler
		/// </summary>
		/// <param name="sourcePaths">Property paths that trigger the handler</param>
		public ChangeHandlerAttribute(params string[] sourcePaths)
		{
			// With no arguments the params array is empty, not null, so SourcePaths can be
			// enumerated safely; an explicit null argument is stored as null. The array is kept as
			// passed.
			SourcePaths = sourcePaths;
		}
	}
}
