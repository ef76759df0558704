namespace Renrimex.RAMDisk.Interfaces.Models
{
    /// <summary>
    /// Helper enumeration to determine what to do with data at startup.
    /// </summary>
    public enum StartupMode
    {
        // load from image file
        LoadImageFile = 0, // (load format disable, fs whatever)
        // keep as-is, typically useful if activeSettings.ImagePath doesn't exist.
        CreateUnformatted = 1, // (load format disable, fs raw)
        // format new sectors to unformatted, usually done first is settings  load format set,
        // but no valid load format. (format normal)
        CreateFat = 2, // (load format normal, fs fat)
        /// <summary>
        /// Values are explicit, so the numbers stay stable if members are reordered; LoadImageFile,
        /// at zero, is the default.
        /// </summary>
        CreateNtfs = 3, // (load format normal fs ntfs)
    }
}
