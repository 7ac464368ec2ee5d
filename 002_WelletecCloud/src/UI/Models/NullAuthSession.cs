namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// The session while nobody is signed in: no tokens, and renewing always fails.
    /// </summary>
    public class NullAuthSession : IAuthenticatedSession
    {
        public string UserIdentifier => string.Empty;

        public string AuthenticationToken => null;

        public string RefreshToken => null;

        public string LocationUri => null;

        public Task<bool> ReAuthenticate(string refreshToken, CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        public Task DeleteSession(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
