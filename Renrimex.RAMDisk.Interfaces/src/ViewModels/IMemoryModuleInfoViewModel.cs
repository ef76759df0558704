namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents an expanded view model for a device memory module
    /// </summary>
    [PublicAPI]
    public interface IMemoryModuleInfoViewModel
    {
        /// <summary>
        /// Omits ModuleSize from IMemoryModuleInfo, so the view cannot show module capacity.
        /// </summary>
        int Id { get; }

        string Manufacturer { get; }

        string PartNumber { get; }
    }
}
