/*
 * Status bar state: progress as a number or an indeterminate flag, and non-null status text, plus
 * error and change reporting.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System.ComponentModel;
    using Renrimex.RAMDisk.Interfaces.Annotations;
    using Renrimex.RAMDisk.Interfaces.Infrastructure;

    [PublicAPI]
    public interface IStatusBarViewModel : IExtendedErrorInfo, IDataErrorInfo, INotifyPropertyChanged
    {
        bool StatusIsIndeterminate { get; }

        double StatusProgress { get; }

        [NotNull]string StatusText { get; }
    }
}
