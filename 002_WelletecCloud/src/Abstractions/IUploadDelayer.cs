using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Holds uploads back for the time the server asked for.
    /// </summary>
    public interface IUploadDelayer
    {
        bool IsUploadAllowed { get; }

        void UpdateDelay(TimeSpan retryAfter);

        void Cleanup();
    }
}
