namespace Welletec.Cloud.SharedModel.ViewModels
{
    /// <summary>
    /// A screen that shows modal dialogs over its conductor.
    /// </summary>
    public interface ICanDisplayModal
    {
    }
}
