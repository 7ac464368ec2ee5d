namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// A signed-in session with the service: its tokens, and renewing or ending it.
    /// </summary>
    public interface IAuthenticatedSession
    {
        string UserIdentifier { get; }

        string AuthenticationToken { get; }

        string RefreshToken { get; }

        string LocationUri { get; }

        Task<bool> ReAuthenticate(string refreshToken, CancellationToken cancellationToken);

        Task DeleteSession(CancellationToken cancellationToken);
    }
}
