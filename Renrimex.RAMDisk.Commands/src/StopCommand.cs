/*
 * Command that stops the RAM disk volume through the shell view model's stop command, run as a
 * background task tied to the volume.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("stop", "Stop the driver")]
    internal class StopCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public StopCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            Host.SetStatus("Stopping {0} driver", Host.Branding.BrandedAppName);
            var target = Host.ShellViewModel;
            if (target.Volume.StopVolume.CanExecute(null))
            {
                Host.RunTask(target.Volume,
                             delegate
                             {
                                 target.Volume.StopVolume.Execute(null);
                             });
                // Success is judged by whether the volume can now be started, i.e. whether it
                // ended up stopped.
                return target.Volume.StartVolume.CanExecute(null);
            }
            // "Cannot stop" is shown only when neither stopping nor starting is possible; if start
            // is possible the volume is already stopped and only the status follows.
            if (!target.Volume.StartVolume.CanExecute(null))
            {
                Host.SetStatus("Cannot stop");
            }
            Host.DoCommand("status");
            return false;
        }
    }
}
