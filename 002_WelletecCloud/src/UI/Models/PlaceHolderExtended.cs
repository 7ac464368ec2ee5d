/*
 * Builds the structures that the cloud sync engine's native calls take, and makes two of those
 * calls itself. The operation builders turn a callback's keys and fetch request into the parts of
 * a transfer reply, including an error reply. The placeholder builders turn file metadata into
 * create-info structs, with every time passed through DateTimeToFileTime. TransferData sends a
 * buffer through CfExecute, ConfirmTransferOperation pins a managed array for it, and
 * DehydratePlaceholder updates an open placeholder through CfUpdatePlaceholder; the class keeps no
 * state.
 */
using System.Runtime.InteropServices;
using Welletec.Cloud.CloudSyncEngine;
using System;

namespace Welletec.Cloud.UI.Models
{

    public class PlaceHolderExtended
    {
        /// <summary>
        /// Copies the keys that tie a reply to the callback that raised it: the connection,
        /// transfer and request keys and the correlation vector.
        /// </summary>
        public static CseApi.CF_OPERATION_INFO CreateOperationInfo(in CseApi.CF_CALLBACK_INFO callbackInfo, CseApi.CF_OPERATION_TYPE operationType)
        {
            CseApi.CF_OPERATION_INFO operationInfo = new CseApi.CF_OPERATION_INFO()
            {
                Type = operationType,
                ConnectionKey = callbackInfo.ConnectionKey,
                TransferKey = callbackInfo.TransferKey,
                CorrelationVector = callbackInfo.CorrelationVector,
                RequestKey = callbackInfo.RequestKey
            };

            // StructSize is set after the initializer because it is measured on the finished
            // struct; the native side expects this field to hold the struct's own unmanaged size.
            operationInfo.StructSize = (uint)Marshal.SizeOf(operationInfo);
            return operationInfo;
        }
        /// <summary>
        /// Builds a transfer reply that carries no bytes: the range comes from the fetch request,
        /// the buffer is zero, and the given status becomes the completion status, so the reply
        /// only reports an outcome for that range.
        /// </summary>
        public static CseApi.CF_OPERATION_PARAMETERS CreateOperationParameters(in CseApi.CF_CALLBACK_PARAMETERS callbackParameters, CloudSyncEngine.NTStatus status)
        {
#pragma warning disable CA1806
            CseApi.CF_OPERATION_PARAMETERS.TRANSFERDATA transferData = new CseApi.CF_OPERATION_PARAMETERS.TRANSFERDATA();
#pragma warning restore CA1806

            // callbackParameters is a union, but we only really support FetchData
            var cbParams = callbackParameters;
            // For example, a fetch of 65536 bytes at offset 131072 gives Length 65536 and Offset
            // 131072.
            transferData.Length = cbParams.FetchData.RequiredLength;
            cbParams = callbackParameters;
            transferData.Offset = cbParams.FetchData.RequiredFileOffset;
            transferData.Buffer = IntPtr.Zero;
            transferData.Flags = CseApi.CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE;
            transferData.CompletionStatus = new CloudSyncEngine.NTStatus((uint)status);

            return CseApi.CF_OPERATION_PARAMETERS.Create(transferData);
        }

        /// <summary>
        /// Reports a failure for a one-byte range at rangeStart, with no buffer and the CloudError
        /// value cast to uint as the completion status; for example, a failed read at offset 4096
        /// gives Offset 4096 and Length 1.
        /// </summary>
        public static CseApi.CF_OPERATION_PARAMETERS CreateErrorTransferParameters(long rangeStart, CloudError status)
        {
            return CseApi.CF_OPERATION_PARAMETERS.Create(new CseApi.CF_OPERATION_PARAMETERS.TRANSFERDATA()
            {
                Length = 1,
                Offset = rangeStart,
                Buffer = IntPtr.Zero,
                Flags = CseApi.CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                CompletionStatus = new CloudSyncEngine.NTStatus((uint)status),
            });
        }

        /// <summary>
        /// Gives a listing reply with no entries and a success status of 0; the
        /// disable-on-demand-population flag tells the platform that the folder's contents are
        /// complete, so it stops asking for that folder's children.
        /// </summary>
        public static CseApi.CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS CreateEmptyPlaceHolder()
        {
            var emptyPlaceHolderChunk = new CseApi.CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS();
            emptyPlaceHolderChunk.PlaceholderArray = IntPtr.Zero;
            emptyPlaceHolderChunk.Flags = CseApi.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION;
            emptyPlaceHolderChunk.PlaceholderCount = 0;
            emptyPlaceHolderChunk.PlaceholderTotalCount = 0;
            emptyPlaceHolderChunk.CompletionStatus = new CloudSyncEngine.NTStatus(0);
            return emptyPlaceHolderChunk;
        }

