using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using System;
using System.Diagnostics;
using System.Text;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class Metadata
    {
        private const string AgentName = "vdrive-desktop-client";
        private static string ProcessName;

        static Metadata()
        {
            ProcessName = Process.GetCurrentProcess().ProcessName;
        }

        public Metadata(string AgentName, string processName, IMetricsEventInfo metricsEvent)
        {
            ServiceInfo = new Service(processName, AgentName, metricsEvent);
            SysInfo = new SystemInfo(metricsEvent); UserInfo = new UserInfo(metricsEvent);
            LabelInfo = new LabelInfo(metricsEvent);
        }

        public Metadata(IMetricsEventInfo metricsEvent)
        {
            ServiceInfo = new Service(ProcessName, AgentName, metricsEvent);
            SysInfo = new SystemInfo(metricsEvent);
            UserInfo = new UserInfo(metricsEvent);
            LabelInfo = new LabelInfo(metricsEvent);
        }

        [JsonProperty("service")]
        public Service ServiceInfo { get; set; }

        [JsonProperty("system")]
        public SystemInfo SysInfo { get;  set; }

        [JsonProperty("user")]
        public UserInfo UserInfo { get; set; }

        [JsonProperty("labels")]
        public LabelInfo LabelInfo { get; set; }

        private string jsonText;

        public string ToJson()
        {
            if (!string.IsNullOrEmpty(jsonText))
            {
                return jsonText;
            }

            var sb = new StringBuilder();
            sb.Append("{ \"metadata\": ");
            sb.Append(JsonConvert.SerializeObject(this));
            sb.Append("}");
            jsonText = sb.ToString();
            return jsonText;
        }
    }

    public class Agent
    {
        public Agent(string agentName)
        {
            Name = agentName;
        }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class Service
    {
        public Service(string processName, string agentName, IMetricsEventInfo metricsEvent)
        {
            Name = processName; Agent = new Agent(agentName);
            Version = metricsEvent.AppVersion;
            Environment = (metricsEvent.Environment);
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("agent")]
        public Agent Agent { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }

       [JsonProperty("environment")]
        public string Environment { get; set; }
    }

    public class SystemInfo
    {
        public SystemInfo(IMetricsEventInfo metricsEvent)
        {
            HostName = Environment.MachineName.ToHashedString();
            Architecture = $"{(Environment.Is64BitOperatingSystem ? 64 : 32)}-bit";
            Platform = metricsEvent.OS;
        }

        [JsonProperty("hostname")]
        public string HostName { get; set; }

        [JsonProperty("architecture")]
        public string Architecture { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }

    public class LabelInfo
    {
        public LabelInfo(IMetricsEventInfo metricsEvent)
        {
            OSVersion = System.Runtime.InteropServices.RuntimeInformation.OSDescription.Trim();
            OSFamily = metricsEvent.OSFamily;
            ServiceLevel =metricsEvent.ServiceLevel;
            AccountType = (metricsEvent.AccountType);
            AppSessionId = metricsEvent.AppSessionId;
            AppIdentifier = ClientInfo.Instance.AppGlobalId;
        }
        [JsonProperty("os_version")]
        public string OSVersion { get; set; }

        [JsonProperty("os_family")]
        public string OSFamily { get; set; }

        [JsonProperty("service-level")]
        public string ServiceLevel { get; private set; }

        [JsonProperty("account-type")]
        public string AccountType { get; private set; }

        [JsonProperty("session_id")]
        public Guid AppSessionId { get; private set; }

        [JsonProperty("app_identifier")]
        public string AppIdentifier { get; set; }
    }

    public class UserInfo
    {
        public UserInfo(IMetricsEventInfo metricsEvent)
        {
            Id = (metricsEvent.UserId);
            UserName = metricsEvent.UserName;
        }

        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("username")]
        public string UserName { get; private set; }
    }
}
