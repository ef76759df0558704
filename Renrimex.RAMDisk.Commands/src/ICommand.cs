/*
 * Contract for a runnable command: its metadata plus argument checking and execution.
 */
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    public interface ICommand : ICommandData
    {
        bool Parse([NotNull, ItemNotNull] params string[] args);

        /// <summary>
        /// Returns false when the arguments are rejected or the command fails.
        /// </summary>
        bool Execute([NotNull, ItemNotNull] params string[] args);
    }
}