        /// <summary>
        /// Splits the 64-bit value from DateTime.ToFileTime into the two 32-bit halves that
        /// FILETIME holds: the low 32 bits and the next 32 bits are each cast to int without
        /// changing their bits.
        /// </summary>
        public static System.Runtime.InteropServices.ComTypes.FILETIME DateTimeToFileTime(DateTime dt)
        {
#pragma warning disable CA1806
            System.Runtime.InteropServices.ComTypes.FILETIME fileTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
#pragma warning restore CA1806
            long hFT = 0;
            try
            {
                // ToFileTime throws ArgumentOutOfRangeException for times before 1601 UTC, where
                // the file-time scale starts; the catch then stamps the current time, so an
                // out-of-range date becomes a valid value instead of an exception.
                hFT = dt.ToFileTime();
                fileTime.dwLowDateTime = (int)(hFT & 0xFFFFFFFF);
                fileTime.dwHighDateTime = (int)((hFT >> 32) & 0xFFFFFFFF);
            }
            catch (Exception)
            {
                hFT = DateTime.Now.ToFileTime();
                fileTime.dwLowDateTime = (int)(hFT & 0xFFFFFFFF);
                fileTime.dwHighDateTime = (int)((hFT >> 32) & 0xFFFFFFFF);
            }

            return fileTime;
        }

        /// <summary>
        /// The attribute bits are cast across unchanged, and ChangeTime takes the LastWriteTime
        /// value.
        /// </summary>
        public static CseApi.FILE_BASIC_INFO CreateFileBasicInfo(ProjectedFileInfo placeholder)
        {
            CseApi.FILE_BASIC_INFO fileBasicinfo = new CseApi.FILE_BASIC_INFO()
            {
                FileAttributes = (CseApi.FileFlagsAndAttributes)placeholder.Attributes,
                CreationTime = DateTimeToFileTime(placeholder.CreationTime),
                LastWriteTime = DateTimeToFileTime(placeholder.LastWriteTime),
                LastAccessTime = DateTimeToFileTime(placeholder.LastAccessTime),
                ChangeTime = DateTimeToFileTime(placeholder.LastWriteTime)
            };
            return fileBasicinfo;
        }

        /// <summary>
        /// Builds create info for a new placeholder that is marked in sync at once. UniqueId is
        /// copied into unmanaged memory by StringToHGlobalAuto, and that pointer travels in the
        /// returned struct, so the memory outlives this call.
        /// </summary>
        public static CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO CreatePlaceholderInfo(ProjectedFileInfo placeholder)
        {
            CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO createInfo = new CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO()
            {
                FileIdentity = Marshal.StringToHGlobalAuto(placeholder.UniqueId),
                FileIdentityLength = (uint)(placeholder.UniqueId.Length + 1) * 2,
                RelativeFileName = placeholder.Name,
                FsMetadata = new CseApi.CF_FS_METADATA()
                {
                    FileSize = placeholder.Size,
                    BasicInfo = CreateFileBasicInfo(placeholder),
                },
                Flags = CseApi.CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC,
            };

            return createInfo;
        }

        /// <summary>
        /// Same result as the ProjectedFileInfo overload, built from separate values, with the same
        /// unmanaged identity copy and ChangeTime again taken from lastWriteTime.
        /// </summary>
        public static CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO CreatePlaceholderInfo(string uniqueId, string relativeFileName, long fileSize, System.IO.FileAttributes attributes, DateTime creationTime, DateTime lastWriteTime, DateTime lastAccessTime)
        {
            CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO createinfo = new CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO()
            {
                FileIdentity = Marshal.StringToHGlobalAuto(uniqueId),
                FileIdentityLength = (uint)(uniqueId.Length + 1) * 2,
                RelativeFileName = relativeFileName,
                FsMetadata = new CseApi.CF_FS_METADATA()
                {
                    FileSize = fileSize,
                    BasicInfo = new CseApi.FILE_BASIC_INFO()
                    {
                        FileAttributes = (CseApi.FileFlagsAndAttributes)attributes,
                        CreationTime = DateTimeToFileTime(creationTime),
                        LastWriteTime = DateTimeToFileTime(lastWriteTime),
                        LastAccessTime = DateTimeToFileTime(lastAccessTime),
                        ChangeTime = DateTimeToFileTime(lastWriteTime)
                    }
                },
                Flags = CseApi.CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC
            };

            return createinfo;
        }

