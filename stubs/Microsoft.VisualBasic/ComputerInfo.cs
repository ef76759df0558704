// Stand-in for Microsoft.VisualBasic.Devices.ComputerInfo (Microsoft.VisualBasic.dll, not in Debian's Mono): the memory size, read from /proc/meminfo.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.VisualBasic.Devices
{
    public class ComputerInfo
    {
        /// <summary>The machine's physical memory in bytes (MemTotal of /proc/meminfo).</summary>
        public ulong TotalPhysicalMemory
        {
            get
            {
                // This stub works only where /proc/meminfo exists, unlike the library's class.
                var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:", StringComparison.Ordinal));
                return ulong.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
            }
        }
    }
}
