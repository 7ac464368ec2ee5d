namespace Welletec.Cloud.Abstractions
{
    /// <summary>Card shown at the top of the account page.</summary>
    public enum Cards
    {
        None,
        OutOfStorage,
        UpdateAvailable
    }
}
