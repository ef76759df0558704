namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System;

    /// <summary>
    ///     Represents a model for advertisement.
    /// </summary>
    public interface IPromotion
    {
        /// <summary>
        /// PromotionType starts at zero with Message, so a default value is Message.
        /// </summary>
        PromotionType PromotionType { get; }

        string Title { get; }

        string Body { get; }

        Uri Url { get; }
    }
}
