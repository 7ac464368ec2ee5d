namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// What the sign-in screen shows next; stored by name.
    /// </summary>
    public enum LoginPrompts
    {
        None,
        SignIn,
        signin,
        RelogIn,
        Force,
        Status,
        Timeout,
        LogoutReason_ExpiredCredentials,
    }
}
