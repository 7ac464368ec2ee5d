namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Actions requested on a cloud file or folder.
    /// </summary>
    public enum NotifyCloudAction
    {
        Subscribe,
        UnSubscribe,
        Download,
        Hydrate,
        FreeUpSpace,
        UncacheFile,
        KeepLocalCopy,
        AvailableOffline,
        AlwaysCloudOnly,
        OnlyWhenDataInUse,
        MarkInSync,
        RecreateProjectedItem
    }
}
