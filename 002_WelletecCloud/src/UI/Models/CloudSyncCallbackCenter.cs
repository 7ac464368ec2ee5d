/*
 * Connects sync roots to the Windows cloud files API and answers its callbacks.
 * ConnectTransferCallbacks registers the callback table and stores each connection key in
 * CloudEngineTable, and the disconnect and path-query methods read those records back. The static
 * callbacks list folder contents, hydrate files, and acknowledge renames and deletes. They read
 * the remote handler, device path and metrics manager from static fields that the constructor
 * overwrites, so the most recently constructed instance supplies every callback. Public methods
 * also build placeholder trees for repositories and their roots, write or dehydrate single
 * placeholders, and pass cloud requests to CloudRequestProcessorFactory.
 */
using System.IO;
using System.Runtime.InteropServices;
using Caliburn.Micro;
using DynamicData;
using Microsoft.Win32.SafeHandles;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.CloudSyncEngine;
using static Welletec.Cloud.CloudSyncEngine.CseApi;
using static Welletec.Cloud.CloudSyncEngine.CseApi.WIN32_FIND_DATA;
using Welletec.Cloud.SharedModel.CloudSyncEngine;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Models;

/// <summary>
/// Cloud Sync Callback Handling
/// </summary>
public class CloudSyncCallbackCenter : ICloudSyncCallbackCenter, IEnableLogger, Welletec.Cloud.Abstractions.IEnableMetricsEventManager
{
	#region Fields & Properties

