namespace Welletec.Cloud.Core.Policies
{
    /// <summary>Runs an operation until it succeeds or the token is cancelled, backing off up to a minute.</summary>
    public static class RetryForever
    {
        public static Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken) =>
            RetryPolicy.ExecuteAsync(operation, int.MaxValue, _ => true, cancellationToken);
    }
}
