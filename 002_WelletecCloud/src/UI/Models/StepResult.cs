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
        SignOut,
        Quit,
        Update,
        Outdated,
        RestoreFromDevice,
        ChoosePlan,
        UpgradeCloud,
        DeviceTypeAndName
    }
}
