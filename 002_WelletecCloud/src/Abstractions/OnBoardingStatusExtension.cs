namespace Welletec.Cloud.Abstractions
{
    public static class OnBoardingStatusExtension
    {
        /// <summary>
        /// True once set-up is over, whether a device was added or set-up was skipped.
        /// </summary>
        public static bool IsCompleted(this OnBoardingStatus status)
        {
            return status == OnBoardingStatus.Complete || status == OnBoardingStatus.Skipped;
        }

        /// <summary>
        /// True when set-up ended with a device added.
        /// </summary>
        public static bool IsDeviceAdded(this OnBoardingStatus status)
        {
            return status == OnBoardingStatus.Complete;
        }
    }
}
