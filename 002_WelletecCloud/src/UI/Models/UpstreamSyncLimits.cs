/*
 * Holds the daily and monthly upload limits read from the network configuration and reports how
 * many bytes may still be uploaded today. The limits stay zero until Init runs. Update tightens
 * the daily limits once the month's uploads pass the monthly limit.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models;

public class UpstreamSyncLimits : IUpstreamSyncLimits, IEnableLogger
{
    private readonly AppDataContext _appDataContext;
    public long DailyUploadWarningLimit { get; private set; }
    public long DailyUploadLimit { get; private set; }
    public long MonthlyUploadWarningLimit { get; private set; }
    public long MonthlyUploadLimit { get; private set; }

    public UpstreamSyncLimits(AppDataContext appDataContext)
    {
        _appDataContext = appDataContext;
    }

    public void Init()
    {
        MonthlyUploadWarningLimit = _appDataContext.NetworkConfig.Config.MonthlyUploadWarningLimit;
        MonthlyUploadLimit = _appDataContext.NetworkConfig.Config.MonthlyUploadLimit;
        DailyUploadWarningLimit = _appDataContext.NetworkConfig.Config.DailyUploadWarningLimit;
        DailyUploadLimit = _appDataContext.NetworkConfig.Config.DailyUploadLimit;
    }

    public long CanUploadTodayUpTo
    {
        get
        {
            // Example: a limit of 100 with 30 bytes uploaded today gives 70, and 120 uploaded
            // gives 0 instead of a negative value.
            var bytesLeft = DailyUploadLimit - _appDataContext.UserSettings.UploadedBytesToday;
            if (bytesLeft > 0)
                return bytesLeft;

            return 0;
        }
    }

    public void Update()
    {
        // Only the daily limits change, and nothing here switches them back, so they keep the
        // after-monthly values until Init runs again.
        if (_appDataContext.UserSettings.UploadedBytesMonth > MonthlyUploadLimit)
        {
            DailyUploadLimit = _appDataContext.NetworkConfig.Config.DailyUploadLimitAfterMonthlyLimit;
            DailyUploadWarningLimit = _appDataContext.NetworkConfig.Config.DailyUploadWarningLimitAfterMonthlyLimit;
            this.Log().Info($"Adjusting Daily upload limits to DailyUploadWarningLimit {DailyUploadWarningLimit} DailyUploadLimit {DailyUploadLimit}");
        }
    }
}
