using System;
using System.IO;
using System.Linq;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// The driver package (.inf, .sys and .cat) of each platform, embedded in this assembly as
    /// <c>Drivers.&lt;PlatformName&gt;.&lt;ext&gt;</c> and extracted to <c>Drivers\&lt;PlatformId&gt;</c> beside the program
    /// </summary>
    internal static class EmbeddedResources
    {
        private static readonly string[] Extensions = { ".inf", ".sys", ".cat" };

        public static string GetDriverFolder(IPlatformDetails platform)
        {
            // BaseDirectory is used rather than the working directory, so the folder stays beside
            // the program. Each platform gets its own subfolder keyed by PlatformId, while the
            // files inside are named by PlatformName.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers", platform.PlatformId);
        }

        public static string GetInfFilePath(IPlatformDetails platform)
        {
            return Path.Combine(GetDriverFolder(platform), platform.PlatformName + ".inf");
        }

        public static bool VerifyFilesPresent(IPlatformDetails platform)
        {
            // True only when all three package files exist; their contents are not checked.
            return Extensions.All(extension => File.Exists(Path.Combine(GetDriverFolder(platform), platform.PlatformName + extension)));
        }

        /// <summary>
        /// Writes the platform's driver package files into its driver folder
        /// </summary>
        /// <exception cref="IOException">A file could not be written, or the package lacks it</exception>
        public static void ExtractResourceFiles(IPlatformDetails platform)
        {
            var folder = GetDriverFolder(platform);
            // CreateDirectory does nothing when the folder already exists, so extraction can be
            // repeated.
            Directory.CreateDirectory(folder);
            foreach (var fileName in Extensions.Select(extension => platform.PlatformName + extension))
            {
                using (var resource = typeof(EmbeddedResources).Assembly.GetManifestResourceStream("Drivers." + fileName))
                {
                    if (resource == null)
                    {
                        throw new FileNotFoundException("The driver package lacks a file", fileName);
                    }
                    // File.Create overwrites an existing file. A missing resource throws mid-loop
                    // and leaves the files written before it in place.
                    using (var file = File.Create(Path.Combine(folder, fileName)))
                    {
                        resource.CopyTo(file);
                    }
                }
            }
        }
    }
}
