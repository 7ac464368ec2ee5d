using Welletec.Cloud.Abstractions.Plans;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The toolbar tabs a view can be asked to show.
    /// </summary>
    public static class TabMode
    {
        public const ToolbarTab Recent = ToolbarTab.Recent;
    }
}
