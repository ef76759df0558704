/*
 * Identifies the system by its volume ID, as a number and as a string, plus a GUID.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface ISystemInfo
    {
        uint SystemVolumeId { get; }
        string SystemVolumeIdString { get; }
        string Guid { get; }
    }
}
