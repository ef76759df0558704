/*
 * Internal command that runs the install cleanup and then removes the service, always reporting
 * success.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("uninstall_cleanup")]
    internal class UninstallCleanupCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public UninstallCleanupCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            // Results of both steps are ignored, so this command returns true even if a step
            // fails.
            Host.DoCommand("install_cleanup");
            Host.DoCommand("delete_service");
            return true;
        }
    }
}
