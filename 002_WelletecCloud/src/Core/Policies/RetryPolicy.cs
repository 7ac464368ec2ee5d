namespace Welletec.Cloud.Core.Policies
{
    /// <summary>Retry loop with exponential back-off shared by the policies.</summary>
    internal static class RetryPolicy
    {
        public static async Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> operation, int attempts,
            Func<Exception, bool> shouldRetry, CancellationToken cancellationToken)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return await operation(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e) when (attempt < attempts && !cancellationToken.IsCancellationRequested && shouldRetry(e))
                {
                    LogHost.Default.Warn(e, $"Attempt {attempt} failed, retrying.");
                    var delay = TimeSpan.FromSeconds(Math.Min(60, Math.Pow(2, Math.Min(attempt - 1, 6))));
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
