namespace Welletec.Cloud.Abstractions
{
    /// <summary>Kind of message sent back to the web dashboard.</summary>
    public enum PwaResponseType
    {
        Authentication_Credentials,
        Authentication_RefreshToken,
        Redirection_ResolveRedirect
    }
}
