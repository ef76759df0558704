/*
 * Declares the one object through which models and view models reach the settings, branding,
 * license, platform, hardware, logging and driver services. It also asks the host to show
 * questions, messages and file dialogs, to open registry keys, services, views, web pages and
 * documents, and to create downloaders and event log scanners.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Models;

    /// <summary>
    ///     Represents the services the hosting application offers to every model and view model.
    /// </summary>
    [PublicAPI]
    public interface IApplicationServices
    {
        IApplicationSettings ApplicationSettings { get; }

        IBranding Branding { get; }

        ILicense License { get; }

        IPlatformDetails Platform { get; }

        IHWInfo HWInfo { get; }

        ILogManager LogManager { get; }

        IDriverController DriverController { get; }

        bool AskQuestion(string caption, string question);

        void ShowMessage(string caption, string message);

        string GetOpenFilePath(string initialPath, string defaultExtension, string filter);

        /// <summary>
        /// The overwritePrompt flag is passed on to the host's save dialog.
        /// </summary>
        string GetSaveFilePath(string initialPath, string defaultExtension, string filter, bool overwritePrompt);

        IRegistryService GetRegistryService(string keyPath);

        IServiceController GetServiceController(string serviceName);

        T GetView<T>();

        /// <summary>
        /// A Downloader keeps its URL and query parameters, so a separate instance for each request
        /// keeps one request's parameters out of another's.
        /// </summary>
        IDownloader NewDownloader();

        IEventLogScanner NewEventLogScanner();

        void OpenDiskManagement();

        void OpenWebpage(Uri url);

        void ShowDocument(string path);
    }
}
