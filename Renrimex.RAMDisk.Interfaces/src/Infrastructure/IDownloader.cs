namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;
    using System.Threading;

    /// <summary>
    ///     Represents a download by HTTP POST from a URL with query parameters.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// BaseUrl, MaxLength and Cancellation are write-only. Set them, and add the query
        /// parameters, before calling GetBytesFromPost.
        /// </summary>
        Uri BaseUrl { set; }

        Uri FullUrl { get; }

        int MaxLength { set; }

        CancellationToken Cancellation { set; }

        void AddQueryParameter(string name, string value);

        byte[] GetBytesFromPost();
    }
}
