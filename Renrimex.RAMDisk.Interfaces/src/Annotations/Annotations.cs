/*
 * Declares marker attributes for code analysis: nullability of values and items, return-value use,
 * purity, implicit use, public API and format strings. Each may be placed on any target, and none
 * has behaviour.
 */
namespace Renrimex.RAMDisk.Interfaces.Annotations
{
    using System;

    /// <summary>
    ///     Code-analysis hints (JetBrains style): they carry no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemCanBeNullAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemNotNullAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class MustUseReturnValueAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class MeansImplicitUseAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PureAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PublicAPIAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Records the name of the parameter that holds the format string; only tools that read the
        /// attribute use it.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; private set; }
    }
}
