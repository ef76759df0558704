/*
 * Hosts the command-line program. Initialize installs a private synchronization context on the
 * current thread, builds a MEF container from a fixed set of assemblies, initializes every
 * exported module and collects the exported commands, and Run needs it done first. Run picks the
 * first command whose aliases match the first argument, checks its interactive restrictions,
 * executes it, drains queued callbacks and sets the exit code. Background operations post their
 * updates to that context, so WaitFor pumps the loop on the calling thread until an operation is
 * Complete, printing each new status text.
 */
namespace Renrimex.RAMDisk.App
{
    // ----- Renrimex Usings ------------------------------------------------------
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Threading;
    using Commands;
    using HardwareInfo;
    using Interfaces.Infrastructure;
    using Interfaces.Models;
    using Interfaces.ViewModels;
    using Utilities;

    // ----- Framework Usings ----------------------------------------------------
    using Microsoft.Practices.Prism.Modularity;

    /// <summary>
    ///     The command-line host: composes the program's parts and runs its typed commands.
    /// </summary>
    public class Cli : ICommandHost
    {
        /// <summary>
        /// The queue that work posted to the synchronization context lands in; it only runs when
        /// this host calls RunUntil or RunPending.
        /// </summary>
        private readonly EventLoop _eventLoop = new EventLoop();
        private CompositionContainer _container;
        private List<ICommand> _commands;
        private ApplicationServices _applicationServices;

        /// <summary>
        ///     Installs the event loop that the models' background operations report to, and composes the program's parts.
        /// </summary>
        public void Initialize()
        {
            // Set before composing, so any part that captures the current context while being
            // created gets this loop.
            SynchronizationContext.SetSynchronizationContext(_eventLoop);
            // Parts are found only in the assemblies that contain these types.
            var catalog = new AggregateCatalog(
                new[] { typeof(Cli), typeof(BaseModule), typeof(ICommand), typeof(HWInfo), typeof(NullLogManager), typeof(OperatingSystemInfo) }
                    .Select(type => new AssemblyCatalog(type.Assembly)));
            _container = new CompositionContainer(catalog);
            // Registers this host, so parts importing ICommandHost receive this instance.
            _container.ComposeExportedValue<ICommandHost>(this);
            // The cast gives access to UserCanAnswer, which Run sets; it throws
            // InvalidCastException if the export is another IApplicationServices type.
            _applicationServices = (ApplicationServices)_container.GetExportedValue<IApplicationServices>();
            foreach (var module in _container.GetExportedValues<IModule>())
            {
                module.Initialize();
            }
            // Taken once; DoCommand and ShowUsage scan this list.
            _commands = _container.GetExportedValues<ICommand>().ToList();
        }

        /// <summary>
        ///     Runs the command named by the arguments, or shows the usage when there is none.
        /// </summary>
        /// <param name="args">The command and its arguments</param>
        /// <param name="interactive">Whether a user at the console may be asked questions and may start an interactive session</param>
        public bool Run(string[] args, bool interactive = false)
        {
            // Set before the command runs, so its questions are declined unless interactive is
            // true.
            _applicationServices.UserCanAnswer = interactive;
            ShellViewModel.OnStartup(false);
            // No arguments runs help; otherwise the first argument names the command and the rest
            // are its arguments, e.g. ["x","a","b"] runs x with ["a","b"].
            var result = args.Length == 0 ? DoCommand("help") : DoCommand(args[0], args.Skip(1).ToArray());
            // Runs callbacks still queued after the command returns.
            _eventLoop.RunPending();
            // 0 for success, 1 for failure.
            Environment.ExitCode = result ? 0 : 1;
            return result;
        }

        public bool DoCommand(string command, params string[] args)
        {
            // Matches Aliases only, ignoring case; the first matching command in container order
            // wins.
            var target = _commands.FirstOrDefault(c => c.Aliases.Contains(command, StringComparer.OrdinalIgnoreCase));
            if (target == null)
            {
                ShowError("Unknown command \"{0}\". Type \"help\" for the list of commands.", command);
                return false;
            }
            // Interactive changes only through its setter and is separate from UserCanAnswer,
            // which NonInteractive reports.
            if (target.InteractiveOnly && !Interactive)
            {
                ShowError("{0} is only available in an interactive session", target.Keyword);
                return false;
            }
            if (target.ImmediateOnly && Interactive)
            {
                ShowError("{0} is not available in an interactive session", target.Keyword);
                return false;
            }
            return target.Execute(args);
        }

