namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Maps server paths to paths on this machine.
    /// </summary>
    public interface IPathResolver
    {
        string MapServerToLocalPath(string serverPath);
    }
}
