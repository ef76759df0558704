/*
 * Combines a volume's editable settings, their constraints, error reporting and disposal. It adds
 * size limits for formatting, the disk megabyte step, flags for the create, image and format
 * stages, and a writable find-and-format option.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;

    public interface IVolume : IVolumeSettings, IVolumeSettingsConstraints, INotifyPropertyChanged, IExtendedErrorInfo, IDataErrorInfo, IDisposable
    {
        uint DiskMegabytesIncrement { get; }

        uint MinDiskMegabytesForFormat { get; }

        uint MaxDiskMegabytesForFormat { get; }

        bool CreatingNewDisk { get; }

        bool CreatingNewDiskImage { get; }

        bool FormattingNewDisk { get; }

        bool FindAndFormatNewDisk { get; set; }
    }
}
