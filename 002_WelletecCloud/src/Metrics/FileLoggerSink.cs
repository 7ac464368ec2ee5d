/*
 * Wraps another Serilog sink and, after forwarding each log event to it, derives metrics events
 * from selected entries. Information entries tagged with the include token become AppDebug events
 * carrying the template text minus the token. Error entries with an exception become CloudError
 * events carrying the messages, exception type name, stack trace and any service error code,
 * unless the exception's exact type is OperationCanceledException (derived types still count) or
 * the template holds the exclusion token.
 */
using Serilog.Core;
using Serilog.Events;
using Welletec.Cloud.Abstractions;
using Constants = Welletec.Cloud.Abstractions.Constants;

namespace Welletec.Cloud.Metrics
{
    public class FileLoggerSink : ILogEventSink, IEnableMetricsEventManager
    {
        private readonly ILogEventSink _wrappedSink;

        /// <summary>
        /// Every entry is forwarded to the wrapped sink.
        /// </summary>
        public FileLoggerSink(ILogEventSink wrappedSink)
        {
            _wrappedSink = wrappedSink;
        }


        /// <summary>
        /// Turns information entries that carry the include token into AppDebug events, and error
        /// entries that carry an exception into CloudError events.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            // Forwarding comes first and is unconditional, so the wrapped sink receives the entry
            // even if the metrics steps below throw.
            _wrappedSink.Emit(logEvent);

            // Checks the raw template text, not the rendered message, so the token must appear
            // literally in the template and placeholders stay unsubstituted in the event.
            if (logEvent.Level == LogEventLevel.Information &&
                logEvent.MessageTemplate.Text.Contains(Constants.IncludeFromCloudErrorMetricsEvent))
            {
                // The token is removed from the text; a template made only of the token leaves an
                // empty string and no event is sent.
                var debugMessage = (!string.IsNullOrEmpty(logEvent.MessageTemplate?.Text)
                                        ? logEvent.MessageTemplate.Text
                                        : "Error while CloudError")
                    .Replace(Constants.IncludeFromCloudErrorMetricsEvent, "");

                if (!string.IsNullOrEmpty(debugMessage))
                {
                    this.CreateSingleEventInfo(MetricsEvent.AppDebug, true,
                        (MetricsEventProperties.DEBUG_MSG, debugMessage));
                }

            }
            else if (logEvent.Exception != null && logEvent.Level == LogEventLevel.Error)
            {

                // Check if the logEvent.Exception is of type OperationCanceledException or contains message with exclusion token in logEvent.MessageTemplate.Text
                if (logEvent.Exception.GetType() == typeof(OperationCanceledException) ||
                    logEvent.MessageTemplate.Text.Contains(Constants.ExclusionFromCloudErrorMetricsEvent))
                {
                    // If it is, return without processing
                    return;
                }

                //Send CLOUD_ERROR event
                var resultMessage = !string.IsNullOrEmpty(logEvent.MessageTemplate?.Text)
                    ? logEvent.MessageTemplate.Text
                    : "Error while CloudError";

                // Stays empty unless an inner exception exists.
                var innerMessage = string.Empty;
                if (logEvent.Exception?.InnerException != null)
                {
                    // Appends the inner exception's full string form, which includes its type,
                    // message and stack trace, to the result message.
                    resultMessage += $". Inner Exception-> {logEvent.Exception.InnerException}";

                    // When the inner exception has no message, the enlarged result message is
                    // used, so this property is never empty once an inner exception exists.
                    innerMessage = !string.IsNullOrEmpty(logEvent.Exception.InnerException.Message)
                        ? logEvent.Exception.InnerException.Message
                        : resultMessage;
                }

                // Falls back to the result message, which already holds any inner exception text.
                var errorMessage = !string.IsNullOrEmpty(logEvent.Exception?.Message)
                    ? logEvent.Exception.Message
                    : resultMessage;

                // Code 0 and an empty message are sent for any exception that is not a
                // ServiceException carrying a JSON error.
                var errorCode = 0;
                var errorMsg = string.Empty;
                if (logEvent.Exception is Welletec.CrossCutting.ServiceException serviceException &&
                    serviceException != null)
                {
                    // Code and message are read only when the JSON error is present; a null
                    // message is sent as an empty string.
                    if (serviceException.ServiceError?.JsonError != null)
                    {
                        errorCode = serviceException.ServiceError.JsonError.Code;
                        errorMsg = serviceException.ServiceError.JsonError.Message ?? string.Empty;
                    }
                }

                // Send CLOUD_ERROR metrics
                this.CreateSingleErrorEventInfo(MetricsEvent.CloudError,
                    (MetricsEventProperties.RESULT_MSG, resultMessage),
                    (MetricsEventProperties.ERROR_MSG, errorMessage),
                    (MetricsEventProperties.INNER_ERROR_MSG, innerMessage),
                    (MetricsEventProperties.CULPRIT, logEvent.Exception.GetType().Name),
                    (MetricsEventProperties.STACK_TRACE, logEvent.Exception.StackTrace),
                    (MetricsEventProperties.RESPONSE_ERROR_CODE, errorCode),
                    (MetricsEventProperties.RESPONSE_ERROR_MESSAGE, errorMsg));
            }
        }
    }
}
