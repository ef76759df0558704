using System;

namespace Renrimex.CpuIdClrBridge
{
    /// <summary>
    /// Options the CPUID library is initialized with.
    /// </summary>
    [Flags]
    public enum CpuIdConfigOptions
    {
        Default = 0
    }
}
