using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Welletec.Cloud.SharedModel.Metrics.ApmDataModel
{
    public class Payload : IEnableLogger
    {
        private readonly int _batchSize;
        private readonly UpdateSettings _updateSettings;
        private readonly Dictionary<Guid, MetricsEventInfoModel> _events;
        private string _jsonMetadata;
        public Payload(int batchSize, string jsonMetadata, string postedBy, UpdateSettings updateSettings)
        {
            _batchSize = batchSize;
            _updateSettings = updateSettings;
            _jsonMetadata = AddNewFieldsToMetadata(jsonMetadata, postedBy);
            _events = new Dictionary<Guid, MetricsEventInfoModel>();
        }

        public List<MetricsEventInfoModel> Events => _events.Values.ToList();

        public bool IsReady(MetricsEventInfoModel next)
        {
            Add(next);
            if (_events.Count < _batchSize && next.ParentId == Guid.Empty)
                return true;
            else return _events.Count >= _batchSize;
        }

        public string ToJson()
        {
            StringBuilder payloadData = new StringBuilder();
            payloadData.Append(_jsonMetadata);
            foreach (var evt in _events.Values)
            {
                payloadData.Append("\r\n");
                payloadData.Append(evt.Event);
            }
            return payloadData.ToString();
        }

        public void Clear()
        {
            _events.Clear();
        }

        private void Add(MetricsEventInfoModel next)
        {
            if (_events.ContainsKey(next.Id))
                return;
            _events.Add(next.Id, next);
        }

        private string AddNewFieldsToMetadata(string jsonMetaData, string postedBy)
        {
            var updatedJsonMetaData = "";
            try
            {
                JObject jObject = JsonConvert.DeserializeObject(jsonMetaData) as JObject;
                updatedJsonMetaData = AppendAgentVersion(jObject);
                jObject = JsonConvert.DeserializeObject(updatedJsonMetaData) as JObject;
                updatedJsonMetaData = AppendPostedBy(jObject, postedBy);
                jObject = JsonConvert.DeserializeObject(updatedJsonMetaData) as JObject;
                updatedJsonMetaData = AppendInstallationAge(jObject);
            }
            catch (Exception ex)
            {
                this.Log().Info("error occured while appending agent version :- " + ex.Message);
            }
            return updatedJsonMetaData;
        }

        private string AppendInstallationAge(JObject jObject)
        {
            var installationAge = DateTime.UtcNow.Subtract(Convert.ToDateTime(_updateSettings.InstallationDate, CultureInfo.InvariantCulture)).Days;
            var token = jObject.SelectToken("metadata.labels");
            token.Last.AddAfterSelf(new JProperty(MetricsEventProperties.DAYS_SINCE_INSTALL, installationAge));
            return token.Root.ToString(Formatting.None);
        }

        private string AppendAgentVersion(JObject jObject)
        {
            var token = jObject.SelectToken("metadata.service.agent");
            token.Last.AddAfterSelf(new JProperty("version", "1.0"));
            return token.Root.ToString(Formatting.None);
        }

        private string AppendPostedBy(JObject jObject, string postedBy)
        {
            var token = jObject.SelectToken("metadata.labels");
            token.Last.AddAfterSelf(new JProperty(MetricsEventProperties.POSTED_BY, postedBy));
            return token.Root.ToString(Formatting.None);
        }
    }
}
