using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// What the result of the add-device step means for the onboarding and device status.
    /// </summary>
    public static class StepResultExtensions
    {
        public static OnBoardingStatus GetOnBoardingStatus(this StepResult result)
        {
            switch (result)
            {
                case StepResult.Completed:
                case StepResult.Success:
                case StepResult.RestoreFromDevice:
                    return OnBoardingStatus.Complete;
                case StepResult.Skip:
                case StepResult.DeviceTypeAndName:
                case StepResult.ChoosePlan:
                    return OnBoardingStatus.Skipped;
                default:
                    return OnBoardingStatus.NotStarted;
            }
        }

        public static DeviceStatus GetAddDeviceStatus(this StepResult result)
        {
            switch (result)
            {
                case StepResult.Completed:
                case StepResult.Success:
                    return DeviceStatus.Completed;
                case StepResult.RestoreFromDevice:
                    return DeviceStatus.Restore;
                case StepResult.Skip:
                case StepResult.DeviceTypeAndName:
                case StepResult.ChoosePlan:
                    return DeviceStatus.New;
                default:
                    return DeviceStatus.Unknown;
            }
        }
    }
}
