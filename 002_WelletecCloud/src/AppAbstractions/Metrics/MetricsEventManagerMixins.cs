using System;
using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Records metrics events from any <see cref="IEnableMetricsEventManager"/> through the registered
    /// <see cref="IMetricsEventManager"/>. Transactions are kept under the event name unless a key is given.
    /// </summary>
    public static class MetricsEventManagerMixins
    {
        private static IMetricsEventManager Manager => Locator.Current.GetService<IMetricsEventManager>();

        /// <summary>
        /// A single event joined to its parent transaction when that is started.
        /// </summary>
        public static void CreateSingleEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            Manager.CreateSingleEventInfo(eventName, MetricsEventOperationResult.Success, properties);
        }

        public static void CreateSingleEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, MetricsEventOperationResult result, params (string propertyName, object value)[] properties)
        {
            Manager.CreateSingleEventInfo(eventName, result, properties);
        }

        /// <summary>
        /// A single event that, when <paramref name="socketChannel"/> is set, is only stored and goes out with the
        /// next publish (or the background APM run) instead of starting one.
        /// </summary>
        public static void CreateSingleEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, bool socketChannel, params (string propertyName, object value)[] properties)
        {
            var manager = Manager;
            manager.CreateSingleEventInfo(eventName, manager.GetStartEventInfo(eventName.Parent).Id, socketChannel, properties);
        }

        /// <summary>
        /// Replays an event recorded earlier (a report) with its own time, app session and app version.
        /// </summary>
        public static void CreateSingleEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, DateTime timeStamp, Guid sessionId, string appVersion, params (string propertyName, object value)[] properties)
        {
            Manager.CreateSingleEventInfo(eventName, Guid.Empty, timeStamp, sessionId, appVersion, properties);
        }

        /// <summary>
        /// Replays an event recorded earlier that lasted from <paramref name="startTime"/> to <paramref name="endTime"/>.
        /// </summary>
        public static void CreateSingleEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, DateTime startTime, DateTime endTime, Guid sessionId, params (string propertyName, object value)[] properties)
        {
            Manager.CreateSingleEventInfo(eventName, Guid.Empty, startTime, endTime, sessionId, properties);
        }

        public static void CreateSingleErrorEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            Manager.CreateSingleErrorEventInfo(eventName, properties);
        }

        public static void CreateSingleErrorEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, DateTime timeStamp, Guid sessionId, string appVersion, params (string propertyName, object value)[] properties)
        {
            Manager.CreateSingleErrorEventInfo(eventName, timeStamp, sessionId, appVersion, properties);
        }

        public static IMetricsEventInfo CreateStartEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            return Manager.CreateStartEventInfo(eventName.Name, eventName, 0, properties);
        }

        public static IMetricsEventInfo CreateStartEventInfo(this IEnableMetricsEventManager This, string keyIdentifier, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            return Manager.CreateStartEventInfo(keyIdentifier, eventName, 0, properties);
        }

        /// <summary>
        /// The started transaction of this event, or an empty event when none is started.
        /// </summary>
        public static IMetricsEventInfo GetStartEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName)
        {
            return Manager.GetStartEventInfo(eventName);
        }

        public static IMetricsEventInfo GetStartEventInfo(this IEnableMetricsEventManager This, string keyIdentifier)
        {
            return Manager.GetStartEventInfo(keyIdentifier);
        }

        public static IMetricsEventInfo GetOrCreateStartEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            return Manager.GetOrCreateStartEventInfo(eventName.Name, eventName, properties);
        }

        /// <summary>
        /// Drops a started transaction of this event and starts a new one.
        /// </summary>
        public static IMetricsEventInfo DeleteAndCreateStartEventInfo(this IEnableMetricsEventManager This, MetricsEvent eventName, params (string propertyName, object value)[] properties)
        {
            return Manager.DeleteAndCreateStartEventInfo(eventName.Name, eventName, properties);
        }

        public static void Publish(this IEnableMetricsEventManager This, IMetricsEventInfo metricsEvt)
        {
            Manager.Publish(metricsEvt);
        }

        public static void DelayedPublish(this IEnableMetricsEventManager This, IMetricsEventInfo metricsEvt)
        {
            Manager.DelayedPublish(metricsEvt);
        }

        /// <summary>
        /// Forgets a started transaction without recording its end.
        /// </summary>
        public static bool Remove(this IEnableMetricsEventManager This, IMetricsEventInfo startEvent)
        {
            return Manager.Remove(startEvent);
        }

        public static void AddSpanEventInfo(this IEnableMetricsEventManager This, string parentTransactionKeyIdentifier, IMetricsEventInfo metricsEvent)
        {
            Manager.AddSpanEventInfo(parentTransactionKeyIdentifier, metricsEvent);
        }

        public static void PublishSpanTransaction(this IEnableMetricsEventManager This, IMetricsEventInfo metricsEventInfo)
        {
            Manager.PublishSpanTransaction(metricsEventInfo);
        }

        /// <summary>
        /// The property's value as <typeparamref name="T"/>, or default when it is missing or of another type.
        /// </summary>
        public static T GetPropertyValue<T>(this IEnableMetricsEventManager This, IDictionary<string, object> properties, string key)
        {
            return properties.GetPropertyValue<T>(key);
        }

        public static T GetPropertyValue<T>(this IDictionary<string, object> properties, string key)
        {
            if (properties != null && properties.TryGetValue(key, out var value) && value is T typed)
            {
                return typed;
            }

            return default;
        }
    }
}
