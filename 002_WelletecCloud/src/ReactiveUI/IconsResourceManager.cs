using Welletec.Cloud.UI.Resource.Resources;

namespace ReactiveUI
{
    /// <summary>
    /// Declares no members, so instances hold no state.
    /// </summary>
    public class IconsResourceManager
    {
        #region Constructors
        #endregion
    }
}
