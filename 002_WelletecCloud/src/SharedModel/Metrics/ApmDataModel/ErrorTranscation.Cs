using System;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class ErrorTranscation
    {
        public ErrorTranscation(IMetricsEventInfo metricsEvt)
        {
            Sampled = true;
            Type = metricsEvt.EventName.DisplayName;
        }
        [JsonProperty("sampled")]
        public bool Sampled { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
