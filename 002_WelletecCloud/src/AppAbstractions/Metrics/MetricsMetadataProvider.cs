using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Keeps metrics events until they are posted: in memory, and once initialised also as one JSON file per
    /// record in the "Metrics" folder under the app-data path, so that events not yet sent survive a restart and
    /// are picked up by the background APM run. File names start with a rising number, which keeps the order
    /// in which the events were recorded.
    /// </summary>
    public class MetricsMetadataProvider : IMetricsMetadataProvider, IEnableLogger
    {
        private const string FolderName = "Metrics";
        private const string FileExtension = ".json";

        private readonly object _lock = new object();
        private readonly List<(string FileName, MetricsEventInfoModel Record)> _records = new List<(string, MetricsEventInfoModel)>();
        private long _sequence = DateTime.UtcNow.Ticks;
        private string _folder;

        public void Initialize(string appDataPath)
        {
            lock (_lock)
            {
                _folder = Path.Combine(appDataPath, FolderName);
                Directory.CreateDirectory(_folder);

                var known = new HashSet<string>(_records.Select(r => r.FileName));
                foreach (var (fileName, record) in _records)
                {
                    Write(fileName, record);
                }

                foreach (var file in Directory.GetFiles(_folder, "*" + FileExtension))
                {
                    var fileName = Path.GetFileName(file);
                    if (known.Contains(fileName))
                        continue;
                    try
                    {
                        var record = JsonConvert.DeserializeObject<MetricsEventInfoModel>(File.ReadAllText(file));
                        if (record != null)
                        {
                            _records.Add((fileName, record));
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, "Unreadable metrics record " + fileName + " is dropped.");
                        File.Delete(file);
                    }
                }

                _records.Sort((a, b) => string.CompareOrdinal(a.FileName, b.FileName));
            }
        }

        public void AddRecord(IMetricsEventInfo metricsEventInfo)
        {
            var record = new MetricsEventInfoModel
            {
                Id = Guid.NewGuid(),
                ParentId = metricsEventInfo.ParentId,
                Event = metricsEventInfo.ToNDJson(),
                EventMetaData = metricsEventInfo.ToMetadataNDJson(),
            };
            var fileName = Interlocked.Increment(ref _sequence).ToString("D20") + "_" + record.Id.ToString("N") + FileExtension;

            lock (_lock)
            {
                _records.Add((fileName, record));
                Write(fileName, record);
            }
        }

        public Task<List<MetricsEventInfoModel>> GetAll()
        {
            lock (_lock)
            {
                return Task.FromResult(_records.Select(r => r.Record).ToList());
            }
        }

        public Task<List<MetricsEventInfoModel>> GetFewMetrics(int count)
        {
            lock (_lock)
            {
                return Task.FromResult(_records.Take(count).Select(r => r.Record).ToList());
            }
        }

        public Task Remove(List<MetricsEventInfoModel> records)
        {
            var ids = new HashSet<Guid>(records.Select(r => r.Id));
            lock (_lock)
            {
                foreach (var entry in _records.Where(r => ids.Contains(r.Record.Id)).ToList())
                {
                    _records.Remove(entry);
                    if (_folder != null)
                    {
                        File.Delete(Path.Combine(_folder, entry.FileName));
                    }
                }
            }

            return Task.CompletedTask;
        }

        private void Write(string fileName, MetricsEventInfoModel record)
        {
            if (_folder == null)
                return;
            try
            {
                File.WriteAllText(Path.Combine(_folder, fileName), JsonConvert.SerializeObject(record));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Metrics record " + fileName + " could not be written; it is kept in memory only.");
            }
        }
    }
}
