/*
 * Base for commands that take no arguments: Parse accepts only an empty argument list.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [PartNotDiscoverable]
    internal abstract class ZeroArgCommand : CommandBase
    {
        protected ZeroArgCommand([NotNull] ICommandHost host) : base(host)
        {}

        public override bool Parse(params string[] args)
        {
            if (args.Length == 0)
                return true;
            // For example, "status x" shows "status does not take any arguments" and the command
            // does not run.
            Host.ShowError("{0} does not take any arguments", Keyword);
            return false;
        }
    }
}
