namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    public interface IVolumeSettings : INotifyPropertyChanged
    {
        bool AutoSave { get; set; }

        uint AutoSaveIntervalSeconds { get; set; }

        bool AutoStart { get; set; }

        bool BackgroundUpdate { get; set; }

        FormatBootSector BootSector { get; set; }

        /// <summary>
        /// Each Old* property pairs with the setting of the same name, and each can be set on its
        /// own.
        /// </summary>
        FormatBootSector OldBootSector { get; set; }

        bool ClearMemoryOnExit { get; set; }

        bool NonSystemDriveImages { get; set; }

        // create T:\ directory
        bool CreateTempDir { get; set; }

        bool OldCreateTempDir { get; set; }

        /// <summary>
        /// The getter is NotNull while the setter accepts null, so implementations must replace an
        /// assigned null with a non-null value.
        /// </summary>
        string DiskLabel { [NotNull] get; [CanBeNull] set; }

        string OldDiskLabel { [NotNull] get; [CanBeNull] set; }

        string DriveLetter { [NotNull] get; [CanBeNull] set; }

        string OldDriveLetter { [NotNull] get; [CanBeNull] set; }

        /// <summary>
        /// Megabytes as uint. The allowed range comes from the MinDiskMegabytes and
        /// MaxDiskMegabytes constraints, not from the type.
        /// </summary>
        uint DiskMegabytes { get; set; }

        uint OldDiskMegabytes { get; set; }

        bool DoNotCompress { get; set; }

        /// <summary>
        /// gets or sets how the data is saved
        /// </summary>
        bool DoNotCreateBackupFile { get; set; }

        FormatFileSystem FileSystem { get; set; }

        FormatFileSystem OldFileSystem { get; set; }

        string ImagePath { [NotNull] get; [CanBeNull] set; }

        bool LoadAtStartup { get; set; }

        bool LoadInBackground { get; set; }

        bool SaveAtShutdown { get; set; }

        bool SetDiskLabel { get; set; }

        bool OldSetDiskLabel { get; set; }

        // use memory beyond the 4G limit. When disabled, the maximum memory size will be 
        // limited to an "appropriate" amount based on the system's physical memory
        // See ramdi00005060 and ramdi00005081
        bool UseHighMemory { get; set; }

        void SetToDefaults();
    }
}
