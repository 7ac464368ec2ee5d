using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class ErrorException
    {
        private const string STACK_TRACE_REGEX_PATTERN = @"at (?:(?<namespace>[\w\d`_.]*)\.)?(?<class>[\w\d`_.]*(\.[\w\d_.<>]+)?)\.(?<method>[\w\d`_\[\]<>]*)\((?:(?<parameter>[\w\d`_]+(?:\[\]|&|\*)? [\w\d_]+)(?:, )?)*\)(?: *in *(?<file>[^:]+(?::[^:]+)?))?";
        private static readonly Regex _regexStackTracePattern = new Regex(STACK_TRACE_REGEX_PATTERN, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public ErrorException(IMetricsEventInfo metricsEventInfo)
        {
            var errorInfo = metricsEventInfo.AdditionalProperties.GetPropertyValue<string>(MetricsEventProperties.ERROR_INFO) ?? string.Empty;
            var stackTrace = metricsEventInfo.AdditionalProperties.GetPropertyValue<string>(MetricsEventProperties.STACK_TRACE) ?? string.Empty;
            Message = string.Format(errorInfo + " " + stackTrace, Array.Empty<object>());
            Type = metricsEventInfo.AdditionalProperties.GetPropertyValue<string>(MetricsEventProperties.ERROR_MSG) ?? string.Empty;
            SubType = metricsEventInfo.AdditionalProperties.GetPropertyValue<string>(MetricsEventProperties.INNER_ERROR_MSG) ?? string.Empty;
            if (metricsEventInfo.AdditionalProperties.TryGetValue(MetricsEventProperties.HANDLED, out var handled))
                Handled = Convert.ToBoolean(handled);
            else
                Handled = true;
            StackTrace = Traces(metricsEventInfo) ?? Array.Empty<StackTrace>();
        }
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public string SubType { get; set; }

        [JsonProperty("handled")]
        public bool Handled { get; set; }

        [JsonProperty("stacktrace")]
        public StackTrace[] StackTrace { get; set; }

        private StackTrace[] Traces(IMetricsEventInfo metricsEventInfo)
        {  

            metricsEventInfo.AdditionalProperties.TryGetValue(MetricsEventProperties.STACK_TRACE, out var stackTrace);
           
            if (stackTrace == null)
            {
                return null;
            }
            List<StackTrace> traces = new List<StackTrace>();

            try
            {
                var matches = _regexStackTracePattern.Matches(stackTrace.ToString());

                foreach (Match match in matches)
                {
                   StackTrace stackTraceObj = new StackTrace
                    {
                        NameSpace = match.Groups["namespace"]?.Value,
                        ClassName = match.Groups["class"]?.Value,
                        MethodName = match.Groups["method"]?.Value,
                        FileName = match.Groups["file"]?.Value
                    };
                    traces.Add(stackTraceObj);
                }

            }
            catch (Exception)
            {
            }
            return traces.ToArray();
        }

    }

    public class StackTrace
    {
        [JsonProperty("module")]
        public string NameSpace { get; set; }

        [JsonProperty("classname")]
        public string ClassName { get; set; }

        [JsonProperty("function")]
        public string MethodName { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }
    }
}
