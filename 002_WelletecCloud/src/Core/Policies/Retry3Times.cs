namespace Welletec.Cloud.Core.Policies
{
    /// <summary>Runs an operation up to three times, waiting 1 s, then 2 s, between attempts.</summary>
    public static class Retry3Times
    {
        public static Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken) =>
            RetryPolicy.ExecuteAsync(operation, 3, _ => true, cancellationToken);
    }
}
