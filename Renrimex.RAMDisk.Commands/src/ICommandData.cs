/*
 * Metadata every command exposes: its names, help text and flags for where it may be used.
 */
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    public interface ICommandData
    {
        /// <summary>
        /// Every name the command answers to, its keyword included.
        /// </summary>
        [NotNull, ItemNotNull]
        IEnumerable<string> Aliases
        {
            get;
        }

        [NotNull]
        string Keyword
        {
            get;
        }

        [NotNull]
        string HelpText
        {
            get;
        }

        /// <summary>
        /// Set for commands declared with a keyword only and no help text.
        /// </summary>
        bool Internal
        {
            get;
        }

        bool InteractiveOnly
        {
            get;
        }

        bool ImmediateOnly
        {
            get;
        }
    }
}
