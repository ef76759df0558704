 
/*
 * Names four promotion kinds, numbered 0 to 3 in declaration order.
 */
namespace Renrimex.RAMDisk
{
    public enum PromotionType
    {
        /// <summary>
        /// Value 0, so default(PromotionType) yields Message.
        /// </summary>
        Message,
        Offer,
        Promo,
        BuyNow
    }
}
