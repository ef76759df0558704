namespace Renrimex.RAMDisk.Interfaces.Models
{
    /// <summary>
    ///     When Windows starts the driver; the values are the service's Start codes.
    /// </summary>
    public enum DriverStartType
    {
        /// <summary>
        /// Stored as the service Start code, so renumbering breaks the driver's reading. The code 1
        /// has no member.
        /// </summary>
        Boot = 0,
        Auto = 2,
        Manual = 3,
        Never = 4
    }
}
