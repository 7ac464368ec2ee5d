namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// A popover that belongs to the toolbar and closes with it.
    /// </summary>
    public interface IToolbarChildViewModel
    {
    }
}
