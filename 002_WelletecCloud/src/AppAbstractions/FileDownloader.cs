using System.IO;
using System.Net.Http;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Downloads a vault file the web dashboard asks for into the downloads folder; only the vault's own hosts are dialled.</summary>
    public class FileDownloader : IFileDownloader, IEnableLogger
    {
        private static readonly HttpClientFactoryBuilder.HttpClientFactory _factory = new HttpClientFactoryBuilder().WithTimeout(TimeSpan.FromMinutes(30)).Build();

        public async Task<string> DownloadFile(string fileUrl, List<Uri> hosts)
        {
            var context = Locator.Current.GetService<AppDataContext>();
            var uri = new Uri(fileUrl, UriKind.RelativeOrAbsolute);
            var candidates = uri.IsAbsoluteUri
                ? hosts.Where(h => h.IsBaseOf(uri)).Select(_ => uri).ToList()
                : hosts.Select(h => new Uri(h, fileUrl)).ToList();
            if (candidates.Count == 0)
            {
                throw new InvalidOperationException($"{fileUrl} is not on a vault host.");
            }

            Exception last = null;
            foreach (var candidate in candidates)
            {
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, candidate);
                    NabClientBase.AddHeaders(request.Headers, ClientInfo.Instance.DefaultRequestHeaders,
                        context?.AuthenticatedSession?.AuthenticationToken, context?.AuthenticationDetails?.UserId);
                    using var client = _factory.Find(candidate);
                    using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw NabClientBase.ToServiceException(ServiceExceptionType.Reinvent, response.StatusCode, null);
                    }

                    var name = response.Content.Headers.ContentDisposition?.FileNameStar?.Trim('"')
                               ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"')
                               ?? Path.GetFileName(Uri.UnescapeDataString(candidate.AbsolutePath));
                    var folder = ClientInfo.Instance.DefaultDownloadsPath;
                    Directory.CreateDirectory(folder);
                    var target = Path.Combine(folder, Path.GetFileName(name));
                    await using (var file = File.Create(target))
                    {
                        await response.Content.CopyToAsync(file).ConfigureAwait(false);
                    }

                    this.Log().Info($"Downloaded {target}");
                    return target;
                }
                catch (Exception e)
                {
                    last = e;
                    this.Log().Warn(e, $"Download from {candidate.Host} failed.");
                }
            }

            throw last;
        }
    }
}
