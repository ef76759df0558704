// Stand-in for Windows' driver store (%SystemRoot%\System32\DriverStore), which does not exist here: the packages' .inf files in the state folder; pnputil.exe compiles this file too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Renrimex.Utilities
{
    /// <summary>The driver store: the driver packages' .inf files, published as oem&lt;N&gt;.inf in the state folder's driverstore.</summary>
    internal static class DriverStore
    {
        /// <summary>The folder of the stand-in's state: $RAMDISK_WINDOWS_STATE, else windows-state beside the program.</summary>
        public static string StateFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("RAMDISK_WINDOWS_STATE");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "windows-state");
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string Folder
        {
            get
            {
                var folder = Path.Combine(StateFolder, "driverstore");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The published names, in the order of their numbers.</summary>
        public static IEnumerable<string> PublishedNames()
        {
            return Directory.GetFiles(Folder, "oem*.inf").Select(Path.GetFileName).OrderBy(Number);
        }

        /// <summary>Adds the package, unless the store holds the same one already; returns its published name.</summary>
        public static string Add(string infFilePath)
        {
            var content = File.ReadAllBytes(infFilePath);
            var names = PublishedNames().ToList();
            var same = names.FirstOrDefault(name => File.ReadAllBytes(Path.Combine(Folder, name)).SequenceEqual(content));
            if (same != null)
            {
                return same;
            }

            var published = "oem" + (names.Count == 0 ? 0 : names.Max(Number) + 1) + ".inf";
            File.WriteAllBytes(Path.Combine(Folder, published), content);
            return published;
        }

        /// <summary>A value of the package's [Version] section (Class, Provider, DriverVer), its %strings% resolved; null when missing.</summary>
        public static string ReadVersion(string publishedName, string name)
        {
            var version = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> section = null;
            foreach (var rawLine in File.ReadAllLines(Path.Combine(Folder, publishedName)))
            {
                var line = Regex.Replace(rawLine, "^((?:[^;\"]|\"[^\"]*\")*);.*$", "$1").Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    var title = line.Trim('[', ']').Trim();
                    section = title.Equals("Version", StringComparison.OrdinalIgnoreCase) ? version : title.Equals("Strings", StringComparison.OrdinalIgnoreCase) ? strings : null;
                }
                else if (section != null && line.IndexOf('=') > 0)
                {
                    section[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim().Trim('"');
                }
            }

            string value;
            return version.TryGetValue(name, out value)
                ? Regex.Replace(value, "%([^%]+)%", match => strings.TryGetValue(match.Groups[1].Value, out var text) ? text : match.Value)
                : null;
        }

        private static int Number(string publishedName)
        {
            int number;
            return int.TryParse(publishedName.Substring(3, publishedName.Length - 7), out number) ? number : -1;
        }
    }
}
