/*
 * Models one application performance metrics event: a start event built from the app context that
 * later yields end, span or error events as new instances and serializes them to newline-delimited
 * JSON. All constructors chain into one private constructor, which stamps a new Id and UTC time
 * and copies user, device and environment data from AppDataContext; the public overloads then
 * override timestamp, duration, result or session. End, EndSpan, Error and related calls go
 * through CreateEndEvent, which builds a copy via CreateEndInfo, hands it to the event-manager
 * calls and returns it. CreateEndInfo clears the start event's Id, so a start yields one real end
 * event and later calls get the shared Empty instance.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Metrics.ApmDataModel;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Metrics;

public class MetricsEventInfo : IMetricsEventInfo, IEnableMetricsEventManager
{
    /// <summary>
    /// Sentinel built by the protected constructor; its empty Id makes IsEmpty true, and
    /// CreateEndInfo returns it for start events that have already ended.
    /// </summary>
    public static readonly MetricsEventInfo Empty = new MetricsEventInfo();
    public const int DefaultSpanCount = 0;
    /// <summary>
    /// -1 marks an event that is not a numbered span, so Name stays the plain display name.
    /// </summary>
    public const int DefaultSpanIndex = -1;
    /// <summary>
    /// Replacing with $1 keeps the http or https scheme and host up to the first slash after them,
    /// dropping any path and query; a string with no match is returned unchanged.
    /// </summary>
    private static readonly Regex UrlRegex = new Regex("(https?://[^/]*).*", RegexOptions.Compiled);

    /// <summary>
    /// Extra key-value data sent with the event; keys are unique, so a later value for the same key
    /// replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, object> _additionalProperties = new Dictionary<string, object>();

    private readonly AppDataContext _appDataContext;
    /// <summary>
    /// Measures start-to-end time; it is started in the span-aware constructor and stopped in
    /// CreateEndInfo, which reads the end event's Duration from it.
    /// </summary>
    private readonly Stopwatch _metricEventStopWatch;
    /// <summary>
    /// Counter behind Failed; it only grows for the life of this instance.
    /// </summary>
    private int _failedAttempts;

    public Guid ParentId { get; set; }

    public Guid Id { get; private set; }
    public DateTime TimeStamp { get; private set; }
    public MetricsEvent EventName { get; private set; }
    public Guid CorrelationId { get; protected set; }
    public MetricsEventOperation EventOperation { get; private set; }

    public string UserId { get; private set; }
    public string UserName { get; private set; }
    public string SessionId { get; private set; }
    public string OS { get; private set; }
    public string OSFamily { get; private set; }
    public string OSVersion { get; private set; }
    public string AppKey { get; private set; }
    public string AppModule { get; private set; }
    public string AppVersion { get; private set; }
    public string DeviceType { get; private set; }
    public string Name { get; private set; }
    public string Type { get; private set; }
    public string Result { get; private set; }
    public string Environment { get; private set; }
    public double Duration { get; private set; }

    public Guid StartEventId { get; private set; }
    public int SpanCount { get; private set; }
    public int DroppedCount { get; private set; }

    /// <summary>
    /// Returns a copy, so callers can change it without touching this event; CreateEndInfo copies
    /// the start event's properties into the end event through it.
    /// </summary>
    public IDictionary<string, object> AdditionalProperties => new Dictionary<string, object>(_additionalProperties);
    public string KeyIdentifier { get; private set; }
    /// <summary>
    /// True for Empty and for a start event whose Id CreateEndInfo has already cleared.
    /// </summary>
    public bool IsEmpty => this.Id == Guid.Empty || this.EventName.Equals(MetricsEvent.None);
    public bool IsEnd => !EventOperation.Equals(MetricsEventOperation.Start) || EventOperation.Equals(MetricsEventOperation.Single);
    public string ServiceLevel { get; private set; }
    public string AccountType { get; private set; }
    public string PreviousScreen { get; private set; }
    public string CurrentScreen { get; private set; }
    public Guid AppSessionId { get; private set; }
    public string AppGlobalID { get; private set; }

    /// <summary>
    /// Leaves every string property null; used for Empty and for the end events that CreateEndInfo
    /// fills with an object initializer.
    /// </summary>
    protected MetricsEventInfo()
    {
        this.Id = Guid.Empty;
        this.CorrelationId = Guid.Empty;
        this.EventName = MetricsEvent.None;
    }

    /// <summary>
    /// Records an already finished session: Duration is end minus start in milliseconds, so a start
    /// at 10:00:00 and an end at 10:00:02 gives 2000, TimeStamp is the end time, and sessionId
    /// replaces the AppSessionId taken from ClientInfo.
    /// </summary>
    public MetricsEventInfo(AppDataContext context, DateTime sessionStartTime, DateTime sessionEndTime,  Guid sessionId, string keyAttribute, MetricsEvent evtName, MetricsEventOperation evtOperation, Guid correlationId, Guid parentId, MetricsEventOperationResult result, params (string Key, object Value)[] properties) :
        this(context, keyAttribute, evtName, evtOperation, correlationId, parentId, DefaultSpanCount, DefaultSpanIndex, result, properties)
    {
        this.Result = result.Name;
        this.TimeStamp = sessionEndTime;
        this.Duration = sessionEndTime.Subtract(sessionStartTime).TotalMilliseconds;
        this.AppSessionId = sessionId;
    }

    /// <summary>
    /// Point event with zero Duration; the given appVersion and sessionId replace the values read
    /// from the context and ClientInfo.
    /// </summary>
    public MetricsEventInfo(AppDataContext context, DateTime timeStamp, Guid sessionId, string appVersion, string keyAttribute, MetricsEvent evtName, 
                            MetricsEventOperation evtOperation, Guid correlationId, Guid parentId, MetricsEventOperationResult result, params (string Key, object Value)[] properties) :
        this(context, keyAttribute, evtName, evtOperation, correlationId, parentId, DefaultSpanCount, DefaultSpanIndex, result, properties)
    {
        this.Result = result.Name;
        this.TimeStamp = timeStamp;
        this.Duration = 0;
        this.AppSessionId = sessionId;
        this.AppVersion = appVersion;
    }

    public MetricsEventInfo(AppDataContext context, DateTime timeStamp, string keyAttribute, MetricsEvent evtName, MetricsEventOperation evtOperation, Guid correlationId, Guid parentId, 
                            MetricsEventOperationResult result, params (string Key, object Value)[] properties) : 
        this(context, keyAttribute, evtName, evtOperation, correlationId, parentId, DefaultSpanCount, DefaultSpanIndex, result, properties)
    {
        this.Result = result.Name;
        this.TimeStamp = timeStamp;
        this.Duration = 0;
    }

    /// <summary>
    /// Matching UpdateContext, UserId holds the hashed id and UserName the plain userId, so the two
    /// parameters cross over here.
    /// </summary>
    public MetricsEventInfo(AppDataContext context, DateTime timeStamp, string keyAttribute, MetricsEvent evtName, MetricsEventOperation evtOperation, Guid correlationId, Guid parentId,
                            MetricsEventOperationResult result, string userId, string hashedUserId, string appVersion, params (string Key, object Value)[] properties) :
    this(context, keyAttribute, evtName, evtOperation, correlationId, parentId, DefaultSpanCount, DefaultSpanIndex, result, properties)
    {
        this.Result = result.Name;
        this.TimeStamp = timeStamp;
        this.Duration = 0;
        this.UserId = hashedUserId;
        this.UserName = userId;
        this.AppVersion = appVersion;
    }

    /// <summary>
    /// Keeps the construction time as TimeStamp and sets Duration to zero; the stopwatch is not
    /// started here.
    /// </summary>
    public MetricsEventInfo(AppDataContext context, string keyAttribute, MetricsEvent evtName, MetricsEventOperation evtOperation, Guid correlationId, Guid parentId, 
                            MetricsEventOperationResult result, params (string Key, object Value)[] properties) :
        this(context, keyAttribute, evtName, evtOperation, correlationId, parentId, DefaultSpanCount, DefaultSpanIndex, result, properties)
    {
        this.Result = result.Name;
        this.Duration = 0;
    }

    /// <summary>
    /// Start-event overload: the result is fixed to Success, and the stopwatch is started after the
    /// private constructor has created it, so the end event's Duration counts from here.
    /// </summary>
    public MetricsEventInfo(AppDataContext context, string keyAttribute, MetricsEvent evtName, MetricsEventOperation evtOperation, Guid correlationId, Guid parentId, int spanCount, int spanIndex, params (string Key, object Value)[] properties) :
        this(context, keyAttribute, evtName, evtOperation, correlationId, parentId, spanCount, spanIndex, MetricsEventOperationResult.Success, properties)
    {
        this._metricEventStopWatch.Start();
    }

    /// <summary>
    /// Shared target of the public constructors; UpdateContext and AddProperties run before the
    /// context and stopwatch fields are set, and public constructor bodies run afterwards and may
    /// overwrite TimeStamp, Duration and AppSessionId.
    /// </summary>
    private MetricsEventInfo(AppDataContext context, string keyAttribute, MetricsEvent evtName, MetricsEventOperation evtOperation, Guid correlationId, Guid parentId, int spanCount, int spanIndex, MetricsEventOperationResult result, params (string Key, object Value)[] properties)
    {
        this.Id = Guid.NewGuid();
        this.TimeStamp = DateTime.UtcNow;

        this.CorrelationId = correlationId;
        this.EventName = evtName;
        // For spanIndex 2 the name is the display name followed by 2; for -1 it is the display
        // name alone.
        this.Name = spanIndex == DefaultSpanIndex ? evtName.DisplayName : evtName.DisplayName + spanIndex.ToString();
        this.Type = evtName.Category;
        this.EventOperation = evtOperation;
        this.KeyIdentifier = keyAttribute;
        this.AppSessionId = ClientInfo.Instance.AppSessionId;

        UpdateContext(context);
        AddProperties(properties);

        this._appDataContext = context;
        this.ParentId = parentId;
        this.SpanCount = spanCount;
        _metricEventStopWatch = new Stopwatch();
    }

    /// <summary>
    /// Null or empty keys are skipped silently; otherwise the value is added or replaces the
    /// existing one.
    /// </summary>
    public IMetricsEventInfo AddProperty(string key, object value)
    {
        if (!string.IsNullOrEmpty(key))
        {
            _additionalProperties[key] = value;
        }

        return this;
    }

    public IMetricsEventInfo AddProperties(params (string Key, object Value)[] properties)
    {
        // A null array is ignored; keys are not checked here, so a null key makes the dictionary
        // indexer throw ArgumentNullException.
        if (properties != null)
        {
            // Add or update the AdditionalProperties with the new properties.
            foreach (var (key, value) in properties)
            {
                _additionalProperties[key] = value;
            }
        }

        return this;
    }

    /// <summary>
    /// Publishes at once with a Success result and returns the end event; a second call on the same
    /// start returns Empty because the first call cleared Id.
    /// </summary>
    public IMetricsEventInfo End(params (string Key, object Value)[] properties)
    {
        return CreateEndEvent(MetricsEventOperation.End, MetricsEventOperationResult.Success, 0, false, properties);
    }

    /// <summary>
    /// Same as End, except that the end event goes to DelayedPublish instead of Publish.
    /// </summary>
    public IMetricsEventInfo EndWithDelayedPublish(params (string Key, object Value)[] properties)
    {
        return CreateEndEvent(MetricsEventOperation.End, MetricsEventOperationResult.Success, 0, true, properties);
    }

    /// <summary>
    /// droppedCount is copied onto the end event, and CreateEndEvent passes the event to
    /// PublishSpanTransaction before the normal publish.
    /// </summary>
    public IMetricsEventInfo EndSpan(int droppedCount, params (string Key, object Value)[] properties)
    {
        return CreateEndEvent(MetricsEventOperation.EndSpan, MetricsEventOperationResult.Success, droppedCount, false, properties);
    }

    /// <summary>
    /// Builds a Span event tied to the parent transaction identifier and hands it to
    /// AddSpanEventInfo; it is not published here.
    /// </summary>
    public IMetricsEventInfo Span(string parentTransactionKeyIdentifier, params (string Key, object Value)[] properties)
    {
        return CreateSpanEndEvent(parentTransactionKeyIdentifier, MetricsEventOperation.Span, MetricsEventOperationResult.Success, properties);
    }

    public IMetricsEventInfo Error(MetricsEventOperationResult result, string failureReason, params (string Key, object Value)[] properties)
    {
        // Publishing the end event before error event has it's own overhead so instead of just calling End(), we will manually
        // create an end event and smuggle in the failure reason. The error event will capture the rest of the parameters passed in.

        var startEventId = this.Id;

        // Only the failure reason goes on the End event; the caller's properties go to the Error
        // event.
        CreateEndEvent(MetricsEventOperation.End, result, 0, false, (MetricsEventProperties.REASON, failureReason));

        this.Id = startEventId;

        return CreateEndEvent(MetricsEventOperation.Error, result, 0, false, properties);
    }

    public IMetricsEventInfo Error(MetricsEventOperationResult result, params (string Key, object Value)[] properties)
    {
        // Publishing the end event before error event has it's own overhead so instead of just calling End(), we will manually
        // create an end event. The error event will capture the rest of the parameters passed in.

        var startEventId = this.Id;

        // No reason property is passed, but CreateEndInfo still adds Reason with the result name
        // when the result is not a success.
        CreateEndEvent(MetricsEventOperation.End, result, 0, false);

        this.Id = startEventId;

        return CreateEndEvent(MetricsEventOperation.Error, result, 0, false, properties);
    }

    /// <summary>
    /// Each call raises the counter and stores it, so the third call leaves the failed-attempts
    /// property at 3; the event stays open and this instance is returned.
    /// </summary>
    public IMetricsEventInfo Failed(params (string Key, object Value)[] properties)
    {
        this.AddProperties((MetricsEventProperties.FAILED_ATTEMPTS, ++_failedAttempts));

        return this;
    }

    public string ToNDJson()
    {
        // Picks the JSON model by operation: Span and Error have their own shapes, and every other
        // operation, Start and End included, serializes as a Transaction.
        if (this.EventOperation == MetricsEventOperation.Span)
        {
            return new Span(this).ToJson();
        }

        if (this.EventOperation == MetricsEventOperation.Error)
        {
            // Fully qualified because Error alone would bind to this class's Error methods.
            return new Welletec.Cloud.SharedModel.Metrics.ApmDataModel.Error(this).ToJson();
        }

        return new Transaction(this).ToJson();
    }

    public string ToMetadataNDJson()
    {
        return new Metadata(this).ToJson();
    }

    public override string ToString()
    {
        return EventName.DisplayName;
    }

    public IMetricsEventInfo EndWithFailure(params (string Key, object Value)[] properties)
    {
        return CreateEndEvent(MetricsEventOperation.End, MetricsEventOperationResult.Failure, 0, false, properties);
    }

    public IMetricsEventInfo EndWithDismiss(params (string Key, object Value)[] properties)
    {
        return CreateEndEvent(MetricsEventOperation.End, MetricsEventOperationResult.Dismiss, 0, false, properties);
    }

    private void UpdateContext(AppDataContext appDataContext)
    {
        this.UserId = appDataContext.AuthenticationDetails.HashedUserId;
        this.UserName = appDataContext.AuthenticationDetails.UserId;
        this.SessionId = appDataContext.AuthenticatedSession.RefreshToken;
        this.OS = appDataContext.ClientInfo.OperatingSystem;
        this.OSFamily = appDataContext.ClientInfo.OsFamily;
        this.OSVersion = appDataContext.ClientInfo.OsVersion;
        this.AppModule = appDataContext.ClientInfo.ApplicationIdentifier;
        this.AppVersion = appDataContext.ClientInfo.Version.ToString();
        this.DeviceType = appDataContext.ClientInfo.DeviceType;
        // In APM publish-only mode the plan code comes from the authentication details, otherwise
        // from the client status.
        this.ServiceLevel = ClientInfo.Instance.IsAPMPublishOnlyMode ? appDataContext.AuthenticationDetails.PlanCode : appDataContext.ClientStatus.CurrentPlanInfo.PlanCode;
        this.AccountType = appDataContext.AuthenticationDetails.DalradexUserType;
        // A null LocationUri becomes an empty string, which the regex leaves unchanged.
        this.Environment = UrlRegex.Replace(appDataContext.AuthenticationDetails.LocationUri ?? string.Empty, "$1");
    }

    public void Publish()
    {
        this.Publish(this);
    }

    /// <summary>
    /// Order matters: the end info is built first, which clears this Id; EndSpan then publishes
    /// span totals, the end event is published or delayed, and Remove is called with it last.
    /// </summary>
    private MetricsEventInfo CreateEndEvent(MetricsEventOperation metricsOperation, MetricsEventOperationResult result, int droppedCount, bool delayedPublish, params (string Key, object Value)[] properties)
    {
        var endInfo = this.CreateEndInfo(metricsOperation, result, droppedCount, properties);

        if (metricsOperation == MetricsEventOperation.EndSpan)
        {
            this.PublishSpanTransaction(endInfo);
        }

        if (delayedPublish)
        {
            this.DelayedPublish(endInfo);
        }
        else
        {
            this.Publish(endInfo);
        }

        this.Remove(endInfo);

        return endInfo;
    }

    private MetricsEventInfo CreateEndInfo(MetricsEventOperation metricsOperation, MetricsEventOperationResult result, int droppedCount, (string Key, object Value)[] properties)
    {
        // For an Empty or already ended start nothing is copied, and the shared Empty instance is
        // what gets published and returned.
        if (this.IsEmpty)
        {
            return Empty;
        }

        // Identity, device and app fields come from this start event, while user, session, plan
        // and environment are read again from the stored context, so they reflect its state at end
        // time.
        var endInfo = new MetricsEventInfo()
        {
            AppKey = AppKey,
            KeyIdentifier = this.KeyIdentifier,
            EventOperation = metricsOperation,
            Id = this.Id,
            TimeStamp = this.EventName == MetricsEvent.SessionTerminated ? DateTime.UtcNow : this.TimeStamp,
            EventName = this.EventName,

            CorrelationId = this.CorrelationId,
            UserId = this._appDataContext.AuthenticationDetails.HashedUserId,
            UserName = this._appDataContext.AuthenticationDetails.UserId,
            SessionId = this._appDataContext.AuthenticatedSession.RefreshToken,
            AppSessionId = this.AppSessionId,
            OS = this.OS,
            OSFamily = this.OSFamily,
            OSVersion = this.OSVersion,
            AppModule = this.AppModule,
            AppVersion = this.AppVersion,
            DeviceType = this.DeviceType,
            Name = this.EventName.DisplayName,
            Type = this.EventName.Category,
            Result = result.Result,
            StartEventId = this.Id,
            ParentId = this.ParentId,
            SpanCount = this.SpanCount,
            DroppedCount = droppedCount,
            ServiceLevel = this._appDataContext.ClientStatus.CurrentPlanInfo.PlanCode,
            AccountType = this._appDataContext.AuthenticationDetails.DalradexUserType,
            Environment = UrlRegex.Replace(this._appDataContext.AuthenticationDetails.LocationUri ?? string.Empty, "$1"),
            AppGlobalID = ClientInfo.Instance.AppGlobalId,
        };

        this._metricEventStopWatch.Stop();
        // For SessionTerminated, Duration runs from the app session startup to now; otherwise it
        // is the stopwatch time, which stays zero if the stopwatch was never started.
        endInfo.Duration = this.EventName == MetricsEvent.SessionTerminated ? DateTime.UtcNow.Subtract(ClientInfo.Instance.SessionStartupTime).TotalMilliseconds : this._metricEventStopWatch.Elapsed.TotalMilliseconds;

        // Reason is added before the copied properties, so a Reason from the start event or from
        // the passed properties replaces it; passed properties also win over copied ones.
        if (!result.IsSuccess)
        {
            endInfo.AddProperty("Reason", result.Name);
        }

        foreach (var kvp in this.AdditionalProperties)
        {
            endInfo.AddProperty(kvp.Key, kvp.Value);
        }

        if (properties != null)
        {
            endInfo.AddProperties(properties);
        }

        // Clearing Id makes this start event IsEmpty, so any later end call returns Empty instead
        // of a second end event.
        this.Id = Guid.Empty;

        return endInfo;
    }

    private MetricsEventInfo CreateSpanEndEvent(string parentTransactionKeyIdentifier, MetricsEventOperation metricsOperation, MetricsEventOperationResult result, params (string Key, object Value)[] properties)
    {
        var endInfo = this.CreateEndInfo(metricsOperation, result, 0, properties);
        // CreateEndInfo sets Name to the plain display name; restoring this Name keeps the span
        // index suffix.
        endInfo.Name = this.Name;

        this.AddSpanEventInfo(parentTransactionKeyIdentifier, endInfo);

        return endInfo;
    }

    /// <summary>
    /// Stores the onboarding screen pair as given, with no checks.
    /// </summary>
    public void SetOnBoardScreens(string prevScreen, string currentScreen)
    {
        PreviousScreen = prevScreen;
        CurrentScreen = currentScreen;
    }

    public IMetricsEventInfo RemoveProperty(string Key)
    {
        // Removing a key that is not present does nothing.
        _additionalProperties.Remove(Key);
        return this;
    }
}
