using Welletec.Cloud.Net;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The saved sign-in of a user, kept in that user's settings database.
    /// </summary>
    public interface ILoginDbSettings
    {
        Task<LoginRecord> Load(string userId);

        Task Save(LoginRecord record);

        Task Clear(string userId);
    }
}
