/*
 * Runs the volume view model against the composed program and checks the results in the registry,
 * the driver's volume, the event log and the files written under the test machine's folder. Output
 * swaps the console so a test can type answers to the program's prompts and read what it printed,
 * and ShellViewModelTests reuses it. Cli.RunTask pumps the program's loop until a view model's
 * task, or an Until condition, completes, which is why asynchronous commands go through it. Saved
 * and Active read back the driver's Parameters key and its Active subkey, so a test can tell what
 * was stored from what the running driver uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Win32;
using Renrimex.RAMDisk.App;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Xunit;

namespace Renrimex.RAMDisk.Tests
{
    /// <summary>
    /// The volume view model's jobs, whose screens are WPF, through the program's composed parts down to the driver stand-in,
    /// the registry, the event log and the files they write; then the rules they rest on.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// Saved reads this key directly and Active reads its Active subkey.
        /// </summary>
        private const string Parameters = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\RAMDiskVE\Parameters";

        /// <summary>The composed program after its start-up, and its volume view model.</summary>
        private static VolumeViewModel Compose(out Cli cli)
        {
            // Start-up runs with false so the volume view model exists and holds the current
            // settings before a test edits it.
            cli = TestMachine.Compose();
            cli.ShellViewModel.OnStartup(false);
            return (VolumeViewModel)cli.ShellViewModel.Volume;
        }

        /// <summary>Runs the action with what the user types as the console's input, and returns what the program printed.</summary>
        internal static string Output(Action action, string input = null)
        {
            // The writer collects everything the action prints, and it is read only after the
            // console has been restored.
            var output = new StringWriter();
            var console = Console.Out;
            var keyboard = Console.In;
            Console.SetOut(output);
            // With no input given, the reader is empty, so any prompt reads end of input at once.
            Console.SetIn(new StringReader(input ?? string.Empty));
            try
            {
                action();
            }
            finally
            {
                // Restoring the console in finally keeps a failing action from leaving the console
                // redirected for later tests; the action's exception still propagates.
                Console.SetOut(console);
                Console.SetIn(keyboard);
            }
            return output.ToString();
        }

        /// <summary>A task that is complete once its condition holds: the program's event loop runs until then.</summary>
        private sealed class Until : IProgress
        {
            /// <summary>
            /// The condition is evaluated again on every read of Complete, so whoever runs the loop
            /// must poll it.
            /// </summary>
            private readonly Func<bool> _condition;

            public Until(Func<bool> condition)
            {
                _condition = condition;
            }

            /// <summary>
            /// The accessors discard any handler, so no change is ever announced.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

            public double Progress => 0;

            public string StatusText => null;

            public bool Complete => _condition();

            public void Cancel()
            {
            }
        }

        /// <summary>
        /// Convert.ToString turns a missing key's null into "", so an absent value compares as the
        /// empty string.
        /// </summary>
        private static string Active(string name) => Convert.ToString(Registry.GetValue(Parameters + @"\Active", name, null));

        private static string Saved(string name) => Convert.ToString(Registry.GetValue(Parameters, name, null));

        [Fact]
        public void EditingTheSettingsReachesTheVolumeAndSetsWhatTheyEnable()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            var volume = cli.Driver.DefaultVolume;

            // Each setter passes its value straight through to the driver's default volume, so the
            // volume can be checked without saving.
            viewModel.StartupMode = StartupMode.CreateNtfs;
            viewModel.DiskMegabytes = 20;
            viewModel.BootSector = FormatBootSector.Minimal;
            viewModel.DriveLetter = "R:";
            viewModel.SetDiskLabel = true;
            viewModel.DiskLabel = "SCRATCH";
            viewModel.ImagePath = "/tmp/scratch.img";

            // Choosing CreateNtfs also sets the volume's file system to NTFS, and DiskMegabytes is
            // stored as the unsigned value 20u.
            Assert.Equal(new object[] { 20u, FormatBootSector.Minimal, "R:", true, "SCRATCH", "/tmp/scratch.img", FormatFileSystem.NTFS },
                new object[] { volume.DiskMegabytes, volume.BootSector, volume.DriveLetter, volume.SetDiskLabel, volume.DiskLabel, volume.ImagePath, volume.FileSystem });
            // Under CreateNtfs the image label reads "Store Image at", and under LoadImageFile it
            // reads "From Image".
            Assert.Equal("Store Image at", viewModel.LabelStringFromImage);
            Assert.True(viewModel.FormatOptionsEnabled && viewModel.EditDiskLabelEnabled && viewModel.EditDriveLetterEnabled);
            Assert.True(viewModel.IsFat16Enabled && viewModel.IsNtfsEnabled);
            Assert.False(viewModel.IsFat32Enabled);

            // AutoSave only takes effect under SaveOnStop.
            viewModel.SaveMode = SaveMode.SaveOnStop;
            viewModel.AutoSave = true;
            Assert.True(volume.SaveAtShutdown && volume.AutoSave && viewModel.AutoSaveEnabled);
            // Switching to DoNotSave also clears SaveAtShutdown and AutoSave, and it disables the
            // AutoSave option.
            viewModel.SaveMode = SaveMode.DoNotSave;
            Assert.False(volume.SaveAtShutdown || volume.AutoSave || viewModel.AutoSaveEnabled);

            viewModel.StartupMode = StartupMode.LoadImageFile;
            Assert.True(volume.LoadAtStartup);
            Assert.Equal("From Image", viewModel.LabelStringFromImage);
            Assert.False(viewModel.LoadInBackgroundEnabled);

            // Turning on the advanced settings keeps the Minimal boot sector, but turning them off
            // resets the boot sector to Full.
            viewModel.AdvancedSettingsEnabled = true;
            Assert.Equal(FormatBootSector.Minimal, volume.BootSector);
            viewModel.AdvancedSettingsEnabled = false;
            Assert.Equal(FormatBootSector.Full, volume.BootSector);
        }

        [Fact]
        public void SaveAsksBeforeARestartWritesTheRegistryAndActivatesWhatTheRunningDriverCan()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            var questions = new List<string>();
            var answer = false;
            // Each question is recorded and then answered with the current value of answer, and
            // the callback lets Save carry on.
            viewModel.ConfirmationRequest.Raised += (sender, e) =>
            {
                questions.Add((string)e.Context.Content);
                ((Confirmation)e.Context).Confirmed = answer;
                e.Callback();
            };
            // The driver is started first so that Save has to deal with a driver that is already
            // running.
            cli.RunTask(() => cli.Driver.StartDriver());
            try
            {
                viewModel.LoadAtStartup = false;
                viewModel.DiskMegabytes = 64;
                viewModel.SaveMode = SaveMode.DoNotSave;
                Assert.True(viewModel.Save.CanExecute(null));

                cli.RunTask(viewModel, () => viewModel.Save.Execute(null));
                // The first question is declined, so the saved size is still the 40 MB default: 40
                // MiB / 4 KiB = 10240 pages, and the settings remain marked modified.
                Assert.Equal("10240", Saved("SizeIn4kPages"));
                Assert.True(cli.Driver.SettingsModified);

                answer = true;
                // When the restart question is accepted, the settings are written and a second
                // question offers to activate the save options now.
                cli.RunTask(viewModel, () => viewModel.Save.Execute(null));

                Assert.Equal(new[]
                {
                    "The RAMDisk driver is currently running. Some saved settings will not be applied until the next time the driver is started.",
                    "The RAMDisk driver is currently running. Some saved settings will not be applied until the next time the driver is started.",
                    "Changes to save options can be applied now. Activate those settings?"
                }, questions);
                // 64 MiB / 4 KiB gives 16384 pages in the saved key.
                Assert.Equal(new[] { "16384", "0", "0" }, new[] { Saved("SizeIn4kPages"), Saved("LoadImageOnStart"), Saved("SaveImageOnExit") });
                // The Active subkey keeps 10240 pages, because the new size takes effect only at
                // the next driver start.
                Assert.Equal(new[] { "10240", "1", "0" }, new[] { Active("SizeIn4kPages"), Active("LoadImageOnStart"), Active("SaveImageOnExit") });
                Assert.Equal("Settings activated", viewModel.StatusText);
                Assert.False(cli.Driver.SettingsModified);

                Assert.False(viewModel.RevertToActive.CanExecute(null));
                viewModel.RevertToActive.Execute(null);
                // RevertToActive reads the Active subkey back: 10240 pages become 40 MB, and
                // LoadImageOnStart 1 becomes LoadAtStartup true.
                Assert.Equal(40u, viewModel.DiskMegabytes);
                Assert.True(viewModel.LoadAtStartup);
                Assert.Equal(SaveMode.DoNotSave, viewModel.SaveMode);
                Assert.Equal("Active settings loaded", viewModel.StatusText);
            }
            finally
            {
                // Stopping the driver in finally keeps a failed assertion from leaving it running
                // on the in-process machine the following tests share.
                cli.RunTask(() => cli.Driver.StopDriver());
            }
        }

        [Fact]
        public void RevertToSavedAndSetDefaultsRestoreTheirValues()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            var label = viewModel.DiskLabel;
            viewModel.DiskMegabytes = 100;
            // The driver is not running here, so Save stores 100 MB without any confirmation
            // handler.
            viewModel.Save.Execute(null);

            viewModel.DiskMegabytes = 200;
            viewModel.DiskLabel = "CHANGED";
            Assert.False(viewModel.RevertToSaved.CanExecute(null));
            viewModel.RevertToSaved.Execute(null);
            Assert.Equal(100u, viewModel.DiskMegabytes);
            // The original label was saved along with the 100 MB, so reverting restores it and
            // drops "CHANGED".
            Assert.Equal(label, viewModel.DiskLabel);
            Assert.Equal("Last saved settings loaded", viewModel.StatusText);

            Assert.True(viewModel.SetDefaults.CanExecute(null));
            viewModel.SetDefaults.Execute(null);
            Assert.Equal(40u, viewModel.DiskMegabytes);
            // Once the defaults are loaded, SetDefaults is no longer available.
            Assert.False(viewModel.SetDefaults.CanExecute(null));
            Assert.Equal("Default settings loaded", viewModel.StatusText);
            // 25600 pages × 4 KiB = 100 MB, so SetDefaults changed only the view model, and the
            // registry keeps the last save.
            Assert.Equal("25600", Saved("SizeIn4kPages"));
        }

        [Fact]
        public void BrowseForImagePathAsksToOpenALoadImageOrToSaveANewOne()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            var path = viewModel.ImagePath;

            // Until UserCanAnswer is set, browsing prints no prompt and leaves the path unchanged.
            Assert.Equal("", Output(() => viewModel.BrowseForImagePath.Execute(null)));
            Assert.Equal(path, viewModel.ImagePath);

            ((ApplicationServices)cli.ApplicationServices).UserCanAnswer = true;
            // The prompt offers the current path in brackets, and the typed line becomes the new
            // ImagePath.
            Assert.StartsWith("Open file [" + path + "]: ", Output(() => viewModel.BrowseForImagePath.Execute(null), "/tmp/load.img\n"));
            Assert.Equal("/tmp/load.img", viewModel.ImagePath);

            viewModel.StartupMode = StartupMode.CreateNtfs;
            // Under CreateNtfs the image will be written, so the prompt changes from Open to Save,
            // with the path just chosen as the default.
            Assert.StartsWith("Save file [/tmp/load.img]: ", Output(() => viewModel.BrowseForImagePath.Execute(null), "/tmp/new.img\n"));
            Assert.Equal("/tmp/new.img", viewModel.ImagePath);
        }

        [Fact]
        public void SaveImageNowHasTheDriverWriteTheImageAndTheEventLogShowsItsEvents()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            var image = Path.Combine(Environment.CurrentDirectory, "now.img");
            ((ApplicationServices)cli.ApplicationServices).UserCanAnswer = true;
            cli.RunTask(() => cli.Driver.StartDriver());
            // This waits until the driver reports IsStarted, so the save does not begin before the
            // driver is up.
            cli.RunTask(() => new Until(() => cli.Driver.IsStarted));
            try
            {
                // The typed path answers the save prompt, which ends in "]: ", and the progress
                // text follows it on the same line.
                var output = Output(() => cli.RunTask(viewModel, () => viewModel.SaveImageNow.Execute(null)), image + "\n");

                Assert.Contains("]: Saving disk image...", output);
                Assert.Equal("Save image complete", viewModel.StatusText);
                // The 40 MB default is 40 << 20 = 41943040 bytes, and the file is 48 bytes longer,
                // 41943088 in all.
                Assert.Equal((40 << 20) + 48, new FileInfo(image).Length);

                // The scan runs while the driver is still up, after the save, so the save's event
                // is among the entries read.
                cli.RunTask(viewModel, () => viewModel.ScanEventLog.Execute(null));
            }
            finally
            {
                cli.RunTask(() => cli.Driver.StopDriver());
            }
            var entries = viewModel.EventLogEntries;

            Assert.Equal(entries.Count + " Renrimex RAMDisk event records displayed.", viewModel.StatusText);
            // The entry for this save comes first in the list.
            Assert.Equal("Image saved to " + image, entries[0].Message);
            Assert.All(entries, e => Assert.StartsWith("RAMDisk", e.Source));
            // The argument is an entry index, so 1 is accepted, but Count is one past the last
            // entry and is refused.
            Assert.True(viewModel.ShowEventDetails.CanExecute(1));
            Assert.False(viewModel.ShowEventDetails.CanExecute(entries.Count));
            viewModel.ShowEventDetails.Execute(1);

            // Starting at index 0, Previous is unavailable, Next moves to entry 1, and Previous
            // then returns to entry 0.
            var details = new EventDetailsViewModel(entries, 0, cli.ApplicationServices.Platform, cli.ApplicationServices.License);
            Assert.Equal("RAMDiskVE Event Details", details.Title);
            Assert.False(details.PreviousEntry.CanExecute(null));
            details.NextEntry.Execute(null);
            Assert.Equal(entries[1].Message, details.Message);
            Assert.True(details.PreviousEntry.CanExecute(null));
            details.PreviousEntry.Execute(null);
            Assert.Equal(entries[0].Message, details.Message);
        }

        [Fact]
        public void CollectSupportInformationWritesItsPackageToTheDesktop()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            // The current directory is the test machine's folder, so the desktop is created inside
            // it.
            var desktop = Path.Combine(Environment.CurrentDirectory, "Desktop");
            Directory.CreateDirectory(desktop);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                var output = Output(() => cli.RunTask(viewModel, () => viewModel.CollectSupportInformation.Execute(null)));

                // Single requires the package to be the only file on the desktop.
                var package = Directory.GetFiles(desktop).Single();
                Assert.Contains("Support information generated: A new support information file has been created on your desktop:\n\n\t" + Path.GetFileName(package), output);
                // The package is an Open Packaging Conventions ZIP file, so its entries are read
                // as parts addressed by URIs.
                using (var zip = Package.Open(package, FileMode.Open, FileAccess.Read))
                using (var report = new StreamReader(zip.GetPart(new Uri("/report.txt", UriKind.Relative)).GetStream()))
                {
                    // The part names are sorted so the check does not depend on the order in which
                    // the parts were written.
                    Assert.Equal(new[] { "/EventLog.txt", "/RAMDisk.reg", "/report.txt" }, zip.GetParts().Select(p => p.Uri.ToString()).OrderBy(u => u));
                    var text = report.ReadToEnd();
                    Assert.Contains("Is Licensed        : False", text);
                    // These lines match the unlicensed state and the hardware failure that
                    // ShellViewModelTests also checks.
                    Assert.Contains("Have HW Info       : False", text);
                    Assert.Contains("HW Info Error      : System.ArgumentException", text);
                }
            }
            finally
            {
                // The variable is cleared so later tests do not write to this desktop folder.
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            }
        }

        [Fact]
        public void SaveIsRefusedWhileTheSettingsAreInvalid()
        {
            Cli cli;
            var viewModel = Compose(out cli);

            // 2000 MB is rejected as a size and 1000 MB is accepted, so Save's availability
            // follows HasErrors.
            viewModel.DiskMegabytes = 2000;
            Assert.True(viewModel.HasErrors);
            Assert.False(viewModel.Save.CanExecute(null));

            viewModel.DiskMegabytes = 1000;
            Assert.False(viewModel.HasErrors);
            Assert.True(viewModel.Save.CanExecute(null));
        }

        [Fact]
        public void SaveAndStartupModesFollowTheirTables()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            var volume = cli.Driver.DefaultVolume;

            Assert.Equal(new[] { SaveMode.DoNotSave, SaveMode.SaveOnStop }, viewModel.SaveModesAvailable.ToArray());
            Assert.Equal(new[] { StartupMode.CreateNtfs, StartupMode.LoadImageFile }, viewModel.StartupModesAvailable.ToArray());

            // The order SaveOnStop then DoNotSave shows that SaveAtShutdown is both set and
            // cleared, while BackgroundUpdate and AutoSave stay off throughout.
            foreach (var mode in new[] { SaveMode.SaveOnStop, SaveMode.DoNotSave })
            {
                viewModel.SaveMode = mode;
                Assert.Equal(mode, viewModel.SaveMode);
                Assert.Equal(mode == SaveMode.SaveOnStop, volume.SaveAtShutdown);
                Assert.False(volume.BackgroundUpdate || volume.AutoSave);
            }

            viewModel.StartupMode = StartupMode.CreateNtfs;
            Assert.Equal(StartupMode.CreateNtfs, viewModel.StartupMode);
            Assert.Equal(FormatFileSystem.NTFS, volume.FileSystem);
            viewModel.Save.Execute(null);
            // Saving under CreateNtfs writes UserDiskFormat as the string "3".
            Assert.Equal("3", Saved("UserDiskFormat"));
            viewModel.FileSystem = FormatFileSystem.exFAT;
            viewModel.SetDiskLabel = true;
            viewModel.DiskLabel = "LBL";
            // exFAT together with a disk label still leaves the settings valid for saving.
            Assert.True(viewModel.Save.CanExecute(null));
            viewModel.StartupMode = StartupMode.LoadImageFile;
            Assert.Equal(StartupMode.LoadImageFile, viewModel.StartupMode);
            Assert.True(volume.LoadAtStartup);
        }

        [Fact]
        public void ALoadImageIsCheckedForItsSizeAndFormat()
        {
            Cli cli;
            var viewModel = Compose(out cli);
            // The helper writes the bytes as an image file, points ImagePath at it, and returns
            // the printed output followed by the ImagePath validation error.
            Func<string, byte[], string> verify = (name, bytes) =>
            {
                var path = Path.Combine(Environment.CurrentDirectory, name);
                File.WriteAllBytes(path, bytes);
                viewModel.ImagePath = path;
                string error = null;
                return Output(() => error = ((IDataErrorInfo)viewModel)["ImagePath"]) + error;
            };

            const string tooSmall = "The selected load image file is smaller than the minimum disk size.";
            // A 5 MB file prints the error with a prefix, and the same text comes back as the
            // validation error, which disables Save.
            Assert.Equal("Image file too small: " + tooSmall + "\n" + tooSmall, verify("small.img", new byte[5 << 20]));
            Assert.False(viewModel.Save.CanExecute(null));

            // An 8 MB file with no trailer is accepted, and its length sets DiskMegabytes to 8.
            Assert.Equal("", verify("old.img", new byte[8 << 20]));
            Assert.Equal(8u, viewModel.DiskMegabytes);

            var image = new MemoryStream();
            image.SetLength(10 << 20);
            image.Position = 10 << 20;
            var trailer = new BinaryWriter(image);
            // The trailer is a 16-byte GUID, the 8-byte value 48 and 24 zero bytes, 48 bytes in
            // all, the same amount by which the saved image in the SaveImageNow test exceeds 40
            // MB.
            trailer.Write(new Guid("8746ddf4-b44d-4af9-942c-752f92fb3da9").ToByteArray());
            trailer.Write(48UL);
            trailer.Write(new byte[24]);
            Assert.Equal("", verify("trailer.img", image.ToArray()));
            // The 48 trailing bytes are not counted as disk space, so the 10 MB of data gives 10.
            Assert.Equal(10u, viewModel.DiskMegabytes);
            Assert.False(viewModel.HasErrors);
        }
    }
}
