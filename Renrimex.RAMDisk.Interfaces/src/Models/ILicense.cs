/*
 * Read-only license state with change notification: whether the product is licensed, registered or
 * commercial, plus the purchase code, email and license file path, three version feature flags,
 * and an optional disk size limit. Refresh and ShowErrors are its only operations.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents a view model for <see cref="License"/>.
    /// </summary>
    [PublicAPI]
    public interface ILicense : INotifyPropertyChanged
    {
        bool IsLicensed { get; }

        string LicenseFilePath { get; }

        string PurchaseCode { get; }

        string EmailAddress { get; }

        bool IsCommercial { get; }

        bool IsRegistered { get; }

        bool V41FeaturesVisible { get; }

        bool V42FeaturesVisible { get; }

        bool V44FeaturesVisible { get; }

        bool IsLicenseUpdateInProgress { get; }

        bool HasRestrictions { get; }

        /// <summary>
        /// This is nullable, so callers must handle the case where no megabyte limit is given.
        /// </summary>
        uint? RestrictDiskMegabytes { get; }

        void Refresh();

        void ShowErrors();
    }
}
