/*
 * Internal command that runs the install cleanup steps in a fixed order and always reports
 * success.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("install_cleanup")]
    internal class InstallCleanupCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public InstallCleanupCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            // Order: stop the driver, clear the driver store, delete the driver file, then delete
            // the class key; each step's result is ignored.
            Host.DoCommand("stop_driver");
            Host.DoCommand("clear_driver_store");
            Host.DoCommand("delete_driver_file");
            Host.DoCommand("delete_guid");
            return true;
        }
    }
}
