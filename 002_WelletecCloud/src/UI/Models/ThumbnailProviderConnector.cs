/*
 * Turns a local file path into a thumbnail stream. It asks the remote server handler for the
 * file's content token, then asks the thumbnail connector for an image of the requested size for
 * that token. One shared instance is created lazily the first time Instance is used, and both
 * services are resolved from Splat's Locator at that moment.
 */
using Caliburn.Micro;
using System;
using System.Threading.Tasks;
using System.IO;
using Welletec.Cloud.Net;
using NLog.Fluent;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public class ThumbnailProviderConnector
    {
        private static readonly Lazy<ThumbnailProviderConnector> _instance =
        new Lazy<ThumbnailProviderConnector>(() =>
        {
            return new ThumbnailProviderConnector(Locator.Current.GetService<IThumbnailConnector>(), Locator.Current.GetService<ICloudRemoteServerHandler>());
        });

        private IThumbnailConnector _thumbnailConnector;
        private ICloudRemoteServerHandler _remoteServerHandler;
        private ThumbnailProviderConnector(IThumbnailConnector thumbnailConnector, ICloudRemoteServerHandler cloudRemoteServerHandler)
        {
            _thumbnailConnector = thumbnailConnector;
            _remoteServerHandler = cloudRemoteServerHandler;
        }

        public static ThumbnailProviderConnector Instance => _instance.Value;

        /// <summary>
        /// Returns null when the path has no token or when anything throws, including a failure
        /// caused by a missing service, so callers only need a null check.
        /// </summary>
        public async Task<Stream> GetThumbnailsAsync(uint size, string filePath)
        {
            var finalPath = filePath;
            try
            {
                string contentToken = null;
                contentToken = await _remoteServerHandler.GetContentTokenAsync(finalPath).ConfigureAwait(false);
                if (contentToken == null)
                {
                    return null;
                }
                return await _thumbnailConnector.GetThumbnailAsync(contentToken, size).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error().Message("Exception in getting stream from thumbnail connector " + ex.Message).Write();
                return null;
            }
        }
    }

}
