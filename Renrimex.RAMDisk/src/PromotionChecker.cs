using System;
using System.IO;
using System.Text;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// Asks the vendor's web site for the promotions on offer to this product and version
    /// </summary>
    internal sealed class PromotionChecker
    {
        /// <summary>
        /// The page, beside the application's web page, that lists the promotions: one a line, as
        /// type, title, body and (optional) URL separated by tabs, the type named as in <see cref="PromotionType"/>
        /// </summary>
        private const string PromotionsPage = "promotions.php";

        private readonly IApplicationServices _applicationServices;

        public PromotionChecker( IApplicationServices applicationServices )
        {
            _applicationServices = applicationServices;
        }

        public event EventHandler<NewPromotionEventArgs> NewPromotion;

        /// <summary>
        /// Downloads the promotions and raises <see cref="NewPromotion"/> for each; a failed download throws its WebException
        /// </summary>
        public void Download( IDownloader downloader )
        {
            var branding = _applicationServices.Branding;
            // Resolved against AppUrl, the page replaces AppUrl's last path segment unless AppUrl
            // ends with a slash.
            downloader.BaseUrl = new Uri( branding.AppUrl, PromotionsPage );
            // 16 * 1024 = 16384 is the MaxLength handed to the downloader.
            downloader.MaxLength = 16 * 1024;
            downloader.AddQueryParameter( "vendor_name", branding.VendorId );
            downloader.AddQueryParameter( "version_number", branding.AppVersionString );

            using ( var reader = new StringReader( Encoding.UTF8.GetString( downloader.GetBytesFromPost() ) ) )
            {
                string line;
                while ( ( line = reader.ReadLine() ) != null )
                {
                    // Fields after the fourth are ignored.
                    var fields = line.Split( '\t' );
                    PromotionType type;
                    Uri url = null;
                    // Lines with fewer than three fields, an unknown type name or a fourth field
                    // that is not an absolute URI are skipped without notice. An empty fourth
                    // field also fails TryCreate. The type name is matched ignoring case, and
                    // numeric names also parse, so the receiver must still handle undefined
                    // values.
                    if ( fields.Length < 3 || !Enum.TryParse( fields[0], true, out type )
                        || ( fields.Length > 3 && !Uri.TryCreate( fields[3], UriKind.Absolute, out url ) ) )
                        continue;

                    OnNewPromotion( new NewPromotionEventArgs( type, fields[1], fields[2], url ) );
                }
            }
        }

        private void OnNewPromotion( NewPromotionEventArgs args )
        {
            // The handler is copied so that unsubscribing between the null test and the call
            // cannot make the call fail.
            var handler = NewPromotion;
            if ( handler != null )
                handler( this, args );
        }
    }
}
