namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents an expanded view model for a device graphics card
    /// </summary>
    [PublicAPI]
    public interface IDisplayAdapterInfoViewModel
    {
        int Id { get; }

        /// <summary>
        /// These identifiers are strings for display, not numeric values.
        /// </summary>
        string DeviceId { get; }

        string RevisionId { get; }

        string SubModelId { get; }

        string SubVendorId { get; }

        string VendorId { get; }
    }
}
