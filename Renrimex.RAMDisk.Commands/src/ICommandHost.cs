/*
 * Services that commands use from the program that runs them: status and error output, background
 * tasks, running other commands by name, and access to the shell view model, branding, application
 * services and driver. The Interactive flag is shared state that the interactive loop and the exit
 * command both read and write.
 */
using System;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk.Commands
{
    public interface ICommandHost
    {
        [StringFormatMethod("format")]
        void SetStatus([NotNull] string format, [NotNull, ItemCanBeNull] params object[] args);

        [StringFormatMethod("format")]
        void ShowError([NotNull] string format, [NotNull, ItemCanBeNull] params object[] args);

        /// <summary>
        /// Runs an action tied to a background task source; start and stop pass the volume view
        /// model here.
        /// </summary>
        void RunTask([NotNull] IBackgroundTaskSource backgroundTaskSource, [NotNull] Action action);

        /// <summary>
        /// Runs work that returns an IProgress; StopDriverCommand passes the driver's stop method
        /// to this overload.
        /// </summary>
        void RunTask([NotNull] Func<IProgress> func);

        [MustUseReturnValue]
        bool DoCommand([NotNull] string command, [NotNull, ItemNotNull] params string[] args);

        /// <summary>
        /// True while an interactive session is running; setting it to false ends the session loop.
        /// </summary>
        bool Interactive
        {
            get;
            set;
        }

        [NotNull]
        IShellViewModel ShellViewModel
        {
            get;
        }

        [NotNull]
        IBranding Branding
        {
            get;
        }

        [NotNull]
        IApplicationServices ApplicationServices
        {
            get;
        }

        [NotNull]
        IDriver Driver
        {
            get;
        }

        int WindowWidth
        {
            get;
        }

        /// <summary>
        /// When true, InteractiveCommand refuses to start a session.
        /// </summary>
        bool NonInteractive
        {
            get;
        }

        [NotNull]
        string PromptForCommand();

        void ShowUsage();
    }
}
