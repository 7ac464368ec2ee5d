namespace Welletec.Cloud.Abstractions
{
    public class FileConflictExtractor : IFileConflictExtractor
    {
    }
}
