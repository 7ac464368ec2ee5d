namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// Number of colour segments a storage bar is drawn with.
    /// </summary>
    public enum ColorPartitionMode
    {
        Single,
        Double,
        Triple,
        Multiple
    }
}
