/*
 * Supplies the computer's serial number as a string.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface IComputerSerialNoInfo
    {
        string ComputerSerialNumber { get; }
    }
}
