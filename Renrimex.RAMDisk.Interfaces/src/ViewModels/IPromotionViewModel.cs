/*
 * Feeds a promotion dialog with a title, a body, labels for accepting and declining, the Accept
 * command, and the PreserveOffer flag.
 */
namespace Renrimex.RAMDisk.Interfaces.ViewModels
{
    using System.Windows.Input;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents a view model for <see cref="IPromotionView"/>
    /// </summary>
    [PublicAPI]
    public interface IPromotionViewModel
    {
        string Title { get; }

        string Body { get; }

        string AcceptLabel { get; }

        string DeclineLabel { get; }

        ICommand Accept { get; }

        bool PreserveOffer { get; }
    }
}