	private readonly CancellationTokenSource _cancellationTokenSource;
	private readonly SyncDataContext _syncDataContext;
	private static ICloudRemoteServerHandler _remoteServerHandler;
	/// <summary>
	/// Filled by each successful CfConnectSyncRoot call, so it holds only the latest connection;
	/// the earlier keys survive only as records in CloudEngineTable.
	/// </summary>
	private static CF_CONNECTION_KEY _callbackConnectionKey;
	/// <summary>
	/// Set to the callback info of the latest explicit hydration request in OnFetchData.
	/// </summary>
	public static CF_CALLBACK_INFO f_CALLBACK_INFO = new();
	/// <summary>
	/// Device folder from user settings; the rename and delete callbacks check whether a path falls
	/// under this folder.
	/// </summary>
	private static string _devicePath;
	private static List<DataInfo> DataActionsList = [];
	/// <summary>
	/// Passed to CfConnectSyncRoot and closed by the END sentinel entry. Because the field holds
	/// the table, its delegates stay reachable for as long as this object lives.
	/// </summary>
	private readonly CF_CALLBACK_REGISTRATION[] MirrorCallbackTable =
	[
		new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS, Callback = OnFetchPlaceholder },
		new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA, Callback = OnFetchData },
		new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME, Callback = OnRenamePlaceHolder },
		new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE, Callback = OnDeletePlaceHolder },
		CF_CALLBACK_REGISTRATION.CF_CALLBACK_REGISTRATION_END
	];
	/// <summary>
	/// Serializes the batch workers in WaitToProcessTask.
	/// </summary>
	private static object _lockbatch = new();
	/// <summary>
	/// Serializes building and sending placeholder lists across fetch-placeholder callbacks that
	/// run at the same time.
	/// </summary>
	private static object _lockItems = new();
	private static Welletec.Cloud.Abstractions.IEnableMetricsEventManager _enableMetricsEventManager;
	/// <summary>
	/// Cleared by OnFetchData at each explicit hydration and set by NotifyCacheContentReady.
	/// </summary>
	private static bool isFileReady = false;
	/// <summary>
	/// Regex patterns matched against the command line of the requesting process. A match makes
	/// OnFetchPlaceholder answer with an empty listing instead of loading children.
	/// </summary>
	private static readonly string[] ExcludedProcessesForFetchPlaceholders = [".*\\\\SearchProtocolHost\\.exe.*", ".*\\\\svchost\\.exe.*StorSvc"];

	#endregion

	#region Constructors

	/// <summary>
	/// Cloud Sync Callback Mixin
	/// </summary>
	/// <param name="syncDataContext"></param>
	/// <param name="remoteServerHandler"></param>
	public CloudSyncCallbackCenter(SyncDataContext syncDataContext, ICloudRemoteServerHandler remoteServerHandler)
	{

		_cancellationTokenSource = new CancellationTokenSource();
		_syncDataContext = syncDataContext;
		// The callbacks are static, so they can only reach the handler through this static field;
		// a later instance replaces it for every connected root.
		_remoteServerHandler = remoteServerHandler;
		_enableMetricsEventManager = this;
		_devicePath = syncDataContext.AppDataContext.UserSettings.DevicesFolderPath;
	}

	#endregion

	#region Mixin
	public async Task ConnectTransferCallbacks(string path, bool isLocalPath)
	{
		try
		{
			// The process-info flag makes CallbackInfo.ProcessInfo available to
			// OnFetchPlaceholder. The result is not checked here, so the record below is written
			// with whatever key came back.
			var hResult = CseApi.CfConnectSyncRoot(path, MirrorCallbackTable,
				0, CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_PROCESS_INFO |
				CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH, out _callbackConnectionKey);

			// The key's Internal value is stored as a decimal string, and the disconnect methods
			// parse it back with long.TryParse.
			var cloudEngineRecord = new CloudEngineRecord
			{
				Path = path,
				ConnectionKey = _callbackConnectionKey.Internal.ToString(),
				IsLocal = isLocalPath,
			};
			await _syncDataContext.SyncDbProvider.CloudEngineTable.AddOrUpdate(cloudEngineRecord)
				.ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			// Only the inner exception is logged, and the failure is not rethrown to the caller.
			this.Log().Error($"Error establishing connection to CSE: {ex.InnerException}");
		}
	}

	public async Task DisconnectTransferCallbacks()
	{
		List<CloudEngineRecord> paths = await _syncDataContext.SyncDbProvider.CloudEngineTable.AsQuery().ToListAsync().ConfigureAwait(false);
		// Each stored key is handled on its own, so a key that cannot be parsed is skipped and one
		// failing disconnect does not stop the rest. The records stay in the table;
		// CleanCloudSyncEngine removes them by path.
		foreach (var root in paths.Select(root => root.ConnectionKey).ToList())
		{
			try
			{
				var key = new CF_CONNECTION_KEY();
				long res = 0;

				if (long.TryParse(root, out res))
				{
					key.Internal = res;
					var result = CseApi.CfDisconnectSyncRoot(key);
					result.ThrowIfFailed(null);
				}
			}
			catch (Exception ex)
			{
				this.Log().Error($"Error disconnecting for {root} from CSE: {ex.InnerException}");
			}
		}
	}

	public async Task DisconnectTransferCallbackForLocalPath(string path)
	{
		var paths = await _syncDataContext.SyncDbProvider.CloudEngineTable.AsQuery().ToListAsync().ConfigureAwait(false);
		// Takes the first record whose path matches exactly. With no match r is null, TryParse
		// fails, and nothing is disconnected.
		var r = paths.Where(root => root.Path == path).Select(r => r.ConnectionKey).FirstOrDefault();
		try
		{
			var key = new CF_CONNECTION_KEY();
			long res = 0;

			if (long.TryParse(r, out res))
			{
				key.Internal = res;
				// Unlike DisconnectTransferCallbacks, this call's result is not checked.
				CseApi.CfDisconnectSyncRoot(key);
			}
		}
		catch (Exception ex)
		{
			this.Log().Error($"Error disconnecting for {path} from CSE: {ex.InnerException}");
		}
	}

	public async Task<List<string>> GetConnectionKeyPaths()
	{
		var paths = await _syncDataContext.SyncDbProvider.CloudEngineTable.AsQuery().ToListAsync().ConfigureAwait(false);
		// Returns every stored path without the Distinct filter used below.
		return paths.Select(root => root.Path).ToList();
	}

	public async Task<List<string>> GetConnectionLocalKeyPaths()
	{
		var paths = await _syncDataContext.SyncDbProvider.CloudEngineTable.AsQuery().ToListAsync().ConfigureAwait(false);
		return paths.Where(w => w.IsLocal).Select(root => root.Path).Distinct().ToList();
	}

	public async Task CleanCloudSyncEngine(string path)
	{
		await _syncDataContext.SyncDbProvider.CloudEngineTable.DeleteWhere(s=>s.Path == path).ConfigureAwait(false);
	}
	public void NotifyCacheContentReady(string checksum, bool ready = true)
	{
		// Also sets the static isFileReady flag after forwarding the notification.
		_remoteServerHandler.NotifyCacheContentReady(checksum, ready);
		isFileReady = true;
	}

	public bool NotifyToWritePlaceHolder(string absolutePath, string guid, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size)
	{
		var result = false;
		try
		{
			// If a file already exists at the path, nothing is written and the call reports
			// success.
			var fi = new FileInfo(absolutePath);
			if (fi.Exists)
				return true;

			var attributes = FileAttributes.None;
			var info = PlaceHolderExtended.CreatePlaceholderInfo(guid, fi.Name, size, attributes, creationTime,
				lastWriteTime, lastAccessTime);

			// The parent folder is the text before "\name". For example, "C:\R\a.txt" splits on
			// "\a.txt" and gives "C:\R". Only one placeholder is created.
			var hResult = CloudRequestProcessorFactory.CreatePlaceholders(
			absolutePath.Split(@$"\{fi.Name}", StringSplitOptions.None)[0], [info], 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE);
			result = hResult.Succeeded;

		}
		catch (Exception ex)
		{
			this.Log().Error($"Failed to dehydrate {ex}");
		}

		return result;
	}

	public bool DehydateFile(string clientPath, string guId, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, long size, bool isPinned)
	{
		// An exclusive open with an oplock fails while another handle blocks it. In that case the
		// method returns false, and the using statement closes the handle on every path.
		using var sh = new SafeOpenFileWithOplock(clientPath, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_EXCLUSIVE);
		if (sh.IsInvalid)
			return false;


		// A pinned file first has its pin state set to unspecified; if that fails, nothing is
		// dehydrated.
		if (isPinned && CseApi.CfSetPinState(sh, CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE,
				IntPtr.Zero)
			.Failed)
		{
			return false;
		}

		return PlaceHolderExtended.DehydratePlaceholder(sh, creationTime, lastAccessTime, lastWriteTime, size, guId);
	}

	#endregion

	#region Private Methods

	private static void OnRenamePlaceHolder(in CF_CALLBACK_INFO CallbackInfo,
		in CF_CALLBACK_PARAMETERS CallbackParameters)
	{
		// Paths are built from the DOS volume name plus the normalized path, for example "C:" plus
		// "\Dev\x.txt".
		var absolutePath = CallbackInfo.VolumeDosName + CallbackInfo.NormalizedPath;
		var operationInfo =
			PlaceHolderExtended.CreateOperationInfo(in CallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME);

		var isInCorrectDrive = new NTStatus();

		// This device-path check is case-sensitive, while the drive-segment checks below ignore
		// case.
		var isContainDevicePath = absolutePath.Contains(_devicePath);
		var DriveSync = $"\\{Constants.DEVICE_TYPE_VDRIVE_DISPLAYTEXT}\\";
		var isContainDriveName = absolutePath.Contains(DriveSync, StringComparison.OrdinalIgnoreCase);
		var targetPath = CallbackParameters.Rename.TargetPath;
		var isRenameToContainDriveName = !string.IsNullOrEmpty(targetPath) && targetPath.Contains(DriveSync, StringComparison.OrdinalIgnoreCase);

		// A rename under the device folder is refused with access denied unless the source or the
		// target contains the drive segment. For example, "<device>\X\a.txt" renamed to
		// "<device>\Y\a.txt" is denied, but the same rename is allowed if either path contains the
		// segment. The default NTStatus is zero, which is success.
		if (isContainDevicePath && !isContainDriveName && !isRenameToContainDriveName)
			isInCorrectDrive = new NTStatus((uint)HRESULT.HRESULT_FROM_WIN32(Win32Error.ERROR_ACCESS_DENIED));
		var operationParameters = PlaceHolderExtended.CreateOperationParameters(in CallbackParameters, isInCorrectDrive);

		CseApi.CfExecute(in operationInfo, ref operationParameters);
	}

	private static void OnDeletePlaceHolder(in CF_CALLBACK_INFO CallbackInfo,
		in CF_CALLBACK_PARAMETERS CallbackParameters)
	{
		var absolutePath = CallbackInfo.VolumeDosName + CallbackInfo.NormalizedPath;
		var operationInfo =
			PlaceHolderExtended.CreateOperationInfo(in CallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE);

		var isInCorrectDrive = new NTStatus();

		var isContainDevicePath = absolutePath.Contains(_devicePath);

		// A delete under the device folder is refused unless the path contains the drive segment
		// anywhere, ignoring case. Paths outside the device folder are always acknowledged.
		if (absolutePath.IndexOf($"\\{Constants.DEVICE_TYPE_VDRIVE_DISPLAYTEXT}\\", StringComparison.OrdinalIgnoreCase) < 0 &
			isContainDevicePath)
			isInCorrectDrive = new NTStatus((uint)HRESULT.HRESULT_FROM_WIN32(Win32Error.ERROR_ACCESS_DENIED));

		var operationParameters = PlaceHolderExtended.CreateOperationParameters(in CallbackParameters, isInCorrectDrive);

		CseApi.CfExecute(in operationInfo, ref operationParameters);
	}

	public async Task CreateReposAndRootFolders(string path, string currentDeviceName)
	{
		var repos = _remoteServerHandler.LoadRootRepositories(currentDeviceName);
		// The returned task completes once every repository and its roots are made, and carries
		// their failures.
		await Task.WhenAll(repos.Select(async (repo) =>
		{
			var hResult = HRESULT.S_OK;
			// A rerun never recreates an existing repository folder; it adds only what the last
			// metadata sync brought and is not on disk yet.
			if (!Directory.Exists(System.IO.Path.Combine(path, repo.Name)))
			{
				var folderEnumerationEventInfo = _enableMetricsEventManager.CreateStartEventInfo(MetricsEvent.DirectoryListing);

				try
				{
					var info = PlaceHolderExtended.CreatePlaceholderInfo(repo);
					// The repository folder is created already populated, so opening it raises no
					// fetch-placeholders callback; its children come from the root loop below.
					info.Flags |= CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION;

					hResult = CloudRequestProcessorFactory.CreatePlaceholders(path, [info], 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE);

					if (hResult.Succeeded)
					{
						folderEnumerationEventInfo.End();
                        // Repositories other than the VDRIVE type get item creation restricted.
                        // The VDRIVE repository instead has moves forced to copies and its
                        // desktop.ini uncached.
                        if (repo.RepoName != Constants.DEVICE_TYPE_VDRIVE)
                        {
                            _syncDataContext.Platform.RestrictCreateItems(System.IO.Path.Combine(path, repo.Name), true);
                        }
						else if (repo.RepoName == Constants.DEVICE_TYPE_VDRIVE)
						{
							var path2 = System.IO.Path.Combine([System.IO.Path.Combine(path, repo.Name)]);
                            _syncDataContext.Platform.ForceExplorerMoveAsCopy(path2);
							NotifyCloudRequest(new NotifyCloud(System.IO.Path.Combine(path2, "desktop.ini"), NotifyCloudAction.UncacheFile));
						}
					}
					else
						folderEnumerationEventInfo.EndWithFailure((MetricsEventProperties.REASON, $"Error while Enumerating the directory: {repo.RepoName}"));
				}
				catch (Exception ex)
				{
					var exceptionMessage = ex.Message + ". " + ex.InnerException?.Message;
					folderEnumerationEventInfo.Error(MetricsEventOperationResult.InternalError, exceptionMessage,
						(MetricsEventProperties.RESULT_MSG, $"Error while Enumerating the directory - {repo.RepoName}."),
						(MetricsEventProperties.ERROR_MSG, ex.Message ?? ""),
						(MetricsEventProperties.STACK_TRACE, ex.StackTrace),
						(MetricsEventProperties.CULPRIT, ex.GetType().Name));
				}
			}
			else
			{
				// hResult stays S_OK here, so the root step below still runs for an existing
				// repository folder.
				await ProjectNewItems(path, repo).ConfigureAwait(false);
			}

			// A failed folder creation skips the roots. An exception leaves hResult at its last
			// value, so an error after a successful creation still lets the roots step run.
			if (hResult.Succeeded)
			{
				// Child roots are made for a new repository folder and for new roots of an existing one.
				var syncRoots = await _remoteServerHandler.LoadSyncRoots(repo.UniqueId).ConfigureAwait(false);
				foreach (var root in syncRoots)
				{
					var fullpath = System.IO.Path.Combine(path,repo.Name, root.Name);
					// A root counts as present only if it exists as its own kind: a folder for
					// directories, a file otherwise.
					if ((root.IsDirectory ? Directory.Exists(fullpath) : File.Exists(fullpath)))
					{
						continue;
					}

					var folderEnumerationEventInfo = _enableMetricsEventManager.CreateStartEventInfo(MetricsEvent.DirectoryListing);

					try
					{

						var info = PlaceHolderExtended.CreatePlaceholderInfo(root);

						var hResultItem =
							CloudRequestProcessorFactory.CreatePlaceholders(System.IO.Path.Combine(path, repo.Name), [info],
								1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE);

						if (hResultItem.Succeeded)
						{
							folderEnumerationEventInfo.End();
							continue;
						}

						// A failed root is recorded in metrics, and the loop moves on to the next
						// root.
						folderEnumerationEventInfo.EndWithFailure((MetricsEventProperties.REASON, $"Error while Enumerating the directory: {root.Name}"));
					}
					catch (Exception ex)
					{
						var exceptionMessage = ex.Message + ". " + ex.InnerException?.Message;
						folderEnumerationEventInfo.Error(MetricsEventOperationResult.InternalError, exceptionMessage,
							(MetricsEventProperties.RESULT_MSG, $"Error while Enumerating the directory - {root.Name}."),
							(MetricsEventProperties.ERROR_MSG, ex.Message ?? ""),
							(MetricsEventProperties.STACK_TRACE, ex.StackTrace),
							(MetricsEventProperties.CULPRIT, ex.GetType().Name));
					}
				}
			}
		})).ConfigureAwait(false);
	}

	/// <summary>
	/// Projects the items below the child roots of an existing repository folder that are not on
	/// disk yet, where their folder is; the child roots themselves are left to the caller. An item
	/// lies at its root's folder plus its path below the root's server path.
	/// </summary>
	private async Task ProjectNewItems(string path, ProjectedFileInfo repo)
	{
		var repositoryFolder = System.IO.Path.Combine(path, repo.Name);
		var folderNotify = Locator.Current.GetService<IDownStreamFolderNotify>();
		foreach (var root in await _remoteServerHandler.LoadSyncRoots(repo.UniqueId).ConfigureAwait(false))
		{
			var items = await _syncDataContext.ServerMetadata.GetDescendantCommandRecordsByRepositoryPath(repo.RepoName, root.ServerPath).ConfigureAwait(false);
			// Sorting by server path length puts each parent before its children.
			foreach (var item in items.OrderBy(i => i.ServerPath.Length))
			{
				// For example, root ServerPath "/a/b/" trims to "/a/b" (length 4). Item "/a/b/c/d"
				// then gives "/c/d", trimmed to "c/d", which maps to
				// repositoryFolder\rootName\c\d.
				var below = item.ServerPath.Substring(root.ServerPath.TrimEnd('/').Length).Trim('/');
				var clientPath = System.IO.Path.Combine(repositoryFolder, root.Name, below.Replace('/', System.IO.Path.DirectorySeparatorChar));
				var parentPath = System.IO.Path.GetDirectoryName(clientPath);
				// Items whose parent folder is missing, or that already exist as a file or folder,
				// are skipped.
				if (Directory.Exists(parentPath) && !Directory.Exists(clientPath) && !File.Exists(clientPath))
				{
					folderNotify.CreateProjectedFolder(clientPath, parentPath, item);
				}
			}
		}
	}

	public void NotifyCloudRequest(NotifyCloud notifyCloudRequest)
	{
		CloudRequestProcessorFactory.ProcessCloudRequest(notifyCloudRequest);
	}

	public async Task OnDemandCreateChild(string serverpath, string clientPath, string repoName)
	{
		var result = await _remoteServerHandler.CreateOnDemandChild(serverpath, repoName).ConfigureAwait(false);
		// A null result creates nothing. Otherwise one placeholder is created with clientPath as
		// its parent folder.
		if (result != null)
		{
			var info = PlaceHolderExtended.CreatePlaceholderInfo(result);
			CloudRequestProcessorFactory.CreatePlaceholders(clientPath, [info], 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE);
		}
	}

	private static void OnFetchPlaceholder(in CF_CALLBACK_INFO CallbackInfo,
		in CF_CALLBACK_PARAMETERS CallbackParameters)
	{
		var operationInfo = PlaceHolderExtended.CreateOperationInfo(in CallbackInfo,
			CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS);

		var folderEnumerationEventInfo = _enableMetricsEventManager.CreateStartEventInfo(MetricsEvent.DirectoryListing);
		try
		{
			// A zero identity pointer (IntPtr.Zero prints as "0") with zero length has no folder
			// to list, so the request gets an empty listing.
			if (CallbackInfo.FileIdentity.ToString() == "0" && CallbackInfo.FileIdentityLength == 0)
			{
				EmptyPlaceholder(operationInfo);
				return;
			}

			// ProcessInfo is present because the root was connected with the process-info flag.
			var current_process = Marshal.PtrToStructure<CF_PROCESS_INFO>(CallbackInfo.ProcessInfo);

			foreach (var pattern in ExcludedProcessesForFetchPlaceholders)
			{
				if (RegularExpressionHelper.Set(current_process.CommandLine, pattern))
				{
					EmptyPlaceholder(operationInfo);
					return;
				}
			}

			// The folder id is the first 36 UTF-16 characters of the identity blob.
			var folderId = Marshal.PtrToStringUni(CallbackInfo.FileIdentity, 36);
			// .Result blocks this callback until the children are loaded. A fault in that load is
			// caught below and answered with an empty listing.
			var results = _remoteServerHandler.LoadChildren(folderId!).Result;
			if (results.Count == 0)
			{
				EmptyPlaceholder(operationInfo);
				return;
			}

			lock (_lockItems)
			{
				// The list is disposed when the lock block ends, after CfExecute has already
				// consumed it.
				using var infos = new SafePlaceHolderList();
				foreach (var result in results)
				{
					var info = PlaceHolderExtended.CreatePlaceholderInfo(result);
					infos.Add(info);
				}

				var hResult = SendPlaceHolderNotification(infos, operationInfo);
				if (hResult.Succeeded)
				{
					folderEnumerationEventInfo.End();
					return;
				}

				// A failed transfer is followed by an empty listing, so the request is still
				// answered.
				EmptyPlaceholder(operationInfo);
				folderEnumerationEventInfo.EndWithFailure((MetricsEventProperties.REASON, $"Error while Enumerating the directory: {CallbackInfo.NormalizedPath}"));
			}
		}
		catch (Exception ex)
		{
			EmptyPlaceholder(operationInfo);

			var exceptionMessage = $"Error while Enumerating the directory: {CallbackInfo.NormalizedPath}." +
								  $" with execpetion: {ex.Message}. {ex.InnerException?.Message}";

			folderEnumerationEventInfo.Error(MetricsEventOperationResult.InternalError, exceptionMessage,
				(MetricsEventProperties.RESULT_MSG, $"Error while Enumerating the directory - {CallbackInfo.NormalizedPath}."),
				(MetricsEventProperties.ERROR_MSG, ex.Message ?? ""),
				(MetricsEventProperties.STACK_TRACE, ex.StackTrace),
				(MetricsEventProperties.CULPRIT, ex.GetType().Name));
		}
	}

	private static async void Execute30SecCheck(CF_CONNECTION_KEY connectionKey, CF_TRANSFER_KEY transferKey, string path, int v, long requiredSize, CancellationToken token)
	{
		while (!isFileReady)
		{
			var t = Task.Delay(30000);
			CseApi.CfReportProviderProgress(connectionKey, transferKey, requiredSize, v);
			v++;
			await t;
		}
	}

	private static void OnFetchData(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
	{
		try
		{
			var op = CallbackParameters.FetchData.Flags;
			// Only explicit hydration is served. Every other fetch-data request is answered with
			// an invalid-request status.
			if (op != CF_CALLBACK_FETCH_DATA_FLAGS.CF_CALLBACK_FETCH_DATA_FLAG_EXPLICIT_HYDRATION)
			{
				var operationInfo = PlaceHolderExtended.CreateOperationInfo(in CallbackInfo,
								CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA);
				var operationParameters = PlaceHolderExtended.CreateOperationParameters(in CallbackParameters,
								new NTStatus((uint)HRESULT.STATUS_CLOUD_FILE_INVALID_REQUEST));

				CseApi.CfExecute(in operationInfo, ref operationParameters);
			}
			else
			{
				var requiredOffset = CallbackParameters.FetchData.RequiredFileOffset;
				int requiredLength = (int)CallbackParameters.FetchData.RequiredLength;

				var totalFileSize = CallbackInfo.FileSize;
				var connectionKey = CallbackInfo.ConnectionKey;
				var transferKey = CallbackInfo.TransferKey;
				var normalizedPath = CallbackInfo.VolumeDosName + CallbackInfo.NormalizedPath;
				// Reading the requested byte range and keys before the fetch starts matters,
				// because the continuation runs after this callback has returned.
				f_CALLBACK_INFO = CallbackInfo;
				isFileReady = false;

				var folderId = Marshal.PtrToStringUni(CallbackInfo.FileIdentity, 36);
				var mimeType = MimeTypesMap.GetMimeType(System.IO.Path.GetFileName(normalizedPath));
				var startEvt = _enableMetricsEventManager.CreateStartEventInfo(normalizedPath, MetricsEvent.FileHydration,
								(MetricsEventProperties.TOTAL_BYTES, totalFileSize), (MetricsEventProperties.FILE_TYPE, mimeType));

				// A failed fetch answers the request with an error, so Windows does not wait for
				// its own timeout.
				var failedInfo = PlaceHolderExtended.CreateOperationInfo(in CallbackInfo,
								CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA);
				var failedParameters = PlaceHolderExtended.CreateOperationParameters(in CallbackParameters,
								new NTStatus((uint)HRESULT.STATUS_CLOUD_FILE_UNSUCCESSFUL));

				// The callback returns without waiting for this fetch. The request is answered
				// later, from the continuation.
				_remoteServerHandler.FetchPlaceHolderData((string)folderId, normalizedPath).
				ContinueWith(t =>
				{
					if (t.IsFaulted || t.IsCanceled)
					{
						CseApi.CfExecute(in failedInfo, ref failedParameters);
						startEvt.Error(MetricsEventOperationResult.InternalError, (MetricsEventProperties.RESULT_MSG, "Hydration failed - faulted or cancelled."),
							(MetricsEventProperties.ERROR_MSG, t.Exception?.GetBaseException().Message ?? ""), (MetricsEventProperties.FILE, normalizedPath),
							(MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name));
						return;
					}

					if (!t.Result.Found)
					{
						CseApi.CfExecute(in failedInfo, ref failedParameters);
						startEvt.Error(MetricsEventOperationResult.FileNotFound, (MetricsEventProperties.RESULT_MSG, "Hydration failed - file not found."),
							(MetricsEventProperties.ERROR_MSG, t.Result.Message ?? ""), (MetricsEventProperties.FILE, normalizedPath),
							(MetricsEventProperties.CULPRIT, MetricsEventOperationResult.FileNotFound.Name));
						return;
					}
					// The cached content goes into the transfer this fetch opened, which answers the
					// request; the cache path is cleared only after that.
					TransferCachedContent(t.Result.CachePath, requiredOffset, requiredLength);
					_remoteServerHandler.ClearCachePath(t.Result.CachePath);
				});

			}
		}
		catch (Exception ex)
		{
			var operationInfo = PlaceHolderExtended.CreateOperationInfo(in CallbackInfo,
				CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA);
			var operationParameters = PlaceHolderExtended.CreateOperationParameters(in CallbackParameters,
				new NTStatus((uint)HRESULT.STATUS_CLOUD_FILE_UNSUCCESSFUL));

			CseApi.CfExecute(in operationInfo, ref operationParameters);
		}
	}

	private static void TransferCachedContent(string cachePath, long offset, long length)
	{
		var hydrationProgress = Locator.Current.GetService<IHydrationProgressService>();
		using var cached = new FileStream(cachePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
		cached.Seek(offset, SeekOrigin.Begin);
		hydrationProgress.InitializeResources();
		// The cached stream is positioned at offset and given the range [offset, offset+length).
		// For example, offset 4096 with length 8192 covers bytes 4096 up to 12288. The call blocks
		// until ProcessData finishes.
		hydrationProgress.ProcessData(new System.Net.Http.StreamContent(cached), offset, offset + length, CancellationToken.None).GetAwaiter().GetResult();
	}

	private static async Task WaitToProcessTask(List<ProjectedFileInfo> repos, SafePlaceHolderList infos, CF_OPERATION_INFO opInfo)
	{
		var repositories = new List<CF_PLACEHOLDER_CREATE_INFO>();
		var repositoriesCollection = new List<CF_PLACEHOLDER_CREATE_INFO>();
		// Each batch holds up to 100 repositories and runs on the thread pool, but the lock lets
		// only one batch at a time add to and send the shared infos list.
		await Task.WhenAll(repos.Batch(100).Select(batch =>
			Task.Run(() =>
			{
				lock (_lockbatch)
				{
					foreach (var ri in batch)
					{
						var repositoryInfo = PlaceHolderExtended.CreatePlaceholderInfo(ri);
						repositories.Add(repositoryInfo);
					}

					if (repositories.Count > 0)
					{
						infos.AddRange(repositories);

						SendPlaceHolderNotification(infos, opInfo);

						repositoriesCollection.AddRange(repositories);
						repositories = new List<CF_PLACEHOLDER_CREATE_INFO>();
					}
				}
			})

		).ToArray()
		).ConfigureAwait(false);
	}

	private static void EmptyPlaceholder(CF_OPERATION_INFO opInfo)
	{
		// Answers a transfer-placeholders request with an empty set, so the enumeration still
		// completes.
		var infos = PlaceHolderExtended.CreateEmptyPlaceHolder();
		var transfer = CF_OPERATION_PARAMETERS.Create(infos);
		CseApi.CfExecute(in opInfo, ref transfer);
	}

	private static HRESULT SendPlaceHolderNotification(SafePlaceHolderList infos, CF_OPERATION_INFO opInfo)
	{
		// PlaceholderCount and PlaceholderTotalCount are equal, so the whole listing goes in a
		// single transfer. The disable flag marks the folder as fully populated, which stops
		// further fetch-placeholders callbacks for it.
		uint count = (uint)infos.Count;
		var transfer = CF_OPERATION_PARAMETERS.Create(new CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS()
		{
			PlaceholderArray = infos,
			Flags = CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION,
			PlaceholderCount = count,
			PlaceholderTotalCount = count,
			CompletionStatus = new NTStatus((uint)HRESULT.STATUS_SUCCESS)
		});

		var hResult = CseApi.CfExecute(in opInfo, ref transfer);
		return hResult;
	}

	#endregion
}
