namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;

    /// <summary>
    /// Represents a serializing repository for <see cref="IVolumeSettings"/>.
    /// </summary>
    public interface IVolumeSettingsRepo : IDisposable
    {
        void Save(IVolumeSettings volumeSettings);

        void Load(IVolumeSettings volumeSettings);

        /// <summary>
        /// Load returns nothing, so it fills the passed settings in place.
        /// </summary>
        bool CanLoad { get; }
    }
}
