/*
 * Stores driver-wide settings under the driver's service registry key and owns two volume repos
 * under its Parameters subkey: an editable default one and a read-only Active one. The MEF
 * constructor derives the key from the platform name, giving for example
 * HKLM\SYSTEM\CurrentControlSet\Services\RAMDiskVE. Disposing this repo disposes both child repos
 * before releasing its own registry service.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    [Export(typeof (IDriverSettingsRepo))]
    internal class RegistryDriverSettingsRepo : RegistryRepo, IDriverSettingsRepo
    {
        private readonly IVolumeSettingsRepo _defaultVolumeRepo;
        private readonly IVolumeSettingsRepo _defaultActiveRepo;
        private bool _disposed;

        [ImportingConstructor]
        public RegistryDriverSettingsRepo(IApplicationServices applicationServices)
            : this(applicationServices, DefaultKeyPath(applicationServices.Platform))
        {
        }

        public RegistryDriverSettingsRepo(IApplicationServices applicationServices, string basePath)
            : base(applicationServices, basePath)
        {
            // Each child opens its own registry service on a subkey of the same basePath.
            _defaultVolumeRepo = RegistryVolumeSettingsRepo.GetDefaultVolumeRepo(applicationServices, basePath);
            _defaultActiveRepo = RegistryVolumeSettingsRepo.GetDefaultActiveRepo(applicationServices, basePath);
        }

        #region IDriverSettingsRepo Members

        public void Save(IDriverSettings driverSettings)
        {
            // Only the service's Start value is written.
            RegistryService.SetDWord("Start", driverSettings.StartType);
        }

        public IVolumeSettingsRepo DefaultVolumeRepo
        {
            get { return _defaultVolumeRepo; }
        }

        public IVolumeSettingsRepo DefaultActiveRepo
        {
            get { return _defaultActiveRepo; }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // _disposed keeps the children from being disposed twice, while base.Dispose still
                // runs on every call.
                if (!_disposed)
                {
                    if (_defaultActiveRepo != null)
                    {
                        _defaultActiveRepo.Dispose();
                    }
                    if (_defaultVolumeRepo != null)
                    {
                        _defaultVolumeRepo.Dispose();
                    }
                }
                _disposed = true;
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Static so it can run in the constructor chain before the instance exists.
        /// </summary>
        private static string DefaultKeyPath(IPlatformDetails platform)
        {
            return @"HKLM\SYSTEM\CurrentControlSet\Services\" + platform.PlatformName;
        }
    }
}
