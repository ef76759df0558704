/*
 * Internal command that extracts the driver files and returns whether that succeeded.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("install_driver_files")]
    internal class InstallDriverFilesCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public InstallDriverFilesCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            return Host.Driver.ExtractDriverFiles();
        }
    }
}
