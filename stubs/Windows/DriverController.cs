// Stand-in for the RAMDisk driver's control channel (DeviceIoControl on \\.\RamDiskVE), which does not exist here: it asks the stand-in driver through the state folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.Utilities
{
    /// <summary>The control channel to the RAMDisk driver. Status, Load, Save and SaveOnExit are as the last Refresh found them.</summary>
    public class DriverController : IDriverController
    {
        private static readonly string[] Tasks = { "Load", "Save", "SaveOnExit" };
        private readonly DriverTaskState _load = new DriverTaskState();
        private readonly DriverTaskState _save = new DriverTaskState();
        private readonly DriverTaskState _saveOnExit = new DriverTaskState();

        /// <summary>Creates the controller and reads the driver's state.</summary>
        public DriverController()
        {
            Refresh();
        }

        /// <summary>Done when the driver answers, DriverOpenError when the device or its driver is not there.</summary>
        public DriverTaskStatus Status { get; private set; }

        /// <summary>The loading of the image at the driver's start.</summary>
        public IDriverTaskState Load => _load;

        /// <summary>The saving of the disk asked by SaveDiskImage.</summary>
        public IDriverTaskState Save => _save;

        /// <summary>The saving of the disk asked by PrepareToExit.</summary>
        public IDriverTaskState SaveOnExit => _saveOnExit;

        /// <summary>Reads the driver's state; a task left busy by a process that has ended has failed.</summary>
        public void Refresh()
        {
            var state = Machine.Read();
            if (Tasks.Any(task => state.GetStatus(task) == DriverTaskStatus.Busy) && !IsAlive(state.WorkerPid))
            {
                state = Machine.Update(
                    s =>
                    {
                        foreach (var task in Tasks.Where(task => s.GetStatus(task) == DriverTaskStatus.Busy))
                        {
                            s.SetTask(task, DriverTaskStatus.UnderlyingError, s.GetProgress(task));
                        }
                    });
            }

            Status = state.Running ? DriverTaskStatus.Done : DriverTaskStatus.DriverOpenError;
            _load.Set(state, "Load");
            _save.Set(state, "Save");
            _saveOnExit.Set(state, "SaveOnExit");
        }

        /// <summary>Makes the driver take up the changed settings of its Parameters key; false when it could not.</summary>
        public bool ReloadSettings()
        {
            return RamDiskDriver.ReloadSettings();
        }

        /// <summary>Makes the driver save the disk to the image file; Save follows it.</summary>
        public void SaveDiskImage(string path)
        {
            RamDiskDriver.SaveImage("Save", path);
        }

        /// <summary>Tells the driver that it will be stopped; true when its settings ask to save the disk at shutdown, which SaveOnExit then follows.</summary>
        public bool PrepareToExit()
        {
            return RamDiskDriver.PrepareToExit();
        }

        /// <summary>Deletes the driver file that the device installation placed; while the driver runs, Windows deletes it at the next restart.</summary>
        public void DeleteDriverFile()
        {
            if (Machine.Read().Running)
            {
                return;
            }

            var folder = Machine.PathOf(Machine.DriversFolder);
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.sys"))
                {
                    File.Delete(file);
                }
            }
        }

        private static bool IsAlive(int processId)
        {
            if (processId == Process.GetCurrentProcess().Id)
            {
                return true;
            }

            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException)
            {
                return false;
            }
        }

        private sealed class DriverTaskState : IDriverTaskState
        {
            public DriverTaskStatus Status { get; private set; }

            public double Progress { get; private set; }

            public void Set(DeviceState state, string task)
            {
                Status = state.Running ? state.GetStatus(task) : DriverTaskStatus.DriverOpenError;
                Progress = state.GetProgress(task);
            }
        }
    }
}
