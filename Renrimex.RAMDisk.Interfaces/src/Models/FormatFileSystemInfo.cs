/*
 * Maps each FormatFileSystem value to a display name and an inclusive size range in megabytes.
 * Callers can then check a requested disk size against the chosen file system. Every call to
 * FromFormatFileSystem builds a new instance.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;
    using System.Globalization;

    /// <summary>
    ///     The display name and size limits of a file system.
    /// </summary>
    public sealed class FormatFileSystemInfo
    {
        /// <summary>
        /// The constructor is private, so instances come only from FromFormatFileSystem.
        /// </summary>
        private FormatFileSystemInfo(string displayName, uint minMegabytes, uint maxMegabytes)
        {
            DisplayName = displayName;
            MinMegabytes = minMegabytes;
            MaxMegabytes = maxMegabytes;
        }

        public string DisplayName { get; private set; }

        public uint MinMegabytes { get; private set; }

        public uint MaxMegabytes { get; private set; }

        /// <summary>
        /// Both bounds are inclusive. For FAT32 (33 to 32767), 32 fails, 33 and 32767 pass, and
        /// 32768 fails.
        /// </summary>
        public bool IsValidMegabytes(uint megabytes)
        {
            return megabytes >= MinMegabytes && megabytes <= MaxMegabytes;
        }

        public static FormatFileSystemInfo FromFormatFileSystem(FormatFileSystem fileSystem)
        {
            switch (fileSystem)
            {
                case FormatFileSystem.FAT:
                    return new FormatFileSystemInfo("FAT", 1, 4095);
                case FormatFileSystem.FAT32:
                // VFAT shares FAT32's display name and limits.
                case FormatFileSystem.VFAT:
                    return new FormatFileSystemInfo("FAT32", 33, 32767);
                case FormatFileSystem.exFAT:
                    // UInt32.MaxValue is the largest value a uint can hold, so these file systems
                    // have no upper limit in practice.
                    return new FormatFileSystemInfo("exFAT", 1, UInt32.MaxValue);
                case FormatFileSystem.NTFS:
                    return new FormatFileSystemInfo("NTFS", 3, UInt32.MaxValue);
                case FormatFileSystem.ReFS:
                    return new FormatFileSystemInfo("ReFS", 2048, UInt32.MaxValue);
                case FormatFileSystem.WindowsReadyCache:
                    return new FormatFileSystemInfo("Windows ReadyCache", 1, 4095);
                case FormatFileSystem.Unformatted:
                    return new FormatFileSystemInfo("Unformatted", 1, UInt32.MaxValue);
                // Any other value, such as an integer cast to the enum, throws and names the
                // value.
                default:
                    throw new ArgumentOutOfRangeException("fileSystem", fileSystem, string.Format(CultureInfo.InvariantCulture, "Unknown FormatFileSystem value {0}", fileSystem));
            }
        }
    }
}
