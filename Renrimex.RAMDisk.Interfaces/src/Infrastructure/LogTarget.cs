/*
 * The log destinations whose level ILogManager.SetLogLevel sets.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    public enum LogTarget
    {
        File,
        Console,
        SyncConsole
    }
}
