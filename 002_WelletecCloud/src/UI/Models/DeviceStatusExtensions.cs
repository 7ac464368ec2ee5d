using Welletec.Cloud.SharedModel;

namespace Welletec.Cloud.UI.Models
{
    public static class DeviceStatusExtensions
    {
        /// <summary>
        /// The device has been added and its backup is set up.
        /// </summary>
        public static bool IsReady(this DeviceStatus status)
        {
            return status == DeviceStatus.Completed
                || status == DeviceStatus.Normal
                || status == DeviceStatus.Healthy
                || status == DeviceStatus.Degraded;
        }
    }
}
