
/*
 * Declares an empty class in the ReactiveUI namespace, with no members.
 */
namespace ReactiveUI
{
    public class IconsResourceManager
    {
        #region Constructors
        #endregion
    }
}
