/*
 * Builds a support archive on the user's desktop. The archive is a zip package holding a text
 * report of environment, license and hardware details, copies of log, config and license files, a
 * .reg export of selected registry keys, and the supplied event log entries.
 * GenerateSupportInformation opens one package and calls each gathering method in a fixed chain.
 * Each method returns label/value pairs, and most of them also write their own parts into that
 * shared package. The collected pairs are then written as aligned columns into report.txt, last,
 * while the package is still open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.Utilities;
using Microsoft.Win32;

namespace Renrimex.RAMDisk
{
    internal class SupportInformation
    {
        /// <summary>
        /// Reads the license, branding and platform objects from the services once and keeps them
        /// for the gathering methods; a null applicationServices throws NullReferenceException at
        /// the first property read.
        /// </summary>
        internal SupportInformation(IApplicationServices applicationServices, ReadOnlyCollection<IEventLogEntry> eventLogEntries)
        {
            ApplicationServices = applicationServices;
            License = ApplicationServices.License;
            Branding = ApplicationServices.Branding;
            Platform = ApplicationServices.Platform;
            EventLogEntries = eventLogEntries;
        }

        /// <summary>
        /// Written to EventLog.txt in collection order; this class never reads the system event log
        /// itself.
        /// </summary>
        private ReadOnlyCollection<IEventLogEntry> EventLogEntries { get; set; }

        private IPlatformDetails Platform { get; set; }

        private IBranding Branding { get; set; }

        private ILicense License { get; set; }

        private IApplicationServices ApplicationServices { get; set; }

        /// <summary>
        /// Returns only the zip file name, not its full path; the file itself goes to the current
        /// user's desktop folder.
        /// </summary>
        internal string GenerateSupportInformation()
        {
            var provider = CultureInfo.InvariantCulture;

            // The invariant culture keeps the timestamp digits fixed; the name has one-second
            // resolution, so two runs in the same second get the same name and FileMode.Create
            // overwrites the earlier archive.
            var zipFileName = string.Format(provider, "{0} Support {1:yyyy-MM-dd HHmmss}.zip", Branding.AppName, DateTime.Now);
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), zipFileName);

            using (var package = Package.Open(filePath, FileMode.Create))
            {
                // Each method runs as its call is evaluated in this chain, so parts are added in
                // this order; ToList gathers every pair before report.txt is created.
                var details = ReportDetails(provider)
                    .Concat(LicenseDetails(provider, package))
                    .Concat(HardwareDetails(provider))
                    .Concat(AddLogs(package))
                    .Concat(AddConfigs(package))
                    .Concat(AddRegistry(package))
                    .Concat(AddEvents(provider, package))
                    .ToList();

                var part = NewPart(package, "report.txt", "text/plain");
                using (var stream = new StreamWriter(part.GetStream()))
                {
                    // The list is never empty because ReportDetails always contributes pairs, so
                    // Max cannot throw here; a longest label of 17 characters gives "{0,-17} :
                    // {1}", padding "Date" with 13 spaces.
                    var maxLength = details.Max(t => t.Item1.Length);
                    var format = "{0,-" + maxLength + "} : {1}";
                    foreach (var detail in details)
                    {
                        stream.WriteLine(format, detail.Item1, detail.Item2);
                    }
                }
            }

            return zipFileName;
        }

        /// <summary>
        /// Builds one combined System line, then adds one entry per processor, memory module and
        /// display adapter, each labelled with its Id.
        /// </summary>
        private IEnumerable<Tuple<string, string>> HardwareDetails(IFormatProvider provider)
        {
            var hw = ApplicationServices.HWInfo;

            var details = new TupleList<string, string>
            {
                { "Have HW Info", hw.Initialized.ToString(provider) }
            };

            if (hw.InitializationError != null)
            {
                details.Add("HW Info Error", hw.InitializationError.ToString());
            }

            var system = hw.SystemInfo.ToString();
            // Replace inserts the extra text before every '>' in the system text; for example
            // "<Board>" with network "NIC" becomes "<Board NIC>". Later insertions land after
            // earlier ones, so the order is network, serial number, graphics.
            if (system.Length > 0 && hw.NetworkInterfaceInfo.ToString().Length > 0)
            {
                system = system.Replace(">", " " + hw.NetworkInterfaceInfo + ">");
            }

            if (system.Length > 0 && hw.ComputerSerialNoInfo.ToString().Length > 0)
            {
                system = system.Replace(">", " " + hw.ComputerSerialNoInfo + ">");
            }

            if (system.Length > 0 && hw.GraphicsInfo.ToString().Length > 0)
            {
                system = system.Replace(">", " " + hw.GraphicsInfo + ">");
            }

            details.Add("System", system);

            details.AddRange(hw.ProcessorInfo.Select(i => new Tuple<string, string>("Processor " + i.Id, i.ToString())));
            details.AddRange(hw.MemoryModuleInfo.Select(i => new Tuple<string, string>("SPD " + i.Id, i.ToString())));

            details.AddRange(hw.DisplayAdapterInfo.Select(i => new Tuple<string, string>("Display " + i.Id, i.ToString())));

            return details;
        }

        /// <summary>
        /// Writes each event as a block of time, type, source and wrapped message lines followed by
        /// a blank line; with no entries the part is still created and listed.
        /// </summary>
        private IEnumerable<Tuple<string, string>> AddEvents(IFormatProvider provider, Package package)
        {
            var part = NewPart(package, "EventLog.txt", "text/plain");
            using (var stream = new StreamWriter(part.GetStream()))
            {
                foreach (var entry in EventLogEntries)
                {
                    // Converts to UTC before the "r" (RFC 1123) format, which labels the time GMT
                    // without converting it.
                    stream.WriteLine("Time:    {0}", entry.TimeGenerated.ToUniversalTime().ToString("r", provider));
                    stream.WriteLine("Type:    {0}", entry.EntryType);
                    stream.WriteLine("Source:  {0}", entry.Source);
                    var prefix = "Message:";
                    var nextPrefix = new string(' ', prefix.Length);
                    // The wrap width is 78 - 8 = 70; the first line gets "Message:" and later
                    // lines get eight spaces, so the text columns line up.
                    foreach (var line in StringUtilities.WordWrap(entry.Message, 78 - prefix.Length))
                    {
                        stream.WriteLine("{0} {1}", prefix, line);
                        prefix = nextPrefix;
                    }

                    stream.WriteLine();
                }
            }

            return
                new TupleList<string, string>
                    {
                        { "Events", "EventLog.txt" }
                    };
        }

        /// <summary>
        /// Exports the listed keys as a .reg text file named after the application; keys that don't
        /// exist are skipped because OpenSubKey returns null for them.
        /// </summary>
        private IEnumerable<Tuple<string, string>> AddRegistry(Package package)
        {
            var zipPath = Branding.AppName + ".reg";
            var part = NewPart(package, zipPath, "text/plain");
            using (var stream = new StreamWriter(part.GetStream()))
            {
                // The header line must come first for the file to be read as a version 5 registry
                // export.
                stream.WriteLine("Windows Registry Editor Version 5.00");
                stream.WriteLine();

                // Requests the 64-bit view explicitly, so a 32-bit process reads the listed paths
                // without WOW64 redirection, and the Wow6432Node path names the 32-bit copy
                // directly.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    string[] keys =
                    {
                        @"SYSTEM\CurrentControlSet\Services\EventLog\System\RAMDiskXP",
                        @"SYSTEM\CurrentControlSet\Services\EventLog\System\RAMDiskVE",
                        @"SYSTEM\CurrentControlSet\Services\RAMDiskXP",
                        @"SYSTEM\CurrentControlSet\Services\RAMDiskVE",
                        @"SOFTWARE\Renrimex\RAMDisk",
                        @"SOFTWARE\Wow6432Node\Renrimex\RAMDisk"
                    };
                    foreach (var keyPath in keys)
                    {
                        using (var sk = hklm.OpenSubKey(keyPath))
                        {
                            DumpRegistryKey(sk, stream);
                        }
                    }
                }
            }

            return new TupleList<string, string> {{"Registry", zipPath}};
        }

        /// <summary>
        /// Writes the key depth-first: a bracketed full name, its values in .reg syntax, a blank
        /// line, then each subkey recursively. A null key writes nothing.
        /// </summary>
        private static void DumpRegistryKey(RegistryKey sk, TextWriter stream)
        {
            if (sk == null)
            {
                return;
            }

            stream.WriteLine("[{0}]", sk.Name);

            foreach (var valueName in sk.GetValueNames())
            {
                // DoNotExpandEnvironmentNames keeps %VAR% references literal, so expandable
                // strings are exported as stored.
                var value = sk.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                var wrappable = true;
                string valueStr;
                switch (sk.GetValueKind(valueName))
                {
                    case RegistryValueKind.String:
                        // Backslashes are doubled before quotes are escaped so the quote's added
                        // backslash is not doubled again: C:\a"b becomes "C:\\a\"b". The value is
                        // not wrapped because WrapLine splits at commas, and a comma inside the
                        // text would break the quoted value.
                        valueStr = "\"" + value.ToString().Replace(@"\", @"\\").Replace("\"", "\\\"") + "\"";
                        wrappable = false;
                        break;
                    case RegistryValueKind.DWord:
                        // Eight lowercase hex digits, e.g. 255 gives dword:000000ff and -1 gives
                        // dword:ffffffff.
                        valueStr = string.Format(CultureInfo.InvariantCulture, "dword:{0:x8}", value);
                        break;
                    case RegistryValueKind.ExpandString:
                        valueStr = "hex(2):" + EncodeString((string)value);
                        break;
                    case RegistryValueKind.MultiString:
                        var strings = (string[])value;
                        // Each string is encoded with its own two-byte terminator plus a comma,
                        // and the list ends with four zero bytes; an empty array yields
                        // hex(7):00,00,00,00.
                        valueStr = "hex(7):" + string.Concat(strings.Select(s => EncodeString(s) + ",")) + "00,00,00,00";
                        break;
                    case RegistryValueKind.Binary:
                        // e.g. bytes {1, 171} give hex:01,ab.
                        valueStr = "hex:" + EncodeBytes((byte[])value);
                        break;
                    default:
                        // Other kinds, such as QWord, are skipped and produce no line.
                        continue;
                }

                // An empty name is the key's default value, which .reg syntax writes as @.
                if (string.IsNullOrEmpty(valueName))
                {
                    valueStr = "@=" + valueStr;
                }
                else
                {
                    valueStr = "\"" + valueName + "\"=" + valueStr;
                }
                
                if (wrappable)
                {
                    valueStr = WrapLine(valueStr);
                }

                stream.WriteLine(valueStr);
            }

            stream.WriteLine();

            foreach (var subKeyName in sk.GetSubKeyNames())
            {
                using (var subKey = sk.OpenSubKey(subKeyName))
                {
                    DumpRegistryKey(subKey, stream);
                }
            }
        }

        /// <summary>
        /// Keeps each physical line within 78 characters where possible. It splits after the last
        /// comma at or before index 77, or else after the first comma after it. Each continuation
        /// ends with a backslash and a bare "\n" and starts with two spaces. The remainder is
        /// wrapped recursively.
        /// </summary>
        private static string WrapLine(string valueStr)
        {
            if (valueStr.Length <= 78)
            {
                return valueStr;
            }

            var wrap = valueStr.LastIndexOf(',', 77);
            if (wrap < 0)
            {
                wrap = valueStr.IndexOf(',', 77);
            }

            // With no comma, or a comma only at the very end, splitting would leave nothing to
            // continue, so the line stays long.
            if (wrap < 0 || wrap == valueStr.Length - 1)
            {
                return valueStr;
            }

            // Moves past the comma so it stays on the first line; a comma at index 74 gives a
            // 75-character first piece.
            wrap += 1;

            return valueStr.Substring(0, wrap) + "\\\n" + WrapLine("  " + valueStr.Substring(wrap));
        }

        private static string EncodeBytes(IEnumerable<byte> bytes)
        {
            return string.Join(",", bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
        }

        private static string EncodeString(string value)
        {
            // Encoding.Unicode is UTF-16 little-endian, so "Hi" becomes 48,00,69,00,00,00
            // including the two-byte terminator.
            return EncodeBytes(Encoding.Unicode.GetBytes(value)) + ",00,00";
        }

        /// <summary>
        /// Searches the process's current directory, not the executable's folder, and stores
        /// matches under configs as "Config 1", "Config 2" and so on.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> AddConfigs(Package package)
        {
            return AddFiles(package, Environment.CurrentDirectory, "*.config", "configs", "Config", "text/plain");
        }

        private IEnumerable<Tuple<string, string>> AddLogs(Package package)
        {
            // Flushes first so buffered log entries reach the files before they are copied; "logs"
            // is resolved relative to the current directory.
            ApplicationServices.LogManager.Flush();
            return AddFiles(package, "logs", "*", "logs", "Log", "text/plain");
        }

        /// <summary>
        /// Adds the license fields only when licensed, but always tries to copy the license file.
        /// </summary>
        private IEnumerable<Tuple<string, string>> LicenseDetails(IFormatProvider provider, Package package)
        {
            var details = License.IsLicensed
                ? new TupleList<string, string>
                {
                    { "Licensed to", License.EmailAddress },
                    { "Commercial", License.IsCommercial.ToString(provider) },
                    { "Registered", License.IsRegistered.ToString(provider) },
                    { "Purchase code", License.PurchaseCode },
                    { "Restricted", License.HasRestrictions.ToString(provider) },
                    { "Max MB", License.RestrictDiskMegabytes.ToString() },
                }
                : new TupleList<string, string>();

            // Without a configured path, License.lic is looked up in the current directory; the
            // entry is added only when the copy succeeds, so a missing file just leaves it out.
            var licensePath = License.LicenseFilePath ?? "License.lic";
            if (AddFile(package, "License.lic", licensePath, "application/octet-stream"))
            {
                details.Add("License file", "License.lic");
            }

            return details;
        }

        /// <summary>
        /// Environment variables that are unset come back null and appear blank in the report,
        /// because formatting a null argument writes nothing.
        /// </summary>
        private IEnumerable<Tuple<string, string>> ReportDetails(IFormatProvider provider)
        {
            return new TupleList<string, string>
                {
                    { "Date", DateTime.UtcNow.ToString("r", provider) },
                    { "Product", Branding.BrandedAppName },
                    { "Version", Branding.AppVersionString },
                    { "OS Version", Environment.OSVersion.ToString() },
                    { "CLR Version", Environment.Version.ToString() },
                    { "Working Set", Environment.WorkingSet.ToString(provider) },
                    { "64-bit Process", Environment.Is64BitProcess.ToString(provider) },
                    { "64-bit OS", Environment.Is64BitOperatingSystem.ToString(provider) },
                    { "Interactive", Environment.UserInteractive.ToString(provider) },
                    { "Platform", Platform.PlatformName },
                    { "64-bit", Platform.Is64Bit.ToString(provider) },
                    { "Server", Platform.IsServer.ToString(provider) },
                    { "Physical MB", Platform.PhysicalMemoryMegabytes.ToString(provider) },
                    { "High Mem Supported", Platform.UseHighMemorySupported.ToString(provider) },
                    { "Upper Address Used", Platform.UpperAddressUsedMegabytes.ToString(provider) },
                    { "Upper Mem Avail", Platform.UpperMemoryAvailableMegabytes.ToString(provider) },
                    { "User %TEMP%", Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User) },
                    { "User %TMP%", Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User) },
                    { "Process %TEMP%", Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process) },
                    { "Process %TMP%", Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Process) },
                    { "Machine %TEMP%", Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) },
                    { "Machine %TMP%", Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine) },
                    { "Drives", string.Join(" ", Environment.GetLogicalDrives()) },
                    { "Command Line", Environment.CommandLine },
                    { "Current Directory", Environment.CurrentDirectory },
                    { "System Directory", Environment.SystemDirectory },
                    { "Processor Count", Environment.ProcessorCount.ToString(provider) },
                    { "Page Size", Environment.SystemPageSize.ToString(provider) },
                    { "Is Licensed", License.IsLicensed.ToString(provider) },
                };
        }

        /// <summary>
        /// Turns the relative path into a package part URI; Package.CreatePart throws if a part
        /// with that URI already exists, so each part name must be unique in the archive.
        /// </summary>
        private static PackagePart NewPart(Package package, string partPath, string contentType)
        {
            var part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(partPath, UriKind.Relative)), contentType);
            if (part == null)
            {
                throw new IOException("Unable to create " + partPath);
            }

            return part;
        }

        /// <summary>
        /// The query is lazy, so AddFile copies each file while the foreach runs, and numbering
        /// counts only files actually added. If the second of three files cannot be opened, the
        /// others become "Log 1" and "Log 2". A missing directory yields an empty list.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> AddFiles(Package package, string searchDirectory, string searchPattern, string packageDirectory, string label, string mimeType)
        {
            var directory = new DirectoryInfo(searchDirectory);
            var fileParts = new TupleList<string, string>();
            if (directory.Exists)
            {
                var num = 1;
                var partPaths =
                    directory.EnumerateFiles(searchPattern)
                          .Select(file => new { file, path = packageDirectory == null ? file.Name : Path.Combine(packageDirectory, file.Name) })
                          .Where(b => AddFile(package, b.path, b.file.FullName, mimeType))
                          .Select(b => b.path);
                foreach (var path in partPaths)
                {
                    fileParts.Add(label + " " + num++, path);
                }
            }

            return fileParts;
        }

        private static bool AddFile(Package package, string pathInPackage, string sourcePath, string contentType)
        {
            try
            {
                // FileShare.ReadWrite allows reading files another process still has open for
                // writing. The part is created only after the source opens, so a failed open
                // leaves no empty part.
                using (var source = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var target = NewPart(package, pathInPackage, contentType);
                    using (var stream = target.GetStream())
                    {
                        CopyStream(stream, source);
                    }

                    return true;
                }
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static void CopyStream(Stream target, Stream source)
        {
            var buffer = new byte[4096];
            int count;
            // Copies in 4096-byte chunks until Read returns 0, writing only the bytes actually
            // read in each pass.
            while ((count = source.Read(buffer, 0, 4096)) > 0)
            {
                target.Write(buffer, 0, count);
            }
        }
    }
}
