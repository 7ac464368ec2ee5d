using System;
using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// One metrics event: its identity, the context it was recorded in, its properties, and the calls that end a
    /// started transaction (each builds, publishes and returns the end record).
    /// </summary>
    public interface IMetricsEventInfo
    {
        Guid ParentId { get; set; }
        Guid Id { get; }
        DateTime TimeStamp { get; }
        MetricsEvent EventName { get; }
        Guid CorrelationId { get; }
        MetricsEventOperation EventOperation { get; }
        string UserId { get; }
        string UserName { get; }
        string SessionId { get; }
        string OS { get; }
        string OSFamily { get; }
        string OSVersion { get; }
        string AppKey { get; }
        string AppModule { get; }
        string AppVersion { get; }
        string DeviceType { get; }
        string Name { get; }
        string Type { get; }
        string Result { get; }
        string Environment { get; }
        double Duration { get; }
        Guid StartEventId { get; }
        int SpanCount { get; }
        int DroppedCount { get; }
        IDictionary<string, object> AdditionalProperties { get; }
        string KeyIdentifier { get; }
        bool IsEmpty { get; }
        bool IsEnd { get; }
        string ServiceLevel { get; }
        string AccountType { get; }
        string PreviousScreen { get; }
        string CurrentScreen { get; }
        Guid AppSessionId { get; }
        string AppGlobalID { get; }

        IMetricsEventInfo AddProperty(string key, object value);
        IMetricsEventInfo AddProperties(params (string Key, object Value)[] properties);
        IMetricsEventInfo RemoveProperty(string Key);
        IMetricsEventInfo End(params (string Key, object Value)[] properties);
        IMetricsEventInfo EndWithDelayedPublish(params (string Key, object Value)[] properties);
        IMetricsEventInfo EndWithFailure(params (string Key, object Value)[] properties);
        IMetricsEventInfo EndWithDismiss(params (string Key, object Value)[] properties);
        IMetricsEventInfo EndSpan(int droppedCount, params (string Key, object Value)[] properties);
        IMetricsEventInfo Span(string parentTransactionKeyIdentifier, params (string Key, object Value)[] properties);
        IMetricsEventInfo Error(MetricsEventOperationResult result, string failureReason, params (string Key, object Value)[] properties);
        IMetricsEventInfo Error(MetricsEventOperationResult result, params (string Key, object Value)[] properties);
        IMetricsEventInfo Failed(params (string Key, object Value)[] properties);
        void SetOnBoardScreens(string prevScreen, string currentScreen);
        void Publish();

        /// <summary>
        /// The event as one APM intake line (transaction, span or error).
        /// </summary>
        string ToNDJson();

        /// <summary>
        /// The metadata line that heads the payload this event is sent in.
        /// </summary>
        string ToMetadataNDJson();
    }
}
