namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Tells which files must not take part in an operation.
    /// </summary>
    public interface IBlacklistProvider
    {
        bool IsBlacklisted(string filename, BlacklistType blacklistType);
    }
}
