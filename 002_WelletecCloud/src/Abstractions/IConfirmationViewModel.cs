namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A confirmation dialog shown through the window manager's ShowConfirmation.
    /// </summary>
    public interface IConfirmationViewModel
    {
    }
}
