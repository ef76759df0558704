/*
 * Creates ILicense objects from the default license, from a license file path, or from license
 * bytes such as a server response.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using Renrimex.RAMDisk.Interfaces.Models;

    public interface ILicenseFactory
    {
        ILicense CreateDefaultLicenseObject();

        ILicense CreateLicenseObjectForFile(string path);

        ILicense CreateLicenseObjectForBytes(byte[] data);
    }
}
