namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;

    /// <summary>
    ///     Represents one registry key, its values read and written by name.
    /// </summary>
    public interface IRegistryService : IDisposable
    {
        /// <summary>
        /// Check this before reading or writing. Dispose the service after use.
        /// </summary>
        bool IsAvailable { get; }

        void Flush();

        void SetDWord<T>(string name, T value);

        void SetString(string name, string value);

        T GetValue<T>(string name, T defaultValue);
    }
}
