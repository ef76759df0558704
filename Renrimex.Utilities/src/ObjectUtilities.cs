using System;

namespace Renrimex.Utilities
{
    /// <summary> Argument checks </summary>
    public static class ObjectUtilities
    {
        /// <summary> Throws <see cref="ArgumentNullException"/> when the value is null </summary>
        public static void AssertNotNull<T>(this T value, string name) where T : class
        {
            // The class constraint keeps value types out, since they can never be null.
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
