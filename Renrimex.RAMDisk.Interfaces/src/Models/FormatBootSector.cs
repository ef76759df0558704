namespace Renrimex.RAMDisk.Interfaces.Models
{
    /// <summary>
    ///     The boot sector the driver writes to a new FAT disk; the values are stored in the registry for the driver.
    /// </summary>
    public enum FormatBootSector
    {
        /// <summary>
        /// The numbers are read by the driver from the registry, so they must not change.
        /// </summary>
        NotFat = 0,
        Full = 1,
        Minimal = 2
    }
}
