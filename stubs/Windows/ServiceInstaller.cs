// Stand-in for Windows' Service Control Manager (OpenService, DeleteService, QueryServiceStatus), which does not exist here: a service is its registry key.
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.Utilities
{
    /// <summary>
    ///     Finds and deletes Windows services. A service is installed when its key under
    ///     HKLM\SYSTEM\CurrentControlSet\Services holds its Type (which the device installation writes).
    /// </summary>
    public static class ServiceInstaller
    {
        /// <summary>Whether the service is installed.</summary>
        public static bool ServiceIsInstalled(string serviceName)
        {
            using (var key = Machine.OpenServiceKey(serviceName))
            {
                return key != null && key.GetValue("Type") != null;
            }
        }

        /// <summary>Deletes the service, and with it its key and parameters.</summary>
        /// <exception cref="ServiceInstallerException">The service is not installed, is running, or could not be deleted</exception>
        public static void Uninstall(string serviceName)
        {
            if (!ServiceIsInstalled(serviceName))
            {
                throw new ServiceInstallerException("The service " + serviceName + " is not installed");
            }

            var state = Machine.Read();
            if (state.Running && string.Equals(state.Service, serviceName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ServiceInstallerException("The service " + serviceName + " is running");
            }

            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(Machine.ServicesKey + serviceName);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is SecurityException || exception is ArgumentException)
            {
                throw new ServiceInstallerException("Unable to delete the service " + serviceName + ": " + exception.Message, exception);
            }
        }
    }

    /// <summary>A service could not be found or deleted.</summary>
    [Serializable]
    public class ServiceInstallerException : Exception
    {
        /// <summary>Creates the exception with its message.</summary>
        public ServiceInstallerException(string message)
            : base(message)
        {
        }

        /// <summary>Creates the exception with its message and the exception that caused it.</summary>
        public ServiceInstallerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The status of a Windows service, as the Service Control Manager reports it.</summary>
    public class WindowsServiceController : IServiceController
    {
        private readonly string _serviceName;

        /// <summary>Creates the controller of the named service (e.g. RAMDiskVE).</summary>
        public WindowsServiceController(string serviceName)
        {
            _serviceName = serviceName;
        }

        /// <summary>NotDetected when the service is not installed, Running while its device's driver runs, else Stopped.</summary>
        public ServiceStatus Status
        {
            get
            {
                if (!ServiceInstaller.ServiceIsInstalled(_serviceName))
                {
                    return ServiceStatus.NotDetected;
                }

                var state = Machine.Read();
                return state.Running && string.Equals(state.Service, _serviceName, StringComparison.OrdinalIgnoreCase)
                    ? ServiceStatus.Running
                    : ServiceStatus.Stopped;
            }
        }
    }
}
