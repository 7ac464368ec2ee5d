
/*
 * Declares an empty class in the ReactiveUI namespace, with no members.
 */
namespace ReactiveUI
{
    public class ImagesResourceManager
    {
        #region Constructors
        #endregion
    }
}
