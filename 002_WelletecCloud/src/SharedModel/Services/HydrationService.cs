/*
 * Downloads files on request through a polling message queue. Callers enqueue commands with
 * ProcessRequest, and OnNext handles them one at a time: it records each command in the
 * hydrated-commands table, then hands it to a DownloadFacade. Start must run before any request is
 * processed, since it builds the sync-service factory and facade that OnNext uses. Both Start and
 * Shutdown clear the hydrated-commands table. The queue stops itself when the virtual filesystem
 * is not initialized, the login is cancelled, a download is cancelled or the disk is full.
 */
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Cloud.SharedModel.Services
{
    public class HydrationService : IHydrationService, IEnableLogger
    {
        private const int RequestProcessorDelay = 5;

        private readonly SyncDataContext _syncDataContext;
        private readonly IVirtualFilesystem _virtualFilesystem;
        private readonly MessageQueue<Command> _requestMq;
        private ISyncServiceFactory _syncServiceFactory;
        private DownloadFacade _downloadFacade;
        private const long ERROR_DISK_FULL = 112L;
        private const long ERROR_HANDLE_DISK_FULL = 39L;
        public HydrationService(SyncDataContext syncDataContext, IVirtualFilesystem virtualFilesystem)
        {
            _syncDataContext = syncDataContext;
            _virtualFilesystem = virtualFilesystem;

            _requestMq = new MessageQueue<Command>(TimeSpan.Zero, TimeSpan.FromSeconds(RequestProcessorDelay), OnNext);
        }

        /// <summary>
        /// Add a message to the request queue that will be processed during a polling cycle
        /// </summary>
        public void ProcessRequest(Command cmd)
        {
            _requestMq.Add(cmd);
        }

        public async Task Start()
        {
            this.Log().Info("HydrationService initialized..");
            _syncServiceFactory = _syncDataContext.CreateSyncServiceFactory();
            _downloadFacade = new DownloadFacade(_syncServiceFactory, _syncDataContext.ClientMetadata, _syncDataContext.ServerMetadata);
            await _syncDataContext.RepoDbProvider.HydratedCommandsTable.DeleteAll().ConfigureAwait(false);
        }

        public async Task Shutdown()
        {
            await _syncDataContext.RepoDbProvider.HydratedCommandsTable.DeleteAll().ConfigureAwait(false);
            _requestMq.Stop();
        }

        private async Task OnNext(Command request)
        {
            if (!_virtualFilesystem.IsInitialized ||
                _syncDataContext.LogInCancellationToken.IsCancellationRequested)
            {
                // Need to stop it from inside the message queue action delegate to ensure that
                // the stop doesn't lock & deadlock
                _requestMq.Stop();
                return;
            }

            try
            {
                var hcr = HydratedCommandRecord.FromCommand(request);
                // The record is written before the download starts, so the table lists the command
                // even if the download then fails.
                await _syncDataContext.RepoDbProvider.HydratedCommandsTable.AddOrUpdate(hcr).ConfigureAwait(false);

                await _downloadFacade.DownloadHydrateRequest(request, _syncDataContext.LogInCancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Fallthrough to stop the MessageQueue
                _requestMq.Stop();
            }
            catch (IOException ioEx)
            {
                // Disk full errors are handled here. This exception is thrown  by file
                // stream operations to signal that there is not enough disk space.
                int errorCode = ioEx.HResult & 0xFFFF;
                if (errorCode == ERROR_DISK_FULL ||
                    errorCode == ERROR_HANDLE_DISK_FULL)
                {
                    this.Log().Error(ioEx, "IOException (Low Disk Space) occurred in HydrationService while processing Hydration requests.");
                    _requestMq.Stop();
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the queue goes on to the next request.
                this.Log().Error(ex, "Exception occurred in HydrationService while processing Hydration requests.");
            }

            // Runs after every request that got past the initial check, whether the download
            // succeeded or failed.
            _syncDataContext.StateDelays.Reset();
        }
    }
}
