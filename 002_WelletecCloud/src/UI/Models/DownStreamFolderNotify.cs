/*
 * Turns folders announced by the server into Windows cloud-filter placeholders.
 * CreateProjectedFolder picks the route: a path under the client's device folder gets a new
 * placeholder, built from the server command, under the parent directory. Any other path becomes a
 * real local directory, which DownStreamLocalFolderNotify converts in place. UpdateProjectedFolder
 * handles an existing directory: it converts it only when the reparse-point attribute is missing,
 * then marks it in sync. Both converting methods open the directory through CreateFile and dispose
 * that handle in a finally block.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.CloudSyncEngine;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;
using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using static Welletec.Cloud.CloudSyncEngine.CseApi;
using static Welletec.Cloud.CloudSyncEngine.CseKernel32;
using static Welletec.Cloud.CloudSyncEngine.CseApi.WIN32_FIND_DATA;
using static Welletec.Cloud.CloudSyncEngine.HRESULT;

namespace Welletec.Cloud.UI.Models
{
    public class DownStreamFolderNotify : IDownStreamFolderNotify
    {
        private ICloudRemoteServerHandler _remoteServerHandler;
        private readonly IMetricsEventManager _metricsEventManager;        
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;
        const uint FILE_SHARE_DELETE = 0x00000004;
        const uint OPEN_EXISTING = 3;
        /// <summary>
        /// FILE_FLAG_BACKUP_SEMANTICS is what lets CreateFile open a directory rather than a file;
        /// without it the directory handles below could not be obtained.
        /// </summary>
        const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        AppDataContext _appDataContext { get; }
        public DownStreamFolderNotify(ICloudRemoteServerHandler cloudRemoteServerHandler, AppDataContext appDataContext, IMetricsEventManager metricsEventManager)
        {
            _remoteServerHandler = cloudRemoteServerHandler;
            _appDataContext = appDataContext;
            _metricsEventManager = metricsEventManager;
        }

        public void CreateProjectedFolder(string folderPath, string parentPath, Command command)
        {
            // This is a plain substring test: a path that contains the device folder name anywhere
            // takes the placeholder route.
            if (folderPath.Contains(_appDataContext.ClientInfo.DeviceFolderName))
            {
                var projectedFileInfo = _remoteServerHandler.ConvertToProjectedFolder(command);
                // A null conversion result creates nothing. The placeholder count of 1 matches the
                // one-element array passed with it.
                if (projectedFileInfo != null)
                {
                    var placeholderInfo = PlaceHolderExtended.CreatePlaceholderInfo(projectedFileInfo);
                    CfCreatePlaceholders(parentPath, new CF_PLACEHOLDER_CREATE_INFO[] { placeholderInfo }, 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out var entriesProcessed);
                }
            }
            else
                DownStreamLocalFolderNotify(folderPath);
        }
        public unsafe void UpdateProjectedFolder(string clientPath, string guId)
        {
            var fileInfo = new System.IO.FileInfo(clientPath);
            // The reparse-point attribute is taken as the sign that the directory is already a
            // placeholder, so such a directory skips conversion.
            bool isPlaceholder = fileInfo.Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint);
            
            Microsoft.Win32.SafeHandles.SafeFileHandle handle = CreateFile(clientPath, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            // An invalid handle is logged as an error, and the method returns before any
            // conversion or in-sync change.
            if (handle.IsInvalid)
            {
                _metricsEventManager.CreateSingleEventInfo(MetricsEvent.Error, Guid.Empty, false, (MetricsEventProperties.ERROR, $"Folder handle for {clientPath} is invalid."));
                return;
            }

            try
            {
                // Step 1: If it's not already a placeholder, convert it.
                if (!isPlaceholder)
                {
                    string directoryPath = clientPath;
                    // The identity blob passed to CfConvertToPlaceholder is the path itself. Its
                    // size is the character count times Marshal.SizeOf of the first character, and
                    // fixed pins the string so the pointer stays valid during the call.
                    var directoryPathLength = directoryPath.Length * Marshal.SizeOf(directoryPath[0]);
                    fixed (void* p = directoryPath)
                    {
                        var result = CfConvertToPlaceholder((HFILE)handle.DangerousGetHandle(), (IntPtr)p, (uint)directoryPathLength, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC, out _, IntPtr.Zero);
                        if (result.Failed)
                        {                            
                            _metricsEventManager.CreateSingleEventInfo(MetricsEvent.Error, Guid.Empty, false, (MetricsEventProperties.ERROR, $"CfConvertToPlaceholder for update projected folder failed with HRESULT: 0x{result._value:X8}"));
                            // A failed conversion skips the in-sync step, but the return still
                            // runs the finally block, so the handle is released.
                            return;
                        }
                    }
                }

                // Step 2: Mark the folder as In-Sync.
                CfSetInSyncState((HFILE)handle, CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC, CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE, IntPtr.Zero);
                
            }
            finally
            {
                // Ensure the handle is always closed to release the file lock.
                handle.Dispose();
            }
        }
        private unsafe void DownStreamLocalFolderNotify(string folderPath)
        {
            // CreateDirectory succeeds when the folder already exists, so repeated notifications
            // for one path reach the conversion again.
            System.IO.Directory.CreateDirectory(folderPath);

            var handle = new Microsoft.Win32.SafeHandles.SafeFileHandle();

            try
            {
                handle = CreateFile(folderPath, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
                var lpDirectoryPath = folderPath;
                var lpDirectoryPathLength = lpDirectoryPath.Length * Marshal.SizeOf(lpDirectoryPath[0]);
                fixed (void* hdl = lpDirectoryPath)
                {
                    var hr = CfConvertToPlaceholder((HFILE)handle.DangerousGetHandle(), (nint)hdl, (uint)lpDirectoryPathLength, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC, out _, (nint)0);
                    if (hr.Failed)
                    {                        
                        // A failed conversion returns silently, without logging, and leaves the
                        // folder without the in-sync mark; the finally block still disposes the
                        // handle.
                        return;
                    }
                }
                //The base directory does not have file identity, we need to make it explicit :
                CfSetInSyncState((HFILE)handle, CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC, CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE, (nint)0);

            }
            finally
            {
                handle.Dispose();
            }
        }
    }
}
