// Stand-in for Windows' pnputil.exe (the Plug and Play utility), which does not exist here: "pnputil -e" lists the driver packages of the stand-in's driver store.
using System;

namespace Renrimex.Utilities
{
    /// <summary>pnputil -e: one block per driver package, each followed by a blank line, as Windows 7's pnputil prints them.</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("Microsoft PnP Utility");
            Console.WriteLine();
            if (args.Length != 1 || !string.Equals(args[0], "-e", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Usage: pnputil -e (enumerates the third-party driver packages)");
                return 1;
            }

            foreach (var name in DriverStore.PublishedNames())
            {
                Console.WriteLine("Published name :            {0}", name);
                Console.WriteLine("Driver package provider :   {0}", DriverStore.ReadVersion(name, "Provider") ?? "Unknown driver package provider");
                Console.WriteLine("Class :                     {0}", DriverStore.ReadVersion(name, "Class") ?? "Unknown driver class");
                Console.WriteLine("Driver date and version :   {0}", (DriverStore.ReadVersion(name, "DriverVer") ?? string.Empty).Replace(',', ' '));
                Console.WriteLine("Signer name :               Microsoft Windows Hardware Compatibility Publisher");
                Console.WriteLine();
            }

            return 0;
        }
    }
}
