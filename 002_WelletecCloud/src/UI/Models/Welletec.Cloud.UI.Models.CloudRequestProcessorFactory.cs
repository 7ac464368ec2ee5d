/*
 * Runs cloud-file requests against the Windows Cloud Filter API by mapping each request action to
 * a handler. The handlers convert items to placeholders, mark them in sync, set pin states,
 * hydrate or dehydrate file data, and recreate projected items. ProcessCloudRequest looks up the
 * request's action in a lazily built table, and most entries open the item at the request's path
 * and make one or two native calls on that handle. The Subscribe, UnSubscribe and UncacheFile
 * entries reuse other entries through the same table. The helper methods other than
 * ConvertFolderToPlaceholder log failures through the Splat-registered logger instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Welletec.Cloud.CloudSyncEngine;
using Welletec.Cloud.UI.Helpers;
using static Welletec.Cloud.UI.Models.PlaceHolderExtended;
using static Welletec.Cloud.CloudSyncEngine.CseApi;
using static Welletec.Cloud.CloudSyncEngine.CseApi.WIN32_FIND_DATA;
using static System.IO.Path;
using static System.IO.File;
using FileAttributes = System.IO.FileAttributes;
using Welletec.Cloud.Core;
using Splat;

namespace Welletec.Cloud.UI.Models;

public static class CloudRequestProcessorFactory
{
    /// <summary>
    /// The table is built once, on the first request, and the default Lazy mode still builds it
    /// only once if threads race. Entries that call back into cloudRequestProcessors.Value only
    /// read it when they run, after construction has finished, so building the table never
    /// recurses.
    /// </summary>
    private static readonly Lazy<Dictionary<NotifyCloudAction, Action<NotifyCloud>>> cloudRequestProcessors = new(LoadCloudRequestProcessors);

    private static Dictionary<NotifyCloudAction, Action<NotifyCloud>> LoadCloudRequestProcessors() => new()
    {
        {
            NotifyCloudAction.AvailableOffline,
            NC =>
            {
                // A remote item is identified by its Guid text and a local one by its path, so a
                // local request for "Sync\a.txt" stores that path as the placeholder's identity.
                var ClientFileID = NC.IsRemote ? NC.Guid.ToString() : NC.Path;
                var fInfo = new FileInfo(NC.Path);
                // Placeholders are reparse points, so an existing reparse-point item is treated as
                // already converted and only gets its sync state set. A missing item still takes
                // the convert path, where an invalid handle makes ConvertToPlaceholder skip the
                // conversion.
                if (!fInfo.Exists || !fInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    ConvertToPlaceholder(ClientFileID, NC.Path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_EXCLUSIVE);
                }
                // Runs whether or not a conversion happened, so an existing placeholder is also
                // marked in sync.
                SetInSyncState(NC.Path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_EXCLUSIVE);
            }
        },
        {
            NotifyCloudAction.KeepLocalCopy,
            NC =>
            {
                using SafeOpenFileWithOplock openFileHandle = new(NC.Path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_WRITE_ACCESS);
                // If the item could not be opened, the request is dropped without logging or
                // throwing.
                if (openFileHandle.IsInvalid) return;
                // UNSPECIFIED clears any pin or exclusion, and RECURSE applies that to every
                // descendant of a folder.
                CfSetPinState(openFileHandle,
                    CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED,
                    CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE,
                    IntPtr.Zero);
            }
        },
        {
            NotifyCloudAction.AlwaysCloudOnly,
            NC =>
            {
                using SafeOpenFileWithOplock openFileHandle = new(NC.Path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_WRITE_ACCESS);
                // Here the path itself is stored as the placeholder's identity, whatever the
                // request's IsRemote value is.
                string cloudFileId = NC.Path;
                CF_CONVERT_FLAGS convertType = CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC;
                // The size is the character count times the marshaled size of one char. An empty
                // path throws IndexOutOfRangeException here, and nothing in this entry catches it.
                int clientDataSize = (cloudFileId.Length * Marshal.SizeOf(cloudFileId[0]));
                unsafe
                {
                    // Pinning the string stops the garbage collector from moving it while the
                    // native call reads through the pointer.
                    fixed (char* clientData = cloudFileId)
                    {
                        CfConvertToPlaceholder(openFileHandle,
                                               (nint)clientData,
                                               (uint)clientDataSize,
                                               convertType,
                                               out _,
                                               IntPtr.Zero);
                    }
                }
                // The results of both native calls in this entry are discarded.
                CfSetInSyncState(openFileHandle,
                                 CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC,
                                 CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE,
                                 IntPtr.Zero);
            }
        },
        {
            NotifyCloudAction.OnlyWhenDataInUse,
            NC =>
            {
                using SafeOpenFileWithOplock openFileHandle = new(NC.Path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_WRITE_ACCESS);
                if (openFileHandle.IsInvalid) return;
                // EXCLUDED applies to the item and, through RECURSE, to all of its children.
                CfSetPinState(openFileHandle,
                    CF_PIN_STATE.CF_PIN_STATE_EXCLUDED,
                    CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE,
                    IntPtr.Zero);
            }
        },
        {
            NotifyCloudAction.Download,
            NC => HydrateFile(NC.Path)
        },
        {
            NotifyCloudAction.FreeUpSpace,
            NC => DehydrateFile(NC.Path)
        },
        {
            NotifyCloudAction.MarkInSync,
            NC => SetInSyncState(NC.Path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_WRITE_ACCESS)
        },
        {
            NotifyCloudAction.RecreateProjectedItem,
            ReCreateProjectedItem
        },
        {
            NotifyCloudAction.Hydrate,
            NC => HydrateFile(NC.Path)
        },
        {
            // Selective sync: a folder taken back in clears the exclusion on it and its children.
            NotifyCloudAction.Subscribe,
            NC => cloudRequestProcessors.Value[NotifyCloudAction.KeepLocalCopy](NC)
        },
        {
            // Selective sync: a folder left out is excluded, with its children.
            NotifyCloudAction.UnSubscribe,
            NC => cloudRequestProcessors.Value[NotifyCloudAction.OnlyWhenDataInUse](NC)
        },
        {
            // A file the program writes itself (desktop.ini) is excluded from sync.
            NotifyCloudAction.UncacheFile,
            NC => cloudRequestProcessors.Value[NotifyCloudAction.OnlyWhenDataInUse](NC)
        },
    };


    /// <summary>
    /// Creates placeholders under the directory given by path and returns the native result.
    /// </summary>
    public static HRESULT CreatePlaceholders(string path,
                                             CF_PLACEHOLDER_CREATE_INFO[] PlaceholderArray,
                                             uint PlaceholderCount,
                                             CF_CREATE_FLAGS CreateFlags)
    {
        try
        {
            var hr = CfCreatePlaceholders(
                path,
                PlaceholderArray,
                PlaceholderCount,
                CreateFlags,
                out uint _);

            // A failure with code 183 is returned unchanged, so the caller can check Code. Any
            // other failure throws, is logged below, and comes back as the exception's HResult.
            if (hr.Failed)
                if (hr.Code != 183) // The item already exists.
                    hr.ThrowIfFailed();

            return hr;
        }
        catch (Exception ex)
        {
            // The logger is resolved from the Splat locator only when a failure occurs.
            var logger = Locator.Current.GetService<IFullLogger>();
            logger.Error($"CSE: Failed to Create Placeholder {path}  : {ex.Message}");
            return ex.HResult;
        }
    }

    /// <summary>
    /// Unlike the private helpers, this method neither checks the handle nor catches exceptions, so
    /// failures reach the caller.
    /// </summary>
    public static HRESULT ConvertFolderToPlaceholder(string path, string folderUniqueId)
    {
        using var openFileHandle = new SafeOpenFileWithOplock(path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_WRITE_ACCESS);
        string cloudFileId = folderUniqueId;
        CF_CONVERT_FLAGS convertType = CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC;
        // An empty folderUniqueId throws IndexOutOfRangeException on this line.
        int clientDataSize = (cloudFileId.Length * Marshal.SizeOf(cloudFileId[0]));
        unsafe
        {
            fixed (char* clientData = cloudFileId)
            {
                CfConvertToPlaceholder(openFileHandle,
                                       (nint)clientData,
                                       (uint)clientDataSize,
                                       convertType,
                                       out _,
                                       IntPtr.Zero);
            }
        }
        // The caller receives only the in-sync result; the HRESULT of the conversion is not
        // returned.
        return CfSetInSyncState(openFileHandle,
                                CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC,
                                CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE,
                                IntPtr.Zero);
    }
    /// <summary>
    /// Converts one item to an in-sync placeholder that carries FileId as its identity, and logs
    /// any failure instead of throwing.
    /// </summary>
    private static void ConvertToPlaceholder(string FileId,
                                              string path,
                                              CF_OPEN_FILE_FLAGS Flags)
    {
        try
        {
            using SafeOpenFileWithOplock openFileHandle = new(path, Flags);
            if (openFileHandle.IsInvalid) return;
            string cloudFileId = FileId;
            CF_CONVERT_FLAGS convertType = CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC;
            int clientDataSize = (cloudFileId.Length * Marshal.SizeOf(cloudFileId[0]));
            unsafe
            {
                fixed (char* clientData = cloudFileId)
                {
                    // ThrowIfFailed turns a failing HRESULT into an exception, so the catch below
                    // logs it instead of the failure passing silently.
                    _ = CfConvertToPlaceholder(openFileHandle,
                                           (nint)clientData,
                                           (uint)clientDataSize,
                                           convertType,
                                           out _,
                                           IntPtr.Zero).ThrowIfFailed();
                }
            }
        }
        catch (Exception ex)
        {
            var logger = Locator.Current.GetService<IFullLogger>();
            logger.Error($"CSE: Failed to Convert File/Directry {path} to Placeholder  : {ex.Message}");
        }
    }


    /// <summary>
    /// Marks one item in sync, opening it with the caller's flags: exclusive for AvailableOffline
    /// and write access for MarkInSync.
    /// </summary>
    private static void SetInSyncState(string path,
                                        CF_OPEN_FILE_FLAGS Flags)
    {
        try
        {
            using SafeOpenFileWithOplock openFileHandle = new(path, Flags);
            if (openFileHandle.IsInvalid) return;
            _ = CfSetInSyncState(openFileHandle,
                                 CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC,
                                 CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE,
                                 IntPtr.Zero).ThrowIfFailed();
        }
        catch (Exception ex)
        {
            var logger = Locator.Current.GetService<IFullLogger>();
            logger.Error($"CSE: Failed to SetInSyncState {path} : {ex.Message}");
        }
    }

    private static void HydrateFile(string path)
    {
        try
        {
            using FileStream stream = new(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            // The range from offset 0 with length long.MaxValue covers the whole file. The raw
            // handle stays valid because the using declaration keeps the stream open until the
            // call returns.
            CfHydratePlaceholder(stream.SafeFileHandle.DangerousGetHandle(),
                                 0,
                                 long.MaxValue,
                                 CF_HYDRATE_FLAGS.CF_HYDRATE_FLAG_NONE,
                                 IntPtr.Zero).ThrowIfFailed();
        }
        catch (Exception ex)
        {
            var logger = Locator.Current.GetService<IFullLogger>();
            logger.Error($"CSE: Failed to hydrate {path} : {ex.Message}");
        }
    }

    private static void DehydrateFile(string path)
    {
        try
        {
            using FileStream stream = new(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            // Frees the local data for the whole file, from offset 0 with length long.MaxValue, on
            // the same kind of stream handle that HydrateFile uses.
            CfDehydratePlaceholder(stream.SafeFileHandle.DangerousGetHandle(),
                                   0,
                                   long.MaxValue,
                                   CF_DEHYDRATE_FLAGS.CF_DEHYDRATE_FLAG_NONE,
                                   IntPtr.Zero).ThrowIfFailed();
        }
        catch (Exception ex)
        {
            var logger = Locator.Current.GetService<IFullLogger>();
            logger.Error($"CSE: Failed to Dehydrate {path} : {ex.Message}");
        }
    }

    /// <summary>
    /// Rebuilds the placeholder at the request's original path from its command, then removes the
    /// item found at NewPath.
    /// </summary>
    private static void ReCreateProjectedItem(NotifyCloud notifyCloud)
    {
        try
        {
            // The parent directory is the base that the new placeholder is created under.
            string path = GetDirectoryName(notifyCloud.Path);
            var command = notifyCloud.Command;
            var projectedFileInfo = new ProjectedFileInfo(command.ItemUniqueId,
                                                          notifyCloud.RepoName,
                                                          command);
            var placeholderCreateInfo = CreatePlaceholderInfo(projectedFileInfo);
            // An already-existing item (code 183) still continues to the cleanup below; any other
            // failure stops here so nothing is removed.
            var hr = CreatePlaceholders(path,
                                   [placeholderCreateInfo],
                                   1,
                                   CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE);
            if (hr.Failed && hr.Code != 183) return;
            if (!string.IsNullOrEmpty(notifyCloud.NewPath))
            {
                // The command decides how the item at NewPath is removed: a folder is deleted
                // recursively with all of its contents, and anything else as a single file.
                if (command.IsFolder())
                {
                    Directory.Delete(notifyCloud.NewPath, true);
                }
                else
                {
                    Delete(notifyCloud.NewPath);
                }
            }
        }
        catch (Exception ex)
        {
            var logger = Locator.Current.GetService<IFullLogger>();
            logger.Error($"CSE: Failed to ReCreateProjectedItem {notifyCloud.Path} : {ex.Message}");
        }
    }

    /// <summary>
    /// An action that has no entry makes the dictionary throw KeyNotFoundException. That exception,
    /// and any exception from the handlers that do not catch, reaches the caller.
    /// </summary>
    public static void ProcessCloudRequest(NotifyCloud notifyCloudRequest) 
        => cloudRequestProcessors.Value[notifyCloudRequest.Action](notifyCloudRequest);
}
