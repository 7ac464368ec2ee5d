/*
 * Tracks metrics events for start/end transactions and one-off occurrences, then hands finished
 * events to a metadata store and publisher. Open start events live in one concurrent map keyed by
 * key identifier, and child events find their parent there through the parent event's name,
 * inheriting its correlation and id. Span events are buffered per parent transaction key until
 * PublishSpanTransaction re-parents and publishes them all. Every creation path ends in Publish,
 * which records the event and usually triggers the publisher, or in DelayedPublish, which only
 * records it.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Metrics
{
    public class MetricsEventManager : IMetricsEventManager
    {
        /// <summary>
        /// Open start events keyed by key identifier. Parent lookups in this class use the parent
        /// event's Name as the key, so a parent is only found if it was started under a key equal
        /// to that name.
        /// </summary>
        private readonly ConcurrentDictionary<string, IMetricsEventInfo> _startEventsRepo = new ConcurrentDictionary<string, IMetricsEventInfo>();

        /// <summary>
        /// Finished span events buffered per parent transaction key; entries are published and
        /// dropped in PublishSpanTransaction.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentBag<IMetricsEventInfo>> _spanEventsRepo = new ConcurrentDictionary<string, ConcurrentBag<IMetricsEventInfo>>();

        private readonly AppDataContext _appDataContext;

        private readonly IMetricsMetadataProvider _metricsMetadataProvider;

        private readonly IMetricsEventPublisher _metricsEventPublisher;

        public MetricsEventManager(IMetricsEventPublisher publisher, IMetricsMetadataProvider metricsMetadataProvider, AppDataContext appDataContext)
        {
            _metricsEventPublisher = publisher;
            _appDataContext = appDataContext;
            _metricsMetadataProvider = metricsMetadataProvider;
        }

        /// <summary>
        /// Looks up the parent's open start event by the parent event's name. When the event has no
        /// parent, or none is registered, both ids come back as Guid.Empty.
        /// </summary>
        private (Guid parentId, Guid correlationId) GetParentIdByEvent(MetricsEvent eventName)
        {
            Guid parentId = Guid.Empty;
            Guid correlationId = Guid.Empty;
            if (!eventName.Parent.Equals(MetricsEvent.None) && _startEventsRepo.TryGetValue(eventName.Parent.Name, out IMetricsEventInfo parentEvtInfo))
            {
                correlationId = parentEvtInfo.CorrelationId;
                parentId = parentEvtInfo.Id;
            }

            return (parentId, correlationId);
        }

        public void Publish(IMetricsEventInfo metricsEvt)
        {
            // Empty events are ignored, so Empty placeholders returned by GetStartEventInfo can be
            // passed through without being recorded.
            if (metricsEvt.IsEmpty)
                return;

            //Add observable to metrics store
            _metricsMetadataProvider.AddRecord(metricsEvt);

            // In APM publish-only mode the record is only stored and the publisher is not
            // triggered here.
            if (!_appDataContext.ClientInfo.IsAPMPublishOnlyMode)
            {
                _metricsEventPublisher.Publish();
            }
        }

        /// <summary>
        /// Records the event without triggering the publisher, so it goes out only when something
        /// else later triggers it, for example the next non-delayed Publish.
        /// </summary>
        public void DelayedPublish(IMetricsEventInfo metricsEvt)
        {
            if (metricsEvt.IsEmpty)
                return;
            //Add observable to metrics store
            _metricsMetadataProvider.AddRecord(metricsEvt);
        }
        /// <summary>
        /// Builds a Single operation event with a fresh id and a Success result, and lets the
        /// caller choose between recording it with a publish trigger or only recording it.
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, bool delayedPublish, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, eventName.Name, eventName, Abstractions.MetricsEventOperation.Single, Guid.NewGuid(), parentId, MetricsEventOperationResult.Success, properties);
            if (delayedPublish)
                this.DelayedPublish(metricsEventInfo);
            else
                this.Publish(metricsEventInfo);

        }
        /// <summary>
        /// Forwards to the timestamped overload with a Success result.
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, params (string propertyName, object value)[] properties)
        {
            CreateSingleEventInfo(eventName, parentId, timeStamp, MetricsEventOperationResult.Success, properties);
        }

        /// <summary>
        /// Forwards to the session-aware overload with a Success result.
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, Guid sessionId, string appVersion, params (string propertyName, object value)[] properties)
        {
            CreateSingleEventInfo(eventName, parentId, timeStamp, sessionId, appVersion, MetricsEventOperationResult.Success, properties);
        }

        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, MetricsEventOperationResult result, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, eventName.Name, eventName, Abstractions.MetricsEventOperation.Single, Guid.NewGuid(), parentId, result, properties);
            this.Publish(metricsEventInfo);
        }

        /// <summary>
        /// Takes its parent and correlation from the open start event of eventName.Parent rather
        /// than from an argument. It passes the looked-up correlation id where the other overloads
        /// pass Guid.NewGuid().
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, MetricsEventOperationResult result, params (string propertyName, object value)[] properties)
        {
            var ed = GetParentIdByEvent(eventName);
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, eventName.Name, eventName, Abstractions.MetricsEventOperation.Single, ed.correlationId, ed.parentId, result, properties);
            this.Publish(metricsEventInfo);
        }
        /// <summary>
        /// Same as the other Single overloads, but the caller supplies the time, user id, hashed
        /// user id and app version.
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, MetricsEventOperationResult result, DateTime dateTime, string userId, string hashedUserId, string appVersion, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(_appDataContext, dateTime, eventName.Name, eventName, MetricsEventOperation.Single, Guid.NewGuid(), parentId, result, userId, hashedUserId, appVersion, properties);
            Publish(metricsEventInfo);
        }
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, MetricsEventOperationResult result, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, timeStamp, eventName.Name, eventName, Abstractions.MetricsEventOperation.Single, Guid.NewGuid(), parentId, result, properties);
            this.Publish(metricsEventInfo);
        }
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, Guid sessionId, string appVersion, MetricsEventOperationResult result, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, timeStamp, sessionId, appVersion, eventName.Name, eventName, Abstractions.MetricsEventOperation.Single, Guid.NewGuid(), parentId, result, properties);
            this.Publish(metricsEventInfo);
        }
        /// <summary>
        /// Error events always have a fresh id, no parent (Guid.Empty) and a Failure result,
        /// whatever the properties say.
        /// </summary>
        public void CreateSingleErrorEventInfo(MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, eventName.Name, eventName, Abstractions.MetricsEventOperation.Error, Guid.NewGuid(), Guid.Empty, Abstractions.MetricsEventOperationResult.Failure, properties);
            this.Publish(metricsEventInfo);
        }

        /// <summary>
        /// Session-aware variant of the error event above, with the caller supplying the timestamp,
        /// session id and app version.
        /// </summary>
        public void CreateSingleErrorEventInfo(MetricsEvent eventName, DateTime timeStamp, Guid sessionId, string appVersion, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(_appDataContext, timeStamp, sessionId, appVersion, eventName.Name, eventName, MetricsEventOperation.Error, Guid.NewGuid(), Guid.Empty, Abstractions.MetricsEventOperationResult.Failure, properties);
            this.Publish(metricsEventInfo);
        }
        /// <summary>
        /// Closes a transaction: every span buffered under its key identifier is re-parented to the
        /// transaction's Id and published. Empty spans are skipped by Publish. The bag is then
        /// removed even when no spans were buffered.
        /// </summary>
        public void PublishSpanTransaction(IMetricsEventInfo metricsEventInfo)
        {
            if (_spanEventsRepo.TryGetValue(metricsEventInfo.KeyIdentifier, out ConcurrentBag<IMetricsEventInfo> lstMetricsEventInfo))
            {
                foreach(var metricEvt in lstMetricsEventInfo)
                {
                    metricEvt.ParentId = metricsEventInfo.Id;
                    Publish(metricEvt);
                }
            }
            RemoveSpanEvent(metricsEventInfo.KeyIdentifier);
        }
        /// <summary>
        /// Opens a transaction. It gets a new correlation id and an empty parent unless the parent
        /// event's start is open, in which case both the correlation and the parent id are
        /// inherited. The event is registered under keyIdentifier, silently replacing any earlier
        /// start with that key.
        /// </summary>
        public IMetricsEventInfo CreateStartEventInfo(string keyIdentifier, MetricsEvent eventName, int spanCount, params (string propertyName, object value)[] properties)
        {
            Guid parentId = Guid.Empty;
            Guid correlationId = Guid.NewGuid();
            if (!eventName.Parent.Equals(MetricsEvent.None) && _startEventsRepo.TryGetValue(eventName.Parent.Name, out IMetricsEventInfo parentEvtInfo))
            {
                correlationId = parentEvtInfo.CorrelationId;
                parentId = parentEvtInfo.Id;
            }
            MetricsEventInfo startEvent = new MetricsEventInfo(this._appDataContext, keyIdentifier, eventName, Abstractions.MetricsEventOperation.Start, correlationId
                , parentId, spanCount, -1, properties);
            _startEventsRepo.AddOrUpdate(keyIdentifier, startEvent, (k, oldvalue) => startEvent);
            return startEvent;
        }

        /// <summary>
        /// Re-keys an open start event: it is removed under its current KeyIdentifier, then the
        /// same object is stored under the new key. The event's own KeyIdentifier property is not
        /// changed here.
        /// </summary>
        public IMetricsEventInfo UpdateStartEventInfoKeyIdentifier(string keyIdentifier, IMetricsEventInfo metricsEventInfo)
        {
            this.Remove(metricsEventInfo);

            _startEventsRepo.AddOrUpdate(keyIdentifier, metricsEventInfo, (k, oldvalue) => metricsEventInfo);
            return metricsEventInfo;
        }

        /// <summary>
        /// Opens span number spanIndex of the transaction keyed keyIdentifier, with that
        /// transaction's start event as its parent. The correlation id is new unless the parent
        /// event's start is open.
        /// </summary>
        public IMetricsEventInfo CreateStartSpanEventInfo(string keyIdentifier, MetricsEvent eventName, int spanIndex, params (string propertyName, object value)[] properties)
        {
            Guid parentId = GetStartEventInfo(keyIdentifier).Id;
            Guid correlationId = Guid.NewGuid();
            if (!eventName.Parent.Equals(MetricsEvent.None) && _startEventsRepo.TryGetValue(eventName.Parent.Name, out IMetricsEventInfo parentEvtInfo))
            {
                correlationId = parentEvtInfo.CorrelationId;
            }

            // The span's key is the transaction key with the index appended, e.g. "upload" and 2
            // give "upload2". Callers must use that combined key to find or remove the span later.
            MetricsEventInfo startEvent = new MetricsEventInfo(this._appDataContext, keyIdentifier + spanIndex.ToString(), eventName, Abstractions.MetricsEventOperation.Start, correlationId, parentId, 0, spanIndex, properties);
            _startEventsRepo.AddOrUpdate(keyIdentifier + spanIndex.ToString(), startEvent, (k, oldvalue) => startEvent);
            return startEvent;
        }

        public IMetricsEventInfo GetStartEventInfo(MetricsEvent evtName)
        {
            return GetStartEventInfo(evtName.Name);
        }

        /// <summary>
        /// Never returns null. A missing key yields MetricsEventInfo.Empty, which callers test with
        /// IsEmpty.
        /// </summary>
        public IMetricsEventInfo GetStartEventInfo(string keyIdentifier)
        {
            if (_startEventsRepo.TryGetValue(keyIdentifier, out IMetricsEventInfo metricsEvent))
            {
                return metricsEvent;
            }

            return MetricsEventInfo.Empty;
        }

        /// <summary>
        /// Reuses an open start event under this key if there is one, ignoring eventName and
        /// properties in that case. Otherwise it opens a new one with a span count of 0.
        /// </summary>
        public IMetricsEventInfo GetOrCreateStartEventInfo(string keyIdentifier, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            IMetricsEventInfo metricsEvent = GetStartEventInfo(keyIdentifier);
            if (metricsEvent.IsEmpty)
            {
                metricsEvent = CreateStartEventInfo(keyIdentifier, eventName, 0, properties);
            }
            return metricsEvent;
        }

        /// <summary>
        /// Unlike GetOrCreate, this always discards any open start under the key and opens a fresh
        /// one with a new identity.
        /// </summary>
        public IMetricsEventInfo DeleteAndCreateStartEventInfo(string keyIdentifier, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            Remove(keyIdentifier);
            IMetricsEventInfo metricsEvent = CreateStartEventInfo(keyIdentifier, eventName, 0, properties);
            return metricsEvent;
        }

        /// <summary>
        /// Buffers a finished span under its transaction's key, creating the bag on first use.
        /// </summary>
        public void AddSpanEventInfo(string parentTransactionKeyIdentifier, IMetricsEventInfo metricsEvent)
        {
            if (_spanEventsRepo.TryGetValue(parentTransactionKeyIdentifier, out ConcurrentBag<IMetricsEventInfo> lstMetricEvtInfo))
            {
                lstMetricEvtInfo.Add(metricsEvent);
            }
            else
            {
                ConcurrentBag<IMetricsEventInfo> lstMetricEvt = new ConcurrentBag<IMetricsEventInfo>();
                lstMetricEvt.Add(metricsEvent);
                _spanEventsRepo.AddOrUpdate(parentTransactionKeyIdentifier, lstMetricEvt, (k, oldvalue) => lstMetricEvt);
            }

            // The span is dropped from the open start events, because its start entry is no longer
            // needed once it is buffered.
            Remove(metricsEvent);
        }
        /// <summary>
        /// Returns false for an empty event; otherwise removes by the event's KeyIdentifier.
        /// </summary>
        public bool Remove(IMetricsEventInfo startEvent)
        {
            if (startEvent.IsEmpty)
                return false;
            return Remove(startEvent.KeyIdentifier);
        }
        /// <summary>
        /// Returns false for a null or empty key, or when nothing is stored under it.
        /// </summary>
        public bool Remove(string startEventKey)
        {
            return !string.IsNullOrEmpty(startEventKey) && this._startEventsRepo.TryRemove(startEventKey, out var _);
        }

        /// <summary>
        /// Drops the buffered span bag for a transaction key without publishing it; returns false
        /// if the key is null, empty or unknown.
        /// </summary>
        public bool RemoveSpanEvent(string startEventKey)
        {
            return !string.IsNullOrEmpty(startEventKey) && this._spanEventsRepo.TryRemove(startEventKey, out var _);
        }

        /// <summary>
        /// Forwards the session start and end times to the next overload with a Success result.
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime sessionStartTime, DateTime sessionEndTime, Guid sessionId, params (string propertyName, object value)[] properties)
        {
            CreateSingleEventInfo(eventName, parentId, sessionStartTime, sessionEndTime, sessionId, MetricsEventOperationResult.Success, properties);
        }

        /// <summary>
        /// Records a Single event that carries both session bounds and the session id, with a fresh
        /// event id.
        /// </summary>
        public void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime sessionStartTime, DateTime sessionEndTime, Guid sessionId, MetricsEventOperationResult result, params (string propertyName, object value)[] properties)
        {
            MetricsEventInfo metricsEventInfo = new MetricsEventInfo(this._appDataContext, sessionStartTime, sessionEndTime, sessionId, eventName.Name, eventName, Abstractions.MetricsEventOperation.Single, Guid.NewGuid(), parentId, result, properties);
            this.Publish(metricsEventInfo);
        }
    }
}
