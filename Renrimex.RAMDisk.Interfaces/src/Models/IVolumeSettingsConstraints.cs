using System.ComponentModel;

namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.Collections.ObjectModel;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    /// Represents the limitations of a RAMDisk volumes settings as well as some helper methods to create valid new settings.
    /// </summary>
    public interface IVolumeSettingsConstraints : INotifyPropertyChanged
    {
        uint MinAutoSaveIntervalSeconds { get; }

        uint MaxAutoSaveIntervalSeconds { get; }

        bool BackgroundUpdateSupported { get; }

        ReadOnlyObservableCollection<FormatBootSector> BootSectorsSupported { get; }

        bool LoadAtNextStartupSupported { get; }

        bool LoadInBackgroundSupported { get; }

        uint MinDiskMegabytes { get; }

        uint MaxDiskMegabytes { get; }

        /// <summary>
        /// Gets the completely unmodified full list of file systems file system.
        /// </summary>
        ReadOnlyObservableCollection<FormatFileSystem> FileSystemsSupported { get; }

        bool UseHighMemorySupported { get; }

        uint OSReservedMemoryMegabytes { get; }

        /// <summary>
        /// Marked Pure: it changes no state, and callers must use the returned value.
        /// </summary>
        [Pure]uint IncrementForDiskMegabytes(uint size);

        /// <summary>
        /// Also Pure. It rounds a size to the increment rather than returning the increment for a
        /// size.
        /// </summary>
        [Pure]uint RoundToDiskMegabytesIncrement(uint size);
    }
}
