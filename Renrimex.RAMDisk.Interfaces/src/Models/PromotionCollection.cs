namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    ///     The promotions currently on offer.
    /// </summary>
    public class PromotionCollection : ObservableCollection<IPromotion>
    {
    }
}
