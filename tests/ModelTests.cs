using System.Linq;
using Renrimex.RAMDisk.Interfaces.Models;
using Xunit;

namespace Renrimex.RAMDisk.Tests
{
    /// <summary>
    /// The rules of the model that the jobs rest on, through the volume and settings the program composes.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Flattens a volume's errors to their messages so a test can look for one text.
        /// </summary>
        private static string[] Errors(IVolume volume) => volume.Errors.Select(e => e.Message).ToArray();

        [Fact]
        public void VolumeSizeIsRoundedToItsIncrementAndBoundedByTheUnlicensedMaximum()
        {
            var volume = TestMachine.Compose().Driver.DefaultVolume;

            // The increment grows with the size: 1000 and 2048 MB give 1 and 2, 3072 gives 3 and
            // 4000 gives 4.
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, new uint[] { 1000, 2048, 3072, 4000 }.Select(volume.IncrementForDiskMegabytes));
            volume.DiskMegabytes = 2049;
            Assert.Equal(2049u, volume.DiskMegabytes);
            // At 2049 MB the step is 3, so 2050 is off the step and the size stays at 2049.
            volume.DiskMegabytes = 2050;
            Assert.Equal(2049u, volume.DiskMegabytes);
            Assert.Equal(3u, volume.DiskMegabytesIncrement);

            // The maximum is 1023 MB, so the 2049 MB set above already carries the range error, as
            // does 5 MB below the 6 MB minimum.
            Assert.Equal(1023u, volume.MaxDiskMegabytes);
            Assert.Contains("Disk size must be between 6MB and 1023MB", Errors(volume));
            volume.DiskMegabytes = 5;
            Assert.Contains("Disk size must be between 6MB and 1023MB", Errors(volume));
            volume.DiskMegabytes = 1023;
            Assert.DoesNotContain("Disk size must be between 6MB and 1023MB", Errors(volume));
        }

        [Fact]
        public void DiskLabelsFollowTheFileSystemsRules()
        {
            var volume = TestMachine.Compose().Driver.DefaultVolume;
            volume.SetDiskLabel = true;

            // FAT32 allows 11 characters: "RAMDISK 123" has 11 and passes, "RAMDISK 1234" has 12
            // and fails; the asterisk in "RAM*DISK" is its fourth character, reported at position
            // 4.
            volume.FileSystem = FormatFileSystem.FAT32;
            volume.DiskLabel = "RAMDISK 123";
            Assert.True(string.IsNullOrEmpty(volume["DiskLabel"]));
            volume.DiskLabel = "RAMDISK 1234";
            Assert.Equal("Disk Label too long (limit is 11 characters)", volume["DiskLabel"]);
            volume.DiskLabel = "RAM*DISK";
            Assert.StartsWith("Invalid character", volume["DiskLabel"]);
            Assert.EndsWith("at position 4", volume["DiskLabel"]);

            // Under NTFS the same "RAM*DISK" label passes and the limit rises to 32 characters, so
            // 33 fails; with SetDiskLabel false the label is not checked at all.
            volume.FileSystem = FormatFileSystem.NTFS;
            Assert.True(string.IsNullOrEmpty(volume["DiskLabel"]));
            volume.DiskLabel = new string('x', 33);
            Assert.Equal("Disk Label too long (limit is 32 characters)", volume["DiskLabel"]);
            volume.SetDiskLabel = false;
            Assert.True(string.IsNullOrEmpty(volume["DiskLabel"]));
        }

        [Fact]
        public void SavedSettingsTellWhichChangesNeedARefreshOrARestart()
        {
            // LoadAtStartup is turned off before the snapshot; SameSettings must hold right after
            // SavedVolumeSettings copies the volume.
            var volume = TestMachine.Compose().Driver.DefaultVolume;
            volume.LoadAtStartup = false;
            var saved = new SavedVolumeSettings(volume);
            Assert.True(saved.SameSettings(volume));

            // A longer autosave interval needs only a refresh, while a larger size needs a
            // restart; CopyFrom re-bases the snapshot before each change so only that change is
            // compared.
            volume.AutoSaveIntervalSeconds += 60;
            Assert.False(saved.SameSettings(volume));
            Assert.True(saved.NeedRefresh(volume));
            Assert.False(saved.NeedRestart(volume));

            saved.CopyFrom(volume);
            volume.DiskMegabytes = saved.DiskMegabytes + 10;
            Assert.False(saved.NeedRefresh(volume));
            Assert.True(saved.NeedRestart(volume));

            saved.CopyFrom(volume);
            volume.DiskLabel = "OTHER";
            Assert.False(saved.SameSettings(volume));
            // Whether a new label needs a restart follows SetDiskLabel.
            Assert.Equal(volume.SetDiskLabel, saved.NeedRestart(volume));
        }

        [Fact]
        public void VolumeSettingsRoundTripThroughTheRegistry()
        {
            var cli = TestMachine.Compose();
            var volume = cli.Driver.DefaultVolume;
            var path = @"HKLM\SYSTEM\CurrentControlSet\Services\RAMDiskVE";
            volume.DiskMegabytes = 512;
            volume.DiskLabel = "SCRATCH";
            volume.SetDiskLabel = true;
            volume.DriveLetter = "R:";
            volume.SaveAtShutdown = true;
            volume.ImagePath = "/tmp/scratch.img";

            // Snapshots the edited settings so the values read back from the registry can be
            // compared with them.
            var saved = new SavedVolumeSettings(volume);

            using (var repo = RegistryVolumeSettingsRepo.GetDefaultVolumeRepo(cli.ApplicationServices, path))
            {
                repo.Save(volume);
                // Resetting to defaults before loading shows that the load, not the earlier edits,
                // restored the values.
                volume.SetToDefaults();
                Assert.False(saved.SameSettings(volume));
                repo.Load(volume);
            }

            Assert.True(saved.SameSettings(volume));
            // Loading also fills the Old values from the stored settings.
            Assert.Equal(512u, volume.OldDiskMegabytes);
            Assert.Equal("R:", volume.OldDriveLetter);
            // 512 MB is stored as 512 * 256 = 131,072 pages of 4 KiB, and the image path is stored
            // with a \??\ prefix.
            Assert.Equal(512 * 256, new RegistryService(path + @"\Parameters").GetValue("SizeIn4kPages", 0));
            Assert.Equal(@"\??\/tmp/scratch.img", new RegistryService(path + @"\Parameters").GetValue("LoadImageFile", ""));
        }
    }
}
