// Stand-in for Windows' disk and volume management (Disk Management, format, mount points, known folders), which does not exist here: it acts on the stand-in driver's disk.
using System;
using System.Collections;
using System.IO;

namespace Renrimex.Utilities
{
    /// <summary>Finds the RAMDisk among Windows' disks and acts on it; answers about drive letters and folders.</summary>
    public static class SystemUtilities
    {
        /// <summary>
        ///     Finds the running RAMDisk of the device (\\.\RamDiskVE) and formats it with NTFS, the label and the drive letter ("R:"),
        ///     noting whether a TEMP folder is wanted on it; true when it was found and formatted.
        /// </summary>
        public static bool FindRAMDiskAndFormat(string diskLabel, string driveLetter, string deviceName, bool createTempDir)
        {
            if (!IsRunningDisk(deviceName))
            {
                return false;
            }

            RamDiskDriver.WriteBootSector("NTFS", diskLabel);
            Machine.Update(
                s =>
                {
                    s.Label = diskLabel ?? string.Empty;
                    s.Letter = RamDiskDriver.DriveLetter(driveLetter);
                    s["TempDir"] = createTempDir ? "1" : "0";
                });
            return true;
        }

        /// <summary>Finds the running RAMDisk of the device (\\.\RamDiskVE) and takes it offline (its volume loses its drive letter).</summary>
        public static void FindRAMDiskAndTakeItOffline(string deviceName)
        {
            if (IsRunningDisk(deviceName))
            {
                Machine.Update(s => s.Offline = true);
            }
        }

        /// <summary>The user's Downloads folder.</summary>
        public static string FindDownloadsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>The drive letters ("D:" to "Z:") that no volume uses: C: is the system's, and the running RAMDisk's letter is in use.</summary>
        public static ArrayList GetAllAvailableLogicalDriveLetters()
        {
            var state = Machine.Read();
            var used = state.Running && !state.Offline ? state.Letter : string.Empty;
            var letters = new ArrayList();
            for (var letter = 'D'; letter <= 'Z'; letter++)
            {
                if (letter + ":" != used)
                {
                    letters.Add(letter + ":");
                }
            }

            return letters;
        }

        private static bool IsRunningDisk(string deviceName)
        {
            var state = Machine.Read();
            return state.Running && !state.Offline && string.Equals(deviceName, @"\\.\" + state.Service, StringComparison.OrdinalIgnoreCase);
        }
    }
}
