/*
 * Saves driver settings and provides volume settings repositories for the default and active
 * volumes.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;

    public interface IDriverSettingsRepo : IDisposable
    {
        void Save(IDriverSettings driverSettings);

        IVolumeSettingsRepo DefaultVolumeRepo { get; }

        IVolumeSettingsRepo DefaultActiveRepo { get; }
    }
}
