/*
 * Command that removes the driver's device class key from HKEY_LOCAL_MACHINE together with all its
 * subkeys. Access and security failures are logged and return false; other exceptions are logged
 * and rethrown.
 */
using System;
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Microsoft.Win32;

namespace Renrimex.RAMDisk.Commands
{
    [Command("delete_guid")]
    internal class DeleteGuidCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public DeleteGuidCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            try
            {
                // Passing false means a missing key does not throw, so running the command again
                // after the key is gone still succeeds.
                Registry.LocalMachine.DeleteSubKeyTree("SYSTEM\\CurrentControlSet\\Control\\Class\\{D617FEC5-776C-4856-AA34-65D4603F2B2C}", false);
                Host.SetStatus("Driver GUID deleted");
                return true;
            }
            catch (Exception e)
            {
                Logger.InfoException("Failed to delete GUID", e);
                if (e is UnauthorizedAccessException || e is System.Security.SecurityException)
                    return false;
                throw;
            }
        }
    }
}
