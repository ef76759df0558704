/*
 * Command that builds a status text for the driver and any invalid volume parameters and shows it
 * through the host status line.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.Utilities;

namespace Renrimex.RAMDisk.Commands
{
    [Command("status", "Show the current status")]
    internal class StatusCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public StatusCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            var vm = Host.ShellViewModel;
            var driver = Host.Driver;
            var driverController = Host.ApplicationServices.DriverController;
            var sb = new StringBuilder();
            // Stopped and started are checked first; any other state shows the controller's own
            // status value.
            if (driver.IsStopped)
            {
                sb.AppendFormat("{0} driver is stopped", Host.Branding.BrandedAppName);
            }
            else if (driver.IsStarted)
            {
                sb.AppendFormat("{0} driver is started", Host.Branding.BrandedAppName);
            }
            else
            {
                sb.AppendFormat("{0} driver is {1}", Host.Branding.BrandedAppName, driverController.Status);
            }
            if (vm.Volume.HasErrors)
            {
                // AppendLine after the two newlines leaves a blank line between the state line and
                // the heading.
                sb.AppendLine("\n\nSome parameters are invalid:");
                // Error messages are wrapped 5 columns short of the window width; with WindowWidth
                // 80 rows are at most 75 characters and 79 after the indent.
                foreach (var row in StringUtilities.WordWrap(vm.Volume.Errors.Select(e => e.Message), Host.WindowWidth - 5))
                {
                    // Empty rows are kept without the four-space indent.
                    sb.AppendLine(row.Length == 0 ? row : ("    " + row));
                }
            }
            Host.SetStatus(sb.ToString());
            return true;
        }
    }
}
