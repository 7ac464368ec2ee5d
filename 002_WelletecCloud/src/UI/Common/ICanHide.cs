namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// A window that can be hidden instead of closed.
    /// </summary>
    public interface ICanHide
    {
        bool SetHidden(bool hidden);
    }
}
