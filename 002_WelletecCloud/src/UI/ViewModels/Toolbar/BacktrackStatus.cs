namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    /// <summary>
    /// How a backtrack ended, as the toolbar notification shows it.
    /// </summary>
    public enum BacktrackStatus
    {
        Success,
        Failed
    }
}
