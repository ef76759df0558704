// Stand-in for the Windows machine's device and driver state (kept by Windows' PnP manager and the kernel), which does not exist here: a state folder holds it between runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.Utilities
{
    /// <summary>The files of the state folder, the registry's service keys and the System event log.</summary>
    internal static class Machine
    {
        public const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        public const string DiskFile = "disk.bin";
        public const string DriversFolder = "drivers";
        private const string StateFile = "device-state.txt";

        /// <summary>Guards the state file against the other threads of this process.</summary>
        public static readonly object Sync = new object();

        public static string PathOf(string name)
        {
            return Path.Combine(DriverStore.StateFolder, name);
        }

        public static DeviceState Read()
        {
            lock (Sync)
            {
                var state = new DeviceState();
                var path = PathOf(StateFile);
                foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                {
                    var equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        state[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }

                return state;
            }
        }

        /// <summary>Reads, changes and writes back the state; the file is replaced, so that other processes never read half of it.</summary>
        public static DeviceState Update(Action<DeviceState> change)
        {
            lock (Sync)
            {
                var state = Read();
                change(state);
                var path = PathOf(StateFile);
                var temporary = path + "." + Process.GetCurrentProcess().Id + ".tmp";
                File.WriteAllLines(temporary, state.Select(pair => pair.Key + "=" + pair.Value));
                if (File.Exists(path))
                {
                    File.Replace(temporary, path, null);
                }
                else
                {
                    File.Move(temporary, path);
                }

                return state;
            }
        }

        public static RegistryKey OpenServiceKey(string service, string subKey = null)
        {
            return Registry.LocalMachine.OpenSubKey(ServicesKey + service + (subKey == null ? string.Empty : @"\" + subKey));
        }

        public static long GetNumber(RegistryKey key, string name)
        {
            long number;
            return long.TryParse(Convert.ToString(key?.GetValue(name), CultureInfo.InvariantCulture), out number) ? number : 0;
        }

        /// <summary>A path of the driver's parameters, without the NT prefix \??\ that the program writes before it.</summary>
        public static string GetPath(RegistryKey key, string name)
        {
            var path = Convert.ToString(key?.GetValue(name) ?? string.Empty, CultureInfo.InvariantCulture);
            return path.StartsWith(@"\??\", StringComparison.Ordinal) ? path.Substring(4) : path;
        }

        /// <summary>Writes an event of the driver (source: its service) to the System event log, which never breaks the driver.</summary>
        public static void Log(string source, string message, EventLogEntryType type = EventLogEntryType.Information)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "System");
                }

                EventLog.WriteEntry(source, message, type);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    ///     The device's state, one Name=Value a line in the state file: Device (instance id, empty when none), Service, InfName
    ///     (its package), Running, Session (counts the driver's starts), DiskBytes, Letter, Label, Offline, WorkerPid (the process
    ///     that last reported a task) and, for each task (Load, Save, SaveOnExit), &lt;task&gt;Status and &lt;task&gt;Progress.
    /// </summary>
    internal sealed class DeviceState : Dictionary<string, string>
    {
        public string Device { get { return Text("Device"); } set { this["Device"] = value; } }
        public string Service { get { return Text("Service"); } set { this["Service"] = value; } }
        public string InfName { get { return Text("InfName"); } set { this["InfName"] = value; } }
        public bool Running { get { return Text("Running") == "1"; } set { this["Running"] = value ? "1" : "0"; } }
        public int Session { get { return int.Parse("0" + Text("Session"), CultureInfo.InvariantCulture); } set { this["Session"] = value.ToString(CultureInfo.InvariantCulture); } }
        public long DiskBytes { get { return long.Parse("0" + Text("DiskBytes"), CultureInfo.InvariantCulture); } set { this["DiskBytes"] = value.ToString(CultureInfo.InvariantCulture); } }
        public int WorkerPid { get { return int.Parse("0" + Text("WorkerPid"), CultureInfo.InvariantCulture); } set { this["WorkerPid"] = value.ToString(CultureInfo.InvariantCulture); } }
        public string Letter { get { return Text("Letter"); } set { this["Letter"] = value; } }
        public string Label { get { return Text("Label"); } set { this["Label"] = value; } }
        public bool Offline { get { return Text("Offline") == "1"; } set { this["Offline"] = value ? "1" : "0"; } }

        public DriverTaskStatus GetStatus(string task)
        {
            DriverTaskStatus status;
            return Enum.TryParse(Text(task + "Status"), out status) ? status : DriverTaskStatus.NotTested;
        }

        public double GetProgress(string task)
        {
            return double.Parse("0" + Text(task + "Progress"), CultureInfo.InvariantCulture);
        }

        public void SetTask(string task, DriverTaskStatus status, double progress)
        {
            this[task + "Status"] = status.ToString();
            this[task + "Progress"] = progress.ToString("R", CultureInfo.InvariantCulture);
        }

        private string Text(string name)
        {
            string value;
            return TryGetValue(name, out value) ? value : string.Empty;
        }
    }
}
