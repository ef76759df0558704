/*
 * Command that deletes the driver file through the driver controller and reports success in the
 * status line. Security, access and IO failures are logged and turned into a false result, and any
 * other exception is logged and rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Security;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("delete_driver_file")]
    internal class DeleteDriverFileCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public DeleteDriverFileCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            try
            {
                Host.ApplicationServices.DriverController.DeleteDriverFile();
                Host.SetStatus("Driver file deleted");
            }
            catch (Exception e)
            {
                Logger.InfoException("Delete driver file in UninstallCleanup failed", e);
                // Only these three kinds are treated as an ordinary failure, so a locked or
                // protected file yields false instead of an exception.
                if (e is SecurityException || e is UnauthorizedAccessException || e is IOException)
                    return false;
                throw;
            }
            return true;
        }
    }
}
