/*
 * Provides the command-line program's IApplicationServices, exported to MEF. Shared models come
 * from imports; the platform details and license factory are resolved lazily on first use, and the
 * license is created once and cached. Questions and path prompts read a line from the console only
 * when UserCanAnswer is set, and otherwise act as declined or cancelled. Dialogs, web pages and
 * Disk Management become printed messages.
 */
namespace Renrimex.RAMDisk.App
{
    // ----- Renrimex Usings ------------------------------------------------------
    using System;
    using System.ComponentModel.Composition;
    using Interfaces.Infrastructure;
    using Interfaces.Models;
    using Utilities;

    /// <summary>
    ///     The services of the command-line program: the shared models, and the user's console for questions and messages.
    /// </summary>
    [Export(typeof (IApplicationServices))]
    public class ApplicationServices : IApplicationServices
    {
        /// <summary>
        /// Created with the services object, and DriverController returns this same instance on
        /// each read.
        /// </summary>
        private readonly DriverController _driverController = new DriverController();
        private ILicense _license;

        [Import]
        public IApplicationSettings ApplicationSettings { get; private set; }

        [Import]
        public IBranding Branding { get; private set; }

        [Import]
        public IHWInfo HWInfo { get; private set; }

        [Import]
        public ILogManager LogManager { get; private set; }

        /// <summary>
        /// Lazy, so the platform details export is created only when Platform is first read.
        /// </summary>
        [Import]
        private Lazy<IPlatformDetails> PlatformDetails { get; set; }

        [Import]
        private Lazy<ILicenseFactory> LicenseFactory { get; set; }

        /// <summary>
        ///     Whether a user at the console can answer questions; when not, they are declined.
        /// </summary>
        public bool UserCanAnswer { get; set; }

        public ILicense License
        {
            // Created from the factory on first read and cached in _license, so later reads return
            // the same object.
            get { return _license ?? (_license = LicenseFactory.Value.CreateDefaultLicenseObject()); }
        }

        public IPlatformDetails Platform
        {
            get { return PlatformDetails.Value; }
        }

        public IDriverController DriverController
        {
            get { return _driverController; }
        }

        public bool AskQuestion(string caption, string question)
        {
            // Example: "Yes " trims to a y start and gives true; an empty line, "n", or null from
            // a declined prompt or end of input gives false, the [y/N] default.
            var answer = Ask(string.Format("{0}: {1} [y/N] ", caption, question));
            return answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }

        public void ShowMessage(string caption, string message)
        {
            Console.Out.WriteLine("{0}: {1}", caption, message);
        }

        public string GetOpenFilePath(string initialPath, string defaultExtension, string filter)
        {
            // The extension and filter are ignored; the console prompt offers only the initial
            // path.
            return AskPath("Open file", initialPath);
        }

        public string GetSaveFilePath(string initialPath, string defaultExtension, string filter, bool overwritePrompt)
        {
            return AskPath("Save file", initialPath);
        }

        public IRegistryService GetRegistryService(string keyPath)
        {
            return new RegistryService(keyPath);
        }

        public IServiceController GetServiceController(string serviceName)
        {
            return new WindowsServiceController(serviceName);
        }

        /// <summary>
        ///     No view exists in the command-line program.
        /// </summary>
        public T GetView<T>()
        {
            // Gives null for reference types, so callers get no view here.
            return default(T);
        }

        public IDownloader NewDownloader()
        {
            return new Downloader();
        }

        public IEventLogScanner NewEventLogScanner()
        {
            return new EventLogScanner(LogManager);
        }

        public void OpenDiskManagement()
        {
            // Prints the instruction instead of launching anything.
            ShowMessage("Disk Management", "Open Disk Management (diskmgmt.msc) to initialize the disk.");
        }

        public void OpenWebpage(Uri url)
        {
            ShowMessage("Web page", url.ToString());
        }

        public void ShowDocument(string path)
        {
            ShowMessage("Document", path);
        }

        private string AskPath(string caption, string initialPath)
        {
            var path = Ask(string.Format("{0} [{1}]: ", caption, initialPath));
            if (path == null)
            {
                return null;
            }
            // Example: with initial path "a.img", a blank line returns "a.img", " b.img " returns
            // "b.img", and null (declined or end of input) returns null.
            return path.Trim().Length == 0 ? initialPath : path.Trim();
        }

        private string Ask(string prompt)
        {
            // Returns null without printing; AskQuestion turns that into No and AskPath into a
            // cancelled path.
            if (!UserCanAnswer)
            {
                return null;
            }
            Console.Out.Write(prompt);
            // ReadLine gives null at end of input, which callers handle the same way as a declined
            // question.
            return Console.In.ReadLine();
        }
    }
}
