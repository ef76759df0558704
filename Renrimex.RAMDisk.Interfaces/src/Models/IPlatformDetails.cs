/*
 * Read-only host facts with change notification: whether the OS is 64-bit or a server edition,
 * physical and upper memory in megabytes, whether high memory is supported and whether AMD memory
 * is present, the boot sectors and file systems it supports, and the size cap for unlicensed
 * disks.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public interface IPlatformDetails : INotifyPropertyChanged
    {
        ReadOnlyCollection<FormatBootSector> BootSectorsSupported { get; }

        string DeviceName { get; }

        bool HaveAmdMemory { get; }

        ReadOnlyCollection<FormatFileSystem> FileSystemsSupported { get; }

        bool Is64Bit { get; }

        bool IsServer { get; }

        uint PhysicalMemoryMegabytes { get; }

        string PlatformId { get; }

        string PlatformName { get; }

        uint UnlicensedDiskMaxMegabytes { get; }

        uint UpperAddressUsedMegabytes { get; }

        uint UpperMemoryAvailableMegabytes { get; }

        bool UseHighMemorySupported { get; }
    }
}
