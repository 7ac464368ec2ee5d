namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    /// <summary>
    /// Progress of a restore, as shown in the toolbar.
    /// </summary>
    public enum RestoreStates
    {
        InProgress,
        Completed,
        Error,
        DiskNoSpace
    }
}
