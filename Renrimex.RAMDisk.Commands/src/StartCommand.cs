/*
 * Command that starts the RAM disk volume through the shell view model's start command, run as a
 * background task tied to the volume.
 */
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [Command("start", "Start the driver")]
    internal class StartCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public StartCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            // Execute has already parsed, so this repeats the zero-argument check.
            if (!Parse(args))
                return false;
            Host.SetStatus("Starting {0} driver", Host.Branding.BrandedAppName);
            var target = Host.ShellViewModel;
            if (target.Volume.StartVolume.CanExecute(null))
            {
                Host.RunTask(target.Volume,
                             delegate
                             {
                                 target.Volume.StartVolume.Execute(null);
                             });
                // Success is judged by whether the volume can now be stopped, i.e. whether it
                // ended up started.
                return target.Volume.StopVolume.CanExecute(null);
            }
            Host.SetStatus("Cannot start");
            // When the volume cannot be started, the current status is shown to explain why.
            Host.DoCommand("status");
            return false;
        }
    }
}
