namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Daily and monthly upload limits and their warning levels, in bytes.
    /// </summary>
    public interface IUpstreamSyncLimits
    {
        long DailyUploadWarningLimit { get; }

        long DailyUploadLimit { get; }

        long MonthlyUploadWarningLimit { get; }

        long MonthlyUploadLimit { get; }

        long CanUploadTodayUpTo { get; }

        void Init();

        void Update();
    }
}
