using System.Net;
using System.Net.Http;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Core.Policies
{
    /// <summary>Retries an operation three times when the server failed in a way a retry can fix (timeouts, 5xx, 429, lost connections).</summary>
    public static class RetryOnRecoverableServiceError
    {
        public static Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken) =>
            RetryPolicy.ExecuteAsync(operation, 3, IsRecoverable, cancellationToken);

        private static bool IsRecoverable(Exception exception) => exception switch
        {
            ServiceException s => s.ServiceError.Code >= 500 || s.ServiceError.Code == (int)HttpStatusCode.TooManyRequests
                                  || s.ServiceError.Code == (int)HttpStatusCode.RequestTimeout,
            HttpRequestException => true,
            TaskCanceledException => true,
            _ => false
        };
    }
}
