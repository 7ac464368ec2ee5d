using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Builds metrics events, keeps started transactions and their spans by key, and hands finished events to the store.
    /// </summary>
    public interface IMetricsEventManager
    {
        void Publish(IMetricsEventInfo metricsEvt);
        void DelayedPublish(IMetricsEventInfo metricsEvt);

        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, bool delayedPublish, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, Guid sessionId, string appVersion, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, MetricsEventOperationResult result, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, MetricsEventOperationResult result, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, MetricsEventOperationResult result, DateTime dateTime, string userId, string hashedUserId, string appVersion, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, MetricsEventOperationResult result, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime timeStamp, Guid sessionId, string appVersion, MetricsEventOperationResult result, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime sessionStartTime, DateTime sessionEndTime, Guid sessionId, params (string propertyName, object value)[] properties);
        void CreateSingleEventInfo(MetricsEvent eventName, Guid parentId, DateTime sessionStartTime, DateTime sessionEndTime, Guid sessionId, MetricsEventOperationResult result, params (string propertyName, object value)[] properties);

        void CreateSingleErrorEventInfo(MetricsEvent eventName, params (string propertyName, object value)[] properties);
        void CreateSingleErrorEventInfo(MetricsEvent eventName, DateTime timeStamp, Guid sessionId, string appVersion, params (string propertyName, object value)[] properties);

        IMetricsEventInfo CreateStartEventInfo(string keyIdentifier, MetricsEvent eventName, int spanCount, params (string propertyName, object value)[] properties);
        IMetricsEventInfo CreateStartSpanEventInfo(string keyIdentifier, MetricsEvent eventName, int spanIndex, params (string propertyName, object value)[] properties);
        IMetricsEventInfo UpdateStartEventInfoKeyIdentifier(string keyIdentifier, IMetricsEventInfo metricsEventInfo);
        IMetricsEventInfo GetStartEventInfo(MetricsEvent evtName);
        IMetricsEventInfo GetStartEventInfo(string keyIdentifier);
        IMetricsEventInfo GetOrCreateStartEventInfo(string keyIdentifier, MetricsEvent eventName, params (string propertyName, object value)[] properties);
        IMetricsEventInfo DeleteAndCreateStartEventInfo(string keyIdentifier, MetricsEvent eventName, params (string propertyName, object value)[] properties);

        void AddSpanEventInfo(string parentTransactionKeyIdentifier, IMetricsEventInfo metricsEvent);
        void PublishSpanTransaction(IMetricsEventInfo metricsEventInfo);
        bool Remove(IMetricsEventInfo startEvent);
        bool Remove(string startEventKey);
        bool RemoveSpanEvent(string startEventKey);
    }
}
