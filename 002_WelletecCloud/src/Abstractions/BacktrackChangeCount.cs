using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Number of changes a repository had on one day, as offered for a backtrack.
    /// </summary>
    public class BacktrackChangeCount
    {
        public DateTime Date { get; set; }

        public long Count { get; set; }
    }
}
