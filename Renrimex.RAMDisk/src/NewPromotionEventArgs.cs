using System;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// A promotion, as offered by <see cref="PromotionChecker"/> or made up by the shell
    /// </summary>
    internal sealed class NewPromotionEventArgs : EventArgs, IPromotion
    {
        /// <summary>
        /// Being both event arguments and an IPromotion, the same object can be raised, kept in the
        /// shell's Promotions and offered again later. Url stays null when none is given.
        /// </summary>
        public NewPromotionEventArgs( PromotionType promotionType, string title, string body, Uri url = null )
        {
            PromotionType = promotionType;
            Title = title;
            Body = body;
            Url = url;
        }

        public PromotionType PromotionType { get; private set; }

        public string Title { get; private set; }

        public string Body { get; private set; }

        public Uri Url { get; private set; }
    }
}
