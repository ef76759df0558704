/*
 * Declares read-only boolean properties for querying the host operating system's bitness, PAE,
 * platform, kernel and server edition.
 */
namespace Renrimex.RAMDisk
{

    public interface IOperatingSystemInfoBase
    {
        bool Is64Bit { get; }
        bool IsPaeEnabled { get; }
        bool IsWin32NT { get; }

        bool Is6XKernel { get; }
        bool Is5XKernel { get; }
        bool IsWinServer { get; }
        bool IsAdvancedServer { get; }
    }
}