        public void SetStatus(string format, params object[] args)
        {
            // With no arguments the text is printed as is, so braces in a plain message don't
            // reach string.Format.
            Console.Out.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        public void ShowError(string format, params object[] args)
        {
            Console.Error.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>
        /// Collects each task the source announces as added while the action runs, unsubscribes
        /// even if the action throws, then waits for the tasks in announcement order. Removal
        /// notices are ignored, and if the action throws, no task is waited for.
        /// </summary>
        public void RunTask(IBackgroundTaskSource backgroundTaskSource, Action action)
        {
            var tasks = new List<IProgress>();
            EventHandler<BackgroundTaskEventArgs> added = (sender, e) =>
                {
                    if (e.Added)
                    {
                        tasks.Add(e.Task);
                    }
                };
            backgroundTaskSource.BackgroundTasksChanged += added;
            try
            {
                action();
            }
            finally
            {
                backgroundTaskSource.BackgroundTasksChanged -= added;
            }
            foreach (var task in tasks)
            {
                WaitFor(task);
            }
        }

        public void RunTask(Func<IProgress> func)
        {
            // A null progress returns at once through WaitFor's null check.
            WaitFor(func());
        }

        public bool Interactive { get; set; }

        public bool NonInteractive
        {
            // Reports the interactive flag of the latest Run, not the Interactive property.
            get { return !_applicationServices.UserCanAnswer; }
        }

        public IShellViewModel ShellViewModel
        {
            // Resolved from the container on each read rather than stored.
            get { return _container.GetExportedValue<IShellViewModel>(); }
        }

        public IBranding Branding
        {
            get { return ApplicationServices.Branding; }
        }

        public IApplicationServices ApplicationServices
        {
            get { return _applicationServices; }
        }

        public IDriver Driver
        {
            get { return _container.GetExportedValue<IDriver>(); }
        }

        public int WindowWidth
        {
            get
            {
                try
                {
                    // Falls back to 80 columns when the width is zero or reading it throws, as it
                    // can when there is no console window.
                    return Console.WindowWidth > 0 ? Console.WindowWidth : 80;
                }
                catch (Exception)
                {
                    return 80;
                }
            }
        }

        public string PromptForCommand()
        {
            Console.Out.Write("{0}> ", Branding.AppName);
            return Console.In.ReadLine();
        }

        public void ShowUsage()
        {
            SetStatus("Usage: {0} <command>\n\nCommands:", Branding.ExecutableName);
            // Width of the help text column: window width less 25, at least 20. Example: 80
            // columns gives 55, 40 gives 20.
            var width = Math.Max(WindowWidth - 25, 20);
            foreach (var command in _commands.Where(c => !c.Internal).OrderBy(c => c.Keyword))
            {
                // Keyword first, then the aliases, with repeats removed, so a keyword also listed
                // as an alias appears once.
                var names = string.Join(", ", new[] { command.Keyword }.Concat(command.Aliases).Distinct());
                var note = command.InteractiveOnly ? " (interactive session only)" : command.ImmediateOnly ? " (not in an interactive session)" : "";
                // Only the first wrapped line shows the names; later lines leave the 20-character
                // name column blank.
                foreach (var row in StringUtilities.WordWrap(command.HelpText + note, width).Select((text, i) => new { text, i }))
                {
                    SetStatus("  {0,-20} {1}", row.i == 0 ? names : "", row.text);
                }
            }
        }

        /// <summary>
        ///     Runs the event loop until the background operation completes, showing its status as it changes.
        /// </summary>
        private void WaitFor(IProgress task)
        {
            if (task == null)
            {
                return;
            }
            string shown = null;
            PropertyChangedEventHandler changed = (sender, e) =>
                {
                    // Prints only when the status text is non-empty and differs from the last one
                    // shown, so events that change only Progress print nothing.
                    if (!string.IsNullOrEmpty(task.StatusText) && task.StatusText != shown)
                    {
                        shown = task.StatusText;
                        // The percentage appears only when Progress lies in 0..1; e.g. 0.42 adds
                        // 42 percent, formatted for the current culture.
                        SetStatus(task.Progress >= 0 && task.Progress <= 1 ? "{0} ({1:P0})" : "{0}", shown, task.Progress);
                    }
                };
            task.PropertyChanged += changed;
            try
            {
                // Runs posted work on this thread until Complete turns true, checking it at least
                // every 100 ms because TryTake waits no longer.
                _eventLoop.RunUntil(() => task.Complete);
            }
            finally
            {
                task.PropertyChanged -= changed;
            }
        }

        /// <summary>
        ///     The synchronization context of the command-line program: work posted to it runs when the host pumps it.
        /// </summary>
        private sealed class EventLoop : SynchronizationContext
        {
            /// <summary>
            /// Unbounded and thread-safe, so Post may be called from any thread.
            /// </summary>
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

            /// <summary>
            /// Never runs the callback inline; it waits for the loop. Send isn't overridden, so it
            /// keeps the base class's synchronous call on the caller's thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                // Returns this instance, so every copy shares the same queue.
                return this;
            }

            public void RunUntil(Func<bool> done)
            {
                Action action;
                while (!done())
                {
                    // Waits up to 100 ms for work, then checks done again.
                    if (_queue.TryTake(out action, 100))
                    {
                        action();
                    }
                }
            }

            public void RunPending()
            {
                Action action;
                // Doesn't wait; callbacks posted by earlier callbacks also run, as long as the
                // queue isn't empty when checked.
                while (_queue.TryTake(out action))
                {
                    action();
                }
            }
        }
    }
}
