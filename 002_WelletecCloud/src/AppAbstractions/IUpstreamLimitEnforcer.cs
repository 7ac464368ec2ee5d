using System.Collections.Generic;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Stops uploads once the daily or monthly upload limit is reached.
    /// </summary>
    public interface IUpstreamLimitEnforcer
    {
        bool IsUploadAllowed { get; }

        bool HasDailyUploadLimitBreached { get; }

        bool HasMonthlyUploadLimitBreached { get; }

        List<string> PendingFiles { get; }

        void Init();

        void Reset();

        void UploadedBytes(long bytes);

        bool AllowUploads();

        bool EnforceUploadLimits();

        bool CanUploadAdditionalBytes(long bytes);

        void SetDailyLimitBreach(Change change);
    }
}
