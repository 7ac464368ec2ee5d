namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// A window whose opening shows the windows that were hidden.
    /// </summary>
    public interface IRevealHiddenWindows
    {
    }
}
