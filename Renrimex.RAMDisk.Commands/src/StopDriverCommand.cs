/*
 * Internal command that stops the driver as a host task, logging and flushing before it rethrows
 * any failure.
 */
using System;
using System.ComponentModel.Composition;

namespace Renrimex.RAMDisk.Commands
{
    [Command("stop_driver")]
    internal class StopDriverCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public StopDriverCommand(ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            try
            {
                // The driver's StopDriver method is passed to the RunTask overload that takes a
                // function returning IProgress.
                Host.RunTask(Host.Driver.StopDriver);
                return true;
            }
            catch (Exception e)
            {
                Logger.InfoException("Driver stop failed", e);
                Host.ApplicationServices.LogManager.Flush();
                throw;
            }
        }
    }
}
