// Stand-in for Windows' SetupAPI device installation (DevCon, SetupUninstallOEMInf), which does not exist here: the device and its driver store live in the state folder.
using System;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Renrimex.Utilities
{
    /// <summary>Installs and removes the root-enumerated RAMDisk device, and removes driver packages from the driver store.</summary>
    public static class DevCon
    {
        /// <summary>
        ///     Removes the device whose instance id matches the pattern (its driver stops). While the state folder holds a file
        ///     "reboot-required", the device stays and the answer is that a reboot is required.
        /// </summary>
        /// <param name="hardwareIdPattern">The pattern of the instance ids to remove, e.g. ^ROOT\\RENRIMEX_RAMDISK_DEVICES\\</param>
        /// <param name="is64Bit">Whether Windows is 64-bit (which DevCon build to use; no matter here)</param>
        /// <returns>true when a reboot is required to complete the removal</returns>
        /// <exception cref="DeviceControlException">The device could not be removed</exception>
        public static bool RemoveDevice(Regex hardwareIdPattern, bool is64Bit)
        {
            try
            {
                var state = Machine.Read();
                if (state.Device.Length == 0 || !hardwareIdPattern.IsMatch(state.Device))
                {
                    return false;
                }

                if (File.Exists(Machine.PathOf("reboot-required")))
                {
                    return true;
                }

                RamDiskDriver.Stop(state.Service);
                Machine.Update(s => s.Device = string.Empty);
                return false;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is SecurityException)
            {
                throw new DeviceControlException("Unable to remove the device: " + exception.Message, exception);
            }
        }

        /// <summary>
        ///     Adds the driver package to the driver store, installs a device ROOT\&lt;its class&gt;\0000 of the hardware id, creates
        ///     its service (the package's AddService, else the hardware id's last part) and starts the driver.
        /// </summary>
        /// <param name="hardwareId">The hardware id, e.g. *renrimex\RAMDiskVE, which the .inf must name</param>
        /// <param name="infFilePath">The driver package's .inf file</param>
        /// <returns>true when a reboot is required to complete the installation (never here)</returns>
        /// <exception cref="DeviceControlException">The device could not be installed</exception>
        public static bool InstallDevice(string hardwareId, string infFilePath)
        {
            if (!File.Exists(infFilePath))
            {
                throw new DeviceControlException("The driver package " + infFilePath + " does not exist");
            }

            try
            {
                var inf = File.ReadAllText(infFilePath);
                if (inf.IndexOf(hardwareId, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    throw new DeviceControlException("The driver package " + infFilePath + " has no driver for " + hardwareId);
                }

                if (Machine.Read().Device.Length != 0)
                {
                    throw new DeviceControlException("A RAMDisk device is installed already");
                }

                var addService = Regex.Match(inf, @"^\s*AddService\s*=\s*([^,\s]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                var service = addService.Success ? addService.Groups[1].Value : hardwareId.Substring(hardwareId.LastIndexOf('\\') + 1);
                var published = DriverStore.Add(infFilePath);
                Directory.CreateDirectory(Machine.PathOf(Machine.DriversFolder));
                File.WriteAllText(Path.Combine(Machine.PathOf(Machine.DriversFolder), service + ".sys"), "Stand-in for the RAMDisk kernel driver\n");

                using (var serviceKey = Registry.LocalMachine.CreateSubKey(Machine.ServicesKey + service))
                {
                    serviceKey.SetValue("Type", 1, RegistryValueKind.DWord);
                    serviceKey.SetValue("ErrorControl", 1, RegistryValueKind.DWord);
                    serviceKey.SetValue("ImagePath", @"\SystemRoot\System32\drivers\" + service + ".sys", RegistryValueKind.ExpandString);
                    serviceKey.Flush();
                }

                Machine.Update(
                    s =>
                    {
                        s.Device = @"ROOT\" + (DriverStore.ReadVersion(published, "Class") ?? "Unknown").ToUpperInvariant().Replace(' ', '_') + @"\0000";
                        s.Service = service;
                        s.InfName = published;
                    });
                RamDiskDriver.Start(service);
                return false;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is SecurityException)
            {
                throw new DeviceControlException("Unable to install the device: " + exception.Message, exception);
            }
        }

        /// <summary>Removes a driver package (oem&lt;N&gt;.inf, as pnputil -e lists it) from the driver store.</summary>
        /// <param name="publishedName">The package's published name</param>
        /// <param name="force">Whether to remove it even while the installed device uses it</param>
        /// <exception cref="DeviceControlException">The driver store has no such package, or the device uses it</exception>
        public static void UninstallOemInf(string publishedName, bool force)
        {
            var path = Path.Combine(DriverStore.Folder, Path.GetFileName(publishedName ?? string.Empty));
            if (string.IsNullOrEmpty(publishedName) || Path.GetFileName(publishedName) != publishedName || !File.Exists(path))
            {
                throw new DeviceControlException("The driver store holds no package " + publishedName);
            }

            var state = Machine.Read();
            if (!force && state.Device.Length != 0 && string.Equals(state.InfName, publishedName, StringComparison.OrdinalIgnoreCase))
            {
                throw new DeviceControlException("The driver package " + publishedName + " is in use by " + state.Device);
            }

            File.Delete(path);
        }
    }

    /// <summary>A device installation or removal failed.</summary>
    [Serializable]
    public class DeviceControlException : Exception
    {
        /// <summary>Creates the exception with its message.</summary>
        public DeviceControlException(string message)
            : base(message)
        {
        }

        /// <summary>Creates the exception with its message and the exception that caused it.</summary>
        public DeviceControlException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
