using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq.Expressions;

namespace Renrimex.Utilities
{
    /// <summary> Typed access to the application configuration's appSettings </summary>
    public static class AppSettings
    {
        /// <summary>
        ///     Reads the appSettings value whose key is the name of the given property, converted to its type.
        ///     A missing or empty value gives the type's default.
        /// </summary>
        /// <param name="property"> The property that stands for the setting, as <c>() => Property</c> </param>
        public static T GetAppSetting<T>(Expression<Func<T>> property)
        {
            var value = ConfigurationManager.AppSettings[property.ToPropertyName()];
            // A missing key (null) and an empty value both give default(T), so an empty string
            // never reaches the converter.
            if (String.IsNullOrEmpty(value))
            {
                return default(T);
            }
            // Invariant culture makes parsing the same on every machine; a value the converter
            // cannot parse throws.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }
    }
}
