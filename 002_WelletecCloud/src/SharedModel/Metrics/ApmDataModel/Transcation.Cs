using System;
using System.Text;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class Transaction
    {

        public Transaction(IMetricsEventInfo metricsEvt)
        {
            Id = metricsEvt.Id;
            TraceId = metricsEvt.CorrelationId;
            ParentId = metricsEvt.ParentId;
            Name = metricsEvt.Name;
            Type = metricsEvt.Type;
            Duration = metricsEvt.Duration;
            Result = metricsEvt.Result;
            TimeStamp = MetricTimeUtils.ToTimestamp(metricsEvt.TimeStamp);
            Sampled = true;
            SpanCount = new SpanCount(metricsEvt.SpanCount, metricsEvt.DroppedCount);
            Context = new Context(metricsEvt);

        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("trace_id")]
        public Guid TraceId { get; set; }

        [JsonProperty("parent_id")]
        public Guid ParentId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("duration")]
        public double Duration { get; set; }

        [JsonProperty("span_count")]
        public SpanCount SpanCount { get; set; }

        [JsonProperty("context")]
        public Context Context { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("timestamp")]
        public long TimeStamp { get; set; }

        [JsonProperty("sampled")]
        public bool Sampled { get; set; }

        public string ToJson()
        {
            var sb = new StringBuilder();
            sb.Append("{ \"transaction\": ");
            sb.Append(JsonConvert.SerializeObject(this));
            sb.Append("}");
            return sb.ToString();
        }
    }

    public class SpanCount
    {
        public SpanCount(int spanCount, int droppedCount)
        {
            Started = spanCount;
            Dropped = droppedCount;
        }

        [JsonProperty("started")]
        public int Started { get; set; }

        [JsonProperty("dropped")]
        public int Dropped { get; set; }
    }
}
