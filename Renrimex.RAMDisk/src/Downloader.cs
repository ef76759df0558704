/*
 * Builds a URL-encoded query from the parameters that were added, and either returns the full URL
 * or POSTs the query as a form body to the base URL. The response is read in 4 KB chunks into
 * memory, up to MaxLength bytes. The Cancellation token aborts the request, and a WebException
 * caused by that abort surfaces as a cancellation. BaseUrl must be set before FullUrl or
 * GetBytesFromPost is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// Downloads by an HTTP POST of the query parameters to <see cref="BaseUrl"/>
    /// </summary>
    public class Downloader : IDownloader
    {
        /// <summary>
        /// A list rather than a dictionary, so the order of parameters and any repeated names are
        /// kept as added.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();
        private Uri _baseUrl;
        /// <summary>
        /// By default the limit is int.MaxValue, so it practically never applies.
        /// </summary>
        private int _maxLength = int.MaxValue;
        /// <summary>
        /// A default token can never be cancelled, so without a token set the request runs to
        /// completion.
        /// </summary>
        private CancellationToken _cancellation;

        public Uri BaseUrl
        {
            set { _baseUrl = value; }
        }

        /// <summary>
        /// Gets the URL with the query parameters, for a download by the user's web browser
        /// </summary>
        public Uri FullUrl
        {
            // UriBuilder replaces any query already in the base URL with the built one.
            get { return new UriBuilder(_baseUrl) { Query = Query }.Uri; }
        }

        /// <summary>
        /// Sets the longest response accepted, in bytes; a longer one fails with a <see cref="WebException"/>
        /// </summary>
        public int MaxLength
        {
            set { _maxLength = value; }
        }

        public CancellationToken Cancellation
        {
            set { _cancellation = value; }
        }

        private string Query
        {
            // Each name and value is escaped, and a null value becomes empty. For example, "a b"
            // with "x&y" gives "a%20b=x%26y". With no parameters the query is empty.
            get { return string.Join("&", _parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""))); }
        }

        public void AddQueryParameter(string name, string value)
        {
            _parameters.Add(new KeyValuePair<string, string>(name, value));
        }

        public byte[] GetBytesFromPost()
        {
            var request = WebRequest.Create(_baseUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ASCII is enough because the escaped query holds only ASCII characters.
            var body = Encoding.ASCII.GetBytes(Query);

            // Cancellation aborts the request, even in the middle of a write or read. The
            // registration is removed when the block ends.
            using (_cancellation.Register(request.Abort))
            {
                try
                {
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }

                    using (var response = request.GetResponse())
                    using (var responseStream = response.GetResponseStream())
                    using (var data = new MemoryStream())
                    {
                        var buffer = new byte[4096];
                        int read;
                        while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // The check runs before each chunk is written. With a limit of 10000
                            // bytes and full 4096-byte reads, the total goes 4096, then 8192, and
                            // a third full read would make 12288 and throw. A final read of 1808
                            // bytes makes exactly 10000 and is accepted.
                            if (data.Length + read > _maxLength)
                            {
                                // This WebException also passes through the catch below, so a
                                // length failure is still rethrown as itself unless cancellation
                                // was requested.
                                throw new WebException(string.Format("The response from {0} is longer than {1} bytes", _baseUrl, _maxLength), WebExceptionStatus.MessageLengthLimitExceeded);
                            }
                            data.Write(buffer, 0, read);
                        }
                        return data.ToArray();
                    }
                }
                catch (WebException)
                {
                    // An aborted request fails with a WebException, so a request for cancellation
                    // turns it into an OperationCanceledException. Any other WebException is
                    // rethrown with its original stack.
                    _cancellation.ThrowIfCancellationRequested();
                    throw;
                }
            }
        }
    }
}
