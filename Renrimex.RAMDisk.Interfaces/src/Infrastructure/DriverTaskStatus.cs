/*
 * Status values that IDriverController reports for the driver as a whole and IDriverTaskState
 * reports for each of its tasks.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    public enum DriverTaskStatus
    {
        NotTested,
        Busy,
        Done,
        Timeout,
        ControlError,
        DriverOpenError,
        DeviceIoError,
        UnderlyingError
    }
}
