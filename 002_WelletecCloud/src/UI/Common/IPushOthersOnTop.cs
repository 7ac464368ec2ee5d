namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// A window whose opening brings the windows that stay on top back above it.
    /// </summary>
    public interface IPushOthersOnTop
    {
    }
}
