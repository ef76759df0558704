namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents an expanded view model for a device CPU
    /// </summary>
    [PublicAPI]
    public interface IProcessorInfoViewModel
    {
        int Id { get; }

        string Manufacturer { get; }

        string Name { get; }

        string Package { get; }

        string Specification { get; }

        string Stepping { get; }

        /// <summary>
        /// SteppingId, Model and Family are strings here but uint in IProcessorInfo, so the
        /// implementation converts them.
        /// </summary>
        string SteppingId { get; }

        string Model { get; }

        string Family { get; }
    }
}
