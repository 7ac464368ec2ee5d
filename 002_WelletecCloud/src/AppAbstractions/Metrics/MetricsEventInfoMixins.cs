using System;
using System.Linq;

namespace Welletec.Cloud.Abstractions
{
    public static class MetricsEventInfoMixins
    {
        /// <summary>
        /// Records a single event under a started transaction (e.g. progress of a download) without ending it.
        /// <paramref name="keysAndValues"/> alternates property keys and values.
        /// </summary>
        public static IMetricsEventInfo Information(this IMetricsEventInfo metricsEventInfo, MetricsEventOperationResult result, params object[] keysAndValues)
        {
            if (metricsEventInfo.IsEmpty)
            {
                return metricsEventInfo;
            }

            var properties = Enumerable.Range(0, keysAndValues.Length / 2)
                .Select(i => (Convert.ToString(keysAndValues[2 * i]), keysAndValues[2 * i + 1]))
                .ToArray();
            Locator.Current.GetService<IMetricsEventManager>().CreateSingleEventInfo(metricsEventInfo.EventName, metricsEventInfo.Id, result, properties);
            return metricsEventInfo;
        }
    }
}
