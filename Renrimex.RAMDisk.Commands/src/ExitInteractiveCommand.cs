/*
 * Interactive-only command, also reachable as "quit", that ends the interactive session.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [InteractiveCommand("exit", "Exit the interpreter"), CommandAlias("quit")]
    internal class ExitInteractiveCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public ExitInteractiveCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            // Clearing this flag stops InteractiveCommand's loop once the current command returns.
            Host.Interactive = false;
            return true;
        }
    }
}
