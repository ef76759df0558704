/*
 * Command, also named "?" and "usage", that asks the host to print usage text and takes no
 * arguments.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("help", "Show this help"), CommandAlias(new[]{"?", "usage"})]
    internal class HelpCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public HelpCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            // Parse rejects any arguments, so "help x" shows an error instead of the usage.
            if (Parse(args))
            {
                Host.ShowUsage();
                return true;
            }
            return false;
        }
    }
}
