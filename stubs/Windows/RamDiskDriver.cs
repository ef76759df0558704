// Stand-in for the RAMDisk kernel driver (RAMDiskVE.sys), which can't run here: it holds the disk's bytes in a file of the state folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.Utilities
{
    /// <summary>
    ///     The driver: it reads its parameters from its service key, keeps the disk, and loads and saves image files on a worker
    ///     thread of the calling process (one task after the other), reporting the tasks Load, Save and SaveOnExit in the state file.
    ///     A task reports only into the start (Session) it belongs to.
    /// </summary>
    internal static class RamDiskDriver
    {
        private const int MetadataLength = 48;
        private static readonly Guid ImageFileFormat2 = new Guid(0x8746ddf4, 0xb44d, 0x4af9, 0x94, 0x2c, 0x75, 0x2f, 0x92, 0xfb, 0x3d, 0xa9);

        // The values that shape the running disk: a settings reload leaves them as the driver started with them.
        private static readonly string[] DiskLayoutValues =
        {
            "SizeIn4kPages", "BootSectType", "DiskFormatFAT32", "UserDiskFormat", "DiskLabel", "DiskDrive", "UseDiskLabel", "MakeTempDir",
            "UseExcludedMemory", "ExclMemStart", "LoadImageOnStart"
        };

        private static Thread _worker;

        /// <summary>Publishes the parameters under Parameters\Active, creates the disk and loads the image, unless the service is disabled.</summary>
        public static void Start(string service)
        {
            using (var serviceKey = Machine.OpenServiceKey(service))
            using (var parameters = Machine.OpenServiceKey(service, "Parameters"))
            {
                var bytes = Machine.GetNumber(parameters, "SizeIn4kPages") * 4096;
                if (Machine.GetNumber(serviceKey, "Start") == 4 || bytes <= 0)
                {
                    Machine.Log(service, "The RAMDisk driver did not start: the service is disabled or has no disk size", EventLogEntryType.Error);
                    return;
                }

                Registry.LocalMachine.DeleteSubKeyTree(Machine.ServicesKey + service + @"\Parameters\Active", false);
                Publish(service, parameters, true);
                using (var disk = new FileStream(Machine.PathOf(Machine.DiskFile), FileMode.Create))
                {
                    disk.SetLength(bytes);
                }

                var label = Machine.GetNumber(parameters, "UseDiskLabel") != 0 ? Convert.ToString(parameters.GetValue("DiskLabel")) : string.Empty;
                var state = Machine.Update(
                    s =>
                    {
                        s.Running = true;
                        s.Session++;
                        s.DiskBytes = bytes;
                        s.Letter = DriveLetter(Convert.ToString(parameters.GetValue("DiskDrive")));
                        s.Label = label;
                        s.Offline = false;
                        foreach (var task in new[] { "Load", "Save", "SaveOnExit" })
                        {
                            s.SetTask(task, DriverTaskStatus.NotTested, 0.0);
                        }
                    });
                Machine.Log(service, string.Format("RAMDisk started: {0} MB disk", bytes >> 20));
                var loadMode = Machine.GetNumber(parameters, "LoadImageOnStart");
                var imagePath = Machine.GetPath(parameters, "LoadImageFile");
                var fileSystem = Machine.GetNumber(parameters, "DiskFormatFAT32");
                Queue(state.Session, service, "Load", progress => Load(service, loadMode, imagePath, bytes, fileSystem, label, progress));
            }
        }

        /// <summary>Waits for the driver's tasks of this process to end, then deletes the disk and Parameters\Active. The image is not saved here.</summary>
        public static void Stop(string service)
        {
            var worker = _worker;
            if (worker != null && worker != Thread.CurrentThread)
            {
                worker.Join();
            }

            var wasRunning = Machine.Read().Running;
            Machine.Update(s => s.Running = false);
            File.Delete(Machine.PathOf(Machine.DiskFile));
            Registry.LocalMachine.DeleteSubKeyTree(Machine.ServicesKey + service + @"\Parameters\Active", false);
            if (wasRunning)
            {
                Machine.Log(service, "RAMDisk stopped");
            }
        }

        /// <summary>Copies the changed parameters into Parameters\Active, except those that shape the disk (they wait for a restart).</summary>
        public static bool ReloadSettings()
        {
            var state = Machine.Read();
            using (var parameters = Machine.OpenServiceKey(state.Service, "Parameters"))
            {
                if (!state.Running || parameters == null)
                {
                    return false;
                }

                Publish(state.Service, parameters, false);
            }

            Machine.Log(state.Service, "RAMDisk settings reloaded");
            return true;
        }

        /// <summary>Saves the disk to the image file as the task (Save or SaveOnExit), which is Busy when this returns.</summary>
        public static void SaveImage(string task, string path)
        {
            var state = Machine.Read();
            if (state.Running)
            {
                Report(state.Session, task, DriverTaskStatus.Busy, 0.0);
                Queue(state.Session, state.Service, task, progress => Save(state.Service, path, state.DiskBytes, progress));
            }
        }

        /// <summary>Starts saving the disk to the image as SaveOnExit when the active settings ask for it at shutdown.</summary>
        public static bool PrepareToExit()
        {
            var state = Machine.Read();
            using (var active = Machine.OpenServiceKey(state.Service, @"Parameters\Active"))
            {
                if (!state.Running || Machine.GetNumber(active, "SaveImageOnExit") == 0)
                {
                    return false;
                }

                SaveImage("SaveOnExit", Machine.GetPath(active, "SaveImageFile"));
                return true;
            }
        }

        /// <summary>Writes a boot sector that names the file system and the label into the disk's first sector.</summary>
        public static void WriteBootSector(string fileSystem, string label)
        {
            var sector = new byte[512];
            new byte[] { 0xEB, 0x3C, 0x90 }.CopyTo(sector, 0);
            Encoding.ASCII.GetBytes(fileSystem.PadRight(8)).CopyTo(sector, 3);
            BitConverter.GetBytes((ushort)512).CopyTo(sector, 11);
            Encoding.ASCII.GetBytes((string.IsNullOrEmpty(label) ? "NO NAME" : label.ToUpperInvariant()).PadRight(11).Substring(0, 11)).CopyTo(sector, 0x2B);
            Encoding.ASCII.GetBytes(fileSystem.PadRight(8)).CopyTo(sector, 0x36);
            new byte[] { 0x55, 0xAA }.CopyTo(sector, 510);
            using (var disk = new FileStream(Machine.PathOf(Machine.DiskFile), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                disk.Write(sector, 0, sector.Length);
            }
        }

        public static string DriveLetter(string letter)
        {
            return string.IsNullOrEmpty(letter) ? string.Empty : char.ToUpperInvariant(letter[0]) + ":";
        }

        private static void Publish(string service, RegistryKey parameters, bool diskLayoutToo)
        {
            using (var active = Registry.LocalMachine.CreateSubKey(Machine.ServicesKey + service + @"\Parameters\Active"))
            {
                foreach (var name in parameters.GetValueNames().Where(name => diskLayoutToo || !DiskLayoutValues.Contains(name, StringComparer.OrdinalIgnoreCase)))
                {
                    active.SetValue(name, parameters.GetValue(name), parameters.GetValueKind(name));
                }

                active.Flush();
            }
        }

        private static void Queue(int session, string service, string task, Func<Action<double>, DriverTaskStatus> work)
        {
            lock (Machine.Sync)
            {
                var previous = _worker;
                _worker = new Thread(
                    () =>
                    {
                        previous?.Join();
                        DriverTaskStatus result;
                        try
                        {
                            result = work(progress => Report(session, task, DriverTaskStatus.Busy, progress));
                        }
                        catch (Exception exception)
                        {
                            Machine.Log(service, string.Format("RAMDisk {0} failed: {1}", task, exception.Message), EventLogEntryType.Error);
                            result = DriverTaskStatus.UnderlyingError;
                        }

                        Report(session, task, result, result == DriverTaskStatus.Done ? 1.0 : 0.0);
                    });
                _worker.Start();
            }
        }

        private static void Report(int session, string task, DriverTaskStatus status, double progress)
        {
            Machine.Update(
                s =>
                {
                    if (s.Running && s.Session == session)
                    {
                        s.SetTask(task, status, progress);
                        s.WorkerPid = Process.GetCurrentProcess().Id;
                    }
                });
        }

        private static DriverTaskStatus Load(string service, long loadMode, string path, long bytes, long fileSystem, string label, Action<double> progress)
        {
            progress(0.0);
            if (loadMode == 0 || !File.Exists(path))
            {
                if (loadMode != 0)
                {
                    Machine.Log(service, "Image file " + path + " not found: a new disk was created", EventLogEntryType.Warning);
                }

                if (fileSystem == 1 || fileSystem == 2)
                {
                    WriteBootSector(fileSystem == 1 ? "FAT16" : "FAT32", label);
                }

                return DriverTaskStatus.Done;
            }

            using (var image = File.OpenRead(path))
            {
                uint generation;
                Guid imageId;
                if (image.Length != bytes && !TryReadMetadata(image, bytes, out generation, out imageId))
                {
                    Machine.Log(service, string.Format("Error loading image file {0}: it is not an image of a {1} MB disk", path, bytes >> 20), EventLogEntryType.Error);
                    return DriverTaskStatus.UnderlyingError;
                }

                image.Position = 0;
                using (var disk = new FileStream(Machine.PathOf(Machine.DiskFile), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    Copy(image, disk, bytes, progress);
                }
            }

            Machine.Log(service, "Image loaded from " + path);
            return DriverTaskStatus.Done;
        }

        private static DriverTaskStatus Save(string service, string path, long bytes, Action<double> progress)
        {
            uint generation = 0;
            var imageId = Guid.Empty;
            try
            {
                if (File.Exists(path))
                {
                    using (var old = File.OpenRead(path))
                    {
                        TryReadMetadata(old, bytes, out generation, out imageId);
                    }
                }

                using (var disk = new FileStream(Machine.PathOf(Machine.DiskFile), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var image = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    Copy(disk, image, bytes, progress);
                    var writer = new BinaryWriter(image);
                    writer.Write(ImageFileFormat2.ToByteArray());
                    writer.Write((ulong)MetadataLength);
                    writer.Write(generation + 1);
                    writer.Write(0u);
                    writer.Write((imageId == Guid.Empty ? Guid.NewGuid() : imageId).ToByteArray());
                    writer.Flush();
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                Machine.Log(service, "Error saving image file " + path + ": " + exception.Message, EventLogEntryType.Error);
                return DriverTaskStatus.UnderlyingError;
            }

            Machine.Log(service, "Image saved to " + path);
            return DriverTaskStatus.Done;
        }

        /// <summary>Reads the metadata trailer (ImageFileFormat2) that follows a disk of the given size; false when there is none.</summary>
        private static bool TryReadMetadata(Stream image, long bytes, out uint generation, out Guid imageId)
        {
            generation = 0;
            imageId = Guid.Empty;
            if (image.Length - bytes < MetadataLength)
            {
                return false;
            }

            image.Position = bytes;
            var reader = new BinaryReader(image);
            if (new Guid(reader.ReadBytes(16)) != ImageFileFormat2 || (long)reader.ReadUInt64() != image.Length - bytes)
            {
                return false;
            }

            generation = reader.ReadUInt32();
            reader.ReadUInt32();
            imageId = new Guid(reader.ReadBytes(16));
            return true;
        }

        private static void Copy(Stream from, Stream to, long bytes, Action<double> progress)
        {
            var buffer = new byte[1 << 20];
            for (long done = 0; done < bytes;)
            {
                var read = from.Read(buffer, 0, (int)Math.Min(buffer.Length, bytes - done));
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                to.Write(buffer, 0, read);
                done += read;
                progress(done / (double)bytes);
            }
        }
    }
}
