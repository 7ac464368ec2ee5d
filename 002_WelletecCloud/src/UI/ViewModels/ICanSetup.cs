namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// A screen that is part of the setup (onboarding) flow.
    /// </summary>
    public interface ICanSetup
    {
    }
}
