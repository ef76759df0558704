using System;
using System.Globalization;
using Microsoft.Win32;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// One registry key, such as <c>HKLM\SYSTEM\CurrentControlSet\Services\RAMDiskVE\Parameters</c>, created when first written
    /// </summary>
    public class RegistryService : IRegistryService
    {
        private readonly RegistryKey _hive;
        private readonly string _subKeyPath;

        /// <param name="keyPath">The key's path, starting with its hive: HKLM (HKEY_LOCAL_MACHINE) or HKCU (HKEY_CURRENT_USER)</param>
        public RegistryService(string keyPath)
        {
            // The path needs at least one backslash. Without one, IndexOf gives -1 and
            // Substring(0, -1) throws ArgumentOutOfRangeException, not the ArgumentException
            // below.
            var separator = keyPath.IndexOf('\\');
            _subKeyPath = keyPath.Substring(separator + 1);
            // The hive name is matched ignoring case: "hklm" works as well as "HKLM".
            switch (keyPath.Substring(0, separator).ToUpperInvariant())
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    _hive = Registry.LocalMachine;
                    break;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    _hive = Registry.CurrentUser;
                    break;
                default:
                    throw new ArgumentException("Unknown registry hive in " + keyPath, "keyPath");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the key exists
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // The key is opened read-only, so this needs no write access.
                using (var key = _hive.OpenSubKey(_subKeyPath))
                {
                    return key != null;
                }
            }
        }

        public void Flush()
        {
            // A missing key is left missing; Flush never creates it.
            using (var key = _hive.OpenSubKey(_subKeyPath, true))
            {
                if (key != null)
                {
                    key.Flush();
                }
            }
        }

        /// <summary>
        /// Writes a bool (as 1 or 0), an enum or an integer as a DWORD
        /// </summary>
        public void SetDWord<T>(string name, T value)
        {
            using (var key = _hive.CreateSubKey(_subKeyPath))
            {
                // Values are widened to long and then cut to 32 bits, so uints above int.MaxValue
                // keep their bits: 4294967295u is stored as -1, which is the DWORD 0xFFFFFFFF. A
                // bool becomes 1 or 0 and an enum becomes its underlying number.
                key.SetValue(name, unchecked((int)Convert.ToInt64(value, CultureInfo.InvariantCulture)), RegistryValueKind.DWord);
            }
        }

        public void SetString(string name, string value)
        {
            using (var key = _hive.CreateSubKey(_subKeyPath))
            {
                // Null is written as an empty string, so reading it back gives "" rather than the
                // default.
                key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Reads a value as <typeparamref name="T"/>, DWORDs also as bools and enums; <paramref name="defaultValue"/> when the value is missing
        /// </summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            object value;
            using (var key = _hive.OpenSubKey(_subKeyPath))
            {
                value = key == null ? null : key.GetValue(name);
            }
            if (value == null)
            {
                return defaultValue;
            }

            // A DWORD comes back as int. Only bool, enum and uint get special handling; other
            // types go through ChangeType.
            if (value is int)
            {
                var dword = (int)value;
                if (typeof(T) == typeof(bool))
                {
                    return (T)(object)(dword != 0);
                }
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.ToObject(typeof(T), dword);
                }
                // This reverses the bit cut in SetDWord: a stored -1 reads back as 4294967295.
                if (typeof(T) == typeof(uint))
                {
                    return (T)(object)unchecked((uint)dword);
                }
            }
            // Values that ChangeType cannot convert throw InvalidCastException or FormatException
            // instead of returning the default.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Nothing is held: the key is opened for each read or write, as another part may delete and recreate it meanwhile
        /// </summary>
        public void Dispose()
        {
        }
    }
}
