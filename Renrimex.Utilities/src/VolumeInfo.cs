using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Renrimex.Utilities
{
    /// <summary> Facts about a disk volume, from Windows' GetVolumeInformation </summary>
    public sealed class VolumeInfo
    {
        private VolumeInfo(uint serialNumber)
        {
            SerialNumber = serialNumber;
        }

        /// <summary> The volume serial number </summary>
        public uint SerialNumber { get; private set; }

        /// <summary> The serial number as Windows shows it, such as "1A2B-3C4D" </summary>
        public string SerialNumberString
        {
            // Example: 0x1A2B3C4D gives "1A2B" from the high 16 bits and "3C4D" from the low 16
            // bits.
            get { return (SerialNumber >> 16).ToString("X4", CultureInfo.InvariantCulture) + "-" + (SerialNumber & 0xFFFF).ToString("X4", CultureInfo.InvariantCulture); }
        }

        /// <summary> The volume that holds Windows </summary>
        /// <exception cref="Win32Exception"> Windows could not read the volume </exception>
        public static VolumeInfo SystemVolumeInfo()
        {
            uint serialNumber, maxComponentLength, flags;
            // GetVolumeInformation needs a root with its trailing backslash, such as "C:\", which
            // GetPathRoot gives.
            var root = Path.GetPathRoot(Environment.SystemDirectory);
            // Null buffers with zero sizes skip the volume name and the file system name.
            if (!NativeMethods.GetVolumeInformation(root, null, 0, out serialNumber, out maxComponentLength, out flags, null, 0))
            {
                // The parameterless Win32Exception takes the last Win32 error, which SetLastError
                // = true preserves.
                throw new Win32Exception();
            }
            return new VolumeInfo(serialNumber);
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
                out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
                StringBuilder fileSystemNameBuffer, int fileSystemNameSize);
        }
    }
}
