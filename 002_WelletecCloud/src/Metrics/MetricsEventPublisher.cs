/*
 * Sends stored metrics events to an APM server as newline-delimited JSON batches, and deletes each
 * batch from the store only after the server accepts it. There are two paths. Publish starts a
 * timer-driven notifier whose OnNotify callback asks the store for ItemProcessBatchSize events per
 * tick, while BulkPublish drains every stored event in one run without touching the notifier. Both
 * paths group events by EventMetaData and pass each group through a Payload, which decides when a
 * batch is ready to send. The URL and token sit in shared mutable fields, refreshed from network
 * config, the JSON global settings and the settings feature; failures are logged and reschedule,
 * stop or end the run rather than throw to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Metrics.ApmDataModel;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using Welletec.Cloud.Net;
using Serilog;

namespace Welletec.Cloud.Metrics
{
    /// <summary>
    /// Inherits ReactiveObject so the constructor can call WhenAnyValue on this instance.
    /// </summary>
    public class MetricsEventPublisher : ReactiveObject, IMetricsEventPublisher, IEnableLogger
    {
        /// <summary>
        /// Count passed to GetFewMetrics on each timer tick; separate from _payloadBatchSize, which
        /// Payload uses to size the batch sent in one request.
        /// </summary>
        private const int ItemProcessBatchSize = 100;
        private readonly IMetricsMetadataProvider _metricsMetadataProvider;
        private readonly AppSettings _appSettings;
        private readonly HttpClientFactoryBuilder.HttpClientFactory _clientFactory;
        private readonly AppDataContext _appDataContext;
        private readonly ApmSettingsFeature _apmSettingsFeature;
        private readonly MessageNotifier<object> _processNotifier;
        private readonly ClientInfo _clientInfo;
        private readonly Welletec.Cloud.SharedModel.Services.UpdateSettings _updateSettings;
        private readonly int _payloadBatchSize;

        /// <summary>
        /// _apmUrl and _apmAuthToken are shared by both publish paths and are overwritten from
        /// several places: the constructor subscriptions, BulkPublish, GetAuthToken and
        /// CanPostApmServer, so the value a request uses may come from any of them.
        /// </summary>
        private string _apmUrl;
        private string _apmAuthToken;
        /// <summary>
        /// Set once CanPostApmServer has let one tick through without a token; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool _postMetrics;
        private string _postedBy;

        /// <summary>
        /// Loaded settings used as the fallback URL and token when NetworkConfig, its Carriers or
        /// the carrier value is null.
        /// </summary>
        JsonGlobalNCSettings jsonGlobal;

        public MetricsEventPublisher(AppDataContext appDataContext, IMetricsMetadataProvider metricsMetadataProvider, ApmSettingsFeature apmSettingsFeature, AppSettings appSettings, ClientInfo clientInfo, Welletec.Cloud.SharedModel.Services.UpdateSettings updateSettings)
        {
            _appDataContext = appDataContext;
            _apmSettingsFeature = apmSettingsFeature;
            _appSettings = appSettings;
            _metricsMetadataProvider = metricsMetadataProvider;
           
            _clientInfo = clientInfo;
            _updateSettings = updateSettings;
            _clientFactory = new HttpClientFactoryBuilder().Build();
            jsonGlobal = JsonSettingsManager.LoadSettings(typeof(JsonGlobalNCSettings)) as JsonGlobalNCSettings;

            var metrics = _appSettings.Metrics;

            _payloadBatchSize = metrics.PayloadBatchSize;
            // A non-empty apmserver:BatchSize app setting overrides the value from AppSettings;
            // Convert.ToInt32 throws on a non-numeric value, so a bad setting fails construction.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["apmserver:BatchSize"]))
            {
                _payloadBatchSize = Convert.ToInt32(ConfigurationManager.AppSettings["apmserver:BatchSize"]);
            }

            // Built with spans of zero and 30 seconds and OnNotify as its callback; other methods
            // pause it with Stop, reschedule it with RestartAfter or Dispose it.
            _processNotifier = new MessageNotifier<object>(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(30), OnNotify, null);

            // Select is used only for its side effect: each emitted NetworkConfig value assigns
            // _apmUrl here and _apmAuthToken on the next line from the settings feature; the
            // returned subscriptions are discarded.
            this.WhenAnyValue(x => x._appDataContext.NetworkConfig).Select(x => _apmUrl = _apmSettingsFeature.ApmUrl()).Subscribe();
            this.WhenAnyValue(x => x._appDataContext.NetworkConfig).Select(x => _apmAuthToken = _apmSettingsFeature.ApmAuthToken()).Subscribe();

            // Tag passed to every Payload: "apm" in APM publish-only mode, otherwise "app".
            _postedBy = _clientInfo.IsAPMPublishOnlyMode ? "apm" : "app";
        }

        /// <summary>
        /// Only starts the notifier; the posting itself happens later in OnNotify, on the
        /// notifier's schedule.
        /// </summary>
        public void Publish()
        {
            _processNotifier.Start();
        }

        /// <summary>
        /// Drains every stored event in one call, unlike OnNotify, which works on one limited read
        /// per tick. It uses the post variant that never stops or reschedules the notifier, and it
        /// ends at the first rejected full batch, leaving that batch and everything after it in the
        /// store.
        /// </summary>
        public async Task BulkPublish()
        {
            try
            {
                bool isStaging = CrossSolutionSettings.IsStaging;

                // The URL and token are resolved again here, replacing what the constructor
                // subscriptions set: the staging or production carrier value first, the JSON
                // global settings second.
                if (isStaging)
                {
                    _apmUrl = _appDataContext.NetworkConfig?.Carriers?.StagingApmUrl
                        ?? jsonGlobal.StagingApmUrl;
                    _apmAuthToken = _appDataContext.NetworkConfig?.Carriers?.StagingApmAuthToken
                        ?? jsonGlobal.StagingApmAuthToken;
                }
                else
                {
                    _apmUrl = _appDataContext.NetworkConfig?.Carriers?.ApmUrl
                        ?? jsonGlobal.ApmUrl;
                    _apmAuthToken = _appDataContext.NetworkConfig?.Carriers?.ApmAuthToken
                        ?? jsonGlobal.ApmAuthToken;
                }
                // If either value is missing, the run ends before anything is read from the store.
                if (string.IsNullOrEmpty(_apmUrl) || string.IsNullOrEmpty(_apmAuthToken))
                {
                    this.Log().Info("Apm Url/Key is not configured");
                    return;
                }

                var metricsEvents = await _metricsMetadataProvider.GetAll();
                // Each distinct EventMetaData value gets its own Payload, so one request never
                // mixes event types; for example, 250 events of type A and 30 of type B are
                // batched separately per type.
                List<IGrouping<string, MetricsEventInfoModel>> itemsByEvent = metricsEvents.GroupBy(m => m.EventMetaData).ToList();
                foreach (IGrouping<string, MetricsEventInfoModel> grouping in itemsByEvent)
                {
                    List<MetricsEventInfoModel> data = grouping.ToList();
                    var payload = new Payload(_payloadBatchSize, grouping.Key, _postedBy, _updateSettings);

                    foreach (var metric in data)
                    {
                        if (payload.IsReady(metric))
                        {
                            var finalJson = payload.ToJson();

                            // A false result ends the whole run, not just this group; the batch
                            // has not been removed yet, so it stays stored for a later attempt.
                            var result = await InvokePostToApmServerForCommandLineArgs(finalJson).ConfigureAwait(false);
                            if (!result) return;

                            // Remove runs after a successful post and Clear after Remove, so a
                            // batch is deleted only once the server accepted it, and the next
                            // batch starts empty.
                            await _metricsMetadataProvider.Remove(payload.Events).ConfigureAwait(false);

                            payload.Clear();
                        }
                    }

                    // Events left over after the last full batch are sent here. The timer path in
                    // OnNotify sends them with the group's last event.
                    if (payload.Events.Count != 0)
                    {
                        await PostPendingPayload(payload).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while while sending metrics");
            }
        }

        /// <summary>
        /// Sends the partial batch left after BulkPublish's loop. A failed post returns quietly, so
        /// BulkPublish moves on to the next group with these events still stored.
        /// </summary>
        private async Task PostPendingPayload(Payload payload)
        {
            var finalJson = payload.ToJson();

            var result = await InvokePostToApmServerForCommandLineArgs(finalJson).ConfigureAwait(false);
            if (!result) return;

            await _metricsMetadataProvider.Remove(payload.Events).ConfigureAwait(false);

            payload.Clear();
        }

        private async Task OnNotify(object state)
        {
            // Once the app token is cancelled, the notifier is disposed instead of stopped, and
            // this tick posts nothing.
            if (_appDataContext.AppCancellationToken.IsCancellationRequested)
            {
                _processNotifier.Dispose();
                return;
            }

            // CanPostApmServer may already have rescheduled the notifier before it returns false.
            if (!await CanPostApmServer().ConfigureAwait(false))
                return;
            

            try
            {
                List<MetricsEventInfoModel> metricsEvents = await _metricsMetadataProvider.GetFewMetrics(ItemProcessBatchSize);
                // An empty read stops the timer until Start is called again, for example from
                // Publish; the empty list then passes through the loop below without effect.
                if (!metricsEvents.Any())
                {
                    _processNotifier.Stop();
                }

                List<IGrouping<string, MetricsEventInfoModel>> itemsByEvent = metricsEvents.GroupBy(m => m.EventMetaData).ToList();
                foreach (IGrouping<string, MetricsEventInfoModel> grouping in itemsByEvent)
                {
                    List<MetricsEventInfoModel> data = grouping.ToList();
                    var payload = new Payload(_payloadBatchSize, grouping.Key, _postedBy, _updateSettings);

                    foreach (var metric in data)
                    {
                        // Batches for which IsReady returns true are posted here, and so is what is
                        // left at the group's last event. Events not posted this tick stay stored and are read again later.
                        if (payload.IsReady(metric) || metric == data[^1])
                        {
                            var finalJson = payload.ToJson();
                            // Uses the post variant that acts on the notifier: a 401 reschedules
                            // it by DelayOnFailedResponce hours, and a thrown exception stops it.
                            // Any false result abandons the rest of this tick.
                            var result = await InvokePostToApmServer(finalJson).ConfigureAwait(false);
                            if (!result)
                                return;

                            await _metricsMetadataProvider.Remove(payload.Events).ConfigureAwait(false);

                            payload.Clear();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the store or the payload delay the next run by 10 minutes
                // instead of the regular interval.
                _processNotifier.RestartAfter(TimeSpan.FromMinutes(10));
                this.Log().Error(ex, "Exception occurred while while sending metrics");
            }
        }

        /// <summary>
        /// Returns true only for a success status. Exceptions from the send are caught inside
        /// PostToApmServer, so the catch blocks here see only failures raised before its try block,
        /// such as a null or invalid _apmUrl in the Uri constructor or the client lookup.
        /// </summary>
        private async Task<bool> InvokePostToApmServer(string finalJson)
        {
            try
            {
                HttpStatusCode response = await PostToApmServer(finalJson);
                
                if (HttpResponseType.Success != response.ToHttpResponseType())
                {
                        this.Log().Error("APM server seems to be unavailable.");

                        // Only a 401 gets the long delay; other failure codes just return false
                        // and leave the notifier on its current schedule.
                        if (HttpStatusCode.Unauthorized == response)
                        {
                            this.Log().Info($"Failed to authorize the auth token. Waiting {_appSettings.Metrics.DelayOnFailedResponce} hrs...");
                            _processNotifier.RestartAfter(TimeSpan.FromHours(_appSettings.Metrics.DelayOnFailedResponce));
                        }
                        return false;
                }

                // Accepted payloads are written to the static Serilog logger with an
                // IMetricsEventPublisher source context, separately from this.Log().
                Log.Logger.ForContext<IMetricsEventPublisher>().Information("{Metrics}", finalJson);

                return true;
            }
            catch (OperationCanceledException)
            {
                _processNotifier.Dispose();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while posting metric event to APM server.");

                _processNotifier.Stop();
            }
            return false;
        }

        /// <summary>
        /// Same success check as InvokePostToApmServer, but it leaves the notifier alone, so a bulk
        /// run cannot stop or delay the timer path; every failure is logged and returned as false.
        /// </summary>
        private async Task<bool> InvokePostToApmServerForCommandLineArgs(string finalJson)
        {
            try
            {
                HttpStatusCode response = await PostToApmServer(finalJson);

                if (HttpResponseType.Success != response.ToHttpResponseType())
                {
                    this.Log().Info($"APM server seems to be unavailable.Failed to authorize the auth token due to {response}. Waiting {_appSettings.Metrics.DelayOnFailedResponce} hrs...");
                    return false;
                }

                Log.Logger.ForContext<IMetricsEventPublisher>().Information("{Metrics}", finalJson);

                return true;

            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while posting metric event to APM server.");
            }
            return false;
        }

        /// <summary>
        /// Returns the server's status code, or ExpectationFailed when the send throws before a
        /// response arrives; exceptions inside the try are logged, not rethrown.
        /// </summary>
        private async Task<HttpStatusCode> PostToApmServer(string finalJson)
        {
            CancellationToken token = _appDataContext.AppCancellationToken;

            Uri uriEndpoint = new Uri(_apmUrl, UriKind.RelativeOrAbsolute);
              
            // The client returned by the factory is disposed when this method ends.
            using var httpClient = _clientFactory.Find(uriEndpoint);

            HttpResponseMessage response = null;
            var  statusCode = HttpStatusCode.ExpectationFailed;

            try
            {
                // Re-resolves the token before each request; its bool result is ignored, so the
                // request goes out with whatever value was resolved, even an empty one.
                GetAuthToken();
                var request = BuildRequestMessage(HttpMethod.Post, uriEndpoint, finalJson, _apmAuthToken);
                response = await httpClient.ProcessSendAsyncForApm(request, token).ConfigureAwait(false);
                // The status is captured before ThrowIfStatusCodeError, so an error response still
                // returns its real code to the caller, even though the throw is caught below.
                statusCode = response.StatusCode;
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.ThrowIfStatusCodeError();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, Constants.ExclusionFromCloudErrorMetricsEvent + "Exception occurred while posting metric event to APM server. " + finalJson);
            }
            finally
            {
                response?.Dispose();
            }

            return statusCode;
        }

        private HttpRequestMessage BuildRequestMessage(HttpMethod post, Uri uriEndpoint, string finalJson, string authToken)
        {
            var message = new HttpRequestMessage(post, uriEndpoint);

            // Content-Type is a content header, so adding it to the request headers does not
            // succeed; the media type actually sent comes from the StringContent below.
            message.Headers.TryAddWithoutValidation("Content-Type", "application/x-ndjson");

            message.Headers.TryAddWithoutValidation("Authorization", $"Bearer {authToken}");
            message.Headers.TryAddWithoutValidation("X-WELLETEC-Client-Platform", _clientInfo.AlternatePlatform);
            message.Headers.TryAddWithoutValidation("X-WELLETEC-APP-ID", _clientInfo.ApplicationIdentifier);
            message.Headers.TryAddWithoutValidation("User-Agent", _clientInfo.UserAgent);
            message.Headers.TryAddWithoutValidation("X-WELLETEC-Client-Version", _clientInfo.Version.ToString());
            message.Headers.TryAddWithoutValidation("User-Lcid", _appDataContext.AuthenticationDetails.UserId);

            message.Content = new StringContent(finalJson, Encoding.UTF8, "application/x-ndjson");
            return message;
        }

        /// <summary>
        /// Resolves the token the same way BulkPublish does and copies it into jsonGlobal.ApmKey in
        /// memory. Returns false, with an error log, when neither source has a value.
        /// </summary>
        private bool GetAuthToken()
        {
            _apmAuthToken = CrossSolutionSettings.IsStaging
                          ? (_appDataContext.NetworkConfig?.Carriers?.StagingApmAuthToken
                            ?? jsonGlobal.StagingApmAuthToken)
                          : (_appDataContext.NetworkConfig?.Carriers?.ApmAuthToken
                           ?? jsonGlobal.ApmAuthToken);

            jsonGlobal.ApmKey = _apmAuthToken;

            if (string.IsNullOrEmpty(_apmAuthToken))
            {
                this.Log().Error("Failed to fetch APM AuthToken from User AccountProperties.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gate for each timer tick. A missing URL is read again from the settings feature, and if
        /// it is still missing the notifier is rescheduled in 5 minutes. A missing token is let
        /// through once: the first failure only sets _postMetrics, and later failures reschedule by
        /// DelayOnFailedAuthToken hours and return false.
        /// </summary>
        private async Task<bool> CanPostApmServer()
        {
            if (string.IsNullOrEmpty(_apmUrl))
            {
                _apmUrl = _apmSettingsFeature.ApmUrl();
                if (string.IsNullOrEmpty(_apmUrl))
                {
                    this.Log().Error("APM Server end point is not configured!");
                    _processNotifier.RestartAfter(TimeSpan.FromMinutes(5));
                    return false;
                }
            }

            // GetAuthToken runs only when the cached token is empty, and a successful lookup falls
            // straight through to true.
            if (string.IsNullOrEmpty(_apmAuthToken) && !GetAuthToken())
            {
                if (_postMetrics && string.IsNullOrEmpty(_apmAuthToken)) 
                {
                    this.Log().Info($"Failed to fetch APM auth token. Retry after {_appSettings.Metrics.DelayOnFailedAuthToken} hours");
                    _processNotifier.RestartAfter(TimeSpan.FromHours(_appSettings.Metrics.DelayOnFailedAuthToken));
                    return false; 
                }
                _postMetrics = true;
            }

            return true;
        }
    }
}
