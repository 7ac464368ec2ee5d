using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Follows the HTTP redirects of a URL, staying within the given hosts.
    /// </summary>
    public interface IRedirectionResolver
    {
        Task<string> FollowRedirects(string url, IReadOnlyCollection<Uri> allowedHosts, int maxRedirects);
    }
}
