using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class Context
    {

        public Context(IMetricsEventInfo metricsEventInfo)
        {
            PopulateContextInfo(metricsEventInfo); 
         }
        [JsonProperty("tags")]
        public Dictionary<string, object> Tags { get; set; }

        private void PopulateContextInfo(IMetricsEventInfo metricsEventInfo)
        {
            Tags = new Dictionary<string, object>();
           var metricsEventItems = metricsEventInfo.AdditionalProperties.Where(x => x.Key != MetricsEventProperties.RESULT_MSG 
                                                                            && x.Key != MetricsEventProperties.ERROR_MSG
                                                                            && x.Key != MetricsEventProperties.CULPRIT
                                                                            && x.Key != MetricsEventProperties.STACK_TRACE
                                                                            && x.Key != MetricsEventProperties.HANDLED
                                                                            && x.Key != MetricsEventProperties.CHANGED
            );
            foreach (var item in metricsEventItems)
            {
                if (!Tags.ContainsKey(item.Key))
                    Tags.Add(item.Key,item.Value);
            }
        }
    }
}
