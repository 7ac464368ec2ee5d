namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// A child dialog whose opening must not close the toolbar's other children.
    /// </summary>
    public interface ICannotCloseChildViewModel
    {
    }
}
