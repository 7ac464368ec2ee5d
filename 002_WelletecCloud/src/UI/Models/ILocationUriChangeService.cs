namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Moves the client to the data-center location the account now lives in.
    /// </summary>
    public interface ILocationUriChangeService
    {
        Task<bool> UpdateLocationUriChange(string newLocationUri);
    }
}
