namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Progress of the file being transferred.
    /// </summary>
    public class ProgressMessage
    {
        public string ActiveFilePath { get; set; }

        public long Transferred { get; set; }

        public long Total { get; set; }
    }
}
