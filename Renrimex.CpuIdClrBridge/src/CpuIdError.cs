namespace Renrimex.CpuIdClrBridge
{
    /// <summary>
    /// One or more error codes of type CpuIdErrorCode have been set on an operation.
    /// 
    /// For example, the Driver code will be set if kernel-mode drivers are required to return data
    /// (e.g. for reading DIMM SPDs), but the driver failed to load.
    /// </summary>
    enum CpuIdErrorCode
    {
        /// <summary>
        /// Single-bit values, so several codes can be ORed into one value, as the summary's "one or
        /// more" allows.
        /// </summary>
        NoError = 0x00000000,
        Evaluation = 0x00000001,
        Driver = 0x00000002,
        VmRunning = 0x00000004,
        Locked = 0x00000008
    }

    /// <summary>
    /// Extended error codes to CpuIdErrorCode.
    /// </summary>
    enum CpuIdExtendedErrorCode
    {
        /// <summary>
        /// Values overlap CpuIdErrorCode's, so compare only within this enum.
        /// </summary>
        EvalTrialVersion = 0x00000001,
        EvalTrialExpired = 0x00000002
    }
}
