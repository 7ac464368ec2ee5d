using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Published by the client metadata each time a transfer is finalized or fails.
    /// </summary>
    public class FinalizedRecordChange
    {
        public FinalizedRecord Item { get; }

        public FinalizedAction Action { get; }

        public FinalizedRecordChange(FinalizedRecord item, FinalizedAction action)
        {
            Item = item;
            Action = action;
        }
    }
}
