using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions.Backtrack
{
    /// <summary>
    /// Brings a device back to its state at an earlier date.
    /// </summary>
    public interface IBacktrackService
    {
        ITimezoneConverterService TimezoneConverterService { get; }

        Task<bool> EnterBacktrackState();

        Task<bool> LeaveBacktrackState();

        Task<List<BacktrackRepository>> LoadRepositories();

        Task<List<BacktrackChangeCount>> LoadChangeCounts(string repositoryName);

        /// <summary>
        /// Starts the backtrack; returns the id of the server job.
        /// </summary>
        Task<string> TriggerBacktrack(string repositoryName, DateTime targetDate);

        Task<bool> WaitForCompletion(string repositoryName, string backtrackJobId);
    }
}
