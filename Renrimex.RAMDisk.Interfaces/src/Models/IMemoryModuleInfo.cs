/*
 * Describes one memory module by identifier, maker, part number and size.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface IMemoryModuleInfo
    {
        int Id { get; }
        string Manufacturer { get; }
        string PartNumber { get; }
        ulong ModuleSize { get; }
    }
}
