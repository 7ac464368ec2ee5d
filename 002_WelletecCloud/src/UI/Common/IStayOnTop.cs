namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// A window that is kept above the other windows.
    /// </summary>
    public interface IStayOnTop
    {
    }
}
