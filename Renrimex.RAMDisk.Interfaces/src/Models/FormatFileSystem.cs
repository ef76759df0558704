namespace Renrimex.RAMDisk.Interfaces.Models
{
    /// <summary>
    ///     The file system the driver formats a new disk with; the values are stored in the registry for the driver.
    /// </summary>
    public enum FormatFileSystem
    {
        /// <summary>
        /// The numbers are read by the driver, so existing members keep their values and new
        /// members take new ones.
        /// </summary>
        Unformatted = 0,
        FAT = 1,
        FAT32 = 2,
        NTFS = 3,
        /// <summary>
        /// VFAT shares FAT32's display name and limits in FormatFileSystemInfo.
        /// </summary>
        VFAT = 4,
        exFAT = 5,
        ReFS = 6,
        WindowsReadyCache = 7
    }
}
