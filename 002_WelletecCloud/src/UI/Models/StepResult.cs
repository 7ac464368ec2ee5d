namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// How an onboarding or setup step ended.
    /// </summary>
    public enum StepResult
    {
        Success,
        Completed,
        Continue,
        Skip,
        Cancel,
        Abort,
        Exception,
        StatusCantBeFulFilled,
        Logout,
        SignOut,
        Quit,
        Update,
        Outdated,
        Restore,
        RestoreFromDevice,
        ChoosePlan,
        UpgradeCloud,
        DeviceTypeAndName
    }
}
