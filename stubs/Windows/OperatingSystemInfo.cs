// Stand-in for Windows' version information (GetVersionEx and the registry's product type), which does not exist here: it plays Windows 10 x64 workstation.
using System.ComponentModel.Composition;

namespace Renrimex.RAMDisk
{
    /// <summary>The version of Windows the program runs on: here Windows 10 x64 workstation, of the NT 6.x kernel family.</summary>
    [Export]
    public class OperatingSystemInfo
    {
        /// <summary>Whether Windows is of the NT family.</summary>
        public bool IsWin32NT => true;

        /// <summary>Whether the kernel is NT 5.x (Windows 2000, XP, Server 2003).</summary>
        public bool Is5XKernel => false;

        /// <summary>Whether the kernel is of the NT 6.x family (Vista and later, Windows 10 included).</summary>
        public bool Is6XKernel => true;

        /// <summary>Whether Windows is a server edition.</summary>
        public bool IsWinServer => false;

        /// <summary>Whether Windows is 64-bit.</summary>
        public bool Is64Bit => true;
    }
}
