/*
 * Kinds of promotion content, starting with Message at zero.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public enum PromotionType
    {
        Message = 0,
        Offer,
        Promo,
        BuyNow
    }
}
