using System.Net.Http;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net
{
    public static class HttpClientExtensions
    {
        /// <summary>Sends a request to the metrics intake.</summary>
        public static Task<HttpResponseMessage> ProcessSendAsyncForApm(this HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken) =>
            client.SendAsync(request, cancellationToken);

        /// <summary>Throws a <see cref="CrossCutting.ServiceException"/> for a failed answer.</summary>
        public static void ThrowIfStatusCodeError(this HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var json = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
                throw NabClientBase.ToServiceException(response.RequestMessage?.RequestUri?.Host ?? "Unknown", response.StatusCode, json);
            }
        }
    }
}
