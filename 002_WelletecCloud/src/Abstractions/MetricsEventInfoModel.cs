using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// One stored metrics event: the event as an NDJSON line and its metadata line, which groups events into payloads.
    /// </summary>
    public class MetricsEventInfoModel
    {
        /// <summary>
        /// Id of the stored record (an end and an error record of one transaction share their event id).
        /// </summary>
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public string Event { get; set; }

        public string EventMetaData { get; set; }
    }
}
