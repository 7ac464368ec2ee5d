using System;
using System.Text;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class Span
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionId { get; set; }

        [JsonProperty("trace_id")]
        public Guid TraceId { get; set; }

        [JsonProperty("parent_id")]
        public Guid ParentId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("duration")]
        public double Duration { get; set; }

        [JsonProperty("context")]
        public Context Context { get; set; }

        public Span(IMetricsEventInfo metricsEventInfo)
        {
            Id = Guid.NewGuid();
            TransactionId = metricsEventInfo.ParentId;
            TraceId = metricsEventInfo.CorrelationId;
            ParentId = metricsEventInfo.ParentId;
            Name = metricsEventInfo.Name;
            Timestamp = MetricTimeUtils.ToTimestamp(metricsEventInfo.TimeStamp.ToUniversalTime());
            Type = metricsEventInfo.Type;
            Duration = metricsEventInfo.Duration;
            Context = new Context(metricsEventInfo);
        }

        public string ToJson()
        {
            var sb = new StringBuilder();
            sb.Append("{ \"span\": ");
            sb.Append(JsonConvert.SerializeObject(this));
            sb.Append("}");
            return sb.ToString();
        }
    }
}
