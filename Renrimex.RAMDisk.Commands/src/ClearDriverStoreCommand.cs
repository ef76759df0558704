/*
 * Removes this product's driver packages from the Windows driver store by running pnputil in the
 * background. DoExecute hands DoClearDriverStore to BackgroundOperation through Host.RunTask, and
 * a completion delegate reads the task's boolean into rval and reports the final progress message.
 * DoClearDriverStore first reads "pnputil -e" output into key/value records and collects the
 * published names of matching packages. It then uninstalls each package in turn, so one failure
 * does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.Utilities;

namespace Renrimex.RAMDisk.Commands
{
    [Command("clear_driver_store")]
    internal class ClearDriverStoreCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public ClearDriverStoreCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            // On any platform other than the one named here, the command reports that there is no
            // driver store and counts as a success.
            if (Host.ApplicationServices.Platform.PlatformId != "VE")
            {
                Host.SetStatus("No driver store on this platform");
                return true;
            }
            try
            {
                // Only the completion delegate writes rval, so it stays false unless that delegate
                // has run by the time RunTask returns.
                var rval = false;

                Host.RunTask(delegate
                             {
                                 // The work delegate ignores the logger it is given and returns
                                 // DoClearDriverStore's result as the task's boolean.
                                 return BackgroundOperation.Start((progress, logger) => DoClearDriverStore(progress), delegate(IReportProgress progress, Task<bool> task)
                                                                                                                                     {
                                                                                                                                         try
                                                                                                                                         {
                                                                                                                                             // Reading task.Result rethrows any exception from
                                                                                                                                             // DoClearDriverStore, so a failure in the background
                                                                                                                                             // work takes the catch path below.
                                                                                                                                             rval = task.Result;
                                                                                                                                         }
                                                                                                                                         catch (Exception e)
                                                                                                                                         {
                                                                                                                                             // The log is flushed before the rethrow so the error
                                                                                                                                             // entry is written out even if the exception ends
                                                                                                                                             // the process.
                                                                                                                                             Logger.ErrorException("Failed to clear driver store", e);
                                                                                                                                             Host.ApplicationServices.LogManager.Flush();
                                                                                                                                             if (e is System.IO.FileNotFoundException)
                                                                                                                                                 rval = false;
                                                                                                                                             throw;
                                                                                                                                         }
                                                                                                                                         // Progress is set to 1.0 only after a normal result,
                                                                                                                                         // and the message tells whether every package was
                                                                                                                                         // removed.
                                                                                                                                         progress.ReportProgress(1.0, rval ? "Cleared driver store" : "Failed to clear driver store", true);
                                                                                                                                     },
                                                             Logger);
                             });
                return rval;
            }
            catch (Exception e)
            {
                // Failures from RunTask are logged at info level and flushed, then rethrown to the
                // caller.
                Logger.InfoException("Failed to clear driver store", e);
                Host.ApplicationServices.LogManager.Flush();
                throw;
            }
        }

        /// <summary>
        /// Returns true when no matching package is found or when every matching package is
        /// uninstalled, and false as soon as any uninstall throws DeviceControlException.
        /// </summary>
        private bool DoClearDriverStore(IReportProgress progress)
        {
            var rval = true;
            progress.ReportProgress(-1.0, "Collecting driver package information");
            var names = new List<string>();
            using (var pnputil = new Process {
                                                 StartInfo = {
                                                                 FileName = "pnputil.exe",
                                                                 Arguments = "-e",
                                                                 UseShellExecute = false,
                                                                 CreateNoWindow = true,
                                                                 RedirectStandardOutput = true
                                                             }
                                             })
            {
                pnputil.Start();
                // Holds the fields of the pnputil record being read; a blank or non-matching line
                // closes the record.
                var fields = new Dictionary<string, string>();
                string line;
                // At end of output, an empty line is substituted while a record is still pending
                // so the last record is checked; after it is cleared the next read is null again
                // and the loop ends.
                while ((line = pnputil.StandardOutput.ReadLine() ?? (fields.Count > 0 ? "" : null)) != null)
                {
                    line = line.Trim();
                    // Matches "Key : value", where the key is words separated by single spaces;
                    // for "Published name :   pkg.inf" group 1 is "Published name" and group 2 is
                    // "pkg.inf".
                    var match = Regex.Match(line, "^(\\w+(?: \\w+)*) :\\s*(.*)$");
                    if (match.Success)
                    {
                        // A repeated key in one record overwrites the earlier value.
                        fields[match.Groups[1].ToString().Trim()] = match.Groups[2].ToString().Trim();
                    }
                    else
                    {
                        string value;
                        string name;
                        // A record is kept only if its provider matches exactly, its class is one
                        // of the two accepted values and it has a published name; name holds the
                        // provider first and is then reused for the published name.
                        if (fields.TryGetValue("Driver package provider", out name) && name == "Renrimex, Inc." && fields.TryGetValue("Class", out value) && ((value == "Renrimex RAMDisk Devices") || (value == "Unknown driver class")) && fields.TryGetValue("Published name", out name))
                        {
                            names.Add(name);
                        }
                        // The record is cleared whether or not it matched, so fields never carry
                        // over from one package to the next.
                        fields.Clear();
                    }
                }
                pnputil.Close();
            }

            progress.ReportProgress(String.Format(CultureInfo.InvariantCulture, "{0} files to process", names.Count));
            for (var i = 0; i < names.Count; i++)
            {
                var name = names[i];
                // Progress is the share of packages already handled, so with 4 names it reports 0,
                // 0.25, 0.5 and 0.75 before each removal, and the completion delegate then reports
                // 1.0.
                progress.ReportProgress(i / (double)names.Count, String.Format(CultureInfo.InvariantCulture, "Removing {0}", name));
                try
                {
                    Logger.Info("Delete {0} from driver store", name);
                    // Each published name is uninstalled on its own, and the second argument is
                    // passed as true for every package.
                    DevCon.UninstallOemInf(name, true);
                }
                catch (DeviceControlException e)
                {
                    // The failure is logged and reported, and the loop goes on to the remaining
                    // packages; the overall result becomes false.
                    Logger.InfoException("Unable to remove " + name, e);
                    progress.ReportProgress(String.Format(CultureInfo.InvariantCulture, "Removing {0} failed: {1}", name, e.Message));
                    rval = false;
                }
            }
            return rval;
        }
    }
}
