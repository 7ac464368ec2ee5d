using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class ErrorLog
    {
        public ErrorLog(IMetricsEventInfo metricsEventInfo)
        {
            Message = metricsEventInfo.AdditionalProperties.GetPropertyValue<string>(MetricsEventProperties.RESULT_MSG) ??
                      $"Error while {((Enumeration)metricsEventInfo.EventName).Name}";
            Level = MetricsEventProperties.ERROR;
        }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }
    }
}
