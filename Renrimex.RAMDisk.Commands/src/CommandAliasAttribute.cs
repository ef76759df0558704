/*
 * Attribute that gives a command class extra names besides its keyword, and it may be applied more
 * than once.
 */
using System;
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [PublicAPI, AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class CommandAliasAttribute : Attribute
    {
        public IEnumerable<string> Aliases
        {
            get;
            private set;
        }

        public CommandAliasAttribute(params string[] aliases)
        {
            // The params array is stored as given, so CommandAlias(new[]{"?", "usage"}) and
            // CommandAlias("?", "usage") yield the same aliases.
            Aliases = aliases;
        }
    }
}