        /// <summary>
        /// Sends one range to the platform through CfExecute and returns its HRESULT. Only the
        /// connection and transfer keys are set on the operation info, and transferData must stay
        /// valid and unmoved until the call returns.
        /// </summary>
        public static CloudSyncEngine.HRESULT TransferData(
            CseApi.CF_CONNECTION_KEY connectionKey,
            CseApi.CF_TRANSFER_KEY transferKey,
            IntPtr transferData,
            long startingOffset,
            long length,
            CloudSyncEngine.NTStatus completionStatus)
        {
#pragma warning disable CA1806
            CseApi.CF_OPERATION_INFO opInfo = new CseApi.CF_OPERATION_INFO();
            CseApi.CF_OPERATION_PARAMETERS opParams = new CseApi.CF_OPERATION_PARAMETERS();
#pragma warning restore CA1806
            opInfo.StructSize = (uint)Marshal.SizeOf<CseApi.CF_OPERATION_INFO>();
            opInfo.Type = CseApi.CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA;
            opInfo.ConnectionKey = connectionKey;
            opInfo.TransferKey = transferKey;

            opParams.ParamSize = (uint)(Marshal.SizeOf<CseApi.CF_OPERATION_PARAMETERS.TRANSFERDATA>() + Marshal.SizeOf<CseApi.CF_OPERATION_PARAMETERS>());
            opParams.TransferData = new CseApi.CF_OPERATION_PARAMETERS.TRANSFERDATA() { CompletionStatus = completionStatus, Buffer = transferData, Offset = startingOffset, Length = length };

            return CseApi.CfExecute(in opInfo, ref opParams);
        }

        /// <summary>
        /// Hands one block of downloaded data, read into the start of <paramref name="data"/>, to
        /// the transfer the callback opened, at <paramref name="offset"/>.
        /// </summary>
        public static CloudSyncEngine.HRESULT ConfirmTransferOperation(CseApi.CF_CALLBACK_INFO callbackInfo, long offset, int length, byte[] data)
        {
            // Pinning keeps the garbage collector from moving the array while the native call
            // reads from its address, and the finally frees the handle even when TransferData
            // throws. Length must not exceed data.Length, because nothing here checks it.
            GCHandle buffer = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return TransferData(callbackInfo.ConnectionKey, callbackInfo.TransferKey, buffer.AddrOfPinnedObject(), offset, length, new CloudSyncEngine.NTStatus(0));
            }
            finally
            {
                buffer.Free();
            }
        }

        /// <summary>
        /// Updates the placeholder behind an open handle with a new size, new times and a new
        /// identity, marks it in sync and dehydrates it, all in one CfUpdatePlaceholder call, then
        /// returns whether that HRESULT succeeded.
        /// </summary>
        public static bool DehydratePlaceholder(SafeOpenFileWithOplock fHandle, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, long size, string guId)
        {
            long USN = 0;

            IntPtr identity = Marshal.StringToHGlobalAuto(guId);
            uint identityLenght = (uint)(guId.Length + 1) * 2;
            // No dehydrate ranges are passed, so the dehydrate flag is not limited to any part of
            // the file.
            CseApi.CF_FILE_RANGE[] dehydrateRangeArr = null;
            uint dehydrateRangeCount = 0;
            HFILE handle = (HFILE)fHandle;

            HRESULT r = CseApi.CfUpdatePlaceholder(handle, new CseApi.CF_FS_METADATA()
            {
                FileSize = size,
                BasicInfo = new CseApi.FILE_BASIC_INFO
                {
                    FileAttributes = CseApi.FileFlagsAndAttributes.SECURITY_ANONYMOUS,
                    CreationTime = CseExtensions.ToFileTimeStruct(creationTime),
                    LastWriteTime = CseExtensions.ToFileTimeStruct(lastWriteTime),
                    LastAccessTime = CseExtensions.ToFileTimeStruct(lastAccessTime),
                    ChangeTime = CseExtensions.ToFileTimeStruct(lastWriteTime)
                }

            }, identity, identityLenght,
                dehydrateRangeArr, dehydrateRangeCount,
                CseApi.CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC | CseApi.CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DEHYDRATE,
                ref USN);
            // The identity copy is needed only for the call, so it is released as soon as
            // CfUpdatePlaceholder returns.
            Marshal.FreeHGlobal(identity);
            return r.Succeeded;
        }
    }
}
