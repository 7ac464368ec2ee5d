namespace Welletec.Cloud.Abstractions
{
    /// <summary>Kind of account a member or invitation is addressed to.</summary>
    public enum AccountType
    {
        Dalradex,
        Barnum
    }
}
