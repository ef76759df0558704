/*
 * Command that uninstalls the Windows service named after the current platform. It does nothing
 * and succeeds when no such service is installed, and a ServiceInstallerException is logged and
 * yields false.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.Utilities;

namespace Renrimex.RAMDisk.Commands
{
    [Command("delete_service")]
    internal class DeleteServiceCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public DeleteServiceCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            try
            {
                var name = Host.ApplicationServices.Platform.PlatformName;
                if (ServiceInstaller.ServiceIsInstalled(name))
                {
                    ServiceInstaller.Uninstall(name);
                }
                // Reached both after an uninstall and when the service was never installed.
                return true;
            }
            catch (ServiceInstallerException e)
            {
                Logger.InfoException("Service uninstall failed", e);
                return false;
            }
        }
    }
}
