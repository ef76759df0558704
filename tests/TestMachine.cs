using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Renrimex.RAMDisk.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renrimex.RAMDisk.Tests
{
    /// <summary>
    /// A machine of its own for one test: a temporary folder holding Mono's registry, the Windows stand-in's state,
    /// the event log and the user's settings; <see cref="Run"/> and <see cref="Type"/> start the program there as a user does.
    /// </summary>
    public sealed class TestMachine : IDisposable
    {
        /// <summary>
        /// RAMDisk.exe is started from here, and this folder is also put first on the PATH of every
        /// run.
        /// </summary>
        public static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The machine of the tests that compose the program in this process: Mono reads its registry's folder only once.</summary>
        private static readonly Lazy<TestMachine> InProcess = new Lazy<TestMachine>(() =>
        {
            var machine = new TestMachine();
            // The variables must be set before anything in this process reads them, because Mono
            // reads its registry folder only once.
            foreach (var variable in machine.Environment)
            {
                System.Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }
            // Relative paths of the composed program, and the tests' own files under the current
            // folder, land inside this machine's folder.
            System.Environment.CurrentDirectory = machine.Folder;
            // This machine is shared by every in-process test, so its folder is deleted only when
            // the domain unloads.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => machine.Dispose();
            return machine;
        });

        public TestMachine()
        {
            // A fresh GUID gives each machine its own folder, so runs never see each other's
            // registry, state or images.
            Folder = Path.Combine(Path.GetTempPath(), "ramdisk-test-" + Guid.NewGuid().ToString("N"));
            // Only the state and home folders are made here; the registry folder appears when
            // something is first written to it.
            Directory.CreateDirectory(State);
            Directory.CreateDirectory(Path.Combine(Folder, "home"));
        }

        public string Folder { get; private set; }

        public string State => Path.Combine(Folder, "state");

        public string RegistryFolder => Path.Combine(Folder, "registry");

        /// <summary>The default image file, C:\RAMDisk.img made absolute in the current folder.</summary>
        public string ImagePath => Path.Combine(Folder, "C:\\RAMDisk.img");

        /// <summary>
        /// A new dictionary on each read. HOME, XDG and TMP keep the user's settings and temporary
        /// files inside the folder.
        /// </summary>
        public IDictionary<string, string> Environment => new Dictionary<string, string>
        {
            { "MONO_REGISTRY_PATH", RegistryFolder },
            { "RAMDISK_WINDOWS_STATE", State },
            { "MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog") },
            { "HOME", Path.Combine(Folder, "home") },
            { "XDG_CONFIG_HOME", Path.Combine(Folder, "home", ".config") },
            { "XDG_DATA_HOME", Path.Combine(Folder, "home", ".local", "share") },
            { "TMP", Folder },
            { "PATH", BinFolder + Path.PathSeparator + System.Environment.GetEnvironmentVariable("PATH") }
        };

        /// <summary>Runs <c>mono RAMDisk.exe args</c>, with what the user types as its standard input.</summary>
        public (int ExitCode, string Output, string Error) Type(string input, params string[] args)
        {
            // Only the program path is quoted; each argument is passed as written, so one holding
            // a space arrives as several.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, "RAMDisk.exe") + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var variable in Environment)
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (var process = Process.Start(start))
            {
                // Standard error is drained in the background before input is written and output
                // is read, so a full pipe cannot block the child.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                // Closing input lets a program that reads the keyboard see its end instead of
                // waiting.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                // 120000 ms is two minutes.
                Assert.True(process.WaitForExit(120000), "RAMDisk.exe did not end");
                return (process.ExitCode, output, error.Result);
            }
        }

        public (int ExitCode, string Output, string Error) Run(params string[] args)
        {
            return Type(string.Empty, args);
        }

        /// <summary>
        /// The program's parts, composed in this process as Program.Main composes them, on the in-process machine with the
        /// driver removed and its settings deleted.
        /// </summary>
        public static Cli Compose()
        {
            var machine = InProcess.Value;
            // With false, a missing key is not an error, so the first test can start from nothing
            // too.
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\RAMDiskVE", false);
            // Deleting and recreating the folder leaves the driver's state empty.
            Directory.Delete(machine.State, true);
            Directory.CreateDirectory(machine.State);
            File.Delete(machine.ImagePath);
            var cli = new Cli();
            cli.Initialize();
            return cli;
        }

        /// <summary>Writes a DWORD of the driver's Parameters into this machine's registry, as a saved setting.</summary>
        public void SetParameter(string name, int value)
        {
            // The key path in lower case under LocalMachine, as the registry folder lays it out.
            var folder = Path.Combine(RegistryFolder, "LocalMachine", "system", "currentcontrolset", "services", "ramdiskve", "parameters");
            var file = Path.Combine(folder, "values.xml");
            Directory.CreateDirectory(folder);
            var values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            // An earlier value of the same name is removed, so the file holds one value per name.
            values.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "int"), value));
            values.Save(file);
        }

        public void Dispose()
        {
            // Recursive: the whole machine goes, registry and images included.
            Directory.Delete(Folder, true);
        }
    }
}
