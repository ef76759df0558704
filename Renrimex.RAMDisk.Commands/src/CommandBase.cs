/*
 * Abstract base for all commands, exported to MEF as ICommand through InheritedExport while the
 * base itself is not discoverable. The constructor reads the command's metadata from its own class
 * attributes, and the ICommandData properties pass that metadata through. Execute runs Parse and,
 * only if it succeeds, DoExecute.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.RAMDisk.Commands
{
    [PartNotDiscoverable, InheritedExport(typeof(ICommand))]
    internal abstract class CommandBase : ICommand
    {
        [NotNull]
        protected readonly ICommandHost Host;

        private readonly CommandAttribute _metadata;
        private readonly CommandAliasAttribute[] _aliasAttributes;

        /// <summary>
        /// Created on first use by the Logger property and kept for the life of the command.
        /// </summary>
        private IFormalLogger _logger;

        [NotNull]
        protected IFormalLogger Logger
        {
            get
            {
                // The logger is requested from the log manager once, keyed by the concrete command
                // type.
                return _logger ?? (_logger = Host.ApplicationServices.LogManager.GetLogger(GetType()));
            }
        }

        public abstract bool Parse(params string[] args);

        public bool Execute(params string[] args)
        {
            // Short-circuit: DoExecute is skipped when Parse rejects the arguments.
            return Parse(args) && DoExecute(args);
        }

        protected abstract bool DoExecute([NotNull] string[] args);

        protected CommandBase([NotNull] ICommandHost host)
        {
            Host = host;
            // Each concrete command class must carry a CommandAttribute or a derived one on itself
            // (inherit is false); otherwise indexing [0] throws.
            _metadata = ((CommandAttribute)GetType().GetCustomAttributes(typeof(CommandAttribute), false)[0]);
            // May be empty when the class has no CommandAlias attributes.
            _aliasAttributes = ((CommandAliasAttribute[])GetType().GetCustomAttributes(typeof(CommandAliasAttribute), false));
        }

        public IEnumerable<string> Aliases
        {
            get
            {
                // Alias names come first and the keyword last, so HelpCommand gives "?", "usage",
                // "help".
                return _aliasAttributes.SelectMany(attribute => attribute.Aliases).Concat(_metadata.Aliases);
            }
        }

        public string Keyword
        {
            get
            {
                return _metadata.Keyword;
            }
        }

        public string HelpText
        {
            get
            {
                return _metadata.HelpText;
            }
        }

        public bool Internal
        {
            get
            {
                return _metadata.Internal;
            }
        }

        public bool InteractiveOnly
        {
            get
            {
                return _metadata.InteractiveOnly;
            }
        }

        public bool ImmediateOnly
        {
            get
            {
                return _metadata.ImmediateOnly;
            }
        }
    }
}
