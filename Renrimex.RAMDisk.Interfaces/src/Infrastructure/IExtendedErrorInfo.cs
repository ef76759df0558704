/*
 * Exposes a model's validation errors as ordered ErrorInfo entries, the messages without repeats,
 * and whether any error exists.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System.Collections.Generic;
    using System.Linq;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    [PublicAPI]
    public interface IExtendedErrorInfo
    {
        bool HasErrors { get; }

        IOrderedEnumerable<ErrorInfo> Errors { get; }

        IEnumerable<string> DistinctErrorMessages { get; }
    }
}
