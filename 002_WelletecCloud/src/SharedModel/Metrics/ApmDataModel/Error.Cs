using System;
using System.Text;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class Error
    {
        public Error(IMetricsEventInfo metricsEvt)
        {
            Id = metricsEvt.Id;
            TimeStamp = MetricTimeUtils.ToTimestamp(metricsEvt.TimeStamp.ToUniversalTime());
            TraceId = metricsEvt.CorrelationId;
            ParentId = metricsEvt.StartEventId;
            Name = metricsEvt.Name;
            Type = metricsEvt.Type;
            Context = new Context(metricsEvt);
            ErrorTranscation = new ErrorTranscation(metricsEvt);
            ErrorLog = new ErrorLog(metricsEvt);
            ErrorException = new ErrorException(metricsEvt);
            Culprit = metricsEvt.AdditionalProperties.GetPropertyValue<string>(MetricsEventProperties.CULPRIT) ?? string.Empty;
            if (!metricsEvt.AdditionalProperties.TryGetValue(MetricsEventProperties.KNOWN,out var known))
                SetLabelKnownValue(ErrorException.Type, ErrorException.SubType);

        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("trace_id")]
        public Guid TraceId { get; set; }

        [JsonProperty("timestamp")]
        public long TimeStamp { get; set; }

        [JsonProperty("parent_id")]
        public Guid ParentId { get; set; }

        [JsonProperty("context")]
        public Context Context { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("transaction")]
        public ErrorTranscation ErrorTranscation { get; set; }

        [JsonProperty("log")]
        public ErrorLog ErrorLog { get; set; }

        [JsonProperty("exception")]
        public ErrorException ErrorException { get; set; }
        [JsonProperty("culprit")]
        public string Culprit { get; set; }

        public string ToJson()
        {
            var sb = new StringBuilder();
            sb.Append("{ \"error\": ");
            sb.Append(JsonConvert.SerializeObject(this));
            sb.Append("}");
            return sb.ToString();
        }

        private void SetLabelKnownValue(string type,string subType)
        {
            if (type == Constants.ERROR_SERVICE_EXCEPTION)
            {

                if (subType.ContainsAny(Constants.ERROR_PRECONDITION,
                        Constants.ERROR_INTERNAL_SERVER_ERROR, Constants.ERROR_UNAUTHORIZED))
                {
                    MarkErrorAsKnown(true);
                }
                else
                {
                    MarkErrorAsKnown(false);
                }
            }
            if (type == Constants.ERROR_ONE_OR_MORE_ERRORS_OCCURRED)
            {
                if (subType.ContainsAny(Constants.ERROR_UNAUTHORIZED, Constants.ERROR_COLLECTION_WAS_MODIFIED))
                {
                    MarkErrorAsKnown(true);
                }
                else
                {
                    MarkErrorAsKnown(false);
                }
            }
            else if (type.ContainsAny(Constants.ERROR_PRECONDITION, Constants.ERROR_UPLOAD_FILE_IN_USE, Constants.ERROR_DELETE_FILE_IN_USE, Constants.ERROR_UNAUTHORIZED))
            {
                MarkErrorAsKnown(true);
            }

            else if (type.Contains(Constants.ERROR_COULD_NOT_FIND_FILE_EXCEPTION) && ErrorException.Message.ContainsAny(
                         "UpstreamFileCreateTask",
                         "DownstreamFileCreateTask",
                         "Change.IsFile()"))
            {
                MarkErrorAsKnown(true);
            }
            else if (type.Contains(Constants.ERROR_TASK_WAS_CANCELED) && ErrorLog.Message.Contains(Constants.EXCEPTION_IN_DOWNLOADHYDRATEREQUEST))
            {
                MarkErrorAsKnown(true);
            }
            else if (ErrorLog.Message.Contains(Constants.DATABASE_FULL_SQLITEEXCEPTION))
            {
                MarkErrorAsKnown(true);
            }
            else
            {
                MarkErrorAsKnown(false);
            }
        }

        private void MarkErrorAsKnown(bool isKnown)
        {
            if (!Context.Tags.ContainsKey(MetricsEventProperties.KNOWN))
                Context.Tags.Add(MetricsEventProperties.KNOWN, isKnown);
        }
    }
}
