/*
 * Exposes the driver's start type and raises change notifications.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.ComponentModel;

    public interface IDriverSettings : INotifyPropertyChanged
    {
        DriverStartType StartType { get; }
    }
}
