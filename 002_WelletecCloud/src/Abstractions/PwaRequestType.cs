namespace Welletec.Cloud.Abstractions
{
    /// <summary>Kind of message the web dashboard sends.</summary>
    public enum PwaRequestType
    {
        Authentication_GetCredentials,
        Authentication_RefreshToken,
        Redirection_ResolveRedirect,
        File_Download
    }
}
