/*
 * Gives the view a single system identifier string to display.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using Renrimex.RAMDisk.Interfaces.Annotations;

    [PublicAPI]
    public interface ISystemInfoViewModel
    {
        string SystemId { get; }
    }
}
