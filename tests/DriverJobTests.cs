using System.IO;
using System.Linq;
using Xunit;

namespace Renrimex.RAMDisk.Tests
{
    /// <summary>
    /// The jobs that drive the RAMDisk driver, run as a user runs them, down to the Windows and driver stand-in.
    /// </summary>
    public class DriverJobTests
    {
        /// <summary>
        /// An eight-byte pattern written into the running disk, then looked for in the saved image
        /// and again in the reloaded disk.
        /// </summary>
        private static readonly byte[] Marker = { 0x52, 0x41, 0x4d, 0x44, 0x49, 0x53, 0x4b, 0x21 };

        /// <summary>
        /// Returns count bytes starting at offset; a short read leaves the tail of the buffer
        /// zero-filled.
        /// </summary>
        private static byte[] ReadAt(string path, long offset, int count)
        {
            using (var stream = File.OpenRead(path))
            {
                var buffer = new byte[count];
                stream.Seek(offset, SeekOrigin.Begin);
                stream.Read(buffer, 0, count);
                return buffer;
            }
        }

        [Fact]
        public void StartAndStopKeepTheDiskInItsImageFileAcrossRuns()
        {
            using (var machine = new TestMachine())
            {
                var disk = Path.Combine(machine.State, "disk.bin");
                var start = machine.Run("start");
                Assert.Equal(0, start.ExitCode);
                Assert.Contains("Renrimex RAMDisk driver started successfully", start.Output);
                Assert.Equal("Renrimex RAMDisk driver is started", machine.Run("status").Output.Trim());

                using (var stream = File.OpenWrite(disk))
                {
                    // 1 << 20 is 1,048,576, so the pattern lands one MiB into the disk.
                    stream.Seek(1 << 20, SeekOrigin.Begin);
                    stream.Write(Marker, 0, Marker.Length);
                }
                var stop = machine.Run("stop");
                Assert.Equal(0, stop.ExitCode);
                Assert.Contains("Driver stopped", stop.Output);
                Assert.Equal("Renrimex RAMDisk driver is stopped", machine.Run("status").Output.Trim());
                // Stopping saves the disk into the image and removes disk.bin; the image must be
                // (40 << 20) + 48 = 41,943,088 bytes long, with the pattern at the same one-MiB
                // offset.
                Assert.False(File.Exists(disk));
                Assert.Equal((40 << 20) + 48, new FileInfo(machine.ImagePath).Length);
                Assert.Equal(Marker, ReadAt(machine.ImagePath, 1 << 20, Marker.Length));

                start = machine.Run("start");
                Assert.Equal(0, start.ExitCode);
                Assert.Contains("Renrimex RAMDisk driver started successfully", start.Output);
                // The second start loads the image back, so the pattern written before the first
                // stop is found in the new disk.bin.
                Assert.Equal(Marker, ReadAt(disk, 1 << 20, Marker.Length));
                Assert.Equal(0, machine.Run("stop").ExitCode);
            }
        }

        [Fact]
        public void StartingAStartedDriverAndStoppingAStoppedOneAreRefused()
        {
            using (var machine = new TestMachine())
            {
                var stop = machine.Run("stop");
                Assert.Equal(1, stop.ExitCode);
                // Stopping a stopped driver fails with exit code 1 and prints the current status,
                // without the Cannot stop message.
                Assert.DoesNotContain("Cannot stop", stop.Output);
                Assert.Contains("Renrimex RAMDisk driver is stopped", stop.Output);

                machine.Run("start");
                var start = machine.Run("start");
                Assert.Equal(1, start.ExitCode);
                Assert.Contains("Cannot start", start.Output);
                Assert.Contains("Renrimex RAMDisk driver is started", start.Output);
                machine.Run("stop");
            }
        }

        [Fact]
        public void AnImageThatIsNotARamDiskImageIsNotLoaded()
        {
            using (var machine = new TestMachine())
            {
                // Filling the file with one repeated byte, at a length above 40 MiB, gives an
                // image that start must reject as not being a RAMDisk image.
                File.WriteAllBytes(machine.ImagePath, Enumerable.Repeat((byte)0xA5, (40 << 20) + 100).ToArray());

                var start = machine.Run("start");

                Assert.Equal(1, start.ExitCode);
                Assert.Contains("Invalid file format: The selected load image file does not appear to be a RAMDisk image file.", start.Output);
                Assert.Contains("Cannot start", start.Output);
                Assert.Contains("    The selected load image file does not appear to be a RAMDisk image file.", start.Output);
                // A rejected image must not leave a running disk behind.
                Assert.False(File.Exists(Path.Combine(machine.State, "disk.bin")));
            }
        }

        [Fact]
        public void ADeviceRemovalThatNeedsARebootIsReported()
        {
            using (var machine = new TestMachine())
            {
                machine.Run("start");
                File.WriteAllText(Path.Combine(machine.State, "reboot-required"), "");

                var stop = machine.Run("stop");

                Assert.Equal(1, stop.ExitCode);
                Assert.Contains("Reboot required to stop driver", stop.Output);
                Assert.Contains("Unable to stop driver: The RAMDisk driver could not be stopped. A reboot may be required.", stop.Output);
                // The failed stop leaves the driver started.
                Assert.Equal("Renrimex RAMDisk driver is started", machine.Run("status").Output.Trim());
            }
        }

        [Fact]
        public void TheInstallerCommandsRemoveTheDriverAndItsTraces()
        {
            using (var machine = new TestMachine())
            {
                var service = Path.Combine(machine.RegistryFolder, "LocalMachine", "system", "currentcontrolset", "services", "ramdiskve");
                Assert.Equal(0, machine.Run("install_driver_files").ExitCode);
                Assert.True(File.Exists(Path.Combine(TestMachine.BinFolder, "Drivers", "VE", "RAMDiskVE.inf")));
                machine.Run("start");
                Assert.Single(Directory.GetFiles(Path.Combine(machine.State, "driverstore")));

                var cleanup = machine.Run("install_cleanup");

                Assert.Equal(0, cleanup.ExitCode);
                Assert.Contains("Driver stopped", cleanup.Output);
                Assert.Contains("Cleared driver store", cleanup.Output);
                Assert.Contains("Driver file deleted", cleanup.Output);
                Assert.Contains("Driver GUID deleted", cleanup.Output);
                Assert.Empty(Directory.GetFiles(Path.Combine(machine.State, "driverstore")));
                Assert.Empty(Directory.GetFiles(Path.Combine(machine.State, "drivers")));
                Assert.Equal("Renrimex RAMDisk driver is stopped", machine.Run("status").Output.Trim());
                // install_cleanup stops the driver and deletes its store entry, driver files and
                // GUID but keeps the service key; only uninstall_cleanup deletes that key.
                Assert.True(Directory.Exists(service));

                Assert.Equal(0, machine.Run("uninstall_cleanup").ExitCode);
                Assert.False(Directory.Exists(service));
            }
        }
    }
}
