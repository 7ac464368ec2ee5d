namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Finds the files in conflict between the local copy and the server.
    /// </summary>
    public interface IFileConflictExtractor
    {
    }
}
