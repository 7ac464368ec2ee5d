namespace Welletec.CrossCutting
{
    /// <summary>
    /// The personal shell folders offered for backup.
    /// </summary>
    public enum KnownFolder
    {
        Desktop,
        Documents,
        Downloads,
        Pictures,
        Music,
        Videos
    }
}
