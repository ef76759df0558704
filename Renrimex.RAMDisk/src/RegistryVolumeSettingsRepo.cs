/*
 * Reads and writes one RAM disk volume's settings as registry values under a key such as
 * ...\Parameters or ...\Parameters\Active. Instances come only from the two factory methods, and
 * Save on the read-only Active one throws. Save maps each setting to a value name, translating
 * some through the nested Adapter, and flushes at the end. Load resets the settings to defaults
 * and then overwrites each field the registry holds, with the default as the fallback. Some values
 * are set on Load from license flags rather than read back as saved.
 */
using System;
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    internal class RegistryVolumeSettingsRepo : RegistryRepo, IVolumeSettingsRepo
    {
        /// <summary>
        /// 1 MB holds 256 pages of 4 KB, the unit of the SizeIn4kPages value.
        /// </summary>
        private const uint DiskPagesPerMByte = 256u;

        private IPlatformDetails Platform { get; set; }

        private ILicense License { get; set; }

        public static RegistryVolumeSettingsRepo GetDefaultVolumeRepo(IApplicationServices applicationServices, string basePath)
        {
            // Default settings at basePath\Parameters, writable.
            return new RegistryVolumeSettingsRepo(applicationServices, basePath + @"\Parameters", false);
        }

        public static RegistryVolumeSettingsRepo GetDefaultActiveRepo(IApplicationServices applicationServices, string basePath)
        {
            // Active settings at basePath\Parameters\Active, read-only.
            return new RegistryVolumeSettingsRepo(applicationServices, basePath + @"\Parameters\Active", true);
        }

        private RegistryVolumeSettingsRepo(IApplicationServices applicationServices, string keyPath, bool readOnly)
            : base(applicationServices, keyPath)
        {
            Platform = applicationServices.Platform;
            License = applicationServices.License;
            ReadOnly = readOnly;
        }

        private bool ReadOnly { get; set; }

        #region IVolumeSettingsRepo Members

        public bool CanLoad
        {
            // Mirrors whether the registry service reports its key as available.
            get { return RegistryService.IsAvailable; }
        }

        public void Save(IVolumeSettings volumeSettings)
        {
            // The check comes before any write, so a read-only repo's key is never touched.
            if (ReadOnly)
            {
                throw new UnauthorizedAccessException("Repo is read-only");
            }
            var adapter = new Adapter(volumeSettings);
            RegistryService.SetDWord("AutoSaveEnabled", volumeSettings.AutoSave);
            RegistryService.SetDWord("AutoSaveTrigger", volumeSettings.AutoSaveIntervalSeconds);
            RegistryService.SetDWord("AutoStart", volumeSettings.AutoStart);
            RegistryService.SetDWord("BackgroundUpdate", volumeSettings.BackgroundUpdate);
            RegistryService.SetDWord("BootSectType", volumeSettings.BootSector);
            RegistryService.SetDWord("ZeroMemOnExit", volumeSettings.ClearMemoryOnExit);
            RegistryService.SetDWord("NonSystemDriveImages", volumeSettings.NonSystemDriveImages);
            RegistryService.SetDWord("MakeTempDir", volumeSettings.CreateTempDir);
            RegistryService.SetString("DiskLabel", volumeSettings.DiskLabel);
            RegistryService.SetString("DiskDrive", volumeSettings.DriveLetter);
            // Size is written in 4 KB pages, so 1024 MB becomes 262144.
            RegistryService.SetDWord("SizeIn4kPages", adapter.SizeIn4KPages);
            RegistryService.SetDWord("DoNotCompressImage", volumeSettings.DoNotCompress);
            // Written as true whenever the license is absent, whatever DoNotCompress says.
            RegistryService.SetDWord("NoSparseImage", !License.IsLicensed || volumeSettings.DoNotCompress);
            RegistryService.SetDWord("NoBackupFile", volumeSettings.DoNotCreateBackupFile);
            // DiskFormatFAT32 takes a translated value, while UserDiskFormat below keeps the
            // user's actual choice.
            switch (volumeSettings.FileSystem)
            {
                case FormatFileSystem.FAT:
                case FormatFileSystem.FAT32:
                case FormatFileSystem.NTFS:
                    RegistryService.SetDWord("DiskFormatFAT32", volumeSettings.FileSystem);
                    break;
                // exFAT is stored here as FAT under 514 MB and as FAT32 from 514 MB up, so 512 MB
                // gives FAT and 1024 MB gives FAT32.
                case FormatFileSystem.exFAT:
                    RegistryService.SetDWord("DiskFormatFAT32",
                                             volumeSettings.DiskMegabytes < 514U
                                                 ? FormatFileSystem.FAT
                                                 : FormatFileSystem.FAT32);
                    break;
                case FormatFileSystem.ReFS:
                    // ReFS is stored as NTFS in this value when the license does not have
                    // V44FeaturesVisible.
                    if (License.V44FeaturesVisible)
                    {
                        RegistryService.SetDWord("DiskFormatFAT32", FormatFileSystem.ReFS);
                    }
                    else
                    {
                        RegistryService.SetDWord("DiskFormatFAT32", FormatFileSystem.NTFS);
                    }

                    break;
                default:
                    // A file system outside these five throws after the earlier values have been
                    // written and before Flush.
                    throw new ArgumentOutOfRangeException("volumeSettings", "Invalid FileSystem");
            }
            RegistryService.SetDWord("UserDiskFormat", volumeSettings.FileSystem);
            // LoadImageFile and SaveImageFile receive the same \??\ path.
            RegistryService.SetDWord("LoadImageOnStart", adapter.LoadImageOnStart);
            RegistryService.SetString("LoadImageFile", adapter.ImageFile);
            RegistryService.SetDWord("SaveImageOnExit", volumeSettings.SaveAtShutdown);
            RegistryService.SetString("SaveImageFile", adapter.ImageFile);
            RegistryService.SetDWord("UseDiskLabel", volumeSettings.SetDiskLabel);
            RegistryService.SetDWord("UseExcludedMemory", volumeSettings.UseHighMemory);
            RegistryService.SetDWord("ExclMemStart", Platform.UpperAddressUsedMegabytes);
            // Flush commits the writes made above.
            RegistryService.Flush();
        }

        public void Load(IVolumeSettings volumeSettings)
        {
            var adapter = new Adapter(volumeSettings);
            // Resetting first makes each GetValue below fall back to a default rather than to
            // whatever the object held before.
            volumeSettings.SetToDefaults();
            volumeSettings.AutoSave = RegistryService.GetValue("AutoSaveEnabled", volumeSettings.AutoSave);
            volumeSettings.AutoSaveIntervalSeconds = RegistryService.GetValue("AutoSaveTrigger",
                                                                              volumeSettings.AutoSaveIntervalSeconds);
            volumeSettings.AutoStart = RegistryService.GetValue("AutoStart", volumeSettings.AutoStart);
            volumeSettings.BackgroundUpdate = RegistryService.GetValue("BackgroundUpdate",
                                                                       volumeSettings.BackgroundUpdate);
            // The Old* copies record what was loaded, next to the editable values.
            volumeSettings.BootSector = volumeSettings.OldBootSector = RegistryService.GetValue("BootSectType",
                                                                                                volumeSettings.BootSector);
            volumeSettings.ClearMemoryOnExit = RegistryService.GetValue("ZeroMemOnExit",
                                                                        volumeSettings.ClearMemoryOnExit);
            volumeSettings.NonSystemDriveImages = RegistryService.GetValue("NonSystemDriveImages",
                                                                            volumeSettings.NonSystemDriveImages);
            volumeSettings.CreateTempDir = volumeSettings.OldCreateTempDir = RegistryService.GetValue("MakeTempDir",
                                                                                                       volumeSettings.
                                                                                                           CreateTempDir);
            volumeSettings.DiskLabel = volumeSettings.OldDiskLabel = RegistryService.GetValue("DiskLabel",
                                                                                               volumeSettings.DiskLabel);
            volumeSettings.DriveLetter = volumeSettings.OldDriveLetter = RegistryService.GetValue("DiskDrive",
                                                                                                   volumeSettings
                                                                                                       .DriveLetter);
            // Through the Adapter, 262145 pages read back as 1024 MB and the remainder is dropped.
            adapter.SizeIn4KPages = RegistryService.GetValue("SizeIn4kPages", adapter.SizeIn4KPages);
            volumeSettings.DoNotCompress = RegistryService.GetValue("DoNotCompressImage", volumeSettings.DoNotCompress);
            volumeSettings.DoNotCreateBackupFile = RegistryService.GetValue("NoBackupFile",
                                                                            volumeSettings.DoNotCreateBackupFile);
            volumeSettings.FileSystem = volumeSettings.OldFileSystem = RegistryService.GetValue("DiskFormatFAT32",
                                                                                                volumeSettings.
                                                                                                    FileSystem);
            // UserDiskFormat overrides DiskFormatFAT32 when present; when it is missing, the value
            // just read from DiskFormatFAT32 is kept.
            volumeSettings.FileSystem = volumeSettings.OldFileSystem = RegistryService.GetValue("UserDiskFormat",
                                                                                                volumeSettings.
                                                                                                    FileSystem);
            // With V44FeaturesVisible the loaded file system is replaced by NTFS, whatever was
            // stored.
            if (License.V44FeaturesVisible)
            {
                volumeSettings.FileSystem = volumeSettings.OldFileSystem = FormatFileSystem.NTFS;
            }

            // With V44FeaturesVisible the stored load mode is ignored: a licensed copy gets 2,
            // load in the background, otherwise 1, load at startup but not in the background.
            if (License.V44FeaturesVisible)
            {
                if (License.IsLicensed)
                {
                    adapter.LoadImageOnStart = 2;
                }
                else
                {
                    adapter.LoadImageOnStart = 1;
                }
            }
            else
            {
                adapter.LoadImageOnStart = RegistryService.GetValue("LoadImageOnStart", adapter.LoadImageOnStart);
            }

            volumeSettings.SaveAtShutdown = RegistryService.GetValue("SaveImageOnExit", volumeSettings.SaveAtShutdown);
            volumeSettings.SetDiskLabel = volumeSettings.OldSetDiskLabel = RegistryService.GetValue("UseDiskLabel",
                                                                                                     volumeSettings.
                                                                                                         SetDiskLabel);
            volumeSettings.UseHighMemory = RegistryService.GetValue("UseExcludedMemory", volumeSettings.UseHighMemory);
            // The key read here depends on SaveAtShutdown and BackgroundUpdate, so both must be
            // loaded before this line.
            adapter.ImageFile = RegistryService.GetValue(
                (volumeSettings.SaveAtShutdown || volumeSettings.BackgroundUpdate) ? "SaveImageFile" : "LoadImageFile",
                adapter.ImageFile);
        }

        #endregion

        /// <summary>
        /// Converts between the settings object's fields and the encoded forms the registry values
        /// use; it holds no state of its own beyond the wrapped settings.
        /// </summary>
        private class Adapter
        {
            private readonly IVolumeSettings _volumeSettings;

            public Adapter(IVolumeSettings volumeSettings)
            {
                _volumeSettings = volumeSettings;
            }

            /// <summary>
            /// Encodes 0 for no load at startup, 1 for load at startup not in the background, and 2
            /// for load in the background. On set, any nonzero value enables loading and any value
            /// above 1 enables background loading, so 3 reads back as 2.
            /// </summary>
            public int LoadImageOnStart
            {
                get
                {
                    if (!_volumeSettings.LoadAtStartup)
                    {
                        return 0;
                    }
                    if (!_volumeSettings.LoadInBackground)
                    {
                        return 1;
                    }
                    return 2;
                }
                set
                {
                    _volumeSettings.LoadAtStartup = (value != 0);
                    _volumeSettings.LoadInBackground = (value > 1);
                }
            }

            public uint SizeIn4KPages
            {
                get { return _volumeSettings.DiskMegabytes*DiskPagesPerMByte; }

                set { _volumeSettings.DiskMegabytes = _volumeSettings.OldDiskMegabytes = value/DiskPagesPerMByte; }
            }

            public string ImageFile
            {
                get { return ToAbsPath(_volumeSettings.ImagePath); }
                set { _volumeSettings.ImagePath = FromAbsPath(value); }
            }
        }
    }
}
