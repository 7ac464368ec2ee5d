using System.IO;
using System.Net;
using System.Net.Http;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Thumbnails of vault files: <c>GET {vault}/thumbnails/{contentToken}?size=</c>; null when the file has none.</summary>
    public class ThumbnailConnector : IThumbnailConnector
    {
        private static readonly HttpClientFactoryBuilder.HttpClientFactory _factory = new HttpClientFactoryBuilder().Build();

        public async Task<Stream> GetThumbnailAsync(string contentToken, uint size)
        {
            var context = Locator.Current.GetService<AppDataContext>();
            var carriers = context.NetworkConfig.Carriers;
            var uri = new Uri($"{carriers.ServiceUrl.TrimEnd('/')}/{context.NetworkConfig.Config.DvEndpointPrefix.Trim('/')}/thumbnails/{Uri.EscapeDataString(contentToken)}?size={size}");
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            NabClientBase.AddHeaders(request.Headers, ClientInfo.Instance.DefaultRequestHeaders,
                context.AuthenticatedSession?.AuthenticationToken, context.AuthenticationDetails?.UserId);
            using var client = _factory.Find(uri);
            using var response = await client.SendAsync(request).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                throw NabClientBase.ToServiceException(ServiceExceptionType.Reinvent, response.StatusCode, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        }
    }
}
