using System;
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.ObjectModel
{
	/// <summary>
	/// Attribute used to flag a property that depends on other properties
	/// </summary>
	[PublicAPI]
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
	public sealed class DependsOnAttribute : Attribute
	{
		/// <summary>
		/// Store all of the property paths in this DependsOnAttribute
		/// </summary>
		public IEnumerable<string> SourcePaths { get; private set; }

		/// <summary>
		/// If this flag is set to false then the changed event will be raised for the specified
		/// property when any change is detected on any of the source paths OR the target property
		/// If it is true then the events are only raised when changes occure to source paths
		/// </summary>
		/// <remarks>
		/// Default is false.
		/// </remarks>
		public bool ExplicitDependenciesOnly { get; set; }

		/// <summary>
		/// Create the attribute with the property paths the flagged property depends on
		/// </summary>
		/// <param name="sourcePaths">Property paths the flagged property depends on</param>
		public DependsOnAttribute(params string[] sourcePaths)
		{
			// The params array is stored as passed: it is empty when no paths are given, and null
			// only if null is passed explicitly.
			SourcePaths = sourcePaths;
			// Named arguments in the attribute usage are applied after the constructor runs, so
			// this default never overrides them.
			ExplicitDependenciesOnly = false;
		}
	}
}
