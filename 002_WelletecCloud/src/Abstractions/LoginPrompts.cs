namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// What the sign-in screen shows next; stored by name.
    /// </summary>
    public enum LoginPrompts
    {
        None,
        SignIn,
        RelogIn,
        Force,
        Status,
        Timeout,
        LogoutReason_ExpiredCredentials,
    }
}
